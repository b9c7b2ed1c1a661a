/*
 * Represents a BASIC SAVE statement as a line unit tagged with the SAVE token, holding module and
 * filename expressions and printing them back as comma-separated source text.
 */
using CalsaLio.Expressions;

namespace CalsaLio.Statements
{
    public class Save : LineUnit
        // BASIC:  SAVE   moduleId, filename
    {
        private Expression moduleId;
        private Expression filename;

       public Expression ModuleId
      {
          get { return moduleId; }
          set { moduleId = value; }
      }

      public Expression Filename
      {
          get { return filename; }
          set { filename = value; }
      }                      
    
       public Save(Expression moduleId, Expression filename)
           : base()
       {
           this.moduleId = moduleId;
           this.filename = filename;
           this.setPrimaryOp(Op.SAVE_TOKEN);
       }

       /// <summary>
       /// Both operands start null, to be filled later through the properties.
       /// </summary>
       public Save()
       {
           this.moduleId = null;
           this.filename = null;
           this.setPrimaryOp(Op.SAVE_TOKEN);
       }

       public override string toString()
       {
           // Both operands must be non-null here; the output reads like "SAVE m, f".
           return "SAVE " + moduleId.toString() + ", " + filename.toString();
       }

    }
}

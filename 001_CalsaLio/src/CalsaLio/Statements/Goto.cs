/*
 * Represents a BASIC GOTO statement as a line unit tagged with the GOTO token, holding its target
 * expression and rendering it back as source text.
 */
using CalsaLio.Expressions;

namespace CalsaLio.Statements
{
    public class Goto : LineUnit
        // BASIC:  GOTO  expr
    {
        private Expression expression;

        public Expression Expression
        {
            get { return expression; }
            set { expression = value; }
        }  

        public Goto(Expression expression)
           : base()
        {
           this.setPrimaryOp(Op.GOTO_TOKEN);
           this.expression = expression;
        }

        public Goto()
            : base()
        {
            this.setPrimaryOp(Op.GOTO_TOKEN);
        }

        public override string toString()
        {
            // Expression must be set first, since the parameterless constructor leaves it null.
            return "GOTO " + expression.toString();
        }

    }  
}

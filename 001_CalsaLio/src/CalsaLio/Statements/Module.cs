/*
 * Holds the operands of a MODULE statement, a module id and an optional line number, as expression
 * nodes, and renders them back to source text. Both constructors tag the unit with the MODULE
 * token through setPrimaryOp. The parameterless one leaves both operands null so a caller can fill
 * them in through the properties.
 */
using CalsaLio.Expressions;

namespace CalsaLio.Statements
{
    /// <summary>
    /// Summary description for Module (moduleId, lineNum).
    /// </summary>
    public class Module : LineUnit
    {
        private Expression moduleId;
        private Expression lineNumber;

        public Expression ModuleId
        {
            get { return moduleId; }
            set { moduleId = value; }
        }

        public Expression LineNumber
        {
            get { return lineNumber; }
            set { lineNumber = value; }
        }

        public Module(Expression moduleId, Expression lineNumber)
            : base()
        {
            this.moduleId = moduleId;
            this.lineNumber = lineNumber;
            setPrimaryOp(Op.MODULE_TOKEN);
        }

        public Module()
            : base()
        {
            moduleId = null;
            lineNumber = null;
            setPrimaryOp(Op.MODULE_TOKEN);
        }

        public override string toString()
        {
            // The line number is optional: id M with no line number gives "MODULE M", and with
            // line number 10 gives "MODULE M, 10".
            string str = "MODULE " + moduleId.toString();

            if (lineNumber == null)
                return str;
            else
                return (str + ", " + lineNumber.toString());
        }
    }
}

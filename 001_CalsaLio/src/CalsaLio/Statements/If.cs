/*
 * Represents an IF statement holding only its logical condition, tagged IF_TOKEN. toString renders
 * "IF <condition> THEN " with a trailing space and needs the condition set first.
 */
using CalsaLio.Expressions;

namespace CalsaLio.Statements
{
    public class If : LineUnit
    {
        private LogicalExpression condition = null;

        public LogicalExpression Condition
        {
            get {return condition;}
            set {condition = value;}
        }

        public If()
        {
            setPrimaryOp (Op.IF_TOKEN);
        }

        public If (LogicalExpression condition)
        {
            setPrimaryOp (Op.IF_TOKEN);
            this.condition = condition;
        }

        public override string toString ()
        {
            return "IF " + condition.toString() + " THEN ";
        }
    }
}

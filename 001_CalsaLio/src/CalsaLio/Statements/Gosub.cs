/*
 * Represents a GOSUB statement whose target is an expression. toString needs that expression set,
 * and the parameterless constructor leaves it null.
 */
using CalsaLio.Expressions;

namespace CalsaLio.Statements
{
    public class Gosub : LineUnit
    {
        private Expression expression = null;

        public Expression Expression
        {
            get {return expression;}
            set {expression = value;}

        }
        public Gosub (Expression expression)
        {
            setPrimaryOp (Op.GOSUB_TOKEN);
            this.expression = expression;
        }

        public Gosub ()
        {
            setPrimaryOp (Op.GOSUB_TOKEN);
        }

        public override string toString ()
        {
            return "GOSUB " + expression.toString();
        }
    }
}

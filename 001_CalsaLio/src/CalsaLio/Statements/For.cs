/*
 * Represents one FOR statement as the name of its control variable plus start, limit and optional
 * step expressions, tagged with FOR_TOKEN through the inherited setPrimaryOp.
 */
using CalsaLio.Expressions;

namespace CalsaLio.Statements
{
    public class For : LineUnit
    {
        private string control = null;
        private Expression fromExpression = null;
        private Expression toExpression = null;
        /// <summary>
        /// Null when the statement has no STEP clause; toString then leaves the clause out.
        /// </summary>
        private Expression stepExpression = null;

        public string Control
        {
            get {return control;}
            set {control = value;}
        }

        public Expression FromExpression
        {
            get {return fromExpression;}
            set {fromExpression = value;}
        }

        public Expression ToExpression
        {
            get {return toExpression;}
            set {toExpression = value;}
        }

        public Expression StepExpression
        {
            get {return stepExpression;}
            set {stepExpression = value;}
        }

        /// <summary>
        /// Leaves every part null. Control, from and to must be set before toString, which calls
        /// toString on both expressions.
        /// </summary>
        public For ()
        {
            setPrimaryOp (Op.FOR_TOKEN);
        }

        public For (string control, Expression fromExpression, Expression toExpression, 
                    Expression stepExpression)
        {
            setPrimaryOp (Op.FOR_TOKEN);
            this.control = control;
            this.fromExpression = fromExpression;
            this.toExpression = toExpression;
            this.stepExpression = stepExpression;
        }

        /// <summary>
        /// With control I, from 1, to 10 and no step, the result is "FOR I = 1 TO 10".
        /// </summary>
        public override string toString ()
        {
            string s = "FOR " + control + " = " + fromExpression.toString()
                + " TO " + toExpression.toString();

            if (stepExpression != null) s += " STEP " + stepExpression.toString();
            return s;
        }
    }
}

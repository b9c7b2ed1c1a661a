/*
 * Parse-tree node for a CURSOR statement holding two Expression coordinates; toString rebuilds the
 * source form as "CURSOR x, y".
 */
using CalsaLio.Expressions;

namespace CalsaLio.Statements
{
    public class Cursor : LineUnit
    {
        private Expression xCoord;
        private Expression yCoord;

        public Expression X { get { return xCoord; } set { xCoord = value; } }
        public Expression Y { get { return yCoord; } set { yCoord = value; } }

        public Cursor(Expression xCoord, Expression yCoord)
        {
            setPrimaryOp(Op.CURSOR_TOKEN);
            this.xCoord = xCoord;
            this.yCoord = yCoord;
        }

        /// <summary>
        /// This form leaves both coordinates null, so X and Y must be set before toString is
        /// called.
        /// </summary>
        public Cursor()
        {
            setPrimaryOp(Op.CURSOR_TOKEN);
        }

        public override string toString()
        {
            // toString reads both coordinates, so it needs both to be set.
            return "CURSOR " + xCoord.toString() + ", " + yCoord.toString();

        } // end toString
    } // end class
} // end namespace

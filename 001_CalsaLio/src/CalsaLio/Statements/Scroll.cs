/*
 * Represents a SCROLL statement with one expression for the number of lines, and renders it as
 * "SCROLL " followed by that expression's text.
 */
using CalsaLio.Expressions;

namespace CalsaLio.Statements
{
    /// <summary>
    /// Summary description for Scroll (numLines).
    /// </summary>
    public class Scroll : LineUnit
    {
        private Expression numLines;

        public Expression Lines
        {
            get { return numLines; }
            set { numLines = value; }
        }

        public Scroll(Expression numLines)
            : base()
        {
            setPrimaryOp(Op.SCROLL_TOKEN);
            this.numLines = numLines;
        }

        /// <summary>
        /// Leaves numLines null, so Lines has to be set before toString, which calls toString on
        /// it.
        /// </summary>
        public Scroll()
            : base()
        {
            setPrimaryOp(Op.SCROLL_TOKEN);
        }

        public override string toString()
        {
            return ("SCROLL " + numLines.toString());
        }

    }
}

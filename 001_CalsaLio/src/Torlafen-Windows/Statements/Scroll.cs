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
            setPrimaryOp(66);
            this.numLines = numLines;
        }

        public Scroll()
            : base()
        {
            setPrimaryOp(66);
        }

        public override string toString()
        {
            return ("SCROLL " + numLines.toString());
        }

    }
}

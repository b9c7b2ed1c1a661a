/*
 * Abstract base for a unit of a line that records a start position, an end position and an integer
 * operation code, each with accessors, and that subclasses override toString to describe.
 */
namespace CalsaLio
{
    public abstract class LineUnit
    {
        private int startPosition;
        private int endPosition;

        public int primaryOp;

        /// <summary>
        /// Sets both positions in one call; neither value is checked, so start may exceed end.
        /// </summary>
        public void updateRange(int start, int end) 
        { 
            startPosition = start; endPosition = end; 
        }
        public void setStartPosition(int startPosition) {
            this.startPosition = startPosition;
        }

        public void setEndPosition(int endPosition) {
            this.endPosition = endPosition;
        }

        public int getStartPosition()
        {
            return startPosition;
        }

        public int getEndPosition()
        {
            return endPosition;
        }

        public int getPrimaryOp()
        {
            return primaryOp;
        }

        public void setPrimaryOp(int op)
        {
            primaryOp = op;
        }

        /// <summary>
        /// The base version returns fixed placeholder text.
        /// </summary>
        public virtual string toString() // format this unit as a string
        {
            return "Abstract LineUnit";
        }
    }

}

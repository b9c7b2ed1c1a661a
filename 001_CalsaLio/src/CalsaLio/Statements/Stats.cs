using System;
using CalsaLio.Expressions;

namespace CalsaLio.Statements
{
    public class Stats : LineUnit
    {
        private Expression filename;
        private Expression statsVector;
        private Expression numDimensions;

        public Expression Filename { get { return filename; } set { filename = value; } }
        public Expression StatsVector { get { return statsVector; } set { statsVector = value; } }
        public Expression NumDimensions { get { return numDimensions; } set { numDimensions = value; } }

        public Stats()
        {
            filename = null;
            statsVector = null;
            numDimensions = null;
            setPrimaryOp(Op.STATS_TOKEN);
        }

        public Stats(Expression filename, Expression statsVector, Expression numDimensions)
        {
            this.filename = filename;
            this.statsVector = statsVector;
            this.numDimensions = numDimensions;
            setPrimaryOp(Op.STATS_TOKEN);
        }

        //---------------------------------------------------------------------
        // Convert parse tree into a string.
        //---------------------------------------------------------------------

        public override string toString()
        {
            string returnValue = "STATS ";
            returnValue += filename.toString() + ",";
            returnValue += statsVector.toString() + ",";
            returnValue += numDimensions.toString();
            return returnValue;
        }
    } // end class
} // end namespace

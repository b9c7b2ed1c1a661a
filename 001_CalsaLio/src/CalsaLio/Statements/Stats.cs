/*
 * Parse-tree node for a STATS statement with three Expression operands: a filename, a stats vector
 * and a count. toString joins them with bare commas after "STATS ".
 */
using System;
using CalsaLio.Expressions;

namespace CalsaLio.Statements
{
    public class Stats : LineUnit
    {
        private Expression filename;
        private Expression statsVector;
        private Expression numStats;

        public Expression Filename { get { return filename; } set { filename = value; } }
        public Expression StatsVector { get { return statsVector; } set { statsVector = value; } }
        public Expression NumStats { get { return numStats; } set { numStats = value; } }

        public Stats()
        {
            // The default constructor leaves all three operands null; they must be filled through
            // the properties before toString is used.
            filename = null;
            statsVector = null;
            numStats = null;
            setPrimaryOp(Op.STATS_TOKEN);
        }

        public Stats(Expression filename, Expression statsVector, Expression numStats)
        {
            this.filename = filename;
            this.statsVector = statsVector;
            this.numStats = numStats;
            setPrimaryOp(Op.STATS_TOKEN);
        }

        //---------------------------------------------------------------------
        // Convert parse tree into a string.
        //---------------------------------------------------------------------

        public override string toString()
        {
            // There is no space after the commas, so operands printing as F, V and N give "STATS
            // F,V,N".
            string returnValue = "STATS ";
            returnValue += filename.toString() + ",";
            returnValue += statsVector.toString() + ",";
            returnValue += numStats.toString();
            return returnValue;
        }
    } // end class
} // end namespace

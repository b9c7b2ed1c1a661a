/*
 * Records a resume point as a line and unit and, for a FOR loop, the control variable with its
 * from, to and optional step values, printable as a bracketed string.
 */
using System;

namespace CalsaLio
{
    /**
     * used by GOSUB and FOR statements
     */
    public class CodeRef
    {
        public int line;
        public int unit;
        public String control;
        public Value from;
        public Value to;
        public Value step;

        // toString
        public string toString()
        {
            string str = "[ Line: " + this.line + ", Unit: " + this.unit;
            // A null control marks a plain position record, so the string ends after line and
            // unit.
            if (this.control == null) return str + "]";

            // From and to are read without null checks, so both must be set whenever control is
            // set.
            str = str + " FOR " + this.control + " = ";
            str = str + this.from.toString() + " TO " + this.to.toString();
            if (this.step != null) str = str + " STEP " + this.step.toString();
            str += " ]";

            return str;
        }
    }
}

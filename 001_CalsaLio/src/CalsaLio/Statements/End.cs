/*
 * Represents the argument-free END statement: the constructor tags the unit with END_TOKEN, and
 * toString gives back the bare keyword.
 */
using System;
using CalsaLio;

namespace CalsaLio.Statements
{
    /**
     * the END statement
     */
    public class End : LineUnit
    {
        // toString
        public override string toString()
        {
            return "END";
        }

        // no args
        public End()
        {
            this.setPrimaryOp(Op.END_TOKEN);
        }
    }
}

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
            String str = "END";
            return str;
        }

        // no args
        public End()
        {
            this.setPrimaryOp(Op.END_TOKEN);
        }
    }
}

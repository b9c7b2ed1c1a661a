using System;
using CalsaLio;

namespace CalsaLio.Statements {
    /**
     * the STOP statement
     */
    public class Stop : LineUnit {

        // toString
        public override string toString() {
            String str = "STOP";
            return str;
        }

        // no args
        public Stop() {
            this.setPrimaryOp(Op.STOP_TOKEN);
        }
    }
}

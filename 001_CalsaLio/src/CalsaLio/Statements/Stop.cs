/*
 * An operand-free STOP statement: it is tagged with the STOP opcode and prints back as its bare
 * keyword.
 */
using System;
using CalsaLio;

namespace CalsaLio.Statements {
    /**
     * the STOP statement
     */
    public class Stop : LineUnit {

        // toString
        public override string toString() {
            return "STOP";
        }

        // no args
        public Stop() {
            this.setPrimaryOp(Op.STOP_TOKEN);
        }
    }
}

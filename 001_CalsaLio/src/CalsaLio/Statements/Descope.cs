/*
 * An operand-free DESCOPE statement: it is tagged with the DESCOPE opcode and prints back as its
 * bare keyword.
 */
using System;
using CalsaLio;

namespace CalsaLio.Statements {
    /**
     * the DESCOPE statement
     */
    public class Descope : LineUnit {

        // toString
        public override string toString() {
            return "DESCOPE";
        }

        // no args
        public Descope() {
            this.setPrimaryOp(Op.DESCOPE_TOKEN);
        }
    }
}

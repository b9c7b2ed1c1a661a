/*
 * Represents the argument-free SCOPE statement: the constructor tags the unit with SCOPE_TOKEN,
 * and toString gives back the bare keyword.
 */
using System;
using CalsaLio;

namespace CalsaLio.Statements {
    /**
     * the SCOPE statement
     */
    public class Scope : LineUnit {

        // toString
        public override string toString() {
            return "SCOPE";
        }

        // no args
        public Scope() {
            this.setPrimaryOp(Op.SCOPE_TOKEN);
        }
    }
}

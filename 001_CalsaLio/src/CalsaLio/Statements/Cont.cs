/*
 * Represents the argument-free CONT statement: the constructor tags the unit with CONT_TOKEN, and
 * toString gives back the bare keyword.
 */
using System;
using CalsaLio;

namespace CalsaLio.Statements {
    /**
     * the CONT statement
     */
    public class Cont : LineUnit {

        // toString
        public override string toString() {
            return "CONT";
        }

        // no args
        public Cont() {
            this.setPrimaryOp(Op.CONT_TOKEN);
        }
    }
}

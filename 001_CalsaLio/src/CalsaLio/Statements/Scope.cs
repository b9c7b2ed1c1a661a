using System;
using CalsaLio;

namespace CalsaLio.Statements {
    /**
     * the SCOPE statement
     */
    public class Scope : LineUnit {

        // toString
        public override string toString() {
            String str = "SCOPE";
            return str;
        }

        // no args
        public Scope() {
            this.setPrimaryOp(Op.SCOPE_TOKEN);
        }
    }
}

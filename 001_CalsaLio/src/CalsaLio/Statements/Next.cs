using System;
using CalsaLio;
using CalsaLio.Expressions;

namespace CalsaLio.Statements
{
    /**
     * the NEXT statement class - used to terminate a For loop
     * and to update info in the Interpreter context - child
     * class of LineUnit
     */
    public class Next : LineUnit
    {
        // the control variable
        private string identifier;
        public string Identifier
        {
            get { return this.identifier; }
            set { this.identifier = value; }
        }

        // no args
        public Next()
        {
            // A null identifier stands for a bare NEXT with no control variable named.
            identifier = null;
            this.setPrimaryOp(Op.NEXT_TOKEN);
        }

        /**
         * constructor which specifies the control variable
         * @param String identifier - the identifier string
         */
        public Next(String identifier)
        {
            this.setPrimaryOp(Op.NEXT_TOKEN);
            this.identifier = identifier;
        }

        // toString
        public override string toString()
        {
            String str = "NEXT";
            // An identifier of "I" prints "NEXT I". With none, only "NEXT" is printed.
            if (identifier != null) str = str + " " + identifier;
            return str;
        }
    }
}

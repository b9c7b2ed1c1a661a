using System;
using RenroNor;

namespace CalsaLio
{
    /**
     * exception for CalsaLio syntax errors
     */
    public class TorlafenBasicSyntaxError : TorlafenBasicException
    {
        // specific to syntax errors - the syntax error string
        private string syntaxErrorString;
        public string SyntaxErrorString
        {
            get { return syntaxErrorString; }
            set { syntaxErrorString = value; }
        }

        /**
         * Constructor - specifies error code and the syntax error string
         * @seealso CalsaLio.Env
         * @param errorCode - the error code 
         * @param syntaxErrorString - the syntax error string
         */
        public TorlafenBasicSyntaxError(int errorCode, string syntaxErrorString) : base(errorCode, null) {
            // The base gets a null message, so the detail is kept here instead.
            this.syntaxErrorString = syntaxErrorString;
        }
        /**
         * toString method
         * @return String - the error message string
         */
        public override string toString()
        {
            // The syntax text goes on its own line after the base message. A null string leaves
            // just a trailing newline.
            return base.toString() + "\n" + this.syntaxErrorString ;
        }
    }
}

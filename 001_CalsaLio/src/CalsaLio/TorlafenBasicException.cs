using System;

namespace CalsaLio
{
    /**
     * A coded Torlafen BASIC runtime error.  The code is an index into the
     * error table of Env (see Env.getErrorString); the optional symbols give
     * the detail (an identifier, a file name, ...) printed after the text.
     * ERROR() returns the code of the last trapped error.
     */
    public class TorlafenBasicException : Exception
    {
        private int code;
        private string[] symbols;

        /**
         * Constructor - an error with a code and no symbols
         * @param errorCode - index into the error table
         */
        public TorlafenBasicException(int errorCode)
            : this(errorCode, null)
        {
        }

        /**
         * Constructor - an error with a code and a list of symbols
         * @param errorCode - index into the error table
         * @param symbols - details shown after the error text (the array and its entries may be null)
         */
        public TorlafenBasicException(int errorCode, string[] symbols)
        {
            this.code = errorCode;
            this.symbols = symbols;
        }

        /**
         * the error code (index into the error table)
         */
        public int Code
        {
            get { return code; }
        }

        /**
         * the message is the same text as toString()
         */
        public override string Message
        {
            // Handlers that read Message get the table text plus the symbols, not the empty base
            // message.
            get { return toString(); }
        }

        /**
         * toString method
         * @return String - the error text followed by " : symbol" for each non-null symbol
         */
        public virtual string toString()
        {
            // For example, symbols { "X$", null, "data.txt" } yield the error text + " : X$ :
            // data.txt". Null entries are skipped.
            string result = Env.getErrorString(code);
            if (symbols != null)
            {
                foreach (string symbol in symbols)
                {
                    if (symbol != null)
                        result += " : " + symbol;
                }
            }
            return result;
        }
    }
}

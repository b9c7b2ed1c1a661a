using System;
using CalsaLio;
using CalsaLio.Expressions;

namespace CalsaLio.Statements
{
    /**
     * the ERROR statement class - ERROR line sets the line the program
     * jumps to on a runtime error (line <= 0 switches it off)
     * - child class of LineUnit
     */
    public class Error : LineUnit
    {
        // the handler line number expression
        private Expression expression;
        /// <summary>
        /// The expression is kept rather than a number, so the handler line is known only when the
        /// statement runs.
        /// </summary>
        public Expression Expression
        {
            get { return this.expression; }
        }

        /**
         * constructor which specifies the handler line
         * @param Expression expression - the line number
         */
        public Error(Expression expression)
        {
            this.setPrimaryOp(Op.ERROR_TOKEN);
            this.expression = expression;
        }

        // toString
        public override string toString()
        {
            // The expression must be non-null here.
            return "ERROR " + expression.toString();
        }
    }
}

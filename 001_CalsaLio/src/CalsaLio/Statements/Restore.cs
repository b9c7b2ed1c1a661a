using System;
using CalsaLio;
using CalsaLio.Expressions;

namespace CalsaLio.Statements
{
    /**
     * the RESTORE statement class - RESTORE (start of the DATA heap) or
     * RESTORE line (the DATA on that line) - child class of LineUnit
     */
    public class Restore : LineUnit
    {
        // the line number expression, null = start of the DATA heap
        private Expression expression;
        public Expression Expression
        {
            get { return this.expression; }
        }

        /**
         * constructor which specifies the line
         * @param Expression expression - the line number, or null
         */
        public Restore(Expression expression)
        {
            // A null expression means RESTORE from the start of the DATA heap, not from a line.
            this.setPrimaryOp(Op.RESTORE_TOKEN);
            this.expression = expression;
        }

        // toString
        public override string toString()
        {
            String str = "RESTORE";
            // With no line, the text is exactly "RESTORE", with no trailing space.
            if (expression != null) str = str + " " + expression.toString();
            return str;
        }
    }
}

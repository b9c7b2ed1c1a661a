using CalsaLio;
using CalsaLio.Expressions;

namespace CalsaLio.Statements
{
    /**
     * the CLOSE statement class
     */
    public class Close : LineUnit
    {
        // the expression that produces the file number
        private Expression expression;
        public Expression Expression
        {
            get { return this.expression; }
            set { this.expression = value; }
        }

        /**
         * constructor which specifies the file number
         * @param expression - the file number
         */
        public Close(Expression expression)
        {
            this.setPrimaryOp(Op.CLOSE_TOKEN);
            this.expression = expression;
        }

        // no args
        public Close()
        {
            this.setPrimaryOp(Op.CLOSE_TOKEN);
        }

        // toString
        public override string toString()
        {
            return "CLOSE " + this.expression.toString();
        }
    }
}

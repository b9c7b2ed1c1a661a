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
            this.setPrimaryOp(Ops.CLOSE);
            this.expression = expression;
        }

        // no args
        public Close()
        {
            this.setPrimaryOp(Ops.CLOSE);
        }

        // toString
        public override string toString()
        {
            return "CLOSE " + this.expression.toString();
        }
    }
}

using CalsaLio;
using CalsaLio.Expressions;

namespace CalsaLio.Statements
{
    /**
     * the ERASE statement class - ERASE filename deletes the file
     */
    public class Erase : LineUnit
    {
        // the expression that produces the file name
        private Expression filename;
        public Expression Filename
        {
            get { return this.filename; }
        }

        /**
         * constructor which specifies the file name
         * @param filename - the file name expression
         */
        public Erase(Expression filename)
        {
            this.setPrimaryOp(Op.ERASE_TOKEN);
            this.filename = filename;
        }

        // toString
        public override string toString()
        {
            return "ERASE " + this.filename.toString();
        }
    }
}

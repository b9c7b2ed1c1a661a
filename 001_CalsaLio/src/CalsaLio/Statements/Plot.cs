/*
 * Holds a parsed PLOT statement as four unevaluated Expressions. The constructor tags the unit
 * with PLOT_TOKEN and stores them as given. toString rebuilds the statement text in the same order
 * the constructor takes them.
 */
using CalsaLio.Expressions;

namespace CalsaLio.Statements
{
    /// <summary>
    /// The PLOT statement: PLOT id, x, y, colour (set one pixel)
    /// </summary>
    public class Plot : LineUnit
    {
        private Expression id;
        private Expression x;
        private Expression y;
        private Expression color;

        public Expression Id
        {
            get { return id; }
        }

        public Expression X
        {
            get { return x; }
        }

        public Expression Y
        {
            get { return y; }
        }

        public Expression Color
        {
            get { return color; }
        }

        public Plot(Expression id, Expression x, Expression y, Expression color)
            : base()
        {
            setPrimaryOp(Op.PLOT_TOKEN);
            this.id = id;
            this.x = x;
            this.y = y;
            this.color = color;
        }

        public override string toString()
        {
            // All four operands are required, since each is dereferenced. For example, id 2, x 5,
            // y 7 and colour 1 give "PLOT 2, 5, 7, 1".
            return "PLOT " + id.toString() + ", " + x.toString() + ", " + y.toString() +
                ", " + color.toString();
        }
    }
}

/*
 * Holds a parsed PAINT statement as four unevaluated Expressions. The constructor tags the unit
 * with PAINT_TOKEN and stores them as given. toString rebuilds the statement text in the same
 * order the constructor takes them.
 */
using CalsaLio.Expressions;

namespace CalsaLio.Statements
{
    /// <summary>
    /// The PAINT statement: PAINT id, x, y, colour (flood fill from x, y)
    /// </summary>
    public class Paint : LineUnit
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

        public Paint(Expression id, Expression x, Expression y, Expression color)
            : base()
        {
            setPrimaryOp(Op.PAINT_TOKEN);
            this.id = id;
            this.x = x;
            this.y = y;
            this.color = color;
        }

        public override string toString()
        {
            // All four operands are required, since each is dereferenced. For example, id 1, x 10,
            // y 20 and colour 3 give "PAINT 1, 10, 20, 3".
            return "PAINT " + id.toString() + ", " + x.toString() + ", " + y.toString() +
                ", " + color.toString();
        }
    }
}

/*
 * Holds a parsed LINE statement as eight unevaluated Expressions, kept in the order they appear in
 * the statement's syntax. The constructor tags the unit with LINE_TOKEN and stores each argument
 * as given. Read-only properties hand the expressions to whatever evaluates them. toString
 * rebuilds the statement text by joining each expression's own text with commas.
 */
using CalsaLio.Expressions;

namespace CalsaLio.Statements
{
    /// <summary>
    /// The LINE statement:
    /// LINE id, x1, y1, x2, y2, lineType, mode, colour
    /// </summary>
    public class GraphicsLine : LineUnit
    {
        /// <summary>
        /// The first operand of LINE; it is kept unevaluated, like every field below.
        /// </summary>
        private Expression id;
        private Expression sourceX;
        private Expression sourceY;
        private Expression destinationX;
        private Expression destinationY;
        private Expression lineType;
        private Expression mode;
        private Expression color;

        public Expression Id
        {
            get { return id; }
        }

        public Expression SourceX
        {
            get { return sourceX; }
        }

        public Expression SourceY
        {
            get { return sourceY; }
        }

        public Expression DestinationX
        {
            get { return destinationX; }
        }

        public Expression DestinationY
        {
            get { return destinationY; }
        }

        public Expression LineType
        {
            get { return lineType; }
        }

        public Expression Mode
        {
            get { return mode; }
        }

        public Expression Color
        {
            get { return color; }
        }

        /// <summary>
        /// No argument is checked, so a null here is only noticed when toString dereferences it.
        /// </summary>
        public GraphicsLine(Expression id, Expression sourceX, Expression sourceY,
            Expression destinationX, Expression destinationY, Expression lineType,
            Expression mode, Expression color)
            : base()
        {
            // The unit is tagged with the LINE opcode before the operands are stored.
            setPrimaryOp(Op.LINE_TOKEN);
            this.id = id;
            this.sourceX = sourceX;
            this.sourceY = sourceY;
            this.destinationX = destinationX;
            this.destinationY = destinationY;
            this.lineType = lineType;
            this.mode = mode;
            this.color = color;
        }

        public override string toString()
        {
            // The operands are written in constructor order, so the text reads LINE id, x1, y1,
            // x2, y2, lineType, mode, colour. Every field must be non-null, because each one is
            // dereferenced here.
            return "LINE " + id.toString() + ", " + sourceX.toString() + ", " + sourceY.toString() +
                ", " + destinationX.toString() + ", " + destinationY.toString() +
                ", " + lineType.toString() + ", " + mode.toString() + ", " + color.toString();
        }
    }
}

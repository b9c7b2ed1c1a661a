/*
 * Represents a WRITE statement whose eight operands (screen, x, y, text, color, font, mode and
 * rotation) are stored as expression nodes and written back out as one comma-separated source
 * line. Both constructors tag the unit with the WRITE token. The parameterless one starts every
 * operand at null so they can be assigned through the properties. The full constructor takes mode
 * before rotation, which is also their output order.
 */
using CalsaLio.Expressions;

namespace CalsaLio.Statements
{
    /// <summary>
    /// Summary description for Write.
    /// </summary>
    public class Write : LineUnit
    {
        private Expression screen;
        private Expression x;
        private Expression y;
        private Expression text;
        private Expression color;
        private Expression font;
        private Expression mode;
        private Expression rotation;

        public Expression Screen
        {
            get { return screen; }
            set { screen = value; }
        }

        public Expression X
        {
            get { return x; }
            set { x = value; }
        }

        public Expression Y
        {
            get { return y; }
            set { y = value; }
        }

        public Expression Text
        {
            get { return text; }
            set { text = value; }
        }

        public Expression Color
        {
            get { return color; }
            set { color = value; }
        }

        public Expression Font
        {
            get { return font; }
            set { font = value; }
        }

        public Expression Rotation
        {
            get { return rotation; }
            set { rotation = value; }
        }

        public Expression Mode
        {
            get { return mode; }
            set { mode = value; }
        }

        public Write()
            : base()
        {
            setPrimaryOp(Op.WRITE_TOKEN);
            screen = null;
            x = null;
            y = null;
            text = null;
            color = null;
            font = null;
            rotation = null;
            mode = null;
        }

        public Write(Expression screen, Expression x, Expression y,
            Expression text, Expression color, Expression font, Expression mode, Expression rotation)
            : base()
        {
            setPrimaryOp(Op.WRITE_TOKEN);
            this.screen = screen;
            this.x = x;
            this.y = y;
            this.text = text;
            this.color = color;
            this.font = font;
            // The fields are assigned in a different order than the parameters, but each parameter
            // goes to the field of the same name.
            this.rotation = rotation;
            this.mode = mode;

        }

        public override string toString()
        {
            // The first six operands are always printed, so each must be non-null when this runs.
            // Only mode and rotation are optional.
            string str = "WRITE " + screen.toString() + ", " + x.toString() +
                    ", " + y.toString() + ", " + text.toString() + ", " + color.toString() +
                    ", " + font.toString();

            if (mode != null)
            {
                str += ", " + mode.toString();
                // Rotation is printed only when mode is present, because the operands are
                // positional. With mode null, a set rotation is left out, giving "WRITE s, x, y,
                // t, c, f". With both present, the line ends in ", m, r".
                if (rotation != null)
                    str += ", " + rotation.toString();
            }

            return str;
        }
    }
}

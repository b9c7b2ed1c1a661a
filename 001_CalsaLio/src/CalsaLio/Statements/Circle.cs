/*
 * Holds the ten parsed argument expressions of a CIRCLE statement and tags the unit with the
 * CIRCLE token so it is recognised as that statement. The constructor stores the expressions, and
 * the read-only properties hand them back in the same order for evaluation elsewhere.
 */
using CalsaLio.Expressions;

namespace CalsaLio.Statements
{
    /// <summary>
    /// CIRCLE id, x, y, radius, startAngle, endAngle, ratio, style, colour, mode
    /// (the angles and the ratio are floats, the rest integers).
    /// </summary>
    public class Circle : LineUnit
    {
        private Expression screenId;
        private Expression x;
        private Expression y;
        private Expression radius;
        private Expression startAngle;
        private Expression endAngle;
        private Expression ratio;
        private Expression styleType;
        private Expression color;
        private Expression mode;

        public Expression ScreenId
        {
            get { return screenId; }
        }

        public Expression X
        {
            get { return x; }
        }

        public Expression Y
        {
            get { return y; }
        }

        public Expression Radius
        {
            get { return radius; }
        }

        public Expression StartAngle
        {
            get { return startAngle; }
        }

        public Expression EndAngle
        {
            get { return endAngle; }
        }

        public Expression Ratio
        {
            get { return ratio; }
        }

        public Expression StyleType
        {
            get { return styleType; }
        }

        public Expression Color
        {
            get { return color; }
        }

        public Expression Mode
        {
            get { return mode; }
        }

        public Circle(Expression screenId, Expression x, Expression y, Expression radius,
            Expression startAngle, Expression endAngle, Expression ratio,
            Expression styleType, Expression color, Expression mode)
            : base()
        {
            // Marks this LineUnit as CIRCLE; the ten argument expressions are kept as parsed, not
            // evaluated.
            setPrimaryOp(Op.CIRCLE_TOKEN);
            this.screenId = screenId;
            this.x = x;
            this.y = y;
            this.radius = radius;
            this.startAngle = startAngle;
            this.endAngle = endAngle;
            this.ratio = ratio;
            this.styleType = styleType;
            this.color = color;
            this.mode = mode;
        }

        /// <summary>
        /// Rebuilds the source text with the arguments in constructor order, each joined by ", ".
        /// </summary>
        public override string toString()
        {
            // Every one of the ten expressions has its toString called, so all of them must be
            // non-null when this runs.
            return "CIRCLE " + screenId.toString() + ", " + x.toString() + ", " + y.toString() +
                ", " + radius.toString() + ", " + startAngle.toString() + ", " + endAngle.toString() +
                ", " + ratio.toString() + ", " + styleType.toString() + ", " + color.toString() +
                ", " + mode.toString();
        }
    }
}

/*
 * Holds a parsed SCREEN statement as unevaluated Expressions: three required operands and an
 * optional fourth one for the sprite layers. The constructor tags the unit with SCREEN_TOKEN and
 * stores the operands as given, with null meaning the fourth was not written. toString appends the
 * fourth operand only when it is present.
 */
using CalsaLio.Expressions;

namespace CalsaLio.Statements
{
    /// <summary>
    /// The SCREEN statement: SCREEN id, width, height [, spriteLayers]
    /// (width or height &lt;= 0 closes the screen).
    /// </summary>
    public class Screen : LineUnit
    {
        private Expression screenId;
        private Expression width;
        private Expression height;
        private Expression numLayers;

        public Expression ScreenId
        {
            get { return screenId; }
        }

        public Expression Width
        {
            get { return width; }
        }

        public Expression Height
        {
            get { return height; }
        }

        // maximum number of sprite layers, null when not given
        public Expression NumLayers
        {
            get { return numLayers; }
        }

        /// <summary>
        /// screenId, width and height must be non-null, because toString dereferences them;
        /// numLayers may be null.
        /// </summary>
        public Screen(Expression screenId, Expression width, Expression height, Expression numLayers)
            : base()
        {
            setPrimaryOp(Op.SCREEN_TOKEN);
            this.screenId = screenId;
            this.width = width;
            this.height = height;
            this.numLayers = numLayers;
        }

        public override string toString()
        {
            string str = "SCREEN " + screenId.toString() + ", " + width.toString() +
                ", " + height.toString();

            // When the layer count is absent, the text ends after the height, as in "SCREEN 1,
            // 320, 200"; when it is present, it becomes "SCREEN 1, 320, 200, 4".
            if (numLayers != null)
                str += ", " + numLayers.toString();

            return str;
        }
    }
}

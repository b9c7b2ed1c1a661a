using CalsaLio.Expressions;

namespace CalsaLio.Statements {
    /// <summary>
    /// A BITMAP statement.
    /// </summary>
    public class Bitmap : LineUnit {
        /// <summary>
        /// The identifier of the console (screen) on which to print the bitmap.
        /// </summary>
        private Expression screenId;
        /// <summary>
        /// The identifier of the bitmap to print.
        /// </summary>
        private Expression bmpId;
        /// <summary>
        /// The top-left X coordinate of the bitmap.
        /// </summary>
        private Expression bx;
        /// <summary>
        /// The top-left Y coordinate of the bitmap.
        /// </summary>
        private Expression by;
        /// <summary>
        /// The width of the bitmap.
        /// </summary>
        private Expression bw;
        /// <summary>
        /// The height of the bitmap.
        /// </summary>
        private Expression bh;
        /// <summary>
        /// The X coordinate on the console to print the bitmap to.
        /// </summary>
        private Expression x;
        /// <summary>
        /// The Y coordinate on the console to print the bitmap to.
        /// </summary>
        private Expression y;
        /// <summary>
        /// Gets or sets the screen ID.
        /// </summary>
        public Expression ScreenId {
            get { return screenId; }
            set { screenId = value; }
        }

        /// <summary>
        /// Gets or sets the bitmap ID.
        /// </summary>
        public Expression BitmapId {
            get { return bmpId; }
            set { bmpId = value; }
        }

        /// <summary>
        /// Gets or sets the bitmap X coordinate.
        /// </summary>
        public Expression BitmapX {
            get { return bx; }
            set { bx = value; }
        }

        /// <summary>
        /// Gets or sets the bitmap Y coordinate.
        /// </summary>
        public Expression BitmapY {
            get { return by; }
            set { by = value; }
        }

        /// <summary>
        /// Gets or sets the bitmap width.
        /// </summary>
        public Expression BitmapW {
            get { return bw; }
            set { bw = value; }
        }

        /// <summary>
        /// Gets or sets the bitmap height.
        /// </summary>
        public Expression BitmapH {
            get { return bh; }
            set { bh = value; }
        }

        /// <summary>
        /// Gets or sets the screen X coordinate.
        /// </summary>
        public Expression ScreenX {
            get { return x; }
            set { x = value; }
        }

        /// <summary>
        /// Gets or sets the screen Y coordinate.
        /// </summary>
        public Expression ScreenY {
            get { return y; }
            set { y = value; }
        }
        /// <summary>
        /// Default constructor.
        /// </summary>
        public Bitmap() {
            // Every operand starts null and must be set through the properties before toString,
            // which dereferences all eight.
            setPrimaryOp(Op.BITMAP_TOKEN);
            screenId = null;
            bmpId = null;
            bx = null;
            by = null;
            bw = null;
            bh = null;
            x = null;
            y = null;
        }

        /// <summary>
        /// Parameterized constructor.
        /// </summary>
        /// <param name="screenId">The screen ID.</param>
        /// <param name="bmpId">The bitmap ID.</param>
        /// <param name="bx">The top-left X coordinate of the bitmap.</param>
        /// <param name="by">The top-left Y coordinate of the bitmap.</param>
        /// <param name="bw">The width of the bitmap.</param>
        /// <param name="bh">The height of the bitmap.</param>
        /// <param name="x">The X coordinate on the console to print the bitmap to.</param>
        /// <param name="y">The Y coordinate on the console to print the bitmap to.</param>
        public Bitmap(Expression screenId, Expression bmpId, Expression bx, Expression by, Expression bw, Expression bh, Expression x, Expression y) {
            // Parameter order matches the printed order: screen, bitmap, the source rectangle (x,
            // y, width, height), then the destination position on the screen.
            setPrimaryOp(Op.BITMAP_TOKEN);
            this.screenId = screenId;
            this.bmpId = bmpId;
            this.bx = bx;
            this.by = by;
            this.bw = bw;
            this.bh = bh;
            this.x = x;
            this.y = y;
        }

        /// <summary>
        /// Provides the string representation of the LineUnit.
        /// </summary>
        /// <returns>The string representation of the LineUnit.</returns>
        public override string toString() {
            // For example, operands s, b, 0, 0, 16, 16, 10, 20 print as "BITMAP s, b, 0, 0, 16,
            // 16, 10, 20".
            return "BITMAP " + screenId.toString() + ", " + bmpId.toString() + ", " + bx.toString() + ", " + by.toString() + ", " + bw.toString() + ", " + bh.toString() + ", " + x.toString() + ", " + y.toString();
        }
    }
}

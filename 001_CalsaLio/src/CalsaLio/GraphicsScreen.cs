/*
 * Provides a fixed-size window with an off-screen canvas that drawing calls from any thread write
 * into, along with polled and blocking keyboard and mouse input and sine-tone playback through
 * DirectSound. Most public drawing methods re-run themselves on the UI thread with Invoke, change
 * backgroundImage and bump refreshRequestCount; the Windows Forms timer started by engage repaints
 * the panel only when that count is above zero. A repaint copies backgroundImage into cacheImage,
 * lets the SpriteManager draw its layers over it and shows the result, so sprites never touch the
 * canvas itself. Text, glyphs and ellipses are first drawn white on black in scratch bitmaps and
 * then copied as a mask, either in the given color or XORed with the canvas. Key and mouse
 * handlers fill shared fields that keypressed and mousepressed poll, while inkey and inmouse block
 * on AutoResetEvents until a handler or FormClosing signals them.
 */
using System;
using System.Drawing;
using System.Drawing.Text;
using System.Windows.Forms;
using System.Threading;
using System.Collections.Generic;
using System.Linq;
using RenroNor;
using System.Drawing.Imaging;
using Microsoft.DirectX.DirectSound;

namespace CalsaLio
{
    public class GraphicsScreen : System.Windows.Forms.Form
    {
        const int R2_BLACK = 1;
        const int R2_NOTMERGEPEN = 2;
        const int R2_MASKNOTPEN = 3;
        const int R2_NOTCOPYPEN = 4;
        const int R2_MASKPENNOT = 5;
        const int R2_NOT = 6;
        const int R2_XORPEN = 7;
        const int R2_NOTMASKPEN = 8;
        const int R2_MASKPEN = 9;
        const int R2_NOTXORPEN = 10;
        const int R2_NOP = 11;
        const int R2_MERGENOTPEN = 12;
        const int R2_COPYPEN = 13;
        const int R2_MERGEPENNOT = 14;
        const int R2_MERGEPEN = 15;
        const int R2_WHITE = 16;
        const int R2_LAST = 16;

        const int SRCCOPY = 0x00CC0020;
        const int SRCPAINT = 0x00EE0086;
        const int SRCAND = 0x008800C6;
        const int SRCINVERT = 0x00660046;
        const int SRCERASE = 0x00440328;
        const int NOTSRCCOPY = 0x00330008;
        const int NOTSRCERASE = 0x001100A6;
        const int MERGECOPY = 0x00C000CA;
        const int MERGEPAINT = 0x00BB0226;
        const int PATCOPY = 0x00F00021;
        const int PATPAINT = 0x00FB0A09;
        const int PATINVERT = 0x005A0049;
        const int DSTINVERT = 0x00550009;
        const int BLACKNESS = 0x00000042;
        const int WHITENESS = 0x00FF0062;

        const int BS_SOLID = 0;
        const int BS_NULL = 1;
        const int BS_HOLLOW = 1;
        const int BS_HATCHED = 2;
        const int BS_PATTERN = 3;
        const int BS_INDEXED = 4;
        const int BS_DIBPATTERN = 5;
        const int BS_DIBPATTERNPT = 6;
        const int BS_PATTERN8X8 = 7;
        const int BS_DIBPATTERN8X8 = 8;
        const int BS_MONOPATTERN = 9;

        const int HS_HORIZONTAL = 0;
        const int HS_VERTICAL = 1;
        const int HS_FDIAGONAL = 2;
        const int HS_BDIAGONAL = 3;
        const int HS_CROSS = 4;
        const int HS_DIAGCROSS = 5;

        const int PS_SOLID = 0;
        const int PS_DASH = 1;
        const int PS_DOT = 2;
        const int PS_DASHDOT = 3;
        const int PS_DASHDOTDOT = 4;
        const int PS_NULL = 5;
        const int PS_INSIDEFRAME = 6;
        const int PS_USERSTYLE = 7;
        const int PS_ALTERNATE = 8;
        const int PS_STYLE_MASK = 0x0000000F;

        const int PS_ENDCAP_ROUND = 0x00000000;
        const int PS_ENDCAP_SQUARE = 0x00000100;
        const int PS_ENDCAP_FLAT = 0x00000200;
        const int PS_ENDCAP_MASK = 0x00000F00;

        const int PS_JOIN_ROUND = 0x00000000;
        const int PS_JOIN_BEVEL= 0x00001000;
        const int PS_JOIN_MITER = 0x00002000;
        const int PS_JOIN_MASK = 0x0000F000;

        const int PS_COSMETIC = 0x00000000;
        const int PS_GEOMETRIC = 0x00010000;
        const int PS_TYPE_MASK = 0x000F0000;

        const int RGN_AND = 1;
        const int RGN_OR = 2;
        const int RGN_XOR = 3;
        const int RGN_DIFF = 4;
        const int RGN_COPY = 5;
        const int RGN_MIN = 1;
        const int RGN_MAX = 5;

        const int BLACKONWHITE = 1;
        const int WHITEONBLACK = 2;
        const int COLORONCOLOR = 3;
        const int HALFTONE = 4;
        const int MAXSTRETCHBLTMODE = 4;

        /// <summary>
        /// Buffer of the note now playing; it is created and disposed within each
        /// playDirectSoundNote call, which runs under the lock on soundDevice taken in playSound.
        /// </summary>
        private SecondaryBuffer applicationBuffer;
        private Microsoft.DirectX.DirectSound.Device soundDevice;
        /// <summary>
        /// Pending notes for the background sound thread; enqueueNote adds at the front and
        /// soundThreadHandler takes from the back, so notes play in the order they were queued.
        /// Every access goes through a lock on this list.
        /// </summary>
        private LinkedList<Note> asyncNotes;
        /// <summary>
        /// Non-null while a sound thread is draining asyncNotes; it is set and cleared only while
        /// asyncNotes is locked.
        /// </summary>
        private Thread soundThread;
        struct Note
        {
            public int frequency;
            public int duration;
        }

        /// <summary>
        /// Canvas size in pixels; every bitmap has this size and all pixel bounds checks use these
        /// two fields.
        /// </summary>
        private int internalWidth;
        private int internalHeight;
        /// <summary>
        /// Persistent canvas that the drawing calls change; most pixel reads and writes on it are
        /// wrapped in lock (backgroundImage).
        /// </summary>
        private Bitmap backgroundImage;
        /// <summary>
        /// Scratch mask: text, glyphs and ellipses are drawn white on black here before being
        /// copied to the canvas.
        /// </summary>
        private Bitmap tmpImage;
        /// <summary>
        /// Holds the mask after the optional rotation in rotateAndRender.
        /// </summary>
        private Bitmap transformImage;
        /// <summary>
        /// Composite of canvas plus sprites, rebuilt on every paint.
        /// </summary>
        private Bitmap cacheImage;
        private Graphics backgroundGraphics;
        private Graphics tmpGraphics;
        private Graphics transformGraphics;
        private Graphics cacheGraphics;

        private SpriteManager spriteManager;
        private FlickerFreePanel drawingPanel;

        /// <summary>
        /// Number of changes since the last repaint; refreshTimer_Tick repaints when it is above
        /// zero and then sets it back to zero. Only whether it is non-zero matters, not the exact
        /// count.
        /// </summary>
        public int refreshRequestCount;

        class FlickerFreePanel : Panel
        {
            protected override CreateParams CreateParams
            {
                get
                {
                    CreateParams cp = base.CreateParams;
                    cp.ExStyle |= 0x20; // Turn on WS_EX_TRANSPARENT
                    return cp;
                }
            }

            /// <summary>
            /// Leaving out background erasing keeps the panel from being cleared before Paint
            /// covers it with the full cache image, which would flicker.
            /// </summary>
            protected override void OnPaintBackground(PaintEventArgs e)
            {
            }
        }


        public bool BreakPressed
        {
            get { return breakPressed; }
        }

        public bool EscapePressed
        {
            get { return escapePressed; }
        }

        public string Title
        {
            get { return Text; }
            set { Text = value; }
        }

        public int RefreshRate
        {
            // Timer interval in milliseconds; the constructor sets 18.
            get { return refreshTimer.Interval; }
            set { refreshTimer.Interval = value; }
        }

        public bool RefreshEnabled
        {
            get { return refreshTimer.Enabled; }
            set { refreshTimer.Enabled = value; }
        }

        public Size ScreenSize
        {
            get { return new System.Drawing.Size(internalWidth, internalHeight); }
        }

        public Color BackgroundColor
        {
            set { bg = value; }
            get { return bg; }
        }
        private Color bg;

        /// <summary>
        /// True while inmouse waits; MouseClick records a click only then.
        /// </summary>
        private bool isInMouse;
        /// <summary>
        /// Last button down: 0 none, 1 left, 2 middle, 3 right.
        /// </summary>
        private int mouseButtonPressed;
        /// <summary>
        /// Result handed back by inmouse: x, y and button of the click that ended the wait; slot 0
        /// starts at -1.
        /// </summary>
        private int[] inMouseState = new int[3];
        /// <summary>
        /// Last pointer position over the panel, updated on move, down and up; mousepressed returns
        /// this same array, so a caller holding it sees it change later.
        /// </summary>
        private int[] mouseLocation = new int[] {-1, -1};
        /// <summary>
        /// Returned by mousepressed when the requested button is not the one recorded as down.
        /// </summary>
        private int[] nomouse = new int[] { -1, -1 };
        /// <summary>
        /// True while inkey waits; KeyUp hands the released key over only then.
        /// </summary>
        private bool isInKey;
        /// <summary>
        /// Key string passed from KeyUp to inkey; Escape and Pause set it to null.
        /// </summary>
        private string inKeyString;
        private AutoResetEvent inMouseMonitor = new AutoResetEvent(false);
        private AutoResetEvent inKeyMonitor = new AutoResetEvent(false);

        private System.Windows.Forms.Timer refreshTimer;
        /// <summary>
        /// Key currently held, as produced by Env.keysToString; cleared on key up, on Escape or
        /// Pause, or when keypressed consumes it.
        /// </summary>
        private string keyCodeBeingPressed;
        private System.ComponentModel.IContainer components;
        private bool breakPressed;
        private bool escapePressed;
        /// <summary>
        /// The flags stay set until resetUserInterrupt, so a drawing loop can check them at its own
        /// pace.
        /// </summary>
        public bool userInterruptPressed()
        {
            return escapePressed || breakPressed;
        }
        public void resetUserInterrupt()
        {
            escapePressed = false;
            breakPressed = false;
        }


        /// <summary>
        /// Each Graphics is disposed before the bitmap it draws into.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            if (disposing)
            {
                lock (backgroundGraphics)   // clearScreen draws on the caller's thread
                {
                    backgroundGraphics.Dispose();
                }
                cacheGraphics.Dispose();
                tmpGraphics.Dispose();
                transformGraphics.Dispose();
                cacheImage.Dispose();
                backgroundImage.Dispose();
                tmpImage.Dispose();
                transformImage.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds four w by h bitmaps, a panel of the same client size, input handlers, a sprite
        /// manager, the refresh timer and a DirectSound device. The timer starts disabled, so
        /// nothing is shown until engage or RefreshEnabled turns it on.
        /// </summary>
        public GraphicsScreen(int w, int h, int layers)
        {
            bg = Color.White;

            internalHeight = h;
            internalWidth = w;
            escapePressed = false;
            breakPressed = false;

            setupImages(ref cacheImage, ref cacheGraphics, bg, w, h);
            setupImages(ref backgroundImage, ref backgroundGraphics, bg, w, h);
            // The scratch bitmaps start black because black is the "not drawn" value of the masks.
            setupImages(ref tmpImage, ref tmpGraphics, Color.Black, w, h);
            setupImages(ref transformImage, ref transformGraphics, Color.Black, w, h);

            components = new System.ComponentModel.Container();

            drawingPanel = new FlickerFreePanel();
            drawingPanel.BorderStyle = BorderStyle.None;
            drawingPanel.Size = new System.Drawing.Size(w, h);

            SuspendLayout();

            // No automatic scaling, so one canvas pixel maps to one screen pixel.
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowOnly;
            Controls.Add(drawingPanel);
            ClientSize = new System.Drawing.Size(drawingPanel.Bounds.Width, drawingPanel.Bounds.Height);
            MaximizeBox = false;
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;

            keyCodeBeingPressed = null;
            isInKey = false;
            inKeyString = null;
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(GraphicsScreen_KeyDown);
            this.KeyUp += new System.Windows.Forms.KeyEventHandler(GraphicsScreen_KeyUp);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(GraphicsScreen_FormClosing);

            isInMouse = false;
            inMouseState[0] = -1;
            this.drawingPanel.MouseDown += new System.Windows.Forms.MouseEventHandler(GraphicsScreen_MouseDown);
            this.drawingPanel.MouseUp += new System.Windows.Forms.MouseEventHandler(GraphicsScreen_MouseUp);
            this.drawingPanel.MouseMove += new System.Windows.Forms.MouseEventHandler(GraphicsScreen_MouseMove);
            this.drawingPanel.MouseClick += new System.Windows.Forms.MouseEventHandler(GraphicsScreen_MouseClick);

            this.drawingPanel.Paint += new System.Windows.Forms.PaintEventHandler(this.drawingPanel_Paint);

            // 0 disables sprites, so setSprite and removeSprite then do nothing; -1 uses
            // SpriteManager's default constructor; any other value is passed on as the layer
            // count.
            if (layers == 0)
                spriteManager = null;
            else if (layers == -1)
                spriteManager = new SpriteManager();
            else
                spriteManager = new SpriteManager(layers);

            this.refreshTimer = new System.Windows.Forms.Timer(this.components);
            this.refreshTimer.Interval = 18;
            this.refreshTimer.Enabled = false;
            this.refreshTimer.Tick += new System.EventHandler(this.refreshTimer_Tick);
            refreshRequestCount = 0;

            this.ResumeLayout(true);

            applicationBuffer = null;
            // SetCooperativeLevel needs the window handle, and reading Handle creates it if the
            // window has none yet.
            soundDevice = new Microsoft.DirectX.DirectSound.Device();
            soundDevice.SetCooperativeLevel(this.Handle, Microsoft.DirectX.DirectSound.CooperativeLevel.Normal);
            soundThread = null;
            asyncNotes = new LinkedList<Note>();

            // Pinning both size limits to the current size keeps the window from being resized.
            MaximumSize = Size;
            MinimumSize = Size;
        }

        /// <summary>
        /// Rebuilds the composite on every paint: canvas first, then sprite layers, then one blit
        /// to the screen, so moving sprites never leave traces on the canvas.
        /// </summary>
        private void drawingPanel_Paint(object sender, PaintEventArgs e)
        {
            lock (backgroundImage)
            {
                cacheGraphics.DrawImageUnscaled(backgroundImage, 0, 0);
            }
            if (spriteManager != null)
                spriteManager.redrawAll(cacheGraphics);

            e.Graphics.DrawImageUnscaled(cacheImage, 0, 0);
        }


        /// <summary>
        /// Resetting the count before Refresh lets changes made during the paint trigger the next
        /// tick. Stopping and restarting the timer around the synchronous Refresh makes the next
        /// interval begin only after the paint has finished.
        /// </summary>
        private void refreshTimer_Tick(object sender, System.EventArgs e)
        {
            if (refreshTimer.Enabled)
                if (refreshRequestCount > 0)
                {
                    refreshRequestCount = 0;
                    refreshTimer.Stop();
                    drawingPanel.Refresh();
                    refreshTimer.Start();
                }
        }
        /// <summary>
        /// Creates an ARGB bitmap and a Graphics for it in pixel units, filled with the given
        /// color; the single-bit text hint asks for unsmoothed text so masks hold only black and
        /// white.
        /// </summary>
        private void setupImages(ref Bitmap image, ref Graphics graphics, Color background, int w, int h)
        {
            image = new Bitmap(w, h, PixelFormat.Format32bppArgb);
            graphics = Graphics.FromImage(image);
            graphics.SetClip(new Rectangle(0, 0, w, h));
            graphics.Clear(background);
            graphics.TextRenderingHint = TextRenderingHint.SingleBitPerPixel;
            graphics.PageUnit = System.Drawing.GraphicsUnit.Pixel;
        }

        /// <summary>
        /// Counting one request makes the first tick paint even if nothing has been drawn yet.
        /// </summary>
        public void engage()
        {
            refreshRequestCount++;
            refreshTimer.Start();
        }

        /// <summary>
        /// Stops repainting and drops all sprites; the canvas itself is kept.
        /// </summary>
        public void destroyRefreshThread()
        {
            refreshTimer.Stop();
            if (spriteManager != null)
                spriteManager.clearAll();
        }

        private delegate void Shutdown();
        /// <summary>
        /// Callable from any thread: it re-runs itself on the UI thread, then does nothing if the
        /// form is already disposed or hidden.
        /// </summary>
        public void shutdown()
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new Shutdown(shutdown));
                return;
            }
            if (this.IsDisposed)
                return;

            if (!Visible)
                return;

            Hide();
            Close();
        }

        /// <summary>
        /// Runs on the caller's thread without Invoke; it locks backgroundGraphics, the same object
        /// Dispose locks.
        /// </summary>
        public void clearScreen()
        {
            lock (backgroundGraphics)
            {
                backgroundGraphics.Clear(bg);
            }
            if (spriteManager != null)
                spriteManager.clearAll();
            refreshRequestCount++;
        }

        public void setSprite(Bitmap sprite, int x, int y, int layer)
        {
            if (spriteManager != null)
            {
                spriteManager.setSprite(sprite, x, y, layer);
                refreshRequestCount++;
            }
        }

        public void removeSprite(int layer)
        {
            if (spriteManager != null)
            {
                spriteManager.removeLayer(layer);
                refreshRequestCount++;
            }
        }

        /// <summary>
        /// Polls without blocking. The argument is trimmed and upper-cased before an exact
        /// comparison, so keypressed(" a ", 0) compares "A". With reset above zero a match also
        /// clears the held key, so one press is reported only once.
        /// </summary>
        public bool keypressed(string str, int reset)
        {
            if (str == null) return false;
            if (keyCodeBeingPressed == null) return false;

            str = str.Trim().ToUpper();
            if (str.Equals("")) return false;
            bool match = false;
            if (keyCodeBeingPressed.Equals(str))
            {
                match = true;
                if (reset > 0)
                    keyCodeBeingPressed = null;
            }
            return match;
        }


        /// <summary>
        /// Blocks the calling thread until a key is released. The key handlers run on the UI
        /// thread, so calling this from the UI thread would keep them from ever running. Escape or
        /// Pause end the wait with null, and closing the window also ends it.
        /// </summary>
        public string inkey()
        {
            string res = "";

            isInKey = true;

            inKeyMonitor.WaitOne();
            inKeyMonitor.Reset();

            isInKey = false;
            res = inKeyString;
            inKeyString = null;
            return res;
        }

        /// <summary>
        /// Button numbers follow mouseButtonPressed. With reset above zero a match clears the
        /// button, so one press is reported once.
        /// </summary>
        public int[] mousepressed(int button, int reset)
        {
            if (mouseButtonPressed != button)
                return nomouse;
            if (reset > 0)
                mouseButtonPressed = 0;
            return mouseLocation;
        }

        /// <summary>
        /// The loop exits only after MouseClick or FormClosing has cleared isInMouse. After a close
        /// the array still holds the previous click, or -1 in slot 0 if there was none.
        /// </summary>
        public int[] inmouse()
        {
            isInMouse = true;
            while (isInMouse)
            {
                inMouseMonitor.WaitOne();
                inMouseMonitor.Reset();
            }

            return inMouseState;
        }

        private delegate void RenderBitmap(Bitmap bmp, int sx, int sy, int sw, int sh, int dx, int dy);

        /// <summary>
        /// Copies the sw by sh source rectangle at (sx, sy) into a temporary bitmap, then draws
        /// that unscaled with its top-left corner at (dx, dy) on the canvas.
        /// </summary>
        public void renderBitmap(Bitmap bmp, int sx, int sy, int sw, int sh, int dx, int dy)
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new RenderBitmap(renderBitmap), new object[] { bmp, sx, sy, sw, sh, dx, dy });
                return;
            }

            Bitmap tmp = new Bitmap(sw, sh, PixelFormat.Format32bppArgb);
            Graphics g = Graphics.FromImage(tmp);
            Rectangle rec = new Rectangle(sx, sy, sw, sh);

            g.DrawImage(bmp, 0, 0, rec, System.Drawing.GraphicsUnit.Pixel);

            backgroundGraphics.DrawImageUnscaled(tmp, dx, dy);
            g.Dispose();
            tmp.Dispose();

            refreshRequestCount++;
        }

        private delegate void RenderLine(int type, int mode, int sx, int sy, int dx, int dy, int color);
        /// <summary>
        /// type 0 draws a line, 4 a bold line, 1 a rectangle outline, 2 a filled rectangle in color
        /// and 3 a filled rectangle in the background color; other values draw nothing. mode above
        /// zero XORs with the canvas.
        /// </summary>
        public void renderLine(int type, int mode, int sx, int sy, int dx, int dy, int color)
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new RenderLine(internalRenderLine), new object[] { type, mode, sx, sy, dx, dy, color });
            }
            else
            {
                internalRenderLine(type, mode, sx, sy, dx, dy, color);
            }

            // Counted on the caller's thread after the drawing has finished, since Invoke waits
            // for it.
            refreshRequestCount++;
        }

        private delegate void RenderCircle(int type,  // 0 = arc, 1 = Filled Pie, 2 = unfilled pie, 3=filled arc
                            int x, int y,
                            int w, int h,
                            float sdeg, float edeg,
                            int color, int mode);
        public void renderCircle(int type,  // 0 = arc, 1 = Filled Pie, 2 = unfilled pie, 3=filled arc
                                int x, int y,
                                int w, int h,
                                float sdeg, float edeg,
                                int color, int mode)
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new RenderCircle(internalRenderCircle), new object[] { type, x, y, w, h, sdeg, edeg, color, mode });
            }
            else
            {
                internalRenderCircle(type, x, y, w, h, sdeg, edeg, color, mode);
            }
            refreshRequestCount++;
        }

        private delegate void WriteDelegate(string str, Font font, int color, int x, int y, int mode, bool rotate, float angle);
        /// <summary>
        /// Draws white text at (x, y) on the cleared black scratch bitmap, then rotateAndRender
        /// copies the white pixels to the canvas in color.
        /// </summary>
        public void renderText(string str, Font font, int color, int x, int y, int mode, bool rotate, float angle)
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new WriteDelegate(renderText), new object[] { str, font, color, x, y, mode, rotate, angle });
                return;
            }

            tmpGraphics.Clear(Color.Black);
            Brush brush = new SolidBrush(Color.White);

            Size text_size;
            Nullable<Rectangle> stringArea = null;

            // Unrotated text needs only its measured box scanned; rotated text leaves stringArea
            // null so the whole transformed bitmap is scanned.
            if (!rotate)
            {
                text_size = tmpGraphics.MeasureString(str, font).ToSize();
                stringArea = new Nullable<Rectangle>(new Rectangle(x, y, text_size.Width, text_size.Height));
            }

            tmpGraphics.DrawString(str,
                                font,
                                brush,
                                (float)x,
                                (float)y);
            brush.Dispose();
            rotateAndRender(tmpImage, x, y, stringArea, rotate, angle, color, mode);

            refreshRequestCount++;
        }


        private delegate void RenderCharDirect(string text,
                                        int xpos, int ypos,
                                        int xscale, int yscale,
                                        int color, int mode,
                                        bool rotate, float angle);

        /// <summary>
        /// Draws text with the 8 by 8 glyphs in CharManager.charTableHash, each glyph cell enlarged
        /// to an xscale by yscale block of pixels.
        /// </summary>
        public void renderCharDirect(   string text,
                                        int xpos, int ypos,
                                        int xscale, int yscale,
                                        int color, int mode,
                                        bool rotate, float angle)
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new RenderCharDirect(renderCharDirect), new object[] { text, xpos, ypos,
                                                                            xscale, yscale,
                                                                            color, mode,
                                                                            rotate, angle});
                return;

            }

            Nullable<Rectangle> stringArea = null;
            // Box of the scaled glyphs; for "AB" at xscale 2 and yscale 3 it is 32 wide and 24
            // high.
            if (!rotate)
                stringArea = new Nullable<Rectangle>(new Rectangle(xpos, ypos,
                                                                    text.Length * xscale * 8,
                                                                    yscale * 8));

            tmpGraphics.Clear(Color.Black);
            Point org = new Point(xpos, ypos);
            Point mapping = new Point(0, 0);

            for (int ci = 0; ci < text.Length; ci++)
            {
                char c = text[ci];
                int charTablei = 0;
                // charTablei walks the glyph's 64 cells row by row, so cell (xx, yy) is index yy *
                // 8 + xx; it advances once per cell, after all scaled copies of that cell are set.
                for (int yy = 0; yy < 8; yy++)
                    for (int xx = 0; xx < 8; xx++)
                    {
                        for (int xscalei = 0; xscalei < xscale; xscalei++)
                            for (int yscalei = 0; yscalei < yscale; yscalei++)
                                if (CharManager.charTableHash[c, charTablei] == true)
                                {
                                    mapping.X = xpos + xx * xscale + xscalei;
                                    mapping.Y = ypos + yy * yscale + yscalei;

                                    // tmpImage is canvas-sized, so pixels outside the canvas are
                                    // skipped.
                                    if (mapping.X >= 0 && mapping.Y >= 0
                                        && mapping.X < internalWidth && mapping.Y < internalHeight)
                                        tmpImage.SetPixel(mapping.X, mapping.Y, Color.White);
                                }
                        charTablei++;
                    }
                // The next glyph starts 8 * xscale pixels to the right; org keeps the start point
                // for rotation and copying.
                xpos += 8 * xscale;
            }
           rotateAndRender(tmpImage, org.X, org.Y, stringArea, rotate, angle, color, mode);
            refreshRequestCount++;
        }

        private delegate int GetPixelDelegate(int x, int y);
        /// <summary>
        /// Returns the canvas pixel as an ARGB int, or 0 for coordinates outside the canvas; that
        /// check comes before marshalling, so such calls need no Invoke.
        /// </summary>
        public int getPixel(int x, int y)
        {
            if (x < 0 || y < 0 || x >= internalWidth || y >= internalHeight)
                return 0x00000000;

            if (this.InvokeRequired)
            {
                GetPixelDelegate d = new GetPixelDelegate(getPixel);
                return (int)this.Invoke(d, new object[] {x, y});
            }
            int res;
            lock (backgroundImage)
            {
                res = backgroundImage.GetPixel(x, y).ToArgb();
            }
            return res;
        }

        private delegate void SetPixelDelegate(int x, int y, int color);
        public void setPixel(int x, int y, int color)
        {
            if (x < 0 || y < 0 || x >= internalWidth || y >= internalHeight)
                return;

            if (this.InvokeRequired)
            {
                SetPixelDelegate d = new SetPixelDelegate(setPixel);
                this.Invoke(d, new object[] { x, y, color });
                return;
            }

            // Alpha is forced to opaque whatever the caller passes, so 0x00FF0000 is stored as
            // 0xFFFF0000.
            color = color | unchecked((int)0xFF000000);
            lock (backgroundImage)
            {
                backgroundImage.SetPixel(x, y, Color.FromArgb(color));
            }
            refreshRequestCount++;
        }

        // flood fill algorithm
        private class ScanLine
        {
            /// <summary>
            /// A horizontal run of same-colored pixels from leftx to rightx inclusive on row y.
            /// </summary>
            public int leftx;
            public int rightx;
            public int y;
            public ScanLine()
            {
                leftx = 0;
                rightx = 0;
                y = 0;
            }
            public bool equals(ScanLine o2)
            {
                if (this.leftx != o2.leftx) return false;
                if (this.rightx != o2.rightx) return false;
                if (this.y != o2.y) return false;
                return true;
            }
        }

        private delegate void InvokedPaint(int x, int y, int color);
        /// <summary>
        /// Flood-fills from (x, y) with color; the fill itself runs on the UI thread.
        /// </summary>
        public void paint(int x, int y, int color)
        {
            if (this.InvokeRequired)
            {
                InvokedPaint mdel = new InvokedPaint(invokedPaint);
                this.Invoke(mdel, new object[] { x, y, color });
            }
            else
            {
                invokedPaint(x, y, color);
            }

            refreshRequestCount++;
        }

        /// <summary>
        /// Returns the widest run on row y through x whose pixels match color in RGB, alpha
        /// ignored, or null when (x, y) itself does not match. The caller must pass a point inside
        /// the canvas.
        /// </summary>
        private ScanLine determineScanLine(int x, int y, int color)
        {
            int x2 = x;
            int y2 = y;

            color &= 0x00FFFFFF;

            ScanLine scanLine = null;

            Color c;
            lock (backgroundImage)
            {
                c = backgroundImage.GetPixel(x2, y2);
                if ((c.ToArgb() & 0x00FFFFFF) != color)
                {
                    return null;
                }
            }

            scanLine = new ScanLine();
            scanLine.leftx = x;
            scanLine.rightx = x;
            scanLine.y = y;

            // find right
            x2 = x;
            // Starting at x itself keeps rightx at least x.
            for (; x2 < internalWidth; x2++)
            {
                c = backgroundImage.GetPixel(x2, y2);
                if ((c.ToArgb() & 0x00FFFFFF) != color)
                    break;
                scanLine.rightx = x2;
            }
            // find left
            x2 = x;
            for (; x2 >= 0; x2--)
            {
                lock (backgroundImage)
                {
                    c = backgroundImage.GetPixel(x2, y2);
                    if ((c.ToArgb() & 0x00FFFFFF) != color)
                        break;
                }
                scanLine.leftx = x2;
            }
            return scanLine;
        }

        /// <summary>
        /// Scanline flood fill: it repaints every pixel of the seed's RGB color that can be reached
        /// from (x, y) through horizontal and vertical neighbours. Runs waiting to be painted are
        /// kept on a list used as a stack.
        /// </summary>
        private void invokedPaint(int x, int y, int color)
        {
            ScanLine cl;
            LinkedList<ScanLine> list = new LinkedList<ScanLine>();
            int oldColor;
            if (x >= internalWidth || x < 0 || y < 0 || y >= internalHeight)
                return;

            lock (backgroundImage)
            {
                oldColor = backgroundImage.GetPixel(x, y).ToArgb() & 0x00FFFFFF;
            }
            color &= 0x00FFFFFF;
            // Filling with the seed's own color would leave each painted run still matching, so
            // neighbour runs would be found again forever; returning here avoids that.
            if (oldColor == color)
                return;

            cl = determineScanLine(x, y, oldColor);
            if (cl == null)
                return;
            list.AddLast(cl);

            int newColor = color | unchecked((int)0xFF000000);
            while (list.Count != 0)
            {
                // Taking from the back makes the list a stack, so the fill proceeds depth-first.
                cl = list.Last();
                list.RemoveLast();

                // The run is painted before its neighbours are scanned, so the rows above and
                // below cannot find it again: it no longer has the old color.
                if (cl.leftx == cl.rightx)
                {
                    setPixel(cl.leftx, cl.y, newColor);
                }
                else
                {
                    internalRenderNormalLine(false, 0, cl.leftx, cl.y, cl.rightx, cl.y, newColor);
                }
                // check 1st line above (one pixel in 'y')
                y = cl.y;
                if (y > 0)
                {
                    x = cl.leftx;
                    // Walks the parent span looking for old-color runs in the row above; a found
                    // run may reach past the parent span on either side.
                    while (x <= cl.rightx && x < internalWidth)
                    {
                        ScanLine fill2 = determineScanLine(x, y-1, oldColor);
                        if (fill2 == null)
                        {
                            x++;
                            continue;
                        }
                        list.AddLast(fill2);

                        // A run reaching the parent's right end or beyond covers the rest of the
                        // span, so scanning stops.
                        if (fill2.rightx >= cl.rightx) break;

                        // Jumps past the run just found: for parent 10..30 and a run 8..15 above,
                        // that run is pushed and the scan resumes at x 16. A run ending at x
                        // itself takes the x++ branch, which gives the same position.
                        if (fill2.rightx > x)
                            x = fill2.rightx + 1;
                        else
                            x++;
                    }
                }

                // then check 1st line below (one pixel in 'y')
                if (y < internalHeight - 1)
                {
                    // Same scan for the row below; y still holds the parent's row.
                    x = cl.leftx;
                    while (x <= cl.rightx && x < internalWidth)
                    {
                        ScanLine fill2 = determineScanLine(x, y + 1, oldColor);
                        if (fill2 == null)
                        {
                            x++;
                            continue;
                        }
                        list.AddLast(fill2);

                        if (fill2.rightx >= cl.rightx) break;

                        if (fill2.rightx > x)
                            x = fill2.rightx + 1;
                        else
                            x++;
                    }
                }
            }
        }

        /// <summary>
        /// Plays one note and blocks for its duration. The lock on soundDevice keeps direct calls
        /// and the queue thread from using applicationBuffer at the same time.
        /// </summary>
        public void playSound(int freq, int duration)
        {
            lock (soundDevice)
            {
                playDirectSoundNote(freq, duration);
            }
        }

        /// <summary>
        /// Queues a note without blocking. A sound thread is started only when none is running; the
        /// handler clears soundThread under the same lock before it exits, so a note added just
        /// then starts a new thread instead of staying in the list.
        /// </summary>
        public void enqueueNote(int freq, int dur)
        {
            Note n;
            lock (asyncNotes)
            {
                n = new Note();
                n.duration = dur;
                n.frequency = freq;
                asyncNotes.AddFirst(n);
                if (soundThread == null)
                {
                    soundThread = new Thread(new ThreadStart(soundThreadHandler));
                    soundThread.SetApartmentState(ApartmentState.STA);
                    soundThread.Start();
                }
            }
        }

        /// <summary>
        /// Copies bmp into transformImage, rotated around (x, y) when rotate is set, then paints
        /// every pixel in the scan area whose green channel is above 127 onto the canvas. mode 0
        /// writes color as opaque; mode above zero writes canvas XOR color, so drawing the same
        /// thing twice restores the canvas.
        /// </summary>
        private void rotateAndRender(
            Bitmap bmp,
            int x, int y,
            Nullable<Rectangle> stringArea,
            bool rotate, float angle,
            int color, 
            int mode
            )
        {
            int mint, maxt;
            int minl, maxl;
            GraphicsUnit gru = GraphicsUnit.Pixel;
            RectangleF rect = transformImage.GetBounds(ref gru);

            mint = (int)rect.Top;
            maxt = (int)rect.Bottom;
            minl = (int)rect.Left;
            maxl = (int)rect.Right;
            int newColor = color | unchecked((int)0xFF000000);
            // transformGraphics keeps its transform between calls, so it is reset before a new
            // rotation is applied.
            transformGraphics.ResetTransform();
            transformGraphics.Clear(Color.Black);
            if (rotate)
            {
                transformGraphics.TranslateTransform(x, y);
                transformGraphics.RotateTransform(normaliseAngle(angle));
                transformGraphics.TranslateTransform(-x, -y);
            }
            transformGraphics.DrawImage(bmp, new Point(0, 0));
            transformGraphics.Flush();

            // Rotation can move pixels anywhere, so without a box the whole bitmap is scanned;
            // GetBounds of a bitmap is its full size.
            if (stringArea != null)
            {
                minl = stringArea.Value.X;
                maxl = minl + stringArea.Value.Width - 1;
                mint = stringArea.Value.Y;
                maxt = mint + stringArea.Value.Height - 1;
            }
            else
            {
                rect = transformImage.GetBounds(ref gru);
                mint = (int)rect.Top;
                maxt = (int)rect.Bottom;
                minl = (int)rect.Left;
                maxl = (int)rect.Right;
            }

            // Clamping keeps GetPixel and SetPixel in range; a box lying wholly off one side
            // shrinks to the edge row or column, where the mask holds no drawn pixels.
            if (mint < 0) mint = 0;
            if (mint >= internalHeight) mint = internalHeight - 1;
            if (maxt < 0) maxt = 0;
            if (maxt >= internalHeight) maxt = internalHeight - 1;
            if (minl < 0) minl = 0;
            if (minl >= internalWidth) minl = internalWidth - 1;
            if (maxl < 0) maxl = 0;
            if (maxl >= internalWidth) maxl = internalWidth - 1;

            for (int xi = minl; xi <= maxl; xi++)
                for (int yi = mint; yi <= maxt; yi++)
                {
                    Color absC = transformImage.GetPixel(xi, yi);
                    if (absC.G > 127)   // white; Mono draws text anti-aliased despite SingleBitPerPixel
                    {
                        if (mode > 0)
                        {
                            lock (backgroundImage)
                            {
                                Color bc = backgroundImage.GetPixel(xi, yi);
                                newColor = bc.ToArgb() & 0x00FFFFFF;
                            }
                            // Example: canvas 0xFFFFFF XOR color 0x00FF00 gives 0xFF00FF, with
                            // alpha set to opaque.
                            newColor = (newColor ^ (color & 0x00FFFFFF)) | unchecked((int)0xFF000000);
                        }
                        lock (backgroundImage)
                        {
                            backgroundImage.SetPixel(xi, yi, Color.FromArgb(newColor));
                        }
                    }
                }
        }
        /// <summary>
        /// Takes radians, reduces the magnitude to within one turn and returns degrees with the
        /// sign flipped, so a positive angle turns counterclockwise on screen under GDI+'s
        /// clockwise RotateTransform. Example: PI / 2 gives -90.
        /// </summary>
        private float normaliseAngle(float angle)
        {
            float twopi = (float)(Math.PI * 2.00000);

            angle = -angle;
            for (; angle > twopi; angle -= twopi) ;
            for (; angle < -twopi; angle += twopi) ;


            return (angle / twopi) * 360f;
        }

        private void GraphicsScreen_KeyPress(object sender, System.Windows.Forms.KeyPressEventArgs e)
        {
        }

        /// <summary>
        /// Releasing a key ends an inkey wait with that key's string; a release with no held key
        /// leaves inkey waiting. Otherwise the held key is cleared.
        /// </summary>
        private void GraphicsScreen_KeyUp(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            if (isInKey)
            {
                if (keyCodeBeingPressed == null)
                    return;
                inKeyString = keyCodeBeingPressed;
                inKeyMonitor.Set();
            }
            keyCodeBeingPressed = null;
            e.Handled = true;
            e.SuppressKeyPress = true;
        }

        /// <summary>
        /// Every key is marked handled and suppressed, so the form's controls get no key input.
        /// Escape and Pause set the interrupt flags and wake inkey with null instead of recording a
        /// held key.
        /// </summary>
        private void GraphicsScreen_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            e.Handled = true;
            e.SuppressKeyPress = true;
            if (e.KeyCode == System.Windows.Forms.Keys.Escape
                    || e.KeyCode == System.Windows.Forms.Keys.Pause)
            {

                // Each press sets one flag and clears the other, so only the latest of the two
                // keys is reported.
                escapePressed = e.KeyCode == System.Windows.Forms.Keys.Escape;
                breakPressed = e.KeyCode == System.Windows.Forms.Keys.Pause;

                inKeyString = null;
                if (isInKey)
                {
                    inKeyMonitor.Set();
                }

                keyCodeBeingPressed = null;
                return;
            }

            // Auto-repeat KeyDown events while a key is held store the same string again.
            keyCodeBeingPressed = Env.keysToString(e.KeyData);
        }

        /// <summary>
        /// Acts only while inmouse waits. Left is checked last and so wins: a click reporting both
        /// left and right records 1.
        /// </summary>
        private void GraphicsScreen_MouseClick(object sender, MouseEventArgs e)
        {
            if (isInMouse)
            {
                mouseButtonPressed = 0;
                if ((e.Button & MouseButtons.Middle) == MouseButtons.Middle)
                    mouseButtonPressed = 2;
                if ((e.Button & MouseButtons.Right) == MouseButtons.Right)
                    mouseButtonPressed = 3;
                if ((e.Button & MouseButtons.Left) == MouseButtons.Left)
                    mouseButtonPressed = 1;

                // The position comes from the last move, down or up event, not from e.
                inMouseState[0] = mouseLocation[0];
                inMouseState[1] = mouseLocation[1];
                inMouseState[2] = mouseButtonPressed;
                isInMouse = false;
                inMouseMonitor.Set();
            }
        }

        private void GraphicsScreen_MouseMove(object sender, MouseEventArgs e)
        {
            mouseLocation[0] = e.X;
            mouseLocation[1] = e.Y;
        }

        /// <summary>
        /// Releasing any button clears the recorded button, so mousepressed reports a button only
        /// while it is held.
        /// </summary>
        private void GraphicsScreen_MouseUp(object sender, MouseEventArgs e)
        {
            mouseButtonPressed = 0;
            mouseLocation[0] = e.X;
            mouseLocation[1] = e.Y;
        }

        /// <summary>
        /// Same priority as the click handler: left over right over middle.
        /// </summary>
        private void GraphicsScreen_MouseDown(object sender, MouseEventArgs e)
        {
            if ((e.Button & MouseButtons.Middle) == MouseButtons.Middle)
                mouseButtonPressed = 2;
            if ((e.Button & MouseButtons.Right) == MouseButtons.Right)
                mouseButtonPressed = 3;
            if ((e.Button & MouseButtons.Left) == MouseButtons.Left)
                mouseButtonPressed = 1;
            mouseLocation[0] = e.X;
            mouseLocation[1] = e.Y;
        }


        /// <summary>
        /// Builds a sine wave of freq hertz lasting duration milliseconds as 16-bit mono PCM at
        /// 11025 samples per second, plays it from a new secondary buffer and sleeps until it
        /// should have finished.
        /// </summary>
        private void playDirectSoundNote(int freq, int duration)
        {
            try
            {
                int i;
                WaveFormat wf;
                BufferDescription desc;
                short[] waveData;
                int amplitude;
                int numSamples;
                double sinArg;

                wf = new WaveFormat();
                wf.SamplesPerSecond = 11025;
                wf.Channels = 1;
                wf.FormatTag = Microsoft.DirectX.DirectSound.WaveFormatTag.Pcm;
                wf.BitsPerSample = 16;
                wf.BlockAlign = 2;
                wf.AverageBytesPerSecond = 22050;

                desc = new BufferDescription(wf);

                desc.DeferLocation = true;
                // Bytes for the duration: 500 ms gives 0.5 * 22050 = 11025 bytes.
                desc.BufferBytes = (int)(((float)duration / (float)1000) *
                                            (float)(wf.AverageBytesPerSecond / wf.Channels));
                desc.GlobalFocus = true;

                // 500 ms gives 5512 samples (5512.5 truncated), 11024 bytes, which fits in the
                // buffer.
                numSamples = (int)(((float)duration / (float)1000) * wf.SamplesPerSecond);
                waveData = new short[numSamples];
                // Just under the 16-bit maximum of 32767, so the short cast cannot overflow at the
                // peaks.
                amplitude = 32760;
                // Phase step per sample in radians; at 440 Hz it is 2 * PI * 440 / 11025, about
                // 0.251.
                sinArg = (2 * System.Math.PI) * freq /
                                                (wf.SamplesPerSecond * wf.Channels);
                for (i = 0; i < numSamples; i++)
                {
                    waveData[i] = (short)(amplitude * System.Math.Sin(sinArg * i));
                }


                applicationBuffer = new SecondaryBuffer(desc, soundDevice);
                applicationBuffer.Write(0, waveData, LockFlag.EntireBuffer);
                applicationBuffer.Play(0, BufferPlayFlags.Default);
                // Play returns at once, so sleeping keeps the buffer alive until the note ends;
                // the caller is blocked for the whole duration.
                Thread.Sleep(duration);
                applicationBuffer.Stop();

            }
            catch (ThreadAbortException)
            {
                // the window closed while the sound thread played the note
            }
            catch
            {
                // Any other exception is turned into a warning and not rethrown, so the sound
                // thread goes on with the next note.
                Output.warning("Problem playing sound - may be too short or out of frequence range?");
            }
            finally
            {
                // Runs after an abort too, so the buffer is released and the field cleared for the
                // next note.
                if (applicationBuffer != null)
                    applicationBuffer.Dispose();
                applicationBuffer = null;
            }
        }
        /// <summary>
        /// Plays queued notes oldest first until the list is empty, then clears soundThread and
        /// ends. Notes are removed under the list lock but played outside it, so enqueueNote never
        /// waits for a note to finish.
        /// </summary>
        private void soundThreadHandler()
        {
            Note n;

            while (true)
            {
                lock (asyncNotes)
                {
                    if (asyncNotes.Count == 0)
                    {
                        soundThread = null;
                        break;
                    }
                    n = asyncNotes.Last();
                    asyncNotes.RemoveLast();
                }
                playSound(n.frequency, n.duration);
            }
        }

        /// <summary>
        /// Stops repainting and clears sprites, aborts a running sound thread and wakes any thread
        /// blocked in inkey or inmouse; clearing isInMouse and isInKey before signalling makes
        /// those waits return instead of looping.
        /// </summary>
        private void GraphicsScreen_FormClosing(object sender, System.Windows.Forms.FormClosingEventArgs e)
        {
            if (drawingPanel != null)
            {
                destroyRefreshThread();
                // Setting the panel to null marks this cleanup as done, so a second closing event
                // skips it.
                drawingPanel = null;
            }
            if (soundThread != null)
            {
                soundThread.Abort();
            }
            isInMouse = false;
            isInKey = false;
            inMouseMonitor.Set();
            inKeyMonitor.Set();
        }

        /// <summary>
        /// Sorts the corners so the rectangle types work whichever way the points are given: (10,
        /// 5) to (3, 2) gives x 3..10 and y 2..5.
        /// </summary>
        private void internalRenderLine(int type, int mode, int sx, int sy, int dx, int dy, int color)
        {
            int minx;
            int maxx;
            int miny;
            int maxy;

            if (sx > dx)
            {
                minx = dx;
                maxx = sx;
            }
            else
            {
                minx = sx;
                maxx = dx;
            }
            if (sy > dy)
            {
                miny = dy;
                maxy = sy;
            }
            else
            {
                miny = sy;
                maxy = dy;
            }

            int y;

            switch (type)
            {
                default:
                    return;

                case 0: // not filled
                    internalRenderNormalLine(false, mode, sx, sy, dx, dy, color);
                    break;

                case 4: // not filled bold
                    internalRenderNormalLine(true, mode, sx, sy, dx, dy, color);
                    break;

                case 1: // unbold
                    internalRenderNormalLine(false, mode, minx, miny, maxx, miny, color);
                    internalRenderNormalLine(false, mode, minx, maxy, maxx, maxy, color);
                    internalRenderNormalLine(false, mode, minx, miny, minx, maxy, color);
                    internalRenderNormalLine(false, mode, maxx, miny, maxx, maxy, color);
                    break;

                case 2: // filled
                    for (y = miny; y <= maxy; y++)
                        internalRenderNormalLine(false, mode, minx, y, maxx, y, color);
                    break;

                case 3: // filled using background color
                    // bg.ToArgb includes alpha, which internalRenderNormalLine replaces with
                    // opaque anyway.
                    for (y = miny; y <= maxy; y++)
                        internalRenderNormalLine(false, mode, minx, y, maxx, y, bg.ToArgb());
                    break;

            }
        }
        /// <summary>
        /// Bresenham line drawing with an integer error term. Steep lines swap x and y so the loop
        /// always steps one pixel along the longer axis, and the endpoints are swapped so it runs
        /// left to right; both endpoints are drawn.
        /// </summary>
        private void internalRenderNormalLine(bool bold, int mode, int sx, int sy, int dx, int dy, int color)
        {
            color = (color & 0x00FFFFFF) | unchecked((int)0xFF000000);
            int opaqueColor = color;
            color = color & 0x00FFFFFF;

            bool steep = Math.Abs(dy - sy) > Math.Abs(dx - sx);
            int temp;
            if (steep)
            {
                temp = sx;
                sx = sy;
                sy = temp;
                temp = dx;
                dx = dy;
                dy = temp;
            }
            if (sx > dx)
            {
                temp = sx;
                sx = dx;
                dx = temp;
                temp = sy;
                sy = dy;
                dy = temp;
            }

            int delta_x = dx - sx;
            int delta_y = Math.Abs(dy - sy);
            // Trace for (0,0) to (4,2): delta_x 4, delta_y 2, error starts at 2 and drops below
            // zero at x 1 and x 3, giving pixels (0,0), (1,0), (2,1), (3,1), (4,2).
            int error = delta_x / 2;
            int ystep = 0;
            int ytmp = sy;
            if (sy < dy)
            {
                ystep = 1;
            }
            else
            {
                ystep = -1;
            }
            int px, py;
            for (int x = sx; x <= dx; x++)
            {
                if (steep)
                {
                    px = ytmp;
                    py = x;
                }
                else
                {
                    px = x;
                    py = ytmp;
                }
                internalSetPixel(px, py, opaqueColor, mode);
                error = error - delta_y;
                if (error < 0)
                {
                    ytmp = ytmp + ystep;
                    // Bold also sets the pixel at the new minor coordinate in the same column, or
                    // the same row when steep, filling the diagonal gap at each step.
                    if (bold)
                    {
                        if (steep)
                        {
                            px = ytmp;
                            py = x;
                        }
                        else
                        {
                            px = x;
                            py = ytmp;
                        }
                        internalSetPixel(px, py, opaqueColor, mode);
                    }
                    error = error + delta_x;
                }
            }
        }

        /// <summary>
        /// Clips to the canvas, then writes opaque color, or with mode above zero the canvas RGB
        /// XOR color. Every call counts as a refresh request.
        /// </summary>
        private void internalSetPixel(int x, int y, int color, int mode)
        {
            if (x < 0 || y < 0 || x >= internalWidth || y >= internalHeight)
                return;

            int newColor = color | unchecked((int)0xFF000000);
            if (mode > 0)
            {
                lock (backgroundImage)
                {
                    Color c;
                    c = backgroundImage.GetPixel(x, y);
                    newColor = c.ToArgb() & 0x00FFFFFF;
                }
                newColor = (newColor ^ (color & 0x00FFFFFF)) | unchecked((int)0xFF000000);
            }
            lock (backgroundImage)
            {
                backgroundImage.SetPixel(x, y, Color.FromArgb(newColor));
            }
            refreshRequestCount++;
        }

        /// <summary>
        /// Draws the arc or pie of the ellipse in the box (x, y, w, h) white on the black scratch
        /// bitmap, then copies each pure white pixel within the path bounds through
        /// internalSetPixel, so the XOR mode applies pixel by pixel. Angles are in degrees.
        /// </summary>
        private void internalRenderCircle(int type,  // 0 = arc, 1 = Filled Pie, 2 = unfilled pie, 3=filled arc
                                int x, int y,
                                int w, int h,
                                float sdeg, float edeg,
                                int color, int mode)
        {
            // make sure sdeg and edeg are negative,
            // otherwise the circle is draw the wrong way
            if (sdeg != 0f)
                sdeg = -sdeg;
            if (edeg != 0f)
                edeg = -edeg;

            color = color | unchecked((int)0xFF000000);


            tmpGraphics.Clear(Color.Black);

            Brush fillBrush = new SolidBrush(Color.White);
            Pen outlinePen = new Pen(Color.White);
            System.Drawing.Drawing2D.GraphicsPath path =
                    new System.Drawing.Drawing2D.GraphicsPath();


            switch (type)
            {
                case (0):
                    // The sweep is end minus start after negation: sdeg 0 and edeg 90 give start 0
                    // and sweep -90, a quarter from the rightmost point up to the top.
                    path.AddArc(x, y, w, h, sdeg, edeg - sdeg);
                    tmpGraphics.DrawPath(outlinePen, path);
                    break;

                case (1):
                    path.AddPie(x, y, w, h, sdeg, edeg - sdeg);
                    tmpGraphics.FillPath(fillBrush, path);
                    break;

                case (2):
                    path.AddPie(x, y, w, h, sdeg, edeg - sdeg);
                    tmpGraphics.DrawPath(outlinePen, path);
                    break;

                case (3):
                    path.AddArc(x, y, w, h, sdeg, edeg - sdeg);
                    // Closing the arc joins its ends with a straight chord, so the fill is the
                    // segment between arc and chord.
                    path.CloseFigure();
                    tmpGraphics.FillPath(fillBrush, path);
                    break;

                default:
                    break;
            }

            tmpGraphics.Flush();

            int mint, maxt;
            int minx, maxx;
            RectangleF rect = path.GetBounds();
            // One pixel of margin on each side covers the pen width and the truncation of the
            // float bounds to ints.
            mint = (int)rect.Top - 1;
            maxt = (int)rect.Bottom + 1;
            minx = (int)rect.Left - 1;
            maxx = (int)rect.Right + 1;

            if (mint < 0) mint = 0;
            if (mint >= internalHeight) mint = internalHeight - 1;
            if (maxt < 0) maxt = 0;
            if (maxt >= internalHeight) maxt = internalHeight - 1;
            if (minx < 0) minx = 0;
            if (minx >= internalWidth) minx = internalWidth - 1;
            if (maxx < 0) maxx = 0;
            if (maxx >= internalWidth) maxx = internalWidth - 1;

            for (int x1 = minx; x1 <= maxx; x1++)
                for (int y1 = mint; y1 <= maxt; y1++)
                {
                    Color absC = tmpImage.GetPixel(x1, y1);
                    // Only exact white is copied; pixels that were not drawn stay black.
                    if ((absC.ToArgb() & 0x00FFFFFF) == (Color.White.ToArgb() & 0x00FFFFFF))
                    {
                        internalSetPixel(x1, y1, color, mode);
                    }
                }


            path.Dispose();
            fillBrush.Dispose();
            outlinePen.Dispose();

        }
    }
}

using System;
using System.Drawing;
using System.Windows.Forms;
using System.Drawing.Imaging;
using System.Threading;
using System.Linq;
using RenroNor;

namespace CalsaLio {
    /// <summary>
    /// A class representing the Console Micro.
    /// </summary>
    public partial class ConsoleMicro : Form, TorlafenBasicIO, RenroNor.OutputInterface, RenroNor.PersistableStateInterface {
        #region Private/protected members
        /// <summary>
        /// Whether or not the cursor is enabled.
        /// </summary>
        private bool isCursorEnabled = true;
        /// <summary>
        /// A local interpreter reference.
        /// </summary>
        private Interpreter parent;
        /// <summary>
        /// Controls whether the console can write to its display service or not.
        /// </summary>
        private bool shutdown;
        /// <summary>
        /// An array of inverted character images, with the character's ASCII code as its index.
        /// </summary>
        private Bitmap[] invertedCharacters;
        /// <summary>
        /// An array of character images, with the character's ASCII code as its index.
        /// </summary>
        private Bitmap[] characters;
        /// <summary>
        /// The X scale factor.
        /// </summary>
        private int xscale;
        /// <summary>
        /// The Y scale factor.
        /// </summary>
        private int yscale;
        /// <summary>
        /// The current console X coordinate.
        /// </summary>
        private int x;
        /// <summary>
        /// The current console Y coordinate.
        /// </summary>
        private int y;
        /// <summary>
        /// The number of columns in the console's character array.
        /// </summary>
        private int numCols;
        /// <summary>
        /// The number of rows in the console's character array.
        /// </summary>
        private int numRows;
        /// <summary>
        /// The width of a character, in pixels.
        /// </summary>
        private int charWidth;
        /// <summary>
        /// The height of a character, in pixels.
        /// </summary>
        private int charHeight;
        /// <summary>
        /// The background bitmap.
        /// </summary>
        private Bitmap background;
        /// <summary>
        /// The graphics handle of the background bitmap.
        /// </summary>
        private Graphics backgroundGraphics;
        /// <summary>
        /// The area on-screen that is cached when scrolling.
        /// </summary>
        private Bitmap scrollCache;
        /// <summary>
        /// The graphics handle of the scroll cache bitmap.
        /// </summary>
        private Graphics scrollCacheGraphics;
        /// <summary>
        /// The area on-screen that is cached when rendering the cursor.
        /// </summary>
        private Bitmap cursorArea;
        /// <summary>
        /// The graphics handle of the cursor area.
        /// </summary>
        private Graphics cursorAreaGraphics;
        /// <summary>
        /// The background color.
        /// </summary>
        private Color backgroundColor;
        /// <summary>
        /// The text color.
        /// </summary>
        private Color textColor;
        /// <summary>
        /// Whether or not the cursor is drawn.
        /// </summary>
        private bool isCursorOn;
        /// <summary>
        /// The x coordinate of the cursor.
        /// </summary>
        private int cursorX;
        /// <summary>
        /// The Y coordinate of the cursor.
        /// </summary>
        private int cursorY;
        /// <summary>
        /// The console's character array.
        /// </summary>
        private char[,] screen;
        /// <summary>
        /// A temporary input string.
        /// </summary>
        private string inputString;
        /// <summary>
        /// Whether or not the console is waiting for input from the user.
        /// </summary>
        private bool waitingForInput;
        /// <summary>
        /// Used to synchronize read-line requests.
        /// </summary>
        private Mutex inputMutex;
        /// <summary>
        /// Whether or not the console is waiting for a key press from the user.
        /// </summary>
        private bool waitingForKeyPress;
        /// <summary>
        /// The key press "mutex".
        /// </summary>
        private ManualResetEvent keyPressMonitor;
        /// <summary>
        /// The pressed key.
        /// </summary>
        private string pressedKey;
        /// <summary>
        /// The escape key has been pressed.
        /// </summary>
        private bool escapePressed;
        /// <summary>
        /// The break key has been pressed.
        /// </summary>
        private bool breakPressed;
        /// <summary>
        /// Whether or not the console has been modified.
        /// </summary>
        private bool refreshRequired = true;
        /// <summary>
        /// The set of supported statements.
        /// </summary>
        private string[] supportSet = new string[] { "CLS", "INKEY$", "CURSOR", "SCROLL", "DIMENSIONS" };
        /// <summary>
        /// The Attribute manager that manages configured options.
        /// </summary>
        private AttributeManager attributes;

        /// <summary>
        /// A delegate used to handle invocation to the read-line function.
        /// </summary>
        /// <returns>A string representing user inputs.</returns>
        private delegate string ReadLineDelegate();
        /// <summary>
        /// A delegate used to handle invocation of the print functions.
        /// </summary>
        /// <param name="str">The string to print.</param>
        private delegate void StringDelegate(string str);
        /// <summary>
        /// A delegate used to handle invocation when updating the console's state.
        /// </summary>
        /// <param name="x">An integer X coordinate.</param>
        /// <param name="y">An integer Y coordinate.</param>
        private delegate void UpdateDelegate(int x, int y);
        /// <summary>
        /// A delegate used to handle void invocations.
        /// </summary>
        private delegate void VoidDelegate();
        #endregion

        #region Default constructor
        /// <summary>
        /// Default constructor.
        /// </summary>
        public ConsoleMicro(AttributeManager options) {
            // Configure custom options first.
            attributes = options;
            numCols = (int)attributes.getLong("micro.columns", 80);
            numRows = (int)attributes.getLong("micro.rows", 55);
            xscale = (int)attributes.getLong("micro.scale.x", 1);
            yscale = (int)attributes.getLong("micro.scale.y", 1);
            // The character grid is indexed [column, row], that is [x, y], everywhere in this
            // class.
            screen = new char[numCols, numRows];
            // OR-ing 0xFF000000 forces full alpha, so a configured RGB value without alpha still
            // gives an opaque color. For example, 0x90EE90 becomes 0xFF90EE90. The long is masked
            // first and only then cast to int.
            backgroundColor = Color.FromArgb((int)(attributes.getLong("micro.color.background", (long)Color.LightGreen.ToArgb()) | 0xFF000000));
            textColor = Color.FromArgb((int)(attributes.getLong("micro.color.normal", (long)Color.Black.ToArgb()) | 0xFF000000));
            Output.directToInterface(this);
            // Local configurations.
            waitingForKeyPress = false;
            pressedKey = "";
            keyPressMonitor = new ManualResetEvent(false);
            // A glyph is 8x8 pixels before scaling. With xscale 2 a cell is 16 pixels wide.
            charWidth = 8 * xscale;
            charHeight = 8 * yscale;
            x = 0;
            y = 0;
            parent = null;
            shutdown = false;
            inputString = "";
            inputMutex = new Mutex();
            waitingForInput = false;
            escapePressed = false;
            breakPressed = false;
            isCursorOn = false;
            isCursorEnabled = true;
            refreshRequired = true;
            // Glyph arrays are indexed by character code. The inverted set swaps text and
            // background colors and is drawn only for the cursor cell in the paint handler.
            characters = CharManager.createScaledFont(xscale, yscale, textColor, backgroundColor);
            invertedCharacters = CharManager.createScaledFont(xscale, yscale, backgroundColor, textColor);
            // Registering here lets charChanged rebuild both glyph sets when a character
            // definition changes.
            CharManager.addCharListener(this);
            InitializeComponent();
            setupWindowState();
            SuspendLayout();
            // The timers stay off until Load, which also attaches the key handlers. This keeps
            // ticks and input away from a form that is still being built.
            cursorTimer.Enabled = false;
            refreshTimer.Enabled = false;
            AutoScaleMode = AutoScaleMode.None;
            this.AutoSizeMode = AutoSizeMode.GrowOnly;
            // The bitmap covers the whole grid. With the defaults of 80 columns, 55 rows and scale
            // 1 it is 640x440 pixels.
            background = new Bitmap(numCols * charWidth, numRows * charHeight, PixelFormat.Format32bppArgb);
            backgroundGraphics = Graphics.FromImage(background);
            backgroundGraphics.Clear(backgroundColor);
            scrollCache = new Bitmap(numCols * charWidth, numRows * charHeight, PixelFormat.Format32bppArgb);
            scrollCacheGraphics = Graphics.FromImage(scrollCache);
            cursorArea = new Bitmap(charWidth, charHeight, PixelFormat.Format32bppArgb);
            cursorAreaGraphics = Graphics.FromImage(cursorArea);
            // The panel is sized to the grid bitmap and the client area to the panel, so one cell
            // maps to exactly charWidth x charHeight pixels. The paint handler relies on that
            // mapping.
            consolePanel.Size = new Size(background.Size.Width, background.Size.Height);
            this.ClientSize = new Size(consolePanel.Bounds.Width, consolePanel.Bounds.Height);
            this.Load += new EventHandler(this.ConsoleMicro_Load);
            consolePanel.Paint += new PaintEventHandler(this.ConsoleMicro_Paint);
            FormClosing += new FormClosingEventHandler(this.ConsoleMicro_FormClosing);
            ResumeLayout();
            SizeGripStyle = SizeGripStyle.Hide;
            FormBorderStyle = FormBorderStyle.FixedToolWindow;
        }
        #endregion

        #region Implementation of the PersistableStateInterface interface.
        /// <summary>
        /// Saves form preferences.
        /// </summary>
        public void persistWindowState() {
            // Without an attribute manager, window state is neither saved nor restored.
            if (attributes == null) { return; }
            RenroNor.FormState state = new RenroNor.FormState(this);
            attributes.addString("micro.size", state.ToString());
        }

        /// <summary>
        /// Loads saved form preferences.
        /// </summary>
        public void setupWindowState() {
            if (attributes == null) { return; }
            // When nothing has been saved, this default is used: 800x600 at position 0,0.
            string savedState = attributes.getString("micro.size", "width=800 height=600 x=0 y=0");
            RenroNor.FormState state = new RenroNor.FormState(savedState);
            state.applyTo(this);
        }
        #endregion

        #region Implementation of the OutputInterface interface
        /// <summary>
        /// Gets or sets whether the console window is visible.
        /// </summary>
        bool RenroNor.OutputInterface.Visible {
            get { return this.Visible; }
            set { this.Visible = value; }
        }
        #endregion

        #region Implementation of the TorlafenBasicIO interface
        /// <summary>
        /// Returns whether or not the specified statement is supported by the device or interface.
        /// </summary>
        /// <param name="str">The statement in question.</param>
        /// <returns>Whether the statement is supported or not.</returns>
        public bool supports(string str) {
            // If you want all the supported commands.
            if (str == null) { return true; }
            // If no statement was provided.
            str = str.ToUpper().Trim();
            if (str.Equals("")) { return true; }
            return supportSet.Contains<string>(str);
        }

        /// <summary>
        /// Sets the interpreter object for the interface to use.
        /// </summary>
        /// <param name="parent">The local interpreter object.</param>
        public void setInterpreter(Interpreter parent) {
            this.parent = parent;
        }

        /// <summary>
        /// Reads a line of input from the user.
        /// </summary>
        /// <returns>A string of the user's input.</returns>
        public string readLine() {
            inputString = "";
            escapePressed = false;
            enableCursor();
            // Ensure that we are in the thread context of a GUI thread.
            if (InvokeRequired) {
                // The mutex is acquired on the GUI thread because the key handlers release it
                // there, and a Mutex can only be released by the thread that owns it. Once the GUI
                // thread holds it, the WaitOne below blocks this thread until Return, Escape or
                // Pause releases it.
                Invoke(new VoidDelegate(internalAcquireMutex));
            }
            // The flag is set only after the GUI thread owns the mutex, so the key handlers never
            // release a mutex that has not been acquired yet.
            waitingForInput = true;
            inputMutex.WaitOne();
            // The mutex is released straight away so the next readLine can acquire it again on the
            // GUI thread.
            inputMutex.ReleaseMutex();
            waitingForInput = false;
            // The cursor is switched off through Invoke because its repaint must run on the GUI
            // thread.
            Invoke(new VoidDelegate(disableCursor));
            return inputString;
        }

        /// <summary>
        /// Used by the interpreter when exiting the program entirely. Saves window state.
        /// </summary>
        public void prepareToExit() {
            persistWindowState();
        }
        #endregion

        #region Implementation of PlatformInterface in TorlafenBasicIO

        /// <summary>
        /// Edits a line of code.
        /// </summary>
        /// <param name="str">The program line to edit.</param>
        /// <returns>The edited program line.</returns>
        public string editLine(string str) {
            return "";
        }

        /// <summary>
        /// Edits an entire program.
        /// </summary>
        /// <param name="str">The program to edit.</param>
        /// <returns>The edited program.</returns>
        public string editProgram(string str) {
            return null;
        }

        /// <summary>
        /// Clears the screen.
        /// </summary>
        public void clearScreen() {
            // If we're in shutdown, then return.
            if (shutdown) { return; }
            // Calls from other threads are marshalled to the GUI thread, and the original call
            // returns once the marshalled one has run.
            if (InvokeRequired) {
                Invoke(new VoidDelegate(clearScreen));
                return;
            }
            // The cursor is hidden before the grid is wiped so its old cell is repainted. Clearing
            // also moves the print position to the top-left cell.
            disableCursor();
            x = 0;
            y = 0;
            lock (screen) {
                for (int i = 0; i < numCols; i++) {
                    for (int j = 0; j < numRows; j++) {
                        // '\0' marks an empty cell. The paint handler draws glyph 0 for it.
                        screen[i, j] = '\0';
                    }
                }
                modified();
            }
            if (waitingForInput) { enableCursor(); }
        }

        /// <summary>
        /// Determines if the user has pressed the Escape key during program execution.
        /// </summary>
        /// <returns>Whether or not the escape key has been pressed.</returns>
        public bool isEscapePressed() {
            return escapePressed;
        }

        /// <summary>
        /// Resets the state of the escape key.
        /// </summary>
        public void resetEscapePressed() {
            escapePressed = false;
        }

        /// <summary>
        /// Determines if the user has pressed the Break (SysRq, Pause) key during program execution.
        /// </summary>
        /// <returns>Whether or not the Break key has been pressed.</returns>
        public bool isBreakPressed() {
            return breakPressed;
        }

        /// <summary>
        /// Resets the state of the Break key.
        /// </summary>
        public void resetBreakPressed() {
            breakPressed = false;
        }

        /// <summary>
        /// Moves the cursor to the specified location.
        /// </summary>
        /// <param name="x">The new X coordinate.</param>
        /// <param name="y">The new Y coordinate.</param>
        public void setCursor(int x, int y) {
            if (InvokeRequired) {
                Invoke(new UpdateDelegate(setCursor), new object[] { x, y });
                return;
            }
            // The cursor is hidden at the old position before x and y change. The new coordinates
            // are stored as given.
            disableCursor();
            this.x = x;
            this.y = y;
            if (waitingForInput) { enableCursor(); }
        }

        /// <summary>
        /// Scrolls the print area up or down by a specified number of lines.
        /// </summary>
        /// <param name="n">The number of lines to scroll by. If it is positive, then it will scroll down. If it is negative, then it will scroll up. If it is zero, then nothing happens.</param>
        public void scroll(int n) {
            if (InvokeRequired) {
                Invoke(new Action<int>(scroll), new object[] { n });
                return;
            }
            // A negative n calls scrollDown |n| times, adding blank rows at the top. A positive n
            // calls scrollUp n times, dropping top rows and adding blank rows at the bottom. For
            // example, n = -2 gives two scrollDown calls, and zero gives none.
            if (n < 0) { while (n++ < 0) { scrollDown(); } }
            else { while (n-- > 0) { scrollUp(); } }
        }

        /// <summary>
        /// Returns the number of columns in the print area.
        /// </summary>
        /// <returns>The number of columns.</returns>
        public int columns() {
            return numCols;
        }

        /// <summary>
        /// Returns the number of rows in the print area.
        /// </summary>
        /// <returns>The number of rows.</returns>
        public int rows() {
            return numRows;
        }

        /// <summary>
        /// Sets the state of the escape key and the break key.
        /// </summary>
        /// <param name="esc">The state of the escape key. If it is true, then it has been pressed. If it is false, it hasn't been pressed.</param>
        /// <param name="brk">The state of the break key. If it is true, then it has been pressed. If it is false, it hasn't been pressed.</param>
        public void setUserInterrupts(bool esc, bool brk) {
            escapePressed = esc;
            breakPressed = brk;
        }
       
        /// <summary>
        /// Wait for a key to be pressed.
        /// </summary>
        /// <returns>The pressed key or keys.</returns>
        public string waitForKeyPress() {
            // If we're waiting for input, then return nothing.
            if (waitingForInput) { return ""; }
            // Null marks "no key yet". KeyDown fills it in, KeyUp checks it, and only then is the
            // event set.
            pressedKey = null;
            waitingForKeyPress = true;
            // The event is reset before waiting, so a Set left over from an earlier key does not
            // end this wait at once.
            keyPressMonitor.Reset();
            keyPressMonitor.WaitOne();
            // An Escape or Pause ends the wait without a key, so the caller gets null rather than
            // a key name.
            if (escapePressed || breakPressed) { pressedKey = null; }
            waitingForKeyPress = false;
            return pressedKey;
        }
        #endregion

        #region Implementation of the CharListenerInterface
        /// <summary>
        /// Called by the CharManager when a character has changed. Re-renders the character.
        /// </summary>
        /// <param name="code">The code of the character that changed.</param>
        public void charChanged(int code) {
            // Both the normal and the inverted glyph are rebuilt, so the cursor cell shows the new
            // shape as well.
            characters[code] = CharManager.createScaledBitmap(code, xscale, yscale, textColor, backgroundColor);
            invertedCharacters[code] = CharManager.createScaledBitmap(code, xscale, yscale, backgroundColor, textColor);
            modified();
        }
        #endregion

        #region Console printing and redraw WinForm events
        /// <summary>
        /// Prints a string to the print area.
        /// </summary>
        /// <param name="str">The string to print.</param>
        public void printText(string str) {
            // If we're in shutdown, then return.
            if (shutdown) { return; }
            if (InvokeRequired) {
                Invoke(new StringDelegate(printText), new object[] { str });
                return;
            }
            if (str == null) { return; }
            if (str.Equals("")) { return; }
            // CRLF is collapsed to "\n" so it gives one line break. A lone '\r' is printed as an
            // ordinary character.
            str = str.Replace("\r\n", "\n");
            for (int i = 0; i < str.Length; i++) {
                printChar(str[i]);
            }
        }

        /// <summary>
        /// Prints an error string to the print area.
        /// </summary>
        /// <param name="str">The string to print.</param>
        public void printError(string str) {
            // If we're in shutdown, then return.
            if (shutdown) { return; }
            if (InvokeRequired) {
                Invoke(new StringDelegate(printError), new object[] { str });
                return;
            }
            if (str == null) { return; }
            if (str.Equals("")) { return; }
            str = str.Replace("\r\n", "\n");
            for (int i = 0; i < str.Length; i++) {
                printChar(str[i]);
            }
        }

        /// <summary>
        /// Prints an debug string to the print area.
        /// </summary>
        /// <param name="str">The string to print.</param>
        public void printDebug(string str) {
            // If we're in shutdown, then return.
            if (shutdown) { return; }
            if (InvokeRequired) {
                Invoke(new StringDelegate(printDebug), new object[] { str });
                return;
            }
            if (str == null) { return; }
            if (str.Equals("")) { return; }
            str = str.Replace("\r\n", "\n");
            for (int i = 0; i < str.Length; i++) {
                printChar(str[i]);
            }
        }

        /// <summary>
        /// Called when the console has been modified.
        /// </summary>
        private void modified() {
            consolePanel.Invalidate();
            refreshRequired = true;
        }

        /// <summary>
        /// Called when a character in the console has been modified.
        /// </summary>
        /// <param name="x">The X coordinate of the character that was modified.</param>
        /// <param name="y">The Y coordinate of the character that was modified.</param>
        private void modified(int x, int y) {
            // Cell coordinates are converted to pixels. Cell (3, 2) with 8x8 cells invalidates the
            // 8x8 square at (24, 16).
            consolePanel.Invalidate(new Rectangle(new Point(x * charWidth, y * charHeight), new Size(charWidth, charHeight)));
            refreshRequired = true;
        }

        /// <summary>
        /// Called when the console has been scrolled.
        /// </summary>
        /// <param name="sx">The left hand X coordinate of the scroll bound.</param>
        /// <param name="sy">The top Y coordinate of the scroll bound.</param>
        /// <param name="dx">The right hand X coordinate of the scroll bound.</param>
        /// <param name="dy">The bottom Y coordinate of the scroll bound.</param>
        private void modified(int sx, int sy, int dx, int dy) {
            // dx and dy are exclusive bounds, so (0, 0, 80, 55) covers the whole default grid.
            consolePanel.Invalidate(new Rectangle(new Point(sx * charWidth, sy * charHeight), new Size((dx - sx) * charWidth, (dy - sy) * charHeight)));
            refreshRequired = true;
        }

        /// <summary>
        /// Called when the program is closing. Shutdown the interpreter.
        /// </summary>
        private void ConsoleMicro_FormClosing(object sender, FormClosingEventArgs e) {
            // The flag is set first so that print and clear calls arriving from other threads
            // return without marshalling to a closing form.
            shutdown = true;
            cursorTimer.Stop();
            refreshTimer.Stop();
            // If we're running as part of an interpreter, ask it to shut down the all VMs. Otherwise, just exit right now.
            if (parent != null) { parent.shutdownSystem(); }
            else { prepareToExit(); System.Environment.Exit(0); }
        }

        /// <summary>
        /// Called when a key has been pressed and released.
        /// </summary>
        private void ConsoleMicro_KeyPress(object sender, KeyPressEventArgs e) {
            // Typed characters are stored and echoed only during readLine. Other keystrokes are
            // dropped here.
            if (!waitingForInput) { return; }
            inputString += e.KeyChar;
            printChar(e.KeyChar);
        }

        private void ConsoleMicro_KeyUp(object sender, KeyEventArgs e) {
            // If we're waiting on a key press, then release it, but do not process this keypress normally.
            if (waitingForKeyPress) {
                // A key release with nothing stored does not end the wait. This covers releasing
                // Shift, Ctrl or Alt alone, and a key that was already down before the wait began.
                if (pressedKey == null) { return; }
                // An empty name from keysToString is replaced, so a completed wait never returns
                // an empty string. The empty string is reserved for the early return when a
                // readLine is active.
                if (pressedKey.Equals("")) { pressedKey = "UNKNOWN"; }
                e.Handled = true;
                e.SuppressKeyPress = true;
                keyPressMonitor.Set();
            }
        }

        /// <summary>
        /// Called when a key has been pressed down.
        /// </summary>
        private void ConsoleMicro_KeyDown(object sender, KeyEventArgs e) {
            #region Escape or Pause key processing
            // First, if we got an Escape key, configure the escape flag.
            if ((e.KeyCode == Keys.Escape) || (e.KeyCode == Keys.Pause)) {
                // Only one of the two flags is set per key, so Escape clears a pending Break and
                // the other way round.
                escapePressed = e.KeyCode == Keys.Escape;
                breakPressed = e.KeyCode == Keys.Pause;
                e.Handled = true;
                e.SuppressKeyPress = true;
                // Escape or Pause also releases a pending waitForKeyPress or readLine, so a
                // running program is not left blocked.
                if (waitingForKeyPress) { keyPressMonitor.Set(); }
                // The flag is cleared before the release, so a later key cannot release the mutex
                // a second time while no reader is waiting.
                if (waitingForInput) { waitingForInput = false; inputMutex.ReleaseMutex(); }
                return;
            }
            #endregion

            #region Key press acquisition
            // If we're waiting for a key press, then save it now.
            if (waitingForKeyPress) {
                // Modifier keys alone are not reported. They stay part of KeyData when combined
                // with another key.
                if ((e.KeyCode == Keys.ShiftKey) || (e.KeyCode == Keys.LShiftKey) || (e.KeyCode == Keys.RShiftKey) || (e.KeyCode == Keys.ControlKey) || (e.KeyCode == Keys.LControlKey) || (e.KeyCode == Keys.RControlKey) || (e.KeyCode == Keys.Menu) || (e.KeyCode == Keys.LMenu) || (e.KeyCode == Keys.RMenu)) { return; }
                pressedKey = Env.keysToString(e.KeyData);
                e.Handled = true;
                e.SuppressKeyPress = true;
                return;
            }
            #endregion

            #region Console input handling
            // If we're waiting for input, then mind the data.
            if (waitingForInput) {
                switch (e.KeyCode) {
                    // If we got the Delete key, just ignore it.
                    case Keys.Delete:
                        // Keys handled here set SuppressKeyPress, so no KeyPress follows and
                        // nothing is appended to inputString. Keys that fall through to the
                        // default case are left unsuppressed so their characters reach the
                        // KeyPress handler.
                        e.SuppressKeyPress = true;
                        e.Handled = true;
                        return;
                    // If we got the backspace key, remove the last character.
                    case Keys.Back:
                        // Backspace only erases characters typed during this readLine, so text
                        // printed before the input cannot be deleted.
                        if (inputString.Length > 0) {
                            disableCursor();
                            refreshTimer.Stop();
                            charBackward();
                            // The cell is set to '\0', which is the value clearScreen uses for an
                            // empty cell.
                            setChar('\0');
                            refreshTimer.Start();
                            if (waitingForInput) { enableCursor(); }
                            inputString = inputString.Substring(0, inputString.Length - 1);
                        }
                        e.SuppressKeyPress = true;
                        e.Handled = true;
                        return;
                    // If we got a newline, do the newline magic, and release the lock.
                    case Keys.Return:
                        e.SuppressKeyPress = true;
                        e.Handled = true;
                        newLine();
                        // Return ends input. The newline has already been drawn, and the flag is
                        // cleared before the mutex is released, as on the Escape path.
                        if (waitingForInput) { waitingForInput = false; inputMutex.ReleaseMutex(); }
                        return;
                    // Ignore these keys.
                    case Keys.Up:
                        e.SuppressKeyPress = true;
                        e.Handled = true;
                        return;
                    case Keys.Down:
                        e.SuppressKeyPress = true;
                        e.Handled = true;
                        return;
                    case Keys.Left:
                        e.SuppressKeyPress = true;
                        e.Handled = true;
                        return;
                    case Keys.Right:
                        e.SuppressKeyPress = true;
                        e.Handled = true;
                        return;
                    case Keys.Home:
                        e.SuppressKeyPress = true;
                        e.Handled = true;
                        return;
                    case Keys.End:
                        e.SuppressKeyPress = true;
                        e.Handled = true;
                        return;
                    case Keys.Select:
                        return;
                    case Keys.Print:
                        return;
                    case Keys.Execute:
                        return;
                    case Keys.Snapshot:
                        return;
                    case Keys.Insert:
                        return;
                    default:
                        return;
                }
            }
            #endregion
        }
        #endregion

        #region Private helper methods
        /// <summary>
        /// Synchronizes access to the read-line function.
        /// </summary>
        private void internalAcquireMutex() {
            inputMutex.WaitOne();
        }

        /// <summary>
        /// Update the on-screen display.
        /// </summary>
        private void showCursor() {
            if (!isCursorEnabled) { return; }
            if (isCursorOn) { return; }
            cursorX = x;
            // The cursor position is captured when it is shown, so hideCursor repaints that cell
            // even if x and y have moved since.
            cursorY = y;
            isCursorOn = true;
            modified(x, y);
        }

        /// <summary>
        /// Update the on-screen display.
        /// </summary>
        private void hideCursor() {
            if (!isCursorOn) { return; }
            isCursorOn = false;
            modified(cursorX, cursorY);
            // Stop the refresh timer so that we can make an atomic update to the on-screen buffer.
            refreshTimer.Stop();
            // Immediately force the form to paint, to prevent flicker when overlapping paints are created.
            consolePanel.Update();
            // Restart the refresh timer to resume periodic updates of the on-screen buffer.
            refreshTimer.Start();
        }

        /// <summary>
        /// Disables cursor rendering.
        /// </summary>
        private void disableCursor() {
            isCursorEnabled = false;
            hideCursor();
        }

        /// <summary>
        /// Enables cursor rendering.
        /// </summary>
        private void enableCursor() {
            // This only allows the cursor. It appears on the next blink tick, which may be up to
            // 250 ms later.
            isCursorEnabled = true;
        }

        /// <summary>
        /// Scrolls the whole displayed area by one size unit. The top of the array disappears, and
        /// a blank area is added at the bottom of the display bounds.
        /// </summary>
        private void scrollUp() {
            disableCursor();
            lock (screen) {
                // Rows are copied top-down, so each source row is read before it is overwritten.
                for (int i = 1; i < numRows; i++) {
                    for (int j = 0; j < numCols; j ++) {
                        screen[j, i - 1] = screen[j, i];
                    }
                }
                for (int j = 0; j < numCols; j++) { screen[j, numRows - 1] = '\0'; }
            }
            modified();
            if (waitingForInput) { enableCursor(); }
        }

        /// <summary>
        /// Scrolls the whole displayed area by one size unit. The bottom of the array disappears, and
        /// a blank area is added at the top of the display bounds.
        /// </summary>
        private void scrollDown() {
            disableCursor();
            lock (screen) {
                // Rows are copied bottom-up for the same reason, starting at the second-to-last
                // row so the last row is the one dropped.
                for (int i = numRows - 2; i >= 0; i--) {
                    for (int j = 0; j < numCols; j++) {
                        screen[j, i + 1] = screen[j, i];
                    }
                }
                for (int j = 0; j < numCols; j++) { screen[j, 0] = '\0'; }
                modified();
            }
            if (waitingForInput) { enableCursor(); }
        }

        /// <summary>
        /// Advances the character position backwards one character.
        /// </summary>
        private void charBackward() {
            x--;
            // Stepping back from column 0 wraps to the last column of the previous row. From row 0
            // this scrolls the content down.
            if (x < 0) { endOfLine(); charUp(); }
        }

        /// <summary>
        /// Advances the character position forward by one character position.
        /// </summary>
        private void charForward() {
            x++;
            // Advancing past the last column wraps to column 0 of the next row. On the last row
            // this scrolls.
            if (x >= numCols) { startOfLine(); charDown(); }
        }

        /// <summary>
        /// Advances the character position down one character position.
        /// </summary>
        private void charDown() {
            y++;
            // Moving past the last row keeps y on that row and scrolls the content up instead.
            if (y >= numRows) { y = numRows - 1; scrollUp(); }
        }

        /// <summary>
        /// Advances the character position up one character position.
        /// </summary>
        private void charUp() {
            y--;
            // Moving above the top row keeps y at 0 and scrolls the content down instead.
            if (y < 0) { y = 0; scrollDown(); }
        }
        /// <summary>
        /// Advances to the start of the line.
        /// </summary>
        private void startOfLine() {
            x = 0;
        }

        /// <summary>
        /// Advances to the end of the line.
        /// </summary>
        private void endOfLine() {
            x = numCols - 1;
        }

        /// <summary>
        /// Advances to the next line.
        /// </summary>
        private void newLine() {
            startOfLine();
            charDown();
        }

        /// <summary>
        /// Sets the current character cell to the specified value.
        /// </summary>
        /// <param name="ch">The new character to set.</param>
        private void setChar(char ch) {
            lock (screen) {
                screen[x, y] = ch;
            }
            modified(x, y);
        }

        /// <summary>
        /// Prints a character to the output area.
        /// </summary>
        /// <param name="ch">The character to print.</param>
        private void printChar(char ch) {
            // Characters outside 0..255 are shown as '?', which keeps the glyph index within
            // 0..255.
            if ((ch < '\0') || (ch > 255)) { ch = '?'; }
            // A newline only moves the position. Nothing is stored in the grid for it.
            if (ch == '\n') { newLine(); return; }
            // The cursor is taken down before the write, so the cell it occupied is repainted. It
            // comes back on a later blink tick only while a readLine is active.
            disableCursor();
            lock (screen) {
                screen[x, y] = ch;
            }
            modified(x, y);
            charForward();
            if (waitingForInput) { enableCursor(); }
        }
        #endregion

        /// <summary>
        /// Called when the program has loaded the form.
        /// </summary>
        private void ConsoleMicro_Load(object sender, EventArgs e) {
            KeyDown += new KeyEventHandler(this.ConsoleMicro_KeyDown);
            KeyUp += new KeyEventHandler(this.ConsoleMicro_KeyUp);
            KeyPress += new KeyPressEventHandler(this.ConsoleMicro_KeyPress);
            cursorTimer.Enabled = true;
            // Each tick toggles the cursor, so one full blink takes 500 ms.
            cursorTimer.Interval = 250;
            refreshTimer.Enabled = true;
            cursorTimer.Start();
            refreshTimer.Start();
        }

        /// <summary>
        /// Called when the program is repainting its contents.
        /// </summary>
        private void ConsoleMicro_Paint(object sender, PaintEventArgs e) {
            // The clip rectangle is converted from pixels to an inclusive range of cells. Right
            // and Bottom are exclusive, so the range may take in one extra cell, which only
            // redraws a cell whose content has not changed. For example, with 8-pixel cells, clip
            // Left 16 and Right 24 give columns 2 through 3.
            int minX = e.ClipRectangle.Left / charWidth;
            int minY = e.ClipRectangle.Top / charHeight;
            int maxX = e.ClipRectangle.Right / charWidth;
            int maxY = e.ClipRectangle.Bottom / charHeight;
            if (minX < 0) { minX = 0; }
            if (minY < 0) { minY = 0; }
            if (maxX < 0) { maxX = 0; }
            if (maxY < 0) { maxY = 0; }
            // Clamping keeps the loops inside the grid when the clip rectangle reaches past the
            // panel.
            if (minX >= numCols) { minX = numCols - 1; }
            if (minY >= numRows) { minY = numRows - 1; }
            if (maxX >= numCols) { maxX = numCols - 1; }
            if (maxY >= numRows) { maxY = (numRows - 1); }
            for (int y = minY; y <= maxY; y++) {
                for (int x = minX; x <= maxX; x++) {
                    if (isCursorOn && (x == cursorX) && (y == cursorY)) {
                        e.Graphics.DrawImageUnscaled(invertedCharacters[screen[x, y]], x * charWidth, y * charHeight);
                    } else {
                        e.Graphics.DrawImageUnscaled(characters[screen[x, y]], x * charWidth, y * charHeight);
                    }
                }
            }
        }

        #region Timer events
        /// <summary>
        /// Called when the refresh timer interval has elapsed. Forces a UI refresh if a redraw is required.
        /// </summary>
        private void refreshTimer_Tick(object sender, EventArgs e) {
            // Pending invalidations are flushed at most once per tick, and only when something has
            // changed since the last flush.
            if (!refreshRequired) { return; }
            consolePanel.Update();
            refreshRequired = false;
        }

        /// <summary>
        /// Called when the cursor timer interval has elapsed. Switches the blink state on/off.
        /// </summary>
        private void cursorTimer_Tick(object sender, EventArgs e) {
            if (isCursorEnabled) {
                if (isCursorOn) {
                    hideCursor();
                } else {
                    showCursor();
                }
            }
        }
        #endregion
    }
}

/*
 * Provides a full-window console for the interpreter on a Windows Forms RichTextBox. Program
 * output is appended in normal, error or debug styles, and line input and single key presses are
 * collected for a caller on another thread. Output and input calls move onto the GUI thread with
 * Invoke. The worker thread blocks on a Mutex for a line or on a ManualResetEvent for a key press
 * until the key handlers release it. The integer mark splits read-only output from the editable
 * input region: key handlers keep the caret at or after it, and readLine returns the text after
 * it. Colors, fonts, buffer and history limits, window bounds and F-key macros come from the
 * shared attribute store and are written back when changed.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using RenroNor;

namespace CalsaLio {
    public partial class ConsoleFull : Form, TorlafenBasicIO, RenroNor.OutputInterface, RenroNor.PersistableStateInterface
    {
        private RenroNor.SingleLineDialog singleEditor;
        private RenroNor.SimpleTextEditor editor;
        private RenroNor.AttributeManager options;
        /// <summary>
        /// Handshake for readLine: the GUI thread owns it while a line is being typed, and the
        /// worker's WaitOne returns only after a key handler on the GUI thread releases it.
        /// </summary>
        private Mutex inputReady;
        /// <summary>
        /// True from the moment readLine arms the handshake until Return, Escape, Pause or a
        /// submitting macro; key handlers check it so the Mutex is released once per read.
        /// </summary>
        private bool waitingForInput;
        /// <summary>
        /// Once shutdownConsole sets it, the print, clear and readLine calls return at once without
        /// touching the form.
        /// </summary>
        private bool shutdown;
        /// <summary>
        /// Set by Escape or Pause in the key handler, and cleared by readLine before it waits and
        /// by the reset methods; a key press sets exactly one of the two.
        /// </summary>
        private bool escapePressed;
        private bool breakPressed;
        private RenroNor.LogWindow logWindow;
        private DefaultObserver observer;
        private Interpreter parent;
        /// <summary>
        /// Command names the interpreter may ask about through supports, matched after upper-casing
        /// and trimming.
        /// </summary>
        private String[] supportSet = { "CLS", "INKEY$" };
        /// <summary>
        /// Entered lines, newest first, capped at maxHistory; historyPointer is -1 for the blank
        /// line below the newest entry and counts up into older ones.
        /// </summary>
        private LinkedList<String> history;
        private int historyPointer;
        /// <summary>
        /// Text index where the current input begins; everything before it is output the user
        /// cannot edit, and it is -1 after a line has been read.
        /// </summary>
        private int mark;
        private System.Drawing.Color bgColor, errorColor, normalColor, debugColor;
        private System.Drawing.Font errorFont, normalFont, debugFont;
        private ConsoleFullOptions opts;
        /// <summary>
        /// maxBufferThreshold is one and a half times maxBuffer, so trimming happens in batches
        /// rather than on every appended line.
        /// </summary>
        private int maxHistory, maxBuffer, maxBufferThreshold;
        private BASICHelp helpScreen;
        private bool waitingForKeyPress;
        /// <summary>
        /// Signalled from the key handlers to wake a thread blocked in waitForKeyPress; pressedKey
        /// carries the key name back, null meaning none yet or interrupted.
        /// </summary>
        private ManualResetEvent keyPressMonitor;
        private String pressedKey;

        /// <summary>
        /// Loads colors (stored as longs, narrowed to int ARGB), fonts and size limits before any
        /// output arrives. It then makes this console the Output target and wires the log window
        /// and observer events. With full.size.buffer at 200, for example, the trim threshold
        /// becomes 300 lines.
        /// </summary>
        public ConsoleFull(AttributeManager options) : base() {
            InitializeComponent();
            this.options = options;
            waitingForKeyPress = false;
            pressedKey = "";
            keyPressMonitor = new ManualResetEvent(false);
            bgColor = Color.FromArgb((int)options.getLong("full.color.background"));
            errorColor = Color.FromArgb((int)(options.getLong("full.color.error")));
            normalColor = Color.FromArgb((int)options.getLong("full.color.normal"));
            debugColor = Color.FromArgb((int)options.getLong("full.color.debug"));
            errorFont = Tools.decodeFont(options.getString("full.font.error"), GraphicsUnit.Point);
            normalFont = Tools.decodeFont(options.getString("full.font.normal"), GraphicsUnit.Point);
            debugFont = Tools.decodeFont(options.getString("full.font.debug"), GraphicsUnit.Point);
            maxBuffer = (int)options.getLong("full.size.buffer");
            maxBufferThreshold = (int)(maxBuffer * 1.5);
            maxHistory = (int)options.getLong("full.size.history");
            // Restores the bounds saved by persistWindowState; the form's manual start position
            // lets the stored x and y take effect.
            setupWindowState();
            consoleArea.BackColor = bgColor;
            consoleArea.Font = normalFont;
            consoleArea.ForeColor = normalColor;
            opts = new ConsoleFullOptions();
            singleEditor = new SingleLineDialog();
            singleEditor.Font = normalFont;
            helpScreen = null;
            editor = new SimpleTextEditor(options, "full.editor");
            editor.Font = normalFont;
            inputReady = new Mutex();
            waitingForInput = false;
            shutdown = false;
            mark = -1;
            escapePressed = false;
            breakPressed = false;
            this.statusLabel.Text = Env.aboutInfoString;
            logWindow = new LogWindow(options, "full.log");
            // From here, Output calls land in printText, printError and printDebug until the log
            // window is shown.
            Output.directToInterface(this);
            logWindow.VisibleChanged += new System.EventHandler(this.logWindow_VisibleChanged);
            observer = new DefaultObserver(options, "full.observer");
            parent = null;
            history = new LinkedList<String>();
            historyPointer = -1;
            observer.FormClosed += new FormClosedEventHandler(observer_FormClosed);
        }

        /// <summary>
        /// Stops the interpreter from pushing variable updates to an observer window the user has
        /// closed.
        /// </summary>
        private void observer_FormClosed(object sender, FormClosedEventArgs e) {
            if (parent != null) {
                parent.removeVariableObserver(observer);
            }
        }

        /// <summary>
        /// Stores the current bounds under full.size as a FormState string, which setupWindowState
        /// reads back on the next start.
        /// </summary>
        public void persistWindowState() {
            if (options == null) {
                return;
            }
            RenroNor.FormState fs = new RenroNor.FormState(this);
            options.addString("full.size", fs.ToString());
        }

        public void setupWindowState() {
            if (options == null) {
                return;
            }
            String str = options.getString("full.size", "width=800 height=600 x=0 y=0");
            RenroNor.FormState fs = new RenroNor.FormState(str);
            fs.applyTo(this);
        }

        /// <summary>
        /// A null, empty or blank name counts as supported; otherwise the trimmed, upper-cased name
        /// must be in supportSet, so " cls " is accepted and "LOCATE" is not.
        /// </summary>
        public bool supports(String str) {
            if (str == null) {
                return true;
            }
            str = str.ToUpper().Trim();
            if (str.Equals("")) {
                return true;
            }
            return supportSet.Contains(str);
        }

        public void charChanged(int i) {
            return;
        }

        public void setInterpreter(Interpreter parent) {
            this.parent = parent;
        }

        /// <summary>
        /// Scrolling, cursor placement and screen size are not available in this console; these
        /// methods report an interpreter error code, and the size queries return -1.
        /// </summary>
        public void scroll(int n) {
            Env.error(265); //Not Supported
        }

        public int columns() {
            Env.error(264); //Not Supported
            return -1;
        }

        public int rows() {
            Env.error(264); //Not Supported
            return -1;
        }

        public void setUserInterrupts(bool esc, bool brk) {
            escapePressed = esc;
            breakPressed = brk;
        }

        /// <summary>
        /// Blocks the calling thread until a non-modifier key is released in the console. It
        /// returns the key's name from Env.keysToString, or null when Escape or Pause ends the
        /// wait. It returns an empty string at once if a line read is pending, so the two waits
        /// never share the keyboard. It must run off the GUI thread, because the key events that
        /// release it are handled there.
        /// </summary>
        public String waitForKeyPress() {
            if (waitingForInput) {
                return "";
            }
            // Null lets KeyUp ignore a release that has no matching KeyDown during this wait, such
            // as a key already held when the wait began.
            pressedKey = null; //Reset the pressed key
            waitingForKeyPress = true;
            keyPressMonitor.Reset();
            keyPressMonitor.WaitOne();
            // An interrupt overrides any key captured before it, so the caller sees null.
            if (escapePressed || breakPressed) {
                pressedKey = null;
            }
            waitingForKeyPress = false;
            return pressedKey;
        }

        public void setCursor(int x, int y) {
            Env.error(260); //Not Supported
        }

        /// <summary>
        /// Works in three steps. The GUI thread takes inputReady through Invoke, then this thread
        /// blocks on it while the user types. Once a key handler on the GUI thread releases it,
        /// internalReadLine runs there to collect the text after mark. Acquire and release both
        /// stay on the GUI thread because a Mutex can only be released by the thread that owns it.
        /// </summary>
        public String readLine() {
            if (shutdown) {
                return "";
            }
            if (this.InvokeRequired) {
                VoidDelegate ad = new VoidDelegate(internalAcquireMutex);
                Invoke(ad);
            } else {
                Output.error("readLine() should never be called on the GUI thread");
            }
            String retStr = "";
            // Input starts after everything printed so far, including any prompt.
            setMark();
            waitingForInput = true;
            // Clears stale interrupts so that only Escape or Pause pressed during this read are
            // reported.
            escapePressed = false;
            breakPressed = false;
            inputReady.WaitOne();
            waitingForInput = false;
            // This thread only needed to learn that the line is done; releasing the Mutex leaves
            // it free for the next read.
            inputReady.ReleaseMutex();
            if (this.InvokeRequired) {
                retStr = (String)this.Invoke(new ReadLineDelegate(internalReadLine));
            } else {
                Output.error("readLine() should never be called on the GUI thread");
            }
            return retStr;
        }

        /// <summary>
        /// Saves the window bounds and closes each child window that is visible; the help window is
        /// skipped if it was never opened.
        /// </summary>
        public void prepareToExit() {
            persistWindowState();
            if (logWindow != null) {
                if (logWindow.Visible) {
                    logWindow.Close();
                }
            }
            if (observer != null) {
                if (observer.Visible) {
                    observer.Close();
                }
            }
            if (editor != null) {
                if (editor.Visible) {
                    editor.Close();
                }
            }
            if (helpScreen != null) {
                if (helpScreen.Visible) {
                    helpScreen.Close();
                }
            }
        }

        /// <summary>
        /// Re-enters itself on the GUI thread through Invoke, shows the single-line dialog owned by
        /// this form, and hands the dialog's result back to the caller.
        /// </summary>
        public String editLine(String str) {
            if (this.InvokeRequired) {
                return (String)this.Invoke(new EditLineDelegate(editLine), new object[] { str });
            }
            return singleEditor.getInput(this, "Edit Line", "Edit Line", str);
        }

        /// <summary>
        /// Text with line feeds but no CRLF pair has every line feed turned into CR LF before it
        /// goes into the modal editor; text that already holds any CRLF is left as is. The edited
        /// text is read back from TransientText after the dialog closes.
        /// </summary>
        public String editProgram(String str) {
            if (str.Contains("\n")) {
                if (!(str.Contains("\r\n"))) {
                    printDebug("Updating end of line to DOS format\r\n");
                    str = str.Replace("\n", "\r\n");
                }
            }
            editor.loadTransientText(str);
            editor.ShowDialog();
            return editor.TransientText;
        }

        /// <summary>
        /// Appends the text. Once the line count reaches maxBufferThreshold, it deletes everything
        /// before the line that leaves exactly maxBuffer lines. With maxBuffer 1000 the trim fires
        /// at 1500 lines and removes the first 500. A maxBuffer of zero or less turns trimming off.
        /// </summary>
        private void clipConsoleBuffer(String str) {
            consoleArea.AppendText(str);
            if (maxBuffer > 0) {
                if (consoleArea.Lines.Length >= maxBufferThreshold) {
                    consoleArea.SelectionStart = 0;
                    consoleArea.SelectionLength = consoleArea.GetFirstCharIndexFromLine(consoleArea.Lines.Length - maxBuffer);
                    consoleArea.SelectedRtf = "";
                }
            }
            // Moving mark and the caret to the end keeps later typing and the next append after
            // this output.
            mark = consoleArea.Text.Length;
            consoleArea.SelectionStart = mark;
            consoleArea.SelectionLength = 0;
        }

        /// <summary>
        /// Can be called from any thread; off the GUI thread it re-enters itself through a
        /// synchronous Invoke, so the caller waits until the text is shown.
        /// </summary>
        public void printText(String str) {
            if (shutdown) {
                return;
            }
            if (this.InvokeRequired) {
                StringDelegate ssd = new StringDelegate(printText);
                this.Invoke(ssd, new object[] { str });
            } else {
                // Sets the selection style before appending, so the new text is drawn in the
                // normal color and font.
                setNormalAppearance();
                clipConsoleBuffer(str);
            }
        }

        public void printError(String str) {
            if (shutdown) {
                return;
            }
            // While the log window is open, errors go there instead of the console; the check runs
            // on the calling thread, before any marshaling.
            if (logWindow.Visible) {
                logWindow.printError(str);
                return;
            }
            if (this.InvokeRequired) {
                StringDelegate ssd = new StringDelegate(printError);
                this.Invoke(ssd, new object[] { str });
            } else {
                setErrorAppearance();
                clipConsoleBuffer(str);
            }
        }

        public void printDebug(String str) {
            if (shutdown) {
                return;
            }
            if (logWindow.Visible) {
                logWindow.printDebug(str);
                return;
            }
            if (this.InvokeRequired) {
                StringDelegate ssd = new StringDelegate(printDebug);
                this.Invoke(ssd, new object[] { str });
            } else {
                setDebugAppearance();
                clipConsoleBuffer(str);
            }
        }

        public void clearScreen() {
            if (shutdown) {
                return;
            }
            if (this.InvokeRequired) {
                this.Invoke(new VoidDelegate(clearScreen));
                return;
            }
            consoleArea.Clear();
        }

        public bool isEscapePressed() {
            return escapePressed;
        }

        public void resetEscapePressed() {
            escapePressed = false;
        }

        public bool isBreakPressed() {
            return breakPressed;
        }

        public void resetBreakPressed() {
            breakPressed = false;
        }

        private void setMark() {
            if (this.InvokeRequired) {
                VoidDelegate cs = new VoidDelegate(setMark);
                this.Invoke(cs);
            } else {
                mark = consoleArea.Text.Length;
            }
        }

        /// <summary>
        /// Runs on the GUI thread through Invoke so that thread becomes the Mutex owner, which lets
        /// the key handlers release it later.
        /// </summary>
        private void internalAcquireMutex() {
            inputReady.WaitOne();
        }

        /// <summary>
        /// Reads the text before appending the line break, so the break is not part of the input.
        /// With output "Ok\r\n&gt; " mark is 6; if the text is then "Ok\r\n&gt; PRINT 1", the
        /// result is "PRINT 1".
        /// </summary>
        private String internalReadLine() {
            String input = "";
            String consoleText = consoleArea.Text;
            consoleArea.AppendText("\r\n");
            // With nothing typed after mark the result is an empty line, which is not added to
            // history, and mark keeps its value.
            if (consoleText.Length <= mark) {
                return "";
            }
            input = consoleText.Substring(mark);
            mark = -1;
            if (input.Equals("")) {
                return input;
            }
            lock (history) {
                // Newest first, so index 0 is what the first Up arrow recalls; the oldest entries
                // drop off past maxHistory, and a maxHistory of 0 keeps none.
                history.AddFirst(input);
                while (history.Count > maxHistory) {
                    history.RemoveLast();
                }
            }
            historyPointer = -1;
            return input;
        }

        private void setErrorAppearance() {
            consoleArea.SelectionColor = errorColor;
            consoleArea.SelectionFont = errorFont;
        }

        private void setNormalAppearance() {
            consoleArea.SelectionColor = normalColor;
            consoleArea.SelectionFont = normalFont;
        }

        private void setDebugAppearance() {
            consoleArea.SelectionColor = debugColor;
            consoleArea.SelectionFont = debugFont;
        }

        private void wordWrapToolStripMenuItem_Click(object sender, EventArgs e) {
            wordWrapToolStripMenuItem.Checked = !(wordWrapToolStripMenuItem.Checked);
            if (wordWrapToolStripMenuItem.Checked) {
                consoleArea.WordWrap = true;
            } else {
                consoleArea.WordWrap = false;
            }
        }

        /// <summary>
        /// Appends the F-key macro stored under full.macro.&lt;key&gt;; an empty or missing macro
        /// does nothing. A macro ending in the two characters backslash and n is also submitted as
        /// if Return were pressed. Every such pair in the text is removed, not only the last one.
        /// </summary>
        private void appendMacro(String key) {
            String txt = options.getString("full.macro." + key, "");
            if (txt.Equals("")) {
                return;
            }
            bool submitLine = false;
            if (txt.EndsWith("\\n")) {
                submitLine = true;
                txt = txt.Replace("\\n", "");
            }
            consoleArea.AppendText(txt);
            if (submitLine) {
                // Releases only while a read is pending, since the Mutex must be released once per
                // acquire.
                if (waitingForInput) {
                    waitingForInput = false;
                    inputReady.ReleaseMutex();
                }
            }
        }

        /// <summary>
        /// Completes a key wait on release rather than on press, so the key does not reach the
        /// console text; a key whose name maps to an empty string is reported as UNKNOWN.
        /// </summary>
        private void consoleArea_KeyUp(object sender, KeyEventArgs e) {
            if (waitingForKeyPress) {
                if (pressedKey == null) {
                    return;
                }
                if (String.Empty.Equals(pressedKey)) {
                    pressedKey = "UNKNOWN";
                }
                e.Handled = true;
                e.SuppressKeyPress = true;
                keyPressMonitor.Set();
            }
        }

        /// <summary>
        /// Escape and Pause come first in every mode: they set one interrupt flag and wake
        /// whichever wait is pending. Next, a pending key wait records the key name. Otherwise,
        /// during a line read, keys are filtered so the caret and edits stay at or after mark.
        /// </summary>
        private void consoleArea_KeyDown(object sender, KeyEventArgs e) {
            if (e.KeyCode == Keys.Escape || e.KeyCode == Keys.Pause) {
                escapePressed = e.KeyCode == Keys.Escape;
                breakPressed = e.KeyCode == Keys.Pause;
                e.Handled = true;
                e.SuppressKeyPress = true;
                if (waitingForKeyPress) {
                    keyPressMonitor.Set();
                }
                if (waitingForInput) {
                    waitingForInput = false;
                    inputReady.ReleaseMutex();
                }
                return;
            }
            if (waitingForKeyPress) {
                // A bare Shift, Control or Alt leaves pressedKey null, so KeyUp keeps waiting for
                // a real key; held with another key, they are part of its KeyData.
                if (e.KeyCode == Keys.ShiftKey || e.KeyCode == Keys.LShiftKey || e.KeyCode == Keys.RShiftKey) {
                    return;
                }
                if (e.KeyCode == Keys.ControlKey || e.KeyCode == Keys.LControlKey || e.KeyCode == Keys.RControlKey) {
                    return;
                }
                if (e.KeyCode == Keys.Menu || e.KeyCode == Keys.LMenu || e.KeyCode == Keys.RMenu) {
                    return;
                }
                pressedKey = Env.keysToString(e.KeyData);
                e.Handled = true;
                e.SuppressKeyPress = true;
                return;
            }
            if (waitingForInput) {
                int selectStart = consoleArea.SelectionStart;
                switch (e.KeyCode) {
                    // Suppressed so that no line break enters the text; internalReadLine appends
                    // one itself.
                    case Keys.Return:
                        e.SuppressKeyPress = true;
                        e.Handled = true;
                        if (waitingForInput) {
                            waitingForInput = false;
                            inputReady.ReleaseMutex();
                        }
                        break;
                    case Keys.F5:
                        e.SuppressKeyPress = true;
                        e.Handled = true;
                        appendMacro("f5");
                        break;
                    case Keys.F6:
                        e.SuppressKeyPress = true;
                        e.Handled = true;
                        appendMacro("f6");
                        break;
                    case Keys.F7:
                        e.SuppressKeyPress = true;
                        e.Handled = true;
                        appendMacro("f7");
                        break;
                    case Keys.F8:
                        e.SuppressKeyPress = true;
                        e.Handled = true;
                        appendMacro("f8");
                        break;
                    // At or before mark the caret is held at mark, so the arrow cannot move into
                    // the prompt.
                    case Keys.Left:
                        if (selectStart <= mark) {
                            consoleArea.SelectionStart = mark;
                            e.SuppressKeyPress = true;
                            e.Handled = true;
                        }
                        break;
                    // From inside the output area, Right jumps to the end of the input.
                    case Keys.Right:
                        if (selectStart < mark) {
                            consoleArea.SelectionStart = consoleArea.Text.Length;
                            e.SuppressKeyPress = true;
                            e.Handled = true;
                        }
                        break;
                    // Steps one entry older, up to the oldest, and replaces everything after mark
                    // with it; from pointer -1, the first press shows entry 0, the newest line.
                    case Keys.Up:
                        e.SuppressKeyPress = true;
                        e.Handled = true;
                        if (history.Count > 0) {
                            String input = "";
                            if (historyPointer < history.Count - 1) {
                                historyPointer++;
                                input = history.ElementAt<String>(historyPointer);
                                consoleArea.SelectionStart = mark;
                                consoleArea.SelectionLength = consoleArea.Text.Length - mark;
                                consoleArea.SelectedText = input;
                                consoleArea.ScrollToCaret();
                                consoleArea.SelectionStart = consoleArea.Text.Length;
                            }
                        }
                        break;
                    // Steps one entry newer, and stepping past entry 0 back to -1 clears the
                    // input. When nothing is typed after mark, the entry is appended instead of
                    // replacing a selection.
                    case Keys.Down:
                        e.SuppressKeyPress = true;
                        e.Handled = true;
                        if (history.Count > 0) {
                            String input = "";
                            if (historyPointer > -1) {
                                historyPointer--;
                                if (historyPointer == -1) {
                                    input = "";
                                } else {
                                    input = history.ElementAt<String>(historyPointer);
                                }
                            }
                            if (mark < consoleArea.Text.Length) {
                                consoleArea.SelectionStart = mark;
                                consoleArea.SelectionLength = consoleArea.Text.Length - mark;
                                consoleArea.SelectedText = input;
                                consoleArea.ScrollToCaret();
                                consoleArea.SelectionStart = consoleArea.Text.Length;
                            } else {
                                setMark();
                                consoleArea.AppendText(input);
                            }
                        }
                        break;
                    // Blocks backspace at or before mark so it cannot delete output.
                    case Keys.Back:
                        if (selectStart <= mark) {
                            e.SuppressKeyPress = true;
                            e.Handled = true;
                        }
                        break;
                    case Keys.Home:
                        consoleArea.SelectionStart = mark;
                        e.SuppressKeyPress = true;
                        e.Handled = true;
                        break;
                    case Keys.End:
                        consoleArea.SelectionStart = consoleArea.Text.Length;
                        e.SuppressKeyPress = true;
                        e.Handled = true;
                        break;
                    // Any other key is swallowed while the caret sits inside the output, so typing
                    // only lands in the input region.
                    default:
                        if (selectStart < mark) {
                            e.SuppressKeyPress = true;
                            e.Handled = true;
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Sets shutdown first so output and read calls stop touching the form. With an interpreter
        /// attached it hands shutdown to the interpreter; without one, the console saves its state,
        /// closes its child windows and ends the process with code 0.
        /// </summary>
        private void shutdownConsole() {
            shutdown = true;
            if (parent != null) {
                parent.shutdownSystem();
            } else {
                prepareToExit();
                System.Environment.Exit(0);
            }
        }

        private void ConsoleFull_FormClosing(object sender, FormClosingEventArgs e) {
            shutdownConsole();
        }

        private void quitToolStripMenuItem_Click(object sender, EventArgs e) {
            shutdownConsole();
        }

        private void errorWindowToolStripMenuItem_Click(object sender, EventArgs e) {
            logWindow.Visible = true;
        }

        /// <summary>
        /// Edits the same store this console reads. Macros are looked up on each key press, while
        /// colors, fonts and limits stay in fields loaded at construction or in the appearance
        /// dialog.
        /// </summary>
        private void optionsToolStripMenuItem_Click(object sender, EventArgs e) {
            AttributeEditor ae = new AttributeEditor(options, "full.attributeeditor");
            ae.edit(options);
        }

        private void copyToolStripMenuItem_Click(object sender, EventArgs e) {
            consoleArea.Copy();
        }

        /// <summary>
        /// If the caret is in the output area, it first moves to the end so pasted text joins the
        /// input.
        /// </summary>
        private void pasteToolStripMenuItem_Click(object sender, EventArgs e) {
            int selectStart = consoleArea.SelectionStart;
            if (selectStart < mark) {
                consoleArea.SelectionStart = consoleArea.Text.Length;
            }
            consoleArea.Paste();
        }

        /// <summary>
        /// Unless mark is -1, it is reset to the length of the now empty text, 0, so the input
        /// region starts at the top.
        /// </summary>
        private void clearToolStripMenuItem_Click(object sender, EventArgs e) {
            consoleArea.Clear();
            if (mark != -1) {
                setMark();
            }
        }

        /// <summary>
        /// Does nothing without an interpreter. Otherwise it toggles the observer, registering it
        /// with the interpreter when shown and removing it when hidden.
        /// </summary>
        private void observerToolStripMenuItem_Click(object sender, EventArgs e) {
            if (parent == null) {
                return;
            }
            observer.Visible = !(observer.Visible);
            if (observer.Visible) {
                parent.addVariableObserver(observer);
            } else {
                parent.removeVariableObserver(observer);
            }
        }

        /// <summary>
        /// Fills the dialog with the current settings; on any result other than Cancel, the new
        /// values replace the fields and are written to the store. Only the background changes at
        /// once. Colors and fonts apply to text printed afterwards, and the trim threshold is
        /// recomputed from the new buffer size.
        /// </summary>
        private void appearanceToolStripMenuItem_Click(object sender, EventArgs e) {
            opts.setup(normalFont, errorFont, debugFont, normalColor, errorColor, debugColor, bgColor,
                maxHistory, maxBuffer, options.getString("full.macro.f5", ""), options.getString("full.macro.f6", ""), options.getString("full.macro.f7", ""), options.getString("full.macro.f8", ""));
            DialogResult dr = opts.ShowDialog();
            if (dr == DialogResult.Cancel) {
                return;
            }
            normalColor = opts.NormalColor;
            errorColor = opts.ErrorColor;
            debugColor = opts.DiagnosticColor;
            normalFont = opts.NormalFont;
            errorFont = opts.ErrorFont;
            debugFont = opts.DiagnosticFont;
            bgColor = opts.BackgroundColor;
            maxBuffer = opts.BufferSize;
            maxBufferThreshold = (int)(maxBuffer * 1.5);
            maxHistory = opts.HistorySize;
            consoleArea.BackColor = bgColor;
            options.addLong("full.color.background", Tools.colorAsLong(bgColor));
            options.addLong("full.color.error", Tools.colorAsLong(errorColor));
            options.addLong("full.color.normal", Tools.colorAsLong(normalColor));
            options.addLong("full.color.debug", Tools.colorAsLong(debugColor));
            options.addString("full.font.error", Tools.encodeFont(errorFont, true));
            options.addString("full.font.normal", Tools.encodeFont(normalFont, true));
            options.addString("full.font.debug", Tools.encodeFont(debugFont, true));
            options.addLong("full.size.buffer", maxBuffer);
            options.addLong("full.size.history", maxHistory);
            options.addString("full.macro.f5", opts.F5MacroText);
            options.addString("full.macro.f6", opts.F6MacroText);
            options.addString("full.macro.f7", opts.F7MacroText);
            options.addString("full.macro.f8", opts.F8MacroText);
        }

        private void aboutToolStripMenuItem_Click(object sender, EventArgs e) {
            using (TorlafenBasicAboutBox ab = new TorlafenBasicAboutBox()) {
                ab.ShowDialog();
            }
        }

        /// <summary>
        /// Moves the Output target between the log window and this console, so messages follow
        /// whichever is visible.
        /// </summary>
        private void logWindow_VisibleChanged(object sender, EventArgs e) {
            if (logWindow.Visible) {
                Output.directToInterface(logWindow);
            } else {
                Output.directToInterface(this);
            }
        }

        /// <summary>
        /// Creates the help window on first use and reuses it afterwards.
        /// </summary>
        private void helpToolStripMenuItem1_Click(object sender, EventArgs e) {
            if (helpScreen == null) {
                helpScreen = new BASICHelp(options, "help");
            }
            if (!(helpScreen.Visible)) {
                helpScreen.Show();
            }
        }

        /// <summary>
        /// Signatures used to marshal calls onto the GUI thread with Control.Invoke.
        /// </summary>
        private delegate String ReadLineDelegate();
        private delegate String EditLineDelegate(String str);
        private delegate void StringDelegate(String str);
        private delegate void VoidDelegate();
        /// <summary>
        /// Explicit interface member that maps the output interface's visibility onto the form's
        /// own.
        /// </summary>
        bool RenroNor.OutputInterface.Visible {
            get {
                return this.Visible;
            }
            set {
                this.Visible = value;
            }
        }
    }
}

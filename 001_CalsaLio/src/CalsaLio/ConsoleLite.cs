/*
 * Provides a Windows Forms text-box console that an interpreter running on another thread uses for
 * input and output. Output calls are marshalled to the GUI thread with Invoke, appended to the
 * text box and trimmed to a line budget. readLine blocks the interpreter thread on a mutex that
 * the GUI thread takes first and releases when Return, Escape or Pause is pressed; the line is
 * then read as the text typed after a recorded offset. waitForKeyPress blocks on an event that the
 * key handlers set. Colours, font, buffer and history sizes and window geometry are read from an
 * AttributeManager under "lite." keys and written back to it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Threading;
using System.Windows.Forms;
using System.Drawing;

using RenroNor;

namespace CalsaLio
{
    public class ConsoleLite : Form, TorlafenBasicIO, OutputInterface, PersistableStateInterface
    {
        private IContainer components = null;
        private MenuStrip menuStrip;
        private TextBox consoleArea;
        private ToolStripMenuItem consoleToolStripMenuItem;
        private ToolStripMenuItem quitToolStripMenuItem;
        private ToolStripMenuItem editToolStripMenuItem;
        private ToolStripMenuItem copyToolStripMenuItem;
        private ToolStripMenuItem pasteToolStripMenuItem;
        private ToolStripMenuItem wordWrapToolStripMenuItem;
        private ToolStripMenuItem helpToolStripMenuItem;
        private ToolStripMenuItem clearToolStripMenuItem;
        private ToolStripSeparator toolStripSeparator1;
        private ToolStripMenuItem observerToolStripMenuItem;
        private ToolStripMenuItem appearanceToolStripMenuItem;
        private ToolStripSeparator toolStripSeparator2;
        private ToolStripMenuItem aboutToolStripMenuItem;

        private SingleLineDialog singleEditor;
        private SimpleTextEditor editor;
        private AttributeManager options;
        /// <summary>
        /// Used as a signal rather than a lock: the GUI thread owns it while a line is being typed,
        /// and releasing it lets the blocked interpreter thread continue.
        /// </summary>
        private Mutex inputReady;
        private bool waitingForInput;
        private bool shutdown;
        private bool escapePressed;
        private bool breakPressed;
        private DefaultObserver observer;
        private Interpreter parent;
        private LinkedList<string> history;
        /// <summary>
        /// Index into history of the entry now shown on the input line; -1 means no history entry
        /// is shown.
        /// </summary>
        private int historyPointer;
        /// <summary>
        /// Offset in consoleArea.Text where user input begins; everything before it is program
        /// output that the key handlers protect from editing.
        /// </summary>
        private int mark;
        private Color bgColor;
        private Color normalColor;
        private Font normalFont;
        private ConsoleLiteOptions opts;
        private int maxHistory;
        private int maxBuffer;
        /// <summary>
        /// Line count at which the buffer is trimmed back to maxBuffer, so trimming happens in
        /// batches rather than on every appended line.
        /// </summary>
        private int maxBufferThreshold;
        private bool waitingForKeyPress;
        private ManualResetEvent keyPressMonitor;
        /// <summary>
        /// Stays null until a non-modifier key goes down, so KeyUp can tell a real key press from a
        /// bare Shift, Ctrl or Alt release.
        /// </summary>
        private string pressedKey;

        private delegate string ReadLineDelegate();
        private delegate string EditLineDelegate(string str);
        private delegate void StringDelegate(string str);
        private delegate void VoidDelegate();

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(ConsoleLite));
            this.menuStrip = new MenuStrip();
            this.consoleToolStripMenuItem = new ToolStripMenuItem();
            this.observerToolStripMenuItem = new ToolStripMenuItem();
            this.appearanceToolStripMenuItem = new ToolStripMenuItem();
            this.toolStripSeparator2 = new ToolStripSeparator();
            this.quitToolStripMenuItem = new ToolStripMenuItem();
            this.editToolStripMenuItem = new ToolStripMenuItem();
            this.copyToolStripMenuItem = new ToolStripMenuItem();
            this.pasteToolStripMenuItem = new ToolStripMenuItem();
            this.clearToolStripMenuItem = new ToolStripMenuItem();
            this.toolStripSeparator1 = new ToolStripSeparator();
            this.wordWrapToolStripMenuItem = new ToolStripMenuItem();
            this.helpToolStripMenuItem = new ToolStripMenuItem();
            this.aboutToolStripMenuItem = new ToolStripMenuItem();
            this.consoleArea = new TextBox();
            this.menuStrip.SuspendLayout();
            this.SuspendLayout();
            // 
            // menuStrip
            // 
            this.menuStrip.Items.AddRange(new ToolStripItem[] {
                this.consoleToolStripMenuItem,
                this.editToolStripMenuItem,
                this.helpToolStripMenuItem});
            this.menuStrip.Location = new Point(0, 0);
            this.menuStrip.Name = "menuStrip";
            this.menuStrip.Size = new Size(784, 24);
            this.menuStrip.TabIndex = 0;
            this.menuStrip.Text = "menuStrip1";
            // 
            // consoleToolStripMenuItem
            // 
            this.consoleToolStripMenuItem.DropDownItems.AddRange(new ToolStripItem[] {
                this.observerToolStripMenuItem,
                this.appearanceToolStripMenuItem,
                this.toolStripSeparator2,
                this.quitToolStripMenuItem});
            this.consoleToolStripMenuItem.Name = "consoleToolStripMenuItem";
            this.consoleToolStripMenuItem.Size = new Size(57, 20);
            this.consoleToolStripMenuItem.Text = "Console";
            // 
            // observerToolStripMenuItem
            // 
            this.observerToolStripMenuItem.Name = "observerToolStripMenuItem";
            this.observerToolStripMenuItem.ShortcutKeys = Keys.F2;
            this.observerToolStripMenuItem.Size = new Size(204, 22);
            this.observerToolStripMenuItem.Text = "Variable Observer";
            this.observerToolStripMenuItem.Click += new EventHandler(this.observerToolStripMenuItem_Click);
            // 
            // appearanceToolStripMenuItem
            // 
            this.appearanceToolStripMenuItem.Name = "appearanceToolStripMenuItem";
            this.appearanceToolStripMenuItem.Size = new Size(204, 22);
            this.appearanceToolStripMenuItem.Text = "Appearance Preferences";
            this.appearanceToolStripMenuItem.Click += new EventHandler(this.appearanceToolStripMenuItem_Click);
            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            this.toolStripSeparator2.Size = new Size(201, 6);
            // 
            // quitToolStripMenuItem
            // 
            this.quitToolStripMenuItem.Name = "quitToolStripMenuItem";
            this.quitToolStripMenuItem.ShortcutKeys = Keys.Control | Keys.Q;
            this.quitToolStripMenuItem.Size = new Size(204, 22);
            this.quitToolStripMenuItem.Text = "Quit";
            this.quitToolStripMenuItem.Click += new EventHandler(this.quitToolStripMenuItem_Click);
            // 
            // editToolStripMenuItem
            // 
            this.editToolStripMenuItem.DropDownItems.AddRange(new ToolStripItem[] {
                this.copyToolStripMenuItem,
                this.pasteToolStripMenuItem,
                this.clearToolStripMenuItem,
                this.toolStripSeparator1,
                this.wordWrapToolStripMenuItem});
            this.editToolStripMenuItem.Name = "editToolStripMenuItem";
            this.editToolStripMenuItem.Size = new Size(37, 20);
            this.editToolStripMenuItem.Text = "Edit";
            // 
            // copyToolStripMenuItem
            // 
            this.copyToolStripMenuItem.Name = "copyToolStripMenuItem";
            this.copyToolStripMenuItem.ShortcutKeys = Keys.Control | Keys.C;
            this.copyToolStripMenuItem.Size = new Size(182, 22);
            this.copyToolStripMenuItem.Text = "Copy";
            this.copyToolStripMenuItem.Click += new EventHandler(this.copyToolStripMenuItem_Click);
            // 
            // pasteToolStripMenuItem
            // 
            this.pasteToolStripMenuItem.Name = "pasteToolStripMenuItem";
            this.pasteToolStripMenuItem.ShortcutKeys = Keys.Control | Keys.V;
            this.pasteToolStripMenuItem.Size = new Size(182, 22);
            this.pasteToolStripMenuItem.Text = "Paste";
            this.pasteToolStripMenuItem.Click += new EventHandler(this.pasteToolStripMenuItem_Click);
            // 
            // clearToolStripMenuItem
            // 
            this.clearToolStripMenuItem.Name = "clearToolStripMenuItem";
            this.clearToolStripMenuItem.ShortcutKeys = Keys.F12;
            this.clearToolStripMenuItem.Size = new Size(182, 22);
            this.clearToolStripMenuItem.Text = "Clear";
            this.clearToolStripMenuItem.Click += new EventHandler(this.clearToolStripMenuItem_Click);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new Size(179, 6);
            // 
            // wordWrapToolStripMenuItem
            // 
            this.wordWrapToolStripMenuItem.Name = "wordWrapToolStripMenuItem";
            this.wordWrapToolStripMenuItem.ShortcutKeys = Keys.Control | Keys.W;
            this.wordWrapToolStripMenuItem.Size = new Size(182, 22);
            this.wordWrapToolStripMenuItem.Text = "Word Wrap";
            this.wordWrapToolStripMenuItem.Click += new EventHandler(this.wordWrapToolStripMenuItem_Click);
            // 
            // helpToolStripMenuItem
            // 
            this.helpToolStripMenuItem.DropDownItems.AddRange(new ToolStripItem[] {
                this.aboutToolStripMenuItem});
            this.helpToolStripMenuItem.Name = "helpToolStripMenuItem";
            this.helpToolStripMenuItem.Size = new Size(40, 20);
            this.helpToolStripMenuItem.Text = "Help";
            // 
            // aboutToolStripMenuItem
            // 
            this.aboutToolStripMenuItem.Name = "aboutToolStripMenuItem";
            this.aboutToolStripMenuItem.Size = new Size(114, 22);
            this.aboutToolStripMenuItem.Text = "About";
            this.aboutToolStripMenuItem.Click += new EventHandler(this.aboutToolStripMenuItem_Click);
            // 
            // consoleArea
            // 
            this.consoleArea.AcceptsReturn = true;
            this.consoleArea.AcceptsTab = true;
            this.consoleArea.BackColor = Color.Black;
            this.consoleArea.Dock = DockStyle.Fill;
            this.consoleArea.Font = new Font("Consolas", 12F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            this.consoleArea.ForeColor = Color.White;
            this.consoleArea.Location = new Point(0, 24);
            this.consoleArea.Multiline = true;
            this.consoleArea.Name = "consoleArea";
            this.consoleArea.ScrollBars = ScrollBars.Both;
            this.consoleArea.Size = new Size(784, 524);
            this.consoleArea.TabIndex = 2;
            this.consoleArea.WordWrap = false;
            this.consoleArea.KeyDown += new KeyEventHandler(this.consoleArea_KeyDown);
            this.consoleArea.KeyUp += new KeyEventHandler(this.consoleArea_KeyUp);
            // 
            // ConsoleLite
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(784, 548);
            this.Controls.Add(this.consoleArea);
            this.Controls.Add(this.menuStrip);
            this.Icon = ((Icon)(resources.GetObject("$this.Icon")));
            this.MainMenuStrip = this.menuStrip;
            this.Name = "ConsoleLite";
            this.StartPosition = FormStartPosition.Manual;
            this.Text = "CalsaLio Lite Console";
            this.FormClosing += new FormClosingEventHandler(this.ConsoleLite_FormClosing);
            this.menuStrip.ResumeLayout(false);
            this.menuStrip.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion

        /// <summary>
        /// Command names that supports() reports as available, compared after upper-casing and
        /// trimming.
        /// </summary>
        private string[] supportSet = new string[] { "CLS", "INKEY$" };
        public ConsoleLite(AttributeManager options)
        {
            InitializeComponent();

            this.options = options;
            waitingForKeyPress = false;
            pressedKey = "";
            keyPressMonitor = new ManualResetEvent(false);

            // Colours are stored as longs and narrowed to a packed ARGB int here.
            bgColor = Color.FromArgb((int)options.getLong("lite.color.background"));
            normalColor = Color.FromArgb((int)options.getLong("lite.color.normal"));
            normalFont = Tools.decodeFont(options.getString("lite.font.normal"), GraphicsUnit.Point);
            maxBuffer = (int)options.getLong("lite.size.buffer");
            // For example, a buffer of 1000 lines gives a threshold of 1500, so the text box grows
            // to 1500 lines and is then cut back to the last 1000.
            maxBufferThreshold = (int)(maxBuffer * 1.5);
            maxHistory = (int)options.getLong("lite.size.history");

            // Needs options to be assigned first, because setupWindowState returns without doing
            // anything when options is null.
            setupWindowState();

            consoleArea.BackColor = bgColor;
            consoleArea.Font = normalFont;
            consoleArea.ForeColor = normalColor;

            opts = new ConsoleLiteOptions();

            singleEditor = new SingleLineDialog();
            singleEditor.Font = normalFont;
            editor = new SimpleTextEditor(options, "lite.editor");
            editor.Font = normalFont;

            inputReady = new Mutex();
            waitingForInput = false;
            shutdown = false;

            mark = -1;
            escapePressed = false;
            breakPressed = false;

            observer = new DefaultObserver(options, "lite.observer");
            parent = null;

            history = new LinkedList<string>();
            historyPointer = -1;

            // Closing the observer window unregisters it from the interpreter so it stops
            // receiving variable updates.
            observer.FormClosed += new FormClosedEventHandler(observer_FormClosed);

            // Routes the library's Output calls to this form, so printText, printError and
            // printDebug receive them.
            RenroNor.Output.directToInterface(this);
        }

        public void persistWindowState()
        {
            if (options == null) return;
            FormState fs = new FormState(this);
            options.addString("lite.size", fs.ToString());
        }

        public void setupWindowState()
        {
            if (options == null) return;
            // A missing saved state falls back to an 800x600 window at the top-left corner.
            string savedState = options.getString("lite.size", "width=800 height=600 x=0 y=0");
            FormState state = new FormState(savedState);
            state.applyTo(this);
        }

        #region TorlafenBasicIO
        public bool supports(string str)
        {
            // A null or blank name counts as supported; any other name must be in supportSet.
            if (str == null) return true;
            str = str.ToUpper().Trim();
            if (str.Equals("")) return true;
            return supportSet.Contains(str);
        }

        public void scroll(int n)
        {
            // Scrolling is not available on this console, so an interpreter error with this code
            // is raised instead.
            Env.error(265);
        }

        public int columns()
        {
            // Size queries are not available; the error code is raised and -1 is returned.
            Env.error(264);
            return -1;
        }

        public int rows()
        {
            Env.error(264);
            return -1;
        }

        /// <summary>
        /// Blocks the interpreter thread until KeyUp or an Escape/Pause KeyDown sets
        /// keyPressMonitor, then returns the key text, or null if Escape or Break was pressed.
        /// </summary>
        public string waitForKeyPress()
        {
            // A pending readLine owns the keyboard, so a key wait at the same time returns at once
            // with an empty string.
            if (waitingForInput) return "";
            pressedKey = null;
            waitingForKeyPress = true;
            keyPressMonitor.Reset();
            keyPressMonitor.WaitOne();
            if (escapePressed || breakPressed) pressedKey = null;
            waitingForKeyPress = false;
            return pressedKey;
        }

        public void charChanged(int i) { }
        public void setUserInterrupts(bool esc, bool brk)
        {
            escapePressed = esc;
            breakPressed = brk;
        }

        public void setInterpreter(Interpreter parent)
        {
            this.parent = parent;
        }

        public void setCursor(int x, int y)
        {
            Env.error(260);
        }
        #endregion

        // Method Called from CalsaLio interpreter thread
        public string readLine()
        {
            // Once shutdown is set, input returns an empty string instead of blocking on a form
            // that is closing.
            if (shutdown) return "";
            if (InvokeRequired)
            {
                // The GUI thread takes the mutex first, so the WaitOne below blocks until a key
                // handler on the GUI thread releases it.
                Invoke(new VoidDelegate(internalAcquireMutex));
            }
            else
            {
                Output.error("readLine() should never be called on the GUI thread");
            }

            string returnValue = "";
            // Everything typed after this offset becomes the returned line.
            setMark();
            waitingForInput = true;
            escapePressed = false;
            inputReady.WaitOne();
            waitingForInput = false;
            // Released at once because the mutex only marks that input finished; holding it would
            // block the next GUI-thread acquire.
            inputReady.ReleaseMutex();
            if (InvokeRequired)
            {
                // Reading the text box has to happen on the GUI thread, so internalReadLine runs
                // there and its string is passed back.
                returnValue = (string)Invoke(new ReadLineDelegate(internalReadLine));
            }
            else
            {
                Output.error("readLine() should never be called on the GUI thread");
            }

            return returnValue;
        }


        public void prepareToExit()
        {
            persistWindowState();
            if (observer != null && observer.Visible) observer.Close();
            if (editor != null && editor.Visible) editor.Close();
        }

        /// <summary>
        /// Calls itself again through Invoke when on another thread, so the modal dialog always
        /// opens on the GUI thread.
        /// </summary>
        public string editLine(string str)
        {
            if (InvokeRequired)
            {
                return (string)Invoke(new EditLineDelegate(editLine), new object[] { str });
            }
            return singleEditor.getInput(this, "Edit Line", "Edit Line", str);
        }

        public string editProgram(string str)
        {
            // Text with bare LF line ends, for example "a\nb", becomes "a\r\nb" for the editor;
            // text already containing any CRLF is left as it is.
            if (str.Contains("\n") && !str.Contains("\r\n"))
            {
                printDebug("Updating end of line to DOS format\r\n");
                str = str.Replace("\n", "\r\n");
            }

            editor.loadTransientText(str);
            // Modal: the calling thread waits here until the editor closes, then takes back the
            // editor's TransientText.
            editor.ShowDialog();
            return editor.TransientText;
        }

        /// <summary>
        /// printText, printError and printDebug all take the same path and show text in the same
        /// colour; output after shutdown is dropped.
        /// </summary>
        public void printText(string str)
        {
            if (shutdown) return;
            if (InvokeRequired)
            {
                Invoke(new StringDelegate(printText), new object[] { str });
                return;
            }

            clipConsoleBuffer(str);
        }

        public void printError(string str)
        {
            if (shutdown) return;
            if (InvokeRequired)
            {
                Invoke(new StringDelegate(printError), new object[] { str });
                return;
            }

            clipConsoleBuffer(str);
        }

        public void printDebug(string str)
        {
            if (shutdown) return;
            if (InvokeRequired)
            {
                Invoke(new StringDelegate(printDebug), new object[] { str });
                return;
            }
            clipConsoleBuffer(str);
        }

        public void clearScreen()
        {
            if (shutdown) return;
            if (InvokeRequired)
            {
                Invoke(new VoidDelegate(clearScreen));
                return;
            }

            consoleArea.Clear();
        }

        public bool isEscapePressed()
        {
            return escapePressed;
        }

        public void resetEscapePressed()
        {
            escapePressed = false;
        }

        public bool isBreakPressed()
        {
            return breakPressed;
        }

        public void resetBreakPressed()
        {
            breakPressed = false;
        }

        /// <summary>
        /// Appends output, trims old lines, and moves the input mark to the end so the output just
        /// written cannot be edited as input. A maxBuffer of zero or less turns trimming off. For
        /// example, with maxBuffer 100, once the box holds 150 lines the call copies 100 lines from
        /// index 50, keeping the newest 100.
        /// </summary>
        private void clipConsoleBuffer(string str)
        {
            consoleArea.AppendText(str);
            if (maxBuffer > 0 && consoleArea.Lines.Length >= maxBufferThreshold)
                consoleArea.Lines = Tools.copyArray(consoleArea.Lines, consoleArea.Lines.Length - maxBuffer, maxBuffer);
            mark = consoleArea.Text.Length;
            consoleArea.SelectionStart = mark;
            consoleArea.SelectionLength = 0;
            consoleArea.ScrollToCaret();
            // Forces a repaint when the text box lacks focus, so output still appears while
            // another window is active.
            if (!consoleArea.Focused) Refresh();
        }

        private void observer_FormClosed(object sender, FormClosedEventArgs e)
        {
            if (parent != null) parent.removeVariableObserver(observer);
        }

        /// <summary>
        /// Marshals to the GUI thread because the text length must be read where the text box is
        /// updated.
        /// </summary>
        private void setMark()
        {
            if (InvokeRequired)
            {
                Invoke(new VoidDelegate(setMark));
                return;
            }

            mark = consoleArea.Text.Length;
        }

        /// <summary>
        /// Runs on the GUI thread through Invoke so that thread becomes the mutex owner and can
        /// release it from the key handlers.
        /// </summary>
        private void internalAcquireMutex()
        {
            inputReady.WaitOne();
        }

        private string internalReadLine()
        {
            string returnValue = "";
            // The text is captured before the newline is appended, so the newline is not part of
            // the returned line.
            string consoleText = consoleArea.Text;
            consoleArea.AppendText("\r\n");
            // Nothing typed after the mark gives an empty line, and the mark is left in place.
            if (consoleText.Length <= mark) return "";

            returnValue = consoleText.Substring(mark);
            mark = -1;
            if (returnValue.Equals("")) return returnValue;
            // Newest entries go to the front; once the count passes maxHistory the oldest are
            // dropped from the end, and empty lines are never stored.
            lock (history)
            {
                history.AddFirst(returnValue);
                while (history.Count > maxHistory) history.RemoveLast();
            }

            // Resets browsing so the next Up shows the newest entry.
            historyPointer = -1;
            return returnValue;
        }

        private void wordWrapToolStripMenuItem_Click(object sender, EventArgs e)
        {
            wordWrapToolStripMenuItem.Checked = !wordWrapToolStripMenuItem.Checked;
            if (wordWrapToolStripMenuItem.Checked == true)
            {
                consoleArea.WordWrap = true;
            }
            else
            {
                consoleArea.WordWrap = false;
            }
        }

        /// <summary>
        /// Completes a waitForKeyPress only after KeyDown recorded a key, so releasing a modifier
        /// alone does not end the wait; a key with no text name is reported as "UNKNOWN".
        /// </summary>
        private void consoleArea_KeyUp(object sender, KeyEventArgs e)
        {
            if (waitingForKeyPress)
            {
                if (pressedKey == null) return;
                if (pressedKey.Equals("")) pressedKey = "UNKNOWN";
                e.Handled = true;
                e.SuppressKeyPress = true;
                keyPressMonitor.Set();
            }
        }

        /// <summary>
        /// Escape and Pause are checked first in every mode: they set the interrupt flags and wake
        /// any pending key wait or line read. In key-wait mode the key is only recorded; otherwise,
        /// while a line is being read, the handlers keep the caret and edits at or after mark.
        /// </summary>
        private void consoleArea_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Escape || e.KeyCode == Keys.Pause)
            {
                escapePressed = (e.KeyCode == Keys.Escape);
                breakPressed = (e.KeyCode == Keys.Pause);

                e.Handled = true;
                e.SuppressKeyPress = true;
                if (waitingForKeyPress) keyPressMonitor.Set();
                if (waitingForInput) { waitingForInput = false; inputReady.ReleaseMutex(); }
                return;
            }

            if (waitingForKeyPress)
            {
                // Bare modifier keys are skipped so a combination such as Ctrl+A is reported as
                // one key through KeyData.
                if (e.KeyCode == Keys.ShiftKey || e.KeyCode == Keys.LShiftKey || e.KeyCode == Keys.RShiftKey ||
                    e.KeyCode == Keys.ControlKey || e.KeyCode == Keys.LControlKey || e.KeyCode == Keys.RControlKey ||
                    e.KeyCode == Keys.Menu || e.KeyCode == Keys.LMenu || e.KeyCode == Keys.RMenu) return;

                pressedKey = Env.keysToString(e.KeyData);
                e.Handled = true;
                e.SuppressKeyPress = true;
                return;
            }

            if (!waitingForInput) return;

            int selectStart = consoleArea.SelectionStart;
            switch (e.KeyCode)
            {
                case Keys.Return:
                    e.SuppressKeyPress = true;
                    e.Handled = true;
                    if (waitingForInput) { waitingForInput = false; inputReady.ReleaseMutex(); }
                    break;

                case Keys.Left:
                    // The caret cannot move left past the start of input; it snaps back to mark.
                    if (selectStart <= mark)
                    {
                        consoleArea.SelectionStart = mark;
                        e.SuppressKeyPress = true;
                        e.Handled = true;
                    }
                    break;

                case Keys.Right:
                    // A caret sitting in the output area jumps to the end of the input.
                    if (selectStart < mark)
                    {
                        consoleArea.SelectionStart = consoleArea.Text.Length;
                        e.SuppressKeyPress = true;
                        e.Handled = true;
                    }
                    break;

                // Each Up shows the next older entry in place of the current input. With history
                // ["c","b","a"], newest first, the pointer goes -1 to 0 ("c") to 1 ("b") and stops
                // at 2 ("a").
                case Keys.Up:
                    e.SuppressKeyPress = true;
                    e.Handled = true;
                    if (history.Count > 0)
                    {
                        string str = "";
                        if (historyPointer < history.Count - 1)
                        {
                            historyPointer++;
                            str = history.ElementAt(historyPointer);
                            consoleArea.SelectionStart = mark;
                            consoleArea.SelectionLength = (consoleArea.Text.Length - mark);
                            consoleArea.SelectedText = str;
                            consoleArea.ScrollToCaret();
                            consoleArea.SelectionStart = consoleArea.Text.Length;
                        }
                    }
                    break;

                case Keys.Down:
                    e.SuppressKeyPress = true;
                    e.Handled = true;
                    if (history.Count > 0)
                    {
                        string str = "";
                        // Moving down from pointer 0 reaches -1, which clears the input line to
                        // empty.
                        if (historyPointer > -1)
                        {
                            historyPointer--;
                            if (historyPointer == -1)
                                str = "";
                            else
                                str = history.ElementAt(historyPointer);
                        }
                        if (mark < consoleArea.Text.Length)
                        {
                            consoleArea.SelectionStart = mark;
                            consoleArea.SelectionLength = (consoleArea.Text.Length - mark);
                            consoleArea.SelectedText = str;
                            consoleArea.ScrollToCaret();
                            consoleArea.SelectionStart = consoleArea.Text.Length;
                        }
                        else
                        {
                            // With nothing typed after the mark, the entry is appended at the mark
                            // rather than replacing a selection.
                            setMark();
                            consoleArea.AppendText(str);
                        }
                    }
                    break;

                case Keys.Back:
                    // Backspace at or before the mark would delete output, so it is swallowed.
                    if (selectStart <= mark)
                    {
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

                default:
                    // Typing while the caret is in the output area is blocked; typing at the mark
                    // itself is allowed.
                    if (selectStart < mark)
                    {
                        e.SuppressKeyPress = true;
                        e.Handled = true;
                    }
                    break;
            }
        }

        /// <summary>
        /// shutdown is set first so output calls and readLine stop touching the form. With an
        /// interpreter attached, it shuts the system down; otherwise the window state is saved and
        /// the process exits.
        /// </summary>
        private void shutdownConsole()
        {
            shutdown = true;
            if (parent != null)
            {
                parent.shutdownSystem();
            }
            else
            {
                prepareToExit();
                Environment.Exit(0);
            }
        }

        private void ConsoleLite_FormClosing(object sender, FormClosingEventArgs e)
        {
            shutdownConsole();
        }

        private void quitToolStripMenuItem_Click(object sender, EventArgs e)
        {
            shutdownConsole();
        }

        private void optionsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            AttributeEditor edit = new AttributeEditor(options, "lite.attributeeditor");
            edit.edit(options);
        }

        private void copyToolStripMenuItem_Click(object sender, EventArgs e)
        {
            consoleArea.Copy();
        }

        private void pasteToolStripMenuItem_Click(object sender, EventArgs e)
        {
            int selectStart = consoleArea.SelectionStart;
            // Paste goes to the end of the input when the caret sits in the output area.
            if (selectStart < mark) consoleArea.SelectionStart = consoleArea.Text.Length;
            consoleArea.Paste();
        }

        private void clearToolStripMenuItem_Click(object sender, EventArgs e)
        {
            consoleArea.Clear();
            // During a line read the cleared box resets the mark to 0, so the next line is still
            // read from the right offset.
            if (mark != -1) setMark();
        }

        private void observerToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // The observer needs an interpreter to register with, so the menu item does nothing
            // until setInterpreter is called.
            if (parent == null) return;
            observer.Visible = !observer.Visible;
            if (observer.Visible)
                parent.addVariableObserver(observer);
            else
                parent.removeVariableObserver(observer);
        }

        private void appearanceToolStripMenuItem_Click(object sender, EventArgs e)
        {
            opts.setup(normalFont, normalColor, bgColor, maxHistory, maxBuffer);
            DialogResult result = opts.ShowDialog();
            // Cancel keeps every current setting; otherwise the new values are applied to the text
            // box and saved under the same keys the constructor reads.
            if (result == DialogResult.Cancel) return;
            normalColor = opts.NormalColor;
            normalFont = opts.NormalFont;
            bgColor = opts.BackgroundColor;
            maxBuffer = opts.BufferSize;
            // Recomputed so the trim threshold stays 1.5 times the new buffer size.
            maxBufferThreshold = (int)(maxBuffer * 1.5);
            maxHistory = opts.HistorySize;
            consoleArea.BackColor = bgColor;
            consoleArea.ForeColor = normalColor;
            consoleArea.Font = normalFont;
            options.addLong("lite.color.background", Tools.colorAsLong(bgColor));
            options.addLong("lite.color.normal", Tools.colorAsLong(normalColor));
            options.addString("lite.font.normal", Tools.encodeFont(normalFont, true));
            options.addLong("lite.size.buffer", maxBuffer);
            options.addLong("lite.size.history", maxHistory);
        }

        private void aboutToolStripMenuItem_Click(object sender, EventArgs e)
        {
            using (TorlafenBasicAboutBox abb = new TorlafenBasicAboutBox())
            {
                abb.ShowDialog();
            }
        }

        #region interface
        /// <summary>
        /// Explicit implementation maps the interface's Visible onto the form's own Visible
        /// property.
        /// </summary>
        bool OutputInterface.Visible
        {
            set { this.Visible = value; }
            get { return this.Visible; }
        }
        #endregion
    }
}

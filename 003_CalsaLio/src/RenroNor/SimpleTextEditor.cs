/*
 * A Windows Forms editor window built around one multiline TextBox that tracks whether its text
 * differs from what was last loaded or saved. Text comes either from a file, through loadFile or
 * the Open menu, or as transient data, through loadTransientText or loadTransientFile. In
 * transient mode saveIfNeeded copies the box into TransientText instead of asking to write a file.
 * The contentsModified flag is set by the key handler and the edit actions and cleared by loads
 * and successful saves, and displayStatus must follow each change for the status bar to show it.
 * Open, Close, form closing and the WorkingDirectory setter all call saveIfNeeded before touching
 * the contents.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace RenroNor
{
    public class SimpleTextEditor : PersistableForm
    {
        // Current state.
        private bool contentsModified;
        /// <summary>
        /// When true the text has no backing file: the status bar shows Transient Data, and
        /// saveIfNeeded stores the text in transientText rather than prompting.
        /// </summary>
        private bool isTransient;
        /// <summary>
        /// Stays null until saveIfNeeded runs in transient mode, and each transient or file load
        /// resets it to null, so TransientText reads null until then.
        /// </summary>
        private string transientText;

        // Filename information.
        private string filename;
        /// <summary>
        /// An empty string means no directory; Open and Save then leave the browser's Path as it
        /// was, and an empty filename shows as NONE in the status bar.
        /// </summary>
        private string directory;

        // The browser.
        private Browser browser;

        /// <summary>
        /// Keys that move the caret, act as modifiers or otherwise leave the text alone;
        /// editorText_KeyDown ignores them so navigation alone never marks the contents modified.
        /// </summary>
        private static Keys[] neutralKeySet = {
                          Keys.Left, Keys.Right, Keys.Up, Keys.Down, Keys.Home, Keys.End,
                          Keys.Next, Keys.Prior, Keys.ShiftKey, Keys.Shift, Keys.Control,
                          Keys.ControlKey, Keys.Capital, Keys.Escape, Keys.Alt,
                          Keys.LMenu, Keys.LWin, Keys.RMenu, Keys.RWin,
                          Keys.LShiftKey, Keys.LControlKey, Keys.RShiftKey, Keys.RControlKey,
                          Keys.Scroll, Keys.Print, Keys.Snapshot
                      };
        // Container
        private IContainer components;
        private MenuStrip editorMenu;
        private StatusStrip editorStatus;
        private TextBox editorText;
        private ToolStripMenuItem fileToolStripMenuItem;
        private ToolStripMenuItem openToolStripMenuItem;
        private ToolStripMenuItem saveToolStripMenuItem;
        private ToolStripMenuItem closeToolStripMenuItem;
        private ToolStripMenuItem editToolStripMenuItem;
        private ToolStripMenuItem cutToolStripMenuItem;
        private ToolStripMenuItem copyToolStripMenuItem;
        private ToolStripMenuItem pasteToolStripMenuItem;
        private ToolStripMenuItem selectAllToolStripMenuItem;
        private ToolStripMenuItem undoToolStripMenuItem;
        private ToolStripMenuItem clearToolStripMenuItem;
        private ToolStripMenuItem optionsToolStripMenuItem;
        private ToolStripMenuItem wordWrapToolStripMenuItem;
        private ToolStripStatusLabel statusDirectory;
        private ToolStripStatusLabel statusFilename;
        private ToolStripStatusLabel statusModified;
        private ContextMenuStrip contextMenuStrip1;
        private ToolStripMenuItem cutToolStripMenuItem1;
        private ToolStripMenuItem copyToolStripMenuItem1;
        private ToolStripMenuItem pasteToolStripMenuItem1;
        private ToolStripMenuItem selectAllToolStripMenuItem1;
        private ToolStripMenuItem undoToolStripMenuItem1;
        private ToolStripMenuItem clearToolStripMenuItem1;
        private ToolStripSeparator toolStripSeparator1;
        private ToolStripMenuItem openToolStripMenuItem1;
        private ToolStripMenuItem saveToolStripMenuItem1;
        private ToolStripMenuItem closeToolStripMenuItem1;
        private ToolStripSeparator toolStripSeparator2;
        private ToolStripMenuItem toggleWordWrapToolStripMenuItem;

        public string TransientText
        {
            get
            {
                return transientText;
            }
        }

        /// <summary>
        /// Setting it first offers to save, or captures transient text, then empties the editor and
        /// clears the modified flag; filename and isTransient are left unchanged.
        /// </summary>
        public string WorkingDirectory
        {
            set
            {
                saveIfNeeded();
                editorText.Clear();
                contentsModified = false;
                directory = value;
                displayStatus();
            }
            get
            {
                return directory;
            }
        }

        // Constructor.
        public SimpleTextEditor() : base("Software\\RenroNor\\SimpleTextEditor")
        {
        }

        public SimpleTextEditor(AttributeManager attributes, string prefix) : base(attributes, prefix)
        {
        }

        public SimpleTextEditor(string filename, string prefix) : base(filename, prefix)
        {
        }

        protected override void preInitialise()
        {
            // Standard InitializeComponent call.
            InitializeComponent();

            // Adjust it.
            StartPosition = FormStartPosition.Manual;
            DefaultFormState = FormState.centeredFormState(640, 480);
        }

        protected override void postInitialise()
        {
            // Other state.
            contentsModified = false;
            isTransient = false;
            transientText = null;

            // Default filename info.
            filename = "";
            // The directory starts as the process's current directory, so the first Open or Save
            // browses there.
            directory = System.Environment.CurrentDirectory;

            // Dialog stuff.
            browser = new Browser();
        }

        /// <summary>
        /// Shows text without a backing file: directory and filename are blanked and the caret goes
        /// to the start with nothing selected. transientText is reset so a capture from an earlier
        /// session is not returned.
        /// </summary>
        public void loadTransientText(string text)
        {
            isTransient = true;
            transientText = null;

            directory = "";
            filename = "";
            contentsModified = false;

            editorText.Text = text;
            editorText.Select(0, 0);
            displayStatus();
        }

        /// <summary>
        /// loadFile sets isTransient to false, so transient mode is switched back on afterwards and
        /// edits are then captured rather than written. If loading fails, loadFile only reports it
        /// and this method still switches to transient mode.
        /// </summary>
        public void loadTransientFile(string fullname)
        {
            loadFile(fullname);
            isTransient = true;
            transientText = null;
            contentsModified = false;
            displayStatus();
        }

        /// <summary>
        /// directory and filename are set before reading, so after a read failure they already name
        /// the new path while the old text stays in the box. Any exception is shown to the user and
        /// not rethrown.
        /// </summary>
        public void loadFile(string fullname)
        {
            try
            {
                directory = Path.GetDirectoryName(fullname);
                filename = Path.GetFileName(fullname);

                string text;
                // FileMode.Open throws if the file does not exist; the catch below turns that into
                // a message.
                using (StreamReader reader = new StreamReader(new FileStream(fullname, FileMode.Open, FileAccess.Read)))
                {
                    text = reader.ReadToEnd();
                }

                isTransient = false;
                transientText = null;

                // contentsModified is reset here because assigning Text in code does not pass
                // through the KeyDown handler.
                editorText.Clear();
                contentsModified = false;
                editorText.Text = text;
                editorText.Select(0, 0);
                displayStatus();
            }
            catch (Exception x)
            {
                Output.infoMessage("Error occurred loading [" + fullname + "]\r\n" + x.Message);
            }
        }

        /// <summary>
        /// It asks only when contentsModified is true; answering No lets the caller go on and
        /// discard the edits. In transient mode it never prompts or writes.
        /// </summary>
        private void saveIfNeeded()
        {
            // Store state if so.
            if (isTransient)
            {
                transientText = editorText.Text;

                return;
            }

            // Perform a save first.
            if (contentsModified && Output.yesNoMessage("File modified, save first?"))
            {
                saveContents();
            }
        }

        private void openToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Possibly save what we've got stored.
            saveIfNeeded();

            // Set the start filename and default directory if some value available.
            browser.InitialFilename = "";
            // After a transient load the directory is empty, and the browser keeps whatever path
            // it had.
            if (!directory.Equals(""))
            {
                browser.Path = directory;
            }

            // Select the file and if not done leave.
            if (!browser.browse(this, "Open File"))
            {
                return;
            }

            // Extract the filename - this is a hack.
            string fullname;
            // browser.Filename may be null after a successful browse, so SelectedFilename is tried
            // next.
            if ((fullname = browser.Filename) == null)
            {
                fullname = browser.SelectedFilename;
            }

            // Check it is valid.
            if (fullname == null)
            {
                Output.infoMessage("Must select a file to open");

                return;
            }

            // Update file information.
            directory = Path.GetDirectoryName(fullname);
            filename = Path.GetFileName(fullname);

            // Load the existent file if any.
            loadFile(fullname);
        }

        /// <summary>
        /// The target is always chosen through the browser, seeded with the current filename.
        /// Cancelling changes nothing, and a blank name or a write error is reported with
        /// contentsModified left as it was.
        /// </summary>
        private void saveContents()
        {
            // Set the start filename and default directory if some value available.
            browser.InitialFilename = filename;
            if (!directory.Equals(""))
            {
                browser.Path = directory;
            }

            // Select the file and if not done leave.
            if (!browser.browse(this, "Save File"))
            {
                return;
            }

            // Dump the results out.
            try
            {
                // Extract the filename - this is a hack.
                string fullname;
                if ((fullname = browser.Filename).Equals(""))
                {
                    Output.infoMessage("Error: Must enter a valid filename to save");
                }
                else
                {
                    // Update file information.
                    directory = Path.GetDirectoryName(fullname);
                    filename = Path.GetFileName(fullname);

                    // Open it for writing; it is closed at the end of the block.
                    using (StreamWriter writer = new StreamWriter(new FileStream(fullname, FileMode.Create, FileAccess.Write)))
                    {
                        // Dump everything to the file.
                        writer.Write(editorText.Text);
                        writer.Flush();
                    }

                    // Whatever the state is, it has been saved.
                    contentsModified = false;
                    displayStatus();
                }
            }

            // Catch errors.
            catch (Exception x)
            {
                Output.infoMessage("Error occurred saving [" + filename + "]\r\n" + x.Message);
            }

            // Clear finish.
            if (isTransient)
            {
                // In transient mode the names are blanked again after the save attempt, so writing
                // a copy does not turn the editor into a file editor.
                directory = "";
                filename = "";
                contentsModified = false;
                displayStatus();
            }
        }

        /// <summary>
        /// For example, directory docs, an empty filename and unsaved edits give [Working
        /// Directory: docs], [File:NONE] and [State:MODIFIED].
        /// </summary>
        private void displayStatus()
        {
            // Update status with file and directory.
            if (!isTransient)
            {
                statusDirectory.Text = "[Working Directory: " + directory + "]";
                statusFilename.Text = "[File:" + (filename.Equals("") ? "NONE" : filename) + "]";
                statusModified.Text = "[State:" + (contentsModified ? "MODIFIED" : "STABLE") + "]";
            }
            else
            {
                statusDirectory.Text = "-";
                statusFilename.Text = "Transient Data";
                statusModified.Text = "-";
            }
        }

        /// <summary>
        /// Cut, paste, undo and clear mark the contents modified unconditionally, even when nothing
        /// was selected or pasted; copy and select all leave the flag alone.
        /// </summary>
        private void cutToolStripMenuItem_Click(object sender, EventArgs e)
        {
            editorText.Cut();
            contentsModified = true;
            displayStatus();
        }

        private void copyToolStripMenuItem_Click(object sender, EventArgs e)
        {
            editorText.Copy();
        }

        private void pasteToolStripMenuItem_Click(object sender, EventArgs e)
        {
            editorText.Paste();
            contentsModified = true;
            displayStatus();
        }

        private void selectAllToolStripMenuItem_Click(object sender, EventArgs e)
        {
            editorText.SelectAll();
        }

        /// <summary>
        /// Undo counts as a change even when it restores the saved text.
        /// </summary>
        private void undoToolStripMenuItem_Click(object sender, EventArgs e)
        {
            editorText.Undo();
            contentsModified = true;
            displayStatus();
        }

        private void clearToolStripMenuItem_Click(object sender, EventArgs e)
        {
            editorText.Clear();
            contentsModified = true;
            displayStatus();
        }

        /// <summary>
        /// With no changes the user must confirm; saveContents then opens the browser as usual.
        /// </summary>
        private void saveToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Update.
            if (!contentsModified && !Output.yesNoMessage("File not modified, still save?"))
            {
                return;
            }

            // Save.
            saveContents();
        }

        private void closeToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Store the window state.
            persistWindowState();

            // Possibly save contents; answered once, so closing does not ask again.
            saveIfNeeded();
            contentsModified = false;
            DialogResult = DialogResult.OK; // ends ShowDialog; closing runs saveIfNeeded again, so the text stays
            // The filename is blanked after closing so a later Save offers no name; the directory
            // is kept.
            filename = "";

            // And no subsequent screen updates please.
            Hide();
        }

        private void wordWrapToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Both the menu bar entry and the context menu entry route here, but only the menu bar
            // item's check mark is kept in step.
            editorText.WordWrap = !editorText.WordWrap;
            wordWrapToolStripMenuItem.Checked = editorText.WordWrap;
        }

        /// <summary>
        /// The flag is only ever set here, never cleared, so once it is set the method returns
        /// before the key lookup. Any key outside neutralKeySet, such as a letter, Back or Delete,
        /// counts as a change.
        /// </summary>
        private void editorText_KeyDown(object sender, KeyEventArgs e)
        {
            // Avoid computation when not necessary.
            if (contentsModified)
            {
                return;
            }

            // Look at the key.  Ignore neutral keys.
            if (neutralKeySet.Contains(e.KeyCode))
            {
                return;
            }

            // Contents modified.
            contentsModified = true;
            displayStatus();
        }

        /// <summary>
        /// This also covers closing from the window frame, where no prompt has happened yet.
        /// </summary>
        private void SimpleTextEditor_FormClosing(object sender, FormClosingEventArgs e)
        {
            saveIfNeeded();
        }

        /// <summary>
        /// Only components, which holds the context menu, is disposed here; base.Dispose handles
        /// the form's controls.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the menus, status bar and text box. Menu bar and context menu items share the
        /// same click handlers, so each action behaves alike from either, while shortcut keys are
        /// set only on the menu bar items. The text box's KeyDown and the form's FormClosing are
        /// wired here too.
        /// </summary>
        private void InitializeComponent()
        {
            components = new Container();
            var resources = new ComponentResourceManager(typeof(SimpleTextEditor));
            this.editorMenu = new MenuStrip();
            this.fileToolStripMenuItem = new ToolStripMenuItem();
            this.openToolStripMenuItem = new ToolStripMenuItem();
            this.saveToolStripMenuItem = new ToolStripMenuItem();
            this.closeToolStripMenuItem = new ToolStripMenuItem();
            this.editToolStripMenuItem = new ToolStripMenuItem();
            this.cutToolStripMenuItem = new ToolStripMenuItem();
            this.copyToolStripMenuItem = new ToolStripMenuItem();
            this.pasteToolStripMenuItem = new ToolStripMenuItem();
            this.selectAllToolStripMenuItem = new ToolStripMenuItem();
            this.undoToolStripMenuItem = new ToolStripMenuItem();
            this.clearToolStripMenuItem = new ToolStripMenuItem();
            this.optionsToolStripMenuItem = new ToolStripMenuItem();
            this.wordWrapToolStripMenuItem = new ToolStripMenuItem();
            this.editorStatus = new StatusStrip();
            this.statusDirectory = new ToolStripStatusLabel();
            this.statusFilename = new ToolStripStatusLabel();
            this.statusModified = new ToolStripStatusLabel();
            this.editorText = new TextBox();
            this.contextMenuStrip1 = new ContextMenuStrip(this.components);
            this.cutToolStripMenuItem1 = new ToolStripMenuItem();
            this.copyToolStripMenuItem1 = new ToolStripMenuItem();
            this.pasteToolStripMenuItem1 = new ToolStripMenuItem();
            this.selectAllToolStripMenuItem1 = new ToolStripMenuItem();
            this.undoToolStripMenuItem1 = new ToolStripMenuItem();
            this.clearToolStripMenuItem1 = new ToolStripMenuItem();
            this.toolStripSeparator1 = new ToolStripSeparator();
            this.openToolStripMenuItem1 = new ToolStripMenuItem();
            this.saveToolStripMenuItem1 = new ToolStripMenuItem();
            this.closeToolStripMenuItem1 = new ToolStripMenuItem();
            this.toolStripSeparator2 = new ToolStripSeparator();
            this.toggleWordWrapToolStripMenuItem = new ToolStripMenuItem();
            this.editorMenu.SuspendLayout();
            this.editorStatus.SuspendLayout();
            this.contextMenuStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // editorMenu
            // 
            this.editorMenu.Items.AddRange(new ToolStripItem[] {
            this.fileToolStripMenuItem,
            this.editToolStripMenuItem,
            this.optionsToolStripMenuItem});
            this.editorMenu.Location = new System.Drawing.Point(0, 0);
            this.editorMenu.Name = "editorMenu";
            this.editorMenu.Size = new Size(619, 24);
            this.editorMenu.TabIndex = 0;
            this.editorMenu.Text = "menuStrip1";
            // 
            // fileToolStripMenuItem
            // 
            this.fileToolStripMenuItem.DropDownItems.AddRange(new ToolStripItem[] {
            this.openToolStripMenuItem,
            this.saveToolStripMenuItem,
            this.closeToolStripMenuItem});
            this.fileToolStripMenuItem.Name = "fileToolStripMenuItem";
            this.fileToolStripMenuItem.Size = new Size(37, 20);
            this.fileToolStripMenuItem.Text = "File";
            // 
            // openToolStripMenuItem
            // 
            this.openToolStripMenuItem.Name = "openToolStripMenuItem";
            this.openToolStripMenuItem.ShortcutKeys = ((Keys)((Keys.Control | Keys.O)));
            this.openToolStripMenuItem.Size = new Size(148, 22);
            this.openToolStripMenuItem.Text = "Open";
            this.openToolStripMenuItem.Click += new EventHandler(openToolStripMenuItem_Click);
            // 
            // saveToolStripMenuItem
            // 
            this.saveToolStripMenuItem.Name = "saveToolStripMenuItem";
            this.saveToolStripMenuItem.ShortcutKeys = ((Keys)((Keys.Control | Keys.S)));
            this.saveToolStripMenuItem.Size = new Size(148, 22);
            this.saveToolStripMenuItem.Text = "Save";
            this.saveToolStripMenuItem.Click += new EventHandler(saveToolStripMenuItem_Click);
            // 
            // closeToolStripMenuItem
            // 
            this.closeToolStripMenuItem.Name = "closeToolStripMenuItem";
            this.closeToolStripMenuItem.ShortcutKeys = ((Keys)((Keys.Control | Keys.W)));
            this.closeToolStripMenuItem.Size = new Size(148, 22);
            this.closeToolStripMenuItem.Text = "Close";
            this.closeToolStripMenuItem.Click += new EventHandler(closeToolStripMenuItem_Click);
            // 
            // editToolStripMenuItem
            // 
            this.editToolStripMenuItem.DropDownItems.AddRange(new ToolStripItem[] {
            this.cutToolStripMenuItem,
            this.copyToolStripMenuItem,
            this.pasteToolStripMenuItem,
            this.selectAllToolStripMenuItem,
            this.undoToolStripMenuItem,
            this.clearToolStripMenuItem});
            this.editToolStripMenuItem.Name = "editToolStripMenuItem";
            this.editToolStripMenuItem.Size = new Size(39, 20);
            this.editToolStripMenuItem.Text = "Edit";
            // 
            // cutToolStripMenuItem
            // 
            this.cutToolStripMenuItem.Name = "cutToolStripMenuItem";
            this.cutToolStripMenuItem.ShortcutKeys = ((Keys)((Keys.Control | Keys.X)));
            this.cutToolStripMenuItem.Size = new Size(164, 22);
            this.cutToolStripMenuItem.Text = "Cut";
            this.cutToolStripMenuItem.Click += new EventHandler(cutToolStripMenuItem_Click);
            // 
            // copyToolStripMenuItem
            // 
            this.copyToolStripMenuItem.Name = "copyToolStripMenuItem";
            this.copyToolStripMenuItem.ShortcutKeys = ((Keys)((Keys.Control | Keys.C)));
            this.copyToolStripMenuItem.Size = new Size(164, 22);
            this.copyToolStripMenuItem.Text = "Copy";
            this.copyToolStripMenuItem.Click += new EventHandler(copyToolStripMenuItem_Click);
            // 
            // pasteToolStripMenuItem
            // 
            this.pasteToolStripMenuItem.Name = "pasteToolStripMenuItem";
            this.pasteToolStripMenuItem.ShortcutKeys = ((Keys)((Keys.Control | Keys.V)));
            this.pasteToolStripMenuItem.Size = new Size(164, 22);
            this.pasteToolStripMenuItem.Text = "Paste";
            this.pasteToolStripMenuItem.Click += new EventHandler(pasteToolStripMenuItem_Click);
            // 
            // selectAllToolStripMenuItem
            // 
            this.selectAllToolStripMenuItem.Name = "selectAllToolStripMenuItem";
            this.selectAllToolStripMenuItem.ShortcutKeys = ((Keys)((Keys.Control | Keys.A)));
            this.selectAllToolStripMenuItem.Size = new Size(164, 22);
            this.selectAllToolStripMenuItem.Text = "Select All";
            this.selectAllToolStripMenuItem.Click += new EventHandler(selectAllToolStripMenuItem_Click);
            // 
            // undoToolStripMenuItem
            // 
            this.undoToolStripMenuItem.Name = "undoToolStripMenuItem";
            this.undoToolStripMenuItem.ShortcutKeys = ((Keys)((Keys.Control | Keys.Z)));
            this.undoToolStripMenuItem.Size = new Size(164, 22);
            this.undoToolStripMenuItem.Text = "Undo";
            this.undoToolStripMenuItem.Click += new EventHandler(undoToolStripMenuItem_Click);
            // 
            // clearToolStripMenuItem
            // 
            this.clearToolStripMenuItem.Name = "clearToolStripMenuItem";
            this.clearToolStripMenuItem.ShortcutKeys = ((Keys)((Keys.Control | Keys.Delete)));
            this.clearToolStripMenuItem.Size = new Size(164, 22);
            this.clearToolStripMenuItem.Text = "Clear";
            this.clearToolStripMenuItem.Click += new EventHandler(clearToolStripMenuItem_Click);
            // 
            // optionsToolStripMenuItem
            // 
            this.optionsToolStripMenuItem.DropDownItems.AddRange(new ToolStripItem[] {
            this.wordWrapToolStripMenuItem});
            this.optionsToolStripMenuItem.Name = "optionsToolStripMenuItem";
            this.optionsToolStripMenuItem.Size = new Size(61, 20);
            this.optionsToolStripMenuItem.Text = "Options";
            // 
            // wordWrapToolStripMenuItem
            // 
            this.wordWrapToolStripMenuItem.Name = "wordWrapToolStripMenuItem";
            this.wordWrapToolStripMenuItem.ShortcutKeys = ((Keys)((Keys.Control | Keys.Insert)));
            this.wordWrapToolStripMenuItem.Size = new Size(183, 22);
            this.wordWrapToolStripMenuItem.Text = "Word Wrap";
            this.wordWrapToolStripMenuItem.Click += new EventHandler(wordWrapToolStripMenuItem_Click);
            // 
            // editorStatus
            // 
            this.editorStatus.Items.AddRange(new ToolStripItem[] {
            this.statusDirectory,
            this.statusFilename,
            this.statusModified});
            this.editorStatus.Location = new System.Drawing.Point(0, 370);
            this.editorStatus.Name = "editorStatus";
            this.editorStatus.Size = new Size(619, 22);
            this.editorStatus.TabIndex = 1;
            this.editorStatus.Text = "statusStrip1";
            // 
            // statusDirectory
            // 
            this.statusDirectory.BackColor = Color.Transparent;
            this.statusDirectory.BorderStyle = Border3DStyle.RaisedInner;
            this.statusDirectory.DisplayStyle = ToolStripItemDisplayStyle.Text;
            this.statusDirectory.ImageScaling = ToolStripItemImageScaling.None;
            this.statusDirectory.ImageTransparentColor = SystemColors.Control;
            this.statusDirectory.Name = "statusDirectory";
            this.statusDirectory.Overflow = ToolStripItemOverflow.Never;
            this.statusDirectory.Size = new Size(12, 17);
            this.statusDirectory.Text = "-";
            this.statusDirectory.TextAlign = ContentAlignment.MiddleLeft;
            // 
            // statusFilename
            // 
            this.statusFilename.BackColor = Color.Transparent;
            this.statusFilename.BorderStyle = Border3DStyle.RaisedInner;
            this.statusFilename.DisplayStyle = ToolStripItemDisplayStyle.Text;
            this.statusFilename.ImageScaling = ToolStripItemImageScaling.None;
            this.statusFilename.ImageTransparentColor = SystemColors.Control;
            this.statusFilename.Name = "statusFilename";
            this.statusFilename.Overflow = ToolStripItemOverflow.Never;
            this.statusFilename.Size = new Size(12, 17);
            this.statusFilename.Text = "-";
            this.statusFilename.TextAlign = ContentAlignment.MiddleLeft;
            // 
            // statusModified
            // 
            this.statusModified.BackColor = Color.Transparent;
            this.statusModified.BorderStyle = Border3DStyle.RaisedInner;
            this.statusModified.DisplayStyle = ToolStripItemDisplayStyle.Text;
            this.statusModified.ImageScaling = ToolStripItemImageScaling.None;
            this.statusModified.ImageTransparentColor = SystemColors.Control;
            this.statusModified.Name = "statusModified";
            this.statusModified.Overflow = ToolStripItemOverflow.Never;
            this.statusModified.Size = new Size(12, 17);
            this.statusModified.Text = "-";
            this.statusModified.TextAlign = ContentAlignment.MiddleLeft;
            // 
            // editorText
            // 
            this.editorText.AcceptsReturn = true;
            this.editorText.AcceptsTab = true;
            this.editorText.BorderStyle = BorderStyle.None;
            this.editorText.ContextMenuStrip = this.contextMenuStrip1;
            this.editorText.Dock = DockStyle.Fill;
            this.editorText.Location = new System.Drawing.Point(0, 24);
            this.editorText.Multiline = true;
            this.editorText.Name = "editorText";
            this.editorText.ScrollBars = ScrollBars.Both;
            this.editorText.Size = new Size(619, 346);
            this.editorText.TabIndex = 2;
            this.editorText.WordWrap = false;
            this.editorText.KeyDown += new KeyEventHandler(editorText_KeyDown);
            // 
            // contextMenuStrip1
            // 
            this.contextMenuStrip1.Items.AddRange(new ToolStripItem[] {
            this.cutToolStripMenuItem1,
            this.copyToolStripMenuItem1,
            this.pasteToolStripMenuItem1,
            this.selectAllToolStripMenuItem1,
            this.undoToolStripMenuItem1,
            this.clearToolStripMenuItem1,
            this.toolStripSeparator1,
            this.openToolStripMenuItem1,
            this.saveToolStripMenuItem1,
            this.closeToolStripMenuItem1,
            this.toolStripSeparator2,
            this.toggleWordWrapToolStripMenuItem});
            this.contextMenuStrip1.Name = "contextMenuStrip1";
            this.contextMenuStrip1.Size = new Size(175, 236);
            // 
            // cutToolStripMenuItem1
            // 
            this.cutToolStripMenuItem1.Name = "cutToolStripMenuItem1";
            this.cutToolStripMenuItem1.Size = new Size(174, 22);
            this.cutToolStripMenuItem1.Text = "Cut";
            this.cutToolStripMenuItem1.Click += new EventHandler(cutToolStripMenuItem_Click);
            // 
            // copyToolStripMenuItem1
            // 
            this.copyToolStripMenuItem1.Name = "copyToolStripMenuItem1";
            this.copyToolStripMenuItem1.Size = new Size(174, 22);
            this.copyToolStripMenuItem1.Text = "Copy";
            this.copyToolStripMenuItem1.Click += new EventHandler(copyToolStripMenuItem_Click);
            // 
            // pasteToolStripMenuItem1
            // 
            this.pasteToolStripMenuItem1.Name = "pasteToolStripMenuItem1";
            this.pasteToolStripMenuItem1.Size = new Size(174, 22);
            this.pasteToolStripMenuItem1.Text = "Paste";
            this.pasteToolStripMenuItem1.Click += new EventHandler(pasteToolStripMenuItem_Click);
            // 
            // selectAllToolStripMenuItem1
            // 
            this.selectAllToolStripMenuItem1.Name = "selectAllToolStripMenuItem1";
            this.selectAllToolStripMenuItem1.Size = new Size(174, 22);
            this.selectAllToolStripMenuItem1.Text = "Select All";
            this.selectAllToolStripMenuItem1.Click += new EventHandler(selectAllToolStripMenuItem_Click);
            // 
            // undoToolStripMenuItem1
            // 
            this.undoToolStripMenuItem1.Name = "undoToolStripMenuItem1";
            this.undoToolStripMenuItem1.Size = new Size(174, 22);
            this.undoToolStripMenuItem1.Text = "Undo";
            this.undoToolStripMenuItem1.Click += new EventHandler(undoToolStripMenuItem_Click);
            // 
            // clearToolStripMenuItem1
            // 
            this.clearToolStripMenuItem1.Name = "clearToolStripMenuItem1";
            this.clearToolStripMenuItem1.Size = new Size(174, 22);
            this.clearToolStripMenuItem1.Text = "Clear";
            this.clearToolStripMenuItem1.Click += new EventHandler(clearToolStripMenuItem_Click);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new Size(171, 6);
            // 
            // openToolStripMenuItem1
            // 
            this.openToolStripMenuItem1.Name = "openToolStripMenuItem1";
            this.openToolStripMenuItem1.Size = new Size(174, 22);
            this.openToolStripMenuItem1.Text = "Open";
            this.openToolStripMenuItem1.Click += new EventHandler(openToolStripMenuItem_Click);
            // 
            // saveToolStripMenuItem1
            // 
            this.saveToolStripMenuItem1.Name = "saveToolStripMenuItem1";
            this.saveToolStripMenuItem1.Size = new Size(174, 22);
            this.saveToolStripMenuItem1.Text = "Save";
            this.saveToolStripMenuItem1.Click += new EventHandler(saveToolStripMenuItem_Click);
            // 
            // closeToolStripMenuItem1
            // 
            this.closeToolStripMenuItem1.Name = "closeToolStripMenuItem1";
            this.closeToolStripMenuItem1.Size = new Size(174, 22);
            this.closeToolStripMenuItem1.Text = "Close";
            this.closeToolStripMenuItem1.Click += new EventHandler(closeToolStripMenuItem_Click);
            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            this.toolStripSeparator2.Size = new Size(171, 6);
            // 
            // toggleWordWrapToolStripMenuItem
            // 
            this.toggleWordWrapToolStripMenuItem.Name = "toggleWordWrapToolStripMenuItem";
            this.toggleWordWrapToolStripMenuItem.Size = new Size(174, 22);
            this.toggleWordWrapToolStripMenuItem.Text = "Toggle Word Wrap";
            this.toggleWordWrapToolStripMenuItem.Click += new EventHandler(wordWrapToolStripMenuItem_Click);
            // 
            // SimpleTextEditor
            // 
            this.AutoScaleMode = AutoScaleMode.None;
            this.ClientSize = new Size(619, 392);
            this.Controls.Add(this.editorText);
            this.Controls.Add(this.editorStatus);
            this.Controls.Add(this.editorMenu);
            this.Icon = ((Icon)resources.GetObject("$this.Icon"));
            this.MainMenuStrip = this.editorMenu;
            this.Name = "SimpleTextEditor";
            this.StartPosition = FormStartPosition.Manual;
            this.Text = "Simple Text Editor";
            this.FormClosing += new FormClosingEventHandler(this.SimpleTextEditor_FormClosing);
            this.editorMenu.ResumeLayout(false);
            this.editorMenu.PerformLayout();
            this.editorStatus.ResumeLayout(false);
            this.editorStatus.PerformLayout();
            this.contextMenuStrip1.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}

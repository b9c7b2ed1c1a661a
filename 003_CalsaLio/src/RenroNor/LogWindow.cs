using System;
using System.Drawing;
using System.Windows.Forms;

namespace RenroNor {
    /**
     * A window that shows log text: errors in red, debug text in blue.
     * The print methods may be called from any thread.  Closing the window
     * hides it, so that it can be shown again.
     */
    public class LogWindow : PersistableForm, OutputInterface {
        private RichTextBox logText;

        public LogWindow(AttributeManager attributes, string prefix) : base(attributes, prefix) {
            // The handle belongs to this thread, so that prints from other threads are passed to it.
            CreateHandle();
        }

        protected override void preInitialise() {
            logText = new RichTextBox();
            logText.Dock = DockStyle.Fill;
            logText.ReadOnly = true;
            logText.BackColor = Color.White;
            Controls.Add(logText);
            Text = "Log Window";
            StartPosition = FormStartPosition.Manual;
            DefaultFormState = FormState.centeredFormState(640, 400);
        }

        public void printText(string str) {
            append(str, Color.Black);
        }

        public void printError(string str) {
            append(str, Color.Red);
        }

        public void printDebug(string str) {
            append(str, Color.Blue);
        }

        protected override void OnFormClosing(FormClosingEventArgs e) {
            if (e.CloseReason == CloseReason.UserClosing) {
                // Only a close by the user is turned into a hide. Closes from code or at shutdown
                // go ahead.
                e.Cancel = true;
                Hide();
            }
            base.OnFormClosing(e);
        }

        private void append(string str, Color color) {
            if (InvokeRequired) {
                // Invoke waits until the text is appended, so messages from different threads keep
                // the order of their calls.
                Invoke(new Action<string, Color>(append), str, color);
                return;
            }
            // An empty selection at the end makes SelectionColor apply only to the text appended
            // next.
            logText.SelectionStart = logText.TextLength;
            logText.SelectionLength = 0;
            logText.SelectionColor = color;
            logText.AppendText(str);
        }
    }
}

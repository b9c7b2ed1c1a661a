using System;
using System.Windows.Forms;

namespace RenroNor {
    /**
     * Logging and message boxes.  Text goes to the OutputInterface set with
     * directToInterface while that is visible, otherwise to the console when
     * console output is on (the default).  A line end is added to each message.
     * Nothing here throws on behalf of the caller: error and warning return.
     */
    public static class Output {
        /** Debug level at which DataQueue dumps its table. */
        public const int OUTPUT_CONSOLE = 1;

        /// <summary>
        /// Volatile so that a target or switch set on one thread is seen by writers on other
        /// threads.
        /// </summary>
        private static volatile OutputInterface target = null;
        private static volatile bool toConsole = true;

        /** debug(msg, level) prints only when DebugLevel >= level. */
        public static int DebugLevel { get; set; }

        public static void directToConsole(bool on) {
            toConsole = on;
        }

        public static void directToInterface(OutputInterface output) {
            target = output;
        }

        public static void debug(string msg, int level) {
            if (DebugLevel >= level) {
                write(msg, 'D');
            }
        }

        public static void log(string msg) {
            write(msg, 'T');
        }

        public static void println(string msg) {
            write(msg, 'T');
        }

        public static void warning(string msg) {
            write("Warning: " + msg, 'E');
        }

        public static void error(string msg) {
            write("Error: " + msg, 'E');
        }

        public static void infoMessage(string msg) {
            show(msg, "Information", MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        public static void errorMessage(string msg) {
            show(msg, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        public static void warningMessage(string msg) {
            show(msg, "Warning", MessageBoxButtons.OK, MessageBoxIcon.Warning);
        }

        /** @return true when the user answers Yes. */
        public static bool yesNoMessage(string msg) {
            return show(msg, "Question", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes;
        }

        /** kind: 'T' text, 'E' error, 'D' debug. */
        private static void write(string msg, char kind) {
            // Read once, so that a concurrent directToInterface cannot change the target between
            // the Visible test and the print.
            OutputInterface t = target;
            // A hidden target gets nothing. The message goes to the console instead, or nowhere
            // when console output is off.
            if (t != null && t.Visible) {
                if (kind == 'E') {
                    t.printError(msg + "\r\n");
                } else if (kind == 'D') {
                    t.printDebug(msg + "\r\n");
                } else {
                    t.printText(msg + "\r\n");
                }
            } else if (toConsole) {
                (kind == 'E' ? Console.Error : Console.Out).WriteLine(msg);
            }
        }

        /**
         * Shows a modal message box; when the target is a window on another
         * thread, the box is shown on that window's thread.
         */
        private static DialogResult show(string msg, string title, MessageBoxButtons buttons, MessageBoxIcon icon) {
            Control owner = target as Control;
            if (owner != null && owner.InvokeRequired) {
                // Invoke blocks until the user answers, so the result can be returned. A target
                // that is not a Control shows the box on the calling thread.
                return (DialogResult)owner.Invoke(new Func<DialogResult>(() => MessageBox.Show(msg, title, buttons, icon)));
            }
            return MessageBox.Show(msg, title, buttons, icon);
        }
    }
}

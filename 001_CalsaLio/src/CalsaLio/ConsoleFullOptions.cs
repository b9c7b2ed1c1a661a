/*
 * Builds the Appearance dialog as a two-column table whose rows pair a button or label with its
 * control, and keeps the chosen fonts, colours, sizes and macro texts in fields. setup(...) loads
 * current values into those fields, the button handlers overwrite them in place when a picker
 * returns OK, and the read-only properties hand them back. A subclass passes full = false to get
 * the same layout without the error, diagnostic and macro rows. The properties report edits made
 * before Cancel too, so callers must discard them on Cancel.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace CalsaLio
{
    /// <summary>
    /// The Full console's Appearance dialog: the fonts and colours of normal, error and diagnostic
    /// text, the background colour, the history and buffer sizes and the F5-F8 macros.
    /// Call setup(...), then ShowDialog(); read the properties back unless it returns Cancel.
    /// </summary>
    public class ConsoleFullOptions : Form
    {
        /// <summary>
        /// setup replaces both arrays; the click handlers index them at click time, so they always
        /// see the arrays setup stored.
        /// </summary>
        private Font[] fonts = new Font[3];        // normal, error, diagnostic
        private Color[] colors = new Color[4];     // normal, error, diagnostic, background
        private NumericUpDown history = new NumericUpDown(), buffer = new NumericUpDown();
        private TextBox[] macros = new TextBox[4];
        private TableLayoutPanel table = new TableLayoutPanel();

        public ConsoleFullOptions() : this(true)
        {
        }

        /** full false leaves out the error and diagnostic rows and the macros (the Lite console's dialog). */
        protected ConsoleFullOptions(bool full)
        {
            // addRow adds its left control and then its right one, so with two columns each call
            // fills exactly one row.
            table.ColumnCount = 2;
            string[] names = { "Normal", "Error", "Diagnostic", "Background" };
            for (int i = 0; i < 4; i++)
            {
                // A for loop shares one i across iterations, so without this copy every handler
                // would see i = 4 and index past the arrays.
                int n = i;
                if (!full && (n == 1 || n == 2)) continue;
                Button font = button(names[n] + " font...", DialogResult.None);
                // The picker opens at the current font, and only OK changes the stored one; a
                // cancelled picker leaves it as it was.
                font.Click += delegate { FontDialog d = new FontDialog(); d.Font = fonts[n]; if (d.ShowDialog(this) == DialogResult.OK) fonts[n] = d.Font; };
                Button colour = button(names[n] + " colour...", DialogResult.None);
                colour.Click += delegate { ColorDialog d = new ColorDialog(); d.Color = colors[n]; if (d.ShowDialog(this) == DialogResult.OK) colors[n] = d.Color; };
                // The background (n = 3) has no font, so an empty label fills its left cell and
                // keeps the colour button in the right column.
                addRow(n < 3 ? (Control)font : label(""), colour);
            }
            history.Minimum = 1;
            // The maximum matches int's range so the (int) casts in HistorySize and BufferSize
            // cannot overflow; buffer keeps NumericUpDown's default minimum of 0.
            history.Maximum = buffer.Maximum = int.MaxValue;
            addRow(label("History size (lines)"), history);
            addRow(label("Buffer size (lines, 0 = no limit)"), buffer);
            for (int i = 0; i < 4; i++)
            {
                // All four boxes are made even when they are not shown, so setup and the macro
                // properties never meet a null entry.
                macros[i] = new TextBox();
                macros[i].Width = 300;
                if (full) addRow(label("F" + (i + 5) + " macro"), macros[i]);
            }
            // A button's DialogResult closes the modal dialog with that result; the picker buttons
            // use None so they leave it open.
            Button ok = button("OK", DialogResult.OK), cancel = button("Cancel", DialogResult.Cancel);
            addRow(ok, cancel);
            table.AutoSize = true;
            table.Padding = new Padding(8);
            Controls.Add(table);
            AcceptButton = ok;
            CancelButton = cancel;
            AutoSize = true;
            AutoSizeMode = AutoSizeMode.GrowAndShrink;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            Text = "Appearance Preferences";
        }

        public void setup(Font normalFont, Font errorFont, Font debugFont, Color normalColor, Color errorColor, Color debugColor,
            Color backgroundColor, int historySize, int bufferSize, string f5, string f6, string f7, string f8)
        {
            fonts = new Font[] { normalFont, errorFont, debugFont };
            colors = new Color[] { normalColor, errorColor, debugColor, backgroundColor };
            // NumericUpDown rejects a value outside Minimum..Maximum with an exception, so
            // historySize must be at least 1 and bufferSize at least 0.
            history.Value = historySize;
            buffer.Value = bufferSize;
            macros[0].Text = f5;
            macros[1].Text = f6;
            macros[2].Text = f7;
            macros[3].Text = f8;
        }

        public Font NormalFont { get { return fonts[0]; } }
        public Font ErrorFont { get { return fonts[1]; } }
        public Font DiagnosticFont { get { return fonts[2]; } }
        public Color NormalColor { get { return colors[0]; } }
        public Color ErrorColor { get { return colors[1]; } }
        public Color DiagnosticColor { get { return colors[2]; } }
        public Color BackgroundColor { get { return colors[3]; } }
        public int HistorySize { get { return (int)history.Value; } }
        public int BufferSize { get { return (int)buffer.Value; } }
        public string F5MacroText { get { return macros[0].Text; } }
        public string F6MacroText { get { return macros[1].Text; } }
        public string F7MacroText { get { return macros[2].Text; } }
        public string F8MacroText { get { return macros[3].Text; } }

        private static Label label(string text)
        {
            Label l = new Label();
            l.Text = text;
            l.AutoSize = true;
            l.Anchor = AnchorStyles.Left;
            return l;
        }

        private static Button button(string text, DialogResult result)
        {
            Button b = new Button();
            b.Text = text;
            b.AutoSize = true;
            b.DialogResult = result;
            return b;
        }

        private void addRow(Control left, Control right)
        {
            table.Controls.Add(left);
            table.Controls.Add(right);
        }
    }
}

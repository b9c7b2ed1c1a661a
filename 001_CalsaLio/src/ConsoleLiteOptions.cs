using System;
using System.Drawing;
using System.Windows.Forms;

namespace CalsaLio
{
    /// <summary>
    /// The Lite console's Appearance dialog: the text font and colour, the background colour and
    /// the history and buffer sizes. Call setup(...), then ShowDialog(); read the properties back
    /// unless it returns Cancel.
    /// </summary>
    public class ConsoleLiteOptions : Form
    {
        private Font normalFont;
        private Color normalColor, backgroundColor;
        private NumericUpDown history = new NumericUpDown(), buffer = new NumericUpDown();
        private TableLayoutPanel table = new TableLayoutPanel();

        public ConsoleLiteOptions()
        {
            table.ColumnCount = 2;
            Button font = button("Text font...", DialogResult.None), colour = button("Text colour...", DialogResult.None);
            font.Click += delegate { FontDialog d = new FontDialog(); d.Font = normalFont; if (d.ShowDialog(this) == DialogResult.OK) normalFont = d.Font; };
            colour.Click += delegate { normalColor = chooseColor(normalColor); };
            addRow(font, colour);
            Button background = button("Background colour...", DialogResult.None);
            background.Click += delegate { backgroundColor = chooseColor(backgroundColor); };
            addRow(new Label(), background);
            history.Minimum = 1;
            history.Maximum = buffer.Maximum = int.MaxValue;
            addRow(label("History size (lines)"), history);
            addRow(label("Buffer size (lines, 0 = no limit)"), buffer);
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

        public void setup(Font normalFont, Color normalColor, Color backgroundColor, int historySize, int bufferSize)
        {
            this.normalFont = normalFont;
            this.normalColor = normalColor;
            this.backgroundColor = backgroundColor;
            history.Value = Math.Max(1, historySize);
            buffer.Value = Math.Max(0, bufferSize);
        }

        public Font NormalFont { get { return normalFont; } }
        public Color NormalColor { get { return normalColor; } }
        public Color BackgroundColor { get { return backgroundColor; } }
        public int HistorySize { get { return (int)history.Value; } }
        public int BufferSize { get { return (int)buffer.Value; } }

        private Color chooseColor(Color current)
        {
            ColorDialog d = new ColorDialog();
            d.Color = current;
            return d.ShowDialog(this) == DialogResult.OK ? d.Color : current;
        }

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

using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace CalsaLio
{
    /// <summary>
    /// Appearance Preferences dialog of the Full console: fonts and colours of
    /// normal, error and diagnostic text, the background colour, history and
    /// buffer sizes and the F5-F8 macro texts. Call setup(...) then ShowDialog();
    /// read the properties back when the result is not Cancel.
    /// </summary>
    public class ConsoleFullOptions : Form
    {
        private IContainer components = null;
        private GroupBox textGroup;
        private Label normalLabel;
        private Label errorLabel;
        private Label diagnosticLabel;
        private Label backgroundLabel;
        private Label normalSample;
        private Label errorSample;
        private Label diagnosticSample;
        private Button normalFontButton;
        private Button errorFontButton;
        private Button diagnosticFontButton;
        private Button normalColorButton;
        private Button errorColorButton;
        private Button diagnosticColorButton;
        private Button backgroundColorButton;
        private GroupBox sizeGroup;
        private Label historyLabel;
        private NumericUpDown historyNumber;
        private Label bufferLabel;
        private NumericUpDown bufferNumber;
        private GroupBox macroGroup;
        private Label f5Label;
        private Label f6Label;
        private Label f7Label;
        private Label f8Label;
        private TextBox f5Text;
        private TextBox f6Text;
        private TextBox f7Text;
        private TextBox f8Text;
        private Label macroNote;
        private Button okButton;
        private Button cancelButton;
        private FontDialog fontDialog;
        private ColorDialog colorDialog;

        private Font normalFont, errorFont, diagnosticFont;
        private Color normalColor, errorColor, diagnosticColor, backgroundColor;

        public ConsoleFullOptions()
        {
            InitializeComponent();
        }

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
            this.textGroup = new GroupBox();
            this.normalLabel = new Label();
            this.errorLabel = new Label();
            this.diagnosticLabel = new Label();
            this.backgroundLabel = new Label();
            this.normalSample = new Label();
            this.errorSample = new Label();
            this.diagnosticSample = new Label();
            this.normalFontButton = new Button();
            this.errorFontButton = new Button();
            this.diagnosticFontButton = new Button();
            this.normalColorButton = new Button();
            this.errorColorButton = new Button();
            this.diagnosticColorButton = new Button();
            this.backgroundColorButton = new Button();
            this.sizeGroup = new GroupBox();
            this.historyLabel = new Label();
            this.historyNumber = new NumericUpDown();
            this.bufferLabel = new Label();
            this.bufferNumber = new NumericUpDown();
            this.macroGroup = new GroupBox();
            this.f5Label = new Label();
            this.f6Label = new Label();
            this.f7Label = new Label();
            this.f8Label = new Label();
            this.f5Text = new TextBox();
            this.f6Text = new TextBox();
            this.f7Text = new TextBox();
            this.f8Text = new TextBox();
            this.macroNote = new Label();
            this.okButton = new Button();
            this.cancelButton = new Button();
            this.fontDialog = new FontDialog();
            this.colorDialog = new ColorDialog();
            this.textGroup.SuspendLayout();
            this.sizeGroup.SuspendLayout();
            ((ISupportInitialize)(this.historyNumber)).BeginInit();
            ((ISupportInitialize)(this.bufferNumber)).BeginInit();
            this.macroGroup.SuspendLayout();
            this.SuspendLayout();
            // 
            // textGroup
            // 
            this.textGroup.Controls.Add(this.normalLabel);
            this.textGroup.Controls.Add(this.normalSample);
            this.textGroup.Controls.Add(this.normalFontButton);
            this.textGroup.Controls.Add(this.normalColorButton);
            this.textGroup.Controls.Add(this.errorLabel);
            this.textGroup.Controls.Add(this.errorSample);
            this.textGroup.Controls.Add(this.errorFontButton);
            this.textGroup.Controls.Add(this.errorColorButton);
            this.textGroup.Controls.Add(this.diagnosticLabel);
            this.textGroup.Controls.Add(this.diagnosticSample);
            this.textGroup.Controls.Add(this.diagnosticFontButton);
            this.textGroup.Controls.Add(this.diagnosticColorButton);
            this.textGroup.Controls.Add(this.backgroundLabel);
            this.textGroup.Controls.Add(this.backgroundColorButton);
            this.textGroup.Location = new Point(12, 12);
            this.textGroup.Name = "textGroup";
            this.textGroup.Size = new Size(456, 160);
            this.textGroup.TabIndex = 0;
            this.textGroup.TabStop = false;
            this.textGroup.Text = "Text";
            // 
            // normal row
            // 
            this.normalLabel.Location = new Point(10, 26);
            this.normalLabel.Name = "normalLabel";
            this.normalLabel.Size = new Size(70, 20);
            this.normalLabel.Text = "Normal";
            this.normalSample.BorderStyle = BorderStyle.FixedSingle;
            this.normalSample.Location = new Point(80, 20);
            this.normalSample.Name = "normalSample";
            this.normalSample.Size = new Size(200, 28);
            this.normalSample.Text = "Normal text";
            this.normalSample.TextAlign = ContentAlignment.MiddleLeft;
            this.normalFontButton.Location = new Point(290, 22);
            this.normalFontButton.Name = "normalFontButton";
            this.normalFontButton.Size = new Size(75, 23);
            this.normalFontButton.TabIndex = 0;
            this.normalFontButton.Text = "Font...";
            this.normalFontButton.UseVisualStyleBackColor = true;
            this.normalFontButton.Click += new EventHandler(this.normalFontButton_Click);
            this.normalColorButton.Location = new Point(370, 22);
            this.normalColorButton.Name = "normalColorButton";
            this.normalColorButton.Size = new Size(75, 23);
            this.normalColorButton.TabIndex = 1;
            this.normalColorButton.Text = "Colour...";
            this.normalColorButton.UseVisualStyleBackColor = true;
            this.normalColorButton.Click += new EventHandler(this.normalColorButton_Click);
            // 
            // error row
            // 
            this.errorLabel.Location = new Point(10, 60);
            this.errorLabel.Name = "errorLabel";
            this.errorLabel.Size = new Size(70, 20);
            this.errorLabel.Text = "Error";
            this.errorSample.BorderStyle = BorderStyle.FixedSingle;
            this.errorSample.Location = new Point(80, 54);
            this.errorSample.Name = "errorSample";
            this.errorSample.Size = new Size(200, 28);
            this.errorSample.Text = "Error text";
            this.errorSample.TextAlign = ContentAlignment.MiddleLeft;
            this.errorFontButton.Location = new Point(290, 56);
            this.errorFontButton.Name = "errorFontButton";
            this.errorFontButton.Size = new Size(75, 23);
            this.errorFontButton.TabIndex = 2;
            this.errorFontButton.Text = "Font...";
            this.errorFontButton.UseVisualStyleBackColor = true;
            this.errorFontButton.Click += new EventHandler(this.errorFontButton_Click);
            this.errorColorButton.Location = new Point(370, 56);
            this.errorColorButton.Name = "errorColorButton";
            this.errorColorButton.Size = new Size(75, 23);
            this.errorColorButton.TabIndex = 3;
            this.errorColorButton.Text = "Colour...";
            this.errorColorButton.UseVisualStyleBackColor = true;
            this.errorColorButton.Click += new EventHandler(this.errorColorButton_Click);
            // 
            // diagnostic row
            // 
            this.diagnosticLabel.Location = new Point(10, 94);
            this.diagnosticLabel.Name = "diagnosticLabel";
            this.diagnosticLabel.Size = new Size(70, 20);
            this.diagnosticLabel.Text = "Diagnostic";
            this.diagnosticSample.BorderStyle = BorderStyle.FixedSingle;
            this.diagnosticSample.Location = new Point(80, 88);
            this.diagnosticSample.Name = "diagnosticSample";
            this.diagnosticSample.Size = new Size(200, 28);
            this.diagnosticSample.Text = "Diagnostic text";
            this.diagnosticSample.TextAlign = ContentAlignment.MiddleLeft;
            this.diagnosticFontButton.Location = new Point(290, 90);
            this.diagnosticFontButton.Name = "diagnosticFontButton";
            this.diagnosticFontButton.Size = new Size(75, 23);
            this.diagnosticFontButton.TabIndex = 4;
            this.diagnosticFontButton.Text = "Font...";
            this.diagnosticFontButton.UseVisualStyleBackColor = true;
            this.diagnosticFontButton.Click += new EventHandler(this.diagnosticFontButton_Click);
            this.diagnosticColorButton.Location = new Point(370, 90);
            this.diagnosticColorButton.Name = "diagnosticColorButton";
            this.diagnosticColorButton.Size = new Size(75, 23);
            this.diagnosticColorButton.TabIndex = 5;
            this.diagnosticColorButton.Text = "Colour...";
            this.diagnosticColorButton.UseVisualStyleBackColor = true;
            this.diagnosticColorButton.Click += new EventHandler(this.diagnosticColorButton_Click);
            // 
            // background row
            // 
            this.backgroundLabel.Location = new Point(10, 128);
            this.backgroundLabel.Name = "backgroundLabel";
            this.backgroundLabel.Size = new Size(270, 20);
            this.backgroundLabel.Text = "Background";
            this.backgroundColorButton.Location = new Point(370, 124);
            this.backgroundColorButton.Name = "backgroundColorButton";
            this.backgroundColorButton.Size = new Size(75, 23);
            this.backgroundColorButton.TabIndex = 6;
            this.backgroundColorButton.Text = "Colour...";
            this.backgroundColorButton.UseVisualStyleBackColor = true;
            this.backgroundColorButton.Click += new EventHandler(this.backgroundColorButton_Click);
            // 
            // sizeGroup
            // 
            this.sizeGroup.Controls.Add(this.historyLabel);
            this.sizeGroup.Controls.Add(this.historyNumber);
            this.sizeGroup.Controls.Add(this.bufferLabel);
            this.sizeGroup.Controls.Add(this.bufferNumber);
            this.sizeGroup.Location = new Point(12, 180);
            this.sizeGroup.Name = "sizeGroup";
            this.sizeGroup.Size = new Size(456, 56);
            this.sizeGroup.TabIndex = 1;
            this.sizeGroup.TabStop = false;
            this.sizeGroup.Text = "Sizes (lines)";
            this.historyLabel.Location = new Point(10, 26);
            this.historyLabel.Name = "historyLabel";
            this.historyLabel.Size = new Size(70, 20);
            this.historyLabel.Text = "History";
            this.historyNumber.Location = new Point(80, 22);
            this.historyNumber.Maximum = new decimal(100000);
            this.historyNumber.Minimum = new decimal(1);
            this.historyNumber.Name = "historyNumber";
            this.historyNumber.Size = new Size(100, 20);
            this.historyNumber.TabIndex = 0;
            this.historyNumber.Value = new decimal(1);
            this.bufferLabel.Location = new Point(230, 26);
            this.bufferLabel.Name = "bufferLabel";
            this.bufferLabel.Size = new Size(110, 20);
            this.bufferLabel.Text = "Buffer (0 = no limit)";
            this.bufferNumber.Location = new Point(345, 22);
            this.bufferNumber.Maximum = new decimal(10000000);
            this.bufferNumber.Minimum = new decimal(0);
            this.bufferNumber.Name = "bufferNumber";
            this.bufferNumber.Size = new Size(100, 20);
            this.bufferNumber.TabIndex = 1;
            // 
            // macroGroup
            // 
            this.macroGroup.Controls.Add(this.f5Label);
            this.macroGroup.Controls.Add(this.f5Text);
            this.macroGroup.Controls.Add(this.f6Label);
            this.macroGroup.Controls.Add(this.f6Text);
            this.macroGroup.Controls.Add(this.f7Label);
            this.macroGroup.Controls.Add(this.f7Text);
            this.macroGroup.Controls.Add(this.f8Label);
            this.macroGroup.Controls.Add(this.f8Text);
            this.macroGroup.Controls.Add(this.macroNote);
            this.macroGroup.Location = new Point(12, 244);
            this.macroGroup.Name = "macroGroup";
            this.macroGroup.Size = new Size(456, 150);
            this.macroGroup.TabIndex = 2;
            this.macroGroup.TabStop = false;
            this.macroGroup.Text = "Macros";
            this.f5Label.Location = new Point(10, 24);
            this.f5Label.Name = "f5Label";
            this.f5Label.Size = new Size(30, 20);
            this.f5Label.Text = "F5";
            this.f5Text.Location = new Point(45, 20);
            this.f5Text.Name = "f5Text";
            this.f5Text.Size = new Size(400, 20);
            this.f5Text.TabIndex = 0;
            this.f6Label.Location = new Point(10, 50);
            this.f6Label.Name = "f6Label";
            this.f6Label.Size = new Size(30, 20);
            this.f6Label.Text = "F6";
            this.f6Text.Location = new Point(45, 46);
            this.f6Text.Name = "f6Text";
            this.f6Text.Size = new Size(400, 20);
            this.f6Text.TabIndex = 1;
            this.f7Label.Location = new Point(10, 76);
            this.f7Label.Name = "f7Label";
            this.f7Label.Size = new Size(30, 20);
            this.f7Label.Text = "F7";
            this.f7Text.Location = new Point(45, 72);
            this.f7Text.Name = "f7Text";
            this.f7Text.Size = new Size(400, 20);
            this.f7Text.TabIndex = 2;
            this.f8Label.Location = new Point(10, 102);
            this.f8Label.Name = "f8Label";
            this.f8Label.Size = new Size(30, 20);
            this.f8Label.Text = "F8";
            this.f8Text.Location = new Point(45, 98);
            this.f8Text.Name = "f8Text";
            this.f8Text.Size = new Size(400, 20);
            this.f8Text.TabIndex = 3;
            this.macroNote.Location = new Point(10, 124);
            this.macroNote.Name = "macroNote";
            this.macroNote.Size = new Size(435, 20);
            this.macroNote.Text = "A macro ending in the two characters \\n also submits the line.";
            // 
            // okButton
            // 
            this.okButton.Location = new Point(312, 404);
            this.okButton.Name = "okButton";
            this.okButton.Size = new Size(75, 23);
            this.okButton.TabIndex = 3;
            this.okButton.Text = "OK";
            this.okButton.UseVisualStyleBackColor = true;
            this.okButton.DialogResult = DialogResult.OK;
            // 
            // cancelButton
            // 
            this.cancelButton.Location = new Point(393, 404);
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.Size = new Size(75, 23);
            this.cancelButton.TabIndex = 4;
            this.cancelButton.Text = "Cancel";
            this.cancelButton.UseVisualStyleBackColor = true;
            this.cancelButton.DialogResult = DialogResult.Cancel;
            // 
            // fontDialog
            // 
            this.fontDialog.FontMustExist = true;
            this.fontDialog.ShowEffects = false;
            // 
            // colorDialog
            // 
            this.colorDialog.FullOpen = true;
            // 
            // ConsoleFullOptions
            // 
            this.AcceptButton = this.okButton;
            this.CancelButton = this.cancelButton;
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(480, 439);
            this.Controls.Add(this.textGroup);
            this.Controls.Add(this.sizeGroup);
            this.Controls.Add(this.macroGroup);
            this.Controls.Add(this.okButton);
            this.Controls.Add(this.cancelButton);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ConsoleFullOptions";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Appearance Preferences";
            this.textGroup.ResumeLayout(false);
            this.sizeGroup.ResumeLayout(false);
            ((ISupportInitialize)(this.historyNumber)).EndInit();
            ((ISupportInitialize)(this.bufferNumber)).EndInit();
            this.macroGroup.ResumeLayout(false);
            this.macroGroup.PerformLayout();
            this.ResumeLayout(false);
        }
        #endregion

        /// <summary>
        /// Loads the current settings into the dialog (every field is reset).
        /// </summary>
        public void setup(Font normalFont, Font errorFont, Font debugFont, Color normalColor, Color errorColor, Color debugColor,
            Color backgroundColor, int historySize, int bufferSize, string f5, string f6, string f7, string f8)
        {
            this.normalFont = normalFont;
            this.errorFont = errorFont;
            this.diagnosticFont = debugFont;
            this.normalColor = normalColor;
            this.errorColor = errorColor;
            this.diagnosticColor = debugColor;
            this.backgroundColor = backgroundColor;
            historyNumber.Value = Math.Max(historyNumber.Minimum, Math.Min(historyNumber.Maximum, historySize));
            bufferNumber.Value = Math.Max(bufferNumber.Minimum, Math.Min(bufferNumber.Maximum, bufferSize));
            f5Text.Text = f5 ?? "";
            f6Text.Text = f6 ?? "";
            f7Text.Text = f7 ?? "";
            f8Text.Text = f8 ?? "";
            showSamples();
        }

        public Font NormalFont { get { return normalFont; } }
        public Font ErrorFont { get { return errorFont; } }
        public Font DiagnosticFont { get { return diagnosticFont; } }
        public Color NormalColor { get { return normalColor; } }
        public Color ErrorColor { get { return errorColor; } }
        public Color DiagnosticColor { get { return diagnosticColor; } }
        public Color BackgroundColor { get { return backgroundColor; } }
        public int HistorySize { get { return (int)historyNumber.Value; } }
        public int BufferSize { get { return (int)bufferNumber.Value; } }
        public string F5MacroText { get { return f5Text.Text; } }
        public string F6MacroText { get { return f6Text.Text; } }
        public string F7MacroText { get { return f7Text.Text; } }
        public string F8MacroText { get { return f8Text.Text; } }

        private void showSamples()
        {
            showSample(normalSample, normalFont, normalColor);
            showSample(errorSample, errorFont, errorColor);
            showSample(diagnosticSample, diagnosticFont, diagnosticColor);
        }

        private void showSample(Label sample, Font font, Color color)
        {
            if (font != null)
            {
                sample.Font = font;
            }
            sample.ForeColor = color;
            sample.BackColor = backgroundColor;
        }

        private Font chooseFont(Font current)
        {
            if (current != null)
            {
                fontDialog.Font = current;
            }
            if (fontDialog.ShowDialog(this) == DialogResult.OK)
            {
                return fontDialog.Font;
            }
            return current;
        }

        private Color chooseColor(Color current)
        {
            colorDialog.Color = current;
            if (colorDialog.ShowDialog(this) == DialogResult.OK)
            {
                return colorDialog.Color;
            }
            return current;
        }

        private void normalFontButton_Click(object sender, EventArgs e)
        {
            normalFont = chooseFont(normalFont);
            showSamples();
        }

        private void errorFontButton_Click(object sender, EventArgs e)
        {
            errorFont = chooseFont(errorFont);
            showSamples();
        }

        private void diagnosticFontButton_Click(object sender, EventArgs e)
        {
            diagnosticFont = chooseFont(diagnosticFont);
            showSamples();
        }

        private void normalColorButton_Click(object sender, EventArgs e)
        {
            normalColor = chooseColor(normalColor);
            showSamples();
        }

        private void errorColorButton_Click(object sender, EventArgs e)
        {
            errorColor = chooseColor(errorColor);
            showSamples();
        }

        private void diagnosticColorButton_Click(object sender, EventArgs e)
        {
            diagnosticColor = chooseColor(diagnosticColor);
            showSamples();
        }

        private void backgroundColorButton_Click(object sender, EventArgs e)
        {
            backgroundColor = chooseColor(backgroundColor);
            showSamples();
        }
    }
}

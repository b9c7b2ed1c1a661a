using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace CalsaLio
{
    /// <summary>
    /// Appearance Preferences dialog of the Lite console: the text font and colour,
    /// the background colour, history and buffer sizes. Call setup(...) then
    /// ShowDialog(); read the properties back when the result is not Cancel.
    /// </summary>
    public class ConsoleLiteOptions : Form
    {
        private IContainer components = null;
        private GroupBox textGroup;
        private Label normalLabel;
        private Label normalSample;
        private Button normalFontButton;
        private Button normalColorButton;
        private Label backgroundLabel;
        private Button backgroundColorButton;
        private GroupBox sizeGroup;
        private Label historyLabel;
        private NumericUpDown historyNumber;
        private Label bufferLabel;
        private NumericUpDown bufferNumber;
        private Button okButton;
        private Button cancelButton;
        private FontDialog fontDialog;
        private ColorDialog colorDialog;

        private Font normalFont;
        private Color normalColor, backgroundColor;

        public ConsoleLiteOptions()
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
            this.normalSample = new Label();
            this.normalFontButton = new Button();
            this.normalColorButton = new Button();
            this.backgroundLabel = new Label();
            this.backgroundColorButton = new Button();
            this.sizeGroup = new GroupBox();
            this.historyLabel = new Label();
            this.historyNumber = new NumericUpDown();
            this.bufferLabel = new Label();
            this.bufferNumber = new NumericUpDown();
            this.okButton = new Button();
            this.cancelButton = new Button();
            this.fontDialog = new FontDialog();
            this.colorDialog = new ColorDialog();
            this.textGroup.SuspendLayout();
            this.sizeGroup.SuspendLayout();
            ((ISupportInitialize)(this.historyNumber)).BeginInit();
            ((ISupportInitialize)(this.bufferNumber)).BeginInit();
            this.SuspendLayout();
            // 
            // textGroup
            // 
            this.textGroup.Controls.Add(this.normalLabel);
            this.textGroup.Controls.Add(this.normalSample);
            this.textGroup.Controls.Add(this.normalFontButton);
            this.textGroup.Controls.Add(this.normalColorButton);
            this.textGroup.Controls.Add(this.backgroundLabel);
            this.textGroup.Controls.Add(this.backgroundColorButton);
            this.textGroup.Location = new Point(12, 12);
            this.textGroup.Name = "textGroup";
            this.textGroup.Size = new Size(456, 92);
            this.textGroup.TabIndex = 0;
            this.textGroup.TabStop = false;
            this.textGroup.Text = "Text";
            this.normalLabel.Location = new Point(10, 26);
            this.normalLabel.Name = "normalLabel";
            this.normalLabel.Size = new Size(70, 20);
            this.normalLabel.Text = "Text";
            this.normalSample.BorderStyle = BorderStyle.FixedSingle;
            this.normalSample.Location = new Point(80, 20);
            this.normalSample.Name = "normalSample";
            this.normalSample.Size = new Size(200, 28);
            this.normalSample.Text = "Console text";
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
            this.backgroundLabel.Location = new Point(10, 60);
            this.backgroundLabel.Name = "backgroundLabel";
            this.backgroundLabel.Size = new Size(270, 20);
            this.backgroundLabel.Text = "Background";
            this.backgroundColorButton.Location = new Point(370, 56);
            this.backgroundColorButton.Name = "backgroundColorButton";
            this.backgroundColorButton.Size = new Size(75, 23);
            this.backgroundColorButton.TabIndex = 2;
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
            this.sizeGroup.Location = new Point(12, 112);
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
            // okButton
            // 
            this.okButton.Location = new Point(312, 178);
            this.okButton.Name = "okButton";
            this.okButton.Size = new Size(75, 23);
            this.okButton.TabIndex = 2;
            this.okButton.Text = "OK";
            this.okButton.UseVisualStyleBackColor = true;
            this.okButton.DialogResult = DialogResult.OK;
            // 
            // cancelButton
            // 
            this.cancelButton.Location = new Point(393, 178);
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.Size = new Size(75, 23);
            this.cancelButton.TabIndex = 3;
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
            // ConsoleLiteOptions
            // 
            this.AcceptButton = this.okButton;
            this.CancelButton = this.cancelButton;
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(480, 213);
            this.Controls.Add(this.textGroup);
            this.Controls.Add(this.sizeGroup);
            this.Controls.Add(this.okButton);
            this.Controls.Add(this.cancelButton);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ConsoleLiteOptions";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Appearance Preferences";
            this.textGroup.ResumeLayout(false);
            this.sizeGroup.ResumeLayout(false);
            ((ISupportInitialize)(this.historyNumber)).EndInit();
            ((ISupportInitialize)(this.bufferNumber)).EndInit();
            this.ResumeLayout(false);
        }
        #endregion

        /// <summary>
        /// Loads the current settings into the dialog (every field is reset).
        /// </summary>
        public void setup(Font normalFont, Color normalColor, Color backgroundColor, int historySize, int bufferSize)
        {
            this.normalFont = normalFont;
            this.normalColor = normalColor;
            this.backgroundColor = backgroundColor;
            historyNumber.Value = Math.Max(historyNumber.Minimum, Math.Min(historyNumber.Maximum, historySize));
            bufferNumber.Value = Math.Max(bufferNumber.Minimum, Math.Min(bufferNumber.Maximum, bufferSize));
            showSample();
        }

        public Font NormalFont { get { return normalFont; } }
        public Color NormalColor { get { return normalColor; } }
        public Color BackgroundColor { get { return backgroundColor; } }
        public int HistorySize { get { return (int)historyNumber.Value; } }
        public int BufferSize { get { return (int)bufferNumber.Value; } }

        private void showSample()
        {
            if (normalFont != null)
            {
                normalSample.Font = normalFont;
            }
            normalSample.ForeColor = normalColor;
            normalSample.BackColor = backgroundColor;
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
            if (normalFont != null)
            {
                fontDialog.Font = normalFont;
            }
            if (fontDialog.ShowDialog(this) == DialogResult.OK)
            {
                normalFont = fontDialog.Font;
            }
            showSample();
        }

        private void normalColorButton_Click(object sender, EventArgs e)
        {
            normalColor = chooseColor(normalColor);
            showSample();
        }

        private void backgroundColorButton_Click(object sender, EventArgs e)
        {
            backgroundColor = chooseColor(backgroundColor);
            showSample();
        }
    }
}

/*
 * Builds a fixed-size dialog once; getInput then fills the title, prompt and starting text,
 * focuses the text box and shows it modally, and the button pressed decides the result.
 */
using System.Drawing;
using System.Windows.Forms;

namespace RenroNor {
    /**
     * A modal dialog that edits one line of text.  The controls take the
     * dialog's Font.
     */
    public class SingleLineDialog : Form {
        private Label promptLabel;
        private TextBox inputText;
        private FlowLayoutPanel buttonPanel;
        private Button okButton;
        private Button cancelButton;

        public SingleLineDialog() {
            InitializeComponent();
        }

        /**
         * Shows the dialog with prompt above the line, which starts as initial.
         * @param owner the owning window, or null
         * @return the edited line on OK, null on Cancel
         */
        public string getInput(IWin32Window owner, string title, string prompt, string initial) {
            Text = title;
            promptLabel.Text = prompt;
            inputText.Text = initial;
            ActiveControl = inputText;
            // Enter acts as OK and Escape as Cancel, through AcceptButton and CancelButton.
            return ShowDialog(owner) == DialogResult.OK ? inputText.Text : null;
        }

        /// <summary>
        /// Controls added last dock first, so the label takes the top edge above the text box.
        /// </summary>
        private void InitializeComponent() {
            promptLabel = new Label();
            inputText = new TextBox();
            buttonPanel = new FlowLayoutPanel();
            okButton = new Button();
            cancelButton = new Button();

            promptLabel.AutoSize = true;
            promptLabel.Dock = DockStyle.Top;
            promptLabel.Padding = new Padding(0, 0, 0, 4);

            inputText.Dock = DockStyle.Top;

            okButton.Text = "OK";
            okButton.AutoSize = true;
            okButton.DialogResult = DialogResult.OK;
            cancelButton.Text = "Cancel";
            cancelButton.AutoSize = true;
            cancelButton.DialogResult = DialogResult.Cancel;

            buttonPanel.FlowDirection = FlowDirection.RightToLeft;
            buttonPanel.AutoSize = true;
            buttonPanel.Dock = DockStyle.Bottom;
            buttonPanel.Controls.Add(cancelButton);
            buttonPanel.Controls.Add(okButton);

            Controls.Add(buttonPanel);
            Controls.Add(inputText);
            Controls.Add(promptLabel);
            AcceptButton = okButton;
            CancelButton = cancelButton;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            Padding = new Padding(8);
            ClientSize = new Size(500, 110);
        }
    }
}

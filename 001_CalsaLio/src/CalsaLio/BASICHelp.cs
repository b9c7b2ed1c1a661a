using System.Drawing;
using System.Windows.Forms;
using RenroNor;

namespace CalsaLio
{
    /// <summary>
    /// The help window: the help text of every statement and function (Op).
    /// Closing it only hides it, so the console can show the same window again.
    /// </summary>
    public class BASICHelp : PersistableForm
    {
        /// <summary>
        /// The options and prefix are passed to PersistableForm, which stores the window's state
        /// under that prefix.
        /// </summary>
        public BASICHelp(AttributeManager options, string prefix) : base(options, prefix)
        {
        }

        protected override void preInitialise()
        {
            TextBox helpText = new TextBox();
            helpText.Dock = DockStyle.Fill;
            helpText.Multiline = true;
            helpText.ReadOnly = true;
            helpText.ScrollBars = ScrollBars.Vertical;
            helpText.Font = new Font("Courier New", 10);
            helpText.Text = Op.helpString("*", true);
            // Leaves the caret at the start with nothing selected, so the text opens at its top
            // instead of fully highlighted.
            helpText.Select(0, 0);
            Controls.Add(helpText);
            Text = "Torlafen BASIC Help";
            StartPosition = FormStartPosition.Manual;
            DefaultFormState = FormState.centeredFormState(640, 480);
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            // Only a close by the user becomes a hide. Any other close reason lets the form close
            // for real.
            if (e.CloseReason == CloseReason.UserClosing)
            {
                e.Cancel = true;
                Hide();
            }
            base.OnFormClosing(e);
        }
    }
}

using System.Windows.Forms;
using RenroNor;

namespace CalsaLio
{
    /// <summary>
    /// The Variable Observer window: lists the variables the interpreter announces.
    /// Closing it only hides it, so the console can show the same window again.
    /// </summary>
    public class DefaultObserver : PersistableForm, VariableObserver
    {
        private ListView variableList;

        public DefaultObserver(AttributeManager options, string prefix) : base(options, prefix)
        {
        }

        protected override void preInitialise()
        {
            variableList = new ListView();
            variableList.Dock = DockStyle.Fill;
            variableList.View = View.Details;
            variableList.Sorting = SortOrder.Ascending;
            variableList.Columns.Add("Name", 120);
            variableList.Columns.Add("Value", 260);
            Controls.Add(variableList);
            Text = "Variable Observer";
            StartPosition = FormStartPosition.Manual;
            DefaultFormState = FormState.centeredFormState(400, 360);
        }

        /// <summary>
        /// Called on the interpreter thread: (null, null) clears the list, (name, null) removes name,
        /// (name, value) adds or updates it.
        /// </summary>
        public void changed(string name, Value value)
        {
            // The value is converted to text here, on the interpreter thread; the UI delegate only
            // uses the captured string.
            string text = value == null ? null : value.convertToString();
            // BeginInvoke does not wait for the UI thread, so the interpreter keeps running;
            // queued updates run in the order they were posted.
            BeginInvoke(new MethodInvoker(delegate
            {
                if (name == null) variableList.Items.Clear();
                else variableList.Items.RemoveByKey(name);
                // Items are keyed by name and removed before being re-added, so a name never
                // appears twice.
                if (text != null) variableList.Items.Add(name, name, 0).SubItems.Add(text);
            }));
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            // Only a user close is turned into Hide; application exit and system shutdown still
            // close the form.
            if (e.CloseReason == CloseReason.UserClosing)
            {
                e.Cancel = true;
                Hide();
            }
            base.OnFormClosing(e);
        }
    }
}

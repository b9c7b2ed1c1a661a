using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using RenroNor;

namespace CalsaLio
{
    /// <summary>
    /// The Variable Observer window: lists the variables the interpreter announces
    /// (name, type, value). changed() is called on the interpreter thread; the
    /// changes are kept in a table and shown on the GUI thread in one batch.
    /// Closing the window with its close box only hides it, so the console can
    /// show the same instance again; Close() really closes it.
    /// </summary>
    public class DefaultObserver : PersistableForm, VariableObserver
    {
        private IContainer components = null;
        private ListView variableList;
        private ColumnHeader nameColumn;
        private ColumnHeader typeColumn;
        private ColumnHeader valueColumn;
        private StatusStrip statusStrip;
        private ToolStripStatusLabel statusLabel;

        // name -> { type, value } as last announced; guarded by the lock on itself.
        private readonly Dictionary<string, string[]> variables = new Dictionary<string, string[]>();
        // names changed (or removed) since the list was last brought up to date.
        private readonly HashSet<string> dirty = new HashSet<string>();
        private bool rebuildNeeded = true;
        private bool updatePosted = false;
        private bool closing = false;

        public DefaultObserver(AttributeManager options, string prefix) : base(options, prefix)
        {
        }

        protected override void preInitialise()
        {
            InitializeComponent();
            StartPosition = FormStartPosition.Manual;
            DefaultFormState = FormState.centeredFormState(420, 360);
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
            this.variableList = new ListView();
            this.nameColumn = new ColumnHeader();
            this.typeColumn = new ColumnHeader();
            this.valueColumn = new ColumnHeader();
            this.statusStrip = new StatusStrip();
            this.statusLabel = new ToolStripStatusLabel();
            this.statusStrip.SuspendLayout();
            this.SuspendLayout();
            // 
            // variableList
            // 
            this.variableList.Columns.AddRange(new ColumnHeader[] { this.nameColumn, this.typeColumn, this.valueColumn });
            this.variableList.Dock = DockStyle.Fill;
            this.variableList.FullRowSelect = true;
            this.variableList.GridLines = true;
            this.variableList.HideSelection = false;
            this.variableList.Location = new Point(0, 0);
            this.variableList.Name = "variableList";
            this.variableList.Size = new Size(404, 300);
            this.variableList.Sorting = SortOrder.Ascending;
            this.variableList.TabIndex = 0;
            this.variableList.UseCompatibleStateImageBehavior = false;
            this.variableList.View = View.Details;
            // 
            // nameColumn
            // 
            this.nameColumn.Text = "Name";
            this.nameColumn.Width = 120;
            // 
            // typeColumn
            // 
            this.typeColumn.Text = "Type";
            this.typeColumn.Width = 70;
            // 
            // valueColumn
            // 
            this.valueColumn.Text = "Value";
            this.valueColumn.Width = 200;
            // 
            // statusStrip
            // 
            this.statusStrip.Items.AddRange(new ToolStripItem[] { this.statusLabel });
            this.statusStrip.Location = new Point(0, 300);
            this.statusStrip.Name = "statusStrip";
            this.statusStrip.Size = new Size(404, 22);
            this.statusStrip.TabIndex = 1;
            // 
            // statusLabel
            // 
            this.statusLabel.Name = "statusLabel";
            this.statusLabel.Spring = true;
            this.statusLabel.TextAlign = ContentAlignment.MiddleLeft;
            // 
            // DefaultObserver
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(404, 322);
            this.Controls.Add(this.variableList);
            this.Controls.Add(this.statusStrip);
            this.Name = "DefaultObserver";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.Text = "Variable Observer";
            this.VisibleChanged += new EventHandler(this.DefaultObserver_VisibleChanged);
            this.statusStrip.ResumeLayout(false);
            this.statusStrip.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion

        /// <summary>
        /// VariableObserver: (null, null) forgets everything, (name, null) removes
        /// a variable, (name, value) adds or updates one. Called on the interpreter thread.
        /// </summary>
        public void changed(string name, Value value)
        {
            string[] row = null;
            if (name != null && value != null)
            {
                row = new string[] { typeName(value), valueText(value) };
            }
            bool post = false;
            lock (variables)
            {
                if (name == null)
                {
                    variables.Clear();
                    dirty.Clear();
                    rebuildNeeded = true;
                }
                else
                {
                    if (row == null)
                    {
                        variables.Remove(name);
                    }
                    else
                    {
                        variables[name] = row;
                    }
                    dirty.Add(name);
                }
                if (!updatePosted && Visible && IsHandleCreated)
                {
                    updatePosted = true;
                    post = true;
                }
            }
            if (post)
            {
                try
                {
                    BeginInvoke(new MethodInvoker(updateList));
                }
                catch (InvalidOperationException)
                {
                    // Window gone: the list is rebuilt when it is shown again.
                    lock (variables)
                    {
                        updatePosted = false;
                    }
                }
            }
        }

        /// <summary>
        /// Really closes the window (console shutdown); the close box only hides it.
        /// </summary>
        public new void Close()
        {
            if (IsDisposed)
            {
                return;
            }
            if (InvokeRequired)
            {
                Invoke(new MethodInvoker(Close));
                return;
            }
            closing = true;
            base.Close();
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            base.OnFormClosing(e);
            if (!closing && e.CloseReason == CloseReason.UserClosing)
            {
                e.Cancel = true;
                Hide();
            }
        }

        private static string typeName(Value v)
        {
            if (v.isArray()) return "Array";
            if (v.isString()) return "String";
            if (v.isInteger()) return "Integer";
            if (v.isFloat()) return "Float";
            if (v.isBoolean()) return "Boolean";
            if (v.isReference()) return "Reference";
            if (v.isLambda()) return "Lambda";
            return "Undefined";
        }

        private static string valueText(Value v)
        {
            if (v.isArray() || v.isString() || v.isInteger() || v.isFloat() || v.isBoolean() || v.isReference() || v.isLambda())
            {
                return v.convertToString();
            }
            return "UNDEFINED";
        }

        private void DefaultObserver_VisibleChanged(object sender, EventArgs e)
        {
            if (Visible)
            {
                lock (variables)
                {
                    rebuildNeeded = true;
                }
                updateList();
            }
        }

        // GUI thread: bring the list up to date with the table.
        private void updateList()
        {
            bool rebuild;
            List<KeyValuePair<string, string[]>> changes = new List<KeyValuePair<string, string[]>>();
            lock (variables)
            {
                updatePosted = false;
                rebuild = rebuildNeeded;
                rebuildNeeded = false;
                if (rebuild)
                {
                    foreach (KeyValuePair<string, string[]> kv in variables)
                    {
                        changes.Add(kv);
                    }
                }
                else
                {
                    foreach (string name in dirty)
                    {
                        string[] row;
                        variables.TryGetValue(name, out row);
                        changes.Add(new KeyValuePair<string, string[]>(name, row));
                    }
                }
                dirty.Clear();
            }
            variableList.BeginUpdate();
            if (rebuild)
            {
                variableList.Items.Clear();
            }
            foreach (KeyValuePair<string, string[]> kv in changes)
            {
                ListViewItem item = rebuild ? null : variableList.Items[kv.Key];
                if (kv.Value == null)
                {
                    if (item != null)
                    {
                        variableList.Items.Remove(item);
                    }
                }
                else if (item == null)
                {
                    item = new ListViewItem(new string[] { kv.Key, kv.Value[0], kv.Value[1] });
                    item.Name = kv.Key;
                    variableList.Items.Add(item);
                }
                else
                {
                    item.SubItems[1].Text = kv.Value[0];
                    item.SubItems[2].Text = kv.Value[1];
                }
            }
            variableList.EndUpdate();
            if (variableList.Items.Count == 0)
            {
                statusLabel.Text = "No variables (they are announced when the setting variable.observer is true)";
            }
            else
            {
                statusLabel.Text = variableList.Items.Count + " variable(s)";
            }
        }
    }
}

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using RenroNor;

namespace CalsaLio
{
    /// <summary>
    /// The modeless help window: a list of the statements and functions (Op.ops and
    /// Op.functions) with a filter box, and the help text of the selected one.
    /// Closing the window with its close box only hides it, so the console can
    /// show the same instance again; Close() really closes it.
    /// </summary>
    public class BASICHelp : PersistableForm
    {
        private IContainer components = null;
        private SplitContainer splitContainer;
        private TextBox filterText;
        private ListBox topicList;
        private TextBox helpText;

        // topic as listed ("PRINT", "LEFT$()") -> keyword record
        private SortedDictionary<string, KeywordRecord> topics;
        private bool closing = false;

        private const string introText =
            "Select a statement or a function in the list\r\n" +
            "to read its help. Type in the box above the list\r\n" +
            "to show only the names that contain the text.\r\n" +
            "Functions are listed with () after the name.\r\n";

        public BASICHelp(AttributeManager options, string prefix) : base(options, prefix)
        {
        }

        protected override void preInitialise()
        {
            InitializeComponent();
            StartPosition = FormStartPosition.Manual;
            DefaultFormState = FormState.centeredFormState(640, 480);
        }

        protected override void postInitialise()
        {
            topics = new SortedDictionary<string, KeywordRecord>(StringComparer.Ordinal);
            foreach (KeywordRecord k in Op.ops)
            {
                if (k != null)
                {
                    topics[k.name] = k;
                }
            }
            foreach (KeywordRecord k in Op.functions)
            {
                if (k != null)
                {
                    topics[k.name + "()"] = k;
                }
            }
            fillTopics();
            helpText.Text = introText;
            helpText.Select(0, 0);
            ActiveControl = filterText;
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
            this.splitContainer = new SplitContainer();
            this.filterText = new TextBox();
            this.topicList = new ListBox();
            this.helpText = new TextBox();
            this.splitContainer.Panel1.SuspendLayout();
            this.splitContainer.Panel2.SuspendLayout();
            this.splitContainer.SuspendLayout();
            this.SuspendLayout();
            // 
            // splitContainer
            // 
            this.splitContainer.Dock = DockStyle.Fill;
            this.splitContainer.FixedPanel = FixedPanel.Panel1;
            this.splitContainer.Location = new Point(0, 0);
            this.splitContainer.Name = "splitContainer";
            this.splitContainer.Panel1.Controls.Add(this.topicList);
            this.splitContainer.Panel1.Controls.Add(this.filterText);
            this.splitContainer.Panel2.Controls.Add(this.helpText);
            this.splitContainer.Size = new Size(624, 442);
            this.splitContainer.SplitterDistance = 160;
            this.splitContainer.TabIndex = 0;
            // 
            // filterText
            // 
            this.filterText.Dock = DockStyle.Top;
            this.filterText.Location = new Point(0, 0);
            this.filterText.Name = "filterText";
            this.filterText.Size = new Size(160, 20);
            this.filterText.TabIndex = 0;
            this.filterText.TextChanged += new EventHandler(this.filterText_TextChanged);
            // 
            // topicList
            // 
            this.topicList.Dock = DockStyle.Fill;
            this.topicList.IntegralHeight = false;
            this.topicList.Location = new Point(0, 20);
            this.topicList.Name = "topicList";
            this.topicList.Size = new Size(160, 422);
            this.topicList.TabIndex = 1;
            this.topicList.SelectedIndexChanged += new EventHandler(this.topicList_SelectedIndexChanged);
            // 
            // helpText
            // 
            this.helpText.BackColor = SystemColors.Window;
            this.helpText.Dock = DockStyle.Fill;
            this.helpText.Font = new Font("Courier New", 9.75F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.helpText.Location = new Point(0, 0);
            this.helpText.Multiline = true;
            this.helpText.Name = "helpText";
            this.helpText.ReadOnly = true;
            this.helpText.ScrollBars = ScrollBars.Both;
            this.helpText.Size = new Size(460, 442);
            this.helpText.TabIndex = 2;
            this.helpText.WordWrap = false;
            // 
            // BASICHelp
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(624, 442);
            this.Controls.Add(this.splitContainer);
            this.Name = "BASICHelp";
            this.ShowIcon = false;
            this.Text = "Torlafen BASIC Help";
            this.splitContainer.Panel1.ResumeLayout(false);
            this.splitContainer.Panel1.PerformLayout();
            this.splitContainer.Panel2.ResumeLayout(false);
            this.splitContainer.Panel2.PerformLayout();
            this.splitContainer.ResumeLayout(false);
            this.ResumeLayout(false);
        }
        #endregion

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

        private void fillTopics()
        {
            string filter = filterText.Text.Trim().ToUpper();
            topicList.BeginUpdate();
            topicList.Items.Clear();
            foreach (string topic in topics.Keys)
            {
                if (topic.Contains(filter))
                {
                    topicList.Items.Add(topic);
                }
            }
            topicList.EndUpdate();
        }

        private void filterText_TextChanged(object sender, EventArgs e)
        {
            fillTopics();
            if (topicList.Items.Count == 1)
            {
                topicList.SelectedIndex = 0;
            }
        }

        private void topicList_SelectedIndexChanged(object sender, EventArgs e)
        {
            string topic = topicList.SelectedItem as string;
            KeywordRecord k;
            if (topic == null || !topics.TryGetValue(topic, out k))
            {
                return;
            }
            if (string.IsNullOrEmpty(k.help))
            {
                helpText.Text = topic + "\r\n\r\nNo help is available for " + topic + ".\r\n";
            }
            else
            {
                helpText.Text = k.help;
            }
            helpText.Select(0, 0);
        }
    }
}

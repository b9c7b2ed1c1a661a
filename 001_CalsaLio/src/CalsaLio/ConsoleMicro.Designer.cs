using System.Drawing;
namespace CalsaLio {
	partial class ConsoleMicro {
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.PictureBox consolePanel;
		private System.Windows.Forms.Timer refreshTimer;
		private System.Windows.Forms.Timer cursorTimer;

		protected override void Dispose(bool disposing) {
			if (disposing && (components != null)) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code

		private void InitializeComponent() {
			this.components = new System.ComponentModel.Container();
			this.consolePanel = new System.Windows.Forms.PictureBox();
			this.refreshTimer = new System.Windows.Forms.Timer(this.components);
			this.cursorTimer = new System.Windows.Forms.Timer(this.components);
			((System.ComponentModel.ISupportInitialize)(this.consolePanel)).BeginInit();
			this.SuspendLayout();
			// 
			// consolePanel
			// 
			this.consolePanel.BackColor = System.Drawing.Color.Transparent;
			this.consolePanel.Dock = System.Windows.Forms.DockStyle.Fill;
			this.consolePanel.Location = new System.Drawing.Point(0, 0);
			this.consolePanel.Name = "consolePanel";
			this.consolePanel.Size = new System.Drawing.Size(292, 273);
			this.consolePanel.TabIndex = 0;
			this.consolePanel.TabStop = false;
			// 
			// refreshTimer
			// 
			this.refreshTimer.Enabled = true;
			this.refreshTimer.Interval = 18;
			this.refreshTimer.Tick += new System.EventHandler(this.refreshTimer_Tick);
			// 
			// cursorTimer
			// 
			this.cursorTimer.Enabled = true;
			this.cursorTimer.Interval = 200;
			this.cursorTimer.Tick += new System.EventHandler(this.cursorTimer_Tick);
			// 
			// ConsoleMicro
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(292, 273);
			this.Controls.Add(this.consolePanel);
			this.Name = "ConsoleMicro2";
			this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
			this.Text = "Console Micro";
			((System.ComponentModel.ISupportInitialize)(this.consolePanel)).EndInit();
			this.ResumeLayout(false);

		}

		#endregion
	}
}

namespace CalsaLio {
  partial class AttributeEditor {
    /// <summary>
    /// Required designer variable.
    /// </summary>
    private System.ComponentModel.IContainer components = null;

    /// <summary>
    /// Clean up any resources being used.
    /// </summary>
    /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
    protected override void Dispose(bool disposing) {
      if (disposing && (components != null))
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    #region Windows Form Designer generated code

    /// <summary>
    /// Required method for Designer support - do not modify
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
      this.components = new System.ComponentModel.Container();
      this.panel1 = new System.Windows.Forms.Panel();
      this.cancelButton = new System.Windows.Forms.Button();
      this.addButton = new System.Windows.Forms.Button();
      this.deleteButton = new System.Windows.Forms.Button();
      this.saveButton = new System.Windows.Forms.Button();
      this.tabControl1 = new System.Windows.Forms.TabControl();
      this.tabPage1 = new System.Windows.Forms.TabPage();
      this.stringGrid = new System.Windows.Forms.DataGridView();
      this.stringNameColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
      this.stringValueColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
      this.tabPage2 = new System.Windows.Forms.TabPage();
      this.boolGrid = new System.Windows.Forms.DataGridView();
      this.boolNameColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
      this.boolValueColumn = new System.Windows.Forms.DataGridViewCheckBoxColumn();
      this.tabPage3 = new System.Windows.Forms.TabPage();
      this.longGrid = new System.Windows.Forms.DataGridView();
      this.longNameColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
      this.longValueColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
      this.tabPage4 = new System.Windows.Forms.TabPage();
      this.doubleGrid = new System.Windows.Forms.DataGridView();
      this.doubleNameColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
      this.doubleValueColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
      this.attributeManagerBindingSource = new System.Windows.Forms.BindingSource(this.components);
      this.panel1.SuspendLayout();
      this.tabControl1.SuspendLayout();
      this.tabPage1.SuspendLayout();
      ((System.ComponentModel.ISupportInitialize)(this.stringGrid)).BeginInit();
      this.tabPage2.SuspendLayout();
      ((System.ComponentModel.ISupportInitialize)(this.boolGrid)).BeginInit();
      this.tabPage3.SuspendLayout();
      ((System.ComponentModel.ISupportInitialize)(this.longGrid)).BeginInit();
      this.tabPage4.SuspendLayout();
      ((System.ComponentModel.ISupportInitialize)(this.doubleGrid)).BeginInit();
      ((System.ComponentModel.ISupportInitialize)(this.attributeManagerBindingSource)).BeginInit();
      this.SuspendLayout();
      // 
      // panel1
      // 
      this.panel1.Controls.Add(this.cancelButton);
      this.panel1.Controls.Add(this.addButton);
      this.panel1.Controls.Add(this.deleteButton);
      this.panel1.Controls.Add(this.saveButton);
      this.panel1.Dock = System.Windows.Forms.DockStyle.Bottom;
      this.panel1.Location = new System.Drawing.Point(0, 358);
      this.panel1.Name = "panel1";
      this.panel1.Size = new System.Drawing.Size(494, 34);
      this.panel1.TabIndex = 0;
      // 
      // cancelButton
      // 
      this.cancelButton.Location = new System.Drawing.Point(331, 7);
      this.cancelButton.Name = "cancelButton";
      this.cancelButton.Size = new System.Drawing.Size(77, 24);
      this.cancelButton.TabIndex = 3;
      this.cancelButton.Text = "Cancel";
      this.cancelButton.UseVisualStyleBackColor = true;
      this.cancelButton.Click += new System.EventHandler(this.cancelButton_Click);
      // 
      // addButton
      // 
      this.addButton.Location = new System.Drawing.Point(12, 6);
      this.addButton.Name = "addButton";
      this.addButton.Size = new System.Drawing.Size(77, 24);
      this.addButton.TabIndex = 2;
      this.addButton.Text = "Add";
      this.addButton.UseVisualStyleBackColor = true;
      this.addButton.Click += new System.EventHandler(this.addButton_Click);
      // 
      // deleteButton
      // 
      this.deleteButton.Location = new System.Drawing.Point(95, 6);
      this.deleteButton.Name = "deleteButton";
      this.deleteButton.Size = new System.Drawing.Size(77, 24);
      this.deleteButton.TabIndex = 1;
      this.deleteButton.Text = "Delete";
      this.deleteButton.UseVisualStyleBackColor = true;
      this.deleteButton.Click += new System.EventHandler(this.deleteButton_Click);
      // 
      // saveButton
      // 
      this.saveButton.Location = new System.Drawing.Point(414, 7);
      this.saveButton.Name = "saveButton";
      this.saveButton.Size = new System.Drawing.Size(77, 24);
      this.saveButton.TabIndex = 0;
      this.saveButton.Text = "Save";
      this.saveButton.UseVisualStyleBackColor = true;
      this.saveButton.Click += new System.EventHandler(this.saveButton_Click);
      // 
      // tabControl1
      // 
      this.tabControl1.Controls.Add(this.tabPage1);
      this.tabControl1.Controls.Add(this.tabPage2);
      this.tabControl1.Controls.Add(this.tabPage3);
      this.tabControl1.Controls.Add(this.tabPage4);
      this.tabControl1.Dock = System.Windows.Forms.DockStyle.Fill;
      this.tabControl1.Location = new System.Drawing.Point(0, 0);
      this.tabControl1.Name = "tabControl1";
      this.tabControl1.SelectedIndex = 0;
      this.tabControl1.Size = new System.Drawing.Size(494, 358);
      this.tabControl1.SizeMode = System.Windows.Forms.TabSizeMode.FillToRight;
      this.tabControl1.TabIndex = 1;
      // 
      // tabPage1
      // 
      this.tabPage1.Controls.Add(this.stringGrid);
      this.tabPage1.Location = new System.Drawing.Point(4, 22);
      this.tabPage1.Name = "tabPage1";
      this.tabPage1.Padding = new System.Windows.Forms.Padding(3);
      this.tabPage1.Size = new System.Drawing.Size(486, 332);
      this.tabPage1.TabIndex = 0;
      this.tabPage1.Text = "Strings";
      this.tabPage1.UseVisualStyleBackColor = true;
      // 
      // stringGrid
      // 
      this.stringGrid.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
      this.stringGrid.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.stringNameColumn,
            this.stringValueColumn});
      this.stringGrid.Dock = System.Windows.Forms.DockStyle.Fill;
      this.stringGrid.EditMode = System.Windows.Forms.DataGridViewEditMode.EditOnKeystroke;
      this.stringGrid.Location = new System.Drawing.Point(3, 3);
      this.stringGrid.Name = "stringGrid";
      this.stringGrid.Size = new System.Drawing.Size(480, 326);
      this.stringGrid.TabIndex = 0;
      // 
      // stringNameColumn
      // 
      this.stringNameColumn.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
      this.stringNameColumn.HeaderText = "String Name";
      this.stringNameColumn.Name = "stringNameColumn";
      // 
      // stringValueColumn
      // 
      this.stringValueColumn.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
      this.stringValueColumn.HeaderText = "String Value";
      this.stringValueColumn.Name = "stringValueColumn";
      // 
      // tabPage2
      // 
      this.tabPage2.Controls.Add(this.boolGrid);
      this.tabPage2.Location = new System.Drawing.Point(4, 22);
      this.tabPage2.Name = "tabPage2";
      this.tabPage2.Padding = new System.Windows.Forms.Padding(3);
      this.tabPage2.Size = new System.Drawing.Size(486, 332);
      this.tabPage2.TabIndex = 1;
      this.tabPage2.Text = "Booleans";
      this.tabPage2.UseVisualStyleBackColor = true;
      // 
      // boolGrid
      // 
      this.boolGrid.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
      this.boolGrid.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.boolNameColumn,
            this.boolValueColumn});
      this.boolGrid.Dock = System.Windows.Forms.DockStyle.Fill;
      this.boolGrid.EditMode = System.Windows.Forms.DataGridViewEditMode.EditOnKeystroke;
      this.boolGrid.Location = new System.Drawing.Point(3, 3);
      this.boolGrid.Name = "boolGrid";
      this.boolGrid.Size = new System.Drawing.Size(480, 326);
      this.boolGrid.TabIndex = 0;
      // 
      // boolNameColumn
      // 
      this.boolNameColumn.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
      this.boolNameColumn.HeaderText = "Boolean Name";
      this.boolNameColumn.Name = "boolNameColumn";
      // 
      // boolValueColumn
      // 
      this.boolValueColumn.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.ColumnHeader;
      this.boolValueColumn.HeaderText = "Boolean Value";
      this.boolValueColumn.Name = "boolValueColumn";
      this.boolValueColumn.Width = 82;
      // 
      // tabPage3
      // 
      this.tabPage3.Controls.Add(this.longGrid);
      this.tabPage3.Location = new System.Drawing.Point(4, 22);
      this.tabPage3.Name = "tabPage3";
      this.tabPage3.Padding = new System.Windows.Forms.Padding(3);
      this.tabPage3.Size = new System.Drawing.Size(486, 332);
      this.tabPage3.TabIndex = 2;
      this.tabPage3.Text = "Long Integers";
      this.tabPage3.UseVisualStyleBackColor = true;
      // 
      // longGrid
      // 
      this.longGrid.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
      this.longGrid.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.longNameColumn,
            this.longValueColumn});
      this.longGrid.Dock = System.Windows.Forms.DockStyle.Fill;
      this.longGrid.EditMode = System.Windows.Forms.DataGridViewEditMode.EditOnKeystroke;
      this.longGrid.Location = new System.Drawing.Point(3, 3);
      this.longGrid.Name = "longGrid";
      this.longGrid.Size = new System.Drawing.Size(480, 326);
      this.longGrid.TabIndex = 0;
      // 
      // longNameColumn
      // 
      this.longNameColumn.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
      this.longNameColumn.HeaderText = "Long Name";
      this.longNameColumn.Name = "longNameColumn";
      // 
      // longValueColumn
      // 
      this.longValueColumn.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
      this.longValueColumn.HeaderText = "Long Value";
      this.longValueColumn.Name = "longValueColumn";
      // 
      // tabPage4
      // 
      this.tabPage4.Controls.Add(this.doubleGrid);
      this.tabPage4.Location = new System.Drawing.Point(4, 22);
      this.tabPage4.Name = "tabPage4";
      this.tabPage4.Padding = new System.Windows.Forms.Padding(3);
      this.tabPage4.Size = new System.Drawing.Size(486, 332);
      this.tabPage4.TabIndex = 3;
      this.tabPage4.Text = "Doubles";
      this.tabPage4.UseVisualStyleBackColor = true;
      // 
      // doubleGrid
      // 
      this.doubleGrid.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
      this.doubleGrid.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.doubleNameColumn,
            this.doubleValueColumn});
      this.doubleGrid.Dock = System.Windows.Forms.DockStyle.Fill;
      this.doubleGrid.EditMode = System.Windows.Forms.DataGridViewEditMode.EditOnKeystroke;
      this.doubleGrid.Location = new System.Drawing.Point(3, 3);
      this.doubleGrid.Name = "doubleGrid";
      this.doubleGrid.Size = new System.Drawing.Size(480, 326);
      this.doubleGrid.TabIndex = 0;
      // 
      // doubleNameColumn
      // 
      this.doubleNameColumn.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
      this.doubleNameColumn.HeaderText = "Double Name";
      this.doubleNameColumn.Name = "doubleNameColumn";
      // 
      // doubleValueColumn
      // 
      this.doubleValueColumn.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
      this.doubleValueColumn.HeaderText = "Double Value";
      this.doubleValueColumn.Name = "doubleValueColumn";
      // 
      // attributeManagerBindingSource
      // 
      this.attributeManagerBindingSource.DataSource = typeof(RenroNor.AttributeManager);
      // 
      // AttributeEditor
      // 
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.ClientSize = new System.Drawing.Size(494, 392);
      this.Controls.Add(this.tabControl1);
      this.Controls.Add(this.panel1);
      this.Name = "AttributeEditor";
      this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
      this.Text = "Attribute Editor";
      this.panel1.ResumeLayout(false);
      this.tabControl1.ResumeLayout(false);
      this.tabPage1.ResumeLayout(false);
      ((System.ComponentModel.ISupportInitialize)(this.stringGrid)).EndInit();
      this.tabPage2.ResumeLayout(false);
      ((System.ComponentModel.ISupportInitialize)(this.boolGrid)).EndInit();
      this.tabPage3.ResumeLayout(false);
      ((System.ComponentModel.ISupportInitialize)(this.longGrid)).EndInit();
      this.tabPage4.ResumeLayout(false);
      ((System.ComponentModel.ISupportInitialize)(this.doubleGrid)).EndInit();
      ((System.ComponentModel.ISupportInitialize)(this.attributeManagerBindingSource)).EndInit();
      this.ResumeLayout(false);

    }

    #endregion

    private System.Windows.Forms.Panel panel1;
    private System.Windows.Forms.Button deleteButton;
    private System.Windows.Forms.Button saveButton;
    private System.Windows.Forms.TabControl tabControl1;
    private System.Windows.Forms.TabPage tabPage1;
    private System.Windows.Forms.TabPage tabPage2;
    private System.Windows.Forms.TabPage tabPage3;
    private System.Windows.Forms.TabPage tabPage4;
    private System.Windows.Forms.Button addButton;
    private System.Windows.Forms.BindingSource attributeManagerBindingSource;
    private System.Windows.Forms.DataGridView boolGrid;
    private System.Windows.Forms.DataGridView longGrid;
    private System.Windows.Forms.DataGridView doubleGrid;
    private System.Windows.Forms.DataGridViewTextBoxColumn stringNameColumn;
    private System.Windows.Forms.DataGridViewTextBoxColumn stringValueColumn;
    private System.Windows.Forms.DataGridViewTextBoxColumn boolNameColumn;
    private System.Windows.Forms.DataGridViewCheckBoxColumn boolValueColumn;
    private System.Windows.Forms.DataGridViewTextBoxColumn longNameColumn;
    private System.Windows.Forms.DataGridViewTextBoxColumn longValueColumn;
    private System.Windows.Forms.DataGridViewTextBoxColumn doubleNameColumn;
    private System.Windows.Forms.DataGridViewTextBoxColumn doubleValueColumn;
    private System.Windows.Forms.DataGridView stringGrid;
    private System.Windows.Forms.Button cancelButton;
  }
}

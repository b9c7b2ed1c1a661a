/*
 * Edits an AttributeManager's string, boolean, long and double attributes in four tabbed grids,
 * one grid per type. edit copies each name and value into its grid and shows the form modally,
 * while Add and Delete act on the grid of the selected tab. Save builds a fresh AttributeManager
 * from every complete row, parsing the long and double text. Only when every row succeeds does it
 * replace the contents of the edited manager; Cancel closes with it untouched.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using RenroNor;

namespace CalsaLio {
  public partial class AttributeEditor : PersistableForm {
    /// <summary>
    /// The manager passed to edit; saveButton_Click clears and refills it, so edit must run before
    /// Save can be used.
    /// </summary>
    private AttributeManager options;

    public AttributeEditor() : base("Software\\RenroNor\\AttributeEditor") {
    }

    public AttributeEditor(AttributeManager attributes, string prefix) : base(attributes, prefix) {
    }

    public AttributeEditor(string filename, string prefix) : base(filename, prefix) {
    }


    /// <summary>
    /// Builds the controls, clears options and sets a default form state of 500 by 420, centred.
    /// </summary>
    protected override void preInitialise() {
      InitializeComponent();
      options = null;
      DefaultFormState = FormState.centeredFormState(500, 420);
    }

    public void edit(AttributeManager options) {
      this.options = options;
      string[] names;

      names = options.StringNames;
      if (names.Length == 0) {
        stringGrid.Rows.Clear();
      } else {
        // RowCount includes the grid's trailing new-entry row, so names.Length + 1 gives one
        // filled row per name plus that blank row; with three names, rows 0 to 2 are filled and
        // row 3 stays empty.
        stringGrid.RowCount = names.Length + 1;
      }
      if (names.Length > 0) {
        int count = 0;
        foreach (string name in names) {
          stringGrid[0, count].Value = name;
          stringGrid[1, count].Value = options.getString(name);
          count++;
        }
      }

      names = options.BoolNames;
      if (names.Length == 0) {
        boolGrid.Rows.Clear();
      } else {
        boolGrid.RowCount = names.Length + 1;
      }
      if (names.Length > 0) {
        int count = 0;
        foreach (string name in names) {
          boolGrid[0, count].Value = name;
          boolGrid[1, count].Value = options.getBool(name);
          count++;
        }
      }

      names = options.LongNames;
      if (names.Length == 0) {
        longGrid.Rows.Clear();
      } else {
        longGrid.RowCount = names.Length + 1;
      }
      if (names.Length > 0) {
        int count = 0;
        foreach (string name in names) {
          longGrid[0, count].Value = name;
          // Long and double values are put into text cells as strings; saveButton_Click parses
          // them back.
          longGrid[1, count].Value = "" + options.getLong(name);
          count++;
        }
      }

      names = options.DoubleNames;
      if (names.Length == 0) {
        doubleGrid.Rows.Clear();
      } else {
        doubleGrid.RowCount = names.Length + 1;
      }
      if (names.Length > 0) {
        int count = 0;
        foreach (string name in names) {
          doubleGrid[0, count].Value = name;
          doubleGrid[1, count].Value = "" + options.getDouble(name);
          count++;
        }
      }

      // Blocks until Save or Cancel closes the form.
      ShowDialog();
    }

    private void addButton_Click(object sender, EventArgs e) {
      int row;

      // Tab indexes follow the designer's tab order: 0 strings, 1 booleans, 2 longs, 3 doubles.
      if (tabControl1.SelectedIndex == 0) {
        row = stringGrid.Rows.Add("new.string", "value");
        stringGrid.ClearSelection();
        // Makes the new row the only selected row, so a following Delete removes just that row.
        stringGrid.Rows[row].Selected = true;
      } else if (tabControl1.SelectedIndex == 1) {
        row = boolGrid.Rows.Add("new.bool", true);
        boolGrid.ClearSelection();
        boolGrid.Rows[row].Selected = true;
      } else if (tabControl1.SelectedIndex == 2) {
        row = longGrid.Rows.Add("new.long", "0");
        longGrid.ClearSelection();
        longGrid.Rows[row].Selected = true;
      } else if (tabControl1.SelectedIndex == 3) {
        row = doubleGrid.Rows.Add("new.double", "0.0");
        doubleGrid.ClearSelection();
        doubleGrid.Rows[row].Selected = true;
      }
    }

    private void deleteButton_Click(object sender, EventArgs e) {
      DataGridView grid = null;

      switch (tabControl1.SelectedIndex) {
        case 0:
          grid = stringGrid;
          break;
        case 1:
          grid = boolGrid;
          break;
        case 2:
          grid = longGrid;
          break;
        case 3:
          grid = doubleGrid;
          break;
        default:
          return;
      }

      try {
        // Commits any cell still being edited before the selection is read.
        grid.CommitEdit(DataGridViewDataErrorContexts.Commit | DataGridViewDataErrorContexts.Parsing);
        DataGridViewSelectedRowCollection rows = grid.SelectedRows;
        if (rows.Count > 0) {
          foreach (DataGridViewRow row in rows) {
            grid.Rows.Remove(row);
          }
        }
      } catch (Exception ex) {
        // Any exception during the commit or a removal is reported as a warning; rows removed
        // before it stay removed.
        Output.warningMessage("Problem deleting selected rows\r\n"+ex.Message);
      }
    }

    /// <summary>
    /// A row counts only when it has exactly two cells and both values are non-null; the blank
    /// new-entry row and rows with an empty cell fail here and are skipped on save.
    /// </summary>
    private bool validRow(DataGridViewRow row) {
      if (row==null) {
        return false;
      }
      if (row.Cells==null) {
        return false;
      }
      if (row.Cells.Count!=2) {
        return false;
      }
      if (row.Cells[0]==null) {
        return false;
      }
      if (row.Cells[0].Value==null) {
        return false;
      }
      if (row.Cells[1]==null) {
        return false;
      }
      if (row.Cells[1].Value==null) {
        return false;
      }

      return true;
    }

    private void saveButton_Click(object sender, EventArgs e) {
      // Rows are collected into a new manager first, so a failure part way through leaves options
      // unchanged.
      AttributeManager attrs = new AttributeManager();

      try {
        foreach (DataGridViewRow row in stringGrid.Rows) {
          if (validRow(row)) {
            attrs.addString((string)row.Cells[0].Value, (string)row.Cells[1].Value);
          }
        }

        foreach (DataGridViewRow row in boolGrid.Rows) {
          if (validRow(row)) {
            attrs.addBool((string)row.Cells[0].Value, (bool)row.Cells[1].Value);
          }
        }

        foreach (DataGridViewRow row in longGrid.Rows) {
          if (validRow(row)) {
            // long.Parse throws on text such as "1.5" or a value outside the long range, which
            // sends control to the catch below.
            attrs.addLong((string)row.Cells[0].Value, long.Parse((string)row.Cells[1].Value));
          }
        }

        foreach (DataGridViewRow row in doubleGrid.Rows) {
          if (validRow(row)) {
            attrs.addDouble((string)row.Cells[0].Value, double.Parse((string)row.Cells[1].Value));
          }
        }

      } catch (Exception ex) {
        // Shows the parse error and returns without clearing options, so the edited manager keeps
        // its earlier contents.
        Output.infoMessage("A problem occurred parsng the attributes - no changes being made to the original set.\r\n"+ex.Message);
        return;
      }

      // Clearing before merging means rows deleted in the grids also disappear from options
      // instead of surviving the merge.
      options.clear();
      options.merge(attrs);
      Close();
    }

    private void cancelButton_Click(object sender, EventArgs e) {
      Close();
    }
  }
}

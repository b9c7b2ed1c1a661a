/*
 * Modal read-only text window: showInfo fills the text box and shows it over owner, and Dismiss
 * hides it.
 */
using System;
using System.Windows.Forms;

namespace RenroNor {
  public partial class InfoWindow : Form {
    public InfoWindow() {
      InitializeComponent();
    }

    public void showInfo(IWin32Window owner, string str) {
      infoArea.Text = str;
      ShowDialog(owner);
    }

    private void dismissButton_Click(object sender, EventArgs e) {
      Hide();
    }
  }
}

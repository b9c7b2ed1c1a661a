using System;
using System.Drawing;
using System.Windows.Forms;

namespace RenroNor {
    /**
     * The position and size of a window, written as "width=800 height=600 x=0 y=0".
     */
    public class FormState {
        private int width = 800;
        private int height = 600;
        private int x = 0;
        private int y = 0;

        /** The state of f; the normal bounds when f is minimised or maximised. */
        public FormState(Form f) {
            Rectangle r = f.WindowState == FormWindowState.Normal ? f.Bounds : f.RestoreBounds;
            width = r.Width;
            height = r.Height;
            x = r.X;
            y = r.Y;
        }

        /** Reads "width=.. height=.. x=.. y=.."; a missing or unreadable pair keeps 800, 600, 0, 0. */
        public FormState(string s) {
            foreach (string pair in s.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)) {
                string[] kv = pair.Split('=');
                int value;
                if (kv.Length != 2 || !int.TryParse(kv[1], out value)) {
                    continue;
                }
                if (kv[0].Equals("width")) width = value;
                else if (kv[0].Equals("height")) height = value;
                else if (kv[0].Equals("x")) x = value;
                else if (kv[0].Equals("y")) y = value;
            }
        }

        /** A w by h window in the middle of the primary screen. */
        public static FormState centeredFormState(int w, int h) {
            Rectangle area = Screen.PrimaryScreen.WorkingArea;
            return new FormState("width=" + w + " height=" + h
                + " x=" + (area.X + (area.Width - w) / 2) + " y=" + (area.Y + (area.Height - h) / 2));
        }

        /** Moves and sizes f. */
        public void applyTo(Form f) {
            f.Location = new Point(x, y);
            f.Size = new Size(width, height);
        }

        public override string ToString() {
            return "width=" + width + " height=" + height + " x=" + x + " y=" + y;
        }
    }
}

using System.Windows.Forms;

namespace RenroNor {
    /**
     * A file chooser for opening and saving.  A name that does not exist yet
     * may be typed, so that the same chooser serves for Save.
     */
    public class Browser {
        private string filename = "";

        /** The name offered when the chooser opens. */
        public string InitialFilename { get; set; }

        /** The folder the chooser opens in. */
        public string Path { get; set; }

        /** The full name chosen by the last successful browse; "" before that. */
        public string Filename {
            get { return filename; }
        }

        /** The same as Filename. */
        public string SelectedFilename {
            get { return filename; }
        }

        /** @return true if the user chose or typed a file, false on Cancel. */
        public bool browse(IWin32Window owner, string title) {
            using (OpenFileDialog dialog = new OpenFileDialog()) {
                dialog.Title = title;
                dialog.CheckFileExists = false;
                dialog.InitialDirectory = Path;
                dialog.FileName = InitialFilename;
                if (dialog.ShowDialog(owner) != DialogResult.OK) {
                    return false;
                }
                filename = dialog.FileName;
                return true;
            }
        }
    }
}

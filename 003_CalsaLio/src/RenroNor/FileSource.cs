using System.IO;

namespace RenroNor {
    /**
     * Characters read from a text file; the whole file is read when it is opened.
     */
    public class FileSource : StringSource {
        /// <summary>
        /// The whole file is read before the base constructor runs, so a missing or unreadable file
        /// throws here.
        /// </summary>
        public FileSource(string filename) : base(File.ReadAllText(filename)) {
        }
    }
}

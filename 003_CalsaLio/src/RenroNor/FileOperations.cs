using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;

namespace RenroNor {
    /**
     * File listing and file permission tests for the shell command `files`
     * and the STATS statement.
     */
    public static class FileOperations {
        public enum QueryType { FILES, FOLDERS, FILES_AND_FOLDERS }

        /// <summary>
        /// Calls resolve only where a native library named libc can be loaded. Mode 1 asks access
        /// for execute permission, and a result of 0 means it is granted.
        /// </summary>
        [DllImport("libc")]
        private static extern int access(string path, int mode);

        /**
         * Lists the files (matching filePattern) and then the folders (matching
         * folderPattern) in path, each sorted by name.  A null pattern means "*".
         * @param recursive also list the contents of the folders below path
         * @param relativeNames names relative to path rather than full paths
         * @return the names, or null if there are none
         */
        public static string[] getFiles(string path, bool recursive, bool relativeNames, QueryType type,
                                        string filePattern, string folderPattern) {
            // With AllDirectories the patterns are applied at every depth, not just to names
            // directly under path.
            SearchOption depth = recursive ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly;
            string[] files = new string[0];
            string[] folders = new string[0];
            if (type != QueryType.FOLDERS) {
                files = Directory.GetFiles(path, filePattern ?? "*", depth);
            }
            if (type != QueryType.FILES) {
                folders = Directory.GetDirectories(path, folderPattern ?? "*", depth);
            }
            // Each list is sorted on its own before the join, so every file comes before every
            // folder whatever the names.
            Array.Sort(files);
            Array.Sort(folders);
            string[] names = files.Concat(folders).ToArray();
            if (relativeNames) {
                for (int i = 0; i < names.Length; i++) {
                    // Strips the path prefix and the separator left after it, e.g. path "/a" and
                    // "/a/b/c.txt" give "b/c.txt". A path given with a trailing separator gives
                    // the same result.
                    names[i] = names[i].Substring(path.Length).TrimStart(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
                }
            }
            // Callers must test for null; an empty array is never returned.
            return names.Length == 0 ? null : names;
        }

        public static bool isDirectory(string path) {
            return Directory.Exists(path);
        }

        public static bool isFile(string path) {
            return File.Exists(path);
        }

        /** True if the file can be opened for reading, or the folder listed. */
        public static bool isReadable(string path) {
            try {
                if (Directory.Exists(path)) {
                    Directory.GetFileSystemEntries(path);
                } else {
                    // Closing at once keeps the test from holding the file open.
                    File.OpenRead(path).Close();
                }
                return true;
            } catch (Exception) {
                return false;
            }
        }

        /** True if the file or folder exists and is not read-only. */
        public static bool isWriteable(string path) {
            // GetAttributes throws for a missing path, so the existence test must come first.
            return (File.Exists(path) || Directory.Exists(path))
                && (File.GetAttributes(path) & FileAttributes.ReadOnly) == 0;
        }

        /** True if the file can be run: its execute permission. */
        public static bool isExecutable(string path) {
            return File.Exists(path) && access(path, 1) == 0;
        }

        /** True if the file or folder is hidden (a dot name on Unix). */
        public static bool isHidden(string path) {
            // Tested for existence first, as in isWriteable, because GetAttributes throws on a
            // missing path.
            return (File.Exists(path) || Directory.Exists(path))
                && (File.GetAttributes(path) & FileAttributes.Hidden) != 0;
        }
    }
}

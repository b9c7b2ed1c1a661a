/*
 * Maps small integer handles to FileEntry objects held in an array that starts with 16 slots and
 * doubles when full. openFile hands out the lowest free slot as the handle, and the read, write,
 * end-of-file and close calls look entries up by that handle. They treat out-of-range or empty
 * handles as no-ops, with readLine giving "" and endOfFile giving true. reset shuts down and
 * clears every open entry.
 */
using System.Collections.Generic;
using System.Windows.Forms;

using Output = RenroNor.Output;

namespace CalsaLio
{
    public class FileTable
    {
        /// <summary>
        /// A slot index is the handle itself; null marks a free slot.
        /// </summary>
        private FileEntry[] fileList;
        /// <summary>
        /// Kept equal to fileList.Length by growTable.
        /// </summary>
        private int fileTableSize;

        public FileTable()
        {
            fileTableSize = 16;
            fileList = new FileEntry[fileTableSize];
            for (int index = 0; index < fileTableSize; index++)
                fileList[index] = null;
            return;
        }

        public LinkedList<FileEntry> getCurrentFiles()
        {
            LinkedList<FileEntry> returnValue = new LinkedList<FileEntry>();
            for (int i = 0; i < fileList.Length; i++)
            {
                if (fileList[i] != null)
                {
                    returnValue.AddLast(fileList[i]);
                }
            }

            return returnValue;
        }

        // Called when an error occurs to close all open files.
        public void reset()
        {
            for (int index = 0; index < fileList.Length; index++)
            {
                if (fileList[index] != null)
                {
                    fileList[index].shutdown();
                    fileList[index] = null;
                }
            }
        }

        /// <summary>
        /// The handle is chosen, possibly growing the table, before the FileEntry is built; if that
        /// constructor throws, the slot stays free.
        /// </summary>
        public int openFile(string filename, int mode)
        {
            int newHandle = getNextId();
            FileEntry newEntry = new FileEntry(filename, mode, newHandle);
            fileList[newHandle] = newEntry;

            return newHandle;
        }

        public void closeFile(int handle)
        {
            if (handle >= 0 && handle < fileList.Length && fileList[handle] != null)
            {
                fileList[handle].shutdown();
                fileList[handle] = null;
            }
        }

        public bool endOfFile(int handle)
        {
            if (handle < 0 || handle >= fileList.Length || fileList[handle] == null || fileList[handle].endOfFile())
                return true;

            return false;
        }

        public string readLine(int handle)
        {
            if (handle >= 0 && handle < fileList.Length && fileList[handle] != null)
            {
                return fileList[handle].readLine();
            }
            return "";
        }

        public void writeLine(int handle, string str)
        {
            if (handle >= 0 && handle < fileList.Length && fileList[handle] != null)
            {
                fileList[handle].writeLine(str);
            }
            return;
        }

        /// <summary>
        /// Linear scan for the first null slot. When all 16 slots are taken it returns 16, the old
        /// length, and doubles the table to 32, so the new handle is the first slot of the added
        /// half.
        /// </summary>
        private int getNextId()
        {
            int index;

            for (index = 0; index < fileList.Length && fileList[index] != null; index++)
                ;
            if (index < fileList.Length)
                return index;

            int returnVal = fileList.Length; // this should equal old_fileTableSize
            growTable();
            return returnVal;
        }

        // Dynamically grows the file list as more files are added and
        // all the entries are taken.
        private bool growTable()
        {
            FileEntry[] newFileList = new FileEntry[fileList.Length * 2];
            // fileTableSize must be doubled before the loop, which runs over the new length and
            // uses the old length to tell copied slots from new ones.
            fileTableSize = fileTableSize * 2;

            for (int index = 0; index < fileTableSize; index++)
            {
                if (index < fileList.Length)
                {
                    newFileList[index] = fileList[index];
                    fileList[index] = null;
                }
                else
                {
                    newFileList[index] = null;
                }
            }

            fileList = newFileList;
            return true;
        }
    }
}

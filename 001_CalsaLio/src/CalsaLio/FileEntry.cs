using System;
using CalsaLio;
using System.IO;

namespace CalsaLio
{
    /**
     * used for storing file entries in a FileTable
     */
    public class FileEntry
    {

        // valid file modes 
        public static int READ_ONLY = 1, READ_WRITE = 2, CREATE_IF_NONEXISTANT = 4, TRUNCATE_IF_EXISTS = 8;

        // the file object
        private FileInfo theFile;

        // the file mode
        private int mode;

        // the interface used for read (if any)
        private StreamReader readInterface;

        // the interface used for write (if any)
        private StreamWriter writeInterface;

        // has the end of file been found - operating on strings avoids exception for readLine()
        private bool endFound;

        // used by readLine to determine end of file
        private string cachedLine;

        // the file handle number
        private int handle;

        /**
         * constructor
         * @param String fileName - the name of the file
         * @param int mode - the file open mode
         */
        public FileEntry(String fileName, int mode, int handle)
        {

            // create the interface
            this.theFile = new FileInfo(fileName);

            // set the handle
            this.handle = handle;

            // Holds a line read ahead by endOfFile until readLine hands it out.
            cachedLine = null;

            // store the file mode
            this.mode = mode;

            // check the validity of the file mode
            if (mode != 1 && mode != 2 && mode != 6 && mode != 10 && mode != 14)
            {
                Env.error(Messages.INVALID_FILE_MODE, "mode " + mode);
            }

            // check existance
            if (!theFile.Exists)
            {
                // see if we create it
                if ((mode & CREATE_IF_NONEXISTANT) == CREATE_IF_NONEXISTANT)
                {
                    // FileInfo.Create returns an open stream, which is closed so the streams
                    // opened below can reach the file.
                    this.theFile.Create().Close();
                }
                else
                {
                    // no - error!
                    Env.error(193);
                }
            }

            // create the write interface if READ_WRITE is set
            this.writeInterface = null;
            // Read-only modes never get a writer, so writeLine reports FILE_ACCESS for them.
            if (this.isReadWrite())
            {
                // delete the file if TRUNCATE_IF_EXISTS
                if ((mode & TRUNCATE_IF_EXISTS) == TRUNCATE_IF_EXISTS)
                {
                    // Deleting and recreating leaves an empty file before the append stream is
                    // opened.
                    this.theFile.Delete();
                    this.theFile.Create().Close();
                }
                // Append starts writing at the end of the file. FileShare.ReadWrite lets the
                // reader below open the same file alongside this writer.
                this.writeInterface = new StreamWriter(new FileStream(fileName, FileMode.Append, FileAccess.Write, FileShare.ReadWrite));
            }

            // try to create the read interface
            this.endFound = false;
            // The reader is always opened, in every mode, and starts at the beginning of the file.
            this.readInterface = new StreamReader(new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite));

            // done
        }

        // handle setter
        public void setHandle(int i)
        {
            this.handle = i;
        }

        // handle getter
        public int getHandle()
        {
            return this.handle;
        }

        // toString
        public string toString()
        {
            string s = "";
            s = this.theFile.FullName + " [ ";
            // Each set flag adds its text, so mode 14 prints "Read/Write + Create + Truncate".
            if ((this.mode & READ_ONLY) > 0) s += "Read Only ";
            if ((this.mode & READ_WRITE) > 0) s += "Read/Write ";
            if ((this.mode & CREATE_IF_NONEXISTANT) > 0) s += "+ Create ";
            if ((this.mode & TRUNCATE_IF_EXISTS) > 0) s += "+ Truncate ";
            s += "]";
            return s;
        }

        /**
         * is the open flags READ_ONLY
         * @return boolean - TRUE/FALSE
         */
        public bool isReadOnly()
        {
            return (this.mode & READ_ONLY) == READ_ONLY;
        }

        /**
         * is the open flags READ_WRITE
         * @return boolean - TRUE/FALSE
         */
        public bool isReadWrite()
        {
            return (this.mode & READ_WRITE) == READ_WRITE;
        }

        /**
         * read a line from the file - returns "" when eof found
         * @return String - the line read (or "" for end of file)
         */
        public string readLine()
        {
            // if we have already had the end - return "" and do nothing
            if (this.endFound == true) return "";

            // if we cached a line when checking eof -> get it and return it
            string theLine;
            // Returns the line prefetched by endOfFile, so that look-ahead does not lose a line.
            if (this.cachedLine != null)
            {
                theLine = this.cachedLine;
                this.cachedLine = null;
                return theLine;
            }

            // read it from the file
            theLine = this.readInterface.ReadLine();

            // check for null eof
            if (theLine == null)
            {
                // An empty line and end of file both return "". Once endFound is set, later calls
                // skip the reader.
                this.endFound = true;
                theLine = "";
            }
            return theLine;
        }

        /**
         * write a string to the file
         * @param String str - the string to write
         */
        public void writeLine(String str)
        {
            // check write ok
            if (this.isReadWrite() == true)
            {
                this.writeInterface.WriteLine(str);
            }
            else
            {
                Env.error(Messages.FILE_ACCESS, this.theFile.FullName);
            }
        }

        // is the end of the file reached ?
        public bool endOfFile()
        {
            // known eof
            if (this.endFound == true) return true;

            // not known - if never opened return eof
            if (this.readInterface == null) return true;

            // try a read operation and cache it
            this.cachedLine = this.readLine();

            // if eof -> we now know eof
            if (this.endFound == true)
            {
                // The "" from readLine at end of file is not a real line, so it is not cached.
                this.cachedLine = null;
                return true;
            }
            return false;
        }

        // shutdown this entry
        public void shutdown()
        {
            // close read interface (if it exists)
            if (this.readInterface != null)
            {
                // The reference is nulled so that endOfFile reports true after shutdown and a
                // second shutdown skips the close.
                this.readInterface.Close();
                this.readInterface = null;
            }

            // close the write interface (if it exists)
            if (this.writeInterface != null)
            {
                this.writeInterface.Close();
                this.writeInterface = null;
            }

            // clean up
            this.mode = 0;
            // Mode 0 clears every flag, so isReadOnly and isReadWrite both report false.
            this.theFile = null;

            // done
        }
    }
}

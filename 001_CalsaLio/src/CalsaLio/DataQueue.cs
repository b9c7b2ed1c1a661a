using System;
using System.Collections.Generic;
using System.Linq;
using CalsaLio;

namespace CalsaLio
{
    /**
     * the DataQueue class
     * 
     * this class is the object that holds and manages the DATA lines
     * that are contained within a compiled module
     */
    public class DataQueue
    {
        // the data itself - a linked list of lines
        private LinkedList<DataLine> q;

        // the lineIndex - references into the linked list so that we can SETLINE (DATA) and RESTORE directly
        private int[] lineIndex;

        // the current queue position
        private int currentIndex;

        // the current item in the current line
        private int currentItem;

        /**
         * constructor
         */
        public DataQueue()
        {
            this.clear();
            this.lineIndex = null;
        }

        /**
         * create a copy of this DataQueue
         * @return DataQueue - the copy
         */
        public DataQueue copy()
        {
            DataQueue dq = new DataQueue();
            dq.currentIndex = this.currentIndex;
            dq.currentItem = this.currentItem;
            dq.lineIndex = this.lineIndex == null ? null : (int[])this.lineIndex.Clone();
            dq.q = new LinkedList<DataLine>();
            for (int i = 0; i < this.q.Count; i++)
            {
                dq.q.AddLast(q.ElementAt(i));
            }
            return dq;
        }

        /**
         * set the queue object directly 
         * @param LinkedList<DataLine> q - the queue
         */
        public void setQ(LinkedList<DataLine> q)
        {

            // set it
            this.q = q;

            // reset the lineIndex - so that we know it needs rebuilding
            this.lineIndex = null;
        }

        /**
         * get the Q object
         * @return LinkedList<DataLine> q - the queue object
         */
        public LinkedList<DataLine> getQ()
        {
            return this.q;
        }

        /**
         * clear the queue out - called when a module is cleared
         */
        public void clear()
        {
            this.q = new LinkedList<DataLine>();
            this.lineIndex = null;
            this.currentIndex = 0;
            this.currentItem = 0;
        }

        /**
         * add a DataLine to the data queue 
         * @param lineNum - the basic line number
         * @param value - the array of values
         */
        public void addDataLine(int lineNumber, Value[] value)
        {
            if (value != null)
            {
                DataLine dl = new DataLine();
                dl.lineNumber = lineNumber;
                dl.data = value;
                q.AddLast(dl);
            }
            this.lineIndex = null;
            this.currentIndex = 0;
            this.currentItem = 0;
        }

        /**
         * restore - point the queue at the start
         */
        public void restore()
        {

            // do we need to hash the lines ?
            if (this.lineIndex == null)
            {
                this.hashLines();
            }

            // restore to the start
            this.currentIndex = 0;
            this.currentItem = 0;
        }

        /**
         * setLine - point the queue at the specified line number
         * @param lineNum - the line number in basic
         */
        public void setLine(int lineNum)
        {
            // do we need to hash the lines ?
            if (this.lineIndex == null)
            {
                this.hashLines();
            }

            // set it
            if (lineNum < this.lineIndex.Length && this.lineIndex[lineNum] >= 0)
            {
                this.currentIndex = this.lineIndex[lineNum];
                this.currentItem = 0;
            }
            else
            {
                Env.error(Messages.NO_DATA_LINE, "line " + lineNum);
            }
            // done
        }

        /**
         * read the next item from the queue
         * @return Value - the item read
         */
        public Value read()
        {
            if (q.Count == 0)
            {
                Env.error(Messages.DATA_FINISHED);
            }
            DataLine dataLine = q.ElementAt(this.currentIndex);
            if (this.currentItem >= dataLine.data.Length)
            {
                this.currentIndex++;
                this.currentItem = 0;
                if (this.currentIndex >= q.Count)
                {
                    Env.error(Messages.DATA_FINISHED);
                }
                dataLine = q.ElementAt(this.currentIndex);
            }
            Value res = dataLine.data[this.currentItem];
            this.currentItem++;
            return res;
        }


        // hash the queue by creating the lineIndex
        private void hashLines()
        {

            // find the number of lines
            int numLines = -1;
            foreach (DataLine dl in this.q)
            {
                if (dl.lineNumber > numLines) numLines = dl.lineNumber;
            }

            // build the table
            this.lineIndex = new int[numLines + 1];
            for (int i = 0; i < this.lineIndex.Length; i++) this.lineIndex[i] = -1;
            for (int i = 0; i < this.q.Count; i++) this.lineIndex[ this.q.ElementAt(i).lineNumber] = i;

            // output for debug
            if (RenroNor.Output.DebugLevel > 0)
            {
                RenroNor.Output.debug("DATA queue hashtable:", RenroNor.Output.OUTPUT_CONSOLE);
                for (int i = 0; i < this.lineIndex.Length; i++)
                {
                    if (this.lineIndex[i] != -1) RenroNor.Output.debug("index[" + i + "]=" + this.lineIndex[i], RenroNor.Output.OUTPUT_CONSOLE);
                }
            }
        }
    }
}

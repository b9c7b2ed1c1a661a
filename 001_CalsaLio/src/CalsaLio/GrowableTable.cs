using System;

namespace CalsaLio
{
    /**
     * this class defines a general table that is backed by an array, but
     * that is dynamically growable.  The runtime and module classes use this
     * to store their information - it make cleanup easy for a module when it
     * is cleaned up at runtime
     */
    public class GrowableTable<Type>  where Type : class, new()
    {
        // the underlying array
        private Type[] tableArray;
        public Type[] TableArray { get { return tableArray; } }

        // size control
        private int tableSize = 32;

        public GrowableTable()
        {
            // default constructor
            tableArray = new Type[tableSize];

            // set all elements to null
            for (int i = 0; i < tableArray.Length; i++)
            {
                tableArray[i] = null;
            }
        }

        public GrowableTable(int size)
        {
            // size specified constructor
            tableArray = new Type[size];

            // set all elements to null
            for (int i = 0; i < tableArray.Length; i++)
            {
                tableArray[i] = null;
            }
            tableSize = size;
        }

        /**
         * get the next vacant element of the array (where object is null)
         * @return int - the index
         */
        public int getNextAvailableIndex()
        {
            // search for an empty element
            while (true)
            {
                for (int i = 0; i < tableArray.Length; i++)
                {
                    if (tableArray[i] == null)
                    {
                        return i;
                    }
                }
                this.growTable();
            }
        }


        /**
         * add an object to the index specified
         * @param int index - the index
         * @param Object val - the object to add
         */
        public void add(int index, Type val)
        {
            while (index >= this.tableArray.Length)
                this.growTable();
            this.tableArray[index] = val;
        }


        /**
         * clear the table
         */
        public void clear()
        {
            for (int i = 0; i < tableArray.Length; i++)
            {
                tableArray[i] = null;
            }
        }


        /**
         * delete an object at a specified index
         * @param int index - the index
         */
        public void delete(int index)
        {
            if (index < tableArray.Length)
            {
                tableArray[index] = null;
            }
        }


        /**
         * get the table element at the specified index
         * @param int index - the index
         * @return Object - the element at the index (or null if it does not exist)
         */
        public Type get(int index)
        {
            if (index < tableArray.Length)
            {
                return tableArray[index];
            }
            return null;
        }

        /**
         * get the table element at the specified index, creating it if it does not exist
         * @param int index - the index
         * @return Object - the element at the index
         */
        public Type getOrAdd(int index)
        {
            Type val = null;
            if (index < tableArray.Length)
            {
                val = tableArray[index];
            }
            else
            {
                while (index >= tableArray.Length)
                    growTable();
            }
            if (val == null)
            {
                val = new Type();
                tableArray[index] = val;
            }
            return val;
        }

        // internal utility method to double the size of the underlying array
        private void growTable()
        {
            tableSize *= 2;
            Type[] tmp = new Type[tableSize];
            for (int i = 0; i < tableSize; i++)
            {
                if (i < tableArray.Length)
                    tmp[i] = tableArray[i];
                else
                    tmp[i] = null;
            }
            this.tableArray = tmp;
        }
    }
}

using System.Collections.Generic;
using System.Linq;

namespace CalsaLio
{
    /**
     * this class implements a linked list that is
     * still indexed as an array
     */
    public class IndexableLinkedList<T>
    {
        // the list which holds the data
        private LinkedList<T> list;

        /** get/set the linked list */
        public LinkedList<T> List
        {
            get { return this.list; }
            set { this.list = value; }
        }

        public int Count {
            get { return this.list.Count; }
        }

        public T[] ToArray
        {
            get { return this.list.ToArray(); }
        }

        // constructor
        public IndexableLinkedList()
        {
            this.list = new LinkedList<T>();
        }

        // insert a value at a specified index
        public void insertAt(int index, T value)
        {
            LinkedList<T> tmp = new LinkedList<T>();
            for (int i = 0; i < index; i++)
            {
                tmp.AddLast(list.ElementAt(i));
            }
            tmp.AddLast(value);
            for (int i = index; i < list.Count; i++)
            {
                tmp.AddLast(list.ElementAt(i));
            }
            this.list = tmp;
        }

        // set a value at a specified index
        public void setAt(int index, T value)
        {
            LinkedList<T> tmp = new LinkedList<T>();
            for (int i = 0; i < index; i++)
            {
                tmp.AddLast(list.ElementAt(i));
            }
            tmp.AddLast(value);
            for (int i = index + 1; i < list.Count; i++)
            {
                tmp.AddLast(list.ElementAt(i));
            }
            this.list = tmp;
        }

        // remove the element at <index>
        public void removeAt(int index)
        {
            LinkedList<T> tmp = new LinkedList<T>();
            for (int i = 0; i < index; i++)
            {
                tmp.AddLast(list.ElementAt(i));
            }
            for (int i = index + 1; i < list.Count; i++)
            {
                tmp.AddLast(list.ElementAt(i));
            }
            this.list = tmp;
        }
    }

}

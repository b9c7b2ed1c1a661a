/*
 * Keeps CodeRef entries as a last-in-first-out stack whose top is the first node of a linked list:
 * push adds at the front, and pop and peek read from the front.
 */
using System.Collections.Generic;
using System.Linq;

namespace CalsaLio
{
    public class Stack
    {
		// Stack list property
		private LinkedList<CodeRef> stack;
		public LinkedList<CodeRef> StackList
		{
		    get { return stack; }
		    set { this.stack = value; }
		}

        public Stack()
        {
            this.stack = new LinkedList<CodeRef>();
        }

		public Stack copy()
		{
			// The copy has its own list in the same order but holds the same CodeRef objects, so
			// both stacks share their entries.
			LinkedList<CodeRef> stk = new LinkedList<CodeRef>();
			for(int q = 0; q < stack.Count; q++)
			{
				stk.AddLast(this.stack.ElementAt(q));
			}
			Stack result = new Stack();
			result.stack = stk;
			return result;
		}

		public void push(CodeRef codeRef)
		{
			stack.AddFirst(codeRef);
		}

		public bool isEmpty()
		{
			// The setter can replace the list with null, which counts as empty here.
			if(stack == null) return true;
			else if(stack.Count == 0) return true;
			else return false;
		}

		public CodeRef pop()
		{
			if(stack.Count > 0)
			{
				CodeRef p = stack.First();
				stack.RemoveFirst();
				return p;
			}
			else Env.error(22); // Trying to pop an empty stack
			return null;
		}

		public CodeRef peek()
		{
			if(stack.Count > 0) return stack.First();
			Env.error(22);
			return null;
		}

		public string toString()
		{
			string str = "";
			for(int q = 0; q < stack.Count; q++) str = str + stack.ElementAt(q).toString()+"\n";
			return str;
		}
    }
}

/*
 * Keeps a stack of class references in an array that doubles in length whenever a push finds it
 * full. One pointer is both the next free slot and the count, popped slots are set back to null,
 * and popping or peeking at an empty stack is reported through Env.error.
 */
using System;
using System.Linq;

namespace CalsaLio
{
    public class GrowableStack<Type> where Type : class
    {
        private Type[] stack;
        /// <summary>
        /// Current array length; growStack doubles it, so the default size goes 32, 64, 128.
        /// </summary>
        private int stackSize = 32;
        private int stackPointer;

        /// <summary>
        /// Hands out the backing array itself, so slots at or above Size hold null or, after reset,
        /// old entries.
        /// </summary>
        public Type[] StackArray
        {
            get { return stack; }
        }

        public int Size
        {
            get { return stackPointer; }
        }

        public GrowableStack()
        {
            stack = new Type[stackSize];
            for (int i = 0; i < stack.Length; i++)
                stack[i] = null;
            stackPointer = 0;
        }

        public GrowableStack(int size)
        {
            stack = new Type[size];
            for (int i = 0; i < stack.Length; i++)
                stack[i] = null;
            stackSize = size;
            stackPointer = 0;
        }

        public void discard(int num)
        {
            while (num-- > 0)
                pop();
        }

        /// <summary>
        /// Reads by absolute position from the bottom, with no check against Size.
        /// </summary>
        public Type peek(int index)
        {
            return stack[index];
        }

        public Type peekTop()
        {
            if (stackPointer == 0)
                Env.error(Env.INTERNAL_ERROR, "Attempting to peek at empty stack");
            return stack[stackPointer-1];
        }

        /// <summary>
        /// Unlike clear, leaves the old references in the array and only moves the pointer back to
        /// zero.
        /// </summary>
        public void reset()
        {
            stackPointer = 0;
        }

        public void push(Type value)
        {
            if (stackPointer >= stack.Length)
                growStack();
            stack[stackPointer++] = value;
        }

        public void clear()
        {
            for (int i = 0; i < stack.Length; i++)
                stack[i] = null;
            stackPointer = 0;
        }

        public Type pop()
        {
            if (stackPointer == 0)
                Env.error(Env.INTERNAL_ERROR, "Attempting to pop from empty stack");
            Type value = stack[--stackPointer];
            // Nulling the freed slot drops the stack's reference to the popped object.
            stack[stackPointer] = null;
            return value;
        }

        private void growStack()
        {
            stackSize = stackSize << 1;
            Type[] newStack = new Type[stackSize];
            for (int i = 0; i < stackSize; i++)
            {
                if (i < stack.Length)
                    newStack[i] = stack[i];
                else
                    newStack[i] = null;
            }
            stack = newStack;
        }

    }
}

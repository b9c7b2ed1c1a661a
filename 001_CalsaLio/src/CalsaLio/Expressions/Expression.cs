/*
 * Wraps an expression stored in postfix (Reverse Polish) order as an array of Shunt items and
 * answers questions about its final item, which in postfix order is the outermost operation of the
 * whole expression. numParameters reads the argument count that sits just before a function or
 * parameterised call. toString rebuilds a fully parenthesised infix string by feeding the items
 * through a string stack in doRPNtoInfix, with getShuntText turning single operands into text.
 * Every query indexes from the cached last position, so the array must be non-empty.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using RenroNor;

using Output = RenroNor.Output;

namespace CalsaLio.Expressions
{
	public class Expression
	{ 
        /// <summary>
        /// Index of the final Shunt, computed once in the constructor; replacing the public array
        /// afterwards does not recompute it.
        /// </summary>
        int last;
        public Shunt[] expression;

        public Expression(Shunt[] expression)
		{
            this.expression = expression;
            last = expression.Length - 1;
		}
		
		/// <summary>
		/// In postfix order the last item is the root of the expression tree, so this and the is...
		/// methods classify the whole expression by that one item.
		/// </summary>
		public Shunt getLast()
		{
            return expression[last];
		}

        public bool isIdentifier()
        {
            return expression[last].operation == Shunt.S_IDENTIFIER;
        }

        public string getIdentifier()
        {
            return expression[last].name;
        }

        public bool isFunction()
        {
            return expression[last].operation == Shunt.S_FUNCTION;
        }

        public bool isParameterised()
        {
            return expression[last].operation == Shunt.S_PARAMETERISED;
        }

        public bool isArray()
        {
            return expression[last].operation == Shunt.S_MKARRAY;
        }

        public bool isLiteral()
        {
            return expression[last].operation == Shunt.S_VALUE;
        }

        /// <summary>
        /// Gets the argument count of a call from the integer literal just before it; for items x,
        /// y, 2, F with F a function the result is 2. It returns -1 for fewer than two items, for
        /// an expression that does not end in a call, or when the preceding item is not an integer
        /// value.
        /// </summary>
        public int numParameters()
        {
            if (expression.Length < 2)
                return -1;

            if( ! ( isFunction() || isParameterised() ) )
                return -1;

            Shunt lastShunt = expression[last - 1];
            if (lastShunt.operation != Shunt.S_VALUE)
                return -1;

            if (lastShunt.value == null)
                return -1;

            if (lastShunt.value.isInteger() == false)
                return -1;

            return lastShunt.value.getInteger();

        }

        /// <summary>
        /// The "NULL_EXPRESSION" text only appears if the public array has been set to null after
        /// construction, since the constructor reads its Length.
        /// </summary>
        public string toString()
        {
            if (expression == null)
                return "NULL_EXPRESSION";

            return doRPNtoInfix(this);
        }

        /// <summary>
        /// Identifier, function and parameterised items give their name unchanged, string values
        /// are wrapped in double quotes, and other values use convertToString. Any other operation,
        /// or a value whose access throws, gives the "**ERROR**" marker.
        /// </summary>
        private static string getShuntText(Shunt shunt)
        {
            if (shunt.operation == Shunt.S_IDENTIFIER || shunt.operation == Shunt.S_FUNCTION
                || shunt.operation == Shunt.S_PARAMETERISED)
            {
                return shunt.name;
            }

            if( shunt.operation == Shunt.S_VALUE )
            {
                // Exceptions raised here, including a null value being dereferenced, are swallowed
                // so that the marker below is returned instead.
                try
                {
                    if (shunt.value.isString())
                    {
                        return "\"" + shunt.value.getString() + "\"";
                    }
                    else
                    {
                        return shunt.value.convertToString();
                    }
                }
                catch (Exception)
                {
                }
            }

            return "**ERROR**";
        }

        // Generates text version of Reverse Polish Notation expressions
		static string doRPNtoInfix( Expression exp )
		{
            string returnValue = null;
            string left = null;
            string right = null;
            string argumentList = "";
            int numArguments = -1;
			
            int index = 0;
            int expLength = exp.expression.Length;
			
            // The LinkedList acts as a stack: AddLast pushes, Last() peeks and RemoveLast pops.
            LinkedList<string> stack = new LinkedList<string>();
            Shunt[] expression = exp.expression;
			
            while (index < expLength)
			{
                Shunt shuntItem = expression[index++];

                switch (shuntItem.operation)
                {
                    case Shunt.S_IDENTIFIER:
                        stack.AddLast(getShuntText(shuntItem));
                        break;

                    case Shunt.S_VALUE:
                        stack.AddLast(getShuntText(shuntItem));
                        break;

                    // A dereference is shown as the left operand applied to the right, each part
                    // in its own parentheses.
                    case Shunt.S_DEREF:
                        right = stack.Last();
                        stack.RemoveLast();
                        left = stack.Last();
                        stack.RemoveLast();
                        stack.AddLast("( ( " + left + " )( " + right + " ) )");
                        break;

                    case Shunt.S_BITWISE_AND: // &
                        right = stack.Last();
                        stack.RemoveLast();
                        left = stack.Last();
                        stack.RemoveLast();
                        stack.AddLast("( " + left + " & " + right + " )");
                        break;

                    case Shunt.S_BITWISE_OR: // | 
                        right = stack.Last();
                        stack.RemoveLast();
                        left = stack.Last();
                        stack.RemoveLast();
                        stack.AddLast("( " + left + " | " + right + " )");
                        break;

                    case Shunt.S_BITWISE_XOR: // ^  
                        right = stack.Last();
                        stack.RemoveLast();
                        left = stack.Last();
                        stack.RemoveLast();
                        stack.AddLast("( " + left + " ^ " + right + " )");
                        break;

                    case Shunt.S_MINUS: // - 
                        right = stack.Last();
                        stack.RemoveLast();
                        left = stack.Last();
                        stack.RemoveLast();
                        stack.AddLast("( " + left + " - " + right + " )");
                        break;

                    case Shunt.S_PLUS: // +  
                        right = stack.Last();
                        stack.RemoveLast();
                        left = stack.Last();
                        stack.RemoveLast();
                        stack.AddLast("( " + left + " + " + right + " )");
                        break;

                    case Shunt.S_TIMES: // * 
                        right = stack.Last();
                        stack.RemoveLast();
                        left = stack.Last();
                        stack.RemoveLast();
                        stack.AddLast("( " + left + " * " + right + " )");
                        break;

                    case Shunt.S_DIVIDE: // / 
                        right = stack.Last();
                        stack.RemoveLast();
                        left = stack.Last();
                        stack.RemoveLast();
                        stack.AddLast("( " + left + " / " + right + " )");
                        break;

                    case Shunt.S_MOD: // %  
                        right = stack.Last();
                        stack.RemoveLast();
                        left = stack.Last();
                        stack.RemoveLast();
                        stack.AddLast("( " + left + " % " + right + " )");
                        break;

                    case Shunt.S_POWER: // **
                        right = stack.Last();
                        stack.RemoveLast();
                        left = stack.Last();
                        stack.RemoveLast();
                        stack.AddLast("( " + left + " ** " + right + " )");
                        break;

                    // Unary minus pops only one operand.
                    case Shunt.S_UNARY_MINUS:
                        right = stack.Last();
                        stack.RemoveLast();
                        stack.AddLast("( - " + right + " )");
                        break;

                    // The top of the stack is the element count as text, and int.Parse throws if
                    // it is not an integer. Elements are popped last-first and prepended,
                    // restoring source order: with 1, 2, 3, "3" on the stack the result is " [ 1,
                    // 2, 3 ] ". There is no zero-count branch, so one element is always taken.
                    case Shunt.S_MKARRAY:
                        numArguments = int.Parse(stack.Last());
                        stack.RemoveLast();
                        argumentList = stack.Last() + " ] ";
                        stack.RemoveLast();
                        for (int argIndex = 1; argIndex < numArguments; argIndex++)
                        {
                            argumentList = stack.Last() + ", " + argumentList;
                            stack.RemoveLast();
                        }
                        stack.AddLast(" [ " + argumentList);
                        break;

                    // The same count-then-arguments layout as arrays, but a count of zero gives
                    // "name()" without popping any argument.
                    case Shunt.S_PARAMETERISED:

                        numArguments = int.Parse(stack.Last());
                        stack.RemoveLast();
                        if (numArguments > 0)
                        {
                            argumentList = stack.Last() + " ) ";
                            stack.RemoveLast();
                            for (int argIndex = 1; argIndex < numArguments; argIndex++)
                            {
                                argumentList = stack.Last() + ", " + argumentList;
                                stack.RemoveLast();
                            }
                            stack.AddLast(shuntItem.name + "( " + argumentList);
                        }
                        else
                        {
                            stack.AddLast(shuntItem.name + "()");
                        }
                        break;

                    case Shunt.S_FUNCTION:  

                        // Function names are upper-cased in the output, while parameterised names
                        // keep their written case.
                        string functionName = shuntItem.name.ToUpper();
                        numArguments = int.Parse(stack.Last());
                        stack.RemoveLast();
                        if (numArguments > 0)
                        {
                            argumentList = stack.Last() + " ) ";
                            stack.RemoveLast();
                            for (int argIndex = 1; argIndex < numArguments; argIndex++)
                            {
                                argumentList = stack.Last() + ", " + argumentList;
                                stack.RemoveLast();
                            }
                            stack.AddLast(functionName + "( " + argumentList);
                        }
                        else
                        {
                            stack.AddLast(functionName + "()");
                        }
                        break;

                    default:
                        // An unknown operation only logs a warning and pushes nothing, so later
                        // operators may find too few entries on the stack.
                        Output.warning("Unknown symbol in expression:" + shuntItem.operation);
                        break;
                }
			}
			
            // The result is read from the front of the list, the bottom of the stack; for a
            // well-formed expression it is the only entry left, and an empty array makes First()
            // throw.
            returnValue = stack.First();
            stack.RemoveFirst();
            return returnValue;
		}
	}
}

using System;
using System.Linq;
using System.Collections.Generic;
using RenroNor;

using Output = RenroNor.Output;

namespace CalsaLio.Expressions
{
	public class Expression
	{ 
        int last;
        public Shunt[] expression;

        public Expression(Shunt[] expression)
		{
            this.expression = expression;
            last = expression.Length - 1;
		}
		
		public Shunt getLast()
		{
            return expression[last];
		}

        public bool isIdentifier()
        {
            return expression[last].operation == 13;
        }

        public string getIdentifier()
        {
            return expression[last].name;
        }

        public bool isFunction()
        {
            return expression[last].operation == 11;
        }

        public bool isParameterised()
        {
            return expression[last].operation == 18;
        }

        public bool isArray()
        {
            return expression[last].operation == 16;
        }

        public bool isLiteral()
        {
            return expression[last].operation == 12;
        }

        public int numParameters()
        {
            if (expression.Length < 2)
                return -1;

            if( ! ( isFunction() || isParameterised() ) )
                return -1;

            Shunt lastShunt = expression[last - 1];
            if (lastShunt.operation != 12)
                return -1;

            if (lastShunt.value == null)
                return -1;

            if (lastShunt.value.isInteger() == false)
                return -1;

            return lastShunt.value.getInteger();

        }

        public string toString()
        {
            if (expression == null)
                return "NULL_EXPRESSION";

            return doRPNtoInfix(this);
        }

        private static string getShuntText(Shunt shunt)
        {
            if (shunt.operation == 13 || shunt.operation == 11
                || shunt.operation == 18)
            {
                return shunt.name;
            }

            if( shunt.operation == 12 )
            {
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
			
            LinkedList<string> stack = new LinkedList<string>();
            Shunt[] expression = exp.expression;
			
            while (index < expLength)
			{
                Shunt shuntItem = expression[index++];

                switch (shuntItem.operation)
                {
                    case 13:
                        stack.AddLast(getShuntText(shuntItem));
                        break;

                    case 12:
                        stack.AddLast(getShuntText(shuntItem));
                        break;

                    case 19:
                        right = stack.Last();
                        stack.RemoveLast();
                        left = stack.Last();
                        stack.RemoveLast();
                        stack.AddLast("( ( " + left + " )( " + right + " ) )");
                        break;

                    case 1: // &
                        right = stack.Last();
                        stack.RemoveLast();
                        left = stack.Last();
                        stack.RemoveLast();
                        stack.AddLast("( " + left + " & " + right + " )");
                        break;

                    case 3: // | 
                        right = stack.Last();
                        stack.RemoveLast();
                        left = stack.Last();
                        stack.RemoveLast();
                        stack.AddLast("( " + left + " | " + right + " )");
                        break;

                    case 4: // ^  
                        right = stack.Last();
                        stack.RemoveLast();
                        left = stack.Last();
                        stack.RemoveLast();
                        stack.AddLast("( " + left + " ^ " + right + " )");
                        break;

                    case 6: // - 
                        right = stack.Last();
                        stack.RemoveLast();
                        left = stack.Last();
                        stack.RemoveLast();
                        stack.AddLast("( " + left + " - " + right + " )");
                        break;

                    case 5: // +  
                        right = stack.Last();
                        stack.RemoveLast();
                        left = stack.Last();
                        stack.RemoveLast();
                        stack.AddLast("( " + left + " + " + right + " )");
                        break;

                    case 7: // * 
                        right = stack.Last();
                        stack.RemoveLast();
                        left = stack.Last();
                        stack.RemoveLast();
                        stack.AddLast("( " + left + " * " + right + " )");
                        break;

                    case 8: // / 
                        right = stack.Last();
                        stack.RemoveLast();
                        left = stack.Last();
                        stack.RemoveLast();
                        stack.AddLast("( " + left + " / " + right + " )");
                        break;

                    case 9: // %  
                        right = stack.Last();
                        stack.RemoveLast();
                        left = stack.Last();
                        stack.RemoveLast();
                        stack.AddLast("( " + left + " % " + right + " )");
                        break;

                    case 10: // **
                        right = stack.Last();
                        stack.RemoveLast();
                        left = stack.Last();
                        stack.RemoveLast();
                        stack.AddLast("( " + left + " ** " + right + " )");
                        break;

                    case 17:
                        right = stack.Last();
                        stack.RemoveLast();
                        stack.AddLast("( - " + right + " )");
                        break;

                    case 16:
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

                    case 18:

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

                    case 11:  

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
                        Output.warning("Unknown symbol in expression:" + shuntItem.operation);
                        break;
                }
			}
			
            returnValue = stack.First();
            stack.RemoveFirst();
            return returnValue;
		}
	}
}

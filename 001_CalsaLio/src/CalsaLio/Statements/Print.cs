/*
 * Parse-tree node for a PRINT statement: a list of expressions plus a flag for whether output ends
 * with a new line. toString rebuilds the source text, separating items with commas and appending "
 * ;" when the new line is suppressed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CalsaLio.Expressions;

namespace CalsaLio.Statements
{
    public class Print : LineUnit
    {
        private bool newLineAtEnd;
        private LinkedList<Expression> expressions;

        public bool NewLineAtEnd { get { return newLineAtEnd; } set { newLineAtEnd = value; } }
        public LinkedList<Expression> Expressions { get { return expressions; } set { expressions = value; } }

        /// <summary>
        /// Default constructor.
        /// </summary>
        public Print()
        {
            setPrimaryOp(Op.PRINT_TOKEN);
            // By default a PRINT ends its output with a new line and has no expressions.
            newLineAtEnd = true;
            expressions = null;
        } // end constructor

        /// <summary>
        /// Constructor.
        /// </summary>
        public Print(bool newLineAtEnd, LinkedList<Expression> expressions)
        {
            setPrimaryOp(Op.PRINT_TOKEN);
            this.newLineAtEnd = newLineAtEnd;
            this.expressions = expressions;
        } // end constructor

        /// <summary>
        /// Convert parse tree into a string.
        /// </summary>
        /// <returns>the string</returns>
        public override string toString()
        {
            string returnValue = "PRINT ";

            // A null list prints as just "PRINT " with its trailing space.
            if (expressions != null)
            {
                for (int x = 0; x < expressions.Count; x++)
                {
                    returnValue += expressions.ElementAt(x).toString();
                    // The separator is skipped after the last item, so expressions A and B with
                    // newLineAtEnd false give "PRINT A, B ;".
                    if (x < expressions.Count - 1)
                        returnValue += ", ";
                }
            }

            if (!newLineAtEnd)
                returnValue += " ;";

            return returnValue;
        } // end toString
    } // end class
} // end namespace

using System;
using System.Collections.Generic;
using System.Linq;
using CalsaLio;
using CalsaLio.Expressions;

namespace CalsaLio.Statements
{
    /**
     * the INPUT statement class - INPUT ["prompt",] var, var, ...
     * - child class of LineUnit
     */
    public class Input : LineUnit
    {
        // the optional prompt (a string literal, first) and the variables
        private LinkedList<Expression> parameters;
        /// <summary>
        /// When a prompt is given it is the first item, so code that reads the variables has to
        /// step past it. The list keeps source order.
        /// </summary>
        public LinkedList<Expression> Parameters
        {
            get { return this.parameters; }
        }

        /**
         * constructor which specifies the parameters
         * @param LinkedList<Expression> parameters - prompt and variables
         */
        public Input(LinkedList<Expression> parameters)
        {
            this.setPrimaryOp(Op.INPUT_TOKEN);
            this.parameters = parameters;
        }

        // toString
        public override string toString()
        {
            String str = "INPUT";
            // Null or empty gives bare INPUT. Otherwise the items are joined with ", ", so a and b
            // give "INPUT a, b".
            if (parameters != null && parameters.Count > 0)
            {
                str += " ";
                for (int i = 0; i < parameters.Count; i++)
                {
                    str += parameters.ElementAt(i).toString();
                    if (i < parameters.Count - 1) str += ", ";
                }
            }
            return str;
        }
    }
}

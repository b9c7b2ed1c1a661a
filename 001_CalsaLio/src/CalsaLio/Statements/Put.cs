using System;
using System.Collections.Generic;
using System.Linq;
using CalsaLio;
using CalsaLio.Expressions;

namespace CalsaLio.Statements
{
    /**
     * the PUT statement class - PUT handle, expr, ... writes one line
     * per value to the file
     */
    public class Put : LineUnit
    {
        // the expression that produces the file number
        private Expression handle;
        public Expression Handle
        {
            get { return this.handle; }
            set { this.handle = value; }
        }

        // the expressions whose values are written
        private LinkedList<Expression> expressions;
        public LinkedList<Expression> Expressions
        {
            get { return this.expressions; }
            set { this.expressions = value; }
        }

        // no args - the handle and expressions are set afterwards
        public Put()
        {
            this.setPrimaryOp(Op.PUT_TOKEN);
            this.handle = null;
            this.expressions = null;
        }

        // toString
        public override string toString()
        {
            String str = "PUT " + this.handle.toString();
            if (this.expressions != null)
            {
                for (int i = 0; i < this.expressions.Count; i++)
                {
                    str += ", " + this.expressions.ElementAt(i).toString();
                }
            }
            return str;
        }
    }
}

/*
 * Represents a VOID statement with an optional list of expression operands, and turns it back into
 * source text by joining the operands with commas.
 */
using System;

using CalsaLio.Expressions;

namespace CalsaLio.Statements
{
    /// <summary>
    /// Summary description for Void.
    /// </summary>
    public class Void : LineUnit
    {
        private Expression[] expressions;

        public Expression[] Expressions
        {
            get { return expressions; }
            set { expressions = value; }
        }

        public Void()
            : base()
        {
            setPrimaryOp(Op.VOID_TOKEN);
        }

        public Void(Expression[] expressions)
            : base()
        {
            setPrimaryOp(Op.VOID_TOKEN);
            this.expressions = expressions;
        }

        public override string toString()
        {
            string str = "VOID";

            // A null array gives just "VOID", while an empty array gives "VOID " with a trailing
            // space.
            if (expressions == null)
                return str;

            str += " ";

            for (int i = 0; i < expressions.Length; i++)
            {
                str += expressions[i].toString();
                // The separator is skipped after the last operand, so operands A and B give "VOID
                // A, B".
                if (i < expressions.Length - 1)
                    str += ", ";
            }

            return str;
        }
    }
}

/*
 * Represents one comparison node of a parse tree: either two Expression operands joined by a
 * relational operator code, or a nested LogicalExpression shown in parentheses. The relop value
 * alone decides which form toString prints. Assigning through the Left, Right and Nested
 * properties clears the other form.
 */
using System;

namespace CalsaLio.Expressions
{
    /// <summary>
    /// BooleanExpression is a data node in the parse tree.
    /// </summary>
    public class BooleanExpression
    {
        // relops (>, <, <=, >=, !=,) | parentheses
        public const int BEX_UNDEFINED = 20;

        public const int BEX_RELOP_LT = 21;
        public const int BEX_RELOP_LE = 22;
        public const int BEX_RELOP_GT = 23;
        public const int BEX_RELOP_GE = 24;
        public const int BEX_RELOP_NE = 25;
        public const int BEX_RELOP_EQ = 26;
        public const int BEX_NESTED = 27; // a nested logical expression

        private Expression left;
        private Expression right;
        private LogicalExpression nested;
        private int relop;

        //---------------------------------------------------------------------
        // Manage fields.
        //---------------------------------------------------------------------

        public LogicalExpression Nested { get { return nested; } set { nested = value; left = null; right = null; } }

        /// <summary>
        /// Setting an operand drops the nested expression, and setting Nested drops both operands;
        /// Relop is left as it was, so it must be set separately to match the form.
        /// </summary>
        public Expression Left { get { return left; } set { left = value; nested = null; } }

        public Expression Right { get { return right; } set { right = value; nested = null; } }

        public int Relop { get { return relop; } set { relop = value; } }

        //---------------------------------------------------------------------
        // Constructor.
        //---------------------------------------------------------------------

        public BooleanExpression()
        {
            left = null;
            right = null;
            nested = null;
            relop = BEX_UNDEFINED;
        } // end constructor

        /// <summary>
        /// Unlike the property setters, this stores all four values as given, so both forms may be
        /// present; relop alone picks the one printed.
        /// </summary>
        public BooleanExpression(Expression left, Expression right, LogicalExpression nested, int relop)
        {
            this.left = left;
            this.right = right;
            this.relop = relop;
            this.nested = nested;
        }

        /// <summary>
        /// Convert parse tree into a string.
        /// </summary>
        public string toString()
        {
            // The nested and undefined cases return before the operands are read, since their left
            // and right may be null.
            if (relop == BEX_NESTED)
                return "( " + nested.toString() + " )";

            if (relop == BEX_UNDEFINED)
                return "UNDEFINED_BOOLEANEXPRESSION";

            string relopSymbol = "";

            // For example, BEX_RELOP_LE with operands printing as A and 5 gives "A <= 5"; NE
            // prints as "<>", and an unknown code such as 99 gives "A ?99? 5".
            switch (relop)
            {
                case BEX_RELOP_EQ: relopSymbol = " = "; break;
                case BEX_RELOP_LT: relopSymbol = " < "; break;
                case BEX_RELOP_LE: relopSymbol = " <= "; break;
                case BEX_RELOP_GT: relopSymbol = " > "; break;
                case BEX_RELOP_GE: relopSymbol = " >= "; break;
                case BEX_RELOP_NE: relopSymbol = " <> "; break;
                default: relopSymbol = " ?" + relop + "? "; break;
            }

            return left.toString() + relopSymbol + right.toString();
        } // end toString
    }
}

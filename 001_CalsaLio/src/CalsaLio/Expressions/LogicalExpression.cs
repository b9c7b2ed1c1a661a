using System;

namespace CalsaLio.Expressions
{
    /// <summary>
    /// LogicalExpression is a node of the condition tree of an IF statement:
    /// BEXPR  - just the BooleanExpression Left
    /// AND, OR, XOR - Left (a BooleanExpression) combined with Right (a LogicalExpression)
    /// NOT    - the negation of Right (a LogicalExpression)
    /// </summary>
    public class LogicalExpression
    {
        /// <summary>
        /// Stays UNDEFINED until the parser sets LogicalOp; toString then gives a placeholder
        /// instead of failing.
        /// </summary>
        public const int UNDEFINED = -1;    // not set yet

        public const int BEXPR = 0;         // a single BooleanExpression
        public const int AND = 1;
        public const int OR = 2;
        public const int XOR = 3;
        public const int NOT = 4;

        private int logicalOp;
        private BooleanExpression left;
        private LogicalExpression right;

        //---------------------------------------------------------------------
        // Manage fields.
        //---------------------------------------------------------------------

        public int LogicalOp { get { return logicalOp; } set { logicalOp = value; } }

        public BooleanExpression Left { get { return left; } set { left = value; } }

        public LogicalExpression Right { get { return right; } set { right = value; } }

        //---------------------------------------------------------------------
        // Constructor.
        //---------------------------------------------------------------------

        public LogicalExpression()
        {
            logicalOp = UNDEFINED;
            left = null;
            right = null;
        } // end constructor

        /// <summary>
        /// Convert parse tree into a string.
        /// </summary>
        public string toString()
        {
            // The operand the operator uses must be set, or toString throws
            // NullReferenceException. The output has no parentheses, so a right-nested chain such
            // as a AND (b OR c) prints as "a AND b OR c".
            switch (logicalOp)
            {
                case BEXPR: return left.toString();
                // NOT uses only Right; Left is ignored.
                case NOT: return "NOT " + right.toString();
                case AND: return left.toString() + " AND " + right.toString();
                case OR: return left.toString() + " OR " + right.toString();
                case XOR: return left.toString() + " XOR " + right.toString();
                default: return "UNDEFINED_LOGICALEXPRESSION";
            }
        } // end toString
    }
}

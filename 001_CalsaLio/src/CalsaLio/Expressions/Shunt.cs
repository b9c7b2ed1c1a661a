/*
 * Holds one token for precedence-based expression parsing: a literal value, an identifier name, or
 * an operator or marker code. A static table gives each operator's precedence rank.
 */
using System;

namespace CalsaLio.Expressions
{
    public class Shunt
    {
        /// <summary>
        /// Indexed by operation code, so index 5 gives "+" for S_PLUS; codes 0 and 2 have no
        /// operator and read "UNDEFINED".
        /// </summary>
        public static string[] opText = new String[] { "UNDEFINED", "&", "UNDEFINED",
        "|", "^", "+", "-", "*", "/", "%", "**", "function", "value", "identifier", "(", ")",
        "array", "UNARY MINUS", "parameterised" };

        /// <summary>
        /// These codes are the indices into opText, so each code's display text sits at the
        /// matching position.
        /// </summary>
        public const int S_BITWISE_AND = 1, S_BITWISE_OR = 3, S_BITWISE_XOR = 4, S_PLUS = 5, S_MINUS = 6,
        S_TIMES = 7, S_DIVIDE = 8, S_MOD = 9, S_POWER = 10, S_FUNCTION = 11, S_VALUE = 12,
        S_IDENTIFIER = 13, S_OPENPAREN = 14, S_CLOSEPAREN = 15, S_MKARRAY = 16, S_UNARY_MINUS = 17, S_PARAMETERISED = 18, 
            S_DEREF = 19;

        public Value value;
        public int operation;
        /// <summary>
        /// All three constructors set this to -1.
        /// </summary>
        public int functionOpcode;
        public string name;

        /// <summary>
        /// A literal token always gets the S_VALUE operation.
        /// </summary>
        public Shunt(Value value)
        {
            this.value = value;
            this.name = null;
            this.functionOpcode = -1;
            this.operation = S_VALUE;
        }

        /// <summary>
        /// An operator or marker token has no value or name, only its code.
        /// </summary>
        public Shunt(int op)
        {
            this.value = null;
            this.name = null;
            this.functionOpcode = -1;
            this.operation = op;
        }

        /// <summary>
        /// A named token is always tagged S_IDENTIFIER.
        /// </summary>
        public Shunt(string name)
        {
            this.value = null;
            this.name = name;
            this.functionOpcode = -1;
            this.operation = S_IDENTIFIER;
        }


        // static method to get the precedence
        public static int precedence(int op)
        {
            // Bitwise AND, OR and XOR rank highest at 15, then unary minus 11, power 10, times,
            // divide and mod 5, and plus and minus 1. Parentheses and any other code get 0.
            switch (op)
            {

                case S_PLUS: return 1;
                case S_MINUS: return 1;
                case S_TIMES: return 5;
                case S_DIVIDE: return 5;
                case S_MOD: return 5;
                case S_POWER: return 10;
                case S_UNARY_MINUS: return 11;
                case S_BITWISE_AND: return 15;
                case S_BITWISE_OR: return 15;
                case S_BITWISE_XOR: return 15;
                case S_OPENPAREN: return 0;
                case S_CLOSEPAREN: return 0;
                default: return 0;
            }
        }


    }
}

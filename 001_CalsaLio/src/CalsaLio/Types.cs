/*
 * Checks and names the type codes of Value; both methods take a raw int code and never throw.
 */
namespace CalsaLio
{
    // Checks and names the type codes of Value.
    public static class Types
    {
        public static bool isValidType(int type)
        {
            // This works only because the codes 1 to 7 are contiguous. The undefined code 0 fails,
            // and so does 8.
            return type >= Value.Integer && type <= Value.Lambda;
        }

        public static string toString(int type)
        {
            switch (type)
            {
                case Value.Integer: return "INT";
                case Value.Float: return "FLOAT";
                case Value.String: return "STRING";
                case Value.Boolean: return "BOOLEAN";
                case Value.Array: return "ARRAY";
                case Value.Reference: return "REFERENCE";
                case Value.Lambda: return "LAMBDA";
                // Any code outside 1 to 7, including the undefined 0, is named UNDEFINED.
                default: return "UNDEFINED";
            }
        }
    }
}

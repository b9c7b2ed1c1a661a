namespace CalsaLio
{
    // The type codes of a Value (and of a DIM declaration); 0 is an undefined value (see initValues).
    public partial class Value
    {
        /// <summary>
        /// Codes start at 1 because 0 marks an undefined value; keep new codes unique.
        /// </summary>
        public const int Integer = 1;
        public const int Float = 2;
        public const int String = 3;
        public const int Boolean = 4;
        public const int Array = 5;
        public const int Reference = 6;
        public const int Lambda = 7;
    }
}

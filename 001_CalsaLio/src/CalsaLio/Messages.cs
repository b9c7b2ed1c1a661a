namespace CalsaLio
{
    /// <summary>
    /// Named error codes: each is an index into Env's error table (Env.cs, errorTable),
    /// used by the parser (Line.syntax) and by Env.error. The comment is the message text.
    /// </summary>
    public static class Messages
    {
        // parser (Line.cs)
        public const int MIXED_TYPES_NOT_ALLOWED = 11;          // Array element types are not uniform
        /// <summary>
        /// These values are indices into the error table, not a sequence. Gaps and order do not
        /// matter, but changing a number changes which message is reported.
        /// </summary>
        public const int EXPECTING_CLOSE_SQUARE = 12;           // Array literal does not have a closing square bracket
        public const int COL_RANGE_EXCCEEDED = 13;              // Array literal subarray sizes are not uniform
        public const int INVALID_SPRITE_PARM = 23;              // SPRITE takes exactly 5 parameters
        public const int INVALID_PATTERN_TYPE = 28;             // PATTERN must specify a bitmap (b), sprite (S) or character (C) type followed by '#'
        public const int INVALID_PATTERN_PARM = 48;             // PATTERN needs an Id and a data specifier (plus a transparency value for sprites)
        public const int INVALID_NUMERIC_LITERAL = 63;          // Expected a literal - no valid format here
        public const int INVALID_ASSIGNMENT = 70;               // FOR loop control variable cannot be a string
        public const int DUPLICATE_PARM = 75;                   // Identifiers in DEF FN parameter list must be unique
        public const int EMPTY_ARRAY_NOT_ALLOWED = 99;          // Zero length array not normally permitted
        public const int UNEXPECTED_EMPTY_ARRAY = 100;          // Cannot create zero sized array
        public const int INCOMPLETE_EXPR = 102;                 // Unexpected end of line found during parsing
        public const int MISSING_ASSIGNMENT = 103;              // Expected '=' symbol
        public const int INVALID_MARKED_REGION = 105;           // Invalid marked region during line parse
        public const int EXPECTING_TO = 107;                    // Expected TO in FOR loop
        /// <summary>
        /// Both names share 109, so they report the same message and cannot be told apart by
        /// comparing codes.
        /// </summary>
        public const int ARRAY_DIM_EXPECTED = 109;              // Array literal expected
        public const int EXPECTING_OPEN_SQUARE = 109;           // Array literal expected
        /// <summary>
        /// The same message is used whether the opening quote or an opening delimiter is missing.
        /// </summary>
        public const int EXPECTING_OPEN_QUOTE = 110;            // String literal expected (raised when the opening quote is missing)
        public const int INVALID_BOOLEAN_OPERATOR = 121;        // Invalid boolean comparison operator
        public const int INVALID_OP = 125;                      // Invalid keyword or symbol during parse
        public const int MISSING_CLOSE_PAREN = 134;             // Missing closing parenthesis around parenthetic expression
        public const int MISSING_CLOSE_PAREN_BOOLEAN = 135;     // Missing closing parenthesis from parenthetic boolean expression
        public const int INVALID_STATS_PARM = 157;              // Only identifiers are allowed after the filename in STATS
        public const int INVALID_READ = 159;                    // Only identifiers are allowed in a READ statement
        public const int INVALID_PUT = 172;                     // PUT requires at least 2 parameters
        public const int INVALID_SCREEN_PARM = 180;             // SCREEN must have 3 parameters: id, width, height
        public const int MISSING_QUOTE = 188;                   // String literal does not have a closing double quote
        public const int INVALID_LABEL = 189;                   // Only string variables must end with a '$' symbol and be assigned string values
        public const int INVALID_SOUND_PARM = 197;              // SOUND takes either 2 or 4 parameters
        public const int EXPECTING_EOL = 201;                   // Unidentified symbol in source
        public const int INVALID_CIRCLE_PARM = 213;             // Wrong number of arguments to CIRCLE
        public const int INVALID_LINE_PARM = 214;               // Wrong number of arguments to LINE
        public const int INVALID_PAINT_PARM = 215;              // Wrong number of arguments to PAINT
        public const int INVALID_PLOT_PARM = 216;               // Wrong number of arguments to PLOT
        public const int INVALID_WRITE_PARM = 217;              // Wrong number of arguments to WRITE
        public const int INVALID_ON_SYNTAX = 223;               // ON requires a numerical expression, a GOSUB or GOTO, and an expression evaluating to an array
        public const int MISSING_FILENAME = 238;                // An integer module id and string filename are required
        public const int INVALID_OBJECT_EXPRESSION = 247;       // Reference expression must consist only of '@' followed by an identifier
        public const int BAD_OBJECT_PASSING_NOT_ALLOWED = 250;  // Reference variables cannot appear in expressions
        public const int TOO_MANY_OPERATORS = 255;              // Expecting an operator or '(', not a literal

        // runtime (DataQueue.cs, FileEntry.cs)
        public const int NO_DATA_LINE = 24;                     // Attempted to restore data heap to an unknown position
        /// <summary>
        /// Runtime codes share one numbering with the parser codes. A new constant reuses an
        /// existing number only if it should show that same message.
        /// </summary>
        public const int FILE_ACCESS = 46;                      // Cannot write to a read-only file
        public const int DATA_FINISHED = 52;                    // Data heap is empty - cannot read anything
        public const int INVALID_FILE_MODE = 124;               // Invalid file mode or file mode combination
    }
}

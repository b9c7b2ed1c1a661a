using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using RenroNor;

namespace CalsaLio
{
    /// <summary>
    /// This class describes the basic environment in which CalsaLio is expected to run - it reflects the fact that the .net environment is rich and many constructs are assumed to exist.
    /// </summary>
    public class Env
    {

        /// <summary>
        /// The index into errorTable is the error code. Each hashtable maps one field of a record
        /// (Keys, ConsoleKey, canonical value, typed character or shifted character) to the KeyMap
        /// it came from. All of these are filled once by the static constructor and only read
        /// afterwards.
        /// </summary>
        private static string[] errorTable;
        private static LinkedList<KeyMap> keyMapList;
        private static Hashtable keysHash;
        private static Hashtable consoleKeysHash;
        private static Hashtable valueHash;
        private static Hashtable charHash;
        private static Hashtable charShiftHash;

        /// <summary>
        /// Both codes are indexes into errorTable and must stay within its length.
        /// </summary>
        public static int GENERAL_ERROR = 16;
        public static int INTERNAL_ERROR = 190;
        public static string aboutInfoString;

        /// <summary>
        /// This static constructor populates the tables with the error messages
        /// </summary>
        static Env()
        {
            // The position of each message in this array is its error code, as read by
            // getErrorString and syntaxError. GENERAL_ERROR is 16, the index of "General CalsaLio
            // error occurred". Inserting or removing an entry renumbers every later code. The
            // trailing "Undefined" entries make those codes report "Undefined" rather than the
            // empty string given past the end.
            errorTable = new string[]
            {
"'<=' comparison cannot be applied to arrays",
"'<' comparison cannot be applied to arrays",
"'>=' comparison cannot be applied to arrays",
"'>' comparison cannot be applied to arrays",
"Type mismatch error accessing an array element",
"Attempting to access non-array as an array",
"Attempting to access non-boolean as a boolean",
"Attempting to access non-float as a float",
"Attempting to access non-integer as a integer",
"Attempting to access non-string as a string",
"AND requires two boolean expressions",
"Array element types are not uniform",
"Array literal does not have a closing square bracket",
"Array literal subarray sizes are not uniform",
"ARRAYINFO first parameter must be an array type",
"ARRAYINFO requires 3 parameters",
"General CalsaLio error occurred",
"Arrays must have at least one index in INPUT",
"Arrays must have at least one index in READ",
"Attempt to access undefined value type",
"Attempted to create value with invalid type",
"Attempted to declare an identifier with an invalid type",
"Attempted to access empty stack",
"SPRITE takes exactly 5 parameters",
"Attempted to restore data heap to an unknown position",
"Attempting to access undefined identifier",
"Attempting to negate a non-numeric value",
"Attempting to access a non-numeric value as a number",
"PATTERN must specify a bitmap (b), sprite (S) or character (C) type followed by '#'",
"Attempting to index a non-array identifier",
"Can only apply '<>' to expressions with compatible types",
"Can only apply '=' to expressions with compatible types",
"Can only assign string values to variables ending in '$'",
"Can only compare expressions of the same type",
"Can't find where to insert line into buffer",
"Cannot perform arithmetic on arrays",
"Cannot apply bitwise AND to a non-numeric type",
"Cannot apply bitwise OR to a non-numeric type",
"Cannot apply bitwise XOR to a non-numeric type",
"Cannot apply division to a non-numeric type",
"Cannot apply exponentiation to a non-numeric type",
"Cannot apply modulus to a non-numeric type",
"Cannot apply multiplication to a non-numeric type",
"Cannot assign null values as array elements",
"Cannot assign to an undefined array - use DIM first",
"Cannot subtract non-numeric types",
"Cannot write to a read-only file",
"CIRCLE parameters must be integers, angles and ratio must be floats",
"PATTERN needs an Id and a data specifier (plus a transparency value for sprites)",
"CLOSE requires an integer file handle",
"CONTAINS requires 2 string parameters",
"Creating new value from a value with an unknown type",
"Data heap is empty - cannot read anything",
"PATTERN requires an integer id and a string data parameter",
"Invalid PATTERN expression for this type",
"Error creating a sprite pattern - check file location and type",
"Dimension list missing closing parenthesis",
"Empty program - nothing to run?",
"Empty string supplied to ASC",
"EOF requires an integer file handle",
"Error rendering SPRITE",
"ERASE requires an string filename",
"Expected a boolean result for negation",
"Expected a literal - no valid format here",
"ERROR$ requires an integer parameter",
"Expecting an identifier which must begin with a letter",
"FILES filter parameter must be a string",
"Float variables must end with a '#' symbol in DIM",
"FOR control range types must be consistent",
"SPRITE takes 5 integer parameters",
"FOR loop control variable cannot be a string",
"FOR loops must use numerical ranges",
"GOSUB must refer to an integer line number",
"GOTO must refer to an integer line number",
"Identifiers in DEF FN list must be separated by commas",
"Identifiers in DEF FN parameter list must be unique ",
"Identifiers in list must be separated by commas",
"Default file path is not a directory",
"Unable to RUN program",
"GET requires an integer file handle",
"INKEY$ requires an integer screen reference",
"INMOUSE requires an integer screen reference",
"Expected a boolean result",
"Array dimensions must be integers",
"BIN$ can only convert integers",
"CHR$ can only convert numbers",
"HEX$ can only convert integers",
"OCT$ can only convert integers",
"SGN can only operate on numbers",
"STR$ can only be applied to a string value",
"ASC can only operate on the first character of a strings",
"LEFT$ can only process strings",
"LEN can only be applied to a string value",
"LOWER$ can only be applied to a string value",
"MID$ can only be applied to a string value",
"RIGHT$ can only be applied to a string value",
"UPPER$ can only be applied to a string value",
"VAL can only be applied to a string value",
"Array indices must be integers",
"Zero length array not normally permitted",
"Cannot create zero sized array",
"Invalid SPRITE layer",
"Unexpected end of line found during parsing",
"Expected '=' symbol",
"Incomplete DEF FN declaration",
"Invalid marked region during line parse",
"An identifier with the specified name already exists",
"Expected TO in FOR loop",
"Unexpected symbol in expression",
"Array literal expected",
"String literal expected",
"Arrays must have at least one index",
"IF condition must be a boolean expression",
"Index out of bounds",
"Indexed variables must have indices in INPUT",
"Indexed variables must have indices in READ",
"INPUT does not permit entry of array literals",
"INPUT requires a variable list",
"INPUT requires a variable list after a prompt string",
"INPUT requires variable references instead of factors",
"Invalid array type",
"Invalid boolean comparison operator",
"Invalid expression found in PRINT",
"Found a numberless line during load - try `freeload or `freerun instead",
"Invalid file mode or file mode combination",
"Invalid keyword or symbol during parse",
"Malformed expression",
"Invalid type declaration in DIM",
"Cannot use this variable type in an expression",
"LEFT$ requires integer length value",
"Line number was removed during edit - no change made to program",
"LINE parameters must be integers",
"MATCHES requires 2 string parameters",
"MID$ requires integer start and length values",
"Missing closing parenthesis around parenthetic expression",
"Missing closing parenthesis from parenthetic boolean expression",
"ERROR must refer to an integer line number",
"NEXT must match FOR control variable, if specified",
"ABS can only be applied to a numerical value",
"ACOS can only be applied to a numerical value",
"ASIN can only be applied to a numerical value",
"ATAN can only be applied to a numerical value",
"COS can only be applied to a numerical value",
"DEG can only be applied to a numerical value",
"EXP can only be applied to a numerical value",
"FLOAT can only be applied to a numerical value",
"INT can only be applied to a numerical value",
"LN can only be applied to a numerical value",
"LOG can only be applied to a numerical value",
"RAD can only be applied to a numerical value",
"RND can only be applied to a numerical value",
"ROUND can only be applied to a numerical value",
"SIN can only be applied to a numerical value",
"SQR can only be applied to a numerical value",
"TAN can only be applied to a numerical value",
"Null array impossible and certainly not permitted!",
"Number of parameters to user defined function must match number of arguments ",
"Only identifiers are allowed after the filename in STATS",
"Invalid font specification or format",
"Only identifiers are allowed in a READ statement",
"Only identifiers are allowed in an INPUT statement after the optional prompt string",
"Attempting to POP without GOSUB",
"OPEN requires a string filename and integer mode",
"OR requires two boolean expressions",
"PAINT must have 4 integer parameters",
"Parameter list missing closing parenthesis",
"PLOT parameters must be integers",
"Incorrect number of parameters supplied to function",
"Prompt specifier in INPUT must be a string and must be the first parameter",
"PTEST parameters must be integers",
"RUN takes an optional integer line number only",
"PUT requires an integer file handle",
"PUT requires at least 2 parameters",
"READ requires a variable list",
"READ requires variable references instead of expressions",
"Reference to non-existent graphics screen",
"Referenced array element must match the type of the data being assigned",
"RESTORE requires an integer line number if specified",
"Attempting to RETURN without GOSUB",
"RIGHT$ requires integer length value",
"SCREEN must have 3 parameters: id, width, height",
"Error rendering BITMAP",
"SCREEN parameters must all be integers",
"Screen reference in CLS must be an integer",
"STATS requires 2 identifier parameters after the filename",
"STATS requires 3 parameters",
"STATS requires a filename and 2 identifier parameters",
"STEP type must match FOR control range types",
"String literal does not have a closing double quote",
"Only string variables must end with a '$' symbol and be assigned string values",
"Internal error or exception",
"Strings can only be assigned to variables ending in '$'",
"The filename must be a string in STATS",
"Tried to access a non-existent file without specifying create mode",
"Type mismatch in assignment",
"Unable to ERASE file",
"Unable to locate requested line number",
"SOUND takes either 2 or 4 parameters",
"Reference to undefined array or function",
"Reference to undefined identifier",
"Unexpected symbol in array assignment",
"Unidentified symbol in source",
"Unknown boolean expression",
"Unknown CIRCLE type specified",
"Unknown element type in INPUT",
"Unknown function invoked",
"Unknown LINE type specified",
"Unknown logical expression",
"Unknown result type in boolean expression",
"Unknown statement type encountered",
"Unknown type in assignment",
"WRITE parameters must be integers except for the text and font, rotation must be a number",
"WRITE text and font parameters must be strings",
"Wrong number of arguments to CIRCLE",
"Wrong number of arguments to LINE",
"Wrong number of arguments to PAINT",
"Wrong number of arguments to PLOT",
"Wrong number of arguments to WRITE",
"XOR requires two boolean expressions",
"PRESSED function requires a screen id integer and a string of characters",
"Requested CalsaLio Plugin could not be located",
"Unknown error trying to load CalsaLio plugin",
"Unable to load specified CalsaLio program",
"ON requires a numerical expression, a GOSUB or GOTO, and an expression evaluating to an array",
"ON must be supplied with a numerical value",
"ON requires a non-empty array of integer line numbers",
"ON index out of bounds for the supplied jump index",
"Referenced variable does not exist or cannot accept parameters",
"Cannot perform BITWISE NOT on non numeric values",
"Expression may not have completed successfully - multiple results on output stack",
"MODULE function parameter must be a string if provided",
"INJECT requires an integer module id and a string line of code",
"Module specified in INJECT does not exist",
"Unexpected end of statement - additional parameters expected",
"Unexpected symbol - expected a ','",
"NEW parameters must be integer module references, if supplied",
"MODULE parameters must be integer values",
"No such module",
"An integer module id and string filename are required",
"Problem loading file",
"PLUGIN requires at least one string parameter to identify the required plugin",
"PLUGIN call returned an invalid CalsaLio data type",
"PLUGIN returned null - not a valid result in CalsaLio",
"WRITE failed to write font based text to screen",
"SOUND cannot play media file",
"This version of CalsaLio is too low to run this program",
"There is no current module - this can never happen!",
"Reference expression must consist only of '@' followed by an identifier",
"Expecting a reference, not a value",
"PROJECT takes two references and an expression",
"Reference variables cannot appear in expressions",
"Incompatible types found on either side of a '+' in an expression",
"Invalid expression format: only array results can be indexed and only integers can be used as indicies",
"Internal shunt stack error - no integer specifying function, array or parameter count",
"Expecting an expression, not an operator",
"Expecting an operator or '(', not a literal",
"Expecting an operator or '(', not a name",
"Missing closing symbol",
"Tried to load undefined name as a plugin and failed",
"Reference to undefined local scope identifier",
"CURSOR not supported on this console",
"INKEY$ not supported on this console",
"String parameter expected",
"Expected a screen index or -1 for console",
"DIMENSIONS not available for this console",
"SCROLL not available for this console",
"A required feature is not supported by this console",
"Undefined",
"Undefined",
"Undefined",
"Undefined",
"Undefined",
"Undefined",
"Undefined",
"Undefined",
"Undefined",
"Undefined",
"Undefined",
"Undefined",
"Undefined",
            };

            // getVersion reads the version of the built assembly, so this text follows the
            // assembly metadata rather than a constant in the source.
            aboutInfoString = "CalsaLio version " + Env.versionToString(Env.getVersion());
            // populateKeyMap runs inside the static constructor. Any exception there, such as a
            // missing resource, a bad enum name or bad hex, surfaces as
            // TypeInitializationException and leaves the whole Env type unusable for the rest of
            // the process.
            populateKeyMap();
        }

        // This structure is the interface for the Windows Forms to console conversion
        private struct KeyMap
        {
            /// <summary>
            /// KeyMap is a struct, so the hashtables hold boxed copies. A value read back with a
            /// (KeyMap) cast is a copy, and changing it does not alter the tables.
            /// </summary>
            public System.Windows.Forms.Keys key;
            public System.ConsoleKey consoleKey;
            public string value;             // Canonical representation 
            public string typedChar;         // As seen by console.readKey
            public string typedCharShift;    // As seen when shift key pressed
        }

        private static void populateKeyMap()
        {
            keyMapList = new LinkedList<KeyMap>();
            keysHash = new Hashtable();
            consoleKeysHash = new Hashtable();
            valueHash = new Hashtable();
            charHash = new Hashtable();
            charShiftHash = new Hashtable();

            System.Reflection.Assembly assembly = System.Reflection.Assembly.GetExecutingAssembly();
            // If the manifest name does not match an embedded resource, GetManifestResourceStream
            // returns null and the StreamReader constructor throws ArgumentNullException.
            System.IO.StreamReader resourceReader = new System.IO.StreamReader(assembly.GetManifestResourceStream("CalsaLio.KeyMaps.txt"));
            string textFile = resourceReader.ReadToEnd();
            resourceReader.Close();
            // Each record has five comma-separated fields in this order: Windows Forms Keys name,
            // ConsoleKey name, canonical value, unshifted typed character and shifted typed
            // character. A "-" in any field means no mapping for that field.
            Tokeniser tok = new Tokeniser(textFile, false);
            tok.CommentStyle = Tokeniser.IGNORE_COMMENTS;
            string symbol = "";
            KeyMap mapEntry;

            while (!tok.End)
            {
                mapEntry = new KeyMap();
                // A null symbol at the start of a record ends loading quietly. The later fields
                // use nonNullNextSy with a message naming the field that was expected.
                symbol = tok.nextSy();
                if (symbol == null)
                {
                    return;
                }

                if (symbol.Equals("-"))
                    mapEntry.key = System.Windows.Forms.Keys.None;
                else
                    mapEntry.key = (System.Windows.Forms.Keys)Enum.Parse(typeof(System.Windows.Forms.Keys), symbol, false);

                tok.mustbe(",");

                symbol = tok.nonNullNextSy("Unexpected end of input where ConsoleKey enumeration expected");
                // ConsoleKey 0 serves as the "none" marker here, in consoleKeysHash and in the
                // result of valueToConsoleKey.
                if (symbol.Equals("-"))
                    mapEntry.consoleKey = (ConsoleKey)0;
                else
                    mapEntry.consoleKey = (ConsoleKey)Enum.Parse(typeof(ConsoleKey), symbol, false);

                tok.mustbe(",");

                symbol = tok.nonNullNextSy("Unexpected end of input where key's string value expected");
                // Values are stored upper-cased because sequenceToChar upper-cases its input
                // before lookup. valueToKeys and valueToConsoleKey do not upper-case, so their
                // callers must pass upper case.
                if (symbol.Equals("-"))
                    mapEntry.value = null;
                else
                    mapEntry.value = symbol.ToUpper();

                tok.mustbe(",");

                symbol = tok.nonNullNextSy("Unexpected end of input where key's typed character expected");
                if (symbol.Equals("-"))
                    mapEntry.typedChar = null;
                else if (symbol.Equals("\\"))
                {
                    // A backslash makes the next raw character the literal, so characters the
                    // tokeniser would otherwise read as syntax, such as "," or "-", can still be
                    // given.
                    symbol = tok.nextChar();
                    if (symbol == null)
                        throw new Exception("Unexpected end of input where character literal expected after \\");
                    mapEntry.typedChar = symbol;
                }
                else if (symbol.ToLower().StartsWith("0x"))
                {
                    // The "0x" prefix gives the character as a hex code, so "0x20" yields a space.
                    // Convert.ToInt32 throws FormatException on non-hex digits, and the cast to
                    // char keeps only the low 16 bits.
                    symbol = symbol.Substring(2);
                    char tmp = (char)Convert.ToInt32(symbol, 16);
                    mapEntry.typedChar = "" + tmp;
                }

                else
                    mapEntry.typedChar = symbol;

                tok.mustbe(",");

                // The shifted character follows the same rules as the unshifted one: "-" for none,
                // a backslash escape, or an "0x" hex code.
                symbol = tok.nonNullNextSy("Unexpected end of input where shift + key's typed character expected");
                if (symbol.Equals("-"))
                    mapEntry.typedCharShift = null;
                else if (symbol.Equals("\\"))
                {
                    symbol = tok.nextChar();
                    if (symbol == null)
                        throw new Exception("Unexpected end of input where character literal expected after \\");
                    mapEntry.typedCharShift = symbol;
                }
                else if (symbol.ToLower().StartsWith("0x"))
                {
                    symbol = symbol.Substring(2);
                    char tmp = (char)Convert.ToInt32(symbol, 16);
                    mapEntry.typedCharShift = "" + tmp;
                }
                else
                    mapEntry.typedCharShift = symbol;

                // Now enter this into the key mapping table
                // This is a doubly linked list
                keyMapList.AddLast(mapEntry);
                // Each hashtable is a map from the key group type to the KeyMap just processed

                if (mapEntry.key != System.Windows.Forms.Keys.None && !keysHash.ContainsKey(mapEntry.key))
                    keysHash.Add(mapEntry.key, mapEntry);
                // Only the first record seen for each key enters its hashtable. Later duplicates
                // stay only in keyMapList, so the earlier line in the file wins every lookup. The
                // "none" markers are excluded so they never become lookup keys.
                if (mapEntry.consoleKey != 0 && !consoleKeysHash.ContainsKey(mapEntry.consoleKey))
                    consoleKeysHash.Add(mapEntry.consoleKey, mapEntry);
                if (mapEntry.value != null && !valueHash.ContainsKey(mapEntry.value))
                    valueHash.Add(mapEntry.value, mapEntry);
                if (mapEntry.typedChar != null && !charHash.ContainsKey(mapEntry.typedChar))
                    charHash.Add(mapEntry.typedChar, mapEntry);
                if (mapEntry.typedCharShift != null && !charShiftHash.ContainsKey(mapEntry.typedCharShift))
                    charShiftHash.Add(mapEntry.typedCharShift, mapEntry);
            }
        }

        // This function turns the value of a key into the typed character equivalent
        // For example VK_A will unshifted produce "A" and shifted return "a"
        // VZ_Left_Square_Bracket will turn into unshifted "[", shifted "{"
        /// <summary>
        /// This function maps a value as that introduced by getKeysValue() into a corresponding character supplied when
        /// pressed in a console window.
        /// For example, "VK_A" would return "A" but if the "SHIFT" key had been pressed would return "a".
        /// </summary>
        /// <param name="str">A string representation of a key sequence as returned by getKeysValue()</param>
        /// <returns>A unicode string representing the character value or null</returns>
        public static string sequenceToChar(string str)
        {
            // This accepts the "[SHIFT ]VALUE" form built from getKeysModifiersValue and
            // getKeysValue. getKeysModifiersValue writes ALT before SHIFT before CONTROL, so any
            // sequence holding ALT starts with it and is rejected here, and "SHIFT CONTROL ..." is
            // caught by the Contains test. Anything that has no typed character returns null.
            string result = null;
            if (str == null)
            {
                return null;
            }
            str = str.Trim().ToUpper();
            if (str.Equals(""))
                return null;
            if (str.StartsWith("ALT"))
                return null;
            if (str.StartsWith("CONTROL"))
                return null;
            if (str.StartsWith("SHIFT"))
            {
                if (str.Contains("CONTROL"))
                    return null;

                // This removes the five letters of "SHIFT". For example, " shift vk_a " becomes
                // "VK_A" and yields that entry's shifted character.
                str = str.Substring(5).Trim();
                if (str.Equals(""))
                    return null;

                if (valueHash.Contains(str))
                {
                    result = ((KeyMap)valueHash[str]).typedCharShift;
                }
                else
                {
                    return null;
                }
            }
            else
            {
                if (!valueHash.Contains(str))
                    return null;
                result = ((KeyMap)valueHash[str]).typedChar;
            }
            return result;
        }

        // This function turns a typed character or sequence of a modifier plus character into a key value
        /// <summary>
        /// This method takes a string representation of a single "type-able" character or a string of "SHIFT c" where the "c"
        /// is the "type-able" character.  It returns the Windows.Forms key value representation of the supplied non-shifted equivalent.
        /// For example, it would return VK_A for a "A" or "a" sequence, and VK_SEMI_COLON for a ":" sequence.
        /// </summary>
        /// <param name="str">A string representing a single character or a "SHIFT " "type-able character" sequence</param>
        /// <returns>Returns an agnostic version of a string against the supplied key</returns>
        public static string charToSequence(string str)
        {
            if (str == null)
                return null;

            // The unshifted table is checked first, so a character listed both as one key's typed
            // character and as another key's shifted character maps to the unshifted key. Lookup
            // is by exact string, so case matters.
            if (charHash.Contains(str))
                return ((KeyMap)charHash[str]).value;

            if (charShiftHash.Contains(str))
                return "SHIFT " + ((KeyMap)charShiftHash[str]).value;
            return null;
        }

        // Return the key's string value
        /// <summary>
        /// This returns the key's string value, such as "VK_Q"
        /// </summary>
        /// <param name="key">The Windows.Forms key value to decode</param>
        /// <returns>The key's string value</returns>
        public static string getKeysValue(System.Windows.Forms.Keys key)
        {
            // The lookup uses the whole Keys value, so a key carrying modifier bits finds no
            // entry. keysToString masks with KeyCode before calling this. Null means no mapping.
            if (!keysHash.ContainsKey(key))
                return null;
            return ((KeyMap)keysHash[key]).value;
        }

        // Return the modifier's string value
        /// <summary>
        /// This converts the modifier value of the supplied Windows.Forms key value, such as "SHIFT"
        /// </summary>
        /// <param name="key">The Windows.Forms key value to decode</param>
        /// <returns>A string representation of the modifiers</returns>
        public static string getKeysModifiersValue(System.Windows.Forms.Keys key)
        {
            // We can have zero modifiers, one or more of them, but only as a sequence which we do not generate here
            string result = "";
            // The modifier words always come in the order ALT, SHIFT, CONTROL, separated by single
            // spaces and with no trailing space. No modifiers gives "". Keys.Shift | Keys.Control
            // | Keys.A gives "SHIFT CONTROL".
            if (key.HasFlag(System.Windows.Forms.Keys.Alt))
                result += "ALT ";
            if (key.HasFlag(System.Windows.Forms.Keys.Shift))
                result += "SHIFT ";
            if (key.HasFlag(System.Windows.Forms.Keys.Control))
                result += "CONTROL ";
            return result.Trim();
        }

        /// <summary>
        /// For this version of CalsaLio - the console modifiers only comprise "SHIFT", "CONTROL" and "ALT" which are serialised here.
        /// </summary>
        /// <param name="key">An enum defining the consoles modifier keys</param>
        /// <returns>A serialised string description of the supplied enum</returns>
        public static string getConsoleModifiersValue(System.ConsoleModifiers key)
        {
            // The order and format are the same as getKeysModifiersValue, so console input and
            // forms input produce identical prefixes.
            string result = "";
            if ((key & System.ConsoleModifiers.Alt) != 0)
                result += "ALT ";
            if ((key & System.ConsoleModifiers.Shift) != 0)
                result += "SHIFT ";
            if ((key & System.ConsoleModifiers.Control) != 0)
                result += "CONTROL ";
            return result.Trim();
        }

        // Return the string representation of a ConsoleKey
        /// <summary>
        /// This returns the string representation of the supplied console version of a key name.
        /// For example, it would return "VK_A" for "A".
        /// </summary>
        /// <param name="key">A console key</param>
        /// <returns>The Basic string representation of that key</returns>
        public static string getConsoleKeyValue(System.ConsoleKey key)
        {
            if (!consoleKeysHash.ContainsKey(key))
                return null;
            return ((KeyMap)consoleKeysHash[key]).value;
        }

        // Following few methods are used by the console interface
        // Convert any value string into a Keys structure
        /// <summary>
        /// This converts any basic value string into the Windows.Forms version of a Key
        /// </summary>
        /// <param name="value">The value string such as "VK_J"</param>
        /// <returns>The associated Windows.Forms key, or None for no match</returns>
        public static System.Windows.Forms.Keys valueToKeys(string value)
        {
            // value must not be null, because Hashtable.Contains throws ArgumentNullException for
            // a null key. Matching is case-sensitive against the upper-cased values.
            if (!valueHash.Contains(value))
                return System.Windows.Forms.Keys.None;
            return ((KeyMap)valueHash[value]).key;
        }

        // Convert any value string into Console Key
        /// <summary>
        /// This converts the value string into a ConsoleKey
        /// </summary>
        /// <param name="value">The value string such as "VK_J"</param>
        /// <returns>The associated console key, or zero for no match</returns>
        public static ConsoleKey valueToConsoleKey(string value)
        {
            // The same null and case rules apply as in valueToKeys.
            if (!valueHash.Contains(value))
                return (ConsoleKey)0;
            return ((KeyMap)valueHash[value]).consoleKey;
        }

        /// <summary>
        /// This converts a key value into a displayable string format for debug purposes
        /// </summary>
        /// <param name="key">A windows versions of a key</param>
        /// <returns>A string version of the specified key</returns>
        public static string keysToString(System.Windows.Forms.Keys key)
        {
            string result = getKeysModifiersValue(key);
            if (!result.Equals(""))
                result += " ";
            // KeyCode strips the modifier bits so that the bare key is looked up. An unmapped key
            // gives null, which concatenation treats as empty, leaving text such as "SHIFT ".
            result += getKeysValue(key & System.Windows.Forms.Keys.KeyCode);
            return result;
        }

        /// <summary>
        /// This converts a console key and any modifier status into a displayable string format for debug purposes
        /// </summary>
        /// <param name="key">A console key</param>
        /// <param name="mods">The console modifier keys</param>
        /// <returns>A string version of the specified key</returns>
        public static string consoleKeyToString(ConsoleKey key, ConsoleModifiers mods)
        {
            string result = getConsoleModifiersValue(mods);
            if (!result.Equals(""))
                result += " ";
            // An unmapped console key likewise adds nothing after the modifiers.
            result += getConsoleKeyValue(key);
            return result;
        }

        // This function gets the version for this build based upon meta data 
        // embedded into the manifest by the build process
        /// <summary>
        /// This method retrieves the assembly version from the executing CalsaLio environment.
        /// </summary>
        /// <returns>An array of integers describing the interpreters major, minor, build and revision version</returns>
        public static int[] getVersion()
        {
            Version vers = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
            // The array always has four elements in the order major, minor, build, revision, the
            // layout versionToString and compareVersion work on.
            int[] version = new int[4];
            version[0] = vers.Major;
            version[1] = vers.Minor;
            version[2] = vers.Build;
            version[3] = vers.Revision;
            return version;
        }

        /// <summary>
        /// This method converts an array of integers to a string representation.  A simple array of integers is commonly used to
        /// hold version data in CalsaLio derivatives.
        /// </summary>
        /// <param name="ver">An array of integers to convert</param>
        /// <returns>A string containing dot separated entries of the specified array elements</returns>
        public static string versionToString(int[] ver)
        {
            if (ver == null)
                return "0";
            if (ver.Length == 0)
                return "0";
            string result = "";
            for (int i = 0; i < ver.Length; i++)
            {
                if (i > 0)
                    result += ".";
                result += ver[i];
            }
            return result;
        }

        // compare the two version numbers
        // if version 1 is greater return a positive number
        // if version 2 is greater return a negative number
        // if they are the same return zero
        // shorter version numbers assume rest of bits to be zero
        /// <summary>
        /// This method compares two integer arrays pointwise.  It allows us to track particular versions of the 
        /// CalsaLio interpreter for purposes such as forcing current upgrades or preventing disablement by old releases.  
        /// If version1 is greater the method will return a positive number.  If version2 is greater it will return 
        /// a negative number.  If both are identical zero is returned - where arrays are not the same size the shorter
        /// array is assumed to be expanded to the larger array length with zero filling.
        /// </summary>
        /// <param name="version1">The version array to compare against version2</param>
        /// <param name="version2">The version array to compare against version1</param>
        /// <returns>An integer representing the comparison position (see above)</returns>
        public static int compareVersion(int[] version1, int[] version2)
        {
            int i;
            int max;
            int tmp1, tmp2;
            // A null array counts as the version {0}, which compares equal to any all-zero
            // version.
            if (version1 == null)
            {
                int[] novers = new int[1];
                version1 = novers;
            }
            if (version2 == null)
            {
                int[] novers = new int[1];
                version2 = novers;
            }
            // Expand shorter to longer but zero radix
            max = version1.Length;
            if (version2.Length > max)
                max = version2.Length;
            // Missing trailing parts count as zero, so {1,2} equals {1,2,0,0} and {1,3} is greater
            // than {1,2,9}. The result is always -1, 0 or 1, never a magnitude.
            for (i = 0; i < max; i++)
            {
                tmp1 = 0;
                tmp2 = 0;
                if (version1.Length > i)
                    tmp1 = version1[i];
                if (version2.Length > i)
                    tmp2 = version2[i];
                if (tmp1 < tmp2) return -1;
                if (tmp1 > tmp2) return 1;
            }
            return 0;
        }

        /// <summary>
        /// This method describes a parsing method for a string of values presumably formatted just like the output of the versionToString() 
        /// method.  
        /// </summary>
        /// <param name="str">A serialised string containing numeric values separated by dots "."</param>
        /// <returns>An integer array containing the parsed values</returns>
        public static int[] parseVersion(string str)
        {
            string[] elements;
            int[] vers;
            int i;
            // Null and "" both give {0}, the same value compareVersion uses for null.
            if (str == null)
            {
                int[] novers = new int[1];
                return novers;
            }
            if (str.Equals(""))
            {
                int[] novers = new int[1];
                return novers;
            }
            str = str.Trim();
            elements = str.Split('.');
            if (elements.Length == 0)
            {
                int[] novers = new int[1];
                return novers;
            }
            vers = new int[elements.Length];
            // Convert from string to int
            for (i = 0; i < elements.Length; i++)
            {
                try
                {
                    // Any part that int.Parse rejects, including an empty part or one that
                    // overflows int, becomes 0. So "1.x.3" parses as {1,0,3} and "1..2" as
                    // {1,0,2}. int.Parse accepts surrounding whitespace and a leading sign.
                    vers[i] = int.Parse(elements[i]);
                }
                catch
                {
                    vers[i] = 0;
                }
            }
            return vers;
        }

        /// <summary>
        /// This is used only to format errors as reported in the UI, it attempts to align the caret pointer under the error position 
        /// and it displays the original text upon which the error against, with preceding line or statement numbers.
        /// </summary>
        /// <param name="str">Details of the error to report</param>
        /// <param name="buffer">The line buffer on which the error occurred</param>
        /// <returns>The formatting error details</returns>
        public static string formatErrorString(string str, LineBuffer buffer)
        {
            // The method falls back to the bare message plus CRLF when there is no buffer, no
            // lines or no current line. Otherwise it produces a header, the source line and, if
            // the unit is known, a caret line. "Line:" appears only for line numbers above zero.
            string result = "";
            bool original = false;
            if (buffer != null)
            {
                if (buffer.getLines().Count != 0)
                {
                    string lineStr = "";
                    if (buffer.getCurrentLine() != null)
                    {
                        string showLine = buffer.getCurrentLine().getOriginalText();
                        result = "";
                        if (buffer.getCurrentLineNumber() > 0)
                        {
                            lineStr = buffer.getCurrentLineNumber() + " ";
                            showLine = lineStr + showLine;
                            result += "Line:" + buffer.getCurrentLineNumber() + ", ";
                        }
                        result += "Statement:" + buffer.getCurrentLineUnitIndex() + " ";
                        result += str + "\r\n";
                        result += showLine + "\r\n";
                        int i;
                        // Now attempt to show which unit was being evaluated
                        LineUnit unit = buffer.getCurrentUnit();
                        if (unit != null)
                        {
                            // need to take account of the line numbers being displayed
                            for (i = 0; i < lineStr.Length; i++)
                                result += " ";
                            int counter = 0;

                            int startPos = unit.getStartPosition();
                            int endPos = unit.getEndPosition();
                            // A start position of -1 means the unit has no recorded position, and
                            // then no caret line is written at all.
                            if (startPos > -1)
                            {
                                // The failing test also advances counter, so the caret loop below
                                // starts at startPos + 1 and writes endPos - startPos carets. For
                                // startPos 2 and endPos 4 this gives two spaces and then two
                                // carets.
                                while (counter++ < startPos)
                                    result += " ";
                                // An end before the start cannot be drawn as a span, so only the
                                // marker "^?" follows the padding.
                                if (endPos >= startPos)
                                {
                                    while (counter++ <= endPos)
                                        result += "^";
                                }
                                else
                                    result += "^?";

                                result += "\r\n";
                            }
                        }
                        original = true;
                    }
                }
            }
            if (!original)
                result = str + "\r\n";
            return result;
        }

        /// <summary>
        /// A utility method to deal with an invalid value during evaluation
        /// </summary>
        /// <param name="value">The invalid value</param>
        /// <returns>The response including the supplied value</returns>
        public static string invalidValue(Value value)
        {
            // value must not be null, because its toString is called directly.
            return "Invalid value " + value.toString() + "";
        }

        /// <summary>
        /// A utility method to retrieve an error string from an error code
        /// </summary>
        /// <param name="errorCode">An integer error code</param>
        /// <returns>A string describing the meaning of the code</returns>
        public static string getErrorString(int errorCode)
        {
            // Negative codes and codes past the end of the table give "" rather than throwing.
            if (errorCode < 0)
                return "";
            if (errorCode < errorTable.Length)
                return errorTable[errorCode];
            return "";
        }

        /// <summary>
        /// Throws a generic TorlafenBasic exception
        /// </summary>
        public static void error()
        {
            // Every error overload always throws and never returns. Because they are declared
            // void, callers still need a following return or throw wherever the compiler requires
            // one.
            throw new TorlafenBasicException(GENERAL_ERROR);
        }

        /// <summary>
        /// Throws an TorlafenBasic exception associate with a code
        /// </summary>
        /// <param name="errorCode">The exception error code to raise</param>
        public static void error(int errorCode)
        {
            throw new TorlafenBasicException(errorCode);
        }

        /// <summary>
        /// Throws an TorlafenBasicException associated with a code and symbol
        /// </summary>
        /// <param name="errorCode">The code to raise</param>
        /// <param name="oneSymbol">The symbol associated</param>
        public static void error(int errorCode, string oneSymbol)
        {
            string[] symbols = new string[] { oneSymbol };
            throw new TorlafenBasicException(errorCode, symbols);
        }

        /// <summary>
        /// Throws an TorlafenBasicException associated with a code and symbol pair
        /// </summary>
        /// <param name="errorCode">The code to raise</param>
        /// <param name="leftSymbol">The left symbol</param>
        /// <param name="rightSymbol">The right symbol - which can be null</param>
        public static void error(int errorCode, string leftSymbol, string rightSymbol)
        {
            string[] symbols = new string[] { leftSymbol, rightSymbol };
            throw new TorlafenBasicException(errorCode, symbols);
        }

        /// <summary>
        /// Throws an TorlafenBasicException associated with a code and symbol array
        /// </summary>
        /// <param name="errorCode">The code to raise</param>
        /// <param name="symbols">The symbol array - which can contain null entries where appropriate</param>
        public static void error(int errorCode, string[] symbols)
        {
            throw new TorlafenBasicException(errorCode, symbols);
        }

        /// <summary>
        /// This method provides a formatted dump of the exception details and stacktrace for a general exception
        /// </summary>
        /// <param name="exception">The exception to dump</param>
        /// <returns>The formatted string dump of the exceptions details</returns>
        public static string formatExceptionDetails(Exception exception)
        {
            // Data keys are enumerated as strings, so a non-string key throws InvalidCastException
            // in the foreach, and a null value throws at ToString.
            string result = "[Additional Detals] : " + "\r\n" + exception.StackTrace + "\r\n" + "[Data] : " + "\r\n";
            foreach (string data in exception.Data.Keys)
            {
                result += "  " + data + " : " + (exception.Data[data].ToString()) + "\r\n";
            }
            result += "[End of Detals]" + "\r\n";
            return result;
        }

        /// <summary>
        /// This method generically handles the syntax error exceptions related to user input 
        /// and the parsing of expressions and statement constructs.  This method throws the exception, it does not return.
        /// </summary>
        /// <param name="errorCode">The associated error code</param>
        /// <param name="lineNumber">The current line number in the program</param>
        /// <param name="units">The program line units to be parsed</param>
        /// <param name="originalText">The source code input</param>
        /// <param name="currentStart">The position of the start of the error</param>
        /// <param name="current">The position of the end of the error</param>
        /// <param name="extra">Any extra information to be displayed</param>
        public static void syntaxError(int errorCode, int lineNumber, LinkedList<LineUnit> units, string originalText, int currentStart, int current, string extra)
        {
            string result = "[Syntax Error] ";
            string lineStr = "";
            if (lineNumber > 0)
            {
                result += "Line:" + lineNumber;
                lineStr = lineNumber + " ";
            }
            if (units != null)
            {
                if (lineNumber > 0)
                    result += ", ";
                // units.Count is the number of units parsed so far on the line, and it is reported
                // as the statement position.
                result += "Statement:" + units.Count;
            }
            // errorCode indexes errorTable directly with no range check, so a code outside the
            // table throws IndexOutOfRangeException here instead of the syntax error.
            result += " : " + errorTable[errorCode] + "\r\n";
            if (extra != null && extra.Length > 0)
                result += extra + "\r\n";
            if (lineNumber > 0)
            {
                result += lineNumber + " ";
            }
            result += originalText + "\r\n";
            // Advance to the correct position
            string caret = "";
            int i;
            for (i = 0; i < lineStr.Length; i++)
                caret += " ";
            for (i = 0; i < currentStart; i++)
                caret += " ";
            for (; i < current; i++)
                caret += "-";
            result += caret + "^";
            // This always throws, so the method never returns normally.
            throw new TorlafenBasicSyntaxError(errorCode, result);
        }

        /// <summary>
        /// This method provides a formatted dump of all the definitions available in the namespace - without any levels or names local to any other include files
        /// </summary>
        /// <param name="ns">The CalsaLio namespace to dump</param>
        /// <returns>The formatted display of the local names with class names</returns>
        public static string dumpLocalNames(Namespace ns)
        {
            string result = Formatting.formatHeading("Namespace: Defintions in immediate scope", true, true);
            LinkedList<string> names = ns.getLocalNames();
            // ElementAt walks the linked list from its head on every call, so these dumps take
            // time proportional to the square of the entry count.
            for (int i = 0; i < names.Count; i++)
            {
                result += names.ElementAt(i) + " :: " + ns.getLocal(names.ElementAt(i)).debugString() + "\r\n";
            }
            return result;
        }

        /// <summary>
        /// This method provides a formatted dump of all the definitions over the whole namespace, including those defined in the immediate scope.
        /// </summary>
        /// <param name="ns">The CalsaLio namespace to display</param>
        /// <returns>A formatted string to display in local names</returns>
        public static string dumpVisibleNames(Namespace ns)
        {
            string result = Formatting.formatHeading("Namespace: All visible defintions", true, true);
            LinkedList<string> names = ns.getGlobalNames();
            for (int i = 0; i < names.Count; i++)
            {
                result += names.ElementAt(i) + " :: " + ns.getGlobal(names.ElementAt(i)).debugString() + "\r\n";
            }
            return result;
        }

        /// <summary>
        /// This method provides a formatted dump of all the definitions hierarchically in the whole namespace, including those defined in the immediate scope.
        /// </summary>
        /// <param name="ns">The CalsaLio namespace to dump</param>
        /// <returns>The formatted lookup table displaying the hierarchical names</returns>
        public static string dumpNamespace(Namespace ns)
        {
            string result = Formatting.formatHeading("Namespace: Detailed contents", true, true);
            LinkedList<LinkedList<string>> names = ns.getCompleteNames();
            int i, n;
            for (i = 0; i < names.Count; i++)
            {
                LinkedList<string> thisLevel = names.ElementAt(i);
                // A level's number is its position in getCompleteNames, and the same index is
                // passed to getFromLevel to fetch each entry.
                result += "Level " + i + "\r\n";
                if (thisLevel.Count == 0)
                {
                    result += "  (empty)" + "\r\n\r\n";
                    continue;
                }
                for (n = 0; n < thisLevel.Count; n++)
                {
                    result += "  " + thisLevel.ElementAt(n) + " :: " + ns.getFromLevel(i, thisLevel.ElementAt(n)).debugString() + "\r\n";
                }
                result += "\r\n";
            }
            return result;
        }

        /// <summary>
        /// This method is a primitive debug utility to dump the line buffer according to the originally parsed text
        /// </summary>
        /// <param name="buff">The line buffer to display</param>
        /// <param name="original">If true display the text in its original *uninterpretted* form</param>
        /// <param name="from">The low line number end of the range to display</param>
        /// <param name="to">The high line number of the range to display</param>
        /// <returns>A formatted string of source code from the buffer</returns>
        public static string dumpBuffer(LineBuffer buff, bool original, int from, int to)
        {
            string result = "";
            string resultLine = "";
            LinkedList<Line> lines = buff.getLines();
            if (lines == null)
                return result;
            for (int i = 0; i < lines.Count; i++)
            {
                // from and to are both inclusive and are compared with line numbers, not list
                // positions. The whole list is walked either way.
                if ((lines.ElementAt(i).getLineNumber() >= from) && (lines.ElementAt(i).getLineNumber() <= to))
                {
                    // In original mode the line number is joined to the original text with no
                    // separator added here.
                    if (!original)
                        resultLine = lines.ElementAt(i).toString();
                    else
                        resultLine = lines.ElementAt(i).getLineNumber() + lines.ElementAt(i).getOriginalText();
                    result += resultLine + "\r\n";
                }
            }
            return result;
        }

        /// <summary>
        /// This method provides a dump of the current for stack - as populated by FOR statements
        /// </summary>
        /// <param name="stack">The stack of type stack which stores the for loops</param>
        /// <returns>A formatted dump showing line and  statement numbers for the currently stacked FOR statements</returns>
        public static string dumpForStack(Stack stack)
        {
            string result = Formatting.formatHeading("FOR stack contents", true, true);
            if (stack == null)
                result += "<null>" + "\r\n";
            else
            {
                LinkedList<CodeRef> forLines = stack.StackList;
                if (forLines == null)
                    result += "<empty>" + "\r\n";

                else
                {
                    for (int i = 0; i < forLines.Count; i++)
                    {
                        result += forLines.ElementAt(i).toString() + "\r\n";
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// This method provides a dump of the file table used to track current file opening
        /// </summary>
        /// <param name="table">The FileTable object to dump</param>
        /// <returns>The formatted dump table contents for the supplied file table</returns>
        public static string dumpFileTable(FileTable table)
        {
            string result = Formatting.formatHeading("File table contents", true, true);
            if (table == null)
            {
                result += "<null>" + "\r\n";
                return result;
            }
            LinkedList<FileEntry> openFiles = table.getCurrentFiles();
            if (openFiles.Count == 0)
            {
                result += "<no open files>" + "\r\n";
                return result;
            }
            for (int i = 0; i < openFiles.Count; i++)
            {
                result += "File[ " + openFiles.ElementAt(i).getHandle() + " ] " + openFiles.ElementAt(i).toString() + "\r\n";
            }
            return result;
        }

        /// <summary>
        /// This method provides an equivalent dump for the GOSUB stack
        /// </summary>
        /// <param name="stack">The GOSUB stack to check</param>
        /// <returns>A formatted dump of the current stacked gosub commands</returns>
        public static string dumpGosubStack(Stack stack)
        {
            string result = Formatting.formatHeading("GOSUB stack contents", true, true);
            if (stack == null)
                result += "<null>" + "\r\n";
            else
            {
                LinkedList<CodeRef> gosubs = stack.StackList;
                if (gosubs == null)
                    result += "<empty>" + "\r\n";
                else
                {
                    for (int i = 0; i < gosubs.Count; i++)
                    {
                        result += "Source => " + gosubs.ElementAt(i).toString() + "\r\n";
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// This method provides a UI dump of the data heap as used by the DATA, READ and RESTORE statements - it lists the
        /// internal value objects for each individual DATA statement.
        /// </summary>
        /// <param name="q">The data heap object to dump</param>
        /// <returns>A formatted display of the data heap, ordered as it was scanned in</returns>
        public static string dumpDataHeap(DataQueue q)
        {
            string result = Formatting.formatHeading("DATA heap contents", true, true);
            if (q == null)
                result += "<null>" + "\r\n";
            else
            {
                LinkedList<DataLine> items = q.getQ();
                if (items == null)
                    result += "<empty>" + "\r\n";
                else
                {
                    for (int i = 0; i < items.Count; i++)
                    {
                        Value[] values = items.ElementAt(i).data;
                        int lineNumber = items.ElementAt(i).lineNumber;
                        for (int n = 0; n < values.Length; n++)
                        {
                            // Each value of a DATA line prints on its own row tagged with the line
                            // number, and a blank row follows each DATA line.
                            result += "Line : " + lineNumber + " : " + values[n].toString() + "\r\n";
                        }
                        result += "\r\n";
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// This method provides a formatted UI description of the current graphics screen table
        /// </summary>
        /// <param name="st">The screen table to dump</param>
        /// <returns>A formatted debug dump of the screen table contents</returns>
        public static string dumpScreenTable(ScreenTable st)
        {
            string result = Formatting.formatHeading("Table of Graphics Screens", true, true);
            if (st == null)
                result += "<null>" + "\r\n";
            else
            {
                ScreenMap[] maps = st.Screens;
                if (maps == null)
                    result += "<empty>" + "\r\n";
                else
                {
                    for (int i = 0; i < maps.Length; i++)
                    {
                        // The screen array may have null slots, and only occupied ones print. The
                        // id comes from the ScreenMap, not from the slot index.
                        if (maps[i] != null)
                        {
                            ScreenMap smap = maps[i];
                            Size size = smap.screen.ScreenSize;
                            result += "Screen: " + smap.id + " :: Dimensions " + size.Width + "x" + size.Height + "\r\n";
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// This method provides a formatted UI description of the current image table
        /// </summary>
        /// <param name="title">A label for the table display</param>
        /// <param name="table">The ImageRecord table to dump</param>
        /// <returns>A formatted debug dump of the contents of an image record lookup table</returns>
        public static string dumpImageTable(string title, GrowableTable<ImageRecord> table)
        {
            string result = Formatting.formatHeading(title, true, true);
            if (table == null)
                result += "<null>" + "\r\n";
            else
            {
                ImageRecord[] maps = table.TableArray;
                for (int i = 0; i < maps.Length; i++)
                {
                    if (maps[i] != null)
                    {
                        string size = maps[i].bitmap.Width + "x" + maps[i].bitmap.Height;
                        string name = Formatting.quote(maps[i].filename);
                        string type = (maps[i].isTransparent ? "Transparent" : "Opaque") + " " + (maps[i].isSprite ? "Sprite" : "Bitmap");
                        // transparencyColor prints as eight lowercase hex digits and the slot
                        // index as three decimal digits, so slot 7 shows as "[ 007 ]".
                        string transparency = maps[i].isTransparent ? " (Color: 0x" + string.Format("{0:x8}", maps[i].transparencyColor) + ")" : "";
                        string id = "[ " + string.Format("{0:d3}", i) + " ]";
                        result += "Id: " + id + ", Size " + size + ", Source: " + name + ", Type: " + type + transparency + "\r\n";
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// This method provides a formatted UI description of the module table
        /// </summary>
        /// <param name="table">The ModuleInstance object to display</param>
        /// <param name="currentIndex">The index of the current module, which is marked with '*'</param>
        /// <returns>A formated display of the module table contents</returns>
        public static string dumpModuleTable(GrowableTable<ModuleInstance> table, int currentIndex)
        {
            string result = Formatting.formatHeading("Current Modules", true, true);
            if (table == null)
                result += "<null>" + "\r\n";
            else
            {
                ModuleInstance[] maps = table.TableArray;
                string indent = "";
                // The one-space indent is used only when a current module is given, so unmarked
                // rows line up with the row prefixed by "*".
                if (currentIndex > -1)
                    indent = " ";

                for (int i = 0; i < maps.Length; i++)
                {
                    if (maps[i] != null)
                    {
                        if (currentIndex == i)
                            result += "*";
                        else
                            result += indent;
                        result += "Id [ " + i + " ] ";
                        // lrange holds the lowest and highest line numbers, and null means the
                        // module has no lines.
                        int[] lrange = maps[i].code.getLineNumberRange();
                        if (lrange != null)
                            result += "Line range: " + lrange[0] + " to " + lrange[1];
                        else
                            result += "(empty)";
                        result += " \"" + maps[i].description + "\"\r\n";
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// This method dumps the current runtime module stack - showing which modules are live, along with any 
        /// imbedded code they may hold, such as included library files, or compiled but yet to be run.
        /// </summary>
        /// <param name="stack">The module stack to dump</param>
        /// <returns>A formatted debug dump of the runtime module stack</returns>
        public static string dumpModuleStack(GrowableStack<ModuleInstance> stack)
        {
            string result = Formatting.formatHeading("Current Runtime Stack", true, true);
            if (stack == null)
                result += "<null>" + "\r\n";
            else
            {
                ModuleInstance[] maps = stack.StackArray;
                for (int i = 0; i < maps.Length; i++)
                {
                    if (maps[i] != null)
                    {
                        result += "Id [ " + i + " ] ";
                        // Interactive entries show only the text of their first line and no
                        // description. Other entries show their line range and description.
                        if (maps[i].interactive)
                        {
                            result += "Interactive Line ";
                            LinkedList<Line> lines = maps[i].code.getLines();
                            string lstr = "";
                            if (lines.Count > 0)
                            {
                                lstr += " : " + lines.ElementAt(0).getOriginalText();
                            }
                            result += lstr + "\r\n";
                        }
                        else
                        {
                            int[] lrange = maps[i].code.getLineNumberRange();
                            if (lrange != null)
                                result += "Line range: " + lrange[0] + " to " + lrange[1];
                            else
                                result += "No program";
                            result += " \"" + maps[i].description + "\"\r\n";
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// This method dumps the contents of the plugin table - showing the key with syonpsis only
        /// </summary>
        /// <param name="table">The plugin table to dump</param>
        /// <returns>A formatted debug dump of the plugin table</returns>
        public static string dumpPluginTable(Hashtable table)
        {
            string result = Formatting.formatHeading("Plugin Table", true, true);
            if (table == null)
                result += "<null>" + "\r\n";
            else
            {
                // Keys must be strings and values TorlafenBasicPlugin, or the foreach or the cast
                // throws InvalidCastException.
                foreach (string key in table.Keys)
                {
                    result += "Plugin: " + key + " : " + ((TorlafenBasicPlugin)table[key]).Synopsis + "\r\n";
                }
            }
            return result;
        }

        /// <summary>
        /// This method dumps the text of the supplied character table of patterns loaded in the base interpreter or any derived object
        /// </summary>
        /// <param name="table">The character table of patterns to dump</param>
        /// <returns>A formatted debug dump of the character patterns </returns>
        public static string dumpCharTable(string[] table)
        {
            string result = Formatting.formatHeading("Table of Current Character Patterns", true, true);
            if (table == null)
                result += "<null>" + "\r\n";
            else
            {
                for (int i = 0; i < table.Length; i++)
                {
                    result += string.Format("/* {0:d3} */ ", i) + "\"" + table[i] + "\"," + "\r\n";
                }
            }
            return result;
        }

        /// <summary>
        /// This method provides a lot of information about the compiled program line structures, including operation counts, comment counts etc.
        /// </summary>
        /// <param name="buffer">The line buffer holding the compiled but not run code</param>
        /// <returns>A formatted debug dump of the line buffer statistics and operation counts</returns>
        public static string codeStatistics(LineBuffer buffer)
        {
            if (buffer == null)
                return "No program buffer" + "\r\n";
            string result = Formatting.formatHeading("Operation Counts", true, true);
            int comments = 0;
            int maxStatements = 0;
            int totalStatements = 0;
            int i, n;
            Line l;
            LinkedList<Line> lines = buffer.getLines();
            if (lines == null)
                return "No program" + "\r\n";
            if (lines.Count == 0)
                return "No program lines" + "\r\n";
            for (i = 0; i < Op.ops.Length; i++)
            {
                // TO, STEP and assignment tokens are left out of the per-operation counts.
                if (Op.ops[i].token == Op.TO_TOKEN || Op.ops[i].token == Op.STEP_TOKEN || Op.ops[i].token == Op.ASSIGNMENT_TOKEN)
                    continue;
                int[] occurrences = buffer.countOperations(Op.ops[i].token, true);
                result += "[" + Op.ops[i].name + " : " + ((occurrences == null) ? 0 : occurrences.Length) + "]" + "\r\n";
                if (occurrences != null)
                {
                    // The REM count doubles as the comment total in the summary.
                    if (Op.ops[i].token == Op.REM_TOKEN)
                    {
                        comments = occurrences.Length;
                    }
                }
            }

            for (i = n = 0; i < lines.Count; i++)
            {
                l = lines.ElementAt(i);
                n += l.getNumUnits();
                if (l.getNumUnits() > maxStatements)
                {
                    maxStatements = l.getNumUnits();
                }
            }
            totalStatements = n;
            result += Formatting.formatHeading("Summary Counts", false, true);
            result += "Number of lines             : " + lines.Count + "\r\n";
            // The range comes from the first and last list entries, so it shows the lowest and
            // highest numbers only when the buffer keeps its lines in order.
            result += "Line number range           : " + lines.First().getLineNumber() + " - " + lines.Last().getLineNumber() + "\r\n";
            result += "Maximum statements on a line: " + maxStatements + "\r\n";
            result += "Total number of statements  : " + totalStatements + "\r\n";
            // The percentage uses integer division, so 3 comments over 8 lines prints 37%. The
            // average uses floating point, so 10 statements over 4 lines prints 2.5.
            result += "Total number of comments    : " + comments + "(" + ((comments * 100) / lines.Count) + "%)" + "\r\n";
            result += "Average statements per line : " + (double)totalStatements / (double)lines.Count + "\r\n";
            return result;
        }

        /// <summary>
        /// This method creates a transparent image bitmap from the supplied original
        /// Useful for building sprites for use in later render operations on a compatible screen
        /// </summary>
        /// <param name="sprite">The original bitmap</param>
        /// <param name="transparent">An integer ARGB value describing the transparent colour</param>
        /// <returns>A transparent version of the bitmap</returns>
        public static Bitmap createTransparentImage(System.Drawing.Bitmap sprite, int transparent)
        {
            // The bitmap is copied so the source image keeps its colours. Color.FromArgb(int)
            // takes all 32 bits, alpha included.
            Bitmap newSprite = new Bitmap(sprite);
            newSprite.MakeTransparent(Color.FromArgb(transparent));
            return newSprite;
        }

        /// <summary>
        /// This method creates a compatible image bitmap - a new blank bitmap of the given size with
        /// the specified transparent colour.
        /// </summary>
        /// <param name="width">The width of the image in pixels</param>
        /// <param name="height">The height of the image in pixels</param>
        /// <param name="transparency">An integer ARGB value describing the transparent colour</param>
        /// <returns>A new bitmap with the specified transparent colour</returns>
        public static Bitmap createCompatible(int width, int height, int transparency)
        {
            Bitmap newSprite = new Bitmap(width, height);
            newSprite.MakeTransparent(Color.FromArgb(transparency));
            return newSprite;
        }

        /// <summary>
        /// A utility method to strip the line numbers from a source text block and return only the code elements 
        /// in a carriage return-linefeed ("\r\n") separated block
        /// </summary>
        /// <param name="buffer">A line buffer to strip - of compiled or parsed code</param>
        /// <returns>A sequence of carriage return line feed separated strings containing the original text</returns>
        public static string getLinelessSource(LineBuffer buffer)
        {
            // buffer must not be null, because getLines is called on it directly. Every line, the
            // last included, ends in CRLF, and an empty buffer gives "".
            string p = "";
            LinkedList<Line> lines = buffer.getLines();
            if (lines == null)
            {
                return "";
            }
            if (lines.Count == 0)
            {
                return "";
            }
            for (int i = 0; i < lines.Count; i++)
            {
                p = p + lines.ElementAt(i).getOriginalText() + "\r\n";
            }
            return p;
        }

        /// <summary>
        /// This delegate is actually useful - its used to block the calling thread until the editor completes its execution, otherwise with classic decouple to avoid thread lock 
        /// type programming we used to have to used APM or serious thread pattern work.  Actually this patterns works because the editor implementation in this general form waits for 
        /// message loop handling - since the editor is a user interface - the message loop is shared with the actual invoking thread, but it never gets control, because it is blocked
        /// on its delegate.  Simples.
        /// </summary>
        private delegate LineBuffer EditorDelegate(TorlafenBasicIO ioObject, string code, bool assumeLineNumbers);

        /// <summary>
        /// This method provides the bridge between the interpreter and a form type object such that the editors may be used
        /// </summary>
        /// <param name="ioObject">An Torlafen BASIC I/O object</param>
        /// <param name="code">A string of code to edit</param>
        /// <param name="assumeLineNumbers">Assume the supplied strings are already numbered</param>
        /// <returns>A line buffer containing the result or null if the edit was cancelled</returns>
        public static LineBuffer programEditor(TorlafenBasicIO ioObject, string code, bool assumeLineNumbers)
        {
            // We may need to invoke the editor as a separate task
            // If that is the case the UI handle will be cross thread
            // and an invoke is needed to sync the calling threads
            // because our object is a serial thread actually
            if (ioObject != null && ioObject is System.Windows.Forms.Form && ((System.Windows.Forms.Form)ioObject).InvokeRequired)
            {
                // Form.Invoke runs internalProgramEditor on the form's UI thread and blocks this
                // thread until it returns. The result comes back as object, hence the cast. If
                // ioObject is not a Form, or the call is already on its UI thread, the editor runs
                // directly below.
                System.Windows.Forms.Form form = (System.Windows.Forms.Form)ioObject;
                EditorDelegate ed = new EditorDelegate(internalProgramEditor);
                return (LineBuffer)form.Invoke(ed, new object[] { ioObject, code, assumeLineNumbers });
            }
            // Otherwise - we can just run the damn thing
            return internalProgramEditor(ioObject, code, assumeLineNumbers);
        }

        /// <summary>
        /// This method runs the edit loop on the supplied TorlafenBasicIO object, parsing the edited text and
        /// offering a re-edit when errors are found
        /// </summary>
        /// <param name="ioObject">An Torlafen BASIC I/O object</param>
        /// <param name="code">A string of code to edit</param>
        /// <param name="assumeLineNumbers">Assume the supplied strings are already numbered</param>
        /// <returns>A line buffer containing the result or null if the edit was cancelled</returns>
        private static LineBuffer internalProgramEditor(TorlafenBasicIO ioObject, string code, bool assumeLineNumbers)
        {
            // The loop runs until the user accepts, declines or cancels. A null from editProgram
            // means cancel.
            LineBuffer result = null;
            string text = code;
            int lineNumber = 10;
            while (true)
            {
                String tryStr = ioObject.editProgram(text);
                if (tryStr == null)
                    return null;

                // Text returned unchanged also gives null, so callers see "no change" the same as
                // a cancel. On a re-edit the comparison is with the annotated text last shown.
                if (tryStr.Equals(text))
                    return null;

                result = new LineBuffer();
                System.IO.StringReader reader = new System.IO.StringReader(tryStr);
                Line l;
                string readStr = "start";
                string newText = "";
                bool errorsFound = false;
                // Numbering restarts at 10 on every pass and steps by 10, so the first kept line
                // is 10 and the next is 20.
                lineNumber = 10;
                while (readStr != null)
                {
                    readStr = reader.ReadLine();
                    if (readStr != null)
                    {
                        readStr = readStr.Trim();
                        // Blank lines are skipped before numbering, so they use no line number and
                        // are dropped from newText.
                        if (readStr.Equals(""))
                            continue;
                        // With assumeLineNumbers, lines beginning with "'" are skipped entirely
                        // and are not carried into newText either.
                        if (assumeLineNumbers && readStr.StartsWith("'"))
                            continue;
                        try
                        {
                            l = new Line();
                            if (!assumeLineNumbers)
                            {
                                l.setLineNumber(lineNumber);
                                // The number advances before parsing, so a line that fails still
                                // uses its number and the lines after it keep the same numbers.
                                lineNumber += 10;
                            }
                            l.parse(" " + readStr);
                            result.addLine(l);
                        }
                        catch (Exception e)
                        {
                            l = null;
                            errorsFound = true;
                            if (e is TorlafenBasicSyntaxError)
                            {
                                string eStr = Formatting.commentify(((TorlafenBasicSyntaxError)e).SyntaxErrorString);
                                ioObject.printError(eStr + "\r\n");
                                // The error text goes into newText above the offending line, and
                                // the line itself is still appended below it, so a re-edit shows
                                // each message beside its source.
                                newText += "\r\n" + eStr + "\r\n";
                            }
                            else
                            {
                                ioObject.printError(e.Message + "\r\n");
                                newText += "\r\n" + Formatting.commentify(e.Message + "\r\n");
                            }
                        }
                        newText += readStr + "\r\n";
                    }
                }

                if (!errorsFound)
                {
                    // Even an error-free parse is applied only after confirmation. Declining
                    // discards the result and returns null.
                    if (!Output.yesNoMessage("SUCCESS - No Errors!\r\nDo you wish to update the program?"))
                        return null;
                    return result;
                }

                if (!Output.yesNoMessage("Errors occurred - re-edit?"))
                    return null;

                // The next pass edits newText, annotations included.
                text = newText;
            }
        }


    }
    // end Env
}

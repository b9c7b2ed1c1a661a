/*
 * Holds the interpreter's keyword tables, mapping statement and function names to integer tokens.
 * Statement tokens and function tokens are two separate numbering spaces that both start at 1, so
 * a token value only has meaning together with its table. On first use of the class, the static
 * constructor fills ops and functions, attaches help text read from the embedded OpsHelp.txt
 * resource, and builds a name lookup for functions. Lookups go by uppercased name: getToken and
 * getName search statements only, isFunction searches functions only, and helpString searches
 * both. Small helpers also classify single characters as separator, whitespace or terminator.
 */
using System.Collections;
using System.Reflection;
using System.IO;
using RenroNor;

namespace CalsaLio
{
    public class Op
    {
        /// <summary>
        /// Returned by getToken and isFunction when a name is not found in their table.
        /// </summary>
        public const int UNDEFINED_TOKEN = -1;

        /// <summary>
        /// Statement tokens. EXPRESSION_TOKEN, LITERAL_TOKEN, IDENTIFIER_TOKEN and the four
        /// arithmetic tokens have no entry in ops, so getName returns null for them.
        /// </summary>
        public const int DIM_TOKEN = 1;
        public const int LET_TOKEN = 2;
        public const int GOTO_TOKEN = 3;
        public const int GOSUB_TOKEN = 4;
        public const int RETURN_TOKEN = 5;
        public const int INPUT_TOKEN = 6;
        public const int PRINT_TOKEN = 7;
        public const int READ_TOKEN = 8;
        public const int DATA_TOKEN = 9;
        public const int REM_TOKEN = 10;
        public const int IF_TOKEN = 11;
        public const int BITMAP_TOKEN = 12;
        public const int FOR_TOKEN = 13;
        public const int TO_TOKEN = 14;
        public const int STEP_TOKEN = 15;
        public const int NEXT_TOKEN = 16;
        public const int END_TOKEN = 17;
        public const int ASSIGNMENT_TOKEN = 18;
        public const int EXPRESSION_TOKEN = 19;
        public const int LABEL_TOKEN = 20;
        public const int LITERAL_TOKEN = 21;
        public const int PLUS_TOKEN = 22;
        public const int MINUS_TOKEN = 23;
        public const int MULTIPLY_TOKEN = 24;
        public const int DIVIDE_TOKEN = 25;
        public const int AND_TOKEN = 26;
        public const int NOT_TOKEN = 27;
        public const int OR_TOKEN = 28;
        public const int XOR_TOKEN = 29;
        public const int CLS_TOKEN = 30;
        public const int IDENTIFIER_TOKEN = 31;
        public const int RESTORE_TOKEN = 32;
        public const int ARRAYINFO_TOKEN = 33;
        public const int ERROR_TOKEN = 34;
        public const int THEN_TOKEN = 35;
        public const int DEFFN_TOKEN = 36;
        public const int CLOSE_TOKEN = 37;
        public const int PUT_TOKEN = 38;
        public const int ERASE_TOKEN = 39;
        public const int STATS_TOKEN = 40;
        public const int MODULE_TOKEN = 41;
        public const int NEW_TOKEN = 42;
        public const int LOAD_TOKEN = 43;
        public const int SAVE_TOKEN = 44;
        public const int RUN_TOKEN = 45;
        public const int RESET_TOKEN = 46;
        public const int SCREEN_TOKEN = 47;
        public const int LINE_TOKEN = 48;
        public const int CIRCLE_TOKEN = 49;
        public const int PAINT_TOKEN = 50;
        public const int WRITE_TOKEN = 51;
        public const int PLOT_TOKEN = 52;
        public const int SPRITE_TOKEN = 53;
        public const int PATTERN_TOKEN = 54;
        public const int CLEAR_TOKEN = 55;
        public const int FUNCTION_TOKEN = 56;
        public const int SOUND_TOKEN = 57;
        public const int ON_TOKEN = 58;
        public const int VOID_TOKEN = 59;
        public const int POP_TOKEN = 60;
        public const int STOP_TOKEN = 61;
        public const int CONT_TOKEN = 62;
        public const int SCOPE_TOKEN = 63;
        public const int DESCOPE_TOKEN = 64;
        public const int CURSOR_TOKEN = 65;
        public const int SCROLL_TOKEN = 66;

        /// <summary>
        /// Function tokens, which reuse the statement numbers: 1 is both DIM_TOKEN and ABS_TOKEN.
        /// </summary>
        public const int ABS_TOKEN = 1;
        public const int PLUGIN_TOKEN = 2;
        public const int KEYPRESSED_TOKEN = 3;
        public const int MOUSEPRESSED_TOKEN = 4;
        public const int PI_TOKEN = 5;
        public const int DEG_TOKEN = 6;
        public const int RAD_TOKEN = 7;
        public const int INT_TOKEN = 8;
        public const int FLOAT_TOKEN = 9;
        public const int HEX_TOKEN = 10;
        public const int OCT_TOKEN = 11;
        public const int BIN_TOKEN = 12;
        public const int SQR_TOKEN = 13;
        public const int LN_TOKEN = 14;
        public const int EXP_TOKEN = 15;
        public const int LOG_TOKEN = 16;
        public const int SIN_TOKEN = 17;
        public const int COS_TOKEN = 18;
        public const int TAN_TOKEN = 19;
        public const int RND_TOKEN = 20;
        public const int ROUND_TOKEN = 21;
        public const int ACOS_TOKEN = 22;
        public const int ASIN_TOKEN = 23;
        public const int ATAN_TOKEN = 24;
        public const int STR_TOKEN = 25;
        public const int CHR_TOKEN = 26;
        public const int VAL_TOKEN = 27;
        public const int MID_TOKEN = 28;
        public const int LEFT_TOKEN = 29;
        public const int RIGHT_TOKEN = 30;
        public const int LEN_TOKEN = 32;
        public const int ASC_TOKEN = 33;
        public const int SGN_TOKEN = 34;
        public const int TIME_TOKEN = 35;
        public const int UPPER_TOKEN = 36;
        public const int LOWER_TOKEN = 37;
        public const int PTEST_TOKEN = 38;
        public const int OPEN_TOKEN = 39;
        public const int GET_TOKEN = 40;
        public const int EOF_TOKEN = 41;
        public const int INKEY_TOKEN = 42;
        public const int INMOUSE_TOKEN = 43;
        public const int CONTAINS_TOKEN = 44;
        public const int MATCHES_TOKEN = 45;
        public const int ERRORSTRING_TOKEN = 46;
        public const int ERRORCODE_TOKEN = 47;
        public const int FORMAT_TOKEN = 48;
        public const int FILES_TOKEN = 49;
        public const int MODULEFUNCTION_TOKEN = 50;
        public const int INJECT_TOKEN = 51;
        public const int TYPEOF_TOKEN = 52;
        public const int ELEMENTTYPE_TOKEN = 53;
        public const int PROJECT_TOKEN = 54;
        public const int SHELL_TOKEN = 55;
        public const int SCOPEFUNCTION_TOKEN = 56;
        public const int KEYTOCHARFUNCTION_TOKEN = 57;
        public const int CHARTOKEYFUNCTION_TOKEN = 58;
        public const int SPLITFUNCTION_TOKEN = 59;
        public const int TRIMFUNCTION_TOKEN = 60;
        public const int DIMENSIONSFUNCTION_TOKEN = 61;

        /// <summary>
        /// Maps each function name exactly as spelled in functions (uppercase, including any
        /// trailing $) to its record. Hashtable keys are case-sensitive by default, which is why
        /// isFunction uppercases its input.
        /// </summary>
        public static Hashtable functionCache = null;
        public static KeywordRecord[] ops;
        public static KeywordRecord[] functions;
        static Op()
        {
            // The array length must equal the number of entries assigned below. An unfilled slot
            // stays null and would throw in every loop that reads .name.
            ops = new KeywordRecord[57];
            // Names are uppercase because every lookup uppercases its input. MODULE, SCOPE and
            // ERROR also appear in functions, so one word can be both a statement and a function.
            ops[0] = new KeywordRecord ("AND", AND_TOKEN);
            ops[1] = new KeywordRecord ("STOP", STOP_TOKEN);
            ops[2] = new KeywordRecord ("CONT", CONT_TOKEN);
            ops[3] = new KeywordRecord ("LABEL", LABEL_TOKEN);
            ops[4] = new KeywordRecord ("BITMAP", BITMAP_TOKEN);
            ops[5] = new KeywordRecord ("OR", OR_TOKEN);
            ops[6] = new KeywordRecord ("XOR", XOR_TOKEN);
            ops[7] = new KeywordRecord ("NOT", NOT_TOKEN);
            ops[8] = new KeywordRecord ("DIM", DIM_TOKEN);
            ops[9] = new KeywordRecord ("ARRAYINFO", ARRAYINFO_TOKEN);
            ops[10] = new KeywordRecord ("LET", Op.LET_TOKEN);
            ops[11] = new KeywordRecord ("DEFFN", DEFFN_TOKEN);
            ops[12] = new KeywordRecord ("GOTO", GOTO_TOKEN);
            ops[13] = new KeywordRecord ("ERROR", ERROR_TOKEN);
            ops[14] = new KeywordRecord ("GOSUB", GOSUB_TOKEN);
            ops[15] = new KeywordRecord ("RETURN", RETURN_TOKEN);
            ops[16] = new KeywordRecord ("INPUT", INPUT_TOKEN);
            ops[17] = new KeywordRecord ("PRINT", PRINT_TOKEN);
            ops[18] = new KeywordRecord ("READ", READ_TOKEN);
            ops[19] = new KeywordRecord ("DATA", DATA_TOKEN);
            ops[20] = new KeywordRecord ("REM", REM_TOKEN);
            ops[21] = new KeywordRecord ("IF", IF_TOKEN);
            ops[22] = new KeywordRecord ("THEN", THEN_TOKEN);
            ops[23] = new KeywordRecord ("FOR", FOR_TOKEN);
            ops[24] = new KeywordRecord ("TO", TO_TOKEN);
            ops[25] = new KeywordRecord ("STEP", STEP_TOKEN);
            ops[26] = new KeywordRecord ("NEXT", NEXT_TOKEN);
            ops[27] = new KeywordRecord ("END", END_TOKEN);
            ops[28] = new KeywordRecord ("CLS", CLS_TOKEN);
            ops[29] = new KeywordRecord ("CLOSE", CLOSE_TOKEN);
            ops[30] = new KeywordRecord ("PUT", PUT_TOKEN);
            ops[31] = new KeywordRecord ("ERASE", ERASE_TOKEN);
            ops[32] = new KeywordRecord ("STATS", STATS_TOKEN);
            ops[33] = new KeywordRecord ("MODULE", MODULE_TOKEN);
            ops[34] = new KeywordRecord ("NEW", NEW_TOKEN);
            ops[35] = new KeywordRecord ("POP", POP_TOKEN);
            ops[36] = new KeywordRecord ("LOAD", LOAD_TOKEN);
            ops[37] = new KeywordRecord ("SAVE", SAVE_TOKEN);
            ops[38] = new KeywordRecord ("RUN", RUN_TOKEN);
            ops[39] = new KeywordRecord ("SCREEN", SCREEN_TOKEN);
            ops[40] = new KeywordRecord ("LINE", LINE_TOKEN);
            ops[41] = new KeywordRecord ("CIRCLE", CIRCLE_TOKEN);
            ops[42] = new KeywordRecord ("PAINT", PAINT_TOKEN);
            ops[43] = new KeywordRecord ("WRITE", WRITE_TOKEN);
            ops[44] = new KeywordRecord ("PLOT", PLOT_TOKEN);
            ops[45] = new KeywordRecord ("SPRITE", SPRITE_TOKEN);
            ops[46] = new KeywordRecord ("PATTERN", PATTERN_TOKEN);
            ops[47] = new KeywordRecord ("CLEAR", CLEAR_TOKEN);
            ops[48] = new KeywordRecord ("RESTORE", RESTORE_TOKEN);
            ops[49] = new KeywordRecord ("SOUND", SOUND_TOKEN);
            ops[50] = new KeywordRecord ("ON", ON_TOKEN);
            ops[51] = new KeywordRecord ("VOID", VOID_TOKEN);
            ops[52] = new KeywordRecord ("SCOPE", SCOPE_TOKEN);
            ops[53] = new KeywordRecord ("DESCOPE", DESCOPE_TOKEN);
            ops[54] = new KeywordRecord ("CURSOR", CURSOR_TOKEN);
            ops[55] = new KeywordRecord ("SCROLL", SCROLL_TOKEN);

            // This name is mixed case, so getToken, which uppercases its input, can never match
            // it. It is reached only through getName(ASSIGNMENT_TOKEN).
            ops[56] = new KeywordRecord ("<Assignment>", ASSIGNMENT_TOKEN);

            // The same length rule as ops applies. Names must also be unique, because
            // cacheFunctions uses Hashtable.Add, which throws on a duplicate key and would make
            // this static constructor fail.
            functions = new KeywordRecord[60];
            functions[0] = new KeywordRecord ("ABS", ABS_TOKEN);
            functions[1] = new KeywordRecord ("PLUGIN", PLUGIN_TOKEN);
            functions[2] = new KeywordRecord ("KEYPRESSED", KEYPRESSED_TOKEN);
            functions[3] = new KeywordRecord ("MOUSEPRESSED", MOUSEPRESSED_TOKEN);
            functions[4] = new KeywordRecord ("PI", PI_TOKEN);
            functions[5] = new KeywordRecord ("DEG", DEG_TOKEN);
            functions[6] = new KeywordRecord ("RAD", RAD_TOKEN);
            functions[7] = new KeywordRecord ("INT", INT_TOKEN);
            functions[8] = new KeywordRecord ("FLOAT", FLOAT_TOKEN);
            functions[9] = new KeywordRecord ("HEX$", HEX_TOKEN);
            functions[10] = new KeywordRecord ("OCT$", OCT_TOKEN);
            functions[11] = new KeywordRecord ("BIN$", BIN_TOKEN);
            functions[12] = new KeywordRecord ("SQR", SQR_TOKEN);
            functions[13] = new KeywordRecord ("LN", LN_TOKEN);
            functions[14] = new KeywordRecord ("EXP", EXP_TOKEN);
            functions[15] = new KeywordRecord ("LOG", LOG_TOKEN);
            functions[16] = new KeywordRecord ("SIN", SIN_TOKEN);
            functions[17] = new KeywordRecord ("COS", COS_TOKEN);
            functions[18] = new KeywordRecord ("TAN", TAN_TOKEN);
            functions[19] = new KeywordRecord ("RND", RND_TOKEN);
            functions[20] = new KeywordRecord ("ROUND", ROUND_TOKEN);
            functions[21] = new KeywordRecord ("ACOS", ACOS_TOKEN);
            functions[22] = new KeywordRecord ("ASIN", ASIN_TOKEN);
            functions[23] = new KeywordRecord ("ATAN", ATAN_TOKEN);
            functions[24] = new KeywordRecord ("STR$", STR_TOKEN);
            functions[25] = new KeywordRecord ("CHR$", CHR_TOKEN);
            functions[26] = new KeywordRecord ("VAL", VAL_TOKEN);
            functions[27] = new KeywordRecord ("MID$", MID_TOKEN);
            functions[28] = new KeywordRecord ("LEFT$", LEFT_TOKEN);
            functions[29] = new KeywordRecord ("RIGHT$", RIGHT_TOKEN);
            functions[30] = new KeywordRecord ("LEN", LEN_TOKEN);
            functions[31] = new KeywordRecord ("ASC", ASC_TOKEN);
            functions[32] = new KeywordRecord ("SGN", SGN_TOKEN);
            functions[33] = new KeywordRecord ("TIME$", TIME_TOKEN);
            functions[34] = new KeywordRecord ("UPPER$", UPPER_TOKEN);
            functions[35] = new KeywordRecord ("LOWER$", LOWER_TOKEN);
            functions[36] = new KeywordRecord ("PTEST", PTEST_TOKEN);
            functions[37] = new KeywordRecord ("OPEN", OPEN_TOKEN);
            functions[38] = new KeywordRecord ("GET", GET_TOKEN);
            functions[39] = new KeywordRecord ("EOF", EOF_TOKEN);
            functions[40] = new KeywordRecord ("INKEY$", INKEY_TOKEN);
            functions[41] = new KeywordRecord ("INMOUSE", INMOUSE_TOKEN);
            functions[42] = new KeywordRecord ("CONTAINS", CONTAINS_TOKEN);
            functions[43] = new KeywordRecord ("MATCHES", MATCHES_TOKEN);
            functions[44] = new KeywordRecord ("ERROR$", ERRORSTRING_TOKEN);
            functions[45] = new KeywordRecord ("ERROR", ERRORCODE_TOKEN);
            functions[46] = new KeywordRecord ("MODULE", MODULEFUNCTION_TOKEN);
            functions[47] = new KeywordRecord ("INJECT$", INJECT_TOKEN);
            functions[48] = new KeywordRecord ("FORMAT$", FORMAT_TOKEN);
            functions[49] = new KeywordRecord ("TYPEOF$", TYPEOF_TOKEN);
            functions[50] = new KeywordRecord ("ELEMENTTYPE$", ELEMENTTYPE_TOKEN);
            functions[51] = new KeywordRecord ("PROJECT", PROJECT_TOKEN);
            functions[52] = new KeywordRecord ("FILES$", FILES_TOKEN);
            functions[53] = new KeywordRecord ("SHELL$", SHELL_TOKEN);
            functions[54] = new KeywordRecord ("SCOPE", SCOPEFUNCTION_TOKEN);
            functions[55] = new KeywordRecord ("KEYTOCHAR$", KEYTOCHARFUNCTION_TOKEN);
            functions[56] = new KeywordRecord ("CHARTOKEY$", CHARTOKEYFUNCTION_TOKEN);
            functions[57] = new KeywordRecord ("SPLIT$", SPLITFUNCTION_TOKEN);
            functions[58] = new KeywordRecord ("TRIM$", TRIMFUNCTION_TOKEN);
            functions[59] = new KeywordRecord ("DIMENSIONS", DIMENSIONSFUNCTION_TOKEN);

            // Both calls need the tables above filled first; help text is set on the existing
            // records in place.
            populateHelp();
            cacheFunctions();
        }

        /// <summary>
        /// Parses the help file as a series of entries. An entry is a line starting with "name "
        /// followed by a value wrapped in one delimiter character on each side, then a line
        /// starting with "begin", then body lines up to a line that is just "end". The keywords are
        /// matched case-insensitively, but the extracted name is compared case-sensitively with the
        /// uppercase table names.
        /// </summary>
        public static void populateHelp ()
        {
            Assembly a = Assembly.GetExecutingAssembly ();
            Stream stream = a.GetManifestResourceStream ("CalsaLio.OpsHelp.txt");
            StreamReader reader = new StreamReader (stream);
            string contents = reader.ReadToEnd();
            reader.Close();

            /*
             * Normalize to UNIX convention.
             */
            contents = contents.Replace ("\r\n", "\n");

            // After the CRLF normalization above, splitting on LF leaves no stray carriage returns
            // in the lines; body lines are rejoined with CRLF below.
            string[] lines = contents.Split ('\n');
            int i = 0;
            string name;
            int index;
            string help;
            bool found;

            while (i < lines.Length)
            {
                /*
                 * Look for the next help item.
                 */
                if (!lines[i].ToLower().Trim().StartsWith ("name ")) 
                {
                    i += 1;
                    continue;
                }
                // Takes the text after the five-character "name " prefix and drops its first and
                // last characters, so name "LEFT$()" gives "LEFT$()" and then LEFT$(). Exactly one
                // space must follow the keyword, otherwise the first dropped character is a space
                // instead of the delimiter.
                name = lines[i].Trim().Substring (5);
                index = name.Length; 
                name = name.Substring (1, index-2);

                i += 1;
                // If the line after the name is not "begin", the entry is dropped and scanning
                // resumes two lines after the name line.
                if (!lines[i].ToLower().Trim().StartsWith ("begin")) 
                {
                    i += 1;
                    continue;
                }
                i += 1;
                // Each body line gets CRLF appended, so a two-line body becomes
                // "line1\r\nline2\r\n".
                help = "";
                // Collection stops at the first line whose trimmed, lowercased form is exactly
                // "end".
                while (!lines[i].ToLower().Trim().Equals ("end"))
                {
                    if (i >= lines.Length) break;
                    help += lines[i++] + "\r\n";
                }
                found = false;
                // A trailing () marks a function entry: LEFT$() is stored on the LEFT$ function
                // record. Any other name is looked up in ops, so MODULE and MODULE() can carry
                // different help.
                if (name.EndsWith ("()"))
                {
                    name = name.Substring (0, name.Length-2);
                    for (int j = 0; j < functions.Length; j++)
                    {
                        if (functions[j].name.Equals (name))
                        {
                            functions[j].help = help;
                            found = true;
                            break;
                        }
                    }
                }
                else
                {
                    for (int j = 0; j < ops.Length; j++)
                    {
                        if (ops[j].name.Equals (name))
                        {
                            ops[j].help = help;
                            found = true;
                            break;
                        }
                    }
                }

                // An unmatched name only produces a warning, and its help text is discarded.
                if (!found)
                    Output.warning ("Help entry for " + name + " does not correspond to an actual statement or function");
                // Steps past the "end" line.
                i += 1;
            }
        }

        public static void cacheFunctions ()
        {
            // Creates a new table on each call, so calling this again replaces the cache instead
            // of failing on keys already present.
            functionCache = new Hashtable();
            for (int i = 0; i < functions.Length; i++)
            {
                functionCache.Add (functions[i].name, functions[i]);
            }

        }

        /// <summary>
        /// Collects help for every statement and then every function whose name equals the
        /// uppercased str or, when partial is true, satisfies Tools.stringMatches. Each matched
        /// help is followed by an extra CRLF, so any match makes s non-empty. The method returns
        /// null rather than an empty string when nothing matched.
        /// </summary>
        public static string helpString (string str, bool partial)
        {
            str = str.ToUpper();
            string s = "";
            for (int i = 0; i < ops.Length; i++)
            {
                if (partial)
                {
                    if (Tools.stringMatches (ops[i].name, str))
                        s += ops[i].help + "\r\n";
                }
                else if (ops[i].name.Equals (str)) 
                    s += ops[i].help + "\r\n";
            }

            for (int i = 0; i < functions.Length; i++)
            {
                if (partial)
                {
                    if (Tools.stringMatches (functions[i].name, str))
                        s += functions[i].help + "\r\n";
                }
                else if (functions[i].name.Equals (str)) 
                    s += functions[i].help + "\r\n";
            }

            if (s.Equals ("")) return null;
            return s;
        }

        /// <summary>
        /// Turns the statement token into its name through getName and then searches both tables by
        /// that name. MODULE_TOKEN therefore returns the MODULE statement help followed by the
        /// MODULE function help.
        /// </summary>
        public static string helpString (int token)
        {
            return helpString (getName (token), false);
        }

        /// <summary>
        /// Case-insensitive lookup that rebuilds the cache first if it is null. A missing key makes
        /// the Hashtable indexer return null, which becomes UNDEFINED_TOKEN. For example, "left$"
        /// is looked up as LEFT$ and returns LEFT_TOKEN (29).
        /// </summary>
        public static int isFunction (string str)
        {
            if (functionCache == null) cacheFunctions();

            KeywordRecord record = (KeywordRecord) functionCache[str.ToUpper()];
            if (record == null) return UNDEFINED_TOKEN;
            return record.token;
        }

        public static bool isSeparator (char ch)
        {
            // Only the colon counts here.
            if (ch == ':') return true;
            return false;
        }

        /// <summary>
        /// Every character at or below the space counts as whitespace, including tab, CR, LF and
        /// other control characters. Characters above it, such as the non-breaking space, do not.
        /// </summary>
        public static bool isWhitespace (char ch)
        {
            if (ch <= ' ') return true;
            return false;
        }

        /// <summary>
        /// True only for the characters listed. Letters, digits, '.', '_', '&lt;', '&gt;', '!', '?'
        /// and whitespace are not terminators.
        /// </summary>
        public static bool isTerminator (char ch)
        {
            if (ch == ':' || ch == ';' || ch == ',' || ch == '"' ||
                ch == '\'' || ch == '\\' || ch == '$' || ch == '(' || ch == ')' ||
                ch == '&' || ch == '%' || ch == '#' || ch == '+' ||
                ch == '-' || ch == '*' || ch == '^' || ch == '=' || ch == '['
                || ch == ']' || ch == '|' || ch == '{' || ch == '}' ||
                ch == '/')
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Case-insensitive linear search of ops only, so a function name such as ABS gives
        /// UNDEFINED_TOKEN; the first match wins.
        /// </summary>
        public static int getToken (string name)
        {
            name = name.ToUpper();
            for (int i = 0; i < ops.Length; i++)
            {
                if (ops[i].name.Equals (name)) return ops[i].token;
            }

            return UNDEFINED_TOKEN;
        }

        /// <summary>
        /// Reverse lookup in ops only, returning the first name with this token or null. A function
        /// token yields the statement with the same number, for example ABS_TOKEN (1) gives DIM.
        /// </summary>
        public static string getName (int token)
        {
            for (int i = 0; i < ops.Length; i++)
            {
                if (ops[i].token == token) return ops[i].name;
            }

            return null;
        }
    }
}

/*
 * Turns one line of program text into an array of statement units. It scans the character buffer
 * src with the cursor current. parse resets the scanner, removes an optional leading line number,
 * then calls doStatement once per statement; doStatement reads a keyword and hands off to a do*
 * method, which appends one or more units to the working list units. Expressions become postfix
 * Shunt arrays through doExpression and doShuntingExpression, a shunting-yard pass; conditions are
 * built by logicalExpression and booleanExpression. All scanner state lives in instance fields, so
 * the helpers only work in order on one line at a time, and the static strictTokenFormat flag is
 * shared by every Line.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using RenroNor;

using CalsaLio.Expressions;
using CalsaLio.Statements;

namespace CalsaLio
{
    public class Line
    {
	    /// <summary>
	    /// Stays -1 unless the text starts with digits, in which case doLineNumber sets it;
	    /// toString prints it only when it is greater than zero.
	    /// </summary>
	    private int lineNumber;
	    /// <summary>
	    /// Position just after the last keyword character read by getNextKeyword, or just after an
	    /// apostrophe; doComment takes the comment text from here. For "REM hi" that text is " hi".
	    /// </summary>
	    private int commentMark;
	    /// <summary>
	    /// Not always the input: once a line number is removed it holds only the rest, and
	    /// expanding '?' rewrites it.
	    /// </summary>
	    private String originalText;

	    /// <summary>
	    /// Working list, live only while parse runs; it is null before and after, and it stays null
	    /// for a line that is blank or holds only a number.
	    /// </summary>
	    private LinkedList<LineUnit> units;
	    /// <summary>
	    /// Final result of parse; null until a parse produces statements.
	    /// </summary>
	    private LineUnit[] parsedUnits;


	
	    /// <summary>
	    /// When true, keywords, identifiers and numbers must be unbroken runs of characters. When
	    /// false, whitespace between their characters is skipped. In that mode keyword reading also
	    /// stops at the first prefix that Op.getToken does not map to UNDEFINED_TOKEN.
	    /// </summary>
	    private static bool strictTokenFormat = true;

	    /// <summary>
	    /// Static, so changing it affects every line parsed afterwards, on any instance.
	    /// </summary>
	    public static bool ProperLexing {
            get {return strictTokenFormat;}
            set {strictTokenFormat = value;}
        }

	    /// <summary>
	    /// Buffer being scanned; it is replaced when a line number is removed or '?' is expanded,
	    /// so indexes always refer to the current buffer.
	    /// </summary>
	    private char[] src;
	    /// <summary>
	    /// Last keyword or identifier text read; getNextKeyword writes it and callers read it, so
	    /// it is shared state.
	    /// </summary>
	    private String token;
	    /// <summary>
	    /// Scan cursor into src; endOfSrc becomes true once it reaches src.Length.
	    /// </summary>
	    private int current;
	    /// <summary>
	    /// Start of the statement being parsed; parse uses it for unit ranges, and syntax passes it
	    /// as the start of the error region.
	    /// </summary>
	    private int currentStart;
	    /// <summary>
	    /// Backtrack point saved by mark, restored by reset or by direct assignment to current;
	    /// doComment also uses it as the start of the region read by getMarked.
	    /// </summary>
	    private int markIndex;
	    private bool done;
	    /// <summary>
	    /// Opcode of the statement most recently dispatched; a line with no recognised keyword
	    /// falls back to LET_TOKEN.
	    /// </summary>
	    private int opcode;

	    /// <summary>
	    /// Characters tested by isExpressionDelimiter.
	    /// </summary>
	    private char[] delim =
        {
           ':', '_', ',', ';', '\\', ')', ']', '=', '<', '>', '\"', '.'
        };

	    /// <summary>
	    /// Builds a line with no text, no units and line number -1; parse can fill it in later.
	    /// </summary>
	    public Line()
	    {
	        units = null;
	        parsedUnits = null;
		    lineNumber = -1;
		    originalText = null;
	    }


	    /// <summary>
	    /// Resets the line number before parsing so it stays -1 unless the text begins with digits.
	    /// </summary>
	    public Line(String text) 
        {
		    lineNumber = -1;
		    originalText = text;
		    parsedUnits = null;
		    parse (text);
	    }

	    /// <summary>
	    /// Entry point. It resets the scanner, strips an optional line number, then loops: parse
	    /// one statement, record its text range, and require end of text or a separator before the
	    /// next one. The result ends up in parsedUnits.
	    /// </summary>
	    public void parse(String text)
	    {
		    // Every scanner field is reset here, so one instance can parse new text.
		    src = text.ToCharArray();
		    originalText = text;
		    current = 0;
		    markIndex = 0;
		    token = "";
		    done = false;
		    opcode = Op.UNDEFINED_TOKEN;

		    units = new LinkedList<LineUnit>();
		    skipWhiteSpace();

		    // A line of only whitespace leaves units null and adds nothing.
		    if (endOfSrc())
		    {
			    units = null;
			    return;
		    }

		    // A leading digit means a line number. For "10 PRINT X" lineNumber becomes 10 and the
		    // buffer is rebuilt from " PRINT X", so later positions and ranges refer to the text
		    // after the number.
		    if (isDigit()) 
            {
			    doLineNumber();
			    // A line that is only a number returns here; doLineNumber has already set units to
			    // null.
			    if (endOfSrc()) return;
			    originalText = originalText.Substring(current);
			    current = 0;
			    src = originalText.ToCharArray();
		    }

		    while (!done)
		    {
			
			    // The start is recorded before doStatement so the unit's range covers its whole
			    // text, including the keyword.
			    currentStart = current;
			    doStatement();
			    // Breaking out still runs the conversion below, so parsedUnits becomes an empty
			    // array rather than null.
			    if (units.Count == 0) break;	// only spaces after the line number

			    // For an IF line the last unit is the statement nested inside the IF, because doIf
			    // appends its If unit first and then parses the dependent statement.
			    units.Last().updateRange(currentStart, current);
			
			    // Each statement method leaves the cursor after what it consumed. Anything other
			    // than end of text or a separator is reported as a missing end of line.
			    skipWhiteSpace();
			    if (endOfSrc()) done = true;
			    else if (isSeparator()) getch();
			    else syntax(Messages.EXPECTING_EOL);
		    }

		    // Once the list is converted it is dropped, so the do* methods can only add units
		    // during parse.
		    parsedUnits = units.ToArray();
		    units.Clear();
		    units = null;
	    }

	    public int getLineNumber() { return lineNumber;}

	    /// <summary>
	    /// Renumbers the line without parsing it again; toString picks up the new number.
	    /// </summary>
	    public void setLineNumber(int num)
	    {
		    lineNumber = num;
	    }

	    /// <summary>
	    /// Returns 0 when parsedUnits is null, which covers blank lines, lines holding only a
	    /// number, and lines never parsed.
	    /// </summary>
	    public int getNumUnits()
	    {
	        if (parsedUnits == null) return 0;
		    return parsedUnits.Length;
	    }

	    /// <summary>
	    /// Indexes outside the parsed range return null instead of throwing.
	    /// </summary>
	    public LineUnit getUnit (int i)
	    {
		    if (i < 0 || i >= parsedUnits.Length) return null;
		    return parsedUnits[i];
	    }


	    /// <summary>
	    /// Returns the text after line-number removal and '?' expansion, which can differ from what
	    /// was passed in.
	    /// </summary>
	    public String getOriginalText()
	    {
		    return originalText;
	    }

	    /// <summary>
	    /// Rebuilds the line as text from each unit's toString. Units are joined with " : ", except
	    /// after an IF unit, because the next unit is the statement that depends on it.
	    /// </summary>
	    public String toString() 
        {
		    String s = "";

		    if (lineNumber > 0) s += lineNumber + " ";

		    if (parsedUnits != null)
		    {
			    for (int i = 0; i < parsedUnits.Length; i++)
			    {
				    s += parsedUnits[i].toString();

				    if (i < parsedUnits.Length -1 && (parsedUnits[i].getPrimaryOp() != Op.IF_TOKEN)) 
                        s += " : ";
			    }
		    }

		    return s;
	    }

	    /// <summary>
	    /// Passes the current statement range, the partly built unit list and the line text to
	    /// Env.syntaxError, so the report can point at the region from currentStart to current.
	    /// </summary>
	    private void syntax (int code) 
        {
		    Env.syntaxError(code, lineNumber, units, originalText, currentStart, current, null);
	    }

	    private void syntax (int code, String str) 
        {
		    Env.syntaxError(code, lineNumber, units, originalText, currentStart, current, str);
	    }

	    /// <summary>
	    /// Advances over every character that Op.isWhitespace accepts, and never moves past the end
	    /// of the buffer.
	    /// </summary>
	    private void skipWhiteSpace()
	    {
		    for(;;)
		    {
			    if (endOfSrc()) return;

			    if (Op.isWhitespace(src[current]))
			    {
					    ++current;
			    } else 
				    break;
		    }
	    }

	    /// <summary>
	    /// ASCII digits only. It reads src[current] without a bounds check, so callers make sure
	    /// the cursor is not at the end.
	    /// </summary>
	    private bool isDigit()
	    {
		    if (src[current] >= Char.Parse("0") && 
			    src[current] <= Char.Parse("9"))
			    return true;
		    return false;
	    }



	    /// <summary>
	    /// '?' is the only abbreviation; doStatement expands it into PRINT.
	    /// </summary>
	    private bool isAbbreviation()
	    {
		    if (src[current] == Char.Parse("?")) return true;
		    return false;
	    }

	    /// <summary>
	    /// ASCII letters only, so an identifier or keyword can never start with any other
	    /// character.
	    /// </summary>
	    private bool isAlpha()
	    {
		    if ((src[current] >= Char.Parse("A") && 
			    src[current] <= Char.Parse("Z")) || 
			    (src[current] >= Char.Parse("a") && 
			    src[current] <= Char.Parse("z")))
			    return true;
            return false;
	    }





	    private bool isTerminator() 
        {
		    if (Op.isTerminator(src[current])) return true;
		    return false;
	    }


	    /// <summary>
	    /// An apostrophe starts a comment that runs to the end of the line.
	    /// </summary>
	    private bool isComment()
	    {
		    if (peekch() == Char.Parse("'"))
			    return true;
		
		    return false;
	    }

	    /// <summary>
	    /// At the end of the buffer it returns Char.MaxValue instead of failing, so a caller
	    /// comparing the result with '=' simply sees a mismatch.
	    /// </summary>
	    private char getch() 
        {
		    if (current >= src.Length) return Char.MaxValue;
		    return src[current++];
	    }

	    /// <summary>
	    /// No bounds check; every caller first runs checkEOL or tests endOfSrc.
	    /// </summary>
	    private char peekch() 
        {
		    return src[current];
	    }

	    /// <summary>
	    /// Paired with mark to undo a speculative read, such as a keyword that turns out not to be
	    /// STEP or THEN.
	    /// </summary>
	    private void reset() {
		    current = markIndex;
	    }

	    private void mark() {
		    markIndex = current;
	    }

	    /// <summary>
	    /// The region includes both ends, so its size is current - markIndex + 1. With markIndex 4
	    /// and current 9 it copies src[4] through src[9], six characters.
	    /// </summary>
	    private char[] getMarked() {
		    int size = current - markIndex +1;
		    if (size < 0) {
			    syntax (Messages.INVALID_MARKED_REGION);
		    }
		    char[] s = new char[size];
		    int j = 0;
		    for (int i = markIndex; i<=current; i++) {
			    s[j++] = src[i];
		    }
		    return s;
	    }


	    /// <summary>
	    /// Leaves token empty when the cursor is at the end or on a non-letter, so callers then
	    /// compare Op.getToken("") against the keyword they expect.
	    /// </summary>
	    private void getNextKeyword() 
        {
		    token = "";
		    skipWhiteSpace();
		    if (endOfSrc()) return;

		    if (!isAlpha()) return;

		    if (strictTokenFormat)
		    {
			    // In strict mode it takes the whole run of letters, digits and underscores, so
			    // "PRINTX" stays one token. The end is checked inside the loop because isIdentChar
			    // reads src[current] directly.
			    while(isIdentChar()) 
			    {
				    if (endOfSrc()) return;
				    token += getch();
				    commentMark = current;
				    if (endOfSrc()) return;
			    }
		    } 
		    else 
		    {
			    // In loose mode it stops as soon as the accumulated text maps to a defined token,
			    // so a keyword can be followed directly by more letters.
			    while(isIdentChar() && Op.getToken(token) == Op.UNDEFINED_TOKEN && !endOfSrc()) 
			    {
				    token += getch();
				    commentMark = current;

				    // Skipping whitespace after each character lets a keyword be written with
				    // spaces between its letters.
				    skipWhiteSpace();
				    if (endOfSrc()) return;
			    }
		    }
	    }

	    private bool endOfSrc()
	    {
		    return (current >= src.Length);
	    }


	    private bool isSeparator() 
	    {
		    return Op.isSeparator(src[current]);
	    }

        private bool isExpressionDelimiter()
        {
            if (delim.Contains(src[current]))
            {
                return true;
            }

            else
            {
                return false;
            }

        }

        /// <summary>
        /// Linear search; characters are compared through their integer codes, which is why the
        /// sets hold Char.Parse results.
        /// </summary>
        private bool isIn(int i, int[] s)
        {
            for (int j = 0; j < s.Length; j++)
            {
                if (s[j] == i)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Used before every peekch that needs a character. The message mentions LET because an
        /// unrecognised word is parsed as an assignment.
        /// </summary>
        private void checkEOL()
	    {
		    if (endOfSrc()) 
                syntax(Messages.INCOMPLETE_EXPR, 
                "Incomplete assignment or declaration, unknown keyword, or missing LET?");
	    }

	    /// <summary>
	    /// Collects the leading characters whose codes are in set. It returns an empty string when
	    /// the first character is not in the set.
	    /// </summary>
	    private String getRestrictedToken(int[] set)
	    {
		    String t = "";
		    skipWhiteSpace();
		    checkEOL();
		    while (!endOfSrc())
		    {
			    if (isIn(peekch(),set))
			    {
				    t += getch();
			    } 
			    else 
				    break;

			    // In loose mode, digit groups such as "F F" read as "FF".
			    if (!strictTokenFormat) skipWhiteSpace();
		    }
		    return t;
	    }

	    private String getHexLiteral()
	    {
		    int[] set = 
            {
			    Char.Parse("0"),Char.Parse("1"),Char.Parse("2"),Char.Parse("3"),
			    Char.Parse("4"),Char.Parse("5"),Char.Parse("6"),Char.Parse("7"),
			    Char.Parse("8"),Char.Parse("9"),Char.Parse("a"),Char.Parse("b"),
			    Char.Parse("c"),Char.Parse("d"),Char.Parse("e"),Char.Parse("f"),
			    Char.Parse("A"),Char.Parse("B"),Char.Parse("C"),Char.Parse("D"),
			    Char.Parse("E"),Char.Parse("F")
            };

		    return getRestrictedToken(set);
	    }

	    private String getOctLiteral()
	    {
		    int[] set = 
            {
			    Char.Parse("0"),Char.Parse("1"),Char.Parse("2"),Char.Parse("3"),
			    Char.Parse("4"),Char.Parse("5"),Char.Parse("6"),Char.Parse("7")
            };

		    return getRestrictedToken(set);
	    }

	
	    private String getBinLiteral()
	    {
		    int[] set = 
            {
			    Char.Parse("0"),Char.Parse("1")
            };

		    return getRestrictedToken(set);
	    }

	    /// <summary>
	    /// Returns a decimal digit string. The &amp;H, &amp;O and &amp;B prefixes are converted
	    /// from base 16, 8 or 2, so "&amp;HFF" gives "255" and "&amp;B101" gives "5". An '&amp;'
	    /// followed by any other letter gives an empty string.
	    /// </summary>
	    private String getNumericLiteral()
	    {
		    String num = "";
		    skipWhiteSpace();
		    checkEOL();

		    if (peekch() == Char.Parse("&"))
		    {
			    getch();
			    if (!strictTokenFormat) skipWhiteSpace();

			    checkEOL();

			    if (peekch() == Char.Parse("H") || peekch() == Char.Parse("h"))
			    {
				    getch();
				    num = getHexLiteral().ToUpper();
				    // Convert.ToInt32 with base 16 reads eight-digit values as two's complement,
				    // so "&HFFFFFFFF" gives -1.
				    int h = Convert.ToInt32(num,16);
				    num = ""+h;
			    } 
			    else if (peekch() == Char.Parse("O") || peekch() == Char.Parse("o"))
			    {
				    getch();
				    num = getOctLiteral();
				    int o = Convert.ToInt32(num,8);
				    num = ""+o;
			    } 
			    else if (peekch() == Char.Parse("B") || peekch() == Char.Parse("b"))
			    {
				    getch();
				    num = getBinLiteral();
				    int o = Convert.ToInt32(num,2);
				    num = ""+o;
			    }
		    } 
		    else if (isDigit())
		    {
			    // Plain decimal digits; in loose mode "1 2 3" reads as "123".
			    while(!endOfSrc())
			    {
				    if (!isDigit()) break;
				    num += getch();
				    if (!strictTokenFormat) skipWhiteSpace();
			    }
		    } 
		    else 
			    syntax(Messages.INVALID_NUMERIC_LITERAL);

		    return num;
	    }

	    /// <summary>
	    /// Returns the characters between the quotes with no escape handling, so the literal ends
	    /// at the first closing quote.
	    /// </summary>
	    private String getStringLiteral()
	    {
		    String str = "";
		    skipWhiteSpace();
		    checkEOL();

		    if (peekch() != Char.Parse("\"")) 
			    syntax(Messages.EXPECTING_OPEN_QUOTE);

		    getch();
		    checkEOL();
		
		    while (!endOfSrc())
		    {
			    if (peekch() == Char.Parse("\""))
			    {
				    getch();
				    return str;
			    }

			    str += getch();
		    }

		    // Reached only when the line ends before a closing quote.
		    syntax(Messages.MISSING_QUOTE);
		    return str;
	    }


	    /// <summary>
	    /// Reads '[' value, value ... ']'. Elements come from getValue, so arrays can nest. The
	    /// comma is consumed only when present, so "[1 2]" is accepted too; "[]" returns an empty
	    /// array.
	    /// </summary>
	    private Value[] getArrayLiteral()
	    {
		    LinkedList<Value> values = new LinkedList<Value>();

		    skipWhiteSpace();
		    checkEOL();

		    if (peekch() != Char.Parse("[")) syntax(Messages.EXPECTING_OPEN_SQUARE);

		    getch();
		    skipWhiteSpace();
		    checkEOL();
		
		    while (!endOfSrc())
		    {
			    if (peekch() == Char.Parse("]")) 
                {
				    getch();
				    return values.ToArray();
			    }

			    Value v = getValue();
			    values.AddLast(v);
		
			    skipWhiteSpace();

			    //	look for a comma
			    if (peekch() == Char.Parse(","))
			    {
				    getch();
				    skipWhiteSpace();
			    }
		    }

		    syntax(Messages.EXPECTING_CLOSE_SQUARE);
		    return values.ToArray();
	    }

	    /// <summary>
	    /// Every element must have the first element's type. When elements are arrays, each must
	    /// have the same length and is checked recursively, so only rectangular arrays pass.
	    /// [[1,2],[3,4]] is accepted, [[1,2],[3]] reports COL_RANGE_EXCCEEDED, and [1,"a"] reports
	    /// MIXED_TYPES_NOT_ALLOWED.
	    /// </summary>
	    private void sanityCheckArray(Value[] array)
	    {
		    int type = 0;
		    int length = -1;

		    if (array == null)
			    syntax(Messages.ARRAY_DIM_EXPECTED);

		    if (array.Length == 0)
			    syntax(Messages.EMPTY_ARRAY_NOT_ALLOWED);

		    type = array[0].getType();
		
		    if (type == Value.Array)
			    length = array[0].getArray().Length;
		
		    for (int i = 0; i < array.Length; i++)
		    {
			    if (array[i].getType() != type)
				    syntax(Messages.MIXED_TYPES_NOT_ALLOWED);

			    if (type == Value.Array)
                {
				    if (array[i].getArray().Length != length)
					    syntax(Messages.COL_RANGE_EXCCEEDED);

				    sanityCheckArray(array[i].getArray());
			    }
		    }
	    }

	    /// <summary>
	    /// Reads one literal: a signed or &amp;-prefixed number, a quoted string, or a bracketed
	    /// array. A '.' after the number makes it a float: "-3.5" gives sign "-3", then fraction
	    /// "5", then float -3.5.
	    /// </summary>
	    private Value getValue()
	    {
		    Value val = new Value();
		    bool neg = false;

		    skipWhiteSpace();
		    checkEOL();

		    token = "";

		    if (isDigit() || isIn(peekch(), 
                new int[] {Char.Parse("&"), Char.Parse("-"), Char.Parse("+")}))
		    {
                // The sign is consumed here so that getNumericLiteral starts at a digit or '&'.
                if (peekch() == '-')
                {
                    neg = true;
                    getch();
                }

                else if (peekch() == '+')
                {
                    getch();
                }



                String s = getNumericLiteral();
                if (neg)
                    s = "-" + s;                                       

			    //	look for a dot
			    if (!endOfSrc() && peekch() == Char.Parse("."))
			    {
				    getch();
				    String t = getNumericLiteral();
				    s = s + "." + t;
				    // InvariantCulture makes '.' the decimal separator whatever the system locale
				    // is.
				    val.setFloat(float.Parse(s, System.Globalization.CultureInfo.InvariantCulture));
				    return val;
			    }

			    // With no fraction the digits are parsed as an int.
			    val.setInteger(int.Parse(s));
			    return val;
		    } else if (peekch() == Char.Parse("\""))
		    {
			    String s = getStringLiteral();
			    val.setString(s);
			    return val;
		    } else if (peekch() == Char.Parse("["))
		    {
			    Value[] array = getArrayLiteral();
			    sanityCheckArray(array);
			    val.setArray(array);
			    return val;
		    }

		    syntax(Messages.INVALID_NUMERIC_LITERAL);
		    return null;
	    }

	    /// <summary>
	    /// Reads comma-separated literals for DATA. It stops at the first character after a value
	    /// that is not a comma and leaves it for parse to check.
	    /// </summary>
	    private LinkedList<Value> getLiteralList()
	    {
		    LinkedList<Value> values = new LinkedList<Value>();
		    skipWhiteSpace();
		    checkEOL();

		    while (!endOfSrc())
		    {
			    Value v = getValue();
			    values.AddLast(v);
			    skipWhiteSpace();

			    if (endOfSrc()) return values;
			    if (peekch() != Char.Parse(",")) return values;

			    getch();
			    skipWhiteSpace();
			    checkEOL();
		    }
		    return values;
	    }

        /// <summary>
        /// Letters, digits and underscore; the first character of an identifier is checked
        /// separately with isAlpha.
        /// </summary>
        private bool isIdentChar()
	    {
		    if (isAlpha() || isDigit() || src[current] == Char.Parse("_")) return true;
		    return false;
	    }




	    /// <summary>
	    /// Identifiers must start with a letter. One '$' may follow the name, and it becomes part
	    /// of the name: "NAME$ = 1" gives "NAME$". doDim relies on this suffix to pick the String
	    /// type.
	    /// </summary>
	    private String getIdentifier()
	    {
		    skipWhiteSpace();

		    checkEOL();

		    if (!isAlpha()) syntax(65);

		    String t = "";
		
		    while (!endOfSrc())
		    {
			    if (!isIdentChar()) break;
			    t += getch();
			    if (!strictTokenFormat) skipWhiteSpace();
		    }

		    //	Admit a dollar symbol at the end of the id
		    if (!endOfSrc() && peekch() == Char.Parse("$"))
		    {
			    t += getch();
			    skipWhiteSpace();
		    }

		    return t;
	    }

	    /// <summary>
	    /// Reads comma-separated expressions. It stops at the end of text, at a separator, or at a
	    /// character in validEnd, which is left unconsumed for the caller. When validEnd is null,
	    /// only the end of text or a separator stops it. Any other character after an expression is
	    /// reported.
	    /// </summary>
	    private LinkedList<Expression> getArgs(int[] validEnd)
	    {
		    LinkedList<Expression> args = new LinkedList<Expression>();

		    while(true)
		    {
			    //	assume next char is not whitespace
			    checkEOL();

			    Expression e = doExpression();
			    args.AddLast(e);

			    if (endOfSrc()) return args;
			    if (isSeparator()) return args;
			    if (validEnd != null && isIn(peekch(),validEnd)) return args;

			    if (peekch() != Char.Parse(",")) syntax(108);

			    getch();
		    }
	    }


	    /// <summary>
	    /// Parses one statement starting at the cursor and appends its unit or units. Dispatch goes
	    /// by the opcode of the leading keyword; an unknown word is treated as an implicit LET.
	    /// </summary>
	    private void doStatement()
	    {
		    skipWhiteSpace();
		
		    if (endOfSrc()) return;

		    // A statement can begin only with '?', a letter or an apostrophe; a digit here is an
		    // error.
		    if (!isAbbreviation()  &&  
			    !isAlpha() &&  
			    !isComment())
			    syntax(Messages.INVALID_OP);

		    token = "";
		    done = false;

		    //---------------------------------
		    //	comment is a special parse case
		    //---------------------------------
		    if (isComment())
		    {
			    // The apostrophe is consumed first so the comment text begins just after it.
			    opcode = Op.REM_TOKEN;
			    getch();
			    commentMark = current;
			    doComment();
			    return;
		    }

		    //---------------------------------
		    //	? is a special parse case
		    //---------------------------------
		    if (isAbbreviation())
		    {
			    // '?' is spliced out of the buffer and replaced by "PRINT ", then parsed as a
			    // normal keyword. For "?X" the new buffer is 2 - 1 + 6 = 7 characters, "PRINT X".
			    char c = peekch();
			    switch (c)
			    {
                    case '?':
                        token = "PRINT ";
                        break;
							
                    default:
                        syntax(Messages.INVALID_OP);
                        break;
			    }

			    //	replace the token in the line
			    char[] newSrc = new char[src.Length -1 + token.Length];
			    int j = 0;
			    for(int i = 0; i < current; i++) 
				    newSrc[j++] = src[i];

			    for (int i = 0; i < token.Length; i++) 
					    newSrc[j++] = token[i];

			    for(int i = current+1; i < src.Length; i++) 
				    newSrc[j++] = src[i];

			    src = newSrc;
			    // The rewritten text replaces originalText so error reports and toString match the
			    // expanded line.
			    originalText = new String(src);
		    }

		    //---------------------------------
		    //	get the opcode
		    //---------------------------------
		    mark();
		    getNextKeyword();
		    opcode = Op.getToken(token);

		    // No keyword matched, so the cursor goes back to the mark and the word is read again
		    // as an identifier with its '$' suffix. "X = 5" becomes an assignment.
		    if (opcode == Op.UNDEFINED_TOKEN)
		    {
			    opcode = Op.LET_TOKEN;
			    current = markIndex;
			    token = getIdentifier();
			    doAssignment(token);
			    return;
		    }

		    //---------------------
		    //	dispatch the opcode
		    //---------------------
		    switch (opcode)
		    {
			    case Op.CIRCLE_TOKEN: doCircle(); break;
			    case Op.REM_TOKEN: doComment(); break;
			    case Op.ERASE_TOKEN: doErase(); break;
			    case Op.CLEAR_TOKEN: doClear(); break;
			    case Op.CLOSE_TOKEN: doClose(); break;
			    case Op.CLS_TOKEN: doCls(); break;
			    case Op.DATA_TOKEN: doData(); break;
			    case Op.DIM_TOKEN: doDim(); break;
			    case Op.END_TOKEN: doEnd(); break;
			    case Op.FOR_TOKEN: doFor(); break;
			    case Op.GOSUB_TOKEN: doGosub(); break;
			    case Op.ON_TOKEN: doOn(); break;
			    case Op.VOID_TOKEN: doVoid(); break;
			    case Op.GOTO_TOKEN: doGoto(); break;
			    case Op.ERROR_TOKEN: doError(); break;
			    case Op.IF_TOKEN: doIf(); break;
			    case Op.INPUT_TOKEN: doInput(); break;
			    case Op.LET_TOKEN: doLet(); break;
			    case Op.LINE_TOKEN: doLine(); break;
			    case Op.LABEL_TOKEN: doLabel(); break;
			    case Op.DEFFN_TOKEN: doDefFn(); break;
			    case Op.ARRAYINFO_TOKEN: doArrayInfo(); break;
			    case Op.LOAD_TOKEN: doLoad(); break;
			    case Op.MODULE_TOKEN: doModule(); break;
			    case Op.NEW_TOKEN: doNew(); break;
			    case Op.SAVE_TOKEN: doSave(); break;
			    case Op.STOP_TOKEN: doStop(); break;
			    case Op.CONT_TOKEN: doCont(); break;
			    case Op.POP_TOKEN: doPop(); break;
			    case Op.NEXT_TOKEN: doNext(); break;
			    case Op.RESTORE_TOKEN: doRestore(); break;
			    case Op.PAINT_TOKEN: doPaint(); break;
			    case Op.PRINT_TOKEN: doPrint(); break;
			    case Op.PATTERN_TOKEN: doPattern(); break;
			    case Op.PLOT_TOKEN: doPlot(); break;
			    case Op.PUT_TOKEN: doPut(); break;
			    case Op.READ_TOKEN: doRead(); break;
			    case Op.RETURN_TOKEN: doReturn(); break;
			    case Op.RUN_TOKEN: doRun(); break;
			    case Op.SCREEN_TOKEN: doScreen(); break;
			    case Op.SOUND_TOKEN: doSound(); break;
			    case Op.CURSOR_TOKEN: doCursor(); break;
			    case Op.SPRITE_TOKEN: doSprite(); break;
			    case Op.BITMAP_TOKEN: doBitmap(); break;
			    case Op.STATS_TOKEN: doStats(); break;
			    case Op.WRITE_TOKEN: doWrite(); break;
			    case Op.SCOPE_TOKEN: doScope(); break;
			    case Op.DESCOPE_TOKEN: doDescope(); break;
			    case Op.SCROLL_TOKEN: doScroll(); break;
			    default:
				    syntax(Messages.INVALID_OP);
				    break;
		    }
	    }

	    /// <summary>
	    /// Reads the leading digits; in loose mode "1 0 PRINT" gives 10. A line with nothing but
	    /// the number sets units to null, which makes parse return with no statements. Int32.Parse
	    /// throws OverflowException for digit runs beyond the int range.
	    /// </summary>
	    private void doLineNumber()
	    {
		    token = "";
		    lineNumber = -1;

		    while (!endOfSrc()) 
		    {
			    if (!isDigit()) break;
			    token += getch();
			    if (!strictTokenFormat) skipWhiteSpace();
		    }
		
		    if (endOfSrc())
		    {
			    lineNumber = Int32.Parse(token);
			    units = null;
			    return;
		    }

		    if (!token.Equals("")) lineNumber = Int32.Parse(token);
	    }

	    /// <summary>
	    /// Takes everything from commentMark to the last character and then moves the cursor past
	    /// the end, so separators inside a comment are part of its text. If the apostrophe is the
	    /// last character, the size is (len - 1) - len + 1 = 0, an empty comment.
	    /// </summary>
	    void doComment()
	    {
		    markIndex = commentMark;
		    current = src.Length -1;
		    char[] cmt = getMarked();
		    current++;
		    String str = new String(cmt);
		    Comment comment = new Comment (str);

		    units.AddLast(comment);
	    }

	    void doLabel()
	    {
		    String label = getIdentifier();
		    // A label cannot carry the '$' string suffix.
		    if (label.EndsWith("$"))  syntax(Messages.INVALID_LABEL);
		    Label l = new Label(label);
		    units.AddLast(l);
	    }


	    //*****************************************************
	    //	Valid print statements:
	    //
	    //	PRINT
	    //	PRINT ;
	    //	PRINT expr [,expr ...] [;]
	    //*****************************************************

	    private void doPrint() 
        {
		    // There are four shapes. A bare PRINT, or PRINT followed by a separator, gives an
		    // empty Print. PRINT ; gives an empty Print without the final newline. Otherwise the
		    // arguments are read with ';' as a stopping character, and a trailing ';' clears
		    // NewLineAtEnd.
		    LinkedList<Expression> args = new LinkedList<Expression>();
		
		    skipWhiteSpace();

		    //	case 1: PRINT
		    if (endOfSrc()) 
            {
			    units.AddLast(new Print());
			    return;
		    }

		    //	when we return to parse(), we'll see if this
		    //	really is the end so we don't need to check
		    //  for it here: while (!endOfSrc())

		    if (isSeparator())
		    {
			    units.AddLast(new Print());
			    return;
		    }

		    if (peekch() == Char.Parse(";"))
		    {
			    Print p = new Print();
			    p.NewLineAtEnd = false;
			    getch();
			    units.AddLast(p);
			    return;
		    }

		    //	in the general case, we create a Print unit here
		    //	and add to it as we discover more valid tokens
		    Print printu = new Print();
		
		    //	define valid separators
		    int[] seps = { Char.Parse(";") };
		
		    //	parse the args - this is the main idea here
		    args = getArgs(seps);

		    //	NOW we have the list of args so add it to the Print unit
		    printu.Expressions = args;
		
		    skipWhiteSpace();
		
		    // Only a semicolon at the very end suppresses the newline; commas between expressions
		    // are consumed by getArgs.
		    if (!endOfSrc() && peekch() == Char.Parse(";"))
		    {
			    getch();
			    skipWhiteSpace();
			    printu.NewLineAtEnd = false;
		    }
		
		    units.AddLast(printu);
	    }

	    /// <summary>
	    /// Parses an optional (index list), then '=', then the value expression. "A(1,2)=3" gives
	    /// Assignment("A", [1, 2], 3); "A=3" passes null indexes. At the end of text getch returns
	    /// Char.MaxValue, so a missing '=' is reported.
	    /// </summary>
	    private void doAssignment (String var)
	    {
		    bool paramOK = false;
		    LinkedList<Expression> args = null;

		    skipWhiteSpace();
		    checkEOL();

		    if (peekch() == Char.Parse("("))
		    {
			    getch();
			    skipWhiteSpace();
			    checkEOL();

			    int[] valid = { Char.Parse(")") };
			
			    args = getArgs(valid);

			    checkEOL();

			    paramOK = true;

			    if (peekch() != Char.Parse(")")) 
			    {
				    syntax(Messages.MISSING_CLOSE_PAREN);
			    } 
			    else 
				    getch();
		
			    skipWhiteSpace();
			    checkEOL();
		    }

		    if (getch() != Char.Parse("=")) 
			    syntax(Messages.MISSING_ASSIGNMENT);

		    checkEOL();
		    Expression rvalue = doExpression();

		    if (paramOK)
		    {
			    units.AddLast(new Assignment(var, args, rvalue));
		    } else {
			    units.AddLast(new Assignment(var, null, rvalue));
		    }
	    }

	    /// <summary>
	    /// An explicit LET reads the target name and then shares the implicit-assignment path.
	    /// </summary>
	    void doLet() {


		    token = getIdentifier();
		    doAssignment(token);
	    }

	    /// <summary>
	    /// The argument count is checked before the constructor indexes args[0] through args[9].
	    /// </summary>
	    void doCircle()
	    {
		    checkEOL();
		    Expression[] args = getArgs(null).ToArray();
		
		    if (args.Length != 10)
			    syntax(Messages.INVALID_CIRCLE_PARM);

		    units.AddLast(new Circle(args[0], args[1], args[2], args[3], args[4], args[5], 
			    args[6], args[7], args[8], args[9]));
	    }

	    /// <summary>
	    /// Exactly eight arguments are expected.
	    /// </summary>
	    void doLine()
	    {
		    checkEOL();
		    Expression[] args = getArgs(null).ToArray();
		
		    if (args.Length != 8)
			    syntax(Messages.INVALID_LINE_PARM);

		    units.AddLast(new GraphicsLine(args[0], args[1], args[2], args[3],
			    args[4], args[5], args[6], args[7]));
	    }

	    /// <summary>
	    /// Exactly four arguments are expected, the same count as PLOT.
	    /// </summary>
	    void doPaint()
	    {
		    checkEOL();
		    Expression[] args = getArgs(null).ToArray();
		
		    if (args.Length != 4)
			    syntax(Messages.INVALID_PAINT_PARM);

		    units.AddLast(new Paint(args[0], args[1], args[2], args[3]));
	    }

	    void doPlot()
	    {
		    checkEOL();
		    Expression[] args = getArgs(null).ToArray();
		
		    if (args.Length != 4)
			    syntax(Messages.INVALID_PLOT_PARM);

		    units.AddLast(new Plot(args[0], args[1], args[2], args[3]));
	    }

	    /// <summary>
	    /// With no arguments, a plain Clear is added. Otherwise it reads a comma-separated list of
	    /// identifiers, and the list ends at the end of text or a separator.
	    /// </summary>
	    void doClear()
	    {
		    skipWhiteSpace();

		    if (endOfSrc()) 
            {
			    units.AddLast(new Clear());
			    return;
		    }

		    if (isSeparator())
		    {
			    units.AddLast(new Clear());
			    return;
		    }

		    //	we fall through to the below loop if we have > 1 var to clear

		    LinkedList<String> vars = new LinkedList<String>();

		    while(true)
		    {
			    String v = getIdentifier();
			    vars.AddLast(v);

			    skipWhiteSpace();

			    if (endOfSrc()) break;
			    if (isSeparator()) break;
			    
                if (peekch() != Char.Parse(",")) 
                    syntax(76);

			    getch();
			    skipWhiteSpace();
			    checkEOL();
		    }

		    units.AddLast(new Clear(vars));
	    }

	    /// <summary>
	    /// Statements with no arguments, here and below, consume nothing more. Any trailing text is
	    /// left for parse, which accepts only the end of text or a separator.
	    /// </summary>
	    void doScope() 
        {
		    units.AddLast(new Scope());
	    }

	    void doDescope() 
        {
		    units.AddLast(new Descope());
	    }

	    void doStop() 
        {
		    units.AddLast(new Stop());
	    }

	    void doCont() 
        {
		    units.AddLast(new Cont());
	    }

	    /// <summary>
	    /// Arguments are optional; ':' is given as an extra stopping character for the argument
	    /// list.
	    /// </summary>
	    void doNew() 
        {
		    skipWhiteSpace();

		    if (endOfSrc()) 
            {
			    units.AddLast(new New());
			    return;
		    }

		    if (isSeparator()) 
            {
			    units.AddLast(new New());
			    return;
		    }

		    LinkedList<Expression> args;
		    int[] valid = { Char.Parse(":") };
		
		    args = getArgs(valid);

		    units.AddLast(new New(args));
	    }

	    void doPop() 
        {
		    units.AddLast(new Pop());
	    }

	    void doEnd() 
        {
		    units.AddLast(new End());
	    }

	    /// <summary>
	    /// Every argument is parsed, but only the first is passed to Scroll.
	    /// </summary>
	    void doScroll()
	    {
		    skipWhiteSpace();
		    Expression[] args = getArgs(null).ToArray();
		
		    units.AddLast(new Scroll(args[0]));
	    }

	    /// <summary>
	    /// Needs at least two arguments; any beyond the first two are parsed and dropped.
	    /// </summary>
	    void doCursor()
	    {
		    skipWhiteSpace();
		    Expression[] args = getArgs(null).ToArray();
		
		    if (args.Length < 2)
			    syntax(233);

		    units.AddLast(new Cursor(args[0], args[1]));
	    }

	    /// <summary>
	    /// The expression is optional; without one, Cls gets null.
	    /// </summary>
	    void doCls()
	    {
		    skipWhiteSpace();
		    Expression expr = null;
		    if (!endOfSrc() && !isSeparator())
		    {
			    expr = doExpression();
		    }
		    units.AddLast(new Cls(expr));
	    }

	    void doReturn()
	    {
		    units.AddLast(new Return());
	    }

	    /// <summary>
	    /// The target is any expression, not only a number.
	    /// </summary>
	    void doGosub()
	    {
		    checkEOL();
		    Expression expr = doExpression();
		    units.AddLast(new Gosub(expr));
	    }

	    /// <summary>
	    /// The target is optional and is null when absent.
	    /// </summary>
	    void doRestore()
	    {
		    skipWhiteSpace();
		    Expression expr = null;
		    if (!endOfSrc() && !isSeparator())
		    {
			    expr = doExpression();
		    }

		    units.AddLast(new Restore(expr));
	    }

	    //*****************************************************
	    //	ON expr GOTO | GOSUB expr
	    //*****************************************************

	    void doOn()
	    {
		    // Parses ON index GOTO|GOSUB target. The expression parser stops at a word that
		    // follows a value, so GOTO or GOSUB is left for getNextKeyword.
		    checkEOL();
		    Expression index = doExpression();
		    Expression jump = null;
		    bool gosub = false;

		    skipWhiteSpace();
		    checkEOL();
		    getNextKeyword();

		    if (Op.getToken(token) == Op.GOSUB_TOKEN)
		    {
			    gosub = true;
		    } else if (Op.getToken(token) == Op.GOTO_TOKEN)
		    {
			    gosub = false;
		    } else {
			    syntax(Messages.INVALID_ON_SYNTAX);
		    }

		    skipWhiteSpace();
		    checkEOL();
		    jump = doExpression();

		    // A literal target is rejected, so the jump must be an expression that is not a single
		    // literal.
		    if (jump.isLiteral()) {
			    syntax(Messages.INVALID_ON_SYNTAX);
		    }

		    units.AddLast (new On(index, jump, gosub));
	    }



	    /// <summary>
	    /// Without arguments the unit is built with its no-argument constructor; otherwise every
	    /// parsed argument is passed in.
	    /// </summary>
	    void doVoid()
	    {
		    skipWhiteSpace();
		    bool nullArgs = false;

		    if (endOfSrc()) nullArgs = true;
		    else if (isSeparator()) nullArgs = true;

		    if (nullArgs)
		    {
			    units.AddLast(new Statements.Void());
		    } else {
			    Expression[] args = getArgs(null).ToArray();
			    units.AddLast(new Statements.Void(args));
		    }
	    }

	    void doGoto()
	    {
		    checkEOL();
		    Expression jump = doExpression();
		    units.AddLast(new Goto(jump));
	    }

	    void doError()
	    {
		    checkEOL();
		    Expression code = doExpression();
		    units.AddLast(new Error(code));
	    }

	    /// <summary>
	    /// DATA accepts only literals through getLiteralList, not general expressions.
	    /// </summary>
	    void doData()
	    {
		    checkEOL();
		    LinkedList<Value> list = getLiteralList();
		    units.AddLast(new Data(list));
	    }

	    /// <summary>
	    /// Each name gets a type from its suffix: '$' for String, '#' for Float, none for Integer.
	    /// A parenthesised list turns the declaration into an Array with one expression per
	    /// dimension. "DIM A$(10), B#" gives an array A$ with one dimension and a Float B#.
	    /// </summary>
	    void doDim()
	    {
		    LinkedList<Declaration> dlist = new LinkedList<Declaration>();

		    skipWhiteSpace();
		    checkEOL();

		    while (!endOfSrc())
		    {
			    String varname = getIdentifier();

			    skipWhiteSpace();

			    // getIdentifier admits only '$', so the '#' suffix is read here.
			    if (!endOfSrc() && peekch() == Char.Parse("#")) 
				    varname += getch();

                Declaration d = new Declaration();
			    d.Name = varname;

			    if (varname.EndsWith("$")) 
				    d.VariableType = Value.String;
			    else if (varname.EndsWith("#")) 
				    d.VariableType = Value.Float;
			    else 
				    d.VariableType = Value.Integer;

			    skipWhiteSpace();

			    if (!endOfSrc() && peekch() == Char.Parse("("))
			    {
				    getch();
				    skipWhiteSpace();
				    checkEOL();

				    Expression[] dims = new Expression[2];

				    int[] seps = { Char.Parse(")") };
				    // The placeholder array is replaced, so the number of dimensions is however
				    // many expressions were written.
				    dims = getArgs(seps).ToArray();

				    if (!endOfSrc())
				    {
					    if (peekch() == Char.Parse(")")) 
						    getch();
					    else 
						    syntax(56);
				    }

				    d = new Declaration(varname, Value.Array, dims);
			    }

			    dlist.AddLast(d);

			    skipWhiteSpace();
			    if (endOfSrc()) break;

                //  Check for another declaration
			    if (peekch() != Char.Parse(",")) break;

			    getch();
			    skipWhiteSpace();
			    checkEOL();
		    }

		    units.AddLast(new Dim(dlist));
	    }

        //*****************************************************
        //	FOR	I 	= 	25 	TO 21 		step 3
	    //	^  [id]  ^  [expr]  ^  [expr]   ^ [expr]
        //	|	|	|	|	|	|	|	|
        //	|	|	|	|	|	|	|	+--------> expr
        //	|	|	|	|	|	|	+----------> keyword STEP
        //	|	|	|	|	|	+--------------> expr
        //	|	|	|	|	+----------------> keyword TO
        //	|	|	|	+------------------> expr
        //	|	|	+----------------------> delimiter EQUAL_SIGN
        //	|	+--------------------------> identifier
        //	+------------------------------> keyword FOR
	    //*****************************************************

	    void doFor()
	    {
		    // Parses FOR id = start TO limit [STEP inc]. A string index is rejected. The start and
		    // limit expressions stop at the following word, so TO and STEP are read as keywords.
		    String index;
		    Expression start, limit;
		    Expression increment = null;

		    index = getIdentifier();

		    if (index.EndsWith("$")) 
			    syntax(Messages.INVALID_ASSIGNMENT);

		    skipWhiteSpace();
		    checkEOL();

		    if (peekch() != Char.Parse("="))
			    syntax(Messages.MISSING_ASSIGNMENT);
		    
            getch();
		    skipWhiteSpace();
		    checkEOL();

		    start = doExpression();

		    getNextKeyword();

		    if (Op.getToken(token) != Op.TO_TOKEN) syntax(Messages.EXPECTING_TO);

		    skipWhiteSpace();
		    checkEOL();

		    limit = doExpression();

		    skipWhiteSpace();

		    if (!endOfSrc())
		    {
			    // If the word after the limit is not STEP, the cursor goes back to the mark so
			    // parse sees that word and reports it.
			    mark();
			    getNextKeyword();
			    if (Op.getToken(token) == Op.STEP_TOKEN)
			    {
				    increment = doExpression();
				    skipWhiteSpace();
			    } else {
				    current = markIndex; 
			    }
		    }

		    units.AddLast (new For(index, start, limit, increment));
	    }

	    void doIf()
	    {
		    // The If unit is appended before the dependent statement, so that statement follows it
		    // as the next unit on the same line.
		    skipWhiteSpace();
		    checkEOL();

		    LogicalExpression cond = logicalExpression();

		    units.AddLast(new If(cond));
		
		    // THEN is optional; "IF X>1 PRINT X" is accepted too, and a non-THEN word is put back.
		    mark();
		    getNextKeyword();
		    if (Op.getToken(token) != Op.THEN_TOKEN)
		    {
			    current = markIndex;
		    }
		
		    skipWhiteSpace();
		    doStatement();
	    }

	    void doArrayInfo()
	    {
		    // Three expressions separated by commas; a missing comma is reported with error code
		    // 15.
		    skipWhiteSpace();
		    checkEOL();

		    Expression source = doExpression();

		    skipWhiteSpace();
		    checkEOL();
		    if (peekch() == Char.Parse(","))
		    {
			    getch();
			    skipWhiteSpace();
			    checkEOL();
		    } else {
			    syntax(15);
		    }

		    Expression dimensionVector = doExpression();

		    skipWhiteSpace();
		    checkEOL();
		    if (peekch() == Char.Parse(","))
		    {
			    getch();
			    skipWhiteSpace();
			    checkEOL();
		    } else {
			    syntax(15);
		    }

		    Expression numDimensions = doExpression();

		    units.AddLast(new ArrayInfo(source, dimensionVector, numDimensions));
	    }

	    /// <summary>
	    /// Parses name[(p1, p2, ...)] = expression. A repeated parameter name is reported. A
	    /// separator or the end of text inside the list is reported before ')'.
	    /// </summary>
	    void doDefFn()
	    {
		    LinkedList<String> parms = new LinkedList<String>();

		    skipWhiteSpace();
		    checkEOL();

		    String fname = getIdentifier();
		
		    skipWhiteSpace();
		    checkEOL();

		    if (peekch() == Char.Parse("("))
		    {
			    getch();
			    skipWhiteSpace();
			    checkEOL();

			    while(true)
			    {
				    String p = getIdentifier();

				    if (parms.Contains(p)) 
					    syntax(Messages.DUPLICATE_PARM);

				    parms.AddLast(p);

				    skipWhiteSpace();

				    if (endOfSrc()) syntax(Messages.INCOMPLETE_EXPR,
					    "Incomplete parameter list - missing \')\'?");

				    if (isSeparator()) syntax(104);

				    if (peekch() == Char.Parse(")")) break;
				    if (peekch() != Char.Parse(",")) syntax(74);

				    getch();
				    skipWhiteSpace();
				    checkEOL();
			    }

			    // Consumes the ')' that ended the parameter loop.
			    getch();
			    skipWhiteSpace();
			    checkEOL();
		    }

		    if (peekch() != Char.Parse("=")) 
			    syntax(Messages.MISSING_ASSIGNMENT);

		    getch();
		    skipWhiteSpace();
		    checkEOL();

		    //	get the rvalue and build the unit
		    Expression f = doExpression();
		    units.AddLast(new DefFn (fname, parms, f));
	    }

	    /// <summary>
	    /// Each target must be an identifier or a parameterised (indexed) name, not a computed
	    /// expression. The list ends at the first character after a target that is not a comma.
	    /// </summary>
	    void doRead()
	    {
		    LinkedList<Expression> vars = new LinkedList<Expression>();
	
		    skipWhiteSpace();
		    checkEOL();

		    while (!endOfSrc())
		    {
			    Expression expr = doExpression();

			    if (!expr.isIdentifier() && !expr.isParameterised())
				    syntax(Messages.INVALID_READ);

			    skipWhiteSpace();
			    vars.AddLast(expr);

			    if (!endOfSrc()) 
			    {
				    if (peekch() != Char.Parse(",")) break;
				    getch();
				    skipWhiteSpace();
				    checkEOL();
			    }
		    }

		    units.AddLast(new Read(vars));
	    }

	    /// <summary>
	    /// A bare NEXT gives one Next with no name. "NEXT I, J" gives two units, Next(I) then
	    /// Next(J).
	    /// </summary>
	    void doNext() {
	    skipWhiteSpace();

	    if (!endOfSrc() && !isSeparator()) {
		    while(true) {
			    String control = getIdentifier();
			    units.AddLast(new Next(control));
			
			    skipWhiteSpace();
			    if (endOfSrc()) return;
			    if (isSeparator()) return;

			    if (peekch() != Char.Parse(",")) 
				    syntax(76);

			    getch();
			    skipWhiteSpace();
			    checkEOL();
		    }
	    }

	    units.AddLast(new Next());
        }

	    //*****************************************************
	    //	INPUT allows an optional string prompt as its first item:
	    //
	    //	INPUT "what do you want", fieldname
	    //*****************************************************
	
	    void doInput()
	    {
		    // The first item may be a literal, but only a string, which serves as the prompt.
		    // Every later item, and a first item that is not a literal, must be an identifier or
		    // an indexed name.
		    LinkedList<Expression> vars = new LinkedList<Expression>();

		    skipWhiteSpace();
		    checkEOL();

		    while (!endOfSrc())
		    {
			    //	allow optional string literal as prompt
			    Expression expr = doExpression();


			    //	Insist that the first item is a string, else code error
			    if (vars.Count == 0 && expr.isLiteral()) 
			    {
				    // For a single-literal expression, the last postfix element holds that
				    // literal's value.
				    if (!expr.getLast().value.isString())
					    syntax(168);
			    } else if (!expr.isIdentifier() && !expr.isParameterised()) 
				    syntax(160);

			    skipWhiteSpace();

			    vars.AddLast(expr);

			    if (!endOfSrc()) 
			    {
				    if (peekch() != Char.Parse(",")) break;
				    getch();
				    skipWhiteSpace();
				    checkEOL();
			    }
		    }

		    units.AddLast(new Input(vars));
	    }

	    /// <summary>
	    /// Two expressions separated by a comma: a module id and a file name. A separator where
	    /// either is expected is reported as a missing filename.
	    /// </summary>
	    void doLoad()
	    {
		    skipWhiteSpace();
		    checkEOL();

		    if (isSeparator())
			    syntax(Messages.MISSING_FILENAME);

		    Expression moduleId = doExpression();

		    checkEOL();
		    if (peekch() != Char.Parse(","))
			    syntax(234);

		    getch();

		    skipWhiteSpace();
		    checkEOL();

		    if (isSeparator())
			    syntax(Messages.MISSING_FILENAME);

		    Expression filename = doExpression();
		
		    units.AddLast(new Load(moduleId, filename));
	    }

	    /// <summary>
	    /// Uses the same argument layout and checks as LOAD.
	    /// </summary>
	    void doSave()
	    {
		    skipWhiteSpace();
		    checkEOL();

		    if (isSeparator())
			    syntax(Messages.MISSING_FILENAME);

		    Expression moduleId = doExpression();

		    checkEOL();
		    if (peekch() != Char.Parse(","))
			    syntax(234);

		    getch();

		    skipWhiteSpace();
		    checkEOL();

		    if (isSeparator())
			    syntax(Messages.MISSING_FILENAME);

		    Expression filename = doExpression();
		
		    units.AddLast(new Save(moduleId, filename));
	    }

	    /// <summary>
	    /// The label is optional; without one, the no-argument Run is used.
	    /// </summary>
	    void doRun()
	    {
		    skipWhiteSpace();
		    if (!endOfSrc() && !isSeparator())
		    {
			    Expression label = doExpression();
			    units.AddLast(new Run(label));
		    } 
            
            else 
		    {
			    units.AddLast(new Run());
		    }
	    }
	
	    /// <summary>
	    /// The target line after a comma is optional and is null when absent.
	    /// </summary>
	    void doModule()
	    {
		    skipWhiteSpace();
		    checkEOL();
		    if (isSeparator()) syntax(Messages.MISSING_FILENAME);
		    Expression module = doExpression();

		    Expression targetLine = null;

		    if (!endOfSrc() && peekch() == Char.Parse(","))
		    {
			    getch();
			    skipWhiteSpace();
			    checkEOL();

			    if (isSeparator()) syntax(Messages.MISSING_FILENAME);
			    targetLine = doExpression();
		    }
		    units.AddLast(new Module(module, targetLine));
	    }

	    /// <summary>
	    /// The first argument is split off as the handle, and the rest become the expressions. At
	    /// least two arguments are needed, so there is always at least one expression.
	    /// </summary>
	    void doPut()
	    {
		    LinkedList<Expression> args = new LinkedList<Expression>();
		
		    skipWhiteSpace();
		    checkEOL();
		
		    Put put = new Put();

		    int[] valid = { Char.Parse(":") };
		
		    args = getArgs(valid);

		    if (args.Count < 2) syntax(Messages.INVALID_PUT);

		    Expression handle = args.First();
		    args.RemoveFirst();

		    put.Expressions = args;
		    put.Handle = handle;
		
		    units.AddLast(put);
	    }

	    void doClose()
	    {
		    checkEOL();
		    Expression handle = doExpression();
		    units.AddLast(new Close(handle));
	    }

	    /// <summary>
	    /// Three comma-separated expressions. The second and third must be plain identifiers;
	    /// indexed names and computed values are reported.
	    /// </summary>
	    void doStats()
	    {
		    skipWhiteSpace();
		    checkEOL();
		    Expression name = doExpression();

		    skipWhiteSpace();
		    checkEOL();

		    if (peekch() == Char.Parse(","))
		    {
			    getch();
			    skipWhiteSpace();
			    checkEOL();
		    } else {
			    syntax(186);
		    }

		    Expression statsVector = doExpression();

		    skipWhiteSpace();
		    checkEOL();
		    if (peekch() == Char.Parse(","))
		    {
			    getch();
			    skipWhiteSpace();
			    checkEOL();
		    } else {
			    syntax(186);
		    }

		    Expression numStats = doExpression();

		    if (!statsVector.isIdentifier() || !numStats.isIdentifier())
			    syntax(Messages.INVALID_STATS_PARM);

		    units.AddLast(new Stats(name, statsVector, numStats));


	    }

	    void doErase()
	    {
		    skipWhiteSpace();
		    checkEOL();
		    Expression expr = doExpression();
		    units.AddLast(new Erase(expr));
	    }

	    /// <summary>
	    /// The pattern letter (c, s or b, in any case) must be followed by '#'. Char and bitmap
	    /// patterns take two arguments and sprite patterns three, so "PATTERN S#1,2,3" passes all
	    /// three to Pattern.
	    /// </summary>
	    void doPattern()
	    {
		    int patternType = -1;

		    skipWhiteSpace();
		    checkEOL();

		    String ptype = Char.ToString(peekch()).ToLower();

		    if (ptype.Equals("c")) 
			    patternType = Pattern.CHAR_PATTERN;
		    else if (ptype.Equals("s")) 
			    patternType = Pattern.SPRITE_PATTERN;
		    else if (ptype.Equals("b")) 
			    patternType = Pattern.BITMAP_PATTERN;
		    else 
			    syntax(Messages.INVALID_PATTERN_TYPE);

		    getch();

		    skipWhiteSpace();
		    checkEOL();

		    if (peekch() != Char.Parse("#")) 
			    syntax(Messages.INVALID_PATTERN_TYPE);

		    getch();

		    skipWhiteSpace();
		    checkEOL();

		    Expression[] args = getArgs(null).ToArray();
		
		    if (patternType == Pattern.CHAR_PATTERN || 
                patternType == Pattern.BITMAP_PATTERN)
		    {
			    if(args.Length != 2) 
                    syntax(Messages.INVALID_PATTERN_PARM);
			
			    units.AddLast(new Pattern(patternType, args[0], args[1], null));
			    return;
		    }

		    if(args.Length != 3) 
                syntax(Messages.INVALID_PATTERN_PARM);

		    units.AddLast(new Pattern(patternType, args[0], args[1], args[2]));
	    }

	    /// <summary>
	    /// Id, width and height are required and separated by commas; a fourth value for the number
	    /// of layers is optional and null when absent.
	    /// </summary>
	    void doScreen ()
	    {
		    skipWhiteSpace();
		    checkEOL();
		    Expression screenId = doExpression();

		    skipWhiteSpace();
		    checkEOL();
		    if (peekch() != Char.Parse(","))
			    syntax(Messages.INVALID_SCREEN_PARM);

		    getch();
		    skipWhiteSpace();
		    checkEOL();
		    Expression width = doExpression();

		    skipWhiteSpace();
		    checkEOL();
		    if (peekch() != Char.Parse(","))
			    syntax(Messages.INVALID_SCREEN_PARM);

		    getch();
		    skipWhiteSpace();
		    checkEOL();
		    Expression height = doExpression();

            skipWhiteSpace();

		    Expression numLayers = null;
		    if (!endOfSrc() && peekch() == Char.Parse(",")) 
            {
                getch();
			    numLayers = doExpression();
		    }

		    units.AddLast(new Screen(screenId, width, height, numLayers));
	    }

	    /// <summary>
	    /// Only two or four arguments pick a constructor; any other count is reported.
	    /// </summary>
	    void doSound()
	    {
		    skipWhiteSpace();
		    checkEOL();

		    Expression[] args = getArgs(null).ToArray();

		    Sound s = null;

		    if (args.Length == 2)
			    s = new Sound(args[0], args[1]);
		    else if (args.Length == 4)
			    s = new Sound(args[0], args[1], args[2], args[3]);
		    else
			    syntax(Messages.INVALID_SOUND_PARM);

		    units.AddLast(s);
	    }

	    void doSprite()
	    {
		    //	act just like circle
		    checkEOL();
		    // Exactly five arguments are expected.
		    Expression[] args = getArgs(null).ToArray();
		
		    if (args.Length != 5)
			    syntax(Messages.INVALID_SPRITE_PARM);

		    units.AddLast(new Sprite(args[0], args[1], args[2], args[3], args[4]));
	    }

	    void doBitmap()
	    {
		    //	act just like circle
		    checkEOL();
		    // Exactly eight arguments are expected; a wrong count reports the sprite parameter
		    // message.
		    Expression[] args = getArgs(null).ToArray();
		
		    if (args.Length != 8)
			    syntax(Messages.INVALID_SPRITE_PARM);

		    units.AddLast(new Bitmap(args[0], args[1], args[2], args[3],args[4],
			    args[5], args[6], args[7]));
	    }

	    //*****************************************************
	    //	WRITE: the last two (buffer) arguments are optional
	    //*****************************************************

	    void doWrite()
	    {
		    //	optional buffer
		    checkEOL();
		    // Six to eight arguments; missing trailing arguments are passed as null.
		    Expression[] args = getArgs(null).ToArray();
		
		    if (args.Length == 6)
			    units.AddLast(new Write(args[0],args[1],args[2], args[3], args[4], 
				    args[5],null,null));
		    else if (args.Length == 7)
			    units.AddLast(new Write(args[0],args[1],args[2], args[3], args[4], 
				    args[5],args[6],null));
		    else if (args.Length == 8)
			    units.AddLast(new Write(args[0],args[1],args[2], args[3], args[4], 
				    args[5],args[6],args[7]));
		    else
			    syntax(Messages.INVALID_WRITE_PARM);
	    }


	    /// <summary>
	    /// Grammar: NOT or '!' followed by a condition, or a comparison optionally followed by AND,
	    /// OR or XOR and another condition. It recurses on the right and has no precedence among
	    /// connectives. "A AND B OR C" groups as AND(A, OR(B, C)), and "NOT A AND B" as NOT(A AND
	    /// B).
	    /// </summary>
	    LogicalExpression logicalExpression()
	    {
		    BooleanExpression comparison = new BooleanExpression();
		    LogicalExpression result = new LogicalExpression();

		    skipWhiteSpace();
		    checkEOL();

		    //	case 1: NOT
		    mark();
		    getNextKeyword();

		    if (Op.getToken(token) == Op.NOT_TOKEN)
		    {
			    skipWhiteSpace();
			    checkEOL();
			    result.LogicalOp = LogicalExpression.NOT;
			    result.Right = logicalExpression();
			    skipWhiteSpace();
			    return result;
		    }

		    //	case 2: '!'
		    current = markIndex;
		
		    if (peekch() == Char.Parse("!"))
		    {
			    getch();
			    skipWhiteSpace();
			    checkEOL();
			    result.LogicalOp = LogicalExpression.NOT;
			    result.Right = logicalExpression();
			    skipWhiteSpace();
			    return result;
		    }

		    comparison = booleanExpression();
		    result.LogicalOp = LogicalExpression.BEXPR;
		    result.Left = comparison;

		    // Tries to read a connective; if none follows, the cursor goes back to the mark so
		    // that THEN or a statement word stays for doIf.
		    mark();
		    getNextKeyword();
		    skipWhiteSpace();
		    int tok = Op.getToken(token);

		    if (isIn(tok, new int[] {Op.AND_TOKEN, Op.OR_TOKEN, Op.XOR_TOKEN}))
		    {
			    if (tok == Op.AND_TOKEN) 
				    result.LogicalOp = LogicalExpression.AND;
			    else if (tok == Op.OR_TOKEN) 
				    result.LogicalOp = LogicalExpression.OR;
			    else if (tok == Op.XOR_TOKEN)
				    result.LogicalOp = LogicalExpression.XOR;

			    result.Right = logicalExpression();
			    return result;
		    }

		    current = markIndex;
		    return result;
	    }


	    //*****************************************************
	    //	booleanExpression << operand [relop:=|=:=|=:<|=:>|>|>=|>:<]:id  operand
	    //	booleanExpression << '(' logicalExpression ')'
	    //*****************************************************
		
	    BooleanExpression booleanExpression()
	    {
		    // A leading '(' is always taken as a nested condition, so the left operand of a
		    // comparison cannot itself start with '('. Otherwise it reads lhs, a relational
		    // operator, then rhs. The accepted operators are <, <=, <>, >, >=, ><, =, ==, =< and
		    // =>, with optional spaces between their characters: "< =" is LE.
		    Expression lhs, rhs;
		    LogicalExpression nested;
		    BooleanExpression result = new BooleanExpression();

		    skipWhiteSpace();
		    checkEOL();

		    if (peekch() == Char.Parse("("))
		    {
			    getch();
			    skipWhiteSpace();
			    checkEOL();
			    result.Relop = BooleanExpression.BEX_NESTED;
			    nested = logicalExpression();
			    result.Nested = nested;
			    skipWhiteSpace();
			    checkEOL();
			    if (peekch() != Char.Parse(")")) 
				    syntax(Messages.MISSING_CLOSE_PAREN_BOOLEAN);
			    getch();
			    skipWhiteSpace();
		    } else {
			    int operator_ = BooleanExpression.BEX_UNDEFINED;

			    // The left expression stops at '<', '>' or '=', because the expression parser ends
			    // on any character it does not handle.
			    lhs = doExpression();
			    result.Left = lhs;

			    skipWhiteSpace();
			    checkEOL();

			    if (peekch() == Char.Parse("<"))
			    {
				    operator_ = BooleanExpression.BEX_RELOP_LT;		
				    getch();
				    skipWhiteSpace();
				    checkEOL();

				    if (peekch() == Char.Parse("="))
				    {
					    operator_ = BooleanExpression.BEX_RELOP_LE;
					    getch();
					    skipWhiteSpace();
					    checkEOL();
				    } else if (peekch() == Char.Parse(">"))
				    {
					    operator_ = BooleanExpression.BEX_RELOP_NE;
					    getch();
					    skipWhiteSpace();
					    checkEOL();
				    }

			    } else if (peekch() == Char.Parse(">"))
			    {

				    operator_ = BooleanExpression.BEX_RELOP_GT;
				    getch();
				    skipWhiteSpace();
				    checkEOL();

				    if (peekch() == Char.Parse("="))
				    {
					    operator_ = BooleanExpression.BEX_RELOP_GE;
					    getch();
					    skipWhiteSpace();
					    checkEOL();
				    } else if (peekch() == Char.Parse("<"))
				    {
					    operator_ = BooleanExpression.BEX_RELOP_NE;
					    getch();
					    skipWhiteSpace();
					    checkEOL();
				    }
			    } else if (peekch() == Char.Parse("="))
			    {
				    operator_ = BooleanExpression.BEX_RELOP_EQ;
				    getch();
				    skipWhiteSpace();
				    checkEOL();

				    if (peekch() == Char.Parse("="))
				    {
					    operator_ = BooleanExpression.BEX_RELOP_EQ;
					    getch();
					    skipWhiteSpace();
					    checkEOL();
				    } else if (peekch() == Char.Parse("<"))
				    {
					    operator_ = BooleanExpression.BEX_RELOP_LE;
					    getch();
					    skipWhiteSpace();
					    checkEOL();
				    } else if (peekch() == Char.Parse(">"))
				    {
					    operator_ = BooleanExpression.BEX_RELOP_GE;
					    getch();
					    skipWhiteSpace();
					    checkEOL();
				    }
			    } else {
				    syntax(Messages.INVALID_BOOLEAN_OPERATOR);
			    }

			    rhs = doExpression();

			    result.Relop = operator_;
			    result.Right = rhs;

			    skipWhiteSpace();
		    }
		
		    return result;
	    }

	    /// <summary>
	    /// Copies a nested expression's postfix output onto the end of the outer queue, keeping its
	    /// order.
	    /// </summary>
	    void appendToShuntList (LinkedList<Shunt> list, Shunt [] array)
	    {
		    for (int i = 0; i < array.Length; i++)
			    list.AddLast(array[i]);
	    }


	    //*****************************************************
	    //	Example: 444*22.231+98.112
	    //
	    //	After doExpression we expect the output queue to look like:
	    //	[444][22.231][*][98.112][+]
	    //	and the list is encapsulated into an expression object
	    //*****************************************************
	
	    Expression doExpression()
	    {
		    // Every call starts with a fresh queue and operator stack. Nested calls for arguments
		    // return their own postfix arrays, which the caller splices into its queue.
		    LinkedList<Shunt> valqueue = new LinkedList<Shunt>();
		    LinkedList<Shunt> opstack = new LinkedList<Shunt>();

		    doShuntingExpression(valqueue, opstack);

		    Shunt [] expression = valqueue.ToArray();

		    return new Expression(expression);
	    }

	    /// <summary>
	    /// Parses comma-separated expressions up to tupleClose, appends their postfix output, and
	    /// returns how many there were. When single is set, anything other than the closing
	    /// character after an expression is reported.
	    /// </summary>
	    int doTuple(LinkedList<Shunt> valqueue, LinkedList<Shunt> opstack, char tupleClose,
		    bool single)
	    {
		    Expression e;
		    int count = 0;

		    for(;;)
		    {
			    e = doExpression();
			    count++;
			    appendToShuntList(valqueue, e.expression);

			    skipWhiteSpace();
			    checkEOL();

			    if (peekch() != tupleClose)
				    if (single) 
					    syntax(257, 
						    "Expecting a closing '" + tupleClose+"'");

			    if (peekch() == tupleClose) 
			    {
				    getch();
				    break;
			    }

			    if (peekch() == Char.Parse(",")) 
			    {
				    getch();	
				    skipWhiteSpace();
				    checkEOL();
			    }
		    }

		    return count;
	    }

	    /// <summary>
	    /// Shunting-yard pass. Values go straight to valqueue, and operators wait on opstack, whose
	    /// top is First. rangeOK is true wherever an operand is expected, which lets '&amp;', '-'
	    /// or '+' start a number literal and a letter start an identifier. valcount and opcount
	    /// track the balance of operands and operators.
	    /// </summary>
	    void doShuntingExpression(LinkedList<Shunt> valqueue, LinkedList<Shunt> opstack)
	    {
		    Value val;
		    bool rangeOK = false;
		    int valcount = 0;
		    int opcount = 0;

		    skipWhiteSpace();

			//	case: @object

			if (peekch() == Char.Parse("@"))
			{
				// A reference is allowed only as a whole expression, so it returns straight after
				// adding its single value.
				if (valqueue.Count != 0 || opstack.Count != 0)
				{
					syntax(Messages.INVALID_OBJECT_EXPRESSION,
						"(cannot be used in an expression)");
				}

				getch();
				checkEOL();
				skipWhiteSpace();
				checkEOL();

				if (!isAlpha()) syntax(Messages.INVALID_OBJECT_EXPRESSION);

				string id = getIdentifier();

				Value reference = new Value();
				reference.setReference(id);
				valqueue.AddLast(new Shunt(reference));

				if (valcount != 0 || opcount != 0) syntax (Messages.BAD_OBJECT_PASSING_NOT_ALLOWED);

				return;
			}
			
		    //	consume any leading unary signs
		    for (char c = peekch(); c == '+' || c == '-'; c = peekch())
		    {
			    //	discard unary plus
			    //	save unary minus until we receive operand
			    if (peekch() == Char.Parse("+"))
				    getch();
			    else if (peekch() == Char.Parse("-"))
			    {
				    opstack.AddLast(new Shunt(Shunt.S_UNARY_MINUS));
				    getch();
			    }

			    skipWhiteSpace();
		    }


		    rangeOK = true;
		    while(true)
		    {
			    //	case -1:end
			    skipWhiteSpace();
			    if (endOfSrc()) break;
			    if (isSeparator()) break;
			    // A number or string starts here. After '*' an operand is expected, so "3*-2"
			    // reads -2 as one literal; after a value, '-' falls to the operator case, so "3-2"
			    // subtracts. A value straight after another value is reported.
			    if (RenroNor.Tools.isIn((int)peekch(),new int[] {
				    Char.Parse("&"),Char.Parse("-"),Char.Parse("+")}) && rangeOK 
				    ||	isDigit() || peekch() == Char.Parse("\"")) {

				    //	case 1:value [&-+][0-9] or value "string literal"
				    if (valcount > opcount) syntax(Messages.TOO_MANY_OPERATORS);

				    val = getValue();
				    valqueue.AddLast(new Shunt(val));
				    rangeOK = false;
				    valcount++;
			    } else if (peekch() == Char.Parse("["))
			    {
				    //	case 2:arrayliteral
				    getch();
				    skipWhiteSpace();
				    checkEOL();

				    if (peekch() == Char.Parse("]")) syntax(Messages.UNEXPECTED_EMPTY_ARRAY);

				    int arg = 0;

				    for(;;)
				    {
				    

					    //	get the argument expressions
					    Expression e = doExpression();
					    arg++;
					    appendToShuntList(valqueue, e.expression);

					    skipWhiteSpace();
					    checkEOL();

					    if (peekch() == Char.Parse("]")) 
                        {
						    getch();
						    break;
					    }

					    if (peekch() == Char.Parse(",")) 
                        {
						    getch();	
						    skipWhiteSpace();
						    checkEOL();
					    }
				    }

				    //	fill in param count token

				    valcount++;
				    valqueue.AddLast(new Shunt(new Value(arg)));
				    valqueue.AddLast(new Shunt(Shunt.S_MKARRAY));
				    rangeOK = false;
			    } else if (peekch() == Char.Parse("("))
			    {
				    //	case 3:(tuple)

				    getch();
				    // A single parenthesised expression, as in "(A+B)*C", simply splices its
				    // postfix output and counts as one value. With several elements the count and
				    // S_DEREF are appended, and valcount is not incremented.
				    int count = doTuple(valqueue, opstack, Char.Parse(")"), false);

				    //	in the case of the single paren, we don't count
				    //	the expression because it causes the compiler to try
				    //	a binary operation
				    if (count > 1)
				    {
					    valqueue.AddLast(new Shunt(new Value(count)));
					    valqueue.AddLast(new Shunt(Shunt.S_DEREF));
				    } else {
					    valcount++;
				    }

				    rangeOK = false;
			    } else if (RenroNor.Tools.isIn((int)peekch(),new int[] {
				    Char.Parse("+"),Char.Parse("-"),Char.Parse("*"),Char.Parse("/"),
				    Char.Parse("&"),Char.Parse("^"),Char.Parse("|"),Char.Parse("%")}))
			    {
				    //	case 4:operation
				    RenroNor.Output.debug("Operator [" + peekch() + "] : val count = " + valcount + " op count = " + opcount, 4);

				    // An operator needs more values than operators before it, so "*3" or "A+*B" is
				    // reported.
				    if (valcount <= opcount) syntax(254, 
					    "Syntax error: missing a value?");

				    int operator_ = getch();
				    int operation = -1;

				    switch(operator_)
				    {
					    //	BINARY_OPERATORS
					    case '+': operation = Shunt.S_PLUS; break;
					    case '-': operation = Shunt.S_MINUS; break;
					    case '*': operation = Shunt.S_TIMES; break;
					    case '/': operation = Shunt.S_DIVIDE; break;
					    case '&': operation = Shunt.S_BITWISE_AND; break;
					    case '^': operation = Shunt.S_BITWISE_XOR; break;
					    case '|': operation = Shunt.S_BITWISE_OR; break;
					    case '%': operation = Shunt.S_MOD; break;
					    default: operation = -1; break;
				    }

				    //	'**' is the exponent operator
				    if (peekch() == Char.Parse("*")) 
				    {
					    operation = Shunt.S_POWER;
					    getch();
				    }

				    // Operators of greater or equal precedence are popped to the queue first, so
				    // equal operators group from the left: "A-B-C" gives [A][B][-][C][-], and
				    // "2**3**2" gives [2][3][**][2][**].
				    while (opstack.Count != 0)
				    {
					    //	if the incoming operation has a lower or equal precedence
					    //	as the operation on the opstack (which has a higher precd),
					    //	move it to the output queue

					    Shunt currentop = opstack.First();
					    int op1 = Shunt.precedence(currentop.operation);
					    int op2 = Shunt.precedence(operation);
					    bool inner = false;

					    if (operation == Shunt.S_UNARY_MINUS) 
					    {
						    if (op2 < op1)
							    inner = true;
					    } else if (op2 <= op1)
						    inner = true;

					    if (!inner) break;

					    currentop = opstack.First();
					    opstack.RemoveFirst();
					    valqueue.AddLast(currentop);
				    }

				    //	push incoming operation
				    opcount++;
				    // AddFirst puts the new operator on top of the stack, where First() reads it.
				    opstack.AddFirst(new Shunt(operation));
				    rangeOK = true;
			    } else if (isAlpha() && rangeOK)
			    {
				    //	case 5: id or id ( parmlist )
				    if (valcount > opcount) syntax(Messages.TOO_MANY_OPERATORS);

				    // Only reached when an operand is expected, so a word after a value (THEN, TO,
				    // STEP, GOTO, AND) ends the expression instead.
				    String idStr = getIdentifier();
				    Shunt id = new Shunt(idStr);
				    id.operation = Shunt.S_IDENTIFIER;

				    int fn = Op.isFunction(idStr);

				    if (fn > -1)
				    {
					    id.functionOpcode = fn;
					    id.operation = Shunt.S_FUNCTION;
				    }

				    skipWhiteSpace();

				    bool isCall = false;
				    if (!endOfSrc() && peekch() == Char.Parse("("))
					    isCall = true;

				    // Calls emit each argument's postfix output, then the argument count, then the
				    // name. With F not a built-in function, "F(A,B+1)" gives [A][B][1][+][2][F],
				    // and "F()" gives [0][F].
				    if (isCall)
				    {
					    getch();
					    skipWhiteSpace();
					    checkEOL();

					    //	check to see if we have an empty parameter list
					    if (id.operation != Shunt.S_FUNCTION) id.operation = Shunt.S_PARAMETERISED;

					    if (peekch() != Char.Parse(")"))
					    {
						    int count = 0;

						    for(;;)
						    {
							    //	get the argument expressions
							    Expression e = doExpression();
							    count++;
							    appendToShuntList(valqueue, e.expression);

							    skipWhiteSpace();
							    checkEOL();

							    if (peekch() == Char.Parse(")")) 
							    {
								    getch();
								    break;
							    }

							    if (peekch() == Char.Parse(",")) 
							    {
								    getch();	
								    skipWhiteSpace();
								    checkEOL();
							    }
						    }

						    valqueue.AddLast(new Shunt(new Value(count)));
					    } else {
						    valqueue.AddLast(new Shunt(new Value(0)));
						    getch();
						    skipWhiteSpace();
					    }
				    }
				    else if (id.operation == Shunt.S_FUNCTION)
				    {
					    // A built-in function written without parentheses still gets an argument
					    // count of zero.
					    valqueue.AddLast(new Shunt(new Value (0)));
				    }

				    valcount++;
				    valqueue.AddLast(id);
				    rangeOK = false;
			    }
			    else 
				    break;
		    }

		    //	terminate shunter by moving remaining ops to the output queue
		    while (opstack.Count != 0)
		    {
			    //	smash anything remaining in the opstack to the valqueue
			    valqueue.AddLast(opstack.First());
			    opstack.RemoveFirst();
		    }

		    //	sanity check stack counts
		    if (valcount == opcount+1) return;

		    if (valcount > opcount+1)
		    {
			    // Each surplus value is closed with a [1][DEREF] pair; for valcount 3 and opcount
			    // 1 the loop adds one pair.
			    for(;opcount < valcount-1;opcount++)
			    {
				    //	force remaining values onto stack
				    valqueue.AddLast(new Shunt(new Value(1)));
				    valqueue.AddLast(new Shunt(Shunt.S_DEREF));
			    }

			    return;
		    }

		    // Fewer values than needed, such as "A+" with one value and one operation, is reported
		    // with both counts.
		    syntax(126, 
			    "Error parsing an expression: Too many operators?\r\n" +
			    "There are " + valcount + " values and " + opcount + 
			    " operations.\r\nThe number of values should be one "+
			    "more than the number of operations.\r\n");
	    }


    }
}

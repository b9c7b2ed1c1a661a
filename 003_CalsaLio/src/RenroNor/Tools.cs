#region Using directives

using System;
using System.Collections.Generic;
using System.Drawing;
#endregion

using System.Linq;
using System.Text.RegularExpressions;

namespace RenroNor {
    public class Tools {

		/// <summary>
		/// Colors are stored internally as a lump of 4 fields each 1 byte large.
		/// The most significant eightbits were infact left over from the way
		/// a color is stored internally by Windows machines; having 6 bytes
		/// for a colour and two bytes used for flags.  This has been simplified
		/// to four bytes.  This variable stores them all in one long.
		/// </summary>
		/// <param name="col">The Color to convert to a long Int</param>
		/// <returns>A UInt32 with the RGBA information stored in it</returns>
		public static long colorAsLong(Color col) {
			// ToArgb returns a signed int. Casting through UInt32 keeps the same bits but makes
			// the value non-negative, so opaque white 0xFFFFFFFF becomes 4294967295 rather than
			// -1. Alpha sits in the top byte.
			return (UInt32)col.ToArgb();
		}

		/// <summary>
		/// Fills the given array with the given value.  There are several
		/// ways to do this in .NET and itsslow in any (it loops over all positions
		/// fills them with the given value) so our utility class 
		/// makes the call here for convenience
		/// </summary>
		/// <typeparam name="T">The type of the array that is being passed</typeparam>
		/// <param name="src">The array to fill</param>
		/// <param name="value">The value which you wish to store in each 
		/// position in the given array</param>
        public static void fillArray<T>(T[] src, T value) {

			// Every slot receives the same value. For reference types, every slot then points at
			// one shared object.
			for (int i = 0; i < src.Length; ++i) {
				src[i] = value;
			}
           
        }

		/// <summary>
		/// Copys the given array.  There are several ways to do
		/// this in .NET (Clone() the array, C style loops) so our utility
		/// class simply makes the call and does the copy.  The actual
		/// peformance gain is small
		/// </summary>
		/// <typeparam name="T">The type of the array that is being passed</typeparam>
		/// <param name="src">The array to copy (not modified)</param>
        public static T[] copyArray<T>(T[] src) {

			return copyArray(src, 0, src.Length);
           
        }

		/// <summary>
		/// Copys the given array, and returns the result.  There are several ways to do
		/// this in .NET (Clone() the array, C style loops) so our utility
		/// class simply makes the call and does the copy.  The actual
		/// peformance gain is small
		/// </summary>
		/// <typeparam name="T">The type of the array that is being passed</typeparam>
		/// <param name="src">The array to copy (not modified)</param>
		/// <param name="len">The number of elements, from the start, which will be copied</param>
        public static T[] copyArray<T>(T[] src, int len) {

			return copyArray(src, 0, len);
           
        }

		/// <summary>
		/// Returns a copy of a given section of the array, beginning at 
		/// the given start and ending at start+len-1
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="src">The array to copy (not modified)</param>
		/// <param name="start">The starting point at which the copy will begin</param>
		/// <param name="len">The length, from the start, which will be copied</param>
		/// <returns></returns>
        public static T[] copyArray<T>(T[] src, int start, int len) {
			// Requires 0 <= start and start + len <= src.Length; otherwise the indexer throws and
			// nothing is returned. A len of 0 gives an empty array.
			T[] rt = new T[len];

			for (int i = 0; i < len; ++i) {
				rt[i] = src[i + start];
			}
			return rt;
        }

		/// <summary>
		/// Resizes the given array to the new size with a default value of 
		/// whatever is given as a parameter (pad).
		/// </summary>
		/// <typeparam name="T">The type of the array</typeparam>
		/// <param name="inArray">The array get a new size</param>
		/// <param name="newSize">The new size of the array</param>
		/// <param name="pad">The default value</param>
		/// <returns>The new array</returns>
        public static T[] resizeArray<T>(T[] inArray, int newSize, T pad) {
			T[] outArray; // the result
			int oldSize = 0;

			// A size of zero yields null, not an empty array, so callers must check for null.
			if (newSize == 0) {
				// simplest case
				return null;
			}

            // A null input counts as length 0, so the result is filled entirely with pad.
            if (inArray != null) {
				oldSize = inArray.Length;
			}

			outArray = new T[newSize];

			int i;
			// Copies min(newSize, oldSize) elements, then pads from where the copy stopped.
			// Example: [1,2,3] resized to 5 with pad 0 gives [1,2,3,0,0], and resized to 2 gives
			// [1,2].
			for (i = 0; i < ((newSize < oldSize) ? newSize : oldSize); ++i) {
				outArray[i] = inArray[i];
			}
			while (i < newSize) {
				outArray[i++] = pad;
			}

			return outArray;
        }

		/// <summary>
		/// Concatonates two arrays together in one results array, which will
		/// hold all items from the first array and then all items in the second
		/// eg. if inArray1 was [1,2,3] and inArray2 was [4,5,6]
		/// the result would be [1,2,3,4,5,6]
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="inArray1">Take this array and place it first in the new one</param>
		/// <param name="inArray2">Take this array and place it second in the new one</param>
		/// <returns>The new concatonated array</returns>
        public static T[] concatArrays<T>(T[] inArray1, T[] inArray2) {

            // When either input is null or empty, the other array itself is returned rather than a
            // copy, so the result can alias an argument. Two nulls give null.
            if (inArray1 == null) {
				return inArray2;
			
			}
			
			if (inArray2 == null) {
				return inArray1;
			}
			
			if (inArray1.Length == 0) {
				if (inArray2 != null) {
					return inArray2;
				}
				else {
					return inArray1;
				}
			}

			if (inArray2.Length == 0) {
				if (inArray1 != null) {
					return inArray1;
				}
				else {
					return inArray2;
				}
			}
			
			{
				int len1 = inArray1.Length, len2 = inArray2.Length;
				// A fresh array is allocated only when both inputs have elements.
				T[] outArray = new T[len1 + len2];
				int outInx = 0;

				for (int i = 0; i < len1; ++i) {
					outArray[outInx++] = inArray1[i];
				}
				for (int i = 0; i < len2; ++i) {
					outArray[outInx++] = inArray2[i];
				}

				return outArray;
			}

        }

		/// <summary>
		/// Produces a copy of the array, which will be sorted
		/// </summary>
		/// <typeparam name="T">The type of the array which we will copy and sort</typeparam>
		/// <param name="array">Array will collated</param>
		/// <returns>The new array</returns>
		public static T[] sortArray<T>(T[] array) {

			// Clone is shallow: the input order is untouched, but the elements are shared.
			// Array.Sort needs comparable elements and throws InvalidOperationException otherwise.
			T[] sortedElements = (T[])array.Clone();

			Array.Sort(sortedElements);

			return sortedElements;
		}

		/// <summary>
		/// A simple algorithm which will return an array without any duplicated 
		/// elements.  The algorithm works in O(n^2) which contex is fast enough
		/// and works for all element types (as it can use Contains).  
		/// An optimized version giving O(n) time is possible for sorted data.
		/// </summary>
		/// <typeparam name="T">The type we are going to work wit</typeparam>
		/// <param name="array">The array to be checked</param>
		/// <returns>A new array</returns>
		public static T[] removeDuplicates<T>(T[] array) {

			LinkedList<T> ll = new LinkedList<T>();
			int i;

			for (i = 0; i < array.Length; ++i) {
				// Contains uses default equality. The first occurrence wins and the original order
				// is kept, so [3,1,3,2,1] becomes [3,1,2].
				if (!ll.Contains(array[i])) {
					ll.AddLast(array[i]);
				}
			}

			T[] newSet = new T[ll.Count];
			for (i = 0; i < ll.Count; ++i) {
				// ElementAt walks the linked list from its head on each call.
				newSet[i] = ll.ElementAt(i);
			}

			return newSet;
		}

		/// <summary>
		/// Encodes a font as a single string
		/// </summary>
		/// <param name="font">The font to encode</param>
		/// <param name="simple">True for simple mode (human-readable encoding)
		/// False for an exact coding of the font</param>
		/// <returns>The encoded string</returns>
		public static string encodeFont(Font font, bool simple) {
			if (simple) {
				string fontRep = "";

				// The simple form is Family-STYLES-size. For example, a bold italic 10.5 Arial
				// gives "Arial-BOLDITALIC-10": the style names run together and the size is
				// truncated to an int. decodeFont reads styles by substring, so the missing
				// separator does not matter there.
				fontRep = fontRep + font.FontFamily.Name + "-";

				string styles = "";
				if ((font.Style & FontStyle.Bold) == FontStyle.Bold) {
					styles += "BOLD";
				}
				if ((font.Style & FontStyle.Italic) == FontStyle.Italic) {
					styles += "ITALIC";
				}
				if ((font.Style & FontStyle.Strikeout) == FontStyle.Strikeout) {
					styles += "STRIKEOUT";
				}
				if ((font.Style & FontStyle.Underline) == FontStyle.Underline) {
					styles += "UNDERLINE";
				}
				if (styles.Equals("")) {
					styles = "REGULAR";
				}

				fontRep = fontRep + styles + "-";
				fontRep = fontRep + (int)(font.Size);

				return fontRep;
			}
			else {
				FontConverter fc = new FontConverter();
				return fc.ConvertToString(font);
			}
		}

		/// <summary>
		/// Takes a string and decodes it into a Font (if possible).
		/// </summary>
		/// <param name="str"></param>
		/// <returns></returns>
		public static Font decodeFont(string str) {
			// Without a unit, sizes are read as pixels.
			return decodeFont(str, GraphicsUnit.Pixel);
		}

		public static Font decodeFont(string str, GraphicsUnit units) {
			string[] components = str.Split(new char[] { '-' });
			if (components.Length == 0) {
				// must be a single family
				return new Font(FontFamily.GenericMonospace,
					12, FontStyle.Regular, units);
			}
			// Missing parts take defaults: no style means Regular and no size means 12. The face
			// name is lowercased before use.
			string faceName = components[0].ToLower();
			if (components.Length == 1) {
				// only got the face
				return new Font(faceName, 12, FontStyle.Regular, units);
			}

			FontStyle fontStyle = FontStyle.Regular;
			// Styles are matched by substring, so "BOLDITALIC" sets both flags and unknown words
			// are ignored.
			string styleString = components[1].ToLower();
			if (styleString.Contains("bold")) {
				fontStyle |= FontStyle.Bold;
			}
			if (styleString.Contains("italic")) {
				fontStyle |= FontStyle.Italic;
			}
			if (styleString.Contains("underline")) {
				fontStyle |= FontStyle.Underline;
			}
			if (styleString.Contains("strikeout")) {
				fontStyle |= FontStyle.Strikeout;
			}
			if (components.Length == 2) {
				return new Font(faceName, 12, fontStyle, units);
			}

			// have face, style and size
			float fontSize;

			// float.Parse uses the current culture and throws FormatException for a non-numeric
			// size. encodeFont writes an integer, so no decimal separator is involved.
			fontSize = float.Parse(components[2]);

			return new Font(faceName, fontSize, fontStyle, units);
		}

		/// <summary>
		/// Returns a string array of all strings encoded inside a byte[]
		/// as unicode translated to ascii.  That is: all zeros are removed
		/// and all strings are delimited by a string of two zeros.
		/// </summary>
		/// <returns></returns>
		public static string[] extractUnicodeStrings(byte[] buffer) {
			LinkedList<string> sl = new LinkedList<string>();
			string curString = "";
			int i = 0;

			if (buffer == null) {
				return null;
			}

			// Steps two bytes per character and keeps only the low byte of each. A zero low byte
			// ends the current string; a further zero two bytes later, or the end of the buffer,
			// ends the scan.
			while (i < buffer.Length) {
				if (buffer[i] == 0) {
					sl.AddLast(curString);
					curString = "";

					i += 2;
					if ((i >= buffer.Length) || (buffer[i] == 0)) {
						break;
					}
				}

				curString += (char)(buffer[i]);
				++i;

				if (i < (buffer.Length - 1)) {
					++i;
				}
			}

			// Text after the last terminator is never added. If no strings were terminated, the
			// result is null rather than an empty array.
			if (sl.Count == 0) {
				return null;
			}
			string[] strings = new string[sl.Count];
			for (i = 0; i < sl.Count; ++i) {
				strings[i] = sl.ElementAt<string>(i);
			}

			return strings;
		}

		/// <summary>
		/// Produces a hex dump of the given buffer to a string.
		/// </summary>
		/// <param name="buffer">The byte[] to process</param>
		/// <param name="columns">The number of columns in the display</param>
		/// <returns></returns>
		public static string generateHexRep(byte[] buffer, int columns) {
			if (buffer == null) {
				return "null";
			}

			if (buffer.Length == 0) {
				return "empty";
			}

			string str = "0000 | ";
			string asString = "";
			for (int i = 0; i < buffer.Length; ++i) {
				// Every `columns` bytes the row is closed and a new one starts, headed by its hex
				// offset. columns must be positive, since zero makes the modulo throw
				// DivideByZeroException. With columns = 4, six bytes give rows 0000 and 0004.
				if ((i > 0) && ((i % columns) == 0)) {
					// next row

					str = str + " | " + asString + "\r\n" + string.Format("{0:x4} | ", i);
					asString = "";
				}
				str += string.Format("{0:x2} ", buffer[i]);
				// Bytes below 32 show as '.'. All others, including 128-255, map to the char with
				// the same code.
				asString += (char)((buffer[i] >= 32) ? (int)buffer[i] : '.');
			}
			// The last row is not padded, so its text column starts earlier when the row is short.
			if (!asString.Equals("")) {
				// finish of the row
				str = str + " | " + asString + "\r\n";
			}

			return str;
		}

		/// <summary>
		/// Converts a four, two or one byte array into an int
		/// </summary>
		/// <param name="buffer"></param>
		/// <returns></returns>
		public static int convertToInt(byte[] buffer) {
			// Little-endian: [0x34, 0x12] gives 0x1234 = 4660.
			if (buffer.Length == 1) {
				return buffer[0];
			}

			if (buffer.Length == 2) {
				return buffer[0] + (buffer[1] << 8);
			}

			if (buffer.Length == 4) {
				// A top byte of 0x80 or more gives a negative int. Lengths other than 1, 2 or 4
				// return -1, which a 4-byte buffer of 0xFF also yields.
				return buffer[0] + (buffer[1] << 8) + (buffer[2] << 16) + (buffer[3] << 24);
			}

			return -1;
		}

		/// <summary>
		/// Converts a 2n byte buffer into an n length string (assumes EOS convention [0,0])
		/// Resulting strings will stop at or before the first zero byte.
		/// </summary>
		/// <param name="buffer"></param>
		/// <returns></returns>
		public static string convertToString16(byte[] buffer) {
			string str = "";
			// An odd trailing byte is ignored. Example: [0x48,0,0x69,0,0,0] gives "Hi".
			int count = buffer.Length / 2;

			for (int i = 0; i < count; ++i) {
				char c = (char)(buffer[i * 2] + (buffer[(i * 2) + 1] << 8));
				if (c == 0) {
					break;
				}
				str += c;
			}
			return str;
		}

		/// <summary>
		/// Converts a n byte buffer into an n length extended ASCII string
		/// </summary>
		/// <param name="buffer">The byte[] to convert</param>
		/// <returns></returns>
		public static string convertToString8(byte[] buffer) {
			string str = "";

			for (int i = 0; i < buffer.Length; ++i) {
				// Each byte becomes the char with the same code, so 0xE9 gives U+00E9.
				str += (char)(buffer[i]);
			}
			return str;
		}

		/// <summary>
		/// Converst a buffer into an int16 (two byte int).  [lo,hi] format is assumed.
		/// </summary>
		/// <param name="buffer"></param>
		/// <param name="index"></param>
		/// <returns></returns>
		public static UInt16 getInt16(byte[] buffer, int index) {
			// Reads index and index + 1, low byte first; index + 1 must lie inside the buffer.
			return (UInt16)(buffer[index] + (buffer[index + 1] << 8));
		}

		/// <summary>
		/// Converts a four byte buffer into an int32.  [b1,b2,b3,b4] format is assumed.
		/// </summary>
		/// <param name="buffer"></param>
		/// <param name="index"></param>
		/// <returns></returns>
		public static UInt64 getInt32(byte[] buffer, int index) {
			// The int sum wraps when the top byte is 0x80 or more, and the uint cast restores
			// those bits: [0,0,0,0x80] gives 2147483648. The result never exceeds 0xFFFFFFFF
			// despite the UInt64 return type.
			return (uint)(buffer[index] + (buffer[index + 1] << 8)
				+ (buffer[index + 2] << 16) + (buffer[index + 3] << 24));
		}

		/// <summary>
		/// Takes a tokeniser and reads symbols until one of the delimiters 
		/// is finally detected as the next symbol or until there are no more
		/// symbols to read.  The result is returned as a single string with
		/// a space between each symbol.  The final symbol which is read
		/// is left in the Tokeniser for the client code to read.  Designed for parsing
		/// of lists.
		/// </summary>
		/// <param name="t">The Tokeniser to read</param>
		/// <param name="delimiters">The delimiters which should terminate the sequence</param>
		/// <param name="caseSensitive">If the parser should be case sensitive in it's reading of the input</param>
		/// <param name="partialMatch">If a symbol containing a delimiter also terminates the sequence</param>
		/// <param name="quote">If each symbol should be wrapped in double quotes</param>
		/// <returns>A string containing the next sequence of symbols</returns>
		public static string readSymbolSequence(Tokeniser t, string[] delimiters, bool caseSensitive, bool partialMatch, bool quote) {
			string retVal = "";
			string sym = "";

			while (!t.End) {
				// Peeks before consuming, so a delimiter stays in the tokeniser for the caller.
				sym = t.peekSy();
				if (sym == null) {
					break;
				}

				if (delimiters != null) {
					bool isADelimiter = false;
					foreach (string str in delimiters) {

						string lowerCaseStr = str;

						if (!caseSensitive) {
							// Only the peeked copy is lowercased. nextSy below fetches the symbol
							// again, so the returned text keeps its original case.
							sym = sym.ToLower();
							lowerCaseStr = str.ToLower();
						}

						// A partial match stops on any symbol containing a delimiter; for example,
						// delimiter "to" stops at "total".
						if (partialMatch) {
							if (sym.Contains(lowerCaseStr)) {
								isADelimiter = true;
							}
						}
						else {
							if (sym.Equals(lowerCaseStr)) {
								isADelimiter = true;
							}
						}
					}
					if (isADelimiter) {
						break;
					}
				}

				sym = t.nextSy();

				if (quote) {
					retVal += "\"" + sym + "\" ";
				}
				else {
					retVal += sym + " ";
				}
			}

			// Drops the trailing space. The result is empty when the first symbol is already a
			// delimiter or the input is exhausted.
			return retVal.TrimEnd(new char[] { ' ' });
		}

		/// <summary>
		/// Parses a comma separated list of ints possibly containing integers and hex representations:
		/// For example:
		/// 
		/// "1 , 2,4 ,0xabcd"
		/// or
		/// "\\007 , \\45,'\\237'"
		/// or
		/// "0,255"
		/// 
		/// If your string is designed in one of these formats then use this method to 
		/// parse it.    Returns null on failure.
		/// </summary>
		/// <param name="sequence"></param>
		/// <returns></returns>
		public static byte[] parseHexSequence(string sequence) {
			Tokeniser t = new Tokeniser(sequence, false);
			LinkedList<byte> ll = new LinkedList<byte>();
			string str;
			int num;

			while (true) {
				str = t.nextSy();
				if (str == null) {
					break;
				}

				// Commas are skipped, so separators are optional and repeated commas do no harm.
				if (str.Equals(",")) {
					continue;
				}

				try {
					if (str.StartsWith("0x")) {
						// a hex specification
						num = int.Parse(str.Substring(2),
							 System.Globalization.NumberStyles.AllowHexSpecifier);
						// Hex values always emit two bytes, low byte first, and bits above 16 are
						// dropped: "0xabcd" gives CD AB and "0x1" gives 01 00.
						ll.AddLast((byte)(num & 0xff));
						ll.AddLast((byte)((num & 0xff00) >> 8));
					}
					else if (str[0] >= '0' && str[0] <= '9') {
						// must be decimal number
						num = int.Parse(str);
						// Decimals below 256 emit one byte; those below 65536 emit two bytes, low
						// byte first, so 300 gives 2C 01.
						if (num < 256) {
							ll.AddLast((byte)(num & 0xff));
						}
						else if (num < 0x10000) {
							ll.AddLast((byte)(num & 0xff));
							ll.AddLast((byte)((num & 0xff00) >> 8));
						}
						else {
							Output.warning("parseHexSequence decimal integers must be < 65536 : " + str + " in input stream being ignored");
						}
					}
					else if (str.StartsWith("\\")) {
						// must be a \ delimited integer
						if (str.Length > 1) {
							str = str.Substring(1);
							// Octal escapes emit one byte; values above 0377 keep only their low 8
							// bits.
							if (str[0] >= '0' && str[0] <= '7') {
								// parse as an octal number
								num = Convert.ToInt32(str, 8);
								ll.AddLast((byte)(num & 0xff));
							}
							else {
								Output.warning("parseHexSequence \\ escaped integers must be valid octal : " + str + " in input stream being ignored");
							}
						}
						else {
							Output.warning("parseHexSequence \\ escaped integers must be < 256 : " + str + " in input stream being ignored");
						}
					}
					else {
						Output.warning("parseHexSequence ignoring invalid numeric symbol : " + str);
					}
				}
				catch (Exception e) {
					// A symbol that fails to parse is logged and skipped, and the loop carries on
					// with the next one.
					Output.error("parseHexSequence error reading source data: " + e.Message + "\r\n" + e.StackTrace);
				}
			}

			// Returns null, not an empty array, when nothing was parsed.
			if (ll.Count == 0) {
				return null;
			}
			else {
				byte[] ret = new byte[ll.Count];
				for (int i = 0; i < ll.Count; ++i) {
					ret[i] = ll.ElementAt(i);
				}

				t.close();
				return ret;
			}
		}

		/// <summary>
		/// Attempts to parse a numeric range.  A numeric range is either
		/// a single positive decimal number (eg. 1234) or a range (eg. 1234 - 1300).
		/// The string can contain any non-numeric character, so "12 - 13" is valid as is
		/// "Ward1 = 2" or "x - 3"
		/// </summary>
		/// <param name="str"></param>
		/// <returns></returns>
		public static int[] parseNumericRange(string str) {
			string toParse = "";

			int numDash = 0;
			bool inLabel = false;
			for (int i = 0; i < str.Length; ++i) {
				char c = str[i];
				// digits that follow a letter belong to a label (eg. "Ward1")
				if (!((c >= '0') && (c <= '9'))) {
					inLabel = char.IsLetter(c);
				}
				if ((c == '-') || (!inLabel && (c >= '0') && (c <= '9'))) {
					toParse += c;
					if (c == '-') {
						++numDash;
					}
				}
			}

			// More than one dash, or no digits at all, cannot be read.
			if ((numDash > 1) || (toParse.Length == numDash)) {
				// can't understand this representation
				return null;
			}

			if (numDash == 0) {
				int[] range = new int[1];
				range[0] = int.Parse(toParse);
				return range;
			}

			// -1 marks an open end: "-5" gives [-1,5] and "5-" gives [5,-1], while "1234 - 1300"
			// gives [1234,1300]. A dash is always treated as the range separator, so negative
			// numbers cannot be expressed.
			if (toParse.StartsWith("-")) {
				int[] range = new int[2];
				range[0] = -1;
				range[1] = int.Parse(toParse.Substring(1));
				return range;
			}

			if (toParse.EndsWith("-")) {
				int[] range = new int[2];
				range[1] = -1;
				range[0] = int.Parse(toParse.Substring(0, toParse.Length - 1));
				return range;
			}

			string[] strs = toParse.Split(new char[] { '-' });
			int[] retVal = new int[2];
			retVal[0] = int.Parse(strs[0]);
			retVal[1] = int.Parse(strs[1]);
			return retVal;
		}

		/// <summary>
		/// Tells if the given integer is one of the values in the given array.
		/// </summary>
		/// <param name="i">The number which will be tested for inclusion in the set</param>
		/// <param name="s">The set of values</param>
		/// <returns>True - it is one of the values in the set</returns>
		public static bool isIn(int i, int[] s) {
			for (int j = 0; j < s.Length; ++j) {
				if (s[j] == i) {
					return true;
				}
			}
			return false;
		}

        public static string convertToRegex(string input) {
            // Only '*' is translated. Other characters keep their regex meaning, so '.' still
            // matches any character.
            return input.Replace("*", @"(.*)");
        }

        public static bool stringMatches(string str, string wildcard) {
            wildcard = wildcard.Replace("*", @"(.*)");

            // The pattern is unanchored, so a match anywhere in str counts: "ab" matches "xaby".
            Regex r = new Regex(wildcard);

            return (r.IsMatch(str));
            
        }

		/// <summary>
		/// Tells if a given set of rectangles (denoted by sx,sy, width, height)
		/// overlap in the described pixel space.
		/// </summary>
		/// <param name="sx1">Left side of rect1</param>
		/// <param name="sy1">Top of rect1</param>
		/// <param name="w1">Width of rect1</param>
		/// <param name="h1">Height of rect1</param>
		/// <param name="sx2">Left side of rect2</param>
		/// <param name="sy2">Top of rect2</param>
		/// <param name="w2">Width of rect2</param>
		/// <param name="h2">Height of rect2</param>
		/// <returns></returns>
		public static bool overlap(int sx1, int sy1, int w1, int h1,
			int sx2, int sy2, int w2, int h2) {
			int left;
			int right;

			int top;
			int bottom;

			// Orders each axis so that left and top belong to the rectangle that starts first.
			if (sx1 < sx2) {
				left = sx1;
				right = sx2;
			}
			else {
				left = sx2;
				right = sx1;
			}

			if (sy1 < sy2) {
				top = sy1;
				bottom = sy2;
			}
			else {
				top = sy2;
				bottom = sy1;
			}

			// Overlap requires the first rectangle's extent to reach the second's start on both
			// axes. Touching edges count: (0,0,10,10) and (10,0,5,5) overlap, since 10 is not
			// greater than 10.
			if ((right - left) > ((left == sx1) ? w1 : w2)) {
				return false;
			}
			if ((bottom - top) > ((top == sy1) ? h1 : h2)) {
				return false;
			}

			return true;
		}
	}
}

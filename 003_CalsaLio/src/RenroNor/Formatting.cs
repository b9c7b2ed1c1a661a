/*
 * Static string helpers for plain-text output: padding, quoting, name = "value" pairs with
 * optional CRLF endings, and hexadecimal formatting. They also build apostrophe-prefixed comment
 * lines, underlined headings and integer lists, and read a single hex digit. Most line-producing
 * helpers end with "\r\n".
 */
using System;

namespace RenroNor {
	public class Formatting {
		/// <summary>
		/// Appends spaces until the length reaches len; longer strings come back unchanged, e.g.
		/// pad("ab", 4) gives "ab  ".
		/// </summary>
		public static string pad(string name,int len) {
			String ret=name;

			while (ret.Length<len) {
				ret+=" ";
			}

			return ret;
		}

		public static string quote(string str) {
			return "\""+str+"\"";
		}

		public static string quote(int i) {
			return "\""+i+"\"";
		}

		public static string comment(string str) {
			return "/* "+str+" */";
		}

		public static string comment(int i) {
			return "/* "+Formatting.intToHex(i)+" */";
		}


		public static string keyPairLine(string name, string value) {
			return keyPair(name,value)+"\r\n";
		}

		public static string keyPairLine(string name, int value) {
			return keyPair(name,value)+"\r\n";
		}

		public static string keyPairBoolLine(string name, int value) {
			return keyPairBool(name,value)+"\r\n";
		}

		public static string keyPairBoolLine(string name, bool value) {
			return keyPairBool(name,value)+"\r\n";
		}


		public static string keyPair(string name, string value) {
			return name+" = "+quote(value);
		}

		public static string keyPair(string name, int value) {
			return name+" = "+quote(value);
		}

		public static string keyPairBool(string name, int value) {
			return name+" = "+quote((value==0?"False":"True"))+" "+comment(value);
		}

		public static string keyPairBool(string name, bool value) {
			return name+" = "+quote((value?"True":"False"));
		}


		/// <summary>
		/// The unsigned cast makes negative values show their two's-complement bits, e.g. -1 gives
		/// 0xFFFF.
		/// </summary>
		public static string shortToHex(short s) {
			return "0x"+((ushort)s).ToString("X4");
		}

		public static string intToHex(int i) {
			return "0x"+((uint)i).ToString("X8");
		}

		/// <summary>
		/// X8 sets a minimum width only, so values needing more than 32 bits print more than eight
		/// digits.
		/// </summary>
		public static string longToHex(long l) {
			return "0x"+((ulong)l).ToString("X8");
		}

		public static string shortToHex(ushort s) {
			return "0x"+s.ToString("X4");
		}

		public static string intToHex(uint i) {
			return "0x"+i.ToString("X8");
		}

		public static string longToHex(ulong l) {
			return "0x"+l.ToString("X8");
		}

		/// <summary>
		/// Null and empty input both give a lone apostrophe line. Splitting on '\n' and then
		/// TrimEnd drops each trailing '\r', so "a\r\nb" gives "'a\r\n'b\r\n".
		/// </summary>
		public static string commentify(string str) {
			if (str==null) {
				return "'\r\n";
			}
			if (str.Equals("")) {
				return "'\r\n";
			}

			String ret="";
			string[] strs=str.Split('\n');

			for (int i=0;i<strs.Length;i++) {
				ret+="'"+strs[i].TrimEnd()+"\r\n";
			}

			return ret;
		}

		/// <summary>
		/// The underline has one '=' or '-' per character of str, and padded adds a blank line
		/// before the heading.
		/// </summary>
		public static string formatHeading(string str, bool doubleDash, bool padded) {
			string output="";

			if (padded) {
				output+="\r\n";
			}

			output+=str+"\r\n";
			for (int i=0;i<str.Length;i++) {
				if (doubleDash) {
					output+="=";
				} else {
					output+="-";
				}
			}
			output+="\r\n";

			return output;
		}

		/// <summary>
		/// Comma mode puts ", " only between items; line mode ends every number with CRLF. An empty
		/// array gives "".
		/// </summary>
		public static string formatIntList(int[] nums, bool commaSeparated) {
			string output="";

			if (nums==null) {
				return "<null list>";
			}

			for (int i=0;i<nums.Length;i++) {
				output+=nums[i];
				if (commaSeparated) {
					if (i<nums.Length-1) {
						output+=", ";
					}
				} else {
					output+="\r\n";
				}
			}

			return output;
		}

		/// <summary>
		/// Any non-hex character returns 0, the same result as '0'.
		/// </summary>
		public static int hexCharAsInt(char ch) {
			if (ch>='0'&&ch<='9') {
				return ch-'0';
			}

			if (ch>='A'&&ch<='F') {
				return ch-'A'+10;
			}

			if (ch>='a'&&ch<='f') {
				return ch-'a'+10;
			}

			return 0;
		}
	}
}

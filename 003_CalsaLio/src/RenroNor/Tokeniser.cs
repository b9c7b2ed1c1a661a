#region Using directives

using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;

#endregion

using System.Linq;

namespace RenroNor {
	/// <summary>
	/// Splits a character source into symbols: runs of non-whitespace, single separator characters,
	/// double-quoted strings and, if enabled, line comments. Holds one symbol of lookahead for
	/// peekSy.
	/// </summary>
	public class Tokeniser {

		//-----------------------------------------------------------------------
		// Fields    
		//-----------------------------------------------------------------------
		private StreamSource src;
		/// <summary>
		/// '!' and '#' are also in the separator list. With comments enabled the comment check runs
		/// first, so they start comments; with NO_COMMENTS they come back as separator symbols.
		/// </summary>
		private char[] commentSpecifiers = new char[] { '!', '#' };
		private char[] separators = new char[] { '.', '!', ';', '|', '@', 
			'$', '!', '#', '%', '^', '&', '*', '(', ')', '-', '+', '=', '{', '}', '[', ']', '\\',
			':', '\'', '<', '>', ',', '?', '/', '~', '`'};
		private bool hasPeekSymbol;
		private string peekSymbol;

		public const int IGNORE_COMMENTS = 1;
		public const int RETURN_COMMENTS = 2;
		public const int NO_COMMENTS = 3;
		private int commentingStyle = NO_COMMENTS;


		//-------------------------------------------------------------------
		/// <summary>
		/// Returns if the source of the Tokeniser has been 
		/// fully read - i.e. there are no more symbols to read.
		///
		/// Used to check for End Of File.
		/// </summary>
		/// <returns></returns>
		public bool End {
			get {
				// A pending peeked symbol keeps the stream open unless that peek was itself null.
				return src.End && (!hasPeekSymbol || (peekSymbol == null));
			}
		}

		//-------------------------------------------------------------------
		/// <summary>
		/// Gets or sets the array of separators symbols.  If a symbol is
		/// in the array of separators then then it is always treated as
		/// a separate distinct symbol irrespective of surrounding whitespace
		/// or EOF.
		/// </summary>
		public char[] Separators {
			get { return separators; }
			// Stores the array reference, so later changes to the caller's array change
			// tokenising.
			set { separators = value; }
		}

		//-------------------------------------------------------------------
		/// <summary>
		/// Gets or sets the symbols used to start a comment which continues
		/// to the end of the current line (EOLN).
		/// </summary>
		public char[] CommentSymbols {
			get { return commentSpecifiers; }
			set { commentSpecifiers = value; }
		}

		//-------------------------------------------------------------------
		/// <summary>
		/// Gets or sets the style of comment handling.  The styles
		/// are IGNORE_COMMENTS, RETURN_COMMENTS and NO_COMMENTS.
		/// </summary>
		public int CommentStyle {
			get { return commentingStyle; }
			set { commentingStyle = value; }
		}

		/// <summary>
		/// Splits on any character at or below space. Double quotes group text and are dropped,
		/// e.g. a "b c"d gives ["a", "b cd"]. An empty quoted pair adds no word, and an unclosed
		/// quote runs to the end. Null or blank input returns null, not an empty array.
		/// </summary>
		public static string[] parseShellStyleString(string cmd) {
			LinkedList<string> sl = new LinkedList<string>();

			if (cmd == null) {
				return null;
			}

			cmd = cmd.Trim();

			if (cmd.Equals("")) {
				return null;
			}

			bool inString = false;
			string curWord = "";

			int len = cmd.Length;
			int inx = 0;
			while (inx < len) {

				if (inString) {
					if (cmd[inx] == '"') {
						inString = false;
					}
					else {
						curWord += cmd[inx];
					}
					inx++;
				}
				else {
					if (cmd[inx] == '"') {
						inString = true;
						inx++;
					}
					else if (cmd[inx] > ' ') {
						curWord += cmd[inx++];
					}
					else {
						if (!curWord.Equals("")) {
							sl.AddLast(curWord);
							curWord = "";
						}

						// advance past the space
						inx++;
					}
				}
			}

			if (!curWord.Equals("")) {
				sl.AddLast(curWord);
				curWord = "";
			}

			return sl.ToArray();            
		}

		//-------------------------------------------------------------------
		/// <summary>
		/// Constructor takes the name of the file or a string denoting 
		/// the input (See 2nd parameter).
		/// </summary>
		/// <param name="filename">The name of the file to read,
		/// or a string that will be analysed.</param>
		/// <param name="isFile">A boolean to denote if the first parameter
		/// is a filename (true) or a string (false)</param>
		public Tokeniser(string filename, bool isFile) {

			if (isFile) {
				src = new FileSource(filename);
			}
			else {
				src = new StringSource(filename);
			}

			hasPeekSymbol = false;
			peekSymbol = null;

			commentingStyle = Tokeniser.NO_COMMENTS;
		}

		//-------------------------------------------------------------------
		/// <summary>
		/// Returns the next symbol in the stream, or if that symbol was null,
		/// calls Output.errorMessage.
		/// </summary>
		/// <param name="exceptionMessage">A template for the message
		/// This is a string containing two symbols %SYM% and %THIS%
		/// These symbols are replaced by the following string literals:
		///     %SYM%   "null"
		///     %THIS%  "symbol"
		/// </param>
		/// <returns>The next symbol in the stream, or null at the end of the stream.</returns>
		public string nonNullNextSy(string exceptionMessage) {
			string sym;

			sym = this.nextSy();
			if (sym == null) {
				// Reports only: the null is still returned to the caller.
				Output.errorMessage(this.expandTemplate(exceptionMessage, "null", "symbol"));
			}
			return sym;
		}

		//-------------------------------------------------------------------
		/// <summary>
		/// Tests to see if the next symbol in the stream matches the string
		/// passed as a parameter.  If not an error is called throwing an 
		/// exception.
		/// </summary>
		/// <param name="sym">The symbol expected in the input stream</param>
		/// <param name="exceptionMessage">A template for the exception
		/// This is a string containing two symbols %SYM% and %THIS%
		/// These symbols are replaced by the following string literals:
		///     %SYM%   Symbol that was seen in input stream
		///     %THIS%  sym parameter of this function
		/// </param>
		public void nonNullMustbe(string sym,
			string exceptionMessage) {
			string sy;

			sy = this.nextSy();
			if (sy == null) {
				throw new Exception(
					expandTemplate(exceptionMessage, "null", sym));
			}
			else if (!sy.Equals(sym)) {
				throw new Exception(
					expandTemplate(exceptionMessage, sy, sym));
			}
		}

		//-------------------------------------------------------------------
		/// <summary>
		/// Tests to see if the next symbol in the stream case insensitive 
		/// matches the string
		/// passed as a parameter.  If not an error is called throwing an 
		/// exception.
		/// </summary>
		/// <param name="sym">The symbol expected in the input stream</param>
		/// <param name="exceptionMessage">A template for the exception
		/// This is a string containing two symbols %SYM% and %THIS%
		/// These symbols are replaced by the following string literals:
		///     %SYM%   Symbol that was seen in input stream
		///     %THIS%  sym parameter of this function
		/// </param>
		public void nonNullNoCaseMustbe(string sym,
			string exceptionMessage) {
			string sy;

			sy = this.nextSy();
			if (sy == null) {
				throw new Exception(
					expandTemplate(exceptionMessage, "null", sym));
			}

			// Both sides are lowercased, so the message shows the lowercased forms.
			sy = sy.ToLower();
			sym = sym.ToLower();

			if (!sy.Equals(sym)) {
				throw new Exception(
					expandTemplate(exceptionMessage, sy, sym));
			}
		}

		//-------------------------------------------------------------------
		/// <summary>
		/// Gets the next char in the stream if present.
		/// </summary>
		/// <returns>The next char in the stream 
		/// or null if no more chars are present (EOF)</returns>
		public string nextChar() {
			if (this.src.End) {
				return null;
			}

			// Reads the raw source and skips any symbol already held by peekSy.
			return "" + src.getch();
		}

		//-------------------------------------------------------------------
		/// <summary>
		/// Gets the next symbol in the stream if present.
		/// </summary>
		/// <returns>The next symbol in the stream 
		/// or null if no more symbols are present</returns>
		public string nextSy() {
			string sy = null;

			// A peeked symbol is returned first, even when it is null.
			if (hasPeekSymbol) {
				hasPeekSymbol = false;
				return peekSymbol;
			}

			if (this.src.End) {
				return null;
			}

			skipWhitespace();

			while (true) {
				if (this.src.End) {
					return sy;
				}

				// A quote ends any symbol in progress without being consumed. Quotes are stripped,
				// an unclosed string runs to the end, and "" yields an empty string, not null.
				if (this.src.peekch() == '"') {
					string toReturn;

					if (sy != null) {
						return sy;
					}
					src.getch();
					toReturn = "";
					while (true) {
						if (this.src.End) {
							return toReturn;
						}
						if (this.src.peekch() == '"') {
							src.getch();
							return toReturn;
						}
						toReturn += src.getch();
					}
				}
				else if ((commentingStyle == IGNORE_COMMENTS)
					|| (commentingStyle == RETURN_COMMENTS)) {
					if (commentSpecifiers.Contains(this.src.peekch())) {
						if (sy != null) {
							return sy;
						}
						else {
							string comments;

							comments = "" + src.getch();
							while (true) {
								if (this.src.End) {
									return (commentingStyle == Tokeniser.RETURN_COMMENTS) ? comments : null;
								}
								if ((this.src.peekch() == '\r')
									|| (this.src.peekch() == '\n')) {
									// Only one line-end character is consumed. For \r\n the \n is
									// later dropped as whitespace.
									src.getch();
									if (commentingStyle ==
										Tokeniser.RETURN_COMMENTS) {
										return comments;
									}
									else {
										break;
									}
								}
								comments += src.getch();
							}
							// The comment is dropped and scanning restarts with no symbol started.
							// A trailing comment therefore makes this call return null.
							this.skipWhitespace();

							continue;
						}
					}
				}

				// A separator is always a one-character symbol; it is left unread when it ends a
				// symbol in progress.
				if (separators.Contains(this.src.peekch())) {
					if (sy == null) {
						return "" + src.getch();
					}
					else {
						return sy;
					}
				}

				// Left for skipWhitespace at the start of the next call.
				if (isWhitespace(this.src.peekch())) {
					// don't consume the whitespace
					return sy;
				}

				if (sy == null) {
					sy = "";
				}

				sy = sy + this.src.getch();
			}
		}

		//-------------------------------------------------------------------
		/// <summary>
		/// Gets the next symbol in the stream if present without incrementing
		/// the stream iterator.
		/// </summary>
		/// <returns>The next symbol in the stream 
		/// or null if no more symbols are present</returns>
		public string peekSy() {
			if (hasPeekSymbol) {
				return peekSymbol;
			}

			// At the end nothing is cached, so End still reads the source directly.
			if (this.src.End) {
				return null;
			}

			// hasPeekSymbol must stay false until nextSy returns, or nextSy would hand back the
			// old peekSymbol.
			peekSymbol = nextSy();
			hasPeekSymbol = true;

			return peekSymbol;
		}

		//-------------------------------------------------------------------
		/// <summary>
		/// Tests to see if the next symbol in the stream matches the string
		/// passed as a parameter.  If not an error is called and the program
		/// is halted.
		/// </summary>
		/// <param name="str">The symbol expected in the input stream</param>
		public void mustbe(string str) {
			string sy;

			sy = nextSy();
			if (sy == null) {
				Output.error("End of stream found where <" + str + "> expected");
			}

			if (!sy.Equals(str)) {
				Output.error("Symbol <" + sy + "> found where <" + str + "> expected");
			}
		}

		//-------------------------------------------------------------------
		/// <summary>
		/// Closes the reader.
		/// </summary>
		public void close() {
			src.close();
		}

		// Simple template expansion routine - no error checking
		private string expandTemplate(string incoming, 
			string symStr, 
			string thisStr) {
			string outgoing;

			if (incoming == null) {
				return "";
			}

			// %SYM% is replaced first, so a symbol containing %THIS% is expanded again by the next
			// line.
			outgoing = incoming.Replace("%SYM%", symStr);
			outgoing = outgoing.Replace("%THIS%", thisStr);

			return outgoing;
		}

		//-------------------------------------------------------------------
		private bool isWhitespace(char c) {
			// Every control character and space counts as whitespace, the same cut-off
			// parseShellStyleString uses.
			if (c < '!') {
				return true;
			}
			return false;
		}

		//---------------------------------------------------------------------

		private void skipWhitespace() {

			while (true) {
				if (this.src.End) {
					return;
				}
				char c = src.peekch();
				if (isWhitespace(c)) {
					src.getch();
					continue;
				}
				break;
			}
		}
	}
}

/*
 * Accumulates injected text in one buffer and hands it out one field at a time. scan cuts the next
 * comma-delimited field off the front, and requestString and requestNumber wrap that field as a
 * Value. A comma inside double quotes does not end a field, and the quote marks themselves are
 * dropped. Each scan restarts at index 0 and removes what it consumed, so the cursor and the quote
 * flag only carry state within one call.
 */
using System;
using System.Linq;

namespace CalsaLio
{
    public class InputSupplier
    {
        private string buffer;
        private int current;
        private bool inString;

        public InputSupplier()
        {
            buffer = ""; current = 0;
        }

        public void inject(string str)
        {
            // Appends rather than replaces, so text left over from an earlier request is read
            // before the new text.
            buffer = buffer + str;
        }

        public Value requestString()
        {
            if(buffer.Equals("")) return null; // Nothing to supply
            // The quote must be the very first character; input with leading spaces takes the
            // whole-buffer path below.
            if(buffer[0] == '"')
            {
                string str = scan();
                if(str == null) return null;
                return new Value(str);
            }
            // Unquoted input is taken whole, commas included, and empties the buffer.
            Value v = new Value(buffer);
            buffer = ""; // Consumed
            return v;
        }

        public Value requestNumber()
        {
            string str = scan();
            if(str == null) return null;
            str = str.Trim();
            // An empty field, such as the one before the comma in ",5", gives null here, but that
            // field has still been consumed.
            if(str.Equals("")) return null;
            str = str.ToUpper();
            // The prefixes &H, &O and &B select base 16, 8 and 2: "&hff, 3" scans to "&hff",
            // uppercases to "&HFF" and gives 255, leaving "3" in the buffer. Text without a dot
            // goes to int.Parse, which throws FormatException on non-digits.
            if(str.StartsWith("&H")) return new Value(Convert.ToInt32(str.Substring(2), 16));
            else if(str.StartsWith("&O")) return new Value(Convert.ToInt32(str.Substring(2), 8));
            else if(str.StartsWith("&B")) return new Value(Convert.ToInt32(str.Substring(2), 2));
            else if(str.Contains(".")) return new Value(float.Parse(str, System.Globalization.CultureInfo.InvariantCulture));
            else return new Value(int.Parse(str));
        }

        private void skipWhiteSpace()
        {
            while(!eob())
            {
                // Every character at or below the space code counts as whitespace, control
                // characters included.
                if(buffer[current] > ' ') break; // Break on non-whitespace
                current++;
            }
        }

        private bool eob()
        {
            if(buffer.Equals("")) return true;
            if(current >= buffer.Length) return true;
            return false;
        }

        private string scan()
        {
            if(buffer.Equals("")) return null; // Nothing to scan
            current = 0;
            inString = false;
            string str = "";
            skipWhiteSpace();
            if(eob()) return null;
            while(!eob())
            {
                if(!inString && buffer[current] == ',') break; // Statement terminator
                else if(inString)
                {
                    if(buffer[current] == '"')
                    {
                        inString = false;
                        current++;
                    }
                    else
                    {
                        str = str + buffer[current++];
                    }        
                }
                else if(buffer[current] == '"')
                {
                    inString = true;
                    current++;
                }
                else
                {
                    // Some other character: fill it!
                    str = str + buffer[current++];
                    // Whitespace after each unquoted character is dropped, so "1 2" scans as "12".
                    skipWhiteSpace();
                }
            }

            // We have reached a statement terminator (',')
            if(eob()) buffer = ""; // It was the end
            else
            {
                // Whitespace after the comma is discarded with it, so the next field starts at
                // index 0.
                current++; // Skip the terminator
                skipWhiteSpace();
                if(!eob())
                {
                    // Cut off the consumed portion
                    buffer = buffer.Substring(current);
                }
                else buffer = ""; // Cleanup
            }
            current = 0;
            return str;
        }
    }
}

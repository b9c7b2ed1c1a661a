/*
 * Hands out the characters of a string in order, keeping one index that getch moves forward and
 * peekch only reads.
 */
namespace RenroNor {
    /**
     * Characters read from a string.
     */
    public class StringSource : StreamSource {
        private string text;
        private int pos;

        public StringSource(string text) {
            this.text = text;
            pos = 0;
        }

        /// <summary>
        /// With an empty string, End is true at once.
        /// </summary>
        public override bool End {
            get { return pos >= text.Length; }
        }

        public override char getch() {
            return text[pos++];
        }

        public override char peekch() {
            return text[pos];
        }

        public override void close() {
        }
    }
}

using System;
using CalsaLio;

namespace CalsaLio.Statements
{
    /**
     * the REM statement class - a comment, written as REM text or ' text.
     * The comment text is also where the pragmas ('@@debug 3, '@@gc ...)
     * are found - child class of LineUnit
     */
    public class Comment : LineUnit
    {
        // the text after REM or ', up to the end of the line
        private String commentText;
        /// <summary>
        /// This is the raw text, leading blank included, which is why toString can choose between
        /// REM and '.
        /// </summary>
        public String CommentText
        {
            get { return this.commentText; }
        }

        /**
         * constructor which specifies the comment text
         * @param String commentText - everything after the REM keyword or the ' symbol
         */
        public Comment(String commentText)
        {
            this.setPrimaryOp(Op.REM_TOKEN);
            this.commentText = commentText;
        }

        /**
         * toString - the text is given back unchanged: after REM when it is
         * empty or starts with a blank (as it does after REM), else after '
         * (REMtext would be read as an identifier, not as REM)
         */
        public override string toString()
        {
            // Null and empty text both render as bare REM.
            if (commentText == null || commentText.Length == 0) return "REM";
            // With a leading blank, text " hi" gives "REM hi". Text "hi" falls through and gives
            // "'hi".
            if (Char.IsWhiteSpace(commentText[0])) return "REM" + commentText;
            return "'" + commentText;
        }
    }
}

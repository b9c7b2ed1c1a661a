/*
 * Holds a keyword's name, its token number and optional help text, with the name stored in upper
 * case.
 */
using System;

namespace CalsaLio
{
    //------------------------------------------------
    // KeywordRecord
    //
    // Structure for holding info on keywords
    //------------------------------------------------
    public class KeywordRecord
    {
        public string name;
        public int token;
        public string help;

        public KeywordRecord(string name, int token, string help)
        {
            // Upper-casing here lets lookups compare against one case; a null name throws
            // NullReferenceException from ToUpper.
            this.name = name.ToUpper();
            this.token = token;
            this.help = help;
        }

        /// <summary>
        /// The two-argument form leaves help null.
        /// </summary>
        public KeywordRecord(string name, int token) : this(name, token, null) { }
    } // end KeywordRecord
}

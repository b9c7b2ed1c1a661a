using System;
using System.Drawing;
using System.Windows.Forms;

namespace CalsaLio
{
    /// <summary>
    /// The Lite console's Appearance dialog: the text font and colour, the background colour and
    /// the history and buffer sizes. Call setup(...), then ShowDialog(); read the properties back
    /// unless it returns Cancel.
    /// </summary>
    public class ConsoleLiteOptions : ConsoleFullOptions
    {
        public ConsoleLiteOptions() : base(false)
        {
        }

        /// <summary>
        /// The normal font and colour fill the error and diagnostic slots too, and the macros are
        /// empty, so every getter still returns a value.
        /// </summary>
        public void setup(Font normalFont, Color normalColor, Color backgroundColor, int historySize, int bufferSize)
        {
            setup(normalFont, normalFont, normalFont, normalColor, normalColor, normalColor, backgroundColor, historySize, bufferSize, "", "", "", "");
        }
    }
}

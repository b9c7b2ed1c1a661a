/*
 * Keeps the 256-glyph 8x8 character set as a grid of bits derived from hex-digit patterns, for
 * consoles and graphics screens to draw with. The static constructor loads every default glyph
 * into the grid. hashCharTableAll and hashCharTableChar later replace glyphs while holding
 * hashLock, then release it and tell the registered consoles which codes changed. createScaledFont
 * and createScaledBitmap read the grid under the same lock and paint each set bit as an xscale by
 * yscale rectangle. setGlyph remembers the last pattern text per code, so applying the same text
 * again changes nothing and notifies no one.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

namespace CalsaLio
{
    /**
     * The 8x8 character set used by WRITE with a "sega-XxY" font on a
     * graphics screen and by the micro console.
     *
     * A character table is a string[256]: entry n is the glyph of character
     * code n, written as 16 hex digits = 8 bytes = 8 rows from top to bottom;
     * in each byte the most significant bit is the leftmost pixel.
     * PATTERN C#n, "hex" changes one glyph of the interpreter's table and
     * PATTERN C#n, "" restores it from defaultCharTable.
     *
     * charTableHash holds the glyphs of the table in use as bits:
     * charTableHash[code, row * 8 + column].  Consoles that draw with the
     * glyphs register with addCharListener and are told (charChanged) when a
     * glyph changes.
     */
    public static class CharManager
    {
        /// <summary>
        /// CHAR_COUNT bounds every loop over codes and sizes both charTableHash and hashedPatterns.
        /// setGlyph and createScaledBitmap index with code unchecked, so a code outside 0..255
        /// throws IndexOutOfRangeException.
        /// </summary>
        private const int CHAR_COUNT = 256;

        /**
         * the built-in glyphs (codes 32 to 126; the others are blank);
         * never changed - use restoredCharSet() for a table to edit
         */
        public static readonly string[] defaultCharTable = new string[]
        {
            /* 000 */ "0000000000000000",
            /* 001 */ "0000000000000000",
            /* 002 */ "0000000000000000",
            /* 003 */ "0000000000000000",
            /* 004 */ "0000000000000000",
            /* 005 */ "0000000000000000",
            /* 006 */ "0000000000000000",
            /* 007 */ "0000000000000000",
            /* 008 */ "0000000000000000",
            /* 009 */ "0000000000000000",
            /* 010 */ "0000000000000000",
            /* 011 */ "0000000000000000",
            /* 012 */ "0000000000000000",
            /* 013 */ "0000000000000000",
            /* 014 */ "0000000000000000",
            /* 015 */ "0000000000000000",
            /* 016 */ "0000000000000000",
            /* 017 */ "0000000000000000",
            /* 018 */ "0000000000000000",
            /* 019 */ "0000000000000000",
            /* 020 */ "0000000000000000",
            /* 021 */ "0000000000000000",
            /* 022 */ "0000000000000000",
            /* 023 */ "0000000000000000",
            /* 024 */ "0000000000000000",
            /* 025 */ "0000000000000000",
            /* 026 */ "0000000000000000",
            /* 027 */ "0000000000000000",
            /* 028 */ "0000000000000000",
            /* 029 */ "0000000000000000",
            /* 030 */ "0000000000000000",
            /* 031 */ "0000000000000000",
            /* 032 */ "0000000000000000",   // space
            /* 033 */ "1818181818001800",   // !
            /* 034 */ "6666660000000000",   // "
            /* 035 */ "6666ff66ff666600",   // #
            /* 036 */ "183e603c067c1800",   // $
            /* 037 */ "62660c1830664600",   // %
            /* 038 */ "386c3876dccc7600",   // &
            /* 039 */ "1818300000000000",   // '
            /* 040 */ "0c18303030180c00",   // (
            /* 041 */ "30180c0c0c183000",   // )
            /* 042 */ "00663cff3c660000",   // *
            /* 043 */ "0018187e18180000",   // +
            /* 044 */ "0000000000181830",   // ,
            /* 045 */ "0000007e00000000",   // -
            /* 046 */ "0000000000181800",   // .
            /* 047 */ "02060c1830604000",   // /
            /* 048 */ "3c666e7666663c00",   // 0
            /* 049 */ "1838181818187e00",   // 1
            /* 050 */ "3c66060c30607e00",   // 2
            /* 051 */ "3c66061c06663c00",   // 3
            /* 052 */ "0c1c3c6c7e0c0c00",   // 4
            /* 053 */ "7e607c0606663c00",   // 5
            /* 054 */ "3c66607c66663c00",   // 6
            /* 055 */ "7e060c1818181800",   // 7
            /* 056 */ "3c66663c66663c00",   // 8
            /* 057 */ "3c66663e06663c00",   // 9
            /* 058 */ "0000181800181800",   // :
            /* 059 */ "0000181800181830",   // ;
            /* 060 */ "060c1830180c0600",   // <
            /* 061 */ "00007e007e000000",   // =
            /* 062 */ "6030180c18306000",   // >
            /* 063 */ "3c66060c18001800",   // ?
            /* 064 */ "3c666e6e60623c00",   // @
            /* 065 */ "183c66667e666600",   // A
            /* 066 */ "7c66667c66667c00",   // B
            /* 067 */ "3c66606060663c00",   // C
            /* 068 */ "786c6666666c7800",   // D
            /* 069 */ "7e60607c60607e00",   // E
            /* 070 */ "7e60607c60606000",   // F
            /* 071 */ "3c66606e66663e00",   // G
            /* 072 */ "6666667e66666600",   // H
            /* 073 */ "3c18181818183c00",   // I
            /* 074 */ "1e0c0c0c0c6c3800",   // J
            /* 075 */ "666c7870786c6600",   // K
            /* 076 */ "6060606060607e00",   // L
            /* 077 */ "c6eefed6c6c6c600",   // M
            /* 078 */ "66767e7e6e666600",   // N
            /* 079 */ "3c66666666663c00",   // O
            /* 080 */ "7c66667c60606000",   // P
            /* 081 */ "3c666666663c0e00",   // Q
            /* 082 */ "7c66667c786c6600",   // R
            /* 083 */ "3c66603c06663c00",   // S
            /* 084 */ "7e18181818181800",   // T
            /* 085 */ "6666666666663c00",   // U
            /* 086 */ "66666666663c1800",   // V
            /* 087 */ "c6c6c6d6feeec600",   // W
            /* 088 */ "66663c183c666600",   // X
            /* 089 */ "6666663c18181800",   // Y
            /* 090 */ "7e060c1830607e00",   // Z
            /* 091 */ "3c30303030303c00",   // [
            /* 092 */ "406030180c060200",   // \
            /* 093 */ "3c0c0c0c0c0c3c00",   // ]
            /* 094 */ "183c660000000000",   // ^
            /* 095 */ "00000000000000ff",   // _
            /* 096 */ "30180c0000000000",   // `
            /* 097 */ "00003c063e663e00",   // a
            /* 098 */ "60607c6666667c00",   // b
            /* 099 */ "00003c6660663c00",   // c
            /* 100 */ "06063e6666663e00",   // d
            /* 101 */ "00003c667e603c00",   // e
            /* 102 */ "1c30307c30303000",   // f
            /* 103 */ "00003e66663e063c",   // g
            /* 104 */ "60607c6666666600",   // h
            /* 105 */ "1800381818183c00",   // i
            /* 106 */ "0c001c0c0c0c6c38",   // j
            /* 107 */ "6060666c786c6600",   // k
            /* 108 */ "3818181818183c00",   // l
            /* 109 */ "0000ccfefed6c600",   // m
            /* 110 */ "00007c6666666600",   // n
            /* 111 */ "00003c6666663c00",   // o
            /* 112 */ "00007c66667c6060",   // p
            /* 113 */ "00003e66663e0606",   // q
            /* 114 */ "00007c6660606000",   // r
            /* 115 */ "00003e603c067c00",   // s
            /* 116 */ "30307c3030301c00",   // t
            /* 117 */ "0000666666663e00",   // u
            /* 118 */ "00006666663c1800",   // v
            /* 119 */ "0000c6d6fefe6c00",   // w
            /* 120 */ "0000663c183c6600",   // x
            /* 121 */ "00006666663e063c",   // y
            /* 122 */ "00007e0c18307e00",   // z
            /* 123 */ "0e18187018180e00",   // {
            /* 124 */ "1818181818181800",   // |
            /* 125 */ "7018180e18187000",   // }
            /* 126 */ "000076dc00000000",   // ~
            /* 127 */ "0000000000000000",
            /* 128 */ "0000000000000000",
            /* 129 */ "0000000000000000",
            /* 130 */ "0000000000000000",
            /* 131 */ "0000000000000000",
            /* 132 */ "0000000000000000",
            /* 133 */ "0000000000000000",
            /* 134 */ "0000000000000000",
            /* 135 */ "0000000000000000",
            /* 136 */ "0000000000000000",
            /* 137 */ "0000000000000000",
            /* 138 */ "0000000000000000",
            /* 139 */ "0000000000000000",
            /* 140 */ "0000000000000000",
            /* 141 */ "0000000000000000",
            /* 142 */ "0000000000000000",
            /* 143 */ "0000000000000000",
            /* 144 */ "0000000000000000",
            /* 145 */ "0000000000000000",
            /* 146 */ "0000000000000000",
            /* 147 */ "0000000000000000",
            /* 148 */ "0000000000000000",
            /* 149 */ "0000000000000000",
            /* 150 */ "0000000000000000",
            /* 151 */ "0000000000000000",
            /* 152 */ "0000000000000000",
            /* 153 */ "0000000000000000",
            /* 154 */ "0000000000000000",
            /* 155 */ "0000000000000000",
            /* 156 */ "0000000000000000",
            /* 157 */ "0000000000000000",
            /* 158 */ "0000000000000000",
            /* 159 */ "0000000000000000",
            /* 160 */ "0000000000000000",
            /* 161 */ "0000000000000000",
            /* 162 */ "0000000000000000",
            /* 163 */ "0000000000000000",
            /* 164 */ "0000000000000000",
            /* 165 */ "0000000000000000",
            /* 166 */ "0000000000000000",
            /* 167 */ "0000000000000000",
            /* 168 */ "0000000000000000",
            /* 169 */ "0000000000000000",
            /* 170 */ "0000000000000000",
            /* 171 */ "0000000000000000",
            /* 172 */ "0000000000000000",
            /* 173 */ "0000000000000000",
            /* 174 */ "0000000000000000",
            /* 175 */ "0000000000000000",
            /* 176 */ "0000000000000000",
            /* 177 */ "0000000000000000",
            /* 178 */ "0000000000000000",
            /* 179 */ "0000000000000000",
            /* 180 */ "0000000000000000",
            /* 181 */ "0000000000000000",
            /* 182 */ "0000000000000000",
            /* 183 */ "0000000000000000",
            /* 184 */ "0000000000000000",
            /* 185 */ "0000000000000000",
            /* 186 */ "0000000000000000",
            /* 187 */ "0000000000000000",
            /* 188 */ "0000000000000000",
            /* 189 */ "0000000000000000",
            /* 190 */ "0000000000000000",
            /* 191 */ "0000000000000000",
            /* 192 */ "0000000000000000",
            /* 193 */ "0000000000000000",
            /* 194 */ "0000000000000000",
            /* 195 */ "0000000000000000",
            /* 196 */ "0000000000000000",
            /* 197 */ "0000000000000000",
            /* 198 */ "0000000000000000",
            /* 199 */ "0000000000000000",
            /* 200 */ "0000000000000000",
            /* 201 */ "0000000000000000",
            /* 202 */ "0000000000000000",
            /* 203 */ "0000000000000000",
            /* 204 */ "0000000000000000",
            /* 205 */ "0000000000000000",
            /* 206 */ "0000000000000000",
            /* 207 */ "0000000000000000",
            /* 208 */ "0000000000000000",
            /* 209 */ "0000000000000000",
            /* 210 */ "0000000000000000",
            /* 211 */ "0000000000000000",
            /* 212 */ "0000000000000000",
            /* 213 */ "0000000000000000",
            /* 214 */ "0000000000000000",
            /* 215 */ "0000000000000000",
            /* 216 */ "0000000000000000",
            /* 217 */ "0000000000000000",
            /* 218 */ "0000000000000000",
            /* 219 */ "0000000000000000",
            /* 220 */ "0000000000000000",
            /* 221 */ "0000000000000000",
            /* 222 */ "0000000000000000",
            /* 223 */ "0000000000000000",
            /* 224 */ "0000000000000000",
            /* 225 */ "0000000000000000",
            /* 226 */ "0000000000000000",
            /* 227 */ "0000000000000000",
            /* 228 */ "0000000000000000",
            /* 229 */ "0000000000000000",
            /* 230 */ "0000000000000000",
            /* 231 */ "0000000000000000",
            /* 232 */ "0000000000000000",
            /* 233 */ "0000000000000000",
            /* 234 */ "0000000000000000",
            /* 235 */ "0000000000000000",
            /* 236 */ "0000000000000000",
            /* 237 */ "0000000000000000",
            /* 238 */ "0000000000000000",
            /* 239 */ "0000000000000000",
            /* 240 */ "0000000000000000",
            /* 241 */ "0000000000000000",
            /* 242 */ "0000000000000000",
            /* 243 */ "0000000000000000",
            /* 244 */ "0000000000000000",
            /* 245 */ "0000000000000000",
            /* 246 */ "0000000000000000",
            /* 247 */ "0000000000000000",
            /* 248 */ "0000000000000000",
            /* 249 */ "0000000000000000",
            /* 250 */ "0000000000000000",
            /* 251 */ "0000000000000000",
            /* 252 */ "0000000000000000",
            /* 253 */ "0000000000000000",
            /* 254 */ "0000000000000000",
            /* 255 */ "0000000000000000"
        };

        /**
         * the glyphs in use as bits: [code, row * 8 + column]
         */
        public static bool[,] charTableHash = new bool[CHAR_COUNT, 64];

        // the patterns charTableHash was built from
        private static string[] hashedPatterns = new string[CHAR_COUNT];

        // the consoles to tell when a glyph changes
        private static List<TorlafenBasicIO> listeners = new List<TorlafenBasicIO>();

        /// <summary>
        /// hashLock guards charTableHash and hashedPatterns together, so a bitmap is never painted
        /// from a glyph whose 64 bits are only partly rewritten. The listener list is guarded
        /// separately by locking the list itself.
        /// </summary>
        private static object hashLock = new object();

        static CharManager()
        {
            // Static field initializers run before this body, so defaultCharTable and
            // hashedPatterns already exist here. Every hashedPatterns entry starts null, so each
            // setGlyph call here writes its bits. The CLR runs a static constructor once before
            // other access to the class, so no lock is taken and no listener can be registered
            // yet.
            for (int code = 0; code < CHAR_COUNT; code++)
                setGlyph(code, defaultCharTable[code]);
        }

        /**
         * @return string[] - a copy of the default table, for the interpreter to edit
         */
        public static string[] restoredCharSet()
        {
            // Clone copies only the array, but strings are immutable, so replacing or editing
            // entries of the returned array never alters defaultCharTable.
            return (string[])defaultCharTable.Clone();
        }

        /**
         * use a whole table; the listeners are told about each glyph that changed
         * @param table - 256 patterns of 16 hex digits
         */
        public static void hashCharTableAll(string[] table)
        {
            // Changed codes are collected under the lock and reported only after it is released,
            // so no listener code runs while hashLock is held.
            List<int> changed = new List<int>();
            lock (hashLock)
            {
                for (int code = 0; code < CHAR_COUNT; code++)
                {
                    // A null table, or one with fewer than 256 entries, gives null for the missing
                    // codes, and setGlyph blanks those glyphs. For example, a 100-entry table
                    // leaves codes 100..255 blank.
                    string pattern = (table != null && code < table.Length) ? table[code] : null;
                    // Only codes whose lowercased pattern text differs from the cached text are
                    // recorded, so "FF..." after "ff..." counts as no change.
                    if (setGlyph(code, pattern))
                        changed.Add(code);
                }
            }
            // Listeners get one charChanged call per changed code, in ascending code order.
            foreach (int code in changed)
                notifyListeners(code);
        }

        /**
         * change one glyph; the listeners are told if it changed
         * @param code - character code 0..255
         * @param pattern - 16 hex digits
         */
        public static void hashCharTableChar(int code, string pattern)
        {
            bool changed;
            lock (hashLock)
            {
                // A null or empty pattern blanks the glyph here. A code outside 0..255 throws
                // inside setGlyph before anything is cached or notified.
                changed = setGlyph(code, pattern);
            }
            // As in hashCharTableAll, the change is noted under the lock and announced after the
            // lock is released.
            if (changed)
                notifyListeners(code);
        }

        /**
         * @return Bitmap[] - the 256 glyphs in use, each (8 * xscale) x (8 * yscale),
         * foreground where a bit is set, background elsewhere
         */
        public static Bitmap[] createScaledFont(int xscale, int yscale, Color foreground, Color background)
        {
            Bitmap[] font = new Bitmap[CHAR_COUNT];
            // Each glyph is drawn under its own acquisition of hashLock, so a glyph changed by
            // another thread between two codes can leave the array mixing old and new glyphs.
            for (int code = 0; code < CHAR_COUNT; code++)
                font[code] = createScaledBitmap(code, xscale, yscale, foreground, background);
            // Each of the 256 returned Bitmaps belongs to the caller.
            return font;
        }

        /**
         * @return Bitmap - the glyph in use for code, (8 * xscale) x (8 * yscale),
         * foreground where a bit is set, background elsewhere
         */
        public static Bitmap createScaledBitmap(int code, int xscale, int yscale, Color foreground, Color background)
        {
            // With xscale 2 and yscale 3 the bitmap is 16x24 pixels, and bit (row 2, column 5)
            // becomes the 2x3 rectangle at (10, 6). A zero or negative scale gives a zero or
            // negative size, which the Bitmap constructor rejects with ArgumentException.
            Bitmap bitmap = new Bitmap(8 * xscale, 8 * yscale);
            // The Graphics and the brush are disposed when these using blocks end. The returned
            // Bitmap is not disposed, so the caller must dispose it.
            using (Graphics g = Graphics.FromImage(bitmap))
            using (SolidBrush brush = new SolidBrush(foreground))
            {
                // Filling the whole bitmap with the background first means only the set bits need
                // drawing.
                g.Clear(background);
                // Holding hashLock keeps setGlyph from rewriting this glyph's bits partway through
                // the 64 reads.
                lock (hashLock)
                {
                    // The index row * 8 + column matches the layout setGlyph writes; for example,
                    // row 2 column 5 is entry 21.
                    for (int row = 0; row < 8; row++)
                        for (int column = 0; column < 8; column++)
                            if (charTableHash[code, row * 8 + column])
                                g.FillRectangle(brush, column * xscale, row * yscale, xscale, yscale);
                }
            }
            return bitmap;
        }

        /**
         * tell this console (charChanged) whenever a glyph changes
         */
        public static void addCharListener(TorlafenBasicIO listener)
        {
            // The list is locked because registration and notification may run on different
            // threads. Nothing here checks for duplicates, so a console added twice gets two calls
            // per change. Nothing in this class removes a listener.
            lock (listeners)
            {
                listeners.Add(listener);
            }
        }

        // tell every listener
        private static void notifyListeners(int code)
        {
            TorlafenBasicIO[] current;
            lock (listeners)
            {
                // Listeners are copied to an array so they are called outside the list's lock. A
                // console registered during notification also cannot alter the collection being
                // enumerated, which would otherwise throw InvalidOperationException.
                current = listeners.ToArray();
            }
            // charChanged runs on the thread that changed the glyph. An exception from one
            // listener skips the rest and reaches the caller after the glyph has already changed.
            foreach (TorlafenBasicIO listener in current)
                listener.charChanged(code);
        }

        // set the bits of one glyph; a pattern that is not 16 hex digits gives
        // blank rows where it is not valid; returns whether the glyph changed
        private static bool setGlyph(int code, string pattern)
        {
            // Null is treated as "", so a null pattern and an empty pattern share one cached value
            // and both give a blank glyph.
            if (pattern == null)
                pattern = "";
            // Lowercasing lets hexDigit accept only 'a'..'f' while still reading upper-case input.
            // It also makes patterns that differ only in case compare equal in the cache.
            pattern = pattern.ToLower();
            // hashedPatterns entries start null, so the first call for each code never matches.
            // Later calls with the same text return false without touching the bits.
            if (pattern.Equals(hashedPatterns[code]))
                return false;

            // The cache is updated before the bits; all callers except the static constructor hold
            // hashLock for both steps.
            hashedPatterns[code] = pattern;
            for (int row = 0; row < 8; row++)
            {
                int bits = 0;
                // Row r reads characters 2r and 2r+1. A short pattern leaves the later rows blank,
                // so "18" sets only row 0. Characters after the sixteenth are ignored.
                if (pattern.Length >= 2 * row + 2)
                {
                    int hi = hexDigit(pattern[2 * row]);
                    int lo = hexDigit(pattern[2 * row + 1]);
                    // If either character of the pair is not a hex digit, only that row stays 0;
                    // for example, "zz" in the first pair blanks row 0 while the other rows still
                    // decode.
                    if (hi >= 0 && lo >= 0)
                        bits = (hi << 4) | lo;
                }
                // 0x80 >> column puts the most significant bit at column 0, so a row byte of 0x81
                // sets only columns 0 and 7. All 64 bits are rewritten, so no pixel of the
                // previous glyph survives.
                for (int column = 0; column < 8; column++)
                    charTableHash[code, row * 8 + column] = (bits & (0x80 >> column)) != 0;
            }
            // The result reports a change of pattern text, not of pixels, so "" after
            // "0000000000000000" returns true although both glyphs are blank.
            return true;
        }

        /// <summary>
        /// Returns 0..15 for '0'..'9' and 'a'..'f' (for example, 'c' gives 12) and -1 for any other
        /// character, upper-case letters included. setGlyph relies on its earlier lowercasing for
        /// upper-case input.
        /// </summary>
        private static int hexDigit(char c)
        {
            if (c >= '0' && c <= '9') return c - '0';
            if (c >= 'a' && c <= 'f') return c - 'a' + 10;
            return -1;
        }
    }
}

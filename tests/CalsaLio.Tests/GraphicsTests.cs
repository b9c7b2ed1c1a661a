/*
 * Runs graphics programs through Basic.Run and checks what they draw and how they react. It reads
 * pixels back with PTEST and compares the printed ARGB hex, or captures the window from the X
 * screen for sprites. Tests that need a user start a driver Task before the program. The Task
 * builds an X, which waits for the window named "Screen 1", then sends synthetic keys and clicks
 * and finally Escape; the test waits on it once Basic.Run returns. X wraps libX11 through P/Invoke
 * to find that window, its innermost child panel and that panel's screen position.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace CalsaLio.Tests
{
    /**
     * Graphics windows (SCREEN) and the drawing, text, bitmap, sprite, input and SOUND statements,
     * run as a user does under Xvfb; pixels are read back with PTEST, or from the X screen for sprites.
     */
    public class GraphicsTests
    {
        [Fact]
        public void OpensClearsListsAndClosesAScreen()
        {
            string output = Basic.Run(
                "10 SCREEN 1, 30, 30 : SCREEN 1, 60, 40\n20 LINE 1, 0, 0, 59, 39, 2, 0, &HFF0000\n30 PRINT HEX$(PTEST(1, 30, 20))\n" +
                "40 CLS 1\n50 PRINT HEX$(PTEST(1, 30, 20))\n60 A = SHELL$(\"refresh 30\")\n70 PRINT SHELL$(\"refresh\"), SHELL$(\"diag screens\")\n" +
                "80 SCREEN 1, 0, 0\n90 FOR J = 1 TO 20000 : NEXT J\n100 PRINT SHELL$(\"diag screens\")\n");
            Assert.Contains("ffff0000\nffffffff\n[ \"30\n", output);
            // The 60x40 report appears exactly once: before SCREEN 1, 0, 0 and not after it.
            Assert.Single(System.Text.RegularExpressions.Regex.Matches(output, "Screen: 1 :: Dimensions 60x40"));
        }

        [Fact]
        public void DrawsLinesBoxesCirclesPaintAndPlots()
        {
            // Each DATA pair samples one shape. The red style-4 line is set at both ends and white
            // at (0,0), so it is a line, not a box. The blue style-0 diagonal is set at (25,5).
            // The green style-1 box is set on its edge at (40,5) and white inside at (45,5). Over
            // the blue style-2 fill, the style-3 box with colour 0 leaves (65,5) white while
            // (61,5) stays blue. The white line with sixth argument 1 reads ffffff00 at (61,1),
            // the XOR of 0000ff and ffffff.
            string output = Basic.Run(
                "10 SCREEN 1, 100, 60\n20 LINE 1, 0, 10, 10, 0, 4, 0, &HFF0000\n30 LINE 1, 20, 0, 30, 10, 0, 0, &HFF\n" +
                "40 LINE 1, 40, 0, 50, 10, 1, 0, &HFF00\n50 LINE 1, 70, 10, 60, 0, 2, 0, &HFF\n60 LINE 1, 62, 2, 68, 8, 3, 0, 0\n" +
                "70 LINE 1, 60, 1, 70, 1, 0, 1, &HFFFFFF\n80 CIRCLE 1, 10, 30, 8, 0.0, 6.2832, 1.0, 1, &HFF0000, 0\n" +
                "90 CIRCLE 1, 30, 30, 8, 0.0, 6.2832, 1.0, 0, &HFF, 0\n100 CIRCLE 1, 50, 30, 8, 0.0, 6.2832, 0.5, 1, &HFF00, 0\n" +
                "110 CIRCLE 1, 70, 30, 8, 0.0, 3.1416, 1.0, 1, &HFF, 0\n120 LINE 1, 80, 20, 95, 40, 1, 0, 0\n" +
                "130 PAINT 1, 85, 30, &HFFFF00\n140 PLOT 1, 99, 59, &H123456\n" +
                "150 DATA 0,10, 10,0, 0,0, 25,5, 40,5, 45,5, 65,5, 61,5, 61,1, 10,30, 38,30, 30,30, 50,33, 50,36, 57,30, 70,27, 70,33, 85,30, 97,30, 99,59\n" +
                "160 FOR I = 1 TO 20 : READ X, Y : PRINT HEX$(PTEST(1, X, Y)), \" \"; : NEXT I\n170 SCREEN 1, 0, 0\n");
            // The filled red circle is set at its centre; the unfilled blue one is set on its rim
            // at (38,30) but white at its centre. Aspect 0.5 keeps (50,33) inside and (50,36) out,
            // while (57,30) is still inside. The arc from 0 to 3.1416 fills (70,27) above its
            // centre, not (70,33) below. PAINT fills yellow up to the black box edge, so (97,30)
            // stays white, and PLOT reaches the corner pixel.
            Assert.Contains("ffff0000 ffff0000 ffffffff ff0000ff ff00ff00 ffffffff ffffffff ff0000ff ffffff00 ffff0000 " +
                "ff0000ff ffffffff ff00ff00 ffffffff ff00ff00 ff0000ff ffffffff ffffff00 ffffffff ff123456 ", output);
        }

        [Fact]
        public void WritesSystemAndSegaFontsChangedCharactersAndRotatedText()
        {
            // In the stock sega A, (3,0) is set and (0,0) clear. After PATTERN C#65 sets its top
            // row to ff, the 2x2 write at x=10 lights (10,0) and, doubled, (25,1), with (10,2)
            // blank. The rotated A at (40,20) puts that row at (40,15), above, with nothing at
            // (40,25). The A written at x=60 after the change lights (67,0) but not (61,1), while
            // the A drawn earlier at x=0 keeps its old shape.
            string output = Basic.Run(
                "10 SCREEN 1, 120, 60\n20 WRITE 1, 0, 0, \"A\", &HFF0000, \"sega-1x1\"\n30 PATTERN C#65, \"ff00000000000000\"\n" +
                "40 WRITE 1, 10, 0, \"A\", &HFF, \"sega-2x2\"\n50 WRITE 1, 40, 20, \"A\", &HFF00, \"sega-1x1\", 0, 1.5708\n" +
                "60 WRITE 1, 60, 0, \"A\", &HFF0000, \"sega-1x1\"\n70 WRITE 1, 0, 30, \"Hello\", 0, \"Arial-REGULAR-12\"\n" +
                "80 DATA 3,0, 0,0, 10,0, 25,1, 10,2, 40,15, 40,25, 67,0, 61,1\n" +
                "90 FOR I = 1 TO 9 : READ X, Y : PRINT HEX$(PTEST(1, X, Y)), \" \"; : NEXT I\n" +
                "100 N = 0 : FOR X = 0 TO 59 : FOR Y = 30 TO 49 : IF PTEST(1, X, Y) = -16777216 THEN N = N + 1\n110 NEXT Y : NEXT X\n" +
                "120 PRINT : IF N > 20 THEN PRINT \"text\"\n130 PRINT SHELL$(\"diag chars\")\n140 SCREEN 1, 0, 0\n");
            // -16777216 is ff000000 read as a signed 32-bit value, opaque black. More than 20 such
            // pixels under the Arial text prints "text".
            Assert.Contains("ffff0000 ffffffff ff0000ff ff0000ff ffffffff ff00ff00 ffffffff ffff0000 ffffffff \ntext\n", output);
            Assert.Contains("/* 065 */ \"ff00000000000000\",\n/* 066 */ \"7c66667c66667c00\",", output);
        }

        [Fact]
        public void LoadsBitmapsAndSpritesDrawsAndMovesThem()
        {
            string home = Basic.Home();
            // pic.bmp is 32x32 blue with a red square from 8 to 23. The same bitmap, cleared
            // magenta with a lime square from 4 to 11, is cut to its top-left 16x16 for spr.bmp.
            using (Bitmap b = new Bitmap(32, 32))
            using (Graphics g = Graphics.FromImage(b))
            {
                g.Clear(Color.Blue);
                g.FillRectangle(Brushes.Red, 8, 8, 16, 16);
                b.Save(Path.Combine(home, "pic.bmp"), ImageFormat.Bmp);
                g.Clear(Color.Magenta);
                g.FillRectangle(Brushes.Lime, 4, 4, 8, 8);
                b.Clone(new Rectangle(0, 0, 16, 16), b.PixelFormat).Save(Path.Combine(home, "spr.bmp"), ImageFormat.Bmp);
            }
            Bitmap shot = new Bitmap(100, 60);
            Task driver = Task.Run(() =>
            {
                X x = new X();
                Thread.Sleep(1500);
                // The capture starts at the panel's screen origin, so pixels in shot share the
                // window's coordinates.
                using (Graphics g = Graphics.FromImage(shot)) g.CopyFromScreen(x.Origin(), Point.Empty, shot.Size);
                x.Key("Escape", false);
            });
            // BITMAP copies the 24x24 region at (4,4) of bitmap 1 to (0,0). So (1,1) comes from
            // source (5,5), blue; (12,12) comes from (16,16), red; and (30,30) lies past 24 and
            // stays white. Sprite 2 goes on layer 3, then on layer 4; layer 4 is moved to (70,30),
            // and -1 removes layer 3.
            string output = Basic.Run(
                "10 SCREEN 1, 100, 60\n20 PATTERN B#1, \"" + home + "/pic.bmp\"\n30 PATTERN S#2, \"" + home + "/spr.bmp\", &HFFFF00FF\n" +
                "40 BITMAP 1, 1, 4, 4, 24, 24, 0, 0\n50 PRINT HEX$(PTEST(1, 1, 1)), \" \", HEX$(PTEST(1, 12, 12)), \" \", HEX$(PTEST(1, 30, 30))\n" +
                "60 SPRITE 1, 2, 40, 10, 3\n70 SPRITE 1, 2, 60, 10, 4\n80 SPRITE 1, 2, 70, 30, 4\n90 SPRITE 1, -1, 0, 0, 3\n" +
                "100 PRINT SHELL$(\"diag sprites\"), SHELL$(\"diag bitmaps\")\n" +
                "105 FOR I = 1 TO 100 : BITMAP 1, 1, 0, 0, 1000, 1000, 100, 60 : NEXT I : H = OPEN(\"/proc/self/status\", 1)\n" +
                "106 L$ = GET(H) : IF CONTAINS(L$, \"VmHWM\") < 0 THEN GOTO 106\n107 PRINT L$ : CLOSE H\n110 ERROR 200\n120 BITMAP 1, 7, 0, 0, 1, 1, 0, 0\n" +
                "130 ERROR 210\n140 SPRITE 1, 9, 0, 0, 1\n150 K$ = INKEY$(1)\n160 END\n" +
                "200 PRINT \"bitmap error \", ERROR() : GOTO 130\n210 PRINT \"sprite error \", ERROR() : GOTO 150\n", "", home);
            // Waits for the driver so the capture is complete before its pixels are checked.
            driver.Wait();
            Assert.Contains("ff0000ff ffff0000 ffffffff\n", output);
            Assert.Contains("Id: [ 002 ], Size 16x16, Source: \"" + home + "/spr.bmp\", Type: Transparent Sprite (Color: 0xffff00ff)", output);
            Assert.Contains("Id: [ 001 ], Size 32x32, Source: \"" + home + "/pic.bmp\", Type: Opaque Bitmap", output);
            // ERROR 200 and ERROR 210 route the failing calls on the never-loaded bitmap 7 and
            // sprite 9 to handlers that print ERROR() and jump on.
            Assert.Contains("bitmap error 181\nsprite error 60\n", output);
            Assert.True(int.Parse(System.Text.RegularExpressions.Regex.Match(output, @"VmHWM:\s+(\d+)").Groups[1].Value) < 300000);   // kB: each BITMAP frees its copy
            // Each sample adds 8 to a sprite corner to land in its lime square: (70,30) gives
            // (78,38), (60,10) gives (68,18) and (40,10) gives (48,18). (70,30) itself is the
            // magenta corner, which the key colour makes transparent.
            Assert.Equal(Color.Lime.ToArgb(), shot.GetPixel(78, 38).ToArgb());   // layer 4, moved
            Assert.Equal(Color.White.ToArgb(), shot.GetPixel(70, 30).ToArgb());  // its transparent corner
            Assert.Equal(Color.White.ToArgb(), shot.GetPixel(68, 18).ToArgb());  // where layer 4 was
            Assert.Equal(Color.White.ToArgb(), shot.GetPixel(48, 18).ToArgb());  // layer 3, removed
        }

        [Fact]
        public void ReadsKeysAndMouseOnAWindowAndEscapeStops()
        {
            Task driver = Task.Run(() =>
            {
                X x = new X();
                Thread.Sleep(1000);
                x.Key("a", true);
                x.Button(3, 30, 20, true);
                x.Key("b", false);
                x.Button(1, 40, 30, false);
                Thread.Sleep(1000);
                x.Button(1, 50, 40, true);
                Thread.Sleep(1000);
                x.Key("Escape", false);
            });
            string output = Basic.Run(
                "10 SCREEN 1, 100, 60\n20 K$ = INKEY$(1)\n30 M = INMOUSE(1)\n40 IF KEYPRESSED(1, \"VK_B\", 0) = 0 THEN GOTO 40\n" +
                "50 P = MOUSEPRESSED(1, 1, 0)\n60 IF P(0) < 0 THEN GOTO 50\n70 N = INMOUSE(1) : Q = MOUSEPRESSED(1, 1, 0) : PRINT K$, \" \", M, \" \", P, \" \", N\n80 K$ = INKEY$(1)\n90 PRINT \"reached\"\n");
            driver.Wait();
            Assert.Contains("VK_A [ 30, 20, 3 ] [ 40, 30 ] [ 50, 40, 1 ]\n ** User stopped execution **", output);
            Assert.DoesNotContain("reached", output);
        }

        [Fact]
        public void PlaysTonesOnAScreenAndSoundFiles()
        {
            string home = Basic.Home();
            File.WriteAllText(Path.Combine(home, ".asoundrc"), "pcm.!default { type null }\n");   // Mono's SoundPlayer needs an ALSA device
            // Writes a mono 16-bit PCM WAV at 11025 Hz. The RIFF size 36 + 2000 covers the 16-byte
            // fmt chunk and the 2000-byte data chunk; the byte rate 22050 is 11025 samples times 2
            // bytes, with block align 2.
            using (BinaryWriter w = new BinaryWriter(File.Create(Path.Combine(home, "beep.wav"))))
            {
                w.Write("RIFF".ToCharArray()); w.Write(36 + 2000); w.Write("WAVEfmt ".ToCharArray()); w.Write(16); w.Write((short)1); w.Write((short)1);
                w.Write(11025); w.Write(22050); w.Write((short)2); w.Write((short)16); w.Write("data".ToCharArray()); w.Write(2000);
                // 1000 two-byte samples fill the 2000 data bytes.
                for (int i = 0; i < 1000; i++) w.Write((short)(8000 * Math.Sin(i * 0.25)));
            }
            // TIME$ is sampled around the synchronous 1 s tone (A$ to B$). It is sampled again
            // around a short tone and a PTEST issued while the 4 s tone started with sync 0 is
            // still playing (C$ to the final TIME$).
            string output = Basic.Run(
                "10 SCREEN 1, 20, 20\n20 A$ = TIME$ : SOUND 1, 440, 1000, 1 : B$ = TIME$ : SOUND 1, 660, 4000, 0 : FOR J = 1 TO 5000 : NEXT J\n" +
                "30 C$ = TIME$ : SOUND 1, 880, 100, 0 : P = PTEST(1, 0, 0) : PRINT A$, \" \", B$, \" \", C$, \" \", TIME$\n" +
                "50 SOUND \"" + home + "/beep.wav\", 1\n60 SOUND \"" + home + "/beep.wav\", 0\n70 PRINT \"played\"\n80 SCREEN 1, 0, 0\n", "", home);
            Assert.Contains("played", output);
            // The four TIME$ values are the first four space-separated numbers in the output.
            long[] t = Array.ConvertAll(System.Text.RegularExpressions.Regex.Match(output, @"\d+ \d+ \d+ \d+").Value.Split(' '), long.Parse);
            Assert.True(t[1] - t[0] >= 9000000);   // ticks: the 1 s tone with sync 1 is played to its end
            Assert.True(t[3] - t[2] < 20000000);   // neither a SOUND with sync 0 nor the window (PTEST) waits while the 4 s tone plays
            Assert.DoesNotContain("Error", output);
        }

        /**
         * The graphics window "Screen 1" on the X display: key and mouse events sent to it, and where it is.
         */
        class X
        {
            /// <summary>
            /// Xlib entry points to walk the window tree, send events and translate coordinates.
            /// </summary>
            [DllImport("libX11.so.6")] static extern IntPtr XOpenDisplay(IntPtr name);
            [DllImport("libX11.so.6")] static extern IntPtr XDefaultRootWindow(IntPtr d);
            [DllImport("libX11.so.6")] static extern int XQueryTree(IntPtr d, IntPtr w, out IntPtr root, out IntPtr parent, out IntPtr children, out int n);
            [DllImport("libX11.so.6")] static extern int XFetchName(IntPtr d, IntPtr w, out IntPtr name);
            [DllImport("libX11.so.6")] static extern int XSetInputFocus(IntPtr d, IntPtr w, int revert, IntPtr time);
            [DllImport("libX11.so.6")] static extern byte XKeysymToKeycode(IntPtr d, IntPtr keysym);
            [DllImport("libX11.so.6")] static extern IntPtr XStringToKeysym(string s);
            /// <summary>
            /// ev is handed over as the raw XEvent union: 24 longs, 192 bytes.
            /// </summary>
            [DllImport("libX11.so.6")] static extern int XSendEvent(IntPtr d, IntPtr w, bool propagate, IntPtr mask, long[] ev);
            [DllImport("libX11.so.6")] static extern bool XTranslateCoordinates(IntPtr d, IntPtr from, IntPtr to, int x, int y, out int tx, out int ty, out IntPtr child);
            [DllImport("libX11.so.6")] static extern int XFlush(IntPtr d);
            [DllImport("libX11.so.6")] static extern IntPtr XSetErrorHandler(ErrorHandler h);
            delegate int ErrorHandler(IntPtr d, IntPtr e);
            /// <summary>
            /// A static field keeps the delegate handed to Xlib reachable by the garbage collector
            /// while the handler is installed.
            /// </summary>
            static ErrorHandler ignore = (d, e) => 0;   // a window may vanish while it is looked at

            /// <summary>
            /// d is the display connection and root its root window. form is the top-level window
            /// named Screen 1; panel is the window reached by following first children down from
            /// it. Keys go to form; clicks and the capture origin use panel.
            /// </summary>
            IntPtr d, root, form, panel;

            public X()
            {
                XSetErrorHandler(ignore);
                d = XOpenDisplay(IntPtr.Zero);
                root = XDefaultRootWindow(d);
                // Polls the tree up to 300 times, 100 ms apart (about 30 s), until the window
                // appears. form stays IntPtr.Zero if it never does.
                for (int i = 0; i < 300 && (form = Find(root)) == IntPtr.Zero; i++) Thread.Sleep(100);
                // Descends along the first child at each level until a window has none.
                for (panel = form; Child(panel) != IntPtr.Zero; panel = Child(panel)) ;
                XSetInputFocus(d, form, 1, IntPtr.Zero);
            }

            /// <summary>
            /// Depth-first search from w for the first window whose name is exactly "Screen 1".
            /// Windows with no name make XFetchName return zero and are skipped.
            /// </summary>
            IntPtr Find(IntPtr w)
            {
                IntPtr name;
                if (XFetchName(d, w, out name) != 0 && Marshal.PtrToStringAnsi(name) == "Screen 1") return w;
                IntPtr r, p, c; int n;
                XQueryTree(d, w, out r, out p, out c, out n);
                // Children come back as a native array of window ids, read one pointer-size slot
                // at a time.
                for (int i = 0; i < n; i++) { IntPtr f = Find(Marshal.ReadIntPtr(c, i * IntPtr.Size)); if (f != IntPtr.Zero) return f; }
                return IntPtr.Zero;
            }

            IntPtr Child(IntPtr w)
            {
                IntPtr r, p, c; int n;
                XQueryTree(d, w, out r, out p, out c, out n);
                // Only the first listed child is returned, or IntPtr.Zero when there are none.
                return n == 0 ? IntPtr.Zero : Marshal.ReadIntPtr(c, 0);
            }

            // an XKeyEvent / XButtonEvent: type, window, x, y, keycode or button
            void Send(int type, IntPtr w, int detail, int x, int y)
            {
                // Longs sit at 64-bit XKeyEvent/XButtonEvent offsets. 0 is the type, 3 the
                // display, 4 the window and 5 the root. 8 holds x in the low half and y in the
                // high half. 10 holds the keycode or button in its high half (byte 84), and 11
                // sets same_screen to 1. Serial, time, state and the root coordinates stay zero.
                long[] ev = new long[24];
                ev[0] = type; ev[3] = (long)d; ev[4] = (long)w; ev[5] = (long)root;
                ev[8] = (long)y << 32 | (uint)x; ev[10] = (long)detail << 32; ev[11] = 1;
                // XFlush pushes each event to the server at once, and the sleep spaces events 300
                // ms apart.
                XSendEvent(d, w, true, (IntPtr)0xFFFF, ev);
                XFlush(d);
                Thread.Sleep(300);
            }

            public void Key(string keysym, bool release)
            {
                // The keysym name becomes this display's keycode. Types 2 and 3 are KeyPress and
                // KeyRelease.
                int code = XKeysymToKeycode(d, XStringToKeysym(keysym));
                Send(2, form, code, 0, 0);
                if (release) Send(3, form, code, 0, 0);
            }

            public void Button(int button, int x, int y, bool release)
            {
                // Types 4 and 5 are ButtonPress and ButtonRelease, sent to the panel with
                // coordinates relative to it.
                Send(4, panel, button, x, y);
                if (release) Send(5, panel, button, x, y);
            }

            public Point Origin()
            {
                int x, y; IntPtr c;
                // Maps the panel's (0,0) into root coordinates: the screen point where its content
                // starts.
                XTranslateCoordinates(d, panel, root, 0, 0, out x, out y, out c);
                return new Point(x, y);
            }
        }
    }
}

/*
 * Show makes each in-process form and runs it on its own STA thread, and the test thread then
 * reaches it only through On and Invoke, reading private fields with Get and calling private key
 * handlers by reflection. Settings gives each test a fresh file holding the shared defaults
 * followed by the test's own lines. Forms started by Show are ended in finally by End.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using RenroNor;
using Xunit;

namespace CalsaLio.Tests
{
    /**
     * The three Windows Forms consoles, their windows and dialogs and the settings they keep, under Xvfb.
     * In-process tests start from Main's defaults, as CalsaLio.exe writes them at `quit, and read lines
     * from a console on a thread of their own, as the interpreter does.
     */
    public class ConsoleTests
    {
        /// <summary>
        /// Worked out once, on first use, and shared by all tests: the real program runs with no
        /// program file, is typed only `quit, and the settings file it saves becomes the text.
        /// </summary>
        static readonly Lazy<string> defaults = new Lazy<string>(() =>
        {
            string home = Basic.Home();
            Basic.Run(null, "`quit\n", home);
            return File.ReadAllText(Path.Combine(home, ".config", "calsalio.cfg"));
        });

        /// <summary>
        /// When the file is read, a later line replaces an earlier one of the same name, so long
        /// full.size.history = "1" below gives 1 over the default 10; writeAttributes saves to this
        /// temporary file.
        /// </summary>
        static AttributeManager Settings(string extra = "")
        {
            string file = Path.GetTempFileName();
            File.WriteAllText(file, defaults.Value + extra);
            return new AttributeManager(file);
        }

        // make() runs on a new STA thread with a message loop, as in Main; the form comes back once it can be invoked
        static T Show<T>(Func<T> make) where T : Form
        {
            T form = null;
            // The form is made inside the thread, so its handle belongs to that thread; as a
            // background thread it cannot keep the test process alive.
            Thread gui = new Thread(() => { form = make(); Application.Run(form); });
            gui.SetApartmentState(ApartmentState.STA);
            gui.IsBackground = true;
            gui.Start();
            Wait(() => form != null && form.Visible && form.InvokeRequired);
            return form;
        }

        /// <summary>
        /// ExitThread runs on the form's thread and ends its message loop, so Application.Run in
        /// Show returns.
        /// </summary>
        static void End(Form form) { form.Invoke(new MethodInvoker(Application.ExitThread)); }

        static object Get(object o, string field) { return o.GetType().GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o); }

        static T On<T>(Control c, Func<T> f) { return (T)c.Invoke(f); }

        static void Wait(Func<bool> done)
        {
            // Checks every 20 ms and throws TimeoutException after the 501st failed check, about
            // ten seconds.
            for (int i = 0; !done(); i++)
            {
                if (i > 500) throw new TimeoutException();
                Thread.Sleep(20);
            }
        }

        // reads a line on another thread, as the interpreter does, while the text and keys are typed after the prompt
        static string Read(Form c, string text, params Keys[] keys)
        {
            string line = null;
            Thread reader = new Thread(() => line = ((TorlafenBasicIO)c).readLine());
            reader.IsBackground = true;
            reader.Start();
            // Typing starts only once the console has set waitingForInput, so a pending readLine
            // handles the keys.
            Wait(() => (bool)Get(c, "waitingForInput"));
            TextBoxBase area = (TextBoxBase)Get(c, "consoleArea");
            // The text is appended and the private KeyDown handler is called with each key
            // directly, all in one Invoke on the form's thread.
            MethodInfo keyDown = c.GetType().GetMethod("consoleArea_KeyDown", BindingFlags.NonPublic | BindingFlags.Instance);
            c.Invoke(new MethodInvoker(() =>
            {
                area.AppendText(text);
                foreach (Keys k in keys) keyDown.Invoke(c, new object[] { area, new KeyEventArgs(k) });
            }));
            // A key that fails to end the read shows as a failed assertion after ten seconds
            // rather than a hang.
            Assert.True(reader.Join(10000));
            return line;
        }

        [Fact]
        public void EachConsoleRunsAProgramAndSavesTheSettingsAtQuit()
        {
            // Each run is gui option, extra settings and expected console; the third passes an
            // empty --gui value, so default.gui in the settings picks micro.
            foreach (string[] run in new[] { new[] { "full", "", "full" }, new[] { "lite", "", "lite" }, new[] { "", "string default.gui = \"micro\"\n", "micro" } })
            {
                string home = Basic.Home(run[1]);
                // Setting test.ran through the options shell command makes it a string setting,
                // since the name is new.
                string output = Basic.Run("5 FOR I = 1 TO 400 : PRINT \"LINE \", I : NEXT I\n10 A$ = SHELL$(\"options set test.ran yes\")\n20 A$ = SHELL$(\"quit\")\n", "", home, run[0]);
                string settings = File.ReadAllText(Path.Combine(home, ".config", "calsalio.cfg"));
                Assert.Contains("string test.ran = \"yes\"", settings);
                Assert.Contains("string " + run[2] + ".size = \"width=", settings);
                Assert.Equal(1, settings.Split('\n').Count(l => l.Contains(".size = \"width=")));
                Assert.Contains("long full.size.history = \"10\"", settings);
                // "rror" catches both Error and error in the output.
                Assert.DoesNotContain("rror", output);
            }
        }

        [Fact]
        public void FullConsoleReadsTypedLinesWithHistoryMacrosAndInterruptsAndPrintsInItsColours()
        {
            // In the file, the f5 macro ends in a backslash and n, and the history length is cut
            // to 1.
            ConsoleFull c = Show(() => new ConsoleFull(Settings("string full.macro.f5 = \"PRINT \"MAC\"\\n\"\nlong full.size.history = \"1\"\n")));
            try
            {
                c.printText("Ready > ");
                Assert.Equal("PRINT 6*7", Read(c, "PRINT 6*7", Keys.Return));
                c.printText("42\r\n");
                Assert.Equal("PRINT 6*7", Read(c, "", Keys.Up, Keys.Return));
                // F5 alone ends the read, giving the macro text without its trailing \n.
                Assert.Equal("PRINT \"MAC\"", Read(c, "", Keys.F5));
                Read(c, "", Keys.Escape);
                Assert.True(c.isEscapePressed());
                Read(c, "", Keys.Pause);
                Assert.True(c.isBreakPressed());
                c.printError("an error\r\n");
                c.printDebug("a diagnostic\r\n");
                RichTextBox area = (RichTextBox)Get(c, "consoleArea");
                // Selects the first place the text appears and reads its colour on the form's
                // thread, as ARGB so that named and plain colours compare equal.
                Func<string, int> colour = s => On(c, () => { area.Select(area.Find(s), s.Length); return area.SelectionColor.ToArgb(); });
                Assert.Equal(Color.Black.ToArgb(), colour("42"));
                Assert.Equal(Color.Red.ToArgb(), colour("an error"));
                Assert.Equal(Color.Blue.ToArgb(), colour("a diagnostic"));
            }
            finally
            {
                End(c);
            }
        }

        [Fact]
        public void LiteConsoleReadsATypedLineOnceWhenReturnIsPressedTwice()
        {
            ConsoleLite c = Show(() => new ConsoleLite(Settings()));
            try
            {
                // Both Returns are sent in one Invoke, yet the reader must get exactly the typed
                // line.
                Assert.Equal("PRINT 1", Read(c, "PRINT 1", Keys.Return, Keys.Return));
            }
            finally
            {
                End(c);
            }
        }

        [Fact]
        public void MicroConsoleKeepsACharacterGridWithCursorScrollAndChangedPatternsAndCannotEdit()
        {
            ConsoleMicro m = Show(() => new ConsoleMicro(Settings()));
            Control.CheckForIllegalCrossThreadCalls = true; // as under a debugger: this thread, like the interpreter's, must not touch the window
            try
            {
                m.clearScreen();
                m.printText("AB\r\nCD");
                m.setCursor(5, 3);
                m.printText("X");
                m.scroll(1);
                char[,] screen = (char[,])Get(m, "screen");
                // AB and CD fill rows 0 and 1, X goes to column 5 of row 3, and scroll(1) moves
                // every row up one, leaving CD on row 0 and X on row 2.
                Assert.Equal("CDX", "" + screen[0, 0] + screen[1, 0] + screen[5, 2]);
                Assert.Equal(new[] { 60, 30 }, new[] { m.columns(), m.rows() });
                // a line is read once though Return is pressed twice, and the cursor leaves no mark at (6, 3) where it blinked
                Point at = On(m, () => ((Control)Get(m, "consolePanel")).PointToScreen(new Point(6 * 16 + 8, 3 * 16 + 8)));
                // Samples the screen pixel at the centre of cell (6, 3), 6*16+8 by 3*16+8, and
                // counts it dark when its green is below 128.
                Func<bool> dark = () => { using (Bitmap b = new Bitmap(1, 1)) using (Graphics g = Graphics.FromImage(b)) { g.CopyFromScreen(at, Point.Empty, new Size(1, 1)); return b.GetPixel(0, 0).G < 128; } };
                string line = null;
                // An InvalidOperationException from readLine is caught, leaving line null so that
                // the Equal below fails instead of the exception ending the process.
                Thread reader = new Thread(() => { try { line = m.readLine(); } catch (InvalidOperationException) { } });
                reader.IsBackground = true;
                reader.Start();
                MethodInfo keyDown = typeof(ConsoleMicro).GetMethod("ConsoleMicro_KeyDown", BindingFlags.NonPublic | BindingFlags.Instance);
                // The Returns are sent in the same Invoke that finds isCursorOn and
                // waitingForInput set, and only while the sampled pixel reads dark.
                Wait(() => dark() && On(m, () =>
                {
                    if (!(bool)Get(m, "isCursorOn") || !(bool)Get(m, "waitingForInput")) return false;
                    foreach (Keys k in new[] { Keys.Return, Keys.Return }) keyDown.Invoke(m, new object[] { m, new KeyEventArgs(k) });
                    return true;
                }));
                Assert.True(reader.Join(10000));
                Assert.Equal("", line);
                Wait(() => !dark());
                Control.CheckForIllegalCrossThreadCalls = false;
                // Character 65 gets a new pattern, and the console's own bitmap for it must show
                // the change at pixels (0, 0) and (0, 2).
                CharManager.hashCharTableChar(65, "ff00000000000000");
                Color[] pixels = On(m, () => { Bitmap a = ((Bitmap[])Get(m, "characters"))[65]; return new[] { a.GetPixel(0, 0), a.GetPixel(0, 2) }; });
                Assert.Equal(new[] { Color.Black.ToArgb(), Color.LightGreen.ToArgb() }, pixels.Select(p => p.ToArgb()));
                Assert.Null(m.editProgram("10 PRINT 1"));
            }
            finally
            {
                Control.CheckForIllegalCrossThreadCalls = false;
                // CharManager is used statically, so the default pattern is put back for the tests
                // that follow.
                CharManager.hashCharTableChar(65, CharManager.defaultCharTable[65]);
                End(m);
            }
        }

        [Fact]
        public void TheEditorEndsWithItsTextAndDialogsLeaveTheConsoleEnabled()
        {
            AttributeManager a = Settings();
            Form console = Show(() => new Form());
            try
            {
                // Both dialogs are modal on the console's own thread, and console.Enabled, read
                // after each one closes, must be true both times.
                object[] r = On(console, () =>
                {
                    SimpleTextEditor editor = new SimpleTextEditor(a, "full.editor");
                    editor.loadTransientText("10 PRINT 1");
                    // When the editor appears, its text is replaced and Close is clicked, which
                    // ends ShowDialog; TransientText then gives the edited text.
                    editor.Shown += (s, e) => { ((TextBox)Get(editor, "editorText")).Text = "10 PRINT 2"; ((ToolStripMenuItem)Get(editor, "closeToolStripMenuItem")).PerformClick(); };
                    editor.ShowDialog();
                    bool enabled = console.Enabled;
                    TorlafenBasicAboutBox about = new TorlafenBasicAboutBox();
                    about.Shown += (s, e) => ((Button)about.Controls["dismissButton"]).PerformClick();
                    about.ShowDialog();
                    return new object[] { editor.TransientText, enabled, console.Enabled };
                });
                Assert.Equal(new object[] { "10 PRINT 2", true, true }, r);
            }
            finally
            {
                End(console);
            }
        }

        [Fact]
        public void ModelessWindowsHideOnClose()
        {
            AttributeManager a = Settings();
            DefaultObserver observer = Show(() => new DefaultObserver(a, "full.observer"));
            try
            {
                BASICHelp help = On(observer, () => new BASICHelp(a, "help"));
                foreach (Form f in new Form[] { observer, help })
                {
                    Assert.Equal("hidden, shown again", On(observer, () =>
                    {
                        f.Show();
                        f.Close();
                        // Close must leave the window neither disposed nor visible, and Show must
                        // bring it back.
                        string state = f.IsDisposed || f.Visible ? "closed" : "hidden";
                        f.Show();
                        return state + (f.Visible ? ", shown again" : "");
                    }));
                }
                Assert.Matches("^width=\\d+ height=\\d+ x=-?\\d+ y=-?\\d+$", a.getString("full.observer.size"));
            }
            finally
            {
                End(observer);
            }
        }

        [Fact]
        public void EditorsInFullAndLiteRunOnTheWindowsThreadAndChangeTheProgram()
        {
            foreach (string p in new[] { "full", "lite" })
            {
                AttributeManager a = Settings();
                Form c = Show(() => p == "full" ? new ConsoleFull(a) : (Form)new ConsoleLite(a));
                try
                {
                    string home = Basic.Home(), saved = Path.Combine(home, "out.bas");
                    File.WriteAllText(Path.Combine(home, "p.bas"), "10 A$ = SHELL$(\"edit 30\") : A$ = SHELL$(\"freeedit\")\n20 A$ = SHELL$(\"save " + saved + "\")\n30 PRINT \"BETA\"\n");
                    Interpreter interp = new Interpreter((TorlafenBasicIO)c, a);
                    // The interpreter runs on its own thread, so the dialogs it opens can be
                    // checked against the console's thread.
                    Thread run = new Thread(() => { interp.loadProgram(Path.Combine(home, "p.bas")); interp.run(false); });
                    run.IsBackground = true;
                    run.Start();
                    Func<SingleLineDialog> dialog = () => Application.OpenForms.OfType<SingleLineDialog>().FirstOrDefault(f => f.Visible);
                    Wait(() => On(c, dialog) != null);
                    object[] line = On(c, () => { SingleLineDialog d = dialog(); TextBox t = (TextBox)Get(d, "inputText"); string old = t.Text; t.Text = "30 PRINT \"BETA2\""; d.AcceptButton.PerformClick(); return new object[] { old, d.InvokeRequired }; });
                    Func<SimpleTextEditor> editor = () => Application.OpenForms.OfType<SimpleTextEditor>().FirstOrDefault(f => f.Visible);
                    Wait(() => On(c, editor) != null);
                    string free = On(c, () => { TextBox t = (TextBox)Get(editor(), "editorText"); string old = t.Text; t.Text = "PRINT 1\r\n  PRINT 2"; ((ToolStripMenuItem)Get(editor(), "closeToolStripMenuItem")).PerformClick(); return old; });
                    Func<Form> question = () => Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Visible && f.Text == "Question");
                    Wait(() => On(c, question) != null);
                    On(c, () => question().DialogResult = DialogResult.Yes);
                    Assert.True(run.Join(10000));
                    Assert.Equal(new object[] { "30 PRINT \"BETA\"", false }, line);
                    Assert.Contains(" PRINT \"BETA2\"", free);
                    Assert.Equal("10 PRINT 1\n20 PRINT 2\n", File.ReadAllText(saved).Replace("\r", ""));
                }
                finally
                {
                    End(c);
                }
            }
        }

        [Fact]
        public void ConsolesKeepTheirWindowPlaceThroughTheSettingsFile()
        {
            foreach (string p in new[] { "full", "lite", "micro" })
            {
                Func<AttributeManager, Form> open = s => p == "full" ? new ConsoleFull(s) : p == "lite" ? (Form)new ConsoleLite(s) : new ConsoleMicro(s);
                // The stored place is applied as the form is made, before it is ever shown.
                AttributeManager a = Settings("string " + p + ".size = \"width=500 height=400 x=20 y=30\"\n");
                using (Form first = open(a))
                {
                    Assert.Equal(new Point(20, 30), first.Location);
                    first.Location = new Point(40, 50);
                    first.Size = new Size(520, 380);
                    ((PersistableStateInterface)first).persistWindowState();
                    // persistWindowState puts the place in the settings, which then go out to the
                    // temporary file and come back through a new AttributeManager.
                    a.writeAttributes();
                    using (Form again = open(new AttributeManager(a.Filename)))
                    {
                        Assert.Equal(new Point(40, 50), again.Location);
                        if (p != "micro") Assert.Equal(new Size(520, 380), again.Size);
                    }
                }
            }
        }
    }
}

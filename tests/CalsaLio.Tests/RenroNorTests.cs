/*
 * Exercises the RenroNor helpers directly: AttributeManager files and its options command,
 * OptionManager argument parsing, Tokeniser and Tools, and three Windows Forms windows. The
 * constructor gives each test instance its own temporary directory, and Dispose deletes it with
 * its contents, so file tests never share files.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using RenroNor;
using Xunit;

namespace CalsaLio.Tests {
    public class RenroNorTests : IDisposable {
        /// <summary>
        /// xUnit creates a new instance for each test, so a fresh GUID gives each test a separate
        /// folder.
        /// </summary>
        private readonly string dir = Path.Combine(Path.GetTempPath(), "renronor-" + Guid.NewGuid().ToString("N"));

        public RenroNorTests() {
            Directory.CreateDirectory(dir);
        }

        public void Dispose() {
            Directory.Delete(dir, true);
        }

        // ---- AttributeManager ----

        [Fact]
        public void SettingsRoundTripThroughFileKeepsEveryType() {
            // The "sub" folder does not exist yet, so the round trip passes only if it gets
            // created along the way.
            string file = Path.Combine(dir, "sub", "calsalio.cfg");
            AttributeManager a = new AttributeManager(file);
            a.addString("full.font.normal", "Courier New-REGULAR-10");
            // The value holds quotes, an equals sign, a hash and a literal backslash-n, and all of
            // them must come back unchanged.
            a.addString("full.macro.f5", " PRINT \"A = B\" # x\\n");
            a.addString("empty", "");
            a.addLong("full.color.error", -65536);
            // 4294901760 is beyond the int range and must survive as a long.
            a.addLong("big", 4294901760L);
            a.addBool("default.pragmas", true);
            a.addDouble("ratio", 0.1);
            a.writeAttributes();

            AttributeManager b = new AttributeManager(file);
            Assert.Equal("Courier New-REGULAR-10", b.getString("full.font.normal"));
            Assert.Equal(" PRINT \"A = B\" # x\\n", b.getString("full.macro.f5"));
            Assert.Equal("", b.getString("empty"));
            Assert.Equal(-65536, b.getLong("full.color.error"));
            Assert.Equal(4294901760L, b.getLong("big"));
            Assert.True(b.getBool("default.pragmas"));
            Assert.Equal(0.1, b.getDouble("ratio"));
            // "big" comes before "full.color.error" although it was added later, so the names are
            // in name order, not insertion order.
            Assert.Equal(new[] { "big", "full.color.error" }, b.LongNames);
        }

        [Fact]
        public void ABadLineInTheFileIsSkipped() {
            string file = Path.Combine(dir, "bad.cfg");
            // The first value is not a number, so that line is dropped. The quoted "3" still
            // parses, leaving only b.
            File.WriteAllText(file, "long a = \"oops\"\r\nlong b = \"3\"\r\n");
            AttributeManager a = new AttributeManager(file);
            Assert.Equal(new[] { "b" }, a.LongNames);
        }

        [Fact]
        public void OptionsCommandGetsSetsAndDeletes() {
            AttributeManager a = new AttributeManager();
            a.addLong("full.size.buffer", 1000);
            a.addBool("default.pragmas", true);
            // The shell passes the words after `options`, quotes removed, each followed by a space.
            a.processCommand("set full.size.buffer 200 ");
            // The keyword is matched without regard to case, and a value may contain spaces.
            a.processCommand("SET full.font.normal Courier New-REGULAR-10 ");
            a.processCommand("set default.pragmas false ");
            Assert.Equal(200, a.getLong("full.size.buffer"));
            Assert.Equal("Courier New-REGULAR-10", a.getString("full.font.normal"));
            Assert.Equal("200", a.processCommand("get full.size.buffer "));
            Assert.Equal("False", a.processCommand("get default.pragmas "));
            a.processCommand("delete full.size.buffer ");
            // After delete, get returns null, and a get without a name returns null too.
            Assert.Null(a.processCommand("get full.size.buffer "));
            Assert.Null(a.processCommand("get "));
            // "maybe" is not a bool, so the setting keeps False.
            a.processCommand("set default.pragmas maybe ");
            Assert.Equal("False", a.processCommand("get default.pragmas "));
        }

        // ---- OptionManager ----

        [Fact]
        public void OptionManagerReadsOptionsAndProgramFiles() {
            // Arguments starting with "--" are options, optionally with "=value". The rest collect
            // in NonOptions in order. A bare flag yields "" rather than the default.
            OptionManager o = new OptionManager(new[] { "--gui=full", "--demo", "prog.bas", "b.bas" });
            Assert.Equal("full", o.getValue("gui", ""));
            Assert.True(o.containsKey("demo"));
            Assert.Equal("", o.getValue("demo", "x"));
            Assert.Equal("", o.getValue("missing", ""));
            Assert.False(o.containsKey("missing"));
            Assert.Equal(new[] { "prog.bas", "b.bas" }, o.NonOptions);
            Assert.Empty(new OptionManager(new string[0]).NonOptions);
        }

        // ---- Tokeniser ----

        [Fact]
        public void TokeniserReadsAFileSource() {
            string file = Path.Combine(dir, "keys.txt");
            File.WriteAllText(file, "Return, Enter\r\n");
            Tokeniser t = new Tokeniser(file, true);
            Assert.Equal("Return", t.nextSy());
            Assert.Equal(",", t.nextSy());
            Assert.Equal("Enter", t.nextSy());
            Assert.Null(t.nextSy());
            t.close();
            File.WriteAllText(file, "Return Enter # keys");
            t = new Tokeniser(file, true);
            // With IGNORE_COMMENTS the "# keys" text is dropped, and readSymbolSequence joins the
            // symbols with single spaces.
            t.CommentStyle = Tokeniser.IGNORE_COMMENTS;
            Assert.Equal("Return Enter", Tools.readSymbolSequence(t, null, true, false, false));
            t.close();
            t = new Tokeniser("Return, Enter", false);
            // The stop list ends the sequence before "Enter" and leaves it for the next call.
            Assert.Equal("Return ,", Tools.readSymbolSequence(t, new[] { "Enter" }, true, false, false));
            Assert.Equal("Enter", Tools.readSymbolSequence(t, null, true, false, false));
        }

        // ---- Tools ----

        [Fact]
        public void ToolsReadBytesRangesAndOverlaps() {
            // The four bytes are read low byte first: 1, 0, 0, 0xFF give 0xFF000001.
            Assert.Equal(0xFF000001UL, Tools.getInt32(new byte[] { 1, 0, 0, 0xFF }, 0));
            // The number after "=" is returned in an array, and null is returned when there is
            // none.
            Assert.Equal(new[] { 2 }, Tools.parseNumericRange("Ward1 = 2"));
            Assert.Null(Tools.parseNumericRange("x"));
            // The first two calls place the second box beyond the first, first along x and then
            // along y. The third starts it at x 20, y 5, inside the first box's span.
            Assert.False(Tools.overlap(0, 0, 10, 10, 20, 0, 100, 10));
            Assert.False(Tools.overlap(0, 0, 10, 10, 0, 20, 10, 100));
            Assert.True(Tools.overlap(0, 0, 30, 10, 20, 5, 100, 10));
        }

        // ---- Forms (need a display: run under xvfb-run) ----

        [Fact]
        public void EditorMarksTheTextModifiedAfterAMenuEdit() {
            string file = Path.Combine(dir, "a.txt");
            File.WriteAllText(file, "text");
            SimpleTextEditor e = new SimpleTextEditor(new AttributeManager(), "editor");
            e.loadFile(file);
            // The clear item in the text box's context menu changes the text through a menu, not
            // by typing.
            e.Controls.Find("editorText", true)[0].ContextMenuStrip.Items["clearToolStripMenuItem1"].PerformClick();
            StatusStrip status = e.Controls.OfType<StatusStrip>().First();
            Assert.Equal("[State:MODIFIED]", status.Items["statusModified"].Text);   // so closing asks to save
        }

        [Fact]
        public void LogWindowPrintsOnItsOwnThreadBeforeItIsShown() {
            LogWindow w = null;
            // The window is built on its own thread, which then runs a message loop. The test
            // polls until w is set.
            System.Threading.Thread ui = new System.Threading.Thread(() => { w = new LogWindow(new AttributeManager(), "log"); Application.Run(); }), printer = null;
            ui.IsBackground = true;
            ui.Start();
            while (w == null) System.Threading.Thread.Sleep(20);
            // The handler records the thread that changes the text, so printText called from the
            // test thread must pass the change to the UI thread.
            w.Controls[0].TextChanged += (s, e) => printer = System.Threading.Thread.CurrentThread;
            w.printText("early\n");
            Assert.Same(ui, printer);
            // The message loop is ended on the UI thread. Being a background thread, it would not
            // keep the process alive in any case.
            w.Invoke(new MethodInvoker(Application.ExitThread));
        }

        [Fact]
        public void AttributeEditorSaveKeepsTheLastSettingOfEachType() {
            AttributeManager a = new AttributeManager();
            a.addString("s1", "a");
            a.addString("s2", "b");
            a.addLong("n", 1);
            a.addBool("b", true);
            a.addDouble("d", 2.0);
            CalsaLio.AttributeEditor e = new CalsaLio.AttributeEditor(a, "full.attributeeditor");
            // Clicking save as soon as the dialog shows lets edit return without user input.
            e.Shown += (s, ev) => ((Button)e.Controls.Find("saveButton", true)[0]).PerformClick();
            e.edit(a);
            // After saving, the editor's own size entry is among the strings, and each original
            // value is kept.
            Assert.Equal(new[] { "full.attributeeditor.size", "s1", "s2" }, a.StringNames);
            Assert.Equal(1, a.getLong("n"));
            Assert.True(a.getBool("b"));
            Assert.Equal(new[] { "d" }, a.DoubleNames);
        }
    }
}

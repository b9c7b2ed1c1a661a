using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using RenroNor;
using Xunit;

namespace CalsaLio.Tests {
    public class RenroNorTests : IDisposable {
        private readonly string dir = Path.Combine(Path.GetTempPath(), "renronor-" + Guid.NewGuid().ToString("N"));

        public RenroNorTests() {
            Directory.CreateDirectory(dir);
        }

        public void Dispose() {
            foreach (string f in Directory.GetFiles(dir, "*", SearchOption.AllDirectories)) {
                File.SetAttributes(f, FileAttributes.Normal);
            }
            Directory.Delete(dir, true);
        }

        private class Recorder : OutputInterface {
            public List<string> lines = new List<string>();
            public void printText(string str) { lines.Add("T:" + str); }
            public void printError(string str) { lines.Add("E:" + str); }
            public void printDebug(string str) { lines.Add("D:" + str); }
            public bool Visible { get; set; }
        }

        // ---- AttributeManager ----

        [Fact]
        public void SettingsRoundTripThroughFileKeepsEveryType() {
            string file = Path.Combine(dir, "sub", "calsalio.cfg");
            AttributeManager a = new AttributeManager(file);
            a.addString("full.font.normal", "Courier New-REGULAR-10");
            a.addString("full.macro.f5", " PRINT \"A = B\" # x\\n");
            a.addString("empty", "");
            a.addLong("full.color.error", -65536);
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
            Assert.Equal(new[] { "big", "full.color.error" }, b.LongNames);
        }

        [Fact]
        public void MissingSettingsGiveNullOrTheDefault() {
            AttributeManager a = new AttributeManager();
            Assert.Null(a.getString("nope"));
            Assert.Equal("d", a.getString("nope", "d"));
            Assert.Equal(7, a.getLong("nope", 7));
            Assert.Equal(0, a.getLong("nope"));
            Assert.False(a.getBool("nope"));
            Assert.False(a.existsAsString("nope"));
        }

        [Fact]
        public void AddingANameWithAnotherTypeMovesIt() {
            AttributeManager a = new AttributeManager();
            a.addString("x", "1");
            a.addLong("x", 2);
            Assert.Empty(a.StringNames);
            Assert.Equal(new[] { "x" }, a.LongNames);
        }

        [Fact]
        public void GetDefaultsKeepsTheFileValueAndAddsMissingOnes() {
            string file = Path.Combine(dir, "c.cfg");
            File.WriteAllText(file, "string default.gui = \"full\"\r\nlong full.size.buffer = \"50\"\r\n");
            AttributeManager attrs = new AttributeManager(file);
            AttributeManager defaults = new AttributeManager();
            defaults.addString("default.gui", "console");
            defaults.addLong("full.size.buffer", 1000);
            defaults.addBool("variable.observer", false);
            defaults.addString("startup", "");
            attrs.getDefaults(defaults);
            Assert.Equal("full", attrs.getString("default.gui"));
            Assert.Equal(50, attrs.getLong("full.size.buffer"));
            Assert.Equal(new[] { "variable.observer" }, attrs.BoolNames);
            Assert.True(attrs.existsAsString("startup"));
        }

        [Fact]
        public void ABadLineInTheFileIsSkipped() {
            string file = Path.Combine(dir, "bad.cfg");
            File.WriteAllText(file, "long a = \"oops\"\r\nlong b = \"3\"\r\n");
            AttributeManager a = new AttributeManager(file);
            Assert.Equal(new[] { "b" }, a.LongNames);
        }

        [Fact]
        public void WriteAttributesReportsButDoesNotThrow() {
            string blocker = Path.Combine(dir, "afile");
            File.WriteAllText(blocker, "");
            new AttributeManager(Path.Combine(blocker, "calsalio.cfg")).writeAttributes();
            new AttributeManager().writeAttributes();
        }

        [Fact]
        public void OptionsCommandGetsSetsAndDeletes() {
            AttributeManager a = new AttributeManager();
            a.addLong("full.size.buffer", 1000);
            a.addBool("default.pragmas", true);
            // The shell passes the words after `options`, quotes removed, each followed by a space.
            a.processCommand("set full.size.buffer 200 ");
            a.processCommand("SET full.font.normal Courier New-REGULAR-10 ");
            a.processCommand("set default.pragmas false ");
            Assert.Equal(200, a.getLong("full.size.buffer"));
            Assert.Equal("Courier New-REGULAR-10", a.getString("full.font.normal"));
            Assert.Equal("200", a.processCommand("get full.size.buffer "));
            Assert.Equal("False", a.processCommand("get default.pragmas "));
            a.processCommand("delete full.size.buffer ");
            Assert.Null(a.processCommand("get full.size.buffer "));
            Assert.Null(a.processCommand("get "));
            a.processCommand("set default.pragmas maybe ");
            Assert.Equal("False", a.processCommand("get default.pragmas "));
        }

        [Fact]
        public void GenericStringListsEverySetting() {
            AttributeManager a = new AttributeManager();
            a.addString("s", "v w");
            a.addLong("n", 5);
            Assert.Equal("string s = \"v w\"\r\nlong n = \"5\"\r\n", a.generateGenericString());
        }

        [Fact]
        public void ClearAndMergeReplaceTheSettings() {
            AttributeManager a = new AttributeManager();
            a.addString("old", "x");
            AttributeManager b = new AttributeManager();
            b.addDouble("d", 1.5);
            a.clear();
            a.merge(b);
            Assert.Empty(a.StringNames);
            Assert.Equal(1.5, a.getDouble("d"));
        }

        // ---- OptionManager ----

        [Fact]
        public void OptionManagerReadsOptionsAndProgramFiles() {
            OptionManager o = new OptionManager(new[] { "--GUI=full", "--demo", "prog.bas", "b.bas" });
            Assert.Equal("full", o.getValue("gui", ""));
            Assert.True(o.containsKey("demo"));
            Assert.Equal("", o.getValue("demo", "x"));
            Assert.Equal("", o.getValue("missing", ""));
            Assert.False(o.containsKey("missing"));
            Assert.Equal(new[] { "prog.bas", "b.bas" }, o.NonOptions);
            Assert.Empty(new OptionManager(new string[0]).NonOptions);
        }

        // ---- Tokeniser sources ----

        [Fact]
        public void TokeniserReadsAStringSource() {
            Tokeniser t = new Tokeniser("A, VK_A \"x y\" # note\n", false);
            t.CommentStyle = Tokeniser.IGNORE_COMMENTS;
            Assert.Equal("A", t.nextSy());
            Assert.Equal(",", t.nextSy());
            Assert.Equal("VK_A", t.peekSy());
            Assert.Equal("VK_A", t.nextSy());
            Assert.Equal("x y", t.nextSy());
            Assert.Null(t.nextSy());
            Assert.True(t.End);
        }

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
        }

        // ---- FileOperations ----

        [Fact]
        public void GetFilesListsFilesThenFoldersRelativeToThePath() {
            File.WriteAllText(Path.Combine(dir, "b.bas"), "");
            File.WriteAllText(Path.Combine(dir, "a.bas"), "");
            File.WriteAllText(Path.Combine(dir, "c.txt"), "");
            Directory.CreateDirectory(Path.Combine(dir, "sub"));
            Assert.Equal(new[] { "a.bas", "b.bas", "c.txt", "sub" },
                FileOperations.getFiles(dir, false, true, FileOperations.QueryType.FILES_AND_FOLDERS, null, null));
            Assert.Equal(new[] { "a.bas", "b.bas" },
                FileOperations.getFiles(dir, false, true, FileOperations.QueryType.FILES_AND_FOLDERS, "*.bas", "*.bas"));
            Assert.Null(FileOperations.getFiles(Path.Combine(dir, "sub"), false, true, FileOperations.QueryType.FILES_AND_FOLDERS, null, null));
        }

        [Fact]
        public void FileTestsTellFilesFoldersAndPermissions() {
            string file = Path.Combine(dir, "f.txt");
            string hidden = Path.Combine(dir, ".hidden");
            File.WriteAllText(file, "x");
            File.WriteAllText(hidden, "x");
            Assert.True(FileOperations.isFile(file));
            Assert.False(FileOperations.isDirectory(file));
            Assert.True(FileOperations.isDirectory(dir));
            Assert.False(FileOperations.isFile(dir));
            Assert.True(FileOperations.isReadable(file));
            Assert.True(FileOperations.isReadable(dir));
            Assert.False(FileOperations.isReadable(Path.Combine(dir, "none")));
            Assert.True(FileOperations.isWriteable(file));
            Assert.False(FileOperations.isWriteable(Path.Combine(dir, "none")));
            File.SetAttributes(file, FileAttributes.ReadOnly);
            Assert.False(FileOperations.isWriteable(file));
            Assert.False(FileOperations.isExecutable(file));
            Assert.False(FileOperations.isHidden(file));
            if (Environment.OSVersion.Platform == PlatformID.Unix) {
                File.SetAttributes(hidden, FileAttributes.Normal);
                Assert.True(FileOperations.isHidden(hidden));
                Assert.True(FileOperations.isExecutable("/bin/sh"));
            }
        }

        // ---- FormState ----

        [Fact]
        public void FormStateParsesAndWritesItsString() {
            Assert.Equal("width=640 height=480 x=-10 y=20", new FormState("width=640 height=480 x=-10 y=20").ToString());
            Assert.Equal("width=800 height=600 x=5 y=0", new FormState("x=5 junk height=abc").ToString());
        }

        // ---- Output ----

        [Fact]
        public void OutputRoutesToAVisibleInterfaceAndFiltersDebug() {
            Recorder r = new Recorder();
            r.Visible = true;
            Output.directToInterface(r);
            try {
                Output.error("bad");
                Output.warning("careful");
                Output.log("note");
                Output.DebugLevel = 1;
                Output.debug("shown", Output.OUTPUT_CONSOLE);
                Output.debug("hidden", 3);
                r.Visible = false;
                Output.error("to console");
            } finally {
                Output.directToInterface(null);
                Output.DebugLevel = 0;
            }
            Assert.Contains("E:Error: bad\r\n", r.lines);
            Assert.Contains("E:Warning: careful\r\n", r.lines);
            Assert.Contains("T:note\r\n", r.lines);
            Assert.Contains("D:shown\r\n", r.lines);
            Assert.DoesNotContain(r.lines, l => l.Contains("hidden") || l.Contains("to console"));
        }

        // ---- Forms (need a display: run under xvfb-run) ----

        [Fact]
        public void SingleLineDialogReturnsTheLineOnOkAndNullOnCancel() {
            using (SingleLineDialog d = new SingleLineDialog()) {
                d.Shown += (s, e) => d.AcceptButton.PerformClick();
                Assert.Equal("10 PRINT", d.getInput(null, "Edit Line", "Edit Line", "10 PRINT"));
            }
            using (SingleLineDialog d = new SingleLineDialog()) {
                d.Shown += (s, e) => d.CancelButton.PerformClick();
                Assert.Null(d.getInput(null, "Edit Line", "Edit Line", "10 PRINT"));
            }
        }

        [Fact]
        public void LogWindowHidesOnCloseAndSavesItsState() {
            AttributeManager a = new AttributeManager();
            a.addString("full.log.size", "width=300 height=200 x=10 y=20");
            using (LogWindow w = new LogWindow(a, "full.log")) {
                Assert.Equal(new System.Drawing.Size(300, 200), w.Size);
                w.Show();
                w.printError("oops\r\n");
                w.Close();
                Assert.False(w.IsDisposed);
                Assert.False(w.Visible);
                w.Visible = true;
                Assert.Equal("width=300 height=200 x=10 y=20", a.getString("full.log.size"));
            }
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
            e.Shown += (s, ev) => ((Button)e.Controls.Find("saveButton", true)[0]).PerformClick();
            e.edit(a);
            Assert.Equal(new[] { "full.attributeeditor.size", "s1", "s2" }, a.StringNames);
            Assert.Equal(1, a.getLong("n"));
            Assert.True(a.getBool("b"));
            Assert.Equal(new[] { "d" }, a.DoubleNames);
        }
    }
}

using System;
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
            Directory.Delete(dir, true);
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
        public void ABadLineInTheFileIsSkipped() {
            string file = Path.Combine(dir, "bad.cfg");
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

        // ---- OptionManager ----

        [Fact]
        public void OptionManagerReadsOptionsAndProgramFiles() {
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
        }

        // ---- Forms (need a display: run under xvfb-run) ----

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

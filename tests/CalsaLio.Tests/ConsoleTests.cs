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
     * The settings start from Main's defaults, as CalsaLio.exe writes them at `quit.
     */
    public class ConsoleTests
    {
        static readonly Lazy<string> defaults = new Lazy<string>(() =>
        {
            string home = Basic.Home();
            Basic.Run(null, "`quit\n", home);
            return File.ReadAllText(Path.Combine(home, ".config", "calsalio.cfg"));
        });

        static AttributeManager Settings(string extra = "")
        {
            string file = Path.GetTempFileName();
            File.WriteAllText(file, defaults.Value + extra);
            return new AttributeManager(file);
        }

        // make() runs on a new STA thread with a message loop, as Main does; the form comes back once it can be invoked
        static T Show<T>(Func<T> make) where T : Form
        {
            T form = null;
            Thread gui = new Thread(() => { form = make(); Application.Run(form); });
            gui.SetApartmentState(ApartmentState.STA);
            gui.IsBackground = true;
            gui.Start();
            while (form == null || !form.Visible || !form.InvokeRequired) Thread.Sleep(50);
            return form;
        }

        static void End(Form form) { form.Invoke(new MethodInvoker(Application.ExitThread)); }

        static object Get(object o, string field) { return o.GetType().GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o); }

        static T On<T>(Control c, Func<T> f) { return (T)c.Invoke(f); }

        static Thread Run(Interpreter interp, string program)
        {
            string file = Path.GetTempFileName();
            File.WriteAllText(file, program);
            Assert.True(interp.loadProgram(file));
            Thread t = new Thread(() => interp.run(false));
            t.IsBackground = true;
            t.Start();
            return t;
        }

        // waits for the console to ask for a line, types text after the prompt, presses the keys and waits for the line to go
        static void Type(ConsoleFull c, string text, params Keys[] keys)
        {
            while (!(bool)Get(c, "waitingForInput")) Thread.Sleep(20);
            Key(c, text, keys);
            while ((bool)Get(c, "waitingForInput")) Thread.Sleep(20);
        }

        static void Key(ConsoleFull c, string text, params Keys[] keys)
        {
            RichTextBox area = (RichTextBox)Get(c, "consoleArea");
            MethodInfo keyDown = typeof(ConsoleFull).GetMethod("consoleArea_KeyDown", BindingFlags.NonPublic | BindingFlags.Instance);
            c.Invoke(new MethodInvoker(() =>
            {
                area.AppendText(text);
                foreach (Keys k in keys) keyDown.Invoke(c, new object[] { area, new KeyEventArgs(k) });
            }));
        }

        [Fact]
        public void FullConsoleTakesTypedLinesHistoryMacrosAndEscapeAndPrintsInItsColours()
        {
            AttributeManager a = Settings("string full.macro.f5 = \"MAC\\n\"\n");
            ConsoleFull c = Show(() => new ConsoleFull(a));
            Interpreter interp = new Interpreter(a);
            interp.setIOObject(c);
            c.setInterpreter(interp);
            Thread run = Run(interp, "10 INPUT A$\n20 PRINT A$ + \"!\"\n30 INPUT A$\n40 PRINT A$ + \"?\"\n50 INPUT A$\n60 PRINT A$ + \"#\"\n70 GOTO 70\n");
            Type(c, "hello", Keys.Return);
            Type(c, "", Keys.Up, Keys.Return);
            Type(c, "", Keys.F5);
            Thread.Sleep(300);
            Key(c, "", Keys.Escape);
            Assert.True(run.Join(10000));
            Assert.True(Run(interp, "10 GOTO 99\n").Join(10000));
            RichTextBox area = (RichTextBox)Get(c, "consoleArea");
            Func<string, int> colour = s => On(c, () => { area.Find(s); return area.SelectionColor.ToArgb(); });
            Assert.Equal(Color.Black.ToArgb(), colour("hello!\nhello?\nMAC#\n"));
            Assert.Equal(Color.Blue.ToArgb(), colour("User stopped execution"));
            Assert.Equal(Color.Red.ToArgb(), colour("Runtime Error"));
            End(c);
        }
    }
}

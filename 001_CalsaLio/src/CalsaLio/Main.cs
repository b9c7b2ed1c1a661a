/*
 * Starts the interpreter application from the command-line options and the per-user configuration
 * file. It registers default settings, builds one Interpreter, and may open one of three window
 * front ends on its own STA thread. That window's creating method makes it the interpreter's IO
 * object, and the main thread waits until the window is shown before attaching the interpreter to
 * it. It then runs the configured startup program. After that it runs either the programs named on
 * the command line in order or, if none were named, a single run(true) followed by process exit.
 */
using System;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using RenroNor;

namespace CalsaLio
{
    public class Program
    {
        /// <summary>
        /// NONE means the gui option was absent or unrecognized, and the default.gui setting then
        /// picks the front end; CONSOLE means no window is opened at all.
        /// </summary>
        private enum CommandOptions {NONE, CONSOLE, LITE, FULL, MICRO}

        /// <summary>
        /// Created in Main before any window thread starts, because each window-creating method
        /// calls setIOObject on it.
        /// </summary>
        private static Interpreter interp;
        /// <summary>
        /// These three are assigned on their window threads and polled by the main thread; non-null
        /// only means the form is constructed, not yet shown. Only one branch in Main runs, so at
        /// most one is set per run.
        /// </summary>
        private static ConsoleFull fullConsole = null;
        private static ConsoleLite liteConsole = null;
        private static ConsoleMicro microConsole = null;
        private static CommandOptions cmdOpts;

        /// <summary>
        /// Detaches the process from its console window; called only on NT platforms, after a
        /// window has been created.
        /// </summary>
        [DllImport("kernel32.dll")]
        public static extern Boolean FreeConsole();

        /// <summary>
        /// Runs on a dedicated STA thread and takes the AttributeManager as Object because
        /// ParameterizedThreadStart passes only Object. The visual-style and text-rendering
        /// settings must come before the form is constructed, and Application.Run then blocks this
        /// thread in the message loop until the form closes.
        /// </summary>
        private static void createFullConsole (Object options)
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            fullConsole = new ConsoleFull ((AttributeManager) options);
            // Requires interp to exist already, which Main ensures by creating it before starting
            // this thread.
            interp.setIOObject (fullConsole);
            if (Environment.OSVersion.Platform == PlatformID.Win32NT) FreeConsole ();
            // This is a foreground thread, so while the form is open it keeps the process alive
            // even after Main returns.
            Application.Run (fullConsole);
        }

        /// <summary>
        /// Same sequence as createFullConsole, for the lite front end.
        /// </summary>
        private static void createLiteConsole (Object options)
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            liteConsole = new ConsoleLite ((AttributeManager) options);
            interp.setIOObject (liteConsole);
            if (Environment.OSVersion.Platform == PlatformID.Win32NT) FreeConsole ();
            Application.Run (liteConsole);
        }

        /// <summary>
        /// Same sequence as createFullConsole, for the micro front end.
        /// </summary>
        private static void createMicroConsole (Object options)
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            microConsole = new ConsoleMicro ((AttributeManager) options);
            interp.setIOObject (microConsole);
            if (Environment.OSVersion.Platform == PlatformID.Win32NT) FreeConsole ();
            Application.Run (microConsole);
        }

        private static void demoThread (Object form)
        {
            ConsoleMicro c = (ConsoleMicro) form;
            int count = 10;
            while (true)
            {
                Thread.Sleep (2000);
                for (int i = 0; i < count; i++)
                {
                    c.printText ("Count: " + i + ", ");
                }
                c.printText ("\nDone!\n\n");
                count += 1;
                if (count > 20) count = 10;
            }
        }

        [STAThread]
        public static void Main (string[] args)
        {
            // User settings come from calsalio.cfg in the roaming application-data folder;
            // defaults is a separate manager with no file, holding the fallback values.
            AttributeManager attrs = new AttributeManager (System.IO.Path.Combine (Environment.GetFolderPath (Environment.SpecialFolder.ApplicationData), "calsalio.cfg"));
            AttributeManager defaults = new AttributeManager ();
            OptionManager options = new OptionManager(args);

            // Compared case-insensitively, so a value of Lite selects LITE; a missing option
            // yields the empty string and therefore NONE.
            string c = options.getValue ("gui", "").ToLower();
            if (c.Equals ("full")) cmdOpts = CommandOptions.FULL;
            else if (c.Equals ("lite")) cmdOpts = CommandOptions.LITE;
            else if (c.Equals ("console")) cmdOpts = CommandOptions.CONSOLE;
            else if (c.Equals ("micro")) cmdOpts = CommandOptions.MICRO;
            else cmdOpts = CommandOptions.NONE;
            
            if (options.containsKey("demo"))
            {
                Output.error ("No demo currently implemented");
            }

            /*
             * Get the initial programs to open.
             */
            string[] programs = options.NonOptions;

            /*
             * Set up the defaults.
             */
            defaults.addString ("default.gui", "console");
            defaults.addString ("user.home", Environment.GetFolderPath (Environment.SpecialFolder.UserProfile));
            defaults.addBool ("default.pragmas", true);
            defaults.addBool ("variable.observer", false);
            defaults.addString ("plugins.path", "");
            defaults.addString ("startup", "");
            defaults.addBool ("array.enable.deref", true);

            defaults.addString ("full.font.error", "Courier New-REGULAR-10");
            defaults.addString ("full.font.normal", "Courier New-REGULAR-10");
            defaults.addString ("full.font.debug", "Courier New-REGULAR-10");
            // Colors are stored as the signed 32-bit ARGB value widened to long, so Color.Red is
            // stored as -65536 (0xFFFF0000 as an int), not 4294901760.
            defaults.addLong ("full.color.error", (long) Color.Red.ToArgb());
            defaults.addLong ("full.color.normal", (long) Color.Black.ToArgb());
            defaults.addLong ("full.color.debug", (long) Color.Blue.ToArgb());
            defaults.addLong ("full.color.background", (long) Color.LightGreen.ToArgb());
            defaults.addLong ("full.size.buffer", 1000);
            defaults.addLong ("full.size.history", 10);

            defaults.addString ("lite.font.normal", "Courier New-REGULAR-10");
            defaults.addLong ("lite.color.normal", (long) Color.Black.ToArgb());
            defaults.addLong ("lite.color.background", (long) Color.LightYellow.ToArgb());
            defaults.addLong ("lite.size.buffer", 1000);
            defaults.addLong ("lite.size.history", 10);

            defaults.addLong ("micro.columns", 60);
            defaults.addLong ("micro.rows", 30);
            defaults.addLong ("micro.scale.x", 2);
            defaults.addLong ("micro.scale.y", 2);
            defaults.addLong ("micro.color.normal", (long) Color.Black.ToArgb());
            defaults.addLong ("micro.color.background", (long) Color.LightGreen.ToArgb());

            // Handed over only after every default above has been registered.
            attrs.getDefaults (defaults);

            /*
             * Create the canvas and the interpreter.
             */
            interp = new Interpreter (attrs);
            Output.directToConsole (true);
            // CONSOLE skips every window branch. NONE falls back to default.gui: with no gui
            // option and default.gui set to micro, the micro window opens, and an unrecognized
            // default.gui opens no window.
            if (cmdOpts != CommandOptions.CONSOLE)
            {
                if (cmdOpts == CommandOptions.FULL || (cmdOpts == CommandOptions.NONE && attrs.getString ("default.gui", "console").ToLower().Equals ("full")))
                {
                    // WinForms needs a single-threaded apartment, so the state is set before
                    // Start.
                    Thread t = new Thread (new ParameterizedThreadStart (createFullConsole));
                    t.SetApartmentState (ApartmentState.STA);
                    t.Start (attrs);
                    while (fullConsole == null) Thread.Sleep (100);
                    while (!fullConsole.Visible || !fullConsole.InvokeRequired) Thread.Sleep (100);
                    // The two loops above poll every 100 ms. The first waits until the window
                    // thread has constructed the form. The second waits until the form is visible
                    // and InvokeRequired is true, which from this thread means its handle exists
                    // on the other thread. Only then is the interpreter attached.
                    fullConsole.setInterpreter (interp);
                }
                else if (cmdOpts == CommandOptions.LITE || (cmdOpts == CommandOptions.NONE && attrs.getString ("default.gui", "console").ToLower().Equals ("lite")))
                {
                    Thread t = new Thread (new ParameterizedThreadStart (createLiteConsole));
                    t.SetApartmentState (ApartmentState.STA);
                    t.Start (attrs);
                    while (liteConsole == null) Thread.Sleep (100);
                    while (!liteConsole.Visible || !liteConsole.InvokeRequired) Thread.Sleep (100);
                    liteConsole.setInterpreter (interp);
                }
                else if (cmdOpts == CommandOptions.MICRO || (cmdOpts == CommandOptions.NONE && attrs.getString ("default.gui", "console").ToLower().Equals ("micro")))
                {
                    Thread t = new Thread (new ParameterizedThreadStart (createMicroConsole));
                    t.SetApartmentState (ApartmentState.STA);
                    t.Start (attrs);
                    while (microConsole == null) Thread.Sleep (100);
                    while (!microConsole.Visible || !microConsole.InvokeRequired) Thread.Sleep (100);
                    microConsole.setInterpreter (interp);
                }
            }


            /*
             * Load and run any startup or specified program.
             */
            if (attrs.existsAsString ("startup")) 
            {
                // The startup program runs before any command-line program. An empty value means
                // none, and the path is used exactly as configured, unlike command-line paths.
                String startup = attrs.getString("startup");
                if (!startup.Equals (""))
                {
                    // A startup file that fails to load only produces a warning; the rest of Main
                    // continues.
                    if (interp.loadProgram (startup)) interp.run(false);
                    else Output.warning ("Startup file " + startup + " not found");
                }
            }
            // With no programs named, a single run(true) happens. Environment.Exit(0) then ends
            // the process, including any window thread still in its message loop.
            if (programs.Length == 0) // no programs specified from command-line 
            {
                interp.run (true);
                Environment.Exit (0);
                return;
            }
            for (int i = 0; i < programs.Length; i++)
            {
                // Each path is made absolute against the current directory. A program that fails
                // to load is reported and the next one still runs. After the last one, Main
                // returns, but an open window's foreground thread keeps the process running.
                if (interp.loadProgram (System.IO.Path.GetFullPath (programs[i]))) interp.run(false);
                else Output.warning ("Unable to load " + programs[i]);

            }
        }
    }
}

/*
 * Home makes a temporary home folder with its own settings file; Run starts CalsaLio.exe there
 * under mono with HOME pointing at it, types the input and returns everything it printed.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace CalsaLio.Tests
{
    /**
     * Runs CalsaLio.exe as a user does, with its own home folder (and so its own settings file),
     * a program file and typed input, and gives back what it printed.
     */
    public static class Basic
    {
        public static string Home(string settings = "")
        {
            string home = Path.Combine(Path.GetTempPath(), "calsalio-test-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(home, ".config"));
            // plugins.path names the test's own output folder without a trailing '/', and settings
            // follows on the next line in the same format.
            File.WriteAllText(Path.Combine(home, ".config", "calsalio.cfg"), "string plugins.path = \"" + AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/') + "\"\n" + settings);
            return home;
        }

        public static string Run(string program, string input = "", string home = null, string gui = "console", string culture = null)
        {
            home = home ?? Home();
            string args = "--gui=" + gui;
            if (program != null)
            {
                File.WriteAllText(Path.Combine(home, "prog.bas"), program);
                args += " " + Path.Combine(home, "prog.bas");
            }
            ProcessStartInfo info = new ProcessStartInfo("mono", Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "CalsaLio.exe") + " " + args);
            info.UseShellExecute = false;
            info.RedirectStandardInput = info.RedirectStandardOutput = info.RedirectStandardError = true;
            info.WorkingDirectory = home;
            info.EnvironmentVariables["HOME"] = home;
            if (culture != null) info.EnvironmentVariables["LC_ALL"] = culture;
            Process p = Process.Start(info);
            p.StandardInput.Write(input);
            // Closing input after the typed text lets any further read in the program find the end
            // of input.
            p.StandardInput.Close();
            // Both streams are drained asynchronously before waiting, so a full pipe cannot stall
            // the process; after 60 seconds the process is killed, and stdout comes before stderr
            // in the result.
            var err = p.StandardError.ReadToEndAsync();
            var output = p.StandardOutput.ReadToEndAsync();
            if (!p.WaitForExit(60000)) p.Kill();
            return (output.Result + err.Result).Replace("\r", "");
        }
    }
}

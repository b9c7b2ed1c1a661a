/*
 * Drives the CalsaLio interpreter through Basic.Run with a numbered program, console input, or
 * both, in a home directory from Basic.Home, then checks the captured output text and the files
 * left in that home. File, module and save tests run whole programs. Shell tests type backquoted
 * commands such as `list or `save between direct statements; each reply follows a "Ready > "
 * prompt, and the input ends with `quit. Read is the shared helper that pulls a written file back
 * for exact comparison.
 */
using System.IO;
using Xunit;

namespace CalsaLio.Tests
{
    /**
     * Files, modules, REM pragmas and shell commands in console mode, run as a user does.
     */
    public class FilesModulesShellTests
    {
        /// <summary>
        /// Carriage returns are stripped so that exact comparisons against \n-only literals hold
        /// whatever line endings the interpreter writes.
        /// </summary>
        static string Read(string home, string name)
        {
            return File.ReadAllText(Path.Combine(home, name)).Replace("\r", "");
        }

        [Fact]
        public void FilesAreWrittenReadStatedListedAndErased()
        {
            string home = Basic.Home();
            Directory.CreateDirectory(Path.Combine(home, "sub"));
            string output = Basic.Run("5 R = SHELL$(\"cd sub\") : M = MODULE()\n" +
                "10 H = OPEN(\"t.txt\", 14) : PUT H, \"one\" : MODULE M : PUT H, 2 : CLOSE H\n20 H = OPEN(\"t.txt\", 1)\n" +
                "30 IF EOF(H) = 1 THEN GOTO 50\n40 PRINT GET(H) : GOTO 30\n" +
                "50 CLOSE H : STATS \"t.txt\", S, N : PRINT S, N : STATS \".\", S, N : PRINT S\n" +
                "60 PRINT FILES$(\"*.txt\") : ERASE \"t.txt\" : PRINT FILES$(\"*.txt\")\n70 H = OPEN(\"t.txt\", 1)\n", "", home);
            Assert.Contains("one\n2\n[ 0, 1, 1, 0, 1, 0, 6 ]7\n[ 0, 1, 1, 1, 0, 0, 0 ]\n[ \"t.txt\" ]\n[  ]\n", output);
            Assert.Contains("Tried to access a non-existent file without specifying create mode", output);
        }

        [Fact]
        public void FileModesKeepTruncateCreateAndRefuseAsTheirFlagsSay()
        {
            string home = Basic.Home();
            // The output traces the modes: 6 writes "a"; 2 reads it back and writes "b" after it,
            // so the next mode-1 open reads a, b and EOF 1; 10 starts with EOF 1, so the old
            // content is gone, and leaves only "c".
            string output = Basic.Run(null,
                "H = OPEN(\"m.txt\", 6) : PUT H, \"a\" : CLOSE H\n" +
                "H = OPEN(\"m.txt\", 2) : PRINT GET(H) : PUT H, \"b\" : CLOSE H\n" +
                "H = OPEN(\"m.txt\", 1) : PRINT GET(H), GET(H), EOF(H) : CLOSE H\n" +
                "H = OPEN(\"m.txt\", 10) : PRINT EOF(H) : PUT H, \"c\" : CLOSE H\n" +
                "H = OPEN(\"m.txt\", 1) : PUT H, \"x\"\nH = OPEN(\"m.txt\", 3)\nH = OPEN(\"new.txt\", 2)\n`quit\n", home);
            Assert.Contains("Ready > a\nReady > ab1\nReady > 1\n", output);
            Assert.Equal("c\n", Read(home, "m.txt"));
            // PUT on a mode-1 handle is refused.
            Assert.Contains("Cannot write to a read-only file", output);
            Assert.Contains("Invalid file mode", output);
            Assert.Contains("Tried to access a non-existent file without specifying create mode", output);
            // Mode 2 on a missing file both reports an error and creates nothing.
            Assert.False(File.Exists(Path.Combine(home, "new.txt")));
        }

        [Fact]
        public void ModulesAreMadeLoadedRunInjectedSavedAndDeleted()
        {
            string home = Basic.Home();
            File.WriteAllText(Path.Combine(home, "lib.bas"), "10 PRINT \"lib10\"\n20 PRINT \"lib20\"\n");
            string output = Basic.Run(
                "10 M = MODULE() : N = MODULE(\"lib.bas\") : PRINT M, N\n20 MODULE N : MODULE N, 20\n" +
                "30 E$ = INJECT$(M, \"10 PRINT 7 * 6\") : PRINT \"[\" + E$ + \"]\" : MODULE M\n" +
                "40 PRINT INJECT$(M, \"20 PRINT 1 2\")\n50 SAVE M, \"saved.bas\" : LOAD 5, \"saved.bas\" : MODULE 5\n" +
                "60 PRINT MODULE(\"missing.bas\") : NEW 5 : MODULE 5\n", "", home);
            Assert.Contains("12\nlib10\nlib20\nlib20\n[]\n42\n[Syntax Error] Line:20", output);
            // MODULE on a missing file yields -1. After NEW 5 the id names no module; Statement:2
            // counts from 0, so PRINT is 0, NEW 5 is 1 and MODULE 5 is 2.
            Assert.Contains("42\n-1\n[Runtime Error] Line:60, Statement:2 No such module : Module 5", output);
            Assert.Equal("10 PRINT 7 * 6\n", Read(home, "saved.bas"));
        }

        [Fact]
        public void SaveAndLoadKeepTheProgramTextAsTyped()
        {
            string home = Basic.Home();
            // The double space after 20 must survive `save, `load, another `save, and a
            // program-level LOAD and SAVE through module 2. All three files must then match.
            Basic.Run(null, "10 PRINT \"x\"\n20  A(1) = 2\n`save a.bas\n`load a.bas\n`save b.bas\nLOAD 2, \"b.bas\" : SAVE 2, \"c.bas\"\n`quit\n", home);
            Assert.Equal("10 PRINT \"x\"\n20  A(1) = 2\n", Read(home, "a.bas"));
            Assert.Equal(Read(home, "a.bas"), Read(home, "b.bas"));
            Assert.Equal(Read(home, "a.bas"), Read(home, "c.bas"));
        }

        [Fact]
        public void PragmasActOnlyWhenSwitchedOn()
        {
            string program = "10 REM @@debug 1\n20 REM @@debug\n30 ' @@requires CLS CURSOR\n40 REM @@minver 0\n50 PRINT \"ok\"\n" +
                "60 REM @@debug 0\n70 REM @@requires graphics\n";
            string output = Basic.Run(program);
            Assert.Contains("Debug level: 1\n", output);
            Assert.Contains("ok\n", output);
            Assert.Contains("[Runtime Error] Line:70, Statement:0 A required feature is not supported by this console : graphics", output);
            // A @@minver above the running version stops the program before it runs.
            Assert.Contains("This version of CalsaLio is too low to run this program", Basic.Run("10 REM @@minver 99\n20 PRINT \"no\"\n"));
            output = Basic.Run(program, "", Basic.Home("bool default.pragmas = \"False\"\n"));
            Assert.DoesNotContain("Debug", output);
            Assert.DoesNotContain("Error", output);
        }

        [Fact]
        public void ShellCommandsEditLoadAndRunPrograms()
        {
            string home = Basic.Home();
            File.WriteAllText(Path.Combine(home, "m.bas"), "200 PRINT \"merged\"\n");
            // free.txt has no line numbers, for `freeload and `freerun.
            File.WriteAllText(Path.Combine(home, "free.txt"), "PRINT \"free\"\n");
            string output = Basic.Run(null,
                "`renum\n`edit 10\n10 PRINT \"ten\"\n20 DIM A(2) : A(1) = 2\n30 PRINT \"thirty\"\n`list 10-20\n`dlist 20\n`renum 100 10\n`delete 120\n`list\n" +
                "`save p.bas\n`new\n`list\n`load p.bas\n`merge m.bas\n`list\nRUN\n`run p.bas\n`freeload free.txt\n`list\n`freerun free.txt\n" +
                "`module\nM = MODULE(\"m.bas\")\n`module 1\n`module\n`module 9\nNEW\n10 PRINT 1\nRUN\n`quit\n", home);
            // `list prints lines as typed, while `dlist 20 prints the parsed statement with an
            // explicit LET and a spaced index.
            Assert.Contains("Ready > 10 PRINT \"ten\"\n20 DIM A(2) : A(1) = 2\nReady > 20 DIM A(2) : LET A( 1 ) = 2\n", output);
            // `renum on an empty program still prints its report headings, with no entries under
            // them.
            Assert.Contains("New line mapping\n----------------\n\nLines with GOTO\n", output);
            // `edit 10 before any line exists answers with an error.
            Assert.Contains("Ready >  => No such line number?\nReady > ", output);
            // `renum 100 10 starts at 100 in steps of 10: 10 becomes 100, 20 becomes 110 and 30
            // becomes 120, which `delete 120 then removes.
            Assert.Contains("Line 20 ---> 110\n", output);
            Assert.Contains("Ready > 100 PRINT \"ten\"\n110 DIM A(2) : A(1) = 2\nReady > Ready > Ready > Ready > Ready > Ready > " +
                "100 PRINT \"ten\"\n110 DIM A(2) : A(1) = 2\n200 PRINT \"merged\"\nReady > ten\nmerged\nReady > ten\nReady > Ready > 10 PRINT \"free\"\n" +
                "Ready > free\nReady > Current module: 0\nDescription   : free.txt\n", output);
            Assert.Contains("Current module: 1\nDescription   : m.bas\nReady >  => Module does not exist\nReady > Ready > Ready > 1\n", output);
        }

        [Fact]
        public void ShellCommandsShowAndSetTheEnvironment()
        {
            string home = Basic.Home();
            Directory.CreateDirectory(Path.Combine(home, "sub"));
            File.WriteAllText(Path.Combine(home, "lib.bas"), "10 PRINT \"lib\"\n");
            string output = Basic.Run(null, "10 PRINT \"p\"\n20 R = SHELL$(\"bogus\") : PRINT R(1)\n30 R = SHELL$(\"run lib.bas\") : PRINT \"no\"\nRUN\n" +
                "`files *.bas\n`ls l*\n`cd sub\n`path\n`cd ..\n`path\n`options set kept hello\n`options get kept\n" +
                "`options set gone x\n`options delete gone\n`options get gone\nX = 5\n`ns\n`diag names\n`reset names\n`ns\n`stats\n" +
                "`debug 2\n`debug\n`debug 0\n`refresh 30\n`refresh\n`help HEX\n`help\n`bogus\n`quit\n", home);
            // R(1) holds the error line. `files lists lib.bas with its attribute column.
            Assert.Contains("Ready > p\n => bogus is not a valid command\n\nlib\nReady > [    RW-] lib.bas\nReady > ", output);
            // `path shows the directory after each relative `cd. A deleted option reads back as No
            // such option.
            Assert.Contains("Ready > Ready > " + Path.Combine(home, "sub") + "\nReady > Ready > " + home + "\nReady > Ready > hello\n" +
                "Ready > Ready > Ready > No such option\n", output);
            Assert.Contains("  X :: INT := 5\n", output);
            // After `reset names, the name table shows only an empty level 0.
            Assert.Contains("Level 0\n  (empty)\n", output);
            // One line, from lib.bas, not the three typed ones.
            Assert.Contains("Number of lines             : 1\n", output);
            Assert.Contains("Debug level set to 2\n", output);
            // `refresh with no value reports the rate set just before.
            Assert.Contains("Ready > Ready > Ready > 30\nReady > HEX$(n) - integer n in hexadecimal\n", output);
            Assert.Contains("Interpreter Diagnostic Commands", output);
            Assert.Contains("Ready >  => bogus is not a valid command\nReady > ", output);
            Assert.DoesNotContain("\nno\n", output);
            // Options set at the console are written to the configuration file under home, typed
            // as string.
            Assert.Contains("string kept = \"hello\"", File.ReadAllText(Path.Combine(home, ".config", "calsalio.cfg")));
        }

        [Fact]
        public void ShellOutputRedirectedWithEitherFormGoesIntoTheFileOnly()
        {
            string home = Basic.Home();
            // Both the >file and > file spellings, on `list, on `help and through SHELL$, must
            // send the text to the file and not to the console.
            string output = Basic.Run(null, "10 PRINT 1\n`list >a.txt\n`list > b.txt\n`help HEX >c.txt\n" +
                "R = SHELL$(\"list >d.txt\") : PRINT \"[\" + R(0) + \"]\"\n`quit\n", home);
            Assert.Equal("10 PRINT 1\n", Read(home, "a.txt"));
            Assert.Equal("10 PRINT 1\n", Read(home, "b.txt"));
            Assert.Contains("HEX$(n) - integer n in hexadecimal", Read(home, "c.txt"));
            Assert.Equal("10 PRINT 1\n", Read(home, "d.txt"));
            Assert.DoesNotContain("10 PRINT", output);
            Assert.DoesNotContain("HEX$", output);
            // With its output redirected, SHELL$ returns an empty first element.
            Assert.Contains("[]", output);
        }
    }
}

/*
 * Runs BASIC source through Basic.Run and checks its text output. A program passed as the first
 * argument runs whole, while a null program with typed lines as the second argument goes through
 * the interactive prompt.
 */
using Xunit;

namespace CalsaLio.Tests
{
    public class InterpreterTests
    {
        [Fact]
        public void RunsAProgramFileGivenOnTheCommandLine()
        {
            // READ fills A(1) to A(3) with 1, 2, 3 from the DATA line, and the subroutine prints
            // SQ only for values above 1, so the output holds 2*2=4 and 3*3=9.
            string output = Basic.Run(
                "10 DIM A(4)\n20 DEFFN SQ(X) = X * X\n30 FOR I = 1 TO 3\n40 READ A(I)\n50 NEXT I\n" +
                "60 GOSUB 100\n70 END\n100 FOR I = 1 TO 3\n110 IF A(I) > 1 THEN PRINT SQ(A(I))\n120 NEXT I\n130 RETURN\n" +
                "200 DATA 1, 2, 3\n");
            Assert.Contains("4\n9\n", output);
            Assert.Contains("1\n2\n", Basic.Run("10 PRINT 1\n20   \n30 PRINT 2\n"));
        }

        [Fact]
        public void ReportsASyntaxErrorWithItsMessage()
        {
            string output = Basic.Run("10 PRINT \"unclosed\n");
            Assert.Contains("String literal does not have a closing double quote", output);
            // CURSOR with one argument fails for too few parameters, while LOAD and SAVE fail at
            // end of line; each error names its own line.
            output = Basic.Run("10 CURSOR 1\n20 LOAD 1\n30 SAVE 1\n");
            Assert.Contains("Line:10, Statement:0 : Unexpected end of statement - additional parameters expected", output);
            Assert.Contains("Line:20, Statement:0 : Unexpected end of line found during parsing", output);
            Assert.Contains("Line:30, Statement:0 : Unexpected end of line found during parsing", output);
        }

        [Fact]
        public void RunsTypedLines()
        {
            string output = Basic.Run(null, "PRINT 1+2\n10 PRINT \"A\"\nRUN\n`quit\n");
            Assert.Contains("Ready > 3", output);
            Assert.Contains("A", output);
            // A fresh prompt follows the immediate result, so the output ends with it.
            Assert.EndsWith("Ready > 3\nReady > ", Basic.Run(null, "PRINT 1+2\n"));
            // INPUT prompts with "? " and the output stops there once the typed lines run out.
            Assert.EndsWith("Ready > ? ", Basic.Run(null, "10 INPUT A\nRUN\n"));
        }
    }
}

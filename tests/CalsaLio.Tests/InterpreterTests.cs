using Xunit;

namespace CalsaLio.Tests
{
    public class InterpreterTests
    {
        [Fact]
        public void RunsAProgramFileGivenOnTheCommandLine()
        {
            string output = Basic.Run(
                "10 DIM A(4)\n20 DEFFN SQ(X) = X * X\n30 FOR I = 1 TO 3\n40 READ A(I)\n50 NEXT I\n" +
                "60 GOSUB 100\n70 END\n100 FOR I = 1 TO 3\n110 IF A(I) > 1 THEN PRINT SQ(A(I))\n120 NEXT I\n130 RETURN\n" +
                "200 DATA 1, 2, 3\n");
            Assert.Contains("4\n9\n", output);
        }

        [Fact]
        public void ReportsASyntaxErrorWithItsMessage()
        {
            string output = Basic.Run("10 PRINT \"unclosed\n");
            Assert.Contains("String literal does not have a closing double quote", output);
        }

        [Fact]
        public void RunsTypedLines()
        {
            string output = Basic.Run(null, "PRINT 1+2\n10 PRINT \"A\"\nRUN\n`quit\n");
            Assert.Contains("Ready > 3", output);
            Assert.Contains("A", output);
        }
    }
}

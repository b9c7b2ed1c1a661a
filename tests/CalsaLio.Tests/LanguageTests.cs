/*
 * Runs BASIC programs through Basic.Run and checks exact fragments of the printed output, covering
 * control flow, variables and arrays, DATA and INPUT, built-in functions, error traps, scopes and
 * RESTORE. Tests that pass a null program feed typed lines, so RUN, CONT and backquote commands go
 * through the prompt. The checks that "no" never appears show that skipped branches and lines
 * passed over by jumps do not run.
 */
using Xunit;

namespace CalsaLio.Tests
{
    /**
     * The BASIC language in console mode, run as a user does (program files and typed lines).
     */
    public class LanguageTests
    {
        [Fact]
        public void ControlFlowJumpsLoopsStopsAndRuns()
        {
            string output = Basic.Run(null,
                "10 GOSUB 100\n20 ON 1 GOTO [900, 30]\n30 T = [200] : ON 0 GOSUB T : GOTO SKIP\n40 PRINT \"no\"\n50 LABEL SKIP\n" +
                "60 FOR I = 1 TO 7 STEP 3 : PRINT I, \" \"; : NEXT I : PRINT\n" +
                "70 FOR X = 0.5 TO 2.5 : PRINT X, \" \"; : NEXT X : PRINT\n" +
                "80 IF I > 9 THEN PRINT \"I=\", I : PRINT \"then\"\n85 IF I < 9 THEN PRINT \"no\" : PRINT \"no\"\n" +
                "90 STOP\n95 PRINT \"cont\" : END\n97 PRINT \"run97\" : END\n100 PRINT \"sub\" : RETURN\n" +
                "200 GOSUB 300 : PRINT \"no\"\n210 PRINT \"no\"\n300 POP : PRINT \"popped\" : RETURN\n900 PRINT \"no\"\n" +
                "RUN\nCONT\nRUN 97\n`quit\n");
            // Without STEP the float loop counts by 1: 0.5, 1.5, 2.5.
            Assert.Contains("sub\npopped\n1 4 7 \n0.5 1.5 2.5 \nI=10\nthen\n** STOPPED **\nReady > cont\nReady > run97\n", output);
            Assert.DoesNotContain("no\n", output);
            Assert.DoesNotContain("Error", output);
        }

        [Fact]
        public void VariablesArraysFunctionsAndReferences()
        {
            // DIM with no values shows the default type for each suffix: INT, FLOAT, STRING.
            // L(1)(0) indexes the nested list and gives 2. ARRAYINFO leaves [ 2, 3 ] in D and 2 in
            // C. The @ arguments let PROJECT place 42 in R and "s" in Q$, printed as 42s. CLEAR A
            // removes only A, so TYPEOF$(B) still works and PRINT A fails at statement 2, since
            // statements count from 0.
            string output = Basic.Run(null,
                "10 LET A = 5 : B = A * 2 : DIM I, F#, S$, M(2, 3), N$(2)\n" +
                "20 PRINT A, \" \", B, \" \", TYPEOF$(I), \" \", TYPEOF$(F), \" \", TYPEOF$(S$), \" \", ELEMENTTYPE$(M), \" \", ELEMENTTYPE$(N$)\n" +
                "30 M(1, 2) = 7 : N$(1) = \"hi\" : L = [1, [2, 3]] : PRINT M(1, 2), N$(1), L(1)(0), \" \", L\n" +
                "40 DEFFN ADD(X, Y) = X + Y : PRINT ADD(2, 5)\n50 ARRAYINFO M, D, C : PRINT D, \" \", C\n60 VOID ADD(1, 1), 2\n" +
                "70 Q$ = \"\" : VOID PROJECT(@R, @Q$, 42) : VOID PROJECT(@R, @Q$, \"s\") : PRINT R, Q$\n" +
                "80 CLEAR A : PRINT TYPEOF$(B) : PRINT A\nRUN\n`dlist 30\n`quit\n");
            Assert.Contains("5 10 INT FLOAT STRING INT STRING\n7hi2 [ 1, [ 2, 3 ] ]\n7\n[ 2, 3 ] 2\n42s\nINT\n" +
                "[Runtime Error] Line:80, Statement:2 Reference to undefined identifier : A\n", output);
            // `dlist shows the stored line with LET added and the spacing normalised.
            Assert.Contains("30 LET M( 1, 2 ) = 7 : LET N$( 1 ) = \"hi\"", output);
            // An array literal can be indexed at once: element (1, 0) of [[1, 2], [3, 4]] is 3.
            Assert.Contains("3\n", Basic.Run("10 PRINT [[1, 2], [3, 4]](1, 0)\n"));
        }

        [Fact]
        public void DataInputPrintAndTextConsole()
        {
            // The second argument answers the INPUTs: Bob for N$ and 21 for V, printed doubled as
            // 42. INPUT with a prompt prints "Name? " and then "? ". The trailing semicolon keeps
            // "!" on the same line.
            string output = Basic.Run(
                "10 READ A, B$ : PRINT A, B$\n20 INPUT \"Name? \", N$ : INPUT V : PRINT \"Hi \", N$, \" \", V * 2;\n" +
                "30 PRINT ; : PRINT \"!\"\n40 CLS : CURSOR 0, 0 : PRINT TYPEOF$(DIMENSIONS(-1)), \" \", TYPEOF$(INKEY$(-1))\n" +
                "50 DATA 3, \"x\"\n", "Bob\n21\n");
            Assert.Contains("3x\nName? ? Hi Bob 42!\nARRAY STRING\n", output);
            // Under a German locale, typed input and VAL still read a dot as the decimal point,
            // and printed numbers keep the dot. The quoted answer keeps its comma.
            Assert.Contains("Bob, Jr 2.5 5 2.5 3 [ 1.5 ]\n", Basic.Run("10 INPUT N$, V : PRINT N$, \" \", V, \" \", VAL(\"2.5\") * 2, \" \", STR$(V), \" \", 1.5 * 2, \" \", [1.5]\n",
                "\"Bob, Jr\", 2.5\n", culture: "de_DE.UTF-8"));
        }

        [Fact]
        public void StringAndMathsFunctions()
        {
            // MID$ counts from 1, so MID$("abcdef", 2, 3) is "bcd". FORMAT$(42, 5, 2) pads to five
            // places, as "   42".
            string output = Basic.Run(
                "10 PRINT STR$(42), CHR$(65), VAL(\"12\") + 1, MID$(\"abcdef\", 2, 3), LEFT$(\"abc\", 2), RIGHT$(\"abc\", 2), LEN(\"abcd\"), ASC(\"A\")\n" +
                "20 PRINT UPPER$(\"aB\"), LOWER$(\"aB\"), CONTAINS(\"hello\", \"ell\"), MATCHES(\"abc\", \"a.c\"), \"[\", FORMAT$(42, 5, 2), \"]\"\n" +
                "30 PRINT HEX$(255), OCT$(8), BIN$(5), \"[\", TRIM$(\"  x  \"), \"]\", SPLIT$(\",\", \"a,b\"), KEYTOCHAR$(\"VK_A\"), CHARTOKEY$(\"A\")\n" +
                "40 PRINT ABS(-3), INT(3.7), FLOAT(3) / 2, ROUND(3.5), SGN(-5), SQR(16.0), LN(1.0), EXP(0.0), LOG(100.0)\n" +
                "50 PRINT SIN(0.0), COS(0.0), TAN(0.0), ASIN(0.0), ACOS(1.0), ATAN(0.0), DEG(PI), RAD(0.0), \" \", PI\n" +
                "60 R = RND(10) : IF R >= 0.0 AND R < 10.0 AND LEN(TIME$) > 10 THEN PRINT \"rnd time\"\n");
            Assert.Contains("42A13bcdabbc465\nABab11[   42]\nff10101[x][ \"a\", \"b\" ]AVK_A\n331.54-14012\n" +
                "0100001800 3.141593\nrnd time\n", output);
        }

        [Fact]
        public void RuntimeErrorShowsItsMessageLineAndCaretAndErrorTrapsIt()
        {
            string output = Basic.Run(
                "10 ERROR 100\n20 X = Y + 1\n30 END\n100 E = ERROR : PRINT \"trapped \", E, \" \", ERROR$(E), \" \", ERROR()\n" +
                "110 ERROR 200 : ERROR 0\n120 Q = NOPE\n200 PRINT \"no\"\n");
            Assert.Contains("trapped 199 Reference to undefined identifier -1\n" +
                "[Runtime Error] Line:120, Statement:0 Reference to undefined identifier : NOPE\n120  Q = NOPE\n    ^^^^^^^^^\n", output);
            Assert.DoesNotContain("no\n", output);
            Assert.Contains("[Runtime Error] Line:20, Statement:0 Unable to locate requested line number : Line = 15\n20  GOTO 15\n", Basic.Run("10 PRINT 1\n20 GOTO 15\n30 END\n"));
        }

        [Fact]
        public void ErrorTrapReturnsFromGosubAndIsUsedOnce()
        {
            string output = Basic.Run(
                "10 ERROR 100 : GOSUB 50\n20 ERROR 110 : Z = [1, 2] : Z(5) = 1\n30 END\n50 A$ = 1\n60 PRINT \"no\"\n" +
                "100 PRINT \"e1 \", ERROR : RETURN\n110 PRINT \"e2 \", ERROR : Z = \"x\"\n");
            Assert.Contains("e1 189\ne2 113\n[Runtime Error] Line:110, Statement:1 Only string variables", output);
            Assert.DoesNotContain("no\n", output);
        }

        [Fact]
        public void ScopesHideOuterNamesAndClearOnlyTheInnermost()
        {
            // The DEFFN parameter X hides the global X, so F(10)=15 and X stays 1. SCOPE() reports
            // the depth. CLEAR at depth 2 empties only that scope, so Y shows the 7 from depth 1.
            // DESCOPE three times ends at depth 0 with Y=5, and Z, set inside a discarded scope,
            // is gone.
            string output = Basic.Run(
                "10 X = 1 : Y = 5 : DEFFN F(X) = X + Y\n20 PRINT F(10), \" \", X\n" +
                "30 SCOPE : Y = 7 : Z = 3 : PRINT Y, \" \", X, \" \", SCOPE()\n" +
                "40 SCOPE : Y = 9 : CLEAR : PRINT Y, \" \", SCOPE() : DESCOPE\n" +
                "50 DESCOPE : DESCOPE : PRINT Y, \" \", SCOPE()\n60 PRINT Z\n");
            Assert.Contains("15 1\n7 1 1\n7 2\n5 0\n[Runtime Error] Line:60, Statement:0 Reference to undefined identifier : Z\n", output);
        }

        [Fact]
        public void DataIsReadInLineOrderAndRestoreMovesTheReadPosition()
        {
            string output = Basic.Run(
                "5 DATA 1, \"two\"\n10 READ A, B$, C, D : PRINT A, B$, C(1), D\n20 RESTORE 95 : READ E : PRINT E\n" +
                "30 RESTORE : READ F : PRINT F\n40 ERROR 60 : RESTORE 30\n50 END\n" +
                "60 PRINT ERROR : RESTORE 95 : READ G : READ H\n90 DATA [5, 6]\n95 DATA 4\n");
            Assert.Contains("1two64\n4\n1\n", output);
            Assert.Contains("\n[Runtime Error] Line:60, Statement:3 Data heap is empty - cannot read anything\n", output);
            Assert.DoesNotContain("Line:40", output);
        }
    }
}

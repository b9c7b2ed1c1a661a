namespace CalsaLio
{
    /**
     * The console the interpreter prints to, reads from and edits with.
     * Implemented by the Interpreter itself (plain standard input/output)
     * and by the ConsoleFull, ConsoleLite and ConsoleMicro windows.
     */
    public interface TorlafenBasicIO
    {
        /** write text as it is (no newline is added) */
        void printText(string str);

        /** write diagnostic text as it is */
        void printDebug(string str);

        /** write error text as it is */
        void printError(string str);

        /** block for one line, returned without its newline; null if nothing was read */
        string readLine();

        /** clear the text console */
        void clearScreen();

        /** move the text cursor to column x, row y (0 based) */
        void setCursor(int x, int y);

        /** scroll up n lines (down when n is negative) */
        void scroll(int n);

        /** number of text columns */
        int columns();

        /** number of text rows */
        int rows();

        /** block for one key; returns its key sequence ("VK_A", "SHIFT VK_A"), null on Escape or Break */
        string waitForKeyPress();

        /** set the escape and break flags */
        void setUserInterrupts(bool esc, bool brk);

        bool isEscapePressed();

        void resetEscapePressed();

        bool isBreakPressed();

        void resetBreakPressed();

        /** edit one program line ("n text"); null = cancelled */
        string editLine(string str);

        /** edit the whole program text; null or unchanged text = cancelled */
        string editProgram(string str);

        /** whether the console supports a feature: CLS, INKEY$, CURSOR, SCROLL, DIMENSIONS */
        bool supports(string str);

        /** the interpreter that uses this console */
        void setInterpreter(Interpreter parent);

        /** save state before the program exits */
        void prepareToExit();

        /** the glyph of character code was changed (called by CharManager) */
        void charChanged(int code);
    }
}

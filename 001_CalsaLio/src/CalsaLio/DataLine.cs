namespace CalsaLio
{
    /**
     * One DATA line of the DATA heap (see DataQueue): the line number and
     * the values of its DATA statement(s), in order.
     */
    public class DataLine
    {
        // the line number of the DATA statement
        public int lineNumber;

        // the literal values of the line
        public Value[] data;
    }
}

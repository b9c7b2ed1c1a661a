namespace RenroNor {
    /**
     * A source of characters for the Tokeniser.
     * Callers check End before getch and peekch.
     */
    public abstract class StreamSource {
        /** True when no characters are left. */
        public abstract bool End { get; }

        /** Returns the next character and moves past it. */
        public abstract char getch();

        /** Returns the next character without moving past it. */
        public abstract char peekch();

        /// <summary>
        /// Releases whatever the source reads from; called by Tokeniser.close.
        /// </summary>
        public abstract void close();
    }
}

namespace RenroNor {
    /**
     * A window or console that Output can write its messages to.
     * The text is printed exactly as given.
     */
    public interface OutputInterface {
        void printText(string str);
        void printError(string str);
        void printDebug(string str);
        /// <summary>
        /// Output writes to this only while Visible is true.
        /// </summary>
        bool Visible { get; set; }
    }
}

namespace RenroNor {
    /**
     * A window that saves its position and size and sets them up again.
     */
    public interface PersistableStateInterface {
        void persistWindowState();
        void setupWindowState();
    }
}

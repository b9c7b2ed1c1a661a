namespace CalsaLio
{
    /**
     * One entry of the ScreenTable: a screen id and its window.
     */
    public class ScreenMap
    {
        public int id;
        public GraphicsScreen screen;
    }
}

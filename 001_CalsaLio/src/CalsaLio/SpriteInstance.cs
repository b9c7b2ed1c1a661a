namespace CalsaLio
{
    /**
     * A sprite placed on one layer of a SpriteManager.
     */
    public class SpriteInstance
    {
        /// <summary>
        /// Held by reference, so several sprites can point at one Bitmap object.
        /// </summary>
        public System.Drawing.Bitmap spriteImage;
        public int x;
        public int y;
    }
}

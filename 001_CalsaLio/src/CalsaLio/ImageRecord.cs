namespace CalsaLio
{
    /**
     * An image loaded by PATTERN B# (bitmap) or PATTERN S# (sprite).
     */
    public class ImageRecord
    {
        public int id;                          // table index
        public string filename;                 // file it was loaded from
        public System.Drawing.Bitmap bitmap;    // the image
        public bool isSprite;                   // loaded as a sprite
        public bool isTransparent;              // transparencyColor is drawn transparent
        public int transparencyColor;           // ARGB of the transparent colour
    }
}

/*
 * Keeps at most one sprite per numbered layer in a fixed array indexed by layer number and draws
 * them in layer order. setSprite creates a slot's SpriteInstance the first time that layer is used
 * and reuses it afterwards. removeLayer empties a slot. spriteCount tracks how many slots are
 * filled, so redrawAll can return early when none are.
 */
using System.Drawing;

namespace CalsaLio
{
    /// <summary>
    /// Keeps sprites on numbered layers and draws them in layer order.
    /// </summary>
    public class SpriteManager
    {
        private SpriteInstance[] spriteLayers;
        private int numLayers;
        /// <summary>
        /// spriteCount must equal the number of non-null slots; setSprite raises it only when it
        /// fills an empty slot, and removeLayer lowers it only when it empties a filled one.
        /// </summary>
        private int spriteCount;

        //---------------------------------------------------------------------
        // Constructors
        //---------------------------------------------------------------------

        public SpriteManager()
        {
            // With the default of 32, valid layers are 0 through 31.
            numLayers = 32;
            spriteLayers = new SpriteInstance[numLayers];
            // Clearing here sets the count to zero along with the slots.
            clearAll();
        } // end constructor

        public SpriteManager(int numLayers)
        {
            this.numLayers = numLayers;
            spriteLayers = new SpriteInstance[numLayers];
            clearAll();
        } // end constructor

        //---------------------------------------------------------------------
        // clear all 
        //---------------------------------------------------------------------

        public void clearAll()
        {
            for (int i = 0; i < spriteLayers.Length; i++)
                spriteLayers[i] = null;

            spriteCount = 0;
        } // end clearAll

        //---------------------------------------------------------------------
        // set sprite 
        //---------------------------------------------------------------------

        public void setSprite(Bitmap sprite, int x, int y, int layer)
        {
            // Env.error is called with code 101 and the failing values when the layer falls
            // outside 0..numLayers-1.
            if (layer >= numLayers || layer < 0)
                Env.error(101, "x = " + x + " y = " + y + " layer = " + layer + " numLayers = " + numLayers);

            SpriteInstance sp = spriteLayers[layer];

            // Setting a layer that is already used overwrites its image and position in place, so
            // the count goes up only for a new slot.
            if (sp==null)
            {
                sp = new SpriteInstance();
                spriteCount++;
                spriteLayers[layer] = sp;
            }

            sp.spriteImage = sprite;
            sp.x = x;
            sp.y = y;
            sp.spriteImage = sprite;
        } // end setSprite

        //---------------------------------------------------------------------
        // remove layer 
        //---------------------------------------------------------------------

        public void removeLayer(int layer)
        {
            if (layer >= numLayers || layer < 0)
                Env.error(101, " layer = " + layer + " numLayers = " + numLayers);

            // Removing an empty layer leaves the count unchanged, so repeated removals stay
            // balanced.
            if (spriteLayers[layer]!=null)
                spriteCount--;

            spriteLayers[layer] = null;
        } // end removeLayer

        //---------------------------------------------------------------------
        // redraw all 
        //---------------------------------------------------------------------

        public void redrawAll(Graphics g)
        {
            if (spriteCount == 0)
                return;

            // Lower layer numbers are drawn first, so later and higher layers are painted over
            // them where they overlap.
            for (int i = 0; i < spriteLayers.Length; i++)
                if (spriteLayers[i] != null)
                    g.DrawImageUnscaled(spriteLayers[i].spriteImage, spriteLayers[i].x, spriteLayers[i].y);
        } // end redrawAll
    } // end class
}

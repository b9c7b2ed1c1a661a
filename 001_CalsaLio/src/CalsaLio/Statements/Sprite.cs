/*
 * Represents a SPRITE statement carrying five expressions: screen id, sprite id, x, y and layer.
 * It renders them in that order after "SPRITE ", separated by commas, using each expression's
 * infix text.
 */
using CalsaLio.Expressions;

namespace CalsaLio.Statements
{
	public class Sprite : LineUnit
	{
        Expression screenId;
        Expression spriteId;
        Expression x;
        Expression y;
        Expression layer;

        public Expression ScreenId
        {
            get { return screenId; }
            set { screenId = value; }
        }

        public Expression SpriteId
        {
            get { return spriteId; }
            set { spriteId = value; }
        }

        public Expression X
        {
            get { return x; }
            set { x = value; }
        }

        public Expression Y
        {
            get { return y; }
            set { y = value; }
        }

        public Expression Layer
        {
            get { return layer; }
            set { layer = value; }
        }

		/// <summary>
		/// Leaves all five expressions null; they must be filled through the properties before
		/// toString is used.
		/// </summary>
		public Sprite( )
		{
            base.setPrimaryOp( Op.SPRITE_TOKEN );

            screenId = null;
            spriteId = null;
            x = null;
            y = null;
            layer = null;
		}

        public Sprite( Expression screenId, Expression spriteId, Expression x, 
            Expression y, Expression layer )
		{
            base.setPrimaryOp( Op.SPRITE_TOKEN );

            this.screenId = screenId;
            this.spriteId = spriteId;
            this.x = x;
            this.y = y;
            this.layer = layer;
		}
		
		/// <summary>
		/// Calls toString on all five expressions, so none of them may be null at this point.
		/// </summary>
		public override string toString()
		{
            return "SPRITE " + screenId.toString() + ", " + spriteId.toString() + 
                ", " + x.toString() + ", " + y.toString() + ", " + layer.toString();
		}
	}
}

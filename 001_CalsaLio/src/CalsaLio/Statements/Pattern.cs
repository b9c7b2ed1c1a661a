/*
 * Holds a PATTERN statement: a kind code, an id expression, the pattern data and, for sprites
 * only, a transparency expression. toString renders these back as source text.
 */
namespace CalsaLio.Statements
{
    // PATTERN S|C #n, [id], imageFilespec
    public class Pattern : LineUnit
    {
        
		/// <summary>
		/// Kind codes stored in PatternType and matched by toString, which writes them as S, C and
		/// B.
		/// </summary>
		public static int SPRITE_PATTERN = 1;
		public static int CHAR_PATTERN   = 2;
		public static int BITMAP_PATTERN = 3;
		// --------------------------------------------------
		// Properties
		private int type;
		public int PatternType
		{
			get { return type; }
			set { this.type = value; }
		}

		private Expressions.Expression id;
		public Expressions.Expression Id
		{
		    get { return id; }
		    set { this.id = value; }
		}

		private Expressions.Expression patternData;
		public Expressions.Expression PatternData
		{
		    get { return patternData; }
		    set { this.patternData = value; }
		}

		private Expressions.Expression transparency;
		public Expressions.Expression Transparency
		{
		    get { return transparency; }
		    set { this.transparency = value; }
		}
		// --------------------------------------------------

		// Constructors
		public Pattern()
		{
			setPrimaryOp(Op.PATTERN_TOKEN);
			// -1 matches none of the kind codes, so a statement built this way renders as
			// "<PATTERN UNDEFINED>" until PatternType is set.
			this.type = -1;
			this.id = null;
			this.patternData = null;
			this.transparency = null;
		}

		public Pattern(int type, Expressions.Expression id, Expressions.Expression patternData, Expressions.Expression transparency)
		{
			setPrimaryOp(Op.PATTERN_TOKEN);
			this.type = type;
			this.id = id;
			this.patternData = patternData;
			this.transparency = transparency;
		}
		// --------------------------------------------------

		public override string toString()
		{
			string result = "PATTERN ";
			if(type == SPRITE_PATTERN)
			{
				// Only the sprite form writes the transparency expression, which must be non-null
				// here; the id and data are dereferenced in every branch.
				result = result + "S # " + id.toString() + ", " + patternData.toString() + ", " + transparency.toString();
			}
			else if(type == CHAR_PATTERN)
			{
				result = result + "C # " + id.toString() + ", " + patternData.toString();
			}
			else if(type == BITMAP_PATTERN)
			{
				result = result + "B # " + id.toString() + ", " + patternData.toString();
			}
			else
			{
				return "<PATTERN UNDEFINED>";
			}

			return result;
		}
	}
}

/*
 * Holds a CLS statement with an optional screen expression and renders it back as source text,
 * giving "CLS" alone when the expression is null.
 */
namespace CalsaLio.Statements
{
    public class Cls : LineUnit
    {
		// --------------------------------------------------
		// Properties
		private Expressions.Expression screen;
		public Expressions.Expression Screen
		{
		    get { return screen; }
		    set { this.screen = value; }
		}
		// --------------------------------------------------

		// Constructors
		public Cls()
		{
			setPrimaryOp(Op.CLS_TOKEN);
			this.screen = null;
		}

		public Cls(Expressions.Expression screen)
		{
			setPrimaryOp(Op.CLS_TOKEN);
			this.screen = screen;
		}
		// --------------------------------------------------

		public override string toString()
		{
			string str = "CLS";
			// Null stands for the form with no argument, as left by the parameterless constructor.
			if(screen != null)
				str = str + " " + screen.toString();
			return str;
		}
	}
}

/*
 * Holds an ON ... GOTO or ON ... GOSUB statement: the selector expression, the expression holding
 * the target line numbers, and a flag that chooses GOSUB over GOTO.
 */
namespace CalsaLio.Statements
{
	// ON expression GOTO|GOSUB lineNumberArray
    public class On : LineUnit
    {
		// --------------------------------------------------
		// Properties
		private Expressions.Expression expression;
		public Expressions.Expression Expression
		{
		    get { return expression; }
		    set { this.expression = value; }
		}

		private Expressions.Expression targetArray;
		public Expressions.Expression TargetArray
		{
		    get { return targetArray; }
		    set { this.targetArray = value; }
		}

		private bool isGosubFlag;
		public bool IsGosubFlag
		{
		    get { return isGosubFlag; }
		    set { this.isGosubFlag = value; }
		}
		// --------------------------------------------------

		// Constructors
		public On(Expressions.Expression expression, Expressions.Expression targetArray, bool isGosubFlag)
		{
			setPrimaryOp(Op.ON_TOKEN);
			this.expression = expression;
			this.targetArray = targetArray;
			this.isGosubFlag = isGosubFlag;
		}

		public On()
		{
			setPrimaryOp(Op.ON_TOKEN);
			// Defaults to GOTO with both expressions null; toString dereferences both, so they
			// must be set before it is called.
			this.isGosubFlag = false;
			this.expression = null;
			this.targetArray = null;
		}
		// --------------------------------------------------

		public override string toString()
		{
			string str = "ON " + expression.toString() + " ";
			// The prefix ends in a space and the keyword starts with one, so the text reads like
			// "ON X  GOTO T", with a double gap before the keyword.
			if(isGosubFlag) str = str + " GOSUB ";
			else str = str + " GOTO ";
			str = str + targetArray.toString();
			return str;
		}

    }
}

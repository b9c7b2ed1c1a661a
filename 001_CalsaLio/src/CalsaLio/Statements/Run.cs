/*
 * Holds a RUN statement with an optional line-number expression and renders it as source text.
 */
namespace CalsaLio.Statements
{
	// RUN [lineNumber]
    public class Run : LineUnit
    {
		// --------------------------------------------------
		// Properties
		private Expressions.Expression lineNumber;
		public Expressions.Expression LineNumber
		{
		    get { return lineNumber; }
		    set { this.lineNumber = value; }
		}
		// --------------------------------------------------

		// Constructors
		public Run()
		{
			setPrimaryOp(Op.RUN_TOKEN);
			this.lineNumber = null;
		}

		public Run(Expressions.Expression lineNumber)
		{
			setPrimaryOp(Op.RUN_TOKEN);
			this.lineNumber = lineNumber;
		}
		// --------------------------------------------------

		public override string toString()
		{
			// A null line number, the parameterless constructor's default, renders as bare "RUN".
			if(lineNumber == null) return "RUN";
			else return "RUN " + lineNumber.toString();
		}
	}
}

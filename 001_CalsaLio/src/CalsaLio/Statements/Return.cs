/*
 * Represents an operandless RETURN statement, tagged with RETURN_TOKEN and rendered as "RETURN".
 */
namespace CalsaLio.Statements
{
	public class Return : LineUnit
	{
        public Return()
        {
            base.setPrimaryOp( Op.RETURN_TOKEN );
        }
		
		public override string toString()
		{
            return "RETURN";
		}
	}
}

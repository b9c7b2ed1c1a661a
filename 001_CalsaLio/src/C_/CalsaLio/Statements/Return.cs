namespace CalsaLio.Statements
{
	public class Return : LineUnit
	{
        public Return()
        {
            base.setPrimaryOp( 5 );
        }
		
		public override string toString()
		{
            return "RETURN";
		}
	}
}

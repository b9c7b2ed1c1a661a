namespace CalsaLio.Statements
{
    /**
     * the POP statement - drops one GOSUB return address
     */
    public class Pop : LineUnit
    {
        public Pop()
        {
            // POP takes no arguments, so the op token alone identifies it.
            base.setPrimaryOp(Op.POP_TOKEN);
        }

        public override string toString()
        {
            return "POP";
        }
    }
}

/*
 * Represents a DIM statement holding a list of declarations, rendered as "DIM " followed by each
 * declaration's text separated by ", ".
 */
using System.Collections.Generic;
using System.Linq;

namespace CalsaLio.Statements
{
	public class Dim : LineUnit
	{
        LinkedList<Declaration> declarations;

        public LinkedList<Declaration> Declarations
        {
            get { return declarations; }
            set { declarations = value; }
        }
		
		public Dim( )
		{
            declarations = null;
            base.setPrimaryOp( Op.DIM_TOKEN );
		}

        public Dim( LinkedList<Declaration> declarations )
        {
            base.setPrimaryOp( Op.DIM_TOKEN );
            this.declarations = declarations;
        }
		
		/// <summary>
		/// Reads declarations directly, so after the parameterless constructor the list must be set
		/// through Declarations before this is called; an empty list gives "DIM ".
		/// </summary>
		public override string toString()
		{ 
            string str = "DIM ";
            for (int i = 0; i < declarations.Count; i++)
            {
                str = str +  declarations.ElementAt( i ).toString();
                if (i < declarations.Count - 1)
                    str = str + ", ";
            }

            return str;
		}
	}
}

using System.Linq;
using CalsaLio.Expressions;

namespace CalsaLio.Statements
{
    /**
     * One item of a DIM statement: a name (with its '$' or '#' suffix),
     * its type code (Value.Integer, Value.Float, Value.String, or
     * Value.Array for an array) and, for an array, its dimensions.
     * Not a LineUnit - it is an element of Dim.Declarations.
     */
    public class Declaration
    {
        private string name;
        private int variableType;
        /// <summary>
        /// Null marks a scalar and non-null an array; only this null test tells them apart.
        /// </summary>
        private Expression[] dimensions;

        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        public int VariableType
        {
            get { return variableType; }
            set { variableType = value; }
        }

        // the dimension expressions, null for a scalar
        public Expression[] Dimensions
        {
            get { return dimensions; }
        }

        /// <summary>
        /// This builds an empty item with a null name, type code 0 and no dimensions. Name and
        /// VariableType are set later through the setters, but Dimensions has no setter.
        /// </summary>
        public Declaration()
        {
            name = null;
            variableType = 0;
            dimensions = null;
        }

        public Declaration(string name, int variableType, Expression[] dimensions)
        {
            this.name = name;
            this.variableType = variableType;
            this.dimensions = dimensions;
        }

        /// <summary>
        /// This does not override anything; Dim.toString calls it for each item. Name A with
        /// dimensions 3 and 4 gives "A(3, 4)", and a scalar gives just the name.
        /// </summary>
        public string toString()
        {
            if (dimensions == null)
                return name;

            string str = name + "(";
            for (int i = 0; i < dimensions.Length; i++)
            {
                str = str + dimensions[i].toString();
                if (i < dimensions.Length - 1)
                    str = str + ", ";
            }

            return str + ")";
        }
    }
}

using System;
using CalsaLio;
using CalsaLio.Expressions;

namespace CalsaLio.Statements
{
    /**
     * the ARRAYINFO statement class - ARRAYINFO array, dimsVar, countVar
     * stores the dimensions of the array in dimsVar and their number in
     * countVar - child class of LineUnit
     */
    public class ArrayInfo : LineUnit
    {
        // the array expression
        private Expression array;
        /// <summary>
        /// Read-only access: all three operands are fixed by the constructor.
        /// </summary>
        public Expression Array
        {
            get { return this.array; }
        }

        // the variable that receives the dimensions
        private Expression dimensionVector;
        public Expression DimensionVector
        {
            get { return this.dimensionVector; }
        }

        // the variable that receives the number of dimensions
        private Expression numDimensions;
        public Expression NumDimensions
        {
            get { return this.numDimensions; }
        }

        /**
         * constructor which specifies the parameters
         * @param Expression array - the array
         * @param Expression dimensionVector - the variable for the dimensions
         * @param Expression numDimensions - the variable for the number of dimensions
         */
        public ArrayInfo(Expression array, Expression dimensionVector, Expression numDimensions)
        {
            // The primary op marks this unit as ARRAYINFO for code that dispatches on the
            // statement token.
            this.setPrimaryOp(Op.ARRAYINFO_TOKEN);
            this.array = array;
            this.dimensionVector = dimensionVector;
            this.numDimensions = numDimensions;
        }

        // toString
        public override string toString()
        {
            // Rebuilds the statement in source order: array, dimension variable, count variable.
            // All three must be non-null, or this throws NullReferenceException.
            return "ARRAYINFO " + array.toString() + ", " + dimensionVector.toString() +
                ", " + numDimensions.toString();
        }
    }
}

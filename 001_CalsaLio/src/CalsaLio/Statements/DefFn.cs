using System;
using System.Collections.Generic;
using System.Linq;
using CalsaLio;
using CalsaLio.Expressions;

namespace CalsaLio.Statements
{
    /**
     * the DEFFN statement class - DEFFN name(p1, p2, ...) = expr.
     * Running it stores the unit itself in a Value (a lambda) under the
     * function name; a call name(a, b, ...) evaluates the expression with
     * the parameters bound to the arguments - child class of LineUnit
     */
    public class DefFn : LineUnit
    {
        // the function name
        private String lambdaFunction;
        public String LambdaFunction
        {
            get { return this.lambdaFunction; }
        }

        // the parameter names, in order (empty when there are none)
        private LinkedList<String> lambdaNames;
        public LinkedList<String> LambdaNames
        {
            get { return this.lambdaNames; }
        }

        // the function body
        private Expression lambdaExpression;
        public Expression LambdaExpression
        {
            get { return this.lambdaExpression; }
        }

        /**
         * constructor which specifies the function
         * @param String lambdaFunction - the function name
         * @param LinkedList<String> lambdaNames - the parameter names
         * @param Expression lambdaExpression - the function body
         */
        public DefFn(String lambdaFunction, LinkedList<String> lambdaNames, Expression lambdaExpression)
        {
            this.setPrimaryOp(Op.DEFFN_TOKEN);
            this.lambdaFunction = lambdaFunction;
            this.lambdaNames = lambdaNames;
            this.lambdaExpression = lambdaExpression;
        }

        // toString - also the text of a lambda Value
        public override string toString()
        {
            String str = "DEFFN " + lambdaFunction;
            if (lambdaNames != null && lambdaNames.Count > 0)
                str += "(" + String.Join(", ", lambdaNames) + ")";
            str += " = " + lambdaExpression.toString();
            return str;
        }
    }
}

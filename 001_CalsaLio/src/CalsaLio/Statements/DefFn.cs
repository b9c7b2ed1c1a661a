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
        private String functionName;
        public String FunctionName
        {
            get { return this.functionName; }
        }

        // the parameter names, in order (empty when there are none)
        private LinkedList<String> parameterNames;
        /// <summary>
        /// toString also accepts null here and treats it like an empty list.
        /// </summary>
        public LinkedList<String> ParameterNames
        {
            get { return this.parameterNames; }
        }

        // the function body
        private Expression lambdaExpression;
        public Expression LambdaExpression
        {
            get { return this.lambdaExpression; }
        }

        /**
         * constructor which specifies the function
         * @param String functionName - the function name
         * @param LinkedList<String> parameterNames - the parameter names
         * @param Expression lambdaExpression - the function body
         */
        public DefFn(String functionName, LinkedList<String> parameterNames, Expression lambdaExpression)
        {
            this.setPrimaryOp(Op.DEFFN_TOKEN);
            this.functionName = functionName;
            this.parameterNames = parameterNames;
            this.lambdaExpression = lambdaExpression;
        }

        // toString - also the text of a lambda Value
        public override string toString()
        {
            String str = "DEFFN " + functionName;
            // The parentheses are written only when there are parameters. f with none gives "DEFFN
            // f = expr", and f with x, y gives "DEFFN f(x, y) = expr".
            if (parameterNames != null && parameterNames.Count > 0)
                str += "(" + String.Join(", ", parameterNames) + ")";
            // lambdaExpression must be non-null. This text is also how a stored lambda Value
            // prints, so changing the format changes that output too.
            str += " = " + lambdaExpression.toString();
            return str;
        }
    }
}

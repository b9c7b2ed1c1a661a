/*
 * Holds a parsed LET statement: the target variable name, an optional list of index expressions
 * for an array element, and the value expression. The unit is tagged with the assignment opcode,
 * and toString rebuilds the statement's source form.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CalsaLio;
using CalsaLio.Expressions;

namespace CalsaLio.Statements {
    /**
     * Assignment statement class
     */
    public class Assignment : LineUnit {


        // the variable identifier
        private String var;
        public String Variable {
            get { return this.var; }
            set { this.var = value; }
        }

        // the expression
        private Expression exp;
        public Expression Expression {
            get { return this.exp; }
            set { this.exp = value; }
        }

        // the indices
        private LinkedList<Expression> indices;
        /// <summary>
        /// A null list means a plain scalar assignment; a non-null list makes toString print the
        /// subscripted form.
        /// </summary>
        public LinkedList<Expression> Indices {
            get { return indices; }
            set { indices = value; }
        }

        // no args
        public Assignment() {
            // All parts stay null here, so toString reports "INVALID ASSIGNMENT" until both the
            // variable and the expression are set.
            this.var = null;
            this.exp = null;
            this.indices = null;
            this.setPrimaryOp(Op.ASSIGNMENT_TOKEN);
        }

        /**
         * constructor which specifies the parameters
         * @param String var - the variable being assigned
         * @param LinkedList<Expression> indices - the index expressions
         * @param Expression exp - the expression being assigned
         */
        public Assignment(String var, LinkedList<Expression> indices, Expression exp) {
            this.var = var;
            this.exp = exp;
            this.indices = indices;
            this.setPrimaryOp(Op.ASSIGNMENT_TOKEN);
        }

        // toString
        public override string toString() {
            // A missing variable or expression gives the invalid marker whether or not indices are
            // present.
            if (this.var == null || this.exp == null) return "INVALID ASSIGNMENT";
            if (this.indices == null) return "LET " + this.var + " = " + this.exp.toString();
            else {
                String str = "LET " + this.var + "( ";
                // Indices are joined with ", " and no trailing comma. For example, variable A with
                // indices printing as 1 and J, and an expression printing as X+1, gives "LET A( 1,
                // J ) = X+1".
                for (int i = 0; i < this.indices.Count; i++) {
                    str += this.indices.ElementAt(i).toString();
                    if (i < this.indices.Count - 1) str += ", ";
                }
                str = str + " ) = " + this.exp.toString();
                return str;
            }
        }
    }
}

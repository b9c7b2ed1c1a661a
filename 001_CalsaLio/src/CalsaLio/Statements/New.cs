using System;
using System.Collections.Generic;
using System.Linq;
using CalsaLio;
using CalsaLio.Expressions;

namespace CalsaLio.Statements
{
    /**
     * the NEW statement class - NEW (the current module) or
     * NEW id, id, ... (the given modules) - child class of LineUnit
     */
    public class New : LineUnit
    {
        // the module id expressions, null = the current module
        private LinkedList<Expression> moduleList;
        /// <summary>
        /// Null means the current module, so code running NEW must test for null before iterating.
        /// </summary>
        public LinkedList<Expression> ModuleList
        {
            get { return this.moduleList; }
        }

        // no args - the current module
        public New()
        {
            this.setPrimaryOp(Op.NEW_TOKEN);
            this.moduleList = null;
        }

        /**
         * constructor which specifies the modules
         * @param LinkedList<Expression> moduleList - the module id expressions
         */
        public New(LinkedList<Expression> moduleList)
        {
            this.setPrimaryOp(Op.NEW_TOKEN);
            this.moduleList = moduleList;
        }

        // toString
        public override string toString()
        {
            String str = "NEW";
            // An empty list also renders as bare NEW. Module ids 1 and 2 give "NEW 1, 2".
            if (moduleList != null && moduleList.Count > 0)
            {
                str += " ";
                for (int i = 0; i < moduleList.Count; i++)
                {
                    str += moduleList.ElementAt(i).toString();
                    if (i < moduleList.Count - 1) str += ", ";
                }
            }
            return str;
        }
    }
}

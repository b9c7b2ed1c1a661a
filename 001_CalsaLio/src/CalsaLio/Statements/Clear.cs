using System;
using System.Collections.Generic;
using System.Linq;
using CalsaLio;

namespace CalsaLio.Statements
{
    /**
     * the CLEAR statement class - CLEAR (all local variables) or
     * CLEAR id, id, ... - child class of LineUnit
     */
    public class Clear : LineUnit
    {
        // the identifiers to clear, null = all local variables
        private LinkedList<String> identifiers;
        /// <summary>
        /// Null means every local variable is cleared, so callers must test for null before walking
        /// the list.
        /// </summary>
        public LinkedList<String> Identifiers
        {
            get { return this.identifiers; }
        }

        // no args - clear all local variables
        public Clear()
        {
            this.setPrimaryOp(Op.CLEAR_TOKEN);
            this.identifiers = null;
        }

        /**
         * constructor which specifies the variables to clear
         * @param LinkedList<String> identifiers - the identifiers
         */
        public Clear(LinkedList<String> identifiers)
        {
            this.setPrimaryOp(Op.CLEAR_TOKEN);
            this.identifiers = identifiers;
        }

        // toString
        public override string toString()
        {
            // An empty list renders like null, as bare CLEAR. The list a, b$ gives "CLEAR a, b$".
            if (identifiers == null || identifiers.Count == 0) return "CLEAR";
            return "CLEAR " + String.Join(", ", identifiers);
        }
    }
}

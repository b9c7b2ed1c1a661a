using System;
using CalsaLio;

namespace CalsaLio.Statements
{
    /**
     * the LABEL statement class - LABEL name. Before a run the name is
     * defined as a variable holding the line number, so GOTO name works
     * - child class of LineUnit
     */
    public class Label : LineUnit
    {
        // the label identifier
        private String labelName;
        /// <summary>
        /// Before a run this name is defined as a variable, so it shares its namespace with program
        /// variables.
        /// </summary>
        public String LabelName
        {
            get { return this.labelName; }
        }

        /**
         * constructor which specifies the label
         * @param String labelName - the label identifier
         */
        public Label(String labelName)
        {
            this.setPrimaryOp(Op.LABEL_TOKEN);
            this.labelName = labelName;
        }

        // toString
        public override string toString()
        {
            return "LABEL " + labelName;
        }
    }
}

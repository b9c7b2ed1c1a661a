using System.Collections.Generic;
using System.Linq;
using CalsaLio.Expressions;

namespace CalsaLio.Statements {
    /// <summary>
    /// A READ statement.
    /// </summary>
    public class Read : LineUnit {
        /// <summary>
        /// The parameters of the read statement.
        /// </summary>
        private LinkedList<Expression> parameters;
        /// <summary>
        /// Gets or sets the parameters of the READ statement.
        /// </summary>
        public LinkedList<Expression> Parameters {
            get { return parameters; }
            set { parameters = value; }
        }

        /// <summary>
        /// Default constructor.
        /// </summary>
        public Read() {
            // Parameters stays null until set, so toString prints only "READ ".
            parameters = null;
            setPrimaryOp(Op.READ_TOKEN);
        }

        /// <summary>
        /// Parameterized constructor.
        /// </summary>
        /// <param name="parameters">The parameters of the read statement.</param>
        public Read(LinkedList<Expression> parameters) {
            this.parameters = parameters;
            setPrimaryOp(Op.READ_TOKEN);
        }

        /// <summary>
        /// Provides the string representation of the LineUnit.
        /// </summary>
        /// <returns>The string representation of the LineUnit.</returns>
        public override string toString() {
            string ret = "READ ";
            // Items are joined with ", " and nothing follows the last one. A null list leaves
            // "READ " with its trailing space.
            if (parameters != null) { for (int i = 0; i < parameters.Count; i++) { ret += parameters.ElementAt(i).toString(); if (i < parameters.Count - 1) { ret += ", "; } } }
            return ret;
        }
    }
}

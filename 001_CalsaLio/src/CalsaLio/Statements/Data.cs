using System.Collections.Generic;
using System.Linq;

namespace CalsaLio.Statements {
    /// <summary>
    /// A DATA statement.
    /// </summary>
    public class Data : LineUnit {
        /// <summary>
        /// The values in the DATA statement.
        /// </summary>
        private LinkedList<Value> data;
        /// <summary>
        /// Gets or sets the values of the DATA pseudo-statement.
        /// </summary>
        public LinkedList<Value> DataValues {
            get { return data; }
            set { data = value; }
        }

        /// <summary>
        /// Default constructor.
        /// </summary>
        public Data() {
            // Null means no values, and toString then gives "DATA " with its trailing blank.
            data = null;
            setPrimaryOp(Op.DATA_TOKEN);
        }

        /// <summary>
        /// Parameterized constructor.
        /// </summary>
        /// <param name="data">The values of the data statement.</param>
        public Data(LinkedList<Value> data) {
            this.data = data;
            setPrimaryOp(Op.DATA_TOKEN);
        }

        /// <summary>
        /// Provides the string representation of the LineUnit.
        /// </summary>
        /// <returns>The string representation of the LineUnit.</returns>
        public override string toString() {
            string ret = "DATA ";
            // The values are joined with ", " and no separator follows the last one. Three values
            // render as "DATA v1, v2, v3", each in its own Value.toString form.
            if (data != null) { for (int i = 0; i < data.Count; i++) { ret += data.ElementAt(i).toString(); if (i < data.Count - 1) { ret += ", "; } } }
            return ret;
        }
    }
}

/*
 * Holds the two operand expressions of a LOAD statement, a module expression and a filename
 * expression. Both constructors set Op.LOAD_TOKEN as the primary op.
 */
namespace CalsaLio.Statements {
    /**
     * the LOAD statement
     */
    public class Load : LineUnit {

        // expression representing the module
        private Expressions.Expression moduleId;

        // expression representing the filename
        private Expressions.Expression filename;

        // toString
        public override string toString() {
            // Renders the module expression, then the filename expression, separated by a comma,
            // e.g. LOAD <module>, <filename>.
            return "LOAD " + this.moduleId.toString() + ", " + this.filename.toString();
        }

        public Expressions.Expression ModuleId {
            get { return this.moduleId; }
            set { this.moduleId = value; }
        }

        public Expressions.Expression Filename {
            get { return this.filename; }
            set { this.filename = value; }
        }

        public Load(Expressions.Expression moduleId, Expressions.Expression filename) {
            this.moduleId = moduleId;
            this.filename = filename;
            this.setPrimaryOp(Op.LOAD_TOKEN);
        }

        // no args
        public Load() {
            // Both operands start null here. The ModuleId and Filename setters can fill them in
            // afterwards.
            this.moduleId = null;
            this.filename = null;
            this.setPrimaryOp(Op.LOAD_TOKEN);
        }
    }
}

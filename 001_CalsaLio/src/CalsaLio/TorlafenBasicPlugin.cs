using System.Collections.Generic;
using RenroNor;

namespace CalsaLio
{
    /**
     * A plug-in loaded from <name>.dll and called by PLUGIN(name$, ...) or
     * by name(...) when name is not otherwise defined.
     */
    public interface TorlafenBasicPlugin
    {
        /**
         * run the plug-in
         * @param parameters - the argument values (the plug-in name is not among them)
         * @return Value - the result; must not be null
         */
        Value runPlugin(Interpreter interp, LinkedList<Value> parameters, TorlafenBasicIO ioObject,
                        AttributeManager options, Namespace nameSpace, string[] charTable,
                        ScreenTable screenTable, FileTable fileTable, GrowableTable<ModuleInstance> moduleTable,
                        GrowableTable<ImageRecord> spriteTable, GrowableTable<ImageRecord> bitmapTable);

        /** one line description, shown by `diag plugins */
        string Synopsis { get; }

        /** help text, shown by `help <plugin name> */
        string HelpString { get; }
    }
}

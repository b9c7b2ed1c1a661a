/*
 * Prints every value passed to the plugin, one per line, through the supplied IO object, and gives
 * back a result of 1. It also supplies a one-line synopsis and a longer help text. All other
 * tables and state handed to runPlugin go unused.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RenroNor;
using CalsaLio;
namespace CalsaLio{
    public class CalsaLio_DummyPlugin : TorlafenBasicPlugin {
        public CalsaLio_DummyPlugin()
        {
        }

        /// <summary>
        /// Only parameters and ioObject are read. An empty list prints nothing.
        /// </summary>
        public Value runPlugin(Interpreter interp, LinkedList<Value> parameters, TorlafenBasicIO ioObject, AttributeManager options, Namespace nameSpace, string[] charTable, ScreenTable screenTable, FileTable fileTable, GrowableTable<ModuleInstance> moduleTable, GrowableTable<CalsaLio.ImageRecord> spriteTable, GrowableTable<CalsaLio.ImageRecord> bitmapTable){
            for (int i = 0; i < parameters.Count; i++)
            {
                    // If converting or printing one value throws, a message goes to standard error
                    // and the loop carries on with the next value.
                    try
                    {
                        ioObject.printText(parameters.ElementAt(i).convertToString() + "\n");
                    }catch (Exception)
                    {
                        Console.Error.WriteLine("Who gives a hoot");
                    }
            }

            // The result is 1 whether or not any value printed.
            return new Value(1);
        }

        public string Synopsis
        {
            get{
                return "CalsaLio_DummyPlugin - a demo plugin - takes a list of values and prints them out.";
            }
        }

        public string HelpString
        {
            get{
                // The help lines are joined with CRLF, as in the usage line plugin("DummyPlugin",
                // ...).
                return "CalsaLio_DummyPlugin" + "\r\n" +
"\r\n" +
"plugin(\"DummyPlugin\", ...)" + "\r\n" +
"\r\n" +
"This just takes a list of values and prints them out.";
            }
        }
    }
}

using System.Collections.Generic;

namespace RenroNor {
    /**
     * The command line: options written --name=value (or --name)
     * and the other words, the program files, in order.
     */
    public class OptionManager {
        private Dictionary<string, string> options = new Dictionary<string, string>();
        private List<string> nonOptions = new List<string>();

        public OptionManager(string[] args) {
            foreach (string arg in args) {
                // The split is at the first '=', e.g. "--out=a=b" gives option "out" with value
                // "a=b". A repeated option keeps its last value, and "--" alone gives the key "".
                if (arg.StartsWith("--")) {
                    string option = arg.Substring(2);
                    int eq = option.IndexOf('=');
                    if (eq < 0) {
                        options[option] = "";
                    } else {
                        options[option.Substring(0, eq)] = option.Substring(eq + 1);
                    }
                } else {
                    // Words with a single dash, such as "-x", are kept as program files.
                    nonOptions.Add(arg);
                }
            }
        }

        /** The words that are not options, in order; never null. */
        public string[] NonOptions {
            get { return nonOptions.ToArray(); }
        }

        public bool containsKey(string key) {
            return options.ContainsKey(key);
        }

        /** @return the value of the option, "" for an option given without one, def if it is not given. */
        public string getValue(string key, string def) {
            string value;
            return options.TryGetValue(key, out value) ? value : def;
        }
    }
}

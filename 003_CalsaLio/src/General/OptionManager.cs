using System.Collections.Generic;

namespace RenroNor {
    /**
     * The command line: options written --name=value (or --name, -name=value)
     * and the other words, the program files, in order.
     * Option names are matched without regard to case.
     */
    public class OptionManager {
        private Dictionary<string, string> options = new Dictionary<string, string>();
        private List<string> nonOptions = new List<string>();

        public OptionManager(string[] args) {
            foreach (string arg in args) {
                if (arg.StartsWith("-")) {
                    string option = arg.TrimStart('-');
                    int eq = option.IndexOf('=');
                    if (eq < 0) {
                        options[option.ToLower()] = "";
                    } else {
                        options[option.Substring(0, eq).ToLower()] = option.Substring(eq + 1);
                    }
                } else {
                    nonOptions.Add(arg);
                }
            }
        }

        /** The words that are not options, in order; never null. */
        public string[] NonOptions {
            get { return nonOptions.ToArray(); }
        }

        public bool containsKey(string key) {
            return options.ContainsKey(key.ToLower());
        }

        /** @return the value of the option, "" for an option given without one, def if it is not given. */
        public string getValue(string key, string def) {
            string value;
            return options.TryGetValue(key.ToLower(), out value) ? value : def;
        }
    }
}

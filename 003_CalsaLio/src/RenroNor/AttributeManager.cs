using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace RenroNor {
    /**
     * Typed settings (string, long, bool and double) kept by name, read from
     * and written to a settings file with one entry a line:
     *     <type> <name> = "<value>"
     * A name has one type only: adding it with another type moves it.
     * A null string is written as "".  All methods may be called from any thread.
     */
    public class AttributeManager {
        private string filename;
        private SortedDictionary<string, string> strings = new SortedDictionary<string, string>();
        private SortedDictionary<string, long> longs = new SortedDictionary<string, long>();
        private SortedDictionary<string, bool> bools = new SortedDictionary<string, bool>();
        private SortedDictionary<string, double> doubles = new SortedDictionary<string, double>();
        /// <summary>
        /// Guards all four dictionaries. typeOf, valueOf, contains and remove take no lock, so
        /// callers must hold it. Monitor locks are reentrant, so add methods may be called while it
        /// is held.
        /// </summary>
        private object sync = new object();

        /** An empty set of settings with no file. */
        public AttributeManager() {
        }

        /** Reads the settings in filename, if it exists; writeAttributes saves them there. */
        public AttributeManager(string filename) {
            this.filename = filename;
            if (File.Exists(filename)) {
                // A line that fails to parse is skipped with a warning. A line without " = " is
                // skipped silently. A later line for the same name replaces an earlier one.
                foreach (string line in File.ReadAllLines(filename)) {
                    try {
                        readLine(line);
                    } catch (Exception e) {
                        Output.warning("Ignoring setting [" + line + "] in " + filename + ": " + e.Message);
                    }
                }
            }
        }

        public string Filename {
            get { return filename; }
        }

        public string[] StringNames {
            // Returns a copy, sorted by the default string comparer, so callers can iterate
            // without the lock.
            get { lock (sync) { return strings.Keys.ToArray(); } }
        }

        public string[] LongNames {
            get { lock (sync) { return longs.Keys.ToArray(); } }
        }

        public string[] BoolNames {
            get { lock (sync) { return bools.Keys.ToArray(); } }
        }

        public string[] DoubleNames {
            get { lock (sync) { return doubles.Keys.ToArray(); } }
        }

        public void addString(string name, string value) {
            lock (sync) {
                // Removing first keeps each name in exactly one dictionary. typeOf and valueOf
                // rely on this.
                remove(name);
                strings[name] = value;
            }
        }

        public void addLong(string name, long value) {
            lock (sync) {
                remove(name);
                longs[name] = value;
            }
        }

        public void addBool(string name, bool value) {
            lock (sync) {
                remove(name);
                bools[name] = value;
            }
        }

        public void addDouble(string name, double value) {
            lock (sync) {
                remove(name);
                doubles[name] = value;
            }
        }

        /** @return the string setting, or null if there is none. */
        public string getString(string name) {
            return getString(name, null);
        }

        public string getString(string name, string def) {
            lock (sync) {
                string value;
                return strings.TryGetValue(name, out value) ? value : def;
            }
        }

        /** @return the long setting, or 0 if there is none. */
        public long getLong(string name) {
            return getLong(name, 0);
        }

        public long getLong(string name, long def) {
            lock (sync) {
                long value;
                return longs.TryGetValue(name, out value) ? value : def;
            }
        }

        /** @return the bool setting, or false if there is none. */
        public bool getBool(string name) {
            lock (sync) {
                bool value;
                // An absent name gives false, the same as a stored false.
                return bools.TryGetValue(name, out value) && value;
            }
        }

        /** @return the double setting, or 0 if there is none. */
        public double getDouble(string name) {
            lock (sync) {
                double value;
                return doubles.TryGetValue(name, out value) ? value : 0.0;
            }
        }

        public bool existsAsString(string name) {
            lock (sync) {
                return strings.ContainsKey(name);
            }
        }

        /** Adds every setting of defaults whose name is not set here in any type. */
        public void getDefaults(AttributeManager defaults) {
            copyFrom(defaults, false);
        }

        /** Adds every setting of other, replacing settings of the same name. */
        public void merge(AttributeManager other) {
            copyFrom(other, true);
        }

        /** Removes every setting; the file name stays. */
        public void clear() {
            lock (sync) {
                strings.Clear();
                longs.Clear();
                bools.Clear();
                doubles.Clear();
            }
        }

        /**
         * Runs the words of the shell command `options` (after "options"):
         *     get <name>            returns the value of any type, or null if there is none
         *     set <name> <value...> sets the value, keeping the type the name has (new names are strings)
         *     delete <name>         removes the setting
         * @return the value for get, otherwise null.
         */
        public string processCommand(string cmd) {
            string[] words = Tokeniser.parseShellStyleString(cmd);
            // A verb with no name, or an unknown verb, does nothing. Example: "set width 12" where
            // width is a long stores 12L. "set title Hello World" stores "Hello World" as a
            // string. A set with no value joins nothing, giving "". That is fine for strings, but
            // long, bool and double throw and only log a warning.
            if (words == null || words.Length < 2) {
                return null;
            }
            string verb = words[0].ToLower();
            string name = words[1];
            try {
                lock (sync) {
                    if (verb.Equals("get")) {
                        return valueOf(name);
                    } else if (verb.Equals("set")) {
                        setValue(typeOf(name), name, string.Join(" ", words, 2, words.Length - 2));
                    } else if (verb.Equals("delete")) {
                        remove(name);
                    }
                }
            } catch (Exception e) {
                Output.warning("Unable to set " + name + ": " + e.Message);
            }
            return null;
        }

        /** @return every setting, one a line, in the settings file format. */
        public string generateGenericString() {
            string text = "";
            lock (sync) {
                // Output is grouped by type (strings, longs, bools, doubles), each sorted, so the
                // file is not sorted overall.
                foreach (string name in strings.Keys.Concat(longs.Keys).Concat(bools.Keys).Concat(doubles.Keys)) {
                    text += typeOf(name) + " " + Formatting.keyPairLine(name, valueOf(name));
                }
            }
            return text;
        }

        /** Saves the settings to Filename. */
        public void writeAttributes() {
            // GetFullPath gives a bare file name a directory to create. A manager made without a
            // file name cannot be written.
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(filename)));
            File.WriteAllText(filename, generateGenericString());
        }

        private void copyFrom(AttributeManager other, bool replace) {
            // Locks this and then other. With replace false, a name present here in any type is
            // kept, whatever type other gives it.
            lock (sync) lock (other.sync) {
                foreach (KeyValuePair<string, string> e in other.strings) {
                    if (replace || !contains(e.Key)) addString(e.Key, e.Value);
                }
                foreach (KeyValuePair<string, long> e in other.longs) {
                    if (replace || !contains(e.Key)) addLong(e.Key, e.Value);
                }
                foreach (KeyValuePair<string, bool> e in other.bools) {
                    if (replace || !contains(e.Key)) addBool(e.Key, e.Value);
                }
                foreach (KeyValuePair<string, double> e in other.doubles) {
                    if (replace || !contains(e.Key)) addDouble(e.Key, e.Value);
                }
            }
        }

        /** Reads one line of the settings file:  <type> <name> = "<value>" */
        private void readLine(string line) {
            // Example: long width = "12" gives type "long", name "width" and value 12. The name
            // lies between the first space and the first " = ". The value is everything after
            // that, so it may itself contain " = ". Outer quotes are stripped only when both are
            // present, and inner quotes stay as they are.
            int eq = line.IndexOf(" = ");
            if (eq < 0) {
                return;
            }
            int sp = line.IndexOf(' ');
            string value = line.Substring(eq + 3);
            if (value.Length >= 2 && value.StartsWith("\"") && value.EndsWith("\"")) {
                value = value.Substring(1, value.Length - 2);
            }
            setValue(line.Substring(0, sp), line.Substring(sp, eq - sp).Trim(), value);
        }

        private void setValue(string type, string name, string value) {
            // An unknown type word is read as a string. Bad long or bool text throws to the
            // caller.
            if (type.Equals("long")) {
                addLong(name, long.Parse(value));
            } else if (type.Equals("bool")) {
                addBool(name, bool.Parse(value));
            } else if (type.Equals("double")) {
                // Parsed with the invariant culture, matching the "R" format in valueOf, so
                // doubles survive a write and read unchanged.
                addDouble(name, double.Parse(value, CultureInfo.InvariantCulture));
            } else {
                addString(name, value);
            }
        }

        private string typeOf(string name) {
            if (longs.ContainsKey(name)) return "long";
            if (bools.ContainsKey(name)) return "bool";
            if (doubles.ContainsKey(name)) return "double";
            // A name stored nowhere reports "string", so set on a new name creates a string.
            return "string";
        }

        /** @return the value of any type as text, or null if there is none. */
        private string valueOf(string name) {
            string s;
            long l;
            bool b;
            double d;
            if (strings.TryGetValue(name, out s)) return s;
            if (longs.TryGetValue(name, out l)) return "" + l;
            // Booleans are written as True or False, which bool.Parse reads back.
            if (bools.TryGetValue(name, out b)) return "" + b;
            if (doubles.TryGetValue(name, out d)) return d.ToString("R", CultureInfo.InvariantCulture);
            return null;
        }

        private bool contains(string name) {
            return strings.ContainsKey(name) || longs.ContainsKey(name) || bools.ContainsKey(name) || doubles.ContainsKey(name);
        }

        private void remove(string name) {
            strings.Remove(name);
            longs.Remove(name);
            bools.Remove(name);
            doubles.Remove(name);
        }
    }
}

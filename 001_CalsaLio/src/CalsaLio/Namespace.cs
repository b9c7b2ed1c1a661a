using System;
using System.Collections.Generic;

namespace CalsaLio
{
    /**
     * The variables of a program, kept in levels.  Level 0 is the global
     * level, made by the constructor; SCOPE and every DEF FN call add a level
     * (enterScope) and DESCOPE or the end of the call remove it (exitScope).
     *
     * "Local" means the innermost level only; "global" means every level,
     * searched from the innermost outwards, so an inner name hides an outer
     * one of the same name.  Names are compared exactly (ordinal).  The Value
     * objects are stored as they are given, not copied.
     */
    public class Namespace
    {
        // the levels, index 0 = global
        private List<Dictionary<string, Value>> levels;

        public Namespace()
        {
            levels = new List<Dictionary<string, Value>>();
            levels.Add(newLevel());
        }

        private static Dictionary<string, Value> newLevel()
        {
            return new Dictionary<string, Value>(StringComparer.Ordinal);
        }

        // the innermost level
        private Dictionary<string, Value> innermost()
        {
            return levels[levels.Count - 1];
        }

        //---------------------------------------------------------------------
        // levels
        //---------------------------------------------------------------------

        /**
         * add a new innermost level (SCOPE, DEF FN call)
         */
        public void enterScope()
        {
            levels.Add(newLevel());
        }

        /**
         * remove the innermost level; the global level is never removed
         */
        public void exitScope()
        {
            if (levels.Count > 1)
                levels.RemoveAt(levels.Count - 1);
        }

        /**
         * remove the innermost level and tell the interpreter's variable
         * observers what each of its names now refers to (the outer value,
         * or null when the name is no longer defined)
         * @param interp - the interpreter whose observers are told
         */
        public void exitScope(Interpreter interp)
        {
            if (levels.Count <= 1)
                return;

            Dictionary<string, Value> removed = innermost();
            levels.RemoveAt(levels.Count - 1);

            if (interp == null)
                return;

            foreach (string name in sortedNames(removed.Keys))
                interp.announceChange(name, getIfDefinedGlobal(name));
        }

        /**
         * @return int - the number of levels above the global level
         */
        public int scopeCount()
        {
            return levels.Count - 1;
        }

        //---------------------------------------------------------------------
        // definitions
        //---------------------------------------------------------------------

        /**
         * bind name to value in the innermost level, replacing any binding there
         */
        public void defineLocal(string name, Value value)
        {
            innermost()[name] = value;
        }

        /**
         * remove name from the innermost level (nothing happens if it is not there)
         */
        public void undefineLocal(string name)
        {
            innermost().Remove(name);
        }

        /**
         * remove every name of the innermost level
         */
        public void undefineAllLocal()
        {
            innermost().Clear();
        }

        /**
         * remove every name of every level (the levels stay)
         */
        public void undefineAllGlobal()
        {
            foreach (Dictionary<string, Value> level in levels)
                level.Clear();
        }

        //---------------------------------------------------------------------
        // look-ups
        //---------------------------------------------------------------------

        /**
         * @return bool - whether name is defined in the innermost level
         */
        public bool isDefinedLocal(string name)
        {
            return innermost().ContainsKey(name);
        }

        /**
         * @return Value - the value of name in the innermost level, or null
         */
        public Value getIfDefinedLocal(string name)
        {
            Value value;
            if (innermost().TryGetValue(name, out value))
                return value;
            return null;
        }

        /**
         * @return Value - the value of name in the innermost level;
         * raises error 259 if it is not defined there
         */
        public Value getLocal(string name)
        {
            Value value = getIfDefinedLocal(name);
            if (value == null)
                Env.error(259, name);
            return value;
        }

        /**
         * @return Value - the value of the innermost binding of name, or null
         */
        public Value getIfDefinedGlobal(string name)
        {
            Value value;
            for (int i = levels.Count - 1; i >= 0; i--)
            {
                if (levels[i].TryGetValue(name, out value))
                    return value;
            }
            return null;
        }

        /**
         * @return Value - the value of the innermost binding of name;
         * raises error 199 if it is not defined at any level
         */
        public Value getGlobal(string name)
        {
            Value value = getIfDefinedGlobal(name);
            if (value == null)
                Env.error(199, name);
            return value;
        }

        /**
         * @param level - 0 = global, scopeCount() = innermost
         * @return Value - the value of name in that level, or null
         */
        public Value getFromLevel(int level, string name)
        {
            if (level < 0 || level >= levels.Count)
                return null;
            Value value;
            if (levels[level].TryGetValue(name, out value))
                return value;
            return null;
        }

        //---------------------------------------------------------------------
        // names (sorted)
        //---------------------------------------------------------------------

        private static LinkedList<string> sortedNames(IEnumerable<string> names)
        {
            List<string> list = new List<string>(names);
            list.Sort(StringComparer.Ordinal);
            return new LinkedList<string>(list);
        }

        /**
         * @return LinkedList - the names of the innermost level
         */
        public LinkedList<string> getLocalNames()
        {
            return sortedNames(innermost().Keys);
        }

        /**
         * @return LinkedList - every visible name, once each
         */
        public LinkedList<string> getGlobalNames()
        {
            HashSet<string> names = new HashSet<string>(StringComparer.Ordinal);
            foreach (Dictionary<string, Value> level in levels)
                names.UnionWith(level.Keys);
            return sortedNames(names);
        }

        /**
         * @return LinkedList - for each level (0 = global) the list of its names
         */
        public LinkedList<LinkedList<string>> getCompleteNames()
        {
            LinkedList<LinkedList<string>> result = new LinkedList<LinkedList<string>>();
            foreach (Dictionary<string, Value> level in levels)
                result.AddLast(sortedNames(level.Keys));
            return result;
        }
    }
}

namespace CalsaLio
{
    /**
     * Receives the changes of the variables of the interpreter's namespace
     * (registered with Interpreter.addVariableObserver).  It is called on the
     * interpreter's thread.
     *
     * changed(null, null) - everything was reset, forget all names
     * changed(name, value) - name was defined or changed
     * changed(name, null) - name was removed
     */
    public interface VariableObserver
    {
        void changed(string name, Value value);
    }
}

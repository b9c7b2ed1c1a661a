using System;

namespace CalsaLio {

    /// <summary>
    /// Indicates that the line-box associated with the command-line should be restarted.
    /// </summary>
    public class TorlafenBasicRestartInterpreter : Exception { }
}

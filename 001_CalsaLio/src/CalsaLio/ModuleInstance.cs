/*
 * Holds the running state of one loaded module: its code buffer, DATA queue, FOR and GOSUB stacks,
 * departure point and exception flags. The constructor calls init, which resets the descriptive
 * and exception fields and then calls initStacks. initStacks can also be called alone to reset the
 * queue and stacks while keeping the code. copy builds a new instance, so the new one starts from
 * init's defaults before the selected fields are overwritten.
 */
namespace CalsaLio
{
    //=========================================================================
    /// <summary>
    /// Contains the module instance.
    /// </summary>
    //=========================================================================
    public class ModuleInstance
    {
        public int ModuleId { get; set; }
        public string description = "";
        public LineBuffer code;
        public DataQueue data;
        public Stack forStack;
        public Stack gosubStack;
        public CodeRef departurePoint;
        public bool interactive;
        public bool exceptionActive;
        public int exceptionLineNumber;
        public int exceptionCode;

        //---------------------------------------------------------------------
        /// <summary>
        /// Constructor.
        /// </summary>
        //---------------------------------------------------------------------

        public ModuleInstance()
        {
            // A ModuleId of -1 marks an instance that has not been given an id.
            ModuleId = -1;
            init();
        } // end constructor

        //---------------------------------------------------------------------
        /// <summary>
        /// Initialize the stacks.
        /// </summary>
        //---------------------------------------------------------------------

        public void initStacks()
        {
            data = new DataQueue();
            forStack = new Stack();
            gosubStack = new Stack();
            // departurePoint is cleared together with the stacks, so it is empty again after every
            // reset.
            departurePoint = null;
        } // end initStacks

        //---------------------------------------------------------------------
        /// <summary>
        /// Initialize the contents of the module instance structure.
        /// </summary>
        //---------------------------------------------------------------------

        public void init()
        {
            description = "(empty)";
            interactive = false;
            exceptionActive = false;
            // -1 in both exception fields means no exception is recorded; exceptionActive is the
            // flag to test.
            exceptionLineNumber = -1;
            exceptionCode = -1;
            code = new LineBuffer();
            initStacks();
        } // end init

        //=====================================================================
        /// <summary>
        /// Copy constructor.
        /// </summary>
        //=====================================================================

        public ModuleInstance copy()
        {
            // The new instance comes out of the constructor with init's defaults, so interactive
            // and the exception fields keep those defaults because they are not assigned below.
            var result = new ModuleInstance();

            result.ModuleId = ModuleId;
            // Each container is duplicated through its own copy method, and a null source stays
            // null in the result.
            result.code = code == null ? null : code.copy();
            result.data = data == null ? null : data.copy();
            result.forStack = forStack == null ? null : forStack.copy();
            result.description = description;
            result.gosubStack = gosubStack == null ? null : gosubStack.copy();
            // departurePoint is assigned by reference, so both instances refer to the same CodeRef
            // object.
            result.departurePoint = departurePoint;

            return result;
        } // end copy
    } // end class
} // end namespace

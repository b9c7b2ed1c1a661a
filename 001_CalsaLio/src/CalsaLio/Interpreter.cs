/*
 * Runs programs written in a line-numbered BASIC dialect. Source files or typed lines are parsed
 * into LineBuffers held by ModuleInstance objects. run() steps through the top module of
 * runtimeStack one unit at a time and dispatches each statement to a doX handler; those handlers
 * evaluate postfix Expression arrays through evaluateExpression and the functionX built-ins. Typed
 * input arrives through getInteractiveLine, where a leading backquote sends the text to
 * processShellCommand instead of the parser. RUN, MODULE, STOP, break and errors move control by
 * pushing or popping runtimeStack and saving departurePoint, so an activation can resume after the
 * statement that left it. The namespace, screens, files, plugins, the shunting stack and the
 * capture file are interpreter-wide state shared by the handlers.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows.Forms;
using System.IO;
using System.Drawing;
using Bitmap = System.Drawing.Bitmap;
using System.Drawing.Imaging;
using System.Collections;
using System.Linq;
using System.Reflection;

using System.Media;					// For SoundPlayer
using System.Resources;				// For ResourceManger

using RenroNor;
using CalsaLio.Statements;
using CalsaLio.Expressions;

namespace CalsaLio
{
	public class Interpreter: TorlafenBasicIO, OutputInterface
	{
    /// <summary>
    /// Carries the screen number, size and sprite layer count into createGraphicsScreen, which
    /// receives it boxed as an object through ParameterizedThreadStart on the new screen thread.
    /// </summary>
    public struct ScreenInfo
    {
      public int index;
      public int height;
      public int width;
      public int layers;
    }

		// Current scope

		private LineBuffer			currentBuffer;					// Current buffer being executed
		/// <summary>
		/// Directory against which program, data, plugin, image and sound file names are resolved
		/// with Path.Combine. It is loaded from the user.home option and written back by
		/// saveInterpreterOptions after cd or path.
		/// </summary>
		private string				defaultPath = "";				// Default path
		/// <summary>
		/// Module whose code is executing. run() sets it from the top of runtimeStack on each outer
		/// pass, and END, STOP, CONT, ERROR trapping and the ERROR function read it.
		/// </summary>
		private ModuleInstance		runningModule;					// Module running
		/// <summary>
		/// data, forStack and gosubStack alias the stacks of the running module. installModule
		/// rebinds them whenever another activation becomes current, so each module keeps its own
		/// READ position, open loops and return points.
		/// </summary>
		private DataQueue			data;							// Data associated with current module 
		private Stack				forStack;						// For stack associated with current module
		private Stack				gosubStack;						// Gosub stack associated with current module
		private Namespace			currentNamespace;				// Current namespace
		private FileTable			fileTable;						// File Table
		/// <summary>
		/// Receives printed text, key reads, cursor and clear requests, and holds the interrupt
		/// flags; it is this object itself when the options-only constructor is used.
		/// </summary>
		private TorlafenBasicIO			ioObject;						// Platform dependent abstract I/O view
		private ScreenTable			screenTable;					// Screen environment
		/// <summary>
		/// True while run() resumes after an ERROR handler jump or an abandoned INPUT. The next
		/// outer pass then skips module setup and re-enters the statement loop at the position
		/// currentBuffer already holds.
		/// </summary>
		private bool				exceptionRecovery;				// When exception insurance takes hold
		private string				separator;						// Platform dependent path separator
		/// <summary>
		/// Images loaded by PATTERN, keyed by the id given there; SPRITE and BITMAP statements look
		/// them up by that id and are handed to plugins.
		/// </summary>
		private GrowableTable<ImageRecord>	spriteTable;			// Sprite information
		private GrowableTable<ImageRecord>	bitmapTable;			// Bitmap information
		private StreamWriter		captureFile;					// Capture file if any
		/// <summary>
		/// Character patterns as hex strings indexed by character code 0 to 255; initContext
		/// restores them from CharManager and PATTERN changes single entries.
		/// </summary>
		private string[]			charTable;						// Custom character set (if required)
		private int					globalRefreshRate;				// Screen refresh rate when displayed	
		private AttributeManager	options;						// Attribute manager for the interpreter	
		/// <summary>
		/// Cache of loaded plugins by name; a name mapped to null marks an earlier load that
		/// failed.
		/// </summary>
		private Hashtable			pluginTable;					// Plugins loaded into interpreter
		private bool				pragmasEnabled;					// Toggle for pragma support
		/// <summary>
		/// Operand stack shared by every evaluateExpression call, including nested calls made for
		/// lambdas and plugins. A nested evaluation pushes above the caller's pending operands and
		/// pops its own result before the caller resumes.
		/// </summary>
		private GrowableStack<Value>outputStack;					// Output stack for shunting operations
		/// <summary>
		/// Modules indexed by id; slot 0 holds globalModule and shell commands act on the slot
		/// named by currentModuleIndex.
		/// </summary>
		private GrowableTable<ModuleInstance> moduleTable;			// Module table extending beyond version 4
		/// <summary>
		/// Stack of module activations. The top entry is the one run() executes; lower entries
		/// resume when the top one ends or when CONT pops a prompt context.
		/// </summary>
		private GrowableStack<ModuleInstance> runtimeStack;			// Module start points for MODULE execution
		private ModuleInstance		globalModule;					// Global module zero
		private int					currentModuleIndex;				// Current module being worked upon
		/// <summary>
		/// Null unless the variable.observer option is set; each announce method returns at once in
		/// that case.
		/// </summary>
		private IndexableLinkedList<VariableObserver> varobs;		// Variable observers that may watch the current namespace
		/// <summary>
		/// One generator created in initEnvironment for the whole session, so RND calls draw from a
		/// single continuing sequence instead of reseeding.
		/// </summary>
		private Random				globalRnd;						// Global RNG to prevent wraparoud of sequences

		/// <summary>
		/// mouseX and mouseY are the two elements placed in the mousepressed vector;
		/// functionMOUSEPRESSED writes them and returns a deep copy of the vector.
		/// </summary>
		private Value				mouseX;							// Mouse x location
		private Value				mouseY;							// Mouse y location
		private Value				mousepressed;					// x and y locations when mouse pressed
		/// <summary>
		/// inmouseX, inmouseY and inmousebutton are the three elements placed in inmouse;
		/// functionINMOUSE fills them before returning a deep copy.
		/// </summary>
		private Value				inmouseX;						// Current position of mouse x
		private Value				inmouseY;						// Current position of mouse y
		private Value				inmousebutton;					// Current state for button 1
		private Value				inmouse;						// INMOUSE vector for mouse location and button press
		/// <summary>
		/// Set by waitForKeyPress or setUserInterrupts; run() polls them through ioObject before
		/// each unit, so they only act here when this object is the I/O object.
		/// </summary>
		private bool				escapePressed;					// Flag is no currentBuffer instruction is running for INKEY$
		private bool				breakPressed;					// Flag is no currentBuffer instruction is running for INKEY$
		private SoundPlayer			soundPlayer;					// Plays sound with PLAY


    /// <summary>
    /// The console constructor sets this to the interpreter itself; the other constructor leaves it
    /// null and calls setInterpreter on the external I/O object instead.
    /// </summary>
    private Interpreter         parent;       // If this is a coroutine support fork/join
    private String              pluginPath;
    /// <summary>
    /// shellOutputString and shellErrorString gather text written by shell commands.
    /// processShellCommand clears both at its start, and getInteractiveLine or functionSHELL read
    /// them after it returns.
    /// </summary>
    private String              shellOutputString;
    private String              shellErrorString;

    /// <summary>
    /// Visible reports true and ignores assignments.
    /// </summary>
    public Boolean              Visible
    {
      get
      {
        return true;
      }
      set
      {
      }
    }

		//********************************************************************************
		// Platform independent part of Interpreter
		//********************************************************************************

		public Interpreter( AttributeManager options )
		{
			// Console mode: the interpreter is its own I/O object, so printText, readLine and the
			// key methods below go straight to System.Console.
			parent = this;
			ioObject = this;

			this.options = options;
			currentModuleIndex = 0;
			// initEnvironment must run before initContext: it creates globalModule and
			// runtimeStack, which initContext then registers and clears.
			initEnvironment();
			initContext( true, true, true );
		}

		public Interpreter( TorlafenBasicIO ioObject, AttributeManager options )
		{
			// With an external I/O object the interpreter registers itself through setInterpreter
			// only after setup, so callbacks from the I/O side reach a fully initialised instance.
			parent = null;
			this.ioObject = ioObject;
			this.options = options;
			currentModuleIndex = 0;
			initEnvironment();
			initContext( true, true, true );
			ioObject.setInterpreter( this );
		}

		public void print( string str )
		{
			printText( str );
		}

		public void println( string str )
		{
			printText( str + "\r\n" );
		}

		/// <summary>
		/// Check if the interpret supports a certain feature of TorlafenBASIC
		/// 
		/// Expressions are:
		/// 
		/// 1. CLS - checks a few things
		/// 2. INKEY$- checks the current mode
		/// 3. CURSOR - checks if the interpreter can position cursor
		/// 4. DIMENSIONS - Supports DIMENSIONS
		/// 
		/// If the string is null, it returns true.
		/// 
		/// </summary>
		/// <param name="str">Expression to check</param>
		/// <returns></returns>
		public bool supports( string str )
		{
			string[]			supportSet = new string[] {	"CLS",
															"INKEY$",
															"CURSOR",
															"DIMENSIONS"		};

			if( str == null ) return true;

			str = str.ToUpper().Trim();

			if( str.Equals( "" ) ) return true;

			return supportSet.Contains( str );
		}

		public void setUserInterrupts( bool esc, bool brk )
		{
			// Called by functionINKEY with a graphics screen's flags, so Escape or break pressed
			// in a screen window stops the program the same way a console key does.
			escapePressed = esc;
			breakPressed = brk;
		}

		public void scroll( int n )
		{
			// The console I/O has no scroll implementation; a SCROLL statement reports error 265
			// through Env.error.
			Env.error( 265 );
		}

		public int columns()
		{
			// The console window's size answers DIMENSIONS(-1) in columns and rows.
			return Console.WindowWidth;
		}

		public int rows()
		{
			return Console.WindowHeight;
		}

		public string waitForKeyPress()
		{
			ConsoleKeyInfo		cki;

			// ReadKey(true) reads without echoing. Escape and Pause set the matching flag and
			// return null, which makes functionINKEY throw a restart so that run() acts on the
			// interrupt. Other keys become the dialect's key string through
			// Env.consoleKeyToString.
			cki = Console.ReadKey( true );

			if( cki.Key.Equals( ConsoleKey.Escape ) )
			{
				escapePressed = true;
				return null;
			}
			else if( cki.Key.Equals( ConsoleKey.Pause ) )
			{
				Output.log( "Pause pressed" );
				breakPressed = true;
				return null;
			}

			return Env.consoleKeyToString( cki.Key, cki.Modifiers );
		}

		/// <summary>
		/// Meaningless function in this context
		/// </summary>
		/// <param name="i"></param>
		public void charChanged( int i )
		{
		}

		public void setInterpreter( Interpreter parent )
		{
			this.parent = parent;
		}

		public void prepareToExit()
		{
			// No action
		}

		public bool isEscapePressed()
		{
			return escapePressed;
		}

		public void resetEscapePressed()
		{
			escapePressed = false;
		}

		public bool isBreakPressed()
		{
			return breakPressed;
		}

		public void resetBreakPressed()
		{
			breakPressed = false;
		}

		public string editLine( string str )
		{
      // Opens a modal single-line dialog in a fixed-width font. The edit command treats a null
      // return as cancel and an empty string as no change.
      SingleLineDialog		sld = new SingleLineDialog();

			sld.Font = new System.Drawing.Font( "Courier New", 10.0f, FontStyle.Regular, GraphicsUnit.Point );

			return sld.getInput( null, "Edit Line", "Edit Line", str );
		}

		public string editProgram( string str )
		{
			// Bare LF line ends become CRLF before the editor loads the text. Text containing any
			// CRLF is left as it is.
			if( str.Contains( "\n" ) && (!str.Contains( "\r\n" )) )
			{
				outputDiag( "Updating end of line to DOS format\r\n" );
				str = str.Replace( "\n", "\r\n" );
			}

      SimpleTextEditor      ste = new SimpleTextEditor();

			ste.Font = new System.Drawing.Font( "Courier New", 10.0f, FontStyle.Regular, GraphicsUnit.Point );

			// ShowDialog blocks until the editor window closes; the caller receives whatever
			// TransientText then holds.
			ste.loadTransientText( str );
			ste.ShowDialog();
			return ste.TransientText;
		}

		public void clearScreen()
		{
			Console.Clear();
		}

		public void setCursor( int x, int y )
		{
			Console.SetCursorPosition( x, y );
		}

		public string readLine()
		{
			// Console.ReadLine returns null at end of input. That null, or the null left after a
			// caught read failure, reaches getInput, which then shuts the system down.
			string			str = null;

			try
			{
				str = Console.ReadLine();
			}
			catch( Exception )
			{
				Console.WriteLine( "Error in interpreter default readLine" );
			}

			return str;
		}

		public void printText( string str )
		{
			Console.Write( str );
		}

		public void printDebug( string str )
		{
			Console.Write( str );
		}

		public void printError( string str )
		{
			Console.Write( str );
		}

		public void addVariableObserver( VariableObserver obs )
		{
			// Registration is ignored when observers are disabled, and an observer already in the
			// list is not added a second time.
			if( varobs == null ) return;

			if( !varobs.List.Contains( obs ) )
				varobs.List.AddLast( obs );
		}

		public void removeVariableObserver( VariableObserver obs )
		{
			if( varobs == null ) return;

			if( varobs.List.Contains( obs ) )
				varobs.List.Remove( obs );
		}

		public void announceAll()
		{
			if( varobs == null ) return;

			// Each observer first receives changed(null, null) and then one call per global name
			// with its current value, so it can rebuild its whole view.
			LinkedList<string>			list = currentNamespace.getGlobalNames();

			for( int i = 0; i < varobs.Count; i++ )
			{
				try
				{
					varobs.List.ElementAt( i ).changed( null, null );
					for( int j = 0; j < list.Count; j++ )
					{
						string			name = list.ElementAt( j );

						varobs.List.ElementAt( i ).changed( name, currentNamespace.getGlobal( name ) );
					}
				}
				catch( Exception )
				{
					outputDiag( "Variable observer error occurred - deregistering\r\n" );
					// An observer that throws is removed. removeAt shifts later observers down one
					// place, and i-- makes the loop revisit the same index so none is skipped.
					varobs.removeAt( i-- );
				}
			}
		}

		public void announceChange( string name, Value value )
		{
			if( varobs == null ) return;

			for( int i = 0; i < varobs.Count; i++ )
			{
				try
				{
					// Handlers call this after defining or updating a variable; resets of the
					// whole namespace pass null for both arguments.
					varobs.List.ElementAt( i ).changed( name, value );
				}
				catch( Exception )
				{
					outputDiag( "Variable observer error occurred - deregistering\r\n" );
					varobs.removeAt( i-- );
				}
			}
		}

		public bool loadProgram( string filename )
		{
      // The file is parsed into a fresh buffer first, so a failed load returns false and leaves
      // the current module's code untouched.
      LineBuffer            newBuffer = new LineBuffer();

			try
			{
				if( loadAnyFile( filename, newBuffer ) )
				{
          ModuleInstance            theModule;

					// The current module slot is created on demand; its departure point and stacks
					// are then cleared before the new code and description go in.
					if( moduleTable.get( currentModuleIndex ) == null )
					{
						theModule = new ModuleInstance();
						moduleTable.add( currentModuleIndex, theModule );
					}

					ModuleInstance moduleInstance = moduleTable.get( currentModuleIndex );

					moduleInstance.departurePoint = null;
					moduleInstance.initStacks();
					moduleInstance.code = newBuffer;
					moduleInstance.description = filename;
					// Nothing executes here. initiateRun resets context, scans labels and DATA,
					// and pushes the module for run() to pick up on its next outer pass.
					initiateRun( moduleInstance, true, -1 );	// run(false) then runs it
					return true;
				}
			}
			catch( Exception e )
			{
				// Load errors are reported through handleException and turn into a false return
				// instead of propagating to the caller.
				handleException( e );
				return false;
			}

			return false;
		}

		public void setIOObject( TorlafenBasicIO io )
		{
			ioObject = io;
		}

		public void setBuffer( LineBuffer buffer )
		{
      ModuleInstance        moduleInstance = moduleTable.get( currentModuleIndex );

			// Replaces the current module's code directly without rescanning labels or DATA; that
			// scan happens when the module is started through initiateRun.
			moduleInstance.code = buffer;
		}

		// Run an interpreter on the input. interactive is true if running interactively (almost true all the time now)

		private void enterInteractiveContext()
		{
      // Pushes a fresh prompt activation above whatever is running. run() sees its null departure
      // point and reads a typed line into its buffer, and a suspended program below it can later
      // be resumed with CONT.
      ModuleInstance            interactiveContext = new ModuleInstance();

			interactiveContext.init();
			interactiveContext.interactive = true;
			runtimeStack.push( interactiveContext );
		}

		private void endCurrentExecution()
		{
			// Terminates the current buffer at END or equivalent

			runningModule.code.gotoEnd();
			// A program activation is popped so the one below resumes. When the stack is then
			// empty or has a prompt context on top, files and the shunting stack are reset while
			// graphics, plugins and modules are kept.
			if( !runningModule.interactive )
			{
				runtimeStack.pop();
				if( runtimeStack.Size == 0 || runtimeStack.peekTop().interactive ) initContext( false, false, false );
				return;
			}
			else
			{
				// The prompt context stays on the stack; a null departure point makes run() prompt
				// for a new line on its next outer pass.
				runningModule.departurePoint = null;
			}
		}

		public void run( bool interactive )
		{
			// Outer loop: each pass takes the top of runtimeStack, prepares it, and runs the inner
			// statement loop until that activation finishes or hands control to another.
			// Exceptions end only the current pass, so an interactive session keeps going after
			// errors.
			currentBuffer = null;

			for( ; ; )
			{
				try
				{
					// After an ERROR handler jump or an abandoned INPUT, setup is skipped and
					// execution continues at the position the recovery code left in currentBuffer.
					if( !exceptionRecovery )
					{
						// An empty stack means the program finished. An interactive session pushes
						// a new prompt context, and a non-interactive run leaves run().
						if( runtimeStack.Size == 0 )
						{
							if( interactive )
							{
								enterInteractiveContext();
							}
							else
							{
								break;					// Nothing else to do 
							}
						}

						runningModule = runtimeStack.peekTop();
						currentBuffer = runningModule.code;

						// A null departure point means the activation starts afresh; otherwise the
						// branch below lets installModule restore the saved position.
						if( runningModule.departurePoint == null )
						{
							installModule( runningModule );

							// For the prompt context, typed numbered lines are edited into the
							// current module and the loop repeats. The first line without a
							// positive line number leaves the loop and is executed as an immediate
							// statement.
							if( runningModule.interactive )
							{
                Line interactiveLine;

								for( ; ; )
								{
									// The prompt buffer is emptied before each read, so it holds
									// at most the one immediate line.
									currentBuffer.deleteAll();
									interactiveLine = getInteractiveLine();
                  if (interactiveLine != null)
                  {
                    if (interactiveLine.getLineNumber() <= 0) break;

                    ModuleInstance moduleInstance = moduleTable.getOrAdd(currentModuleIndex);

                    // A numbered line with no statements deletes that line from the module;
                    // otherwise addLine inserts it or replaces the line with the same number.
                    if (interactiveLine.getNumUnits() == 0)
                    {
                      moduleInstance.code.deleteLine(interactiveLine.getLineNumber());
                    }
                    else
                    {
                      moduleInstance.code.addLine(interactiveLine);
                    }
                  }
								}
								// A line with no units covers the empty Line that
								// getInteractiveLine returns after a shell command started a
								// program. In that case whatever is now on top of runtimeStack is
								// installed instead of executing the line.
								if( interactiveLine.getNumUnits() == 0 )
								{
									// Empty line from editor or interactive
									// Replace the original 
									// Reset everything as if the interactive module is called from scratch
									runningModule = runtimeStack.peekTop();
									currentBuffer = runningModule.code;
									installModule( runningModule );
								}
								else
								{
									// The immediate statement becomes the whole prompt buffer and
									// is executed by the loop below.
									currentBuffer.setLine( interactiveLine );
								}
							}

						} // if
						else
						{
							// Resuming a suspended activation: installModule rebinds its stacks
							// and jumps to its saved departure point.
							installModule( runningModule );
						}
					} // if 

					exceptionRecovery = false;

					Output.debug( "Entering interpreter loop", 3 );

					// Inner loop: it executes the unit at the buffer position and then advances
					// with nextUnit. Cases ending in continue skip that advance, because they have
					// already moved the position or finished this activation.
					for( bool fin = false; !fin; )
					{
						// Interrupts are polled before each unit. Break saves the position, opens
						// a prompt and ends this loop, so CONT can resume the program. Escape
						// throws, and the catch below reports it as a user stop and ends the
						// activation.
						if( userInterruptCheck() )
						{
							if( ioObject.isBreakPressed() )
							{
								resetUserInterrupt();
								runningModule.departurePoint = currentBuffer.getCodeRef();
								outputDiag( "** User Break **\r\n" );
								enterInteractiveContext();
								fin = true;
								continue;
							}
							else
							{ 
								throw new TorlafenBasicUserInterrupt();
							}
						}

          LineUnit unit;
          int op;

						// Running off the last unit ends the activation just as END does.
						if( currentBuffer.isAtEnd() )
						{
							endCurrentExecution();
							break;
						}
						unit = currentBuffer.getCurrentUnit();
						op = unit.getPrimaryOp();

						Output.debug( " Line " + currentBuffer.getCurrentLineNumber() + " Op : " + unit.getPrimaryOp() + " " + Op.getName( unit.getPrimaryOp() ), 5 );

						switch( op )
						{
							case Op.PATTERN_TOKEN:
								doPattern();
								break;
							case Op.SOUND_TOKEN:
								doSound();
								break;
							case Op.SPRITE_TOKEN:
								doSprite();
								break;
							case Op.BITMAP_TOKEN:
								doBitmap();
								break;
							case Op.FOR_TOKEN:
								doFor();
								break;
							case Op.VOID_TOKEN:
								doVoid();
								break;
							case Op.WRITE_TOKEN:
								doWrite();
								break;
							case Op.RESTORE_TOKEN:
								doRestore();
								break;
							case Op.ARRAYINFO_TOKEN:
								doArrayInfo();
								break;
							case Op.STATS_TOKEN:
								doStats();
								break;
							case Op.NEXT_TOKEN:
								doNext();
								break;
							case Op.IF_TOKEN:
								// doIf returns true when the condition holds, and the break then
								// advances to the statement after IF on the same line. On false
								// doIf has already moved to the next line, so the advance is
								// skipped.
								if( doIf() ) break;
								continue;

							case Op.DIM_TOKEN:
								doDim();
								break;
							// GOTO, GOSUB and ON set the position to their target line themselves,
							// so no advance follows them.
							case Op.GOTO_TOKEN:
								doGoto();
								continue;

							case Op.ERROR_TOKEN:
								doError();
								break;
							case Op.GOSUB_TOKEN:
								doGosub();
								continue;

							case Op.SCREEN_TOKEN:
								doScreen();
								break;

							case Op.PAINT_TOKEN:
								doPaint();
								break;

							case Op.ERASE_TOKEN:
								doErase();
								break;

							case Op.CLOSE_TOKEN:
								doClose();
								break;
							case Op.PUT_TOKEN:
								doPut();
								break;

							case Op.CIRCLE_TOKEN:
								doCircle();
								break;

							case Op.PLOT_TOKEN:
								doPlot();
								break;

							case Op.RETURN_TOKEN:
                // gosubStack holds the position of the GOSUB unit itself. Restoring it and letting
                // the break advance resumes at the statement after the GOSUB.
                if (gosubStack.isEmpty()) Env.error(178);
                currentBuffer.setCodeRef( gosubStack.pop() );
                break;

							case Op.ON_TOKEN:
								doOn();
                continue;

							case Op.READ_TOKEN:
								doRead();
                break;

							case Op.ASSIGNMENT_TOKEN:
								doAssignment();
								break;

							case Op.CLEAR_TOKEN:
								doClear();
								break;

							case Op.PRINT_TOKEN:
								doPrint();
								break;

							case Op.SCOPE_TOKEN:
								doScope();
								break;
							case Op.DESCOPE_TOKEN:
								doDescope();
								break;

							case Op.MODULE_TOKEN:
								// doModule pushes the target module, and fin ends this inner loop
								// so the outer loop switches to it. RUN below ends the loop the
								// same way after doRun.
								doModule();
								fin = true;
                continue;
							case Op.LOAD_TOKEN:
								doLoad();
								break;
							case Op.SAVE_TOKEN:
								doSave();
								break;
							case Op.NEW_TOKEN:
								doNew();
								break;

							case Op.DEFFN_TOKEN:
								doDefFn();
								break;

							case Op.RUN_TOKEN:
                doRun();
                fin = true;
                continue;

							case Op.LINE_TOKEN:
								doLine();
								break;

							case Op.CURSOR_TOKEN:
								doCursor();
								break;

							case Op.SCROLL_TOKEN:
								doScroll();
								break;

							case Op.INPUT_TOKEN:
								doInput();
								break;

							case Op.CLS_TOKEN:
								doCls();
								break;

							case Op.POP_TOKEN:
								doPop();
								break;

							case Op.STOP_TOKEN:
								// STOP advances first and saves the position after itself as the
								// departure point, so CONT resumes with the next statement instead
								// of stopping again.
								currentBuffer.nextUnit();
								runningModule.departurePoint = currentBuffer.getCodeRef();
								outputDiag( "** STOPPED **\r\n" );
								enterInteractiveContext();
								fin = true;
                continue;

							// Special case for CONTINUING after strange things on the command line
							case Op.CONT_TOKEN:
								// CONT works only from a prompt context with a suspended
								// activation beneath it. Popping the prompt lets the outer loop
								// resume that activation at its departure point.
								if( runningModule.interactive && runtimeStack.Size > 1 )
								{
									runtimeStack.pop();
									fin = true;
									continue;
								}
								Env.error( Env.GENERAL_ERROR, "Can't CONTinue" );
								break;

							case Op.REM_TOKEN:
                if (!pragmasEnabled) break;
								doComment();
								break;

							// Special opcodes for ending programs

							case Op.END_TOKEN:
								endCurrentExecution();
								fin = true;
								continue;

							// DATA values and labels were collected by prerun before the run
							// started, so these units are skipped here.
							case Op.DATA_TOKEN:
							case Op.LABEL_TOKEN:
								break;
							default:
                Env.error( 209 );
								break;
						}

						currentBuffer.nextUnit();

					} // for

					// Program ended without END

					Output.debug( "Cleanup after program completion", 3 );
					// The inner loop ended without an exception; pending interrupt flags are
					// cleared so they cannot stop the next activation.
					resetUserInterrupt();
					if( !interactive && runtimeStack.Size == 0 )			// Running without args
					{
						break;
					}

				} // try
				catch( Exception e )
				{
					// An armed ERROR handler traps language exceptions only. It is disarmed, the
					// buffer jumps to the handler line, and the code is kept for the ERROR
					// function; exceptionRecovery makes the next pass skip setup and run from that
					// line.
					if( (runningModule.exceptionActive) && ( e is TorlafenBasicException ) )
					{
						runningModule.exceptionActive = false;
						exceptionRecovery = true;

						currentBuffer.gotoLine( runningModule.exceptionLineNumber );
						runningModule.exceptionCode = ((TorlafenBasicException)e).Code;
					}
					else if( !(e is TorlafenBasicRestartInterpreter ) )
					{
						handleException( e );
						endCurrentExecution();
						if( !interactive )				// Interactive alway started with no commands
						{
							Environment.Exit( 0 );
						}
					}
				}
			}
		}

		private void initiateRun( ModuleInstance mod, bool initialiseContext, int lineNumber )
		{
			// The activation pushed below is the object returned by copy(), not the module table
			// entry itself.
			mod = mod.copy();

			// If a program is in mid-statement, the position just past that statement is saved as
			// its departure point. When the new activation ends, the caller resumes after its RUN
			// or MODULE statement.
			if( (currentBuffer != null) && (!currentBuffer.isAtEnd()) )
			{
				currentBuffer.nextUnit();
				runningModule.departurePoint = runningModule.code.getCodeRef();
			}

			// RUN passes true and resets screens, images, the character set and files while
			// keeping plugins and modules; MODULE passes false.
			if( initialiseContext )
				initContext( true, false, false );

			// prerun rebuilds the DATA heap and the label variables before the start position is
			// chosen.
			prerun( mod );

			// A line number of zero or less starts at the first line; otherwise execution starts
			// at the given line, as for RUN 100 or MODULE 2 FROM 100.
			if( lineNumber <= 0 )
			{
				mod.code.firstLine();
			}
			else
			{
				mod.code.gotoLine( lineNumber );
			}

			runtimeStack.push( mod );
		}

		private void initContext( bool resetGraphics, bool resetPlugins, bool resetModules )
		{
			// Each flag rebuilds one group of state from scratch: screens, images and the
			// character set; the plugin cache; or the module table with globalModule back in slot
			// 0. Files, the shunting stack and exceptionRecovery are reset on every call.
			if( resetGraphics )
			{
				if( screenTable != null ) screenTable.removeAll();
				if( spriteTable != null ) spriteTable.clear();
				if( bitmapTable != null ) bitmapTable.clear();
				screenTable = new ScreenTable();
				spriteTable = new GrowableTable<ImageRecord>();
				bitmapTable = new GrowableTable<ImageRecord>();

				charTable = CharManager.restoredCharSet();
				CharManager.hashCharTableAll( charTable );
			}

			if( resetPlugins )
			{
				if( pluginTable != null ) pluginTable.Clear();
				pluginTable = new Hashtable();
			}

			if( resetModules )
			{
				// globalModule is reinitialised in place and re-added as slot 0, so the default
				// module survives a reset as the same object.
				if( moduleTable != null ) moduleTable.clear();
				moduleTable = new GrowableTable<ModuleInstance>();

				globalModule.init();
				globalModule.description = "[default]";
				moduleTable.add( 0, globalModule );
			}

			// Open files are reset through the old table before a new FileTable replaces it.
			if( fileTable != null ) fileTable.reset();
			fileTable = new FileTable();

			outputStack = new GrowableStack<Value>();
			exceptionRecovery = false;
		}

		private void initEnvironment()
		{
			// Resetting all local environments

			pluginTable = null;
			moduleTable = null;
			// Tables set to null here are created by the initContext call that follows in both
			// constructors; runtimeStack is created once here for the whole session.
			runtimeStack = new GrowableStack<ModuleInstance>();
			bitmapTable = null;
			spriteTable = null;
			fileTable = null;

			// Initialise mouse availability

			globalRnd = new Random();

			mouseX = new Value( 0 );
			mouseY = new Value( 0 );
			mousepressed = new Value( new Value[] { mouseX, mouseY } );

			inmouseX = new Value( 0 );
			inmouseY = new Value( 0 );
			inmousebutton = new Value( 0 );
			inmouse = new Value( new Value[] { inmouseX, inmouseY, inmousebutton } );

			// SoundPlayer

			soundPlayer = new SoundPlayer();

			defaultPath = options.getString( "user.home" );		// User home gets over Cygwin problem 

			pragmasEnabled = options.getBool( "default.pragmas" );

			pluginPath = options.getString( "plugins.path", "" );

			if( options.getBool( "variable.observer" ) )
			{
				varobs = new IndexableLinkedList<VariableObserver>();
			}
			else
			{
				varobs = null;
			}

			// A missing user.home leaves defaultPath empty, and Path.Combine with an empty first
			// part yields the bare name, resolved against the process's current directory.
			if( defaultPath == null ) defaultPath = "";
			separator = Path.DirectorySeparatorChar.ToString();

			currentNamespace = new Namespace();						// Initial namespace

			// Defaults for system 

			globalRefreshRate = 17;

			Output.DebugLevel = 0;
			// globalModule gets id 0 here; initContext then registers it as slot 0 of the module
			// table.
			globalModule = new ModuleInstance();
			globalModule.ModuleId = 0;
			globalModule.description = "[default]";
		}

		/// <summary>
		/// 
		/// Initialise the relevant stacks and heaps for the current module, and
		/// return to departurePoint if specified
		/// 
		/// </summary>
		/// <param name="module"></param>

		void installModule( ModuleInstance module )
		{
			// Binding the module's DATA queue and its FOR and GOSUB stacks to interpreter fields
			// lets handlers use the running module's stacks without looking the module up.
			this.data = module.data;
			this.forStack = module.forStack;
			this.gosubStack = module.gosubStack;

			// The departure point is used once: the buffer jumps there and the field is cleared,
			// so a later install of the same activation starts from wherever the buffer then is.
			if( module.departurePoint != null )
			{
				module.code.setCodeRef( module.departurePoint );
				module.departurePoint = null;
			}
		}

		// Check for user Interrupt condition
		private bool userInterruptCheck()
		{
			// The flags are read from ioObject, so an external I/O object's own key handling
			// decides when programs are interrupted.
			return ioObject.isEscapePressed() || ioObject.isBreakPressed();
		}

		private void resetUserInterrupt()
		{
			ioObject.resetEscapePressed();
			ioObject.resetBreakPressed();
		}

		// Standard Output Channel-----------------------------------------------------------

		private void outputText( string str )
		{
      // While a capture file is open, text is written to the file as well as to the I/O object.
      if( captureFile != null )
			{
				capture( str );
			}

			ioObject.printText( str );
		}

		// Diagnostic Output Channel----------------------------------------------------------

		private void outputDiag( string str )
		{
			if( captureFile != null )
			{
				capture( str );
			}

			ioObject.printDebug( str );
		}

		// Error Output Channel---------------------------------------------------------------

		private void outputError( string str )
		{
			if( captureFile != null )
			{
				capture( str );
			}

			ioObject.printError( str );
		}

		// Clear the Screen ------------------------------------------------------------------

		private void outputClear()
		{
			ioObject.clearScreen();
		}

		// Basic I/O support methods --------------------------------------------------------

		// Read a line from the input device

		private string getInput()
		{
      string           str;

			str = ioObject.readLine();
			// Null from readLine means end of input; shutdownSystem saves the options and exits
			// the process.
			if( str == null ) shutdownSystem();		// End of input: quit

			return str;
		}

		// Set up output to write to file -----------------------------------------------------

		private void openCaptureFile( string filename )
		{
			// An open capture is closed first, so output goes to one capture file at a time. The
			// name is resolved against defaultPath, and the StreamWriter creates or overwrites the
			// file.
			if( captureFile != null )
			{
				closeCaptureFile();
			}

			captureFile = new StreamWriter( Path.Combine( defaultPath, filename ) );
		}

		// Terminate output to file -----------------------------------------------------------

		private void closeCaptureFile()
		{
			captureFile.Close();
			captureFile = null;
		}

		// Capture all output to a file and to output device ----------------------------------

		private void capture( string str )
		{
			// Without an open capture file the text goes to the normal output instead.
			if( captureFile == null )
			{
				outputText( str );
				return;
			}
			captureFile.Write( str );
		}

		// Utility methods to support functions and keywords

		private void assertParams( string f, int numParams, LinkedList<Value> parms )
		{
			// A null list is accepted for functions taking no parameters; otherwise the count must
			// match numParams exactly.
			if( (((parms == null)) && (numParams == 0)) ) return;

			if( parms.Count != numParams )
			{
				Env.error( 167, "Function " + f + " requires " + numParams + " parameters" );
			}
		}

		// Plugin management

		private TorlafenBasicPlugin loadPlugin( String pluginName )
		{
      TorlafenBasicPlugin       plugin = null;

			// A cache hit returns the stored plugin. A cached null marks an earlier failed load;
			// that entry is removed and the failure reported again.
			if( pluginTable.ContainsKey( pluginName ) )
			{
				// Cache hit
				plugin = (TorlafenBasicPlugin) pluginTable[pluginName];
				if( plugin == null )
				{
					// Previous load attempted and failed
					pluginTable.Remove( pluginName );
					Env.error( 220, pluginName );
				}
				else
				{
					// Previous load attempted and succeeded.
					return plugin;
				}
			}

      Assembly      loader = null;
      String        filePath = pluginName + ".dll";
      Boolean       foundInPluginPath = false;

			// Search order is the plugins.path folder, defaultPath, the current directory, the
			// roaming and local application data folders, the user's documents folder, Program
			// Files and the system directory. The first folder holding name.dll is used.
			if( !pluginPath.Equals( "" ) && File.Exists( pluginPath + Path.DirectorySeparatorChar + filePath ) )
			{
        // Option specified and file exists, so use standard code
				filePath = pluginPath + Path.DirectorySeparatorChar + filePath;
        foundInPluginPath = true;
			}

			if( !foundInPluginPath )
			{
				// Option not spacified and/or not file, so search in standard locations
        if (File.Exists(defaultPath + Path.DirectorySeparatorChar + filePath))
        {
          filePath = defaultPath + Path.DirectorySeparatorChar + filePath;
        }
        else if (File.Exists(Environment.CurrentDirectory + Path.DirectorySeparatorChar + filePath))
        {
          filePath = Environment.CurrentDirectory + Path.DirectorySeparatorChar + filePath;
        }
        else if (File.Exists(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + Path.DirectorySeparatorChar + filePath))
        {
          filePath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + Path.DirectorySeparatorChar + filePath;
        }
        else if (File.Exists(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + Path.DirectorySeparatorChar + filePath))
        {
          filePath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + Path.DirectorySeparatorChar + filePath;
        }
        else if (File.Exists(Environment.GetFolderPath(Environment.SpecialFolder.Personal) + Path.DirectorySeparatorChar + filePath))
        {
          filePath = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + Path.DirectorySeparatorChar + filePath;
        }
        else if (File.Exists(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles) + Path.DirectorySeparatorChar + filePath))
        {
          filePath = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles) + Path.DirectorySeparatorChar + filePath;
        }
        else if (File.Exists(Environment.SystemDirectory + Path.DirectorySeparatorChar + filePath))
        {
          filePath = Environment.SystemDirectory + Path.DirectorySeparatorChar + filePath;
        }
        else
        {
					// Not found in plugins.path or standard locations…
					Env.error( 220, pluginName );
				}
			}

			try
			{
				// The assembly's first exported type must be named exactly like the plugin; an
				// instance is created from its full name and cast to the plugin interface.
				loader = Assembly.LoadFrom(filePath);
				if( ( loader.GetExportedTypes()[0] ).Name.Equals( pluginName ) )
				{
					plugin = (TorlafenBasicPlugin) loader.CreateInstance( loader.GetExportedTypes()[0].FullName );
				}
				else
				{
					throw new Exception( "Plugin does not seem to be an TorlafenBasicPlugin" );
				}
			}
			catch( Exception e )
			{
				Env.error( 221, new string[] { pluginName, e.Message, e.StackTrace } );
			}

      // The instance is cached, so later calls with the same name skip the file search and the
      // assembly load.
      pluginTable.Add( pluginName, plugin );
			return plugin;
		}

		// ------------------------------------------------
		// Built-in functions to TorlafenBasic
		// ------------------------------------------------

	private Value functionSHELL( LinkedList<Value> parms )
		{
			// Runs each string argument as a shell command and returns a two-element array of
			// standard and error text. processShellCommand clears both buffers at its start, so
			// only the last command's text comes back, and redirected commands leave them empty.
			Value		stdoutstr = new Value( "" );
			Value		stderrstr = new Value( "" ); 

			for( int i = 0; i < parms.Count; i++ )
			{
				if( parms.ElementAt( i ).isString() )
				{
					// True means run or freerun pushed a new activation above the caller. The
					// caller is dropped, replaced by a fresh prompt context when it was
					// interactive, and the new module is pushed back on top before a restart
					// exception hands control to run().
					if( processShellCommand( parms.ElementAt( i ).getString() ) )
					{
						ModuleInstance	currentModule = runtimeStack.pop();			// Get sys module

						if( runtimeStack.peekTop().interactive )
						{
							runtimeStack.pop();										// Get off the interactive module to sync line nos
							enterInteractiveContext();
						}
						else
						{
							runtimeStack.pop();										// Remove
						}
						runtimeStack.push( currentModule );							// Push back to sync line nos

						throw new TorlafenBasicRestartInterpreter();
					}
				}
			}

			stdoutstr.setString( shellOutputString );
			stderrstr.setString( shellErrorString );

			return new Value( new Value[] { stdoutstr, stderrstr } );
		}

		private Value functionPROJECT( LinkedList<Value> parms )
		{
			// Takes a numeric variable reference, a string variable reference and a value, and
			// stores the value in whichever variable matches its type. With source n, destination
			// n$ and value "x" it stores "x" in n$ and returns 2; with value 5 it stores 5 in n
			// and returns 1.
			if( parms.Count != 3 ) Env.error( 249 );
			Value			sValue = parms.ElementAt( 0 );
			Value			dValue = parms.ElementAt( 1 );
			Value			mValue = parms.ElementAt( 2 );

			if( !sValue.isReference() || !dValue.isReference() )
			{
				Env.error( 248 );
			}

			string			destination = dValue.getReference();
			string			source = sValue.getReference();
			string			receiver = null;

			// Check if we can perform the permitted coercions

			if( !destination.EndsWith( "$" ) ) Env.error( 189 );
			if( source.EndsWith( "$" ) ) Env.error( 189 );

			if( mValue.isNumber() )
			{
				receiver = source;
			}
			else if( mValue.isString() )
			{
				receiver = destination;
			}
			else if( mValue.isArray() )
			{
				// Examine the element types in the array
				int		t = Value.getElementType( mValue );

				// For an array the element type decides: numeric elements go to the source and
				// string elements to the destination. Any other element type returns -1 without
				// storing.
				if( t == Value.Float || t == Value.Integer )
				{
					receiver = source;
				}
				else if( t == Value.String )
				{
					receiver = destination;
				}
				else
				{
					return new Value( -1 );
				}
			}
			else
			{
				// A value that is neither a number, a string nor an array returns 0 without
				// storing.
				return new Value( 0 );
			}

			// An existing local is updated with setValue; a missing one is defined with the value
			// itself and announced.
			Value			receiverValue = currentNamespace.getIfDefinedLocal( receiver );

			if( receiverValue == null )
			{
				currentNamespace.defineLocal( receiver, mValue );
				announceChange( receiver, mValue );
			}
			else
			{
				receiverValue.setValue( mValue );
				announceChange( receiver, receiverValue );
			}

			if( receiver.Equals( destination ) ) return new Value( 2 );
			return new Value( 1 );
		}

		private Value functionPLUGIN( LinkedList<Value> parms )
		{
			String			pluginName = "";
      TorlafenBasicPlugin   plugin = null;
      Value            result = null;

			if( parms.Count < 1 ) Env.error( 240 );

			// The first argument is the plugin name and is removed from the list, so the plugin
			// receives only its own arguments.
			Value			name = parms.First();

			parms.RemoveFirst();

			if( !name.isString() ) Env.error( 240 );
			pluginName = name.getString();

			plugin = loadPlugin( pluginName );
			if( plugin == null )
			{
				Env.error( 220 );
			}

			// The plugin receives the interpreter and its shared tables, so it can read or change
			// variables, screens, files, modules and images directly.
			result = plugin.runPlugin( this, parms, ioObject, options, currentNamespace, charTable, screenTable, fileTable, moduleTable, spriteTable, bitmapTable );

			if( result == null )
			{
				Env.error( 242, pluginName );
			}
			// A null result and one that Value.isValidValue rejects are reported with the plugin's
			// name.
			if( !Value.isValidValue( result ) )
			{
				Env.error( 241, pluginName );
			}

			// announceAll refreshes observers because the plugin was given the namespace and may
			// have changed any variable.
			announceAll( );

			return result;
		}

		private Value functionTYPEOF( LinkedList<Value> parameters )
		{
			assertParams( "TYPEOF", 1, parameters );

			// Arg coercion is done later, so we get the actual type of the
			// parameter and return it as a string.

			Value				arg = parameters.ElementAt( 0 );

			// The tests run integer, float, string, array in that order; anything else gives
			// UNDEFINED.
			if( arg.isInteger() ) return new Value( "INT" );
			if( arg.isFloat() ) return new Value( "FLOAT" );
			if( arg.isString() ) return new Value( "STRING" );
			if( arg.isArray() ) return new Value( "ARRAY" );
			
			return new Value( "UNDEFINED" );
		}

		private Value functionELEMENTTYPE( LinkedList<Value> parameters )
		{
			assertParams( "ELEMENTTYPE", 1, parameters );

			// Arg coercion is done later, so we get the actual type of the
			// parameter and return it as a string.

			Value			arg = parameters.ElementAt( 0 );

			// Non-arrays give ERROR; for arrays the answer comes from Value.getElementType, with
			// unrecognised element types given as UNDEFINED.
			if( !arg.isArray() ) return new Value( "ERROR" );

			int				type = Value.getElementType( arg );

			switch( type )
			{
				case Value.Float: return new Value( "FLOAT" );
				case Value.Integer: return new Value( "INT" );
				case Value.String : return new Value( "STRING" );
				default: return new Value( "UNDEFINED" );
			}
		}

		private Value functionABS( LinkedList<Value> parameters )
		{
			assertParams( "ABS", 1, parameters );

			Value arg = parameters.ElementAt( 0 );

			// The result keeps the argument's type: ABS(-3) is the integer 3 and ABS(-2.5) the
			// float 2.5.
			if( arg.isInteger() )
			{
				return new Value( System.Math.Abs( arg.getInteger() ) );
			}
			else if( arg.isFloat() )
			{
				return new Value( System.Math.Abs( arg.getFloat() ) );
			}
			else
			{
				Env.error( 138 );
			}
			return null;
		}

		private Value functionMODULE( LinkedList<Value> parameters )
		{
	    // The next free index of moduleTable becomes the new module's id. With no argument an
	    // empty module is registered; with a file name it is registered only if the file loads,
	    // and -1 is returned otherwise.
	    int moduleId = moduleTable.getNextAvailableIndex();
      ModuleInstance newModule = new ModuleInstance();

			newModule.ModuleId = moduleId;

			if( parameters.Count == 0 )
			{
				// Create a new module with no lines...

				moduleTable.add( moduleId, newModule );
				return new Value( moduleId );
			}

			Value	moduleName = parameters.ElementAt( 0 );

			if( !moduleName.isString() )
			{
				Env.error( 230 );
			}

			if( loadAnyFile( moduleName.getString(), newModule.code ) )
			{
				// Update detail and Stacks which are already setup

				newModule.description = moduleName.getString();
				moduleTable.add( moduleId, newModule );
				return new Value( moduleId );
			}
			return new Value( -1 );
		}

		private Value functionINJECT( LinkedList<Value> parameters )
		{
			assertParams( "INJECT", 2, parameters );

			Value 				mod = parameters.ElementAt( 0 );
			Value				lin = parameters.ElementAt( 1 );

			// Takes a module id and one line of source text that includes its line number.
			if( !mod.isInteger() || !lin.isString() ) Env.error( 231 );

			int					moduleId = mod.getInteger();
			string				line = lin.getString();

			ModuleInstance		theModule = moduleTable.get( moduleId );

			if( theModule == null ) Env.error( 232, "Module " + moduleId );

			// We might have to create an empty buffer

			try
			{
				if( theModule.code == null )
				{
					theModule.code = new LineBuffer();
				}

				// Create a new line....

				Line newLine = new Line( line );

				// addLine replaces an existing line with the same number, so INJECT can both add
				// and overwrite; initStacks then resets the module's stacks for the changed code.
				theModule.code.addLine( newLine );	// Replace
				theModule.initStacks( );		// For new lines.
			}
			catch( TorlafenBasicSyntaxError e )
			{
				// Return the error instead of an exception
				return new Value( e.SyntaxErrorString );
			}

			// An empty string reports success; a syntax error raised by the Line constructor
			// before addLine ran was returned above as its error text.
			return new Value( "" );
		}

		private Value functionPTEST( LinkedList<Value> parameters )
		{
			assertParams( "PTEST", 3, parameters );

			Value arg0 = parameters.ElementAt( 0 );
			Value arg1 = parameters.ElementAt( 1 );
			Value arg2 = parameters.ElementAt( 2 );

			if( !arg0.isInteger() || !arg1.isInteger() || !arg2.isInteger() )
			{
				Env.error( 169 );
			}

			// Returns the pixel value at x, y on the given screen. A missing screen and a failure
			// while reading the pixel both report error 175.
			GraphicsScreen	theScreen = screenTable.getScreen( arg0.getInteger() );

			if( theScreen == null ) Env.error( 175 );

			try
			{
				return new Value( theScreen.getPixel( arg1.getInteger(), arg2.getInteger() ) );
			}
			catch
			{
				Env.error( 175 );
			}
			return new Value( 0 );
		}

		private Value functionINT( LinkedList<Value> parameters )
		{
			assertParams( "INT", 1, parameters );

			Value arg = parameters.ElementAt( 0 );

			if( arg.isInteger() )
			{
				return new Value( arg.getInteger() );
			}
			else if( arg.isFloat() )
			{
				// The cast truncates toward zero: INT(2.7) is 2 and INT(-2.7) is -2.
				return new Value( (int) arg.getFloat() );
			}
			else
			{
				Env.error( 146 );
				return null;
			}
		}

		private Value functionFLOAT( LinkedList<Value> parameters )
		{
			assertParams( "FLOAT", 1, parameters );

			Value arg = parameters.ElementAt( 0 );

			if( arg.isInteger() )
			{
				return new Value( (float) arg.getInteger() );
			}
			else if( arg.isFloat() )
			{
				return new Value( arg.getFloat() );
			}
			else
			{
				Env.error( 145 );
				return null;
			}
		}

		private Value functionROUND( LinkedList<Value> parameters )
		{
			assertParams( "ROUND", 1, parameters );

			Value arg = parameters.ElementAt( 0 );

			if( arg.isInteger() )
			{
				return new Value( arg.getInteger() );
			}
			else if( arg.isFloat() )
			{
				// Math.Round rounds halves to the even neighbour, so ROUND(2.5) is 2.0 and
				// ROUND(3.5) is 4.0; the result stays a float.
				return new Value( (float) System.Math.Round( arg.getFloat() ) );
			}
			else
			{
				Env.error( 151 );
				return null;
			}
		}

		private Value functionRND( LinkedList<Value> parameters )
		{
			// NextDouble lies in [0, 1), so RND(10) returns a float from 0 up to but not including
			// 10, even for an integer argument. A negative argument mirrors the range below zero.
			double		r = globalRnd.NextDouble();

			assertParams( "RND", 1, parameters );

			Value arg = parameters.ElementAt( 0 );

			// random number between 0 and the argument

			if( arg.isInteger() )
			{
				return new Value( (float) ( r * arg.getInteger() ) );
			}
			else if( arg.isFloat() )
			{
				return new Value( (float) ( r * arg.getFloat() ) );
			}
			else
			{
				Env.error( 150 );
				return null;
			}
		}

		private Value functionHEX( LinkedList<Value> parameters )
		{
			assertParams( "HEX$", 1, parameters );

			Value arg = parameters.ElementAt( 0 );

			if( !arg.isInteger() )
			{
				Env.error( 86 );
			}
			// Convert.ToString with a base gives lower-case digits and two's complement for
			// negatives: HEX$(255) is "ff" and HEX$(-1) is "ffffffff".
			return new Value( Convert.ToString( arg.getInteger(), 16 ) );
		}

		private Value functionOCT( LinkedList<Value> parameters )
		{
			assertParams( "OCT$", 1, parameters );

			Value arg = parameters.ElementAt( 0 );

			if( !arg.isInteger() )
			{
				Env.error( 87 );
			}
			// OCT$(8) is "10"; negative arguments come out in two's complement.
			return new Value( Convert.ToString( arg.getInteger(), 8 ) );
		}

		private Value functionBIN( LinkedList<Value> parameters )
		{
			assertParams( "BIN$", 1, parameters );

			Value arg = parameters.ElementAt( 0 );

			if( !arg.isInteger() )
			{
				Env.error( 84 );
			}
			// BIN$(5) is "101"; a negative argument comes out as 32 binary digits.
			return new Value( Convert.ToString( arg.getInteger(), 2 ) );
		}

		private Value functionSQR( LinkedList<Value> parameters )
		{
			assertParams( "SQR", 1, parameters );

			Value arg = parameters.ElementAt( 0 );

			if( arg.isInteger() )
			{
				// Integer and float arguments both produce a float; a negative argument gives NaN
				// from Math.Sqrt.
				return new Value( (float) System.Math.Sqrt( arg.getInteger() ) );
			}
			else if( arg.isFloat() )
			{
				return new Value( (float) System.Math.Sqrt( arg.getFloat() ) );
			}
			else
			{
				Env.error( 153 );
				return null;
			}
		}

		private Value functionLN( LinkedList<Value> parameters )
		{
			assertParams( "LN", 1, parameters );

			Value arg = parameters.ElementAt( 0 );

			if( arg.isInteger() )
			{
				// LN is the natural logarithm and LOG further down the base-10 one. Zero gives
				// negative infinity and negative arguments NaN.
				return new Value( (float)System.Math.Log( arg.getInteger() ) );
			}
			else if( arg.isFloat() )
			{
				return new Value( (float)System.Math.Log( arg.getFloat() ) );
			}
			else
			{
				Env.error( 147 );
				return null;
			}
		}

		private Value functionEXP( LinkedList<Value> parameters )
		{
			assertParams( "EXP", 1, parameters );

			Value arg = parameters.ElementAt( 0 );

			if( arg.isInteger() )
			{
				return new Value( (float)System.Math.Exp( arg.getInteger() ) );
			}
			else if( arg.isFloat() )
			{
				return new Value( (float)System.Math.Exp( arg.getFloat() ) );
			}
			else
			{
				Env.error( 144 );
				return null;
			}
		}

		private Value functionLOG( LinkedList<Value> parameters )
		{
			assertParams( "LOG", 1, parameters );

			Value arg = parameters.ElementAt( 0 );

			if( arg.isInteger() )
			{
				return new Value( (float)System.Math.Log10( arg.getInteger() ) );
			}
			else if( arg.isFloat() )
			{
				return new Value( (float)System.Math.Log10( arg.getFloat() ) );
			}
			else
			{
				Env.error( 148 );
				return null;
			}
		}

		private Value functionSIN( LinkedList<Value> parameters )
		{
			assertParams( "SIN", 1, parameters );

			Value arg = parameters.ElementAt( 0 );

			if( arg.isInteger() )
			{
				// SIN, COS, TAN and the inverse functions work in radians; RAD and DEG convert.
				return new Value( (float)System.Math.Sin( arg.getInteger() ) );
			}
			else if( arg.isFloat() )
			{
				return new Value( (float)System.Math.Sin( arg.getFloat() ) );
			}
			else
			{
				Env.error( 152 );
				return null;
			}
		}

		private Value functionCOS( LinkedList<Value> parameters )
		{
			assertParams( "COS", 1, parameters );

			Value arg = parameters.ElementAt( 0 );

			if( arg.isInteger() )
			{
				return new Value( (float)System.Math.Cos( arg.getInteger() ) );
			}
			else if( arg.isFloat() )
			{
				return new Value( (float)System.Math.Cos( arg.getFloat() ) );
			}
			else
			{
				Env.error( 142 );
				return null;
			}
		}

		private Value functionTAN( LinkedList<Value> parameters )
		{
			assertParams( "TAN", 1, parameters );

			Value arg = parameters.ElementAt( 0 );

			if( arg.isInteger() )
			{
				return new Value( (float)System.Math.Tan( arg.getInteger() ) );
			}
			else if( arg.isFloat() )
			{
				return new Value( (float)System.Math.Tan( arg.getFloat() ) );
			}
			else
			{
				Env.error( 154 );
				return null;
			}
		}

		private Value functionDEG( LinkedList<Value> parameters )
		{
			assertParams( "DEG", 1, parameters );

			Value arg = parameters.ElementAt( 0 );

			if( arg.isInteger() )
			{
				// Converts radians to degrees: DEG(PI) is about 180.
				return new Value( (float) ( ( 180.0 / System.Math.PI ) * arg.getInteger() ) );
			}
			else if( arg.isFloat() )
			{
				return new Value( (float) ( ( 180.0 / System.Math.PI ) * arg.getFloat() ) );
			}
			else
			{
				Env.error( 143 );
				return null;
			}
		}

		private Value functionRAD( LinkedList<Value> parameters )
		{
			assertParams( "RAD", 1, parameters );

			Value arg = parameters.ElementAt( 0 );

			if( arg.isInteger() )
			{
				// RAD(180) is about 3.14159; the integer argument is divided as a double, so
				// RAD(90) is not truncated before the multiply.
				return new Value( (float) ( arg.getInteger() / 180.0 * System.Math.PI ) );
			}
			else if( arg.isFloat() )
			{
				return new Value( (float) ( arg.getFloat() / 180.0 * System.Math.PI ) );
			}
			else
			{
				Env.error( 149 );
				return null;
			}
		}

		private Value functionASIN( LinkedList<Value> parameters )
		{
			assertParams( "ASIN", 1, parameters );

			Value arg = parameters.ElementAt( 0 );

			if( arg.isInteger() )
			{
				// Arguments outside -1 to 1 give NaN from Math.Asin; ACOS behaves the same.
				return new Value( (float)System.Math.Asin( arg.getInteger() ) );
			}
			else if( arg.isFloat() )
			{
				return new Value( (float)System.Math.Asin( arg.getFloat() ) );
			}
			else
			{
				Env.error( 140 );
				return null;
			}
		}

		private Value functionACOS( LinkedList<Value> parameters )
		{
			assertParams( "ACOS", 1, parameters );

			Value arg = parameters.ElementAt( 0 );

			if( arg.isInteger() )
			{
				return new Value( (float)System.Math.Acos( arg.getInteger() ) );
			}
			else if( arg.isFloat() )
			{
				return new Value( (float)System.Math.Acos( arg.getFloat() ) );
			}
			else
			{
				Env.error( 139 );
				return null;
			}
		}

		private Value functionATAN( LinkedList<Value> parameters )
		{
			assertParams( "ATAN", 1, parameters );

			Value arg = parameters.ElementAt( 0 );

			if( arg.isInteger() )
			{
				return new Value( (float)System.Math.Atan( arg.getInteger() ) );
			}
			else if( arg.isFloat() )
			{
				return new Value( (float)System.Math.Atan( arg.getFloat() ) );
			}
			else
			{
				Env.error( 141 );
				return null;
			}
		}

		private Value functionEOF( LinkedList<Value> parameters )
		{
			assertParams( "EOF", 1, parameters );
			Value arg = parameters.ElementAt( 0 );

			if( !arg.isInteger() ) Env.error( 59 );

			// Returns 1 at end of file for the handle and 0 otherwise.
			if( fileTable.endOfFile( arg.getInteger() ) ) return new Value( 1 );
			return new Value( 0 );
		}

		private Value functionSCOPE()
		{
			// Reports the namespace's scopeCount; SCOPE statements and lambda calls enter scopes
			// and DESCOPE leaves them.
			return new Value( currentNamespace.scopeCount() );
		}

		private Value functionPI()
		{
			return new Value( 3.14159265358979323846f );
		}

		private Value functionSTR( LinkedList<Value> parameters )
		{
			assertParams( "STR$", 1, parameters );

			Value arg = parameters.ElementAt( 0 );

			if( !arg.isNumber() ) Env.error( 89 );

			if( arg.isInteger() )
			{
				return new Value( "" + arg.getInteger() );
			}
			else
			{
				// Floats use the invariant culture, so the decimal separator is a point whatever
				// the machine's regional settings.
				return new Value( arg.getFloat().ToString( System.Globalization.CultureInfo.InvariantCulture ) );
			}
		}

		private Value functionCHR( LinkedList<Value> parameters )
		{
			assertParams( "CHR$", 1, parameters );

			Value arg = parameters.ElementAt( 0 );

			if( !arg.isInteger() )
			{
				Env.error( 85 );
			}

			// The integer is cast to one UTF-16 char: CHR$(65) is "A".
			return new Value( "" + ( char ) arg.getInteger() );
		}

		private Value functionTIME( LinkedList<Value> parameters )
		{
			assertParams( "TIME$", 0, parameters );
			// DateTime.Now.Ticks counts 100-nanosecond intervals since the start of year 1 in
			// local time; the difference between two readings gives elapsed time.
			return new Value( "" + DateTime.Now.Ticks );
		}

		private Value functionERROR( LinkedList<Value> parameters )
		{
			assertParams( "ERROR$", 1, parameters );

			Value code = parameters.ElementAt( 0 );
			if( !code.isInteger() ) Env.error( 64 );

			// Returns the message text that Env holds for the given error code.
			return new Value( Env.getErrorString( code.getInteger() ) );
		}

		private Value functionERRORcode( LinkedList<Value> parameters )
		{
			assertParams( "ERROR", 0, parameters );

			int code = runningModule.exceptionCode;

			// The stored code is reset to -1 after reading, so a second call without a new trapped
			// error returns -1.
			runningModule.exceptionCode = -1;

			return new Value( code );
		}


		private Value functionASC( LinkedList<Value> parameters )
		{
			assertParams( "ASC", 1, parameters );

			Value arg = parameters.ElementAt( 0 );

			if( !arg.isString() )
			{
				Env.error( 90 );
			}

			string str = arg.getString();

			// An empty string is reported as an error; otherwise the UTF-16 code of the first
			// character is returned, so ASC("A") is 65.
			if( str.Length == 0 )
			{
				Env.error( 58 );
			}

			return new Value( ( int ) ( str[0] ) );
		}

		private Value functionSGN( LinkedList<Value> parameters )
		{
			assertParams( "SGN", 1, parameters );

			Value arg = parameters.ElementAt( 0 );

			if( !arg.isNumber() )
			{
				Env.error( 88 );
			}


			// Returns the integer -1, 0 or 1 for both integer and float arguments.
			float v = arg.getNumber();
			if( v < 0 ) return new Value( -1 );
			if( v == 0 ) return new Value( 0 );
			return new Value( 1 );
		}

		private Value functionVAL( LinkedList<Value> parameters )
		{
			Value arg;
      String input;

			assertParams( "VAL", 1, parameters );

			arg = parameters.ElementAt( 0 );

			if( !arg.isString() ) Env.error( 97 );

			input = arg.getString();

			// The text is upper-cased and trimmed first, so prefixes ignore case: VAL("&hff") is
			// 255 and VAL("&B101") is 5. Text containing a point parses as an invariant-culture
			// float, so VAL(" 2.5 ") is 2.5; anything else must parse as an int.
			input = input.ToUpper();
			input = input.Trim();

			if( input.StartsWith( "&H" ) )
			{
				return new Value( Convert.ToInt32( input.Substring( 2 ), 16 ) );
			}
			else if( input.StartsWith( "&O" ) )
			{
				return new Value( Convert.ToInt32( input.Substring( 2 ), 8 ) );
			}
			else if( input.StartsWith( "&B" ) )
			{
				return new Value( Convert.ToInt32( input.Substring( 2 ), 2 ) );
			}
			else if( input.Contains( "." ) )
			{
				return new Value( float.Parse( input, System.Globalization.CultureInfo.InvariantCulture ) );
			}
			else
			{
				return new Value( int.Parse( input ) );
			}
		}

		// Errors specify which argument is at fault

		private Value functionMID( LinkedList<Value> parameters )
		{
			assertParams( "MID$", 3, parameters );

			Value arg = parameters.ElementAt( 0 );
			Value arg1 = parameters.ElementAt( 1 );
			Value arg2 = parameters.ElementAt( 2 );

			if( !arg.isString() ) Env.error( 94 );
			if( ( !arg1.isInteger() ) || ( !arg2.isInteger() ) )
			{
				Env.error( 133 );
			}

			// The start is 1-based and the third argument is a length: MID$("HELLO", 2, 3) calls
			// Substring(1, 3) and gives "ELL". A range past the end throws from Substring.
			return new Value( arg.getString().Substring( arg1.getInteger() - 1, arg2.getInteger() ) );
		}

		private Value functionLEFT( LinkedList<Value> parameters )
		{
			assertParams( "LEFT$", 2, parameters );

			Value arg = parameters.ElementAt( 0 );
			Value arg1 = parameters.ElementAt( 1 );

			if( !arg.isString() ) Env.error( 91 );
			if( !arg1.isInteger() ) Env.error( 129 );

			// LEFT$("HELLO", 2) is "HE"; Substring throws if the count exceeds the length.
			return new Value( arg.getString().Substring( 0, arg1.getInteger() ) );
		}

		private Value functionRIGHT( LinkedList<Value> parameters )
		{
			assertParams( "RIGHT$", 2, parameters );

			Value arg = parameters.ElementAt( 0 );
			Value arg1 = parameters.ElementAt( 1 );

			if( !arg.isString() ) Env.error( 95 );
			if( !arg1.isInteger() ) Env.error( 179 );

			int			len = arg.getString().Length;

			// Takes the last n characters: "HELLO" with 2 has length 5, so Substring(3) gives
			// "LO".
			return new Value( arg.getString().Substring( len - arg1.getInteger() ) );
		}

		private Value functionLENGTH( LinkedList<Value> parameters )
		{
			assertParams( "LEN", 1, parameters );

			Value arg = parameters.ElementAt( 0 );

			if( !arg.isString() )
			{
				Env.error( 92 );
			}
			return new Value( arg.getString().Length );
		}

		private Value functionUPPER( LinkedList<Value> parameters )
		{
			assertParams( "UPPER$", 1, parameters );

			Value arg = parameters.ElementAt( 0 );

			if( !arg.isString() )
			{
				Env.error( 96 );
			}
			return new Value( arg.getString().ToUpper() );
		}

		private Value functionLOWER( LinkedList<Value> parameters )
		{
			assertParams( "LOWER$", 1, parameters );
			Value arg = parameters.ElementAt( 0 );

			if( !arg.isString() )
			{
				Env.error( 93 );
			}

			return new Value( arg.getString().ToLower() );
		}

		private Value functionOPEN( LinkedList<Value> parameters )
		{
			assertParams( "OPEN", 2, parameters );

			Value arg = parameters.ElementAt( 0 );
			Value arg1 = parameters.ElementAt( 1 );

			if( (!arg.isString()) || (!arg1.isInteger()) ) Env.error( 162 );

			// The name is resolved against defaultPath and the integer mode passed to
			// FileTable.openFile; the handle returned is what GET, PUT, EOF and CLOSE take.
			int			handle = fileTable.openFile( Path.Combine( defaultPath, arg.getString() ), arg1.getInteger() );
			return new Value( handle );
		}

		private Value functionCONTAINS( LinkedList<Value> parameters )
		{
			assertParams( "CONTAINS", 2, parameters );

			Value main = parameters.ElementAt( 0 );
			Value sub = parameters.ElementAt( 1 );

			if( !main.isString() || !sub.isString() ) Env.error( 50 );

			// Returns the 0-based position of the first match or -1, not a truth value:
			// CONTAINS("HELLO", "L") is 2 and CONTAINS("HELLO", "Z") is -1.
			return new Value( main.getString().IndexOf( sub.getString(), 0 ) );
		}

		private Value functionMATCHES( LinkedList<Value> parameters )
		{
			assertParams( "MATCHES", 2, parameters );

			Value main = parameters.ElementAt( 0 );
			Value sub = parameters.ElementAt( 1 );

			if( !main.isString() || !sub.isString() ) Env.error( 132 );

			// Returns 1 or 0 from Tools.stringMatches, with the pattern as the second argument.
			if( Tools.stringMatches( main.getString(), sub.getString() ) )
			{
				return new Value( 1 );
			}
			return new Value( 0 );
		}

		private Value functionKEYTOCHAR( LinkedList<Value> parameters )
		{
			assertParams( "KEYTOCHAR", 1, parameters );
			
      Value key = parameters.ElementAt( 0 );

			if( !key.isString() ) Env.error( 262 );
			
      String seq = Env.sequenceToChar( key.getString() );
			
      // Env returns null for an unrecognised key sequence; that becomes an empty string, as in
      // CHARTOKEY below.
      if( seq == null)
			{
				return new Value( "" );
			}
			return new Value( seq );
		}

		private Value functionCHARTOKEY( LinkedList<Value> parameters )
		{
			assertParams( "CHARTOKEY", 1, parameters );
			
      Value ch = parameters.ElementAt( 0 );

			if( !ch.isString() ) Env.error( 262 );
			
      String key = Env.charToSequence( ch.getString() );
			
      if( key == null)
			{
				return new Value( "" );
			}
			return new Value( key );
		}

		private Value functionKEYPRESSED( LinkedList<Value> parameters )
		{
			assertParams( "KEYPRESSED", 3, parameters );
      
      Value id = parameters.ElementAt( 0 );
			Value key = parameters.ElementAt( 1 );
			Value reset = parameters.ElementAt( 2 );

			if( ( !key.isString() ) || ( !id.isInteger() ) || ( !reset.isInteger() ) )
			{
				Env.error( 219 );
			}

      GraphicsScreen        screen = screenTable.getScreen( id.getInteger() );

			try
			{
				if( screen == null ) Env.error( 175 );
        Boolean             result;

				// The key name is upper-cased before the screen checks it, so key names ignore
				// case; the reset argument is passed on to the screen unchanged. The result is 1
				// or 0.
				result = screen.keypressed( key.getString().ToUpper(), reset.getInteger() );
				if( result ) return new Value( 1 );
				return new Value( 0 );
			}
			catch
			{
				Env.error( 175 );
			}

			return new Value( 0 );
		}

		private Value functionMOUSEPRESSED( LinkedList<Value> parameters )
		{
			assertParams( "MOUSEPRESSED", 3, parameters );

			Value id = parameters.ElementAt( 0 );
			Value button = parameters.ElementAt( 1 );
			Value reset = parameters.ElementAt( 2 );

			if( (!button.isInteger()) || (!id.isInteger()) || (!reset.isInteger()) )
			{
				Env.error( 219 );
			}

      GraphicsScreen        gs = screenTable.getScreen( id.getInteger() );

			if( gs == null ) Env.error( 175 );

      Int32[]               pos;

			try
			{
				pos = gs.mousepressed( button.getInteger(), reset.getInteger() );
			}
			catch
			{
				Env.error( 175 );
				pos = null;
      }

			// A null position from the screen, meaning the button was not pressed, is stored as
			// -1, -1.
			if( pos == null )
			{
				mouseX.setInteger( -1 );
				mouseY.setInteger( -1 );
			}
			else
			{
				mouseX.setInteger( pos[0] );
				mouseY.setInteger( pos[1] );
			}
			
      if( mousepressed == null )
			{
				mousepressed = new Value( new Value[] { mouseX, mouseY } );
			}

			// The shared vector is returned as a deep copy, so the program's value is separate
			// from the fields that later calls overwrite.
			return mousepressed.deepCopy();
		}

		private Value functionGET( LinkedList<Value> parameters )
		{		
			assertParams( "GET", 1, parameters );

			Value arg = parameters.ElementAt( 0 );

			if( !arg.isInteger() ) Env.error( 79 );

			// Reads the next line from the file handle as a string.
			return new Value( fileTable.readLine( arg.getInteger() ) );
		}
			
		private Value functionFORMAT( LinkedList<Value> parameters )
		{
			assertParams( "FORMAT$", 3, parameters );

			Value arg = parameters.ElementAt( 0 );
			Value arg1 = parameters.ElementAt( 1 );
			Value arg2 = parameters.ElementAt( 2 );

			if( !arg1.isInteger() || !arg2.isInteger() )
			{
				Env.error( 79 );
			}

			int len = arg1.getInteger();
			int type = arg2.getInteger();
      String str = arg.convertToString();

			// Pads the string form of the first argument to width len. A value already at least
			// len long is returned as it is, not cut.
			if( str.Length >= len ) return new Value( str );

			int leading, trailing;

			// Justifications are 0 LEFT, 1 CENTRE, 2 RIGHT

			leading = trailing = 0;

			// Type 2 right-justifies, type 1 centres with any odd space on the right, and other
			// values left-justify. Centring "abc" in 8: leading = (8 - 3) / 2 = 2, trailing 2, and
			// 2 + 2 + 3 = 7 < 8 adds one more trailing space.
			switch( type )
			{
				case 2:
					{
						leading = ( len - str.Length );
						break;
					}
				case 1:
					{
						leading = ( len - str.Length ) / 2;
						trailing = leading;
						if( leading + trailing + str.Length < len )
						{
							trailing++;
						}
						break;
					}
				default:
					{
						trailing = ( len - str.Length );
						break;
					}
			}

			// Add padding for extra characters

			for( int i = 0; i < leading; i++ ) str = " " + str;
			for( int i = 0; i < trailing; i++ ) str = str + " ";

			return new Value( str );
		}

		private Value functionINKEY( LinkedList<Value> parameters )
		{
			assertParams( "INKEY$", 1, parameters );
      Value           sh = parameters.ElementAt( 0 );
      String          key = null;

			if( !sh.isInteger() ) Env.error( 80 );

      Int32           screenId = sh.getInteger();

			// Id -1 reads from the console I/O object, which waits for a key; any other id asks
			// that graphics screen for its next key.
			if( screenId == -1 )
			{
				// Request terminal I/O
				try
				{
					key = ioObject.waitForKeyPress();
				}
				catch
				{
					Env.error( 261 );
        }
			}
			else
			{
				// Request graphics screen

        GraphicsScreen gs = screenTable.getScreen(screenId);

				if( gs == null ) Env.error( 175 );
				try
				{
					key = gs.inkey();
					// Escape or break pressed in the screen window are copied to the I/O object,
					// so run() acts on them like console interrupts.
					if( gs.userInterruptPressed() )
					{
						ioObject.setUserInterrupts( gs.EscapePressed, gs.BreakPressed );
						gs.resetUserInterrupt();
					}
				}
				catch
				{
					Env.error( 175 );
				}
			}

			// A null key or a pending interrupt throws a restart exception; run() swallows it, and
			// the interrupt check at the top of its statement loop then stops or breaks the
			// program.
			if( ( key == null ) || ( userInterruptCheck() ) ) throw new TorlafenBasicRestartInterpreter();

			return new Value( key );
		}

		private Value functionINMOUSE( LinkedList<Value> parameters )
		{
			assertParams( "INMOUSE", 1, parameters );

			Value arg = parameters.ElementAt( 0 );

			if( !arg.isInteger() )
			{
				Env.error( 81 );
			}

      GraphicsScreen        gs = screenTable.getScreen( arg.getInteger() );

			if( gs == null ) Env.error( 175 );

			try
			{
				// The screen reports x, y and button state, which are stored in the shared vector
				// and returned as a deep copy.
				Int32[]             pos = gs.inmouse();

				inmouseX.setInteger( pos[0] );
				inmouseY.setInteger( pos[1] );
				inmousebutton.setInteger( pos[2] );
				return inmouse.deepCopy();
			}
			catch
			{
				Env.error( 175 );
			}

			inmouseX.setInteger( -1 );
			inmouseY.setInteger( -1 );
			inmousebutton.setInteger( 0 );
			return inmouse.deepCopy();
		}

		private Value functionTRIM( LinkedList<Value> parameters )
		{
			assertParams( "TRIM$", 1, parameters );

			Value source = parameters.ElementAt( 0 );

			if( !source.isString() ) Env.error( 262 );

			return new Value( source.getString().Trim() );
		}

		private Value functionSPLIT( LinkedList<Value> parameters )
		{
			assertParams( "SPLIT$", 2, parameters );

			Value divider = parameters.ElementAt( 0 );
			Value source = parameters.ElementAt( 1 );

			if( !divider.isString() || !source.isString() ) Env.error( 262 );

			string src = source.getString();
			// The divider is the first argument and empty pieces are kept: splitting "a,,b" on ","
			// gives ["a", "", "b"].
			string[] r = src.Split( new string[]{ divider.getString() }, StringSplitOptions.None );
			Value[] v = new Value[r.Length];

			for( int i = 0; i < r.Length; i++ )
			{
				if( r[i] == null )
				{
					v[i] = new Value( "" );
				}
				else
				{
					v[i] = new Value( r[i] );
				}
			}

			return new Value( v );
		}

		private Value functionDIMENSIONS( LinkedList<Value> parameters )
		{
			assertParams( "DIMENSIONS", 1, parameters );

      Value             arg = parameters.ElementAt( 0 );

      if( !arg.isInteger() ) Env.error( 263 );

      int screenId = arg.getInteger();

      int[]             dimensions;

      dimensions = new int[2];

			// Let console be a special case
			
      if( screenId == -1 )
			{ 
				// Id -1 gives the console size in columns and rows; otherwise the graphics
				// screen's width and height are returned, as a two-element integer array.
				dimensions[0] = ioObject.columns();
				dimensions[1] = ioObject.rows();
			}
			else
			{
        GraphicsScreen gs = screenTable.getScreen(screenId);

				if( gs == null ) Env.error();
        Size size = gs.ScreenSize;
				dimensions[0] = size.Width;
				dimensions[1] = size.Height;
			}

			return Value.createArrayOfInteger( dimensions );
		}

		private Value functionFILES( LinkedList<Value> parameters )
		{
      Boolean       returnAll = false;

			// No argument, or an empty list, lists everything in defaultPath; one argument is a
			// wildcard pattern applied to files and folders at the top level only.
			if( parameters == null )
			{
				returnAll = true;
			}
			else if( parameters.Count == 0 )
			{
				returnAll = true;
			}
			else
			{
				assertParams( "FILES", 1, parameters );
			}

      DirectoryInfo             theDir = new DirectoryInfo( defaultPath );
      FileInfo[]                files;
      DirectoryInfo[]           dirs;

			if( !theDir.Exists ) Env.error( 77 );

      if (returnAll)
      {
        files = theDir.GetFiles();
        dirs = theDir.GetDirectories();
      }
      else
      {
        Value       matchv = parameters.ElementAt(0);

        if (!matchv.isString()) Env.error( 66 );

        String match = matchv.getString();

        files = theDir.GetFiles(match, SearchOption.TopDirectoryOnly);
        dirs = theDir.GetDirectories(match, SearchOption.TopDirectoryOnly);
      }

      LinkedList<Value>         rVals = new LinkedList<Value>();

			// File names come first, then directory names, without paths.
			foreach( FileInfo d in files )
			{
				rVals.AddLast( new Value( d.Name ) );
			}
			foreach( DirectoryInfo d in dirs )
			{
				rVals.AddLast( new Value( d.Name ) );
			}

			return new Value( rVals );
		}

		// ----------------------------------------------
		// evaluateFunction
		//
		// Entry point for evaluation of intrinsics and inbuilt functions 
		// and plugins.

		private Value evaluateFunction(string str, int functionOp, LinkedList<Value> arrayOfvalues )
		{
			// Dispatch for built-in functions on the functionOpcode stored in the shunt; a
			// negative opcode means the name was not recognised.
			if (functionOp < 0)
			{
				Env.error( 205, "Identifier " + str + " unrecognised" );
			}

			switch( functionOp )
			{
				case Op.ABS_TOKEN:
          return functionABS(arrayOfvalues);
				case Op.PTEST_TOKEN:
          return functionPTEST(arrayOfvalues);
				// PI and the SCOPE function are called without the argument list.
				case Op.PI_TOKEN:
          return functionPI();
				case Op.INT_TOKEN:
          return functionINT(arrayOfvalues);
				case Op.EOF_TOKEN:
          return functionEOF(arrayOfvalues);
				case Op.OPEN_TOKEN:
          return functionOPEN(arrayOfvalues);
				case Op.GET_TOKEN:
					return functionGET(arrayOfvalues);
				case Op.DEG_TOKEN:
					return functionDEG(arrayOfvalues);
				case Op.RAD_TOKEN:
					return functionRAD(arrayOfvalues);
				case Op.FLOAT_TOKEN:
					return functionFLOAT(arrayOfvalues);
				case Op.ROUND_TOKEN:
					return functionROUND(arrayOfvalues);
				case Op.RND_TOKEN:
					return functionRND(arrayOfvalues);
				case Op.HEX_TOKEN:
					return functionHEX(arrayOfvalues);
				case Op.OCT_TOKEN:
					return functionOCT(arrayOfvalues);
				case Op.BIN_TOKEN:
					return functionBIN(arrayOfvalues);
				case Op.SQR_TOKEN:
					return functionSQR(arrayOfvalues);
				case Op.LN_TOKEN:
					return functionLN(arrayOfvalues);
				case Op.EXP_TOKEN:
					return functionEXP(arrayOfvalues);
				case Op.LOG_TOKEN:
					return functionLOG(arrayOfvalues);
				case Op.SIN_TOKEN:
					return functionSIN(arrayOfvalues);
				case Op.COS_TOKEN:
					return functionCOS(arrayOfvalues);
				case Op.TAN_TOKEN:
					return functionTAN(arrayOfvalues);
				case Op.ACOS_TOKEN:
					return functionACOS(arrayOfvalues);
				case Op.ASIN_TOKEN:
					return functionASIN(arrayOfvalues);
				case Op.ATAN_TOKEN:
					return functionATAN(arrayOfvalues);
				case Op.STR_TOKEN:
					return functionSTR(arrayOfvalues);
				case Op.CHR_TOKEN:
					return functionCHR(arrayOfvalues);
				case Op.VAL_TOKEN:
					return functionVAL(arrayOfvalues);
				case Op.MID_TOKEN:
					return functionMID(arrayOfvalues);
				case Op.LEFT_TOKEN:
					return functionLEFT(arrayOfvalues);
				case Op.RIGHT_TOKEN:
					return functionRIGHT(arrayOfvalues);
				case Op.LEN_TOKEN:
					return functionLENGTH(arrayOfvalues);
				case Op.CONTAINS_TOKEN:
					return functionCONTAINS(arrayOfvalues);
				case Op.MATCHES_TOKEN:
					return functionMATCHES(arrayOfvalues);
				case Op.TIME_TOKEN:
					return functionTIME(arrayOfvalues);
				case Op.ERRORSTRING_TOKEN:
					return functionERROR(arrayOfvalues);
				case Op.ERRORCODE_TOKEN:
					return functionERRORcode(arrayOfvalues);
				case Op.ASC_TOKEN:
					return functionASC(arrayOfvalues);
				case Op.SGN_TOKEN:
					return functionSGN(arrayOfvalues);
				case Op.UPPER_TOKEN:
					return functionUPPER(arrayOfvalues);
				case Op.LOWER_TOKEN:
					return functionLOWER(arrayOfvalues);
				case Op.INKEY_TOKEN:
					return functionINKEY(arrayOfvalues);
				case Op.INMOUSE_TOKEN:
					return functionINMOUSE(arrayOfvalues);
				case Op.FILES_TOKEN:
					return functionFILES(arrayOfvalues);
				case Op.PLUGIN_TOKEN:
					return functionPLUGIN(arrayOfvalues);
				case Op.SCOPEFUNCTION_TOKEN:
					return functionSCOPE();
				case Op.KEYPRESSED_TOKEN:
					return functionKEYPRESSED( arrayOfvalues );
				case Op.MOUSEPRESSED_TOKEN:
					return functionMOUSEPRESSED(arrayOfvalues);
				case Op.FORMAT_TOKEN:
					return functionFORMAT(arrayOfvalues);
				case Op.MODULEFUNCTION_TOKEN:
					return functionMODULE(arrayOfvalues);
				case Op.INJECT_TOKEN:
					return functionINJECT(arrayOfvalues);
				case Op.TYPEOF_TOKEN:
					return functionTYPEOF(arrayOfvalues);
				case Op.ELEMENTTYPE_TOKEN:
					return functionELEMENTTYPE(arrayOfvalues);
				case Op.PROJECT_TOKEN:
					return functionPROJECT(arrayOfvalues);
				case Op.SHELL_TOKEN:
					return functionSHELL(arrayOfvalues);
				case Op.KEYTOCHARFUNCTION_TOKEN:
					return functionKEYTOCHAR(arrayOfvalues);
				case Op.CHARTOKEYFUNCTION_TOKEN:
					return functionCHARTOKEY(arrayOfvalues);
				case Op.TRIMFUNCTION_TOKEN:
					return functionTRIM(arrayOfvalues);
				case Op.SPLITFUNCTION_TOKEN:
					return functionSPLIT(arrayOfvalues);
				case Op.DIMENSIONSFUNCTION_TOKEN:
					return functionDIMENSIONS(arrayOfvalues);
				default:
					{
						Env.error( 205, "Identifier " + str + " unrecognised");
					}
					break;
			}
			return null;
		}

		// ---------------------------------------
		// evaluateLambda - lambda evaluator
		//
		// Lambdas are injected into the interpreter environment
		// when they are defined. Thus their scope is local and
		// the syntax analyser only really needs to raise an error
		// if @lambda@ is used when its already a global variable.

		private Value evaluateLambda(	CalsaLio.Statements.DefFn	lambda, LinkedList<Value> parameters )
		{
			LinkedList<string>			parameterNames = lambda.ParameterNames;
			Expression					anExpression = lambda.LambdaExpression;

			// The argument count must equal the number of declared parameters.
			if( parameterNames.Count != parameters.Count ) Env.error( 156, lambda.FunctionName );

			// Setup environment

			currentNamespace.enterScope();
			// Parameters are bound in a new scope, so they hide variables of the same name while
			// the body is evaluated; exitScope then removes that scope, passing this when
			// observers are enabled.
			for( int i = 0; i < parameterNames.Count; i++ )
			{
				currentNamespace.defineLocal( parameterNames.ElementAt( i ), parameters.ElementAt( i ) );
			}

			Value				returnValue = evaluateExpression( anExpression );

			if( varobs != null )
			{
				currentNamespace.exitScope( this );
			}
			else
			{
				currentNamespace.exitScope();
			}

			// Now the output value...

			return returnValue;
		}

		// ****************************** EVALUATE EXPRESSIONS ==========================

		private Value evaluateExpression( Expression exp )
		{
			Value					returnValue = null;
			Value					leftHand = null;
			Value					rightHand = null;
			string					name = "";
			int						iIndex = -1;
      // Executes the postfix program in exp.expression on outputStack. Operands are pushed,
      // operators pop their inputs right-hand first and push one result, and the value left on top
      // is returned. For a + 2 * 3, stored as a 2 3 * +, the 2 and 3 become 6 and then a and 6
      // become their sum.
      Shunt[]               sArray = exp.expression;
      int numOfInstructions = sArray.Length;
      int instructionCount = 0;

			for( ; instructionCount < numOfInstructions; )
			{
        Shunt opShunter = sArray[instructionCount++];

				switch( opShunter.operation )
				{
					case Shunt.S_IDENTIFIER:		// Must ensure immediate mode value is copied as this is 
										// a mutable value???

						returnValue = currentNamespace.getGlobal( opShunter.name );
						// A variable pushes its own Value object, not a copy, marked
						// CopyIfAssigned so that doAssignment deep-copies it before storing it
						// elsewhere.
						returnValue.CopyIfAssigned = true;					// Don't copy on first use (assume second use is a copy
						// Only arrays, numbers and strings may appear as plain identifiers; other
						// kinds of value are reported with the name.
						if( returnValue.isArray() || returnValue.isNumber() || returnValue.isString() )
						{
							outputStack.push( returnValue );
						}
						else
						{
							Env.error( 128, opShunter.name );
						}
						break;

					case Shunt.S_VALUE:
						opShunter.value.CopyIfAssigned = true;				// Don't copy on first use (assume second use is a copy
						outputStack.push( opShunter.value );
						break;

					// Indexing: the top holds the index count n, below it the n indices, below
					// them the array. Indices are popped into dims in source order and applied
					// left to right, so for a with indices 1 and 2 the stack a 1 2 2 yields
					// element 2 of element 1 of a.
					case Shunt.S_DEREF:
						returnValue = outputStack.pop();
						iIndex = returnValue.getInteger();
            Output.debug("Array dereference: " + iIndex + " indices", 4);

            var       dims = new LinkedList<Value>();

						for( int j = 0; j < iIndex; j++ ) dims.AddFirst( outputStack.pop() );
						returnValue = outputStack.pop();
						if( !returnValue.isArray() ) Env.error( 252 );
						while( dims.Count > 0 )
						{
							rightHand = dims.First();
							dims.RemoveFirst();
							if( !rightHand.isInteger() ) Env.error( 252 );
							iIndex = rightHand.getInteger();
							Output.debug("Dereferencing array: " + returnValue.toString() + " <= ( index " + iIndex + " )", 4);  
							returnValue = returnValue.getArrayElement( iIndex );
						}
						returnValue.CopyIfAssigned = true;					// Don't copy on first use (assume second use is a copy
						outputStack.push( returnValue );
						break;

					case Shunt.S_BITWISE_AND:
						rightHand = outputStack.pop();
						leftHand = outputStack.pop();
						if( (!leftHand.isNumber()) || (!rightHand.isNumber()) )
						{
							Env.error( 36 );
						}

						// Bitwise operators truncate float operands to int, so 5.9 AND 3 is 5 & 3
						// = 1; the result is an integer in both branches.
						if( (rightHand.isFloat()) || (leftHand.isFloat()) )
						{
							outputStack.push( new Value( ( int ) leftHand.getNumber() & ( int )rightHand.getNumber() ) );
						}
						else
						{
							outputStack.push( new Value( leftHand.getInteger() & rightHand.getInteger() ) );
						}
						break;

					case Shunt.S_BITWISE_OR:
						rightHand = outputStack.pop();
						leftHand = outputStack.pop();
						if( ( !leftHand.isNumber() ) || ( !rightHand.isNumber() ) )
						{
							Env.error( 37 );
						}

						if( ( rightHand.isFloat() ) || ( leftHand.isFloat() ) )
						{
							outputStack.push( new Value( ( int ) leftHand.getNumber() | ( int )rightHand.getNumber() ) );
						}
						else
						{
							outputStack.push( new Value( leftHand.getInteger() | rightHand.getInteger() ) );
						}
						break;

					case Shunt.S_BITWISE_XOR:
						rightHand = outputStack.pop();
						leftHand = outputStack.pop();
						if( ( !leftHand.isNumber() ) || ( !rightHand.isNumber() ) )
						{
							Env.error( 38 );
						}

						if( ( rightHand.isFloat() ) || ( leftHand.isFloat() ) )
						{
							outputStack.push( new Value( ( int ) leftHand.getNumber() ^ ( int )rightHand.getNumber() ) );
						}
						else
						{
							outputStack.push( new Value( leftHand.getInteger() ^ rightHand.getInteger() ) );
						}
						break;

					case Shunt.S_MINUS:
						rightHand = outputStack.pop();
						leftHand = outputStack.pop();
						if( ( !leftHand.isNumber() ) || ( !rightHand.isNumber() ) )
						{
							Env.error( 45 );
						}

						// Arithmetic stays integer only when both operands are integers; one float
						// operand makes the result a float.
						if( ( rightHand.isFloat() ) || ( leftHand.isFloat() ) )
						{
							outputStack.push( new Value( leftHand.getNumber() - rightHand.getNumber() ) );
						}
						else
						{
							outputStack.push( new Value( leftHand.getInteger() - rightHand.getInteger() ) );
						}
						break;

					case Shunt.S_PLUS:
						rightHand = outputStack.pop();
						leftHand = outputStack.pop();
						// PLUS adds integers as integers and mixed numbers as floats. If either
						// side is a string, both are converted and concatenated, so "A" + 1 is
						// "A1".
						if( (rightHand.isInteger() )  && (leftHand.isInteger() ) )
						{
							outputStack.push( new Value( leftHand.getInteger() + rightHand.getInteger() ) );
						}
						else if( ( rightHand.isNumber() ) && ( leftHand.isNumber() ) )
						{
							outputStack.push( new Value( leftHand.getNumber() + rightHand.getNumber() ) );
						}
						else if( ( rightHand.isString() ) || ( leftHand.isString() ) )
						{
							outputStack.push( new Value( leftHand.convertToString() + rightHand.convertToString() ) );
						}
            else if (rightHand.isArray() && leftHand.isArray())
            {
              Env.error( 35 );
            }
						else if( ( rightHand.isReference() ) || ( leftHand.isReference() ) )
						{
							Env.error( Messages.BAD_OBJECT_PASSING_NOT_ALLOWED );
						}
						else
						{
							Env.error( 251 );
						}

						break;

					case Shunt.S_TIMES:
						rightHand = outputStack.pop();
						leftHand = outputStack.pop();
						if( ( !leftHand.isNumber() ) || ( !rightHand.isNumber() ) )
						{
							Env.error( 42 );
						}

						if( ( rightHand.isFloat() ) || ( leftHand.isFloat() ) )
						{
							outputStack.push( new Value( leftHand.getNumber() * rightHand.getNumber() ) );
						}
						else
						{
							outputStack.push( new Value( leftHand.getInteger() * rightHand.getInteger() ) );
						}
						break;

					case Shunt.S_DIVIDE:
						rightHand = outputStack.pop();
						leftHand = outputStack.pop();
						if( (!leftHand.isNumber()) || (!rightHand.isNumber()) )
						{
							Env.error( 39 );
						}

						if( ( rightHand.isFloat() ) || ( leftHand.isFloat() ) )
						{
							outputStack.push( new Value( leftHand.getNumber() / rightHand.getNumber() ) );
						}
						else
						{
							// Integer division truncates, so 7 / 2 is 3 while 7.0 / 2 is 3.5;
							// integer division by zero throws DivideByZeroException.
							outputStack.push( new Value( leftHand.getInteger() / rightHand.getInteger() ) );
						}
						break;

					case Shunt.S_MOD:
						rightHand = outputStack.pop();
						leftHand = outputStack.pop();
						if( ( !leftHand.isNumber() ) || ( !rightHand.isNumber() ) )
						{
							Env.error( 41 );
						}

						if( ( rightHand.isFloat() ) || ( leftHand.isFloat() ) )
						{
							outputStack.push( new Value( leftHand.getNumber() % rightHand.getNumber() ) );
						}
						else
						{
							outputStack.push( new Value( leftHand.getInteger() % rightHand.getInteger() ) );
						}
						break;

					case Shunt.S_POWER:
						rightHand = outputStack.pop();
						leftHand = outputStack.pop();
						if( ( !leftHand.isNumber() ) || ( !rightHand.isNumber() ) )
						{
							Env.error( 40 );
						}

						if( ( rightHand.isFloat() ) || ( leftHand.isFloat() ) )
						{
							outputStack.push( new Value( (float) System.Math.Pow( leftHand.getNumber(), rightHand.getNumber() ) ) );
						}
						else
						{
							// Integer powers are computed as doubles and cast back: 2 ^ 10 is
							// 1024, and 2 ^ -1 truncates 0.5 to 0.
							outputStack.push( new Value( (int) System.Math.Pow( leftHand.getInteger(), rightHand.getInteger() ) ) );
						}
						break;

					case Shunt.S_UNARY_MINUS:
						leftHand = outputStack.pop();
						if( ( !leftHand.isNumber() ) )
						{
							Env.error( 26 );
						}

						if( ( leftHand.isFloat() ) )
						{
							outputStack.push( new Value( - leftHand.getFloat() ) );
						}
						else
						{
							outputStack.push( new Value( - leftHand.getInteger() ) );
						}
						break;

					// Array literal: the element count is on top. Elements are popped and inserted
					// at the front, so they keep source order.
					case Shunt.S_MKARRAY:
						iIndex = outputStack.pop().getInteger();
						var elements = new LinkedList<Value>();
						for( int i = 0; i < iIndex; i++ ) elements.AddFirst( outputStack.pop() );
						outputStack.push( new Value( elements ) );
						break;

					// A name with arguments that is not a built-in, with the argument count on
					// top. The name is resolved now: an undefined name is tried as a plugin, a DEF
					// FN lambda is called, and an array is indexed by the arguments.
					case Shunt.S_PARAMETERISED:
						iIndex = outputStack.pop().getInteger();
						name = opShunter.name;
						returnValue = currentNamespace.getIfDefinedGlobal( name );

						if( returnValue == null )
						{
							var arrayOfElements = new LinkedList<Value>();
							// For a plugin the name goes first in the list, because functionPLUGIN
							// removes the first element as the plugin name.
							arrayOfElements.AddFirst( new Value( name ) );             // A name is placed in position 0
							// Arguments are read with peek from index Size - n upward, in the
							// order they were pushed, and discard then drops them.
							int p = outputStack.Size - iIndex;
							for( int i = 0; i < iIndex; i++ ) arrayOfElements.AddLast( outputStack.peek( p + i ) );
							outputStack.discard( iIndex );

							// Lets see if the plugin actually exists

							TorlafenBasicPlugin		loadedPlugin = loadPlugin( name );

							// An undefined name for which loadPlugin yields no plugin is reported
							// as error 258 with the name.
							if( loadedPlugin != null )
							{
								returnValue = functionPLUGIN( arrayOfElements );
								outputStack.push( returnValue );
							}
							else
							{
								Env.error( 258, name );
							}
						}
						else if( returnValue.isLambda() )
						{
							var arrayOfElements = new LinkedList<Value>();
							int p = outputStack.Size - iIndex;
							for( int i = 0; i < iIndex; i++ ) arrayOfElements.AddLast( outputStack.peek( p + i ) );
							outputStack.discard( iIndex );
							returnValue = evaluateLambda( returnValue.getLambda(), arrayOfElements );
							outputStack.push( returnValue );
						}
						else if( returnValue.isArray() )
						{
							// Implicit deref
							int p = outputStack.Size - iIndex;
							// Implicit indexing: each argument selects one level, so b(1, 2) reads
							// element 2 of element 1 of b.
							for( int i = 0; i < iIndex; i++ )
							{
								int v = outputStack.peek( p + i ).getInteger();
								returnValue = returnValue.getArrayElement( v );
							}
							outputStack.discard( iIndex );
							returnValue.CopyIfAssigned = true;			// Don't copy on first use (assume second use is a copy
							outputStack.push( returnValue );
						}
						else
						{
							// Cannot figure out this identifer...
							Env.error( 227, name );
						}
						break;

					// Built-in call: the top holds the argument count; the arguments are gathered
					// in order and handed to evaluateFunction with the opcode stored in the shunt.
					case Shunt.S_FUNCTION:
						iIndex = outputStack.pop().getInteger();
            var arrayValues = new LinkedList<Value>();
            int n = outputStack.Size - iIndex;

						for( int i = 0; i < iIndex; i++ ) arrayValues.AddLast( outputStack.peek( n + i ) );
						outputStack.discard( iIndex );
						returnValue = evaluateFunction( opShunter.name, opShunter.functionOpcode, arrayValues );
						outputStack.push( returnValue );
						break;

					default:
						outputDiag( "Possible implicit dereference\r\n" );
						break;
				}
			}
			// The top value is the expression's result; values the caller pushed before this call
			// stay below it.
			return outputStack.pop();
		}


		private Value evaluateBooleanExpression( BooleanExpression bex )
		{
			Expression				ex1 = bex.Left;
			Expression				ex2 = bex.Right;
			Value					leftHand;
			Value					rightHand;
			Value					returnValue = null;

			// Comparisons evaluate both sides and require identical types, so an integer is not
			// compared with a float: 1 = 1.0 reports error 31. BEX_NESTED evaluates a nested
			// logical expression instead.
			switch( bex.Relop )
			{
				case BooleanExpression.BEX_NESTED:

					returnValue = evaluateLogicalExpression( bex.Nested );
					break;

					case BooleanExpression.BEX_RELOP_EQ:
					
					leftHand = evaluateExpression( ex1 );
					rightHand = evaluateExpression( ex2 );

					if( leftHand.getType() != rightHand.getType() ) Env.error( 31 );

					returnValue = new Value();

					switch( leftHand.getType() )
					{
						// Only works if the type of rightHand is equal, otherwise the instance of the <<from>> type
						// is used for the comparision.

  						case Value.Array:
							// Arrays are equal when their string forms are equal.
							returnValue.setBoolean( leftHand.convertToString().Equals( rightHand.convertToString()) );
							break;

  						case Value.Float:
							returnValue.setBoolean( leftHand.getFloat() == rightHand.getFloat() );
							break;

  						case Value.Integer:
							returnValue.setBoolean( leftHand.getInteger() == rightHand.getInteger() );
							break;

  						case Value.String:
							returnValue.setBoolean( leftHand.getString().Equals( rightHand.getString() ) );
							break;

						default:
							Env.error( 208 );

							break;
					}
					break;

					case BooleanExpression.BEX_RELOP_NE:
					
					leftHand = evaluateExpression( ex1 );
					rightHand = evaluateExpression( ex2 );

					if( leftHand.getType() != rightHand.getType() ) Env.error( 30 );

					returnValue = new Value();
					switch( leftHand.getType() )
					{
						case Value.Array:
							returnValue.setBoolean( !leftHand.toString().Equals( rightHand.toString()) );
							break;

						case Value.Float:
							returnValue.setBoolean( !(leftHand.getFloat() == rightHand.getFloat()) );
							break;

						case Value.Integer:
							returnValue.setBoolean( !(leftHand.getInteger() == rightHand.getInteger()) );
							break;

						case Value.String:
							returnValue.setBoolean( !leftHand.getString().Equals( rightHand.getString() ) );
							break;

						default:
							Env.error( 208 );
							break;
					}
					break;

					case BooleanExpression.BEX_RELOP_GE:
					leftHand = evaluateExpression( ex1 );
					rightHand = evaluateExpression( ex2 );

					if( leftHand.getType() != rightHand.getType() )
					{
						Env.error( 33 );
					}

					returnValue = new Value();
					switch( leftHand.getType() )
					{
						// Arrays cannot be ordered; each ordering operator reports its own error
						// for them.
						case Value.Array:
							Env.error( 2 );
							break;

						case Value.Float:
							returnValue.setBoolean( leftHand.getFloat() >= rightHand.getFloat() );
							break;

						case Value.Integer:
							returnValue.setBoolean( leftHand.getInteger() >= rightHand.getInteger() );
							break;

						case Value.String:
							// Strings are ordered by String.CompareTo, which uses the current
							// culture rather than ordinal character codes.
							String			s1 = leftHand.getString();
							String			s2 = rightHand.getString();
							int				cmp = s1.CompareTo( s2 );

							returnValue.setBoolean( cmp >= 0);
							break;

						default:
							Env.error( 208 );
							break;
					}
					break;

					case BooleanExpression.BEX_RELOP_GT:
					leftHand = evaluateExpression( ex1 );
					rightHand = evaluateExpression( ex2 );

					if( leftHand.getType() != rightHand.getType() ) Env.error( 33 );

					returnValue = new Value();

					switch( leftHand.getType() )
					{
						case Value.Array:
							Env.error( 3 );
							break;

						case Value.Float:
							returnValue.setBoolean( leftHand.getFloat() > rightHand.getFloat() );
							break;

						case Value.Integer:
							returnValue.setBoolean( leftHand.getInteger() > rightHand.getInteger() );
							break;

						case Value.String:
							String			s1 = leftHand.getString( );
							String			s2 = rightHand.getString();
							int				cmp = s1.CompareTo( s2 );

							returnValue.setBoolean( cmp > 0 );
							break;

						default:
							Env.error( 208 );
							break;
					}
					break;

					case BooleanExpression.BEX_RELOP_LE:
					leftHand = evaluateExpression( ex1 );
					rightHand = evaluateExpression( ex2 );
					if( leftHand.getType() != rightHand.getType() ) Env.error( 33 );

					returnValue = new Value();

					switch( leftHand.getType() )
					{
						case Value.Array:
							Env.error( 0 );
							break;

						case Value.Float:
							returnValue.setBoolean( leftHand.getFloat() <= rightHand.getFloat() );
							break;

						case Value.Integer:
							returnValue.setBoolean( leftHand.getInteger() <= rightHand.getInteger() );
							break;

						case Value.String:
							String			s1 = leftHand.getString( );
							String			s2 = rightHand.getString( );
							int				cmp = s1.CompareTo( s2 );

							returnValue.setBoolean( cmp <= 0 );
							break;

						default:
							Env.error( 208 );
							break;
					}
					break;

					case BooleanExpression.BEX_RELOP_LT:
					leftHand = evaluateExpression( ex1 );
					rightHand = evaluateExpression( ex2 );

					if( leftHand.getType() != rightHand.getType() ) Env.error( 33 );

					returnValue = new Value();
					switch( leftHand.getType() )
					{
						case Value.Array:
							Env.error( 1 );
							break;

						case Value.Float:
							returnValue.setBoolean( leftHand.getFloat() < rightHand.getFloat() );
							break;

						case Value.Integer:
							returnValue.setBoolean( leftHand.getInteger() < rightHand.getInteger() );
							break;

						case Value.String:
							String	s1 = leftHand.getString();
							String	s2 = rightHand.getString();
							int		cmp = s1.CompareTo( s2 );

							returnValue.setBoolean( cmp < 0 );
							break;

						default:
							Env.error( 208 );
							break;
					}
					break;

				default:
					Env.error( 202 );
					break;
			}

			return returnValue;
		}

		private Value evaluateLogicalExpression( LogicalExpression lex )
		{
      // Left is a single comparison and Right another logical expression, so evaluation recurses
      // down the right side of the chain.
      BooleanExpression beL = lex.Left;
      LogicalExpression beR = lex.Right;
      Value returnValue = null;

			switch( lex.LogicalOp )
			{

				// Unary expressions

				case LogicalExpression.BEXPR:

					returnValue = evaluateBooleanExpression( beL );
					if( !returnValue.isBoolean() ) Env.error( 82 );
					break;

				case LogicalExpression.AND:
					// Both sides are evaluated before combining, with no short-circuit: function
					// calls on the right run even when the left side decides the result.
					Value leftHand = evaluateBooleanExpression( beL );
					Value rightHand = evaluateLogicalExpression( beR );

					if( ( !leftHand.isBoolean() ) && ( !rightHand.isBoolean() ) )
						{
						Env.error( 10 );
						}

					returnValue = new Value();

					returnValue.setBoolean( leftHand.getBoolean() && rightHand.getBoolean() );
					break;

				case LogicalExpression.OR:
					leftHand = evaluateBooleanExpression( beL );
					rightHand = evaluateLogicalExpression( beR );

					if( ( !leftHand.isBoolean() ) && ( !rightHand.isBoolean() ) )
					{
						Env.error( 163 );
					}

					returnValue = new Value();

					returnValue.setBoolean( leftHand.getBoolean() || rightHand.getBoolean() );
					break;

				case LogicalExpression.XOR:
					leftHand = evaluateBooleanExpression( beL );
					rightHand = evaluateLogicalExpression( beR );

					if( ( !leftHand.isBoolean() ) && ( !rightHand.isBoolean() ) )
					{
						Env.error( 218 );
					}

					returnValue = new Value();

					returnValue.setBoolean( leftHand.getBoolean() ^ rightHand.getBoolean() );
					break;

				case LogicalExpression.NOT:
					// NOT ignores Left and negates the evaluated Right chain.
					rightHand = evaluateLogicalExpression( beR );

					if( !rightHand.isBoolean() )
					{
						Env.error( 62 );
					}

					returnValue = new Value();

					returnValue.setBoolean( !rightHand.getBoolean() );
					break;

				default:
  				Env.error( 207 );
					break;
			}

			return returnValue;
		}

		// ------------------------------------------------------------------------------
		// File I/O support code
		// ------------------------------------------------------------------------------

		// Loads a file into the buffer, treating it as line-less if its first
		// non-empty line does not start with a digit.

		private bool loadAnyFile( string filename, LineBuffer newBuffer )
		{
			// Files are looked up relative to defaultPath; a missing file returns false.
			FileInfo fileObject = new FileInfo( Path.Combine( defaultPath, filename ) );

			if( !fileObject.Exists )
			{
				return false;
			}

			StreamReader readIn = new StreamReader( Path.Combine( defaultPath, filename ) );

			// Get first non-empty line...

      String teststr = "";

			// Leading blank lines are skipped; a file of only blank lines returns false.
			for( ; ( !readIn.EndOfStream ) && ( teststr.Equals( "" ) ); )
			{
				teststr = readIn.ReadLine().Trim();
			}

			if( teststr.Equals( "" ) )
			{
				readIn.Close();
				return false;
			}

			readIn.Close();
			// A first non-blank line starting with a digit means numbered source; anything else
			// loads lineless with generated numbers. A first line "10 PRINT 1" loads numbered,
			// while "PRINT 1" loads lineless.
			return loadFile( filename, newBuffer, (!(( teststr[0] >= '0' ) && ( teststr[0] <= '9' ) )) );
		}

		/// <summary>
		/// 
		/// Fill buffer with contents of the file filename, with or without implied line numbers
		/// 
		/// </summary>
		/// <param name="filename"></param>
		/// <param name="newBuffer"></param>
		/// <param name="lineless"></param>
		/// <returns></returns>
	private bool loadFile( string filename, LineBuffer newBuffer, bool lineless )
		{
			FileInfo		fileObject;
			StreamReader	readIn;
			string			line = "";
			int				lineNo = 10;
			bool			bAborted = false;

			fileObject = new FileInfo( Path.Combine( defaultPath, filename ) );
			if( !fileObject.Exists )
			{
				return false;
			}

			readIn = new StreamReader( Path.Combine( defaultPath, filename ) );

			while( line != null )
			{
				try
				{
					line = readIn.ReadLine();
					if( line != null )
					{
						if( lineless )
						{
							if( line.Trim().Length > 0 )
							{
								// Lineless text is parsed with a space in front, and the generated
								// number is set afterwards.
								Line newLine = new Line( " " + line );
                
								newLine.setLineNumber( lineNo );
								newBuffer.addLine( newLine );
								lineNo += 10;
							}
						}
						else
						{
							if( line.Trim().Length > 0 )
							{
								Line newLine = new Line( line );

								// Numbered lines must parse with a non-negative number; blank
								// lines are skipped in both modes.
								if( newLine.getLineNumber() < 0 )
								{
									Env.error( 123, line );
								}
								// Don't add empty line
								newBuffer.addLine( newLine );
							}
						}
					}
				}
				catch( Exception e )
				{
					// Report the compile error but continue loading...
					handleException( e );
					// Reading continues after a bad line so each one gets reported, but any
					// failure empties the whole buffer afterwards, including lines it held before
					// this call, and the load then returns false.
					bAborted = true;
				}
			}

			readIn.Close();

			if( bAborted )
			{
				newBuffer.deleteAll();
			}
 
			// An empty buffer, from a blank file or an aborted load, counts as failure.
			if( newBuffer.getLines().Count == 0 ) return false;

			return true;
		}

		/// <summary>
		/// 
		/// Write a LineBuffer to filename
		/// Version to format output for MODULE execution
		/// 
		/// </summary>
		/// <param name="buff"></param>
		/// <param name="filename"></param>
		private void saveFile( LineBuffer buff, string filename )
		{
			string				outStr = "";

      LinkedList<Line>      theLines = buff.getLines();

			// The whole program is written from its first to its last line number in the same form
			// list shows; a null line list writes an empty file.
			if( theLines != null )
			{
				int [] lineMap = buff.getLineNumberRange();

				outStr = Env.dumpBuffer( buff, true, lineMap[0], lineMap[1] );
			}

			StreamWriter		writeOut = new StreamWriter( Path.Combine( defaultPath, filename ) );
			writeOut.Write( outStr );
			writeOut.Close();
		}

		// ------------------------------------------------------------------------------
		// Command and help support code
		// ------------------------------------------------------------------------------

		private void dumpFiles( string wild )
		{
      // Lists files and folders in defaultPath matching wild, each with a flag block: DIR or four
      // spaces, then R, W and X or dashes, with directories showing a dash for X. A readable,
      // writable plain file prints as "[    RW-] name".
      String[] entries = RenroNor.FileOperations.getFiles(defaultPath, false, true, FileOperations.QueryType.FILES_AND_FOLDERS, wild, wild);

      if( entries == null )
			{
				shellOutput( "No files or folders found\r\n" );
				return;
			}
      String decoration;
			foreach( String file in entries )
			{
				decoration = "[";
        String fullPath = defaultPath + Path.DirectorySeparatorChar + file;
        Boolean isDir;

				isDir = FileOperations.isDirectory( fullPath );
				if( isDir )
				{
					decoration += "DIR ";
				}
				else
				{
					decoration += "    ";
				}
				if( FileOperations.isReadable( fullPath ) )
				{
					decoration += "R";
				}
				else
				{
					decoration += "-";
				}
				if( FileOperations.isWriteable( fullPath ) )
				{
					decoration += "W";
				}
				else
				{
					decoration += "-";
				}
				if( isDir )
				{
					decoration += "-";
				}
				else
				{
					if( FileOperations.isExecutable( fullPath ) )
					{
						decoration += "X";
					}
					else
					{
						decoration += "-";
					}
				}
				decoration += "] ";

				shellOutput( decoration + file + "\r\n" );
			}
		}

		// Only for exceptions outside system execution!
		private void handleException( Exception e )
		{
			try
			{
				// User stops clear the interrupt flags; syntax errors print their own text;
				// language errors are formatted against currentBuffer, with exception details
				// added above debug level 3; other exceptions print as system errors.
				if( e is TorlafenBasicUserInterrupt )
				{
					resetUserInterrupt();
					outputDiag( " ** User stopped execution **\r\n" );
				}
				else if( e is TorlafenBasicSyntaxError )
				{
					outputError( ( ( TorlafenBasicSyntaxError ) e ).SyntaxErrorString + "\r\n" );
				}
				else if( e is TorlafenBasicException )
				{
					outputError( "[Runtime Error] " + Env.formatErrorString( ((TorlafenBasicException)e).toString() + ( ( Output.DebugLevel > 3 ) ? Env.formatExceptionDetails( e ) : "" ), currentBuffer ) );
				}
				else
        {
          outputError("[System Error] " + Env.formatErrorString(e.Message + "\r\n", currentBuffer) + Env.formatExceptionDetails(e));
				}
			}
			catch( Exception ioe )
			{
				// A failure while reporting is caught here, so error output cannot itself stop the
				// interpreter.
				outputError( "FATAL ERROR: TorlafenBASIC I/O has failed in exception handling " + ioe.Message + "\r\n" + ( ( Output.DebugLevel > 3 ) ? Env.formatExceptionDetails( ioe ) : "" ) + "\r\n" );
			}
		}

		// Capture shell output

		private void shellOutput( string str )
		{
			shellOutputString += str;
		}

		private void shellError( string str )
		{
			shellErrorString += str;
		}

		private void startShellCommand( string filename, string str )
		{
			// A redirect target opens a capture file for this command's output.
			if( filename != null )
			{
				openCaptureFile( filename );
			}
		}

		private void endShellCommand( string str )
		{
			// With a capture open, the gathered output and error text are written to it, the
			// buffers cleared and the file closed; without one, the buffers stay for the caller to
			// print.
			if( captureFile != null )
			{
				captureFile.Write( shellOutputString + shellErrorString );
				shellOutputString = shellErrorString = "";
				closeCaptureFile();
			}
		}

		private void saveInterpreterOptions()
		{
			// Stores the current directory as user.home, so the next session starts there once the
			// options are written.
			options.addString( "user.home", defaultPath );
		}

		public void shutdownSystem()
		{
      try
      {
        // Options are saved and written before the process exits; a failure is reported through
        // Env.error instead of exiting.
        saveInterpreterOptions();
        ioObject.prepareToExit();
        options.writeAttributes();
        Environment.Exit(0);
      }
      catch (Exception)
      {
        Env.error(Env.INTERNAL_ERROR, "Problem shutting down interpreter - options file may be correupted: " + options.Filename);
      }
		}

		// Interpreter shell support

		/// <summary>
		/// 
		/// Command line processing
		/// 
		/// </summary>
		///
    private Boolean processShellCommand(String command)
    {
      String[]                args;
      String                  fullArgs;
      String                  head;
      String                  stream = null;

      // Returns true only when run or freerun has pushed a program with initiateRun, telling the
      // caller to switch to it. Other commands return false after writing text into the shell
      // buffers.
      shellOutputString = "";
      shellErrorString = "";

      // Note new 'Tokeniser' produces cleaner command line expansion and stream extraction.

      args = Tokeniser.parseShellStyleString( command );
      // fullArgs rejoins the parsed words with single spaces for messages.
      fullArgs = "";
      for (int h = 0; h < args.Length; h++)
      {
        fullArgs += args[h];
        if (h < args.Length - 1) fullArgs += " ";
      }

      // The command word is taken before redirection is stripped and is compared in lower case.
      head = args[0].ToLower();

      // See if a stream command has been given

      if( args.Length > 1 )
      {
        // Output redirection: a final word ">file" or a final pair "> file" names the capture file
        // and is removed from args, so "list >out.txt" and "list > out.txt" both capture to
        // out.txt.
        if( args[args.Length - 1].StartsWith( ">" ) )
        {
          stream = args[args.Length - 1].Substring( 1 );

          // Get rid of the last arg

          args = Tools.copyArray<string>(args, args.Length - 1);
        }
      }
      if (args.Length > 2)
      {
        if( args[args.Length-2].Equals(">"))
        {
          stream = args[args.Length-1];

          // Get rid of the last 2 args

          args = Tools.copyArray<string>(args, args.Length - 2);
        }
      }

			if( head.Equals( "quit" ) )
			{
				shutdownSystem();
			}
			else if( head.Equals( "freeload" ) || head.Equals( "freerun" ) )
			{
				startShellCommand( stream, fullArgs );
				if( args.Length < 2 )
				{
					shellError( " => " + head + " requires a filename\r\n" );
				}
				else
				{
					LineBuffer			lb = new LineBuffer();
					bool				runAfterLoad = head.Equals( "freerun" );
          string              fn = args[1];

					if( loadFile( fn, lb, true ) )
					{
            ModuleInstance          moduleInstance = moduleTable.getOrAdd( currentModuleIndex );

						moduleInstance.code = lb;
						moduleInstance.description = fn;

						if( runAfterLoad )
						{
							// Create a new run environment for said buffer and remember how we got here

							initiateRun( moduleInstance, true, -1 );

							// Get out early...
							endShellCommand( fullArgs );
							return true;
						}
					}
					else
					{
						shellError( " => Error performing lineless load on file " + fn + "\r\n" );
					}
				}
				endShellCommand( fullArgs );
				return false;
			}
			else if( head == "loadplugin" )
			{
				startShellCommand( stream, fullArgs );
				if( args.Length > 1 )
				{
					for( int j = 1; j < args.Length; j++ )
					{
						try
						{
							// Each named plugin is loaded into the cache; a failure is noted as a
							// shell error and the next name is tried.
							if( loadPlugin( args[j] ) != null )
							{
								shellOutput( "Plugin: " + args[j] + " loaded\r\n" );
							}
						}
						catch
						{
							shellError( "Plugin: " + args[j] + " could not be loaded\r\n" );
						}
					}
				}
				endShellCommand( fullArgs );
				return false;
			}
      else if (head == "unloadplugin")
			{
				startShellCommand( stream, fullArgs );
				if( args.Length > 1 )
				{
					for( int j = 1; j < args.Length; j++ )
					{
						try
						{
              // Removing a plugin from the cache makes its next use search for it and load it
              // again.
              if( pluginTable.ContainsKey( args[j] ))
							{
								pluginTable.Remove( args[j]);
								shellOutput( "Plugin: " + args[j] + " unloaded\r\n" );
							}
							else
							{
								shellOutput( "Plugin: " + args[j] + " not loaded\r\n" );
							}
						}
						catch
						{
							shellError( "Plugin: " + args[j] + " could not be loaded\r\n" );
						}
					}
				}
				endShellCommand( fullArgs );
				return false;
			}
			else if( head == "stats" )
			{
        ModuleInstance      moduleInstance = moduleTable.getOrAdd( currentModuleIndex );

				startShellCommand( stream, fullArgs );
				if( moduleInstance == null )
				{
					shellError( "=> No resident program in current module\r\n" );
				}
				else
				{
					shellOutput( Env.codeStatistics( moduleInstance.code ) );
				}
				endShellCommand( fullArgs );
				return false;
			}
			else if( head == "cd" )
			{
				startShellCommand( stream, fullArgs );
				// ".." moves to the parent directory when there is one. Other names must be
				// existing subdirectories of the current path, and no argument goes to the user
				// profile folder. The new path is saved to the options at once.
				if( args.Length > 1 )
				{
					// Parse carefully
					if( args[1].Equals( ".." ) && ( new DirectoryInfo(defaultPath).Parent != null ) )
					{
            defaultPath = new DirectoryInfo(defaultPath).Parent.FullName;
					}
					else if( Directory.Exists(Path.Combine( defaultPath, args[1] ) ) )
					{
						defaultPath = new DirectoryInfo(Path.Combine( defaultPath, args[1] )).FullName;
					}
					else
					{
						shellError( " => Invalid directory name " + args[1] + "\r\n" );
					}
				}
				else
				{
					defaultPath = Environment.GetFolderPath( Environment.SpecialFolder.UserProfile );
				}
				saveInterpreterOptions();
				endShellCommand( fullArgs );
				return false;
			}
			else if( ( head.Equals( "list" ) ) || ( head.Equals( "dlist" ) ) )
			{
        ModuleInstance moduleInstance = moduleTable.getOrAdd( currentModuleIndex );

				startShellCommand( stream, fullArgs );
				// list and dlist default to the module's full line range; optional arguments are
				// joined and parsed as a range. A single number lists one line, and -1 on either
				// side keeps the module's own first or last line.
				if( moduleInstance.code != null )
				{
	          int []          lineMap = moduleInstance.code.getLineNumberRange();

						// Note we can pass line nos by args to shell command

            if (lineMap != null)
            {
              if (args.Length > 1)
              {
                String seq = "";

                for( int g = 1; g < args.Length; g++ )
                {
                  seq += args[g];
                }

                int [] range = Tools.parseNumericRange(seq);

                if (range != null)
                {
                  if (range.Length == 1)
                  {
                    lineMap[0] = range[0];
                    lineMap[1] = range[0];
                  }
                  else if (range[0] == -1)
                  {
                    lineMap[1] = range[1];
                  }
                  else if (range[1] == -1)
                  {
                    lineMap[0] = range[0];
                  }
                  else
                  {
                    lineMap[0] = range[0];
                    lineMap[1] = range[1];
                  }
                }
              }
						  if( head.Equals( "list" ) )
              {
                // list passes true to dumpBuffer and dlist passes false; that flag is the only
                // difference between the two listings.
                shellOutput(Env.dumpBuffer(moduleInstance.code, true, lineMap[0], lineMap[1]));
              }
						  else
              {
                shellOutput(Env.dumpBuffer(moduleInstance.code, false, lineMap[0], lineMap[1]));
              }
            }
				}
				endShellCommand( fullArgs );
				return false;
			}

			else if( head.Equals( "renum" ) )
			{
				// renum takes up to two numbers that are passed to renumber. In the returned map
				// the index is the old line number and the value the new one, with -1 entries
				// skipped; lines holding GOTO, ERROR, GOSUB and RUN are listed afterwards.
				if( args.Length > 3 )
				{
					shellError( " => Wrong number of parameters to renum" );
				}
				else
				{
          ModuleInstance moduleInstance = moduleTable.getOrAdd(currentModuleIndex);

          startShellCommand(stream, fullArgs);

					int[]			linemap = new int[1];

					shellOutput( Formatting.formatHeading( "Renumbering Results", true, true ) + "\r\n" );

					if( args.Length == 1 )
					{
						 linemap = moduleInstance.code.renumber( );
					}
					else if( args.Length == 2 )
					{
						 linemap = moduleInstance.code.renumber( int.Parse( args[1] ) );
					}
					else if( args.Length == 3 )
					{
						 linemap = moduleInstance.code.renumber( int.Parse( args[1] ), int.Parse( args[2] ) );
					}

					shellOutput( Formatting.formatHeading( "New line mapping", false, true ) );
					for( int i = 0; i < linemap.Length; i++ )
					{
						if( linemap[i] != -1 ) shellOutput( "Line " + i + " ---> " + linemap[i] + "\r\n" );
					}


					shellOutput( Formatting.formatHeading( "Lines with GOTO", true, true) );
					shellOutput( Formatting.formatIntList( moduleInstance.code.countOperations( Op.GOTO_TOKEN, false ), true ) + "\r\n" );

					shellOutput( Formatting.formatHeading( "Lines with ERROR", true, true) );
					shellOutput( Formatting.formatIntList( moduleInstance.code.countOperations( Op.ERROR_TOKEN, false ), true ) + "\r\n" );

					shellOutput( Formatting.formatHeading( "Lines with GOSUB", true, true) );
					shellOutput( Formatting.formatIntList( moduleInstance.code.countOperations( Op.GOSUB_TOKEN, false ), true ) + "\r\n" );

					shellOutput( Formatting.formatHeading( "Lines with RUN", true, true) );
					shellOutput( Formatting.formatIntList( moduleInstance.code.countOperations( Op.RUN_TOKEN, false ), true ) + "\r\n" );

					endShellCommand( fullArgs );
				}
				return false;
			}
			else if( head.Equals( "cls" ) )
			{
				startShellCommand( stream, fullArgs );
				outputClear();
				outputClear();
				endShellCommand( fullArgs );
				return false;
			}
			else if( head.Equals( "delete" ) )
			{
				// The joined arguments are parsed as a range. A single value deletes one line; -1
				// as the first or second value deletes up to or from the other bound; otherwise
				// the range between the two is deleted.
				if( args.Length == 1 )
				{
					shellError( " => delete requires a line number or range\r\n" );
				}
				else
				{
          ModuleInstance moduleInstance = moduleTable.getOrAdd(currentModuleIndex);

          String seq = "";

					for( int i = 1; i < args.Length; i++ )
					{
						seq += args[i];
					}

          int [] range = Tools.parseNumericRange(seq);

					if( range == null )
					{
						shellError( " => Invalid numeric range to delete\r\n" );
					}
					else
					{
						startShellCommand( stream, fullArgs );

						if( range.Length == 1 )
						{
							moduleInstance.code.deleteLine( range[0] );
						}
						else if( range[0] == -1 )
						{
							moduleInstance.code.deleteToLine( range[1] );
						}
						else if( range[1] == -1 )
						{
							moduleInstance.code.deleteFromLine( range[0] );
						}
						else
						{
							moduleInstance.code.deleteLineRange( range[0], range[1] );
						}

						endShellCommand( fullArgs );
					}
				}

				return false;
			}

			else if( head.Equals("module" ) )
			{
        ModuleInstance moduleInstance = moduleTable.getOrAdd(currentModuleIndex);

				startShellCommand( stream, fullArgs );
				// With one argument, switches which module later shell commands act on, provided
				// it exists; otherwise prints the current module's id and description.
				if( args.Length != 2 )
				{
					// Display the current module
					shellOutput("Current module: " + currentModuleIndex + "\r\nDescription   : " + moduleInstance.description + "\r\n");
				}
				else
				{
          int moduleId = int.Parse(args[1]);
          if (moduleTable.get(moduleId) == null)
          {
            // Module not defined
            shellError(" => Module does not exist\r\n");
          }
          else
          {
            currentModuleIndex = moduleId;
          }
				}
				endShellCommand( fullArgs );
				return false;
			}

			else if( head.Equals( "reset"  ) )
			{
				// Each named item rebuilds one piece of state, and several may be given. "all"
				// appends the full item list to args so the same loop continues through it; that
				// list leaves out lines, names and locals.
				if( args.Length == 1 )
				{
					shellError(       " => Specify what to reset:\r\n" +
										"\r\n" +
                    "    all      lines     plugins  observers\r\n" +
										"    screens  bitmaps   modules  gosub    \r\n" +
                    "    names    namespace locals   sprites  \r\n" +
										"    runtime  chars     files    for      \r\n" +
										"    data                                 \r\n" );
				}
				else
				{
          ModuleInstance moduleInstance = moduleTable.getOrAdd(currentModuleIndex);

					startShellCommand( stream, fullArgs );
					int i = 1;
          String item = "";
					for( ; i < args.Length; i++ )
					{
						item = args[i].ToLower();

            if (item.Equals("all"))
            {
              args = Tools.concatArrays<string>(args, new string[] { "plugins", "observers", "screens", "bitmaps", "modules", "gosub", "namespace",
                                   "sprites", "runtime", "chars", "files", "for", "data" });
            }
            else if (item.Equals("runtime"))
						{
							// runtime resets graphics, plugins, modules and files, then leaves
							// only the current activation on the runtime stack.
							initContext( true, true, true );
							runtimeStack.clear();
							runtimeStack.push( runningModule );
						}
            else if (item.Equals("screens"))
						{
              if (screenTable != null) screenTable.removeAll();
							screenTable = new ScreenTable();
						}
            else if (item.Equals("observers"))
            {
              // observers drops every registration by starting a new list, but only when observers
              // are enabled; a disabled list stays null.
              if (varobs != null) varobs = new IndexableLinkedList<VariableObserver>();
            }
            else if (item.Equals("modules"))
						{
              if (moduleTable != null) moduleTable.clear();
							moduleTable = new GrowableTable<ModuleInstance>();
							globalModule.init();
							globalModule.description = "[default]";
							moduleTable.add( 0, globalModule );
							currentModuleIndex = 0;
						}
            else if (item.Equals("sprites"))
						{
              if (spriteTable != null) spriteTable.clear();
							spriteTable = new GrowableTable<ImageRecord>();
						}
            else if (item.Equals("plugins"))
						{
              if (pluginTable != null) pluginTable.Clear();
							pluginTable = new Hashtable();
						}
            else if (item.Equals("bitmaps"))
						{
              if (bitmapTable != null) bitmapTable.clear();
							bitmapTable = new GrowableTable<ImageRecord>();
						}
            else if (item.Equals("files"))
						{
              if (fileTable != null) fileTable.reset();
							fileTable = new FileTable();
						}
            else if (item.Equals("lines"))
						{
							moduleInstance.code.deleteAll();
							moduleInstance.init();
							moduleInstance.description = ( currentModuleIndex == 0 ) ? "[default]" : "(empty)";
						}
            else if (item.Equals("namespace"))
						{
							currentNamespace = new Namespace();
							// Changes to the whole namespace are announced with a null name and
							// value.
							announceChange( null, null );
						}
            else if (item.Equals("names"))
						{
							currentNamespace.undefineAllGlobal();
							announceChange( null, null );
						}
            else if (item.Equals("locals"))
						{
							currentNamespace.undefineAllLocal();
							announceAll();
						}
            else if (item.Equals("data"))
						{
							// data, for and gosub replace both the interpreter's field and the
							// module's field, keeping the two aliased as installModule set them.
							data = new DataQueue();
							moduleInstance.data = data;
						}
            else if (item.Equals("for"))
            {
              forStack = new Stack();
              moduleInstance.forStack = forStack;
            }
            else if (item.Equals("gosub"))
            {
              gosubStack = new Stack();
              moduleInstance.gosubStack = gosubStack;
            }
            else if (item.Equals("chars"))
            {
              charTable = CharManager.restoredCharSet();
              CharManager.hashCharTableAll(charTable);
            }
          }
          endShellCommand( fullArgs );
				}
				return false;
			}

			else if( head.Equals( "new" ) )
			{
        // Clears the current module's code and state; only module 0 gets its default description
        // back.
        ModuleInstance moduleInstance = moduleTable.getOrAdd(currentModuleIndex);

				startShellCommand( stream, fullArgs );
				moduleInstance.code.deleteAll();
				moduleInstance.init();
				if( currentModuleIndex == 0 )
				{
					moduleInstance.description = "[default]";
				}
				endShellCommand( fullArgs );
				return false;
			}
			else if( head.Equals("path" ) )
			{
				startShellCommand( stream, fullArgs );
				if( args.Length > 1 )
				{
					// path sets defaultPath to the argument as given, without checking that it
					// exists, and saves it.
					defaultPath = args[1];
				}
				else
				{
					shellOutput( defaultPath + "\r\n" );
				}
				saveInterpreterOptions();
				endShellCommand( fullArgs );
				return false;
			}
			else if( ( head.Equals( "namespace" ) ) || ( head.Equals( "ns" ) ) )
			{
				startShellCommand( stream, fullArgs );
				shellOutput( Env.dumpNamespace( currentNamespace ) );
				endShellCommand( fullArgs );
				return false;
			}
			else if( head.Equals( "options" ) )
			{
				startShellCommand( stream, fullArgs );
				// With no arguments all options are printed; otherwise the words go to
				// AttributeManager.processCommand, and for get the returned value is printed, or a
				// diagnostic when it is null.
				if( args.Length == 1 )
				{
					shellOutput( options.generateGenericString() );
				}
				else
				{
          String optionCommand = "";

					for( int j = 1; j < args.Length; j++ )
					{
						optionCommand = optionCommand + args[j] + " ";
					}
          String optionValue = options.processCommand(optionCommand);
					if( args[1].ToLower().Equals( "get" ) )
					{
						if( optionValue == null )
						{
							outputDiag("No such option\r\n");
						}
						else
						{
							shellOutput(optionValue + "\r\n");
						}
					}
				}
				endShellCommand( fullArgs );
				return false;
			}
			else if( head.Equals("diag" ) )
			{
				if( args.Length == 1 )
				{
					shellError( 
								" => Specify what to list:\r\n" +
								"\r\n" +
								"    all      plugins  observers  gosub    \r\n" +
                  "    screens  bitmaps  modules    namespace\r\n" +
                  "    sprites  data     chars      files    \r\n" +
                  "    for      shunt    locals     names    \r\n" );
				}
				else
				{
          ModuleInstance moduleInstance = moduleTable.getOrAdd(currentModuleIndex);

					startShellCommand( stream, fullArgs );
					int i = 1;
          String item = "";

          // all replaces args with the full item list and starts from index 0; otherwise items
          // from index 1 are shown in turn.
          if( args[i].Equals("all"))
          {
            i = 0;
            args = new String[] { "plugins", "screens", "bitmaps", "locals", "names", "sprites", "data", "chars", "files", "namespace", "for", "gosub", "modules", "observers", "shunt" };
          }

					for( ; i<args.Length; i++)
					{
						item = args[i].ToLower();
            if (item.Equals("data"))
						{
							// data runs prerun on the module to build the DATA heap for display
							// and clears it afterwards; prerun also redefines the module's label
							// variables.
							prerun( moduleInstance );
							shellOutput( Env.dumpDataHeap( moduleInstance.data ) + "\r\n" );
							moduleInstance.data.clear();
						}
            else if( item.Equals("observers"))
            {
              shellOutput( Formatting.formatHeading( "Variable Observers", true, true ) );
              if (varobs == null)
              {
                shellOutput( "Variable observers disabled\r\n" );
              }
              else
              {
                shellOutput( varobs.Count + " variable observers are registered\r\n" );
                if( varobs.Count > 0 )
                {
                  shellOutput( "  => Refreshing all values\r\n" );
                  LinkedList<string>          names = currentNamespace.getGlobalNames( );

                  for( int j = 0; j < names.Count; j++ )
                  {
                    announceChange(names.ElementAt( j ), currentNamespace.getGlobal(names.ElementAt( j )));
                  }
                }
              }
            }
            else if (item.Equals("modules"))
            {
              shellOutput( Env.dumpModuleTable( moduleTable, currentModuleIndex ) );
              shellOutput( Env.dumpModuleStack( runtimeStack ) );
            }
						else if(  item.Equals("shunt") )
						{
							if( outputStack.Size == 0 )
							{
								shellOutput("No data on shunting stack\r\n");
							}
							else
							{
								for( int j = 0; j < outputStack.Size; j++ )
								{
									Value			ev = outputStack.peek(j);

									shellOutput("[" + j + "] = " + ev.debugString() + "\r\n");
								}
							}
						}
            else if( item.Equals("for"))
						{
							shellOutput( Env.dumpForStack( forStack ) + "\r\n" );
						}
            else if( item.Equals("gosub"))
						{
							shellOutput( Env.dumpGosubStack( gosubStack ) + "\r\n" );
						}
            else if( item.Equals("screens"))
						{
							shellOutput( Env.dumpScreenTable( screenTable ) + "\r\n" );
						}
            else if( item.Equals("plugins"))
						{
							shellOutput( Env.dumpPluginTable( pluginTable ) + "\r\n" );
						}
            else if( item.Equals("sprites"))
						{
							shellOutput( Env.dumpImageTable( "Sprite Table", spriteTable ) + "\r\n" );
						}
						else if( item.Equals("bitmaps") )
						{
							shellOutput( Env.dumpImageTable( "Bitmap Table", bitmapTable ) + "\r\n" );
						}
            else if (item.Equals("chars"))
            {
              shellOutput(Env.dumpCharTable(charTable) + "\r\n");
            }
						else if( item.Equals("namespace") )
						{
							shellOutput( Env.dumpNamespace( currentNamespace ) + "\r\n" );
						}
            else if (item.Equals("names"))
						{
							shellOutput( Env.dumpVisibleNames( currentNamespace ) + "\r\n" );
						}
						else if( item.Equals("locals") )
						{
							shellOutput( Env.dumpLocalNames( currentNamespace ) + "\r\n" );
						}
						else if( item.Equals("files") )
						{
							shellOutput( Env.dumpFileTable( fileTable ) + "\r\n" );
						}
						else
						{
							shellOutput( "Unknown option: " + item + "\r\n" );
						}
					}
					endShellCommand( fullArgs );
				}
				return false;
			}
			else if( head.Equals("refresh" ) )
			{
				startShellCommand( stream, fullArgs );
				if( args.Length == 1 )
				{
					shellOutput( globalRefreshRate + "\r\n" );
				}
				else
				{
					// Sets globalRefreshRate and applies it to each open screen; new screens pick
					// it up in createGraphicsScreen.
					globalRefreshRate = int.Parse( args[1] );
          foreach (ScreenMap map in screenTable.Screens)
          {
            if (map != null) map.screen.RefreshRate = globalRefreshRate;
          }
				}
				endShellCommand( fullArgs );
				return false;
			}

			else if( ( head.Equals( "load" ) ) || ( head.Equals( "run" ) ) )
			{
        // Loads into a fresh buffer, numbered or lineless depending on the first line, so a failed
        // load leaves the module's code unchanged; run then starts it with initiateRun and returns
        // true.
        ModuleInstance moduleInstance = moduleTable.getOrAdd(currentModuleIndex);

        startShellCommand(stream, fullArgs);
				if( args.Length > 1 )
				{
					string			fn = args[1];

          LineBuffer newBuffer = new LineBuffer();

					if( loadAnyFile( fn, newBuffer ) )
					{
						moduleInstance.code = newBuffer;
						moduleInstance.description = fn;

						if( head.Equals( "run" ) )
						{
							// Create a new run environment for said buffer and remember how we got here

							initiateRun( moduleInstance, true, -1 );

							// Get out early...
							endShellCommand( fullArgs );
							return true;
						}
					}
					else
					{
						shellError( " => Error loading file " + fn + "\r\n" );
					}
				}
				else
				{
					shellError( " => " + head + " requires a filename\r\n" );
				}

				endShellCommand( fullArgs );
				return false;
			}

			else if( head.Equals( "merge" ) )
			{
        ModuleInstance moduleInstance = moduleTable.getOrAdd(currentModuleIndex);

				startShellCommand( stream, fullArgs );
				if( args.Length > 1 )
				{
					string				fn = args[1];

					// merge adds numbered lines into the existing code, replacing lines with equal
					// numbers; because loadFile empties the buffer it was given on any parse
					// error, a failed merge leaves the module empty.
					loadFile( fn, moduleInstance.code, false );
					moduleInstance.description += " + " + fn;
				}
				else
				{
					shellError( " => merge requires a filename\r\n" );
				}
				endShellCommand( fullArgs );
				return false;
			}
			else if( head.Equals( "debug" ) )
			{
				startShellCommand( stream, fullArgs );
				if( args.Length == 1 )
				{
					shellOutput( "Debug level set to " + Output.DebugLevel + "\r\n" );
				}
				else if( args.Length > 1 )
				{
					Output.DebugLevel = int.Parse( args[1] );
				}
				else
				{
					shellError( "debug appears to have no command line, including the keyword debug!!\r\n" );
				}
				endShellCommand( fullArgs );
				return false;
			}
			else if( ( head.Equals( "edit" ) ) || ( head.Equals( "freeedit" ) ) )
			{
        // Without a line number the whole program opens in the editor, as numbered text or, for
        // freeedit, as lineless source; a cancelled or empty result leaves the module as it was.
        Boolean               linelessFlag = head.Equals( "freeedit" );
        ModuleInstance        moduleInstance = moduleTable.getOrAdd( currentModuleIndex );

				startShellCommand( stream, fullArgs );
				if( args.Length <= 1 )
				{
          String initial = "";

					if( moduleInstance.code != null)
					{
						if (linelessFlag)
						{
							initial = Env.getLinelessSource(moduleInstance.code);
						}
						else
						{
							initial = moduleInstance.code.toString();
						}

						// The third argument is true for numbered editing and false for freeedit.
						LineBuffer newBuffer = Env.programEditor( ioObject, initial, (!linelessFlag) );

						if( newBuffer == null )
						{
							shellOutput( " => Edit cancelled - no changes will be made\r\n" );
						}
						else if( newBuffer.getLines() == null )
						{
							shellOutput( " => Edit succeeded but the program is empty - no changes made\r\n" );
						}
						else if( newBuffer.getLines().Count == 0 )
						{
							shellOutput( " => Edit succeeded but the program is empty - no changes made\r\n" );
						}
						else
						{
							moduleInstance.code = newBuffer;
							moduleInstance.code.firstLine();
							shellOutput( " ** Program Updated\r\n" );
							return false;
						}
					}
				}
				else
				{
					if (linelessFlag)
					{
						shellError( " => Does not make sense to freeedit a numbered line\r\n" );
					}
					else
					{
            int lineNumber = int.Parse(args[1]);
						Line oldVersion = moduleInstance.code.getLine(lineNumber);

						if( oldVersion != null )
						{
              // With a line number, that line is rebuilt as number plus original text for the
              // single-line dialog. The result must parse with a positive number and is added, so
              // changing the number adds a copy and leaves the old line in place.
              String temp = lineNumber + oldVersion.getOriginalText();

							temp = ioObject.editLine( temp );

							if( temp != null )
							{
								if( !temp.Equals( "" ) )
								{
                  Line newLine = new Line(temp);

                  if (newLine.getLineNumber() > 0)
                  {
                    moduleInstance.code.addLine(newLine);
                    moduleInstance.code.firstLine();
                  }
                  else
                  {
                    Env.error( 130 );
                  }
									shellOutput( " ** Program Updated\r\n" );
									return false;
								}
								shellOutput( " => \"\" returned, no changes made (use delete to delete lines)\r\n" );
							}
							else
							{
								shellOutput( " => Edit cancelled - no changes will be made\r\n" );
							}
						}
						else
						{
							shellError( " => No such line number?\r\n" );
						}
					}
				}
				endShellCommand( fullArgs );
				return false;
			}
			else if( head.Equals( "save" ) )
			{
				startShellCommand( stream, fullArgs );
				if( args.Length > 1 )
				{
          ModuleInstance moduleInstance = moduleTable.getOrAdd(currentModuleIndex);
          String filename = args[1];

					saveFile( moduleInstance.code, filename );
					moduleInstance.description = filename;
				}
				else
				{
					shellError( " => save requires a filename\r\n" );
				}
				endShellCommand( fullArgs );
				return false;
			}
			else if( ( head.Equals( "files" ) ) || ( head.Equals( "ls" ) ) )
			{
				startShellCommand( stream, fullArgs );
				if( args.Length == 1 )
				{
					dumpFiles( null );
				}
				else
				{
					dumpFiles( args[1] );
				}
				endShellCommand( fullArgs );
				return false;
			}
			else if( head.Equals( "help" ) )
			{
				startShellCommand( stream, fullArgs );
				if( args.Length > 1 )
				{
          for (int k = 1; k < args.Length; k++)
          {
            // When this lookup gives null, the loaded plugins are searched for the name and its
            // HelpString used; if there is still nothing, an unknown-word message is printed.
            String s = Op.helpString(args[k], true);

            if (s == null)
            {
              foreach (String key in pluginTable.Keys)
              {
                if (key.Equals(args[k]))
                {
                  s = ((TorlafenBasicPlugin)pluginTable[key]).HelpString;
                  break;
                }
              }
            }

            if (s == null)
            {
              s = "Unknown keyword, plugin or function: " + args[k];
            }
            shellOutput(s + "\r\n");
          }
				}
				else
				{
					shellOutput( Formatting.formatHeading( "Interpreter Diagnostic Commands", true, false ) );

          shellOutput("cd [ <dir> | .. ]        - change PATH relative to current PATH\r\n");
					shellOutput( "cls                      - clear environment screens\r\n" );
					shellOutput( "debug [ n ]              - sets debug level, 0 to disable\r\n" );
					shellOutput( "delete [ n ] [ - [ m ] ] - deletes lines from program\r\n" );
					shellOutput( "diag                     - dumps loads of information\r\n" );
					shellOutput( "dlist [ n ] [ - [ m ] ]  - diagnostic listing\r\n" );
					shellOutput( "edit [ n ]               - edit a program or a line\r\n" );
					shellOutput( "files | ls [ exp ]       - lists files in PATH\r\n" );
					shellOutput( "freeedit                 - edit a program without line numbers\r\n" );
					shellOutput( "freeload <filename>      - loads an line number-less file 'filename'\r\n" );
					shellOutput( "help [ words ]           - display this message or lookup keyword hints\r\n" );
					shellOutput( "list [ n ] [ - [ m ] ]   - original text listing\r\n" );
					shellOutput( "load <filename>          - loads a file 'filename'\r\n" );
					shellOutput( "loadplugin <f1> <f2> ..  - loads plugins\r\n" );
					shellOutput( "ls [ <pattern> ]         - list files in the current PATH matching 'pattern'\r\n" );
					shellOutput( "merge <filename>         - merge a file 'filename' into current module\r\n" );
					shellOutput( "module                   - install a module as the current module\r\n" );
					shellOutput( "namespace | ns           - dumps the namespace\r\n" );
					shellOutput( "new                      - delete current program\r\n" );
					shellOutput( "options [set|get|delete] - set or view options\r\n" );
					shellOutput( "path [ <path> ]          - print or set file PATH\r\n" );
					shellOutput( "quit                     - quit the interpreter\r\n" );
					shellOutput( "refresh n                - set the refresh rate in milliseconds screens\r\n" );
					shellOutput( "renum [ n [ m ] ]        - renumber program lines\r\n" );
					shellOutput( "reset {all | <x> ...}    - reset and clear interpreter state\r\n" );
					shellOutput( "run <filename>           - LOAD and RUN the file into current module\r\n" );
					shellOutput( "  freerun <filename>     - LOAD and RUN an line number-less file 'filename'\r\n");
					shellOutput( "save <filename>          - saves program to a file 'filename'\r\n" );
					shellOutput( "stats                    - program analysis statistics\r\n" );
					shellOutput( "unloadplugin <f1> ..     - unloads plugins\r\n" );
					shellOutput( "\r\n" );
				}
				endShellCommand( fullArgs );
				return false;
			}
			else
			{
				shellError( " => " + fullArgs + " is not a valid command\r\n" );
			}
			return false;
		}

		// Interactive Input ----------------------------------------------------------------

		/// <summary>
		/// 
		/// Prompt the user for a line to execute. Parse it to get a suitable
		/// structure. Return a code structure that can be loaded into the interpreter.
		/// 
		/// </summary>
		/// <returns></returns>
    Line getInteractiveLine()
    {
      // Loops until it has a line to return, prompting again after blank input and after shell
      // commands that do not start a program.
      for (; ; )
      {
        try
        {
          string input = null;

          // Loop until we get something

          while (input == null)
          {
            outputText("Ready > ");
            input = getInput();
            // The break flag is cleared after each read, so a break left from an earlier run
            // cannot stop the line about to execute.
            resetBreakPressed();
          }

          // Only a completely empty line is skipped here; a line of spaces is trimmed and then
          // parsed.
          if (input.Equals("")) continue;														// Do again....

          input = input.Trim();														// get rid of extraneous space

          // Check for shell command

          if (input.StartsWith("`"))
          {
            Boolean runprog;

            // A leading backquote marks a shell command; its gathered output and error text are
            // printed here unless they were redirected to a file.
            runprog = processShellCommand(input.Substring(1));

            Output.debug("[[ " + input + " ]]", 1);

            if (!shellOutputString.Equals(""))
            {
              outputDiag(shellOutputString);
            }

            if (!shellErrorString.Equals(""))
            {
              outputError(shellErrorString);
            }

            Output.debug("[[ Done ]]", 1);

            if (runprog)
            {
              // An empty Line tells run() that a program was pushed and should be installed
              // instead of typed text being executed.
              return new Line();
            }
            continue;
          }

          // New line

          return new Line(input);
        }
        catch (Exception e)
        {
          // Parse and shell errors are reported, any capture file left open is closed, and the
          // prompt repeats.
          handleException(e);
          if (captureFile != null) closeCaptureFile();
        }
      }
    }

		/// <summary>
		/// 
		/// Prepare a module for execution by reindexing labels and preparing a DATA heap.
		/// 
		/// </summary>
		/// <param name="theModule"></param>

    void prerun( ModuleInstance theModule )
    {
      String            lab = "";
      LineBuffer        buffer = null;
      int               theLineNumber;
      LinkedList<Value> dataLine;
      Data              data;
      Value             value = null;
      LineUnit          stat;
      CalsaLio.Statements.Label labstat;

      // Clears the DATA heap and rescans the code from the first line. Each outer pass handles one
      // unit: DATA values form one heap entry keyed by the unit's line number, and a label defines
      // a local variable holding its line number.
      theModule.data.clear();

      buffer = theModule.code;

      buffer.firstLine();

      while (!buffer.isAtEnd())
      {
        dataLine = new LinkedList<Value>();
        theLineNumber = buffer.getCurrentLineNumber();
        while (!buffer.isAtEnd())
        {
          if (buffer.getCurrentLineNumber() == theLineNumber)
          {
            stat = buffer.getCurrentUnit();
            switch (stat.getPrimaryOp())
            {
              case Op.DATA_TOKEN:
                data = (Data)stat;
                for (int i = 0; i < data.DataValues.Count; i++)
                {
                  dataLine.AddLast(data.DataValues.ElementAt(i));
                }
                break;
              case Op.LABEL_TOKEN:
                // Register the label globally, so that GOTO can get to it
                labstat = (CalsaLio.Statements.Label)stat;
                lab = labstat.LabelName;
                value = new Value(theLineNumber);
                currentNamespace.defineLocal(lab, value);
                announceChange(lab, value);
                break;
            }

            buffer.nextUnit();
          }

          // A unit without DATA adds nothing; one with DATA adds one heap entry, then the outer
          // loop moves on.
          if (dataLine.Count == 0) break;
          theModule.data.addDataLine(theLineNumber, dataLine.ToArray());
          break;
        }
      }

      // The scan finishes with restore, as a RESTORE without an argument does.
      theModule.data.restore();
    }

    //////////////////////////////////////////////////////////////////////////////////////
    //
    //                            Statment Execution Support
    //
    //////////////////////////////////////////////////////////////////////////////////////


		// RUN

    private void doRun( )
    {
      ModuleInstance theModule = moduleTable.getOrAdd(currentModuleIndex);
      LineUnit theStatement = currentBuffer.getCurrentUnit();

      // RUN needs code in the current module. Its optional expression must be an integer start
      // line, and the run resets graphics and files while keeping plugins and modules.
      if ((theModule.code.getLines() != null) && (theModule.code.getLines().Count > 0))
      {
				// General RUN -- interpret and carry out
				int 			lin = -1;

				if( ( ( CalsaLio.Statements.Run ) theStatement ).LineNumber != null )      
				{
          Value ev = evaluateExpression(((CalsaLio.Statements.Run)theStatement).LineNumber);
					if( !ev.isInteger() ) Env.error( 170 );		// Arg in parenthesis to RUN
					lin = ev.getInteger();
				}

				initiateRun( theModule, true, lin );
				return;
			}
			Env.error( 78 );
		}

		// MODULE id 

		// MODULE n        - runs module n't first line {with GOSUB}
		// MODULE n FROM m - runs module n't line m's {with GOSUB}

    private void doModule()
    {
      var theStatement = (CalsaLio.Statements.Module)currentBuffer.getCurrentUnit();
      int targetLine = -1;
      int targetModule = -1;

      // MODULE n runs module n from its first line, and MODULE n FROM m from line m, keeping all
      // context; the caller resumes after the MODULE statement when the module ends.
      Value ev = evaluateExpression(theStatement.ModuleId);
      if (!ev.isInteger()) Env.error( 236 );
      targetModule = ev.getInteger();

      if (theStatement.LineNumber != null)
      {
        ev = evaluateExpression(theStatement.LineNumber);
        if (!ev.isInteger()) Env.error( 236 );
        targetLine = ev.getInteger();
      }

      // Invoke a module 

      if (moduleTable.get(targetModule) == null)
      {
        // Module does not exist
        Env.error( 237, "Module " + targetModule);
      }

      Output.debug("About to invoke module " + targetModule, 1);
      ModuleInstance theModule = moduleTable.get(targetModule);
      initiateRun(theModule, false, targetLine);	// No need to reset everything
    }

    // LOAD id FROM filename

    private void doLoad(  )
    {
      var theStatement = (CalsaLio.Statements.Load)currentBuffer.getCurrentUnit();

      Value ev1 = evaluateExpression(theStatement.ModuleId);
      Value ev2 = evaluateExpression(theStatement.Filename);

      if (!ev1.isInteger() || !ev2.isString()) Env.error( Messages.MISSING_FILENAME );
      int moduleId = ev1.getInteger();
      String filename = ev2.getString();

      // The module is created if needed and its description set before loading; the file's lines
      // are added to the module's existing buffer.
      ModuleInstance module = moduleTable.getOrAdd(moduleId);
      module.description = filename;
      if (!loadAnyFile(filename, module.code))
			{
				Env.error( 239, filename);
			}
		}

		// SAVE id TO filename

    private void doSave()
    {
      var theStatement = (CalsaLio.Statements.Save)currentBuffer.getCurrentUnit();

      Value ev1 = evaluateExpression(theStatement.ModuleId);
      Value ev2 = evaluateExpression(theStatement.Filename);

      if (!ev1.isInteger() || !ev2.isString()) Env.error( Messages.MISSING_FILENAME );
      int moduleId = ev1.getInteger();
      String filename = ev2.getString();

      // The module must exist; its description becomes the file name.
      ModuleInstance module = moduleTable.get(moduleId);
      if (module == null)
      {
        // Module does not exist
        Env.error( 237, "Module " + moduleId);
      }

      module.description = filename;
      saveFile(module.code, filename);
    }

		// NEW			- delete all modules and make a fresh interpreter for the default module
		// NEW id1 id2	- delete all code in module id1 and id2

    private void doNew( )
    {
      var theStatement = (CalsaLio.Statements.New)currentBuffer.getCurrentUnit();
      LinkedList<Expression> moduleIds = theStatement.ModuleList;

      // A plain NEW deletes the current module if it is not 0, or reinitialises the default
      // module. With a list, each id is treated the same way, 0 being reinitialised instead of
      // deleted.
      if (moduleIds == null)
      {
        if (currentModuleIndex > 0)
        {
          moduleTable.delete(currentModuleIndex);
        }
        else
        {
          globalModule.init();
          globalModule.description = "[default]";
        }
      }
      else
      {
        for (int i = 0; i < moduleIds.Count; i++)
        {
          Value ev = evaluateExpression(moduleIds.ElementAt(i));
          if (!ev.isInteger()) Env.error( 235 );
          int moduleId = ev.getInteger();

          if (moduleId == 0)
          {
            globalModule.init();
            globalModule.description = "[default]";
          }
          else
          {
            moduleTable.delete(moduleId);
          }
        }
      }
    }

    private void doComment()
    {
      var theStatement = (CalsaLio.Statements.Comment)currentBuffer.getCurrentUnit();
      String teststr = theStatement.CommentText.Trim();
      String pragma;

      if (!teststr.StartsWith("@@")) return;

      var pieces = Tokeniser.parseShellStyleString(teststr);

      pragma = pieces[0].ToLower();

      if (pragma.Equals("@@debug"))
      {
        if (pieces.Length > 1)
        {
          int l = int.Parse(pieces[1]);
          Output.debug("Debug pragma invoked: " + l, 1);
          Output.DebugLevel = l;
        }
        else
        {
          Output.debug("Debug level: " + Output.DebugLevel, 1);
        }
      }
      else if (pragma.Equals("@@gc"))
      {
        Output.debug("Garbage Collection pragma invoked", 1);
        System.GC.Collect();
      }
      else if (pragma.Equals("@@minver"))
      {
        Output.debug("Checking minimum version", 1);
        if (pieces.Length > 1)
        {
          var v0 = Env.getVersion();
          var v1 = Env.parseVersion(pieces[1]);
          // @@minver reports an error when the running version compares lower than the given one.
          if (Env.compareVersion(v0, v1) < 0)
          {
            Env.error( 245 );
          }
        }
      }
      else if (pragma.Equals("@@requires"))
      {
        for (int i = 1; i < pieces.Length; i++)
        {
          // @@requires checks each named feature with the I/O object's supports method and reports
          // the first one missing.
          if (!ioObject.supports(pieces[i]))
          {
            Env.error( 266, pieces[i]);
          }
        }
      }
      else if (pragma.Equals("@@info"))
      {
        if (pieces.Length > 1)
        {
          Output.infoMessage(pieces[1]);
        }
      }
    }

    void doPop()
    {
      // POP discards the latest GOSUB return point without jumping, so a later RETURN goes to the
      // one before it.
      if (gosubStack.isEmpty())
      {
        Env.error( 161 );
      }
      else
      {
        gosubStack.pop();
      }
    }

    // SCOPE

    void doScope()
    {
      currentNamespace.enterScope();
    }

    // DESCOPE

    void doDescope()
    {
      // DESCOPE at the outermost scope does nothing.
      if (currentNamespace.scopeCount() == 0) return;

      if (varobs != null)
      {
        currentNamespace.exitScope(this);
      }
      else
      {
        currentNamespace.exitScope();
      }
    }

    // CLEAR - clear local variables and restore to params...

    void doClear()
    {
      var theStatement = (CalsaLio.Statements.Clear)currentBuffer.getCurrentUnit();
      var list = theStatement.Identifiers;
      String ident = "";

      // Without names, CLEAR removes every local variable and refreshes observers; with names,
      // only those locals are removed and each is announced with a null value.
      if (list == null)
      {
        currentNamespace.undefineAllLocal();
        announceAll();
        return;
      }

      for (int i = 0; i < list.Count; i++)
      {
        ident = list.ElementAt(i);
        Output.debug("CLEAR " + ident, 3);
        currentNamespace.undefineLocal(ident);
        announceChange(ident, null);
      }
    }

		// RESTORE - restore the DATA HEAP

    private void doRestore()
    {
      var theStatement = (CalsaLio.Statements.Restore)currentBuffer.getCurrentUnit();
      Expression specExp = theStatement.Expression;

      // Without an argument the DATA pointer goes back to the start; otherwise the integer is
      // handed to data.setLine.
      if (specExp == null)
      {
				data.restore();
				return;
			}

      Value v = evaluateExpression(specExp);

			if( !v.isInteger() ) Env.error( 177 );

			data.setLine( v.getInteger() );
		}

		// PAINT { On Screen id At ( image_x, image_y ) Color (color_index)

    void doPaint()
    {
      var theStatement = (CalsaLio.Statements.Paint)currentBuffer.getCurrentUnit();
			
      Value screenId = evaluateExpression( theStatement.Id );
      Value x = evaluateExpression( theStatement.X );
      Value y = evaluateExpression( theStatement.Y );
      Value color = evaluateExpression( theStatement.Color );

			if( ( !screenId.isInteger() ) || ( !x.isInteger() ) || ( !y.isInteger() ) || ( !color.isInteger() ) )
			{
				Env.error( 164 );
			}

      GraphicsScreen theScreen = screenTable.getScreen(screenId.getInteger());

      if (theScreen == null) Env.error( 175 );

			// We only paint on screens

			try
			{
				theScreen.paint( x.getInteger(), y.getInteger(), color.getInteger() );
			}
			catch
			{
				Env.error( 175 );
			}
		}

    void doCls()
    {
      var theStatement = (CalsaLio.Statements.Cls)currentBuffer.getCurrentUnit();

      // Without a screen id the console I/O is cleared; otherwise the named graphics screen.
      if (theStatement.Screen == null)
			{
				ioObject.clearScreen( );
				return;
			}

      Value screenId = evaluateExpression( theStatement.Screen );
			
      if( !screenId.isInteger() ) Env.error( 183 );
      GraphicsScreen theScreen = screenTable.getScreen( screenId.getInteger() );

      if (theScreen == null) Env.error( 175 );
			try
			{
				theScreen.clearScreen();
			}
			catch
			{
				Env.error( 175 );
			}
		}

		// DRAW LINE ON Screen id AT (image_x1 , image_y1 ) TO ( image_x2 , image_y2 ) Line Type n Color c

    void doLine(  )
    {
      var theStatement = (CalsaLio.Statements.GraphicsLine)currentBuffer.getCurrentUnit();
			
      Value screenId = evaluateExpression( theStatement.Id );
      Value x1 = evaluateExpression( theStatement.SourceX );
      Value y1 = evaluateExpression( theStatement.SourceY );
      Value x2 = evaluateExpression( theStatement.DestinationX );
      Value y2 = evaluateExpression( theStatement.DestinationY );
      Value lineTypeValue = evaluateExpression( theStatement.LineType );
			
      Value modeValue = evaluateExpression( theStatement.Mode );
      Value color = evaluateExpression( theStatement.Color );

			if( ( !screenId.isInteger() ) || ( !x1.isInteger() ) 
				|| ( !y1.isInteger() ) || ( !x2.isInteger() ) 
				|| ( !y2.isInteger() ) || ( !lineTypeValue.isInteger() ) 
				|| ( !modeValue.isInteger() ) || ( !color.isInteger() ) )
			{
				Env.error( 131 );
			}

      GraphicsScreen theScreen = screenTable.getScreen( screenId.getInteger() );

      if (theScreen == null) Env.error( 175 );

      var lineType = lineTypeValue.getInteger();
			
      // Setting the top byte makes the colour fully opaque: 0x00ff00 becomes 0xff00ff00.
      int argb = color.getInteger() | unchecked( (int) 0xff000000 );			// Remove transparency
			
      int sx = x1.getInteger();
			
      int sy = y1.getInteger();
			
      int ex = x2.getInteger();
			
      int ey = y2.getInteger();
			
      // For line types 1 to 3 the corners are sorted so the first point is top-left: from (10, 50)
      // to (5, 20) becomes (5, 20) to (10, 50). Other types keep the direction given.
      if( lineType > 0 && lineType < 4 )
			{
        int temp;
				
        if( ex < sx )
				{
					temp = ex;
					ex = sx;
					sx = temp;
				}
				if( ey < sy )
				{
					temp = ey;
					ey = sy;
					sy = temp;
				}
			}
			try
			{
				theScreen.renderLine( lineType, modeValue.getInteger(), sx, sy, ex, ey, argb );
			}
			catch
			{
				Env.error( 175 );
			}
		}

		// SCROLL n

    void doScroll()
    {
      var theStatement = (CalsaLio.Statements.Scroll)currentBuffer.getCurrentUnit();
      Value numLines = evaluateExpression(theStatement.Lines);
			ioObject.scroll(numLines.getInteger());
		}

		// CURSOR x , y

    void doCursor()
    {
      var theStatement = (CalsaLio.Statements.Cursor)currentBuffer.getCurrentUnit();
      Value columnV = evaluateExpression(theStatement.X);
      Value rowV = evaluateExpression(theStatement.Y);

			// Column comes before row; in console mode the console cursor is moved.
			ioObject.setCursor( columnV.getInteger(), rowV.getInteger() );
		}

		// PLOT on Screen id AT (image_x , image_y ),c

    void doPlot()
    {
      var theStatement = (CalsaLio.Statements.Plot)currentBuffer.getCurrentUnit();

      Value screenId = evaluateExpression(theStatement.Id);
      Value image_x = evaluateExpression(theStatement.X);
      Value image_y = evaluateExpression(theStatement.Y);
      Value color = evaluateExpression(theStatement.Color);

			if( ( !screenId.isInteger() ) || ( !image_x.isInteger() ) || ( !image_y.isInteger() ) || ( !color.isInteger() ) )
			{
				Env.error( 166 );
			}

			GraphicsScreen		theScreen = screenTable.getScreen( screenId.getInteger() );

			if( theScreen == null ) Env.error( 175 );

			try
			{
				theScreen.setPixel( image_x.getInteger(), image_y.getInteger(), color.getInteger() | unchecked( (int) 0xff000000 ) );
			}
			catch
			{
				Env.error( 175 );
			}
		}

		// CIRCLE on Screen id AT (image_x , image_y ), radius n START  angle EDND angle RATIO s Style t Color associated with it Mode n

    void doCircle( )
    {
      var theStatement = (CalsaLio.Statements.Circle)currentBuffer.getCurrentUnit();
			
      Value screenId = evaluateExpression( theStatement.ScreenId ); 
      Value x = evaluateExpression( theStatement.X );
      Value y = evaluateExpression( theStatement.Y );
      Value radius = evaluateExpression( theStatement.Radius );
      Value startAngle = evaluateExpression( theStatement.StartAngle );
      Value endAngle = evaluateExpression( theStatement.EndAngle );
      Value ratio = evaluateExpression( theStatement.Ratio );
      Value style = evaluateExpression( theStatement.StyleType );
      Value color = evaluateExpression( theStatement.Color );
      Value modeValue = evaluateExpression( theStatement.Mode );
			
      // Centre and radius must be integers while the two angles and the aspect ratio must be
      // floats, so an angle written as 0 rather than 0.0 is rejected.
      if( ( !screenId.isInteger() ) || ( !x.isInteger() ) || ( !y.isInteger() )
				|| ( !radius.isInteger() ) || ( !startAngle.isFloat() ) || ( !endAngle.isFloat() )
				|| ( !ratio.isFloat() ) || ( !style.isInteger() ) || ( !modeValue.isInteger() )
				|| ( !color.isInteger() ) )
			{
				Env.error( 47 );
			}
			
      int screenint = screenId.getInteger();
			
      int imx = x.getInteger();
			
      int imy = y.getInteger();
			
      int rad = radius.getInteger();
			float beginangle = startAngle.getFloat();
			float finishangle = endAngle.getFloat();
			
      int styleint = style.getInteger();
			
      int colorint = color.getInteger();
			float aspectratio = ratio.getFloat();
			
      int modeint = modeValue.getInteger();
			
      GraphicsScreen gs = screenTable.getScreen(screenint);

      if (gs == null) Env.error( 175 );
			int startmetric, endmetric;
			
      // Angles arrive in radians and become whole degrees by truncation: 3.14159 gives 179.
      startmetric = (int) (( 180.0 / System.Math.PI ) * beginangle);
			
      endmetric = (int) (( 180.0 / System.Math.PI ) * finishangle);
			
      // The screen receives a bounding box: left x - r, top y - r * ratio, width 2r, height 2r *
      // ratio. For x = 100, y = 100, r = 10 and ratio 0.5 that is (90, 95), 20 by 10.
      int cx = imx - rad;
      int cy = (int) (imy - rad * aspectratio);

			try
			{
				gs.renderCircle( styleint, cx, cy, rad * 2, (int) (aspectratio * rad * 2), startmetric, endmetric, colorint, modeint );
			}
			catch
			{
				Env.error( 175 );
			}
		}

		// SCREEN id TITLE expr (WIDTH n HEIGHT m) | (CLOSE)

    void doScreen()
    {
      var theStatement = (CalsaLio.Statements.Screen)currentBuffer.getCurrentUnit();

      Value screenId = evaluateExpression(theStatement.ScreenId);
      Value width = evaluateExpression(theStatement.Width);
      Value height = evaluateExpression(theStatement.Height);

			// Screen id, width and height must be integers; the layer count is optional and stays
			// -1 when omitted, while a negative one becomes 0.
			if( ( !screenId.isInteger() ) || ( !height.isInteger() ) || ( !width.isInteger() ) )
			{
				Env.error( 182 );
			}

			Value		numLayers;
			int 		layers = -1;

			if( theStatement.NumLayers != null )
			{
				numLayers = evaluateExpression( theStatement.NumLayers );
				if( !numLayers.isInteger() ) Env.error( 182 );
				layers = numLayers.getInteger();
				if( layers < 0 )
				{
					layers = 0;			// No sprt layers....
					Output.warning( "Maximum number of sprite layers cannot be less than zero, sprites disabled for screen " + screenId.getInteger() );
				}
			}

			// A width or height of zero or less closes the screen with that id if it exists.
			if( ( height.getInteger() <= 0 ) || ( width.getInteger() <= 0 ) )
			{
				GraphicsScreen gs = screenTable.getScreen( screenId.getInteger() );

				if( gs != null )
				{
					gs.shutdown();
				}
			}
			else
			{
        ScreenInfo r;
        Thread thread;
				r.index = screenId.getInteger();
				r.height = height.getInteger();
				r.width = width.getInteger();
				r.layers = layers;
        
        // A screen already using the id is shut down and removed before the new one starts.
        GraphicsScreen old = screenTable.getScreen(r.index);
        if (old != null) old.shutdown();
        screenTable.removeScreen(r.index, old);
        // The window runs its own message loop on a new single-threaded apartment thread. This
        // thread polls under the screenTable lock every 10 ms, first until the screen is
        // registered and then until it is visible, so later statements can draw on it.
        thread = new Thread(new ParameterizedThreadStart(createGraphicsScreen));
        thread.SetApartmentState(ApartmentState.STA);
        thread.Start(r);
        while (true)
        {
          lock (screenTable)
          {
            if (screenTable.getScreen(screenId.getInteger()) == null)
            {
              Thread.Sleep(10);
            }
            else
            {
              break;
            }
          }
        }

        while (true)
        {
          lock (screenTable)
          {
            if (!screenTable.getScreen(r.index).Visible)
            {
              Thread.Sleep(10);
            }
            else
            {
              break;
            }
          }
        }
      } // else
		}
		// SCREEN id TITLE expr (WIDTH n HEIGHT m) | (CLOSE)

    private void createGraphicsScreen(Object screenInfo)
    {
      // Runs on the screen thread: it builds the window with the current refresh rate, registers
      // and engages it under the lock doScreen polls, then blocks in Application.Run until the
      // window closes and finally removes it from the table.
      var r = (ScreenInfo)screenInfo;
      var gs = new GraphicsScreen(r.width, r.height, r.layers);
			gs.RefreshRate = globalRefreshRate;
			gs.Title = "Screen " + r.index;
      lock (screenTable)
      {
        screenTable.addScreen(r.index, gs);
        gs.engage();
      }
      Application.Run( gs );

      screenTable.removeScreen(r.index, gs);
    }

		// DIMENSION (x) INTO s, d

    void doArrayInfo()
    {
      var theStatement = (CalsaLio.Statements.ArrayInfo)currentBuffer.getCurrentUnit();
			
      Expression theArray = theStatement.Array;
      Expression numArray = theStatement.DimensionVector;
      Expression numDims = theStatement.NumDimensions;
			
      String numArrayStr;
			
      String numDimsStr;
			
      // Needs an array expression and two plain variable names: the first receives the dimension
      // sizes as an array, the second the number of dimensions.
      if( ( theArray == null ) || ( numArray == null ) || ( numDims == null ) )
			{
				Env.error( 15 );
			}

      if (!numArray.isIdentifier() || !numDims.isIdentifier()) Env.error( 15 );

      Value array = evaluateExpression(theArray);
			
      if( !array.isArray() ) Env.error( 14 );
			
      Value numArrayVal = new Value();
      Value numDimsVal = new Value( 0 );
			
      Value[] dims = Value.getArrayDimensions( array );
			
      numArrayVal.setArray( dims );
			
      numDimsVal.setInteger( dims.Length );
			
      numArrayStr = numArray.getIdentifier();
      numDimsStr = numDims.getIdentifier();
			
      currentNamespace.defineLocal( numArrayStr, numArrayVal );
			
      announceChange( numArrayStr, numArrayVal );
			
      currentNamespace.defineLocal( numDimsStr, numDimsVal );
			
      announceChange( numDimsStr, numDimsVal );
    }

		// STATISTICS OF filename INTO stats

    void doStats()
    {
      var theStatement = (CalsaLio.Statements.Stats)currentBuffer.getCurrentUnit();
			
      Expression theFile = theStatement.Filename;
      Expression statsArray = theStatement.StatsVector;
      Expression numStats = theStatement.NumStats;
			
      String statsArrayStr;
      String numStatsStr;
			
      if( ( theFile == null ) || ( statsArray == null ) || ( numStats == null ) )
			{
				Env.error( 185 );
			}

      if (!statsArray.isIdentifier() || !numStats.isIdentifier()) Env.error( 184 );
			
      Value fileName = evaluateExpression( theFile );
			
      if( !fileName.isString() ) Env.error( 192 );
			
      Value statsArrayVal = null;
      Value numStatsVal = new Value( 0 );
        
			
      String afile = fileName.getString();
			
      // Seven integer flags in order: executable, readable, writable, directory, file, hidden,
      // then the size in bytes for a file cast to int, or 0. The array and its length go to the
      // two named variables.
      int[] localStats = new int[7];
      RenroNor.Tools.fillArray<int>(localStats, 0);
			
      String qualified = Path.Combine( defaultPath, afile );

      {
        if (FileOperations.isExecutable(qualified))
        {
          localStats[0] = 1;
        }

        if (FileOperations.isReadable(qualified))
        {
          localStats[1] = 1;
        }

        if (FileOperations.isWriteable(qualified))
        {
          localStats[2] = 1;
        }

        if (FileOperations.isDirectory(qualified))
        {
          localStats[3] = 1;
        }

        if (FileOperations.isFile(qualified))
        {
          localStats[4] = 1;
        }

        if (FileOperations.isHidden(qualified))
        {
          localStats[5] = 1;
        }
        if (FileOperations.isFile(qualified)) localStats[6] = (int)new FileInfo(qualified).Length;
      }

      statsArrayVal = Value.createArrayOfInteger(localStats);
			
      numStatsVal.setInteger( localStats.Length );
			
      statsArrayStr = statsArray.getIdentifier();
			
      numStatsStr = numStats.getIdentifier();

      currentNamespace.defineLocal( statsArrayStr, statsArrayVal );

			announceChange( statsArrayStr, statsArrayVal );
			
      currentNamespace.defineLocal( numStatsStr, numStatsVal );

			announceChange( numStatsStr, numStatsVal );
		}

    // Test to ensure a string variable does end with a '$' and the other way around in READ and INPUT
    // Parameters:
    //   str	  name of the identifier or assumed identifier to check
    //   type	its run time value type

    void nameCheck(String str, int type)
    {
      // Names ending in $ must receive strings and other names must not: "abc" read into a reports
      // one error, and 5 read into a$ another.
      if( str.EndsWith( "$" ) )
      {
        if (type != Value.String)
        {
          Env.error( 32, str);
        }
      }
      else if (type == Value.String)
      {
        Env.error( 191, str);
      }
    }

    void doRead()
    {
      var theStatement = (CalsaLio.Statements.Read)currentBuffer.getCurrentUnit();
			
      LinkedList<Expression> lp = theStatement.Parameters;
      Expression exp;

      Value val;
      Value h;

			if( lp == null )
			{
				Env.error( 173 );
			}

			for( int i = 0; i < lp.Count; i++ )
			{
				exp = lp.ElementAt( i );

				// Each DATA value is deep-copied before storing, so later changes to the variable
				// do not alter the heap that RESTORE rewinds.
				string expid = exp.getIdentifier();

        // Force a copy of the final value

        val = data.read().deepCopy();
				Output.debug("READ => " + val.convertToString(), 3);

				if( exp.isIdentifier() )
				{
					nameCheck( expid, val.getType() );
					currentNamespace.defineLocal( expid, val );
					announceChange( expid, val );
				}
				else if( exp.isParameterised() )
				{
					// For an element target the array must exist. Evaluating the expression yields
					// the element's Value, which assignValue overwrites, and observers are told
					// about the whole array.
					int numparam = exp.numParameters();
					if( numparam < 0 )
					{
						Env.error( 115, expid );
					}
          h = currentNamespace.getGlobal(expid);

          Value arrayValue = h;

					if( !h.isArray() )
					{
						Env.error( 227, expid );
					}

					h = evaluateExpression( exp );
					Value.assignValue( h, val );
					announceChange( expid, arrayValue );
				}
				else
				{
					Env.error( 174 );
				}
			}
		}	// evaluate read

		/// <summary>
		/// 
		/// Extended version of INPUT to look more like the input we get in PD BASIC.
		/// Arrays can be input as a compound type.
		/// 
		/// The InputSupplier is a persistent cache for input lines that continues across parsing successive lines 
		/// of input by the INPUT command.
		/// 
		/// </summary>
		/// <param name="prompt"></param>
		/// <param name="source"></param>
		/// <param name="rawString"></param>
		/// <returns></returns>

    Value getInteractiveInput(String prompt, InputSupplier source, Boolean rawString)
    {
      Value matchedValue;

      // Asks the shared InputSupplier for the next string or number from text already typed; only
      // when it has none is the prompt shown and a new line read and injected.
      if (rawString)
      {
        matchedValue = source.requestString();
      }
      else
      {
        matchedValue = source.requestNumber();
      }

      while (matchedValue == null)
      {
        String thisInput = "";
        // Must reload the line
        outputText(prompt);
        thisInput = getInput();

        // End of input or an interrupt abandons the statement: exceptionRecovery skips module
        // setup in run(), and the restart exception returns control there.
        if ( (thisInput == null) || ( userInterruptCheck()))
				{
					exceptionRecovery = true;
					throw new TorlafenBasicRestartInterpreter();
				}

				source.inject( thisInput );
				if( rawString )
				{
					matchedValue = source.requestString();
				}
				else
				{
					matchedValue = source.requestNumber();
				}
			}
			return matchedValue;
		}

    void doInput()
    {
      var theStatement = (CalsaLio.Statements.Input)currentBuffer.getCurrentUnit();
      var theParameters = theStatement.Parameters;

      Expression exp;
      string expid;
      String promptString = "? ";
      string name;

      int index = 0;

      Value val = null;
      Value h = null;

      // One supplier serves every variable of this INPUT, so typed text not yet used carries over
      // to the next variable.
      InputSupplier sources = new InputSupplier();

      if (theParameters == null) Env.error( 117 );

      // A string literal as the first item is the prompt, not a variable, and must be followed by
      // at least one variable; the default prompt is "? ".
      if ( (theParameters.ElementAt( 0 ).isLiteral()) && (theParameters.ElementAt( 0 ).getLast().value.isString()) )
      {
        index++;
        promptString = theParameters.ElementAt( 0 ).getLast().value.getString();
        if (theParameters.Count < 2) Env.error( 118 );
      }

      for( int i = index; i < theParameters.Count; i++ )
      {
        exp = theParameters.ElementAt( i );
        expid = exp.getIdentifier();

		if( exp.isIdentifier() )
		{
			// Names ending in $ take raw strings; other names take numbers.
			if( expid.EndsWith( "$" ) )
			{
				val = getInteractiveInput( promptString, sources, true );		// Returns a String
				currentNamespace.defineLocal( expid, val );
				announceChange( expid, val );
			}
			else
			{
				name = expid.Substring( 0, expid.Length );
				val = getInteractiveInput( promptString, sources, false );		// Returns a Float/Integer
				currentNamespace.defineLocal( name, val );
				announceChange( name, val );
			}
		}
		else if( exp.isParameterised() )
		{
			if( exp.numParameters() < 1 )
			{
				Env.error( 17, expid );
			}
			h = currentNamespace.getGlobal( expid );

          Value arrayValue = h;

			if( !h.isArray() ) Env.error( 227 );

			// The element is evaluated first so its current type decides whether a string or a
			// number is read; an element that is itself an array is rejected.
			h = evaluateExpression( exp );
			if( h.isArray() ) Env.error( 116 );
			if( h.isString() )
			{
				val = getInteractiveInput( promptString, sources, true );		// Returns a String
			}
			else if( h.isNumber() )
			{
				val = getInteractiveInput( promptString, sources, false );		// Returns a Float/Integer

			}
			else
			{
				Env.error( 204 );
			}

			Value.assignValue( h, val );
			announceChange( expid, arrayValue );
		}
		else
		{
			Env.error( 119 );
		}
	}
}

    // ON expr GOTO/GOSUB

    void doOn()
    {
      var theStatement = (CalsaLio.Statements.On)currentBuffer.getCurrentUnit();
      var theExp = theStatement.Expression;

      Value numVal = evaluateExpression(theExp);
      if (!numVal.isNumber()) Env.error( 224 );
      int num = 0;

      if (numVal.isInteger())
      {
        num = numVal.getInteger();
      }
      else
      {
        num = (int)numVal.getFloat();
      }

      Boolean isGoSub = theStatement.IsGosubFlag;
      var theArray = theStatement.TargetArray;
      Value array = evaluateExpression(theArray);

      if( !array.isArray() ) Env.error( 225 );

			Value[] a = array.getArray();
			if( a.Length == 0 ) Env.error( 225 );
			if( !a[0].isInteger() ) Env.error( 225 );
			if( ( num < 0 ) || ( num > a.Length-1 ) ) Env.error( 226 );

			if( isGoSub )
			{
				// For GOSUB the return point is the ON unit itself, so RETURN continues after it.
				gosubStack.push( currentBuffer.getCodeRef() );
			}

			currentBuffer.gotoLine( a[num].getInteger() );
		}


		// GOTO

    void doGoto()
    {
      var theStatement = (CalsaLio.Statements.Goto)currentBuffer.getCurrentUnit();
      var theExp = theStatement.Expression;

      Value num = evaluateExpression(theExp);
      if (!num.isInteger()) Env.error( 73 );
      int n = num.getInteger();
      currentBuffer.gotoLine(n);
    } // evaluate goto

    // Evaluate ERROR expr

    void doError()
    {
      var theStatement = (CalsaLio.Statements.Error)currentBuffer.getCurrentUnit();
      var theExp = theStatement.Expression;

      Value num = evaluateExpression(theExp);
			
      if( !num.isInteger() ) Env.error( 136 );
      // ERROR n arms a handler at line n for the running module, and n of zero or less disarms it.
      // run() jumps to the handler once and disarms it, so the handler must execute ERROR again to
      // keep trapping.
      if( num.getInteger() <= 0 )
			{
				runningModule.exceptionActive = false;
				exceptionRecovery = false;
				runningModule.exceptionLineNumber = -1;
				return;
			}
			runningModule.exceptionLineNumber = num.getInteger();
			runningModule.exceptionActive = true;
		}

		// GOSUB

    void doGosub()
    {
      var theStatement = (CalsaLio.Statements.Gosub)currentBuffer.getCurrentUnit();
      var theExp = theStatement.Expression;

      Value num = evaluateExpression(theExp);
      if (!num.isInteger()) Env.error( 72 );
      int n = num.getInteger();
      CodeRef cp = currentBuffer.getCodeRef();
      gosubStack.push(cp);
      currentBuffer.gotoLine(n);
    }

    void doVoid()
    {
      var theStatement = (CalsaLio.Statements.Void)currentBuffer.getCurrentUnit();
			
      Expression[] vExps = theStatement.Expressions;
      // Evaluates expressions only for their side effects, such as plugin or lambda calls; each
      // result is dropped.
      if( vExps == null ) return;
			
      for( int i = 0; i < vExps.Length; i++ )
			{
				evaluateExpression( vExps[i] );
			}
		}

		// FOR controlledVariable=Expr TO Expr

    void doFor()
    {
      var theStatement = (CalsaLio.Statements.For)currentBuffer.getCurrentUnit();

      string ctrlVar = theStatement.Control;
      Expression fromExp = theStatement.FromExpression;
      Expression toExp = theStatement.ToExpression;
      Expression stepExpression = theStatement.StepExpression;

      Value theStep;
      Value theFrom;
      Value theTo;
      // Without STEP the step is the integer 1, or 1.0 when the start is a float; start, end and
      // step must share one type, so FOR I = 1.0 TO 2 reports a type error.
      if (stepExpression == null)
      {
        theStep = new Value(1);
      }
      else
      {
        theStep = evaluateExpression(stepExpression);
      }

			// Start and end are deep copies, so changing variables used in them inside the loop
			// does not move the bounds.
			theFrom = evaluateExpression( fromExp ).deepCopy();
			
      theTo = evaluateExpression( toExp ).deepCopy();

			if( theFrom.getType() != theTo.getType() ) Env.error( 68 );
			if( stepExpression == null && theFrom.isFloat() ) theStep = new Value( 1.0f );
			if( theFrom.getType() != theStep.getType() ) Env.error( 187 );

			if( !theFrom.isNumber() ) Env.error( 71 );
      // The loop record is the position of the FOR unit plus its bounds; NEXT jumps back to it,
      // and the following advance lands on the first statement of the body.
      CodeRef restart = currentBuffer.getCodeRef();
			// restart.from is kept separate from the Value placed in the control variable, which
			// NEXT increments in place.
			restart.from = theFrom.deepCopy();
			restart.to = theTo;
			restart.step = theStep;
			restart.control = ctrlVar;
			Output.debug( "FOR " + ctrlVar + " [ " + theFrom + " .. " + theTo + " ] STEP " + theStep, 4 );

			// Update control variable
			currentNamespace.defineLocal( ctrlVar, theFrom );
			
      announceChange( ctrlVar, theFrom );

			forStack.push( restart );
		}

		// NEXT expr

    void doNext()
    {
      var theStatement = (CalsaLio.Statements.Next)currentBuffer.getCurrentUnit();
      var theIdentifier = theStatement.Identifier;

			// A named NEXT must match the innermost loop's variable; a bare NEXT uses the
			// innermost loop.
			if( theIdentifier != null )
			{
				CodeRef		cr = forStack.peek();

				if( !cr.control.Equals( theIdentifier ) )
				{
					Env.error( 137, cr.control );
				}
			}

			CodeRef cp = forStack.peek();
			Value ctrl = currentNamespace.getGlobal( cp.control );
      Output.debug("NEXT[" + cp.control + "] from " + cp.from.getNumber() + " to " + cp.to.getNumber() + " step " + cp.step.getNumber() + " ==> " + ctrl.getNumber(), 4);

			if( ctrl.isInteger() )
			{
        int to = cp.to.getInteger();
        int step = cp.step.getInteger();
        int v = ctrl.getInteger();

				v += step;
				ctrl.setInteger( v );
				announceChange( cp.control, ctrl );

				if( step < 0 )
				{
					if( v < to )
					{
						forStack.pop();
						return;						// End of the loop
					}
					else
					{
						// Jumping to the saved FOR position lets run() advance past FOR into the
						// body without re-evaluating the bounds.
						currentBuffer.setCodeRef( cp );
						return;						// Restart code...
					}
				}
				else
				{
					if( v > to )
					{
						forStack.pop();
						return;						// End of the loop
					}
					else
					{
						currentBuffer.setCodeRef( cp );
						return;						// Restart code...
					}
				}

			}
			else
			{
				float to = cp.to.getFloat();
				float step = cp.step.getFloat();
				float v = ctrl.getFloat();

				v += step;
				ctrl.setFloat( v );
				announceChange( cp.control, ctrl );

				if( step < 0 )
				{
					if( v < to )
					{
						forStack.pop();
						return;						// End of the loop
					}
					else
					{
						currentBuffer.setCodeRef( cp );
						return;						// Restart code...
					}
				}
				else
				{
					if( v > to )
					{
						forStack.pop();
						return;						// End of the loop
					}
					else
					{
						currentBuffer.setCodeRef( cp );
						return;						// Restart code...
					}
				}
			}
		}

		/// <summary>
		/// 
		/// Perform the function of the IF statement.
		/// 
		/// </summary>
		/// <returns></returns>

    Boolean doIf()
    {
      var theStatement = (CalsaLio.Statements.If)currentBuffer.getCurrentUnit();

      Value		cond = evaluateLogicalExpression( theStatement.Condition );

			if( !cond.isBoolean() ) Env.error( 112 );

			// On false, the rest of the line, including every later statement on it, is skipped.
			if( cond.getBoolean() )
			{
				return true;
			}

			// Skip to the next line

			currentBuffer.nextLine( );
			return false;
		}	// evaluate if

		// DIM ident [ [constExp1 { [ constExp2 ] }* ] { , ident [ [constExp1 { [ constExp2 ] }* ] ] }* ]

		// The syntax analyser has parsed the dimensions into a set of Expressions that need to be evaluated
		// here to ensure they evaluate correctly and to instantiate the array...

		// Dimension spacification order is left to right [ inner1, inner2, ..., innern ]. Therefore each additional
		// dimension is inserted on to the right hand side [ dimspec[0], dimspec[1lastdimension], dimspec[lastdimension] ].
		// During array instantiation, the dimensions are processed from left to right in the array 
		// instantiator.

		// For each identifier...

    void doDim()
    {
      Value v;
      string name;

      var theStatement = (CalsaLio.Statements.Dim)currentBuffer.getCurrentUnit();
			
      LinkedList<Declaration> aList = theStatement.Declarations;
			
      for (int indexOfDeclaration = 0; indexOfDeclaration < aList.Count; indexOfDeclaration++)
			{
				Declaration theDeclaration = aList.ElementAt(indexOfDeclaration) ;
				
        string identifier = theDeclaration.Name;
				
        int declaredType = theDeclaration.VariableType;
				
        Expression[] dimSpec = theDeclaration.Dimensions;

				// Scalar declarations create locals holding 0, 0.0 or an empty string. Float names
				// must end in # and are stored without it, so DIM X# defines X.
				if( declaredType == Value.Integer )
				{
					v = new Value( 0 );
					currentNamespace.defineLocal( identifier, v );
					announceChange( identifier, v );
				}
				else if( declaredType == Value.Float )
				{
					if( !identifier.EndsWith( "#" ) ) Env.error( 67 );
					name = identifier.Substring( 0, identifier.Length - 1 );
					v = new Value( 0f );
					currentNamespace.defineLocal( name, v );
					announceChange( name, v );
				}
				else if( declaredType == Value.String )
				{
					if( !identifier.EndsWith( "$" ) ) Env.error( 189 );
					v = new Value( "" );
					currentNamespace.defineLocal( identifier, v );
					announceChange( identifier, v );
				}
				else if( declaredType == Value.Array )
				{
					// The element type follows the suffix: $ gives strings, # gives floats with
					// the # dropped from the name, anything else integers. DIM A(2, 3) builds two
					// arrays of three integer elements each.
					int		type = Value.Integer;

					if( identifier.EndsWith("$") )
					{
						type = Value.String;
					}
					else if( identifier.EndsWith("#") )
					{
						type = Value.Float;
						identifier = identifier.Substring( 0, identifier.Length - 1 );
					}
					Value arrayv = new Value( createArray( dimSpec, type ) );

					currentNamespace.defineLocal( identifier, arrayv );
					announceChange( identifier, arrayv );
				}
				else
				{
					Env.error( 127 );
				}
			} // for each identifier
		}	// evaluate dim


		/// <summary>
		/// 
		/// <p>Lazily evaluate a multi dimensional array. The expressions in the array are
		/// evaluated as the array is constructed. <em>Beware recursion...</em></p>
		/// 
		/// </summary>
		/// <param name="dim"></param>
		/// <param name="type"></param>
		/// <returns></returns>

    LinkedList<Value> createArray(Expression[] dim, int type)
    {
      // Recurses on the first dimension: a size n from dim[0] yields n arrays built from the
      // remaining dimensions, whose sizes are evaluated again for each one. The last dimension
      // creates empty strings or elements of the requested type.
      if( dim.Length < 1 ) Env.error( Messages.UNEXPECTED_EMPTY_ARRAY );
      if( dim.Length == 1 )
			{
				var list1 = new LinkedList<Value>();
				Value v = evaluateExpression( dim[0] );
				if( !v.isInteger() ) Env.error( 83 );
				for( int i = 0; i<v.getInteger(); i++ )
				{
          Value z = new Value();
					if( type == Value.String )
					{
						z.setString( "" );
					}
					else
          {
            z.setType(type);
          }
					list1.AddLast( z );
				}

				return list1;
			}

			var innerDims = new Expression[dim.Length-1];

			for( int i = 1; i< dim.Length; i++ ) innerDims[i-1] = dim[i];

			var list = new LinkedList<Value>();

			Value va = evaluateExpression( dim[0] );
			if( !va.isInteger() ) Env.error( 83 );

			// A size of zero or less yields an empty list.
			for( int i = 0, limit = va.getInteger() ; i < limit ; i++ )
			{
				Value v = new Value( createArray( innerDims, type ) );
				list.AddLast( v );
			}

			return list;
		}

		// Assignment

		// D [ offset1 [ offset2 ] * ] = v

    void doAssignment()
    {
      var theStatement = (CalsaLio.Statements.Assignment)currentBuffer.getCurrentUnit();
			
      Expression rValue = theStatement.Expression;
			
      string lhsVar = theStatement.Variable;
			
      LinkedList<Expression> dims = theStatement.Indices;
			
      // Indexed assignment requires the array to exist already as a local.
      if( dims != null )
      {
        if (!currentNamespace.isDefinedLocal(lhsVar)) Env.error( 44 );
			}

			Value result = evaluateExpression( rValue );

			int type = result.getType();

			// Values still owned by a variable or literal are deep-copied, so A = B gives A its
			// own copy instead of sharing B's Value.
			if( result.CopyIfAssigned )
			{
				result = result.deepCopy();
			}
			
      if( result.isString() && ( !lhsVar.EndsWith( "$" ) ) )
			{
				Env.error( 189 );
			}
			
      // For an array result, its element type is what is checked against the $ suffix below.
      if( type == Value.Array )
			{
				type = Value.getElementType( result );
			}

			// No indicies

			if( dims == null )
			{
				if( lhsVar.EndsWith( "$" ) && ( type != Value.String ) )
				{
					Env.error( 189 );
				}

				// An existing local is updated with setValue; a new name is defined locally.
				Value theVar = currentNamespace.getIfDefinedLocal( lhsVar );

				if( theVar == null )
				{
					currentNamespace.defineLocal( lhsVar, result );
					announceChange( lhsVar, result );
				}
				else
				{
					theVar.setValue( result );
					announceChange( lhsVar, theVar );
				}
				return;
			}

			int		ndim = dims.Count;

			if( ndim < 1 ) Env.error( 111 );

			Value l = currentNamespace.getLocal( lhsVar );
			Value oldRef = l;

			// Each index expression selects one level; assignValue then overwrites the element
			// reached, and observers receive the whole array.
			for( int i = 0; i < ndim; i++ )
			{
				Value numv = evaluateExpression( dims.ElementAt( i ) );

				if( !numv.isInteger() ) Env.error( 83 );

				l = l.getArrayElement( numv.getInteger() );
			}

			Value.assignValue( l, result );

			announceChange( lhsVar, oldRef );
		} // evaluate

		// PRINT [ , ident and ,ident }*

    void doPrint( )
    {
      var theStatement = (CalsaLio.Statements.Print)currentBuffer.getCurrentUnit();
			
      LinkedList<Expression> lp = theStatement.Expressions;
			
      Value val;
			
      if( lp != null )
			{
				for( int i = 0; i < lp.Count; i++ )
				{
					Expression exp = lp.ElementAt( i );
					val = evaluateExpression( exp );

					// Items are written back to back with no separators, floats in the invariant
					// culture; a newline follows only when the statement asks for one.
					switch( val.getType() )
					{
						case Value.Float:
							outputText( val.getFloat().ToString( System.Globalization.CultureInfo.InvariantCulture ) );
							break;
						case Value.Integer:
							outputText( "" + val.getInteger() );
							break;
						case Value.String:
							outputText( val.getString() );
							break;
						case Value.Array:
							outputText( val.toString() );
							break;
						default:
							Env.error( 122 );
							break;
					}
				}
			}

			if( theStatement.NewLineAtEnd )
			{
				outputText( "\r\n" );
			}
		} // evaluate print

		// PUT [ #n } [ , ident }*

    void doPut()
    {
      var theStatement = (CalsaLio.Statements.Put)currentBuffer.getCurrentUnit();
      LinkedList<Expression> lp = theStatement.Expressions;
      Expression handleExpr = theStatement.Handle;
			
      // Each expression is written to the handle as its own line, in string form.
      if( handleExpr == null )
				Env.error( 171 );

			Value fileHandleV = evaluateExpression( handleExpr );

			if( !fileHandleV.isInteger() )
				Env.error( 171 );

			int handle = fileHandleV.getInteger();

			if( lp != null )
			{
				for( int i = 0; i < lp.Count; i++ )
				{
					Expression exp = lp.ElementAt( i );
          Value val = evaluateExpression(exp);

          fileTable.writeLine(handle, val.convertToString());
				}
			}
		}

		// CLOSE
		// CLOSE n - close the file handle

    void doClose()
    {
      var theStatement = (CalsaLio.Statements.Close)currentBuffer.getCurrentUnit();
			
      Expression exp = theStatement.Expression;
			
      if( exp == null )
			{
				Env.error( 49 );
			}

      Value v = evaluateExpression( exp );

			if( v.isInteger() )
			{
				// close filehandle
				fileTable.closeFile( v.getInteger() );
				return;
			}
			Env.error( 49 );
		}

		// ERASE string exp

    void doErase()
    {
      var theStatement = (CalsaLio.Statements.Erase)currentBuffer.getCurrentUnit();

      Expression fileName = theStatement.Filename;

      if (fileName == null)
			{
				Env.error( 61 );
			}

      Value file = evaluateExpression( fileName );

			if( file.isString() )
			{
				try
				{
					// A missing file is passed over without a message; a failing delete is
					// reported with the full path.
					if( File.Exists( Path.Combine( defaultPath, file.getString() ) ) )
					{
						File.Delete( Path.Combine( defaultPath, file.getString() ) );
					}
				}
				catch( Exception )
				{
					Env.error( 195, Path.Combine( defaultPath, file.getString() ) );
				}
			}
			else
			{
				Env.error( 61 );
			}
		}

		// WRITE expr AT imagex,imagey,text

    void doWrite()
    {
      var theStatement = (CalsaLio.Statements.Write)currentBuffer.getCurrentUnit();

      Value screenId = null;
      Value x = null;
      Value y = null;
      Value text = null;
      Value font = null;
      Value color = null;
      int mode = 0;
      Value rotation = null;
			// Screen, position, text, font and colour are all evaluated before any check. Mode and
			// rotation are optional, and a rotation turns on rotated rendering at that angle.
			screenId = evaluateExpression( theStatement.Screen );
			x = evaluateExpression( theStatement.X );
			y = evaluateExpression( theStatement.Y );
			text = evaluateExpression( theStatement.Text );
			font = evaluateExpression( theStatement.Font );
			color = evaluateExpression( theStatement.Color );

			if( theStatement.Mode != null )
			{
        Value t = evaluateExpression(theStatement.Mode);
        if (t.isInteger())
				{
					mode = t.getInteger();
				}
				else
				{
					Env.error( 211 );
				}
			}
			if( theStatement.Rotation != null )
			{
				rotation = evaluateExpression( theStatement.Rotation );
			}

			if( ( rotation != null )  && ( !rotation.isNumber() ) ) Env.error( 211, "Bad rotation value" );

			if( ( !screenId.isInteger() ) || ( !x.isInteger() ) || ( !y.isInteger() ) || ( !color.isInteger() ) )
			{
				Env.error( 211 );
			}
			if( ( !text.isString() ) || ( !font.isString() ) )
			{
				Env.error( 212 );
			}

			float angle; 
			bool rotateon = false;

			if( rotation != null )
			{
				angle = rotation.getNumber();
				rotateon = true;
			}
			else
			{
				angle = 0f;
			}

			GraphicsScreen		gs = screenTable.getScreen( screenId.getInteger() );

			if( gs == null ) Env.error( 175 );

      var fontName = font.getString();

      if (fontName.ToLower().StartsWith("sega-"))
      {
        // A font name with the five-character prefix tested above selects the built-in character
        // set with integer scales written after it as "WxH"; "2x3" gives px = 2 and py = 3, and
        // both must be above zero.
        var scaleSpec = fontName.Substring(5);
        var part = scaleSpec.Split('x');
        if (part.Length != 2)
        {
          Env.error( 158, "Sega font must have an x and y scale");
        }
        var txt = text.getString();
        var px = int.Parse(part[0]);
        var py = int.Parse(part[1]);
        if ((px <= 0) || (py <= 0))
        {
          Env.error( 158, "Sega font scales must be greater than 0");
        }
        try
        {
          gs.renderCharDirect(txt, x.getInteger(), y.getInteger(), px, py, color.getInteger() | unchecked( (int) 0xff000000 ), mode, rotateon, angle);
        }
        catch (Exception e)
        {
          Env.error( Env.GENERAL_ERROR, "WRITE failed for Sega font\r\n" + e.Message);
        }
      }
      else
      {
        // Any other font name is decoded by Tools.decodeFont and the text drawn with it.
        var f = Tools.decodeFont(font.getString());
        try
        {
          gs.renderText(text.getString(), f, color.getInteger() | unchecked( (int) 0xff000000 ), x.getInteger(), y.getInteger(), mode, rotateon, angle);
        }
        catch (Exception e)
        {
          Env.error( Env.GENERAL_ERROR, "WRITE failed\r\n" + e.Message);
        }
      }
    }

		// DEFN symbol ( exp1 .. expn ) = expr

		void doDefFn(  )
		{
			var theStatement = (CalsaLio.Statements.DefFn)currentBuffer.getCurrentUnit();
			
			string fname = theStatement.FunctionName;
			// DEF FN stores the statement itself as a lambda value; redefining the name replaces
			// the lambda inside the existing Value.
			Value v = currentNamespace.getIfDefinedLocal( fname );

			if( v == null )
			{
				Value lambdaValue = new Value( theStatement );
				currentNamespace.defineLocal( fname, lambdaValue );
				announceChange( fname, lambdaValue );
			}
			else
			{
				v.setLambda( theStatement );
				announceChange( fname, v );
			}
		}

		// Graphics functions

		// Bitmap and Sprite management functions

		/// <summary>
		/// Create a new bitmap from an external representation
		/// </summary>
		/// <param name="filename">The file of the bitmap</param>
		/// <returns></returns>

    ImageRecord createBitmap(string filename)
    {
      // Names resolve against defaultPath, and the file must exist and be readable; the caller
      // sets the record's id after creation.
      filename = Path.Combine( defaultPath, filename );
			if( !File.Exists( filename ) )
			{
				Env.error( 55, filename );
			}

			if( !FileOperations.isReadable( filename ) )
			{
				Env.error( 55, filename + " not readable?" );
			}

      Bitmap bitmap = new Bitmap(filename, false);

      ImageRecord ir = new ImageRecord();
      ir.filename = filename;
      ir.bitmap = bitmap;
      ir.id = -1;
      ir.isSprite = false;
      ir.isTransparent = false;
      ir.transparencyColor = 0;
			
			return ir;
		}

		/// <summary>
		/// Create a new sprite from an external representation
		/// </summary>
		/// <param name="filename">The file of the bitmap</param>
		/// <returns></returns>

    ImageRecord createSprite(string filename, int transparency, Boolean dotrans)
    {
			filename = Path.Combine( defaultPath, filename );
			if( !File.Exists( filename ) )
			{
				Env.error( 55, filename );
			}

			if( !FileOperations.isReadable( filename ) )
			{
				Env.error( 55, filename + " not readable?" );
			}

      var bitmap = new Bitmap(filename, false);

			// With dotrans, pixels of the given ARGB colour are made transparent with
			// MakeTransparent.
			if( dotrans )
			{
				bitmap.MakeTransparent( Color.FromArgb( transparency ) );
			}

      ImageRecord ir = new ImageRecord();
      ir.filename = filename;
      ir.bitmap = bitmap;
      ir.id = -1;
      ir.isSprite = true;
      ir.isTransparent = dotrans;
      ir.transparencyColor = transparency;

      return ir;
    }

		/// <summary>
		/// Trivial mnemonic as to whether the bitmap is valid HEX
		/// </summary>
		/// <param name="str"></param>
		/// <returns></returns>

    Boolean validBitmap(string str)
    {
      if (str == null) return false;
			// A character pattern is exactly 16 hex digits, in either case.
			if( str.Length != 16 ) return false;
			str = str.ToLower();
			for( int i = 0; i < str.Length; i++ )
			{
        Char   c = str[i];

				if( ( c < '0' ) || ( c > '9' ) )
				{
					if( ( c < 'a' ) || ( c > 'f' ) ) return false;
				}
			}
			return true;
		}

    void doPattern()
    {
      var theStatement = (CalsaLio.Statements.Pattern)currentBuffer.getCurrentUnit();
			
      Int32 patt = theStatement.PatternType;
      Value idx = this.evaluateExpression(theStatement.Id);
      Value bitmap = this.evaluateExpression(theStatement.PatternData);

			if( !idx.isInteger() || !bitmap.isString() )
			{
				Env.error( 53 );
			}

			int id = idx.getInteger();
			string bm = bitmap.getString();
			
			// Character patterns replace one of 256 definitions; an empty string restores the
			// default pattern, and the character hash is refreshed either way.
			if( patt == Pattern.CHAR_PATTERN )
			{
				if( ( id < 0 ) || (id >255) )
				{
					Env.error( 54, "range must be 0..255");
				}

				if( bm.Equals( "" ) )
				{
					charTable[id] = CharManager.defaultCharTable[id];
				}
				else
				{
					if( !validBitmap( bm ) ) Env.error( 54, "Bitmap must be 16 HEX characters" );
					charTable[id] = bm.ToLower();
				}
				CharManager.hashCharTableChar( id, charTable[id] );
			}
			else if( patt == Pattern.BITMAP_PATTERN )
			{
				// For bitmaps and sprites an empty file name deletes the entry with that id;
				// otherwise an image is loaded and added under the id.
				if( bm.Equals( "" ) )
				{
					bitmapTable.delete( id );
				}
				else
				{
					Output.debug( "Creating bitmap " + id + " from file " + bm, 3 );
					int key = idx.getInteger();
          var newImgRecord = createBitmap(bm);
					newImgRecord.id = key;
					bitmapTable.add( key, newImgRecord );
				}
			}
			else
			{
				if( bm.Equals( "" ) )
				{
					spriteTable.delete( id );
				}
				else
				{
					Output.debug( "Creating sprite " + id + " from file " + bm, 3 );
          // Sprites need an integer transparency colour, and createSprite is told to apply it.
          Value transparency = evaluateExpression(theStatement.Transparency);
          if (!transparency.isInteger()) Env.error( 54, "Transparency must be an integer");
          int key = idx.getInteger();
          var newImgRecord = createSprite(bm, transparency.getInteger(), true);
					newImgRecord.id = key;
					spriteTable.add( key, newImgRecord );
				}
			}
		}

		// doSound

    void doSound()
    {
      var theStatement = (CalsaLio.Statements.Sound)currentBuffer.getCurrentUnit();

      Value sync = evaluateExpression(theStatement.Sync);
			Boolean bSync = false;

			// Without a screen, a sound file under defaultPath is played by SoundPlayer after
			// stopping any sound already playing, and a non-zero sync waits until it ends. With a
			// screen, a tone of the given frequency and duration is played at once when
			// synchronous, or queued otherwise.
			if( theStatement.Screen == null )
			{
        var fileName = evaluateExpression(theStatement.Filename);
				if( sync.getInteger() != 0 )
				{
					bSync = true;
				}

        var fileUrl = Path.Combine( defaultPath, fileName.getString() );

				soundPlayer.Stop();

        soundPlayer.SoundLocation = fileUrl;
				soundPlayer.Load();

				if( bSync )
				{
					soundPlayer.PlaySync();
				}
				else
				{
					soundPlayer.Play();
				}
				return;
			}

      Value screenId = evaluateExpression(theStatement.Screen);
			if( sync.getInteger() != 0 )
			{
				bSync = true;
			}

      var scrID = screenId.getInteger();

      Value freq = evaluateExpression(theStatement.Frequency);

      Value duration = evaluateExpression(theStatement.Duration);

      GraphicsScreen gs = screenTable.getScreen(scrID);

      if (gs == null) Env.error( 175 );

			try
			{
				if( bSync )
				{
					gs.playSound( freq.getInteger(), duration.getInteger() );
				}
				else
				{
					gs.enqueueNote( freq.getInteger(), duration.getInteger() );
				}
			}
			catch
			{
				Env.error( Env.GENERAL_ERROR, "Either screen " + scrID + " has closed or DirectSound failed to play the sound");
			}
		}

    void doSprite()
    {
      var theStatement = (CalsaLio.Statements.Sprite)currentBuffer.getCurrentUnit();

      Value screenId = evaluateExpression(theStatement.ScreenId);
      Value spriteId = evaluateExpression(theStatement.SpriteId);
      Value image_x = evaluateExpression(theStatement.X);
      Value image_y = evaluateExpression(theStatement.Y);
      Value image_z = evaluateExpression(theStatement.Layer);

			if( ( !screenId.isInteger() ) || ( !spriteId.isInteger() ) || ( !image_x.isInteger() )
				|| ( !image_y.isInteger() ) || ( !image_z.isInteger() ) )
			{
				Env.error( 69 );
			}

			GraphicsScreen gs = screenTable.getScreen( screenId.getInteger() );
			if( gs == null ) Env.error( 60, "Non-existent screen referenced" );
			try
			{
				// Sprite id -1 removes the sprite on the given layer; otherwise the loaded
				// sprite's bitmap is placed at x, y on that layer.
				if( spriteId.getInteger() == -1 )
				{
					gs.removeSprite( image_z.getInteger( ) );
				}
				else
				{
          var spriteRecord = spriteTable.get( spriteId.getInteger() );

          var bm = spriteRecord == null ? null : spriteRecord.bitmap;

					if( bm == null )
					{
						Env.error( 60, "No such SPRITE" );
					}
					gs.setSprite( bm, image_x.getInteger(), image_y.getInteger(), image_z.getInteger() );
				}
			}
			catch( Exception e )
			{
				// Language errors raised inside the try, such as an unknown sprite, are rethrown
				// unchanged instead of becoming the general screen error.
				if( e is TorlafenBasicException ) throw;
				Env.error( 175 );
			}
		}

		// XBITMAP

    void doBitmap()
    {
      var theStatement = (CalsaLio.Statements.Bitmap)currentBuffer.getCurrentUnit();

      Value screenId = evaluateExpression(theStatement.ScreenId);
      Value bitmapId = evaluateExpression(theStatement.BitmapId);
      Value bitmap_x = evaluateExpression(theStatement.BitmapX);
      Value bitmap_y = evaluateExpression(theStatement.BitmapY);
      Value bitmap_w = evaluateExpression(theStatement.BitmapW);
      Value bitmap_h = evaluateExpression(theStatement.BitmapH);
      Value image_x = evaluateExpression(theStatement.ScreenX);
      Value image_y = evaluateExpression(theStatement.ScreenY);

			if( ( !screenId.isInteger() ) || ( !bitmapId.isInteger() ) || ( !bitmap_x.isInteger() ) || ( !bitmap_y.isInteger() )
				|| ( !bitmap_w.isInteger() ) || ( !bitmap_h.isInteger() ) || ( !image_x.isInteger() ) || ( !image_y.isInteger() ) )
			{
				Env.error( 69 );
			}

			GraphicsScreen gs = screenTable.getScreen( screenId.getInteger() );

			if( gs == null ) Env.error( 181, "No such screen" );

			var bitmapRecord = bitmapTable.get(bitmapId.getInteger());

			Bitmap bitmap = bitmapRecord == null ? null : bitmapRecord.bitmap;

			if( bitmap == null )
			{
				Env.error( 181, "No such BITMAP" );
			}

			// The rectangle x, y, w, h of the stored bitmap is drawn at the given screen position.
			int bitmap_xi = bitmap_x.getInteger();
			int bitmap_yi = bitmap_y.getInteger();
			int bitmap_wi = bitmap_w.getInteger();
			int bitmap_hi = bitmap_h.getInteger();
			int image_xi = image_x.getInteger();
			int image_yi = image_y.getInteger();

			try
			{
				gs.renderBitmap( bitmap, bitmap_xi, bitmap_yi, bitmap_wi, bitmap_hi, image_xi, image_yi);
			}
			catch
			{
				Env.error( 175 );
			}
		}
  }
}

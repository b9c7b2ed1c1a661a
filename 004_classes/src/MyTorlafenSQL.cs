/*
 * Gives interpreted programs MySQL access through a command string and string parameters.
 * runPlugin checks the parameters and sends the lowercased command to doConnect, doQuery or
 * doUpdate. doConnect builds and stores the connection string; query and update need it and open a
 * new connection on each call. Results return as interpreter array Values: [1] or [0] for status,
 * [""] for a failed or empty query, or one array per row holding string cells.
 */
using System;
using System.Collections.Generic;
using CalsaLio;
using MySql.Data.MySqlClient;
using System.Linq;
using RenroNor;

public class MyTorlafenSQL : TorlafenBasicPlugin{

	private MySqlConnection connection;
	private TorlafenBasicIO ioObject;
	private Interpreter interp;
	/// <summary>
	/// Stays null until the first connect; query and update check it before opening anything.
	/// </summary>
	private string connectionString = null;

	public MyTorlafenSQL(){
		connection = null;
		ioObject = null;
		interp = null;
	}

	public string Synopsis {
		get{
			return "MySQL plugin to provide basic database access and manipulation features.";
		}
	}

	public string HelpString {
		get{
			return "MyTorlafenSQL\r\n\r\nProvides MySQL connectivity.\r\n\r\nUsage: plugin( \"MyTorlafenSQL\", <cmd:string>, <params_list:string> )\r\n cmd         : one of \"connect\", \"query\", or \"update\"\r\n params_list : string parameters as follows\r\n   'command' : <host>, <database>, <username>, <password>\r\n   'query'   : <SQL query>; an array containing the results is returned, or an array with the empty string if there was a failure or no data was returned "
				+ "  'update'  : <SQL query>; an array with a single integer element which is 0 for failure, 1 for success";
		}
	}

	/// <summary>
	/// Each access builds a new array Value, so no two results share one instance.
	/// </summary>
	private Value failure { get{ return new Value(new Value[]{ new Value(0) }); } }
	private Value failedQuery { get{ return new Value(new Value[]{ new Value("") }); } }
	private Value success { get{ return new Value(new Value[]{ new Value(1) }); } }

	/// <summary>
	/// Errors go to the I/O object from the current runPlugin call, or to Output when that object
	/// is null.
	/// </summary>
	private void printError(string str){
		if (ioObject == null){
			Output.println(str);
		}
		else{
			ioObject.printError(str+"\r\n");
		}
	}

	public Value runPlugin(Interpreter interp, LinkedList<Value> parameters, TorlafenBasicIO ioObject,
		AttributeManager options, Namespace nameSpace, string[] charTable,
		ScreenTable screenTable, FileTable fileTable, GrowableTable<ModuleInstance> moduleTable,
		GrowableTable<ImageRecord> spriteTable, GrowableTable<ImageRecord> bitmapTable){
		// Stored on every call so printError inside the helpers writes to this call's I/O.
		this.ioObject = ioObject;
		this.interp = interp;
		try{
			if (parameters == null){
				printError("Parameter list is null");
				return failure;
			}
			int nParams = parameters.Count;
			if (nParams == 0){
				printError("Parameter list is empty");
				return failure;
			}
			var first = parameters.First();
			if (!first.isString()){
				printError("Command parameter must be a string");
				return failure;
			}
			// Lowercased so that "Query" or "UPDATE" match as well.
			string comm = first.getString().ToLower();
			if (nParams < 2){
				printError("Expected at least 2 parameters here");
				return failure;
			}
			if (comm.Equals("update")){
				return doUpdate(parameters.ElementAt(1).getString());
			}
			else if (comm.Equals("query")){
				return doQuery(parameters.ElementAt(1).getString());
			}
			else if (nParams < 5){
				printError("Expected at least 5 parameters here");
				return failure;
			}
			else if (comm.Equals("connect")){
				if (doConnect(parameters.ElementAt(1).getString(), parameters.ElementAt(2).getString(), parameters.ElementAt(3).getString(), parameters.ElementAt(4).getString())){
					return success;
				}
				else{
					return failure;
				}
			}
		}
		catch(Exception e){
			// Exceptions the helpers don't catch, such as a MySqlException from doUpdate, are
			// reported here and end in the failure value below.
			printError("An operation failed in the MySQL plugin: "+e.Message);
		}
		return failure;
	}

	/// <summary>
	/// Opens a fresh connection, runs the statement and closes it in the finally block even if
	/// execution throws.
	/// </summary>
	private Value doUpdate(string str){
		if (connectionString == null){
			return failure;
		}
		connection=new MySqlConnection(connectionString);
		int retVal;
		try{
			connection.Open();
			MySqlCommand command = new MySqlCommand(str, connection);
			retVal = command.ExecuteNonQuery();
		}
		finally{
			connection.Close();
		}
        // ExecuteNonQuery returns the affected row count, so a valid UPDATE that matches no rows
        // also yields [0].
        if (retVal == 0){
        	return failure;
        }
        return success;
	}

	private bool doConnect(string host, string database, string username, string password){
		MySqlConnectionStringBuilder builder = new MySqlConnectionStringBuilder();
		builder.Server = host;
		builder.UserID = username;
		builder.Password = password;
		builder.Database = database;
		// The string is stored before the test open, so it stays set for query and update even
		// when that open fails.
		connectionString = builder.ConnectionString;
		try{
			connection=new MySqlConnection(connectionString);
			// Opened and closed at once only to check that the server accepts the settings.
			connection.Open();
			connection.Close();
		}
		catch(MySqlException e){
			printError("Error connecting to the server: "+e.Message);
			return false;
		}
		return true;
	}

	private Value doQuery(string query){
		if (connectionString == null){
			printError("Need to establish a connection string first");
			return failedQuery;
		}
		try{
			connection=new MySqlConnection(connectionString);
			connection.Open();
			int rowCount = 0;
			LinkedList<LinkedList<string>> results = new LinkedList<LinkedList<string>>();
			MySqlCommand command = new MySqlCommand(query, connection);
        	MySqlDataReader reader = command.ExecuteReader();
        	LinkedList<string> row;
        	int i;
	        while ((reader.Read())){
	        	row = new LinkedList<string>();
	            for(i = 0; i<reader.FieldCount; ++i){
	                // Each cell is turned into text by string concatenation; a database NULL
	                // (DBNull) becomes the empty string.
	                row.AddLast(""+reader[i]);
	            }
	            results.AddLast(row);
	        }
			rowCount = results.Count;
	        reader.Close();
	        connection.Close();
	        // No rows gives the same [""] as an error, so the caller cannot tell the two apart.
	        if (rowCount == 0){
				return failedQuery;
	        }
	        Value[] vals = new Value[rowCount];
	        // The width comes from the first row, since every row from one reader has the same
	        // FieldCount; two rows of three columns give an array of two arrays of three strings.
	        int columnCount = results.ElementAt(0).Count;
	        for (i = 0; i < rowCount; ++i){
	        	Value[] rowValues = new Value[columnCount];
	        	for (int j = 0; j < columnCount; ++j){
	        		rowValues[j] = new Value(results.ElementAt(i).ElementAt(j));
	        	}
	        	vals[i] = new Value(rowValues);
	        }
	        return new Value(vals);
		}
		catch(MySqlException e){
			printError("SQL Error: "+e.Message);
			return failedQuery;
		}
		catch(Exception e){
			printError("Problem in query: "+e.Message+"\r\n"+e.StackTrace);
			return failedQuery;
		}
		finally{
			// Closes the connection when an exception skips the close calls above.
			connection.Close();
		}
	}


}

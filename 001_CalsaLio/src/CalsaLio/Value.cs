/*
 * Models a tagged runtime value: a type code selects which private slot (integer, float, string,
 * boolean, lambda or array of Values) holds the live data. The setX methods and most constructors
 * call initValues first, so a change of kind clears every slot and CopyIfAssigned. Arrays are
 * Values holding further Values, one level per dimension, and the static helpers measure,
 * type-check and walk them along the first element of each level. setValue and assignValue check
 * kinds before storing. deepCopy copies array contents, while the copy constructor shares them.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace CalsaLio
{
    public partial class Value
    {
		// --------------------------------------------------
		// Properties
		private int type;
		/// <summary>
		/// Only the slot matching the type code is meaningful; Reference values keep their name in
		/// stringValue.
		/// </summary>
		private int intValue;
		private float floatValue;
		private string stringValue;
		private bool boolValue;
		private Statements.DefFn lambda;
		private Value[] arrayValue;

		/// <summary>
		/// The copy constructor carries this flag over and initValues clears it, so it is false
		/// after any other constructor or setX call.
		/// </summary>
		private bool copyIfAssigned;
		public bool CopyIfAssigned
		{
		    get { return copyIfAssigned; }
		    set { this.copyIfAssigned = value; }
		}
		// --------------------------------------------------

		// Constructors
		public Value()
		{
			initValues();
		}

		public Value(Statements.DefFn lambda)
		{
			initValues();
			type = Value.Lambda;
			this.lambda = lambda;
		}

		public Value(float f)
		{
			initValues();
			type = Value.Float;
			floatValue = f;
		}

		/// <summary>
		/// Copies every slot without calling initValues; the array is shared rather than copied, so
		/// element changes show through both Values.
		/// </summary>
		public Value(Value v)
		{
			intValue = v.intValue;
			floatValue = v.floatValue;
			stringValue = v.stringValue;
			boolValue = v.boolValue;
			arrayValue = v.arrayValue;
			lambda = v.lambda;
			type = v.type;
			copyIfAssigned = v.copyIfAssigned;
		}

		public Value(int i)
		{
			initValues();
			type = Value.Integer; intValue = i;
		}

		public Value(string str)
		{
			initValues();
			type = Value.String;
			stringValue = str;
		}

		public Value(bool b)
		{
			initValues();
			type = Value.Boolean;
			boolValue = b;
		}

		/// <summary>
		/// Keeps the caller's array itself, so later changes to that array show in this Value.
		/// </summary>
		public Value(Value[] array)
		{
			initValues();
			type = Value.Array;
			arrayValue = array;
		}

		public Value(System.Collections.Generic.LinkedList<Value> array)
		{
			initValues();
			type = Value.Array;
			// ToArray makes a new array, but its element Values are still the list's own objects.
			this.arrayValue = array.ToArray();
		}
		// --------------------------------------------------

        public void setType(int type)
        {
            // Only the tag changes and the slots keep their old contents, so an Integer retagged
            // as Float reads whatever floatValue already held.
            if(Types.isValidType(type))
            {
                this.type = type;
            }
            else Env.error(20);
        }

		public int getType()
		{
			return type;
		}

		public bool isString()
		{
			return (type == Value.String); 
		}

		public bool isArray()
		{
			return (type == Value.Array); 
		}
        
        public bool isInteger()
        {
            return (type == Value.Integer);
        }

        public bool isBoolean()
        {
            return (type == Value.Boolean);
        }

        public bool isFloat()
        {
            return (type == Value.Float);
        }

        public bool isNumber()
        {
            return (isInteger() || isFloat());
        }

        public bool isLambda()
        {
            return (type == Value.Lambda);
        }

        public bool isReference()
        {
            return (type == Value.Reference);
        }

		/// <summary>
		/// Unlike toString, a string converts without quotes and a reference without the "@".
		/// Arrays still go through arrayToString, so two strings a and b give [ "a", "b" ].
		/// </summary>
		public string convertToString()
        {
            if(isString()) return stringValue;
            else if(isReference()) return stringValue;
            else if(isArray()) return arrayToString(arrayValue);
            else if(isInteger()) return ""+intValue;
            else if(isFloat()) return floatValue.ToString(System.Globalization.CultureInfo.InvariantCulture);
            else if(isBoolean()) return ""+boolValue;
            else if(isLambda()) return ""+lambda.toString();
            else Env.error(19);
            return null;
        }

		public float getNumber()
		{
            if(!isNumber()) Env.error(27);
			// Integers widen to float, so magnitudes above 2^24 can lose precision.
			if(isInteger()) return intValue; else return floatValue;
		}

		public void setNumber(float theFloat)
		{
            if(!isNumber()) Env.error(27);
            // The current numeric kind is kept; the cast truncates toward zero, so 2.7 stores 2
            // and -2.7 stores -2.
            if(isInteger()) intValue = (int)theFloat;
			else floatValue = theFloat; 
		}

		public void setNumber(int theInteger)
		{
            if(!isNumber()) Env.error(27);
            if(isInteger()) intValue = theInteger;
			else floatValue = theInteger;
		}

		public void setNumber(Value theValue)
		{
            if(!theValue.isNumber() || !isNumber()) Env.error(27);
			// The target keeps its own numeric kind: an Integer receiving Float 3.9 stores 3, and
			// a Float receiving Integer 4 stores 4.0.
			if(isInteger() && theValue.isInteger())
			{
				intValue = theValue.getInteger();
			}
			else if(isInteger() && theValue.isFloat())
			{
				intValue = (int)theValue.getFloat();
			}
			else if(isFloat() && theValue.isInteger())
			{
				floatValue = theValue.getInteger();
			}
			else // Both floats
			{
				floatValue = theValue.getFloat();
			}
		}

		/// <summary>
		/// Each setX clears every slot through initValues before storing, which also resets
		/// CopyIfAssigned.
		/// </summary>
		public void setInteger(int i)
		{ initValues(); type = Value.Integer; intValue = i; }

		public void setFloat(float f)
		{ initValues(); type = Value.Float; floatValue = f; }

		public void setBoolean(bool b)
		{ initValues(); type = Value.Boolean; boolValue = b; }

		public void setReference(string s)
		{ initValues(); type = Value.Reference; stringValue = s; }

		public void setString(string s)
		{ initValues(); type = Value.String; stringValue = s; }

		public void setArray(Value[] array)
		{ 
			initValues(); type = Value.Array; 
			arrayValue = array; 
		}

		public void setLambda(Statements.DefFn lambda)
		{ initValues(); type = Value.Lambda; this.lambda = lambda; }
        
        public Statements.DefFn getLambda()
        {
            return lambda;
        }
        
        /// <summary>
        /// The getters read their slot without checking the tag, so getInteger on a Float returns
        /// whatever the integer slot holds, which is 0 after initValues.
        /// </summary>
        public int getInteger()
        { return intValue; }

		public float getFloat()
		{ return floatValue; }
        
        public string getReference()
        {
            return stringValue;
        }

		public string getString()
		{ return stringValue; }

		public bool getBoolean()
		{ return boolValue; }

		public void setValue(Value value)
		{ setValue(value, true); }

		/// <summary>
		/// Any two numbers pass the kind check; other kinds must match exactly. The method copies
		/// one slot and then adopts the source's type without clearing the rest: an Integer 5 given
		/// Float 2.5 becomes Float 2.5, while intValue still holds 5.
		/// </summary>
		public void setValue(Value value, bool checkType)
		{
			// Types must match:
			if(checkType)
				if(!(isNumber() && value.isNumber()))
					if(getType() != value.getType()) Env.error(194, "setValue()");
			// Assign the right value to the left
            if(value.isString()) stringValue = value.stringValue;
            else if(value.isReference()) stringValue = value.stringValue;
			else if(value.isFloat()) floatValue = value.floatValue;
			else if(value.isInteger()) intValue = value.intValue;
			else if(value.isLambda()) lambda = value.lambda;
			else if(value.isBoolean()) boolValue = value.boolValue;
			else if(value.isArray())
			{
				// The dimensions of the arrays must match.
				// Check the composition of 'this' first and then match with 'value'
				// Only then push in the value
				if(!typeCheckArrays(this, value)) Env.error(176, "setValue()");
				// The array reference is shared, not copied, so both Values see later element
				// changes.
				arrayValue = value.arrayValue;
            }  
            else Env.error(210, "invalid types to assign in setValue()");
			type = value.getType();
		}

		/// <summary>
		/// This function performs a more thorough check on types
		/// and assigns a right hand side value into a left hand 
		/// side variable. This function is most useful when assigning
		/// to arrays.
		/// </summary>
		/// <param name="left">The reference to the memory</param>
		/// <param name="right">The new value to be stored in</param>
		public static void assignValue(Value left, Value right)
		{
			// Number types are matched through the right operand, so that 
			// when both are numbers of different types, the left takes
			// the number type of the right.
			if(left.isNumber() && right.isNumber())
				if(left.getType() != right.getType()) left.setType(right.getType());
			// Numbers of different kinds were aligned just above, so only truly different kinds,
			// such as String against Integer, reach this check.
			if(left.getType() != right.getType()) Env.error(194, "assignValue()");
			// Each branch stores through a setX method, which resets the left side's other slots
			// and its CopyIfAssigned; Lambda has no branch and falls to the default error.
			switch(left.getType())
			{
				case Value.Array: // Arrays are matched through accurately
					if(!typeCheckArrays(left, right)) Env.error(176, "assignValue()");
					left.setArray(right.getArray()); 
					break;
				case Value.Float: left.setFloat(right.getFloat()); break;
				case Value.Integer: left.setInteger(right.getInteger()); break;
				case Value.String: left.setString(right.getString()); break;
				case Value.Reference: left.setReference(right.getReference()); break;
				case Value.Boolean: left.setBoolean(right.getBoolean()); break;
				default: Env.error(210, "assignValue()"); break;
			}
			// No error was found, so assume a successful copy
		}

		// Arrays: These functions (and class variable) treat arrays straightforwardly:
		//         If a value is an array the of sort [[][[]..]], these functions
		//         the chain of [] like an array of arrays with the elements of the right
		//         hand element, right hand element type must match (at assignment)
		/// <summary>
		/// Gets the array of the Value.
		/// </summary>
		/// <returns></returns>
		public Value[] getArray()
		{ 
			// Returns the stored array itself, not a copy; the array is null for non-array values
			// that were built through initValues.
			return arrayValue; 
		}

		/// <summary>
		/// Every element is a separate new Value tagged with the element type. Strings start as ""
		/// rather than null, and other kinds keep initValues' zero, false or null contents.
		/// </summary>
		public void createArray(int size, int type)
		{
			if(!Types.isValidType(type)) Env.error(120); // Invalid data type error
			initValues();
			this.type = Value.Array;
			Value[] array = new Value[size];
			for(int q = 0; q < size; q++)
			{
				Value newItem = new Value();
				newItem.setType(type); // Depends on the type ALSO
				if(type == Value.String) newItem.setString(""); // Initialize string as empty string
				array[q] = newItem;
			}
			arrayValue = array;
		}

        public static Value createArrayOfInteger(int[] data)
        {
            if(data == null) return null;
            Value[] temp = new Value[data.Length];
            Value r = new Value();
            for(int x = 0; x < data.Length; x++)
            {
                temp[x] = new Value(data[x]);
            }
            r.setArray(temp);
            return r;
        }

        public void assignArrayElement(int index, Value value)
        {
            if(value == null) Env.error(43);
			if(this.type != Value.Array) Env.error(4); // Not an array
			if(index >= arrayValue.Length || index < 0)
                Env.error(113, "Index "+index+" not in 0.."+(arrayValue.Length-1));
            // The new value must have the kind of the element already in the slot, which keeps
            // createArray's typing; a mismatch throws an Exception whose message comes from
            // accessMismatch.
            if(value.getType() != arrayValue[index].getType())
                throw new Exception(accessMismatch(arrayValue[index].getType(),
                    value.getType()));
			arrayValue[index] = value;
		}

		public static bool typeCheckArrays(Value left, Value right)
		{
			// Check have array element types copied accurately
			// what is NOT checked is that the source array is actually
			// initialized, only dimensions matter - this is because an
			// array can be deinited simply by overwriting it with another
			// array. It is not a matter of extensibility or array resizing
			Value lArrayDim = new Value(Value.getArrayDimensions(left));
			Value rArrayDim = new Value(Value.getArrayDimensions(right));

			// The dimension lists are compared through their rendered text: two 2-by-3 arrays both
			// give [ 2, 3 ] and match, but 2-by-3 against 3-by-2 does not.
			if(!lArrayDim.convertToString().Equals(rArrayDim.convertToString()))
				return false; // Different dimensions => false
			int depth = Value.getArrayDimensions(left).Length;
			// For depth d this steps d-1 levels down along element 0, so only the first element of
			// each level is inspected; an empty array has depth 0 and passes once its dimensions
			// match.
			for(int y = 0; y < depth - 1; y++)
			{left = left.getArray()[0]; right = right.getArray()[0];} // Move to the bottom level
			// ... and do the bottom level check manually
			if(depth > 0 && left.getArray()[0].getType() != right.getArray()[0].getType()) 
				return false;
			return true;
		}

		public static Value[] getArrayDimensions(Value array)
		{
			LinkedList<Value> dims = new LinkedList<Value>();
			// An empty top-level array yields an empty dimension list, so its depth counts as 0.
			if(array.getArray().Length == 0) // This array was initialized as [], use y = x[]
			{
				
			}
			else while(true)
			{
				// Follows element 0 down until it reaches a non-array: an array of 2 arrays of 3
				// integers gives [2, 3]. Only first elements are measured.
				if(!array.isArray()) break;
				dims.AddLast(new Value(array.getArray().Length));
				array = array.getArray()[0];
			}
			return dims.ToArray();
		}

        /// <summary>
        /// Numbers pass, and strings pass when not null; booleans, references, lambdas and other
        /// kinds fail. An array passes only if every index in its dimension grid reaches an
        /// element, and each element has the bottom type of element [0,...,0], which must be Float,
        /// Integer or String.
        /// </summary>
        public static bool isValidValue(Value value)
        {
            if(value.isNumber()) return true;
            else if(value.isString())
            {
                if(value.getString() != null) return true;
                else return false;
            }
            else if(value.isArray())
            {
                // Check that all elements in the array are
                // (a) of the same type and (b) not nulls
                // If NOT, FAIL:
                RenroNor.Output.debug("Validating array", 3);
                Value[] data = value.getArray();
                if(data == null) return false; // No data
                Value[] measure = Value.getArrayDimensions(value);
                int theType = 0;
                Value b;
                int N = measure.Length;
                int[] index = new int[N];
                int[] lastIndex = new int[N];

                for(int x = 0; x < N; x++)
                {
                    // lastIndex holds the highest index in each dimension: dimensions [2, 3] give
                    // [1, 2].
                    lastIndex[x] = measure[x].getInteger() - 1;
                    index[x] = 0;
                }
                RenroNor.Output.debug("Determining element type "+value.convertToString()+" : "+RenroNor.Formatting.formatIntList(index, true), 3);
                theType = Value.getElementType(value);
                if((theType != Value.Float) && (theType != Value.Integer) && 
                  (theType != Value.String)) return false;
                RenroNor.Output.debug("Ready to scan all elements", 3);
                while(true)
                {
                    // nextIndex advances before the first check, so [0,...,0], the element
                    // getElementType read, is skipped. For a limit of [1, 2] the scan visits
                    // [0,1], [0,2], [1,0], [1,1] and [1,2], then returns true.
                    if(nextIndex(index,lastIndex)) return true;
                    else
                    {
                        RenroNor.Output.debug(" + Scanning an element "+RenroNor.Formatting.formatIntList(index, true), 3);
                        b = Value.getArrayElement(value, index);
                        // Null comes back both for an empty slot and for an index that runs past a
                        // shorter sub-array.
                        if(b == null)
                        {
                            RenroNor.Output.debug(" X got a null element", 3);
                            return false;
                        }
                        else if(b.getType() == theType) continue;
                        else
                        {
                            RenroNor.Output.debug(" X type mismatch:"+Types.toString(b.getType())
                                +" <> "+Types.toString(theType), 3);
                            return false;
                        }
                    }
                }
            }
            // An invalid type?!
            return false;
        }

		public Value getArrayElement(int index)
		{
			// Negative or too-large indexes go to Env.error 113 with the valid range in the
			// message, for example "Index 5 not in 0..2" for three elements.
			if(type != Value.Array) Env.error(4); // Not an array
			if(index >= arrayValue.Length || index < 0)
				Env.error(113, "Index "+index+" not in 0.."+(arrayValue.Length-1));
			return arrayValue[index];
		}

		// Check the type of the bottom-most element
		public static int getElementType(Value theArray)
		{
			while(theArray.isArray() && theArray.getArray().Length > 0) theArray = theArray.getArray()[0];
			// Stops at the first non-array or empty array along element 0, so an empty array
			// reports the Array kind itself.
			return theArray.getType();
		}
		// Copy yourself
		public Value deepCopy()
		{
			// Arrays are copied element by element and recursively, so nested arrays become
			// independent, and the copy's CopyIfAssigned is false. Null strings and null reference
			// names come back as "", and a lambda returns this same object.
			switch(type)
			{
				case Value.Array:
					Value v = new Value();
					v.type = Value.Array;
					v.arrayValue = new Value[arrayValue.Length];
					for(int q = 0; q < v.arrayValue.Length; q++)
					{
						v.arrayValue[q] = arrayValue[q].deepCopy();
					}
					return v;
				case Value.Float:
					return new Value(floatValue);
				case Value.Integer:
					return new Value(intValue);
				case Value.String:
					return new Value(stringValue ?? "");
				case Value.Reference:
				{
					Value v2 = new Value();
					v2.setReference(stringValue ?? "");
					return v2;
				}
				case Value.Boolean:
					return new Value(boolValue);
				case Value.Lambda:
					return this; // No copy is performed
			}
			return this;
		}

        // Index iteration search until all stages (values) are exhausted
        public static bool nextIndex(int[] current, int[] target)
        {
            // Works like an odometer with the last position turning fastest: [0,2] against the
            // target [1,2] resets position 1 to 0 and bumps position 0, giving [1,0] and false. It
            // returns true when every position is already at its target, and also for an empty
            // index array.
            for(int x = current.Length-1; x >= 0; x--)
            {
                if(current[x] < target[x])
                {
                    current[x]++;
                    return false; // No overflow yet
                }
                else if(x == 0) // Last item scanned
                {
                    return true;
                }
                else current[x] = 0;
            }
            return true;
        }

		/// <summary>
		/// Renders as source-like text: strings in double quotes, references prefixed with "@", and
		/// arrays as [ a, b ] with each element rendered recursively.
		/// </summary>
		public string toString()
		{
			string str = "";
			switch(type)
			{
				case Value.Integer: str = str + intValue; break;
				case Value.Float: str = str + floatValue.ToString(System.Globalization.CultureInfo.InvariantCulture); break;
				case Value.Boolean: str = str + boolValue; break;
				case Value.String: str = str + "\"" + stringValue + "\""; break;
				case Value.Reference: str = str + "@" + stringValue; break;
				case Value.Lambda: str += lambda.toString(); break;
				case Value.Array: str += arrayToString(arrayValue); break;
				default: str += "UNDEFINED"; break;
			}
			return str;
		}

		public string debugString()
		{
			// Uses the same layout as toString, but each level is prefixed with its type name from
			// Types.toString.
			string str = Types.toString(type)+" := ";
			switch(type)
			{
				case Value.Integer: str = str + intValue; break;
				case Value.Float: str = str + floatValue.ToString(System.Globalization.CultureInfo.InvariantCulture); break;
				case Value.Boolean: str = str + boolValue; break;
				case Value.String: str = str + "\"" + stringValue + "\""; break;
				case Value.Reference: str = str + "@" + stringValue; break;
				case Value.Lambda: str += lambda.toString(); break;
				case Value.Array:
					str += "[ ";
					for(int x = 0; x < arrayValue.Length; x++)
					{
						str += arrayValue[x].debugString();
						if(x < arrayValue.Length-1) str += ", ";
					}
					str += " ]";
					break;
				default: str += "UNDEFINED"; break;
			}
			return str;
		}

		// --------------------------------------------------
		//                 Private methods
		// --------------------------------------------------
		private static Value getArrayElement(Value theArray, int[] index)
		{
			Value[] array;
			Value temp = null;
			try
			{
				array = theArray.getArray();
				for(int x = 0; x < index.Length; x++)
				{
					// The last index picks the element, and each earlier index steps into a
					// sub-array; an empty index array returns null.
					if(x == index.Length-1) { temp = array[index[x]]; break; }
					else
					{
						array = array[index[x]].getArray();
					}
				}
			}
			catch(Exception)
			{
				// Any failure along the path, such as an out-of-range index or a step into a Value
				// with no array, yields null, which isValidValue treats as invalid.
				temp = null;
			}
			return temp;
		}

		private string accessMismatch(int t1, int t2)
		{
			return "Attempted to access "+Types.toString(t1)+" as "+Types.toString(t2);
		}

		/// <summary>
		/// The setX methods and most constructors call this first, so a change of kind never leaves
		/// stale slot data or a set CopyIfAssigned behind.
		/// </summary>
		private void initValues()
		{
			intValue = 0;
            copyIfAssigned = false;
			floatValue = 0;
			stringValue = null;
			boolValue = false;
			arrayValue = null;
			lambda = null;
			type = 0;
		}

		/// <summary>
		/// Elements use toString, so strings nested in arrays appear quoted even through
		/// convertToString; an empty array renders as "[  ]".
		/// </summary>
		private string arrayToString(Value[] array)
		{
			string temp = "[ ";
			for(int x = 0; x < array.Length; x++)
			{
				temp += array[x].toString();
				if(x < array.Length-1) temp += ", ";
			}
			temp += " ]";
			return temp;
		}
	}
}

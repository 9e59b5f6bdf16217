/*
 * Implements a typed evaluation stack in which three parallel arrays hold, for each slot, a type
 * tag, an integer payload and a boxed value object, and anchors mark where each call's frame
 * begins. A caller pushes an anchor and then the arguments. For calls on a target object, it
 * pushes the target value and then a targetObj marker before the arguments. A scan method,
 * getTargetObjectType or getFirstArgType, records the argument slots and sets how the getArg*
 * accessors number them. The arithmetic, negation, comparison and range methods read their
 * operands through those accessors, resolving variable slots through the FullWord they are given,
 * then drop the frame with dropToAnchor and push one result. Overflow and underflow are recorded
 * in public flags, and returnValue carries a function's top value past two anchors back to the
 * caller.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

namespace FXKernel {

		/// <summary>
		/// Invariant: sp is the index of the next free slot, so the live entries are 0 to sp-1, and
		/// the three arrays are read in step at the same index. A push writes at sp first and only
		/// then compares sp with spMax.
		/// </summary>
		public class DataStackRam {

			private const int cMethod = 1;
			private const int cPureFunction = 2;
			/// <summary>
			/// Operation codes passed from add, sub, mul and divide to operate. operate switches on
			/// them both to pick the scan name and to pick the arithmetic in every accumulator
			/// branch.
			/// </summary>
			private const int oprAdd = 1;
			private const int oprSub = 2;
			private const int oprMul = 3;
			private const int oprDiv = 4;
			private const int oprMuinus = 5;

			/// <summary>
			/// gt, lt, ge, le, eq and ne pass the bare literals 1 to 6 to compareCompare rather
			/// than these names. Renumbering the constants here would therefore change which test
			/// each of those methods performs.
			/// </summary>
			private const int compareGT=1;	// Greater then
			private const int compareLT=2;	// Less then
			private const int compareGE=3;	// Greater or egual
			private const int compareLE=4;	// Less or egual
			private const int compareEQ=5;	// Equal
			private const int compareNE=6;	// Not equal 
 			#region scanWorkingVarialbe

			/// <summary>
			/// Operand 1 of the current comparison, filled by compareValueGet1st. compareTypeMode1
			/// tells compareCompare which of the four value fields holds the live value; the other
			/// fields keep their cleared defaults.
			/// </summary>
			private int compareIntValue1 = 0;
			private double compareDoubleValue1 = 0;
			private DateTime compareDateTimeValue1 = DateTime.MinValue;
			private string compareStringValue1 = "";
			private int compareTypeMode1 = DataType.intData;

			/// <summary>
			/// Operand 2, filled in the same way by compareValueGet2nd from argument 1.
			/// </summary>
			private int compareIntValue2 = 0;
			private double compareDoubleValue2 = 0;
			private DateTime compareDateTimeValue2 = DateTime.MinValue;
			private string compareStringValue2 = "";
			private int compareTypeMode2 = DataType.intData;

			/// <summary>
			/// Set true by compareValueClear and turned false by compareCompare when a date-time is
			/// paired with a non-date-time. The public comparison methods fold it into their return
			/// value.
			/// </summary>
			private bool compareNormaly;

			#endregion
			#region constructor

			/// <summary>
			/// Sizes the value stack at 128 slots and the argument index table at 30 entries. It
			/// starts with argumentAccessMode 0, which argPoint handles like mode 2 with no
			/// recorded arguments, so every getArg* call returns its default until a scan method
			/// has run.
			/// </summary>
			public DataStackRam() {
				spMax = 128;
				mainTypeStack = new int[spMax];
				mainIntStack = new int[spMax];
				mainObjectValue	= new object[spMax];
				sp = 0; op = 0; mySPUseMax = 0;
				OperationError = false;
				StackOverflow = false; StackUnderflow = false;
				argumentIxMax = 30;
				argumentIx = new int[argumentIxMax];
				argumentLength = 0;
				argumentAccessMode = 0;
			}

			#endregion

		  //stack operation

      #region stackScan

      public int ProgramCounter;
      
      /// <summary>
      /// Parallel slot arrays. The first holds the type tag. The second holds an integer payload:
      /// the value for integers, the variable index for varData, the function number for
      /// functionData. The third holds a boxed wrapper for doubles, strings, forms, controls,
      /// dates, colours, booleans and ranges, or the ColorBuffer itself.
      /// </summary>
      private int[] mainTypeStack;
      private int[] mainIntStack;
      private object[] mainObjectValue;

			private int spMax; 

      /// <summary>
      /// Highest value sp has reached, raised after most pushes.
      /// </summary>
      private int mySPUseMax;
      private int sp;
      /// <summary>
      /// Slot of the target object found by getTargetObjectType, which is the slot just below the
      /// targetObj marker. operate declares a local with the same name, so that method never
      /// touches this field.
      /// </summary>
      private int op;

			/// <summary>
			/// Filled top-down by the scan methods, so the most recently pushed argument sits at
			/// index 1 in mode 1 and at index 0 in mode 2; unused entries hold -1.
			/// </summary>
			private int[] argumentIx;						// Argument's index is esound this array.
			private int argumentIxMax;
			private int argumentLength;

			/// <summary>
			/// OperationError is raised together with either StackOverflow or StackUnderflow. After
			/// construction, no method in this class sets these flags back to false.
			/// </summary>
			public bool OperationError;
			public bool StackOverflow;
			public bool StackUnderflow;

			/// <summary>
			/// Readable trace of the last getTargetObjectType scan: the target's description, a
			/// dot, the command name, then the arguments in push order. getFirstArgType only
			/// empties it.
			/// </summary>
			public string debugArguments;

			/// <summary>
			/// 1 after getTargetObjectType and 2 after getFirstArgType; argPoint uses it to decide
			/// how an argument number maps into argumentIx.
			/// </summary>
			private int argumentAccessMode;
      #endregion

      #region push stack
      /// <summary>
      /// An anchor opens a frame. The scan methods treat everything pushed after it as that frame's
      /// contents, and dropToAnchor removes those slots together with the anchor.
      /// </summary>
      public void pushAnchor() {

				mainIntStack[sp] = 0;
				mainTypeStack[sp] = DataType.anchor;
				mainObjectValue[sp] = null;
				sp++;
				if(sp>mySPUseMax) mySPUseMax = sp;
				// The check runs after the increment, so the flags go up once the last of the 128
				// slots has just been filled, not when a write is refused.
				if (sp >= spMax) {
					OperationError = true;
					StackOverflow = true;
				}
			}

      /// <summary>
      /// Pops every slot down to and including the nearest anchor, nulling the object slot of each
      /// value it inspects. Trace: with the anchor at 1 and two values above it, sp goes 4, 3, 2
      /// and stops at 1, so the anchor's slot is the next one overwritten. With no anchor the walk
      /// stops at sp 0; on an empty stack nothing happens.
      /// </summary>
      public void dropToAnchor(){
        if(sp>0) {
					sp--;
          while(mainTypeStack[sp]!=DataType.anchor){
            mainObjectValue[sp] = null;
						sp--;
						// Reaching index 0 ends the walk without inspecting slot 0, so a frame
						// whose anchor is at the bottom ends the same way as a stack with no
						// anchor.
						if(!(sp>0))  {
							sp = 0;
							break;
						}
          }
        }
      }
			// 戻り値伝搬: 関数の値(最上位)を、ゴミ回収用と呼び出し側のアンカーまで落とした後に積み直す
			public void returnValue() {
				// Copies the top slot first, because the two dropToAnchor calls below discard it.
				// An anchor on top, or an empty stack, leaves ty at DataType.none, and then
				// nothing is pushed back. Example: caller anchor, its contents, function anchor,
				// value 7 leaves 7 in the slot where the caller's anchor was.
				int ty = DataType.none;
				int iv = 0;
				object ov = null;
				if(sp>0 && mainTypeStack[sp-1]!=DataType.anchor) {
					ty = mainTypeStack[sp-1];
					iv = mainIntStack[sp-1];
					ov = mainObjectValue[sp-1];
				}
				dropToAnchor();
				dropToAnchor();
				// The value is written straight into the three arrays rather than through a push
				// method, so its original type tag and wrapper object are kept unchanged.
				if(ty==DataType.none) return;
				mainTypeStack[sp] = ty;
				mainIntStack[sp] = iv;
				mainObjectValue[sp] = ov;
				sp++;
			}
			// get by object value
			private double getByDouble(int ix) {
				// These getBy helpers cast the boxed wrapper without checking it, so every caller
				// tests the slot's type tag first. A mismatched slot would raise
				// InvalidCastException, and an empty one would raise NullReferenceException.
				return ((DataOfDouble)mainObjectValue[ix]).doubleValue;
			}
			private string getByString(int ix) {
				return ((DataOfString)mainObjectValue[ix]).stringValue;
			}
			private string getByFormName(int ix) {
				return ((DataOfForm)mainObjectValue[ix]).formName;
			}
			private string getByControlName(int ix) {
				return ((DataOfControl)mainObjectValue[ix]).controlName;
			}
			private DateTime getByDateTime(int ix) {
				return ((DataOfDateTime)mainObjectValue[ix]).dateTimeValue;
			}
			private Color getByColor(int ix) {
				return ((DataOfColor)mainObjectValue[ix]).colorValue;
			}
			private bool getByBoolean(int ix) {
				return ((DataOfBoolean)mainObjectValue[ix]).boolValue;
			}
			private ColorBuffer getByColorBuffer(int ix) {
				return (ColorBuffer)mainObjectValue[ix];
			}
			private DataOfRange getByRange(int ix) {
				return (DataOfRange)mainObjectValue[ix];
			}
			// getTargetObject
			public int getTargetObjectType(string cmdName) {

				// Mode 1 scan for calls on a target object, laid out from the bottom as anchor,
				// target value, targetObj marker, arguments. It walks down from the top to the
				// anchor and records argument slots from argumentIx[1] onward in top-down order.
				// It stores the target's slot in argumentIx[0], builds debugArguments and returns
				// the target's type tag. An empty stack returns 0.
				string	arguments;
				string	kindTypeName;

				arguments = "";
				debugArguments = "";
				argumentLength = 0;
				// Mode 1 makes argPoint treat argc 0 as the target and number the arguments from
				// 1.
				argumentAccessMode = 1;

				int i;

				for(i=0;i<argumentIxMax;i++) {
					argumentIx[i] = -1;
				}
				// Search method.
				argumentIx[0] = 0;
				// Entry 0 is reserved for the target, so argument recording starts at index 1 even
				// when no marker is found.
				argumentLength = 1;

				if(sp>0) {
					i = sp-1;
					// Stops at the first anchor below the top; the i < 0 test at the end of the
					// loop ends the walk when no anchor exists.
					while(mainTypeStack[i]!=DataType.anchor) {
						string detailData;
						if(mainTypeStack[i]==DataType.targetObj) {
							// The marker is pushed after its object, so the object is the slot
							// directly beneath it.
							op = i-1;
							argumentIx[0] = op;
							detailData = "";
							switch(mainTypeStack[op]) {
								case DataType.intData:
									detailData = mainIntStack[op].ToString();
									break;
								case DataType.doubleData:
									detailData = getByDouble(op).ToString()+"(##"+mainIntStack[op].ToString()+")";
									break;
								case DataType.stringData:
									detailData = getByString(op)+"(##"+mainIntStack[op].ToString()+")";
									break;
								case DataType.varData:
									detailData = "(N/A)";
									break;
								default:
									detailData = "-";
									break;
							}
							kindTypeName = DataType.GetTypeName(mainTypeStack[op]);
							arguments = kindTypeName+" "+detailData+"(#"+op.ToString()+") |";
							// Together with the decrement at the end of the loop, this steps over
							// both the marker and the object, so the target is not also recorded
							// as an argument.
							i -= 1;
						} else {
							// Arguments are met top-down, so argumentIx[1] is the last one pushed.
							// The text is prepended so that debugArguments lists the arguments in
							// push order.
							argumentIx[argumentLength++] = i;
							detailData = "";
							switch(mainTypeStack[i]) {
								case DataType.intData:
									detailData = mainIntStack[i].ToString();
									break;
								case DataType.doubleData:
									detailData = getByDouble(i).ToString()+"(##"+mainIntStack[i].ToString()+")";
									break;
								case DataType.stringData:
									detailData = "\""+getByString(i)+"\"(##"+mainIntStack[i].ToString()+")";
									break;
								case DataType.varData:
									detailData = "(N/A)";
									break;
								default:
									detailData = "-";
									break;
							}
							kindTypeName = DataType.GetTypeName(mainTypeStack[i]);
							debugArguments = kindTypeName+" "+detailData+"(#"+i.ToString()+"),"+debugArguments;
						}
						i -= 1;
						if(i<0) break;
					}
					// Example: anchor at 0, target int 5 at 1, marker at 2 and int 2 at 3 produce
					// "T 5(#1) |.cmdT 2(#3),", where T is the name DataType.GetTypeName returns.
					debugArguments = arguments + "." + cmdName + debugArguments;
					// argumentIx[0] still holds 0 when no marker was found, so in that case the
					// type of the bottom slot is returned, not a value from this frame.
					return mainTypeStack[argumentIx[0]];
				} else return 0;
			}
			// get first argument's data
			public int getFirstArgType(string cmdName) {

				debugArguments = "";
				argumentLength = 0;
				// Mode 2 scan for plain calls. It records every slot between the top and the
				// anchor, except targetObj markers, from argumentIx[0] in top-down order. It then
				// returns the type of the lowest recorded slot, which is the first argument
				// pushed. A frame with no arguments returns -1 and an empty stack returns 0.
				argumentAccessMode = 2;

				int i;

				for(i=0;i<argumentIxMax;i++) {
					argumentIx[i] = -1;
				}
				argumentLength = 0;
				if(sp>0) {
					i = sp-1;
					while(mainTypeStack[i]!=DataType.anchor) {
            // Markers are skipped, but in this mode the target object beneath a marker is recorded
            // as an ordinary argument.
            if(mainTypeStack[i]==DataType.targetObj) {
            } else {
              argumentIx[argumentLength++] = i;
            }
            i -= 1;
            if(i<0) break;
					}
          // argumentIx was reset to -1, so an unchanged entry 0 means nothing was recorded. The
          // test also keeps argumentLength-1 from being -1 in the next line.
          if(argumentIx[0]==-1) return -1;
					// Example: anchor, 4, 9 records argumentIx = {slot of 9, slot of 4} with
					// length 2, and returns the type of 4.
					return mainTypeStack[argumentIx[argumentLength-1]];
        } else return 0;
			}
			// get nth argument's type
			public int getArgType(int argc) {

				int	pt;

				// Past the last recorded argument this returns DataType.none; operate relies on
				// that to end its loop.
				pt = argPoint(argc);
				if(pt>=0) {
					return mainTypeStack[pt];
				} else return DataType.none;

			}
			// push object data
			public void pushSystemObject() {
				// The sp < 0 guard covers the state that popArgFuncPtr leaves after popping an
				// empty stack. In that state the push is refused and only the underflow flags are
				// set.
				if(sp<0) {
					OperationError = true;
					StackUnderflow = true;
				} else {
					// Pushes a systemObj tag with a zero payload. The object slot is not written,
					// so it keeps whatever that position held before.
					mainIntStack[sp] = 0;
					mainTypeStack[sp] = DataType.systemObj;
					sp += 1;
					if(sp>mySPUseMax) mySPUseMax = sp;
					if(sp>=spMax) {
						OperationError = true;
						StackOverflow = true;
					}
				}
			}
			// get nth argument data's point
			private int argPoint(int argc) {
				// Maps an argument number to a stack slot, or to -1 when out of range. In mode 1,
				// argc 0 is the target and argc 1..n are the arguments in push order. With entries
				// {target, last, first}, argc 1 gives argumentIx[2] and argc 2 gives
				// argumentIx[1]. In mode 2, argc counts from 0 in push order: with length 3, argc
				// 0 gives argumentIx[2] and argc 2 gives argumentIx[0].
				int	pt;
				if(argumentAccessMode==1) {
					if(argc==0) {
						pt = argumentIx[0];
					} else {
						if(argumentLength-argc>0) pt = argumentIx[argumentLength-argc]; else pt = -1;
					}
				} else {
					// Any mode other than 1 takes this branch, including the 0 set by the
					// constructor.
					if(argumentLength-argc>0) pt = argumentIx[argumentLength-argc-1]; else pt = -1;
				}
				return pt;
			}

			// push object data
			public void pushInteger(int data) {
				if(sp<0) {
					OperationError = true;
					StackUnderflow = true;
				} else {
					mainIntStack[sp] = data;
					mainTypeStack[sp] = DataType.intData;
					// Integers live only in mainIntStack, so clearing the object slot drops any
					// reference left by an earlier value at this position.
					mainObjectValue[sp] = null;
					sp += 1;
					if(sp>mySPUseMax) mySPUseMax = sp;
					if(sp>=spMax) {
						OperationError = true;
						StackOverflow = true;
					}
				}
			}  
			// get nth argument's integer data
			public int getArgInteger(int argc,FullWord data) {  //- get
				// Reads argument argc as an integer. Integers are returned directly and doubles go
				// through a cast that truncates toward zero (3.9 gives 3, -3.9 gives -3). A
				// variable is read through data at the index held in the slot's payload, if it is
				// an integer or double variable. Any other type, or a missing argument, gives 0.
				int		pt;	// mainStackPoint
				int		ix;	// valueStactPoint
				int		ty;	// Type
				int		naiveData;

				pt = argPoint(argc);

				naiveData = 0;
				if(pt!= -1) {
					ty = mainTypeStack[pt];
					switch(ty) {
						case DataType.intData:
							naiveData = mainIntStack[pt];
							break;
						case DataType.doubleData:
							naiveData = (int)getByDouble(pt);
							break;
						case DataType.varData:
							ix = mainIntStack[pt];
							ty = data[ix].VarType;
							switch(ty) {
								case DataType.intData:
									naiveData = data[ix].GetInteger();
									break;
								case DataType.doubleData:
									naiveData = data[ix].GetInteger();
									break;
								default:
									naiveData = 0;
									break;
							}
							break;
						default:
							naiveData = 0;
							break;

					}
				}
				return naiveData;
			}
			// push variable index data
			public void pushVarIx(int varIx) {
				if(sp<0) {
					OperationError = true;
					StackUnderflow = true;
				} else {
					// Stores only the variable's index. Its value is read later through the
					// FullWord handed to the getArg* methods, so the read sees the variable as it
					// is at that time. The object slot is not reset.
					mainTypeStack[sp] = DataType.varData;
					mainIntStack[sp] = varIx;
					sp += 1;
					if(sp>mySPUseMax) mySPUseMax = sp;
					if(!(sp<spMax)) {
						OperationError = true;
						StackOverflow = true;
					}
				}
			}

			// get nth argument's variable index
			public int getArgVarIx(int argc) {
				int		pt;	// mainStackPoint
				int		varIx;

				pt = argPoint(argc);

				// Returns 0 both for a missing or non-variable argument and for variable 0, so
				// callers check getArgType first, as operate and the comparisons do.
				varIx = 0;
				if(pt!= -1) {
					if(mainTypeStack[pt]==DataType.varData) {
						varIx = mainIntStack[pt];
					}
				}
				return varIx;
			}
			// push object data
			public void pushString(string data) {
        
				// Wraps the text in a new DataOfString, so the value travels in the object slot
				// and getByString reads it back.
				mainTypeStack[sp] = DataType.stringData;
				mainObjectValue[sp] = new DataOfString();
				((DataOfString) mainObjectValue[sp]).stringValue = data;
				sp += 1;
				if(sp>=spMax) {
					OperationError = true;
					StackOverflow = true;
				}
			}
			// get nth argument's string data
			public string getArgString(int argc,FullWord data) {  //- get
        
				int		pt;	// mainStackPoint
				int		ix;	// valueStactPoint
				int		ty;	// Type
				string	naiveData;

				// Integers and doubles are converted with ToString, which follows the current
				// culture for doubles (1.5 may read 1,5). Strings are returned as stored. For a
				// variable, its string form is requested from the FullWord entry when it is an
				// integer, double or string. Other types and missing arguments give an empty
				// string.
				pt = argPoint(argc);
				naiveData = "";

				if(pt!= -1) {
					ty = mainTypeStack[pt];
					switch(ty) {
						case DataType.intData:
							naiveData = mainIntStack[pt].ToString();
							break;
						case DataType.doubleData:
							naiveData = getByDouble(pt).ToString();
							break;
						case DataType.stringData:
							naiveData = getByString(pt);
							break;
						case DataType.varData:
							ix = mainIntStack[pt];
							ty = data[ix].VarType;
							switch(ty) {
								case DataType.intData:
									naiveData = data[ix].GetString();
									break;
								case DataType.doubleData:
									naiveData = data[ix].GetString();
									break;
								case DataType.stringData:
									naiveData = data[ix].GetString();
									break;
								default:
									naiveData = "";
									break;
							}
							break;
						default:
							naiveData = "";
							break;
					}
				}

				return naiveData;
			}

			// push object data
			public void pushDouble(double data) {
				// Each push creates a new DataOfDouble wrapper, which getByDouble reads back.
				mainTypeStack[sp] = DataType.doubleData;
				mainObjectValue[sp] = new DataOfDouble();
				((DataOfDouble) mainObjectValue[sp]).doubleValue = data;
				sp += 1;
				if(sp>mySPUseMax) mySPUseMax = sp;
				if(sp>=spMax) {
					OperationError = true;
					StackOverflow = true;
				}
			}
			// get nth argument's double data
			public double getArgDouble(int argc,FullWord data) {  //- get
				int		pt;	// mainStackPoint
				int		ix;	// valueStactPoint
				int		ty;	// Type
				double	naiveData;

				pt = argPoint(argc);

				// Integers widen exactly, and variables count only when they hold an integer or a
				// double. Strings are not parsed, so an argument "2.5" yields 0 here.
				naiveData = 0;
				if(pt!= -1) {
					ty = mainTypeStack[pt];
					switch(ty) {
						case DataType.intData:
							naiveData = mainIntStack[pt];
							break;
						case DataType.doubleData:
							naiveData = getByDouble(pt);
							break;
						case DataType.varData:
							ix = mainIntStack[pt];
							ty = data[ix].VarType;
							switch(ty) {
								case DataType.intData:
									naiveData = data[ix].GetDouble();
									break;
								case DataType.doubleData:
									naiveData = data[ix].GetDouble();
									break;
								default:
									naiveData = 0;
									break;
							}
							break;
						default:
							naiveData = 0;
							break;
					}

				}
				return naiveData;
			}

			// push object data
			public void pushBoolean(bool data) {
				if(sp<0) {
					OperationError = true;
					StackUnderflow = true;
				} else {
					mainTypeStack[sp] = DataType.boolData;
					mainObjectValue[sp] = new DataOfBoolean();
					((DataOfBoolean) mainObjectValue[sp]).boolValue = data;
					sp += 1;
					if(sp>mySPUseMax) mySPUseMax = sp;
					if(sp>=spMax) {
						OperationError = true;
						StackOverflow = true;
					}
				}
			}
			// get nth argument's boolean data
			public bool getArgBoolean(int argc,FullWord data) {  //- get
				// Booleans are returned as stored. An integer counts as true when it is non-zero,
				// so 0 gives false while -1 and 7 give true. The same rules apply to variables.
				// Doubles, strings and missing arguments give false.
				int		pt;	// mainStackPoint
				int		ix;	// valueStactPoint
				int		ty;	// Type
				bool	naiveData;

				pt = argPoint(argc);

				naiveData = false;
				if(pt!= -1) {
					ty = mainTypeStack[pt];
					switch(ty) {
						case DataType.boolData:
							naiveData = getByBoolean(pt);
							break;
						case DataType.intData:
							if(mainIntStack[pt]==0) naiveData = false; else naiveData = true;
							break;
						case DataType.varData:
							ix = mainIntStack[pt];
							ty = data[ix].VarType;
							switch(ty) {
								case DataType.boolData:
									naiveData = data[ix].GetBoolean();
									break;
								case DataType.intData:
									if(data[ix].GetInteger()==0) naiveData = false; else naiveData = true;
									break;
								default:
									naiveData = false;
									break;
							}
							break;
						default:
							naiveData = false;
							break;
					}
				}
				return naiveData;
			}

			// push object data
			public void pushForms(string formname) {
				// Stores a form name under the formnameData tag. getArgForms reads a name back
				// only from this tag or from a variable of the same type.
				mainTypeStack[sp] = DataType.formnameData;
				mainObjectValue[sp] = new DataOfForm();
				((DataOfForm) mainObjectValue[sp]).formName = formname;
				sp += 1;
				if(sp>mySPUseMax) mySPUseMax = sp;
				if(sp>=spMax) {
					OperationError = true;
					StackOverflow = true;
				}
			}
			// push object data
			public void pushControls(string formname,string controlname) {
				// The control is stored as one string: form name, '!', control name.
				// pushControls("main","ok") therefore leaves "main!ok", and getArgControl returns
				// that joined text rather than the two parts.
				mainTypeStack[sp] = DataType.controlnameData;
				mainObjectValue[sp] = new DataOfControl();
				((DataOfControl) mainObjectValue[sp]).controlName = formname+"!"+controlname;
				sp += 1;
				if(sp>mySPUseMax) mySPUseMax = sp;
				if(sp>=spMax) {
					OperationError = true;
					StackOverflow = true;
				}
			}
			// get nth argument's string data
			public string getArgForms(int argc,FullWord data) {
				// Unlike the numeric getters, there is no conversion. Only a form-name slot, or a
				// variable holding a form name, yields a name; anything else gives an empty
				// string.
				int		pt;	// mainStackPoint
				int		ix;	// valueStactPoint
				int		ty;	// Type
				string	naiveData;

				pt = argPoint(argc);

				naiveData = "";
				if(pt!= -1) {
					ty = mainTypeStack[pt];
					switch(ty) {
						case DataType.formnameData:
							naiveData = getByFormName(pt);
							break;
						case DataType.varData:
							ix = mainIntStack[pt];
							ty = data[ix].VarType;
							if(ty==DataType.formnameData) {
								naiveData = data[ix].GetFormName();
							} else naiveData = "";
							break;
						default:
							naiveData = "";
							break;
					}
				}
				return naiveData;
			}
			// get nth argument's string data
			public string getArgControl(int argc,FullWord data) {
				// Same rule as getArgForms, applied to the controlnameData tag.
				int		pt;	// mainStackPoint
				int		ix;	// valueStactPoint
				int		ty;	// Type
				string	naiveData;

				pt = argPoint(argc);

				naiveData = "";
				if(pt!= -1) {
					ty = mainTypeStack[pt];
					switch(ty) {
						case DataType.controlnameData:
							naiveData = getByControlName(pt);
							break;
						case DataType.varData:
							ix = mainIntStack[pt];
							ty = data[ix].VarType;
							if(ty==DataType.controlnameData) {
								naiveData = data[ix].GetControlName();
							} else naiveData = "";
							break;
						default:
							naiveData = "";
							break;
					}
				}
				return naiveData;
			}
			// push object data
			public void pushTarget() {
				// Pushes the marker that getTargetObjectType looks for. The value the call is made
				// on must be pushed just before it, and the arguments after it.
				if(sp<0) {
					OperationError = true;
					StackUnderflow = true;
				} else {
					mainIntStack[sp] =0;
					mainTypeStack[sp] = DataType.targetObj;
					sp += 1;
					if(sp>mySPUseMax) mySPUseMax = sp;
					if(sp>=spMax) {
						OperationError = true;
						StackOverflow = true;
					}
				}
			}

			// push object data
			public void pushDateTime(DateTime data) {
				mainTypeStack[sp] = DataType.timeData;
				mainObjectValue[sp] = new DataOfDateTime();
				((DataOfDateTime) mainObjectValue[sp]).dateTimeValue = data;
				sp += 1;
				if(sp>mySPUseMax) mySPUseMax = sp;
				if(sp>=spMax) {
					OperationError = true;
					StackOverflow = true;
				}
			}
			// get nth argument's DateTime data
			public DateTime getArgDateTime(int argc,FullWord data) {  //- get
				int		pt;	// mainStackPoint
				int		ix;	// valueStactPoint
				int		ty;	// Type
				DateTime naiveData;

				pt = argPoint(argc);

				// A missing argument or one of any other type gives the fixed default built here.
				// No conversion from strings or numbers is attempted.
				naiveData = new DateTime(2000,1,1,0,0,0);
				if(pt!= -1) {
					ty = mainTypeStack[pt];
					switch(ty) {
						case DataType.timeData:
							naiveData = getByDateTime(pt);
							break;
						case DataType.varData:
							ix = mainIntStack[pt];
							ty = data[ix].VarType;
							if(ty==DataType.timeData) naiveData = data[ix].GetDateTime();
							break;
					}

				}
				return naiveData;
			}
			// push object data
			public void pushColor(Color cc) {
				mainTypeStack[sp] = DataType.colorData;
				mainObjectValue[sp] = new DataOfColor();
				((DataOfColor) mainObjectValue[sp]).colorValue = cc;
				sp += 1;
				if(sp>mySPUseMax) mySPUseMax = sp;
				if(sp>=spMax) {
					OperationError = true;
					StackOverflow = true;
				}
			}
			// get nth argument's Color data
			public Color getArgColor(int argc,FullWord data) {  //- get
				int		pt;	// mainStackPoint
				int		ix;	// valueStactPoint
				int		ty;	// Type
				Color	naiveData;

				pt = argPoint(argc);

				// Color.Black is returned for a missing or non-colour argument, so a black result
				// does not prove that a colour was passed.
				naiveData = Color.Black;
				if(pt!= -1) {
					ty = mainTypeStack[pt];
					switch(ty) {
						case DataType.colorData:
							naiveData = getByColor(pt);
							break;
						case DataType.varData:
							ix = mainIntStack[pt];
							ty = data[ix].VarType;
							if(ty==DataType.colorData) naiveData = data[ix].GetColor();
							break;
					}

				}
				return naiveData;
			}
			// push object data
			public void pushColorBuffer(ColorBuffer cb) {
				mainTypeStack[sp] = DataType.colorBufferData;
				// Stores the caller's ColorBuffer itself, with no wrapper, and getByColorBuffer
				// hands back that same reference. Changes made through the returned object
				// therefore show up in the stacked slot.
				mainObjectValue[sp] = cb;
				sp += 1;
				if(sp>mySPUseMax) mySPUseMax = sp;
				if(sp>=spMax) {
					OperationError = true;
					StackOverflow = true;
				}
			}
			// get nth argument's ColorBuffer data
			public ColorBuffer getArgColorBuffer(int argc,FullWord data) {  //- get
				int			pt;	// mainStackPoint
				int			ix;	// valueStactPoint
				int			ty;	// Type
				ColorBuffer	naiveData;

				pt = argPoint(argc);

				// A fresh ColorBuffer is the fallback for a missing or non-buffer argument; a
				// variable holding a buffer is read through GetBitmap.
				naiveData = new ColorBuffer();
				if(pt!= -1) {
					ty = mainTypeStack[pt];
					switch(ty) {
						case DataType.colorBufferData:
							naiveData = getByColorBuffer(pt);
							break;
						case DataType.varData:
							ix = mainIntStack[pt];
							ty = data[ix].VarType;
							if(ty==DataType.colorBufferData) naiveData = data[ix].GetBitmap();
							break;
					}

				}
				return naiveData;
			}
			// push Function pointer
			public void pushFuncPtr(int data) {
				if(sp<0) {
					OperationError = true;
					StackUnderflow = true;
				} else {
					mainTypeStack[sp] = DataType.functionData;
					mainIntStack[sp] = data;
					mainObjectValue[sp] = null;
					sp += 1;
					if(sp>mySPUseMax) mySPUseMax = sp;
					if(sp>=spMax) {
						OperationError = true;
						StackOverflow = true;
					}
				}
			}
			/// <summary>
			/// Unlike the getArg* methods, this one really pops. sp drops by one whatever the slot
			/// holds, and the function number is returned only if the slot is tagged functionData,
			/// otherwise -1. Popping an empty stack leaves sp at -1 with the underflow flags set,
			/// and the guarded push methods then refuse to push.
			/// </summary>
			public int popArgFuncPtr() {
				int		naiveData;
				naiveData = -1;
				sp--;
				if(sp<0) {
					OperationError = true;
					StackUnderflow = true;
				} else {
					if(mainTypeStack[sp]==DataType.functionData) {
						naiveData = mainIntStack[sp];
					} else naiveData = -1;
				}
				return naiveData;
			}
			// push Range data
			public void pushRange(int i1,int c1,int seqMode) {
				if(sp<0) {
					OperationError = true;
					StackUnderflow = true;
				} else {
					// Stores a start and a count as start and end: pushRange(3, 4, 0) gives
					// startCount 3 and endCount 7. seqMode is stored unchanged.
					mainTypeStack[sp] = DataType.rangeTypeData;
					mainObjectValue[sp] = new DataOfRange(); 
					((DataOfRange) mainObjectValue[sp]).startCount = i1;
					((DataOfRange) mainObjectValue[sp]).endCount = i1+c1;
					((DataOfRange) mainObjectValue[sp]).seqMode = seqMode;
					sp += 1;
					if(sp>mySPUseMax) mySPUseMax = sp;
					if(sp>=spMax) {
						OperationError = true;
						StackOverflow = true;
					}
				}
			}
			// get nth argument's Range data
			public DataOfRange getArgRange(int argc,FullWord data) {  //- get
				int	pt;	// mainStackPoint
				int	ix;	// valueStactPoint
				int	ty;	// Type
				DataOfRange rs;

				pt = argPoint(argc);

				// Returns null, not an empty range, when the argument is missing or is not a
				// range, so callers have to check before reading its fields.
				rs = null;
				if(pt!= -1) {
					ty = mainTypeStack[pt];
					switch(ty) {
						case DataType.rangeTypeData:
							rs = getByRange(pt);
							break;
						case DataType.varData:
							ix = mainIntStack[pt];
							ty = data[ix].VarType;
							if(ty==DataType.rangeTypeData) rs = data[ix].GetRange();
							break;
					}

				}
				return rs;
			}
      #endregion

			// operation

			private bool operate(int opr,FullWord dram) {

				// Shared worker for add, sub, mul and divide. It scans the frame in mode 2 and
				// loads the first argument into the accumulator matching its type. It then folds
				// in arguments 1, 2 and so on, with calcType naming the live accumulator as types
				// mix. Example, add over 2, 3.5, "x": intValue 2, then doubleValue 5.5, then
				// "5.5x" as a string, and the empty fourth position ends the loop. The frame is
				// then replaced by the result.
				int			calcType;
				int			intValue;
				double		doubleValue;
				ColorBuffer cBufferValue;
				bool		working;
				string		stringValue;
				int			op;
				int			ix;

				string		strValue;
				int			naiveData;
				double		floatData;

				int			naiveInt;
				double		naiveFloat;
				int			varIxInt;
				ColorBuffer	colorBufferData;

				calcType = DataType.intData;
				intValue = 0;
				doubleValue = 0;
				cBufferValue = new ColorBuffer();
				stringValue = "";
				
				ix = 0;
				switch(opr) {
					case oprAdd:
						ix = getFirstArgType("add");
						break;
					case oprSub:
						ix = getFirstArgType("sub");
						break;
					case oprMul:
						ix = getFirstArgType("mul");
						break;
					case oprDiv:
						ix = getFirstArgType("div");
						break;
				}
				// Seeds the accumulator from argument 0, resolving a variable to its current
				// value. A first argument of an unlisted type, such as a boolean literal, leaves
				// calcType at its intData default with intValue 0, so the fold starts from 0.
				switch(ix) {
					case DataType.intData:
						intValue = getArgInteger(0,dram);
						calcType = DataType.intData;
						break;
					case DataType.doubleData:
						doubleValue = getArgDouble(0,dram);
						calcType = DataType.doubleData;
						break;
					case DataType.stringData:
						stringValue = getArgString(0,dram);
						calcType = DataType.stringData;
						break;
					case DataType.colorBufferData:
						// getArgColorBuffer returns the stacked ColorBuffer itself. The
						// AddInteger, AddImage and SubImage calls below therefore change that
						// object, which is then pushed back as the result.
						cBufferValue = getArgColorBuffer(0,dram);
						calcType = DataType.colorBufferData;
						break;
					case DataType.varData:
						varIxInt = getArgVarIx(0);
						ix = dram[varIxInt].VarType;
						switch(ix) {
							case DataType.intData:
								intValue = dram[varIxInt].GetInteger();
								calcType = DataType.intData;
								break;
							case DataType.doubleData:
								doubleValue = dram[varIxInt].GetDouble();
								calcType = DataType.doubleData;
								break;
							case DataType.stringData:
								stringValue = dram[varIxInt].GetString();
								calcType = DataType.stringData;
								break;
							case DataType.colorBufferData:
								cBufferValue = new ColorBuffer(dram[varIxInt].GetBitmap());
								calcType = DataType.colorBufferData;
								break;
							default:
								calcType = -1;
								break;
						}
						break;
					// calcType -1 marks that the first argument gave no usable start value, for
					// example a variable holding a boolean. The loop's -1 branch then seeds the
					// accumulator from the next argument.
					case DataType.none:
						calcType = -1;
						break;
				}
				// second argument and more
				working = true;
				op = 0;
				// op counts the arguments after the first, in push order. Each pass reads
				// getArgType(op), and the DataType.none returned past the last argument stops the
				// loop. Types a branch does not handle are skipped without ending it.
				while(working) {
					op++;
					switch(calcType) {
						case DataType.none:
							working = false;
							break;
						case DataType.intData:
							switch (getArgType(op)) {
								case DataType.intData:
									naiveData = getArgInteger(op,dram);
									switch(opr) {
										case oprAdd:
											intValue += naiveData;
											break;
										case oprSub:
											intValue -= naiveData;
											break;
										case oprMul:
											intValue *= naiveData;
											break;
										case oprDiv:
											// Integer division truncates toward zero (7 / 2 gives
											// 3). A zero divisor raises DivideByZeroException,
											// which this method does not catch.
											intValue /= naiveData;
											break;
									}
									break;
								case DataType.doubleData:
									floatData = getArgDouble(op,dram);
									switch(opr) {
										case oprAdd:
											// Mixing in a double moves the running integer into
											// doubleValue, so later arguments are folded in the
											// double branch: 1 + 2.5 gives 3.5 with calcType
											// double.
											doubleValue = intValue + floatData;
											break;
										case oprSub:
											doubleValue = intValue - floatData;
											break;
										case oprMul:
											doubleValue = intValue * floatData;
											break;
										case oprDiv:
											doubleValue = intValue / floatData;
											break;
									}
									calcType = DataType.doubleData;
									break;
								case DataType.stringData:
									strValue = getArgString(op,dram);
									// Only add and mul join text, with the number's text first: 4
									// then "a" gives "4a". sub and div leave stringValue as it
									// was, yet the type still switches to string.
									switch(opr) {
										case oprAdd:
										case oprMul:
											stringValue = intValue.ToString()+strValue;
											break;
									}
									calcType = DataType.stringData;
									break;
								case DataType.colorBufferData:
									// With an integer accumulator and a buffer argument, the
									// integer is applied through AddInteger or SubFromInteger to a
									// new ColorBuffer built from that argument. mul and div leave
									// the new buffer as built.
									cBufferValue = new ColorBuffer(getArgColorBuffer(op,dram));
									switch(opr) {
										case oprAdd:
											cBufferValue.AddInteger(intValue);
											break;
										case oprSub:
											cBufferValue.SubFromInteger(intValue);
											break;
									}
									calcType = DataType.colorBufferData;
									break;
								case DataType.varData:
									varIxInt = getArgVarIx(op);
									ix = dram[varIxInt].VarType;
									switch(ix) {
										case DataType.intData:
											naiveData = dram[varIxInt].GetInteger();
											switch(opr) {
												case oprAdd:
													intValue += naiveData;
													break;
												case oprSub:
													intValue -= naiveData;
													break;
												case oprMul:
													intValue *= naiveData;
													break;
												case oprDiv:
													intValue /= naiveData;
													break;
											}
											break;
										case DataType.doubleData:
											floatData = dram[varIxInt].GetDouble();
											switch(opr) {
												case oprAdd:
													doubleValue = intValue + floatData;
													break;
												case oprSub:
													doubleValue = intValue - floatData;
													break;
												case oprMul:
													doubleValue = intValue * floatData;
													break;
												case oprDiv:
													doubleValue = intValue / floatData;
													break;
											}
											calcType = DataType.doubleData;
											break;
										case DataType.stringData:
											strValue = dram[varIxInt].GetString();
											switch(opr) {
												case oprAdd:
												case oprMul:
													stringValue = intValue.ToString()+strValue;
													break;
											}
											calcType = DataType.stringData;
											break;
										case DataType.colorBufferData:
											cBufferValue = new ColorBuffer(dram[varIxInt].GetBitmap());
											switch(opr) {
												case oprAdd:
													cBufferValue.AddInteger(intValue);
													break;
												case oprSub:
													cBufferValue.SubFromInteger(intValue);
													break;
												case oprMul:
													break;
												case oprDiv:
													break;
											}
											calcType = DataType.colorBufferData;
											break;
									}
									break;
								case DataType.none:
									working = false;
									break;
							}
							break;
						case DataType.doubleData:
							// Mirrors the integer branch, except that colour buffer arguments are
							// not handled there and so are skipped.
							switch (getArgType(op)) {
								case DataType.intData:
									naiveData = getArgInteger(op,dram);
									switch(opr) {
										case oprAdd:
											doubleValue += naiveData;
											break;
										case oprSub:
											doubleValue -= naiveData;
											break;
										case oprMul:
											doubleValue *= naiveData;
											break;
										case oprDiv:
											doubleValue /= naiveData;
											break;
									}
									break;
								case DataType.doubleData:
									floatData = getArgDouble(op,dram);
									switch(opr) {
										case oprAdd:
											doubleValue += floatData;
											break;
										case oprSub:
											doubleValue -= floatData;
											break;
										case oprMul:
											doubleValue *= floatData;
											break;
										case oprDiv:
											doubleValue /= floatData;
											break;
									}
									break;
								case DataType.stringData:
									strValue = getArgString(op,dram);
									switch(opr) {
										case oprAdd:
										case oprMul:
											stringValue = doubleValue.ToString()+strValue;
											break;
									}
									calcType = DataType.stringData;
									break;
								case DataType.varData:
									varIxInt = getArgVarIx(op);
									ix = dram[varIxInt].VarType;
									switch(ix) {
										case DataType.intData:
											naiveData = dram[varIxInt].GetInteger();
											switch(opr) {
												case oprAdd:
													doubleValue += naiveData;
													break;
												case oprSub:
													doubleValue -= naiveData;
													break;
												case oprMul:
													doubleValue *= naiveData;
													break;
												case oprDiv:
													doubleValue /= naiveData;
													break;
											}
											break;
										case DataType.doubleData:
											floatData = dram[varIxInt].GetDouble();
											switch(opr) {
												case oprAdd:
													doubleValue += floatData;
													break;
												case oprSub:
													doubleValue -= floatData;
													break;
												case oprMul:
													doubleValue *= floatData;
													break;
												case oprDiv:
													doubleValue /= floatData;
													break;
											}
											break;
										case DataType.stringData:
											strValue = dram[varIxInt].GetString();
											switch(opr) {
												case oprAdd:
												case oprMul:
													stringValue = doubleValue.ToString()+strValue;
													break;
											}
											calcType = DataType.stringData;
											break;
									}
									break;
								case DataType.none:
									working = false;
									break;
							}
							break;

						case DataType.stringData:
							// Once the result is text, integers, doubles and strings are all
							// appended through getArgString for add and mul. "a", 1, 2.5 therefore
							// gives "a12.5", while sub and div add nothing.
							switch (getArgType(op)) {
								case DataType.intData:
								case DataType.doubleData:
								case DataType.stringData:
									strValue = getArgString(op,dram);
									switch(opr) {
										case oprAdd:
										case oprMul:
											stringValue += strValue;
											break;
									}
									break;
								case DataType.varData:
									varIxInt = getArgVarIx(op);
									// The variable's text is fetched before its type is checked.
									// It is appended only when the variable holds an integer,
									// double or string.
									strValue = dram[varIxInt].GetString();
									switch(dram[varIxInt].VarType) {
										case DataType.intData:
										case DataType.doubleData:
										case DataType.stringData:
											switch(opr) {
												case oprAdd:
												case oprMul:
													stringValue += strValue;
													break;
											}
											break;
									}
									break;
								case DataType.none:
									working = false;
									break;
							}
							break;

							case DataType.colorBufferData:
							switch (getArgType(op)) {
								case DataType.intData:
									// With a buffer accumulator, numbers go through AddInteger,
									// with sub passing the negated value. Doubles are truncated
									// first: add 2.7 adds 2, and sub 2.7 adds -2. mul and div have
									// no effect.
									naiveInt = getArgInteger(op,dram);
									switch(opr) {
										case oprAdd:
											cBufferValue.AddInteger(naiveInt);
											break;
										case oprSub:
											cBufferValue.AddInteger(-naiveInt);
											break;
										case oprMul:
											break;
										case oprDiv:
											break;
									}
									break;
								case DataType.doubleData:
									naiveFloat = getArgDouble(op,dram);
									switch(opr) {
										case oprAdd:
											cBufferValue.AddInteger((int)naiveFloat);
											break;
										case oprSub:
											cBufferValue.AddInteger(-(int)naiveFloat);
											break;
										case oprMul:
											break;
										case oprDiv:
											break;
									}
									break;
								case DataType.colorBufferData:
									colorBufferData = getArgColorBuffer(op,dram);
									switch(opr) {
										case oprAdd:
											// A second buffer is combined through AddImage or
											// SubImage on its bmp, and the accumulator is changed
											// in place.
											cBufferValue.AddImage(colorBufferData.bmp);
											break;
										case oprSub:
											cBufferValue.SubImage(colorBufferData.bmp);
											break;
										case oprMul:
											break;
										case oprDiv:
											break;
									}

									break;
								case DataType.varData:
									varIxInt = getArgVarIx(op);
									switch(dram[varIxInt].VarType) {
										case DataType.intData:
											naiveInt = dram[varIxInt].GetInteger();
											switch(opr) {
												case oprAdd:
													cBufferValue.AddInteger(naiveInt);
													break;
												case oprSub:
													cBufferValue.AddInteger(-naiveInt);
													break;
												case oprMul:
													break;
												case oprDiv:
													break;
											}
											break;
										case DataType.doubleData:
											naiveFloat = dram[varIxInt].GetDouble();
											switch(opr) {
												case oprAdd:
													cBufferValue.AddInteger((int)naiveFloat);
													break;
												case oprSub:
													cBufferValue.AddInteger(-(int)naiveFloat);
													break;
												case oprMul:
													break;
												case oprDiv:
													break;
											}
											break;
										case DataType.colorBufferData:
											colorBufferData = dram[varIxInt].GetBitmap();
											switch(opr) {
												case oprAdd:
													cBufferValue.AddImage(colorBufferData.bmp);
													break;
												case oprSub:
													cBufferValue.SubImage(colorBufferData.bmp);
													break;
												case oprMul:
													break;
												case oprDiv:
													break;
											}
											break;
										case DataType.stringData:
											break;
									}
									break;
								case DataType.none:
									working = false;
									break;
							}
							break;
					case -1:
						switch (getArgType(op)) {
							case DataType.intData:
								// This branch reads argument 1 by a fixed index, so on the pass
								// with op = 1 it seeds the accumulator from the second argument.
								// For sub over a variable holding a boolean, 10 and 3, the result
								// is 10 - 3 = 7.
								intValue = getArgInteger(1,dram);
								calcType = DataType.intData;
								break;
							case DataType.doubleData:
								doubleValue = getArgDouble(1,dram);
								calcType = DataType.doubleData;
								break;
							case DataType.stringData:
								stringValue = getArgString(1,dram);
								calcType = DataType.stringData;
								break;
							case DataType.varData:
								varIxInt = getArgVarIx(1);
								ix = dram[varIxInt].VarType;
								switch(ix) {
									case DataType.intData:
										intValue = dram[varIxInt].GetInteger();
										calcType = DataType.intData;
										break;
									case DataType.doubleData:
										doubleValue = dram[varIxInt].GetDouble();
										calcType = DataType.doubleData;
										break;
									case DataType.stringData:
										stringValue = dram[varIxInt].GetString();
										calcType = DataType.stringData;
										break;
								}
								break;
							case DataType.none:
								working = false;
								break;
						}
						break;
					default:
						working = false;
						break;
				}
				}
				// clear stack
				dropToAnchor();
				// push result
				switch(calcType) {
					// The dropToAnchor call above has removed the arguments and the frame's
					// anchor, so the result lands in the anchor's slot. An anchor at 4 followed by
					// two arguments leaves the result at slot 4.
					case DataType.intData:
						pushInteger(intValue);
						break;
					case DataType.doubleData:
						pushDouble(doubleValue);
						break;
					case DataType.stringData:
						pushString(stringValue);
						break;
					case DataType.colorBufferData:
						pushColorBuffer(cBufferValue);
						break;
					default:
						// An unsupported result type still leaves one value in the frame's place,
						// the text "Illegal data type.", alongside the false return.
						pushString("Illegal data type.");
						return false;
				}
				return true;
			}
			// add
			public bool add(FullWord dram) {
				// Each wrapper expects the caller to have pushed an anchor and the operands; on
				// return they are replaced by one result.
				return operate(oprAdd,dram);
			}

			// sub
			public bool sub(FullWord dram) {
				return operate(oprSub,dram);
			}

			// mul
			public bool mul(FullWord dram) {
				return operate(oprMul,dram);
			}

			// div
			public bool divide(FullWord dram) {
				return operate(oprDiv,dram);
			}
			/// <summary>
			/// Negates the first argument when it is an integer, a double, or a variable holding
			/// either. On success the frame is replaced by the negated value of the same type, and
			/// any further arguments are dropped with it. Any other type returns false without
			/// dropping the frame or pushing anything.
			/// </summary>
			public bool muinus(FullWord dram) {
				int	ix;

				ix = getFirstArgType("muinus");

				int intData;
				double doubleData;
				int varIxInt;

				switch(ix) {
					case DataType.intData:
						intData = getArgInteger(0,dram);
						// The value is read before the drop, because afterwards the argument slots
						// lie above sp and the next push overwrites them.
						dropToAnchor();
						pushInteger(-intData);
						break;
					case DataType.doubleData:
						doubleData = getArgDouble(0,dram);
						dropToAnchor();
						pushDouble(-doubleData);
						break;
					case DataType.varData:
						varIxInt = getArgVarIx(0);
						ix = dram[varIxInt].VarType;
						switch(ix) {
							case DataType.intData:
								intData = dram[varIxInt].GetInteger();
								dropToAnchor();
								pushInteger(-intData);
								break;
							case DataType.doubleData:
								doubleData = dram[varIxInt].GetDouble();
								dropToAnchor();
								pushDouble(-doubleData);
								break;
							case DataType.stringData:
							default:
								return false;
						}
						break;
					default:
						return false;
				}
				return true;
			}

			// compare

			private void compareValueClear() {

					// Resets both operands to integer zero, and the line below marks the
					// comparison as normal. Each public comparison calls this first because these
					// fields are shared between calls.
					compareIntValue1 = 0;
					compareDoubleValue1 = 0;
					compareDateTimeValue1 = DateTime.MinValue;
					compareStringValue1 = "";
					compareTypeMode1 = DataType.intData;

					compareIntValue2 = 0;
					compareDoubleValue2 = 0;
					compareDateTimeValue2 = DateTime.MinValue;
					compareStringValue2 = "";
					compareTypeMode2 = DataType.intData;

				compareNormaly = true;
			}

			private bool compareValueGet1st(int vt,FullWord dram) {

				// Loads argument 0, whose type vt comes from getFirstArgType, into the operand 1
				// fields and records its kind, resolving variables through dram. It returns false
				// for types other than integer, double, string and date-time, leaving the operand
				// at its cleared value.
				bool norm=true;
				int ivt,varIxInt;

				switch(vt) {
					case DataType.intData:
						compareIntValue1 = getArgInteger(0,dram);
						compareTypeMode1 = DataType.intData;
						break;
					case DataType.doubleData:
						compareDoubleValue1 = getArgDouble(0,dram);
						compareTypeMode1 = DataType.doubleData;
						break;
					case DataType.stringData:
						compareStringValue1 = getArgString(0,dram);
						compareTypeMode1 = DataType.stringData;
						break;
					case DataType.timeData:
						compareDateTimeValue1 = getArgDateTime(0,dram);
						compareTypeMode1 = DataType.timeData;
						break;
					case DataType.varData:
						varIxInt = getArgVarIx(0);
						ivt = dram[varIxInt].VarType;
						switch(ivt) {
							case DataType.intData:
								compareIntValue1 = dram[varIxInt].GetInteger();
								compareTypeMode1 = DataType.intData;
								break;
							case DataType.doubleData:
								compareDoubleValue1 = dram[varIxInt].GetDouble();
								compareTypeMode1 = DataType.doubleData;
								break;
							case DataType.stringData:
								compareStringValue1 = dram[varIxInt].GetString();
								compareTypeMode1 = DataType.stringData;
								break;
							case DataType.timeData:
								compareDateTimeValue1 = dram[varIxInt].GetDateTime();
								compareTypeMode1 = DataType.timeData;
								break;
							default:
								norm = false;
								break;
						}
						break;
					default:
						norm = false;
						break;
				}
				return norm;
			}
			private bool compareValueGet2nd(int vt,FullWord dram) {

				// Same as compareValueGet1st, but for argument 1. Its type comes from
				// getArgType(1), which reads DataType.none when only one argument was pushed, so
				// that case returns false.
				bool norm=true;
				int ivt,varIxInt;

				switch(vt) {
					case DataType.intData:
						compareIntValue2 = getArgInteger(1,dram);
						compareTypeMode2 = DataType.intData;
						break;
					case DataType.doubleData:
						compareDoubleValue2 = getArgDouble(1,dram);
						compareTypeMode2 = DataType.doubleData;
						break;
					case DataType.stringData:
						compareStringValue2 = getArgString(1,dram);
						compareTypeMode2 = DataType.stringData;
						break;
					case DataType.timeData:
						compareDateTimeValue2 = getArgDateTime(1,dram);
						compareTypeMode2 = DataType.timeData;
						break;
					case DataType.varData:
						varIxInt = getArgVarIx(1);
						ivt = dram[varIxInt].VarType;
						switch(ivt) {
							case DataType.intData:
								compareIntValue2 = dram[varIxInt].GetInteger();
								compareTypeMode2 = DataType.intData;
								break;
							case DataType.doubleData:
								compareDoubleValue2 = dram[varIxInt].GetDouble();
								compareTypeMode2 = DataType.doubleData;
								break;
							case DataType.stringData:
								compareStringValue2 = dram[varIxInt].GetString();
								compareTypeMode2 = DataType.stringData;
								break;
							case DataType.timeData:
								compareDateTimeValue2 = dram[varIxInt].GetDateTime();
								compareTypeMode2 = DataType.timeData;
								break;
							default:
								norm = false;
								break;
						}
						break;
					default:
						norm = false;
						break;
				}
				return norm;
			}
			private bool compareCompare(int compMode) {
				int intComp;
				bool ans=false;



				// Chooses the test from the pair of operand kinds. Numbers against numbers compare
				// numerically, and a number against a string compares the number's text using
				// string.CompareTo. Date-times compare only with date-times; any date-time mixed
				// with another kind gives false and clears compareNormaly.
				switch(compareTypeMode1) {
					case DataType.intData:
						switch(compareTypeMode2) {
							case DataType.intData:
								switch(compMode) {
									case compareGT:
										ans = compareIntValue1 > compareIntValue2;
										break;
									case compareGE:
										ans = compareIntValue1 >= compareIntValue2;
										break;
									case compareLT:
										ans = compareIntValue1 < compareIntValue2;
										break;
									case compareLE:
										ans = compareIntValue1 <= compareIntValue2;
										break;
									case compareEQ:
										ans = compareIntValue1 == compareIntValue2;
										break;
									case compareNE:
										ans = compareIntValue1 != compareIntValue2;
										break;
								}
								break;
							case DataType.doubleData:
								switch(compMode) {
									case compareGT:
										// Integer against double promotes the integer, so 3 EQ 3.0
										// is true.
										ans = compareIntValue1 > compareDoubleValue2;
										break;
									case compareGE:
										ans = compareIntValue1 >= compareDoubleValue2;
										break;
									case compareLT:
										ans = compareIntValue1 < compareDoubleValue2;
										break;
									case compareLE:
										ans = compareIntValue1 <= compareDoubleValue2;
										break;
									case compareEQ:
										ans = compareIntValue1 == compareDoubleValue2;
										break;
									case compareNE:
										ans = compareIntValue1 != compareDoubleValue2;
										break;
								}
								break;
							case DataType.stringData:
								// This is a text comparison, not a numeric one: 10 against "9"
								// compares "10" with "9". "10" sorts first, so 10 GT "9" is false.
								// string.CompareTo uses the current culture's ordering.
								intComp = compareIntValue1.ToString().CompareTo(compareStringValue2);
								switch(compMode) {
									case compareGT:
										ans = intComp > 0;
										break;
									case compareGE:
										ans = intComp >= 0;
										break;
									case compareLT:
										ans = intComp < 0;
										break;
									case compareLE:
										ans = intComp <= 0;
										break;
									case compareEQ:
										ans = intComp == 0;
										break;
									case compareNE:
										ans = intComp != 0;
										break;
								}
								break;
							case DataType.timeData:
								ans = false;
								compareNormaly = false;
								break;
						}
						break;
					case DataType.stringData:
						switch(compareTypeMode2) {
							case DataType.intData:
								intComp = compareStringValue1.CompareTo(compareIntValue2.ToString());
								switch(compMode) {
									case compareGT:
										ans = intComp > 0;
										break;
									case compareGE:
										ans = intComp >= 0;
										break;
									case compareLT:
										ans = intComp < 0;
										break;
									case compareLE:
										ans = intComp <= 0;
										break;
									case compareEQ:
										ans = intComp == 0;
										break;
									case compareNE:
										ans = intComp != 0;
										break;
								}
								break;
							case DataType.doubleData:
								// Double formatting follows the current culture, so "1.5" against
								// 1.5 can be unequal where the decimal separator is a comma.
								intComp = compareStringValue1.CompareTo(compareDoubleValue2.ToString());
								switch(compMode) {
									case compareGT:
										ans = intComp > 0;
										break;
									case compareGE:
										ans = intComp >= 0;
										break;
									case compareLT:
										ans = intComp < 0;
										break;
									case compareLE:
										ans = intComp <= 0;
										break;
									case compareEQ:
										ans = intComp == 0;
										break;
									case compareNE:
										ans = intComp != 0;
										break;
								}
								break;
							case DataType.stringData:
								intComp = compareStringValue1.CompareTo(compareStringValue2);
								switch(compMode) {
									case compareGT:
										ans = intComp > 0;
										break;
									case compareGE:
										ans = intComp >= 0;
										break;
									case compareLT:
										ans = intComp < 0;
										break;
									case compareLE:
										ans = intComp <= 0;
										break;
									case compareEQ:
										ans = intComp == 0;
										break;
									case compareNE:
										ans = intComp != 0;
										break;
								}
								break;
							case DataType.timeData:
								ans = false;
								compareNormaly = false;
								break;
						}
						break;
					case DataType.doubleData:
						switch(compareTypeMode2) {
							case DataType.intData:
								switch(compMode) {
									case compareGT:
										ans = compareDoubleValue1 > compareIntValue2;
										break;
									case compareGE:
										ans = compareDoubleValue1 >= compareIntValue2;
										break;
									case compareLT:
										ans = compareDoubleValue1 < compareIntValue2;
										break;
									case compareLE:
										ans = compareDoubleValue1 <= compareIntValue2;
										break;
									case compareEQ:
										ans = compareDoubleValue1 == compareIntValue2;
										break;
									case compareNE:
										ans = compareDoubleValue1 != compareIntValue2;
										break;
								}
								break;
							case DataType.doubleData:
								switch(compMode) {
									case compareGT:
										ans = compareDoubleValue1 > compareDoubleValue2;
										break;
									case compareGE:
										ans = compareDoubleValue1 >= compareDoubleValue2;
										break;
									case compareLT:
										ans = compareDoubleValue1 < compareDoubleValue2;
										break;
									case compareLE:
										ans = compareDoubleValue1 <= compareDoubleValue2;
										break;
									case compareEQ:
										ans = compareDoubleValue1 == compareDoubleValue2;
										break;
									case compareNE:
										ans = compareDoubleValue1 != compareDoubleValue2;
										break;
								}
								break;
							case DataType.stringData:
								intComp = compareDoubleValue1.ToString().CompareTo(compareStringValue2);
								switch(compMode) {
									case compareGT:
										ans = intComp > 0;
										break;
									case compareGE:
										ans = intComp >= 0;
										break;
									case compareLT:
										ans = intComp < 0;
										break;
									case compareLE:
										ans = intComp <= 0;
										break;
									case compareEQ:
										ans = intComp == 0;
										break;
									case compareNE:
										ans = intComp != 0;
										break;
								}
								break;
							case DataType.timeData:
								ans = false;
								compareNormaly = false;
								break;
						}
						break;
					// Date-times compare only with date-times; the three mixed pairs give false
					// and mark the result abnormal.
					case DataType.timeData:
						switch(compareTypeMode2) {
							case DataType.intData:
								ans = false;
								compareNormaly = false;
								break;
							case DataType.doubleData:
								ans = false;
								compareNormaly = false;
								break;
							case DataType.stringData:
								ans = false;
								compareNormaly = false;
								break;
							case DataType.timeData:
								switch(compMode) {
									case compareGT:
										ans = compareDateTimeValue1 > compareDateTimeValue2;
										break;
									case compareGE:
										ans = compareDateTimeValue1 >= compareDateTimeValue2;
										break;
									case compareLT:
										ans = compareDateTimeValue1 < compareDateTimeValue2;
										break;
									case compareLE:
										ans = compareDateTimeValue1 <= compareDateTimeValue2;
										break;
									case compareEQ:
										ans = compareDateTimeValue1 == compareDateTimeValue2;
										break;
									case compareNE:
										ans = compareDateTimeValue1 != compareDateTimeValue2;
										break;
								}
								break;
						}
						break;
				}
				return ans;
			}
			/// <summary>
			/// Flow shared by all six comparisons: clear, scan in mode 2, load arguments 0 and 1,
			/// test, drop the frame, push a boolean. If either argument cannot be loaded, it
			/// returns false at once, leaving the frame and its anchor on the stack with no result.
			/// A date-time mixed with another kind instead pushes false and also returns false.
			/// </summary>
			public bool gt(FullWord dram) {
				bool norm=true;
				bool ans;
				int kindTypeArg0;

				compareValueClear();
				kindTypeArg0 = getFirstArgType("GT");
				norm = compareValueGet1st(kindTypeArg0,dram);
				// getArgType(1) runs after the mode 2 scan, so it refers to the second argument
				// pushed. The &= operator does not short-circuit, so this load runs even after the
				// first one has failed.
				norm &= compareValueGet2nd(getArgType(1),dram);
				if(!norm) return norm;
				// 1 is compareGT; arguments past the second are never read, but they are dropped
				// with the frame.
				ans = compareCompare(1);
				dropToAnchor();
				norm &= compareNormaly;
				if(ans) pushBoolean(true); else pushBoolean(false);
				return norm;
			}
			// LT
			public bool lt(FullWord dram) {
				bool norm=true;
				bool ans;
				int kindTypeArg0;

				compareValueClear();
				kindTypeArg0 = getFirstArgType("LT");
				norm = compareValueGet1st(kindTypeArg0,dram);
				norm &= compareValueGet2nd(getArgType(1),dram);
				if(!norm) return norm;
				// Same flow as gt, with 2 for compareLT.
				ans = compareCompare(2);
				dropToAnchor();
				norm &= compareNormaly;
				if(ans) pushBoolean(true); else pushBoolean(false);
				return norm;
			}
			// geq
			public bool ge(FullWord dram) {
				bool norm=true;
				bool ans;
				int kindTypeArg0;
				compareValueClear();
				kindTypeArg0 = getFirstArgType("GE");
				norm = compareValueGet1st(kindTypeArg0,dram);
				norm &= compareValueGet2nd(getArgType(1),dram);
				if(!norm) return norm;
				// Same flow as gt, with 3 for compareGE.
				ans = compareCompare(3);
				dropToAnchor();
				norm &= compareNormaly;
				if(ans) pushBoolean(true); else pushBoolean(false);
				return norm;
			}
			// leq
			public bool le(FullWord dram) {
				bool norm=true;
				bool ans;
				int kindTypeArg0;

				compareValueClear();
				kindTypeArg0 = getFirstArgType("LE");
				norm = compareValueGet1st(kindTypeArg0,dram);
				norm &= compareValueGet2nd(getArgType(1),dram);
				if(!norm) return norm;
				// Same flow as gt, with 4 for compareLE.
				ans = compareCompare(4);
				dropToAnchor();
				norm &= compareNormaly;
				if(ans) pushBoolean(true); else pushBoolean(false);
				return norm;
			}
			// eq
			public bool eq(FullWord dram) {
				bool norm=true;
				bool ans;
				int kindTypeArg0;

				compareValueClear();
				kindTypeArg0 = getFirstArgType("EQ");
				norm = compareValueGet1st(kindTypeArg0,dram);
				norm &= compareValueGet2nd(getArgType(1),dram);
				if(!norm) return norm;
				// Same flow as gt, with 5 for compareEQ.
				ans = compareCompare(5);
				dropToAnchor();
				norm &= compareNormaly;
				if(ans) pushBoolean(true); else pushBoolean(false);
				return norm;
			}
			// neq
			public bool ne(FullWord dram) {
				bool norm=true;
				bool ans;
				int kindTypeArg0;

				compareValueClear();
				kindTypeArg0 = getFirstArgType("NE");
				norm = compareValueGet1st(kindTypeArg0,dram);
				norm &= compareValueGet2nd(getArgType(1),dram);
				if(!norm) return norm;
				// Same flow as gt, with 6 for compareNE.
				ans = compareCompare(6);
				dropToAnchor();
				norm &= compareNormaly;
				if(ans) pushBoolean(true); else pushBoolean(false);
				return norm;
			}
			// rangeSharp '..'
			public void rangeSharp(FullWord dram) {

				// Builds a range from two integers, each a literal or a variable holding an
				// integer, and replaces the frame with it. 5 and 3 push a range with startCount 5,
				// endCount 8 and seqMode 0. Any other argument type returns at once, leaving the
				// frame on the stack, pushing nothing and setting no flag.
				int kindTypeArg0;
				int iv,Nv;
				int varIxInt;

				kindTypeArg0 = getFirstArgType("#");

				switch(kindTypeArg0) {
					case DataType.intData:
						iv = getArgInteger(0,dram);
						break;
					case DataType.varData:
						varIxInt = getArgVarIx(0);
						kindTypeArg0 = dram[varIxInt].VarType;
						// A variable counts only while it holds an integer; a double variable is
						// refused rather than truncated.
						if(kindTypeArg0!=DataType.intData) return;
						iv = dram[varIxInt].GetInteger();
						break;
					default:
						return;
				}
				kindTypeArg0 = getArgType(1);
				switch(kindTypeArg0) {
					case DataType.intData:
						Nv = getArgInteger(1,dram);
						break;
					case DataType.varData:
						varIxInt = getArgVarIx(1);
						kindTypeArg0 = dram[varIxInt].VarType;
						if(kindTypeArg0!=DataType.intData) return;
						Nv = dram[varIxInt].GetInteger();
						break;
					default:
						return;
				}
				// Both values were read before this drop, because dropToAnchor frees their slots
				// for the range push that follows.
				dropToAnchor();
				pushRange(iv,Nv,0);
			}

	}
}

/*
 * Represents one table entry of the interpreter: a name, a type code, the name of its owning
 * component, a lock flag and a payload object whose class depends on the type. The constructor and
 * FixType create an empty payload for the type. The VarSet overloads store values and the Get
 * methods read them back, with a fallback value for other types. Every VarSet refuses to write
 * while FixedConst is true; otherwise it sets the lock from its vLocked argument and returns a
 * DataType result code. Dispose releases an image buffer and drops the payload when FullWord
 * clears a slot.
 */
using System;
using System.Drawing;

namespace FXKernel
{
	/// <summary>
	/// 変数および諸データを記述する(SSymbol)
	/// </summary>
	public class SSymbol
	{
		string myWord;
		int myDefinedType;
		int  myVarType;
		/// <summary>
		/// Lock checked by every VarSet; once it is true, writes are rejected until code clears
		/// this field directly, as FullWord.UpdateUserFunction does.
		/// </summary>
		public bool FixedConst;
		/// <summary>
		/// FullWord.Forget removes entries by this string; built-ins carry "System" and frame slots
		/// "(local)".
		/// </summary>
		public string componentName; // このデータ領域が定義されている所属を明示
		/// <summary>
		/// Its class follows myVarType. It is null for types assignObject does not handle, such as
		/// kMEMORY and kBITMAP, until a VarSet overload stores an object.
		/// </summary>
		object obj;
		/// <summary>
		/// Written only by VarSet(int) on system-function symbols; GetInteger reads the payload,
		/// not this field.
		/// </summary>
		int  intValue;
		public SSymbol Next;  // リンク構造
		/// <summary>
		/// Starts unlocked with an empty payload made for vType.
		/// </summary>
		public SSymbol(string word, int vType, string componentName) {
			myWord=word;
			myVarType=vType;
			this.componentName=componentName;
			FixedConst=false;
			assignObject(vType);
		}

		/// <summary>
		/// Changes the type and builds a fresh empty payload, so any previous value is dropped; for
		/// a type with no case in assignObject, the previous payload object is kept as it was.
		/// </summary>
		public void FixType(int vType) {
			myVarType=vType;
			assignObject(vType);
		}

		/// <summary>
		/// Creates the default payload for the type code; codes without a case leave obj untouched.
		/// </summary>
		void assignObject(int vType) {
			switch (vType) {
			case DataType.kINTVAL:
				obj=new DataOfInteger();
				break;
			case DataType.kDOUBLEVAL:
				obj=new DataOfDouble();
				break;
			case DataType.kSTRING:
				obj=new DataOfString();
				break;
			case DataType.kDATETIME:
				obj=new DataOfDateTime();
				break;
			case DataType.kVARPTR:
				obj=new DataOfVarPtr();
				break;
			case DataType.kBUFFER:
				obj=new ColorBuffer();
				break;
			case DataType.kCOLOR:
				obj=new DataOfColor();
				break;
			case DataType.kCELL:
				obj=new DataOfCell();
				break;
			case DataType.kBOOL:
				obj=new DataOfBoolean();
				break;
			case DataType.kSYSTEMFUNCTION:
				obj=new DataOfSystemFunction();
				break;
			case DataType.kUSERFUNCTION:
				obj=new DataOfUserFunction();
				break;
			case DataType.kFORM:
				obj=new DataOfForm();
				break;
			case DataType.kCONTROL:
				obj=new DataOfControl();
				break;
			case DataType.kGENERATOR:
				obj=new DataOfGenerator();
				break;
			case DataType.kRANGE:
				obj=new DataOfRange();
				break;
			default:
				break;
			}
		}
		/// <summary>
		/// Only a kBUFFER payload has its ColorBuffer disposed; for every type the payload
		/// reference is then dropped, while name, type and lock stay as they were.
		/// </summary>
		public void Dispose() {
			switch (myVarType) {
			case DataType.kINTVAL:
				break;
			case DataType.kDOUBLEVAL:
				break;
			case DataType.kSTRING:
				break;
			case DataType.kDATETIME:
				break;
			case DataType.kVARPTR:
				break;
			case DataType.kBUFFER:
				((ColorBuffer)obj).Dispose();
				break;
			case DataType.kCOLOR:
				break;
			case DataType.kCELL:
				break;
			case DataType.kSYSTEMFUNCTION:
				break;
			case DataType.kUSERFUNCTION:
				break;
			case DataType.kBOOL:
				break;
			case DataType.kFORM:
				break;
			case DataType.kCONTROL:
				break;
			case DataType.kGENERATOR:
				break;
			default:
				break;
			}
			obj=null;
		}
		public string VariableName {
			get { return(myWord) ; }
		}
		/// <summary>
		/// The setter changes only the code and leaves the payload as it is, unlike FixType.
		/// </summary>
		public int VarType {
			get { return(myVarType) ; }
			set { myVarType=value; }
		}

		/// <summary>
		/// Stores an integer, and converts for double and string symbols by delegating to the
		/// matching overload. For a system-function symbol the number goes to the intValue field,
		/// not the payload. The lock is set before the type test, so a call that ends in
		/// ResultTypeError still applies vLocked.
		/// </summary>
		public int VarSet(int n, bool vLocked) {
			if (FixedConst) return(DataType.ResultFixedConstAssigned); // 変更リジェクト
			else {
				FixedConst=vLocked;
				if (myVarType==DataType.kINTVAL) {
					((DataOfInteger)obj).intValue=n;
					return(DataType.ResultOK);
				}
				else if (myVarType==DataType.kDOUBLEVAL) {
					// Cleared so the delegated call is not refused by the lock just set; that call
					// applies vLocked again.
					FixedConst=false; // 転送先で固定する
					return(VarSet((double)n,vLocked));
				}
				else if (myVarType==DataType.kSTRING) {
					// A string symbol given 42 with vLocked true ends up holding "42" and locked.
					FixedConst=false; // 転送先で固定する
					return(VarSet(n.ToString(),vLocked));
				}
				else if (myVarType==DataType.kSYSTEMFUNCTION) {
					intValue=n;
					return(DataType.ResultOK);
				}
				else {
					return(DataType.ResultTypeError);
				}
			}
		}
		public int VarSet(double dn, bool vLocked) {
			if (FixedConst) return(DataType.ResultFixedConstAssigned); // 変更リジェクト
			else {
				FixedConst=vLocked;
				if (myVarType==DataType.kDOUBLEVAL) {
					((DataOfDouble)obj).doubleValue=dn;
					return(DataType.ResultOK);
				}
				else if (myVarType==DataType.kSTRING) {
					FixedConst=false; // 転送先で固定する
					return(VarSet(dn.ToString(),vLocked));
				}
				else if (myVarType==DataType.kINTVAL) {  // 整数と倍精度の混在セットは整数に丸めて
					FixedConst=false; // 転送先で固定する
					// Convert.ToInt32 rounds to the nearest integer with halves going to the even
					// one, so 2.5 stores 2 and 3.5 stores 4; a value outside the int range throws
					// OverflowException.
					return(VarSet(Convert.ToInt32(dn),vLocked));
				}
				else {
					return(DataType.ResultTypeError);
				}
			}
		}
		/// <summary>
		/// For form and control symbols the string is stored as their name rather than as a value.
		/// </summary>
		public int VarSet(string str, bool vLocked) {
			if (FixedConst) return(DataType.ResultFixedConstAssigned); // 変更リジェクト
			else {
				FixedConst=vLocked;
				if (myVarType==DataType.kSTRING) {
					((DataOfString)obj).stringValue=str;
					return(DataType.ResultOK);
				}
				else if (myVarType==DataType.kFORM) { // フォーム名の設定
					((DataOfForm)obj).formName=str;
					return(DataType.ResultOK);
				}
				else if (myVarType==DataType.kCONTROL) { // コントロール名の設定
					((DataOfControl)obj).controlName=str;
					return(DataType.ResultOK);
				}
				else {
					return(DataType.ResultTypeError);
				}
			}
		}
		public int VarSet(bool b, bool vLocked) {
			if (FixedConst) return(DataType.ResultFixedConstAssigned); // 変更リジェクト
			else {
				FixedConst=vLocked;
				if (myVarType==DataType.kBOOL) {
					((DataOfBoolean)obj).boolValue=b;
					return(DataType.ResultOK);
				}
				else {
					return(DataType.ResultTypeError);
				}
			}
		}
		/// <summary>
		/// With refflg true the symbol stores cb itself, so both variables then share one buffer;
		/// with false it stores a new ColorBuffer built from cb.
		/// </summary>
		public int VarSet(ColorBuffer cb, bool vLocked, bool refflg) {
			if (FixedConst) return(DataType.ResultFixedConstAssigned); // 変更リジェクト
			else {
				FixedConst=vLocked;
				if (myVarType==DataType.kBUFFER) {
					if (refflg) obj=cb; // 変数の代入なら、参照渡し
					else obj=new ColorBuffer(cb); // 関数の戻り値なら実体化
					return(DataType.ResultOK);
				}
				else {
					return(DataType.ResultTypeError);
				}
			}
		}
		public int VarSet(MonoBitmap mbmp, bool vLocked) {
			if (FixedConst) return(DataType.ResultFixedConstAssigned); // 変更リジェクト
			else {
				FixedConst=vLocked;
				if (myVarType==DataType.kBITMAP) {
					obj=mbmp;
					return(DataType.ResultOK);
				}
				else {
					return(DataType.ResultTypeError);
				}
			}
		}
		public int VarSet(DateTime dt, bool vLocked) {
			if (FixedConst) return(DataType.ResultFixedConstAssigned); // 変更リジェクト
			else {
				FixedConst=vLocked;
				if (myVarType==DataType.kDATETIME) {
					((DataOfDateTime)obj).dateTimeValue=dt;
					return(DataType.ResultOK);
				}
				else {
					return(DataType.ResultTypeError);
				}
			}
		}
		public int VarSet(Color cc, bool vLocked) {
			if (FixedConst) return(DataType.ResultFixedConstAssigned); // 変更リジェクト
			else {
				FixedConst=vLocked;
				if (myVarType==DataType.kCOLOR) {
					((DataOfColor)obj).colorValue=cc;
					return(DataType.ResultOK);
				}
				else {
					return(DataType.ResultTypeError);
				}
			}
		}
		/// <summary>
		/// Each component is clamped to 0..255 before Color.FromArgb, which takes red, green and
		/// blue in that order and gives full opacity. Arguments 300, -5 and 128 for blue, green and
		/// red store red 128, green 0 and blue 255.
		/// </summary>
		public int VarSet(int blue, int green, int red, bool vLocked) {//Dataofcolorをセットする
			if (FixedConst) return(DataType.ResultFixedConstAssigned); // 変更リジェクト
			else {
				FixedConst=vLocked;
				if (myVarType==DataType.kCOLOR) {
					if (blue<0) blue=0;
					if (blue>255) blue=255;
					if (green<0) green=0;
					if (green>255) green=255;
					if (red<0) red=0;
					if (red>255) red=255;
					((DataOfColor)obj).colorValue=Color.FromArgb(red, green, blue);
					return(DataType.ResultOK);
				}
				else {
					return(DataType.ResultTypeError);
				}
			}
		}
		/// <summary>
		/// Copies the four fields into the symbol's own payload, so the caller's record object is
		/// not kept.
		/// </summary>
		public int VarSet(DataOfSystemFunction fnc, bool vLocked) {//DataofSystemfunctionをセットする
			if (FixedConst) return(DataType.ResultFixedConstAssigned); // 変更リジェクト
			else {
				FixedConst=vLocked;
				if (myVarType==DataType.kSYSTEMFUNCTION) {
					((DataOfSystemFunction)obj).funcNo=fnc.funcNo;
					((DataOfSystemFunction)obj).returnType=fnc.returnType;
					((DataOfSystemFunction)obj).argc=fnc.argc;
					((DataOfSystemFunction)obj).classType=fnc.classType;
					return(DataType.ResultOK);
				}
				else {
					return(DataType.ResultTypeError);
				}
			}
		}

		/// <summary>
		/// Copies funcNo, returnType and argc into the symbol's own payload.
		/// </summary>
		public int VarSet(DataOfUserFunction fnc, bool vLocked) {//DataofUserfunctionをセットする
			if (FixedConst) return(DataType.ResultFixedConstAssigned); // 変更リジェクト
			else {
				FixedConst=vLocked;
				if (myVarType==DataType.kUSERFUNCTION) {
					((DataOfUserFunction)obj).funcNo=fnc.funcNo;
					((DataOfUserFunction)obj).returnType=fnc.returnType;
					((DataOfUserFunction)obj).argc=fnc.argc;
					return(DataType.ResultOK);
				}
				else {
					return(DataType.ResultTypeError);
				}
			}
		}
		public int VarSet(SSymbol child, SSymbol next, bool vLocked) {
			if (FixedConst) return(DataType.ResultFixedConstAssigned); // 変更リジェクト
			else {
				FixedConst=vLocked;
				if (myVarType==DataType.kCELL) {
					((DataOfCell)obj).child=child;
					((DataOfCell)obj).next=next;
					return(DataType.ResultOK);
				}
				else {
					return(DataType.ResultTypeError);
				}
			}
		}
		/// <summary>
		/// assignObject gives kMEMORY no payload, so the record object itself becomes the payload;
		/// FullWord's frame code reads and changes it through GetHeapManagement.
		/// </summary>
		public int VarSet(DataOfHeapManagement mng, bool vLocked) {
			if (FixedConst) return(DataType.ResultFixedConstAssigned); // 変更リジェクト
			else {
				FixedConst=vLocked;
				if (myVarType==DataType.kMEMORY) {
					obj=mng;
					return(DataType.ResultOK);
				}
				else {
					return(DataType.ResultTypeError);
				}
			}
		}
		/// <summary>
		/// Replaces a generator symbol's payload with a new generator built from the range;
		/// FixedConst is not checked here.
		/// </summary>
		public int Generation(DataOfRange r) {
			if (myVarType==DataType.kGENERATOR) {
				obj=new DataOfGenerator(r);
				return(DataType.ResultOK);
			}
			else return(DataType.ResultTypeError);
		}

		/// <summary>
		/// Doubles are cast to int, which truncates toward zero: 2.9 gives 2 and -2.9 gives -2.
		/// Other types give 0.
		/// </summary>
		public int GetInteger() {
			if (myVarType==DataType.kINTVAL) {
				return(((DataOfInteger)obj).intValue);
			}
			else if (myVarType==DataType.kDOUBLEVAL) {
				return((int)GetDouble());
			}
			else {
				return(0);
			}
		}
		/// <summary>
		/// Integers widen to double; other types give 0.0.
		/// </summary>
		public double GetDouble() {
			if (myVarType==DataType.kDOUBLEVAL) {
				return(((DataOfDouble)obj).doubleValue);
			}
			else if (myVarType==DataType.kINTVAL) {
				return(this.GetInteger()); // 暗黙型変換
			}
			else {
				return(0.0);
			}
		}
		/// <summary>
		/// Numbers are converted with ToString; other types, forms and controls included, give an
		/// empty string.
		/// </summary>
		public string GetString() {
			if (myVarType==DataType.kSTRING) {
				return(((DataOfString)obj).stringValue);
			}
			else if (myVarType==DataType.kINTVAL) { 
				return(this.GetInteger().ToString()); // 暗黙型変換
			}
			else if (myVarType==DataType.kDOUBLEVAL) { 
				return(this.GetDouble().ToString()); // 暗黙型変換
			}
			else {
				return("");
			}
		}
		public string GetFormName() {
			if (myVarType==DataType.kFORM) {
				return(((DataOfForm)obj).formName);
			}
			else {
				return("");
			}
		}
		public string GetControlName() {
			if (myVarType==DataType.kCONTROL) {
				return(((DataOfControl)obj).controlName);
			}
			else {
				return("");
			}
		}
		/// <summary>
		/// A symbol of any other type yields the current local time, not a fixed value.
		/// </summary>
		public DateTime GetDateTime() {
			if (myVarType==DataType.kDATETIME) {
				return(((DataOfDateTime)obj).dateTimeValue);
			}
			else {
				return(DateTime.Now);
			}
		}
		/// <summary>
		/// Returns the stored buffer itself, so changes made through it change the variable; other
		/// types give null.
		/// </summary>
		public ColorBuffer GetBitmap() {
			if (myVarType==DataType.kBUFFER) {
				return((ColorBuffer)obj);
			}
			else {
				return(null);
			}
		}
		public Color GetColor() {
			if (myVarType==DataType.kCOLOR) return(((DataOfColor)obj).colorValue);
			else return(Color.Black);
		}
		/// <summary>
		/// Holds a payload only after VarSet(MonoBitmap); FullWord gives this type to "Unknown"
		/// declarations.
		/// </summary>
		public MonoBitmap GetMonoBitmap() {
			if (myVarType==DataType.kBITMAP) return((MonoBitmap)obj);
			else return(null);
		}
		public bool GetBoolean() {
			if (myVarType==DataType.kBOOL) return(((DataOfBoolean)obj).boolValue);
			else return(false);
		}
		public DataOfSystemFunction GetSystemFunction() {
			if (myVarType==DataType.kSYSTEMFUNCTION) return((DataOfSystemFunction)obj);
			else return(null);
		}
		public DataOfUserFunction GetUserFunction() {
			if (myVarType==DataType.kUSERFUNCTION) return((DataOfUserFunction)obj);
			else return(null);
		}

		public DataOfHeapManagement GetHeapManagement() {
			if (myVarType==DataType.kMEMORY) {
				return((DataOfHeapManagement)obj);
			}
			else {
				return(null);
			}
		}
		public DataOfRange GetRange() {
			if (myVarType==DataType.kRANGE) {
				return((DataOfRange)obj);
			}
			else {
				return(null);
			}
		}
	}
}

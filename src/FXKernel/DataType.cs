/*
 * Integer type codes shared by the data stack and the symbol table, most with several alias names
 * for the same value. Codes 25 to 27 are not types but results that SSymbol.VarSet returns for an
 * assignment. GetTypeName turns a code into a display name by index, and GetTypeCode turns a
 * declared type word into its code.
 */
namespace FXKernel
{
	/// <summary>
	/// データ型の識別コード。スタックの型(DataStackRam)と変数の型(SSymbol)で共通に使う。
	/// </summary>
	public class DataType
	{
		public const int Undef = 0;
		public const int none = Undef;

		public const int Integer = 1;
		public const int intData = Integer;
		public const int kINTVAL = Integer;

		public const int Double = 2;
		public const int doubleData = Double;
		public const int kDOUBLEVAL = Double;

		public const int String = 3;
		public const int stringData = String;
		public const int kSTRING = String;

		public const int Boolean = 4;
		public const int boolData = Boolean;
		public const int kBOOL = Boolean;

		public const int DateTime = 5;
		public const int timeData = DateTime;
		public const int kDATETIME = DateTime;

		public const int Color = 6;
		public const int colorData = Color;
		public const int kCOLOR = Color;

		public const int Bitmap = 7;
		public const int colorBufferData = Bitmap;
		public const int kBUFFER = Bitmap;

		public const int Form = 8;
		public const int formnameData = Form;
		public const int kFORM = Form;

		public const int targetObj = 9;

		public const int Control = 10;
		public const int controlnameData = Control;
		public const int kCONTROL = Control;

		public const int systemObj = 11;

		public const int VarSymbol = 12;
		public const int varData = VarSymbol;

		public const int Any = 13;

		/// <summary>
		/// kBITMAP is 14, separate from Bitmap (7), whose alias is kBUFFER.
		/// </summary>
		public const int MonochroColorBuffer = 14;
		public const int kBITMAP = MonochroColorBuffer;

		public const int Range = 15;
		public const int kGENERATOR = Range;

		public const int rangeTypeData = 16;
		public const int kRANGE = rangeTypeData;

		public const int kVARPTR = 17;
		public const int kCELL = 18;
		public const int kSYSTEMFUNCTION = 19;
		public const int kUSERFUNCTION = 20;
		public const int kMEMORY = 21;
		public const int anchor = 22;
		public const int Void = 23;
		public const int functionData = 24;

		public const int ResultOK = 25;
		public const int ResultTypeError = 26;
		public const int ResultFixedConstAssigned = 27;

		/// <summary>
		/// Indexed by code 0..24, so the order must follow the constants; the result codes 25–27
		/// have no entry.
		/// </summary>
		private static readonly string[] typeNames = {
			"Undef", "Integer", "Double", "String", "Boolean", "DateTime", "Color", "Bitmap",
			"Form", "Target", "Control", "System", "VarSymbol", "Any", "MonochroColorBuffer", "Range",
			"RangeValue", "VarPtr", "Cell", "SystemFunction", "UserFunction", "Memory", "Anchor", "void",
			"Function" };

		public static string GetTypeName(int typeCode)
		{
			// Negative or unlisted codes get "Unknown(n)" instead of an exception.
			if (typeCode < 0 || typeCode >= typeNames.Length) return "Unknown(" + typeCode.ToString() + ")";
			return typeNames[typeCode];
		}

		// 宣言できる型名なら型コード(>0)、未知の語なら -1
		public static int GetTypeCode(string typeName)
		{
			switch (typeName)
			{
				case "Integer": return Integer;
				case "Double": return Double;
				case "String": return String;
				case "Boolean": return Boolean;
				case "DateTime": return DateTime;
				case "Color": return Color;
				case "Bitmap": return Bitmap;
				case "Form": return Form;
				case "Control": return Control;
				case "Range": return Range;
				case "Any": return Any;
				case "void": return Void;
				// "Unknown" yields kBITMAP, whose name is "MonochroColorBuffer", so this word
				// alone does not survive a name→code→name round trip.
				case "Unknown": return kBITMAP;
				default: return -1;
			}
		}
	}
}

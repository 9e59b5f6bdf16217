/*
 * Declares plain holder classes whose public fields other code reads and writes directly. None of
 * them checks its values, and only the heap-bounds holder and the generator holder have
 * constructors that do any work.
 */
using System;
using System.Drawing;

namespace FXKernel
{
	/// <summary>変数(SSymbol)とスタック(DataStackRam)が保持する値の入れ物。</summary>
	public class DataOfInteger
	{
		public int intValue;
	}

	public class DataOfDouble
	{
		public double doubleValue;
	}

	public class DataOfString
	{
		/// <summary>
		/// Starts as an empty string rather than null, so it can be read before anything assigns
		/// it.
		/// </summary>
		public string stringValue = "";
	}

	public class DataOfBoolean
	{
		public bool boolValue;
	}

	public class DataOfDateTime
	{
		public DateTime dateTimeValue;
	}

	public class DataOfColor
	{
		public Color colorValue = Color.Black;
	}

	public class DataOfForm
	{
		public string formName = "";
	}

	public class DataOfControl
	{
		public string controlName = "";
	}

	public class DataOfVarPtr
	{
	}

	public class DataOfCell
	{
		public SSymbol child;
		public SSymbol next;
	}

	public class DataOfSystemFunction
	{
		public int funcNo;
		public int returnType;
		public int argc;
		public int classType;
	}

	public class DataOfUserFunction
	{
		public int funcNo;
		public int returnType;
		public int argc;
		public int classType;
	}

	public class DataOfHeapManagement
	{
		public int heapStart;
		public int heapEnd;

		/// <summary>
		/// Stores both bounds exactly as given; nothing checks that heapStart is not above heapEnd.
		/// </summary>
		public DataOfHeapManagement(int heapStart, int heapEnd)
		{
			this.heapStart = heapStart;
			this.heapEnd = heapEnd;
		}
	}

	public class DataOfRange
	{
		public int startCount;
		public int endCount;
		public int seqMode;
	}

	public class DataOfGenerator
	{
		public DataOfRange range;

		/// <summary>
		/// Gives each generator its own fresh range, so range is non-null after this constructor.
		/// </summary>
		public DataOfGenerator()
		{
			range = new DataOfRange();
		}

		/// <summary>
		/// Stores the passed reference, so two generators built from one range object share it and
		/// see each other's changes.
		/// </summary>
		public DataOfGenerator(DataOfRange r)
		{
			range = r;
		}
	}
}

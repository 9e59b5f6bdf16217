/*
 * Keeps pending operators, brackets and function names as three parallel arrays of name, priority
 * and operand count, with room for 50 entries and sp at -1 when empty. Priority 98 marks an open
 * bracket. An empty stack reports priority 99, name "" and count 0, and Pop returns "".
 * ToFunctionsP, ToTuple and ArgumentCountUp change the top entry and need a non-empty stack.
 */
using System;


namespace FXKernel
{
	public class FunctionStack
	{
		private String[] functionstack;
		private int[] priorityStack;
		private int[] argumentCount;
		private int sp;

		//---------------------------
		//コンストラクタ
	public FunctionStack()
	{
		this.functionstack = new String[50];
		this.priorityStack = new int[50];
		this.argumentCount = new int[50];
		this.sp = -1;
	}

	public void Push(string fname, int priority, int argc)
	{
		this.sp++;
		this.functionstack[sp] = fname;
		this.priorityStack[sp] = priority;
		this.argumentCount[sp] = argc;
	}

	public int PriorityOfTop()
	{
		if ( this.sp < 0 )
			return 99;
		else
			return this.priorityStack[this.sp];
	}

	public bool IsFunctionsP() 
	{
		if (this.sp < 0)
			return false;
		else
			return (this.priorityStack[this.sp] == 98);
	}

		public bool IsBottom()
		{
			if (sp < 0)
				return false;
			else
				return (priorityStack[this.sp] == 99);
		}

	public void ToFunctionsP()
	{
		priorityStack[this.sp] = 98;
	}

	public void ToTuple()
	{
		// Only plain and tuple brackets change, so a function bracket keeps its dictionary count.
		if (this.functionstack[sp] == "(")
		{
			this.functionstack[sp] = "( Tuple";
			this.argumentCount[sp] += 1;
		}
		else if (this.functionstack[sp] == "( Tuple")
		{
			this.argumentCount[sp] += 1;
		}
	}

	public void ArgumentCountUp()
	{
		this.argumentCount[sp]++;
	}

	public int ArgumentCountOfTop()
	{
		if ( this.sp < 0 )
			return 0;
		else
			return this.argumentCount[sp];
	}

	public string SignOfTop()
	{
		if (this.sp < 0)
			return "";
		else
			return this.functionstack[sp];
	}

	public string Pop()
	{
		if ( this.sp >= 0 )
		{
			this.sp--;
			return this.functionstack[sp+1];
		}
		else
		{
			return "";
		}
	}
	}
}

/*
 * Keeps a fixed 128-slot symbol stack in which anchor entries mark the start of a call frame, and
 * finds the target object and arguments above the newest anchor. pushAnchor and pushSystemObject
 * add entries, getTargetObjectType scans the current frame and records slot indexes in argumentIx,
 * getArgType reads types through those indexes, and dropToAnchor discards the frame. Errors are
 * reported through public flags rather than exceptions.
 */
namespace FXKernel
{
	public class DataStackRam2
	{
		private SSymbol[] myStack;
		private int spMax;
		/// <summary>
		/// Index of the next free slot, so the top entry sits at sp-1.
		/// </summary>
		private int sp;
		private int op;

		/// <summary>
		/// These flags are only ever set to true in this class.
		/// </summary>
		public bool OperationError;
		public bool StackOverflow;
		public bool StackUnderflow;

		public string debugArguments;
		private int argumentLength;
		private int argumentIxMax;
		/// <summary>
		/// Slot 0 holds the target object's stack index, and later entries hold argument indexes
		/// from the top of the stack downward; argumentLength counts the used entries, slot 0
		/// included.
		/// </summary>
		private int[] argumentIx;

		public DataStackRam2()
		{
			spMax = 128;
			myStack = new SSymbol[spMax];
			sp = 0;
			op = 0;
			OperationError = false;
			StackOverflow = false;
			StackUnderflow = false;
			argumentIxMax = 30;
			argumentIx = new int[argumentIxMax];
		}

		public void pushAnchor()
		{
			if (sp<0)
			{
				OperationError = true;
				StackUnderflow = true;
				return;
			}
			myStack[sp] = new SSymbol("", 1, "(local)");
			myStack[sp].VarType = DataType.anchor;
			sp++;
			// The check runs after the push, so the flag is raised as soon as the last slot, 127,
			// has been filled.
			if (sp >= spMax)
			{
				OperationError = true;
				StackOverflow = true;
			}

		}

		/// <summary>
		/// Pops down to the newest anchor and leaves sp on the anchor's slot, so the next push
		/// overwrites it. Example: anchor at 3 and entries at 4 and 5 with sp 6 gives sp 5, clears
		/// 5, then sp 4, clears 4, then sp 3 finds the anchor and stops with sp 3. With no anchor,
		/// the loop stops at sp 0.
		/// </summary>
		public void dropToAnchor()
		{
			if (sp > 0)
			{
				sp--;
				while (myStack[sp].VarType!=DataType.anchor)
				{
					myStack[sp] = null;
					sp--;
					if (sp <= 0)
					{
						sp = 0;
						break;
					}
				}
			}
		}

		/// <summary>
		/// Example: anchor at 2, object at 3, targetObj marker at 4, arguments at 5 and 6, sp 7.
		/// The scan puts 6 and then 5 into argumentIx[1] and argumentIx[2], sees the marker, sets
		/// op and argumentIx[0] to 3, and moves down twice to reach the anchor. It returns the type
		/// at slot 3 with argumentLength 3.
		/// </summary>
		public int getTargetObjectType(string cmdName)
		{
			debugArguments = "";
			argumentLength = 0;
			for(int ix=0;ix<argumentIxMax;ix++)
			{
				argumentIx[ix] = -1;
			}

			// With no targetObj marker in the frame, slot 0 of the stack is used as the target.
			argumentIx[0] = 0;
			argumentLength = 1;

			if (sp > 0)
			{
				int spx=sp-1;
				while (myStack[spx].VarType != DataType.anchor)
				{
					if (myStack[spx].VarType == DataType.targetObj)
					{
						op = spx-1;
						argumentIx[0] = op;
						spx--;
					}
					else
					{
						argumentIx[argumentLength++] = spx;
					}
					spx--;
					if (spx < 0) break;
				}

				return myStack[argumentIx[0]].VarType;
			}
			else
			{
				return DataType.anchor;
			}
		}

		/// <summary>
		/// Argument n maps to argumentIx[argumentLength - n], so argument 1 is the deepest one, the
		/// first pushed. With the example above, argc 1 gives slot 5 and argc 2 gives slot 6; any
		/// argc of argumentLength or more returns anchor.
		/// </summary>
		public int getArgType(int argc)
		{
			if (argc == 0)
			{
				int ix = argumentIx[0];
				return myStack[ix].VarType;
			}
			else
			{
				if (argumentLength - argc > 0)
				{
					int ix = argumentIx[argumentLength - argc];
					return myStack[ix].VarType;
				}
				else
					return DataType.anchor;
			}
		}

		public void pushSystemObject()
		{
			myStack[sp] = new SSymbol("", 1, "System");
			myStack[sp].VarType = DataType.systemObj;
			sp++;

			if (sp >= spMax)
			{
				OperationError = true;
				StackOverflow = true;
			}
		}

	}
}

namespace FXKernel
{
	public class CallStack
	{
		/// <summary>
		/// This class is an implemantation for a to this project
		/// specific, local, call stack.
		/// </summary>
		
		int[]	myCallStackSegment;
		int[]	myCallStackAddress;	// For the return address
		int[]	myStackIxStack;
		int		myMax;
		/// <summary>
		/// Index of the top frame, or -1 when empty; the three arrays share it, one frame per
		/// index.
		/// </summary>
		int		sp;					// Last element, the stack pointer.
		
		public CallStack()
		{
			// Initializing the stack. This is done to avoid unexcpted errors.
			myMax				= 100;
			myCallStackSegment	= new int[myMax];
			myCallStackAddress	= new int[myMax];	
			myStackIxStack		= new int[myMax];
			sp					= -1;
		}

		public void Push ( int nowSegment,	int nowAdr,	  int nowStackIx )
		{ 
			sp++;
			// All three arrays grow together so they stay the same length, e.g. 100 to 200.
			if (sp == myMax)
			{
				// For deep calls, double the stack and go on.
				myMax *= 2;
				System.Array.Resize(ref myCallStackSegment, myMax);
				System.Array.Resize(ref myCallStackAddress, myMax);
				System.Array.Resize(ref myStackIxStack, myMax);
			}
			myCallStackSegment[sp]  = nowSegment;
			myCallStackAddress[sp]  = nowAdr;
			myStackIxStack[sp]		= nowStackIx;
		}
		public int GetSegmentOfTop()
		{
			// Returns -1 when empty.
			if (sp<0)
				return -1;
			return myCallStackSegment[sp] ;
			
		}
		public int GetStackIxOfTop()
		{
			if (sp<0)
				return -1;
			return myStackIxStack[sp];
		}
		public int PopAdr()
		{
			if (sp<0)
				return -1;
			// Drops the whole frame but returns only its address.
			int ret = myCallStackAddress[sp];
			sp--;
			return ret;
		}

	}
}

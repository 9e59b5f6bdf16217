/*
 * Holds a compiled program as an array of integer cells, plus a small table that maps names to
 * addresses. programAdd, addressAdd and programAddString append opcodes and operands at
 * writedAddress, store overwrites any in-range cell, and addEntry records named addresses that
 * findEntry and findEntryExternName look up. fetch and fetchString read cells back; fetch flags
 * OperationError instead of throwing on a bad address. disAssembleAll resets disassembleAddress to
 * 0 and calls disAssemble repeatedly, decoding one instruction and its inline operands per call,
 * to build a text listing headed by compileReport.
 */
using System;
using System.Windows;
using System.Windows.Forms;
using System.Drawing;

namespace FXKernel
{
	/// <summary>
	/// ProgramRam は、プログラム領域のバイナリデータです。
	/// </summary>
	public class ProgramRam 
	{
		/// <summary>
		/// Opcode values stored in cells. An instruction is one opcode cell followed by whatever
		/// inline operand cells disAssemble reads for it. The values do not follow declaration
		/// order: cmdPrintEx is 95 and cmdAssignVar is 115, for example.
		/// </summary>
		public const int cmdHalt			=0;
		public const int cmdPushInteger		=1;
		public const int cmdAnchor			=2;
		public const int cmdTargetObject	=3;
		public const int cmdAdd				=4;
		public const int cmdSub				=5;	
		public const int cmdMul				=6;
		public const int cmdDivide			=7;
		public const int cmdPrint			=8;
		public const int cmdPrintEx			=95;
		public const int cmdPushString		=9;
		public const int cmdLoadImage		=10;
		public const int cmdShowImage		=11;
		public const int cmdCall			=12;
		public const int cmdResizeImage		=13;
		public const int cmdLoadProgram		=14;
		public const int cmdFarCall			=15;
		public const int cmdGetFreeImageCode=16;
		public const int cmdThen			=17;
		public const int cmdElse			=18;
		public const int cmdWhile			=19;

		public const int cmdPushVarIxRel	=20;
		public const int cmdPushVarIxAbs	=21;
		public const int cmdSetVar			=22;
		public const int cmdAssignVar		=115;
		public const int cmdInput			=23;

		public const int cmdExifYear		=24;
		public const int cmdExifMonth		=25;
		public const int cmdExifDay			=26;
		public const int cmdExifHour		=27;

		public const int cmdExifMinute		=28;
		public const int cmdExifSecond		=29;
		public const int cmdExifDateTime			=30;
		public const int cmdExifISOSpeedRatings		=31;
		public const int cmdExifExposureTime		=32;
		public const int cmdExifModel		=33;
		public const int cmdExifFNumberStr	=34;
		public const int cmdResizeHeight	=35;
		public const int cmdResizeWidth		=36;

		public const int cmdDrawString		=37;
		public const int cmdDrawStringFont	=38;
		public const int cmdSaveImage		=39;
		public const int cmdToString		=40;
		public const int cmdToDouble		=41;
		public const int cmdToMJD			=42;
		public const int cmdCalcP			=43;
		public const int cmdCalcB0			=44;
		public const int cmdCalcL0			=45;
		public const int cmdNew				=46;
		public const int cmdFillColor		=47;
		public const int cmdGT				=48;
		public const int cmdLT				=49;
		public const int cmdGE				=50;
		public const int cmdLE				=51;
		public const int cmdEQ				=52;
		public const int cmdNE				=53;
		public const int cmdCenterScan		=54;
		public const int cmdCenterX			=55;
		public const int cmdCenterY			=56;
		public const int cmdRadius			=57;

		public const int cmdSetCenterX		=85;
		public const int cmdSetCenterY		=86;
		public const int cmdSetRadius		=87;

		public const int cmdPushSystemObject = 58;

		public const int cmdBlockCopy		=60;
		public const int cmdWidth			=61;
		public const int cmdHeight			=62;
		public const int cmdGetClipboardBitmap =63;
		public const int cmdSetClipboard	=64;
		public const int cmdGetThisVersion	=65;

		public const int cmdCreateHistgram	=66;
		public const int cmdCreateSeeingGraph	=67;
		public const int cmdToInteger		=68;
		public const int cmdAllocStack		=69;
		public const int cmdDeallocStack	=70;
		public const int cmdAssignValue		=71;
		public const int cmdLocalCall		=72;
		public const int cmdRet				=73;
		public const int cmdIncludedSource	=74;
		public const int cmdForms			=75;
		public const int cmdControls		=76;

		public const int cmdControlSetString =77;
		public const int cmdControlGetString =78;
		public const int cmdControlShowImage =79;
		public const int cmdControlSetInteger =80;
		public const int cmdControlGetInteger =81;
		public const int cmdTfrArgInternal	=82;
		public const int cmdLineCounter		=83;

		public const int cmdPushSystemMethod =88;
		public const int cmdPushUserMethod	=89;
		public const int cmdApply			=90;
		public const int cmdSeeingLevel		=91;
		public const int cmdEqualityLevel	=92;
		public const int cmdRangeSharp		=93;
		public const int cmdGeneration		=94;

		public const int cmdDrawSphereMesh	=96;
		public const int cmdDrawEquator		=97;

		public const int cmdSetResolution	=98;
		public const int cmdGetResolution	=99;
		public const int cmdDrawScaleLongitude=100;
		public const int cmdDrawScaleLatitude=101;
		public const int cmdDrawEWLine		=102;
		public const int cmdDrawEWSign		=103;
		public const int cmdDrawNSSign		=104;
		public const int cmdPenColor		=105;
		public const int cmdMuinus			=106;

		public const int cmdNewMonobitmap	=97;
		public const int cmdConstructor		=107;

		public const int cmdArctan			=84;
		public const int cmdSin				=108;
		public const int cmdCos				=109;
		public const int cmdTan				=110;
		public const int cmdSqrt			=111;
		public const int cmdECProjection	=112;
		public const int cmdECProjectionMesh=113;
		public const int cmdArctan2			=114;

		public const int cmdGetExtention		=116;
		public const int cmdWithoutExtention	=117;
		public const int cmdGetDirectoryName	=118;
		public const int cmdNow					=119;
		public const int cmdAddMenu				=120;
		public const int cmdFlipImage			=121;
		public const int cmdRotateImage			=122;
		public const int cmdRotateCopyImage		=123;


		/// <summary>
		/// Holds one int per cell. Strings use one cell per UTF-16 character and end with a 0 cell,
		/// as programAddString writes them and fetchString reads them.
		/// </summary>
		private int[] cell;  // プログラムエリア
		/// <summary>
		/// Capacity in cells, equal to the length of cell; every bounds check in this class
		/// compares against it.
		/// </summary>
		public int maxSize;
		/// <summary>
		/// Next free cell index, and so also the count of cells appended so far. Only programAdd
		/// and addressAdd move it; store leaves it unchanged.
		/// </summary>
		public int writedAddress;
		/// <summary>
		/// Cursor for disAssemble: each call starts decoding here and leaves it on the next
		/// instruction.
		/// </summary>
		public int disassembleAddress;
		/// <summary>
		/// Parallel arrays indexed by slot. A slot is in use when its name is non-null, and slots
		/// fill from the front because nothing here clears them.
		/// </summary>
		private string[] entryName;
		private int[] entryAddress;
		private string[] entryExternName;
		private int maxEntrySize;

		/// <summary>
		/// Set by fetch on an out-of-range address; nothing in this class resets it.
		/// </summary>
		public bool OperationError;

		/// <summary>
		/// Defaults to 32768 cells and 30 entry slots. Cells start at 0, which is the cmdHalt
		/// value.
		/// </summary>
		public ProgramRam()
		{
			maxSize=32768;
			cell=new int[maxSize];

			maxEntrySize=30;
			entryName=new string[maxEntrySize];
			entryAddress=new int[maxEntrySize];
			entryExternName=new string[maxEntrySize];

			writedAddress=0;
			OperationError=false;
		}

		/// <summary>
		/// Same as the default constructor, but the caller chooses the cell and entry capacities.
		/// </summary>
		public ProgramRam(int size,int entrysize)
		{
			maxSize=size;
			cell=new int[size];

			maxEntrySize=entrysize;
			entryName=new string[maxEntrySize];
			entryAddress=new int[maxEntrySize];
			entryExternName=new string[maxEntrySize];

			writedAddress=0;
			OperationError=false;
		}

		/// <summary>
		/// Counts each cell as 8 bytes and uses integer division for the percentage. For example,
		/// 1000 written cells out of 32768 gives "Program area=8000bytes, 3% used.".
		/// </summary>
		public string compileReport()
		{
			return "Program area="+(writedAddress*8).ToString()+"bytes, "
				+(writedAddress*100/maxSize).ToString()+"% used.";
		}

		/// <summary>
		/// Decodes the instruction at disassembleAddress into one listing line and moves the cursor
		/// past the opcode and all its operands, so the next call starts on the next instruction.
		/// Each line begins with the address in six digits, so address 42 gives "/000042  ".
		/// </summary>
		private string disAssemble()
		{
			int cmd;
			string report;

			report="/"+disassembleAddress.ToString("D6")+"  ";
			// For an address outside the program area, fetch returns 0 (cmdHalt) and sets
			// OperationError.
			cmd=fetch(disassembleAddress);

			string labelstr;


			switch(cmd) 
			{
				case cmdPushInteger:
					disassembleAddress++;
					// The post-increment reads the operand cell and then steps past it, so this
					// instruction spans two cells in total.
					return report+"push_integer "+cell[disassembleAddress++].ToString();
				case cmdAnchor:
					disassembleAddress++;
					return report+"[anchor]";
				case cmdTargetObject:
					disassembleAddress++;
					return report+"[+]target";

				case cmdAdd:
					disassembleAddress++;
					return report+"add";
				case cmdSub:
					disassembleAddress++;
					return report+"sub";
				case cmdMul:
					disassembleAddress++;
					return report+"mul";
				case cmdDivide:
					disassembleAddress++;
					return report+"divide";
				case cmdMuinus:
					disassembleAddress++;
					return report+"muinus";

				case cmdPrint:
					disassembleAddress++;
					return report+"print";
				case cmdPrintEx:
					disassembleAddress++;
					return report+"printEx";
				case cmdHalt:
					disassembleAddress++;
					return report+"halt";

				case cmdPushString:
					disassembleAddress++;
					string push_stringa=fetchString(disassembleAddress);
					// Skips the characters plus the 0 terminator, so "ab" occupies three cells
					// after the opcode.
					disassembleAddress+=push_stringa.Length+1;
					return report+"push_string \""+push_stringa+"\"";

				case cmdLoadImage:
					disassembleAddress++;
					return report+"Image.Load";
				case cmdShowImage:
					disassembleAddress++;
					return report+"Image.Show";
				case cmdCall:
					disassembleAddress++;
					return report+"drop";
				case cmdResizeImage:
					disassembleAddress++;
					return report+"Image.Resize";
				case cmdRotateCopyImage:
					disassembleAddress++;
					return report+"RotateCopyImage";
				case cmdLoadProgram:
					disassembleAddress++;
					return report+"Program.Load";
				case cmdFarCall:
					disassembleAddress++;
					// Two numeric operands, shown as four-digit hex, followed by an inline
					// zero-terminated name that is skipped the same way as push_string.
					string FarCallBlock=cell[disassembleAddress++].ToString("X4");
					string FarCallEntry=cell[disassembleAddress++].ToString("X4");
					string FarCallLib=fetchString(disassembleAddress);
					disassembleAddress+=FarCallLib.Length+1;
					return report+"FarCall ("+FarCallBlock+"."+FarCallEntry+") \""+FarCallLib+"\"";

				case cmdGetFreeImageCode:
					disassembleAddress++;
					return report+"Image.GetFreeArea";
				case cmdThen:
					disassembleAddress++;
					// The operand is a cell address, printed in six digits to match the line
					// prefix so listings can be cross-referenced.
					labelstr=cell[disassembleAddress++].ToString("D6");
					return report+"JZE(Then) "+labelstr;
				case cmdElse:
					disassembleAddress++;
					labelstr=cell[disassembleAddress++].ToString("D6");
					return report+"JMP(Else) "+labelstr;
				case cmdWhile:
					disassembleAddress++;
					labelstr=cell[disassembleAddress++].ToString("D6");
					return report+"JZE(While-do) "+labelstr;

				// The Rel and Abs variants each carry one index operand; the listing marks them
				// with + and # respectively.
				case cmdPushVarIxRel:
					disassembleAddress++;
					labelstr=cell[disassembleAddress++].ToString("D6");
					return report+"push_var Rel +"+labelstr;
				case cmdPushVarIxAbs:
					disassembleAddress++;
					labelstr=cell[disassembleAddress++].ToString("D6");
					return report+"push_var Abs #"+labelstr;
				case cmdSetVar:
					disassembleAddress++;
					return report+"SetVar";
				case cmdAssignVar:
					disassembleAddress++;
					return report+"AssignVar";

				case cmdInput:
					disassembleAddress++;
					return report+"Input";
					 
				case cmdExifYear:
					disassembleAddress++;
					return report+"Image.GetExifYear";
				case cmdExifMonth:
					disassembleAddress++;
					return report+"Image.GetExifMonth";
				case cmdExifDay:
					disassembleAddress++;
					return report+"Image.GetExifDay";
				case cmdExifHour:
					disassembleAddress++;
					return report+"Image.GetExifHour";
				case cmdExifMinute:
					disassembleAddress++;
					return report+"Image.GetExifMinute";
				case cmdExifSecond:
					disassembleAddress++;
					return report+"Image.GetExifSecond";

				case cmdExifDateTime:
					disassembleAddress++;
					return report+"Image.GetExifDateTime";
				case cmdExifISOSpeedRatings:
					disassembleAddress++;
					return report+"Image.GetExifISOSpeedRatings";
				case cmdExifExposureTime:
					disassembleAddress++;
					return report+"Image.GetExifExposureTime";
				case cmdExifModel:
					disassembleAddress++;
					return report+"Image.GetExifModel";
				case cmdExifFNumberStr:
					disassembleAddress++;
					return report+"Image.GetExifFNumberStr";

				case cmdDrawString:
					disassembleAddress++;
					return report+"Image.DrawString";
				case cmdDrawStringFont:
					disassembleAddress++;
					return report+"Image.DrawPen";
				case cmdSaveImage:
					disassembleAddress++;
					return report+"Image.Save";
				
				case cmdToString:
					disassembleAddress++;
					return report+"ToString";
				case cmdToMJD:
					disassembleAddress++;
					return report+"ToMJD";
				case cmdCalcP:
					disassembleAddress++;
					return report+"CalcP";
				case cmdCalcB0:
					disassembleAddress++;
					return report+"CalcB0";
				case cmdCalcL0:
					disassembleAddress++;
					return report+"CalcL0";
				case cmdNew:
					disassembleAddress++;
					return report+"New";
				case cmdFillColor:
					disassembleAddress++;
					return report+"FillColor";
				case cmdGT:
					disassembleAddress++;
					return report+"GT";
				case cmdLT:
					disassembleAddress++;
					return report+"LT";
				case cmdGE:
					disassembleAddress++;
					return report+"GE";
				case cmdLE:
					disassembleAddress++;
					return report+"LE";
				case cmdEQ:
					disassembleAddress++;
					return report+"EQ";
				case cmdNE:
					disassembleAddress++;
					return report+"NE";
				case cmdCenterScan:
					disassembleAddress++;
					return report+"CenterScan";
				case cmdCenterX:
					disassembleAddress++;
					return report+"CenterX";
				case cmdCenterY:
					disassembleAddress++;
					return report+"CenterY";
				case cmdRadius:
					disassembleAddress++;
					return report+"Radius";
				case cmdSetCenterX:
					disassembleAddress++;
					return report+"SetCenterX";
				case cmdSetCenterY:
					disassembleAddress++;
					return report+"SetCenterY";
				case cmdSetRadius:
					disassembleAddress++;
					return report+"SetRadius";
				case cmdPushSystemObject:
					disassembleAddress++;
					return report+"PushSystemObject";
				case cmdBlockCopy:
					disassembleAddress++;
					return report+"BlockCopy";
				case cmdWidth:
					disassembleAddress++;
					return report+"Width";
				case cmdHeight:
					disassembleAddress++;
					return report+"Height";
				case cmdGetClipboardBitmap:
					disassembleAddress++;
					return report+"GetClipboardBitmap";
				case cmdSetClipboard:
					disassembleAddress++;
					return report+"SetClipboard";
				case cmdGetThisVersion:
					disassembleAddress++;
					return report+"GetThisVersion";
				case cmdCreateHistgram:
					disassembleAddress++;
					return report+"CreateHistgram";
				case cmdCreateSeeingGraph:
					disassembleAddress++;
					return report+"CreateSeeingGraph";
				case cmdToInteger:
					disassembleAddress++;
					return report+"toInteger";
				case cmdToDouble:
					disassembleAddress++;
					return report+"toDouble";
				case cmdAllocStack:
					disassembleAddress++;
					// AllocStack, LocalCall, TfrArgInternal and LineCounter each carry exactly one
					// numeric operand.
					string arg=cell[disassembleAddress++].ToString("D6");
					return report+"AllocStack "+arg;
				case cmdDeallocStack:
					disassembleAddress++;
					return report+"DeallocStack";
				case cmdAssignValue:
					disassembleAddress++;
					arg=cell[disassembleAddress++].ToString("D6");
					// Takes two operands: an index, and a type code that DataType.GetTypeName
					// turns into a name.
					string argt=DataType.GetTypeName(cell[disassembleAddress++]);
					return report+"AssignValue #"+arg+" "+argt;
				case cmdConstructor:
					disassembleAddress++;
					argt=DataType.GetTypeName(cell[disassembleAddress++]);
					return report+"Constructor :"+argt;
				case cmdLocalCall:
					disassembleAddress++;
					arg=cell[disassembleAddress++].ToString("D6");
					return report+"LocalCall "+arg;
				case cmdRet:
					disassembleAddress++;
					return report+"Ret";
				case cmdIncludedSource:
					disassembleAddress++;
					string incsrc=fetchString(disassembleAddress);
					disassembleAddress+=incsrc.Length+1;
					// Embedded source text is listed as a comment-style line; its characters and
					// terminator are skipped.
					return report+"           ; "+incsrc;
				case cmdForms:
					disassembleAddress++;
					return report+"Forms";
				case cmdControls:
					disassembleAddress++;
					return report+"Controls";
				case cmdControlSetString:
					disassembleAddress++;
					return report+"Controls:SetString";
				case cmdControlGetString:
					disassembleAddress++;
					return report+"Controls:GetString";
				case cmdControlSetInteger:
					disassembleAddress++;
					return report+"Controls:SetInteger";
				case cmdControlGetInteger:
					disassembleAddress++;
					return report+"Controls:GetInteger";
				case cmdControlShowImage:
					disassembleAddress++;
					return report+"Controls:ShowImage";
				case cmdTfrArgInternal:
					disassembleAddress++;
					arg=cell[disassembleAddress++].ToString("D6");
					return report+"TfrArgInternal "+arg;
				case cmdLineCounter:
					disassembleAddress++;
					arg=cell[disassembleAddress++].ToString("D6");
					return report+"-- Line "+arg+" --";
				case cmdArctan:
					disassembleAddress++;
					return report+"atan";
				case cmdArctan2:
					disassembleAddress++;
					return report+"atan2";
				case cmdSin:
					disassembleAddress++;
					return report+"sin";
				case cmdCos:
					disassembleAddress++;
					return report+"cos";
				case cmdTan:
					disassembleAddress++;
					return report+"tan";
				case cmdSqrt:
					disassembleAddress++;
					return report+"sqrt";
				case cmdPushSystemMethod:
					disassembleAddress++;
					return report+"PushSystemMethod it:";
				case cmdPushUserMethod:
					disassembleAddress++;
					return report+"PushUserMethod it:";
				case cmdApply:
					disassembleAddress++;
					return report+"Apply";
				case cmdSeeingLevel:
					disassembleAddress++;
					return report+"SeeingLevel";
				case cmdEqualityLevel:
					disassembleAddress++;
					return report+"EqualityLevel";
				case cmdRangeSharp:
					disassembleAddress++;
					return report+"Range(#)";
				case cmdGeneration:
					disassembleAddress++;
					return report+"←";
				case cmdDrawSphereMesh:
					disassembleAddress++;
					return report+"drawSphereMesh";
				case cmdDrawEquator:
					disassembleAddress++;
					return report+"drawEquator";
				case cmdSetResolution:
					disassembleAddress++;
					return report+"setResolution";
				case cmdGetResolution:
					disassembleAddress++;
					return report+"getResolution";
				case cmdDrawScaleLongitude:
					disassembleAddress++;
					return report+"drawScaleLongitude";
				case cmdDrawScaleLatitude:
					disassembleAddress++;
					return report+"drawScaleLatitude";
				case cmdDrawEWLine:
					disassembleAddress++;
					return report+"drawEWLine";
				case cmdDrawEWSign:
					disassembleAddress++;
					return report+"drawEWSign";
				case cmdDrawNSSign:
					disassembleAddress++;
					return report+"drawNSSign";
				case cmdPenColor:
					disassembleAddress++;
					return report+"penColor";
				case cmdECProjection:
					disassembleAddress++;
					return report+"ECProjection";
				case cmdECProjectionMesh:
					disassembleAddress++;
					return report+"ECProjectionMesh";
				case cmdGetExtention:
					disassembleAddress++;
					return report+"GetExtention";
				case cmdWithoutExtention:
					disassembleAddress++;
					return report+"WithoutExtention";
				case cmdGetDirectoryName:
					disassembleAddress++;
					return report+"GetDirectoryName";
				case cmdNow:
					disassembleAddress++;
					return report+"Now";
				case cmdAddMenu:
					disassembleAddress++;
					return report+"AddMenu";
				// An unknown opcode advances only one cell, so any operands it had are decoded as
				// further instructions.
				default:
					disassembleAddress++;
					return report+"???-"+cmd.ToString();
			}
		}

		/// <summary>
		/// Builds the full listing: the compileReport line first, then one line per decoded
		/// instruction starting at address 0.
		/// </summary>
		public string disAssembleAll()
		{
			string report;
			report=compileReport();
			report=report+"\n";
			
			disassembleAddress=0;
			while(true){
				// The loop runs while the cursor is at most writedAddress, so the cell at
				// writedAddress, which no append has written, is decoded too. Every disAssemble
				// call advances at least one cell, so the loop always ends.
				if(disassembleAddress>writedAddress){
					break;
				}
				report=report+disAssemble()+"\n";
			}
			return report;
		}

		public int fetch(int address)
		{
			// A bounds-checked read. A bad address yields 0 and sets OperationError rather than
			// throwing.
			if(address<maxSize && address>=0) return cell[address];
			OperationError=true;
			return 0;
		}

		public string fetchString(int address)
		{
			// Reads characters from consecutive cells up to, but not including, the first 0 cell.
			// An out-of-range read also returns 0 and so ends the string. A cell value outside the
			// char range makes Convert.ToChar throw an OverflowException.
			string ans="";
			int ch;

			int address2=address;
			ch=fetch(address2++);
			while(ch!=0){
				ans=ans+Convert.ToChar(ch);
				ch=fetch(address2++);
			}

			return ans;
		}


		public void store(int address,int binary)
		{
			// Overwrites any in-range cell. Other addresses are ignored silently, without setting
			// OperationError or changing writedAddress.
			if(address<maxSize && address>=0) cell[address]=binary;
			return;
		}

		public void programAdd(int binary)
		{
			// Appends one cell. Once the area is full, the value is dropped with no signal to the
			// caller.
			if(writedAddress<maxSize){
				cell[writedAddress++]=binary;
			}
			return;
		}

		public int addressAdd(int adr)
		{
			// Appends like programAdd but returns the index written, or -1 when full, so that cell
			// can later be overwritten through store.
			if(writedAddress<maxSize){
				cell[writedAddress++]=adr;
				return (writedAddress-1);
			}else{
				return -1;
			}
		}

		public void programAddString(string st)
		{
			// Expects st to open with a quote: it copies characters from index 1 up to the next
			// quote, then writes a 0 terminator. For the four-character text quote, a, b, quote it
			// appends the codes of a and b, then 0. Anything after the closing quote is ignored,
			// and without a closing quote no terminator is written.
			for(int i=1;i<st.Length;i++)
			{
				if(st[i]=='"'){
					programAdd(0);
					return;
				}
				programAdd(st[i]);
			}
		}

		public int addEntry(string name,string externName,int adr)
		{
			/*
				entry の動作状態を返す。
				0		エントリ追加成功
				1		エントリは重複登録されている
				2		エントリ領域が満杯で追加は破棄された
			*/
			int ans=2;
			// Scans slots in order. A name match before the first empty slot gives 1; otherwise
			// the first empty slot takes the name, extern name and address. A null name matches
			// the first empty slot and so returns 1 without adding anything.
			for(int i=0;i<maxEntrySize;i++){
				if(entryName[i]==name){
					ans=1;
					break;
				}else if(entryName[i]==null){
					ans=0;
					entryName[i]=name;
					entryAddress[i]=adr;
					entryExternName[i]=externName;
					break;
				}
			}
			return ans;
		}
		
		public int findEntry(string name)
		{
			/*
				name で登録されたアドレスを返す。
				-1 は見つからなかったことを示す。
			*/
			for(int i=0;i<maxEntrySize;i++){
				// Returns the address from the first matching slot. A null name matches the first
				// unused slot, if there is one, and returns its default address 0.
				if(entryName[i]==name){
					return entryAddress[i];
				}
			}
			return -1;
		}

		public string findEntryExternName(string name)
		{
			// Uses the same scan as findEntry but returns the stored extern name, or "N/A" when no
			// slot has the name.
			for(int i=0;i<maxEntrySize;i++){
				if(entryName[i]==name){
					return entryExternName[i];
				}
			}
			return "N/A";
		}


	}
}

/*
 * Keeps the interpreter's symbols in one fixed table of 300 SSymbol slots that serves both as a
 * name dictionary and as a stack of frames. The constructor appends the built-in functions and
 * methods from slot 0 upward. Later declarations, user functions and frames are appended above
 * them at myMaxUse, the index one past the highest slot in use. Lookups scan the table by name and
 * read the function record behind a match. AllocStack, ExtendStack and DeallocStack manage a frame
 * as a header slot followed by a block of value slots. Releasing a frame drops myMaxUse back to
 * its header, which also gives up every slot above it.
 */
using System.Drawing;
using System.Windows.Forms;

namespace FXKernel
{
	/// <summary>パース器が理解する記述語。</summary>
	public class FullWord
	{
		SSymbol myTop;  // 変数名･関数名の記録空間
		SSymbol myBottom;  //　自由スタック空間
		/// <summary>
		/// Number of slots in myWordTable; it is set to 300 by the constructor and never changed,
		/// so it is both the table capacity and the value Size reports.
		/// </summary>
		int myAreaSize;
		/// <summary>
		/// Index one past the highest slot used by appends; every append writes here and then
		/// increments it, and DeallocStack lowers it back to a frame's header slot.
		/// </summary>
		int myMaxUse;
		/// <summary>
		/// Symbols indexed from 0; a null slot is free or was cleared by DeallocStack or Forget,
		/// and every lookup skips nulls.
		/// </summary>
		SSymbol[] myWordTable;

		/// <summary>
		/// Sets up the empty table and then registers the built-ins, which land in slots 0, 1, 2
		/// and onward in the order written because myMaxUse starts at 0. The first argument is 0
		/// for a free function and the receiver's DataType code for a method, and the last two
		/// values are stored as argc and returnType. The name is what scripts write, so one command
		/// can sit under several names: "&lt;" and the full-width "＜" both map to cmdLT.
		/// </summary>
		public FullWord(SSymbol wd) {
			myTop=wd;
			myBottom=wd;
			myAreaSize=300;
			myMaxUse=0;
			myWordTable=new SSymbol[myAreaSize];
			this.AssignSystemFunction(0,
				"print", ProgramRam.cmdPrint, 1, DataType.kSTRING);
			this.AssignSystemFunction(0,
				"printEx", ProgramRam.cmdPrintEx, 1, DataType.kSTRING);
			this.AssignSystemFunction(0,
				"input", ProgramRam.cmdInput, 0, DataType.kSTRING);
			this.AssignSystemFunction(0,
				"+ [二項]", ProgramRam.cmdAdd, 2, 13);
			this.AssignSystemFunction(0,
				"- [二項]", ProgramRam.cmdSub, 2, 13);
			this.AssignSystemFunction(0,
				"- [単項]", ProgramRam.cmdMuinus, 1, 13); // 単項マイナス演算子
			this.AssignSystemFunction(0,
				"*", ProgramRam.cmdMul, 2, 13);
			this.AssignSystemFunction(0,
				"/", ProgramRam.cmdDivide, 2, 13);
			this.AssignSystemFunction(0,
				"=", ProgramRam.cmdAssignVar, 2, 13);
			this.AssignSystemFunction(0,
				":=", ProgramRam.cmdSetVar, 2, 13);
			this.AssignSystemFunction(0,
				"<", ProgramRam.cmdLT, 20, DataType.kBOOL);
			this.AssignSystemFunction(0,
				">", ProgramRam.cmdGT, 20, DataType.kBOOL);
			this.AssignSystemFunction(0,
				"＜", ProgramRam.cmdLT, 20, DataType.kBOOL);
			this.AssignSystemFunction(0,
				"＞", ProgramRam.cmdGT, 20, DataType.kBOOL);
			this.AssignSystemFunction(0,
				"<=", ProgramRam.cmdLE, 20, DataType.kBOOL);
			this.AssignSystemFunction(0,
				"≦", ProgramRam.cmdLE, 20, DataType.kBOOL);
			this.AssignSystemFunction(0,
				">=", ProgramRam.cmdGE, 20, DataType.kBOOL);
			this.AssignSystemFunction(0,
				"≧", ProgramRam.cmdGE, 20, DataType.kBOOL);
			this.AssignSystemFunction(0,
				"=/=", ProgramRam.cmdNE, 2, DataType.kBOOL);
			this.AssignSystemFunction(0,
				"==", ProgramRam.cmdEQ, 20, DataType.kBOOL);
			this.AssignSystemFunction(0,
				"#", ProgramRam.cmdRangeSharp, 2, DataType.kGENERATOR);
			this.AssignSystemFunction(0,
				"←", ProgramRam.cmdGeneration, 2, 13); // 旧形式の代入演算子
			this.AssignSystemFunction(0, "atan", ProgramRam.cmdArctan, 1, DataType.kDOUBLEVAL);
			this.AssignSystemFunction(0, "atan2", ProgramRam.cmdArctan2, 2, DataType.kDOUBLEVAL);
			this.AssignSystemFunction(0, "sin", ProgramRam.cmdSin, 1, DataType.kDOUBLEVAL);
			this.AssignSystemFunction(0, "cos", ProgramRam.cmdCos, 1, DataType.kDOUBLEVAL);
			this.AssignSystemFunction(0, "tan", ProgramRam.cmdTan, 1, DataType.kDOUBLEVAL);
			this.AssignSystemFunction(0, "sqrt", ProgramRam.cmdSqrt, 1, DataType.kDOUBLEVAL); // 平方根

			this.AssignSystemFunction(0,
				"forms", ProgramRam.cmdForms, 1, 13);
			// Entries whose first argument is a DataType code are methods on values of that type,
			// and findFuncOrMethod reports that code; free functions further down, such as
			// getExtention and now, are registered with 0 again.
			this.AssignSystemFunction(DataType.kINTVAL, // this型 メソッドと見なされる
				"toString", ProgramRam.cmdToString, 3, DataType.kSTRING);
			this.AssignSystemFunction(DataType.kSTRING, // this型 メソッドと見なされる
				"toInteger", ProgramRam.cmdToInteger, 2, DataType.kINTVAL);
			this.AssignSystemFunction(DataType.kSTRING, // this型 メソッドと見なされる
				"toDouble", ProgramRam.cmdToDouble, 1, DataType.kDOUBLEVAL);
			this.AssignSystemFunction(DataType.kFORM, // this型 メソッドと見なされる
				"controls", ProgramRam.cmdControls, 1, 13);
			this.AssignSystemFunction(DataType.kBUFFER, // this型 メソッドと見なされる
				"new", ProgramRam.cmdNew, 10, 13);
			this.AssignSystemFunction(DataType.kBUFFER, // this型 メソッドと見なされる
				"load", ProgramRam.cmdLoadImage, 1, 13);
			this.AssignSystemFunction(DataType.kBUFFER, // this型 メソッドと見なされる
				"show", ProgramRam.cmdShowImage, 2, 13);
			this.AssignSystemFunction(DataType.kBUFFER, // this型 メソッドと見なされる
				"resize", ProgramRam.cmdResizeImage, 10, 13); // リゾリューション設定メソッド
			this.AssignSystemFunction(DataType.kBUFFER, // this型 メソッドと見なされる
				"resizeHeight", ProgramRam.cmdResizeHeight, 10, 13); // 高さだけ伸ばす設定メソッド
			this.AssignSystemFunction(DataType.kBUFFER, // this型 メソッドと見なされる
				"resizeWidth", ProgramRam.cmdResizeWidth, 10, 13); // 幅だけ伸ばす設定メソッド
			this.AssignSystemFunction(DataType.kBUFFER, // this型 メソッドと見なされる
				"drawString", ProgramRam.cmdDrawString, 10, 13); // ｘ,ｙ位置から文字描画
			this.AssignSystemFunction(DataType.kBUFFER, // this型 メソッドと見なされる
				"drawStringFont", ProgramRam.cmdDrawStringFont, 10, 13); // ｘ,ｙ位置から書体でフォント文字描画
			this.AssignSystemFunction(DataType.kBUFFER, // this型 メソッドと見なされる
				"penColor", ProgramRam.cmdPenColor, 1, 13);
			this.AssignSystemFunction(DataType.kBUFFER, // this型 メソッドと見なされる
				"exifYear", ProgramRam.cmdExifYear, 2, DataType.kSTRING);
			this.AssignSystemFunction(DataType.kBUFFER, // this型 メソッドと見なされる
				"exifMonth", ProgramRam.cmdExifMonth, 2, DataType.kSTRING);
			this.AssignSystemFunction(DataType.kBUFFER, // this型 メソッドと見なされる
				"exifDay", ProgramRam.cmdExifDay, 2, DataType.kSTRING);
			this.AssignSystemFunction(DataType.kBUFFER, // this型 メソッドと見なされる
				"exifHour", ProgramRam.cmdExifHour, 2, DataType.kSTRING);
			this.AssignSystemFunction(DataType.kBUFFER, // this型 メソッドと見なされる
				"exifMinute", ProgramRam.cmdExifMinute, 2, DataType.kSTRING);
			this.AssignSystemFunction(DataType.kBUFFER, // this型 メソッドと見なされる
				"exifSecond", ProgramRam.cmdExifSecond, 2, DataType.kSTRING);
			this.AssignSystemFunction(DataType.kBUFFER, // this型 メソッドと見なされる
				"exifDateTime", ProgramRam.cmdExifDateTime, 2, 13);
			this.AssignSystemFunction(DataType.kBUFFER, // this型 メソッドと見なされる
				"exifISO", ProgramRam.cmdExifISOSpeedRatings, 2, 13);
			this.AssignSystemFunction(DataType.kBUFFER, // this型 メソッドと見なされる
				"exifExposureTime", ProgramRam.cmdExifExposureTime, 2, 13);
			this.AssignSystemFunction(DataType.kBUFFER, // this型 メソッドと見なされる
				"flipImage", ProgramRam.cmdFlipImage, 1, 13);
			this.AssignSystemFunction(DataType.kBUFFER, // this型 メソッドと見なされる
				"rotateImage", ProgramRam.cmdRotateImage, 1, 13);
			this.AssignSystemFunction(DataType.kBUFFER, // this型 メソッドと見なされる
				"rotateCopyImage", ProgramRam.cmdRotateCopyImage, 5, 13);
			this.AssignSystemFunction(DataType.kBUFFER, // this型 メソッドと見なされる
				"exifModel", ProgramRam.cmdExifModel, 2, 13);
			this.AssignSystemFunction(DataType.kBUFFER, // this型 メソッドと見なされる
				"save", ProgramRam.cmdSaveImage, 3, 13);
			this.AssignSystemFunction(DataType.kBUFFER, // this型 メソッドと見なされる
				"drawSphereMesh", ProgramRam.cmdDrawSphereMesh, 6, 13);
			this.AssignSystemFunction(DataType.kBUFFER, // this型 メソッドと見なされる
				"drawEquator", ProgramRam.cmdDrawEquator, 5, 13);
			this.AssignSystemFunction(DataType.kBUFFER, // this型 メソッドと見なされる
				"setResolution", ProgramRam.cmdSetResolution, 1, 13);
			this.AssignSystemFunction(DataType.kBUFFER, // this型 メソッドと見なされる
				"getResolution", ProgramRam.cmdGetResolution, 0, DataType.kDOUBLEVAL);
			this.AssignSystemFunction(DataType.kBUFFER, // this型 メソッドと見なされる
				"ECProjection", ProgramRam.cmdECProjection, 5, 13);
			this.AssignSystemFunction(DataType.kBUFFER, // this型 メソッドと見なされる
				"ECProjectionMesh", ProgramRam.cmdECProjectionMesh, 4, 13);
			this.AssignSystemFunction(DataType.kBUFFER, // this型 メソッドと見なされる
				"fillColor", ProgramRam.cmdFillColor, 10, 13);
			this.AssignSystemFunction(DataType.kBUFFER, // this型 メソッドと見なされる
				"centerScan", ProgramRam.cmdCenterScan, 2, DataType.kBOOL);
			this.AssignSystemFunction(DataType.kBUFFER, // this型 メソッドと見なされる
				"centerX", ProgramRam.cmdCenterX, 0, DataType.kINTVAL);
			this.AssignSystemFunction(DataType.kBUFFER, // this型 メソッドと見なされる
				"centerY", ProgramRam.cmdCenterY, 0, DataType.kINTVAL);
			this.AssignSystemFunction(DataType.kBUFFER, // this型 メソッドと見なされる
				"radius", ProgramRam.cmdRadius, 0, DataType.kINTVAL);
			this.AssignSystemFunction(DataType.kBUFFER, // this型 メソッドと見なされる
				"setCenterX", ProgramRam.cmdSetCenterX, 1, 13);
			this.AssignSystemFunction(DataType.kBUFFER, // this型 メソッドと見なされる
				"setCenterY", ProgramRam.cmdSetCenterY, 1, 13);
			this.AssignSystemFunction(DataType.kBUFFER, // this型 メソッドと見なされる
				"setRadius", ProgramRam.cmdSetRadius, 1, 13);
			this.AssignSystemFunction(DataType.kBUFFER, // this型 メソッドと見なされる
				"blockCopy", ProgramRam.cmdBlockCopy, 10, 13);
			this.AssignSystemFunction(DataType.kBUFFER, // this型 メソッドと見なされる
				"width", ProgramRam.cmdWidth, 2, 13);
			this.AssignSystemFunction(DataType.kBUFFER, // this型 メソッドと見なされる
				"height", ProgramRam.cmdHeight, 2, 13);
			this.AssignSystemFunction(DataType.kBUFFER, // this型 メソッドと見なされる
				"getClipboardBitmap", ProgramRam.cmdGetClipboardBitmap, 2, 13);
			this.AssignSystemFunction(DataType.kBUFFER, // this型 メソッドと見なされる
				"setClipboard", ProgramRam.cmdSetClipboard, 2, 13);
			this.AssignSystemFunction(DataType.kBUFFER, // this型 メソッドと見なされる
				"createHistgram", ProgramRam.cmdCreateHistgram, 5, 13);
			this.AssignSystemFunction(DataType.kBUFFER, // this型 メソッドと見なされる
				"createSeeingGraph", ProgramRam.cmdCreateSeeingGraph, 4, 13);
			this.AssignSystemFunction(DataType.kBUFFER, // this型 メソッドと見なされる
				"seeingLevel", ProgramRam.cmdSeeingLevel, 0, DataType.kDOUBLEVAL);
			this.AssignSystemFunction(DataType.kBUFFER, // this型 メソッドと見なされる
				"equalityLevel", ProgramRam.cmdEqualityLevel, 0, DataType.kDOUBLEVAL);
			this.AssignSystemFunction(DataType.kBUFFER, // this型 メソッドと見なされる
				"drawScaleLongitude", ProgramRam.cmdDrawScaleLongitude, 5,
				13);
			this.AssignSystemFunction(DataType.kBUFFER, // this型 メソッドと見なされる
				"drawScaleLatitude", ProgramRam.cmdDrawScaleLatitude, 5,
				13);
			this.AssignSystemFunction(DataType.kBUFFER, // this型 メソッドと見なされる
				"drawEWLine", ProgramRam.cmdDrawEWLine, 2,
				13);
			this.AssignSystemFunction(DataType.kBUFFER, // this型 メソッドと見なされる
				"drawEWSign", ProgramRam.cmdDrawEWSign, 4,
				13);
			this.AssignSystemFunction(DataType.kBUFFER, // this型 メソッドと見なされる
				"drawNSSign", ProgramRam.cmdDrawNSSign, 4,
				13);
			this.AssignSystemFunction(DataType.kDOUBLEVAL, // this型 メソッドと見なされる
				"toMJD", ProgramRam.cmdToMJD, 2, DataType.kDOUBLEVAL);
			this.AssignSystemFunction(DataType.kDOUBLEVAL, // this型 メソッドと見なされる
				"calcP", ProgramRam.cmdCalcP, 2, DataType.kDOUBLEVAL);
			this.AssignSystemFunction(DataType.kDOUBLEVAL, // this型 メソッドと見なされる
				"calcB0", ProgramRam.cmdCalcB0, 2, DataType.kDOUBLEVAL);
			this.AssignSystemFunction(DataType.kDOUBLEVAL, // this型 メソッドと見なされる
				"calcL0", ProgramRam.cmdCalcL0, 2, DataType.kDOUBLEVAL);
			this.AssignSystemFunction(DataType.kCONTROL, 
				"setText", ProgramRam.cmdControlSetString, 2, 13);
			this.AssignSystemFunction(DataType.kCONTROL, 
				"getText", ProgramRam.cmdControlGetString, 1, DataType.kSTRING);
			this.AssignSystemFunction(DataType.kCONTROL, 
				"setInteger", ProgramRam.cmdControlSetInteger, 2, 13);
			this.AssignSystemFunction(DataType.kCONTROL, 
				"getInteger", ProgramRam.cmdControlGetInteger, 1, DataType.kINTVAL);
			this.AssignSystemFunction(DataType.kCONTROL, 
				"showImage", ProgramRam.cmdControlShowImage, 1, 13);
			this.AssignSystemFunction(0, 
				"getExtention", ProgramRam.cmdGetExtention, 0, DataType.kSTRING);
			this.AssignSystemFunction(0, 
				"withoutExtention", ProgramRam.cmdWithoutExtention, 0, DataType.kSTRING);
			this.AssignSystemFunction(0, 
				"getDirectoryName", ProgramRam.cmdGetDirectoryName, 0, DataType.kSTRING);
			this.AssignSystemFunction(0, 
				"now", ProgramRam.cmdNow, 0, DataType.kDATETIME);
			this.AssignSystemFunction(DataType.kCONTROL, // this型 メソッドと見なされる
				"addMenu", ProgramRam.cmdAddMenu, 2, 13);
		}

		// 文字列名称の変数または関数を探索する。
		public int findSystemFunction(string fname) {
			// An empty name returns -1 at once; -1 is also the answer when no system function has
			// the name.
			if (fname=="") {
				return(-1);
			}
			else {
				// The scan runs upward over the whole table and skips null slots and same-named
				// symbols of other types. It returns the funcNo of the lowest-indexed matching
				// system function, which is the command number given to AssignSystemFunction.
				for (int i=0; i<myAreaSize; i++) {
					if (myWordTable[i]==null) continue;
					if (myWordTable[i].VariableName==fname) {
						if (myWordTable[i].VarType==DataType.kSYSTEMFUNCTION) {
							return(myWordTable[i].GetSystemFunction().funcNo);
						}
					}
				}
				return(-1);
			}
		}

		/// <summary>
		/// Returns the funcNo stored for a user function, which AssignUserFunction and
		/// UpdateUserFunction fill from funcAddr, or -1 when the name is empty or no user function
		/// has it.
		/// </summary>
		public int findUserFunction(string fname) {
			if (fname=="") {
				return(-1);
			}
			else {
				// Scanning from the top down means that if AssignUserFunction registered the same
				// name twice, the entry at the higher index is found first.
				for (int i=myAreaSize-1; i>=0; i--) { // 再コンパイルでは最後の定義が有効
					if (myWordTable[i]==null) continue;
					if (myWordTable[i].VariableName==fname) {
						if (myWordTable[i].VarType==DataType.kUSERFUNCTION) {
							return(myWordTable[i].GetUserFunction().funcNo);
						}
					}
				}
				return(-1);
			}
		}
		/// <summary>
		/// Scans upward and returns the classType of the first function symbol of either kind with
		/// this name. For the built-ins that is 0 for free functions and the receiver's code for
		/// methods, such as kINTVAL for toString. -1 means an empty name or no function with that
		/// name, so -1 and 0 are distinct answers.
		/// </summary>
		public int findFuncOrMethod(string fname) {
			if (fname=="") {
				return(-1);
			}
			else {
				for (int i=0; i<myAreaSize; i++) {
					if (myWordTable[i]==null) continue;
					if (myWordTable[i].VariableName==fname) {
						if (myWordTable[i].VarType==DataType.kUSERFUNCTION) {
							return(myWordTable[i].GetUserFunction().classType);
						}
						if (myWordTable[i].VarType==DataType.kSYSTEMFUNCTION) {
							return(myWordTable[i].GetSystemFunction().classType);
						}
					}
				}
				return(-1);
			}
		}
		/// <summary>
		/// Returns the argc registered for the lowest-indexed function of either kind with this
		/// name, for example 1 for print and 3 for toString, or -1 when the name is empty or
		/// matches no function.
		/// </summary>
		public int findFunctionArgCount(string fname) {
			if (fname=="") {
				return(-1);
			}
			else {
				for (int i=0; i<myAreaSize; i++) {
					if (myWordTable[i]==null) continue;
					if (myWordTable[i].VariableName==fname) {
						if (myWordTable[i].VarType==DataType.kSYSTEMFUNCTION) {
							return(myWordTable[i].GetSystemFunction().argc);
						}
						if (myWordTable[i].VarType==DataType.kUSERFUNCTION) {
							return(myWordTable[i].GetUserFunction().argc);
						}
					}
				}
				return(-1);
			}
		}

		/// <summary>
		/// Reports whether slot ix holds a symbol; an ix outside 0 to Size-1 makes the array access
		/// throw IndexOutOfRangeException rather than return false.
		/// </summary>
		public bool Enabled(int ix) {
			return(myWordTable[ix]!=null);
		}

		/// <summary>
		/// Read-only access to a slot by array index. An empty slot pops up a modal error box
		/// naming the index and then yields null, so callers still have to check the result. An
		/// index outside the table throws instead.
		/// </summary>
		public SSymbol this[int ix] {
			get {
				if (myWordTable[ix]==null) {
					MessageBox.Show("初期化されていないメモリをアクセスしようとしました。 ADR="+ix.ToString(),
						"DataRAM", MessageBoxButtons.OK, MessageBoxIcon.Hand);
					return(null);
				}
				else return(myWordTable[ix]);
			}
		}

		/// <summary>
		/// Capacity of the table, fixed at 300 by the constructor; the highest valid index is
		/// Size-1.
		/// </summary>
		public int Size
		{
			get
			{
				return myAreaSize;
			}
		}

		////  配列の索引IX を返す。ADDRESSではないことに注意！！！

		public int SerchVarName(string varName)
		{
			// Scans from myMaxUse down to 0, so the symbol in the highest slot wins and locals
			// appended above globals shadow globals of the same name. The match ignores type, so a
			// function name is found too. An empty name matches the unnamed slots written by
			// AllocStack and by the offset form of AssignVariable.
			for(int ix=myMaxUse; ix>=0; ix--) {
				if (myWordTable[ix]==null) continue;

				if (myWordTable[ix].VariableName==varName) {
					return(ix);
				}
			}
			// No slot holds the name.
			return(-1);
		}

		/// <summary>
		/// Reserves a frame of size value slots above myMaxUse, preceded by one kMEMORY header slot
		/// whose payload records the block's first and last index. It returns the base index, the
		/// slot right after the header, and the header always sits at base-1, which ExtendStack and
		/// DeallocStack rely on. Example with myMaxUse 120 and size 5: the header goes to 120, the
		/// block is 121..125, myMaxUse becomes 126 and 121 is returned.
		/// </summary>
		public int AllocStack(int size) {
			// The test leaves room for the header: it fails once myMaxUse+size reaches 300. With
			// myMaxUse 290 the largest size accepted is 9, which uses header slot 290 and block
			// 291..299.
			if (myAreaSize <= myMaxUse+size) {
				return(-1);  // スタック領域をオーバーフロー
			}
			else {
				myWordTable[myMaxUse++]=new SSymbol("", DataType.kMEMORY, "(local)"); // 管理属性だけ書き入る
				// Read after the increment, so it is the header index plus one.
				int for_return=myMaxUse;
				DataOfHeapManagement mng=new DataOfHeapManagement(myMaxUse, myMaxUse+size-1);
				// Stored unlocked, and the header's payload is the record object itself, so
				// changes ExtendStack makes to heapEnd through GetHeapManagement are seen later by
				// DeallocStack.
				myWordTable[for_return-1].VarSet(mng, false);
				myMaxUse+=size;
				return(for_return);
			}
		}

		/// <summary>
		/// Grows the frame whose base is baseAddr by one slot at its end, raises myMaxUse by one
		/// with it and returns the new last index; a frame 121..125 becomes 121..126 and 126 is
		/// returned. It returns -1 when baseAddr is not positive or the slot before it is empty or
		/// not a frame header.
		/// </summary>
		public int ExtendStack(int baseAddr) {
			if (baseAddr<=0) {
				return(-1);
			}
			else if (myWordTable[baseAddr-1]==null) {
				return(-1);
			}
			else if (myWordTable[baseAddr-1].VarType==DataType.kMEMORY) {
				myWordTable[baseAddr-1].GetHeapManagement().heapEnd++;
				myMaxUse++;
				return(myWordTable[baseAddr-1].GetHeapManagement().heapEnd);
			}
			else {
				return(-1);  // BaseAddressのチェック！
			}
		}

		/// <summary>
		/// Releases the frame whose base is baseAddr: every occupied slot from heapStart to heapEnd
		/// is disposed and set to null. myMaxUse then falls back to the header index, so the next
		/// append or AllocStack reuses it and anything above the frame is given up as well. Returns
		/// 1 on success and -1 when the slot before baseAddr is empty or not a header.
		/// </summary>
		public int DeallocStack(int baseAddr) {
			// A baseAddr of 1 would put the header in slot 0, so 1 and below are refused.
			if (baseAddr<=1) {
				return(-1); // ヒープの先頭だけには言及しない。
			}
			else if (myWordTable[baseAddr-1]==null) {
				return(-1);  // toAddressのobjectが存在しない
			}
			else if (myWordTable[baseAddr-1].VarType==DataType.kMEMORY) {
				DataOfHeapManagement mng=myWordTable[baseAddr-1].GetHeapManagement();
				if (mng==null) ;
				else {
					// The bounds come from the record, so slots added by ExtendStack are cleared
					// too; empty slots inside the block are skipped.
					for (int i=mng.heapStart; i<=mng.heapEnd; i++) {
						if (myWordTable[i]==null) continue;
						myWordTable[i].Dispose();
						myWordTable[i]=null; // 空き領域として、回収する。
					}
				}
				myMaxUse=baseAddr-1;  // 呼び出し側の状態に戻す
				// The header symbol stays in its slot with its payload dropped; unlike the block
				// slots it is not set to null, and the next append writes over it.
				myWordTable[baseAddr-1].Dispose(); // 自分自身も片付けて、管理属性も消滅させる
				return(1);
			}
			else {
				return(-1);  // toAddressのオブジェクトが不正
			}
		}
	
		/// <summary>
		/// Writes an unnamed symbol of type dType at baseIx+offset, replacing whatever was there,
		/// and returns 0, or -1 when that index reaches the table size.
		/// </summary>
		public int AssignVariable(int baseIx, int offset, int dType, string componentName) {
			if (myAreaSize <= (baseIx+offset)) {
				return(-1);  // オーバーフロー
			}
			else {
				myWordTable[baseIx+offset]=new SSymbol("", dType, componentName); // 名前なし、スタック領域のオフセットに配置
				// For example baseIx 121, offset 7 and myMaxUse 126 give slot 128 and raise
				// myMaxUse to 129; a slot below myMaxUse leaves it unchanged.
				if (myMaxUse<=baseIx+offset) myMaxUse=baseIx+offset+1; // 本体の局所変数も次の呼び出しの領域と重ねない
				return(0);
			}
		}

		// 関数リターン型にUnknownを指定できる。
		// 未定義の値の型
		//     selfなら、自分の値
		//     myReturn(global)なら、委ねられる値
		public int AssignVariable(string varName, string varTypeString, string componentName) {
			// Declares a named entry at myMaxUse and advances it, returning 1. For a type name
			// GetTypeCode does not know it returns -2, writes no slot and leaves myMaxUse
			// unchanged.
			int index=myMaxUse;
			// 変数宣言だけだから、データは未定義なのだ。
			if (varTypeString=="Unknown") {
				// The SSymbol constructor gives a kBITMAP symbol no payload, so it stays null
				// until a MonoBitmap is stored with VarSet.
				myWordTable[index]=new SSymbol(varName, DataType.kBITMAP, componentName); // 非保証型に対しては「自由型」を割り当てる
				myMaxUse++;
				return(1); //  型情報の読み込み前なので、保留
			}
			else {
				int vType=DataType.GetTypeCode(varTypeString); // 正規化しておいて、本当の変数の型を得る
				if (vType<0) return(-2);  // 未知の型名である
				else {
					myWordTable[index]=new SSymbol(varName, vType, componentName);
					myMaxUse++;
					return(1); // 型情報が読み込み済みなのでＯＫ。目的の型で宣言
				}
			}
		}

		// 表層構文的には関数の引数宣言と同一である。
		public int AssignVariable(int Ix, string varName, string varTypeString) {
			// Writes at the given index without touching myMaxUse, so Ix must already lie in
			// reserved space such as a frame. Every entry here is tagged "(local)", which
			// Forget("(local)") matches. Returns Ix, or -2 for an unknown type name.
			if (varTypeString=="Unknown") {
				myWordTable[Ix]=new SSymbol(varName, DataType.kBITMAP, "(local)"); // 非保証型に対しては「自由型」を割り当てる
			}
			else {
				int vType=DataType.GetTypeCode(varTypeString); // 正規化しておいて、本当の変数の型を得る
				if (vType<0) return(-2);  // 未知の型名である
				myWordTable[Ix]=new SSymbol(varName, vType, "(local)");
			}
			return(Ix);
		}

		public int AssignValueTypeName(string typeName, int typeValue) {
			return(-1);
		}

		/// <summary>
		/// Appends a locked system-function symbol at myMaxUse under the component "System" and
		/// returns its index, or -1 when all slots are used. VarSet copies the record built here
		/// field by field into the symbol's own payload. The lock makes any later VarSet on this
		/// symbol return ResultFixedConstAssigned.
		/// </summary>
		public int AssignSystemFunction(int classType, string funcName, int funcNo, int argc, int returnType) {
			if (myMaxUse < myAreaSize) {
				int index=myMaxUse;
				myWordTable[index]=new SSymbol(funcName, DataType.kSYSTEMFUNCTION, "System");
				DataOfSystemFunction fn=new DataOfSystemFunction();
				fn.funcNo=funcNo;
				fn.returnType=returnType;
				fn.argc=argc;
				fn.classType=classType;
				myWordTable[index].VarSet(fn, true); // 再代入不能(locked)
				myMaxUse++;
				return(index);
			}
			else return(-1); // 表を作りすぎ
		}

		/// <summary>
		/// Works like AssignSystemFunction for a user function: funcAddr is stored as funcNo, which
		/// findUserFunction returns, and the symbol is tagged with argComponentName so Forget can
		/// remove it. The entry is locked, so changing it later goes through UpdateUserFunction.
		/// </summary>
		public int AssignUserFunction(string argComponentName, int classType, string funcName,
																	int funcAddr, int argc, int returnType) {
			if (myMaxUse < myAreaSize) {
				int index=myMaxUse;
				myWordTable[index]=new SSymbol(funcName, DataType.kUSERFUNCTION, argComponentName);
				DataOfUserFunction fn=new DataOfUserFunction();
				fn.funcNo=funcAddr;
				fn.returnType=returnType;
				fn.argc=argc;
				fn.classType=classType;
				myWordTable[index].VarSet(fn, true); // 再代入不能
				myMaxUse++;
				return(index);
			}
			else return(-1); // 表を作りすぎ
		}

		/// <summary>
		/// Rewrites the user-function entry at ix in place, keeping its name and slot so indexes
		/// already handed out stay valid, and returns ix.
		/// </summary>
		public int UpdateUserFunction(string argComponentName, int ix, int classType, string funcName,
																	int funcAddr, int argc, int returnType) {
			{
				DataOfUserFunction fn=new DataOfUserFunction();
				fn.funcNo=funcAddr;
				fn.returnType=returnType;
				fn.argc=argc;
				myWordTable[ix].componentName=argComponentName; // 最終型情報に更新
				// Clearing the lock has to come before VarSet: with FixedConst still true, VarSet
				// would return ResultFixedConstAssigned and keep the old record. VarSet then locks
				// the entry again.
				myWordTable[ix].FixedConst=false; // 定義時の仮登録のロックを外して更新する
				myWordTable[ix].VarSet(fn, true); // 再代入不能
				return(ix);
			}
		}

		//　所属名に基づき、複数の定義を抹消する
		public void Forget(string argComponentName) {
			// Disposes and nulls every slot below myMaxUse whose componentName equals the
			// argument. myMaxUse is not lowered, so the freed slots stay as holes that lookups
			// skip. Forget("System") would remove the built-ins registered by the constructor.
			for(int i=0; i<myMaxUse; i++) {
				if (myWordTable[i]==null) continue;

				if (myWordTable[i].componentName==argComponentName) {
						myWordTable[i].Dispose(); // 識別先の動的領域を回収
						myWordTable[i]=null; // GCの配慮
				}
			}
		}

		/// <summary>
		/// Builds a text dump of slots 0 to myMaxUse with one line per slot: a slash and the index
		/// padded to six digits, then "(N/A)" for an empty slot. Otherwise it shows the name, " : "
		/// and the type name, plus " = value" for integers and " @ component" when the component is
		/// not empty. An integer x holding 5 in slot 3 under "(local)" gives "/000003 x : ", its
		/// type name, then " = 5 @ (local)".
		/// </summary>
		public string DefinedSymbols() {
			string for_return="";
			for(int i=0; i<=myMaxUse; i++) {
				for_return=for_return+"/"+i.ToString("D6")+" ";
				if (myWordTable[i]==null) {
					for_return+="(N/A)\n";
				}
				else {
					for_return+=myWordTable[i].VariableName;
					for_return=for_return+" : "+(DataType.GetTypeName(myWordTable[i].VarType));
					// Only integers show a value; the other listed cases add nothing to the line.
					switch (myWordTable[i].VarType) {
					case DataType.kINTVAL:
						for_return=for_return+" = "+myWordTable[i].GetInteger().ToString();
						break;
					case DataType.kBOOL:
						break;
					case DataType.kSYSTEMFUNCTION:
						break;
					case DataType.kUSERFUNCTION:
						break;
					}
					if (myWordTable[i].componentName!="") for_return=for_return+" @ "+myWordTable[i].componentName;
					for_return+="\n";
				}
			}
			return(for_return);
		}
	}
}

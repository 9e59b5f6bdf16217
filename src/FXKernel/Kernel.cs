/*
 * Manages up to ten execution units. Each unit has its own program memory, source, executor, data
 * stack and call stack, all indexed by the same area number, and all units share one symbol
 * memory, myDataRam. Source is loaded from a file or URL into an area, and DoCompile parses it
 * line by line into that area's program memory and marks the unit cCPU起動. call looks up a named
 * entry in areas 1 and up and passes it to Execute, which takes the first free executor, runs it
 * inline or on a new thread, and turns its termination code into resultString and ErrorMessage.
 * cmdExecute compiles a single command line into area 0 and runs it.
 */
using System;
using System.Net;
using System.Text;
using System.IO;
using System.Threading;
using System.Windows.Forms;
namespace FXKernel
{
	/// <summary>
	/// This is the main kernel
	/// </summary>
	public class Kernel : ExternInterface
	{
		/// <summary>
		/// Size of every per-area array. Area 0 holds the interactive command, while call and
		/// getCallEntryName search only areas 1 and up.
		/// </summary>
		private const int MaxPU = 10;
		/// <summary>
		/// Unit status values; call and getCallEntryName skip any unit whose status is below
		/// cCPU休止.
		/// </summary>
		public const int cCPU無効 = 0;
		public const int cCPU休止 = 1;
		public const int cCPU起動 = 2;
		private ProgramRam[] myPgmRam;
		private SourceStacker[] myPgmSrc;
		private Executor[] myCpu;
		private DataStackRam[] myDataStack;
		private CallStack[] myCallStack;
		/// <summary>
		/// Shared by all areas, so symbols defined by any compile are visible to every unit.
		/// </summary>
		private FullWord myDataRam;
		private BasicConsole console;

		public string ErrorMessage;
		/// <summary>
		/// Set by DoCompile, cmdExecute and call, cleared on errors; it keeps the ExecuteA loop
		/// running.
		/// </summary>
		private bool run;
		public string asm;

		public bool NoExec;
		public string inputString;
		public string resultString;

		/// <summary>
		/// CONSTRUCTOR
		/// </summary>
		public Kernel()
		{
			myPgmRam = new ProgramRam[MaxPU];
			myPgmSrc = new SourceStacker[MaxPU];
			myCpu = new Executor[MaxPU];
			myDataStack = new DataStackRam[MaxPU];
			myCallStack = new CallStack[MaxPU];
			SSymbol fword;
			fword = new SSymbol("nil", 13, "System");
			myDataRam = new FullWord(fword);

			int ix;
			for (ix=0;ix<Kernel.MaxPU;ix++)
			{
				myCpu[ix] = new Executor();
				myCpu[ix].MyUnitNumber = ix;
				myCpu[ix].ManagementStatus = cCPU無効;
			}

			run = false;
			ErrorMessage = "";
		}

		/// <summary>
		/// Only non-null callbacks are copied, so a handler already set on an executor is not
		/// cleared. Call this after the delegates are registered, because later changes are not
		/// copied on their own.
		/// </summary>
		public void Init()
		{
			for(int CPUX=0;CPUX<Kernel.MaxPU;CPUX++)
			{
				if (myCpu[CPUX] == null) continue;
				if (myImgOutputFunc != null)
				{
					myCpu[CPUX].extIF.myImgOutputFunc = myImgOutputFunc;
				}
				if (myStdOutFunc != null)
				{
					myCpu[CPUX].extIF.myStdOutFunc = myStdOutFunc;
				}
				if (myControlSetStringValueFunc != null)
				{
					myCpu[CPUX].extIF.myControlSetStringValueFunc = myControlSetStringValueFunc;
				}
				if (myControlGetStringValueFunc != null)
				{
					myCpu[CPUX].extIF.myControlGetStringValueFunc = myControlGetStringValueFunc;
				}
				if (myControlSetIntegerValueFunc != null)
				{
					myCpu[CPUX].extIF.myControlSetIntegerValueFunc = myControlSetIntegerValueFunc;
				}
				if (myControlGetIntegerValueFunc != null)
				{
					myCpu[CPUX].extIF.myControlGetIntegerValueFunc = myControlGetIntegerValueFunc;
				}
				if (myCPUStartEventFunc != null)
				{
					myCpu[CPUX].extIF.myCPUStartEventFunc = myCPUStartEventFunc;
				}
				if (myCPUTermEventFunc != null)
				{
					myCpu[CPUX].extIF.myCPUTermEventFunc = myCPUTermEventFunc;
				}
				if (myMenuItemAddFunc != null)
				{
					myCpu[CPUX].extIF.myMenuItemAddFunc = myMenuItemAddFunc;
				}
			}
		}

		/// <summary>
		/// Runs the program of area starting at address adr on the first executor whose status is
		/// cCPU無効. That executor may have a different index from area, and its own data and call
		/// stacks are used.
		/// </summary>
		public void Execute(int area, int adr, bool atomic)
		{
			ErrorMessage = "";
			int cpu = -1;
			for (int ix=0;ix<MaxPU;ix++)
			{
				if (myCpu[ix].ManagementStatus == cCPU無効)
				{
					cpu = ix;
					break;
				}
			}

			if (cpu == -1)
			{
				resultString = "空いているCPUがありません。";
				ErrorMessage = resultString;
				return;
			}
			myCpu[cpu].InputString = inputString;
			myCpu[cpu].ClearOutput();
			myCpu[cpu].Enabled = true;
			// A fresh data stack is created for every run, with its program counter set to the
			// entry address.
			myDataStack[cpu] = new DataStackRam();
			myDataStack[cpu].ProgramCounter = adr;
			
			myCallStack[cpu] = new CallStack();
			myCpu[cpu].HoldArgs(myPgmRam[area], myDataStack[cpu], myDataRam, myCallStack[cpu], myPgmSrc[area]);
			
			// Atomic runs block the caller and handle the termination code here. The threaded
			// branch returns at once, leaves resultString untouched and does not reset the
			// executor's status.
			if (atomic)
			{
				myCpu[cpu].exec();
				int termCode = myCpu[cpu].terminationCode;

				switch (termCode)
				{
					case Executor.terminateNormaly:
						// Output replaces resultString only when it is non-empty, and the executor
						// is then marked free again.
						if (myCpu[cpu].OutputString != "") resultString = myCpu[cpu].OutputString;
						myCpu[cpu].ManagementStatus = cCPU無効;
						break;
					case Executor.terminateRunProgram:
						// The file name and target area are read as arguments 0 and 1 before
						// dropToAnchor discards their frame.
						string fileName = myDataStack[cpu].getArgString(0, myDataRam);
						int CPUNo = myDataStack[cpu].getArgInteger(1, myDataRam);
						myDataStack[cpu].dropToAnchor();
						// Loading is refused when the target area equals the index of the executor
						// that is running.
						if (CPUNo == cpu)
						{
							resultString = "実行中の領域に読み込みはできません。";
							ErrorMessage = resultString;
							run = false;
						}
						else
						{
							LoadSource(fileName, CPUNo);
							DoCompile(CPUNo);
						}
						break;
					default:
						run = false;
						// Any other code is treated as a runtime error; the code is shown in
						// parentheses, followed by the executor's message.
						resultString = "実行時エラー：(" + termCode.ToString() + ")" + myCpu[cpu].errorMessage;
						myCpu[cpu].ManagementStatus = cCPU無効;
						ErrorMessage = resultString;
						break;
				}

			}
			else
			{
				Thread k = new Thread(new ThreadStart(myCpu[cpu].exec));
				k.Start();
			}

		}

		public void ShowConsole()
		{
			console = new BasicConsole();
			console.k = this;
			console.Show();
		}

		/// <summary>
		/// Editor callbacks always work on area 1: save the text there, compile it, and run its
		/// "run" entry.
		/// </summary>
		private int updateSource(string s, string filename)
		{
			setSource(1, s);
			SaveSource(filename, 1);
			return 1;
		}

		private int compileSource()
		{
			return DoCompile(1);
		}

		private int doRunFunc()
		{
			call("run", true);
			return 1;
		}

		public void ShowSourceEditor(int ix)
		{
			SourceEditor se = new SourceEditor(myPgmSrc, MaxPU, myDataRam);
			se.CallSourceUpdateFunc = updateSource;
			se.CallSourceCompileFunc = compileSource;
			se.CallRunFunc = doRunFunc;
			se.showText(ix);
			se.Show();
		}

		public void ShowClassBrowser2()
		{
			ObjectBrowser ob = new ObjectBrowser(myPgmSrc, MaxPU, myDataRam, this);
			ob.WriteOpen(1);
			ob.Add("Program Source", "Sources");
			ob.Add("Symbols", "Symbols");
			ob.WriteClose();
			ob.Show();
		}

		public string GetThisName
		{
			get { return Executor.thisName; }
		}
		public string GetThisVersion
		{
			get { return Executor.thisVersion; }
		}

		/// <summary>
		/// Runs area's executor in a loop and after each run moves to another unit with status
		/// cCPU起動. The loop only starts if run is already true. Other units use the data stack that
		/// DoCompile created for their area.
		/// </summary>
		public void ExecuteA(int area, int adr)
		{
			int termCode=0;
			ErrorMessage = "";

			int ix;
			for (ix=0;ix<Kernel.MaxPU;ix++)
			{
				if (myCpu[ix] == null) continue;
				if (myImgOutputFunc != null)
				{
					myCpu[ix].extIF.myImgOutputFunc = myImgOutputFunc;
				}
				if (myStdOutFunc != null)
				{
					myCpu[ix].extIF.myStdOutFunc = myStdOutFunc;
				}
				if (myControlSetStringValueFunc != null)
				{
					myCpu[ix].extIF.myControlSetStringValueFunc = myControlSetStringValueFunc;
				}
				if (myControlGetStringValueFunc != null)
				{
					myCpu[ix].extIF.myControlGetStringValueFunc = myControlGetStringValueFunc;
				}
				if (myControlSetIntegerValueFunc != null)
				{
					myCpu[ix].extIF.myControlSetIntegerValueFunc = myControlSetIntegerValueFunc;
				}
				if (myControlGetIntegerValueFunc != null)
				{
					myCpu[ix].extIF.myControlGetIntegerValueFunc = myControlGetIntegerValueFunc;
				}
				if (myCPUStartEventFunc != null)
				{
					myCpu[ix].extIF.myCPUStartEventFunc = myCPUStartEventFunc;
				}
				if (myCPUTermEventFunc != null)
				{
					myCpu[ix].extIF.myCPUTermEventFunc = myCPUTermEventFunc;
				}
			}

			int cpu;
			cpu = area;

			{
				myCpu[cpu].InputString = inputString;
			}

			myDataStack[cpu] = new DataStackRam();
			myDataStack[cpu].ProgramCounter = adr;

			while (run)
			{
				myCpu[cpu].HoldArgs(myPgmRam[cpu], myDataStack[cpu], myDataRam, myCallStack[cpu], myPgmSrc[cpu]);
				myCpu[cpu].exec();
				termCode = myCpu[cpu].terminationCode;

				switch (termCode)
				{
					case Executor.terminateNormaly:
						myCpu[cpu].ManagementStatus = cCPU休止;
						if (myCpu[cpu].OutputString != "") resultString = myCpu[cpu].OutputString;
						break;
					case Executor.terminateRunProgram:
						string fileName = myDataStack[cpu].getArgString(0, myDataRam);
						int CPUNo = myDataStack[cpu].getArgInteger(1, myDataRam);
						myDataStack[cpu].dropToAnchor();
						if (CPUNo == cpu)
						{
							resultString = "実行中の領域に読み込みはできません。";
							ErrorMessage = resultString;
							run = false;
						}
						else
						{
							LoadSource(fileName, CPUNo);
							DoCompile(CPUNo);
						}
						break;
					default:
						run = false;
						resultString = "実行時エラー：(" + termCode.ToString() + ")" + myCpu[cpu].errorMessage;
						ErrorMessage = resultString;
						break;
				}
				
				int cpuOld = cpu;
				// Takes the highest cCPU起動 index from cpu upward. Example: cpu 2 with units 2, 5
				// and 7 started gives 7. If only cpu itself qualifies, the next loop searches the
				// lower indexes and likewise takes the highest there.
				for (ix=cpu;ix<MaxPU;ix++)
				{
					if (myCpu[ix].ManagementStatus == cCPU起動)
					{
						cpu = ix;
					}
				}
				if (cpu == cpuOld)
				{
					for (ix=0;ix<cpu;ix++)
					{
						if (myCpu[ix].ManagementStatus == cCPU起動)
						{
							cpu = ix;
						}
					}
				}

				if (cpu == cpuOld)
				{
					// When no other unit is found and this one is no longer cCPU起動, the loop ends.
					if (myCpu[cpu].ManagementStatus != cCPU起動)
						run = false;
				}
			}
		}

		public void cmdExecute(string cmd, bool compile, bool cont)
		{
			int area = 0;
			LinePerser lp = new LinePerser();
			CodeGenerator cg = new CodeGenerator();

			if (cont == false)
			{
				lp.clear(); 
				lp.SetLine(cmd); 

				if (myCpu[area] == null)
				{
					myCpu[area] = new Executor();
				}

				myPgmRam[area] = new ProgramRam();
				myDataStack[area] = new DataStackRam();
				myCallStack[area] = new CallStack();

				myCpu[area].ManagementStatus = cCPU起動;
				myCpu[area].Enabled = true;

				int result = 0;
				ExpressionPerser exPsr=new ExpressionPerser();
				FormulaBuffer fbc;
				fbc = new FormulaBuffer();
				fbc.clear();
				exPsr.Persing(lp, fbc, myDataRam);
				result = cg.Generate(fbc, myPgmRam[area], myDataRam, 1);
				if (result != 1)
				{
					resultString = cg.errorMessage;
					return;
				}
				
				// Stores the disassembly of area 0 in asm so it can be shown.
				disAssembleAll(0);

				myCpu[0].InputString = inputString;


				run = true;
			}
			resultString = "";
			if (NoExec)
			{
				resultString = "stop: compile only.";
				run = false;
			}
			else
			{
				Execute(area, 0, true);
			}
		}

		public void disAssembleAll(int area)
		{
			if (myPgmRam[area] == null)
			{
				asm = "No program.";
			}
			else
			{
				asm = myPgmRam[area].disAssembleAll();
			}
		}

		public string symbolTable()
		{
			return myDataRam.DefinedSymbols();
		}

		// Download が取りに行くサイト
		public string DownloadSite = "http://sources.example/fsssrc/";

		/// <summary>
		/// Saves the downloaded file at the sourceProgramName path. Returns 0 on success and 1 if
		/// any exception is thrown.
		/// </summary>
		public int Download(string webname, string sourceProgramName)
		{
			string url = DownloadSite + webname;
			int err = 0;
			WebClient wc = new WebClient();
			try
			{
				wc.DownloadFile(url, sourceProgramName);
			}
			catch (Exception)
			{
				err = 1;
			}

			return err;
		}

		public int LoadSource(string sourceProgramName, int area)
		{
			int ch;
			int lineCount;
			// For URLs, text is read one character at a time. LF ends a line, CR is dropped, and
			// the text left at end of stream becomes the last line. Example: "a\r\nb" gives "a"
			// and "b", while "a\n" gives "a" and an empty line.
			if (sourceProgramName.StartsWith("http:", StringComparison.Ordinal))
			{
				myPgmSrc[area] = new SourceStacker();
				myPgmSrc[area].SourceFileName = sourceProgramName;
				lineCount = 0;

				using (WebClient wc = new WebClient())
				using (StreamReader st = new StreamReader(wc.OpenRead(sourceProgramName), System.Text.Encoding.Default))
				{
					ch = 0;
					string line = "";
					while (ch != -1)
					{
						ch = st.Read();
						if (ch == 10 || ch == -1)
						{
							myPgmSrc[area].AddLine(line);
							line = "";
							lineCount++;
						}
						else if (ch == 13)
							continue;
						else
							line = line + System.Convert.ToChar(ch);

					}
					st.Close();
				}
				if (lineCount == 0) return 1;

			}
			else
			{
				if (System.IO.File.Exists(sourceProgramName) == false)
				{
					ErrorMessage = "ファイルがありません。-" + sourceProgramName;
					return 1;
				}

				myPgmSrc[area] = new SourceStacker();
				myPgmSrc[area].SourceFileName = sourceProgramName;
				using (System.IO.StreamReader sr = new StreamReader(sourceProgramName, System.Text.Encoding.Default))
				{
					string s = "A";
					// The loop also passes the final null from ReadLine to AddLine.
					// LinePerser.SetLine treats a null line as having no words.
					while (s != null)
					{
						s = sr.ReadLine();
						myPgmSrc[area].AddLine(s);
						continue;
					}
					sr.Close();
				}
			}

			return 0;
		}


		public int SaveSource(string sourceProgramName, int area)
		{
			// Overwrites the file and ends each line with Environment.NewLine, using the system
			// default encoding, the same encoding LoadSource reads with.
			using (System.IO.StreamWriter sw = new StreamWriter(sourceProgramName, false, System.Text.Encoding.Default))
			{
				myPgmSrc[area].Open();
				while (!myPgmSrc[area].EOF)
				{
					sw.Write(myPgmSrc[area].ReadLine());
					sw.Write(System.Environment.NewLine);
					continue;
				}
				sw.Close();
			}

			return 0;
		}

		/// <summary>
		/// Resets the area's program, data and call memory even when it has no source, and then
		/// returns 1. One LinePerser is reused for every line, so lp.LineCount is the 1-based
		/// source line number in the error box. Compiling stops at the first line with a generator
		/// error. On success the unit is marked cCPU起動 and 0 is returned.
		/// </summary>
		public int DoCompile(int area)
		{
			LinePerser lp = new LinePerser();
			ExpressionPerser exPsr=new ExpressionPerser();
			FormulaBuffer fb=new FormulaBuffer();
			fb.clear();

			CodeGenerator cg = new CodeGenerator();
			myPgmRam[area] = new ProgramRam();
			myDataStack[area] = new DataStackRam();
			myCallStack[area] = new CallStack();

			if (myPgmSrc[area] == null) return 1;
			myPgmSrc[area].Open();
			string s = "A";
			while (!myPgmSrc[area].EOF)
			{
				s = myPgmSrc[area].ReadLine();
				lp.clear();
				lp.SetLine(s);
				fb.clear();
				exPsr.Persing(lp, fb, myDataRam);
				cg.Generate(fb, myPgmRam[area], myDataRam, lp.LineCount);
				if (cg.errorMessage != "")
				{
					MessageBox.Show("Line " + lp.LineCount + ":" + cg.errorMessage,
						"Initial load", MessageBoxButtons.OK, MessageBoxIcon.Error);
					break;
				}
			}
			myPgmSrc[area].Close();
			if (cg.errorMessage != "")
			{
				myCpu[area].ManagementStatus = cCPU無効;
				return 1;
			}

			myCpu[area].Enabled = true;
			myCpu[area].ManagementStatus = cCPU起動;
			run = true;

			return 0;
		}

		/// <summary>
		/// Searches areas 1 and up in order and runs the first one whose program has the entry.
		/// Returns 0 on success, and -1 when no area has the entry or the run left an error, which
		/// is also shown in a message box.
		/// </summary>
		public int call(string entryname, bool atomic)
		{
			int CPUX, entry;
			for (CPUX=1;CPUX<Kernel.MaxPU;CPUX++)
			{
				if (myCpu[CPUX].ManagementStatus < cCPU休止) continue;
				entry = myPgmRam[CPUX].findEntry(entryname);
				if (entry != -1)
				{
					run = true;
					myCpu[CPUX].ManagementStatus = cCPU起動;
					Execute(CPUX, entry, atomic);
					if (ErrorMessage != null)
					{
						if (ErrorMessage == "")
						{
							return 0;
						}
						MessageBox.Show("<" + ErrorMessage + ">",
							"実行エラー", MessageBoxButtons.OK, MessageBoxIcon.Error);
						return -1;
					}
					return 0;
				}
			}
			return -1;
		}
		
		private void karnelRun()
		{
			int ix=0;
			while (ix == 0)
			{
				Thread.Sleep(100);
			}
		}
		
		/// <summary>
		/// Uses the same search order as call; "N/A" means no area has the entry.
		/// </summary>
		public string getCallEntryName(string entryname)
		{
			int CPUX;
			string str;
			for (CPUX=1;CPUX<Kernel.MaxPU;CPUX++)
			{
				if (myCpu[CPUX].ManagementStatus < cCPU休止) continue;
				str = myPgmRam[CPUX].findEntryExternName(entryname);
				if (str != "N/A")
				{
					return str;
				}
			}
			return "N/A";
		}

		public void setSource(int ix, string src)
		{
			// Creates the area's source holder on first use, then replaces its whole text.
			if (myPgmSrc[ix] == null)
			{
				myPgmSrc[ix] = new SourceStacker();
			}
			myPgmSrc[ix].ReloadText(src);
		}

	}
}

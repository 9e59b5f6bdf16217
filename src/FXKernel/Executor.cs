/*
 * Runs compiled script code one instruction at a time. exec fetches an opcode from pram at pc,
 * dispatches it through cmdtbl, and keeps going until a handler returns false. HoldArgs must be
 * called first to attach the program store, the data stack, the variable store dram, the call
 * stack and srcs, and Enabled must be true or exec returns at once. Most handlers read inline
 * operands by advancing pc, take their arguments from the data stack above an anchor, read
 * variables in dram by index, then call dropToAnchor and push any result. basePtr offsets local
 * variable indexes across AllocStack, LocalCall and Ret, and stack.ProgramCounter carries pc
 * between exec calls.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace FXKernel
{
    public class Executor
    {
        ///<summary>スクリプト言語の名称を表す定数です。（文字列）</summary>
        public const string thisName = "Script language 八咫烏(yatagarasu)";

        ///<summary>スクリプト言語のバージョンを表す定数です。（文字列）</summary>
        public const string thisVersion = "0.15:2012/11/04";

        ///<summary>スクリプト言語エグゼキュータが正常に終了したことを識別する定数です。</summary>
        public const int terminateNormaly = 0;

        ///<summary>スクリプト言語エグゼキュータがメモリ保護違反(プログラム領域の不正アクセス、スタックオーバーフロー）によって終了状態であることを識別する定数です。</summary>
        public const int terminateMemoryProtected = 2;

        ///<summary>スクリプト言語エグゼキュータが不正な関数呼び出しによって終了状態であることを識別する定数です。</summary>
        public const int terminateIllegalFunctionCall = 3;

        ///<summary>スクリプト言語エグゼキュータがプログラムのロード要求によってexec関数から抜けたことを識別する定数です。呼び出し元が再度exec関数を呼び出せば、実行を再開できます。</summary>
        public const int terminateRunProgram = 5;

        ///<summary>スクリプト言語エグゼキュータが待機のために終了状態であることを識別する定数です。</summary>
        public const int terminateWaitFor = 6;

        /// <summary>
        /// Signature shared by every opcode handler. True lets exec fetch the next instruction.
        /// False ends the exec loop, either on an error with errorMessage set or on a deliberate
        /// stop such as halt, a ret that finds the address -1, or a program-load request.
        /// </summary>
        private delegate bool CommandTable();

        /// <summary>
        /// このスクリプト言語エグゼキュータの管理番号。
        /// </summary>
        public int MyUnitNumber;

        /// <summary>
        /// スクリプト言語エグゼキュータの実行状態を保有する変数。
        /// </summary>
        public int ManagementStatus;

        /// <summary>
        /// スクリプト言語エグゼキュータが動作可能であることに設定する変数。
        /// </summary>
        public bool Enabled;

        /// <summary>
        /// スクリプト言語エグゼキュータにexec関数から抜ける理由を設定する変数。
        /// </summary>
        public int terminationCode;

        /// <summary>
        /// スクリプト言語エグゼキュータに発生したエラーメッセージ文字列を保有する変数。
        /// </summary>
        public string errorMessage;

        /// <summary>
        /// Text handed in through InputString. The Input handler pushes it as a string result, and
        /// it stays in place until replaced, so every Input in a run sees the same text.
        /// </summary>
        private string myInputString;
        /// <summary>
        /// Text built by the latest print or printEx. It is read through OutputString and set to
        /// null by ClearOutput.
        /// </summary>
        private string myOutputString;
        /// <summary>
        /// Source line number set by the most recent line-counter instruction. It only appears in
        /// error messages, so it is only as current as the last such instruction the compiled code
        /// contains.
        /// </summary>
        private int myLineCounter;

        /// <summary>
        /// 外部インタフェースモジュールへの参照。
        /// </summary>
        public ExternInterface extIF;

        /// <summary>
        /// 不正な命令を処理するコマンドです。
        /// </summary>
        private CommandTable cmdStopRun;

        /// <summary>
        /// コマンドテーブルです。
        /// </summary>
        private CommandTable[] cmdtbl;

        /// <summary>
        /// コールスタックへの参照。
        /// </summary>
        private CallStack callStack;

        /// <summary>
        /// Opcodes and inline operands are read from here with fetch and fetchString at pc. Its
        /// OperationError flag is checked by exec right after each opcode fetch.
        /// </summary>
        private ProgramRam pram;
        /// <summary>
        /// Data stack shared by all handlers. Arguments sit above an anchor, results are pushed
        /// after dropToAnchor, and its ProgramCounter property keeps pc between exec calls.
        /// </summary>
        private DataStackRam stack;
        /// <summary>
        /// Variables are indexed here by the values getArgVarIx returns. Most handlers also pass it
        /// to the stack so that variable arguments can be resolved to their stored values.
        /// </summary>
        private FullWord dram;
        private SourceStacker srcs;

        /// <summary>
        /// プログラムカウンタです。
        /// </summary>
        private int pc;

        /// <summary>
        /// Base index of the current local frame in dram. AllocStack sets it; PushVarIxRel and
        /// TfrArgInternal add it to their operands; AssignValue and DeallocStack pass it to dram;
        /// LocalCall saves it and Ret restores it. It starts at 0, so relative indexes act as
        /// absolute ones until a frame is allocated.
        /// </summary>
        private int basePtr = 0;

        /// <summary>
        /// スクリプト言語エグゼキュータを生成します。
        /// </summary>
        public Executor()
        {
            // An empty errorMessage is what exec treats as "no failure", so it starts empty here.
            // Enabled starts false, so exec does nothing until the owner turns the unit on.
            errorMessage = "";
            Enabled = false;
            // Each executor gets its own ExternInterface. Printed text, images, control access,
            // menus and the CPU start and end events for this unit all go through it.
            extIF = new ExternInterface();
            myLineCounter = 0;

            // The table has 250 slots, but only slots 0 to 199 are prefilled below. exec refuses
            // any opcode outside 0 to 199 before it indexes the table.
            cmdtbl = new CommandTable[250];
            // One shared delegate for cmdExecStopRun goes into every prefilled slot first. An
            // opcode that gets no handler in the list below therefore stops exec with an
            // illegal-instruction message instead of hitting a null entry.
            cmdStopRun = new CommandTable(cmdExecStopRun);

            for (int i = 0; i < 200; i++)
            {
                cmdtbl[i] = cmdStopRun;
            }

            // Each opcode constant from ProgramRam now replaces its default slot. Adding an
            // instruction takes three things: a constant there, a handler in this class and an
            // assignment in this list. Its value must stay below 200 or exec will refuse it.
            cmdtbl[ProgramRam.cmdAnchor] = new CommandTable(cmdExecPushAnchor);
            cmdtbl[ProgramRam.cmdTargetObject] = new CommandTable(cmdExecTargetObject);
            cmdtbl[ProgramRam.cmdAdd] = new CommandTable(cmdExecAdd);
            cmdtbl[ProgramRam.cmdSub] = new CommandTable(cmdExecSub);
            cmdtbl[ProgramRam.cmdMul] = new CommandTable(cmdExecMul);
            cmdtbl[ProgramRam.cmdDivide] = new CommandTable(cmdExecDivide);
            cmdtbl[ProgramRam.cmdMuinus] = new CommandTable(cmdExecMuinus);
            cmdtbl[ProgramRam.cmdHalt] = new CommandTable(cmdExecHalt);
            cmdtbl[ProgramRam.cmdPrint] = new CommandTable(cmdExecPrint);
            cmdtbl[ProgramRam.cmdPrintEx] = new CommandTable(cmdExecPrintEx);
            cmdtbl[ProgramRam.cmdPushString] = new CommandTable(cmdExecPushString);
            cmdtbl[ProgramRam.cmdPushInteger] = new CommandTable(cmdExecPushInteger);
            cmdtbl[ProgramRam.cmdLoadImage] = new CommandTable(cmdExecLoadImage);
            cmdtbl[ProgramRam.cmdSaveImage] = new CommandTable(cmdExecSaveImage);
            cmdtbl[ProgramRam.cmdCall] = new CommandTable(cmdExecCall);
            cmdtbl[ProgramRam.cmdPushSystemObject] = new CommandTable(cmdExecPushSystemObject);
            cmdtbl[ProgramRam.cmdResizeImage] = new CommandTable(cmdExecResizeImage);
            cmdtbl[ProgramRam.cmdResizeWidth] = new CommandTable(cmdExecResizeWidth);
            cmdtbl[ProgramRam.cmdResizeHeight] = new CommandTable(cmdExecResizeHeight);
            cmdtbl[ProgramRam.cmdDrawString] = new CommandTable(cmdExecDrawString);
            cmdtbl[ProgramRam.cmdDrawStringFont] = new CommandTable(cmdExecStringFont);
            cmdtbl[ProgramRam.cmdExifYear] = new CommandTable(cmdExecExifYear);
            cmdtbl[ProgramRam.cmdExifMonth] = new CommandTable(cmdExecExifMonth);
            cmdtbl[ProgramRam.cmdExifDay] = new CommandTable(cmdExecExifDay);
            cmdtbl[ProgramRam.cmdExifHour] = new CommandTable(cmdExecExifHour);
            cmdtbl[ProgramRam.cmdExifMinute] = new CommandTable(cmdExecExifMinute);
            cmdtbl[ProgramRam.cmdExifSecond] = new CommandTable(cmdExecExifSecond);
            cmdtbl[ProgramRam.cmdExifDateTime] = new CommandTable(cmdExecExifDateTime);
            cmdtbl[ProgramRam.cmdExifExposureTime] = new CommandTable(cmdExecExifExposureTime);
            cmdtbl[ProgramRam.cmdExifISOSpeedRatings] = new CommandTable(cmdExecExifISOSpeedRatings);
            cmdtbl[ProgramRam.cmdExifModel] = new CommandTable(cmdExecExifModel);
            cmdtbl[ProgramRam.cmdExifFNumberStr] = new CommandTable(cmdExecExifFNumberStr);
            cmdtbl[ProgramRam.cmdLoadProgram] = new CommandTable(cmdExecLoadProgram);
            cmdtbl[ProgramRam.cmdThen] = new CommandTable(cmdExecThen);
            cmdtbl[ProgramRam.cmdElse] = new CommandTable(cmdExecElse);
            cmdtbl[ProgramRam.cmdWhile] = new CommandTable(cmdExecWhile);
            cmdtbl[ProgramRam.cmdPushVarIxRel] = new CommandTable(cmdExecPushVarIxRel);
            cmdtbl[ProgramRam.cmdPushVarIxAbs] = new CommandTable(cmdExecPushVarIxAbs);
            cmdtbl[ProgramRam.cmdSetVar] = new CommandTable(cmdExecSetVar);
            cmdtbl[ProgramRam.cmdAssignVar] = new CommandTable(cmdExecAssignVar);
            cmdtbl[ProgramRam.cmdInput] = new CommandTable(cmdExecInput);
            cmdtbl[ProgramRam.cmdToMJD] = new CommandTable(cmdExecToMJD);
            cmdtbl[ProgramRam.cmdCalcP] = new CommandTable(cmdExecCalcP);
            cmdtbl[ProgramRam.cmdCalcB0] = new CommandTable(cmdExecCalcB0);
            cmdtbl[ProgramRam.cmdCalcL0] = new CommandTable(cmdExecCalcL0);
            cmdtbl[ProgramRam.cmdToInteger] = new CommandTable(cmdToInteger);
            cmdtbl[ProgramRam.cmdToString] = new CommandTable(cmdExecToString);
            cmdtbl[ProgramRam.cmdToDouble] = new CommandTable(cmdExecToDouble);
            cmdtbl[ProgramRam.cmdShowImage] = new CommandTable(cmdExecShowImage);
            cmdtbl[ProgramRam.cmdFillColor] = new CommandTable(cmdExecFillColor);
            cmdtbl[ProgramRam.cmdGT] = new CommandTable(cmdExecGT);
            cmdtbl[ProgramRam.cmdGE] = new CommandTable(cmdExecGE);
            cmdtbl[ProgramRam.cmdLT] = new CommandTable(cmdExecLT);
            cmdtbl[ProgramRam.cmdLE] = new CommandTable(cmdExecLE);
            cmdtbl[ProgramRam.cmdEQ] = new CommandTable(cmdExecEQ);
            cmdtbl[ProgramRam.cmdNE] = new CommandTable(cmdExecNE);
            cmdtbl[ProgramRam.cmdCenterScan] = new CommandTable(cmdExecCenterScan);
            cmdtbl[ProgramRam.cmdCenterX] = new CommandTable(cmdExecCenterX);
            cmdtbl[ProgramRam.cmdCenterY] = new CommandTable(cmdExecCenterY);
            cmdtbl[ProgramRam.cmdRadius] = new CommandTable(cmdExecRadius);
            cmdtbl[ProgramRam.cmdSetCenterX] = new CommandTable(cmdExecSetCenterX);
            cmdtbl[ProgramRam.cmdSetCenterY] = new CommandTable(cmdExecSetCenterY);
            cmdtbl[ProgramRam.cmdSetRadius] = new CommandTable(cmdExecSetRadius);
            cmdtbl[ProgramRam.cmdBlockCopy] = new CommandTable(cmdExecBlockCopy);
            cmdtbl[ProgramRam.cmdWidth] = new CommandTable(cmdExecWidth);
            cmdtbl[ProgramRam.cmdHeight] = new CommandTable(cmdExecHeight);
            cmdtbl[ProgramRam.cmdGetClipboardBitmap] = new CommandTable(cmdExecGetClipboardBitmap);
            cmdtbl[ProgramRam.cmdSetClipboard] = new CommandTable(cmdExecSetClipboard);
            cmdtbl[ProgramRam.cmdGetThisVersion] = new CommandTable(cmdGetThisVersion);
            cmdtbl[ProgramRam.cmdCreateHistgram] = new CommandTable(cmdExecCreateHistgram);
            cmdtbl[ProgramRam.cmdCreateSeeingGraph] = new CommandTable(cmdExecCreateSeeingGraph);
            cmdtbl[ProgramRam.cmdSeeingLevel] = new CommandTable(cmdExecSeeingLevel);
            cmdtbl[ProgramRam.cmdEqualityLevel] = new CommandTable(cmdExecEqualityLevel);
            cmdtbl[ProgramRam.cmdAllocStack] = new CommandTable(cmdExecAllocStack);
            cmdtbl[ProgramRam.cmdDeallocStack] = new CommandTable(cmdExecDeallocStack);
            cmdtbl[ProgramRam.cmdAssignValue] = new CommandTable(cmdExecAssignValue);
            cmdtbl[ProgramRam.cmdLocalCall] = new CommandTable(cmdExecLocalCall);
            cmdtbl[ProgramRam.cmdRet] = new CommandTable(cmdExecRet);
            cmdtbl[ProgramRam.cmdIncludedSource] = new CommandTable(cmdExecIncludedSource);
            cmdtbl[ProgramRam.cmdForms] = new CommandTable(cmdExecForms);
            cmdtbl[ProgramRam.cmdControls] = new CommandTable(cmdExecControls);
            cmdtbl[ProgramRam.cmdControlSetString] = new CommandTable(cmdExecControlSetString);
            cmdtbl[ProgramRam.cmdControlGetString] = new CommandTable(cmdExecControlGetString);
            cmdtbl[ProgramRam.cmdControlSetInteger] = new CommandTable(cmdExecControlSetInteger);
            cmdtbl[ProgramRam.cmdControlGetInteger] = new CommandTable(cmdExecControlGetInteger);
            cmdtbl[ProgramRam.cmdControlShowImage] = new CommandTable(cmdExecControlShowImage);
            cmdtbl[ProgramRam.cmdTfrArgInternal] = new CommandTable(cmdExecTfrArgInternal);
            cmdtbl[ProgramRam.cmdLineCounter] = new CommandTable(cmdExecLineCounter);
            cmdtbl[ProgramRam.cmdArctan] = new CommandTable(cmdExecArctan);
            cmdtbl[ProgramRam.cmdArctan2] = new CommandTable(cmdExecArctan2);
            cmdtbl[ProgramRam.cmdSin] = new CommandTable(cmdExecSin);
            cmdtbl[ProgramRam.cmdCos] = new CommandTable(cmdExecCos);
            cmdtbl[ProgramRam.cmdTan] = new CommandTable(cmdExecTan);
            cmdtbl[ProgramRam.cmdSqrt] = new CommandTable(cmdExecSqrt);
            cmdtbl[ProgramRam.cmdPushSystemMethod] = new CommandTable(cmdExecPushSystemMethod);
            cmdtbl[ProgramRam.cmdPushUserMethod] = new CommandTable(cmdExecPushUserMethod);
            cmdtbl[ProgramRam.cmdApply] = new CommandTable(cmdExecApply);
            cmdtbl[ProgramRam.cmdGeneration] = new CommandTable(cmdExecGeneration);
            cmdtbl[ProgramRam.cmdRangeSharp] = new CommandTable(cmdExecRangeSharp);
            cmdtbl[ProgramRam.cmdDrawSphereMesh] = new CommandTable(cmdExecDrawSphereMesh);
            cmdtbl[ProgramRam.cmdDrawEquator] = new CommandTable(cmdExecDrawEquator);
            cmdtbl[ProgramRam.cmdGetResolution] = new CommandTable(cmdExecGetResolution);
            cmdtbl[ProgramRam.cmdSetResolution] = new CommandTable(cmdExecSetResolution);
            cmdtbl[ProgramRam.cmdDrawScaleLongitude] = new CommandTable(cmdExecDrawScaleLongitude);
            cmdtbl[ProgramRam.cmdDrawScaleLatitude] = new CommandTable(cmdExecDrawScaleLatitude);
            cmdtbl[ProgramRam.cmdDrawEWLine] = new CommandTable(cmdExecDrawEWLine);
            cmdtbl[ProgramRam.cmdDrawEWSign] = new CommandTable(cmdExecDrawEWSign);
            cmdtbl[ProgramRam.cmdDrawNSSign] = new CommandTable(cmdExecDrawNSSign);
            cmdtbl[ProgramRam.cmdECProjection] = new CommandTable(cmdExecECProjection);
            cmdtbl[ProgramRam.cmdECProjectionMesh] = new CommandTable(cmdExecECProjectionMesh);
            cmdtbl[ProgramRam.cmdPenColor] = new CommandTable(cmdExecPenColor);
            cmdtbl[ProgramRam.cmdNew] = new CommandTable(cmdExecNew);
            cmdtbl[ProgramRam.cmdConstructor] = new CommandTable(cmdExecConstructor);
            cmdtbl[ProgramRam.cmdGetExtention] = new CommandTable(cmdExecGetExtension);
            cmdtbl[ProgramRam.cmdWithoutExtention] = new CommandTable(cmdExecWithoutExtention);
            cmdtbl[ProgramRam.cmdGetDirectoryName] = new CommandTable(cmdExecGetDirectoryName);
            cmdtbl[ProgramRam.cmdNow] = new CommandTable(cmdExecNow);
            cmdtbl[ProgramRam.cmdAddMenu] = new CommandTable(cmdExecAddMenu);
            cmdtbl[ProgramRam.cmdRotateImage] = new CommandTable(cmdExecRotateImage);
            cmdtbl[ProgramRam.cmdFlipImage] = new CommandTable(cmdExecFlipImage);
            cmdtbl[ProgramRam.cmdRotateCopyImage] = new CommandTable(cmdExecRotateCopyImage);
        }

        /// <summary>
        /// スクリプト言語の標準入力を処理する機能を有するオブジェクトです。
        /// </summary>
        public string InputString
        {
            // Write-only. The value is read when a script executes the Input instruction, so it
            // must be set before that instruction runs.
            set { myInputString = value; }
        }

        /// <summary>
        /// スクリプト言語の標準出力を処理する機能を有するオブジェクト。
        /// </summary>
        public string OutputString
        {
            // Holds only the text of the latest print or printEx, because each one replaces the
            // text rather than appending to it. It is null until the first print and after
            // ClearOutput.
            get { return myOutputString; }
        }

        /// <summary>
        /// スクリプト言語の標準出力を完全に空にする。
        /// </summary>
        public void ClearOutput()
        {
            // This is null rather than an empty string, so callers reading OutputString afterwards
            // must allow for null.
            myOutputString = null;
        }

        private void setErrorMessage(string cmd, string msg)
        {
            errorMessage = cmd + ":" + msg + "/PC=" + pc.ToString() + " Line=" + myLineCounter.ToString();
        }

        /// <summary>
        /// Marks the start of an argument list on the data stack. Later handlers read arguments by
        /// index above this anchor, and dropToAnchor clears back to it.
        /// </summary>
        private bool cmdExecPushAnchor()
        {
            stack.pushAnchor();
            return true;
        }

        /// <summary>
        /// Delegates entirely to stack.pushTarget and always continues.
        /// </summary>
        private bool cmdExecTargetObject()
        {
            stack.pushTarget();
            return true;
        }

        /// <summary>
        /// The type returned by getTargetObjectType is not used. The arguments are cleared and
        /// thisVersion is pushed as a string result.
        /// </summary>
        private bool cmdGetThisVersion()
        {
            int argType = stack.getTargetObjectType("getVersion");
            stack.dropToAnchor();
            stack.pushString(thisVersion);
            return true;
        }

        /// <summary>
        /// The arithmetic opcodes delegate to the stack and pass dram so that variable operands can
        /// be read. They always return true, so exec continues. A stack fault shows up only through
        /// stack.OperationError, which exec checks before the next opcode.
        /// </summary>
        private bool cmdExecAdd()
        {
            stack.add(dram);
            return true;
        }

        /// <summary>
        /// Subtraction, with the same delegation and always-true result as add.
        /// </summary>
        private bool cmdExecSub()
        {
            stack.sub(dram);
            return true;
        }

        /// <summary>
        /// Multiplication, delegated to the stack in the same way.
        /// </summary>
        private bool cmdExecMul()
        {
            stack.mul(dram);
            return true;
        }

        /// <summary>
        /// Division is delegated to the stack. Any handling of a zero divisor is up to
        /// stack.divide, since this handler always continues.
        /// </summary>
        private bool cmdExecDivide()
        {
            stack.divide(dram);
            return true;
        }

        /// <summary>
        /// Unary minus, delegated to the stack with dram.
        /// </summary>
        private bool cmdExecMuinus()
        {
            stack.muinus(dram);
            return true;
        }

        /// <summary>
        /// The comparison opcodes let the stack compare with dram. The stack returns false when the
        /// operands cannot be compared; the message is then recorded and exec stops.
        /// </summary>
        private bool cmdExecGT()
        {
            bool rt = stack.gt(dram);
            if (!rt)
            {
                setErrorMessage("GT", "比較できません。");
            }
            return rt;
        }

        /// <summary>
        /// Greater-or-equal test with the same failure handling as GT.
        /// </summary>
        private bool cmdExecGE()
        {
            bool rt = stack.ge(dram);
            if (!rt)
            {
                setErrorMessage("GE", "比較できません。");
                return false;
            }
            else
                return true;
        }

        /// <summary>
        /// Less-than test. A false return from the stack means the operands could not be compared,
        /// not that the comparison was false.
        /// </summary>
        private bool cmdExecLT()
        {
            bool rt = stack.lt(dram);
            if (!rt)
            {
                setErrorMessage("LT", "比較できません。");
                return false;
            }
            else
                return true;
        }

        /// <summary>
        /// Less-or-equal test with the same pattern.
        /// </summary>
        private bool cmdExecLE()
        {
            bool rt = stack.le(dram);
            if (!rt)
            {
                setErrorMessage("LE", "比較できません。");
                return false;
            }
            else
                return true;
        }

        /// <summary>
        /// Equality test. As with the others, the returned flag reports only whether the comparison
        /// could be made.
        /// </summary>
        private bool cmdExecEQ()
        {
            bool rt = stack.eq(dram);
            if (!rt)
            {
                setErrorMessage("EQ", "比較できません。");
                return false;
            }
            else
                return true;
        }

        /// <summary>
        /// Inequality test with the same pattern.
        /// </summary>
        private bool cmdExecNE()
        {
            bool rt = stack.ne(dram);
            if (!rt)
            {
                setErrorMessage("NE", "比較できません。");
                return false;
            }
            else
                return true;
        }

        /// <summary>
        /// Saves pc, which already points past the halt opcode, into stack.ProgramCounter so that a
        /// later exec resumes after it. It then stops with terminateNormaly. errorMessage stays
        /// empty, so exec returns without replacing terminationCode.
        /// </summary>
        private bool cmdExecHalt()
        {
            stack.ProgramCounter = pc;
            terminationCode = terminateNormaly;
            return false;
        }

        /// <summary>
        /// Pushes the inline operand as a function pointer and steps pc past it. Apply later uses
        /// the value as an index into cmdtbl, so the operand is an opcode number.
        /// </summary>
        private bool cmdExecPushSystemMethod()
        {
            stack.pushFuncPtr(pram.fetch(pc++));
            return true;
        }

        private bool cmdExecPushUserMethod()
        {
            return false;
        }

        /// <summary>
        /// Pops the function pointer that PushSystemMethod pushed and runs that handler directly,
        /// so the handler's result decides whether exec continues. A negative value counts as no
        /// callable function; its message is appended with += rather than formatted by
        /// setErrorMessage.
        /// </summary>
        private bool cmdExecApply()
        {
            int rt = stack.popArgFuncPtr();
            if (rt < 0)
            {
                errorMessage += "Apply:評価できません。不正な処理を実行しようとしました。PC=" + pc.ToString();
                return false;
            }
            else
                return cmdtbl[rt]();
        }

        /// <summary>
        /// Joins every argument above the anchor into one line, stopping at the first index whose
        /// type is Undef, with single spaces between items. The line is stored as OutputString and
        /// passed to extIF. For example, an integer 3 followed by the string ab gives "3 ab".
        /// Values with no text form print their type name in braces.
        /// </summary>
        private bool cmdExecPrint()
        {
            int index = 0;
            string Str = "";
            // The returned type is not used; the loop below reads each argument's type by index
            // instead.
            int t0 = stack.getFirstArgType("print");
            while (stack.getArgType(index) != DataType.Undef)
            {
                switch (stack.getArgType(index))
                {
                case DataType.Integer:
                    if (Str != "") Str += " ";
                    Str += stack.getArgInteger(index, dram).ToString();
                    break;
                case DataType.Double:
                    if (Str != "") Str += " ";
                    Str += stack.getArgDouble(index, dram).ToString();
                    break;
                case DataType.String:
                    if (Str != "") Str += " ";
                    Str += stack.getArgString(index, dram);
                    break;
                case DataType.Boolean:
                    if (Str != "") Str += " ";
                    Str += stack.getArgBoolean(index, dram).ToString();
                    break;
                // A variable argument is resolved here by reading its dram slot, so the printed
                // form follows the type stored in the variable rather than the argument's marker
                // type.
                case DataType.VarSymbol:
                    {
                        if (Str != "") Str += " ";
                        int iv = stack.getArgVarIx(index);
                        int argType = dram[iv].VarType;
                        switch (argType)
                        {
                        case DataType.Integer:
                            Str += dram[iv].GetInteger().ToString();
                            break;
                        case DataType.Double:
                            Str += dram[iv].GetDouble().ToString();
                            break;
                        case DataType.String:
                            Str += dram[iv].GetString();
                            break;
                        case DataType.Form:
                            Str += "{" + dram[iv].GetFormName() + "}";
                            break;
                        case DataType.Control:
                            Str += "{" + dram[iv].GetControlName() + "}";
                            break;
                        case DataType.Boolean:
                            Str += dram[iv].GetBoolean().ToString();
                            break;
                        // The datetime branch still goes through stack.getArgDateTime. The format
                        // is the year followed by month, day, hour, minute and second, each padded
                        // to two digits, with slashes in the date and colons in the time.
                        case DataType.DateTime:
                            DateTime dt = stack.getArgDateTime(index, dram);
                            Str += dt.Year.ToString() + "/"
                                + dt.Month.ToString("00") + "/"
                                + dt.Day.ToString("00") + " "
                                + dt.Hour.ToString("00") + ":"
                                + dt.Minute.ToString("00") + ":"
                                + dt.Second.ToString("00");
                            break;
                        default:
                            if (Str != "")
                            {
                                Str += " ";
                            }
                            Str += "{" + DataType.GetTypeName(dram[iv].VarType) + "}";
                            break;
                        }
                        break;
                    }
                case DataType.DateTime:
                    if (Str != "") Str += " ";
                    {
                        DateTime dt = stack.getArgDateTime(index, dram);
                        Str += dt.Year.ToString() + "/"
                            + dt.Month.ToString("00") + "/"
                            + dt.Day.ToString("00") + " "
                            + dt.Hour.ToString("00") + ":"
                            + dt.Minute.ToString("00") + ":"
                            + dt.Second.ToString("00");
                    }
                    break;
                case DataType.Form:
                    if (Str != "") Str += " ";
                    Str += "{" + stack.getArgForms(index, dram) + "}";
                    break;
                case DataType.Control:
                    if (Str != "") Str += " ";
                    Str += "{" + stack.getArgControl(index, dram) + "}";
                    break;
                default:
                    if (Str != "")
                    {
                        Str += " ";
                    }
                    Str += "{" + DataType.GetTypeName(stack.getArgType(index)) + "}";
                    break;
                }
                index++;
            }
            // All arguments have been read by this point, so they can be cleared. The new text
            // replaces any earlier OutputString.
            stack.dropToAnchor();
            myOutputString = Str;
            extIF.CallStdOutFunc(Str);
            return true;
        }

        /// <summary>
        /// Debug form of print. Each value is followed by a colon, its type name from
        /// DataType.GetTypeName and a space, so an integer 3 becomes "3:" plus the integer type
        /// name plus a trailing space. Forms, controls and booleans are wrapped in braces.
        /// Variables report the type stored in their dram slot.
        /// </summary>
        private bool cmdExecPrintEx()
        {
            int index = 0;
            string sArg = "";
            int t0 = stack.getFirstArgType("print");
            while (stack.getArgType(index) != DataType.Undef)
            {
                switch (stack.getArgType(index))
                {
                case DataType.Integer:
                    if (sArg != "") sArg += " ";
                    sArg += stack.getArgInteger(index, dram).ToString() + ":" + DataType.GetTypeName(stack.getArgType(index)) + " ";
                    break;
                case DataType.Double:
                    if (sArg != "") sArg += " ";
                    sArg += stack.getArgDouble(index, dram).ToString() + ":" + DataType.GetTypeName(stack.getArgType(index)) + " ";
                    break;
                case DataType.String:
                    if (sArg != "") sArg += " ";
                    sArg += stack.getArgString(index, dram) + ":" + DataType.GetTypeName(stack.getArgType(index)) + " ";
                    break;
                case DataType.VarSymbol:
                    {
                        if (sArg != "") sArg += " ";
                        int iv = stack.getArgVarIx(index);
                        int argType = dram[iv].VarType;
                        switch (argType)
                        {
                        case DataType.Integer:
                            sArg += dram[iv].GetInteger().ToString() + ":" + DataType.GetTypeName(dram[iv].VarType) + " ";
                            break;
                        case DataType.Double:
                            sArg += dram[iv].GetDouble().ToString() + ":" + DataType.GetTypeName(dram[iv].VarType) + " ";
                            break;
                        case DataType.String:
                            sArg += dram[iv].GetString() + ":" + DataType.GetTypeName(dram[iv].VarType) + " ";
                            break;
                        case DataType.Form:
                            sArg += "{" + dram[iv].GetFormName() + "}:" + DataType.GetTypeName(dram[iv].VarType) + " ";
                            break;
                        case DataType.Control:
                            sArg += "{" + dram[iv].GetControlName() + "}:" + DataType.GetTypeName(dram[iv].VarType) + " ";
                            break;
                        case DataType.DateTime:
                            DateTime dt = stack.getArgDateTime(index, dram);
                            sArg += dt.Year.ToString() + "/"
                                + dt.Month.ToString("00") + "/"
                                + dt.Day.ToString("00") + " "
                                + dt.Hour.ToString("00") + ":"
                                + dt.Minute.ToString("00") + ":"
                                + dt.Second.ToString("00")
                                + "{" + DataType.GetTypeName(dram[iv].VarType) + "}";
                            break;
                        default:
                            if (sArg != "")
                            {
                                sArg += " ";
                            }
                            // A variable whose stored type has no text form shows N/A followed by
                            // its type name in braces.
                            sArg += "N/A{" + DataType.GetTypeName(dram[iv].VarType) + "}";
                            break;
                        }
                        break;
                    }
                case DataType.DateTime:
                    if (sArg != "") sArg += " ";
                    {
                        DateTime dt = stack.getArgDateTime(index, dram);
                        sArg += dt.Year.ToString() + "/"
                            + dt.Month.ToString("00") + "/"
                            + dt.Day.ToString("00") + " "
                            + dt.Hour.ToString("00") + ":"
                            + dt.Minute.ToString("00") + ":"
                            + dt.Second.ToString("00");
                    }
                    sArg += ":" + DataType.GetTypeName(stack.getArgType(index)) + " ";
                    break;
                case DataType.Form:
                    if (sArg != "") sArg += " ";
                    sArg += "{" + stack.getArgForms(index, dram) + "}";
                    sArg += ":" + DataType.GetTypeName(stack.getArgType(index)) + " ";
                    break;
                case DataType.Control:
                    if (sArg != "") sArg += " ";
                    sArg += "{" + stack.getArgControl(index, dram) + "}";
                    sArg += ":" + DataType.GetTypeName(stack.getArgType(index)) + " ";
                    break;
                case DataType.Boolean:
                    if (sArg != "") sArg += " ";
                    sArg += "{" + stack.getArgBoolean(index, dram).ToString() + "}";
                    sArg += ":" + DataType.GetTypeName(stack.getArgType(index)) + " ";
                    break;
                default:
                    if (sArg != "")
                    {
                        sArg += " ";
                    }
                    sArg += "{" + DataType.GetTypeName(stack.getArgType(index)) + "}";
                    break;
                }
                index++;
            }
            stack.dropToAnchor();
            myOutputString = sArg;
            extIF.CallStdOutFunc(sArg);
            return true;
        }

        /// <summary>
        /// The integer literal is the next word in the program. pc moves past it so that the next
        /// fetch in exec reads an opcode.
        /// </summary>
        private bool cmdExecPushInteger()
        {
            stack.pushInteger(pram.fetch(pc++));
            return true;
        }

        /// <summary>
        /// A string literal is stored inline starting at pc. pc skips its characters plus one more
        /// cell, so "abc" advances pc by 4.
        /// </summary>
        private bool cmdExecPushString()
        {
            string idStr = pram.fetchString(pc);
            pc += idStr.Length + 1;
            stack.pushString(idStr);
            return true;
        }

        /// <summary>
        /// Builds a form reference from a name given either as a string literal or as a string
        /// variable. The name is pushed with pushForms after the arguments are cleared. If argument
        /// 0 is some other kind of value, fName stays empty and an empty name is pushed.
        /// </summary>
        private bool cmdExecForms()
        {
            string fnc = "forms";
            // argType is not consulted; the switch below uses getArgType(0) instead.
            int argType = stack.getFirstArgType(fnc);
            int iv;
            string fName = "";
            int at1 = stack.getArgType(0);
            switch (at1)
            {
            case DataType.String:
                fName = stack.getArgString(0, dram);
                break;
            case DataType.VarSymbol:
                iv = stack.getArgVarIx(0);
                at1 = dram[iv].VarType;
                switch (at1)
                {
                case DataType.String:
                    fName = dram[iv].GetString();
                    break;
                default:
                    setErrorMessage(fnc, "引数にstring型が指定されていません。");
                    return false;
                }
                break;
            }
            stack.dropToAnchor();
            stack.pushForms(fName);
            return true;
        }

        /// <summary>
        /// Looks up a control by form and name. Argument 0 must be a form value or a variable
        /// holding a form, and argument 1 is the control name string. Both names are pushed
        /// together by pushControls.
        /// </summary>
        private bool cmdExecControls()
        {
            string fnc = "controls";
            int argType = stack.getTargetObjectType(fnc);
            string fName = "";
            string cName;
            if (argType == DataType.VarSymbol)
            {
                int iv = stack.getArgVarIx(0);
                int at1 = dram[iv].VarType;
                switch (at1)
                {
                case DataType.Form:
                    fName = dram[iv].GetFormName();
                    break;
                default:
                    setErrorMessage(fnc, "オブジェクトにform型が指定されていません。");
                    return false;
                }
            }
            else if (argType == DataType.Form)
            {
                fName = stack.getArgForms(0, dram);
            }
            else
            {
                setErrorMessage("controls", "form型ではありません。");
                return false;
            }
            // The control name is read before dropToAnchor because clearing the arguments discards
            // it.
            cName = stack.getArgString(1, dram);
            stack.dropToAnchor();
            stack.pushControls(fName, cName);
            return true;
        }

        /// <summary>
        /// Sets a control's string value through extIF. Argument 0 may be a control variable or a
        /// control value, and the new text is argument 1. Any other target type makes no call and
        /// returns true.
        /// </summary>
        private bool cmdExecControlSetString()
        {
            string fnc = "ControlSetString";
            int argType = stack.getTargetObjectType(fnc);
            if (argType == DataType.VarSymbol)
            {
                int iv = stack.getArgVarIx(0);
                string sValue = stack.getArgString(1, dram);
                if (dram[iv].VarType == DataType.Control)
                {
                    string cName = dram[iv].GetControlName();
                    extIF.CallControlSetStringValue(cName, sValue);
                }
                else
                {
                    setErrorMessage(fnc, "オブジェクトがcontrol型ではありません。");
                    return false;
                }
                stack.dropToAnchor();
            }
            else if (argType == DataType.Control)
            {
                string cName = stack.getArgControl(0, dram);
                string sValue = stack.getArgString(1, dram);
                extIF.CallControlSetStringValue(cName, sValue);
                stack.dropToAnchor();
            }
            return true;
        }

        /// <summary>
        /// Reads a control's text through extIF and pushes it as a string. Argument 0 is either a
        /// control variable or a control value. For other target types nothing is pushed and exec
        /// continues.
        /// </summary>
        private bool cmdExecControlGetString()
        {
            string fnc = "getText";
            int argType = stack.getTargetObjectType(fnc);
            if (argType == DataType.VarSymbol)
            {
                int iv = stack.getArgVarIx(0);
                string sValue = "";
                if (dram[iv].VarType == DataType.Control)
                {
                    string cName = dram[iv].GetControlName();
                    sValue = extIF.CallControlGetStringValue(cName);
                }
                else
                {
                    setErrorMessage(fnc, "オブジェクトがcontrol型ではありません。");
                    return false;
                }
                stack.dropToAnchor();
                stack.pushString(sValue);
            }
            else if (argType == DataType.Control)
            {
                string cName = stack.getArgControl(0, dram);
                string sValue = extIF.CallControlGetStringValue(cName);
                stack.dropToAnchor();
                stack.pushString(sValue);
            }
            return true;
        }

        /// <summary>
        /// Integer counterpart of the string setter. Argument 1 is read as an integer and passed to
        /// extIF for the control named by argument 0.
        /// </summary>
        private bool cmdExecControlSetInteger()
        {
            string fnc = "setInteger";
            int argType = stack.getTargetObjectType(fnc);
            if (argType == DataType.VarSymbol)
            {
                int iv = stack.getArgVarIx(0);
                int newValue = stack.getArgInteger(1, dram);
                if (dram[iv].VarType == DataType.Control)
                {
                    string cName = dram[iv].GetControlName();
                    extIF.CallControlSetIntegerValue(cName, newValue);
                }
                else
                {
                    setErrorMessage(fnc, "オブジェクトがcontrol型ではありません。");
                    return false;
                }
                stack.dropToAnchor();
            }
            else if (argType == DataType.Control)
            {
                string cName = stack.getArgControl(0, dram);
                int newValue = stack.getArgInteger(1, dram);
                extIF.CallControlSetIntegerValue(cName, newValue);
                stack.dropToAnchor();
            }
            return true;
        }

        /// <summary>
        /// Pushes the integer that extIF returns for the named control. A variable target must hold
        /// a control; otherwise exec stops with a message.
        /// </summary>
        private bool cmdExecControlGetInteger()
        {
            string fnc = "getInteger";
            int argType = stack.getTargetObjectType(fnc);
            if (argType == DataType.VarSymbol)
            {
                int iv = stack.getArgVarIx(0);
                int iValue = 0;
                if (dram[iv].VarType == DataType.Control)
                {
                    string cName = dram[iv].GetControlName();
                    iValue = extIF.CallControlGetIntegerValue(cName);
                }
                else
                {
                    setErrorMessage(fnc, "オブジェクトがcontrol型ではありません。");
                    return false;
                }
                stack.dropToAnchor();
                stack.pushInteger(iValue);
            }
            else if (argType == DataType.Control)
            {
                string cName = stack.getArgControl(0, dram);
                int iValue = extIF.CallControlGetIntegerValue(cName);
                stack.dropToAnchor();
                stack.pushInteger(iValue);
            }
            return true;
        }

        /// <summary>
        /// Adds a menu item through extIF to the control named by argument 0, using the strings in
        /// arguments 1 and 2. When argument 0 is neither a variable nor a control, cName stays
        /// empty and the call is still made with that empty name.
        /// </summary>
        private bool cmdExecAddMenu()
        {
            string fnc = "addMenu";
            int argType = stack.getTargetObjectType(fnc);
            string cName = "";
            if (argType == DataType.VarSymbol)
            {
                int iv = stack.getArgVarIx(0);
                int iValue = 0;
                if (dram[iv].VarType == DataType.Control)
                {
                    cName = dram[iv].GetControlName();
                }
                else
                {
                    setErrorMessage(fnc, "オブジェクトがcontrol型ではありません。");
                    return false;
                }
            }
            else if (argType == DataType.Control)
            {
                cName = stack.getArgControl(0, dram);
            }
            string s1 = stack.getArgString(1, dram);
            string s2 = stack.getArgString(2, dram);
            stack.dropToAnchor();
            extIF.CallMenuItemAdd(cName, s1, s2);
            return true;
        }

        /// <summary>
        /// Marker that carries inline text. Execution only skips it, using the same length-plus-one
        /// rule as PushString, and touches neither the stack nor any variable.
        /// </summary>
        private bool cmdExecIncludedSource()
        {
            string idStr = pram.fetchString(pc);
            pc += idStr.Length + 1;
            return true;
        }

        /// <summary>
        /// Loads an image file into a variable. Argument 0 must be a variable and argument 1 is the
        /// path. The new ColorBuffer is built from the path after the arguments are cleared, then
        /// stored in the slot with VarSet.
        /// </summary>
        private bool cmdExecLoadImage()
        {
            string fnc = "load";
            int iv=-1;
            int argType = stack.getTargetObjectType(fnc);
            if (argType == DataType.VarSymbol)
            {
                iv = stack.getArgVarIx(0);
            }
            else
            {
                setErrorMessage(fnc, "オブジェクトがbitmap型ではありません。");
                return false;
            }
            string pFile=stack.getArgString(1,dram);
            stack.dropToAnchor();
            ColorBuffer cb = new ColorBuffer(pFile);
            dram[iv].VarSet(cb,false,true);
            return true;
        }


        /// <summary>
        /// Pushes the pixel width of a bitmap variable's image, or 0 when the variable holds no
        /// buffer yet. A target that is not a variable or not a bitmap stops exec.
        /// </summary>
        private bool cmdExecWidth()
        {
            string fnc = "width";
            int iv=-1;
            int Value;
            int argType = stack.getTargetObjectType(fnc);
            if (argType == DataType.VarSymbol)
            {
                iv = stack.getArgVarIx(0);
                if (dram[iv].VarType == DataType.Bitmap)
                {
                    if (dram[iv].GetBitmap() != null)
                    {
                        Value = dram[iv].GetBitmap().bmp.Width;
                    }
                    else
                    {
                        Value = 0;
                    }
                }
                else
                {
                    setErrorMessage(fnc, "オブジェクトがbitmap型ではありません。");
                    return false;
                }
            }
            else
            {
                setErrorMessage(fnc, "オブジェクトがbitmap型ではありません。");
                return false;
            }
            stack.dropToAnchor();
            stack.pushInteger(Value);
            return true;
        }

        /// <summary>
        /// Height counterpart of width, with the same 0 result for a bitmap variable that holds no
        /// buffer.
        /// </summary>
        private bool cmdExecHeight()
        {
            string fnc = "width";
            int iv = -1;
            int Value;
            int argType = stack.getTargetObjectType(fnc);
            if (argType == DataType.VarSymbol)
            {
                iv = stack.getArgVarIx(0);
                if (dram[iv].VarType == DataType.Bitmap)
                {
                    if (dram[iv].GetBitmap() != null)
                    {
                        Value = dram[iv].GetBitmap().bmp.Height;
                    }
                    else
                    {
                        Value = 0;
                    }
                }
                else
                {
                    setErrorMessage(fnc, "オブジェクトがbitmap型ではありません。");
                    return false;
                }
            }
            else
            {
                setErrorMessage(fnc, "オブジェクトがbitmap型ではありません。");
                return false;
            }
            stack.dropToAnchor();
            stack.pushInteger(Value);
            return true;
        }

        /// <summary>
        /// Fills a bitmap variable from the clipboard. An existing buffer is refilled in place. A
        /// variable that holds no buffer gets a new ColorBuffer, which is filled first and then
        /// stored with VarSet.
        /// </summary>
        private bool cmdExecGetClipboardBitmap()
        {
            string fnc = "getClipboardBitmap";
            int iv = -1;
            int argType = stack.getTargetObjectType(fnc);
            if (argType == DataType.VarSymbol)
            {
                iv = stack.getArgVarIx(0);
                if (dram[iv].VarType == DataType.Bitmap)
                {
                    if (dram[iv].GetBitmap() != null)
                    {
                        dram[iv].GetBitmap().getFromClipboard();
                    }
                    else
                    {
                        ColorBuffer cb = new ColorBuffer();
                        cb.getFromClipboard();
                        dram[iv].VarSet(cb, false,true);
                    }
                }
                else
                {
                    setErrorMessage(fnc, "オブジェクトがbitmap型ではありません。");
                    return false;
                }
            }
            else
            {
                setErrorMessage(fnc, "オブジェクトがbitmap型ではありません。");
                return false;
            }
            stack.dropToAnchor();
            return true;
        }

        /// <summary>
        /// Puts a bitmap variable's image on the clipboard. A bitmap variable that holds no buffer
        /// is skipped without a message and still returns true.
        /// </summary>
        private bool cmdExecSetClipboard()
        {
            string fnc = "setClipboard";
            int iv = -1;
            int argType = stack.getTargetObjectType(fnc);
            if (argType == DataType.VarSymbol)
            {
                iv = stack.getArgVarIx(0);
                if (dram[iv].VarType == DataType.Bitmap)
                {
                    if (dram[iv].GetBitmap() != null)
                    {
                        dram[iv].GetBitmap().setToClipboard();
                    }
                }
                else
                {
                    setErrorMessage(fnc, "オブジェクトがbitmap型ではありません。");
                    return false;
                }
            }
            else
            {
                setErrorMessage(fnc, "オブジェクトがbitmap型ではありません。");
                return false;
            }
            stack.dropToAnchor();
            return true;
        }

        /// <summary>
        /// Fills a bitmap variable with the colour in argument 1. The colour is read before
        /// dropToAnchor and the type check comes after it, so a wrong type stops exec with the
        /// arguments already cleared.
        /// </summary>
        private bool cmdExecFillColor()
        {
            string fnc = "fillColor";
            int iv = -1;
            Color c;
            int argType = stack.getTargetObjectType(fnc);
            if (argType == DataType.VarSymbol)
            {
                iv = stack.getArgVarIx(0);
            }
            else
            {
                setErrorMessage(fnc, "オブジェクトが変数ではありません。");
                return false;
            }
            c = stack.getArgColor(1, dram);
            stack.dropToAnchor();
            if (dram[iv].VarType == DataType.Bitmap)
            {
                if (dram[iv].GetBitmap()!=null)
                    {
                    dram[iv].GetBitmap().fill(c);
                }
            }
            else
            {
                setErrorMessage(fnc, "オブジェクトがbitmap型ではありません。");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Copies a block from the bitmap in argument 1 into the bitmap in argument 0, using six
        /// integers passed in order to ColorBuffer.blockCopy: two coordinate pairs, then a width
        /// and a height. All eight arguments are read before the stack is cleared. Nothing is
        /// copied, and true is still returned, when either variable holds no buffer or when
        /// argument 1 is not a bitmap.
        /// </summary>
        private bool cmdExecBlockCopy()
        {
            string fnc = "blockCopy";
            int vg = -1;
            int ig = -1;
            int argType = stack.getTargetObjectType(fnc);
            if (argType == DataType.VarSymbol)
            {
                vg = stack.getArgVarIx(0);
            }
            else
            {
                setErrorMessage(fnc, "オブジェクトが変数ではありません。");
                return false;
            }
            if (stack.getArgType(1)==DataType.VarSymbol)
            {
                ig = stack.getArgVarIx(1);
            }
            else
            {
                setErrorMessage(fnc, "(arg#1)オブジェクトがbitmap型ではありません。");
                return false;
            }
            int x0=stack.getArgInteger(2,dram);
            int y0=stack.getArgInteger(3,dram);
            int x1=stack.getArgInteger(4,dram);
            int y1=stack.getArgInteger(5,dram);
            int w=stack.getArgInteger(6,dram);
            int h=stack.getArgInteger(7,dram);

            stack.dropToAnchor();

            if (dram[vg].VarType == DataType.Bitmap)
            {
                if (dram[ig].VarType == DataType.Bitmap)
                {
                    if (dram[vg].GetBitmap() != null)
                    {
                        if (dram[ig].GetBitmap() != null)
                            dram[vg].GetBitmap().blockCopy(dram[ig].GetBitmap().bmp, x0, y0, x1, y1, w, h);
                    }
                }
            }
            else
            {
                setErrorMessage(fnc, "オブジェクトがbitmap型ではありません。");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Draws a histogram of the bitmap in argument 1 into the bitmap in argument 0, passing x0
        /// and y0 on to createHistgram. A source that is not a bitmap is skipped and true is still
        /// returned.
        /// </summary>
        private bool cmdExecCreateHistgram()
        {
            int vg = -1;
            int ig = -1;
            string fnc = "createHistgram";
            int argType = stack.getTargetObjectType(fnc);
            if (argType == DataType.VarSymbol)
            {
                vg = stack.getArgVarIx(0);
            }
            else
            {
                setErrorMessage(fnc, "オブジェクトが変数ではありません。");
                return false;
            }
            if (stack.getArgType(1) == DataType.VarSymbol)
            {
                ig = stack.getArgVarIx(1);
            }
            else
            {
                setErrorMessage(fnc, "(arg#1)オブジェクトがbitmap型ではありません。");
                return false;
            }
            int x0 = stack.getArgInteger(2, dram);
            int y0 = stack.getArgInteger(3, dram);
            stack.dropToAnchor();
            if (dram[vg].VarType == DataType.Bitmap)
            {
                if (dram[ig].VarType == DataType.Bitmap)
                {
                    dram[vg].GetBitmap().createHistgram(dram[ig].GetBitmap().bmp,x0,y0);
                }
            }
            else
            {
                setErrorMessage(fnc, "オブジェクトがbitmap型ではありません。");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Builds a seeing graph in the target bitmap from the source bitmap in argument 1, passing
        /// x, y and r through. Unlike createHistgram, it hands over the whole source ColorBuffer
        /// rather than only its bmp.
        /// </summary>
        private bool cmdExecCreateSeeingGraph()
        {
            int vg = -1;
            int ig = -1;
            string fnc = "createSeeingGraph";
            int argType = stack.getTargetObjectType(fnc);
            if (argType == DataType.VarSymbol)
            {
                vg = stack.getArgVarIx(0);
            }
            else
            {
                setErrorMessage(fnc, "オブジェクトが変数ではありません。");
                return false;
            }
            if (stack.getArgType(1) == DataType.VarSymbol)
            {
                ig = stack.getArgVarIx(1);
            }
            else
            {
                setErrorMessage(fnc, "(arg#1)オブジェクトがbitmap型ではありません。");
                return false;
            }
            int x = stack.getArgInteger(2, dram);
            int y = stack.getArgInteger(3, dram);
            int r = stack.getArgInteger(4, dram);
            stack.dropToAnchor();
            if (dram[vg].VarType == DataType.Bitmap)
            {
                if (dram[ig].VarType == DataType.Bitmap)
                {
                    dram[vg].GetBitmap().createSeeingGraph(dram[ig].GetBitmap(), x, y, r);
                }
            }
            else
            {
                setErrorMessage(fnc, "オブジェクトがbitmap型ではありません。");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Pushes the target bitmap's SeeingLevel as a double. The value is read after the
        /// arguments are cleared, so the result is pushed once they are gone.
        /// </summary>
        private bool cmdExecSeeingLevel()
        {
            int vg = -1;
            double res;
            string fnc = "seeingLevel";
            int argType = stack.getTargetObjectType(fnc);
            if (argType == DataType.VarSymbol)
            {
                vg = stack.getArgVarIx(0);
            }
            else
            {
                setErrorMessage(fnc, "オブジェクトが変数ではありません。");
                return false;
            }
            stack.dropToAnchor();
            if (dram[vg].VarType == DataType.Bitmap)
            {
                res=dram[vg].GetBitmap().SeeingLevel;
                stack.pushDouble(res);
            }
            else
            {
                setErrorMessage(fnc, "オブジェクトがbitmap型ではありません。");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Same pattern as seeingLevel, but pushes the buffer's EqualityLevel as a double.
        /// </summary>
        private bool cmdExecEqualityLevel()
        {
            int vg = -1;
            double res;
            string fnc = "seeingLevel";
            int argType = stack.getTargetObjectType(fnc);
            if (argType == DataType.VarSymbol)
            {
                vg = stack.getArgVarIx(0);
            }
            else
            {
                setErrorMessage(fnc, "オブジェクトが変数ではありません。");
                return false;
            }
            stack.dropToAnchor();
            if (dram[vg].VarType == DataType.Bitmap)
            {
                res = dram[vg].GetBitmap().EqualityLevel;
                stack.pushDouble(res);
            }
            else
            {
                setErrorMessage(fnc, "オブジェクトがbitmap型ではありません。");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Saves a bitmap variable to the file named in argument 1 with the quality in argument 2.
        /// The result of savePic selects the outcome: 0 is success, 1 means no file name, 2 a wrong
        /// extension, and anything else or an exception a generic save error. A bitmap variable
        /// that holds no buffer saves nothing and still succeeds.
        /// </summary>
        private bool cmdExecSaveImage()
        {
            string fnc = "saveImage";
            int iv = -1;
            int argType = stack.getTargetObjectType(fnc);
            if (argType == DataType.VarSymbol)
            {
                iv = stack.getArgVarIx(0);
            }
            else
            {
                setErrorMessage(fnc, "オブジェクトが変数ではありません。");
                return false;
            }
            int Qu;
            string fName = stack.getArgString(1, dram);
            Qu=stack.getArgInteger(2,dram);
            if (dram[iv].VarType == DataType.Bitmap)
            {
                if (dram[iv].GetBitmap() != null)
                {
                    // A quality of 0 becomes 100. Any other value, negatives included, goes to
                    // savePic as given.
                    if (Qu == 0) Qu = 100;
                    int rt = 1;
                    try
                    {
                        rt=dram[iv].GetBitmap().savePic(fName, Qu);
                    }
                    catch(Exception)
                    {
                        // An exception from savePic is mapped to 3 so that it falls into the
                        // default branch below.
                        rt=3;
                    }
                    switch (rt)
                    {
                    case 0:
                        break;
                    case 1:
                        setErrorMessage(fnc, "保存ファイル名が指定されていません。");
                        return false;
                    case 2:
                        setErrorMessage(fnc, "保存ファイル名の拡張子が正しくありません。");
                        return false;
                    default:
                        setErrorMessage(fnc, "保存エラーです。");
                        return false;
                    }
                }
            }
            else
            {
                setErrorMessage(fnc, "オブジェクトがbitmap型ではありません。");
                return false;
            }
            // Reached on success or for a bitmap variable without a buffer; the arguments are
            // cleared only on this path.
            stack.dropToAnchor();
            return true;
        }

        /// <summary>
        /// Resizes a bitmap variable to the width in argument 1 and the height in argument 2
        /// through ColorBuffer.resize. A variable without a buffer is left alone. Both the success
        /// and the wrong-type branch clear the arguments before returning.
        /// </summary>
        private bool cmdExecResizeImage()
        {
            string fnc = "resizeImage";
            int h, w;
            int iv = -1;
            int argType = stack.getTargetObjectType(fnc);
            if (argType == DataType.VarSymbol)
            {
                iv = stack.getArgVarIx(0);
            }
            else
            {
                setErrorMessage(fnc, "オブジェクトが変数ではありません。");
                return false;
            }
            w= stack.getArgInteger(1,dram);
            h= stack.getArgInteger(2,dram);
            if (dram[iv].VarType == DataType.Bitmap)
            {
                if (dram[iv].GetBitmap() != null)
                    dram[iv].GetBitmap().resize(w, h);
                stack.dropToAnchor();
                return true;
            }
            else
            {
                setErrorMessage(fnc, "オブジェクトがbitmap型ではありません。");
                stack.dropToAnchor();
                return false;
            }
        }

        /// <summary>
        /// Changes only the width, through resizeWidth. What happens to the height is decided by
        /// ColorBuffer.
        /// </summary>
        private bool cmdExecResizeWidth()
        {
            string fnc = "resizeWidth";
            int w;
            int iv = -1;
            int argType = stack.getTargetObjectType(fnc);
            if (argType == DataType.VarSymbol)
            {
                iv = stack.getArgVarIx(0);
            }
            else
            {
                setErrorMessage(fnc, "オブジェクトが変数ではありません。");
                return false;
            }
            w = stack.getArgInteger(1, dram);
            if (dram[iv].VarType == DataType.Bitmap)
            {
                if (dram[iv].GetBitmap() != null)
                {
                    dram[iv].GetBitmap().resizeWidth(w);
                }
                stack.dropToAnchor();
                return true;
            }
            else
            {
                setErrorMessage(fnc, "オブジェクトがbitmap型ではありません。");
                stack.dropToAnchor();
                return false;
            }
        }

        /// <summary>
        /// Changes only the height, through resizeHeight, with the same branches as resizeWidth.
        /// </summary>
        private bool cmdExecResizeHeight()
        {
            string fnc = "resizeHeight";
            int h;
            int iv = -1;
            int argType = stack.getTargetObjectType(fnc);
            if (argType == DataType.VarSymbol)
            {
                iv = stack.getArgVarIx(0);
            }
            else
            {
                setErrorMessage(fnc, "オブジェクトが変数ではありません。");
                return false;
            }
            h = stack.getArgInteger(1, dram);
            if (dram[iv].VarType == DataType.Bitmap)
            {
                if (dram[iv].GetBitmap() != null)
                {
                    dram[iv].GetBitmap().resizeHeight(h);
                }
                stack.dropToAnchor();
                return true;
            }
            else
            {
                setErrorMessage(fnc, "オブジェクトがbitmap型ではありません。");
                stack.dropToAnchor();
                return false;
            }
        }

        /// <summary>
        /// Passes the integer in argument 1 to FlipImage on a bitmap variable. How that value
        /// selects the flip is decided by ColorBuffer.
        /// </summary>
        private bool cmdExecFlipImage()
        {
            string fnc = "flipImage";
            int iv = -1;
            int argType = stack.getTargetObjectType(fnc);
            if (argType == DataType.VarSymbol)
            {
                iv = stack.getArgVarIx(0);
            }
            else
            {
                setErrorMessage(fnc, "オブジェクトが変数ではありません。");
                return false;
            }
            int A = stack.getArgInteger(1, dram);
            if (dram[iv].VarType == DataType.Bitmap)
            {
                if (dram[iv].GetBitmap() != null)
                    dram[iv].GetBitmap().FlipImage(A);
                stack.dropToAnchor();
                return true;
            }
            else
            {
                setErrorMessage(fnc, "オブジェクトがbitmap型ではありません。");
                stack.dropToAnchor();
                return false;
            }
        }

        /// <summary>
        /// Rotation counterpart of flipImage; argument 1 is passed unchanged to RotateImage.
        /// </summary>
        private bool cmdExecRotateImage()
        {
            string fnc = "rotateImage";
            int iv = -1;
            int argType = stack.getTargetObjectType(fnc);
            if (argType == DataType.VarSymbol)
            {
                iv = stack.getArgVarIx(0);
            }
            else
            {
                setErrorMessage(fnc, "オブジェクトが変数ではありません。");
                return false;
            }
            int A = stack.getArgInteger(1, dram);
            if (dram[iv].VarType == DataType.Bitmap)
            {
                if (dram[iv].GetBitmap() != null)
                    dram[iv].GetBitmap().RotateImage(A);
                stack.dropToAnchor();
                return true;
            }
            else
            {
                setErrorMessage(fnc, "オブジェクトがbitmap型ではありません。");
                stack.dropToAnchor();
                return false;
            }
        }

        /// <summary>
        /// Runs CenterScan on a bitmap variable with argument 1 and pushes true when it returns 0.
        /// A bitmap variable without a buffer returns false after the arguments are cleared,
        /// leaving errorMessage as it was.
        /// </summary>
        private bool cmdExecCenterScan()
        {
            string fnc = "centerScan";
            int h;
            int iv = -1;
            int argType = stack.getTargetObjectType(fnc);
            if (argType == DataType.VarSymbol)
            {
                iv = stack.getArgVarIx(0);
            }
            else
            {
                setErrorMessage(fnc, "オブジェクトが変数ではありません。");
                return false;
            }
            h = stack.getArgInteger(1, dram);
            if (dram[iv].VarType == DataType.Bitmap)
            {
                stack.dropToAnchor();
                if (dram[iv].GetBitmap() != null)
                {
                    int rt=dram[iv].GetBitmap().CenterScan(h);
                    stack.pushBoolean(rt==0);
                }
                else
                {
                    return false;
                }
                return true;
            }
            else
            {
                setErrorMessage(fnc, "オブジェクトがbitmap型ではありません。");
                stack.dropToAnchor();
                return false;
            }
        }

        /// <summary>
        /// Pushes the centerX field of a bitmap variable's buffer. The set handlers below write the
        /// same fields: centerX, centerY and radius.
        /// </summary>
        private bool cmdExecCenterX()
        {
            string fnc = "centerX";
            int iv = -1;
            int argType = stack.getTargetObjectType(fnc);
            if (argType == DataType.VarSymbol)
            {
                iv = stack.getArgVarIx(0);
            }
            else
            {
                setErrorMessage(fnc, "オブジェクトが変数ではありません。");
                return false;
            }
            stack.dropToAnchor();
            int w=0;
            if (dram[iv].VarType == DataType.Bitmap)
            {
                w = dram[iv].GetBitmap().centerX;
            }
            else
            {
                setErrorMessage(fnc, "オブジェクトがbitmap型ではありません。");
                return false;
            }
            stack.pushInteger(w);
            return true;

        }

        /// <summary>
        /// Pushes centerY in the same way as centerX.
        /// </summary>
        private bool cmdExecCenterY()
        {
            string fnc = "centerY";
            int iv = -1;
            int argType = stack.getTargetObjectType(fnc);
            if (argType == DataType.VarSymbol)
            {
                iv = stack.getArgVarIx(0);
            }
            else
            {
                setErrorMessage(fnc, "オブジェクトが変数ではありません。");
                return false;
            }
            stack.dropToAnchor();
            int w = 0;
            if (dram[iv].VarType == DataType.Bitmap)
            {
                w = dram[iv].GetBitmap().centerY;
            }
            else
            {
                setErrorMessage(fnc, "オブジェクトがbitmap型ではありません。");
                return false;
            }
            stack.pushInteger(w);
            return true;
        }

        /// <summary>
        /// Pushes the buffer's radius field in the same way.
        /// </summary>
        private bool cmdExecRadius()
        {
            string fnc = "radius";
            int iv = -1;
            int argType = stack.getTargetObjectType(fnc);
            if (argType == DataType.VarSymbol)
            {
                iv = stack.getArgVarIx(0);
            }
            else
            {
                setErrorMessage(fnc, "オブジェクトが変数ではありません。");
                return false;
            }
            stack.dropToAnchor();
            int w = 0;
            if (dram[iv].VarType == DataType.Bitmap)
            {
                w = dram[iv].GetBitmap().radius;
            }
            else
            {
                setErrorMessage(fnc, "オブジェクトがbitmap型ではありません。");
                return false;
            }
            stack.pushInteger(w);
            return true;
        }

        /// <summary>
        /// Writes the integer in argument 1 into the buffer's centerX field; the argument is read
        /// before the stack is cleared.
        /// </summary>
        private bool cmdExecSetCenterX()
        {
            string fnc = "SetCenterX";
            int iv = -1;
            int argType = stack.getTargetObjectType(fnc);
            if (argType == DataType.VarSymbol)
            {
                iv = stack.getArgVarIx(0);
            }
            else
            {
                setErrorMessage(fnc, "オブジェクトが変数ではありません。");
                return false;
            }
            int x = stack.getArgInteger(1, dram);
            stack.dropToAnchor();
            if (dram[iv].VarType == DataType.Bitmap)
            {
                dram[iv].GetBitmap().centerX = x;
            }
            else
            {
                setErrorMessage(fnc, "オブジェクトがbitmap型ではありません。");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Writes the integer in argument 1 into the buffer's centerY field.
        /// </summary>
        private bool cmdExecSetCenterY()
        {
            string fnc = "SetCenterX";
            int iv = -1;
            int argType = stack.getTargetObjectType(fnc);
            if (argType == DataType.VarSymbol)
            {
                iv = stack.getArgVarIx(0);
            }
            else
            {
                setErrorMessage(fnc, "オブジェクトが変数ではありません。");
                return false;
            }
            int x = stack.getArgInteger(1, dram);
            stack.dropToAnchor();
            if (dram[iv].VarType == DataType.Bitmap)
            {
                dram[iv].GetBitmap().centerY = x;
            }
            else
            {
                setErrorMessage(fnc, "オブジェクトがbitmap型ではありません。");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Writes the integer in argument 1 into the buffer's radius field.
        /// </summary>
        private bool cmdExecSetRadius()
        {
            string fnc = "SetRadius";
            int iv = -1;
            int argType = stack.getTargetObjectType(fnc);
            if (argType == DataType.VarSymbol)
            {
                iv = stack.getArgVarIx(0);
            }
            else
            {
                setErrorMessage(fnc, "オブジェクトが変数ではありません。");
                return false;
            }
            int x = stack.getArgInteger(1, dram);
            stack.dropToAnchor();
            if (dram[iv].VarType == DataType.Bitmap)
            {
                dram[iv].GetBitmap().radius = x;
            }
            else
            {
                setErrorMessage(fnc, "オブジェクトがbitmap型ではありません。");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Builds a value of the type given by the inline operand. Bitmap takes a width and a
        /// height and pushes a new ColorBuffer. Color takes three integers in blue, green, red
        /// order and clamps each to 0..255, so -5 becomes 0 and 300 becomes 255, then pushes the
        /// colour. Every other type, listed or not, ends in the disabled-constructor error.
        /// </summary>
        private bool cmdExecConstructor()
        {
            // The type code is an inline operand fetched before any argument, so pc is already
            // past it even when the constructor fails.
            int cType = pram.fetch(pc++);
            string fnc = "Constructor";
            int argType0=stack.getFirstArgType(fnc);
            switch (cType)
            {
            case DataType.Bitmap:
                int y0,x0;
                x0 = stack.getArgInteger(0, dram);
                y0 =stack.getArgInteger(1, dram);
                stack.dropToAnchor();
                ColorBuffer cb=new ColorBuffer(x0, y0);
                stack.pushColorBuffer(cb);
                return true;
            case DataType.Boolean:
                break;
            case DataType.Color:
                int r, g, b;
                b = stack.getArgInteger(0, dram);
                g= stack.getArgInteger(1, dram);
                r= stack.getArgInteger(2, dram);
                stack.dropToAnchor();
                if (b < 0) b = 0;
                if (b > 255) b = 255;
                if (g < 0) g = 0;
                if (g > 255) g = 255;
                if (r < 0) r = 0;
                if (r > 255) r = 255;
                Color c= Color.FromArgb(r,g,b);
                stack.pushColor(c);
                return true;
            case DataType.Control:
                break;
            case DataType.DateTime:
                break;
            case DataType.Double:
                break;
            case DataType.Form:
                break;
            case DataType.Integer:
                break;
            case DataType.MonochroColorBuffer:
                break;
            case DataType.String:
                break;
            }

            setErrorMessage(fnc, "現在このコンストラクタは無効です。");
            return false;
        }

        /// <summary>
        /// Projects the source bitmap in argument 1 into the target bitmap with
        /// EquidistantCylindricalProjection, using L1, L2, B1 and B2 from arguments 2 to 5. Both
        /// buffers must already hold images or exec stops with a message. A source that is not a
        /// bitmap is skipped and true is returned.
        /// </summary>
        private bool cmdExecECProjection()
        {
            string fnc = "ECProjection";
            int dg = 0;
            int ig = 0;
            int argType = stack.getTargetObjectType(fnc);
            if (argType == DataType.VarSymbol)
            {
                dg = stack.getArgVarIx(0);
            }
            else
            {
                setErrorMessage(fnc, "オブジェクトが変数ではありません。");
                return false;
            }
            if (stack.getArgType(1) == DataType.VarSymbol)
            {
                ig = stack.getArgVarIx(1);
            }
            else
            {
                setErrorMessage(fnc, "(arg#1)オブジェクトがbitmap型ではありません。");
                return false;
            }
            double L1 = stack.getArgDouble(2, dram);
            double L2 = stack.getArgDouble(3, dram);
            double B1 = stack.getArgDouble(4, dram);
            double B2 = stack.getArgDouble(5, dram);

            stack.dropToAnchor();

            if (dram[dg].VarType == DataType.Bitmap)
            {
                if (dram[dg].GetBitmap().bmp == null)
                {
                    setErrorMessage(fnc, "bitmapオブジェクトが割り当てられていません。");
                    return false;
                }
                if (dram[ig].VarType == DataType.Bitmap)
                {
                    if (dram[ig].GetBitmap().bmp == null)
                    {
                        setErrorMessage(fnc, "(arg#1)bitmapオブジェクトが割り当てられていません。");
                        return false;
                    }
                    dram[dg].GetBitmap().EquidistantCylindricalProjection(dram[ig].GetBitmap(), L1, L2, B1, B2);
                }
            }
            else
            {
                setErrorMessage(fnc, "オブジェクトがbitmap型ではありません。");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Draws the projection mesh on the target bitmap using the double B and three colours
        /// taken from arguments 1 to 4. The target's image must already exist.
        /// </summary>
        private bool cmdExecECProjectionMesh()
        {
            string fnc = "ECProjection";
            int dg = 0;
            int argType = stack.getTargetObjectType(fnc);
            if (argType == DataType.VarSymbol)
            {
                dg = stack.getArgVarIx(0);
            }
            else
            {
                setErrorMessage(fnc, "オブジェクトが変数ではありません。");
                return false;
            }
            double B = stack.getArgDouble(1, dram);
            Color c1 = stack.getArgColor(2, dram);
            Color c2 = stack.getArgColor(3, dram);
            Color c3 = stack.getArgColor(4, dram);
            stack.dropToAnchor();

            if (dram[dg].VarType == DataType.Bitmap)
            {
                if (dram[dg].GetBitmap().bmp == null)
                {
                    setErrorMessage(fnc, "bitmapオブジェクトが割り当てられていません。");
                    return false;
                }
                dram[dg].GetBitmap().EquidistantCylindricalProjectionMesh(B,c1,c2,c3);
            }
            else
            {
                setErrorMessage(fnc, "オブジェクトがbitmap型ではありません。");
                return false;
            }
            return true;
        }


        /// <summary>
        /// Creates a new object inside an existing variable, choosing the kind by the variable's
        /// current type. Bitmap gets a ColorBuffer of the given width and height, and
        /// MonochroColorBuffer gets a MonoBitmap. Color passes arguments 1, 2 and 3 to VarSet as b,
        /// g, r in the order they were read. Any other type stops exec.
        /// </summary>
        private bool cmdExecNew()
        {
            string fnc = "new";
            int argType  = stack.getTargetObjectType(fnc);
            int iv = 0;
            if (argType== DataType.VarSymbol)
            {
                iv = stack.getArgVarIx(0);
            }
            else
            {
                setErrorMessage(fnc, "オブジェクトが変数ではありません。");
                return false;
            }
            switch (dram[iv].VarType)
            {
            case DataType.Bitmap:
                int w, h;
                w = stack.getArgInteger(1, dram);
                h= stack.getArgInteger(2, dram);
                stack.dropToAnchor();
                ColorBuffer cb = new ColorBuffer(w, h);
                    dram[iv].VarSet(cb, false, true);
                return true;
            case DataType.MonochroColorBuffer:
                int x, y;
                x = stack.getArgInteger(1, dram);
                y = stack.getArgInteger(2, dram);
                stack.dropToAnchor();
                MonoBitmap Db = new MonoBitmap(x, y);
                dram[iv].VarSet(Db, false);
                return true;
            case DataType.Color:
                int r, g, b;
                b = stack.getArgInteger(1, dram);
                g = stack.getArgInteger(2, dram);
                r = stack.getArgInteger(3, dram);
                stack.dropToAnchor();
                dram[iv].VarSet(b, g, r, false);
                return true;
            }
            setErrorMessage(fnc, "オブジェクトが指定されていません。");
            return false;
        }

        /// <summary>
        /// Draws a sphere mesh on a bitmap variable from L1 and L2, two step values and two
        /// colours. A MonochroColorBuffer variable returns true at once without reading or clearing
        /// its arguments.
        /// </summary>
        private bool cmdExecDrawSphereMesh()
        {
            string fnc = "DrawSphereMesh";
            int iv = 0;
            int argType=stack.getTargetObjectType(fnc);
            if (argType == DataType.VarSymbol)
            {
                iv = stack.getArgVarIx(0);
            }
            else
            {
                setErrorMessage(fnc, "オブジェクトが変数ではありません。");
                return false;
            }
            switch (dram[iv].VarType)
            {
            case DataType.MonochroColorBuffer:
                return true;
            case DataType.Bitmap:
                double L1,L2,Step1,Step2;
                L1 = stack.getArgDouble(1, dram);
                L2 = stack.getArgDouble(2, dram);
                Step1 = stack.getArgDouble(3, dram);
                Step2 = stack.getArgDouble(4, dram);
                Color c1 = stack.getArgColor(5, dram);
                Color c2 = stack.getArgColor(6, dram);
                stack.dropToAnchor();
                dram[iv].GetBitmap().DrawSphareMesh(L1,L2,Step1,Step2,c1,c2);
                return true;
            }
            setErrorMessage(fnc, "オブジェクトがbitmap型ではありません。");
            return false;

        }

        /// <summary>
        /// Draws an equator line on a bitmap variable using L1, L2, B, a step and one colour. A
        /// MonochroColorBuffer variable is accepted and nothing is drawn.
        /// </summary>
        private bool cmdExecDrawEquator()
        {
            string fnc = "DrawEquator";
            int iv = 0;
            int argType = stack.getTargetObjectType(fnc);
            if (argType == DataType.VarSymbol)
            {
                iv = stack.getArgVarIx(0);
            }
            else
            {
                setErrorMessage(fnc, "オブジェクトが変数ではありません。");
                return false;
            }
            switch (dram[iv].VarType)
            {
            case DataType.MonochroColorBuffer:
                return true;
            case DataType.Bitmap:
                double L1, L2, B, Step;
                L1 = stack.getArgDouble(1, dram);
                L2 = stack.getArgDouble(2, dram);
                B = stack.getArgDouble(3, dram);
                Step = stack.getArgDouble(4, dram);
                Color c1 = stack.getArgColor(5, dram);
                stack.dropToAnchor();
                dram[iv].GetBitmap().DrawEquator(L1, L2, B,Step,c1);
                return true;
            }
            setErrorMessage(fnc, "オブジェクトがbitmap型ではありません。");
            return false;
        }

        /// <summary>
        /// Draws the longitude scale. Four doubles and the integer w go to DrawScaleLongitude in
        /// argument order, and only bitmap variables are accepted.
        /// </summary>
        private bool cmdExecDrawScaleLongitude()
        {
            string fnc = "DrawScaleLongitude";
            int iv = 0;
            int argType = stack.getTargetObjectType(fnc);
            if (argType == DataType.VarSymbol)
            {
                iv = stack.getArgVarIx(0);
            }
            else
            {
                setErrorMessage(fnc, "オブジェクトが変数ではありません。");
                return false;
            }
            double L1,L2,B,Step;
            int w;
            switch (dram[iv].VarType)
            {
            case DataType.Bitmap:
                L1 = stack.getArgDouble(1, dram);
                L2 = stack.getArgDouble(2, dram);
                B = stack.getArgDouble(3, dram);
                Step = stack.getArgDouble(4, dram);
                w = stack.getArgInteger(5, dram);
                stack.dropToAnchor();
                dram[iv].GetBitmap().DrawScaleLongitude(L1,L2,B,Step,w);
                return true;
            }
            setErrorMessage(fnc, "オブジェクトがbitmap型ではありません。");
            return false;
        }

        /// <summary>
        /// Latitude counterpart of the longitude scale handler, with the same argument layout.
        /// </summary>
        private bool cmdExecDrawScaleLatitude()
        {
            string fnc = "DrawScaleLatitude";
            int iv = 0;
            int argType = stack.getTargetObjectType(fnc);
            if (argType == DataType.VarSymbol)
            {
                iv = stack.getArgVarIx(0);
            }
            else
            {
                setErrorMessage(fnc, "オブジェクトが変数ではありません。");
                return false;
            }
            double L1, L2, B, Step;
            int w;
            switch (dram[iv].VarType)
            {
            case DataType.Bitmap:
                L1 = stack.getArgDouble(1, dram);
                L2 = stack.getArgDouble(2, dram);
                B = stack.getArgDouble(3, dram);
                Step = stack.getArgDouble(4, dram);
                w = stack.getArgInteger(5, dram);
                stack.dropToAnchor();
                dram[iv].GetBitmap().DrawScaleLatitude(L1,L2,B,Step,w);
                return true;
            }
            setErrorMessage(fnc, "オブジェクトがbitmap型ではありません。");
            return false;
        }

        /// <summary>
        /// Draws an east-west line at L in colour c on a bitmap variable.
        /// </summary>
        private bool cmdExecDrawEWLine()
        {
            string fnc = "DrawEWLine";
            int iv = 0;
            int argType = stack.getTargetObjectType(fnc);
            if (argType == DataType.VarSymbol)
            {
                iv = stack.getArgVarIx(0);
            }
            else
            {
                setErrorMessage(fnc, "オブジェクトが変数ではありません。");
                return false;
            }
            double L;
            Color c;
            switch (dram[iv].VarType)
            {
            case DataType.Bitmap:
                L = stack.getArgDouble(1, dram);
                c = stack.getArgColor(2, dram);
                stack.dropToAnchor();
                dram[iv].GetBitmap().DrawEWLine(L,c);
                return true;
            }
            setErrorMessage(fnc, "オブジェクトがbitmap型ではありません。");
            return false;
        }

        /// <summary>
        /// Draws the east-west sign at L, with the integers s, t and fs from arguments 2 to 4
        /// passed through unchanged.
        /// </summary>
        private bool cmdExecDrawEWSign()
        {
            string fnc = "DrawEWSign";
            int iv = 0;
            int argType = stack.getTargetObjectType(fnc);
            if (argType == DataType.VarSymbol)
            {
                iv = stack.getArgVarIx(0);
            }
            else
            {
                setErrorMessage(fnc, "オブジェクトが変数ではありません。");
                return false;
            }
            double L;
            int s,t,fs;
            switch (dram[iv].VarType)
            {
            case DataType.Bitmap:
                L = stack.getArgDouble(1, dram);
                s = stack.getArgInteger(2, dram);
                t = stack.getArgInteger(3, dram);
                fs = stack.getArgInteger(4, dram);
                stack.dropToAnchor();
                dram[iv].GetBitmap().DrawEWSign(L, s, t, fs);
                return true;
            }
            setErrorMessage(fnc, "オブジェクトがbitmap型ではありません。");
            return false;
        }

        /// <summary>
        /// North-south counterpart of the east-west sign handler, using B in place of L.
        /// </summary>
        private bool cmdExecDrawNSSign()
        {
            string fnc = "DrawNSSign";
            int iv = 0;
            int argType = stack.getTargetObjectType(fnc);
            if (argType == DataType.VarSymbol)
            {
                iv = stack.getArgVarIx(0);
            }
            else
            {
                setErrorMessage(fnc, "オブジェクトが変数ではありません。");
                return false;
            }
            double B;
            int s,t,fs;
            switch (dram[iv].VarType)
            {
            case DataType.Bitmap:
                B = stack.getArgDouble(1, dram);
                s = stack.getArgInteger(2, dram);
                t = stack.getArgInteger(3, dram);
                fs = stack.getArgInteger(4, dram);
                stack.dropToAnchor();
                dram[iv].GetBitmap().DrawNSSign(B,s,t,fs);
                return true;
            }
            setErrorMessage(fnc, "オブジェクトがbitmap型ではありません。");
            return false;
        }
        
        /// <summary>
        /// Sets the bitmap's resolution from a double argument, narrowed to float for
        /// ColorBuffer.SetResolution.
        /// </summary>
        private bool cmdExecSetResolution()
        {
            string fnc = "SetResolution";
            int iv = 0;
            int argType = stack.getTargetObjectType(fnc);
            if (argType == DataType.VarSymbol)
            {
                iv = stack.getArgVarIx(0);
            }
            else
            {
                setErrorMessage(fnc, "オブジェクトが変数ではありません。");
                return false;
            }
            double r;
            switch (dram[iv].VarType)
            {
            case DataType.Bitmap:
                r = stack.getArgDouble(1, dram);
                stack.dropToAnchor();
                dram[iv].GetBitmap().SetResolution((float)r);
                return true;
            }
            setErrorMessage(fnc, "オブジェクトがbitmap型ではありません。");
            return false;
        }

        /// <summary>
        /// Pushes the buffer's horizontal resolution, widened from float to double. The arguments
        /// are cleared before the value is read.
        /// </summary>
        private bool cmdExecGetResolution()
        {
            string fnc = "GetResolution";
            int iv = 0;
            int argType = stack.getTargetObjectType(fnc);
            if (argType == DataType.VarSymbol)
            {
                iv = stack.getArgVarIx(0);
            }
            else
            {
                setErrorMessage(fnc, "オブジェクトが変数ではありません。");
                return false;
            }
            float r;
            switch (dram[iv].VarType)
            {
            case DataType.Bitmap:
                stack.dropToAnchor();
                r = dram[iv].GetBitmap().GetResolutionH();
                stack.pushDouble(r);
                return true;
            }
            setErrorMessage(fnc, "オブジェクトがbitmap型ではありません。");
            return false;
        }

        /// <summary>
        /// Delegates to stack.returnValue and always continues.
        /// </summary>
        private bool cmdExecCall()
        {
            stack.returnValue();
            return true;
        }

        /// <summary>
        /// Draws the text s at x, y on a bitmap variable. FontName, FontSize and PenColor on the
        /// buffer are set by the two handlers that follow. A variable without a buffer draws
        /// nothing and still succeeds.
        /// </summary>
        private bool cmdExecDrawString()
        {
            string fnc = "drawString";
            int x, y;
            string s;
            int iv = -1;
            int argType = stack.getTargetObjectType("drawString");
            if (argType == DataType.VarSymbol)
            {
                iv = stack.getArgVarIx(0);
            }
            else
            {
                setErrorMessage(fnc, "オブジェクトが変数ではありません。");
                return false;
            }
            x = stack.getArgInteger(1, dram);
            y = stack.getArgInteger(2, dram);
            s = stack.getArgString(3, dram);
            stack.dropToAnchor();
            if (dram[iv].VarType == DataType.Bitmap)
            {
                if(dram[iv].GetBitmap()!=null)
                    dram[iv].GetBitmap().drawString(x, y, s);
                return true;
            }
            else
            {
                setErrorMessage(fnc, "オブジェクトがbitmap型ではありません。");
                return false;
            }

        }

        /// <summary>
        /// Sets FontName from argument 1 and FontSize from argument 2 on the buffer. A variable
        /// without a buffer changes nothing but still returns true.
        /// </summary>
        private bool cmdExecStringFont()
        {
            string fnc = "drawPen";
            string name;
            int s;
            int iv = -1;
            int argType = stack.getTargetObjectType(fnc);
            if (argType == DataType.VarSymbol)
            {
                iv = stack.getArgVarIx(0);
            }
            else
            {
                setErrorMessage(fnc, "オブジェクトが変数ではありません。");
                return false;
            }
            name= stack.getArgString(1, dram);
            s = stack.getArgInteger(2, dram);
            stack.dropToAnchor();
            if (dram[iv].VarType == DataType.Bitmap)
            {
                if (dram[iv].GetBitmap() != null)
                {
                    dram[iv].GetBitmap().FontSize = s;
                    dram[iv].GetBitmap().FontName = name;
                }
                return true;
            }
            else
            {
                setErrorMessage(fnc, "オブジェクトがbitmap型ではありません。");
                return false;
            }

        }

        /// <summary>
        /// Stores the colour in argument 1 as the buffer's PenColor, which is read before the stack
        /// is cleared.
        /// </summary>
        private bool cmdExecPenColor()
        {
            string fnc = "penColor";
            Color clr;
            int iv = -1;
            int argType = stack.getTargetObjectType(fnc);
            if (argType == DataType.VarSymbol)
            {
                iv = stack.getArgVarIx(0);
            }
            else
            {
                setErrorMessage(fnc, "オブジェクトが変数ではありません。");
                return false;
            }
            clr= stack.getArgColor(1, dram);
            stack.dropToAnchor();
            if (dram[iv].VarType == DataType.Bitmap)
            {
                if (dram[iv].GetBitmap() != null)
                {
                    dram[iv].GetBitmap().PenColor = clr;
                }
                return true;
            }
            else
            {
                setErrorMessage(fnc, "オブジェクトがbitmap型ではありません。");
                return false;
            }
        }

        /// <summary>
        /// Copies the source image in argument 1 into the target bitmap through RoteteCopyImage,
        /// passing integers x and y and the doubles ang1 and ang2 from arguments 4 and 5. If the
        /// source is not a bitmap or the target has no buffer, nothing is copied and true is
        /// returned.
        /// </summary>
        private bool cmdExecRotateCopyImage()
        {
            string fnc = "RotateCopyImage";
            int dg = -1;
            int ig = -1;
            int argType = stack.getTargetObjectType(fnc);
            if (argType == DataType.VarSymbol)
            {
                dg = stack.getArgVarIx(0);
            }
            else
            {
                setErrorMessage(fnc, "オブジェクトが変数ではありません。");
                return false;
            }
            if (stack.getArgType(1) == DataType.VarSymbol)
            {
                ig = stack.getArgVarIx(1);
            }
            else
            {
                setErrorMessage(fnc, "(arg#1)オブジェクトがbitmap型ではありません。");
                return false;
            }
            int x = stack.getArgInteger(2, dram);
            int y = stack.getArgInteger(3, dram);
            double ang1 = stack.getArgDouble(4, dram);
            double ang2 = stack.getArgDouble(5, dram);

            stack.dropToAnchor();

            if (dram[dg].VarType == DataType.Bitmap)
            {
                if (dram[ig].VarType == DataType.Bitmap)
                {
                    if (dram[dg].GetBitmap() != null)
                    {
                        dram[dg].GetBitmap().RoteteCopyImage(dram[ig].GetBitmap().bmp, x, y, ang1, ang2);
                    }
                }
                return true;
            }
            else
            {
                setErrorMessage(fnc, "オブジェクトがbitmap型ではありません。");
                return false;
            }

        }

        /// <summary>
        /// The Exif handlers share one shape. Argument 0 must be a bitmap variable; the arguments
        /// are cleared; then the named Exif field of its buffer is pushed. A variable without a
        /// buffer pushes an empty string instead.
        /// </summary>
        private bool cmdExecExifYear()
        {
            string fnc = "exifYear";
            string Rs="";
            int iv = -1;
            int argType = stack.getTargetObjectType(fnc);
            if (argType == DataType.VarSymbol)
            {
                iv = stack.getArgVarIx(0);
            }
            else
            {
                setErrorMessage(fnc, "オブジェクトが変数ではありません。");
                return false;
            }
            stack.dropToAnchor();
            if (dram[iv].VarType == DataType.Bitmap)
            {
                if(dram[iv].GetBitmap()!=null)
                    Rs = dram[iv].GetBitmap().Exif.ExifDateYear;
                stack.pushString(Rs);
                return true;
            }
            else
            {
                setErrorMessage(fnc, "オブジェクトがbitmap型ではありません。");
                return false;
            }

        }

        /// <summary>
        /// Pushes ExifDateMonth as a string, following the same shape as exifYear.
        /// </summary>
        private bool cmdExecExifMonth()
        {
            string fnc = "exifMonth";
            string Rs="";
            int iv = -1;
            int argType = stack.getTargetObjectType(fnc);
            if (argType == DataType.VarSymbol)
            {
                iv = stack.getArgVarIx(0);
            }
            else
            {
                setErrorMessage(fnc, "オブジェクトが変数ではありません。");
                return false;
            }
            stack.dropToAnchor();
            if (dram[iv].VarType == DataType.Bitmap)
            {
                if(dram[iv].GetBitmap()!=null)
                    Rs = dram[iv].GetBitmap().Exif.ExifDateMonth;
                stack.pushString(Rs);
                return true;
            }
            else
            {
                setErrorMessage(fnc, "オブジェクトがbitmap型ではありません。");
                return false;
            }

        }

        /// <summary>
        /// Pushes ExifDateDay as a string.
        /// </summary>
        private bool cmdExecExifDay()
        {
            string fnc = "exifDay";
            string Rs="";
            int iv = -1;
            int argType = stack.getTargetObjectType(fnc);
            if (argType == DataType.VarSymbol)
            {
                iv = stack.getArgVarIx(0);
            }
            else
            {
                setErrorMessage(fnc, "オブジェクトが変数ではありません。");
                return false;
            }
            stack.dropToAnchor();
            if (dram[iv].VarType == DataType.Bitmap)
            {
                if(dram[iv].GetBitmap()!=null)
                    Rs = dram[iv].GetBitmap().Exif.ExifDateDay;
                stack.pushString(Rs);
                return true;
            }
            else
            {
                setErrorMessage(fnc, "オブジェクトがbitmap型ではありません。");
                return false;
            }
        }

        /// <summary>
        /// Pushes ExifDateHour as a string.
        /// </summary>
        private bool cmdExecExifHour()
        {
            string fnc = "exifHour";
            string Rs="";
            int iv = -1;
            int argType = stack.getTargetObjectType(fnc);
            if (argType == DataType.VarSymbol)
            {
                iv = stack.getArgVarIx(0);
            }
            else
            {
                setErrorMessage(fnc, "オブジェクトが変数ではありません。");
                return false;
            }
            stack.dropToAnchor();
            if (dram[iv].VarType == DataType.Bitmap)
            {
                if(dram[iv].GetBitmap()!=null)
                    Rs = dram[iv].GetBitmap().Exif.ExifDateHour;
                stack.pushString(Rs);
                return true;
            }
            else
            {
                setErrorMessage(fnc, "オブジェクトがbitmap型ではありません。");
                return false;
            }
        }

        /// <summary>
        /// Pushes ExifDateMinute as a string.
        /// </summary>
        private bool cmdExecExifMinute()
        {
            string fnc = "exifMinute";
            string Rs="";
            int iv = -1;
            int argType = stack.getTargetObjectType(fnc);
            if (argType == DataType.VarSymbol)
            {
                iv = stack.getArgVarIx(0);
            }
            else
            {
                setErrorMessage(fnc, "オブジェクトが変数ではありません。");
                return false;
            }
            stack.dropToAnchor();
            if (dram[iv].VarType == DataType.Bitmap)
            {
                if(dram[iv].GetBitmap()!=null)
                    Rs = dram[iv].GetBitmap().Exif.ExifDateMinute;
                stack.pushString(Rs);
                return true;
            }
            else
            {
                setErrorMessage(fnc, "オブジェクトがbitmap型ではありません。");
                return false;
            }
        }

        /// <summary>
        /// Pushes ExifDateSecond as a string.
        /// </summary>
        private bool cmdExecExifSecond()
        {
            string fnc = "exifSecond";
            string Rs = "";
            int iv = -1;
            int argType = stack.getTargetObjectType(fnc);
            if (argType == DataType.VarSymbol)
            {
                iv = stack.getArgVarIx(0);
            }
            else
            {
                setErrorMessage(fnc, "オブジェクトが変数ではありません。");
                return false;
            }
            stack.dropToAnchor();
            if (dram[iv].VarType == DataType.Bitmap)
            {
                if (dram[iv].GetBitmap() != null)
                    Rs = dram[iv].GetBitmap().Exif.ExifDateSecond;
                stack.pushString(Rs);
                return true;
            }
            else
            {
                setErrorMessage(fnc, "オブジェクトがbitmap型ではありません。");
                return false;
            }
        }

        /// <summary>
        /// Pushes ExifDateTime as a datetime value. A variable without a buffer yields
        /// DateTime.MinValue.
        /// </summary>
        private bool cmdExecExifDateTime()
        {
            string fnc = "exifDateTime";
            DateTime Rs=DateTime.MinValue;
            int iv = -1;
            int argType = stack.getTargetObjectType(fnc);
            if (argType == DataType.VarSymbol)
            {
                iv = stack.getArgVarIx(0);
            }
            else
            {
                setErrorMessage(fnc, "オブジェクトが変数ではありません。");
                return false;
            }
            stack.dropToAnchor();
            if (dram[iv].VarType == DataType.Bitmap)
            {
                if(dram[iv].GetBitmap()!=null)
                    Rs = dram[iv].GetBitmap().Exif.ExifDateTime;
                stack.pushDateTime(Rs);
                return true;
            }
            else
            {
                setErrorMessage(fnc, "オブジェクトがbitmap型ではありません。");
                return false;
            }
        }

        /// <summary>
        /// Pushes ExifExposureTime as a string.
        /// </summary>
        private bool cmdExecExifExposureTime()
        {
            string fnc = "exifExposureTime";
            string Rs="";
            int iv = -1;
            int argType = stack.getTargetObjectType(fnc);
            if (argType == DataType.VarSymbol)
            {
                iv = stack.getArgVarIx(0);
            }
            else
            {
                setErrorMessage(fnc, "オブジェクトが変数ではありません。");
                return false;
            }
            stack.dropToAnchor();
            if (dram[iv].VarType == DataType.Bitmap)
            {
                if(dram[iv].GetBitmap()!=null)
                    Rs = dram[iv].GetBitmap().Exif.ExifExposureTime;
                stack.pushString(Rs);
                return true;
            }
            else
            {
                setErrorMessage(fnc, "オブジェクトがbitmap型ではありません。");
                return false;
            }
        }

        /// <summary>
        /// Pushes ExifISOSpeedRatings as a string.
        /// </summary>
        private bool cmdExecExifISOSpeedRatings()
        {
            string fnc = "exifSpeedRatings";
            string Rs="";
            int iv = -1;
            int argType = stack.getTargetObjectType(fnc);
            if (argType == DataType.VarSymbol)
            {
                iv = stack.getArgVarIx(0);
            }
            else
            {
                setErrorMessage(fnc, "オブジェクトが変数ではありません。");
                return false;
            }
            stack.dropToAnchor();
            if (dram[iv].VarType == DataType.Bitmap)
            {
                if(dram[iv].GetBitmap()!=null)
                    Rs = dram[iv].GetBitmap().Exif.ExifISOSpeedRatings;
                stack.pushString(Rs);
                return true;
            }
            else
            {
                setErrorMessage(fnc, "オブジェクトがbitmap型ではありません。");
                return false;
            }
        }

        /// <summary>
        /// Pushes ExifModel as a string.
        /// </summary>
        private bool cmdExecExifModel()
        {
            string fnc = "exifModel";
            string Rs="";
            int iv = -1;
            int argType = stack.getTargetObjectType(fnc);
            if (argType == DataType.VarSymbol)
            {
                iv = stack.getArgVarIx(0);
            }
            else
            {
                setErrorMessage(fnc, "オブジェクトが変数ではありません。");
                return false;
            }
            stack.dropToAnchor();
            if (dram[iv].VarType == DataType.Bitmap)
            {
                if(dram[iv].GetBitmap()!=null)
                    Rs = dram[iv].GetBitmap().Exif.ExifModel;
                stack.pushString(Rs);
                return true;
            }
            else
            {
                setErrorMessage(fnc, "オブジェクトがbitmap型ではありません。");
                return false;
            }
        }

        /// <summary>
        /// Pushes ExifFNumberStr as a string.
        /// </summary>
        private bool cmdExecExifFNumberStr()
        {
            string fnc = "exifFNumberStr";
            string Rs="";
            int iv = -1;
            int argType = stack.getTargetObjectType(fnc);
            if (argType == DataType.VarSymbol)
            {
                iv = stack.getArgVarIx(0);
            }
            else
            {
                setErrorMessage(fnc, "オブジェクトが変数ではありません。");
                return false;
            }
            stack.dropToAnchor();
            if (dram[iv].VarType == DataType.Bitmap)
            {
                if(dram[iv].GetBitmap()!=null)
                    Rs = dram[iv].GetBitmap().Exif.ExifFNumberStr;
                    stack.pushString(Rs);
                    return true;
            }
            else
            {
                setErrorMessage(fnc, "オブジェクトがbitmap型ではありません。");
                return false;
            }
        }
        
        
        /// <summary>
        /// Saves pc, already past this opcode, into stack.ProgramCounter before returning false, so
        /// the resumed exec starts with the next instruction. errorMessage stays empty, so
        /// terminateRunProgram survives to the caller.
        /// </summary>
        private bool cmdExecLoadProgram()
        {
            stack.ProgramCounter = pc;
            terminationCode = terminateRunProgram;
            return false;
        }

        /// <summary>
        /// Calls a local routine at the inline address. The return address (pc, now past the
        /// operand) and the current basePtr are pushed with segment -1, the value Ret checks to
        /// treat the entry as a local call. basePtr is kept here; only AllocStack assigns a new
        /// one.
        /// </summary>
        private bool cmdExecLocalCall()
        {
            int iAdr = pram.fetch(pc++);
            callStack.Push(-1, pc,basePtr);
            pc = iAdr;
            return true;
        }

        /// <summary>
        /// Records the source line number carried as an inline operand so that later error messages
        /// can report it.
        /// </summary>
        private bool cmdExecLineCounter()
        {
            myLineCounter = pram.fetch(pc++);
            return true;

        }

        /// <summary>
        /// Returns from a local call. A top entry with segment -1 restores basePtr and pops the
        /// saved address. An address of -1 ends exec normally; any other address becomes pc.
        /// Entries from other segments are not handled and stop exec with a message.
        /// </summary>
        private bool cmdExecRet()
        {
            string fnc="return";
            if (callStack == null)
            {
                setErrorMessage(fnc, "CALL STACKが初期化されていません。");
                return false;
            }
            else if (callStack.GetSegmentOfTop() == -1)
            {
                // basePtr is read from the top entry before PopAdr is called, because LocalCall
                // saved the caller's basePtr there.
                basePtr = callStack.GetStackIxOfTop();
                int backedAdr = callStack.PopAdr();
                if (backedAdr == -1)
                {
                    // An address of -1 stops the loop with the normal code and no message, so exec
                    // ends as if halted.
                    terminationCode = terminateNormaly;            // 局所コール状態でのretはexec終了
                    return false;
                }
                else
                {
                    pc = backedAdr;
                    return true;
                }
            }
            else
            {   // 他セグメントから呼ばれていた場合の戻り処理
                setErrorMessage(fnc, "【未対応】大域callでのretrunはできません。");
                return false;
            }
        }

        /// <summary>
        /// Conditional jump. The target address is the inline operand, fetched first so that pc
        /// points at the following code. Argument 0 may be an integer (nonzero counts as true), a
        /// boolean, or a variable holding either. A false condition sends pc to the address; a true
        /// one falls through to the next instruction.
        /// </summary>
        private bool cmdExecThen()
        {
            string fnc = "Then";
            int adr = pram.fetch(pc++);
            int argVarType;
            bool argBool = false;

            argVarType = stack.getTargetObjectType(fnc);
            if (argVarType == DataType.VarSymbol)
            {
                int iv = stack.getArgVarIx(0);
                switch (dram[iv].VarType)
                {
                case DataType.Integer:
                    argBool = dram[iv].GetInteger() != 0;
                    break;
                case DataType.Boolean:
                    argBool = dram[iv].GetBoolean();
                    break;
                default:
                    setErrorMessage(fnc, DataType.GetTypeName(dram[iv].VarType) + "型です。値がInteger/Boolean型ではありません。");
                    return false;
                }
            }
            else if (argVarType == DataType.Integer)
            {
                argBool = stack.getArgInteger(0, dram) != 0;
            }
            else if (argVarType == DataType.Boolean)
            {
                argBool = stack.getArgBoolean(0, dram);
            }
            else
            {
                setErrorMessage(fnc, DataType.GetTypeName(argVarType) + "型です。値がInteger/Boolean型ではありません。");
                return false;
            }
            stack.dropToAnchor();
            // The arguments are cleared before jumping, so both paths continue with the stack back
            // at the anchor.
            if (!argBool) pc = adr;
            return true;
        }

        /// <summary>
        /// Jumps to the inline address without looking at the stack or any condition.
        /// </summary>
        private bool cmdExecElse()
        {
            int adr = pram.fetch(pc++);
            pc = adr;
            return true;
        }

        /// <summary>
        /// Same test as Then: a false condition jumps to the inline address and a true one falls
        /// through. For example, a condition of 0 jumps and 5 continues.
        /// </summary>
        private bool cmdExecWhile()
        {
            string fnc = "While";
            int adr = pram.fetch(pc++);
            int argVarType;
            bool argBool = false;

            argVarType=stack.getTargetObjectType(fnc);
            if (argVarType == DataType.VarSymbol)
            {
                int iv = stack.getArgVarIx(0);
                switch (dram[iv].VarType)
                {
                case DataType.Integer:
                    argBool = dram[iv].GetInteger() != 0;
                    break;
                case DataType.Boolean:
                    argBool = dram[iv].GetBoolean();
                    break;
                default:
                    setErrorMessage(fnc, DataType.GetTypeName(dram[iv].VarType) + "型です。値がInteger/Boolean型ではありません。");
                    return false;
                }
            }
            else if (argVarType == DataType.Integer)
            {
                argBool = stack.getArgInteger(0, dram) != 0;
            }
            else if (argVarType == DataType.Boolean)
            {
                argBool = stack.getArgBoolean(0, dram);
            }
            else
            {
                setErrorMessage(fnc, DataType.GetTypeName(argVarType) + "型です。値がInteger/Boolean型ではありません。");
                return false;
            }
            stack.dropToAnchor();
            if (!argBool) pc = adr;
            return true;
        }

        /// <summary>
        /// Pushes a variable index relative to the current frame. With operand 2 and basePtr 100,
        /// index 102 is pushed.
        /// </summary>
        private bool cmdExecPushVarIxRel()
        {
            stack.pushVarIx(pram.fetch(pc) + basePtr);
            pc++;
            return true;
        }

        /// <summary>
        /// Pushes the operand as an absolute dram index, without adding basePtr.
        /// </summary>
        private bool cmdExecPushVarIxAbs()
        {
            stack.pushVarIx(pram.fetch(pc));
            pc++;
            return true;
        }

        /// <summary>
        /// Assigns argument 1 to the variable in argument 0, converting by the type already stored
        /// in the destination; fixed constants are refused. Every VarSet call here passes true,
        /// where setVar passes false. A MonochroColorBuffer destination first has its type fixed to
        /// that of the value, then receives the value.
        /// </summary>
        private bool cmdExecAssignVar()
        {
            string fnc = "assignVar";
            int argType = stack.getFirstArgType(fnc);
            if (argType != DataType.VarSymbol)
            {
                setErrorMessage(fnc, "代入先が変数ではありません。" + DataType.GetTypeName(argType) + "型の値です。");
                return false;
            }
            else
            {
                int iv = stack.getArgVarIx(0);
                int ig = 1;
                if (dram[iv].FixedConst)
                {
                    setErrorMessage(fnc, "代入先は値が固定されています。変更できません。");
                    return false;
                }
                int dstType = dram[iv].VarType;
                int i, r,g,b;
                string s;
                DateTime dt;
                double d;
                Color c;
                ColorBuffer cb;
                int t0 = dstType;
                switch (t0)
                {
                case DataType.Integer:
                    i = stack.getArgInteger(ig, dram);
                    dram[iv].VarSet(i, true);
                    break;
                case DataType.String:
                    s = stack.getArgString(ig, dram);
                    dram[iv].VarSet(s, true);
                    break;
                case DataType.DateTime:
                    dt = stack.getArgDateTime(ig, dram);
                    dram[iv].VarSet(dt, true);
                    break;
                case DataType.Double:
                    d = stack.getArgDouble(ig, dram);
                    dram[iv].VarSet(d, true);
                    break;
                case DataType.Form:
                    s = stack.getArgForms(ig, dram);
                    dram[iv].VarSet(s, true);
                    break;
                case DataType.Bitmap:
                    cb = stack.getArgColorBuffer(ig, dram);
                    dram[iv].VarSet(cb, true,false);
                    break;
                // A Color destination accepts either a colour value or three integers, each
                // clamped to 0..255.
                case DataType.Color:
                    t0 = stack.getArgType(ig);
                    switch (t0)
                    {
                    case DataType.Color:
                        c = stack.getArgColor(ig, dram);
                        dram[iv].VarSet(c, true);
                        break;
                    case DataType.Integer:
                        r = stack.getArgInteger(ig, dram);
                        // Green and blue use the fixed indexes 2 and 3, which with ig equal to 1
                        // are the two arguments after the first.
                        g = stack.getArgInteger(2, dram);
                        b = stack.getArgInteger(3, dram);
                        if(r<0) r=0;
                        if(r>255) r=255;
                        if(g<0) g=0;
                        if(g>255) g=255;
                        if(b<0) b=0;
                        if(b>255) b=255;
                        // Color.FromArgb takes red, green, blue in that order, so the third
                        // integer becomes red and the first becomes blue, the same order as the
                        // Constructor handler.
                        c= Color.FromArgb(b,g,r);
                        dram[iv].VarSet(c, true);
                        break;
                    default:
                        setErrorMessage(fnc, "代入可能な値ではありません。" + DataType.GetTypeName(argType) + "型の変数。");
                        return false;
                    }
                    break;
                // A Void destination accepts the assignment; only the arguments are cleared.
                case DataType.Void:
                    break;
                case DataType.MonochroColorBuffer:
                    t0 = stack.getArgType(1);
                    switch (t0)
                    {
                    case DataType.Integer:
                        dram[iv].FixType(DataType.Integer);
                        i = stack.getArgInteger(ig, dram);
                        dram[iv].VarSet(i, true);
                        break;
                    case DataType.String:
                        dram[iv].FixType(DataType.String);
                        s = stack.getArgString(ig, dram);
                        dram[iv].VarSet(s, true);
                        break;
                    case DataType.DateTime:
                        dram[iv].FixType(DataType.DateTime);
                        dt = stack.getArgDateTime(ig, dram);
                        dram[iv].VarSet(dt, true);
                        break;
                    case DataType.Double:
                        dram[iv].FixType(DataType.Double);
                        d = stack.getArgDouble(ig, dram);
                        dram[iv].VarSet(d, true);
                        break;
                    default:
                        setErrorMessage(fnc, "【未完】型が確定していない変数に対する、代入可能な型あるいは値ではありません。");
                        return false;
                    }
                    break;
                default:
                    setErrorMessage(fnc, "【未完】現在、代入可能ではありません。" + DataType.GetTypeName(argType) + "型の変数です。");
                    return false;
                }
                stack.dropToAnchor();
                return true;
            }
        }

        /// <summary>
        /// Same dispatch as assignVar, but every VarSet call passes false. There is no
        /// MonochroColorBuffer branch, so such a destination reaches the default error.
        /// </summary>
        private bool cmdExecSetVar()
        {
            string fnc = "setVar";

            int argType = stack.getFirstArgType(fnc);
            if (argType != DataType.VarSymbol)
            {
                setErrorMessage(fnc, "代入先が変数ではありません。" + DataType.GetTypeName(argType) + "型の値です。");
                return false;
            }
            else
            {
                int iv = stack.getArgVarIx(0);
                int ig = 1;
                if (dram[iv].FixedConst)
                {
                    setErrorMessage(fnc, "代入先は値が固定されています。変更できません。");
                    return false;
                }
                int dstType = dram[iv].VarType;
                int i, r,g,b;
                string s;
                DateTime dt;
                double d;
                Color c;
                ColorBuffer cb;
                int t0 = dstType;
                switch (t0)
                {
                case DataType.Integer:
                    i = stack.getArgInteger(ig, dram);
                    dram[iv].VarSet(i, false);
                    break;
                case DataType.String:
                    s = stack.getArgString(ig, dram);
                    dram[iv].VarSet(s, false);
                    break;
                case DataType.DateTime:
                    dt = stack.getArgDateTime(ig, dram);
                    dram[iv].VarSet(dt, false);
                    break;
                case DataType.Double:
                    d = stack.getArgDouble(ig, dram);
                    dram[iv].VarSet(d, false);
                    break;
                case DataType.Form:
                    s = stack.getArgForms(ig, dram);
                    dram[iv].VarSet(s, false);
                    break;
                case DataType.Bitmap:
                    cb = stack.getArgColorBuffer(ig, dram);
                    dram[iv].VarSet(cb, false,false);
                    break;
                case DataType.Color:
                    t0 = stack.getArgType(ig);
                    switch (t0)
                    {
                    case DataType.Color:
                        c = stack.getArgColor(ig, dram);
                        dram[iv].VarSet(c, false);
                        break;
                    case DataType.Integer:
                        r = stack.getArgInteger(ig, dram);
                        g = stack.getArgInteger(2, dram);
                        b = stack.getArgInteger(3, dram);
                        if(r<0) r=0;
                        if(r>255) r=255;
                        if(g<0) g=0;
                        if(g>255) g=255;
                        if(b<0) b=0;
                        if(b>255) b=255;
                        c= Color.FromArgb(b,g,r);
                        dram[iv].VarSet(c, false);
                        break;
                    default:
                        setErrorMessage(fnc, "代入可能な値ではありません。" + DataType.GetTypeName(argType) + "型の変数。");
                        return false;
                    }
                    break;
                case DataType.Void:
                    break;
                default:
                    setErrorMessage(fnc, "【未完】現在、代入可能ではありません。" + DataType.GetTypeName(argType) + "型の変数です。");
                    return false;
                }
                stack.dropToAnchor();
                return true;
            }
        }

        /// <summary>
        /// Copies call argument number adr into local slot adr of the current frame: with operand 1
        /// and basePtr 100, argument 1 goes to dram[101]. The type already stored in the slot
        /// decides how the value is read. A Color slot takes three consecutive integer arguments
        /// starting at adr, clamped as in assignVar, and refuses a colour value.
        /// </summary>
        private bool cmdExecTfrArgInternal()
        {
            string fnc = "(system:)TfrArgInternal";

            int adr, iv, t0, i, r, g, b;
            string s;
            DateTime dt;
            double d;
            Color c;
            adr = pram.fetch(pc++);
            iv = adr + basePtr;

            // t0 only names the type in error messages. It falls back to the first argument's type
            // when there is no target.
            t0 = stack.getTargetObjectType(fnc);
            if (t0 == DataType.Undef)
            {
                t0 = stack.getFirstArgType(fnc);
            }
            switch (dram[iv].VarType)
            {
            case DataType.Integer:
                i = stack.getArgInteger(adr, dram);
                dram[iv].VarSet(i, true);
                break;
            case DataType.String:
                s = stack.getArgString(adr, dram);
                dram[iv].VarSet(s, true);
                break;
            case DataType.DateTime:
                dt = stack.getArgDateTime(adr, dram);
                dram[iv].VarSet(dt, true);
                break;
            case DataType.Double:
                d = stack.getArgDouble(adr, dram);
                dram[iv].VarSet(d, true);
                break;
            case DataType.Form:
                s = stack.getArgForms(adr, dram);
                dram[iv].VarSet(s, true);
                break;
            case DataType.Color:
                int argType = stack.getArgType(adr);
                switch (argType)
                {
                case DataType.Color:
                    setErrorMessage(fnc, DataType.GetTypeName(t0) + "関数の引数取得: 代入可能な値ではありません。");
                    return false;
                case DataType.Integer:
                    r = stack.getArgInteger(adr, dram);
                    g = stack.getArgInteger(1 + adr, dram);
                    b = stack.getArgInteger(2 + adr, dram);
                    if(r<0) r=0;
                    if(r>255) r=255;
                    if(g<0) g=0;
                    if(g>255) g=255;
                    if(b<0) b=0;
                    if(b>255) b=255;
                    c= Color.FromArgb(b,g,r);
                    dram[iv].VarSet(c, true);
                    break;
                default:
                    setErrorMessage(fnc, DataType.GetTypeName(t0) + "関数の引数取得: 取得可能な値ではありません。");
                    return false;
                }
                break;
            default:
                setErrorMessage(fnc, DataType.GetTypeName(t0) + "【未完】関数の引数取得: 現在、取得可能な型ではありません。");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Reserves asiz slots in dram. A positive result becomes the new basePtr; 0 or a negative
        /// result means the symbol table is full, and exec stops.
        /// </summary>
        private bool cmdExecAllocStack()
        {
            int asiz = pram.fetch(pc++);
            int rt = dram.AllocStack(asiz);
            if (rt > 0)
            {
                basePtr = rt;
                return true;
            }
            else
            {
                setErrorMessage("(system:)AllocStack", "メモリ不足です。(シンボルテーブルオーバーフロー)");
                return false;
            }
        }

        /// <summary>
        /// Releases the frame that starts at basePtr, and only -1 counts as failure. basePtr itself
        /// is left alone; Ret restores the caller's value.
        /// </summary>
        private bool cmdExecDeallocStack()
        {
            int rt = dram.DeallocStack(basePtr);
            if (rt == -1)
            {
                setErrorMessage("(system:)DeallocStack", "メモリ開放ができませんでした。");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Binds a local slot through dram.AssignVariable, using the two inline operands adr and
        /// iv, basePtr and the label (local). Both operands are fetched in order, so pc ends past
        /// both. A negative result means the symbol table overflowed.
        /// </summary>
        private bool cmdExecAssignValue()
        {
            int adr = pram.fetch(pc++);
            int iv = pram.fetch(pc++);
            int rt = dram.AssignVariable(basePtr, adr, iv, "(local)");
            if (rt < 0)
            {
                setErrorMessage("(system:)AssignValue", "シンボルテーブルオーバーフロー");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Pushes the text last set through InputString. If it was never set, null is passed to
        /// pushString.
        /// </summary>
        private bool cmdExecInput()
        {
            string Str = "Input";
            string Vstr;
            int t0 = stack.getFirstArgType(Str);

            Vstr = myInputString;
            stack.dropToAnchor();
            stack.pushString(Vstr);
            return true;
        }
        
        /// <summary>
        /// Pushes DateTime.Now as a datetime value after the arguments are cleared.
        /// </summary>
        private bool cmdExecNow()
        {
            string Str = "Input";
            DateTime nw = DateTime.Now;
            int t0 = stack.getFirstArgType(Str);
            stack.dropToAnchor();
            stack.pushDateTime(nw);
            return true;
        }

        /// <summary>
        /// Converts a datetime, given as a value or as a variable, to MJD through JDateTime.MJD,
        /// with argument 1 passed along as tm. Any other type stops exec with a message naming that
        /// type.
        /// </summary>
        private bool cmdExecToMJD()
        {
            string Str = "toMJD";
            DateTime nd;
            int tm;
            double r;
            int argType = stack.getTargetObjectType(Str);
            if (argType == DataType.VarSymbol)
            {
                int iv = stack.getArgVarIx(0);
                switch (dram[iv].VarType)
                {
                case DataType.DateTime:
                    nd = dram[iv].GetDateTime();
                    break;
                default:
                    setErrorMessage(Str, DataType.GetTypeName(dram[iv].VarType) + "型です。MJDに変換できる型(datetime型)ではありません。");
                    return false;
                }
            }
            else if (argType == DataType.DateTime)
            {
                nd = stack.getArgDateTime(0, dram);
            }
            else
            {
                setErrorMessage(Str, DataType.GetTypeName(argType) + "型です。MJDに変換できる型(datetime型)ではありません。");
                return false;
            }
            tm = stack.getArgInteger(1, dram);
            stack.dropToAnchor();
            // The time of day is folded into a fractional day, so 06:00:00 on day 15 becomes 15 +
            // 6/24 = 15.25.
            r = JDateTime.MJD(nd.Year,nd.Month,nd.Day+(double)nd.Hour/24.0d+nd.Minute/24.0d/60.0d+nd.Second/24.0d/60.0d/60.0d,tm);
            stack.pushDouble(r);
            return true;
        }

        /// <summary>
        /// Computes P for the double in argument 0, given as a literal or a double variable, with
        /// the integer tm in argument 1. It builds a PB0L0Calc and pushes its P. An integer
        /// argument is refused, unlike in atan or sin.
        /// </summary>
        private bool cmdExecCalcP()
        {
            string Str = "CalcP";
            int tm;
            double x;
            int argType;
            
            argType = stack.getTargetObjectType(Str);
            if (argType == DataType.Double)
            {
                x = stack.getArgDouble(0, dram);
                tm = stack.getArgInteger(1, dram);
                PB0L0Calc pb0l0=new PB0L0Calc(x,tm);
                stack.dropToAnchor();
                stack.pushDouble(pb0l0.P);
                return true;
            }
            else if (argType == DataType.VarSymbol)
            {
                int iv = stack.getArgVarIx(0);
                switch (dram[iv].VarType)
                {
                case DataType.Double:
                    x = dram[iv].GetDouble();
                    tm = stack.getArgInteger(1, dram);
                    PB0L0Calc pb0l0=new PB0L0Calc(x,tm);
                    stack.dropToAnchor();
                    stack.pushDouble(pb0l0.P);
                    break;
                default:
                    setErrorMessage(Str, DataType.GetTypeName(dram[iv].VarType) + "型です。Pの計算可能な型(RR型)ではありません。");
                    return false;
                }
                return true;
            }
            else
            {
                setErrorMessage(Str, DataType.GetTypeName(argType) + "型です。Pの計算可能な型(RR型)ではありません。");
                return false;
            }
        }

        /// <summary>
        /// Same path as CalcP, but pushes the B0 value of PB0L0Calc.
        /// </summary>
        private bool cmdExecCalcB0()
        {
            string Str = "calcB0";
            int tm;
            double x;
            int argType;
            
            argType = stack.getTargetObjectType(Str);
            if (argType == DataType.Double)
            {
                x = stack.getArgDouble(0, dram);
                tm = stack.getArgInteger(1, dram);
                PB0L0Calc pb0l0=new PB0L0Calc(x,tm);
                stack.dropToAnchor();
                stack.pushDouble(pb0l0.B0);
                return true;
            }
            else if (argType == DataType.VarSymbol)
            {
                int iv = stack.getArgVarIx(0);
                switch (dram[iv].VarType)
                {
                case DataType.Double:
                    x = dram[iv].GetDouble();
                    tm = stack.getArgInteger(1, dram);
                    PB0L0Calc pb0l0=new PB0L0Calc(x,tm);
                    stack.dropToAnchor();
                    stack.pushDouble(pb0l0.B0);
                    break;
                default:
                    setErrorMessage(Str, DataType.GetTypeName(dram[iv].VarType) + "型です。B0の計算可能な型(RR型)ではありません。");
                    return false;
                }
                return true;
            }
            else
            {
                setErrorMessage(Str, DataType.GetTypeName(argType) + "型です。B0の計算可能な型(RR型)ではありません。");
                return false;
            }
        }

        /// <summary>
        /// Same path as CalcP, but pushes the L0 value of PB0L0Calc.
        /// </summary>
        private bool cmdExecCalcL0()
        {
            string Str = "calcL0";
            int tm;
            double x;
            int argType;
            
            argType = stack.getTargetObjectType(Str);
            if (argType == DataType.Double)
            {
                x = stack.getArgDouble(0, dram);
                tm = stack.getArgInteger(1, dram);
                PB0L0Calc pb0l0=new PB0L0Calc(x,tm);
                stack.dropToAnchor();
                stack.pushDouble(pb0l0.L0);
                return true;
            }
            else if (argType == DataType.VarSymbol)
            {
                int iv = stack.getArgVarIx(0);
                switch (dram[iv].VarType)
                {
                case DataType.Double:
                    x = dram[iv].GetDouble();
                    tm = stack.getArgInteger(1, dram);
                    PB0L0Calc pb0l0=new PB0L0Calc(x,tm);
                    stack.dropToAnchor();
                    stack.pushDouble(pb0l0.L0);
                    break;
                default:
                    setErrorMessage(Str, DataType.GetTypeName(dram[iv].VarType) + "型です。L0の計算可能な型(RR型)ではありません。");
                    return false;
                }
                return true;
            }
            else
            {
                setErrorMessage(Str, DataType.GetTypeName(argType) + "型です。L0の計算可能な型(RR型)ではありません。");
                return false;
            }
        }

        /// <summary>
        /// Arctangent of one numeric argument; integers are read as doubles. A second argument is
        /// refused, because atan2 is the two-argument form.
        /// </summary>
        private bool cmdExecArctan()
        {
            string fnc = "atan";
            int argType=stack.getFirstArgType(fnc);
            double x=0.0d;
            double r=0.0d;
            int args;
            int iv;
            switch (argType)
            {
            case DataType.Integer:
            case DataType.Double:
                x = stack.getArgDouble(0, dram);
                break;
            case DataType.VarSymbol:
                iv = stack.getArgVarIx(0);
                switch (dram[iv].VarType)
                {
                case DataType.Integer:
                case DataType.Double:
                    x = dram[iv].GetDouble();
                    break;
                default:
                    setErrorMessage(fnc, DataType.GetTypeName(dram[iv].VarType) + "型です。arctanの計算可能な型(RR型)ではありません。");
                    return false;
                }
                break;
            default:
                setErrorMessage(fnc, DataType.GetTypeName(argType) + "型です。arctanの計算可能な型(RR型)ではありません。");
                return false;
            }
            // The argument count is checked by asking for argument 1. Any type other than Undef
            // means there are too many arguments.
            args=stack.getArgType(1);
            if (args == DataType.Undef)
            {
                r=Math.Atan(x);
            }
            else
            {
                setErrorMessage(fnc, "引数の数が違います。");
                return false;
            }
            stack.dropToAnchor();
            stack.pushDouble(r);
            return true;
        }

        /// <summary>
        /// Math.Atan2 with argument 0 as y and argument 1 as x, each a numeric value or numeric
        /// variable. For y 1 and x 1 the result is about 0.785 radians.
        /// </summary>
        private bool cmdExecArctan2()
        {
            string fnc = "atan2";
            int argType;
            double y=0.0d;
            double x=0.0d;
            double r=0.0d;
            int args;
            int iv;
                argType=stack.getFirstArgType(fnc);
                switch (argType)
                {
                case DataType.Integer:
                case DataType.Double:
                    y = stack.getArgDouble(0, dram);
                    break;
                case DataType.VarSymbol:
                    iv = stack.getArgVarIx(0);
                    switch (dram[iv].VarType)
                    {
                    case DataType.Integer:
                    case DataType.Double:
                        y = dram[iv].GetDouble();
                        break;
                    default:
                        setErrorMessage(fnc, DataType.GetTypeName(dram[iv].VarType) + "型です。arctanの計算可能な型(RR型)ではありません。");
                        return false;
                    }
                    break;
                default:
                    setErrorMessage(fnc, DataType.GetTypeName(argType) + "型です。arctanの計算可能な型(RR型)ではありません。");
                    return false;
                }
                x=0.0d;
                args = stack.getArgType(1);
                switch (args)
                {
                case DataType.Integer:
                case DataType.Double:
                    x = stack.getArgDouble(1, dram);
                    break;
                case DataType.VarSymbol:
                    iv = stack.getArgVarIx(1);
                    switch (dram[iv].VarType)
                    {
                    case DataType.Integer:
                    case DataType.Double:
                        x = dram[iv].GetDouble();
                        break;
                    default:
                        setErrorMessage(fnc, DataType.GetTypeName(dram[iv].VarType) + "型です。arctanの計算可能な型(RR型)ではありません。");
                        return false;
                    }
                    break;
                default:
                    setErrorMessage(fnc, DataType.GetTypeName(argType) + "型です。arctanの計算可能な型(RR型)ではありません。");
                    return false;
                }
                r=Math.Atan2(y,x);
            stack.dropToAnchor();
            stack.pushDouble(r);
            return true;
        }

        /// <summary>
        /// Sine of one numeric argument in radians, pushed as a double. Integer values and integer
        /// variables are read as doubles.
        /// </summary>
        private bool cmdExecSin()
        {
            string fnc = "sin";
            int argType = stack.getFirstArgType(fnc);
            double x = 0.0d;
            double r = 0.0d;
            int iv;
            switch (argType)
            {
            case DataType.Integer:
            case DataType.Double:
                x = stack.getArgDouble(0, dram);
                break;
            case DataType.VarSymbol:
                iv = stack.getArgVarIx(0);
                switch (dram[iv].VarType)
                {
                case DataType.Integer:
                case DataType.Double:
                    x = dram[iv].GetDouble();
                    break;
                default:
                    setErrorMessage(fnc, DataType.GetTypeName(dram[iv].VarType) + "型です。sinの計算可能な型(RR型)ではありません。");
                    return false;
                }
                break;
            default:
                setErrorMessage(fnc, DataType.GetTypeName(argType) + "型です。sinの計算可能な型(RR型)ではありません。");
                return false;
            }
            r = Math.Sin(x);
            stack.dropToAnchor();
            stack.pushDouble(r);
            return true;
        }

        /// <summary>
        /// Cosine, with the same argument rules as sin.
        /// </summary>
        private bool cmdExecCos()
        {
            string fnc = "cos";
            int argType = stack.getFirstArgType(fnc);
            double x = 0.0d;
            double r = 0.0d;
            int iv;
            switch (argType)
            {
            case DataType.Integer:
            case DataType.Double:
                x = stack.getArgDouble(0, dram);
                break;
            case DataType.VarSymbol:
                iv = stack.getArgVarIx(0);
                switch (dram[iv].VarType)
                {
                case DataType.Integer:
                case DataType.Double:
                    x = dram[iv].GetDouble();
                    break;
                default:
                    setErrorMessage(fnc, DataType.GetTypeName(dram[iv].VarType) + "型です。cosの計算可能な型(RR型)ではありません。");
                    return false;
                }
                break;
            default:
                setErrorMessage(fnc, DataType.GetTypeName(argType) + "型です。cosの計算可能な型(RR型)ではありません。");
                return false;
            }
            r = Math.Cos(x);
            stack.dropToAnchor();
            stack.pushDouble(r);
            return true;
        }

        /// <summary>
        /// Tangent, with the same argument rules as sin. The result is whatever Math.Tan gives,
        /// even near its poles.
        /// </summary>
        private bool cmdExecTan()
        {
            string fnc = "tan";
            int argType = stack.getFirstArgType(fnc);
            double x = 0.0d;
            double r = 0.0d;
            int iv;
            switch (argType)
            {
            case DataType.Integer:
            case DataType.Double:
                x = stack.getArgDouble(0, dram);
                break;
            case DataType.VarSymbol:
                iv = stack.getArgVarIx(0);
                switch (dram[iv].VarType)
                {
                case DataType.Integer:
                case DataType.Double:
                    x = dram[iv].GetDouble();
                    break;
                default:
                    setErrorMessage(fnc, DataType.GetTypeName(dram[iv].VarType) + "型です。tanの計算可能な型(RR型)ではありません。");
                    return false;
                }
                break;
            default:
                setErrorMessage(fnc, DataType.GetTypeName(argType) + "型です。tanの計算可能な型(RR型)ではありません。");
                return false;
            }
            r = Math.Tan(x);
            stack.dropToAnchor();
            stack.pushDouble(r);
            return true;
        }

        /// <summary>
        /// Square root of one numeric argument. A negative value such as -4 stops exec with a
        /// message rather than pushing NaN.
        /// </summary>
        private bool cmdExecSqrt()
        {
            string fnc = "sqrt";
            int argType = stack.getFirstArgType(fnc);
            double x = 0.0d;
            double r = 0.0d;
            int iv;
            switch (argType)
            {
            case DataType.Integer:
            case DataType.Double:
                x = stack.getArgDouble(0, dram);
                break;
            case DataType.VarSymbol:
                iv = stack.getArgVarIx(0);
                switch (dram[iv].VarType)
                {
                case DataType.Integer:
                case DataType.Double:
                    x = dram[iv].GetDouble();
                    break;
                default:
                    setErrorMessage(fnc, DataType.GetTypeName(dram[iv].VarType) + "型です。sqrtの計算可能な型(RR型)ではありません。");
                    return false;
                }
                break;
            default:
                setErrorMessage(fnc, DataType.GetTypeName(argType) + "型です。sqrtの計算可能な型(RR型)ではありません。");
                return false;
            }
            if(x<0.0d)
            {
                setErrorMessage(fnc, "sqrt:引数に負数("+x.ToString()+")が指定されました。");
                return false;
            }
            r = Math.Sqrt(x);
            stack.dropToAnchor();
            stack.pushDouble(r);
            return true;
        }

        /// <summary>
        /// Converts argument 0 to a string, with argument 1 as an optional .NET format string. An
        /// empty format uses the default ToString; 5 with format 000 gives 005. A datetime without
        /// a format uses year/MM/dd HH:mm:ss. A type it cannot convert produces a message text that
        /// is pushed as the result while exec continues. A variable of another type pushes an empty
        /// string.
        /// </summary>
        private bool cmdExecToString()
        {
            string Str = "toString";
            string s="";
            string f;
            int argType = stack.getTargetObjectType(Str);
            int i;
            double d;
            int iv;
            DateTime dt;
            switch (argType)
            {
            case DataType.Integer:
                i = stack.getArgInteger(0, dram);
                f = stack.getArgString(1, dram);
                if(f=="") s = i.ToString();
                else s = i.ToString(f);
                break;
            case DataType.String:
                s = stack.getArgString(0, dram);
                break;
            case DataType.Double:
                d = stack.getArgDouble(0, dram);
                f = stack.getArgString(1, dram);
                if(f=="") s = d.ToString();
                else s = d.ToString(f);
                break;
            case DataType.VarSymbol:
                iv = stack.getArgVarIx(0);
                switch (dram[iv].VarType)
                {
                case DataType.Integer:
                    i = dram[iv].GetInteger();
                    f = stack.getArgString(1, dram);
                    if(f=="") s = i.ToString();
                    else s = i.ToString(f);
                    break;
                case DataType.Double:
                    d = dram[iv].GetDouble();
                    f = stack.getArgString(1, dram);
                    if(f=="") s = d.ToString();
                    else s = d.ToString(f);
                    break;
                case DataType.String:
                    s = dram[iv].GetString();
                    break;
                case DataType.DateTime:
                    dt = dram[iv].GetDateTime();
                    f = stack.getArgString(1, dram);
                    if(f=="")
                    {
                        s= dt.Year.ToString()+"/"+dt.Month.ToString("00")+"/"+dt.Day.ToString("00")+" "+dt.Hour.ToString("00")+":"+dt.Minute.ToString("00")+":"+dt.Second.ToString("00");
                    }
                    else s = dt.ToString(f);
                    break;
                }
                break;
            case DataType.DateTime:
                if (s != "") s += " ";
                dt = stack.getArgDateTime(0, dram);
                f = stack.getArgString(1, dram);
                if(f=="")
                {
                    s= dt.Year.ToString()+"/"+dt.Month.ToString("00")+"/"+dt.Day.ToString("00")+" "+dt.Hour.ToString("00")+":"+dt.Minute.ToString("00")+":"+dt.Second.ToString("00");
                }
                else s= dt.ToString(f);
                break;
            default:
                if (s != "")
                {
                    s += " ";
                }
                s = "toString:Can not convert type <" + DataType.GetTypeName(argType) + ">";
                break;
            }
            stack.dropToAnchor();
            stack.pushString(s);
            return true;
        }

        /// <summary>
        /// Converts argument 0 to an int. Doubles are truncated toward zero by the cast, so 3.9
        /// gives 3 and -3.9 gives -3. Strings go through Convert.ToInt32 and stop exec if they do
        /// not parse. Any other type gives 0.
        /// </summary>
        private bool cmdToInteger()
        {
            String Str = "toInteger";
            int iValue = 0;
            int t0=stack.getTargetObjectType(Str);
            string s;
            int iv;
            switch (t0)
            {
            case DataType.Integer:
                iValue=stack.getArgInteger(0, dram);
                break;
            case DataType.String:
                s=stack.getArgString(0,dram);
                try
                {
                    iValue = Convert.ToInt32(s);
                }
                catch(Exception)
                {
                    setErrorMessage(Str, "整数に変換できません。");
                    return false;
                }
                break;
            case DataType.Double:
                iValue=(int)stack.getArgDouble(0,dram);
                break;
            case DataType.VarSymbol:
                iv=stack.getArgVarIx(0);
                t0=dram[iv].VarType;
                switch(t0)
                {
                case DataType.Integer:
                    iValue=dram[iv].GetInteger();
                    break;
                case DataType.String:
                    try
                    {
                        iValue = Convert.ToInt32(dram[iv].GetString());
                    }
                    catch(Exception)
                    {
                        setErrorMessage(Str, "整数に変換できません。");
                        return false;
                    }
                    break;
                case DataType.Double:
                    iValue = (int)dram[iv].GetDouble();
                    break;
                }
                break;
            default:
                iValue = 0;
                break;
            }
            stack.dropToAnchor();
            stack.pushInteger(iValue);
            
            return true;
        }

        /// <summary>
        /// Double counterpart of toInteger, except that a string that does not parse gives 0.0
        /// rather than an error.
        /// </summary>
        private bool cmdExecToDouble()
        {
            string Str = "toDouble";
            double d=0.0d;
            int argType = stack.getTargetObjectType(Str);
            string s;
            int iv;
            switch (argType)
            {
            case DataType.Integer:
                d=stack.getArgInteger(0,dram);
                break;
            case DataType.String:
                s=stack.getArgString(0,dram);
                try
                {
                d = Convert.ToDouble(s);
                }
                catch(Exception)
                {
                    d = 0.0d;
                }
                break;
            case DataType.Double:
                d=stack.getArgDouble(0,dram);
                break;
            case DataType.VarSymbol:
                iv=stack.getArgVarIx(0);
                argType=dram[iv].VarType;
                switch(argType)
                {
                case DataType.Integer:
                    d=dram[iv].GetInteger();
                    break;
                case DataType.String:
                    try
                    {
                        d = Convert.ToDouble(dram[iv].GetString());
                    }
                    catch(Exception)
                    {
                        d = 0.0d;
                    }
                    break;
                case DataType.Double:
                    d = dram[iv].GetDouble();
                    break;
                }
                break;
            default:
                d = 0.0d;
                break;
            }
            stack.dropToAnchor();
            stack.pushDouble(d);
            return true;

        }

        /// <summary>
        /// Pushes the extension of a path held in a string value or string variable, as
        /// Path.GetExtension returns it; photo.jpg gives .jpg. An exception from the call gives ?
        /// instead.
        /// </summary>
        private bool cmdExecGetExtension()
        {
            string Str = "GetExtension";
            String s;
            String Str1="";
            int argType = stack.getFirstArgType(Str);
            int iv;
            if (argType == DataType.VarSymbol)
            {
                iv = stack.getArgVarIx(0);
                if (dram[iv].VarType == DataType.String)
                {
                    s = dram[iv].GetString();
                    try
                    {
                        Str1 = Path.GetExtension(s);
                    }
                    catch (Exception)
                    {
                        Str1 = "?";
                    }
                }
                else
                {
                    setErrorMessage(Str, "オブジェクトがString型変数ではありません。");
                    return false;
                }

            }
            else if (argType == DataType.String)
            {
                s = stack.getArgString(0,dram);
                try
                {
                Str1 = Path.GetExtension(s);
                }
                catch(Exception)
                {
                    Str1 = "?";
                }
            }
            else
            {
                setErrorMessage(Str, "オブジェクトがString型ではありません。");
                return false;
            }
            stack.dropToAnchor();
            stack.pushString(Str1);
            return true;
        }

        /// <summary>
        /// Pushes the file name without its extension, so photo.jpg gives photo. An exception gives
        /// ?.
        /// </summary>
        private bool cmdExecWithoutExtention()
        {
            string Str = "WithoutExtension";
            String s;
            String Str1="";
            int argType = stack.getFirstArgType(Str);
            int iv;
            if (argType == DataType.VarSymbol)
            {
                iv = stack.getArgVarIx(0);
                if (dram[iv].VarType == DataType.String)
                {
                    s = dram[iv].GetString();
                    try
                    {
                        Str1 = Path.GetFileNameWithoutExtension(s);
                    }
                    catch (Exception)
                    {
                        Str1 = "?";
                    }
                }
                else
                {
                    setErrorMessage(Str, "オブジェクトがString型変数ではありません。");
                    return false;
                }

            }
            else if (argType == DataType.String)
            {
                s = stack.getArgString(0,dram);
                try
                {
                Str1 = Path.GetFileNameWithoutExtension(s);
                }
                catch(Exception)
                {
                    Str1="?";
                }
            }
            else
            {
                setErrorMessage(Str, "オブジェクトがString型ではありません。");
                return false;
            }
            stack.dropToAnchor();
            stack.pushString(Str1);
            return true;
        }

        /// <summary>
        /// Pushes the directory part of a path, taken from a string value or string variable,
        /// through Path.GetDirectoryName.
        /// </summary>
        private bool cmdExecGetDirectoryName()
        {
            string Str = "GetDirectoryName";
            String s;
            String Str1="";
            int t0 = stack.getFirstArgType(Str);

            if (t0 == DataType.VarSymbol)
            {
                int vg=stack.getArgVarIx(0);
                if (dram[vg].VarType == DataType.String)
                {
                    s = dram[vg].GetString();
                    try
                    {
                        Str1 = Path.GetDirectoryName(s);
                    }
                    catch (Exception)
                    {
                        Str1 = "?";
                    }
                }
                else
                {
                    setErrorMessage(Str, "オブジェクトがString型変数ではありません。");
                    return false;
                }

            }
            else if (t0 == DataType.String)
            {
                s = stack.getArgString(0,dram);
                Str1 = Path.GetDirectoryName(s);
            }
            else
            {
                setErrorMessage(Str, "オブジェクトがString型ではありません。");
                return false;
            }
            stack.dropToAnchor();
            stack.pushString(Str1);
            return true;
        }

        /// <summary>
        /// Sends a copy of a bitmap variable's image to extIF, with the buffer's PictureName and
        /// the target named by argument 1. new Bitmap(Image) creates a separate bitmap, so the
        /// receiver gets its own object rather than the buffer's. A missing buffer or image is
        /// skipped and true is returned.
        /// </summary>
        private bool cmdExecShowImage()
        {
            string Str = "ShowPicture";
            int argType = stack.getTargetObjectType(Str);
            if (argType == DataType.VarSymbol)
            {
                int iv = stack.getArgVarIx(0);
                string forms = stack.getArgString(1, dram);
                stack.dropToAnchor();
                if (dram[iv].VarType == DataType.Bitmap)
                {
                    ColorBuffer cb = dram[iv].GetBitmap();
                    if (cb != null)
                    {
                        if (cb.bmp != null)
                        {
                            Bitmap bmp2 = new Bitmap((Image)cb.bmp);
                            extIF.CallImgOutputFunc(bmp2, cb.PictureName,forms);
                        }
                    }
                }
                else
                {
                    setErrorMessage(Str, "オブジェクトがbitmap型変数ではありません。");
                    return false;
                }
            }
            else
            {
                setErrorMessage(Str, "オブジェクトがbitmap型変数ではありません。");
                return false; 
            }
            return true;
        }

        /// <summary>
        /// Shows a bitmap in a control. Argument 0 names the control, either as a control variable
        /// or as a control value, and argument 1 must be a bitmap variable. Here the buffer's own
        /// bmp goes to extIF, not a copy as in showImage.
        /// </summary>
        private bool cmdExecControlShowImage()
        {
            string Str = "ControlShowImage";
            int argType = stack.getTargetObjectType(Str);
            int iv, dg;
            string nm;
            ColorBuffer cb;
            if (argType == DataType.VarSymbol)
            {
                dg = stack.getArgVarIx(0);
                iv = stack.getArgVarIx(1);
                if (dram[dg].VarType == DataType.Control)
                {
                    nm = dram[dg].GetControlName();
                    if (dram[iv].VarType == DataType.Bitmap)
                    {
                        cb = dram[iv].GetBitmap();
                        if (cb != null)
                        {
                            if (cb.bmp != null)
                            {
                                extIF.CallImgOutputFunc(cb.bmp, cb.PictureName, nm);
                            }
                        }
                    }
                    else
                    {
                        setErrorMessage(Str, "引数がbitmap型ではありません。");
                        return false;
                    }
                }
                else
                {
                    setErrorMessage(Str, "オブジェクトがcontrol型ではありません。");
                    return false;
                }
                stack.dropToAnchor();
            }
            else if (argType == DataType.Control)
            {
                nm = stack.getArgControl(0, dram);
                iv = stack.getArgVarIx(1);
                if (dram[iv].VarType == DataType.Bitmap)
                {
                    cb = dram[iv].GetBitmap();
                    if (cb != null)
                    {
                        if (cb.bmp != null)
                        {
                            extIF.CallImgOutputFunc(cb.bmp, cb.PictureName, nm);
                        }
                    }
                }
                else
                {
                    errorMessage = ".showImage :引数がbitmap型ではありません。　PC=" + pc.ToString()
                        + " Line=" + myLineCounter.ToString();
                    return false;
                }
                stack.dropToAnchor();
            }
            return true;
        }

        /// <summary>
        /// Delegates to stack.pushSystemObject and always continues.
        /// </summary>
        private bool cmdExecPushSystemObject()
        {
            stack.pushSystemObject();
            return true;
        }

        /// <summary>
        /// Default handler for every unassigned opcode. It overwrites errorMessage, so exec sees a
        /// non-empty message; if terminationCode is still terminateNormaly, exec then replaces it
        /// with the opcode.
        /// </summary>
        private bool cmdExecStopRun()
        {
            errorMessage = "不正な処理を実行しました。PC=" + pc.ToString();
            return false;
        }

        /// <summary>
        /// Delegates range building to the stack with dram and always continues.
        /// </summary>
        private bool cmdExecRangeSharp()
        {
            stack.rangeSharp(dram);
            return true;
        }

        /// <summary>
        /// Generates values into a Range variable from the range in argument 1 through Generation.
        /// Any other destination type stops exec with a message.
        /// </summary>
        private bool cmdExecGeneration()
        {
            string fnc = "←";
            int argType = stack.getFirstArgType(fnc);
            if (argType != DataType.VarSymbol)
            {
                setErrorMessage(fnc, "代入先が変数ではありません。" + DataType.GetTypeName(argType) + "型の値です。");
                return false;
            }
            else
            {
                int iv = stack.getArgVarIx(0);
                int ig = 1;
                int dstType = dram[iv].VarType;
                DataOfRange rg;
                switch (dstType)
                {
                case DataType.Range:
                    rg = stack.getArgRange(ig, dram);
                    dram[iv].Generation(rg);
                    break;
                default:
                    setErrorMessage(fnc, "【未完】現在、代入可能ではありません。" + DataType.GetTypeName(argType) + "型の変数です。");
                    return false;
                }
                stack.dropToAnchor();
                return true;
            }
        }

        /// <summary>
        /// Attaches the stores this executor works on and resets terminationCode. It must run
        /// before exec, which reads stack and pram at once. It always returns 0.
        /// </summary>
        public int HoldArgs(ProgramRam argPram, DataStackRam argStack, FullWord argDram,
            CallStack argCallStack, SourceStacker argSrc)
        {
            pram = argPram;
            stack = argStack;
            dram = argDram;
            callStack = argCallStack;
            srcs = argSrc;
            terminationCode = terminateNormaly;
            return 0;
        }

        /// <summary>
        /// Runs instructions from stack.ProgramCounter until a handler returns false or a
        /// protection check fails. Afterwards, an empty errorMessage means a deliberate stop whose
        /// code is already in terminationCode. With a message, a terminationCode that is still
        /// normal is replaced by the last opcode, so a failing opcode 42 leaves terminationCode 42.
        /// </summary>
        public void exec()
        {
            int cmd=0;
            bool cont = true;
            // A disabled unit reports a normal end without touching pc, the stack or extIF.
            if (!Enabled)
            {
                terminationCode = terminateNormaly;
                return;
            }
            // The status is set and the start event fires before the first fetch; the matching end
            // event and status follow the loop.
            ManagementStatus = Kernel.cCPU起動;
            // errorMessage is cleared for each run. Handlers append to it or overwrite it, and
            // whether it is empty is the failure test at the end.
            errorMessage = "";
            extIF.CallCPUStartEventFunc(MyUnitNumber);
            // pc resumes from the value that halt or load-program saved, or from whatever the
            // caller placed in stack.ProgramCounter.
            pc = stack.ProgramCounter;
            while (cont)
            {
                // The opcode fetch advances pc, so each handler starts with pc on its first inline
                // operand.
                cmd = pram.fetch(pc++);
                // A fault from this fetch ends the run as a memory-protection stop, and the break
                // skips dispatch.
                if (pram.OperationError)
                {
                    terminationCode = terminateMemoryProtected;
                    errorMessage += "プログラム保護違反。PC=" + pc.ToString();
                    cont = false;
                    break;
                }
                // A stack fault left by the previous handler is caught here, before the next
                // opcode runs, because the handlers above return without checking the flag.
                if (stack.OperationError)
                {
                    terminationCode = terminateMemoryProtected;
                    errorMessage += "スタックオーバーフロー。PC=" + pc.ToString();
                    cont = false;
                    break;
                }
                // Opcodes outside 0 to 199 are refused before cmdtbl is indexed. The loop ends
                // because cont is false, and terminationCode later becomes the refused opcode.
                if (cmd < 0 || cmd >= 200)
                {
                    cont = false;
                    errorMessage += "不正な処理を実行しました。PC=" + pc.ToString();
                }
                else
                {
                    // The handler's return value alone decides whether the loop goes on.
                    cont = cmdtbl[cmd].Invoke();
                }
            }
            // The end event fires on every way out of the loop, including errors and protection
            // stops.
            extIF.CallCPUTermEventFunc(MyUnitNumber);
            ManagementStatus = Kernel.cCPU無効;
            if (errorMessage == "")
            {
                return;
            }
            // Named stops such as memory protection or run-program keep their code. Only a failure
            // that still carries the normal code is given the opcode number.
            if (terminationCode == terminateNormaly) terminationCode = cmd;
            
        }
    }
}

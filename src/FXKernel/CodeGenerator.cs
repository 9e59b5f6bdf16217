/*
 * Compiles source one line per Generate call into a ProgramRam instruction stream, reading words
 * from a FormulaBuffer. Generate handles block keywords itself, passes declarations to Decl (which
 * picks FnDecl or VarDecl), and passes all other words to Expr. FlowStack keeps open if/then/else,
 * while/do, function and component blocks across calls, so jump operands first written as -1 can
 * later be patched with ram.store. The field baseadr is nonzero only between a function header and
 * its FuncEndReturn, and this decides whether variables compile as local offsets or global
 * indexes. SourceStacker holds up to 2000 lines of text and returns them in order.
 */
using System;

namespace FXKernel {
	/// <summary>
	/// CodeGenerator の概要の説明です。
	/// </summary>
	public class CodeGenerator {
		//FlowStackは、CodeGeneratorが内部的に使用するスタックで
		//制御構造の対応付けのために名前とアドレスを記録する。
		private FlowStack fstack;
		/// <summary>
		/// Holds the message for the latest failure; it is set just before a positive code is
		/// returned, and only the constructor clears it.
		/// </summary>
		public string errorMessage;
		/// <summary>
		/// Base address of the current function's local area, taken from dram.AllocStack; 0 means
		/// global scope, and FuncEndReturn sets it back to 0.
		/// </summary>
		private int baseadr;
		public string componentName;
		/// <summary>
		/// Set by Decl when the declaration began with "(=", which tells VarDecl to compile an
		/// initial value.
		/// </summary>
		private bool 代入指定あり = false;
		/// <summary>
		/// Set by Decl when a "(:" word was seen; VarDecl then reads a type name and FnDecl reads a
		/// return type.
		/// </summary>
		private bool 型指定あり = false;
		/// <summary>
		/// Kind code passed to both AssignUserFunction and UpdateUserFunction for each user
		/// function defined here.
		/// </summary>
		private const int sysGlobalFunction_def = 13;

		public CodeGenerator() {
			fstack = new FlowStack();
			errorMessage = "";
			baseadr = 0;
			componentName = "common";
		}

		///<summary>
		/// デバッグ表示用にソースコードを挿入
		///</summary>
		private void InsertComment(ProgramRam ram, string comment) {
			// Embeds the text, quoted, after cmdIncludedSource so it can be shown during
			// debugging.
			ram.programAdd(ProgramRam.cmdIncludedSource);
			ram.programAddString("\"" + comment + "\"");
		}
		/// <summary>
		/// Variable declaring phrase
		/// @var id{:type}{=expr}
		/// </summary>
		/// <param name="lp">FetchWordまで読み込んだ要素(変数名)</param>
		/// <param name="dram">変数管理テーブル</param>
		private int VarDecl(string componentName, FormulaBuffer lp,ProgramRam ram,FullWord dram) {
			string varName = "";
			int usedAdd;
			string dataTypeName,a;
			int aw;
			// Typed form: the words are name, type, and then a closing "):".
			if( 型指定あり) {
				varName = lp.GetWord();
				dataTypeName = lp.GetWord();
				// Global scope: a name that is already known is reused, and nothing is allocated
				// or emitted for it.
				if(baseadr==0) {
					usedAdd = dram.SerchVarName(varName);
					if(usedAdd==-1) {
						// The type is checked only for new globals; a negative code means the word
						// is not a type name.
						if(DataType.GetTypeCode(dataTypeName)<0) {
							errorMessage = "型名 '"+dataTypeName+"' は存在しません。";
							return 2;
						}
						usedAdd = dram.AssignVariable(varName,dataTypeName,this.componentName);
						if(usedAdd < 0) {
							errorMessage = "変数はこれ以上割り当てできません。";
							return 2;
						}
						InsertComment(ram,"Global value '"+varName+"' allocated. Type is "+dataTypeName);
					}
				}else {
					// Local scope: extend the function's stack area; the returned absolute address
					// is then bound to the name.
					usedAdd = dram.ExtendStack(baseadr);
					if(usedAdd < 0) {
						errorMessage = "変数領域確保ができませんでした。";
						return 2;
					}
				}
				if(baseadr==0) {
				}else {
					//ローカル変数割り当ての場合
					if(dram.AssignVariable(usedAdd,varName,dataTypeName)<0) {
						errorMessage = varName+":"+dataTypeName+" 変数はこれ以上割り当てできません。";
						return 3;
					}
					ram.programAdd(ProgramRam.cmdAssignValue);
					// The operand is the offset from baseadr and must be positive, because offset
					// 0 is the return slot that FnDecl declares.
					if(baseadr < usedAdd) {
						ram.programAdd(usedAdd - baseadr);
					}else {
						errorMessage = "引数定義エラー。";
						return 3;
					}
					ram.programAdd(DataType.GetTypeCode(dataTypeName));
					InsertComment(ram,"Local value '"+varName+"' allocated. Base="+baseadr.ToString()+":Ofs="+(usedAdd-baseadr).ToString());
				}
				// A typed declaration must end with "):"; any other word stops with code 3.
				a = lp.GetWord();
				if(a!="):") {
					errorMessage = "【未対応】対応していない書式です。";
					return 3;
				}
			}else {
				// Untyped form: only the name is read, and the type is recorded as "Unknown".
				dataTypeName="Unknown";
				varName = lp.GetWord();
				if(baseadr==0) {
					usedAdd = dram.SerchVarName(varName);
					if(usedAdd==-1) {
						usedAdd = dram.AssignVariable(varName,dataTypeName,this.componentName);
						if(usedAdd < 0) {
							errorMessage = "変数はこれ以上割り当てできません。";
							return 2;
						}
						InsertComment(ram,"Global value '"+varName+"' allocated. Type is "+dataTypeName);
					}
				}else {
					usedAdd = dram.ExtendStack(baseadr);
					if(usedAdd < 0) {
						errorMessage = "変数領域確保ができませんでした。";
						return 2;
					}
					// 宣言済みの名前なら、その変数に代入する
					if(dram.SerchVarName(varName)==-1 && dram.AssignVariable(usedAdd,varName,dataTypeName)<0) {
						errorMessage = varName+":"+dataTypeName+" 変数はこれ以上割り当てできません。";
						return 3;
					}
					ram.programAdd(ProgramRam.cmdAssignValue);
					if(baseadr < usedAdd) {
						ram.programAdd(usedAdd - baseadr);
					}else {
						errorMessage = "引数定義エラー。";
						return 3;
					}
					ram.programAdd(DataType.GetTypeCode(dataTypeName));
					InsertComment(ram,"Local value'"+varName+"' allocated. Base="+baseadr.ToString()+":Ofs="+(usedAdd-baseadr).ToString());
				}
			}
			if(代入指定あり) {
				// 初期値代入
				usedAdd = dram.SerchVarName(varName);
				ram.programAdd(ProgramRam.cmdAnchor);
				ram.programAdd(ProgramRam.cmdPushVarIxRel);
				ram.programAdd(usedAdd-baseadr);
				ram.programAdd(ProgramRam.cmdTargetObject);
				InsertComment(ram,"*** 一般式");
				
				// Expr compiles the initial value until ";", end of line, a closing word or the
				// next @ keyword.
				aw = Expr(lp,ram,dram);
				if(aw != 0) return aw;
			}else {
				
			}
			
			return 0;
		}
		/// <summary>
		/// @def id:type ;
		/// 関数定義 | (id1:type1and),...,idn:typen):typeout
		///                
		/// </summary>
		private int FnDecl(string componentName,FormulaBuffer lp,ProgramRam ram,FullWord dram) {
			int argCount = 0;
			string funcName = lp.GetWord().Substring(1);	// 先頭括弧抜いたもの。対応括弧は抜かない
			string funcExpr = "";
			// The parameter list ends at ")" followed by the function name, for example ")sum" for
			// "(sum".
			string matchToEnd = ")"+funcName; // 終わりかっこ
			string typeName="";
			// 定義位置ポインタ
			int defineAddress = ram.writedAddress;
			// システムエントリに登録（戻り値が正しくなければエラー終了される）
			int funcNumberOfDram = dram.AssignUserFunction(componentName,sysGlobalFunction_def,funcName,defineAddress,0,sysGlobalFunction_def);
			// The function is registered now with 0 arguments; UpdateUserFunction rewrites it once
			// the argument count and return type are known.
			if(funcNumberOfDram == -1) {
				errorMessage = "関数 '"+funcName+"' は定義できませんでした。戻り値型が正しくありません。";
				return 2;
			}
			// cmdAllocStack sits at defineAddress and its operand at defineAddress+1; that operand
			// is overwritten later with argCount+1.
			ram.programAdd(ProgramRam.cmdAllocStack);
			ram.programAdd(1);
			// 引数を数え、変数エリアをセットアップする
			baseadr = dram.AllocStack(1);
			InsertComment(ram,"Local area allocated. Base="+baseadr.ToString());
			string itemName = lp.GetWord();
			// Each word before the closing name counts as one argument; an empty word also ends
			// the loop.
			while(itemName != matchToEnd ) {
				argCount++;
				// Typed argument "(:" name type "):" gets its own local slot, is declared with its
				// type, and is followed by cmdTfrArgInternal with the same offset.
				if(itemName=="(:") {
					itemName=lp.GetWord();
					typeName = lp.GetWord();
					int argAddress = dram.ExtendStack(baseadr);
					if(argAddress < 0) {
						errorMessage = itemName+":"+typeName+" 関数'"+funcName+"'の引数定義/ 型名に誤りがあるか、変数はこれ以上割り当てできません。";
						return 2;
					}
					if(dram.AssignVariable(argAddress,itemName,typeName)<0) {
						errorMessage = itemName+":"+typeName+" 関数'"+funcName+"'の引数定義/ 変数はこれ以上割り当てできません。";
						return 3;
					}
					ram.programAdd(ProgramRam.cmdAssignValue);
					if(baseadr < argAddress) {
						ram.programAdd(argAddress - baseadr);
					}else {
						errorMessage = "引数定義エラー。";
						return 3;
					}
					ram.programAdd(DataType.GetTypeCode(typeName));
					InsertComment(ram,"Argument value '"+itemName+"' allocated. Base="+baseadr.ToString()+":Ofs="+(argAddress - baseadr).ToString());
					ram.programAdd(ProgramRam.cmdTfrArgInternal);
					ram.programAdd(argAddress - baseadr);
					itemName = lp.GetWord();
					if(itemName != "):") {
						errorMessage = " 関数'"+funcName+"'の定義/【未対応】対応していない書式です。";
						return 3;
					}
				}else {
					// （名前なしパターンの引数定義
					typeName = "Any";
					// Untyped argument: the name is looked up, or allocated as a global of type
					// Any, and its address must still lie above baseadr to give a positive offset.
					int argAddress = dram.SerchVarName(itemName);
					if(argAddress == -1) {
						argAddress = dram.AssignVariable(itemName,typeName,this.componentName);
					}
					if(argAddress < 0) {
						errorMessage = itemName+":"+typeName+" 関数'"+funcName+"'の引数定義/ 型名に誤りがあるか、変数はこれ以上割り当てできません。";
						return 2;
					}
					ram.programAdd(ProgramRam.cmdAssignValue);
					if(baseadr < argAddress) {
						ram.programAdd(argAddress - baseadr);
					}else {
						errorMessage = "引数定義エラー。";
						return 3;
					}
					ram.programAdd(DataType.GetTypeCode(typeName));
				}
				itemName = lp.GetWord();
				if(itemName=="")break;
			}
			// Without "(:" the return type stays Any; with it, an immediate "):" means void, and
			// otherwise the next word is the type and must be followed by "):".
			typeName = "Any";
			if(型指定あり) {
				// 戻り値がvoidかどうか確認
				typeName  = lp.GetWord();
				if(typeName=="):" ) {
					// voidによるプロシージャ
					typeName = "void";
				}else {
					// 戻り値指定記述の場合は、):を確かめる
					itemName = lp.GetWord();
					if(itemName != "):") {
						errorMessage = "【未対応】関数定義：対応していない書式です。";
						return 3;
					}
				}
				itemName = lp.GetWord();
			}else {
			}
			// SYSTEM EXECUTE ENTRY登録
			dram.UpdateUserFunction(componentName,funcNumberOfDram,sysGlobalFunction_def,funcName,defineAddress,argCount,DataType.GetTypeCode(typeName));
			// The stack size becomes one more than the argument count, so two arguments give 3,
			// which leaves room for the return slot.
			ram.store(defineAddress+1,argCount+1);
			// addEntry returns 0 on success, 1 when the name is already entered and 2 when the
			// table is full; every failure ends with 2.
			switch(ram.addEntry(funcName,funcExpr,defineAddress)) {
				case 0:
					break;
				case 1:
					errorMessage = "エントリ '"+funcName+"' は宣言済みです。";
					return 2;
				case 2:
					errorMessage = "エントリの数が多すぎます。エントリ'"+funcName+"' は登録できませんでした。";
					return 2;
				default:
					errorMessage = "エントリ登録エラー。エントリ'"+funcName+"' は登録できませんでした。";
					return 2;
			}
			InsertComment(ram,"Function '"+funcName+"' defined at "+defineAddress.ToString());
			InsertComment(ram,"*** 戻り値用ローカルエリアを確保");
			// Offset 0 of the local area is declared with the return type and serves as the return
			// slot.
			ram.programAdd(ProgramRam.cmdAssignValue);
			ram.programAdd(0);
			ram.programAdd(DataType.GetTypeCode(typeName));
			InsertComment(ram,"*** ゴミ回収用Anchor");
			ram.programAdd(ProgramRam.cmdAnchor);
			// ")=" opens a multi-line body; -1 tells the caller to push "def func" so that @end
			// later emits the return sequence.
			if(itemName == ")=" ) {
				InsertComment(ram,"*** doブロック");
				lp.GetWord();
				return -1;	// fnblock
			}else {
				// 一般式が記述されているので、得て返す
				InsertComment(ram,"*** 一般式");
				// Single-expression body: the word is rewound, the expression compiled and the
				// return sequence emitted at once; -2 reports success with no open block.
				lp.Rew();
				int ex = Expr(lp,ram,dram);
				int rt = FuncEndReturn(lp,ram,dram);
				if(ex != 0 || rt > 0) return 2;
				return -2;	// fnexpr
			}
		}

		/// <summary>
		/// 宣言
		/// decl::= optional | parentheses | notparens
		/// </summary>
		private int Decl(string componentName,FormulaBuffer lp,ProgramRam ram,FullWord dram) {
			// Both flags are reset for every declaration, then an optional "(=" and an optional
			// "(:" are consumed, in that order.
			代入指定あり = false;
			型指定あり = false;
			string wrd = lp.GetWord();
			if(wrd == "(=") {
				// 代入指定
				代入指定あり = true;
				wrd = lp.GetWord();
			}
			if(wrd == "(:") {
				// 型指定
				型指定あり = true;
				wrd = lp.GetWord();
			}
			// Rewinding lets the callee read wrd again; a word starting with '(' names a function,
			// any other word a variable.
			lp.Rew();
			if(wrd[0]=='(') {
				return FnDecl(componentName,lp,ram,dram);
			}else {
				return VarDecl(componentName,lp,ram,dram);
			}
		}
		/// <summary>演算子の定義</summary>
		/// @def ope a := expr() [prio] [type]
		/// @def ope A B := expr(a,b) [prio] [type]
		private int oprDefine(string componentName,FormulaBuffer lp,ProgramRam ram,FullWord dram) {
			return -2;
		}
		private int FuncEndReturn(FormulaBuffer lp,ProgramRam ram,FullWord dram) {
			InsertComment(ram,"*** Returnシーケンス");
			// The sequence is cmdCall, cmdDeallocStack, then cmdRet, with the function's stack
			// area released in dram in between.
			ram.programAdd(ProgramRam.cmdCall);
			// 戻り値解放
			ram.programAdd(ProgramRam.cmdDeallocStack);
			// A -1 from DeallocStack returns 2 before baseadr is reset.
			int def = dram.DeallocStack(baseadr);
			if(def == -1) {
				errorMessage="メモリ・リークエラー";
				return 2;
			}
			baseadr = 0;	// 以降の宣言は大域
			ram.programAdd(ProgramRam.cmdRet);			// 戻り値伝搬命令
			InsertComment(ram,"*** End Return");
			// Success is -1; FnDecl treats only positive values as failure.
			return -1;
		}

		/// <summary>一般式</summary>
		/// expr::= orlogic |  expr '||' orlogic ;
        /// orlogic::= andlogic  |  orlogic '&&' andlogic ;
        /// andlogic::= boolval  |  '!' andlogic | boolval ;
        /// boolval::= arith  |  boolval '>=' arith  |  boolval '<=' arith  |  boolval '>' arith  |  boolval '<' arith  |  boolval '===' arith  |  boolval '!==' arith ;
        /// arith::= mterm  |  arith '+' mterm   |  arith '-' mterm ;
        /// mterm::= term  |  mterm '*' term   |  mterm '/' term ;
        /// term::= var  |  number  |  '-' term ;
        /// var::= var '.' id varref | id varref ;
		/// varref::= '[' expr ']' varref | '(' fnarg ')' varref | '(@' targ var ')' varref | empty ;
        /// fnarg::= expr | expr ',' | fnarg expr ;
        /// targ::= ':' fntype;
        /// fntype::= id | fntype and id ;
		private int Expr(FormulaBuffer lp,ProgramRam ram,FullWord dram) {
			string elem = "";
			elem = lp.GetWord();
			// Reads words until an empty or null word, and every word emits its code as soon as it
			// is read.
			for( ; elem != "" ; elem = lp.GetWord() ) {
				if(elem == null)break;
				// @ keywords belong to Generate; rewinding lets Generate's loop read the keyword
				// next, and 0 means no error.
				if( elem[0] == '@' ) {
					lp.Rew();
					return 0;	//返り値は文法エラーではない
				}
				if(elem==";" | elem=="[EOL]") {
					//通常は終了です
					return 0;
				}
				if(elem[0]=='"') {
					//!: string
					ram.programAdd(ProgramRam.cmdPushString);
					ram.programAddString(elem);
				}else if(isRealNumeric(elem)) {
					ram.programAdd(ProgramRam.cmdAnchor);
					ram.programAdd(ProgramRam.cmdPushString);
					ram.programAddString("\""+elem+"\"");
					ram.programAdd(ProgramRam.cmdTargetObject);
					ram.programAdd(ProgramRam.cmdToDouble);
				}else if( isIntNumeric(elem) ) {
					//!: integer
					ram.programAdd(ProgramRam.cmdPushInteger);
					// Convert.ToInt32 throws an OverflowException for digit strings beyond the
					// Int32 range.
					ram.programAdd(System.Convert.ToInt32(elem));
				}else {
					//!: other word
					if(elem[0]=='(') {
						string elex = elem.Substring(1);
						if(elex==".") {
							//配列変数値読み出し
							ram.programAdd(ProgramRam.cmdAnchor);
						}else if(elex =="=" ) {
							//関数定義
							lp.Rew();
							int resa = Decl(componentName,lp,ram,dram);
							if(resa > 0)return 2;
							if(resa == -1 ) {
								// do---endする場合
								fstack.Push("def func");
							}else {
							}
						}else {
							// findFuncOrMethod gives -1 for unknown names, 0 for functions and
							// other values for methods; an unknown name is accepted only when it
							// is a type name.
							int funcstatus=dram.findFuncOrMethod( elex );
							if(funcstatus == -1) {
								//このタイプがあるかチェック
								int fy = DataType.GetTypeCode(elex);
								if(fy == -1) {
									errorMessage = "compile error:'"+elex+"' 未定義の関数あるいはメソッドです。";
									return 2;
								}else {
									// キャストのための型指定演算子か
									ram.programAdd(ProgramRam.cmdAnchor);
								}
							}else if(funcstatus == 0) {
								ram.programAdd(ProgramRam.cmdAnchor);
							}else {
								// メソッド
							}
						}
					}else if(elem[0]=='.') {
						//配列変数参照開始
						ram.programAdd(ProgramRam.cmdTargetObject);
					}else if(elem[0]==')') {
						// 関数イベント登録終了処理
						if(elem==").") {
							// ")." ends an array read with cmdApply.
							ram.programAdd(ProgramRam.cmdApply);
						}else {
							string elex = elem.Substring(1);
							int funcstatus = dram.findFuncOrMethod( elex );
							if( funcstatus == -1 ) {
								//このタイプがあるかチェック
								int fy = DataType.GetTypeCode(elex);
								if(fy == -1) {
									errorMessage = "compile error:'"+elex+"' 未定義の関数あるいはメソッドです。";
									return 2;
								}else {
									// キャストのための型指定演算子か
									ram.programAdd(ProgramRam.cmdConstructor);
									ram.programAdd(fy);
								}
							}else if(funcstatus==0) {
								// A system function is emitted as its bare index with no opcode in
								// front, and a user function as cmdLocalCall plus its index; an
								// index of 0 or less counts as not found.
								int funcIndex = dram.findSystemFunction( elex );
								if(funcIndex > 0) {
									ram.programAdd(funcIndex);
								}else {
									funcIndex = dram.findUserFunction( elex );
									if(funcIndex > 0) {
										ram.programAdd(ProgramRam.cmdLocalCall);
										ram.programAdd(funcIndex);
									}else {
										errorMessage = "compile error:'"+elex+"' 関数または演算子が不正です。";
										return 2;
									}
								}
							}else {
								//関数ではない
								int funcIndex = dram.findSystemFunction( elex );
								if(funcIndex > 0) {
									ram.programAdd(ProgramRam.cmdPushSystemMethod);
									ram.programAdd(funcIndex);
								}else {
									funcIndex = dram.findUserFunction( elex );
									if(funcIndex > 0) {
										ram.programAdd(ProgramRam.cmdPushUserMethod);
										ram.programAdd(funcIndex);
									}else {
										errorMessage = "compile error:'"+elex+"' メソッドが不正です。";
										return 2;
									}
								}
							}
						}
						// This break leaves the for loop, so Expr returns 0 right after any
						// closing word without reading further.
						break;
					}else {
						// Plain word: look it up as a variable; an unknown name fails with a
						// message that differs when the word is a type name.
						int index = dram.SerchVarName(elem);
						if( index < 0) {
							if(elem[0]=='"') {
								ram.programAdd(ProgramRam.cmdPushString);
								ram.programAddString(elem);
							}else if( isIntNumeric( elem ) ) {
								ram.programAdd(ProgramRam.cmdPushInteger);
								ram.programAdd(System.Convert.ToInt32(elem));
							}else {
								if(DataType.GetTypeCode(elem)==-1) {
									errorMessage = "compile error:変数 '"+elem+"' は宣言されていません。";
									return 2;
								}else {
									errorMessage = "compile error:型名 '"+elem+"' の指定に誤りがあるか、変数を二重定義しようとしました。";
									return 2;
								}
							}
						}else {
							// Addresses above baseadr are pushed relative: base 10 and index 12
							// give offset 2, and base 0 makes the offset equal the index; a global
							// at or below the base, such as index 5 inside a function based at 10,
							// is pushed by absolute index.
							if(baseadr < index) {
								ram.programAdd(ProgramRam.cmdPushVarIxRel);
								ram.programAdd(index-baseadr);
							}else {
								ram.programAdd(ProgramRam.cmdPushVarIxAbs);
								ram.programAdd(index);
							}
						}
					}
				}
			}
			return 0;
		}
		/// <summary>
		/// クラスの入り口。
		/// 引数として、ソースコードをFetchWord()で一単語ずつ読み出せるようにしたものを
		/// 渡し、コードビルド用バッファに対してコードを書き込み、CodeObject互換の
		/// ビルド済みコードと定数表を作る関数。
		/// プログラム制御命令の展開も行うことに注意する（このコンポーネントなし）
		/// 式の記述は１文（要するに１行）で終わりとして扱われるので、
		/// 多行解釈を行えない代わりに改行文字[EOL]を語の区切りとして扱えない。
		/// </summary>
		/// <param name="lp">書式化されていないソースコード行のワード単位での入力</param>
		/// <param name="ram">実行ROM域</param>
		/// <param name="dram">定数表と変数表</param>
		/// <returns>成功|エラー</returns>
		public int Generate(FormulaBuffer lp,ProgramRam ram,FullWord dram, int lineCount) {
			string wrd = "";
			string wrd2;
			int decAns;
			wrd = lp.GetWord();
			// Each line starts with cmdLineCounter and the caller's line number.
			ram.programAdd(ProgramRam.cmdLineCounter);
			ram.programAdd(lineCount);
			// Reaching "[EOL]" or a null word returns 1; failures return 2 or Expr's code.
			for( ; wrd != "[EOL]" ; wrd = lp.GetWord() ) {
				if(wrd == null)break;
				switch(wrd) {
					case "@;":break;
					case "@var":
					case "@const var":
						// Decl codes 1 to 3 fail; 0 and the negative results of function
						// declarations continue.
						decAns = Decl(componentName,lp,ram,dram);
						switch(decAns) {
							case 0:
								break;
							case 1:
								return 2;
							case 2:
								return 2;
							case 3:
								return 2;
							default:
								break;
						}
						break;
					case "@def func":
						decAns = Decl(componentName,lp,ram,dram);
						if(decAns > 0)return 2;
						// -1 means a do...end body follows, so the block is pushed and is closed
						// at @end.
						if(decAns == -1 ) {
							// do---endする場合
							fstack.Push("def func");
						}else {
						}
						break;
					case "@if":
						fstack.Push("if");
						// The condition is compiled between this cmdAnchor and the cmdTargetObject
						// that @then emits.
						ram.programAdd(ProgramRam.cmdAnchor);		// 括弧を開始
						break;
					case "@then":
						// 仮想アドレスを記録
						if(fstack.NameOfTop=="if") {
							ram.programAdd(ProgramRam.cmdTargetObject);
							ram.programAdd(ProgramRam.cmdThen);
							// The jump operand is written as -1, and its address is kept on the
							// stack top so @else or @end can patch it.
							int adr = ram.addressAdd(-1);
							fstack.NameOfTop = "then";
							fstack.AddressOfTop = adr;
						}else {
							errorMessage = "compile error:thenに対応するifがありません。";
							return 2;
						}
						break;
					case "@else":
						//!: else
						if(fstack.Empty==false) {
							// The then-jump is patched to the word after the else-jump operand:
							// with the then operand at 20 and the else operand at 30, cell 20
							// receives 31.
							if(fstack.NameOfTop=="then") {
								int adr = fstack.AddressOfTop;
								ram.programAdd(ProgramRam.cmdElse);
								int adr2 = ram.addressAdd(-1);
								fstack.AddressOfTop = adr2;
								// 仮想アドレスを記録
								ram.store( adr, adr2 + 1 );
								fstack.NameOfTop = "else";
							}else {
								errorMessage = "compile error:elseに対応するif/thenがありません。";
								return 2;
							}
						}else {
							errorMessage = "compile error:thenに対応するifがありません。";
							return 2;
						}
						break;
					case "@end":
						if(fstack.Empty==false) {
							if(fstack.NameOfTop=="def func") {
								FuncEndReturn(lp,ram,dram);
								fstack.Drop();
							}else if(fstack.NameOfTop == "do") {
							}else if(fstack.NameOfTop == "then" || fstack.NameOfTop == "else" || fstack.NameOfTop == "elif") {
								//!: if文の終わり
								int adr = fstack.AddressOfTop;
								int adr2 = ram.writedAddress;
								ram.store(adr , adr2);
								fstack.Drop();
							} else if(fstack.NameOfTop == "while-do") {
								//!: while文の終わり
								int adr = fstack.AddressOfTop;
								int adr2 = fstack.AddressOf2nd;
								ram.programAdd(ProgramRam.cmdElse);
								ram.addressAdd(adr2);
								ram.store(adr , ram.writedAddress);
								fstack.Drop();
								fstack.Drop();
							} else if(fstack.NameOfTop=="component") {
								fstack.Drop();
							}else {
								errorMessage = "compile error:endに対応するブロック先頭がありません。";
								return 2;
							}
						}else {
							errorMessage = "compile error:ブロック先頭がありません。";
							return 2;
						}
						break;
					case "@while":
						// The current write address is the loop start that @end jumps back to.
						fstack.Push("while",ram.writedAddress);
						ram.programAdd(ProgramRam.cmdAnchor);
						break;
					case "@do":
						// do must directly follow a while; it pushes a second entry, so @end finds
						// the loop start one below the top.
						if(fstack.NameOfTop=="while") {
							ram.programAdd(ProgramRam.cmdTargetObject);
							ram.programAdd(ProgramRam.cmdWhile);
							int adr = ram.addressAdd(-1);
							fstack.Push("while-do",adr);
						}else if(fstack.NameOfTop=="for") {
							errorMessage = "compile error:【未実装】forに対するdo";
							return 2;
						} else {
							errorMessage = "compile error:doに対応するwhileがありません。";
							return 2;
						}
						break;
					case "@for":
						errorMessage = "compile error:【未実装】forは未実装です。";
						return 2;
					case "@component":
						// A leading @ is stripped; the name stays in effect for the following
						// lines until another @component.
						componentName = lp.GetWord();
						if(componentName[0]=='@')componentName=componentName.Substring(1);
						dram.Forget(componentName);
						fstack.Push("component");
						break;
					case "@export":
						wrd2 = lp.GetWord();
						if( wrd2 != "Executable") {
							errorMessage = "compile error:【未実装】export できるAPIはExecutableのみです。";
							return 2;
						}
						break;
					case "@ENDPROGRAM":
						ram.programAdd(ProgramRam.cmdHalt);
						break;
					case "":break;
					default:
						//!: その他の行
						if(wrd=="(:") {
							//Declに転送して整合性を取る
							lp.Rew();
							int resdecl = Decl(componentName,lp,ram,dram);
							switch(resdecl) {
								case 0:
									break;
								case 1:
									return 2;
								case 2:
									return 2;
								case 3:
									return 2;
								default:
									break;
							}
						}else {
							//Exprで完結するから、exprに転送させるしかないかな。
							lp.Rew();
							// Any other word starts an expression statement; a nonzero Expr result
							// is returned unchanged.
							int ek = Expr(lp,ram,dram);
							if(ek==0){
								break;			// 通常
							}else{
								return ek;
							}
						}
						break;
				}
			}
			return 1;
		}
		/// <summary>
		/// True when every character is a digit, and also true for an empty string.
		/// </summary>
		private bool isIntNumeric(string st) {
			bool valid = true;
			int length = st.Length;
			for(int i = 0 ; i < length ; i++ ) {
				valid &= char.IsDigit(st,i);
			}
			return valid;
		}
		/// <summary>
		/// True when the word has only digits and '.', with at least one of each; more than one
		/// point, as in "1.2.3", is also accepted.
		/// </summary>
		private bool isRealNumeric(string st) {
			char chr;
			bool valid = true;
			bool hasPoint = false;
			bool hasDigit=false;
			int length = st.Length;
			for(int i = 0 ; i < length ; i ++ ) {
				chr = st[i];
				if(char.IsDigit(st,i)) {
					hasDigit = true;
				}else if(chr == '.') {
					hasPoint = true;
				}else {
					valid = false;
					break;
				}
			}
			return valid&hasPoint&hasDigit;
		}
	}
	/// <summary>
	/// FlowStack has 2 stackframe.
	/// Function name and address value.
	/// </summary>
	public class FlowStack {
		/// <summary>
		/// Parallel arrays of 50 entries indexed by sp, which is -1 when empty; a Push past 50
		/// entries or a Drop on an empty stack throws IndexOutOfRangeException.
		/// </summary>
		private string[] functionstack;
		private int[]    addressstack;
		private int sp;
		
		public FlowStack() {
			functionstack = new string[50];
			addressstack = new int[50];
			sp=-1;
		}
		
		/// <summary>
		/// The address slot is left as it is, which is 0 unless set, because Drop clears it.
		/// </summary>
		public void Push(string funcname) {
			sp++;
			functionstack[sp] = funcname;
		}

		public void Push(string funcname,int adr) {
			sp++;
			functionstack[sp] = funcname;
			addressstack[sp] = adr;
		}

		public void Drop() {
			functionstack[sp]="";
			addressstack[sp]=0;
			sp--;
		}

		/// <summary>
		/// The getters return "" or 0 when empty; the setters write at sp without that check.
		/// </summary>
		public string NameOfTop {
			get {
				if(sp == -1) {
					return "";
				}else return functionstack[sp];
			}
			set {
				functionstack[sp] = value;
			}
		}
		
		public int AddressOfTop{
			get {
				if(sp == -1) {
					return 0;
				}else return addressstack[sp];
			}
			set {
				addressstack[sp] = value;
			}
		}
		
		/// <summary>
		/// Reads the entry below the top, such as the while entry beneath while-do; with only one
		/// entry, sp-1 is -1 and the access throws.
		/// </summary>
		public int AddressOf2nd{
			get {
				if(sp == -1) {
					return 0;
				}else return addressstack[sp-1];
			}
			set {
				addressstack[sp-1] = value;
			}
		}

		public bool Empty {
			get {
				if(sp > -1) return false;
				else return true;
			}
		}
	}
	/// <summary>
	/// SourceStacker provides line-by-line reading of source text.
	/// If using text box,Must write ReloadText method when changed its text. 
	/// </summary>
	public class SourceStacker {
		private const int maxLines = 2000;
		private string[] src;
		/// <summary>
		/// Shared cursor for AddLine writes and ReadLine reads; Clear and Open reset it to 0.
		/// </summary>
		private int pos = 0;
		/// <summary>
		/// AddLine counts lines here, but Open replaces the count with the index of the last
		/// non-empty line, which EOF compares with pos.
		/// </summary>
		private int myMaxLine = 0;
		public string SourceFileName;
		
		public SourceStacker() {
			src = new string[maxLines];
			Clear();
		}
		
		public void Clear() {
			pos = 0;
			myMaxLine = 0;
			for(int i = 0 ; i < maxLines ; i ++ ) {
				src[i] = "";
			}
		}
		
		public void AddLine(string line) {
			src[pos] = line;
			pos ++ ;
			myMaxLine ++ ;
		}

		/// <summary>
		/// For three non-empty lines Open sets myMaxLine to 2, so EOF turns true once three
		/// ReadLine calls move pos to 3; trailing empty lines are skipped, and if every line is
		/// empty the earlier value is kept.
		/// </summary>
		public int Open() {
			pos = 0;
			for(int i = 0 ; i < maxLines ; i ++ ) {
				if(src[i]!="")myMaxLine = i;
			}
			return 0;
		}
		
		public string GetLine(int ix) {
			// An index outside 0 to 1999 throws.
			return src[ix];
		}
		public string ReadLine() {
			return src[pos++];
		}

		public bool EOF {
			get {
				if(myMaxLine < pos) {
					return true;
				}else {
					return false;
				}
			}
		}
		
		public void Close() {
		}
		// CR,LF,CR+LFどれも行の区切りとして扱う
		public void ReloadText(string st) {			
			Clear();
			// CRLF is replaced first so it counts as one break: "a\r\nb\n" splits into "a", "b"
			// and "", the trailing empty element is dropped and two lines remain; an empty string
			// gives none.
			string[] lines = st.Replace("\r\n","\n").Replace('\r','\n').Split('\n');
			int count = lines.Length;
			if(lines[count - 1] == "")count--;	// 最後の改行の後ろは行ではない
			for(int i = 0 ; i < count ; i ++ ) {
				AddLine(lines[i]);
			}
		}
	}
}

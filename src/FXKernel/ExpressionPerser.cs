/*
 * Converts one line of words into a bracketed prefix form in a FormulaBuffer, using an
 * operator-precedence stack. Operands are appended as they arrive, while operators and function
 * names wait on the FunctionStack. When a looser operator, a closing bracket, a reserved word or
 * the end of the line forces an entry off, it is wrapped around its operands by inserting "(op"
 * before them and appending ")op". A smaller priority number binds tighter. The word class kept in
 * "before" decides unary or binary signs, implicit multiplication and definitions.
 */
using System;


namespace FXKernel
{
	/// <summary>
	/// 数式解析クラス．
	/// 途中でデータ型の判定を行う．
	/// 引数群（括弧で囲った数式の並び）は()で，ベクトルデータは{}で表現する．
	/// \add(1,2) のような表現は理解不可．
	/// 当然，階乗号（!）もだめ．summationのように計算する．
	/// また，1 < x < 3 のような表記は理解不能．
	/// 条件文はすべて数式まで戻って記述すること．
	/// 論理演算は p and q，p or q のように記述すること．
	/// typecode 1:int 2:long 3:single 4:double 5:double3(vector)
	/// </summary>
	public class ExpressionPerser
	{
		/// <summary>
		/// Holds pending operators, brackets and function names, each with a priority and an
		/// operand count.
		/// </summary>
		private FunctionStack functionstack;
		public ExpressionPerser()
		{
			functionstack = new FunctionStack();
		}
		//
		//-------------------------------------------------
		//特定の優先度以上の項目を吐き出し，文字列を変形する
		//
		private void dropOperator(FormulaBuffer fb,int priorityLevel)
		{
			// Pops each entry whose priority number is at most priorityLevel. An empty stack
			// reports 99 and open brackets 98, so the loop stops there for every level used in
			// this class, which is at most 16.
			while ( functionstack.PriorityOfTop() <= priorityLevel )
			{
				int ac = functionstack.ArgumentCountOfTop();
				string f = functionstack.Pop();
				// InsertP goes back over ac operands and puts "(f" in front of them, and ")f"
				// closes the group. For a*b with the buffer [a, b], popping "*" with count 2 gives
				// [(*, a, b, )*].
				fb.InsertP(-ac, f);
				fb.addOperator(")" + f);
			}
		}
		//-------------------------------------------------
		//引数の数と組込関数かどうかのチェック
		//存在しなければ －１より小さい値を返す．
		//
		private int functionArgcSys(string name, FullWord funcdic)
		{
			return funcdic.findSystemFunction(name);
		}
		//-------------------------------------------------
		//引数の数とユーザー関数かどうかのチェック
		//存在しなければ －１より小さい値を返す．
		//
		private int functionArgcUsr(string name, FullWord funcdic)
		{
			return funcdic.findUserFunction(name);
		}
		//-----------------------------------------------------------
		//括弧のデータ構造を調べ，対になる括弧を返す
		//
		public string matchingRightBracket(string LeftBracket)
		{
			// Prepends each character's partner, so the closing sequence comes out reversed: "(["
			// gives "])". After '<' or '|', slashes are mirrored; after '(', '[' or '{' they are
			// kept. For example, "</" gives "\>". Other characters are copied unchanged and do not
			// alter the mirroring state.
			string ret = "";
			bool overLap = false;
			for (int i = 0; i < LeftBracket.Length; i++)
			{
				switch (LeftBracket[i])
				{
					case '(': ret = ")" + ret; overLap = false; break;
					case '[': ret = "]" + ret; overLap = false; break;
					case '{': ret = "}" + ret; overLap = false; break;
					case '<': ret = ">" + ret; overLap = true; break;
					case '/':
						if (overLap)
							ret = "\\" + ret;
						else
							ret = "/" + ret;
						break;
					case '\\':
						if (overLap)
							ret = "/" + ret;
						else
							ret = "\\" + ret;
						break;
					case '|': ret = "|" + ret; overLap = true; break;
					default: ret = LeftBracket[i].ToString() + ret; break;
				}
			}
			return ret;
		}
		//-------------------------------------------------
		//数式を FormulaBuffer に変換．
		//
		public void Persing(LinePerser lp, FormulaBuffer fb, FullWord funcdic)
		{
			string wd = lp.GetWord();
			int t_code;
			int tn;
			// Class of the previous word: "" at statement start, "演算子" after an operator, ":演算子"
			// after ':', "開き括弧" or "閉じ括弧" after a bracket, "関数" after a function or type name,
			// "変数等" after an operand, "定義対象" while a leading unknown word is held, and "予約語" after
			// a reserved word.
			string before = "";
			string command = "";
			// A leading unknown word is held here without output, and the next word decides
			// whether it becomes a variable, a constant, a function definition or a plain operand.
			string defineTarget = "";
			fb.clear();
			while( wd != "[EOL]" )
			{
				command += " " + wd;
				switch (wd)
				{
					case "+":
						// A held definition target followed by an ordinary operator is written as
						// a plain operand.
						if (before == "定義対象")
							fb.addItem( defineTarget );
						// After another operator, '+' is unary. It flushes only priority 1 and 2
						// entries and is pushed with priority 3 and one operand.
						if (before == "演算子" | before == ":演算子")
						{
							tn = 2;
							dropOperator(fb, tn);
							functionstack.Push("+ [単項]", tn + 1, 1);
						}
						else
						{
							tn = 6;
							// When the top is already binary '+', the count is raised instead of
							// pushing again, so a+b+c becomes one entry with three operands.
							if (functionstack.SignOfTop() == "+ [二項]")
								functionstack.ArgumentCountUp();
							else
							{
								dropOperator(fb, tn);
								functionstack.Push("+ [二項]", tn , 2);
							}
						}
						before = "演算子";
						break;
					case "-":
						if (before == "定義対象")
							fb.addItem(defineTarget);
						// '-' is also unary after an open bracket or a function name. It is pushed
						// with priority 5, looser than '*' (4), so (-a*b) wraps the whole product.
						if (before == "演算子" | before == ":演算子" | before == "開き括弧" | before == "関数")
						{
							tn = 2;
							dropOperator(fb, tn);
							functionstack.Push("- [単項]", tn+3, 1);
							before = "演算子";
						}
						else
						{
							tn = 6;
							if (functionstack.SignOfTop() == "- [二項]")
								functionstack.ArgumentCountUp();
							else
							{
								dropOperator(fb, tn);
								functionstack.Push("- [二項]", tn , 2);
							}
							before = "演算子";

						}
						break;
					case "*":
					case "・":
					case "×":
						if (before == "定義対象")
							fb.addItem(defineTarget);
						tn = 4;
						// '*', '・' and '×' all push the same name "*", so mixed spellings merge
						// into one n-ary product.
						if (functionstack.SignOfTop() == "*")
							functionstack.ArgumentCountUp();
						else
						{
							dropOperator(fb, tn);
							functionstack.Push("*", tn, 2);
						}
						before = "演算子";
						break;
					case "/":
					case "／":
					case "÷":
						if (before == "定義対象")
							fb.addItem(defineTarget);
						tn = 4;
						if (functionstack.SignOfTop() == "/")
							functionstack.ArgumentCountUp();
						else
						{
							dropOperator(fb, tn);
							functionstack.Push("/", tn , 2);
						}
						before = "演算子";
						break;
					case ".":
						if (before == "定義対象")
							fb.addItem(defineTarget);
						// '.' binds tightest and is also written as an item. InsertP does not
						// count a "." item, so member access still gathers two real operands.
						tn = 1;
						dropOperator(fb, tn);
						functionstack.Push(wd, tn , 2);
						fb.addItem(wd);
						before = "演算子";
						break;
					case ":":
						// A held name before ':' starts a declaration: "@var" and the name are
						// emitted. With before set to ":演算子", a following type name is written as
						// a plain item and a following '(' opens a tuple-type bracket.
						if (before == "定義対象")
						{
							fb.addItem("@var");
							fb.addItem(defineTarget);
						}
						tn = 1;
						dropOperator(fb, tn);
						functionstack.Push(wd, tn , 2);
						before = ":演算子";
						break;
					case "<":
					case ">":
					case "<=":
					case ">=":
					case "＜":
					case "＞":
					case "≦":
					case "≧":
					case "GT":
					case "GE":
					case "LT":
					case "LE":
						if (before == "定義対象")
							fb.addItem(defineTarget);
						// Comparisons use 7, equality 8, AND 12, OR 13, '#' 14 and the assignments
						// 15. Only an identical spelling on top merges into an n-ary entry, and
						// '!=' with its variants is always pushed anew.
						tn = 7;
						if (functionstack.SignOfTop() == wd)
							functionstack.ArgumentCountUp();
						else
						{
							dropOperator(fb, tn);
							functionstack.Push(wd, tn , 2);
						}
						before = "演算子";
						break;
					case "EQ":
					case "==":
					case "＝":
						if (before == "定義対象")
							fb.addItem(defineTarget);
						tn = 8;
						if (functionstack.SignOfTop() == wd)
							functionstack.ArgumentCountUp();
						else
						{
							dropOperator(fb, tn);
							functionstack.Push(wd, tn , 2);
						}
						before = "演算子";
						break;
					case "!=":
					case "NE":
					case "=/=":
					case "≠":
						if (before == "定義対象")
							fb.addItem(defineTarget);
						tn = 8;
						dropOperator(fb, tn);
						functionstack.Push(wd, tn , 2);
						before = "演算子";
						break;
					case "AND":
					case "∧":
						if (before == "定義対象")
							fb.addItem(defineTarget);
						tn = 12;
						dropOperator(fb, tn);
						functionstack.Push(wd, tn , 2);
						before = "演算子";
						break;
					case "OR":
					case "∨":
						if (before == "定義対象")
							fb.addItem(defineTarget);
						tn = 13;
						dropOperator(fb, tn);
						functionstack.Push(wd, tn , 2);
						before = "演算子";
						break;
					case "=":
						if (before == "定義対象")
						{
							fb.addItem("@const var");
							fb.addItem(defineTarget);
						}
						tn = 15;
						dropOperator(fb, tn);
						functionstack.Push("=", tn , 2);
						before = "演算子";
						break;
					case ":=":
						if (before == "定義対象")
							fb.addItem( defineTarget );
						tn = 15;
						dropOperator(fb, tn);
						functionstack.Push(wd, tn , 2);
						before = "演算子";
						break;
					case "←":
						if (before == "定義対象")
							fb.addItem(defineTarget);
						tn = 15;
						dropOperator(fb, tn);
						functionstack.Push(wd, tn , 2);
						before = "演算子";
						break;
					case "#":
						if (before == "定義対象")
							fb.addItem(defineTarget);
						tn = 14;
						dropOperator(fb, tn);
						functionstack.Push(wd, tn , 2);
						before = "演算子";
						break;
					case ",":
						// Flushes everything down to the nearest bracket. A plain '(' becomes "(
						// Tuple" and its count goes from 1 to 2, and later commas add one each, so
						// (a,b,c) has three elements. A function bracket keeps its dictionary
						// count.
						tn = 16;
						dropOperator(fb, tn);
						before = "演算子";
						if (functionstack.IsFunctionsP())
							functionstack.ToTuple();
						break;
					case "(":
						// After a function name, that name's entry itself becomes the bracket
						// (priority 98). The "[ 未解決" placeholder marks where InsertP later writes
						// "(name".
						if (before == "関数")
						{
							functionstack.ToFunctionsP();
							fb.addOperator("[ 未解決");
						}
						else if (before == "定義対象")
						{
							// A held name followed by '(' defines a function: it is pushed with
							// count 90 and turned into a bracket.
							fb.addItem("@def func");
							functionstack.Push(defineTarget,5,90);
							functionstack.ToFunctionsP();
							fb.addOperator("[ 未解決");
						}
						else if (before == "変数等" || before=="閉じ括弧")
						{
							// An operand or closing bracket right before '(' means implicit
							// multiplication, so 2(x+1) pushes "*" and then the bracket.
							tn = 4;
							dropOperator(fb, tn);
							functionstack.Push("*", tn , 2);
							before = "演算子";
							functionstack.Push("(", 98 , 1);
						}
						else if (before == ":演算子")
						{
							// A bracket after ':' is a tuple type, and its ')' writes "void"
							// instead of wrapping anything.
							functionstack.Push("( TupleType", 98, 1);
						}
						else
						{
							functionstack.Push("(", 98 , 1);
						}
						before = "開き括弧";
						break;
					case ")":
						//括弧に括られた[]をスタックからポップしながら外括弧書きにする
						while (!functionstack.IsFunctionsP() )
						{
							if (functionstack.IsBottom())
								break;
							int c = functionstack.ArgumentCountOfTop();
							string ff = functionstack.Pop();
							// Pop returns "" only when the stack is empty, which ends the loop if
							// no bracket is open.
							if (ff == "")
								break;
							fb.InsertP(-c, ff);
							fb.addOperator(")" + ff);
						}
						if (!functionstack.IsBottom())
						{
							int ac = functionstack.ArgumentCountOfTop();
							string f = functionstack.Pop();
							// A plain "(" only groups and leaves nothing behind. "( Tuple" wraps
							// its elements in "(Tuple" … "))Tuple". A function bracket uses its
							// count to reach the "[" placeholder and replace it with "(name".
							if (f != "(")
							{
								if (f == "( Tuple")
								{
									fb.InsertP(-ac, "(Tuple");
									fb.addOperator("))Tuple");
								}
								else if (f == "( TupleType")
								{
									fb.addItem("void");
								}
								else
								{
									fb.InsertP(-ac, f);
									fb.addOperator(")" + f);
								}
							}
						}
						before = "閉じ括弧";
						break;
					default:
						if (wd == null)
							break;
						if (wd == "var" || wd == "if" || wd == "then" || wd == "else" || wd == "end" || wd == "while" || wd == "do" || wd == "component" || wd == "export" || wd == "private" || wd == "test" || wd == "atomic" || wd == "io" || wd == ";" || wd == "ENDPROGRAM")
						{
							// Reserved words and ';' end the current expression. Everything down
							// to the nearest bracket or the empty stack is flushed, and the word
							// is written with an '@' prefix that InsertP treats as a statement
							// boundary.
							tn = 0;
							while (true)
							{
								tn = functionstack.PriorityOfTop();
								if (tn == 98)
									break;
								if (tn == 99)
									break;
								int ac = functionstack.ArgumentCountOfTop();
								string f = functionstack.Pop();
								fb.InsertP(-ac,f);
								fb.addOperator(")" + f);
							}
							fb.addItem("@" + wd);
							// Resetting before to "" lets an unknown word right after ';' become a
							// definition target.
							if (wd == ";")
								before = "";
							else if (wd == "component")
							{
								// 'component' and 'export' take the next word as their name and
								// close the statement with "@;" straight away.
								wd = lp.GetWord();
								command = command + " " + wd;
								fb.addItem(wd);
								fb.addItem("@;");
								before = "";
							}
							else if (wd == "export")
							{
								wd = lp.GetWord();
								command = command + " " + wd;
								fb.addItem(wd);
								fb.addItem("@;");
								before = "";
							}
							else
								before = "予約語";
						}
						else if ((t_code = functionArgcSys(wd,funcdic)) > 0 || (t_code = functionArgcUsr(wd,funcdic)) >= 0)
						{
							//組込関数かユーザー関数だったら
							t_code = funcdic.findFunctionArgCount(wd);
							// The count pushed below comes from findFunctionArgCount; the two
							// lookups only decide that the word is a function. An operand or
							// closing bracket before the name inserts implicit multiplication,
							// flushing up to priority 5, as in 2sin(x).
							if (before == "変数等" || before == "閉じ括弧")
							{
								// 多項式の係数を判定して乗算を挿入
								tn = 4;
								if (functionstack.SignOfTop() == "*")
									functionstack.ArgumentCountUp();
								else
								{
									dropOperator(fb, tn + 1);
									functionstack.Push("*", tn, 2);
								}
							}
							else if (before == "関数")
							{
								// A function name directly after another one flushes priority 4
								// and tighter. After an operator or at statement start nothing is
								// flushed.
								tn = 4;
								dropOperator(fb, tn);
							}
							else if (before == "演算子" | before == ":演算子" | before == "")
							{
							}
							else
							{
								// 関数の第一引数の手前が演算子or単項演算子でないとき
								// 普通の数式の場合
								tn = 5;
								dropOperator(fb, tn);
							}
							// If no '(' follows, the name wraps by priority like a unary operator,
							// so sin x is also wrapped when flushed.
							functionstack.Push(wd, 5 , t_code);
							before = "関数";
						}
						else if ( DataType.GetTypeCode(wd) > 0 )
						{
							// データ型名だったら
							if ( before == "演算子" || before=="")
							{
								// Outside a declaration, a type name acts as a conversion function
								// with priority 5 and a count of 10.
								tn = 5;
								dropOperator(fb, tn);
								functionstack.Push(wd, tn , 10);
								before = "関数";
							}
							else if ( before == ":演算子" )
							{
								// After ':', the type name is the declared type and is written as
								// an operand.
								fb.addItem(wd);
							}
							else
							{
								tn = 5;
								dropOperator(fb, tn);
								functionstack.Push(wd, 5 , 10);
								before = "関数";
							}
						}
						else if ( funcdic.SerchVarName(wd) > 0 )
						{
							// 登録済み変数名だったら
							if (before == "変数等" || before == "閉じ括弧")
							{
								// 多項式の係数を判定して乗算を挿入
								tn = 4;
								// An operand right after another operand or a closing bracket
								// inserts implicit multiplication, so 2x becomes (* 2 x).
								if (functionstack.SignOfTop() == "*")
									functionstack.ArgumentCountUp();
								else
								{
									dropOperator(fb, tn);
									functionstack.Push("*", tn, 2);
								}
								before = "演算子";
								fb.addItem(wd);
								before = "変数等";
							}
							else
							{
								fb.addItem(wd);
								before = "変数等";
							}
						}
						else
						{
							// 未登録の単語だったら。変数名
							if (before == "変数等" || before == "閉じ括弧")
							{
								// 多項式の係数を判定して乗算を挿入
								tn = 4;
								if (functionstack.SignOfTop() == "*")
									functionstack.ArgumentCountUp();
								else
								{
									dropOperator(fb, tn);
									functionstack.Push("*", tn, 2);
								}
								before = "演算子";
								fb.addItem(wd);
								before = "変数等";
							}
							else if (before == "")
							{
								// 文の先頭に来たら変数定義文
								// FormulaBuffer に送らない．
								before = "定義対象";
								defineTarget = wd;
							}
							else
							{
								fb.addItem(wd);
								before = "変数等";
							}
						}
						break;
				}
				wd = lp.GetWord();
			}
			//残ったスタックで未処理のものを掃き出す．
			tn = functionstack.ArgumentCountOfTop();
			wd = functionstack.Pop();
			while (wd != "" )
			{
				// Leftover plain brackets are dropped. Every other entry, including an unclosed
				// function bracket, is wrapped by its count.
				if (wd != "(")
				{
					fb.InsertP(-tn,wd);
					fb.addOperator(")" + wd);
				}
				tn = functionstack.ArgumentCountOfTop();
				wd = functionstack.Pop();
			}
		}
	}
}

/*
 * xUnit tests of the script kernel. Most feed script lines to a ScriptHost, whose Run returns the
 * printed value or an error text and whose output collects every printed line; others drive
 * LinePerser, SSymbol, the stacks, FullWord and DataType directly. Each test builds its own host,
 * so no state carries between tests.
 */
using FXKernel;
using Xunit;

namespace FXKernel.Tests
{
	public class CoreTests
	{
		/// <summary>
		/// Integer division prints 2 for 10/4, and 1.5*2 prints as 3 without a decimal part.
		/// </summary>
		[Theory]
		[InlineData("print(1+2)", "3")]
		[InlineData("print(2*3+4)", "10")]
		[InlineData("print(\"a\" + \"b\")", "ab")]
		[InlineData("print(10/4)", "2")]
		[InlineData("print(1.5*2)", "3")]
		[InlineData("print(-3 + 1)", "-2")]
		[InlineData("print(sqrt(16))", "4")]
		[InlineData("print(getExtention(\"a/b.png\"))", ".png")]
		public void CommandPrintsItsResult(string command, string expected)
		{
			ScriptHost host = new ScriptHost();
			Assert.Equal(expected, host.Run(command));
			Assert.Equal(new[] { expected }, host.output);
		}

		[Fact]
		public void Atan2TakesYThenX()
		{
			// The expected text comes from Math.Atan2(1, 2), which fixes the argument order as y
			// then x and the double formatting.
			Assert.Equal(System.Math.Atan2(1, 2).ToString(), new ScriptHost().Run("print(atan2(1, 2))"));
		}

		[Fact]
		public void DeclaredVariableIsAssignedAndFormatted()
		{
			ScriptHost host = new ScriptHost();
			host.Run("i : Integer");
			host.Run("i := 42");
			// "D5" pads to five digits: 42 prints as 00042.
			Assert.Equal("00042", host.Run("print(i.toString(\"D5\"))"));
		}

		[Fact]
		public void ConstantTakesTheTypeOfItsValueAndStaysFixed()
		{
			ScriptHost host = new ScriptHost();
			// "x = 5" makes a constant of the value's type; a later := is rejected with the
			// fixed-value message.
			host.Run("x = 5");
			Assert.Equal("5", host.Run("print(x)"));
			Assert.Contains("代入先は値が固定されています", host.Run("x := 3"));
		}

		[Fact]
		public void UndeclaredNameIsACompileError()
		{
			ScriptHost host = new ScriptHost();
			// Undeclared names fail at compile time in a command, a constant's value and a
			// function body alike, and nothing is printed.
			Assert.Equal("compile error:変数 'undefinedName' は宣言されていません。", host.Run("print(undefinedName)"));
			Assert.Equal("compile error:変数 'zz' は宣言されていません。", host.Run("x = zz + 1"));
			Assert.Equal("compile error:変数 'zz' は宣言されていません。", host.Run("g(a:Integer) : Integer = a + zz"));
			Assert.Empty(host.output);
		}

		[Fact]
		public void IfRunsThenForTrueAndElseForFalse()
		{
			ScriptHost host = new ScriptHost();
			// 0 counts as false and any other integer as true.
			host.Run("if 0 then print(\"zero\") end");
			host.Run("if 3 then print(\"three\") end");
			host.Run("if 2 > 5 then print(\"gt\") else print(\"le\") end");
			Assert.Equal(new[] { "three", "le" }, host.output);
		}

		[Fact]
		public void WhileComparesTheVariableAndStopsWhenFalse()
		{
			ScriptHost host = new ScriptHost();
			host.Run("n : Integer");
			host.Run("n := 1");
			host.Run("while n <= 3 do print(n); n := n + 1 end");
			Assert.Equal(new[] { "1", "2", "3" }, host.output);
		}

		[Fact]
		public void ComparisonNeedsComparableValues()
		{
			ScriptHost host = new ScriptHost();
			// Integer and String compare for equality, while DateTime or Boolean against an
			// Integer fails with an error naming the operator.
			Assert.Equal("True", host.Run("print(5 == \"5\")"));
			host.RunAll("d : DateTime", "b : Boolean");
			Assert.Contains("LT:比較できません。", host.Run("print(d < 3)"));
			Assert.Contains("EQ:比較できません。", host.Run("print(b == 3)"));
		}

		[Fact]
		public void TextIsConvertedToNumbers()
		{
			ScriptHost host = new ScriptHost();
			host.RunAll("s : String", "s := \"42\"");
			Assert.Equal("43", host.Run("print(s.toInteger() + 1)"));
			host.Run("s := \"abc\"");
			Assert.Contains("toInteger:整数に変換できません。", host.Run("print(s.toInteger())"));
			Assert.Contains("toInteger:整数に変換できません。", host.Run("print(\"xyz\".toInteger())"));
			Assert.Equal("0", host.Run("print(s.toDouble())"));
		}

		[Fact]
		public void ColorAssignmentsLeaveNothingOnTheStack()
		{
			ScriptHost host = new ScriptHost();
			Assert.True(host.CompileAndCall(
				"n : Integer\n" +
				"paint() : void =\n" +
				"  k : Color\n" +
				"  k = Color(1, 2, 3)\n" +
				"end\n" +
				"run() : void =\n" +
				"  while n < 150 do paint(); n := n + 1 end\n" +
				"  print(n)\n" +
				"end\n", "run"));
			Assert.Equal(new[] { "60" }, host.RunAll("c : Color", "n := 0", "while n < 60 do c := Color(1, 2, 3); n := n + 1 end", "print(n)"));
			Assert.Equal(new[] { "150", "60" }, host.output);
		}

		[Fact]
		public void NoExecCompilesOnlyAndListsTheCode()
		{
			ScriptHost host = new ScriptHost();
			host.Run("total : Integer");
			host.k.NoExec = true;
			Assert.Equal("stop: compile only.", host.Run("print(1+2)"));
			Assert.Empty(host.output);
			Assert.Contains("push_integer 1", host.k.asm);
			Assert.Contains("print", host.k.asm);
			Assert.Contains("total : Integer", host.k.symbolTable());
		}

		[Fact]
		public void ScriptFileLoopsBranchesAndCallsAFunction()
		{
			string file = ScriptHost.WriteScript(
				"(* sum 1..10 *)\n" +
				"n : Integer\n" +
				"sum : Integer\n" +
				"add(a:Integer, b:Integer) : Integer = a + b\n" +
				"sub(a:Integer, b:Integer) : Integer = a - b\n" +
				"(* the entry,\n" +
				"   called by host *)\n" +
				"run() : void =\n" +
				"  n := 1\n" +
				"  while n <= 10 do\n" +
				"    sum := sum + n\n" +
				"    n := n + 1\n" +
				"  end\n" +
				"  print(sum)\n" +
				"  if sum > 50 then print(\"big\") else print(\"small\") end\n" +
				"  print(add(2, 3))\n" +
				"  print(add(sub(10, 4), 1))\n" +
				"end\n");
			ScriptHost host = new ScriptHost();
			Assert.Equal(0, host.k.LoadSource(file, 1));
			host.k.DoCompile(1);
			Assert.Equal(0, host.k.call("run", true));
			Assert.Equal(new[] { "55", "big", "5", "7" }, host.output);
		}

		[Fact]
		public void DeclarationsAfterAndInsideAFunctionBody()
		{
			ScriptHost host = new ScriptHost();
			Assert.True(host.CompileAndCall(
				"add(a:Integer, b:Integer) : Integer = a + b\n" +
				"total : Integer\n" +
				"run() : void =\n" +
				"  x = 5\n" +
				"  total := add(x, 2)\n" +
				"  print(total)\n" +
				"end\n", "run"));
			Assert.Equal(new[] { "7" }, host.output);
		}

		[Fact]
		public void EndClosesTheFunctionThenTheComponent()
		{
			ScriptHost host = new ScriptHost();
			Assert.True(host.CompileAndCall("component Sun\nrun() : void =\n  print(1)\nend\nend\n", "run"));
			host.k.disAssembleAll(1);
			// Splitting on the return marker gives two parts, so only one return sequence is
			// compiled: the first end closes the function, the second the component.
			Assert.Equal(2, host.k.asm.Split(new[] { "Returnシーケンス" }, System.StringSplitOptions.None).Length);
			Assert.Equal(new[] { "1" }, host.output);
		}

		[Fact]
		public void CommentRunsOverLinesUntilItCloses()
		{
			// A comment may span lines: a line wholly inside yields only [EOL], and words after
			// the closing marker are read.
			LinePerser lp = new LinePerser();
			lp.SetLine("(* a");
			Assert.Equal("[EOL]", lp.GetWord());
			lp.SetLine("b *) x y");
			Assert.Equal(new[] { "x", "y", "[EOL]" }, new[] { lp.GetWord(), lp.GetWord(), lp.GetWord() });
			lp.SetLine("(* c");
			Assert.Equal("[EOL]", lp.GetWord());
			lp.SetLine("d e *)");
			Assert.Equal("[EOL]", lp.GetWord());
			lp.SetLine("z");
			Assert.Equal("z", lp.GetWord());
		}

		[Fact]
		public void LockedValueIsConvertedToTheVariablesType()
		{
			SSymbol d = new SSymbol("d", DataType.kDOUBLEVAL, "");
			// A locked VarSet converts the value to the variable's type and fixes it; a second
			// locked set is refused, and 2.6 rounds to 3 for an Integer.
			Assert.Equal(DataType.ResultOK, d.VarSet(5, true));
			Assert.Equal(5.0, d.GetDouble());
			Assert.Equal(DataType.ResultFixedConstAssigned, d.VarSet(6, true));
			SSymbol i = new SSymbol("i", DataType.kINTVAL, "");
			Assert.Equal(DataType.ResultOK, i.VarSet(2.6, true));
			Assert.Equal(3, i.GetInteger());
		}

		[Fact]
		public void StacksGrowOrReportAFullStack()
		{
			CallStack calls = new CallStack();
			// A CallStack takes 150 entries; popping once more than pushed gives -1.
			for (int ix = 0; ix < 150; ix++) calls.Push(-1, ix, ix);
			for (int ix = 149; ix >= 0; ix--) Assert.Equal(ix, calls.PopAdr());
			Assert.Equal(-1, calls.PopAdr());
			DataStackRam anchors = new DataStackRam();
			// A DataStackRam holds 127 entries; the 128th push, anchor or value, sets
			// OperationError.
			for (int ix = 0; ix < 127; ix++) anchors.pushAnchor();
			Assert.False(anchors.OperationError);
			anchors.pushAnchor();
			Assert.True(anchors.OperationError);
			DataStackRam values = new DataStackRam();
			for (int ix = 0; ix < 127; ix++) values.pushAnchor();
			values.pushInteger(1);
			Assert.True(values.OperationError);
			DataStackRam2 objects = new DataStackRam2();
			for (int ix = 0; ix < 127; ix++) objects.pushAnchor();
			Assert.False(objects.OperationError);
			objects.pushSystemObject();
			Assert.True(objects.OperationError);
			ScriptHost host = new ScriptHost();
			host.Run("f(n:Integer) : Integer = f(n + 1)");
			// Recursion without an end stops with the runtime stack overflow error.
			Assert.StartsWith("実行時エラー：(2)スタックオーバーフロー", host.Run("print(f(1))"));
		}

		[Fact]
		public void LocalFramesStayInsideTheSymbolTable()
		{
			FullWord table = new FullWord(new SSymbol("", DataType.kINTVAL, ""));
			int outer = table.AllocStack(1);
			// free counts every slot above outer, but the new frame's header takes one, so asking
			// for all of them fails.
			int free = table.Size - outer - 1;
			// the frame's header takes a slot of its own
			Assert.Equal(-1, table.AllocStack(free));
			Assert.Equal(0, table.AssignVariable(outer, 1, DataType.kINTVAL, "(local)"));
			// Offsets 1 through Size-1-outer from the frame are accepted; Size-outer lies past the
			// table.
			Assert.Equal(0, table.AssignVariable(outer, table.Size - 1 - outer, DataType.kINTVAL, "(local)"));
			Assert.Equal(-1, table.AssignVariable(outer, table.Size - outer, DataType.kINTVAL, "(local)"));
		}

		[Fact]
		public void ArgumentsAreFoundAboveTheAnchor()
		{
			DataStackRam2 stack = new DataStackRam2();
			stack.pushAnchor();
			stack.pushSystemObject();
			// With an anchor then one system object, the first argument above the anchor reads as
			// systemObj.
			Assert.Equal(DataType.anchor, stack.getTargetObjectType("System"));
			Assert.Equal(DataType.systemObj, stack.getArgType(1));
		}

		[Fact]
		public void LineIsSplitIntoTheWordsTheParserReads()
		{
			LinePerser lp = new LinePerser();
			// Operators such as :=, <=, =/=, != and ≦ stay single words, a quoted string with a
			// space is one word with its quotes, and comment markers appear in wordlist, which
			// ends with an empty string.
			lp.SetLine("x:=3.14 <= img.load(\"a b.jpg\") (* c *) =/= n≦2 y1!=z");
			string[] words = { "x", ":=", "3.14", "<=", "img", ".", "load", "(", "\"a b.jpg\"", ")",
				"(*", "c", "*)", "=/=", "n", "≦", "2", "y1", "!=", "z" };
			for (int ix = 0; ix < words.Length; ix++) Assert.Equal(words[ix], lp.wordlist[ix]);
			Assert.Equal("", lp.wordlist[words.Length]);
			lp.SetLine(null);
			Assert.Equal("[EOL]", lp.GetWord());
			// SetLine(null) yields [EOL] and still counts as a line.
			Assert.Equal(2, lp.LineCount);
		}

		[Fact]
		public void TypeNamesAndCodesMatch()
		{
			foreach (string name in new[] { "Integer", "Double", "String", "Boolean", "DateTime", "Color", "Bitmap", "Form", "Control", "Range", "Any", "void" })
			{
				Assert.True(DataType.GetTypeCode(name) > 0);
				Assert.Equal(name, DataType.GetTypeName(DataType.GetTypeCode(name)));
			}
			// "Unknown" maps to kBITMAP, and a word that is not a type gives -1.
			Assert.Equal(DataType.kBITMAP, DataType.GetTypeCode("Unknown"));
			Assert.Equal(-1, DataType.GetTypeCode("print"));
		}
	}
}

using FXKernel;
using Xunit;

namespace FXKernel.Tests
{
	public class CoreTests
	{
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
			Assert.Equal(System.Math.Atan2(1, 2).ToString(), new ScriptHost().Run("print(atan2(1, 2))"));
		}

		[Fact]
		public void DeclaredVariableIsAssignedAndFormatted()
		{
			ScriptHost host = new ScriptHost();
			host.Run("i : Integer");
			host.Run("i := 42");
			Assert.Equal("00042", host.Run("print(i.toString(\"D5\"))"));
		}

		[Fact]
		public void ConstantTakesTheTypeOfItsValueAndStaysFixed()
		{
			ScriptHost host = new ScriptHost();
			host.Run("x = 5");
			Assert.Equal("5", host.Run("print(x)"));
			Assert.Contains("代入先は値が固定されています", host.Run("x := 3"));
		}

		[Fact]
		public void UndeclaredNameIsACompileError()
		{
			ScriptHost host = new ScriptHost();
			Assert.Equal("compile error:変数 'undefinedName' は宣言されていません。", host.Run("print(undefinedName)"));
			Assert.Empty(host.output);
		}

		[Fact]
		public void IfRunsThenForTrueAndElseForFalse()
		{
			ScriptHost host = new ScriptHost();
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
		public void LineIsSplitIntoTheWordsTheParserReads()
		{
			LinePerser lp = new LinePerser();
			lp.SetLine("x:=3.14 <= img.load(\"a b.jpg\") (* c *) =/= n≦2 y1!=z");
			string[] words = { "x", ":=", "3.14", "<=", "img", ".", "load", "(", "\"a b.jpg\"", ")",
				"(*", "c", "*)", "=/=", "n", "≦", "2", "y1", "!=", "z" };
			for (int ix = 0; ix < words.Length; ix++) Assert.Equal(words[ix], lp.wordlist[ix]);
			Assert.Equal("", lp.wordlist[words.Length]);
			lp.SetLine(null);
			Assert.Equal("[EOL]", lp.GetWord());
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
			Assert.Equal(DataType.kBITMAP, DataType.GetTypeCode("Unknown"));
			Assert.Equal(-1, DataType.GetTypeCode("print"));
		}
	}
}

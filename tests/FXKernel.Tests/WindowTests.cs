/*
 * Opens the kernel's console, source editor and object browser, then drives their controls
 * directly as a user would. Kernel's Show methods do not return the window, so opened<T> finds it
 * in Application.OpenForms. Each window is closed in finally, so a failed assertion does not leave
 * it open for the next test.
 */
using System.IO;
using System.Windows.Forms;
using FXKernel;
using Xunit;

namespace FXKernel.Tests
{
	public class WindowTests
	{
		/// <summary>
		/// Returns the first open form of type T, or null when there is none.
		/// </summary>
		private static T opened<T>() where T : Form
		{
			foreach (Form f in Application.OpenForms)
			{
				if (f is T) return (T)f;
			}
			return null;
		}

		[Fact]
		public void ConsoleRunsALineAndShowsResultListingAndSymbols()
		{
			ScriptHost host = new ScriptHost();
			host.k.ShowConsole();
			BasicConsole console = opened<BasicConsole>();
			try
			{
				console.inputBox.Text = "print(1+2)";
				console.runButton.PerformClick();
				Assert.Equal("3", console.resultBox.Text);
				// After a run, asmBox holds the compiled instructions for the line.
				Assert.Contains("push_integer 2", console.asmBox.Text);
				console.inputBox.Text = "print(nothing)";
				console.runButton.PerformClick();
				// A compile error is shown in resultBox with a "compile error:" prefix and the
				// kernel message.
				Assert.Equal("compile error:変数 'nothing' は宣言されていません。", console.resultBox.Text);
				console.symbolButton.PerformClick();
				// The symbol button lists symbols, including built-in system functions.
				Assert.Contains("print : SystemFunction", console.asmBox.Text);
			}
			finally
			{
				console.Close();
			}
		}

		[Fact]
		public void EditorSavesCompilesAndRunsTheEditedSource()
		{
			string file = ScriptHost.WriteScript("n : Integer\r\nadd(a:Integer, b:Integer) : Integer = a + b\r\nrun() : void =\r\n  print(1)\r\n  print(add(1, 2))\r\nend\r\n");
			ScriptHost host = new ScriptHost();
			host.k.LoadSource(file, 1);
			host.k.DoCompile(1);
			host.k.ShowSourceEditor(1);
			SourceEditor editor = opened<SourceEditor>();
			try
			{
				// The editor's title shows the path of the loaded file.
				Assert.Contains(file, editor.Text);
				Assert.Contains("  print(1)", editor.editBox.Text);
				Assert.Contains("  print(add(1, 2))", editor.editBox.Text);
				editor.editBox.Text = editor.editBox.Text.Replace("print(1)", "print(\"edited\")");
				editor.saveButton.PerformClick();
				// Save writes the edited text back to the same file, one line per source line.
				Assert.Equal(new[] { "n : Integer", "add(a:Integer, b:Integer) : Integer = a + b", "run() : void =", "  print(\"edited\")", "  print(add(1, 2))", "end" }, File.ReadAllLines(file));
				editor.compileButton.PerformClick();
				editor.runButton.PerformClick();
				// "edited" followed by "3" shows that compile used the edited text and that the
				// run button reached run().
				Assert.Equal(new[] { "edited", "3" }, host.output);
			}
			finally
			{
				editor.Close();
			}
		}

		[Fact]
		public void BrowserShowsSourcesAndSymbols()
		{
			string file = ScriptHost.WriteScript("counter : Integer\nrun() : void =\n  counter := 1\nend\n");
			ScriptHost host = new ScriptHost();
			host.k.LoadSource(file, 1);
			host.k.DoCompile(1);
			host.k.ShowClassBrowser2();
			ObjectBrowser browser = opened<ObjectBrowser>();
			try
			{
				// The browser offers two entries, and choosing one replaces the text in
				// contentBox.
				Assert.Equal(new object[] { "Program Source", "Symbols" }, new object[] { browser.entryList.Items[0], browser.entryList.Items[1] });
				browser.entryList.SelectedIndex = 0;
				Assert.Contains(file, browser.contentBox.Text);
				Assert.Contains("  counter := 1", browser.contentBox.Text);
				browser.entryList.SelectedIndex = 1;
				Assert.Contains("counter : Integer", browser.contentBox.Text);
			}
			finally
			{
				browser.Close();
			}
		}
	}
}

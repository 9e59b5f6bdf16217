/*
 * Gives a small window for typing one line of script and running it through the Kernel held in k.
 * Pressing Enter in the input box or clicking Run executes the text, puts the kernel's result
 * string in the upper pane and its asm listing in the lower pane. Symbols puts the symbol table in
 * the lower pane instead. k is not set here, so the owner must assign it before either button is
 * used.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace FXKernel
{
	/// <summary>
	/// 一行のスクリプトを打ち込んで実行するコンソール。結果と逆アセンブルを表示する。
	/// </summary>
	public class BasicConsole : Form
	{
		public Kernel k;
		public TextBox inputBox;
		public Button runButton;
		public Button symbolButton;
		public TextBox resultBox;
		public TextBox asmBox;

		public BasicConsole()
		{
			Text = "八咫烏 Console";
			ClientSize = new Size(640, 480);
			inputBox = new TextBox();
			inputBox.SetBounds(8, 8, 460, 24);
			inputBox.KeyDown += new KeyEventHandler(inputBox_KeyDown);
			runButton = new Button();
			runButton.Text = "Run";
			runButton.SetBounds(476, 6, 70, 26);
			runButton.Click += new EventHandler(runButton_Click);
			symbolButton = new Button();
			symbolButton.Text = "Symbols";
			symbolButton.SetBounds(552, 6, 80, 26);
			symbolButton.Click += new EventHandler(symbolButton_Click);
			resultBox = newOutputBox(8, 40, 624, 120);
			asmBox = newOutputBox(8, 168, 624, 304);
			Controls.AddRange(new Control[] { inputBox, runButton, symbolButton, resultBox, asmBox });
		}

		/// <summary>
		/// Builds a read-only multiline box with both scrollbars, shared by the result pane and the
		/// listing pane.
		/// </summary>
		private TextBox newOutputBox(int x, int y, int w, int h)
		{
			TextBox box = new TextBox();
			box.Multiline = true;
			box.ReadOnly = true;
			box.ScrollBars = ScrollBars.Both;
			box.SetBounds(x, y, w, h);
			return box;
		}

		private void inputBox_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.KeyCode != Keys.Enter) return;
			// Suppressing the key press keeps Enter out of the single-line box, and PerformClick
			// sends it down the same path as a mouse click on Run.
			e.SuppressKeyPress = true;
			runButton.PerformClick();
		}

		private void runButton_Click(object sender, EventArgs e)
		{
			k.cmdExecute(inputBox.Text, true, false);
			resultBox.Text = k.resultString;
			// Concatenating with an empty string turns a null asm into empty text, and converting
			// "\n" to Environment.NewLine makes the multiline box break the lines.
			asmBox.Text = ("" + k.asm).Replace("\n", Environment.NewLine);
		}

		private void symbolButton_Click(object sender, EventArgs e)
		{
			asmBox.Text = k.symbolTable().Replace("\n", Environment.NewLine);
		}
	}
}

/*
 * Edits the text of one source slot and hands saving, compiling and running to three delegates set
 * by the owner. showText loads a slot into the box and remembers its index. Save later uses that
 * index to pick the file name passed along with the edited text. Compile and Run call their
 * delegates with no arguments, so all three delegates must be assigned before the buttons are
 * clicked.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace FXKernel
{
	/// <summary>
	/// プログラム領域のソースを編集し、保存・コンパイル・実行するエディタ。
	/// </summary>
	public class SourceEditor : Form
	{
		public delegate int SourceUpdateFunc(string s, string filename);
		public delegate int SourceCompileFunc();
		public delegate int RunFunc();

		public SourceUpdateFunc CallSourceUpdateFunc;
		public SourceCompileFunc CallSourceCompileFunc;
		public RunFunc CallRunFunc;

		private SourceStacker[] sources;
		private int area;
		public TextBox editBox;
		public Button saveButton;
		public Button compileButton;
		public Button runButton;

		public SourceEditor(SourceStacker[] sources, int count, FullWord dram)
		{
			this.sources = sources;
			ClientSize = new Size(640, 480);
			saveButton = newButton("Save", 8);
			saveButton.Click += new EventHandler(saveButton_Click);
			compileButton = newButton("Compile", 88);
			compileButton.Click += new EventHandler(compileButton_Click);
			runButton = newButton("Run", 168);
			runButton.Click += new EventHandler(runButton_Click);
			editBox = new TextBox();
			editBox.Multiline = true;
			editBox.AcceptsReturn = true;
			editBox.AcceptsTab = true;
			editBox.ScrollBars = ScrollBars.Both;
			editBox.WordWrap = false;
			editBox.SetBounds(8, 40, 624, 432);
			Controls.AddRange(new Control[] { saveButton, compileButton, runButton, editBox });
		}

		private Button newButton(string caption, int x)
		{
			Button b = new Button();
			b.Text = caption;
			b.SetBounds(x, 6, 74, 26);
			return b;
		}

		public void showText(int ix)
		{
			// The index is kept even when the slot is empty, and Save then passes an empty file
			// name.
			area = ix;
			editBox.Text = "";
			// Clearing the box first makes an empty slot show a blank editor, while the title
			// keeps whatever it showed before.
			if (sources[ix] == null) return;
			Text = "八咫烏 Editor - " + sources[ix].SourceFileName;
			editBox.Text = linesOf(sources[ix]);
		}

		// ソース領域の行を改行でつないだもの
		internal static string linesOf(SourceStacker src)
		{
			// Reads the slot from Open until EOF, dropping null lines and ending each kept line
			// with Environment.NewLine, then closes it. ObjectBrowser uses this method too.
			string text = "";
			src.Open();
			while (!src.EOF)
			{
				string line = src.ReadLine();
				if (line != null) text += line + Environment.NewLine;
			}
			src.Close();
			return text;
		}

		private void saveButton_Click(object sender, EventArgs e)
		{
			// An empty slot sends an empty file name instead of dereferencing null.
			string fileName = sources[area] == null ? "" : sources[area].SourceFileName;
			CallSourceUpdateFunc(editBox.Text, fileName);
		}

		private void compileButton_Click(object sender, EventArgs e)
		{
			CallSourceCompileFunc();
		}

		private void runButton_Click(object sender, EventArgs e)
		{
			CallRunFunc();
		}
	}
}

/*
 * Shows a list of entries on the left and, for the selected entry, read-only text on the right.
 * Callers fill the list with Add between WriteOpen and WriteClose, giving each caption a key.
 * Selecting an entry looks up its key and shows either every loaded source with its slot index or
 * the symbol text from dram.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace FXKernel
{
	/// <summary>
	/// 読み込んだソースと記号表を見るブラウザ。
	/// </summary>
	public class ObjectBrowser : Form
	{
		private SourceStacker[] sources;
		private int count;
		private FullWord dram;
		/// <summary>
		/// Runs parallel to entryList.Items: the key at index i belongs to the caption at index i,
		/// so entries must go in through Add to keep the two lists in step.
		/// </summary>
		private List<string> keys = new List<string>();
		public ListBox entryList;
		public TextBox contentBox;

		public ObjectBrowser(SourceStacker[] sources, int count, FullWord dram, Kernel k)
		{
			this.sources = sources;
			this.count = count;
			this.dram = dram;
			Text = "八咫烏 Object Browser";
			ClientSize = new Size(640, 480);
			entryList = new ListBox();
			entryList.SetBounds(8, 8, 160, 464);
			entryList.SelectedIndexChanged += new EventHandler(entryList_SelectedIndexChanged);
			contentBox = new TextBox();
			contentBox.Multiline = true;
			contentBox.ReadOnly = true;
			contentBox.ScrollBars = ScrollBars.Both;
			contentBox.WordWrap = false;
			contentBox.SetBounds(176, 8, 456, 464);
			Controls.AddRange(new Control[] { entryList, contentBox });
		}

		public void WriteOpen(int level)
		{
			// BeginUpdate stops redrawing until WriteClose calls EndUpdate, so the two calls must
			// be paired.
			entryList.BeginUpdate();
			entryList.Items.Clear();
			keys.Clear();
		}

		public void Add(string caption, string key)
		{
			entryList.Items.Add(caption);
			keys.Add(key);
		}

		public void WriteClose()
		{
			entryList.EndUpdate();
		}

		private void entryList_SelectedIndexChanged(object sender, EventArgs e)
		{
			// SelectedIndex is -1 when nothing is selected, which includes right after the list is
			// cleared.
			if (entryList.SelectedIndex < 0) return;
			string text = "";
			switch (keys[entryList.SelectedIndex])
			{
				case "Sources":
					for (int ix = 0; ix < count; ix++)
					{
						// Empty slots are skipped, but the printed index still names the real
						// slot; for example, a null slot 1 gives [0] followed by [2].
						if (sources[ix] == null) continue;
						text += "[" + ix.ToString() + "] " + sources[ix].SourceFileName + Environment.NewLine + SourceEditor.linesOf(sources[ix]);
					}
					break;
				case "Symbols":
					text = dram.DefinedSymbols().Replace("\n", Environment.NewLine);
					break;
			}
			// A key other than the two handled leaves text empty, which clears the pane.
			contentBox.Text = text;
		}
	}
}

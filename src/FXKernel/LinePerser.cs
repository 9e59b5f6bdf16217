/*
 * Splits one source line into words and signs, then hands them out one at a time through GetWord,
 * which returns "[EOL]" when none are left. Block comments between (* and *) are skipped.
 * commentMode and lineCount survive SetLine, so a comment can span lines and the count follows the
 * source as long as one instance is reused for every line. readCounter and writeCounter are the
 * read and write positions in wordlist.
 */
namespace FXKernel
{
	/// <summary>
	/// Source code line perser class
	/// </summary>
	public class LinePerser
	{
		public string[] wordlist;
		private int readCounter=0;
		private int writeCounter=0;
		private int lineCount=0;
		private bool commentMode=false;

		public LinePerser()
		{
			wordlist = new string[1000];
			readCounter = 0;
			writeCounter = 0;
			commentMode = false;
		}

		public int LineCount
		{
			get
			{
				return lineCount;
			}
		}

		public void clear()
		{
			for (int ix=0;ix<1000;ix++)
			{
				wordlist[ix] = "";
			}
			readCounter = 0;
			writeCounter = 0;
		}

		/// <summary>
		/// Checked in order at each sign position, and the first match wins; otherwise the single
		/// character is used.
		/// </summary>
		private static readonly string[] longSigns = { "=/=", ":=", "<=", ">=", "==", "!=", "(*", "*)" };
		/// <summary>
		/// Full-width symbols that are each taken as a one-character sign.
		/// </summary>
		private const string wideSigns = "・×／÷＜＞≦≧＝≠∧∨←";

		// 一行を語に分けて wordlist に入れる
		public void SetLine(string line)
		{
			clear();
			lineCount++;
			if (line == null) return;
			string word = "";
			for (int ix=0;ix<line.Length;ix++)
			{
				char ch = line[ix];
				string sign = null;
				// A dot after a numeric word stays in the word, so "3.14" is one word, while "x.y"
				// splits into x, ".", y.
				if (ch == '.' && word != "" && isNumberString(word))
				{
					word += ch;
					continue;
				}
				if (ch == '"')
				{
					// The quoted text is taken whole with both quotes, so a sign or space inside
					// it does not split it. With no closing quote, the rest of the line is taken.
					int close = line.IndexOf('"', ix + 1);
					if (close < 0) close = line.Length - 1;
					sign = line.Substring(ix, close - ix + 1);
				}
				else if (isSign(ch) || wideSigns.IndexOf(ch) >= 0)
				{
					sign = ch.ToString();
					foreach (string s in longSigns)
					{
						// Compares at position ix without building substrings. For example, "a<=b"
						// gives a, "<=", b.
						if (string.CompareOrdinal(line, ix, s, 0, s.Length) == 0)
						{
							sign = s;
							break;
						}
					}
				}
				else if (!char.IsWhiteSpace(ch))
				{
					word += ch;
					continue;
				}
				addWord(word);
				word = "";
				if (sign != null)
				{
					addWord(sign);
					// Skips the remaining characters of a sign longer than one character.
					ix += sign.Length - 1;
				}
			}
			addWord(word);
		}

		private void addWord(string word)
		{
			if (word != "") wordlist[writeCounter++] = word;
		}

		public string GetWord()
		{
			if (commentMode)
			{
				// Scans for "*)" and returns the word after it, or "[EOL]" if the comment ends the
				// line or does not close in it.
				for (int ix=readCounter;ix<=writeCounter;ix++,readCounter++)
				{
					if (wordlist[readCounter] == "*)")
					{
						commentMode = false;
						readCounter ++;
						if (readCounter >= writeCounter)
						{
							return "[EOL]";
						}
						return wordlist[readCounter++];
					}
				}
				
				return "[EOL]";
			}
			else
			{
				if (readCounter > writeCounter)
				{
					return "[EOL]";
				}

				if (wordlist[readCounter] == "(*")
				{
					commentMode = true;
					for (int ix=readCounter;ix<writeCounter;ix++,readCounter++)
					{
						if (wordlist[readCounter] == "*)")
						{
							commentMode = false;
							readCounter ++;
							if (readCounter >= writeCounter)
							{
								return "[EOL]";
							}
							else
							{
								return wordlist[readCounter++];
							}
						}
					}
					return "[EOL]";
				}

				for(;;)
				{
					// After clear, the slot at writeCounter is empty, so reading one past the last
					// word is skipped here and then ends with "[EOL]".
					if (readCounter > writeCounter)
					{
						return "[EOL]";
					}

					if (wordlist[readCounter] == null)
					{
						readCounter++;
						continue;
					}
					else if (wordlist[readCounter] == "")
					{
						readCounter++;
						continue;
					}
					else
					{
						return wordlist[readCounter++];
					}
				}
			}
		}

		/// <summary>
		/// ASCII punctuation counts as a sign, but '_' and '~' fall outside these ranges and so
		/// stay inside words.
		/// </summary>
		private bool isSign(char ch)
		{
			if (!((ch >= '!' && ch <= '/') || (ch >= ':' && ch <= '@') ||
				(ch >= '[' && ch <= '^') || (ch == '`') || (ch >= '{' && ch <= '}')))
			{
				return false;
			}
			else
			{
				return true;
			}
		}

		/// <summary>
		/// Accepts only digits and dots; an empty string passes, but SetLine checks for that first.
		/// </summary>
		private bool isNumberString(string str)
		{
			char ch;
			bool flag = true;
			int Count = str.Length;
			for (int ix=0;ix<Count ;ix++ )
			{
				ch = str[ix];
				if (ch >= '0' && ch <= '9' || ch == '.')
				{
				}
				else
				{
					flag = false;
					break;
				}
			}

			return flag;
		}

	}
}

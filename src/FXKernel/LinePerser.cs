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

		public string GetWord()
		{
			if (commentMode)
			{
				for (int ix=readCounter;ix<=writeCounter;ix++,readCounter++)
				{
					if (wordlist[readCounter++] == "*)")
					{
						commentMode = false;
						return wordlist[readCounter];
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

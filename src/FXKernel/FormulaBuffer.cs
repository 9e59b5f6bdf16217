/*
 * Holds one converted line as a flat list of words, each with a kind flag: 0 for operands and
 * markers from addItem, 1 for closing operators from addOperator, and 2 for opening words written
 * by InsertP. Writing advances pt. InsertP goes back over whole operands and bracket groups to
 * place an opening word, and GetWord reads the slots in order from readpt.
 */
using System;

namespace FXKernel
{
	public class FormulaBuffer
	{
		private String[] buff;
		private int[] attr;
		private int pt;
		private int readpt;

		public FormulaBuffer()
		{
			// Fixed capacity of 500 slots. InsertP shifts entries up by one, so it needs a free
			// slot past pt.
			this.buff = new String[500];
			this.attr = new int[500];
			this.pt = 0;
			this.readpt = 0;
		}
		//
		//-------------------------------------
		public void clear()
		{
			int i;
			for (i = 0; i < 500; i++)
			{
				this.buff[i] = "";
				this.attr[i] = 0;
			}
			this.pt = 0;
			this.readpt = 0;
		}
		//
		//-------------------------------------
		//
		public void addItem(string st)
		{
			if (st == null)
				return;
			this.buff[pt] = st;
			this.attr[pt] = 0;
			pt++;
		}

		public void addOperator(string st)
		{
			this.buff[pt] = st;
			this.attr[pt] = 1;
			pt++;
		}

		//
		//------------------------------------------------
		//
		//　ポインタ位置から -ix だけ戻って opr を挿入する．
		//
		public void InsertP(int ix, string opr)
		{
			// Walks back from the last slot, counting operands at bracket depth zero. A word
			// starting with ')' raises the depth and one starting with '(' lowers it, so a wrapped
			// group counts as one operand. The walk stops early at a '[' placeholder, which is
			// replaced in place, or at an '@' marker, after which the word is inserted.
			int p = this.pt - 1;
			int r = 0;
			int clp = 0;
			while ( p >= 0 )
			{
				if (this.buff[p] == null)
					this.buff[p] = " ";
				if ( this.buff[p][0] == ')' )
				{
					//括弧の対応を見る
					clp++;
				}
				else
				{
					if ( this.buff[p][0] == '(' )
					{
						clp--;
					}
					if (clp == 0)
					{
						r++;
						if ( this.buff[p][0] == '[')
						{
							this.buff[p] = "(" + opr;
							this.attr[p] = 2;
							return;
						}
						if (this.buff[p] == ".")
						{
							r--;
						}
						if (this.buff[p][0] == '@')
						{
							p++;
							//文を区切る@;もしくは制御語@ifなど@OR
							for (int i = this.pt; i >= p; i--)
							{
								this.buff[i + 1] = this.buff[i];
								this.attr[i + 1] = this.attr[i];
							}

							this.buff[p] = "(" + opr;
							this.attr[p] = 2;
							this.pt++;
							return;
						}
						// Once enough operands are found, the opening word goes before them,
						// reusing a '[' placeholder directly in front if one is there.
						if ( r >= -ix )
						{
							//ｎ項演算子などの場合
							if (p > 0)
							{
								if (this.buff[p - 1][0] == '[')
								{
									this.buff[p - 1] = "(" + opr;
									this.attr[p - 1] = 2;
									return;
								}
							}
							for (int i = this.pt; i >= p; i--)
							{
								this.buff[i + 1] = this.buff[i];
								this.attr[i + 1] = this.attr[i];
							}

							this.buff[p] = "(" + opr;
							this.attr[p] = 2;
							this.pt++;
							return;
						}
						if (p == 0)
						{
							for (int i = this.pt; i >= p; i--)
							{
								this.buff[i + 1] = this.buff[i];
								this.attr[i + 1] = this.attr[i];
							}

							this.buff[p] = "(" + opr;
							this.attr[p] = 2;
							this.pt++;
							return;
						}
					}
				}
				p--;
			}
		}

		//
		//------------------------------------------------
		//
		public string GetWord()
		{
			if (this.readpt <= this.pt)
			{
				return this.buff[this.readpt++];
			}
			else
				return "[EOL]";
		}

		/// <summary>
		/// Steps the read position back by one, so the next GetWord returns the same slot again.
		/// </summary>
		public void Rew()
		{
			this.readpt--;
		}
	}
	
}

namespace FXKernel
{
	/// <summary>
	/// 型の決まっていない変数に new(x, y) で作る白黒の x×y 画素の入れ物。
	/// </summary>
	public class MonoBitmap
	{
		public bool[,] dots;

		public MonoBitmap(int x, int y)
		{
			dots = new bool[x, y];
		}
	}
}

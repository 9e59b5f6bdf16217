/*
 * Declares an empty public class whose parameterless constructor does nothing.
 */
namespace FXKernel
{
	public class Class1
	{
		public Class1()
		{
		}
	}
}

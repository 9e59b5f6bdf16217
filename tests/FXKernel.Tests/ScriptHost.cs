using System.Collections.Generic;
using System.IO;
using FXKernel;

namespace FXKernel.Tests
{
	// A Kernel joined as a host joins it: standard output collected, then Init.
	public class ScriptHost
	{
		public Kernel k = new Kernel();
		public List<string> output = new List<string>();

		public ScriptHost()
		{
			k.SetDelegateStdOut(s => { output.Add(s); return 0; });
			k.Init();
		}

		public string Run(string command)
		{
			k.cmdExecute(command, true, false);
			return k.resultString;
		}

		public static string WriteScript(string text)
		{
			string file = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".txt");
			File.WriteAllText(file, text);
			return file;
		}
	}
}

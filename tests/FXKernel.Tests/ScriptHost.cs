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

		// Runs each line; the results of the lines that printed or failed
		public List<string> RunAll(params string[] commands)
		{
			List<string> results = new List<string>();
			foreach (string command in commands)
			{
				string result = Run(command);
				if (!string.IsNullOrEmpty(result)) results.Add(result);
			}
			return results;
		}

		public static string TempFile(string extension)
		{
			return Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + extension);
		}

		public static string WriteScript(string text)
		{
			string file = TempFile(".txt");
			File.WriteAllText(file, text);
			return file;
		}
	}
}

using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using FXKernel;
using Xunit;

// A MessageBox on Mono disables the other open windows, and libgdiplus lays out text on one thread at a time:
// the tests run one after another
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace FXKernel.Tests
{
	// A Kernel joined as a host joins it: standard output collected, then Init.
	public class ScriptHost
	{
		public Kernel k = new Kernel();
		public List<string> output = new List<string>();

		public ScriptHost()
		{
			// Output is hooked before Init, so every printed line lands in output.
			k.SetDelegateStdOut(s => { output.Add(s); return 0; });
			k.Init();
		}

		public string Run(string command)
		{
			// resultString holds this command's printed text or error, and is empty when it did
			// neither.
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
				// Empty results are dropped, so the list holds only the lines that printed or
				// failed.
				if (!string.IsNullOrEmpty(result)) results.Add(result);
			}
			return results;
		}

		// Loads, compiles and calls a script on its own thread, as the Kernel shows a compile or run
		// error in a MessageBox: false when it does not end within 10 s
		public bool CompileAndCall(string script, string entry)
		{
			Exception error = null;
			Thread calling = new Thread(() =>
			{
				try
				{
					k.LoadSource(WriteScript(script), 1);
					k.DoCompile(1);
					k.call(entry, true);
				}
				catch (Exception e)
				{
					error = e;
				}
			});
			calling.IsBackground = true;
			calling.Start();
			bool ended = calling.Join(10000);
			// An exception comes back on the test thread. A run still going after 10 s only gives
			// false, and as a background thread it does not keep the process alive.
			if (error != null) throw new Exception("the script failed", error);
			return ended;
		}

		// Runs the action on its own thread and closes each MessageBox that it shows (Mono's MessageBoxForm):
		// the captions of those, once the action ends
		public static List<string> ClosingMessageBoxes(Action action)
		{
			List<string> captions = new List<string>();
			Thread acting = new Thread(() => action());
			acting.IsBackground = true;
			acting.Start();
			// This polls every 100 ms up to 100 times, about 10 s. The captions seen so far are
			// returned even if the action has not ended.
			for (int ix = 0; ix < 100 && !acting.Join(100); ix++)
			{
				// The forms are collected first because closing one changes OpenForms during
				// enumeration.
				List<Form> shown = new List<Form>();
				foreach (Form f in Application.OpenForms)
				{
					// Invoke needs a created handle. A box without one yet is caught on a later
					// pass.
					if (f.GetType().Name == "MessageBoxForm" && f.IsHandleCreated) shown.Add(f);
				}
				foreach (Form f in shown)
				{
					captions.Add(f.Text);
					// Close runs on the form's own thread.
					f.Invoke(new Action(f.Close));
				}
			}
			return captions;
		}

		public static string TempFile(string extension)
		{
			// The random name keeps the tests apart. The files are never deleted.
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

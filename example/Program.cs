// The example host: it stands in for the Windows Forms program that embeds FXKernel.
// It hands the Kernel its delegates, loads and compiles a script file and calls an entry,
// or opens one of the Kernel's windows (--console, --editor script, --browser script).
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;
using FXKernel;

namespace FXKernelExample
{
	public class Program
	{
		// The controls of the host's form, by name ("Main!Text1").
		private static Dictionary<string, string> controls = new Dictionary<string, string>();

		/// <summary>
		/// Windows Forms and the clipboard used by the Kernel's images need a single-threaded
		/// apartment.
		/// </summary>
		[STAThread]
		public static int Main(string[] args)
		{
			// An option other than --console needs a script as its second argument, so "--editor"
			// alone prints usage and exits with 2.
			if (args.Length == 0 || (args[0] != "--console" && args[0].StartsWith("--") && args.Length < 2))
			{
				Console.WriteLine("usage: FXKernelExample script [entry] | --console | --editor script | --browser script");
				return 2;
			}
			Kernel k = new Kernel();
			k.SetDelegateStdOut(s => { Console.WriteLine(s); return 0; });
			k.SetDelegateImgOutput(ShowImage);
			k.SetDelegateControlSetStringValue((name, text) => { controls[name] = text; return 0; });
			k.SetDelegateControlGetStringValue(name => controls.ContainsKey(name) ? controls[name] : "");
			k.SetDelegateControlSetIntegerValue((name, n) => { controls[name] = n.ToString(); return 0; });
			k.SetDelegateControlGetIntegerValue(name => { int n; return controls.ContainsKey(name) && int.TryParse(controls[name], out n) ? n : 0; });
			k.SetDelegateMenuItemAdd((name, caption, funcName) => { Console.WriteLine("menu item added to " + name + ": " + caption + " -> " + funcName); return 0; });
			k.SetDelegateCPUStartEvent(unit => 0);
			k.SetDelegateCPUTermEvent(unit => 0);
			// Init runs only after every delegate above has been handed to the Kernel.
			k.Init();

			if (args[0] == "--console")
			{
				k.ShowConsole();
				return RunWindows();
			}
			// With an option the script is the second argument, otherwise the first; the entry
			// name is then read only in the plain form.
			string script = args[0].StartsWith("--") ? args[1] : args[0];
			if (k.LoadSource(script, 1) != 0)
			{
				Console.WriteLine(k.ErrorMessage);
				return 1;
			}
			k.DoCompile(1);
			if (args[0] == "--editor")
			{
				k.ShowSourceEditor(1);
				return RunWindows();
			}
			if (args[0] == "--browser")
			{
				k.ShowClassBrowser2();
				return RunWindows();
			}
			// With no entry given the entry "run" is called.
			string entry = args.Length > 1 ? args[1] : "run";
			// A result of -1 is reported as an undefined entry and gives exit code 1; any other
			// result exits with 0.
			if (k.call(entry, true) == -1)
			{
				Console.WriteLine("entry '" + entry + "' is not defined in " + script);
				return 1;
			}
			return 0;
		}

		// A picture box of the host: the image is saved as <PictureBoxName>.png.
		private static int ShowImage(Bitmap bmp, string pictureName, string pictureBoxName)
		{
			// Each picture box has one file, so a later image for the same box overwrites the
			// earlier one.
			string file = pictureBoxName + ".png";
			bmp.Save(file, ImageFormat.Png);
			Console.WriteLine("image shown in " + pictureBoxName + ": saved as " + file);
			return 0;
		}

		// The message loop, until the last window closes.
		private static int RunWindows()
		{
			foreach (Form f in Application.OpenForms)
			{
				// Application.Run() without a form never ends by itself, so each form open now
				// ends the loop when the last one closes; forms opened later get no handler.
				f.FormClosed += (s, e) => { if (Application.OpenForms.Count == 0) Application.ExitThread(); };
			}
			Application.Run();
			return 0;
		}
	}
}

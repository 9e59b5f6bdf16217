/*
 * Exercises Kernel's host-facing API: the delegates it calls back, loading source from a file or
 * over HTTP, compiling into numbered areas, calling entries on the same or another thread, and
 * error reporting. Each test makes a fresh ScriptHost, which has already wired standard output and
 * run Init. A test that adds delegates calls Init again once they are set. Runs that may raise a
 * MessageBox are done on a separate thread, so that a blocking dialog becomes a timeout or is
 * closed.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using FXKernel;
using Xunit;

namespace FXKernel.Tests
{
	public class KernelTests
	{
		[Fact]
		public void ScriptReachesEveryHostDelegate()
		{
			ScriptHost host = new ScriptHost();
			Dictionary<string, string> controls = new Dictionary<string, string>();
			List<string> shown = new List<string>();
			List<int> events = new List<int>();
			// Records the picture-box name and the image size each time the kernel outputs an
			// image.
			host.k.SetDelegateImgOutput((bmp, name, box) => { shown.Add(box + " " + bmp.Width + "x" + bmp.Height); return 0; });
			host.k.SetDelegateControlSetStringValue((name, text) => { controls[name] = text; return 0; });
			// The Dictionary throws on a name that was never set, so the script must set Text1 and
			// Num1 before it reads them.
			host.k.SetDelegateControlGetStringValue(name => controls[name]);
			host.k.SetDelegateControlSetIntegerValue((name, n) => { controls[name] = n.ToString(); return 0; });
			host.k.SetDelegateControlGetIntegerValue(name => int.Parse(controls[name]));
			host.k.SetDelegateMenuItemAdd((name, caption, entry) => { controls[name] = caption + "/" + entry; return 0; });
			host.k.SetDelegateCPUStartEvent(unit => { events.Add(1); return 0; });
			host.k.SetDelegateCPUTermEvent(unit => { events.Add(2); return 0; });
			host.k.Init();

			host.Run("img : Bitmap");
			host.Run("img := Bitmap(64, 32)");
			host.Run("img.show(\"PictureBox1\")");
			host.Run("forms(\"Main\").controls(\"Pic2\").showImage(img)");
			host.Run("forms(\"Main\").controls(\"Text1\").setText(\"hi\")");
			host.Run("print(forms(\"Main\").controls(\"Text1\").getText())");
			host.Run("forms(\"Main\").controls(\"Num1\").setInteger(41)");
			host.Run("print(forms(\"Main\").controls(\"Num1\").getInteger() + 1)");
			host.Run("forms(\"Main\").controls(\"Menu1\").addMenu(\"Caption\", \"entry\")");

			// A bare name reaches the delegate unchanged. A forms(...).controls(...) chain arrives
			// as the form name and control name joined by '!'.
			Assert.Equal(new[] { "PictureBox1 64x32", "Main!Pic2 64x32" }, shown);
			// "42" shows that getInteger hands back a number the script can add to.
			Assert.Equal(new[] { "hi", "42" }, host.output);
			Assert.Equal("Caption/entry", controls["Main!Menu1"]);
			// Only the first two events are checked: a start before a termination. Later runs may
			// add more.
			Assert.Equal(new[] { 1, 2 }, events.GetRange(0, 2));
		}

		[Fact]
		public void MissingFileAndUnknownEntryAreReported()
		{
			ScriptHost host = new ScriptHost();
			// A missing file returns 1, and ErrorMessage ends with '-' followed by the path.
			Assert.Equal(1, host.k.LoadSource("/no/such/script.txt", 1));
			Assert.Equal("ファイルがありません。-/no/such/script.txt", host.k.ErrorMessage);
			// Nothing listens on port 1, so Download fails and returns 1.
			host.k.DownloadSite = "http://127.0.0.1:1/";
			Assert.Equal(1, host.k.Download("a.txt", ScriptHost.TempFile("")));

			ScriptHost other = new ScriptHost();
			other.k.LoadSource(ScriptHost.WriteScript("run() : void =\n  print(1)\nend\n"), 1);
			other.k.DoCompile(1);
			// An unknown entry returns -1 at once. getCallEntryName answers "N/A" for an unknown
			// name and an empty string for a known one.
			Assert.Equal(-1, other.k.call("nothere", true));
			Assert.Equal("N/A", other.k.getCallEntryName("nothere"));
			Assert.Equal("", other.k.getCallEntryName("run"));
			Assert.Empty(other.output);
		}

		[Fact]
		public void ARunErrorIsReportedForThatRunOnly()
		{
			ScriptHost host = new ScriptHost();
			host.k.LoadSource(ScriptHost.WriteScript("run() : void =\n  print(\"ok\")\nend\n"), 1);
			host.k.DoCompile(1);
			// This first run fails, so that its error stays on record.
			host.Run("x = 5");
			// Once "x = 5" has run, assigning to x with := fails.
			Assert.Contains("代入先は値が固定されています", host.Run("x := 3"));
			// call shows a MessageBox for an error: on its own thread, an old error coming back fails the test
			int result = -2;
			Thread calling = new Thread(() => result = host.k.call("run", true));
			calling.IsBackground = true;
			calling.Start();
			Assert.True(calling.Join(10000), "call reported an old error");
			// 0 with only "ok" printed means the call ran cleanly, despite the earlier failed
			// assignment.
			Assert.Equal(0, result);
			Assert.Equal(new[] { "ok" }, host.output);
		}

		[Fact]
		public void ACompileErrorLeavesNothingToCall()
		{
			ScriptHost host = new ScriptHost();
			host.k.setSource(1, "run() : void =\n  print(\"before\")\n  print(undefinedName)\nend\n");
			int compiled = 0;
			// The compile error shows exactly one MessageBox, captioned "Initial load", which
			// ClosingMessageBoxes closes.
			Assert.Equal(new[] { "Initial load" }, ScriptHost.ClosingMessageBoxes(() => compiled = host.k.DoCompile(1)));
			Assert.Equal(1, compiled);
			// Even though the text has a run() entry, nothing compiled is callable, and "before"
			// is never printed.
			Assert.Equal(-1, host.k.call("run", true));
			Assert.Empty(host.output);
		}

		[Fact]
		public void CallWithEveryCPUBusyIsAnError()
		{
			ScriptHost host = new ScriptHost();
			// a program in each of the ten areas keeps its CPU
			for (int ix = 0; ix < 10; ix++)
			{
				// Only area 1 defines run; the other nine compile a comment only.
				host.k.setSource(ix, ix == 1 ? "run() : void =\n  print(1)\nend\n" : "(* empty *)");
				host.k.DoCompile(ix);
			}
			int result = 0;
			// With all ten CPUs held, call shows one run-error box and returns -1 without
			// printing.
			Assert.Equal(new[] { "実行エラー" }, ScriptHost.ClosingMessageBoxes(() => result = host.k.call("run", true)));
			Assert.Equal(-1, result);
			Assert.Equal("空いているCPUがありません。", host.k.ErrorMessage);
			Assert.Empty(host.output);
		}

		[Fact]
		public void CallOnItsOwnThreadRunsTheEntry()
		{
			ScriptHost host = new ScriptHost();
			ManualResetEvent done = new ManualResetEvent(false);
			host.k.SetDelegateCPUTermEvent(unit => { done.Set(); return 0; });
			host.k.Init();
			host.k.LoadSource(ScriptHost.WriteScript("run() : void =\n  print(\"from thread\")\nend\n"), 1);
			host.k.DoCompile(1);
			// With false, call returns 0 straight away, and the entry runs elsewhere.
			Assert.Equal(0, host.k.call("run", false));
			// The termination delegate sets the event, so the output is checked only after the run
			// has ended, or after 10 s.
			Assert.True(done.WaitOne(10000));
			Assert.Equal(new[] { "from thread" }, host.output);
		}

		[Fact]
		public void SetSourceThenSaveSourceWritesTheLines()
		{
			ScriptHost host = new ScriptHost();
			string file = ScriptHost.TempFile("");
			// The text mixes \n, \r\n and a lone \r as line breaks, and SaveSource writes each as
			// its own line, keeping the empty one.
			host.k.setSource(3, "n : Integer\nprint(1)\r\n\r\nprint(2)\rlast");
			host.k.SaveSource(file, 3);
			Assert.Equal(new[] { "n : Integer", "print(1)", "", "print(2)", "last" }, File.ReadAllLines(file));
		}

		[Fact]
		public void ExecuteARunsEachCompiledArea()
		{
			ScriptHost host = new ScriptHost();
			host.k.LoadSource(ScriptHost.WriteScript("print(\"one\")\n"), 1);
			host.k.LoadSource(ScriptHost.WriteScript("print(\"two\")\n"), 2);
			host.k.DoCompile(1);
			host.k.DoCompile(2);
			// Both compiled areas run, and area 1 prints before area 2.
			host.k.ExecuteA(1, 0);
			Assert.Equal(new[] { "one", "two" }, host.output);
		}

		[Fact]
		public void SourceLoadsAndDownloadsOverHttp()
		{
			// Binding to port 0 lets the system pick a free port. The port is read, then the probe
			// is closed so HttpListener can take it.
			TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			int port = ((IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();
			string site = "http://127.0.0.1:" + port + "/fsssrc/";
			HttpListener server = new HttpListener();
			server.Prefixes.Add(site);
			server.Start();
			Thread serving = new Thread(() =>
			{
				// The server answers exactly two requests. hello.txt gets a CRLF script with
				// non-ASCII text, and anything else gets "missing".
				for (int ix = 0; ix < 2; ix++)
				{
					HttpListenerContext c = server.GetContext();
					byte[] body = Encoding.UTF8.GetBytes(c.Request.Url.AbsolutePath.EndsWith("hello.txt")
						? "run() : void =\r\n  print(\"over http 八咫烏\")\r\nend\r\n" : "missing");
					c.Response.OutputStream.Write(body, 0, body.Length);
					c.Response.Close();
				}
			});
			serving.Start();
			try
			{
				ScriptHost host = new ScriptHost();
				// LoadSource also accepts a URL. The printed text shows the UTF-8 body was decoded
				// intact.
				Assert.Equal(0, host.k.LoadSource(site + "hello.txt", 1));
				host.k.DoCompile(1);
				host.k.call("run", true);
				Assert.Equal(new[] { "over http 八咫烏" }, host.output);

				host.k.DownloadSite = site;
				string file = ScriptHost.TempFile("");
				// Download asks for DownloadSite plus the name and writes the reply body to the
				// file.
				Assert.Equal(0, host.k.Download("other.txt", file));
				Assert.Equal("missing", File.ReadAllText(file));
			}
			finally
			{
				// Waits at most 10 s for the two requests before the listener stops.
				serving.Join(10000);
				server.Stop();
			}
		}
	}
}

using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;

// Forms, the ini beside the program and the receiver's ports are shared: one test at a time
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace ECompasGPS.Tests
{
	static class Helpers
	{
		/// <summary>
		/// A file beside ECompasGPS.exe with the given extension (ini, log, spt)
		/// </summary>
		public static string BesideProgram(string extension)
		{
			return Path.ChangeExtension(typeof(Form1).Assembly.Location, extension);
		}

		/// <summary>
		/// "$body*XX" with the checksum NMEA gives it
		/// </summary>
		public static string Nmea(string body)
		{
			int cs = 0;
			foreach (char c in body) cs ^= c;
			return "$" + body + "*" + cs.ToString("X2");
		}

		/// <summary>
		/// Runs the form's messages until done() or the timeout
		/// </summary>
		public static bool Pump(Func<bool> done, int seconds)
		{
			DateTime end = DateTime.Now.AddSeconds(seconds);
			while (!done() && DateTime.Now < end)
			{
				Application.DoEvents();
				Thread.Sleep(20);
			}
			return done();
		}

		/// <summary>
		/// A private field of one of the program's forms
		/// </summary>
		public static object Field(object owner, string name)
		{
			return owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);
		}

		/// <summary>
		/// Presses a button of Form1's toolbar as a click does
		/// </summary>
		public static void Press(Form1 form, string button)
		{
			ToolBarButtonClickEventArgs click = new ToolBarButtonClickEventArgs((ToolBarButton)Field(form, button));
			typeof(ToolBar).GetMethod("OnButtonClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(Field(form, "toolBar"), new object[] { click });
		}

		/// <summary>
		/// Whether this process still holds the file open
		/// </summary>
		public static bool IsOpen(string path)
		{
			ProcessStartInfo find = new ProcessStartInfo("find", "-L /proc/" + Process.GetCurrentProcess().Id + "/fd -maxdepth 1 -samefile " + path) { UseShellExecute = false, RedirectStandardOutput = true };
			using (Process process = Process.Start(find))
			{
				string found = process.StandardOutput.ReadToEnd();
				process.WaitForExit();
				return found.Length > 0;
			}
		}

		public static Process Start(string program, string arguments)
		{
			return Process.Start(new ProcessStartInfo(program, arguments) { UseShellExecute = false });
		}

		public static void End(Process process)
		{
			if (!process.HasExited) process.Kill();
			process.WaitForExit();
		}
	}

	/// <summary>
	/// A receiver stand-in: socat joins two ptys, the program opens A, NMEA written to B arrives
	/// </summary>
	sealed class PtyPair : IDisposable
	{
		public readonly string A;
		public readonly string B;
		private readonly Process socat;

		public PtyPair(string a)
		{
			A = a;
			B = Path.Combine(Path.GetTempPath(), "ecgps-" + Guid.NewGuid().ToString("N"));
			socat = Helpers.Start("socat", "pty,raw,echo=0,link=" + A + " pty,raw,echo=0,link=" + B);
			for (int i = 0; i < 100 && !(File.Exists(A) && File.Exists(B)); i++) Thread.Sleep(50);
		}

		public PtyPair() : this(Path.Combine(Path.GetTempPath(), "ecgps-" + Guid.NewGuid().ToString("N")))
		{
		}

		public void Write(params string[] bodies)
		{
			using (FileStream b = new FileStream(B, FileMode.Open, FileAccess.Write, FileShare.ReadWrite))
			{
				foreach (string body in bodies)
				{
					byte[] line = Encoding.ASCII.GetBytes(Helpers.Nmea(body) + "\r\n");
					b.Write(line, 0, line.Length);
				}
			}
		}

		public void Dispose()
		{
			Helpers.End(socat);
			File.Delete(A);
			File.Delete(B);
		}
	}
}

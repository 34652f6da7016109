using System;
using System.IO;

namespace Valvilio
{
	/// <summary>
	/// Thread-safe log. Each line goes to the console, to valvilio_&lt;date&gt;_&lt;time&gt;_&lt;pid&gt;.log
	/// next to the executable (opened on the first write; Program.CleanupLogFiles deletes old ones)
	/// and to the game window's log list.
	/// Messages below LogLevel are dropped.
	/// </summary>
	public static class Log
	{
		/// <summary>
		/// In increasing severity; the loglevel combo lists them in this order.
		/// </summary>
		public enum Type { Info, Warning, Error }
		public static Type LogLevel = Type.Info;

		static readonly object sync = new object();
		static StreamWriter writer;
		static bool fileFailed;

		public static void Error(string s) { Write(Type.Error, s); }
		public static void Error(Exception e) { Write(Type.Error, e == null ? "(null exception)" : e.ToString()); }
		public static void Warning(string s) { Write(Type.Warning, s); }
		public static void Warning(Exception e) { Write(Type.Warning, e == null ? "(null exception)" : e.ToString()); }
		public static void Info(string s) { Write(Type.Info, s); }

		static void Write(Type type, string s)
		{
			if (type < LogLevel)
				return;
			string line = DateTime.Now.ToString("HH:mm:ss.fff") + " [" + type + "] " + s;
			lock (sync)
			{
				try { Console.WriteLine(line); } catch { }
				if (writer == null && !fileFailed)
				{
					try
					{
						string dir = Path.GetDirectoryName(typeof(Log).Assembly.Location);
						string name = "valvilio_" + DateTime.Now.ToString("yyyyMMdd_HHmmss") + "_" + System.Diagnostics.Process.GetCurrentProcess().Id + ".log";
						writer = new StreamWriter(Path.Combine(dir, name), true) { AutoFlush = true };
					}
					catch
					{
						fileFailed = true;
					}
				}
				if (writer != null)
				{
					try { writer.WriteLine(line); } catch { }
				}
			}
			ToLogList(line);
		}

		/// <summary>
		/// Adds the line to the game window's log list (Main tab), on the window's own thread.
		/// </summary>
		static void ToLogList(string line)
		{
			System.Windows.Forms.ListBox list = Program.MainForm?.loglist;
			if (list == null || list.IsDisposed || !list.IsHandleCreated)
				return;
			try
			{
				list.BeginInvoke((Action)delegate { list.Items.Add(line); });
			}
			catch (InvalidOperationException) { }
		}
	}
}

using System;
using System.Diagnostics;
using System.IO;

namespace Galvilix.Utility
{
	/// <summary>
	/// Writes to &lt;path&gt;-&lt;yyyy-MM-dd&gt;.log and moves on to a new file when the day changes.
	/// </summary>
	public class RollingTextWriterTraceListener : TextWriterTraceListener
	{
		private string mBasePath;
		private DateTime mDay;

		public RollingTextWriterTraceListener(string basePath)
		{
			mBasePath = basePath;
			Open(DateTime.Now);
		}

		/// <summary>
		/// The name of the file a log named baseName writes to on the given day.
		/// </summary>
		public static string CurrentLogFileName(string baseName, DateTime date)
		{
			return string.Format("{0}-{1:yyyy-MM-dd}.log", baseName, date);
		}

		private void Open(DateTime now)
		{
			mDay = now.Date;
			string dir = Path.GetDirectoryName(mBasePath);
			if (!Directory.Exists(dir))
				Directory.CreateDirectory(dir);
			if (Writer != null)
				Writer.Close();
			StreamWriter writer = new StreamWriter(Path.Combine(dir, CurrentLogFileName(Path.GetFileName(mBasePath), now)), true);
			writer.AutoFlush = true;
			Writer = writer;
		}

		public override void Write(string message)
		{
			lock (this)
			{
				if (DateTime.Now.Date != mDay)
					Open(DateTime.Now);
				base.Write(message);
			}
		}

		public override void WriteLine(string message)
		{
			lock (this)
			{
				if (DateTime.Now.Date != mDay)
					Open(DateTime.Now);
				base.WriteLine(message);
			}
		}
	}
}

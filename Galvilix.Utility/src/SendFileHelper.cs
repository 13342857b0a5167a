using System;
using System.Configuration;
using System.IO;

namespace Galvilix.Utility
{
	/// <summary>
	/// Sends the product's log files to technical support: one report to the bug tracker
	/// (ErrorReportURL) that carries the end of each log.
	/// </summary>
	public class SendFileHelper
	{
		// The tail of each log that goes into the report.
		private const int MaxLogBytes = 64 * 1024;

		private SendFileHelper()
		{
		}

		public static void SendLogFile()
		{
			ErrorReport report = new ErrorReport("Log files");
			report.PostUrl = ConfigurationManager.AppSettings["ErrorReportURL"];
			report.UserDescription = "Log files of " + Environment.MachineName;
			report.ForceNewBug = true;
			if (Directory.Exists(ConfigManager.Instance.LogDir))
			{
				foreach (string log in Directory.GetFiles(ConfigManager.Instance.LogDir, "*.log"))
				{
					report.AddInfo(Path.GetFileName(log), ReadTail(log));
				}
			}
			DBG.INFO("SendFileHelper::SendLogFile() - Sending the log files to " + report.PostUrl);
			report.Submit();
		}

		private static string ReadTail(string path)
		{
			// Shared read: the program's own listener keeps its log open.
			using (FileStream stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
			{
				if (stream.Length > MaxLogBytes)
				{
					stream.Seek(-MaxLogBytes, SeekOrigin.End);
				}
				return new StreamReader(stream).ReadToEnd();
			}
		}
	}
}

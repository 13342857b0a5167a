using System;
using System.IO;

using Galvilix.EvriMex;
using Galvilix.Utility;

namespace Galvilix.BMU.BusinessLogic
{
	/// <summary>
	/// Walks a folder and reports each file that a plan's rules take (Match, with the RuleMatch[]
	/// as Context), so the engine controller hands it to those plans.
	/// </summary>
	public class VerifyLogic
	{
		private VerifyLogic()
		{
		}

		/// <summary>
		/// Files of every plan under path.
		/// </summary>
		public static void Verify(AsyncCommand command, string path)
		{
			Verify(command, path, Guid.Empty);
		}

		/// <summary>
		/// Files under path that the rules of the plan jobId take (Guid.Empty: of every plan).
		/// Stops with CancelledException when the command is cancelled.
		/// </summary>
		public static void Verify(AsyncCommand command, string path, Guid jobId)
		{
			string[] files;
			string[] folders;
			try
			{
				files = Directory.GetFiles(path);
				folders = Directory.GetDirectories(path);
			}
			catch (Exception e)
			{
				DBG.WARNING("VerifyLogic::Verify() - cannot read " + path + ": " + e.Message);
				return;
			}
			foreach (string file in files)
			{
				if (command.Cancelled)
				{
					throw new CancelledException("Cancelled by user");
				}
				command.WaitOnPause();
				RuleMatch[] matches = RuleMatcher.RulesMatching(file, jobId);
				if (matches.Length > 0)
				{
					ProgressEventArgs args = new ProgressEventArgs(file, 0, ProgressEventArgs.EventType.Match);
					args.Context = matches;
					command.ReportProgress(args);
				}
			}
			foreach (string folder in folders)
			{
				// A linked folder (a junction; a symbolic link here, such as /proc/<pid>/root) is
				// not followed: it can lead back up the tree. A folder gone meanwhile is skipped too.
				if ((new DirectoryInfo(folder).Attributes & FileAttributes.ReparsePoint) == 0)
				{
					Verify(command, folder, jobId);
				}
			}
		}
	}
}

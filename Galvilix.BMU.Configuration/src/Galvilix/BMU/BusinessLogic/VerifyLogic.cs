using System;
using System.IO;

using Galvilix.EvriMex;
using Galvilix.EvriMex.Utility;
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
				// The blacklist's files are no plan's, as for the watcher and the backup scan.
				if (Blacklist.Instance.IsBlacklisted(file))
					continue;
				RuleMatch[] matches = RuleMatcher.RulesMatching(file, jobId);
				// A file gone meanwhile (the listing's own handle in /proc/<pid>/fdinfo) is not
				// reported: the matcher takes a path with no file and no extension for a folder,
				// which no file type holds.
				if (matches.Length > 0 && File.Exists(file))
				{
					ProgressEventArgs args = new ProgressEventArgs(file, 0, ProgressEventArgs.EventType.Match);
					args.Context = matches;
					command.ReportProgress(args);
				}
			}
			foreach (string folder in folders)
			{
				// A linked folder (a junction; a symbolic link here, such as /proc/<pid>/root) is
				// not followed: it can lead back up the tree. A folder gone meanwhile is skipped too,
				// and so is one the blacklist names (/proc, /sys, /dev here).
				if ((new DirectoryInfo(folder).Attributes & FileAttributes.ReparsePoint) == 0 && !Blacklist.Instance.IsBlacklisted(folder))
				{
					Verify(command, folder, jobId);
				}
			}
		}
	}
}

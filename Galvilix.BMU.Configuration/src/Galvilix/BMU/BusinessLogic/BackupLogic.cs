/*
 * Turns files matched by processing rules into Messages on a message queue. The public Backup
 * overloads start from the rules' own paths, from a PathSpec collection or from one path, and
 * DoBackup sends each file to BackupFile and each directory to BackupDirectory, which recurses
 * into its entries. BackupFile checks the blacklist and the rules and calls ProcessFile, which
 * splits .pst files and the RSS file into per-folder messages. A BackupCommand, when given,
 * receives progress, is polled for pause and cancel before each file, and always gets a final Done
 * or Cancelled report.
 */
using System;
using System.Collections;
using System.Configuration;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Resources;
using System.Threading;

using Microsoft.Win32;

using Galvilix.EvriMex;
using Galvilix.EvriMex.DataAccess;
using Galvilix.EvriMex.MessageQueue;
using Galvilix.EvriMex.Utility;
using Galvilix.Utility;

namespace Galvilix.BMU.BusinessLogic
{
	public class BackupLogic
	{
		/// <summary>
		/// Compared with the upper-cased rule ID in HandleOutlookItems, so IDs stored in lower case
		/// still match.
		/// </summary>
		private const string EmailRule = "79E5B59F-E2CB-4A70-919E-30BE4999A449";
		private const string CalendarContactsTasksRule = "73C40A35-1431-4A67-9A6A-177EE099444F";

		private BackupLogic()
		{
			Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo(System.Configuration.ConfigurationSettings.AppSettings["CurrentUICulture"]);
		}

		private ResourceManager resourcesReportProgress = new ResourceManager("Galvilix.BMU.ReportProgress", Assembly.GetExecutingAssembly());

		private CultureInfo ci = new CultureInfo(ConfigurationSettings.AppSettings["CurrentCulture"]);
		
		/// <summary>
		/// Any exception, including the CancelledException thrown by BackupFile, is logged and
		/// swallowed here; the finally block then reports 100 percent as Cancelled if the command
		/// was cancelled and as Done otherwise, which BackupCommand.DoCommand relies on. The other
		/// two overloads wrap up the same way, and a null command gets no report.
		/// </summary>
		public static void Backup(BackupCommand command, ProcessingRules rules, IMessageQueue messageQ)
		{
			ResourceManager resourcesReportProgress = new ResourceManager("Galvilix.BMU.ReportProgress", Assembly.GetExecutingAssembly());

			try
			{
				DoBackup(command, rules, messageQ);
			}
			catch(Exception e)
			{
				DBG.ERROR(e.ToString());
			}
			finally
			{
				if (command != null)
					if (command.Cancelled)
						command.ReportProgress(resourcesReportProgress.GetString("Cancelled.Text"), 100, (int)BackupCommand.MessageTypes.Cancelled);
					else
						command.ReportProgress(resourcesReportProgress.GetString("Done.Text"), 100, (int)BackupCommand.MessageTypes.Done);
			}

		}

		private static void DoBackup(BackupCommand command, ProcessingRules rules, IMessageQueue messageQ)
		{
			DoBackup(command, ProcessingRulesHelper.PathsForRules(rules, true), rules, messageQ);
		}

		/// <summary>
		/// DoBackup's foreach casts every element, so the collection must hold only PathSpec items.
		/// </summary>
		public static void Backup(BackupCommand command, ICollection paths, ProcessingRules rules, IMessageQueue messageQ)
		{
			ResourceManager resourcesReportProgress = new ResourceManager("Galvilix.BMU.ReportProgress", Assembly.GetExecutingAssembly());

			try
			{
				DoBackup(command, paths, rules, messageQ);
			}
			catch(Exception e)
			{
				DBG.ERROR(e.ToString());
			}
			finally
			{
				if (command != null)
					if (command.Cancelled)
						command.ReportProgress(resourcesReportProgress.GetString("Cancelled.Text"), 100, (int)BackupCommand.MessageTypes.Cancelled);
					else
						command.ReportProgress(resourcesReportProgress.GetString("Done.Text"), 100, (int)BackupCommand.MessageTypes.Done);
			}
		}

		/// <summary>
		/// Paths run in collection order; an exception escaping one path, such as
		/// CancelledException, stops the remaining ones.
		/// </summary>
		private static void DoBackup(BackupCommand command, ICollection paths, ProcessingRules rules, IMessageQueue messageQ)
		{
			foreach(PathSpec item in paths)
			{
				DoBackup(command, item.Path, rules, messageQ);
			}
		}

		public static void Backup(BackupCommand command, string item, ProcessingRules rules, IMessageQueue messageQ)
		{
			ResourceManager resourcesReportProgress = new ResourceManager("Galvilix.BMU.ReportProgress", Assembly.GetExecutingAssembly());

			try
			{
				DoBackup(command, item, rules, messageQ);
			}
			catch(Exception e)
			{
				DBG.ERROR(e.ToString());
			}
			finally
			{
				if (command != null)
					if (command.Cancelled)
						command.ReportProgress(resourcesReportProgress.GetString("Cancelled.Text"), 100, (int)BackupCommand.MessageTypes.Cancelled);
					else
						command.ReportProgress(resourcesReportProgress.GetString("Done.Text"), 100, (int)BackupCommand.MessageTypes.Done);
			}
		}

		/// <summary>
		/// A path that is neither a file nor a directory is only logged, so the calling overload
		/// still reports Done.
		/// </summary>
		private static void DoBackup(BackupCommand command, string item, ProcessingRules rules, IMessageQueue messageQ)
		{
			if (File.Exists(item))
			{
				BackupFile(item, rules, messageQ, command);
			}
			else if (Directory.Exists(item))
			{
				BackupDirectory(item, rules, messageQ, command);
			}
			else
			{
				DBG.ERROR("Backup called on non-existent item: " + item);
			}
		}

		/// <summary>
		/// True while the current time in DateTime ticks is before the BackOffUntil registry value;
		/// an absent value defaults to 0, meaning no back-off. Any failure while reading, such as a
		/// missing key, is logged and counts as not backed off.
		/// </summary>
		private static bool IsBackedOff()
		{
			try
			{
				long backoff = 0;
				using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"Software\Galvilix\Gartelix\CurrentVersion"))
				{
					backoff = Convert.ToInt64(key.GetValue("BackOffUntil", 0));
					key.Close();
				}
				return (DateTime.Now.Ticks < backoff);
			}
			catch(Exception e)
			{
				DBG.ERROR(e.ToString());
				return false;
			}
		}

		/// <summary>
		/// Returns false when no rule matches, a matching rule excludes the directory, it is
		/// blacklisted or an error occurs; CancelledException is rethrown so a cancel unwinds the
		/// whole recursion.
		/// </summary>
		private static bool BackupDirectory(string path, ProcessingRules rules, IMessageQueue backupQ, BackupCommand command)
		{
			ResourceManager resourcesReportProgress = new ResourceManager("Galvilix.BMU.ReportProgress", Assembly.GetExecutingAssembly());

			Trace.Assert(rules != null);
			try
			{
				// Waits 3 seconds once per directory while backed off; it does not loop until the
				// back-off ends.
				if (IsBackedOff())
					Thread.Sleep(3000);
				DBG.VERBOSE("Processing " + path);
				CultureInfo ci;
				if (command != null)
				{
					ci = new CultureInfo(ConfigurationSettings.AppSettings["CurrentCulture"]);
					Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo(System.Configuration.ConfigurationSettings.AppSettings["CurrentUICulture"]);
					command.ReportProgress(String.Format(resourcesReportProgress.GetString("Scanning.Text"), path), 0, (int)BackupCommand.MessageTypes.Processing);
				}
				// See if there are any rules for this directory...
				ProcessingRules.ProcessingRuleRow[] thisDirMatches = ProcessingRulesHelper.MatchRules(rules, path, false);

				if (thisDirMatches.Length == 0)
				{
					// No rules found that match this directory.
					DBG.VERBOSE("No rules found that match path: " + path);
					return false;
				}
				// One Exclude among the matches skips the whole subtree; the blacklist test sits
				// inside this loop, so it is reached only once at least one rule matched.
				foreach(ProcessingRules.ProcessingRuleRow rule in thisDirMatches)
				{
					if (0 == string.Compare(rule.Action, "Exclude", true, CultureInfo.InvariantCulture))
					{
						// This directory is excluded.
						DBG.VERBOSE(string.Format("Excluded by rule {0}: {1}", rule.ID, path));
						return false;
					}
					if (Blacklist.Instance.IsBlacklisted(path))
					{
						DBG.VERBOSE("Skipping (blacklisted): " + path);
						return false;
					}
				}

				string[] children = Directory.GetFileSystemEntries(path);
				string tag;
				foreach(string child in children)
				{
					try
					{
						if (Directory.Exists(child))
						{
							// Subdirectories get a trailing separator before recursing, e.g.
							// C:\data\sub becomes C:\data\sub\.
							tag = child.EndsWith(@"\") ? child : child + Path.DirectorySeparatorChar;
							BackupDirectory(tag, rules, backupQ, command);
						}
						else if (File.Exists(child))
						{
							BackupFile(child, rules, backupQ, command);
						}
					}
					catch(PathTooLongException)
					{
						// Only PathTooLongException is handled per entry; any other exception from
						// a file entry is logged by the outer handler and skips the remaining
						// entries of this directory.
						DBG.ERROR("Path too long.  Skipping: " + child);
					}
				}
			}
			catch(CancelledException)
			{
				throw;
			}
			catch(ObjectDisposedException e)
			{
				DBG.ERROR(e.ToString());
				return false;
			}
			catch(Exception e)
			{
				DBG.ERROR(e.ToString());
				return false;
			}
			return true;
		}

		/// <summary>
		/// Returns false when blacklisted, unmatched, excluded or failed; a file skipped for its
		/// attributes still returns true.
		/// </summary>
		private static bool BackupFile(string path, ProcessingRules rules, IMessageQueue backupQ, BackupCommand command)
		{
			Trace.Assert(rules != null);
			if (command != null)
			{
				// WaitOnPause blocks while paused, and the cancel check follows it so a cancel
				// made during the pause is seen before any work on the file.
				command.WaitOnPause();
				if (command.Cancelled)
				{
					DBG.INFO("Command was cancelled.  Bailing out.");
					throw new CancelledException("Cancelled by user");
				}
			}
			if (Blacklist.Instance.IsBlacklisted(path))
			{
				DBG.VERBOSE("Skipping (blacklisted): " + path);
				return false;
			}
			if (IsBackedOff())
				Thread.Sleep(3000);
			ProcessingRules.ProcessingRuleRow[] thisDirMatches = ProcessingRulesHelper.MatchRules(rules, path, true);
			if (thisDirMatches.Length == 0)
			{
				DBG.VERBOSE(string.Format("No match rule for {0} file", path));
				return false;
			}
			// A file matched by two non-excluding rules is queued once per rule; an Exclude ends
			// the loop, but rules ahead of it have already queued the file.
			foreach(ProcessingRules.ProcessingRuleRow rule in thisDirMatches)
			{
				ResourceManager resourcesReportProgress = new ResourceManager("Galvilix.BMU.ReportProgress", Assembly.GetExecutingAssembly());
				CultureInfo ci= new CultureInfo(ConfigurationSettings.AppSettings["CurrentCulture"]);
				if (0 == string.Compare(rule.Action, "Exclude", true, ci))
				{
					DBG.VERBOSE(string.Format("Excluded by rule {0}: {1}", rule.ID, path));
					return false;
				}
				try
				{
					FileInfo fi = new FileInfo(path);
					// Files with any attribute bit of the 0x106 mask set are skipped.
					if (0 == ((int)fi.Attributes & 0x106))
						ProcessFile(rule, fi, backupQ);
					else
						DBG.VERBOSE("Skipping " + path);
				}
				catch(Exception e)
				{
					// Errors, including queue failures, are reported as Error at 0 percent with
					// the exception text appended, and they stop the remaining rules for this
					// file.
					DBG.ERROR(e.ToString());
					if (command != null)
						command.ReportProgress(resourcesReportProgress.GetString("ErrorMsg.Text") + e.Message, 0, (int)BackupCommand.MessageTypes.Error);
					return false;
				}
			}
			return true;
		}

        /// <summary>
        /// Routes on the lower-cased path, so .PST matches too: .pst files go to
        /// HandleOutlookItems, files ending in the RSS file name to HandleRssItems, and all others
        /// straight onto the queue.
        /// </summary>
        public static void ProcessFile(ProcessingRules.ProcessingRuleRow rule, FileInfo info, IMessageQueue backupQ)
		{
			Message msg = new Message();
			msg.Path = info.FullName;
			msg.Name = info.Name;
			msg.Size = (ulong)info.Length;
			msg.Type = Message.MessageTypes.Processing;
			msg.Provider = new Guid(rule.ProviderID);
			msg.Rule = new Guid(rule.ID);
			// backup processing of PST file types.
			if (msg.Path.ToLower().EndsWith(".pst"))
			{
				HandleOutlookItems(rule, backupQ, msg);
			}
			else if (msg.Path.ToLower().EndsWith("gartelix.rss"))
			{
				HandleRssItems(rule, backupQ, msg);
			}
			else
			{
				// Keyed by full path and rule ID, e.g. C:\docs\a.txt with rule ID R gives
				// C:\docs\a.txt:R, so one file under two rules gets two keys.
				backupQ.Enqueue(msg, String.Format("{0}:{1}", info.FullName, rule.ID));
			}
		}

		/// <summary>
		/// EmailRule yields one Inbox message and CalendarContactsTasksRule yields four, for
		/// Calendar, Contacts, Tasks and Notes; each is a clone whose path is a URI built from the
		/// file path plus the folder name, with a fresh MessageID, size 0 and AdditionalInfo set to
		/// updated.
		/// </summary>
		private static void HandleOutlookItems(ProcessingRules.ProcessingRuleRow rule, IMessageQueue backupQ, Message msg)
		{
			switch(rule.ID.ToString().ToUpper())
			{
				case EmailRule:
				{
					Message emailMsg = (Message)msg.Clone();
					UriBuilder builder = new UriBuilder();
					builder.Scheme="Outlook";
					builder.Host = null;
					builder.Path=string.Format("{0}/{1}", msg.Path, "Inbox");
					emailMsg.Path = builder.ToString();
					emailMsg.MessageID = Guid.NewGuid();
					emailMsg.Name = string.Format("{0} in {1}", "Email", msg.Path);
					emailMsg.Size = 0;
					emailMsg.AdditionalInfo = "updated";
					backupQ.Enqueue(emailMsg, String.Format("{0}:{1}", emailMsg.Path, rule.ID));
					break;
				}

				case CalendarContactsTasksRule:
				{
					UriBuilder builder = new UriBuilder();
					builder.Scheme="Outlook";
					builder.Host = null;

					Message calendarMsg = (Message)msg.Clone();
					builder.Path=string.Format("{0}/{1}", msg.Path, "Calendar");
					calendarMsg.Path = builder.ToString();
					calendarMsg.MessageID = Guid.NewGuid();
					calendarMsg.Name = string.Format("{0} in {1}", "Calendar", msg.Path);
					calendarMsg.Size = 0;
					calendarMsg.AdditionalInfo = "updated";
					backupQ.Enqueue(calendarMsg, String.Format("{0}:{1}", calendarMsg.Path, rule.ID));

					Message ContactMsg = (Message)msg.Clone();
					builder.Path=string.Format("{0}/{1}", msg.Path, "Contacts");
					ContactMsg.Path = builder.ToString();
					ContactMsg.MessageID = Guid.NewGuid();
					ContactMsg.Name = string.Format("{0} in {1}", "Contacts", msg.Path);
					ContactMsg.Size = 0;
					ContactMsg.AdditionalInfo = "updated";
					backupQ.Enqueue(ContactMsg, String.Format("{0}:{1}", ContactMsg.Path, rule.ID));

					Message TaskMsg = (Message)msg.Clone();
					builder.Path=string.Format("{0}/{1}", msg.Path, "Tasks");
					TaskMsg.Path = builder.ToString();
					TaskMsg.MessageID = Guid.NewGuid();
					TaskMsg.Name = string.Format("{0} in {1}", "Tasks", msg.Path);
					TaskMsg.Size = 0;
					TaskMsg.AdditionalInfo = "updated";
					backupQ.Enqueue(TaskMsg, String.Format("{0}:{1}", TaskMsg.Path, rule.ID));

					Message NotesMsg = (Message)msg.Clone();
					builder.Path=string.Format("{0}/{1}", msg.Path, "Notes");
					NotesMsg.Path = builder.ToString();
					NotesMsg.MessageID = Guid.NewGuid();
					NotesMsg.Name = string.Format("{0} in {1}", "Notes", msg.Path);
					NotesMsg.Size = 0;
					NotesMsg.AdditionalInfo = "updated";
					backupQ.Enqueue(NotesMsg, String.Format("{0}:{1}", NotesMsg.Path, rule.ID));
					break;
				}
				default:
				{
					// Other rules queue the file message unchanged, keyed by file name rather than
					// full path.
					backupQ.Enqueue(msg, String.Format("{0}:{1}", msg.Name, rule.ID));
					break;
				}
			}
		}

		/// <summary>
		/// The one listed rule ID yields a single RSS-scheme message for the RSS News folder, and
		/// unlike the .pst messages the clone keeps its MessageID; other rules queue the file
		/// message keyed by name.
		/// </summary>
		private static void HandleRssItems(ProcessingRules.ProcessingRuleRow rule, IMessageQueue backupQ, Message msg)
		{
			switch(rule.ID.ToString().ToUpper())
			{
				case "82DFDF34-B909-46D9-A24F-2977D3F4D4A7":
				{
					Message emailMsg = (Message)msg.Clone();
					UriBuilder builder = new UriBuilder();
					builder.Scheme="RSS";
					builder.Host = null;
					builder.Path=string.Format("{0}/{1}", msg.Path, "RSS News");
					emailMsg.Path = builder.ToString();
					emailMsg.Name = string.Format("{0} in {1}", "RSS", msg.Path);
					emailMsg.Size = 0;
					emailMsg.AdditionalInfo = "updated";
					backupQ.Enqueue(emailMsg, String.Format("{0}:{1}", emailMsg.Path, rule.ID));
					break;
				}

				default:
				{
					backupQ.Enqueue(msg, String.Format("{0}:{1}", msg.Name, rule.ID));
					break;
				}
			}
		}
	}
}

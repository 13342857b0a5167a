/*
 * Runs one filesystem tally command per search path and rolls the progress of those commands up
 * into per-tag totals on quick-pick list items. AddTagTally creates a path's command the first
 * time that path is seen and links the tag to it, so one path can serve several tags and one tag
 * can span several paths. StartTally then starts idle commands and hooks their events. Notify
 * merges each command's latest figures into the tag's item. Completed and Cancelled strike
 * finished paths off each tag's pending list and clear the item's busy flags once no paths remain.
 */
using System;
using System.Collections;
using Galvilix.Utility;

namespace Galvilix.EvriMex.Utility
{
	public class FSTagTallyManager
	{
		/// <summary>
		/// Keyed by search path; holds at most one command per path, created by the two-argument
		/// AddTagTally.
		/// </summary>
		private Hashtable mTagTallyCommands;
		private Hashtable mTagQuickPicks;
		/// <summary>
		/// Maps each tag to the list of paths still being tallied for it; paths are removed as
		/// their commands finish.
		/// </summary>
		private Hashtable mTagPaths;

		/// <summary>
		/// Maps each tag to a table of tally results, keyed by the command that raised Notify.
		/// </summary>
		private Hashtable mTagTallyInfo;

		public FSTagTallyManager()
		{
			mTagTallyCommands = new Hashtable();
			mTagQuickPicks = new Hashtable();
			mTagPaths = new Hashtable();
			mTagTallyInfo = new Hashtable();
		}

		public void AddTagTally(String path, Galvilix.EvriMex.UI.QuickPickListView listView, Galvilix.EvriMex.UI.QuickPickListViewItem item, String tag)
		{
			this.AddTagTally(path, listView);
			this.AddTagToPath(path, tag, item);

			mTagQuickPicks[tag] = item;

			// Each call replaces the tag's collected per-command results with an empty table.
			mTagTallyInfo[tag] = new Hashtable();
		}

		public void AddTagTally(String path, Galvilix.EvriMex.UI.QuickPickListView listView)
		{
			if(mTagTallyCommands[path] == null)
			{
				mTagTallyCommands[path] = new FSTagTallyCommand(listView, new Hashtable(), path, true);
			}
		}

		public void AddTagToPath(String path, String tag, Galvilix.EvriMex.UI.QuickPickListViewItem item)
		{
			// Does nothing when no command exists for the path, so AddTagTally must run first.
			if(mTagTallyCommands[path] != null)
			{
				((FSTagTallyCommand)mTagTallyCommands[path]).AddTag(tag, item);
				if(mTagPaths[tag] == null)
					mTagPaths[tag] = new ArrayList();
				((ArrayList) mTagPaths[tag]).Add(path);
			}
		}

		public void StartTally()
		{
			foreach(DictionaryEntry de in mTagTallyCommands)
			{
				FSTagTallyCommand tally = (FSTagTallyCommand) de.Value;
				// A command that is still running is not started again but is flagged to restart.
				if(tally.IsDone || !tally.IsRunning)
				{
					tally.Notify += new FSTagTallyCommand.TagTallyProgressEventHandler(TallyCommand_Notify);
					tally.Completed += new EventHandler(TallyCommand_Completed);
					tally.Cancelled += new EventHandler(TallyCommand_Cancelled);
					tally.Start();
				}
				else
				{
					tally.RestartRequested = true;
				}
			}
		}

		public void CancelTally(String tag)
		{
			foreach(DictionaryEntry de in mTagTallyCommands)
			{
				FSTagTallyCommand tally = (FSTagTallyCommand) de.Value;
				tally.RemoveTag(tag);
			}
		}

		public void CancelTally()
		{
			foreach(DictionaryEntry de in mTagTallyCommands)
			{
				FSTagTallyCommand tally = (FSTagTallyCommand) de.Value;
				lock(this)
				{
					DBG.VERBOSE("FSTagTallyManager::CancelTally() - Tally Command cancelled");
				}
			}

			foreach(DictionaryEntry de in mTagQuickPicks)
			{
				((Galvilix.EvriMex.UI.QuickPickListViewItem) de.Value).Tallying = false;
				((Galvilix.EvriMex.UI.QuickPickListViewItem) de.Value).TagUpdating = false;
			}
		}

		/// <summary>
		/// The item's Text is used as the tag key, so it must match the tag used at registration;
		/// otherwise the lookup yields null and the assignment throws. Storing by sender means a
		/// repeat notification replaces that command's figures instead of adding to them, and the
		/// total is rebuilt from every command each time.
		/// </summary>
		private void TallyCommand_Notify(Object sender, FSTagTallyCommand.TagTallyProgressEventArgs args)
		{
			((Hashtable) mTagTallyInfo[args.TagItem.Text])[sender] = args.Tally;
			Galvilix.Utility.FSTally2Info fsTally2Info = new Galvilix.Utility.FSTally2Info();

			foreach(DictionaryEntry de in ((Hashtable) mTagTallyInfo[args.TagItem.Text]))
			{
				fsTally2Info.Add(((Galvilix.Utility.FSTally2Info)de.Value).TotalFiles, ((Galvilix.Utility.FSTally2Info)de.Value).TotalBytes);
			}
			args.TagItem.UpdateTotals(fsTally2Info);
		}

		private void TallyCommand_Completed(Object sender, EventArgs e)
		{
			foreach(DictionaryEntry de in mTagTallyCommands)
			{
				FSTagTallyCommand tally = (FSTagTallyCommand) de.Value;
				// Every finished command is rescanned, not only the sender. Example: a tag on
				// paths A and B; when A finishes the list is [B] and the flags stay set; when B
				// finishes the list empties and the item's flags are cleared.
				if(tally.IsDone)
				{
					foreach(DictionaryEntry pde in mTagPaths)
					{
						if(((ArrayList) pde.Value).Contains(tally.SearchPath))
						{
							((ArrayList) pde.Value).Remove(tally.SearchPath);
							if(((ArrayList) pde.Value).Count == 0)
							{
								((Galvilix.EvriMex.UI.QuickPickListViewItem) mTagQuickPicks[(String)pde.Key]).Tallying = false;
								((Galvilix.EvriMex.UI.QuickPickListViewItem) mTagQuickPicks[(String)pde.Key]).TagUpdating = false;
							}
						}
					}
				}
			}
		}

		private void TallyCommand_Cancelled(Object sender, EventArgs e)
		{
			foreach(DictionaryEntry de in mTagTallyCommands)
			{
				FSTagTallyCommand tally = (FSTagTallyCommand) de.Value;
				// Same bookkeeping as on completion, applied only to commands that report IsDone.
				if(tally.IsDone)
				{
					foreach(DictionaryEntry pde in mTagPaths)
					{
						if(((ArrayList) pde.Value).Contains(tally.SearchPath))
						{
							((ArrayList) pde.Value).Remove(tally.SearchPath);
							if(((ArrayList) pde.Value).Count == 0)
							{
								((Galvilix.EvriMex.UI.QuickPickListViewItem) mTagQuickPicks[(String)pde.Key]).Tallying = false;
								((Galvilix.EvriMex.UI.QuickPickListViewItem) mTagQuickPicks[(String)pde.Key]).TagUpdating = false;
							}
						}
					}
				}
			}
		}
	}
}

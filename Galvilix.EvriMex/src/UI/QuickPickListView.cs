using System;
using System.Collections;
using System.Configuration;
using System.Drawing;
using System.Windows.Forms;
using Galvilix.Utility;
using Galvilix.EvriMex.DataAccess;
using Galvilix.EvriMex.Utility;

namespace Galvilix.EvriMex.UI
{
	/// <summary>
	/// Lists the processing rules of one action (Include or Exclude) as quick picks: one item per
	/// rule, checked when the rule is enabled, with the number and size of the files it covers.
	/// Checking an item enables its rule; new picks are added to the rule set as new rules.
	/// </summary>
	public class QuickPickListView : ListView
	{
		private ProcessingRulesAction mAction = ProcessingRulesAction.Include;
		private ProcessingRulesSelection mSelection = ProcessingRulesSelection.All;
		private ProcessingRulesUserAdded mUserAdded = ProcessingRulesUserAdded.AllRules;
		private Color mAlternateBackColor = Color.Empty;
		private Guid mProviderInstance = Guid.Empty;
		private string mProviderName;
		private ProcessingRules mRules;
		private FSTally2 mTally;
		private bool mTallyForCollection;
		private ArrayList mTallyCommands = new ArrayList();
		private FSTagTallyManager mTagTallyManager;

		public QuickPickListView()
		{
		}

		#region Public Properties
		public ProcessingRulesAction Action
		{
			get { return mAction; }
			set { mAction = value; }
		}

		public ProcessingRulesSelection Selection
		{
			get { return mSelection; }
			set { mSelection = value; }
		}

		public ProcessingRulesUserAdded UserAdded
		{
			get { return mUserAdded; }
			set { mUserAdded = value; }
		}

		/// <summary>
		/// Back colour of every second item; Color.Empty leaves all items plain.
		/// </summary>
		public Color AlternateBackColor
		{
			get { return mAlternateBackColor; }
			set { mAlternateBackColor = value; }
		}

		/// <summary>
		/// The provider instance that the rules of new picks belong to.
		/// </summary>
		public Guid ProviderInstance
		{
			get { return mProviderInstance; }
			set { mProviderInstance = value; }
		}

		/// <summary>
		/// Names the provider whose default rules tell default picks from those the user added.
		/// </summary>
		public string ProviderName
		{
			get { return mProviderName; }
			set { mProviderName = value; }
		}

		/// <summary>
		/// The rule set shown. Setting it refills the list from the rules that match Action,
		/// Selection and UserAdded; hidden rules are never shown.
		/// </summary>
		public ProcessingRules Rules
		{
			get { return mRules; }
			set
			{
				CancelTally();
				mRules = value;
				Populate();
			}
		}

		/// <summary>
		/// Counts files for the picks; shared with other lists so folders are counted once. A new
		/// one is made when none is given.
		/// </summary>
		public FSTally2 Tally
		{
			get { return mTally; }
			set { mTally = value; }
		}

		/// <summary>
		/// When set, the counts are also kept per file extension for CalculateTallyCollectionInfo.
		/// </summary>
		public bool TallyForCollection
		{
			get { return mTallyForCollection; }
			set { mTallyForCollection = value; }
		}

		public string BackupItemsColumnText
		{
			get { return Column(0).Text; }
			set { Column(0).Text = value; }
		}

		public int BackupItemsColumnWidth
		{
			get { return Column(0).Width; }
			set { Column(0).Width = value; }
		}

		public string FileCountColumnText
		{
			get { return Column(1).Text; }
			set { Column(1).Text = value; }
		}

		public int FileCountColumnWidth
		{
			get { return Column(1).Width; }
			set { Column(1).Width = value; }
		}

		public string TotalSizeColumnText
		{
			get { return Column(2).Text; }
			set { Column(2).Text = value; }
		}

		public int TotalSizeColumnWidth
		{
			get { return Column(2).Width; }
			set { Column(2).Width = value; }
		}

		/// <summary>
		/// Files and bytes of the checked picks (of all picks when the list has no check boxes).
		/// </summary>
		public FSTally2Info TotalSelectedTallyInfo
		{
			get
			{
				FSTally2Info total = new FSTally2Info();
				foreach (QuickPickListViewItem item in Items)
				{
					if (item.Checked || !CheckBoxes)
					{
						total.Add(item.Totals.TotalFiles, item.Totals.TotalBytes);
					}
				}
				return total;
			}
		}
		#endregion

		#region Public Methods
		/// <summary>
		/// Adds a pick for a folder (every fixed drive when directory is null) limited to the
		/// given file extensions.
		/// </summary>
		public QuickPickListViewItem AddQuickPick2(string directory, string[] fileExtensions, string description, bool isEnabled, bool startTally)
		{
			PathSpec path = new PathSpec(directory == null ? "*" : directory, true, string.Empty, fileExtensions, new string[0]);
			return AddQuickPick2(new PathSpec[] { path }, description, isEnabled, startTally, ConfigurationManager.AppSettings["RuleType"]);
		}

		public QuickPickListViewItem AddQuickPick2(PathSpec path, string description, bool isEnabled, bool startTally, string ruleType)
		{
			return AddQuickPick2(new PathSpec[] { path }, description, isEnabled, startTally, ruleType);
		}

		/// <summary>
		/// Adds a new rule of this list's action for the paths, with the first path's filters,
		/// tags and rating, and shows it as a pick.
		/// </summary>
		public QuickPickListViewItem AddQuickPick2(PathSpec[] paths, string description, bool isEnabled, bool startTally, string ruleType)
		{
			ProcessingRules.ProcessingRuleRow row = ProcessingRulesHelper.AddRuleWithFilters(mRules, Guid.NewGuid(),
				isEnabled, false, ruleType, description, mAction.ToString(), mProviderInstance, paths);
			return AddRow(row, startTally);
		}

		/// <summary>
		/// Shows a rule as a pick. A rule of another rule set is copied into this one first.
		/// </summary>
		public QuickPickListViewItem AddRow(ProcessingRules.ProcessingRuleRow row, bool startTally)
		{
			if (row.Table.DataSet != mRules)
			{
				string id = row.ID;
				ProcessingRulesHelper.AddRules(mRules, ProcessingRulesHelper.FilterByRuleIds((ProcessingRules)row.Table.DataSet, new string[] { id }));
				foreach (ProcessingRules.ProcessingRuleRow added in mRules.ProcessingRule)
				{
					if (string.Compare(added.ID, id, true) == 0)
						row = added;
				}
			}
			QuickPickListViewItem item = AddItem(row);
			if (startTally)
			{
				StartTally(item);
			}
			return item;
		}

		/// <summary>
		/// Takes the rule's pick off the list; the rule itself stays in the rule set.
		/// </summary>
		public void RemoveRow(ProcessingRules.ProcessingRuleRow row)
		{
			foreach (QuickPickListViewItem item in Items)
			{
				if (item.Row == row)
				{
					CancelTally(item);
					Items.Remove(item);
					break;
				}
			}
		}

		public void SelectAll()
		{
			foreach (ListViewItem item in Items)
			{
				item.Checked = true;
			}
		}

		public void SelectNone()
		{
			foreach (ListViewItem item in Items)
			{
				item.Checked = false;
			}
		}

		/// <summary>
		/// Counts the files of every pick again.
		/// </summary>
		public void StartTally()
		{
			CancelTally();
			foreach (QuickPickListViewItem item in Items)
			{
				StartTally(item);
			}
		}

		public void CancelTally()
		{
			foreach (FSTally2Command command in mTallyCommands)
			{
				command.Cancel();
			}
			mTallyCommands.Clear();
			if (mTagTallyManager != null)
			{
				mTagTallyManager.CancelTally();
				mTagTallyManager = null;
			}
			foreach (QuickPickListViewItem item in Items)
			{
				item.Tallying = false;
			}
		}

		/// <summary>
		/// Files and bytes of the given extensions (".jpg") over all picks; needs TallyForCollection.
		/// </summary>
		public FSTally2Info CalculateTallyCollectionInfo(string[] extensions)
		{
			FSTally2Info total = new FSTally2Info();
			foreach (QuickPickListViewItem item in Items)
			{
				if (item.TallyCollection == null)
				{
					continue;
				}
				foreach (string extension in extensions)
				{
					FSTally2Info info = (FSTally2Info)item.TallyCollection.TallyInformation[extension];
					if (info != null)
					{
						total.Add(info.TotalFiles, info.TotalBytes);
					}
				}
			}
			return total;
		}
		#endregion

		#region Private Methods
		private ColumnHeader Column(int index)
		{
			while (Columns.Count <= index)
			{
				Columns.Add(string.Empty, 100, HorizontalAlignment.Left);
			}
			return Columns[index];
		}

		private void Populate()
		{
			Items.Clear();
			if (mRules == null)
			{
				return;
			}
			Hashtable defaultIds = null;
			if (mUserAdded != ProcessingRulesUserAdded.AllRules)
			{
				defaultIds = new Hashtable();
				foreach (ProcessingRules.ProcessingRuleRow row in ProcessingRulesHelper.GetDefaultRule(mProviderName).ProcessingRule)
				{
					defaultIds[row.ID.ToUpper()] = row;
				}
			}
			foreach (ProcessingRules.ProcessingRuleRow row in mRules.ProcessingRule)
			{
				if (string.Compare(row.Action, mAction.ToString(), true) != 0 || (!row.IsHiddenNull() && row.Hidden))
					continue;
				if ((mSelection == ProcessingRulesSelection.Selected && !row.Enabled) ||
					(mSelection == ProcessingRulesSelection.Unselected && row.Enabled))
					continue;
				if (defaultIds != null && defaultIds.ContainsKey(row.ID.ToUpper()) != (mUserAdded == ProcessingRulesUserAdded.DefaultRules))
					continue;
				AddItem(row);
			}
		}

		private QuickPickListViewItem AddItem(ProcessingRules.ProcessingRuleRow row)
		{
			QuickPickListViewItem item = new QuickPickListViewItem(row);
			if (mAlternateBackColor != Color.Empty && Items.Count % 2 == 1)
			{
				item.BackColor = mAlternateBackColor;
			}
			Items.Add(item);
			return item;
		}

		private void StartTally(QuickPickListViewItem item)
		{
			if (mTally == null)
			{
				mTally = new FSTally2();
				mTally.Blacklist = Blacklist.Instance;
			}
			PathSpec[] paths = ProcessingRulesHelper.GetPathsForRule(item.Row);
			if (paths.Length == 0)
			{
				return;
			}
			item.Tallying = true;
			if (ProcessingRulesHelper.HasTags(item.Row))
			{
				if (mTagTallyManager == null)
				{
					mTagTallyManager = new FSTagTallyManager();
				}
				item.TagUpdating = true;
				foreach (string tag in ProcessingRulesHelper.GetTags(item.Row))
				{
					foreach (PathSpec path in paths)
					{
						mTagTallyManager.AddTagTally(path.Path, this, item, tag);
					}
				}
				mTagTallyManager.StartTally();
				return;
			}
			string[] dirs = new string[paths.Length];
			for (int i = 0; i < paths.Length; i++)
			{
				dirs[i] = paths[i].Path;
			}
			int rating = ProcessingRulesHelper.HasRating(item.Row) ? ProcessingRulesHelper.GetRating(item.Row) : 0;
			// The tally reads filters as extensions ("*.jpg": ".jpg"): a rule of every file ("*.*") counts them all.
			FSTally2Command command = new FSTally2Command(this, mTally, dirs, paths[0].SubFolders, false,
				ProcessingRulesHelper.HasFilters(item.Row) ? ProcessingRulesHelper.GetFilters(item.Row) : null, null, rating, ProcessingRulesHelper.ExclusionPathsForRules(mRules));
			command.TallyForCollection = mTallyForCollection;
			command.Notify += delegate(object sender, FSTally2Command.Tally2ProgressEventArgs args)
			{
				OnTallyProgress(item, args.Tally, null);
			};
			command.NotifyCollection += delegate(object sender, FSTally2Command.Tally2CollectionProgressEventArgs args)
			{
				OnTallyProgress(item, args.TallyCollection.Total, args.TallyCollection);
			};
			command.Completed += delegate(object sender, EventArgs e)
			{
				item.Tallying = false;
				mTallyCommands.Remove(sender);
			};
			item.Command = command;
			mTallyCommands.Add(command);
			command.Start();
		}

		private void CancelTally(QuickPickListViewItem item)
		{
			if (item.Command != null)
			{
				item.Command.Cancel();
				mTallyCommands.Remove(item.Command);
			}
			item.Tallying = false;
		}

		/// <summary>
		/// Progress comes on the tally thread; the item is updated on the list's thread.
		/// </summary>
		private void OnTallyProgress(QuickPickListViewItem item, FSTally2Info totals, FSTally2Collection collection)
		{
			MethodInvoker update = delegate()
			{
				if (collection != null)
				{
					item.TallyCollection = collection;
				}
				item.UpdateTotals(totals);
			};
			if (InvokeRequired)
			{
				BeginInvoke(update);
			}
			else
			{
				update();
			}
		}

		protected override void OnItemCheck(ItemCheckEventArgs e)
		{
			base.OnItemCheck(e);
			((QuickPickListViewItem)Items[e.Index]).Row.Enabled = (e.NewValue == CheckState.Checked);
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				CancelTally();
			}
			base.Dispose(disposing);
		}
		#endregion
	}
}

using System;
using System.Collections;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

using Galvilix.EvriMex.DataAccess;
using Galvilix.Interop;
using Galvilix.Utility;

namespace Galvilix.BMU.Configuration
{
	/// <summary>
	/// Adds items to a plan (SelectShareFiles, SelectFolderShareDlg): local folders picked in a tree,
	/// smart picks (the plan's own include rules) and smart tags (photos carrying chosen tags and a
	/// star rating, looked for in the tag folders). The caller shows only the tabs it needs.
	/// </summary>
	public class AddBackupRuleDlg : Form
	{
		/// <summary>
		/// A folder in the local tree. A checked folder is UserSelected; a folder unchecked below a
		/// selected one is UserUnselected (an exception of that folder's rule).
		/// </summary>
		public class FolderNode : TreeNode
		{
			public bool		Populated = false;
			public bool		UserSelected = false;
			public bool		UserUnselected = false;
			private string	mPath;

			public FolderNode(string label, string path) : base(label)
			{
				mPath = path;
				Nodes.Add(new TreeNode());
			}

			public new string FullPath
			{
				get { return mPath; }
			}
		}

		public TreeView mLocalFoldersTreeView;
		private TabControl mTabControl;
		private TabPage mLocalFoldersTab;
		private TabPage mSmartPicksTab;
		private TabPage mSmartTagsTab;
		private CheckedListBox mSmartPicksListBox;
		private CheckedListBox mTagsListBox;
		private ListBox mTagFoldersListBox;
		private Button mAddTagFolderButton;
		private Label mTagsLabel;
		private Label mTagFoldersLabel;
		private Label mRatingLabel;
		private StarRatingControl mStarRatingControl;
		private Button mOKButton;
		private Button mCancelButton;

		private Hashtable mRuleConfig;
		private string[] mFileExtensions = new string[] {};
		private ArrayList mTagFolders = new ArrayList();
		private ArrayList mIncludeRules = new ArrayList();

		public AddBackupRuleDlg(Hashtable ruleConfig)
		{
			mRuleConfig = ruleConfig;
			InitializeComponent();
			FillLocalFolders();
			FillSmartPicks();
			FillTags(new string[] {});
		}

		public AddBackupRuleDlg(Hashtable ruleConfig, string[] tagFolders, string[] fileExtensions, string[] tags, int rating)
			: this(ruleConfig)
		{
			mTagFolders.AddRange(tagFolders);
			foreach (string folder in tagFolders)
			{
				mTagFoldersListBox.Items.Add(folder);
			}
			mFileExtensions = (fileExtensions == null) ? new string[] {} : fileExtensions;
			FillTags(tags == null ? new string[] {} : tags);
			mStarRatingControl.SelectedStar = rating;
		}

		#region properties used by the callers

		/// <summary>
		/// The smart picks the user checked.
		/// </summary>
		public ProcessingRules.ProcessingRuleRow[] CheckedIncludeRules
		{
			get
			{
				ArrayList rows = new ArrayList();
				foreach (int index in mSmartPicksListBox.CheckedIndices)
				{
					rows.Add(mIncludeRules[index]);
				}
				return (ProcessingRules.ProcessingRuleRow[])rows.ToArray(typeof(ProcessingRules.ProcessingRuleRow));
			}
		}

		public string[] Tags
		{
			get
			{
				string[] tags = new string[mTagsListBox.CheckedItems.Count];
				mTagsListBox.CheckedItems.CopyTo(tags, 0);
				return tags;
			}
		}

		public ArrayList TagFolders
		{
			get { return mTagFolders; }
		}

		public string[] FileExtensions
		{
			get { return mFileExtensions; }
		}

		public int StarRating
		{
			get { return mStarRatingControl.SelectedStar; }
		}

		#endregion

		#region tabs

		public void EnableLocalTabOnly()
		{
			ShowTabs(mLocalFoldersTab);
		}

		public void EnableLocalTabs()
		{
			ShowTabs(mLocalFoldersTab, mSmartPicksTab, mSmartTagsTab);
		}

		public void EnableSmartPickTabOnly()
		{
			ShowTabs(mSmartPicksTab);
		}

		public void EnableSmartTagTabOnly()
		{
			ShowTabs(mSmartTagsTab);
		}

		private void ShowTabs(params TabPage[] tabs)
		{
			mTabControl.TabPages.Clear();
			mTabControl.TabPages.AddRange(tabs);
			Text = tabs[0].Text;
		}

		#endregion

		#region filling

		private void FillLocalFolders()
		{
			foreach (MDriveInfo drive in MDriveInfo.GetAllDrives())
			{
				if (drive.DriveType == MDriveInfo.DeviceType.DRIVE_FIXED || drive.DriveType == MDriveInfo.DeviceType.DRIVE_REMOVABLE)
				{
					mLocalFoldersTreeView.Nodes.Add(new FolderNode(drive.Name, drive.Name));
				}
			}
		}

		private void FillSmartPicks()
		{
			ProcessingRules rules = (mRuleConfig == null) ? null : mRuleConfig["configured_rules"] as ProcessingRules;
			if (rules == null)
			{
				return;
			}
			foreach (ProcessingRules.ProcessingRuleRow row in rules.ProcessingRule)
			{
				if (row.Action == "Include" && (row.IsHiddenNull() || !row.Hidden))
				{
					mIncludeRules.Add(row);
					mSmartPicksListBox.Items.Add(row.Description, row.Enabled);
				}
			}
		}

		/// <summary>
		/// Lists the tags known to the tag database, with the given ones checked.
		/// </summary>
		private void FillTags(string[] checkedTags)
		{
			mTagsListBox.Items.Clear();
			ArrayList tags = new ArrayList();
			try
			{
				tags.AddRange(TaggingDB.Instance.GetTags());
			}
			catch (Exception e)
			{
				DBG.WARNING("AddBackupRuleDlg::FillTags() - " + e.Message);
			}
			foreach (string tag in checkedTags)
			{
				if (!tags.Contains(tag))
				{
					tags.Add(tag);
				}
			}
			foreach (string tag in tags)
			{
				mTagsListBox.Items.Add(tag, Array.IndexOf(checkedTags, tag) >= 0);
			}
		}

		#endregion

		#region events

		private void mLocalFoldersTreeView_BeforeExpand(object sender, TreeViewCancelEventArgs e)
		{
			FolderNode node = e.Node as FolderNode;
			if (node == null || node.Populated)
			{
				return;
			}
			node.Populated = true;
			node.Nodes.Clear();
			try
			{
				foreach (string dir in Directory.GetDirectories(node.FullPath))
				{
					FolderNode child = new FolderNode(Path.GetFileName(dir), dir);
					child.Checked = node.Checked;
					node.Nodes.Add(child);
				}
			}
			catch (Exception ex)
			{
				DBG.WARNING("AddBackupRuleDlg - cannot list " + node.FullPath + ": " + ex.Message);
			}
		}

		/// <summary>
		/// Checking a folder selects it and its subtree; unchecking a folder inside a selected one
		/// marks it as an exception.
		/// </summary>
		private void mLocalFoldersTreeView_AfterCheck(object sender, TreeViewEventArgs e)
		{
			FolderNode node = e.Node as FolderNode;
			if (node == null || e.Action == TreeViewAction.Unknown)
			{
				return;
			}
			bool parentChecked = node.Parent != null && node.Parent.Checked;
			node.UserSelected = node.Checked && !parentChecked;
			node.UserUnselected = !node.Checked && parentChecked;
			SetSubtree(node.Nodes, node.Checked);
		}

		private void SetSubtree(TreeNodeCollection nodes, bool check)
		{
			foreach (TreeNode child in nodes)
			{
				FolderNode folder = child as FolderNode;
				if (folder != null)
				{
					folder.Checked = check;
					folder.UserSelected = false;
					folder.UserUnselected = false;
					SetSubtree(folder.Nodes, check);
				}
			}
		}

		private void mAddTagFolderButton_Click(object sender, EventArgs e)
		{
			using (FolderBrowserDialog dlg = new FolderBrowserDialog())
			{
				if (dlg.ShowDialog(this) == DialogResult.OK && !mTagFolders.Contains(dlg.SelectedPath))
				{
					mTagFolders.Add(dlg.SelectedPath);
					mTagFoldersListBox.Items.Add(dlg.SelectedPath);
				}
			}
		}

		#endregion

		private void InitializeComponent()
		{
			this.mTabControl = new TabControl();
			this.mLocalFoldersTab = new TabPage("Local Folders");
			this.mSmartPicksTab = new TabPage("Smart Picks");
			this.mSmartTagsTab = new TabPage("Smart Tags");
			this.mLocalFoldersTreeView = new TreeView();
			this.mSmartPicksListBox = new CheckedListBox();
			this.mTagsLabel = new Label();
			this.mTagsListBox = new CheckedListBox();
			this.mTagFoldersLabel = new Label();
			this.mTagFoldersListBox = new ListBox();
			this.mAddTagFolderButton = new Button();
			this.mRatingLabel = new Label();
			this.mStarRatingControl = new StarRatingControl();
			this.mOKButton = new Button();
			this.mCancelButton = new Button();
			this.SuspendLayout();

			this.mTabControl.Location = new Point(8, 8);
			this.mTabControl.Size = new Size(416, 330);
			this.mTabControl.Name = "mTabControl";
			this.mTabControl.TabPages.AddRange(new TabPage[] { this.mLocalFoldersTab, this.mSmartPicksTab, this.mSmartTagsTab });

			this.mLocalFoldersTreeView.CheckBoxes = true;
			this.mLocalFoldersTreeView.Dock = DockStyle.Fill;
			this.mLocalFoldersTreeView.Name = "mLocalFoldersTreeView";
			this.mLocalFoldersTreeView.BeforeExpand += new TreeViewCancelEventHandler(this.mLocalFoldersTreeView_BeforeExpand);
			this.mLocalFoldersTreeView.AfterCheck += new TreeViewEventHandler(this.mLocalFoldersTreeView_AfterCheck);
			this.mLocalFoldersTab.Controls.Add(this.mLocalFoldersTreeView);

			this.mSmartPicksListBox.CheckOnClick = true;
			this.mSmartPicksListBox.Dock = DockStyle.Fill;
			this.mSmartPicksListBox.Name = "mSmartPicksListBox";
			this.mSmartPicksTab.Controls.Add(this.mSmartPicksListBox);

			this.mTagsLabel.Location = new Point(6, 6);
			this.mTagsLabel.Size = new Size(190, 16);
			this.mTagsLabel.Text = "Share photos with these tags:";
			this.mTagsListBox.CheckOnClick = true;
			this.mTagsListBox.Location = new Point(6, 24);
			this.mTagsListBox.Size = new Size(190, 214);
			this.mTagsListBox.Name = "mTagsListBox";
			this.mTagFoldersLabel.Location = new Point(204, 6);
			this.mTagFoldersLabel.Size = new Size(196, 16);
			this.mTagFoldersLabel.Text = "Look for them in these folders:";
			this.mTagFoldersListBox.Location = new Point(204, 24);
			this.mTagFoldersListBox.Size = new Size(196, 186);
			this.mTagFoldersListBox.Name = "mTagFoldersListBox";
			this.mAddTagFolderButton.Location = new Point(204, 214);
			this.mAddTagFolderButton.Size = new Size(96, 24);
			this.mAddTagFolderButton.Name = "mAddTagFolderButton";
			this.mAddTagFolderButton.Text = "Add Folder...";
			this.mAddTagFolderButton.Click += new EventHandler(this.mAddTagFolderButton_Click);
			this.mRatingLabel.Location = new Point(6, 250);
			this.mRatingLabel.Size = new Size(190, 18);
			this.mRatingLabel.Text = "Star rating of at least:";
			this.mStarRatingControl.Location = new Point(204, 248);
			this.mStarRatingControl.Size = new Size(120, 20);
			this.mStarRatingControl.Name = "mStarRatingControl";
			this.mSmartTagsTab.Controls.AddRange(new Control[] { this.mTagsLabel, this.mTagsListBox, this.mTagFoldersLabel,
				this.mTagFoldersListBox, this.mAddTagFolderButton, this.mRatingLabel, this.mStarRatingControl });

			this.mOKButton.DialogResult = DialogResult.OK;
			this.mOKButton.Location = new Point(268, 346);
			this.mOKButton.Size = new Size(75, 25);
			this.mOKButton.Name = "mOKButton";
			this.mOKButton.Text = "OK";
			this.mCancelButton.DialogResult = DialogResult.Cancel;
			this.mCancelButton.Location = new Point(349, 346);
			this.mCancelButton.Size = new Size(75, 25);
			this.mCancelButton.Name = "mCancelButton";
			this.mCancelButton.Text = "Cancel";

			this.AcceptButton = this.mOKButton;
			this.CancelButton = this.mCancelButton;
			this.ClientSize = new Size(432, 380);
			this.Controls.Add(this.mTabControl);
			this.Controls.Add(this.mOKButton);
			this.Controls.Add(this.mCancelButton);
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "AddBackupRuleDlg";
			this.StartPosition = FormStartPosition.CenterParent;
			this.Text = "Add Items";
			this.ResumeLayout(false);
		}
	}
}

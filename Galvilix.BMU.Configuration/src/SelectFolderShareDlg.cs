/*
 * Shows a modal dialog in which the user picks one folder and the photo and video file types to
 * share from it. The folder tree is built from special folders and fixed or network drives. Each
 * node's subfolders are listed only when the node is first selected, expanded or reached, and
 * never listed twice. Every selection starts a background FSTally2Command whose progress events
 * update the photo and video counters on the UI thread through BeginInvoke. Select, Cancel and an
 * OK from the SmartTag dialog each set DialogResult, cancel any running tally and close. The
 * caller then reads FileExtensions, Tags, Rating, TagFolders, HasSmartTagSettings and
 * GetSelectedShareFolderNode.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Galvilix.BMU.Configuration; // AddBackupRuleDlg
using Galvilix.EvriMex.DataAccess; // KnownApplicationsHelper
using System.IO;
using Galvilix.Utility; // FileSystem
using Galvilix.Interop; // for unmanaged stuff

namespace Galvilix.BMU.Configuration
{
	/// <summary>
	/// Holds the folder tree, the type checkboxes and the counters, plus the tally command that is
	/// restarted on every selection.
	/// </summary>
	public class SelectFolderShareDlg : DevComponents.DotNetBar.Office2007Form
	{
        /// <summary>
        /// A tree node that carries its folder path and whether its subfolders have been listed.
        /// </summary>
        public class ShareFolderNode : TreeNode
        {
            /// <summary>
            /// Becomes true only after a full subfolder listing succeeds. PopulateFolderSubNodes
            /// returns at once when it is set, so repeated select or expand events do not add
            /// duplicate children.
            /// </summary>
            public bool      Populated = false;
            /// <summary>
            /// Read when child nodes are created. A child starts checked if an ancestor has this
            /// flag set, unless an ancestor with UserUnselected is met first on the way up.
            /// </summary>
            public bool      UserSelected = false;
            /// <summary>
            /// Stops the upward ancestor walk in PopulateFolderSubNodes, so selections made higher
            /// in the tree do not reach nodes below this one.
            /// </summary>
            public bool      UserUnselected = false;
            /// <summary>
            /// Passed to Directory.GetDirectories, to the tally and to path matching. Also returned
            /// to the caller through the selected node.
            /// </summary>
            public string    ShareFolderPath = string.Empty;
        

            /// <summary>
            /// x and y become the node's normal and selected image indices in mImageList, for
            /// example 4 for Documents and 2 for Computer.
            /// </summary>
            public ShareFolderNode( string label, int x, int y, string path) : base ( label, x, y )
            {
                ShareFolderPath = path;
            }

            /// <summary>
            /// Uses image 0 (closed folder) normally and image 1 (open folder) when selected.
            /// </summary>
            public ShareFolderNode( string label, string path ) : base( label, 0, 1 )
            {
                ShareFolderPath = path;
            }
        }		// end of ShareFolderNode class

        /// <summary>
        /// Owns the tab items and the image list created with it. They are released when Dispose
        /// runs with disposing true.
        /// </summary>
        private System.ComponentModel.IContainer components;

        #region UI Variables
        private DevComponents.DotNetBar.TabItem mExclusionsTab;
        private DevComponents.DotNetBar.TabItem mNASFoldersTab;
        private DevComponents.DotNetBar.TabItem mLocalFoldersTab;
        private DevComponents.DotNetBar.TabItem mSmartTagsTab;
        private DevComponents.DotNetBar.TabItem mSmartPicksTab;
        private DevComponents.DotNetBar.TabControl mTabControl;
        private DevComponents.DotNetBar.TabControlPanel tabControlPanel1;
        private DevComponents.DotNetBar.TabItem mFolderShareTabItem;
        private System.Windows.Forms.TreeView mFolderTreeView;
        private CheckBox mPhotoCheckBox;
        private CheckBox mVideosCheckBox;
        private LinkLabel mSmartTagSettingsLinkLabel;
        private Label mPhotoCounterLabel;
        private Label mVideoCounterLabel;
        private Button mSelectButton;
        private Button mCancelButton;
        private ImageList mImageList;
        private GroupBox groupBox1;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label2;
        #endregion
        #region Data Members
        /// <summary>
        /// These two category ids are passed to KnownApplicationsHelper.GetFileTypes. Every use in
        /// this class fetches the photo list before the video list.
        /// </summary>
        private const string SMARTPICK_CATEGORY_PHOTOSHARE = "4510D4AF-2510-402C-80B5-BAE99A74DDEE";
        private const string SMARTPICK_CATEGORY_VIDEOSHARE = "951B8A15-B83B-4AD3-B0D6-0F0D594F6B12";
        /// <summary>
        /// The folder to reselect on Load. An empty string means none.
        /// </summary>
        private string          mOriginalNodePath;
        /// <summary>
        /// The saved extension list that CheckExtensions turns back into checkbox states. It is
        /// read only when mOriginalNodePath is not empty.
        /// </summary>
        private string[]        mFileExtensionFilters;
        /// <summary>
        /// The tally for the current selection. Completed and Cancelled set it to null only if the
        /// event comes from this same instance.
        /// </summary>
        private FSTally2Command mCommand;
        private UpdateCountersDelegate			updatePhotoAndVideoCounterDelegate;
        /// <summary>
        /// True from Start until the current command reports Completed or Cancelled. Close paths
        /// and the finalizer check it before calling Cancel.
        /// </summary>
        private bool            mTallying;
        /// <summary>
        /// Holds totals taken from the latest notification, not running sums. They are reset to
        /// zero on each new selection.
        /// </summary>
        private long            mTotalImages;
        private long            mTotalVideos;
        /// <summary>
        /// Not read here. It is only passed on to AddBackupRuleDlg when the SmartTag link is
        /// clicked.
        /// </summary>
        private Hashtable       mRuleConfig;
        private string[]        mTags;
        private int             mRating;
        private string[]        mTagFolders;
        private bool            mHasSmartTagSettings;
        // The tree's selection is gone once the dialog is closed (Mono).
        private ShareFolderNode mSelectedNode;
        #endregion
        #region Windows generated code
        /// <summary>
        /// Releases the component container only for an explicit dispose. The base class handles
        /// the form's own resources either way.
        /// </summary>
        protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		/// <summary>
		/// Only mFolderShareTabItem is added to mTabControl's tabs, and it is attached to the panel
		/// that holds the folder tree. The tree's BeforeExpand and AfterSelect events are wired
		/// here.
		/// </summary>
		private void InitializeComponent()
		{
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SelectFolderShareDlg));
            this.mLocalFoldersTab = new DevComponents.DotNetBar.TabItem(this.components);
            this.mSmartTagsTab = new DevComponents.DotNetBar.TabItem(this.components);
            this.mSmartPicksTab = new DevComponents.DotNetBar.TabItem(this.components);
            this.mExclusionsTab = new DevComponents.DotNetBar.TabItem(this.components);
            this.mNASFoldersTab = new DevComponents.DotNetBar.TabItem(this.components);
            this.mTabControl = new DevComponents.DotNetBar.TabControl();
            this.tabControlPanel1 = new DevComponents.DotNetBar.TabControlPanel();
            this.mFolderTreeView = new System.Windows.Forms.TreeView();
            this.mImageList = new System.Windows.Forms.ImageList(this.components);
            this.mFolderShareTabItem = new DevComponents.DotNetBar.TabItem(this.components);
            this.mPhotoCheckBox = new System.Windows.Forms.CheckBox();
            this.mVideosCheckBox = new System.Windows.Forms.CheckBox();
            this.mSmartTagSettingsLinkLabel = new System.Windows.Forms.LinkLabel();
            this.mPhotoCounterLabel = new System.Windows.Forms.Label();
            this.mVideoCounterLabel = new System.Windows.Forms.Label();
            this.mSelectButton = new System.Windows.Forms.Button();
            this.mCancelButton = new System.Windows.Forms.Button();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();

            ((System.ComponentModel.ISupportInitialize)(this.mTabControl)).BeginInit();
            this.mTabControl.SuspendLayout();
            this.tabControlPanel1.SuspendLayout();
            this.groupBox1.SuspendLayout();
            this.SuspendLayout();
            // mLocalFoldersTab
            // 
            this.mLocalFoldersTab.Name = "mLocalFoldersTab";
            this.mLocalFoldersTab.Text = "Local Folders";
            // mSmartTagsTab
            // 
            this.mSmartTagsTab.Name = "mSmartTagsTab";
            this.mSmartTagsTab.Text = "SmartTags";
            // mSmartPicksTab
            // 
            this.mSmartPicksTab.Name = "mSmartPicksTab";
            this.mSmartPicksTab.Text = "SmartPicks";
            // mExclusionsTab
            // 
            this.mExclusionsTab.Name = "mExclusionsTab";
            this.mExclusionsTab.Text = "Exclusions";
            // mNASFoldersTab
            // 
            this.mNASFoldersTab.Name = "mNASFoldersTab";
            this.mNASFoldersTab.Text = "Network Folders";
            // 
            // tabControl1
            // 
            this.mTabControl.BackColor = System.Drawing.Color.Transparent;
            this.mTabControl.CanReorderTabs = false;
            this.mTabControl.Controls.Add(this.tabControlPanel1);
            this.mTabControl.Font = new System.Drawing.Font("Arial", 9.75F);
            this.mTabControl.Location = new System.Drawing.Point(47, 48);
            this.mTabControl.Name = "mTabControl";
            this.mTabControl.SelectedTabFont = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Bold);
            this.mTabControl.SelectedTabIndex = 0;
            this.mTabControl.Size = new System.Drawing.Size(498, 182);
            this.mTabControl.Style = DevComponents.DotNetBar.eTabStripStyle.Office2007Dock;
            this.mTabControl.TabIndex = 0;
            this.mTabControl.TabLayoutType = DevComponents.DotNetBar.eTabLayoutType.FixedWithNavigationBox;
            this.mTabControl.Tabs.Add(this.mFolderShareTabItem);
            this.mTabControl.Text = "tabControl1";
            // 
            // tabControlPanel1
            // 
            this.tabControlPanel1.Controls.Add(this.mFolderTreeView);
            this.tabControlPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tabControlPanel1.Location = new System.Drawing.Point(0, 25);
            this.tabControlPanel1.Name = "tabControlPanel1";
            this.tabControlPanel1.Padding = new System.Windows.Forms.Padding(1);
            this.tabControlPanel1.Size = new System.Drawing.Size(498, 157);
            this.tabControlPanel1.Style.BackColor1.Color = System.Drawing.Color.White;
            this.tabControlPanel1.Style.BackColor2.Color = System.Drawing.Color.FromArgb(((int)(((byte)(236)))), ((int)(((byte)(233)))), ((int)(((byte)(215)))));
            this.tabControlPanel1.Style.Border = DevComponents.DotNetBar.eBorderType.SingleLine;
            this.tabControlPanel1.Style.BorderColor.Color = System.Drawing.SystemColors.ControlDarkDark;
            this.tabControlPanel1.Style.BorderSide = ((DevComponents.DotNetBar.eBorderSide)(((DevComponents.DotNetBar.eBorderSide.Left | DevComponents.DotNetBar.eBorderSide.Right)
                        | DevComponents.DotNetBar.eBorderSide.Bottom)));
            this.tabControlPanel1.Style.GradientAngle = 90;
            this.tabControlPanel1.TabIndex = 1;
            this.tabControlPanel1.TabItem = this.mFolderShareTabItem;
            // 
            // treeView1
            // 
            this.mFolderTreeView.ImageIndex = 0;
            this.mFolderTreeView.ImageList = this.mImageList;
            this.mFolderTreeView.Location = new System.Drawing.Point(4, 4);
            this.mFolderTreeView.Name = "mFolderTreeView";
            this.mFolderTreeView.SelectedImageIndex = 0;
            this.mFolderTreeView.Size = new System.Drawing.Size(490, 150);
            this.mFolderTreeView.TabIndex = 0;
            this.mFolderTreeView.BeforeExpand += new System.Windows.Forms.TreeViewCancelEventHandler(this.mTreeView_BeforeExpand);
            this.mFolderTreeView.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.mFolderTreeView_AfterSelect);
            // 
            // imageList1
            // 
            this.mImageList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("mImageList.ImageStream")));
            this.mImageList.TransparentColor = System.Drawing.Color.Transparent;
            this.mImageList.Images.SetKeyName(0, "FolderClosed.ico");
            this.mImageList.Images.SetKeyName(1, "FolderOpen.ico");
            this.mImageList.Images.SetKeyName(2, "MyComputer.ico");
            this.mImageList.Images.SetKeyName(3, "MyDesktop.ico");
            this.mImageList.Images.SetKeyName(4, "MyDocument.ico");
            this.mImageList.Images.SetKeyName(5, "MyMedia.ico");
            this.mImageList.Images.SetKeyName(6, "MyPicture.ico");
            // mFolderShareTabItem
            // 
            this.mFolderShareTabItem.AttachedControl = this.tabControlPanel1;
            this.mFolderShareTabItem.Name = "mFolderShareTabItem";
            this.mFolderShareTabItem.Text = "Local Folders";
            // 
            // photosCheckBox
            // 
            this.mPhotoCheckBox.AutoSize = true;
            this.mPhotoCheckBox.BackColor = System.Drawing.Color.Transparent;
            this.mPhotoCheckBox.Checked = true;
            this.mPhotoCheckBox.CheckState = System.Windows.Forms.CheckState.Checked;
            this.mPhotoCheckBox.Font = new System.Drawing.Font("Arial", 8.25F);
            this.mPhotoCheckBox.Location = new System.Drawing.Point(24, 253);
            this.mPhotoCheckBox.Name = "mPhotoCheckBox";
            this.mPhotoCheckBox.Size = new System.Drawing.Size(253, 18);
            this.mPhotoCheckBox.TabIndex = 3;
            this.mPhotoCheckBox.Text = "Photos (JPG, JPEG, BMP, GIF, PNG, RAW, TIFF)";
            this.mPhotoCheckBox.UseVisualStyleBackColor = false;
            this.mPhotoCheckBox.CheckedChanged += new System.EventHandler(this.mPhotoCheckBox_CheckedChanged);
            // 
            // videosCheckBox
            // 
            this.mVideosCheckBox.AutoSize = true;
            this.mVideosCheckBox.BackColor = System.Drawing.Color.Transparent;
            this.mVideosCheckBox.Checked = true;
            this.mVideosCheckBox.CheckState = System.Windows.Forms.CheckState.Checked;
            this.mVideosCheckBox.Font = new System.Drawing.Font("Arial", 8.25F);
            this.mVideosCheckBox.Location = new System.Drawing.Point(50, 310);
            this.mVideosCheckBox.Name = "mVideosCheckBox";
            this.mVideosCheckBox.Size = new System.Drawing.Size(241, 18);
            this.mVideosCheckBox.TabIndex = 4;
            this.mVideosCheckBox.Text = "Videos (MOV, AVI, WMV, MPG, MPEG, M4V)";
            this.mVideosCheckBox.UseVisualStyleBackColor = false;
            this.mVideosCheckBox.CheckedChanged += new System.EventHandler(this.mVideosCheckBox_CheckedChanged);
            // 
            // smartTagSettings
            // 
            this.mSmartTagSettingsLinkLabel.AutoSize = true;
            this.mSmartTagSettingsLinkLabel.BackColor = System.Drawing.Color.Transparent;
            this.mSmartTagSettingsLinkLabel.Font = new System.Drawing.Font("Arial", 8.25F);
            this.mSmartTagSettingsLinkLabel.Location = new System.Drawing.Point(18, 316);
            this.mSmartTagSettingsLinkLabel.Name = "mSmartTagSettingsLinkLabel";
            this.mSmartTagSettingsLinkLabel.Size = new System.Drawing.Size(108, 14);
            this.mSmartTagSettingsLinkLabel.TabIndex = 5;
            this.mSmartTagSettingsLinkLabel.TabStop = true;
            this.mSmartTagSettingsLinkLabel.Text = "More Filtering Control";
            this.mSmartTagSettingsLinkLabel.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.mSmartTagSettingsLinkLabel_LinkClicked);
            // 
            // photosCounterLabel
            // 
            this.mPhotoCounterLabel.BackColor = System.Drawing.Color.Transparent;
            this.mPhotoCounterLabel.Font = new System.Drawing.Font("Arial", 8.25F);
            this.mPhotoCounterLabel.Location = new System.Drawing.Point(374, 254);
            this.mPhotoCounterLabel.Name = "mPhotoCounterLabel";
            this.mPhotoCounterLabel.Size = new System.Drawing.Size(84, 19);
            this.mPhotoCounterLabel.TabIndex = 6;
            this.mPhotoCounterLabel.Text = "(0)";
            // 
            // videosCounterLabel
            // 
            this.mVideoCounterLabel.BackColor = System.Drawing.Color.Transparent;
            this.mVideoCounterLabel.Font = new System.Drawing.Font("Arial", 8.25F);
            this.mVideoCounterLabel.Location = new System.Drawing.Point(374, 285);
            this.mVideoCounterLabel.Name = "mVideoCounterLabel";
            this.mVideoCounterLabel.Size = new System.Drawing.Size(84, 17);
            this.mVideoCounterLabel.TabIndex = 7;
            this.mVideoCounterLabel.Text = "(0)";
            // 
            // selectButton
            // 
            this.mSelectButton.BackColor = System.Drawing.SystemColors.Control;
            this.mSelectButton.Cursor = System.Windows.Forms.Cursors.Hand;
            this.mSelectButton.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.mSelectButton.Font = new System.Drawing.Font("Arial", 9F);
            this.mSelectButton.Location = new System.Drawing.Point(332, 386);
            this.mSelectButton.Name = "mSelectButton";
            this.mSelectButton.Size = new System.Drawing.Size(100, 27);
            this.mSelectButton.TabIndex = 8;
            this.mSelectButton.Text = "Select";
            this.mSelectButton.UseVisualStyleBackColor = false;
            this.mSelectButton.Click += new System.EventHandler(this.mSelectButton_Click);
            // 
            // cancelButton
            // 
            this.mCancelButton.BackColor = System.Drawing.SystemColors.Control;
            this.mCancelButton.Cursor = System.Windows.Forms.Cursors.Hand;
            this.mCancelButton.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.mCancelButton.Font = new System.Drawing.Font("Arial", 9F);
            this.mCancelButton.Location = new System.Drawing.Point(444, 386);
            this.mCancelButton.Name = "mCancelButton";
            this.mCancelButton.Size = new System.Drawing.Size(100, 27);
            this.mCancelButton.TabIndex = 9;
            this.mCancelButton.Text = "Cancel";
            this.mCancelButton.UseVisualStyleBackColor = false;
            this.mCancelButton.Click += new System.EventHandler(this.mCancelButton_Click);
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.label1);
            this.groupBox1.Controls.Add(this.mPhotoCheckBox);
            this.groupBox1.Controls.Add(this.mVideoCounterLabel);
            this.groupBox1.Controls.Add(this.mSmartTagSettingsLinkLabel);
            this.groupBox1.Controls.Add(this.mPhotoCounterLabel);
            this.groupBox1.Location = new System.Drawing.Point(26, 25);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(536, 345);
            this.groupBox1.TabIndex = 4;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Select a folder to share";
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(19, 223);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(144, 13);
            this.label1.TabIndex = 10;
            this.label1.Text = "Choose the file type to share:";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label2.ForeColor = System.Drawing.Color.Red;
            this.label2.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.label2.Location = new System.Drawing.Point(123, 2);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(343, 20);
            this.label2.TabIndex = 25;
            this.label2.Text = "Temporary layout... New design in BETA...";
            // 
            // SelectFolderShareDlg
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
            this.BackColor = System.Drawing.Color.WhiteSmoke;
            this.ClientSize = new System.Drawing.Size(586, 437);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.mCancelButton);
            this.Controls.Add(this.mSelectButton);
            this.Controls.Add(this.mVideosCheckBox);
            this.Controls.Add(this.mTabControl);
            this.Controls.Add(this.groupBox1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Fixed3D;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "SelectFolderShareDlg";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Select a folder to share";
            this.Load += new System.EventHandler(this.SelectFolderShareDlg_Load);

            ((System.ComponentModel.ISupportInitialize)(this.mTabControl)).EndInit();
            this.mTabControl.ResumeLayout(false);
            this.tabControlPanel1.ResumeLayout(false);
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion
        #region Properties
        /// <summary>
        /// The tags passed to the constructor until SelectNode clears them or an OK from the
        /// SmartTag dialog replaces them.
        /// </summary>
        public string[] Tags
        {
            get { return mTags; }
        }

        /// <summary>
        /// Stays 0 unless the five-argument constructor or the SmartTag dialog supplies a value.
        /// </summary>
        public int Rating
        {
            get { return mRating; }
        }

        /// <summary>
        /// Stays null until the tag dialog returns OK or SelectNode resets it.
        /// </summary>
        public string[] TagFolders
        {
            get { return mTagFolders; }
        }

        /// <summary>
        /// Set to true only by an OK from the SmartTag dialog. Cleared by every SelectNode call.
        /// </summary>
        public bool HasSmartTagSettings
        {
            get { return mHasSmartTagSettings; }
        }
        #endregion
        /// <summary>
        /// Supplies the localized texts for the no-selection message in mSelectButton_Click.
        /// </summary>
        System.Resources.ResourceManager resourcesFormStrings = new System.Resources.ResourceManager("Galvilix.BMU.FormStrings", System.Reflection.Assembly.GetExecutingAssembly());

        #region Constructors
        /// <summary>
        /// Used for a new share. mTags starts as an empty array and mTagFolders stays null.
        /// </summary>
        public SelectFolderShareDlg(Hashtable ruleConfig)
		{
			InitializeComponent();
            // An empty original path makes Load skip restoring a selection. This is why a null
            // extension list is never read here.
            mOriginalNodePath = string.Empty;
            mFileExtensionFilters = null;
            mTotalImages = 0;
            mTotalVideos = 0;
            mTallying = false;
            updatePhotoAndVideoCounterDelegate = new UpdateCountersDelegate(UpdatePhotoAndVideoCounterLabels);
            mRuleConfig = ruleConfig;
            mTags = new string[] {};
            mRating = 0;
		}

        /// <summary>
        /// Restores an existing share without a rating, so Rating stays 0.
        /// </summary>
        public SelectFolderShareDlg(string nodePath, string[] fileExtensionFilters, string[] tags, Hashtable ruleConfig)
        {
            InitializeComponent();
            mOriginalNodePath = nodePath;
            mFileExtensionFilters = fileExtensionFilters;
            mTotalImages = 0;
            mTotalVideos = 0;
            mTallying = false;
            updatePhotoAndVideoCounterDelegate = new UpdateCountersDelegate(UpdatePhotoAndVideoCounterLabels);
            mRuleConfig = ruleConfig;
            mTags = tags;
            mRating = 0;
        }

        /// <summary>
        /// Same as the four-argument form, plus a saved star rating.
        /// </summary>
        public SelectFolderShareDlg(string nodePath, string[] fileExtensionFilters, string[] tags, int rating, Hashtable ruleConfig)
        {
            InitializeComponent();
            mOriginalNodePath = nodePath;
            mFileExtensionFilters = fileExtensionFilters;
            mTotalImages = 0;
            mTotalVideos = 0;
            mTallying = false;
            updatePhotoAndVideoCounterDelegate = new UpdateCountersDelegate(UpdatePhotoAndVideoCounterLabels);
            mRuleConfig = ruleConfig;
            mTags = tags;
            mRating = rating;
        }
        #endregion
        #region Methods
        /// <summary>
        /// The order in which roots are added matters. SelectNode(string) scans the roots in this
        /// order: Documents, Desktop, Computer, Pictures, Videos, Recently Changed.
        /// </summary>
        private void InitPopulate()
        {

            // We are manually adding our custom nodes

            // initPopulate will create our SmartShare Tree
            ShareFolderNode myDocNode = new ShareFolderNode("Documents", 4, 4, Environment.GetFolderPath(Environment.SpecialFolder.Personal));
            // Each root lists its first level of subfolders at once, so it shows an expand mark
            // before any user action.
            AddAndPopulateNode(myDocNode);

            ShareFolderNode myDesktop = new ShareFolderNode("Desktop", 3, 3, Environment.GetFolderPath(Environment.SpecialFolder.Desktop));
            AddAndPopulateNode(myDesktop);

            // The Computer node gets drive children instead of a folder listing.
            AddAndPopulateComputerNode();

            ShareFolderNode myPicNode = new ShareFolderNode("Pictures", 6, 6, Environment.GetFolderPath(Environment.SpecialFolder.MyPictures));
            // Pictures is added before it is selected. The selection below happens while Videos
            // and Recently Changed are not yet in the tree.
            AddAndPopulateNode(myPicNode);
            // Setting SelectedNode raises AfterSelect, which starts the first tally for the
            // Pictures folder.
            mFolderTreeView.SelectedNode = myPicNode;
            // Keeps the selected folder highlighted after focus moves to the checkboxes or
            // buttons.
            mFolderTreeView.HideSelection = false;
            // GetSpecialPath keeps us OS-independent.
            ShareFolderNode myVidNode = new ShareFolderNode("Videos", 5, 5, SpecialPaths.GetSpecialPath("[MyVideos]"));
            AddAndPopulateNode(myVidNode);

            ShareFolderNode recentlyChanged = new ShareFolderNode("Recently Changed", 0, 1, Environment.GetFolderPath(Environment.SpecialFolder.Recent));
            AddAndPopulateNode(recentlyChanged);

            // Gives the tree keyboard focus.
            mFolderTreeView.Select();
        }

        /// <summary>
        /// Adds the node at root level, then lists its subfolders. A root has no ShareFolderNode
        /// parent, so its new children start unchecked.
        /// </summary>
        private void AddAndPopulateNode(ShareFolderNode node)
        {
            mFolderTreeView.Nodes.Add(node);
            PopulateFolderSubNodes(node);
        }

        /// <summary>
        /// The Computer node's path serves as a marker. AfterSelect, BeforeExpand and SelectNode
        /// compare against it to avoid listing it as a folder.
        /// </summary>
        private void AddAndPopulateComputerNode()
        {
            ShareFolderNode computerNode = new ShareFolderNode("Computer", 2, 2, Environment.GetFolderPath(Environment.SpecialFolder.MyComputer));
            mFolderTreeView.Nodes.Add(computerNode);

            //must add all the drives now
            IEnumerable hardDrives = MDriveInfo.GetAllDrives();
            string strDrive;
            ShareFolderNode hardDriveNode;
            // Drive nodes start empty. They are filled when Computer is expanded, through
            // BeforeExpand.
            foreach (MDriveInfo driveInfo in hardDrives)
            {
                // Only fixed and network drives are listed. Removable and optical drives are left
                // out.
                if (driveInfo.DriveType == MDriveInfo.DeviceType.FIXED || driveInfo.DriveType == MDriveInfo.DeviceType.NETWORK)
                {
                    // The label drops the trailing backslash while the node path keeps it, e.g.
                    // label "C:" with path "C:\".
                    strDrive = driveInfo.Name.TrimEnd("\\".ToCharArray());
                    // The two-argument constructor gives drive nodes the closed and open folder
                    // images, 0 and 1.
                    hardDriveNode = new ShareFolderNode(strDrive, driveInfo.Name);
                    computerNode.Nodes.Add(hardDriveNode);
                }
            }
        }

        /// <summary>
        /// Lists the immediate subfolders of node's path and adds one child node for each folder
        /// that passes the filters. It fails quietly: errors are logged and the node stays
        /// unpopulated.
        /// </summary>
        private void PopulateFolderSubNodes(ShareFolderNode node)
        {

            // Guards against adding the same subfolders twice when a node is selected, expanded
            // and navigated to.
            if (node.Populated)
                return;

            // get a list of all the sub nodes of a root node
            string sBasePath = node.ShareFolderPath;
            string[] sTopDirList = null;

            try
            {
                // The trailing backslash makes a bare drive path list the drive root rather than
                // the drive's current directory.
                sTopDirList = System.IO.Directory.GetDirectories(sBasePath + "\\");
            }
            catch (System.UnauthorizedAccessException e)
            {
                DBG.VERBOSE("PopulateSubNodes: " + e.ToString());

                // Populated is left false on failure, so an unreadable folder is tried again on
                // the next expand or select.
                return;
            }
            catch (Exception e)
            {
                DBG.WARNING(string.Format("PopulateSubNodes - Path: {0} Msg: {1}", sBasePath, e.ToString()));

                return;
            }

            // Expanded once per call, then compared against each listed directory's full path.
            string sSysFolder = Environment.ExpandEnvironmentVariables("%SystemRoot%");

            // Children are added in the order Directory.GetDirectories returns them.
            foreach (string sDirectory in sTopDirList)
            {
                string sFolderName = Path.GetFileName(sDirectory);
                // A bare drive such as "C:" becomes "C:\". Path.Combine("C:", "Data") would give
                // the drive-relative "C:Data", not "C:\Data".
                if (sBasePath.EndsWith(":")) sBasePath += "\\";
                // For example, base "D:" with folder "Music" gives "D:\Music".
                string sFullName = Path.Combine(sBasePath, sFolderName);

                // Reading Attributes here happens outside the try block above. An exception from
                // it reaches the caller, and BeforeExpand catches such exceptions per node.
                DirectoryInfo asDirectory = new DirectoryInfo(sFullName);

                // Folders marked System or Temporary, and the Windows folder itself, are not
                // offered. The Windows folder test is an exact, case-sensitive string match
                // against the full path.
                if (((asDirectory.Attributes & FileAttributes.System) == 0) &&
                    ((asDirectory.Attributes & FileAttributes.Temporary) == 0) &&
                    (string.Compare(sDirectory, sSysFolder) != 0))
                {
                    ShareFolderNode subNode = new ShareFolderNode(sFolderName, sFullName);
                    node.Nodes.Add(subNode);

                    // check if the parent node has been selected

                    bool ParentSelected = false;
                    // The new node is checked when some ancestor is UserSelected and no
                    // UserUnselected ancestor sits between it and that node. Example: A(selected)
                    // > B(unselected) > parent gives unchecked. A(unselected) > B(selected) >
                    // parent gives checked.
                    ShareFolderNode currentparent = subNode.Parent as ShareFolderNode;
                    while (currentparent != null)
                    {
                        if (currentparent.UserSelected == true)
                        {
                            ParentSelected = true;
                        }
                        else if (currentparent.UserUnselected == true)
                        {
                            // ends the check if it find a unselected parent
                            break;
                        }

                        currentparent = currentparent.Parent as ShareFolderNode;
                    }

                    if (ParentSelected == true)
                        subNode.Checked = true;
                }
            }
            // Set only after the whole listing succeeds.
            node.Populated = true;
        }

        /// <summary>
        /// The media type check runs before the folder check, so with both missing only the type
        /// message is shown.
        /// </summary>
        private void mSelectButton_Click(object sender, EventArgs e)
        {
            if (!mPhotoCheckBox.Checked && !mVideosCheckBox.Checked)
            {
                MessageBox.Show("You must select a Photo or Video type to share", "Photo and Video option", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                return;
            }

            bool             blnNodeSelected;

            blnNodeSelected = (mFolderTreeView.SelectedNode == null) ? false : true;
            
            if (!blnNodeSelected)
            {
                MessageBox.Show(this, resourcesFormStrings.GetString("NoSelectionShareMsg.Text"), resourcesFormStrings.GetString("NoSelectionCaption.Text"), MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
				// Keeps the form open so the user can pick a folder.
				DialogResult = DialogResult.None;
                return;
            }

			// DialogResult is set before the tally is cancelled and the form is closed. Cancelling
			// stops a running tally from posting counts to the closed form.
			DialogResult = DialogResult.OK;

            if (mTallying)
                mCommand.Cancel();

            Close();
        }

		/// <summary>
		/// InitPopulate must run first, because SelectNode and the counters work on the nodes it
		/// creates.
		/// </summary>
		private void SelectFolderShareDlg_Load(object sender, EventArgs e)
		{
			InitPopulate();
            if (mOriginalNodePath.Equals(string.Empty) == false)
            {
                // SelectNode(nodePath, node) clears mTagFolders, mTags and mHasSmartTagSettings on
                // every call, so they are saved here and put back afterwards. Without this,
                // reopening the dialog for an existing rule would drop the tags and rating
                // settings that came in through the constructor.
                string[] hold1 = mTagFolders;
                string[] hold2 = mTags;
                bool hold3 = mHasSmartTagSettings;
				SelectNode(mOriginalNodePath);
                // Needs a non-null mFolderExtensionFilters. Only the constructors that take a node
                // path supply one.
                CheckExtensions(mFileExtensionFilters);
                mTagFolders = hold1;
                mTags = hold2;
                mHasSmartTagSettings = hold3;
            }
		}

        // File extensions aren't necessarily placed in alphabetical order, i.e. a gif image could show up with png only selected.  Better to go by hand here
        private void CheckExtensions(string[] extensions)
        {
            // These flags are collected first, and the checkboxes are set only after the whole
            // list is scanned.
            bool checkPhotoBox = false;
            bool checkVideoBox = false;

            // Both boxes are cleared first, so only categories found in the saved list end up
            // checked. An empty list leaves both unchecked.
            mPhotoCheckBox.Checked = false;
            mVideosCheckBox.Checked = false;

            // Fetched on every call, so the positions checked below follow the current category
            // lists.
            string[] photoFileTypes = KnownApplicationsHelper.Instance.GetFileTypes(new Guid(SMARTPICK_CATEGORY_PHOTOSHARE));
            string[] videoFileTypes = KnownApplicationsHelper.Instance.GetFileTypes(new Guid(SMARTPICK_CATEGORY_VIDEOSHARE));

            // An extension that is not the first type of either category is skipped one step at a
            // time.
            for (int i = 0; i < extensions.Length; i++)
            {
                string fileExtension = extensions[i];
                // A category counts as chosen when its first file type appears in the saved list.
                // The index then skips the rest of that category. This assumes the saved list
                // holds whole categories in the order FileExtensions writes them. Example: with 7
                // photo types, a match at i=0 adds 6, and the loop's ++ lands on index 7, the
                // first video type.
                if (photoFileTypes[0].Equals(fileExtension))
                {
                    checkPhotoBox = true;
                    i += photoFileTypes.Length - 1;
                }
                else if (videoFileTypes[0].Equals(fileExtension))
                {
                    checkVideoBox = true;
                    i += videoFileTypes.Length - 1;
                }
            }

            if (checkPhotoBox == true)
                mPhotoCheckBox.Checked = true;

            if (checkVideoBox == true)
                mVideosCheckBox.Checked = true;

        }

        /// <summary>
        /// Finds the first root whose path contains nodePath and descends from it with the
        /// two-argument overload. If no node matches exactly, the selection made by InitPopulate
        /// remains.
        /// </summary>
        private void SelectNode(string nodePath)
        {
            ShareFolderNode lastNode = null;
            // Roots are searched in the order InitPopulate adds them, and the first root whose
            // path contains nodePath wins. The Computer root is never remembered as the fallback.
            foreach (ShareFolderNode node in mFolderTreeView.Nodes)
            {
                if (PathSpec.PathContainsPath(node.ShareFolderPath, nodePath))
                {
                    SelectNode(nodePath, node);
                    break;
                }

                // Roots other than Computer are remembered, so lastNode ends up as the last
                // non-Computer root in the scan order.
                string mycomputer = Environment.GetFolderPath(Environment.SpecialFolder.MyComputer);
                if (node.ShareFolderPath.Equals(mycomputer) == false)
                    lastNode = node;
            }
            // The fallback runs only when nothing is selected at this point.
            if (mFolderTreeView.SelectedNode == null)
                SelectNode(nodePath, lastNode);
        }

        /// <summary>
        /// Depth-first search. It selects the node whose path equals nodePath and expands and
        /// populates each ancestor on the way. Example: root "D:\Docs" and target "D:\Docs\Trip"
        /// become "D:\Docs\" and "D:\Docs\Trip\". They are not equal, so if PathContainsPath
        /// reports containment the root is expanded and populated, and the child "D:\Docs\Trip\"
        /// matches and is selected.
        /// </summary>
        private void SelectNode(string nodePath, ShareFolderNode currentNode)
        {
            // Both paths get a trailing backslash and are compared case-insensitively, so
            // "C:\Photos" matches "c:\photos\".
            if (nodePath.EndsWith("\\") == false)
                nodePath += "\\";

            string currentNodePath = currentNode.ShareFolderPath;

            if (!currentNodePath.EndsWith("\\"))
                currentNodePath += "\\";

            if (nodePath.ToLower().Equals(currentNodePath.ToLower()))
            {
                // Setting SelectedNode raises AfterSelect, which cancels the previous tally and
                // starts one for this folder.
                mFolderTreeView.SelectedNode = currentNode;
				mFolderTreeView.Select();
                return;
            }

            // The search descends only into nodes whose path contains the target, populating them
            // on the way.
            if (PathSpec.PathContainsPath(currentNodePath, nodePath))
            {
                // Expanding raises BeforeExpand, which lists the subfolders of this node's
                // existing children.
                currentNode.Expand();
                if (currentNode.ShareFolderPath.Equals(Environment.GetFolderPath(Environment.SpecialFolder.MyComputer)) == false)
                {
                    PopulateFolderSubNodes(currentNode);
                }
                // Siblings are still visited after a match. A later sibling can only match if it
                // has the same path.
                foreach (ShareFolderNode node in currentNode.Nodes)
                    SelectNode(nodePath, node);
            }
            // Every call clears the smart tag settings, including each recursive call. So
            // navigating to a path always ends with no tags unless the caller restores them.
            mTagFolders = new string[] { };
            mTags = new string[] { };
            mHasSmartTagSettings = false;
        }

        /// <summary>
        /// Sets Cancel before stopping the tally and closing, in the same order as the Select
        /// button.
        /// </summary>
        private void mCancelButton_Click(object sender, EventArgs e)
        {
			DialogResult = DialogResult.Cancel;

            if (mTallying)
                mCommand.Cancel();

            Close();
        }

        /// <summary>
        /// Every node in this tree is a ShareFolderNode, so the cast does not yield null for nodes
        /// created here.
        /// </summary>
        private void mFolderTreeView_AfterSelect(object sender, TreeViewEventArgs e)
        {
            ShareFolderNode currentNode = e.Node as ShareFolderNode;
            // Stored separately because the tree's own selection is not available after close.
            mSelectedNode = currentNode;
            currentNode.Expand();
            // The Computer node's children are the drives added in AddAndPopulateComputerNode, so
            // its own path is never listed.
            if (currentNode.ShareFolderPath.Equals(Environment.GetFolderPath(Environment.SpecialFolder.MyComputer)) == false)
            {
                 PopulateFolderSubNodes(currentNode);
            }
            // The counters show "(0)" until the new tally reports.
            mTotalImages = 0;
            mTotalVideos = 0;
            UpdatePhotoAndVideoCounterLabels();

            string[] paths = new string[] { currentNode.ShareFolderPath };

            // A running tally is cancelled before a new one starts, so counts from a previously
            // selected folder do not overwrite the new ones.
            if (mTallying)
                mCommand.Cancel();
            // The tally always scans for both categories, whatever the checkboxes say. The
            // checkboxes only change what FileExtensions returns.
            mCommand = new FSTally2Command(mFolderTreeView, new FSTally2(), paths,
                true,
                false,
                GetExtensionsToScanFor(),
                new PathSpec[] { });
            // Handlers are attached before Start, so no event from this command is missed.
            mCommand.TallyForCollection = true;
            mCommand.NotifyCollection += new FSTally2Command.Tally2CollectionProgressEventHandler(mCommand_Notify);
            mCommand.Completed += new EventHandler(mCommand_Completed);
            mCommand.Cancelled += new EventHandler(mCommand_Cancelled);
            // Set before Start, so a Completed or Cancelled event that arrives at once can clear
            // it.
            mTallying = true;
            mCommand.Start();
        }

        /// <summary>
        /// Writes the current totals in parentheses, for example 42 images gives "(42)". Called
        /// directly on selection and through BeginInvoke from notifications.
        /// </summary>
        private void UpdatePhotoAndVideoCounterLabels()
        {
            if (mPhotoCounterLabel != null && mVideoCounterLabel != null)
            {
                mPhotoCounterLabel.Text = string.Format("({0})", mTotalImages);
                mVideoCounterLabel.Text = string.Format("({0})", mTotalVideos);
            }
        }

        /// <summary>
        /// Photo types come first, then video types. With 7 photo and 6 video types the result has
        /// 13 entries, and the video types start at index 7.
        /// </summary>
        private string[] GetExtensionsToScanFor()
        {
            string[] photoFileTypes = KnownApplicationsHelper.Instance.GetFileTypes(new Guid(SMARTPICK_CATEGORY_PHOTOSHARE));
            string[] videoFileTypes = KnownApplicationsHelper.Instance.GetFileTypes(new Guid(SMARTPICK_CATEGORY_VIDEOSHARE));
            string[] fileTypes = new string[photoFileTypes.Length + videoFileTypes.Length];
            photoFileTypes.CopyTo(fileTypes, 0);
            videoFileTypes.CopyTo(fileTypes, photoFileTypes.Length);
            return fileTypes;
        }

        /// <summary>
        /// Populates every child of the node being expanded. BeginUpdate and EndUpdate in the
        /// finally block keep the tree from redrawing after each added node, and they restore the
        /// cursor even if a listing throws.
        /// </summary>
        private void mTreeView_BeforeExpand(object sender, TreeViewCancelEventArgs e)
        {
            TreeView treeView = sender as TreeView;
            try
            {
                treeView.BeginUpdate();
                System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;
                // Children are populated one level ahead, so each child already has its subfolders
                // and shows an expand mark before the user opens it.
                foreach (ShareFolderNode node in e.Node.Nodes)
                {
                    // Failures are swallowed per node, so one bad folder does not stop its
                    // siblings from being filled.
                    try
                    {
                        // Skips the Computer marker node, whose children are drives rather than
                        // folders.
                        if (node.ShareFolderPath.Equals(Environment.GetFolderPath(Environment.SpecialFolder.MyComputer)) == false)
                        {
                            PopulateFolderSubNodes(node);
                        }
                    }
                    catch
                    {

                    }
                }
            }
            finally
            {
                System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
                treeView.EndUpdate();
            }
        }

        /// <summary>
        /// Returns the node from the last AfterSelect, or null if none has happened yet. It stays
        /// readable after the dialog closes.
        /// </summary>
        public ShareFolderNode GetSelectedShareFolderNode()
        {
            return mSelectedNode;
        }

        /// <summary>
        /// Hides the media type controls while the include-all option is checked and shows them
        /// when it is cleared.
        /// </summary>
        private void mIncludeAllRadioButton_CheckedChanged(object sender, EventArgs e)
        {
            RadioButton radioButton = (RadioButton)sender;
            if (radioButton.Checked == true)
            {
                DisplayMediaTypeCheckBoxes(false);
            }
            else
            {
                DisplayMediaTypeCheckBoxes(true);
            }
        }

        /// <summary>
        /// The reverse of the include-all handler: the controls are shown only while this option is
        /// checked.
        /// </summary>
        private void mIncludeOnlyRadioButton_CheckedChanged(object sender, EventArgs e)
        {
            RadioButton radioButton = (RadioButton)sender;
            if (radioButton.Checked == true)
            {
                DisplayMediaTypeCheckBoxes(true);
            }
            else
            {
                DisplayMediaTypeCheckBoxes(false);
            }
        }

        /// <summary>
        /// Toggles the photo and video checkboxes, their counters and the SmartTag link together.
        /// </summary>
        private void DisplayMediaTypeCheckBoxes(bool display)
        {
            mPhotoCheckBox.Visible = display;
            mSmartTagSettingsLinkLabel.Visible = display;
            mPhotoCounterLabel.Visible = display;
            mVideosCheckBox.Visible = display;
            mVideoCounterLabel.Visible = display;
        }

        /// <summary>
        /// Built freshly from the checkboxes on each read. If both boxes are clear the result is an
        /// empty array, and Select refuses to close in that state.
        /// </summary>
        public string[] FileExtensions
        {
            get
            {
                string[] photoFileTypes = KnownApplicationsHelper.Instance.GetFileTypes(new Guid(SMARTPICK_CATEGORY_PHOTOSHARE));
                string[] videoFileTypes = KnownApplicationsHelper.Instance.GetFileTypes(new Guid(SMARTPICK_CATEGORY_VIDEOSHARE));
                string[] fileTypes;
                ArrayList extensions = new ArrayList();

                // Photo types always come before video types. CheckExtensions depends on this
                // order when the list is handed back to the dialog.
                if (mPhotoCheckBox.Checked == true)
                    extensions.AddRange(photoFileTypes);

                if (mVideosCheckBox.Checked == true)
                    extensions.AddRange(videoFileTypes);

                fileTypes = (string[])extensions.ToArray(typeof(string));

                return fileTypes;
            }
        }

        /// <summary>
        /// Opens AddBackupRuleDlg limited to its SmartTag tab. It passes the selected folder, the
        /// current extensions, the tags and the rating, so the settings start from this dialog's
        /// state.
        /// </summary>
        private void mSmartTagSettingsLinkLabel_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            // Needs a selected node. InitPopulate always selects Pictures, so one is present from
            // Load onward.
            AddBackupRuleDlg dialog = new AddBackupRuleDlg(this.mRuleConfig, new string[] { ((ShareFolderNode)mFolderTreeView.SelectedNode).ShareFolderPath }, this.FileExtensions, this.mTags, this.mRating);
            dialog.EnableSmartTagTabOnly();
            DialogResult result = dialog.ShowDialog();

            // OK in the tag dialog also closes this dialog with OK, carrying the tags, tag folders
            // and rating chosen there.
            if (result == DialogResult.OK)
            {
                mHasSmartTagSettings = true;
                // Converts the dialog's tag folder list to a string array so the TagFolders
                // property can return it.
                mTagFolders = (string[])dialog.TagFolders.ToArray(typeof(string));
                mTags = dialog.Tags;
				// DialogResult is set before the tally is cancelled and the form closes, in the
				// same order as the Select button.
				DialogResult = DialogResult.OK;
                mRating = dialog.StarRating;
                if (mTallying)
                    mCommand.Cancel();
                Close();
            }
        }

        /// <summary>
        /// Locks the form so this handler and mCommand_Cancelled do not clear the command at the
        /// same time. The sender check stops a late event from a replaced command from clearing the
        /// newer one.
        /// </summary>
        private void mCommand_Completed(object sender, EventArgs e)
        {
            DBG.VERBOSE("Command finished: " + this.GetHashCode());
            lock (this)
            {
                if (sender == mCommand)
                {
                    mTallying = false;
                    mCommand = null;
                }
            }
        }

        /// <summary>
        /// A command cancelled because of a new selection also ends up here. Its sender no longer
        /// matches mCommand, so mTallying stays true for the new tally.
        /// </summary>
        private void mCommand_Cancelled(object sender, EventArgs e)
        {
            lock (this)
            {
                DBG.INFO("ShareFolderShareDlg::mCommand_Cancelled - Tally Command cancel completed.");
                if (sender == mCommand)
                {
                    mTallying = false;
                    mCommand = null;
                }
            }
        }

        /// <summary>
        /// Rebuilds both totals from the collection in each notification by adding up TotalFiles
        /// over every known type of each category.
        /// </summary>
        private void mCommand_Notify(object sender, FSTally2Command.Tally2CollectionProgressEventArgs args)
        {
            string[] photoFileTypes = KnownApplicationsHelper.Instance.GetFileTypes(new Guid(SMARTPICK_CATEGORY_PHOTOSHARE));
            long totalImages = 0;
            foreach (string fileType in photoFileTypes)
            {
                // Tally results are looked up by the file type minus its first character.
                string photoExt = fileType.Substring(1);
                // Types with no entry in the collection add nothing.
                if (args.TallyCollection.TallyInformation[photoExt] != null)
                {
                    totalImages += ((FSTally2Info)args.TallyCollection.TallyInformation[photoExt]).TotalFiles;
                }
            }

            string[] videoFileTypes = KnownApplicationsHelper.Instance.GetFileTypes(new Guid(SMARTPICK_CATEGORY_VIDEOSHARE));
            long totalVideos = 0;
            foreach (string fileType in videoFileTypes)
            {
                string videoExt = fileType.Substring(1);
                if (args.TallyCollection.TallyInformation[videoExt] != null)
                {
                    totalVideos += ((FSTally2Info)args.TallyCollection.TallyInformation[videoExt]).TotalFiles;
                }
            }

            // Each notification carries totals for the whole collection, not increments. The
            // labels are only refreshed when a total changes. BeginInvoke moves the label update
            // onto the UI thread.
            if (mTotalImages != totalImages || mTotalVideos != totalVideos)
            {
                mTotalImages = totalImages;
                mTotalVideos = totalVideos;
                this.BeginInvoke(updatePhotoAndVideoCounterDelegate);
            }
        }
        #endregion
        #region Destructors

        /// <summary>
        /// Runs on the finalizer thread, so Cancel can run here outside the UI thread.
        /// </summary>
        ~SelectFolderShareDlg()
        {
            // Cancels a tally still running when the form is finalized without having been closed
            // through Select or Cancel.
            if (mTallying)
                mCommand.Cancel();
        }


        #endregion
        #region UI Event Handler Functions

        /// <summary>
        /// Intentionally does nothing. Toggling a box does not restart the tally, and the box state
        /// is read only by FileExtensions and the Select check.
        /// </summary>
        private void mPhotoCheckBox_CheckedChanged(object sender, EventArgs e)
        {

        }

        private void mVideosCheckBox_CheckedChanged(object sender, EventArgs e)
        {

        }
        #endregion
        #region Inner Classes

        /// <summary>
        /// Matches UpdatePhotoAndVideoCounterLabels so that BeginInvoke can post the refresh from
        /// the notification thread.
        /// </summary>
        private delegate void UpdateCountersDelegate();

        #endregion
	}
}

/*
 * Runs the wizard page where the user chooses between backing up the whole computer and backing up
 * picked items, using an include list and an exclude list that are both bound to one
 * processing-rule set. On page entry, Initialize reads the wizard's shared Hashtable in Frame.Tag
 * for the provider, task and rules, then binds both lists and publishes the rules as
 * configured_rules. Space info and an optional tally command from the same table then drive a size
 * bar and a label, refreshed by a one-second timer. The tally command reports progress on its own
 * thread, and those reports are marshalled to the UI through BeginInvoke. GoNextPage checks the
 * selection against free space, cancels the tallies, writes the radio choice into the rules and
 * picks the confirm page.
 */
using System; 
using System.Drawing; 
using System.Collections; 
using System.ComponentModel; 
using System.Text;
using System.Windows.Forms; 
using Microsoft.Windows.Forms.Navigation;
using LinkLabel = System.Windows.Forms.LinkLabel;
using Galvilix.EvriMex;
using Galvilix.EvriMex.UI;
using Galvilix.Interop;
using Galvilix.EvriMex.Providers;
using Galvilix.Utility;

namespace Galvilix.BMU.Configuration
{   
	/// <summary>
	/// Wizard page on which the user picks what to back up.
	/// </summary>
	public class QuickPick2 : Page
	{			
		/// <summary>
		/// Taken from args "space_info" on page entry. It is replaced by an Unknown SpaceInfo when
		/// that key is missing or the space cannot be queried. GoNextPage reads its FreeSpace.
		/// </summary>
		private EvriMex.Utility.SpaceInfo mSpaceInfo;
		/// <summary>
		/// The rule set that both list views edit. Initialize sets it to null and then fills it
		/// according to the task. It is the same object that is published as configured_rules, so
		/// removals and Enabled changes show up there.
		/// </summary>
		private EvriMex.DataAccess.ProcessingRules mProcessingRules;
		private Utility.FSTally2Command.Tally2ProgressEventHandler mProgressHandler;
		/// <summary>
		/// Opened in the constructor from config\BackMeUp.xml. Both add-folder paths read
		/// Behavior/EnableNetSource from it to decide whether network folders are allowed.
		/// </summary>
		private XMLSettings.Settings mSettings;
		//designer controls
		private FolderBrowserDialog mFolderBrowserDialog;
		private System.Windows.Forms.LinkLabel selectNoneLabel;
		private System.Windows.Forms.LinkLabel selectAllLabel;
		private System.Windows.Forms.LinkLabel mAddApplicationLink;
		private System.Windows.Forms.LinkLabel mAddFolderLink;
		private Galvilix.EvriMex.UI.QuickPickListView mQuickPickListView;
		private System.Windows.Forms.RadioButton backupMyComputer;
		private System.Windows.Forms.RadioButton backupSpecificItems;
		private System.Windows.Forms.ColumnHeader columnHeader1;
		private System.Windows.Forms.ColumnHeader columnHeader2;
		private System.Windows.Forms.ColumnHeader columnHeader3;
		private System.Windows.Forms.GroupBox itemGroupBox;
		private EvriMex.UI.AvailableSpaceProgressBar mAvailableSpaceBar;
		private Label mAvailableStorageLabel;
		private System.Windows.Forms.Timer mUpdateTimer;
		private Label label1;
		private Label mScanningLabel;
		private Panel mSpaceInfoPanel;
		private Label mTallyLabel;
		private Label label2;
		private DevComponents.DotNetBar.TabItem tabItem1;
		private DevComponents.DotNetBar.TabItem tabItem2;
		private DevComponents.DotNetBar.DotNetBarManager dotNetBarManager1;
		private DevComponents.DotNetBar.DockSite barLeftDockSite;
		private DevComponents.DotNetBar.DockSite barRightDockSite;
		private DevComponents.DotNetBar.DockSite barTopDockSite;
		private DevComponents.DotNetBar.DockSite barBottomDockSite;
		private DevComponents.DotNetBar.TabItem tabItem3;
		private DevComponents.DotNetBar.TabControlPanel tabControlPanel1;
		private DevComponents.DotNetBar.TabControlPanel tabControlPanel2;
		private System.Windows.Forms.GroupBox groupBox1;
		private DevComponents.DotNetBar.TabControl mSelectionTabControl;
		private DevComponents.DotNetBar.TabItem mIncludeTabItem;
		private DevComponents.DotNetBar.TabItem mExcludeTabItem;
		private EvriMex.UI.QuickPickListView mExcludeQuickPickListView;
		private LinkLabel mExcludeSelectNoneLinkLabel;
		private LinkLabel mExcludeSelectAllLinkLabel;
		private LinkLabel mExcludeAddFolderLinkLabel;
		private LinkLabel mExcludeAddApplicationLinkLabel;
		private Label label3;
		private Label label4;
		private System.Windows.Forms.MenuItem mRemoveMenuItem;
		private System.Windows.Forms.ContextMenu QPLVInclude_contextMenu;
		private System.Windows.Forms.ContextMenu QPLVExclude_contextMenu;
		private System.Windows.Forms.MenuItem mRemoveExMenuItem;
		private System.ComponentModel.IContainer components;
		/// <summary>
		/// Set from args "provider_name" in Initialize. It prefixes the per-provider radio key
		/// ("P_selected_radio") and decides which one-time prompts ItemCheck shows.
		/// </summary>
		private string mProviderName = "none";
		/// <summary>
		/// Set only after AddUserApplications finishes its loop, so the Personal-folder scan adds
		/// items at most once per page instance.
		/// </summary>
		private bool mAddedUserApps = false;
		/// <summary>
		/// The shared tally command taken from args "tally_command". It stays null when args has
		/// none, and each use checks for null first.
		/// </summary>
		private Utility.FSTally2Command mTallyCommand = null;
		/// <summary>
		/// The last path reported by the tally thread. While it is empty, UpdateValues shows the
		/// completion text even if the tally is still running.
		/// </summary>
		private string mCurrentTallyDir = string.Empty;
		private bool mProcessItemCheck = false;
		/// <summary>
		/// These four flags each stop one informational prompt in ItemCheck from repeating. They
		/// are never reset, so each prompt appears at most once for the life of the page.
		/// </summary>
		private bool mRSSMsgDisp = false;
		private bool mMSCalendarMsgDisp = false;
		private bool mMSEmailMsgDisp = false;
		private bool mMSOutlookMsgDisp = false;
		/// <summary>
		/// Looks up the localized FormStrings resources in the executing assembly. All message
		/// boxes and runtime texts on the page come from it, and ResourceManager.GetString returns
		/// null for a missing key.
		/// </summary>
		private System.Resources.ResourceManager mRM = new System.Resources.ResourceManager("Galvilix.BMU.FormStrings", System.Reflection.Assembly.GetExecutingAssembly());
	
		/// <summary>
		/// The steps run in this order: set the culture, build the controls, localize the tab
		/// texts, load settings, attach image lists, set the title, and create the progress
		/// delegate. Frame.Tag is not read here, so nothing in args is needed until the page is
		/// entered.
		/// </summary>
		public QuickPick2()
		{
	           // The UI culture is set before InitializeComponent so that the resource lookups
	           // below use it. A missing CurrentUICulture setting makes the CultureInfo
	           // constructor throw.
	           System.Threading.Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo(System.Configuration.ConfigurationSettings.AppSettings["CurrentUICulture"]);
			//
			// Required for Windows Form Designer support
			//
			this.InitializeComponent();

			// These lines replace the literal tab texts set by the designer with the localized
			// strings.
			this.tabItem2.Text = mRM.GetString("tabItem2.Text");
			this.tabItem1.Text = mRM.GetString("tabItem1.Text");
			this.tabItem3.Text = mRM.GetString("tabItem3.Text");
			this.mIncludeTabItem.Text = mRM.GetString("mIncludeTabItem.Text");
			this.mExcludeTabItem.Text = mRM.GetString("mExcludeTabItem.Text");

			// The path is resolved through ConfigManager. The settings object is kept for the life
			// of the page.
			string config_file = Utility.ConfigManager.Instance.PathToConfig ("config\\BackMeUp.xml"); 
			mSettings = new XMLSettings.Settings ("Config", config_file); 
		
			// Both lists get their small icons from the same helper call, so rule and folder icons
			// look the same on the include and exclude tabs.
			mQuickPickListView.SmallImageList = Utility.IconImageHelper.Instance.ImageIconRule();
			this.mExcludeQuickPickListView.SmallImageList = Utility.IconImageHelper.Instance.ImageIconRule();
			
		    // mTitle and mDescription belong to the base Page. Initialize overwrites mTitle for
		    // PhotoShare destinations.
		    this.mTitle = mRM.GetString("TitleText4.Text"); 
			this.mDescription = mRM.GetString("TitleDesc4.Text"); 
			// Created once, so the same delegate instance can be both added and removed.
			mProgressHandler = new Utility.FSTally2Command.Tally2ProgressEventHandler(mTallyCommand_Notify);
		}

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose (bool disposing) 
		{ 
			// The IsDisposed guard makes a second Dispose call do nothing. The timer is stopped
			// before components are disposed, so no tick runs against controls that are being torn
			// down.
			if (this.IsDisposed == false) 
			{ 
				try 
				{ 
					//added for threaded tally code
					if (disposing) 
					{ 
						mUpdateTimer.Enabled = false; 
						// The null-conditional calls skip lists that were never created.
						mQuickPickListView?.CancelTally (); 
						mExcludeQuickPickListView?.CancelTally (); 
						components?.Dispose (); 
					} 
				} 
				finally 
				{ 
					try
					{
						// A failure in the base Dispose is logged rather than thrown, and the
						// page's own cleanup above has already run by then.
						base.Dispose (disposing); 
					}
					catch (Exception e)
					{
						Utility.DBG.ERROR (e.ToString()); 
					}
				} 
			} 
		} 

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager (typeof(QuickPick2));
			this.mFolderBrowserDialog = new System.Windows.Forms.FolderBrowserDialog();
			this.backupMyComputer = new System.Windows.Forms.RadioButton();
			this.backupSpecificItems = new System.Windows.Forms.RadioButton();
			this.itemGroupBox = new System.Windows.Forms.GroupBox();
			this.mAddFolderLink = new System.Windows.Forms.LinkLabel();
			this.selectNoneLabel = new System.Windows.Forms.LinkLabel();
			this.selectAllLabel = new System.Windows.Forms.LinkLabel();
			this.mAddApplicationLink = new System.Windows.Forms.LinkLabel();
			this.mQuickPickListView = new Galvilix.EvriMex.UI.QuickPickListView();
			this.QPLVInclude_contextMenu = new System.Windows.Forms.ContextMenu();
			this.mRemoveMenuItem = new System.Windows.Forms.MenuItem();
			this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
			this.columnHeader2 = new System.Windows.Forms.ColumnHeader();
			this.columnHeader3 = new System.Windows.Forms.ColumnHeader();
			this.mAvailableSpaceBar = new Galvilix.EvriMex.UI.AvailableSpaceProgressBar();
			this.mAvailableStorageLabel = new System.Windows.Forms.Label();
			this.mUpdateTimer = new System.Windows.Forms.Timer(this.components);
			this.label1 = new System.Windows.Forms.Label();
			this.mScanningLabel = new System.Windows.Forms.Label();
			this.mSpaceInfoPanel = new System.Windows.Forms.Panel();
			this.mTallyLabel = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			this.tabItem1 = new DevComponents.DotNetBar.TabItem(this.components);
			this.tabItem2 = new DevComponents.DotNetBar.TabItem(this.components);
			this.dotNetBarManager1 = new DevComponents.DotNetBar.DotNetBarManager(this.components);
			this.barBottomDockSite = new DevComponents.DotNetBar.DockSite();
			this.barLeftDockSite = new DevComponents.DotNetBar.DockSite();
			this.barRightDockSite = new DevComponents.DotNetBar.DockSite();
			this.barTopDockSite = new DevComponents.DotNetBar.DockSite();
			this.tabItem3 = new DevComponents.DotNetBar.TabItem(this.components);
			this.mSelectionTabControl = new DevComponents.DotNetBar.TabControl();
			this.tabControlPanel1 = new DevComponents.DotNetBar.TabControlPanel();
			this.label4 = new System.Windows.Forms.Label();
			this.mIncludeTabItem = new DevComponents.DotNetBar.TabItem(this.components);
			this.tabControlPanel2 = new DevComponents.DotNetBar.TabControlPanel();
			this.label3 = new System.Windows.Forms.Label();
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.mExcludeSelectNoneLinkLabel = new System.Windows.Forms.LinkLabel();
			this.mExcludeSelectAllLinkLabel = new System.Windows.Forms.LinkLabel();
			this.mExcludeAddFolderLinkLabel = new System.Windows.Forms.LinkLabel();
			this.mExcludeAddApplicationLinkLabel = new System.Windows.Forms.LinkLabel();
			this.mExcludeQuickPickListView = new Galvilix.EvriMex.UI.QuickPickListView();
			this.QPLVExclude_contextMenu = new System.Windows.Forms.ContextMenu();
			this.mRemoveExMenuItem = new System.Windows.Forms.MenuItem();
			this.mExcludeTabItem = new DevComponents.DotNetBar.TabItem(this.components);
			this.itemGroupBox.SuspendLayout();
			this.mSpaceInfoPanel.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.mSelectionTabControl)).BeginInit();
			this.mSelectionTabControl.SuspendLayout();
			this.tabControlPanel1.SuspendLayout();
			this.tabControlPanel2.SuspendLayout();
			this.groupBox1.SuspendLayout();
			this.SuspendLayout();
			//
			//mFolderBrowserDialog
			//
			this.mFolderBrowserDialog.Description = resources.GetString("mFolderBrowserDialog.Description");
			this.mFolderBrowserDialog.SelectedPath = resources.GetString("mFolderBrowserDialog.SelectedPath");
			//
			//backupMyComputer
			//
			this.backupMyComputer.AccessibleDescription = resources.GetString("backupMyComputer.AccessibleDescription");
			this.backupMyComputer.AccessibleName = resources.GetString("backupMyComputer.AccessibleName");
			this.backupMyComputer.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("backupMyComputer.Anchor")));
			this.backupMyComputer.Appearance = ((System.Windows.Forms.Appearance)(resources.GetObject("backupMyComputer.Appearance")));
			this.backupMyComputer.BackColor = System.Drawing.Color.Transparent;
			this.backupMyComputer.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("backupMyComputer.BackgroundImage")));
			this.backupMyComputer.CheckAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("backupMyComputer.CheckAlign")));
			this.backupMyComputer.Checked = true;
			this.backupMyComputer.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("backupMyComputer.Dock")));
			this.backupMyComputer.Enabled = ((bool)(resources.GetObject("backupMyComputer.Enabled")));
			this.backupMyComputer.FlatStyle = ((System.Windows.Forms.FlatStyle)(resources.GetObject("backupMyComputer.FlatStyle")));
			this.backupMyComputer.Font = ((System.Drawing.Font)(resources.GetObject("backupMyComputer.Font")));
			this.backupMyComputer.ForeColor = System.Drawing.Color.Black;
			this.backupMyComputer.Image = ((System.Drawing.Image)(resources.GetObject("backupMyComputer.Image")));
			this.backupMyComputer.ImageAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("backupMyComputer.ImageAlign")));
			this.backupMyComputer.ImageIndex = ((int)(resources.GetObject("backupMyComputer.ImageIndex")));
			this.backupMyComputer.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("backupMyComputer.ImeMode")));
			this.backupMyComputer.Location = ((System.Drawing.Point)(resources.GetObject("backupMyComputer.Location")));
			this.backupMyComputer.Name = "backupMyComputer";
			this.backupMyComputer.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("backupMyComputer.RightToLeft")));
			this.backupMyComputer.Size = ((System.Drawing.Size)(resources.GetObject("backupMyComputer.Size")));
			this.backupMyComputer.TabIndex = ((int)(resources.GetObject("backupMyComputer.TabIndex")));
			this.backupMyComputer.TabStop = true;
			this.backupMyComputer.Text = resources.GetString("backupMyComputer.Text");
			this.backupMyComputer.TextAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("backupMyComputer.TextAlign")));
			this.backupMyComputer.Visible = ((bool)(resources.GetObject("backupMyComputer.Visible")));
			this.backupMyComputer.CheckedChanged += new System.EventHandler(this.backupMyComputer_CheckedChanged);
			//
			//backupSpecificItems
			//
			this.backupSpecificItems.AccessibleDescription = resources.GetString("backupSpecificItems.AccessibleDescription");
			this.backupSpecificItems.AccessibleName = resources.GetString("backupSpecificItems.AccessibleName");
			this.backupSpecificItems.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("backupSpecificItems.Anchor")));
			this.backupSpecificItems.Appearance = ((System.Windows.Forms.Appearance)(resources.GetObject("backupSpecificItems.Appearance")));
			this.backupSpecificItems.BackColor = System.Drawing.Color.Transparent;
			this.backupSpecificItems.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("backupSpecificItems.BackgroundImage")));
			this.backupSpecificItems.CheckAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("backupSpecificItems.CheckAlign")));
			this.backupSpecificItems.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("backupSpecificItems.Dock")));
			this.backupSpecificItems.Enabled = ((bool)(resources.GetObject("backupSpecificItems.Enabled")));
			this.backupSpecificItems.FlatStyle = ((System.Windows.Forms.FlatStyle)(resources.GetObject("backupSpecificItems.FlatStyle")));
			this.backupSpecificItems.Font = ((System.Drawing.Font)(resources.GetObject("backupSpecificItems.Font")));
			this.backupSpecificItems.ForeColor = System.Drawing.Color.Black;
			this.backupSpecificItems.Image = ((System.Drawing.Image)(resources.GetObject("backupSpecificItems.Image")));
			this.backupSpecificItems.ImageAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("backupSpecificItems.ImageAlign")));
			this.backupSpecificItems.ImageIndex = ((int)(resources.GetObject("backupSpecificItems.ImageIndex")));
			this.backupSpecificItems.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("backupSpecificItems.ImeMode")));
			this.backupSpecificItems.Location = ((System.Drawing.Point)(resources.GetObject("backupSpecificItems.Location")));
			this.backupSpecificItems.Name = "backupSpecificItems";
			this.backupSpecificItems.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("backupSpecificItems.RightToLeft")));
			this.backupSpecificItems.Size = ((System.Drawing.Size)(resources.GetObject("backupSpecificItems.Size")));
			this.backupSpecificItems.TabIndex = ((int)(resources.GetObject("backupSpecificItems.TabIndex")));
			this.backupSpecificItems.Text = resources.GetString("backupSpecificItems.Text");
			this.backupSpecificItems.TextAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("backupSpecificItems.TextAlign")));
			this.backupSpecificItems.Visible = ((bool)(resources.GetObject("backupSpecificItems.Visible")));
			this.backupSpecificItems.CheckedChanged += new System.EventHandler(this.backupSpecificItems_CheckedChanged);
			//
			//itemGroupBox
			//
			this.itemGroupBox.AccessibleDescription = resources.GetString("itemGroupBox.AccessibleDescription");
			this.itemGroupBox.AccessibleName = resources.GetString("itemGroupBox.AccessibleName");
			this.itemGroupBox.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("itemGroupBox.Anchor")));
			this.itemGroupBox.BackColor = System.Drawing.Color.Transparent;
			this.itemGroupBox.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("itemGroupBox.BackgroundImage")));
			this.itemGroupBox.Controls.Add(this.mAddFolderLink);
			this.itemGroupBox.Controls.Add(this.selectNoneLabel);
			this.itemGroupBox.Controls.Add(this.selectAllLabel);
			this.itemGroupBox.Controls.Add(this.mAddApplicationLink);
			this.itemGroupBox.Controls.Add(this.mQuickPickListView);
			this.itemGroupBox.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("itemGroupBox.Dock")));
			this.itemGroupBox.Enabled = ((bool)(resources.GetObject("itemGroupBox.Enabled")));
			this.itemGroupBox.Font = ((System.Drawing.Font)(resources.GetObject("itemGroupBox.Font")));
			this.itemGroupBox.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("itemGroupBox.ImeMode")));
			this.itemGroupBox.Location = ((System.Drawing.Point)(resources.GetObject("itemGroupBox.Location")));
			this.itemGroupBox.Name = "itemGroupBox";
			this.itemGroupBox.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("itemGroupBox.RightToLeft")));
			this.itemGroupBox.Size = ((System.Drawing.Size)(resources.GetObject("itemGroupBox.Size")));
			this.itemGroupBox.TabIndex = ((int)(resources.GetObject("itemGroupBox.TabIndex")));
			this.itemGroupBox.TabStop = false;
			this.itemGroupBox.Text = resources.GetString("itemGroupBox.Text");
			this.itemGroupBox.Visible = ((bool)(resources.GetObject("itemGroupBox.Visible")));
			//
			//mAddFolderLink
			//
			this.mAddFolderLink.AccessibleDescription = resources.GetString("mAddFolderLink.AccessibleDescription");
			this.mAddFolderLink.AccessibleName = resources.GetString("mAddFolderLink.AccessibleName");
			this.mAddFolderLink.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("mAddFolderLink.Anchor")));
			this.mAddFolderLink.AutoSize = ((bool)(resources.GetObject("mAddFolderLink.AutoSize")));
			this.mAddFolderLink.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("mAddFolderLink.Dock")));
			this.mAddFolderLink.Enabled = ((bool)(resources.GetObject("mAddFolderLink.Enabled")));
			this.mAddFolderLink.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.mAddFolderLink.Font = ((System.Drawing.Font)(resources.GetObject("mAddFolderLink.Font")));
			this.mAddFolderLink.ForeColor = System.Drawing.Color.Black;
			this.mAddFolderLink.Image = ((System.Drawing.Image)(resources.GetObject("mAddFolderLink.Image")));
			this.mAddFolderLink.ImageAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("mAddFolderLink.ImageAlign")));
			this.mAddFolderLink.ImageIndex = ((int)(resources.GetObject("mAddFolderLink.ImageIndex")));
			this.mAddFolderLink.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("mAddFolderLink.ImeMode")));
			this.mAddFolderLink.LinkArea = ((System.Windows.Forms.LinkArea)(resources.GetObject("mAddFolderLink.LinkArea")));
			this.mAddFolderLink.LinkColor = System.Drawing.Color.Black;
			this.mAddFolderLink.Location = ((System.Drawing.Point)(resources.GetObject("mAddFolderLink.Location")));
			this.mAddFolderLink.Name = "mAddFolderLink";
			this.mAddFolderLink.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("mAddFolderLink.RightToLeft")));
			this.mAddFolderLink.Size = ((System.Drawing.Size)(resources.GetObject("mAddFolderLink.Size")));
			this.mAddFolderLink.TabIndex = ((int)(resources.GetObject("mAddFolderLink.TabIndex")));
			this.mAddFolderLink.TabStop = true;
			this.mAddFolderLink.Text = resources.GetString("mAddFolderLink.Text");
			this.mAddFolderLink.TextAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("mAddFolderLink.TextAlign")));
			this.mAddFolderLink.Visible = ((bool)(resources.GetObject("mAddFolderLink.Visible")));
			this.mAddFolderLink.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.mAddFolderLink_LinkClicked);
			//
			//selectNoneLabel
			//
			this.selectNoneLabel.AccessibleDescription = resources.GetString("selectNoneLabel.AccessibleDescription");
			this.selectNoneLabel.AccessibleName = resources.GetString("selectNoneLabel.AccessibleName");
			this.selectNoneLabel.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("selectNoneLabel.Anchor")));
			this.selectNoneLabel.AutoSize = ((bool)(resources.GetObject("selectNoneLabel.AutoSize")));
			this.selectNoneLabel.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("selectNoneLabel.Dock")));
			this.selectNoneLabel.Enabled = ((bool)(resources.GetObject("selectNoneLabel.Enabled")));
			this.selectNoneLabel.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.selectNoneLabel.Font = ((System.Drawing.Font)(resources.GetObject("selectNoneLabel.Font")));
			this.selectNoneLabel.ForeColor = System.Drawing.Color.Black;
			this.selectNoneLabel.Image = ((System.Drawing.Image)(resources.GetObject("selectNoneLabel.Image")));
			this.selectNoneLabel.ImageAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("selectNoneLabel.ImageAlign")));
			this.selectNoneLabel.ImageIndex = ((int)(resources.GetObject("selectNoneLabel.ImageIndex")));
			this.selectNoneLabel.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("selectNoneLabel.ImeMode")));
			this.selectNoneLabel.LinkArea = ((System.Windows.Forms.LinkArea)(resources.GetObject("selectNoneLabel.LinkArea")));
			this.selectNoneLabel.LinkColor = System.Drawing.Color.Black;
			this.selectNoneLabel.Location = ((System.Drawing.Point)(resources.GetObject("selectNoneLabel.Location")));
			this.selectNoneLabel.Name = "selectNoneLabel";
			this.selectNoneLabel.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("selectNoneLabel.RightToLeft")));
			this.selectNoneLabel.Size = ((System.Drawing.Size)(resources.GetObject("selectNoneLabel.Size")));
			this.selectNoneLabel.TabIndex = ((int)(resources.GetObject("selectNoneLabel.TabIndex")));
			this.selectNoneLabel.TabStop = true;
			this.selectNoneLabel.Text = resources.GetString("selectNoneLabel.Text");
			this.selectNoneLabel.TextAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("selectNoneLabel.TextAlign")));
			this.selectNoneLabel.Visible = ((bool)(resources.GetObject("selectNoneLabel.Visible")));
			this.selectNoneLabel.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.selectNoneLabel_LinkClicked);
			//
			//selectAllLabel
			//
			this.selectAllLabel.AccessibleDescription = resources.GetString("selectAllLabel.AccessibleDescription");
			this.selectAllLabel.AccessibleName = resources.GetString("selectAllLabel.AccessibleName");
			this.selectAllLabel.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("selectAllLabel.Anchor")));
			this.selectAllLabel.AutoSize = ((bool)(resources.GetObject("selectAllLabel.AutoSize")));
			this.selectAllLabel.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("selectAllLabel.Dock")));
			this.selectAllLabel.Enabled = ((bool)(resources.GetObject("selectAllLabel.Enabled")));
			this.selectAllLabel.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.selectAllLabel.Font = ((System.Drawing.Font)(resources.GetObject("selectAllLabel.Font")));
			this.selectAllLabel.ForeColor = System.Drawing.Color.Black;
			this.selectAllLabel.Image = ((System.Drawing.Image)(resources.GetObject("selectAllLabel.Image")));
			this.selectAllLabel.ImageAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("selectAllLabel.ImageAlign")));
			this.selectAllLabel.ImageIndex = ((int)(resources.GetObject("selectAllLabel.ImageIndex")));
			this.selectAllLabel.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("selectAllLabel.ImeMode")));
			this.selectAllLabel.LinkArea = ((System.Windows.Forms.LinkArea)(resources.GetObject("selectAllLabel.LinkArea")));
			this.selectAllLabel.LinkColor = System.Drawing.Color.Black;
			this.selectAllLabel.Location = ((System.Drawing.Point)(resources.GetObject("selectAllLabel.Location")));
			this.selectAllLabel.Name = "selectAllLabel";
			this.selectAllLabel.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("selectAllLabel.RightToLeft")));
			this.selectAllLabel.Size = ((System.Drawing.Size)(resources.GetObject("selectAllLabel.Size")));
			this.selectAllLabel.TabIndex = ((int)(resources.GetObject("selectAllLabel.TabIndex")));
			this.selectAllLabel.TabStop = true;
			this.selectAllLabel.Text = resources.GetString("selectAllLabel.Text");
			this.selectAllLabel.TextAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("selectAllLabel.TextAlign")));
			this.selectAllLabel.Visible = ((bool)(resources.GetObject("selectAllLabel.Visible")));
			this.selectAllLabel.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.selectAllLabel_LinkClicked);
			//
			//mAddApplicationLink
			//
			this.mAddApplicationLink.AccessibleDescription = resources.GetString("mAddApplicationLink.AccessibleDescription");
			this.mAddApplicationLink.AccessibleName = resources.GetString("mAddApplicationLink.AccessibleName");
			this.mAddApplicationLink.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("mAddApplicationLink.Anchor")));
			this.mAddApplicationLink.AutoSize = ((bool)(resources.GetObject("mAddApplicationLink.AutoSize")));
			this.mAddApplicationLink.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("mAddApplicationLink.Dock")));
			this.mAddApplicationLink.Enabled = ((bool)(resources.GetObject("mAddApplicationLink.Enabled")));
			this.mAddApplicationLink.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.mAddApplicationLink.Font = ((System.Drawing.Font)(resources.GetObject("mAddApplicationLink.Font")));
			this.mAddApplicationLink.ForeColor = System.Drawing.Color.Black;
			this.mAddApplicationLink.Image = ((System.Drawing.Image)(resources.GetObject("mAddApplicationLink.Image")));
			this.mAddApplicationLink.ImageAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("mAddApplicationLink.ImageAlign")));
			this.mAddApplicationLink.ImageIndex = ((int)(resources.GetObject("mAddApplicationLink.ImageIndex")));
			this.mAddApplicationLink.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("mAddApplicationLink.ImeMode")));
			this.mAddApplicationLink.LinkArea = ((System.Windows.Forms.LinkArea)(resources.GetObject("mAddApplicationLink.LinkArea")));
			this.mAddApplicationLink.LinkColor = System.Drawing.Color.Black;
			this.mAddApplicationLink.Location = ((System.Drawing.Point)(resources.GetObject("mAddApplicationLink.Location")));
			this.mAddApplicationLink.Name = "mAddApplicationLink";
			this.mAddApplicationLink.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("mAddApplicationLink.RightToLeft")));
			this.mAddApplicationLink.Size = ((System.Drawing.Size)(resources.GetObject("mAddApplicationLink.Size")));
			this.mAddApplicationLink.TabIndex = ((int)(resources.GetObject("mAddApplicationLink.TabIndex")));
			this.mAddApplicationLink.TabStop = true;
			this.mAddApplicationLink.Text = resources.GetString("mAddApplicationLink.Text");
			this.mAddApplicationLink.TextAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("mAddApplicationLink.TextAlign")));
			this.mAddApplicationLink.Visible = ((bool)(resources.GetObject("mAddApplicationLink.Visible")));
			this.mAddApplicationLink.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.mAddApplicationLink_LinkClicked);
			//
			//mQuickPickListView
			//
			this.mQuickPickListView.AccessibleDescription = resources.GetString("mQuickPickListView.AccessibleDescription");
			this.mQuickPickListView.AccessibleName = resources.GetString("mQuickPickListView.AccessibleName");
			this.mQuickPickListView.Action = Galvilix.EvriMex.UI.ProcessingRulesAction.Include;
			this.mQuickPickListView.Alignment = ((System.Windows.Forms.ListViewAlignment)(resources.GetObject("mQuickPickListView.Alignment")));
			this.mQuickPickListView.AlternateBackColor = System.Drawing.Color.FromArgb(((System.Byte)(237)), ((System.Byte)(243)), ((System.Byte)(254)));
			this.mQuickPickListView.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("mQuickPickListView.Anchor")));
			this.mQuickPickListView.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("mQuickPickListView.BackgroundImage")));
			this.mQuickPickListView.CheckBoxes = true;
			this.mQuickPickListView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
			this.columnHeader1,
			this.columnHeader2,
			this.columnHeader3});
			this.mQuickPickListView.ContextMenu = this.QPLVInclude_contextMenu;
			this.mQuickPickListView.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("mQuickPickListView.Dock")));
			this.mQuickPickListView.Enabled = ((bool)(resources.GetObject("mQuickPickListView.Enabled")));
			this.mQuickPickListView.Font = ((System.Drawing.Font)(resources.GetObject("mQuickPickListView.Font")));
			this.mQuickPickListView.ForeColor = System.Drawing.Color.Black;
			this.mQuickPickListView.FullRowSelect = true;
			this.mQuickPickListView.GridLines = true;
			this.mQuickPickListView.HideSelection = false;
			this.mQuickPickListView.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("mQuickPickListView.ImeMode")));
			this.mQuickPickListView.LabelWrap = ((bool)(resources.GetObject("mQuickPickListView.LabelWrap")));
			this.mQuickPickListView.Location = ((System.Drawing.Point)(resources.GetObject("mQuickPickListView.Location")));
			this.mQuickPickListView.MultiSelect = false;
			this.mQuickPickListView.Name = "mQuickPickListView";
			this.mQuickPickListView.ProviderInstance = new System.Guid("00000000-0000-0000-0000-000000000000");
			this.mQuickPickListView.ProviderName = null;
			this.mQuickPickListView.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("mQuickPickListView.RightToLeft")));
			this.mQuickPickListView.Size = ((System.Drawing.Size)(resources.GetObject("mQuickPickListView.Size")));
			this.mQuickPickListView.TabIndex = ((int)(resources.GetObject("mQuickPickListView.TabIndex")));
			this.mQuickPickListView.Tally = null;
			this.mQuickPickListView.Text = resources.GetString("mQuickPickListView.Text");
			this.mQuickPickListView.View = System.Windows.Forms.View.Details;
			this.mQuickPickListView.Visible = ((bool)(resources.GetObject("mQuickPickListView.Visible")));
			this.mQuickPickListView.MouseDown += new System.Windows.Forms.MouseEventHandler(this.mQuickPickListView_MouseDown);
			this.mQuickPickListView.MouseUp += new System.Windows.Forms.MouseEventHandler(this.mQuickPickListView_MouseUp);
			this.mQuickPickListView.ItemCheck += new System.Windows.Forms.ItemCheckEventHandler(this.mQuickPickListView_ItemCheck);
			//
			//QPLVInclude_contextMenu
			//
			this.QPLVInclude_contextMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
			this.mRemoveMenuItem});
			this.QPLVInclude_contextMenu.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("QPLVInclude_contextMenu.RightToLeft")));
			//
			//mRemoveMenuItem
			//
			this.mRemoveMenuItem.Enabled = ((bool)(resources.GetObject("mRemoveMenuItem.Enabled")));
			this.mRemoveMenuItem.Index = 0;
			this.mRemoveMenuItem.Shortcut = ((System.Windows.Forms.Shortcut)(resources.GetObject("mRemoveMenuItem.Shortcut")));
			this.mRemoveMenuItem.ShowShortcut = ((bool)(resources.GetObject("mRemoveMenuItem.ShowShortcut")));
			this.mRemoveMenuItem.Text = resources.GetString("mRemoveMenuItem.Text");
			this.mRemoveMenuItem.Visible = ((bool)(resources.GetObject("mRemoveMenuItem.Visible")));
			this.mRemoveMenuItem.Click += new System.EventHandler(this.mRemoveMenuItem_Click);
			//
			//columnHeader1
			//
			this.columnHeader1.Text = resources.GetString("columnHeader1.Text");
			this.columnHeader1.TextAlign = ((System.Windows.Forms.HorizontalAlignment)(resources.GetObject("columnHeader1.TextAlign")));
			this.columnHeader1.Width = ((int)(resources.GetObject("columnHeader1.Width")));
			//
			//columnHeader2
			//
			this.columnHeader2.Text = resources.GetString("columnHeader2.Text");
			this.columnHeader2.TextAlign = ((System.Windows.Forms.HorizontalAlignment)(resources.GetObject("columnHeader2.TextAlign")));
			this.columnHeader2.Width = ((int)(resources.GetObject("columnHeader2.Width")));
			//
			//columnHeader3
			//
			this.columnHeader3.Text = resources.GetString("columnHeader3.Text");
			this.columnHeader3.TextAlign = ((System.Windows.Forms.HorizontalAlignment)(resources.GetObject("columnHeader3.TextAlign")));
			this.columnHeader3.Width = ((int)(resources.GetObject("columnHeader3.Width")));
			//
			//mAvailableSpaceBar
			//
			this.mAvailableSpaceBar.AccessibleDescription = resources.GetString("mAvailableSpaceBar.AccessibleDescription");
			this.mAvailableSpaceBar.AccessibleName = resources.GetString("mAvailableSpaceBar.AccessibleName");
			this.mAvailableSpaceBar.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("mAvailableSpaceBar.Anchor")));
			this.mAvailableSpaceBar.AutoScroll = ((bool)(resources.GetObject("mAvailableSpaceBar.AutoScroll")));
			this.mAvailableSpaceBar.AutoScrollMargin = ((System.Drawing.Size)(resources.GetObject("mAvailableSpaceBar.AutoScrollMargin")));
			this.mAvailableSpaceBar.AutoScrollMinSize = ((System.Drawing.Size)(resources.GetObject("mAvailableSpaceBar.AutoScrollMinSize")));
			this.mAvailableSpaceBar.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("mAvailableSpaceBar.BackgroundImage")));
			this.mAvailableSpaceBar.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("mAvailableSpaceBar.Dock")));
			this.mAvailableSpaceBar.DrawBorders = true;
			this.mAvailableSpaceBar.Enabled = ((bool)(resources.GetObject("mAvailableSpaceBar.Enabled")));
			this.mAvailableSpaceBar.Font = ((System.Drawing.Font)(resources.GetObject("mAvailableSpaceBar.Font")));
			this.mAvailableSpaceBar.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("mAvailableSpaceBar.ImeMode")));
			this.mAvailableSpaceBar.Location = ((System.Drawing.Point)(resources.GetObject("mAvailableSpaceBar.Location")));
			this.mAvailableSpaceBar.Name = "mAvailableSpaceBar";
			this.mAvailableSpaceBar.ProgressBarColorUsed = System.Drawing.Color.Blue;
			this.mAvailableSpaceBar.ProgressBarColorValue = System.Drawing.Color.LightBlue;
			this.mAvailableSpaceBar.ProgressBarColorValueError = System.Drawing.Color.Red;
			this.mAvailableSpaceBar.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("mAvailableSpaceBar.RightToLeft")));
			this.mAvailableSpaceBar.Size = ((System.Drawing.Size)(resources.GetObject("mAvailableSpaceBar.Size")));
			this.mAvailableSpaceBar.TabIndex = ((int)(resources.GetObject("mAvailableSpaceBar.TabIndex")));
			this.mAvailableSpaceBar.Visible = ((bool)(resources.GetObject("mAvailableSpaceBar.Visible")));
			this.mAvailableSpaceBar.Load += new System.EventHandler(this.mAvailableSpaceBar_Load);
			//
			//mAvailableStorageLabel
			//
			this.mAvailableStorageLabel.AccessibleDescription = resources.GetString("mAvailableStorageLabel.AccessibleDescription");
			this.mAvailableStorageLabel.AccessibleName = resources.GetString("mAvailableStorageLabel.AccessibleName");
			this.mAvailableStorageLabel.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("mAvailableStorageLabel.Anchor")));
			this.mAvailableStorageLabel.AutoSize = ((bool)(resources.GetObject("mAvailableStorageLabel.AutoSize")));
			this.mAvailableStorageLabel.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("mAvailableStorageLabel.Dock")));
			this.mAvailableStorageLabel.Enabled = ((bool)(resources.GetObject("mAvailableStorageLabel.Enabled")));
			this.mAvailableStorageLabel.Font = ((System.Drawing.Font)(resources.GetObject("mAvailableStorageLabel.Font")));
			this.mAvailableStorageLabel.Image = ((System.Drawing.Image)(resources.GetObject("mAvailableStorageLabel.Image")));
			this.mAvailableStorageLabel.ImageAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("mAvailableStorageLabel.ImageAlign")));
			this.mAvailableStorageLabel.ImageIndex = ((int)(resources.GetObject("mAvailableStorageLabel.ImageIndex")));
			this.mAvailableStorageLabel.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("mAvailableStorageLabel.ImeMode")));
			this.mAvailableStorageLabel.Location = ((System.Drawing.Point)(resources.GetObject("mAvailableStorageLabel.Location")));
			this.mAvailableStorageLabel.Name = "mAvailableStorageLabel";
			this.mAvailableStorageLabel.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("mAvailableStorageLabel.RightToLeft")));
			this.mAvailableStorageLabel.Size = ((System.Drawing.Size)(resources.GetObject("mAvailableStorageLabel.Size")));
			this.mAvailableStorageLabel.TabIndex = ((int)(resources.GetObject("mAvailableStorageLabel.TabIndex")));
			this.mAvailableStorageLabel.Text = resources.GetString("mAvailableStorageLabel.Text");
			this.mAvailableStorageLabel.TextAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("mAvailableStorageLabel.TextAlign")));
			this.mAvailableStorageLabel.Visible = ((bool)(resources.GetObject("mAvailableStorageLabel.Visible")));
			//
			//mUpdateTimer
			//
			this.mUpdateTimer.Interval = 1000;
			this.mUpdateTimer.Tick += new System.EventHandler(this.mUpdateTimer_Tick);
			//
			//label1
			//
			this.label1.AccessibleDescription = resources.GetString("label1.AccessibleDescription");
			this.label1.AccessibleName = resources.GetString("label1.AccessibleName");
			this.label1.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("label1.Anchor")));
			this.label1.AutoSize = ((bool)(resources.GetObject("label1.AutoSize")));
			this.label1.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("label1.Dock")));
			this.label1.Enabled = ((bool)(resources.GetObject("label1.Enabled")));
			this.label1.Font = ((System.Drawing.Font)(resources.GetObject("label1.Font")));
			this.label1.Image = ((System.Drawing.Image)(resources.GetObject("label1.Image")));
			this.label1.ImageAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("label1.ImageAlign")));
			this.label1.ImageIndex = ((int)(resources.GetObject("label1.ImageIndex")));
			this.label1.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("label1.ImeMode")));
			this.label1.Location = ((System.Drawing.Point)(resources.GetObject("label1.Location")));
			this.label1.Name = "label1";
			this.label1.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("label1.RightToLeft")));
			this.label1.Size = ((System.Drawing.Size)(resources.GetObject("label1.Size")));
			this.label1.TabIndex = ((int)(resources.GetObject("label1.TabIndex")));
			this.label1.Text = resources.GetString("label1.Text");
			this.label1.TextAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("label1.TextAlign")));
			this.label1.Visible = ((bool)(resources.GetObject("label1.Visible")));
			//
			//mScanningLabel
			//
			this.mScanningLabel.AccessibleDescription = resources.GetString("mScanningLabel.AccessibleDescription");
			this.mScanningLabel.AccessibleName = resources.GetString("mScanningLabel.AccessibleName");
			this.mScanningLabel.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("mScanningLabel.Anchor")));
			this.mScanningLabel.AutoSize = ((bool)(resources.GetObject("mScanningLabel.AutoSize")));
			this.mScanningLabel.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("mScanningLabel.Dock")));
			this.mScanningLabel.Enabled = ((bool)(resources.GetObject("mScanningLabel.Enabled")));
			this.mScanningLabel.Font = ((System.Drawing.Font)(resources.GetObject("mScanningLabel.Font")));
			this.mScanningLabel.Image = ((System.Drawing.Image)(resources.GetObject("mScanningLabel.Image")));
			this.mScanningLabel.ImageAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("mScanningLabel.ImageAlign")));
			this.mScanningLabel.ImageIndex = ((int)(resources.GetObject("mScanningLabel.ImageIndex")));
			this.mScanningLabel.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("mScanningLabel.ImeMode")));
			this.mScanningLabel.Location = ((System.Drawing.Point)(resources.GetObject("mScanningLabel.Location")));
			this.mScanningLabel.Name = "mScanningLabel";
			this.mScanningLabel.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("mScanningLabel.RightToLeft")));
			this.mScanningLabel.Size = ((System.Drawing.Size)(resources.GetObject("mScanningLabel.Size")));
			this.mScanningLabel.TabIndex = ((int)(resources.GetObject("mScanningLabel.TabIndex")));
			this.mScanningLabel.Text = resources.GetString("mScanningLabel.Text");
			this.mScanningLabel.TextAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("mScanningLabel.TextAlign")));
			this.mScanningLabel.Visible = ((bool)(resources.GetObject("mScanningLabel.Visible")));
			//
			//mSpaceInfoPanel
			//
			this.mSpaceInfoPanel.AccessibleDescription = resources.GetString("mSpaceInfoPanel.AccessibleDescription");
			this.mSpaceInfoPanel.AccessibleName = resources.GetString("mSpaceInfoPanel.AccessibleName");
			this.mSpaceInfoPanel.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("mSpaceInfoPanel.Anchor")));
			this.mSpaceInfoPanel.AutoScroll = ((bool)(resources.GetObject("mSpaceInfoPanel.AutoScroll")));
			this.mSpaceInfoPanel.AutoScrollMargin = ((System.Drawing.Size)(resources.GetObject("mSpaceInfoPanel.AutoScrollMargin")));
			this.mSpaceInfoPanel.AutoScrollMinSize = ((System.Drawing.Size)(resources.GetObject("mSpaceInfoPanel.AutoScrollMinSize")));
			this.mSpaceInfoPanel.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("mSpaceInfoPanel.BackgroundImage")));
			this.mSpaceInfoPanel.Controls.Add(this.mAvailableSpaceBar);
			this.mSpaceInfoPanel.Controls.Add(this.mAvailableStorageLabel);
			this.mSpaceInfoPanel.Controls.Add(this.label1);
			this.mSpaceInfoPanel.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("mSpaceInfoPanel.Dock")));
			this.mSpaceInfoPanel.Enabled = ((bool)(resources.GetObject("mSpaceInfoPanel.Enabled")));
			this.mSpaceInfoPanel.Font = ((System.Drawing.Font)(resources.GetObject("mSpaceInfoPanel.Font")));
			this.mSpaceInfoPanel.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("mSpaceInfoPanel.ImeMode")));
			this.mSpaceInfoPanel.Location = ((System.Drawing.Point)(resources.GetObject("mSpaceInfoPanel.Location")));
			this.mSpaceInfoPanel.Name = "mSpaceInfoPanel";
			this.mSpaceInfoPanel.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("mSpaceInfoPanel.RightToLeft")));
			this.mSpaceInfoPanel.Size = ((System.Drawing.Size)(resources.GetObject("mSpaceInfoPanel.Size")));
			this.mSpaceInfoPanel.TabIndex = ((int)(resources.GetObject("mSpaceInfoPanel.TabIndex")));
			this.mSpaceInfoPanel.Text = resources.GetString("mSpaceInfoPanel.Text");
			this.mSpaceInfoPanel.Visible = ((bool)(resources.GetObject("mSpaceInfoPanel.Visible")));
			//
			//mTallyLabel
			//
			this.mTallyLabel.AccessibleDescription = resources.GetString("mTallyLabel.AccessibleDescription");
			this.mTallyLabel.AccessibleName = resources.GetString("mTallyLabel.AccessibleName");
			this.mTallyLabel.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("mTallyLabel.Anchor")));
			this.mTallyLabel.AutoSize = ((bool)(resources.GetObject("mTallyLabel.AutoSize")));
			this.mTallyLabel.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("mTallyLabel.Dock")));
			this.mTallyLabel.Enabled = ((bool)(resources.GetObject("mTallyLabel.Enabled")));
			this.mTallyLabel.Font = ((System.Drawing.Font)(resources.GetObject("mTallyLabel.Font")));
			this.mTallyLabel.Image = ((System.Drawing.Image)(resources.GetObject("mTallyLabel.Image")));
			this.mTallyLabel.ImageAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("mTallyLabel.ImageAlign")));
			this.mTallyLabel.ImageIndex = ((int)(resources.GetObject("mTallyLabel.ImageIndex")));
			this.mTallyLabel.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("mTallyLabel.ImeMode")));
			this.mTallyLabel.Location = ((System.Drawing.Point)(resources.GetObject("mTallyLabel.Location")));
			this.mTallyLabel.Name = "mTallyLabel";
			this.mTallyLabel.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("mTallyLabel.RightToLeft")));
			this.mTallyLabel.Size = ((System.Drawing.Size)(resources.GetObject("mTallyLabel.Size")));
			this.mTallyLabel.TabIndex = ((int)(resources.GetObject("mTallyLabel.TabIndex")));
			this.mTallyLabel.Text = resources.GetString("mTallyLabel.Text");
			this.mTallyLabel.TextAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("mTallyLabel.TextAlign")));
			this.mTallyLabel.Visible = ((bool)(resources.GetObject("mTallyLabel.Visible")));
			//
			//label2
			//
			this.label2.AccessibleDescription = resources.GetString("label2.AccessibleDescription");
			this.label2.AccessibleName = resources.GetString("label2.AccessibleName");
			this.label2.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("label2.Anchor")));
			this.label2.AutoSize = ((bool)(resources.GetObject("label2.AutoSize")));
			this.label2.BackColor = System.Drawing.Color.Transparent;
			this.label2.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("label2.Dock")));
			this.label2.Enabled = ((bool)(resources.GetObject("label2.Enabled")));
			this.label2.Font = ((System.Drawing.Font)(resources.GetObject("label2.Font")));
			this.label2.Image = ((System.Drawing.Image)(resources.GetObject("label2.Image")));
			this.label2.ImageAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("label2.ImageAlign")));
			this.label2.ImageIndex = ((int)(resources.GetObject("label2.ImageIndex")));
			this.label2.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("label2.ImeMode")));
			this.label2.Location = ((System.Drawing.Point)(resources.GetObject("label2.Location")));
			this.label2.Name = "label2";
			this.label2.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("label2.RightToLeft")));
			this.label2.Size = ((System.Drawing.Size)(resources.GetObject("label2.Size")));
			this.label2.TabIndex = ((int)(resources.GetObject("label2.TabIndex")));
			this.label2.Text = resources.GetString("label2.Text");
			this.label2.TextAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("label2.TextAlign")));
			this.label2.Visible = ((bool)(resources.GetObject("label2.Visible")));
			//
			//tabItem1
			//
			this.tabItem1.Name = "tabItem1";
			this.tabItem1.Text = "tabItem1";
			//
			//tabItem2
			//
			this.tabItem2.Name = "tabItem2";
			this.tabItem2.Text = "My Tab";
			//
			//dotNetBarManager1
			//
			this.dotNetBarManager1.BottomDockSite = null;
			this.dotNetBarManager1.DefinitionName = "";
			this.dotNetBarManager1.LeftDockSite = null;
			this.dotNetBarManager1.ParentForm = null;
			this.dotNetBarManager1.RightDockSite = null;
			this.dotNetBarManager1.TopDockSite = null;
			//
			//barBottomDockSite
			//
			this.barBottomDockSite.AccessibleDescription = resources.GetString("barBottomDockSite.AccessibleDescription");
			this.barBottomDockSite.AccessibleName = resources.GetString("barBottomDockSite.AccessibleName");
			this.barBottomDockSite.AccessibleRole = System.Windows.Forms.AccessibleRole.Window;
			this.barBottomDockSite.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("barBottomDockSite.Anchor")));
			this.barBottomDockSite.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("barBottomDockSite.BackgroundImage")));
			this.barBottomDockSite.BackgroundImageAlpha = ((System.Byte)(255));
			this.barBottomDockSite.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("barBottomDockSite.Dock")));
			this.barBottomDockSite.Enabled = ((bool)(resources.GetObject("barBottomDockSite.Enabled")));
			this.barBottomDockSite.Font = ((System.Drawing.Font)(resources.GetObject("barBottomDockSite.Font")));
			this.barBottomDockSite.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("barBottomDockSite.ImeMode")));
			this.barBottomDockSite.Location = ((System.Drawing.Point)(resources.GetObject("barBottomDockSite.Location")));
			this.barBottomDockSite.Name = "barBottomDockSite";
			this.barBottomDockSite.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("barBottomDockSite.RightToLeft")));
			this.barBottomDockSite.Size = ((System.Drawing.Size)(resources.GetObject("barBottomDockSite.Size")));
			this.barBottomDockSite.TabIndex = ((int)(resources.GetObject("barBottomDockSite.TabIndex")));
			this.barBottomDockSite.TabStop = false;
			this.barBottomDockSite.Text = resources.GetString("barBottomDockSite.Text");
			this.barBottomDockSite.Visible = ((bool)(resources.GetObject("barBottomDockSite.Visible")));
			//
			//barLeftDockSite
			//
			this.barLeftDockSite.AccessibleDescription = resources.GetString("barLeftDockSite.AccessibleDescription");
			this.barLeftDockSite.AccessibleName = resources.GetString("barLeftDockSite.AccessibleName");
			this.barLeftDockSite.AccessibleRole = System.Windows.Forms.AccessibleRole.Window;
			this.barLeftDockSite.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("barLeftDockSite.Anchor")));
			this.barLeftDockSite.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("barLeftDockSite.BackgroundImage")));
			this.barLeftDockSite.BackgroundImageAlpha = ((System.Byte)(255));
			this.barLeftDockSite.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("barLeftDockSite.Dock")));
			this.barLeftDockSite.Enabled = ((bool)(resources.GetObject("barLeftDockSite.Enabled")));
			this.barLeftDockSite.Font = ((System.Drawing.Font)(resources.GetObject("barLeftDockSite.Font")));
			this.barLeftDockSite.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("barLeftDockSite.ImeMode")));
			this.barLeftDockSite.Location = ((System.Drawing.Point)(resources.GetObject("barLeftDockSite.Location")));
			this.barLeftDockSite.Name = "barLeftDockSite";
			this.barLeftDockSite.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("barLeftDockSite.RightToLeft")));
			this.barLeftDockSite.Size = ((System.Drawing.Size)(resources.GetObject("barLeftDockSite.Size")));
			this.barLeftDockSite.TabIndex = ((int)(resources.GetObject("barLeftDockSite.TabIndex")));
			this.barLeftDockSite.TabStop = false;
			this.barLeftDockSite.Text = resources.GetString("barLeftDockSite.Text");
			this.barLeftDockSite.Visible = ((bool)(resources.GetObject("barLeftDockSite.Visible")));
			//
			//barRightDockSite
			//
			this.barRightDockSite.AccessibleDescription = resources.GetString("barRightDockSite.AccessibleDescription");
			this.barRightDockSite.AccessibleName = resources.GetString("barRightDockSite.AccessibleName");
			this.barRightDockSite.AccessibleRole = System.Windows.Forms.AccessibleRole.Window;
			this.barRightDockSite.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("barRightDockSite.Anchor")));
			this.barRightDockSite.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("barRightDockSite.BackgroundImage")));
			this.barRightDockSite.BackgroundImageAlpha = ((System.Byte)(255));
			this.barRightDockSite.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("barRightDockSite.Dock")));
			this.barRightDockSite.Enabled = ((bool)(resources.GetObject("barRightDockSite.Enabled")));
			this.barRightDockSite.Font = ((System.Drawing.Font)(resources.GetObject("barRightDockSite.Font")));
			this.barRightDockSite.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("barRightDockSite.ImeMode")));
			this.barRightDockSite.Location = ((System.Drawing.Point)(resources.GetObject("barRightDockSite.Location")));
			this.barRightDockSite.Name = "barRightDockSite";
			this.barRightDockSite.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("barRightDockSite.RightToLeft")));
			this.barRightDockSite.Size = ((System.Drawing.Size)(resources.GetObject("barRightDockSite.Size")));
			this.barRightDockSite.TabIndex = ((int)(resources.GetObject("barRightDockSite.TabIndex")));
			this.barRightDockSite.TabStop = false;
			this.barRightDockSite.Text = resources.GetString("barRightDockSite.Text");
			this.barRightDockSite.Visible = ((bool)(resources.GetObject("barRightDockSite.Visible")));
			//
			//barTopDockSite
			//
			this.barTopDockSite.AccessibleDescription = resources.GetString("barTopDockSite.AccessibleDescription");
			this.barTopDockSite.AccessibleName = resources.GetString("barTopDockSite.AccessibleName");
			this.barTopDockSite.AccessibleRole = System.Windows.Forms.AccessibleRole.Window;
			this.barTopDockSite.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("barTopDockSite.Anchor")));
			this.barTopDockSite.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("barTopDockSite.BackgroundImage")));
			this.barTopDockSite.BackgroundImageAlpha = ((System.Byte)(255));
			this.barTopDockSite.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("barTopDockSite.Dock")));
			this.barTopDockSite.Enabled = ((bool)(resources.GetObject("barTopDockSite.Enabled")));
			this.barTopDockSite.Font = ((System.Drawing.Font)(resources.GetObject("barTopDockSite.Font")));
			this.barTopDockSite.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("barTopDockSite.ImeMode")));
			this.barTopDockSite.Location = ((System.Drawing.Point)(resources.GetObject("barTopDockSite.Location")));
			this.barTopDockSite.Name = "barTopDockSite";
			this.barTopDockSite.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("barTopDockSite.RightToLeft")));
			this.barTopDockSite.Size = ((System.Drawing.Size)(resources.GetObject("barTopDockSite.Size")));
			this.barTopDockSite.TabIndex = ((int)(resources.GetObject("barTopDockSite.TabIndex")));
			this.barTopDockSite.TabStop = false;
			this.barTopDockSite.Text = resources.GetString("barTopDockSite.Text");
			this.barTopDockSite.Visible = ((bool)(resources.GetObject("barTopDockSite.Visible")));
			//
			//tabItem3
			//
			this.tabItem3.Name = "tabItem3";
			this.tabItem3.Text = "tabItem3";
			//
			//mSelectionTabControl
			//
			this.mSelectionTabControl.AccessibleDescription = resources.GetString("mSelectionTabControl.AccessibleDescription");
			this.mSelectionTabControl.AccessibleName = resources.GetString("mSelectionTabControl.AccessibleName");
			this.mSelectionTabControl.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("mSelectionTabControl.Anchor")));
			this.mSelectionTabControl.AutoScroll = ((bool)(resources.GetObject("mSelectionTabControl.AutoScroll")));
			this.mSelectionTabControl.AutoScrollMargin = ((System.Drawing.Size)(resources.GetObject("mSelectionTabControl.AutoScrollMargin")));
			this.mSelectionTabControl.AutoScrollMinSize = ((System.Drawing.Size)(resources.GetObject("mSelectionTabControl.AutoScrollMinSize")));
			this.mSelectionTabControl.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("mSelectionTabControl.BackgroundImage")));
			this.mSelectionTabControl.CanReorderTabs = false;
			this.mSelectionTabControl.ColorScheme.TabBackground = System.Drawing.SystemColors.ControlLightLight;
			this.mSelectionTabControl.ColorScheme.TabItemBackground2 = System.Drawing.SystemColors.ControlLightLight;
			this.mSelectionTabControl.ColorScheme.TabPanelBackground = System.Drawing.SystemColors.Control;
			this.mSelectionTabControl.ColorScheme.TabPanelBackground2 = System.Drawing.SystemColors.Control;
			this.mSelectionTabControl.Controls.Add(this.tabControlPanel1);
			this.mSelectionTabControl.Controls.Add(this.tabControlPanel2);
			this.mSelectionTabControl.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("mSelectionTabControl.Dock")));
			this.mSelectionTabControl.Enabled = ((bool)(resources.GetObject("mSelectionTabControl.Enabled")));
			this.mSelectionTabControl.Font = ((System.Drawing.Font)(resources.GetObject("mSelectionTabControl.Font")));
			this.mSelectionTabControl.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("mSelectionTabControl.ImeMode")));
			this.mSelectionTabControl.Location = ((System.Drawing.Point)(resources.GetObject("mSelectionTabControl.Location")));
			this.mSelectionTabControl.Name = "mSelectionTabControl";
			this.mSelectionTabControl.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("mSelectionTabControl.RightToLeft")));
			this.mSelectionTabControl.SelectedTabFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold);
			this.mSelectionTabControl.SelectedTabIndex = 0;
			this.mSelectionTabControl.Size = ((System.Drawing.Size)(resources.GetObject("mSelectionTabControl.Size")));
			this.mSelectionTabControl.Style = DevComponents.DotNetBar.eTabStripStyle.Dock;
			this.mSelectionTabControl.TabAlignment = DevComponents.DotNetBar.eTabStripAlignment.Left;
			this.mSelectionTabControl.TabIndex = ((int)(resources.GetObject("mSelectionTabControl.TabIndex")));
			this.mSelectionTabControl.TabLayoutType = DevComponents.DotNetBar.eTabLayoutType.FixedWithNavigationBox;
			this.mSelectionTabControl.Tabs.Add(this.mIncludeTabItem);
			this.mSelectionTabControl.Tabs.Add(this.mExcludeTabItem);
			this.mSelectionTabControl.Visible = ((bool)(resources.GetObject("mSelectionTabControl.Visible")));
			//
			//tabControlPanel1
			//
			this.tabControlPanel1.AccessibleDescription = resources.GetString("tabControlPanel1.AccessibleDescription");
			this.tabControlPanel1.AccessibleName = resources.GetString("tabControlPanel1.AccessibleName");
			this.tabControlPanel1.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("tabControlPanel1.Anchor")));
			this.tabControlPanel1.AutoScroll = ((bool)(resources.GetObject("tabControlPanel1.AutoScroll")));
			this.tabControlPanel1.AutoScrollMargin = ((System.Drawing.Size)(resources.GetObject("tabControlPanel1.AutoScrollMargin")));
			this.tabControlPanel1.AutoScrollMinSize = ((System.Drawing.Size)(resources.GetObject("tabControlPanel1.AutoScrollMinSize")));
			this.tabControlPanel1.ColorSchemeStyle = DevComponents.DotNetBar.eDotNetBarStyle.OfficeXP;
			this.tabControlPanel1.Controls.Add(this.label4);
			this.tabControlPanel1.Controls.Add(this.itemGroupBox);
			this.tabControlPanel1.Controls.Add(this.backupMyComputer);
			this.tabControlPanel1.Controls.Add(this.backupSpecificItems);
			this.tabControlPanel1.Controls.Add(this.label2);
			this.tabControlPanel1.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("tabControlPanel1.Dock")));
			this.tabControlPanel1.DockPadding.All = 1;
			this.tabControlPanel1.Enabled = ((bool)(resources.GetObject("tabControlPanel1.Enabled")));
			this.tabControlPanel1.Font = ((System.Drawing.Font)(resources.GetObject("tabControlPanel1.Font")));
			this.tabControlPanel1.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("tabControlPanel1.ImeMode")));
			this.tabControlPanel1.Location = ((System.Drawing.Point)(resources.GetObject("tabControlPanel1.Location")));
			this.tabControlPanel1.Name = "tabControlPanel1";
			this.tabControlPanel1.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("tabControlPanel1.RightToLeft")));
			this.tabControlPanel1.Size = ((System.Drawing.Size)(resources.GetObject("tabControlPanel1.Size")));
			this.tabControlPanel1.Style.BackColor1.Color = System.Drawing.SystemColors.Control;
			this.tabControlPanel1.Style.BackColor2.Color = System.Drawing.SystemColors.Control;
			this.tabControlPanel1.Style.Border = DevComponents.DotNetBar.eBorderType.SingleLine;
			this.tabControlPanel1.Style.BorderColor.Color = System.Drawing.Color.FromArgb(((System.Byte)(157)), ((System.Byte)(157)), ((System.Byte)(161)));
			this.tabControlPanel1.Style.BorderSide = ((DevComponents.DotNetBar.eBorderSide)(DevComponents.DotNetBar.eBorderSide.Left | DevComponents.DotNetBar.eBorderSide.Bottom | DevComponents.DotNetBar.eBorderSide.Right));
			this.tabControlPanel1.Style.GradientAngle = -90;
			this.tabControlPanel1.TabIndex = ((int)(resources.GetObject("tabControlPanel1.TabIndex")));
			this.tabControlPanel1.TabItem = this.mIncludeTabItem;
			this.tabControlPanel1.Text = resources.GetString("tabControlPanel1.Text");
			this.tabControlPanel1.Visible = ((bool)(resources.GetObject("tabControlPanel1.Visible")));
			//
			//label4
			//
			this.label4.AccessibleDescription = resources.GetString("label4.AccessibleDescription");
			this.label4.AccessibleName = resources.GetString("label4.AccessibleName");
			this.label4.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("label4.Anchor")));
			this.label4.AutoSize = ((bool)(resources.GetObject("label4.AutoSize")));
			this.label4.BackColor = System.Drawing.Color.Transparent;
			this.label4.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("label4.Dock")));
			this.label4.Enabled = ((bool)(resources.GetObject("label4.Enabled")));
			this.label4.Font = ((System.Drawing.Font)(resources.GetObject("label4.Font")));
			this.label4.Image = ((System.Drawing.Image)(resources.GetObject("label4.Image")));
			this.label4.ImageAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("label4.ImageAlign")));
			this.label4.ImageIndex = ((int)(resources.GetObject("label4.ImageIndex")));
			this.label4.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("label4.ImeMode")));
			this.label4.Location = ((System.Drawing.Point)(resources.GetObject("label4.Location")));
			this.label4.Name = "label4";
			this.label4.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("label4.RightToLeft")));
			this.label4.Size = ((System.Drawing.Size)(resources.GetObject("label4.Size")));
			this.label4.TabIndex = ((int)(resources.GetObject("label4.TabIndex")));
			this.label4.Text = resources.GetString("label4.Text");
			this.label4.TextAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("label4.TextAlign")));
			this.label4.Visible = ((bool)(resources.GetObject("label4.Visible")));
			//
			//mIncludeTabItem
			//
			this.mIncludeTabItem.AttachedControl = this.tabControlPanel1;
			this.mIncludeTabItem.Name = "mIncludeTabItem";
			this.mIncludeTabItem.Text = mRM.GetString("mIncludeTabItem.Text");
			//
			//tabControlPanel2
			//
			this.tabControlPanel2.AccessibleDescription = resources.GetString("tabControlPanel2.AccessibleDescription");
			this.tabControlPanel2.AccessibleName = resources.GetString("tabControlPanel2.AccessibleName");
			this.tabControlPanel2.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("tabControlPanel2.Anchor")));
			this.tabControlPanel2.AutoScroll = ((bool)(resources.GetObject("tabControlPanel2.AutoScroll")));
			this.tabControlPanel2.AutoScrollMargin = ((System.Drawing.Size)(resources.GetObject("tabControlPanel2.AutoScrollMargin")));
			this.tabControlPanel2.AutoScrollMinSize = ((System.Drawing.Size)(resources.GetObject("tabControlPanel2.AutoScrollMinSize")));
			this.tabControlPanel2.Controls.Add(this.label3);
			this.tabControlPanel2.Controls.Add(this.groupBox1);
			this.tabControlPanel2.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("tabControlPanel2.Dock")));
			this.tabControlPanel2.DockPadding.All = 1;
			this.tabControlPanel2.Enabled = ((bool)(resources.GetObject("tabControlPanel2.Enabled")));
			this.tabControlPanel2.Font = ((System.Drawing.Font)(resources.GetObject("tabControlPanel2.Font")));
			this.tabControlPanel2.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("tabControlPanel2.ImeMode")));
			this.tabControlPanel2.Location = ((System.Drawing.Point)(resources.GetObject("tabControlPanel2.Location")));
			this.tabControlPanel2.Name = "tabControlPanel2";
			this.tabControlPanel2.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("tabControlPanel2.RightToLeft")));
			this.tabControlPanel2.Size = ((System.Drawing.Size)(resources.GetObject("tabControlPanel2.Size")));
			this.tabControlPanel2.Style.BackColor1.Color = System.Drawing.SystemColors.Control;
			this.tabControlPanel2.Style.BackColor2.Color = System.Drawing.SystemColors.Control;
			this.tabControlPanel2.Style.Border = DevComponents.DotNetBar.eBorderType.SingleLine;
			this.tabControlPanel2.Style.BorderColor.Color = System.Drawing.Color.FromArgb(((System.Byte)(157)), ((System.Byte)(157)), ((System.Byte)(161)));
			this.tabControlPanel2.Style.BorderSide = ((DevComponents.DotNetBar.eBorderSide)(DevComponents.DotNetBar.eBorderSide.Left | DevComponents.DotNetBar.eBorderSide.Bottom | DevComponents.DotNetBar.eBorderSide.Right));
			this.tabControlPanel2.Style.GradientAngle = -90;
			this.tabControlPanel2.TabIndex = ((int)(resources.GetObject("tabControlPanel2.TabIndex")));
			this.tabControlPanel2.TabItem = this.mExcludeTabItem;
			this.tabControlPanel2.Text = resources.GetString("tabControlPanel2.Text");
			this.tabControlPanel2.Visible = ((bool)(resources.GetObject("tabControlPanel2.Visible")));
			//
			//label3
			//
			this.label3.AccessibleDescription = resources.GetString("label3.AccessibleDescription");
			this.label3.AccessibleName = resources.GetString("label3.AccessibleName");
			this.label3.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("label3.Anchor")));
			this.label3.AutoSize = ((bool)(resources.GetObject("label3.AutoSize")));
			this.label3.BackColor = System.Drawing.Color.Transparent;
			this.label3.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("label3.Dock")));
			this.label3.Enabled = ((bool)(resources.GetObject("label3.Enabled")));
			this.label3.Font = ((System.Drawing.Font)(resources.GetObject("label3.Font")));
			this.label3.Image = ((System.Drawing.Image)(resources.GetObject("label3.Image")));
			this.label3.ImageAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("label3.ImageAlign")));
			this.label3.ImageIndex = ((int)(resources.GetObject("label3.ImageIndex")));
			this.label3.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("label3.ImeMode")));
			this.label3.Location = ((System.Drawing.Point)(resources.GetObject("label3.Location")));
			this.label3.Name = "label3";
			this.label3.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("label3.RightToLeft")));
			this.label3.Size = ((System.Drawing.Size)(resources.GetObject("label3.Size")));
			this.label3.TabIndex = ((int)(resources.GetObject("label3.TabIndex")));
			this.label3.Text = resources.GetString("label3.Text");
			this.label3.TextAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("label3.TextAlign")));
			this.label3.Visible = ((bool)(resources.GetObject("label3.Visible")));
			//
			//groupBox1
			//
			this.groupBox1.AccessibleDescription = resources.GetString("groupBox1.AccessibleDescription");
			this.groupBox1.AccessibleName = resources.GetString("groupBox1.AccessibleName");
			this.groupBox1.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("groupBox1.Anchor")));
			this.groupBox1.BackColor = System.Drawing.Color.Transparent;
			this.groupBox1.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("groupBox1.BackgroundImage")));
			this.groupBox1.Controls.Add(this.mExcludeSelectNoneLinkLabel);
			this.groupBox1.Controls.Add(this.mExcludeSelectAllLinkLabel);
			this.groupBox1.Controls.Add(this.mExcludeAddFolderLinkLabel);
			this.groupBox1.Controls.Add(this.mExcludeAddApplicationLinkLabel);
			this.groupBox1.Controls.Add(this.mExcludeQuickPickListView);
			this.groupBox1.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("groupBox1.Dock")));
			this.groupBox1.Enabled = ((bool)(resources.GetObject("groupBox1.Enabled")));
			this.groupBox1.Font = ((System.Drawing.Font)(resources.GetObject("groupBox1.Font")));
			this.groupBox1.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("groupBox1.ImeMode")));
			this.groupBox1.Location = ((System.Drawing.Point)(resources.GetObject("groupBox1.Location")));
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("groupBox1.RightToLeft")));
			this.groupBox1.Size = ((System.Drawing.Size)(resources.GetObject("groupBox1.Size")));
			this.groupBox1.TabIndex = ((int)(resources.GetObject("groupBox1.TabIndex")));
			this.groupBox1.TabStop = false;
			this.groupBox1.Text = resources.GetString("groupBox1.Text");
			this.groupBox1.Visible = ((bool)(resources.GetObject("groupBox1.Visible")));
			//
			//mExcludeSelectNoneLinkLabel
			//
			this.mExcludeSelectNoneLinkLabel.AccessibleDescription = resources.GetString("mExcludeSelectNoneLinkLabel.AccessibleDescription");
			this.mExcludeSelectNoneLinkLabel.AccessibleName = resources.GetString("mExcludeSelectNoneLinkLabel.AccessibleName");
			this.mExcludeSelectNoneLinkLabel.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("mExcludeSelectNoneLinkLabel.Anchor")));
			this.mExcludeSelectNoneLinkLabel.AutoSize = ((bool)(resources.GetObject("mExcludeSelectNoneLinkLabel.AutoSize")));
			this.mExcludeSelectNoneLinkLabel.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("mExcludeSelectNoneLinkLabel.Dock")));
			this.mExcludeSelectNoneLinkLabel.Enabled = ((bool)(resources.GetObject("mExcludeSelectNoneLinkLabel.Enabled")));
			this.mExcludeSelectNoneLinkLabel.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.mExcludeSelectNoneLinkLabel.Font = ((System.Drawing.Font)(resources.GetObject("mExcludeSelectNoneLinkLabel.Font")));
			this.mExcludeSelectNoneLinkLabel.ForeColor = System.Drawing.Color.Black;
			this.mExcludeSelectNoneLinkLabel.Image = ((System.Drawing.Image)(resources.GetObject("mExcludeSelectNoneLinkLabel.Image")));
			this.mExcludeSelectNoneLinkLabel.ImageAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("mExcludeSelectNoneLinkLabel.ImageAlign")));
			this.mExcludeSelectNoneLinkLabel.ImageIndex = ((int)(resources.GetObject("mExcludeSelectNoneLinkLabel.ImageIndex")));
			this.mExcludeSelectNoneLinkLabel.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("mExcludeSelectNoneLinkLabel.ImeMode")));
			this.mExcludeSelectNoneLinkLabel.LinkArea = ((System.Windows.Forms.LinkArea)(resources.GetObject("mExcludeSelectNoneLinkLabel.LinkArea")));
			this.mExcludeSelectNoneLinkLabel.LinkColor = System.Drawing.Color.Black;
			this.mExcludeSelectNoneLinkLabel.Location = ((System.Drawing.Point)(resources.GetObject("mExcludeSelectNoneLinkLabel.Location")));
			this.mExcludeSelectNoneLinkLabel.Name = "mExcludeSelectNoneLinkLabel";
			this.mExcludeSelectNoneLinkLabel.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("mExcludeSelectNoneLinkLabel.RightToLeft")));
			this.mExcludeSelectNoneLinkLabel.Size = ((System.Drawing.Size)(resources.GetObject("mExcludeSelectNoneLinkLabel.Size")));
			this.mExcludeSelectNoneLinkLabel.TabIndex = ((int)(resources.GetObject("mExcludeSelectNoneLinkLabel.TabIndex")));
			this.mExcludeSelectNoneLinkLabel.TabStop = true;
			this.mExcludeSelectNoneLinkLabel.Text = resources.GetString("mExcludeSelectNoneLinkLabel.Text");
			this.mExcludeSelectNoneLinkLabel.TextAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("mExcludeSelectNoneLinkLabel.TextAlign")));
			this.mExcludeSelectNoneLinkLabel.Visible = ((bool)(resources.GetObject("mExcludeSelectNoneLinkLabel.Visible")));
			this.mExcludeSelectNoneLinkLabel.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.mExcludeSelectNoneLinkLabel_LinkClicked);
			//
			//mExcludeSelectAllLinkLabel
			//
			this.mExcludeSelectAllLinkLabel.AccessibleDescription = resources.GetString("mExcludeSelectAllLinkLabel.AccessibleDescription");
			this.mExcludeSelectAllLinkLabel.AccessibleName = resources.GetString("mExcludeSelectAllLinkLabel.AccessibleName");
			this.mExcludeSelectAllLinkLabel.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("mExcludeSelectAllLinkLabel.Anchor")));
			this.mExcludeSelectAllLinkLabel.AutoSize = ((bool)(resources.GetObject("mExcludeSelectAllLinkLabel.AutoSize")));
			this.mExcludeSelectAllLinkLabel.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("mExcludeSelectAllLinkLabel.Dock")));
			this.mExcludeSelectAllLinkLabel.Enabled = ((bool)(resources.GetObject("mExcludeSelectAllLinkLabel.Enabled")));
			this.mExcludeSelectAllLinkLabel.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.mExcludeSelectAllLinkLabel.Font = ((System.Drawing.Font)(resources.GetObject("mExcludeSelectAllLinkLabel.Font")));
			this.mExcludeSelectAllLinkLabel.ForeColor = System.Drawing.Color.Black;
			this.mExcludeSelectAllLinkLabel.Image = ((System.Drawing.Image)(resources.GetObject("mExcludeSelectAllLinkLabel.Image")));
			this.mExcludeSelectAllLinkLabel.ImageAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("mExcludeSelectAllLinkLabel.ImageAlign")));
			this.mExcludeSelectAllLinkLabel.ImageIndex = ((int)(resources.GetObject("mExcludeSelectAllLinkLabel.ImageIndex")));
			this.mExcludeSelectAllLinkLabel.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("mExcludeSelectAllLinkLabel.ImeMode")));
			this.mExcludeSelectAllLinkLabel.LinkArea = ((System.Windows.Forms.LinkArea)(resources.GetObject("mExcludeSelectAllLinkLabel.LinkArea")));
			this.mExcludeSelectAllLinkLabel.LinkColor = System.Drawing.Color.Black;
			this.mExcludeSelectAllLinkLabel.Location = ((System.Drawing.Point)(resources.GetObject("mExcludeSelectAllLinkLabel.Location")));
			this.mExcludeSelectAllLinkLabel.Name = "mExcludeSelectAllLinkLabel";
			this.mExcludeSelectAllLinkLabel.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("mExcludeSelectAllLinkLabel.RightToLeft")));
			this.mExcludeSelectAllLinkLabel.Size = ((System.Drawing.Size)(resources.GetObject("mExcludeSelectAllLinkLabel.Size")));
			this.mExcludeSelectAllLinkLabel.TabIndex = ((int)(resources.GetObject("mExcludeSelectAllLinkLabel.TabIndex")));
			this.mExcludeSelectAllLinkLabel.TabStop = true;
			this.mExcludeSelectAllLinkLabel.Text = resources.GetString("mExcludeSelectAllLinkLabel.Text");
			this.mExcludeSelectAllLinkLabel.TextAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("mExcludeSelectAllLinkLabel.TextAlign")));
			this.mExcludeSelectAllLinkLabel.Visible = ((bool)(resources.GetObject("mExcludeSelectAllLinkLabel.Visible")));
			this.mExcludeSelectAllLinkLabel.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.mExcludeSelectAllLinkLabel_LinkClicked);
			//
			//mExcludeAddFolderLinkLabel
			//
			this.mExcludeAddFolderLinkLabel.AccessibleDescription = resources.GetString("mExcludeAddFolderLinkLabel.AccessibleDescription");
			this.mExcludeAddFolderLinkLabel.AccessibleName = resources.GetString("mExcludeAddFolderLinkLabel.AccessibleName");
			this.mExcludeAddFolderLinkLabel.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("mExcludeAddFolderLinkLabel.Anchor")));
			this.mExcludeAddFolderLinkLabel.AutoSize = ((bool)(resources.GetObject("mExcludeAddFolderLinkLabel.AutoSize")));
			this.mExcludeAddFolderLinkLabel.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("mExcludeAddFolderLinkLabel.Dock")));
			this.mExcludeAddFolderLinkLabel.Enabled = ((bool)(resources.GetObject("mExcludeAddFolderLinkLabel.Enabled")));
			this.mExcludeAddFolderLinkLabel.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.mExcludeAddFolderLinkLabel.Font = ((System.Drawing.Font)(resources.GetObject("mExcludeAddFolderLinkLabel.Font")));
			this.mExcludeAddFolderLinkLabel.ForeColor = System.Drawing.Color.Black;
			this.mExcludeAddFolderLinkLabel.Image = ((System.Drawing.Image)(resources.GetObject("mExcludeAddFolderLinkLabel.Image")));
			this.mExcludeAddFolderLinkLabel.ImageAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("mExcludeAddFolderLinkLabel.ImageAlign")));
			this.mExcludeAddFolderLinkLabel.ImageIndex = ((int)(resources.GetObject("mExcludeAddFolderLinkLabel.ImageIndex")));
			this.mExcludeAddFolderLinkLabel.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("mExcludeAddFolderLinkLabel.ImeMode")));
			this.mExcludeAddFolderLinkLabel.LinkArea = ((System.Windows.Forms.LinkArea)(resources.GetObject("mExcludeAddFolderLinkLabel.LinkArea")));
			this.mExcludeAddFolderLinkLabel.LinkColor = System.Drawing.Color.Black;
			this.mExcludeAddFolderLinkLabel.Location = ((System.Drawing.Point)(resources.GetObject("mExcludeAddFolderLinkLabel.Location")));
			this.mExcludeAddFolderLinkLabel.Name = "mExcludeAddFolderLinkLabel";
			this.mExcludeAddFolderLinkLabel.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("mExcludeAddFolderLinkLabel.RightToLeft")));
			this.mExcludeAddFolderLinkLabel.Size = ((System.Drawing.Size)(resources.GetObject("mExcludeAddFolderLinkLabel.Size")));
			this.mExcludeAddFolderLinkLabel.TabIndex = ((int)(resources.GetObject("mExcludeAddFolderLinkLabel.TabIndex")));
			this.mExcludeAddFolderLinkLabel.TabStop = true;
			this.mExcludeAddFolderLinkLabel.Text = resources.GetString("mExcludeAddFolderLinkLabel.Text");
			this.mExcludeAddFolderLinkLabel.TextAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("mExcludeAddFolderLinkLabel.TextAlign")));
			this.mExcludeAddFolderLinkLabel.Visible = ((bool)(resources.GetObject("mExcludeAddFolderLinkLabel.Visible")));
			this.mExcludeAddFolderLinkLabel.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.mExcludeAddFolderLinkLabel_LinkClicked);
			//
			//mExcludeAddApplicationLinkLabel
			//
			this.mExcludeAddApplicationLinkLabel.AccessibleDescription = resources.GetString("mExcludeAddApplicationLinkLabel.AccessibleDescription");
			this.mExcludeAddApplicationLinkLabel.AccessibleName = resources.GetString("mExcludeAddApplicationLinkLabel.AccessibleName");
			this.mExcludeAddApplicationLinkLabel.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("mExcludeAddApplicationLinkLabel.Anchor")));
			this.mExcludeAddApplicationLinkLabel.AutoSize = ((bool)(resources.GetObject("mExcludeAddApplicationLinkLabel.AutoSize")));
			this.mExcludeAddApplicationLinkLabel.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("mExcludeAddApplicationLinkLabel.Dock")));
			this.mExcludeAddApplicationLinkLabel.Enabled = ((bool)(resources.GetObject("mExcludeAddApplicationLinkLabel.Enabled")));
			this.mExcludeAddApplicationLinkLabel.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.mExcludeAddApplicationLinkLabel.Font = ((System.Drawing.Font)(resources.GetObject("mExcludeAddApplicationLinkLabel.Font")));
			this.mExcludeAddApplicationLinkLabel.ForeColor = System.Drawing.Color.Black;
			this.mExcludeAddApplicationLinkLabel.Image = ((System.Drawing.Image)(resources.GetObject("mExcludeAddApplicationLinkLabel.Image")));
			this.mExcludeAddApplicationLinkLabel.ImageAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("mExcludeAddApplicationLinkLabel.ImageAlign")));
			this.mExcludeAddApplicationLinkLabel.ImageIndex = ((int)(resources.GetObject("mExcludeAddApplicationLinkLabel.ImageIndex")));
			this.mExcludeAddApplicationLinkLabel.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("mExcludeAddApplicationLinkLabel.ImeMode")));
			this.mExcludeAddApplicationLinkLabel.LinkArea = ((System.Windows.Forms.LinkArea)(resources.GetObject("mExcludeAddApplicationLinkLabel.LinkArea")));
			this.mExcludeAddApplicationLinkLabel.LinkColor = System.Drawing.Color.Black;
			this.mExcludeAddApplicationLinkLabel.Location = ((System.Drawing.Point)(resources.GetObject("mExcludeAddApplicationLinkLabel.Location")));
			this.mExcludeAddApplicationLinkLabel.Name = "mExcludeAddApplicationLinkLabel";
			this.mExcludeAddApplicationLinkLabel.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("mExcludeAddApplicationLinkLabel.RightToLeft")));
			this.mExcludeAddApplicationLinkLabel.Size = ((System.Drawing.Size)(resources.GetObject("mExcludeAddApplicationLinkLabel.Size")));
			this.mExcludeAddApplicationLinkLabel.TabIndex = ((int)(resources.GetObject("mExcludeAddApplicationLinkLabel.TabIndex")));
			this.mExcludeAddApplicationLinkLabel.TabStop = true;
			this.mExcludeAddApplicationLinkLabel.Text = resources.GetString("mExcludeAddApplicationLinkLabel.Text");
			this.mExcludeAddApplicationLinkLabel.TextAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("mExcludeAddApplicationLinkLabel.TextAlign")));
			this.mExcludeAddApplicationLinkLabel.Visible = ((bool)(resources.GetObject("mExcludeAddApplicationLinkLabel.Visible")));
			this.mExcludeAddApplicationLinkLabel.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.mExcludeAddApplicationLinkLabel_LinkClicked);
			//
			//mExcludeQuickPickListView
			//
			this.mExcludeQuickPickListView.AccessibleDescription = resources.GetString("mExcludeQuickPickListView.AccessibleDescription");
			this.mExcludeQuickPickListView.AccessibleName = resources.GetString("mExcludeQuickPickListView.AccessibleName");
			this.mExcludeQuickPickListView.Action = Galvilix.EvriMex.UI.ProcessingRulesAction.Exclude;
			this.mExcludeQuickPickListView.Alignment = ((System.Windows.Forms.ListViewAlignment)(resources.GetObject("mExcludeQuickPickListView.Alignment")));
			this.mExcludeQuickPickListView.AlternateBackColor = System.Drawing.Color.FromArgb(((System.Byte)(237)), ((System.Byte)(243)), ((System.Byte)(254)));
			this.mExcludeQuickPickListView.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("mExcludeQuickPickListView.Anchor")));
			this.mExcludeQuickPickListView.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("mExcludeQuickPickListView.BackgroundImage")));
			this.mExcludeQuickPickListView.CheckBoxes = true;
			this.mExcludeQuickPickListView.ContextMenu = this.QPLVExclude_contextMenu;
			this.mExcludeQuickPickListView.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("mExcludeQuickPickListView.Dock")));
			this.mExcludeQuickPickListView.Enabled = ((bool)(resources.GetObject("mExcludeQuickPickListView.Enabled")));
			this.mExcludeQuickPickListView.Font = ((System.Drawing.Font)(resources.GetObject("mExcludeQuickPickListView.Font")));
			this.mExcludeQuickPickListView.ForeColor = System.Drawing.Color.Black;
			this.mExcludeQuickPickListView.FullRowSelect = true;
			this.mExcludeQuickPickListView.GridLines = true;
			this.mExcludeQuickPickListView.HideSelection = false;
			this.mExcludeQuickPickListView.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("mExcludeQuickPickListView.ImeMode")));
			this.mExcludeQuickPickListView.LabelWrap = ((bool)(resources.GetObject("mExcludeQuickPickListView.LabelWrap")));
			this.mExcludeQuickPickListView.Location = ((System.Drawing.Point)(resources.GetObject("mExcludeQuickPickListView.Location")));
			this.mExcludeQuickPickListView.MultiSelect = false;
			this.mExcludeQuickPickListView.Name = "mExcludeQuickPickListView";
			this.mExcludeQuickPickListView.ProviderInstance = new System.Guid("00000000-0000-0000-0000-000000000000");
			this.mExcludeQuickPickListView.ProviderName = null;
			this.mExcludeQuickPickListView.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("mExcludeQuickPickListView.RightToLeft")));
			this.mExcludeQuickPickListView.Size = ((System.Drawing.Size)(resources.GetObject("mExcludeQuickPickListView.Size")));
			this.mExcludeQuickPickListView.TabIndex = ((int)(resources.GetObject("mExcludeQuickPickListView.TabIndex")));
			this.mExcludeQuickPickListView.Tally = null;
			this.mExcludeQuickPickListView.Text = resources.GetString("mExcludeQuickPickListView.Text");
			this.mExcludeQuickPickListView.View = System.Windows.Forms.View.Details;
			this.mExcludeQuickPickListView.Visible = ((bool)(resources.GetObject("mExcludeQuickPickListView.Visible")));
			//
			//QPLVExclude_contextMenu
			//
			this.QPLVExclude_contextMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
			this.mRemoveExMenuItem});
			this.QPLVExclude_contextMenu.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("QPLVExclude_contextMenu.RightToLeft")));
			//
			//mRemoveExMenuItem
			//
			this.mRemoveExMenuItem.Enabled = ((bool)(resources.GetObject("mRemoveExMenuItem.Enabled")));
			this.mRemoveExMenuItem.Index = 0;
			this.mRemoveExMenuItem.Shortcut = ((System.Windows.Forms.Shortcut)(resources.GetObject("mRemoveExMenuItem.Shortcut")));
			this.mRemoveExMenuItem.ShowShortcut = ((bool)(resources.GetObject("mRemoveExMenuItem.ShowShortcut")));
			this.mRemoveExMenuItem.Text = resources.GetString("mRemoveExMenuItem.Text");
			this.mRemoveExMenuItem.Visible = ((bool)(resources.GetObject("mRemoveExMenuItem.Visible")));
			this.mRemoveExMenuItem.Click += new System.EventHandler(this.mRemoveExMenuItem_Click);
			//
			//mExcludeTabItem
			//
			this.mExcludeTabItem.AttachedControl = this.tabControlPanel2;
			this.mExcludeTabItem.Name = "mExcludeTabItem";
			this.mExcludeTabItem.Text = "Exceptions (Advanced)";
			//
			//QuickPick2
			//
			this.AccessibleDescription = resources.GetString("$this.AccessibleDescription");
			this.AccessibleName = resources.GetString("$this.AccessibleName");
			this.AutoScroll = ((bool)(resources.GetObject("$this.AutoScroll")));
			this.AutoScrollMargin = ((System.Drawing.Size)(resources.GetObject("$this.AutoScrollMargin")));
			this.AutoScrollMinSize = ((System.Drawing.Size)(resources.GetObject("$this.AutoScrollMinSize")));
			this.BackColor = System.Drawing.SystemColors.Control;
			this.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("$this.BackgroundImage")));
			this.Controls.Add(this.mSelectionTabControl);
			this.Controls.Add(this.mSpaceInfoPanel);
			this.Controls.Add(this.mScanningLabel);
			this.Controls.Add(this.mTallyLabel);
			this.Controls.Add(this.barLeftDockSite);
			this.Controls.Add(this.barRightDockSite);
			this.Controls.Add(this.barTopDockSite);
			this.Controls.Add(this.barBottomDockSite);
			this.Enabled = ((bool)(resources.GetObject("$this.Enabled")));
			this.Font = ((System.Drawing.Font)(resources.GetObject("$this.Font")));
			this.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("$this.ImeMode")));
			this.Location = ((System.Drawing.Point)(resources.GetObject("$this.Location")));
			this.Name = "QuickPick2";
			this.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("$this.RightToLeft")));
			this.ScrollBars = System.Windows.Forms.ScrollBars.None;
			this.Size = ((System.Drawing.Size)(resources.GetObject("$this.Size")));
			this.Text = resources.GetString("$this.Text");
			this.Load += new System.EventHandler(this.QuickPick_Load);
			this.PageLeave += new Microsoft.Windows.Forms.Navigation.PageEventHandler(this.QuickPick_PageLeave);
			this.PageEnter += new Microsoft.Windows.Forms.Navigation.PageEventHandler(this.QuickPick_PageEnter);
			this.itemGroupBox.ResumeLayout(false);
			this.mSpaceInfoPanel.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.mSelectionTabControl)).EndInit();
			this.mSelectionTabControl.ResumeLayout(false);
			this.tabControlPanel1.ResumeLayout(false);
			this.tabControlPanel2.ResumeLayout(false);
			this.groupBox1.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// The exclude list keeps only its first column. A width of -2 makes WinForms size that
		/// column to fill the remaining width.
		/// </summary>
		private void QuickPick_Load(object sender, System.EventArgs e)
		{
           while (this.mExcludeQuickPickListView.Columns.Count > 1 ) this.mExcludeQuickPickListView.Columns.RemoveAt(1);
		   // Sets the exclude list's first column to a localized heading, which replaces the
		   // designer's three-column layout.
		   this.mExcludeQuickPickListView.BackupItemsColumnText = this.mRM.GetString("ExclPickList.Text");  
           this.mExcludeQuickPickListView.BackupItemsColumnWidth =  - 2;
			mProcessItemCheck=true ; 
		}
		/// <summary>
		/// Returns false only when the user cancels the no-space prompt. Every other path returns
		/// true after the tallies are cancelled and the My Computer choice is written into
		/// mProcessingRules.
		/// </summary>
		public override bool GoNextPage()
		{
            // A disposed page throws rather than reading controls.
            if (this.IsDisposed) throw new ObjectDisposedException ("Object Disposed"); 
			// Frame.Tag holds the wizard's shared state. The task, destinationType and build_type
			// keys must be present, because a missing enum key fails when unboxed.
			Hashtable args = (Hashtable)this.Frame.Tag; 
			
			EvriMex.DataAccess.ProcessingRules rules = this.mQuickPickListView.Rules;

			// A free space of zero skips the size check entirely, so the page moves on without any
			// prompt.
			if (this.mSpaceInfo.FreeSpace != 0)
			{		
				ulong bytesToBackup = 0;
				// In whole-computer mode the size comes from the shared tally command. Otherwise
				// it is the total of the checked list items. With 10 GB free and 12 GB selected,
				// the user is prompted.
				if (this.backupMyComputer.Checked && this.mTallyCommand != null)
					bytesToBackup = (ulong)this.mTallyCommand.TallyInfo.TotalBytes;
				else				
					bytesToBackup = (ulong)this.mQuickPickListView.TotalSelectedTallyInfo.TotalBytes;

				// Equal sizes pass. For example, 10 GB free and exactly 10 GB selected raises no
				// prompt.
				if ( (this.mSpaceInfo.FreeSpace) < bytesToBackup )
				{
					// the destination does not have enough space for the files being processed
					DialogResult response = 
						MessageBox.Show(this,
						this.mRM.GetString("MessageBoxNoSpace.Text"),			
						this.mRM.GetString("MessageBoxNoSpaceCaption.Text"),
						MessageBoxButtons.OKCancel,
						MessageBoxIcon.Error);
					// Only Cancel keeps the user on this page. OK goes ahead even though the
					// selection is larger than the free space.
					if (response != DialogResult.OK)
						return false; 
				}
			}
			// Tallies are cancelled before the rules are changed and the page navigates away.
			this.mQuickPickListView.CancelTally ();
			this.mExcludeQuickPickListView.CancelTally ();
			
			// Writes the radio choice into the rule set. When whole-computer is chosen, every
			// other Include rule is turned off, while Exclude rules keep their state.
			EnableMyComputer (this.mProcessingRules, this.backupMyComputer.Checked);
			
			RuleTask task = (RuleTask)args["task"]; 
			DestinationType type = (DestinationType)args["destinationType"]; 
			string build_type = (string)args["build_type"]; 

			// CHANGEWHAT returns true without calling Go. The other tasks pick the confirm page by
			// destination type, then by build type, compared case-insensitively.
			switch (task)
			{
				case RuleTask.CHANGEWHAT:
					break;
				default:
						// PhotoShare is tested first, so it wins over any build type. A build_type
						// of "IEXTEND" matches "iextend" because the comparison ignores case, and
						// that leads to iExtendConfirm.
						if (type == DestinationType.PhotoShare)	
							Go (typeof (PhotoConfirm));
						else if (string.Compare (build_type, "iextend", true, System.Globalization.CultureInfo.InvariantCulture) == 0 ||
							string.Compare (build_type, "iExtend_telranix", true, System.Globalization.CultureInfo.InvariantCulture) == 0)	
							Go (typeof(iExtendConfirm));
						else					
							Go (typeof (Confirm));

					break;
			}
			return true; 
		}

		/// <summary>
		/// Forwards to AddFolderIncludeItem.
		/// </summary>
		private void mAddFolderLink_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
		{
		  AddFolderIncludeItem(); 
		}
		/// <summary>
		/// Reads args outside the try, so a missing destinationType key fails before any dialog is
		/// shown. On OK the chosen folder becomes both the path and the label of a new include
		/// item, together with the extensions picked in the dialog.
		/// </summary>
		private void AddFolderIncludeItem()
		{
			Hashtable args = (Hashtable)this.Frame.Tag;
			RuleTask task = (RuleTask)args["task"];
			DestinationType type = (DestinationType)args["destinationType"]; 
			try
			{
				AddFolderRuleDlg dlg = new AddFolderRuleDlg (); 
				// The extension filter in the dialog is offered only for PhotoShare destinations.
				dlg.ShowFilter = type == DestinationType.PhotoShare; 
				DialogResult dr = dlg.ShowDialog();
				// Any result other than OK adds nothing.
				if (dr == DialogResult.OK )
				{
					// A network folder is refused unless EnableNetSource holds something other
					// than the exact text "False". A missing setting reads as "False".
					if (Shell32.PathIsNetworkPath (dlg.SelectedPath)  &&
						mSettings.GetSettingStr("Behavior", "EnableNetSource", bool.FalseString) == bool.FalseString)
				    {
						// The folder is not added, and the dialog is not reopened.
						MessageBox.Show(this, 
							this.mRM.GetString("MessageBoxLocalPath.Text"),						
							this.mRM.GetString("MessageBoxLocalPathCaption.Text"), 
							MessageBoxButtons.OK, 
							MessageBoxIcon.Error); 
					}
					else
                        this.mQuickPickListView.AddQuickPick2(dlg.SelectedPath, dlg.FileExtensions, dlg.SelectedPath, true, true);
				}
			}
			catch (Exception ex)
			{
				// The exception text is shown to the user together with the try-again message.
				MessageBox.Show(this, 
					ex.ToString() +  "\n\n" + 	
					this.mRM.GetString("MessageBoxTryAgain.Text.Text"),						
					this.mRM.GetString("MessageBoxTryAgainCaption.Text"), 
					MessageBoxButtons.OK, 
					MessageBoxIcon.Error); 

                // The error is logged after the user has dismissed the message.
                Utility.DBG.ERROR(ex.ToString());
			}
		}
		/// <summary>
		/// Runs on every entry to the page, including returns through Back. Each step that uses
		/// args checks for its key first, except Initialize, which casts task, provider_name and
		/// destinationType directly.
		/// </summary>
		private void QuickPick_PageEnter(object sender, PageEventArgs e)
		{
			Hashtable args = (Hashtable)this.Frame.Tag;

			// Initialize runs first, so both lists carry this provider's name and rule set before
			// user applications are added or the tally starts.
			Initialize ();

			// User applications are added once per page instance. This happens only when args sets
			// add_user_apps to true and the task is FIRSTRUN or NEWPROVIDER.
			if (!this.mAddedUserApps && args.ContainsKey ("add_user_apps")
				&& (bool)args["add_user_apps"]) 
			{
				//only want to do this when a new provider is configured during first run or 
				//new-provider. 
				RuleTask currentTask = (RuleTask)args["task"]; 
				// Other tasks skip the scan, and mAddedUserApps then stays false.
				if ((currentTask == RuleTask.FIRSTRUN || currentTask == RuleTask.NEWPROVIDER)) 
				{
					// The scan runs synchronously on the UI thread, so the wait cursor covers it.
					System.Windows.Forms.Cursor.Current = Cursors.WaitCursor; 
					// The try-free call means an exception here leaves the cursor as the wait
					// cursor and ends PageEnter early.
					AddUserApplications(); 
					System.Windows.Forms.Cursor.Current = Cursors.Default; 
				}
			}
		
			// The key is optional. Without it the page falls back to the plain tally label below.
			if (args.ContainsKey ("space_info"))
			{
				// This replaces any SpaceInfo kept from an earlier entry.
				this.mSpaceInfo = (EvriMex.Utility.SpaceInfo)args["space_info"];
                // ulong.MaxValue is treated like an unqueryable destination. The space is replaced
                // with an Unknown SpaceInfo, and the plain tally label is shown instead of the
                // bar.
                if (this.mSpaceInfo.CanQuerySpace && this.mSpaceInfo.FreeSpace != ulong.MaxValue)
                {
                    // The bar's maximum is the free space and its value is the tallied bytes, so
                    // the bar shows how much of the destination the selection uses.
                    this.mAvailableSpaceBar.Maximum = (ulong)this.mSpaceInfo.FreeSpace;
                    // The panel with the bar and the tally-only label are shown one at a time.
                    this.mSpaceInfoPanel.Visible = true;
                    this.mTallyLabel.Visible = false;
                }
                else
                {
                    // we don't have access to get space info.
                    this.mSpaceInfo = new Galvilix.EvriMex.Utility.SpaceInfo (EvriMex.Utility.ProviderDestinationStatus.Unknown); 
                    this.mSpaceInfoPanel.Visible = false;
                    this.mTallyLabel.Visible = true;
                }
            }
			else
			{
                // A missing key is logged but not fatal. GoNextPage then compares against the
                // Unknown SpaceInfo's FreeSpace.
                Utility.DBG.ERROR("Missing space_info"); 
				this.mSpaceInfo = new Galvilix.EvriMex.Utility.SpaceInfo (EvriMex.Utility.ProviderDestinationStatus.Unknown); 
                this.mSpaceInfoPanel.Visible = false;
                this.mTallyLabel.Visible = true;
			}
			
			// Without a tally command the timer is not enabled here, so ticks do not refresh the
			// bar or the label.
			if (args.ContainsKey ("tally_command"))
			{
				Utility.FSTally2Command tc = (Utility.FSTally2Command)args["tally_command"]; 
                this.mTallyCommand = tc;
                // The bar is seeded right away so it does not sit at zero until the first tick.
                this.mAvailableSpaceBar.Value = (ulong)tc.TallyInfo.TotalBytes;
                // The same delegate instance is removed in QuickPick_PageLeave. Adding it on every
                // entry without that removal would fire the handler several times.
                this.mTallyCommand.Notify += mProgressHandler; 
                // The timer ticks every 1000 ms and drives the size bar and tally text.
                this.mUpdateTimer.Enabled = true; 
			}
			// Only the include list starts a tally here. Both lists are cancelled when the user
			// moves on.
			this.mQuickPickListView.StartTally (); 
		}

		/// <summary>
		/// Undoes the entry steps: it cancels the include tally, stops the timer and unhooks
		/// progress notifications, so a later tally report no longer reaches this page.
		/// </summary>
		private void QuickPick_PageLeave(object sender, PageEventArgs e)
		{
			Hashtable args = (Hashtable)this.Frame.Tag;
			this.mQuickPickListView.CancelTally (); 			
            this.mUpdateTimer.Enabled = false; 
            // Guarded because the tally command is set only when args supplied one.
            if (this.mTallyCommand != null) this.mTallyCommand.Notify -= mProgressHandler; 
		}

		/// <summary>
		/// Forwards to AddApplicationIncludeItem.
		/// </summary>
		private void mAddApplicationLink_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
		{
			AddApplicationIncludeItem (); 
		}
		/// <summary>
		/// The dialog is owned by this page. On OK its directory, single extension and description
		/// become a new include item.
		/// </summary>
		private void AddApplicationIncludeItem()
		{
			CustomQuickPick dlg = new CustomQuickPick(); 
			DialogResult dr = dlg.ShowDialog (this); 
			if (dr == DialogResult.OK)
			{
                mQuickPickListView.AddQuickPick2(dlg.Directory, new string[] { dlg.FileExtension }, dlg.FileDescription, true, true);
			}
		}

		/// <summary>
		/// A disposed page throws here, before the include tally is cancelled. The PageLeave
		/// handler also cancels that tally.
		/// </summary>
		public override void OnPageLeave (PageEventArgs e)
		{
            if (this.IsDisposed) throw new ObjectDisposedException ("Object Disposed"); 
			this.mQuickPickListView.CancelTally ();
		}
		/// <summary>
		/// Binds the page to the provider and rules for the current task and sets the radios and
		/// PhotoShare layout. mProcessingRules is filled only for FIRSTRUN, NEWPROVIDER and
		/// CHANGEWHAT.
		/// </summary>
		private void Initialize ()
		{
			Hashtable args = (Hashtable)this.Frame.Tag;
			// On the early return below, mProcessingRules stays null and neither list's Rules is
			// reassigned.
			this.mProcessingRules = null;
			// Both lists are given this name before any rules are bound.
			this.mProviderName = (string)args["provider_name"];
			this.mQuickPickListView.ProviderName = mProviderName; 
			this.mExcludeQuickPickListView.ProviderName = mProviderName; 
			

			// if the currently selected provider has completed its config
			// before then we want to select the same radio button the user
			// choose last time.  this is used when selecting the back
			// button from CHANGE WHAT
			if (args.ContainsKey(this.mProviderName + "_selected_radio"))
			{
				// Setting Checked raises the radio's CheckedChanged handler. That handler writes
				// the same args key again.
				RadioButton rb = (RadioButton)args[this.mProviderName + "_selected_radio"];
				rb.Checked = true;
			}

			// this means the user has clicked the Change arrow and picked another provider 
			// to configure.  we do not want to change the selected to the default one
			if (args.ContainsKey("qp_current_provider_type") && 
				(string)args["qp_current_provider_type"] == (string)args["provider_name"])
				return;

			// An unboxing cast, so args must contain "task".
			RuleTask task = (RuleTask)args["task"];
			switch (task)
			{
				case RuleTask.FIRSTRUN:
				case RuleTask.NEWPROVIDER:
					// For provider name "P", the rules come from "P_rules" and the default rule id
					// from "P_rules_default_rule_id".
					StringBuilder sb = new StringBuilder();

					// set the provider type currently being configured
					sb.AppendFormat("{0}_rules", (string)args["provider_name"]);
					args["qp_current_provider_type"] = sb.ToString();

					// get the rules for the provider currently being configured
					this.mProcessingRules = (EvriMex.DataAccess.ProcessingRules)args[sb.ToString()];
	
					// get the the default rule id for the provider currently being configured
					sb.Append("_default_rule_id");
					// The default rule id is written for every configured provider, replacing the
					// value from any earlier provider.
					args["default_rule_id"] = args[sb.ToString()];
					break;
				case RuleTask.CHANGEWHAT:
					// The present rules from args go through CopyHack, and its result is what both
					// lists edit and what becomes configured_rules.
					EvriMex.DataAccess.ProcessingRules presentRules = (EvriMex.DataAccess.ProcessingRules)args["rules"];
					mProcessingRules = EvriMex.ProcessingRulesHelper.CopyHack (presentRules); 
					
					// set the provider type currently being configured
					args["qp_current_provider_type"] = "fixed";
					// The exclude list shares the include list's provider instance id.
					this.mQuickPickListView.ProviderInstance = new Guid ((string)args["provider_instance_id"]); 
					// provider_instance_id must be a GUID string. Otherwise the Guid constructor
					// throws.
					this.mExcludeQuickPickListView.ProviderInstance = this.mQuickPickListView.ProviderInstance; 
					// In CHANGEWHAT the default rule is always the My Computer rule.
					args["default_rule_id"] = sMyComputerDefaultRuleId; 
					break;
			}

            string ruleId = (string)args["default_rule_id"];

            // The whole-computer radio can be used only when the rule set contains the My Computer
            // default rule. Its checked state follows that rule's Enabled flag.
            this.backupMyComputer.Enabled = HasRule (mProcessingRules, sMyComputerDefaultRuleId); 
			// A missing My Computer rule counts as disabled, so the specific-items layout is
			// shown.
			if (IsMyComputerEnabled (mProcessingRules))
			{
				this.itemGroupBox.Hide();
				// Changing these radios raises backupSpecificItems_CheckedChanged. In this branch
				// it stores backupMyComputer as the provider's selected radio and hides the group
				// box again.
				this.backupMyComputer.Checked = true;
				this.backupSpecificItems.Checked = false;
				// In whole-computer mode the item list is cleared of checks.
				this.mQuickPickListView.SelectNone();
			}
			else
			{
				// The specific-items radio is checked here, and its handler records that choice
				// for the provider.
				this.itemGroupBox.Show();
				this.backupMyComputer.Checked = false;
				this.backupSpecificItems.Checked = true;
			}
						
			// destinationType is also read by GoNextPage and AddFolderIncludeItem.
			DestinationType type = (DestinationType)args["destinationType"];

			// PhotoShare hides the exclude tab, the select links, the add-application link and a
			// label. It also retitles the page and the first column.
			if (type == DestinationType.PhotoShare)
			{
				// The exclude tab is only hidden. Its list is still bound to the rules below.
				this.mExcludeTabItem.Visible = false; 
				this.selectAllLabel.Visible = false;
				this.selectNoneLabel.Visible = false;
				this.mAddApplicationLink.Visible = false;
				this.columnHeader1.Text = this.mRM.GetString("PhotoItems.Text"); 
                this.mTitle = this.mRM.GetString("PhotoTitle.Text"); 
				this.label4.Visible = false; 
			}

			// Both lists are bound to the same rule set, and the same object is published as
			// configured_rules. Removing an item from either list removes its row from this shared
			// table.
			this.mQuickPickListView.Rules = this.mProcessingRules;
			
			this.mExcludeQuickPickListView.Rules = this.mProcessingRules;
			args["configured_rules"] = this.mProcessingRules;

			// A tally passed in args takes precedence. The new FSTally2 with the blacklist is used
			// only when args has none.
			Utility.FSTally2 tally2 = new Galvilix.Utility.FSTally2(); 
			// The blacklist is set only on the new FSTally2. A tally supplied through args is used
			// exactly as it is.
			tally2.Blacklist = EvriMex.Utility.Blacklist.Instance; 
		    if (args.ContainsKey("tally"))
				this.mQuickPickListView.Tally =  (Galvilix.Utility.FSTally2)args["tally"]; 
			else 
		        this.mQuickPickListView.Tally = tally2; 
		}
		/// <summary>
		/// Rule ids are compared case-insensitively.
		/// </summary>
		private bool HasRule(EvriMex.DataAccess.ProcessingRules rules, string ruleId)
		{
			// A linear scan that returns on the first match. An empty rule table gives false.
			foreach (EvriMex.DataAccess.ProcessingRules.ProcessingRuleRow rule in rules.ProcessingRule)
				if (string.Compare (rule.ID, ruleId, true) == 0)
					return true; 
			return false; 
		}
		/// <summary>
		/// Returns false when the My Computer rule is missing, as well as when it is disabled.
		/// </summary>
		private bool IsMyComputerEnabled (EvriMex.DataAccess.ProcessingRules rules)
		{
			// Returns the Enabled flag of the first matching row.
			foreach (EvriMex.DataAccess.ProcessingRules.ProcessingRuleRow rule in rules.ProcessingRule)
				if (string.Compare (rule.ID, sMyComputerDefaultRuleId, true)==0)
					return rule.Enabled; 
			return false; 
		}
		/// <summary>
		/// Example with enabled true: the My Computer row is turned on, an Include folder rule is
		/// turned off, and Exclude rules stay as they were. With false, only the My Computer row is
		/// turned off, so picked items keep their own Enabled state.
		/// </summary>
		private void EnableMyComputer (EvriMex.DataAccess.ProcessingRules rules, bool enabled)
		{
			foreach (EvriMex.DataAccess.ProcessingRules.ProcessingRuleRow rule in rules.ProcessingRule)
				if (string.Compare (rule.ID, sMyComputerDefaultRuleId, true, System.Globalization.CultureInfo.InvariantCulture) == 0)
					rule.Enabled = enabled; 
				else if (enabled && string.Compare (rule.Action, "Include", true, System.Globalization.CultureInfo.InvariantCulture) == 0)
                    rule.Enabled = false;
		}
		/// <summary>
		/// Scans only the user's Personal folder for document types. Each type found becomes a list
		/// item labelled "FriendlyName (Type)".
		/// </summary>
		protected void AddUserApplications()
		{
            // Throws for a disposed page before any scan starts.
            if (this.IsDisposed) throw new ObjectDisposedException ("Object Disposed"); 
			// Only one target is scanned, and subfolder handling is left to TallyFiles.
			string[] targets = new string[] { System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal) };
			
			// Executables, icons, libraries, shortcuts and logs are removed from the filter before
			// scanning.
			System.Collections.Specialized.StringDictionary filters = Utility.FileTypeScanner.GetDocTypes ();

			// these types are not offered as user applications
			if (filters.ContainsKey (".exe"))
				filters.Remove (".exe"); 
			if (filters.ContainsKey (".ico"))
				filters.Remove (".ico"); 
			if (filters.ContainsKey (".dll"))
				filters.Remove (".dll"); 
			if (filters.ContainsKey (".lnk"))
				filters.Remove (".lnk"); 
			if (filters.ContainsKey (".log"))
				filters.Remove (".log"); 
			
			// The null arguments are passed straight to TallyFiles. Each value in the returned
			// table describes one file type that was found.
			Hashtable tallytable = Utility.FileTypeScanner.TallyFiles (targets, null, filters, null);
			StringBuilder text;
			
			foreach (Utility.FileTypeScanner.TallyInfo info in tallytable.Values)
			{
				text = new StringBuilder(); 
				text.AppendFormat ("{0} ({1})", info.FriendlyName, info.Type); 
                // Scanned types are added with no path and both trailing flags false, unlike the
                // user-added items, which pass true.
                this.mQuickPickListView.AddQuickPick2(null, new string[] { info.Type }, text.ToString(), false, false);				
				Utility.DBG.VERBOSE(info.ToString()); 
			}
			// Reached only when the loop completes, so an exception partway leaves the flag false
			// and a later entry scans again.
			this.mAddedUserApps = true;
		}
		/// <summary>
		/// Checks every item in the include list.
		/// </summary>
		private void selectAllLabel_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
		{
			this.mQuickPickListView.SelectAll();
		}
		/// <summary>
		/// Unchecks every item in the include list.
		/// </summary>
		private void selectNoneLabel_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
		{
			this.mQuickPickListView.SelectNone();
		}
		/// <summary>
		/// Reads args from Frame.Tag on each change. The page must therefore be attached to its
		/// frame before either radio is toggled.
		/// </summary>
		private void backupSpecificItems_CheckedChanged(object sender, System.EventArgs e)
		{
			Hashtable args = (Hashtable)this.Frame.Tag;
			RadioButton radioControl = (RadioButton)sender;
			
			// The chosen radio is stored per provider, so Initialize can restore it when the user
			// returns to this page. This handler runs for both the checked and unchecked
			// transitions.
			if (radioControl.Checked)
			{
				args[this.mProviderName + "_selected_radio"] = this.backupSpecificItems;
				this.itemGroupBox.Show (); 

			}
			else
			{
				args[this.mProviderName + "_selected_radio"] = this.backupMyComputer;
				this.itemGroupBox.Hide (); 
			}
		}
		private void backupMyComputer_CheckedChanged(object sender, System.EventArgs e)
		{
			EvriMex.DataAccess.ProcessingRules rules = this.mQuickPickListView.Rules;
			RadioButton radioControl = (RadioButton)sender;
		}
		/// <summary>
		/// Any exception stops the timer, so a failure is logged once rather than every second.
		/// </summary>
		private void mUpdateTimer_Tick(object sender, System.EventArgs e)
		{
			// Chooses the source the same way GoNextPage does: the shared tally command in
			// whole-computer mode, and otherwise the total of the checked items.
			try
			{
				StringBuilder sb = new StringBuilder(); 
				if (this.backupMyComputer.Checked && this.mTallyCommand != null)
				{
                    this.mAvailableSpaceBar.Value = (ulong)this.mTallyCommand.TallyInfo.TotalBytes;
					// The TallyFiles text takes the file count as {0} and the formatted size as
					// {1}.
					sb.AppendFormat (string.Format (this.mRM.GetString("TallyFiles.Text"), 
						this.mTallyCommand.TallyInfo.TotalFiles,
						Utility.Formatter.Instance.BytesToKBMBGB ((ulong)this.mTallyCommand.TallyInfo.TotalBytes)));
				}
				else
				{
                    this.mAvailableSpaceBar.Value = (ulong)this.mQuickPickListView.TotalSelectedTallyInfo.TotalBytes;
					sb.AppendFormat (string.Format (this.mRM.GetString("TallyFiles.Text"), 
						this.mQuickPickListView.TotalSelectedTallyInfo.TotalFiles,
						Utility.Formatter.Instance.BytesToKBMBGB ((ulong)this.mQuickPickListView.TotalSelectedTallyInfo.TotalBytes)));
				}
				// Only mTallyLabel is updated here, and mScanningLabel is set by UpdateValues.
				this.mTallyLabel.Text = sb.ToString(); 			
			}
			catch (Exception ex)
			{
				Utility.DBG.ERROR (ex.ToString()); 
				this.mUpdateTimer.Enabled = false; 
			}
		}
        /// <summary>
        /// Runs on the UI thread through BeginInvoke. It shows the current path while the tally is
        /// running and a path is known; otherwise it shows the completion text.
        /// </summary>
        private void UpdateValues()
        {
            // Any error is logged without stopping anything, because each tally report triggers a
            // new call.
            try
            {
                // Without a tally command, the scanning label keeps its designer text.
                if (this.mTallyCommand != null)
                    if ((!this.mTallyCommand.IsDone) && mCurrentTallyDir.Length > 0)           
                        this.mScanningLabel.Text = string.Format (this.mRM.GetString ("TallyScan.Text"),
                        this.mCurrentTallyDir);
                    else
                        this.mScanningLabel.Text=this.mRM.GetString ("TallyComplete.Text"); 
            }
            catch ( Exception ex)
            {
                Utility.DBG.ERROR (ex.ToString()); 
            }
        }
		private void mAvailableSpaceBar_Load(object sender, System.EventArgs e)
		{
		}
		
        /// <summary>
        /// Called on the tally's thread. It must not touch controls directly, which is why it only
        /// stores the path and queues UpdateValues.
        /// </summary>
        private void mTallyCommand_Notify(object sender, Utility.FSTally2Command.Tally2ProgressEventArgs args)
		{
            try
            {
                // Written on the tally thread and read by UpdateValues on the UI thread.
                this.mCurrentTallyDir = args.Path;

                //need to do this because this thread does not have an message loop - so we marshal the 
                //call back to the main thread and call 'UpdateValues'.
                BeginInvoke((MethodInvoker)UpdateValues);
            }

            catch (InvalidOperationException)
            {
                //We might be trying to update the UI and get this exception if the page has already
                //been paged out - just ignore the error
            }
            catch (Exception ex)
            {
				Utility.DBG.ERROR (ex.ToString()); 
            }
        }

        /// <summary>
        /// Opens the help file from the docs folder under the config path at the topic about
        /// selecting files.
        /// </summary>
        private void mAllDocsMoreLink_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
        {
			Utility.CheapHelp.ShowHelp (Utility.ConfigManager.Instance.PathToConfig ("docs\\" + Utility.CheapHelp.GetHelpFileName()),
				"Selecting_Files_to_Back_Up");

        }

		/// <summary>
		/// Examines only the include list. Changes to the exclude list do not reach this handler.
		/// </summary>
		private void mQuickPickListView_ItemCheck(object sender, System.Windows.Forms.ItemCheckEventArgs e)
		{			
			// ItemCheck events raised before Load sets this flag are ignored, so filling the list
			// does not trigger prompts.
			if (!mProcessItemCheck) 
				return; 

			// Only a change to checked is examined. Unchecking never prompts.
			if (e.NewValue == CheckState.Checked)
			{
				try
				{
					// e.Index indexes the include list's Items. Every item there is expected to be
					// a QuickPickListViewItem.
					QuickPickListViewItem item = (QuickPickListViewItem)this.mQuickPickListView.Items[e.Index];
					EvriMex.DataAccess.ProcessingRules.ProcessingRuleRow row = item.Row;

					// Each informational message appears at most once per page instance, tracked
					// by its own flag.
					if (string.Compare (mProviderName, "Galvilix.iPod", true) == 0)
					{
						// For this provider, each of the three rule ids below gets its own message
						// and its own once-only flag. Other rule ids pass without a prompt.
						if (string.Compare (row.ID, "82DFDF34-B909-46D9-A24F-2977D3F4D4A7", true) == 0)
						{
							if (!mRSSMsgDisp)
							{
								MessageBox.Show (this,  						
									this.mRM.GetString("MessageBoxiPodRSS.Text"),						
									this.mRM.GetString("MessageBoxiPodRSSCaption.Text"),									
									MessageBoxButtons.OK,
									MessageBoxIcon.Information); 
								mRSSMsgDisp = true; 
							}
						}
						else if (string.Compare (row.ID, "73C40A35-1431-4A67-9A6A-177EE099444F", true) == 0)
						{
							if (!mMSCalendarMsgDisp)
							{
								MessageBox.Show (this, 
									this.mRM.GetString("MessageBoxiPodContacts.Text"),						
									this.mRM.GetString("MessageBoxiPodContactsCaption.Text"),									
									MessageBoxButtons.OK,
									MessageBoxIcon.Information); 
								mMSCalendarMsgDisp=true; 
							}
						}
						else if (string.Compare (row.ID, "79E5B59F-E2CB-4A70-919E-30BE4999A449", true) == 0)
						{
							if (! mMSEmailMsgDisp)
							{
								MessageBox.Show (this, 
									this.mRM.GetString("MessageBoxiPodEmail.Text"),						
									this.mRM.GetString("MessageBoxiPodEmailCaption.Text"),									
									MessageBoxButtons.OK,
									MessageBoxIcon.Information); 
								mMSEmailMsgDisp=true; 
							}
						}
					}
					else
						if (string.Compare (row.ID, sEmailContactsRuleId, true) == 0)
						{
							if (!mMSOutlookMsgDisp)
							{
								// This warning appears only on the first check of the
								// email-contacts rule on this page instance. Later checks just
								// enable the item without asking.
								string info = Utility.OLUtility.GetOutlookInfo(Utility.OLUtility.OLProfile.Existing);
								// The caption is formatted with the text returned by
								// GetOutlookInfo for the existing profile.
								string caption = string.Format (this.mRM.GetString("MessageBoxDialogResultCaption.Text"), info); 
								DialogResult dr =	MessageBox.Show (this,  
									string.Format (this.mRM.GetString("MessageBoxDialogResult.Text"), "\n"),						
									caption,
									MessageBoxButtons.OKCancel,
									MessageBoxIcon.Warning); 
								
								if (dr != DialogResult.OK)
								{
									// Setting NewValue back to CurrentValue cancels the check. The
									// item is also marked disabled.
									e.NewValue = e.CurrentValue;
									// The item's Enabled flag is set to false, so the rule stays
									// disabled as well as unchecked.
									item.Enabled = false; 
								}else
									item.Enabled = true; 
								// The flag is set after either answer, so a Cancel is not asked
								// again. A later check then just enables the item.
								mMSOutlookMsgDisp=true; 
							}
							else
								item.Enabled = true; 
						}
					}
					catch (Exception ex)
					{
						// Logged with a "Click Item:" prefix. The check goes ahead unchanged.
						Utility.DBG.ERROR ("Click Item: " + ex.ToString()); 
					}
			}
		}

		/// <summary>
		/// Unchecks every exclude item.
		/// </summary>
		private void mExcludeSelectNoneLinkLabel_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
		{
			this.mExcludeQuickPickListView.SelectNone(); 
		}

		/// <summary>
		/// Checks every exclude item.
		/// </summary>
		private void mExcludeSelectAllLinkLabel_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
		{
			this.mExcludeQuickPickListView.SelectAll(); 
		}

		/// <summary>
		/// Forwards to AddFolderExcludeItem.
		/// </summary>
		private void mExcludeAddFolderLinkLabel_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
		{
			AddFolderExcludeItem (); 		
		}
		/// <summary>
		/// Uses the designer's folder dialog, which offers no extension filter, unlike the include
		/// path's AddFolderRuleDlg.
		/// </summary>
		private void AddFolderExcludeItem()
		{
			try
			{
				DialogResult dr = this.mFolderBrowserDialog.ShowDialog();
				if (dr == DialogResult.OK )
				{
					// A network folder is refused unless EnableNetSource holds something other
					// than the exact text "False". A missing setting reads as "False". Exclude
					// folders are added with no extension filter.
					if (Shell32.PathIsNetworkPath (this.mFolderBrowserDialog.SelectedPath)  &&
						mSettings.GetSettingStr("Behavior", "EnableNetSource", bool.FalseString) == bool.FalseString)
				    {
						MessageBox.Show(this, 
							this.mRM.GetString("MessageBoxLocalPath.Text"),						
							this.mRM.GetString("MessageBoxLocalPathCaption.Text"), 
							MessageBoxButtons.OK, 
							MessageBoxIcon.Error); 
					}
					else
						this.mExcludeQuickPickListView.AddQuickPick2(this.mFolderBrowserDialog.SelectedPath, 
							new string[0], this.mFolderBrowserDialog.SelectedPath, true, true);
				}
			}
			catch (Exception ex)
			{
				MessageBox.Show(this, 
					ex.ToString() +  "\n\n" + 	
					this.mRM.GetString("MessageBoxTryAgain.Text.Text"),						
					this.mRM.GetString("MessageBoxTryAgainCaption.Text"), 
					MessageBoxButtons.OK, 
					MessageBoxIcon.Error); 

				Utility.DBG.ERROR(ex.ToString());
			}
		}

		private void mExcludeAddApplicationLinkLabel_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
		{
			AddApplicationExcludeItem (); 		
		}

		/// <summary>
		/// Works like AddApplicationIncludeItem, but the item goes into the exclude list.
		/// </summary>
		private void AddApplicationExcludeItem()
		{
			CustomQuickPick dlg = new CustomQuickPick(); 
			DialogResult dr = dlg.ShowDialog (this); 
			if (dr == DialogResult.OK)
			{
				this.mExcludeQuickPickListView.AddQuickPick2 (dlg.Directory, new string[] {dlg.FileExtension}, dlg.FileDescription, 
					true, true); 				
			}
		}
		/// <summary>
		/// The rule id argument is not read. Settings are saved only on OK, and the OK result tells
		/// the caller whether to check the item.
		/// </summary>
		private bool DisplayRssDlg(string sRuleId)
		{
			RssSelection rss_selection = new RssSelection (); 
			DialogResult dr = rss_selection.ShowDialog(null); 
			if (dr == DialogResult.OK)
				rss_selection.SaveRssSetttings (); 
			return dr == DialogResult.OK; 
		}
		/// <summary>
		/// Opens the selection dialog only for rules that have a file-type filter. On OK it saves
		/// the settings and reloads the filter definitions so they take effect.
		/// </summary>
		private void DisplayRuleOption(EvriMex.DataAccess.ProcessingRules.ProcessingRuleRow row)
		{
			if (Utility.UserRuleDefine.Instance.HasFileTypeFilter (row.ID))
			{
				UserRuleSelection userRuleSelection = new UserRuleSelection(); 
				userRuleSelection.Rule = row; 
				DialogResult dr = userRuleSelection.ShowDialog (null); 
				if (dr == System.Windows.Forms.DialogResult.OK)
				{
					userRuleSelection.SaveSetttings (); 
					Utility.UserRuleDefine.Instance.LoadFileTypeFilter(); 
				}
			}
		}
		/// <summary>
		/// Returns the dialog choice only. A failed filter update is logged but not reported to the
		/// caller.
		/// </summary>
		private bool DisplayExtensionOption (Galvilix.EvriMex.DataAccess.ProcessingRules.ProcessingRuleRow row)
		{
			// The dialog has no owner window because ShowDialog is passed null.
			UserRuleSelection userRuleSelection = new UserRuleSelection(); 
			userRuleSelection.Rule = row; 
			DialogResult dr = userRuleSelection.ShowDialog (null); 
			if (dr == System.Windows.Forms.DialogResult.OK)
			{
				bool removed=false; 
				try
				{
					//this method called in response to double click on item, we want to add the selected type to the
					//pick list and remove all others - hence we call remove first then add. the only catch is
					//if the remove fails then the add will also fail.
					EvriMex.ProcessingRulesHelper.RemoveFilters (row); 
					EvriMex.ProcessingRulesHelper.AddFiltersToRule (this.mProcessingRules, row, 
						userRuleSelection.ActiveExtensions);
					// Set only after both the remove and the add steps return.
					removed = true; 
				}
				catch ( Exception ex)
				{
					Utility.DBG.ERROR (string.Format ("DisplayExtensionOption: update file type extension for this rule for {0}. Error Msg: {1}",
						row.Description, ex.ToString ()));
				}
				finally
				{
					// ApplicationID is cleared only when both the remove and the add steps
					// completed.
					if (removed)
						if (!row.IsApplicationIDNull())
							row.ApplicationID = null ; 						
				}
			}
			// OK is returned even when the filter update failed, so MouseUp still checks the item.
			return dr == System.Windows.Forms.DialogResult.OK; 
		}
		/// <summary>
		/// The source folder defaults to "My Pictures" and the count defaults to 100. The
		/// destination is always a fixed folder under ApplicationData. On OK the rule's paths are
		/// replaced with the chosen source folder.
		/// </summary>
		private bool ConfigMyRecentPictures (Galvilix.EvriMex.DataAccess.ProcessingRules.ProcessingRuleRow row)
		{
			// A missing provider_instance_settings gives a null settings object, which then throws
			// inside the try. That exception is logged and false is returned.
			Hashtable args = (Hashtable)this.Frame.Tag;
			XMLSettings.Settings settings = (XMLSettings.Settings)args["provider_instance_settings"];
			try
			{
				ConfigLatestPictures dlg = new ConfigLatestPictures(); 
				dlg.SourceFolder = settings.GetSettingStr ("ProviderSettings", "source", 
					"My Pictures"); 
				dlg.MaxCount = settings.GetSettingInt ("ProviderSettings", "max", 100); 
				DialogResult dr = dlg.ShowDialog (this); 
				if (dr == DialogResult.OK)
				{
					settings.SaveSettingStr ("ProviderSettings", 
						"source", dlg.SourceFolder); 
					// The destination is saved again on every OK, whatever was chosen in the
					// dialog.
					settings.SaveSettingStr ("ProviderSettings",
						"my_recent_pictures_dest", System.IO.Path.Combine (Environment.GetFolderPath (Environment.SpecialFolder.ApplicationData), 
						System.IO.Path.Combine ("Gartelix", "My Recent Pictures")));
					settings.SaveSettingInt ("ProviderSettings", 
						"max", dlg.MaxCount); 

					Utility.PathSpec sourcePath = new Utility.PathSpec (dlg.SourceFolder, true); 
					// The chosen folder replaces the rule's paths in mProcessingRules, which is
					// the same table the lists show.
					EvriMex.ProcessingRulesHelper.UpdateRulePaths (this.mProcessingRules, row, new Utility.PathSpec[] { sourcePath });
				}
				return dr==DialogResult.OK; 
			}
			catch (Exception ex)
			{
				Utility.DBG.ERROR (ex.ToString()); 
			}
			// Any exception is logged and reported as not configured.
			return false; 
		}
		/// <summary>
		/// These ids are compared case-insensitively against rule ids.
		/// </summary>
		private static string sMyComputerDefaultRuleId="D3426A11-4DA5-43bd-946B-B66F6907C30A";
		/// <summary>
		/// Checked in ItemCheck only for providers other than the one with the three special
		/// prompts.
		/// </summary>
		private static string sEmailContactsRuleId ="53626F3D-382A-4fbf-9B4E-D5161555E963"; 
		/// <summary>
		/// Selects the recent-pictures dialog in MouseUp.
		/// </summary>
		private static string sRecentPicturesRuleId = "07DE00DA-6918-44F5-9ECA-628A3B3A6F81"; 

		/// <summary>
		/// Each selected row is removed from the list view and from the shared rule table.
		/// </summary>
		private void RemoveSelectedIncludeItem()
		{
			// MultiSelect is false on both lists, so at most one selected item is handled here.
			if (this.mQuickPickListView.SelectedItems.Count > 0)
			{
                foreach (QuickPickListViewItem item in this.mQuickPickListView.SelectedItems)
                {
					EvriMex.DataAccess.ProcessingRules.ProcessingRuleRow row = item.Row;
					// The item is taken out of the view first, and then its row is deleted from
					// the shared rule table.
					this.mQuickPickListView.RemoveRow (row);
                    this.mProcessingRules.ProcessingRule.RemoveProcessingRuleRow(row);
				}
			}
		}
		private void RemoveSelectedExcludeItem()
		{
			if (this.mExcludeQuickPickListView.SelectedItems.Count > 0)
			{
				foreach (QuickPickListViewItem item in this.mExcludeQuickPickListView.SelectedItems)
				{
					EvriMex.DataAccess.ProcessingRules.ProcessingRuleRow row = item.Row;
					// The exclude list shares mProcessingRules, so this removes the row from
					// configured_rules too.
					this.mExcludeQuickPickListView.RemoveRow (row);
					this.mProcessingRules.ProcessingRule.RemoveProcessingRuleRow(row);
				}
			}
		}

		/// <summary>
		/// The context-menu Remove on the include list.
		/// </summary>
		private void mRemoveMenuItem_Click(object sender, System.EventArgs e)
		{
			RemoveSelectedIncludeItem();
		}

		/// <summary>
		/// The context-menu Remove on the exclude list.
		/// </summary>
		private void mRemoveExMenuItem_Click(object sender, System.EventArgs e)
		{
			RemoveSelectedExcludeItem(); 
		}

		/// <summary>
		/// A click opens a rule's options only if the button is released over the same item it was
		/// pressed on. The click must also fall at or right of 24 pixels, since the left area holds
		/// the check box and icon. A right click is left to the context menu.
		/// </summary>
		private void mQuickPickListView_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
		{			
			//right click is the context menu
			if (e.Button == System.Windows.Forms.MouseButtons.Right)
				return; 
			
			//e.X < 24, it should be the check button, IconRule or IconFolder
			if (e.X >= 24)
			{
				// Compared by reference with the item under the press. A drag that ends on another
				// row, or on empty space, opens nothing.
				QuickPickListViewItem item = (QuickPickListViewItem)this.mQuickPickListView.GetItemAt(e.X, e.Y);
				if (item != null && this.mMouseDownItem == item)
                {
										
					bool success = false;
					EvriMex.DataAccess.ProcessingRules.ProcessingRuleRow row = item.Row;

					// The checks run in a fixed order: a file-type filter first, then the feed
					// rule id, then recent pictures. A rule that matches none of them opens no
					// dialog.
					if (Utility.UserRuleDefine.Instance.HasFileTypeFilter (row.ID))					
						success = DisplayExtensionOption(item.Row);
					else if (string.Compare (row.ID, "82DFDF34-B909-46D9-A24F-2977D3F4D4A7", true) == 0)
						success = DisplayRssDlg (row.ID);
					else if (string.Compare (row.ID, sRecentPicturesRuleId, true) == 0)
						success = this.ConfigMyRecentPictures (item.Row);

					// Checking the item raises ItemCheck, so the prompts there can still apply.
					if (success) item.Checked = true; 
				}
			}
		}

		/// <summary>
		/// Records the row under the press, or null on empty space. MouseUp compares against it.
		/// </summary>
		private void mQuickPickListView_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
		{
				this.mMouseDownItem = (QuickPickListViewItem)this.mQuickPickListView.GetItemAt(e.X, e.Y);
		}
		/// <summary>
		/// Set on every mouse press in the include list. It is read only by MouseUp.
		/// </summary>
		private QuickPickListViewItem mMouseDownItem = null;

	}
}

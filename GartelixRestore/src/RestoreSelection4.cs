/*
 * Lists the file versions held by a backup job's provider, filters them, and restores the versions
 * the user picks. Loading the page builds the file-type group and fills the job list, and
 * selecting a job raises mJobs_SelectedIndexChanged. That handler rebuilds the rule tree, fetches
 * the job's provider and calls DoSearch. DoSearch runs DoSearchProc on a pool thread behind a
 * modal progress window; it scans the provider into the mRecoverableFiles cache only when the
 * cache is empty, then refills the list with the cached rows that pass MatchFilter. GoNextPage
 * writes the selection and the destination into the wizard's shared Hashtable (Frame.Tag) under
 * fixed keys. It then calls DoRestore, which renames clashing targets, asks before overwriting
 * existing files and runs a RestoreCommand; restore counts and errors gathered by its Notify
 * handler pass to RestoreComplete.
 */
namespace Restore {
  using System;
  using System.IO;
  using System.Text;
  using System.Data;
  using System.Data.SqlClient;
  using System.Resources;
  using System.Collections;
  using System.ComponentModel;
  using System.Configuration;
  using System.Drawing;
  using System.Drawing.Drawing2D;
  using System.Globalization;
  using System.Reflection;
  using System.Threading;
  using System.Windows.Forms;
  using System.Runtime.Remoting;
    
  using Galvilix.EvriMex;
  using Galvilix.EvriMex.DataAccess;
  using Galvilix.EvriMex.Providers;
  using Microsoft.Win32;

  using Microsoft.Windows.Forms.Navigation;
  using System.Collections.Generic;
  using Galvilix.BMU.BusinessLogic;
  using Galvilix.BMU;
  using Galvilix.Utility;

  /// <summary>
  /// Summary description for RestoreSelection.
  /// </summary>
  public class RestoreSelection4 : Microsoft.Windows.Forms.Navigation.Page
  {
    /// <summary>
    /// Rule ID of the whole-computer rule, compared case-insensitively. When this rule is enabled
    /// for the job, LoadQuickPickList shows only its node and FilterByQuickPickList accepts every
    /// file.
    /// </summary>
    static string sMyComputerDefaultRuleId = "D3426A11-4DA5-43bd-946B-B66F6907C30A";
    /// <summary>
    /// LoadQuickPickList skips the rule with this ID unconditionally, so it never appears in the
    /// quick-pick tree.
    /// </summary>
    static string sMyRecentPicturesRuleId = "07DE00DA-6918-44F5-9ECA-628A3B3A6F81";
    private System.Collections.Hashtable mProviders = new System.Collections.Hashtable();
    /// <summary>
    /// Rule set read from BackupRules.xml in the constructor and queried with DataTable.Select on
    /// ProviderID. If the read fails the object stays but holds no rows, so the tree and the
    /// file-type list come out empty.
    /// </summary>
    private Galvilix.EvriMex.DataAccess.ProcessingRules mRules;
    private FolderBrowserDialog mFolderBrowserDialog;
    private XMLSettings.Settings mBackupSettings;

    /// <summary>
    /// Provider whose files are in the list. RestoreSelection_PageEnter compares the selected job's
    /// provider against it by reference and rescans only when they differ;
    /// mJobs_SelectedIndexChanged replaces it directly.
    /// </summary>
    private Galvilix.EvriMex.Providers.IBackupProvider mProvider = null;
    /// <summary>
    /// Last folder picked through DoUserSelect, used only to preset that dialog; GoNextPage reads
    /// mUserSelectedRestorePath instead.
    /// </summary>
    private string mUserSelectedPath = null;
    private string mUserSelectedRestorePath = null;
    /// <summary>
    /// Set by the select-all link so the SelectedIndexChanged event raised for each row does not
    /// retally the summary; only UnSelectAll clears it, so selection changes made after select-all
    /// leave the summary unchanged until Select None.
    /// </summary>
    private bool mbSelectAll = false;
    /// <summary>
    /// Built anew in DoRestore for each restore; its Notify events feed mRestoreCount and
    /// mRestoreErrors and close mRestoreProgress.
    /// </summary>
    private RestoreCommand mRestoreCommand = null;
    private RestoreProgress mRestoreProgress = null;
    /// <summary>
    /// A new window is made for each DoSearch and handed to the pool thread as its
    /// IProgressCallback.
    /// </summary>
    private ProgressWindow progressWnd = null;
    /// <summary>
    /// Attached to the list as its sorter. Search handlers detach it while the list is refilled,
    /// then attach it again, which makes the list sort once.
    /// </summary>
    private Galvilix.Utility.ListViewColumnSorter lvwColumnSorter = null;
    private Galvilix.EvriMex.Providers.ProviderEventHandler mNotifyHandler = null;
    /// <summary>
    /// Error events appended by mRestoreCommand_Notify; GoNextPage clears it before each restore
    /// and stores this same list under "restore_errors".
    /// </summary>
    private System.Collections.ArrayList mRestoreErrors = new System.Collections.ArrayList();
    /// <summary>
    /// Count of Restore events from the current restore, reset in GoNextPage and stored under
    /// "restore_count".
    /// </summary>
    private int mRestoreCount = 0;
    /// <summary>
    /// Every listed version of every file as RecoverableFileListItem, filled by RecursiveEnumFiles.
    /// DoSearchProc reuses it and rescans the provider only when it is empty, so callers clear it
    /// to force a fresh scan; name, filter and tag searches only re-filter it.
    /// </summary>
    private System.Collections.ArrayList mRecoverableFiles = new System.Collections.ArrayList();
    /// <summary>
    /// Created by CreateWhatTypeGroup when the page loads, so it is null before that.
    /// </summary>
    private ComboBox mFileTypeComboBox = null;
    /// <summary>
    /// Folders of the checked rules, rebuilt by RefreshSelectedFilter before each search; only the
    /// keys are used, and each value is true.
    /// </summary>
    private Hashtable mhtPath = new Hashtable();
    /// <summary>
    /// Extensions of the checked extension nodes under checked rules; only the keys are used, and
    /// the Hashtable matches them case-sensitively.
    /// </summary>
    private Hashtable mhtExtension = new Hashtable();
    /// <summary>
    /// The node last checked or unchecked by mouse or keyboard. It is null until the first such
    /// change.
    /// </summary>
    private TreeNode userInvoke = null;
    /// <summary>
    /// Pairs a list row with a text key. The key is built in RecursiveEnumFiles so that equal name
    /// and folder sort newer versions first.
    /// </summary>
    private class RecoverableFileListItem : System.IComparable
    {
      public string sortKey;
      public ListViewItem item;
            
      public int CompareTo(Object obj)
      {
        // The cast throws InvalidCastException if obj is of another type, and a null obj fails on
        // other.sortKey.
        RecoverableFileListItem other = (RecoverableFileListItem)obj;

        // String.CompareTo uses a culture-sensitive comparison, not an ordinal one.
        return this.sortKey.CompareTo(other.sortKey);
      }
    }
        
    /// <summary> 
    /// Required designer variable.
    /// </summary>
    private bool mbBackupMyComputerCheck = false;
    private DevComponents.DotNetBar.PanelEx mLeftPanel;
    private System.Windows.Forms.TextBox mFileNameTextBox;
    private DevComponents.DotNetBar.ExplorerBar explorerBar1;
    private System.Windows.Forms.Button mSearchButton;
    private System.Windows.Forms.LinkLabel mTagSearchLink;
    /// <summary>
    /// The files TagsListForm matched (the tag database keeps paths in lower case); while set,
    /// only these are listed. A name search clears it.
    /// </summary>
    private ArrayList mTaggedFiles = null;
    private System.Windows.Forms.ListView mFileListView;
    private System.Windows.Forms.ColumnHeader mNameColumn;
    private System.Windows.Forms.ColumnHeader mLocationColumn;
    private System.Windows.Forms.ColumnHeader mSizeColumn;
    private System.Windows.Forms.ColumnHeader mLastModifiedColumn;
    private System.Windows.Forms.Panel mButtonPanel;
    private System.Windows.Forms.LinkLabel mSelectNoneLinkLabel;
    private System.Windows.Forms.LinkLabel mSelectAllLinkLabel;
    private System.Windows.Forms.Label label5;
    private System.Windows.Forms.Label mFileSummary;
    private Galvilix.Utility.ImageCombo mJobs;
    private System.Windows.Forms.Label label1;
    private System.Windows.Forms.Label label2;
    private System.Windows.Forms.Label label4;
    private System.Windows.Forms.GroupBox mRestoreDestinationGroup;
    private System.Windows.Forms.LinkLabel mThisFolderLink;
    private System.Windows.Forms.RadioButton mUserSelectRadioBtn;
    private System.Windows.Forms.RadioButton mOriginalRadioBtn;
    private System.Windows.Forms.RadioButton mDesktopRadioBtn;
    private System.Windows.Forms.TreeView mQuickPickListTreeView;
    private System.Windows.Forms.Label label3;
    private System.Windows.Forms.CheckBox mCheckBoxShowAll;
    private System.Windows.Forms.CheckBox mShowDeletedFilesCheckbox;

    private System.ComponentModel.IContainer components;
    private System.Resources.ResourceManager resources;
    /// <summary>
    /// Culture named by the CurrentCulture app setting, used for every resource lookup and for the
    /// date round trip in DoSearchProc. A missing setting passes null to CultureInfo, which throws,
    /// so the page cannot be built.
    /// </summary>
    private System.Globalization.CultureInfo ci = new System.Globalization.CultureInfo( 
    ConfigurationSettings.AppSettings["CurrentCulture"], false );

    public RestoreSelection4()
    {
      // Localized message strings. InitializeComponent uses its own manager tied to this type for
      // layout resources.
      resources = new System.Resources.ResourceManager("Restore.FormStrings", Assembly.GetExecutingAssembly());
      // Set before InitializeComponent so the designer resources load in the configured culture.
      Thread.CurrentThread.CurrentUICulture = ci;
      //
      // Required for Windows Form Designer support
      //
      InitializeComponent();

            
      mQuickPickListTreeView.ImageList = IconImageHelper.Instance.ImageIconRule();
      mJobs.ImageList = IconImageHelper.Instance.ImageIconProvider();

      // Path resolved through ConfigManager's config folder.
      this.mBackupSettings = new XMLSettings.Settings("Backup", Galvilix.Utility.ConfigManager.Instance.PathToConfig(@"config\BackMeUp.xml"));
      this.mRules = new Galvilix.EvriMex.DataAccess.ProcessingRules();
      this.mFolderBrowserDialog = new FolderBrowserDialog();
      this.lvwColumnSorter = new ListViewColumnSorter();
      // A failed read is only logged; the page carries on with an empty rule set.
      try
      {
        this.mRules.ReadXml(Galvilix.Utility.ConfigManager.Instance.AppDataPath("BackupRules.xml"));
      }
      catch (System.Exception exp)
      {
        Galvilix.Utility.DBG.ERROR(exp.ToString());
      }
    }
    
    #region HarvesterRestore events

    /// <summary>
    /// Runs when the wizard's Next is pressed. Returning false keeps the user on this page, which
    /// happens with no selection, a folder that cannot be created, a cancelled folder choice, or a
    /// restore that DoRestore reports as not done.
    /// </summary>
    public override bool GoNextPage()
    {
      resources = new System.Resources.ResourceManager("Restore.FormStrings", Assembly.GetExecutingAssembly());
      // Nothing selected: show an error and stay on the page.
      if( this.mFileListView.SelectedItems.Count == 0 )
      {
        MessageBox.Show(this.Parent, resources.GetString("SelectedItemsMessage.Text", ci),
        resources.GetString("SelectedItemsWindowTitle.Text", ci), MessageBoxButtons.OK, MessageBoxIcon.Error );
        return false;
      }
      // Hashtable shared by the wizard's pages; the keys written here are read back by DoRestore
      // and by RestoreComplete.
      Hashtable wizardData = (Hashtable)Frame.Tag;
      ArrayList restoreItemList = new ArrayList();
      // Each row's Tag is the RestoreItem built in RecursiveEnumFiles, so each selected row adds
      // exactly one file version.
      foreach( ListViewItem item in this.mFileListView.SelectedItems )
      {
        RestoreItem restoreItem = (RestoreItem)item.Tag;
        restoreItemList.Add( restoreItem );
      }
      wizardData["restore_item_list"] = 
        (RestoreItem[]) restoreItemList.ToArray(typeof(RestoreItem));

      ImageComboItem imageComboItem = (ImageComboItem)this.mJobs.SelectedItem;
      JobListItem jobItem = (JobListItem)imageComboItem.Tag;


      // Caches one provider per job instance ID in the wizard data, so CreateProvider builds it
      // only the first time a job is restored from.
      if( !wizardData.ContainsKey( jobItem.InstanceId ) )
      {
        wizardData[jobItem.InstanceId] = CreateProvider( jobItem );
      }

      Galvilix.EvriMex.Providers.IBackupProvider restoreProvider;
      if( wizardData["provider"] != null )
      {
        restoreProvider = (Galvilix.EvriMex.Providers.IBackupProvider)
          wizardData["provider"];
      }

      // Desktop target: a new folder named by the RestoredItems resource, made unique with a
      // counter suffix.
      if( this.mDesktopRadioBtn.Checked )
      {
        int idx = 0;
        string sDesktopRestore = "";
        string sPathDesktopRestore = Path.Combine( 
          Environment.GetFolderPath(Environment.SpecialFolder.Desktop), 
          resources.GetString("RestoredItems.Text") );
        // If the resource text were "Restored" and Desktop\Restored and Desktop\Restored.1
        // existed, the loop stops at Desktop\Restored.2.
        string sTemp = sPathDesktopRestore;
        while( Directory.Exists( sPathDesktopRestore ) )
        {
          sDesktopRestore = "." + (++idx).ToString();
          sPathDesktopRestore = sTemp + sDesktopRestore;
        }
        try
        {
          DirectoryInfo di = new DirectoryInfo( sPathDesktopRestore );
          di.Create();
          // Adds the System attribute to the new folder on top of its existing attributes.
          di.Attributes = di.Attributes | FileAttributes.System;
        }
        catch( Exception )
        {
          MessageBox.Show(this.Parent, String.Format(resources.GetString
              ("FailedToCreateRestoreFolder.Text", ci),sPathDesktopRestore), 
            resources.GetString("FailedToCreateRestoreFolderWindowTitle.Text", ci),
            MessageBoxButtons.OK, MessageBoxIcon.Error );
          // Creation failed (for example because of access rights): stay on the page after showing
          // the path.
          return false;
        }

        wizardData["restore_folder"] = sPathDesktopRestore;
      }
      else if( this.mOriginalRadioBtn.Checked )
      {
        // An empty string tells DoRestore to keep each file's own path; it tests
        // destinationFolder.Length to tell the two cases apart.
        wizardData["restore_folder"] = string.Empty;
      }
      else
      {
        // Holds the last folder confirmed in DoSelectFolder. With none confirmed yet the folder is
        // asked for again, and the page stays if that is cancelled too.
        if( this.mUserSelectedRestorePath == null )
          DoSelectFolder();
        if( this.mUserSelectedRestorePath == null )
          return false;
        wizardData["restore_folder"] = this.mUserSelectedRestorePath;
      }
      
      // Reset before the run because mRestoreCommand_Notify only appends and increments.
      mRestoreErrors.Clear();
      mRestoreCount = 0;
      // DoRestore returns false when the backup destination is unavailable or the user cancelled
      // the progress dialog.
      if (DoRestore())
      {
        wizardData["restore_errors"] = mRestoreErrors;
        wizardData["restore_count"] = mRestoreCount;
        wizardData["user_cancelled"] = false;
        // Moves the wizard to the completion page; the method still returns true afterwards.
        this.Go(typeof(RestoreComplete));
      }
      else
      {
        return false;
      }

      return true;
    }

    protected override void Dispose( bool disposing )
    {
      if( disposing )
      {
        if(components != null)
        {
          components.Dispose();
        }
      }
      // Releases the designer container's components first, then the base page's resources.
      base.Dispose( disposing );
    }
    #endregion

    #region Component Designer generated code
    /// <summary>
    /// Required method for Designer support - do not modify 
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
      System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(RestoreSelection4));
      this.mLeftPanel = new DevComponents.DotNetBar.PanelEx();
      this.mCheckBoxShowAll = new System.Windows.Forms.CheckBox();
      this.label3 = new System.Windows.Forms.Label();
      this.mQuickPickListTreeView = new System.Windows.Forms.TreeView();
      this.mRestoreDestinationGroup = new System.Windows.Forms.GroupBox();
      this.mThisFolderLink = new System.Windows.Forms.LinkLabel();
      this.mUserSelectRadioBtn = new System.Windows.Forms.RadioButton();
      this.mOriginalRadioBtn = new System.Windows.Forms.RadioButton();
      this.mDesktopRadioBtn = new System.Windows.Forms.RadioButton();
      this.label1 = new System.Windows.Forms.Label();
      this.label2 = new System.Windows.Forms.Label();
      this.mFileNameTextBox = new System.Windows.Forms.TextBox();
      this.mSearchButton = new System.Windows.Forms.Button();
      this.mTagSearchLink = new System.Windows.Forms.LinkLabel();
      this.explorerBar1 = new DevComponents.DotNetBar.ExplorerBar();
      this.label4 = new System.Windows.Forms.Label();
      this.mJobs = new Galvilix.Utility.ImageCombo();
      this.mFileListView = new System.Windows.Forms.ListView();
      this.mNameColumn = new System.Windows.Forms.ColumnHeader();
      this.mLocationColumn = new System.Windows.Forms.ColumnHeader();
      this.mSizeColumn = new System.Windows.Forms.ColumnHeader();
      this.mLastModifiedColumn = new System.Windows.Forms.ColumnHeader();
      this.mButtonPanel = new System.Windows.Forms.Panel();
      this.mSelectNoneLinkLabel = new System.Windows.Forms.LinkLabel();
      this.mSelectAllLinkLabel = new System.Windows.Forms.LinkLabel();
      this.label5 = new System.Windows.Forms.Label();
      this.mFileSummary = new System.Windows.Forms.Label();
      this.mShowDeletedFilesCheckbox = new System.Windows.Forms.CheckBox();
      this.mLeftPanel.SuspendLayout();
      this.mRestoreDestinationGroup.SuspendLayout();
      ((System.ComponentModel.ISupportInitialize)(this.explorerBar1)).BeginInit();
      this.mButtonPanel.SuspendLayout();
      this.SuspendLayout();
      // 
      // mLeftPanel
      // 
      this.mLeftPanel.AccessibleDescription = resources.GetString("mLeftPanel.AccessibleDescription");
      this.mLeftPanel.AccessibleName = resources.GetString("mLeftPanel.AccessibleName");
      this.mLeftPanel.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("mLeftPanel.Anchor")));
      this.mLeftPanel.AutoScroll = ((bool)(resources.GetObject("mLeftPanel.AutoScroll")));
      this.mLeftPanel.AutoScrollMargin = ((System.Drawing.Size)(resources.GetObject("mLeftPanel.AutoScrollMargin")));
      this.mLeftPanel.AutoScrollMinSize = ((System.Drawing.Size)(resources.GetObject("mLeftPanel.AutoScrollMinSize")));
      this.mLeftPanel.Controls.Add(this.mCheckBoxShowAll);
      this.mLeftPanel.Controls.Add(this.label3);
      this.mLeftPanel.Controls.Add(this.mQuickPickListTreeView);
      this.mLeftPanel.Controls.Add(this.mRestoreDestinationGroup);
      this.mLeftPanel.Controls.Add(this.label1);
      this.mLeftPanel.Controls.Add(this.label2);
      this.mLeftPanel.Controls.Add(this.mFileNameTextBox);
      this.mLeftPanel.Controls.Add(this.mSearchButton);
      this.mLeftPanel.Controls.Add(this.mTagSearchLink);
      this.mLeftPanel.Controls.Add(this.explorerBar1);
      this.mLeftPanel.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("mLeftPanel.Dock")));
      this.mLeftPanel.Enabled = ((bool)(resources.GetObject("mLeftPanel.Enabled")));
      this.mLeftPanel.Font = ((System.Drawing.Font)(resources.GetObject("mLeftPanel.Font")));
      this.mLeftPanel.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("mLeftPanel.ImeMode")));
      this.mLeftPanel.Location = ((System.Drawing.Point)(resources.GetObject("mLeftPanel.Location")));
      this.mLeftPanel.Name = "mLeftPanel";
      this.mLeftPanel.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("mLeftPanel.RightToLeft")));
      this.mLeftPanel.Size = ((System.Drawing.Size)(resources.GetObject("mLeftPanel.Size")));
      this.mLeftPanel.Style.BackColor1.Color = System.Drawing.Color.FromArgb(((int)(((byte)(144)))), ((int)(((byte)(118)))), ((int)(((byte)(184)))));
      this.mLeftPanel.Style.BackColor2.Color = System.Drawing.Color.White;
      this.mLeftPanel.Style.Border = DevComponents.DotNetBar.eBorderType.SingleLine;
      this.mLeftPanel.Style.BorderColor.Color = System.Drawing.Color.FromArgb(((int)(((byte)(127)))), ((int)(((byte)(157)))), ((int)(((byte)(185)))));
      this.mLeftPanel.Style.GradientAngle = 90;
      this.mLeftPanel.TabIndex = ((int)(resources.GetObject("mLeftPanel.TabIndex")));
      this.mLeftPanel.Text = resources.GetString("mLeftPanel.Text");
      this.mLeftPanel.Visible = ((bool)(resources.GetObject("mLeftPanel.Visible")));
      // 
      // mCheckBoxShowAll
      // 
      this.mCheckBoxShowAll.AccessibleDescription = resources.GetString("mCheckBoxShowAll.AccessibleDescription");
      this.mCheckBoxShowAll.AccessibleName = resources.GetString("mCheckBoxShowAll.AccessibleName");
      this.mCheckBoxShowAll.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("mCheckBoxShowAll.Anchor")));
      this.mCheckBoxShowAll.Appearance = ((System.Windows.Forms.Appearance)(resources.GetObject("mCheckBoxShowAll.Appearance")));
      this.mCheckBoxShowAll.BackColor = System.Drawing.Color.Transparent;
      this.mCheckBoxShowAll.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("mCheckBoxShowAll.BackgroundImage")));
      this.mCheckBoxShowAll.CheckAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("mCheckBoxShowAll.CheckAlign")));
      this.mCheckBoxShowAll.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("mCheckBoxShowAll.Dock")));
      this.mCheckBoxShowAll.Enabled = ((bool)(resources.GetObject("mCheckBoxShowAll.Enabled")));
      this.mCheckBoxShowAll.FlatStyle = ((System.Windows.Forms.FlatStyle)(resources.GetObject("mCheckBoxShowAll.FlatStyle")));
      this.mCheckBoxShowAll.Font = ((System.Drawing.Font)(resources.GetObject("mCheckBoxShowAll.Font")));
      this.mCheckBoxShowAll.ForeColor = System.Drawing.Color.WhiteSmoke;
      this.mCheckBoxShowAll.Image = ((System.Drawing.Image)(resources.GetObject("mCheckBoxShowAll.Image")));
      this.mCheckBoxShowAll.ImageAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("mCheckBoxShowAll.ImageAlign")));
      this.mCheckBoxShowAll.ImageIndex = ((int)(resources.GetObject("mCheckBoxShowAll.ImageIndex")));
      this.mCheckBoxShowAll.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("mCheckBoxShowAll.ImeMode")));
      this.mCheckBoxShowAll.Location = ((System.Drawing.Point)(resources.GetObject("mCheckBoxShowAll.Location")));
      this.mCheckBoxShowAll.Name = "mCheckBoxShowAll";
      this.mCheckBoxShowAll.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("mCheckBoxShowAll.RightToLeft")));
      this.mCheckBoxShowAll.Size = ((System.Drawing.Size)(resources.GetObject("mCheckBoxShowAll.Size")));
      this.mCheckBoxShowAll.TabIndex = ((int)(resources.GetObject("mCheckBoxShowAll.TabIndex")));
      this.mCheckBoxShowAll.Text = resources.GetString("mCheckBoxShowAll.Text");
      this.mCheckBoxShowAll.TextAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("mCheckBoxShowAll.TextAlign")));
      this.mCheckBoxShowAll.Visible = ((bool)(resources.GetObject("mCheckBoxShowAll.Visible")));
      this.mCheckBoxShowAll.Click += new System.EventHandler(this.mCheckBoxShowAll_Click);
      this.mCheckBoxShowAll.CheckedChanged += new System.EventHandler(this.mCheckBoxShowAll_CheckedChanged);
      // 
      // label3
      // 
      this.label3.AccessibleDescription = resources.GetString("label3.AccessibleDescription");
      this.label3.AccessibleName = resources.GetString("label3.AccessibleName");
      this.label3.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("label3.Anchor")));
      this.label3.AutoSize = ((bool)(resources.GetObject("label3.AutoSize")));
      this.label3.BackColor = System.Drawing.Color.Transparent;
      this.label3.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("label3.Dock")));
      this.label3.Enabled = ((bool)(resources.GetObject("label3.Enabled")));
      this.label3.Font = ((System.Drawing.Font)(resources.GetObject("label3.Font")));
      this.label3.ForeColor = System.Drawing.Color.WhiteSmoke;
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
      // mQuickPickListTreeView
      // 
      this.mQuickPickListTreeView.AccessibleDescription = resources.GetString("mQuickPickListTreeView.AccessibleDescription");
      this.mQuickPickListTreeView.AccessibleName = resources.GetString("mQuickPickListTreeView.AccessibleName");
      this.mQuickPickListTreeView.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("mQuickPickListTreeView.Anchor")));
      this.mQuickPickListTreeView.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("mQuickPickListTreeView.BackgroundImage")));
      this.mQuickPickListTreeView.CheckBoxes = true;
      this.mQuickPickListTreeView.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("mQuickPickListTreeView.Dock")));
      this.mQuickPickListTreeView.Enabled = ((bool)(resources.GetObject("mQuickPickListTreeView.Enabled")));
      this.mQuickPickListTreeView.Font = ((System.Drawing.Font)(resources.GetObject("mQuickPickListTreeView.Font")));
      this.mQuickPickListTreeView.ImageIndex = ((int)(resources.GetObject("mQuickPickListTreeView.ImageIndex")));
      this.mQuickPickListTreeView.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("mQuickPickListTreeView.ImeMode")));
      this.mQuickPickListTreeView.Indent = ((int)(resources.GetObject("mQuickPickListTreeView.Indent")));
      this.mQuickPickListTreeView.ItemHeight = ((int)(resources.GetObject("mQuickPickListTreeView.ItemHeight")));
      this.mQuickPickListTreeView.Location = ((System.Drawing.Point)(resources.GetObject("mQuickPickListTreeView.Location")));
      this.mQuickPickListTreeView.Name = "mQuickPickListTreeView";
      this.mQuickPickListTreeView.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("mQuickPickListTreeView.RightToLeft")));
      this.mQuickPickListTreeView.SelectedImageIndex = ((int)(resources.GetObject("mQuickPickListTreeView.SelectedImageIndex")));
      this.mQuickPickListTreeView.Size = ((System.Drawing.Size)(resources.GetObject("mQuickPickListTreeView.Size")));
      this.mQuickPickListTreeView.TabIndex = ((int)(resources.GetObject("mQuickPickListTreeView.TabIndex")));
      this.mQuickPickListTreeView.Text = resources.GetString("mQuickPickListTreeView.Text");
      this.mQuickPickListTreeView.Visible = ((bool)(resources.GetObject("mQuickPickListTreeView.Visible")));
      this.mQuickPickListTreeView.AfterCheck += new System.Windows.Forms.TreeViewEventHandler(this.mQuickPickListTreeView_AfterCheck);
      // 
      // mRestoreDestinationGroup
      // 
      this.mRestoreDestinationGroup.AccessibleDescription = resources.GetString("mRestoreDestinationGroup.AccessibleDescription");
      this.mRestoreDestinationGroup.AccessibleName = resources.GetString("mRestoreDestinationGroup.AccessibleName");
      this.mRestoreDestinationGroup.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("mRestoreDestinationGroup.Anchor")));
      this.mRestoreDestinationGroup.BackColor = System.Drawing.Color.Transparent;
      this.mRestoreDestinationGroup.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("mRestoreDestinationGroup.BackgroundImage")));
      this.mRestoreDestinationGroup.Controls.Add(this.mThisFolderLink);
      this.mRestoreDestinationGroup.Controls.Add(this.mUserSelectRadioBtn);
      this.mRestoreDestinationGroup.Controls.Add(this.mOriginalRadioBtn);
      this.mRestoreDestinationGroup.Controls.Add(this.mDesktopRadioBtn);
      this.mRestoreDestinationGroup.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("mRestoreDestinationGroup.Dock")));
      this.mRestoreDestinationGroup.Enabled = ((bool)(resources.GetObject("mRestoreDestinationGroup.Enabled")));
      this.mRestoreDestinationGroup.Font = ((System.Drawing.Font)(resources.GetObject("mRestoreDestinationGroup.Font")));
      this.mRestoreDestinationGroup.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("mRestoreDestinationGroup.ImeMode")));
      this.mRestoreDestinationGroup.Location = ((System.Drawing.Point)(resources.GetObject("mRestoreDestinationGroup.Location")));
      this.mRestoreDestinationGroup.Name = "mRestoreDestinationGroup";
      this.mRestoreDestinationGroup.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("mRestoreDestinationGroup.RightToLeft")));
      this.mRestoreDestinationGroup.Size = ((System.Drawing.Size)(resources.GetObject("mRestoreDestinationGroup.Size")));
      this.mRestoreDestinationGroup.TabIndex = ((int)(resources.GetObject("mRestoreDestinationGroup.TabIndex")));
      this.mRestoreDestinationGroup.TabStop = false;
      this.mRestoreDestinationGroup.Text = resources.GetString("mRestoreDestinationGroup.Text");
      this.mRestoreDestinationGroup.Visible = ((bool)(resources.GetObject("mRestoreDestinationGroup.Visible")));
      // 
      // mThisFolderLink
      // 
      this.mThisFolderLink.AccessibleDescription = resources.GetString("mThisFolderLink.AccessibleDescription");
      this.mThisFolderLink.AccessibleName = resources.GetString("mThisFolderLink.AccessibleName");
      this.mThisFolderLink.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("mThisFolderLink.Anchor")));
      this.mThisFolderLink.AutoSize = ((bool)(resources.GetObject("mThisFolderLink.AutoSize")));
      this.mThisFolderLink.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("mThisFolderLink.Dock")));
      this.mThisFolderLink.Enabled = ((bool)(resources.GetObject("mThisFolderLink.Enabled")));
      this.mThisFolderLink.Font = ((System.Drawing.Font)(resources.GetObject("mThisFolderLink.Font")));
      this.mThisFolderLink.Image = ((System.Drawing.Image)(resources.GetObject("mThisFolderLink.Image")));
      this.mThisFolderLink.ImageAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("mThisFolderLink.ImageAlign")));
      this.mThisFolderLink.ImageIndex = ((int)(resources.GetObject("mThisFolderLink.ImageIndex")));
      this.mThisFolderLink.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("mThisFolderLink.ImeMode")));
      this.mThisFolderLink.LinkArea = ((System.Windows.Forms.LinkArea)(resources.GetObject("mThisFolderLink.LinkArea")));
      this.mThisFolderLink.Location = ((System.Drawing.Point)(resources.GetObject("mThisFolderLink.Location")));
      this.mThisFolderLink.Name = "mThisFolderLink";
      this.mThisFolderLink.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("mThisFolderLink.RightToLeft")));
      this.mThisFolderLink.Size = ((System.Drawing.Size)(resources.GetObject("mThisFolderLink.Size")));
      this.mThisFolderLink.TabIndex = ((int)(resources.GetObject("mThisFolderLink.TabIndex")));
      this.mThisFolderLink.TabStop = true;
      this.mThisFolderLink.Text = resources.GetString("mThisFolderLink.Text");
      this.mThisFolderLink.TextAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("mThisFolderLink.TextAlign")));
      this.mThisFolderLink.Visible = ((bool)(resources.GetObject("mThisFolderLink.Visible")));
      this.mThisFolderLink.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.mThisFolderLink_LinkClicked);
      // 
      // mUserSelectRadioBtn
      // 
      this.mUserSelectRadioBtn.AccessibleDescription = resources.GetString("mUserSelectRadioBtn.AccessibleDescription");
      this.mUserSelectRadioBtn.AccessibleName = resources.GetString("mUserSelectRadioBtn.AccessibleName");
      this.mUserSelectRadioBtn.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("mUserSelectRadioBtn.Anchor")));
      this.mUserSelectRadioBtn.Appearance = ((System.Windows.Forms.Appearance)(resources.GetObject("mUserSelectRadioBtn.Appearance")));
      this.mUserSelectRadioBtn.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("mUserSelectRadioBtn.BackgroundImage")));
      this.mUserSelectRadioBtn.CheckAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("mUserSelectRadioBtn.CheckAlign")));
      this.mUserSelectRadioBtn.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("mUserSelectRadioBtn.Dock")));
      this.mUserSelectRadioBtn.Enabled = ((bool)(resources.GetObject("mUserSelectRadioBtn.Enabled")));
      this.mUserSelectRadioBtn.FlatStyle = ((System.Windows.Forms.FlatStyle)(resources.GetObject("mUserSelectRadioBtn.FlatStyle")));
      this.mUserSelectRadioBtn.Font = ((System.Drawing.Font)(resources.GetObject("mUserSelectRadioBtn.Font")));
      this.mUserSelectRadioBtn.Image = ((System.Drawing.Image)(resources.GetObject("mUserSelectRadioBtn.Image")));
      this.mUserSelectRadioBtn.ImageAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("mUserSelectRadioBtn.ImageAlign")));
      this.mUserSelectRadioBtn.ImageIndex = ((int)(resources.GetObject("mUserSelectRadioBtn.ImageIndex")));
      this.mUserSelectRadioBtn.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("mUserSelectRadioBtn.ImeMode")));
      this.mUserSelectRadioBtn.Location = ((System.Drawing.Point)(resources.GetObject("mUserSelectRadioBtn.Location")));
      this.mUserSelectRadioBtn.Name = "mUserSelectRadioBtn";
      this.mUserSelectRadioBtn.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("mUserSelectRadioBtn.RightToLeft")));
      this.mUserSelectRadioBtn.Size = ((System.Drawing.Size)(resources.GetObject("mUserSelectRadioBtn.Size")));
      this.mUserSelectRadioBtn.TabIndex = ((int)(resources.GetObject("mUserSelectRadioBtn.TabIndex")));
      this.mUserSelectRadioBtn.Text = resources.GetString("mUserSelectRadioBtn.Text");
      this.mUserSelectRadioBtn.TextAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("mUserSelectRadioBtn.TextAlign")));
      this.mUserSelectRadioBtn.Visible = ((bool)(resources.GetObject("mUserSelectRadioBtn.Visible")));
      this.mUserSelectRadioBtn.Click += new System.EventHandler(this.mUserSelectRadioBtn_Click);
      // 
      // mOriginalRadioBtn
      // 
      this.mOriginalRadioBtn.AccessibleDescription = resources.GetString("mOriginalRadioBtn.AccessibleDescription");
      this.mOriginalRadioBtn.AccessibleName = resources.GetString("mOriginalRadioBtn.AccessibleName");
      this.mOriginalRadioBtn.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("mOriginalRadioBtn.Anchor")));
      this.mOriginalRadioBtn.Appearance = ((System.Windows.Forms.Appearance)(resources.GetObject("mOriginalRadioBtn.Appearance")));
      this.mOriginalRadioBtn.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("mOriginalRadioBtn.BackgroundImage")));
      this.mOriginalRadioBtn.CheckAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("mOriginalRadioBtn.CheckAlign")));
      this.mOriginalRadioBtn.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("mOriginalRadioBtn.Dock")));
      this.mOriginalRadioBtn.Enabled = ((bool)(resources.GetObject("mOriginalRadioBtn.Enabled")));
      this.mOriginalRadioBtn.FlatStyle = ((System.Windows.Forms.FlatStyle)(resources.GetObject("mOriginalRadioBtn.FlatStyle")));
      this.mOriginalRadioBtn.Font = ((System.Drawing.Font)(resources.GetObject("mOriginalRadioBtn.Font")));
      this.mOriginalRadioBtn.Image = ((System.Drawing.Image)(resources.GetObject("mOriginalRadioBtn.Image")));
      this.mOriginalRadioBtn.ImageAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("mOriginalRadioBtn.ImageAlign")));
      this.mOriginalRadioBtn.ImageIndex = ((int)(resources.GetObject("mOriginalRadioBtn.ImageIndex")));
      this.mOriginalRadioBtn.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("mOriginalRadioBtn.ImeMode")));
      this.mOriginalRadioBtn.Location = ((System.Drawing.Point)(resources.GetObject("mOriginalRadioBtn.Location")));
      this.mOriginalRadioBtn.Name = "mOriginalRadioBtn";
      this.mOriginalRadioBtn.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("mOriginalRadioBtn.RightToLeft")));
      this.mOriginalRadioBtn.Size = ((System.Drawing.Size)(resources.GetObject("mOriginalRadioBtn.Size")));
      this.mOriginalRadioBtn.TabIndex = ((int)(resources.GetObject("mOriginalRadioBtn.TabIndex")));
      this.mOriginalRadioBtn.Text = resources.GetString("mOriginalRadioBtn.Text");
      this.mOriginalRadioBtn.TextAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("mOriginalRadioBtn.TextAlign")));
      this.mOriginalRadioBtn.Visible = ((bool)(resources.GetObject("mOriginalRadioBtn.Visible")));
      // 
      // mDesktopRadioBtn
      // 
      this.mDesktopRadioBtn.AccessibleDescription = resources.GetString("mDesktopRadioBtn.AccessibleDescription");
      this.mDesktopRadioBtn.AccessibleName = resources.GetString("mDesktopRadioBtn.AccessibleName");
      this.mDesktopRadioBtn.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("mDesktopRadioBtn.Anchor")));
      this.mDesktopRadioBtn.Appearance = ((System.Windows.Forms.Appearance)(resources.GetObject("mDesktopRadioBtn.Appearance")));
      this.mDesktopRadioBtn.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("mDesktopRadioBtn.BackgroundImage")));
      this.mDesktopRadioBtn.CheckAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("mDesktopRadioBtn.CheckAlign")));
      this.mDesktopRadioBtn.Checked = true;
      this.mDesktopRadioBtn.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("mDesktopRadioBtn.Dock")));
      this.mDesktopRadioBtn.Enabled = ((bool)(resources.GetObject("mDesktopRadioBtn.Enabled")));
      this.mDesktopRadioBtn.FlatStyle = ((System.Windows.Forms.FlatStyle)(resources.GetObject("mDesktopRadioBtn.FlatStyle")));
      this.mDesktopRadioBtn.Font = ((System.Drawing.Font)(resources.GetObject("mDesktopRadioBtn.Font")));
      this.mDesktopRadioBtn.Image = ((System.Drawing.Image)(resources.GetObject("mDesktopRadioBtn.Image")));
      this.mDesktopRadioBtn.ImageAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("mDesktopRadioBtn.ImageAlign")));
      this.mDesktopRadioBtn.ImageIndex = ((int)(resources.GetObject("mDesktopRadioBtn.ImageIndex")));
      this.mDesktopRadioBtn.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("mDesktopRadioBtn.ImeMode")));
      this.mDesktopRadioBtn.Location = ((System.Drawing.Point)(resources.GetObject("mDesktopRadioBtn.Location")));
      this.mDesktopRadioBtn.Name = "mDesktopRadioBtn";
      this.mDesktopRadioBtn.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("mDesktopRadioBtn.RightToLeft")));
      this.mDesktopRadioBtn.Size = ((System.Drawing.Size)(resources.GetObject("mDesktopRadioBtn.Size")));
      this.mDesktopRadioBtn.TabIndex = ((int)(resources.GetObject("mDesktopRadioBtn.TabIndex")));
      this.mDesktopRadioBtn.TabStop = true;
      this.mDesktopRadioBtn.Text = resources.GetString("mDesktopRadioBtn.Text");
      this.mDesktopRadioBtn.TextAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("mDesktopRadioBtn.TextAlign")));
      this.mDesktopRadioBtn.Visible = ((bool)(resources.GetObject("mDesktopRadioBtn.Visible")));
      // 
      // label1
      // 
      this.label1.AccessibleDescription = resources.GetString("label1.AccessibleDescription");
      this.label1.AccessibleName = resources.GetString("label1.AccessibleName");
      this.label1.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("label1.Anchor")));
      this.label1.AutoSize = ((bool)(resources.GetObject("label1.AutoSize")));
      this.label1.BackColor = System.Drawing.Color.Transparent;
      this.label1.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("label1.Dock")));
      this.label1.Enabled = ((bool)(resources.GetObject("label1.Enabled")));
      this.label1.Font = ((System.Drawing.Font)(resources.GetObject("label1.Font")));
      this.label1.ForeColor = System.Drawing.Color.WhiteSmoke;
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
      // label2
      // 
      this.label2.AccessibleDescription = resources.GetString("label2.AccessibleDescription");
      this.label2.AccessibleName = resources.GetString("label2.AccessibleName");
      this.label2.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("label2.Anchor")));
      this.label2.AutoSize = ((bool)(resources.GetObject("label2.AutoSize")));
      this.label2.BackColor = System.Drawing.Color.Transparent;
      this.label2.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("label2.Dock")));
      this.label2.Enabled = ((bool)(resources.GetObject("label2.Enabled")));
      this.label2.Font = ((System.Drawing.Font)(resources.GetObject("label2.Font")));
      this.label2.ForeColor = System.Drawing.Color.WhiteSmoke;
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
      // mFileNameTextBox
      // 
      this.mFileNameTextBox.AccessibleDescription = resources.GetString("mFileNameTextBox.AccessibleDescription");
      this.mFileNameTextBox.AccessibleName = resources.GetString("mFileNameTextBox.AccessibleName");
      this.mFileNameTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("mFileNameTextBox.Anchor")));
      this.mFileNameTextBox.AutoSize = ((bool)(resources.GetObject("mFileNameTextBox.AutoSize")));
      this.mFileNameTextBox.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("mFileNameTextBox.BackgroundImage")));
      this.mFileNameTextBox.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("mFileNameTextBox.Dock")));
      this.mFileNameTextBox.Enabled = ((bool)(resources.GetObject("mFileNameTextBox.Enabled")));
      this.mFileNameTextBox.Font = ((System.Drawing.Font)(resources.GetObject("mFileNameTextBox.Font")));
      this.mFileNameTextBox.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("mFileNameTextBox.ImeMode")));
      this.mFileNameTextBox.Location = ((System.Drawing.Point)(resources.GetObject("mFileNameTextBox.Location")));
      this.mFileNameTextBox.MaxLength = ((int)(resources.GetObject("mFileNameTextBox.MaxLength")));
      this.mFileNameTextBox.Multiline = ((bool)(resources.GetObject("mFileNameTextBox.Multiline")));
      this.mFileNameTextBox.Name = "mFileNameTextBox";
      this.mFileNameTextBox.PasswordChar = ((char)(resources.GetObject("mFileNameTextBox.PasswordChar")));
      this.mFileNameTextBox.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("mFileNameTextBox.RightToLeft")));
      this.mFileNameTextBox.ScrollBars = ((System.Windows.Forms.ScrollBars)(resources.GetObject("mFileNameTextBox.ScrollBars")));
      this.mFileNameTextBox.Size = ((System.Drawing.Size)(resources.GetObject("mFileNameTextBox.Size")));
      this.mFileNameTextBox.TabIndex = ((int)(resources.GetObject("mFileNameTextBox.TabIndex")));
      this.mFileNameTextBox.Text = resources.GetString("mFileNameTextBox.Text");
      this.mFileNameTextBox.TextAlign = ((System.Windows.Forms.HorizontalAlignment)(resources.GetObject("mFileNameTextBox.TextAlign")));
      this.mFileNameTextBox.Visible = ((bool)(resources.GetObject("mFileNameTextBox.Visible")));
      this.mFileNameTextBox.WordWrap = ((bool)(resources.GetObject("mFileNameTextBox.WordWrap")));
      this.mFileNameTextBox.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.mFileNameTextBox_KeyPress);
      // 
      // mSearchButton
      // 
      this.mSearchButton.AccessibleDescription = resources.GetString("mSearchButton.AccessibleDescription");
      this.mSearchButton.AccessibleName = resources.GetString("mSearchButton.AccessibleName");
      this.mSearchButton.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("mSearchButton.Anchor")));
      this.mSearchButton.BackColor = System.Drawing.SystemColors.Control;
      this.mSearchButton.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("mSearchButton.BackgroundImage")));
      this.mSearchButton.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("mSearchButton.Dock")));
      this.mSearchButton.Enabled = ((bool)(resources.GetObject("mSearchButton.Enabled")));
      this.mSearchButton.FlatStyle = ((System.Windows.Forms.FlatStyle)(resources.GetObject("mSearchButton.FlatStyle")));
      this.mSearchButton.Font = ((System.Drawing.Font)(resources.GetObject("mSearchButton.Font")));
      this.mSearchButton.Image = ((System.Drawing.Image)(resources.GetObject("mSearchButton.Image")));
      this.mSearchButton.ImageAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("mSearchButton.ImageAlign")));
      this.mSearchButton.ImageIndex = ((int)(resources.GetObject("mSearchButton.ImageIndex")));
      this.mSearchButton.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("mSearchButton.ImeMode")));
      this.mSearchButton.Location = ((System.Drawing.Point)(resources.GetObject("mSearchButton.Location")));
      this.mSearchButton.Name = "mSearchButton";
      this.mSearchButton.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("mSearchButton.RightToLeft")));
      this.mSearchButton.Size = ((System.Drawing.Size)(resources.GetObject("mSearchButton.Size")));
      this.mSearchButton.TabIndex = ((int)(resources.GetObject("mSearchButton.TabIndex")));
      this.mSearchButton.Text = resources.GetString("mSearchButton.Text");
      this.mSearchButton.TextAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("mSearchButton.TextAlign")));
      this.mSearchButton.Visible = ((bool)(resources.GetObject("mSearchButton.Visible")));
      this.mSearchButton.Click += new System.EventHandler(this.mSearchButton_Click);
      // 
      // mTagSearchLink
      // 
      this.mTagSearchLink.BackColor = System.Drawing.Color.Transparent;
      this.mTagSearchLink.LinkColor = System.Drawing.Color.WhiteSmoke;
      this.mTagSearchLink.Location = ((System.Drawing.Point)(resources.GetObject("mTagSearchLink.Location")));
      this.mTagSearchLink.Name = "mTagSearchLink";
      this.mTagSearchLink.Size = ((System.Drawing.Size)(resources.GetObject("mTagSearchLink.Size")));
      this.mTagSearchLink.TabStop = true;
      this.mTagSearchLink.Text = resources.GetString("mTagSearchLink.Text");
      this.mTagSearchLink.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.mTagSearchLink_LinkClicked);
      // 
      // explorerBar1
      // 
      this.explorerBar1.AccessibleDescription = resources.GetString("explorerBar1.AccessibleDescription");
      this.explorerBar1.AccessibleName = resources.GetString("explorerBar1.AccessibleName");
      this.explorerBar1.AccessibleRole = System.Windows.Forms.AccessibleRole.Outline;
      this.explorerBar1.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("explorerBar1.Anchor")));
      this.explorerBar1.BackColor = System.Drawing.SystemColors.Control;
      this.explorerBar1.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("explorerBar1.BackgroundImage")));
      this.explorerBar1.BackgroundStyle.BackColor1.Color = System.Drawing.Color.FromArgb(((int)(((byte)(191)))), ((int)(((byte)(176)))), ((int)(((byte)(214)))));
      this.explorerBar1.BackgroundStyle.BackColor2.Color = System.Drawing.Color.FromArgb(((int)(((byte)(236)))), ((int)(((byte)(232)))), ((int)(((byte)(233)))));
      this.explorerBar1.BackgroundStyle.Border = DevComponents.DotNetBar.eBorderType.Double;
      this.explorerBar1.BackgroundStyle.BorderColor.Color = System.Drawing.Color.Gainsboro;
      this.explorerBar1.BackgroundStyle.BorderWidth = 2;
      this.explorerBar1.BackgroundStyle.GradientAngle = 90;
      this.explorerBar1.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("explorerBar1.Dock")));
      this.explorerBar1.Enabled = ((bool)(resources.GetObject("explorerBar1.Enabled")));
      this.explorerBar1.Font = ((System.Drawing.Font)(resources.GetObject("explorerBar1.Font")));
      this.explorerBar1.GroupImages = null;
      this.explorerBar1.Images = null;
      this.explorerBar1.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("explorerBar1.ImeMode")));
      this.explorerBar1.Location = ((System.Drawing.Point)(resources.GetObject("explorerBar1.Location")));
      this.explorerBar1.Name = "explorerBar1";
      this.explorerBar1.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("explorerBar1.RightToLeft")));
      this.explorerBar1.Size = ((System.Drawing.Size)(resources.GetObject("explorerBar1.Size")));
      this.explorerBar1.StockStyle = DevComponents.DotNetBar.eExplorerBarStockStyle.Custom;
      this.explorerBar1.TabIndex = ((int)(resources.GetObject("explorerBar1.TabIndex")));
      this.explorerBar1.Text = resources.GetString("explorerBar1.Text");
      this.explorerBar1.Visible = ((bool)(resources.GetObject("explorerBar1.Visible")));
      // 
      // label4
      // 
      this.label4.AccessibleDescription = resources.GetString("label4.AccessibleDescription");
      this.label4.AccessibleName = resources.GetString("label4.AccessibleName");
      this.label4.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("label4.Anchor")));
      this.label4.AutoSize = ((bool)(resources.GetObject("label4.AutoSize")));
      this.label4.BackColor = System.Drawing.Color.Transparent;
      this.label4.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("label4.Dock")));
      this.label4.Enabled = ((bool)(resources.GetObject("label4.Enabled")));
      this.label4.Font = ((System.Drawing.Font)(resources.GetObject("label4.Font")));
      this.label4.ForeColor = System.Drawing.Color.Black;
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
      // mJobs
      // 
      this.mJobs.AccessibleDescription = resources.GetString("mJobs.AccessibleDescription");
      this.mJobs.AccessibleName = resources.GetString("mJobs.AccessibleName");
      this.mJobs.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("mJobs.Anchor")));
      this.mJobs.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("mJobs.BackgroundImage")));
      this.mJobs.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("mJobs.Dock")));
      this.mJobs.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawVariable;
      this.mJobs.Enabled = ((bool)(resources.GetObject("mJobs.Enabled")));
      this.mJobs.Font = ((System.Drawing.Font)(resources.GetObject("mJobs.Font")));
      this.mJobs.ForeColor = System.Drawing.Color.RoyalBlue;
      this.mJobs.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("mJobs.ImeMode")));
      this.mJobs.IntegralHeight = ((bool)(resources.GetObject("mJobs.IntegralHeight")));
      this.mJobs.ItemHeight = ((int)(resources.GetObject("mJobs.ItemHeight")));
      this.mJobs.Location = ((System.Drawing.Point)(resources.GetObject("mJobs.Location")));
      this.mJobs.Name = "mJobs";
      this.mJobs.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("mJobs.RightToLeft")));
      this.mJobs.Size = ((System.Drawing.Size)(resources.GetObject("mJobs.Size")));
      this.mJobs.TabIndex = ((int)(resources.GetObject("mJobs.TabIndex")));
      this.mJobs.Text = resources.GetString("mJobs.Text");
      this.mJobs.Visible = ((bool)(resources.GetObject("mJobs.Visible")));
      this.mJobs.SelectedIndexChanged += new System.EventHandler(this.mJobs_SelectedIndexChanged);
      // 
      // mFileListView
      // 
      this.mFileListView.AccessibleDescription = resources.GetString("mFileListView.AccessibleDescription");
      this.mFileListView.AccessibleName = resources.GetString("mFileListView.AccessibleName");
      this.mFileListView.Alignment = ((System.Windows.Forms.ListViewAlignment)(resources.GetObject("mFileListView.Alignment")));
      this.mFileListView.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("mFileListView.Anchor")));
      this.mFileListView.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("mFileListView.BackgroundImage")));
      this.mFileListView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.mNameColumn,
            this.mLocationColumn,
            this.mSizeColumn,
            this.mLastModifiedColumn});
      this.mFileListView.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("mFileListView.Dock")));
      this.mFileListView.Enabled = ((bool)(resources.GetObject("mFileListView.Enabled")));
      this.mFileListView.Font = ((System.Drawing.Font)(resources.GetObject("mFileListView.Font")));
      this.mFileListView.FullRowSelect = true;
      this.mFileListView.HideSelection = false;
      this.mFileListView.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("mFileListView.ImeMode")));
      this.mFileListView.LabelWrap = ((bool)(resources.GetObject("mFileListView.LabelWrap")));
      this.mFileListView.Location = ((System.Drawing.Point)(resources.GetObject("mFileListView.Location")));
      this.mFileListView.Name = "mFileListView";
      this.mFileListView.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("mFileListView.RightToLeft")));
      this.mFileListView.Size = ((System.Drawing.Size)(resources.GetObject("mFileListView.Size")));
      this.mFileListView.TabIndex = ((int)(resources.GetObject("mFileListView.TabIndex")));
      this.mFileListView.Text = resources.GetString("mFileListView.Text");
      this.mFileListView.View = System.Windows.Forms.View.Details;
      this.mFileListView.Visible = ((bool)(resources.GetObject("mFileListView.Visible")));
      this.mFileListView.ColumnClick += new System.Windows.Forms.ColumnClickEventHandler(this.mFileListView_ColumnClick);
      this.mFileListView.SelectedIndexChanged += new System.EventHandler(this.mFileListView_SelectedIndexChanged);
      // 
      // mNameColumn
      // 
      this.mNameColumn.Text = resources.GetString("mNameColumn.Text");
      this.mNameColumn.TextAlign = ((System.Windows.Forms.HorizontalAlignment)(resources.GetObject("mNameColumn.TextAlign")));
      this.mNameColumn.Width = ((int)(resources.GetObject("mNameColumn.Width")));
      // 
      // mLocationColumn
      // 
      this.mLocationColumn.Text = resources.GetString("mLocationColumn.Text");
      this.mLocationColumn.TextAlign = ((System.Windows.Forms.HorizontalAlignment)(resources.GetObject("mLocationColumn.TextAlign")));
      this.mLocationColumn.Width = ((int)(resources.GetObject("mLocationColumn.Width")));
      // 
      // mSizeColumn
      // 
      this.mSizeColumn.Text = resources.GetString("mSizeColumn.Text");
      this.mSizeColumn.TextAlign = ((System.Windows.Forms.HorizontalAlignment)(resources.GetObject("mSizeColumn.TextAlign")));
      this.mSizeColumn.Width = ((int)(resources.GetObject("mSizeColumn.Width")));
      // 
      // mLastModifiedColumn
      // 
      this.mLastModifiedColumn.Text = resources.GetString("mLastModifiedColumn.Text");
      this.mLastModifiedColumn.TextAlign = ((System.Windows.Forms.HorizontalAlignment)(resources.GetObject("mLastModifiedColumn.TextAlign")));
      this.mLastModifiedColumn.Width = ((int)(resources.GetObject("mLastModifiedColumn.Width")));
      // 
      // mButtonPanel
      // 
      this.mButtonPanel.AccessibleDescription = resources.GetString("mButtonPanel.AccessibleDescription");
      this.mButtonPanel.AccessibleName = resources.GetString("mButtonPanel.AccessibleName");
      this.mButtonPanel.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("mButtonPanel.Anchor")));
      this.mButtonPanel.AutoScroll = ((bool)(resources.GetObject("mButtonPanel.AutoScroll")));
      this.mButtonPanel.AutoScrollMargin = ((System.Drawing.Size)(resources.GetObject("mButtonPanel.AutoScrollMargin")));
      this.mButtonPanel.AutoScrollMinSize = ((System.Drawing.Size)(resources.GetObject("mButtonPanel.AutoScrollMinSize")));
      this.mButtonPanel.BackColor = System.Drawing.Color.White;
      this.mButtonPanel.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("mButtonPanel.BackgroundImage")));
      this.mButtonPanel.Controls.Add(this.mSelectNoneLinkLabel);
      this.mButtonPanel.Controls.Add(this.mSelectAllLinkLabel);
      this.mButtonPanel.Controls.Add(this.label5);
      this.mButtonPanel.Controls.Add(this.mFileSummary);
      this.mButtonPanel.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("mButtonPanel.Dock")));
      this.mButtonPanel.Enabled = ((bool)(resources.GetObject("mButtonPanel.Enabled")));
      this.mButtonPanel.Font = ((System.Drawing.Font)(resources.GetObject("mButtonPanel.Font")));
      this.mButtonPanel.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("mButtonPanel.ImeMode")));
      this.mButtonPanel.Location = ((System.Drawing.Point)(resources.GetObject("mButtonPanel.Location")));
      this.mButtonPanel.Name = "mButtonPanel";
      this.mButtonPanel.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("mButtonPanel.RightToLeft")));
      this.mButtonPanel.Size = ((System.Drawing.Size)(resources.GetObject("mButtonPanel.Size")));
      this.mButtonPanel.TabIndex = ((int)(resources.GetObject("mButtonPanel.TabIndex")));
      this.mButtonPanel.Text = resources.GetString("mButtonPanel.Text");
      this.mButtonPanel.Visible = ((bool)(resources.GetObject("mButtonPanel.Visible")));
      // 
      // mSelectNoneLinkLabel
      // 
      this.mSelectNoneLinkLabel.AccessibleDescription = resources.GetString("mSelectNoneLinkLabel.AccessibleDescription");
      this.mSelectNoneLinkLabel.AccessibleName = resources.GetString("mSelectNoneLinkLabel.AccessibleName");
      this.mSelectNoneLinkLabel.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("mSelectNoneLinkLabel.Anchor")));
      this.mSelectNoneLinkLabel.AutoSize = ((bool)(resources.GetObject("mSelectNoneLinkLabel.AutoSize")));
      this.mSelectNoneLinkLabel.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("mSelectNoneLinkLabel.Dock")));
      this.mSelectNoneLinkLabel.Enabled = ((bool)(resources.GetObject("mSelectNoneLinkLabel.Enabled")));
      this.mSelectNoneLinkLabel.Font = ((System.Drawing.Font)(resources.GetObject("mSelectNoneLinkLabel.Font")));
      this.mSelectNoneLinkLabel.Image = ((System.Drawing.Image)(resources.GetObject("mSelectNoneLinkLabel.Image")));
      this.mSelectNoneLinkLabel.ImageAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("mSelectNoneLinkLabel.ImageAlign")));
      this.mSelectNoneLinkLabel.ImageIndex = ((int)(resources.GetObject("mSelectNoneLinkLabel.ImageIndex")));
      this.mSelectNoneLinkLabel.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("mSelectNoneLinkLabel.ImeMode")));
      this.mSelectNoneLinkLabel.LinkArea = ((System.Windows.Forms.LinkArea)(resources.GetObject("mSelectNoneLinkLabel.LinkArea")));
      this.mSelectNoneLinkLabel.Location = ((System.Drawing.Point)(resources.GetObject("mSelectNoneLinkLabel.Location")));
      this.mSelectNoneLinkLabel.Name = "mSelectNoneLinkLabel";
      this.mSelectNoneLinkLabel.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("mSelectNoneLinkLabel.RightToLeft")));
      this.mSelectNoneLinkLabel.Size = ((System.Drawing.Size)(resources.GetObject("mSelectNoneLinkLabel.Size")));
      this.mSelectNoneLinkLabel.TabIndex = ((int)(resources.GetObject("mSelectNoneLinkLabel.TabIndex")));
      this.mSelectNoneLinkLabel.TabStop = true;
      this.mSelectNoneLinkLabel.Text = resources.GetString("mSelectNoneLinkLabel.Text");
      this.mSelectNoneLinkLabel.TextAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("mSelectNoneLinkLabel.TextAlign")));
      this.mSelectNoneLinkLabel.Visible = ((bool)(resources.GetObject("mSelectNoneLinkLabel.Visible")));
      this.mSelectNoneLinkLabel.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.mSelectNoneLinkLabel_LinkClicked);
      // 
      // mSelectAllLinkLabel
      // 
      this.mSelectAllLinkLabel.AccessibleDescription = resources.GetString("mSelectAllLinkLabel.AccessibleDescription");
      this.mSelectAllLinkLabel.AccessibleName = resources.GetString("mSelectAllLinkLabel.AccessibleName");
      this.mSelectAllLinkLabel.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("mSelectAllLinkLabel.Anchor")));
      this.mSelectAllLinkLabel.AutoSize = ((bool)(resources.GetObject("mSelectAllLinkLabel.AutoSize")));
      this.mSelectAllLinkLabel.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("mSelectAllLinkLabel.Dock")));
      this.mSelectAllLinkLabel.Enabled = ((bool)(resources.GetObject("mSelectAllLinkLabel.Enabled")));
      this.mSelectAllLinkLabel.Font = ((System.Drawing.Font)(resources.GetObject("mSelectAllLinkLabel.Font")));
      this.mSelectAllLinkLabel.Image = ((System.Drawing.Image)(resources.GetObject("mSelectAllLinkLabel.Image")));
      this.mSelectAllLinkLabel.ImageAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("mSelectAllLinkLabel.ImageAlign")));
      this.mSelectAllLinkLabel.ImageIndex = ((int)(resources.GetObject("mSelectAllLinkLabel.ImageIndex")));
      this.mSelectAllLinkLabel.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("mSelectAllLinkLabel.ImeMode")));
      this.mSelectAllLinkLabel.LinkArea = ((System.Windows.Forms.LinkArea)(resources.GetObject("mSelectAllLinkLabel.LinkArea")));
      this.mSelectAllLinkLabel.Location = ((System.Drawing.Point)(resources.GetObject("mSelectAllLinkLabel.Location")));
      this.mSelectAllLinkLabel.Name = "mSelectAllLinkLabel";
      this.mSelectAllLinkLabel.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("mSelectAllLinkLabel.RightToLeft")));
      this.mSelectAllLinkLabel.Size = ((System.Drawing.Size)(resources.GetObject("mSelectAllLinkLabel.Size")));
      this.mSelectAllLinkLabel.TabIndex = ((int)(resources.GetObject("mSelectAllLinkLabel.TabIndex")));
      this.mSelectAllLinkLabel.TabStop = true;
      this.mSelectAllLinkLabel.Text = resources.GetString("mSelectAllLinkLabel.Text");
      this.mSelectAllLinkLabel.TextAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("mSelectAllLinkLabel.TextAlign")));
      this.mSelectAllLinkLabel.Visible = ((bool)(resources.GetObject("mSelectAllLinkLabel.Visible")));
      this.mSelectAllLinkLabel.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.mSelectAllLinkLabel_LinkClicked);
      // 
      // label5
      // 
      this.label5.AccessibleDescription = resources.GetString("label5.AccessibleDescription");
      this.label5.AccessibleName = resources.GetString("label5.AccessibleName");
      this.label5.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("label5.Anchor")));
      this.label5.AutoSize = ((bool)(resources.GetObject("label5.AutoSize")));
      this.label5.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("label5.Dock")));
      this.label5.Enabled = ((bool)(resources.GetObject("label5.Enabled")));
      this.label5.Font = ((System.Drawing.Font)(resources.GetObject("label5.Font")));
      this.label5.Image = ((System.Drawing.Image)(resources.GetObject("label5.Image")));
      this.label5.ImageAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("label5.ImageAlign")));
      this.label5.ImageIndex = ((int)(resources.GetObject("label5.ImageIndex")));
      this.label5.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("label5.ImeMode")));
      this.label5.Location = ((System.Drawing.Point)(resources.GetObject("label5.Location")));
      this.label5.Name = "label5";
      this.label5.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("label5.RightToLeft")));
      this.label5.Size = ((System.Drawing.Size)(resources.GetObject("label5.Size")));
      this.label5.TabIndex = ((int)(resources.GetObject("label5.TabIndex")));
      this.label5.Text = resources.GetString("label5.Text");
      this.label5.TextAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("label5.TextAlign")));
      this.label5.Visible = ((bool)(resources.GetObject("label5.Visible")));
      // 
      // mFileSummary
      // 
      this.mFileSummary.AccessibleDescription = resources.GetString("mFileSummary.AccessibleDescription");
      this.mFileSummary.AccessibleName = resources.GetString("mFileSummary.AccessibleName");
      this.mFileSummary.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("mFileSummary.Anchor")));
      this.mFileSummary.AutoSize = ((bool)(resources.GetObject("mFileSummary.AutoSize")));
      this.mFileSummary.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("mFileSummary.Dock")));
      this.mFileSummary.Enabled = ((bool)(resources.GetObject("mFileSummary.Enabled")));
      this.mFileSummary.Font = ((System.Drawing.Font)(resources.GetObject("mFileSummary.Font")));
      this.mFileSummary.Image = ((System.Drawing.Image)(resources.GetObject("mFileSummary.Image")));
      this.mFileSummary.ImageAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("mFileSummary.ImageAlign")));
      this.mFileSummary.ImageIndex = ((int)(resources.GetObject("mFileSummary.ImageIndex")));
      this.mFileSummary.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("mFileSummary.ImeMode")));
      this.mFileSummary.Location = ((System.Drawing.Point)(resources.GetObject("mFileSummary.Location")));
      this.mFileSummary.Name = "mFileSummary";
      this.mFileSummary.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("mFileSummary.RightToLeft")));
      this.mFileSummary.Size = ((System.Drawing.Size)(resources.GetObject("mFileSummary.Size")));
      this.mFileSummary.TabIndex = ((int)(resources.GetObject("mFileSummary.TabIndex")));
      this.mFileSummary.Text = resources.GetString("mFileSummary.Text");
      this.mFileSummary.TextAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("mFileSummary.TextAlign")));
      this.mFileSummary.Visible = ((bool)(resources.GetObject("mFileSummary.Visible")));
      // 
      // mShowDeletedFilesCheckbox
      // 
      this.mShowDeletedFilesCheckbox.AccessibleDescription = resources.GetString("mShowDeletedFilesCheckbox.AccessibleDescription");
      this.mShowDeletedFilesCheckbox.AccessibleName = resources.GetString("mShowDeletedFilesCheckbox.AccessibleName");
      this.mShowDeletedFilesCheckbox.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("mShowDeletedFilesCheckbox.Anchor")));
      this.mShowDeletedFilesCheckbox.Appearance = ((System.Windows.Forms.Appearance)(resources.GetObject("mShowDeletedFilesCheckbox.Appearance")));
      this.mShowDeletedFilesCheckbox.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("mShowDeletedFilesCheckbox.BackgroundImage")));
      this.mShowDeletedFilesCheckbox.CheckAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("mShowDeletedFilesCheckbox.CheckAlign")));
      this.mShowDeletedFilesCheckbox.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("mShowDeletedFilesCheckbox.Dock")));
      this.mShowDeletedFilesCheckbox.Enabled = ((bool)(resources.GetObject("mShowDeletedFilesCheckbox.Enabled")));
      this.mShowDeletedFilesCheckbox.FlatStyle = ((System.Windows.Forms.FlatStyle)(resources.GetObject("mShowDeletedFilesCheckbox.FlatStyle")));
      this.mShowDeletedFilesCheckbox.Font = ((System.Drawing.Font)(resources.GetObject("mShowDeletedFilesCheckbox.Font")));
      this.mShowDeletedFilesCheckbox.Image = ((System.Drawing.Image)(resources.GetObject("mShowDeletedFilesCheckbox.Image")));
      this.mShowDeletedFilesCheckbox.ImageAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("mShowDeletedFilesCheckbox.ImageAlign")));
      this.mShowDeletedFilesCheckbox.ImageIndex = ((int)(resources.GetObject("mShowDeletedFilesCheckbox.ImageIndex")));
      this.mShowDeletedFilesCheckbox.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("mShowDeletedFilesCheckbox.ImeMode")));
      this.mShowDeletedFilesCheckbox.Location = ((System.Drawing.Point)(resources.GetObject("mShowDeletedFilesCheckbox.Location")));
      this.mShowDeletedFilesCheckbox.Name = "mShowDeletedFilesCheckbox";
      this.mShowDeletedFilesCheckbox.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("mShowDeletedFilesCheckbox.RightToLeft")));
      this.mShowDeletedFilesCheckbox.Size = ((System.Drawing.Size)(resources.GetObject("mShowDeletedFilesCheckbox.Size")));
      this.mShowDeletedFilesCheckbox.TabIndex = ((int)(resources.GetObject("mShowDeletedFilesCheckbox.TabIndex")));
      this.mShowDeletedFilesCheckbox.Text = resources.GetString("mShowDeletedFilesCheckbox.Text");
      this.mShowDeletedFilesCheckbox.TextAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("mShowDeletedFilesCheckbox.TextAlign")));
      this.mShowDeletedFilesCheckbox.Visible = ((bool)(resources.GetObject("mShowDeletedFilesCheckbox.Visible")));
      this.mShowDeletedFilesCheckbox.CheckedChanged += new System.EventHandler(this.mShowDeletedFilesCheckbox_CheckedChanged);
      // 
      // RestoreSelection4
      // 
      this.AccessibleDescription = resources.GetString("$this.AccessibleDescription");
      this.AccessibleName = resources.GetString("$this.AccessibleName");
      this.AutoScroll = ((bool)(resources.GetObject("$this.AutoScroll")));
      this.AutoScrollMargin = ((System.Drawing.Size)(resources.GetObject("$this.AutoScrollMargin")));
      this.AutoScrollMinSize = ((System.Drawing.Size)(resources.GetObject("$this.AutoScrollMinSize")));
      this.BackColor = System.Drawing.SystemColors.Control;
      this.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("$this.BackgroundImage")));
      this.Controls.Add(this.mShowDeletedFilesCheckbox);
      this.Controls.Add(this.mFileListView);
      this.Controls.Add(this.mButtonPanel);
      this.Controls.Add(this.mLeftPanel);
      this.Controls.Add(this.label4);
      this.Controls.Add(this.mJobs);
      this.Enabled = ((bool)(resources.GetObject("$this.Enabled")));
      this.Font = ((System.Drawing.Font)(resources.GetObject("$this.Font")));
      this.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("$this.ImeMode")));
      this.Location = ((System.Drawing.Point)(resources.GetObject("$this.Location")));
      this.Name = "RestoreSelection4";
      this.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("$this.RightToLeft")));
      this.Size = ((System.Drawing.Size)(resources.GetObject("$this.Size")));
      this.Text = resources.GetString("$this.Text");
      this.Load += new System.EventHandler(this.RestoreSelection_Load);
      this.PageLeave += new Microsoft.Windows.Forms.Navigation.PageEventHandler(this.RestoreSelection_PageLeave);
      this.PageEnter += new Microsoft.Windows.Forms.Navigation.PageEventHandler(this.RestoreSelection_PageEnter);
      this.mLeftPanel.ResumeLayout(false);
      this.mRestoreDestinationGroup.ResumeLayout(false);
      ((System.ComponentModel.ISupportInitialize)(this.explorerBar1)).EndInit();
      this.mButtonPanel.ResumeLayout(false);
      this.ResumeLayout(false);

    }
    #endregion
    /// <summary>
    /// Runs each time the page is shown and assumes a job is already selected in mJobs. The
    /// selected job's provider is always stored under "provider", but the list is rescanned only
    /// when that provider is a different object from the one already listed.
    /// </summary>
    private void RestoreSelection_PageEnter(object sender, Microsoft.Windows.Forms.Navigation.PageEventArgs e)
    {
      Hashtable wizardData = (Hashtable)Frame.Tag;

      ImageComboItem imageComboItem = (ImageComboItem)this.mJobs.SelectedItem;
      JobListItem jobItem = (JobListItem)imageComboItem.Tag;
      Galvilix.EvriMex.Providers.IBackupProvider restoreProvider =
        (Galvilix.EvriMex.Providers.IBackupProvider)jobItem.Controller.GetProvider();
      wizardData["provider"] = restoreProvider;
      if( restoreProvider != mProvider )
      {
        // Clearing the cache makes DoSearchProc rescan the new provider instead of filtering the
        // old job's files.
        mRecoverableFiles.Clear();
        mRestoreErrors.Clear();
        mProvider = restoreProvider;
        DoSearch();
      }
    }

    /// <summary>
    /// DoSearchProc runs on a pool thread and reports through the window, which ShowDialog keeps
    /// modal on this thread until it is closed.
    /// </summary>
    void DoSearch()
    {
      progressWnd = new ProgressWindow(Branding.NameType.RestoreApp);
      this.progressWnd.Text = resources.GetString("progressWnd.Text", ci );
        
      ThreadPool.QueueUserWorkItem(new WaitCallback(
        this.DoSearchProc), this.progressWnd);
      this.progressWnd.ShowDialog();
      Thread.Sleep( 1000 );
      this.progressWnd.Close();
    }
    /// <summary>
    /// Rebuilds the filter sets from the tree, scans the provider if the cache is empty, then
    /// refills the list with the cached rows that pass the filters.
    /// </summary>
    void DoSearchProc(object status)
    {
      // Runs first so MatchFilter sees the tree's current check marks.
      RefreshSelectedFilter();
        
      IProgressCallback progCB = status as
        IProgressCallback;

      ArrayList foundMatching = new ArrayList();
      int nSofar = 0;
      int nOutOf = 0;

      try
      {
        Cursor.Current = Cursors.WaitCursor;
        // Empty cache: scan the provider first, with a 0-to-1 progress range while the total is
        // still unknown.
        if( mRecoverableFiles.Count == 0 )
        {
          progCB.Begin( 0, 1);
          progCB.SetText( resources.GetString("progressCallBackMessage1.Text", ci) );
          DoRefreshFiles();
        }

        // Paired with EndUpdate in the finally block so the list redraws once, even after an
        // error.
        mFileListView.BeginUpdate();
        mFileListView.Items.Clear();
        mFileListView.SelectedItems.Clear();
        nOutOf = mRecoverableFiles.Count;
            
        // Progress range is the number of cached rows, deleted ones included, so it can reach its
        // end even when few rows are shown.
        progCB.Begin(0, nOutOf);
        foreach( RecoverableFileListItem item in mRecoverableFiles  )
        {

          try
          {
            RestoreItem restoreItem = ( RestoreItem ) item.item.Tag;
            // Round-trips the creation time through the "G" pattern of culture ci, which drops
            // fractions of a second: 10:15:30.250 becomes 10:15:30. The cached instance is changed
            // in place on every search.
            restoreItem.Instance.CreationTimeUtc = DateTime.Parse(restoreItem.Instance.CreationTimeUtc.ToString("G", ci), ci);

            // Deleted versions are left out unless Show Deleted is checked, but they still step
            // the progress count.
            if (!this.mShowDeletedFilesCheckbox.Checked && restoreItem.Instance.Deleted)
            {
              DBG.VERBOSE("Do not show deleted file: " + restoreItem.Instance.Name);
              continue;
            }
              
            // && binds tighter than ||, so a row is added when it passes MatchFilter, or when Show
            // All is both checked and enabled.
            if( MatchFilter( item.item ) || 
              this.mCheckBoxShowAll.Checked && this.mCheckBoxShowAll.Enabled )
              mFileListView.Items.Add(item.item);

            // nSofar++ is evaluated after the text is built, so the first row reads "0 of N" and
            // StepTo then moves to 1.
            progCB.SetText(String.Format(resources.GetString
              ("progressCallBackMessage2.Text",ci), nSofar++, nOutOf) );
            
            progCB.StepTo(nSofar);
            // An abort stops the loop; rows added so far stay listed.
            if (progCB.IsAborting)
            {
              break;
            }
          }
          catch(Exception exp)
          {
            // A failing row is logged and skipped; the loop continues with the next row.
            Galvilix.Utility.DBG.ERROR(exp.ToString());
          }
        }
      }
      catch (Exception exp)
      {
        // Any other error ends the whole search; the rows added before it stay listed.
        Galvilix.Utility.DBG.ERROR(exp.ToString());
        // OK lets the page continue with whatever was loaded. Any other answer ends the scan
        // too: this runs on a pool thread, where a rethrown exception would end the program.
        if( MessageBox.Show( this, resources.GetString("ScanningBackupError.Text", ci),
          resources.GetString("ScanningBackupErrorWindowTitle.Text", ci), MessageBoxButtons.OKCancel, MessageBoxIcon.Error ) != DialogResult.OK ) return;
      }
      finally
      {
        mFileListView.EndUpdate();
        Cursor.Current = Cursors.Default;
        if (progCB != null)
        {
            
          progCB.End();
        }
      }
    }

    /// <summary>
    /// Case-insensitive substring match against the trimmed search box; empty text matches every
    /// name. With "Rep" typed, "Q3report.doc" matches. ToLower here follows the thread's current
    /// culture.
    /// </summary>
    bool FilterByMatchString( string fileName )
    {
      bool bResult = false;
      string sExpression = mFileNameTextBox.Text.ToLower().Trim();
      if( sExpression != null && sExpression.Length > 0 )
      {
        if( fileName.ToLower().IndexOf( sExpression ) != -1 )
        {
          bResult = true;
        }
      }
      else
      {
        bResult = true;
      }

      return bResult;
    }

    
    /// <summary>
    /// True when the file's folder lies under a checked rule's folder or its extension is a checked
    /// extension. In whole-computer mode every file passes. An exception is logged and counts as no
    /// match.
    /// </summary>
    bool FilterByQuickPickList(string path, string fileName)
    {
      bool bResult = false;
      bool bExtResult = false;
      
      try
      {
        if( this.mbBackupMyComputerCheck )
        {
         // only show those backup from "My Computer" rule
          bResult = bExtResult = true;
        }
        else
        {
          string sExt = null;
          // path is the file's full relative path, so this yields the folder that holds it.
          string sPath = Path.GetDirectoryName(path);
          int nPos = fileName.LastIndexOf(".");
          
          // The extension is the text after the last dot, and only when the dot is not the first
          // character. "photo.JPG" gives "JPG", which must match the stored key's case exactly;
          // ".profile" gives none.
          if (nPos > 0)
            sExt = fileName.Substring(nPos + 1);
          
          if( sExt != null && this.mhtExtension.Count > 0 && nPos != -1 )
            bExtResult = this.mhtExtension.ContainsKey(sExt);
          
          // The folder result is computed even when the extension already matched; the return
          // below takes either one.
          bResult = CheckPath( sPath );
        }
      }
      catch( Exception e )
      {
        DBG.ERROR(e.ToString());
      }
      finally
      {
      }
      //if  "My Computer" backup rule is not enabled then show the selected checks otherwise display them all
    
      return bResult ? true : bExtResult;
    }

  /// <summary>
  /// True when any folder in mhtPath contains the given folder according to PathContainsPath, with
  /// the rule folder passed first. With no rule checked it returns false.
  /// </summary>
  private bool CheckPath( string path )
  {
    bool bResult = false;
    
    if ( path != null && this.mhtPath.Count > 0  )
    {
      IDictionaryEnumerator enumerator = this.mhtPath.GetEnumerator();
      while( enumerator.MoveNext() )
      {
        if( Galvilix.EvriMex.ProcessingRulesHelper.PathContainsPath( enumerator.Key.ToString(), path ) )
        {
          bResult = true;
          break;
        }
      }
    }
    
    return bResult;
  }

    bool FilterByFileType( string path, string fileName )
    {
      bool bResult = false;

      if( mFileTypeComboBox.SelectedIndex > 0 )
      {
        FileTypeScanner.FileType ft = mFileTypeComboBox.SelectedItem as FileTypeScanner.FileType;
        foreach(string sPath in ft.SubPaths )
        {
          if (ft.Extension == "*.*")
          {
            if (path.ToLower().StartsWith(sPath.ToLower()) == true)
            {
              bResult = true;
              break;
            }
          }
          else
          {
            string extension = null;
            extension = ft.Extension.Substring( 1 ).ToLower();
                    
            if( extension != null && !".*".Equals(extension) &&  fileName.ToLower().EndsWith( extension) == true )
            {
              bResult = true;
              break;
            }
          }
        }
      }
      else
      {
        bResult = true;
      }

      return bResult;
    }
    
    bool FilterByFileSize( Galvilix.EvriMex.DataAccess.FileInstance fi )
    {
      bool bResult = false;
      
      long length = fi.Length;
      string groupSizeName = GetRadioGroupValue("groupSize" );
      long upperLimitSize = 0, lowerLimitSize = 0;
      if( groupSizeName != null )
      {
        switch( groupSizeName )
        {
          case "chkSmall":  lowerLimitSize = 102400;
                            break;
          case "chkMedium": lowerLimitSize = 1048576;
                            break;
          case "chkLarge":  upperLimitSize = 1048576;
                            lowerLimitSize = long.MaxValue;
                            break;
          default:          upperLimitSize = 0;
                            upperLimitSize = long.MaxValue;
                            break;
        }
      }
      if( groupSizeName != null && !"chkDontRemember".Equals( groupSizeName ) )
      {
        if( length < upperLimitSize || length > lowerLimitSize )
          bResult = true;
      }
      
      return bResult;
    }

    bool FilterByModifiedDate( Galvilix.EvriMex.DataAccess.FileInstance fi )
    {
      bool bResult = false;

      DateTime lastModified = fi.LastWriteTimeUtc;

      string groupDateName = GetRadioGroupValue("groupModified" );
      
      DateTime lowerLimitDate = DateTime.MinValue;
      if( groupDateName != null )
      {
        DateTime today = DateTime.Today;
        switch( groupDateName )
        {
          case "chkLastWeek": lowerLimitDate = today.AddDays( -7 );
            break;
          case "chkLastMonth":lowerLimitDate = today.AddMonths( -1 );
            break;
          case "chkLastYear": lowerLimitDate = today.AddYears( -1 );
            break;
          default:
            break;

        }
      }
      if( groupDateName != null && !"chkDontRemember".Equals( groupDateName ) )
      {
        if( lastModified.Ticks >= lowerLimitDate.Ticks )
          bResult = true;
      }

      return bResult;
    }
    
    /// <summary>
    /// A row passes only when all three tests hold: the name search, the quick-pick tree, and the
    /// tag result. A null mTaggedFiles means no tag filter. The path is lower-cased before lookup
    /// because the tag list holds lower-case paths.
    /// </summary>
    bool MatchFilter( ListViewItem item )
    {
      bool bResult = false;
            
      RestoreItem restoreItem = ( RestoreItem )item.Tag;
      Galvilix.EvriMex.DataAccess.FileInstance fi = restoreItem.Instance;
      
      // Column 0 is the bare file name written by RecursiveEnumFiles.
      string fileName = item.SubItems[0].Text;
      string szFileSize = item.SubItems[1].Text;

      bResult = FilterByMatchString( fileName ) && FilterByQuickPickList( restoreItem.Path, fileName ) &&
        ( mTaggedFiles == null || mTaggedFiles.Contains( restoreItem.Path.ToLower() ) );
            

      return bResult;
    }

    /// <summary>
    /// Rules that belong to the default rule set get their own icon from IconImageHelper. Any other
    /// rule gets index 15 if any of its paths is on a local drive, and 13 otherwise.
    /// </summary>
    int GetImageIndex(Galvilix.EvriMex.DataAccess.ProcessingRules.ProcessingRuleRow row)
    {
      int iIdx = 0;

      if( ProcessingRulesHelper.IsRuleItemExist( 
            ProcessingRulesHelper.GetDefaultRule( null ), row.ID ) )
      {
        iIdx = IconImageHelper.Instance.GetRuleIndex(row.ID);
      }
      else
      {
        // we should distinguish if its a local drive or removable media
        bool bLocalDrive = false;
        PathSpec[] pathSpec = ProcessingRulesHelper.GetPathsForRule(row);
        foreach(PathSpec ps in pathSpec )
        {
          if(IconImageHelper.Instance.IsLocalDrive(ps.Path))
          {
            bLocalDrive = true;
            break;
          }
        }
        if( bLocalDrive )
        {
          iIdx = 15;
        }
        else
        {
          iIdx = 13;
        }
      }
      return iIdx;
    }

    /// <summary>
    /// Counts the job's enabled Include rules. LoadQuickPickList forces Show All when the count is
    /// zero.
    /// </summary>
    private int EnableRuleCount( string providerId )
    {
      int nCnt = 0;
      if( mRules != null )
      {
        string  strSelect = string.Format( "ProviderID = '{0}' AND Action = 'Include'", providerId );
        foreach( DataRow row in mRules.ProcessingRule.Select(strSelect) )
        {
          ProcessingRules.ProcessingRuleRow ruleRow = (ProcessingRules.ProcessingRuleRow)row;
          if(ruleRow.Enabled)
            nCnt ++;
        }
      }

      return nCnt;
    }

    /// <summary>
    /// Rebuilds the rule tree for the selected job. The whole-computer flag is computed first
    /// because it decides both which rules are added and whether Show All can be used.
    /// </summary>
    private void LoadQuickPickList()
    {
      if( this.mJobs.SelectedIndex < 0 || this.mJobs.SelectedItem == null )
        return;

      ImageComboItem imageComboItem = (ImageComboItem)this.mJobs.SelectedItem;
      JobListItem jobItem = (JobListItem)imageComboItem.Tag;
      
      mbBackupMyComputerCheck = IsBackupMyComputerCheck( jobItem.InstanceId );
      mCheckBoxShowAll.Enabled = !mbBackupMyComputerCheck;

      // No enabled rules: Show All is forced on and locked. Setting Checked raises CheckedChanged,
      // which re-enters this method for a full rebuild; this call then clears the tree and
      // rebuilds it again.
      if( EnableRuleCount(jobItem.InstanceId) == 0 )
      {
        if(!mCheckBoxShowAll.Checked)
          mCheckBoxShowAll.Checked = true;
        mCheckBoxShowAll.Enabled = false;
      }
      if( mRules != null && jobItem != null )
      {
        this.mQuickPickListTreeView.Nodes.Clear(); 
        string sProvider = jobItem.InstanceId;

        string  strSelect = string.Format( "ProviderID = '{0}' AND Action = 'Include'", sProvider );
        foreach( DataRow row in mRules.ProcessingRule.Select(strSelect) )
        {
          ProcessingRules.ProcessingRuleRow ruleRow = (ProcessingRules.ProcessingRuleRow)row;
          
          // Compared case-insensitively, like the other rule IDs.
          if( string.Compare( ruleRow.ID, sMyRecentPicturesRuleId, true ) == 0 )
          {
            // eliminate the Picture and Video rule
            continue;
          }
          // Whole-computer mode adds only that rule's node, and break stops the scan there.
          if( mbBackupMyComputerCheck )
          {
            if( string.Compare(ruleRow.ID, sMyComputerDefaultRuleId, true) == 0 )
            {
              AddRuleItem(ruleRow);
              break;
            }
          }
          else
          {
            // Outside that mode the whole-computer rule is hidden, and disabled rules appear only
            // while Show All is checked.
            if( string.Compare(ruleRow.ID, sMyComputerDefaultRuleId, true) == 0 )
              continue;
            if( !this.mCheckBoxShowAll.Checked && !ruleRow.Enabled )
              continue;
            AddRuleItem( ruleRow );
          }
        }
      }
    }

    /// <summary>
    /// The node is tagged with its rule row, which RefreshSelectedFilter reads back, and starts
    /// checked only if the rule is enabled. Rules with a file-type filter get one child per known
    /// extension, each tagged with its ExtType.
    /// </summary>
    private void AddRuleItem( ProcessingRules.ProcessingRuleRow row )
    {
      int imageIndex = GetImageIndex(row);
      TreeNode ruleNode = new TreeNode( row.Description, imageIndex, imageIndex);
      ruleNode.Tag = row;
      if( !row.Enabled )    // eventhough it's disabled, reveal all its files
        ruleNode.ForeColor = Color.Gray;
      ruleNode.Checked = row.Enabled;

      if( UserRuleDefine.Instance.HasFileTypeFilter(row.ID) )
      {
        // Rules tied to an application take their extension list from UserRuleDefine; the others
        // use the rule's own filters.
        string[] applicationFilters = new string[0];
        if( !row.IsApplicationIDNull() )
          applicationFilters = UserRuleDefine.Instance.GetFileTypeExtensions(row.ID, false);
        else
          applicationFilters = ProcessingRulesHelper.GetFilters( row );
        Hashtable htHashtable = UserRuleDefine.Instance.GetExtensions( row.ID );
        IDictionaryEnumerator enumerator = htHashtable.GetEnumerator();
        while( enumerator.MoveNext() )
        {
          ExtType et = (ExtType) enumerator.Value;
          // Caption is the type name followed by its pattern, for example "JPEG Image (*.jpg)" for
          // a type named JPEG Image with extension jpg.
          TreeNode subNode = new TreeNode( string.Format("{0} (*.{1})", et.Name, et.Extension ), 16, 16 );
          // An extension starts checked only when it is in the rule's current filter list and the
          // rule is enabled.
          subNode.Checked =  UserRuleDefine.IsCurrentList( applicationFilters, et.Extension2 ) && row.Enabled;
          subNode.Tag = et;
          ruleNode.Nodes.Add(subNode);
        }
      }
      this.mQuickPickListTreeView.Nodes.Add( ruleNode );
    }

    /// <summary>
    /// True only when a rule with the whole-computer ID exists for this job and is enabled; the
    /// first matching row decides.
    /// </summary>
    private bool IsBackupMyComputerCheck( string instanceId )
    {
      bool bEnabled = false;
      if( this.mRules != null && instanceId != null )
      {
        foreach (DataRow row in this.mRules.ProcessingRule.Select("ProviderID = '"+instanceId.ToString()+"'"))
        {
          ProcessingRules.ProcessingRuleRow ruleRow = (ProcessingRules.ProcessingRuleRow)row;

          if( string.Compare(ruleRow.ID, sMyComputerDefaultRuleId, true) == 0 )
          {
            bEnabled = ruleRow.Enabled;
            break;
          }
        }
      }

      return bEnabled;
    }

    //To add Sub Node to Tree View control
    private void AddNode( TreeNode parentNode, string Caption, int ImageIndex )
    {
      TreeNode newNode  =  new TreeNode( Caption );
      newNode.ImageIndex  =  ImageIndex;
      parentNode.Nodes.Add(newNode);
    }//End of Add Node Definition

    /// <summary>
    /// Builds the explorer-bar group holding the file-type drop-down, filled from
    /// GetFileTypeFromQuickList with an "all types" entry first. Called once, from
    /// RestoreSelection_Load.
    /// </summary>
    private DevComponents.DotNetBar.ExplorerBarGroupItem CreateWhatTypeGroup()
    {
      DevComponents.DotNetBar.ExplorerBarGroupItem group = new DevComponents.DotNetBar.ExplorerBarGroupItem (
        "groupType", "What type of file is it?" );
      DevComponents.DotNetBar.ControlContainerItem item =
        new DevComponents.DotNetBar.ControlContainerItem("comboType", "What type");
      this.mFileTypeComboBox = new ComboBox();
      this.mFileTypeComboBox.Sorted = true;
      this.mFileTypeComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
      FileTypeScanner.FileType[] ft = GetFileTypeFromQuickList(true);
      int maxWidth = CalculateStrTypeWidths(ft);
      // Widens only the drop-down part, so the longest entry fits without changing the box's
      // width.
      if( maxWidth > mFileTypeComboBox.DropDownWidth )
        mFileTypeComboBox.DropDownWidth = maxWidth;
      mFileTypeComboBox.DataSource =  ft;
      mFileTypeComboBox.Name = "comboType";
      mFileTypeComboBox.Text = resources.GetString("FileTypeComboBox.Text", ci);
      item.Control = mFileTypeComboBox;
      item.Expanded = true;
      group.SubItems.Add(item);
      
      return group;
    }

    //To read Radio button group values
    private string GetRadioGroupValue( string groupName )
    {
      
      foreach( DevComponents.DotNetBar.ExplorerBarGroupItem group in explorerBar1.Groups)
      {
        if( group.Name.Equals(groupName) )
        {
          foreach(DevComponents.DotNetBar.ControlContainerItem item in group.SubItems)
          {
            RadioButton rb = (RadioButton)item.Control;
            if( rb.Checked )
              return rb.Name;
          }
        }
      }
      return null;
    }

    /// <summary>
    /// Pixel width of the longest entry in the combo's font, plus a 20-pixel margin.
    /// </summary>
    private int CalculateStrTypeWidths(FileTypeScanner.FileType[] fileTypes)
    {
      int result = 0;
      Graphics gp = this.CreateGraphics();
      foreach( FileTypeScanner.FileType ft in fileTypes )
      {
        int ftWidth = (int)gp.MeasureString(ft.ToString(), mFileTypeComboBox.Font).Width;
        if( ftWidth > result )
          result = ftWidth;
      }
      return result+20;
    }

    /// <summary>
    /// One FileType per pair of rule description and extension, taken from the enabled Include
    /// rules of every provider in the rule set; the provider is not filtered here. A pair already
    /// present, compared case-insensitively, is not added again.
    /// </summary>
    private FileTypeScanner.FileType[] GetFileTypeFromQuickList(bool includeAllItem)
    {
      ArrayList al = new ArrayList();
      if( includeAllItem )
        al.Add( new FileTypeScanner.FileType("*.*", " All File Types"));
      if( mRules != null )
      {
        foreach (ProcessingRules.ProcessingRuleRow row in mRules.ProcessingRule )
        {
          PathSpec[] psArray = null;
          psArray = ProcessingRulesHelper.GetPathsForRule(row);

          if( row.Enabled && row.Action == "Include" )
          {
            try
            {
              string [] applicationFilters = new string[0];
              // Rules with no application take their extensions from the Type rows. Each FileTypes
              // row that has any types replaces the array, so the last such row is the one kept.
              if( row.IsApplicationIDNull() )
              {
                ProcessingRules.FiltersRow[] frow = row.GetFiltersRows();
                foreach( ProcessingRules.FiltersRow filerRow in frow )
                {
                  ProcessingRules.FileTypesRow[] ftrow = filerRow.GetFileTypesRows();
                  foreach( ProcessingRules.FileTypesRow filterTypeRow in ftrow )
                  {
                    ProcessingRules.TypeRow[] typerow = filterTypeRow.GetTypeRows();
                    if( typerow.Length > 0 ) 
                    {
                      applicationFilters = new string[typerow.Length];
                      for( int j = 0; j < typerow.Length; j++)
                        applicationFilters[j] = typerow[j].Type_text;
                    }
                  }
                }
              }
              else
              {
                Console.WriteLine( "{0}: \n\tProviderID: {1}\n\tApplicationID: {2}", row.Description, row.ProviderID, row.ApplicationID);
                applicationFilters = KnownApplicationsHelper.Instance.GetFileTypes(new Guid(row.ApplicationID));
              }

              ArrayList al2 = new ArrayList();
              ProcessingRules.PathRow[] pr = row.GetPathRows();
              foreach (ProcessingRules.PathRow item in pr)
              {
                bool folderRecursive = (!item.IssubfoldersNull()) && item.subfolders;
                string folderName = string.Empty;
                // A path row with no text is logged and left out of the type's path list.
                if( item.IsPath_textNull() )
                  Galvilix.Utility.DBG.ERROR("Encountered a null path in rule: " + row.ID);
                else
                {
                  al2.Add( item.Path_text );
                  Console.WriteLine( "Rule: {0} \n\tPath: {1}", row.Description, item.Path_text ); 
                }
              }
              foreach( string aFilter in applicationFilters )
              {
                // psArray[0] is the rule's first path; a rule with no paths throws here, and the
                // catch below skips the rest of that rule.
                Console.WriteLine( "\t\t{0} ({1}) {2}", row.Description, aFilter, psArray[0].Path );

                bool bContained = false;
                foreach( FileTypeScanner.FileType containedFF in al )
                {
                  if( string.Compare( row.Description, containedFF.Name, true ) == 0 &&
                    string.Compare( aFilter, containedFF.Extension, true) == 0 )
                  {
                    bContained = true;
                    break;
                  }
                }
                
                if( !bContained )
                  al.Add( new FileTypeScanner.FileType( aFilter, row.Description, psArray[0].Path, al2 ));
              }
            }
            catch(Exception e)
            {
              Console.WriteLine( "Error: {0}", e.ToString());
            }
          }
        }
      }
      return (FileTypeScanner.FileType[])al.ToArray( typeof(FileTypeScanner.FileType) );
    }

    /// <summary>
    /// Clears the cache and rescans the provider from its root. A null extension list means every
    /// file is kept; a null provider leaves the cache empty.
    /// </summary>
    private void DoRefreshFiles()
    {
      try
      {
        mRecoverableFiles.Clear();
        string[] filterKeys = null;
        if( mProvider != null)
        {
          RecursiveEnumFiles(mProvider, string.Empty, filterKeys);
        }
      }
      finally
      {
      }
    }

    /// <summary>
    /// Compares file2 against file1, so sorting with it puts the newest version first.
    /// </summary>
    private class DateComparer:System.Collections.IComparer
    {
      public int Compare( object obj1, object obj2 )
      {
        Galvilix.EvriMex.DataAccess.FileInstance file1 = (Galvilix.EvriMex.DataAccess.FileInstance) obj1;
        Galvilix.EvriMex.DataAccess.FileInstance file2 = (Galvilix.EvriMex.DataAccess.FileInstance) obj2;
        return DateTime.Compare(file2.LastWriteTimeUtc, file1.LastWriteTimeUtc);
      }
    }
    /// <summary>
    /// Depth-first walk of the provider's folders that adds one cached row per stored version of
    /// each file. When fileExtensions is not null, names are matched after upper-casing, so the
    /// list must be upper case. Here it is always called with null.
    /// </summary>
    private void RecursiveEnumFiles(Galvilix.EvriMex.Providers.IBackupProvider provider,
      string path, string[] fileExtensions)
    {
      foreach (string file in provider.EnumerateFiles(path))
      {
        if( fileExtensions != null )
        {
          bool bInclude = false;
          foreach(string fe in fileExtensions )
          {
            if( file.ToUpper().EndsWith(fe))
            {
              bInclude = true;
              break;
            }
          }
          // only include these files
          if(!bInclude)
            continue;
        }
        Galvilix.EvriMex.DataAccess.FileInstance[] instances =
          provider.EnumerateInstances(Path.Combine(path, file), false);
        int tmpInstanceCount = 0;
        
        // sort the instances by date
        DateComparer objComparer = new DateComparer();
        // Sorts newest first, so the first row of each file is its latest version.
        Array.Sort(instances, objComparer);

        foreach (Galvilix.EvriMex.DataAccess.FileInstance fi in instances)
        {
          string[] items = new string[4];

          // The newest version shows the folder in the location column; older versions show a
          // localized label carrying their position instead.
          if ((tmpInstanceCount) == 0)
          {
            items[0] = file;
            items[1] = path;
          }
          else
          {
            items[0] = file;
            // The third version has tmpInstanceCount 2 and uses fields1Text1; the second has 1 and
            // uses fields1Text2.
            if (tmpInstanceCount > 1)            
              items[1] = string.Format(resources.GetString("fields1Text1.Text", ci), tmpInstanceCount);
            else
              items[1] = string.Format(resources.GetString("fields1Text2.Text", ci), tmpInstanceCount);  
          }

          items[2] = Formatter.Instance.BytesToKBMBGB((ulong) fi.Length);
          items[3] = fi.LastWriteTimeUtc.ToLocalTime().ToString();

          ListViewItem item = new ListViewItem( items );

          // The instance is named with its full relative path, which DoSearchProc logs for skipped
          // deleted files.
          fi.Name = Path.Combine(path, file);
          RestoreItem restoreItem = new RestoreItem(provider, Path.Combine(path, file), fi);
          item.Tag = restoreItem;

          FontStyle fs = 0;
          // Post-increment: the newest version sees 0 and stays plain; every older one turns
          // italic and blue.
          if (tmpInstanceCount++ > 0)
          {
            fs = FontStyle.Italic;
            item.ForeColor = Color.Blue;
          }
          if (fi.Deleted)
            fs |= FontStyle.Strikeout;

          item.Font = new Font(item.Font, fs);
          RecoverableFileListItem rfli = new RecoverableFileListItem();
          // Key is name + folder + (Int64.MaxValue - ticks). Ticks of 638000000000000000 give
          // 8585372036854775807, and a newer version's larger ticks give a smaller number, so it
          // sorts first.
          rfli.sortKey = file + path + ( Int64.MaxValue - fi.LastWriteTimeUtc.Ticks);
          rfli.item = item;
          mRecoverableFiles.Add(rfli);
        }
      }
      foreach (string path1 in provider.EnumerateFolders(path))
      {        
        // At the root, path is empty and Path.Combine returns the folder name itself. A drive-like
        // "C:" gets a backslash first, so the result is "C:\Docs" and not the drive-relative
        // "C:Docs".
        RecursiveEnumFiles(provider, (path==null) ? path1  : 
          Path.Combine( path.EndsWith(":") ? path+"\\" : path, path1 ), fileExtensions);
      }
    }

    /// <summary>
    /// Builds the file-type group before filling the jobs. Selecting the first job in
    /// SetSelectedJob raises mJobs_SelectedIndexChanged, which loads the tree and scans.
    /// </summary>
    private void RestoreSelection_Load(object sender, System.EventArgs e)
    {
      DevComponents.DotNetBar.ExplorerBarGroupItem exBarGroupFileType = CreateWhatTypeGroup();
      this.explorerBar1.Groups.Add( exBarGroupFileType );
      PopulateJobsControl( );
    }

    private void mSearchButton_Click(object sender, System.EventArgs e)
    {
      // A name search drops any tag filter. The cache is kept, so this only re-filters it.
      mTaggedFiles = null;
      // The sorter is detached while rows are added, and attaching it again sorts the list once.
      if( mFileListView.ListViewItemSorter != null )
        mFileListView.ListViewItemSorter = null;
      DoSearch();
      if (mFileListView.ListViewItemSorter == null)
      {
        mFileListView.ListViewItemSorter = lvwColumnSorter;
      }
    }

    /// <summary>
    /// Lists the files that carry the tags chosen in TagsListForm; Cancel keeps the list as it is.
    /// </summary>
    private void mTagSearchLink_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
    {
      ImageComboItem imageComboItem = (ImageComboItem)this.mJobs.SelectedItem;
      // Needs a selected job and a provider; otherwise the click does nothing.
      if( imageComboItem == null || mProvider == null )
        return;
      JobListItem jobItem = (JobListItem)imageComboItem.Tag;
      // The dialog gets the provider and the job's rule rows.
      TagsListForm tagsForm = new TagsListForm( mProvider,
        mRules.ProcessingRule.Select( "ProviderID = '" + jobItem.InstanceId + "'" ) );
      if( tagsForm.ShowDialog( this ) == DialogResult.OK )
      {
        // Re-filters the cached rows against the matched paths; the provider is not scanned again.
        mTaggedFiles = tagsForm.MatchedFiles;
        mFileListView.ListViewItemSorter = null;
        DoSearch();
        mFileListView.ListViewItemSorter = lvwColumnSorter;
      }
    }

    /// <summary>
    /// Only drops mNotifyHandler, and only when a provider is stored in the wizard data.
    /// </summary>
    private void RestoreSelection_PageLeave(object sender, Microsoft.Windows.Forms.Navigation.PageEventArgs e)
    {
      Hashtable wizardData = (Hashtable)Frame.Tag;
      Galvilix.EvriMex.Providers.IBackupProvider restoreProvider = (Galvilix.EvriMex.Providers.IBackupProvider)
        wizardData["provider"];
      if( restoreProvider != null)
      {
        if( mNotifyHandler != null )
          mNotifyHandler = null;
      }
    }

    /// <summary>
    /// Rebuilds the tree, takes the new job's provider, rescans it, stores it under "provider" and
    /// sorts the list ascending. A job item without an instance ID is ignored.
    /// </summary>
    private void mJobs_SelectedIndexChanged(object sender, System.EventArgs e)
    {
      ImageComboItem imageComboItem = (ImageComboItem)this.mJobs.SelectedItem;
      JobListItem jobItem = (JobListItem)imageComboItem.Tag;
      if (jobItem == null || jobItem.InstanceId == null)
        return;

      // The tree is loaded before the search so RefreshSelectedFilter reads the new job's rules.
      LoadQuickPickList();
      if( mFileListView.ListViewItemSorter != null )
        mFileListView.ListViewItemSorter = null;

      mProvider = (Galvilix.EvriMex.Providers.IBackupProvider)
        jobItem.Controller.GetProvider();

      if( mProvider != null )
      {
        // Clearing the cache forces DoSearchProc to scan the new provider.
        mRecoverableFiles.Clear();
        DoSearch();
      }
      Hashtable wizardData = (Hashtable)Frame.Tag;
      wizardData["provider"] = mProvider;

      // The sorter keeps whichever column was last clicked; the order is reset to ascending.
      if (mFileListView.ListViewItemSorter == null)
      {
        mFileListView.ListViewItemSorter = lvwColumnSorter;
        mFileListView.Sorting = System.Windows.Forms.SortOrder.Ascending;
        mFileListView.Sort();
      }
    }
    /// <summary>
    /// Loads the registered provider type named in the job's instance settings and configures it
    /// with the job's ProviderSettings pairs. When the job has no instance settings, null is
    /// returned.
    /// </summary>
    private Galvilix.EvriMex.Providers.IBackupProvider CreateProvider( JobListItem item )
    {
      Galvilix.EvriMex.Providers.IProvider provider =  null;

      XMLSettings.Settings instanceSettings = item.InstanceSettings;
      
      if ( instanceSettings != null)
      {
        Galvilix.EvriMex.Providers.RegisteredProvider rp = Galvilix.EvriMex.Providers.RegisteredProvider.GetRegisteredProvider(
          Galvilix.Utility.ConfigManager.Instance.PathToConfig("providers"),
          instanceSettings.GetSettingStr("Instance", "Name", null), "Backup");

        provider = Galvilix.EvriMex.Providers.RegisteredProvider.LoadProvider(
          Galvilix.Utility.ConfigManager.Instance.PathToConfig("providers"), rp);

        Hashtable pSettings = new Hashtable();
        string[,] providerSettings = instanceSettings.GetSettingAll("ProviderSettings");
        if (providerSettings != null)
        {
          // Each row is a name/value pair; a later row with the same name overwrites an earlier
          // one.
          for (int i = 0; i < providerSettings.GetLength(0); ++i)
          {
            pSettings[providerSettings[i, 0]] = providerSettings[i, 1];
          }
        }
        // Set after the copied pairs, so it overrides any stored value for this key.
        pSettings["proxy_filecopy"] = false;
        provider.Config(pSettings);
      }
      return (Galvilix.EvriMex.Providers.IBackupProvider) provider;
    }

    private void PopulateJobsControl( )
    {
      try
      {
        // The finally block still selects a job if loading throws; the exception then carries on
        // to the caller.
        LoadInstances();
      }
      finally     
      {
        SetSelectedJob();
      }
    }

    /// <summary>
    /// Selects the job named by the "job" command-line argument, compared case-insensitively, or
    /// else the first job. Moving the selection from none to an item raises
    /// mJobs_SelectedIndexChanged, which scans that job.
    /// </summary>
    private void SetSelectedJob()
    {
      if( this.mJobs.Items.Count > 0 )
      {
        Hashtable wizardData = (Hashtable)Frame.Tag;
        // the job id may be optionally set by a command line argument
        ArgumentsParser parser = (ArgumentsParser)wizardData["Arguments"];

        int index = 0;
        if( parser["job"] != null )
        {
          foreach(ImageComboItem item in this.mJobs.Items)
          {
            JobListItem instanceItem = (JobListItem) item.Tag;
            if(string.Compare(instanceItem.InstanceId, parser["job"], true ) == 0)
            {
              index = this.mJobs.Items.IndexOf( item );
              break;
            }
          }
        }
        this.mJobs.SelectedIndex = index;
      }
      else
      {
        // With no jobs there is nothing to scan, so the search controls are disabled.
        mCheckBoxShowAll.Enabled = false;   // if there's no backup job, then all these don't only make senses
        mSearchButton.Enabled = false;
        mShowDeletedFilesCheckbox.Enabled = false;
      }
      
    }

    /// <summary>
    /// A "joblistitem" entry in the wizard data limits the list to that one job; otherwise every
    /// job known to the engine is listed.
    /// </summary>
    void LoadInstances()
    {
      Hashtable wizardData = (Hashtable)Frame.Tag;
      if( wizardData.ContainsKey( "joblistitem") )
      {
        this.mJobs.Items.Clear();
        JobListItem jobItem = (JobListItem)wizardData["joblistitem"];
        this.mJobs.Items.Add( new ImageComboItem(jobItem.Name, 1, jobItem) );
      }
      else
        LoadExistingInstances();
    }

    /// <summary>
    /// One entry per message-sink controller whose provider type allows restore. An exception is
    /// logged and ends the loop, leaving the jobs added so far.
    /// </summary>
    void LoadExistingInstances()
    {
      RestoreWizard owner = (RestoreWizard)this.Frame.Parent;
      Galvilix.EvriMex.IEngineController engineController = owner.EngineController;
      try
      {
        this.mJobs.Items.Clear();
        //load instances and populate the controls
        foreach( IMessageSinkController msInfoController in engineController.EnumMessageSinkControllers() )
        {
          if( EnableRestore(msInfoController.GetProviderType()) )
          {
            JobListItem jobItem = new JobListItem(msInfoController.GetName(),
              msInfoController.GetMessageSinkId().ToString(), msInfoController);
            int imageIndex = IconImageHelper.Instance.GetProviderIndex( msInfoController.GetName() );
            this.mJobs.Items.Add( new ImageComboItem( msInfoController.GetName(), 1, jobItem ) );
          }
        }
      }
      catch (Exception e)
      {
        DBG.ERROR( e.ToString() );
      }
    }
    
    /// <summary>
    /// Reads EnableRestore from the provider type's section in RegisteredProviders.xml, with "True"
    /// as the default. Convert.ToBoolean accepts True or False in any case and throws on other
    /// text. The file is reloaded for each controller checked.
    /// </summary>
    private bool EnableRestore( string providerTypeId )
    {
      bool bResult = true;
      String settingsPath = Path.Combine(
        Galvilix.Utility.ConfigManager.Instance.PathToConfig( "providers" ), "RegisteredProviders.xml");
      XMLSettings.Settings mSettings = this.LoadRegisteredProviderSettings( settingsPath );
      bResult = System.Convert.ToBoolean( mSettings.GetSettingStr( providerTypeId, "EnableRestore", "True" ));
      return bResult;
    }
    /// <summary>
    /// A missing file throws; LoadExistingInstances catches it, so no jobs are listed.
    /// </summary>
    private XMLSettings.Settings LoadRegisteredProviderSettings(String pathToSettings)
    {
      if (!File.Exists(pathToSettings))
      {
        DBG.ERROR("RegisteredProviders.xml is missing");
        throw new Exception("RegisteredProviders.xml is missing");
      }
      return new XMLSettings.Settings(string.Empty, pathToSettings); //load them all
    }

    /// <summary>
    /// Selects every listed row and writes the summary once. The flag stops each row's selection
    /// event from retallying.
    /// </summary>
    private void mSelectAllLinkLabel_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
    {
      long tally = 0;
      long totalLength = 0;

      mbSelectAll = true;
      foreach( ListViewItem item in mFileListView.Items )
      {
        item.Selected = true;
        item.UseItemStyleForSubItems = true;
        ++tally;
        totalLength += ( ( RestoreItem )item.Tag ).Instance.Length;
      }
      
      // More than one file uses FileCount1Text; one or zero files use FileCount2Text.
      if( tally > 1 )
        mFileSummary.Text = string.Format(resources.GetString
        ("FileCount1Text.Text",ci), tally.ToString(), Formatter.Instance.BytesToKBMBGB( ( UInt64 )totalLength ) );
      else
        mFileSummary.Text = string.Format(resources.GetString
          ("FileCount2Text.Text",ci), tally.ToString(), Formatter.Instance.BytesToKBMBGB( ( UInt64 )totalLength ) );
    }

    /// <summary>
    /// BeginUpdate and EndUpdate make the list redraw once instead of once per row.
    /// </summary>
    private void mSelectNoneLinkLabel_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
    {
      this.mFileListView.BeginUpdate();
      this.UnSelectAll();
      this.mFileListView.EndUpdate();
    }

    /// <summary>
    /// Skipped while the select-all flag is set, so the select-all summary is not overwritten.
    /// </summary>
    private void mFileListView_SelectedIndexChanged(object sender, System.EventArgs e)
    {
      if( !this.mbSelectAll )
      {
        this.TallySelectedItem();
      }
    }

    /// <summary>
    /// Sums Instance.Length over the selected rows. Two files of 1000 and 2048 bytes give a tally
    /// of 2 and 3048 bytes, shown with FileCount1Text.
    /// </summary>
    private void TallySelectedItem()
    {
      long tally = 0;
      long totalLength = 0;
      foreach( ListViewItem item in this.mFileListView.SelectedItems )
      {
        totalLength += ( ( RestoreItem ) item.Tag ).Instance.Length;
        ++tally;
      }

      if( tally > 1 )
        this.mFileSummary.Text = string.Format(resources.GetString
          ("FileCount1Text.Text",ci), tally.ToString(), Formatter.Instance.BytesToKBMBGB( ( UInt64 )totalLength ) );
      else
        this.mFileSummary.Text = string.Format(resources.GetString
          ("FileCount2Text.Text",ci), tally.ToString(), Formatter.Instance.BytesToKBMBGB( ( UInt64 )totalLength ) );
    }

    private void UnSelectAll()
    {
      foreach( ListViewItem item in this.mFileListView.Items )
      {
        item.Selected = false;
      }
      this.mFileSummary.Text = "0 files (0 KB)";
      // Clearing the flag lets later selection changes retally the summary again.
      this.mbSelectAll = false;
    }

    /// <summary>
    /// Opens the folder picker each time the radio button is clicked, even if a folder was already
    /// chosen.
    /// </summary>
    private void mUserSelectRadioBtn_Click(object sender, System.EventArgs e)
    {
      DoSelectFolder();
    }

    /// <summary>
    /// Checks the radio button first, so GoNextPage uses the chosen folder.
    /// </summary>
    private void mThisFolderLink_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
    {
      this.mUserSelectRadioBtn.Checked = true;
      DoSelectFolder();
    }
    
    /// <summary>
    /// Opens the folder picker preset to the last confirmed folder. Only OK stores the choice and
    /// shows it on the link; Cancel keeps the previous value, which stays null if nothing was ever
    /// confirmed, and GoNextPage relies on that.
    /// </summary>
    private void DoSelectFolder()
    {
      this.mFolderBrowserDialog.Description = resources.GetString("FolderBrowserDialogDescription.Text", ci);
      this.mFolderBrowserDialog.RootFolder = System.Environment.SpecialFolder.Desktop;
      if( mUserSelectedRestorePath != null )
        mFolderBrowserDialog.SelectedPath = mUserSelectedRestorePath;
      DialogResult result = mFolderBrowserDialog.ShowDialog();
      if( result == DialogResult.OK )
      {
        mUserSelectedRestorePath = mFolderBrowserDialog.SelectedPath;
        mThisFolderLink.Text = mFolderBrowserDialog.SelectedPath;
      }
    }

    private void DoUserSelect()
    {
      this.mFolderBrowserDialog.Description = resources.GetString("FolderBrowserDialogDescription.Text", ci);
      this.mFolderBrowserDialog.RootFolder = System.Environment.SpecialFolder.Desktop;

      if( mUserSelectedPath != null )
        this.mFolderBrowserDialog.SelectedPath = mUserSelectedPath;

      DialogResult result = mFolderBrowserDialog.ShowDialog();

      if( result == DialogResult.OK )
      {
        mUserSelectedPath = mFolderBrowserDialog.SelectedPath;
        if( this.mUserSelectedPath.Length > 20 )
          this.mThisFolderLink.Text = string.Format(resources.GetString("ThisFolderLink.Text", ci),
            mFolderBrowserDialog.SelectedPath.Substring( 0, 20 ).ToString());
        else
          this.mThisFolderLink.Text = mFolderBrowserDialog.SelectedPath;
      }
    }
    

    /// <summary>
    /// Reads the items, destination and provider that GoNextPage stored in the wizard data. It
    /// builds unique target paths, checks that the backup destination is reachable, asks about
    /// overwrites, then runs the restore behind a modal progress dialog. Returns true unless the
    /// destination is unavailable or the user cancelled.
    /// </summary>
    private bool DoRestore()
    {
      Hashtable wizardData = (Hashtable)Frame.Tag;
      string destinationFolder = (string) wizardData["restore_folder"];
      RestoreItem[] items = (RestoreItem[]) wizardData["restore_item_list"];
      Galvilix.EvriMex.Providers.IBackupProvider provider = ( Galvilix.EvriMex.Providers.IBackupProvider )wizardData["provider"];
    
      Hashtable uniqueItems = new Hashtable();

      Hashtable htTmp2 = new Hashtable();

      foreach( RestoreItem originalId in items )
      {
        // Works on copies, so the path rewrites below do not change the RestoreItems held by the
        // list rows.
        RestoreItem restoreItem = new RestoreItem(originalId.Provider, originalId.Path, originalId.Instance );
        string sPath = null;
        if( destinationFolder == string.Empty ) //Original Folder
          sPath = restoreItem.Path;
        else
        {
          // For another folder the colon is replaced so the drive becomes a subfolder:
          // "C:\Docs\a.txt" becomes "C_\Docs\a.txt" and later "D:\Out\C_\Docs\a.txt".
          sPath = restoreItem.Path.Replace(":", "_");
        }
        // htTmp2 records every target path used so far; uniqueItems holds the final item for each
        // path.
        if ( htTmp2[sPath] == null )
        {
          restoreItem.Path = sPath;
          htTmp2[restoreItem.Path] = restoreItem;
          uniqueItems[restoreItem.Path] = restoreItem;
        }
        else
        {
          // Clash: the instance ID goes in before the extension. Two versions of "C_\Docs\a.txt"
          // with IDs 7 and 9 become "C_\Docs\a.7.txt" and "C_\Docs\a.9.txt"; "notes" with no
          // extension becomes "notes.9".
          string sPrefix = sPath+"."; 
          string sExt = "";
          int pos = sPath.LastIndexOf(".");
          if( pos > 0)
          {
            sPrefix = sPath.Substring(0,pos+1);
            sExt = sPath.Substring(pos);
          }
          restoreItem.Path = sPrefix+restoreItem.Instance.InstanceID.ToString()+sExt;
          uniqueItems[restoreItem.Path] = restoreItem;
          htTmp2[restoreItem.Path] = restoreItem;

          // The first version keeps the plain path until a second one arrives, and is then renamed
          // too. After that the plain key is gone, so a third version renames only itself.
          if( uniqueItems[sPath] != null )
          {
            RestoreItem ri2 = (RestoreItem)uniqueItems[sPath];
            uniqueItems.Remove( sPath ); 
            ri2.Path = sPrefix+ri2.Instance.InstanceID.ToString()+sExt;
            uniqueItems[ri2.Path] = ri2;
            htTmp2[ri2.Path] = ri2;
          }
        }
      }     
      
      // Only the items' Path fields change here, not the table's keys, so enumerating the keys
      // stays valid.
      foreach( string key in uniqueItems.Keys )
      {
        RestoreItem fi = (RestoreItem)uniqueItems[key];
        if( destinationFolder.Length > 0 )
        {
          fi.Path = destinationFolder + "\\" + fi.Path;
          DBG.VERBOSE(fi.Path);
        }
      }
      bool cancelled = false;
      bool success = false;

      // If the provider is not ready, a warning is shown and false is returned whichever button is
      // pressed.
      if( !provider.ReadyToProcess( true ) )
      {        
        DialogResult result = MessageBox.Show( this, 
          string.Format( resources.GetString("UnavailableBackupDestination.Text", ci), "\n" ),
          resources.GetString("UnavailableBackupDestinationWindowTitle.Text", ci), MessageBoxButtons.OKCancel,
          MessageBoxIcon.Warning );
        return false;
      }
      else 
      {
        // A file that is there already is overwritten only if the user says so (OverwriteFileDlg);
        // "No" keeps it and leaves the backed up version out of the restore.
        string overwriteAll = null;
        // Iterates over a copy of the keys because items are removed inside the loop.
        foreach( string key in new ArrayList( uniqueItems.Keys ) )
        {
          if( !File.Exists( ((RestoreItem)uniqueItems[key]).Path ) )
            continue;
          string answer = overwriteAll;
          if( answer == null )
          {
            Galvilix.EvriMex.UI.OverwriteFileDlg overwriteDlg = new Galvilix.EvriMex.UI.OverwriteFileDlg( ((RestoreItem)uniqueItems[key]).Path );
            // Cancel counts as NoToAll. YesToAll and NoToAll are remembered, so later existing
            // files are not asked about.
            answer = ( overwriteDlg.ShowDialog( this ) == DialogResult.Cancel ) ? "NoToAll" : overwriteDlg.result;
            if( answer == "YesToAll" || answer == "NoToAll" )
              overwriteAll = answer;
          }
          if( answer == "No" || answer == "NoToAll" )
            uniqueItems.Remove( key );
        }
        mRestoreCommand = new RestoreCommand(uniqueItems.Values, provider);
        // Subscribed before Run so progress events reach the handler from the start.
        mRestoreCommand.Notify += new ProgressEventHandler(mRestoreCommand_Notify);
        mRestoreProgress = new RestoreProgress(mRestoreCommand);
        mRestoreCommand.Run();
        success = true;
        // A Cancel result counts only when the progress dialog reports that the user cancelled.
        if( mRestoreProgress.ShowDialog()==DialogResult.Cancel && mRestoreProgress.GetUserCancel() )
        {
          cancelled = true;
        }
      }
      if( !cancelled && success != false )
      {
        string saveSummary = null;
        if( destinationFolder.Length > 0 )
          saveSummary = string.Format(resources.GetString("message1Text.Text", ci), 
            destinationFolder);
        else
          saveSummary = resources.GetString("message2Text.Text", ci);
            
        return true;
      }
      return false;

    }

    /// <summary>
    /// Runs for each progress event of the restore command. Completion or cancellation closes the
    /// progress dialog through Invoke, which runs Close on the dialog's UI thread.
    /// </summary>
    private void mRestoreCommand_Notify( object sender, ProgressEventArgs args )
    {
      if( args.Type == ProgressEventArgs.PROGRESS_EVENT_TYPE_CANCELLED ||
        args.Type == ProgressEventArgs.PROGRESS_EVENT_TYPE_COMPLETED )
      {
        this.Invoke(new System.Windows.Forms.MethodInvoker(mRestoreProgress.Close));
      }
      if( args.Type == ProgressEventArgs.EventType.Restore )
      {
        // Each Restore event counts as one restored file for the completion page.
        mRestoreCount++;
      }
      if( args.Type == ProgressEventArgs.PROGRESS_EVENT_TYPE_ERROR )
      {      
        mRestoreErrors.Add( args );
      }
    }

    private void mFileNameTextBox_KeyPress(object sender, System.Windows.Forms.KeyPressEventArgs e)
    {
      // Enter runs the same search as the button, but keeps the tag filter and leaves the sorter
      // attached.
      if ( e.KeyChar == '\r' )
      {
        DoSearch( );
        e.Handled = true;
      }
    }
    private void mFileListView_ColumnClick(object sender, System.Windows.Forms.ColumnClickEventArgs e)
    {
      // Get the sender as a listview.
      ListView list = ( ListView ) sender;

      // Clicking the sorted column again flips its order; another column starts ascending.
      if ( e.Column == lvwColumnSorter.SortColumn ) //toggle order if same column
      {
        if ( lvwColumnSorter.Order == System.Windows.Forms.SortOrder.Ascending )
          lvwColumnSorter.Order = System.Windows.Forms.SortOrder.Descending;
        else
          lvwColumnSorter.Order = System.Windows.Forms.SortOrder.Ascending;
      }
      else
      {
        lvwColumnSorter.SortColumn = e.Column;
        lvwColumnSorter.Order = System.Windows.Forms.SortOrder.Ascending;
      }

      // Perform the sort with these new sort options.
      list.Sort( );
    }
    /// <summary>
    /// Rebuilds mhtPath and mhtExtension from the top-level rule nodes. A checked rule adds its
    /// actual paths, except "*", with any trailing backslash removed: "D:\Photos\" is stored as
    /// "D:\Photos". Extension nodes count only under a checked rule. An error is logged and leaves
    /// the sets partly built.
    /// </summary>
    private void RefreshSelectedFilter()
    {
      try
      {
        mhtPath.Clear();
        mhtExtension.Clear();
        // GetNodeCount(false) counts only the rule nodes, not their extension children.
        int nRule = mQuickPickListTreeView.GetNodeCount(false);
        for(int i=0; i < nRule; i++ )
        {
          TreeNode node = mQuickPickListTreeView.Nodes[i];
          if( node.Checked)
          {
            PathSpec[] ps = ProcessingRulesHelper.GetActualPathsForRule((ProcessingRules.ProcessingRuleRow)node.Tag);
            foreach( PathSpec pathItem in ps )
            {
              if( string.Compare(pathItem.Path, "*") == 0 )
                continue;
              if( ! mhtPath.ContainsKey(pathItem.Path ))
              {
                string pathSpec = pathItem.Path;
                int nPos = pathSpec.LastIndexOf("\\");
                int nLen = pathSpec.Length;

                if (nPos > 0 && nPos == nLen-1)
                  pathSpec = pathSpec.Substring(0, nPos);
                mhtPath[pathSpec]=true;
              }
            }
          }
          else
            continue;
          int nGrandCount = node.Nodes.Count;
          for(int k=0; k < nGrandCount; k++)
          {
            TreeNode gChildNode = node.Nodes[k];
            if(gChildNode.Checked)
            {
              Galvilix.Utility.ExtType extType = (ExtType)gChildNode.Tag;
              if( !mhtExtension.ContainsKey(extType.Extension) )
                mhtExtension[extType.Extension]=true;
            }
          }
        }
      }
      catch( Exception e)
      {
        DBG.ERROR(e.ToString());
      }
    }

    /// <summary>
    /// Copies a node's check state to its direct children. GetNodeCount(true) is above zero exactly
    /// when there are children, and each child's change raises AfterCheck again, which carries the
    /// change further down.
    /// </summary>
    private void CheckChildNode( TreeNode currentNode )
    {
      int iChild = currentNode.GetNodeCount(true);

      if( iChild > 0 )
      {
        foreach( TreeNode childNode in currentNode.Nodes )
          childNode.Checked = currentNode.Checked;
      }
    }


    /// <summary>
    /// Rebuilds the tree, since LoadQuickPickList shows or hides disabled rules by this box.
    /// </summary>
    private void mCheckBoxShowAll_CheckedChanged(object sender, System.EventArgs e)
    {
      LoadQuickPickList();
    }

    /// <summary>
    /// userInvoke remembers the node last changed by mouse or keyboard. Changes made in code raise
    /// this event again with that node still set, and these two tests decide whether a change
    /// cascades down, up or not at all.
    /// </summary>
    private void mQuickPickListTreeView_AfterCheck(object sender, System.Windows.Forms.TreeViewEventArgs e)
    {
      if(e.Action==TreeViewAction.ByMouse || e.Action==TreeViewAction.ByKeyboard)
        userInvoke = e.Node;
      // When the changed node is the user's node or lies under it, its check state is pushed to
      // its direct children. Each child then raises this event again.
      if( IsDescendent(userInvoke,e.Node))
        CheckChildNode( e.Node);
      // When the changed node is the user's node or one of its ancestors, an unchecked parent
      // takes the child's state. Checking one extension therefore checks its rule, but unchecking
      // an extension never unchecks the rule.
      if( IsDescendent(e.Node,userInvoke))
      {
        TreeNode parentNode = e.Node.Parent;
        if( parentNode == null )
          return;
        if( !parentNode.Checked)
          parentNode.Checked = e.Node.Checked;
      }
    }

    /// <summary>
    /// True when desc's FullPath begins with parent's FullPath, so a node counts as its own
    /// descendant. "Documents\Word (*.doc)" begins with "Documents".
    /// </summary>
    bool IsDescendent(TreeNode parent, TreeNode desc)
    {
      return (desc.FullPath.IndexOf( parent.FullPath ) == 0 ? true:false);
    }

    /// <summary>
    /// Re-filters the cached rows with or without deleted versions; the provider is not scanned
    /// again.
    /// </summary>
    private void mShowDeletedFilesCheckbox_CheckedChanged(object sender, System.EventArgs e)
    {
      if( mFileListView.ListViewItemSorter != null )
        mFileListView.ListViewItemSorter = null;
      DoSearch();
      if (mFileListView.ListViewItemSorter == null)
      {
        mFileListView.ListViewItemSorter = lvwColumnSorter;
      }
    }

    private void provider_Notify(Object o, ProviderEventArgs a)
    {
      if( a.Result != 0 )
        mRestoreErrors.Add(a);
    }

    private void mCheckBoxShowAll_Click(object sender, System.EventArgs e)
    {          
    }

  }
}

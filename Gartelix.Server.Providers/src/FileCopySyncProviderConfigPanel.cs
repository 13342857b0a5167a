/*
 * Builds a wizard panel where the user picks a left and a right folder for a file copy sync job,
 * checks the choice, and turns it into processing rules and a settings file. The left folder comes
 * from a drop-down of special folders or from a folder browser, and the right folder only from the
 * browser. The host first calls Initialize, which stores the starting settings and can prefill the
 * left folder. ValidateSettings then checks both folders, writes the rule hashtable, and records
 * the paths and drive types. SerializeSettings reads those recorded values to write the
 * destination and UNC paths into a copy of the starting settings. CommitConfiguration,
 * ValidateConfiguration and GetSpaceInformation pass the result on to FileCopySyncProvider, while
 * the constructor applies branding colors as a named button color table.
 */
using System;
using System.Data;
using System.Drawing;
using System.Collections;
using System.Windows.Forms;
using System.ComponentModel;
using System.Configuration;
using System.Globalization;
using System.Resources;
using System.IO;
using System.Reflection;
using System.Text;
using Galvilix.EvriMex.DataAccess;
using Galvilix.EvriMex.Utility;
using Vista.Api;
using DevComponents.DotNetBar.Rendering;
using DevComponents.DotNetBar;
using System.Threading;
using XMLSettings;
using Galvilix.Utility;
using Galvilix.EvriMex;
using Galvilix.EvriMex.Providers;

namespace Gartelix.Server.Providers
{
	/// <summary>
	/// Class sets up the workflow configuration wizard for configuring the File Copy Sync Provider.
	/// </summary>
	public class FileCopySyncProviderConfigPanel : ProviderConfigPanelForms, IProviderConfigPanel
	{
		#region Constructors

		/// <summary>
		/// Constructor
		/// </summary>
		public FileCopySyncProviderConfigPanel()
		{
            // The UI culture is set before InitializeComponent so that ApplyResources loads
            // localized text for the new culture. If the "CurrentUICulture" key is missing, the
            // setting is null and the CultureInfo constructor throws, so the panel cannot be
            // constructed.
            Thread.CurrentThread.CurrentUICulture = new CultureInfo(ConfigurationManager.AppSettings["CurrentUICulture"]);
			// Controls must exist before DoBranding runs, because branding sets the font on this
			// panel and registers the "CustomMenuColors" table that the buttons name in
			// CustomColorName.
			InitializeComponent();
			DoBranding();

            // On OS version 5.0 through 5.2 the video quick-select entry is hidden. It is found by
            // the Name string given to it in InitializeComponent, so renaming that item would
            // break this lookup.
            if (Environment.OSVersion.Version.Major == 5 && Environment.OSVersion.Version.Minor <= 2)
            {
                mLeftQuickSelectButtonX1.SubItems["mMyVideoButtonItem"].Visible = false;
            }
		}

		#endregion

		#region Disposer

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            // Only managed components such as the tooltip live in the designer container. When
            // called from a finalizer (disposing false), they are left alone.
            if (disposing && (components != null))
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }
		#endregion

		#region Windows Form Designer generated code

        /// <summary> 
        /// Required method for Designer support; modifications are not allowed.
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FileCopySyncProviderConfigPanel));
            this.mLeftFolderTextBox = new System.Windows.Forms.TextBox();
            this.mRightFolderTextBox = new System.Windows.Forms.TextBox();
            this.mFolderBrowserDialog = new Vista.Api.FolderBrowserDialog();
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.pictureBox3 = new System.Windows.Forms.PictureBox();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.mRightDescriptionLabel = new System.Windows.Forms.Label();
            this.mLeftDescriptionLabel = new System.Windows.Forms.Label();
            this.mieLeftLabel = new System.Windows.Forms.Label();
            this.mieRightLabel = new System.Windows.Forms.Label();
            this.mLeftQuickSelectButtonX1 = new DevComponents.DotNetBar.ButtonX();
            this.mMyDocumentButtonItem = new DevComponents.DotNetBar.ButtonItem();
            this.mMyPicturesButtonItem = new DevComponents.DotNetBar.ButtonItem();
            this.mMyMusicButtonItem = new DevComponents.DotNetBar.ButtonItem();
            this.mMyVideoButtonItem = new DevComponents.DotNetBar.ButtonItem();
            this.mMyBrowseButtonItem = new DevComponents.DotNetBar.ButtonItem();
            this.mRightQuickSelectButtonX1 = new DevComponents.DotNetBar.ButtonX();
            this.fileCopySyncProviderToolTip = new System.Windows.Forms.ToolTip(this.components);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox3)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.SuspendLayout();
            // 
            // mLeftFolderTextBox
            // 
            resources.ApplyResources(this.mLeftFolderTextBox, "mLeftFolderTextBox");
            this.mLeftFolderTextBox.Name = "mLeftFolderTextBox";
            // 
            // mRightFolderTextBox
            // 
            resources.ApplyResources(this.mRightFolderTextBox, "mRightFolderTextBox");
            this.mRightFolderTextBox.Name = "mRightFolderTextBox";
            // 
            // label1
            // 
            this.label1.FlatStyle = System.Windows.Forms.FlatStyle.System;
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // label2
            // 
            this.label2.FlatStyle = System.Windows.Forms.FlatStyle.System;
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            // 
            // label4
            // 
            this.label4.FlatStyle = System.Windows.Forms.FlatStyle.System;
            resources.ApplyResources(this.label4, "label4");
            this.label4.Name = "label4";
            // 
            // pictureBox3
            // 
            resources.ApplyResources(this.pictureBox3, "pictureBox3");
            this.pictureBox3.Name = "pictureBox3";
            this.pictureBox3.TabStop = false;
            // 
            // pictureBox1
            // 
            resources.ApplyResources(this.pictureBox1, "pictureBox1");
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.TabStop = false;
            // 
            // mRightDescriptionLabel
            // 
            resources.ApplyResources(this.mRightDescriptionLabel, "mRightDescriptionLabel");
            this.mRightDescriptionLabel.Name = "mRightDescriptionLabel";
            // 
            // mLeftDescriptionLabel
            // 
            resources.ApplyResources(this.mLeftDescriptionLabel, "mLeftDescriptionLabel");
            this.mLeftDescriptionLabel.Name = "mLeftDescriptionLabel";
            this.mLeftDescriptionLabel.MouseHover += new System.EventHandler(this.mLeftDescriptionLabel_MouseHover);
            // 
            // mieLeftLabel
            // 
            resources.ApplyResources(this.mieLeftLabel, "mieLeftLabel");
            this.mieLeftLabel.Name = "mieLeftLabel";
            // 
            // mieRightLabel
            // 
            resources.ApplyResources(this.mieRightLabel, "mieRightLabel");
            this.mieRightLabel.Name = "mieRightLabel";
            // 
            // mLeftQuickSelectButtonX1
            // 
            this.mLeftQuickSelectButtonX1.AutoExpandOnClick = true;
            this.mLeftQuickSelectButtonX1.ColorScheme.DockSiteBackColorGradientAngle = 0;
            this.mLeftQuickSelectButtonX1.CustomColorName = "CustomMenuColors";
            resources.ApplyResources(this.mLeftQuickSelectButtonX1, "mLeftQuickSelectButtonX1");
            this.mLeftQuickSelectButtonX1.Name = "mLeftQuickSelectButtonX1";
            this.mLeftQuickSelectButtonX1.SubItems.AddRange(new DevComponents.DotNetBar.BaseItem[] {
            this.mMyDocumentButtonItem,
            this.mMyPicturesButtonItem,
            this.mMyMusicButtonItem,
            this.mMyVideoButtonItem,
            this.mMyBrowseButtonItem});
            // 
            // mMyDocumentButtonItem
            // 
            this.mMyDocumentButtonItem.CustomColorName = "CustomMenuColors";
            this.mMyDocumentButtonItem.Icon = ((System.Drawing.Icon)(resources.GetObject("mMyDocumentButtonItem.Icon")));
            this.mMyDocumentButtonItem.Name = "mMyDocumentButtonItem";
            resources.ApplyResources(this.mMyDocumentButtonItem, "mMyDocumentButtonItem");
            this.mMyDocumentButtonItem.Click += new System.EventHandler(this.mMyDocumentButtonItem_Click);
            // 
            // mMyPicturesButtonItem
            // 
            this.mMyPicturesButtonItem.CustomColorName = "CustomMenuColors";
            this.mMyPicturesButtonItem.Icon = ((System.Drawing.Icon)(resources.GetObject("mMyPicturesButtonItem.Icon")));
            this.mMyPicturesButtonItem.Name = "mMyPicturesButtonItem";
            resources.ApplyResources(this.mMyPicturesButtonItem, "mMyPicturesButtonItem");
            this.mMyPicturesButtonItem.Click += new System.EventHandler(this.mMyPicturesButtonItem_Click);
            // 
            // mMyMusicButtonItem
            // 
            this.mMyMusicButtonItem.CustomColorName = "CustomMenuColors";
            this.mMyMusicButtonItem.Icon = ((System.Drawing.Icon)(resources.GetObject("mMyMusicButtonItem.Icon")));
            this.mMyMusicButtonItem.Name = "mMyMusicButtonItem";
            resources.ApplyResources(this.mMyMusicButtonItem, "mMyMusicButtonItem");
            this.mMyMusicButtonItem.Click += new System.EventHandler(this.mMyMusicButtonItem_Click);
            // 
            // mMyVideoButtonItem
            // 
            this.mMyVideoButtonItem.CustomColorName = "CustomMenuColors";
            this.mMyVideoButtonItem.Icon = ((System.Drawing.Icon)(resources.GetObject("mMyVideoButtonItem.Icon")));
            this.mMyVideoButtonItem.Name = "mMyVideoButtonItem";
            resources.ApplyResources(this.mMyVideoButtonItem, "mMyVideoButtonItem");
            this.mMyVideoButtonItem.Click += new System.EventHandler(this.mMyVideoButtonItem_Click);
            // 
            // mMyBrowseButtonItem
            // 
            this.mMyBrowseButtonItem.CustomColorName = "CustomMenuColors";
            this.mMyBrowseButtonItem.Icon = ((System.Drawing.Icon)(resources.GetObject("mMyBrowseButtonItem.Icon")));
            this.mMyBrowseButtonItem.Name = "mMyBrowseButtonItem";
            resources.ApplyResources(this.mMyBrowseButtonItem, "mMyBrowseButtonItem");
            this.mMyBrowseButtonItem.Click += new System.EventHandler(this.mMyBrowseButtonItem_Click);
            // 
            // mRightQuickSelectButtonX1
            // 
            this.mRightQuickSelectButtonX1.ColorScheme.DockSiteBackColorGradientAngle = 0;
            this.mRightQuickSelectButtonX1.CustomColorName = "CustomMenuColors";
            resources.ApplyResources(this.mRightQuickSelectButtonX1, "mRightQuickSelectButtonX1");
            this.mRightQuickSelectButtonX1.Name = "mRightQuickSelectButtonX1";
            this.mRightQuickSelectButtonX1.Click += new System.EventHandler(this.mRightQuickSelectButtonX1_Click);
            // 
            // fileCopySyncProviderToolTip
            // 
            this.fileCopySyncProviderToolTip.AutoPopDelay = 5000;
            this.fileCopySyncProviderToolTip.InitialDelay = 500;
            this.fileCopySyncProviderToolTip.IsBalloon = true;
            this.fileCopySyncProviderToolTip.ReshowDelay = 100;
            this.fileCopySyncProviderToolTip.ShowAlways = true;
            this.fileCopySyncProviderToolTip.ToolTipIcon = System.Windows.Forms.ToolTipIcon.Info;
            // 
            // FileCopySyncProviderConfigPanel
            // 
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.label4);
            this.Controls.Add(this.mRightQuickSelectButtonX1);
            this.Controls.Add(this.mLeftQuickSelectButtonX1);
            this.Controls.Add(this.mieRightLabel);
            this.Controls.Add(this.mieLeftLabel);
            this.Controls.Add(this.mLeftDescriptionLabel);
            this.Controls.Add(this.mRightDescriptionLabel);
            this.Controls.Add(this.pictureBox1);
            this.Controls.Add(this.pictureBox3);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.mRightFolderTextBox);
            this.Controls.Add(this.mLeftFolderTextBox);
            resources.ApplyResources(this, "$this");
            this.Name = "FileCopySyncProviderConfigPanel";
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox3)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

		#region Private Member Variables

        /// <summary>
        /// Localized message and label strings are loaded from the FormStrings resources in this
        /// assembly. ValidateSettings replaces this instance with a fresh one on each call.
        /// </summary>
        private ResourceManager resourcesFormStrings = new ResourceManager("Gartelix.Server.Providers.FormStrings", Assembly.GetExecutingAssembly());
        // Custom prog config app settings
        private XMLSettings.Settings mInitialSettings;

        /// <summary>
        /// Branding colors stay Empty until DoBranding fills them from branding values or from
        /// fixed fallbacks. SetCustomColors reads them to build the button color table, so they
        /// must be set before it runs.
        /// </summary>
        private int mGradientAngle = 50;
        private Color mBackColor1 = Color.Empty;
        private Color mBackColor2 = Color.Empty;
        private Color mMenuTextColor = Color.Empty;
        private Color mHotColor1 = Color.Empty;
        private Color mHotColor2 = Color.Empty;
        private Color mMenuHotTextColor = Color.Empty;

        // Folder select types
        private FolderSelectType mLeftFolderSelectType;
        private FolderSelectType mRightFolderSelectType;

        // Drive Type variables
        private MDriveType mLeftDriveType = MDriveType.Unknown;
        /// <summary>
        /// Drive types stay Unknown until a successful ValidateSettings with a rules table present.
        /// SerializeSettings writes them as integers and uses Remote to decide whether to resolve
        /// UNC paths.
        /// </summary>
        private MDriveType mRightDriveType = MDriveType.Unknown;

        // Select Types
        private String mLeftSelectType = "00000000-0000-0000-0000-000000000000";
        private String mRightSelectType = "00000000-0000-0000-0000-000000000000";

        // Directory strings             
        private string mLeftDirectory = string.Empty;
        /// <summary>
        /// These paths are copied from the text boxes only when validation succeeds.
        /// SerializeSettings reads them for the "dest" value and for UNC conversion, so they stay
        /// empty if it runs before a successful validation.
        /// </summary>
        private string mRightDirectory = string.Empty;
		#endregion

		#region Private Controls
		/// <summary>
		/// The text boxes hold the folders that ValidateSettings and CommitConfiguration read.
		/// Because they can also be typed into directly, what is validated may differ from what the
		/// browse dialog or quick-select last set.
		/// </summary>
		private System.Windows.Forms.TextBox mLeftFolderTextBox;
		private System.Windows.Forms.TextBox mRightFolderTextBox;
		/// <summary>
		/// One folder browser dialog serves both sides. Each browse method resets its RootFolder
		/// and SelectedPath before showing it, so nothing carries over from the other side.
		/// </summary>
		private Vista.Api.FolderBrowserDialog mFolderBrowserDialog;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.PictureBox pictureBox3;
		private System.Windows.Forms.PictureBox pictureBox1;
		private System.Windows.Forms.Label mRightDescriptionLabel;
		private System.Windows.Forms.Label mLeftDescriptionLabel;
		private System.Windows.Forms.Label mieLeftLabel;
		private System.Windows.Forms.Label mieRightLabel;
		/// <summary>
		/// The left button expands on click into the quick-select items for documents, pictures,
		/// music, video and browse. The right button has no sub items, and its Click handler opens
		/// the browser directly.
		/// </summary>
		private ButtonX mLeftQuickSelectButtonX1;
		private ButtonItem mMyDocumentButtonItem;
		private ButtonItem mMyPicturesButtonItem;
		private ButtonItem mMyMusicButtonItem;
		private ButtonItem mMyVideoButtonItem;
		private ButtonItem mMyBrowseButtonItem;
		private ButtonX mRightQuickSelectButtonX1;
		/// <summary>
		/// This balloon tooltip shows the full left description text when the mouse hovers over it.
		/// The text is reset on each hover, so it tracks label changes.
		/// </summary>
		private System.Windows.Forms.ToolTip fileCopySyncProviderToolTip;
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components;
		#endregion

		#region IProviderConfigPanel members

        /// <summary>
        /// Gets the friendly name of this job
        /// </summary>
        /// <returns>The Friendly name for this job.</returns>
        public string GetJobName()
        {
            MessageBox.Show("GetJobName: To be implemented");
            return null;
        }

        /// <summary>
        /// Sets the friendly name of this job
        /// </summary>
        /// <param name="name">the friendly name of this job</param>
        public void SetJobName(string name)
        {
            MessageBox.Show("SetJobName: To be implemented");
        }

        /// <summary>
        /// Determines whether the job is created in versions previous to Gartelix Share 2
        /// </summary>
        /// <returns>True if previous version; false otherwise</returns>
        public bool IsV1Job()
        {
            return false;
        }

        /// <summary>
        /// Checks if a job is password protected and password authentication is successfully
        /// </summary>
        /// <param name="password">Job password</param>
        /// <returns>True if password authentication is successful</returns>
        public bool IsPasswordValid(string password)
        {
            return true;
        }

        /// <summary>
        /// Initializes the panel with the current settings.
        /// </summary>
        /// <param name="task">Task the configuration panel will be active on.  Contains ProviderInfo and Logon information.</param>
        /// <param name="settings">The current settings for the scope specified.</param>
        /// <param name="driveLetter">The drive letter passed to the ConfigPanel, if applicable. Null or string.empty will be passed if not.</param>
        /// <exception cref="System.ObjectDisposedException">The object has been disposed.</exception>
        public override void Initialize(RuleTask task, Settings settings, string driveLetter)
        {
            // Each interface entry point refuses to work on a disposed panel, because the controls
            // it reads would no longer be valid.
            if (this.IsDisposed)
                throw new ObjectDisposedException("Object Disposed");

            // The settings are kept so SerializeSettings can copy their XML file as the base of
            // the new settings. If null, SerializeSettings starts from an empty file instead.
            mInitialSettings = settings;
            // A null or empty drive letter leaves the left folder blank. Otherwise the drive
            // letter prefills the left box, and the description label changes only if that path
            // exists as a directory.
            if (driveLetter != null && driveLetter != string.Empty)
            {
                mLeftFolderTextBox.Text = driveLetter;
                SetLeftFolderText(driveLetter);
            }
        }

        /// <summary>
        /// Validates the current settings in the panel.
        /// </summary>
        /// <param name="ruleConfig">The rule configuration to fill in.</param>
        /// <returns>True if the settings are valid, false if the user should remain in the configuration panel.</returns>
        public bool ValidateSettings(string instanceID, string instanceName, Hashtable
			ruleConfig)
        {
            // The resource manager is created again here, and the MessageBox calls below and
            // IsSubFolder use this new instance.
            resourcesFormStrings = new ResourceManager("Gartelix.Server.Providers.FormStrings", Assembly.GetExecutingAssembly());

            bool bIsValid = false;

            // Emptiness is checked first, so an empty box shows the no-folder message rather than
            // an invalid-folder message.
            if (mLeftFolderTextBox.Text.Length < 1 || mRightFolderTextBox.Text.Length < 1)
            {
                MessageBox.Show(this, resourcesFormStrings.GetString("NoFolderMsg.Text"),
                    resourcesFormStrings.GetString("NoFolderCaption.Text"), MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                bIsValid = false;
            }
            else if (Directory.Exists(mLeftFolderTextBox.Text))
            {
                // The right folder is checked only after the left one exists. When both are
                // missing, only the left-folder message appears.
                if (Directory.Exists(mRightFolderTextBox.Text))
                {
                    // The texts are compared ignoring case, so "C:\Data" and "c:\data" are
                    // rejected as the same folder.
                    if (String.Compare(mLeftFolderTextBox.Text, mRightFolderTextBox.Text, true) == 0)
                    {
                        MessageBox.Show(this, resourcesFormStrings.GetString("SameFolderMsg.Text"),
                            resourcesFormStrings.GetString("SameFolderCaption.Text"), MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                        bIsValid = false;
                    }
                    else if (IsSubFolder(mLeftFolderTextBox.Text, mRightFolderTextBox.Text))
                    {
                        // IsSubFolder has already shown its own message naming both folders, so
                        // none is shown here.
                        bIsValid = false;
                    }
                    else
                    {
                        // Make sure neither folder is on a CD or DVD drive.   
                        MDriveInfo mDriveInfoRight = new MDriveInfo(mLeftFolderTextBox.Text);
                        // Each path gets its own MDriveInfo, and a CD or DVD type on either side
                        // fails validation with one shared message.
                        MDriveInfo mDriveInfoLeft = new MDriveInfo(mRightFolderTextBox.Text);

                        if (mDriveInfoLeft.DriveType == MDriveInfo.DeviceType.CD || mDriveInfoRight.DriveType == MDriveInfo.DeviceType.CD)
                        {
                            MessageBox.Show(this, resourcesFormStrings.GetString("CDDVDMsg.Text"),
                                resourcesFormStrings.GetString("CDDVDCaption.Text"), MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                            
                            bIsValid = false;
                        }
                        else
                        {
                            // Validation succeeds only when both folders exist, differ, neither
                            // contains the other, and neither is on a CD or DVD drive.
                            bIsValid = true;
                        }
                    }   
                }
                else
                {
                    MessageBox.Show(this, resourcesFormStrings.GetString("InvalidFolderMsgRight.Text"), 
                        resourcesFormStrings.GetString("InvalidFolderCaption.Text"), MessageBoxButtons.OK, MessageBoxIcon.Exclamation);

                    bIsValid = false;
                }
            }
            else
            {
                MessageBox.Show(this, resourcesFormStrings.GetString("InvalidFolderMsgLeft.Text"), 
                    resourcesFormStrings.GetString("InvalidFolderCaption.Text"), MessageBoxButtons.OK, MessageBoxIcon.Exclamation);

                bIsValid = false;
            }

            // Rules and paths are written only after a successful check, so a failed validation
            // leaves ruleConfig and the recorded paths as they were.
            if (bIsValid)
            {
                try
                {
                    // Set Folder on return.
                    mLeftDirectory = mLeftFolderTextBox.Text.ToString();
                    // These copies are what SerializeSettings later turns into destination and UNC
                    // settings.
                    mRightDirectory = mRightFolderTextBox.Text.ToString();

                    StringBuilder builder = new StringBuilder();
                    // The rules table key is the provider name followed by "_rules". For example,
                    // a provider_name of "filecopy" gives "filecopy_rules", and a missing name
                    // gives "_rules".
                    builder.AppendFormat("{0}_rules", (string)ruleConfig["provider_name"]);

                    // The cast yields null when the key is absent. In that case only an error is
                    // logged, and the drive types below are not updated.
                    ProcessingRules rules = (ProcessingRules)ruleConfig[builder.ToString()];

                    // Save off settings
                    if (rules != null)
                    {

                        // Clear all rules
                        rules.Clear();
                        // The table is emptied and its changes accepted before the two folder
                        // rules are added. This keeps rules from an earlier validation of the same
                        // job from remaining next to the new ones.
                        rules.AcceptChanges();

                        // Left Folder 
                        ProcessingRulesHelper.AddRuleWithFilters(rules,
                            new Guid("469CBA5B-2410-4582-8E72-CBAC8269483E"),
                            true, false, "sync", "Left Folder", "Include",
                            new Guid(instanceID),
                            new PathSpec(mLeftFolderTextBox.Text, true,
                            // Friendly path
                            "Left Folder"));

                        // Right Folder 
                        ProcessingRulesHelper.AddRuleWithFilters(rules,
                            new Guid("8149A463-37C3-40A0-9A97-4C0803913CAC"),
                            true, false, "sync", "Right Folder", "Include",
                            new Guid(instanceID),
                            new PathSpec(mRightFolderTextBox.Text, true,
                            // Friendly path
                            "Right Folder"));

                        // Save off path
                        ruleConfig["LeftFolder"] = mLeftFolderTextBox.Text.ToString();
                        // The raw folder texts are also stored under "LeftFolder" and
                        // "RightFolder" for code that reads ruleConfig after the wizard.
                        // CommitConfiguration sets the same keys again.
                        ruleConfig["RightFolder"] = mRightFolderTextBox.Text.ToString();

                        // Set Drive Types
                        mLeftDriveType = DriveImageHelper.Instance.GetDriveType(mLeftFolderTextBox.Text.ToString());
                        // Drive types are recorded here so SerializeSettings can tell a remote
                        // folder from a local one without querying the drive again.
                        mRightDriveType = DriveImageHelper.Instance.GetDriveType(mRightFolderTextBox.Text.ToString());
                    }
                    else
                    {
                        // A missing rules table does not fail validation. The method still returns
                        // true after logging.
                        DBG.ERROR("### FileCopySyncProviderConfigPanel::ValidateSettings() - Invalid rules");					
                    }

                    // "configured_rules" always points at the same entry as the provider's rules
                    // key, even when that entry is null.
                    ruleConfig["configured_rules"] = (ProcessingRules)ruleConfig[builder.ToString()];
                }
                catch (Exception ex)
                {
                    DBG.ERROR(ex.ToString());
                    // Any error while writing rules is logged and rethrown, so the caller sees an
                    // exception rather than a false return.
                    throw;
                }
            }

            // Returning false keeps the user on this panel, and every false path has already shown
            // a message box explaining why.
            return bIsValid;
        }


        /// <summary>
        /// Checks if the specificed folder is a subfolder of the other.
        /// </summary>
        /// <param name="folder1">Path to Source Folder</param>
        /// <param name="folder2">Path to Destination Folder</param>
        /// <returns>True if one folder is within the other. False if not.</returns>
        private bool IsSubFolder(string folder1, string folder2)
        {
            // Returns true only when the shorter path contains the longer one, and it shows the
            // subfolder message itself in that case.
            bool bIsSubFolder = false;                        
            int lenFolder1 = folder1.Length;
            int lenFolder2 = folder2.Length;

            // The longer path is tested as a possible child of the shorter one. For example,
            // folder1 "C:\Data" (7 characters) and folder2 "C:\Data\Sub" (11) give
            // PathContainsPath("C:\Data", "C:\Data\Sub").
            if (lenFolder2 > lenFolder1)
            {
                // How containment is decided is left to PathSpec.PathContainsPath. The length
                // check only chooses which path is passed as the parent.
                bIsSubFolder = PathSpec.PathContainsPath(folder1, folder2);

                if (bIsSubFolder)
                {
                    // Format arguments are the inner folder, then the outer folder, then a line
                    // break. The resource string is expected to use {0}, {1} and {2} in that
                    // sense.
                    string strSubFolderErrorMsg = string.Format(resourcesFormStrings.GetString("SubFolderMsg.Text"), folder2, folder1, "\r\n");
                    MessageBox.Show(this, strSubFolderErrorMsg, 
                        resourcesFormStrings.GetString("SubFolderCaption.Text"), MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                }
            }
            else if (lenFolder1 > lenFolder2)
            {
                // This is the mirror case where the left folder is the longer one and so the
                // possible child.
                bIsSubFolder = PathSpec.PathContainsPath(folder2, folder1);

                if (bIsSubFolder)
                {
                    // The inner and outer arguments are swapped compared to the first branch, so
                    // the message still names the child first.
                    string strSubFolderErrorMsg = string.Format(resourcesFormStrings.GetString("SubFolderMsg.Text"), folder1, folder2, "\r\n"); 
                    MessageBox.Show(this, strSubFolderErrorMsg,
                        resourcesFormStrings.GetString("SubFolderCaption.Text"), MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                }
            }

            // Paths of equal length skip both branches and count as not nested. Same-text paths
            // have already been rejected by ValidateSettings before this is called.
            return bIsSubFolder;
        }

        /// <summary>
        /// Serializes the settings currently in the panel to a Settings object.
        /// </summary>
        /// <returns>A Settings object containing the serialized configuration settings.</returns>
        /// <exception cref="System.ObjectDisposedException">The object has been disposed.</exception>
        public Settings SerializeSettings()
        {
            // The returned Settings is backed by a new temporary file, and this method does not
            // remove that file afterward.
            if (this.IsDisposed)
                throw new ObjectDisposedException("Object Disposed");

            // GetTempFileName creates an empty file with a unique name. That gives a private path
            // to write to without touching the initial settings file.
            string path = Path.GetTempFileName();
            // With no initial settings, the empty temp file is deleted so Settings starts from a
            // missing file rather than a zero-byte one.
            if (mInitialSettings == null)
            {
                File.Delete(path);
            }
            else
            {
                // The initial settings file is copied over the temp file, so every section already
                // in it carries over and the values below are added or replaced.
                File.Copy(mInitialSettings.XMLFileName, path, true);
            }

            Settings settings = new Settings(String.Empty, path);

            // The user token entry in the Instance section is written with a null value.
            settings.SaveSettingStr("Instance", "usertoken", null);

            // Drive types are stored as their integer enum values. They stay Unknown unless
            // ValidateSettings recorded them.
            settings.SaveSettingInt("Instance", "LeftDriveType", (int)mLeftDriveType);
            settings.SaveSettingInt("Instance", "RightDriveType", (int)mRightDriveType);

            // The client configuration decides whether the copy goes through the net source. A
            // missing setting defaults to the "False" string.
            string useProxy = ConfigManager.Instance.GetSettingStr(ConfigManager.ConfigFile.Client, "Behavior",
                    "EnableNetSource", bool.FalseString);

            // The comparison is an exact, case-sensitive match with "True". Any other spelling
            // takes the direct branch.
            if (useProxy == bool.TrueString)
            {
                // In the proxy case only the proxy flag is written, and no destination, UNC path
                // or snapshot flag is added.
                settings.SaveSettingStr("ProviderSettings", "proxy_filecopy", bool.TrueString);
            }
            else
            {

                // Left Folder
                if (mLeftDriveType == MDriveType.Remote)
                {
                    DBG.INFO("FileCopySyncProviderConfigPanel::SerializeSettings() - Left Folder is a remote volume.");

                    // A remote left folder given as a mapped drive is converted to UNC form. A
                    // left path that is already UNC writes nothing here.
                    if (!NetHelper.IsUNC(mLeftDirectory))
                    {
                        string mappedPath = NetHelper.ConvertMappedDriveToUNCPath(mLeftDirectory);

                        if (mappedPath != null)
                        {
                            // Save the UNC path off.
                            if (NetHelper.IsUNC(mappedPath))
                            {
                                // The UNC path is saved only when conversion returns a non-null
                                // value that is itself UNC. Otherwise the left folder gets no UNC
                                // setting.
                                settings.SaveSettingStr("ProviderSettings", "UNCLeftDirectory", mappedPath);
                            }
                        }
                    }
                }
                else
                {
                    DBG.INFO("FileCopySyncProviderConfigPanel::SerializeSettings() - Left Folder is a local volume.");
                }

                // Right Folder Dest.
                if (mRightDriveType == MDriveType.Remote)
                {
                    DBG.INFO("FileCopySyncProviderConfigPanel::SerializeSettings() - Right Folder Destination is a remote volume.");

                    // Is it already a UNC
                    if (NetHelper.IsUNC(mRightDirectory))
                    {
                        // A remote right folder already in UNC form is used directly as the
                        // destination.
                        settings.SaveSettingStr("ProviderSettings", "dest", mRightDirectory);
                    }
                    else
                    {
                        // A mapped right drive is converted first. If conversion returns null or a
                        // non-UNC path, no "dest" value is written for a remote right folder.
                        string mappedPath = NetHelper.ConvertMappedDriveToUNCPath(mRightDirectory);

                        if (mappedPath != null)
                        {
                            // Save the UNC path off.
                            if (NetHelper.IsUNC(mappedPath))
                            {
                                settings.SaveSettingStr("ProviderSettings", "UNCRightDirectory", mappedPath);
                                // After a successful conversion, the UNC form is written both as
                                // the right UNC path and as the destination.
                                settings.SaveSettingStr("ProviderSettings", "dest", mappedPath);
                            }
                        }
                    }
                }
                else
                {
                    DBG.INFO("FileCopySyncProviderConfigPanel::SerializeSettings() - Right Folder is a local volume.");
                    
                    // For any drive type other than Remote, including Unknown, the right folder
                    // text is written as the destination unchanged.
                    settings.SaveSettingStr("ProviderSettings", "dest", mRightDirectory);
                }

                // These two flags are written on the direct path only, after the folder settings.
                settings.SaveSettingStr("ProviderSettings", "proxy_filecopy", bool.FalseString);
                settings.SaveSettingStr("ProviderSettings", "SnapshotDbIsOK", bool.TrueString);
            }

            // The caller is expected to pass this object to ValidateConfiguration and
            // CommitConfiguration.
            return settings;
        }

        /// <summary>
        /// Commits the configuration settings from the panel using the passed in RuleTask.
        /// </summary>
        /// <param name="settings">The settings to commit.</param>
        /// <param name="task">The Task name to commit the settings to.</param>
        /// <returns>True on success, false on fail.</returns>
        /// <exception cref="System.ObjectDisposedException">The object has been disposed.</exception>
        public override bool CommitConfiguration(Settings settings, RuleTask task)
        {
            if (this.IsDisposed)
                throw new ObjectDisposedException("Object Disposed");

            bool bResult = true;

            try
            {
                // The hashtable is built fresh from the given settings rather than reusing the one
                // filled by ValidateSettings.
                Hashtable ruleConfig = new Hashtable();

                // Each row of the ProviderSettings section is a key in column 0 and its value in
                // column 1. A null result adds nothing.
                string[,] settingsValues = settings.GetSettingAll("ProviderSettings");
                
                if (settingsValues != null)
                {
                    for (int i = 0; i < settingsValues.GetLength(0); i++)
                    {
                        // Assigning by index means a repeated key keeps the value from the last
                        // row.
                        ruleConfig[settingsValues[i, 0]] = settingsValues[i, 1];
                    }   
                }
                
                // The current text box values override any LeftFolder or RightFolder entry that
                // came from the settings.
                ruleConfig["LeftFolder"] = mLeftFolderTextBox.Text.ToString();
                ruleConfig["RightFolder"] = mRightFolderTextBox.Text.ToString();

                FileCopySyncProvider.CommitConfiguration(ruleConfig);
            }
            catch (Exception ex)
            {
                DBG.ERROR(ex.ToString());
                bResult = false;
                // Errors are logged and rethrown, so a failure reaches the caller as an exception.
                throw;
            }

            return bResult;
        }

        /// <summary>
        /// Validates the specified configuration object.  This is called after SerializeSettings has been called.
        /// </summary>
        /// <param name="settings">The configuration to test.</param>
        /// <returns>The space information object.</returns>
        /// <exception cref="System.ObjectDisposedException">The object has been disposed.</exception>
        public SpaceInfo ValidateConfiguration(Settings settings)
        {
            if (this.IsDisposed)
                throw new ObjectDisposedException("Object Disposed");

            try
            {
                // Checking the configuration amounts to computing its space information. Failures
                // are logged and passed on to the caller.
                return GetSpaceInformation(settings);
            }
            catch (Exception ex)
            {
                DBG.ERROR(ex.ToString());
                throw;
            }
        }

        /// <summary>
        /// Gets the space available for the configuration.
        /// </summary>
        /// <param name="config">The settings.</param>
        /// <returns>The space information.</returns>
        /// <exception cref="System.ObjectDisposedException">The object has been disposed.</exception>
        public SpaceInfo GetSpaceInformation(Settings config)
        {
            if (this.IsDisposed)
                throw new ObjectDisposedException("Object Disposed");

            // The space calculation itself is done by the provider from the given settings.
            return FileCopySyncProvider.GetSpaceInformation(config);
        }

		#endregion

		#region Private Methods

        /// <summary>
        /// Show Browse Dialog to select a left folder.
        /// </summary>
        private void ShowLeftBrowse()
        {
            // The dialog is rooted at the desktop and starts from the current text box path, so
            // reopening it returns to the last choice.
            mFolderBrowserDialog.RootFolder = System.Environment.SpecialFolder.Desktop;

            if (mLeftFolderTextBox.Text != null)
            {
                mFolderBrowserDialog.SelectedPath = mLeftFolderTextBox.Text;
            }

            try
            {
                // The dialog call is wrapped because showing it can raise a structured exception,
                // which is handled separately below.
                DialogResult dialogResult = mFolderBrowserDialog.ShowDialog();

                if (dialogResult == DialogResult.OK)
                {
                    // The text box takes the chosen path even on a CD or DVD drive. Rejecting it
                    // is left to ValidateSettings, and only the label warns here.
                    mLeftFolderTextBox.Text = mFolderBrowserDialog.SelectedPath;
                    MDriveInfo mDriveInfo = new MDriveInfo(mFolderBrowserDialog.SelectedPath);
                    if (mDriveInfo.DriveType == MDriveInfo.DeviceType.CD)
                    {
                        // A CD or DVD choice turns the description red and wraps the drive info in
                        // the localized "not supported" format.
                        mLeftDescriptionLabel.ForeColor = System.Drawing.Color.Red;
						mLeftDescriptionLabel.Text = string.Format(
							resourcesFormStrings.GetString("NotSupported.Text"),
							GetDriveInfo(mFolderBrowserDialog.SelectedPath));
                    }
                    else
                    {
                        // The label color is reset, because an earlier CD choice may have left it
                        // red.
                        mLeftDescriptionLabel.ForeColor = System.Drawing.SystemColors.ControlText;
                        mLeftDescriptionLabel.Text = GetDriveInfo(mFolderBrowserDialog.SelectedPath);

                        mLeftFolderSelectType = FolderSelectType.MyDocs;
                        // SetLeftFolderText replaces the label set just above with the drive info,
                        // a blank line and the path, but only when the path exists as a directory.
                        SetLeftFolderText(mFolderBrowserDialog.SelectedPath);
                    }
                }
            }
            catch (System.Runtime.InteropServices.SEHException ex)
            {
                // Catching error when virtual box folder set to Parallels Shared Folder which crashes on 64 bit machines.
                DBG.ERROR("FileCopySyncProviderConfigPanel::ShowLeftBrowser - " + ex.ToString());
                // When the dialog fails with a structured exception, the user gets a branded
                // message box with a link label in place of the folder choice.
                string strHere = resourcesFormStrings.GetString("Here.Text");
                string strLink = "http://support.microsoft.com/kb/941132";
                string strCompany = Galvilix.Utility.Branding.Instance.GetName(Galvilix.Utility.Branding.NameType.CompanyLong);

				MessageBoxWithLinkLabel messageBoxWithLink = new MessageBoxWithLinkLabel(
					resourcesFormStrings.GetString("InstallHotFixTitle.Text"),
					string.Format(resourcesFormStrings.GetString("InstallHotFix.Text"), strCompany, strHere),
					strHere, strLink, null);
				messageBoxWithLink.ShowDialog();
            }
            catch (Exception ex)
            {
                // Any other error is only logged. The text box and label keep their previous
                // values.
                DBG.ERROR("FileCopySyncProviderConfigPanel::ShowLeftBrowser - " + ex.ToString());
            }
        }

        /// <summary>
        /// Show Browse Dialog to select a right folder.
        /// </summary>
        private void ShowRightBrowse()
        {
            mFolderBrowserDialog.RootFolder = System.Environment.SpecialFolder.Desktop;

            if (mRightFolderTextBox.Text != null)
            {
                mFolderBrowserDialog.SelectedPath = mRightFolderTextBox.Text;
            }

            try
            {
                DialogResult dialogResult = mFolderBrowserDialog.ShowDialog();

                if (dialogResult == DialogResult.OK)
                {
                    // The right side follows the same flow as the left but never calls
                    // SetLeftFolderText, so its label shows only the drive info without the path.
                    mRightFolderTextBox.Text = mFolderBrowserDialog.SelectedPath;
                    MDriveInfo mDriveInfo = new MDriveInfo(mFolderBrowserDialog.SelectedPath);
                    // As on the left, a CD or DVD folder still fills the text box and is only
                    // flagged in red here.
                    if (mDriveInfo.DriveType == MDriveInfo.DeviceType.CD)
                    {
                        mRightDescriptionLabel.ForeColor = System.Drawing.Color.Red;
						mRightDescriptionLabel.Text = string.Format(
							resourcesFormStrings.GetString("NotSupported.Text"),
							GetDriveInfo(mFolderBrowserDialog.SelectedPath));
                    }
                    else
                    {
                        mRightDescriptionLabel.ForeColor = System.Drawing.SystemColors.ControlText;
                        mRightDescriptionLabel.Text = GetDriveInfo(mFolderBrowserDialog.SelectedPath);
                    }
                }
            }
            catch (System.Runtime.InteropServices.SEHException ex) 
            {
                // Catching error when virtual box folder set to Parallels Shared Folder which crashes on 64 bit machines.
                DBG.ERROR("FileCopySyncProviderConfigPanel::ShowRightBrowser - " + ex.ToString());
                // This is the same branded message box with link as in ShowLeftBrowse, shown when
                // the dialog raises a structured exception.
                string strHere = resourcesFormStrings.GetString("Here.Text");
                string strLink = "http://support.microsoft.com/kb/941132";
                string strCompany = Galvilix.Utility.Branding.Instance.GetName(Galvilix.Utility.Branding.NameType.CompanyLong);

				MessageBoxWithLinkLabel messageBoxWithLink = new MessageBoxWithLinkLabel(
					resourcesFormStrings.GetString("InstallHotFixTitle.Text"),
					string.Format(resourcesFormStrings.GetString("InstallHotFix.Text"), strCompany, strHere),
					strHere, strLink, null);
				messageBoxWithLink.ShowDialog();
            }
            catch (Exception ex)
            {
                // Other errors are logged and leave the right folder unchanged.
                DBG.ERROR("FileCopySyncProviderConfigPanel::ShowRightBrowser - " + ex.ToString());
            }
        }
        
        /// <summary>
        /// Get drive info.
        /// </summary>
        /// <param name="path">Pass in path to get NTFS, Something Free, Something Free Space.</param>
        /// <returns>The volume type (NTFS), plus the free space if there is space.</returns>
        private string GetDriveInfo(string path)
        {
            // Builds "<type label> (<size> <free text>)" from the drive of the given path. When
            // free space is 0, the part in parentheses is replaced by an empty string and a
            // trailing space remains.
            MDriveInfo mDriveInfo = new MDriveInfo(path);
            
            StringBuilder builder = new StringBuilder();

            // Set Drive Info
            builder.AppendFormat(
                // Output format
                "{0} {1}",
                // Drive type label
                mDriveInfo.GetDriveTypeLabel(mDriveInfo.DriveType),
                // Check free space amount
                mDriveInfo.FreeSpace == 0 ? "" : 
                    "(" + Galvilix.Utility.Formatter.Instance.BytesToKBMBGB(mDriveInfo.FreeSpace) + " " + resourcesFormStrings.GetString("Free.Text") + ")");

            // The result is used as label text on both sides and is inserted into the "not
            // supported" message for CD or DVD drives.
            return builder.ToString();
        }

        /// <summary>
        /// Hides the Options Panel
        /// </summary>
        public void HideOptionsPanel()
        {

        }

        /// <summary>
        /// Set text boxes accordingly for the Left Folder
        /// </summary>
        /// <param name="path">Path to left folder.</param>
        private void SetLeftFolderText(string path)
        {
            // A null, empty or nonexistent path leaves the label as it was, and the text box is
            // not touched here.
            if (path != null && path != string.Empty && Directory.Exists(path))
            {
                // The label shows the drive info, a blank line, then the full path. The hover
                // tooltip exists so this longer text can be read in full.
                mLeftDescriptionLabel.Text = string.Format(
                    "{0}\r\n\r\n{1}",
                    GetDriveInfo(path),
                    path);
            }
        }
		#endregion

		#region Private Event Handlers

        /// <summary>
        /// Handles the Click event of the mMyDocumentButtonItem control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="T:System.EventArgs"/> instance containing the event data.</param>
        private void mMyDocumentButtonItem_Click(object sender, EventArgs e)
        {
            // Each quick-select handler resolves a special-folder token, fills the left box and
            // label, and records the folder kind and its GUID string.
            string strPath = SpecialPaths.GetSpecialPath("[Personal]");
            mLeftFolderTextBox.Text = strPath;
            SetLeftFolderText(strPath);
            mLeftFolderSelectType = FolderSelectType.MyDocs;
            mLeftSelectType = "00000000-0000-0000-0000-000000000000";
        }

        /// <summary>
        /// Handles the Click event of the mMyPicturesButtonItem control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="T:System.EventArgs"/> instance containing the event data.</param>
        private void mMyPicturesButtonItem_Click(object sender, EventArgs e)
        {
            // The pictures entry sets the MyPhotos kind along with its own GUID string.
            string strPath = SpecialPaths.GetSpecialPath("[MyPictures]");
            mLeftFolderTextBox.Text = strPath;
            SetLeftFolderText(strPath);
            mLeftFolderSelectType = FolderSelectType.MyPhotos;
            mLeftSelectType = "5DE283E7-7E31-4c19-800A-0EDF9CEE3664";
        }

        /// <summary>
        /// Handles the Click event of the mMyMusicButtonItem control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="T:System.EventArgs"/> instance containing the event data.</param>
        private void mMyMusicButtonItem_Click(object sender, EventArgs e)
        {
            // The music entry follows the same steps with the MyMusic token and kind.
            string strPath = SpecialPaths.GetSpecialPath("[MyMusic]");
            mLeftFolderTextBox.Text = strPath;
            SetLeftFolderText(strPath);
            mLeftFolderSelectType = FolderSelectType.MyMusic;
            mLeftSelectType = "891FD160-92B3-4c13-BCDB-6688053906FF";
        }

        /// <summary>
        /// Handles the Click event of the mMyVideoButtonItem control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="T:System.EventArgs"/> instance containing the event data.</param>
        private void mMyVideoButtonItem_Click(object sender, EventArgs e)
        {
            // This is the entry that the constructor hides on OS version 5.0 through 5.2.
            string strPath = SpecialPaths.GetSpecialPath("[MyVideo]");
            mLeftFolderTextBox.Text = strPath;
            SetLeftFolderText(strPath);
            mLeftFolderSelectType = FolderSelectType.MyVideo;
            mLeftSelectType = "631E23D7-B381-44d5-8201-4204FE508CF3";
        }

        /// <summary>
        /// Handles the Click event of the mOutlookButtonItem control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="T:System.EventArgs"/> instance containing the event data.</param>
        private void mOutlookButtonItem_Click(object sender, EventArgs e)
        {
            if (OLUtility.IsOutlookInstalled())
            {
                string strPath = SpecialPaths.GetSpecialPath("[OutlookFolder]");
                mLeftFolderTextBox.Text = strPath;
                SetLeftFolderText(strPath);
                mLeftFolderSelectType = FolderSelectType.Outlook;
                mLeftSelectType = "73C40A35-1431-4A67-9A6A-177EE099444F";
            }
        }

        /// <summary>
        /// Handles the Click event of the mMyBrowseButtonItem control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="T:System.EventArgs"/> instance containing the event data.</param>
        private void mMyBrowseButtonItem_Click(object sender, EventArgs e)
        {
            // The browse entry in the left drop-down opens the shared folder dialog for the left
            // side.
            ShowLeftBrowse();
        }

        /// <summary>
        /// Handles the Click event of the mRightQuickSelectButtonX1 control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="T:System.EventArgs"/> instance containing the event data.</param>
        private void mRightQuickSelectButtonX1_Click(object sender, EventArgs e)
        {
            // The right button has no drop-down, so a click goes straight to the folder browser.
            ShowRightBrowse();
        }

        private void mLeftDescriptionLabel_MouseHover(object sender, EventArgs e)
        {
            // The tooltip is set again on every hover so it always shows the current label text,
            // including a path that does not fit the label.
            fileCopySyncProviderToolTip.SetToolTip(this.mLeftDescriptionLabel, mLeftDescriptionLabel.Text);
        }
        #endregion

        #region Color Branding Support
        /// <summary>
        /// Set up the gradient colors for the buttons.
        /// </summary>
        private void DoBranding()
        {
            // Reads branding values, falls back to fixed colors when a value is Empty, then builds
            // the button color table from the fields.
            Galvilix.Utility.Branding branding = Galvilix.Utility.Branding.Instance;
            branding.SetFont(this);
            
            // Setup gradient colors if they are provided.
            mGradientAngle = branding.GetValue(Galvilix.Utility.Branding.ColorType.GradientAngle, 50);

            // Normal state background falls back to light gray into white.
            mBackColor1 = branding.GetColor(Galvilix.Utility.Branding.ColorType.BackColor1);
            if (mBackColor1 == Color.Empty)
                mBackColor1 = Color.FromArgb(192, 192, 192);

            mBackColor2 = branding.GetColor(Galvilix.Utility.Branding.ColorType.BackColor2);
            if (mBackColor2 == Color.Empty)
                mBackColor2 = Color.White;

            mMenuTextColor = branding.GetColor(Galvilix.Utility.Branding.ColorType.TextColor);
            if (mMenuTextColor == Color.Empty)
                mMenuTextColor = Color.Black;

            // Hover, pressed and expanded states fall back to a light steel blue into white.
            mHotColor1 = branding.GetColor(Galvilix.Utility.Branding.ColorType.GradientColor1);
            if (mHotColor1 == Color.Empty)
                mHotColor1 = Color.FromArgb(176, 196, 222);

            mHotColor2 = branding.GetColor(Galvilix.Utility.Branding.ColorType.GradientColor2);
            if (mHotColor2 == Color.Empty)
                mHotColor2 = Color.White;

            mMenuHotTextColor = branding.GetColor(Galvilix.Utility.Branding.ColorType.GradientTextColor);
            if (mMenuHotTextColor == Color.Empty)
                mMenuHotTextColor = Color.Black;

            // This must come after the fields above are set, because the color table copies their
            // values when it is built.
            SetCustomColors();
        }

        /// <summary>
        /// Set the custom Colors for the Buttons.
        /// </summary>
        private void SetCustomColors()
        {
            // The color table must be registered (only required once per application domain)
            DevComponents.DotNetBar.Rendering.Office2007ButtonItemColorTable colors = new DevComponents.DotNetBar.Rendering.Office2007ButtonItemColorTable();

            // The color table must be given a name
            colors.Name = "CustomMenuColors";

            // Color Set for standard state
            colors.Default = new DevComponents.DotNetBar.Rendering.Office2007ButtonItemStateColorTable();
            // Start and end are the same color, so the outer border is drawn as one solid color.
            colors.Default.OuterBorder.GradientAngle = mGradientAngle;
            colors.Default.OuterBorder.Start = mBackColor1;
            colors.Default.OuterBorder.End = mBackColor1;
            colors.Default.TopBackground.GradientAngle = mGradientAngle;
            // Reverse colors for certain angles
            if (mGradientAngle == 90)
            {
                // At an angle of exactly 90 the top background runs from the second color to the
                // first, reversing its direction.
                colors.Default.TopBackground.Start = mBackColor2;
                colors.Default.TopBackground.End = mBackColor1;
            }
            else
            {
                colors.Default.TopBackground.Start = mBackColor1;
                colors.Default.TopBackground.End = mBackColor2;
            }
            
            colors.Default.BottomBackground.GradientAngle = mGradientAngle;
            colors.Default.BottomBackground.Start = mBackColor1;
            colors.Default.BottomBackground.End = mBackColor2;
            // The bottom background always runs from the first color to the second, whatever the
            // angle.
            colors.Default.Text = mMenuTextColor;

            // Colors for the mouse hover over state state...
            colors.MouseOver = new DevComponents.DotNetBar.Rendering.Office2007ButtonItemStateColorTable();
            // Hover uses the hot colors and the hot text color in the same layout as the normal
            // state.
            colors.MouseOver.OuterBorder.GradientAngle = mGradientAngle;
            colors.MouseOver.OuterBorder.Start = mHotColor1;
            colors.MouseOver.OuterBorder.End = mHotColor1;
            colors.MouseOver.TopBackground.GradientAngle = mGradientAngle;
            // Reverse colors for certain angles
            if (mGradientAngle == 90)
            {
                colors.MouseOver.TopBackground.Start = mHotColor2;
                colors.MouseOver.TopBackground.End = mHotColor1;
            }
            else
            {
                colors.MouseOver.TopBackground.Start = mHotColor1;
                colors.MouseOver.TopBackground.End = mHotColor2;
            }
            colors.MouseOver.BottomBackground.GradientAngle = mGradientAngle;
            colors.MouseOver.BottomBackground.Start = mHotColor1;
            colors.MouseOver.BottomBackground.End = mHotColor2;
            colors.MouseOver.Text = mMenuHotTextColor;

            // Colors for the mouse pressed over state state...
            colors.Pressed = new DevComponents.DotNetBar.Rendering.Office2007ButtonItemStateColorTable();
            // The pressed state uses the same colors as hover.
            colors.Pressed.OuterBorder.GradientAngle = mGradientAngle;
            colors.Pressed.OuterBorder.Start = mHotColor1;
            colors.Pressed.OuterBorder.End = mHotColor1;
            colors.Pressed.TopBackground.GradientAngle = mGradientAngle;
            // Reverse colors for certain angles
            if (mGradientAngle == 90)
            {
                colors.Pressed.TopBackground.Start = mHotColor2;
                colors.Pressed.TopBackground.End = mHotColor1;
            }
            else
            {
                colors.Pressed.TopBackground.Start = mHotColor1;
                colors.Pressed.TopBackground.End = mHotColor2;
            }
            colors.Pressed.BottomBackground.GradientAngle = mGradientAngle;
            colors.Pressed.BottomBackground.Start = mHotColor1;
            colors.Pressed.BottomBackground.End = mHotColor2;
            colors.Pressed.Text = mMenuHotTextColor;

            // Colors for the expanded state...
            colors.Expanded = new DevComponents.DotNetBar.Rendering.Office2007ButtonItemStateColorTable();
            // The expanded state uses the hot backgrounds but keeps the normal menu text color.
            colors.Expanded.OuterBorder.GradientAngle = mGradientAngle;
            colors.Expanded.OuterBorder.Start = mHotColor1;
            colors.Expanded.OuterBorder.End = mHotColor1;
            colors.Expanded.TopBackground.GradientAngle = mGradientAngle;
            // Reverse colors for certain angles
            if (mGradientAngle == 90)
            {
                colors.Expanded.TopBackground.Start = mHotColor2;
                colors.Expanded.TopBackground.End = mHotColor1;
            }
            else
            {
                colors.Expanded.TopBackground.Start = mHotColor1;
                colors.Expanded.TopBackground.End = mHotColor2;
            }

            colors.Expanded.BottomBackground.GradientAngle = mGradientAngle;
            colors.Expanded.BottomBackground.Start = mHotColor1;
            colors.Expanded.BottomBackground.End = mHotColor2;
            colors.Expanded.Text = mMenuTextColor;


            // If the current style is Office 2007 then place the color table
            // in that renderer
            BaseRenderer r = GlobalManager.Renderer;
            // The table is added only when the global renderer is the Office 2007 renderer. With
            // any other renderer, the "CustomMenuColors" name has no table behind it.
            if (r is Office2007Renderer)
            {
                Office2007Renderer office2007Renderer = r as Office2007Renderer;

                // The table is added only if no table with this name is already registered. A
                // second panel therefore keeps the colors of the first, even if branding changed
                // in between.
                if (!office2007Renderer.ColorTable.ButtonItemColors.Contains(colors.Name))
                {
                    office2007Renderer.ColorTable.ButtonItemColors.Add(colors);
                }
            }
        }
        #endregion
    }
}

/*
 * Sets up, in a single click, a backup of the whole system drive to an external hard drive or
 * network device chosen on this wizard page. On load the page reads the wizard's shared Hashtable
 * from the frame's Tag. It fills the device combo box from the detector stored there and gathers
 * the excluded-file descriptions from a default rules file. Choosing a device writes the
 * preselected provider and target back into that Hashtable. The backup button first logs on to an
 * unreachable network device, then runs DoCommitProc on a thread-pool thread while a modal
 * progress window blocks the UI; DoCommitProc creates the folder, writes provider settings, adds a
 * rule and commits, leaving the outcome in mCommitSuccess for the click handler.
 */
#region using...
using System;
using System.Threading;
using System.Text;
using System.Windows.Forms;
using System.Globalization;
using System.IO;
using System.Collections;
using System.Configuration;
using Microsoft.Windows.Forms.Navigation;
using LinkLabel = System.Windows.Forms.LinkLabel;
using Galvilix.EvriMex;
using Galvilix.EvriMex.Providers;
using Galvilix.EvriMex.UI;
using Galvilix.EvriMex.DataAccess;
using XMLSettings;
using Galvilix.Utility;
using Galvilix.Interop;
using System.Resources;
using System.Reflection;
#endregion
namespace Galvilix.BMU.Configuration
{
	public class OneClickBackup : Page
	{
        /// <summary>
        /// Looks up localized strings for message boxes, the progress text and the fallback backup
        /// folder name.
        /// </summary>
        private ResourceManager resourcesFormStrings = new ResourceManager("Galvilix.BMU.FormStrings", Assembly.GetExecutingAssembly());
        /// <summary>
        /// Built from the "CurrentCulture" app setting with user overrides ignored; the constructor
        /// applies it to the UI thread, while DoCommitProc reads the separate "CurrentUICulture"
        /// key for its own thread.
        /// </summary>
        private CultureInfo ci = new System.Globalization.CultureInfo(
                                                System.Configuration.ConfigurationManager.AppSettings["CurrentCulture"],
                                                false);

        private System.Windows.Forms.Button mBackupAllButton;
        private System.Windows.Forms.CheckBox mDontShowCheckBox;
        private DevComponents.DotNetBar.PanelEx panelEx2;
        private DevComponents.DotNetBar.PanelEx panelEx1;
        private System.Windows.Forms.PictureBox mDestPic;
        private System.Windows.Forms.PictureBox mArrowPic;
        private System.Windows.Forms.PictureBox mComputerPic;
        private System.Windows.Forms.LinkLabel mExludedFilesLinkLabel;
        private System.ComponentModel.BackgroundWorker backgroundWorker1;
        private System.Windows.Forms.Label mDescLabel;
        private LinkLabel mCustomizeBackupLinkLabel;
        private ComboBox mDeviceComboBox;
        private Label mBoldLabel;


        // stored config properties
        private string mProductName = string.Empty;
        private string mCompanyName = string.Empty;
        /// <summary>
        /// Stored with a leading and trailing space so it can drop into sentence templates;
        /// DoBranding may collapse it to a single space.
        /// </summary>
        private string mAbbrCompanyName = string.Empty;
        private string mTechSupportInfo = string.Empty;
        /// <summary>
        /// The wizard's shared state from Frame.Tag, keyed by strings such as "rules", "task" and
        /// "ExternalDeviceInfo"; this page both reads it and writes provider choices into it.
        /// </summary>
        private Hashtable mRuleConfig = null;
        private string mBaseDirectory = string.Empty;
        /// <summary>
        /// Only the leaf folder name, set as a side effect of GetBackupPath; DoCommitProc must call
        /// GetBackupPath before it saves this value as "usermachine" and "provider_instance_name".
        /// </summary>
        private string mBackupDirectory = string.Empty;
        /// <summary>
        /// Descriptions of enabled, visible Exclude rules, built in OneClickBackup_Load and shown
        /// by the excluded-files link.
        /// </summary>
        private string[] mExclusionList = null;
        /// <summary>
        /// Index-aligned with mDeviceComboBox.Items, because the items are added from this array in
        /// order.
        /// </summary>
        private ExternalDeviceProperties[] mExternalDevices = null;
        /// <summary>
        /// The device picked in the combo box; set only by mDeviceComboBox_SelectedIndexChanged.
        /// </summary>
        private ExternalDeviceProperties mExternalDevice = null;
            

        // progress window variables
        private ProgressWindow progressWnd = null;
		/// <summary>
		/// Assigned on the worker thread from the progress window passed to DoCommitProc.
		/// </summary>
		private IProgressCallback progressCallback;

        /// <summary>
        /// Written on the worker thread and read on the UI thread after the progress dialog
        /// returns; starts false, so an aborted commit counts as failure.
        /// </summary>
        private bool mCommitSuccess = false;

        /// <summary>
        /// Aborted in Dispose when it is non-null.
        /// </summary>
        private Thread mGetEligibleFileSizeThread = null;
        /// <summary>
        /// Reduced by the RemoveDirectoryFromTotalSize family by the length of each file they can
        /// read.
        /// </summary>
        private long mEligibleFileSize = 0;
        private string mOriginalFileSizeString = string.Empty;
        /// <summary>
        /// Taken from the "ExternalDeviceInfo" entry of mRuleConfig; used for device lists and
        /// network accessibility checks.
        /// </summary>
        private IDetectExternalDevice mDetectExternalDrive = null;

        /// <summary>
        /// Invoked with BeginInvoke so the commit runs off the UI thread while the progress dialog
        /// is modal.
        /// </summary>
        private DoCommitProcDelegate mDoCommitProcDelegate;
        private delegate void DoCommitProcDelegate(object status);
        private delegate void UpdateCounterDelegate();
        private delegate void UpdateEligibleFileSizeDelegate();

        #region Designer stuff
        /// <summary>
        /// Creates the child controls, applies localized text and layout through
        /// ComponentResourceManager for the current UI culture, and wires the click, link, check
        /// and selection handlers plus the Load handler.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(OneClickBackup));
            this.mBackupAllButton = new System.Windows.Forms.Button();
            this.mDontShowCheckBox = new System.Windows.Forms.CheckBox();
            this.panelEx2 = new DevComponents.DotNetBar.PanelEx();
            this.mBoldLabel = new System.Windows.Forms.Label();
            this.mDeviceComboBox = new System.Windows.Forms.ComboBox();
            this.mCustomizeBackupLinkLabel = new System.Windows.Forms.LinkLabel();
            this.mDescLabel = new System.Windows.Forms.Label();
            this.mExludedFilesLinkLabel = new System.Windows.Forms.LinkLabel();
            this.mDestPic = new System.Windows.Forms.PictureBox();
            this.mArrowPic = new System.Windows.Forms.PictureBox();
            this.mComputerPic = new System.Windows.Forms.PictureBox();
            this.panelEx1 = new DevComponents.DotNetBar.PanelEx();
            this.backgroundWorker1 = new System.ComponentModel.BackgroundWorker();
            this.panelEx2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.mDestPic)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.mArrowPic)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.mComputerPic)).BeginInit();
            this.SuspendLayout();
            // 
            // mBackupAllButton
            // 
            this.mBackupAllButton.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(80)))), ((int)(((byte)(204)))), ((int)(((byte)(0)))));
            this.mBackupAllButton.Cursor = System.Windows.Forms.Cursors.Hand;
            resources.ApplyResources(this.mBackupAllButton, "mBackupAllButton");
            this.mBackupAllButton.ForeColor = System.Drawing.Color.White;
            this.mBackupAllButton.Name = "mBackupAllButton";
            this.mBackupAllButton.UseVisualStyleBackColor = false;
            this.mBackupAllButton.Click += new System.EventHandler(this.mBackupAllButton_Click);
            // 
            // mDontShowCheckBox
            // 
            resources.ApplyResources(this.mDontShowCheckBox, "mDontShowCheckBox");
            this.mDontShowCheckBox.BackColor = System.Drawing.Color.Transparent;
            this.mDontShowCheckBox.Name = "mDontShowCheckBox";
            this.mDontShowCheckBox.UseVisualStyleBackColor = false;
            this.mDontShowCheckBox.CheckedChanged += new System.EventHandler(this.mDontShowCheckBox_CheckedChanged);
            // 
            // panelEx2
            // 
            this.panelEx2.CanvasColor = System.Drawing.SystemColors.Control;
            this.panelEx2.Controls.Add(this.mBoldLabel);
            this.panelEx2.Controls.Add(this.mDeviceComboBox);
            this.panelEx2.Controls.Add(this.mCustomizeBackupLinkLabel);
            this.panelEx2.Controls.Add(this.mDescLabel);
            this.panelEx2.Controls.Add(this.mExludedFilesLinkLabel);
            this.panelEx2.Controls.Add(this.mDestPic);
            this.panelEx2.Controls.Add(this.mArrowPic);
            this.panelEx2.Controls.Add(this.mComputerPic);
            this.panelEx2.Controls.Add(this.mDontShowCheckBox);
            this.panelEx2.Controls.Add(this.mBackupAllButton);
            resources.ApplyResources(this.panelEx2, "panelEx2");
            this.panelEx2.Name = "panelEx2";
            // 
            // 
            // 
            this.panelEx2.Style.Alignment = System.Drawing.StringAlignment.Center;
            this.panelEx2.Style.BackColor1.Color = System.Drawing.Color.White;
            this.panelEx2.Style.BackColor2.Color = System.Drawing.Color.White;
            this.panelEx2.Style.BorderColor.ColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.BarDockedBorder;
            this.panelEx2.Style.CornerType = DevComponents.DotNetBar.eCornerType.Square;
            this.panelEx2.Style.ForeColor.ColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.PanelText;
            this.panelEx2.Style.GradientAngle = 90;
            // 
            // mBoldLabel
            // 
            resources.ApplyResources(this.mBoldLabel, "mBoldLabel");
            this.mBoldLabel.Name = "mBoldLabel";
            // 
            // mDeviceComboBox
            // 
            this.mDeviceComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            resources.ApplyResources(this.mDeviceComboBox, "mDeviceComboBox");
            this.mDeviceComboBox.FormattingEnabled = true;
            this.mDeviceComboBox.Name = "mDeviceComboBox";
            this.mDeviceComboBox.SelectedIndexChanged += new System.EventHandler(this.mDeviceComboBox_SelectedIndexChanged);
            // 
            // mCustomizeBackupLinkLabel
            // 
            resources.ApplyResources(this.mCustomizeBackupLinkLabel, "mCustomizeBackupLinkLabel");
            this.mCustomizeBackupLinkLabel.Name = "mCustomizeBackupLinkLabel";
            this.mCustomizeBackupLinkLabel.TabStop = true;
            this.mCustomizeBackupLinkLabel.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.mCustomizeBackupLinkLabel_LinkClicked);
            // 
            // mDescLabel
            // 
            resources.ApplyResources(this.mDescLabel, "mDescLabel");
            this.mDescLabel.Name = "mDescLabel";
            // 
            // mExludedFilesLinkLabel
            // 
            resources.ApplyResources(this.mExludedFilesLinkLabel, "mExludedFilesLinkLabel");
            this.mExludedFilesLinkLabel.Name = "mExludedFilesLinkLabel";
            this.mExludedFilesLinkLabel.TabStop = true;
            this.mExludedFilesLinkLabel.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLabel1_LinkClicked);
            // 
            // mDestPic
            // 
            this.mDestPic.Image = global::Galvilix.BMU.FormStrings.harddisk_Image;
            resources.ApplyResources(this.mDestPic, "mDestPic");
            this.mDestPic.Name = "mDestPic";
            this.mDestPic.TabStop = false;
            // 
            // mArrowPic
            // 
            this.mArrowPic.Image = global::Galvilix.BMU.FormStrings.arrowicon_right_Image;
            resources.ApplyResources(this.mArrowPic, "mArrowPic");
            this.mArrowPic.Name = "mArrowPic";
            this.mArrowPic.TabStop = false;
            // 
            // mComputerPic
            // 
            this.mComputerPic.Image = global::Galvilix.BMU.FormStrings.computersico_Image;
            resources.ApplyResources(this.mComputerPic, "mComputerPic");
            this.mComputerPic.Name = "mComputerPic";
            this.mComputerPic.TabStop = false;
            // 
            // panelEx1
            // 
            this.panelEx1.CanvasColor = System.Drawing.Color.Transparent;
            resources.ApplyResources(this.panelEx1, "panelEx1");
            this.panelEx1.Name = "panelEx1";
            // 
            // 
            // 
            this.panelEx1.Style.Alignment = System.Drawing.StringAlignment.Center;
            this.panelEx1.Style.BackColor1.Alpha = ((byte)(200));
            this.panelEx1.Style.BackColor1.Color = System.Drawing.Color.Transparent;
            this.panelEx1.Style.BackColor2.Alpha = ((byte)(200));
            this.panelEx1.Style.BackColor2.Color = System.Drawing.Color.Transparent;
            this.panelEx1.Style.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("panelEx1.Style.BackgroundImage")));
            this.panelEx1.Style.BorderColor.ColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.BarDockedBorder;
            this.panelEx1.Style.CornerType = DevComponents.DotNetBar.eCornerType.Square;
            this.panelEx1.Style.ForeColor.ColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.PanelText;
            this.panelEx1.Style.GradientAngle = 90;
            // 
            // OneClickBackup
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
            this.BackColor = System.Drawing.Color.WhiteSmoke;
            this.Controls.Add(this.panelEx1);
            this.Controls.Add(this.panelEx2);
            this.Name = "OneClickBackup";
            this.ScrollBars = System.Windows.Forms.ScrollBars.None;
            resources.ApplyResources(this, "$this");
            this.Load += new System.EventHandler(this.OneClickBackup_Load);
            this.panelEx2.ResumeLayout(false);
            this.panelEx2.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.mDestPic)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.mArrowPic)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.mComputerPic)).EndInit();
            this.ResumeLayout(false);

        }
        /// <summary>
        /// Disposed in Dispose when disposing is true.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        #endregion
        #region Custom code that should appear before IntializeComponent

        public OneClickBackup()
		{
            // Must come before InitializeComponent so ApplyResources loads texts for this culture.
            System.Threading.Thread.CurrentThread.CurrentUICulture = ci;

            // instantiate delegates
            this.mDoCommitProcDelegate = new DoCommitProcDelegate(DoCommitProc);

			// Required for Window Form Designer support
			this.InitializeComponent();

            // Runs after InitializeComponent because it formats the label texts that
            // InitializeComponent loaded from resources.
            DoBranding();
		}
        #endregion
        #region Custom code that should appear after IntializeComponent

        /// <summary>
        /// Applies branding fonts, background and images, and fills the product and company names
        /// into the two label templates.
        /// </summary>
        private void DoBranding()
        {
            Branding branding = Branding.Instance;
            branding.SetFont(this);
            branding.SetWindowBackground(this);
            branding.SetPanelImage(panelEx1);

            // product name
            this.mProductName = branding.GetName(Branding.NameType.ProductName);
            // company name
            this.mCompanyName = branding.GetName(Branding.NameType.CompanyName);
            // abbreviated company name
            this.mAbbrCompanyName = " " + branding.GetName(Branding.NameType.AbbrCompanyName) + " ";
            // One particular abbreviated name is replaced with a single space, so the templates
            // read as if no name were given.
            if (mAbbrCompanyName == " Gartelix ")
            {
                this.mAbbrCompanyName = " ";
            }
            //hotline phone number
            this.mTechSupportInfo = branding.GetName(Branding.URLType.TechSupportInfo);
            
            // bold text at bottom of page
            mBoldLabel.Text = string.Format(mBoldLabel.Text, mAbbrCompanyName);
            // Cleans up after an empty name; with mAbbrCompanyName " ", "the {0} drive" formats to
            // "the   drive" (three spaces), the loop reduces it to "the  drive" and then "the
            // drive", and " ." becomes ".".
            mBoldLabel.Text = mBoldLabel.Text.Replace(" .", ".");
            while (mBoldLabel.Text.Contains("  "))
                mBoldLabel.Text = mBoldLabel.Text.Replace("  ", " ");
            
            // description label
            mDescLabel.Text = string.Format(mDescLabel.Text, mProductName, mAbbrCompanyName);
            mDescLabel.Text = mDescLabel.Text.Replace(" .", ".");
            while (mDescLabel.Text.Contains("  "))
                mDescLabel.Text = mDescLabel.Text.Replace("  ", " ");

            // Default destination image; mDeviceComboBox_SelectedIndexChanged may later swap it
            // for a device-specific one.
            branding.SetImage(mDestPic, Branding.ImageType.DefaultExternalDrive);

            // backup all button
            branding.SetButton(mBackupAllButton);

            // Gives the backup button initial focus so Enter starts the backup.
            this.mBackupAllButton.Select();
        }

        /// <summary>
        /// Makes sure a network target is reachable, runs the commit behind a progress dialog, then
        /// either closes the wizard with OK or warns that the drive is gone.
        /// </summary>
        private void mBackupAllButton_Click(object sender, EventArgs e)
        {
            bool logonAttempted = false;
            // Repeats until the network device is reachable or the user cancels the logon dialog;
            // other device types skip the loop.
            while (mExternalDevice.DeviceType == "NasDevice" && !mExternalDevice.Accessible)
            {
                // A fresh logon dialog is built each pass, using the device's current location.
                NetworkLogon nl = new NetworkLogon(mExternalDevice.Location);
                // Only from the second pass on does the user see that the previous logon did not
                // make the device reachable.
                if (logonAttempted)
                {
                   nl.ShowUnsuccessfulMessage();
                }
                    //show logon dialog until user logs on successfully or cancels
                while (!nl.LoggedOn && !nl.Cancelled)
                {
                     // Reshows the dialog until it reports a logon or a cancel.
                     nl.ShowDialog();
                }

                if (nl.Cancelled)
                {
                    // Cancelling abandons the backup with nothing committed.
                    return;
                }
                else
                {
                    // After a logon the location is refreshed and rechecked; if the device is
                    // still unreachable, Accessible stays false and the outer loop asks again.
                    mExternalDevice.Location = mDetectExternalDrive.GetDeviceAccessibleLocation(mExternalDevice);
                    if (mDetectExternalDrive.IsAccessible(mExternalDevice))
                    {
                        mExternalDevice.Accessible = true;
                    }
                    logonAttempted = true;
                }

            }
            try
            {
                this.progressWnd = new ProgressWindow(Branding.NameType.ProductName);

                // Runs DoCommitProc on a thread-pool thread with the progress window as its status
                // object; ShowDialog then blocks this handler until the window closes.
                this.mDoCommitProcDelegate.BeginInvoke(this.progressWnd, null, null);
                progressWnd.ShowDialog(this);

                // Waits a second before closing the window once more.
                System.Threading.Thread.Sleep(1000);

                this.progressWnd.Close();

            }
            catch
            {
            }

            // did the activity commit successfully?
            if (this.mCommitSuccess)
            {
                // continue to next page
                if (Parent.Parent.Parent is ConfigWizard)
                {

                    // The wizard form sits three parent levels above this page; setting
                    // DialogResult to OK and closing ends the wizard.
                    ConfigWizard wizard = (ConfigWizard)this.Parent.Parent.Parent;
                    wizard.DialogResult = DialogResult.OK; 
                    wizard.Close();
                }
            }
            else
            {
                // For a hard drive, Location[0] is its drive letter; the reconnect message appears
                // only if that letter is no longer among the external drives.
                if (mExternalDevice.DeviceType == "ExternalHardDrive" && !ExternalDriveConnected(mExternalDevice.Location[0]))
                {
                    MessageBox.Show(this, string.Format(resourcesFormStrings.GetString("ReconnectDriveMsg.Text"), mAbbrCompanyName), resourcesFormStrings.GetString("ReconnectDriveCaption.Text"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
        }


        /// <summary>
        /// Reports whether any external drive's name starts with the given letter; the match is
        /// case-sensitive, so 'E' matches "E:\" but 'e' does not.
        /// </summary>
        private bool ExternalDriveConnected(char driveLetter)
        {
            // assume a failure
            bool result = false;

            IEnumerable drives = MDriveInfo.GetExternalDrives();

            foreach (MDriveInfo d in drives)
            {
                // Blank names are skipped so that d.Name[0] cannot fail.
                if (d.Name == null || d.Name.Trim() == string.Empty)
                {
                    continue;
                }

                if (driveLetter.Equals(d.Name[0]))
                {
                    result = true;
                    break;
                }
            }

            return result;
        }

        
        /// <summary>
		/// Gives the process engine something to do on a thread other than the UI thread when Cancel clicked
		/// </summary>
		/// <param name="status">the interface to the host that allows the engine to invoke changes in the host UI</param>
        private void DoCommitProc(object status)
		{
			// Any exception in this block is logged and recorded as a failed commit.
			try
			{
                // Set the current thread's culture to the current one the user selected
                System.Threading.Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo(
                    System.Configuration.ConfigurationManager.AppSettings["CurrentUICulture"]);

                // get resources for this form
                System.Resources.ResourceManager resources = new System.Resources.ResourceManager(
                    "Galvilix.BMU.FormStrings",
                    System.Reflection.Assembly.GetExecutingAssembly());

                // The status object is the ProgressWindow passed from mBackupAllButton_Click.
                progressCallback = status as IProgressCallback;

				// Progress runs 0 to 100 in fixed steps of 25, 50, 75 and, in finally, 100.
				progressCallback.Begin(0,100);
				progressCallback.SetRange(0,100);
                
                progressCallback.SetText(resourcesFormStrings.GetString("Committing.Text"));

                // Takes the first character of the system directory, for example 'C' from
                // "C:\Windows\system32".
                char systemDrive = Environment.SystemDirectory[0];
                
                #region setup configuration values
                // create the backup directory path and config for the drive
                string backupLocation = string.Empty;
                
                // A hard drive's letter becomes a root such as "E:\"; a network device passes its
                // location unchanged. Any other type leaves backupLocation empty, so
                // CreateDirectory throws and the catch records failure.
                if (mExternalDevice.DeviceType == "ExternalHardDrive")
                {
                    string st = Path.DirectorySeparatorChar.ToString();
                    backupLocation = this.GetBackupPath(mExternalDevice.Location[0].ToString() + ":" + st);
                }
                else if (mExternalDevice.DeviceType == "NasDevice")
                {
                     backupLocation = this.GetBackupPath(mExternalDevice.Location);
                }
                if (!Directory.Exists(backupLocation))
                {
                    Directory.CreateDirectory(backupLocation);
                }

                // Leaves the shared rules table in mRuleConfig untouched until the backup folder
                // exists.
                progressCallback.StepTo(25);

                ProviderConfigPanelContainer PCPC = new ProviderConfigPanelContainer();

                // create and load up settings for the wizard
                string tempFile = Path.GetTempFileName();
                // GetTempFileName creates an empty file; deleting it leaves a unique path with no
                // existing file for the settings object.
                File.Delete(tempFile);
                Settings settings = new Settings(string.Empty, tempFile);
                // Provider settings for this backup: destination folder, folder name, security
                // off, revisions disabled with a count of 3, user data folder, user name and a
                // one-click marker.
                settings.SaveSettingStr("ProviderSettings", "dest", backupLocation);
                settings.SaveSettingStr("ProviderSettings", "usermachine", this.mBackupDirectory);
                settings.SaveSettingStr("ProviderSettings", "secure", false.ToString());
                settings.SaveSettingStr("ProviderSettings", "revisions_enabled", false.ToString());
                settings.SaveSettingInt("ProviderSettings", "revisions", 3);
                settings.SaveSettingStr("ProviderSettings", "UserApplicationData", Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData));
                settings.SaveSettingStr("ProviderSettings", "EnvUserName", Environment.UserName);
                settings.SaveSettingStr("ProviderSettings", "IsOneClickBackup", true.ToString());
                settings.SaveSettingStr("Instance", "DCMFolder", true.ToString());
                
                progressCallback.StepTo(50);

                // create an all directories rule

                string[] allFilesExcludeLists = new string[0];
                string[] allFilesIncludeLists = new string[0];
                // A single path spec for the whole system drive, for example "C:", with empty
                // include and exclude lists.
                PathSpec ps = new PathSpec(string.Format("{0}:",systemDrive), true, string.Empty, allFilesIncludeLists, allFilesExcludeLists);
                PathSpec[] paths = new PathSpec[1];
                paths[0] = ps;

                // Adds a Delta rule named after the system drive, with a new GUID, to the rules
                // table held in mRuleConfig["rules"].
                ProcessingRules.ProcessingRuleRow rule = ProcessingRulesHelper.AddRuleWithFilters(
                                                                        (ProcessingRules)mRuleConfig["rules"],
                                                                        Guid.NewGuid(),
                                                                        true,
                                                                        false,
                                                                        ConfigurationManager.AppSettings["RuleType"],
                                                                        string.Format("{0}:",systemDrive),
                                                                        ((ProcessingRulesAction)ProcessingRulesAction.Delta).ToString(),
                                                                        new Guid(),
                                                                        paths);

                // Both keys now refer to the same rules table object.
                mRuleConfig["configured_rules"] = mRuleConfig["rules"];
                mRuleConfig["provider_instance_name"] = this.mBackupDirectory;
                if (mExternalDevice.DeviceType == "ExternalHardDrive")
                {
                    // This GUID string must match the hard-disk provider id used in
                    // OneClickBackup_Load and mDeviceComboBox_SelectedIndexChanged.
                    Guid providerType = new Guid("{52D09E46-4370-4106-87AC-5025ACFF808F}");
                    mRuleConfig["provider_type"]= providerType.ToString();

                    mRuleConfig["provider_name"] = "Galvilix.HardDisk";

                    PCPC.SetProvider(providerType, mRuleConfig);
                    ProcessingRulesHelper.AddDrivesToRule((ProcessingRules)mRuleConfig["rules"],
                                                       providerType.ToString(), false,
                                                       ConfigurationManager.AppSettings["RuleType"]);
                }
                else if (mExternalDevice.DeviceType == "NasDevice")
                {
                    // This GUID string must match the network provider id preselected in
                    // mDeviceComboBox_SelectedIndexChanged.
                    Guid providerType = new Guid("{182D5E33-0D92-48A2-85B4-F1AF3F757E3A}");
                    mRuleConfig["provider_type"]= providerType.ToString();

                    mRuleConfig["provider_name"] = "Galvilix.FileCopy";

                    PCPC.SetProvider(providerType, mRuleConfig);
                    ProcessingRulesHelper.AddDrivesToRule((ProcessingRules)mRuleConfig["rules"],
                                                       providerType.ToString(), false,
                                                       ConfigurationManager.AppSettings["RuleType"]);
                }
                
                // The instance ID is assigned from the rule config and written into the settings
                // before the commit, so the committed settings carry it.
                string instanceID = ConfigLogic.AssignNewInstanceID(this.mRuleConfig);
                mRuleConfig["provider_instance_settings"] = settings;
                settings.SaveSettingStr("ProviderSettings", "InstanceID", instanceID);

                    // The commit result is kept and copied to mCommitSuccess only if the user has
                    // not aborted.
                    bool test = PCPC.CommitConfiguration(settings, (RuleTask)mRuleConfig["task"]);
                #endregion
                #region misc
                progressCallback.StepTo(75);

                // An abort returns before mCommitSuccess is set, so it keeps its prior value;
                // finally still runs.
                if (progressCallback.IsAborting)
                {
                    return;
                }

                this.mCommitSuccess = test;
                #endregion
            }
			catch (Exception ex)
			{
				// Any failure in creating the folder, building settings or committing ends here
				// and is reported as an unsuccessful commit.
				DBG.ERROR("### Confirm::DoCommitProc() - " + ex.ToString());
				this.mCommitSuccess = false;
			}
			finally
			{
					// Runs on success, abort and error alike; the progress window is finished only
					// if the callback was obtained.
					Cursor.Current = Cursors.Default;
                    if (this.progressCallback != null)
                    {
                        // Pauses a second, then completes the progress bar and ends the callback.
                        System.Threading.Thread.Sleep(1000);
                        this.progressCallback.StepTo(100);
                        this.progressCallback.End();
                    }
			}
		}


        /// <summary>
        /// Navigates to the wizard's welcome page, built from the shared Hashtable, then has the
        /// wizard refresh its buttons, hide the searching message and update its title.
        /// </summary>
        private void mCustomizeBackupButton_Click(object sender, EventArgs e)
        {
            Go(ConfigWizard.GetWelcomePage((Hashtable)Frame.Tag));
            if (Parent.Parent.Parent is ConfigWizard)
            {
                ConfigWizard wizard = (ConfigWizard)this.Parent.Parent.Parent;
                wizard.FixupButtons();
                wizard.DisplaySearchingMessage(false);
                wizard.SetPageTitle();
            }
        }
        #endregion

        /// <summary>
        /// Loads the shared wizard state, lists the detected devices and collects the exclusion
        /// descriptions.
        /// </summary>
        private void OneClickBackup_Load(object sender, EventArgs e)
        {
            Branding branding = Branding.Instance;
            
            // Must run before any device selection, since mDeviceComboBox_SelectedIndexChanged
            // writes into this table.
            mRuleConfig = (Hashtable)this.Frame.Tag;
            ExternalDeviceProperties[] deviceData = null;
            
            // select new drives for mDeviceComboBox
            if (this.mRuleConfig["ExternalDeviceInfo"] is IDetectExternalDevice)
            {
                this.mDetectExternalDrive = (IDetectExternalDevice)this.mRuleConfig["ExternalDeviceInfo"];

                // mExternalDevices gets its own call to GetDevicePaths, and the combo items are
                // filled from it in order.
                deviceData = mDetectExternalDrive.GetDevicePaths();
                this.mExternalDevices = mDetectExternalDrive.GetDevicePaths();
                mDeviceComboBox.Items.Clear();
                foreach (ExternalDeviceProperties p in this.mExternalDevices)
                {
                    this.mDeviceComboBox.Items.Add(p);
                }
                if (this.mDeviceComboBox.Items.Count > 0)
                {
                    // Setting the index raises SelectedIndexChanged, which sets mExternalDevice;
                    // with no devices nothing is selected and mExternalDevice keeps its prior
                    // value.
                    this.mDeviceComboBox.SelectedIndex = 0;
                }
            }

            // get the exclusion list from within the DefaultRules.xml file
            ProcessingRules prules = new ProcessingRules();

            
            
            // A rules file named for the hard-disk provider is preferred; if absent, the generic
            // DefaultRules.xml is read.
            StringBuilder sb = new StringBuilder();
            sb.AppendFormat(@"config\{0}.DefaultRules.xml", "Galvilix.HardDisk");
            string defaultRulesFile = ConfigManager.Instance.PathToConfig(sb.ToString());
            if (File.Exists(defaultRulesFile))
            {
                prules.ReadXml(defaultRulesFile);
            }
            else
            {
                prules.ReadXml(ConfigManager.Instance.PathToConfig(@"config\DefaultRules.xml"));
            }
            
            // Adds drive entries for the hard-disk provider id before the rules are scanned.
            ProcessingRulesHelper.AddDrivesToRule(prules, "52D09E46-4370-4106-87AC-5025ACFF808F",
                                               false, ConfigurationManager.AppSettings["RuleType"]);
            ArrayList temp = new ArrayList();

            // Keeps only rules that are enabled, not hidden, and whose action is "Exclude".
            foreach (ProcessingRules.ProcessingRuleRow r in prules.ProcessingRule)
            {
                //if rule is hidden, we move on to the next rule
                if (!r.IsHiddenNull() && r.Hidden)
                    continue;

                if (r.Enabled && r.Action == "Exclude")
                    temp.Add(r.Description);
            }

            // Converts the ArrayList to a typed string array for string.Join in the excluded-files
            // dialog.
            this.mExclusionList = (string[])temp.ToArray(typeof(string));
        }
        
        /// <summary>
        /// Subtracts the size of everything under the SystemRoot folder from mEligibleFileSize.
        /// </summary>
        private void RemoveWindowsDirectoryFromTotalSize()
        {
            string systemRoot = Environment.GetEnvironmentVariable("SystemRoot");
            DirectoryInfo dirInfo = new DirectoryInfo(systemRoot);

            RemoveDirectoryFromTotalSize(dirInfo);
        }

        private void RemoveProgramFilesDirectoryFromTotalSize()
        {
            DirectoryInfo dirinfo = new DirectoryInfo(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles));
            RemoveDirectoryFromTotalSize(dirinfo);

            // A pointer size of 8 means a 64-bit process, so the 32-bit Program Files folder is
            // subtracted as well.
            if (IntPtr.Size == 8)//64-bit OS
            {
                dirinfo = new DirectoryInfo(Shell32.GetSpecialPath(Shell32.CSIDL.PROGRAM_FILESX86));
                RemoveDirectoryFromTotalSize(dirinfo);
            }
        }

        /// <summary>
        /// Walks the tree recursively, subtracting each file's length. Files and subfolders are
        /// listed in separate try blocks, so a folder whose files can't be listed is still
        /// descended, and unreadable entries are skipped.
        /// </summary>
        private void RemoveDirectoryFromTotalSize(DirectoryInfo dir)
        {

            try
            {
                FileInfo[] files = dir.GetFiles();
                foreach (FileInfo fi in files)
                {
                    try
                    {
                        mEligibleFileSize -= fi.Length;
                    }
                    catch
                    { }
                }
            }
            catch
            { }
            try
            {
                DirectoryInfo[] dirs = dir.GetDirectories();
                foreach (DirectoryInfo child in dirs)
                {
                    RemoveDirectoryFromTotalSize(child);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Stores the inverse of the box, so checking it saves "False" for ShowConfigAtStartup.
        /// </summary>
        private void mDontShowCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            ConfigManager.Instance.SaveSettingStr(ConfigManager.ConfigFile.FileFilter, "Setting", "ShowConfigAtStartup", (!mDontShowCheckBox.Checked).ToString());
        }

        
        /// <summary>
        /// Shows the exclusion descriptions between two messages that name the customize link.
        /// </summary>
        private void linkLabel1_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            string text1 = string.Format(resourcesFormStrings.GetString("ExcludedFilesTopMessage.Text"), mCustomizeBackupLinkLabel.Text);
            string text2 = string.Format(resourcesFormStrings.GetString("ExcludedFilesBottomMessage.Text"), mCustomizeBackupLinkLabel.Text);
            // With ["A","B"] the join gives "A\n - B" and the prefix makes " - A\n - B"; an empty
            // list leaves just " - ".
            string extensionsStr = string.Join("\n - ", this.mExclusionList);
            extensionsStr = " - " + extensionsStr;
            string caption = resourcesFormStrings.GetString("FilesNotBackedUpTitle.Text");

            MessageBoxWithLinkLabel dlg = new MessageBoxWithLinkLabel(caption, (text1 + "\n\n" + extensionsStr + "\n\n" + text2), null, null, Branding.Instance.GetImage(Branding.ImageType.BackupIcon));
            dlg.ShowDialog(this);
        }
        /// <summary>
        /// Disposes the designer components, then aborts the size thread if one was created.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            if( disposing && this.components != null )
            {
                this.components.Dispose();
            }

            if (mGetEligibleFileSizeThread != null)
            {
                mGetEligibleFileSizeThread.Abort();
            }
            base.Dispose( disposing );
        }
        /// <summary>
        /// Navigates to the wizard's welcome page, built from the shared Hashtable, then has the
        /// wizard refresh its buttons, hide the searching message and update its title.
        /// </summary>
        private void mCustomizeBackupLinkLabel_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            Go(ConfigWizard.GetWelcomePage((Hashtable)Frame.Tag));
            if (Parent.Parent.Parent is ConfigWizard)
            {
                ConfigWizard wizard = (ConfigWizard)this.Parent.Parent.Parent;
                wizard.FixupButtons();
                wizard.DisplaySearchingMessage(false);
                wizard.SetPageTitle();
            }
        }
        /// <summary>
        /// Records the chosen device and tells the shared wizard state which provider and target to
        /// preselect.
        /// </summary>
        private void mDeviceComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The combo index maps straight into mExternalDevices because the items were added in
            // the same order.
            mExternalDevice = mExternalDevices[(sender as ComboBox).SelectedIndex];
            if (mExternalDevice.DeviceType == "ExternalHardDrive")
            {
                mRuleConfig["preselected_provider"] = "52D09E46-4370-4106-87AC-5025ACFF808F";
                mRuleConfig["configure_drive"] = mExternalDevice.Location;
            }
            else if (mExternalDevice.DeviceType == "NasDevice")
            {
                string st = Path.DirectorySeparatorChar.ToString();
                mRuleConfig["preselected_provider"] = "182D5E33-0D92-48A2-85B4-F1AF3F757E3A";
                if (mExternalDevice.Accessible)
                {
                    mRuleConfig["configure_drive"] = mExternalDevice.Location;
                }
                else
                {
                    // An unreachable network device is named by its friendly name as a UNC root;
                    // "nas1" gives "\\nas1\".
                    mRuleConfig["configure_drive"] = Path.Combine(st + st, mExternalDevice.FriendlyName + st);
                }
            }

            //set the right images for mydrive and passport products
            if (mExternalDevice is WDExternalDeviceProperties)
            {
                Branding branding = Branding.Instance;
                WDExternalDeviceProperties ext = (WDExternalDeviceProperties)mExternalDevice;
                if (ext.WDDeviceType == "MyBook")
                {
                    branding.SetImage(mDestPic, Branding.ImageType.MyBookDrive);
                }
                else if (ext.WDDeviceType == "Passport")
                {
                    branding.SetImage(mDestPic, Branding.ImageType.PassportDrive);
                }
            }
        }

        /// <summary>
        /// Builds a backup folder path under rootPath that does not yet exist and stores its leaf
        /// name in mBackupDirectory.
        /// </summary>
        private string GetBackupPath(string rootPath)
        {
            //in case rootPath is null
            if (rootPath == null)
            {
                rootPath = string.Empty;
            }

            string backupLocation = string.Empty;
            string abbrCompanyName = mAbbrCompanyName.Trim();
            // The branding template is formatted with the trimmed abbreviated name; an empty
            // result selects the user-name folder branch below.
            string backupFolder = string.Format(Branding.Instance.GetValue(Branding.TextType.AbbrCompanyNameLessMDrive), abbrCompanyName);
            //Company name is specified (not OEM version), use Directory/xxBackups
            if (backupFolder != string.Empty)
            {
                backupLocation = Path.Combine(rootPath, backupFolder);
                string backupLocationPostfix = backupLocation;
                int count = 2;
                // Appends a counter from 2 upward until the path is free; if "E:\Backups" exists,
                // "E:\Backups2" is tried, then "E:\Backups3".
                while (Directory.Exists(backupLocation))
                {
                    backupLocation = backupLocationPostfix + count.ToString();
                    count++;
                }
                this.mBackupDirectory = Path.GetFileName(backupLocation);
            }
             //Company name is not specified (OEM version), use Directory/UserName_bfbackup
            else
            {
                // Folder named after the current user plus the localized folder name, with the
                // same numbered suffixes when the name is taken.
                backupFolder = Path.Combine(rootPath, Environment.UserName + "_" + resourcesFormStrings.GetString("OneClickBackupFolderName.Text"));
                backupLocation = backupFolder;
                int count = 2;
                while (Directory.Exists(backupLocation))
                {
                    backupLocation = backupFolder + count.ToString();
                    count++;
                }
                this.mBackupDirectory = Path.GetFileName(backupLocation);
            }

            return backupLocation;
        }
    }
}

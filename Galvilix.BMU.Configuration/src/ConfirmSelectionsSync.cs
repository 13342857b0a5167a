/*
 * Shows the two folders chosen for a sync, with their drive icons and running file and byte
 * counts, then checks free space and write access before the wizard moves on. On page entry,
 * InitLoad reads the folders from the Hashtable shared in the frame's Tag, labels them, loads
 * their icons and starts two FSTally2Command background tallies. Drives of type BMQ get their
 * icons through a cache recorded in config\ImageCacheSettings.xml. Each tally's Notify callback
 * runs off the UI thread: it stores formatted strings in fields, then hands display to
 * UpdateLeftValues or UpdateRightValues through BeginInvoke. GoNextPage compares the left total
 * with the stored free space and probes both folders with a temporary file, asking the user before
 * going on to NameBackupJob. Leaving the page cancels both tallies.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Reflection;
using System.Text;
using System.Data;
using System.Windows.Forms;
using System.ComponentModel;
using System.Resources;
using System.Globalization;
using System.Threading;
using System.Configuration;
using System.IO;
using System.Xml;

using DevComponents.DotNetBar;

using Microsoft.Windows.Forms.Navigation;

using Galvilix.Utility;
using Galvilix.EvriMex.Utility;

namespace Galvilix.BMU.Configuration
{
	/// <summary>
	/// Wizard page for the sync path; its state is rebuilt on each PageEnter by InitLoad, and the
	/// two tally commands live only while the page is shown.
	/// </summary>
	public class ConfirmSelectionsSync : Page
	{
        #region Containers
        private DevComponents.DotNetBar.PanelEx panelEx2;
        private DevComponents.DotNetBar.PanelEx panelEx1;
        private System.Windows.Forms.PictureBox pictureBox1;
        private System.Windows.Forms.Label mRightFolderLabel;
        private System.Windows.Forms.Label mLeftFolderLabel;
        private System.Windows.Forms.Label mRightFile;
        private System.Windows.Forms.Label mLeftFile;
        private System.Windows.Forms.Label mRightTallyLabel;
        private System.Windows.Forms.Label mLeftTallyLabel;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.GroupBox groupBox2;
        #endregion

        private System.Windows.Forms.ImageList mDriveImageList;
        private System.Windows.Forms.PictureBox mRightPictureBox;
        private System.Windows.Forms.ToolTip toolTip;
        private System.Windows.Forms.PictureBox mLeftPictureBox;

        /// <summary>
        /// Localized strings come from the FormStrings resources, read in the culture named by the
        /// CurrentUICulture app setting; that culture is built when the page is constructed, so the
        /// setting must be present by then.
        /// </summary>
        ResourceManager resourcesFormStrings = new ResourceManager("Galvilix.BMU.FormStrings", Assembly.GetExecutingAssembly());
        CultureInfo ci = new CultureInfo(ConfigurationManager.AppSettings["CurrentUICulture"]);

        /// <summary>
        /// Placeholders only: InitLoad replaces both tallies with fresh instances on every sync
        /// entry, so counts restart at zero.
        /// </summary>
        FSTally2 mLeftTally = new FSTally2(false);
        FSTally2 mRightTally = new FSTally2(false);

        // Strings are changed by individual thread callbacks, but displayed by the main thread via 
        // BeginInvoke. Each of the BeginInvoke functions use either left or right. No real need to lock
        // these, since they are only changed in one thread, only accessed in the other.
        FSTally2Command mLeftCmd = null;
        FSTally2Command mRightCmd = null;

        /// <summary>
        /// Folder paths taken from the frame data in InitLoad; GoNextPage probes them and
        /// SetLeftImage and SetRightImage choose icons from them.
        /// </summary>
        string mLeftFolder = null;
        string mRightFolder = null;
        string mLeftTallyInfo = null;
        string mLeftCurrentFileInfo = null;
        string mRightTallyInfo = null;
        string mRightCurrentFileInfo = null;

        /// <summary>
        /// Drive type of the right folder; set in InitLoad and again in SetRightImage, and read by
        /// the right-side callbacks to blank the counts for Network drives.
        /// </summary>
        MDriveType dt = MDriveType.Local;

        /// <summary>
        /// Raw byte total from the latest left notification, kept unformatted so GoNextPage can
        /// compare it with free space; it stays 0 until the first notification, so the space check
        /// passes before any progress arrives.
        /// </summary>
        ulong mTotalBytesOnLeftTally = 0;

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		/// <summary>
		/// The thread culture is set before InitializeComponent so that ApplyResources loads
		/// localized layout and text for every control.
		/// </summary>
		public ConfirmSelectionsSync()
		{
            Thread.CurrentThread.CurrentUICulture = ci;
            
            InitializeComponent();

            DoBranding();

            // The page title is the localized ConfirmSelections text in upper case.
            mTitle = resourcesFormStrings.GetString( "ConfirmSelections.Text" ).ToUpper();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}
        
		#region Wizard Page Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent() 
		{
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ConfirmSelectionsSync));
            this.panelEx2 = new DevComponents.DotNetBar.PanelEx();
            this.mRightFile = new System.Windows.Forms.Label();
            this.mLeftFile = new System.Windows.Forms.Label();
            this.mRightTallyLabel = new System.Windows.Forms.Label();
            this.mLeftTallyLabel = new System.Windows.Forms.Label();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.mLeftPictureBox = new System.Windows.Forms.PictureBox();
            this.mRightPictureBox = new System.Windows.Forms.PictureBox();
            this.mRightFolderLabel = new System.Windows.Forms.Label();
            this.mLeftFolderLabel = new System.Windows.Forms.Label();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.panelEx1 = new DevComponents.DotNetBar.PanelEx();
            this.mDriveImageList = new System.Windows.Forms.ImageList(this.components);
            this.toolTip = new System.Windows.Forms.ToolTip(this.components);
            this.panelEx2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.mLeftPictureBox)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.mRightPictureBox)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.SuspendLayout();
            // 
            // panelEx2
            // 
            this.panelEx2.Controls.Add(this.mRightFile);
            this.panelEx2.Controls.Add(this.mLeftFile);
            this.panelEx2.Controls.Add(this.mRightTallyLabel);
            this.panelEx2.Controls.Add(this.mLeftTallyLabel);
            this.panelEx2.Controls.Add(this.groupBox1);
            this.panelEx2.Controls.Add(this.groupBox2);
            this.panelEx2.Controls.Add(this.mLeftPictureBox);
            this.panelEx2.Controls.Add(this.mRightPictureBox);
            this.panelEx2.Controls.Add(this.mRightFolderLabel);
            this.panelEx2.Controls.Add(this.mLeftFolderLabel);
            this.panelEx2.Controls.Add(this.pictureBox1);
            resources.ApplyResources(this.panelEx2, "panelEx2");
            this.panelEx2.Name = "panelEx2";
            this.panelEx2.Style.BackColor1.Color = System.Drawing.Color.White;
            this.panelEx2.Style.BackColor2.Color = System.Drawing.Color.White;
            this.panelEx2.Style.CornerType = DevComponents.DotNetBar.eCornerType.Square;
            // 
            // mRightFile
            // 
            resources.ApplyResources(this.mRightFile, "mRightFile");
            this.mRightFile.Name = "mRightFile";
            this.mRightFile.MouseHover += new System.EventHandler(this.mRightFile_MouseHover);
            // 
            // mLeftFile
            // 
            resources.ApplyResources(this.mLeftFile, "mLeftFile");
            this.mLeftFile.Name = "mLeftFile";
            this.mLeftFile.MouseHover += new System.EventHandler(this.mLeftFile_MouseHover);
            // 
            // mRightTallyLabel
            // 
            resources.ApplyResources(this.mRightTallyLabel, "mRightTallyLabel");
            this.mRightTallyLabel.Name = "mRightTallyLabel";
            // 
            // mLeftTallyLabel
            // 
            resources.ApplyResources(this.mLeftTallyLabel, "mLeftTallyLabel");
            this.mLeftTallyLabel.Name = "mLeftTallyLabel";
            // 
            // groupBox1
            // 
            resources.ApplyResources(this.groupBox1, "groupBox1");
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.TabStop = false;
            // 
            // groupBox2
            // 
            resources.ApplyResources(this.groupBox2, "groupBox2");
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.TabStop = false;
            // 
            // mLeftPictureBox
            // 
            resources.ApplyResources(this.mLeftPictureBox, "mLeftPictureBox");
            this.mLeftPictureBox.Name = "mLeftPictureBox";
            this.mLeftPictureBox.TabStop = false;
            // 
            // mRightPictureBox
            // 
            resources.ApplyResources(this.mRightPictureBox, "mRightPictureBox");
            this.mRightPictureBox.Name = "mRightPictureBox";
            this.mRightPictureBox.TabStop = false;
            // 
            // mRightFolderLabel
            // 
            this.mRightFolderLabel.BackColor = System.Drawing.Color.White;
            resources.ApplyResources(this.mRightFolderLabel, "mRightFolderLabel");
            this.mRightFolderLabel.Name = "mRightFolderLabel";
            this.mRightFolderLabel.MouseHover += new System.EventHandler(this.mRightFolderLabel_MouseHover);
            // 
            // mLeftFolderLabel
            // 
            this.mLeftFolderLabel.BackColor = System.Drawing.Color.White;
            resources.ApplyResources(this.mLeftFolderLabel, "mLeftFolderLabel");
            this.mLeftFolderLabel.Name = "mLeftFolderLabel";
            this.mLeftFolderLabel.MouseHover += new System.EventHandler(this.mLeftFolderLabel_MouseHover);
            // 
            // pictureBox1
            // 
            resources.ApplyResources(this.pictureBox1, "pictureBox1");
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.TabStop = false;
            // 
            // panelEx1
            // 
            resources.ApplyResources(this.panelEx1, "panelEx1");
            this.panelEx1.Name = "panelEx1";
            this.panelEx1.Style.Alignment = System.Drawing.StringAlignment.Center;
            this.panelEx1.Style.BackColor1.Alpha = ((byte)(150));
            this.panelEx1.Style.BackColor1.Color = System.Drawing.Color.Transparent;
            this.panelEx1.Style.BackColor2.Alpha = ((byte)(150));
            this.panelEx1.Style.BackColor2.Color = System.Drawing.Color.Transparent;
            this.panelEx1.Style.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("panelEx1.Style.BackgroundImage")));
            this.panelEx1.Style.BorderColor.ColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.PanelBorder;
            this.panelEx1.Style.CornerType = DevComponents.DotNetBar.eCornerType.Square;
            this.panelEx1.Style.ForeColor.ColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.PanelText;
            this.panelEx1.Style.GradientAngle = 90;
            // 
            // mDriveImageList
            // 
            this.mDriveImageList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("mDriveImageList.ImageStream")));
            this.mDriveImageList.TransparentColor = System.Drawing.Color.Transparent;
            this.mDriveImageList.Images.SetKeyName(0, "");
            this.mDriveImageList.Images.SetKeyName(1, "");
            this.mDriveImageList.Images.SetKeyName(2, "");
            this.mDriveImageList.Images.SetKeyName(3, "");
            // 
            // toolTip
            // 
            this.toolTip.IsBalloon = true;
            this.toolTip.ToolTipIcon = System.Windows.Forms.ToolTipIcon.Info;
            // 
            // ConfirmSelectionsSync
            // 
            this.BackColor = System.Drawing.Color.WhiteSmoke;
            this.Controls.Add(this.panelEx1);
            this.Controls.Add(this.panelEx2);
            this.Name = "ConfirmSelectionsSync";
            this.ScrollBars = System.Windows.Forms.ScrollBars.None;
            resources.ApplyResources(this, "$this");
            this.PageEnter += new Microsoft.Windows.Forms.Navigation.PageEventHandler(this.ConfirmSelectionsSync_PageEnter);
            this.Leave += new System.EventHandler(this.ConfirmSelectionsSync_Leave);
            this.panelEx2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.mLeftPictureBox)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.mRightPictureBox)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.ResumeLayout(false);

        }
		#endregion

        #region Branding

        /// <summary>
        /// Applies the shared Branding instance: fonts on every control of the page and the header
        /// image on panelEx1.
        /// </summary>
        private void DoBranding()
        {
            Branding B = Branding.Instance;

            // Explicitly set fonts in controls
            B.SetFont(this);

            // Panel picture
            B.SetPanelImage(this.panelEx1, Branding.ImageType.Positions60);
        }

        #endregion

        #region Setup

        private void InitLoad()
        {
            // Frame.Tag holds a Hashtable passed between wizard pages; this page reads
            // destinationType, LeftFolder and RightFolder from it.
            Hashtable data = (Hashtable)base.Frame.Tag;
            string	printableDestination =  resourcesFormStrings.GetString("StuffNameSync.Text");
            DestinationType destinationType;

            //sets the destination folders type
            destinationType = (DestinationType)data["destinationType"];

            //if the button that was clicked from the previous page was a sync button then...
            if( destinationType == DestinationType.Sync)
            {		
                // Everything below runs only for a Sync destination; for other destination types
                // the page keeps its labels and starts no tally.
                mLeftFolder = (string)data["LeftFolder"];
                mRightFolder = (string)data["RightFolder"];


                // set the folder label name and icon.
               
                MDriveType leftDriveType = DriveImageHelper.Instance.GetDriveType(mLeftFolder);
                // Local left folders use the FolderOnLocation wording; every other drive type uses
                // the device wording.
                if (leftDriveType == MDriveType.Local)
                {
                    mLeftFolderLabel.Text = string.Format(resourcesFormStrings.GetString("FolderOnLocation.Text"), mLeftFolder);
                }
                else
                {
                    mLeftFolderLabel.Text = string.Format(resourcesFormStrings.GetString("FolderOnTheDeviceMsg.Text"), mLeftFolder);
                }

                // The right folder's type is kept in dt because both the label here and later
                // tally updates depend on it.
                dt = DriveImageHelper.Instance.GetDriveType(mRightFolder);

                if(dt == MDriveType.Network)
                {
                    // For a Network folder the "ftp:\" prefix is removed before display, so
                    // "ftp:\Photos" is shown as "Photos".
                    string providerName = Branding.Instance.GetName(Branding.ProviderType.Main);
                    mRightFolderLabel.Text = string.Format(resourcesFormStrings.GetString("FolderOnLocation.Text"), mRightFolder.Replace(@"ftp:\",""),providerName);
                }
                else if(dt == MDriveType.Local)
                {
                    mRightFolderLabel.Text = string.Format(resourcesFormStrings.GetString("FolderOnLocation.Text"), mRightFolder);
                }
                else
                {
                    mRightFolderLabel.Text = string.Format(resourcesFormStrings.GetString("FolderOnTheDeviceMsg.Text"), mRightFolder);
                }
               
                // after changing the labels we read the images of the source folders
                SetLeftImage(mLeftFolder);
                // Icons are set before the tallies start, so the page shows both drives while
                // counting runs.
                SetRightImage(mRightFolder);
                // New tallies each time the page is entered; reusing the old ones would add to
                // totals from an earlier visit.
                mLeftTally = new FSTally2(false);
                mRightTally = new FSTally2(false);

                // start thread to tally left tree
                mLeftCmd = new FSTally2Command(this, mLeftTally, new string[] { (String)data["LeftFolder"] }, true, null, null, null, Blacklist.Instance, false);
                // Notify is hooked before Start so that no progress event fires without a handler.
                mLeftCmd.Notify += new FSTally2Command.Tally2ProgressEventHandler(mLeftCmd_Notify);

                // start thread to tally right tree
                mRightCmd = new FSTally2Command(this, mRightTally, new string[] { (String)data["RightFolder"] }, true, null, null, null, Blacklist.Instance, false);
                mRightCmd.Notify += new FSTally2Command.Tally2ProgressEventHandler(mRightCmd_Notify);

                // Both counters start at zero until the first notification arrives.
                mLeftTallyLabel.Text = string.Format(resourcesFormStrings.GetString("TallyMsg.Text"), 0, 0);

                // A Network right folder shows no count at all, matching the empty text later set
                // by the right-side callbacks.
                if (dt == MDriveType.Network)
                {
                    mRightTallyLabel.Text = string.Empty;
                }
                else
                {
                    mRightTallyLabel.Text = string.Format(resourcesFormStrings.GetString("TallyMsg.Text"), 0, 0);
                }
                
                // (*) It's necessary that the following startup theads after full initializing
                // and loading of controls.
                mLeftCmd.Start();
                mRightCmd.Start();
            }
        }
        /// <summary>
        /// Runs on the left tally's thread, so the culture is set on that thread before GetString
        /// builds the localized count message.
        /// </summary>
        private void mLeftCmd_Notify( object sender, FSTally2Command.Tally2ProgressEventArgs args )
        {
            Thread.CurrentThread.CurrentUICulture = ci;  

            mLeftTallyInfo = String.Format( resourcesFormStrings.GetString( "TallyMsg.Text" ), args.Tally.TotalFiles, Formatter.Instance.BytesToKBMBGB( (ulong)args.Tally.TotalBytes ) );
            // The unformatted total is kept separately, because the display string cannot be
            // compared with free space.
            mTotalBytesOnLeftTally = (ulong)args.Tally.TotalBytes;
            mLeftCurrentFileInfo = args.Path;
            // route to main thread for safety
            BeginInvoke( new MethodInvoker( UpdateLeftValues ) );
        }

        /// <summary>
        /// Runs on the UI thread through BeginInvoke and shows whatever strings are current when it
        /// runs, so several quick notifications may show only the last values.
        /// </summary>
        private void UpdateLeftValues()
        {
            Thread.CurrentThread.CurrentUICulture = ci;  

            mLeftTallyLabel.Text = mLeftTallyInfo;
            mLeftFile.Text = mLeftCurrentFileInfo;
        }

        /// <summary>
        /// Same flow as the left callback, except that a Network right folder produces an empty
        /// count string instead of a file and byte total.
        /// </summary>
        private void mRightCmd_Notify( object sender, FSTally2Command.Tally2ProgressEventArgs args )
        {
            Thread.CurrentThread.CurrentUICulture = ci;  
            
            if( dt == MDriveType.Network)
            {
                mRightTallyInfo = string.Empty;
            }
            else
            {
                mRightTallyInfo = String.Format(resourcesFormStrings.GetString("TallyMsg.Text"), args.Tally.TotalFiles,  Formatter.Instance.BytesToKBMBGB((ulong)args.Tally.TotalBytes));
            }

            mRightCurrentFileInfo = args.Path;
            // route to main thread for safety
            BeginInvoke( new MethodInvoker( UpdateRightValues ) );
        }

		/// <summary>
		/// UI-thread side of the right tally; it checks dt again so a Network folder keeps an empty
		/// count label.
		/// </summary>
		private void UpdateRightValues()
		{
            Thread.CurrentThread.CurrentUICulture = ci;  
            
            if( dt == MDriveType.Network)
            {
                mRightTallyLabel.Text = string.Empty;
            }
            else
            {
                mRightTallyLabel.Text = mRightTallyInfo;
            }

			mRightFile.Text = mRightCurrentFileInfo;
		}

        #endregion

        #region Action

        /// <summary>
        /// Returns false to keep the wizard on this page; returns true after navigating to
        /// NameBackupJob.
        /// </summary>
        public override bool GoNextPage()
        {
            Hashtable data = (Hashtable)base.Frame.Tag;
            // space_info is read from the shared data and is expected to have been stored there
            // before this page.
            SpaceInfo spaceInfo = (SpaceInfo)data["space_info"];

            //checks if there is space
            if (spaceInfo.FreeSpace < mTotalBytesOnLeftTally)
            {
                // OK goes on despite the shortage; Cancel keeps the user on this page.
                if (MessageBox.Show(resourcesFormStrings.GetString("MessageBoxNoSpaceSync.Text"),
                                    resourcesFormStrings.GetString("MessageBoxNoSpaceCaption.Text"),
                                    MessageBoxButtons.OKCancel, MessageBoxIcon.Warning) == DialogResult.Cancel)
                {
                    return false;
                }
            }

            #region Check Read/Write permissions

            // Write access is tested by creating and deleting dummy.tmp in each folder.
            bool leftAccessDenied = false;
            bool rightAccessDenied = false;
            FileStream file;

            try
            {
                // Only UnauthorizedAccessException marks a folder as denied; any other exception
                // from the probe leaves this method.
                file = File.Create(mLeftFolder + @"\dummy.tmp");
                file.Close();
                File.Delete(mLeftFolder + @"\dummy.tmp");
            }
            catch (UnauthorizedAccessException)
            {
                leftAccessDenied = true;
            }

            // A folder on the internet disk keeps its "ftp:\" prefix; it is no local path and is
            // not probed.
            if (!mRightFolder.StartsWith(@"ftp:\"))
            {
                try
                {
                    file = File.Create(mRightFolder + @"\dummy.tmp");
                    file.Close();
                    File.Delete(mRightFolder + @"\dummy.tmp");
                }
                catch (UnauthorizedAccessException)
                {
                    rightAccessDenied = true;
                }
            }

            // At most one warning is shown: the right folder is reported only if the left one
            // passed, and OK on either warning continues.
            if (leftAccessDenied)
            {
                if (MessageBox.Show(string.Format(resourcesFormStrings.GetString("MessageBoxAccDeniedMsg.Text"), mLeftFolder),
                                        resourcesFormStrings.GetString("MessageBoxAccDeniedCaption.Text"),
                                        MessageBoxButtons.OKCancel, MessageBoxIcon.Warning) == DialogResult.Cancel)
                {
                    return false;
                }
            }
            else if (rightAccessDenied)
            {
                if (MessageBox.Show(string.Format(resourcesFormStrings.GetString("MessageBoxAccDeniedMsg.Text"), mRightFolder),
                                        resourcesFormStrings.GetString("MessageBoxAccDeniedCaption.Text"),
                                        MessageBoxButtons.OKCancel, MessageBoxIcon.Warning) == DialogResult.Cancel)
                {
                    return false;
                }
            }

            #endregion

            //if pressing the 'next' button is admissible, then it moves to the NameBackup page.
            Go(typeof(NameBackupJob));

            // The wizard may advance.
            return true;
        }

        /// <summary>
        /// Marks this page as step 2 in the wizard and loads its data here, after the controls
        /// exist, as the (*) note on InitLoad requires.
        /// </summary>
        private void ConfirmSelectionsSync_PageEnter(object sender, PageEventArgs e)
        {
            ConfigWizard wiz = base.ParentForm as ConfigWizard;
            wiz.SetStepNumber(2);

            // (*)
            InitLoad();
        }

        /// <summary>
        /// Stops both background tallies when focus leaves the page, so callbacks stop updating its
        /// labels.
        /// </summary>
        private void ConfirmSelectionsSync_Leave(object sender, EventArgs e)
        {
            mLeftCmd.Cancel();
            mRightCmd.Cancel();
        }

        #endregion

        #region Methods for images on the source folders

        /// <summary>
        /// This function reads the image for the left folder from the xml file
        /// or calls a function wich writes the image to the disk.
        /// </summary>
        /// <param name="path">The path of the left folder.</param>
        private void SetLeftImage(string path)
        {
            // The old image is cleared first, so a path that gets no icon below shows none instead
            // of the previous drive's icon.
            Hashtable data = (Hashtable)base.Frame.Tag;
            mLeftPictureBox.Image = null;
            
            MDriveType mDriveType = DriveImageHelper.Instance.GetDriveType(path);
            // For BMQ drives the icons are extracted into the cache first, then the color image is
            // read back under the key "<provider_instance_id>-left".
            if (mDriveType == MDriveType.BMQ)
            {
                MakeImageCache(path, true);
                
                string executingPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                string imagesFile = @executingPath + "\\config\\ImageCacheSettings.xml";
                
                mLeftPictureBox.Image = DriveImageHelper.Instance.GetEmbeddedImageFromCache(imagesFile, data["provider_instance_id"].ToString() + "-left", false);
                // If the cache gives no image, a generic icon for the drive type is used, except
                // for paths that begin with "c:\", which are left without an image.
                if (mLeftPictureBox.Image == null)
                {
                    if (!path.StartsWith("c:\\"))
                    {
                        mLeftPictureBox.Image = DriveImageHelper.Instance.GetImage(mDriveType, true);
                    }
                }
            }
            else
            {
                // Non-BMQ drives get a generic icon by type, again with no image for paths that
                // begin with "c:\".
                if (!path.StartsWith("c:\\"))
                {
                    MDriveType driveType = DriveImageHelper.Instance.GetDriveType(path);
                    mLeftPictureBox.Image = DriveImageHelper.Instance.GetImage(driveType, true);
                }
            }
        }

        ///<summary>
        /// Extracts the drive's color and grayscale icons into a hidden cache folder
        /// named after the drive signature and records them in the image cache xml file.
        ///</summary>
        ///<param name="path">The path of the folder.</param>
        ///<param name="leftSide">Whether the folder is the left one.</param>
        private void MakeImageCache(string path, bool leftSide)
        {
            // The cache folder sits under ImageCache next to the executable and is named by the
            // drive signature; writeSuccessful decides whether extraction is tried.
            Hashtable data = (Hashtable)base.Frame.Tag;
            bool writeSuccessful = true;

            //Attempt to create a folder for image caching
            string cacheFolderName = DriveImageHelper.Instance.GetDriveSignature(path);

            string executingPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            string imageCachePath = @executingPath + "\\ImageCache\\" + cacheFolderName;

            // The folder is created only once and marked Hidden; an existing folder is reused as
            // it is.
            if (!Directory.Exists(imageCachePath))
            {
                try
                {
                    DirectoryInfo info = Directory.CreateDirectory(imageCachePath);
                    info.Attributes = info.Attributes | FileAttributes.Hidden;
                    writeSuccessful = true;
                }
                catch (Exception e)
                {
                    // Failure is logged and icon extraction is skipped, so no cache entry is
                    // written for this drive.
                    DBG.ERROR( string.Format( "###Can't write cache directory for left drive {0}, path {1}: {2}", cacheFolderName, executingPath, e.Message));
                    writeSuccessful = false;
                }
            }

            if (writeSuccessful)
            {
                string imagePath, grayImagePath;
                string imagesFile;

                // Nothing is recorded when ExtractIcons reports failure; otherwise its out paths
                // point to the color and grayscale files.
                if (DriveImageHelper.Instance.ExtractIcons(path, imageCachePath, out imagePath, out grayImagePath))
                {
                    // The settings file is created with an empty Cache root on first use, so
                    // WriteToImageCache always finds a document to load.
                    if (!File.Exists(executingPath + "\\config\\ImageCacheSettings.xml"))
                    {
                        GenerateImageCacheXml(executingPath + "\\config\\ImageCacheSettings.xml");
                    }

                    imagesFile = @executingPath + "\\config\\ImageCacheSettings.xml";

                    // The entry key combines the provider instance id with "-left" or "-right",
                    // the same keys the image setters read back.
                    WriteToImageCache(imagesFile, data["provider_instance_id"].ToString() + (leftSide ? "-left" : "-right"), imagePath, grayImagePath);
                }
            }
        }

        /// <summary>
        /// Adds one SyncPlan entry to the cache file unless the ID text already appears anywhere in
        /// the document; existing entries are never changed, and any failure is logged and
        /// swallowed.
        /// </summary>
        private void WriteToImageCache(String filePath, string ID, string colorImagePath, string grayImagePath)
        {
            try
            {
                XmlDocument doc = new XmlDocument();
                doc.Load(filePath);

                if (!doc.OuterXml.Contains(ID))
                {
                    //create elements
                    XmlElement node = doc.CreateElement("SyncPlan");
                    // Each entry has the shape SyncPlan > ID, ColorfulPath, GrayscalePath, each
                    // child holding one text node.
                    XmlElement keyAtr = doc.CreateElement("ID");
                    XmlElement pico = doc.CreateElement("ColorfulPath");
                    XmlElement grayPico = doc.CreateElement("GrayscalePath");

                    //put nodes in appropriate positions
                    doc.DocumentElement.PrependChild(node);
                    // The new entry is prepended, so the newest entry comes first under the root.
                    XmlText keyAtrText = doc.CreateTextNode(ID);
                    XmlText picoText = doc.CreateTextNode(colorImagePath);
                    XmlText grayPicoText = doc.CreateTextNode(grayImagePath);

                    //add nodes to new node
                    node.AppendChild(keyAtr);
                    node.AppendChild(pico);
                    node.AppendChild(grayPico);

                    //put in children
                    keyAtr.AppendChild(keyAtrText);
                    pico.AppendChild(picoText);
                    grayPico.AppendChild(grayPicoText);

                    // The file is written back only when an entry was added.
                    doc.Save(filePath);
                }
            }
            catch (Exception e)
            {
                DBG.ERROR("### Failed to write data to image cache xml file: " + e.Message);
            }
        }

        /// <summary>
        /// Writes an XML file holding only a utf-8 declaration and an empty Cache root element;
        /// errors are logged and not rethrown.
        /// </summary>
        private void GenerateImageCacheXml(string path)
        {
            try
            {
                //form Xml file
                XmlDocument doc = new XmlDocument();
                XmlDeclaration decl = doc.CreateXmlDeclaration("1.0", "utf-8", null);
                XmlElement root = doc.CreateElement("Cache");
                // With no document element yet, InsertBefore with a null reference appends the
                // declaration, so it comes before the root added next.
                doc.InsertBefore(decl, doc.DocumentElement);
                doc.AppendChild(root);
                doc.Save(path);
            }
            catch (Exception e)
            {
                DBG.ERROR("### Failed to create the image cache xml file." + e.Message);
            }
        }

        /// <summary>
        /// This function reads the Image for the right folder from the
        /// xml file or calls a function that writes the icon to the disk.
        /// </summary>
        /// <param name="path">The path of the right folder.</param>
        private void SetRightImage(string path)
        {
            // Same flow as SetLeftImage, using the "-right" cache key, but without the "c:\"
            // exception.
            Hashtable data = (Hashtable)base.Frame.Tag;
            mRightPictureBox.Image = null;
            
            MDriveType driveType = DriveImageHelper.Instance.GetDriveType(path);
           
            if (driveType == MDriveType.BMQ)
            {
                MakeImageCache(path, false);

                string executingPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                string imagesFile = @executingPath + "\\config\\ImageCacheSettings.xml";

                mRightPictureBox.Image = DriveImageHelper.Instance.GetEmbeddedImageFromCache(imagesFile, data["provider_instance_id"].ToString() + "-right", false);
                // When the cache gives no image, a generic icon for the BMQ type is always used.
                if (mRightPictureBox.Image == null)
                {
                    mRightPictureBox.Image = DriveImageHelper.Instance.GetImage(driveType, true);
                }
            }
            else
            {
                // dt is refreshed here from the same path, keeping it in line with the icon chosen
                // below.
                dt = DriveImageHelper.Instance.GetDriveType(path);
                if (dt == MDriveType.Network)
                {
                    // Network folders request their icon with the flag set to false; every other
                    // type passes true.
                    mRightPictureBox.Image = DriveImageHelper.Instance.GetImage(dt, false);
                }
                else
                {
                    mRightPictureBox.Image = DriveImageHelper.Instance.GetImage(dt, true);
                }
            }
        }
		
        #endregion

        #region Tooltips for folder names in sync

		/// <summary>
		/// Each label hover handler shows the label's current text as a balloon tooltip, so text
		/// cut off by the label's width can still be read in full.
		/// </summary>
		private void mLeftFile_MouseHover(object sender, EventArgs e)
		{
			toolTip.SetToolTip((System.Windows.Forms.Label)sender, ((System.Windows.Forms.Label)sender).Text);
		}

		private void mRightFile_MouseHover(object sender, EventArgs e)
		{
			toolTip.SetToolTip((System.Windows.Forms.Label)sender, ((System.Windows.Forms.Label)sender).Text);
		}

		private void mLeftFolderLabel_MouseHover(object sender, EventArgs e)
		{
			toolTip.SetToolTip((System.Windows.Forms.Label)sender, ((System.Windows.Forms.Label)sender).Text);
		}

		private void mRightFolderLabel_MouseHover(object sender, EventArgs e)
		{
			toolTip.SetToolTip((System.Windows.Forms.Label)sender, ((System.Windows.Forms.Label)sender).Text);
		}	
        #endregion
	}
}

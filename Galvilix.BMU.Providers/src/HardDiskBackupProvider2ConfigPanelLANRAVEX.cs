/*
 * A Windows Forms panel that lets a user pick a backup folder, a number of versions to keep and a
 * secure or accessible choice, then turns those into provider settings for the file-copy backup
 * provider. Initialize loads values from an existing settings object and records the destination
 * and name as the originals. SerializeSettings writes the current values into a temporary copy of
 * that settings file. ValidateSettings checks the folder and count and, when the folder or name
 * has changed, offers the job names already stored at the destination. Committing, space checks
 * and the interface overloads forward to static FileCopyBackupProvider2 methods, and most public
 * methods throw ObjectDisposedException once the control is disposed.
 */
using System;
using System.IO;
using System.Drawing;
using System.Collections;
using System.Windows.Forms;
using Galvilix.Utility;
using Galvilix.EvriMex.Providers;
using Galvilix.EvriMex.Utility;

namespace Galvilix.BMU.Providers 
{
	/// <summary>
	/// The mOriginal destination and name fields hold the last accepted values, so ValidateSettings
	/// can tell whether the user changed the folder or the name.
	/// </summary>
	public class HardDiskBackupProvider2ConfigPanelLANRAVEX : System.Windows.Forms.UserControl, IProviderConfigPanel
	{
		// Member Variables
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.TextBox mVersionCountTextBox;
		private System.Windows.Forms.LinkLabel mBackupDestinationLinkLabel;
		
		/// <summary>
		/// Current destination folder path. It is null until it is loaded from settings or chosen
		/// in the browser, and it is set back to null when ValidateSettings finds the folder
		/// missing.
		/// </summary>
		private string	mBackupDestination;
		private System.Windows.Forms.FolderBrowserDialog mFolderBrowserDialog;

		/// <summary>
		/// Settings passed to Initialize. SerializeSettings copies its XML file as the starting
		/// point for the new settings.
		/// </summary>
		private XMLSettings.Settings mInitialSettings;
		/// <summary>
		/// Compared case-insensitively in ValidateSettings and updated after a successful job-name
		/// check, so the chooser is not shown again for the same values.
		/// </summary>
		private string mOriginalDestinationValue = System.String.Empty;
		private string mOriginalName				 = System.String.Empty;
		
		private int    mOriginalVersionCount = 0;
		private bool   mOriginalSecureEnabled = false;
		private System.Windows.Forms.PictureBox pictureBox1;
		/// <summary>
		/// Written as the 'usermachine' setting. It is filled from the chooser in ValidateSettings,
		/// or from instanceName when it is still empty.
		/// </summary>
		private string mJobName = System.String.Empty;
		private System.Windows.Forms.GroupBox mSecurityGroupBox;
		private System.Windows.Forms.RadioButton mSecureRadioButton;
		private System.Windows.Forms.RadioButton mAccessibleRadioButton;

		public string JobName
		{
			get
			{
				return mJobName;
			}
			set
			{
				mJobName = value;
			}
		}

		private System.ComponentModel.Container components = null;

		// Methods
		public HardDiskBackupProvider2ConfigPanelLANRAVEX()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
		}

		// public functions
		protected override void Dispose( bool disposing )
		{
			// The component container is disposed only when the control is not yet disposed and
			// disposing is true. base.Dispose still runs on every call, and any exception it
			// throws is logged instead of propagated.
			if ( !IsDisposed ) 
			{
				if( disposing && components != null )
				{
					components.Dispose();
				}
			}

			try
			{
				base.Dispose( disposing );
			}
			catch( Exception e )
			{
				DBG.ERROR( e.ToString() );
			}
		}

		public void Initialize( XMLSettings.Settings settings, bool creating )
		{
			if ( this.IsDisposed )
				throw new System.ObjectDisposedException( "Object Disposed" );

			mInitialSettings = settings;
			if ( mInitialSettings != null )
			{
				// Get the 'friendly' config name
				mOriginalName = settings.GetSettingStr( "Instance", "User Name", "<unknown>" );

				// A missing 'dest' leaves the link label showing its designer text and the
				// original destination empty.
				mBackupDestination = settings.GetSettingStr( "ProviderSettings", "dest", null );
				if (mBackupDestination != null)
				{
					this.mBackupDestinationLinkLabel.Text = mBackupDestination;
					mOriginalDestinationValue = mBackupDestination;
				}

				// A missing 'secure' defaults to true. Convert.ToBoolean throws FormatException
				// for text other than true or false, ignoring case.
				bool secure = System.Convert.ToBoolean( settings.GetSettingStr( "ProviderSettings", "secure", bool.TrueString ) );
				if ( secure ) 
				{
					this.mSecureRadioButton.Checked 	  = true;
					this.mAccessibleRadioButton.Checked = false;
				}
				else 
				{
					this.mSecureRadioButton.Checked 	  = false;
					this.mAccessibleRadioButton.Checked = true;
				}
				this.mOriginalSecureEnabled = secure;

				// A missing value defaults to 8. Convert.ToInt32 throws if the stored text is not
				// an integer, which skips the locking step below.
				this.mVersionCountTextBox.Text = settings.GetSettingStr( "ProviderSettings", "revisions", "8" );
				this.mOriginalVersionCount = System.Convert.ToInt32( this.mVersionCountTextBox.Text );
			}

			// When an existing job is edited, the destination and security choice are locked,
			// while the version count stays editable.
			if ( creating == false )
			{
				this.mBackupDestinationLinkLabel.Enabled	= false;
				this.mAccessibleRadioButton.Enabled 		= false;
				this.mSecureRadioButton.Enabled 			= false;
			}
		}

		public XMLSettings.Settings SerializeSettings()
		{
			if ( this.IsDisposed )
				throw new System.ObjectDisposedException( "Object Disposed" );

			// Get a temporary file
			String tempFilePath = Path.GetTempFileName();
			// With no initial settings, the file GetTempFileName created is deleted and only its
			// path is reused. Otherwise the existing XML is copied over it, so keys not written
			// below are kept.
			if ( mInitialSettings == null )
				File.Delete( tempFilePath );
			else
				File.Copy( mInitialSettings.XMLFileName, tempFilePath, true );

            XMLSettings.Settings settings = new XMLSettings.Settings("", tempFilePath);

            settings.SaveSettingStr("ProviderSettings", "dest", this.mBackupDestination);
			settings.SaveSettingStr( "ProviderSettings", "usermachine", this.mJobName );
			settings.SaveSettingStr( "ProviderSettings", "secure", mSecureRadioButton.Checked.ToString() );
			// Convert.ToInt32 throws here if the text box does not hold an integer.
			// ValidateSettings rejects such text and any value below 1.
			settings.SaveSettingInt( "ProviderSettings", "revisions", System.Convert.ToInt32( this.mVersionCountTextBox.Text ) );

			// Determine whether we will set the 'proxy' setting.  We can either gather this info from the existing
			// configuration or we can look at the backup directory to determine whether it is a local or network path.
			
			XMLSettings.Settings evriMexConfig = new XMLSettings.Settings( "Config", ConfigManager.Instance.PathToConfig( "config\\BackMeUp.xml" ) );
			// The global option in BackMeUp.xml forces proxy_filecopy to true whatever the
			// destination is. The comparison is exact, so only the text 'True' enables it.
			if ( evriMexConfig.GetSettingStr("Behavior", "EnableValteVio", bool.FalseString) == bool.TrueString)
			{
				settings.SaveSettingStr("ProviderSettings", "proxy_filecopy", bool.TrueString);
			}
			else
			{
				// Check the info for the path first
				Galvilix.Interop.DriveInfo info = new Galvilix.Interop.DriveInfo( Path.GetPathRoot( mBackupDestination ) );
				// Otherwise proxy_filecopy follows the drive type of the destination's root: only
				// DRIVE_REMOTE gives true, and every other type gives false.
				if ( info.DriveType == Galvilix.Interop.DriveInfo.DeviceType.DRIVE_REMOTE )
				{
					DBG.INFO( "Backup Destination is a remote volume." );
					settings.SaveSettingStr("ProviderSettings", "proxy_filecopy", bool.TrueString);
				}
				else
				{
					DBG.INFO( "Backup Destination is a local volume." );
					settings.SaveSettingStr("ProviderSettings", "proxy_filecopy", bool.FalseString);
				}
			}
			return settings;
		}
		
		public bool ValidateSettings(string instanceID, string instanceName, System.Collections.Hashtable ruleConfig)
		{
			if ( this.IsDisposed )
				throw new System.ObjectDisposedException( "Object Disposed" );

			try
			{
				// Check for existence of destination and revisions
				if ( Directory.Exists( this.mBackupDestination ) == false )
				{
					// Directory.Exists returns false for a null path, so this also catches a
					// destination that was never chosen. Clearing it forces a new pick before
					// validation can pass.
					MessageBox.Show( "The selected destination does not exist.  Please re-select your destination.",
										"Destination doesn't exist.",
										MessageBoxButtons.OK,
										MessageBoxIcon.Error );
					this.mBackupDestination = null;
					this.mBackupDestinationLinkLabel.Text = "Click here to select backup folder";
					return false;
				}

				// Non-integer text, overflow or a value below 1 all fail the check. For example,
				// '0' or 'abc' resets the box to '1' and focuses it.
				bool valid = true;
				int versionCount;
				try
				{
					versionCount = System.Convert.ToInt32( this.mVersionCountTextBox.Text );
					if ( versionCount < 1 )
						valid = false;
				}
				catch( System.Exception )
				{
					valid = false;
				}
				if ( valid == false )
				{
					MessageBox.Show( "Invalid number of versions.  Please enter a number greater than or equal to one.",
										"Invalid Versions",
										MessageBoxButtons.OK,
										MessageBoxIcon.Error );
					this.mVersionCountTextBox.Text = "1";
					this.mVersionCountTextBox.SelectAll();
					this.mVersionCountTextBox.Focus();
					return false;
				}

				// The job-name lookup runs only when the destination or the instance name differs,
				// ignoring case, from the last accepted values. For example, 'D:\Backup' against
				// 'd:\backup' counts as unchanged.
				if 
					(
							string.Compare( this.mOriginalDestinationValue, this.mBackupDestination, true ) != 0 ||
							string.Compare( this.mOriginalName, instanceName, true ) != 0
					)
				{
					// See if there are any job names already used on the destination backup directory
					string[] jobNames = FileCopyBackupProvider2.GetExistingStoreInstanceNames( this.mBackupDestination );
					// With no existing jobs at the destination, no chooser is shown and mJobName
					// is left as it is.
					if ( jobNames.Length > 0 )
					{
						Galvilix.EvriMex.UI.SelectStoreJobForm selectName = new Galvilix.EvriMex.UI.SelectStoreJobForm( jobNames, instanceName );
						// Cancelling the chooser fails validation and leaves the original values
						// untouched, so the next attempt asks again. The wizard validates on a thread
						// of its own, so the panel, on the wizard's thread, is not the chooser's owner.
						DialogResult result = selectName.ShowDialog();
						if ( result == DialogResult.OK )
						{
							// An empty name from the chooser leaves mJobName unchanged, but the
							// new destination is still accepted below.
							if ( selectName.JobName.Length > 0 )
							{
								this.mJobName = selectName.JobName;

								// See if the user selected the same name once more
								foreach ( string existingName in jobNames )
								{
									// exists is reset on every pass. Each name before a match
									// copies ruleConfig["rules"] into the '<provider_name>_rules'
									// entry, and a match overwrites that entry with the job's
									// stored rules when they exist, then ends the loop. For
									// example, with names {A, B} and choice B, A's pass sets the
									// entry from "rules" and B's pass replaces it.
									bool exists = false;
									if ( string.Compare( existingName, this.mJobName, true ) == 0 )
									{
										// Get the processing rules
										Galvilix.EvriMex.DataAccess.ProcessingRules rules = FileCopyBackupProvider2.GetExistingProcessingRules( this.mBackupDestination, 
																														existingName );
										// Tell the agent that we are using a previous configuration
										if ( rules != null )
										{
											System.Text.StringBuilder key = new System.Text.StringBuilder();
											key.AppendFormat( "{0}_rules", ((string)ruleConfig["provider_name"]) );
											ruleConfig[key.ToString()] = rules;
										}
										exists = true;
										break;
									}

									if ( exists == false )
									{
										System.Text.StringBuilder key = new System.Text.StringBuilder();
										key.AppendFormat( "{0}_rules", ((string)ruleConfig["provider_name"]) );
										if ( ruleConfig["rules"] != null )
											ruleConfig[key.ToString()] = ruleConfig["rules"];
									}
									
								}
							}
						}
						else
							return false;
					}

					// mOriginalName takes the job name, not instanceName, so the next call
					// compares instanceName against the job name that was chosen.
					this.mOriginalDestinationValue = this.mBackupDestination;
					this.mOriginalName = this.mJobName;
				}

				// A job name still empty at this point takes instanceName unchanged.
				if ( this.mJobName.Length == 0 )
				{
					System.Text.StringBuilder fullTitle = new System.Text.StringBuilder();
					fullTitle.AppendFormat( "{0}", instanceName );
					this.mJobName = fullTitle.ToString();
				}
			return true;
			}
			catch( Galvilix.EvriMex.VersionMismatchException )
			{
				// Each failure path below shows a message box and returns false, leaving the
				// chosen destination in place.
				MessageBox.Show( "We're sorry, but the selected destination can not be used because it is was created by an earlier version of Gartelix.  Please delete the folder: "
									+ this.mBackupDestination, 
									"Version Mismatch",
									MessageBoxButtons.OK,
									MessageBoxIcon.Error );
				return false;				
			}
			catch( Galvilix.EvriMex.OwnershipException )
			{
				MessageBox.Show( "The selected destination can not be used because it was created by a different registered copy of Gartelix.  Please select a different folder.",
									"Ownership Mismatch",
									MessageBoxButtons.OK,
									MessageBoxIcon.Error );
				return false;				
			}
			catch( Exception exception )
			{
				MessageBox.Show(	"An exception occurred while validating settings: " + exception.Message, 
									"Unexpected Exception",
									MessageBoxButtons.OK,
									MessageBoxIcon.Error );
				return false;
			}
		}
		
		public bool CommitConfiguration(XMLSettings.Settings settings)
		{
			if ( this.IsDisposed )
				throw new System.ObjectDisposedException( "Object Disposed" );

			// build hashtable from settings object
			bool success = true;
			try
			{
				Hashtable	htConfig = new Hashtable();
			
				string[,] configSettings = settings.GetSettingAll( "ProviderSettings" );
				if ( configSettings != null )
				{
					// Each row of the two-column array is a name and a value, and a later
					// duplicate name overwrites an earlier one. A null array commits an empty
					// table.
					for ( int i = 0; i < configSettings.GetLength( 0 ); ++i )
						htConfig[configSettings[i,0]] = configSettings[i,1];
				}
				
				FileCopyBackupProvider2.CommitConfiguration( htConfig, false );
			}
			catch( System.Exception e )
			{
				DBG.ERROR( e.ToString() );
				success = false;
				// Errors are logged and rethrown, so a failure reaches the caller as an exception
				// instead of a false result.
				throw;
			}
			return success;
		}

		#region Validate Configuration (Check Space On Backup Volume)
		/// <summary>
		/// This method validates the current configuration is valid and that we have
		/// enough space on the backup volume.
		/// </summary>
		/// <param name="config">Configuration to apply</param>
		/// <returns>The amount of space needed to satisfy operation</returns>
		public SpaceInfo ValidateConfiguration( XMLSettings.Settings config )
		{
			if ( this.IsDisposed )
				throw new System.ObjectDisposedException( "Object Disposed" );

			try
			{
				// Any error from the provider's configuration and space check is logged, then
				// rethrown.
				return FileCopyBackupProvider2.ValidateConfiguration( config );
			}
			catch( Exception e )
			{
				DBG.ERROR( e.ToString() );
				throw;
			}
		}
		#endregion

		public string GetJobName()	
		{
			return this.mJobName;
		}

		public void SetJobName( string name )
		{
			this.mJobName = name;
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(HardDiskBackupProvider2ConfigPanelLANRAVEX));
			this.label3 = new System.Windows.Forms.Label();
			this.label1 = new System.Windows.Forms.Label();
			this.mBackupDestinationLinkLabel = new System.Windows.Forms.LinkLabel();
			this.label2 = new System.Windows.Forms.Label();
			this.label4 = new System.Windows.Forms.Label();
			this.mVersionCountTextBox = new System.Windows.Forms.TextBox();
			this.mFolderBrowserDialog = new System.Windows.Forms.FolderBrowserDialog();
			this.pictureBox1 = new System.Windows.Forms.PictureBox();
			this.mSecurityGroupBox = new System.Windows.Forms.GroupBox();
			this.mSecureRadioButton = new System.Windows.Forms.RadioButton();
			this.mAccessibleRadioButton = new System.Windows.Forms.RadioButton();
			this.mSecurityGroupBox.SuspendLayout();
			this.SuspendLayout();
			// 
			// label3
			// 
			this.label3.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.label3.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.label3.Location = new System.Drawing.Point(64, 8);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(384, 20);
			this.label3.TabIndex = 7;
			this.label3.Text = "Backs up files to a folder on the local computer.";
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.label1.Font = new System.Drawing.Font("Tahoma", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.label1.Location = new System.Drawing.Point(64, 32);
			this.label1.Name = "label1";
			this.label1.TabIndex = 8;
			this.label1.Text = "Back up files to:";
			// 
			// mBackupDestinationLinkLabel
			// 
			this.mBackupDestinationLinkLabel.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.mBackupDestinationLinkLabel.Font = new System.Drawing.Font("Tahoma", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.mBackupDestinationLinkLabel.Location = new System.Drawing.Point(176, 32);
			this.mBackupDestinationLinkLabel.Name = "mBackupDestinationLinkLabel";
			this.mBackupDestinationLinkLabel.Size = new System.Drawing.Size(272, 40);
			this.mBackupDestinationLinkLabel.TabIndex = 1;
			this.mBackupDestinationLinkLabel.TabStop = true;
			this.mBackupDestinationLinkLabel.Text = "Click here to select backup folder";
			this.mBackupDestinationLinkLabel.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.mBackupDestinationLinkLabel_LinkClicked);
			// 
			// label2
			// 
			this.label2.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.label2.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.label2.Location = new System.Drawing.Point(64, 84);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(62, 17);
			this.label2.TabIndex = 8;
			this.label2.Text = "Keep up to ";
			this.label2.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// label4
			// 
			this.label4.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.label4.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.label4.Location = new System.Drawing.Point(168, 84);
			this.label4.Name = "label4";
			this.label4.Size = new System.Drawing.Size(104, 17);
			this.label4.TabIndex = 8;
			this.label4.Text = "versions of each file";
			this.label4.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// mVersionCountTextBox
			// 
			this.mVersionCountTextBox.AutoSize = false;
			this.mVersionCountTextBox.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.mVersionCountTextBox.Location = new System.Drawing.Point(120, 82);
			this.mVersionCountTextBox.Name = "mVersionCountTextBox";
			this.mVersionCountTextBox.Size = new System.Drawing.Size(40, 20);
			this.mVersionCountTextBox.TabIndex = 11;
			this.mVersionCountTextBox.Text = "3";
			// 
			// pictureBox1
			// 
			this.pictureBox1.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox1.Image")));
			this.pictureBox1.Location = new System.Drawing.Point(8, 8);
			this.pictureBox1.Name = "pictureBox1";
			this.pictureBox1.Size = new System.Drawing.Size(48, 48);
			this.pictureBox1.TabIndex = 13;
			this.pictureBox1.TabStop = false;
			// 
			// mSecurityGroupBox
			// 
			this.mSecurityGroupBox.Controls.Add(this.mSecureRadioButton);
			this.mSecurityGroupBox.Controls.Add(this.mAccessibleRadioButton);
			this.mSecurityGroupBox.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.mSecurityGroupBox.Location = new System.Drawing.Point(32, 188);
			this.mSecurityGroupBox.Name = "mSecurityGroupBox";
			this.mSecurityGroupBox.Size = new System.Drawing.Size(424, 64);
			this.mSecurityGroupBox.TabIndex = 15;
			this.mSecurityGroupBox.TabStop = false;
			this.mSecurityGroupBox.Text = "Make my files";
			this.mSecurityGroupBox.Visible = false;
			// 
			// mSecureRadioButton
			// 
			this.mSecureRadioButton.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.mSecureRadioButton.Location = new System.Drawing.Point(8, 16);
			this.mSecureRadioButton.Name = "mSecureRadioButton";
			this.mSecureRadioButton.Size = new System.Drawing.Size(408, 16);
			this.mSecureRadioButton.TabIndex = 5;
			this.mSecureRadioButton.TabStop = true;
			this.mSecureRadioButton.Text = "Secure -- files are encrypted and can be restored only from within Gartelix";
			// 
			// mAccessibleRadioButton
			// 
			this.mAccessibleRadioButton.Checked = true;
			this.mAccessibleRadioButton.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.mAccessibleRadioButton.Location = new System.Drawing.Point(8, 40);
			this.mAccessibleRadioButton.Name = "mAccessibleRadioButton";
			this.mAccessibleRadioButton.Size = new System.Drawing.Size(408, 16);
			this.mAccessibleRadioButton.TabIndex = 6;
			this.mAccessibleRadioButton.TabStop = true;
			this.mAccessibleRadioButton.Text = "Accessible -- files are accessible from within Windows, but are not encrypted";
			// 
			// HardDiskBackupProvider2ConfigPanelLANRAVEX
			// 
			this.BackColor = System.Drawing.Color.White;
			this.Controls.Add(this.mSecurityGroupBox);
			this.Controls.Add(this.pictureBox1);
			this.Controls.Add(this.mVersionCountTextBox);
			this.Controls.Add(this.mBackupDestinationLinkLabel);
			this.Controls.Add(this.label3);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.label4);
			this.Controls.Add(this.label1);
			this.Name = "HardDiskBackupProvider2ConfigPanelLANRAVEX";
			this.Size = new System.Drawing.Size(476, 260);
			this.Load += new System.EventHandler(this.HardDiskBackupProvider2ConfigPanel_Load);
			this.mSecurityGroupBox.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		private void mBackupDestinationLinkLabel_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
		{
			// Open the your computer folder browser and allow the user to select a valid backup drive
			Galvilix.EvriMex.UI.DriveFolderBrowser browser = new Galvilix.EvriMex.UI.DriveFolderBrowser();
			// The browser opens at the current destination when there is one.
			if ( mBackupDestination != null )
				browser.SelectedPath = mBackupDestination;

			if ( browser.ShowDialog() == DialogResult.OK )
			{
				// Only a non-null DirectoryInfo from the browser updates the destination and the
				// label. Cancelling leaves both unchanged.
				DirectoryInfo info = browser.info;
				if ( info != null )
				{
					mBackupDestination = info.FullName;
					this.mBackupDestinationLinkLabel.Text = info.FullName;
				}
			}
		}
	
		#region Get Space Information
		/// <summary>
		/// This method returns the drive space available information for a drive letter obtained
		/// from the configuration passed as an argument.
		/// </summary>
		/// <param name="config">Configuration of backup provider.</param>
		/// <returns>Total and free space information about the backup provider</returns>
		public SpaceInfo GetSpaceInformation( XMLSettings.Settings config )
		{
			if ( this.IsDisposed )
				throw new System.ObjectDisposedException( "Object Disposed" );
			// Unlike ValidateConfiguration, errors from the provider pass through here without
			// being logged.
			return FileCopyBackupProvider2.GetSpaceInformation( config );
		}
		#endregion

		private void HardDiskBackupProvider2ConfigPanel_Load(object sender, System.EventArgs e)
		{

		}

		#region IProviderConfigPanel forms the other callers use
		/// <summary>
		/// These overloads ignore the extra drive letter, rule table, task and flag arguments and
		/// reuse the shorter forms.
		/// </summary>
		public void Initialize(XMLSettings.Settings settings, bool creating, string driveLetter) { Initialize(settings, creating); }
		public void Initialize(XMLSettings.Settings settings, bool creating, Hashtable ruleConfig) { Initialize(settings, creating); }
		public bool CommitConfiguration(XMLSettings.Settings settings, RuleTask task, bool bCopyOneClick) { return CommitConfiguration(settings); }
		/// <summary>
		/// When 'provider_instance_settings' is missing, settings is null, so GetSettingAll throws
		/// NullReferenceException, which is logged and rethrown. A value of another type makes the
		/// cast throw InvalidCastException.
		/// </summary>
		public bool CommitConfiguration(Hashtable config) { return CommitConfiguration((XMLSettings.Settings)config["provider_instance_settings"]); }
		public string GetTask() { return string.Empty; }
		public void HideOptionsPanel() { }
		/// <summary>
		/// Both checks use the current destination and job name, so they reflect whatever
		/// Initialize, ValidateSettings or the link click last set.
		/// </summary>
		public bool IsV1Job() { return FileCopyBackupProvider2.IsV1Job(mBackupDestination, mJobName); }
		public bool IsPasswordValid(string jobPassword) { return FileCopyBackupProvider2.IsPasswordValid(mBackupDestination, mJobName, jobPassword); }
		#endregion
	}
}

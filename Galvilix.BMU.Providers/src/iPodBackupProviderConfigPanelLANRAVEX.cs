using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Resources;
using System.Text;
using System.Threading;
using System.Windows.Forms;

using Galvilix.EvriMex;
using Galvilix.EvriMex.Providers;
using Galvilix.EvriMex.UI;
using Galvilix.EvriMex.Utility;
using Galvilix.EvriMex.DataAccess;

using Galvilix.Interop;
using Galvilix.Utility;
using DriveInfo = Galvilix.Interop.DriveInfo;

namespace Galvilix.BMU.Providers
{
	/// <summary>
	/// Settings panel for a backup job whose destination is a removable iPod drive. It lists
	/// matching drives, follows arrivals of new ones, and hands commit, validation and space checks
	/// to FileCopyBackupProvider2.
	/// </summary>
	public sealed class iPodBackupProviderConfigPanelLANRAVEX : System.Windows.Forms.UserControl, IProviderConfigPanel
	{
		#region Fields

			private System.Windows.Forms.Label label3;
			private System.Windows.Forms.Label label1;
			private System.Windows.Forms.Label label2;
			private System.Windows.Forms.ComboBox mDestHardwareDriveLetterComboBox;
			private DeviceEventWatcher mDeviceEventWatcher					= null;
			private Thread mDetectUSBThread									= null;
			private DriveInfo mDetectedDrive								= null;
			private string mJobName											= String.Empty;
			private XMLSettings.Settings mInitialSettings					= null;
			private System.Windows.Forms.TextBox mVersionCountTextBox;
			private System.Windows.Forms.Label label4;
			private System.Windows.Forms.Label label5;
			private System.Windows.Forms.PictureBox pictureBox1;
			private System.Windows.Forms.GroupBox mSecurityGroupBox;
			private System.Windows.Forms.RadioButton mSecureRadioButton;
			private System.Windows.Forms.RadioButton mAccessibleRadioButton;
			/// <summary> 
			/// Required designer variable.
			/// </summary>
			private System.ComponentModel.Container components = null;

		#endregion

		#region Constructors

			/// <summary>
			/// Public constructor.
			/// </summary>
			public iPodBackupProviderConfigPanelLANRAVEX()
			{
				InitializeComponent();
			}

		#endregion

		#region Public Methods

			/// <summary>
			/// Clean up any resources being used.
			/// </summary>
			protected override void Dispose( bool disposing )
			{
				// Repeated Dispose calls do nothing once the control is disposed.
				if( !IsDisposed )
				{
					try
					{
						if( disposing )
						{
							// Releasing the handle stops the watcher from receiving the parent
							// form's messages after this panel is gone.
							if( mDeviceEventWatcher != null )
								mDeviceEventWatcher.ReleaseHandle();

							if( mDetectUSBThread != null )
							{
								mDetectUSBThread.Abort();
								// Join waits until the aborted thread has actually exited before
								// the reference is cleared.
								mDetectUSBThread.Join();  // guarantees thread has exited
								mDetectUSBThread = null;
							}

							if( components != null )
								components.Dispose();
						}
					}
					finally	
					{
						// An error in base disposal is logged and not rethrown, so cleanup above
						// is never masked by it.
						try { base.Dispose( disposing ); } catch( Exception e ) { DBG.ERROR( e.ToString() ); }
					}
				}
			}

			/// <summary>
			/// Initialize this configuration panel by copying the values stored in the given
			/// settings into the configuration panel's UI.
			/// </summary>
			/// <param name="settings">Stored settings to initialize the UI with.</param>
			/// <param name="creating">True if this job is new, false if it already existed.</param>
			public void Initialize( XMLSettings.Settings settings, bool creating )
			{
				if( IsDisposed )
					throw new ObjectDisposedException( "Object Disposed" );

				this.mInitialSettings = settings;

				// Get all available devices
				IEnumerable drives = DriveInfo.GetAllDrives();
                     
				this.mDestHardwareDriveLetterComboBox.Items.Clear();
				foreach( DriveInfo drive in drives )
				{
					// don't want floppy drive selection
					if( 0 != String.Compare( drive.Name, "A:\\", true )
						&& drive.DriveType == DriveInfo.DeviceType.DRIVE_REMOVABLE
						&& OLUtility.IsIPod( drive.Name ) )
						this.mDestHardwareDriveLetterComboBox.Items.Add( drive );
				}

				// Pre-select the first detected iPod so SelectedItem is not null when nothing is
				// stored.
				if( this.mDestHardwareDriveLetterComboBox.Items.Count > 0 )
					this.mDestHardwareDriveLetterComboBox.SelectedIndex = 0;

				if( null != settings )
				{
					String driveParam = settings.GetSettingStr( "ProviderSettings",
						"dest", null );
					// A stored destination is selected over the first detected drive. It is added
					// to the list even if that drive is not plugged in now.
					if( null != driveParam )
					{
						DriveInfo savedDrive = new DriveInfo( driveParam );
						// Add this drive to the list so that it can still be selected
						// even if the drive is currently offline.
						SetDrive( savedDrive );
					}

					// A missing "secure" key defaults to true. A stored value other than "True" or
					// "False" (any case) makes Convert.ToBoolean throw FormatException.
					if( System.Convert.ToBoolean( settings.GetSettingStr( "ProviderSettings", "secure", Boolean.TrueString ) ) )
                    {
						mSecureRadioButton.Checked = true;
						mAccessibleRadioButton.Checked = false;
                    }
					else
					{
						mSecureRadioButton.Checked = false;
						mAccessibleRadioButton.Checked = true;
					}

					// A missing "revisions" key shows 2 versions, the same as the designer
					// default.
					this.mVersionCountTextBox.Text = settings.GetSettingStr( "ProviderSettings", "revisions", "2" );
				}

				// iPod src and dest can not be changed after they are set.
				// If you really want to back up to another source, create a new job.
				if( !creating )
				{
					// For an existing job, the destination and security choice are locked. Only
					// the version count stays editable.
					this.mDestHardwareDriveLetterComboBox.Enabled = false;
					this.mSecureRadioButton.Enabled = false;
					this.mAccessibleRadioButton.Enabled = false;
				}

				// This hooks the watcher to ParentForm.Handle, so the panel must already sit on a
				// form when Initialize runs. Each call creates and assigns a new watcher.
				DoDetectiPod();
			}

			/// <summary>
			/// Serialize the current UI settings into an XMLSettings object.  This object
			/// can be validated and later passed to the provider to use in backups.
			/// </summary>
			/// <returns>An XMLSettings object containing the current UI settings.</returns>
			public XMLSettings.Settings SerializeSettings()
			{
				if( IsDisposed )
					throw new ObjectDisposedException( "Object Disposed" );

				// GetTempFileName creates an empty file. With no initial settings it is deleted,
				// so the new settings object starts at a path with no file. Otherwise the stored
				// file is copied over it, so keys not written below keep their stored values.
				String filename = Path.GetTempFileName();

				if( null == this.mInitialSettings )
					File.Delete( filename );
				else
					File.Copy( this.mInitialSettings.XMLFileName, filename, true );

				XMLSettings.Settings settings = new XMLSettings.Settings( "", filename );
				// A drive must be selected: a null SelectedItem throws here. ValidateSettings
				// returns false in that case, so it should run first.
				settings.SaveSettingStr( "ProviderSettings", "dest",
					((DriveInfo)this.mDestHardwareDriveLetterComboBox.SelectedItem).Name );

				settings.SaveSettingStr( "ProviderSettings", "usermachine", this.mJobName );

				settings.SaveSettingStr( "ProviderSettings", "secure", mSecureRadioButton.Checked.ToString() );
				// Convert.ToInt32 throws FormatException on non-numeric text such as "two".
				// ValidateSettings checks the count before this is reached.
				settings.SaveSettingInt( "ProviderSettings", "revisions", Convert.ToInt32( this.mVersionCountTextBox.Text ) );

				return settings;
			}

			/// <summary>
			/// Validate that the current configuration settings won't cause errors when writing 
			/// to a backup provider.
			/// </summary>
			/// <param name="instanceID">The ID of the job.</param>
			/// <param name="instanceName">The name of the job, as entered by the user.</param>
			/// <param name="ruleConfig">
			/// Any configuration done to this job's rules or exclude list.  May be null if nothing was changed.
			/// </param>
			/// <returns>
			/// True if settings are valid, false if the current UI settings cannot produce
			/// valid results in a backup.  The UI may have the wrong path selected, for instance.
			/// </returns>
			public bool ValidateSettings( String instanceID, String instanceName, Hashtable ruleConfig )
			{
				if( IsDisposed )
					throw new ObjectDisposedException( "Object Disposed" );

				try
				{
					if( null == this.mDestHardwareDriveLetterComboBox.SelectedItem )
						return false;

					String clad = ((DriveInfo)this.mDestHardwareDriveLetterComboBox.SelectedItem).Name;

					// The drive root must exist, which also fails when the selected drive is
					// offline.
					if( !Directory.Exists( clad ) )
						return false;

					// Check versions
					bool validVersions = true;
					int versions;
					try
					{
						versions = Convert.ToInt32( this.mVersionCountTextBox.Text );
						// Zero and negative counts are rejected. Text that fails to parse lands in
						// the catch and is treated the same way.
						if( versions < 1 )
							validVersions = false;
					}
					catch( Exception )
					{
						validVersions = false;
					}

					if( !validVersions )
					{
						MessageBox.Show( "Invalid number of versions.  Please enter a number " +
							"greater than or equal to one.", "Invalid Versions",
							MessageBoxButtons.OK, MessageBoxIcon.Error );

						// Reset to the smallest valid count and focus the box so the user can
						// correct it.
						this.mVersionCountTextBox.Text = "1";
						this.mVersionCountTextBox.SelectAll();
						this.mVersionCountTextBox.Focus();

						return false;
					}

					string[] instanceNames = FileCopyBackupProvider2.GetExistingStoreInstanceNames( ((DriveInfo)this.mDestHardwareDriveLetterComboBox.SelectedItem).Name );
					// Only expect to select a job name if iPod contains backups from other jobs
					if( instanceNames.Length > 0 )
					{
						SelectStoreJobForm selectConfig = new SelectStoreJobForm( instanceNames, instanceName );
						DialogResult result = selectConfig.ShowDialog();

						// Cancelling the dialog fails validation. An OK with an empty selection
						// keeps the current job name.
						if( DialogResult.OK == result )
						{
							if( selectConfig.JobName.Length > 0 )
								this.mJobName = selectConfig.JobName;
						}
						else
							return false;
					}

					// With no name chosen or set beforehand, the job name becomes instanceName.
					// For example, "Laptop" gives "Laptop".
					if( this.mJobName.Length == 0 )
					{
						// Reuse job name for this instance
						StringBuilder name = new StringBuilder();
						name.AppendFormat( "{0}", instanceName );
						this.mJobName = name.ToString();
					}

					return true;
				}
				catch( VersionMismatchException )
				{
					MessageBox.Show( "We're sorry, but the selected destination can not be used " +
						"because it is was created by an earlier version of Gartelix.  Please delete " +
						"the Gartelix folder on your iPod.", "Version Mismatch",
						MessageBoxButtons.OK, MessageBoxIcon.Error );
					return false;
				}
				catch( OwnershipException )
				{
					MessageBox.Show( "The selected iPod can not be used because it is being used by a " +
						"different registered copy of Gartelix.", "Ownership Mismatch",
						MessageBoxButtons.OK, MessageBoxIcon.Error );
					return false;
				}
				catch( Exception e )
				{
					MessageBox.Show( "An exception occurred while validating settings: " + e.Message, "Unexpected Exception",
						MessageBoxButtons.OK, MessageBoxIcon.Error );
					return false;
				}
			}

			/// <summary>
			/// Get the name of the backup job.
			/// </summary>
			/// <returns>The user selected backup job name.</returns>
			public String GetJobName()
			{
				return this.mJobName;
			}

			/// <summary>
			/// Set the name of the backup job.
			/// </summary>
			/// <param name="name">The user selected backup job name.</param>
			public void SetJobName( String name )
			{
				this.mJobName = name;
			}

			/// <summary>
			/// Execute the list of commit commands for the last seen configuration.  The
			/// provider settings are handed to the file copy backup provider to commit.
			/// </summary>
			/// <param name="settings">The serialized UI settings.</param>
			/// <returns>True on success, false on error.</returns>
			public bool CommitConfiguration( XMLSettings.Settings settings )
			{
				if( IsDisposed )
					throw new ObjectDisposedException( "Object Disposed" );

				bool success = true;

				try
				{
					Hashtable prov = new Hashtable();
					String[,] settArr = settings.GetSettingAll( "ProviderSettings" );
					if( settArr != null )
					{
						// Each row of the array is a key/value pair. If a key repeats, the later
						// row overwrites the earlier one.
						for( int i = 0; i < settArr.GetLength( 0 ); i++ )
						{
							prov[ settArr[ i, 0 ] ] = settArr[ i, 1 ];
						}
					}
					FileCopyBackupProvider2.CommitConfiguration( prov, false );
				}
				catch( Exception e )
				{
					// The failure is logged and then rethrown, so callers see it as an exception
					// rather than a false return.
					DBG.ERROR( e.ToString() );
					success = false;
					throw;
				}
				return success;
			}

			/// <summary>
			/// Validate that the current configuration settings won't cause errors when
			/// writing to a backup provider.  Check for space issues etc.
			/// </summary>
			/// <param name="config">
			/// A serialized config for this provider.  Typically this object will be the
			/// result of a call to SerializeSettings.
			/// </param>
			/// <returns>
			/// Space information for the given configuration, as computed by the file copy
			/// backup provider.
			/// </returns>
			public SpaceInfo ValidateConfiguration( XMLSettings.Settings config )
			{
				if( IsDisposed )
					throw new ObjectDisposedException( "Object Disposed" );

				// Validation is delegated to the file copy backup provider
				try
				{
					// Exceptions from the provider are logged here and passed on unchanged.
					return FileCopyBackupProvider2.ValidateConfiguration( config );
				}
				catch( Exception e )
				{
					DBG.ERROR( e.ToString() );
					throw;
				}
			}

		#endregion

		#region Device Event Handling

			/// <summary>
			/// Device arrival messages reach this panel by subclassing the parent form's window.
			/// </summary>
			private void DoDetectiPod()
			{
				mDeviceEventWatcher = new DeviceEventWatcher();
				mDeviceEventWatcher.Notify += new DeviceEventHandler( this.mDeviceEventWatcher_Notify );
				mDeviceEventWatcher.AssignHandle( ParentForm.Handle );
			}

		#endregion

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(iPodBackupProviderConfigPanelLANRAVEX));
			this.label3 = new System.Windows.Forms.Label();
			this.label1 = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			this.mDestHardwareDriveLetterComboBox = new System.Windows.Forms.ComboBox();
			this.mVersionCountTextBox = new System.Windows.Forms.TextBox();
			this.label4 = new System.Windows.Forms.Label();
			this.label5 = new System.Windows.Forms.Label();
			this.pictureBox1 = new System.Windows.Forms.PictureBox();
			this.mSecurityGroupBox = new System.Windows.Forms.GroupBox();
			this.mSecureRadioButton = new System.Windows.Forms.RadioButton();
			this.mAccessibleRadioButton = new System.Windows.Forms.RadioButton();
			this.mSecurityGroupBox.SuspendLayout();
			this.SuspendLayout();
			// 
			// label3
			// 
			this.label3.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.label3.Location = new System.Drawing.Point(72, 0);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(368, 16);
			this.label3.TabIndex = 22;
			this.label3.Text = "Synchronize files and update your Outlook information on your iPod.";
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Font = new System.Drawing.Font("Tahoma", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.label1.Location = new System.Drawing.Point(72, 48);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(72, 19);
			this.label1.TabIndex = 24;
			this.label1.Text = "Back up to:";
			// 
			// label2
			// 
			this.label2.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.label2.ForeColor = System.Drawing.Color.Red;
			this.label2.Location = new System.Drawing.Point(72, 24);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(360, 16);
			this.label2.TabIndex = 22;
			this.label2.Text = "Insert your iPod device now, or select the device\'s drive letter below.";
			// 
			// mDestHardwareDriveLetterComboBox
			// 
			this.mDestHardwareDriveLetterComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.mDestHardwareDriveLetterComboBox.Font = new System.Drawing.Font("Tahoma", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.mDestHardwareDriveLetterComboBox.Location = new System.Drawing.Point(144, 48);
			this.mDestHardwareDriveLetterComboBox.Name = "mDestHardwareDriveLetterComboBox";
			this.mDestHardwareDriveLetterComboBox.Size = new System.Drawing.Size(304, 24);
			this.mDestHardwareDriveLetterComboBox.Sorted = true;
			this.mDestHardwareDriveLetterComboBox.TabIndex = 25;
			// 
			// mVersionCountTextBox
			// 
			this.mVersionCountTextBox.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.mVersionCountTextBox.Location = new System.Drawing.Point(128, 86);
			this.mVersionCountTextBox.Name = "mVersionCountTextBox";
			this.mVersionCountTextBox.Size = new System.Drawing.Size(40, 21);
			this.mVersionCountTextBox.TabIndex = 29;
			this.mVersionCountTextBox.Text = "2";
			// 
			// label4
			// 
			this.label4.AutoSize = true;
			this.label4.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.label4.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.label4.Location = new System.Drawing.Point(72, 88);
			this.label4.Name = "label4";
			this.label4.Size = new System.Drawing.Size(62, 17);
			this.label4.TabIndex = 27;
			this.label4.Text = "Keep up to ";
			this.label4.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// label5
			// 
			this.label5.AutoSize = true;
			this.label5.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.label5.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.label5.Location = new System.Drawing.Point(176, 88);
			this.label5.Name = "label5";
			this.label5.Size = new System.Drawing.Size(104, 17);
			this.label5.TabIndex = 28;
			this.label5.Text = "versions of each file";
			this.label5.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// pictureBox1
			// 
			this.pictureBox1.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox1.Image")));
			this.pictureBox1.Location = new System.Drawing.Point(8, 8);
			this.pictureBox1.Name = "pictureBox1";
			this.pictureBox1.Size = new System.Drawing.Size(48, 48);
			this.pictureBox1.TabIndex = 31;
			this.pictureBox1.TabStop = false;
			// 
			// mSecurityGroupBox
			// 
			this.mSecurityGroupBox.Controls.Add(this.mSecureRadioButton);
			this.mSecurityGroupBox.Controls.Add(this.mAccessibleRadioButton);
			this.mSecurityGroupBox.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.mSecurityGroupBox.Location = new System.Drawing.Point(40, 184);
			this.mSecurityGroupBox.Name = "mSecurityGroupBox";
			this.mSecurityGroupBox.Size = new System.Drawing.Size(424, 64);
			this.mSecurityGroupBox.TabIndex = 32;
			this.mSecurityGroupBox.TabStop = false;
			this.mSecurityGroupBox.Text = "Make my files";
			this.mSecurityGroupBox.Visible = false;
			// 
			// mSecureRadioButton
			// 
			this.mSecureRadioButton.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.mSecureRadioButton.Location = new System.Drawing.Point(8, 16);
			this.mSecureRadioButton.Name = "mSecureRadioButton";
			this.mSecureRadioButton.Size = new System.Drawing.Size(392, 16);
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
			// iPodBackupProviderConfigPanelLANRAVEX
			// 
			this.BackColor = System.Drawing.Color.White;
			this.Controls.Add(this.mSecurityGroupBox);
			this.Controls.Add(this.pictureBox1);
			this.Controls.Add(this.mVersionCountTextBox);
			this.Controls.Add(this.label4);
			this.Controls.Add(this.label5);
			this.Controls.Add(this.mDestHardwareDriveLetterComboBox);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.label3);
			this.Controls.Add(this.label2);
			this.Name = "iPodBackupProviderConfigPanelLANRAVEX";
			this.Size = new System.Drawing.Size(480, 260);
			this.mSecurityGroupBox.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		// ** HANDLERS ** //

		/// <summary>
		/// This method is called when a removable storage device has been mounted. 
		/// Check the device to see if it is an iPod and add it to the combo if so.
		/// </summary>
		/// <param name="o"></param>
		/// <param name="a"></param>
		private void mDeviceEventWatcher_Notify( object o, DeviceEventArgs a )
		{
			// Only arrivals are handled. A drive that is removed stays in the list.
			if( DeviceEventArgs.EventType.DeviceArrived == a.Event )
			{
				StringBuilder name = new StringBuilder();
				// Builds the root path from the letter; for example, 'F' gives "F:\".
				name.AppendFormat( "{0}:\\", a.DriveLetter );
				DriveInfo info = new DriveInfo( name.ToString() );
				// The same removable-and-iPod test as in Initialize. The floppy check is not
				// repeated here.
				if( info.DriveType == DriveInfo.DeviceType.DRIVE_REMOVABLE
					&& OLUtility.IsIPod( info.Name ) )
				{
					this.mDetectedDrive = info;
					SetDrive( info );
				}
			}
		}

		/// <summary>
		/// Set the drive combo box to the given DriveInfo.  Add the item if the combo
		/// doesn't already have that path in its list.
		/// </summary>
		/// <param name="info">DriveInfo item to set the combo box to.</param>
		private void SetDrive( DriveInfo info )
		{
			try
			{
				// The match is on the item's display text. A saved drive that is already listed is
				// selected instead of being added a second time.
				int index = this.mDestHardwareDriveLetterComboBox.FindStringExact( info.ToString(), -1 );
				if( index == -1 )
				{
					this.mDestHardwareDriveLetterComboBox.Items.Add( info );
					// The combo is Sorted, so the added item may not land at the end. Its index is
					// looked up again after the Add.
					index = this.mDestHardwareDriveLetterComboBox.FindStringExact( info.ToString(), -1 );
					this.mDestHardwareDriveLetterComboBox.SelectedIndex = index;
				}
				else
					this.mDestHardwareDriveLetterComboBox.SelectedIndex = index;
			}
			catch( Exception e )
			{
				// A failure to select the drive is logged only, and the combo keeps its current
				// selection.
				DBG.ERROR( e.Message );
			}
		}

		/// <summary>
		/// Calculate the free space and used space for the given config.
		/// </summary>
		/// <param name="config">XMLSettings containing config for the provider.</param>
		/// <returns>SpaceInfo object containing items to store in the clad header.</returns>
		public SpaceInfo GetSpaceInformation( XMLSettings.Settings config )
		{
			if( IsDisposed )
				throw new ObjectDisposedException( "Object Disposed" );

			// Delegate the calculation to the file copy backup provider.
			return FileCopyBackupProvider2.GetSpaceInformation( config );
		}

		#region IProviderConfigPanel forms the other callers use
		public void Initialize(XMLSettings.Settings settings, bool creating, string driveLetter) { Initialize(settings, creating); }
		public void Initialize(XMLSettings.Settings settings, bool creating, Hashtable ruleConfig) { Initialize(settings, creating); }
		public bool CommitConfiguration(XMLSettings.Settings settings, RuleTask task, bool bCopyOneClick) { return CommitConfiguration(settings); }
		public bool CommitConfiguration(Hashtable config) { return CommitConfiguration((XMLSettings.Settings)config["provider_instance_settings"]); }
		public string GetTask() { return string.Empty; }
		public void HideOptionsPanel() { }
		public bool IsV1Job() { return FileCopyBackupProvider2.IsV1Job(((DriveInfo)mDestHardwareDriveLetterComboBox.SelectedItem).Name, mJobName); }
		public bool IsPasswordValid(string jobPassword) { return FileCopyBackupProvider2.IsPasswordValid(((DriveInfo)mDestHardwareDriveLetterComboBox.SelectedItem).Name, mJobName, jobPassword); }
		#endregion
	}
}

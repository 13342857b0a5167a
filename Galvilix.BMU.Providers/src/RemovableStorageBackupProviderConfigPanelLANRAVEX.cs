using System;
using System.IO;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Text;
using System.Threading;
using System.Windows.Forms;

using Galvilix.Utility;
using Galvilix.Interop;
using Galvilix.EvriMex;
using Galvilix.EvriMex.Utility;
using Galvilix.EvriMex.UI;
using Settings = XMLSettings.Settings;
using DriveInfo = Galvilix.Interop.DriveInfo;
using Galvilix.EvriMex.Providers;
using Galvilix.EvriMex.DataAccess;

namespace Galvilix.BMU.Providers
{
	public sealed class RemovableStorageBackupProviderConfigPanelLANRAVEX : System.Windows.Forms.UserControl, IProviderConfigPanel
	{
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.ComboBox mDestHardwareDriveLetterComboBox;
		private DeviceEventWatcher mDeviceEventWatcher = null;
		private Thread mDetectUSBThread;
		private Settings mInitialSettings;
		private string mOriginalDestinationValue = string.Empty;
		private string mOriginalName = string.Empty;
		private int mOriginalVersionCount = 0;
		private bool mOriginalSecureEnabled = false;
        private string mJobName = string.Empty;
		private System.Windows.Forms.TextBox mVersionCountTextBox;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.Label label5;
		private System.Windows.Forms.PictureBox pictureBox1;
		private System.Windows.Forms.GroupBox mSecurityGroupBox;
		private System.Windows.Forms.RadioButton mSecureRadioButton;
		private System.Windows.Forms.RadioButton mAccessibleRadioButton;
		private DriveInfo mDetectedDrive = null;


		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;


		#region Construction and Destruction
		public RemovableStorageBackupProviderConfigPanelLANRAVEX() {
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
		}


		protected override void Dispose(bool disposing) {

			// Don't bother disposing of already disposed objects.
			if ( this.IsDisposed )
				return;

			try {
				if ( disposing ) {

					if ( mDeviceEventWatcher != null )
						mDeviceEventWatcher.ReleaseHandle();
							
					// The detection thread is aborted, then joined so it has ended before the
					// components are disposed.
					if ( mDetectUSBThread != null ) {
						mDetectUSBThread.Abort();
						mDetectUSBThread.Join();
						mDetectUSBThread = null;
					}

					if ( components != null )
						components.Dispose();
				}
			}
			finally
			{
				// A failure in base disposal is logged, not rethrown, so Dispose does not throw
				// from here.
				try {
					// Let the base class do what it needs to do.
					base.Dispose( disposing );
				} 
				catch ( System.Exception e ) {
					DBG.ERROR( e.ToString() );
				}
			}
		}
		#endregion


		#region Public Implementation of IProviderConfigPanel
	
		/// <summary>
		///  Initializes the configuration panel.
		/// </summary>
		/// <param name="settings">
		///   The settings object to use when population the controls on the form.
		/// </param>
		/// <param name="creating">
		///   A boolean flag indicating whether or not the form is being created for a new instance.
		///   True if it is for a new instance, false otherwise.
		/// </param>
		public void Initialize( Settings settings, bool creating ) {
			
			if ( this.IsDisposed )
				throw new ObjectDisposedException( "Object Disposed" );

			mInitialSettings = settings;

			// retrieve all local drives installed on this computer and place valid
			// generic hardware drives in the hardware destination combo box
			IEnumerable allDrives = DriveInfo.GetAllDrives();
			// empty the list
			mDestHardwareDriveLetterComboBox.Items.Clear();
			foreach ( DriveInfo configInfo in allDrives ) {
				// A:\ is excluded by name, ignoring case. Only generic-hardware drives are listed.
				if ( ( string.Compare( configInfo.Name, @"A:\", true ) != 0 ) &&
					( configInfo.DriveType == DriveInfo.DeviceType.DRIVE_REMOVABLE ) ) {

					mDestHardwareDriveLetterComboBox.Items.Add( configInfo );
				}
			}
			
			// if no settings, don't set value
			if ( settings != null ) {
				mOriginalName = settings.GetSettingStr( "Instance", "User Name", "<unknown>" );
			
				string tmp = settings.GetSettingStr( "ProviderSettings", "dest", null );
				
				if ( tmp != null ) {
					// The drive is added to the combo even when it is absent from GetAllDrives,
					// for example when the device is unplugged, so the saved destination stays
					// selectable.
					DriveInfo info = new DriveInfo( tmp );
				    SetDrive( info );  
					// Kept in the Name form so ValidateSettings can compare it with the current
					// selection.
					mOriginalDestinationValue = info.Name;
				}

				// A missing "secure" key defaults to true. Convert.ToBoolean throws
				// FormatException if the stored text is not "True" or "False", ignoring case.
				bool isSecure = Convert.ToBoolean( settings.GetSettingStr( "ProviderSettings", "secure", bool.TrueString ) );
				if ( isSecure ) {
					mSecureRadioButton.Checked = true;
					mAccessibleRadioButton.Checked = false;
				}
				else {
					mSecureRadioButton.Checked = false;
					mAccessibleRadioButton.Checked = true;
				}
				mOriginalSecureEnabled = isSecure;
				mVersionCountTextBox.Text = settings.GetSettingStr( "ProviderSettings", "revisions", "2" );
				// Throws if the stored "revisions" value is not an integer; a missing key gives
				// the default of 2.
				mOriginalVersionCount = Convert.ToInt32( mVersionCountTextBox.Text );
			}

			// Don't allow the user to change the destination or security once we've
			// already set it.
			if ( !creating ) {
				mDestHardwareDriveLetterComboBox.Enabled = false;
				mSecureRadioButton.Enabled = false;
				mAccessibleRadioButton.Enabled = false;
			}

			// start USB Watcher
			DoDetectUSB();
		}


		/// <summary>
		///  Serializes the state of the configuration panel into a Settings object.
		/// </summary>
		/// <returns>
		///  The Settings object that holds all the settings in memory.
		/// </returns>
		public Settings SerializeSettings() {
	
			if ( this.IsDisposed )
				throw new ObjectDisposedException( "Object Disposed" );

			// check to see if settings is null.  If it is, create a temp file name.
			// it will be deleted by the calling routine.
			string tempFileName = Path.GetTempFileName(); 
			// GetTempFileName creates an empty file. With no initial settings it is deleted so
			// Settings starts from a missing file; otherwise the initial XML is copied over it so
			// keys not written below keep their earlier values.
			if ( mInitialSettings == null )
				File.Delete( tempFileName );
			else
				File.Copy( mInitialSettings.XMLFileName, tempFileName, true );

			// The caller deletes this temp file; only the four ProviderSettings keys below are
			// overwritten.
			Settings configuration = new Settings( "", tempFileName );
			
			// SelectedItem is cast without a null check, so this assumes ValidateSettings has
			// already returned true for the current selection.
			configuration.SaveSettingStr( "ProviderSettings", "dest", ((DriveInfo)mDestHardwareDriveLetterComboBox.SelectedItem).Name );
            configuration.SaveSettingStr("ProviderSettings", "usermachine", mJobName);
			configuration.SaveSettingStr( "ProviderSettings", "secure",  mSecureRadioButton.Checked.ToString() );
			configuration.SaveSettingInt( "ProviderSettings", "revisions", Convert.ToInt32( mVersionCountTextBox.Text ) );
			return configuration;
		}


		/// <summary>
		///  Validates the settings in the configuration panel.  This includes things like
		///  verifying that required values have been entered, or there isn't a problem
		///  with a particular setting.
		/// </summary>
		/// <param name="instanceID">
		///   The ID of the instance being created.
		/// </param>
		/// <param name="instanceName">
		///   The name of the instance being created.
		/// </param>
		/// <returns>
		///   A boolean flag indicating whether or not the settings are valid. True
		///   indicates that the settings are valid, false otherwise.
		/// </returns>
		public bool ValidateSettings( string instanceID, string instanceName, Hashtable ruleConfig ) {
			
			if ( this.IsDisposed )
				throw new ObjectDisposedException( "Object Disposed" );

			try {

                //Verify device
                if (mDestHardwareDriveLetterComboBox.SelectedItem == null) {

                    return false;
                }

                string selectedDriveString = ((DriveInfo)mDestHardwareDriveLetterComboBox.SelectedItem).Name;

                // does the destination exist?
                // since the destination is for a removable device the directory may not exist if
                // removable storage device is not connected
                if (!Directory.Exists(selectedDriveString)) {

                    MessageBox.Show(this, String.Format("\"{0}\" folder does not exist. Please make sure that your removable storage device is connected", selectedDriveString), "Configuration Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return false;
                }

                //Verify number of versions
                //verify - exactly what did we get?
                bool validValue = true;
                // The version count must parse as an integer of at least 1. Any parse or overflow
                // exception counts as invalid.
                int versionCount;
                try {
                    versionCount = Convert.ToInt32(mVersionCountTextBox.Text);
                    if (versionCount < 1)
                        validValue = false;
                } catch (Exception) {
                    validValue = false;
                }

                if (!validValue) {
                    MessageBox.Show("Invalid number of versions.  Please enter a number greater than or equal to one.", "Invalid Versions", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    // On invalid input the box is reset to "1" and selected, so the user can
                    // accept the value or type over it.
                    mVersionCountTextBox.Text = "1";
                    mVersionCountTextBox.SelectAll();
                    mVersionCountTextBox.Focus();
                    return false;
                }//if (!validValue)

                //Verify the destination
                if ((string.Compare(mOriginalDestinationValue, ((DriveInfo)mDestHardwareDriveLetterComboBox.SelectedItem).Name, true) != 0) ||
				(string.Compare(mOriginalName, instanceName, true) != 0)) {
                    //if there are existing stores on the destination, ask if we should join one
                    string[] names = FileCopyBackupProvider2.GetExistingStoreInstanceNames(((DriveInfo)mDestHardwareDriveLetterComboBox.SelectedItem).Name);
                    // An empty array means no backup set exists on the drive, so no prompt is
                    // shown and the job name is left unchanged.
                    if (names.Length > 0) {
                        SelectStoreJobForm selectStoreJobForm = new SelectStoreJobForm(names, instanceName);

                        // Cancelling the join dialog fails validation and leaves
                        // mOriginalDestinationValue and mOriginalName unchanged, so the prompt
                        // appears again on the next attempt.
                        DialogResult result = selectStoreJobForm.ShowDialog();
                        if (result == DialogResult.OK) {
                            // An OK result with an empty JobName leaves mJobName as it was; the
                            // instance name is then used below.
                            if (selectStoreJobForm.JobName.Length > 0) {
                                mJobName = selectStoreJobForm.JobName;

                                //if we need to replace rules, do that now
                                foreach (string name in names) {
                                    bool found = false;
                                    // When the chosen job already exists on the drive, its
                                    // processing rules are read from the drive and replace the
                                    // rules in ruleConfig.
                                    if (string.Compare(name, mJobName, true) == 0) {
                                        //copy the rules
                                        ProcessingRules replacementRules = FileCopyBackupProvider2.GetExistingProcessingRules(((DriveInfo)mDestHardwareDriveLetterComboBox.SelectedItem).Name, name);
                                        if (replacementRules != null) {
                                            StringBuilder builder = new StringBuilder();
                                            // The rules are stored under "<provider_name>_rules".
                                            // If ruleConfig has no "provider_name" entry, the key
                                            // becomes just "_rules".
                                            builder.AppendFormat("{0}_rules", (string)ruleConfig["provider_name"]);

                                            ruleConfig[builder.ToString()] = replacementRules;
                                        }

                                        found = true;
                                        break;
                                    }

                                    //if the name was not matched, we need to clear out the rules because
                                    //the rules will have been for the matched name, not the entered or selected name
                                    if (!found) {
                                        StringBuilder builder = new StringBuilder();
                                        builder.AppendFormat("{0}_rules", (string)ruleConfig["provider_name"]);

                                        if (ruleConfig["rules"] != null)
                                            ruleConfig[builder.ToString()] = ruleConfig["rules"];
                                    }
                                }
                            }
                        } else
                            return false;
                    }

                    //reset the original destination and name in case they go back to the properties
                    //page and press next again
                    mOriginalDestinationValue = ((DriveInfo)mDestHardwareDriveLetterComboBox.SelectedItem).Name;
                    mOriginalName = mJobName;
                }

                //Set the Job name
                if (mJobName.Length == 0) {
                    StringBuilder builder = new StringBuilder();
                    builder.AppendFormat("{0}", instanceName);

                    mJobName = builder.ToString();
                }

                // VersionMismatchException and OwnershipException come from the store lookup and
                // are turned into specific messages; any other exception fails validation with a
                // generic message.
                return true;
			} catch ( VersionMismatchException ) {

				//push out a message telling the user to choose a different destination
				MessageBox.Show( "The selected destination can not be used because it was created by an earlier version of Gartelix.  Please delete the backup folder \"$BMU$\" on this destination and retry. We apologize for the inconvenience.", "Version Mismatch", MessageBoxButtons.OK, MessageBoxIcon.Error );
				return false;
			} catch ( OwnershipException ) {

				//push out a message telling the user to choose a different destination
				MessageBox.Show( "The selected device can not be used because it is being used by a different registered copy of Gartelix.", "Ownership Mismatch", MessageBoxButtons.OK, MessageBoxIcon.Error );
				return false;

			} catch ( Exception e ) {

				MessageBox.Show( "An exception occurred while validating settings: " + e.Message, "Unexpected Exception", MessageBoxButtons.OK, MessageBoxIcon.Error );
				return false;
			}
		}


		/// <summary>
		///  Commits the panels configuration.  This should take any larger operations
		///  that only need to be done once for all new instances, and do them (like
		///  adding a machine record or something similar)
		/// </summary>
		/// <param name="settings">
		///   The settings object to use when committing the configuration.
		/// </param>
		/// <returns>
		///   A boolean indicating whether or not the committing the configuration was
		///   successful.  True if sucessful, false otherwise.
		/// </returns>
		public bool CommitConfiguration( Settings settings ) {
			
			if ( this.IsDisposed )
				throw new ObjectDisposedException( "Object Disposed" );
	
			bool success = true; 
			try {
				Hashtable configuration = new Hashtable();
				// The flat key/value pairs of ProviderSettings are handed to the provider. A null
				// list commits an empty table.
				string[,] settingList = settings.GetSettingAll( "ProviderSettings" );
				if ( settingList != null ) {
					for ( int i = 0; i < settingList.GetLength( 0 ); i++ )
						configuration[settingList[i,0]] = settingList[i,1];
				}
				FileCopyBackupProvider2.CommitConfiguration( configuration, false );
			} catch ( Exception error ) {
				DBG.ERROR( error.ToString() );
				success = false;
                // The error is logged and then rethrown, so false is never actually returned from
                // this path.
                throw;
			}

			return success;
		}


		/// <summary>
		///  This method takes the current configuration and ensures that it is still valid.  This
		///  *shouldn't* be called for the provider configuration panel we have that represents creating
		///  new instances of this provider, however this method is still implemented and routes this onto
		///  the FileCopyBackupProvider2 in case it gets used in this manner.
		/// </summary>
		/// <param name="config">
		///   The Settings object holding the current configuration.
		/// </param>
		/// <returns>
		///   The space information for the validated configuration.
		/// </returns>
		public SpaceInfo ValidateConfiguration( Settings config ) {
			
			if ( this.IsDisposed )
				throw new ObjectDisposedException( "Object Disposed" );
	
			try {
				// The error is logged and rethrown unchanged to the caller.
				return FileCopyBackupProvider2.ValidateConfiguration( config ); 
			} catch ( Exception e ) {
				DBG.ERROR( e.ToString() );
				throw;
			}
		}

		#endregion Implementation of IProviderConfigPanel


		#region Detect USB Removable device

		/////////////
		// Methods //
		/////////////
		// run USB detection - event driven
		private void DoDetectUSB()
		{
			this.mDeviceEventWatcher = new DeviceEventWatcher();
			this.mDeviceEventWatcher.Notify += new DeviceEventHandler(this.mDeviceEventWatcher_Notify);

			//we must register for messages before using the watcher
			this.mDeviceEventWatcher.AssignHandle(this.ParentForm.Handle);
		}

		public string GetJobName()
		{
			return mJobName;
		}

		public void SetJobName( string name )
		{
			mJobName = name;
		}

		private void InitializeComponent()
		{
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(RemovableStorageBackupProviderConfigPanelLANRAVEX));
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
			// label1
			// 
			this.label1.Font = new System.Drawing.Font("Tahoma", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.label1.Location = new System.Drawing.Point(64, 32);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(72, 19);
			this.label1.TabIndex = 24;
			this.label1.Text = "Back up to:";
			// 
			// label2
			// 
			this.label2.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.label2.ForeColor = System.Drawing.Color.Red;
			this.label2.Location = new System.Drawing.Point(64, 0);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(392, 24);
			this.label2.TabIndex = 22;
			this.label2.Text = "Insert the removable device now, or select the device\'s drive letter below.";
			// 
			// mDestHardwareDriveLetterComboBox
			// 
			this.mDestHardwareDriveLetterComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.mDestHardwareDriveLetterComboBox.Font = new System.Drawing.Font("Tahoma", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.mDestHardwareDriveLetterComboBox.Location = new System.Drawing.Point(152, 32);
			this.mDestHardwareDriveLetterComboBox.Name = "mDestHardwareDriveLetterComboBox";
			this.mDestHardwareDriveLetterComboBox.Size = new System.Drawing.Size(216, 24);
			this.mDestHardwareDriveLetterComboBox.Sorted = true;
			this.mDestHardwareDriveLetterComboBox.TabIndex = 25;
			// 
			// mVersionCountTextBox
			// 
			this.mVersionCountTextBox.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.mVersionCountTextBox.Location = new System.Drawing.Point(120, 70);
			this.mVersionCountTextBox.Name = "mVersionCountTextBox";
			this.mVersionCountTextBox.Size = new System.Drawing.Size(40, 21);
			this.mVersionCountTextBox.TabIndex = 29;
			this.mVersionCountTextBox.Text = "2";
			// 
			// label4
			// 
			this.label4.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.label4.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.label4.Location = new System.Drawing.Point(64, 72);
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
			this.label5.Location = new System.Drawing.Point(168, 72);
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
			// RemovableStorageBackupProviderConfigPanelLANRAVEX
			// 
			this.BackColor = System.Drawing.Color.White;
			this.Controls.Add(this.mSecurityGroupBox);
			this.Controls.Add(this.pictureBox1);
			this.Controls.Add(this.mVersionCountTextBox);
			this.Controls.Add(this.label4);
			this.Controls.Add(this.label5);
			this.Controls.Add(this.mDestHardwareDriveLetterComboBox);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.label2);
			this.Name = "RemovableStorageBackupProviderConfigPanelLANRAVEX";
			this.Size = new System.Drawing.Size(480, 260);
			this.mSecurityGroupBox.ResumeLayout(false);
			this.ResumeLayout(false);
		}


		private void mDeviceEventWatcher_Notify(object o, DeviceEventArgs a)
		{
			// Only arrival events are handled. Removing a device leaves its entry in the combo.
			if (a.Event == Galvilix.Interop.DeviceEventArgsEvent.DBT_DEVICEARRIVAL)
			{
				//set combo if usb
				StringBuilder sb = new StringBuilder();
				// Builds a root path from the drive letter, for example 'E' gives "E:\".
				sb.AppendFormat("{0}:\\", a.DriveLetter);

				DriveInfo info = new DriveInfo(sb.ToString());
				if (info.DriveType == DriveInfo.DeviceType.DRIVE_REMOVABLE)
				{
					// Only generic-hardware arrivals are selected; other device types are ignored.
					this.mDetectedDrive = info;
					SetDrive(info);
				}
			}
		}

		private void SetDrive(DriveInfo info)
		{
			try
			{
				//see if it's already in the combo
				//if not add it and select it
				int index = this.mDestHardwareDriveLetterComboBox.FindStringExact(info.ToString(), -1);
				if (index == -1)
				{
					this.mDestHardwareDriveLetterComboBox.Items.Add(info);
					index = this.mDestHardwareDriveLetterComboBox.FindStringExact(info.ToString(), -1);
					this.mDestHardwareDriveLetterComboBox.SelectedIndex = index;
				}
				else
					this.mDestHardwareDriveLetterComboBox.SelectedIndex = index;
			}
			catch(Exception e)
			{
				// Failures are logged and swallowed, so a drive that cannot be added leaves the
				// current selection as it is.
				DBG.ERROR(e.ToString());
			}
		}

		#endregion Detect USB Removable device

		#region GetSpaceInformation
		public SpaceInfo	GetSpaceInformation( Settings config )
		{
			if ( this.IsDisposed )
				throw new ObjectDisposedException( "Object Disposed" );

			return FileCopyBackupProvider2.GetSpaceInformation( config );
		}
		#endregion GetSpaceInformation

		#region IProviderConfigPanel forms the other callers use
		public void Initialize(Settings settings, bool creating, string driveLetter) { Initialize(settings, creating); }
		public void Initialize(Settings settings, bool creating, Hashtable ruleConfig) { Initialize(settings, creating); }
		public bool CommitConfiguration(Settings settings, RuleTask task, bool bCopyOneClick) { return CommitConfiguration(settings); }
		public bool CommitConfiguration(Hashtable config) { return CommitConfiguration((Settings)config["provider_instance_settings"]); }
		public string GetTask() { return string.Empty; }
		public void HideOptionsPanel() { }
		public bool IsV1Job() { return FileCopyBackupProvider2.IsV1Job(((DriveInfo)mDestHardwareDriveLetterComboBox.SelectedItem).Name, mJobName); }
		public bool IsPasswordValid(string jobPassword) { return FileCopyBackupProvider2.IsPasswordValid(((DriveInfo)mDestHardwareDriveLetterComboBox.SelectedItem).Name, mJobName, jobPassword); }
		#endregion
	}
}

/*
 * Provides a Windows Forms panel for entering the Gallery URL, user name, password and album name
 * of a backup job. Initialize fills the text boxes from the job's Settings under
 * "ProviderSettings", using the provider's key constants. SerializeSettings writes the boxes back
 * into a copy of those settings. ValidateSettings checks that all four fields have text and gives
 * the job a default name. The space and validation queries always report a valid target with
 * unlimited space, and committing stores nothing itself.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;

using System.IO;
using System.Runtime.InteropServices;
using Microsoft.Win32;

using Galvilix.Interop;

using Galvilix.EvriMex.Utility;
using Galvilix.EvriMex.Providers;
using Galvilix.Utility;

using XMLSettings;


namespace Galvilix.BMU.Providers
{
	public class GalleryBackupProviderConfigPanel : System.Windows.Forms.UserControl, IProviderConfigPanel
	{
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.Label mLabelTitle;
		private System.Windows.Forms.Label label1;
		/// <summary>
		/// These four text boxes are the only source that ValidateSettings and SerializeSettings
		/// read from.
		/// </summary>
		private System.Windows.Forms.TextBox mURLTextBox;
		private System.Windows.Forms.TextBox mNameTextBox;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.TextBox mPasswordTextBox;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.TextBox mAlbumTextBox;
		private System.Windows.Forms.Label label5;

		/// <summary>
		/// Kept so SerializeSettings can copy its XML file and so carry over keys this panel does
		/// not edit; it is null when Initialize received null.
		/// </summary>
		private Settings mInitialSettings;

		/// <summary>
		/// Must stay non-null, because ValidateSettings reads its Length. SetJobName(null) would
		/// make that call throw.
		/// </summary>
		private string mJobName = string.Empty;

		/// <summary>
		/// Instantiates the configuration panel of the Gallery version of the BackupProvider, GalleryBackupProvider
		/// </summary>
		public GalleryBackupProviderConfigPanel()
		{
			InitializeComponent();

			// Initialize default settings
			DateTime now = DateTime.Now;
			// The year is padded to four digits and the month and day to two, so month 3 becomes
			// "03" and the album name sorts by date.
			string nowStr = string.Format("{0:d4}{1:d2}{2:d2}", now.Year, now.Month, now.Day);

			// The default looks like "<UserName>_<yyyymmdd>_Album". Initialize overwrites it
			// whenever it is given non-null settings.
			mAlbumTextBox.Text = Environment.UserName + "_" + nowStr + "_Album";
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// The check on IsDisposed keeps components from being disposed twice. Managed
			// components are released only when disposing is true.
			if( !IsDisposed ) 
			{
				if( disposing )
				{
					if(components != null)
					{
						components.Dispose();
					}
				}
			}

			try
			{
				// base.Dispose always runs, but any exception it throws is logged and swallowed
				// rather than passed up.
				base.Dispose( disposing ); // call base class version of dispose as needed
			}
			catch (Exception e)
			{
				DBG.ERROR( e.ToString() );
			}
		}


		/// <summary>
		/// Sets up the configuration panel GUI using the provided xml settings.
		/// </summary>
		/// <param name="settings">The backup job specific settings to use.</param>
		public void Initialize(Settings settings)
		{
			// Saved even when null; SerializeSettings then starts from an empty file instead of a
			// copy.
			mInitialSettings = settings;

			// With non-null settings, a missing key yields "" and replaces the designer text. A
			// job without an AlbumName therefore shows an empty album, and ValidateSettings fails
			// until one is typed.
			if ( settings != null )
			{
				// Get the configuration data, providing a default values as needed
				mURLTextBox.Text = settings.GetSettingStr( "ProviderSettings", GalleryBackupProvider.kConfig_GalleryURL, @"" );
				mNameTextBox.Text = settings.GetSettingStr( "ProviderSettings", GalleryBackupProvider.kConfig_UserName, @"" );
				mPasswordTextBox.Text = settings.GetSettingStr( "ProviderSettings", GalleryBackupProvider.kConfig_Password, @"" );
				mAlbumTextBox.Text = settings.GetSettingStr( "ProviderSettings", GalleryBackupProvider.kConfig_AlbumName, @"" );
			}
		}


		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.label3 = new System.Windows.Forms.Label();
			this.mLabelTitle = new System.Windows.Forms.Label();
			this.label1 = new System.Windows.Forms.Label();
			this.mURLTextBox = new System.Windows.Forms.TextBox();
			this.mNameTextBox = new System.Windows.Forms.TextBox();
			this.label2 = new System.Windows.Forms.Label();
			this.mPasswordTextBox = new System.Windows.Forms.TextBox();
			this.label4 = new System.Windows.Forms.Label();
			this.mAlbumTextBox = new System.Windows.Forms.TextBox();
			this.label5 = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// label3
			// 
			this.label3.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.label3.Location = new System.Drawing.Point(32, 72);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(416, 32);
			this.label3.TabIndex = 13;
			this.label3.Text = "Copies digital photos (.jpg files) from your computer to a Gallery site on the Int" +
    "ernet.";
			// 
			// mLabelTitle
			// 
			this.mLabelTitle.AutoSize = true;
			this.mLabelTitle.Font = new System.Drawing.Font("Tahoma", 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.mLabelTitle.Location = new System.Drawing.Point(125, 24);
			this.mLabelTitle.Name = "mLabelTitle";
			this.mLabelTitle.Size = new System.Drawing.Size(212, 26);
			this.mLabelTitle.TabIndex = 12;
			this.mLabelTitle.Text = "Gallery Backup Provider";
			this.mLabelTitle.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Font = new System.Drawing.Font("Tahoma", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.label1.Location = new System.Drawing.Point(29, 120);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(78, 19);
			this.label1.TabIndex = 14;
			this.label1.Text = "Gallery URL:";
			this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// mURLTextBox
			// 
			this.mURLTextBox.Font = new System.Drawing.Font("Tahoma", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.mURLTextBox.Location = new System.Drawing.Point(104, 120);
			this.mURLTextBox.Name = "mURLTextBox";
			this.mURLTextBox.Size = new System.Drawing.Size(352, 23);
			this.mURLTextBox.TabIndex = 20;
			this.mURLTextBox.Text = @"http://www.photos.example/gallery";
			// 
			// mNameTextBox
			// 
			this.mNameTextBox.Font = new System.Drawing.Font("Tahoma", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.mNameTextBox.Location = new System.Drawing.Point(104, 153);
			this.mNameTextBox.Name = "mNameTextBox";
			this.mNameTextBox.Size = new System.Drawing.Size(352, 23);
			this.mNameTextBox.TabIndex = 20;
			this.mNameTextBox.Text = @"admin";
			// 
			// label2
			// 
			this.label2.AutoSize = true;
			this.label2.Font = new System.Drawing.Font("Tahoma", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.label2.Location = new System.Drawing.Point(32, 156);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(75, 19);
			this.label2.TabIndex = 14;
			this.label2.Text = "User Name:";
			this.label2.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// mPasswordTextBox
			// 
			this.mPasswordTextBox.Font = new System.Drawing.Font("Tahoma", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.mPasswordTextBox.Location = new System.Drawing.Point(104, 180);
			this.mPasswordTextBox.Name = "mPasswordTextBox";
			this.mPasswordTextBox.PasswordChar = '*';
			this.mPasswordTextBox.Size = new System.Drawing.Size(352, 23);
			this.mPasswordTextBox.TabIndex = 20;
			this.mPasswordTextBox.Text = "";
			// 
			// label4
			// 
			this.label4.AutoSize = true;
			this.label4.Font = new System.Drawing.Font("Tahoma", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.label4.Location = new System.Drawing.Point(42, 184);
			this.label4.Name = "label4";
			this.label4.Size = new System.Drawing.Size(65, 19);
			this.label4.TabIndex = 14;
			this.label4.Text = "Password:";
			this.label4.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// mAlbumTextBox
			// 
			this.mAlbumTextBox.Font = new System.Drawing.Font("Tahoma", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.mAlbumTextBox.Location = new System.Drawing.Point(104, 216);
			this.mAlbumTextBox.Name = "mAlbumTextBox";
			this.mAlbumTextBox.Size = new System.Drawing.Size(352, 23);
			this.mAlbumTextBox.TabIndex = 20;
			this.mAlbumTextBox.Text = "";
			// 
			// label5
			// 
			this.label5.AutoSize = true;
			this.label5.Font = new System.Drawing.Font("Tahoma", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.label5.Location = new System.Drawing.Point(22, 216);
			this.label5.Name = "label5";
			this.label5.Size = new System.Drawing.Size(85, 19);
			this.label5.TabIndex = 14;
			this.label5.Text = "Album Name:";
			this.label5.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// GalleryBackupProviderConfigPanel
			// 
			this.Controls.Add(this.mURLTextBox);
			this.Controls.Add(this.label3);
			this.Controls.Add(this.mLabelTitle);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.mNameTextBox);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.mPasswordTextBox);
			this.Controls.Add(this.label4);
			this.Controls.Add(this.mAlbumTextBox);
			this.Controls.Add(this.label5);
			this.Name = "GalleryBackupProviderConfigPanel";
			this.Size = new System.Drawing.Size(480, 260);
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// Retrieves the <c>SpaceInfo</c> associated with the current target for this backup.
		/// </summary>
		/// <param name="settings">The settings to be used to determine the target.</param>
		/// <returns>A <c>SpaceInfo</c> object reporting a valid target with unlimited space.</returns>
		public Galvilix.EvriMex.Utility.SpaceInfo GetSpaceInformation(Settings settings)
		{
			// The settings argument is ignored. ulong.MaxValue free bytes with zero used signals
			// an unlimited target.
			return new SpaceInfo( ProviderDestinationStatus.Valid, false, ulong.MaxValue, 0, 0 );
		}

        /// <summary>
        /// The job name is set by the caller or filled in by ValidateSettings, and it is saved
        /// under "usermachine" by SerializeSettings.
        /// </summary>
        public string GetJobName() { return mJobName; }
        public void SetJobName(string name) { mJobName = name; }
    
		/// <summary>
		/// Verifies that a valid configuration has been selected.
		/// </summary>
		/// <param name="settings">The settings to be used to determine the target.</param>
		/// <returns>A <c>SpaceInfo</c> object reporting a valid target with unlimited space.</returns>
		public Galvilix.EvriMex.Utility.SpaceInfo ValidateConfiguration(Settings settings)
		{
			// This never reports an invalid target; the real field check is in ValidateSettings.
			return new SpaceInfo( ProviderDestinationStatus.Valid, false, ulong.MaxValue, 0, 0 );
		}


		/// <summary>
		/// Saves configuration.
		/// </summary>
		/// <param name="settings">The settings to be used to determine the target.</param>
		/// <returns>Always true.</returns>
		public bool CommitConfiguration(Settings settings)
		{
			// Nothing is persisted here. The values reach storage through the Settings returned by
			// SerializeSettings.
			return true;
		}

		/// <summary>
		/// Gets an XML representation of the current settings in the UI.
		/// </summary>
		/// <returns>An XML representation of the UI settings.</returns>
		public Settings SerializeSettings()
		{
			//
			// Grab the settings we need from the UI, and repackage them to return
			//
			string tempFile = Path.GetTempFileName();

			// GetTempFileName has already created an empty file. Deleting it lets Settings start
			// from no file, while the copy overwrites it, hence overwrite set to true, so existing
			// keys are kept.
			if ( mInitialSettings == null )
				File.Delete( tempFile );
			else
				File.Copy( mInitialSettings.XMLFileName, tempFile, true );

			Settings newXMLData = new Settings( @"", tempFile ); // Don't need a root element name since this isn't saved off and parameter doesn't matter

			// Populate the settings that we know about for this provider
			newXMLData.SaveSettingStr( "ProviderSettings", GalleryBackupProvider.kConfig_GalleryURL, mURLTextBox.Text );
			// The job name is stored under the key "usermachine" alongside the provider's own
			// keys.
			newXMLData.SaveSettingStr( "ProviderSettings", "usermachine", mJobName );
			newXMLData.SaveSettingStr( "ProviderSettings", GalleryBackupProvider.kConfig_UserName, mNameTextBox.Text );
			newXMLData.SaveSettingStr( "ProviderSettings", GalleryBackupProvider.kConfig_Password, mPasswordTextBox.Text );
			newXMLData.SaveSettingStr( "ProviderSettings", GalleryBackupProvider.kConfig_AlbumName, mAlbumTextBox.Text );

			return newXMLData;
		}

		/// <summary>
		/// Verifies that the backup job's settings are valid.
		/// </summary>
		/// <param name="instanceID">Backup job's instance id. </param>
		/// <param name="instanceName">Backup job's instance name.  This can be used as a basis for a default jobName set before calling this interface.</param>
		/// <param name="ruleConfig">Only used when called by BMU code for automatic handling of scheduled jobs. </param>
		/// <returns>True if and only if all required fields are filled in.</returns>
		public bool ValidateSettings(string instanceID, string instanceName, Hashtable ruleConfig)
		{
			// Quick sanity check, require the URL, User, Password and album fields contain non-empty strings
			if ( mURLTextBox.Text == @"" ||
				mNameTextBox.Text == @"" ||
				mPasswordTextBox.Text == @"" ||
				mAlbumTextBox.Text == @"" )
			{				
				// The check compares only against "", so a field holding just spaces passes.
				return false;
			}

			// Set the job name to have a default value, if it doesn't have one (and the job is new).
			if ( mJobName.Length == 0 )
				mJobName = string.Format( "{0}", instanceName );

			// Reaching here means all four fields have text. The job name is now instanceName
			// unless one was already set; a null instanceName leaves it empty, since string.Format
			// writes null as "".
			return true;
		}

		#region IProviderConfigPanel forms the other callers use
		/// <summary>
		/// These interface overloads drop the extra arguments and delegate to the simpler forms
		/// above.
		/// </summary>
		public void Initialize(Settings settings, bool creating, string driveLetter) { Initialize(settings); }
		public void Initialize(Settings settings, bool creating, Hashtable ruleConfig) { Initialize(settings); }
		public bool CommitConfiguration(Settings settings, RuleTask task, bool bCopyOneClick) { return CommitConfiguration(settings); }
		/// <summary>
		/// The hashtable must hold a Settings under "provider_instance_settings". If the key is
		/// missing, null is passed and the result is still true; a value of another type throws
		/// InvalidCastException.
		/// </summary>
		public bool CommitConfiguration(Hashtable config) { return CommitConfiguration((Settings)config["provider_instance_settings"]); }
		/// <summary>
		/// There is no task, no options panel and no job password, so these return fixed answers.
		/// </summary>
		public string GetTask() { return string.Empty; }
		public void HideOptionsPanel() { }
		public bool IsV1Job() { return false; }
		public bool IsPasswordValid(string jobPassword) { return true; }
		#endregion
	}
}

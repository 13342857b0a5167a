using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using Galvilix.EvriMex.Utility;
using Galvilix.EvriMex.Providers;
using Galvilix.Utility;
using XMLSettings;

namespace Galvilix.BMU.Providers
{
	/// <summary>
	/// Summary description for NOOPBackupProviderConfigPanel.
	/// </summary>
	public class NOOPBackupProviderConfigPanel : System.Windows.Forms.UserControl,
		Galvilix.EvriMex.Providers.IProviderConfigPanel
	{
		private System.Windows.Forms.Label mLabelTitle;
		private System.Windows.Forms.Label label3;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;
	
		/// <summary>
		/// Starts empty, which lets ValidateSettings fill it from the instance name.
		/// </summary>
		private string mJobName = string.Empty;

		public NOOPBackupProviderConfigPanel()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if( components != null )
					components.Dispose();
			}

			// An exception from the base disposal is logged and swallowed, so it does not escape
			// from Dispose.
			try
			{
				base.Dispose( disposing );
			}
			catch ( Exception ex )
			{
				DBG.ERROR ( ex.ToString() );
			}
		}

		private XMLSettings.Settings mInitialSettings;

		#region IProviderConfigPanel Members

		public void Initialize( RuleTask task, XMLSettings.Settings settings, string driveLetter )
		{
			// Only the settings are kept; the task and drive letter are ignored.
			mInitialSettings = settings;
		}

		/// <summary>
		/// This function will build the Settings object that is passed back to the configuration
		/// UI.
		/// </summary>
		/// <returns>Returns XMLSettings.Settings object.</returns>
		public XMLSettings.Settings SerializeSettings()
		{
			// GetTempFileName creates an empty file, and the copy below overwrites it with the
			// initial settings file.
			string xmlFileName = System.IO.Path.GetTempFileName();
			if ( mInitialSettings != null )
			{
				System.IO.File.Copy( mInitialSettings.XMLFileName, xmlFileName, true );
			}
			else
			{
				// With no initial settings the empty temp file is removed, so the new Settings
				// gets a path with no file behind it.
				System.IO.File.Delete( xmlFileName );
			}

			XMLSettings.Settings initialSettings = new XMLSettings.Settings( "", xmlFileName );

			return initialSettings;
		}

		/// <summary>
		/// This function does validation on the job config settings entered in the Config UI.
		/// </summary>
		/// <param name="instanceID"></param>
		/// <param name="instanceName"></param>
		/// <param name="ruleConfig"></param>
		/// <returns>Returns true if the config is valid, false if not.</returns>
		public bool ValidateSettings( string instanceID, string instanceName, Hashtable ruleConfig )
		{
			// Only an empty name is filled in, so a name given earlier through SetJobName survives
			// validation. A null instanceName formats to an empty string, so the field never
			// becomes null here.
			if ( mJobName.Length == 0 )
			{
				mJobName = string.Format( "{0}", instanceName );
			}

			// Every configuration passes, whatever the rule settings hold.
			return ( true );
		}

		/// <summary>
		/// Commit configuration. This function will be called when the user has successfully
		/// configured a new backup set.
		/// </summary>
		/// <param name="config"></param>
		/// <param name="task"></param>
		/// <param name="bCopyOneClick"></param>
		/// <returns>Returns true if the config was committed successfully, false if not.</returns>
		public bool CommitConfiguration( XMLSettings.Settings config, RuleTask task, bool bCopyOneClick )
		{
			return true;
		}

		/// <summary>
		/// This function is called when the user is changing the destination in the Config UI.
		/// </summary>
		/// <param name="config"></param>
		/// <returns>Returns the SpaceInfo object populated with the amount of space used at the destination,
		/// total allocated, or whatever makes sense for this provider.</returns>
		public SpaceInfo ValidateConfiguration(XMLSettings.Settings config)
		{
			// Any destination is accepted and reported as Ok with all space figures at zero.
			return ( new SpaceInfo ( ProviderDestinationStatus.Ok, false, 0, 0, 0 ) );
		}

		/// <summary>
		/// Function used to get the new job name that the user has entered.
		/// </summary>
		/// <returns>string</returns>
		public string GetJobName()
		{
			return mJobName;
		}

		/// <summary>
		/// Function that sets the name of the job.
		/// </summary>
		/// <param name="name"></param>
		public void SetJobName( string name )
		{
			mJobName = name;
		}

		/// <summary>
		/// Returns whether the job is set for v1 operation.
		/// </summary>
		/// <returns>Returns whether job is set for v1 or v2 operation.</returns>
		public bool IsV1Job()
		{
			return false;
		}

		/// <summary>
		/// This function is used to verify the password that is entered in config.
		/// </summary>
		/// <param name="jobPassword"></param>
		/// <returns>Returns true if the password is valid, false if not.</returns>
		public bool IsPasswordValid(string jobPassword)
		{
			return true;
		}

		private void InitializeComponent()
		{
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(NOOPBackupProviderConfigPanel));
			this.mLabelTitle = new System.Windows.Forms.Label();
			this.label3 = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// mLabelTitle
			// 
			this.mLabelTitle.AccessibleDescription = resources.GetString("mLabelTitle.AccessibleDescription");
			this.mLabelTitle.AccessibleName = resources.GetString("mLabelTitle.AccessibleName");
			this.mLabelTitle.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("mLabelTitle.Anchor")));
			this.mLabelTitle.AutoSize = ((bool)(resources.GetObject("mLabelTitle.AutoSize")));
			this.mLabelTitle.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("mLabelTitle.Dock")));
			this.mLabelTitle.Enabled = ((bool)(resources.GetObject("mLabelTitle.Enabled")));
			this.mLabelTitle.Font = ((System.Drawing.Font)(resources.GetObject("mLabelTitle.Font")));
			this.mLabelTitle.Image = ((System.Drawing.Image)(resources.GetObject("mLabelTitle.Image")));
			this.mLabelTitle.ImageAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("mLabelTitle.ImageAlign")));
			this.mLabelTitle.ImageIndex = ((int)(resources.GetObject("mLabelTitle.ImageIndex")));
			this.mLabelTitle.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("mLabelTitle.ImeMode")));
			this.mLabelTitle.Location = ((System.Drawing.Point)(resources.GetObject("mLabelTitle.Location")));
			this.mLabelTitle.Name = "mLabelTitle";
			this.mLabelTitle.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("mLabelTitle.RightToLeft")));
			this.mLabelTitle.Size = ((System.Drawing.Size)(resources.GetObject("mLabelTitle.Size")));
			this.mLabelTitle.TabIndex = ((int)(resources.GetObject("mLabelTitle.TabIndex")));
			this.mLabelTitle.Text = resources.GetString("mLabelTitle.Text");
			this.mLabelTitle.TextAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("mLabelTitle.TextAlign")));
			this.mLabelTitle.Visible = ((bool)(resources.GetObject("mLabelTitle.Visible")));
			// 
			// label3
			// 
			this.label3.AccessibleDescription = resources.GetString("label3.AccessibleDescription");
			this.label3.AccessibleName = resources.GetString("label3.AccessibleName");
			this.label3.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("label3.Anchor")));
			this.label3.AutoSize = ((bool)(resources.GetObject("label3.AutoSize")));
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
			// NOOPBackupProviderConfigPanel
			// 
			this.AccessibleDescription = resources.GetString("$this.AccessibleDescription");
			this.AccessibleName = resources.GetString("$this.AccessibleName");
			this.AutoScroll = ((bool)(resources.GetObject("$this.AutoScroll")));
			this.AutoScrollMargin = ((System.Drawing.Size)(resources.GetObject("$this.AutoScrollMargin")));
			this.AutoScrollMinSize = ((System.Drawing.Size)(resources.GetObject("$this.AutoScrollMinSize")));
			this.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("$this.BackgroundImage")));
			this.Controls.Add(this.label3);
			this.Controls.Add(this.mLabelTitle);
			this.Enabled = ((bool)(resources.GetObject("$this.Enabled")));
			this.Font = ((System.Drawing.Font)(resources.GetObject("$this.Font")));
			this.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("$this.ImeMode")));
			this.Location = ((System.Drawing.Point)(resources.GetObject("$this.Location")));
			this.Name = "NOOPBackupProviderConfigPanel";
			this.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("$this.RightToLeft")));
			this.Size = ((System.Drawing.Size)(resources.GetObject("$this.Size")));
			this.ResumeLayout(false);

		}

		public SpaceInfo GetSpaceInformation(Settings config)
		{
			return new SpaceInfo( ProviderDestinationStatus.Ok, false, 0, 0, 0 );
		}

		public void HideOptionsPanel()
		{
		}

		#endregion

		#region IProviderConfigPanel forms the other callers use
		public void Initialize(Settings settings, bool creating, string driveLetter) { Initialize(creating ? RuleTask.NEWPROVIDER : RuleTask.CHANGESETTINGS, settings, driveLetter); }
		public void Initialize(Settings settings, bool creating, Hashtable ruleConfig) { Initialize(settings, creating, string.Empty); }
		public bool CommitConfiguration(Hashtable config) { return CommitConfiguration((Settings)config["provider_instance_settings"], RuleTask.NEWPROVIDER, false); }
		public string GetTask() { return string.Empty; }
		#endregion
	}
}

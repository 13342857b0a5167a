/*
 * Shows the product's About dialog. The constructor builds the controls, applies branding, then
 * fills in the version and the anonymous configuration ID. Whether the sync or the backup product
 * is shown depends on ConfigManager's ProductType.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Resources;
using System.Reflection;

namespace Galvilix.Utility
{
	public class AboutBox : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label mProductName;
		private System.Windows.Forms.Label mCopyright;
		private System.Windows.Forms.Label mVersion;
		private System.Windows.Forms.PictureBox mLogoPic;
		private System.Windows.Forms.PictureBox mPoweredByGartelixPic;
		private System.ComponentModel.Container components;
		private Galvilix.Utility.CustomButton mOKBtn;
		private Label mConfigID;
		/// <summary>
		/// Gives the format strings that are filled in for the version and configuration ID labels.
		/// </summary>
		private ResourceManager resourcesFormStrings = new ResourceManager("Galvilix.Utility.FormStrings", Assembly.GetExecutingAssembly());

		public AboutBox()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			// Must run after InitializeComponent, because DoBranding writes to the label and
			// picture fields that it creates.
			DoBranding();
			mVersion.Text = string.Format(
				resourcesFormStrings.GetString("AboutMessageVersion.Text"),
				VersionInfo.GetBuildVersion());

			// A freshly generated GUID is the default passed to GetValue for when the registry
			// gives no AnonymousID.
			string anonymousID = (string)RegistryConfigInfo.Instance.GetValue("AnonymousID", Guid.NewGuid().ToString());
			mConfigID.Text = string.Format(
				resourcesFormStrings.GetString("AboutMessageConfigId.Text"),
				anonymousID);

		}


		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if (disposing)
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AboutBox));
			this.mOKBtn = new CustomButton();
			this.mProductName = new System.Windows.Forms.Label();
			this.mCopyright = new System.Windows.Forms.Label();
			this.mVersion = new System.Windows.Forms.Label();
			this.mConfigID = new System.Windows.Forms.Label();
			this.mLogoPic = new System.Windows.Forms.PictureBox();
			this.mPoweredByGartelixPic = new System.Windows.Forms.PictureBox();
			((System.ComponentModel.ISupportInitialize)(this.mLogoPic)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.mPoweredByGartelixPic)).BeginInit();
			this.SuspendLayout();
			// 
			// mOKBtn
			// 
			resources.ApplyResources(this.mOKBtn, "mOKBtn");
			this.mOKBtn.BackColor = System.Drawing.Color.Transparent;
			this.mOKBtn.ClickImage = ((System.Drawing.Image)(resources.GetObject("mOKBtn.ClickImage")));
			this.mOKBtn.CornerRadius = 0;
			this.mOKBtn.Cursor = System.Windows.Forms.Cursors.Hand;
			this.mOKBtn.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.mOKBtn.DisableImage = ((System.Drawing.Image)(resources.GetObject("mOKBtn.DisableImage")));
			this.mOKBtn.ForeColor = System.Drawing.Color.Black;
			this.mOKBtn.HoverImage = ((System.Drawing.Image)(resources.GetObject("mOKBtn.HoverImage")));
			this.mOKBtn.Name = "mOKBtn";
			this.mOKBtn.NormalImage = ((System.Drawing.Image)(resources.GetObject("mOKBtn.NormalImage")));
			this.mOKBtn.ShieldIcon = false;
			this.mOKBtn.Click += new System.EventHandler(this.mOKBtn_Click);
			// 
			// mProductName
			// 
			this.mProductName.BackColor = System.Drawing.Color.Transparent;
			resources.ApplyResources(this.mProductName, "mProductName");
			this.mProductName.Name = "mProductName";
			// 
			// mCopyright
			// 
			resources.ApplyResources(this.mCopyright, "mCopyright");
			this.mCopyright.BackColor = System.Drawing.Color.Transparent;
			this.mCopyright.Name = "mCopyright";
			// 
			// mVersion
			// 
			resources.ApplyResources(this.mVersion, "mVersion");
			this.mVersion.BackColor = System.Drawing.Color.Transparent;
			this.mVersion.Name = "mVersion";
			// 
			// mConfigID
			// 
			this.mConfigID.BackColor = System.Drawing.Color.Transparent;
			resources.ApplyResources(this.mConfigID, "mConfigID");
			this.mConfigID.Name = "mConfigID";
			// 
			// mLogoPic
			// 
			this.mLogoPic.BackColor = System.Drawing.Color.Transparent;
			resources.ApplyResources(this.mLogoPic, "mLogoPic");
			this.mLogoPic.Name = "mLogoPic";
			this.mLogoPic.TabStop = false;
			// 
			// mPoweredByGartelixPic
			// 
			resources.ApplyResources(this.mPoweredByGartelixPic, "mPoweredByGartelixPic");
			this.mPoweredByGartelixPic.BackColor = System.Drawing.Color.Transparent;
			this.mPoweredByGartelixPic.Name = "mPoweredByGartelixPic";
			this.mPoweredByGartelixPic.TabStop = false;
			// 
			// AboutBox
			// 
			this.AcceptButton = this.mOKBtn;
			this.BackColor = System.Drawing.Color.WhiteSmoke;
			this.CancelButton = this.mOKBtn;
			resources.ApplyResources(this, "$this");
			this.Controls.Add(this.mPoweredByGartelixPic);
			this.Controls.Add(this.mLogoPic);
			this.Controls.Add(this.mConfigID);
			this.Controls.Add(this.mVersion);
			this.Controls.Add(this.mCopyright);
			this.Controls.Add(this.mProductName);
			this.Controls.Add(this.mOKBtn);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Fixed3D;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "AboutBox";
			this.ShowInTaskbar = false;
			((System.ComponentModel.ISupportInitialize)(this.mLogoPic)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.mPoweredByGartelixPic)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion

		#region Private Methods
		/// <summary>
		/// A ProductType of exactly "Sync" picks the sync name, slogan and logo. Any other value,
		/// including null, gets the backup ones.
		/// </summary>
		private void DoBranding()
		{
			Branding brander = Branding.Instance;

			brander.SetFont(this);

			if (ConfigManager.Instance.ProductType == "Sync")
			{
				brander.SetWindowName(this, Branding.NameType.AutoSync);
			}
			else
			{
				brander.SetWindowName(this, Branding.NameType.AutoBackup);
			}

			brander.SetWindowIcon(this);
			// Label colours change only when a branded background was applied, which
			// SetWindowBackground reports by returning true.
			bool isBranded = brander.SetWindowBackground(this);
			if (isBranded == true)
			{
				brander.SetRegularTextColor(mProductName);
				brander.SetRegularTextColor(mCopyright);
				brander.SetRegularTextColor(mVersion);
				brander.SetRegularTextColor(mConfigID);
			}

			if (ConfigManager.Instance.ProductType == "Sync")
			{
				brander.SetImage(mLogoPic, Branding.ImageType.AutoSyncImage);
			}
			else
			{
				brander.SetImage(mLogoPic);
			}
			brander.SetImage(this.mPoweredByGartelixPic, Branding.ImageType.PoweredByGartelixImage);

			// Set text in window
			if (ConfigManager.Instance.ProductType == "Sync")
			{
				// The title bar and the product label get the same name. The label then adds the
				// slogan as a second line, for example "Name\nSlogan".
				Text = mProductName.Text = brander.GetName(Branding.NameType.AutoSync);
				mProductName.Text += "\n" + brander.GetName(Branding.NameType.AutoSyncSlogan);
			}
			else
			{
				Text = mProductName.Text = brander.GetName(Branding.NameType.AutoBackup);
				mProductName.Text += "\n" + brander.GetName(Branding.NameType.AutoBackupSlogan);
			}
			mCopyright.Text = brander.GetName(Branding.NameType.Copyright);

			// Set Buttons
			this.mOKBtn.SetButtonStyle(CustomButton.ButtonStyle.Regular);
		}
		#endregion

		#region mOKBtn_Click
		/// <summary>
		/// The button is both AcceptButton and CancelButton and has DialogResult Cancel, so Enter,
		/// Esc and a click all close the dialog, and ShowDialog returns Cancel.
		/// </summary>
		private void mOKBtn_Click(object sender, System.EventArgs e)
		{
			Close();
		}
		#endregion
	}
}

/*
 * A branded Windows Forms welcome window with four buttons, each of which forwards its click to
 * the shell object passed to the constructor. Hovering over a button replaces the summary heading
 * and description with a pair of strings from the FormStrings resource table, and the backup pair
 * is shown first. The constructor sets the thread's UI culture before building the controls, so
 * that designer resources and FormStrings lookups resolve in the branding language. Closing the
 * window also closes the shell.
 */
namespace Galvilix.BMU.Tools
{
	using System;
	using System.ComponentModel;
	using System.Drawing;
	using System.Globalization;
    using System.Reflection;
    using System.Resources;
	using System.Threading;
	using System.Windows.Forms;
	using System.Xml.XPath;

	using Galvilix.EvriMex;
	using Galvilix.Utility;
	using Galvilix.Utility.Framework;

    using Gartelix.Client.UI;

	/// <summary>
	/// Quick start page for this interface, explains what the various panel buttons do.
	/// </summary>
	public class BMUWelcomePage : System.Windows.Forms.Form
	{
		private BMUMonitorShell mShell;

		public BMUWelcomePage(BMUMonitorShell shell)
		{
			// This must run before InitializeComponent, because ApplyResources and
			// ResourceManager.GetString both read CurrentUICulture. It changes the culture for the
			// whole calling thread, not just this form.
			Thread.CurrentThread.CurrentUICulture = new CultureInfo(Branding.Instance.Language, false);
		
			InitializeComponent();
			// Branding runs after InitializeComponent because it restyles controls that must
			// already exist. It also formats the resource-loaded Text.
			DoBranding();

            // The starting summary uses the same strings as the backup hover, so the window opens
            // describing that button.
            mSummaryLabel.Text = resourcesFormStrings.GetString("mBackupSummaryLabel.Text");
			mSummaryDesc.Text = resourcesFormStrings.GetString("mBackupSummaryDesc.Text");

			// The shell is stored after the controls are built. None of the handlers can fire
			// before the constructor returns.
			mShell = shell;
		}


		#region Component Designer generated code
		private System.Windows.Forms.Panel mTopPanel;
		private System.Windows.Forms.Panel mBottomPanel;

		private System.Windows.Forms.Panel mSummaryPanel;
		private System.Windows.Forms.Panel mMenuPanel;


		private System.Windows.Forms.PictureBox mGartelixLogo;
        private System.Windows.Forms.PictureBox mPartnerLogo;

		private System.Windows.Forms.Label mSummaryDesc;
		private System.Windows.Forms.Label mSummaryLabel;

		private CustomButton mBackupButton;
		private CustomButton mControlPanelButton;
		private CustomButton mCatalogButton;
		private CustomButton mRestoreButton;

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(BMUWelcomePage));
			this.mTopPanel = new System.Windows.Forms.Panel();
			this.mPartnerLogo = new System.Windows.Forms.PictureBox();
			this.mGartelixLogo = new System.Windows.Forms.PictureBox();
			this.mBottomPanel = new System.Windows.Forms.Panel();
			this.mSummaryPanel = new System.Windows.Forms.Panel();
			this.mSummaryLabel = new System.Windows.Forms.Label();
			this.mSummaryDesc = new System.Windows.Forms.Label();
			this.mMenuPanel = new System.Windows.Forms.Panel();
			this.mCatalogButton = new Galvilix.Utility.CustomButton();
			this.mControlPanelButton = new Galvilix.Utility.CustomButton();
			this.mRestoreButton = new Galvilix.Utility.CustomButton();
			this.mBackupButton = new Galvilix.Utility.CustomButton();
			this.mTopPanel.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.mPartnerLogo)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.mGartelixLogo)).BeginInit();
			this.mBottomPanel.SuspendLayout();
			this.mSummaryPanel.SuspendLayout();
			this.mMenuPanel.SuspendLayout();
			this.SuspendLayout();
			// 
			// mTopPanel
			// 
			this.mTopPanel.BackColor = System.Drawing.Color.Transparent;
			this.mTopPanel.Controls.Add(this.mPartnerLogo);
			this.mTopPanel.Controls.Add(this.mGartelixLogo);
			resources.ApplyResources(this.mTopPanel, "mTopPanel");
			this.mTopPanel.Name = "mTopPanel";
			// 
			// mPartnerLogo
			// 
			resources.ApplyResources(this.mPartnerLogo, "mPartnerLogo");
			this.mPartnerLogo.Name = "mPartnerLogo";
			this.mPartnerLogo.TabStop = false;
			// 
			// mGartelixLogo
			// 
			resources.ApplyResources(this.mGartelixLogo, "mGartelixLogo");
			this.mGartelixLogo.ErrorImage = null;
			this.mGartelixLogo.InitialImage = null;
			this.mGartelixLogo.Name = "mGartelixLogo";
			this.mGartelixLogo.TabStop = false;
			// 
			// mBottomPanel
			// 
			this.mBottomPanel.BackColor = System.Drawing.Color.Transparent;
			this.mBottomPanel.Controls.Add(this.mSummaryPanel);
			this.mBottomPanel.Controls.Add(this.mMenuPanel);
			resources.ApplyResources(this.mBottomPanel, "mBottomPanel");
			this.mBottomPanel.Name = "mBottomPanel";
			// 
			// mSummaryPanel
			// 
			this.mSummaryPanel.Controls.Add(this.mSummaryLabel);
			this.mSummaryPanel.Controls.Add(this.mSummaryDesc);
			resources.ApplyResources(this.mSummaryPanel, "mSummaryPanel");
			this.mSummaryPanel.Name = "mSummaryPanel";
			// 
			// mSummaryLabel
			// 
			resources.ApplyResources(this.mSummaryLabel, "mSummaryLabel");
			this.mSummaryLabel.Name = "mSummaryLabel";
			// 
			// mSummaryDesc
			// 
			this.mSummaryDesc.BackColor = System.Drawing.Color.White;
			resources.ApplyResources(this.mSummaryDesc, "mSummaryDesc");
			this.mSummaryDesc.Name = "mSummaryDesc";
			// 
			// mMenuPanel
			// 
			this.mMenuPanel.Controls.Add(this.mCatalogButton);
			this.mMenuPanel.Controls.Add(this.mControlPanelButton);
			this.mMenuPanel.Controls.Add(this.mRestoreButton);
			this.mMenuPanel.Controls.Add(this.mBackupButton);
			resources.ApplyResources(this.mMenuPanel, "mMenuPanel");
			this.mMenuPanel.Name = "mMenuPanel";
			// 
			// mCatalogButton
			// 
			resources.ApplyResources(this.mCatalogButton, "mCatalogButton");
			this.mCatalogButton.Name = "mCatalogButton";
			this.mCatalogButton.ShieldIcon = false;
			this.mCatalogButton.TabStop = true;
			this.mCatalogButton.Click += new System.EventHandler(this.mCatalogButton_Click);
			this.mCatalogButton.MouseHover += new System.EventHandler(this.mCatalogButton_MouseHover);
			// 
			// mControlPanelButton
			// 
			resources.ApplyResources(this.mControlPanelButton, "mControlPanelButton");
			this.mControlPanelButton.Name = "mControlPanelButton";
			this.mControlPanelButton.ShieldIcon = false;
			this.mControlPanelButton.TabStop = true;
			this.mControlPanelButton.Click += new System.EventHandler(this.mControlPanelButton_Click);
			this.mControlPanelButton.MouseHover += new System.EventHandler(this.mControlPanelButton_MouseHover);
			// 
			// mRestoreButton
			// 
			resources.ApplyResources(this.mRestoreButton, "mRestoreButton");
			this.mRestoreButton.Name = "mRestoreButton";
			this.mRestoreButton.ShieldIcon = false;
			this.mRestoreButton.TabStop = true;
			this.mRestoreButton.Click += new System.EventHandler(this.mRestoreButton_Click);
			this.mRestoreButton.MouseHover += new System.EventHandler(this.mRestoreButton_MouseHover);
			// 
			// mBackupButton
			// 
			resources.ApplyResources(this.mBackupButton, "mBackupButton");
			this.mBackupButton.Name = "mBackupButton";
			this.mBackupButton.ShieldIcon = false;
			this.mBackupButton.TabStop = true;
			this.mBackupButton.Click += new System.EventHandler(this.mBackupButton_Click);
			this.mBackupButton.MouseHover += new System.EventHandler(this.mBackupButton_MouseHover);
			// 
			// BMUWelcomePage
			// 
			resources.ApplyResources(this, "$this");
			this.BackColor = System.Drawing.Color.WhiteSmoke;
			this.Controls.Add(this.mBottomPanel);
			this.Controls.Add(this.mTopPanel);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Fixed3D;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "BMUWelcomePage";
			this.Closed += new System.EventHandler(this.BMUWelcomePage_Closed);
			this.mTopPanel.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.mPartnerLogo)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.mGartelixLogo)).EndInit();
			this.mBottomPanel.ResumeLayout(false);
			this.mSummaryPanel.ResumeLayout(false);
			this.mMenuPanel.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}

			base.Dispose( disposing );
		}

		private void DoBranding()
		{
			Branding brand = Branding.Instance;

			brand.SetFont(this);	
			brand.SetWindowIcon(this);

			// The summary heading is recoloured only when SetWindowBackground reports true.
			// Otherwise it keeps its designer colour.
			bool customBackground = brand.SetWindowBackground(this);

			if ( customBackground )
			{
				brand.SetRegularTextColor(mSummaryLabel);
			}
			
			brand.SetAppLogo(mGartelixLogo);
			// The resource caption acts as a format string. For example, a "{0}" placeholder is
			// replaced with the DBU name.
			Text = string.Format(Text, brand.GetName(Branding.NameType.DBU));

			mBackupButton.SetButtonStyle(CustomButton.ButtonStyle.OsBlue);
			mControlPanelButton.SetButtonStyle(CustomButton.ButtonStyle.OsBlue);
			mCatalogButton.SetButtonStyle(CustomButton.ButtonStyle.OsBlue);
			mRestoreButton.SetButtonStyle(CustomButton.ButtonStyle.OsBlue);
		}

		/// <summary>
		/// Closing this window also tells the shell to close.
		/// </summary>
		private void BMUWelcomePage_Closed(object sender, System.EventArgs e)
		{
			mShell.DoClose();
		}

		private void mBackupButton_Click(object sender, System.EventArgs e)
		{
			mShell.ConfigNewProvider( false );
		}

		private void mRestoreButton_Click(object sender, System.EventArgs e)
		{
			mShell.DoRestore();
		}

		private void mControlPanelButton_Click(object sender, System.EventArgs e)
		{
			mShell.ShowBackupMonitor();
		}

		/// <summary>
		/// The catalog button is routed to the shell's DoHelp.
		/// </summary>
		private void mCatalogButton_Click(object sender, System.EventArgs e)
		{
			mShell.DoHelp();
		}

		private void mBackupButton_MouseHover(object sender, System.EventArgs e)
		{
			mSummaryLabel.Text	= resourcesFormStrings.GetString("mBackupSummaryLabel.Text");
			mSummaryDesc.Text = resourcesFormStrings.GetString("mBackupSummaryDesc.Text");
		}

		private void mRestoreButton_MouseHover(object sender, System.EventArgs e)
		{
			mSummaryLabel.Text	= resourcesFormStrings.GetString("mRestoreSummaryLabel.Text");
			mSummaryDesc.Text = resourcesFormStrings.GetString("mRestoreSummaryDesc.Text");
		}

		private void mControlPanelButton_MouseHover(object sender, System.EventArgs e)
		{
			mSummaryLabel.Text	= resourcesFormStrings.GetString("mControlPanelSummaryLabel.Text");
			mSummaryDesc.Text = resourcesFormStrings.GetString("mControlPanelSummaryDesc.Text");
		}

		private void mCatalogButton_MouseHover(object sender, System.EventArgs e)
		{
			mSummaryLabel.Text	= resourcesFormStrings.GetString("mCatalogSummaryLabel.Text");
			mSummaryDesc.Text = resourcesFormStrings.GetString("mCatalogSummaryDesc.Text");
		}

		#region FormStrings

		/// <summary>
		/// Field initializers run before the constructor body, so this manager is ready when the
		/// constructor reads it. The base name must match the embedded FormStrings resource.
		/// </summary>
		private System.Resources.ResourceManager resourcesFormStrings = 
			new System.Resources.ResourceManager("Galvilix.BMU.Tools.FormStrings",	
			System.Reflection.Assembly.GetExecutingAssembly());

		#endregion
	}
}

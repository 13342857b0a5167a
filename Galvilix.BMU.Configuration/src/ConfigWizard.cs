using System;
using System.Collections;
using System.ComponentModel;
using System.Configuration;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Resources;
using System.Runtime.Remoting.Messaging;
using System.Security.Permissions;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using DevComponents.DotNetBar;
using DevComponents.DotNetBar.Rendering;
using Microsoft.Win32;
using Microsoft.Windows.Forms.Navigation;
using NavigateEventArgs = Microsoft.Windows.Forms.Navigation.NavigateEventArgs;
using Galvilix.EvriMex;
using Galvilix.EvriMex.DataAccess;
using Galvilix.Utility;
using Galvilix.EvriMex.Providers;
using Galvilix.EvriMex.Utility;
using Galvilix.Interop;
using System.Linq.Expressions;


namespace Galvilix.BMU.Configuration
{
	/// <summary>
	/// Wizard for setting up backup rules.
	/// </summary>
	[PermissionSet(SecurityAction.LinkDemand, Name="FullTrust")]
	[PermissionSet(SecurityAction.InheritanceDemand, Name="FullTrust")]
	public class ConfigWizard : Office2007Form
	{
		public object Context
		{
			get
			{
				// Context is the shared wizard state kept in the frame's Tag. Every page and both
				// launchers read and write the same Hashtable.
				if (IsDisposed) throw new ObjectDisposedException("Object Disposed");
				return mFrame.Tag;
			}
			set
			{
				if (IsDisposed) throw new ObjectDisposedException("Object Disposed");
				mFrame.Tag = value;
			}
		}

		private System.Resources.ResourceManager resourcesFormStrings = new System.Resources.ResourceManager("Galvilix.BMU.FormStrings", System.Reflection.Assembly.GetExecutingAssembly());
		private Galvilix.Utility.FSTally2 mTally = new Galvilix.Utility.FSTally2();
		private System.Drawing.Image mStep1On;
		private System.Drawing.Image mStep2Off;
		private System.Drawing.Image mStep2On;
		private System.Drawing.Image mStep3Off;
		private System.Drawing.Image mStep3On;
		private Galvilix.Utility.FSTally2Command mTallyCommand;

		private Microsoft.Windows.Forms.Navigation.Frame mFrame;
		private System.Windows.Forms.PictureBox mCompanyLogo;
		private System.Windows.Forms.PictureBox mStep3;
		private System.Windows.Forms.PictureBox mStep2;
		private System.Windows.Forms.PictureBox mStep1;
		public DevComponents.DotNetBar.ButtonX mButton1;
		private DevComponents.DotNetBar.PanelEx mTopPanel;
		private DevComponents.DotNetBar.PanelEx mButtonPanel;
		public System.Windows.Forms.Label mPageTitle;
		private System.Windows.Forms.LinkLabel mHelpLinkLabel;
		private System.Windows.Forms.PictureBox mPoweredByGartelixPic;
		public DevComponents.DotNetBar.ButtonX mButton2;
		private System.Windows.Forms.Label mScanningForFiles;
		private System.ComponentModel.Container components = null;

		private int mOrigTopPanelHeight;
		private int mOrigTopPanelWidth;
		private int mOrigFrameHeight;
		private int mOrigFrameWidth;
		private int mOrigWindowHeight;
		private int mOrigWindowWidth;
		
		/// <summary>
		/// Creates an object to configure a backup as well as using a quick pick.
		/// </summary>
		public ConfigWizard()
		{
			//Set the current culture.
			System.Threading.Thread.CurrentThread.CurrentUICulture = 
				new System.Globalization.CultureInfo(ConfigurationManager.AppSettings["CurrentUICulture"]);
			this.Font = SystemFonts.MessageBoxFont;

			InitializeComponent();

			this.SetStyle(
				ControlStyles.Opaque |
				ControlStyles.AllPaintingInWmPaint |
				ControlStyles.OptimizedDoubleBuffer,
				true);

			DoBranding();

			mOrigTopPanelHeight	= mTopPanel.Height;
			mOrigTopPanelWidth	= mTopPanel.Width;
			mOrigFrameHeight	= mFrame.Height;
			mOrigFrameWidth		= mFrame.Width;
			mOrigWindowHeight	= Height;
			mOrigWindowWidth	= Width;

			DevComponents.DotNetBar.RibbonPredefinedColorSchemes.ChangeOffice2007ColorTable(eOffice2007ColorScheme.Black);	
		}

		/// <summary>
		/// Creates an object to configure a backup.
		/// </summary>
		/// <param name="homePage">First page in the Wizard sequence</param>
		public ConfigWizard(
			Page homePage,
			Hashtable state)
		{
			//Set the current culture.
			System.Threading.Thread.CurrentThread.CurrentUICulture = 
				new System.Globalization.CultureInfo(ConfigurationManager.AppSettings["CurrentUICulture"]);

			InitializeComponent();
			mDoReactivateDelegate = new DoReactivateDelegate(DoReactivate);

			this.SetStyle(
				ControlStyles.Opaque |
				ControlStyles.AllPaintingInWmPaint |
				ControlStyles.OptimizedDoubleBuffer,
				true);

			DoBranding();

			// Save original task
			if (state.ContainsKey("task"))
			{
				// The task is copied before pages can change it, so later code can still tell
				// which task the wizard was opened with.
				state["original_task"] = state["task"];
			}

			ArrayList drives = new ArrayList();
			foreach (MDriveInfo drive in MDriveInfo.GetAllDrives())
			{
				drives.Add(drive.Name);
			}
			mTally.Blacklist = Blacklist.Instance;

			if (((DestinationType)state["destinationType"] == DestinationType.Backup)		// [MO-6540] - Pre-Tally only for backup wizards. 
				|| ((DestinationType)state["destinationType"] == DestinationType.AutoShare))
			{
				mTallyCommand = new FSTally2Command(this, mTally, (string[])drives.ToArray(typeof(string)), true, false, null, null);
				state["tally"] = mTally;
				state["tally_command"] = mTallyCommand;
				DBG.VERBOSE("Created command: " + mTallyCommand.GetHashCode());
			}

			HomePage = homePage;
			Context = state;
			// Sizes are captured after DoBranding, because branding images can change the panel
			// and window. ResizeFrameToFull relies on these values to restore the layout.
			mOrigTopPanelHeight = mTopPanel.Height;
			mOrigTopPanelWidth = mTopPanel.Width;
			mOrigFrameHeight = mFrame.Height;
			mOrigFrameWidth = mFrame.Width;
			mOrigWindowHeight = Height;
			mOrigWindowWidth = Width;
			// GoHome must run after HomePage and Context are set, so the first page sees the
			// shared state when it loads.
			this.mFrame.GoHome();
			if (this.HomePage is AutoShareSplashPage || this.HomePage is AutoShareEnticePage)
			{
				this.ResizeFrameToFull(true);
			}
			else
			{
				this.ResizeFrameToFull(false);
			}

			DevComponents.DotNetBar.RibbonPredefinedColorSchemes.ChangeOffice2007ColorTable(eOffice2007ColorScheme.Black);
		}

		/// <summary>
		/// Removes resources on exiting.
		/// </summary>
		/// <param name="disposing">True if Dispose is called.</param>
		protected override void Dispose(bool disposing)
		{
			if (IsDisposed == false)
			{
				try
				{
					if (disposing && components != null)
					{
						components.Dispose();
					}
				}
				finally
				{
					try
					{
						base.Dispose(disposing);
					}
					catch (Exception xc)
					{
						DBG.ERROR(xc.ToString());
					}
				}
			}
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ConfigWizard));
			this.mTopPanel = new DevComponents.DotNetBar.PanelEx();
			this.mStep3 = new System.Windows.Forms.PictureBox();
			this.mStep2 = new System.Windows.Forms.PictureBox();
			this.mStep1 = new System.Windows.Forms.PictureBox();
			this.mPageTitle = new System.Windows.Forms.Label();
			this.mCompanyLogo = new System.Windows.Forms.PictureBox();
			this.mButtonPanel = new DevComponents.DotNetBar.PanelEx();
			this.mScanningForFiles = new System.Windows.Forms.Label();
			this.mButton2 = new DevComponents.DotNetBar.ButtonX();
			this.mPoweredByGartelixPic = new System.Windows.Forms.PictureBox();
			this.mHelpLinkLabel = new System.Windows.Forms.LinkLabel();
			this.mButton1 = new DevComponents.DotNetBar.ButtonX();
			this.mFrame = new Microsoft.Windows.Forms.Navigation.Frame();
			this.mTopPanel.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.mStep3)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.mStep2)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.mStep1)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.mCompanyLogo)).BeginInit();
			this.mButtonPanel.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.mPoweredByGartelixPic)).BeginInit();
			this.SuspendLayout();
			// 
			// mTopPanel
			// 
			resources.ApplyResources(this.mTopPanel, "mTopPanel");
			this.mTopPanel.Controls.Add(this.mStep3);
			this.mTopPanel.Controls.Add(this.mStep2);
			this.mTopPanel.Controls.Add(this.mStep1);
			this.mTopPanel.Controls.Add(this.mPageTitle);
			this.mTopPanel.Controls.Add(this.mCompanyLogo);
			this.mTopPanel.Name = "mTopPanel";
			this.mTopPanel.Style.BackColor1.Color = System.Drawing.Color.Silver;
			this.mTopPanel.Style.BackColor2.Color = System.Drawing.Color.DimGray;
			this.mTopPanel.Style.GradientAngle = 90;
			// 
			// mStep3
			// 
			this.mStep3.ErrorImage = null;
			resources.ApplyResources(this.mStep3, "mStep3");
			this.mStep3.InitialImage = null;
			this.mStep3.Name = "mStep3";
			this.mStep3.TabStop = false;
			// 
			// mStep2
			// 
			this.mStep2.ErrorImage = null;
			resources.ApplyResources(this.mStep2, "mStep2");
			this.mStep2.InitialImage = null;
			this.mStep2.Name = "mStep2";
			this.mStep2.TabStop = false;
			// 
			// mStep1
			// 
			this.mStep1.ErrorImage = null;
			resources.ApplyResources(this.mStep1, "mStep1");
			this.mStep1.InitialImage = null;
			this.mStep1.Name = "mStep1";
			this.mStep1.TabStop = false;
			// 
			// mPageTitle
			// 
			this.mPageTitle.BackColor = System.Drawing.Color.Transparent;
			resources.ApplyResources(this.mPageTitle, "mPageTitle");
			this.mPageTitle.ForeColor = System.Drawing.Color.White;
			this.mPageTitle.Name = "mPageTitle";
			// 
			// mCompanyLogo
			// 
			this.mCompanyLogo.BackgroundImage = FormStrings.gartelix_share_logo;
			resources.ApplyResources(this.mCompanyLogo, "mCompanyLogo");
			this.mCompanyLogo.ErrorImage = null;
			this.mCompanyLogo.InitialImage = null;
			this.mCompanyLogo.Name = "mCompanyLogo";
			this.mCompanyLogo.TabStop = false;
			// 
			// mButtonPanel
			// 
			this.mButtonPanel.Controls.Add(this.mScanningForFiles);
			this.mButtonPanel.Controls.Add(this.mButton2);
			this.mButtonPanel.Controls.Add(this.mPoweredByGartelixPic);
			this.mButtonPanel.Controls.Add(this.mHelpLinkLabel);
			this.mButtonPanel.Controls.Add(this.mButton1);
			resources.ApplyResources(this.mButtonPanel, "mButtonPanel");
			this.mButtonPanel.Name = "mButtonPanel";
			this.mButtonPanel.Style.BackColor1.Color = System.Drawing.Color.Silver;
			this.mButtonPanel.Style.BackColor2.Color = System.Drawing.Color.DimGray;
			this.mButtonPanel.Style.GradientAngle = 90;
			// 
			// mScanningForFiles
			// 
			this.mScanningForFiles.ForeColor = System.Drawing.Color.White;
			resources.ApplyResources(this.mScanningForFiles, "mScanningForFiles");
			this.mScanningForFiles.Name = "mScanningForFiles";
			// 
			// mButton2
			// 
			this.mButton2.AccessibleRole = System.Windows.Forms.AccessibleRole.PushButton;
			this.mButton2.BackColor = System.Drawing.SystemColors.Control;
			this.mButton2.Cursor = System.Windows.Forms.Cursors.Hand;
			resources.ApplyResources(this.mButton2, "mButton2");
			this.mButton2.ForeColor = System.Drawing.Color.Black;
			this.mButton2.Name = "mButton2";
			this.mButton2.Click += new System.EventHandler(this.mButton2_Click);
			// 
			// mPoweredByGartelixPic
			// 
			resources.ApplyResources(this.mPoweredByGartelixPic, "mPoweredByGartelixPic");
			this.mPoweredByGartelixPic.Name = "mPoweredByGartelixPic";
			this.mPoweredByGartelixPic.TabStop = false;
			// 
			// mHelpLinkLabel
			// 
			resources.ApplyResources(this.mHelpLinkLabel, "mHelpLinkLabel");
			this.mHelpLinkLabel.BackColor = System.Drawing.Color.Transparent;
			this.mHelpLinkLabel.Cursor = System.Windows.Forms.Cursors.Help;
			this.mHelpLinkLabel.Name = "mHelpLinkLabel";
			this.mHelpLinkLabel.TabStop = true;
			this.mHelpLinkLabel.UseCompatibleTextRendering = true;
			this.mHelpLinkLabel.Click += new System.EventHandler(this.mHelpLinkLabel_Click);
			// 
			// mButton1
			// 
			this.mButton1.AccessibleRole = System.Windows.Forms.AccessibleRole.PushButton;
			this.mButton1.BackColor = System.Drawing.SystemColors.Control;
			this.mButton1.Cursor = System.Windows.Forms.Cursors.Hand;
			resources.ApplyResources(this.mButton1, "mButton1");
			this.mButton1.ForeColor = System.Drawing.Color.Black;
			this.mButton1.Name = "mButton1";
			this.mButton1.Click += new System.EventHandler(this.mButton1_Click);
			// 
			// mFrame
			// 
			this.mFrame.BackColor = System.Drawing.Color.Gainsboro;
			resources.ApplyResources(this.mFrame, "mFrame");
			this.mFrame.Name = "mFrame";
			this.mFrame.Navigate += new Microsoft.Windows.Forms.Navigation.NavigateEventHandler(this.mFrame_Navigate);
			// 
			// ConfigWizard
			// 
			this.AcceptButton = this.mButton2;
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
			this.BackColor = System.Drawing.Color.FromArgb(67, 67, 67);
			resources.ApplyResources(this, "$this");
			this.Controls.Add(this.mFrame);
			this.Controls.Add(this.mButtonPanel);
			this.Controls.Add(this.mTopPanel);
			this.EnableGlass = false;
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Fixed3D;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "ConfigWizard";
			this.Closed += new System.EventHandler(this.ConfigWizard_Closed);
			this.mTopPanel.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.mStep3)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.mStep2)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.mStep1)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.mCompanyLogo)).EndInit();
			this.mButtonPanel.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.mPoweredByGartelixPic)).EndInit();
			this.ResumeLayout(false);
		}
		#endregion
	 
		/// <summary>
		/// Handles the Branding set up for this form.
		/// </summary>
		private void DoBranding()
		{
			Branding branding = Branding.Instance;

			if (branding.SetWindowBackground(this, Branding.ImageType.ConfigWizardBackground))
				branding.SetRegularTextColor(mPageTitle);

			branding.SetImage(mTopPanel, Branding.ImageType.ConfigWizardHeader);

			// Window icon/title
			if (ConfigManager.Instance.ProductType == "Sync")
			{
				Icon icon = (Icon)this.resourcesFormStrings.GetObject("AutoSyncIcon.Image");
				branding.SetWindowIcon(this, Branding.IconType.WizardWindowTitle, icon);

				Bitmap bitmap = (Bitmap)this.resourcesFormStrings.GetObject("AutoSyncLogo.Image");
				branding.SetAppLogo(mCompanyLogo, Branding.ImageType.ProgramHeaderLogo, bitmap);

				Text = string.Format(Text, branding.GetName(Branding.NameType.AppName));
			}
			else
			{
				Text = string.Format(this.Text, branding.GetName(Branding.NameType.MemoVaultAppName));
			}

			// "Powered by Gartelix" image
			branding.SetImage(mPoweredByGartelixPic, Branding.ImageType.PoweredByGartelix);

			// Step images
			mStep1On = branding.GetImage(Branding.ImageType.WizardStep1On);
			// Branded step images take priority. The built-in resource image is used only when
			// branding gives none.
			if (mStep1On == null) mStep1On = (Image)this.resourcesFormStrings.GetObject("1On.Image");
			mStep2On = branding.GetImage(Branding.ImageType.WizardStep2On);
			if (mStep2On == null) mStep2On = (Image)this.resourcesFormStrings.GetObject("2On.Image");
			mStep2Off = branding.GetImage(Branding.ImageType.WizardStep2Off);
			if (mStep2Off == null) mStep2Off = (Image)this.resourcesFormStrings.GetObject("2Off.Image");
			mStep3On = branding.GetImage(Branding.ImageType.WizardStep3On);
			if (mStep3On == null) mStep3On = (Image)this.resourcesFormStrings.GetObject("3On.Image");
			mStep3Off = branding.GetImage(Branding.ImageType.WizardStep3Off);
			if (mStep3Off == null) mStep3Off = (Image)this.resourcesFormStrings.GetObject("3Off.Image");

			// Text colors
			Color c = branding.GetColor(Branding.ColorType.HelpLink);
			// The help link keeps its default color unless branding supplies one.
			if (c != Color.Empty) mHelpLinkLabel.LinkColor = c;
		}

		/// <summary>
		/// Gets the first page of the Wizard.
		/// </summary>
		public Page HomePage
		{
			get
			{
				if (IsDisposed) throw new ObjectDisposedException("Object Disposed");
				return mFrame.HomePage;
			}
			set
			{
				if (IsDisposed) throw new ObjectDisposedException("Object Disposed");
				mFrame.HomePage = value;
				Page tempPage = mFrame.HomePage;
			}
		}

		/// <summary>
		/// Select the correct first page for <code>ruleConfig</code>. This is called on a new configuration is created.
		/// </summary>
		/// <param name="ruleConfig">Partially configured information that determines the desired type of first page.</param>
		/// <returns>The correctly type first page for the current configuration state.</returns>
		public static Page GetWelcomePage(Hashtable ruleConfig)
		{
			string build_type = (string)ruleConfig["build_type"];

			// The product type is checked before the build type. Sync, and every path except
			// AutoShare, begins at SelectShareFiles.
			if (ConfigManager.Instance.ProductType == "Sync")
			{
				return new SelectShareFiles();
			}
			else if (ConfigManager.Instance.ProductType == "AutoShare")
			{
				AutoShareTask task = (AutoShareTask)ruleConfig["AutoShareTask"];

				if (task == AutoShareTask.JoinCircle)
				{
					return new SelectProviderType2(true);
				}
				else
				{
					//  Check to see if we need to show the initial publish plan page.
					bool showPubPlanSplashScreen =
						Convert.ToBoolean(ConfigManager.Instance.GetSettingStr(ConfigManager.ConfigFile.Settings, "Behavior", "ShowSplashScreen", bool.FalseString));

					// For AutoShare, the entice page comes before the splash page. The splash page
					// shows only for a first publish plan, and only while the ShowSplashScreen
					// setting is off.
					if (ruleConfig["EnticePublishPlan"] != null && (bool)ruleConfig["EnticePublishPlan"])
					{
						return new AutoShareEnticePage();
					}
					else if (ruleConfig["InitialPublishPlan"] != null && (bool)ruleConfig["InitialPublishPlan"] &&
						!showPubPlanSplashScreen)
					{
						return new AutoShareSplashPage();
					}
					else
					{
						return new SelectProviderType2(false);
					}
				}
			}
			else if (string.Compare(build_type, "iextend", true) == 0)
			{
				return new SelectShareFiles();
			}
			else if (string.Compare(build_type, "iExtend_telranix", true) == 0)
			{
				return new SelectShareFiles();
			}

			return new SelectShareFiles();
		}

		/// <summary>
		/// Fix-up the current wizard buttons based on the current state of the Wizard.
		/// </summary>
		public void FixupButtons() {
			Form f = this.FindForm();
			// If the state has no AutoShareTask, the task is treated as CreateCircle.
			Galvilix.Utility.AutoShareTask task = AutoShareTask.CreateCircle;

			if (mFrame.Tag is Hashtable)
			{
				Hashtable hashTable = (Hashtable)mFrame.Tag;
				task = hashTable.ContainsKey("AutoShareTask") == true ? (AutoShareTask)hashTable["AutoShareTask"] : AutoShareTask.CreateCircle;
			}

			if (mFrame.CurrentPage == HomePage) {
				bool show_splash = false;
				try {
					if (mFrame.Tag is Hashtable) {
						bool show_splash_screen =
							Convert.ToBoolean(Galvilix.Utility.ConfigManager.Instance.GetSettingStr(ConfigManager.ConfigFile.Settings, "Behavior", "ShowSplashScreen", bool.FalseString));
						Hashtable hashTable = (Hashtable)mFrame.Tag;
						show_splash = hashTable.ContainsKey("InitialPublishPlan") &&
							(bool)hashTable["InitialPublishPlan"] && !show_splash_screen;
					}
				} catch {}
				// "Later" shows only on the home page of a first publish plan, and only when the
				// ShowSplashScreen setting is off. A missing or bad setting leaves the default
				// Cancel.
				mButton1.Text = (show_splash)
									? "Later" : resourcesFormStrings.GetString("Cancel.Text");

				if (task == AutoShareTask.JoinCircle)
				{
					f.Text = "Select a share";
				}
				else if (task == AutoShareTask.CreateCircle)
				{
					f.Text = "Create Your Sharing Circles\u2122";
				}
			} else {
				mButton1.Text = resourcesFormStrings.GetString("Back.Text");
				f.Text = "Create Your Sharing Circles\u2122";
			}

			if (mFrame.CurrentPage.IsLastPage) {
				if ( task == AutoShareTask.JoinCircle)
				{
					mButton2.Text = "Join";
				}
				else
				{
					mButton2.Text = resourcesFormStrings.GetString("Done.Text");
					f.Text = "Select a folder to share";
				}
			} else {
				mButton2.Text = resourcesFormStrings.GetString("Next.Text");
			}

			// Always reset the DialogResult when the buttons are refreshed (always) because reaching the last page of the
			// wizard automatically sets it to OK, but if a new selection can change the page to one that isn't the last
			// this DialogResult needs to be reset so that it doesn't accidentally fire. This was important in the change
			// to fix the hang in SelectProviderType2, which environs calling this function and resetting the wizard pages.
			mButton2.DialogResult = DialogResult.None;

			mButton1.Refresh();
			mButton2.Refresh();
			// The order is picked from the button text, so Cancel and Back must come from the same
			// resource strings used above. A hard-coded "Later" matches neither, and the buttons
			// keep whatever order they had.
			if (mButton1.Text == resourcesFormStrings.GetString("Cancel.Text")) {
				SwapButtonsCancelThenNext();
			} else if (mButton1.Text == resourcesFormStrings.GetString("Back.Text")) {
				SwapButtonsBackThenNext();
			}
		}

		/// <summary>
		/// Swap the button location if the current button one position is to the right of the
		/// next button.
		/// </summary>
		private void SwapButtonsCancelThenNext() {
			if (mButton1.Left<mButton2.Left)
			{
				int left = mButton1.Left;
				int top = mButton1.Top;

				mButton1.Left = mButton2.Left;
				mButton1.Top = mButton2.Top;
				mButton2.Left = left;
				mButton2.Top = top;
			}
		}

		/// <summary>
		/// Swap the button location if the current button one position is to the left of the
		/// next button.
		/// </summary>
		private void SwapButtonsBackThenNext() {
			if (mButton1.Left > mButton2.Left) {
				int left = mButton1.Left;
				int top = mButton1.Top;

				mButton1.Left = mButton2.Left;
				mButton1.Top = mButton2.Top;
				mButton2.Left = left;
				mButton2.Top = top;
			}
		}

		/// <summary>
		/// Enables or disables the Wizard buttons
		/// </summary>
		/// <param name="bEnabled">true to enable</param>
		public void EnableButtons(bool bEnabled)
		{
			EnableButton(1, bEnabled);
			EnableButton(2, bEnabled);
		}
		
		/// <summary>
		/// Enables or disables a single Wizard button.
		/// </summary>
		/// <param name="bNumber">Button to modify: 1 or 2</param>
		/// <param name="bEnabled">true to enable</param>
		public void EnableButton(int bNumber, bool bEnabled)
		{
			switch (bNumber)
			{
				case 1:
					mButton1.Enabled = bEnabled;
					break;
				case 2:
					mButton2.Enabled = bEnabled;
					break;
				default:
					break;
			}
		}

		/// <summary>
		/// Explicit dispose of a quick pick configuration page to stop
		/// any unnecessary background process</summary>
		protected override void OnClosing(CancelEventArgs e)
		{
			if (IsDisposed) throw new ObjectDisposedException("Object Disposed");

			// Leaving a QuickPick3 page by hand stops its background work before the window
			// closes.
			if (mFrame.CurrentPage is QuickPick3)
			{
				mFrame.CurrentPage.OnPageLeave(null);
			}
			base.OnClosing(e);
		}
				
		/// <summary>
		/// Last chance to create a provider.
		/// </summary>
		/// <param name="sender">Normal</param>
		/// <param name="e">Normal</param>
		private void ConfigWizard_Closed(object sender, EventArgs e)
		{
			// A wizard that closes with no task still raises OnProviderCreated with null, so
			// listeners always get a result.
			if ((RuleTask)((Hashtable)Context)["task"] == RuleTask.None) {
				ProviderCreated(null);
			}

			// MO-5104 When User cancels wizard process.
			if (mTallyCommand != null)
			{
				mTallyCommand.Cancel();
			}
		}
 
		/// <summary>
		/// Button 2 click. Depending on page, is done, next or back.
		/// </summary>
		/// <param name="sender">Normal</param>
		/// <param name="e">Normal</param>
		private void mButton2_Click(object sender, EventArgs e)
		{
			if (mFrame.CurrentPage.IsLastPage)
			{
				// On the last page, GoNextPage does the final save. The dialog closes with OK only
				// when that save succeeds.
				bool isOK = mFrame.CurrentPage.GoNextPage();
				if (isOK == true)
				{
					DialogResult = DialogResult.OK;
					Close();
				}
				else
				{
					if (ConfigManager.Instance.ProductType != "AutoShare")
					{
						// test: could recover when net failure occurs from try to do final save.
						mFrame.GoBack(2);
						this.FixupButtons();
					}
				}
			}
			else
			{
				mFrame.CurrentPage.GoNextPage();
				DisplaySearchingMessage(false);
				this.FixupButtons();
				mPageTitle.Text = mFrame.CurrentPage.Title;
			}

			// Splash and entice pages hide the top panel and shrink the window. Every other page
			// gets the original layout back. This check must follow each navigation.
			if (mFrame.CurrentPage is AutoShareSplashPage || mFrame.CurrentPage is AutoShareEnticePage)
			{
				this.ResizeFrameToFull(true);
			}
			else
			{
				this.ResizeFrameToFull(false);
			}
		}

		/// <summary>
		/// Button 1 clicked. Depending on page, is cancel or back.
		/// </summary>
		/// <param name="sender">Normal</param>
		/// <param name="e">Normal</param>
		private void mButton1_Click(object sender, EventArgs e)
		{
			if (mFrame.CurrentPage == HomePage)
			{
				// Cancel on the home page closes with DialogResult.Cancel. The caller then leaves
				// the rules unchanged.
				DialogResult = DialogResult.Cancel;

				{
					Hashtable hashTable = mFrame.Tag as Hashtable;
					// If the shared state or the entice page asks for it, the entice message is
					// turned off before the window closes.
					if (hashTable != null && hashTable["DontShowEnticePublishPlan"] != null &&
						(bool)hashTable["DontShowEnticePublishPlan"])
					{
						ConfigManager.Instance.SaveSettingStr(ConfigManager.ConfigFile.Settings, "Behavior", "ShowEnticeMessage", bool.FalseString);
					}
				}

				AutoShareEnticePage aupPage = mFrame.CurrentPage as AutoShareEnticePage;
				if (aupPage != null && aupPage.DontShow)
					ConfigManager.Instance.SaveSettingStr(ConfigManager.ConfigFile.Settings, "Behavior", "ShowEnticeMessage", bool.FalseString);

				Close();
			}
			else
			{										//	Be sure all pages do this [MO-4060] - Provider not dropped.
				// Each Back step must also re-enable the buttons and hide the scanning label,
				// because a page may have changed either one.
				mFrame.GoBack();
				this.FixupButtons();
				DisplaySearchingMessage(false);
				EnableButtons(true);
				mPageTitle.Text = mFrame.CurrentPage.Title;
			}

			if (mFrame.CurrentPage is AutoShareSplashPage || mFrame.CurrentPage is AutoShareEnticePage)
			{
				this.ResizeFrameToFull(true);
			}
			else
			{
				this.ResizeFrameToFull(false);
			}
		}
		/// <summary>
		/// Resize page frame to fit window.
		/// </summary>
		/// <param name="doResize">True if frame should switch size.</param>
		private void ResizeFrameToFull(bool doResize)
		{
			// Resize the top panel.
			if (doResize)
			{
				// The panel is only set to zero height when it is at its original height, so
				// repeat calls leave it as it is.
				if (this.mTopPanel.Height == this.mOrigTopPanelHeight)
				{
					this.mTopPanel.Height = 0;
				}
			}
			else
			{
				if (this.mTopPanel.Height != this.mOrigTopPanelHeight)
				{
					this.mTopPanel.Height = this.mOrigTopPanelHeight;
				}
			}

			// Resize the Window.
			this.ResizeWindowToFitFrame(doResize);
		}

		/// <summary>
		/// Resize windows to match larger frame.
		/// </summary>
		/// <param name="doResize">True of frame is enlarged, false if restored.</param>
		private void ResizeWindowToFitFrame(bool doResize)
		{
			if (doResize)
			{
				// Resize
				// We always want at least an in increment or decrement of the height and width.
				int heightDelta = (this.mFrame.Height - this.mOrigFrameHeight);
				int widthDelta = (this.mFrame.Width - this.mOrigFrameWidth);

				if (heightDelta != 0)
				{
					// MinimumSize is lowered before Height is set, so the form can get smaller
					// than its current size.
					this.MinimumSize = new Size(this.Width, this.Height - heightDelta);
					this.Height = this.Height - (heightDelta - this.mFrame.Margin.Top - this.mFrame.Margin.Bottom);
				}

				if (widthDelta != 0)
				{
					this.MinimumSize = new Size(this.Width - widthDelta, this.Height);
					this.Width = this.Width - (widthDelta + this.mFrame.Margin.Left + this.mFrame.Margin.Right);
				}
			}
			else
			{
				// Restore
				if (this.Height != this.mOrigWindowHeight)
				{
					this.Height = mOrigWindowHeight;
				}
				if (this.Width != this.mOrigWindowWidth)
				{
					this.Width = mOrigWindowWidth;
				}
			}
		}

		/// <summary>
		/// Help link clicked. Go to corresponding help section.
		/// </summary>
		/// <param name="sender">Normal</param>
		/// <param name="e">Normal</param>
		private void mHelpLinkLabel_Click(object sender, EventArgs e)
		{
			// This is where we tell which page the help link is on.
			if( mFrame.CurrentPage.GetType() == typeof(SelectProviderType2) )
			{
				CheapHelp.ShowHelp(CheapHelp.GetHelpFileName());
			}
			else if( mFrame.CurrentPage.GetType() == typeof(QuickPick3) )
			{
				CheapHelp.ShowHelp(CheapHelp.GetHelpFileName());
			}
			else
			{
				CheapHelp.ShowHelp(CheapHelp.GetHelpFileName());
			}
		}

		/// <summary>
		/// Static method to launch ConfigWizard
		/// </summary>
		/// <param name="rules">Rules</param>
		/// <param name="config">ConfigWizard state</param>
		/// <param name="firstTime">First time launch</param>
		/// <param name="providerCreatedHandler">Callback</param>
		/// <returns>Zip.ConfigWizard.DialogResult == DialogResult.OK</returns>
		public static bool RunConfigWizard(
			ProcessingRules rules,
			Hashtable config,
			bool firstTime,
			bool showUserAppsInQuickPick,
			ConfigWizardProviderCreatedEventHandler providerCreatedHandler
			)
		{
			ResourceManager rm = new ResourceManager("Galvilix.BMU.FormStrings", Assembly.GetExecutingAssembly());
			Hashtable state = (config == null) ? new Hashtable() : config;
			state["rules"] = rules;
			state["add_user_apps"] = showUserAppsInQuickPick;
			state["build_type"] = Galvilix.Utility.VersionInfo.GetBuildType();

			Page homePage = null;

			RuleTask task = RuleTask.None;
			// A missing task is treated as RuleTask.None, which opens the welcome page.
			if (!state.ContainsKey("task"))
			{
				DBG.WARNING("RunConfigWizard called with no rule task");
				state["task"] = RuleTask.None;
			}
			else {
				task = (RuleTask)state["task"];
			}

			//	Set the destination
			if (Galvilix.Utility.ConfigManager.Instance.ProductType == "AutoShare")
			{
				state["destinationType"] = DestinationType.AutoShare;
			}
			else
			{
				state["destinationType"] = DestinationType.Backup;
			}

			switch (task)
			{
				case RuleTask.None:
					homePage = ConfigWizard.GetWelcomePage(state);
					break;

				case RuleTask.ConfigureProvider:
					homePage = ConfigWizard.GetWelcomePage(state);
					
					// When the state holds a drive letter, that drive's provider page replaces the
					// welcome page.
					if (state.ContainsKey("configure_drive"))
					{
						char configure_drive = (char)state["configure_drive"];
						homePage = new SelectProviderType2(configure_drive);
					}
					break;

				case RuleTask.CHANGESETTINGS:
					// An existing plan's settings open on its provider's panel ("preconfig").
					XMLSettings.Settings plan = new XMLSettings.Settings(string.Empty, Galvilix.Utility.ConfigManager.Instance.PathToInstanceSettings((string)state["provider_instance_id"]));
					state["preconfig"] = plan;
					state["provider_name"] = plan.GetSettingStr("Instance", "Name", string.Empty);
					state["provider_instance_name"] = plan.GetSettingStr("Instance", "User Name", string.Empty);
					// The provider page takes its rules from "<Name>_rules": the plans' own rules stay as they are.
					state[state["provider_name"] + "_rules"] = rules;
					homePage = new SelectProviderType2();
					break;

				case RuleTask.RunQuickPick3:
					homePage = new QuickPick3();
					// "castrating" the "Next" button when we go to Welcome.  Because Quick Pick3 only
					// has a welcome page, there's no "Next..." button.
					homePage.IsLastPage = true;
					break;

				// CheckProcessState opens at the welcome page, so the wizard always has a first page.
				case RuleTask.CheckProcessState:
					homePage = ConfigWizard.GetWelcomePage(state);
					break;

				default:
					homePage = ConfigWizard.GetWelcomePage(state);
					break;
			}

			ConfigWizard wizard = new ConfigWizard(homePage, state);

			// now use that pages' title to set the window title at the top
			// of the Wizard.
			AutoShareTask? atask = state["AutoShareTask"] as AutoShareTask?;
			if (atask == AutoShareTask.JoinCircle)
			{
				wizard.mPageTitle.Text = homePage.Title;
			}
			else if (atask == AutoShareTask.CreateCircle)
			{
				wizard.mPageTitle.Text = "Create Your Sharing Circles\u2122";
			}

			wizard.mButton1.Text = rm.GetString("Cancel.Text");
			if (providerCreatedHandler != null)
			{
				wizard.OnProviderCreated += providerCreatedHandler;
			}
			wizard.FixupButtons();
			DialogResult result = wizard.ShowDialog();
			// The rules object passed in is cleared and refilled from the configured rules, so the
			// caller keeps the same instance. If the wizard worked on that same instance, it is
			// left alone.
			if (result == DialogResult.OK && rules != (ProcessingRules)state["configured_rules"])
			{
				rules.Clear();
				rules.AcceptChanges();
				if (rules != null && (ProcessingRules)state["configured_rules"] != null)
				{
					ProcessingRulesHelper.AddRules(rules, (ProcessingRules)state["configured_rules"]);
				}
			}
			wizard.Dispose();
			return result == DialogResult.OK;
		}

		// Sync Configure Wizard
		public static bool RunSyncConfigWizardWithPath(
			ProcessingRules rules,
			Hashtable config,
			string path,
			bool showUserAppsInQuickPick,
			ConfigWizardProviderCreatedEventHandler providerCreatedHandler
			)
		{
			ResourceManager rm = new ResourceManager("Galvilix.BMU.FormStrings", Assembly.GetExecutingAssembly());
			Hashtable state = (config == null) ? new Hashtable() : config;
			state["rules"] = rules;
			state["add_user_apps"] = showUserAppsInQuickPick;
			state["build_type"] = Galvilix.Utility.VersionInfo.GetBuildType();
			state["UserSelectedPath"] = path;

			Page homePage = null;

			if (!state.ContainsKey("task"))
			{
				DBG.WARNING("RunConfigWizard called with no rule task");
				state["task"] = RuleTask.None;
			}

			RuleTask task = (RuleTask)state["task"];

			//	Set the destination
			state["destinationType"] = DestinationType.Sync;

			// Sync always begins at the provider page, whatever the task is.
			homePage = new SelectProviderType2();

			ConfigWizard wizard = new ConfigWizard(homePage, state);

			// now use that pages' title to set the window title at the top
			// of the Wizard.
			wizard.mPageTitle.Text = homePage.Title;
			wizard.mButton1.Text = rm.GetString("Cancel.Text");
			if (providerCreatedHandler != null)
			{
				wizard.OnProviderCreated += providerCreatedHandler;
			}
			wizard.FixupButtons();
			DialogResult result = wizard.ShowDialog();
			if (result == DialogResult.OK && rules != (ProcessingRules)state["configured_rules"])
			{
				rules.Clear();
				rules.AcceptChanges();
				if (rules != null && (ProcessingRules)state["configured_rules"] != null)
				{
					ProcessingRulesHelper.AddRules(rules, (ProcessingRules)state["configured_rules"]);
				}
			}
			wizard.Dispose();
			return result == DialogResult.OK;
		}


		/// <summary>
		/// Fires <code>OnProviderCreated</code> event.
		/// </summary>
		/// <param name="instanceID">Is empty for user canceled, falsy for unexpected failure to create.</param>
		public void ProviderCreated(string instanceID)
		{
			if (OnProviderCreated != null) {
				OnProviderCreated(this, new ProviderCreatedEventArgs(instanceID));
			}
		}

		/// <summary>
		/// Fires when a provider has been created, either on cancellation or completion.
		/// </summary>
		public event ConfigWizardProviderCreatedEventHandler OnProviderCreated;

		/// <summary>
		/// Called by ReattachRestoreConfirm with the wizard's state once a detached plan is active
		/// again; reports the plan to the listeners of OnProviderCreated.
		/// </summary>
		public DoReactivateDelegate mDoReactivateDelegate;
		public delegate void DoReactivateDelegate(Hashtable ruleConfig);

		private void DoReactivate(Hashtable ruleConfig)
		{
			ProviderCreated((string)ruleConfig["provider_instance_id"]);
		}

		public void SetButton2Text(string text)
		{
			mButton2.Text = text;
		}

		public void SetPageTitle()
		{
			mPageTitle.Text = mFrame.CurrentPage.Title;
		}

		/// <summary>
		/// Set new step number for banner image graphic.
		/// </summary>
		/// <param name="step">New step number 1, 2, or 3. 0 for none.</param>
		public void SetStepNumber(int step)
		{
			switch (step)
			{
				// Step 0 clears all three images. Values other than 0 to 3 leave the images
				// unchanged.
				case 0:
					mStep1.Image = null;
					mStep2.Image = null;
					mStep3.Image = null;
					break;
				// A step number lights its own image and all steps before it, so step 2 shows 1
				// and 2 on and 3 off.
				case 1:
					mStep1.Image = mStep1On;
					mStep2.Image = mStep2Off;
					mStep3.Image = mStep3Off;
					break;
				case 2:
					mStep1.Image = mStep1On;
					mStep2.Image = mStep2On;
					mStep3.Image = mStep3Off;
					break;
				case 3:
					mStep1.Image = mStep1On;
					mStep2.Image = mStep2On;
					mStep3.Image = mStep3On;
					break;
			}
		}


		/// <summary>
		/// Note: this method requires all drive NSDs to have been populated.
		/// </summary>
		private void RemoveBackupDestination()
		{
			Hashtable hashtable = (Hashtable)this.mFrame.Tag;
			XMLSettings.Settings instanceSettings = (XMLSettings.Settings)hashtable["provider_instance_settings"];

			// With no instance settings, there is nothing to remove.
			if (instanceSettings == null)
			{
				// Okay to have no instance settings. This option is supposed to only be allowed in cases of
				// offline drives.
				return;
			}

			string dest = instanceSettings.GetSettingStr("ProviderSettings", "dest", String.Empty);
			string[] directories = Directory.GetDirectories(Path.Combine(dest, "Gartelix"));

			// The destination is deleted, with everything under it, only when its Gartelix folder
			// has no subfolders.
			if (directories.Length == 0)
			{
				// Not a conflict so remove destination.
				Directory.Delete(dest, true);
			}
		}

		/// <summary>
		/// Searching the drives for matching backup sources and destinations.
		/// </summary>
		/// <param name="display">true is show "searching" message.</param>
		public void DisplaySearchingMessage(bool display)
		{
			mScanningForFiles.Visible = display;
		}

		private void mFrame_Navigate(object sender, NavigateEventArgs e)
		{

		}
	}
}

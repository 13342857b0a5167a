using System;
using System.Collections;
using System.Globalization;
using System.Reflection;
using System.Resources;
using System.Threading;
using System.Windows.Forms;
using Galvilix.Utility;
using Galvilix.EvriMex;
using Galvilix.EvriMex.Utility;

namespace Galvilix.BMU.Tools
{
	/// <summary>
	/// The manager window the tray opens: one BackupDestinationActivityPanel per backup plan, the
	/// menus of the tray and the engine's status. Its menus call the shell, which keeps the tray
	/// menu and this window in step.
	/// </summary>
	public class GartelixMain : System.Windows.Forms.Form
	{
		private ResourceManager resourcesFormStrings = new ResourceManager("Galvilix.BMU.Tools.FormStrings", Assembly.GetExecutingAssembly());
		private CultureInfo ci = new CultureInfo(Branding.Instance.Language, false);
		private BMUMonitorShell mShell;
		private Hashtable mPanels = new Hashtable();
		private BackupDestinationActivityPanel mSelectedBackupPlan;
		private string mPauseStatusText = string.Empty;

		private System.ComponentModel.IContainer components = null;
		private MainMenu mMainMenu;
		private MenuItem mFileMenuItem;
		private MenuItem mNewBackupMenuItem;
		private MenuItem mRestoreMenuItem;
		private MenuItem mFileSeparatorMenuItem;
		private MenuItem mExitMenuItem;
		private MenuItem mActionsMenuItem;
		private MenuItem mPauseAllMenuItem;
		private MenuItem mUntilSystemIdleMenuItem;
		private MenuItem mIndefinitelyMenuItem;
		private MenuItem mResumeAllMenuItem;
		private MenuItem mVerifyAllMenuItem;
		private MenuItem mActionsSeparatorMenuItem;
		private MenuItem mShowDailySummaryMenuItem;
		private MenuItem mAutoDeleteMenuItem;
		private MenuItem mHelpMenuItem;
		private MenuItem mViewHelpMenuItem;
		private MenuItem mSendLogFilesMenuItem;
		private MenuItem mRegisterMenuItem;
		private MenuItem mPurchaseMenuItem;
		private MenuItem mAboutMenuItem;
		private FlowLayoutPanel mPlansPanel;
		private Label mStatusLabel;
		private Label mActivityLabel;
		private Label mServerStatusLabel;

		public GartelixMain(BMUMonitorShell shell)
		{
			Thread.CurrentThread.CurrentUICulture = ci;
			InitializeComponent();
			mShell = shell;
			DoBranding();
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(GartelixMain));
			this.mMainMenu = new System.Windows.Forms.MainMenu(this.components);
			this.mFileMenuItem = new System.Windows.Forms.MenuItem();
			this.mNewBackupMenuItem = new System.Windows.Forms.MenuItem();
			this.mRestoreMenuItem = new System.Windows.Forms.MenuItem();
			this.mFileSeparatorMenuItem = new System.Windows.Forms.MenuItem();
			this.mExitMenuItem = new System.Windows.Forms.MenuItem();
			this.mActionsMenuItem = new System.Windows.Forms.MenuItem();
			this.mPauseAllMenuItem = new System.Windows.Forms.MenuItem();
			this.mUntilSystemIdleMenuItem = new System.Windows.Forms.MenuItem();
			this.mIndefinitelyMenuItem = new System.Windows.Forms.MenuItem();
			this.mResumeAllMenuItem = new System.Windows.Forms.MenuItem();
			this.mVerifyAllMenuItem = new System.Windows.Forms.MenuItem();
			this.mActionsSeparatorMenuItem = new System.Windows.Forms.MenuItem();
			this.mShowDailySummaryMenuItem = new System.Windows.Forms.MenuItem();
			this.mAutoDeleteMenuItem = new System.Windows.Forms.MenuItem();
			this.mHelpMenuItem = new System.Windows.Forms.MenuItem();
			this.mViewHelpMenuItem = new System.Windows.Forms.MenuItem();
			this.mSendLogFilesMenuItem = new System.Windows.Forms.MenuItem();
			this.mRegisterMenuItem = new System.Windows.Forms.MenuItem();
			this.mPurchaseMenuItem = new System.Windows.Forms.MenuItem();
			this.mAboutMenuItem = new System.Windows.Forms.MenuItem();
			this.mPlansPanel = new System.Windows.Forms.FlowLayoutPanel();
			this.mStatusLabel = new System.Windows.Forms.Label();
			this.mActivityLabel = new System.Windows.Forms.Label();
			this.mServerStatusLabel = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// mMainMenu
			// 
			this.mMainMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
				this.mFileMenuItem,
				this.mActionsMenuItem,
				this.mHelpMenuItem});
			// 
			// mFileMenuItem
			// 
			this.mFileMenuItem.Index = 0;
			this.mFileMenuItem.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
				this.mNewBackupMenuItem,
				this.mRestoreMenuItem,
				this.mFileSeparatorMenuItem,
				this.mExitMenuItem});
			resources.ApplyResources(this.mFileMenuItem, "mFileMenuItem");
			// 
			// mNewBackupMenuItem
			// 
			this.mNewBackupMenuItem.Index = 0;
			resources.ApplyResources(this.mNewBackupMenuItem, "mNewBackupMenuItem");
			this.mNewBackupMenuItem.Click += new System.EventHandler(this.mNewBackupMenuItem_Click);
			// 
			// mRestoreMenuItem
			// 
			this.mRestoreMenuItem.Index = 1;
			resources.ApplyResources(this.mRestoreMenuItem, "mRestoreMenuItem");
			this.mRestoreMenuItem.Click += new System.EventHandler(this.mRestoreMenuItem_Click);
			// 
			// mFileSeparatorMenuItem
			// 
			this.mFileSeparatorMenuItem.Index = 2;
			this.mFileSeparatorMenuItem.Text = "-";
			// 
			// mExitMenuItem
			// 
			this.mExitMenuItem.Index = 3;
			resources.ApplyResources(this.mExitMenuItem, "mExitMenuItem");
			this.mExitMenuItem.Click += new System.EventHandler(this.mExitMenuItem_Click);
			// 
			// mActionsMenuItem
			// 
			this.mActionsMenuItem.Index = 1;
			this.mActionsMenuItem.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
				this.mPauseAllMenuItem,
				this.mResumeAllMenuItem,
				this.mVerifyAllMenuItem,
				this.mActionsSeparatorMenuItem,
				this.mShowDailySummaryMenuItem,
				this.mAutoDeleteMenuItem});
			resources.ApplyResources(this.mActionsMenuItem, "mActionsMenuItem");
			// 
			// mPauseAllMenuItem
			// 
			this.mPauseAllMenuItem.Index = 0;
			this.mPauseAllMenuItem.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
				this.mUntilSystemIdleMenuItem,
				this.mIndefinitelyMenuItem});
			resources.ApplyResources(this.mPauseAllMenuItem, "mPauseAllMenuItem");
			// 
			// mUntilSystemIdleMenuItem
			// 
			this.mUntilSystemIdleMenuItem.Index = 0;
			resources.ApplyResources(this.mUntilSystemIdleMenuItem, "mUntilSystemIdleMenuItem");
			this.mUntilSystemIdleMenuItem.Click += new System.EventHandler(this.mUntilSystemIdleMenuItem_Click);
			// 
			// mIndefinitelyMenuItem
			// 
			this.mIndefinitelyMenuItem.Index = 1;
			resources.ApplyResources(this.mIndefinitelyMenuItem, "mIndefinitelyMenuItem");
			this.mIndefinitelyMenuItem.Click += new System.EventHandler(this.mIndefinitelyMenuItem_Click);
			// 
			// mResumeAllMenuItem
			// 
			this.mResumeAllMenuItem.Index = 1;
			resources.ApplyResources(this.mResumeAllMenuItem, "mResumeAllMenuItem");
			this.mResumeAllMenuItem.Click += new System.EventHandler(this.mResumeAllMenuItem_Click);
			// 
			// mVerifyAllMenuItem
			// 
			this.mVerifyAllMenuItem.Index = 2;
			resources.ApplyResources(this.mVerifyAllMenuItem, "mVerifyAllMenuItem");
			this.mVerifyAllMenuItem.Click += new System.EventHandler(this.mVerifyAllMenuItem_Click);
			// 
			// mActionsSeparatorMenuItem
			// 
			this.mActionsSeparatorMenuItem.Index = 3;
			this.mActionsSeparatorMenuItem.Text = "-";
			// 
			// mShowDailySummaryMenuItem
			// 
			this.mShowDailySummaryMenuItem.Index = 4;
			resources.ApplyResources(this.mShowDailySummaryMenuItem, "mShowDailySummaryMenuItem");
			this.mShowDailySummaryMenuItem.Click += new System.EventHandler(this.mShowDailySummaryMenuItem_Click);
			// 
			// mAutoDeleteMenuItem
			// 
			this.mAutoDeleteMenuItem.Index = 5;
			resources.ApplyResources(this.mAutoDeleteMenuItem, "mAutoDeleteMenuItem");
			this.mAutoDeleteMenuItem.Click += new System.EventHandler(this.mAutoDeleteMenuItem_Click);
			// 
			// mHelpMenuItem
			// 
			this.mHelpMenuItem.Index = 2;
			this.mHelpMenuItem.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
				this.mViewHelpMenuItem,
				this.mSendLogFilesMenuItem,
				this.mRegisterMenuItem,
				this.mPurchaseMenuItem,
				this.mAboutMenuItem});
			resources.ApplyResources(this.mHelpMenuItem, "mHelpMenuItem");
			// 
			// mViewHelpMenuItem
			// 
			this.mViewHelpMenuItem.Index = 0;
			resources.ApplyResources(this.mViewHelpMenuItem, "mViewHelpMenuItem");
			this.mViewHelpMenuItem.Click += new System.EventHandler(this.mViewHelpMenuItem_Click);
			// 
			// mSendLogFilesMenuItem
			// 
			this.mSendLogFilesMenuItem.Index = 1;
			resources.ApplyResources(this.mSendLogFilesMenuItem, "mSendLogFilesMenuItem");
			this.mSendLogFilesMenuItem.Click += new System.EventHandler(this.mSendLogFilesMenuItem_Click);
			// 
			// mRegisterMenuItem
			// 
			this.mRegisterMenuItem.Index = 2;
			resources.ApplyResources(this.mRegisterMenuItem, "mRegisterMenuItem");
			this.mRegisterMenuItem.Click += new System.EventHandler(this.mRegisterMenuItem_Click);
			// 
			// mPurchaseMenuItem
			// 
			this.mPurchaseMenuItem.Index = 3;
			resources.ApplyResources(this.mPurchaseMenuItem, "mPurchaseMenuItem");
			this.mPurchaseMenuItem.Click += new System.EventHandler(this.mPurchaseMenuItem_Click);
			// 
			// mAboutMenuItem
			// 
			this.mAboutMenuItem.Index = 4;
			resources.ApplyResources(this.mAboutMenuItem, "mAboutMenuItem");
			this.mAboutMenuItem.Click += new System.EventHandler(this.mAboutMenuItem_Click);
			// 
			// mPlansPanel
			// 
			resources.ApplyResources(this.mPlansPanel, "mPlansPanel");
			this.mPlansPanel.FlowDirection = System.Windows.Forms.FlowDirection.TopDown;
			this.mPlansPanel.WrapContents = false;
			this.mPlansPanel.Name = "mPlansPanel";
			// 
			// mStatusLabel
			// 
			resources.ApplyResources(this.mStatusLabel, "mStatusLabel");
			this.mStatusLabel.Name = "mStatusLabel";
			// 
			// mActivityLabel
			// 
			resources.ApplyResources(this.mActivityLabel, "mActivityLabel");
			this.mActivityLabel.Name = "mActivityLabel";
			// 
			// mServerStatusLabel
			// 
			resources.ApplyResources(this.mServerStatusLabel, "mServerStatusLabel");
			this.mServerStatusLabel.Name = "mServerStatusLabel";
			// 
			// GartelixMain
			// 
			resources.ApplyResources(this, "$this");
			this.Controls.Add(this.mPlansPanel);
			this.Controls.Add(this.mStatusLabel);
			this.Controls.Add(this.mActivityLabel);
			this.Controls.Add(this.mServerStatusLabel);
			this.Menu = this.mMainMenu;
			this.Name = "GartelixMain";
			this.ResumeLayout(false);

		}
		#endregion

		private void DoBranding()
		{
			Branding b = Branding.Instance;
			b.SetFont(this);
			b.SetWindowIcon(this);
			b.SetWindowBackground(this);
			Text = b.GetName(Branding.NameType.Monitor);
		}

		#region What the shell and the plan panels read

		public BMUMonitorShell Shell
		{
			get { return mShell; }
		}

		public string ProductLevel
		{
			get { return mShell.GetProductLevel(); }
		}

		/// <summary>
		/// The text every paused plan shows: paused until the system is idle, or until resumed.
		/// </summary>
		public string PauseStatusText
		{
			get { return mPauseStatusText.Length > 0 ? mPauseStatusText : resourcesFormStrings.GetString("Paused.Text"); }
		}

		public StatusCode GetEngineStatus()
		{
			return mShell.Status;
		}

		/// <summary>
		/// The plan panel last clicked; its options act on a second click.
		/// </summary>
		public BackupDestinationActivityPanel SelectedBackupPlan
		{
			get { return mSelectedBackupPlan; }
		}

		public bool IsActive
		{
			get { return Form.ActiveForm == this; }
		}

		#endregion

		#region Plans

		public void AddBackupPlan(IMessageSinkController msc)
		{
			if (mPanels.ContainsKey(msc.GetMessageSinkId()))
			{
				return;
			}
			BackupDestinationActivityPanel panel = new BackupDestinationActivityPanel(this, msc);
			panel.Initialize(msc);
			panel.Enter += new EventHandler(BackupPanel_Enter);
			panel.Notify += new ActivityEventHandler(BackupPanel_Notify);
			mPanels[msc.GetMessageSinkId()] = panel;
			mPlansPanel.Controls.Add(panel);
			DBG.INFO("GartelixMain::AddBackupPlan() - " + msc.GetName());
		}

		public void RemoveBackupPlan(Guid messageSinkId)
		{
			BackupDestinationActivityPanel panel = (BackupDestinationActivityPanel)mPanels[messageSinkId];
			if (panel == null)
			{
				return;
			}
			mPanels.Remove(messageSinkId);
			mPlansPanel.Controls.Remove(panel);
			if (mSelectedBackupPlan == panel)
			{
				mSelectedBackupPlan = null;
			}
			panel.Dispose();
			DBG.INFO("GartelixMain::RemoveBackupPlan() - " + messageSinkId);
		}

		/// <summary>
		/// Removes the selected plan once the user confirms.
		/// </summary>
		public void DoRemoveBackup()
		{
			if (mSelectedBackupPlan == null)
			{
				return;
			}
			IMessageSinkController msc = mSelectedBackupPlan.MessageSinkController;
			DialogResult dr = MsgBox.ShowMsg(this, resourcesFormStrings.GetString("MessageBoxRemoveBackupCaption.Text"),
				string.Format(resourcesFormStrings.GetString("MessageBoxRemoveBackup.Text"), msc.GetName()),
				MsgBox.MsgIcons.Warning, MsgBox.MsgButtons.YesNo, MsgBox.MsgButtons.No);
			if (dr == DialogResult.Yes)
			{
				mShell.RemoveBackupPlan(msc.GetMessageSinkId());
			}
		}

		public void ForceUpdateStatusLabel()
		{
			foreach (BackupDestinationActivityPanel panel in mPanels.Values)
			{
				panel.ForceUpdateStatusLabel();
			}
		}

		private void BackupPanel_Enter(object sender, EventArgs e)
		{
			mSelectedBackupPlan = (BackupDestinationActivityPanel)sender;
		}

		private void BackupPanel_Notify(object sender, ActivityEventArgs args)
		{
			ShowActivity(args.Message);
		}

		#endregion

		#region Status

		public void ShowActivity(string message)
		{
			mActivityLabel.Text = message;
		}

		public void ShowEngineStatus(string status)
		{
			mStatusLabel.Text = status;
		}

		/// <summary>
		/// The online service's state, for accounts with online plans.
		/// </summary>
		public void ShowServerStatus()
		{
			if (InvokeRequired)
			{
				BeginInvoke(new MethodInvoker(ShowServerStatus));
				return;
			}
			mServerStatusLabel.Text = ConfigManager.Instance.App_Server_Status;
		}

		public void UpdateShowDailySummaryCheck(bool bSet, bool bEnable)
		{
			mShowDailySummaryMenuItem.Checked = bSet;
			mShowDailySummaryMenuItem.Visible = bEnable;
		}

		public void UpdateAutoDeleteCheck(bool bSet)
		{
			mAutoDeleteMenuItem.Checked = bSet;
		}

		public void ShowPauseBackupsOption()
		{
			mPauseStatusText = string.Empty;
			mPauseAllMenuItem.Visible = true;
			mResumeAllMenuItem.Visible = false;
			ForceUpdateStatusLabel();
		}

		public void ShowResumeBackupsOption(bool bUntilSystemIdle)
		{
			mPauseStatusText = resourcesFormStrings.GetString(bUntilSystemIdle ? "PausedUntilSystemIdle.Text" : "PausedIndefinitely.Text");
			mPauseAllMenuItem.Visible = false;
			mResumeAllMenuItem.Visible = true;
			ForceUpdateStatusLabel();
		}

		#endregion

		#region Menus

		private void mNewBackupMenuItem_Click(object sender, EventArgs e)
		{
			mShell.ConfigNewProvider(false);
		}

		private void mRestoreMenuItem_Click(object sender, EventArgs e)
		{
			mShell.DoRestore();
		}

		private void mExitMenuItem_Click(object sender, EventArgs e)
		{
			mShell.ShuttingDown = true;
			mShell.DoExit();
		}

		private void mUntilSystemIdleMenuItem_Click(object sender, EventArgs e)
		{
			mShell.DoSuspendBackupsUntilSystemIdle();
		}

		private void mIndefinitelyMenuItem_Click(object sender, EventArgs e)
		{
			mShell.DoSuspendBackupsIndefinitely();
		}

		private void mResumeAllMenuItem_Click(object sender, EventArgs e)
		{
			mShell.DoSuspendOrResumeBackups();
		}

		private void mVerifyAllMenuItem_Click(object sender, EventArgs e)
		{
			mShell.EngineController.VerifyAllMessageSinks();
		}

		private void mShowDailySummaryMenuItem_Click(object sender, EventArgs e)
		{
			mShell.DoShowDailySummary();
		}

		private void mAutoDeleteMenuItem_Click(object sender, EventArgs e)
		{
			mShell.DoAutoDelete();
		}

		private void mViewHelpMenuItem_Click(object sender, EventArgs e)
		{
			mShell.DoHelp();
		}

		private void mSendLogFilesMenuItem_Click(object sender, EventArgs e)
		{
			SendFileHelper.SendLogFile();
		}

		private void mRegisterMenuItem_Click(object sender, EventArgs e)
		{
			mShell.DoRegister();
		}

		private void mPurchaseMenuItem_Click(object sender, EventArgs e)
		{
			mShell.DoPurchase();
		}

		private void mAboutMenuItem_Click(object sender, EventArgs e)
		{
			mShell.DoAbout();
		}

		#endregion
	}
}

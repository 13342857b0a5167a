using System;
using System.Collections.Specialized;
using System.Globalization;
using System.Resources;
using System.Runtime.Remoting;
using System.Threading;
using System.Windows.Forms;
using Galvilix.Utility;
using Galvilix.EvriMex;
using Galvilix.EvriMex.Utility;
using Gartelix.Client.UI;
using Gartelix.Client.UI.Alerts;

namespace Galvilix.BMU.Tools
{
    /// <summary>
    /// The tray monitor's hidden main window: its fields, its tray icon and menu, and its timers.
    /// The window stays hidden; its title is the name the launcher and the shell extension look
    /// for.
    /// </summary>
    public partial class BMUMonitorShell : Form
    {
        #region Fields

        private System.ComponentModel.IContainer components;
        private NotifyIcon mNotifyIcon;
        private ContextMenu mContextMenu;
        private MenuItem mOpenManagerMenuItem;
        private MenuItem mSeparatorMenuItem1;
        private MenuItem mSuspendBackupsMenuItem;
        private MenuItem mSystemIdleMenuItem;
        private MenuItem mResumeManuallyMenuItem;
        private MenuItem mShowDailySummaryMenuItem;
        private MenuItem mAutoDeleteMenuItem;
        private MenuItem mSeparatorMenuItem2;
        private MenuItem mSendLogFilesMenuItem;
        private MenuItem mExitMenuItem;
        private System.Windows.Forms.Timer mSystemIdleTimer;
        private System.Windows.Forms.Timer mExitTimer;
        private System.Windows.Forms.Timer mExpireTimer;
        private System.Windows.Forms.Timer mDailySummaryTimer;

        private ResourceManager resourcesFormStrings = new ResourceManager("Galvilix.BMU.Tools.FormStrings", System.Reflection.Assembly.GetExecutingAssembly());
        private CultureInfo ci = new CultureInfo(Branding.Instance.Language, false);

        private HybridDictionary mArgs;
        private RegistryConfigInfo mRegistry = RegistryConfigInfo.Instance;
        private IEngineController mEngineController;
        private FSStore2ProxyRegistrar mUserProxy;
        private FSFileStore2Factory mUserStoreFactory;
        private GartelixMain mGartelixMain;
        private BMUWelcomePage mWelcomePage;
        private DailySummaryAlert mShowDailySummaryAlert;
        private bool mCreateSummaryAlert = false;
        private DetectExternalDeviceManager mDetectExternalDeviceManager = new DetectExternalDeviceManager();
        private FileStatusMessageHandler mDelegateFileStatusMessage;
        private System.Collections.ArrayList mCookieInfo;
        private Form mOpenModalForm;
        private UpdateVersionItem mUpdateVersionItem = new UpdateVersionItem();
        private uint mQuitMessage;

        private string mProductName;
        private string mProductLevel;
        private string mProductKey;
        private string mOEM;
        private string mBuildType;
        private bool mEnableOnline;
        private bool mOnlineRegistered = false;
        private bool mFirstTimeLaunch = false;
        private bool mFirstTimeConfig;
        private bool mShuttingDown = false;
        private bool mUpdateAvailable = false;
        private bool mNoExistingBackupPlans = true;
        private bool mSuspendUntilSystemIdle = false;
        private int mSystemIdleWaitMinutes;
        private int mBackupPlans = 0;
        private int mTotalBackupCount = 0;
        private int mOnlineBackupCount = 0;
        private StatusCode mStatus = StatusCode.Stopped;

        #endregion

        #region Splash delegates

        public ShowSplashForm ShowSplashForm;
        public CloseSplashForm CloseSplashForm;
        public NotifyStatusHandler OnSetStatusToSplashWindow;
        public NotifyPercentageHandler OnSetPercentageToSplashWindow;

        #endregion

        /// <summary>
        /// Shows one message about a file the engine sent or failed to send.
        /// </summary>
        public delegate void FileStatusMessageHandler(string message);

        public BMUMonitorShell(HybridDictionary args)
        {
            Thread.CurrentThread.CurrentUICulture = ci;
            InitializeComponent();

            mArgs = args;
            mProductName = Branding.Instance.GetName(Branding.NameType.ProductName);
            mBuildType = VersionInfo.GetBuildType();
            mProductLevel = ConfigManager.Instance.ProductLevel;
            mProductKey = ConfigManager.Instance.ProductKey;
            mOEM = ConfigManager.Instance.GetSettingStr(ConfigManager.ConfigFile.Config, "ProductInfo", "OEM", string.Empty);
            mEnableOnline = Convert.ToBoolean(ConfigManager.Instance.GetSettingStr(ConfigManager.ConfigFile.Config, "Behavior", "EnableOnline", bool.FalseString));
            mSystemIdleWaitMinutes = ConfigManager.Instance.GetSettingInt(ConfigManager.ConfigFile.Config, "BackOff", "SystemIdleWaitMinutes", 5);
            // The product counts as configured once a plan's settings exist.
            mFirstTimeConfig = System.IO.Directory.Exists(ConfigManager.Instance.InstanceDir) &&
                System.IO.Directory.GetFiles(ConfigManager.Instance.InstanceDir, "*.xml", System.IO.SearchOption.AllDirectories).Length > 0;
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (mNotifyIcon != null)
                {
                    mNotifyIcon.Visible = false;
                }
                if (mEngineController is IDisposable)
                {
                    ((IDisposable)mEngineController).Dispose();
                }
                if (mUserProxy != null)
                {
                    RemotingServices.Disconnect(mUserStoreFactory);
                    mUserProxy.Dispose();
                }
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(BMUMonitorShell));
            this.mNotifyIcon = new System.Windows.Forms.NotifyIcon(this.components);
            this.mContextMenu = new System.Windows.Forms.ContextMenu();
            this.mOpenManagerMenuItem = new System.Windows.Forms.MenuItem();
            this.mSeparatorMenuItem1 = new System.Windows.Forms.MenuItem();
            this.mSuspendBackupsMenuItem = new System.Windows.Forms.MenuItem();
            this.mSystemIdleMenuItem = new System.Windows.Forms.MenuItem();
            this.mResumeManuallyMenuItem = new System.Windows.Forms.MenuItem();
            this.mShowDailySummaryMenuItem = new System.Windows.Forms.MenuItem();
            this.mAutoDeleteMenuItem = new System.Windows.Forms.MenuItem();
            this.mSeparatorMenuItem2 = new System.Windows.Forms.MenuItem();
            this.mSendLogFilesMenuItem = new System.Windows.Forms.MenuItem();
            this.mExitMenuItem = new System.Windows.Forms.MenuItem();
            this.mSystemIdleTimer = new System.Windows.Forms.Timer(this.components);
            this.mExitTimer = new System.Windows.Forms.Timer(this.components);
            this.mExpireTimer = new System.Windows.Forms.Timer(this.components);
            this.mDailySummaryTimer = new System.Windows.Forms.Timer(this.components);
            this.SuspendLayout();
            // 
            // mNotifyIcon
            // 
            this.mNotifyIcon.ContextMenu = this.mContextMenu;
            resources.ApplyResources(this.mNotifyIcon, "mNotifyIcon");
            this.mNotifyIcon.DoubleClick += new System.EventHandler(this.mOpenManagerMenuItem_Click);
            // 
            // mContextMenu
            // 
            this.mContextMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
                this.mOpenManagerMenuItem,
                this.mSeparatorMenuItem1,
                this.mSuspendBackupsMenuItem,
                this.mShowDailySummaryMenuItem,
                this.mAutoDeleteMenuItem,
                this.mSeparatorMenuItem2,
                this.mSendLogFilesMenuItem,
                this.mExitMenuItem});
            // 
            // mOpenManagerMenuItem
            // 
            this.mOpenManagerMenuItem.DefaultItem = true;
            this.mOpenManagerMenuItem.Index = 0;
            resources.ApplyResources(this.mOpenManagerMenuItem, "mOpenManagerMenuItem");
            this.mOpenManagerMenuItem.Click += new System.EventHandler(this.mOpenManagerMenuItem_Click);
            // 
            // mSeparatorMenuItem1
            // 
            this.mSeparatorMenuItem1.Index = 1;
            this.mSeparatorMenuItem1.Text = "-";
            // 
            // mSuspendBackupsMenuItem
            // 
            this.mSuspendBackupsMenuItem.Index = 2;
            resources.ApplyResources(this.mSuspendBackupsMenuItem, "mSuspendBackupsMenuItem");
            this.mSuspendBackupsMenuItem.Click += new System.EventHandler(this.mSuspendBackupsMenuItem_Click);
            // 
            // mSystemIdleMenuItem
            // 
            resources.ApplyResources(this.mSystemIdleMenuItem, "mSystemIdleMenuItem");
            this.mSystemIdleMenuItem.Click += new System.EventHandler(this.mUntilSystemIdleMenuItem_Click);
            // 
            // mResumeManuallyMenuItem
            // 
            resources.ApplyResources(this.mResumeManuallyMenuItem, "mResumeManuallyMenuItem");
            this.mResumeManuallyMenuItem.Click += new System.EventHandler(this.mUntilResumeManuallyMenuItem_Click);
            // 
            // mShowDailySummaryMenuItem
            // 
            this.mShowDailySummaryMenuItem.Index = 3;
            resources.ApplyResources(this.mShowDailySummaryMenuItem, "mShowDailySummaryMenuItem");
            this.mShowDailySummaryMenuItem.Click += new System.EventHandler(this.mShowDailySummaryMenuItem_Click);
            // 
            // mAutoDeleteMenuItem
            // 
            this.mAutoDeleteMenuItem.Index = 4;
            resources.ApplyResources(this.mAutoDeleteMenuItem, "mAutoDeleteMenuItem");
            this.mAutoDeleteMenuItem.Click += new System.EventHandler(this.mAutoDeleteMenuItem_Click);
            // 
            // mSeparatorMenuItem2
            // 
            this.mSeparatorMenuItem2.Index = 5;
            this.mSeparatorMenuItem2.Text = "-";
            // 
            // mSendLogFilesMenuItem
            // 
            this.mSendLogFilesMenuItem.Index = 6;
            resources.ApplyResources(this.mSendLogFilesMenuItem, "mSendLogFilesMenuItem");
            this.mSendLogFilesMenuItem.Click += new System.EventHandler(this.mSendLogFilesMenuItem_Click);
            // 
            // mExitMenuItem
            // 
            this.mExitMenuItem.Index = 7;
            resources.ApplyResources(this.mExitMenuItem, "mExitMenuItem");
            this.mExitMenuItem.Click += new System.EventHandler(this.mExitMenuItem_Click);
            // 
            // mSystemIdleTimer
            // 
            this.mSystemIdleTimer.Interval = 60000;
            this.mSystemIdleTimer.Tick += new System.EventHandler(this.mSystemIdleTimer_Tick);
            // 
            // mExitTimer
            // 
            this.mExitTimer.Interval = 2000;
            this.mExitTimer.Tick += new System.EventHandler(this.mExitTimer_Tick);
            // 
            // mExpireTimer
            // 
            this.mExpireTimer.Interval = 14400000;
            this.mExpireTimer.Tick += new System.EventHandler(this.mExpireTimer_Tick);
            // 
            // mDailySummaryTimer
            // 
            this.mDailySummaryTimer.Interval = 86400000;
            this.mDailySummaryTimer.Tick += new System.EventHandler(this.mDailySummaryTimer_Tick);
            // 
            // BMUMonitorShell
            // 
            resources.ApplyResources(this, "$this");
            this.Name = "BMUMonitorShell";
            this.ShowInTaskbar = false;
            this.WindowState = System.Windows.Forms.FormWindowState.Minimized;
            this.Load += new System.EventHandler(this.BMUMonitorShell_Load);
            this.ResumeLayout(false);

        }
        #endregion
    }
}

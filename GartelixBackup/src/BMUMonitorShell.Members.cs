using System;
using System.Collections;
using System.Configuration;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Runtime.Remoting;
using System.Threading;
using System.Windows.Forms;
using Galvilix.Utility;
using Galvilix.Interop;
using Galvilix.BMU.Configuration;
using Galvilix.EvriMex;
using Galvilix.EvriMex.DataAccess;
using Galvilix.EvriMex.Providers;
using Galvilix.EvriMex.UI;
using Galvilix.EvriMex.Utility;
using Gartelix.Client.UI.Alerts;

namespace Galvilix.BMU.Tools
{
    /// <summary>
    /// The tray monitor's work: it attaches to the engine the backup service publishes, keeps the
    /// tray icon and the manager window in step with it, runs the configuration wizard and the
    /// restore program, and keeps the trial, registration and purchase checks.
    /// </summary>
    public partial class BMUMonitorShell
    {
        private const string PRO_PRODUCT_LEVEL = "33E4843A-9FFD-4696-B776-17479D844DC4";
        private const string ONLINE_PROVIDER_TYPE = "Gartelix.Server.Providers.BackupOnline";

        [DllImport("user32.dll")]
        private static extern bool GetLastInputInfo(ref Win32LastInputInfo plii);

        #region Properties

        public IEngineController EngineController
        {
            get { return mEngineController; }
        }

        /// <summary>
        /// The engine's status as the last update saw it.
        /// </summary>
        public StatusCode Status
        {
            get { return mStatus; }
        }

        /// <summary>
        /// The branded product name the messages name.
        /// </summary>
        public new string ProductName
        {
            get { return mProductName; }
        }

        public bool ShuttingDown
        {
            get { return mShuttingDown; }
            set { mShuttingDown = value; }
        }

        public bool FirstTimeLaunch
        {
            get { return mFirstTimeLaunch; }
        }

        public int BackupPlans
        {
            get { return mBackupPlans; }
            set { mBackupPlans = value; }
        }

        public bool NoExistingBackupPlans
        {
            get { return mNoExistingBackupPlans; }
            set { mNoExistingBackupPlans = value; }
        }

        public UpdateVersionItem UpdateVersionItem
        {
            get { return mUpdateVersionItem; }
        }

        public bool UpdateAvailable
        {
            get { return mUpdateAvailable; }
            set { mUpdateAvailable = value; }
        }

        public string GetString(string name)
        {
            return resourcesFormStrings.GetString(name);
        }

        public string GetProductLevel()
        {
            return mProductLevel;
        }

        #endregion

        #region Start up

        private void LoadSettings()
        {
            mShowDailySummaryMenuItem.Checked = Convert.ToBoolean(ConfigManager.Instance.GetSettingStr(ConfigManager.ConfigFile.User, "Behavior", "ShowDailySummary", bool.FalseString));
            mAutoDeleteMenuItem.Checked = Convert.ToBoolean(ConfigManager.Instance.GetSettingStr(ConfigManager.ConfigFile.User, "Behavior", "AutoDelete", bool.FalseString));
        }

        /// <summary>
        /// The client settings the product's server gives this build (ServerSettingsRetrievalInformation).
        /// </summary>
        private void LoadSettingsFromServer()
        {
            try
            {
                string eSellerId = ConfigManager.Instance.GetSettingStr(ConfigManager.ConfigFile.Config, "eSellerate", "eSellerId", string.Empty);
                if (!ServerUtilities.Instance.GetSettings(mBuildType, eSellerId, mProductName))
                {
                    DBG.WARNING("*** BMUMonitorShell::LoadSettingsFromServer() - No settings from the server, keeping the local ones");
                }
            }
            catch (Exception e)
            {
                DBG.ERROR("### BMUMonitorShell::LoadSettingsFromServer() - " + e.ToString());
            }
        }

        private void InitializeSettingsOptions()
        {
            DoSetDailyStatusSummaryOption(mShowDailySummaryMenuItem.Checked && !TimeBomb.Expired(), !TimeBomb.Expired() || IsRegistered());
            DoShowPauseBackupsOption();
        }

        private void InitializeSysTrayIcon()
        {
            Icon icon = Branding.Instance.GetIcon(Branding.IconType.AutoBackupIcon);
            if (icon != null)
            {
                mNotifyIcon.Icon = icon;
            }
            mNotifyIcon.Text = mProductName;
            mNotifyIcon.Visible = true;
        }

        /// <summary>
        /// The user's proxy (FSStore2ProxyRegistrar's channel) serves the service's file-copy provider
        /// the folders of this user at pipe://EvriMex_FS2Proxy/EvriMex_FSFileStore2Factory, and takes
        /// the engine's events; the engine itself is at the address the service publishes it
        /// (Gartelix.Client.GartelixEngineUrl).
        /// </summary>
        private void InitializeRemoting()
        {
            mUserProxy = new FSStore2ProxyRegistrar();
            mUserStoreFactory = new FSFileStore2Factory();
            RemotingServices.Marshal(mUserStoreFactory, "EvriMex_FSFileStore2Factory");

            string controllerUrl = ConfigurationManager.AppSettings["Gartelix.Client.GartelixEngineUrl"];
            DBG.INFO("BMUMonitorShell::InitializeRemoting() - Engine at " + controllerUrl);
            mEngineController = new ProxyEngineController(controllerUrl);
        }

        private void SetUpMessageDelegates()
        {
            mDelegateFileStatusMessage = new FileStatusMessageHandler(ShowFileStatusMessage);
            mEngineController.OnMessageSinkAdded += new MessageSinksChangedHandler(EngineController_OnMessageSinkAdded);
            mEngineController.OnMessageSinkDeleted += new MessageSinksChangedHandler(EngineController_OnMessageSinkDeleted);
        }

        private void AttachToServices()
        {
            mTotalBackupCount = 0;
            mOnlineBackupCount = 0;
            foreach (IMessageSinkController msc in mEngineController.EnumMessageSinkControllers())
            {
                AddMessageSinkController(msc);
            }
            mStatus = mEngineController.GetStatus();
            if (mStatus == StatusCode.Stopped)
            {
                DBG.WARNING("*** BMUMonitorShell::AttachToServices() - The backup service is not running");
                mNotifyIcon.ShowBalloonTip(10000, resourcesFormStrings.GetString("BalloonCaptionBMUServiceStopped.Text"),
                    string.Format(resourcesFormStrings.GetString("BalloonMsgBMUServiceStopped.Text"), mProductName), ToolTipIcon.Warning);
            }
        }

        private void AddMessageSinkController(IMessageSinkController msc)
        {
            msc.OnProcessingFinish += new ProcessingEventHandler(MessageSinkController_OnProcessingFinish);
            mTotalBackupCount++;
            if (msc.GetProviderType() == ONLINE_PROVIDER_TYPE)
            {
                mOnlineBackupCount++;
                // The account's free space, which the plan's panel shows, is asked for as when an online plan goes.
                ThreadPool.QueueUserWorkItem(delegate { GetUpdatedServerSize(); });
            }
            if (mGartelixMain != null)
            {
                mGartelixMain.AddBackupPlan(msc);
            }
        }

        private void LoadProcessingRules()
        {
            ProcessingRulesManager.Instance.LoadRules();
        }

        private void DoStartUpTasks()
        {
            if (CheckForTaggingRules())
            {
                StartTaggingEngine();
            }
        }

        private void RegisterStatusUpdater()
        {
            mEngineController.OnStatusChanged += new EngineControllerStatusChangedHandler(EngineController_OnStatusChanged);
        }

        private void EngineController_OnStatusChanged(object sender, EngineControllerStatusChangedEventArgs e)
        {
            if (!IsDisposed && IsHandleCreated)
            {
                BeginInvoke(new MethodInvoker(UpdateStatus));
            }
        }

        /// <summary>
        /// Shows the engine's status in the tray icon's tip and the manager window.
        /// </summary>
        public void UpdateStatus()
        {
            mStatus = mEngineController.GetStatus();
            string status = StatusCodeFormatter.ToFriendlyString(mStatus, false);
            string tip = mProductName + " - " + status;
            // A tray tip holds at most 63 characters.
            mNotifyIcon.Text = tip.Length > 63 ? tip.Substring(0, 63) : tip;
            if (mGartelixMain != null)
            {
                mGartelixMain.ShowEngineStatus(status);
            }
        }

        private void InstallSystemHooks()
        {
            Microsoft.Win32.SystemEvents.TimeChanged += new EventHandler(SystemEvents_TimeChanged);
        }

        /// <summary>
        /// A clock change moves every plan's scheduled time: each one is checked again.
        /// </summary>
        private void SystemEvents_TimeChanged(object sender, EventArgs e)
        {
            foreach (IMessageSinkController msc in mEngineController.EnumMessageSinkControllers())
            {
                if (msc.IsScheduled())
                {
                    ((ProxyMessageSinkController)msc).DoScheduledBackup();
                }
            }
        }

        /// <summary>
        /// An iPod that holds a plan's destination is looked for among the drives.
        /// </summary>
        private void DoDetectiPod()
        {
            foreach (IMessageSinkController msc in mEngineController.EnumMessageSinkControllers())
            {
                if (msc.GetProviderType() == "Galvilix.iPod")
                {
                    string dest = InstanceManager.Instance.GetSettingStr(msc.GetMessageSinkId().ToString(), "ProviderSettings", "dest", string.Empty);
                    DBG.INFO("BMUMonitorShell::DoDetectiPod() - iPod plan " + msc.GetName() + (Directory.Exists(dest) ? " connected at " : " not connected at ") + dest);
                }
            }
        }

        private System.Windows.Forms.Timer mRegistryTimer;

        /// <summary>
        /// The request the shell extension leaves for the monitor (RegistryConfigInfo.ShellExtKey,
        /// value Request), looked at every second: addb and addp add the path to the plan's rules,
        /// rstf and rstd open the restore program on the plan. The plan is named "&lt;id&gt;.xml".
        /// </summary>
        private void MonitorRegistry()
        {
            if (mRegistryTimer == null)
            {
                mRegistryTimer = new System.Windows.Forms.Timer();
                mRegistryTimer.Interval = 1000;
                mRegistryTimer.Tick += delegate { MonitorRegistry(); };
                mRegistryTimer.Start();
            }
            string request = (string)mRegistry.GetValue(mRegistry.ShellExtKey, RegistryConfigInfo.ABShellExtRequest, string.Empty);
            if (request.Length == 0)
                return;
            DBG.INFO("BMUMonitorShell::MonitorRegistry() - Shell extension request: " + request);
            mRegistry.DeleteValue(mRegistry.ShellExtKey, RegistryConfigInfo.ABShellExtRequest);
            System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
            doc.LoadXml(request);
            string planId = Path.GetFileNameWithoutExtension(doc.DocumentElement.GetAttribute("plan"));
            string path = doc.DocumentElement.GetAttribute("path");
            if (doc.DocumentElement.Name == "addb" || doc.DocumentElement.Name == "addp")
            {
                ProcessingRulesHelper.AddRuleWithFilters(ProcessingRulesManager.Instance.Rules, Guid.NewGuid(), true, false, ConfigurationManager.AppSettings["RuleType"],
                    Path.GetFileName(path), ProcessingRulesAction.Include.ToString(), new Guid(planId), new PathSpec(path, true, Path.GetFileName(path)));
                SafeSave.Save(ProcessingRulesManager.Instance.Rules, ProcessingRulesManager.PathToRules);
                mEngineController.ConfigMessageSink(new Guid(planId));
            }
            else
            {
                DoRestore(planId);
            }
        }

        private void StartLoadGartelixServerUtilitiesThread()
        {
            Thread thread = new Thread(new ThreadStart(LoadSettingsFromServer));
            thread.IsBackground = true;
            thread.Start();
        }

        /// <summary>
        /// A key bought on the web site is registered once the cookies carry it.
        /// </summary>
        private void StartRegisterOnlineKeyThread()
        {
            Thread thread = new Thread(new ThreadStart(RegisterOnlineKey));
            thread.IsBackground = true;
            thread.Start();
        }

        private void RegisterOnlineKey()
        {
            if (!IsRegistered() && AutoRegisterManager.HasCookies(mCookieInfo))
            {
                mOnlineRegistered = AutoRegisterManager.RegisterProduct(mOEM, Branding.NameType.ProductName, false, null, mCookieInfo, mProductLevel, false);
                DBG.INFO("BMUMonitorShell::RegisterOnlineKey() - Registered = " + mOnlineRegistered);
            }
        }

        private System.Threading.Timer mOnlineSizeTimer;

        private void InitializeOnlineSizeThread()
        {
            mOnlineSizeTimer = new System.Threading.Timer(new TimerCallback(OnlineSizeTimer_Tick), null, 0, 3600000);
        }

        private void OnlineSizeTimer_Tick(object state)
        {
            GetUpdatedServerSize();
        }

        private void GetUpdatedServerSize()
        {
            LoadSettingsFromServer();
            // The account's free space, which the online plans' panels show.
            using (S3HttpFileStore store = new S3HttpFileStore())
            {
                ConfigManager.Instance.AvailableStorage = store.GetAvailableSpace();
                ConfigManager.Instance.UnlimitSpace = ConfigManager.Instance.AvailableStorage == ulong.MaxValue;
            }
            if (mGartelixMain != null && !mGartelixMain.IsDisposed)
            {
                mGartelixMain.BeginInvoke(new MethodInvoker(mGartelixMain.ShowServerStatus));
            }
        }

        private void TerminateServerStatusThreads()
        {
            if (mOnlineSizeTimer != null)
            {
                mOnlineSizeTimer.Dispose();
                mOnlineSizeTimer = null;
            }
        }

        private void CheckBackupPlans()
        {
            mBackupPlans = mEngineController.EnumMessageSinkControllers().Length;
            mNoExistingBackupPlans = (mBackupPlans == 0);
            DBG.INFO("BMUMonitorShell::CheckBackupPlans() - " + mBackupPlans + " backup plans");
        }

        /// <summary>
        /// The service asks for a verify of every plan (RecommendVerify) after it found its
        /// plans out of step; the user decides.
        /// </summary>
        private void CheckReVerify()
        {
            string recommend = mRegistry.GetValue(Microsoft.Win32.Registry.Users, mRegistry.UsersRegistryBase, RegistryConfigInfo.RecommendVerify, bool.FalseString).ToString();
            if (Convert.ToBoolean(recommend) && mBackupPlans > 0)
            {
                string text = String.Format(resourcesFormStrings.GetString("FileWatcherErrorMsg.Text"), mProductName, resourcesFormStrings.GetString("VerifyAllBackups.Text"));
                if (MsgBox.ShowMsg(null, resourcesFormStrings.GetString("VerifyAllBackups.Text"), text, MsgBox.MsgIcons.Question, MsgBox.MsgButtons.YesNo, MsgBox.MsgButtons.Yes) == DialogResult.Yes)
                {
                    mEngineController.VerifyAllMessageSinks();
                }
                mRegistry.DeleteValue(Microsoft.Win32.Registry.Users, mRegistry.UsersRegistryBase, RegistryConfigInfo.RecommendVerify);
            }
        }

        /// <summary>
        /// Plan statistics go to the product's server (LogPlanInformation/URL) at most once a day.
        /// </summary>
        private void LogPlanInformation()
        {
            long last = Convert.ToInt64(mRegistry.GetValue(RegistryConfigInfo.LastPlanLogTime, "0"));
            if (DateTime.Now.Ticks - last < TimeSpan.TicksPerDay)
            {
                return;
            }
            IMessageSinkController[] controllers = mEngineController.EnumMessageSinkControllers();
            ThreadPool.QueueUserWorkItem(delegate
            {
                if (new LogPlanInformationManager().SendInformation(controllers))
                {
                    mRegistry.SetValue(RegistryConfigInfo.LastPlanLogTime, DateTime.Now.Ticks.ToString());
                    DBG.INFO("BMUMonitorShell::LogPlanInformation() - Plan information sent");
                }
            });
        }

        /// <summary>
        /// The plans of a signed-in online account are kept on the server: sent now and whenever
        /// a plan is added or removed.
        /// </summary>
        private void StartPlanInformationUpdateManager()
        {
            mPlanInformationUpdateManager = new PlanInformationUpdateManager();
            Thread thread = new Thread(new ThreadStart(PlanInformationUpdateThread));
            thread.IsBackground = true;
            thread.Start();
        }

        private PlanInformationUpdateManager mPlanInformationUpdateManager;

        private void PlanInformationUpdateThread()
        {
            while (!mShuttingDown)
            {
                try
                {
                    if (!string.IsNullOrEmpty(ConfigManager.Instance.UserName))
                    {
                        mPlanInformationUpdateManager.SendInformation(mEngineController.EnumMessageSinkControllers());
                    }
                }
                catch (Exception e)
                {
                    DBG.ERROR("### BMUMonitorShell::PlanInformationUpdateThread() - " + e.ToString());
                }
                mPlanInformationUpdateWaitHandler.WaitOne(TimeSpan.FromHours(1), false);
            }
        }

        #endregion

        #region Engine events

        private void EngineController_OnMessageSinkAdded(object sender, MessageSinksChangedEventArgs args)
        {
            if (!IsDisposed && IsHandleCreated)
            {
                BeginInvoke(new MessageSinksChangedHandler(mEngineController_OnMessageSinkAdded), new object[] { sender, args });
                mPlanInformationUpdateWaitHandler.Set();
            }
        }

        /// <summary>
        /// The engine tells its listeners before it lets the plan go, so the plan is still there
        /// for the counters; the manager window loses its panel on the UI thread.
        /// </summary>
        private void EngineController_OnMessageSinkDeleted(object sender, MessageSinksChangedEventArgs args)
        {
            if (!IsDisposed && IsHandleCreated)
            {
                IMessageSinkController msc = mEngineController.GetMessageSinkControllerById(args.MessageSinkId);
                if (msc != null)
                {
                    if (mPlanInformationUpdateManager != null)
                    {
                        mPlanInformationUpdateManager.AddToPlanRemovalList(msc);
                    }
                    mEngineController_OnMessageSinkDeleted(sender, args);
                }
                BeginInvoke(new MessageSinksChangedHandler(RemoveBackupPlanFromMain), new object[] { sender, args });
                mPlanInformationUpdateWaitHandler.Set();
            }
        }

        private void RemoveBackupPlanFromMain(object sender, MessageSinksChangedEventArgs args)
        {
            if (mGartelixMain != null)
            {
                mGartelixMain.RemoveBackupPlan(args.MessageSinkId);
            }
        }

        private void ShowFileStatusMessage(string message)
        {
            string tip = message.Length > 63 ? message.Substring(0, 63) : message;
            mNotifyIcon.Text = tip;
            if (mGartelixMain != null)
            {
                mGartelixMain.ShowActivity(message);
            }
        }

        #endregion

        #region Windows

        public void ShowBackupMonitor()
        {
            if (mGartelixMain == null || mGartelixMain.IsDisposed)
            {
                mGartelixMain = new GartelixMain(this);
                foreach (IMessageSinkController msc in mEngineController.EnumMessageSinkControllers())
                {
                    mGartelixMain.AddBackupPlan(msc);
                }
                mGartelixMain.UpdateShowDailySummaryCheck(mShowDailySummaryMenuItem.Checked, mShowDailySummaryMenuItem.Visible);
                mGartelixMain.UpdateAutoDeleteCheck(mAutoDeleteMenuItem.Checked);
                DoCheckSystemPauseStatus();
                mGartelixMain.FormClosed += new FormClosedEventHandler(GartelixMain_FormClosed);
            }
            mGartelixMain.Show();
            if (mGartelixMain.WindowState == FormWindowState.Minimized)
            {
                mGartelixMain.WindowState = FormWindowState.Normal;
            }
            mGartelixMain.Activate();
            UpdateStatus();
        }

        private void GartelixMain_FormClosed(object sender, FormClosedEventArgs e)
        {
            mGartelixMain = null;
        }

        public void ShowBMUWelcomePage()
        {
            if (mWelcomePage == null)
            {
                mWelcomePage = new BMUWelcomePage(this);
            }
            mWelcomePage.Show();
            mWelcomePage.Activate();
        }

        /// <summary>
        /// The welcome page closed.
        /// </summary>
        public void DoClose()
        {
            mWelcomePage = null;
        }

        public void DoHelp()
        {
            CheapHelp.ShowHelp(ConfigManager.Instance.PathToConfig("docs\\" + CheapHelp.GetHelpFileName()), "Configuring");
        }

        public void DoAbout()
        {
            using (AboutBox about = new AboutBox())
            {
                SetOpenModalForm(about, string.Empty);
                about.ShowDialog();
                ResetOpenModalForm();
            }
        }

        public void SetOpenModalForm(Form form, string name)
        {
            mOpenModalForm = form;
        }

        public void ResetOpenModalForm()
        {
            mOpenModalForm = null;
        }

        public void ForceUpdateStatusLabel()
        {
            if (mGartelixMain != null)
            {
                mGartelixMain.ForceUpdateStatusLabel();
            }
        }

        public void ShowUpdateAlert(string description, string url, string version)
        {
            UpdateAlertForm alert = new UpdateAlertForm();
            alert.Description = description;
            alert.URL = url;
            alert.Version = version;
            alert.Show();
        }

        private void mShowDailySummaryMenuItem_Click(object sender, EventArgs e)
        {
            DoShowDailySummary();
        }

        /// <summary>
        /// The summary shows once a day while the option is on.
        /// </summary>
        private void CreateDailySummaryAlertWindow()
        {
            mCreateSummaryAlert = true;
            mShowDailySummaryAlert = new DailySummaryAlert(this);
            mDailySummaryTimer.Start();
        }

        private void mDailySummaryTimer_Tick(object sender, EventArgs e)
        {
            if (mCreateSummaryAlert && mShowDailySummaryAlert != null)
            {
                mShowDailySummaryAlert.Display();
            }
        }

        #endregion

        #region Startup folder and quit message

        private string StartupShortcutPath
        {
            get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Startup), mProductName + ".lnk"); }
        }

        public bool ShortCutInStartupFolderExists()
        {
            return File.Exists(StartupShortcutPath);
        }

        public void CreateShortCutInStartupFolder()
        {
            IWshRuntimeLibrary.WshShell shell = new IWshRuntimeLibrary.WshShell();
            IWshRuntimeLibrary.IWshShortcut shortcut = (IWshRuntimeLibrary.IWshShortcut)shell.CreateShortcut(StartupShortcutPath);
            shortcut.TargetPath = Application.ExecutablePath;
            shortcut.Save();
        }

        /// <summary>
        /// The launcher sends this message (QuitGartelixAutoBackup, or QuitGartelixAutoSync for the
        /// sync product) to the monitor's window before it starts a new one.
        /// </summary>
        public void RegisterQuitMessage()
        {
            mQuitMessage = (uint)User32.RegisterWindowMessage(ConfigManager.Instance.ProductType == "Sync" ? "QuitGartelixAutoSync" : "QuitGartelixAutoBackup");
            DBG.INFO("BMUMonitorShell::RegisterQuitMessage() - Quit message = " + mQuitMessage);
        }

        protected override void WndProc(ref Message m)
        {
            if (mQuitMessage != 0 && (uint)m.Msg == mQuitMessage)
            {
                DBG.INFO("BMUMonitorShell::WndProc() - Quit message received");
                DoShutdown();
                return;
            }
            base.WndProc(ref m);
        }

        #endregion

        #region Shutdown

        public void DoShutdown()
        {
            mShuttingDown = true;
            DBG.INFO("BMUMonitorShell::DoShutdown() - Shutting down");
            mSystemIdleTimer.Stop();
            mExitTimer.Stop();
            mExpireTimer.Stop();
            mDailySummaryTimer.Stop();
            TerminateServerStatusThreads();
            mPlanInformationUpdateWaitHandler.Set();
            mNotifyIcon.Visible = false;
            if (mGartelixMain != null)
            {
                mGartelixMain.Dispose();
                mGartelixMain = null;
            }
            Application.Exit();
        }

        #endregion

        #region Pause and resume

        private void DoSuspendAllBackups()
        {
            mEngineController.Pause();
        }

        private void DoResumeAllBackups()
        {
            mEngineController.Resume();
        }

        /// <summary>
        /// Pauses kept in the plans' settings go on after a restart: a plan whose resume time is
        /// still ahead pauses until then, one whose time passed resumes.
        /// </summary>
        public void CheckPause(bool bForce)
        {
            foreach (IMessageSinkController msc in mEngineController.EnumMessageSinkControllers())
            {
                CheckPause(msc, bForce);
            }
        }

        private void CheckPause(IMessageSinkController msc, bool bForce)
        {
            string until = InstanceManager.Instance.GetSettingStr(msc.GetMessageSinkId().ToString(), "Instance", "PauseUntilTime", string.Empty);
            if (until.Length == 0)
            {
                return;
            }
            DateTime resumeTime = DateTime.Parse(until, System.Globalization.CultureInfo.InvariantCulture);
            if (msc.IsScheduled() && resumeTime <= DateTime.Now)
            {
                // A scheduled plan whose time passed runs and waits for the same hour again.
                resumeTime = CalculateResumeTime(resumeTime);
                SavePauseInfo(msc, msc.GetPauseIndex(), resumeTime.ToString(System.Globalization.CultureInfo.InvariantCulture), true);
            }
            if (resumeTime > DateTime.Now)
            {
                DoSuspendBackupUntil(msc, resumeTime);
            }
            else if (bForce || msc.IsPaused())
            {
                DoResumeBackup(msc);
            }
        }

        public void DoSuspendBackupUntil(IMessageSinkController msc, DateTime resumeTime)
        {
            TimeSpan wait = resumeTime - DateTime.Now;
            DBG.INFO("BMUMonitorShell::DoSuspendBackupUntil() - " + msc.GetName() + " until " + resumeTime);
            msc.Pause((int)Math.Max(0, wait.TotalMilliseconds), true);
        }

        public void DoResumeBackup(IMessageSinkController msc)
        {
            msc.Resume();
        }

        /// <summary>
        /// Backs a scheduled plan up now, verifies any other.
        /// </summary>
        public void DoVerifyOrBackup(IMessageSinkController msc)
        {
            if (msc.IsScheduled())
            {
                ((ProxyMessageSinkController)msc).BackupNow();
            }
            else
            {
                mEngineController.VerifyMessageSink(msc.GetMessageSinkId(), false);
            }
        }

        public void SavePauseInfo(IMessageSinkController msc, int index, string resumeTime, bool bSchedule)
        {
            ((ProxyMessageSinkController)msc).SavePauseInfoToConfigFile(index, resumeTime, bSchedule);
        }

        public void DeletePauseInfo(IMessageSinkController msc)
        {
            ((ProxyMessageSinkController)msc).DeletePauseInfoFromConfigFile();
        }

        /// <summary>
        /// The next moment, from now on, with the time of day of the given hour.
        /// </summary>
        public DateTime CalculateResumeTime(DateTime hour)
        {
            DateTime now = DateTime.Now;
            DateTime resume = new DateTime(now.Year, now.Month, now.Day, hour.Hour, hour.Minute, 0);
            if (resume <= now)
            {
                resume = resume.AddDays(1);
            }
            return resume;
        }

        #endregion

        #region Plans: wizard, restore, errors

        /// <summary>
        /// The configuration wizard opens by itself while there is no plan (Setting/ShowConfigAtStartup).
        /// </summary>
        public void ConfigureIfNecessary()
        {
            bool showConfig = Convert.ToBoolean(ConfigManager.Instance.GetSettingStr(ConfigManager.ConfigFile.Settings, "Setting", "ShowConfigAtStartup", bool.TrueString));
            if (mEngineController.EnumMessageSinkControllers().Length == 0 && showConfig)
            {
                ConfigNewProvider(true);
            }
        }

        /// <summary>
        /// A new plan is set up as the wizard sets up a drive's (the provider page, what to back up,
        /// the confirm page): the hard disk provider on the drive of the user's documents, where the
        /// user picks the plan's folder; the plan is named after the user and the computer.
        /// </summary>
        public void ConfigNewProvider(bool firstTime)
        {
            Hashtable config = new Hashtable();
            config["task"] = RuleTask.ConfigureProvider;
            config["configure_drive"] = Path.GetPathRoot(Environment.GetFolderPath(Environment.SpecialFolder.Personal))[0];
            config["provider_name"] = "Galvilix.HardDisk";
            config["provider_instance_name"] = Environment.UserName + "." + Environment.MachineName;
            RunConfigWizard(config, firstTime);
        }

        /// <summary>
        /// The wizard for a new plan on the drive the config drive tool names.
        /// </summary>
        public void ConfigDrive(char drive)
        {
            Hashtable config = new Hashtable();
            config["task"] = RuleTask.NEWPROVIDER;
            config["configure_drive"] = drive;
            // the provider page offers the hard disk provider for a drive
            config["provider_name"] = "Galvilix.HardDisk";
            RunConfigWizard(config, true);
        }

        public void DoChangeSelectedFiles(Guid messageSinkId)
        {
            Hashtable config = new Hashtable();
            config["task"] = RuleTask.CHANGEWHAT;
            config["provider_instance_id"] = messageSinkId.ToString();
            RunConfigWizard(config, false);
        }

        public void DoChangeSelectedSettings(Guid messageSinkId)
        {
            Hashtable config = new Hashtable();
            config["task"] = RuleTask.CHANGESETTINGS;
            config["provider_instance_id"] = messageSinkId.ToString();
            RunConfigWizard(config, false);
        }

        private string mCreatedInstanceId;

        /// <summary>
        /// Runs the configuration wizard on the rules. Once it ends with OK a plan it made gets its
        /// settings file in the instance folder and its rules under its id; the rules are saved
        /// and the engine takes the plan it made or changed.
        /// </summary>
        private bool RunConfigWizard(Hashtable config, bool firstTime)
        {
            mCreatedInstanceId = (string)config["provider_instance_id"];
            config["AutoShareTask"] = AutoShareTask.DataPersonal;
            // The wizard refills the rules it is given with the plan's: a new plan gets rules of its own.
            ProcessingRules rules = mCreatedInstanceId == null ? new ProcessingRules() : ProcessingRulesManager.Instance.Rules;
            bool ok = ConfigWizard.RunConfigWizard(rules, config, firstTime, true, new ConfigWizardProviderCreatedEventHandler(ConfigWizard_OnProviderCreated));
            XMLSettings.Settings made = config["provider_instance_settings"] as XMLSettings.Settings;
            if (ok && mCreatedInstanceId == null && made != null && config["provider_name"] != null)
            {
                mCreatedInstanceId = made.GetSettingStr("ProviderSettings", "InstanceID", string.Empty);
                string path = ConfigManager.Instance.PathToInstanceSettings(mCreatedInstanceId);
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.Copy(made.XMLFileName, path, true);
                XMLSettings.Settings plan = new XMLSettings.Settings(string.Empty, path);
                plan.SaveSettingStr("Instance", "ID", mCreatedInstanceId);
                plan.SaveSettingStr("Instance", "Name", (string)config["provider_name"]);
                plan.SaveSettingStr("Instance", "User Name", (string)config["provider_instance_name"]);
                ProcessingRulesHelper.ReplaceProviderID(rules, Guid.Empty.ToString(), mCreatedInstanceId);
                // As the offers' plans: the rules name this system's folders, not the virtual ones ([Personal], ...).
                ProcessingRulesHelper.ReplaceVirtualDirsWithRealOnes(rules);
                ProcessingRulesHelper.AddRules(ProcessingRulesManager.Instance.Rules, rules);
            }
            if (ok)
            {
                SafeSave.Save(ProcessingRulesManager.Instance.Rules, ProcessingRulesManager.PathToRules);
                if (!string.IsNullOrEmpty(mCreatedInstanceId))
                {
                    mEngineController.ConfigMessageSink(new Guid(mCreatedInstanceId));
                }
            }
            DBG.INFO("BMUMonitorShell::RunConfigWizard() - " + config["task"] + " ended, OK = " + ok);
            return ok;
        }

        private void ConfigWizard_OnProviderCreated(object sender, ProviderCreatedEventArgs args)
        {
            if (!string.IsNullOrEmpty(args.InstanceID))
            {
                mCreatedInstanceId = args.InstanceID;
            }
        }

        /// <summary>
        /// A plan goes: its rules and its settings are dropped, then the engine lets it go.
        /// </summary>
        public void RemoveBackupPlan(Guid messageSinkId)
        {
            ProcessingRulesHelper.DeleteRules(ProcessingRulesManager.Instance.Rules, messageSinkId.ToString());
            SafeSave.Save(ProcessingRulesManager.Instance.Rules, ProcessingRulesManager.PathToRules);
            File.Delete(ConfigManager.Instance.PathToInstanceSettings(messageSinkId.ToString()));
            mEngineController.DeleteMessageSink(messageSinkId);
            DBG.INFO("BMUMonitorShell::RemoveBackupPlan() - Removed " + messageSinkId);
        }

        /// <summary>
        /// An online plan made from the offers as the wizard makes one: the online provider's panel
        /// takes its name, gives its settings and commits them (the plan is created in the account),
        /// the settings go to the plan's folder, its rules join the rules, then the engine loads it.
        /// </summary>
        public void CreateBackupForOnline(Hashtable taskDef)
        {
            string instanceId = (string)taskDef["provider_instance_id"];
            string name = (string)taskDef["provider_instance_name"];
            string path = ConfigManager.Instance.PathToInstanceSettings(instanceId);
            taskDef["task"] = RuleTask.NEWPROVIDER;
            using (ProviderConfigPanelContainer container = new ProviderConfigPanelContainer())
            {
                container.SetProvider(ONLINE_PROVIDER_TYPE, ConfigManager.Instance.ProductType);
                bool valid = container.ValidateSettings(instanceId, name, taskDef);
                XMLSettings.Settings made = container.Serialize();
                made.SaveSettingStr("ProviderSettings", "InstanceID", instanceId);
                if (!valid || !container.CommitConfiguration(made, RuleTask.NEWPROVIDER))
                {
                    DBG.ERROR("### BMUMonitorShell::CreateBackupForOnline() - The online plan " + name + " was not created");
                    return;
                }
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.Copy(made.XMLFileName, path, true);
            }
            XMLSettings.Settings settings = new XMLSettings.Settings("", path);
            settings.SaveSettingStr("Instance", "ID", instanceId);
            settings.SaveSettingStr("Instance", "Name", ONLINE_PROVIDER_TYPE);
            settings.SaveSettingStr("Instance", "User Name", name);

            ProcessingRulesHelper.AddRules(ProcessingRulesManager.Instance.Rules, (ProcessingRules)taskDef["rules"]);
            SafeSave.Save(ProcessingRulesManager.Instance.Rules, ProcessingRulesManager.PathToRules);
            mEngineController.ConfigMessageSink(new Guid(instanceId));
            DBG.INFO("BMUMonitorShell::CreateBackupForOnline() - Created " + name);

            if (!InvokeRequired)
            {
                new InitialOnlineBackupMsg().ShowDialog();
            }
        }

        /// <summary>
        /// The restore program (GartelixRestore.exe), for all plans or for the one named.
        /// </summary>
        public void DoRestore()
        {
            DoRestore(string.Empty);
        }

        public void DoRestore(string jobId)
        {
            string restore = ConfigManager.Instance.PathToConfig("GartelixRestore.exe");
            ProcessStartInfo info = new ProcessStartInfo(restore);
            info.Arguments = jobId.Length > 0 ? "--job " + jobId : string.Empty;
            info.WorkingDirectory = ConfigManager.Instance.InstallDir;
            info.UseShellExecute = true;
            DBG.INFO("BMUMonitorShell::DoRestore() - Starting " + restore + " " + info.Arguments);
            try
            {
                Process.Start(info);
            }
            catch (Exception e)
            {
                DBG.ERROR("### BMUMonitorShell::DoRestore() - " + e.ToString());
                MsgBox.ShowMsg(null, resourcesFormStrings.GetString("RestoreError.Text"), resourcesFormStrings.GetString("RestoreErrorMessage.Text"), MsgBox.MsgIcons.Error, MsgBox.MsgButtons.OK);
            }
        }

        /// <summary>
        /// A new encryption password for a secure plan: the provider re-keys its store, the plan's
        /// settings keep the new one protected.
        /// </summary>
        public void DoChangePassword(Guid messageSinkId)
        {
            IMessageSinkController msc = mEngineController.GetMessageSinkControllerById(messageSinkId);
            XMLSettings.Settings settings = new XMLSettings.Settings(string.Empty, msc.PathToSettings());
            string stored = settings.GetSettingStr("ProviderSettings", "encryption_password", string.Empty);
            string oldPassword = stored.Length > 0 ? Microsoft.Samples.DPAPI.DataProtection.UnprotectData(stored) : string.Empty;
            using (SetPasswordDialog dialog = new SetPasswordDialog())
            {
                SetOpenModalForm(dialog, string.Empty);
                DialogResult result = dialog.ShowDialog();
                ResetOpenModalForm();
                if (result == DialogResult.OK)
                {
                    msc.GetProvider().ChangePassword(oldPassword, dialog.Password.Text);
                    settings.SaveSettingStr("ProviderSettings", "encryption_password", Microsoft.Samples.DPAPI.DataProtection.ProtectData(dialog.Password.Text, "Galvilix.BMU.Configuration", 5));
                    mEngineController.ConfigMessageSink(messageSinkId);
                    DBG.INFO("BMUMonitorShell::DoChangePassword() - Password changed for " + msc.GetName());
                }
            }
        }

        /// <summary>
        /// The plan's destination is full: the user frees room and says so. True once it has room.
        /// </summary>
        public bool HandleOutOfSpaceError(Guid messageSinkId)
        {
            IMessageSinkController msc = mEngineController.GetMessageSinkControllerById(messageSinkId);
            MsgBox.ShowMsg(null, resourcesFormStrings.GetString("OutOfDestinationSpaceCaption.Text"),
                string.Format(resourcesFormStrings.GetString("OutOfDestinationSpaceMessage.Text"), msc.GetName(), string.Empty),
                MsgBox.MsgIcons.Warning, MsgBox.MsgButtons.OK);
            return msc.GetFreeSpace() > 0;
        }

        public void HandleOutOfLocalSpaceError(Guid messageSinkId)
        {
            IMessageSinkController msc = mEngineController.GetMessageSinkControllerById(messageSinkId);
            MsgBox.ShowMsg(null, resourcesFormStrings.GetString("OutOfLocalSpaceCaption.Text"),
                string.Format(resourcesFormStrings.GetString("OutOfLocalSpaceMessage.Text"), msc.GetName()),
                MsgBox.MsgIcons.Warning, MsgBox.MsgButtons.OK);
        }

        public void HandleOutOfDestinationSpaceError(Guid messageSinkId, string message)
        {
            IMessageSinkController msc = mEngineController.GetMessageSinkControllerById(messageSinkId);
            MsgBox.ShowMsg(null, resourcesFormStrings.GetString("OutOfDestinationSpaceCaption.Text"),
                string.Format(resourcesFormStrings.GetString("OutOfDestinationSpaceMessage.Text"), msc.GetName(), message),
                MsgBox.MsgIcons.Warning, MsgBox.MsgButtons.OK);
        }

        #endregion

        #region Online

        /// <summary>
        /// The online account's sign-in.
        /// </summary>
        public DialogResult DoLoginWizard()
        {
            return new Galvilix.BMU.Login.LoginWizard().RunWizard(new Hashtable());
        }

        #endregion

        #region Alerts

        /// <summary>
        /// The offers of the online backup (and of a backup of purchased iTunes media once iTunes
        /// changes its library) while the user keeps them on.
        /// </summary>
        public void DoAlertsAtStartup()
        {
            if (mShowDailySummaryMenuItem.Checked && mShowDailySummaryMenuItem.Visible)
            {
                CreateDailySummaryAlertWindow();
            }
            if (mOnlineBackupCount == 0 && Convert.ToBoolean(ConfigManager.Instance.GetSettingStr(ConfigManager.ConfigFile.UserSettingsXml, "Behavior", "ShowOnlineBackupTips", bool.TrueString)))
            {
                new OnlineBackupToastMsg(this).Display();
            }
            if (iTunesManager.HasiTunes && Convert.ToBoolean(ConfigManager.Instance.GetSettingStr(ConfigManager.ConfigFile.USER, "Behavior", "ShowiTunesBackupTips", bool.TrueString)))
            {
                new iTunesWatcher(new iTunesWatcher.DisplayiTunesMessageDialog(DisplayiTunesMessage)).StartITunesWatcher();
            }
        }

        private void DisplayiTunesMessage()
        {
            if (InvokeRequired)
            {
                BeginInvoke(new MethodInvoker(DisplayiTunesMessage));
                return;
            }
            new iTunesBackupToastMsg(this).Display();
        }

        #endregion

        #region Registration, trial and purchase

        /// <summary>
        /// Registered: a product key that the purchase service's validation accepts.
        /// </summary>
        public bool IsRegistered()
        {
            string key = ConfigManager.Instance.ProductKey;
            if (key.Length == 0)
            {
                return false;
            }
            string pubKey = ConfigManager.Instance.GetSettingStr(ConfigManager.ConfigFile.Config, "eSellerate", "pubKey", string.Empty);
            return eSellerateHelper.ValidateSerialNumber(key, string.Empty, string.Empty, pubKey);
        }

        private bool CheckRegistration()
        {
            bool registered = IsRegistered();
            DBG.INFO("BMUMonitorShell::CheckRegistration() - Registered = " + registered);
            return registered;
        }

        /// <summary>
        /// An unregistered copy whose trial is over shows the evaluation form and keeps reminding.
        /// </summary>
        public void NotifyIfExpired()
        {
            if (IsRegistered())
            {
                return;
            }
            if (TimeBomb.Expired())
            {
                DBG.INFO("BMUMonitorShell::NotifyIfExpired() - Software expired");
                mNotifyIcon.ShowBalloonTip(10000, resourcesFormStrings.GetString("BalloonCaptionTrialExpired.Text"),
                    string.Format(resourcesFormStrings.GetString("BalloonMsgTrialExpired.Text"), mProductName), ToolTipIcon.Warning);
                ShowEvalForm();
            }
            mExpireTimer.Start();
        }

        /// <summary>
        /// The expiry toast, unless the user asked to be reminded later.
        /// </summary>
        private void DisplayExpirationNotice()
        {
            if (!TimeBomb.Expired())
            {
                return;
            }
            long remindAt = Convert.ToInt64(mRegistry.GetValue(RegistryConfigInfo.LastRemindTime, "0"));
            if (DateTime.Now.Ticks < remindAt)
            {
                return;
            }
            int files = 0;
            foreach (IMessageSinkController msc in mEngineController.EnumMessageSinkControllers())
            {
                files += msc.GetPendingQueueStats().count > int.MaxValue ? int.MaxValue : (int)msc.GetPendingQueueStats().count;
            }
            new ExpireAlertForm(this, files, true).Display();
        }

        public void DoRemindLater()
        {
            mRegistry.SetValue(RegistryConfigInfo.LastRemindTime, DateTime.Now.AddDays(1).Ticks.ToString());
        }

        public void ShowEvalForm()
        {
            using (EvalForm form = new EvalForm(this))
            {
                if (TimeBomb.Expired())
                {
                    form.CenterButtonType = EvalForm.ButtonType.ExpiredTrial;
                    form.SetCenterButton(resourcesFormStrings.GetString("Close.Text"));
                }
                else
                {
                    form.SetCenterButton(resourcesFormStrings.GetString("UseTrialVersion.Text"));
                }
                if (mOEM != "wd")
                {
                    form.HideAutoDetect();
                }
                SetOpenModalForm(form, string.Empty);
                form.ShowDialog();
                ResetOpenModalForm();
            }
        }

        /// <summary>
        /// Buys the product through the purchase service; the serial number it gives registers it.
        /// </summary>
        public bool DoPurchase()
        {
            ConfigManager cm = ConfigManager.Instance;
            try
            {
                string serial = eSellerateHelper.Purchase(
                    cm.GetSettingStr(ConfigManager.ConfigFile.Config, "eSellerate", "publisherId", string.Empty),
                    cm.GetSettingStr(ConfigManager.ConfigFile.Config, "eSellerate", "eSellerId", string.Empty),
                    string.Empty, string.Empty, mProductName, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty);
                return serial.Length > 0 && RegisterProductKey(serial);
            }
            catch (Exception e)
            {
                DBG.ERROR("### BMUMonitorShell::DoPurchase() - " + e.ToString());
                MsgBox.ShowMsg(null, resourcesFormStrings.GetString("MessageBoxCaptionPurchaseErr.Text"), e.Message, MsgBox.MsgIcons.Error, MsgBox.MsgButtons.OK);
                return false;
            }
        }

        /// <summary>
        /// Registers the product key the user types; the form checks it with the purchase service.
        /// </summary>
        public bool DoRegister()
        {
            string pubKey = ConfigManager.Instance.GetSettingStr(ConfigManager.ConfigFile.Config, "eSellerate", "pubKey", string.Empty);
            using (RegisterOnlineEmailForm form = new RegisterOnlineEmailForm(pubKey))
            {
                SetOpenModalForm(form, string.Empty);
                DialogResult result = form.ShowDialog();
                ResetOpenModalForm();
                return result == DialogResult.OK && RegisterProductKey(form.SerialNumber);
            }
        }

        private bool RegisterProductKey(string key)
        {
            string pubKey = ConfigManager.Instance.GetSettingStr(ConfigManager.ConfigFile.Config, "eSellerate", "pubKey", string.Empty);
            if (!eSellerateHelper.ValidateSerialNumber(key, string.Empty, string.Empty, pubKey))
            {
                DBG.INFO("BMUMonitorShell::RegisterProductKey() - Key refused");
                return false;
            }
            ConfigManager.Instance.ProductKey = key;
            mProductKey = key;
            mExpireTimer.Stop();
            DoSetDailyStatusSummaryOption(mShowDailySummaryMenuItem.Checked, true);
            return true;
        }

        /// <summary>
        /// The free trial's e-mail registration; once sent it is not asked again (EmailSent).
        /// </summary>
        public void ShowRegisterEmailForm(bool bDisplayShield)
        {
            using (AutoRegisterEmailForm form = new AutoRegisterEmailForm(new GartelixOnlineAutoRegister(mOEM), mOEM))
            {
                if (form.ShowDialog() == DialogResult.OK)
                {
                    mRegistry.SetValue(RegistryConfigInfo.EmailSent, form.GetEmailAddress());
                }
            }
        }

        /// <summary>
        /// Registers the product with the drive of the OEM that came with it.
        /// </summary>
        public bool RegisterWDExternalDevice(bool bDisplayShield, bool bSilent)
        {
            DetectExternalDevice detect = mDetectExternalDeviceManager.CreateDetectExternalDevice("wd", Branding.NameType.ProductFullName, bDisplayShield);
            bool registered = AutoRegisterManager.RegisterProduct("wd", Branding.NameType.ProductFullName, bDisplayShield, detect.GetAllValidDrives(), mCookieInfo, mProductLevel, !bSilent);
            if (!registered && !bSilent)
            {
                MsgBox.ShowMsg(null, resourcesFormStrings.GetString("HardDriveNotFoundTitle.Text"), resourcesFormStrings.GetString("HardDriveNotFound.Text"), MsgBox.MsgIcons.Warning, MsgBox.MsgButtons.OK);
            }
            return registered;
        }

        #endregion
    }
}

/*
 * Runs the backup tool's tray shell: it starts the engine and services at load, drives the tray
 * and main-window menu options, and handles idle-based pausing, expiry checks and guarded exit.
 * The Load handler runs initialization in a fixed order, reporting progress to an optional splash
 * window. Menu state doubles as shared state: whether the suspend item has child items tells every
 * pause/resume method which mode is active. Several timers poll and restart themselves: one
 * resumes backups after the system has been idle long enough, one delays exit until providers
 * finish, and one repeats the expiration notice until registration. Engine events arrive on worker
 * threads and are marshalled to the UI through BeginInvoke.
 */
using System;
using System.IO;
using System.Text;
using System.Windows.Forms;
using System.Threading;
using System.Globalization;
using System.Resources;
using System.Security.Permissions;
using Galvilix.Utility;
using Galvilix.Interop;
using Galvilix.EvriMex;
using Galvilix.EvriMex.DataAccess;
using Galvilix.EvriMex.Providers;
using Galvilix.EvriMex.Utility;
using Gartelix.Client.UI;
using Gartelix.Client.UI.Alerts;
using Gartelix.Client.UI.Dialogs;
using Gartelix.Client.DriveDetection;
using Galvilix.BMU.Properties;


namespace Galvilix.BMU.Tools
{
    /// <summary>
    /// Main entry point for the client tools
    /// </summary>
    public partial class BMUMonitorShell : Form
    {
        #region ShowBMUDailySummary

        public void DoShowDailySummary()
        {
            // An expired copy unchecks and hides the menu option, in this form and in the main
            // window, and returns before anything is saved. A window left open is not disposed
            // here.
            if (TimeBomb.Expired())
            {
                DBG.INFO("BMUMonitorShell::DoShowDailySummary() - Software expired.  Do not show Daily Backup Summary.");
                DoSetDailyStatusSummaryOption(false, false);
                return;
            }

            // toggle the state
            DoSetDailyStatusSummaryOption(!mShowDailySummaryMenuItem.Checked, true);

            // The setting is stored as the text of the new checked state ("True" or "False"), so
            // it always matches the menu item after the toggle above.
            ConfigManager.Instance.SaveSettingStr(ConfigManager.ConfigFile.User, "Behavior", "ShowDailySummary", mShowDailySummaryMenuItem.Checked.ToString());

            // create/destroy the summary window
            if (mShowDailySummaryMenuItem.Checked)
            {
                // Only one alert window is kept; if it already exists it is reused rather than
                // created again.
                if (mShowDailySummaryAlert == null)
                    CreateDailySummaryAlertWindow();
            }
            else
            {
                // Clearing the flag, stopping the timer and nulling the reference means turning
                // the option back on later goes through the null check above and builds a fresh
                // window.
                mCreateSummaryAlert = false;
                if (mShowDailySummaryAlert != null)
                {
                    mDailySummaryTimer.Stop();
                    mDailySummaryTimer.Enabled = false;
                    mShowDailySummaryAlert.Dispose();
                    mShowDailySummaryAlert = null;
                }
            }
        }

        /// <summary>
        /// bSet drives the checked state and bEnable the visibility. The same pair is copied to the
        /// main window when it exists, so the tray menu and the main UI stay in step.
        /// </summary>
        private void DoSetDailyStatusSummaryOption(bool bSet, bool bEnable)
        {
            mShowDailySummaryMenuItem.Checked = bSet;
            mShowDailySummaryMenuItem.Visible = bEnable;
            if (mGartelixMain != null)
            {
                mGartelixMain.UpdateShowDailySummaryCheck(bSet, bEnable);
            }
        }

        #endregion

        #region Add Copy Option

        private void mAutoDeleteMenuItem_Click(object sender, EventArgs e)
        {
            DoAutoDelete();
        }

        /// <summary>
        /// The confirmation dialog appears only when turning the option on. Turning it off, or
        /// pressing OK, flips the checked state, and that state is what gets logged, mirrored to
        /// the main window and saved under "AutoDelete".
        /// </summary>
        public void DoAutoDelete()
        {
            if (!mAutoDeleteMenuItem.Checked) // turning on
            {
                DialogResult dr = MsgBox.ShowMsg(null, resourcesFormStrings.GetString("AutoDeleteConfirmCaption.Text"), string.Format(resourcesFormStrings.GetString("AutoDeleteConfirmMsg.Text"), "\n\n"), MsgBox.MsgIcons.INFO, MsgBox.MsgButtons.OKCancel, MsgBox.MsgButtons.OK);
                // Cancelling returns before the toggle, so the checked state, the main window and
                // the saved setting all stay as they were.
                if (dr == DialogResult.Cancel)
                {
                    DBG.INFO("BMUMonitorShell::DoAutoDelete() - User cancelled Purge Deleted Files");
                    return;
                }
            }

            mAutoDeleteMenuItem.Checked = !mAutoDeleteMenuItem.Checked;
            DBG.INFO("BMUMonitorShell::DoAutoDelete() - Purge Deleted Files = " + mAutoDeleteMenuItem.Checked.ToString());

            if (mGartelixMain != null)
            {
                mGartelixMain.UpdateAutoDeleteCheck(mAutoDeleteMenuItem.Checked);
            }

            ConfigManager.Instance.SaveSettingStr(ConfigManager.ConfigFile.User, "Behavior", "AutoDelete", mAutoDeleteMenuItem.Checked.ToString());
        }

        #endregion

        #region Pause Menu Item
        /// <summary>
        /// Puts the tray item into "pause" mode: the two child items make it a submenu, and a
        /// non-empty submenu is the flag that DoCheckSystemPauseStatus and DoSuspendOrResumeBackups
        /// read. Callers reach this only after the submenu has been cleared by
        /// DoShowResumeBackupsOption.
        /// </summary>
        public void DoShowPauseBackupsOption()
        {
            mSuspendBackupsMenuItem.Text = resourcesFormStrings.GetString("PauseAllBackupsUntil.Text");

            // Explicit indexes fix the order: the system-idle choice comes first and the
            // manual-resume choice second.
            mSuspendBackupsMenuItem.MenuItems.Add(0, mSystemIdleMenuItem);
            mSuspendBackupsMenuItem.MenuItems.Add(1, mResumeManuallyMenuItem);
            DBG.INFO("BMUMonitorShell::DoShowResumeBackupsOption() - Display Pause All Backups options");

            // mod for the main UI
            if (mGartelixMain != null)
            {
                mGartelixMain.ShowPauseBackupsOption();
            }
        }

        /// <summary>
        /// Clearing the child items turns the entry into a plain clickable "resume" item, which is
        /// the empty-submenu state that DoSuspendOrResumeBackups acts on.
        /// </summary>
        public void DoShowResumeBackupsOption()
        {
            mSuspendBackupsMenuItem.MenuItems.Clear();
            mSuspendBackupsMenuItem.Text = resourcesFormStrings.GetString("ResumeAllBackups.Text");
            DBG.INFO("BMUMonitorShell::DoShowResumeBackupsOption() - Display Resume All Backups option");

            // update the main UI if one exists
            if (mGartelixMain != null)
            {
                // Passing mSuspendUntilSystemIdle lets the main window tell an idle-timed pause
                // from an indefinite one. The suspend methods set that flag before calling here.
                mGartelixMain.ShowResumeBackupsOption(mSuspendUntilSystemIdle);
            }
        }

        /// <summary>
        /// Re-syncs a newly opened or refreshed main window with the tray menu. It does nothing
        /// when no main window exists.
        /// </summary>
        public void DoCheckSystemPauseStatus()
        {
            // update the main UI if one exists
            if (mGartelixMain != null)
            {
                // check the tray menu item to see if we have a pause option (since it's all synced and that flag is an under-utilized notifier)
                if (mSuspendBackupsMenuItem.MenuItems.Count > 0)
                {
                    DBG.INFO("BMUMonitorShell::DoCheckSystemPauseStatus() - Call GartelixMain to show Pause All Backups options");
                    mGartelixMain.ShowPauseBackupsOption();
                }
                else
                {
                    DBG.INFO("BMUMonitorShell::DoCheckSystemPauseStatus() - Call GartelixMain to show Resume All Backups option");
                    mGartelixMain.ShowResumeBackupsOption(mSuspendUntilSystemIdle);
                }
            }
        }

        private void mSuspendBackupsMenuItem_Click(object sender, EventArgs e)
        {
            DBG.INFO("BMUMonitorShell::mSuspendBackupsMenuItem_Click() - Pause/Resume All Backups selected from systray");
            DoSuspendOrResumeBackups();
        }

        public void DoSuspendOrResumeBackups()
        {
            // With child items present the click only opened the submenu, since one of the pause
            // choices must be picked. So only the empty, "resume" state leads to any action.
            if (mSuspendBackupsMenuItem.MenuItems.Count > 0)
            {
                DBG.INFO("BMUMonitorShell::DoSuspendOrResumeBackups() - No Pause option selected, nothing to do");
                return;
            }
            else
            {
                DBG.INFO("BMUMonitorShell::DoSuspendOrResumeBackups() - Resuming all backups");
                // Backups are resumed first and the menu is rebuilt afterwards, so the menu shows
                // pause options only once the resume call has returned.
                DoResumeAllBackups();
                // refresh the menu
                DoShowPauseBackupsOption();
            }
        }

        private void mUntilSystemIdleMenuItem_Click(object sender, EventArgs e)
        {
            DBG.INFO("BMUMonitorShell::mUntilSystemIdleMenuItem_Click() - (Pause) Until System Idle selected from systray");
            DoSuspendBackupsUntilSystemIdle();
        }

        /// <summary>
        /// The flag is set before the menu changes so that DoShowResumeBackupsOption passes true to
        /// the main window. The idle timer is started to poll until the idle wait has passed.
        /// </summary>
        public void DoSuspendBackupsUntilSystemIdle()
        {
            DBG.INFO("BMUMonitorShell::DoSuspendOrResumeUntilSystemIdle() - Pause all backups until system idle - Wait time after system idle (minutes) = " + mSystemIdleWaitMinutes);
            mSuspendUntilSystemIdle = true;
            mSystemIdleTimer.Start();
            DoSuspendAllBackups();
            DoShowResumeBackupsOption();
        }

        #endregion

        /// <summary>
        /// The engine is given the current list of message sink controllers before Start is called.
        /// </summary>
        public void StartTaggingEngine()
        {
            // Get the engine init done when we have tags
            TaggingEngine.Instance.MessageSinkControllers = mEngineController.EnumMessageSinkControllers();
            TaggingEngine.Instance.Start();
        }

        /// <summary>
        /// Returns true at the first processing rule that has tags and false when none do,
        /// including when the rule table is empty.
        /// </summary>
        public bool CheckForTaggingRules()
        {
            foreach (ProcessingRules.ProcessingRuleRow rule in ProcessingRulesManager.Instance.Rules.ProcessingRule)
            {
                if (ProcessingRulesHelper.HasTags(rule))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Returns milliseconds since the last user input. For example, TickCount 500000 with a
        /// last-input tick of 380000 gives 120000. If the native call fails, the result stays 0,
        /// which the idle timer treats as "not idle yet".
        /// </summary>
        private int GetLastInputTime()
        {
            int idleTime = 0;
            Win32LastInputInfo lastInputInfo = new Win32LastInputInfo();
            // The structure size has to be filled in before the native call.
            lastInputInfo.cbSize = (uint)Win32LastInputInfo.SizeOf;
            lastInputInfo.dwTime = 0;

            int envTicks = System.Environment.TickCount;

            if (GetLastInputInfo(ref lastInputInfo))
            {
                int lastInputTick = (Int32)lastInputInfo.dwTime;

                // Both values are 32-bit tick counts, so the subtraction is done in int
                // arithmetic.
                idleTime = envTicks - lastInputTick;
            }

            return idleTime;
        }

        private void mSystemIdleTimer_Tick(object sender, EventArgs e)
        {
            // The timer is stopped while the check runs and is started again only on the not-idle
            // branch, so after a resume it stays stopped.
            mSystemIdleTimer.Stop();

            int last = GetLastInputTime();

            // With mSystemIdleWaitMinutes at 5 the threshold is 300000 ms. An idle time of 240000
            // restarts the timer, and 300000 or more resumes backups.
            if (last >= TimeSpan.FromMinutes(mSystemIdleWaitMinutes).TotalMilliseconds)
            {
                DBG.INFO("BMUMonitorShell::mSystemIdleTimer_Tick() - Wait time after system idle expired, resuming all backups");
                // The flag is cleared before the menu is rebuilt, so the state no longer reads as
                // an idle-timed pause.
                mSuspendUntilSystemIdle = false;
                DoResumeAllBackups();
                DoShowPauseBackupsOption();
            }
            else
            {
                mSystemIdleTimer.Start();
            }
        }

        private void mUntilResumeManuallyMenuItem_Click(object sender, EventArgs e)
        {
            DBG.INFO("BMUMonitorShell::mUntilResumeManuallyMenuItem_Click() - (Pause) Indefinitely selected from systray");
            DoSuspendBackupsIndefinitely();
        }

        /// <summary>
        /// Unlike the idle path, this starts no timer, so backups stay paused until the user
        /// resumes them from the menu.
        /// </summary>
        public void DoSuspendBackupsIndefinitely()
        {
            DBG.INFO("BMUMonitorShell::DoSuspendOrResumeBackups() - Pause all backups indefinitely");
            DoSuspendAllBackups();
            DoShowResumeBackupsOption();
        }

        /// <summary>
        /// Sends a log file from the client
        /// </summary>
        private void mSendLogFilesMenuItem_Click(object sender, EventArgs e)
        {
            SendFileHelper.SendLogFile();
        }

        /// <summary>
        /// Opens the bmu welcome page on a ixtanix
        /// </summary>
        private void mOpenManagerMenuItem_Click(object sender, EventArgs e)
        {
            // Only ObjectDisposedException is caught and logged here; any other exception from
            // opening a window propagates to the caller.
            try
            {
                // mBuildType "ixtanix" opens the welcome page; every other build type opens the
                // backup monitor.
                if (mBuildType == "ixtanix")
                    this.ShowBMUWelcomePage();
                else
                    this.ShowBackupMonitor();
            }
            catch (System.ObjectDisposedException ex)
            {
                DBG.ERROR("### BMUMonitorShell::mOpenManagerMenuItem_Click() - " + ex.ToString());
            }
        }

        /// <summary>
        /// Exit the client.  If the user has files backing up, prompt them to wait until they are done
        /// </summary>
        private void mExitMenuItem_Click(object sender, EventArgs e)
        {
            // ShuttingDown is raised before the checks and is lowered again by ConfirmExit if the
            // user cancels.
            ShuttingDown = true;
            DoExit();
        }

        /// <summary>
        /// Exit is deferred while any provider is removing a destination or copying its manifest.
        /// With no controllers, or none busy, the user is asked to confirm right away.
        /// </summary>
        public void DoExit()
        {
            bool bSafeShutdown = true;
            IBackupProvider ibp;
            foreach (IMessageSinkController msc in mEngineController.EnumMessageSinkControllers())
            {
                ibp = msc.GetProvider() as IBackupProvider;
                // A single busy provider is enough to defer exit, so the loop stops at the first
                // one.
                if (ibp.IsRemovingDestination() || ibp.IsCopyingManifest())
                {
                    bSafeShutdown = false;
                    break;
                }
            }
            if (!bSafeShutdown)
            {
                // we are away from the checks now that they are gone, wait till we are done
                mExitTimer.Start();
                DBG.INFO("BMUMonitorShell::DoExit() - Waiting to exit...");

                // The wait dialog's result is not read. Exit continues through mExitTimer, which
                // was started just before the dialog.
                MsgBox.ShowMsg(null,
                                resourcesFormStrings.GetString("WaitToExitCaption.Text"),
                                string.Format(resourcesFormStrings.GetString("WaitToExitMsg.Text"), mProductName),
                                MsgBox.MsgIcons.CLOCK,
                                MsgBox.MsgButtons.OKCancel);
            }
            else
            {
                ConfirmExit();
            }

        }
        /// <summary>
        /// OK shuts down. Any other answer lowers ShuttingDown so the shell keeps running and a
        /// later exit request starts over.
        /// </summary>
        private void ConfirmExit()
        {
            DialogResult dr = MsgBox.ShowMsg(null,
                                string.Format(resourcesFormStrings.GetString("ConfirmExitCaption.Text"), mProductName),
                                string.Format(resourcesFormStrings.GetString("ConfirmExitMessage.Text"), mProductName, "\n\n"),
                                MsgBox.MsgIcons.INFO,
                                MsgBox.MsgButtons.OKCancel,
                                MsgBox.MsgButtons.OK);
            if (dr == DialogResult.OK)
            {
                DBG.INFO("BMUMonitorShell::ConfirmExit() - Exit Menu item selected.  Exiting...");
                DoShutdown();
            }
            else
            {
                ShuttingDown = false;
            }

        }
        /// <summary>
        /// Stops, re-scans every controller, and starts again while any provider is still busy.
        /// Once none is busy, it asks for confirmation and leaves the timer stopped.
        /// </summary>
        private void mExitTimer_Tick(object sender, EventArgs e)
        {
            mExitTimer.Stop();

            // look for any destinations that still have tasks running
            IBackupProvider ibp;
            foreach (IMessageSinkController msc in mEngineController.EnumMessageSinkControllers())
            {
                ibp = msc.GetProvider() as IBackupProvider;
                if (ibp.IsRemovingDestination() || ibp.IsCopyingManifest())
                {
                    mExitTimer.Start();
                    return;
                }
            }

            // we survived, no operations in progress, ok to exit
            ConfirmExit();
        }
        #region ToolParent Events

        /// <summary>
        /// Runs startup in a fixed order. Registration is checked before the time bomb, settings
        /// load before the menus and tray icon, remoting and delegates come before attaching to
        /// services, and startup tasks come before status registration.
        /// </summary>
        private void BMUMonitorShell_Load(object sender, System.EventArgs e)
        {
            // The shell form stays hidden; the tray icon and splash window are what the user sees
            // during startup.
            this.Hide();
            bool bThreadsCheckRegistration = Galvilix.Utility.Branding.Instance.GetValue(Branding.Config.ThreadsCheckRegistration, true);

            #region Show Splash Form
            // Each splash call is skipped when the "no_ui" argument is true or the matching
            // callback is not set, so the same load path also runs without a UI.
            if (bThreadsCheckRegistration && this.ShowSplashForm != null && !Convert.ToBoolean(mArgs["no_ui"]))
                this.ShowSplashForm.Invoke();
            #endregion

            bool bRegistered = true;
            bool bLogExternalStorageDevice = false;
            // Ten unconditional increments follow, so the last report before closing the splash
            // reads 10 of 11. Only the external-device branch makes the count 11, and that value
            // is never reported.
            int TOTAL_NUM_OF_OPERATIONS_HERE = 11;
            int NUM_OF_OPERATIONS_DONE_SO_FAR_HERE = 0;

            // Startup pauses for one second on the UI thread before any initialization.
            Thread.Sleep(1000);

            DBG.INFO("BMUMonitorShell::BMUMonitorShell_Load() - Beginning initialization");

            #region Set Registry
            DBG.INFO("BMUMonitorShell::BMUMonitorShell_Load() - Setting Registry");
            SetRegistry();
            #endregion

            #region Check Registration
            DBG.INFO("BMUMonitorShell::BMUMonitorShell_Load() - Checking registration");
            // A failed registration check does not stop startup; it is remembered to log the
            // external device and to trigger device detection near the end.
            if (!this.CheckRegistration())
                bRegistered = false;
            #endregion

            #region Check TimeBomb
            DBG.INFO("BMUMonitorShell::BMUMonitorShell_Load() - Check TimeBomb");
            this.CheckTimeBomb();
            #endregion

            NUM_OF_OPERATIONS_DONE_SO_FAR_HERE++;

            if (this.OnSetPercentageToSplashWindow != null && !Convert.ToBoolean(mArgs["no_ui"]))
                this.OnSetPercentageToSplashWindow(NUM_OF_OPERATIONS_DONE_SO_FAR_HERE, TOTAL_NUM_OF_OPERATIONS_HERE);
            DBG.INFO("BMUMonitorShell::BMUMonitorShell_Load() - Removing BackupRules.xml if no active instance exists");
            // The stale rules file is removed before settings and processing rules are loaded.
            this.RemoveObsoleteBackupRulesFile();

            if (this.OnSetStatusToSplashWindow != null && !Convert.ToBoolean(mArgs["no_ui"]))
                this.OnSetStatusToSplashWindow(resourcesFormStrings.GetString("LoadingBackupSettings.Text"), NUM_OF_OPERATIONS_DONE_SO_FAR_HERE, TOTAL_NUM_OF_OPERATIONS_HERE);

            NUM_OF_OPERATIONS_DONE_SO_FAR_HERE++;

            #region Load Settings
            DBG.INFO("BMUMonitorShell::BMUMonitorShell_Load() - Loading Settings");
            this.LoadSettings();

            DBG.INFO("BMUMonitorShell::BMUMonitorShell_Load() - Loading Settings From Server");
            this.LoadSettingsFromServer();

            #region External Device Handling
            // We used to skip this step if not mOnlineRegistered.  That was bad, because an unregistered Client has no backup plans.
            // If an entry isn't made here means EDD can't see us at all.
            if (!bRegistered)
            {
                // log the OEM in the auto-register list to allow auto-registration
                if (AutoRegisterManager.LogExternalDevice(mOEM))
                    bLogExternalStorageDevice = true;
            }
            #endregion

            DBG.INFO("BMUMonitorShell::BMUMonitorShell_Load() - Initializing Main Menu Settings Options");
            this.InitializeSettingsOptions();
            #endregion

            DBG.INFO("BMUMonitorShell::BMUMonitorShell_Load() - Initializing System Tray icon");
            this.InitializeSysTrayIcon();

            NUM_OF_OPERATIONS_DONE_SO_FAR_HERE++;

            if (this.OnSetPercentageToSplashWindow != null && !Convert.ToBoolean(mArgs["no_ui"]))
                this.OnSetPercentageToSplashWindow(NUM_OF_OPERATIONS_DONE_SO_FAR_HERE, TOTAL_NUM_OF_OPERATIONS_HERE);

            DBG.INFO("BMUMonitorShell::BMUMonitorShell_Load() - Initializing Remoting");
            InitializeRemoting();

            DBG.INFO("BMUMonitorShell::BMUMonitorShell_Load() - Setting up Message Delegates");
            SetUpMessageDelegates();

            NUM_OF_OPERATIONS_DONE_SO_FAR_HERE++;

            if (this.OnSetPercentageToSplashWindow != null && !Convert.ToBoolean(mArgs["no_ui"]))
                this.OnSetPercentageToSplashWindow(NUM_OF_OPERATIONS_DONE_SO_FAR_HERE, TOTAL_NUM_OF_OPERATIONS_HERE);

            DBG.INFO("BMUMonitorShell::BMUMonitorShell_Load() - Attaching to services");
            this.AttachToServices();
            DBG.INFO("BMUMonitorShell::BMUMonitorShell_Load() - Loading Processing Rules");
            this.LoadProcessingRules();

            NUM_OF_OPERATIONS_DONE_SO_FAR_HERE++;

            if (this.OnSetPercentageToSplashWindow != null && !Convert.ToBoolean(mArgs["no_ui"]))
                this.OnSetPercentageToSplashWindow(NUM_OF_OPERATIONS_DONE_SO_FAR_HERE, TOTAL_NUM_OF_OPERATIONS_HERE);

            // Start up the engine
            DBG.INFO("BMUMonitorShell::BMUMonitorShell_Load() - Doing Startup Tasks");
            DoStartUpTasks();
            DBG.INFO("BMUMonitorShell::BMUMonitorShell_Load() - Registering Status Updater");
            RegisterStatusUpdater();

            NUM_OF_OPERATIONS_DONE_SO_FAR_HERE++;

            if (this.OnSetPercentageToSplashWindow != null && !Convert.ToBoolean(mArgs["no_ui"]))
                this.OnSetPercentageToSplashWindow(NUM_OF_OPERATIONS_DONE_SO_FAR_HERE, TOTAL_NUM_OF_OPERATIONS_HERE);

            DBG.INFO("BMUMonitorShell::BMUMonitorShell_Load() - Updating Status");
            UpdateStatus();
            DBG.INFO("BMUMonitorShell::BMUMonitorShell_Load() - Installing System Hooks");
            InstallSystemHooks();

            NUM_OF_OPERATIONS_DONE_SO_FAR_HERE++;

            if (this.OnSetPercentageToSplashWindow != null && !Convert.ToBoolean(mArgs["no_ui"]))
                this.OnSetPercentageToSplashWindow(NUM_OF_OPERATIONS_DONE_SO_FAR_HERE, TOTAL_NUM_OF_OPERATIONS_HERE);

            DBG.INFO("BMUMonitorShell::BMUMonitorShell_Load() - Checking for iPod");
            DoDetectiPod();
            // The registry monitor is set up only when mProductLevel is not "0".
            if (mProductLevel != "0")
            {
                DBG.INFO("BMUMonitorShell::BMUMonitorShell_Load() - Setting up registry monitor");
                MonitorRegistry();
            }

            NUM_OF_OPERATIONS_DONE_SO_FAR_HERE++;

            if (this.OnSetPercentageToSplashWindow != null && !Convert.ToBoolean(mArgs["no_ui"]))
                this.OnSetPercentageToSplashWindow(NUM_OF_OPERATIONS_DONE_SO_FAR_HERE, TOTAL_NUM_OF_OPERATIONS_HERE);

            // The server utility thread, the online registration thread, cookie lookup and the
            // online size thread all start only when online support is enabled.
            if (mEnableOnline)
            {
                DBG.INFO("BMUMonitorShell::BMUMonitorShell_Load() - Loading Gartelix Server Utilities");
                StartLoadGartelixServerUtilitiesThread();
                DBG.INFO("BMUMonitorShell::BMUMonitorShell_Load() - Registering for online service if previously unable.");
                StartRegisterOnlineKeyThread();
                //Call method to check for new cookie info.
                DBG.INFO("BMUMonitorShell::BMUMonitorShell_Load() - Check for default logins for online");
                this.GetCookieInfo();
                DBG.INFO("BMUMonitorShell::MBUMonitorShell_Load() - Start thread for Online storage space monitor");
                this.InitializeOnlineSizeThread();

                DBG.INFO("BMUMonitorShell::BMUMonitorShell_Load() - Completed initialization");
            }

            NUM_OF_OPERATIONS_DONE_SO_FAR_HERE++;

            if (this.OnSetPercentageToSplashWindow != null && !Convert.ToBoolean(mArgs["no_ui"]))
                this.OnSetPercentageToSplashWindow(NUM_OF_OPERATIONS_DONE_SO_FAR_HERE, TOTAL_NUM_OF_OPERATIONS_HERE);

            DBG.INFO("BMUMonitorShell::BMUMonitorShell_Load() - Checking backup plans");
            CheckBackupPlans();

            DBG.INFO("BMUMonitorShell::BMUMonitorShell_Load() - Checking for Re-Verify");
            CheckReVerify();

            LogPlanInformation();
            StartPlanInformationUpdateManager();

            NUM_OF_OPERATIONS_DONE_SO_FAR_HERE++;

            if (this.OnSetPercentageToSplashWindow != null && !Convert.ToBoolean(mArgs["no_ui"]))
                this.OnSetPercentageToSplashWindow(NUM_OF_OPERATIONS_DONE_SO_FAR_HERE, TOTAL_NUM_OF_OPERATIONS_HERE);

            // External device detection runs when this load logged the device for
            // auto-registration or NeedDetectDriveForOCB reports a need. It is the last step
            // before the splash closes.
            if (bLogExternalStorageDevice || this.NeedDetectDriveForOCB())
            {
                if (this.OnSetStatusToSplashWindow != null && !Convert.ToBoolean(mArgs["no_ui"]))
                    this.OnSetStatusToSplashWindow(resourcesFormStrings.GetString("DetectingExternalStorage.Text"),
                                                    NUM_OF_OPERATIONS_DONE_SO_FAR_HERE, TOTAL_NUM_OF_OPERATIONS_HERE);

                NUM_OF_OPERATIONS_DONE_SO_FAR_HERE++;

                DetectExternalDevices();
            }

            #region Close Splash Form

            if (this.CloseSplashForm != null && !Convert.ToBoolean(mArgs["no_ui"]))
                this.CloseSplashForm.Invoke();

            #endregion

            // 3833: Flush all memory after initialization.
            Shell32.FlushMemory();

            #region Subscribe to Events
            // The subscription is made only after initialization has finished, so the
            // session-ending handler is not attached during startup.
            Microsoft.Win32.SystemEvents.SessionEnding += new Microsoft.Win32.SessionEndingEventHandler(SystemEvents_SessionEnding);
            #endregion
        }

        void SystemEvents_SessionEnding(object sender, Microsoft.Win32.SessionEndingEventArgs e)
        {
            DBG.INFO("BMUMonitorShell::SystemEvents_SessionEnding() - Signaled.");
            // The session end is never blocked; the handler only logs it.
            e.Cancel = false;
        }

        /// <summary>
        /// Test for cookie information in online.res
        /// </summary>
        private void GetCookieInfo()
        {
            // The result is cached in mCookieInfo for later use by the online features.
            mCookieInfo = Galvilix.Utility.CookieUtil.GetCookieInfo();
        }

        #region Remove Obsolete BackupRules.xml file.
        /// <summary>
        /// If there is no BackupRules.xml file in user data folder and no instance folders, then remove obsolete BackupRules.xml file
        /// as a temporary work around for 8048.
        /// </summary>
        private void RemoveObsoleteBackupRulesFile()
        {
            // Deletes BackupRules.xml from the user data folder only when no instance folder holds
            // its own settings file. The outer catch covers failures while listing the instance
            // directory, and the inner one covers a failed delete. Both are logged and not
            // rethrown.
            try
            {
                string configDir = ConfigManager.Instance.InstanceDir;

                int iFolderCount = 0;

                foreach (string dirName in Directory.GetDirectories(configDir))
                {
                    // An instance counts only when folder X contains X.xml. For example,
                    // InstanceDir\Plan1\Plan1.xml counts, while InstanceDir\Plan1\Other.xml does
                    // not.
                    string instanceFile = Path.Combine(dirName, Path.GetFileName(dirName) + ".xml");
                    if (File.Exists(instanceFile))
                    {
                        // One match is enough to keep the file, so the scan stops at the first
                        // instance found.
                        iFolderCount++;
                        break;
                    }
                }

                if (iFolderCount == 0)
                {
                    string dataPath = ConfigManager.Instance.PathToUserData(null);
                    string backupRulesFilePath = Path.Combine(dataPath, "BackupRules.xml");

                    if (File.Exists(backupRulesFilePath))
                    {
                        try
                        {
                            File.Delete(backupRulesFilePath);
                        }
                        catch (Exception ex)
                        {
                            DBG.ERROR("### BMUMonitorShell::RemoveObsoleteBackupRulesFile() - " + ex.Message);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                DBG.ERROR("### BMUMonitorShell::RemoveObsoleteBackupRulesFile() - " + e.Message);
            }
        }

        #endregion

        /// <summary>
        /// Writes default update and uninstall URLs under the user registry base only when the
        /// value is missing or empty. An existing value is left untouched and only logged.
        /// </summary>
        private void SetRegistry()
        {
            // Add the default API for the client users
            string url = mRegistry.GetValue(Microsoft.Win32.Registry.Users, mRegistry.UsersRegistryBase, "updateURL", string.Empty).ToString();
            if ((url == null) || (url == string.Empty))
            {
                url = Landing.LandingURL(Landing.PageType.Update);
                mRegistry.SetValue(Microsoft.Win32.Registry.Users, mRegistry.UsersRegistryBase, "updateURL", url);
            }
            DBG.INFO("BMUMonitorShell::SetRegistry() - updateURL = " + url);

            // Add the default API for the client users
            url = mRegistry.GetValue(Microsoft.Win32.Registry.Users, mRegistry.UsersRegistryBase, "uninstallURL", string.Empty).ToString();
            if ((url == null) || (url == string.Empty))
            {
                url = Landing.LandingURL(Landing.PageType.Uninstall);
                mRegistry.SetValue(Microsoft.Win32.Registry.Users, mRegistry.UsersRegistryBase, "uninstallURL", url);
            }
            DBG.INFO("BMUMonitorShell::SetRegistry() - uninstallURL = " + url);

        }

        /// <summary>
        /// Registered copies skip all checks. The timer is rewritten only when it exists, has more
        /// than 31 days left, a product key is set, the OS is Windows 8, 8.1 or 10, and the key is
        /// not a Windows 8-or-greater key. For example, 400 days remaining with such a key gets
        /// reset, while exactly 31 days remaining does not.
        /// </summary>
        private void CheckTimeBomb()
        {
            // If user is registered, then do not bother checking the time bomb.
            if (this.IsRegistered())
            {
                DBG.INFO("BMUMonitorShell::CheckTimeBomb() - Software is registered");
                return;
            }

            bool timebombElapsed = false;
            bool blowUp = false;

            timebombElapsed = TimeBomb.TimeBombExists();

            if (timebombElapsed)
            {
                TimeSpan ts = TimeBomb.RemainingTime();
                
                if (mProductKey.Length > 0 && ts.Days > 31)
                {
                    // Win 8/8.1/10 and premium products can be good for two years (per PM direction).  Everything else
                    // is 31 days.
                    //
                    // We have users that are seeing more than 31 days still on the software after we decided to fix
                    // their installed copies.  It is possible that there are still unregistered install .MSI packages
                    // out there that generated, installed, and registered copies of the software with > 31 days as the
                    // expiration date.  Instead, I'm going to detect this condition and fix it.
                    // 
                    OSVersion.OSType OSType = OSVersion.GetOSVersion();
                    if (OSType == OSVersion.OSType.WindowsVer8 || OSType == OSVersion.OSType.WindowsVer81 || OSType == OSVersion.OSType.WindowsVer10)
                    {
                      if (!AutoRegisterManager.IsWin8OrGreater(mProductKey))
                      {
                        blowUp = true;
                        DBG.INFO(string.Format("Non Windows 8, 8.1, 10 product key and expire day > 31 days...Reset timebomb"));
                      }
                    }
                }
            }
                
            if (blowUp)
            {
                // When mFirstTimeConfig is false, the timer is reset to the full expire period and
                // mFirstTimeLaunch is set. Otherwise it is recreated with 0 days, which expires
                // the software.
                if (!mFirstTimeConfig )
                {
                    mFirstTimeLaunch = true;
                    // A zero period is replaced by the branding setting "ExpirePeriod", defaulting
                    // to 31 days.
                    if (TimeBomb.ExpirePeriod == 0)
                        TimeBomb.ExpirePeriod = ConfigManager.Instance.GetSettingInt(ConfigManager.ConfigFile.Branding, "Behavior", "ExpirePeriod", 31);
                    TimeBomb.CreateRegistryTimeBomb(TimeBomb.ExpirePeriod);
                    DBG.INFO(" BMUMonitorShell::CheckTimeBomb() - No TimeBomb found, no backup plans found, set to expire in " + TimeBomb.ExpirePeriod + " days");
                    return;
                }
                else
                {
                    TimeBomb.CreateRegistryTimeBomb(0);
                    DBG.INFO(" BMUMonitorShell::CheckTimeBomb() - No TimeBomb found, someone tinkered with it, expire the software");
                }
            }
        }

        /// <summary>
        /// Keeps showing the expiration notice on each tick until the software is registered, then
        /// stops itself. Exceptions are logged so a failing notice does not escape the timer
        /// callback.
        /// </summary>
        private void mExpireTimer_Tick(object sender, EventArgs e)
        {
            // Need to set this else threads are not looking at the correct language set.
            Thread.CurrentThread.CurrentUICulture = this.ci;

            try
            {
                if (this.IsRegistered())
                {
                    if (mExpireTimer != null)
                    {
                        mExpireTimer.Enabled = false;
                        mExpireTimer.Stop();
                        DBG.INFO("BMUMonitorShell::mExpireTimer_Tick() - Software is now registered, stopped Expiration toaster messge");
                    }
                    return;
                }
                else
                {
                    this.DisplayExpirationNotice();
                }
            }
            catch (Exception ex)
            {
                DBG.INFO("BMUMonitorShell::mExpireTimer_Tick() - " + ex.ToString());
            }

        }

        /// <summary>
        /// Both counters are decremented. Only the online backup provider type also refreshes the
        /// server size, and when its count reaches 0 the server status threads end and the main
        /// window refreshes its server status display.
        /// </summary>
        private void mEngineController_OnMessageSinkDeleted(object sender, MessageSinksChangedEventArgs args)
        {
            mTotalBackupCount--;

            IMessageSinkController imsk = mEngineController.GetMessageSinkControllerById(args.MessageSinkId);

            if (imsk.GetProviderType() == "Gartelix.Server.Providers.BackupOnline")
            {
                GetUpdatedServerSize();
                // For example, removing the last of one online backup takes the count from 1 to 0
                // and runs the shutdown branch below. Removing one of two only lowers the count.
                mOnlineBackupCount--;
                if (mOnlineBackupCount == 0)
                {
                    TerminateServerStatusThreads();
                    if (mGartelixMain != null)
                    {
                        mGartelixMain.ShowServerStatus();
                    }
                }
            }
        }

        /// <summary>
        /// The new controller is registered through AddMessageSinkController before anything else.
        /// CheckPause runs only for the single product level compared here.
        /// </summary>
        private void mEngineController_OnMessageSinkAdded(object sender, MessageSinksChangedEventArgs args)
        {
            IMessageSinkController imsk = mEngineController.GetMessageSinkControllerById(args.MessageSinkId);
            this.AddMessageSinkController(imsk);

            if (mProductLevel == "33E4843A-9FFD-4696-B776-17479D844DC4")
            {
                CheckPause(imsk, false);
            }
        }

        /// <summary>
        /// Called on an engine thread. Success and failure results post a localized status line to
        /// the UI thread through BeginInvoke, which does not wait. NOTHING_TO_DO is only logged,
        /// and any exception is logged rather than rethrown.
        /// </summary>
        private void MessageSinkController_OnProcessingFinish(object sender, ProcessingEventArgs args)
        {
            try
            {
                // #8048 - Not sure why, but the threads are not inheritting the parent CultureInfo so we must explicitly 
                // set this thread to use the same culture as the UI, otherwise languages such as French will not use their
                // format properly.
                Thread.CurrentThread.CurrentUICulture = this.ci;

                // The sender is expected to be the controller that raised the event. Its name goes
                // into the status text.
                IMessageSinkController controller = (IMessageSinkController)sender;
                if ((Galvilix.EvriMex.Providers.ResultCodes.ResultCode)args.Result == Galvilix.EvriMex.Providers.ResultCodes.ResultCode.SUCCESS)
                {
                    StringBuilder sb = new StringBuilder();
                    sb.Append(string.Format(resourcesFormStrings.GetString("SentTo.Text"), Path.GetFileName(args.File), controller.GetName()));
                    object[] target = new object[] { sb.ToString() };
                    DBG.VERBOSE("BMUMonitorShell::MessageSinkController_OnProcessingFinish() - " + sb.ToString());
                    // BeginInvoke queues the message on the UI thread without blocking the engine
                    // thread.
                    this.BeginInvoke(this.mDelegateFileStatusMessage, target);
                }
                else if ((Galvilix.EvriMex.Providers.ResultCodes.ResultCode)args.Result == Galvilix.EvriMex.Providers.ResultCodes.ResultCode.NOTHING_TO_DO)
                {
                    DBG.VERBOSE("BMUMonitorShell::MessageSinkController_OnProcessingFinish() - Nothing to do for " + Path.GetFileName(args.File));
                }
                else
                {
                    StringBuilder sb = new StringBuilder();
                    // Every result other than SUCCESS and NOTHING_TO_DO falls into this failure
                    // branch.
                    sb.AppendFormat(resourcesFormStrings.GetString("BackUpFailed.Text"), Path.GetFileName(args.File), controller.GetName());
                    object[] target = new object[] { sb.ToString() };
                    DBG.VERBOSE("BMUMonitorShell::MessageSinkController_OnProcessingFinish() - " + sb.ToString());
                    this.BeginInvoke(this.mDelegateFileStatusMessage, target);
                }
            }
            catch (Exception ex)
            {
                DBG.VERBOSE("BMUMonitorShell::MessageSinkController_OnProcessingFinish() - " + ex.ToString());
            }
        }
        #endregion

    } // ToolParent


} // end namespace

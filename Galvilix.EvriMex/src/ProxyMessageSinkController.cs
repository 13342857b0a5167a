#define DEBUG
using System;
using System.IO;
using System.Timers;
using System.Threading;
using System.Resources;
using System.Reflection;
using System.Net.Sockets;
using System.Runtime.Remoting;
using System.Collections;
using System.Security.Permissions;
using System.Text;
using System.Xml.XPath;
using System.Globalization;

using Galvilix.EvriMex.MessageQueue;
using Galvilix.EvriMex.Providers;
using Galvilix.EvriMex.Utility;
using Galvilix.Utility;
using System.IO.Pipes;


namespace Galvilix.EvriMex
{
    /// <summary>
    /// Under Code Access Security the LinkDemand and InheritanceDemand for FullTrust mean that
    /// direct callers, and any class deriving from this one, must themselves be fully trusted.
    /// </summary>
    [CLSCompliant(false)]
    [PermissionSet(SecurityAction.LinkDemand, Name="FullTrust")]
    [PermissionSet(SecurityAction.InheritanceDemand, Name="FullTrust")]

    // A Sink creates a proxy when it places itself on a Gartelix Windows Service       
    public class ProxyMessageSinkController
        : MarshalByRefObject, IMessageSinkController, IDisposable
    {

        /// <summary>
        /// Returns the current progress for all ProviderInstances.
        /// </summary>
        /// <returns></returns>
        public String CurrentProgress
        {
            get
            {
                // Set from remote OnProgress events and reset to empty by RemoveDelegates and by a
                // 100 percent ReindexEnd event, so an empty string means no progress message is
                // current.
                return mCurrentProgress;
            }
        }

        /// <summary>
        /// The remote provider instance this proxy stands for.
        /// </summary>
        public IProviderInstanceHUD HUD
        {
            get
            {
                return mRemoteMessageSinkController;
            }
            set
            {
                // Only the reference changes here; no events are moved to the new instance and no
                // queues are read from it.
                mRemoteMessageSinkController = value;
                // Clearing the flag makes the next EnsureRemoteControllerInitialized call run
                // InitializeRemoteController against the new instance, which reads its identity,
                // copies its queues and subscribes to its events.
                mRemoteControllerInitialized = false;
            }
        }

        #region Constructors/Destructors
        /// <summary>
        /// Leaves the remote reference null and starts neither timer; the HUD setter must supply an
        /// instance before any method that talks to the remote side is used.
        /// </summary>
        public ProxyMessageSinkController()
        {
        }

        public ProxyMessageSinkController(IProviderInstanceHUD remoteMessageSinkController)
        {
            // The field must be set first, because every later step in this constructor calls
            // through it.
            mRemoteMessageSinkController = remoteMessageSinkController;

            //Get a reference to all the events of interest
            CreateDelegates();

            // The delegate fields are filled by CreateDelegates just above, and this call
            // subscribes those same instances to the remote events. If the remote side cannot be
            // reached it throws ServiceNotRespondingException, so the constructor fails before
            // either timer is set up.
            InitializeRemoteController();
            // A second status read after initialization; ChangeStatus raises OnStatusChanged only
            // if the value differs from the one InitializeRemoteController already recorded.
            StatusCode status = mRemoteMessageSinkController.GetStatus();
            ChangeStatus(status);

            //Set up Timer, and callback function.
            mUpdateTimer.AutoReset = false;
            // With AutoReset false the timer fires once, 1000 ms after Start, and
            // mUpdateTimer_Elapsed restarts it in its finally block. The next poll is therefore
            // timed from the end of the previous one, so two polls never overlap.
            mUpdateTimer.Interval = 1000;
            mUpdateTimer.Elapsed += new ElapsedEventHandler(mUpdateTimer_Elapsed);
            mUpdateTimer.Start();

            //Set up the pause timer
            mPauseTimerCallback = new TimerCallback(this.PauseUpdater);
            // Both due time and period are Infinite, so the timer exists but stays disarmed until
            // Pause, DoScheduledBackup or PauseUpdater gives it a due time through Change.
            mPauseTimer = new System.Threading.Timer(mPauseTimerCallback, (object)this, Timeout.Infinite, Timeout.Infinite);
        }

        /// <summary>
        /// Runs only when Dispose was never called, and then only marks the object disposed; timers
        /// and remote subscriptions are left alone because they may already have been collected.
        /// </summary>
        ~ProxyMessageSinkController()
        {
            // Do not re-create Dispose clean-up code here.
            // Calling Dispose(false) is optimal in terms of
            // readability and maintainability.
            Dispose(false);
        }

        /// <summary>
        /// Detaches the stored handler instances from the remote events so that the remote side
        /// stops calling into this proxy while it is paused or disposed.
        /// </summary>
        private void RemoveDelegates()
        {
            // Unsubscribing is a remote call that can fail when the service is gone; the failure
            // is only logged, so Pause and Dispose carry on with their own cleanup.
            try
            {
                // The progress text is cleared first, so a paused or disposed proxy never reports
                // a stale message, even if the unsubscribe calls below fail.
                mCurrentProgress = string.Empty;
                if (mRemoteMessageSinkController != null)
                {
                    mRemoteMessageSinkController.OnProgress -= mOnProgressDelegate;
                    mRemoteMessageSinkController.OnNotifyUser -= mOnNotifyUserDelegate;
                    mRemoteMessageSinkController.OnError -= mOnErrorDelegate;
                    mRemoteMessageSinkController.OnProcessingBegin -= mOnProcessingBeginDelegate;
                    mRemoteMessageSinkController.OnProcessingFinish -= mOnProcessingFinishDelegate;
                    mRemoteMessageSinkController.OnProcessingProgress -= mOnProcessingProgressDelegate;
                    mRemoteMessageSinkController.OnRestoreLocalFile -= mOnRestoreLocalFileDelegate;
                }
            }
            catch (Exception e)
            {
                DBG.VERBOSE("ProxyMessageSinkController::RemoveDelegates() - " + e.ToString());
            }
        }

        /// <summary>
        /// Builds fresh delegate instances bound to this object's handlers and keeps them in
        /// fields, so InitializeRemoteController subscribes exactly these instances and
        /// RemoveDelegates can later detach the same ones. It must run before
        /// InitializeRemoteController.
        /// </summary>
        private void CreateDelegates()
        {
            //Create a reference to the events for our delegate
            mOnProgressDelegate = new ProviderInstanceEventArrivedHandler(this.mRemoteMessageSinkController_OnProgress);
            mOnNotifyUserDelegate = new ProviderInstanceEventArrivedHandler(this.mRemoteMessageSinkController_OnNotifyUser);
            mOnNotifyDestinationStatusDelegate = new ProviderInstanceEventArrivedHandler(this.mRemoteMessageSinkController_OnNotifyDestinationStatus);
            mOnErrorDelegate = new ProviderInstanceEventArrivedHandler(this.mRemoteMessageSinkController_OnError);
            mOnProcessingBeginDelegate = new ProviderInstanceEventArrivedHandler(this.mRemoteMessageSinkController_OnProcessingBegin);
            mOnProcessingFinishDelegate = new ProviderInstanceEventArrivedHandler(this.mRemoteMessageSinkController_OnProcessingFinish);
            mOnProcessingProgressDelegate = new ProviderInstanceEventArrivedHandler(this.mRemoteMessageSinkController_OnProcessingProgress);
            mOnStatusChangedDelegate = new ProviderInstanceEventArrivedHandler(this.mRemoteMessageSinkController_OnStatusChanged);
            mOnRestoreLocalFileDelegate = new RestoreLocalFileEventHandler(this.mRemoteMessageSinkController_OnRestoreLocalFile);
        }

        /// <summary>
        /// Caches the remote identity and settings path, rebuilds both local logs from the remote
        /// queues, subscribes to queue and remote events, and only then marks the proxy initialized
        /// and records the status. Every failure clears the flag, sets Stopped and rethrows as
        /// ServiceNotRespondingException.
        /// </summary>
        void InitializeRemoteController()
        {
            try
            {
                // Status is read first but applied only after subscriptions succeed, so a failure
                // partway through never leaves a Running status on an uninitialized proxy.
                StatusCode status = mRemoteMessageSinkController.GetStatus();
                
                mId = mRemoteMessageSinkController.GetProviderInstanceID();
                mName = mRemoteMessageSinkController.GetName();
                mProviderType = mRemoteMessageSinkController.GetProviderType();
                mPathToSettings = mRemoteMessageSinkController.PathToSettings();

                // Copy gives a snapshot array of the queue; any changes made after it reach the
                // log through the outputQueue_Notify handler that is attached next.
                IMessageQueue msgQ = mRemoteMessageSinkController.GetOutputQueue();
                Array output = msgQ.Copy();
                // Removing before adding keeps one subscription when this method runs again on
                // re-initialization or Resume; without it each call would add another handler and
                // every enqueue would be logged twice.
                msgQ.Notify -= new EventArrivedHandler(outputQueue_Notify);
                msgQ.Notify += new EventArrivedHandler(outputQueue_Notify);
                // The log is cleared and refilled under its SyncRoot, the same lock the queue
                // handlers take, so a notification arriving mid-rebuild cannot interleave with it.
                lock (mActivityLog.SyncRoot)
                {
                    mActivityLog.Clear();
                    foreach (Message msg in output)
                    {
                        QueueElement elem = new QueueElement(msg.Path, msg.Result, msg.LastUpdatedTime,msg.MessageID,msg.AdditionalInfo);
                        // Inserting each element at index 0 reverses the snapshot order: a copy of
                        // [a, b, c] becomes a log of [c, b, a], matching the front-insertion done
                        // later by outputQueue_Notify on Enqueue.
                        mActivityLog.Insert(0, elem);
                    }
                }

                // The error queue gets the same snapshot, de-duplicated subscribe and reversed
                // rebuild as the output queue, feeding mErrorLog and errorQueue_Notify.
                IMessageQueue errQ = mRemoteMessageSinkController.GetErrorQueue();
                Array error = errQ.Copy();
                errQ.Notify -= new EventArrivedHandler(errorQueue_Notify);
                errQ.Notify += new EventArrivedHandler(errorQueue_Notify);
                lock (mErrorLog.SyncRoot)
                {
                    mErrorLog.Clear();
                    foreach (Message msg in error)
                    {
                        QueueElement elem = new QueueElement(msg.Path, msg.Result, msg.LastUpdatedTime,msg.MessageID,msg.AdditionalInfo);
                        mErrorLog.Insert(0, elem);
                    }
                }

                //Remoted object -- these calls do a remote method invocation
                mRemoteMessageSinkController.OnProgress += this.mOnProgressDelegate;
                mRemoteMessageSinkController.OnNotifyUser += this.mOnNotifyUserDelegate;
                mRemoteMessageSinkController.OnNotifyDestinationStatus += this.mOnNotifyDestinationStatusDelegate;
                mRemoteMessageSinkController.OnError += this.mOnErrorDelegate;
                mRemoteMessageSinkController.OnProcessingBegin += this.mOnProcessingBeginDelegate;
                mRemoteMessageSinkController.OnProcessingFinish += this.mOnProcessingFinishDelegate;
                mRemoteMessageSinkController.OnProcessingProgress += this.mOnProcessingProgressDelegate;
                mRemoteMessageSinkController.OnRestoreLocalFile += this.mOnRestoreLocalFileDelegate;

                // Set only after every remote call above has succeeded, so any exception leaves
                // the flag false and a later EnsureRemoteControllerInitialized call will try the
                // whole setup again.
                mRemoteControllerInitialized = true;
                ChangeStatus(status);
            }
            catch (RemotingException e)
            {
                mRemoteControllerInitialized = false;
                DBG.VERBOSE("Failed to Connect to Job Controller (Remoting) - " + mName);
                DBG.VERBOSE(e.ToString());
                ChangeStatus(StatusCode.Stopped);
                // Each catch wraps the failure in ServiceNotRespondingException, so callers only
                // need to handle that one type whatever the transport raised; the three handlers
                // differ only in their log text and message.
                throw new ServiceNotRespondingException("Job Controller doesn't exist", (Exception) e);
            }
            catch (SocketException e)
            {
                mRemoteControllerInitialized = false;
                DBG.VERBOSE("ProxyMessageSinkController::InitializeRemoteController() - Gartelix Service is not running (Socket)");
                DBG.VERBOSE(e.ToString());
                ChangeStatus(StatusCode.Stopped);
                throw new ServiceNotRespondingException("Engine Controller is stopped", (Exception)e);
            }
            catch (Exception e)
            {
                mRemoteControllerInitialized = false;
                DBG.VERBOSE("ProxyMessageSinkController::InitializeRemoteController() - Gartelix Service is not running (Pipe)");
                DBG.VERBOSE(e.ToString());
                ChangeStatus(StatusCode.Stopped);
                throw new ServiceNotRespondingException("Engine Controller is stopped", e);
            }
        }

        /// <summary>
        /// One poll: re-initializes if needed, refreshes the cached pending-queue figures when
        /// counting is switched on, and records the current remote status. Called from the update
        /// timer and from the status-changed handler.
        /// </summary>
        private void Update()
        {
            // EnsureRemoteControllerInitialized returns false only when disposed; if
            // initialization fails it throws instead, and the timer handler that calls Update
            // catches that.
            if (!EnsureRemoteControllerInitialized())
            {
                return;
            }
            //Update values
            if (mUpdateCounts)
            {
                // mUpdateCounts starts false, so these two remote calls run only after
                // SetUpdateCounts(true). Until then mPendingQueueStats changes only through
                // inputQ_Notify.
                mPendingQueueStats.count = mRemoteMessageSinkController.GetPendingCount();
                mPendingQueueStats.bytes = mRemoteMessageSinkController.GetPendingBytes();
            }
            StatusCode status = mRemoteMessageSinkController.GetStatus();
            // Goes through ChangeStatus, so OnStatusChanged subscribers hear only actual
            // transitions and not every one-second poll.
            ChangeStatus(status);
        }

        /// <summary>
        /// Returns a flag that callers set through SetWasWaiting; nothing in this class reads or
        /// changes it otherwise.
        /// </summary>
        public bool WasWaiting()
        {
            return mWasWaiting;
        }

        public void SetWasWaiting(bool bWasWaiting)
        {
            mWasWaiting = bWasWaiting;
        }

        /// <summary>
        /// Switches on or off the pending count and byte queries made on every poll in Update.
        /// </summary>
        public void SetUpdateCounts(bool bUpdate)
        {
            mUpdateCounts = bUpdate;
        }

        // the following functions need to go into the config files of the individual instance so that they can be kept after recovery scenario
        public void DeletePauseInfoFromConfigFile()
        {
            // reset pause index
            SetPauseIndex(0);

            // SetScheduled clears the flag locally and on the remote instance; the three DeleteKey
            // calls then remove the saved schedule flag, pause index and resume time from the
            // instance's "Instance" section.
            SetScheduled(false);
            InstanceManager.Instance.DeleteKey(GetMessageSinkId().ToString(), "Instance", "ScheduledBackup");
            InstanceManager.Instance.DeleteKey(GetMessageSinkId().ToString(), "Instance", "PauseIndex");
            InstanceManager.Instance.DeleteKey(GetMessageSinkId().ToString(), "Instance", "PauseUntilTime");

            // An empty resume time is the marker PauseUpdater treats as having no deadline: it
            // disarms the pause timer and starts a backup.
            mPauseUntilTime = String.Empty;
            DBG.INFO("ProxyMessageSinkController::DeletePauseInfoFromConfigFile() - Deleted Schedule info for " + mName);

            // IsPaused asks the remote instance. Resume runs only when it reports paused, and it
            // can throw ServiceNotRespondingException if the remote side cannot be reached.
            if (IsPaused())
            {
                // restart the backup
                Resume();
                DBG.INFO("ProxyMessageSinkController::DeletePauseInfoFromConfigFile() - Resuming backup for " + mName);
            }

            // GetProvider goes through EnsureRemoteControllerInitialized and throws if the remote
            // side is unreachable; the identifier file is written with the remote instance id.
            GetProvider().StoreIdentifierFile(mRemoteMessageSinkController.GetProviderInstanceID().ToString());
        }

        /// <summary>
        /// Records a pause index and resume time in memory and in the instance's settings. A true
        /// bSchedule also sets and saves the schedule flag, while false leaves any earlier flag and
        /// key as they are. PauseUpdater calls this to save each rescheduled time.
        /// </summary>
        public void SavePauseInfoToConfigFile(Int32 pauseIndex, String resumeTime, bool bSchedule)
        {
            SetPauseIndex(pauseIndex);

            if (bSchedule)
            {
                mScheduled = true;
                InstanceManager.Instance.SaveSettingStr(GetMessageSinkId().ToString(), "Instance", "ScheduledBackup", Boolean.TrueString);
            }

            InstanceManager.Instance.SaveSettingInt(GetMessageSinkId().ToString(), "Instance", "PauseIndex", pauseIndex);
            // The resume time is stored as given; PauseUpdater parses it with DateTime.Parse using
            // the invariant culture, so a string that does not parse there ends in the
            // FormatException handler.
            InstanceManager.Instance.SaveSettingStr(GetMessageSinkId().ToString(), "Instance", "PauseUntilTime", resumeTime);

            mPauseUntilTime = resumeTime;
            DBG.INFO("ProxyMessageSinkController::SavePauseInfoToConfigFile() - Saved Schedule info for " + mName);
            DBG.INFO("ProxyMessageSinkController::SavePauseInfoToConfigFile() - Scheduled = " + mScheduled.ToString());
            DBG.INFO("ProxyMessageSinkController::SavePauseInfoToConfigFile() - Resume time = " + resumeTime);

            // Unlike DeletePauseInfoFromConfigFile, the identifier file is written only when the
            // remote instance is not paused.
            if (!IsPaused())
                GetProvider().StoreIdentifierFile(mRemoteMessageSinkController.GetProviderInstanceID().ToString());
        }

        public bool NeedsVerification()
        {
            if (IsDisposed)
            {
                throw new ObjectDisposedException("ProxyMessageSinkController");
            }
            return mRemoteMessageSinkController.NeedsVerification();
        }

        public void SetNeedsVerification(bool bVerify, bool bFullVerify)
        {
            if (IsDisposed)
            {
                throw new ObjectDisposedException("ProxyMessageSinkController");
            }
            mRemoteMessageSinkController.SetNeedsVerification(bVerify, bFullVerify);
        }

        public bool IsScheduled()
        {
            if (IsDisposed)
            {
                throw new ObjectDisposedException("ProxyMessageSinkController");
            }
            return mScheduled;
        }

        public void SetScheduled(bool bScheduled)
        {
            if (IsDisposed)
            {
                throw new ObjectDisposedException("ProxyMessageSinkController");
            }
            mScheduled = bScheduled;
            mRemoteMessageSinkController.SetScheduled(bScheduled);
        }

        public String GetPauseUntilTime()
        {
            if (IsDisposed)
            {
                throw new ObjectDisposedException("ProxyMessageSinkController");
            }
            return mPauseUntilTime;
        }

        public void SetPauseUntilTime(String resumeTime)
        {
            if (IsDisposed)
            {
                throw new ObjectDisposedException("ProxyMessageSinkController");
            }
            DBG.INFO("ProxyMessageSinkController::SetPauseUntilTime() - Current Resume time = " + mPauseUntilTime + ", new Resume time = " + resumeTime + " for " + mName);
            mPauseUntilTime = resumeTime;
        }

        public Boolean NeedsPauseTimer()
        {
            if (IsDisposed)
            {
                throw new ObjectDisposedException("ProxyMessageSinkController");
            }
            return mRemoteMessageSinkController.NeedsPauseTimer();
        }

        public void ResetNeedsPauseTimer()
        {
            if (IsDisposed)
            {
                throw new ObjectDisposedException("ProxyMessageSinkController");
            }
            mRemoteMessageSinkController.ResetNeedsPauseTimer();
        }

        /// <summary>
        /// Always asks the remote instance and caches the answer in mIsPaused, so a paused state
        /// set on the remote side is seen here too; Pause and Resume base their early returns on
        /// this.
        /// </summary>
        public bool IsPaused()
        {
            if (IsDisposed)
            {
                throw new ObjectDisposedException("ProxyMessageSinkController");
            }

            mIsPaused = mRemoteMessageSinkController.IsPaused();
            return mIsPaused;
        }

        // the pause state is kept locally as well as on the remote controller
        public void SetPaused(Boolean bPaused)
        {
            if (IsDisposed)
            {
                throw new ObjectDisposedException("ProxyMessageSinkController");
            }
            mIsPaused = bPaused;
            mRemoteMessageSinkController.SetPaused(bPaused);
        }

        public Int32 GetPauseIndex()
        {
            if (IsDisposed)
            {
                throw new ObjectDisposedException("ProxyMessageSinkController");
            }
            return mPauseIndex;
        }

        public void SetPauseIndex(Int32 pauseIndex)
        {
            if (IsDisposed)
            {
                throw new ObjectDisposedException("ProxyMessageSinkController");
            }
            mPauseIndex = pauseIndex;
        }

        /// <summary>
        /// Returns the live list, not a copy. The queue handlers change it under its SyncRoot, so a
        /// caller that enumerates it should take that same lock.
        /// </summary>
        public IList GetLog()
        {
            if (IsDisposed)
            {
                throw new ObjectDisposedException("ProxyMessageSinkController");
            }

            // The activityLog will be filled with items from the remoteMessageSinkController.OutputQ, 
            // which is filled by the ProxyMessageSinkController's outputQueue_Notify handler...
            return mActivityLog;
        }

        public IList GetErrors()
        {
            if (IsDisposed)
            {
                throw new ObjectDisposedException("ProxyMessageSinkController");
            }

            //The errorLog will be filled with items from the remoteMessageSinkController.ErrorQ, 
            //which is filled by the ProxyMessageSinkController's errorQueue_Notify handler
            return mErrorLog;
        }

        public Guid GetMessageSinkId()
        {
            if (IsDisposed)
            {
                throw new ObjectDisposedException("ProxyMessageSinkController");
            }
            return mId;
        }

        public string GetName()
        {
            if (IsDisposed)
            {
                throw new ObjectDisposedException("ProxyMessageSinkController");
            }
            return mName;
        }

        public void SetName(string name)
        {
            mName = name;
        }

        public StatusCode GetStatus()
        {
            if (IsDisposed)
            {
                throw new ObjectDisposedException("ProxyMessageSinkController");
            }
            return mStatus;
        }
        
        public String GetCurrentProgress()
        {
            return mCurrentProgress;
        }

        /// <summary>
        /// Gives only the last path segment; for example, a current file of C:\data\report.txt
        /// returns report.txt, and an empty current file returns an empty string.
        /// </summary>
        public String GetCurrentFile()
        {
            // return file name only
            return Path.GetFileName(mCurrentFile);
        }

        public String GetCurrentFileURL()
        {
            // return full file path
            return mCurrentFile;
        }

        public Int32 GetCurrentFileProgressBar()
        {
            return mCurrentFileProgress;
        }

        /// <summary>
        /// Builds the localized status line. The Processing.Text resource gets the file name as its
        /// {0} argument, and " (42%)" is appended only when progress is above zero, so 0 percent
        /// shows just the file name. A new ResourceManager is created on each call.
        /// </summary>
        public String GetCurrentFileProgress()
        {
            ResourceManager resman = new ResourceManager("Galvilix.EvriMex.FormStrings", Assembly.GetExecutingAssembly());

            StringBuilder sb = new StringBuilder();
            // No current file means nothing is being processed, so an empty string is returned
            // without formatting.
            if (mCurrentFile.Length == 0)
            {
                return String.Empty;
            }

            sb.AppendFormat(resman.GetString("Processing.Text"), Path.GetFileName(mCurrentFile));

            if (mCurrentFileProgress > 0)
            {
                sb.AppendFormat(" ({0}%)", mCurrentFileProgress);
            }

            return sb.ToString();
        }

        /// <summary>
        /// Pause timer callback, run on a thread-pool thread when a pause deadline passes or
        /// DoScheduledBackup forces it. It checks the saved resume time against now, either re-arms
        /// for the time still left or starts a backup, and for a schedule it works out and saves
        /// the next daily time.
        /// </summary>
        private void PauseUpdater(object stateInfo)
        {
            try
            {
                // Without a resume time there is nothing to wait for, so the timer is disarmed and
                // BackupNow, which calls Resume, restarts work at once.
                if (mPauseUntilTime == String.Empty)
                {
                    // kill the timer, because there are no dates... 
                    mPauseTimer.Change(Timeout.Infinite, Timeout.Infinite);
                    DBG.INFO("ProxyMessageSinkController::PauseUpdater() - No Resume time found, cancelled pause update timer for " + mName);
                    DBG.INFO("ProxyMessageSinkController::PauseUpdater() - Resuming backup for " + mName);
                    BackupNow();
                    return;
                }

                DateTime dtNow = DateTime.Now;
                // The current time is also truncated to the start of the hour. The resume time is
                // compared with the current time. For example, at 14:35 a resume time of 15:00 is still
                // ahead, so the timer is re-armed for the remaining 25 minutes.
                DateTime dtCurr = new DateTime(dtNow.Year, dtNow.Month, dtNow.Day, dtNow.Hour, 0, 0);

                // Any exception from here on is only logged. The timer is one-shot and was not
                // re-armed, so after a parse failure it stays idle until Pause or
                // DoScheduledBackup arms it again.
                DateTime resumeDate = DateTime.Parse(mPauseUntilTime, CultureInfo.InvariantCulture);

                // compare dates
                if (resumeDate.CompareTo(dtNow) > 0)
                {
                    // just change the time, still has time to wait
                    TimeSpan ts = resumeDate - dtNow;
                    // The timer is armed for the exact number of milliseconds left, as a single
                    // shot; when it fires, this method runs again and compares the times anew.
                    mPauseTimer.Change((Int32)ts.TotalMilliseconds, Timeout.Infinite);
                    DBG.INFO("ProxyMessageSinkController::PauseUpdater() - Pause timer expired for " + mName);
                    DBG.INFO("ProxyMessageSinkController::PauseUpdater() - System time has been changed, not yet time to perform backup, reset timer to new time");
                    DBG.INFO("ProxyMessageSinkController::PauseUpdater() - Pause backup until " + mPauseUntilTime + " for " + mName);
                    return;
                }

                // the system time was changed, and it bypassed the scheduled time, therefore force a backup now
                DBG.INFO("ProxyMessageSinkController::PauseUpdater() - Time to resume backup for " + mName);

                // should we reset the weekly schedule
                if (mScheduled)
                {
                    // reset the time by a day
                    DateTime nextTime = new DateTime(dtNow.Year, dtNow.Month, dtNow.Day, resumeDate.Hour, 0, 0);

                    // Starts from today at the resume hour and adds whole days until the time is
                    // no longer before now. For example, at 14:35 with a resume hour of 09, today
                    // 09:00 is already past, so nextTime becomes tomorrow 09:00 and the timer is
                    // armed for 18 h 25 min, or 66,300,000 ms.
                    for (; nextTime.CompareTo(dtNow) < 0; nextTime = nextTime.AddDays(1)) ;

                    TimeSpan ts = nextTime - dtNow;
                    mPauseTimer.Change((Int32)ts.TotalMilliseconds, Timeout.Infinite);

                    // The "G" format with the invariant culture writes a string that the invariant
                    // DateTime.Parse at the top of this method reads back, so the saved time
                    // survives the next pass.
                    String nextTimeString = nextTime.ToString("G", CultureInfo.InvariantCulture);

                    SavePauseInfoToConfigFile(mPauseIndex, nextTimeString, mScheduled);

                    DBG.INFO("ProxyMessageSinkController::PauseUpdater() - Rescheduled backup time to " + nextTimeString + " for " + mName);
                }
                else
                {
                    // kill the timer, done
                    mPauseTimer.Change(Timeout.Infinite, Timeout.Infinite);

                    // This also resumes the instance if it is still paused; the BackupNow below
                    // then sets verification, and its Resume returns early because the instance is
                    // no longer paused.
                    DeletePauseInfoFromConfigFile();

                    DBG.INFO("ProxyMessageSinkController::PauseUpdater() - One-time pause.  Reset backup " + mName + " to continuous backup");
                }
                BackupNow();
            }
            catch (FormatException e)
            {
                DBG.ERROR("ProxyMessageSinkController::PauseUpdater() - mPauseUntilTime = " + mPauseUntilTime + ", backup = " + mName);
                DBG.ERROR("ProxyMessageSinkController::PauseUpdater() - " + e.ToString());
            }
            catch (Exception e)
            {
                DBG.ERROR("ProxyMessageSinkController::PauseUpdater() - backup = " + mName + ", Error = " + e.ToString());
            }
        }

        /// <summary>
        /// Pauses remote work for waitTime milliseconds: it stops the remote instance with that
        /// wait, drops remote event subscriptions, stops polling, and arms the pause timer so
        /// PauseUpdater runs when the wait ends. It returns without doing anything if already
        /// paused or while the manifest is being rebuilt or copied.
        /// </summary>
        public void Pause(Int32 waitTime, bool bPauseNow)
        {
            if (IsDisposed)
            {
                throw new ObjectDisposedException("ProxyMessageSinkController");
            }

            if (IsPaused())
            {
                DBG.VERBOSE("ProxyMessageSinkController::Pause() - Backup is already paused for " + mName);
                return;
            }

            // Before the try block, so a failure inside InitializeRemoteController reaches the
            // caller as its own ServiceNotRespondingException and is not wrapped again below.
            if (!EnsureRemoteControllerInitialized())
            {
                throw new ServiceNotRespondingException("Engine Controller is not available");
            }

            try
            {
            
                // if rebuilding manifest, ignore pausing... provider will inform(?) that rebuilding manifest has ended
                if (mRemoteMessageSinkController.IsRebuildingManifest() || mRemoteMessageSinkController.IsCopyingManifest())
                {
                    // Returns quietly: the instance stays unpaused, no timer is armed and the
                    // caller gets no error.
                    return;
                }

                // override bPauseNow setting
                bPauseNow = true;

                // for some reason when a VM migration occurs, verifying seems to stop, so cancel verify if there are no files to backup
                if (bPauseNow && NeedsVerification())
                {
                    DBG.INFO("ProxyMessageSinkController::Pause() - Cancelling Verify, pause backup now for " + mName);
                    //  just cancel the file verification
                    mRemoteMessageSinkController.SetNeedsVerification(false, false);
                }
                
                // Since bPauseNow was set to true above, this guard does not stop the pause.
                if (!bPauseNow)
                {
                    // if verifying or backing up, cannot pause
                    if (NeedsVerification() || GetPendingQueueStats().count > 0)
                    {
                        DBG.VERBOSE("ProxyMessageSinkController::Pause() - Verifying/Backing up in processing - not pausing backup for " + mName);
                        return;
                    }
                }
                
                // set the backup state to paused (must mark this for WasWaiting() and other functions)            
                SetPaused(true);

                mRemoteMessageSinkController.Stop(waitTime);
                ChangeStatus(StatusCode.Suspended);

                // Remote events are not needed while paused; Resume creates new delegates and
                // subscribes them again.
                RemoveDelegates();

                if (mUpdateTimer != null)
                {
                    mUpdateTimer.Stop();
                }

                //We need to do the following operations for any status
                DBG.INFO("ProxyMessageSinkController::Pause() - Paused backup " + mName);

                // start the PauseTimer
                if (mPauseTimer != null)
                {
                    DBG.VERBOSE("ProxyMessageSinkController::Pause() - waitTime in msecs = " + waitTime);
                    // The same waitTime given to Stop becomes the one-shot due time; for example,
                    // 3,600,000 fires PauseUpdater one hour later, which compares the saved resume
                    // time with the clock.
                    mPauseTimer.Change(waitTime, System.Threading.Timeout.Infinite);
                }


            }
            catch (RemotingException e)
            {
                mRemoteControllerInitialized = false;
                DBG.VERBOSE("ProxyMessageSinkController::Pause() - Gartelix Service is not running (Remoting)");
                DBG.VERBOSE(e.ToString());

                ChangeStatus(StatusCode.Stopped);
                throw new ServiceNotRespondingException("Engine Controller is stopped", (Exception)e);
            }
            catch (SocketException e)
            {
                mRemoteControllerInitialized = false;
                DBG.VERBOSE("ProxyMessageSinkController::Pause() - Gartelix Service is not running (Socket)");
                DBG.VERBOSE(e.ToString());

                ChangeStatus(StatusCode.Stopped);
                throw new ServiceNotRespondingException("Engine Controller is stopped", (Exception)e);
            }
            catch (System.Exception e)
            {
                mRemoteControllerInitialized = false;
                DBG.VERBOSE("ProxyMessageSinkController::Pause() - Gartelix Service is not running");
                DBG.VERBOSE(e.ToString());

                ChangeStatus(StatusCode.Stopped);
                throw new ServiceNotRespondingException("Engine Controller is stopped", e);
            }
        }

        /// <summary>
        /// Restarts a paused instance: it clears the paused flags, starts the remote work,
        /// subscribes to events again and re-copies both logs, restarts polling and disarms the
        /// pause timer. It returns without doing anything if the remote instance does not report
        /// paused.
        /// </summary>
        public void Resume()
        {
            if (IsDisposed)
            {
                throw new ObjectDisposedException("ProxyMessageSinkController");
            }

            if (!IsPaused())
            {
                DBG.VERBOSE("ProxyMessageSinkController::Resume() - Backup is already running for " + mName);
                return;
            }

            if (!EnsureRemoteControllerInitialized())
            {
                throw new ServiceNotRespondingException("Engine Controller is not available");
            }

            try
            {
                // Cleared before Start so that IsPaused callers do not see paused while the remote
                // instance is starting up.
                SetPaused(false);

                mRemoteMessageSinkController.Start();
                ChangeStatus(StatusCode.Running);

                //Get a reference to all the events of interest
                CreateDelegates();

                // Runs again even though the check above may just have done it, because
                // RemoveDelegates dropped the event subscriptions at pause time and the logs may
                // have changed meanwhile.
                InitializeRemoteController();

                if (mUpdateTimer != null)
                {
                    mUpdateTimer.Start();
                }
                DBG.INFO("ProxyMessageSinkController::Resume() - Resumed backup " + mName);

                // kill the PauseTimer
                if (mPauseTimer != null)
                {
                    // Disarms any pending deadline so PauseUpdater does not fire later and try to
                    // resume an instance that is already running.
                    mPauseTimer.Change(Timeout.Infinite, Timeout.Infinite);
                }
            }
            catch (RemotingException e)
            {
                mRemoteControllerInitialized = false;
                DBG.VERBOSE("ProxyMessageSinkController::Resume() - Gartelix Service is not running (Remoting)");
                DBG.VERBOSE(e.ToString());

                ChangeStatus(StatusCode.Stopped);
                throw new ServiceNotRespondingException("Engine Controller is stopped", (Exception)e);
            }
            catch (SocketException e)
            {
                mRemoteControllerInitialized = false;
                DBG.VERBOSE("ProxyMessageSinkController::Resume() - Gartelix Service is not running (Socket)");
                DBG.VERBOSE(e.ToString());

                ChangeStatus(StatusCode.Stopped);
                throw new ServiceNotRespondingException("Engine Controller is stopped", (Exception)e);
            }
            catch (System.Exception e)
            {
                mRemoteControllerInitialized = false;
                DBG.VERBOSE("ProxyMessageSinkController::Resume() - Gartelix Service is not running");
                DBG.VERBOSE(e.ToString());

                ChangeStatus(StatusCode.Stopped);
                throw new ServiceNotRespondingException("Engine Controller is stopped", e);
            }
        }

        /// <summary>
        /// Makes the pause deadline logic run at once rather than waiting for the timer. It does
        /// nothing when the pause timer field is null.
        /// </summary>
        public void DoScheduledBackup()
        {
            if (IsDisposed)
            {
                throw new ObjectDisposedException("Object Disposed");
            }
            
            DBG.INFO("ProxyMessageSinkController::DoScheduledBackup() - Forcing scheduled backup due to time change for " + mName);
            
            if (mPauseTimer != null)
            {
                // A due time of 0 runs PauseUpdater at once on a thread-pool thread, so this
                // method returns before the pause logic has run.
                mPauseTimer.Change(0, Timeout.Infinite);
            }
        }

        /// <summary>
        /// Asks the remote instance for a non-full verification and then resumes work. If the
        /// instance is not paused, Resume returns early and only the verification request has any
        /// effect.
        /// </summary>
        public void BackupNow()
        {
            if (IsDisposed)
            {
                throw new ObjectDisposedException("Object Disposed");
            }

            mRemoteMessageSinkController.SetNeedsVerification(true, false);

            DBG.INFO("ProxyMessageSinkController::BackupNow() - Performing backup for " + mName);
            Resume();
        }

        #endregion
        #region Events
        public event MessageSinkControllerNotifyUserHandler OnNotifyUser;
        public event MessageSinkControllerNotifyDestinationStatusHandler OnNotifyDestinationStatus;

        public event EngineControllerStatusChangedHandler OnStatusChanged;
        public event ProviderInstanceEventArrivedHandler OnError;
        public event ProcessingEventHandler OnProcessingBegin;
        public event ProcessingProgressEventHandler OnProcessingProgress;
        public event ProcessingEventHandler OnProcessingFinish;
        public event QueueChangedEventHandler OnPendingQueueChanged;
        public event RestoreLocalFileEventHandler OnRestoreLocalFile;
        #endregion

        #region Methods
        /// <summary>
        /// QueueStats is a value type, so the caller gets a copy of the cached figures. It is
        /// refreshed by Update when counting is on, and by inputQ_Notify when the pending count
        /// changes.
        /// </summary>
        public QueueStats GetPendingQueueStats()
        {
            if (IsDisposed)
            {
                throw new ObjectDisposedException("ProxyMessageSinkController");
            }
            return mPendingQueueStats;
        }

        public String GetProviderType()
        {
            if (IsDisposed)
            {
                throw new ObjectDisposedException("ProxyMessageSinkController");
            }
            return mProviderType;
        }

        public IProvider GetProvider()
        {
            if (IsDisposed)
            {
                throw new ObjectDisposedException("ProxyMessageSinkController");
            }

            if (!EnsureRemoteControllerInitialized())
            {
                throw new ServiceNotRespondingException("Engine Controller is not available");
            }

            try
            {
                return mRemoteMessageSinkController.GetProvider();
            }
            catch (RemotingException e)
            {
                mRemoteControllerInitialized = false;
                DBG.VERBOSE("ProxyMessageSinkController::GetProvider() - Gartelix Service is not running (Remoting)");
                DBG.VERBOSE(e.ToString());

                ChangeStatus(StatusCode.Stopped);
                throw new ServiceNotRespondingException("Engine Controller is stopped", (Exception)e);
            }
            catch (SocketException e)
            {
                mRemoteControllerInitialized = false;
                DBG.VERBOSE("ProxyMessageSinkController::GetProvider() - Gartelix Service is not running (Socket)");
                DBG.VERBOSE(e.ToString());

                ChangeStatus(StatusCode.Stopped);
                throw new ServiceNotRespondingException("Engine Controller is stopped", (Exception)e);
            }
            catch (System.Exception e)
            {
                mRemoteControllerInitialized = false;
                DBG.VERBOSE("ProxyMessageSinkController::GetProvider() - Gartelix Service is not running");
                DBG.VERBOSE(e.ToString());

                ChangeStatus(StatusCode.Stopped);
                throw new ServiceNotRespondingException("Engine Controller is stopped", e);
            }
        }

        /// <summary>
        /// Gets current provider backed up count.
        /// </summary>
        /// <returns>Returns backup count.</returns>
        public Int32 GetBackedUpCount()
        {
            if (IsDisposed)
            {
                throw new ObjectDisposedException("ProxyMessageSinkController");
            }

            return mRemoteMessageSinkController.GetBackedUpCount();
        }

        /// <summary>
        /// Gets current provider backed up count.
        /// </summary>
        /// <param name="path">path to add to the size calc if not already included</param>
        /// <returns>Returns backup count.</returns>
        public Int32 GetBackedUpCount(String path)
        {
            if (IsDisposed)
            {
                throw new ObjectDisposedException("ProxyMessageSinkController");
            }

            return mRemoteMessageSinkController.GetBackedUpCount(path);
        }

        public Boolean IsInitializing()
        {
            if (IsDisposed)
            {
                throw new ObjectDisposedException("ProxyMessageSinkController");
            }
            return mRemoteMessageSinkController.IsInitializing();
        }

        public Boolean IsRebuildingManifest()
        {
            if (IsDisposed)
            {
                throw new ObjectDisposedException("ProxyMessageSinkController");
            }
            return mRemoteMessageSinkController.IsRebuildingManifest();
        }

        public Boolean IsCopyingManifest()
        {
            if (IsDisposed)
            {
                throw new ObjectDisposedException("ProxyMessageSinkController");
            }
            return mRemoteMessageSinkController.IsCopyingManifest();
        }

        public Int32 GetFileErrorCount()
        {
            if (IsDisposed)
            {
                throw new ObjectDisposedException("ProxyMessageSinkController");
            }
            return mRemoteMessageSinkController.GetFileErrorCount();
        }

        public Int32 GetFileWarningCount()
        {
            if (IsDisposed)
            {
                throw new ObjectDisposedException("ProxyMessageSinkController");
            }
            return mRemoteMessageSinkController.GetFileWarningCount();
        }

        public UInt64 GetFreeSpace()
        {
            if (IsDisposed)
            {
                throw new ObjectDisposedException("ProxyMessageSinkController");
            }
            return mRemoteMessageSinkController.GetFreeSpace();
        }

        public UInt64 GetUsedSpace()
        {
            if (IsDisposed)
            {
                throw new ObjectDisposedException("ProxyMessageSinkController");
            }
            return mRemoteMessageSinkController.GetUsedSpace();
        }

        /// <summary>
        /// The size of the destination: what is free on it plus what the plan uses.
        /// </summary>
        public UInt64 GetTotalSpace()
        {
            // Two remote calls, each checking for disposal, so the result can mix figures read at
            // slightly different moments.
            return GetFreeSpace() + GetUsedSpace();
        }

        public String PathToSettings()
        {
            if (IsDisposed)
            {
                throw new ObjectDisposedException("ProxyMessageSinkController");
            }
            return mPathToSettings;
        }

        public UInt64 GetPendingRequiredSpace()
        {
            if (IsDisposed)
            {
                throw new ObjectDisposedException("ProxyMessageSinkController");
            }
            // Asks the remote instance live rather than using mPendingQueueStats, so it can differ
            // from the cached figure between polls.
            return mRemoteMessageSinkController.GetPendingBytes();
        }
        #endregion

        #region "Controller Event Support"

        /// <summary>
        /// Calls each subscriber on its own, so one that throws does not stop the rest.
        /// InvalidOperationException is logged quietly as verbose, and other exceptions are logged
        /// as errors. Each call gets new arguments built from the current mPendingQueueStats.
        /// </summary>
        private void DoNotifyPendingQueueChanged()
        {
            QueueChangedEventHandler remote = null;

            if (OnPendingQueueChanged != null)
            {
                foreach (Delegate d in OnPendingQueueChanged.GetInvocationList())
                {
                    try
                    {
                        remote = (QueueChangedEventHandler)d;

                        remote(this, new QueueChangedEventArgs(mPendingQueueStats));
                    }
                    catch (InvalidOperationException)
                    {
                        DBG.VERBOSE("Ignoring InvalidOperationException (Invoke) in DoNotifyPendingQueueChanged");
                    }
                    catch (Exception e)
                    {
                        DBG.ERROR("ProxyMessageSinkController::DoNotifyPendingQueueChanged - Exception occured, will remove Delegate");
                        DBG.ERROR(e.ToString());
                        DBG.ERROR(d.ToString());
                    }
                }

            }
        }


        /// <summary>
        /// Turns a remote processing-begin event into local ProcessingEventArgs for each
        /// subscriber. A Sync event is passed on only when its attachment is a FileCopySyncInfo,
        /// Download carries the remote message, and any other action is sent as a plain file event
        /// marked Success with the local time.
        /// </summary>
        private void DoNotifyStart(ProviderInstanceProcessingEventArgs args)
        {
            if (OnProcessingBegin != null)
            {
                ProcessingEventHandler remote = null;

                foreach (Delegate d in OnProcessingBegin.GetInvocationList())
                {
                    try
                    {
                        remote = (ProcessingEventHandler)d;

                        if (args.Action == ProviderInstanceProcessingEventArgs.ActionTypes.Sync)
                        {
                            Object attachObj = args.GetAttachObject();

                            // could be copy, move, delete object notification
                            if (attachObj != null && attachObj is FileCopySyncInfo)
                            {
                                remote.Invoke(this, new ProcessingEventArgs(ProcessingEventArgs.ActionTypes.Sync, attachObj));
                            }
                        }
                        else if (args.Action == ProviderInstanceProcessingEventArgs.ActionTypes.Download)
                        {
                            remote.Invoke(this, new ProcessingEventArgs(ProcessingEventArgs.ActionTypes.Download, args.File,
                                ResultCode.Success, DateTime.Now, args.Msg));
                        }
                        else
                        {
                            remote.Invoke(this, new ProcessingEventArgs(args.File, ResultCode.Success, DateTime.Now));
                        }
                    }
                    catch (Exception e)
                    {
                        DBG.ERROR("ProxyMessageSinkController::DoNotifyStart");
                        DBG.ERROR(e.ToString());
                        DBG.ERROR(d.ToString());
                    }
                }
            }
        }

        /// <summary>
        /// Passes on only Backup, Sync and Download completions; other actions reach no subscriber.
        /// For Sync, a Full FileCopySyncInfo is sent as sync details, another sync type as a plain
        /// file event, a null attachment as a Sync file event, and an attachment of any other type
        /// is dropped.
        /// </summary>
        private void DoNotifyFinish(ProviderInstanceProcessingEventArgs args)
        {
            if (OnProcessingFinish != null)
            {
                ProcessingEventHandler remote = null;

                if (args.Action == ProviderInstanceProcessingEventArgs.ActionTypes.Backup ||
                    args.Action == ProviderInstanceProcessingEventArgs.ActionTypes.Sync ||
                    args.Action == ProviderInstanceProcessingEventArgs.ActionTypes.Download)
                {
                    foreach (Delegate d in OnProcessingFinish.GetInvocationList())
                    {
                        try
                        {
                            remote = (ProcessingEventHandler)d;

                            if (args.Action == ProviderInstanceProcessingEventArgs.ActionTypes.Sync)
                            {
                                Object attachObj = args.GetAttachObject();

                                // could be copy, move, delete object notification
                                if (attachObj != null)
                                {
                                    if (attachObj is FileCopySyncInfo)
                                    {
                                        FileCopySyncInfo attachInfo = (FileCopySyncInfo)args.GetAttachObject();

                                        if (attachInfo.SyncType == FileCopySyncInfo.FCS_SyncTypes.Full)
                                        {
                                            remote.Invoke(this, new ProcessingEventArgs(ProcessingEventArgs.ActionTypes.Sync, attachObj));
                                        }
                                        else
                                        {
                                            remote.Invoke(this, new ProcessingEventArgs(args.File, ResultCode.Success, DateTime.Now));
                                        }
                                    }
                                }
                                else
                                {
                                    remote.Invoke(this, new ProcessingEventArgs(ProcessingEventArgs.ActionTypes.Sync, args.File, ResultCode.Success, DateTime.Now));
                                }
                            }
                            else if (args.Action == ProviderInstanceProcessingEventArgs.ActionTypes.Download)
                            {
                                remote.Invoke(this, new ProcessingEventArgs(ProcessingEventArgs.ActionTypes.Download, args.File,
                                    ResultCode.Success, DateTime.Now, args.Dnp));
                            }
                            else
                            {
                                remote.Invoke(this, new ProcessingEventArgs(args.File, ResultCode.Success, DateTime.Now));
                            }
                        }
                        catch (Exception e)
                        {
                            DBG.ERROR("ProxyMessageSinkController::DoNotifyFinish - Exception occured, will remove Delegate");
                            DBG.ERROR(e.ToString());
                            DBG.ERROR(d.ToString());
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Passes restore-local-file requests unchanged to each subscriber, logging and skipping
        /// any subscriber that throws so the rest are still called.
        /// </summary>
        private void DoNotifyReattach(RestoreLocalFileEventArgs args)
        {
            if (OnRestoreLocalFile != null)
            {
                RestoreLocalFileEventHandler restoreFile;

                foreach (Delegate d in OnRestoreLocalFile.GetInvocationList())
                {
                    try
                    {
                        restoreFile = (RestoreLocalFileEventHandler)d;
                        restoreFile(this, args);
                    }
                    catch (Exception e)
                    {
                        DBG.ERROR("ProxyMessageSinkController::DoNotifyFinish - Exception occured, will remove Delegate");
                        DBG.ERROR(e.ToString());
                        DBG.ERROR(d.ToString());
                    }
                }
            }
        }

        /// <summary>
        /// Used when the remote progress event has no message; subscribers get only the file name
        /// and percentage.
        /// </summary>
        private void DoNotifyProgress(String file, Int32 progress)
        {
            if (OnProcessingProgress != null)
            {
                ProcessingProgressEventHandler remote = null;

                foreach (Delegate d in OnProcessingProgress.GetInvocationList())
                {
                    try
                    {
                        remote = (ProcessingProgressEventHandler)d;
                        remote(this, new ProcessingProgressEventArgs(file, progress));
                    }
                    catch (Exception e)
                    {
                        DBG.ERROR("ProxyMessageSinkController::DoNotifyProgress - Exception occured, will remove Delegate");
                        DBG.ERROR(e.ToString());
                        DBG.ERROR(d.ToString());
                    }
                }
            }
        }

        private void DoNotifyProgress(String file, Int32 progress, Message msg)
        {
            if (OnProcessingProgress != null)
            {
                ProcessingProgressEventHandler remote = null;

                foreach (Delegate d in OnProcessingProgress.GetInvocationList())
                {
                    try
                    {
                        remote = (ProcessingProgressEventHandler)d;

                        if (msg.Path.StartsWith("autoshare://"))
                        {
                            remote(this, new ProcessingProgressEventArgs(ProcessingProgressEventArgs.ActionTypes.Download,
                                file, ResultCode.Success, progress, msg));
                        }
                        else
                        {
                            remote(this, new ProcessingProgressEventArgs(ProcessingProgressEventArgs.ActionTypes.Backup,
                                file, ResultCode.Success, progress, msg));
                        }
                    }
                    catch (Exception e)
                    {
                        DBG.ERROR("ProxyMessageSinkController::DoNotifyProgress - Exception occured, will remove Delegate");
                        DBG.ERROR(e.ToString());
                        DBG.ERROR(d.ToString());
                    }
                }
            }
        }

        /// <summary>
        /// Sends the current mStatus, so it must run after the field has been changed; ChangeStatus
        /// keeps that order.
        /// </summary>
        private void DoNotifyStatusChanged()
        {
            if (OnStatusChanged != null)
            {
                EngineControllerStatusChangedHandler remote = null;

                foreach (Delegate d in OnStatusChanged.GetInvocationList())
                {
                    try
                    {
                        remote = (EngineControllerStatusChangedHandler)d;
                        remote(this, new EngineControllerStatusChangedEventArgs(mStatus));
                    }
                    catch (Exception e)
                    {
                        DBG.ERROR("ProxyMessageSinkController::DoNotifyStatusChanged - Exception occured, will remove Delegate");
                        DBG.ERROR(e.ToString());
                        DBG.ERROR(d.ToString());
                    }
                }
            }
        }

        /// <summary>
        /// Unlike the other DoNotify methods this raises the event directly, so an exception from
        /// any subscriber stops the rest and goes back to the remote call that delivered the event.
        /// </summary>
        private void DoNotifyUser(NotifyUserEventArgs args)
        {
            if (OnNotifyUser != null)
            {
                OnNotifyUser(this, args);
            }
        }

        private void DoNotifyDestinationStatus(NotifyDestinationStatusEventArgs args)
        {
            if (OnNotifyDestinationStatus != null)
            {
                OnNotifyDestinationStatus(this, args);
            }
        }




        /// <summary>
        /// Runs on a thread-pool thread after each one-shot interval. Remote failures are swallowed
        /// here after the initialized flag is cleared and status set to Stopped, so the next tick's
        /// Update starts initialization again rather than ending the polling loop.
        /// </summary>
        private void mUpdateTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            if (IsDisposed)
            {
                return;
            }
            try
            {
                Update();
            }
            catch (RemotingException exR)
            {
                mRemoteControllerInitialized = false;
                DBG.VERBOSE("ProxyMessageSinkController::mUpdateTimer_Elapsed() - Gartelix Service is not running (Remoting)");
                DBG.VERBOSE(exR.ToString());
                ChangeStatus(StatusCode.Stopped);
            }
            catch (SocketException exSoc)
            {
                mRemoteControllerInitialized = false;
                DBG.VERBOSE("ProxyMessageSinkController::mUpdateTimer_Elapsed() - Gartelix Service is not running (Socket)");
                DBG.VERBOSE(exSoc.ToString());
                ChangeStatus(StatusCode.Stopped);
            }
            catch (System.Exception exDef)
            {
                mRemoteControllerInitialized = false;
                DBG.VERBOSE("ProxyMessageSinkController::mUpdateTimer_Elapsed() - Gartelix Service is not running");
                DBG.VERBOSE(exDef.ToString());
                ChangeStatus(StatusCode.Stopped);
            }
            finally
            {
                // The restart is in finally so polling continues after a failed poll. The lock is
                // the one Dispose holds while it stops the timer and sets the field to null, so a
                // restart cannot follow disposal.
                if (!IsDisposed)
                {
                    try
                    {
                        lock (this)
                        {
                            if (mUpdateTimer != null)
                            {
                                // restart timer with updated interval
                                mUpdateTimer.Start();
                            }
                        }
                    }
                    catch (System.ObjectDisposedException)
                    {
                    }
                }
            }
        }

        #endregion

        #region Helper Methods
        /// <summary>
        /// Standard dispose pattern: cleanup runs once, and the finalizer is suppressed because
        /// there is nothing left for it to do.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only the disposing path stops the poll and pause timers and unsubscribes, from the
        /// remote events and from both queues.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            // IsDisposed guards against a second cleanup pass, and every public method checks it,
            // so after disposal they throw ObjectDisposedException or, in the timer handler,
            // return.
            if (!IsDisposed)
            {
                if (disposing)
                {
                    // Dispose managed resources.
                    lock (this)
                    {
                        // Stopped, disposed and set to null under lock(this), so
                        // mUpdateTimer_Elapsed, which checks for null under the same lock, cannot
                        // restart it.
                        mUpdateTimer.Stop();
                        mUpdateTimer.Dispose();
                        mUpdateTimer = null;
                    }
                    if (mPauseTimer != null)
                    {
                        mPauseTimer.Dispose();
                    }

                    RemoveDelegates();
                    try
                    {
                        if (mRemoteMessageSinkController != null)
                        {
                            // Removes the queue handlers with new delegate instances, which works
                            // because delegates bound to the same target and method compare equal.
                            // These are remote calls, so failures are only logged.
                            mRemoteMessageSinkController.GetOutputQueue().Notify -= new EventArrivedHandler(outputQueue_Notify);
                            mRemoteMessageSinkController.GetErrorQueue().Notify -= new EventArrivedHandler(errorQueue_Notify);
                        }
                    }
                    catch (Exception e)
                    {
                        DBG.VERBOSE("ProxyMessageSinkController::Dispose() - " + e.ToString());
                    }
                }

                IsDisposed = true;
            }
        }

        #endregion

        #region Event Handlers
        //Handle events of interest from the remote controller
        public void mRemoteMessageSinkController_OnError(EventArgs msg)
        {
            // Remote errors are only logged with their file name; no local event is raised.
            if (IsDisposed)
            {
                throw new ObjectDisposedException("ProxyMessageSinkController");
            }

            try
            {
                ProviderInstanceProcessingEventArgs pimsge = ((ProviderInstanceProcessingEventArgs)msg);
                DBG.VERBOSE("In ProxyMessageSinkController.mRemoteMessageSinkController_OnError: " + pimsge.File);
            }
            catch (Exception exc)
            {
                DBG.ERROR(exc.ToString());
            }

        }
        
        //Handle events of interest from the remote controller
        public void mRemoteMessageSinkController_OnProcessingBegin(EventArgs msg)
        {
            if (IsDisposed)
            {
                throw new ObjectDisposedException("ProxyMessageSinkController");
            }

            // The cast is outside the try, so arguments of another type throw back to the remote
            // caller. The current file and progress are updated before subscribers are told.
            ProviderInstanceProcessingEventArgs pimsge = ((ProviderInstanceProcessingEventArgs)msg);
            mCurrentFile = pimsge.File;
            mCurrentFileProgress = pimsge.Progress;

            try
            {
                DBG.VERBOSE("In ProxyMessageSinkController.mRemoteMessageSinkController_OnProcessingBegin: " + pimsge.File);
                DoNotifyStart(pimsge);
            }
            catch (Exception exc)
            {
                DBG.ERROR(exc.ToString());
            }
        }

        //Handle events of interest from the remote controller
        public void mRemoteMessageSinkController_OnProcessingFinish(EventArgs msg)
        {
            if (IsDisposed)
            {
                throw new ObjectDisposedException("ProxyMessageSinkController");
            }

            try
            {
                ProviderInstanceProcessingEventArgs pimsge = ((ProviderInstanceProcessingEventArgs)msg);
                DBG.VERBOSE("In ProxyMessageSinkController.mRemoteMessageSinkController_OnProcessingFinish: " + pimsge.File);
                DoNotifyFinish(pimsge);
            }
            catch (Exception exc)
            {
                DBG.ERROR(exc.ToString());
            }
        }

        //Handle events of interest from the remote controller
        public void mRemoteMessageSinkController_OnProcessingProgress(EventArgs msg)
        {
            if (IsDisposed)
            {
                throw new ObjectDisposedException("ProxyMessageSinkController");
            }

            // Like processing-begin, this updates the current file and percentage that
            // GetCurrentFileProgress reports, before subscribers are told.
            ProviderInstanceProcessingEventArgs pimsge = ((ProviderInstanceProcessingEventArgs)msg);
            mCurrentFile = pimsge.File;
            mCurrentFileProgress = pimsge.Progress;
            try
            {
                // Events that carry a message use the overload that separates download progress
                // from backup progress by path; those without one send just the file and
                // percentage.
                if (pimsge.Msg != null)
                {
                    DoNotifyProgress(pimsge.File, pimsge.Progress, pimsge.Msg);
                }
                else
                {
                    DoNotifyProgress(pimsge.File, pimsge.Progress);
                }
            }
            catch (Exception exc)
            {
                DBG.ERROR(exc.ToString());
            }
        }

        //Handle events of interest from the remote controller
        private void mRemoteMessageSinkController_OnRestoreLocalFile(
            Object sender, RestoreLocalFileEventArgs args)
        {
            if (IsDisposed)
            {
                throw new ObjectDisposedException("ProxyMessageSinkController");
            }

            try
            {
                DoNotifyReattach(args);
            }
            catch (Exception exc)
            {
                DBG.ERROR(exc.ToString());
            }
        }

        //Handle events of interest from the remote controller
        public void mRemoteMessageSinkController_OnStatusChanged(EventArgs msg)
        {
            if (IsDisposed)
            {
                throw new ObjectDisposedException("ProxyMessageSinkController");
            }

            try
            {
                // Polls first, which may re-initialize and record the polled status. If that
                // status is Stopped the flag is cleared, because remote calls will no longer work,
                // and then the status in the event arguments is adopted.
                Update();
                MessageSinkStatusChangedEventArgs statusArgs = (MessageSinkStatusChangedEventArgs)msg;
                DBG.VERBOSE("In ProxyMessageSinkController.mRemoteMessageSinkController_OnStatusChanged: " + statusArgs.Status);
                if (mStatus == StatusCode.Stopped) // If we stopped, remoting will not work
                {
                    mRemoteControllerInitialized = false;
                }
                ChangeStatus(statusArgs.Status);
            }
            catch (Exception exc)
            {
                DBG.ERROR(exc.ToString());
            }
        }

        //Handle events of interest from the remote controller
        public void mRemoteMessageSinkController_OnProgress(EventArgs msg)
        {
            if (IsDisposed)
            {
                throw new ObjectDisposedException("ProxyMessageSinkController");
            }

            ProgressEventArgs progressArgs = (ProgressEventArgs)msg;

            // A 100 percent event clears the progress text only when it is ReindexEnd; for
            // example, a 100 percent event of any other type keeps the last message, and a 60
            // percent event replaces the text with its own message.
            if (progressArgs.Percent == 100)
            {
                if (progressArgs.Type == ProgressEventArgs.EventType.ReindexEnd)
                {
                    mCurrentProgress = String.Empty;
                }
            }
            else
            {
                mCurrentProgress = progressArgs.Message;
            }
        }

        //Handle events of interest from the remote controller
        public void mRemoteMessageSinkController_OnNotifyUser(EventArgs msg)
        {
            if (IsDisposed)
            {
                throw new ObjectDisposedException("ProxyMessageSinkController");
            }
            NotifyUserEventArgs epwMsg = (NotifyUserEventArgs)msg;
            if (OnNotifyUser != null)
            {
                DoNotifyUser(epwMsg);
            }
        }

        //Handle events of interest from the remote controller
        public void mRemoteMessageSinkController_OnNotifyDestinationStatus(EventArgs msg)
        {
            if (IsDisposed)
            {
                throw new ObjectDisposedException("ProxyMessageSinkController");
            }
            NotifyDestinationStatusEventArgs epwMsg = (NotifyDestinationStatusEventArgs)msg;
            if (OnNotifyDestinationStatus != null)
            {
                DoNotifyDestinationStatus(epwMsg);
            }
        }

        /// <summary>
        /// Refreshes the pending figures from the remote instance and notifies only when the count
        /// changes; for example, 5 items growing from 10 KB to 20 KB but still 5 items raises no
        /// event and leaves the cached byte figure old.
        /// </summary>
        public void inputQ_Notify(MessageQueueEventArgs msg)
        {
            if (IsDisposed)
            {
                throw new ObjectDisposedException("ProxyMessageSinkController");
            }

            try
            {
                QueueStats pending;
                pending.count = mRemoteMessageSinkController.GetPendingCount();
                pending.bytes = mRemoteMessageSinkController.GetPendingBytes();
                if (mPendingQueueStats.count != pending.count)
                {
                    mPendingQueueStats = pending;
                    DoNotifyPendingQueueChanged();
                }
            }
            catch (Exception exc)
            {
                DBG.ERROR(exc.ToString());
            }

        }

        /// <summary>
        /// In .NET Remoting a null lease means the object lives without a lifetime limit, so the
        /// remote side's event callbacks into this proxy do not expire.
        /// </summary>
        public override Object InitializeLifetimeService()
        {
            if (IsDisposed)
            {
                throw new ObjectDisposedException("ProxyMessageSinkController");
            }
            return null;
        }

        #endregion

        #region Private

        /// <summary>
        /// Skips same-value updates, so OnStatusChanged fires only on transitions; mStatus starts
        /// as Stopped, so a first status of Stopped raises nothing.
        /// </summary>
        private void ChangeStatus(StatusCode newStatus)
        {
            if (mStatus != newStatus)
            {
                mStatus = newStatus;
                DoNotifyStatusChanged();
            }
        }

        /// <summary>
        /// Initializes on demand under lock(this), so only one thread runs
        /// InitializeRemoteController at a time. The result is false only when disposed; otherwise
        /// it is true, or ServiceNotRespondingException is thrown.
        /// </summary>
        private bool EnsureRemoteControllerInitialized()
        {
            if (IsDisposed)
            {
                return false;
            }
            if (!mRemoteControllerInitialized)
            {
                lock (this)
                {
                    InitializeRemoteController();
                }
            }
            return mRemoteControllerInitialized;
        }

        #region Queue handlers

        ///<summary>
        ///Keeps the activity log in step with the remote output queue
        ///</summary>
        public void outputQueue_Notify(MessageQueueEventArgs msg)
        {
            if (IsDisposed)
            {
                throw new ObjectDisposedException("ProxyMessageSinkController");
            }

            try
            {
                DBG.VERBOSE("Output queue: " + 
                    msg.Operation.ToString() + " on " + msg.Message.ToString());
                // Locking through the ICollection view uses the same SyncRoot that
                // InitializeRemoteController locks while rebuilding the log, so additions and
                // removals cannot interleave with a rebuild.
                ICollection logCollection = mActivityLog;
                switch (msg.Operation)
                {
                    case MessageQueueEventArgs.OperationCode.Enqueue:
                        lock (logCollection.SyncRoot)
                        {
                            mActivityLog.Insert(0, new QueueElement(msg.Message.Path,
                                msg.Message.Result, msg.Message.LastUpdatedTime,msg.Message.MessageID,msg.Message.AdditionalInfo));
                        }
                        break;
                    case MessageQueueEventArgs.OperationCode.Dequeue:
                        lock (logCollection.SyncRoot)
                        {
                            // A new QueueElement is built from the message and passed to Remove,
                            // so finding the entry depends on how the list compares elements, not
                            // on the instance inserted earlier.
                            mActivityLog.Remove(
                                new QueueElement(msg.Message.Path,
                                msg.Message.Result, msg.Message.LastUpdatedTime,msg.Message.MessageID,msg.Message.AdditionalInfo));
                        }
                        break;
                    case MessageQueueEventArgs.OperationCode.Update:
                        DBG.INFO("Update event not handled");
                        break;
                }
            }
            catch (Exception exc)
            {
                DBG.ERROR(exc.ToString());
            }
        }

        /// <summary>
        /// Applies the same insert-at-front, remove and ignore-update rules to mErrorLog for the
        /// remote error queue.
        /// </summary>
        public void errorQueue_Notify(MessageQueueEventArgs msg)
        {
            if (IsDisposed)
            {
                throw new ObjectDisposedException("ProxyMessageSinkController");
            }

            try
            {
                DBG.VERBOSE("Error queue: " +
                    msg.Operation.ToString() + " on " + msg.Message.ToString());
                ICollection logCollection = mErrorLog;
                switch (msg.Operation)
                {
                    case MessageQueueEventArgs.OperationCode.Enqueue:
                        lock (logCollection.SyncRoot)
                        {
                            mErrorLog.Insert(0, new QueueElement(msg.Message.Path,
                                msg.Message.Result, msg.Message.LastUpdatedTime,msg.Message.MessageID,msg.Message.AdditionalInfo));
                        }
                        break;
                    case MessageQueueEventArgs.OperationCode.Dequeue:
                        lock (logCollection.SyncRoot)
                        {
                            mErrorLog.Remove(
                                new QueueElement(msg.Message.Path,
                                msg.Message.Result, msg.Message.LastUpdatedTime,msg.Message.MessageID,msg.Message.AdditionalInfo));
                        }
                        break;
                    case MessageQueueEventArgs.OperationCode.Update:
                        DBG.INFO("Update event not handled");
                        break;
                }
            }
            catch (Exception exc)
            {
                DBG.ERROR(exc.ToString());
            }
        }

        #endregion
        
        #endregion

        #region Attributes

        /// <summary>
        /// Checked by nearly every public member; once true it never goes back to false.
        /// </summary>
        private bool IsDisposed = false;

        private StatusCode mStatus = StatusCode.Stopped;
        /// <summary>
        /// False whenever the last remote call failed; EnsureRemoteControllerInitialized uses it to
        /// decide whether to reconnect.
        /// </summary>
        private bool mRemoteControllerInitialized = false;

        private IProviderInstanceHUD mRemoteMessageSinkController = null;

        private Guid mId;
        private bool mWasWaiting = false;
        private bool mScheduled = false;
        private Boolean mIsPaused = false;
        private Int32 mPauseIndex = 0;
        /// <summary>
        /// Holds the resume time as a string in the invariant "G" form that PauseUpdater parses;
        /// empty means no deadline.
        /// </summary>
        private String mPauseUntilTime = String.Empty;
        
        private TimerCallback mPauseTimerCallback;
        /// <summary>
        /// One-shot thread-pool timer whose callback is PauseUpdater; it is armed by Pause,
        /// DoScheduledBackup and PauseUpdater itself, and disarmed by Resume.
        /// </summary>
        private System.Threading.Timer mPauseTimer = null;

        private String mCurrentFile = String.Empty;
        private Int32 mCurrentFileProgress = 0;
        private String mCurrentProgress = String.Empty;

        private string mName = "<unknown>";
        /// <summary>
        /// Defaults to false, so the pending counts are not polled until SetUpdateCounts(true) is
        /// called.
        /// </summary>
        private bool mUpdateCounts;
        private string mProviderType;
        private QueueStats mPendingQueueStats;
        private ShareSummary mShareStats;
        private string mPathToSettings;

        /// <summary>
        /// Created here rather than in a constructor, so even the parameterless constructor leaves
        /// a timer that Dispose can stop; the parameterless path never starts it.
        /// </summary>
        private System.Timers.Timer mUpdateTimer = new System.Timers.Timer();

        //Manually connecting to the delegate, function referenced is not correctly matching
        private ProviderInstanceEventArrivedHandler mOnProgressDelegate;
        private ProviderInstanceEventArrivedHandler mOnNotifyUserDelegate;
        private ProviderInstanceEventArrivedHandler mOnNotifyDestinationStatusDelegate;
        private ProviderInstanceEventArrivedHandler mOnErrorDelegate;
        private ProviderInstanceEventArrivedHandler mOnProcessingBeginDelegate;
        private ProviderInstanceEventArrivedHandler mOnProcessingFinishDelegate;
        private ProviderInstanceEventArrivedHandler mOnProcessingProgressDelegate;
        private ProviderInstanceEventArrivedHandler mOnStatusChangedDelegate;
        private RestoreLocalFileEventHandler mOnRestoreLocalFileDelegate;


        /// <summary>
        /// Local copies of the remote error and output queues, newest first, kept current by the
        /// queue notification handlers and handed out live by GetErrors and GetLog.
        /// </summary>
        private ActiveArrayList2 mErrorLog = new ActiveArrayList2();
        private ActiveArrayList2 mActivityLog = new ActiveArrayList2();

        #endregion

    }
}

/*
 * Synchronizes a left and a right folder through a file store (mStore) and a SyncPair built in
 * Config. Config must run before any sync, change event or delete-timer work, because syncPair is
 * also the lock that serializes them. Change events go through HandleChangeEvent: a delete whose
 * file is gone is parked in a lowercase-keyed list that a five-second timer drains later, a later
 * non-delete event for that path cancels the pending delete, and files this provider itself wrote
 * within the last ten seconds are ignored using the just-synced table that CompletedCallback
 * fills. ReadyToProcess and ReadyToSyncProcess check the connection and both destinations, and
 * cache the answer for ten seconds unless a fresh check is forced. When the store cannot connect,
 * ReconnectUsingUNCPath substitutes the configured UNC paths, rebuilds the store and hands it to
 * the SyncPair; static helpers write per-volume .jim settings and hidden _Gartelix folders and
 * report free space.
 */
#region Using directives

using System;
using System.Collections;
using System.Configuration;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.IO.IsolatedStorage;
using System.Reflection;
using System.Resources;
using System.Runtime.Remoting;
using System.Security.AccessControl;
using System.Threading;
using System.Timers;

using System.Net.Sockets;

using Finisar.SQLite;

using Galvilix.Utility;
using Galvilix.EvriMex;
using Galvilix.EvriMex.Utility;
using Galvilix.EvriMex.DataAccess;
using Galvilix.EvriMex.MessageQueue;
using Galvilix.EvriMex.Providers;

using XMLSettings;
#endregion

namespace Gartelix.Server.Providers
{
    /// <summary>
    /// Sync provider that keeps a left and a right folder in sync by copying files.
    /// </summary>
    public class FileCopySyncProvider : SyncProvidersBase
    {
        /// <summary>
        /// A TimeSpan tick is 100 ns, so 100,000,000 ticks is 10 seconds; both ready checks reuse
        /// their cached answer for this long when they are not forced to reconnect.
        /// </summary>
        private const long CHECK_INTERVAL_IN_TICKS = 100000000;  /* Check every ten seconds */

        /// <summary>
        /// Config key; when present its value goes through Convert.ToBoolean, and if it is true
        /// CreateFileStore gets its factory from the IPC proxy instead of building one in process.
        /// </summary>
        public const string ConfigUseProxyFileStore = "proxy_filecopy";

        /// <summary>
        /// Loaded lazily from the processing rules; while the field is null, every read rescans the
        /// rules, and one rescan fills both directory fields.
        /// </summary>
        public string LeftDirectory
        {
            get 
            {
                if(mLeftDirectory == null)
                {
                    GetSyncLeftRightDirs();
                }
                return mLeftDirectory;
            }
            set
            {
                mLeftDirectory = value;
            }
        }

        /// <summary>
        /// Same lazy load as LeftDirectory; GetSyncLeftRightDirs fills both fields in one pass.
        /// </summary>
        public string RightDirectory
        {
            get 
            {
                if(mRightDirectory == null)
                {
                    GetSyncLeftRightDirs();
                }
                return mRightDirectory;
            }
            set
            {
                mRightDirectory = value;
            }
        }

        /// <summary>
        /// Copied into the SyncRule by Config, where HandleDeleteMsg2 uses it to ask the store
        /// whether a deleted left-side file still exists.
        /// </summary>
        public MDriveType LeftDriveType
        {
            get 
            {
                return mLeftDriveType;
            }
            set
            {
                mLeftDriveType = value;
            }
        }

        public MDriveType RightDriveType
        {
            get 
            {
                return mRightDriveType;
            }
            set
            {
                mRightDriveType = value;
            }
        }

        /// <summary>
        /// Entry in the just-synced table: the time the provider last wrote the file, and a count
        /// of later re-copies and suppressed follow-up events; CleanupSyncedList drops an entry
        /// only once the count reaches two and ten seconds have passed.
        /// </summary>
        public class SyncedItem
        {
            public DateTime SyncedTime;
            public int EventCounter;
            public SyncedItem()
            {
            }
        }

        #region Member Variables && Constructor

        /// <summary> Resource manager for grabbing English Strings </summary>
        ResourceManager resources = new ResourceManager("Gartelix.Server.Providers.FormStrings", Assembly.GetExecutingAssembly());
        /// <summary>
        /// Culture named by the CurrentCulture app setting; it is applied as the UI culture on the
        /// constructing thread and again in ValidStoreDestination, so resources.GetString picks
        /// messages in that culture on whichever thread is running.
        /// </summary>
        CultureInfo ci = new CultureInfo(ConfigurationManager.AppSettings["CurrentCulture"], false);
        /// <summary>
        /// Just-synced table: exact path (case kept) to SyncedItem; guarded by locking the table
        /// itself, separately from the syncPair lock.
        /// </summary>
        Hashtable mSyncedFiles = new Hashtable();
        /// <summary>
        /// CleanupSyncedList scans at most once per this interval, one minute.
        /// </summary>
        protected TimeSpan mMaintenanceInterval = new TimeSpan(0,1,0);
        /// <summary>
        /// Created in Config and also used as the lock object by HandleChangeEvent, Sync and the
        /// delete timer; locking a null reference throws, so those calls fail until Config has run.
        /// </summary>
        private SyncPair syncPair = null;
        private SyncRule syncRule = null;
        private DateTime mSyncedListMaintenanceLastTime = DateTime.Now;
        /// <summary>
        /// Pending deletes: lowercased path to DeleteMsg, so a later event for the same file in any
        /// letter case finds the entry; filled by HandleDeleteMsg2 and drained by the delete timer.
        /// </summary>
        private Hashtable mDeleleHashtable = new Hashtable();
        /// <summary>
        /// Both start at construction time, so the first unforced ready check performs a real check
        /// instead of returning the cached false.
        /// </summary>
        private DateTime mNextCheck = DateTime.Now;
        private DateTime mNextSyncCheck = DateTime.Now;
        /// <summary>
        /// Cached answers that ReadyToProcess and ReadyToSyncProcess return between checks; the two
        /// methods keep separate caches and separate next-check times.
        /// </summary>
        private bool mLastReadyValue = false;
        private StatusCode mLastReadyStatus = Galvilix.EvriMex.Utility.StatusCode.JOB_NOT_READY;


        /// <summary>
        /// Set by SetSnapshotDB during Config; GetBackedUpCount and GetUsedSpace read it and need
        /// Config to have run.
        /// </summary>
        protected SyncSnapshot mSnapshot = null;

        private System.Timers.Timer mDeleteTimer;
        /// <summary>
        /// Read by the timer thread in its finally block; volatile so the write in Stop is seen
        /// there and a running tick does not restart the timer after Stop.
        /// </summary>
        private volatile bool mDeleteTimerEnabled = true;
        /// <summary>
        /// Seconds; an event within this many seconds of the provider's own write counts as an
        /// echo, and only entries older than this can be cleaned up.
        /// </summary>
        private int FILEWATCH_INTERVAL = 10;
        private FSTally2Info mLeftTally = new FSTally2Info(0, 0);
        private FSTally2Info mRightTally = new FSTally2Info(0, 0);
        /// <summary>
        /// UNC fallbacks from config; null means that side has no fallback and
        /// ReconnectUsingUNCPath leaves its path alone.
        /// </summary>
        private string mUNCLeftDirectory = null;
        private string mUNCRightDirectory = null;

        private string mLeftDirectory = null;
        private string mRightDirectory = null;
        private MDriveType mLeftDriveType;
        private MDriveType mRightDriveType;
        /// <summary>
        /// Set from ConfigUseProxyFileStore in Config; false keeps the file store in process.
        /// </summary>
        private bool mUseUserProxyFileStore = false;

        /// <summary>
        /// Used to initialize any instance members that need it.
        /// </summary>
        /// <remarks>Do not perform any operations that require
        /// the provider to be totally initialized. Instead, override
        /// the <see cref="Init">Init</see> method.</remarks>
        public FileCopySyncProvider()
        {
            // Affects only the thread that constructs the provider; timer and caller threads get
            // the culture set in ValidStoreDestination.
            Thread.CurrentThread.CurrentUICulture = this.ci;

            /// Initiaize member variables

            this.mSyncedListMaintenanceLastTime = DateTime.Now;

            // Setup up the process delete message timer.
            mDeleteTimer = new System.Timers.Timer();
            // The timer is already running before Config; until the first delete is parked, its
            // ticks do nothing, because the empty-list test short-circuits before syncPair is
            // touched.
            mDeleteTimer.Elapsed += new ElapsedEventHandler(mDeleteTimer_Tick);
            // 5000 ms between passes over the delete list.
            mDeleteTimer.Interval = 5000;
            mDeleteTimer.Start();
        }

        #endregion

        #region Delete ProcessMessage Hashtable

        /// <summary>
        /// Timer event to check if there is any Delete message that needs to be processed now.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void mDeleteTimer_Tick(object sender, ElapsedEventArgs e)
        {
            // Stopping first and restarting in finally keeps ticks from overlapping when a pass
            // runs longer than the interval, since System.Timers.Timer raises Elapsed on pool
            // threads.
            try
            {
                // disable the auto start feature of the timer.
                mDeleteTimer.Stop();

                // The count is checked first, so an empty list skips the forced connection check
                // inside ReadyToProcess.
                if(DeleteListCount() > 0 && ReadyToProcess(true))
                {
                    lock(this.syncPair)
                    {
                        // The keys are copied because removing from a Hashtable while enumerating
                        // it throws.
                        ArrayList keylist = new ArrayList(this.mDeleleHashtable.Keys);
                        foreach(string key in keylist)
                        {
                            // The cast relies on AddMsgToDeleteList being the only writer, and it
                            // stores DeleteMsg values only.
                            DeleteMsg dm = (DeleteMsg)mDeleleHashtable[key];
                            // Entries that are neither flagged nor too old stay for the next tick;
                            // if SyncSingleItem throws, the pass ends and that entry and any later
                            // ones remain listed.
                            if(dm.bOkToProcess || dm.IsMsgTooOld())
                            {
                                DBG.VERBOSE("Process Delete item: " + key);
                                // Reassigned on every item because a UNC reconnect may have
                                // replaced mStore since the SyncPair was built.
                                this.syncPair.FileStore = this.mStore;
                                this.syncPair.SyncSingleItem(this.mStore, dm.msg);
                                DBG.VERBOSE(string.Format("***** Remove from Delete List: {0}", key));
                                this.mDeleleHashtable.Remove(key);
                            }
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                // Failures are only logged; whatever was not yet removed is retried on a later
                // tick.
                DBG.WARNING(exception.ToString());
            }
            finally
            {
                // restart.
                if (mDeleteTimerEnabled)
                {
                    mDeleteTimer.Start();
                }
            }
        }

        #endregion

        #region syncProviders Override Class

        /// <summary>
        /// Gates a single change event. It returns BACKUP_NOT_NECESSARY when HandleDeleteMsg2
        /// defers or drops the event, or when the event echoes the provider's own write; otherwise
        /// it syncs the item at once. If the forced readiness check fails, nothing is synced and
        /// result keeps its initial value. Every exception reaches the caller as a
        /// NotReadyException.
        /// </summary>
        public override ResultCode HandleChangeEvent(Message msg)
        {
            ResultCode result = new ResultCode();

            try
            {
                lock(this.syncPair)
                {
                    DBG.VERBOSE("HandleChangeEvent: " + msg.Name + " - " + msg.Type.ToString());
					// perform the first check
					if (this.ReadyToProcess(true) && this.syncPair != null)
					{
						// Order matters: the delete list is checked before the echo test, so a
						// non-delete event that cancels a pending delete is not synced either.
						if (!this.HandleDeleteMsg2(msg))
						{
							result = ResultCode.BACKUP_NOT_NECESSARY;
						}
						else  // step 2 - perform second check
						{
							// IsFileJustSynced also raises the entry's counter, which is what
							// later lets CleanupSyncedList remove it.
							bool JustSynced = this.IsFileJustSynced(msg);
							if (JustSynced)
							{
								result = ResultCode.BACKUP_NOT_NECESSARY;
							}
							else
							{
								// Refresh the SyncPair's store in case a UNC reconnect replaced
								// mStore.
								this.syncPair.FileStore = this.mStore;
								this.syncPair.SyncSingleItem(this.mStore,msg);
							}
						}
					}
				}
			}
			catch (FileStoreException fse)
			{
				result = ResultCode.UNABLE_TO_CONNECT;
				DBG.VERBOSE("FileCopySyncProvider::HandleChangeEvent() - FileStoreException: " + fse.Message);
				// Callers see only NotReadyException; the inner exception keeps the store or IO
				// cause.
				throw (new NotReadyException(this.resources.GetString("ConnectionFailed.Text"), fse));
			}
			catch (IOException ioe)
			{
				result = ResultCode.INVALID_DESTINATION;
				DBG.VERBOSE("FileCopySyncProvider::HandleChangeEvent() - IOException: " + ioe.Message);
				throw (new NotReadyException(this.resources.GetString("ConnectionFailed.Text"), ioe));
			}
			catch (Exception pe)
			{
				result = ResultCode.UNKNOWN_ERROR;
				DBG.VERBOSE("FileCopySyncProvider::HandleChangeEvent() - IOException: " + pe.Message);
				throw (new NotReadyException(this.resources.GetString("ConnectionFailed.Text"), pe));
			}

			return result;
        }

        /// <summary>
        /// Runs a forced readiness check, sends an FCS_FULL notification, then runs a full SyncPair
        /// pass with bVerify passed through. NotReadyException propagates unchanged and any other
        /// failure is wrapped in one; when not ready, the method returns quietly.
        /// </summary>
        public override void Sync(bool bVerify)
        {
            try
            {
                lock(this.syncPair)
                {
                    if(ReadyToProcess(true))
                    {
                        Galvilix.EvriMex.Providers.FileCopySyncEventArgs e
                            = new FileCopySyncEventArgs(Galvilix.EvriMex.Utility.FileCopySyncInfo.FCS_SyncTypes.FCS_FULL, 
                                Galvilix.EvriMex.Utility.FileCopySyncInfo.FCS_EventTypes.FCS_UNKNOWN, ResultCode.NONE);

                        DoNotify(e);

                        if(this.syncPair != null)
                        {
                            // Fills a missing store but, unlike HandleChangeEvent, keeps an
                            // existing one.
                            if(this.syncPair.FileStore == null)
                            {
                                this.syncPair.FileStore = this.mStore;
                            }
                            this.syncPair.Sync(this.mStore,bVerify);
                        }
                    }
                }
            }
            catch (NotReadyException nre)
            {
                DBG.VERBOSE("FileCopySyncProvider::Sync() - Exception: " + nre.Message);
                throw;
            }
            catch (Exception e)
            {
                DBG.VERBOSE("FileCopySyncProvider::Sync() - Exception: " + e.Message);
                throw (new NotReadyException(this.resources.GetString("ConnectionFailed.Text"), e));
            }
        }

        /// <summary>
        /// With no store it reports false without trying to reconnect; a store that fails
        /// base.IsConnected gets one retry through the UNC paths, and that retry replaces mStore.
        /// </summary>
        protected override bool IsConnected()
        {
            bool bConnected = false;

            if (this.mStore == null)
            {
                return bConnected;
            }

            bConnected = base.IsConnected();
            if (bConnected)
            {
                return bConnected;
            }

            // Need to retry connection using UNC path
            bConnected = ReconnectUsingUNCPath();
            return bConnected;
        }
        
        /// <summary>
        /// Check if the specified file being handled is just synced by Gartelix.
        /// </summary>
        /// <param name="msg">The message for the synced file</param>
        /// <returns>true if the file is on the synced hastetable list.
        /// false otherwise</returns>
        public override bool IsFileJustSynced(Message msg)
        {
            // Example: the provider wrote the file at t=0; an event stamped t=4s gives 4 < 10, so
            // it is suppressed and the counter goes up, while one stamped t=12s is processed. A
            // LastUpdatedTime earlier than SyncedTime gives a negative span and is also
            // suppressed.
            bool ret = false;
            lock(this.mSyncedFiles)
            {
                // Lookup is by exact path string, so a path that differs only in letter case is
                // not treated as just synced.
                if (this.mSyncedFiles.Contains(msg.Path))
                {
                    SyncedItem item = (SyncedItem)this.mSyncedFiles[msg.Path];
                    TimeSpan ts = msg.LastUpdatedTime.Subtract(item.SyncedTime);
                    if (ts.TotalSeconds < this.FILEWATCH_INTERVAL)
                    {
                        item.EventCounter++;
                        ret = true;
                    }
                }
                else
                {
                    ret = false;
                }
            }

            return ret;
        }

        /// <summary>
        /// Called from CompletedCallback after every finished copy: a new path starts with count 0,
        /// and a repeat copy refreshes the time and adds one to the count.
        /// </summary>
        private void AddSyncedFileHT(string file)
        {
            lock(this.mSyncedFiles)
            {
                if (!this.mSyncedFiles.Contains(file))
                {
                    SyncedItem item = new SyncedItem();
                    item.SyncedTime = DateTime.Now;
                    item.EventCounter = 0;
                    this.mSyncedFiles.Add(file, item);
                }
                else
                {
                    SyncedItem item = (SyncedItem)this.mSyncedFiles[file];
                    item.SyncedTime = DateTime.Now;
                    item.EventCounter++;
                }
            }
        }

        /// <summary>
        /// Runs only from the ready checks after a positive result, and at most once per
        /// mMaintenanceInterval. Example: a file copied at t=0 has count 0, two suppressed echoes
        /// bring it to 2, and the first cleanup after t=10s removes it. An entry whose count never
        /// reaches 2 stays in the table.
        /// </summary>
        private void CleanupSyncedList()
        {
            DateTime now = DateTime.Now;
            TimeSpan ts = now.Subtract(this.mSyncedListMaintenanceLastTime);
            // Read before taking the lock, only to skip an empty table; the locked pass below does
            // the real work.
            int countList = this.mSyncedFiles.Count;
            if (ts > this.mMaintenanceInterval && countList > 0)
            {
                lock(this.mSyncedFiles)
                {
                    try
                    {
                        // Enumerate a clone so that entries can be removed from the live table
                        // during the walk.
                        Hashtable ht = (Hashtable)this.mSyncedFiles.Clone();

                        IDictionaryEnumerator en = ht.GetEnumerator();
                        while(en.MoveNext())
                        {
                            SyncedItem item = (SyncedItem)en.Value;
                            TimeSpan otherTs = now.Subtract(item.SyncedTime);
                            if (otherTs.TotalSeconds > this.FILEWATCH_INTERVAL && item.EventCounter >= 2)
                            {
                                string key = (String)en.Key;
                                this.mSyncedFiles.Remove(key);
                                DBG.VERBOSE(string.Format("Remove file from synced list: {0}",key));
                            }
                        }

                        // Clean up.
                        ht.Clear();
                    }
                    catch (Exception e)
                    {
                        DBG.ERROR("CleanupSyncedList: " + e.ToString());
                    }
                }

                // Updated even when the pass failed, so the next attempt waits another full
                // interval.
                this.mSyncedListMaintenanceLastTime = DateTime.Now;
            }
        }

        /// <summary>
        /// Returns true when the event should be synced now. A DELETE whose file still exists is
        /// dropped, and one whose file is gone is parked in the delete list for the timer. Any
        /// other event for a parked path cancels the pending delete and is not synced itself; all
        /// remaining events go ahead.
        /// </summary>
        private bool HandleDeleteMsg2(Message msg)
        {
            bool bOkToProcess = false;
            DBG.VERBOSE(string.Format("***** HandleDeleteMsg2: {0} - {1}",msg.Path,msg.Type));

            // Determine the driver type of the file being processed.
			MDriveType driveType = MDriveType.DRIVE_UNKNOWN;
			// Case-sensitive substring test against the rule's left base directory; any path that
			// does not contain it, including one under neither folder, is checked as a right-side
			// path.
			if (msg.Path.Contains(this.syncRule.LeftDir))
			{
				driveType = this.syncRule.LeftDriveType;
			}
			else
			{
				driveType = this.syncRule.RightDriveType;
			}

            if(msg.Type == Message.MessageTypes.DELETE)
            {
                //
                // double check if the file still exists.
                if (this.mStore.ExistsFile(msg.Path, driveType))
                {
                    bOkToProcess = false;
                }
                else
                {
                    // add to process list.
                    this.AddMsgToDeleteList(msg);
                }
            }
            else if(this.IsMsgInDeleteList(msg))
            {
                // remove from delete list and process it.
                RemoveMsgDeleteList(msg);
            }
            else
            {
                // Just process it.
                bOkToProcess = true;
                DBG.VERBOSE(string.Format("***** Not in Delete list: {0} - {1} - bOkToProcess={2}", msg.Path, msg.Type, bOkToProcess.ToString()));
            }

            return bOkToProcess;
        }

        /// <summary>
        /// Every delete-list access lowercases the path, so keys match regardless of case.
        /// </summary>
        private bool IsMsgInDeleteList(Message msg)
        {
            return this.mDeleleHashtable.Contains(msg.Path.ToLower());
        }

        private int DeleteListCount()
        {
            return this.mDeleleHashtable.Count;
        }

        private void AddMsgToDeleteList(Message msg)
        {
            // A second DELETE for a path that is already parked keeps the first DeleteMsg and does
            // not replace it.
            if(!this.IsMsgInDeleteList(msg))
            {
                DBG.VERBOSE(string.Format("***** Add into Delete List: {0} - {1}",msg.Path,msg.Type));
                DeleteMsg dm = new DeleteMsg(msg);
                this.mDeleleHashtable[msg.Path.ToLower()] = dm;
            }
        }

        /// <summary>
        /// Returns null when the path is not parked.
        /// </summary>
        private DeleteMsg GetDeleteMsgItem(Message msg)
        {
            if(IsMsgInDeleteList(msg))
            {
                return (DeleteMsg)this.mDeleleHashtable[msg.Path.ToLower()];
            }
            else
            {
                return null;
            }
        }

        private void RemoveMsgDeleteList(Message msg)
        {
            if(this.IsMsgInDeleteList(msg))
            {
                DBG.VERBOSE(string.Format("***** Remove from Delete List: {0}",msg.Path));
                this.mDeleleHashtable.Remove(msg.Path.ToLower());
            }
        }

        /// <summary>
        /// Swaps the drive letter of one side's directory, pushes the new base dir to the store,
        /// then records the job in the jim info. Example: left E:\Docs with 'F' becomes F:\Docs.
        /// Only the first character is replaced, so the directory must be non-null, non-empty and
        /// start with its drive letter.
        /// </summary>
        public override void SetJimFile(Guid jobId, SyncSide side, char driveLetter)
        {
            DBG.VERBOSE("Set JIM file");

            if (side == SyncSide.left)
            {
                this.mLeftDirectory = String.Concat(driveLetter.ToString(), mLeftDirectory.Substring(1));
                this.mStore.SetLeftBaseDir(this.mLeftDirectory);
            }
            else if (side == SyncSide.right)
            {
                this.mRightDirectory = String.Concat(driveLetter.ToString(), mRightDirectory.Substring(1));
                this.mStore.SetRightBaseDir(this.mRightDirectory);
            }

            this.mStore.UpdateJimFileInfo(jobId.ToString(), driveLetter.ToString(), side);
        }
		
        public override XMLSettings.Settings GetJimFileInfo(string jobId, char driveLetter)
        {
            return this.mStore.GetJimFileInfo(jobId, driveLetter.ToString());
        }

        /// <summary>
        /// Re-arms the delete timer after a Stop; the flag is set before Start so the tick's
        /// finally block keeps restarting it.
        /// </summary>
        public override void Start()
        {
            base.Start();
            mDeleteTimerEnabled = true;
            mDeleteTimer.Start();
        }

        public override void Init(ProviderInfo info)
        {
            base.Init(info);
        }

        /// <summary>
        /// Order matters: base.Config fills mConfig, which is read below; the directories are
        /// loaded before the store is connected because CreateFileStore uses them; the store must
        /// exist before the SyncRule reads its base dirs; and the snapshot is opened before the
        /// SyncPair, which receives it.
        /// </summary>
        public override void Config(Hashtable settings)
        {
            base.Config(settings);
            // Reloads both directories from the processing rules even if they were already set,
            // replacing any earlier UNC substitution.
            GetSyncLeftRightDirs();
			
            if (this.mConfig.ContainsKey(FileCopySyncProvider.ConfigUseProxyFileStore))
            {
                this.mUseUserProxyFileStore = Convert.ToBoolean(this.mConfig[FileCopySyncProvider.ConfigUseProxyFileStore]);
            }
            // A missing UNC key resets the field to null, so reconfiguring drops an earlier
            // fallback.
            if (this.mConfig.ContainsKey("UNCLeftDirectory"))
            {
                this.mUNCLeftDirectory = (string)this.mConfig["UNCLeftDirectory"];
            }
            else
            {
                this.mUNCLeftDirectory = null;
            }
            if (this.mConfig.ContainsKey("UNCRightDirectory"))
            {
                this.mUNCRightDirectory = (string)this.mConfig["UNCRightDirectory"];
            }
            else
            {
                this.mUNCRightDirectory = null;
            }

            // If the normal connect fails, one UNC retry may replace mStore and the directory
            // fields before the SyncRule below copies the store's base dirs.
            this.EnsureStoreConnected();

            if (!this.IsConnected())
            {
                this.ReconnectUsingUNCPath();
            }

            this.syncRule = new SyncRule();
            this.syncRule.FileStore = this.mStore;
            this.syncRule.AppDataPath = this.mProviderConfigDir;
            this.syncRule.InstanceID = this.mInstanceID;
            // Taken from the store rather than from mLeftDirectory and mRightDirectory.
            this.syncRule.LeftDir = this.mStore.GetLeftBaseDir();
            this.syncRule.RightDir = this.mStore.GetRightBaseDir();
			
			// Copied from the properties as they stand now; the values are enums, so later changes
			// to the properties do not reach this rule.
			this.syncRule.LeftDriveType = LeftDriveType;
			this.syncRule.RightDriveType = RightDriveType;

            // Opens or recreates the SQLite snapshot DB that backs GetBackedUpCount and
            // GetUsedSpace.
            this.SetSnapshotDB(this.mInstanceID);

            // The four delegates turn SyncPair progress into FileCopySyncEventArgs notifications;
            // CompletedCallback also feeds the just-synced table.
            this.syncPair = new SyncPair(this.syncRule, 
                                         this.mStore,
                                         this.mSnapshot,
                                         new SyncPair.StartDelegate(StartCallback),
                                         new SyncPair.ProgressDelegate(ProgressCallback),
                                         new SyncPair.FullSyncCompletionDelegate(FullSyncCompletedCallback),
                                         new SyncPair.CompletionDelegate(CompletedCallback));
        }

        /// <summary>
        /// Plain pass-throughs to the base class.
        /// </summary>
        public override bool NeedsMaintenance()
        {
            return base.NeedsMaintenance();
        }

        public override Hashtable GetConfig()
        {
            return base.GetConfig();
        }

        public override void StoreMetaData(string name, Stream val)
        {
            base.StoreMetaData(name, val);
        }

        public override void DoMaintenance()
        {
            base.DoMaintenance();
        }

        public override ProviderInfo GetInfo()
        {
            return base.GetInfo();
        }     

        /// <summary>
        /// Clears the flag first so a tick that is already running does not restart the timer in
        /// its finally block; the SyncPair is cancelled after the base stop.
        /// </summary>
        public override void Stop(int waitTime)
        {
            mDeleteTimerEnabled = false;
            mDeleteTimer.Stop();
            base.Stop(waitTime);
            if(this.syncPair != null)
            {
                this.syncPair.Cancel();
            }
        }

        public override Stream GetMetaData(string name)
        {
            return base.GetMetaData(name);
        }

        /// <summary>
        /// With connectIfNecessary true the check always runs (Connect, then both destinations) and
        /// the 10-second cache restarts. With false, the cached value is returned until mNextCheck,
        /// and then the same check runs. Example: a forced check at t=0 returns true, and unforced
        /// calls until t=10s return true without touching the store.
        /// </summary>
        public override bool ReadyToProcess(bool connectIfNecessary)
        {
            try
            {
                lock (this)
                {
                    if (connectIfNecessary)
                    {
                        // Reset first, so an exception during the checks leaves the cache at
                        // false.
                        this.mLastReadyValue = false;
                        // Short-circuit order: a failed Connect skips both destination checks, and
                        // a bad left side skips the right.
                        if (this.Connect() && ValidStoreDestination(this.mInstanceID, this.mLeftDirectory, SyncSide.left, this.mUNCLeftDirectory)
                            && ValidStoreDestination(this.mInstanceID, this.mRightDirectory, SyncSide.right, this.mUNCRightDirectory))
                        {
                            this.mLastReadyValue = true;
                        }
                        DateTime now = DateTime.Now;
                        this.mNextCheck = now.Add(new TimeSpan(CHECK_INTERVAL_IN_TICKS));
                    }
                    else
                    {
                        DateTime now = DateTime.Now;
                        if (now.Ticks < this.mNextCheck.Ticks)
                        {
                            return this.mLastReadyValue;
                        }
                        this.mNextCheck = now.Add(new TimeSpan(CHECK_INTERVAL_IN_TICKS));
                        this.mLastReadyValue = false;
                        if (this.Connect() && ValidStoreDestination(this.mInstanceID, this.mLeftDirectory, SyncSide.left, this.mUNCLeftDirectory) && ValidStoreDestination(this.mInstanceID, this.mRightDirectory, SyncSide.right, this.mUNCRightDirectory))
                        {
                            this.mLastReadyValue = true;
                        }
                    }

                    // Cleanup of the just-synced table runs only after a successful check.
                    if (mLastReadyValue)
                    {
                        this.CleanupSyncedList();
                    }

                    return this.mLastReadyValue;
                }
            }
            catch (SocketException sckex)
            {
                DBG.WARNING(sckex.ToString());
                this.mStore = null;
                this.mLastReadyValue = false;
                return this.mLastReadyValue;
            }
            catch (RemotingException re)
            {
                DBG.VERBOSE(re.ToString());
                this.mStore = null;
                this.mLastReadyValue = false;
                return this.mLastReadyValue;
            }
            catch (ObjectDisposedException ode)
            {
                DBG.VERBOSE(ode.ToString());
                this.mStore = null;
                this.mLastReadyValue = false;
                return this.mLastReadyValue;
            }
            catch (PasswordException pe)
            {
                DBG.WARNING(pe.ToString());
                throw new UserInterventionRequiredException(ResultCode.UNDEFINED_ERROR, pe.Message, pe);
            }
            catch (Exception e)
            {
                DBG.ERROR(e.ToString());
                this.mLastReadyValue = false;
                return this.mLastReadyValue;
            }
        }

        /// <summary>
        /// Same caching and check schedule as ReadyToProcess, with its own timer and a richer
        /// result: both sides valid gives JOB_READY, only the left failing gives
        /// JOB_NEED_MOUNT_LEFT_DRIVE, only the right failing gives JOB_NEED_MOUNT_RIGHT_DRIVE, both
        /// failing gives JOB_NOT_READY, and a failed Connect gives JOB_CONNECTION_FAILED.
        /// </summary>
        public override StatusCode ReadyToSyncProcess(bool connectIfNecessary)
        {
            bool leftStatus, rightStatus;

            try
            {
                lock (this)
                {
                    if (connectIfNecessary)
                    {
                        this.mLastReadyStatus = StatusCode.JOB_NOT_READY;
                        if (this.Connect())
                        {
                            // Both sides are checked even if the left fails, so the status can
                            // name which drive is missing.
                            leftStatus = ValidStoreDestination(this.mInstanceID, 
                                                this.mLeftDirectory, 
                                                SyncSide.left,
								        		this.mUNCLeftDirectory);
                            rightStatus = ValidStoreDestination(this.mInstanceID, 
                                                this.mRightDirectory,
                                                SyncSide.right,
								        		this.mUNCRightDirectory);
                            if (leftStatus && rightStatus)
                            {
                                this.mLastReadyStatus = StatusCode.JOB_READY;
                            }
                            else if (!leftStatus && rightStatus)
                            {
                                this.mLastReadyStatus = StatusCode.JOB_NEED_MOUNT_LEFT_DRIVE;
                            }
                            else if (leftStatus && !rightStatus)
                            {
                                this.mLastReadyStatus = StatusCode.JOB_NEED_MOUNT_RIGHT_DRIVE;
                            }
                            else
                            {
                                this.mLastReadyStatus = StatusCode.JOB_NOT_READY;
                            }
                        }
                        else
                        {
                            this.mLastReadyStatus = StatusCode.JOB_CONNECTION_FAILED;
                        }

                        DateTime now = DateTime.Now;
                        this.mNextSyncCheck = now.Add(new TimeSpan(CHECK_INTERVAL_IN_TICKS));
                    }
                    else
                    {
                        DateTime now = DateTime.Now;
                        if (now.Ticks < this.mNextSyncCheck.Ticks)
                        {
                            return this.mLastReadyStatus;
                        }
                        this.mNextSyncCheck = now.Add(new TimeSpan(CHECK_INTERVAL_IN_TICKS));
                        this.mLastReadyStatus = StatusCode.JOB_NOT_READY;
                        if (this.Connect())
                        {
                            leftStatus = ValidStoreDestination(this.mInstanceID, 
                                                this.mLeftDirectory, 
                                                SyncSide.left,
                                                this.mUNCLeftDirectory);
                            rightStatus = ValidStoreDestination(this.mInstanceID, 
                                                this.mRightDirectory, 
                                                SyncSide.right,
                                                this.mUNCRightDirectory);
                            if (leftStatus && rightStatus)
                            {
                                this.mLastReadyStatus = StatusCode.JOB_READY;
                            }
                            else if (!leftStatus && rightStatus)
                            {
                                this.mLastReadyStatus = StatusCode.JOB_NEED_MOUNT_LEFT_DRIVE;
                            }
                            else if (leftStatus && !rightStatus)
                            {
                                this.mLastReadyStatus = StatusCode.JOB_NEED_MOUNT_RIGHT_DRIVE;
                            }
                            else
                            {
                                this.mLastReadyStatus = StatusCode.JOB_NOT_READY;
                            }
                        }
                        else
                        {
                            this.mLastReadyStatus = StatusCode.JOB_CONNECTION_FAILED;
                        }
                    }

                    if (this.mLastReadyStatus == StatusCode.JOB_READY)
                    {
                        this.CleanupSyncedList();
                    }

                    return this.mLastReadyStatus;
                }
            }
            catch (SocketException sckex)
            {
                DBG.WARNING(sckex.ToString());
                this.mStore = null;
                this.mLastReadyStatus = StatusCode.JOB_NEED_MOUNT_RIGHT_DRIVE;
                return this.mLastReadyStatus;
            }
            catch (RemotingException re)
            {
                DBG.VERBOSE(re.ToString());
                this.mStore = null;
                this.mLastReadyStatus = StatusCode.JOB_NEED_MOUNT_RIGHT_DRIVE;
                return this.mLastReadyStatus;
            }
            catch (ObjectDisposedException ode)
            {
                DBG.VERBOSE(ode.ToString());
                this.mStore = null;
                this.mLastReadyStatus = StatusCode.JOB_NEED_MOUNT_RIGHT_DRIVE;
                return this.mLastReadyStatus;
            }
            catch (PasswordException pe)
            {
                DBG.WARNING(pe.ToString());
                throw new UserInterventionRequiredException(ResultCode.UNDEFINED_ERROR, pe.Message, pe);
            }
            catch (Exception e)
            {
                DBG.ERROR(e.ToString());
                this.mLastReadyStatus = StatusCode.JOB_NEED_MOUNT_RIGHT_DRIVE;
                return this.mLastReadyStatus;
            }
        }

        /// <summary>
        /// True only if both sides' temp folders are gone or were never there; the right side is
        /// still attempted when the left side fails.
        /// </summary>
        public override bool DeleteTempDirectories()
        {
            bool leftStatus = DeleteSyncTempDirectory(this.mLeftDirectory);
            bool rightStatus = DeleteSyncTempDirectory(this.mRightDirectory);
            if ((leftStatus == true) && (rightStatus == true))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Removes &lt;volume root&gt;\_Gartelix\temp\&lt;instance id&gt; on the volume that holds
        /// destDirectory; for example, D:\Data\Sync gives D:\_Gartelix\temp\&lt;id&gt;. Null or
        /// empty input and a missing folder both count as success.
        /// </summary>
        private bool DeleteSyncTempDirectory(string destDirectory)
        {
            string destDir = null;
            string filePath = null;
            string driveTempPath = null;
            string instanceTempPath = null;

            if (destDirectory == null)
            {
                return true;
            }
            if (destDirectory == string.Empty)
            {
                return true;
            }

            try
            {
                // instanceTempPath looks like <root>\_Gartelix\temp\<instanceid>
                destDir = Directory.GetDirectoryRoot(destDirectory);
                // A drive root such as C:\ already ends in a backslash, but a UNC share root does
                // not, so one is added.
                if (!destDir.EndsWith("\\"))
                {
                    destDir += "\\";
                }
                driveTempPath = string.Format("{0}_Gartelix\\temp", destDir);
                instanceTempPath = string.Format("{0}\\{1}", driveTempPath, this.mInstanceID.Trim());
                if (!Directory.Exists(instanceTempPath))
                {
                    // Everything fine if no temp directory
                    return true;
                }

                DirectoryInfo dirInfo = new DirectoryInfo(instanceTempPath);
                FileInfo[] fileInfos = dirInfo.GetFiles();
                // Only top-level files are deleted; Directory.Delete below is not recursive, so a
                // subfolder makes it throw and the method return false.
                foreach (FileInfo fileInfo in fileInfos)
                {
                    filePath = fileInfo.FullName;
                    if (fileInfo.Exists == true)
                    {
                        File.Delete(filePath);
                    }
                }

                Directory.Delete(instanceTempPath);
            }
            catch (Exception e)
            {
                DBG.ERROR("### FileCopySyncProvider::DeleteSyncTempDirectory() - Failed to delete temp directory " + instanceTempPath + " Error: " + e.Message);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Uses the branding image first and falls back to the embedded folder icon;
        /// GetManifestResourceStream returns null when that resource is absent, so null is
        /// possible.
        /// </summary>
        public override Stream GetImageStream()
        {
            Branding branding = Galvilix.Utility.Branding.Instance;
            Stream retStream = branding.GetImageStream(Branding.ImageType.GartelixProvider24);
            if (retStream == null)
            {
                Assembly asm = Assembly.GetExecutingAssembly();
					
                retStream = asm.GetManifestResourceStream("Gartelix.Server.Providers.folder-48x48.png");
            }

            return retStream;
        }

        public override void Flush()
        {
            base.Flush();
        }

        public override bool Connect()
        {
            return base.Connect();
        }

        /// <summary>
        /// mSnapshot is set in Config; the count is narrowed to int.
        /// </summary>
        public override int GetBackedUpCount()
        {
            return (int)this.mSnapshot.GetCount();
        }

        public override ulong GetUsedSpace()
        {
            return (ulong)this.mSnapshot.TotalFileSize;
        }

        #endregion

        /// <summary>
        /// Builds the store for the current mLeftDirectory and mRightDirectory, either through the
        /// IPC proxy factory (an error there is logged and rethrown) or in process. A
        /// SocketException from GetFileStore is logged and null is returned, so every caller must
        /// handle a missing store.
        /// </summary>
        protected override IFileStoreSync CreateFileStore()
        {
            FSFileStoreSyncFactory storeFactory = null;
			
            FSFileStoreSync fileSync = null;

            if(this.mUseUserProxyFileStore)
            {
                // Use the user's IPC proxy.
                try
                {
                    // Activator.GetObject does not contact the server; the proxy first connects on
                    // the GetFileStore call below.
                    storeFactory = (FSFileStoreSyncFactory)Activator.GetObject(typeof(FSFileStoreSyncFactory), "ipc://EvriMex_FSSyncProxy/EvriMex_FSFileStoreSyncFactory");
                }
                catch (Exception e)
                {
                    DBG.ERROR("CreateFileStore: " + e.ToString());
                    throw;
                }
            }
            else
            {
                // Create the file store locally.
                storeFactory = new FSFileStoreSyncFactory();
            }
			
            if(storeFactory != null)
            {
                try
                {
                    fileSync = storeFactory.GetFileStore(this.mLeftDirectory, this.mRightDirectory, this.mInstanceID);
                }
                catch(SocketException)
                {
                    DBG.VERBOSE("User Proxy not available to access " + this.mLeftDirectory + " " + this.mRightDirectory);
                }
            }
			
            return fileSync;
        }

        /// <summary>
        /// Reports that a single-file copy started; the empty string fills the message argument.
        /// </summary>
        private void StartCallback(string fileToBackup)
        {
            FileCopySyncEventArgs fcsea =
					new FileCopySyncEventArgs(FileCopySyncInfo.FCS_SyncTypes.FCS_UNIDIRECTIONAL,
											  FileCopySyncInfo.FCS_EventTypes.FCS_UNKNOWN,
											  fileToBackup,
											  ResultCode.NONE,
											  string.Empty);

            DoNotify(fcsea);
        }

        /// <summary>
        /// Forwards the SyncPair's percentage unchanged as an FCS_PROGRESS event.
        /// </summary>
        private void ProgressCallback(string fileToBackup, int percentage)
        {
            FileCopySyncEventArgs fcsea =
					new FileCopySyncEventArgs(FileCopySyncInfo.FCS_SyncTypes.FCS_UNIDIRECTIONAL,
											  FileCopySyncInfo.FCS_EventTypes.FCS_PROGRESS,
											  fileToBackup,
											  ResultCode.NONE,
											  percentage);
			
			
            DoNotify(fcsea);
        }

        private void CompletedCallback(string fileToBackup, ResultCode result)
        {
            // The file is recorded in the just-synced table before listeners are notified, so the
            // entry already exists when they run.
            FileCopySyncEventArgs fcsea =
					new FileCopySyncEventArgs(FileCopySyncInfo.FCS_SyncTypes.FCS_UNIDIRECTIONAL,
											  FileCopySyncInfo.FCS_EventTypes.FCS_COMPLETE,
											  fileToBackup,
											  result,
											  string.Empty);

            // Add to the just synced hashtable. This is to eliminate the
            // edge-case where GARTELIX keeps receiving messages from the NTLog's (NTFS) or
            // from other provider's message because we change the file.
            this.AddSyncedFileHT(fileToBackup);
		
            DoNotify(fcsea);
        }

        /* Callback function for Verification - Note that when bVerify is false, result  */
        /* could be various result codes indicating the number of files that were either */
        /* synced to left/right, removed in either left or right.                        */
		private void FullSyncCompletedCallback(SyncPairStats stats, ResultCode result)
        {
            // stats is forwarded so listeners receive the counts from the full pass.
            FileCopySyncEventArgs fcsea =
					new FileCopySyncEventArgs(FileCopySyncInfo.FCS_SyncTypes.FCS_FULL,
											  FileCopySyncInfo.FCS_EventTypes.FCS_COMPLETE,
											  result,
                                              stats);

            DoNotify(fcsea);
        }


        /// <summary>
        /// Get the Left and Right paths defined in the instance of the process rules
        /// </summary>
        private void GetSyncLeftRightDirs()
        {

            // Only rules for this instance are read. The row whose ID equals the first constant
            // sets the left directory, and the row equal to the second sets the right. A field
            // with no matching row keeps its previous value; other rows are logged and skipped.
            ProcessingRules rules = Galvilix.EvriMex.ProcessingRulesHelper.FilterByProviderID(Galvilix.EvriMex.ProcessingRulesManager.Instance.Rules, this.mInstanceID, true);
			
            foreach (ProcessingRules.ProcessingRuleRow pr in rules.ProcessingRule)
            {
                // Exact, case-sensitive comparison of the row ID.
                if (string.Compare(pr.ID, "469CBA5B-2410-4582-8E72-CBAC8269483E") == 0)
                {
                    this.mLeftDirectory = Galvilix.EvriMex.ProcessingRulesHelper.GetLiteralPathForRow(pr);
                }
                else if (string.Compare(pr.ID, "8149A463-37C3-40A0-9A97-4C0803913CAC") == 0)
                {
                    this.mRightDirectory = Galvilix.EvriMex.ProcessingRulesHelper.GetLiteralPathForRow(pr);
                }
                else
                {
                    DBG.ERROR("Unknown rule: " + pr.ID.ToString());
                    continue;
                }
            }
        }
		
        /// <summary>
        /// Same rule scan, but each matching row's literal path, with every backslash removed, must
        /// parse as MDriveType; otherwise Enum.Parse throws ArgumentException.
        /// </summary>
        private void GetSyncLeftRightDriveTypes()
        {
            string leftDrive = string.Empty;
            string rightDrive = string.Empty;

            ProcessingRules rules = Galvilix.EvriMex.ProcessingRulesHelper.FilterByProviderID(Galvilix.EvriMex.ProcessingRulesManager.Instance.Rules, this.mInstanceID, true);
			
            foreach (ProcessingRules.ProcessingRuleRow pr in rules.ProcessingRule)
            {
                if (string.Compare(pr.ID, "469CBA5B-2410-4582-8E72-CBAC8269483E") == 0)
                {
                    leftDrive = Galvilix.EvriMex.ProcessingRulesHelper.GetLiteralPathForRow(pr);
					leftDrive = leftDrive.Replace("\\","");
					this.mLeftDriveType = (MDriveType)Enum.Parse(typeof(MDriveType), leftDrive);
                }
                else if (string.Compare(pr.ID, "8149A463-37C3-40A0-9A97-4C0803913CAC") == 0)
                {
                    rightDrive = Galvilix.EvriMex.ProcessingRulesHelper.GetLiteralPathForRow(pr);
					rightDrive = rightDrive.Replace("\\","");
					this.mRightDriveType = (MDriveType)Enum.Parse(typeof(MDriveType), rightDrive);
                }
                else
                {
                    DBG.ERROR("Unknown rule: " + pr.ID.ToString());
                    continue;
                }
            }
			
			leftDrive = string.Empty;
			rightDrive = string.Empty;
		}
		
        /// <summary>
        /// Static, so it works from saved settings without a provider instance. It reads
        /// ProviderSettings/dest; if that path's root directory is missing it reports DISCONNECTED
        /// with zero sizes, otherwise CONNECTED with free space, and used space as capacity minus
        /// free. Example: capacity 500 GB and free 120 GB give used 380 GB.
        /// </summary>
        public static SpaceInfo GetSpaceInformation(Settings config)
        {
            string left = (string)config.GetSettingStr("ProviderSettings", "dest", string.Empty);

            // Get the root of the left folder
            string leftRoot = Path.GetPathRoot(left);

            // Check to see if the drive is accessible
            if (!Directory.Exists(leftRoot))
            {
                return new SpaceInfo(ProviderDestinationStatus.DISCONNECTED, false, 0, 0, (byte)0);
            }

            MDriveInfo info = new MDriveInfo(leftRoot);
			
            return new SpaceInfo(ProviderDestinationStatus.CONNECTED, true, (ulong)info.FreeSpace, (ulong)(info.Capacity - info.FreeSpace), (byte)0);
        }

        /// <summary>
        /// Virtual pass-through to the store; SetJimFile calls the store directly instead of this
        /// method.
        /// </summary>
        protected virtual void UpdateJimFileInfo(string instanceID, 
                                                 string rootDir, 
                                                 SyncSide side)
        {
            mStore.UpdateJimFileInfo(instanceID, rootDir, side);
        }

        /// <summary>
        /// Never throws: a failed connect becomes a NotReadyException that is caught right here,
        /// and any error is logged and turned into false.
        /// </summary>
        protected virtual bool ValidStoreDestination(string instanceID, 
                                                     string rootDir,
                                                     SyncSide side, 
                                                     string rootDirUNC)
        {
            bool bValid = false;

            try
            {	
                // Set on the calling thread (timer, ready check or caller) so the resource lookup
                // below uses the configured culture.
                Thread.CurrentThread.CurrentUICulture = this.ci;
                if (!EnsureStoreConnected())
                {
                    throw new NotReadyException(this.resources.GetString("ConnectionFailed.Text"));
                }

                bValid = mStore.ValidStoreDestination(instanceID, rootDir, side, rootDirUNC);
            }
            catch (Exception exp)
            {
                if(rootDir != null)
                {
                    DBG.VERBOSE(string.Format("FileCopySyncProvider::ValidStoreDestination: File path - {0}. Error - {1}", rootDir.ToString(), exp.ToString()));
                }
                else
                {
                    DBG.VERBOSE(string.Format("FileCopySyncProvider::ValidStoreDestination: File path - null. Error - {0}", exp.ToString()));
                }
                bValid = false;
            }

            return bValid;
        }

        /// <summary>
        /// Writes the left side, then the right; the || short-circuits, so the right side is not
        /// written when the left fails. Either failure becomes a plain Exception.
        /// </summary>
        public static void CommitConfiguration(Hashtable config)
        {
            if(!CommitLeftConfig(config) || !CommitRightConfig(config))
            {
                throw new Exception("Error: Unable to commit the configuration");
            }
        }

        /// <summary>
        /// Reads InstanceID and LeftFolder from config; any failure, including a missing key that
        /// leaves the folder null, is logged and returns false.
        /// </summary>
        private static bool CommitLeftConfig(Hashtable config)
        {
            bool bSuccess = true;
            try
            {
                string instanceID = (string)config["InstanceID"];
                string leftFolder = (string)config["LeftFolder"];
                string drive = Directory.GetDirectoryRoot(leftFolder);
                // Each volume gets a hidden "_Gartelix\AutoSync" folder holding a <instance
                // id>.jim settings file. The parent folder is hidden only when AutoSync is first
                // created.
                string basedir = Path.Combine(Path.Combine(drive, "_Gartelix"), "AutoSync");

                DirectoryInfo basedirInfo = new DirectoryInfo(basedir);
                if(!basedirInfo.Exists)
                {
                    IOPermissions.CreateDirectory(basedirInfo.FullName,FileSystemRights.FullControl);
                    HideDirectory(Path.Combine(drive,"_Gartelix"));
                }
				// Runs even when AutoSync already existed, so a missing RecycleBin is recreated.
				CreateRecycleBin(drive);
                // Example: LeftFolder E:\Photos for instance X gives E:\_Gartelix\AutoSync\X.jim,
                // with the value stored as E:\Photos\.
                string jimPath = String.Format("{0}\\{1}.jim", basedir, instanceID);

                // Make sure the folder ends with a backslash.
                if (!leftFolder.EndsWith("\\"))
                {
                    leftFolder += "\\";
                }

                // Left and right folders on the same volume use the same .jim path, each writing
                // its own section.
                XMLSettings.Settings jim = new XMLSettings.Settings("", jimPath);
                jim.SaveSettingStr("LeftSection", "LeftFolder", leftFolder);
            }
            catch (Exception e)
            {
                DBG.ERROR(e.ToString());
                bSuccess = false;
            }
		
            return bSuccess;
        }
		
        /// <summary>
        /// Mirror of CommitLeftConfig for RightFolder, writing to RightSection.
        /// </summary>
        private static bool CommitRightConfig(Hashtable config)
        {
            bool bSuccess = true;

            try
            {
                string instanceID = (string)config["InstanceID"];
                string rightFolder = (string)config["RightFolder"];
                string drive = Directory.GetDirectoryRoot(rightFolder);
                string basedir = Path.Combine(Path.Combine(drive, "_Gartelix"), "AutoSync");

                DirectoryInfo basedirInfo = new DirectoryInfo(basedir);
                if(!basedirInfo.Exists)
                {
                    IOPermissions.CreateDirectory(basedirInfo.FullName,FileSystemRights.FullControl);
                    HideDirectory(Path.Combine(drive,"_Gartelix"));
                }
                CreateRecycleBin(drive);
                string jimPath = String.Format("{0}\\{1}.jim", basedir, instanceID);

                // Make sure the folder ends with a backslash.
                if (!rightFolder.EndsWith("\\"))
                {
                    rightFolder += "\\";
                }

                XMLSettings.Settings jim = new XMLSettings.Settings("", jimPath);
                jim.SaveSettingStr("RightSection", "RightFolder", rightFolder);
            }
            catch (Exception e)
            {
                DBG.ERROR(e.ToString());
                bSuccess = false;
            }
            
            return bSuccess;
        }

        /// <summary>
        /// Create the recycle-bin directory in the specified volume.
        /// </summary>
        /// <param name="drive">The volume or drive to create the recycle bin</param>
        private static void CreateRecycleBin(string drive)
        {
            // An existing bin is left as it is, attributes included; only a newly created one is
            // hidden.
            string gartelixPath = Path.Combine(drive, "_Gartelix");

            // Check to see if we need to create the recycle bin
            string recycleBinPath = Path.Combine(gartelixPath, "RecycleBin");

            DirectoryInfo recycleBin = new DirectoryInfo(recycleBinPath);
            if (!recycleBin.Exists)
            {
                IOPermissions.CreateDirectory(recycleBin.FullName, FileSystemRights.FullControl);
                HideDirectory(recycleBinPath);
            }
        }

        ////////////////////////////////////////////////////////////////
        //
        // Function: HideDirectory
        // 
        //  Hides a directory
        //
        // Parameters:
        //  path - path of the directory to hide
        //
        /////////////////////////////////////////////////////////////////
        private static void HideDirectory(string path)
        {
            // The OR keeps every existing attribute and only adds Hidden.
            FileAttributes fa = LongPathDirectory.GetAttributes(path);

            LongPathDirectory.SetAttributes(path, fa | FileAttributes.Hidden);
        }

        /// <summary>
        /// Thin wrapper around Connect, used by Config and ValidStoreDestination.
        /// </summary>
        protected bool EnsureStoreConnected()
        {
            return this.Connect();
        }

        /// <summary>
        /// Retries with the configured UNC paths. For each side that has one, the local path is
        /// replaced when it differs (ignoring case) and is not already UNC; the old store is
        /// disposed, and a new one is built from the updated fields and connected. If the SyncPair
        /// exists, its rule gets the new base dirs and it takes the new store. With no UNC path on
        /// either side nothing changes and false is returned.
        /// </summary>
        private bool ReconnectUsingUNCPath()
        {
            bool bConnected = false;

            DBG.VERBOSE("FileCopySyncProvider::ReconnectUsingUNCPath() - Entering...");

            // Need to retry connection using UNC path
            if (this.mUNCLeftDirectory != null && this.mUNCRightDirectory != null)
            {
                // A side already on a UNC path keeps it, even if it differs from the configured
                // one.
                if (string.Compare(this.mLeftDirectory, this.mUNCLeftDirectory, true) != 0 && (NetHelper.IsUNC(this.mLeftDirectory) == false))
                {
                    DBG.INFO(string.Format("FileCopySyncProvider::ReconnectUsingUNCPath() - Set LeftDirectory to use UNC path - from \"{0}\" to \"{1}\"", mLeftDirectory, mUNCLeftDirectory));
                    this.mLeftDirectory = this.mUNCLeftDirectory;
                }
                if (string.Compare(this.mRightDirectory, this.mUNCRightDirectory, true) != 0 && (NetHelper.IsUNC(this.mRightDirectory) == false))
                {
                    DBG.INFO(string.Format("FileCopySyncProvider::ReconnectUsingUNCPath() - Set RightDirectory to use UNC path - from \"{0}\" to \"{1}\"", mRightDirectory, mUNCRightDirectory));
                    this.mRightDirectory = this.mUNCRightDirectory;
                }
                if (this.mStore != null)
                {
                    // The store is rebuilt even when no path changed above.
                    this.mStore.Dispose();
                }
                this.mStore = null;
                // CreateFileStore may return null; then bConnected stays false and the SyncPair
                // keeps its old store.
                this.mStore = this.CreateFileStore();
                DBG.INFO(string.Format("FileCopySyncProvider::ReconnectUsingUNCPath() - CreateFileStore with new path: LeftDirectory - \"{0}\"  RightDirectory - \"{1}\"", mLeftDirectory, mRightDirectory));

                if (this.mStore != null)
                {
                    bConnected = this.mStore.Connect();

                    // During Config the SyncPair does not exist yet; Config builds the SyncRule
                    // from the new store afterwards.
                    if (this.syncPair != null && this.syncRule != null)
                    {
                        this.syncRule.LeftDir = this.mStore.GetLeftBaseDir();
                        this.syncRule.RightDir = this.mStore.GetRightBaseDir();

                        this.syncPair.UseNewSyncRuleAndFileStore(this.syncRule, this.mStore);
                    }
                }
            }
            else if (this.mUNCLeftDirectory != null && this.mUNCRightDirectory == null)
            {
                if (string.Compare(this.mLeftDirectory, this.mUNCLeftDirectory, true) != 0 && (NetHelper.IsUNC(this.mLeftDirectory) == false))
                {
                    DBG.INFO(string.Format("FileCopySyncProvider::ReconnectUsingUNCPath() - Set LeftDirectory to use UNC path - from \"{0}\" to \"{1}\"", mLeftDirectory, mUNCLeftDirectory));
                    this.mLeftDirectory = this.mUNCLeftDirectory;
                }
                if (this.mStore != null)
                {
                    this.mStore.Dispose();
                }
                this.mStore = null;
                this.mStore = this.CreateFileStore();
                DBG.INFO("FileCopySyncProvider::ReconnectUsingUNCPath() - CreateFileStore with new LeftDirectory path - " + mLeftDirectory);

                if (this.mStore != null)
                {
                    bConnected = this.mStore.Connect();

                    if (this.syncPair != null && this.syncRule != null)
                    {
                        this.syncRule.LeftDir = this.mStore.GetLeftBaseDir();
                        this.syncRule.RightDir = this.mStore.GetRightBaseDir();

                        this.syncPair.UseNewSyncRuleAndFileStore(this.syncRule, this.mStore);
                    }
                }
            }
            else if (this.mUNCLeftDirectory == null && this.mUNCRightDirectory != null)
            {
                if (string.Compare(this.mRightDirectory, this.mUNCRightDirectory, true) != 0 && (NetHelper.IsUNC(this.mRightDirectory) == false))
                {
                    DBG.INFO(string.Format("FileCopySyncProvider::ReconnectUsingUNCPath() - Set RightDirectory to use UNC path - from \"{0}\" to \"{1}\"", mRightDirectory, mUNCRightDirectory));
                    this.mRightDirectory = this.mUNCRightDirectory;
                }
                if (this.mStore != null)
                {
                    this.mStore.Dispose();
                }
                this.mStore = null;
                this.mStore = this.CreateFileStore();
                DBG.INFO("FileCopySyncProvider::ReconnectUsingUNCPath() - CreateFileStore with new RightDirectory path - " + mRightDirectory);

                if (this.mStore != null)
                {
                    bConnected = this.mStore.Connect();

                    if (this.syncPair != null && this.syncRule != null)
                    {
                        this.syncRule.LeftDir = this.mStore.GetLeftBaseDir();
                        this.syncRule.RightDir = this.mStore.GetRightBaseDir();

                        this.syncPair.UseNewSyncRuleAndFileStore(this.syncRule, this.mStore);
                    }
                }
            }

            return bConnected;
        }

        /// <summary>
        /// The snapshot file is &lt;GetSnapshotDBPath(id)&gt;\&lt;id&gt;-snapshot.db3. If opening
        /// it throws SQLiteException, the file is deleted and a new SyncSnapshot is opened once
        /// more at the same path; a second failure propagates to Config.
        /// </summary>
        public void SetSnapshotDB(string instanceID)
        {
            string snapshotFilename = instanceID + "-snapshot.db3";
            string snapshotDBPath = SyncUtilities.GetSnapshotDBPath(instanceID);
            // A trailing backslash is added when the folder lacks one, so the file name is not
            // glued onto the last folder name.
            if (!snapshotDBPath.EndsWith("\\"))
            {
                snapshotDBPath += "\\";
            }
            snapshotDBPath += snapshotFilename;
            try
            {
                this.mSnapshot = new SyncSnapshot(snapshotDBPath);
            }
            catch (SQLiteException sqlex)
            {
                DBG.ERROR("SetSnapshotDB: unable to snapshot.");
                DBG.ERROR(sqlex.ToString());
                File.Delete(snapshotDBPath);
                this.mSnapshot = new SyncSnapshot(snapshotDBPath);
            }
        }
    }	
}

/*
 * Keeps a local left folder and a remote right folder in step through a store object and a
 * SyncPair, as a subclass of FTPSyncProvider. Config reads both folders and their drive types from
 * the processing rules, connects the store, and builds the SyncRule, the snapshot database and the
 * SyncPair, whose callbacks become FileCopySyncEventArgs notifications. Work arrives in three
 * ways: HandleChangeEvent handles single change messages, Sync runs full passes, and two timers
 * run in the background, one draining queued deletes every 5 seconds and one reading sync mark
 * files to decide whether a full pass is due. Every copying path locks on syncPair and sets
 * bIsSyncRunning, so only one copy runs at a time, and those paths need Config to have built
 * syncPair. Sync marks are written before and after each copy. Recently copied paths are
 * remembered so that the change events a copy causes itself are dropped.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Resources;
using System.Globalization;
using System.Reflection;
using System.Text;
using System.Configuration;
using System.Collections;
using System.Runtime.Remoting.Lifetime;
using System.Security.Principal;
using System.Threading;
using System.Data;
using System.Timers;
using Galvilix.Utility;
using Galvilix.EvriMex;
using Galvilix.EvriMex.Utility;
using Galvilix.EvriMex.Providers;
using Galvilix.EvriMex.MessageQueue;
using Galvilix.EvriMex.DataAccess;


namespace Gartelix.Server.Providers
{
    // Generic file copy sync from the left hard drive to a remote FTP server
    public class ObraNix:FTPSyncProvider
    {
        /// <summary>
        /// One entry of mSyncedFiles: when a path was last copied by this provider and how many
        /// later events touched it. CleanupSyncedList drops an entry only once EventCounter reaches
        /// 2 and the copy is older than FILEWATCH_INTERVAL seconds.
        /// </summary>
        public class SyncedItem
        {
            /// <summary>
            /// Local time of the latest copy; IsFileJustSynced measures an event's LastUpdatedTime
            /// against it.
            /// </summary>
            public DateTime SyncedTime;
            /// <summary>
            /// Starts at 0, and each repeat copy and each suppressed echo adds one. For example,
            /// one copy followed by two echo events gives 2, which lets cleanup remove the entry.
            /// </summary>
            public int EventCounter;
        }

        /// <summary>
        /// Supplies the ConnectionFailed.Text message used for every NotReadyException this class
        /// throws.
        /// </summary>
        private ResourceManager resources = new ResourceManager("Gartelix.Server.Providers.FormStrings", Assembly.GetExecutingAssembly());
        /// <summary>
        /// Built at construction from the CurrentCulture app setting. A missing or unknown culture
        /// name makes the CultureInfo constructor throw, so construction fails. The constructor and
        /// ValidStoreDestination both assign it as the current thread's UI culture.
        /// </summary>
        private CultureInfo ci = new CultureInfo(System.Configuration.ConfigurationManager.AppSettings["CurrentCulture"], false);
        /// <summary>
        /// Loaded once by the constructor. GetImageStream and GetGrayImageStream hand out this same
        /// Stream object on every call, so all callers share its position.
        /// </summary>
        private Stream miDiskImage;
        private Stream miDiskGrayImage;
        /// <summary>
        /// Set from the proxy_filecopy key in Config; stays false when the key is absent.
        /// </summary>
        private bool mUseUserProxyFileStore;
        /// <summary>
        /// Built at the end of Config. Besides doing the copying, it is the lock object for every
        /// ready check, copy and timer path, so those paths need Config to have run: locking a null
        /// reference throws ArgumentNullException.
        /// </summary>
        private SyncPair syncPair;



        //FTPInfo data members
        //Total available free space on FTP
        public ArrayList ftpInfo = null;
        /// <summary>
        /// Static, so every ObraNix instance in the process shares one free-space figure and one
        /// directory-exists flag. Whichever instance refreshed last wins.
        /// </summary>
        public static ulong freeSpaceOnFTP;
        public static bool ftpDirExists = false; //Destination directory exists on FTP
        /// <summary>
        /// Config key read through Convert.ToBoolean, so its value must convert to a bool.
        /// </summary>
        public const string ConfigUseProxyFileStore = "proxy_filecopy";

#region XML
        //Root directory to sync on hard drive
        public string LeftDirectory
        {
            // Reads the processing rules on first use when no folder is known yet. If no matching
            // rule exists, the field stays null and every later get queries the rules again.
            get 
            {
                if (mLeftDirectory == null)
                {
                    GetSyncLeftRightDirs();
                }
                return mLeftDirectory;
            }
            // Changes only this field; neither the store's base directory nor syncRule.LeftDir
            // follows it.
            set
            {
                mLeftDirectory = value;
            }
        }

        //Root directory to sync on remote FTP
        public string RightDirectory
        {
            // Same lazy lookup as LeftDirectory. GetSyncLeftRightDirs fills both fields in one
            // pass, so either getter can populate the other.
            get 
            {
                if (mRightDirectory == null)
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
        /// Filled from the drive-type rule by GetSyncLeftRightDriveTypes and copied into syncRule
        /// once in Config, so setting it later does not reach syncRule.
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


#endregion

        /// <summary>
        /// Holds the base directories and drive types SyncPair works with. HandleDeleteMsg2 reads
        /// its LeftDir to pick a drive type, and ReconnectUsingUNCPath rewrites its directories
        /// after rebuilding the store.
        /// </summary>
        private SyncRule syncRule = null;
        /// <summary>
        /// GetBackedUpCount and GetUsedSpace read it without a null check, so they need
        /// SetSnapshotDB to have run.
        /// </summary>
        protected SyncSnapshot mSnapshot = null;               //Holds the sync snapshot from the previous sync
        private string mDomain = "sync.example";               //Holds the domain name of the server, if any

        /// <summary>
        /// Keyed by the path string exactly as the completion callback reports it, so lookups are
        /// case-sensitive, unlike the lower-cased delete list. Access is guarded by locking the
        /// table itself.
        /// </summary>
        private Hashtable mSyncedFiles = new Hashtable();     //Hashtable holding synced files and their syncedtime
        private DateTime mSyncedListMaintenanceLastTime;      //Last time we cleaned up the syncedfile list
        protected TimeSpan mMaintenanceInterval = new TimeSpan(0, 1, 0);//Cleanup every minute

        /// <summary>
        /// Keys are lower-cased paths and values are DeleteMsg wrappers. HandleDeleteMsg2 adds
        /// deletes whose file is gone and removes them when a later event for the same path
        /// arrives; mDeleteTimer_Tick copies and removes the rest.
        /// </summary>
        private Hashtable mDeleleHashtable = new Hashtable(); // Holds all the current delete messages
        /// <summary>
        /// ReadyToProcess uses this time; ReadyToSyncProcess has its own, mNextSyncCheck, so a check
        /// by one does not delay the next real check by the other.
        /// </summary>
        private DateTime mNextCheck = DateTime.Now;           //Next time to try ReadyToProcess
        private DateTime mNextSyncCheck = DateTime.Now;       //Next time to try ReadyToSyncProcess
        /// <summary>
        /// Cached answer of ReadyToSyncProcess, returned unchanged until mNextSyncCheck passes.
        /// </summary>
        private StatusCode mLastReadyStatus = StatusCode.Unknown; //Last ready status report
        /// <summary>
        /// File-time values in 100-ns units, written by CreateSyncMarkFiles: the start call sets
        /// both, and the end call keeps the start and sets a new end.
        /// </summary>
        private long mSyncStartTime = 0L; // Sync start time
        private long mSyncEndTime = 0L;   // Sync end time

        /// <summary>
        /// Restarts itself every 5 seconds to process queued deletes.
        /// </summary>
        private System.Timers.Timer mDeleteTimer = null; //DeleteHashTable timer
        private const long CheckIntervalInTicks = 100000000L; // 10 seconds in ticks
        /// <summary>
        /// In seconds. A change event within this many seconds after a copy counts as that copy's
        /// echo, and CleanupSyncedList drops only entries older than this.
        /// </summary>
        private int FILEWATCH_INTERVAL = 10;
        /// <summary>
        /// Holds the full path of the snapshot database file, not just its folder. SetSnapshotDB
        /// sets it, and Dispose passes it back to mSnapshot.Remove.
        /// </summary>
        private string snapshotDirectory = string.Empty;

        /// <summary>
        /// Fires every MidSyncMarkVerifyTimerIntervalInMins minutes (5 by default) to ask
        /// IsSyncNeeded whether a full pass is due.
        /// </summary>
        private System.Timers.Timer mVerifySyncTimer = null;

        private int SYNC_MARK_WAIT_COUNT_MAX = 5; //wait a max of 5 checks before canceling sync operation
        /// <summary>
        /// Counts consecutive verify ticks that found a sync mark still at its start state; it is
        /// reset to 0 on every other outcome.
        /// </summary>
        private int syncMarkWaitCount = 0;
        /// <summary>
        /// Paths the store returns when marks are created or verified. IsSyncNeeded treats an empty
        /// path as a missing mark.
        /// </summary>
        private string leftSyncMarkFilePath = string.Empty;
        private string rightSyncMarkFilePath = string.Empty;
        /// <summary>
        /// Set while a copy is in progress, and every path that sets it clears it again when the
        /// copy ends or fails. While it is set, ready checks answer not-ready,
        /// ValidStoreDestination answers false, and the verify timer, which reads it without the
        /// lock, skips its tick.
        /// </summary>
        private bool bIsSyncRunning = false;
        /// <summary>
        /// Set by IsSyncNeeded while it checks the marks; the verify timer skips its check while
        /// this is set.
        /// </summary>
        private bool bIsCheckingSyncMark = false;

        /// <summary>
        /// Cached answer of ReadyToProcess between checks.
        /// </summary>
        private bool mLastReadyValue = false;
        private bool IsDisposed = false;

        private FSTally2Info mLeftTally = new FSTally2Info(0L, 0L);
        private FSTally2Info mRightTally = new FSTally2Info(0L, 0L);

        /// <summary>
        /// UNC form of the left folder from the UNCLeftDirectory config key, or null.
        /// ReconnectUsingUNCPath does nothing without it.
        /// </summary>
        private string mUNCLeftDirectory = null;

        private string mLeftDirectory = null;
        private string mRightDirectory = null;
        private Galvilix.Utility.MDriveType mLeftDriveType;
        private Galvilix.Utility.MDriveType mRightDriveType;

        public ObraNix()
        {
            // Applies only to the constructing thread. The timer callbacks below run on
            // thread-pool threads, and ValidStoreDestination sets the culture again on whichever
            // thread calls it.
            Thread.CurrentThread.CurrentUICulture = ci;
            miDiskImage = GetiDiskImage();
            miDiskGrayImage = GetiDiskGrayImage();
            mSyncedListMaintenanceLastTime = DateTime.Now;

            // Both timers start here, before Config has built syncPair. The delete tick takes the
            // lock only once the delete list is non-empty. An early verify tick throws when
            // locking the null syncPair inside IsSyncNeeded and ends in the tick's catch.
            mDeleteTimer = new System.Timers.Timer();
            mDeleteTimer.Elapsed += new System.Timers.ElapsedEventHandler(mDeleteTimer_Tick);
            mDeleteTimer.Interval = 5 * 1000.0;
            mDeleteTimer.Start();

            mVerifySyncTimer = new System.Timers.Timer();
            mVerifySyncTimer.Elapsed += new System.Timers.ElapsedEventHandler(mVerifySyncTimer_Tick);
            // The config default of 5 minutes gives 5 × 60 × 1000 = 300,000 ms.
            double interval = this.GetMidSyncMarkVerifyTimerInterval();
            mVerifySyncTimer.Interval = interval;
            mVerifySyncTimer.Start();
        }

        //in ms
        private double GetMidSyncMarkVerifyTimerInterval()
        {
            //get from config file
            long Min2Sec = 60;
            long Sec2ms = 1000;

            // Reads the Behavior section of the new config file, passing 5 as the default
            // argument.
            int intervalMins = ConfigManager.Instance.GetSettingInt(ConfigManager.ConfigFile.NEW_CONFIG_FILE, "Behavior", "MidSyncMarkVerifyTimerIntervalInMins", 5);
            // The int is widened to long before multiplying, so large minute values do not
            // overflow int.
            double retVal = intervalMins * Min2Sec * Sec2ms;

            return retVal;
        }

        private long GetFullSyncTimeInterval()
        {
            //get from config file
            long Min2Sec = 60;
            long Sec2ms = 1000;

            // The default of 360 minutes becomes 360 × 60 × 1000 = 21,600,000 ms, and the result
            // is passed to the store's mark comparison in milliseconds.
            int intervalMins = ConfigManager.Instance.GetSettingInt(ConfigManager.ConfigFile.NEW_CONFIG_FILE, "Behavior", "MidFullSyncTimeIntervalInMins", 360);
            double retVal = intervalMins * Min2Sec * Sec2ms;

            return (long)retVal;

        }

        public override void Start()
        {
            base.Start();

        }

        public override void Init(Galvilix.EvriMex.ProviderInfo info)
        {
            base.Init(info);

        }

        public override void Config(Hashtable settings)
        {
            // The order matters. Folders and drive types are read before connecting, the store
            // exists before its base directories are copied into syncRule, and the snapshot exists
            // before SyncPair is built from it. If any step throws, syncPair keeps its previous
            // value (null on the first Config) and the exception propagates after the finally
            // block.
            try
            {
                base.Config(settings);
                GetSyncLeftRightDirs();
                GetSyncLeftRightDriveTypes();

                if (mConfig.ContainsKey(ConfigUseProxyFileStore))
                {
                    // Convert.ToBoolean accepts values such as true or false; anything else throws
                    // and aborts Config.
                    mUseUserProxyFileStore = Convert.ToBoolean(mConfig[ConfigUseProxyFileStore]);
                }

                if (mConfig.ContainsKey("UNCLeftDirectory"))
                {
                    mUNCLeftDirectory = (string)mConfig["UNCLeftDirectory"];
                }
                else
                {
                    mUNCLeftDirectory = null;
                }

                EnsureStoreConnected();

                if (!IsConnected())
                {
                    // IsConnected already falls back to ReconnectUsingUNCPath when the base
                    // reports no connection, so on this path the UNC reconnect can run twice.
                    ReconnectUsingUNCPath();
                }

                syncRule = new SyncRule();
                syncRule.FileStore = mStore;
                syncRule.AppDataPath = mProviderConfigDir;
                syncRule.InstanceID = mInstanceID;
                // Takes the base directories from the store rather than from the folder fields, so
                // syncRule sees any UNC switch made by the reconnect above.
                syncRule.LeftDir = mStore.GetLeftBaseDir();
                syncRule.RightDir = mStore.GetRightBaseDir();
                syncRule.LeftDriveType = LeftDriveType;
                syncRule.RightDriveType = RightDriveType;

                SetSnapshotDB(mInstanceID);

                // The four callbacks turn SyncPair's per-file start, progress and completion, and
                // its full-pass completion, into provider notifications.
                syncPair = new SyncPair(syncRule,
                                        mStore,
                                        mSnapshot,
                                        new SyncPair.StartDelegate(StartCallback),
                                        new SyncPair.ProgressDelegate(ProgressCallback),
                                        new SyncPair.FullSyncCompletionDelegate(FullSyncCompletedCallback),
                                        new SyncPair.CompletionDelegate(CompletedCallback)
                                        );
            }
            finally
            {
                // Runs even when Config throws, so the domain is applied whenever the key is
                // present.
                if (mConfig.ContainsKey("domain"))
                {
                    mDomain = (string)mConfig["domain"];
                }
            }
        }

        protected override bool IsConnected()
        {
            bool bConnected = false;
            // With no store the answer is false, and no reconnect is attempted from here, so a
            // store dropped after a socket or remoting error is not rebuilt by this method.
            if (mStore == null)
                return bConnected;
            bConnected = base.IsConnected();
            if (bConnected)
                return bConnected;
            // Does anything only when a UNC left folder is configured, and then rebuilds the store
            // from scratch on every call that finds the connection down.
            bConnected = ReconnectUsingUNCPath(); // This makes sure that mStore is connected.
            return bConnected;
        }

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


        public override void Stop(int waitTime)
        {
            // The base stops first, then any running SyncPair operation is asked to cancel;
            // syncPair is null if Config never completed.
            base.Stop(waitTime);
            if (syncPair != null)
                syncPair.Cancel();
        }

        public override Stream GetMetaData(string name)
        {
            return base.GetMetaData(name);
        }


		public override bool ReadyToProcess (bool connectIfNecessary)
		{
	
			// Answers whether both folders are reachable and caches the answer for 10 seconds
			// (100,000,000 ticks of 100 ns). With connectIfNecessary it checks now through
			// Connect. Without it, it returns the cached value until mNextCheck and then checks
			// through IsConnected. ValidStoreDestination takes the same lock, which works because
			// Monitor locks are re-entrant on one thread.
			lock (syncPair)
			{	
						   
				// While a copy is running the answer is false, and the next real check is pushed
				// 10 seconds out.
				if (bIsSyncRunning == true)
				{
					mLastReadyValue = false;
					DateTime now = DateTime.Now;
					mNextCheck = now + new TimeSpan(CheckIntervalInTicks);
					if (mLastReadyValue)
						CleanupSyncedList();
					return (mLastReadyValue);
				} 

				try
				{
					if (connectIfNecessary)
					{
								// The left check passes the UNC path so the store can use it,
								// while the right side has none. Short-circuit evaluation skips
								// both folder checks when Connect fails.
								mLastReadyValue = false;
								// When asked to connect explicitly, we force a connection
								if (Connect()
			&& ValidStoreDestination (mInstanceID, mLeftDirectory, SyncSide.Left,
									  mUNCLeftDirectory) && ValidStoreDestination (mInstanceID, mRightDirectory, SyncSide.Right, null))
								{
								mLastReadyValue = true;
								}
	
								DateTime now = DateTime.Now;
								mNextCheck = now + new TimeSpan(CheckIntervalInTicks);		 
								
					}
					else
					{
						DateTime now = DateTime.Now;
						// Example: a check at T sets mNextCheck to T+10 s, so a call at T+4 s
						// returns the stored value without touching the store.
						if (now.Ticks < mNextCheck.Ticks)
						{	//not time to check this provider, just return stored result
							return (mLastReadyValue);
						}
						else
						{
							mNextCheck = now + new TimeSpan(CheckIntervalInTicks);
												mLastReadyValue = false;
												if (IsConnected() &&
			ValidStoreDestination (mInstanceID, mLeftDirectory, SyncSide.Left,
				mUNCLeftDirectory) && ValidStoreDestination (mInstanceID, mRightDirectory, SyncSide.Right, null))
												{
													mLastReadyValue = true;
												}
												
						}
					}
				

					// Only a positive answer triggers the synced-list cleanup, which itself runs
					// at most once per minute.
					if (mLastReadyValue)
						CleanupSyncedList();
					return (mLastReadyValue);

				}
				catch (System.Net.Sockets.SocketException sockex)
				{
					DBG.WARNING (sockex.ToString ());
					// Socket, remoting and disposed-object errors drop the store, so the next
					// IsConnected reports false at once instead of calling into a dead connection.
					mStore = null;
					mLastReadyValue = false;
					return (mLastReadyValue);
				}
				catch (System.Runtime.Remoting.RemotingException remex)
				{
					DBG.VERBOSE (remex.ToString ());
					mStore = null;
					mLastReadyValue = false;
					return (mLastReadyValue);
				}
				catch (ObjectDisposedException disposedex)
				{ // thrown when the remote object is disposed - happens when the fileserver crashes
					DBG.VERBOSE (disposedex.ToString ());
					mStore = null;
					mLastReadyValue = false;
					return (mLastReadyValue);
				}
				catch (PasswordException pwe)
				{
					DBG.WARNING (pwe.ToString ());
					// A bad password is the one error that propagates. It is rethrown as
					// UserInterventionRequiredException with Login_Failed, carrying the original
					// as the inner exception.
					throw new UserInterventionRequiredException (ResultCode.Login_Failed,
			   pwe.Message, pwe);
				}
				catch (Exception ex)
				{
					// Any other error leaves the store in place and reports not ready until the
					// next check.
					DBG.ERROR (ex.ToString ());
					mLastReadyValue = false;
					return (mLastReadyValue);
				}
			}

		}

		public override StatusCode ReadyToSyncProcess (bool connectIfNecessary)
		{
	
			// Runs the same throttled check as ReadyToProcess, with its own timer, but reports
			// which side failed as a StatusCode.
			lock (syncPair)
			{	
						   
				if (bIsSyncRunning == true)
				{
					// A running copy is reported as Pending rather than as a failure.
					mLastReadyStatus = StatusCode.Pending;
					DateTime now = DateTime.Now;
					mNextSyncCheck = now + new TimeSpan(CheckIntervalInTicks);
					if (mLastReadyStatus == StatusCode.Ready)
						CleanupSyncedList();
					return (mLastReadyStatus);
				} 

				try
				{
					if (connectIfNecessary)
					{
						mLastReadyStatus = StatusCode.Unknown;
						// When asked to connect explicitly, we force a connection
						if (Connect())
						{
							bool isLeftDriveValid = ValidStoreDestination(mInstanceID, mLeftDirectory, SyncSide.Left, mUNCLeftDirectory);
							bool isRightDriveValid = ValidStoreDestination(mInstanceID, mRightDirectory, SyncSide.Right, null);

							// Both sides valid gives Ready, only the left bad gives
							// LeftSyncDriveBad, only the right bad gives RightSyncDriveBad, and
							// both bad falls back to Unknown.
							if (isLeftDriveValid && isRightDriveValid)
								mLastReadyStatus = StatusCode.Ready;
							else if (!isLeftDriveValid && isRightDriveValid)
								mLastReadyStatus = StatusCode.LeftSyncDriveBad;
							else if (isLeftDriveValid && !isRightDriveValid)
								mLastReadyStatus = StatusCode.RightSyncDriveBad;
							else
								mLastReadyStatus = StatusCode.Unknown;
						}
						else
						{
							// A failed connect is reported against the right side.
							mLastReadyStatus = StatusCode.RightSyncDriveConnectFailed;
						}
	
						DateTime now = DateTime.Now;
						mNextSyncCheck = now + new TimeSpan(CheckIntervalInTicks);		 
								
					}
					else
					{
						DateTime now = DateTime.Now;
						if (now.Ticks < mNextSyncCheck.Ticks)
						{	//not time to check this provider, just return stored result
							return (mLastReadyStatus);
						}
						else
						{
							mNextSyncCheck = now + new TimeSpan(CheckIntervalInTicks);
							mLastReadyStatus = StatusCode.Unknown;
							if (IsConnected())
							{
								bool isLeftDriveValid = ValidStoreDestination(mInstanceID, mLeftDirectory, SyncSide.Left, mUNCLeftDirectory);
								bool isRightDriveValid = ValidStoreDestination(mInstanceID, mRightDirectory, SyncSide.Right, null);

								if (isLeftDriveValid && isRightDriveValid)
									mLastReadyStatus = StatusCode.Ready;
								else if (!isLeftDriveValid && isRightDriveValid)
									mLastReadyStatus = StatusCode.LeftSyncDriveBad;
								else if (isLeftDriveValid && !isRightDriveValid)
									mLastReadyStatus = StatusCode.RightSyncDriveBad;
								else
									mLastReadyStatus = StatusCode.Unknown;
							}
							else
							{
								mLastReadyStatus = StatusCode.RightSyncDriveConnectFailed;
							}
						}
					}
				

					if (mLastReadyStatus == StatusCode.Ready)
						CleanupSyncedList();
					return (mLastReadyStatus);

				}
				catch (System.Net.Sockets.SocketException sockex)
				{
					DBG.WARNING (sockex.ToString ());
					mStore = null;
					// Socket, remoting, disposed-object and unexpected errors all map to
					// RightSyncDriveBad; the first three also drop the store.
					mLastReadyStatus = StatusCode.RightSyncDriveBad;
					return (mLastReadyStatus);
				}
				catch (System.Runtime.Remoting.RemotingException remex)
				{
					DBG.VERBOSE (remex.ToString ());
					mStore = null;
					mLastReadyStatus = StatusCode.RightSyncDriveBad;
					return (mLastReadyStatus);
				}
				catch (ObjectDisposedException disposedex)
				{ // thrown when the remote object is disposed - happens when the fileserver crashes
					DBG.VERBOSE (disposedex.ToString ());
					mStore = null;
					mLastReadyStatus = StatusCode.RightSyncDriveBad;
					return (mLastReadyStatus);
				}
				catch (PasswordException pwe)
				{
					DBG.WARNING (pwe.ToString ());
					throw new UserInterventionRequiredException (ResultCode.Login_Failed,
			   pwe.Message, pwe);
				}
				catch (Exception ex)
				{
					DBG.ERROR (ex.ToString ());
					mLastReadyStatus = StatusCode.RightSyncDriveBad;
					return (mLastReadyStatus);
				}
			}

		}


        public override bool DeleteTempDirectories()
        {
            return base.DeleteTempDirectories();
        }

        private Stream GetiDiskImage()
        {
            // Prefers the branding image and falls back to the PNG embedded in this assembly; the
            // result is null if neither exists.
            Branding empBranding = Branding.Instance;
            Stream ism = empBranding.GetImageStream(Branding.ImageType.DeviceHDImage);  
			if (ism == null)
			{
				Assembly assembly = Assembly.GetExecutingAssembly();
	            ism = assembly.GetManifestResourceStream("Gartelix.Server.Providers.velbeza.png");
			}
            
            return ism;        

        }

        private Stream GetiDiskGrayImage()
        {
            Branding empBranding = Branding.Instance;
            Stream ism = empBranding.GetImageStream(Branding.ImageType.DeviceHDGrayImage); 
			if (ism == null)
			{
				Assembly assembly = Assembly.GetExecutingAssembly();
	            ism = assembly.GetManifestResourceStream("Gartelix.Server.Providers.velbeza_gray.png");

			}
            
            return ism;        

        }

        public override Stream GetImageStream()
        {
            return miDiskImage; //image to display as icon for reverse backup
        }

        public override Stream GetGrayImageStream()
        {
            return miDiskGrayImage; //image to display as icon for reverse backup
        }

        public override void Flush()
        {
            base.Flush();
        }
        
        public override bool Connect()
        {
            return base.Connect();
        }

        public override int GetBackedUpCount()
        {
            // Counts and sizes come from the snapshot database, not from a scan of either folder.
            return (int)mSnapshot.GetCount();
        }

        public override ulong GetUsedSpace()
        {                    
            return (ulong)mSnapshot.TotalFileSize;
        }

        public override ulong GetFreeSpace()
        {
            // Returns the static figure last refreshed by any instance's Sync or
            // HandleChangeEvent; it is 0 until the first refresh.
            return freeSpaceOnFTP;
        }

        public override bool CheckFTPDirExists()
        {
            // False until the first refresh by any instance.
            return ftpDirExists;        
        }

        public override ResultCode HandleChangeEvent(Message msg)
        {
            ResultCode res = ResultCode.Success;
            try
            {
                // For one change message: force a ready check, let HandleDeleteMsg2 filter deletes
                // and their follow-ups, and drop echoes of this provider's own copies. It then
                // copies the single item between a start and an end sync mark and refreshes the
                // free-space figures.
                lock (syncPair) 
                {
                    DBG.VERBOSE("ObraNix::HandleChangeEvent: " + msg.Name + " - " + msg.Type.ToString());

                    // Forcing the check means each change message costs a Connect and two folder
                    // validations, regardless of the 10-second cache.
                    if (ReadyToProcess(true))
                    {
                        if (syncPair != null)
                        {

                            // False means a delete that was queued or ignored, or an event that
                            // cancelled a queued delete; in either case nothing is copied now.
                            if (HandleDeleteMsg2(msg))
                            {
                                // An event arriving within FILEWATCH_INTERVAL seconds of this
                                // provider's own copy of the same path is treated as that copy's
                                // echo.
                                if (IsFileJustSynced(msg))
                                {
                                    return ResultCode.Success_No_Sync_Status;
                                }
                                else
                                {
                                    if (bIsSyncRunning == false)
                                    {
                                        // The flag is set before the marks are written, so the
                                        // verify timer, which reads it without the lock, skips its
                                        // tick during the copy.
                                        bIsSyncRunning = true;
                                        // A failure to write a mark is only logged, and the copy
                                        // goes ahead without it.
                                        if (CreateSyncMarkFiles(true) == false)
                                        	DBG.VERBOSE("ObraNix::HandleChangeEvent - CreateSyncMarkFiles(true) failed");

                                        // Hands SyncPair the current store before copying, since
                                        // ReadyToProcess may have reconnected or replaced it.
                                        syncPair.FileStore = mStore;
                                        syncPair.SyncSingleItem(mStore, msg);

                                        // The end mark reuses the start time recorded by the call
                                        // above, so the two calls must stay paired in this order.
                                        if (CreateSyncMarkFiles(false) == false)
                                        	DBG.VERBOSE("ObraNix::HandleChangeEvent - CreateSyncMarkFiles(false) failed");
                                            
                                        //refresh free space
                                        ftpInfo = FTPSyncProvider.GetAvblSpaceAndChkDirExists(syncRule.InstanceID, mRightDirectory, mRightDriveType);
                                        // Refreshed after the copy here, whereas Sync refreshes
                                        // before its pass.
                                        freeSpaceOnFTP = (ulong)(ftpInfo[0]);
                                        ftpDirExists = (bool)(ftpInfo[1]);

                                        bIsSyncRunning = false;
                                    }
                                }
                            }
                            else
                            {
                                // ignore, pass
                                return ResultCode.Success_No_Sync_Status;
                            }
                        }
                    }
                    else
                    {
                        // Not ready throws rather than returning a failure code; the
                        // NotReadyException catch below rethrows it unchanged.
                        throw new NotReadyException(resources.GetString("ConnectionFailed.Text"), (Exception)null);
                    }
                }
            }
            catch (FileStoreException fs)
            {
            	// The recovery is chosen by matching the message text. A stuck or timed-out
            	// command gets DisconnectMID and a reconnect, a down server gets only a reconnect,
            	// and any other error gets neither. Each catch clears the running flag and ends in
            	// a NotReadyException.
            	if (fs.Message.Contains("Cannot send command to the server because the response for previous one was not received")
					|| fs.Message.Contains("Another operation is pending") || fs.Message.Contains("Timeout exceeded"))
				{
					if (mStore != null)
					{
						mStore.DisconnectMID();
						EnsureStoreConnected();
					}
				}
				else if (fs.Message.Contains("The server is down or does not exist"))
				{
					EnsureStoreConnected();
				}
        
                DBG.VERBOSE("ObraNix::HandleChangeEvent - Error: " + fs.Message);
                bIsSyncRunning = false;
                throw new NotReadyException(resources.GetString("ConnectionFailed.Text"), fs);
            }
            catch (IOException exc)
            {
				// IOException gets the same text-based recovery as FileStoreException.
				if (exc.Message.Contains("Cannot send command to the server because the response for previous one was not received")
					|| exc.Message.Contains("Another operation is pending") || exc.Message.Contains("Timeout exceeded"))
				{
					if (mStore != null)
					{
						mStore.DisconnectMID();
						EnsureStoreConnected();
					}
				}
				else if (exc.Message.Contains("The server is down or does not exist"))
				{
					EnsureStoreConnected();
				}
        
                DBG.VERBOSE("ObraNix::HandleChangeEvent - Error: " + exc.Message);
                bIsSyncRunning = false;
                throw new NotReadyException(resources.GetString("ConnectionFailed.Text"), exc);
            }
            catch (NotReadyException nr)
            {
				if (nr.Message.Contains("Cannot send command to the server because the response for previous one was not received")
					|| nr.Message.Contains("Another operation is pending") || nr.Message.Contains("Timeout exceeded"))
				{
					if (mStore != null)
					{
						mStore.DisconnectMID();
						EnsureStoreConnected();
					}
				}
				else if (nr.Message.Contains("The server is down or does not exist"))
				{
					EnsureStoreConnected();
				}

                DBG.VERBOSE("ObraNix::HandleChangeEvent - Error: " + nr.Message);

                bIsSyncRunning = false;
                // Rethrown unchanged, so its original message and stack are kept.
                throw;
            }
            catch (Exception exce)
            {
				if (exce.Message.Contains("Cannot send command to the server because the response for previous one was not received")
					|| exce.Message.Contains("Another operation is pending") || exce.Message.Contains("Timeout exceeded"))
				{
					if (mStore != null)
					{
						mStore.DisconnectMID();
						EnsureStoreConnected();
					}
				}
				else if (exce.Message.Contains("The server is down or does not exist"))
				{
					EnsureStoreConnected();
				}
				DBG.VERBOSE("ObraNix::HandleChangeEvent - Error: " + exce.Message);
				bIsSyncRunning = false;
                throw new NotReadyException(resources.GetString("ConnectionFailed.Text"), exce);
            }
            finally
            {
                // Clears the flag on every exit, including the early Success_No_Sync_Status
                // returns.
                bIsSyncRunning = false;
            }

            return res;
        }

        public override void Sync(bool bVerify)
        {
            // we sync using the provided FileStore class - if an error occurs, we will likely fail
            lock(syncPair)
            {
                // Runs a full pass: a forced ready check, a Start notification, a free-space
                // refresh, then SyncPair.Sync between the start and end marks, with SyncPair's
                // full-sync callback sending the completion notice. When ReadyToProcess answers
                // false, the method returns quietly without notifying or throwing.
                try
                {
                    if (ReadyToProcess(true))
                    {
                        bIsSyncRunning = true;

                        Galvilix.EvriMex.Providers.FileCopySyncEventArgs args = new Galvilix.EvriMex.Providers.FileCopySyncEventArgs(FileCopySyncInfo.FCS_SyncTypes.FullSync, FileCopySyncInfo.FCS_EventTypes.Start, ResultCode.Success);
                        // The Start notice is sent before EnsureStoreConnected is checked; if that
                        // check fails, no pass runs after it.
                        DoNotify(args);

                        if (syncPair != null)
                        {
                            // Only fills in a missing store, whereas HandleChangeEvent and the
                            // delete timer overwrite it every time.
                            if (syncPair.FileStore == null)
                                syncPair.FileStore = mStore;

                            //refresh free space
                            ftpInfo = FTPSyncProvider.GetAvblSpaceAndChkDirExists(syncRule.InstanceID, mRightDirectory, mRightDriveType);
                            freeSpaceOnFTP = (ulong)ftpInfo[0];
                            ftpDirExists = (bool)ftpInfo[1];

                            // Connects again just before the pass; when that fails, the pass is
                            // skipped without an error.
                            if (EnsureStoreConnected())
                            {
                                if (CreateSyncMarkFiles(true) == false)
                                    DBG.VERBOSE("ObraNix::Sync - CreateSyncMarkFiles(true) failed");

                                syncPair.Sync(mStore, bVerify);

                                if (CreateSyncMarkFiles(false) == false)
                                    DBG.VERBOSE("ObraNix::Sync - CreateSyncMarkFiles(false) failed");
                            }

                            bIsSyncRunning = false;
                        }
                    }
                }
                catch (NotReadyException exc)
                {
					// Same text-based recovery as in HandleChangeEvent, without the separate
					// down-server case.
					if (exc.Message.Contains("Cannot send command to the server because the response for previous one was not received")
						|| exc.Message.Contains("Another operation is pending") || exc.Message.Contains("Timeout exceeded"))
					{
						if (mStore != null)
						{
							mStore.DisconnectMID();
							EnsureStoreConnected();
						}
					}
        
                    DBG.ERROR("ObraNix::Sync - Sync from " + LeftDirectory + " to " + RightDirectory + " failed: " + exc.Message);
                    bIsSyncRunning = false;
                    throw;
                }
                catch (Exception exc)
                {
					if (exc.Message.Contains("Cannot send command to the server because the response for previous one was not received")
						|| exc.Message.Contains("Another operation is pending") || exc.Message.Contains("Timeout exceeded"))
					{
						if (mStore != null)
						{
							mStore.DisconnectMID();
							EnsureStoreConnected();
						}
					}
        
                    DBG.ERROR("ObraNix::Sync - Sync from " + LeftDirectory + " to " + RightDirectory + " failed: " + exc.Message);
                    bIsSyncRunning = false;
                    // Other errors surface as NotReadyException, with the original as the inner
                    // exception.
                    throw new NotReadyException(resources.GetString("ConnectionFailed.Text"), exc);
                }
            }
        }

        //validate configuration data, return true if valid settings
        public static SpaceInfo ValidateConfiguration(XMLSettings.Settings config)
        {
            return FTPSyncProvider.ValidateConfiguration(config);
        }


        // commit configuration to hard drive and FTP
        public static void CommitConfiguration( Hashtable config, RuleTask task)
        {
            // The left side is committed first, and if it fails the right side is never attempted.
            // The detailed error for each side is only logged; the caller gets a fixed message.
            if( !CommitLeftConfig( config ) )
            {
                throw new Exception( "Unable to commit the configuration to the hard drive." );
            }

            if( !CommitRightConfig( config, task ) )
            {
                throw new Exception( "Unable to commit the configuration to the internet disk. Please check your login name, password, and network connection." );
            }
        }

        /// <summary>
        /// Writes &lt;drive&gt;\_Gartelix\AutoSync\&lt;InstanceID&gt;.jim holding the left folder
        /// with a trailing backslash. It also creates the hidden _Gartelix folder and its
        /// RecycleBin. Any failure is logged and returned as false.
        /// </summary>
        private static bool CommitLeftConfig( Hashtable config )
        {
            bool retVal = true;

            try
            {
                string sInstanceID = (string)config["InstanceID"];
                string sLeftRootDir = (string) config["LeftFolder"];
                // GetDirectoryRoot gives the drive root, such as D:\ for D:\Docs, so the settings
                // live on the same drive as the folder. A null LeftFolder throws and ends in the
                // catch.
                string drive = Directory.GetDirectoryRoot( sLeftRootDir );
                string gartelixDirectory = Path.Combine(Path.Combine(drive, "_Gartelix"), "AutoSync");
                DirectoryInfo di = new DirectoryInfo(gartelixDirectory);
                if (!di.Exists)
                {
                    // Only a newly created _Gartelix folder is hidden. An existing one keeps its
                    // attributes.
                    Directory.CreateDirectory(di.FullName);
                    HideDirectory(Path.Combine(drive, "_Gartelix"));
                }

                CreateRecycleBin(drive);

                // Example: LeftFolder D:\Docs with InstanceID abc writes
                // D:\_Gartelix\AutoSync\abc.jim, whose LeftFolder entry reads D:\Docs\.
                string leftJimFileName = string.Format("{0}\\{1}.jim", gartelixDirectory, sInstanceID);
				if(!sLeftRootDir.EndsWith("\\"))
					sLeftRootDir += "\\";
                XMLSettings.Settings leftSettings = new XMLSettings.Settings ("", leftJimFileName);
                leftSettings.SaveSettingStr ("LeftSection", "LeftFolder", sLeftRootDir);
            }
            catch (Exception exc)
            {
                DBG.ERROR( "ObraNix::CommitLeftConfig - " + exc.Message );
                retVal = false;
            }

            return retVal;
        }

        private static bool CommitRightConfig(Hashtable config, RuleTask task)
        {
            bool retVal = true;
            try
            {
                // Any exception from the base commit, whatever its type, is logged and turned into
                // false.
                FTPSyncProvider.CommitConfiguration(config, task);
            }
            catch (UserInterventionRequiredException exc)
            {
                DBG.ERROR("ObraNix::CommitRightConfig - " + exc.Message);
                retVal = false;
            }
            catch (LoginException exc)
            {
                DBG.ERROR("ObraNix::CommitRightConfig - " + exc.Message);
                retVal = false;
            }
            catch (FtpProtocolErrorException exc)
            {
                DBG.ERROR("ObraNix::CommitRightConfig - " + exc.Message);
                retVal = false;
            }
            catch (ServiceNotRespondingException exc)
            {
                DBG.ERROR("ObraNix::CommitRightConfig - " + exc.Message);
                retVal = false;
            }
            catch (Galvilix.Utility.ConfigurationException exc)
            {
                DBG.ERROR("ObraNix::CommitRightConfig - " + exc.Message);
                retVal = false;
            }
            catch (Exception exc)
            {
                DBG.ERROR("ObraNix::CommitRightConfig - " + exc.Message);
                retVal = false;
            }

            return retVal;
        }

        private static void CreateRecycleBin(string drive)
        {
			// Sits beside AutoSync under the same _Gartelix folder on the drive.
			string dir = Path.Combine(drive, "_Gartelix");
			dir = Path.Combine(dir, "RecycleBin");
			
            DirectoryInfo di = new DirectoryInfo(dir);
            if (!di.Exists)
            {
                Directory.CreateDirectory(di.FullName);
                // Hidden only when newly created, like the AutoSync folder.
                HideDirectory(dir);
            }
        }

        private static void HideDirectory( string path )
        {
            FileAttributes attribs = LongPathDirectory.GetAttributes( path );
            // ORs in Hidden, so read-only, system and any other existing attributes are kept.
            LongPathDirectory.SetAttributes( path, attribs | FileAttributes.Hidden );
        }

        public void SetSnapshotDB(string instanceID)
        {
            // Example: instance abc with a snapshot folder of C:\Data becomes
            // C:\Data\abc-snapshot.db3; the backslash is added only when it is missing.
            string snapshotDBFile = instanceID + "-snapshot.db3";
            snapshotDirectory = SyncUtilities.GetSnapshotDBPath(instanceID);

            if (!snapshotDirectory.EndsWith("\\"))
                snapshotDirectory += "\\";

            snapshotDirectory += snapshotDBFile;

            try
            {
                mSnapshot = new SyncSnapshot(snapshotDirectory);
            }
            catch (Finisar.SQLite.SQLiteException exc)
            {
                DBG.ERROR("SetSnapshotDB: unable to snapshot.");
                DBG.ERROR(exc.ToString());
                // A snapshot that SQLite cannot open is deleted and recreated, so its earlier
                // contents are gone. If the second open also fails, the exception leaves this
                // method.
                File.Delete(snapshotDirectory);
                mSnapshot = new SyncSnapshot(snapshotDirectory);
            }
        }

        #region CallBackFuctions
        private void StartCallback(string fileToSync)
        {
            Galvilix.EvriMex.Providers.FileCopySyncEventArgs args = new Galvilix.EvriMex.Providers.FileCopySyncEventArgs(FileCopySyncInfo.FCS_SyncTypes.SingleFileSync, FileCopySyncInfo.FCS_EventTypes.Start, fileToSync, ResultCode.Success, "");
            DoNotify(args);
        }

        private void ProgressCallback(string fileToSync, int percentage)
        {
            // Relays SyncPair's per-file percentage unchanged.
            Galvilix.EvriMex.Providers.FileCopySyncEventArgs args = new Galvilix.EvriMex.Providers.FileCopySyncEventArgs(FileCopySyncInfo.FCS_SyncTypes.SingleFileSync, FileCopySyncInfo.FCS_EventTypes.Progress, fileToSync, ResultCode.Success, percentage);
            DoNotify(args);
        }

        private void CompletedCallback(string fileToSync, ResultCode resCode)
        {
            Galvilix.EvriMex.Providers.FileCopySyncEventArgs args = new Galvilix.EvriMex.Providers.FileCopySyncEventArgs(FileCopySyncInfo.FCS_SyncTypes.SingleFileSync, FileCopySyncInfo.FCS_EventTypes.Complete, fileToSync, resCode, "");
            // The file is recorded as just synced before subscribers hear about it, whatever
            // resCode says, so the change events that follow the copy attempt are suppressed for
            // FILEWATCH_INTERVAL seconds.
            AddSyncedFileHT(fileToSync);
            DoNotify(args);
        }

        private void FullSyncCompletedCallback(SyncPairStats stats, ResultCode result)
        {
            // Carries SyncPair's statistics and overall result for the whole pass.
            Galvilix.EvriMex.Providers.FileCopySyncEventArgs args = new Galvilix.EvriMex.Providers.FileCopySyncEventArgs(FileCopySyncInfo.FCS_SyncTypes.FullSync, FileCopySyncInfo.FCS_EventTypes.Complete, result, stats);
            DoNotify(args);
        }
        #endregion

        public override bool IsFileJustSynced(Message msg)
        {
            bool retVal = false;
            lock (mSyncedFiles)
            {
                // Example: a copy recorded at T and an event stamped T+4 s give a span of 4 < 10,
                // so the event is dropped and the counter rises. An event at T+15 s passes through
                // and leaves the entry untouched. An event stamped before the copy gives a
                // negative span and is dropped too.
                if (mSyncedFiles.Contains(msg.Path))
                {
                    SyncedItem item = (SyncedItem)(mSyncedFiles[msg.Path]);
                    TimeSpan span = msg.LastUpdatedTime.Subtract(item.SyncedTime);
                    if (span.TotalSeconds < FILEWATCH_INTERVAL)
                    {
                        item.EventCounter++;
                        retVal = true;
                    }
                }
                else
                {
                    retVal = false;
                }
            }

            return retVal;
        }

        private void AddSyncedFileHT(string file)
        {
            lock (mSyncedFiles)
            {
                // A repeat copy of a file already listed renews its SyncedTime and bumps the
                // counter, so its echo window is renewed too.
                if (!mSyncedFiles.Contains(file))
                {
                    SyncedItem itemNew = new SyncedItem();
                    itemNew.SyncedTime = DateTime.Now;
                    itemNew.EventCounter = 0;
                    mSyncedFiles.Add(file, itemNew);
                }
                else
                {
                    SyncedItem itemOld = (SyncedItem)(mSyncedFiles[file]);
                    itemOld.SyncedTime = DateTime.Now;
                    itemOld.EventCounter++;
                }
            }
        }

        private void CleanupSyncedList()
        {
            DateTime now = DateTime.Now;
            TimeSpan span = now.Subtract(mSyncedListMaintenanceLastTime);
            // The count is read before taking the lock and serves only as a quick skip when the
            // table looks empty.
            int iHTCount = mSyncedFiles.Count;			
            // Runs at most once per mMaintenanceInterval (one minute) and never on an empty table.
            if (span > mMaintenanceInterval && iHTCount > 0)
            {
                lock (mSyncedFiles)
                {
                    try
                    {
                        // Enumerates a shallow clone so entries can be removed from the real table
                        // without invalidating the enumerator; the SyncedItem objects are shared
                        // with the original.
                        Hashtable hashItemClone = (Hashtable)mSyncedFiles.Clone();
                        IDictionaryEnumerator HTenumerator = hashItemClone.GetEnumerator();
                        while (HTenumerator.MoveNext())
                        {
                            SyncedItem item = (SyncedItem)HTenumerator.Value;
                            TimeSpan spanSy = now.Subtract(item.SyncedTime);
                            // Both conditions must hold, so a path copied once and never echoed
                            // keeps EventCounter 0 and is not removed here.
                            if (spanSy.TotalSeconds > FILEWATCH_INTERVAL
                                && item.EventCounter >= 2)
                            {
                                string fileToRemove = (string)HTenumerator.Key;
                                mSyncedFiles.Remove(fileToRemove);
                                DBG.VERBOSE(string.Format("Remove file from synced list: {0}", fileToRemove));
                            }
                        }

                        hashItemClone.Clear();
                    }
                    catch (Exception exc)
                    {
                        DBG.ERROR("CleanupSyncedList: " + exc.ToString());
                    }
                }

                // Set even when an error stopped the sweep partway, so the next attempt waits a
                // full interval.
                mSyncedListMaintenanceLastTime = DateTime.Now;
            }
        }

        private bool HandleDeleteMsg2(Message msg)
        {
            bool bOkToProcess = false;

            DBG.VERBOSE(string.Format("***** HandleDeleteMsg2: {0} - {1}", msg.Path, msg.Type));

            MDriveType driveType = MDriveType.REMOVABLE;
            // A case-sensitive substring test on the raw path; any path that does not contain the
            // left base directory is checked against the right drive type.
            if (msg.Path.Contains(syncRule.LeftDir))
            {
                driveType = syncRule.LeftDriveType;
            }
            else
            {
                driveType = syncRule.RightDriveType;
            }

            if (msg.Type == Message.MessageTypes.Delete)
            {
                // A delete whose file still exists on that side is ignored outright. One whose
                // file is gone is queued for the delete timer instead of being copied now. Either
                // way the caller copies nothing.
                if (mStore.ExistsFile(msg.Path, driveType))
                {
                    bOkToProcess = false;
                }
                else
                {
                    AddMsgToDeleteList(msg);
                }
            }
            else
            {
                // A non-delete event for a queued path cancels the pending delete and is itself
                // not processed, so a delete followed by a re-create of the same path leads to no
                // copy from here.
                if (IsMsgInDeleteList(msg))
                {
                    RemoveMsgDeleteList(msg);
                }
                else
                {
                    bOkToProcess = true;

                    DBG.VERBOSE(string.Format("***** Not in Delete list: {0} - {1} - bOkToProcess={2}", msg.Path, msg.Type, bOkToProcess.ToString()));
                }
            }

            return bOkToProcess;
        }

        private bool IsMsgInDeleteList(Message msg)
        {
            // Keys are lower-cased, so D:\A.txt and d:\a.TXT share one entry.
            return mDeleleHashtable.Contains(msg.Path.ToLower());
        }

        private int DeleteListCount()
        {
            return mDeleleHashtable.Count;
        }

        private void AddMsgToDeleteList(Message msg)
        {
            if (!IsMsgInDeleteList(msg))
            {
                DBG.VERBOSE(string.Format("***** Add into Delete List: {0} - {1}", msg.Path, msg.Type));

                // A second delete for a path already queued is ignored, and the first DeleteMsg
                // stays.
                mDeleleHashtable[msg.Path.ToLower()] = new DeleteMsg(msg);
            }
        }

        private DeleteMsg GetDeleteMsgItem(Message msg)
        {
            if (IsMsgInDeleteList(msg))
            {
                return (DeleteMsg)mDeleleHashtable[msg.Path.ToLower()];
            }

            // Returns null when the path is not queued.
            return null;
        }

        private void RemoveMsgDeleteList(Message msg)
        {
            if (IsMsgInDeleteList(msg))
            {
                DBG.VERBOSE(string.Format("***** Remove from Delete List: {0}", msg.Path));

                mDeleleHashtable.Remove(msg.Path.ToLower());
            }
        }

        //called when user selects a different drive
        public override void SetJimFile( Guid jobId, SyncSide side, char driveLetter )
        {
            DBG.VERBOSE( "Set JIM file" );
            if( side == SyncSide.Left )
            {
                // Swaps only the first character, the drive letter: E:\Docs with F becomes
                // F:\Docs. The folder must already be known and non-empty, since Substring(1) on a
                // null or empty string throws.
                mLeftDirectory = driveLetter + mLeftDirectory.Substring(1);
                 mStore.SetLeftBaseDir(mLeftDirectory);
            }
            else if( side == SyncSide.Right )
            {
                mRightDirectory = driveLetter + mRightDirectory.Substring(1);
                mStore.SetRightBaseDir(mRightDirectory);
            }

            // The store's jim file record is updated with the new letter after the base directory.
            mStore.UpdateJimFileInfo(jobId.ToString(), driveLetter.ToString(), side);
            return;
        }

        public override XMLSettings.Settings GetJimFileInfo(string jobId, char driveLetter)
        {
            return mStore.GetJimFileInfo(jobId, driveLetter.ToString());
        }

        private void mVerifySyncTimer_Tick(object sender, System.Timers.ElapsedEventArgs e)
        {
            // While a copy runs, the tick is skipped. Stopping and restarting the timer begins a
            // fresh interval, so the next check comes one full interval after this tick.
            if (bIsSyncRunning == true)
            {
                mVerifySyncTimer.Stop();
                //stop timer temporarily
                if (mVerifySyncTimer.Enabled == false)
                {
                    mVerifySyncTimer.Start();
                }
                return;
            }

            try
            {
                // Stopped for the length of the check so a long Sync cannot overlap the next tick;
                // the finally block restarts it, so the next interval counts from the end of this
                // one.
                mVerifySyncTimer.Stop();

                if (bIsCheckingSyncMark == false)
                {
                    bool syncNeeded = true;

                    if (bIsSyncRunning == false)
                    {
                        syncNeeded = IsSyncNeeded();
                    }
                    else
                    {
                        syncNeeded = false;
                    }

                    // Runs a full pass without verification when the marks call for one.
                    if (syncNeeded == true && syncPair != null)
                    {
                        Sync(false);
                    }
                }
            }
            catch (NotReadyException exc)
            {
                // Errors get the usual text-based recovery and are only logged; nothing propagates
                // out of the tick.
                if (exc.Message.Contains("Cannot send command to the server because the response for previous one was not received")
					|| exc.Message.Contains("Another operation is pending") || exc.Message.Contains("Timeout exceeded"))
                {
                    if (mStore != null)
                    {
                        mStore.DisconnectMID();
                        EnsureStoreConnected();
                    }
                }
				else if (exc.Message.Contains("The server is down or does not exist"))
				{
					EnsureStoreConnected();
				}

                DBG.VERBOSE("ObraNix::Sync - Sync from " + LeftDirectory + " to " + RightDirectory + " failed: " + exc.Message);
            }
            catch (Exception exc)
            {
                if (exc.Message.Contains("Cannot send command to the server because the response for previous one was not received")
					|| exc.Message.Contains("Another operation is pending") || exc.Message.Contains("Timeout exceeded"))
                {
                    if (mStore != null)
                    {
                        mStore.DisconnectMID();
                       EnsureStoreConnected();
                    }
                }
				else if (exc.Message.Contains("The server is down or does not exist"))
				{
					EnsureStoreConnected();
				}

                DBG.VERBOSE("ObraNix::Sync - Sync from " + LeftDirectory + " to " + RightDirectory + " failed: " + exc.Message);
            }
            finally
            {
                if (mVerifySyncTimer.Enabled == false)
                {
                    mVerifySyncTimer.Start();
                }
                
            }

        }

        private void mDeleteTimer_Tick(object sender, System.Timers.ElapsedEventArgs e)
        {
            try
            {
                // Stopped while working and restarted in the finally block, so ticks never overlap
                // and the 5-second wait counts from the end of this one.
                mDeleteTimer.Stop();

                // The list size is checked without the lock, so an empty queue costs no lock or
                // connection.
                if (DeleteListCount() > 0)
                {
                    lock (syncPair)
                    {
                        // A failed ready check leaves the queue untouched for the next tick.
                        if (ReadyToProcess(true))
                        {
                            // Keys are copied first because entries are removed from the table
                            // inside the loop.
                            ArrayList arrKeys = new ArrayList(mDeleleHashtable.Keys);
                            foreach (string item in arrKeys)
                            {
                                DeleteMsg msgItem = (DeleteMsg)mDeleleHashtable[item];
                                // A delete goes ahead once its DeleteMsg is flagged ready or has
                                // grown too old; other entries wait for a later tick.
                                if (msgItem.bOkToProcess == true || msgItem.IsMsgTooOld() == true)
                                {
                                    if (bIsSyncRunning == false)
                                    {
                                        try
                                        {
                                            bIsSyncRunning = true;

                                            DBG.VERBOSE("Process Delete item: " + item);

                                            syncPair.FileStore = mStore;
                                            syncPair.SyncSingleItem(mStore, msgItem.msg);

                                            DBG.VERBOSE(string.Format("***** Remove from Delete List: {0}", item));

                                            // Removed only after a successful copy; a failure
                                            // leaves the entry queued, so the next tick tries it
                                            // again.
                                            mDeleleHashtable.Remove(item);

                                            bIsSyncRunning = false;
                                        }
                                        catch (Exception exc)
                                        {
                                            DBG.WARNING(exc.ToString());
                                            bIsSyncRunning = false;
                                        }
                                    }
                                }
                            }
                        }
                    }

                   
                           
                }
            }
            catch (Exception exce)
            {
                DBG.WARNING(exce.ToString());
            }
            finally
            {
                mDeleteTimer.Start();
            }

        }

        public bool IsSyncNeeded()
        {
            // The flag is set before waiting on the lock as well as after, so the verify tick sees
            // a check in progress even while this thread is still blocked.
            bIsCheckingSyncMark = true;

            // Starts at true, so any outcome not handled below asks for a full pass, including
            // missing marks, an Unknown comparison and a reached wait limit.
            bool bIsSyncNeeded = true;
            lock (syncPair)
            {
                bIsCheckingSyncMark = true;

                bool bVerifyOK = false;
                try
                {
                    bVerifyOK = VerifySyncMarkFiles();
                }
                catch (Exception)
                {
                    // A store error while reading the marks returns false, so no pass runs on a
                    // connection that just failed, and the wait counter starts over.
                    syncMarkWaitCount = 0;
                    bIsCheckingSyncMark = false;
                    return false;
                }

                if (bVerifyOK == true)
                {
                    if (leftSyncMarkFilePath.Length > 0 && rightSyncMarkFilePath.Length > 0)
                    {
                        CompareResult result = CompareSyncMarkFiles();
                        if (result == CompareResult.No_Sync_Needed)
                        {
                            syncMarkWaitCount = 0;
                            bIsSyncNeeded = false;
                        }
                        else if (result == CompareResult.Left_Sync_Mark_Start_Mid_Sync || result == CompareResult.Right_Sync_Mark_Start_Mid_Sync)
                        {
                            // Example with the limit of 5: ticks with a count of 0 to 4 reconnect,
                            // wait and raise the count, and the sixth tick finds 5, resets to 0
                            // and asks for a pass. At the default 5-minute interval that is about
                            // 25 minutes of waiting.
                            if (syncMarkWaitCount < SYNC_MARK_WAIT_COUNT_MAX)
                            {
                                if (mStore != null)
                                {
                                    mStore.DisconnectMID();
                                    EnsureStoreConnected();
                                }

                                ++syncMarkWaitCount;
                                bIsSyncNeeded = false;
                            }
                            else
                            {
                                syncMarkWaitCount = 0;
                            }
                       }
                        else
                        {
                            syncMarkWaitCount = 0;
                        }
                    }
                    else //one or more syncmarks are not present, need sync
                    {
                        syncMarkWaitCount = 0;
                    }
                }
                else
                {
                    syncMarkWaitCount = 0;
                }
                bIsCheckingSyncMark = false;
            }

            return bIsSyncNeeded;
        }

        private CompareResult CompareSyncMarkFiles()
        {
            CompareResult result = CompareResult.Unknown;

            // Without a store the result stays Unknown, which IsSyncNeeded treats as needing a
            // pass. The full-sync interval is passed in milliseconds.
            if (mStore != null)
            {
                long fullSyncTimeInterval = GetFullSyncTimeInterval();
                result = mStore.CompareSyncMarkFiles(mInstanceID, leftSyncMarkFilePath, rightSyncMarkFilePath, fullSyncTimeInterval);
                
            }

            return result;
        }

        private bool VerifySyncMarkFiles()
        {
            bool bIsVerified = true;

            if (mStore == null)
                return false;

            // Updates both path fields as a side effect; if the right side throws after the left
            // succeeded, the left field already holds its new value.
            try
            {
                leftSyncMarkFilePath = mStore.VerifyLeftSyncMarkFile(mInstanceID);
            }
            catch (Exception fseLeft)
            {
                DBG.VERBOSE("ObraNix::VerifySyncMarkFiles - Verify left sync mark file failed. Error: " + fseLeft.Message);
                // Rethrown so IsSyncNeeded can tell a store failure apart from a missing mark.
                throw;
            }
            
            try
            {
                rightSyncMarkFilePath = mStore.VerifyRightSyncMarkFile(mInstanceID);
            }
            catch (Exception fseRight)
            {
                DBG.VERBOSE("ObraNix::VerifySyncMarkFiles - Verify right sync mark file failed. Error: " + fseRight.Message);
                throw;
            }

            // Verified only when the store returned a non-empty path for both sides; an empty path
            // means that side has no mark.
            if (leftSyncMarkFilePath.Length > 0
                && rightSyncMarkFilePath.Length > 0)
            {
                bIsVerified = true;
            }
            else
            {
                bIsVerified = false;
            }

            return bIsVerified;
        }

        private bool CreateSyncMarkFiles(bool isSyncing)
        {
            bool bIsCreated = false;
            bool bLeftIsCreated = true;
            bool bRightIsCreated = true;

            string sStartTime;
            string sEndTime;
            DateTime nowTime = DateTime.Now;
            try
            {
                // Call with true before a copy and false after it. The start call stamps start and
                // end with the same file time, and the end call reuses that start and stamps a new
                // end. An end call with no start call before it writes a start of 0.
                if (isSyncing == true)
                {
                    // ToFileTime converts local time to 100-ns intervals since 1601 UTC.
                    mSyncStartTime = nowTime.ToFileTime();
                    sStartTime = mSyncStartTime.ToString();
                    mSyncEndTime = mSyncStartTime;
                    sEndTime = sStartTime;
                }
                else
                {
                    sStartTime = mSyncStartTime.ToString();
                    mSyncEndTime = nowTime.ToFileTime();
                    sEndTime = mSyncEndTime.ToString();
                }
            }
            catch (Exception exc)
            {
                DBG.ERROR("ObraNix::CreateSyncMarkFiles - " + exc.Message);
                return bIsCreated;
            }

            // With no store neither mark is attempted and both flags stay true, so the method
            // returns true.
            if (mStore != null)
            {
                try
                {
                    //create left sync mark file
                    leftSyncMarkFilePath = mStore.CreateLeftSyncMarkFile(mInstanceID, sStartTime, sEndTime, isSyncing);
                }
				catch 
				{
                    // A failure on the left side is swallowed, with no logging or recovery.
                    bLeftIsCreated = false;					
				}
				try
				{
                    //create right sync mark file
                    rightSyncMarkFilePath = mStore.CreateRightSyncMarkFile(mInstanceID, sStartTime, sEndTime, isSyncing);
                }
                catch (Exception exc)
                {
                	bRightIsCreated = false;
                	
					// Only the busy-connection messages trigger a reconnect here; a timeout does
					// not.
					if (exc.Message.Contains("Cannot send command to the server because the response for previous one was not received")
						|| exc.Message.Contains("Another operation is pending"))
					{
						if (mStore != null)
						{
							mStore.DisconnectMID();
							EnsureStoreConnected();
						}
					}
                }                
            }

            if (bLeftIsCreated == true && bRightIsCreated == true)
            {
                bIsCreated = true;
            }
            else
            {
                bIsCreated = false;
            }

            return bIsCreated;
        }

        private void GetFtpItemListInfo(string directoryPath)
        {
            mStore.Connect();
            ArrayList itemList = mStore.GetFtpItemListInfo(directoryPath);
            for (int i = 0; i < itemList.Count; i++)
            {
                FtpItemInfo info = (FtpItemInfo)itemList[i];
            }
            mStore.Disconnect();
        }

        private void GetSyncLeftRightDirs()
        {
            // Looks only at the rules for this instance. Each of the two fixed rule IDs supplies
            // one folder, and any other rule is logged. A later matching rule overwrites an
            // earlier one, and a folder with no rule keeps its previous value.
            ProcessingRules rules = ProcessingRulesHelper.FilterByProviderID(ProcessingRulesManager.Instance.Rules, mInstanceID, true);

            foreach (ProcessingRules.ProcessingRuleRow rule in rules.ProcessingRule)
			{
                // check for provider ID, and provider path rule type
                if (String.Compare(rule.ID, "469CBA5B-2410-4582-8E72-CBAC8269483E") == 0)
                {
                    mLeftDirectory = ProcessingRulesHelper.GetLiteralPathForRow(rule);
                    
                }
                else if (String.Compare(rule.ID, "8149A463-37C3-40A0-9A97-4C0803913CAC") == 0)
                {
                    mRightDirectory = ProcessingRulesHelper.GetLiteralPathForRow(rule);
                }
                else
                {
                    DBG.ERROR("Unknown rule: " + rule.ID.ToString());
                }
			}            
        }

        
        private void GetSyncLeftRightDriveTypes()
        {
            string sTmp = string.Empty;

            ProcessingRules rules = ProcessingRulesHelper.FilterByProviderID(ProcessingRulesManager.Instance.Rules, mInstanceID, true);

            foreach (ProcessingRules.ProcessingRuleRow rule in rules.ProcessingRule)
            {
                // check for provider ID, and provider path rule type
                if (rule.ID == RuleConfigInfo.SYNC_LEFT_DRIVE_RULE_ID)
                {
                    sTmp = ProcessingRulesHelper.GetLiteralPathForRow(rule);
                    // Backslashes are stripped so the stored text matches an MDriveType name; for
                    // example, REMOVABLE\ becomes REMOVABLE. Text that names no member makes
                    // Enum.Parse throw, which aborts Config.
                    sTmp = sTmp.Replace("\\", "");
                    LeftDriveType  = (MDriveType) Enum.Parse(typeof(MDriveType), sTmp); 
					

                }
                else if (rule.ID == RuleConfigInfo.SYNC_RIGHT_DRIVE_RULE_ID)
                {
                    sTmp = ProcessingRulesHelper.GetLiteralPathForRow(rule);
                    sTmp = sTmp.Replace("\\", "");
                    RightDriveType = (MDriveType) Enum.Parse(typeof(MDriveType), sTmp);
                }
                else
                {
                    DBG.ERROR("Unknown rule: " + rule.ID.ToString());
                }
            }
            sTmp = string.Empty;
        }

        protected bool EnsureStoreConnected()
        {
            // Returns Connect's result. Callers use it before store calls and to reconnect after
            // DisconnectMID.
            return Connect();
        }

        private bool ReconnectUsingUNCPath()
        {
            // With no UNC folder configured, it returns false and leaves the store alone.
            // Otherwise it switches the left folder to the UNC form, disposes the store, builds
            // and connects a new one, and hands that store and the refreshed base directories to
            // SyncPair.
            bool bResult = false;

            DBG.VERBOSE( "ObraNix::ReconnectUsingUNCPath() - Entering..." );

            // If a UNC path is available, go with it
            if( mUNCLeftDirectory != null )
            {
                // Switches only when the two paths differ, ignoring case, and the current one is
                // not already UNC. The new value also goes into ftpConfig, so the store built
                // below uses it.
                if( ( String.Compare( mLeftDirectory, mUNCLeftDirectory, true ) != 0 )
                    && ( !NetHelper.IsUNC( mLeftDirectory ) ) )
                {
                    DBG.INFO( String.Format(
                                  "ObraNix::ReconnectUsingUNCPath() - Set LeftDirectory to use UNC path - from \"{0}\" to \"{1}\"",
                                  mLeftDirectory, mUNCLeftDirectory ) );
                    mLeftDirectory = mUNCLeftDirectory;
                    ftpConfig.LeftBaseDir = mUNCLeftDirectory;
                }

                // The store is disposed and replaced even when the folder did not change, so every
                // call rebuilds the connection.
                mStore.Dispose();
                mStore = null;
                mStore = CreateFileStore();
				
				DBG.INFO( String.Format(
                                  "ObraNix::ReconnectUsingUNCPath() - CreateFileStore with new path: LeftDirectory - \"{0}\"  RightDirectory - \"{1}\"", 
                                  mLeftDirectory, mRightDirectory ) );
				
                if (mStore != null)
                {
                    bResult = mStore.Connect();
                    // Keeps syncRule and SyncPair pointing at the new store. During the first
                    // Config both are still null, so this step is skipped there, and Config copies
                    // the directories itself afterwards.
                    if (syncPair != null && syncRule != null)
                    {
                        syncRule.LeftDir = mStore.GetLeftBaseDir();
                        syncRule.RightDir = mStore.GetRightBaseDir();
                        syncPair.UseNewSyncRuleAndFileStore( syncRule, mStore );
                    }
                }
            }

            return bResult;
        }

        public new static SpaceInfo GetSpaceInformation(XMLSettings.Settings config)
        {
            // Hides the base class's static method with new, and reports a valid destination with
            // both size values at UInt64.MaxValue, whatever the config holds.
            return new SpaceInfo(ProviderDestinationStatus.Valid_Destination, false, System.UInt64.MaxValue, System.UInt64.MaxValue, 0);
        }

        protected virtual void UpdateJimFileInfo(string instanceID, string rootDir, SyncSide side)
        {
				mStore.UpdateJimFileInfo(instanceID, rootDir, side);
		}

		protected virtual bool ValidStoreDestination(string instanceID, string rootDir, SyncSide side, string rootDirUNC)
		{
			bool bResult = false;
			lock(syncPair)
			{
				// Answers false while a copy runs, without touching the store.
				if (bIsSyncRunning == false)
				{
					try
					{
						// Reapplies the configured UI culture on the calling thread, which may be
						// a timer thread.
						Thread.CurrentThread.CurrentUICulture = ci;
						if (EnsureStoreConnected())
						{
							bResult = mStore.ValidStoreDestination(instanceID, rootDir, side, rootDirUNC);
						}
					}
					catch (Exception exc)
					{
						// Any failure is logged with the folder, or as null, and reported as
						// false; nothing propagates.
						if (rootDir != null)
						{
							DBG.VERBOSE (string.Format ("ObraNix::ValidStoreDestination: File path - {0}. Error - {1}",
                                  rootDir.ToString(), exc.ToString()));
						}
						else
						{
							DBG.VERBOSE (string.Format ("ObraNix::ValidStoreDestination: File - null. Error - {0}",
                                  exc.ToString()));
						}
					}
				}
			}

			return bResult;
		}

        protected override void Dispose (bool disposing)
        {
            // The snapshot and both timers are cleaned up only once and only when disposing, but
            // base.Dispose is called on every call and its errors are logged rather than thrown.
            if (!IsDisposed)
            {
                if (disposing && mSnapshot != null)
                {
                    mSnapshot.Remove(snapshotDirectory);
                    mSnapshot = null;
                }

                if (disposing)
                {
                    if (mDeleteTimer != null)
                    {
                        // Timers are stopped before disposal, so no new ticks are scheduled from
                        // here.
                        mDeleteTimer.Stop();
                        mDeleteTimer.Dispose();
                    }
                    if (mVerifySyncTimer != null)
                    {
                        mVerifySyncTimer.Stop();
                        mVerifySyncTimer.Dispose();
                    }
                }

                IsDisposed = true;
            }

            try
            {
                base.Dispose(disposing);
            }
            catch (Exception exc)
            {
                DBG.ERROR(exc.ToString());
            }
        }
	}



}

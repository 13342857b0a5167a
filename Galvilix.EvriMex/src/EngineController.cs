/*
 * Runs the file-change engine that feeds provider instances: one ProviderInstance per instance XML
 * file is kept in a Guid-keyed table, and change-manager Notify events become messages in a
 * SQLite-backed source queue. Start launches one worker thread whose DoWork loop first reloads
 * plans queued by ProviderInstanceChanged, then runs maintenance and retry when they are due, then
 * takes one queued message and hands its rule matches to the overridable ProcessMatches. Stop,
 * Pause and Resume drive every instance's HUD and the controller state, which UpdateStatus turns
 * into a status code that is raised as an event and written to the registry.
 */
using System;
using System.IO;
using System.Data;
using System.Diagnostics;
using System.Threading;
using System.Collections;
using System.Security.Permissions;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Lifetime;
using System.Runtime.CompilerServices;
using System.Configuration;
using System.Text;

using Microsoft.Win32;

using Galvilix.Interop;
using Galvilix.Utility;
using XMLSettings;

using Galvilix.EvriMex.Providers;
using Galvilix.EvriMex.Utility;
using Galvilix.EvriMex.DataAccess;

using MessageQueue = Galvilix.EvriMex.MessageQueue;

namespace Galvilix.EvriMex
{
	/// <summary>
	/// Summary description for EngineController.
	/// </summary>
	[PermissionSet(SecurityAction.InheritanceDemand, Name="FullTrust")]
	[PermissionSet(SecurityAction.LinkDemand, Name="FullTrust")]
	[CLSCompliant(false)]
	public class EngineController :  MarshalByRefObject, IDisposable
	{
		/// <summary>
		/// Leaves Init unrun: the settings object and source queue stay null and the sleep interval
		/// keeps its 5000 ms default, so DoWork, which reads the queue on every pass, needs the
		/// path constructor.
		/// </summary>
		public EngineController()
		{
		}
		
		/// <summary>
		/// Init reads the install dir and the given settings file and opens the source queue; any
		/// error opening the queue other than a malformed database is rethrown out of this
		/// constructor.
		/// </summary>
		public EngineController(string pathToConfig)
		{
			Init(pathToConfig);
		}

		/// <summary>
		/// Dispose(false) skips disposing provider instances and only sets the disposed flag, since
		/// other managed objects may already be finalized on this path.
		/// </summary>
		~EngineController()
		{
			Dispose(false);
		}

		/// <summary>
		/// Raised through DoNotifyProviderInstanceAdded after a plan has been created and added to
		/// the table; a subscriber that throws is removed from the event.
		/// </summary>
		public event MessageSinksChangedHandler OnProviderInstanceAdded;
		/// <summary>
		/// Raised by UnloadProviderInstance before the instance is stopped, disposed and taken out
		/// of the table, so handlers can still look it up by ID.
		/// </summary>
		public event MessageSinksChangedHandler OnProviderInstanceDeleted;
		/// <summary>
		/// Raised by UpdateStatus only when the combined status code actually changes, and it
		/// carries the new code.
		/// </summary>
		public event EngineControllerStatusChangedHandler OnStatusChanged;

		/// <summary>
		/// Sets the ChangeManager for a specified FS Provider
		/// </summary>
		public ChangeManager ChangeManager
		{
			// Each assignment adds a Notify handler, so assigning the same manager twice enqueues
			// each change twice, and an earlier manager keeps its handler. Start, Stop,
			// UpdateChangedProvider, HandleDeviceEvent and EnableWatcher use the field without a
			// null check, so it has to be assigned before any of them run.
			set
			{
				mChangeManager = value;
				mChangeManager.Notify += new ChangeManagerEventHandler(mChangeManager_Notify);
			}
		}

		/// <summary>
		/// Returns the live table, not a copy; DoMaintenance and DoRetry lock its SyncRoot while
		/// iterating it. It is null until Start has run LoadProviders.
		/// </summary>
		protected internal Hashtable ProviderInstances
		{
			get
			{
				if (IsDisposed) 
					throw new ObjectDisposedException("Object Disposed");

				return mProviderInstances;
			}
		}

		protected internal MessageQueue.IMessageQueue SourceQ
		{
			get
			{
				if (IsDisposed) 
					throw new ObjectDisposedException("Object Disposed");

				return mSourceQ;
			}
		}
		
		#region virtuals and helpers
		
		/// <summary>
		/// Call to start the controller
		/// </summary>
		public virtual void Start()
		{
			if (IsDisposed) 
				throw new ObjectDisposedException("Object Disposed");

			DBG.VERBOSE("EngineController::Start()" );
			// Start proceeds only from STOPPED; a RUNNING or SUSPENDED controller returns here, so
			// Resume, not Start, is the way out of SUSPENDED.
			if (mControllerStatus != ControllerStatus.STOPPED)
			{
				return;
			}

			// LoadProviders builds a fresh table from the instance XML files each time, so a Start
			// after Stop reloads every plan from disk.
			LoadProviders();
			if ((mProviderInstances == null) || (mProviderInstances.Count == 0))
			{
				DBG.INFO("EngineController::Start() - No providers loaded.");
			}
			else
			{
				foreach (ProviderInstance pi in mProviderInstances.Values)
				{
					try
					{
						// Uninitialized instances are left alone and paused ones stay stopped.
						// When Init had to recreate the source queue database (mNeedToVerify),
						// every unscheduled instance is also flagged for verification.
						if (pi.Initialized)
						{
							if ( ! pi.HUD.IsPaused() )
							{
								pi.HUD.Start();
							}
							if ( ( ! pi.HUD.IsScheduled() ) && (mNeedToVerify == true) )
							{
								pi.NeedsVerification = true;
							}
						}
					}
					catch (Exception e)
					{
						DBG.ERROR("EngineController::Start() - " + e.ToString());
					}
				}
				// Cleared only on this branch, so if no providers loaded the flag stays set for
				// the next Start.
				mNeedToVerify = false;
			}

			try
			{
				// mWorkerThread is created here and set to null by Stop, both under lock(this);
				// because Start only gets this far from STOPPED, a new Thread is normally made for
				// each run, and an exception from Thread.Start is logged by the catch below.
				lock(this)
				{
					if (mWorkerThread == null)
					{
						mWorkerThread = new Thread(new ThreadStart(DoWork));
						// Thread.Name can be set only once and throws InvalidOperationException
						// after that; the check and empty catch keep naming from failing the
						// start.
						if (mWorkerThread.Name == null)
							try { mWorkerThread.Name = "Engine Controller Worker"; } catch {}
						mWorkerThread.Priority = ThreadPriority.Normal;
					}
				}
				mWorkerThread.Start();
			}
			catch (Exception e)
			{
				DBG.ERROR("EngineController::Start() - " + e.ToString());
			}

			DBG.VERBOSE("EngineController::Start() - Initializing change manager paths");
			{
				PathSpec[] excludePaths;
				PathSpec[] watchPaths;
				
				// The watch list is the PathsForRules result with its flag set to true, less the
				// paths that every rule excludes; UpdateChangedProvider repeats the same
				// computation after a plan changes.
				excludePaths = ProcessingRulesHelper.PathsForRules( ProcessingRulesManager.Instance.Rules, true );
				watchPaths = ProcessingRulesHelper.RemovePathsExcludedByAllRules( excludePaths, ProcessingRulesManager.Instance.Rules );
				mChangeManager.PathsToWatch = watchPaths;
				
				// The state becomes RUNNING only after the worker thread and watch paths are set,
				// and UpdateStatus then publishes it.
				mControllerStatus = ControllerStatus.RUNNING;
				UpdateStatus();
				// The offline check runs on this thread, while the Outlook copy gets its own
				// thread so a large file copy does not hold up Start.
				CheckForOffLineJob();
				//Do backup Outlook
				NeedsBackupOutlook();
			}
		}

		public StatusCode GetStatus()
		{
			if (IsDisposed) 
				throw new ObjectDisposedException("Object Disposed");

			// Maps only the controller state, unlike mStatus, which also carries extended bits:
			// SUSPENDED gives Suspended, STOPPED gives Stopped, and RUNNING gives Idle. The catch
			// only logs and returns the value computed so far.
			StatusCode ret = StatusCode.Idle;
			try
			{
				if (mControllerStatus == ControllerStatus.SUSPENDED)
				{
					ret = StatusCode.Suspended;
				}
				else if (mControllerStatus == ControllerStatus.STOPPED)
				{
					ret = StatusCode.Stopped;
				}
				else
				{
					ret = StatusCode.Idle;
				}
			
				return ret;
			
			}
			catch (ObjectDisposedException ode)
			{
				DBG.ERROR(ode.Message);
				return ret;
			}
		}

		/// <summary>
		/// Call to stop the controller
		/// </summary>
		public virtual void Stop()
		{
			DBG.VERBOSE("EngineController::Stop()" );
			if (IsDisposed) 
				throw new ObjectDisposedException("Object Disposed");

			// Stop works from both RUNNING and SUSPENDED; an already stopped controller returns
			// without touching threads or HUDs.
			if (mControllerStatus == EngineController.ControllerStatus.STOPPED)
			{
				return;
			}
			
			try
			{
				if (mWorkerThread != null)
				{
					// Abort raises ThreadAbortException inside DoWork, which breaks its loop. Join
					// waits for that exit; an abort that the runtime let pass (seen under Mono, in
					// a wait) is asked for again.
					mWorkerThread.Abort();
					while (!mWorkerThread.Join(1000))
					{
						mWorkerThread.Abort();
					}
					lock (this)
					{
						mWorkerThread = null;
					}
				}
			}
			catch (Exception e)
			{
				DBG.ERROR("EngineController::Stop() - " + e.ToString());
			}

			if (mProviderInstances != null)
			{
				foreach (ProviderInstance pi in mProviderInstances.Values)
				{
					try
					{
						// Each HUD is stopped only after the worker thread has exited, with -1 as
						// the wait time; an instance that throws is logged and the rest still
						// stop.
						pi.HUD.Stop(-1);
					}
					catch (Exception e)
					{
						DBG.ERROR("EngineController::Stop() - " + e.ToString());
					}
				}
			}

			// Start assigns a freshly computed list, so nothing from before the stop is reused.
			mChangeManager.PathsToWatch = null;

			mControllerStatus = EngineController.ControllerStatus.STOPPED;
			UpdateStatus();
		}

		/// <summary>
		/// Call to pause the backup controller
		/// </summary>
		public virtual void Pause(Guid messageSinkID, int waitTime)
		{
			if (IsDisposed) 
				throw new ObjectDisposedException("Object Disposed");

			// Affects one instance only: it is marked paused and stopped with the caller's wait
			// time, while mControllerStatus is unchanged, so UpdateStatus publishes the same
			// state. An unknown ID does nothing.
			if (mProviderInstances.ContainsKey(messageSinkID))
			{
				ProviderInstance pi = (ProviderInstance)mProviderInstances[messageSinkID];
				pi.HUD.SetPaused(true);
				pi.HUD.Stop(waitTime);
				
				UpdateStatus();
			}
		}

		/// <summary>
		/// Call to pause the controller
		/// </summary>
		public virtual void Pause()
		{
			if (IsDisposed) 
				throw new ObjectDisposedException("Object Disposed");

			// Only a RUNNING controller pauses. Each instance is marked paused before its HUD
			// stops, and that paused flag makes Start and UpdateChangedProvider leave the instance
			// stopped later.
			if (mControllerStatus != EngineController.ControllerStatus.RUNNING)
			{
				return;
			}
			
			if (mProviderInstances != null)
			{
				foreach (ProviderInstance pi in mProviderInstances.Values)
				{
					try
					{
						pi.HUD.SetPaused(true);	
						pi.HUD.Stop(-1);
					}
					catch (Exception e)
					{
						DBG.ERROR("EngineController::Pause() - " + e.ToString());
					}
				}
			}

			mControllerStatus = EngineController.ControllerStatus.SUSPENDED; 
			UpdateStatus();
		}

		/// <summary>
		/// Call to resume the backup controller
		/// </summary>
		public virtual void Resume(Guid messageSinkID)
		{
			if (IsDisposed) 
				throw new ObjectDisposedException("Object Disposed");

			// Starts the one instance and sets the whole controller to RUNNING, whatever state it
			// had before; an unknown ID does nothing.
			if (mProviderInstances.ContainsKey(messageSinkID))
			{
				ProviderInstance pi = (ProviderInstance)mProviderInstances[messageSinkID];
				pi.HUD.Start();
				
				mControllerStatus = EngineController.ControllerStatus.RUNNING; 
				UpdateStatus();
			}
		}

		/// <summary>
		/// Call to resume the backup controller
		/// </summary>
		public virtual void Resume()
		{
			if (IsDisposed) 
				throw new ObjectDisposedException("Object Disposed");

			// Only from SUSPENDED. The table needs no null check here, because SUSPENDED is
			// reached only from RUNNING, which Start sets after LoadProviders has built the table.
			if (mControllerStatus != EngineController.ControllerStatus.SUSPENDED)
			{
				return;
			}

			foreach (ProviderInstance pi in mProviderInstances.Values)
			{
				try
				{
					pi.HUD.Start();
				}
				catch (Exception e)
				{
					DBG.ERROR("EngineController::Resume() - " + e.ToString());
				}
			}

			mControllerStatus = EngineController.ControllerStatus.RUNNING; 
			UpdateStatus();
		}


		/// <summary>
		/// Call to get the source queue for the controller
		/// </summary>
		public MessageQueue.IMessageQueue GetSourceQueue()
		{
			if (IsDisposed) 
				throw new ObjectDisposedException("Object Disposed");

			return mSourceQ;
		}

		/// <summary>
		/// Call to force a verify on a specified sink
		/// </summary>
		/// <param name="messageSinkID"></param>
		public virtual void VerifyMessageSink(Guid messageSinkID, bool bFullVerify)
		{
			if (IsDisposed) 
				throw new ObjectDisposedException("Object Disposed");

			// Only records the request on the instance; no verify runs here. FullVerify is
			// overwritten on each call, so a later call with false replaces an earlier true.
			if (mProviderInstances.ContainsKey(messageSinkID))
			{
				ProviderInstance pi = (ProviderInstance)mProviderInstances[messageSinkID];
				pi.NeedsVerification = true;
				pi.FullVerify = bFullVerify;
			}
		}

		/// <summary>
		/// Call to force a verify on all sinks
		/// </summary>
		public void VerifyAllMessageSinks()
		{
			if (IsDisposed) 
				throw new ObjectDisposedException("Object Disposed");

			// Every loaded instance is flagged with FullVerify false before the RecommendVerify
			// value is removed.
			foreach (Guid messageSinkID in mProviderInstances.Keys)
			{
				VerifyMessageSink(messageSinkID, false);
			}
			// The value is removed under HKEY_USERS at UsersRegistryBase, where the monitor
			// reads it.
			using (RegistryKey currentUser = Registry.Users.OpenSubKey(RegistryConfigInfo.Instance.UsersRegistryBase, true))
			{
				// OpenSubKey returns null when the key is missing, and DeleteValue with false as
				// its second argument ignores a missing value, so neither case throws.
				if(currentUser != null)
				{
					currentUser.DeleteValue("RecommendVerify", false);
					currentUser.Close();
				}
			}
		}

		/// <summary>
		/// Call to verify a directory without waiting for a re-register of prior work
		/// </summary>
		/// <param name="path">The path to check</param>
		/// <param name="subFolders">Whether or not to include sub-folders into the verify</param>
		public void VerifyDirectory(string path, bool subFolders)
		{
			if (IsDisposed) 
				throw new ObjectDisposedException("Object Disposed");

			// DoVerifyDirectory is empty in this class; being virtual, a derived class supplies
			// the work. ProcessDirectoryMessage calls this for newly created folders.
			DoVerifyDirectory(path,subFolders);
		}

		/// <summary>
		/// Call to postpone manual verify job.
		/// </summary>
		public void PostponeVerify()
		{
			if (IsDisposed) 
				throw new ObjectDisposedException("Object Disposed");
		}

		public void ProviderInstanceChanged(Guid providerInstanceId, bool bVerifyRequired)
		{
			DBG.VERBOSE("EngineController::ProviderInstanceChanged() - " + providerInstanceId.ToString() );

			if (IsDisposed) 
				throw new ObjectDisposedException("Object Disposed");

			// Only queues the request under the table's SyncRoot; the worker applies it in
			// ProcessChangedProviders on its next pass. A second call for the same ID before then
			// overwrites the flag, so calls with true and then false leave false.
			lock (mChangedProviders.SyncRoot)
			{
				mChangedProviders[providerInstanceId] = bVerifyRequired;
			}
		}

		public IEnumerable EnumProviderInstanceHUDs()
		{
		    DBG.VERBOSE("In EngineController::EnumProviderInstanceHUDs()");
			if (IsDisposed) 
				throw new ObjectDisposedException("Object Disposed");

			// Returns a snapshot list of HUD references, so later loads or unloads do not change a
			// list already handed out.
			ArrayList huds = new ArrayList(mProviderInstances.Count);
			foreach (ProviderInstance pi in mProviderInstances.Values)
			{
				huds.Add(pi.HUD);
			}
			return huds;
		}

		public IProviderInstanceHUD GetProviderInstanceHUD(Guid instanceId)
		{
			if (IsDisposed) 
				throw new ObjectDisposedException("Object Disposed");
			
			// The Hashtable indexer returns null for a missing key, so an unknown ID yields null
			// rather than throwing.
			ProviderInstance instance = (ProviderInstance)mProviderInstances[instanceId];
			if (instance != null)
			{
				return instance.HUD;
			}
			else
			{
				return null;
			}
		}

		#endregion

		#region helpers

		private void NeedsBackupOutlook()
		{
			// The new thread is a foreground thread, as IsBackground is not set, so the process
			// does not end while a copy is running.
			Thread thread = new Thread(new ThreadStart(DoBackupOutlookThread));
			thread.Name = "DoBackupOutlookThread";
			thread.Start();
		}

		private void DoBackupOutlookThread()
		{
			DoBackupOutlook();
		}

		private void DoBackupOutlook()
		{
			// Runs only when the rules enable Outlook. The file location is read from the Outlook
			// subkey of the configured registry base under HKEY_CURRENT_USER; a missing key ends
			// here, and a missing value gives the empty string, which File.Exists rejects.
			if (ProcessingRulesHelper.IsOutlookEnabled( ProcessingRulesManager.Instance.Rules ))
			{
				// use registry query to find Outlook pst path;
				string strOutlookPath = null;
				string strKeyPath = ConfigurationManager.AppSettings["Gartelix.RegistryBase"] + "\\" + "Outlook";
				using (RegistryKey currentUser = Registry.CurrentUser.OpenSubKey((strKeyPath)))
				{
					if (currentUser != null)
					{
						strOutlookPath = (string) currentUser.GetValue("OutlookLocation", string.Empty);
						currentUser.Close();
					}
					else
					{
						DBG.INFO(string.Format("Registry doesn't exist: {0}", strKeyPath));
						return;
					}
				}
				DBG.INFO(string.Format("Get Outlook path from registery: {0}", strOutlookPath));

				if (strOutlookPath != null && File.Exists(strOutlookPath))
				{
					// A copy is made only when the file is not in use; otherwise this returns, and
					// in this class the attempt is made again only on the next Start.
					if (!OLUtility.IsFileInUse(strOutlookPath))
					{
						try
						{
							DBG.INFO(string.Format("Making a backup copy of {0}",strOutlookPath));
							// A null result means no copy was made; otherwise the mapping from the
							// original path to the copy is recorded under the registry base.
							string strLocalCopyPath = OLUtility.MakeACopy(strOutlookPath);
							if (strLocalCopyPath != null)
							{
								//Update registry
								FileInfo fileInfo = new FileInfo(strLocalCopyPath);
								DBG.INFO(string.Format("Update Outlook backup information in the registry {0}",strOutlookPath));
								OLUtility.SetLocalCopyMapped(ConfigurationManager.AppSettings["Gartelix.RegistryBase"], strOutlookPath, strLocalCopyPath);
							}
						}
						catch (Exception ex)
						{
							DBG.ERROR(ex.ToString());
						}
					}
					else
					{
						DBG.INFO("Outlook.pst file is in use.");
						return;
					}
				}
				else
				{
					DBG.INFO(string.Format("Outlook file doesn't exist",strOutlookPath));
				}
			}
		}

		private void CheckForOffLineJob()
		{
			// Does at Start, for every removable or network drive already present, what
			// HandleDeviceEvent does on device arrival, but only when GetOffLineProvider reports
			// at least one plan.
			Hashtable offlineprovider = GetOffLineProvider();
			ArrayList results = new ArrayList();
			bool backup = false;
			try
			{
				if (offlineprovider.Count > 0)
				{
					foreach (MDriveInfo d in MDriveInfo.GetAllDrives())
					{
						if ((d.DriveType == MDriveInfo.DeviceType.Removable)
							|| (d.DriveType == MDriveInfo.DeviceType.Network))
						{
							ArrayList ret = new ArrayList();
								
							// For the "Sync" product the offline plans with a path on the drive
							// are looked for first, then any plan with a path there, and backup
							// becomes true so the plans are reloaded with a verify; other products
							// re-point offline backup destinations and request no verify.
							if (ConfigManager.Instance.ProductType == "Sync") 
							{
								ret = FindOffLineMatchForAS(offlineprovider,d.Name[0]);
								if (ret.Count == 0)
                                    ret = FindMatchPathForAS(d.Name[0]);
								backup = true;
							}
							else
							{
								ret = FindOffLineMatchForAB(offlineprovider,d.Name[0]);							
							}
							// A plan found on several drives or through several paths is passed to
							// ProviderInstanceChanged once.
							foreach (Guid g in ret)
							{
								if (!results.Contains(g))
								{
									results.Add(g);
								}								
							}							
						}
					}
					foreach(Guid re in results)
					{
						ProviderInstanceChanged(re,backup);
					}
				}
			}
			catch (Exception e)
			{
				DBG.ERROR("EngineController::CheckForOffLineJob() - " + e.ToString());
			}
		}	 

		private ArrayList FindOffLineMatchForAS(Hashtable list, char driveLetter)
		{
			ArrayList result = new ArrayList();
			
			try
			{	
				if (list.Count > 0)
				{
					ProviderInstance pi;
					// The table maps ID strings to Guids (see GetOffLineProvider), so Values
					// yields Guids. A path matches when its first character equals the letter
					// exactly and its second is ':', so 'e' and 'E' differ; an ID is added once
					// per matching path.
					foreach (Guid instanceId in list.Values)
					{ 
						pi = (ProviderInstance)mProviderInstances[instanceId];
					
						if (NeedToCheckThisProvider(pi))
						{						
							PathSpec[] paths = ProcessingRulesHelper.GetPathsForInstance( ProcessingRulesManager.Instance.Rules, instanceId);					
							foreach (PathSpec ps in paths)
							{							  
								if (ps.Path[0]==driveLetter && ps.Path[1] == ':')
								{
									result.Add(instanceId);
								}										
							}
						}
					}
				}
			}
			catch (Exception e)
			{
				DBG.ERROR("EngineController::FindMOffLineatchForAS() - " + e.ToString());
			}
			return result;
		}

		private ArrayList FindOffLineMatchForAB(Hashtable list, char driveLetter)
		{
			ArrayList result = new ArrayList();

			try
			{
				if (list.Count > 0)
				{
					ProviderInstance pi;
					foreach (Guid instanceId in list.Values)
					{
						pi = (ProviderInstance)mProviderInstances[instanceId];
						if (NeedToCheckThisProvider(pi))	
						{
							// Both values are read from the plan's ProviderSettings section; a
							// plan with an empty dest or usermachine is skipped.
							string path = InstanceManager.Instance.GetSettingStr(instanceId.ToString(), "ProviderSettings", "dest", string.Empty);
							string usermachine = InstanceManager.Instance.GetSettingStr(instanceId.ToString(), "ProviderSettings", "usermachine", string.Empty);
							if (path != null && path != string.Empty)
							{
								if (usermachine !=null && usermachine != string.Empty)
								{
									// Swaps the drive letter of the stored destination. For
									// "E:\Backups" on drive F this is "F:\Backups". The plan
									// matches only if F:\Backups\Gartelix\<usermachine>\<ID>.jim
									// exists, and the new destination is then saved.
									string checkPath = string.Format("{0}{1}", driveLetter, path.Substring(1));
									checkPath = Path.Combine(checkPath,"Gartelix");
									checkPath = Path.Combine(checkPath,usermachine);
									checkPath = Path.Combine(checkPath,instanceId.ToString().ToUpper()+".jim");
									if (File.Exists(checkPath))
									{
										DBG.INFO(string.Format("EngineController::FindOffLineMatchForAB() - Find a match for {0} plan, path: {1}" , usermachine, checkPath));
										
										// The new dest is written into the live provider's config
										// table only if it already has a "dest" key, and is saved
										// to the instance settings in any case, so later reads of
										// dest, as in HandleFile, see the new drive.
										Hashtable csetting = pi.Provider.GetConfig();
										string newPath = string.Format("{0}{1}", driveLetter, path.Substring(1));
										if (csetting.ContainsKey("dest"))
										{
											DBG.INFO(string.Format("EngineController::FindOffLineMatchForAB() - Update new dest {0}", newPath));
											csetting["dest"] = newPath;
										}
										//update instance setting
										DBG.INFO(string.Format("EngineController::FindOffLineMatchForAB() - Save new dest {0}", newPath));
										InstanceManager.Instance.SaveSettingStr(instanceId.ToString(),"ProviderSettings", "dest", newPath);
										result.Add(instanceId);								
									}
									else
									{
										DBG.INFO(string.Format("EngineController::FindOffLineMatchForAB() - No match for {0}" , checkPath));
									}
								}
							}
						}
					}
				}
				else
				{
					DBG.INFO(string.Format("EngineController::FindOffLineMatchForAB() - Offline count: {0}",list.Count.ToString()));
				}
			}
			catch (Exception e)
			{
				DBG.ERROR("EngineController::FindOffLineMatchForAB() - " + e.ToString());
			}
			return result;
		}

		private ArrayList FindMatchPathForAS(char driveLetter)
		{
			ArrayList result = new ArrayList();
			try
			{
				// Unlike FindOffLineMatchForAS this checks every loaded plan, not only offline
				// ones, and does not consult NeedToCheckThisProvider.
				foreach (Guid instanceId in mProviderInstances.Keys)
				{
					PathSpec[] paths = ProcessingRulesHelper.GetPathsForInstance( ProcessingRulesManager.Instance.Rules, instanceId);					
					foreach (PathSpec ps in paths)
					{							  
						if (ps.Path[0]==driveLetter && ps.Path[1] == ':')
						{
							DBG.VERBOSE(string.Format("EngineController::FindMatchPathForAS() - Find match device arrival for Job {0}",instanceId.ToString()));
							result.Add(instanceId);
						}										
					}
				}
			}
			catch (Exception e)
			{
				DBG.ERROR("EngineController::FindMatchPathForAS() - " + e.ToString());
			}
			return result;
		}

		private bool NeedToCheckThisProvider(ProviderInstance instance)
		{
			return NeedToCheckThisProvider(instance.Provider.GetInfo().TypeId);
		}

		private bool NeedToCheckThisProvider(string typeId)
		{
			// Returns false for every type ID, so GetOffLineProvider calls Connect on no plan and
			// the offline searches skip every plan they are given.
			bool result = false;
			try
			{
				// do not need to check device offline for network provider since we are in ping modal.
				result = false;
			}
			catch (Exception e)
			{
				DBG.ERROR("EngineController::NeedToCheckThisProvider() - " + e.ToString());
			}
			return result;
		}
		#endregion

		#region safe IO stuff

		private Hashtable GetOffLineProvider()
		{
			Hashtable ret = new Hashtable();
			try
			{
				// Connect is reached only when NeedToCheckThisProvider returns true, through the
				// short-circuit &&. The result is keyed by ID string with the Guid as value; an
				// exception ends the scan but keeps what was already found.
				foreach (Guid id in mProviderInstances.Keys)
				{
					ProviderInstance pi = (ProviderInstance)mProviderInstances[id];
					if ( NeedToCheckThisProvider(pi) && !pi.Provider.Connect() )
					{
						DBG.INFO(string.Format("EngineController::GetOffLineProvider() - Offline Provider: {0}", pi.Provider.GetInfo().ToString()));
						ret.Add(id.ToString(), id);
					}
				}
			}
			catch (Exception e)
			{
				DBG.ERROR("EngineController::GetOffLineProvider() - " + e.ToString());
			}
			return ret;
		}

		#endregion

		#region device stuff
		public void HandleDeviceEvent(DeviceEventArgs args)
		{			
			if (IsDisposed) 
				throw new ObjectDisposedException("EngineController Disposed");

			try
			{
				bool backup = false;
				// Arrival repeats CheckForOffLineJob for the one drive letter, but without
				// requiring an offline plan first, so for the "Sync" product FindMatchPathForAS
				// runs even when the offline table is empty.
				if (args.Event == WM_DEVICE_EVENT.DEVICE_ARRIVAL)
				{
					ArrayList result = new ArrayList();
					Hashtable offlineprovider = GetOffLineProvider();
					
					if (ConfigManager.Instance.ProductType == "Sync") 
					{
						result = FindOffLineMatchForAS(offlineprovider,args.DriveLetter);
						if (result.Count == 0)
                            result = FindMatchPathForAS(args.DriveLetter);
						backup = true;
					}
					else
					{
						result = FindOffLineMatchForAB(offlineprovider,args.DriveLetter);
					}

					foreach (Guid g in result)
					{
						ProviderInstanceChanged(g,backup);
					}
				}
				else if (args.Event == WM_DEVICE_EVENT.DEVICE_REMOVE_COMPLETE)
				{
					// Removal collects every plan path on the removed drive and disables the
					// change manager's watchers for those paths.
					ArrayList paths = new ArrayList();	
					foreach (Guid instanceId in mProviderInstances.Keys)
					{
						PathSpec[] pathes = ProcessingRulesHelper.GetPathsForInstance( ProcessingRulesManager.Instance.Rules, instanceId);					
						foreach (PathSpec ps in pathes)
						{							  
							if (ps.Path[0]==args.DriveLetter && ps.Path[1] == ':')
							{
								DBG.VERBOSE(string.Format("EngineController::HandleDeviceEvent() - Detected DeviceRemoval for Job {0}",instanceId.ToString()));
								paths.Add(ps);
							}										
						}
					}
					mChangeManager.EnableWatcher((PathSpec[])paths.ToArray(typeof(PathSpec)),false);
				}
			}
			catch (Exception ex)
			{
				// Only the event kind is logged; the exception text is not.
				DBG.ERROR(string.Format("EngineController::HandleDeviceEvent() - Detected {0} for Job", args.Event.ToString()));
			}
		}

		public void EnableWatcher(Guid providerInstanceId, bool bEnable)
		{
			try
			{
                // Rules are reloaded first so the plan's current paths are used. Any pending
                // verify for the plan is cancelled before its watchers change, and an unknown plan
                // ID changes nothing.
                ProcessingRulesManager.Instance.LoadRules();

				DBG.VERBOSE(string.Format("EnableWatcher: {0} for plan: {1}"
												, bEnable.ToString()
												, providerInstanceId.ToString() ));
				
				if (mProviderInstances.ContainsKey(providerInstanceId ))
				{
					CancelProviderVerify(providerInstanceId);
					
					PathSpec[] rules = ProcessingRulesHelper.GetPathsForInstance( ProcessingRulesManager.Instance.Rules, providerInstanceId);
                    mChangeManager.EnableWatcher(rules,bEnable);
				}
			}
			catch (Exception ex)
			{
				DBG.ERROR(string.Format("EngineController::EnableWatcher() -  {0} for plan: {1}"
					, bEnable.ToString()
					, providerInstanceId.ToString()));

			}
		}
		#endregion

		#region sharing stuff

		public void DragAndDrop(Guid providerInstanceId, ArrayList messages)
		{
			// Messages go straight to the plan's pre-input queue with their Name as key, bypassing
			// the source queue and rule matching. Each element has to be a Message, or the foreach
			// cast throws InvalidCastException; an unknown plan ID does nothing.
			if (mProviderInstances.ContainsKey(providerInstanceId))
			{
				ProviderInstance instance = (ProviderInstance)mProviderInstances[providerInstanceId];
				foreach (MessageQueue.Message m in messages)
				{
					DBG.VERBOSE("Enqueue - " + m.Name);
					instance.AddToPreInputQueue(m, m.Name);
				}
			}
		}		

		#endregion

		#region helpers
		private void Init(string pathToConfig)
		{
			//---- Init basePath from config file ----
			mBasePath = ConfigManager.Instance.InstallDir;
			Trace.Assert( mBasePath != null );
			DBG.INFO("EngineController::Init() - Base path is: " + mBasePath);

			mPathToSettings = pathToConfig;
			//---- Init settings with config file ----
			mSettings = new Settings("BackupController", pathToConfig);

			// The providers folder defaults to "providers" under the install dir. The sleep
			// interval defaults to 5000 ms and is used both for DoWork's pause and for its wait on
			// the queue.
			string providersDir = mSettings.GetSettingStr("Paths", "providers", "providers");
			mPathToProviders = Path.Combine(mBasePath, providersDir);

			mSleepInterval = mSettings.GetSettingInt("BackupController", "SleepInterval", 5000);

			// Init sourceQ
			try
			{
				DBG.VERBOSE("EngineController::Init() - Creating sourceQ...");
				this.mSourceQ = new MessageQueue.SQLiteMessageQueue(ConfigManager.Instance.AppDataPath("sourceq.db3"));
				DBG.INFO("EngineController::Init() - sourceQ created");
			}
			catch (Exception e)
			{
				DBG.ERROR("EngineController::Init() - " + e.ToString());
				// Only this SQLite message, compared without case, starts recovery: the database
				// file is deleted and recreated, and mNeedToVerify makes the next Start flag
				// unscheduled plans for verification. Any other error, or a failure during
				// recovery, leaves the constructor.
				if (e.Message != null && string.Compare(e.Message, "database disk image is malformed", true) == 0)
				{
					// process sourceq delete and re-create here
					DBG.ERROR("EngineController::Init() - sourceq.db3 disk image malformed error. Deleting sourceq database...");
					File.Delete(ConfigManager.Instance.AppDataPath("sourceq.db3"));
					DBG.ERROR("EngineController::Init() - Invalid sourceq.db3 deleted. Creating new one...");
					this.mSourceQ = new MessageQueue.SQLiteMessageQueue(ConfigManager.Instance.AppDataPath("sourceq.db3"));
					DBG.ERROR("EngineController::Init() - New sourceq.db3 created successfully.");
					mNeedToVerify = true;
				}
				else
				{
					throw;
				}
			}

			
			// Init TaggingDB
			try
			{				
				DBG.VERBOSE("EngineController::Init() - Creating tagging db...");
				
				// DbPath is set before initializeDb so the database is created at the app data
				// location; failures here are only logged and do not stop construction.
				TaggingDB.Instance.DbPath =	ConfigManager.Instance.AppDataPath("tags.db3");
				
				TaggingDB.Instance.initializeDb();

				DBG.INFO("EngineController::Init() - Tagging DB created");
			}
			catch (Exception e)
			{
				//do not throw exception, list dbg info so CS guys will find detail explanation wil reason.
				DBG.ERROR("### EngineController::Init() - " + e.ToString());
			}
		}

		private void UpdateChangedProvider(Guid providerInstanceId, bool bVerifyRequired)
		{
			try
			{
				DBG.INFO("EngineController::UpdateChangedProvider called for plan: " + providerInstanceId.ToString());

                // Rules are reloaded so a new or changed plan's rules are in place before
                // StoreProviderRules stores them.
                ProcessingRulesManager.Instance.LoadRules();

				// InstanceDir and the ID are joined by plain concatenation, then <ID>.xml is added
				// inside: for ID X the file is InstanceDir + "X" + "\X.xml".
				string instanceDir = ConfigManager.Instance.InstanceDir + providerInstanceId.ToString();
				string pathToConfig = Path.Combine(instanceDir, providerInstanceId.ToString() + ".xml");

				if (this.mProviderInstances.ContainsKey(providerInstanceId))
				{
					// For a loaded plan any pending verify is cancelled, its queued work and error
					// DB are cleared, and it is reconfigured from the file with its rules stored
					// again. If the file is gone the plan is unloaded and its folder deleted, and
					// the method returns before the watch list is recomputed.
					CancelProviderVerify(providerInstanceId);

					//backup controller needs to be updated with an updated rule; 
					//so call the Config method of the ProviderInstance with the config file supplied in the event arguments
					if (File.Exists(pathToConfig))
					{
						DBG.INFO("EngineController::UpdateChangedProvider - reconfiguring existing plan.");
						ProviderInstance pi = (ProviderInstance) mProviderInstances[providerInstanceId];
						pi.ClearAllWork();
						pi.ClearErrorDB();
						Settings configSettings = new Settings("", pathToConfig);
						pi.Config(configSettings);
						StoreProviderRules( providerInstanceId );
					}
					else
					{
						DBG.INFO("EngineController::UpdateChangedProvider - plan config file does not exist. Unloading plan.");
						UnloadProviderInstance(providerInstanceId);
						return;
					}
				}
				else
				{
					DBG.INFO("EngineController::UpdateChangedProvider - loading new provider...");
					this.LoadProviderInstance(pathToConfig);
					DBG.INFO("EngineController::UpdateChangedProvider - storing provider rules...");
					StoreProviderRules(providerInstanceId);
					
					//---- If the Backup Controller is already running then we need to start the provider ----
					try
					{
						// A new plan starts at once only if the controller is RUNNING and the plan
						// is neither scheduled nor paused; when the controller is not running,
						// PauseProvider(false) is called and the plan is flagged for verification.
						ProviderInstance pi = (ProviderInstance) mProviderInstances[providerInstanceId];
						if (mControllerStatus == ControllerStatus.RUNNING)
						{
							DBG.INFO("EngineController::UpdateChangedProvider - engine controller status is RUNNING.");
							//---- should not be able to hijack scheduled jobs - only manual jobs ----
							if (pi.HUD.IsScheduled() == false)
							{
								DBG.INFO("EngineController::UpdateChangedProvider() - Starting new provider: " + providerInstanceId.ToString());
								if ( ! pi.HUD.IsPaused() )
								{
									pi.HUD.Start();
								}
							}
						}
						else
						{
							DBG.INFO("EngineController::UpdateChangedProvider - engine controller status is not RUNNING.");
							pi.HUD.ProviderInstance.PauseProvider(false);
							pi.NeedsVerification = true;
						}
					}
					catch (Exception ex2)
					{
						// If the new plan cannot be looked up or started, UnloadProviderInstance
						// removes it and deletes its instance folder; for a plan that never got
						// into the table it only logs.
						DBG.ERROR("EngineController::UpdateChangedProvider() - Failed to start Provider: " + ex2.ToString());
						//---- Unload the provider because initialization was incomplete; but don't re-save the settings
						UnloadProviderInstance(providerInstanceId);
					}
				}

				// Reinit the change manager
				ProcessingRulesManager.Instance.LoadRules();
				PathSpec[] excludePaths;
				PathSpec[] watchPaths;
				
				// Same watch-list computation as Start, so watchers follow added, changed or
				// removed plan paths.
				excludePaths = ProcessingRulesHelper.PathsForRules( ProcessingRulesManager.Instance.Rules, true );
				watchPaths = ProcessingRulesHelper.RemovePathsExcludedByAllRules( excludePaths, ProcessingRulesManager.Instance.Rules );
				mChangeManager.PathsToWatch = watchPaths;

				// The verify is requested only when the caller asked for it, the plan is still
				// loaded, and it is not paused.
				if (bVerifyRequired && mProviderInstances.ContainsKey(providerInstanceId))
				{
					ProviderInstance pi = (ProviderInstance) mProviderInstances[providerInstanceId];
					if ( ! pi.HUD.IsPaused() )
					{
						VerifyMessageSink(providerInstanceId, false);
					}
					else
					{
						DBG.INFO("EngineController::UpdateChangeProvider() - Backup is paused, not performing verify for " + providerInstanceId );
					}
				}
			}
			catch(Exception e)
			{
				DBG.ERROR("EngineController::UpdateChangedProvider() - " + e.ToString());
			}
		}
		
		private void StoreProviderRules(Guid providerInstanceId)
		{
			ProviderInstance pi = (ProviderInstance) mProviderInstances[providerInstanceId];
			if (pi != null)
			{
				// Only this plan's rules are kept (flag true), serialized as XML without schema,
				// and stored on the instance under the "EvriMex.ProcessingRules" key; an unknown
				// ID stores nothing.
				ProcessingRules filteredRules = ProcessingRulesHelper.FilterByProviderID( ProcessingRulesManager.Instance.Rules, providerInstanceId.ToString(), true );
				using ( MemoryStream ms = new MemoryStream() )
				{
					filteredRules.WriteXml(ms, XmlWriteMode.IgnoreSchema);
					// ToArray returns only the bytes written to the stream, so the stored
					// bytes are exactly the written XML.
					pi.StoreMetaData("EvriMex.ProcessingRules", ms.ToArray());
				}
			}
		}

		private void ProcessChangedProviders()
		{
			Hashtable clone = null;
			
			// The requests are copied and cleared under the lock and applied outside it, so
			// ProviderInstanceChanged callers wait only for the copy, not for slow reloads;
			// requests that arrive during the loop are kept for the next pass.
			lock (mChangedProviders.SyncRoot)
			{
				if (mChangedProviders.Count > 0)
				{
					DBG.INFO("EngineController::ProcessChangedProviders - found " + mChangedProviders.Count.ToString() + " changed providers.");
					clone = (Hashtable)mChangedProviders.Clone();
					mChangedProviders.Clear();
				}
			}
			if ( clone != null )
			{
				foreach (Guid id in clone.Keys)
				{
					UpdateChangedProvider(id, (bool)clone[id]);
				}
			}
		}
		
		private void LoadProviders()
		{
			try
			{
				//create a series of providerInstances (from settingsFiles in the instances dir)
				string[] fileList = Directory.GetFiles(ConfigManager.Instance.InstanceDir, "*.xml", SearchOption.AllDirectories);

				this.mProviderInstances = new Hashtable(fileList.Length); //one provider per file

				if (fileList.Length > 0)
				{
					foreach(string pathToFile in fileList)
					{
						this.LoadProviderInstance(pathToFile);
					}
				}
				else
				{
					DBG.INFO("EngineController::LoadProviders() - No provider instances found");
				}
				//---- Registry clean up only runs if there are no provider instances ----
				if ((fileList == null) || (fileList.Length == 0))
				{
					using (RegistryKey currentUser = Registry.Users.OpenSubKey(RegistryConfigInfo.Instance.UsersRegistryBase, true))
					{
						if(currentUser != null)
						{
							currentUser.DeleteValue("RecommendVerify", false);
							currentUser.Close();
						}
					}
				}
			}
			catch(Exception e)
			{
				// If GetFiles throws before the table is assigned, the previous table, or null on
				// the first Start, remains; Start checks for null.
				DBG.ERROR("EngineController::LoadProviders() - " + e.ToString());
			}	
		}

		private void UnloadProviders()
		{
		}

		private void LoadProviderInstance(string instanceFile)
		{
			//---- Only load the right provider instances based on the product code ----
			string productCode = ConfigManager.Instance.GetSettingStr(ConfigManager.ConfigFile.Config,"ProductInfo","ProductLevel","0");

			Settings instanceSettings = new Settings("", instanceFile);
			
			//---- Get the name from the Instance section, not PSI root ----
			string name = instanceSettings.GetSettingStr("Instance","User Name","<unknown>");
			DBG.INFO("EngineController::LoadProviderInstance() - Found Provider: " + name );
			DBG.INFO("EngineController::LoadProviderInstance() - instanceFile = " + instanceFile);

			//---- if the file doesn't exist, it means it's a restore and we need to pre-create an empty index file ----
			string pathToNewIndexFile = System.IO.Path.Combine(Path.GetDirectoryName(instanceFile), name);
			if ((System.IO.File.Exists(pathToNewIndexFile) == false) && (name != string.Empty) && (name != null))
			{
				File.Create(pathToNewIndexFile).Close();
			}

			// BackupFromNAS is parsed with Convert.ToBoolean, which accepts "True" or "False" in
			// any case. Such plans load only when ProductLevel equals the one product code
			// compared here; others are logged and skipped.
			bool backupFromNas = Convert.ToBoolean(instanceSettings.GetSettingStr("Instance", "BackupFromNAS", bool.FalseString));
			if (backupFromNas && productCode != "33E4843A-9FFD-4696-B776-17479D844DC4")
			{
				DBG.INFO("EngineController::LoadProviderInstance() - Backup " + name + " is a backup from NAS, not running PRO version, not loading provider");
				return;
			}

			try
			{
				// Any failure while creating the instance, including a duplicate ID in the table,
				// is logged and the plan is not added; the Added event fires only on success.
				ProviderInstance provInstance = this.InitializeProvider(instanceSettings);
				DoNotifyProviderInstanceAdded(provInstance.ID);
			}
			catch(Exception e)
			{
				DBG.ERROR("EngineController::LoadProviderInstance() - Failed to initialize provider instance: " + e.ToString());
			}
		}

		private void UnloadProviderInstance(Guid instanceId)
		{
			DBG.VERBOSE("EngineController::UnloadProviderInstance() - Unloading provider: " + instanceId.ToString());
			ProviderInstance instance = (ProviderInstance)this.mProviderInstances[instanceId];
			if(instance == null)
			{
				DBG.ERROR("EngineController::UnloadProviderInstance() - Tried to unload non-existent provider: " + instanceId.ToString());
				//no need to throw an exception
				return;
			}
			
			// Subscribers are told first, while the instance is still in the table; its work is
			// then cleared, its HUD stopped, and it is disposed before removal.
			DoNotifyProviderInstanceRemoved(instanceId);

			instance.ClearAllWork();
			// Delete object held in memory for provider
			instance.HUD.Stop(-1);
			instance.Dispose();
			this.mProviderInstances.Remove(instanceId);

			string instanceFolder = Path.Combine(ConfigManager.Instance.InstanceDir, instanceId.ToString());
			if(Directory.Exists(instanceFolder))
			{
				// The recursive delete removes the plan's folder including its config XML, so the
				// plan is not loaded again on the next Start.
				Directory.Delete(instanceFolder, true);
				DBG.INFO("EngineController::UnloadProviderInstance() - Removed instance folder at " + instanceFolder);
			}
		}

		private ProviderInstance InitializeProvider(Settings settings)
		{
			string name = settings.GetSettingStr("Instance", "User Name", "<unknown>");
			DBG.INFO("EngineController::InitializeProvider() - Initializing Provider: " + name );

			// Take care of outstanding upgrade references			
			string instanceID = settings.GetSettingStr("Instance", "ID", null);
			string providerName = settings.GetSettingStr("Instance", "Name", null);
			if ( providerName.Contains( "Gartelix.PublishProvider" ) )
			{
				string shareId = settings.GetSettingStr("ProviderSettings", "ShareId", string.Empty);
				DoUpgradePublisherSettings( ref settings, shareId );
				providerName = "Gartelix.ShareProvider";
				InstanceManager.Instance.LoadSettings(instanceID);
			}
			else if ( providerName.Contains( "Gartelix.SubscribeProvider" ) )
			{
				DoUpgradeSubscriberSettings( ref settings );
				providerName = "Gartelix.ShareProvider";
				InstanceManager.Instance.LoadSettings(instanceID);
			}

			ProviderInstance instance = ProviderInstance.CreateProviderInstance(providerName, settings);
			// The key is Instance/ID parsed as a Guid; a missing ID gives Guid.Empty, a non-Guid
			// string throws FormatException, and Add throws on a duplicate key, so of two files
			// with the same ID only the first loads.
			mProviderInstances.Add(new Guid(settings.GetSettingStr("Instance", "ID", Guid.Empty.ToString())), instance);

			DBG.INFO("EngineController::InitializeProvider() - Initialization Complete: " + name );
			return instance;
		}

		/// <summary>
		/// Rewrites a publisher plan's settings into the share-provider form. The download folder
		/// becomes &lt;[GartelixShare]&gt;\&lt;user name&gt;\&lt;share id&gt;.
		/// </summary>
		private void DoUpgradePublisherSettings( ref Settings newSettings, string shareName )
		{
			string downloadFolder = SpecialPaths.GetSpecialPath("[GartelixShare]");
			downloadFolder = Path.Combine(downloadFolder, ConfigManager.Instance.UserName);
			downloadFolder = Path.Combine(downloadFolder, shareName);

			// Values are written into the same Settings object that InitializeProvider then passes
			// to CreateProviderInstance, so the instance is created with the share-provider
			// settings.
			newSettings.SaveSettingStr("ProviderSettings", "EnableCommunityAccess", false.ToString());
			newSettings.SaveSettingStr("ProviderSettings", "ShareDescription", string.Empty);
			newSettings.SaveSettingStr("ProviderSettings", "ShareOwner", ConfigManager.Instance.UserName);
			newSettings.SaveSettingStr("ProviderSettings", "EnableSubscribe", true.ToString());
			newSettings.SaveSettingStr("ProviderSettings", "ShareName", shareName );
			newSettings.SaveSettingStr("ProviderSettings", "DownloadFolder", downloadFolder );
			newSettings.SaveSettingStr("Instance", "Name", "Gartelix.ShareProvider" );
			newSettings.SaveSettingStr("Instance", "ProviderTypeID", "65A93041-ECCC-4AF3-B252-0DA99AF6F11A" );
		}

		private void DoUpgradeSubscriberSettings( ref Settings newSettings)
		{
			// Only the provider name and type ID change; the plan's existing ProviderSettings are
			// kept.
			newSettings.SaveSettingStr("Instance", "Name", "Gartelix.ShareProvider" );
			newSettings.SaveSettingStr("Instance", "ProviderTypeID", "65A93041-ECCC-4AF3-B252-0DA99AF6F11A" );
		}

		protected virtual void DoVerifyDirectory(string path, bool subFolders)
		{
		}

		private void DoWork()
		{
			int nbSkipped = 0;

			while(true)
			{
				// The status is published at the top of each pass, before the sleep.
				UpdateStatus();
				try
				{
					// Every pass sleeps first. An empty queue then adds a wait of up to the same
					// interval on the queue's handle, so an idle pass takes up to about 10 s at
					// the default 5000 ms, and a busy queue yields one message per pass.
					Thread.Sleep(this.mSleepInterval);
				
					// Queued plan changes are applied before any message is matched, so messages
					// are matched against the current plans.
					DoVerify();

					if (NeedsMaintenance() )
					{
            			DoMaintenance();
					}

					/* every n seconds, we retry items in retry queues up to x time */
					if (NeedsRetry())
					{
						DoRetry();
					}

					/* it basically happens when some filesystem event gets in */
					/* ie. new file, changed file, etc */
					if (mSourceQ.GetCount() == 0)
					{
						nbSkipped = 0;
						mSourceQ.GetWaitHandle().WaitOne(mSleepInterval, false);
						continue;	
					}

					MessageQueue.Message msg = mSourceQ.Dequeue();
					// Only local or UNC paths naming an existing directory get directory handling;
					// the message still goes through rule matching afterwards.
					if ((IsFilePath(msg.Path)) && (Directory.Exists(msg.Path)))
					{
						ProcessDirectoryMessage(msg);
					}

					/* every file system event will need to be checked aganst the ruleset */
					RuleMatch[] matches = this.GetRuleMatches(msg);
					
					/* once a provider instance matches a rule, work with it. */
					ProcessMatches( matches, msg );
					
					nbSkipped++;
				}
				catch(ThreadAbortException)
				{
					// The abort from Stop lands here and ends the loop; any other exception also
					// ends the loop and the thread, and nothing in this class restarts it.
					DBG.INFO("EngineController::DoWork() - Backup Controller interrupted.  Stopping.");
					break;
				}
				catch(Exception e)
				{
					DBG.ERROR("EngineController::DoWork() - Backup Controller interrupted: " + e.ToString());
					break;
				}
			}
		}

		private RuleMatch[] GetRuleMatches(MessageQueue.Message msg)
		{
			return RuleMatcher.RulesMatching(msg.Path);
		}

		/// <summary>
		/// Empty here; being virtual, the routing of matches to plans is supplied by a derived
		/// class.
		/// </summary>
		protected virtual void ProcessMatches(RuleMatch[] matches, MessageQueue.Message msg)
		{
		}
		
		protected virtual void RestoreMatches(RuleMatch[] matches, MessageQueue.Message msg)
		{
		}

		/// <summary>
		/// Handles Directory creation and other stuff
		/// </summary>
		/// <param name="msg">message with type CREATED</param>
		protected virtual void ProcessDirectoryMessage(MessageQueue.Message msg)
		{
			// For a Created directory, nothing is done when the path begins with any plan's dest,
			// so folders made inside a destination are not verified; otherwise the folder and its
			// subfolders are verified. Other message types are ignored.
			if(Directory.Exists(msg.Path) == false)
			{
				DBG.WARNING("EngineController::ProcessDirectoryMessage() - ProcessDirectoryMessage called on non-directory: " + msg.Path);
				return;
			}

			if (msg.Type == MessageQueue.Message.MessageTypes.Created)
			{
				foreach(ProviderInstance pi in mProviderInstances.Values)
				{
					try
					{
						string path = InstanceManager.Instance.GetSettingStr(pi.ID.ToString(), "ProviderSettings", "dest", string.Empty);
						if(path != string.Empty && msg.Path.StartsWith(path))
						{
							return;
						}
					}
					catch (Exception ex)
					{
						DBG.ERROR("EngineController::ProcessDirectory() - " + ex.ToString());
					}
				}

				VerifyDirectory(msg.Path, true);
			}
		}

		protected void HandleOutlookItems(ProviderInstance instance, RuleMatch match, MessageQueue.Message msg)
		{
			// The rule ID is upper-cased to compare with the string cases. The first case queues
			// one clone whose path is a URI built from scheme Outlook, host gartelix and
			// "<original path>/Inbox", with a new MessageID, size 0 and AdditionalInfo "updated";
			// rules not listed go to HandleFile.
			switch(match.RuleId.ToString().ToUpper())
			{
				case "79E5B59F-E2CB-4A70-919E-30BE4999A449"://"Outlook Mail"
				{
					MessageQueue.Message newMsg = (MessageQueue.Message)msg.Clone();
					newMsg.Provider = match.JobId;
					newMsg.Rule = match.RuleId;
					UriBuilder ub = new UriBuilder();
					ub.Scheme = "Outlook";
					ub.Host = "gartelix";
					ub.Path = string.Format("{0}/Inbox", msg.Path);
					newMsg.Path = ub.ToString();
					newMsg.MessageID = Guid.NewGuid();
					newMsg.Name = string.Format("Email in {0}",msg.Path);
					newMsg.AdditionalInfo = "updated";
					newMsg.Size = 0;

					instance.AddToPreInputQueue(newMsg, string.Format("{0}:{1}", newMsg.Path, match.RuleId));
				}
				break;

				case "73C40A35-1431-4A67-9A6A-177EE099444F": //"Outlook All Public Folders"
				{
					// This case queues four clones, for Calendar, Contacts, Tasks and Notes, each
					// with a new MessageID; the one UriBuilder is reused and only its Path
					// changes. Each key is "<new path>:<rule id>", so the four do not collide.
					UriBuilder ub = new UriBuilder();
					ub.Scheme = "Outlook";
					ub.Host = "gartelix";

					MessageQueue.Message newMsg = (MessageQueue.Message)msg.Clone();
					newMsg.MessageID = Guid.NewGuid();
					newMsg.Provider = match.JobId;
					newMsg.Rule = match.RuleId;
					ub.Path = string.Format("{0}/Calendar", msg.Path);
					newMsg.Path = ub.ToString();
					newMsg.Name = string.Format("Calendar in {0}",msg.Path);
					newMsg.AdditionalInfo = "updated";
					newMsg.Size = 0;
					instance.AddToPreInputQueue(newMsg, string.Format("{0}:{1}", newMsg.Path, match.RuleId));

					newMsg = (MessageQueue.Message)msg.Clone();
					newMsg.MessageID = Guid.NewGuid();
					newMsg.Provider = match.JobId;
					newMsg.Rule = match.RuleId;
					ub.Path = string.Format("{0}/Contacts", msg.Path);
					newMsg.Path = ub.ToString();
					newMsg.Name = string.Format("Contacts in {0}",msg.Path);
					newMsg.AdditionalInfo = "updated";
					newMsg.Size = 0;
					instance.AddToPreInputQueue(newMsg, string.Format("{0}:{1}", newMsg.Path, match.RuleId));

					newMsg = (MessageQueue.Message)msg.Clone();
					newMsg.MessageID = Guid.NewGuid();
					newMsg.Provider = match.JobId;
					newMsg.Rule = match.RuleId;
					ub.Path = string.Format("{0}/Tasks", msg.Path);
					newMsg.Path = ub.ToString();
					newMsg.Name = string.Format("Tasks in {0}",msg.Path);
					newMsg.AdditionalInfo = "updated";
					newMsg.Size = 0;
					instance.AddToPreInputQueue(newMsg, string.Format("{0}:{1}", newMsg.Path, match.RuleId));

					newMsg = (MessageQueue.Message)msg.Clone();
					newMsg.MessageID = Guid.NewGuid();
					newMsg.Provider = match.JobId;
					newMsg.Rule = match.RuleId;
					ub.Path = string.Format("{0}/Notes", msg.Path);
					newMsg.Path = ub.ToString();
					newMsg.Name = string.Format("Notes in {0}",msg.Path);
					newMsg.AdditionalInfo = "updated";
					newMsg.Size = 0;
					instance.AddToPreInputQueue(newMsg, string.Format("{0}:{1}", newMsg.Path, match.RuleId));
				}
				break;

				default:
				{
					this.HandleFile( instance, match, msg );
				}
				break;
			}
		}

		protected void HandleRssItems(ProviderInstance instance, RuleMatch match, MessageQueue.Message msg)
		{
			switch(match.RuleId.ToString().ToUpper())
			{
				// Queues one clone with a URI path of scheme RSS, host gartelix and "<original
				// path>/RSS News"; unlike the Outlook cases the original MessageID is kept and
				// AdditionalInfo is not set.
				case "82DFDF34-B909-46D9-A24F-2977D3F4D4A7": //"Subscribed RSS Feeds"
					MessageQueue.Message newMsg = (MessageQueue.Message)msg.Clone();
					newMsg.Provider = match.JobId;
					newMsg.Rule = match.RuleId;
					UriBuilder ub = new UriBuilder();
					ub.Scheme = "RSS";
					ub.Host = "gartelix";
					ub.Path = string.Format("{0}/RSS News", msg.Path);
					newMsg.Path = ub.ToString();
					newMsg.Name = string.Format("RSS in {0}",msg.Path);
					newMsg.Size = 0;

					instance.AddToPreInputQueue(newMsg, string.Format("{0}:{1}", newMsg.Path, match.RuleId));

					break;
				
				default:
				{
					this.HandleFile( instance, match, msg );
				}
					break;
			}
		}

		//This function is used to create duplicate messages if an item matches mulitple rules.
		protected void HandleFile(ProviderInstance instance, RuleMatch match, MessageQueue.Message msg)
		{
			// Also add/update file in TaggingDB
			try
			{
				// Created or Changed files whose extension is a tagging type get their old entry
				// deleted and tags reinserted; Renamed moves the entry from AdditionalInfo to
				// Path; Deleted removes it. Exceptions here are caught, so tagging problems never
				// stop the enqueue below.
				switch(msg.Type)
				{
					case MessageQueue.Message.MessageTypes.Created		:
					case MessageQueue.Message.MessageTypes.Changed		:
					{
						String extension = Path.GetExtension(msg.Path);
						if (TaggingDBExtensionHelper.GetFileType(extension.ToLower()) == FileAppType.GARTELIX_TAGGING)
						{
							TaggingDB.Instance.DeleteFile(msg.Path, 1, msg.Provider.ToString());
							TaggingDBHelper.InsertTag(msg.Path);							
						}
						break;
					}
					case MessageQueue.Message.MessageTypes.Renamed		:
					{
                        TaggingDB.Instance.RenameFile(msg.AdditionalInfo, msg.Path);
						break;
					}
					case MessageQueue.Message.MessageTypes.Deleted		:
					{
						TaggingDB.Instance.DeleteFile(msg.Path);
						break;
					}
					case MessageQueue.Message.MessageTypes.Created		|
						 MessageQueue.Message.MessageTypes.Deleted		:
					{
						break;
					}
					default : {
						break;
					}
				}
			}
			catch (Exception ex)
			{
			}

			//Need to eliminate event from Archive folders
			// (a sync plan's dest is its right folder, which it watches and syncs back, not an archive)
			foreach(ProviderInstance pi in mProviderInstances.Values)
			{
				try
				{
					// A plain string prefix test: with a non-sync dest of "D:\Backup",
					// "D:\Backup\a.txt" is dropped; a plan whose dest is empty never filters
					// anything.
					string path = InstanceManager.Instance.GetSettingStr(pi.ID.ToString(), "ProviderSettings", "dest", string.Empty);
					if(path != string.Empty && msg.Path.StartsWith(path) && !(pi.Provider is Galvilix.EvriMex.Providers.ISyncProvider))
					{
						return;
					}
				}
				catch (Exception ex)
				{
					DBG.ERROR("EngineController::HandleFile() - " + ex.ToString());
				}
			}
			// Make sure same message instance is not being enqueued twice
			MessageQueue.Message newMsg;
			// The clone carries the matched plan and rule, and the key is "<path>:<rule id>", so
			// one file matched by rules R1 and R2 gives two entries, "C:\a.txt:R1" and
			// "C:\a.txt:R2".
			newMsg = (MessageQueue.Message)msg.Clone();
			newMsg.Provider = match.JobId;
			newMsg.Rule = match.RuleId;

			StringBuilder messageHash = new StringBuilder();
			messageHash.AppendFormat("{0}:{1}", newMsg.Path, match.RuleId);
		
			// Sync plans drop paths ending in ".tmp", a case-sensitive test so ".TMP" still
			// passes, and files that IsFileJustSynced reports; all other plans queue the message.
			if ( instance.Provider is Galvilix.EvriMex.Providers.ISyncProvider )
			{
                bool result = false;

                if ( ! msg.Path.EndsWith(".tmp") )
                {
                    result = (instance.Provider as Galvilix.EvriMex.Providers.ISyncProvider).IsFileJustSynced(msg);
					if (result == false)
					{
						instance.AddToPreInputQueue(newMsg, messageHash.ToString());
					}
                }
			}
			else //assume backup... do we need to worry about share?
			{
				instance.AddToPreInputQueue(newMsg, messageHash.ToString());
			}
		}

		private bool IsFilePath(string path)
		{
			int pos = path.IndexOf(@"://");
			if (pos == -1)
				return true;
			Uri r;
			try
			{
				r = new Uri(path);
			}
			catch
			{
				return false;
			}

			return (r.IsFile || r.IsUnc);
		}

		private void DoMaintenance()
		{
			// The ProviderInstances getter throws once disposed. The timestamp is set only after
			// every instance has run, so the next maintenance waits a full interval from
			// completion; an instance that throws leaves the timestamp unchanged and the exception
			// reaches DoWork.
			lock(ProviderInstances.SyncRoot)
			{
				foreach(ProviderInstance instance in ProviderInstances.Values)
				{
					instance.DoMaintenance();
				}
			}

			this.mLastMaintenance = DateTime.Now;
		}

		private void DoRetry()
		{
			// Only sets a flag on each instance's sink; the retry queue itself is processed by the
			// sink.
			lock(ProviderInstances.SyncRoot)
			{
				foreach(ProviderInstance instance in ProviderInstances.Values)
				{
					instance.Sink.ProcessRetryQueue = true;
				}
			}

			mLastRetry = DateTime.Now;
		}

		private void UpdateStatus()
		{
			// The ExtendedStatus bits of mStatus are kept and exactly one state bit is added: a
			// SUSPENDED controller gets Suspended, STOPPED gets Stopped, and RUNNING gets Idle.
			StatusCode newStatus = 0;

			if (mControllerStatus == ControllerStatus.SUSPENDED)
			{
				newStatus = this.mStatus & StatusCode.ExtendedStatus;
				newStatus |= StatusCode.Suspended;
			}
			else if (mControllerStatus == ControllerStatus.STOPPED)
			{
				newStatus = this.mStatus & StatusCode.ExtendedStatus;
				newStatus |= StatusCode.Stopped;
			}
			else
			{
				//jsut get your overall status
				newStatus = this.mStatus & StatusCode.ExtendedStatus;
				newStatus |= StatusCode.Idle;
			}

			// Only a real change raises the event and writes the code, as an int, to the
			// EngineStatus value under the registry base; registry failures are logged.
			if(this.mStatus != newStatus)
			{
				DBG.VERBOSE("EngineController::UpdateStatus() - Backup Controller status changed to " + newStatus);
				this.mStatus = newStatus;

				DoNotifyStatusChanged();
				try
				{
					using (RegistryKey currentUser=Registry.CurrentUser.OpenSubKey(ConfigurationManager.AppSettings["Gartelix.RegistryBase"],true))
					{
						if (currentUser != null)
						{
							currentUser.SetValue("EngineStatus",(int)this.mStatus);
							currentUser.Close();
						}
					}
				}
				catch (Exception e)
				{
					DBG.ERROR("EngineController::UpdateStatus() - " + e.ToString());
				}				
			}
		}

		private EngineControllerHelper.ProviderRulePair[] GetMatchingProviderRulePairsForMessage( MessageQueue.Message msg, ProviderInstance targetedProvider )
		{
			EngineControllerHelper.ProviderRulePair[] pairs = null;
			// Three cases: a message with no provider returns every pair for its path; a message
			// naming a provider with no target returns one pair built from the message; with a
			// target, the looked-up pair for the message's provider is returned, or null if none
			// matches.
			if ( ( targetedProvider != null ) || ( msg.Provider == Guid.Empty ) )
			{
				pairs = EngineControllerHelper.Instance.GetProviderRulePairsForFile( msg.Path );
			}
			if ( msg.Provider == Guid.Empty )
			{
				return pairs;
			}

			if ( targetedProvider == null )
			{
				pairs = new EngineControllerHelper.ProviderRulePair[1];
			    EngineControllerHelper.ProviderRulePair pair = new EngineControllerHelper.ProviderRulePair( msg.Provider, msg.Rule );
			    pairs[0] = pair;
			    return pairs;
			}

			foreach ( EngineControllerHelper.ProviderRulePair pair in pairs )
			{
				if ( pair.ProviderId.Equals( msg.Provider ) )
				{
					pairs = new EngineControllerHelper.ProviderRulePair[1];
					pairs[0] = pair;
					return pairs;
				}
			}
			return null;
		}

		protected Guid[] GetMatchingProvidersForMessage( MessageQueue.Message msg, ProviderInstance targetedProvider )
		{
			if (IsDisposed) 
				throw new ObjectDisposedException("Object Disposed");

			// Same three cases as the rule-pair lookup, returning provider IDs: for a message
			// naming provider P with a target, the lookup's result is reduced to { P } when P is
			// found, or null otherwise.
			Guid[] providerIDs = null;
			if ( ( targetedProvider != null ) || ( msg.Provider == Guid.Empty ) )
			{
				providerIDs = EngineControllerHelper.Instance.GetProviderIDsForFile( msg.Path );
			}
			if ( msg.Provider == Guid.Empty )
			{
				return providerIDs;
			}

			if ( targetedProvider == null )
			{
				providerIDs = new Guid[1];
				providerIDs[0] = msg.Provider;
				return providerIDs;
			}

			foreach ( Guid id in providerIDs )
			{
				if ( id.Equals( msg.Provider ) )
				{
					providerIDs = new Guid[1];
					providerIDs[0] = id;
					return providerIDs;
				}
			}
			return null;
		}

		protected virtual void DoVerify()
		{
			if (IsDisposed) 
				throw new ObjectDisposedException("Object Disposed");

			// In this class a verify pass only applies queued plan changes; the method is virtual
			// so a derived class can extend it.
			ProcessChangedProviders();
		}

		public virtual void CancelProviderVerify(Guid providerId)
		{
			// Only the disposed check runs in this class; being virtual, the cancelling itself is
			// supplied by a derived class.
			if (IsDisposed) 
				throw new ObjectDisposedException("Object Disposed");
		}

		public virtual void CancelVerify()
		{
			if (IsDisposed) 
				throw new ObjectDisposedException("Object Disposed");

			// Only instances with NeedsVerification set are cancelled.
			foreach(Guid providerId in this.ProviderInstances.Keys)
            {
				ProviderInstance instance = (ProviderInstance)this.ProviderInstances[providerId];
				if (instance.NeedsVerification == true)
				{
					CancelProviderVerify(providerId);
				}
			}
		}

		protected virtual bool NeedsMaintenance()
		{
			if (IsDisposed) 
				throw new ObjectDisposedException("Object Disposed");

			bool bDelete = false;
			string interval = null;

			try
			{
				// MaintenanceInterval is "day/hour/minute": "1/2/30" becomes 1 day 2 h 30 min. A
				// wrong part count or a negative part keeps the previous interval, and a
				// non-number throws, which is logged and also keeps it; with AutoDelete false the
				// result is false.
				bDelete = Convert.ToBoolean(ConfigManager.Instance.GetSettingStr(ConfigManager.ConfigFile.User, "Behavior", "AutoDelete", bool.FalseString));
				interval = ConfigManager.Instance.GetSettingStr(ConfigManager.ConfigFile.User, "Behavior", "MaintenanceInterval", null);
				if (interval != null)
				{
					string[] times = interval.Split( '/' );
					if (times.Length == 3)
					{
						short day = Convert.ToInt16(times[0]);
						short hour = Convert.ToInt16(times[1]);
						short minute = Convert.ToInt16(times[2]);
						if (day >= 0 && hour >= 0 && minute >= 0)
						{
							mMaintenanceInterval = new TimeSpan(day, hour, minute, 0);
						}
					}
				}
			}
			catch (Exception e)
			{
				DBG.ERROR("### EngineController::NeedsMaintenance() - " + e.ToString());
			}
			
			// mLastMaintenance starts at construction time, so the first maintenance waits a full
			// interval, 4 hours by default.
			DateTime now = DateTime.Now;
			TimeSpan span = now - this.mLastMaintenance;
			if(span > this.mMaintenanceInterval)
			{
				return bDelete;
			}
			return false;
		}

		protected virtual bool NeedsRetry()
		{
			if (IsDisposed) 
				throw new ObjectDisposedException("Object Disposed");

			// mLastRetry starts at DateTime.MinValue, so the first pass always retries, and later
			// passes retry once more than 2 minutes have passed.
			DateTime now = DateTime.Now;
			TimeSpan span = now - this.mLastRetry;
			return (span > this.mRetryInterval);
		}


		protected void DoNotifyProviderInstanceAdded( Guid providerInstanceId )
		{
			if (IsDisposed) 
				throw new ObjectDisposedException("Object Disposed");

			if ( this.OnProviderInstanceAdded != null )
			{
				// Each subscriber is invoked separately so one that throws does not stop the rest;
				// it is unsubscribed, and removing it inside the loop is safe because the
				// invocation list was copied first.
				System.Delegate[] dels = this.OnProviderInstanceAdded.GetInvocationList();
				foreach( System.Delegate d in dels )
				{
					MessageSinksChangedHandler del = null;
					try
					{	
						del = (MessageSinksChangedHandler) d;
						del.Invoke( this, new MessageSinksChangedEventArgs( providerInstanceId ));
					}
					catch( Exception e )
					{
						DBG.ERROR("EngineController::DoNotifyProviderInstanceAdded() - Exception occured, will remove Delegate");
						DBG.ERROR(e.ToString());
						DBG.ERROR(d.ToString());
						this.OnProviderInstanceAdded -= (MessageSinksChangedHandler)d;
					}
				}
			}
		}
	    
		protected void DoNotifyProviderInstanceRemoved( Guid providerInstanceId )
		{
			if (IsDisposed) 
				throw new ObjectDisposedException("Object Disposed");

			if ( this.OnProviderInstanceDeleted != null )
			{
				// Same per-subscriber handling as the Added event, except that the exception text
				// is logged at VERBOSE level.
				System.Delegate[] dels = this.OnProviderInstanceDeleted.GetInvocationList();
				foreach( System.Delegate d in dels )
				{
					MessageSinksChangedHandler del = null;
					try
					{	
					    del = (MessageSinksChangedHandler) d;
						del.Invoke( this, new MessageSinksChangedEventArgs( providerInstanceId ));
					}
					catch( Exception e )
					{
						DBG.ERROR("EngineController::DoNotifyProviderInstanceRemoved() - Exception occured, will remove Delegate");
						DBG.VERBOSE(e.ToString());
						DBG.ERROR(d.ToString());
						this.OnProviderInstanceDeleted -= (MessageSinksChangedHandler)d;
					}
				}
			}
		}
	    
		protected void DoNotifyStatusChanged()
		{
			if (IsDisposed) 
				throw new ObjectDisposedException("Object Disposed");

			if ( this.OnStatusChanged != null )
			{
				// Same per-subscriber handling; each subscriber receives the current mStatus.
				System.Delegate[] dels = this.OnStatusChanged.GetInvocationList();
				foreach( System.Delegate d in dels )
				{
					EngineControllerStatusChangedHandler del = null;
					try
					{	
						del = (EngineControllerStatusChangedHandler) d;
						del.Invoke( this, new EngineControllerStatusChangedEventArgs( mStatus ));
					}
					catch( Exception e )
					{
						DBG.ERROR("EngineController::DoNotifyStatusChanged() - Exception occured, will remove Delegate");
						DBG.ERROR(e.ToString());
						DBG.ERROR(d.ToString());
						this.OnStatusChanged -= (EngineControllerStatusChangedHandler)d;
					}
				}
			}
		}

		#region events

		private void mChangeManager_Notify(object sender, ChangeManagerEventArgs e)
		{
			DBG.VERBOSE("EngineController::mChangeManagaer_Notify() - " + e.ToString());

			// Each change event becomes a source-queue message keyed by its path; this runs on
			// whichever thread raises Notify, and DoWork dequeues the result.
			mSourceQ.Enqueue( new MessageQueue.Message( e ), e.ChangeMessage.Path );
		}
		
		#endregion

		#endregion

#region remoting overrides

		public override object InitializeLifetimeService()
		{
			if (IsDisposed) 
				throw new ObjectDisposedException("Object Disposed");

			// A null lease makes the remoting object live for as long as the process does rather
			// than expiring.
			return null;
		}

#endregion

#region Dispose

		public void Dispose()
		{
			Dispose(true);
			// Take this object off the finalization queue and prevent
			// finalization code for this object from executing a second time
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose( bool disposing )
		{
			// Provider instances are disposed only on the Dispose() path; the flag is set on both
			// paths, so every guarded member then throws ObjectDisposedException.
			if (!IsDisposed)
			{			
				//NOTE: Make sure anything disposed here also gets done on other child classes of this object
				if( disposing )
				{					
					if ( mProviderInstances != null )
					{
						foreach ( ProviderInstance instance in mProviderInstances.Values )
						{
							try
							{
								instance.Dispose();
							}
							catch ( Exception e )
							{
								DBG.ERROR( "EngineController::Dispose() - " + e.ToString() );
							}
						}
					}
				}

				IsDisposed = true;
			}
		}

#endregion

#region //-------REGION OF FIELDS------//

		/// <summary>
		/// Starts as STOPPED, which is the only state Start proceeds from.
		/// </summary>
		protected EngineController.ControllerStatus mControllerStatus = EngineController.ControllerStatus.STOPPED;
		
		private string mBasePath;
		private string mPathToSettings;
		private string mPathToProviders;
		private Settings mSettings;

		private StatusCode mStatus = StatusCode.Stopped;
		/// <summary>
		/// Maps plan ID to its bVerifyRequired flag; ProviderInstanceChanged and
		/// ProcessChangedProviders use it only under its SyncRoot.
		/// </summary>
		private Hashtable mChangedProviders = new Hashtable();

		private MessageQueue.IMessageQueue mSourceQ; // source queue for us to process.
		/// <summary>
		/// Keyed by Guid; InitializeProvider adds entries and UnloadProviderInstance removes them.
		/// </summary>
		private Hashtable mProviderInstances; //maps instance/job id to IProvider

		private System.Threading.Thread mWorkerThread;	//a background thread to do the work

		/// <summary>
		/// Init overwrites this from the BackupController settings.
		/// </summary>
		private int mSleepInterval = 5000; //msec 

		protected DateTime mLastRetry = DateTime.MinValue;
		/// <summary>
		/// Two minutes between retry passes.
		/// </summary>
		protected TimeSpan mRetryInterval = new TimeSpan(0, 2, 0);

		protected DateTime mLastMaintenance = DateTime.Now;
		protected TimeSpan mMaintenanceInterval = new TimeSpan(4, 0, 0); // every 4 hours

		protected ChangeManager mChangeManager;

		private Boolean IsDisposed = false;
		/// <summary>
		/// Running is an alias with the same value as RUNNING.
		/// </summary>
		protected enum ControllerStatus { RUNNING, STOPPED, SUSPENDED, Running = RUNNING };

		/// <summary>
		/// Set by Init when the source queue database is recreated, and cleared by Start once
		/// instances have been flagged.
		/// </summary>
		private bool mNeedToVerify = false;

#endregion

	}
}

using Galvilix.EvriMex.MessageQueue;
using Galvilix.EvriMex.Providers;
using System;
using Galvilix.EvriMex.Utility;
using Galvilix.Utility;
using System.Collections;
using System.Text;
using System.IO;

/** \addtogroup Client
 *  @{
 */
namespace Galvilix.EvriMex
{
	/**
	 * 
	 * Heads Up Display for provider instance.  Serves as a bridge
	 * between a provider instance and the outside world.  This class should be marked
	 * as a serializable remoting object and should be marshaled by reference.  When 
	 * marshaled by with reference, remoting will use a proxy to get access to this object
	 * which will allow it to be all mighty and thread safe :)
	 */
	[CLSCompliant(false)]
	
	[System.Security.Permissions.PermissionSet(System.Security.Permissions.SecurityAction.LinkDemand,Name="FullTrust")]
	[System.Security.Permissions.PermissionSet(System.Security.Permissions.SecurityAction.InheritanceDemand,Name="FullTrust")]
	public class ProviderInstanceHUD : MarshalByRefObject, IProviderInstanceHUD
	{		
		/// <summary>
		/// Current status of this provider
		/// </summary>
		protected Galvilix.EvriMex.Utility.StatusCode	mStatus = Galvilix.EvriMex.Utility.StatusCode.Idle;
		/// <summary>
		/// Status of this provider at last poll
		/// </summary>
		public StatusCode CurrentStatus
		{
			get {return mStatus;}
			set 
			{ 
				// The event fires before mStatus is stored, so a subscriber that reads
				// CurrentStatus inside its handler still sees the old value. Setting the same
				// value again raises nothing.
				if (value != CurrentStatus)
				{
					Sink_OnStatusChanged(new MessageSinkStatusChangedEventArgs(value));
				}
				mStatus = value;
			}
		}

		/// <summary>
		/// Provider for this instance.
		/// </summary>
		public ProviderInstance  ProviderInstance		
		{
			get{return mProviderInstance;}
		}
		/// <summary>
		/// Provider instance for this instance.
		/// </summary>
		protected ProviderInstance	mProviderInstance;
		
		/// <summary>
		/// list of user intervention tasks
		/// </summary>
		protected ArrayList mUserInterventionTasks = null;
		/// <summary>
		/// Both flags live only in memory. They start false for every new HUD regardless of
		/// anything stored elsewhere.
		/// </summary>
		private	bool			mIsScheduled = false;
		private bool			mIsPaused = false;

		/// <summary>
		/// Null initiailzer required for proper remoting proxy generation
		/// </summary>
		public ProviderInstanceHUD()
		{
		}


		/**
		 * Constructor for provider instance handler.
		 * @param providerInstance	The provider specified by this hud. 
		 */
		public ProviderInstanceHUD(ProviderInstance providerInstance )
		{
			// The instance, its three queues, Provider and Sink must all be non-null here or
			// construction throws. The subscriptions make the provider instance hold a reference
			// to this HUD for as long as the provider instance lives.
			mProviderInstance = providerInstance;
								
			//Hook up provider's queue events to this object so the caller can monitor them.
			mProviderInstance.InputQueue.Notify		+= new EventArrivedHandler(InputQueue_Notify);
			mProviderInstance.OutputQueue.Notify	+= new EventArrivedHandler(OutputQueue_Notify);
			mProviderInstance.RetryQueue.Notify		+= new EventArrivedHandler(ErrorQueue_Notify);

			//Hook up provider's notify events to this object so clients can monitor them.
			mProviderInstance.Provider.Notify		+= new ProviderEventHandler(Provider_Notify);			
			mProviderInstance.Sink.OnStatusChanged	+= new MessageSinkStatusChangedEventHandler(Sink_OnStatusChanged);
			mProviderInstance.Sink.OnNotifyUser		+= new MessageSinkNotifyUserEventHandler(Sink_OnNotifyUser);
			mProviderInstance.Sink.OnNotifyDestinationStatus	+= new MessageSinkNotifyDestinationStatusEventHandler(Sink_OnNotifyDestinationStatus);
			mProviderInstance.Sink.OnProgress		+= new MessageSinkProgressEventHandler(Sink_OnProgress);
			// Only this constructor creates the list. On an instance built with the parameterless
			// constructor the intervention task methods throw NullReferenceException, as does
			// every member that uses mProviderInstance.
			mUserInterventionTasks = new ArrayList();
		}
		
		/// <summary>
		/// Determine if the provider instance has unverified files.
		/// </summary>
		/// <returns>True if provider instance has unverified files, otherwise false.</returns>
		public bool NeedsVerification()
		{
			return mProviderInstance.NeedsVerification;
		}

		/// <summary>
		/// Sets whether the provider needs to verify it's contents.
		/// </summary>
		/// <param name="bNeeded">True if verification is needed</param>
		public void SetNeedsVerification(bool bNeeded, bool bFullVerify)
		{
			// FullVerify is stored even when bNeeded is false, so it can remain set for the next
			// time verification is requested.
			mProviderInstance.NeedsVerification = bNeeded;
			mProviderInstance.FullVerify = bFullVerify;
			DBG.VERBOSE("ProviderInstanceHUD::SetNeedsVerification() - Backup = " + GetName() + ", NeedsVerification = "
			            + bNeeded + ", FullVerify = " + bFullVerify);
		}
		
		/// <summary>
		/// Determine if the provider instance is scheduled to run at a pre-defined interval.
		/// </summary>
		/// <returns>True if provider instance is scheduled to run, otherwise false.</returns>
		public bool	IsScheduled()
		{
			return mIsScheduled;
		}

		/// <summary>
		/// Sets whether the provider instance is scheduled to run.
		/// </summary>
		/// <param name="bScheduled">True if system should be scheduled.</param>
		public void SetScheduled(bool bScheduled)
		{
			// Scheduling is kept only in this object and is not passed on to the provider
			// instance.
			mIsScheduled = bScheduled;
			DBG.VERBOSE("ProviderInstanceHUD::SetScheduled() - Backup = " + GetName() + ", Scheduled backup = " + bScheduled);
		}
		
		public bool NeedsPauseTimer()
		{
			return mProviderInstance.NeedsPauseTimer;
		}
		
		/// <summary>
		/// This only clears the flag. Setting it is left to the provider instance.
		/// </summary>
		public void ResetNeedsPauseTimer()
		{
			mProviderInstance.NeedsPauseTimer = false;
		}

		/// <summary>
		/// Determine if the provider instance is paused.
		/// </summary>
		/// <returns>True if provider instance is paused, otherwise false.</returns>
		public bool IsPaused()
		{
			return mIsPaused;
		}

		/// <summary>
		/// Sets if the provider instance is paused.
		/// </summary>
		/// <param name="bPaused">True if provider instance is paused.</param>
		public void SetPaused(Boolean bPaused)
		{
			//Update the registry for keeping track of the plan pause status
			SharePlanRegistryInfo.Instance.SetPlanPauseStatus(System.Convert.ToInt16(bPaused),this.GetProviderInstanceID().ToString());
			
			mIsPaused = bPaused;
			DBG.INFO("ProviderInstanceHUD::SetPaused() - Backup = " + GetName()  + ", Paused backup = " +	bPaused);
		}

		/// <summary>
		/// Starts this provider instance.  Tells the sink to resume and looks for files to sync.
		/// </summary>
		public void Start()
		{
			// The sink is started first and the paused flag cleared afterwards. A failing Start
			// therefore leaves the plan recorded as paused.
			mProviderInstance.Sink.Start();
			SetPaused(false);
		}

		/// <summary>
		/// Stops this provider instance.  Tells the sink to suspend.
		/// </summary>
		public void Stop(int waitTime)
		{
			// Stop does not touch the paused flag or the registry entry.
			mProviderInstance.Sink.Stop(waitTime);
		}

		/// <summary>
		/// Get the plan name associated with this provider instance.
		/// </summary>
		/// <returns>Get plan name associated with this provider.</returns>
		public string GetName()
		{
			return mProviderInstance.Name;
		}

		/// <summary>
		/// Get the ID of this provider instance.
		/// </summary>
		public Guid GetProviderInstanceID()
		{
			return mProviderInstance.ID;
		}
		
		public Stream GetImageStream()
		{
			Stream s = mProviderInstance.GetImageStream();
			return GetImage(s);
		}

		public Stream GetGrayImageStream()
		{
			Stream s = mProviderInstance.GetGrayImageStream();
			return GetImage(s);
		}
		
		public Stream GetImage(Stream s)
		{
			// A null source stream gives a null result. Otherwise the whole stream is copied into
			// memory in 1024-byte reads, so the size of the copy is bounded only by the source.
			if(s != null)
			{
			MemoryStream ms = new MemoryStream();
			byte[] buff = new byte[1024];
			while(true)
			{
				int readBytes = s.Read(buff,0,1024);
				if(readBytes ==0)
					break;
				ms.Write(buff,0,readBytes);
			}
				// The returned MemoryStream's position is left at the end of the data, so a reader
				// must seek to 0 before reading.
				return ms;
			}
			return null;
		}
		
		/// <summary>
		/// Get the provider type associated with this provider instance.
		/// </summary>
		/// <returns>Returns the type associated with this provider instance.</returns>
		public String GetProviderType()
		{
			return mProviderInstance.ProviderType;
		}

		/// <summary>
		/// Get the source provider associated with this provider instance.
		/// </summary>
		/// <returns>Returns the source provider instnace.</returns>
		public IProvider GetProvider()
		{
			return mProviderInstance.Provider;
		}

		/// <summary>
		/// Get the pre input queue associated with this provider instance.
		/// </summary>
		/// <returns>Returns the pre input queue associated with this provider instance.</returns>
		public IMessageQueue GetPreInputQueue()
		{
			return mProviderInstance.PreInputQueue;
		}

		/// <summary>
		/// Get the input queue associated with this provider instance.
		/// </summary>
		/// <returns>Returns the input queue associated with this provider instance.</returns>
		public IMessageQueue GetInputQueue()
		{
			return mProviderInstance.InputQueue;
		}

		/// <summary>
		/// Get the output queue associated with this provider instance.
		/// </summary>
		/// <returns>Returns the output queue associated with this provider instance.</returns>
		public IMessageQueue GetOutputQueue()
		{
			return mProviderInstance.OutputQueue;
		}

		/// <summary>
		/// Get the error queue associated with this provider instance.
		/// </summary>
		/// <returns>Returns the error queue associated with this provider instance.</returns>
		public IMessageQueue GetErrorQueue()
		{
			return mProviderInstance.RetryQueue;
		}

		/// <summary>
		/// Get the number of files pending associated with this provider instance.
		/// </summary>
		/// <returns>Returns the count of pending files.</returns>
		public int GetPendingCount()
		{
			// Pending, processed and error counts map to the input, output and retry queues
			// respectively.
			return mProviderInstance.InputQueue.GetCount();
		}
		
		/// <summary>
		/// Get the number of bytes pending associated with this provider instance.
		/// </summary>
		/// <returns>Returns the count of pending bytes.</returns>
		public UInt64 GetPendingBytes()
		{
			// Bytes are summed over the input queue only, so items already moved to the retry
			// queue are not counted.
			return mProviderInstance.InputQueue.GetBytes();
		}

		/// <summary>
		/// Get the the number of files processed associated with this provider instance.
		/// </summary>
		/// <returns>Returns the count of processed files.</returns>
		public int GetProcessedCount()
		{			
			return mProviderInstance.OutputQueue.GetCount();
		}
		
		/// <summary>
		/// Get the the number of files backed up associated with this provider instance.
		/// </summary>
		/// <returns>Returns the count of backed up files.</returns>
		public int GetBackedUpCount()
		{
			// Failures are logged and reported as 0, so a caller cannot tell a failed count from
			// an empty plan.
			try
			{
				return mProviderInstance.GetBackedUpCount();
			}
			catch (Exception ex)
			{ 
				DBG.ERROR("GetBackedUpCount failed: " + ex.ToString());
				return 0;
			}
		}
		
		/// <summary>
		/// Get the the number of files backed up for a specified backupset
		/// </summary>
		/// <returns>Returns the count of backed up files.</returns>
		public int GetBackedUpCount(string path)
		{
			try
			{
				return mProviderInstance.GetBackedUpCount(path);
			}
			catch (Exception ex)
			{ 
				DBG.ERROR("GetBackedUpCount failed: " + path + " - "  + ex.ToString());
				return 0;
			}
		}
		/// <summary>
		/// Determines if this provider instance is initializing.  A backup provider instance is initializing if it is building its
		/// manifest file or if it is copying the manifest file to the server.
		/// </summary>
		/// <returns>True if this provider instance is initializing.</returns>
		public bool IsInitializing()
		{
			// On failure the instance is reported as not initializing, rather than the exception
			// being passed across remoting.
			try
			{
				return mProviderInstance.IsInitializing;
			}
			catch (Exception ex)
			{
				DBG.ERROR("IsInitializing() failed: " + ex.ToString());
				return false;
			}
		}
		
		/// <summary>
		/// Determines if this provider instance is rebuilding it's manifest.
		/// </summary>
		public bool IsRebuildingManifest()
		{
			try
			{
				return mProviderInstance.IsRebuildingManifest();
			}
			catch (Exception ex)
			{
				DBG.ERROR("IsRebuildingManifest() failed: " + ex.ToString());
				return false;
			}
		}
		
		/// <summary>
		/// Determines if this provider instance is copying it's manifest to the server.
		/// </summary>
		public bool IsCopyingManifest()
		{
			try
			{
				return (mProviderInstance.Provider is IBackupProvider) && ((IBackupProvider)mProviderInstance.Provider).IsCopyingManifest();
			}
			catch (Exception ex)
			{
				DBG.ERROR("IsCopyingManifest() failed: " + ex.ToString());
				return false;
			}
		}
		
		/// <summary>
		/// Get the the number of file errors from the last operation.  This count is reset
		/// before each operation is started on the provider instance.
		/// </summary>
		/// <returns>Returns the number of errors which occured.</returns>
		public int GetFileErrorCount()
		{
			try
			{
				return mProviderInstance.GetFileErrorCount();
			}
			catch (Exception ex)
			{
				DBG.ERROR("GetFileErrorCount failed: " + ex.ToString());
				return 0;
			}
		}
		
		/// <summary>
		/// Get the the number of file warnings from the last operation.  This count is reset
		/// before each operation is started on the provider instance.
		/// </summary>
		/// <returns>Returns the number of warnings which occured.</returns>
		public int GetFileWarningCount()
		{
			try
			{
				return mProviderInstance.GetFileWarningCount();
			}
			catch (Exception ex)
			{
				DBG.ERROR("GetFileWarningCount failed: " + ex.ToString());
				return 0;
			}
		}
		
		/// <summary>
		/// Get the amount of free space for this pro vider instance.  The amount reflects the amount of space
		/// available from the first destination which has the least amount of space available, meaning all destinations
		/// for the provider must have at least this much space available.
		/// </summary>
		/// <returns>Returns the free space remaining in bytes.</returns>
		public ulong GetFreeSpace()
		{
			try
			{
				// On failure 0 is returned, which a caller sees the same as a full destination.
				return mProviderInstance.GetFreeSpace();
			}
			catch (Exception ex)
			{
				DBG.ERROR("GetFreeSpace failed: " + ex.ToString());
				return 0;
			} 
		}
		
		/// <summary>
		/// Get the amount of used space for this pro vider instance.  The amount reflects the amount of space
		/// used from the first destination which has the most amount of space has used, meaning all destinations
		/// for the provider may actually have more space used than they are reporting because  they have not been checked.
		/// </summary>
		/// <returns>Returns the used space in bytes.</returns>
		public ulong GetUsedSpace()
		{
			try
			{
				// On failure 0 is returned, the same value as an empty destination.
				return mProviderInstance.GetUsedSpace();
			}
			catch (Exception ex)
			{
				DBG.ERROR("GetUsedSpace failed: " + ex.ToString());
				return 0;
			}
		}

		/// <summary>
		///  Get the number of files which could not be backed up for this instance of the provider.
		/// </summary>
		/// <returns>Returns the cound of error files.</returns>
		public int GetErrorCount()
		{
			return mProviderInstance.RetryQueue.GetCount();
		}

		/// <summary>
		/// Get the number of files being processed associated with this provider instance.
		/// </summary>
		/// <returns>Returns the count of working files.</returns>
		public int GetWorkingCount()
		{
			return 1;
		}
		/// <summary>
		/// Get the current status associated with this provider instance.
		/// </summary>
		/// <returns>Returns the status associated with this provider instance.</returns>
		public StatusCode GetStatus()
		{
			try
			{
				// Recomputing through the property setter means a poll can itself raise
				// OnStatusChanged when the sink's status has moved. If the calculation throws, the
				// last known status is returned unchanged.
				CurrentStatus = mProviderInstance.Sink.CalculateStatus();
			}
			catch(Exception ex)
			{
				DBG.ERROR(ex.ToString());
			}
			return CurrentStatus;
		}

		
		/// <summary>
		/// Get the path to setting file associated with the provider instance.
		/// </summary>
		/// <returns>Returns the path of the setting file associated with a specific provider instance.</returns>
		public String PathToSettings()
		{
			return mProviderInstance.PathToSettings;
		}

		/// <summary>
		/// Get an enumerator for the pending queue
		/// </summary>
		/// <returns>Returns the pending enumerator for the pending queue.</returns>
		public IEnumerator EnumPending()
		{
			return mProviderInstance.InputQueue.GetEnumerator();
		}
		
		/// <summary>
		/// Get an enumerator for the processed queue.
		/// </summary>
		/// <returns>Returns the enumerator for the processed queue.</returns>
		public System.Collections.IEnumerator EnumProcessed()
		{
			return mProviderInstance.OutputQueue.GetEnumerator();
		}

		/// <summary>
		/// Get an enumerator for the error queue.
		/// </summary>
		/// <returns>Returns the enumerator for the error queue.</returns>
		public System.Collections.IEnumerator EnumErrors()
		{			
			return mProviderInstance.RetryQueue.GetEnumerator();
		}
		
		/// <summary>
		/// Get an enumerator
		/// </summary>
		/// <returns>Returns the enumerator for working (being provessed) queue.</returns>
		public System.Collections.IEnumerator EnumWorking()
		{
			return null;
		}
		
		/// <summary>
		///  Get the amount of space required to backup all pending items.
		/// </summary>
		/// <returns>Returns the amount of space required in bytes.</returns>
		public UInt64 GetPendingRequiredSpace()
		{
			return mProviderInstance.CalculatePendingRequiredSpace();
		}
		
		/// <summary>
		/// Get the currently known list of user intervention tasks.
		/// </summary>
		/// <returns>An array of IUserInterventionTask</returns>
		public Galvilix.EvriMex.Utility.IUserInterventionTask[] GetUserInterventionTasks()
		{			
			// The result is a copy, so changing the returned array does not affect the tasks held
			// here.
			return (IUserInterventionTask[])mUserInterventionTasks.ToArray(typeof(IUserInterventionTask));
		}
		
		/// <summary>
		/// Get the number of currently active notificaitons.
		/// </summary>
		/// <returns>The number of notifications this provider instance has.</returns>
		public int GetUserInterventionTaskCount()
		{
			return mUserInterventionTasks.Count;
		}
		
		/// <summary>
		/// Add a UI notification to this hud.
		/// </summary>
		public void AddUserInterventionTask(IUserInterventionTask task)
		{
			// At most one StorePasswordUserInterventionTask is held at a time, and later ones are
			// silently dropped. Tasks of other types may be added repeatedly, including
			// duplicates.
			if (task is StorePasswordUserInterventionTask)
			{
				foreach(IUserInterventionTask itask in this.mUserInterventionTasks)
				{
					if (itask is StorePasswordUserInterventionTask)
					{
						return;
					}
				}	
			}
			mUserInterventionTasks.Add(task);
		}
		
		/// <summary>
		/// Remove an intervention task from this hud.
		/// </summary>
		public void RemoveUserInterventionTask(IUserInterventionTask task)
		{
			// ArrayList.Remove matches by Equals and removes only the first match. A task that is
			// not in the list is ignored.
			mUserInterventionTasks.Remove(task);
		}

		/// <summary>
		/// Multicast delegate to progress events.
		/// </summary>
		public event ProviderInstanceEventArrivedHandler OnProgress;
		/// <summary>
		/// Multicast delegate to notify user events events.
		/// </summary>
		public event ProviderInstanceEventArrivedHandler OnNotifyUser;
		/// <summary>
		/// Multicast delegate to notify user events events.
		/// </summary>
		public event ProviderInstanceEventArrivedHandler OnNotifyDestinationStatus;
		/// <summary>
		/// Multicast delegate to status change events.
		/// </summary>
		public event ProviderInstanceEventArrivedHandler OnStatusChanged;
		/// <summary>
		/// Multicast delegate to error events.
		/// </summary>
		public event ProviderInstanceEventArrivedHandler OnError;
		
		/// <summary>
		/// Multicast delegate to processing begin events.
		/// </summary>
		public event ProviderInstanceEventArrivedHandler OnProcessingBegin;
		
		/// <summary>
		/// Multicast delegate to processing finish events.
		/// </summary>
		public event ProviderInstanceEventArrivedHandler OnProcessingFinish;
		
		/// <summary>
		/// Multicast delegate to processing progress events.
		/// </summary>
		public event ProviderInstanceEventArrivedHandler OnProcessingProgress;
		
		/// <summary>
		/// Multicast delegate to RestoreLocalFile events.
		/// </summary>
		public event RestoreLocalFileEventHandler OnRestoreLocalFile;

		/// <summary>
		/// The queue notifications are only logged. Nothing is forwarded to subscribers.
		/// </summary>
		private void InputQueue_Notify(MessageQueueEventArgs msg)
		{		
			DBG.VERBOSE("Input queue: " + msg.ToString() );
		}

		private void OutputQueue_Notify(MessageQueueEventArgs msg)
		{
			DBG.VERBOSE("Output queue: " + msg.ToString() );		
		}
		
		private void ErrorQueue_Notify(MessageQueueEventArgs msg)
		{
			DBG.VERBOSE("Error queue:" + msg.ToString() );				
		}

		/// <summary>
		/// Initialize the life time service for this remoting object.
		/// </summary>
		public override object InitializeLifetimeService()
		{
			// Returning null gives this remoting object an infinite lease. It is never collected
			// by the lifetime service and stays alive as long as the hosting side holds it.
			return null; //Indefinite life.
		}
		
		/// <summary>
		/// Fires when an provider event occurs
		/// </summary>
		/// <param name="o">The object which fired the event.</param>
		/// <param name="a">An Provider event arguments <see cref="ProviderEventArgs"/></param>
		private void Provider_Notify(Object o,ProviderEventArgs a)
		{
			// Types are matched exactly, not with "is". A subclass of any listed argument type
			// falls through to the final branch and is only logged, so a new event argument type
			// needs its own branch here.
			if(a.GetType() == typeof(FileCopySyncEventArgs))
			{
				FileCopySyncEventArgs eventArgs = (FileCopySyncEventArgs)a;
				ProcessFileCopySyncEventArgs(eventArgs);
			}
			else if(a.GetType() == typeof(BackupCompletedEventArgs))
			{				
				// BackupCompletedEventArgs a is actually base class ProviderEventArgs
				if (a.Result != ResultCode.Success && a.Result != ResultCode.NothingToDo)
				{
					if (OnError != null)
					{
						// GetLength(0) on the invocation list is the number of subscribers at that
						// moment.
						DBG.VERBOSE("Notifying OnError to " + OnError.GetInvocationList().GetLength(0) + " delegates");
						// GetInvocationList returns a snapshot, so removing a failing subscriber
						// inside the loop is allowed and the remaining ones are still called. Each
						// subscriber is invoked on its own so that one broken remote client cannot
						// stop the others from being notified. Any exception drops that subscriber
						// for good, and it must subscribe again to get further events.
						foreach(Delegate d in OnError.GetInvocationList())
						{
							ProviderInstanceEventArrivedHandler e = null;
							try
							{
								e =(ProviderInstanceEventArrivedHandler)d;
								e(new ProviderInstanceProcessingEventArgs(
									a.File, 100, (int)a.Result, GetName()));
							}
							catch(System.Runtime.Remoting.RemotingException ex)
							{
								DBG.VERBOSE ("ProviderInstanceHUD::DoNotify - RemotingException occured, will remove Delegate");
								DBG.VERBOSE ( ex.ToString() );
								DBG.VERBOSE ( d.ToString() );
								this.OnError -= (ProviderInstanceEventArrivedHandler)d;
							}
							catch(Exception ex)
							{
								DBG.ERROR ("ProviderInstanceHUD::DoNotify - Exception occured, will remove Delegate");
								DBG.ERROR ( ex.ToString() );
								DBG.ERROR ( d.ToString() );
								this.OnError -= (ProviderInstanceEventArrivedHandler)d;
							}			
						}			
					}
				}
				else if (OnProcessingFinish != null)
				{
					DBG.VERBOSE("Notifying OnProcessingFinish to " + OnProcessingFinish.GetInvocationList().GetLength(0) + " delegates");
					foreach(Delegate d in OnProcessingFinish.GetInvocationList())
					{
						ProviderInstanceEventArrivedHandler e = null;
						try
						{
							e =(ProviderInstanceEventArrivedHandler)d;
							// The message text alone selects the Download action type. A null
							// Message throws inside the try and is handled like a subscriber
							// failure, which drops that subscriber.
							if (a.Message.Equals("Download Completed"))
							{
								ProviderInstanceProcessingEventArgs.ActionTypes actionType = 
										ProviderInstanceProcessingEventArgs.ActionTypes.Download;
								e(new ProviderInstanceProcessingEventArgs(actionType, a.File, 100, (int)a.Result, 
									GetName (), a.Dnp));
							}
							else
							{
								e(new ProviderInstanceProcessingEventArgs(
										a.File, 100, (int)a.Result, GetName()));
							}
						}
						catch(System.Runtime.Remoting.RemotingException ex)
						{
							DBG.VERBOSE ("ProviderInstanceHUD::DoNotify - RemotingException occured, will remove Delegate");
							DBG.VERBOSE ( ex.ToString() );
							DBG.VERBOSE ( d.ToString() );
							this.OnProcessingFinish -= (ProviderInstanceEventArrivedHandler)d;
						}
						catch(Exception ex)
						{
							DBG.ERROR ("ProviderInstanceHUD::DoNotify - Exception occured, will remove Delegate");
							DBG.ERROR ( ex.ToString() );
							DBG.ERROR ( d.ToString() );
							this.OnProcessingFinish -= (ProviderInstanceEventArrivedHandler)d;
						}			
					}			
				}				
			}			
			else if(a.GetType() == typeof(BackupStartedEventArgs))
			{				
				if (OnProcessingBegin != null)
				{
					DBG.VERBOSE("Notifying OnProcessingBegin to " + OnProcessingBegin.GetInvocationList().GetLength(0) + " delegates");
					foreach(Delegate d in OnProcessingBegin.GetInvocationList())
					{
						ProviderInstanceEventArrivedHandler e = null;
						try
						{
							e =(ProviderInstanceEventArrivedHandler)d;
							// Same rule as for completion: only the exact text marks a download
							// start. Begin events always report 0 percent.
							if (a.Message.Equals("Download Started"))
							{
								ProviderInstanceProcessingEventArgs.ActionTypes actionType = 
									ProviderInstanceProcessingEventArgs.ActionTypes.Download;
								e(new ProviderInstanceProcessingEventArgs(actionType, a.File, 0, (int)a.Result, 
									GetName (), a.Msg));
							}
							else
							{
								e(new ProviderInstanceProcessingEventArgs(
										a.File, 0, (int)a.Result, GetName()));
							}
						}
						catch(System.Runtime.Remoting.RemotingException ex)
						{
							DBG.VERBOSE ("ProviderInstanceHUD::DoNotify - RemotingException occured, will remove Delegate");
							DBG.VERBOSE ( ex.ToString() );
							DBG.VERBOSE ( d.ToString() );
							this.OnProcessingBegin -= (ProviderInstanceEventArrivedHandler)d;
						}
						catch(Exception ex)
						{
							DBG.ERROR ("ProviderInstanceHUD::DoNotify - Exception occured, will remove Delegate");
							DBG.ERROR ( ex.ToString() );
							DBG.ERROR ( d.ToString() );
							this.OnProcessingBegin -= (ProviderInstanceEventArrivedHandler)d;
						}			
					}			
				}				
			}
			else if(a.GetType() == typeof(BackupProcessingEventArgs))
			{
				BackupProcessingEventArgs processingArgs = (BackupProcessingEventArgs)a;
				
				if (OnProcessingProgress != null)
				{
					foreach(Delegate d in OnProcessingProgress.GetInvocationList())
					{
						ProviderInstanceEventArrivedHandler e = null;
						try
						{
							e =(ProviderInstanceEventArrivedHandler)d;
							// A non-null Msg is what marks progress as a download. Without it the
							// event is reported as a plain processing update.
							if (processingArgs.Msg != null)
							{
								ProviderInstanceProcessingEventArgs.ActionTypes actionType = 
									ProviderInstanceProcessingEventArgs.ActionTypes.Download;
								e(new ProviderInstanceProcessingEventArgs(actionType, 
									processingArgs.File, processingArgs.PercentComplete, (int)processingArgs.Result, 
									GetName (), processingArgs.Msg));
							}
							else
							{
								e(new ProviderInstanceProcessingEventArgs(
									processingArgs.File, processingArgs.PercentComplete, 
									(int)processingArgs.Result, GetName()));
							}
						}
						catch(System.Runtime.Remoting.RemotingException ex)
						{
							DBG.VERBOSE ("ProviderInstanceHUD::DoNotify - RemotingException occured, will remove Delegate");
							DBG.VERBOSE ( ex.ToString() );
							DBG.VERBOSE ( d.ToString() );
							this.OnProcessingProgress -= (ProviderInstanceEventArrivedHandler)d;
						}
						catch(Exception ex)
						{
							DBG.ERROR ("ProviderInstanceHUD::DoNotify - Exception occured, will remove Delegate");
							DBG.ERROR ( ex.ToString() );
							DBG.ERROR ( d.ToString() );
							this.OnProcessingProgress -= (ProviderInstanceEventArrivedHandler)d;
						}			
					}			
				}				
			}
			else if(a.GetType() == typeof(ProviderEventArgs))
			{
				if (OnProgress != null)
				{
					foreach(Delegate d in OnProgress.GetInvocationList())
					{
						ProviderInstanceEventArrivedHandler e = null;
						try
						{
							e =(ProviderInstanceEventArrivedHandler)d;
							// Generic provider events carry only text, so they are forwarded as
							// progress with both numeric fields set to zero.
							e(new Galvilix.Utility.ProgressEventArgs(a.Message,0,0));
						}
						catch(System.Runtime.Remoting.RemotingException ex)
						{
							DBG.VERBOSE ("ProviderInstanceHUD::DoNotify - RemotingException occured, will remove Delegate");
							DBG.VERBOSE ( ex.ToString() );
							DBG.VERBOSE ( d.ToString() );
							this.OnProgress -= (ProviderInstanceEventArrivedHandler)d;
						}
						catch(Exception ex)
						{
							DBG.ERROR ("ProviderInstanceHUD::DoNotify - Exception occured, will remove Delegate");
							DBG.ERROR ( ex.ToString() );
							DBG.ERROR ( d.ToString() );
							this.OnProgress -= (ProviderInstanceEventArrivedHandler)d;
						}			
					}	
				}
				
			}
			else if(a.GetType() == typeof(RestoreStartedEventArgs))
			{				
				if (OnProcessingBegin != null)
				{
					DBG.VERBOSE("Notifying OnProcessingBegin to " + OnProcessingBegin.GetInvocationList().GetLength(0) + " delegates");
					foreach(Delegate d in OnProcessingBegin.GetInvocationList())
					{
						ProviderInstanceEventArrivedHandler e = null;
						try
						{
							e =(ProviderInstanceEventArrivedHandler)d;
							// Restore start and finish reuse the begin and finish events with the
							// Restore action type, at 0 and 100 percent respectively.
							e(new ProviderInstanceProcessingEventArgs(
								ProviderInstanceProcessingEventArgs.ActionTypes.Restore, 
								a.File, 0, (int)a.Result, GetName()));
						}
						catch(System.Runtime.Remoting.RemotingException ex)
						{
							DBG.VERBOSE ("ProviderInstanceHUD::DoNotify - RemotingException occured, will remove Delegate");
							DBG.VERBOSE ( ex.ToString() );
							DBG.VERBOSE ( d.ToString() );
							this.OnProcessingBegin -= (ProviderInstanceEventArrivedHandler)d;
						}
						catch(Exception ex)
						{
							DBG.ERROR ("ProviderInstanceHUD::DoNotify - Exception occured, will remove Delegate");
							DBG.ERROR ( ex.ToString() );
							DBG.ERROR ( d.ToString() );
							this.OnProcessingBegin -= (ProviderInstanceEventArrivedHandler)d;
						}			
					}			
				}
			}
			else if(a.GetType() == typeof(RestoreCompletedEventArgs))
			{				
				// RestoreCompletedEventArgs a is actually base class ProviderEventArgs
				if (a.Result != ResultCode.Success && a.Result != ResultCode.NothingToDo)
				{
					if (OnError != null)
					{
						DBG.VERBOSE("Notifying OnError to " + OnError.GetInvocationList().GetLength(0) + " delegates");
						foreach(Delegate d in OnError.GetInvocationList())
						{
							ProviderInstanceEventArrivedHandler e = null;
							try
							{
								e =(ProviderInstanceEventArrivedHandler)d;
								e(new ProviderInstanceProcessingEventArgs(
									ProviderInstanceProcessingEventArgs.ActionTypes.Restore, 
									a.File, 100, (int)a.Result, GetName()));
							}
							catch(System.Runtime.Remoting.RemotingException ex)
							{
								DBG.VERBOSE ("ProviderInstanceHUD::DoNotify - RemotingException occured, will remove Delegate");
								DBG.VERBOSE ( ex.ToString() );
								DBG.VERBOSE ( d.ToString() );
								this.OnError -= (ProviderInstanceEventArrivedHandler)d;
							}
							catch(Exception ex)
							{
								DBG.ERROR ("ProviderInstanceHUD::DoNotify - Exception occured, will remove Delegate");
								DBG.ERROR ( ex.ToString() );
								DBG.ERROR ( d.ToString() );
								this.OnError -= (ProviderInstanceEventArrivedHandler)d;
							}			
						}			
					}
				}
				else if (OnProcessingFinish != null)
				{
					DBG.VERBOSE("Notifying OnProcessingFinish to " + OnProcessingFinish.GetInvocationList().GetLength(0) + " delegates");
					foreach(Delegate d in OnProcessingFinish.GetInvocationList())
					{
						ProviderInstanceEventArrivedHandler e = null;
						try
						{
							e =(ProviderInstanceEventArrivedHandler)d;
							e(new ProviderInstanceProcessingEventArgs(
								ProviderInstanceProcessingEventArgs.ActionTypes.Restore, 
								a.File, 100, (int)a.Result, GetName()));
						}
						catch(System.Runtime.Remoting.RemotingException ex)
						{
							DBG.VERBOSE ("ProviderInstanceHUD::DoNotify - RemotingException occured, will remove Delegate");
							DBG.VERBOSE ( ex.ToString() );
							DBG.VERBOSE ( d.ToString() );
							this.OnProcessingFinish -= (ProviderInstanceEventArrivedHandler)d;
						}
						catch(Exception ex)
						{
							DBG.ERROR ("ProviderInstanceHUD::DoNotify - Exception occured, will remove Delegate");
							DBG.ERROR ( ex.ToString() );
							DBG.ERROR ( d.ToString() );
							this.OnProcessingFinish -= (ProviderInstanceEventArrivedHandler)d;
						}			
					}			
				}				
			}
			else if(a.GetType() == typeof(RestoreLocalFileEventArgs))
			{				
				if (OnRestoreLocalFile != null)
				{
					DBG.VERBOSE("Notifying OnProcessingFinish to " + OnRestoreLocalFile.GetInvocationList().GetLength(0) + " delegates");
					foreach(Delegate d in OnRestoreLocalFile.GetInvocationList())
					{
						RestoreLocalFileEventHandler e = null;
						try {
							e = (RestoreLocalFileEventHandler)d;
							// The original arguments object is passed through unchanged, with this
							// HUD as the sender.
							RestoreLocalFileEventArgs args = (RestoreLocalFileEventArgs)a;
							e (this, args);
						}
						catch(System.Runtime.Remoting.RemotingException ex)
						{
							DBG.VERBOSE ("ProviderInstanceHUD::DoNotify - RemotingException occured, will remove Delegate");
							DBG.VERBOSE ( ex.ToString() );
							DBG.VERBOSE ( d.ToString() );
							this.OnRestoreLocalFile -= (RestoreLocalFileEventHandler)d;
						}
						catch(Exception ex)
						{
							DBG.ERROR ("ProviderInstanceHUD::DoNotify - Exception occured, will remove Delegate");
							DBG.ERROR ( ex.ToString() );
							DBG.ERROR ( d.ToString() );
							this.OnRestoreLocalFile -= (RestoreLocalFileEventHandler)d;
						}			
					}			
				}				
			}
			else
			{
				// Unmatched events reach no subscriber; they are only logged.
				DBG.ERROR ("Unrecognized Provider event: " + a.ToString()  );
			}			
		}
		
		/// <summary>
		/// Process a file copy/sync event.
		/// </summary>
		private void ProcessFileCopySyncEventArgs(FileCopySyncEventArgs eventArgs)
		{
			// Event types other than Start, Process and Finish are ignored without a log entry.
			switch(eventArgs.EventType)
			{
				
				case FileCopySyncInfo.FCS_EventTypes.Start:
					DoOnProcessingBegin(eventArgs );
					break;
				case FileCopySyncInfo.FCS_EventTypes.Process:
					DoOnProcessingProcess(eventArgs);
					break;
				case FileCopySyncInfo.FCS_EventTypes.Finish:	
					DoOnProcessingCompleted(eventArgs);					
					break;
			}
		}

		private void DoOnProcessingBegin(FileCopySyncEventArgs a)
		{
			if (OnProcessingBegin != null)
			{
				DBG.VERBOSE("Notifying OnProcessingBegin to " + OnProcessingBegin.GetInvocationList().GetLength(0) + " delegates");
				foreach(Delegate d in OnProcessingBegin.GetInvocationList())
				{
					ProviderInstanceEventArrivedHandler e = null;
					try
					{
						e =(ProviderInstanceEventArrivedHandler)d;
						// A full sync is reported as one whole-plan event built from
						// FileCopySyncInfo with no attached object. Other sync types are reported
						// per file.
						if (a.SyncType == FileCopySyncInfo.FCS_SyncTypes.Full)
						{
							e(
							 new ProviderInstanceProcessingEventArgs(
							   ProviderInstanceProcessingEventArgs.ActionTypes.Sync, 
							   new FileCopySyncInfo(FileCopySyncInfo.FCS_SyncTypes.Full,FileCopySyncInfo.FCS_EventTypes.Start, null)
							  )
							);			
						}
						else
						{
							e(new ProviderInstanceProcessingEventArgs(
								ProviderInstanceProcessingEventArgs.ActionTypes.Sync, 
								a.File, 0, (int)a.Result, GetName()));
						}
					}
					catch(System.Runtime.Remoting.RemotingException ex)
					{
						DBG.VERBOSE ("ProviderInstanceHUD::DoNotify - RemotingException occured, will remove Delegate");
						DBG.VERBOSE ( ex.ToString() );
						DBG.VERBOSE ( d.ToString() );
						this.OnProcessingBegin -= (ProviderInstanceEventArrivedHandler)d;
					}
					catch(Exception ex)
					{
						DBG.ERROR ("ProviderInstanceHUD::DoNotify - Exception occured, will remove Delegate");
						DBG.ERROR ( ex.ToString() );
						DBG.ERROR ( d.ToString() );
						this.OnProcessingBegin -= (ProviderInstanceEventArrivedHandler)d;
					}			
				}			
			}	
		}
		
		private void DoOnProcessingProcess(FileCopySyncEventArgs a)
		{
			if (OnProcessingProgress != null)
			{
				foreach(Delegate d in OnProcessingProgress.GetInvocationList())
				{
					ProviderInstanceEventArrivedHandler e = null;
					try
					{
						e =(ProviderInstanceEventArrivedHandler)d;
						e(new ProviderInstanceProcessingEventArgs(
							ProviderInstanceProcessingEventArgs.ActionTypes.Sync, 
							a.File, a.PercentComplete, (int)a.Result, GetName()));
					}
					catch(System.Runtime.Remoting.RemotingException ex)
					{
						DBG.VERBOSE ("ProviderInstanceHUD::DoNotify - RemotingException occured, will remove Delegate");
						DBG.VERBOSE ( ex.ToString() );
						DBG.VERBOSE ( d.ToString() );
						this.OnProcessingProgress -= (ProviderInstanceEventArrivedHandler)d;
					}
					catch(Exception ex)
					{
						DBG.ERROR ("ProviderInstanceHUD::DoNotify - Exception occured, will remove Delegate");
						DBG.ERROR ( ex.ToString() );
						DBG.ERROR ( d.ToString() );
						this.OnProcessingProgress -= (ProviderInstanceEventArrivedHandler)d;
					}			
				}			
			}			
		}
		
		private void DoOnProcessingCompleted(FileCopySyncEventArgs a)
		{
			if (OnProcessingFinish != null)
			{
				DBG.VERBOSE("Notifying OnProcessingFinish to " + OnProcessingFinish.GetInvocationList().GetLength(0) + " delegates");
				foreach(Delegate d in OnProcessingFinish.GetInvocationList())
				{
					ProviderInstanceEventArrivedHandler e = null;
					try
					{
						e =(ProviderInstanceEventArrivedHandler)d;
						if (a.SyncType == FileCopySyncInfo.FCS_SyncTypes.Full)
						{
							e(
								new ProviderInstanceProcessingEventArgs(
									ProviderInstanceProcessingEventArgs.ActionTypes.Sync, 
									new FileCopySyncInfo(FileCopySyncInfo.FCS_SyncTypes.Full,FileCopySyncInfo.FCS_EventTypes.Finish, a.GetAttachObject() )
								)
							);			
						}
						else
						{
							e(new ProviderInstanceProcessingEventArgs(
								ProviderInstanceProcessingEventArgs.ActionTypes.Sync, 
								a.File, 100, (int)a.Result, GetName()));
						}
					}
					catch(System.Runtime.Remoting.RemotingException ex)
					{
						DBG.VERBOSE ("ProviderInstanceHUD::DoNotify - RemotingException occured, will remove Delegate");
						DBG.VERBOSE ( ex.ToString() );
						DBG.VERBOSE ( d.ToString() );
						this.OnProcessingFinish -= (ProviderInstanceEventArrivedHandler)d;
					}
					catch(Exception ex)
					{
						DBG.ERROR ("ProviderInstanceHUD::DoNotify - Exception occured, will remove Delegate");
						DBG.ERROR ( ex.ToString() );
						DBG.ERROR ( d.ToString() );
						this.OnProcessingFinish -= (ProviderInstanceEventArrivedHandler)d;
					}			
				}			
			}	
		}
		
		private void DoOnError(FileCopySyncEventArgs a)
		{
			if (OnError != null)
			{
				DBG.VERBOSE("Notifying OnError to " + OnError.GetInvocationList().GetLength(0) + " delegates");
				foreach(Delegate d in OnError.GetInvocationList())
				{
					ProviderInstanceEventArrivedHandler e = null;
					try
					{
						e =(ProviderInstanceEventArrivedHandler)d;
						e(new ProviderInstanceProcessingEventArgs(
							ProviderInstanceProcessingEventArgs.ActionTypes.Sync, 
							a.File, 100 , (int)a.Result, GetName()));
					}
					catch(System.Runtime.Remoting.RemotingException ex)
					{
						DBG.VERBOSE ("ProviderInstanceHUD::DoNotify - RemotingException occured, will remove Delegate");
						DBG.VERBOSE ( ex.ToString() );
						DBG.VERBOSE ( d.ToString() );
						this.OnError -= (ProviderInstanceEventArrivedHandler)d;
					}
					catch(Exception ex)
					{
						DBG.ERROR ("ProviderInstanceHUD::DoNotify - Exception occured, will remove Delegate");
						DBG.ERROR ( ex.ToString() );
						DBG.ERROR ( d.ToString() );
						this.OnError -= (ProviderInstanceEventArrivedHandler)d;
					}			
				}			
			}	
		}

		private void Sink_OnStatusChanged(MessageSinkStatusChangedEventArgs msg)
		{
			if (this.OnStatusChanged != null)
			{
				foreach(Delegate d in OnStatusChanged.GetInvocationList())
				{
					ProviderInstanceEventArrivedHandler e = null;
					try
					{
						e =(ProviderInstanceEventArrivedHandler)d;
						e(msg);
					}
					catch(System.Runtime.Remoting.RemotingException ex)
					{
						DBG.VERBOSE ("ProviderInstanceHUD::Sink_OnStatusChanged - RemotingException occured, will remove Delegate");
						DBG.VERBOSE ( ex.ToString() );
						DBG.VERBOSE ( d.ToString() );
						this.OnStatusChanged -= (ProviderInstanceEventArrivedHandler)d;
					}
					catch(Exception ex)
					{
						DBG.ERROR ("ProviderInstanceHUD::Sink_OnStatusChanged - Exception occured, will remove Delegate");
						DBG.ERROR ( ex.ToString() );
						DBG.ERROR ( d.ToString() );
						this.OnStatusChanged -= (ProviderInstanceEventArrivedHandler)d;
					}			
				}	
			}
		}

		private void Sink_OnNotifyUser(Galvilix.EvriMex.Providers.NotifyUserEventArgs msg)
		{
			if (this.OnNotifyUser != null)
			{
				foreach(Delegate d in OnNotifyUser.GetInvocationList())
				{
					ProviderInstanceEventArrivedHandler e = null;
					try
					{
						e =(ProviderInstanceEventArrivedHandler)d;
						e(msg);
					}
					catch(System.Runtime.Remoting.RemotingException ex)
					{
						DBG.VERBOSE ("ProviderInstanceHUD::Sink_OnNotifyUser - RemotingException occured, will remove Delegate");
						DBG.VERBOSE ( ex.ToString() );
						DBG.VERBOSE ( d.ToString() );
						this.OnNotifyUser -= (ProviderInstanceEventArrivedHandler)d;
					}
					catch(Exception ex)
					{
						DBG.ERROR ("ProviderInstanceHUD::Sink_OnNotifyUser - Exception occured, will remove Delegate");
						DBG.ERROR ( ex.ToString() );
						DBG.ERROR ( d.ToString() );
						this.OnNotifyUser -= (ProviderInstanceEventArrivedHandler)d;
					}			
				}	
			}		
		}
		
		private void Sink_OnNotifyDestinationStatus(Galvilix.EvriMex.Providers.NotifyDestinationStatusEventArgs msg)
		{
			if (this.OnNotifyDestinationStatus != null)
			{
				foreach(Delegate d in OnNotifyDestinationStatus.GetInvocationList())
				{
					ProviderInstanceEventArrivedHandler e = null;
					try
					{
						e =(ProviderInstanceEventArrivedHandler)d;
						e(msg);
					}
					catch(System.Runtime.Remoting.RemotingException ex)
					{
						DBG.VERBOSE ("ProviderInstanceHUD::Sink_OnNotifyDestinationStatus - RemotingException occured, will remove Delegate");
						DBG.VERBOSE ( ex.ToString() );
						DBG.VERBOSE ( d.ToString() );
						this.OnNotifyDestinationStatus -= (ProviderInstanceEventArrivedHandler)d;
					}
					catch(Exception ex)
					{
						// A disposed subscriber is expected when a client goes away, so it is
						// logged as a warning only. It is still removed like any other failure.
						if (ex is ObjectDisposedException)
						{
							DBG.WARNING ("ProviderInstanceHUD::Sink_OnNotifyDestinationStatus - object disposed, will remove Delegate");
						}
						else
						{
							DBG.ERROR ("ProviderInstanceHUD::Sink_OnNotifyDestinationStatus - Exception occured, will remove Delegate");
							DBG.ERROR ( ex.ToString() );
							DBG.ERROR ( d.ToString() );
						}
						this.OnNotifyDestinationStatus -= (ProviderInstanceEventArrivedHandler)d;
					}			
				}	
			}		
		}

		private void Sink_OnProgress(Galvilix.Utility.ProgressEventArgs msg)
		{
			if (this.OnProgress != null)
			{
				foreach(Delegate d in OnProgress.GetInvocationList())
				{
					ProviderInstanceEventArrivedHandler e = null;
					try
					{
						e =(ProviderInstanceEventArrivedHandler)d;
						e(msg);
					}
					catch(System.Runtime.Remoting.RemotingException ex)
					{
						DBG.VERBOSE ("ProviderInstanceHUD::Sink_OnProgress - RemotingException occured, will remove Delegate");
						DBG.VERBOSE ( ex.ToString() );
						DBG.VERBOSE ( d.ToString() );
						this.OnProgress -= (ProviderInstanceEventArrivedHandler)d;
					}
					catch(Exception ex)
					{
						DBG.ERROR ("ProviderInstanceHUD::Sink_OnProgress - Exception occured, will remove Delegate");
						DBG.ERROR ( ex.ToString() );
						DBG.ERROR ( d.ToString() );
						this.OnProgress -= (ProviderInstanceEventArrivedHandler)d;
					}			
				}	
			}		
		}		
	}	
}

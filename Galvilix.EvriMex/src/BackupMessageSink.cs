using System;
using System.Configuration;
using System.Globalization;
using System.Security.Permissions;
using System.Threading;

using Galvilix.EvriMex.MessageQueue;
using Galvilix.EvriMex.Providers;
using Galvilix.EvriMex.Utility;
using Galvilix.Utility;

namespace Galvilix.EvriMex
{
	/// <summary>
	/// The worker of one plan. Its thread moves the changes queued for the plan from the
	/// pre-input queue to the input queue and hands them, one at a time, to the plan's provider:
	/// a backup provider backs the item up (or marks it deleted or renamed), a sync provider
	/// syncs it. A handled item goes to the output queue, a failed one to the retry queue and the
	/// plan's error table; the engine moves the retry queue back in every few minutes.
	/// </summary>
	[CLSCompliant(false),
	 PermissionSetAttribute(SecurityAction.LinkDemand, Name="FullTrust"),
	 PermissionSetAttribute(SecurityAction.InheritanceDemand, Name="FullTrust")]
	public class BackupMessageSink : IDisposable
	{
		/// <summary>
		/// How many handled items the output queue keeps for the activity log.
		/// </summary>
		private const int MaxOutputCount = 100;

		protected ProviderInstance mProviderInstance;
		protected IMessageQueue mInQ;
		protected IMessageQueue mOutQ;
		protected IMessageQueue mRetryQ;
		protected IMessageQueue mPreInQ;

		protected Thread mWorkerThread = null;
		/// <summary>
		/// True while an item is in the provider's hands.
		/// </summary>
		protected bool bRunning = false;
		protected int mProcessingCount = 0;
		protected int mSleepInterval = 1000;
		protected CultureInfo ci;

		private volatile bool mStopRequested = false;
		private volatile bool mProcessRetryQueue = false;
		private bool mDestinationAvailable = true;
		/// <summary>
		/// Something was backed up since the provider last kept its manifest in its store.
		/// </summary>
		private bool mBackedUp = false;
		private StatusCode mLastStatus = StatusCode.Idle;
		private bool IsDisposed = false;

		public event MessageSinkStatusChangedEventHandler OnStatusChanged;
		public event MessageSinkNotifyUserEventHandler OnNotifyUser;
		public event MessageSinkNotifyDestinationStatusEventHandler OnNotifyDestinationStatus;
		public event MessageSinkProgressEventHandler OnProgress;

		public BackupMessageSink(ProviderInstance instance, IMessageQueue inQueue, IMessageQueue outQueue, IMessageQueue errQueue, IMessageQueue preInQueue)
		{
			mProviderInstance = instance;
			mInQ = inQueue;
			mOutQ = outQueue;
			mRetryQ = errQueue;
			mPreInQ = preInQueue;

			string culture = ConfigurationManager.AppSettings["CurrentUICulture"];
			ci = (culture != null) ? new CultureInfo(culture) : Thread.CurrentThread.CurrentUICulture;
		}

		~BackupMessageSink()
		{
			Dispose(false);
		}

		/// <summary>
		/// Set by the engine when the failed items should be tried again; the worker moves them
		/// back to the input queue on its next pass.
		/// </summary>
		public bool ProcessRetryQueue
		{
			get { return mProcessRetryQueue; }
			set { mProcessRetryQueue = value; }
		}

		#region start and stop

		public void Start()
		{
			if (IsDisposed)
				throw new ObjectDisposedException("Object Disposed");

			lock (this)
			{
				if (mWorkerThread != null && mWorkerThread.IsAlive)
				{
					return;
				}
				mStopRequested = false;
				mWorkerThread = new Thread(new ThreadStart(DoWork));
				mWorkerThread.Name = "Message Sink " + mProviderInstance.Name;
				mWorkerThread.IsBackground = true;
				mWorkerThread.Start();
			}
			UpdateStatus();
		}

		/// <summary>
		/// Stops the worker after the item in hand. A waitTime of -1 waits as long as that takes;
		/// otherwise the worker is aborted once waitTime milliseconds have passed.
		/// </summary>
		public void Stop(int waitTime)
		{
			Thread worker;
			lock (this)
			{
				worker = mWorkerThread;
				mWorkerThread = null;
				mStopRequested = true;
			}
			if (worker != null && worker != Thread.CurrentThread)
			{
				if (!worker.Join(waitTime < 0 ? Timeout.Infinite : waitTime))
				{
					worker.Abort();
				}
			}
			UpdateStatus();
		}

		#endregion

		#region status

		/// <summary>
		/// The status of the plan from its provider, its queues and its worker.
		/// </summary>
		public virtual StatusCode CalculateStatus()
		{
			if (mProviderInstance.IsInitializing)
			{
				return StatusCode.Initializing;
			}
			if (mProviderInstance.IsRebuildingManifest())
			{
				return StatusCode.Rebuilding;
			}

			StatusCode status = StatusCode.Idle;
			if (mProviderInstance.HUD != null && mProviderInstance.HUD.IsPaused())
			{
				status = StatusCode.Suspended;
			}
			else if (mInQ.GetCount() > 0 || mPreInQ.GetCount() > 0 || mProviderInstance.NeedsVerification)
			{
				status = bRunning ? StatusCode.BusyPending : StatusCode.Pending;
			}
			else if (bRunning)
			{
				status = StatusCode.Running;
			}

			if (!mDestinationAvailable)
			{
				status |= StatusCode.Waiting;
			}
			if (mRetryQ.GetCount() > 0)
			{
				status |= StatusCode.Warning;
			}
			if (!mProviderInstance.Initialized ||
				(mProviderInstance.HUD != null && mProviderInstance.HUD.GetUserInterventionTaskCount() > 0))
			{
				status |= StatusCode.UserInterventionRequired;
			}
			return status;
		}

		/// <summary>
		/// Idle when the provider can take work now, otherwise the status that tells why not.
		/// </summary>
		protected StatusCode ProviderIsReadyToSyncProcess(bool connectIfNecessary)
		{
			IProvider provider = mProviderInstance.Provider;
			if (provider is ISyncProvider)
			{
				return ((ISyncProvider)provider).ReadyToSyncProcess(connectIfNecessary);
			}
			return provider.ReadyToProcess(connectIfNecessary) ? StatusCode.Idle : StatusCode.Waiting;
		}

		private void UpdateStatus()
		{
			StatusCode status;
			try
			{
				status = CalculateStatus();
			}
			catch (Exception e)
			{
				DBG.ERROR("BackupMessageSink::UpdateStatus() - " + e.ToString());
				return;
			}
			if (status != mLastStatus)
			{
				mLastStatus = status;
				if (OnStatusChanged != null)
				{
					OnStatusChanged(new MessageSinkStatusChangedEventArgs(status));
				}
			}
		}

		#endregion

		#region notifications

		/// <summary>
		/// Passes the progress of the engine's work on this plan (a verify, a scan) to the HUD.
		/// </summary>
		public void NotifyProgress(ProgressEventArgs args)
		{
			if (OnProgress != null)
			{
				OnProgress(args);
			}
		}

		protected void DoNotifyUser(NotifyUserEventArgs args)
		{
			if (OnNotifyUser != null)
			{
				OnNotifyUser(args);
			}
		}

		protected void DoNotifyDestinationStatus(NotifyDestinationStatusEventArgs args)
		{
			if (OnNotifyDestinationStatus != null)
			{
				OnNotifyDestinationStatus(args);
			}
		}

		private void SetDestinationAvailable(bool available)
		{
			if (available != mDestinationAvailable)
			{
				mDestinationAvailable = available;
				DoNotifyDestinationStatus(new NotifyDestinationStatusEventArgs(available
					? NotifyDestinationStatusEventArgs.State.Avail
					: NotifyDestinationStatusEventArgs.State.Unavail));
			}
		}

		#endregion

		#region worker

		private void DoWork()
		{
			Thread.CurrentThread.CurrentUICulture = ci;
			DBG.VERBOSE("BackupMessageSink::DoWork() - started for " + mProviderInstance.Name);

			while (!mStopRequested)
			{
				try
				{
					// What came in meanwhile joins once the items in hand are done.
					if (mInQ.GetCount() == 0)
					{
						MoveAll(mPreInQ, mInQ);
					}
					if (mProcessRetryQueue)
					{
						mProcessRetryQueue = false;
						MoveAll(mRetryQ, mInQ);
					}
					UpdateStatus();

					if (mInQ.GetCount() == 0)
					{
						// A pass is done: a backup provider keeps its manifest with its backup.
						if (mBackedUp && mProviderInstance.Provider is IBackupProvider)
						{
							mBackedUp = false;
							((IBackupProvider)mProviderInstance.Provider).PushManifestToDestination();
						}
						mPreInQ.GetWaitHandle().WaitOne(mSleepInterval, false);
						continue;
					}

					bool ready = mProviderInstance.Provider.ReadyToProcess(true);
					SetDestinationAvailable(ready);
					if (!ready)
					{
						Thread.Sleep(mSleepInterval);
						continue;
					}

					Message msg = mInQ.Dequeue();
					if (msg != null)
					{
						bRunning = true;
						mProcessingCount++;
						UpdateStatus();
						ProcessMessage(msg);
					}
				}
				catch (ThreadAbortException)
				{
					DBG.INFO("BackupMessageSink::DoWork() - aborted for " + mProviderInstance.Name);
					break;
				}
				catch (Exception e)
				{
					DBG.ERROR("BackupMessageSink::DoWork() - " + e.ToString());
					Thread.Sleep(mSleepInterval);
				}
				finally
				{
					bRunning = false;
					mProcessingCount = 0;
				}
			}
			UpdateStatus();
			DBG.VERBOSE("BackupMessageSink::DoWork() - stopped for " + mProviderInstance.Name);
		}

		private static string KeyFor(Message msg)
		{
			return string.Format("{0}:{1}", msg.Path, msg.Rule);
		}

		/// <summary>
		/// Moves the items that are in the queue now, unless a stop is asked for: a verify may go
		/// on adding to it the whole time.
		/// </summary>
		private void MoveAll(IMessageQueue from, IMessageQueue to)
		{
			for (int n = from.GetCount(); n > 0 && !mStopRequested; n--)
			{
				Message msg = from.Dequeue();
				if (msg == null)
				{
					break;
				}
				to.Enqueue(msg, KeyFor(msg));
			}
		}

		/// <summary>
		/// Hands one item to the provider and files it under the result.
		/// </summary>
		protected virtual void ProcessMessage(Message msg)
		{
			ResultCode result;
			Exception error = null;
			try
			{
				result = HandleMessage(msg);
			}
			catch (NotReadyException e)
			{
				// The destination went away under us: the item waits in the input queue.
				DBG.INFO("BackupMessageSink::ProcessMessage() - not ready for " + msg.Path + ": " + e.Message);
				mInQ.Enqueue(msg, KeyFor(msg));
				SetDestinationAvailable(false);
				return;
			}
			catch (Exception e)
			{
				DBG.ERROR("BackupMessageSink::ProcessMessage() - " + msg.Path + " - " + e.ToString());
				result = (e is OutOfSpaceException) ? ResultCode.OutOfSpaceError : ResultCode.GeneralError;
				error = e;
			}

			msg.Result = result;
			msg.LastUpdatedTime = DateTime.Now;
			if (result == ResultCode.Success || result == ResultCode.NothingToDo)
			{
				mBackedUp |= result == ResultCode.Success;
				mOutQ.Enqueue(msg, msg.MessageID.ToString());
				while (mOutQ.GetCount() > MaxOutputCount)
				{
					mOutQ.Dequeue();
				}
				mProviderInstance.ErrorDBRemove(msg.Path);
			}
			else
			{
				mRetryQ.Enqueue(msg, KeyFor(msg));
				mProviderInstance.ErrorDBAdd(msg.Path, (int)ErrorIDFor(result),
					error != null ? error : new ProviderException(result.ToString()));
			}
		}

		/// <summary>
		/// What the item asks of the provider: sync plans get each change and, for the
		/// engine's full-sync request, a full pass; backup plans back the item up, or mark it
		/// deleted or renamed.
		/// </summary>
		protected virtual ResultCode HandleMessage(Message msg)
		{
			IProvider provider = mProviderInstance.Provider;
			if (provider is ISyncProvider)
			{
				ISyncProvider syncProvider = (ISyncProvider)provider;
				if (msg.Type == Message.MessageTypes.Configured)
				{
					syncProvider.Sync(mProviderInstance.FullVerify);
					return ResultCode.Success;
				}
				return syncProvider.HandleChangeEvent(msg);
			}

			IBackupProvider backupProvider = provider as IBackupProvider;
			if (backupProvider == null)
			{
				return ResultCode.NothingToDo;
			}
			if (msg.Type == Message.MessageTypes.Deleted)
			{
				return backupProvider.MarkDeleted(msg.Path, true);
			}
			if (msg.Type == Message.MessageTypes.Renamed)
			{
				return backupProvider.Rename(msg.AdditionalInfo, msg.Path);
			}
			return backupProvider.Backup(msg);
		}

		private static ErrorDefinitions.FileErrorResultCode ErrorIDFor(ResultCode result)
		{
			switch (result)
			{
				case ResultCode.OutOfSpaceError:
				case ResultCode.OutOfDestinationSpaceError:
					return ErrorDefinitions.FileErrorResultCode.OutOfSpaceError;
				case ResultCode.ConfigurationError:
					return ErrorDefinitions.FileErrorResultCode.ConfigurationError;
				case ResultCode.RejectedError:
					return ErrorDefinitions.FileErrorResultCode.RejectedError;
				default:
					return ErrorDefinitions.FileErrorResultCode.UnknownError;
			}
		}

		#endregion

		#region IDisposable

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing)
		{
			if (!IsDisposed)
			{
				if (disposing)
				{
					Stop(mSleepInterval * 2);
				}
				IsDisposed = true;
			}
		}

		#endregion
	}
}

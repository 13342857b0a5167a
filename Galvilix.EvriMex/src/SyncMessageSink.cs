using System;
using System.IO.Compression;
using System.Threading;
using System.Security.Permissions;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Http;
using System.Runtime.Remoting.Lifetime;
using System.ServiceProcess;
using System.Windows.Forms;

using Galvilix.EvriMex.Providers;
using Galvilix.EvriMex.MessageQueue;
using Galvilix.EvriMex.Utility;

using Galvilix.Utility;
using Galvilix.Interop;

namespace Galvilix.EvriMex
{
	/// <summary>
	/// Worker thread to upload files to your destination.
	/// </summary>
	[CLSCompliant(false),
	 PermissionSetAttribute(SecurityAction.LinkDemand, Name="FullTrust"),
	 PermissionSetAttribute(SecurityAction.InheritanceDemand, Name="FullTrust")]
	public class SyncMessageSink : BackupMessageSink
	{
		public SyncMessageSink(ProviderInstance instance, IMessageQueue inQueue, IMessageQueue outQueue, IMessageQueue errQueue, IMessageQueue preInQueue) :
			base(instance, inQueue, outQueue, errQueue, preInQueue)
		{
			// This sets the UI culture of the thread running the constructor, not of any thread
			// started later.
			System.Threading.Thread.CurrentThread.CurrentUICulture = ci;

			mSleepInterval	= ConfigManager.Instance.GetSettingInt(ConfigManager.ConfigFile.ProviderService,	// [ticket=1279]
																  "BackupController", "SleepInterval", 1000);
		}

		#region IDisposable Members
		/// <summary>
		/// Passing false lets Dispose tell that it is running from the finalizer.
		/// </summary>
		~SyncMessageSink()
		{
			Dispose(false);
		}
		#endregion

		#region overidden protected functions
		/// <summary>
		/// Gets the status of running back ups and the contents of the queue.
		/// </summary>
		/// <returns>The combined status of this sink.</returns>
		public override StatusCode CalculateStatus()
		{
			#region if initializing
			// Initializing and Rebuilding return early and outrank every flag set below, including
			// UserInterventionRequired.
			if (mProviderInstance.IsInitializing)
			{
				return StatusCode.Initializing; 
			} 
			#endregion

			#region if rebuilding
			if (mProviderInstance.IsRebuildingManifest())
			{
				return StatusCode.Rebuilding; 
			} 
			#endregion
			
			StatusCode status = (StatusCode.Idle);

			if (bRunning)
			{
				status = StatusCode.Processing;
			}

			int count = mInQ.GetCount();

			if (StatusCode.Stopped != status)
			{
				// Pending or BusyPending replaces Processing, and verification still owed counts
				// as pending work even when the queue is empty.
				if (count > 0 || this.mProviderInstance.NeedsVerification)
				{
					// Show PENDING if there is something waiting in the queue
					if (mProcessingCount > 0)
					{
						status = StatusCode.BusyPending;
					}
					else
					{
						status = StatusCode.Pending;
					}
				}
			
				#region if configuration not idle

				StatusCode configStatus = ProviderIsReadyToSyncProcess(false);
				// Configuration status is merged only when the base part is Pending, BusyPending
				// or Processing, so an idle sink with nothing queued still reports plain Idle.
				if (configStatus != StatusCode.Idle)
				{
					// Don't bother to add the Idle status in
					if ((status & StatusCode.BaseStatus) != StatusCode.Idle)
					{
						status |= configStatus;
					}
				}

				#endregion
			
				// Only a worker thread that exists and is no longer alive is flagged; a null
				// thread adds nothing.
				if (mWorkerThread != null && !mWorkerThread.IsAlive)
				{
					status |= StatusCode.UserInterventionRequired;
				}

				#region if retryQ > 0
			
				if (mRetryQ.GetCount() > 0)
				{
					status |= StatusCode.Warning;
				}
			
				#endregion
			}
			else
			{
				// Tell 'em we're stopped, so they can clean up. [Ticket #1557]
				this.DoNotifyDestinationStatus
					(new NotifyDestinationStatusEventArgs(NotifyDestinationStatusEventArgs.State.Unavail));
			}
			
			// These two checks sit outside the branch above, so they run whenever the method gets
			// this far.
			if (! base.mProviderInstance.Initialized)
			{	// Needs to be corrected [ticket #1151]
				status |= StatusCode.UserInterventionRequired;			
			}

			if (this.mProviderInstance.HUD.GetUserInterventionTaskCount() > 0)
			{	// Bubble it up so we get an icon. [ticket #1269 / #1151]
				status |= StatusCode.UserInterventionRequired;
			}

			return status;
		}
		#endregion
	}
}

/*
 * Implements the engine interface without doing real engine work. It starts with four generated
 * message sink controllers and accepts every engine command as a no-op. A timer drives a status
 * cycle so that listeners receive status events. Every 2 s the timer moves the status one step and
 * raises the status event through the base class. Pause and Resume stop and restart that timer
 * around the base behaviour, which pauses or resumes all controllers in the table.
 */
using System;
using System.Collections;
using System.Security.Permissions;
using System.Threading;
using System.Timers;


using Galvilix.EvriMex.Utility;
using Galvilix.EvriMex.MessageQueue;
using Galvilix.Interop;
using Galvilix.Utility;

namespace Galvilix.EvriMex
{
	/// <summary>
	/// A dummy implementation of EngineController.
	/// </summary>
	[PermissionSet(SecurityAction.LinkDemand, Name = "FullTrust"),
	PermissionSet(SecurityAction.InheritanceDemand, Name = "FullTrust"),
	CLSCompliant(false)]
	public class DummyEngineController : BaseEngineController, IEngineController
	{
		#region Status change test.

		/// <summary>
		/// Fires every 2000 ms; built by the field initializer, so it exists before the constructor
		/// hooks its handler and starts it.
		/// </summary>
		private System.Timers.Timer mUpdater = new System.Timers.Timer(2000);

		#endregion // Status change test.
		
		#region Constructors and CreateMessageSinks().
		/// <summary>
		/// Constructor.
		/// </summary>
		public DummyEngineController()
		{
			// for debugging to see other's notification.
			mUpdater.Elapsed += new ElapsedEventHandler(mUpdater_Elapsed);
			// AutoReset keeps the timer firing on every interval instead of once; its ticks run on
			// a thread-pool thread, not on the caller's thread.
			mUpdater.AutoReset = true;
			mUpdater.Start();

			// Create a dummy list of message sinks.
			CreateMessageSinks();
		}

		/// <summary>
		/// Create a list of dummy controllers
		/// </summary>
		private void CreateMessageSinks()
		{
			// Four controllers are put straight into the table without going through
			// AddMessageSink, so no added event fires for them.
			for(int i=0; i<4; i++)
			{
				DummyMessageSinkController controller = new DummyMessageSinkController();
				// Assignment through the indexer overwrites, so two controllers reporting the same
				// id would leave fewer than four entries.
				mMessageSinkControllers[controller.GetMessageSinkId()] = controller;
			}
		}
		#endregion // Constructors.
		
		#region Controller methods.

		/// <summary>
		/// Pause current engine's operations for a duration of time.
		/// </summary>
		/// <param name="messageSinkId">Message Sink Id.</param>
		/// <param name="waitTime">Pause time in milliseconds.</param>
		public virtual void Pause(Guid messageSinkId, /* in milliseconds */ int waitTime)
		{
		}

		/// <summary>
		/// Pause all engine's operations.
		/// </summary>
		public override void Pause()
		{
			// stop update
			mUpdater.Stop();

			// chain call
			base.Pause ();
		}

		/// <summary>
		/// Resume current engine's operations.
		/// </summary>
		public virtual void Resume(Guid messageSinkId)
		{
		}
		
		/// <summary>
		/// Resume all engine's operations.
		/// </summary>
		public override void Resume()
		{
			// start update
			mUpdater.Start();

			// chain call
			base.Resume ();
		}

		#endregion // Controller methods.

		#region Engine Control methods.

		/// <summary>
		/// Get the source queue.
		/// </summary>
		/// <returns>Returned source queue.</returns>
		public IMessageQueue GetSourceQueue()
		{
			// Always returns null; no queue is offered.
			return null;
		}

		/// <summary>
		/// Config message sink.
		/// </summary>
		/// <param name="messageSinkId">Message Sink Id.</param>
		public void ConfigMessageSink(Guid messageSinkId)
		{
			// create a dummy message sink for testing.
			if (mMessageSinkControllers[messageSinkId] == null)
			{
				// A controller is created only when the id is not yet in the table, and an
				// existing one is kept; unlike AddMessageSink, no added event is raised.
				DummyMessageSinkController controller = new DummyMessageSinkController(messageSinkId);
				mMessageSinkControllers[messageSinkId] = controller;
			}
		}

		/// <summary>
		/// Verify a directory (folder).
		/// </summary>
		/// <param name="path">Directory (folder) path.</param>
		/// <param name="subFolders">true: Include the subfolders when verifying changes.</param>
		public void VerifyDirectory(String path, Boolean subFolders)
		{
			// Returns at once without reading path or subFolders, like the other engine-control
			// methods below.
			return ;
		}

		/// <summary>
		/// Verify a Message Sink (provider instance).
		/// </summary>
		/// <param name="messageSinkId">Message Sink Id.</param>
		/// <param name="bFullVerify">Do full verify if set to true, otherwise do Fast Verify.</param>
		public void VerifyMessageSink(Guid messageSinkId, Boolean bFullVerify)
		{
			// nothing to do...
			return ;
		}

		/// <summary>
		/// Verify all Message Sink (provider instance).
		/// </summary>
		public void VerifyAllMessageSinks()
		{
			// nothing to do...
			return ;
		}

		/// <summary>
		/// Stop a verification in progress somewhere in the system.
		/// </summary>
		public void PostponeVerify()
		{
			// nothing to do...
			return ;
		}

		/// <summary>
		/// Cancel a verify associated with the provider instance id.
		/// </summary>
		/// <param name="providerId">Provider instance ID.</param>
		public void CancelProviderVerify(Guid providerId)
		{
			// nothing to do...
			return ;
		}

		/// <summary>
		/// Handle device event.
		/// </summary>
		/// <param name="args">Device event args.</param>
		public void HandleDeviceEvent(DeviceEventArgs args)
		{
			// nothing to do...
			return ;
		}

		/// <summary>
		/// Used to enable or disable a provider instance watcher.
		/// </summary>
		/// <param name="providerInstanceId">Provider Instance ID.</param>
		/// <param name="bEnable">enable or disable</param>
		public void EnableWatcher(Guid providerInstanceId, Boolean bEnable)
		{
			// nothing to do...
			return ;
		}

		/// <summary>
		/// Stop an update timer in progress somewhere in the system.  The earliest (oldest) 
		/// update associated with  the specified provider instance is canceled.
		/// </summary>
		public void StopUpdateTimer()
		{
			// nothing to do...
			return ;
		}

		/// <summary>
		/// Is used to queue a backup request to perform a backup on the specific instance. 
		/// It immediately returns since the work is done on a different thread.
		/// </summary>
		/// <param name="providerInstanceId">Provider Instance ID.</param>
		/// <param name="messages">ArrayList of SrcQueue structure.</param>
		public void DragAndDrop(Guid providerInstanceId, ArrayList messages)
		{
			// Returns without queuing anything; providerInstanceId and messages are not read.
			return;
		}

		#endregion // Engine Control methods.

		#region Status change test.

		private void mUpdater_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
		{
			// Cycle Stopped → Running → Idle → Stopped, one step per tick; starting at Stopped,
			// the status is Running after 2 s, Idle after 4 s and Stopped again after 6 s.
			// Suspended has no case, so a tick leaves it unchanged.
			switch(mStatus)
			{
				case StatusCode.Stopped:
					mStatus = StatusCode.Running;
					break;
				case StatusCode.Running:
					mStatus = StatusCode.Idle;
					break;
				case StatusCode.Idle:
					mStatus = StatusCode.Stopped;
					break;
			}

			// Raised on every tick, even when the switch left the status unchanged.
			DoNotifyStatusChanged();
		}
		#endregion // Status change test.
	}
}

/*
 * Presents an engine controller running in another process as if it were local: each operation is
 * forwarded over .NET Remoting to an EngineController proxy obtained from a URL, and remote
 * failures become a local Stopped status plus a ServiceNotRespondingException. The constructor
 * attaches to the URL, makes a first initialization attempt and starts a one-shot timer that keeps
 * polling the remote status. Initialization runs lazily through EnsureRemoteEngineInitialized
 * whenever mRemoteEngineInitialized is false. It subscribes to the remote add and delete events
 * and mirrors the remote provider instances as ProxyMessageSinkController entries in the inherited
 * mMessageSinkControllers table. Caller threads, the timer thread and remote event callbacks all
 * share the status, the flag and that table.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Security.Permissions;
using System.Diagnostics;
using System.Threading;
using System.Timers;
using Galvilix.Utility;
using Galvilix.EvriMex;
using Galvilix.EvriMex.MessageQueue;
using Galvilix.EvriMex.Providers;
using Galvilix.EvriMex.Utility;
using Galvilix.Interop;

namespace Galvilix.EvriMex
{
	#region class ProxyEngineController
	/// <summary>
	/// The LinkDemand requires each direct caller, and the InheritanceDemand each derived class, to
	/// hold FullTrust under code access security before binding to this type.
	/// </summary>
	[CLSCompliant(false)]
	[PermissionSet(SecurityAction.LinkDemand, Name="FullTrust")]
	[PermissionSet(SecurityAction.InheritanceDemand, Name="FullTrust")]
	public class ProxyEngineController : BaseEngineController, IEngineController, IDisposable
	{
		#region Fields

		/// <summary>
		/// Set by Dispose(bool). Public entry points check it before doing anything, and the timer
		/// handler stops re-arming itself once it is set.
		/// </summary>
		private bool IsDisposed;
		/// <summary>
		/// Transparent remoting proxy created in AttachToRemoteController. It stays null if
		/// Activator.GetObject threw, in which case the first GetStatus in
		/// InitializeRemoteEngineController fails and the flag stays false.
		/// </summary>
		private EngineController mRemoteEngineController;
		/// <summary>
		/// True only after the service reported a non-Stopped status, its add and delete events
		/// were subscribed and the local sink table was synced. Remoting and socket failures clear
		/// it, so the next guarded call or successful timer tick runs initialization again.
		/// </summary>
		private bool mRemoteEngineInitialized;

		private EngineControllerStatusChangedHandler mStatusChangedDelegate;
		/// <summary>
		/// Kept in fields so Dispose can unsubscribe the same delegate instances that
		/// InitializeRemoteEngineController added to the remote events.
		/// </summary>
		private MessageSinksChangedHandler mInstanceAddedDelegate;
		private MessageSinksChangedHandler mInstanceDeletedDelegate;

		/// <summary>
		/// Polling timer. AutoReset is turned off in the constructor and the handler re-arms it, so
		/// ticks never overlap even when a remote call takes longer than the interval.
		/// </summary>
		private System.Timers.Timer mUpdateTimer = new System.Timers.Timer();

		#endregion

        /// <summary>
        /// Hidden so an instance cannot be created without a remote URL.
        /// </summary>
        private ProxyEngineController()
        {}
		#region Constructors

		public ProxyEngineController(string controllerURL)
		{
			// Only null is refused here. Any failure inside AttachToRemoteController is only
			// logged, so construction still completes and later guarded calls report the service
			// as not responding.
			if (controllerURL == null)
			{
				throw new GalvilixException ("No remote controller specified to ProxyEngineController");
			}
			// The delegates must exist before the first initialization, because
			// InitializeRemoteEngineController subscribes them to the remote events.
			mStatusChangedDelegate = new EngineControllerStatusChangedHandler( mRemoteEngineController_OnStatusChanged);
			mInstanceAddedDelegate = new MessageSinksChangedHandler( mRemoteEngineController_OnMessageSinkAdded);
			mInstanceDeletedDelegate = new MessageSinksChangedHandler( mRemoteEngineController_OnMessageSinkDeleted);
			
			AttachToRemoteController(controllerURL);
			// The result is ignored: a failed first attempt is not an error, and the timer keeps
			// retrying.
			EnsureRemoteEngineInitialized();

			// With AutoReset off and a 1000 ms interval, re-arming at the end of each
			// mUpdateTimer_Elapsed gives one poll per second plus however long the poll itself
			// takes.
			mUpdateTimer.AutoReset = false;
			mUpdateTimer.Interval = 1000;
			mUpdateTimer.Elapsed += new System.Timers.ElapsedEventHandler(mUpdateTimer_Elapsed);

			mUpdateTimer.Start();
		}

		#endregion

		#region Method Virtualization

		/// <summary>
		/// Forwards to the remote controller after two guards. Disposal throws
		/// ObjectDisposedException, and a cached Stopped status or a failed lazy initialization
		/// throws ServiceNotRespondingException without a remote call. Each guarded public wrapper
		/// below follows this same shape.
		/// </summary>
		public virtual void Pause(Guid messageSinkID, int waitTime)
		{
			if (IsDisposed)
			{
				throw new ObjectDisposedException("ProxyEngineController Disposed");
			}

			if (mStatus==StatusCode.Stopped || !EnsureRemoteEngineInitialized()) // no real need for this init
				throw new ServiceNotRespondingException("Engine Controller is stopped"); 

			try 
			{
				// A RemotingException or SocketException here means the service is unreachable.
				// The flag is cleared to force a full re-initialization (resubscribe and resync)
				// on the next call, status drops to Stopped, and the original exception is wrapped
				// for the caller.
				mRemoteEngineController.Pause(messageSinkID, waitTime);
			}
			catch(System.Runtime.Remoting.RemotingException e)
			{
				DBG.VERBOSE("ProxyEngineController::Pause(Guid, int) - Gartelix Service is not running (Remoting)");
				DBG.VERBOSE(e.ToString());
				mRemoteEngineInitialized = false;
				ChangeStatus(StatusCode.Stopped);
				throw new ServiceNotRespondingException("Engine Controller is stopped", e); // should be OK because we're already stopped, but you never know...
			}
			catch(System.Net.Sockets.SocketException e)
			{
				mRemoteEngineInitialized = false;
				DBG.VERBOSE("MProxyEngineController::Pause(Guid, int) - emeo Service is not running (Socket)");
				DBG.VERBOSE(e.ToString());
				ChangeStatus(StatusCode.Stopped);
				throw new ServiceNotRespondingException("Engine Controller is stopped", e); 
			}
			catch(Exception e)
			{
				// Any other exception also sets Stopped but leaves mRemoteEngineInitialized as it
				// is. The assert reports when the flag is still true at this point.
				Trace.Assert(!mRemoteEngineInitialized);
				DBG.VERBOSE("ProxyEngineController::Pause(Guidid, int) - Gartelix Service is not running (Pipe)");
				DBG.VERBOSE(e.ToString());
				ChangeStatus(StatusCode.Stopped);
				throw new ServiceNotRespondingException("Engine Controller is stopped", e); 
			}			
		}
		
		/// <summary>
		/// Same guard, forward and translate pattern as Pause(Guid, int), applied to the whole
		/// remote engine rather than to one sink.
		/// </summary>
		public override void Pause()
		{
			if (IsDisposed)
			{
				throw new ObjectDisposedException("ProxyEngineController Disposed");
			}

			// Because the cached status is checked first, this throws at once while it is Stopped,
			// even if the service has just come back and the next timer tick has not yet noticed.
			if (mStatus==StatusCode.Stopped || !EnsureRemoteEngineInitialized()) // no real need for this init
				throw new ServiceNotRespondingException("Engine Controller is stopped"); 

			try 
			{
				mRemoteEngineController.Pause();
			}
			catch(System.Runtime.Remoting.RemotingException e)
			{
				DBG.VERBOSE("ProxyEngineController::Pause() - Gartelix Service is not running (Remoting)");
				DBG.VERBOSE(e.ToString());
				mRemoteEngineInitialized = false;
				ChangeStatus(StatusCode.Stopped);
				throw new ServiceNotRespondingException("Engine Controller is stopped", e); // should be OK because we're already stopped, but you never know...
			}
			catch(System.Net.Sockets.SocketException e)
			{
				mRemoteEngineInitialized = false;
				DBG.VERBOSE("ProxyEngineController::Pause() - Gartelix Service is not running (Socket)");
				DBG.VERBOSE(e.ToString());
				ChangeStatus(StatusCode.Stopped);
				throw new ServiceNotRespondingException("Engine Controller is stopped", e); 
			}
			catch(Exception e)
			{
				Trace.Assert(!mRemoteEngineInitialized);
				DBG.VERBOSE("ProxyEngineController::Pause() - Gartelix Service is not running (Pipe)");
				DBG.VERBOSE(e.ToString());
				ChangeStatus(StatusCode.Stopped);
				throw new ServiceNotRespondingException("Engine Controller is stopped", e); 
			}
		}

		/// <summary>
		/// Sink-level counterpart of Resume(). The id is passed through unchecked, so an unknown id
		/// is left for the remote side to handle.
		/// </summary>
		public virtual void Resume(Guid messageSinkID)
		{
			if (IsDisposed)
			{
				throw new ObjectDisposedException("ProxyEngineController Disposed");
			}

			if (mStatus==StatusCode.Stopped || !EnsureRemoteEngineInitialized()) // no real need for this init
				throw new ServiceNotRespondingException("Engine Controller is stopped"); 

			try 
			{
				mRemoteEngineController.Resume(messageSinkID);
			}
			catch(System.Runtime.Remoting.RemotingException e)
			{
				DBG.VERBOSE("ProxyEngineController::Resume(Guid) - Gartelix Service is not running (Remoting)");
				DBG.VERBOSE(e.ToString());
				mRemoteEngineInitialized = false;
				ChangeStatus(StatusCode.Stopped);
				throw new ServiceNotRespondingException("Engine Controller is stopped", e); // should be OK because we're already stopped, but you never know...
			}
			catch(System.Net.Sockets.SocketException e)
			{
				mRemoteEngineInitialized = false;
				DBG.VERBOSE("ProxyEngineController::Resume(Guid) - Gartelix Service is not running (Socket)");
				DBG.VERBOSE(e.ToString());
				ChangeStatus(StatusCode.Stopped);
				throw new ServiceNotRespondingException("Engine Controller is stopped", e); 
			}
			catch(Exception e)
			{
				Trace.Assert(!mRemoteEngineInitialized);
				DBG.VERBOSE("ProxyEngineController::Resume(Guid) - Gartelix Service is not running (Pipe)");
				DBG.VERBOSE(e.ToString());
				ChangeStatus(StatusCode.Stopped);
				throw new ServiceNotRespondingException("Engine Controller is stopped", e); 
			}			
		}
		
		/// <summary>
		/// On any remote failure the local status becomes Stopped before
		/// ServiceNotRespondingException is thrown, so the status change is raised before the
		/// caller sees the exception.
		/// </summary>
		public override void Resume()
		{
			if (IsDisposed)
			{
				throw new ObjectDisposedException("ProxyEngineController Disposed");
			}

			if (mStatus==StatusCode.Stopped || !EnsureRemoteEngineInitialized()) // no real need for this init
				throw new ServiceNotRespondingException("Engine Controller is stopped"); 

			try 
			{
				mRemoteEngineController.Resume();
			}
			catch(System.Runtime.Remoting.RemotingException e)
			{
				DBG.VERBOSE("ProxyEngineController::Resume() - Gartelix Service is not running (Remoting)");
				DBG.VERBOSE(e.ToString());
				mRemoteEngineInitialized = false;
				ChangeStatus(StatusCode.Stopped);
				throw new ServiceNotRespondingException("Engine Controller is stopped", e); // should be OK because we're already stopped, but you never know...
			}
			catch(System.Net.Sockets.SocketException e)
			{
				mRemoteEngineInitialized = false;
				DBG.VERBOSE("ProxyEngineController::Resume() - Gartelix Service is not running (Socket)");
				DBG.VERBOSE(e.ToString());
				ChangeStatus(StatusCode.Stopped);
				throw new ServiceNotRespondingException("Engine Controller is stopped", e); 
			}
			catch(Exception e)
			{
				Trace.Assert(!mRemoteEngineInitialized);
				DBG.VERBOSE("ProxyEngineController::Resume() - Gartelix Service is not running (Pipe)");
				DBG.VERBOSE(e.ToString());
				ChangeStatus(StatusCode.Stopped);
				throw new ServiceNotRespondingException("Engine Controller is stopped", e); 
			}
		}
		
		public IMessageQueue GetSourceQueue()
		{
			if (IsDisposed)
			{
				throw new ObjectDisposedException("ProxyEngineController Disposed");
			}

			if (mStatus==StatusCode.Stopped || !EnsureRemoteEngineInitialized()) // no real need for this init
				throw new ServiceNotRespondingException("Engine Controller is stopped"); 

			try 
			{
				// The queue is returned exactly as the remote call produced it; no local wrapping
				// is applied.
				return mRemoteEngineController.GetSourceQueue();
			}
			catch(System.Runtime.Remoting.RemotingException e)
			{
				DBG.VERBOSE("ProxyEngineController::GetSourceQueue() - Gartelix Service is not running (Remoting)");
				DBG.VERBOSE(e.ToString());
				mRemoteEngineInitialized = false;
				ChangeStatus(StatusCode.Stopped);
				throw new ServiceNotRespondingException("Engine Controller is stopped", e); // should be OK because we're already stopped, but you never know...
			}
			catch(System.Net.Sockets.SocketException e)
			{
				mRemoteEngineInitialized = false;
				DBG.VERBOSE("ProxyEngineController::GetSourceQueue() - Gartelix Service is not running (Socket)");
				DBG.VERBOSE(e.ToString());
				ChangeStatus(StatusCode.Stopped);
				throw new ServiceNotRespondingException("Engine Controller is stopped", e); 
			}
			catch(Exception e)
			{
				Trace.Assert(!mRemoteEngineInitialized);
				DBG.VERBOSE("ProxyEngineController::GetSourceQueue() - Gartelix Service is not running (Pipe)");
				DBG.VERBOSE(e.ToString());
				ChangeStatus(StatusCode.Stopped);
				throw new ServiceNotRespondingException("Engine Controller is stopped", e); 
			}	
		}


		/// <summary>
		/// Removes a mirrored sink locally and then tells the service that this provider instance
		/// changed. An id with no local controller is a silent no-op, and no remote call is made.
		/// The remote delete event handler also routes through here, so it is subject to the same
		/// disposed and Stopped guards.
		/// </summary>
		public override void DeleteMessageSink(Guid messageSinkId)
		{
			if (IsDisposed)
			{
				throw new ObjectDisposedException("ProxyEngineController Disposed");
			}

			if (mStatus==StatusCode.Stopped || !EnsureRemoteEngineInitialized()) // no real need for this init
				throw new ServiceNotRespondingException("Engine Controller is stopped"); 

			try
			{
				if (mMessageSinkControllers[messageSinkId] != null)
				{
					// Local removal happens before the remote notification. If that notification
					// fails, the sink is already gone locally, and the status drops to Stopped.
					base.DeleteMessageSink(messageSinkId);
					mRemoteEngineController.ProviderInstanceChanged(messageSinkId, true);
				}
			}
			catch(System.Runtime.Remoting.RemotingException e)
			{
				DBG.VERBOSE("ProxyEngineController::DeleteMessageSink() - Gartelix Service is not running (Remoting)");
				DBG.VERBOSE(e.ToString());
				mRemoteEngineInitialized = false;
				ChangeStatus(StatusCode.Stopped);
				throw new ServiceNotRespondingException("Engine Controller is stopped", e); // should be OK because we're already stopped, but you never know...
			}
			catch(System.Net.Sockets.SocketException e)
			{
				DBG.VERBOSE("ProxyEngineController::DeleteMessageSink() - Gartelix Service is not running (Socket)");
				DBG.VERBOSE(e.ToString());
				mRemoteEngineInitialized = false;
				ChangeStatus(StatusCode.Stopped);
				throw new ServiceNotRespondingException("Engine Controller is stopped", e); 
			}
			catch(Exception e)
			{
				Trace.Assert(!mRemoteEngineInitialized);
				DBG.VERBOSE("ProxyEngineController::DeleteMessageSink() - Gartelix Service is not running (Pipe)");
				DBG.VERBOSE(e.ToString());
				ChangeStatus(StatusCode.Stopped);
				throw new ServiceNotRespondingException("Engine Controller is stopped", e); 
			}
			
		}

		/// <summary>
		/// Leaves the local sink table untouched and only reports the instance as changed to the
		/// service. This is the same remote call DeleteMessageSink makes after its local removal.
		/// Unlike the other guards, it reads the status through GetStatus() rather than through the
		/// mStatus field.
		/// </summary>
		public void ConfigMessageSink(Guid messageSinkId)
		{
			// Logged before the disposed check, so calls on a disposed instance are logged as
			// well.
			DBG.INFO("ProxyEngineController::ConfigMessageSink called for plan " + messageSinkId.ToString() );
			if (IsDisposed)
			{
				throw new ObjectDisposedException("ProxyEngineController Disposed");
			}

			if (GetStatus()==StatusCode.Stopped || !EnsureRemoteEngineInitialized()) // no real need for this init
				throw new ServiceNotRespondingException("Engine Controller is stopped"); 

			try
			{
				mRemoteEngineController.ProviderInstanceChanged(messageSinkId, true);
			}
			catch(System.Runtime.Remoting.RemotingException e)
			{
				DBG.VERBOSE("ProxyEngineController::ConfigMessageSink() - Gartelix Service is not running (Remoting)");
				DBG.VERBOSE(e.ToString());
				mRemoteEngineInitialized = false;
				ChangeStatus(StatusCode.Stopped);
				throw new ServiceNotRespondingException("Engine Controller is stopped", e); // should be OK because we're already stopped, but you never know...
			}
			catch(System.Net.Sockets.SocketException e)
			{
				DBG.VERBOSE("ProxyEngineController::ConfigMessageSink() - Gartelix Service is not running (Socket)");
				DBG.VERBOSE(e.ToString());
				mRemoteEngineInitialized = false;
				ChangeStatus(StatusCode.Stopped);
				throw new ServiceNotRespondingException("Engine Controller is stopped", e); 
			}
			catch(Exception e)
			{
				Trace.Assert(!mRemoteEngineInitialized);
				DBG.VERBOSE("ProxyEngineController::ConfigMessageSink() - Gartelix Service is not running (Pipe)");
				DBG.VERBOSE(e.ToString());
				ChangeStatus(StatusCode.Stopped);
				throw new ServiceNotRespondingException("Engine Controller is stopped", e); 
			}
			
		}

		/// <summary>
		/// Path and subFolders are forwarded unchanged; only the guards and the failure translation
		/// are added locally.
		/// </summary>
		public void VerifyDirectory(string path, bool subFolders)
		{
			if (IsDisposed)
			{
				throw new ObjectDisposedException("ProxyEngineController Disposed");
			}

			if (mStatus==StatusCode.Stopped || !EnsureRemoteEngineInitialized()) // no real need for this init
				throw new ServiceNotRespondingException("Engine Controller is stopped"); 

			try
			{
				mRemoteEngineController.VerifyDirectory(path, subFolders);
			}
			catch(System.Runtime.Remoting.RemotingException e)
			{
				DBG.VERBOSE("ProxyEngineController::VerifyDirectory() - Gartelix Service is not running (Remoting)");
				DBG.VERBOSE(e.ToString());
				mRemoteEngineInitialized = false;
				ChangeStatus(StatusCode.Stopped);
				throw new ServiceNotRespondingException("Engine Controller is stopped", e); // should be OK because we're already stopped, but you never know...
			}
			catch(System.Net.Sockets.SocketException e)
			{
				DBG.VERBOSE("ProxyEngineController::VerifyDirectory() - Gartelix Service is not running (Socket)");
				DBG.VERBOSE(e.ToString());
				mRemoteEngineInitialized = false;
				ChangeStatus(StatusCode.Stopped);
				throw new ServiceNotRespondingException("Engine Controller is stopped", e); 
			}
			catch(Exception e)
            {
                Trace.Assert(!mRemoteEngineInitialized);
				DBG.VERBOSE("ProxyEngineController::VerifyDirectory() - Gartelix Service is not running (Pipe)");
				DBG.VERBOSE(e.ToString());
				ChangeStatus(StatusCode.Stopped);
				throw new ServiceNotRespondingException("Engine Controller is stopped", e); 
			}
		}

		/// <summary>
		/// bFullVerify is passed through as given, and the choice between full and partial
		/// verification is made remotely.
		/// </summary>
		public void VerifyMessageSink(Guid providerInstanceId, bool bFullVerify)
		{
			if (IsDisposed)
			{
				throw new ObjectDisposedException("ProxyEngineController Disposed");
			}

			if (mStatus==StatusCode.Stopped || !EnsureRemoteEngineInitialized()) // no real need for this init
				throw new ServiceNotRespondingException("Engine Controller is stopped"); 

			try
			{
				mRemoteEngineController.VerifyMessageSink(providerInstanceId, bFullVerify);
			}
			catch(System.Runtime.Remoting.RemotingException e)
			{
				DBG.VERBOSE("ProxyEngineController::VerifyMessageSink() - Gartelix Service is not running (Remoting)");
				DBG.VERBOSE(e.ToString());
				mRemoteEngineInitialized = false;
				ChangeStatus(StatusCode.Stopped);
				throw new ServiceNotRespondingException("Engine Controller is stopped", e); // should be OK because we're already stopped, but you never know...
			}
			catch(System.Net.Sockets.SocketException e)
			{
				DBG.VERBOSE("ProxyEngineController::VerifyMessageSink() - Gartelix Service is not running (Socket)");
				DBG.VERBOSE(e.ToString());
				mRemoteEngineInitialized = false;
				ChangeStatus(StatusCode.Stopped);
				throw new ServiceNotRespondingException("Engine Controller is stopped", e); 
			}
			catch(Exception e)
			{
				Trace.Assert(!mRemoteEngineInitialized);
				DBG.VERBOSE("ProxyEngineController::VerifyMessageSink() - Gartelix Service is not running (Pipe)");
				DBG.VERBOSE(e.ToString());
				ChangeStatus(StatusCode.Stopped);
				throw new ServiceNotRespondingException("Engine Controller is stopped", e); 
			}
		}

		/// <summary>
		/// The remote call is synchronous, so the calling thread waits for the whole verification
		/// request to return.
		/// </summary>
		public void VerifyAllMessageSinks()
		{
			if (IsDisposed)
			{
				throw new ObjectDisposedException("ProxyEngineController Disposed");
			}

			if (mStatus==StatusCode.Stopped || !EnsureRemoteEngineInitialized()) // no real need for this init
				throw new ServiceNotRespondingException("Engine Controller is stopped"); 

			try
			{
				mRemoteEngineController.VerifyAllMessageSinks();
			}
			catch(System.Runtime.Remoting.RemotingException e)
			{ 
                DBG.VERBOSE("ProxyEngineController::VerifyAllMessageSinks() - Gartelix Service is not running (Remoting)");
				DBG.VERBOSE(e.ToString());
				mRemoteEngineInitialized = false;
				ChangeStatus(StatusCode.Stopped);
				throw new ServiceNotRespondingException("Engine Controller is stopped", e); // should be OK because we're already stopped, but you never know...
			}
			catch(System.Net.Sockets.SocketException e)
			{
				DBG.VERBOSE("ProxyEngineController::VerifyAllMessageSinks() - Gartelix Service is not running (Socket)");
				DBG.VERBOSE(e.ToString());
				mRemoteEngineInitialized = false;
				ChangeStatus(StatusCode.Stopped);
				throw new ServiceNotRespondingException("Engine Controller is stopped", e); 
			}
			catch(Exception e)
			{
                Trace.Assert(!mRemoteEngineInitialized);
				DBG.VERBOSE("ProxyEngineController::VerifyAllMessageSinks() - Gartelix Service is not running (Pipe)");
				DBG.VERBOSE(e.ToString());
				ChangeStatus(StatusCode.Stopped);
				throw new ServiceNotRespondingException("Engine Controller is stopped", e); 
			}
		}

		/// <summary>
		/// Zero-argument forwarder that behaves like the others: a cached Stopped status rejects
		/// the call before any network traffic.
		/// </summary>
		public void PostponeVerify()
		{
			if (IsDisposed)
			{
				throw new ObjectDisposedException("ProxyEngineController Disposed");
			}

			if (mStatus==StatusCode.Stopped || !EnsureRemoteEngineInitialized()) // no real need for this init
				throw new ServiceNotRespondingException("Engine Controller is stopped"); 

			try
			{
				mRemoteEngineController.PostponeVerify();
			}
			catch(System.Runtime.Remoting.RemotingException e)
			{
				DBG.VERBOSE("ProxyEngineController::PostponeVerify() - Gartelix Service is not running (Remoting)");
				DBG.VERBOSE(e.ToString());
				mRemoteEngineInitialized = false;
				ChangeStatus(StatusCode.Stopped);
				throw new ServiceNotRespondingException("Engine Controller is stopped", e); // should be OK because we're already stopped, but you never know...
			}
			catch(System.Net.Sockets.SocketException e)
			{
				DBG.VERBOSE("ProxyEngineController::PostponeVerify() - Gartelix Service is not running (Socket)");
				DBG.VERBOSE(e.ToString());
				mRemoteEngineInitialized = false;
				ChangeStatus(StatusCode.Stopped);
				throw new ServiceNotRespondingException("Engine Controller is stopped", e); 
			}
			catch(Exception e)
			{
				Trace.Assert(!mRemoteEngineInitialized);
				DBG.VERBOSE("ProxyEngineController::PostponeVerify() - Gartelix Service is not running (Pipe)");
				DBG.VERBOSE(e.ToString());
				ChangeStatus(StatusCode.Stopped);
				throw new ServiceNotRespondingException("Engine Controller is stopped", e); 
			}
		}

		/// <summary>
		/// The provider id goes to the remote CancelProviderVerify unchanged.
		/// </summary>
		public void CancelProviderVerify(Guid providerId)
		{
			if (IsDisposed)
			{
				throw new ObjectDisposedException("ProxyEngineController Disposed");
			}

			if (mStatus==StatusCode.Stopped || !EnsureRemoteEngineInitialized()) // no real need for this init
				throw new ServiceNotRespondingException("Engine Controller is stopped"); 

			try
			{
				mRemoteEngineController.CancelProviderVerify (providerId);
			}
			catch(System.Runtime.Remoting.RemotingException e)
			{
				DBG.VERBOSE("ProxyEngineController::CancelProviderVerify() - Gartelix Service is not running (Remoting)");
				DBG.VERBOSE(e.ToString());
				mRemoteEngineInitialized = false;
				ChangeStatus(StatusCode.Stopped);
				throw new ServiceNotRespondingException("Engine Controller is stopped", e); // should be OK because we're already stopped, but you never know...
			}
			catch(System.Net.Sockets.SocketException e)
			{
				DBG.VERBOSE("ProxyEngineController::CancelProviderVerify() - Gartelix Service is not running (Socket)");
				DBG.VERBOSE(e.ToString());
				mRemoteEngineInitialized = false;
				ChangeStatus(StatusCode.Stopped);
				throw new ServiceNotRespondingException("Engine Controller is stopped", e); 
			}
			catch(Exception e)
			{
				Trace.Assert(!mRemoteEngineInitialized);
				DBG.VERBOSE("ProxyEngineController::CancelProviderVerify() - Gartelix Service is not running (Pipe)");
				DBG.VERBOSE(e.ToString());
				ChangeStatus(StatusCode.Stopped);
				throw new ServiceNotRespondingException("Engine Controller is stopped", e); 
			}
		}

		/// <summary>
		/// The DeviceEventArgs object is handed to the remote call as a parameter, so it must be
		/// transferable across the remoting boundary.
		/// </summary>
		public void HandleDeviceEvent( DeviceEventArgs args )
		{
			if (IsDisposed)
			{
				throw new ObjectDisposedException("ProxyEngineController Disposed");
			}

			if (mStatus==StatusCode.Stopped || !EnsureRemoteEngineInitialized()) // no real need for this init
				throw new ServiceNotRespondingException("Engine Controller is stopped"); 

			try
			{
				mRemoteEngineController.HandleDeviceEvent( args );
			}
			catch(System.Runtime.Remoting.RemotingException e)
			{
				DBG.VERBOSE("ProxyEngineController::HandleDeviceEvent() - Gartelix Service is not running (Remoting)");
				DBG.VERBOSE(e.ToString());
				mRemoteEngineInitialized = false;
				ChangeStatus(StatusCode.Stopped);
				throw new ServiceNotRespondingException("Engine Controller is stopped", e); // should be OK because we're already stopped, but you never know...
			}
			catch(System.Net.Sockets.SocketException e)
			{
				DBG.VERBOSE("ProxyEngineController::HandleDeviceEvent() - Gartelix Service is not running (Socket)");
				DBG.VERBOSE(e.ToString());
				mRemoteEngineInitialized = false;
				ChangeStatus(StatusCode.Stopped);
				throw new ServiceNotRespondingException("Engine Controller is stopped", e); 
			}
			catch(Exception e)
			{
				Trace.Assert(!mRemoteEngineInitialized);
				DBG.VERBOSE("ProxyEngineController::HandleDeviceEvent() - Gartelix Service is not running (Pipe)");
				DBG.VERBOSE(e.ToString());
				ChangeStatus(StatusCode.Stopped);
				throw new ServiceNotRespondingException("Engine Controller is stopped", e); 
			}	
		}
		
		/// <summary>
		/// Toggles the remote watcher for one provider instance under the usual disposed and status
		/// guards. Any failure sets Stopped and is rethrown wrapped in
		/// ServiceNotRespondingException.
		/// </summary>
		public void EnableWatcher(Guid providerInstanceId, bool bEnable)
		{
			if (IsDisposed)
			{
				throw new ObjectDisposedException("ProxyEngineController Disposed");
			}

			if (mStatus==StatusCode.Stopped || !EnsureRemoteEngineInitialized()) // no real need for this init
				throw new ServiceNotRespondingException("Engine Controller is stopped"); 

			try
			{
				mRemoteEngineController.EnableWatcher ( providerInstanceId, bEnable );
			}
			catch(System.Runtime.Remoting.RemotingException e)
			{
				DBG.VERBOSE("ProxyEngineController::EnableWatcher() - Gartelix Service is not running (Remoting)");
				DBG.VERBOSE(e.ToString());
				mRemoteEngineInitialized = false;
				ChangeStatus(StatusCode.Stopped);
				throw new ServiceNotRespondingException("Engine Controller is stopped", e); // should be OK because we're already stopped, but you never know...
			}
			catch(System.Net.Sockets.SocketException e)
			{
				DBG.VERBOSE("ProxyEngineController::EnableWatcher() - Gartelix Service is not running (Socket)");
				DBG.VERBOSE(e.ToString());
				mRemoteEngineInitialized = false;
				ChangeStatus(StatusCode.Stopped);
				throw new ServiceNotRespondingException("Engine Controller is stopped", e); 
			}
			catch(Exception e)
			{
				DBG.VERBOSE("ProxyEngineController::EnableWatcher() - Gartelix Service is not running (Pipe)");
				DBG.VERBOSE(e.ToString());
				ChangeStatus(StatusCode.Stopped);
				throw new ServiceNotRespondingException("Engine Controller is stopped", e); 
			}			
		}

		#endregion

		#region Methods & Functions

		/// <summary>
		/// Activator.GetObject only builds a client-side proxy for the URL and does not contact the
		/// service. Reachability is first tested by the GetStatus call in
		/// InitializeRemoteEngineController. Failures here are only logged, which leaves
		/// mRemoteEngineController null.
		/// </summary>
		private void AttachToRemoteController (string controllerURL)
		{
			try
			{
				mRemoteEngineController = (EngineController) Activator.GetObject(typeof(EngineController), controllerURL);
				DBG.VERBOSE("Attached to Backup Controller at " + controllerURL);
			}
			catch (Exception e)
			{
				DBG.ERROR(e.ToString());
			}
		}

		/// <summary>
		/// Lazily runs initialization and reports whether the remote side is usable. The lock, with
		/// the flag re-read inside it, keeps a caller thread and the timer thread from initializing
		/// at the same time. The Stopped update after the lock covers a failed attempt and changes
		/// nothing if InitializeRemoteEngineController already set that status.
		/// </summary>
		private bool EnsureRemoteEngineInitialized()
		{
			lock(this)
			{
				if (!mRemoteEngineInitialized)
				{
					InitializeRemoteEngineController();
				}
			}
			if (!mRemoteEngineInitialized)
				ChangeStatus(StatusCode.Stopped);
			return mRemoteEngineInitialized;
		}

		/// <summary>
		/// The remote status is read first, and only a non-Stopped service gets event subscriptions
		/// and a sync. The flag is set last, so a failure in subscribing or in SyncControllers
		/// leaves it false and the attempt is repeated later. ChangeStatus(code) runs in both
		/// branches, so a reachable but stopped service yields Stopped with the flag still false.
		/// </summary>
		private void InitializeRemoteEngineController()
		{
			try
			{
				StatusCode code = mRemoteEngineController.GetStatus();
				if (code != StatusCode.Stopped)
				{
					mRemoteEngineController.OnProviderInstanceAdded += mInstanceAddedDelegate;
					mRemoteEngineController.OnProviderInstanceDeleted += mInstanceDeletedDelegate; 
					SyncControllers();
					mRemoteEngineInitialized = true;
				}
				
				ChangeStatus(code);
			}
			catch(System.Runtime.Remoting.RemotingException e)
			{
				// In every failure path the flag cannot have been set yet, because setting it is
				// the last step of the try block. These asserts check that.
				Trace.Assert(!mRemoteEngineInitialized);
				DBG.VERBOSE("ProxyEngineController::InitializeRemoteEngineController() - Gartelix Service is not running (Remoting)");
				DBG.VERBOSE(e.ToString());
				ChangeStatus(StatusCode.Stopped);
			}
			catch(System.Net.Sockets.SocketException e)
			{
                Trace.Assert(!mRemoteEngineInitialized);
                DBG.VERBOSE("ProxyEngineController::InitializeRemoteEngineController() - Gartelix Service is not running (Socket)");
				DBG.VERBOSE(e.ToString());
				ChangeStatus(StatusCode.Stopped);
			}
			catch(Exception e)
			{
				Trace.Assert(!mRemoteEngineInitialized);
				DBG.VERBOSE("ProxyEngineController::InitializeRemoteEngineController() - Gartelix Service is not running (Pipe)");
				DBG.VERBOSE(e.ToString());
				ChangeStatus(StatusCode.Stopped);
			}
		}
	
		/// <summary>
		/// Applies a pushed status through ChangeStatus. The disposed check throws outside the try,
		/// so that exception reaches whoever raised the event, while other failures are only
		/// logged.
		/// </summary>
		public void mRemoteEngineController_OnStatusChanged(object sender, EngineControllerStatusChangedEventArgs args)
		{
			if (IsDisposed)
			{
				throw new ObjectDisposedException("ProxyEngineController Disposed");
			}

			try
			{
				ChangeStatus(args.Status);
			}
			catch(Exception e)
			{
				DBG.ERROR(e.ToString());
			}
		}

		/// <summary>
		/// Fetches the HUD for the new id from the service and wraps it through DoAddMessageSink. A
		/// null HUD is logged and the event is dropped. The catch keeps failures from propagating
		/// back to the remote event source.
		/// </summary>
		public void mRemoteEngineController_OnMessageSinkAdded(object sender, MessageSinksChangedEventArgs args)
		{
			if (IsDisposed)
			{
				throw new ObjectDisposedException("ProxyEngineController Disposed");
			}

			try
			{
				IProviderInstanceHUD instanceHud = mRemoteEngineController.GetProviderInstanceHUD (args.MessageSinkId);
				if (instanceHud == null)
				{
					DBG.ERROR("No HUD for new provider: " + args.MessageSinkId);
					return;
				}

				DoAddMessageSink (instanceHud);
			}
			catch(Exception e)
			{
				DBG.ERROR(e.ToString());
			}
		}

		/// <summary>
		/// Goes through the public DeleteMessageSink, so the local entry is removed and the service
		/// is notified. A guard failure, such as a Stopped status, is caught and logged here, and
		/// the local entry stays until a later SyncControllers drops it.
		/// </summary>
		public void mRemoteEngineController_OnMessageSinkDeleted(object sender, MessageSinksChangedEventArgs args)
		{
			if (IsDisposed)
			{
				throw new ObjectDisposedException("ProxyEngineController Disposed");
			}

			try
			{
				DeleteMessageSink (args.MessageSinkId);
			}
			catch(Exception e)
			{
				DBG.ERROR(e.ToString());
			}
		}

		/// <summary>
		/// Runs on a thread-pool thread. GetStatus doubles as a liveness probe. If it succeeds,
		/// initialization is retried when needed, and the polled status is applied last so it
		/// overrides whatever initialization set. Every failure clears the flag, so the next
		/// successful tick re-initializes.
		/// </summary>
		private void mUpdateTimer_Elapsed(object sender, ElapsedEventArgs e)
		{
			if (IsDisposed)
			{
				// Returning without re-arming the timer ends polling after disposal.
				return;
			}

			try
			{
				try 
				{
					StatusCode code = mRemoteEngineController.GetStatus();
                    EnsureRemoteEngineInitialized();
                    ChangeStatus(code);
				}
				catch(System.Runtime.Remoting.RemotingException ex)
				{
					mRemoteEngineInitialized = false;
					DBG.VERBOSE("ProxyEngineController::mUpdateTimer_Elapsed() - Gartelix Service is not running (Remoting)");
					DBG.VERBOSE(ex.ToString());
					ChangeStatus(StatusCode.Stopped);
				}
				catch(System.Net.Sockets.SocketException ex)
				{
					mRemoteEngineInitialized = false;
					DBG.VERBOSE("ProxyEngineController::mUpdateTimer_Elapsed() - Gartelix Service is not running (Socket)");
					DBG.VERBOSE(ex.ToString());
					ChangeStatus(StatusCode.Stopped);
				}
				catch(Exception ex)
				{
					mRemoteEngineInitialized = false;
					DBG.VERBOSE("ProxyEngineController::mUpdateTimer_Elapsed() - Gartelix Service is not running (Pipe)");
					DBG.VERBOSE(ex.ToString());
					ChangeStatus(StatusCode.Stopped);
				}				
			}
			finally
			{
				// The timer is re-armed even after a failed poll, so polling continues while the
				// service is down. Start on a timer already disposed by a concurrent Dispose
				// throws, and the empty catch swallows that.
				try
				{
					mUpdateTimer.Start();
				}
				catch{}
			}			
		}

		/// <summary>
		/// Every mirrored sink is a ProxyMessageSinkController wrapping the remote HUD.
		/// SyncControllers relies on this when it casts table entries back to that type.
		/// </summary>
		private void DoAddMessageSink (IProviderInstanceHUD hud)
		{
			ProxyMessageSinkController proxyInstance = new ProxyMessageSinkController( hud );
            AddMessageSink( proxyInstance );
		}

		/// <summary>
		/// Raises DoNotifyStatusChanged only on an actual change. For example, five failing calls
		/// in a row while already Stopped produce no further notifications.
		/// </summary>
		private void ChangeStatus(StatusCode newStatus)
		{
			if (mStatus == newStatus)
				return;
			mStatus=newStatus;
			DoNotifyStatusChanged();
		}

		/// <summary>
		/// Reconciles the local table with the remote list in two passes. Example: with local {A,
		/// B} and remote {B, C}, B receives the fresh HUD, C is added, and A is collected in the
		/// second pass and then removed.
		/// </summary>
		private void SyncControllers()
		{	
			IEnumerable instances = mRemoteEngineController.EnumProviderInstanceHUDs();

			// build a set of valid IDs
			HybridDictionary validIds = new HybridDictionary();
			
			ProxyMessageSinkController TempProxyInstance;
			foreach(IProviderInstanceHUD hud in instances)
			{
				// The same ID is used as the key into mMessageSinkControllers and is compared
				// against GetMessageSinkId() below, so both must name the same Guid.
				validIds[hud.GetProviderInstanceID()] = hud;

				// if this provider already has a controller, sync it
				if (mMessageSinkControllers.Contains( hud.GetProviderInstanceID() ) )
				{
					TempProxyInstance = (ProxyMessageSinkController)mMessageSinkControllers[ hud.GetProviderInstanceID() ];
					TempProxyInstance.HUD = hud;
				}
				else // otherwise, add a controller for it
				{
					DoAddMessageSink ( hud );
				}
			}

			// remove any old controllers
			ArrayList toBeRemoved = new ArrayList();
			// IDs to remove are collected first, because deleting from mMessageSinkControllers
			// while enumerating its Values would invalidate the enumerator.
			foreach( IMessageSinkController controller in mMessageSinkControllers.Values)
			{
				if (!validIds.Contains( controller.GetMessageSinkId() ))
				{
					toBeRemoved.Add( controller.GetMessageSinkId() );
				}
			}

			foreach( Guid id in toBeRemoved )
			{
				// As the public DeleteMessageSink does, so the service is also notified for each
				// removed plan; that one would start this initialisation again (the flag is not set yet).
				base.DeleteMessageSink( id );
				mRemoteEngineController.ProviderInstanceChanged( id, true );
			}

		}
		#endregion

        #region Object overrides

		/// <summary>
		/// Override to ensure that this instance gets off the ground
		/// </summary>
		/// <returns></returns>
		public override object InitializeLifetimeService()
		{
			if (IsDisposed)
			{
				throw new ObjectDisposedException("ProxyEngineController Disposed");
			}

			// A null lease tells the remoting lifetime service never to expire this object, so it
			// stays reachable for remote callbacks for as long as it lives.
			return null;
		}

		#endregion

		#region IDisposable Implementation

		/// <summary>
		/// Cleanup runs only once. Later calls find IsDisposed set and skip both the local cleanup
		/// and the base call.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if(!IsDisposed)
			{
				try
				{
					if(disposing)
					{
						// Cleanup Managed Resources
						mUpdateTimer.Stop();
						// The timer is stopped and disposed before anything else, so no new poll
						// starts during teardown.
						mUpdateTimer.Dispose();

						try
						{
							// Unsubscribing is itself a remote call and can fail once the service
							// is gone, so errors are only logged.
							if(mRemoteEngineController != null)
							{
								mRemoteEngineController.OnProviderInstanceAdded -= mInstanceAddedDelegate;
								mRemoteEngineController.OnProviderInstanceDeleted -= mInstanceDeletedDelegate; 
							}
						}
						catch(Exception e)
						{
							DBG.VERBOSE("ProxyEngineController::Dispose() - " + e.ToString());
						}
					}

					// Cleanup Unmanaged Resources (if any)
					IsDisposed=true;
				}
				finally
				{
					// base.Dispose runs from a finally block, so the inherited cleanup happens
					// even if the local cleanup throws. Its own exceptions are logged rather than
					// rethrown.
					try
					{
						base.Dispose(disposing);
					}
					catch(Exception e)
					{
						DBG.VERBOSE("ProxyEngineController::base.Dispose() - " + e.ToString());
					}
				}
			}
		}

       

		#endregion

        /// <summary>
        /// Calls the remote controller directly, without the disposed or status guards or the
        /// failure translation used elsewhere. Remoting and socket exceptions therefore reach the
        /// caller unchanged, and the local status is not updated.
        /// </summary>
        public void DragAndDrop(Guid providerInstanceId, ArrayList messages)
        {
            mRemoteEngineController.DragAndDrop(providerInstanceId, messages);
        }
	}
	#endregion


}

/*
 * Keeps an engine's status and a table of message sink controllers keyed by Guid, and passes
 * changes on to listeners through three events. Pause and Resume set the status, forward the call
 * to every controller in the table, then raise the status event. AddMessageSink and
 * DeleteMessageSink edit the table and raise the added or deleted event. Every public entry point
 * except Dispose checks the disposed flag first and throws ObjectDisposedException once Dispose or
 * the finalizer has run. Each raise walks the invocation list one delegate at a time, so a
 * listener that throws is logged and unhooked while the others are still called.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Runtime.CompilerServices;
using System.Security.Permissions;
using Galvilix.Utility;
using Galvilix.EvriMex.Utility;

namespace Galvilix.EvriMex
{
	// ---[ EngineControllerStatusChangedHandler ]-----------------------

	/// <summary>
	/// Status changed event handler
	/// </summary>
	public delegate void EngineControllerStatusChangedHandler(object sender /* EngineController */, EngineControllerStatusChangedEventArgs e);

	// ---[ EngineControllerStatusChangedEventArgs ]---------------------

	/// <summary>
	/// Status changed event args.
	/// </summary>
	[Serializable]
	public class EngineControllerStatusChangedEventArgs : EventArgs
	{
		/// <summary>
		/// Current status.
		/// </summary>
		public StatusCode Status;

		/// <summary>
		/// Default constructor
		/// </summary>
		/// <param name="status">Current status.</param>
		public EngineControllerStatusChangedEventArgs(StatusCode status) : base()
		{
			// The enum value is copied here, so the args keep the status as it was when they were
			// built, even if mStatus changes afterwards.
			Status = status;
		}
	}

	// ---[ MessageSinksChangedHandler ]---------------------------------
	/// <summary>
	/// MessageSink added, deleted event handler.
	/// </summary>
	public delegate void MessageSinksChangedHandler(object sender /* EngineController or AccountController */, MessageSinksChangedEventArgs e);

	// ---[ MessageSinksChangedEventArgs ]-------------------------------

	/// <summary>
	/// Message Sink changed event args.
	/// </summary>
	[Serializable]
	public class MessageSinksChangedEventArgs : EventArgs
	{
		/// <summary>
		/// Message sink ID.
		/// </summary>
		public Guid MessageSinkId;

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="messageSinkId">Message sink Id.</param>
		public MessageSinksChangedEventArgs(Guid messageSinkId) : base()
		{
			// Holds the same Guid the engine uses as the key in its controller table, so a
			// listener can pass it to GetMessageSinkControllerById.
			MessageSinkId = messageSinkId;
		}
	}

	/// <summary>
	/// Abstract class for Engine controller.
	/// </summary>
	[PermissionSet(SecurityAction.LinkDemand, Name = "FullTrust"),
	PermissionSet(SecurityAction.InheritanceDemand, Name = "FullTrust"),
	CLSCompliant(false)]
	public abstract class BaseEngineController : MarshalByRefObject, IDisposable
	{
		/// <summary>
		/// Set by Dispose(bool) and never cleared again; the public methods test it before touching
		/// any state.
		/// </summary>
		private bool IsDisposed = false;

		#region Events Registration and Handling.

		/// <summary>
		/// Backing delegate for OnStatusChanged; it is null while no listener is hooked, which is
		/// why every raise tests it for null first.
		/// </summary>
		EngineControllerStatusChangedHandler mOnStatusChangedEvent;
		/// <summary>
		/// Backing delegate for OnMessageSinkAdded, raised only from AddMessageSink.
		/// </summary>
		MessageSinksChangedHandler mOnMessageSinkAddedEvent;
		/// <summary>
		/// Backing delegate for OnMessageSinkDeleted, raised only from DeleteMessageSink.
		/// </summary>
		MessageSinksChangedHandler mOnMessageSinkDeletedEvent;

		/// <summary>
		/// Register/unregister callback delegates for EngineController's status change event.
		/// </summary>
		public event EngineControllerStatusChangedHandler OnStatusChanged
		{
			// Synchronized locks on this instance for the duration of the accessor, so two clients
			// that subscribe at the same moment cannot lose each other's delegate while the
			// multicast is rebuilt; the other two events use the same pattern.
			[MethodImpl(MethodImplOptions.Synchronized)]
			add {mOnStatusChangedEvent += value;}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove {mOnStatusChangedEvent -= value;}
		}

		/// <summary>
		/// Register/unregister callback delegates for MessageSink added event.
		/// </summary>
		public event MessageSinksChangedHandler OnMessageSinkAdded
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add {mOnMessageSinkAddedEvent += value;}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove {mOnMessageSinkAddedEvent -= value;}
		}

		/// <summary>
		/// Register/unregister callback delegates for MessageSink deleted event.
		/// </summary>
		public event MessageSinksChangedHandler OnMessageSinkDeleted
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add {mOnMessageSinkDeletedEvent += value;}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove {mOnMessageSinkDeletedEvent -= value;}
		}

		/// <summary>
		/// Notify all registers when status changed.
		/// </summary>
		protected void DoNotifyStatusChanged()
		{
			if (IsDisposed )
			{
				throw new ObjectDisposedException("Object Disposed");
			}

			// Check if there are any Listeners on our Event
			if (mOnStatusChangedEvent != null)
			{
				// GetInvocationList returns a fresh array of the delegates, so removing a failed
				// delegate from the field inside the loop does not disturb the iteration over the
				// remaining ones.
				EngineControllerStatusChangedHandler sph;
				// Call all the delegates we have sinked
				foreach (Delegate d in mOnStatusChangedEvent.GetInvocationList())
				{
					// Disable callback to objects which have been deallocated without
					// being unhooked
					sph = null;
					try
					{
						sph = (EngineControllerStatusChangedHandler) d;
						// A new args object is built for each listener and reads mStatus at that
						// moment.
						sph(this, new EngineControllerStatusChangedEventArgs(mStatus));
					}
					catch(Exception ex)
					{
						// Any exception thrown by a listener, including a remoting failure from a
						// client that no longer exists, gets the delegate logged together with its
						// details and then unhooked, so later notifications skip it.
						DBG.ERROR("BackupController::DoNotifyStatusChanged - Exception occured, will remove Delegate");
						DBG.ERROR(ex.ToString() );
						DBG.ERROR(d.ToString() );
						mOnStatusChangedEvent -= (EngineControllerStatusChangedHandler) d;
					}
				}
			}
		}
		#endregion // Events Registration and Handling.

		#region Fields.
		/// <summary>
		/// Storing status code.
		/// </summary>
		protected StatusCode mStatus = StatusCode.Stopped;
		/// <summary>
		/// Storing message sink controllers keyed by their Guid.
		/// </summary>
		protected HybridDictionary mMessageSinkControllers = new HybridDictionary();
		#endregion // Fields.

		#region Constructors and Destructors.

		/// <summary>
		/// Constructor.
		/// </summary>
		public BaseEngineController()
		{
		}

		/// <summary>
		/// Destructor.
		/// </summary>
		~BaseEngineController()
		{
			// Passes false so the finalizer never touches the controllers in the table, which may
			// already have been finalized themselves.
			Dispose(false);
		}

		/// <summary>
		/// Lifetime service of the remoted object.
		/// </summary>
		/// <returns></returns>
		public override object InitializeLifetimeService()
		{
			// Returning null gives the remoted object an infinite lease, so remoting never
			// disconnects it for being idle.
			if (IsDisposed==true)
				throw new ObjectDisposedException("Object Disposed");

			// return null to indicate that this object lives forever.
			return null;
		}

		/// <summary>
		/// Interface method of IDisposable.
		/// </summary>
		public void Dispose()
		{
			// Disposes the controllers first, then suppresses finalization so the finalizer does
			// not run Dispose(false) later.
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Protected Version of IDisposable.Dispose(). Dispose all the aggregated disposable members.
		/// </summary>
		/// <param name="disposing"></param>
		protected virtual void Dispose(bool disposing)
		{
			// Check to see if Dispose has already been called.
			if(!IsDisposed)
			{
				// Release all disposable aggregated members
				if(disposing)
				{
					// We need to dispose all controllers and sinks, bacause sink maybe become disposable by depending on implementation.
					foreach (object controller in mMessageSinkControllers.Values)
					{
						// Only controllers that implement IDisposable are disposed and the table
						// itself is not cleared; a second call skips this block because IsDisposed
						// is already true.
						IDisposable disposable = controller as IDisposable;
						if (disposable != null)
							disposable.Dispose();
					}
				}
			}

			// Disposing has been done.
			IsDisposed = true;
		}
		#endregion // Constructors and Destructors.

		#region Controller methods.

		/// <summary>
		/// Pause the Engine.
		/// </summary>
		public virtual void Pause()
		{
			if (IsDisposed==true)
				throw new ObjectDisposedException("Object Disposed");

			// The status is set first, then every controller is paused, and listeners are told
			// only after all of them have returned.
			mStatus = StatusCode.Suspended;

			foreach(IMessageSinkController controller in mMessageSinkControllers.Values)
			{
				// Every controller receives the same fixed arguments.
				controller.Pause(-1, true);
			}

			DoNotifyStatusChanged();
		}

		/// <summary>
		/// Resume the Engine.
		/// </summary>
		public virtual void Resume()
		{
			if (IsDisposed==true)
				throw new ObjectDisposedException("Object Disposed");

			// Same order as Pause: status first, then every controller, then the event.
			mStatus = StatusCode.Running;

			foreach(IMessageSinkController controller in mMessageSinkControllers.Values)
			{
				controller.Resume();
			}

			DoNotifyStatusChanged();
		}

		/// <summary>
		/// Get EngineController's current status.
		/// </summary>
		/// <returns>Return StatusCode.</returns>
		public virtual StatusCode GetStatus()
		{
			if (IsDisposed==true)
				throw new ObjectDisposedException("Object Disposed");

			// Returns the last value set by Pause, Resume or a derived class; a new controller
			// starts at Stopped.
			return mStatus;
		}

		#endregion // Controller methods.

		#region MessageSink managing.

		/// <summary>
		/// Add a new controller to the Engine.
		/// </summary>
		/// <param name="sinkController">a MessageSinkController.</param>
		public virtual void AddMessageSink(IMessageSinkController sinkController)
		{
			// A null controller fails when its id is read below, before the table is changed.
			if (IsDisposed==true)
				throw new ObjectDisposedException("Object Disposed");

			// if exist, can't add it again.
			if (mMessageSinkControllers.Contains(sinkController.GetMessageSinkId()))
			{
				// A Guid already in the table is silently ignored: the existing controller stays
				// and no added event fires.
				return ;
			}

			// add it
			mMessageSinkControllers[sinkController.GetMessageSinkId()] = sinkController;

			// notify delegates.
			if (mOnMessageSinkAddedEvent != null)
			{
				// The controller is already in the table here, so a listener can fetch it by id; a
				// failing listener is logged and unhooked, and the remaining ones still run.
				MessageSinksChangedHandler sph;
				// Call all the delegates we have sinked
				foreach (Delegate d in mOnMessageSinkAddedEvent.GetInvocationList())
				{
					// Disable callback to objects which have been deallocated without
					// being unhooked
					sph = null;
					try
					{
						sph = (MessageSinksChangedHandler) d;
						// The args carry the same id that was just used as the table key.
						sph(this, new MessageSinksChangedEventArgs(sinkController.GetMessageSinkId()));
					}
					catch(Exception ex)
					{
						DBG.ERROR("BackupController::AddMessageSink - Exception occured, will remove Delegate");
						DBG.ERROR(ex.ToString() );
						DBG.ERROR(d.ToString() );
						mOnMessageSinkAddedEvent -= (MessageSinksChangedHandler) d;
					}
				}
			}
		}

		/// <summary>
		/// Delete a MessageSink from the Engine.
		/// </summary>
		/// <param name="messageSinkId">Message Sink ID.</param>
		public virtual void DeleteMessageSink(Guid messageSinkId)
		{
			// An id not in the table changes nothing and raises no event, because the
			// HybridDictionary indexer yields null for a missing key and both blocks below are
			// skipped.
			if (IsDisposed==true)
				throw new ObjectDisposedException("Object Disposed");

			// notify delegates.
			if ((mMessageSinkControllers[messageSinkId] != null) &&
				(mOnMessageSinkDeletedEvent != null))
			{
				// Listeners are told before the controller is removed, so during the callback
				// GetMessageSinkControllerById still returns it.
				MessageSinksChangedHandler sph;
				// Call all the delegates we have sinked
				foreach (Delegate d in mOnMessageSinkDeletedEvent.GetInvocationList())
				{
					// Disable callback to objects which have been deallocated without
					// being unhooked
					sph = null;
					try
					{
						sph = (MessageSinksChangedHandler) d;
						sph(this, new MessageSinksChangedEventArgs(messageSinkId));
					}
					catch(Exception ex)
					{
						DBG.ERROR("BackupController::DeleteMessageSink - Exception occured, will remove Delegate");
						DBG.ERROR(ex.ToString() );
						DBG.ERROR(d.ToString() );
						mOnMessageSinkDeletedEvent -= (MessageSinksChangedHandler) d;
					}
				}
			}

			// delete it
			if (mMessageSinkControllers[messageSinkId] != null)
			{
				IMessageSinkController controller = (IMessageSinkController)mMessageSinkControllers[messageSinkId];
				// The controller is paused, then disposed, then removed, so it has stopped working
				// before its resources are released and before it disappears from the table.
				controller.Pause(-1, true);

				if (controller is IDisposable)
				{
					DBG.VERBOSE("Disposing controller " + controller.GetHashCode().ToString() );
					((IDisposable)controller).Dispose();
				}

				mMessageSinkControllers.Remove(messageSinkId);
				return ;
			}
		}

		/// <summary>
		/// Enumerate MessageSink controllers in the Engine.
		/// </summary>
		/// <returns>Return an array of MessageSinkControllers.</returns>
		public virtual IMessageSinkController[] EnumMessageSinkControllers()
		{
			// Builds a separate array, so later adds or deletes do not change an array already
			// handed out.
			if (IsDisposed==true)
				throw new ObjectDisposedException("Object Disposed");

			// make sure would use MarshalByRefObject-derived class / or serialization-able object.
			ArrayList controllerList = new ArrayList(mMessageSinkControllers.Count);

			foreach(IMessageSinkController controller in mMessageSinkControllers.Values)
			{
				controllerList.Add(controller);
			}

			// ToArray with the interface type yields a typed array; an empty table yields an empty
			// array rather than null.
			return (IMessageSinkController[])controllerList.ToArray(typeof(IMessageSinkController));
		}

		/// <summary>
		/// Return MessageSink controller by ID.
		/// </summary>
		/// <param name="messageSinkId">Message Sink Id.</param>
		/// <returns>Return a IMessageSinkController interface.</returns>
		public virtual IMessageSinkController GetMessageSinkControllerById(Guid messageSinkId)
		{
			// Returns null for an id that is not in the table, because the HybridDictionary
			// indexer yields null for a missing key.
			if (IsDisposed==true)
				throw new ObjectDisposedException("Object Disposed");

			// make sure would use MarshalByRefObject-derived class / or serialization-able object.
			return (IMessageSinkController)mMessageSinkControllers[messageSinkId];
		}
		#endregion // MessageSink managing.
	}
}

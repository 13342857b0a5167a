using System;
using System.Runtime.CompilerServices;
using System.Security.Permissions;
using Galvilix.Utility;

namespace Galvilix.EvriMex.Providers
{
	/// <summary>
	/// Wrapper class that is used to handle events in the provider host client. It inherits
	/// MarshalByRefObject and so is remoteable.
	/// </summary>
	[PermissionSet( SecurityAction.LinkDemand, Name = "FullTrust" )]
	[PermissionSet( SecurityAction.InheritanceDemand, Name = "FullTrust" )]
	public class ProviderInstanceEventWrapper : MarshalByRefObject
	{
		private ProviderInstanceEventArrivedHandler eventArrivedLocally;

		/// <summary>
		/// The event fired when a provider instance event has arrived. Instances of this wrapper are
		/// per-provider instance, so unambigous firing through this event is possible.
		/// </summary>
		public event ProviderInstanceEventArrivedHandler EventArrivedLocally
		{
			[MethodImpl( MethodImplOptions.Synchronized )]
			add { eventArrivedLocally += value; }
			[MethodImpl( MethodImplOptions.Synchronized )]
			remove { eventArrivedLocally -= value; }
		}

		/// <summary>
		/// Called by the ClassTypeProviderInstanceProcessor when we are in-proc. 
		/// </summary>
		/// <param name="msg">The message returned the ClassTypeProviderInstance</param>
		public void LocallyHandleEventArrived( EventArgs msg )
		{
			// Throws NullReferenceException when no handler is subscribed, since the delegate is
			// invoked without a null check.
			eventArrivedLocally( msg );
		}

		/// <summary>
		/// Called by the general remoting infrastructure when a remoting object is created.
		/// Returning null causes the remoting object to live forever.
		/// </summary>
		/// <ISCaseAlert>Remoting methods are case-sensitive</ISCaseAlert>
		public override object InitializeLifetimeService()
		{
			// A null lease means the remoted wrapper is never collected by the lifetime service,
			// so callbacks keep reaching it.
			return null;
		}
	}
}

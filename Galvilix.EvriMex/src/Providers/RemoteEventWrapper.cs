using System;
using System.Runtime.CompilerServices;
using System.Security.Permissions;
using Galvilix.Utility;

namespace Galvilix.EvriMex.Providers
{
	/// <summary>
	/// Receives the events of a store that may live in another process and raises them again in
	/// this one. It inherits MarshalByRefObject, so the store can call back through it.
	/// </summary>
	[PermissionSet( SecurityAction.LinkDemand, Name = "FullTrust" )]
	[PermissionSet( SecurityAction.InheritanceDemand, Name = "FullTrust" )]
	public class RemoteEventWrapper : MarshalByRefObject
	{
		private RemoteEventArrivedHandler eventArrivedLocally;

		public event RemoteEventArrivedHandler EventArrivedLocally
		{
			[MethodImpl( MethodImplOptions.Synchronized )]
			add { eventArrivedLocally += value; }
			[MethodImpl( MethodImplOptions.Synchronized )]
			remove { eventArrivedLocally -= value; }
		}

		/// <summary>
		/// Called by the store for each of its events.
		/// </summary>
		public void LocallyHandleEventArrived( EventArgs msg )
		{
			if ( eventArrivedLocally != null )
			{
				eventArrivedLocally( msg );
			}
		}

		public override object InitializeLifetimeService()
		{
			return null;
		}
	}
}

/*
 * Abstract base for change watchers that keeps the paths to watch and a notify delay, and raises
 * the Notify event to subscribers. Derived classes implement Start and Stop and report each change
 * by calling OnEvent. The constructor subscribes an internal logging handler, so every raised
 * event is also logged. Once Dispose has run, the guarded members throw ObjectDisposedException.
 */
using System;
using System.Security.Permissions;
using System.Management;
using System.Runtime.CompilerServices;
using Galvilix.Utility;


namespace Galvilix.EvriMex
{
	[ PermissionSet( SecurityAction.InheritanceDemand, Name="FullTrust" ) ]
	[ PermissionSet( SecurityAction.LinkDemand, Name="FullTrust" ) ]
	public abstract class ChangeManager : MarshalByRefObject, IDisposable
	{
		private		bool		IsDisposed				=	false;
		protected	PathSpec[]	mPathsToWatch;
		protected	int			mNotifyDelay			=	2000;
		public		event		ChangeManagerEventHandler	Notify
		{
			// Synchronized locks the instance during add and remove, so concurrent subscriptions
			// don't lose handlers while the delegate is being recombined.
			[ MethodImpl( MethodImplOptions.Synchronized ) ]
			add
			{
				mNotifyHandlers	+=	value;
			}
			[ MethodImpl( MethodImplOptions.Synchronized ) ]
			remove
			{
				mNotifyHandlers	-=	value;
			}
		}
		private 	ChangeManagerEventHandler	mNotifyHandlers;

		// Constructors / Destructors
		// =============================
		#region Constructor(s) & Destructor
		public ChangeManager()
		{
			 // This logging handler is registered first, so the handler list isn't null when
			 // OnEvent first calls GetInvocationList.
			 mNotifyHandlers		+=	new ChangeManagerEventHandler( ChangeManager_Notify );
		}	// Default Constructor

		// Destructor
		~ChangeManager()
		{
			Dispose( false );
		}	// One and only desstructor
		#endregion

		// Public Properties
		// =============================
		#region Public properties
		public	PathSpec[]	PathsToWatch
		{
			get
			{
				if( IsDisposed == true )
					throw new ObjectDisposedException( "Object Disposed" );

				return mPathsToWatch;
			}
			set
			{
				if( IsDisposed == true )
					throw new ObjectDisposedException( "Object Disposed" );

				// The setter goes through the virtual WatchThese, so a derived override also sees
				// paths assigned through this property.
				WatchThese( value );
			}
		}

		public	int	NotifyDelay
		{
			get
			{
				if( IsDisposed == true )
					throw new ObjectDisposedException( "Object Disposed" );

				return mNotifyDelay;
			}
			set
			{
				if( IsDisposed == true )
					throw new ObjectDisposedException( "Object Disposed" );

				mNotifyDelay = value;
			}
		}
		#endregion

		// Public Methods
		// =============================
		#region Public methods

		public virtual void WatchThese( PathSpec[] paths )
		{
			if( IsDisposed == true )
				throw new ObjectDisposedException( "Object Disposed" );

			mPathsToWatch = paths;
		}


		public virtual void EnableWatcher( PathSpec[] pathList, bool bEnable )
		{
		}


		protected void OnEvent( ChangeManagerEventArgs a )
		{
			if( IsDisposed == true )
				throw new ObjectDisposedException( "Object Disposed" );

			// Each delegate is called on its own, so a handler that throws doesn't stop the rest;
			// GetInvocationList returns a separate array, so removing a handler inside the loop
			// doesn't disturb the iteration.
			foreach( Delegate d in mNotifyHandlers.GetInvocationList( ) )
			{
				ChangeManagerEventHandler	handler = null;
				try
				{
					handler = (ChangeManagerEventHandler)d;
					handler( this, a );
				}
				catch( Exception e )
				{
					DBG.WARNING( "ChangeManager::OnEvent - Exception occured, will remove Delegate" );
					DBG.ERROR( e.ToString( ) );
					DBG.ERROR( d.ToString( ) );
					// A handler that throws is dropped and gets no later events.
					mNotifyHandlers -= (ChangeManagerEventHandler)d;
				}
			}
		}
		#endregion

		// Overridden Methods
		// =============================
		#region OverRidden Methods
		public override object InitializeLifetimeService()
		{
			if( IsDisposed == true )
				throw new ObjectDisposedException( "Object Disposed" );

			// Returning null gives the remoted object an unlimited lease, so it isn't collected
			// while remote clients still hold it.
			return null;
		}
		#endregion

		// Implementation
		// =============================
		#region Implementation
		#region IDisposable Members
		public virtual void Dispose()
		{
			Dispose( true );
			// Dispose has already run, so the finalizer is skipped.
			GC.SuppressFinalize( this );
		} // Dispose( )


		protected virtual void Dispose( bool disposing )
		{
			if( IsDisposed == false )
			{
			}	// if not disposed yet..
			IsDisposed = true;
		} // Dispose( bool disposing )

		#endregion

		#region Event handlers

		private void ChangeManager_Notify( object sender, ChangeManagerEventArgs e )
		{
			DBG.VERBOSE( String.Format( "Change Manager: {0}", e ) );
		}

		#endregion
		#endregion

		// Required Derivations
		// =============================
		#region Required Derivations
		public abstract void Start( );

		public abstract void Stop( );
		#endregion
	}
}

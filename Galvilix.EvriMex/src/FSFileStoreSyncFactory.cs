/*
 * Builds a new FSFileStoreSync over a left and a right base directory for each call, optionally
 * tagged with a job ID, from a remotable factory that lives with no lease expiry.
 */
using System;
using System.Security.Permissions;

namespace Galvilix.EvriMex
{
	/// <summary>
	/// Summary description for FSFileStoreSyncFactory.
	/// </summary>
	/// 
	[CLSCompliant(false)]
	[PermissionSet(SecurityAction.LinkDemand, Name="FullTrust"), PermissionSet(SecurityAction.InheritanceDemand, Name="FullTrust")]
	public class FSFileStoreSyncFactory : MarshalByRefObject
	{
		public FSFileStoreSyncFactory()
		{
		}

		public FSFileStoreSync GetFileStore( string leftBaseDir, string rightBaseDir )
		{
			// Locking on the factory serializes store construction across concurrent remote calls.
			lock( this )
			{
				return new FSFileStoreSync( leftBaseDir, rightBaseDir );
			}
		}
		

		public FSFileStoreSync GetFileStore( string leftBaseDir, string rightBaseDir, string jobId )
		{
			lock( this )
			{
				return new FSFileStoreSync( leftBaseDir, rightBaseDir, jobId );
			}
		}

		/// <summary>
		/// Returning null gives this remoting object an infinite lifetime lease.
		/// </summary>
		public override object InitializeLifetimeService() 
		{
			// Registered SAO– should never go away.
			return null;
		} 

	}
}

using System;
using System.Security.Permissions;

namespace Galvilix.EvriMex
{
	/// <summary>
	/// Hands out FTP sync stores, as FSFileStoreSyncFactory does for folders.
	/// </summary>
	[CLSCompliant(false)]
	[PermissionSet(SecurityAction.LinkDemand, Name="FullTrust"), PermissionSet(SecurityAction.InheritanceDemand, Name="FullTrust")]
	public class FTPFileStoreSyncFactory : MarshalByRefObject
	{
		public FTPFileStoreSyncFactory()
		{
		}

		/// <summary>
		/// Each call returns a new sync store for the given FTP settings.
		/// </summary>
		public FTPFileStoreSync GetFileStore( FTPConfigurations ftpConfig )
		{
			lock( this )
			{
				return new FTPFileStoreSync( ftpConfig );
			}
		}

		public override object InitializeLifetimeService() 
		{
			// Registered SAO– should never go away.
			return null;
		} 
	}
}

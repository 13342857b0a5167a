using System;
using System.Security.Permissions;

namespace Galvilix.EvriMex
{
	/// <summary>
	/// Hands out FTP sync stores, as FSFileStoreSyncFactory does for folder pairs.
	/// </summary>
	[CLSCompliant(false)]
	[PermissionSet(SecurityAction.LinkDemand, Name="FullTrust"), PermissionSet(SecurityAction.InheritanceDemand, Name="FullTrust")]
	public class FTPFileStoreSyncFactory : MarshalByRefObject
	{
		public FTPFileStoreSync GetFileStore(FTPConfigurations ftpConfig)
		{
			lock (this)
			{
				return new FTPFileStoreSync(ftpConfig);
			}
		}
	}
}

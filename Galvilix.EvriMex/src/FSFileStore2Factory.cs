using System;
using System.Security.Permissions;

namespace Galvilix.EvriMex
{
	/// <summary>
	/// Hands out folder stores. The user-side process serves one at
	/// pipe://EvriMex_FS2Proxy/EvriMex_FSFileStore2Factory, so that the service reaches folders
	/// only the signed-in user can see.
	/// </summary>
	[CLSCompliant(false)]
	[PermissionSet(SecurityAction.LinkDemand, Name="FullTrust"), PermissionSet(SecurityAction.InheritanceDemand, Name="FullTrust")]
	public class FSFileStore2Factory : MarshalByRefObject
	{
		public FSFileStore2 GetFileStore(string baseDir, string userDir)
		{
			lock (this)
			{
				return new FSFileStore2(baseDir, userDir, string.Empty);
			}
		}

		/// <summary>
		/// A null lease keeps the served factory alive for the life of the host.
		/// </summary>
		public override object InitializeLifetimeService()
		{
			return null;
		}
	}
}

/*
 * Creates a NetworkFileStore2 on each GetFileStore call, passing root path, user path and instance
 * ID straight to its constructor.
 */
using System;
using System.Security.Permissions;

using Galvilix.EvriMex;


namespace Galvilix.EvriMex
{
	/// <summary>
	/// Summary description for NetworkFileStore2Factory.
	/// </summary>
	/// 
	[CLSCompliant(false)]
	[PermissionSet(SecurityAction.LinkDemand, Name="FullTrust"), PermissionSet(SecurityAction.InheritanceDemand, Name="FullTrust")]
	public class NetworkFileStore2Factory : MarshalByRefObject
	{
		public NetworkFileStore2Factory()
		{
		}

		public NetworkFileStore2 GetFileStore( string rootPath, string userPath, string instanceID )
		{
			lock( this )
			{
				// The returned store's PutFile copies files directly into the user directory.
				return new NetworkFileStore2( rootPath, userPath, instanceID );
			}
		}

		/// <summary>
		/// A null lease means remoting never collects this factory.
		/// </summary>
		public override object InitializeLifetimeService() 
		{
			// Registered SAO– should never go away.
			return null;
		} 


	}
}

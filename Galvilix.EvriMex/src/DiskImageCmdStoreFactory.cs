/*
 * Hands out a fresh DiskImageCmdStore for each GetFileStore call from a remotable factory whose
 * remoting lease never expires.
 */
using System;
using Galvilix.EvriMex;
using System.Security.Permissions;

/// <summary>
/// Summary description for DiskImageCmdStoreFactory.
/// </summary>
/// 
[PermissionSet(SecurityAction.LinkDemand, Name="FullTrust"), PermissionSet(SecurityAction.InheritanceDemand, Name="FullTrust")]
public class DiskImageCmdStoreFactory : MarshalByRefObject
{
	public DiskImageCmdStoreFactory()
	{
	}

	public DiskImageCmdStore GetFileStore( string rootPath, string userPath )
	{
		lock( this )
		{
			// Constructing the store also sets the calling thread's UI culture to the branding
			// language.
			return new DiskImageCmdStore( rootPath, userPath );
		}
	}

	public override object InitializeLifetimeService() 
	{
		// Registered SAO– should never go away.
		return null;
	} 


}

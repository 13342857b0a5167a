using System;
using System.Security.Permissions;

namespace Galvilix.EvriMex.Providers
{
	/// <summary>
	/// Raised by a provider when a file of the plan was restored to its local place; the HUD
	/// passes it on unchanged to OnRestoreLocalFile.
	/// </summary>
	[Serializable()]
	[PermissionSet(SecurityAction.LinkDemand, Name = "FullTrust")]
	[PermissionSet(SecurityAction.InheritanceDemand, Name = "FullTrust")]
	public class RestoreLocalFileEventArgs : ProviderEventArgs
	{
		public RestoreLocalFileEventArgs(string file, ResultCode result, string message) : base(file, result, message)
		{
		}
	}
}

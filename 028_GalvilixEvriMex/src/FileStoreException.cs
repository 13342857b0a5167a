using System;
using System.Runtime.Serialization;
using System.Security.Permissions;

namespace Galvilix.EvriMex
{
	/// <summary>
	/// A store could not do what was asked of it; the message is for the user, the log entry for the plan's log.
	/// </summary>
	[PermissionSet( SecurityAction.LinkDemand, Name="FullTrust" )]
	[PermissionSet( SecurityAction.InheritanceDemand, Name="FullTrust" )]
	[Serializable()]
	public class FileStoreException : Galvilix.EvriMex.Providers.ProviderException
	{
		public FileStoreException() : base() { }

		public FileStoreException(string message) : base(message) { }

		public FileStoreException(string message, string logEntry) : base(message, logEntry) { }

		public FileStoreException(string message, Exception inner) : base(message, inner) { }

		public FileStoreException(SerializationInfo info, StreamingContext context) : base(info, context) { }
	}
}

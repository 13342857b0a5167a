using System;
using System.Runtime.Serialization;
using System.Security.Permissions;

namespace Galvilix.EvriMex
{
	/// <summary>
	/// The store was written by another version of the product.
	/// </summary>
	[PermissionSet( SecurityAction.LinkDemand, Name="FullTrust" )]
	[PermissionSet( SecurityAction.InheritanceDemand, Name="FullTrust" )]
	[Serializable()]
	public class VersionMismatchException : FileStoreException
	{
		public VersionMismatchException() : base() { }

		public VersionMismatchException(string message) : base(message) { }

		public VersionMismatchException(string message, Exception inner) : base(message, inner) { }

		public VersionMismatchException(string message, Version storeVersion, Version foundVersion)
			: base(message + " (" + foundVersion + ", not " + storeVersion + ")") { }

		public VersionMismatchException(SerializationInfo info, StreamingContext context) : base(info, context) { }
	}
}

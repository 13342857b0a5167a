using System;
using System.Runtime.Serialization;
using System.Security.Permissions;

namespace Galvilix.EvriMex
{
	/// <summary>
	/// The store belongs to another user or machine.
	/// </summary>
	[PermissionSet( SecurityAction.LinkDemand, Name="FullTrust" )]
	[PermissionSet( SecurityAction.InheritanceDemand, Name="FullTrust" )]
	[Serializable()]
	public class OwnershipException : FileStoreException
	{
		public OwnershipException() : base() { }

		public OwnershipException(string message) : base(message) { }

		public OwnershipException(string message, Exception inner) : base(message, inner) { }

		public OwnershipException(SerializationInfo info, StreamingContext context) : base(info, context) { }
	}
}

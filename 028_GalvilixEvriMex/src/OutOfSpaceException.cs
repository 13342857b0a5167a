using System;
using System.Runtime.Serialization;
using System.Security.Permissions;

namespace Galvilix.EvriMex
{
	/// <summary>
	/// The destination (or the local disk a restore writes to) has no room for the file.
	/// </summary>
	[PermissionSet( SecurityAction.LinkDemand, Name="FullTrust" )]
	[PermissionSet( SecurityAction.InheritanceDemand, Name="FullTrust" )]
	[Serializable()]
	public class OutOfSpaceException : FileStoreException
	{
		public OutOfSpaceException() : base() { }

		public OutOfSpaceException(string message) : base(message) { }

		public OutOfSpaceException(string message, Exception inner) : base(message, inner) { }

		public OutOfSpaceException(SerializationInfo info, StreamingContext context) : base(info, context) { }
	}
}

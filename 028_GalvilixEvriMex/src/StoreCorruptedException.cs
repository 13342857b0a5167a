using System;
using System.Runtime.Serialization;
using System.Security.Permissions;

namespace Galvilix.EvriMex
{
	/// <summary>
	/// The store's files or metadata are not as the store wrote them.
	/// </summary>
	[PermissionSet( SecurityAction.LinkDemand, Name="FullTrust" )]
	[PermissionSet( SecurityAction.InheritanceDemand, Name="FullTrust" )]
	[Serializable()]
	public class StoreCorruptedException : FileStoreException
	{
		public StoreCorruptedException() : base() { }

		public StoreCorruptedException(string message) : base(message) { }

		public StoreCorruptedException(string message, Exception inner) : base(message, inner) { }

		public StoreCorruptedException(SerializationInfo info, StreamingContext context) : base(info, context) { }
	}
}

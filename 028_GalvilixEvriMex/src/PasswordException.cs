using System;
using System.Runtime.Serialization;
using System.Security.Permissions;

namespace Galvilix.EvriMex
{
	/// <summary>
	/// The password given does not open the store's encryption key.
	/// </summary>
	[PermissionSet( SecurityAction.LinkDemand, Name="FullTrust" )]
	[PermissionSet( SecurityAction.InheritanceDemand, Name="FullTrust" )]
	[Serializable()]
	public class PasswordException : FileStoreException
	{
		public PasswordException() : base() { }

		public PasswordException(string message) : base(message) { }

		public PasswordException(string message, Exception inner) : base(message, inner) { }

		public PasswordException(SerializationInfo info, StreamingContext context) : base(info, context) { }
	}
}

using System;
using System.Runtime.Serialization;

namespace Galvilix.Utility
{
	/// <summary>
	/// A server refused the user name or password, or the sign-in has expired.
	/// </summary>
	[Serializable]
	public class LoginException : GalvilixException
	{
		public LoginException() : base() { }
		public LoginException(string message) : base(message) { }
		public LoginException(string message, Exception inner) : base(message, inner) { }
		protected LoginException(SerializationInfo info, StreamingContext context) : base(info, context) { }
	}
}

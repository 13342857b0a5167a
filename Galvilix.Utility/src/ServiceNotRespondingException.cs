using System;
using System.Runtime.Serialization;

namespace Galvilix.Utility
{
	/// <summary>
	/// A server the product talks to (the online service, an FTP site, the background service) does not answer.
	/// </summary>
	[Serializable]
	public class ServiceNotRespondingException : GalvilixException
	{
		public ServiceNotRespondingException() : base() { }
		public ServiceNotRespondingException(string message) : base(message) { }
		public ServiceNotRespondingException(string message, Exception inner) : base(message, inner) { }
		protected ServiceNotRespondingException(SerializationInfo info, StreamingContext context) : base(info, context) { }
	}
}

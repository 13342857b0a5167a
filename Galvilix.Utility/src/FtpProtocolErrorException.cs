using System;
using System.Runtime.Serialization;

namespace Galvilix.Utility
{
	/// <summary>
	/// The FTP site does not speak what was asked of it (FTPS, for one).
	/// </summary>
	[Serializable]
	public class FtpProtocolErrorException : GalvilixException
	{
		public FtpProtocolErrorException() : base() { }
		public FtpProtocolErrorException(string message) : base(message) { }
		public FtpProtocolErrorException(string message, Exception inner) : base(message, inner) { }
		protected FtpProtocolErrorException(SerializationInfo info, StreamingContext context) : base(info, context) { }
	}
}

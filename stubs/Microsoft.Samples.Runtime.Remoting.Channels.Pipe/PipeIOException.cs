// Stand-in for the Microsoft.Samples named-pipe remoting channel library (served by no registry), written from
// its callers: 021 FileCopyBackupProvider2 catches PipeIOException when the user-side store proxy at
// pipe://EvriMex_FS2Proxy/... cannot be reached.
using System;
using System.IO;
using System.Runtime.Serialization;

namespace Microsoft.Samples.Runtime.Remoting.Channels.Pipe
{
	/// <summary>A named pipe of the channel failed: the other end is not there or went away.</summary>
	[Serializable]
	public class PipeIOException : IOException
	{
		public PipeIOException() { }
		public PipeIOException(string message) : base(message) { }
		public PipeIOException(string message, Exception inner) : base(message, inner) { }
		protected PipeIOException(SerializationInfo info, StreamingContext context) : base(info, context) { }
	}
}

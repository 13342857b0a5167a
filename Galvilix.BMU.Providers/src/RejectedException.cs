using System;
using System.Runtime.Serialization;

namespace Galvilix.BMU.Providers
{
	/// <summary>
	/// The photo site refused a file for good (LanbetraBackupProvider: upload error codes 4, 13
	/// and 14), so sending it again would fail the same way.
	/// </summary>
	[Serializable]
	public class RejectedException : Exception
	{
		public RejectedException(string message) : base(message) { }
		protected RejectedException(SerializationInfo info, StreamingContext context) : base(info, context) { }
	}
}

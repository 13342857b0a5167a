using System;
using System.Runtime.Serialization;

namespace Galvilix.Utility
{
	/// <summary>
	/// A part of the installed product is missing or broken; the program tells the user and ends.
	/// </summary>
	[Serializable]
	public class InstallationException : GalvilixException
	{
		public InstallationException(string message)
			: base(message)
		{
		}

		protected InstallationException(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}
	}
}

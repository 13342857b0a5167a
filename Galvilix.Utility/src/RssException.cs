/*
 * An RssException is a GalvilixException raised for RSS failures. Callers must have full trust to
 * link to it or inherit from it.
 */
using System;

namespace Galvilix.Utility
{
	[System.Serializable]
	[System.Security.Permissions.PermissionSet(System.Security.Permissions.SecurityAction.LinkDemand, Name="FullTrust")]
	[System.Security.Permissions.PermissionSet(System.Security.Permissions.SecurityAction.InheritanceDemand, Name="FullTrust")]
	public class RssException : GalvilixException
	{
		public RssException()
		{
		}

		public RssException(String message)
			: base(message)
		{
		}

		public RssException(String message, Exception inner)
			: base(message, inner)
		{
		}

		/// <summary>
		/// This constructor lets the runtime rebuild the exception when it is deserialized.
		/// </summary>
		protected RssException(
		  System.Runtime.Serialization.SerializationInfo info,
		  System.Runtime.Serialization.StreamingContext context)
			: base(info, context)
		{
		}
	}
}

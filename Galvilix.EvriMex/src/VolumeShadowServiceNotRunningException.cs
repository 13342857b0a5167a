/*
 * Type meaning the background service is not running; every constructor passes its arguments
 * unchanged to CyviZoException, so callers can catch this case by type and keep LogEntry.
 */
using System;
using System.Security.Permissions;

namespace Galvilix.EvriMex
{
	[Serializable]
	[PermissionSetAttribute(SecurityAction.LinkDemand, Name = "FullTrust")]
	[PermissionSetAttribute(SecurityAction.InheritanceDemand, Name = "FullTrust")]
	public class VolumeShadowServiceNotRunningException : CyviZoException
	{
		public VolumeShadowServiceNotRunningException() : base()
		{}

		public VolumeShadowServiceNotRunningException(string message) : base(message)
		{}

		public VolumeShadowServiceNotRunningException(string message, string logEntry) : base(message, logEntry)
		{}

		public VolumeShadowServiceNotRunningException(string message, System.Exception inner) 
			: base(message, inner)
		{}

		public VolumeShadowServiceNotRunningException(System.Runtime.Serialization.SerializationInfo info, 
													 System.Runtime.Serialization.StreamingContext context) 
			: base(info, context) 
		{}

	}
}

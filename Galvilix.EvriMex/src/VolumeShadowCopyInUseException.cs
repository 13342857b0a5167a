/*
 * Thrown by CyviZoManager with the source file name as the message when a copy or checksum starts
 * while another copy still has mInUse set; the constructors add nothing to CyviZoException.
 */
using System;
using System.Security.Permissions;

namespace Galvilix.EvriMex
{
	[Serializable]
	[PermissionSetAttribute(SecurityAction.LinkDemand, Name = "FullTrust")]
	[PermissionSetAttribute(SecurityAction.InheritanceDemand, Name = "FullTrust")]
	public class VolumeShadowCopyInUseException : CyviZoException
	{
		public VolumeShadowCopyInUseException() : base()
		{}

		public VolumeShadowCopyInUseException(string message) : base(message)
		{}

		public VolumeShadowCopyInUseException(string message, string logEntry) : base(message, logEntry)
		{}

		public VolumeShadowCopyInUseException(string message, System.Exception inner) 
			: base(message, inner)
		{}

		public VolumeShadowCopyInUseException(System.Runtime.Serialization.SerializationInfo info, 
											 System.Runtime.Serialization.StreamingContext context) 
			: base(info, context) 
		{}
	}
}

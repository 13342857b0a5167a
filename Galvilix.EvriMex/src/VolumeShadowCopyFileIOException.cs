/*
 * Type for file I/O failures on shadow copies; every constructor passes its arguments unchanged to
 * CyviZoException, so it adds only a separate type to catch.
 */
using System;
using System.Security.Permissions;

namespace Galvilix.EvriMex
{
	[Serializable]
	[PermissionSetAttribute(SecurityAction.LinkDemand, Name = "FullTrust")]
	[PermissionSetAttribute(SecurityAction.InheritanceDemand, Name = "FullTrust")]
	public class VolumeShadowCopyFileIOException : CyviZoException
	{
		public VolumeShadowCopyFileIOException() : base()
		{}

		public VolumeShadowCopyFileIOException(string message) : base(message)
		{}

		public VolumeShadowCopyFileIOException(string message, string logEntry) : base(message, logEntry)
		{}

		public VolumeShadowCopyFileIOException(string message, System.Exception inner) 
			: base(message, inner)
		{}

		public VolumeShadowCopyFileIOException(System.Runtime.Serialization.SerializationInfo info, 
											  System.Runtime.Serialization.StreamingContext context) 
			: base(info, context) 
		{}
	}
}

/*
 * Declares two exception types that add nothing to ProviderException: every constructor passes its
 * arguments unchanged to the matching base constructor, so catch blocks can tell the cases apart
 * only by type. Both are serializable, and both demand full trust of any caller that links to them
 * and of any class that derives from them.
 */
using System;
using System.Runtime.Serialization;
using System.Security.Permissions;

using Galvilix.EvriMex.Providers;
using Galvilix.Utility;

namespace Galvilix.EvriMex.Providers
{
	#region ProviderException Class

	[Serializable, 
	 PermissionSetAttribute(SecurityAction.InheritanceDemand, Name="FullTrust"), 
	 PermissionSetAttribute(SecurityAction.LinkDemand, Name="FullTrust")]
	public class FileLockedProviderException : ProviderException
	{
		#region Constructors

		public FileLockedProviderException() { }
		
		public FileLockedProviderException(string message) : base(message) { }

		public FileLockedProviderException(string message, string logEntry)
			: base(message, logEntry) {}

		public FileLockedProviderException(string message, Exception inner)
			: base(message, inner) { }
		
		/// <summary>
		/// Deserialization constructor: a serializable exception needs it so the runtime can
		/// rebuild the object from stored data.
		/// </summary>
		public FileLockedProviderException(SerializationInfo info, StreamingContext context)
			: base(info, context) { }
	
		#endregion
	}

	[Serializable, 
	PermissionSetAttribute(SecurityAction.LinkDemand, Name="FullTrust"), 
	PermissionSetAttribute(SecurityAction.InheritanceDemand, Name="FullTrust")]
	public class ItemExceedsDriveFormatException : ProviderException
	{
		public ItemExceedsDriveFormatException() { }
		
		public ItemExceedsDriveFormatException(string message) : base(message) { }

		public ItemExceedsDriveFormatException(string message, string logEntry)
			: base(message, logEntry) { }

		public ItemExceedsDriveFormatException(string message, Exception inner)
			: base(message, inner) { }
		
		public ItemExceedsDriveFormatException(SerializationInfo info, StreamingContext context)
			: base(info, context) { }
	}

	#endregion
}

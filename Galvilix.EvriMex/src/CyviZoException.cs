/*
 * Exception for failures in the background-service copy layer, holding an optional LogEntry next
 * to the message; CyviZoManager wraps its remote and file errors in it. The FullTrust demands
 * require full trust from callers that link to it and from types that derive from it.
 */
using System;
using System.Security.Permissions;
using Galvilix.Utility;

namespace Galvilix.EvriMex
{
	[Serializable]
	[PermissionSetAttribute(SecurityAction.LinkDemand, Name = "FullTrust")]
	[PermissionSetAttribute(SecurityAction.InheritanceDemand, Name = "FullTrust")]
	public class CyviZoException : GalvilixException
	{
		/// <summary>
		/// Set only by the (message, logEntry) constructor and null otherwise.
		/// </summary>
		private string mLogEntry;
		public string LogEntry { get { return mLogEntry; } }

		public CyviZoException() : base()
		{}

		public CyviZoException(string message) : base(message)
		{}

		public CyviZoException(string message, string logEntry) : base(message)
		{
			mLogEntry = logEntry;
		}

		public CyviZoException(string message, System.Exception inner) 
			: base(message, inner)
		{}

		public CyviZoException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) 
			: base(info, context) 
		{
		}

		/// <summary>
		/// Writes LogEntry under the key "LogEntry" before the base class adds its own data.
		/// </summary>
		public override void GetObjectData(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
		{
			info.AddValue("LogEntry", mLogEntry, typeof(string));

			// after serializing locals, forward to base class
			base.GetObjectData(info, context);
		}
	}
}

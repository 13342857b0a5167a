using System;
using System.Runtime.Serialization;
using System.Security.Permissions;
using System.Security;

namespace Galvilix.EvriMex
{
	/// <summary>
	/// The exception that is thrown when a provider/filestore encounters a file that
	/// exceeds the maximum file size for the target drive.
	/// </summary>
	[Serializable()]
	[PermissionSet(SecurityAction.LinkDemand, Name="FullTrust")]
	[PermissionSet(SecurityAction.InheritanceDemand, Name="FullTrust")]
	public class FileSizeExceedsDriveFormatException : FileStoreException
	{
		/// <summary>
		/// Initializes a new instance of the FileSizeExceedsDriveFormatException class.
		/// </summary>
		public FileSizeExceedsDriveFormatException()
		{
		}

		/// <summary>
		/// Initializes a new instance of the FileSizeExceedsDriveFormatException class 
		/// with a specified error message.
		/// </summary>
		/// <param name="message">An error message.</param>
		public FileSizeExceedsDriveFormatException(string message) : base(message)
		{
		}

		/// <summary>
		/// Initializes a new instance of the FileSizeExceedsDriveFormatException class 
		/// with a specified message and log entry.
		/// </summary>
		/// <param name="message">The error message.</param>
		/// <param name="logEntry">The log entry to be written.</param>
		public FileSizeExceedsDriveFormatException(string message, string logEntry) : base(message, logEntry)
		{
		}

		/// <summary>
		/// Initializes a new instance of the FileSizeExceedsDriveFormatException class with a specified 
		/// error message and inner exception.
		/// </summary>
		/// <param name="message">Error message</param>
		/// <param name="inner">Inner exception</param>
		public FileSizeExceedsDriveFormatException(string message, Exception inner) : base(message, inner)
		{
		}

		/// <summary>
		/// Initializes a new instance of the FileSizeExceedsDriveFormatException class.
		/// </summary>
		/// <param name="info"></param>
		/// <param name="context"></param>
		public FileSizeExceedsDriveFormatException(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}
	}
}

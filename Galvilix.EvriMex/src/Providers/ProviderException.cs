/*
 * Defines the exceptions providers throw. ProviderException adds LogEntry, a second text kept
 * beside Message, and stores it in serialization data under the key "LogEntry" so it survives
 * crossing a remoting boundary. The subclasses only forward their constructors, so they differ by
 * type alone and callers pick a catch clause by kind. UserInterventionRequiredException also has a
 * ResultCode field that stays GeneralError unless a constructor taking a result sets it.
 */
using System;
using System.Resources;
using System.Runtime.Serialization;
using System.Security.Permissions;


namespace Galvilix.EvriMex.Providers
{
	/// <summary>
	/// Base of the errors a provider raises while it works an item. LogEntry is the text for the
	/// plan's log, beside the message for the user.
	/// </summary>
	[Serializable]
	[PermissionSet(SecurityAction.LinkDemand, Name="FullTrust"),
	PermissionSet(SecurityAction.InheritanceDemand, Name="FullTrust")]
	public class ProviderException : ApplicationException
	{
		/// <summary>
		/// Starts as an empty string, so LogEntry is not null unless a caller passes null; only the
		/// (message, logEntry) constructor and deserialization change it.
		/// </summary>
		private string mLogEntry = string.Empty;

		/// <summary>
		/// Read-only; fixed when the exception is built or deserialized.
		/// </summary>
		public string LogEntry
		{
			get { return mLogEntry; }
		}

		/// <summary>
		/// This constructor, like the message-only and inner-exception ones, leaves LogEntry empty.
		/// </summary>
		public ProviderException() : base()
		{
		}

		/// <summary>
		/// The message becomes Message; LogEntry stays empty.
		/// </summary>
		public ProviderException(string message) : base(message)
		{
		}

		/// <summary>
		/// The message goes to the base as Message and logEntry only to LogEntry, so the two texts
		/// stay apart.
		/// </summary>
		public ProviderException(string message, string logEntry) : base(message)
		{
			mLogEntry = logEntry;
		}

		/// <summary>
		/// Keeps the inner exception in the chain; LogEntry stays empty.
		/// </summary>
		public ProviderException(string message, Exception inner) : base(message, inner)
		{
		}

		/// <summary>
		/// The formatter calls this when the exception is deserialized; the base restores the
		/// message and inner exception before LogEntry is read.
		/// </summary>
		public ProviderException(SerializationInfo info, StreamingContext context) :
			base(info, context)
		{
			// The key must match the one written in GetObjectData; data without that entry makes
			// GetString throw SerializationException.
			mLogEntry = info.GetString("LogEntry");
		}

		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			// The base data is written first so the standard exception fields travel as well.
			base.GetObjectData(info, context);
			// Without this entry the deserialization constructor would fail on GetString.
			info.AddValue("LogEntry", mLogEntry);
		}
	}

	/// <summary>
	/// Exception to use when an item exception has occurred.
	/// </summary>
	[Serializable]
	[PermissionSet(SecurityAction.LinkDemand, Name="FullTrust"),
	PermissionSet(SecurityAction.InheritanceDemand, Name="FullTrust")]
	public class ItemException : ProviderException
	{
		/// <summary>
		/// Default ProviderException constructor.
		/// </summary>
		public ItemException() : base()
		{
		}

		/// <summary>
		/// ProviderException constructor with error message.
		/// </summary>
		/// <param name="message">Error message string.</param>
		public ItemException(string message) : base(message)
		{
		}

		/// <summary>
		/// ProviderException constructor with client-oriented error message and server-oriented error message.
		/// </summary>
		/// <param name="message">Error message string for client.</param>
		/// <param name="logEntry">Error message string for server.</param>
		public ItemException(string message, string logEntry) : base(message, logEntry)
		{
		}

		/// <summary>
		/// ProviderException constructor with error message and inner exception.
		/// </summary>
		/// <param name="message">Error message string.</param>
		/// <param name="inner">Inner exception.</param>
		public ItemException(string message, Exception inner) : base(message, inner)
		{
		}

		/// <summary>
		/// Constructor for exception deserialization.
		/// </summary>
		/// <param name="info">Serialized information about the exception being thrown.</param>
		/// <param name="context">Contextual information about the source or destination.</param>
		public ItemException(SerializationInfo info, StreamingContext context) :
			base(info, context)
		{
		}
	}


	/// <summary>
	/// Exception to use when the user needs to intervene before an operation can proceed.
	/// </summary>
	[Serializable]
	[PermissionSet(SecurityAction.LinkDemand, Name="FullTrust"),
	PermissionSet(SecurityAction.InheritanceDemand, Name="FullTrust")]
	public class UserInterventionRequiredException : ProviderException
	{
		/// <summary>
		/// ProviderException keyed to a Gartelix result code.
		/// </summary>
		public ResultCode Result = ResultCode.GeneralError;

		/// <summary>
		/// Default ProviderException constructor.
		/// </summary>
		public UserInterventionRequiredException() : base()
		{
		}
		/// <summary>
		/// ProviderException constructor with result code, error message, and server-oriented error message.
		/// </summary>
		/// <param name="result">ResultCode result code.</param>
		/// <param name="message">Error message string.</param>
		/// <param name="logEntry">Error message string for server.</param>
		public UserInterventionRequiredException(ResultCode result, string message, string logEntry)
			: base(message, logEntry)
		{
			// record our result
			Result = result;
		}

		/// <summary>
		/// ProviderException constructor with error message and server-oriented error message.
		/// </summary>
		/// <param name="message">Error message string for client.</param>
		/// <param name="logEntry">Error message string for server.</param>
		public UserInterventionRequiredException(string message, string logEntry) : base(message, logEntry)
		{
		}

		/// <summary>
		/// UserInterventionRequiredException constructor with server-oriented error message.
		/// </summary>
		/// <param name="logEntry">Error message string for server.</param>
		public UserInterventionRequiredException(string logEntry) : base("", logEntry)
		{
		}

		/// <summary>
		/// ProviderException constructor with result code, error message and inner exception.
		/// </summary>
		/// <param name="result">ResultCode result code.</param>
		/// <param name="message">Error message string.</param>
		/// <param name="inner">Inner exception.</param>
		public UserInterventionRequiredException(ResultCode result, string message, Exception inner)
			: base(message, inner)
		{
			// record our result
			Result = result;
		}

		/// <summary>
		/// Constructor for exception deserialization.
		/// </summary>
		/// <param name="info">Serialized information about the exception being thrown.</param>
		/// <param name="context">Contextual information about the source or destination.</param>
		public UserInterventionRequiredException(SerializationInfo info, StreamingContext context) :
			base(info, context)
		{
		}
	}



	/// <summary>
	/// Exception to use when the item is still changing and a restore operation cannot proceed.
	/// </summary>
	[Serializable]
	[PermissionSet(SecurityAction.LinkDemand, Name="FullTrust"),
	PermissionSet(SecurityAction.InheritanceDemand, Name="FullTrust")]
	public class NotReadyException : ProviderException
	{
		/// <summary>
		/// Default ProviderException constructor.
		/// </summary>
		public NotReadyException() : base()
		{
		}
		/// <summary>
		/// ProviderException constructor with error message.
		/// </summary>
		/// <param name="message">Error message string.</param>
		public NotReadyException(string message) : base(message)
		{
		}
		/// <summary>
		/// ProviderException constructor with client-oriented error message and server-oriented error message.
		/// </summary>
		/// <param name="message">Error message string for client.</param>
		/// <param name="logEntry">Error message string for server.</param>
		public NotReadyException(string message, string logEntry) : base(message, logEntry)
		{
		}

		/// <summary>
		/// ProviderException constructor with error message and inner exception.
		/// </summary>
		/// <param name="message">Error message string.</param>
		/// <param name="inner">Inner exception.</param>
		public NotReadyException(string message, Exception inner) : base(message, inner)
		{
		}

		/// <summary>
		/// Constructor for exception deserialization.
		/// </summary>
		/// <param name="info">Serialized information about the exception being thrown.</param>
		/// <param name="context">Contextual information about the source or destination.</param>
		public NotReadyException(SerializationInfo info, StreamingContext context) :
			base(info, context)
		{
		}
	}


	/// <summary>
	/// Exception to use when something is wrong with the restore operation.
	/// </summary>
	[Serializable]
	public class RestoreException : ProviderException
	{
		/// <summary>
		/// Default ProviderException constructor.
		/// </summary>
		public RestoreException() : base()
		{
		}
		/// <summary>
		/// ProviderException constructor with error message.
		/// </summary>
		/// <param name="message">Error message string.</param>
		public RestoreException(string message) : base(message)
		{
		}
		/// <summary>
		/// ProviderException constructor with client-oriented error message and server-oriented error message.
		/// </summary>
		/// <param name="message">Error message string for client.</param>
		/// <param name="logEntry">Error message string for server.</param>
		public RestoreException(string message, string logEntry) : base(message, logEntry)
		{
		}

		/// <summary>
		/// ProviderException constructor with error message and inner exception.
		/// </summary>
		/// <param name="message">Error message string.</param>
		/// <param name="inner">Inner exception.</param>
		public RestoreException(string message, Exception inner) : base(message, inner)
		{
		}

		/// <summary>
		/// Constructor for exception deserialization.
		/// </summary>
		/// <param name="info">Serialized information about the exception being thrown.</param>
		/// <param name="context">Contextual information about the source or destination.</param>
		public RestoreException(SerializationInfo info, StreamingContext context) :
			base(info, context)
		{
		}
	}



	/// <summary>
	/// Exception to use for abnormal conditions such as COM errors where we cannot determine
	/// more specific conditions.
	/// </summary>
	[Serializable]
	public class UnexpectedProviderException : ProviderException
	{
		/// <summary>
		/// Default UnexpectedProviderException constructor.
		/// </summary>
		public UnexpectedProviderException() : base()
		{
		}
		/// <summary>
		/// UnexpectedProviderException constructor with error message.
		/// </summary>
		/// <param name="message">Error message string.</param>
		public UnexpectedProviderException(string message) : base(message)
		{
		}
		/// <summary>
		/// UnexpectedProviderException constructor with client-oriented error message and server-oriented error message.
		/// </summary>
		/// <param name="message">Error message string for client.</param>
		/// <param name="logEntry">Error message string for server.</param>
		public UnexpectedProviderException(string message, string logEntry) : base(message, logEntry)
		{
		}

		/// <summary>
		/// UnexpectedProviderException constructor with error message and inner exception.
		/// </summary>
		/// <param name="message">Error message string.</param>
		/// <param name="inner">Inner exception.</param>
		public UnexpectedProviderException(string message, Exception inner) : base(message, inner)
		{
		}

		/// <summary>
		/// Constructor for exception deserialization.
		/// </summary>
		/// <param name="info">Serialized information about the exception being thrown.</param>
		/// <param name="context">Contextual information about the source or destination.</param>
		public UnexpectedProviderException(SerializationInfo info, StreamingContext context) :
			base(info, context)
		{
		}
	}
}

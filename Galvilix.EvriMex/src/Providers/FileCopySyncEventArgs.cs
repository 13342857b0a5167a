/*
 * Carries one file-copy sync notification: its sync type and event type, plus a file path, result,
 * message, progress percentage or attached object, depending on which constructor is used. Each
 * constructor sets only its own fields and leaves the rest at their defaults. PercentComplete
 * therefore reads 0, and GetAttachObject returns null, unless the matching constructor filled
 * them. The class is serializable so it can be passed across a remoting boundary; an attached
 * object then has to be serializable as well.
 */
using System;
using System.IO;
using System.Resources;
using System.Security.Permissions;
using System.Text;

using Galvilix.EvriMex.Utility;

namespace Galvilix.EvriMex.Providers
{
	#region FileCopySyncEventArgs class.
	/// <summary>
	/// Event Arguments for a directory/file enumeration completion.
	/// </summary>
	[Serializable]
	[PermissionSet(SecurityAction.LinkDemand, Name="FullTrust"),
	PermissionSet(SecurityAction.InheritanceDemand, Name="FullTrust")]
	public class FileCopySyncEventArgs : ProviderEventArgs
	{
		#region Fields
		/// <summary>
		/// Set only by the constructor that takes an object; null otherwise.
		/// </summary>
		private object mObject;
		/// <summary>
		/// Get attach object.
		/// </summary>
		/// <returns>Return an attached object.</returns>
		public object GetAttachObject()
		{
			// Returns the object as given, with no copy or type check.
			return mObject;
		}


		/// <summary>
		/// Set by every constructor and never changed afterwards.
		/// </summary>
		private FileCopySyncInfo.FCS_SyncTypes mSyncType;

		/// <summary>
		/// Set by every constructor and never changed afterwards.
		/// </summary>
		private FileCopySyncInfo.FCS_EventTypes mEventType;

		/// <summary>
		/// Percentage completion of the enumeration
		/// </summary>
		protected int mPercentComplete;

		/// <summary>
		/// Percentage completion of the enumeration
		/// </summary>
		public int PercentComplete
		{
			get
			{
				// Values above 100 are clamped: a stored 150 reads as 100 and 42 reads as 42;
				// negative values pass through unchanged.
				if (mPercentComplete <= 100)
				{
					return mPercentComplete;
				}
				else
				{
					return 100;
				}
			} // get
		} // PercentComplete


		/// <summary>
		/// FCS sync type.
		/// </summary>
		public FileCopySyncInfo.FCS_SyncTypes SyncType
		{
			get 
			{
				return mSyncType;
			}
		}

		/// <summary>
		/// FCS event type.
		/// </summary>
		public FileCopySyncInfo.FCS_EventTypes EventType
		{
			get
			{
				return mEventType;
			}
		}

		#endregion // Fields.

		#region Constructors.

		/// <summary>
		/// Constructor without any info.
		/// </summary>
		/// <param name="syncType">Sync type.</param>
		/// <param name="eventType">Event type.</param>
		/// <param name="result">Result code.</param>
		public FileCopySyncEventArgs(FileCopySyncInfo.FCS_SyncTypes syncType, FileCopySyncInfo.FCS_EventTypes eventType, ResultCode result)
			: base("", result, "")
		{
			// The base receives an empty path and message; the percentage stays 0 and no object is
			// attached.
			mSyncType = syncType;
			mEventType = eventType;
		} // FileCopySyncEventArgs()

		/// <summary>
		/// Constructor with file path and percent complete but without extra info message.
		/// </summary>
		/// <param name="syncType">Sync type.</param>
		/// <param name="eventType">Event type.</param>
		/// <param name="file">File path relative to the provider instance.</param>
		/// <param name="result">Result code.</param>
		/// <param name="percentComplete">Percentage complete.</param>
		public FileCopySyncEventArgs(FileCopySyncInfo.FCS_SyncTypes syncType, FileCopySyncInfo.FCS_EventTypes eventType, string file, ResultCode result, int percentComplete)
			: base(file, result, "")
		{
			mSyncType = syncType;
			mEventType = eventType;
			// The percentage is stored as given; clamping happens only when PercentComplete is
			// read.
			mPercentComplete = percentComplete;
		} // FileCopySyncEventArgs()

		/// <summary>
		/// Constructor with file path and message but without percent complete.
		/// </summary>
		/// <param name="syncType">Sync type.</param>
		/// <param name="eventType">Event type.</param>
		/// <param name="file">File path relative to the provider instance.</param>
		/// <param name="result">Result code.</param>
		/// <param name="message">A string message.</param>
		public FileCopySyncEventArgs(FileCopySyncInfo.FCS_SyncTypes syncType, FileCopySyncInfo.FCS_EventTypes eventType, string file, ResultCode result, string message)
			: base(file, result, message)
		{
			// This constructor leaves the percentage at 0.
			mSyncType = syncType;
			mEventType = eventType;
		} // FileCopySyncEventArgs()

		/// <summary>
		/// Constructor without file path and not percent complete.
		/// </summary>
		/// <param name="syncType">Sync type.</param>
		/// <param name="eventType">Event type.</param>
		/// <param name="result">Result code.</param>
		/// <param name="obj">Object.</param>
		public FileCopySyncEventArgs(FileCopySyncInfo.FCS_SyncTypes syncType, FileCopySyncInfo.FCS_EventTypes eventType, ResultCode result, object obj)
			: base("", result, "")
		{
			mSyncType = syncType;
			mEventType = eventType;
			// Only this constructor attaches an object; the path and message given to the base are
			// empty.
			mObject = obj;
		} // FileCopySyncEventArgs()

		#endregion // Constructors.

		/// <summary>
		/// Display this object in a readable format.
		/// </summary>
		/// <returns>String that readbly represents this object.</returns>
		public override string  ToString()
		{
			StringBuilder text = new StringBuilder();
			// Only the two enum values are printed, on two lines ("SyncType: …" then "EventType:
			// …"); the file, result, percentage and attached object are left out.
			text.AppendFormat("SyncType: {0}\nEventType: {1}", this.SyncType.ToString(), this.EventType.ToString());
			return (text.ToString());
		} // ToString()
	} // class FileCopySyncEventArgs
	#endregion // FileCopySyncEventArgs class.
} // namespace

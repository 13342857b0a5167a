using System;
using System.IO;
using Galvilix.Utility;
using Galvilix.EvriMex.Providers;

namespace Galvilix.EvriMex.MessageQueue
{
	/// <summary>
	/// A change to a file that is queued for the plans: the file, what happened to it, and, once
	/// routed, the plan (Provider) and rule it is queued for.
	/// </summary>
	[Serializable]
	public class Message : ICloneable
	{
		/// <summary>
		/// Created, Deleted, Changed and Renamed have the values of ChangeType (and of the file
		/// system watcher's change types), so a change event's type converts as it is. The other
		/// names the callers use for these four are the same values.
		/// </summary>
		public enum MessageTypes
		{
			Created = 1,
			Deleted = 2,
			Changed = 4,
			Renamed = 8,
			Configured = 16,
			ForceIndexing = 32,
			Processing = 64,

			Add = Created,
			CREATE = Created,
			Delete = Deleted,
			DELETE = Deleted,
			Change = Changed,
			MODIFY = Changed,
			Rename = Renamed,
			RENAME = Renamed
		}

		private string mPath;
		private string mName;
		private MessageTypes mType;
		private ulong mSize;
		private Guid mProvider = Guid.Empty;
		private Guid mRule = Guid.Empty;
		private Guid mMessageID = Guid.NewGuid();
		private string mAdditionalInfo;
		private DateTime mLastUpdatedTime = DateTime.Now;
		private ResultCode mResult;

		public Message()
		{
		}

		/// <summary>
		/// A change seen by the change manager. For a rename AdditionalInfo holds the old path.
		/// </summary>
		public Message(ChangeManagerEventArgs e)
		{
			ChangeMessage change = e.ChangeMessage;
			mPath = change.Path;
			mName = change.Name;
			mType = (MessageTypes)change.ChangeType;
			mAdditionalInfo = change.AdditionalInfo;
			if (File.Exists(mPath))
				mSize = (ulong)new FileInfo(mPath).Length;
		}

		/// <summary>
		/// A file a command found for its rules; the event's message is the file's path.
		/// </summary>
		public Message(ProgressEventArgs args)
		{
			mPath = args.Message;
			mName = System.IO.Path.GetFileName(mPath);
			mType = MessageTypes.Processing;
			if (File.Exists(mPath))
				mSize = (ulong)new FileInfo(mPath).Length;
		}

		public string Path
		{
			get { return mPath; }
			set { mPath = value; }
		}

		public string Name
		{
			get { return mName; }
			set { mName = value; }
		}

		public MessageTypes Type
		{
			get { return mType; }
			set { mType = value; }
		}

		public ulong Size
		{
			get { return mSize; }
			set { mSize = value; }
		}

		public Guid Provider
		{
			get { return mProvider; }
			set { mProvider = value; }
		}

		public Guid Rule
		{
			get { return mRule; }
			set { mRule = value; }
		}

		public Guid MessageID
		{
			get { return mMessageID; }
			set { mMessageID = value; }
		}

		public string AdditionalInfo
		{
			get { return mAdditionalInfo; }
			set { mAdditionalInfo = value; }
		}

		public DateTime LastUpdatedTime
		{
			get { return mLastUpdatedTime; }
			set { mLastUpdatedTime = value; }
		}

		public ResultCode Result
		{
			get { return mResult; }
			set { mResult = value; }
		}

		public object Clone()
		{
			return MemberwiseClone();
		}

		public override string ToString()
		{
			return String.Format("{0} {1}", mType, mPath);
		}
	}
}

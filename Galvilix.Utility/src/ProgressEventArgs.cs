using System;

namespace Galvilix.Utility
{
	/// <summary>
	/// A step of a long operation: a message, how far it has come in percent and what happened.
	/// </summary>
	[Serializable]
	public class ProgressEventArgs : EventArgs
	{
		public enum EventType
		{
			Message = 0,
			Error = 1,
			Done = 2,
			Cancel = 3,
			Restore = 4,
			Progress = 5,
			ReindexEnd = 6,
			// a verify found a file of a plan (Context: the RuleMatch[]), or a plan's folder is back
			Match = 7,
			ErrorCleared = 8,
		}

		public const EventType PROGRESS_EVENT_TYPE_MESSAGE = EventType.Message;
		public const EventType PROGRESS_EVENT_TYPE_ERROR = EventType.Error;
		public const EventType PROGRESS_EVENT_TYPE_COMPLETED = EventType.Done;
		public const EventType PROGRESS_EVENT_TYPE_CANCELLED = EventType.Cancel;

		private string mMessage;
		private int mPercent;
		private EventType mType;
		private object mContext;

		public ProgressEventArgs(string message, int percent, int type)
		{
			mMessage = message;
			mPercent = percent;
			mType = (EventType)type;
		}

		public ProgressEventArgs(string message, int percent, EventType type)
			: this(message, percent, (int)type)
		{
		}

		public string Message
		{
			get { return mMessage; }
		}

		public int Percent
		{
			get { return mPercent; }
		}

		public EventType Type
		{
			get { return mType; }
		}

		/// <summary>
		/// What the event is about beyond its message, e.g. the rules a verified file matches.
		/// </summary>
		public object Context
		{
			get { return mContext; }
			set { mContext = value; }
		}
	}
}

using System;
using Galvilix.EvriMex.Providers;

namespace Galvilix.EvriMex.MessageQueue
{
	/// <summary>
	/// One line of a plan's activity or error log. Elements with the same values are equal, which
	/// is how a dequeued message's line is found again.
	/// </summary>
	[Serializable]
	public struct QueueElement
	{
		public string Path;
		public ResultCode Result;
		public DateTime LastUpdatedTime;
		public Guid MessageID;
		public string AdditionalInfo;

		public QueueElement(string path, ResultCode result, DateTime lastUpdatedTime, Guid messageID, string additionalInfo)
		{
			Path = path;
			Result = result;
			LastUpdatedTime = lastUpdatedTime;
			MessageID = messageID;
			AdditionalInfo = additionalInfo;
		}

		public override string ToString()
		{
			return String.Format("{0} {1} {2}", LastUpdatedTime, Path, Result);
		}
	}
}

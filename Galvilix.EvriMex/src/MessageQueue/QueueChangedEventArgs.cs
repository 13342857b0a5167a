using System;

namespace Galvilix.EvriMex.MessageQueue
{
	/// <summary>
	/// Raised by a message sink controller when its pending queue changes.
	/// </summary>
	public delegate void QueueChangedEventHandler(object sender, QueueChangedEventArgs args);

	[Serializable]
	public class QueueChangedEventArgs : EventArgs
	{
		private QueueStats mStats;

		public QueueChangedEventArgs(QueueStats stats)
		{
			mStats = stats;
		}

		public QueueStats Stats
		{
			get { return mStats; }
		}
	}
}

using System;

namespace Galvilix.EvriMex
{
	/// <summary>
	/// How many messages wait in a queue and their total size.
	/// </summary>
	[Serializable]
	public struct QueueStats
	{
		public int count;
		public ulong bytes;
	}
}

using System;
using System.Collections;

namespace Galvilix.EvriMex
{
	/// <summary>
	/// The activity and error logs a ProxyMessageSinkController keeps for the UI, newest first.
	/// Callers lock SyncRoot around changes.
	/// </summary>
	[Serializable]
	public class ActiveArrayList2 : ArrayList
	{
	}
}

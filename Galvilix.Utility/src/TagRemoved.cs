using System;

namespace Galvilix.Utility
{
	/// <summary>
	/// Delegate used for calling external library method when USB device is removed.
	/// </summary>
	public delegate bool TagRemoved(string tag);
}

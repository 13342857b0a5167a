namespace Galvilix.Utility
{
	/// <summary>
	/// Provides information regarding a check for update
	/// </summary>
	public enum CheckUpdateResultCode
	{
		/// <summary>
		/// Check completed, updates found
		/// </summary>
		HasUpdates,
		/// <summary>
		/// Check completed, no updates found
		/// </summary>
		NoUpdates,
		/// <summary>
		/// Not connected to internet
		/// </summary>
		NotConnected,
		/// <summary>
		/// Check failed could not check for updates
		/// </summary>
		Failure
	}
}

/*
 * Outcome of an update check. Aliases reuse the value 0 of HasUpdates and take no number of their
 * own, so NoUpdates, NotConnected and Failure stay 1, 2 and 3.
 */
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
		/// The updater's names for HasUpdates: the check went through and offers a newer version
		/// </summary>
		Ok = HasUpdates,
		UP_TO_DATE = HasUpdates,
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

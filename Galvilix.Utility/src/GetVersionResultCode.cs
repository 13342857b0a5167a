namespace Galvilix.Utility
{
	/// <summary>
	/// Provides status for obtaining the current version of the hard drive
	/// </summary>
	public enum GetVersionResultCode
	{
		/// <summary>
		/// Obtained version
		/// </summary>
		Success,
		/// <summary>
		/// Not connected to the internet
		/// </summary>
		NotConnected,
		/// <summary>
		/// Failed to get the version
		/// </summary>
		Failure
	}
}

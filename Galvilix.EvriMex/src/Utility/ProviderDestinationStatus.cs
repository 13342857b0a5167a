using System.Windows.Forms;

namespace Galvilix.EvriMex.Utility
{
	/// <summary>
	/// Available is 0, so an unset status reads as Available.
	/// </summary>
	public enum ProviderDestinationStatus
	{
		Available,
		Unavailable,
		// the names the backup providers give the same two answers
		Valid = Available, Ok = Available, InvalidSpace = Unavailable, Fail = Unavailable,
		// the destination's space cannot be asked (QuickPick2), or it holds a plan that does not
		// fit the one being set up (SelectProviderType2: the provider has told the user)
		Unknown = 2,
		Incongruent = 3,
		// and the sync and online providers
		OK = Available, CONNECTED = Available, Valid_Destination = Available, DISCONNECTED = Unavailable, DestinationUnavailable = Unavailable
	}
}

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
		Valid = Available, Ok = Available, InvalidSpace = Unavailable, Fail = Unavailable
	}
}

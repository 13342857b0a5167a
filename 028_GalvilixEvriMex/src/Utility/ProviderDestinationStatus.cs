using System.Windows.Forms;

namespace Galvilix.EvriMex.Utility
{
	/// <summary>
	/// Available is 0, so an unset status reads as Available.
	/// </summary>
	public enum ProviderDestinationStatus
	{
		Available,
		Unavailable
	}
}

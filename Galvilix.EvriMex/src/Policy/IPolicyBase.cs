namespace Galvilix.EvriMex.Policy
{
	/// <summary>
	/// A policy that decides whether a file needs to be backed up now.
	/// </summary>
	public interface IPolicyBase
	{
		bool HasPolicy();
	}
}

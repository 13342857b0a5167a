/*
 * Callback signatures for status notifications, one without arguments and one carrying text.
 */
namespace Galvilix.Utility
{
	public delegate void DelegateUpdateStatus();
	public delegate void DelegateUpdateString(string s);
}

/*
 * Callback signature raised with arguments after a scan for a tag.
 */
namespace Galvilix.Utility
{
	public delegate void ScannedForTagAction(object sender, ScannedForTagActionEventArgs args);
}

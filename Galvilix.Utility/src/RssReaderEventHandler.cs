/*
 * Signature for handlers of RSS reader events, given sender and arguments.
 */
namespace Galvilix.Utility
{
	public delegate void RssReaderEventHandler(object sender, RssReaderEventArgs e);
}

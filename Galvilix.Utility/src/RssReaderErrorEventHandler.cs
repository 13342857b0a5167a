/*
 * Signature for handlers of RSS reader error events, given sender and arguments.
 */
namespace Galvilix.Utility
{
	public delegate void RssReaderErrorEventHandler(object sender, RssReaderErrorEventArgs e);
}

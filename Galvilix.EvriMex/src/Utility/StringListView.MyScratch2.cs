/*
 * Declares the event handler delegates for RSS reader events and for RSS reader errors.
 */
using System;
using System.Windows.Forms;
using System.Xml.Serialization;
using System.Xml.XPath;

namespace Galvilix.EvriMex.Utility
{
	public delegate void RssReaderEventHandler(Object sender, RssReaderEventArgs e);
	public delegate void RssReaderErrorEventHandler(Object sender, RssReaderErrorEventArgs e);
}

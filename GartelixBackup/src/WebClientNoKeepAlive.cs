using System;
using System.Net;
using Galvilix.Utility;

namespace Galvilix.BMU.Tools
{
	/// <summary>
	/// This class makes sure there is no keep alive header.
	/// </summary>
	internal class WebClientNoKeepAlive : WebClient
	{
		protected override WebRequest GetWebRequest(Uri address)
		{
			// This request is used only as the source of the headers WebClient applied. A second
			// request is built and returned instead.
			WebRequest request = base.GetWebRequest(address);
			WebHeaderCollection originalHeaders = request.Headers;
			if (request is HttpWebRequest)
			{
				HttpWebRequest httpWebRequest = (HttpWebRequest)base.GetWebRequest(address);
				// the headers have to be copied over because the Headers don't route correctly
				foreach (string key in originalHeaders)
				{
					if (key.ToUpper().Equals("ACCEPT"))
					{
						httpWebRequest.Accept = originalHeaders[key];
					}
					else if (key.ToUpper().Equals("CONTENT-TYPE"))
					{
						httpWebRequest.ContentType = originalHeaders[key];
					}
					else if (key.ToUpper().Equals("EXPECT"))
					{
						httpWebRequest.Expect = originalHeaders[key];
					}
					else if (key.ToUpper().Equals("IF-MODIFIED-SINCE"))
					{
						// Parsed with the current culture. An unparsable value throws
						// FormatException.
						httpWebRequest.IfModifiedSince = Convert.ToDateTime(originalHeaders[key]);
					}
					else if (key.ToUpper().Equals("REFERER"))
					{
						httpWebRequest.Referer = originalHeaders[key];
					}
					else if (key.ToUpper().Equals("TRANSFER-ENCODING"))
					{
						httpWebRequest.TransferEncoding = originalHeaders[key];
					}
					else if (key.ToUpper().Equals("USER-AGENT"))
					{
						httpWebRequest.UserAgent = originalHeaders[key];
					}
						// these are the forbidden headers
					else if (key.ToUpper().Equals("DATE") ||
						key.ToUpper().Equals("HOST") ||
						key.ToUpper().Equals("RANGE") ||
						key.ToUpper().Equals("CONNECTION") ||
						key.ToUpper().Equals("CONTENT-LENGTH"))
					{
						// skip these
					}
						// everything else
					else
					{
						httpWebRequest.Headers[key] = originalHeaders[key];
					}
				}
				// tell the webrequest not to use the Keep-Alive by default
				httpWebRequest.KeepAlive = false;
				request = httpWebRequest;
			}
			// Non-HTTP requests are returned unchanged.
			return request;
		}
	}

	// delegates
	public delegate void DelegateUpdateStatus();
	public delegate void DelegateUpdateString(string s);
}

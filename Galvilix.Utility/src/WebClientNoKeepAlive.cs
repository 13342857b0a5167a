/*
 * WebClient whose HTTP requests never reuse connections and use an adjustable timeout, which
 * starts at 30 seconds and is raised by IncreaseTimeout. Every request the client makes passes
 * through GetWebRequest. That method rebuilds it as an HttpWebRequest carrying the client's
 * headers and these settings. Non-HTTP requests pass through unchanged.
 */
using System;
using System.Net;

namespace Galvilix.Utility
{
	public class WebClientNoKeepAlive : WebClient
	{
		// 30 seconds for each complete path 
		private int mWebClientTimeout = 30*1000;

		public WebClientNoKeepAlive()
			: base()
		{
		}

		/// <summary>
		/// Add more time for time out for each successful access to the server.
		/// </summary>
		/// <param name="incrementalSize"></param>
		public void IncreaseTimeout( Int32 incrementalSize )
		{
			// Raises the timeout for requests created afterwards; two calls with 5000 take it from
			// 30000 ms to 40000 ms.
			mWebClientTimeout += incrementalSize;
		}

		protected override System.Net.WebRequest GetWebRequest(System.Uri address)
		{
			WebRequest request = base.GetWebRequest(address);
			WebHeaderCollection headers = request.Headers;
			if (request is System.Net.HttpWebRequest)
			{
				// Restricted headers are set through their HttpWebRequest properties, because
				// writing them into Headers throws. Date, Host, Range, Connection and
				// Content-Length are dropped, and every other header is copied as it is. Header
				// names are compared case-insensitively.
				HttpWebRequest httpWebRequest = (HttpWebRequest)base.GetWebRequest(address);

				// Iterate through all headers ...
				foreach (string headerkey in headers)
				{
					if (headerkey.ToUpper().Equals("ACCEPT"))
					{
						httpWebRequest.Accept = headers[headerkey];
					}
					else if (headerkey.ToUpper().Equals("CONTENT-TYPE"))
					{
						httpWebRequest.ContentType = headers[headerkey];
					}
					else if (headerkey.ToUpper().Equals("EXPECT"))
					{
						httpWebRequest.Expect = headers[headerkey];
					}
					else if (headerkey.ToUpper().Equals("IF-MODIFIED-SINCE"))
					{
						// A value that Convert.ToDateTime cannot parse throws FormatException out
						// of request creation.
						httpWebRequest.IfModifiedSince = System.Convert.ToDateTime(headers[headerkey]);
					}
					else if (headerkey.ToUpper().Equals("REFERER"))
					{
						httpWebRequest.Referer = headers[headerkey];
					}
					else if (headerkey.ToUpper().Equals("TRANSFER-ENCODING"))
					{
						httpWebRequest.TransferEncoding = headers[headerkey];
					}
					else if (headerkey.ToUpper().Equals("USER-AGENT"))
					{
						httpWebRequest.UserAgent = headers[headerkey];
					}
					else if ((headerkey.ToUpper().Equals("DATE"))
						||(headerkey.ToUpper().Equals("HOST"))
						||(headerkey.ToUpper().Equals("RANGE"))
						||(headerkey.ToUpper().Equals("CONNECTION"))
						||(headerkey.ToUpper().Equals("CONTENT-LENGTH")))
					{
						// Do nothing
					}
					else
					{
						httpWebRequest.Headers[headerkey] = headers[headerkey];
					}
				}
				httpWebRequest.KeepAlive = false;
				httpWebRequest.Timeout = mWebClientTimeout;
				httpWebRequest.AllowWriteStreamBuffering = true;
				httpWebRequest.AllowAutoRedirect = true;
				request = httpWebRequest;
			}
			return request;
		}
	}
}

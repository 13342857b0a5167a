using System;

namespace Galvilix.Utility
{
	/// <summary>
	/// Base class for all RssReader event arguments.
	/// </summary>
	public class RssReaderEventArgs : EventArgs
	{
		/// <summary>
		/// Public fields rather than properties; subscribers read them directly, and they can be
		/// null if null was passed in.
		/// </summary>
		public string mSiteName;
		public string mUrlName;

		/// <summary>
		/// Constructor for RssReaderEventArgs.
		/// </summary>
		/// <param name="siteName">The site that was read from.</param>
		/// <param name="urlName">The URL that was read.</param>
		public RssReaderEventArgs(string siteName, string urlName)
		{
			mSiteName = siteName;
			mUrlName = urlName;
		}
	}
}

using System;
using System.Diagnostics;

namespace Galvilix.Utility
{
	/// <summary>
	/// Opens a page in the user's web browser.
	/// </summary>
	public class InternetBrowser
	{
		public static bool LaunchBrowser(string url)
		{
			try
			{
				Process.Start(url);
				return true;
			}
			catch (Exception e)
			{
				DBG.ERROR("InternetBrowser::LaunchBrowser() - " + url + " - " + e.Message);
				return false;
			}
		}
	}
}

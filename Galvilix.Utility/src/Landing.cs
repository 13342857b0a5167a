using System;

namespace Galvilix.Utility
{
	/// <summary>
	/// Pages of the product's web site, reached through its landing page (Landing/URL in
	/// BackMeUp.xml), which redirects by page, build type, language and version.
	/// </summary>
	public class Landing
	{
		public enum PageType
		{
			privacy,
			update,
			Update = update,
			Uninstall,
			TBPrivacyPolicy,
		}

		/// <summary>
		/// The landing URL of the page with the build's details added.
		/// </summary>
		public static string LandingURL(PageType page)
		{
			string url = ConfigManager.Instance.GetSettingStr(ConfigManager.ConfigFile.BackMeUpXML, "Landing", "URL", null);
			return AddBuildDetails(url + "?page=" + page.ToString().ToLower());
		}

		private static string AddBuildDetails(string url)
		{
			return String.Format("{0}&build_type={1}&lang={2}&vers={3}", url, VersionInfo.GetBuildType(), Branding.Instance.Language, VersionInfo.GetBuildVersion());
		}

		public static bool DoRedirectLanding(PageType page)
		{
			return InternetBrowser.LaunchBrowser(LandingURL(page));
		}

		/// <summary>
		/// Opens a landing URL (one with a query) with the build's details added.
		/// </summary>
		public static bool DoRedirectLanding(string url)
		{
			return InternetBrowser.LaunchBrowser(AddBuildDetails(url));
		}
	}
}

using System;
using System.Reflection;

namespace Galvilix.Utility
{
	/// <summary>
	/// The version of this build and the kind of build (the OEM it is made for).
	/// </summary>
	public class VersionInfo
	{
		/// <summary>
		/// "major.minor.build.revision" of the product's assemblies.
		/// </summary>
		public static string GetBuildVersion()
		{
			return Assembly.GetExecutingAssembly().GetName().Version.ToString();
		}

		/// <summary>
		/// The build type of Update/BuildType in BackMeUp.xml, in lower case: "gartelix", "wd", "tb" ...
		/// </summary>
		public static string GetBuildType()
		{
			return ConfigManager.Instance.GetSettingStr(ConfigManager.ConfigFile.BackMeUpXML, BackMeUpConfigInfo.UpdateSection, BackMeUpConfigInfo.BuildType, string.Empty).ToLower();
		}
	}
}

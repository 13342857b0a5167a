using System;
using System.Collections.Specialized;
using Galvilix.Utility;

namespace Galvilix.BMU.Tools
{
	/// <summary>
	/// The install metric (anonymous id, version, build type) goes to the report server of
	/// BackMeUp.xml MetricUpdate/URL; the launcher sends it again at each start until the server has taken it.
	/// </summary>
	public class UpdateMetricManager
	{
		public const string InstallMetricSent = "InstallMetricSent";

		public void Update()
		{
			string url = ConfigManager.Instance.GetSettingStr(ConfigManager.ConfigFile.BackMeUpXML, BackMeUpConfigInfo.MetricUpdateSection, "URL", null);
			if (url == null || Convert.ToBoolean(RegistryConfigInfo.Instance.GetValue(InstallMetricSent, bool.FalseString)))
				return;
			try
			{
				NameValueCollection metric = new NameValueCollection();
				metric["anonymous_id"] = Convert.ToString(RegistryConfigInfo.Instance.GetValue(RegistryConfigInfo.AnonymousID, string.Empty));
				metric["version"] = VersionInfo.GetBuildVersion();
				metric["build_type"] = VersionInfo.GetBuildType();
				new WebClientNoKeepAlive().UploadValues(url, metric);
				RegistryConfigInfo.Instance.SetValue(InstallMetricSent, bool.TrueString);
				DBG.INFO("UpdateMetricManager::Update() - Install metric sent to " + url);
			}
			catch (Exception e)
			{
				DBG.ERROR("### UpdateMetricManager::Update() - " + e.Message);
			}
		}
	}
}

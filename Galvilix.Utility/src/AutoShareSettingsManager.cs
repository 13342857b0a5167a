using System;

namespace Galvilix.Utility
{
	/// <summary>
	/// Settings of the online service (share and online backup) from the AutoShare section of
	/// BackMeUp.xml.
	/// </summary>
	public class AutoShareSettingsManager
	{
		public static readonly AutoShareSettingsManager Instance = new AutoShareSettingsManager();

		private const string Section = "AutoShare";

		private AutoShareSettingsManager()
		{
		}

		/// <summary>
		/// Base address of the service's API; HttpConnect adds "/1.0/...".
		/// </summary>
		public string ServerUrl
		{
			get { return ConfigManager.Instance.GetSettingStr(ConfigManager.ConfigFile.BackMeUpXML, Section, "ServerUrl", string.Empty); }
		}

		/// <summary>
		/// "true" sends shared files over HTTP only, else WebDAV is tried first.
		/// </summary>
		public string HttpProtocol
		{
			get { return ConfigManager.Instance.GetSettingStr(ConfigManager.ConfigFile.BackMeUpXML, Section, "HttpProtocol", "false"); }
		}

		/// <summary>
		/// Milliseconds a web request may take before it fails.
		/// </summary>
		public int WebClientTimeout
		{
			get { return ConfigManager.Instance.GetSettingInt(ConfigManager.ConfigFile.BackMeUpXML, Section, "WebClientTimeout", 100000); }
		}

		/// <summary>
		/// The page where a user who forgot the password gets a new one (the sign-in form opens it).
		/// </summary>
		public string ForgetPasswordUrl
		{
			get { return ConfigManager.Instance.GetSettingStr(ConfigManager.ConfigFile.BackMeUpXML, Section, "ForgetPasswordUrl", string.Empty); }
		}
	}

	/// <summary>
	/// The kind of transfer a progress report of the online service is about; the name goes
	/// before the file in the report's key ("Upload:C:\a.jpg").
	/// </summary>
	public enum AutoShareTask
	{
		Upload,
		DOWNLOAD,
		evrimex_download,
		DataPersonal,
		FILE,
		// the task of a plan's settings while the configuration edits a subscription plan
		Subscription,
		// what the configuration wizard is opened for: publish or join a Sharing Circle, a sync plan
		Publisher,
		Subscriber,
		CreateCircle,
		JoinCircle,
		Sync,
		SUBSCRIBE
	}
}

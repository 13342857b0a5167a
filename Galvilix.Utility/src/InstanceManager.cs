using System;
using System.Collections;

namespace Galvilix.Utility
{
	/// <summary>
	/// The settings of each backup plan, kept in the plan's own file
	/// (ConfigManager.PathToInstanceSettings). Files read once are kept; LoadSettings reads a
	/// plan's file again.
	/// </summary>
	public class InstanceManager
	{
		public static readonly InstanceManager Instance = new InstanceManager();

		private Hashtable mSettings = new Hashtable();

		private InstanceManager()
		{
		}

		public XMLSettings.Settings LoadSettings(string instanceID)
		{
			lock (mSettings)
			{
				XMLSettings.Settings settings = new XMLSettings.Settings(string.Empty, ConfigManager.Instance.PathToInstanceSettings(instanceID));
				mSettings[instanceID] = settings;
				return settings;
			}
		}

		private XMLSettings.Settings GetSettings(string instanceID)
		{
			lock (mSettings)
			{
				XMLSettings.Settings settings = (XMLSettings.Settings)mSettings[instanceID];
				return settings != null ? settings : LoadSettings(instanceID);
			}
		}

		public string GetSettingStr(string instanceID, string section, string key, string defaultValue)
		{
			return GetSettings(instanceID).GetSettingStr(section, key, defaultValue);
		}

		public void SaveSettingStr(string instanceID, string section, string key, string value)
		{
			GetSettings(instanceID).SaveSettingStr(section, key, value);
		}

		public void SaveSettingInt(string instanceID, string section, string key, int value)
		{
			GetSettings(instanceID).SaveSettingInt(section, key, value);
		}

		public void DeleteKey(string instanceID, string section, string key)
		{
			GetSettings(instanceID).DeleteKey(section, key);
		}
	}
}

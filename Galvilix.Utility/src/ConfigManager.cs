using System;
using System.IO;
using System.Reflection;

namespace Galvilix.Utility
{
	/// <summary>
	/// Where the product keeps its files and what its settings files say. Machine-wide settings
	/// live in &lt;InstallDir&gt;\config\BackMeUp.xml, the user's in &lt;AppData&gt;\Gartelix\AutoBackup\UserPrefs.xml,
	/// branding in &lt;InstallDir&gt;\config\Branding.xml. Values the online service hands out at
	/// sign-in are kept for the life of the process.
	/// </summary>
	public class ConfigManager
	{
		/// <summary>
		/// The settings files. The names differ between the callers; each alias names one of the
		/// three files.
		/// </summary>
		public enum ConfigFile
		{
			BackMeUpXML,
			UserPrefs,
			Branding,

			App = UserPrefs, BMU = UserPrefs, BMUConfigFile = UserPrefs, Client = UserPrefs,
			Configuration = UserPrefs, FileFilter = UserPrefs, Monitor = UserPrefs,
			Settings = UserPrefs, USER = UserPrefs, User = UserPrefs, UserSettingsXml = UserPrefs,
			EvriMex = UserPrefs, EvriMexConfig = UserPrefs,

			CDAF_INI = BackMeUpXML, Config = BackMeUpXML, ConfigData = BackMeUpXML, Gartelix = BackMeUpXML,
			Global = BackMeUpXML, Instance = BackMeUpXML, LocalConfig = BackMeUpXML, MachineWide = BackMeUpXML,
			NEW_CONFIG_FILE = BackMeUpXML, Preferences = BackMeUpXML, ProviderService = BackMeUpXML,
			Server = BackMeUpXML, StoreConfig = BackMeUpXML,
		}

		/// <summary>
		/// The state of the online service as the last call saw it.
		/// </summary>
		public enum ServerStatus
		{
			Ok, GOOD, Available, Busy, NoResponse, NotAvailable, Unavailable, TIMEOUT, TimedOut, DOWN,
			BROKEN, Close, disable, StopAllTransfers, Connected, Connecting, Delaying, Disconnected,
			Maintenance, Resuming,
		}

		public enum OSSize
		{
			BIT32,
			BIT64,
		}

		public static readonly ConfigManager Instance = new ConfigManager();

		public static string CompanyName = "Gartelix";

		private string mProductName = "AutoBackup";
		private string mAppServerStatus = ServerStatus.Ok.ToString();

		private ConfigManager()
		{
		}

		#region Paths
		/// <summary>
		/// The folder the product's assemblies run from.
		/// </summary>
		public string InstallDir
		{
			get { return Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location); }
		}

		/// <summary>
		/// relativePath may use Windows separators, e.g. config\BackMeUp.xml.
		/// </summary>
		public string PathToConfig(string relativePath)
		{
			return Path.Combine(InstallDir, relativePath.Replace('\\', Path.DirectorySeparatorChar));
		}

		/// <summary>
		/// "Gartelix\AutoBackup": the product's folder below an application data folder.
		/// </summary>
		public string GetAppDataSubDir()
		{
			return Path.Combine(CompanyName, mProductName);
		}

		public string AppDataPath(string name)
		{
			string dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), GetAppDataSubDir());
			return Path.Combine(dir, name ?? string.Empty);
		}

		public string PathToUserData(string name)
		{
			return AppDataPath(name);
		}

		public string LogDir
		{
			get { return AppDataPath("logs"); }
		}

		/// <summary>
		/// Ends in a separator: callers append the plan id to it.
		/// </summary>
		public string InstanceDir
		{
			get { return AppDataPath("instances") + Path.DirectorySeparatorChar; }
		}

		/// <summary>
		/// &lt;InstanceDir&gt;&lt;id&gt;: the plan's folder, in lower case as the engine names it (Guid.ToString()).
		/// Plan ids are also written upper case, and paths here tell case: every file of a plan goes
		/// through here, so the plan keeps one folder.
		/// </summary>
		public string PathToInstance(string instanceID)
		{
			return Path.Combine(InstanceDir, instanceID.ToLower());
		}

		/// <summary>
		/// &lt;InstanceDir&gt;&lt;id&gt;\&lt;id&gt;.xml
		/// </summary>
		public string PathToInstanceSettings(string instanceID)
		{
			return Path.Combine(PathToInstance(instanceID), instanceID.ToLower() + ".xml");
		}

		public string PathToBackupSettings()
		{
			return Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), CompanyName), "BackupSettings.xml");
		}

		private string PathToFile(ConfigFile file)
		{
			switch (file)
			{
				case ConfigFile.UserPrefs:
					return AppDataPath(UserPrefsConfigInfo.UserPrefsXML);
				case ConfigFile.Branding:
					return PathToConfig(@"config\Branding.xml");
				default:
					return PathToConfig(BackMeUpConfigInfo.BackMeUpXML);
			}
		}
		#endregion

		#region Settings files
		/// <summary>
		/// A key missing from the user's file is read from BackMeUp.xml, which holds the defaults.
		/// </summary>
		public string GetSettingStr(ConfigFile file, string section, string key, string defaultValue)
		{
			string value = new XMLSettings.Settings(string.Empty, PathToFile(file)).GetSettingStr(section, key, null);
			if (value == null && file != ConfigFile.BackMeUpXML)
				value = new XMLSettings.Settings(string.Empty, PathToFile(ConfigFile.BackMeUpXML)).GetSettingStr(section, key, null);
			return value ?? defaultValue;
		}

		public int GetSettingInt(ConfigFile file, string section, string key, int defaultValue)
		{
			int value;
			return int.TryParse(GetSettingStr(file, section, key, null), out value) ? value : defaultValue;
		}

		public void SaveSettingStr(ConfigFile file, string section, string key, string value)
		{
			new XMLSettings.Settings(string.Empty, PathToFile(file)).SaveSettingStr(section, key, value);
		}

		public void SaveSettingInt(ConfigFile file, string section, string key, int value)
		{
			SaveSettingStr(file, section, key, value.ToString());
		}

		public string[,] GetSettingAll(ConfigFile file, string section)
		{
			return new XMLSettings.Settings(string.Empty, PathToFile(file)).GetSettingAll(section);
		}

		public void DeleteKey(ConfigFile file, string section, string key)
		{
			new XMLSettings.Settings(string.Empty, PathToFile(file)).DeleteKey(section, key);
		}
		#endregion

		#region Product
		public string ProductName
		{
			get { return mProductName; }
		}

		/// <summary>
		/// "Backup", "Sync" or "AutoShare", from ProductInfo in BackMeUp.xml.
		/// </summary>
		public string ProductType
		{
			get { return GetSettingStr(ConfigFile.BackMeUpXML, BackMeUpConfigInfo.ProductInfoSection, BackMeUpConfigInfo.ProductType, "Backup"); }
		}

		public string ProductLevel
		{
			get { return GetSettingStr(ConfigFile.BackMeUpXML, BackMeUpConfigInfo.ProductInfoSection, BackMeUpConfigInfo.ProductLevel, "0"); }
		}

		/// <summary>
		/// The registered product key, kept in the registry; empty until a registration succeeds.
		/// </summary>
		public string ProductKey
		{
			get { return (string)RegistryConfigInfo.Instance.GetValue(RegistryConfigInfo.ProductKey, string.Empty); }
			set { RegistryConfigInfo.Instance.SetValue(RegistryConfigInfo.ProductKey, value); }
		}

		public OSSize SystemSize
		{
			get { return IntPtr.Size == 8 ? OSSize.BIT64 : OSSize.BIT32; }
		}
		#endregion

		#region Online account
		public string ClientEmail
		{
			get { return (string)RegistryConfigInfo.Instance.GetValue(RegistryConfigInfo.OnlineLoginEmail, string.Empty); }
			set { RegistryConfigInfo.Instance.SetValue(RegistryConfigInfo.OnlineLoginEmail, value); }
		}

		public string UserName
		{
			get { return (string)RegistryConfigInfo.Instance.GetValue(RegistryConfigInfo.OnlineLoginName, string.Empty); }
			set { RegistryConfigInfo.Instance.SetValue(RegistryConfigInfo.OnlineLoginName, value); }
		}

		public string ClientID
		{
			get { return (string)RegistryConfigInfo.Instance.GetValue(RegistryConfigInfo.AnonymousID, string.Empty); }
		}

		public string FirstName;
		public string LastName;
		public bool KeepUserLoggedIn;
		public bool IsFromSplashScreen;
		// The online service's tokens (this computer's and the signed-in user's) are kept beside the
		// user name, where the backup service reads them to sign its calls to the online store.
		public string AccessToken
		{
			get { return (string)RegistryConfigInfo.Instance.GetValue("AccessToken", string.Empty); }
			set { RegistryConfigInfo.Instance.SetValue("AccessToken", value ?? string.Empty); }
		}

		public string AccessTokenSecret
		{
			get { return (string)RegistryConfigInfo.Instance.GetValue("AccessTokenSecret", string.Empty); }
			set { RegistryConfigInfo.Instance.SetValue("AccessTokenSecret", value ?? string.Empty); }
		}

		public string ConsumerKey
		{
			get { return (string)RegistryConfigInfo.Instance.GetValue("ConsumerKey", string.Empty); }
			set { RegistryConfigInfo.Instance.SetValue("ConsumerKey", value ?? string.Empty); }
		}

		public string ConsumerSecret
		{
			get { return (string)RegistryConfigInfo.Instance.GetValue("ConsumerSecret", string.Empty); }
			set { RegistryConfigInfo.Instance.SetValue("ConsumerSecret", value ?? string.Empty); }
		}

		public bool UnlimitSpace;
		public ulong AvailableStorage;
		public bool PrivateShare;
		#endregion

		#region Values the online service hands out
		public string API_Base_Url;
		public string API_Domain_Url;
		public string Domain_URL;
		public string Cookie_Name;
		public string File_Upload_Url;
		public string Gallery_Base_Url;
		public string XMPP_Domain;
		public string XMPP_Server;
		public string Account_News_Base_Topic;
		public string Account_News_Base_Url;
		public string User_News_Base_Topic;
		public string User_News_Base_Url;
		public string User_ShareFeed_Rss_Url;
		public int Max_Return_Count;
		public int Rss_Download_PollingTime;
		public int Rss_NewsFeed_PollingTime;
		public int Rss_ShareStatus_PollingTime;
		public string AccountDownloadPage;
		public string AccountOverviewPage;
		public string AccountProfilePage;
		public string AccountSettingsPage;
		public string BackupOverviewPage;
		public string BackupUsersPage;
		public string SendReceivePage;
		public string SendTrackPackage;
		public string SharePage;
		public string Print_URL;
		public bool Print_URL_Enabled;
		public string Video_Tutorial_URL;
		public bool Video_Tutorial_URL_Enabled;

		public string App_Server_Status
		{
			get { return mAppServerStatus; }
		}

		public void SetAppServerStatus(ServerStatus status)
		{
			mAppServerStatus = status.ToString();
		}
		#endregion
	}
}

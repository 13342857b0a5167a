/*
 * Holds the product's registry value names and the calls that read and write them. A single shared
 * instance is created when the type is initialized. Its constructor reads the base path from the
 * app configuration, derives every other path from it, and creates the product key under
 * HKEY_CURRENT_USER and a copy under HKEY_USERS\.DEFAULT. The Get, Set and Delete overloads differ
 * only in where the path starts: the product base under HKEY_CURRENT_USER, a caller path under
 * HKEY_CURRENT_USER, the product base under a caller root, or a caller path under a caller root.
 * Each call opens a key, does one step and turns any exception into defaultValue or false. Only
 * access and security exceptions are logged.
 */
using System;
using Microsoft.Win32;
using System.Security;
using System.Configuration;

namespace Galvilix.Utility
{
	/// <summary>
	/// Access to the product's registry settings.
	/// </summary>
	public class RegistryConfigInfo
	{
        // The actual registry key names that contain the product subkeys and individual values.
        public const string HKEY_LOCAL_MACHINE = @"HKEY_LOCAL_MACHINE";
        /// <summary>
        /// Used only as the text prefix of log messages in the caller-path overloads; the registry
        /// calls themselves start from Registry.CurrentUser, not from this string.
        /// </summary>
        public const string HKEY_CURRENT_USER = @"HKEY_CURRENT_USER";
        public const string HKEY_USERS = @"HKEY_USERS";

        /// <summary>
        /// Every caller shares this one instance and its computed paths. The constructor catches
        /// its own failures, so the instance exists even when its paths stay empty and
        /// RegistryExists() reports false.
        /// </summary>
        public static readonly RegistryConfigInfo Instance = new RegistryConfigInfo();

        // Folder name where to save Restore folder in case user does not select any folder
        public const string Admin = "admin";

        //AnonymousID value.
        public const string AnonymousID = "AnonymousID";

		//AutoStart value.
		public const string AutoStart = "AutoStart";

		//ScheduleVerifyTime value.
        public const string ScheduleVerifyTime = "ScheduleVerifyTime";

        //StartupDelayFlag value.
        public const string StartupDelayFlag = "StartupDelayFlag";

        //BackupRuleUpdated value.
        public const string BackupRuleUpdated = "BackupRuleUpdated";

        //ConfigManagerPath value.
        public const string ConfigManagerPath = "ConfigManagerPath";

        //ConfigWizard value.
        public const string ConfigWizard = "ConfigWizard";

        //CurrentPlan value.
        public const string CurrentPlan = "CurrentPlan";

        //CurrentPath value.
        public const string CurrentPath = "CurrentPath";

        //CurrentManifest value.
        public const string CurrentManifest = "CurrentManifest";

        //EmailSent value.
        public const string EmailSent = "EmailSent";

        //Expiration value.
        public const string Expiration = "Expiration";
        /// <summary>
        /// Each edition-suffixed name is an independent registry value: writing ExpirationPro
        /// leaves Expiration and the other editions untouched. The ExpirationDate, FirstTimeConfig
        /// and ProductKey groups below follow the same pattern.
        /// </summary>
        public const string ExpirationInstant = "ExpirationInstant";
        public const string ExpirationOnlinePlus = "ExpirationOnlinePlus";
        public const string ExpirationStandard = "ExpirationStandard";
        public const string ExpirationPremium = "ExpirationPremium";
        public const string ExpirationPro = "ExpirationPro";

        //ExpirationDate value.
        public const string ExpirationDate = "ExpirationDate";
        public const string ExpirationDateInstant = "ExpirationDateInstant";
        public const string ExpirationDateOnlinePlus = "ExpirationDateOnlinePlus";
        public const string ExpirationDateStandard = "ExpirationDateStandard";
        public const string ExpirationDatePremium = "ExpirationDatePremium";
        public const string ExpirationDatePro = "ExpirationDatePro";

        //ExpireReminderTime value.
        public const string ExpireReminderTime = "ExpireReminderTime";

        //ESellerIdSelection value.
        public const string ESellerIdSelection = "ESellerIdSelection";

        //DriveToConfigure value.
        public const string DriveToConfigure = "DriveToConfigure";

        //FirstTimeConfig value.
        public const string FirstTimeConfig = "FirstTimeConfig";
        public const string FirstTimeConfigInstant = "FirstTimeConfigInstant";
        public const string FirstTimeConfigStandard = "FirstTimeConfigStandard";
        public const string FirstTimeConfigOnlinePlus = "FirstTimeConfigOnlinePlus";
        public const string FirstTimeConfigPremium = "FirstTimeConfigPremium";
        public const string FirstTimeConfigPro = "FirstTimeConfigPro";

        //InstallDir value.
        public const string InstallDir = "InstallDir";

        //KeepInformed value.
        public const string KeepInformed = "KeepInformed";

        //LastBackup value.
        public const string LastBackup = "LastBackup";

        //LastRemindTime value.
        public const string LastRemindTime = "LastRemindTime";

        //NextUpdateCheck value.
        public const string NextUpdateCheck = "NextUpdateCheck";

        //OutlookInterval value.
        public const string OutlookInterval = "OutlookInterval";

        //OutlookLocation value.
        public const string OutlookLocation = "OutlookLocation";
        
        //used to track whether the product has been configured by end user to back up to a device
        public const string WDDriveInfo = "WDDriveInfo";
        public const string FullRegDrive = "FullRegDrive"; 

        //Drive data values.
        public const string WDPID = "WDPID";
        /// <summary>
        /// With WDPID above, each drive family uses the same set of names: a DriveInfo value plus
        /// PID, VID and SN values, each a separate value name under whatever key the caller passes.
        /// </summary>
        public const string WDVID = "WDVID";
        public const string WDSN = "WDSN";
        
        //Drive data values.
        public const string ZentaVelDriveInfo = "ZentaVelDriveInfo";
        public const string ZentaVelPID = "ZentaVelPID";
        public const string ZentaVelVID = "ZentaVelVID";
        public const string ZentaVelSN = "ZentaVelSN";

        //Drive data values.
        public const string BTDriveInfo = "BTDriveInfo";
        public const string BTPID = "BTPID";
        public const string BTVID = "BTVID";
        public const string BTSN = "BTSN";

        //Drive data values.
        public const string ElbenorDriveInfo = "ElbenorDriveInfo";
        public const string ElbenorPID = "ElbenorPID";
        public const string ElbenorVID = "ElbenorVID";
        public const string ElbenorSN = "ElbenorSN";

        //Drive data values.
        public const string DalvetiaDriveInfo = "DalvetiaDriveInfo";
        public const string DalvetiaPID = "DalvetiaPID";
        public const string DalvetiaVID = "DalvetiaVID";
        public const string DalvetiaSN = "DalvetiaSN";

        /// <summary>
        /// Stands apart from the ProductKey group below and has no edition-suffixed variants here.
        /// </summary>
        public const string OnlineSubscriptionProductKey = "OnlineSubscriptionProductKey";

        //ProductKey value.
        public const string ProductKey = "ProductKey";
        public const string ProductKeyInstant = "ProductKeyInstant";
        public const string ProductKeyOnlinePlus = "ProductKeyOnlinePlus";
        public const string ProductKeyStandard = "ProductKeyStandard";
        public const string ProductKeyPremium = "ProductKeyPremium";
        public const string ProductKeyPro = "ProductKeyPro";

        //ProductVersion value.
        public const string ProductVersion = "ProductVersion";

        // ProgressWindow setting
        public const string ProgressWindow = "ProgressWindow";

        //RecommendVerify value.
        public const string RecommendVerify = "RecommendVerify";

        //RestoreFileInstanceId, RestoreFolderId, RestoreFolderDeletionDate are used when it restores last deleted file/folder
        //It deletes these values every time before recording. Also it deletes these values when computer starts because if it 
        //did not get restored by computer end, it could be cancelled or failed.
        public const string RestoreFileInstanceId = "RestoreFileInstanceId";
        public const string RestoreFolderId = "RestoreFolderId";
        public const string RestoreFolderDeletionDate = "RestoreFolderDeletionDate";

        //ServiceRunning value.
        public const string ServiceRunning = "ServiceRunning";

        //UpdateURL value.
        public const string UpdateURL = "updateURL";

        //UninstallURL value.
        public const string UninstallURL = "uninstallURL";

        //UpgradeKey value.
        public const string UpgradeKey = "UpgradeKey";

        //ShellExtension params.
        public const string ABShellExtRequest = "Request";
        /// <summary>
        /// As with ABShellExtRequest above, the stored value name differs from the constant name:
        /// this one reads and writes UserSelectedPath.
        /// </summary>
        public const string ASShellExtRequest = "UserSelectedPath";

        //Keynames in Backup Plans
        public const string StartupShortcutKeyName = "StartupShortcut";
        public const string OnlineLoginName = "OnlineLoginName";
        public const string OnlineLoginEmail = "OnlineLoginEmail";
        public const string UpdateReminderTime = "UpdateReminderTime";
        public const string DownloadingUpdate = "DownloadingUpdate";
        public const string DisplayConfigScreenAtStartup = "DisplayConfigScreenAtStartup";
        public const string LastPlanLogTime = "LastPlanLogTime";
        /// <summary>
        /// The stored value name is PlanLogIdleTime although the constant is spelled
        /// PlanLogIdlTime; code that reads the registry by a literal string must use the stored
        /// spelling.
        /// </summary>
        public const string PlanLogIdlTime = "PlanLogIdleTime";
        public const string SentRegisterLog = "SentRegisterLog";

        public const string iTunesIntervalTime = "iTunesIntervalTime";
        public const string iTunesIdleTime = "iTunesIdleTime";

        public const string RegistrationDate = "RegistrationDate";
        public const string MigrateStandardPlanToProPre = "MigrateStandardPlanToProPre";

        public const string PdfFormat = "PdfFormat";

        public const int ExpirationPeriod = 31; // 31 days

        /// <summary>
        /// Handle to the .DEFAULT copy under HKEY_USERS, kept open for the object's lifetime; it
        /// stays null if the constructor throws before or during its creation.
        /// </summary>
        private Microsoft.Win32.RegistryKey mUsers;
        /// <summary>
        /// Holds the handle created for the product key under HKEY_CURRENT_USER, already closed by
        /// the constructor. It serves as the non-null marker for RegistryExists() and as the source
        /// of Name in the log text of the product-key overloads.
        /// </summary>
        private Microsoft.Win32.RegistryKey mCurrentUser;
        
        /// <summary>
        /// These start as String.Empty, so if reading the configuration or building the paths
        /// throws, the properties below return empty strings rather than null.
        /// </summary>
        private string mRegistryBase = String.Empty;
        private string mUsersRegistryBase = String.Empty;
        private string mUsersRegistryBaseStartupShortcut = String.Empty;
        private string mShellExtKey = String.Empty;
        private string mBackupPlans = String.Empty;

		/// <summary>
		/// Singleton instance of the class.
		/// </summary>
        private RegistryConfigInfo()
        {
            // Any failure here is logged and swallowed, which leaves mCurrentUser or mUsers null. The
            // product key comes first, so a user who may not write the default profile hive still has it.
            // Callers should check RegistryExists() before relying on the cached-key helpers.
            try
            {
                // AppSettings reads the application's configuration file. A malformed file makes
                // this throw, and the catch then leaves every path empty and both handles null.
                string appSettingBase = ConfigurationManager.AppSettings["Gartelix.RegistryBase"];

                if (null == appSettingBase || 0 == appSettingBase.Length)
                {
                    // The fallback covers both a missing setting and an empty one, so an empty
                    // config entry cannot produce a path that starts at the hive root.
                    appSettingBase = @"Software\Gartelix\AutoBackup";
                }

                // Every derived path hangs off this value. For example, the fallback base gives
                // Software\Gartelix\AutoBackup\CurrentVersion, and Plans then sits under that.
                mRegistryBase = appSettingBase + @"\CurrentVersion";
                // HKEY_USERS\.DEFAULT is the default user profile. If the setting is Software\X\Y,
                // this becomes .DEFAULT\Software\X\Y\CurrentVersion, and the next line adds
                // \StartupShortcut to it.
                mUsersRegistryBase = @".DEFAULT\" + mRegistryBase;
                mUsersRegistryBaseStartupShortcut = mUsersRegistryBase + @"\" + StartupShortcutKeyName;
                // ShellExtension hangs under the HKEY_CURRENT_USER base, not under the .DEFAULT
                // copy.
                mShellExtKey = mRegistryBase + @"\ShellExtension";
                mBackupPlans = mRegistryBase + @"\Plans";

                // The product key is closed at once: while a key is open, Mono's registry keeps what
                // this process read and never sees values another process (the monitor, the
                // service) writes later. GetValue and SetValue open it for each call.
                mCurrentUser = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(mRegistryBase, RegistryKeyPermissionCheck.ReadWriteSubTree);
                mCurrentUser.Close();

                // CreateSubKey opens the key, or creates it if it is absent. The HKEY_USERS handle
                // stays open for the life of the singleton and is never disposed here.
                mUsers = Microsoft.Win32.Registry.Users.CreateSubKey(mUsersRegistryBase, RegistryKeyPermissionCheck.ReadWriteSubTree);
            }
            catch (Exception exp)
            {
                // The exception text goes to DBG.ERROR and is not rethrown, so users of Instance
                // never see construction errors. Which fields got set depends on where the throw
                // happened: a failure creating the HKEY_USERS key leaves the paths filled and
                // mCurrentUser set, but mUsers null.
                DBG.ERROR("### RegistryConfigInfo::RegistryConfigInfo() - " + exp.ToString());
            }
            
        }

        /// <summary>
        /// Relative to HKEY_CURRENT_USER in the product-key overloads. The string is fixed after
        /// construction, so every read returns the same value.
        /// </summary>
        public string RegistryBase
        {
            get
            {
                return mRegistryBase;
                
            }

        }

        /// <summary>
        /// Relative to the HKEY_USERS root, not to HKEY_CURRENT_USER. Passing it to the registryLoc
        /// overloads that start at HKEY_CURRENT_USER would look for a .DEFAULT subkey inside the
        /// current user's hive.
        /// </summary>
        public string UsersRegistryBase
        {
            get
            {
                return mUsersRegistryBase;
            }

        }

        /// <summary>
        /// Also rooted at HKEY_USERS, so it names the StartupShortcut key only when combined with
        /// Registry.Users, for example through GetValue(Registry.Users,
        /// UsersRegistryBaseStartupShortcut, key, defaultValue).
        /// </summary>
        public string UsersRegistryBaseStartupShortcut
        {
            get
            {
                return mUsersRegistryBaseStartupShortcut;
            }
        }

        /// <summary>
        /// Rooted at HKEY_CURRENT_USER. For example, GetValue(ShellExtKey, ABShellExtRequest, null)
        /// reads the Request value under ...\CurrentVersion\ShellExtension.
        /// </summary>
        public string ShellExtKey
        {
            get
            {
                return mShellExtKey;
            }
        }

        /// <summary>
        /// The Plans key under the HKEY_CURRENT_USER base. DeleteSubKey("Plans") targets the same
        /// key but fails while any plan subkeys remain, because it does not delete a tree.
        /// </summary>
        public string BackupPlans
        {
            get
            {
                return mBackupPlans;
            }
        }

        #region GetValue / SetValue
        /// <summary>
        /// Checks if the product registry key is available for the current user.
        /// </summary>
        /// <returns>true if exists, otherwise false.</returns>
        public bool RegistryExists()
        {
            // True means the constructor managed to create or open the product key once. That
            // handle is closed by now, so this says nothing about whether the key still exists;
            // the overload that takes a path does a live check.
            return (mCurrentUser != null);
        }

        /// <summary>
        /// Checks if the specified registry key exists for the current user.
        /// </summary>
        /// <returns>true if exists, otherwise false.</returns>
        public bool RegistryExists(string registryLoc)
        {
            try
            {
                // Opens the path read-only, tests for a non-null handle and disposes it at once.
                // Any exception, such as a null path or denied access, counts as not existing.
                using (RegistryKey currentUser = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(registryLoc))
                {
                    if (null != currentUser)
                    {
                        return true;
                    }

                    return false;
                }
            }
            catch
            {
                return false;
            }
        }

        public bool RegistryExists(RegistryKey registry, string registryLoc)
        {
            try
            {
                // Same check against a caller-supplied root, e.g. Registry.Users with
                // UsersRegistryBase. A null root throws inside the try and also yields false.
                using (RegistryKey currentUser = registry.OpenSubKey(registryLoc))
                {
                    if (null != currentUser)
                    {
                        return true;
                    }

                    return false;
                }
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Gets a registry value from the product subkey.
        /// </summary>
        /// <param name="key">The registry value key.</param>
        /// <param name="defaultValue">The default value for the key if not found in the registry.</param>
        /// <returns>The registry value.</returns>
        public object GetValue(string key, object defaultValue)
        {
            try
            {
                // A missing value returns defaultValue. The key is opened for each read, as
                // SetValue opens it for each write: a handle kept open does not see later writes
                // (Mono's registry), and a missing key gives defaultValue through the catch below.
                using (RegistryKey currentUser = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(mRegistryBase))
                {
                    // The result is the stored object, such as a boxed int for a DWORD or a string
                    // for REG_SZ, so callers cast it themselves.
                    return currentUser.GetValue(key, defaultValue);
                }
            }
            catch (Exception exp)
            {
                // Only access and security failures are logged. A missing product key surfaces as
                // a NullReferenceException from the null handle and returns defaultValue with no
                // log entry.
                if (exp is System.UnauthorizedAccessException ||
                   exp is System.Security.SecurityException)
                {
                    DBG.ERROR("RegistryConfigInfo::GetValue() - Error getting value from registry: "
                        + String.Format("registry location = {0}, key = {1}, defautValue = {2} - ", mCurrentUser.Name, key, defaultValue)
                        + exp.ToString());
                }

                return defaultValue;
            }
        }

        /// <summary>
        /// Sets a registry value in the product subkey.
        /// </summary>
        /// <param name="key">The registry value key.</param>
        /// <param name="value">The registry value to set.</param>
        public bool SetValue(string key, object value)
		{
            try
            {
                // CreateSubKey recreates the product key if another process deleted it, so a write
                // does not depend on the constructor's earlier creation.
                using (RegistryKey currentUser = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(mRegistryBase))
                {
                    // The value kind follows the object's runtime type: an int becomes a DWORD and
                    // a string a REG_SZ. A null value throws ArgumentNullException, which is not
                    // logged, and the method returns false.
                    currentUser.SetValue(key, value);
                    return true;
                }
            }
            catch (Exception exp)
            {
                // Every failure returns false but only access and security failures are logged, so
                // callers must check the result to know the write happened.
                if (exp is System.UnauthorizedAccessException ||
                   exp is System.Security.SecurityException)
                {
                    DBG.ERROR("RegistryConfigInfo::SetValue() - Error setting value to registry: "
                        + String.Format("registry location = {0}, key = {1}, value = {2} - ", mCurrentUser.Name, key, value)
                        + exp.ToString());
                }

                return false;
            }
        }

        /// <summary>
        /// Returns true only once the value is actually removed. A missing value and a missing
        /// product key both return false.
        /// </summary>
        public bool DeleteValue(string key)
        {
            try
            {
                // throwOnMissingValue is true, so a missing value throws ArgumentException. That
                // exception is swallowed without logging, and the method returns false. The key is
                // opened afresh, as GetValue opens it: a handle kept open does not see later writes.
                using (RegistryKey currentUser = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(mRegistryBase, true))
                {
                    currentUser.DeleteValue(key, true);
                    return true;
                }
            }
            catch (Exception exp)
            {
                if (exp is System.UnauthorizedAccessException ||
                    exp is System.Security.SecurityException)
                {
                    DBG.ERROR("RegistryConfigInfo::DeleteValue() - Error deleting value from registry: "
                        + String.Format("registry location = {0}, key = {1} - ", mCurrentUser.Name, key)
                        + exp.ToString());
                }

                return false;
            }
            
		}

        /// <summary>
        /// key is relative to the product base, e.g. "Plans" names ...\CurrentVersion\Plans; a key
        /// containing backslashes names a deeper key.
        /// </summary>
        public bool DeleteSubKey(string key)
        {
            try
            {
                // throwOnMissingSubKey is true. The call also fails when the subkey still has
                // child keys, and both cases return false. The key is opened afresh, as DeleteValue
                // opens it: the handle the constructor kept is closed.
                using (RegistryKey currentUser = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(mRegistryBase, true))
                {
                    currentUser.DeleteSubKey(key, true);
                    return true;
                }
            }
            catch (Exception exp)
            {
                if (exp is System.UnauthorizedAccessException ||
                    exp is System.Security.SecurityException)
                {
                    DBG.ERROR("RegistryConfigInfo::DeleteSubKey() - Error deleting subkey from registry: "
                        + String.Format("registry location = {0}, key = {1} - ", mCurrentUser.Name, key)
                        + exp.ToString());
                }

                return false;
            }

        }

        /// <summary>
        /// registryLoc is relative to the HKEY_CURRENT_USER root, not to the product base. The key
        /// is opened with write access even for a read, so a key the user may read but not write
        /// gives a logged SecurityException and defaultValue.
        /// </summary>
        public object GetValue(string registryLoc, string key, object defaultValue)
		{
            try
            {
                using (RegistryKey currentUser = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(registryLoc, true))
                {
                    object value = currentUser.GetValue(key, defaultValue);
                    // Close releases the handle before the using block disposes it; the second
                    // release has no further effect.
                    currentUser.Close();
                    return value;
                }
            }
            catch (Exception exp)
            {
                if (exp is System.UnauthorizedAccessException ||
                   exp is System.Security.SecurityException)
                {
                    DBG.ERROR("RegistryConfigInfo::GetValue() - Error getting value from registry: "
                        + String.Format("registry location = {0}, key = {1}, defaultValue = {2} - ", System.IO.Path.Combine(HKEY_CURRENT_USER, registryLoc), key, defaultValue)
                        + exp.ToString());
                }

                return defaultValue;
            }
		}

        /// <summary>
        /// Creates every missing key along registryLoc before writing; for Software\A\B both A and
        /// B are made if absent, so a true result means the whole path now exists.
        /// </summary>
        public bool SetValue(string registryLoc, string key, object value)
		{
            try
            {
                using (RegistryKey currentUser = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(registryLoc))
                {
                    currentUser.SetValue(key, value);
                    currentUser.Close();
                    return true;
                }
            }
            catch (Exception exp)
            {
                if (exp is System.UnauthorizedAccessException ||
                   exp is System.Security.SecurityException)
                {
                    DBG.ERROR("RegistryConfigInfo::SetValue() - Error setting value to registry: "
                        + String.Format("registry location = {0}, key = {1}, value = {2} - ", System.IO.Path.Combine(HKEY_CURRENT_USER, registryLoc), key, value)
                        + exp.ToString());
                }

                return false;
            }
		}

        /// <summary>
        /// Same rules as DeleteValue(key), but under a caller path rooted at HKEY_CURRENT_USER. A
        /// missing path or value returns false without a log entry.
        /// </summary>
        public bool DeleteValue(string registryLoc, string key)
		{
            try
            {
                using (RegistryKey currentUser = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(registryLoc, true))
                {
                    currentUser.DeleteValue(key, true);
                    currentUser.Close();
                    return true;
                }
            }
            catch (Exception exp)
            {
                if (exp is System.UnauthorizedAccessException ||
                   exp is System.Security.SecurityException)
                {
                    DBG.ERROR("RegistryConfigInfo::DeleteValue() - Error deleting value from registry: "
                        + String.Format("registry location = {0}, key = {1} - ", System.IO.Path.Combine(HKEY_CURRENT_USER, registryLoc), key)
                        + exp.ToString());
                }

                return false;
            }
		}

        /// <summary>
        /// Removes only a subkey with no children of its own. One with children throws
        /// InvalidOperationException, which is not logged. DeleteSubKeyTree with
        /// Registry.CurrentUser removes a whole branch.
        /// </summary>
        public bool DeleteSubKey(string registryLoc, string key)
        {
            try
            {
                using (RegistryKey currentUser = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(registryLoc, true))
                {
                    currentUser.DeleteSubKey(key, true);
                    currentUser.Close();
                    return true;
                }
            }
            catch (Exception exp)
            {
                if (exp is System.UnauthorizedAccessException ||
                   exp is System.Security.SecurityException)
                {
                    DBG.ERROR("RegistryConfigInfo::DeleteSubKey() - Error deleting subkey from registry: "
                        + String.Format("registry location = {0}, key = {1} - ", System.IO.Path.Combine(HKEY_CURRENT_USER, registryLoc), key)
                        + exp.ToString());
                }

                return false;
            }

        }

        /// <summary>
        /// Reads the product base under a caller root instead of HKEY_CURRENT_USER; with
        /// Registry.LocalMachine this reads HKEY_LOCAL_MACHINE plus RegistryBase. Unlike the
        /// registryLoc overload under HKEY_CURRENT_USER, this one opens the key read-only.
        /// </summary>
        public object GetValue(RegistryKey registry, string key, object defaultValue)
        {
            try
            {
                using (RegistryKey currentUser = registry.OpenSubKey(mRegistryBase))
                {
                    object value = currentUser.GetValue(key, defaultValue);
                    currentUser.Close();
                    return value;
                }
            }
            catch (Exception exp)
            {
                if (exp is System.UnauthorizedAccessException ||
                   exp is System.Security.SecurityException)
                {
                    DBG.ERROR("RegistryConfigInfo::GetValue() - Error getting value from registry " + registry.Name
                        + String.Format(" - registry location = {0}, key = {1}, defautValue = {2} - ", System.IO.Path.Combine(registry.Name, mRegistryBase), key, defaultValue)
                        + exp.ToString());
                }

                return defaultValue;
            }
        }


        /// <summary>
        /// CreateSubKey needs write access under the caller root. A root the process may not write
        /// gives UnauthorizedAccessException or SecurityException, which is logged, and false.
        /// </summary>
        public bool SetValue(RegistryKey registry, string key, object value)
        {
            try
            {
                using (RegistryKey currentUser = registry.CreateSubKey(mRegistryBase))
                {
                    currentUser.SetValue(key, value);
                    currentUser.Close();
                    return true;
                }
            }
            catch (Exception exp)
            {
                if (exp is System.UnauthorizedAccessException ||
                   exp is System.Security.SecurityException)
                {
                    DBG.ERROR("RegistryConfigInfo::SetValue() - Error setting value to registry " + registry.Name
                        + String.Format(" - registry location = {0}, key = {1}, value = {2} - ", System.IO.Path.Combine(registry.Name, mRegistryBase), key, value)
                        + exp.ToString());
                }

                return false;
            }
        }


        /// <summary>
        /// If the product base is absent under the caller root, the null handle throws and false
        /// comes back without a log entry.
        /// </summary>
        public bool DeleteValue(RegistryKey registry, string key)
        {
            try
            {
                using (RegistryKey currentUser = registry.OpenSubKey(mRegistryBase, true))
                {
                    currentUser.DeleteValue(key, true);
                    currentUser.Close();
                    return true;
                }
            }
            catch (Exception exp)
            {
                if (exp is System.UnauthorizedAccessException ||
                    exp is System.Security.SecurityException)
                {
                    DBG.ERROR("RegistryConfigInfo::DeleteValue() - Error deleting value from registry " + registry.Name
                        + String.Format(" - registry location = {0}, key = {1} - ", System.IO.Path.Combine(registry.Name, mRegistryBase), key)
                        + exp.ToString());
                }

                return false;
            }
        }

        /// <summary>
        /// Works like DeleteSubKey(key) but under a caller root. A subkey with children still
        /// fails; only DeleteSubKeyTree removes a branch.
        /// </summary>
        public bool DeleteSubKey(RegistryKey registry, string key)
        {
            try
            {
                using (RegistryKey currentUser = registry.OpenSubKey(mRegistryBase, true))
                {
                    currentUser.DeleteSubKey(key, true);
                    currentUser.Close();
                    return true;
                }
            }
            catch (Exception exp)
            {
                if (exp is System.UnauthorizedAccessException ||
                   exp is System.Security.SecurityException)
                {
                    DBG.ERROR("RegistryConfigInfo::DeleteSubKey() - Error deleting subkey from registry " + registry.Name
                        + String.Format(" - registry location = {0}, key = {1} - ", System.IO.Path.Combine(registry.Name, mRegistryBase), key)
                        + exp.ToString());
                }

                return false;   
            }

        }

        /// <summary>
        /// The fully general read: both root and path come from the caller, and the path is opened
        /// read-only. With Registry.Users and UsersRegistryBase it reads the default-profile copy
        /// the constructor created.
        /// </summary>
        public object GetValue(RegistryKey registry, string registryLoc, string key, object defaultValue)
        {
            try
            {
                using (RegistryKey currentUser = registry.OpenSubKey(registryLoc))
                {
                    object value = currentUser.GetValue(key, defaultValue);
                    currentUser.Close();
                    return value;
                }
            }
            catch (Exception exp)
            {
                if (exp is System.UnauthorizedAccessException ||
                   exp is System.Security.SecurityException)
                {
                    DBG.ERROR("RegistryConfigInfo::GetValue() - Error getting value from registry " + registry.Name
                        + String.Format(" - registry location = {0}, key = {1}, defautValue = {2} - ", System.IO.Path.Combine(registry.Name, registryLoc), key, defaultValue)
                        + exp.ToString());
                }

                return defaultValue;
            }
        }

        /// <summary>
        /// Creates the caller path under the caller root as needed. The value kind follows the
        /// object's type, as in SetValue(key, value).
        /// </summary>
        public bool SetValue(RegistryKey registry, string registryLoc, string key, object value)
        {
            try
            {
                using (RegistryKey currentUser = registry.CreateSubKey(registryLoc))
                {
                    currentUser.SetValue(key, value);
                    currentUser.Close();
                    return true;
                }
            }
            catch (Exception exp)
            {
                if (exp is System.UnauthorizedAccessException ||
                   exp is System.Security.SecurityException)
                {
                    DBG.ERROR("RegistryConfigInfo::SetValue() - Error setting value to registry " + registry.Name
                        + String.Format(" - registry location = {0}, key = {1}, value = {2} - ", System.IO.Path.Combine(registry.Name, registryLoc), key, value)
                        + exp.ToString());
                }

                return false;
            }
        }

        /// <summary>
        /// A missing value under registryLoc throws ArgumentException, and the method returns false
        /// without a log entry.
        /// </summary>
        public bool DeleteValue(RegistryKey registry, string registryLoc, string key)
        {
            try
            {
                using (RegistryKey currentUser = registry.OpenSubKey(registryLoc, true))
                {
                    currentUser.DeleteValue(key, true);
                    currentUser.Close();
                    return true;
                }
            }
            catch (Exception exp)
            {
                if (exp is System.UnauthorizedAccessException ||
                   exp is System.Security.SecurityException)
                {
                    DBG.ERROR("RegistryConfigInfo::DeleteValue() - Error deleting value from registry " + registry.Name
                        + String.Format(" - registry location = {0}, key = {1} - ", System.IO.Path.Combine(registry.Name, registryLoc), key)
                        + exp.ToString());
                }

                return false;
            }
        }

        /// <summary>
        /// Fails for a subkey that still has children, as the other DeleteSubKey overloads do.
        /// </summary>
        public bool DeleteSubKey(RegistryKey registry, string registryLoc, string key)
        {
            try
            {
                using (RegistryKey currentUser = registry.OpenSubKey(registryLoc, true))
                {
                    currentUser.DeleteSubKey(key, true);
                    currentUser.Close();
                    return true;
                }
            }
            catch (Exception exp)
            {
                if (exp is System.UnauthorizedAccessException ||
                   exp is System.Security.SecurityException)
                {
                    DBG.ERROR("RegistryConfigInfo::DeleteSubKey() - Error deleting subkey from registry " + registry.Name
                        + String.Format(" - registry location = {0}, key = {1} - ", System.IO.Path.Combine(registry.Name, registryLoc), key)
                        + exp.ToString());
                }

                return false;
            }
        }

        /// <summary>
        /// Removes key together with every subkey and value beneath it. The log text for this
        /// method reads DeleteSubKey, so its failures appear under that name. In .NET a missing key
        /// throws ArgumentException, which returns false without logging.
        /// </summary>
        public bool DeleteSubKeyTree(RegistryKey registry, string registryLoc, string key)
        {
            try
            {
                using (RegistryKey currentUser = registry.OpenSubKey(registryLoc, true))
                {
                    currentUser.DeleteSubKeyTree(key);
                    currentUser.Close();
                    return true;
                }
            }
            catch (Exception exp)
            {
                if (exp is System.UnauthorizedAccessException ||
                   exp is System.Security.SecurityException)
                {
                    DBG.ERROR("RegistryConfigInfo::DeleteSubKey() - Error deleting subkey from registry " + registry.Name
                        + String.Format(" - registry location = {0}, key = {1} - ", System.IO.Path.Combine(registry.Name, registryLoc), key)
                        + exp.ToString());
                }

                return false;
            }
        }
        #endregion
	}
}

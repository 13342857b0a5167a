/*
 * Keeps per-plan counters and flags in the current user's registry, with one subkey per plan id
 * under the configured base plus "Plans". The instance getters and setters build that path and
 * call the static GetValue and SetValue helpers. Every failure becomes a default: getters return 0
 * and setters return false. The helpers pass only access and security errors to DBG.ERROR; other
 * failures, such as a missing key, return the default silently.
 */
using System;
using Microsoft.Win32;
using System.Configuration;
using System.IO;
using System.Security;

namespace Galvilix.Utility
{
    public class SharePlanRegistryInfo
    {
        public static readonly SharePlanRegistryInfo Instance = new SharePlanRegistryInfo();

        public const string IsPlanPaused = "IsPlanPaused";
        public const string FilesDownloaded = "FilesDownloaded";
        public const string UserProfilePicTime = "LastUpdatedProfilePicture";

        /// <summary>
        /// Built once in the constructor from the "Gartelix.RegistryBase" app setting plus
        /// "\Plans". If that setting is missing, the path becomes just "\Plans".
        /// </summary>
        public string mPlansRegistryBase = string.Empty;
       
        public SharePlanRegistryInfo()
        {
            string realConfigBase = System.Configuration.ConfigurationManager.AppSettings.Get("Gartelix.RegistryBase");
            mPlansRegistryBase = realConfigBase + "\\Plans";
        }

        public long GetProfilePicTime(string planId)
        {
            long time = 0;
            try
            {
                // A missing key or value yields the default "0", which converts to 0. Stored text
                // that is not a number throws in Convert and also maps to 0.
                time = Convert.ToInt64(GetValue(Registry.CurrentUser, mPlansRegistryBase + "\\" + planId, UserProfilePicTime, "0"));
            }
            catch
            {
                time = 0;
            }
            return time;
        }

        public bool SetProfilePicTime(long updatedProfileTime, string planId)
        {
            bool retVal = false;
            try
            {
                // SetValue creates the plan subkey if needed, so this works for a plan id never
                // stored before.
                retVal = SetValue(Registry.CurrentUser, mPlansRegistryBase + "\\" + planId, UserProfilePicTime, updatedProfileTime);
            }
            catch
            { retVal = false; }
            return retVal;
        }

        public int GetFilesDownloaded(string planId)
        {
            int filesDownloaded = 0;
            try
            {
                filesDownloaded = Convert.ToInt32(GetValue(Registry.CurrentUser, mPlansRegistryBase + "\\" + planId, FilesDownloaded, "0"));
            }
            catch
            {
                filesDownloaded = 0;
            }
            return filesDownloaded;
        }

        public bool SetFilesDownloaded(int filesDownloaded, string planId)
        {
            bool retVal = false;
            try
            {
                // Returns SetValue's result, which is false on any failure.
                retVal = SetValue(Registry.CurrentUser, mPlansRegistryBase + "\\" + planId, FilesDownloaded, filesDownloaded);
            }
            catch
            {
                retVal = false;
            }
            return retVal;
        }

        public int GetPlanPauseStatus(string planId)
        {
            int planPaused = 0;
            try
            {
                // Read as an int: 0 when absent or unreadable, otherwise the number
                // SetPlanPauseStatus last stored.
                planPaused = Convert.ToInt32(GetValue(Registry.CurrentUser, mPlansRegistryBase + "\\" + planId, IsPlanPaused, "0"));
            }
            catch
            {
                planPaused = 0;
            }
            return planPaused;
        }

        public bool SetPlanPauseStatus(int planPaused, string planId)
        {
            bool retVal = false;
            try
            {
                retVal = SetValue(Registry.CurrentUser, mPlansRegistryBase + "\\" + planId, IsPlanPaused, planPaused);
            }
            catch
            {
                retVal = false;
            }
            return retVal;
        }

        public bool DeletePlanRegistryInfo(string planId)
        {
            bool retVal = false;
            try
            {
                // Removes the plan's subkey together with its values. Returns false if that subkey
                // is missing or has subkeys of its own, because DeleteSubKey is called with true
                // and does not remove whole trees.
                retVal = DeleteSubKey(Registry.CurrentUser, mPlansRegistryBase, planId);
            }
            catch
            {
            }
            return retVal;
        }

        // Static Methods
        public static object GetValue(RegistryKey registry, string registryLoc, string key, object defaultValue)
        {
            try
            {
                // When the subkey is missing, OpenSubKey returns null and the next call throws;
                // the catch turns that into defaultValue.
                using (RegistryKey cKey = registry.OpenSubKey(registryLoc))
                {
                    // defaultValue also comes back from the registry API when the key exists but
                    // the value name does not.
                    object value = cKey.GetValue(key, defaultValue);
                    cKey.Close();

                    return value;
                }
            }
            catch (Exception e)
            {
                // Only permission errors are reported, so a missing key stays quiet while access
                // problems still show up.
                if (e is UnauthorizedAccessException || e is SecurityException)
                {
                    DBG.ERROR("RegistryConfigInfo::GetValue() - Error getting value from registry " + registry.Name +
                        String.Format(" - registry location = {0}, key = {1}, defautValue = {2} - ", System.IO.Path.Combine(registry.Name, registryLoc), key, defaultValue) + e.ToString());
                }
                return defaultValue;
            }
        }

        public static bool SetValue(RegistryKey registry, string registryLoc, string key, object value)
        {
            try
            {
                // CreateSubKey opens the key for writing and first creates every missing level of
                // the path.
                using (RegistryKey subKey = registry.CreateSubKey(registryLoc))
                {
                    subKey.SetValue(key, value);
                    subKey.Close();

                    return true;
                }
            }
            catch (Exception e)
            {
                if (e is UnauthorizedAccessException || e is SecurityException)
                {
                    DBG.ERROR("RegistryConfigInfo::SetValue() - Error setting value to registry " + registry.Name +
                        String.Format(" - registry location = {0}, key = {1}, value = {2} - ", System.IO.Path.Combine(registry.Name, registryLoc), key, value) + e.ToString());
                }
                return false;
            }
        }

        public static bool DeleteValue(RegistryKey registry, string registryLoc, string key)
        {
            try
            {
                // Opened writable, which DeleteValue needs; a missing subkey gives null and ends
                // in the catch.
                using (RegistryKey subKey = registry.OpenSubKey(registryLoc, true))
                {
                    // Passing true makes a missing value throw, so the method returns false rather
                    // than true in that case.
                    subKey.DeleteValue(key, true);
                    subKey.Close();

                    return true;
                }
            }
            catch (Exception e)
            {
                if (e is UnauthorizedAccessException || e is SecurityException)
                {
                    DBG.ERROR("RegistryConfigInfo::DeleteValue() - Error deleting value from registry " + registry.Name +
                        String.Format(" - registry location = {0}, key = {1} - ", System.IO.Path.Combine(registry.Name, registryLoc), key) + e.ToString());
                }
                return false;
            }
        }

        public static bool DeleteSubKey(RegistryKey registry, string registryLoc, string key)
        {
            try
            {
                using (RegistryKey subKey = registry.OpenSubKey(registryLoc, true))
                {
                    // Fails when the subkey is missing or still has child subkeys; both cases end
                    // as false.
                    subKey.DeleteSubKey(key, true);
                    subKey.Close();

                    return true;
                }
            }
            catch (Exception e)
            {
                if (e is UnauthorizedAccessException || e is SecurityException)
                {
                    DBG.ERROR("RegistryConfigInfo::DeleteSubKey() - Error deleting subkey from registry " + registry.Name +
                        String.Format(" - registry location = {0}, key = {1} - ", System.IO.Path.Combine(registry.Name, registryLoc), key) + e.ToString());
                }
                return false;
            }
        }
    }
}

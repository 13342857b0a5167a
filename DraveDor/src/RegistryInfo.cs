using System;
using System.Configuration;
using Microsoft.Win32;

namespace DraveDor
{
    /// <summary>
    /// This class Provides convenient registry access methods.  Exceptions
    /// are not allowed to propogate as we don't want a failed registry lookup
    /// to cause the app to exit.   Each faciltiy must determine for itself if
    /// registry lookups are sufficiently critical that a zero-length string
    /// should be expected in the absence of them.
    /// </summary>
    public class RegistryInfo
    {
        /// <summary>
        /// Provides access to the HKLM\{registry_key} key
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public static string GetLocalMachineValue(string name)
        {
            string value = String.Empty;

            try
            {
                // A missing "RegistryKey" setting makes OpenSubKey throw, and a missing key
                // returns null. Both leave the empty string as the result.
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(ConfigurationManager.AppSettings["RegistryKey"]))
                {
                    if (key != null)
                    {
                        // A value that is not a string throws on the cast and leaves the empty
                        // string. A missing value returns null, so callers can receive null as
                        // well as empty.
                        value = (string)key.GetValue(name);
                    }
                }
            }
            catch
            {
            }

            return value;
        }

        /// <summary>
        /// Provides access to the HKU\.DEFAULT\{registry_key} key
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public static string GetUsersValue(string name)
        {
            string value = String.Empty;

            try
            {
                // Reads the default-user hive under HKU\.DEFAULT rather than the current user's
                // hive.
                string registryKey = @".DEFAULT\" + ConfigurationManager.AppSettings["RegistryKey"];

                using (RegistryKey key = Registry.Users.OpenSubKey(registryKey))
                {
                    if (key != null)
                    {
                        value = (string)key.GetValue(name);
                    }
                }
            }
            catch
            {
            }

            return value;
        }
    }
}

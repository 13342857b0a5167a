using System;

namespace DraveDor
{
    /// <summary>
    /// Resolves folder paths from the application's config file. Each getter swallows every
    /// exception and returns whatever path was built before the failure.
    /// </summary>
    public class ConfigurationInfo
    {
        /// <summary>
        /// This method will get the plan log path.
        /// for example: 
        /// c:\Program File\Dalvetia\AutoBackup\
        /// c:\Program File\Gartelix\AutoBackup\
        /// c:\Program File\DALMEVIA\DALMEVIA Backup\
        /// </summary>
        /// <returns></returns>
        public static string GetLogDir()
        {
            string path = string.Empty;

            try
            {
                path = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
                string logFolder = System.Configuration.ConfigurationManager.AppSettings["LogDir"];
                // Plain concatenation, not Path.Combine, so the configured value must start with a
                // backslash. A missing key appends nothing and leaves the bare AppData path.
                path += logFolder;
            }
            catch
            {
            }

            return path;
        }

        /// <summary>
        /// This method will get the application data root path.
        /// for example: C:\Documents and Settings\User\Application Data + \Dalvetia\AutoBackup
        /// </summary>
        /// <returns></returns>
        public static string GetAppDataSubDir()
        {
            string path = string.Empty;

            try
            {
                path = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
                string logFolder = System.Configuration.ConfigurationManager.AppSettings["SubDir"];
                // Same rule as the log folder: "SubDir" must begin with a backslash to join
                // correctly onto AppData.
                path += logFolder;
            }
            catch
            {
            }

            return path;
        }

        /// <summary>
        /// This method will get the app data sub path.
        /// for example: \Dalvetia\AutoBackup
        /// </summary>
        /// <returns></returns>
        public static string GetSubDir()
        {
            string path = string.Empty;

            try
            {
                // Returns the raw setting, which is null when the key is absent.
                path = System.Configuration.ConfigurationManager.AppSettings["SubDir"];
            }
            catch
            {
            }

            return path;
        }
    }
}

/*
 * Holds one shared set of application settings, created once through Instance. By default it
 * exposes the standard config file's appSettings. If a ConfigManager.xml beside the executable
 * loads and its AppSettings section sets "Gartelix.SDK" to "true", the constructor swaps in that
 * section's entries and clears IsGartelixUI.
 */
using System;
using System.Collections.Specialized;
using System.Configuration;

namespace Galvilix.Utility
{
    public class AppSettingsManager
    {
        // singleton
        public static readonly AppSettingsManager Instance = new AppSettingsManager();
        /// <summary>
        /// Stays the standard appSettings unless the alternate file switches it in the constructor.
        /// </summary>
        public NameValueCollection AppSettings = ConfigurationManager.AppSettings;

        private bool mIsGartelixUI = true;
        public bool IsGartelixUI
        {
            get { return mIsGartelixUI; }
        }

        /// <summary>
        /// Default Constructor
        /// </summary>
        private AppSettingsManager()
        {
            //try to load alternate appSettings
            XMLSettings.Settings altAppSettings = loadAltAppSettings();
            if (altAppSettings != null)
            {
                string ms_ui = altAppSettings.GetSettingStr("AppSettings", "Gartelix.SDK", "false");
                //non-gartelix app, reload appsetting
                if (string.Compare(ms_ui, "true") == 0)
                {
                    mIsGartelixUI = false;
                    setAltAppSettings(altAppSettings);
                }
            }

        }

        private void setAltAppSettings(XMLSettings.Settings altSettings)
        {
            NameValueCollection outAppSettings = new NameValueCollection();
            string[,] all = altSettings.GetSettingAll("AppSettings");
            // Entries are added last to first; a repeated key gets its values appended rather than
            // replaced.
            for (int i = all.GetLength(0) - 1; i >= 0; i--)
            {
                outAppSettings.Add(all[i, 0], all[i, 1]);
            }

            AppSettings = outAppSettings;
        }
        private XMLSettings.Settings loadAltAppSettings()
        {

            string path = System.IO.Path.GetDirectoryName(System.Windows.Forms.Application.ExecutablePath) + "\\ConfigManager.xml";
            XMLSettings.Settings configFile = loadXML(path, true);

            return configFile;
        }

        private XMLSettings.Settings loadXML(string path, bool bCheckIfExists)
        {
            if (path == null || path == string.Empty)
            {
                return null;
            }
            // A missing file returns null here instead of reaching the Settings constructor.
            if (bCheckIfExists & !System.IO.File.Exists(path))
            {
                return null;
            }
            try
            {
                XMLSettings.Settings config = new XMLSettings.Settings(string.Empty, path);
                return config;
            }
            catch (Exception)
            {
                // Failures are only logged; null makes the constructor fall back to standard
                // settings.
                DBG.ERROR("### ConfigManager::LoadXML() - Error creating/reading xml file " + path);
            }
            return null;
        }
    }
}

namespace Galvilix.EvriMex
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Security.Principal;
    using Galvilix.Utility;
    using Galvilix.Interop;

    /// <summary>
    /// Provides a method for initializing and querying file watcher's blacklist
    /// </summary>
    public class FileWatcherBlacklist
    {
        #region Data Members
        /// <summary>
        /// Name of section in blacklist.ini to use for specifying custom excludes
        /// </summary>
        private const string FWCustomBlackList = "FWExcludeCustom";

        /// <summary>
        /// Name of section in blacklist.ini to use for default excludes
        /// </summary>
        private const string FWDefaultBlackList = "FWExcludeDefault";

        /// <summary>
        /// Ini file that contains the blacklist
        /// </summary>
        private IniFileLight mBlackListIni = null;

        /// <summary>
        /// Path indicating location of the black list file.
        /// </summary>
        private string mBlackListPath;

        /// <summary>
        /// Holds path blakisted path
        /// </summary>
        private string[] mBlackListedPaths = null;
        #endregion Data Members

        /// <summary>
        /// Initializes a new instance of the <see cref="FileWatcherBlacklist"/> class.
        /// </summary>
        /// <param name="blackListPath">The full path and filename of the blacklist</param>
        public FileWatcherBlacklist(string blackListPath)
        {
            mBlackListPath = blackListPath;

            // Check if file exists, if so load from file and create ini class instance
            if (File.Exists(mBlackListPath))
            {
                // An existing file is used exactly as written; no default folders are added to it,
                // even if it lacks the default section.
                mBlackListIni = new IniFileLight(mBlackListPath);
            }
            else
            {
                // If we could not find the blacklist file for what ever reason then just use default settings
                mBlackListIni = new IniFileLight();
                InitializeBlackList();
            }

            // The list is read once here and cached, so later edits to the ini file or its
            // sections are not seen by IsBlackListed until a new instance is made.
            mBlackListedPaths = GetBlackList();
        }

        /// <summary>
        /// Initializes the black list.
        /// </summary>
        private void InitializeBlackList()
        {
            // Both sections are created, so the custom section exists in the saved file even
            // though it starts empty.
            mBlackListIni.Sections.Add(FWCustomBlackList, new Dictionary<string, string>());
            mBlackListIni.Sections.Add(FWDefaultBlackList, new Dictionary<string, string>());
            mBlackListIni.Sections[FWDefaultBlackList].Add("Folder1", SpecialPaths.GetSpecialPath("[ProgramFiles]"));
            mBlackListIni.Sections[FWDefaultBlackList].Add("Folder2", SpecialPaths.GetSpecialPath("[SystemRoot]"));            
            mBlackListIni.Sections[FWDefaultBlackList].Add("Folder3", SpecialPaths.GetSpecialPath("[DocumentsAndSettingsFolder]"));

            // The 32-bit Program Files folder and the ProgramW6432 folder are added only on 64-bit
            // systems, as Folder4 and Folder5.
            if (ConfigManager.Instance.SystemSize == ConfigManager.OSSize.BIT64)
            {
                // Get 32bit program files dir
                string programFiles = Shell32.GetSpecialPath(Shell32.CSIDL.PROGRAM_FILESx86);
                mBlackListIni.Sections[FWDefaultBlackList].Add("Folder4", programFiles);

                // Get 64bit program files dir
                string program64Dir = SpecialPaths.GetSpecialPath("[ProgramW6432]");
                // ProgramW6432 may come back empty, and an empty entry is not written to the file.
                if (!string.IsNullOrEmpty(program64Dir))
                {
                    mBlackListIni.Sections[FWDefaultBlackList].Add("Folder5", program64Dir);
                }
                
            }

            // Save INI file
            mBlackListIni.Save(mBlackListPath);            
        }
        
        #region methods

        /// <summary>
        /// Returns the blacklist, combination of default section and custom section
        /// </summary>
        /// <returns>string array with combination of default and custom</returns>
        public string[] GetBlackList()
        {
            string[] defaultBlacklistStr;
            string[] customBlackListStr;
            string[] blackListStr;

            defaultBlacklistStr = GetBlackList(FWDefaultBlackList);
            customBlackListStr = GetBlackList(FWCustomBlackList);

            // Combine two arrays
            blackListStr = new string[defaultBlacklistStr.Length + customBlackListStr.Length];
            // Default paths come first, then custom ones; with 3 defaults and 2 custom entries the
            // result has 5 items, custom starting at index 3.
            if (defaultBlacklistStr.Length > 0)
            {
                defaultBlacklistStr.CopyTo(blackListStr, 0);
            }

            if (customBlackListStr.Length > 0)
            {
                customBlackListStr.CopyTo(blackListStr, defaultBlacklistStr.Length);
            }

            return blackListStr;
        }

        /// <summary>                        
        /// Returns specified section from blacklist.ini
        /// </summary>
        /// <param name="section">Name of section to retireve</param>
        /// <returns>String array with with paths from specified section</returns>
        public string[] GetBlackList(string section)
        {
            // A missing or empty section yields an empty array rather than null, so callers can
            // always take Length.
            if (mBlackListIni.Sections.ContainsKey(section) && mBlackListIni.Sections[section].Keys.Count > 0)
            {
                // The array is sized from the section's entry count, which matches the number of
                // values the loop writes.
                string[] blackListedPaths = new string[mBlackListIni.Sections[section].Count];
                int i = 0;
                foreach (KeyValuePair<string, string> kvp in mBlackListIni.Sections[section])
                {
                    DBG.INFO("FileWatcherBlackList::GetBlackList() - Path: " + kvp.Value + " Found in Section: " + section);
                    blackListedPaths[i] = kvp.Value;
                    i++;
                }

                return blackListedPaths;
            }

            // Return cerated array of size zero
            return new string[0];
        }

        /// <summary>
        /// Checks given path to see if it is black listed
        /// </summary>
        /// <param name="path">Path to chec</param>
        /// <returns>True if path was blacklisted, otherwise false</returns>
        public bool IsBlackListed(string path)
        {
            // An empty list never matches, so every path is reported as not blacklisted.
            foreach (string bPath in mBlackListedPaths)
            {
                DBG.VERBOSE("FileWatcherBlackList::IsBlackListed - Checking if " + path + " is Blacklisted");

                // Returns on the first folder for which ComparePath reports a match; how a path is
                // judged to fall under a folder rests on ComparePath.
                if (PathSpec.ComparePath(path, bPath))
                {
                    DBG.VERBOSE("FileWatcherBlackList::IsBlackListed - " + path + " is Blacklisted");
                    return true;
                }
            }

            return false;
        }
        #endregion methods
    }
}

using System;
using System.Collections;
using System.Resources;
using System.Configuration;
using System.Reflection;
using System.Globalization;
using System.Threading;
using System.IO;
using System.Security.Permissions;
using System.Text.RegularExpressions;
using Galvilix.EvriMex.DataAccess;
using Galvilix.Utility;

namespace Galvilix.EvriMex.Utility
{
    /// <summary>
    /// This class is for filtering unwanted files (those not important to user data backup) from
    /// initial backups and synchronization.
    /// </summary>
    [PermissionSet(SecurityAction.InheritanceDemand, Name = "FullTrust"), PermissionSet(SecurityAction.LinkDemand, Name = "FullTrust")]
    public class Blacklist : IBlacklist
    {
        /// <summary>
        /// Folder paths are upper-cased once so that they compare against the upper-cased path in
        /// IsBlacklisted.
        /// </summary>
        private static string mGalvilixAppData = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Gartelix").ToUpper();
        private static string mSymantecAppDataAllUser = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Symantec").ToUpper();
        private static string mGalvilixCommonAppData = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Gartelix").ToUpper();
        
        // A cached string representing the user's temp folder
        private static string mUserTempFolder = null;
        
        // A cached string representing the user's internet files folder
        private static string mTempInternetFolder = Environment.GetFolderPath(Environment.SpecialFolder.InternetCache).ToUpper();

        // A cached string representing the path to restored items folder.
        public static string mRestoredItemsFolder = null;

        // Singleton pattern
        public static readonly Blacklist Instance = new Blacklist();
        private Blacklist()
        {
            DBG.INFO("AppData: " + mGalvilixAppData);
            DBG.INFO("CommonAppData: " + mGalvilixCommonAppData);
            DBG.INFO("TempInternetFolder: " + mTempInternetFolder);
            DBG.INFO("UserTempFolder: " + Path.GetTempPath());

            return;
        }

        // private set of patterns.
        private ArrayList mPatterns = new ArrayList();

        // Set the entire black list
        public void Set(string[] patterns)
        {
            // Clearing first makes Set replace the list rather than merge into it.
            mPatterns.Clear();

            // All patterns turned into regex objects.
            foreach (string pattern in patterns)
            {
                // Patterns are case-insensitive. An invalid pattern throws ArgumentException and
                // leaves only the patterns added before it.
                Regex myPattern = new Regex(pattern, RegexOptions.IgnoreCase | RegexOptions.Compiled);
                mPatterns.Add(myPattern);

            }
            return;
        }

        public void Add(string path)
        {
            return;
        }

        /// <summary>
        /// Checks run in a fixed order and the first match decides the result. Folder checks
        /// compare upper-cased text, but the "evrimex", ".tmp", "-journal" and ".part" checks use
        /// the path in its original case.
        /// </summary>
        public bool IsBlacklisted(string path)
        {
            bool shouldNotBackup = false;

            // Convert path to all upper case for below comparisons of paths.
            string pathWithOutCase = path.ToUpper();

            // The temp path is cached on first use. Trimming the trailing backslash lets the
            // prefix also match the temp folder itself, so "C:\TEMP\" becomes "C:\TEMP".
            if (mUserTempFolder == null)
            {
                try
                {
                    mUserTempFolder = Path.GetTempPath().ToUpper();
                    if (mUserTempFolder.EndsWith("\\"))
                    {
                        mUserTempFolder = mUserTempFolder.TrimEnd('\\');
                    }
                }
                catch (Exception ex)
                {
                    DBG.VERBOSE("Unable to retrieve user's temp path: " + ex.ToString());
                    // An empty value turns the temp check off instead of retrying on every call.
                    // Without the guard below, StartsWith("") would match every path.
                    mUserTempFolder = string.Empty;
                }
            }


            // This sets the calling thread's UI culture from configuration before loading, so the
            // localized folder name is the one compared against. On failure the value stays null:
            // that check is skipped, and the load is tried again on the next call.
            if (mRestoredItemsFolder == null || mRestoredItemsFolder == string.Empty)
            {
                try
                {
                    Thread.CurrentThread.CurrentUICulture = new CultureInfo(ConfigurationManager.AppSettings["CurrentUICulture"]);
                    ResourceManager resMan = new ResourceManager("Galvilix.EvriMex.FormStrings", Assembly.GetExecutingAssembly());
                    mRestoredItemsFolder = resMan.GetString("RestoredItems.Text");
                }
                catch (Exception ex)
                {
                    DBG.ERROR("Unable to load restored items resource: " + ex.ToString());
                    mRestoredItemsFolder = null;
                }
            }

            // The extension is taken from the original path and compared case-insensitively
            // further down.
            string ext = Path.GetExtension(path);

            // Blacklist anything under the Windows system root.
            if (Environment.GetEnvironmentVariable("SystemRoot") != null && pathWithOutCase.StartsWith(Environment.GetEnvironmentVariable("SystemRoot").ToUpper()))
            {
                // Ignore anything which falls below the \Windows folder.
                shouldNotBackup = true;
            }
            // Blacklist the temp folder.
            else if (mUserTempFolder != string.Empty && pathWithOutCase.StartsWith(mUserTempFolder))
            {
                DBG.VERBOSE(path + " is blacklisted because the path contains the system temp folder.");
                shouldNotBackup = true;
            }
            // Any file with the string "Restored Items" is going to be excluded because it
            // is a temporary folder that doesn't exist on disk and Windows thinks it does.
            else if (mRestoredItemsFolder != null && pathWithOutCase.IndexOf(mRestoredItemsFolder.ToUpper()) != -1)
            {
                DBG.VERBOSE(path + " contains " + mRestoredItemsFolder);
                shouldNotBackup = true;
            }
            // Temporary internet files is far too chatty to keep.  We already backup 
            // the history, which is the only file we *truly* want in that directory.
            else if (mTempInternetFolder != string.Empty && pathWithOutCase.StartsWith(mTempInternetFolder))
            {
                DBG.VERBOSE(path + " is blacklisted because it contains the temporary internet files folder.");
                shouldNotBackup = true;
            }
            // Temp files named evrimexXXXXXX.tmp.
            else if (Path.GetFileName(path).StartsWith("evrimex") && path.EndsWith(".tmp"))
            {
                // A name starting with "evrimex" that does not end in ".tmp" goes on to the
                // later checks.
                if (path.EndsWith(".tmp"))
                {
                    DBG.VERBOSE(path + " is blacklisted because the file is a evrimexXXXXXX.tmp file.");
                    shouldNotBackup = true;
                }
            }
            // Anything inside the vendor's app data folder will be ignored: it is
            // too active to back up, and not interesting to the user.
            else if (pathWithOutCase.IndexOf(mGalvilixAppData) != -1)
            {
                DBG.VERBOSE(path + " contains " + mGalvilixAppData);
                shouldNotBackup = true;
            }
            // Check for Symantec App Data folder
            else if (pathWithOutCase.IndexOf(mSymantecAppDataAllUser) != -1)
            {
                DBG.VERBOSE(path + " contains " + mSymantecAppDataAllUser);
                shouldNotBackup = true;
            }
            // Check for recycle bin
            else if (pathWithOutCase.IndexOf(@"C:\$RECYCLE.BIN") != -1)
            {
                // The literal is matched anywhere in the upper-cased path, but only for drive C.
                DBG.VERBOSE(path + " contains C:\\$RECYCLE.BIN");
                shouldNotBackup = true;
            }
            // Anything inside the vendor's common app data folder will be ignored.
            else if (pathWithOutCase.IndexOf(mGalvilixCommonAppData) != -1)
            {
                DBG.VERBOSE(path + " contains " + mGalvilixCommonAppData);
                shouldNotBackup = true;
            }
            // Check for .dct files
            else if (String.Compare(ext, ".dct", true) == 0)
            {
                DBG.VERBOSE(path + " is .dct. Ignoring...");
                shouldNotBackup = true;
            }
            // SQLite journal files
            else if (path.EndsWith("-journal"))
            {
                shouldNotBackup = true;
            }
            else if (path.EndsWith(".part"))
            {
                shouldNotBackup = true;
            }
            else if (string.Compare(Path.GetFileName(path), @"Thumbs.db", true) == 0)
            {
                // Matches by file name alone, in any folder and any case.
                shouldNotBackup = true;
            }
            // The patterns Set took (the lines of config\blacklist.txt).
            else
            {
                foreach (Regex pattern in mPatterns)
                    shouldNotBackup |= pattern.IsMatch(path);
            }

            return shouldNotBackup;
        }

        /// <summary>
        /// Looks only at the item itself, never its parents. A path that does not exist returns
        /// false.
        /// </summary>
        public bool PathIsSysHiddenTemp(string path)
        {
            FileInfo fileInfo = new FileInfo(path);
            if (fileInfo.Exists)
            {
                if ( (fileInfo.Attributes & (FileAttributes.Hidden | FileAttributes.System | FileAttributes.Temporary) ) != 0)
                    return true;
            }
            else
            {
                DirectoryInfo dirInfo = new DirectoryInfo(path);
                if (dirInfo.Exists)
                {
                    // A drive root never counts, so root attributes such as Hidden or System
                    // cannot exclude a whole drive.
                    if (string.Compare(dirInfo.FullName, dirInfo.Root.FullName, true) == 0)
                    {
                        return false;
                    }
                    if ( (dirInfo.Attributes & (FileAttributes.Hidden | FileAttributes.System | FileAttributes.Temporary) ) != 0)
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Walks up toward the root and returns true if any existing item on the way is hidden,
        /// system or temporary. A missing item is skipped by moving on to its directory.
        /// </summary>
        private bool AnyPartOfPathIsSysHiddenTemp(string path)
        {
            FileInfo fileInfo = new FileInfo(path);
            DirectoryInfo dirInfo = new DirectoryInfo(path);

            if (fileInfo.Exists)
            {
                if ( (fileInfo.Attributes & (FileAttributes.Hidden | FileAttributes.System | FileAttributes.Temporary) ) != 0)
                    return true;
                return AnyPartOfPathIsSysHiddenTemp(fileInfo.DirectoryName);
            }
            else if (dirInfo.Exists)
            {
                if (string.Compare(dirInfo.FullName, dirInfo.Root.FullName, true) == 0)
                {
                    return false;
                }
                if ( (dirInfo.Attributes & (FileAttributes.Hidden | FileAttributes.System | FileAttributes.Temporary) ) != 0)
                    return true;
                DirectoryInfo parentInfo = dirInfo.Parent;
                // The parent is null only at a root, which ends the walk.
                if (parentInfo == null)
                    return false;
                return AnyPartOfPathIsSysHiddenTemp(parentInfo.FullName);
            }
            else if (fileInfo.DirectoryName != null)
            {
                return AnyPartOfPathIsSysHiddenTemp(fileInfo.DirectoryName);
            }
            return false;
        }

        // This method loads patterns from a blacklist config file, one pattern per line.

        public static string[] LoadFromFile(string path)
        {
            // Every line is kept as read, including blank lines. A missing file throws from
            // File.OpenText.
            ArrayList lines = new ArrayList();
            using (StreamReader sr = File.OpenText(path))
            {
                string s;
                while ((s = sr.ReadLine()) != null)
                {
                    lines.Add(s);
                }

                sr.Close();
            }
            return (string[])lines.ToArray(typeof(string));
        }
    }
}

/*
 * Checks whether the related backup and sync applications are running or installed. A running
 * check looks for a top-level window by its title. An install check reads the InstallDir value
 * from a per-product key under HKEY_LOCAL_MACHINE and confirms that the backup executable exists
 * in that directory. IsGartelixAppInstalled maps a product name to its registry key and passes it
 * to GetInstalledPath, which returns the full executable path or null.
 */
using System;
using System.Configuration.Install;
using System.IO;
using System.Runtime.InteropServices;

using Microsoft.Win32;


namespace Obveto.Util
{
    internal class ProductInfo
    {
        public const String AUTOBACKUP_NAME = "GartelixBackup";
        public const String AUTOSYNC_NAME = "GartelixAutoSync";
        public const String AUTOBACKUP_WND_NAME = "Gartelix.AutoBackupPro.BMUMonitorShell";
        public const String AUTOSYNC_WND_NAME = "Gartelix.AutoSync.BMUMonitorShell";
        public const String AUTOBACKUP_EXE = "GartelixBackup.exe";
        public const String AUTOSYNC_EXE = "GartelixAutoSync.exe";
        public const String AB_PRO_KEY = "Software\\Gartelix\\AutoBackupPro\\CurrentVersion";
        public const String AS_STD_KEY = "Software\\Gartelix\\AutoSync\\CurrentVersion";

        [DllImport("user32.dll", SetLastError = true)]
        public static extern int FindWindow(string lpClassName, string lpWindowName);

        public static bool IsGartelixAppRunning(string windowName)
        {
            bool returnValue = false;
            // Passing null as the class name matches any window whose title equals windowName, and
            // a zero handle means no such window was found.
            int hWnd = FindWindow(null, windowName);
            if (hWnd > 0)
            {
                returnValue = true;
                Logger.DBG.ERROR(String.Format("{0} is running", windowName));
            }
            else
            {
                returnValue = false;
                Logger.DBG.ERROR(String.Format("{0} is not running", windowName));
            }
            return returnValue;
        }

        public static bool IsGartelixAppInstalled(string appName)
        {
            bool returnValue = false;
            // if it's not null, then Gartelix app is installed so return true
            string installedPath = null;
            String regKey = null;
            // A name that matches neither constant leaves regKey null, so GetInstalledPath returns
            // null and this method reports false.
            switch (appName)
            {
                case AUTOBACKUP_NAME:
                    regKey = AB_PRO_KEY;
                    break;
                case AUTOSYNC_NAME:
                    regKey = AS_STD_KEY;
                    break;
            }
            installedPath = GetInstalledPath(regKey);
            if (installedPath != null)
            {
                returnValue = true;
            }
            return returnValue;
        }

        public static string GetInstalledPath(String sRegKey)
        {
            String installedPath = null;
            String OrigAppFullPath = null;

            // A null or empty key is rejected before the registry is touched.
            if (sRegKey == null || sRegKey == String.Empty) return null;

            try
            {
                // OpenSubKey returns null when the key is absent, which the else branch below
                // handles, and the using block disposes the opened key.
                using (RegistryKey regKey = Registry.LocalMachine.OpenSubKey(sRegKey))
                {
                    if (regKey != null)
                    {
                        // A value that is not a string makes this cast throw, and the catch below
                        // turns that into a null result.
                        installedPath = (String)regKey.GetValue("InstallDir");
                        if (installedPath != null)
                        {
                            // For example, InstallDir "C:\Apps\Gartelix" gives
                            // "C:\Apps\Gartelix\GartelixBackup.exe".
                            OrigAppFullPath = Path.Combine(installedPath, AUTOBACKUP_EXE);
                            // The path is built from AUTOBACKUP_EXE whichever key was passed, so a
                            // key counts as installed only if that executable is present in its
                            // InstallDir.
                            if (File.Exists(OrigAppFullPath))
                            {
                                Logger.DBG.INFO(String.Format("File does exist: {0}", OrigAppFullPath));
                            }
                            else
                            {
                                Logger.DBG.ERROR(String.Format("File doesn't exist: {0}", OrigAppFullPath));
                                OrigAppFullPath = null;
                            }
                        }
                        else
                        {
                            Logger.DBG.ERROR(String.Format("InstallDir value is empty for {0}", sRegKey));
                            OrigAppFullPath = null;
                        }
                    }
                    else
                    {
                        Logger.DBG.ERROR(String.Format("Key doesn't exist: {0}", sRegKey));
                        OrigAppFullPath = null;
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.DBG.ERROR(String.Format("Key {0} - Error: {1}", sRegKey, ex.ToString()));
                OrigAppFullPath = null;
            }
            // Null on every failure path, otherwise the full executable path rather than the
            // install directory.
            return OrigAppFullPath;
        }
    }
}

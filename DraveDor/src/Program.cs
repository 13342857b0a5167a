/*
 * Runs one maintenance action chosen by the first command-line argument: stopping the configured
 * processes, deleting application data folders, opening a page whose address is read from the
 * registry, or handing off to Utility.Migration. Each step catches and logs its own failure
 * through DBG, so one failed deletion does not stop the ones after it, and nothing beyond the log
 * reports the outcome. RemoveStandardAccountPlans extends the cleanup to the same application
 * folder inside every directory beside the current user's profile.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Configuration;
using System.IO;
using System.Diagnostics;
using System.Threading;
using Microsoft.Win32;

namespace DraveDor
{
    static class Program
    {
        /// <summary>
        /// Folder name joined to the configured sub directory to form the plans folder that the --r
        /// branch deletes.
        /// </summary>
        public static string instancesFolder = "instances";
        /// <summary>
        /// Starts empty; Path.Combine with an empty first part returns the second part unchanged.
        /// </summary>
        public static string instancesFolderPath = string.Empty;
        /// <summary>
        /// CLI:
        /// DraveDor.exe { cmd, param,...}
        /// cmd:
        ///     --k Kill the running processes named in the configuration.
        ///     --r Remove all application temp files.
        ///     --l Launch survey page.
        ///     --m Migration.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            try
            {
                // Attached before any branch runs, so every DBG call below goes to the dated log
                // file built from this prefix.
                DBG.AddListener("DraveDor.exe.log");
            }
            catch
            {
            }

            try
            {
                // With no arguments args[0] throws IndexOutOfRangeException, which the outer catch
                // logs; an unknown argument reaches the empty else and nothing happens.
                if (args[0] == "--k")
                {
                    // kill the running message handle
                    string processName = System.Configuration.ConfigurationManager.AppSettings["ProcessName"];

                    // An empty array when no process matches, so the loop then does nothing.
                    Process[] processes = Process.GetProcessesByName(processName);
                    foreach (Process p in processes)
                    {
                        // A Kill that throws ends the loop; the outer catch logs it and the wait
                        // and log line below are skipped.
                        p.Kill();
                    }

                    // give it some time to exit
                    Thread.Sleep(3000);

                    DBG.INFO("Quit Gartelix AutoBackup processes.");
                }
                else if (args[0] == "--r")
                {
                    // clean up the temp files.
                    string root_path = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
                    // Parent folder under roaming application data; removed further down only when
                    // it has no subdirectories left.
                    string path = root_path + "\\Gartelix";

                    root_path = ConfigurationInfo.GetAppDataSubDir();
                    instancesFolderPath = Path.Combine(instancesFolderPath, root_path);
                    // Example: a sub directory of ...\Roaming\Vendor\App gives
                    // ...\Roaming\Vendor\App\instances.
                    instancesFolderPath = Path.Combine(instancesFolderPath, instancesFolder);

                    try
                    {
                        if (Directory.Exists(instancesFolderPath))
                        {
                            DBG.INFO("About to remove path: " + instancesFolderPath);

                            DirectoryInfo dir = new DirectoryInfo(instancesFolderPath);
                            dir.Delete(true);
                        }
                    }
                    catch (Exception ex)
                    {
                        DBG.ERROR(ex.ToString());
                    }

                    try
                    {
                        // Refuses the recursive delete when the sub directory resolves to the
                        // application data root itself, as happens when the SubDir setting is
                        // empty, since that would wipe every application's data. Trailing
                        // backslashes are trimmed on both sides so a path with and without one
                        // compare equal.
                        if (Directory.Exists(root_path) &&
                            !string.Equals(Path.GetFullPath(root_path).TrimEnd('\\'),
                                Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData).TrimEnd('\\'),
                                StringComparison.OrdinalIgnoreCase))
                        {
                            DBG.INFO("About to remove path: " + root_path);
                            DirectoryInfo dir = new DirectoryInfo(root_path);
                            dir.Delete(true);
                        }
                    }
                    catch (Exception ex)
                    {
                        DBG.ERROR(ex.ToString());
                    }

                    try
                    {
                        // A missing folder throws DirectoryNotFoundException here, which is caught
                        // and logged.
                        string[] dirs = Directory.GetDirectories(path);
                        if (dirs.Length == 0)
                        {
                            DBG.INFO("About to remove path: " + path);
                            DirectoryInfo dir = new DirectoryInfo(path);
                            // Non-recursive: only subdirectories were counted, so a folder still
                            // holding files makes this throw and stay.
                            dir.Delete();
                        }
                    }
                    catch (Exception ex)
                    {
                        DBG.ERROR(ex.ToString());
                    }

                    // Runs after the current user's folders are gone to clear the same folder in
                    // the other profiles.
                    RemoveStandardAccountPlans();
                    
                    DBG.INFO("Remove \"appData\\Gartelix\\AutoBackup\" folder.");
                }
                else if (args[0] == "--l")
                {
                    // launch survey page in browser
                    try
                    {
                        // An empty or missing value makes Process.Start throw, and the error is
                        // logged instead of a page opening.
                        string page_url = RegistryInfo.GetUsersValue("uninstallURL");
                        Process.Start(page_url);
                        DBG.INFO("Launch survey page.");
                    }
                    catch (Exception ex)
                    {
                        DBG.ERROR(ex.ToString());
                    }
                }
                else if (args[0] == "--m")
                {
                    // migration from back Gartelix products.
                    Utility.Migration();
                }
                else
                {
                }
            }
            catch (Exception ex)
            {
                DBG.ERROR(ex.ToString());
            }
          
        }

        /// <summary>
        /// Rebuilds the application folder path for each profile from the current user's
        /// ApplicationData path: its first two segments give the profile root and the segments
        /// after the user name give the per-profile part.
        /// </summary>
        private static void RemoveStandardAccountPlans()
        {
            bool isVista                 = false; 
            string strAccountsPath       = "instances";
            string strBaseAccountPath    = string.Empty;
            string strUserAccountPath    = string.Empty;
            string strApplicationSubPath = string.Empty;
            string strApplicationPath    = string.Empty;

            DBG.INFO("Program::RemoveStandardAccountPlans() - Checking if running on Vista system");

            // Major version 6 selects a two-segment per-profile part; any other version uses one
            // segment.
            if (Environment.OSVersion.Platform == PlatformID.Win32NT && 
                Environment.OSVersion.Version.Major == 6)
            {
                DBG.INFO("Program::RemoveStandardAccountPlans() - Vista OS detected.");
                isVista = true; 
            }

            // detect root path
            string appDataFolder = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            string[] tokens       = appDataFolder.Split('\\');

            try
            {
                if (null != tokens[0] && !("".Equals(tokens[0])))
                {
                    if (null != tokens[1] && !("".Equals(tokens[1])))
                    {
                        // Gives C:\Users in the example; stays empty when there are fewer than two
                        // segments, and then nothing below is deleted.
                        strBaseAccountPath = String.Format(@"{0}\{1}", tokens[0], tokens[1]);
                    }
                }
            }
            catch (Exception ex)
            {
                DBG.ERROR("Program::RemoveStandardAccountPlans() - Exception - " + ex.ToString());
            }

            // detect user account sub path
            if (isVista)
            {
                try
                {
                    if (null != tokens[3] && !("".Equals(tokens[3])) && (null != tokens[4] && !("".Equals(tokens[4]))))
                    {
                        DBG.INFO("Program::RemoveStandardAccountPlans() - setting Vista system AppData path");
                        // Gives AppData\Roaming; fewer than five segments throws and leaves the
                        // part empty.
                        strUserAccountPath = String.Format(@"{0}\{1}", tokens[3], tokens[4]);
                    }
                }
                catch (Exception ex)
                {
                    DBG.ERROR("Program::RemoveStandardAccountPlans() - Exception - " + ex.ToString());
                }
            }
            else
            {
                try
                {
                    if (null != tokens[3] && !("".Equals(tokens[3])))
                    {
                        // Gives Application Data for the four-token layout.
                        strUserAccountPath = tokens[3];
                    }
                }
                catch (Exception ex)
                {
                    DBG.ERROR("Program::RemoveStandardAccountPlans() - Exception - " + ex.ToString());
                }
            }

            // detect product path
            strApplicationSubPath = ConfigurationInfo.GetSubDir();

            // remove a leading backslash
            if (strApplicationSubPath.StartsWith(@"\"))
            {
                // Turns \Vendor\App into Vendor\App so the format below does not double the
                // separator.
                strApplicationSubPath = strApplicationSubPath.Remove(0, 1);
            }

            DBG.INFO("Program::RemoveStandardAccountPlan() - application path to search for is: " + strApplicationSubPath);

            // remove per-user plans from system 
            if ((!strBaseAccountPath.Equals("")) && (!strApplicationSubPath.Equals("")))
            {
                // Outside any try, so a failure here reaches Main's catch; directories that are
                // not profiles simply lack the target folder.
                string[] directories = Directory.GetDirectories(strBaseAccountPath);
                foreach (string parentAccountPath in directories)
                {
                    if ((null != parentAccountPath) && (!parentAccountPath.Equals("")))
                    {
                        // Example: C:\Users\other + AppData\Roaming + Vendor\App gives
                        // C:\Users\other\AppData\Roaming\Vendor\App.
                        strApplicationPath = String.Format(@"{0}\{1}\{2}", parentAccountPath, strUserAccountPath, strApplicationSubPath);
                        string strInstancesFolder = String.Format(@"{0}\{1}\{2}\{3}", parentAccountPath, strUserAccountPath, strApplicationSubPath, strAccountsPath);
                        try
                        {
                            DBG.INFO("Program::RemoveStandardAccountPlans() - Checking if the following path exists: " + strInstancesFolder);
                            // The instances folder goes first so the plans are removed even if the
                            // parent delete fails.
                            if (Directory.Exists(strInstancesFolder))
                            {
                                DirectoryInfo dir = new DirectoryInfo(strInstancesFolder);
                                dir.Delete(true);
                                DBG.INFO("Program::RemoveStandardAccountPlans() - Removed plans from account path: " + strInstancesFolder);

                            }
                        }
                        catch (Exception ex)
                        {
                            // Failures are logged at info level and the loop moves on to the next
                            // directory.
                            DBG.INFO("Program::RemoveStandardAccountPlans() - Exception" + ex.ToString());
                        }

                        try
                        {
                            DBG.INFO("Program::RemoveStandardAccountPlans() - Checking if the following path exists: " + strApplicationPath);
                            if (Directory.Exists(strApplicationPath))
                            {
                                DirectoryInfo dir = new DirectoryInfo(strApplicationPath);
                                // Recursive delete of the whole application folder in that
                                // profile, which also covers the instances folder if its own
                                // delete failed.
                                dir.Delete(true);
                                DBG.INFO("Program::RemoveStandardAccountPlans() - Removed plans from account path: " + strApplicationPath);
                            }
                        }
                        catch (Exception ex)
                        {
                            DBG.INFO("Program::RemoveStandardAccountPlans() - Exception" + ex.ToString());
                        }
                    }
                }
            }
        }
    }
}

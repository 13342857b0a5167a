/*
 * Moves backup plans and settings left by earlier installs into the folder returned by
 * ConfigurationInfo.GetAppDataSubDir, choosing which old locations to sweep from the AppName
 * setting. Migration is the only public entry point and dispatches to one Save method. The Premium
 * path, also reached from Pro, runs the basic, DALMEVIA and Dalvetia sweeps before its own. Each
 * sweep copies an old folder with copyDirectory or File.Copy and then deletes the source, and a
 * missing source is skipped through an existence check. Most steps catch their own exceptions and
 * log them to DBG.ERROR, so one failed location does not stop the rest.
 */
using System;
using System.Configuration;
using System.IO;

namespace Galvilix.BMU.Tools
{
    /// <summary>
    /// Utility class
    /// </summary>
    public class Utility
    {
        #region Methods

        #region Public

        /// <summary>
        /// Migrate settings / plans from AutoBackup (2.5) to Gartelix (3)
        /// </summary>
        public static void Migration()
        {
            // AppName comes straight from the application config file. If it is missing or holds
            // any other value, none of the branches match and nothing is migrated.
            string appName = System.Configuration.ConfigurationManager.AppSettings["AppName"];
            
            // The comparison is exact and case-sensitive. For example, "autobackup" matches no
            // branch.
            if (appName == "AutoBackup")
                SavePlans();
            else if (appName == "AutoBackupPremium")
                SavePremiumPlans();    
            else if (appName == "AutoBackupPro")
                SaveProPlans();
            
        }

        /// <summary>
        /// Save plans from AutoBackup (2.5) To Gartelix (3)
        /// </summary>
        private static void SavePlans()
        {
            try
            {
                // The leading backslash lets this be appended directly to the special-folder paths
                // below, as in the common application data path followed by \Gartelix\AutoBackup.
                string searchFolder = @"\Gartelix\AutoBackup";
                string savePath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
                savePath += searchFolder;

                string gartelixSharedPath = ConfigurationInfo.GetAppDataSubDir();
                string currPath = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
               
                // 3.0
                currPath = currPath + searchFolder + "\\instances";
                // Old state files are moved into per-plan subfolders under this instances path,
                // which is built under the new data folder.
                gartelixSharedPath = gartelixSharedPath + "\\instances";

                try
                {
                    // This first sweep is independent of the instances folder check below. A
                    // failure here is logged, and the per-plan move still runs.
                    if (Directory.Exists(savePath))
                    {
                        // copyDirectory overwrites files that already exist at the destination.
                        // Deleting the source afterwards makes a later launch skip this branch.
                        copyDirectory(savePath, ConfigurationInfo.GetAppDataSubDir());
                        DirectoryInfo dirInfo = new DirectoryInfo(savePath);
                        dirInfo.Delete(true);
                        Galvilix.Utility.DBG.INFO("update from Gartelix Autobackup 2.5.");
                    }
                }
                catch (Exception ex)
                {
                    Galvilix.Utility.DBG.ERROR(ex.ToString());
                }

                // Both the state-file move and the BackupRules.xml move sit inside this check. If
                // the old instances folder under Program Files is absent, the rules file is not
                // looked for.
                if (Directory.Exists(currPath))
                {
                    try
                    {
                        // Only *.xml files at the top level of the instances folder are taken.
                        // Subfolders are left in place.
                        string[] stateFiles = Directory.GetFiles(currPath, "*.xml");
                        foreach (string stateFile in stateFiles)
                        {
                            string[] arrStateFile = stateFile.Split(new char[] { '\\' });
                            string oldFileName = arrStateFile[arrStateFile.Length - 1];
                            string[] arrFileName = oldFileName.Split(new char[] { '.' });
                            // The plan folder name is the text before the first dot of the file
                            // name. For example, "plan1.state.xml" goes to
                            // instances\plan1\plan1.state.xml.
                            string folderName = arrFileName[0];
                            string folderPath = gartelixSharedPath + "\\" + folderName;
                            string newStateFile = folderPath + "\\" + oldFileName;
                            if (!Directory.Exists(folderPath))
                            {
                                Directory.CreateDirectory(folderPath);
                            }
                            // File.Copy is called without overwrite, so an existing target throws.
                            // The catch below then abandons every remaining state file, and the
                            // files already moved stay moved.
                            File.Copy(stateFile, newStateFile);
                            File.Delete(stateFile);
                        }
                        //do not delete existing folder
                    }
                    catch (Exception ex)
                    {
                        Galvilix.Utility.DBG.ERROR(ex.ToString());
                    }

                    #region gartelix 2.0
                    try
                    {
                        string searchSavePath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
                        searchSavePath += "\\Galvilix\\Gartelix\\BackupRules.xml";

                        // The rules file is copied without overwrite. If BackupRules.xml already
                        // exists in the new folder, the copy throws and the old file and folder
                        // stay.
                        if (File.Exists(searchSavePath))
                        {
                            string savePremiumPath = ConfigurationInfo.GetAppDataSubDir() + "\\BackupRules.xml";
                            File.Copy(searchSavePath, savePremiumPath);
                            File.Delete(searchSavePath);

                            string oldPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
                            oldPath += "\\Galvilix";
                            if (Directory.Exists(oldPath))
                            {
                                DirectoryInfo dirInfo = new DirectoryInfo(oldPath);
                                // The whole Galvilix folder under common application data is
                                // removed recursively once the rules file has moved.
                                dirInfo.Delete(true);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Galvilix.Utility.DBG.ERROR(ex.ToString());
                    }
                    #endregion gartelix 2.0
                    // This line is logged whenever the instances folder exists, even when the
                    // inner blocks found nothing or logged an error.
                    Galvilix.Utility.DBG.INFO("update from Gartelix Autobackup 2.0.");
                }
            }
            catch (Exception ex)
            {
                Galvilix.Utility.DBG.ERROR(ex.ToString());
            }
        }


        /// <summary>
        /// Save plans from DALMEVIA AutoBackup (2.5, 3.0) To Gartelix (3)
        /// </summary>
        private static void SaveWDPlans()
        {
            try
            {
                string gartelixSharedPath = ConfigurationInfo.GetAppDataSubDir();
                // The same relative folder is searched under both roaming and common application
                // data, and both copies go into one destination.
                string searchFolder = @"\DALMEVIA\DALMEVIA Anywhere Backup";

                try
                {
                    // Roaming (per-user) data is copied first. The common data copy below then
                    // overwrites any file with the same relative path.
                    string searchSavePath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
                    string wdSave = searchSavePath + "\\DALMEVIA";
                    searchSavePath = searchSavePath + searchFolder;

                    if (Directory.Exists(searchSavePath))
                    {
                        copyDirectory(searchSavePath, gartelixSharedPath);
                        DirectoryInfo dirInfo = new DirectoryInfo(searchSavePath);
                        dirInfo.Delete(true);
                        DirectoryInfo dirWdInfo = new DirectoryInfo(wdSave);
                        // This non-recursive delete removes the DALMEVIA parent only when it is
                        // empty. Otherwise it throws after the data is already moved and deleted,
                        // so the success line is not logged.
                        dirWdInfo.Delete();
                        Galvilix.Utility.DBG.INFO("update from DALMEVIA Anywhere Backup 3.0");
                    }
                }
                catch (Exception ex)
                {
                    Galvilix.Utility.DBG.ERROR(ex.ToString());
                }

                // This block runs even when the roaming block failed, because each block has its
                // own catch.
                try
                {
                    string searchSavePath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
                    string wdSave = searchSavePath + "\\DALMEVIA";
                    searchSavePath = searchSavePath + searchFolder;

                    if (Directory.Exists(searchSavePath))
                    {
                        copyDirectory(searchSavePath, gartelixSharedPath);
                        DirectoryInfo dirInfo = new DirectoryInfo(searchSavePath);
                        dirInfo.Delete(true);
                        DirectoryInfo dirWdInfo = new DirectoryInfo(wdSave);
                        dirWdInfo.Delete();
                        Galvilix.Utility.DBG.INFO("update from DALMEVIA Anywhere Backup 2.5");
                    }
                }
                catch (Exception ex)
                {
                    Galvilix.Utility.DBG.ERROR(ex.ToString());
                }
                
            }
            catch (Exception ex)
            {
                Galvilix.Utility.DBG.ERROR(ex.ToString());
            }
        }

        /// <summary>
        /// Save plans from Dalvetia AutoBackup (2.5) To Gartelix (3)
        /// </summary>
        private static void SaveDalvetiaPlans()
        {
            try
            {
                string gartelixSharedPath = ConfigurationInfo.GetAppDataSubDir();
                // Only the common application data location is searched for this product.
                string searchFolder = @"\Dalvetia\AutoBackup";

                try
                {
                    string searchSavePath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
                    string dalvetiaSave = searchSavePath + "\\Dalvetia";
                    searchSavePath = searchSavePath + searchFolder;
                    if (Directory.Exists(searchSavePath))
                    {
                        copyDirectory(searchSavePath, gartelixSharedPath);
                        DirectoryInfo dirInfo = new DirectoryInfo(searchSavePath);
                        dirInfo.Delete(true);
                        DirectoryInfo dirDalvetiaInfo = new DirectoryInfo(dalvetiaSave);
                        // The parent removed here is "Dalvetia", not the "Dalvetia" folder that was
                        // searched, and the delete is non-recursive, so it throws when that folder
                        // is missing or not empty, after the data has already moved.
                        dirDalvetiaInfo.Delete();
                        Galvilix.Utility.DBG.INFO("update from Dalvetia AutoBackup 2.5");
                    }
                }
                catch (Exception ex)
                {
                    Galvilix.Utility.DBG.ERROR(ex.ToString());
                }
            }
            catch (Exception ex)
            {
                Galvilix.Utility.DBG.ERROR(ex.ToString());
            }
        }

        /// <summary>
        /// Save plans from AutoBackup Premium (3.5) To Gartelix (3)
        /// </summary>
        private static void SavePremiumPlans()
        {
            // This call sits outside any try. An exception here is not caught in this class and
            // reaches the caller of Migration.
            string gartelixSharedPath = ConfigurationInfo.GetAppDataSubDir();

            #region Premium 3.5
            try
            {
                string searchFolder = @"\Gartelix\AutoBackup";
                string roamingFolder = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
                roamingFolder += searchFolder;
                // The Premium 3.5 data is looked for under the roaming, per-user application data
                // folder.
                if (Directory.Exists(roamingFolder))
                {
                    copyDirectory(roamingFolder, gartelixSharedPath);
                    DirectoryInfo dirInfo = new DirectoryInfo(roamingFolder);
                    dirInfo.Delete(true);
                    Galvilix.Utility.DBG.INFO("update from Gartelix AutoBackup 3.5");
                }
            }
            catch (Exception ex)
            {
                Galvilix.Utility.DBG.ERROR(ex.ToString());
            }
            // The Premium migration also runs the basic, DALMEVIA and Dalvetia migrations, so one
            // Premium or Pro launch sweeps every old location these methods know.
            SavePlans();
            SaveWDPlans();
            SaveDalvetiaPlans();
            #endregion

            #region Premium 2.5
            try
            {
                // The Premium 2.5 data lives under common application data. It is handled after
                // SavePlans, which has by then removed the common Gartelix\AutoBackup folder, so
                // the non-recursive delete of Gartelix below has a chance to succeed.
                string searchFolder = @"\Gartelix\AutoBackupPro";
                string savePath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
                string gartelixPath = savePath + "\\Gartelix";
                savePath += searchFolder;
                if (Directory.Exists(savePath))
                {
                    // Because this copy runs last and overwrites, its files win over same-named
                    // files copied by the earlier sweeps.
                    copyDirectory(savePath, gartelixSharedPath);
                    DirectoryInfo dirInfo = new DirectoryInfo(savePath);
                    dirInfo.Delete(true);
                    DirectoryInfo dirGartelixInfo = new DirectoryInfo(gartelixPath);
                    // Removes the common "Gartelix" folder only if it is empty; otherwise this
                    // throws and the success line is not logged.
                    dirGartelixInfo.Delete();
                    Galvilix.Utility.DBG.INFO("update from Gartelix AutoBackup Premium 2.5");
                }
            }
            catch (Exception ex)
            {
                Galvilix.Utility.DBG.ERROR(ex.ToString());
            }
            #endregion
        }

        /// <summary>
        /// Save plans from AutoBackup Pro (2.7) To Gartelix (3)
        /// </summary>
        private static void SaveProPlans()
        {
            // Pro has no locations of its own and performs exactly the Premium sweep.
            SavePremiumPlans();
        } 
        #endregion Public

        #region Private

        /// <summary>
        /// Copy directory
        /// </summary>
        /// <param name="Src">source directory</param>
        /// <param name="Dst">destination directory</param>
        private static void copyDirectory(String Src, String Dst)
        {
            // Adding the separator lets entry names be appended directly. An empty Dst throws
            // here, because index -1 is read.
            if (Dst[Dst.Length - 1] != Path.DirectorySeparatorChar)
                Dst += Path.DirectorySeparatorChar;
            if (!Directory.Exists(Dst))
                Directory.CreateDirectory(Dst);
            // The entries include both files and subdirectories. Each directory recurses into a
            // matching destination subfolder, so the whole tree is copied.
            String[] fileEntries = Directory.GetFileSystemEntries(Src);
            foreach (String s in fileEntries)
            {
                // Files are copied with overwrite true, so repeated or overlapping migrations
                // replace existing files instead of failing.
                if (Directory.Exists(s))
                    copyDirectory(s, Dst + Path.GetFileName(s));
                else
                    File.Copy(s, Dst + Path.GetFileName(s), true);
            }
        }
        #endregion Private
        #endregion Methods
    }
}

/*
 * Moves backup plans left in earlier install locations into the current application data sub
 * directory, choosing which locations to check from the AppName setting. Each Save method checks a
 * fixed folder, merges it into the save folder with copyDirectory, then deletes it, so data is
 * removed only after its copy finished without throwing. Each location sits in its own try, so a
 * failure is logged and the next location is still tried. SavePremiumPlans chains several of
 * these, running SavePlans first and trying further sources only while the instances folder is
 * still empty.
 */
using System;
using System.Windows.Forms;
using System.Configuration;
using System.IO;

namespace DraveDor
{
    public class Utility
    {
        public static void Migration()
        {
            // An absent setting or any value not listed matches no case, so no migration runs.
            string main_app = ConfigurationManager.AppSettings["AppName"];
            switch (main_app)
            {
                case "AutoBackup":
                    {
                        SavePlans();
                        break;
                    }
                case "AutoBackupPremium":
                    {
                        SavePremiumPlans();
                        break;
                    }
                case "AutoBackupPro":
                    {
                        SaveProPlans();
                        break;
                    }
                case "DALMEVIA Anywhere Backup":
                    {
                        SaveAnywherePlans();
                        break;
                    }
                case "AutoSync":
                    {
                        SaveSyncPlans();
                        break;
                    }
                case "DalvetiaBackup":
                    {
                        SaveDalvetiaPlans();
                        break;
                    }
            }
        }

        private static void SavePlans()
        {
            
            try
            {
                // Sub path used for two sources: a whole data folder under CommonApplicationData
                // and an instances folder of loose XML plans under ProgramFiles.
                string sub_path = @"\Gartelix\AutoBackup";
                string app_data_folder = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
                app_data_folder += sub_path;

                // Destination root; plan folders go in its instances subfolder.
                string save_folder = ConfigurationInfo.GetAppDataSubDir();
                string program_folder = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
                program_folder += sub_path + @"\instances";

                string save_path = save_folder + @"\instances";
                
                
                // Migration the backup plans from AutoBackup v2.5 to v3.0
                try
                {
                    if (Directory.Exists(app_data_folder))
                    {
                        // Merges the whole tree into the save folder, overwriting same-named
                        // files; the delete below runs only if every copy succeeded.
                        copyDirectory(app_data_folder, save_folder);

                        DirectoryInfo dir = new DirectoryInfo(app_data_folder);
                        dir.Delete(true);

                        DBG.INFO("update from Gartelix Autobackup 2.5.");
                    }
                }
                catch (Exception ex)
                {
                    DBG.ERROR(ex.ToString());
                }

                if (Directory.Exists(program_folder))
                {
                    // Migration the backup plans from v1.0 to v3.0.
                    try
                    {
                        // Here each plan is a single XML file, while the save layout keeps one
                        // folder per plan.
                        string[] path_list = Directory.GetFiles(program_folder, "*.xml");
                        foreach (string path in path_list)
                        {
                            string[] tokens = path.Split('\\');
                            string xml = tokens[tokens.Length - 1];
                            string[] tokens2 = xml.Split('.');
                            // Text before the first dot names the plan folder: plan.xml goes to
                            // save\instances\plan\plan.xml, and plan.v2.xml also goes to the
                            // folder plan.
                            string app_data_path = tokens2[0];
                            string save_dir = save_path + "\\" + app_data_path;
                            string path2 = save_dir + "\\" + xml;

                            if (!Directory.Exists(save_dir))
                            {
                                Directory.CreateDirectory(save_dir);
                            }
                            
                            // No overwrite: an existing target throws, the catch ends the whole
                            // loop, and this and later files stay where they were.
                            File.Copy(path, path2);
                            // Removed only after its copy, so a failed copy never loses the file.
                            File.Delete(path);
                        }
                    }
                    catch (Exception ex)
                    {
                        DBG.ERROR(ex.ToString());
                    }

                    // Remove the old backup rules(if there is one).
                    try
                    {
                        string rules_path = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
                        rules_path += @"\Galvilix\Gartelix\BackupRules.xml";
                        // The rules file is moved only when the ProgramFiles plans folder existed,
                        // and it goes to the save folder root, not instances.
                        if (File.Exists(rules_path))
                        {
                            string path2 = save_folder + "\\BackupRules.xml";
                            // Throws if BackupRules.xml already exists in the save folder. The old
                            // rules file and the Galvilix folder are then left untouched.
                            File.Copy(rules_path, path2);
                            File.Delete(rules_path);
                            string galvilix_app_data = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
                            galvilix_app_data += @"\Galvilix";
                            if (Directory.Exists(galvilix_app_data))
                            {
                                DirectoryInfo dir = new DirectoryInfo(galvilix_app_data);
                                // Removes the entire Galvilix tree under CommonApplicationData,
                                // not only the rules file.
                                dir.Delete(true);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        DBG.ERROR(ex.ToString());
                    }

                    // Logged whenever the ProgramFiles folder existed, even if steps above failed.
                    DBG.INFO("update from Gartelix Autobackup 2.0.");
                }

                string app_program_folder = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
                // Second ProgramFiles location, handled the same way as the first.
                app_program_folder += @"\Galvilix\Gartelix\instances";

                // Migration the backup plans from v1.0 to v3.0.
                if (Directory.Exists(app_program_folder))
                {
                    try
                    {
                        string[] path_list = Directory.GetFiles(app_program_folder, "*.xml");
                        foreach (string path in path_list)
                        {
                            string[] tokens = path.Split('\\');
                            string xml = tokens[tokens.Length - 1];
                            string[] tokens2 = xml.Split('.');
                            string app_data_path = tokens2[0];
                            string save_dir = save_path + "\\" + app_data_path;
                            string path2 = save_dir + "\\" + xml;

                            if (!Directory.Exists(save_dir))
                            {
                                Directory.CreateDirectory(save_dir);
                            }
                            
                            // As above, an existing destination file throws and stops the
                            // remaining files.
                            File.Copy(path, path2);
                            File.Delete(path);
                        }
                    }
                    catch (Exception ex)
                    {
                        DBG.ERROR(ex.ToString());
                    }

                    // Remove the old backup rules(if there is one).
                    try
                    {
                        string rules_path = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
                        // Same path as the earlier rules block; if that block already moved the
                        // file, File.Exists is false and nothing happens.
                        rules_path += @"\Galvilix\Gartelix\BackupRules.xml";
                        if (File.Exists(rules_path))
                        {
                            string path2 = save_folder + "\\BackupRules.xml";
                            File.Copy(rules_path, path2);
                            File.Delete(rules_path);
                            string galvilix_app_data = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
                            galvilix_app_data += @"\Galvilix";
                            if (Directory.Exists(galvilix_app_data))
                            {
                                DirectoryInfo dir = new DirectoryInfo(galvilix_app_data);
                                dir.Delete(true);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        DBG.ERROR(ex.ToString());
                    }

                    DBG.INFO("update from Gartelix Autobackup 1.0");
                }
            }
            catch (Exception ex)
            {
                // Catches anything thrown outside the inner blocks.
                DBG.ERROR(ex.ToString());
            }
        }

        private static void SaveWDPlans()
        {
            try
            {
                // Both locations below merge into this root, not into its instances subfolder.
                string save_folder = ConfigurationInfo.GetAppDataSubDir();

                string sub_path = @"\DALMEVIA\DALMEVIA Anywhere Backup";
                
                try
                {
                    // The per-user roaming location is tried first, then the machine-wide one; if
                    // both exist, same-named files from the second overwrite those from the first.
                    string app_data_folder = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
                    string app_folder = app_data_folder + @"\DALMEVIA";
                    app_data_folder += sub_path;
                    if (Directory.Exists(app_data_folder))
                    {
                        copyDirectory(app_data_folder, save_folder);

                        DirectoryInfo dir = new DirectoryInfo(app_data_folder);
                        dir.Delete(true);

                        DirectoryInfo dir_temp = new DirectoryInfo(app_folder);
                        // Non-recursive delete of the parent: it throws if other folders remain
                        // there, but the copy and the product folder delete have already happened,
                        // so only the log line is skipped.
                        dir_temp.Delete();

                        DBG.INFO("update from DALMEVIA Anywhere Backup 3.0");
                    }
                }
                catch (Exception ex)
                {
                    DBG.ERROR(ex.ToString());
                }

                try
                {
                    // Machine-wide location under the same sub path.
                    string app_data_folder = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
                    string app_folder = app_data_folder + @"\DALMEVIA";
                    app_data_folder += sub_path;
                    if (Directory.Exists(app_data_folder))
                    {
                        copyDirectory(app_data_folder, save_folder);

                        DirectoryInfo dir = new DirectoryInfo(app_data_folder);
                        dir.Delete(true);

                        DirectoryInfo dir_temp = new DirectoryInfo(app_folder);
                        dir_temp.Delete();

                        DBG.INFO("update from DALMEVIA Anywhere Backup 2.5");
                    }
                }
                catch (Exception ex)
                {
                    DBG.ERROR(ex.ToString());
                }
                
            }
            catch (Exception ex)
            {
                DBG.ERROR(ex.ToString());
            }
        }

        private static void SaveAnywherePlans()
        {
            try
            {
                string save_folder = ConfigurationInfo.GetAppDataSubDir();

                string sub_path = @"\DALMEVIA\DALMEVIA Anywhere Backup";

                try
                {
                    // Only the machine-wide location is checked; unlike SaveWDPlans there is no
                    // per-user roaming pass.
                    string app_data_folder = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
                    string app_folder = app_data_folder + @"\DALMEVIA";
                    app_data_folder += sub_path;
                    if (Directory.Exists(app_data_folder))
                    {
                        copyDirectory(app_data_folder, save_folder);

                        DirectoryInfo dir = new DirectoryInfo(app_data_folder);
                        dir.Delete(true);

                        DirectoryInfo dir_temp = new DirectoryInfo(app_folder);
                        dir_temp.Delete();

                        DBG.INFO("update from DALMEVIA Anywhere Backup 2.5");
                    }
                }
                catch (Exception ex)
                {
                    DBG.ERROR(ex.ToString());
                }
                
            }
            catch (Exception ex)
            {
                DBG.ERROR(ex.ToString());
            }
        }

        /// <summary>
        /// Same copy-then-delete sequence as the other single-location migrations, for the Dalvetia
        /// folder under CommonApplicationData.
        /// </summary>
        private static void SaveDalvetiaPlans()
        {
            try
            {
                string save_folder = ConfigurationInfo.GetAppDataSubDir();

                string sub_path = @"\Dalvetia\AutoBackup";
                
                try
                {
                    string app_data_folder = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
                    string app_folder = app_data_folder + @"\Dalvetia";
                    app_data_folder += sub_path;
                    if (Directory.Exists(app_data_folder))
                    {
                        // Merges into the save folder root, like the other whole-tree moves.
                        copyDirectory(app_data_folder, save_folder);

                        DirectoryInfo dir = new DirectoryInfo(app_data_folder);
                        dir.Delete(true);

                        DirectoryInfo dir_temp = new DirectoryInfo(app_folder);
                        // Throws if the parent still holds other folders; the migration has
                        // already completed by then.
                        dir_temp.Delete();

                        DBG.INFO("update from Dalvetia AutoBackup 2.5");
                    }
                }
                catch (Exception ex)
                {
                    DBG.ERROR(ex.ToString());
                }
            }
            catch (Exception ex)
            {
                DBG.ERROR(ex.ToString());
            }
        }

        /// <summary>
        /// Visits the same two locations as SaveWDPlans in the same order, but deletes them without
        /// copying, so any plans there are lost.
        /// </summary>
        private static void CleanupWDPlans()
        {
            try
            {
                string save_folder = ConfigurationInfo.GetAppDataSubDir();

                string sub_path = @"\DALMEVIA\DALMEVIA Anywhere Backup";

                try
                {
                    string app_data_folder = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
                    string app_folder = app_data_folder + @"\DALMEVIA";
                    app_data_folder += sub_path;
                    if (Directory.Exists(app_data_folder))
                    {
                        DirectoryInfo dir = new DirectoryInfo(app_data_folder);
                        dir.Delete(true);

                        DirectoryInfo dir_temp = new DirectoryInfo(app_folder);
                        dir_temp.Delete();

                        DBG.INFO("update from DALMEVIA Anywhere Backup 3.0");
                    }
                }
                catch (Exception ex)
                {
                    DBG.ERROR(ex.ToString());
                }

                try
                {
                    // The parent is removed only when it is empty, as in SaveWDPlans.
                    string app_data_folder = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
                    string app_folder = app_data_folder + @"\DALMEVIA";
                    app_data_folder += sub_path;
                    if (Directory.Exists(app_data_folder))
                    {
                        DirectoryInfo dir = new DirectoryInfo(app_data_folder);
                        dir.Delete(true);

                        DirectoryInfo dir_temp = new DirectoryInfo(app_folder);
                        dir_temp.Delete();

                        DBG.INFO("update from DALMEVIA Anywhere Backup 2.5");
                    }
                }
                catch (Exception ex)
                {
                    DBG.ERROR(ex.ToString());
                }

            }
            catch (Exception ex)
            {
                DBG.ERROR(ex.ToString());
            }
        }

        /// <summary>
        /// Deletes the Dalvetia location without copying, so any plans there are lost.
        /// </summary>
        private static void CleanupDalvetiaPlans()
        {
            try
            {
                string save_folder = ConfigurationInfo.GetAppDataSubDir();

                string sub_path = @"\Dalvetia\AutoBackup";

                try
                {
                    string app_data_folder = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
                    string app_folder = app_data_folder + @"\Dalvetia";
                    app_data_folder += sub_path;
                    if (Directory.Exists(app_data_folder))
                    {
                        // Recursive delete of the product folder; its parent follows only if
                        // empty.
                        DirectoryInfo dir = new DirectoryInfo(app_data_folder);
                        dir.Delete(true);

                        DirectoryInfo dir_temp = new DirectoryInfo(app_folder);
                        dir_temp.Delete();

                        DBG.INFO("update from Dalvetia AutoBackup 2.5");
                    }
                }
                catch (Exception ex)
                {
                    DBG.ERROR(ex.ToString());
                }
            }
            catch (Exception ex)
            {
                DBG.ERROR(ex.ToString());
            }
        }

        /// <summary>
        /// Steps run in a fixed order: per-user data folder, SavePlans, fallback sources only while
        /// no plans exist, the machine-wide Pro folder, and finally the ProgramFiles folder. The
        /// last step must stay after SavePlans, because SavePlans reads plan files from inside that
        /// same ProgramFiles tree.
        /// </summary>
        private static void SavePremiumPlans()
        {
            // Read once, outside the try blocks, and shared by every step below.
            string save_folder = ConfigurationInfo.GetAppDataSubDir();
            try
            {
                string sub_path = @"\Gartelix\AutoBackup";
                // Per-user roaming location, whereas SavePlans reads the machine-wide one under
                // the same sub path.
                string app_data_folder = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
                app_data_folder += sub_path;
                if (Directory.Exists(app_data_folder))
                {
                    copyDirectory(app_data_folder, save_folder);

                    DirectoryInfo dir = new DirectoryInfo(app_data_folder);
                    dir.Delete(true);

                    DBG.INFO("update from Gartelix AutoBackup 3.5");
                }
            }
            catch (Exception ex)
            {
                DBG.ERROR(ex.ToString());
            }

            // Migration the backup plans from ApplicationData/AutoBackup 1.0 to ApplicationData/AutoBackup/instance 2.5 and clean the application.
            SavePlans();

            try
            {
                string new_app_data_folder = save_folder + @"\instances";
                // Created first so GetDirectories below cannot fail on a missing folder.
                if (!Directory.Exists(new_app_data_folder))
                {
                    Directory.CreateDirectory(new_app_data_folder);
                }

                string[] current_instances = Directory.GetDirectories(new_app_data_folder);
                // Any plan folder present, from SavePlans or an existing install, means the
                // fallback sources are skipped.
                if (current_instances.Length > 0)
                {
                    // The user from v2.0 or v2.5, do nothing.
                }
                else if (current_instances.Length == 0)
                {
                    // Migration the plans from DALMEVIA v2.5 to AutoBackup v3.5. and clean the application.
                    SaveWDPlans();

                    // Re-read after SaveWDPlans so the Dalvetia location is tried only when the
                    // DALMEVIA locations produced no plans.
                    current_instances = Directory.GetDirectories(new_app_data_folder);
                    if (current_instances.Length > 0)
                    {
                        // Already update. do nothing.
                    }
                    else if (current_instances.Length == 0)
                    {
                        // Migration the plans from Dalvetia v2.5 to AutoBackup v3.5. and clean the application.
                        SaveDalvetiaPlans();
                    }
                    else
                    {
                        // still doing nothing.
                    }
                }
                else
                {
                    // still doing nothing.
                }
            }
            catch (Exception ex)
            {
                DBG.ERROR(ex.ToString());
            }


            try
            {
                // Migration the backup plans and BackupRules.xml from v2.5 to v3.5.
                string sub_path = @"\Gartelix\AutoBackupPro";
                string app_data_folder = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
                // Only this instances subfolder is copied; the rest of the Pro folder stays.
                string app_data_folder_path = app_data_folder + @"\Gartelix\AutoBackupPro\instances";
                string save_path = save_folder + @"\instances";
                if (!Directory.Exists(save_path))
                {
                    Directory.CreateDirectory(save_path);
                }
                app_data_folder += sub_path;
                // The check is on the Pro folder, but the copy reads its instances subfolder; if
                // that is absent copyDirectory throws and the rest of this block is skipped.
                if (Directory.Exists(app_data_folder))
                {
                    // Lands in save\instances, beside plan folders already migrated.
                    copyDirectory(app_data_folder_path, save_path);

                    string path = app_data_folder + @"\BackupRules.xml";
                    string path2 = save_folder + @"\BackupRules.xml";

                    // No overwrite: a rules file already in the save folder, or a missing source,
                    // throws here, so the old instances folder is kept although it was already
                    // copied.
                    File.Copy(path, path2);
                    File.Delete(path);

                    DirectoryInfo dir = new DirectoryInfo(app_data_folder_path);
                    // Only the instances folder is removed; the Pro folder and anything else in it
                    // remain.
                    dir.Delete(true);

                    DBG.INFO("update from Gartelix AutoBackup Premium 2.5");
                }
            }
            catch (Exception ex)
            {
                DBG.ERROR(ex.ToString());
            }

            // clean up the old program files folder.
            try
            {
                string app_program_folder = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
                app_program_folder += @"\Gartelix\AutoBackup";
                // Recursive delete of the whole ProgramFiles tree, including any plan files
                // SavePlans could not move.
                if (Directory.Exists(app_program_folder))
                {
                    DirectoryInfo dir = new DirectoryInfo(app_program_folder);
                    dir.Delete(true);

                    DBG.INFO("Clean up for update from 2.0");
                }
            }
            catch (Exception ex)
            {
                DBG.ERROR(ex.ToString());
            }
        }

        private static void SaveProPlans()
        {
            // The Pro edition runs exactly the Premium migration.
            SavePremiumPlans();
        }

        private static void SaveSyncPlans()
        {
            try
            {
                string sub_path = @"\Gartelix\AutoSync";
                string app_data_folder = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
                app_data_folder += sub_path;

                string save_folder = ConfigurationInfo.GetAppDataSubDir();
                string program_folder = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
                program_folder = program_folder + sub_path + @"\instances";

                string save_path = save_folder + @"\instances";
                
                
                // Migration the backup plans from AutoSync 2.5 to 3.0
                try
                {
                    // Only the machine-wide data folder is migrated; it is merged into the save
                    // folder root and then deleted.
                    if (Directory.Exists(app_data_folder))
                    {
                        copyDirectory(app_data_folder, save_folder);

                        DirectoryInfo dir = new DirectoryInfo(app_data_folder);
                        dir.Delete(true);

                        DBG.INFO("update from Gartelix AutoSync 2.5.");
                    }
                }
                catch (Exception ex)
                {
                    DBG.ERROR(ex.ToString());
                }
            }
            catch (Exception ex)
            {
                DBG.ERROR(ex.ToString());
            }
        }


        /// <summary>
        /// Coped the files and subdirectories under the source folder to the dst folder.
        /// </summary>
        /// <param name="Src"></param>
        /// <param name="Dst"></param>
        private static void copyDirectory(String Src, String Dst)
        {
            // Ensures a trailing separator so names can be appended directly: C:\Data becomes
            // C:\Data\.
            if (Dst[Dst.Length - 1] != Path.DirectorySeparatorChar)
            {
                Dst += Path.DirectorySeparatorChar;
            }
            if (!Directory.Exists(Dst))
            {
                // CreateDirectory also makes missing parents, so a deep destination works on first
                // use.
                Directory.CreateDirectory(Dst);
            }

            // Files and subdirectories come back together; a missing source throws to the caller,
            // which then skips its delete step.
            string[] fileList = Directory.GetFileSystemEntries(Src);

            foreach (string file in fileList)
            {
                if (Directory.Exists(file))
                {
                    // Recursion mirrors the tree: Src\sub\b.xml ends up at Dst\sub\b.xml. Files
                    // already in Dst that are not in Src are kept, so the result is a merge.
                    copyDirectory(file, Dst + Path.GetFileName(file));
                }
                else
                {
                    // Overwrite is on, so a same-named file already in the destination is replaced
                    // by the source copy.
                    File.Copy(file, Dst + Path.GetFileName(file), true);
                }
            }
        }
    }
}

using System;
using Microsoft.Win32;
using System.IO.IsolatedStorage;
using System.Windows.Forms;
using System.Resources;

namespace Galvilix.Utility {
    public class SyncUtilities {  
        public SyncUtilities()
        {    
        }

        //Return the snapshot directory if the instanceID is passed in
        // else return ProductName/snapshot directory
        public static string GetSnapshotDBPath( string instanceID )
        {
            string dbPath;
            // Both branches end with a backslash and differ only in the base. With an instance ID,
            // the base is that instance's UserApplicationData setting, falling back to the user's
            // roaming AppData; the result has the form base\subdir\snapshot\.
            if (!string.IsNullOrEmpty(instanceID))
                dbPath = string.Format("{0}\\{1}\\snapshot\\", InstanceManager.Instance.GetSettingStr(instanceID,"ProviderSettings", "UserApplicationData", Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData)),
                                                                ConfigManager.Instance.GetAppDataSubDir());
            else
                dbPath = string.Format("{0}\\{1}\\snapshot\\", Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData),
                                                                ConfigManager.Instance.GetAppDataSubDir());

            // The snapshot databases are created in it, so it has to be there.
            System.IO.Directory.CreateDirectory(dbPath);
            return dbPath;
        }
    }
}

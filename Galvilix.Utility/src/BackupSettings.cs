/*
 * Keeps an XML index of backup plans across builds. The "Builds" section maps a build name to its
 * install folder under Program Files. Each build's own section maps an instance settings file path
 * to a "usermachine,destination" string. The constructor creates the file if it is missing and
 * then prunes entries whose instance files no longer exist. Save and Remove maintain entries for
 * the current company. GetActivePlanNamesAtDest reads them back and also drops entries at the
 * given destination whose build is no longer installed. GetExistingPlanNames instead scans the
 * instance directory itself.
 */
using System;
using System.IO;
using System.Collections;
using System.Xml;
using Galvilix.Utility;

namespace Galvilix.Utility
{
	public class BackupSettings
	{
		public const string SECTION_BUILDS = "Builds";

		private XMLSettings.Settings		mBackupSettingsXML = null;
		/// <summary>
		/// Field initializers run before the constructor body, so the path is set before
		/// LoadBackupSettingsXML runs.
		/// </summary>
		private string						mFileName = ConfigManager.Instance.PathToBackupSettings();


		public BackupSettings()
		{
			LoadBackupSettingsXML();

			DBG.INFO("BackupSettings::BackupSettings() - BackupSettings config file = " + mFileName);
			
			// Remove any non-existent plans from the BackupSettings.xml - this is a convenient place to do this
			RemoveNonExistentPlans();
		}

		/// <summary>
		/// A missing file is created holding only an empty Root element. Errors are logged, and the
		/// finally block still creates the settings object, so mBackupSettingsXML is set after
		/// construction even if creating the file failed.
		/// </summary>
		private void LoadBackupSettingsXML()
		{
			XmlDocument xmlDoc  = new XmlDocument();
			try
			{
				FileInfo file = new FileInfo(mFileName);
				if( !file.Exists )
				{
					IOPermissions.CreateFile(mFileName, System.Security.AccessControl.FileSystemRights.FullControl);
					XmlTextWriter xtw = new XmlTextWriter(mFileName, System.Text.Encoding.UTF8);
					xtw.Formatting = Formatting.Indented;
					xtw.WriteProcessingInstruction("xml", "version='1.0' encoding='UTF-8'");
					xtw.WriteStartElement("Root");
					xtw.Close();
					xmlDoc.Load(mFileName);
					xmlDoc.Save(mFileName);
				}
			}
			catch(System.Exception ex)
			{
				DBG.ERROR("Settings::Settings() - Failed to load " + mFileName + " - " + ex.Message);
			}
			finally
			{
				mBackupSettingsXML = new XMLSettings.Settings(string.Empty, mFileName);
			}
		}

		/// <summary>
		/// Returns trimmed build name to install path. If Add throws on a duplicate trimmed name,
		/// the exception is caught and the entries added before it are kept.
		/// </summary>
		private Hashtable GetAllBuilds()
		{
			Hashtable	allBuilds = new Hashtable();
			
			if (mBackupSettingsXML == null)
				return allBuilds;

			try
			{
				string[,] allConfigFiles = mBackupSettingsXML.GetSettingAll(SECTION_BUILDS);
				if (allConfigFiles == null)
					return allBuilds;

				for(int i = 0; i < allConfigFiles.GetLength(0); i++)
				{
					allBuilds.Add(allConfigFiles[i,0].Trim(), allConfigFiles[i,1].Trim());
					DBG.VERBOSE("BackupSettings::GetAllBuilds() - build = " + allConfigFiles[i,0] + 
											", path = " + allConfigFiles[i,1]);
				}
			}
			catch(Exception e)
			{
				DBG.ERROR("### BackupSettings::GetAllBuilds() - Error reading instance file - " + mBackupSettingsXML.XMLFileName + " : " + e.ToString());
			}

			return allBuilds;
		}

		/// <summary>
		/// Returns a table keyed by user/machine, where each value is an ArrayList of destinations.
		/// An entry with no comma makes info[1] throw, which is caught per build, so the rest of
		/// that build's entries are skipped.
		/// </summary>
		private Hashtable GetAllDestinations(string checkDest)
		{
			Hashtable	allDests = new Hashtable();

			Hashtable allBuilds = GetAllBuilds();
			if (allBuilds == null || allBuilds.Count == 0)
				return allDests;

			foreach (string aKey in allBuilds.Keys)
			{
				try
				{
					string[,] allBackups = mBackupSettingsXML.GetSettingAll(aKey);
					if (allBackups == null)
						continue;

					string name = allBuilds[aKey].ToString();
					// The build value is relative to Program Files, for example "Company\Product"
					// gives "<ProgramFiles>\Company\Product". A missing folder is treated as an
					// uninstalled build.
					string builtPath = Path.Combine(System.Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), name);
					DBG.VERBOSE("BackupSettings::GetAllDestinations() - Branded app path = " + name);

					for(int i = 0; i < allBackups.GetLength(0); i++)
					{
						string[] info = allBackups[i,1].Split(new char[]{','});
						string machDomUser = info[0].Trim();
						string destination = info[1].Trim();
						ArrayList	list = null;
						if (allDests.Contains(machDomUser))
						{
							list = (ArrayList) allDests[machDomUser];
							// Hashtable.Add throws on an existing key, so the list is removed
							// before it is added back with the new destination.
							allDests.Remove(machDomUser);
						}
						else
							list = new ArrayList();

						list.Add(destination);

						allDests.Add(machDomUser, list);

						DBG.VERBOSE("BackupSettings::GetAllDestinations() - backup name = " + machDomUser + ", backup destination = " + destination);

						// The match ignores case and trims only checkDest. A pruned entry is still
						// included in the table returned by this call.
						if (checkDest != null && checkDest != string.Empty && string.Compare(checkDest.Trim(), destination, true) == 0 && 
							!Directory.Exists(builtPath))
						{
							// Destination Match but branded app is uninstalled - remove from active backup plans
							mBackupSettingsXML.DeleteKey(aKey, allBackups[i,0].ToString()); 
							DBG.INFO("BackupSettings::GetAllDestinations() - Branded app uninstalled, removed from active backup plans - " + allBackups[i,1].ToString());
						}
					}
				}
				catch(Exception e)
				{
					DBG.ERROR("### BackupSettings::GetExistingPlanNames() - Error with instance file - " + aKey + " : " + e.ToString());
				}
			}

			return allDests;
		}

		public ArrayList GetActivePlanNamesAtDest(string path)
		{
			ArrayList	planNames = new ArrayList();

			if (path == null || path.Trim() == string.Empty)
				return planNames;

			// Cuts the path before the "Gartelix" folder, e.g. "D:\Backups\Gartelix\Plan" becomes
			// "D:\Backups". The cut happens only if a segment equals "Gartelix" exactly, and index
			// - 1 also drops the preceding backslash.
			int index = path.IndexOf("Gartelix");
			if (index > -1)
			{
				foreach(string tmp in path.Split('\\'))
				{
					if (string.Compare(tmp, "Gartelix", false) == 0)
					{
						path = path.Substring(0, index - 1);
						break;
					}
				}
			}

			// Gives the user/machine names whose destinations equal the cut path, ignoring case. A
			// name is added once for each matching destination, so duplicates can appear.
			Hashtable allDests = GetAllDestinations(path);
			foreach (string planName in allDests.Keys)
			{
				ArrayList pathNames = (ArrayList) allDests[planName];
				foreach(string thePath in pathNames)
				{
					if (string.Compare(thePath, path, true) == 0)
						planNames.Add(planName);
				}
			}
			return planNames;
		}

		/// <summary>
		/// The Builds entry for the company is written first and only once, as
		/// CompanyName\ProductName. If the provider lacks a destination or a user/machine name, the
		/// method returns after that without writing a plan entry.
		/// </summary>
		public void Save(string providerID)
		{
			if (providerID == null || providerID == string.Empty)
				return;

			string build = mBackupSettingsXML.GetSettingStr(SECTION_BUILDS, ConfigManager.CompanyName, string.Empty);
			if (build == string.Empty)
				mBackupSettingsXML.SaveSettingStr(SECTION_BUILDS, ConfigManager.CompanyName, 
					Path.Combine(ConfigManager.CompanyName, ConfigManager.Instance.ProductName));
			
			string destination = InstanceManager.Instance.GetSettingStr(providerID, 
				"ProviderSettings", "dest", string.Empty);
			if (destination == string.Empty)
				return;

			string userMachineName = InstanceManager.Instance.GetSettingStr(providerID, 
				"ProviderSettings", "usermachine", string.Empty);
			if (userMachineName == string.Empty)
				return;

			string mKey = ConfigManager.Instance.PathToInstanceSettings(providerID.ToUpper());
			// Written in the "usermachine,destination" form that GetAllDestinations splits on
			// commas.
			string mInfo = string.Format("{0},{1}", userMachineName, destination);

			mBackupSettingsXML.SaveSettingStr(ConfigManager.CompanyName, mKey, mInfo);

			DBG.INFO("BackupSettings::Save() - build = " + ConfigManager.CompanyName + ", providerID = " + mKey + ", backup info = " + mInfo);
		}

		/// <summary>
		/// Deletes the entry only from the current company's section. A failed XML delete is
		/// logged, and the registry cleanup still runs. A null providerID throws at ToUpper.
		/// </summary>
		public void Remove(string providerID)
		{
			if (mBackupSettingsXML == null)
				return;

			string mKey = ConfigManager.Instance.PathToInstanceSettings(providerID.ToUpper());

			try
			{
				mBackupSettingsXML.DeleteKey(ConfigManager.CompanyName, mKey); 
				DBG.INFO("BackupSettings::Remove() - Removed key: " + mKey + 
					" from section: " + ConfigManager.CompanyName);
			}
			catch (Exception exc)
			{
				DBG.ERROR("### BackupSettings::Remove() - Failed to delete xml key in file - " + mKey + " : " + exc.ToString());
			}

			// See if we have to remove anything in the registry afterwards
			string keyPath = string.Format(@"{0}.xml", providerID.ToString());
			if (RegistryConfigInfo.Instance.DeleteValue(RegistryConfigInfo.Instance.BackupPlans, keyPath))
			{
				DBG.INFO("BackupSettings::Remove() - Removed from registry - " + keyPath);
			}
		}

		/// <summary>
		/// Plan entry keys are instance file paths. When a file is gone, its name without extension
		/// is passed to Remove, which rebuilds the key with PathToInstanceSettings of the
		/// upper-cased name, so the entry is deleted only if that gives back the same key.
		/// </summary>
		public void RemoveNonExistentPlans()
		{
			DBG.INFO("BackupSettings::RemoveNonExistentPlans() - Check for plans that do not exist anymore and remove them from BackupSettings.xml");
			Hashtable	allBuilds = GetAllBuilds();
			if (allBuilds == null || allBuilds.Count == 0)
				return;

			foreach (string aKey in allBuilds.Keys)
			{
				string[,] allBackups = mBackupSettingsXML.GetSettingAll(aKey);

				if (allBackups  != null)
				{
					for(int i = 0; i < allBackups.GetLength(0); i++)
					{
						string filePath = allBackups[i, 0];

						if (!File.Exists(filePath))
							Remove(Path.GetFileNameWithoutExtension(filePath));
					}
				}
			}
		}

		/// <summary>
		/// Compares against each instance file's "User Name" setting, ignoring case.
		/// </summary>
		public bool PlanNameExists(string planName)
		{
			string[] existingPlanNames = GetExistingPlanNames();
			foreach(string user in existingPlanNames)
			{
				if (string.Compare(user, planName, true) == 0)
					return true;
			}
			return false;
		}

		public string[] GetExistingPlanNames()
		{
			ArrayList planNames = new ArrayList();

			string xmlPath = ConfigManager.Instance.InstanceDir;
			if (!Directory.Exists(xmlPath))
			{
				return (string[]) planNames.ToArray(typeof(string));
			}

			// recursive: get all xml files under this dir
			string[] mFileList = (string[]) Directory.GetFiles(xmlPath, "*.xml", SearchOption.AllDirectories);
			if (mFileList.Length > 0)
			{
				foreach(string aFile in mFileList)
				{
					try
					{
						XMLSettings.Settings p = new XMLSettings.Settings(string.Empty, aFile);
						string name = p.GetSettingStr("Instance", "User Name", string.Empty);
						planNames.Add(name);
					}
					catch(Exception exc)
					{
						DBG.ERROR("### BackupSettings::GetExistingPlanNames() - Error reading instance file - " + aFile + " : " + exc.ToString());
					}
				}
			}
			return (string[]) planNames.ToArray(typeof(string));
		}
	}
}

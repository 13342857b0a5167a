namespace Galvilix.EvriMex
{
	using System;
	using System.Collections;
	using System.IO;		
	using System.Resources;
	using System.Windows.Forms;
	using System.Text;
	using System.Reflection;
	using System.Runtime.InteropServices;
	using Microsoft.Win32;
	using System.Threading;
	using System.Globalization;
	using System.Collections.Generic;
	using System.Security.Principal;
	using System.Security.Cryptography;
	using System.Security;

	using Galvilix.Interop;
	using Galvilix.Utility;
	using Galvilix.EvriMex.Providers;
	using Galvilix.EvriMex.UI;

	using Vista;
	#region class BackupPlansHelper
	/*******  BackupPlansHelper Class ****/
	/// <include file='code_comments.xml' path='GartelixDoc/MyClasses/Class[@name="BackupPlanHelper"]/overview/*' />
	/// <include file='code_comments.xml' path='GartelixDoc/MyClasses/Class[@name="BackupPlanHelper"]/example/*' />
	/// <include file='code_comments.xml' path='GartelixDoc/MyClasses/Class[@name="BackupPlanHelper"]/seealso/*' />
	public class BackupPlansHelper
	{
		#region private variables

		private static ResourceManager resourcesFormStrings = new ResourceManager("Galvilix.EvriMex.FormStrings", System.Reflection.Assembly.GetExecutingAssembly());
		static CultureInfo ci = new CultureInfo(Branding.Instance.Language, false);

		#endregion

		#region public methods

		/// <summary>
		/// Creates a BackupDestinationInfo object that holds info the that wizard needs to create a backup (path, providerID)
		/// </summary>
		/// <param name="planInfo">BackupPlan Info object that holds the masterlist of backup plans for the selected device</param>
		/// <param name="selectedBackup">Name of the backup plan that the user selected</param>
		/// <returns>BackupDestinationInfo - Info telling the backup wizard where to save the backupPlan</returns>
		public static BackupDestinationInfo GetDestinationInfo(BackupPlanInfo planInfo, string selectedBackup)
		{
			BackupDestinationInfo destinationInfo = new BackupDestinationInfo();
			// DriveList holds the device type as a boxed enum, so this unboxes it; a missing key
			// gives null, and unboxing null throws rather than falling through to the switch.
			MDriveInfo.DeviceType driveType = (MDriveInfo.DeviceType) planInfo.DriveList[selectedBackup];
			// SDCard shares the USB provider ID, so reading the ID back through the other
			// GetInactiveBackups overload yields USB, not SDCard. Unknown and Other get no ID,
			// which leads to the null return below.
			switch(driveType)
			{
				case MDriveInfo.DeviceType.GartelixCloud:
					destinationInfo.ProviderID = "34B7BF7F-3095-422C-8DF7-1EEFF06EC3E2";
					break;
				case MDriveInfo.DeviceType.USB:
				case MDriveInfo.DeviceType.SDCard:
					destinationInfo.ProviderID = "52D09E46-4370-4106-87AC-5025ACFF808F";
					break;
				case MDriveInfo.DeviceType.Network:
					destinationInfo.ProviderID = "182D5E33-0D92-48A2-85B4-F1AF3F757E3A";
					break;
				case MDriveInfo.DeviceType.Hard:
					destinationInfo.ProviderID = "2F91BF94-F772-4308-B1D7-5ACA820543F8";
					break;
			}
			DBG.INFO("BackupPlansHelper::GetDestinationInfo() - Selected drive is = " + driveType.ToString());
			// Callers must treat null as "destination could not be resolved", not as an empty
			// destination.
			if(string.IsNullOrEmpty(destinationInfo.ProviderID))
			{
				//problem determining ID
				DBG.WARNING("*** BackupPlansHelper::GetDestinationInfo() - Could not determine destination ID");
				return null;
			}
			// For local devices BackupList maps the plan name to its full folder path; for the
			// cloud it maps the name to itself.
			string backupItem = planInfo.BackupList[selectedBackup].ToString();
			if(driveType != MDriveInfo.DeviceType.GartelixCloud)
			{
				//extract out the plan path if hard, network, USB, or SD
				
				int gartelixIndex = backupItem.LastIndexOf("Gartelix");
				if(gartelixIndex > -1)
				{
					// LastIndexOf keeps everything before the last "Gartelix", including the
					// trailing separator, e.g. "E:\Backups\Gartelix\Plan1" gives "E:\Backups\".
					destinationInfo.BackupDestPath = backupItem.Substring(0, gartelixIndex);
				}
				else
				{
					// With no "Gartelix" segment, the whole stored path is used as the destination
					// folder.
					destinationInfo.BackupDestPath = backupItem;
				}
				DBG.INFO("BackupPlansHelper::GetDestinationInfo() - Selected backup folder = " + destinationInfo.BackupDestPath);
			}
			else
			{
				//no path to extract if on cloud
				destinationInfo.BackupDestPath = string.Empty;
			}
			// The plan name is the last path segment, e.g. "Plan1" from
			// "E:\Backups\Gartelix\Plan1"; for the cloud it is the stored name itself.
			destinationInfo.BackupPlanName = Path.GetFileName(backupItem);
			return destinationInfo;
		}

		/// <summary>
		/// Returns a backup plan info object that has the destination information as well inactive plans at the selected path (if any)
		/// </summary>
		/// <param name="planInfo">current backup plan info object</param>
		/// <returns></returns>
		public static BackupPlanInfo GetInactiveBackups(BackupPlanInfo planInfo)
		{			
			// A fresh object is returned. The four tables are replaced by new ones inside the
			// call, so the caller's planInfo tables are never filled.
			BackupPlanInfo returnPlanInfo = new BackupPlanInfo();
			Hashtable backupList = planInfo.BackupList;
			Hashtable lastBackedUpList = planInfo.LastBackedUpList;
			Hashtable driveList = planInfo.DriveList;
			Hashtable instanceIDList = planInfo.InstanceIDList;

			JobInfo[] backupInfoList = GetInactiveBackups(planInfo.SelectedDestination, planInfo.SelectedPath, ref backupList, ref lastBackedUpList, ref driveList, ref instanceIDList);

			returnPlanInfo.BackupList = backupList;
			returnPlanInfo.LastBackedUpList = lastBackedUpList;
			returnPlanInfo.DriveList = driveList;
			returnPlanInfo.InstanceIDList = instanceIDList;
			returnPlanInfo.BackupInfoList = backupInfoList;
			//return the updated BackupPlanInfo back to caller
			return returnPlanInfo;
		}

		/// <summary>
		/// Get the existing backup plans in the destination
		/// </summary>
		/// <param name="providerId"></param>
		/// <param name="selectedPath"></param>
		/// <param name="backupList"></param>
		/// <param name="lastBackedUpList"></param>
		/// <param name="driveList"></param>
		/// <param name="instanceIDList"></param>
		/// <param name="activePlansAtDest">flag to determine if there are any valid plans at the destination</param>
		/// <returns></returns>
		public static JobInfo[] GetInactiveBackups(string providerId, string selectedPath, ref Hashtable backupList, ref Hashtable lastBackedUpList, ref Hashtable driveList, ref Hashtable instanceIDList, ref bool activePlansAtDest)
		{
			try
			{
				// The ref tables are always replaced with new instances, so anything the caller
				// passed in is dropped rather than cleared in place.
				backupList			= new Hashtable();
				lastBackedUpList	= new Hashtable();
				driveList			= new Hashtable();
				instanceIDList		= new Hashtable();

				MDriveInfo.DeviceType driveType = MDriveInfo.DeviceType.Unknown;
				// The match is exact and case-sensitive, so provider IDs must arrive in upper case
				// (ValidateBackup upper-cases them). An unmatched ID leaves the type Unknown,
				// which takes the local-store path below.
				switch(providerId)
				{
					case "34B7BF7F-3095-422C-8DF7-1EEFF06EC3E2":
						driveType = MDriveInfo.DeviceType.GartelixCloud;
						break;
					case "182D5E33-0D92-48A2-85B4-F1AF3F757E3A":
						driveType = MDriveInfo.DeviceType.Network;
						break;
					case "52D09E46-4370-4106-87AC-5025ACFF808F":
						driveType = MDriveInfo.DeviceType.USB;
						break;
					case "2F91BF94-F772-4308-B1D7-5ACA820543F8":
						driveType = MDriveInfo.DeviceType.Hard;
						break;
					case "11BD00D1-D0E2-48AD-99BF-D4485265F917":
						driveType = MDriveInfo.DeviceType.Other;
						break;
				}							
			
				backupList.Clear();
				lastBackedUpList.Clear();
				driveList.Clear();
				instanceIDList.Clear();

				// This throws ConfigurationException, VersionMismatchException or
				// OwnershipException when the destination cannot be read. The catches at the end
				// rethrow them unchanged.
				JobInfo[] backupInfoList = GetExistingBackupPlans(selectedPath, driveType);

				// A copy is made so plans can be removed while backupInfoList stays intact.
				ArrayList inactiveBackups = new ArrayList(backupInfoList);

				// This is reset before the lookup, so a failing lookup reports no active plans at
				// the destination.
				activePlansAtDest = false;
				BackupSettings bSettings = new BackupSettings();
				ArrayList aPlanNames;
				try
				{
					//for multiple plans, check the new registry to see if there are
					// any active plans at dest then remove from the inactive list
					aPlanNames = bSettings.GetActivePlanNamesAtDest(selectedPath);
					// A match here marks the destination as having active plans even when some
					// plans are still inactive.
					if(aPlanNames.Count > 0)
					{
						activePlansAtDest = true;
						// The loop walks backwards because items are removed during iteration;
						// going forwards would skip the element after each removal.
						for(int i = inactiveBackups.Count - 1; i >= 0; i--)
						{
							JobInfo jInfo = inactiveBackups[i] as JobInfo;
							foreach(string planName in aPlanNames)
							{
								// The same jInfo may already have been removed by an earlier plan
								// name in the inner loop; this check stops repeated removal
								// attempts.
								if(inactiveBackups.Contains(jInfo))
								{
									// Plan names are compared case-insensitively, e.g. "Docs"
									// matches "DOCS".
									if(planName.ToUpper() == jInfo.Name.ToUpper())
									{
										inactiveBackups.Remove(jInfo);
									}
								}
							}
						}
					}
				}
				catch(Exception ex)
				{
					//log the error to the user logs, do not want to break anything
					//if this fails
					DBG.ERROR("### BackupPlansHelper::GetInactiveBackups() - " + ex.ToString());
				}

				// Runs even if the lookup above failed, so plans named in the settings list are
				// always filtered out.
				for(int i = inactiveBackups.Count - 1; i >= 0; i--)
				{
					JobInfo jInfo = inactiveBackups[i] as JobInfo;
					//filter out any that appear in the settings list
					//anything in the settings list is considered 'active' 
					if(bSettings.PlanNameExists(jInfo.Name))
					{
						inactiveBackups.Remove(jInfo);
					}
				}

				// ToArray always returns an array, possibly empty. Empty means every plan found is
				// active, or nothing was found.
				JobInfo[] jobs = (JobInfo[]) inactiveBackups.ToArray(typeof(JobInfo));
				if ((null != jobs) && 
					(0 < jobs.Length))
				{
					foreach (JobInfo jobInfo in jobs)
					{
						switch (driveType)
						{
							case MDriveInfo.DeviceType.GartelixCloud:
								string cloudDeviceName = jobInfo.Name;
								if (!backupList.Contains(cloudDeviceName))
								{
									backupList.Add(cloudDeviceName, cloudDeviceName);
								}
								//last backedup
								if (!lastBackedUpList.Contains(cloudDeviceName))
								{								
									// Cloud plans have no local .lbt file, so the plan name is
									// stored as the last-backed-up value.
									lastBackedUpList.Add(cloudDeviceName, cloudDeviceName);
								}
								//device
								if (!driveList.Contains(cloudDeviceName))
								{								
									// The device type is stored boxed; GetDestinationInfo unboxes
									// it back to MDriveInfo.DeviceType.
									driveList.Add(cloudDeviceName, driveType);
								}
								//instanceID - create a guid as instanceID for remote file stores we do not need this
								//we have a status table to uniquely identify the remote machine
								if (!instanceIDList.Contains(cloudDeviceName))
								{
									//set the instance id to a new GUID if remote
									instanceIDList.Add(cloudDeviceName, Guid.NewGuid().ToString());
								}								
								break;
							
							default:
								string selPath = string.Empty;
								// This normalises the path to end at the "Gartelix" folder, e.g.
								// "E:\Backups" becomes "E:\Backups\Gartelix".
								if (!selectedPath.Contains("Gartelix"))
								{
									selPath = Path.Combine(selectedPath, "Gartelix");
								}
								else
								{
									int index = selectedPath.IndexOf("Gartelix");
									// This cuts just after the first "Gartelix", e.g.
									// "E:\Backups\Gartelix\Plan1" becomes "E:\Backups\Gartelix".
									selPath = selectedPath.Substring(0, index + "Gartelix".Length);
								}
								//local file stores or network shares
								GetExternalDeviceBackupPlans(selPath, driveType, ref backupList, ref lastBackedUpList, ref driveList, ref instanceIDList);
								break;
						}
					}
				}
				return jobs;
			}
			catch (VersionMismatchException)
			{			
				throw;
			}catch(Exception)
			{
				throw;
			}
		}

		/// <summary>
		/// Get the existing backup plans in the destination
		/// </summary>
		/// <param name="selectedDestination"></param>
		/// <param name="selectedPath"></param>
		/// <param name="backupList"></param>
		/// <param name="lastBackedUpList"></param>
		/// <param name="driveList"></param>
		/// <param name="instanceIDList"></param>
		/// <returns></returns>
		public static JobInfo[] GetInactiveBackups(RegisteredProvider selectedDestination, string selectedPath, ref Hashtable backupList, ref Hashtable lastBackedUpList, ref Hashtable driveList, ref Hashtable instanceIDList)
		{
			if(selectedDestination == null)
			{
				return null;
			}
			bool activePlan = false;
			// Callers of this overload do not see whether active plans exist at the destination.
			return GetInactiveBackups(selectedDestination.Id, selectedPath, ref backupList, ref lastBackedUpList, ref driveList, ref instanceIDList, ref activePlan);
		}

		/// <summary>
		/// ONLY USED WITH ZENTAVEL READYNAS
		/// gets the parent 'Gartelix' folder and evaluates the drive info that was created at install time
		/// </summary>
		/// <param name="drives">ArrayList</param>
		public static void ZentaVelNasDrivesCache(ref ArrayList drives)
		{
			// Only the "ng" OEM setting adds the share drives; any other value, including the
			// default "me", leaves drives unchanged.
			string oem = ConfigManager.Instance.GetSettingStr(ConfigManager.ConfigFile.ConfigData, "ProductInfo", "OEM", "me");
			if (oem.ToLower().Equals("ng"))
			{
				string usersRegistryBase = Path.Combine(RegistryConfigInfo.Instance.UsersRegistryBase, "ZentaVelDriveInfo");
				string[] usrSubKeys = null;
				// A missing key returns null, so no shares are added.
				using (RegistryKey usrProductKey = Registry.Users.OpenSubKey(usersRegistryBase))
				{
					if (null != usrProductKey)
					{
						usrSubKeys = usrProductKey.GetSubKeyNames();
					}
				}
				if (null != usrSubKeys)
				{
					foreach (string key in usrSubKeys)
					{
						// Each subkey name is used as a host name, e.g. "nas1" gives
						// "\\nas1\backup". Only shares that currently exist are added.
						string path = string.Format("\\\\{0}\\backup", key);
						DirectoryInfo info = new DirectoryInfo(path);
						if (info.Exists)
						{
							MDriveInfo mDriveInfo = new MDriveInfo(path);
							drives.Add(mDriveInfo);
						}
					}
				}
			}
		}

		/// <summary>
		/// Finds a root folder (without us specifying the drive in the path)
		/// </summary>
		/// <param name="defaultPath"></param>
		/// <param name="planInfo"></param>
		/// <returns></returns>
		public static BackupPlanInfo GetAllExternalDevicesBackupsFromPath(string defaultPath, BackupPlanInfo planInfo)
		{
			//at times, the expected culture is lost.  Reset to prevent file not found errors
			Thread.CurrentThread.CurrentUICulture = BackupPlansHelper.ci;

			// The new object shares the caller's tables, but each merge below replaces them with
			// new merged tables.
			BackupPlanInfo returnPlanInfo = new BackupPlanInfo(planInfo.BackupList, planInfo.LastBackedUpList, planInfo.DriveList, planInfo.InstanceIDList);	

			ArrayList externalDrives = MDriveInfo.GetAllNonSystemDrives();
			
			ZentaVelNasDrivesCache(ref externalDrives);

			foreach (MDriveInfo drive in externalDrives)
			{		
				//local variables
				string driveLetter = drive.Name;
				// Single-letter drive names become roots, e.g. "E" becomes "E:\". Other names just
				// gain a trailing separator.
				if (driveLetter.Length == 1)
				{
					driveLetter = driveLetter + ":" + System.IO.Path.DirectorySeparatorChar;
				}
				else if(!driveLetter.EndsWith(System.IO.Path.DirectorySeparatorChar.ToString()))
				{
					driveLetter = driveLetter + System.IO.Path.DirectorySeparatorChar;
				}
				string backupPath = string.Empty;
				//if empty, assume no folder path
				if(defaultPath == string.Empty)
				{
					//local variables
					string gartelixBackupStr = resourcesFormStrings.GetString("Backup.Text");
					StringBuilder sb = new StringBuilder();
					// This builds "<root><user>_<Backup.Text>", e.g. "E:\bob_Backup".
					sb.AppendFormat(@"{0}{1}_{2}", driveLetter, Environment.UserName, gartelixBackupStr);
					backupPath = sb.ToString();
				}
				else
				{
					backupPath = driveLetter + defaultPath;
				}


				//get directories on the drive
				List<string> rootDirectories = new List<string>(Directory.GetDirectories(driveLetter));
				//loop thru each directory that starts with the backup path
				foreach (string rootDirectory in rootDirectories)
				{
					// Only the part before the first underscore is matched, e.g. "E:\bob" for
					// "E:\bob_Backup", so any root folder starting with that prefix qualifies. A
					// user name that itself contains "_" shortens the prefix.
					if(rootDirectory.StartsWith(backupPath.Split('_')[0]))
					{
						DirectoryInfo rootDirInfo = new DirectoryInfo(rootDirectory);
						if (rootDirInfo.Exists)
						{
							//loop thru the sub directories that are backup plans 
							DirectoryInfo[] subDirectories = rootDirInfo.GetDirectories();// determine which directories has the backup plans
							foreach (DirectoryInfo subDirectory in subDirectories)				
							{
								//just because we found gartelixBackup does not mean its a backup directory
								//we need it to be at least the backup format which is \gartelix\gartelix_
								try
								{
									string tempBackupPlansPath = Path.Combine(subDirectory.FullName, @"Gartelix");
									// A plan folder qualifies only if it has a "Gartelix"
									// subfolder.
									if (!System.IO.Directory.Exists(tempBackupPlansPath))
									{
										DBG.INFO("BackupPlansHelper::GetAllExternalDevicesBackupsFromPath() - No backups found at " + tempBackupPlansPath);
										// Errors for one subfolder are logged and skipped so the
										// rest of the drive is still scanned.
										continue;
									}
									returnPlanInfo = BackupPlansHelper.GetExternalDeviceBackupPlans(tempBackupPlansPath, drive.DriveType, returnPlanInfo);	
								}
								catch(Exception ex)
								{
									DBG.ERROR("BackupPlansHelper::GetAllExternalDevicesBackupsFromPath - " + ex.Message);
								}
							}							
						}
					}					
				}								
			}
			return returnPlanInfo;
		}

		/// <summary>
		/// Method to search all non causal drives for Gartelix backups and populate the Backup Plan Info with 
		/// existing backup paths and names
		/// </summary>
		/// <param name="planInfo">planInfo</param>
		/// <returns></returns>
		public static BackupPlanInfo GetExternalDeviceBackupPlans(string path, MDriveInfo.DeviceType driveType, BackupPlanInfo planInfo)
		{			
			DBG.INFO("BackupPlansHelper::GetExternalDeviceBackupPlans() - Checking for backup plans at " + path + " from drive type " + driveType.ToString());
			BackupPlanInfo returnPlanInfo = new BackupPlanInfo(planInfo.BackupList, planInfo.LastBackedUpList, planInfo.DriveList, planInfo.InstanceIDList);
			
			//local variables
			Hashtable backupList		= new Hashtable();
			Hashtable lastBackedUpList	= new Hashtable();
			Hashtable driveList			= new Hashtable();
			Hashtable instanceIDList	= new Hashtable();

			//get the external devices for this path
			JobInfo[] newBackups= GetExternalDeviceBackupPlans(path, driveType, ref backupList, ref lastBackedUpList, ref driveList, ref instanceIDList);

			JobInfo[] combinedBackups = (null != newBackups) ? newBackups : planInfo.BackupInfoList;

			// Earlier results come first and the new ones are appended after them.
			if (null != planInfo.BackupInfoList && null != newBackups)
			{
				combinedBackups = new JobInfo[planInfo.BackupInfoList.Length + newBackups.Length];
				planInfo.BackupInfoList.CopyTo(combinedBackups,0);
				newBackups.CopyTo(combinedBackups, planInfo.BackupInfoList.Length);
			}
			
			returnPlanInfo.BackupInfoList = combinedBackups;
			// AddToList keeps the first value per key, so a plan already listed keeps its original
			// path, time, type and instance ID.
			returnPlanInfo.BackupList = AddToList(returnPlanInfo.BackupList, backupList);
			returnPlanInfo.LastBackedUpList = AddToList(returnPlanInfo.LastBackedUpList, lastBackedUpList);
			returnPlanInfo.DriveList = AddToList(returnPlanInfo.DriveList, driveList);
			returnPlanInfo.InstanceIDList = AddToList(returnPlanInfo.InstanceIDList, instanceIDList);
			
			return returnPlanInfo;
		}

		/// <summary>
		/// Merges two lists into a new one, keeping the first value found for each key
		/// </summary>
		/// <param name="originalList"></param>
		/// <param name="addList"></param>
		/// <returns></returns>
		public static Hashtable AddToList(Hashtable originalList, Hashtable addList)
		{
			Hashtable returnValue = new Hashtable();
			// Keys are cast to string; a table with non-string keys throws here.
			foreach (string key in originalList.Keys)
			{
				if (!returnValue.Contains(key))
				{
					returnValue.Add(key, originalList[key]);
				}
			}
			foreach (string key in addList.Keys)
			{
				if (!returnValue.Contains(key))
				{
					returnValue.Add(key, addList[key]);
				}
			}
			return returnValue;
		}

		/// <summary>
		/// For a given drive path, checks for existing backup plans and ....
		/// </summary>
		/// <param name="path">path to the external device that we are scanning</param>
		/// <returns>backup plans found at the given path</returns>
		public static JobInfo[] GetExternalDeviceBackupPlans(string path, MDriveInfo.DeviceType driveType, ref Hashtable backupList, ref Hashtable lastBackedUpList, ref Hashtable driveList, ref Hashtable instanceIDList)
		{
			JobInfo[] jobs = null;

			DBG.INFO("BackupPlansHelper::GetExternalDeviceBackupPlans() - Checking for backup plans at " + path);
			
			DirectoryInfo directory = new DirectoryInfo(path);

			DirectoryInfo[] directories = directory.GetDirectories();
			foreach (DirectoryInfo dir in directories)
			{
				try
				{
					//local variables
					FileInfo[] xmlFiles		= dir.GetFiles("*.jim");		//determine the plan names for the drive		
					string instanceIDFile	= string.Empty;							//instance file object need to retrieve instance id
					// A folder counts as a plan only if it holds at least one .jim file. The first
					// file's name, without its extension, becomes the instance ID.
					if (xmlFiles.Length > 0)
					{							
						instanceIDFile = Path.GetFileName(xmlFiles[0].Name);
						string backupName = Path.GetFileName(dir.FullName);
						// Plan names are folder names, so same-named plans on different devices
						// collide and the first one found wins.
						if (!backupList.Contains(backupName))
						{
							backupList.Add(backupName, dir.FullName);
						}

						//the .lbt is an indicator for last backup time	
						xmlFiles = dir.GetFiles("*.lbt");									
						string lastBackedUp = string.Empty;
						if (xmlFiles.Length > 0)
						{
							FileInfo finfo = xmlFiles[0];
							// The .lbt file's write time is the last backup time, formatted with
							// "G" in the branding culture. With no .lbt file the value is an empty
							// string.
							DateTime backupTime = finfo.LastWriteTime;
							lastBackedUp = backupTime.ToString("G", new CultureInfo(Branding.Instance.Language, false));							
						}
						if (!lastBackedUpList.Contains(backupName))
						{
							lastBackedUpList.Add(backupName, lastBackedUp);
						}
						if (!driveList.Contains(backupName))
						{
							driveList.Add(backupName, driveType);
						}
						if (!instanceIDList.Contains(backupName))
						{
							instanceIDList.Add(backupName, Path.GetFileNameWithoutExtension(instanceIDFile));
							DBG.INFO("BackupPlansHelper::GetExternalDeviceBackupPlans() - Valid backup plan found at " + dir.FullName);
						}
					}
					jobs = GetExistingBackupPlans(path, MDriveInfo.DeviceType.USB);						

				}catch(Exception ex)
				{
					// A failing folder is logged and skipped so the remaining plan folders are
					// still read.
					DBG.WARNING("*** BackupPlansHelper::GetExternalDeviceBackupPlans() - " + ex.ToString());
				}
			}
			return jobs;
		}

		/// <summary>
		/// Returns the backup plans at the given Gartelix destination
		/// </summary>
		/// <param name="storeRoot">path to Gartelix Root</param>
		/// <param name="driveType"></param>
		/// <returns>list of backup plans(JobInfo[]) at the given root</returns>
		/// <exception cref="Galvilix.Utility.ConfigurationException">If the destination cannot be accessed/read.</exception>
		public static JobInfo[] GetExistingBackupPlans(string storeRoot, MDriveInfo.DeviceType driveType)
		{
			JobInfo[] jobs = null;
			try
			{
				//check to see if its remote
				if(driveType == MDriveInfo.DeviceType.GartelixCloud)
				{
					//check if online backups already exist.
					//return leasestorejobs from online store if any
					using(S3HttpFileStore store = new S3HttpFileStore())
					{
						jobs = store.EnumStoreJobs();
					}
				}
				else
				{
					//remove appended gartelix folder if exists
					int nLen = storeRoot.IndexOf("Gartelix");
					if ( nLen > -1)
					{
						string storeRootSplit= storeRoot;
						String[] splitGartelixString = storeRootSplit.Split('\\');
					
						foreach ( string splitGartelixPath in splitGartelixString )
						{
							if (String.Compare(splitGartelixPath, "Gartelix", false) == 0)
							{
								// This drops the separator before "Gartelix" as well, e.g.
								// "E:\Backups\Gartelix\Plan1" becomes "E:\Backups".
								storeRoot = storeRoot.Substring(0, nLen-1);
							}
						}
					}
					//local file stores or network shares
					//check if backups already exist in the selected path. return stores job info if any
					//with no username and password
					using(NetworkFileStore2 store = new NetworkFileStore2(storeRoot,string.Empty,string.Empty))
					{
						jobs = store.EnumStoreJobs();
					}
				}	
			}
			catch(VersionMismatchException)			
			{
				DBG.ERROR("BackupPlansHelper::GetExistingBackupPlans - Mismatch between versions");
				// Version and ownership errors are passed on unchanged so callers can react to
				// them specifically; everything else becomes ConfigurationException.
				throw;
			}
			catch(OwnershipException)
			{
				DBG.ERROR("BackupPlansHelper::GetExistingBackupPlans - OwnershipException");
				throw;
			}
			catch(Exception ex)
			{
				DBG.ERROR("BackupPlansHelper::GetExistingBackupPlans - Failed to connect to destination - " + ex.Message);
				throw new ConfigurationException("Failed to connect to destination", ex);
			}									
			return jobs;
		}

		/// <summary>
		/// Validates the backup plan at the destination
		/// </summary>
		/// <param name="planDest"></param>
		/// <param name="type"></param>
		/// <param name="ruleConfig"></param>
		/// <param name="backupList"></param>
		/// <param name="lastBackedUpList"></param>
		/// <param name="driveList"></param>
		/// <param name="instanceIDList"></param>
		/// <returns></returns>
		public static ValidateResult ValidateBackup(string planDest, MDriveInfo.DeviceType type, Hashtable ruleConfig, ref Hashtable backupList, ref Hashtable lastBackedUpList, ref Hashtable driveList, ref Hashtable instanceIDList)
		{
			ValidateResult _result = ValidateResult.Success;
			bool ignoreBackup = false;
			//set the rule config object values...destPath, job, destProvider
			string selProviderType	= Convert.ToString(ruleConfig["provider_type"]).ToString().ToUpper();
			RuleTask jobType		= (RuleTask) ruleConfig["task"];
			
			//check to see if a backup alread exists and determine what should be done with it
			JobInfo[] jobs = GetInactiveBackups(selProviderType, planDest, ref backupList, ref lastBackedUpList, ref driveList, ref instanceIDList, ref ignoreBackup);
			
			// No inactive plans plus at least one active plan means everything at the destination
			// is already in use. The dialog is shown with the empty list and the result stays
			// PlanAlreadyExistAtDestination whatever the user picks.
			if(jobs != null && jobs.Length == 0 && ignoreBackup != false)
			{
				//all the backup that are on the destination are already active
				_result = ValidateResult.PlanAlreadyExistAtDestination;
				SelectStoreJobForm ssj = new SelectStoreJobForm(jobs, jobType);
				ssj.ShowDialog();
				return _result;
			}

			// A null or empty result with no active plans leaves Success, so the wizard continues
			// normally.
			if(jobs != null && jobs.Length > 0)
			{
				//show form
				SelectStoreJobForm ssj = new SelectStoreJobForm(jobs, jobType);
				DialogResult dr = ssj.ShowDialog();
				if(dr == DialogResult.OK)
				{
					//reactive the backup plan and indicate to skip the rest of the backup wizard
					_result = ValidateResult.ReactivatePlanAtDestination;
				}
				else
				{
					//dialog was canceled...prevent the GartelixWorkerService from attempting to save
					_result = ValidateResult.Failure;
				}
			}
			return _result;
		}

		#endregion
	}

	#endregion

	#region class BackupDestinationInfo
	/*******  BackupDestinationInfo Class ****/
	/// <summary>
	/// Used to help aid in the validation of a destination plan
	/// </summary>
	[System.Security.Permissions.PermissionSetAttribute(System.Security.Permissions.SecurityAction.LinkDemand, Name="FullTrust")]
	[System.Security.Permissions.PermissionSetAttribute(System.Security.Permissions.SecurityAction.InheritanceDemand, Name="FullTrust")]
	public class BackupDestinationInfo
	{
		public string ProviderID		= string.Empty;
		public string ProviderName		= string.Empty;
		public string BackupDestPath	= string.Empty;
		public string BackupPlanName	= string.Empty;
	}
	#endregion

	#region class BackupPlanInfo
	/// <summary>
	/// Used to help aid in the validation of a backup
	/// </summary>
	[System.Security.Permissions.PermissionSetAttribute(System.Security.Permissions.SecurityAction.LinkDemand, Name="FullTrust")]
	[System.Security.Permissions.PermissionSetAttribute(System.Security.Permissions.SecurityAction.InheritanceDemand, Name="FullTrust")]
	public class BackupPlanInfo
	{
		/// <summary>
		/// Stays null until a search fills it; GetExternalDeviceBackupPlans treats null as "no
		/// earlier results".
		/// </summary>
		public JobInfo[] BackupInfoList;
		public Hashtable BackupList				= new Hashtable();
		public Hashtable LastBackedUpList		= new Hashtable();
		public Hashtable DriveList				= new Hashtable();
		public Hashtable InstanceIDList			= new Hashtable();
		public string SelectedPath				= string.Empty;
		public RegisteredProvider SelectedDestination;

		public BackupPlanInfo(){}

		/// <summary>
		/// The tables are stored by reference, not copied.
		/// </summary>
		public BackupPlanInfo(Hashtable backupList, Hashtable lastBackedUpList, Hashtable driveList, Hashtable instanceIDList)
		{
			BackupList			= backupList;
			LastBackedUpList	= lastBackedUpList;
			DriveList			= driveList;
			InstanceIDList		= instanceIDList;
		}

		public BackupPlanInfo(Hashtable backupList, Hashtable lastBackedUpList, Hashtable driveList, Hashtable instanceIDList, RegisteredProvider selectedDestination, string selectedPath)
		{
			BackupList			= backupList;
			LastBackedUpList	= lastBackedUpList;
			DriveList			= driveList;
			InstanceIDList		= instanceIDList;
			SelectedDestination	= selectedDestination;
			SelectedPath		= selectedPath;
		}

		public JobInfo[] GetInactiveBackups()
		{
			// The ref fields are replaced with new tables on each call.
			BackupInfoList = BackupPlansHelper.GetInactiveBackups(SelectedDestination, SelectedPath, ref BackupList, ref LastBackedUpList, ref DriveList, ref InstanceIDList);
			return BackupInfoList;
		}
	}

	#endregion	
}

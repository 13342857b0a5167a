/*
 * Finds external drives and network storage devices, then checks them against a web validation
 * service before reporting them. DetectConnectedHardDrives hands the external drive letters to a
 * caller-supplied delegate and then reads per-drive IDs back from a WDDriveInfo registry key.
 * DetectNasDevices finds NAS hosts through Mono.Nat discovery, picks a reachable share for each
 * and records each host under the same key. Both add entries to the inherited mDevicePaths list.
 * ValidateDevices, reached through HasValidDevices, sends one key per device and drops every
 * device the XML reply does not list, so detection must run first.
 */
using System;
using System.Net;
using System.IO;
using System.Web;
using System.Text;
using System.Net.Sockets;
using System.Collections;
using System.Management;
using System.Collections.Generic;
using System.Collections.Specialized;
using Microsoft.Win32;

using System.Xml;
using System.Resources;

namespace Galvilix.Utility
{
	public class DetectWDExternalDevice : DetectExternalDevice
	{
		/// <summary>
		/// Receives the number of drives, their letters separated by single spaces, the
		/// WDDriveInfo.exe path and true. DetectConnectedHardDrives reads the registry only after
		/// this call returns.
		/// </summary>
		public delegate void StartWDDriveInfoDelegate(int drives, string driveLetters, string wdDriveInfoPath, bool showDetectDrive);
		private StartWDDriveInfoDelegate mStartWDDriveInfoDelegate;

		/// <summary>
		/// Holds the NAS devices that ValidateDevices accepted; GetAllDevices lists them ahead of
		/// mDevicePaths.
		/// </summary>
		ArrayList mValidDevices = new ArrayList();

		/// <summary>
		/// This is a constructor.
		/// </summary>
		public DetectWDExternalDevice(StartWDDriveInfoDelegate startWDDriveInfoDelegate)
		{
			mStartWDDriveInfoDelegate = startWDDriveInfoDelegate;
		}
		/// <summary>
		/// Sets the inherited name type and shield flag after the chained constructor has stored
		/// the delegate.
		/// </summary>
		public DetectWDExternalDevice(Branding.NameType nType, bool bDisplayShield, StartWDDriveInfoDelegate startWDDriveInfoDelegate) : 
			this(startWDDriveInfoDelegate)
		{
			mNameType = nType;
			mDisplayShield = bDisplayShield;
		}

		/// <summary>
		/// Check if WD external devices with product IDs are eligible for maintainance mode.
		/// </summary>
		public override bool HasValidDevices()
		{
			return ValidateDevices();
		}

		/// <summary>
		/// Check if WD external device was connected previously, once we run the detection
		/// the registry entry for connected drives will get cleared.
		/// </summary>
		public override bool HadValidDevice()
		{
			return true;
		}

		/// <summary>
		/// Returns only the valid devices.
		/// </summary>
		public override ExternalDeviceProperties[] GetAllValidDrives()
		{
			return (ExternalDeviceProperties[]) mValidDevices.ToArray(typeof(ExternalDeviceProperties));
		}

		/// <summary>
		/// Returns valid and invalid devices.
		/// </summary>
		public override ExternalDeviceProperties[] GetAllDevices()
		{
			// Clone is shallow, so adding mDevicePaths to the copy leaves mValidDevices itself
			// unchanged.
			ArrayList allDrives = (ArrayList) mValidDevices.Clone();
			allDrives.AddRange(mDevicePaths);
			return (ExternalDeviceProperties[]) allDrives.ToArray(typeof(ExternalDeviceProperties));
		}

		private bool ValidateDevices()
		{
			bool bValid = false;
			WebClient objWebClient = new WebClient();
			// The validation URL is read from configuration, with the last argument used as the
			// default.
			string productRegSite =  ConfigManager.Instance.GetSettingStr(ConfigManager.ConfigFile.BackMeUpXML, "Validate", "URL", "http://validation.example/validateProduct.php");
			string webResponse = string.Empty;

			NameValueCollection parameters = new NameValueCollection();	
			// Builds one hkey[] value per device: PID|VID|SN for a hard drive and model
			// name|NasDevice for a NAS; other device types send nothing. Every entry in
			// mDevicePaths must be a WDExternalDeviceProperties, because this foreach casts before
			// the try block.
			foreach (WDExternalDeviceProperties externalDevice in mDevicePaths)
			{
				if (externalDevice.DeviceType == "ExternalHardDrive")
				{
					parameters.Add("hkey[]", string.Format("{0}|{1}|{2}", externalDevice.PID, externalDevice.VID, externalDevice.SN));
				}
				else if (externalDevice.DeviceType == "NasDevice")
				{
					parameters.Add("hkey[]", string.Format("{0}|{1}", externalDevice.ModelName, "NasDevice"));
				}
            }
			parameters.Add("buildtype", "wd");
			try
			{
				// A malformed URL, a network error or a reply that does not parse is caught below
				// and logged, and the method then returns false.
				Uri UrlToQuery = new Uri(productRegSite);
				DBG.INFO("DetectWDExternalDevice::ValidateDevices() - URL = " + productRegSite);
				objWebClient.QueryString = parameters;

				foreach (string parameter in parameters.Keys)
				{
					DBG.INFO(string.Format("DetectWDExternalDevice::ValidateDevices() - Register variables  - {0} = {1}", parameter, parameters[parameter]));
				}

				byte[] webResponseBytes = objWebClient.DownloadData(UrlToQuery);
				webResponse = System.Text.Encoding.UTF8.GetString(webResponseBytes);
				DBG.INFO("DetectWDExternalDevice::ValidateDevices() - Server response = " + webResponse);
				// An empty reply skips parsing, keeps every device in mDevicePaths and returns
				// false.
				if (webResponse != string.Empty)
				{
					ArrayList validProducts = new ArrayList();
					Hashtable validDeviceTypes = new Hashtable();
					XmlDocument webResultDoc = new XmlDocument();
					// With no resolver, LoadXml does not fetch external DTDs or entities that the
					// reply refers to.
					webResultDoc.XmlResolver = null;
					webResultDoc.LoadXml(webResponse);
					XmlNodeList validProductList = webResultDoc.GetElementsByTagName("ValidProduct");
					// Each ValidProduct element with children yields a PID|VID key, and a missing
					// child leaves its part empty. For example, PID 12 and VID 34 give 12|34. A
					// repeated key overwrites the earlier model_name in validDeviceTypes. A NAS
					// matches only if the reply puts its model name in PID and NasDevice in VID.
					foreach (XmlNode validProductNode in validProductList)
					{
						if (validProductNode.HasChildNodes)
						{
							XmlNodeList productParamList = validProductNode.ChildNodes;
							string productId = string.Empty;
							string vendorId = string.Empty;
							string productName = string.Empty;
							foreach (XmlNode productParams in productParamList)
							{
								if (productParams.Name == "PID")
								{
									productId = productParams.InnerText;
								}
								else if (productParams.Name == "VID")
								{
									vendorId = productParams.InnerText;
								}
								else if (productParams.Name == "model_name")
								{
									productName = productParams.InnerText;
								}
							}
							validProducts.Add(string.Format("{0}|{1}", productId, vendorId));
							validDeviceTypes[string.Format("{0}|{1}", productId, vendorId)] = productName;
						}
					}

					// Iterates over a copy because RemoveFromDevicePaths changes mDevicePaths
					// while the loop runs.
					ArrayList allDrives = (ArrayList) mDevicePaths.Clone();
					foreach (WDExternalDeviceProperties externalDevice in allDrives)
					{
						if (externalDevice.DeviceType == "ExternalHardDrive")
						{
							// Hard drives match on PID|VID only; the serial number sent to the
							// server plays no part in the check.
							if (!validProducts.Contains(string.Format("{0}|{1}", externalDevice.PID, externalDevice.VID)))
							{
								DBG.INFO("DetectWDExternalDevice::ValidateDevices() - Invalid drive - " + externalDevice.FriendlyName);
								RemoveFromDevicePaths(externalDevice);
							}
							else
							{
								int index = mDevicePaths.IndexOf(externalDevice);
								// The lookup cannot return null here, because validProducts and
								// validDeviceTypes were filled with the same keys. The comparison
								// is exact and case-sensitive, so an empty or differently cased
								// model_name takes the else branch.
								if (((string) validDeviceTypes[string.Format("{0}|{1}", externalDevice.PID, externalDevice.VID)]).Equals("Passport"))
								{
									externalDevice.WDDeviceType = "Passport";
								}
								else
								{
									externalDevice.WDDeviceType = "MyBook";
								}
								// Writes the updated object back at its index. Accepted hard
								// drives stay only in mDevicePaths, while accepted NAS devices are
								// also added to mValidDevices below.
								mDevicePaths[index] = externalDevice;
							}
						}
						else if (externalDevice.DeviceType == "NasDevice")
						{
							if (!validProducts.Contains(string.Format("{0}|{1}", externalDevice.ModelName, "NasDevice")))
							{
								DBG.INFO("DetectWDExternalDevice::ValidateDevices() - Invalid drive - " + externalDevice.FriendlyName);
								RemoveFromDevicePaths(externalDevice);
							}
							else
							{
								int index = mDevicePaths.IndexOf(externalDevice);
								if (((string) validDeviceTypes[string.Format("{0}|{1}", externalDevice.ModelName, "NasDevice")]).Equals("Passport"))
								{
									externalDevice.WDDeviceType = "Passport";
								}
								else
								{
									externalDevice.WDDeviceType = "MyBook";
								}
								mDevicePaths[index] = externalDevice;
								mValidDevices.Add(externalDevice);
							}
						}
					}

					// Returns true when at least one device, hard drive or NAS, survived the
					// filter.
					if (mDevicePaths.Count > 0)
					{
						bValid = true;
					}
				}
			}
			catch (Exception e)
			{
				DBG.ERROR ("### DetectWDExternalDevice::ValidateDevices() - " + e.ToString());
			}
			return bValid;
		}

		/// <summary>
		/// Detect USB keys connected to system.
		/// </summary>
		protected override void DetectConnectedUSBKeys()
		{
		}

		/// <summary>
		/// Detect external hard drives connected to the hub.
		/// </summary>
		protected override void DetectConnectedHardDrives()
		{
			string driveLetter = string.Empty;
			string driveLetters = string.Empty;

			int drives = 0;
			// Counts the external drives that have a non-blank name and collects the first
			// character of each. For example, E:\ and G:\ give drives = 2 and driveLetters " E G",
			// which is trimmed to "E G" before it is passed on.
			foreach (MDriveInfo drive in MDriveInfo.GetExternalDrives())
			{
				if (drive.Name != null && drive.Name.Trim() != string.Empty)
				{
					driveLetter = drive.Name[0].ToString();
					driveLetters = driveLetters + " " + driveLetter; // driveLetters is also SpaceDelimited for WDDriveInfo.exe
					drives++;
					DBG.INFO("DetectWDExternalDevice::DetectConnectedHardDrives() - External drive found = drive " + driveLetter);
					
				}
			}

			if (drives > 0)
			{
				string productIDRegSubKey = Path.Combine(RegistryConfigInfo.Instance.UsersRegistryBase, "WDDriveInfo");
				// Clearing the WDDriveInfo tree before the delegate runs means the subkeys read
				// afterwards come only from this run. It also removes any NAS hosts that
				// DetectNasDevices recorded under the same key.
				RegistryConfigInfo.Instance.DeleteSubKeyTree(Registry.Users, RegistryConfigInfo.Instance.UsersRegistryBase, "WDDriveInfo");
				mStartWDDriveInfoDelegate(drives, driveLetters.Trim(), Path.Combine(ConfigManager.Instance.InstallDir, "WDDriveInfo.exe"), true);
				string[] subKeys = null;
				using (RegistryKey key = Registry.Users.OpenSubKey(productIDRegSubKey))
				{
					if (key != null)
					{
						subKeys = key.GetSubKeyNames();
					}
				}
				if (subKeys != null)
				{
					// Each subkey name is treated as a drive letter, forming E: for the free-space
					// query and E:\ for the label. A missing WDPID, WDVID or WDSN value becomes an
					// empty string.
					foreach (string drive in subKeys)
					{
						string regPath = Path.Combine(productIDRegSubKey, drive);
						string productId = RegistryConfigInfo.Instance.GetValue(Registry.Users, regPath, "WDPID", string.Empty).ToString().Trim();
						string vendorId = RegistryConfigInfo.Instance.GetValue(Registry.Users, regPath, "WDVID", string.Empty).ToString().Trim();
						string serialNo = RegistryConfigInfo.Instance.GetValue(Registry.Users, regPath, "WDSN", string.Empty).ToString().Trim();
						DBG.INFO("DetectWDExternalDevice::DetectConnectedHardDrives() - WD drive connected, product ID = " + productId + ", vendor ID = " + vendorId
							+ ", serial no = " + serialNo);
						long freeBytesAvailable = 0;
						long totalNumberOfBytes = 0, totalNumberOfFreeBytes = 0;
						
						MDriveInfo.GetDiskFreeSpaceEx(string.Format(@"{0}:", drive), out totalNumberOfFreeBytes, out freeBytesAvailable, out totalNumberOfBytes);
						MDriveInfo mDriveInfo = new MDriveInfo(string.Format(@"{0}:\", drive));
						WDExternalDeviceProperties externalDevice = new WDExternalDeviceProperties("ExternalHardDrive", drive, mDriveInfo.Label, totalNumberOfBytes, productId, vendorId, serialNo);
						DBG.INFO("DetectWDExternalDevice::DetectConnectedHardDrives() - " + string.Format(@"Device = {0}, Free disk space = {1}", externalDevice.FriendlyName, externalDevice.FreeSpace));
						AddToDevicePaths(externalDevice);
						mIsConnected = true;
					}
				}
			}
		}

		protected override void DetectNasDevices()
		{
			ArrayList remoteHosts = new ArrayList();
			Mono.Nat.NatUtility natUtility = new Mono.Nat.NatUtility(ConfigManager.Instance.LogDir);
			string[] deviceTypes = new string[] {"NAS"};
			try
			{
				// Any exception, including a failed DNS lookup, ends the whole loop and is logged
				// at INFO level; devices added before it stay in the list.
				natUtility.StartDiscovery(true, deviceTypes);
				foreach (Mono.Nat.INetworkDevice natDevice in natUtility.Devices)
				{
					string hostName = System.Net.Dns.Resolve(natDevice.GetDeviceIP()).HostName;
					bool hasValidFolder = false;
					// Each resolved host name is handled once, even if discovery reports it more
					// than once.
					if (!remoteHosts.Contains(hostName))
					{
						remoteHosts.Add(hostName);
						string validPath = hostName;
						DBG.INFO("DetectWDExternalDevice::DetectNasDevices() - hostname found = " + validPath);
						ShareCollection viaGetShares = ShareCollection.GetShares(hostName);
						// Errors 5 and 124 are only logged, and only while no device has been
						// added yet. Any nonzero code skips the share scan, so the device is added
						// with the bare host name as its location.
						if (viaGetShares.ErrorCode == 5 || viaGetShares.ErrorCode == 124)
						{
							if (mDevicePaths.Count == 0)
							{
								DBG.INFO("DetectWDExternalDevice::DetectNasDevices() - Error code for GetShares() = " + viaGetShares.ToString());
							}
						}
						if (viaGetShares.ErrorCode == 0)
						{
							string slashesString = Path.DirectorySeparatorChar.ToString();
							bool isValid = false;
							foreach (Share sharedFolder in viaGetShares)
							{
								string defaultNasFolder = "Public";
								string defaultContentBackupFolder = string.Format(resourcesFormStrings.GetString("DefaultNasFolder.Text"));
								string server = Path.Combine(slashesString + slashesString, sharedFolder.Server);
								// Strips the \\server\ prefix from the share text, so
								// \\nas1\Public gives Public.
								string folderOnly = sharedFolder.ToString().Substring(Path.Combine(slashesString + slashesString, sharedFolder.Server + slashesString).Length);
                                DBG.INFO("DetectWDExternalDevice::DetectNasDevices() - " + string.Format("default NAS folder = {0}, server = {1}, folder = {2}", defaultContentBackupFolder, server, folderOnly));
								try
								{
									if (ShareCollection.IsAccessible(server, folderOnly))
                                    {
                                        hasValidFolder = true;
                                        // The first accessible share is taken. A later accessible
                                        // share replaces it only if it is named Public or matches
                                        // the localized DefaultNasFolder text, ignoring case. With
                                        // Music, Public and Docs all accessible, the choice ends
                                        // on Public.
                                        if (!isValid || string.Compare(folderOnly, defaultNasFolder, true) == 0 || string.Compare(folderOnly, defaultContentBackupFolder, true) == 0)
                                        {
                                            validPath = sharedFolder.ToString();
                                            isValid = true;
                                            DBG.INFO("DetectWDExternalDevice::DetectNasDevices() - " + validPath + " is accessible");

                                        }
                                    }
								}
								catch (Exception e)
								{
									DBG.VERBOSE("### DetectWDExternalDevice::DetectNasDevices() - " + e.ToString());
								}
							}
						}
						string modelName = natDevice.GetModelName();
						// hasValidFolder is true when any share was accessible, even one that was
						// not chosen as validPath.
						AddToDevicePaths(CreateNasDeviceProperties(validPath, modelName, hasValidFolder));
						mIsConnected = true;
						string mUsersSubkeyPath = Path.Combine(RegistryConfigInfo.Instance.UsersRegistryBase, "WDDriveInfo");
						using (RegistryKey mUsersSubkey = Registry.Users.CreateSubKey(mUsersSubkeyPath))
						{
							if (mUsersSubkey != null)
							{
								string driveInfoSubKeyPath = Path.Combine(mUsersSubkeyPath, hostName);
								// Stores the host with WDVID NasDevice and WDPID set to its model
								// name, the same pair that ValidateDevices matches against.
								RegistryConfigInfo.Instance.SetValue(Registry.Users, driveInfoSubKeyPath, "WDVID", "NasDevice");
								RegistryConfigInfo.Instance.SetValue(Registry.Users, driveInfoSubKeyPath, "WDPID", modelName);
								DBG.INFO("DetectWDExternalDevice::DetectNasDevices() - Saved NAS location to registry - " + string.Format("NAS device = {0}, model name = {1}", "NasDevice", modelName));
								
							}
						}
					}
				}
			}
			catch (Exception e)
			{
				DBG.INFO("DetectWDExternalDevice::DetectNasDevices() - Error detecting NAS devices : " + e.ToString());
			}
		}

		protected override ExternalDeviceProperties CreateNasDeviceProperties(string nasLocation, string modelName, bool accessible)
		{
			string host = nasLocation;
            // For a location starting with two separators, the host is the text between them and
            // the next backslash, so \\nas1\Public gives nas1. Such a location must contain that
            // backslash; a bare host name is kept unchanged.
            if (nasLocation.StartsWith(Path.DirectorySeparatorChar.ToString() + Path.DirectorySeparatorChar.ToString()))
			{
				host = nasLocation.Substring(2);
				host = host.Substring(0, host.IndexOf(@"\"));
			}
			WDExternalDeviceProperties nasProp = new WDExternalDeviceProperties("NasDevice", nasLocation, host, modelName, accessible);
			return nasProp;
		}
	}
}

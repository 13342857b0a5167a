/*
 * Detects UPnP network storage devices, records each host in a ZentaVelDriveInfo registry key and
 * can later rebuild a device list from that key. DetectNasDevices fills the inherited mDevicePaths
 * list, while HadValidDevice reads the registry entries into mValidDevices, and GetAllDevices
 * joins the two. ValidateDevices checks mDevicePaths against a web service by model name. USB key
 * and hard drive detection do nothing in this class.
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
	/// <summary>
	/// Class to detect ZentaVel external device, supports NAS devices.
	/// </summary>
	public class DetectZentaVelExternalDevice : DetectExternalDevice
	{
		/// <summary>
		/// Filled by HadValidDevice from the registry and by ValidateDevices with accepted devices.
		/// Nothing here clears it, so each call appends its entries again.
		/// </summary>
		ArrayList mValidDevices = new ArrayList();

		/// <summary>
		/// This is a constructor.
		/// </summary>
		public DetectZentaVelExternalDevice(Branding.NameType nType, bool bDisplayShield) : base(nType, bDisplayShield)
		{
		}

		/// <summary>
		/// Check if ZentaVel external device was connected previously, once we run the detection
		/// the registry entry for connected drives will get cleared.
		/// </summary>
		public override bool HadValidDevice()
		{
			bool bConnected = false;
			string productIDRegSubKey = Path.Combine(RegistryConfigInfo.Instance.UsersRegistryBase, "ZentaVelDriveInfo");
			string[] subKeys = null;
			using (RegistryKey key = Registry.Users.OpenSubKey(productIDRegSubKey))
			{
				if (key != null)
				{
					subKeys = key.GetSubKeyNames();
				}
			}

			// Returns true whenever the registry key exists, even when it has no subkeys. Each
			// subkey name is a NAS host name recorded by DetectNasDevices and becomes the device
			// location. DetectNasDevices writes no ZentaVelSN value, so serialNo comes out empty
			// for its entries.
			if (subKeys != null)
			{
				bConnected = true;
				foreach (string drive in subKeys)
				{
					string regPath = Path.Combine(productIDRegSubKey, drive);
					string productId = RegistryConfigInfo.Instance.GetValue(Registry.Users, regPath, "ZentaVelPID", string.Empty).ToString().Trim();
					string vendorId = RegistryConfigInfo.Instance.GetValue(Registry.Users, regPath, "ZentaVelVID", string.Empty).ToString().Trim();
					string serialNo = RegistryConfigInfo.Instance.GetValue(Registry.Users, regPath, "ZentaVelSN", string.Empty).ToString().Trim();
					DBG.INFO("DetectZentaVelExternalDevice::HadValidDevice() - ZentaVel drive connected, product ID = " + productId + ", vendor ID = " + vendorId
						+ ", serial no = " + serialNo);
					long freeBytesAvailable = 0;
					long totalNumberOfBytes = 0, totalNumberOfFreeBytes = 0;					
					// The host name is passed as host: to the free-space query, and
					// totalNumberOfBytes is stored with the device.
					MDriveInfo.GetDiskFreeSpaceEx(string.Format(@"{0}:", drive), out totalNumberOfFreeBytes, out freeBytesAvailable, out totalNumberOfBytes);
                    ZentaVelExternalDeviceProperties zentaVelDevice = new ZentaVelExternalDeviceProperties("NasDevice", drive, string.Empty, totalNumberOfBytes, productId, vendorId, serialNo);
					mValidDevices.Add(zentaVelDevice);
				}
			}
			return bConnected;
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
			// Shallow copy: mValidDevices is left unchanged, and the result lists its entries
			// before those of mDevicePaths.
			ArrayList allDrives = (ArrayList) mValidDevices.Clone();
			allDrives.AddRange(mDevicePaths);
			return (ExternalDeviceProperties[]) allDrives.ToArray(typeof(ExternalDeviceProperties));
		}

		/// <summary>
		/// Check if the ZentaVel devices are eligible for maintainance mode.
		/// </summary>
		private bool ValidateDevices()
		{
			bool bValid = false;
			WebClient objWebClient = new WebClient();
			string productRegSite =  ConfigManager.Instance.GetSettingStr(ConfigManager.ConfigFile.BackMeUpXML, "Validate", "URL", "http://validation.example/validateProduct.php");
			string webResponse = string.Empty;

			NameValueCollection parameters = new NameValueCollection();	
			// Only NAS devices contribute, each as its bare model name. Every entry of
			// mDevicePaths must be a ZentaVelExternalDeviceProperties, because this foreach casts
			// before the try block.
			foreach (ZentaVelExternalDeviceProperties externalDevice in mDevicePaths)
			{
				if (externalDevice.DeviceType == "NasDevice")
				{
                    parameters.Add("hkey[]", string.Format("{0}", externalDevice.ModelName));
				}
            }
			parameters.Add("buildtype", "ng");
			try
			{
				// A bad URL, a network failure or an unparsable reply is caught and logged, and
				// the method returns false.
				Uri UrlToQuery = new Uri(productRegSite);
				DBG.INFO("DetectZentaVelExternalDevice::ValidateDevices() - URL = " + productRegSite);
				objWebClient.QueryString = parameters;

				foreach (string parameter in parameters.Keys)
				{
					DBG.INFO(string.Format("DetectZentaVelExternalDevice::ValidateDevices() - Register variables  - {0} = {1}", parameter, parameters[parameter]));
				}

				byte[] webResponseBytes = objWebClient.DownloadData(UrlToQuery);
				webResponse = System.Text.Encoding.UTF8.GetString(webResponseBytes);
				DBG.INFO("DetectZentaVelExternalDevice::ValidateDevices() - Server response = " + webResponse);
				if (webResponse != string.Empty)
				{
					ArrayList validProducts = new ArrayList();
					XmlDocument webResultDoc = new XmlDocument();
					// With no resolver, LoadXml fetches no external DTDs or entities.
					webResultDoc.XmlResolver = null;
					webResultDoc.LoadXml(webResponse);
					XmlNodeList validProductList = webResultDoc.GetElementsByTagName("ValidProduct");
					// Collects the model_name text of each ValidProduct element. An element
					// without model_name adds an empty string, which matches only a device whose
					// model name is also empty.
					foreach (XmlNode validProductNode in validProductList)
					{
						if (validProductNode.HasChildNodes)
						{
							XmlNodeList productParamList = validProductNode.ChildNodes;
							string productName = string.Empty;
							foreach (XmlNode productParams in productParamList)
							{
								if (productParams.Name == "model_name")
								{
									productName = productParams.InnerText;
								}
							}
							validProducts.Add(productName);
						}
					}

					// Loops over a copy because RemoveFromDevicePaths alters mDevicePaths during
					// the loop. Contains compares exactly and is case-sensitive.
					ArrayList allDrives = (ArrayList) mDevicePaths.Clone();
					foreach (ZentaVelExternalDeviceProperties externalDevice in allDrives)
					{
						if (externalDevice.DeviceType == "NasDevice")
						{
                            if (!validProducts.Contains(externalDevice.ModelName))
                            {
                                DBG.INFO("DetectZentaVelExternalDevice::ValidateDevices() - Invalid drive - " + externalDevice.FriendlyName);
                                RemoveFromDevicePaths(externalDevice);
                            }
                            else
                            {
                                // Accepted devices stay in mDevicePaths and are also added to
                                // mValidDevices.
                                mValidDevices.Add(externalDevice);
                            }
						}
					}

					// Returns true when any device remains after the filter; an empty reply
					// returns false without removing anything.
					if (mDevicePaths.Count > 0)
					{
						bValid = true;
					}
				}
			}
			catch (Exception e)
			{
				DBG.ERROR ("### DetectZentaVelExternalDevice::ValidateDevices() - " + e.ToString());
			}
			return bValid;
		}

		protected override void DetectConnectedUSBKeys()
		{
		}

		protected override void DetectConnectedHardDrives()
		{
		}

        protected override void DetectNasDevices()
        {
            ArrayList remoteHosts = new ArrayList();
            Mono.Nat.NatUtility natUtility = new Mono.Nat.NatUtility(ConfigManager.Instance.LogDir);
            // Discovery asks for both NAS and RootDevice types, and the loop then keeps only
            // devices whose type string contains the UPnP network storage device URN.
            string[] deviceTypes = new string[] { "NAS", "RootDevice" };
            try
            {
                natUtility.StartDiscovery(true, deviceTypes);
                DBG.INFO("DetectNasDevices...");
				foreach (Mono.Nat.INetworkDevice natDevice in natUtility.Devices)
				{
					DBG.INFO(string.Format("Manufacturer: {0} IP:{1} DeviceType:{2}", 
						natDevice.GetManufacturer(), natDevice.GetDeviceIP(),
						natDevice.GetDeviceType()));
					if (natDevice.GetDeviceType().Contains("schemas-upnp-org:device:networkstoragedevice:1"))
                    {
                        string hostName = System.Net.Dns.Resolve(natDevice.GetDeviceIP()).HostName;
                        // Each resolved host name is handled once, even if several discovered
                        // devices resolve to it.
                        if (!remoteHosts.Contains(hostName))
                        {
                            remoteHosts.Add(hostName);
                            string validPath = hostName;
                            ShareCollection viaGetShares = ShareCollection.GetShares(hostName);
                            // Any nonzero share error skips the scan and leaves validPath as the
                            // bare host name.
                            if (viaGetShares.ErrorCode == 0)
                            {
                                string slashesString = Path.DirectorySeparatorChar.ToString();
                                bool hasValidFolder = false;
                                foreach (Share sharedFolder in viaGetShares)
                                {
                                    string defaultNasFolder = "Backup";
                                    string defaultContentBackupFolder = string.Format(resourcesFormStrings.GetString("DefaultNasFolder.Text"));
                                    // Removes the \\server\ prefix, so share text \\nas1\Backup
                                    // gives Backup.
                                    string sharedFolderOnly = sharedFolder.ToString().Substring((slashesString + slashesString + sharedFolder.Server + slashesString).Length);
                                    try
                                    {
                                        if (ShareCollection.IsAccessible(slashesString + slashesString + sharedFolder.Server, sharedFolderOnly))
                                        {
                                            DBG.INFO(string.Format(@"Accessible ""{0}\{1}"" folder", sharedFolder.Server, sharedFolderOnly));
                                            // Picks the first accessible share. A later accessible
                                            // share replaces it only if it is named Backup or
                                            // matches the localized DefaultNasFolder text,
                                            // ignoring case. With Docs, Backup and Music all
                                            // accessible, the choice ends on Backup.
                                            if (!hasValidFolder || string.Compare(sharedFolderOnly, defaultNasFolder, true) == 0 || string.Compare(sharedFolderOnly, defaultContentBackupFolder, true) == 0)
                                            {
                                                validPath = sharedFolder.ToString();
                                                hasValidFolder = true;
                                            }
                                        }
                                        else
                                        {
                                            DBG.INFO(string.Format(@"Not Accessible  ""{0}\{1}"" folder", sharedFolder.Server, sharedFolderOnly));
                                        }
                                    }
                                    catch (Exception e)
                                    {
                                        DBG.VERBOSE("DetectZentaVelExternalDevice::DetectNasDevices() - Path is not accessible: " + Path.Combine(Path.Combine(slashesString + slashesString, sharedFolder.Server), sharedFolderOnly) + " " + e.ToString());
                                    }
                                }
                            }
                            // The accessible flag here means only that share enumeration
                            // succeeded. The device is added even when no share could be opened.
                            AddToDevicePaths(CreateNasDeviceProperties(validPath, natDevice.GetModelName(), viaGetShares.ErrorCode == 0));
                            mIsConnected = true;
                            string mUsersSubkeyPath = Path.Combine(RegistryConfigInfo.Instance.UsersRegistryBase, "ZentaVelDriveInfo");
                            using (RegistryKey mUsersSubkey = Registry.Users.CreateSubKey(mUsersSubkeyPath))
                            {
                                if (mUsersSubkey != null)
                                {
                                    string driveInfoSubKeyPath = Path.Combine(mUsersSubkeyPath, hostName);
                                    // Records the host under ZentaVelDriveInfo with VID NasDevice
                                    // and PID set to the model name, the values that
                                    // HadValidDevice reads back.
                                    RegistryConfigInfo.Instance.SetValue(Registry.Users, driveInfoSubKeyPath, "ZentaVelVID", "NasDevice");
                                    RegistryConfigInfo.Instance.SetValue(Registry.Users, driveInfoSubKeyPath, "ZentaVelPID", natDevice.GetModelName());
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Any exception, such as a failed DNS lookup, ends discovery; devices added before
                // it remain in the list.
                DBG.INFO("DetectZentaVelExternalDevice::DetectNasDevices() - Error detecting NAS devices : " + e.ToString());
            }
        }

        protected override ExternalDeviceProperties CreateNasDeviceProperties(string nasLocation, string modelName, bool accessible)
        {
            string host = nasLocation;
            // For \\nas1\Backup the host becomes nas1. A location starting with two separators
            // must contain a further backslash, while a bare host name is kept as it is.
            if (nasLocation.StartsWith(Path.DirectorySeparatorChar.ToString() + Path.DirectorySeparatorChar.ToString()))
            {
                host = nasLocation.Substring(2);
                host = host.Substring(0, host.IndexOf(@"\"));
            }
            ZentaVelExternalDeviceProperties nasProp = new ZentaVelExternalDeviceProperties("NasDevice", nasLocation, host, modelName, accessible);
            return nasProp;
        }

    }
}

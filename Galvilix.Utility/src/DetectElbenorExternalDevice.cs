/*
 * Finds removable drives that report a vendor ID and describes each as a USBKey device with its
 * letter, label, free space and product, vendor and serial IDs. It records those IDs in the user
 * registry under ElbenorDriveInfo, with one subkey per drive letter. DetectConnectedUSBKeys fills
 * the base class's device list and rewrites that registry tree. HadValidDevice later reads the
 * registry back into mValidDevices, which GetAllValidDrives and GetAllDevices return.
 * ValidateDevices sends the detected IDs to a web service and drops any USB key whose product and
 * vendor pair the server does not list.
 */
using System;
using System.Collections.Specialized;
using System.Collections;
using System.IO;
using System.Net;
using System.Xml;
using System.Text;

using Microsoft.Win32;

namespace Galvilix.Utility
{
	public class DetectElbenorExternalDevice : DetectExternalDevice
	{
		/// <summary>
		/// Filled only by HadValidDevice, which appends one entry per registry subkey on each call;
		/// read by GetAllValidDrives and GetAllDevices.
		/// </summary>
		private ArrayList mValidDevices = new ArrayList();
		public DetectElbenorExternalDevice(Branding.NameType nType, bool bDisplayShield) : base(nType, bDisplayShield)
		{
		}

		/// <summary>
		/// Returns true as soon as the ElbenorDriveInfo key opens, even if it has no drive subkeys;
		/// returns false when the key is absent.
		/// </summary>
		public override bool HadValidDevice()
		{
			bool bHadValidDevice = false;
			string sRegUserString = Path.Combine(RegistryConfigInfo.Instance.UsersRegistryBase, "ElbenorDriveInfo");
			string[] sSubKeyStr = null;
			// The key is closed right after its subkey names are read; the values are then read by
			// path through RegistryConfigInfo.
			using (RegistryKey _UserKey = Registry.Users.OpenSubKey(sRegUserString))
			{
				if (_UserKey != null) sSubKeyStr = _UserKey.GetSubKeyNames();
			}
			if (sSubKeyStr != null)
			{
				bHadValidDevice = true;
				// Each subkey name is a drive letter written by DetectConnectedUSBKeys, e.g. E,
				// which becomes E: for the free space query.
				foreach (string sLetter in sSubKeyStr)
				{
					string sSubKeyPath = Path.Combine(sRegUserString, sLetter);
					string sPID = RegistryConfigInfo.Instance.GetValue(Registry.Users, sSubKeyPath, "ElbenorPID", string.Empty).ToString().Trim();
					string sVID = RegistryConfigInfo.Instance.GetValue(Registry.Users, sSubKeyPath, "ElbenorVID", string.Empty).ToString().Trim();
					string sSN  = RegistryConfigInfo.Instance.GetValue(Registry.Users, sSubKeyPath, "ElbenorSN",  string.Empty).ToString().Trim();
					DBG.INFO("DetectElbenorExternalDevice::HadValidDevice() - Elbenor drive connected, product ID = " + sPID + ", vendor ID = " + sVID + ", serial no = " + sSN);
                    long lTotalNumberOfBytes = 0;
                    long lNumberOfFreeBytes = 0;
					long lTotalNumberOfFreeBytes = 0;
                    MDriveInfo.GetDiskFreeSpaceEx(string.Format("{0}:", sLetter), out lTotalNumberOfFreeBytes, out lTotalNumberOfBytes, out lNumberOfFreeBytes);
					// The label is left empty because the registry does not store it; only the
					// free bytes from the disk query are kept.
					ElbenorExternalDeviceProperties oElbenorDevice = new ElbenorExternalDeviceProperties("USBKey", sLetter, string.Empty, lNumberOfFreeBytes, sPID, sVID, sSN);
					mValidDevices.Add(oElbenorDevice);
				}
			}
			return bHadValidDevice;
		}
	
		/// <summary>
		/// Returns only the registry-derived entries, so it stays empty until HadValidDevice has
		/// run.
		/// </summary>
		public override ExternalDeviceProperties[] GetAllValidDrives()
		{
			return (ExternalDeviceProperties[])mValidDevices.ToArray(typeof(ExternalDeviceProperties));
		}

		public override ExternalDeviceProperties[] GetAllDevices()
		{
			// The clone keeps mValidDevices unchanged; the result lists registry entries first,
			// then detected device paths, and ToArray throws if any element is not
			// ExternalDeviceProperties.
			ArrayList allDeviceList = (ArrayList)mValidDevices.Clone();
			allDeviceList.AddRange(mDevicePaths);
			return (ExternalDeviceProperties[])allDeviceList.ToArray(typeof(ExternalDeviceProperties));
		}

		/// <remark>
		/// For Elbenor jumpdrive, validate connected jumpdrive according to its PID, VID and SN
		/// Return true if connected jumpdrive is valid
		/// Return false otherwise
		/// </remark>
		private bool ValidateDevices()
		{
			bool bHadValidDevice = false;
			WebClient oWebClient = new WebClient();
			string sUrl = ConfigManager.Instance.GetSettingStr(ConfigManager.ConfigFile.BackMeUpXML, "Validate", "URL", @"http://register.example/validateProduct.php");
			string sResponse = string.Empty;
			// Each USB key adds one hkey[] value as PID|VID|SN, e.g. 1234|0A0B|X1; a
			// NameValueCollection keeps repeated keys as several values under one name.
			NameValueCollection oRegVariables = new NameValueCollection();
			// Every entry in mDevicePaths is cast to the Elbenor type, so a base-class entry
			// there would throw here.
			foreach (ElbenorExternalDeviceProperties oElbenorDevice in mDevicePaths)
			{
				if (oElbenorDevice.DeviceType == "USBKey")
				{
					oRegVariables.Add("hkey[]", string.Format("{0}|{1}|{2}", oElbenorDevice.PID, oElbenorDevice.VID, oElbenorDevice.SN));
				}
			}
			oRegVariables.Add("buildtype", "elbenor");
            try
            {
                Uri oUri = new Uri(sUrl);
                DBG.INFO("DetectElbenorExternalDevice::ValidateDevices() - URL = " + sUrl);
                oWebClient.QueryString = oRegVariables;
                foreach (string sVariable in oRegVariables.Keys)
                {
                    DBG.INFO(string.Format("DetectElbenorExternalDevice::ValidateDevices() - Register variables  - {0} = {1}", sVariable, oRegVariables[sVariable]));
                }
                byte[] arrRead = oWebClient.DownloadData(oUri);
                sResponse = Encoding.UTF8.GetString(arrRead);
                DBG.INFO("DetectElbenorExternalDevice::ValidateDevices() - Server response = " + sResponse);
                if (!sResponse.Equals(string.Empty))
                {
                    ArrayList alValidDevice = new ArrayList();
                    XmlDocument oXmlRespon = new XmlDocument();
                    // With no resolver, the parser does not fetch external resources named in the
                    // response.
                    oXmlRespon.XmlResolver = null;
                    oXmlRespon.LoadXml(sResponse);
                    XmlNodeList oNodeList = oXmlRespon.GetElementsByTagName("ValidProduct");
                    // Each ValidProduct element with children becomes a PID|VID string; a missing
                    // PID or VID child leaves that half empty, e.g. 1234|.
                    foreach (XmlNode oNode in oNodeList)
                    {
                        if (oNode.HasChildNodes)
                        {
                            XmlNodeList oNodeListValidProduct = oNode.ChildNodes;
                            string sPID = string.Empty;
                            string sVID = string.Empty;
                            foreach (XmlNode oNodeValidProduct in oNodeListValidProduct)
                            {
                                if (oNodeValidProduct.Name == "PID")
                                {
                                    sPID = oNodeValidProduct.InnerText;
                                }
                                else if (oNodeValidProduct.Name == "VID")
                                {
                                    sVID = oNodeValidProduct.InnerText;
                                }
                            }
                            alValidDevice.Add(string.Format("{0}|{1}", sPID, sVID));
                        }
                    }
                    //Parse the result, remove invalid devices
                    ArrayList alDevicePathsBackup = (ArrayList)mDevicePaths.Clone();
                    // Iterates a copy because RemoveFromDevicePaths changes mDevicePaths; matching
                    // uses PID and VID only, so the serial number never decides whether a key is
                    // kept.
                    foreach (ElbenorExternalDeviceProperties oElbenorDevice in alDevicePathsBackup)
                    {
                        if (oElbenorDevice.DeviceType == "USBKey" && !alValidDevice.Contains(string.Format("{0}|{1}", oElbenorDevice.PID, oElbenorDevice.VID)))
                        {
                            DBG.INFO("DetectElbenorExternalDevice::ValidateDevices() - Invalid drive - " + oElbenorDevice.FriendlyName);
                            RemoveFromDevicePaths(oElbenorDevice);
                        }
                    }
                    // True only when the response parsed and at least one device of any type
                    // remains; an empty response or any exception leaves the result false.
                    if (mDevicePaths.Count > 0)
                    {
                        bHadValidDevice = true;
                    }
                }
            }
            catch (Exception e)
            {
                DBG.ERROR("### DetectElbenorExternalDevice::ValidateDevices() - " + e.ToString());
            }
			return bHadValidDevice;
		}

        protected override void DetectConnectedUSBKeys()
		{
			string sTemp = string.Empty;
			// Only USB keys with a non-empty name are counted, and the count only gates the rest
			// of the method.
			int iUsbDrives = 0;
            foreach (MDriveInfo di in MDriveInfo.GetUSBKeys())
			{
				if (di.Name == null || di.Name.Trim() == string.Empty)
				{
					continue;
				}
                char nFirstCh = di.Name[0];
				sTemp += " " + nFirstCh;
				iUsbDrives++;
			}
			if (iUsbDrives > 0)
			{
				// List all valid Elbenor drives
                ArrayList alElbenorDevices = new ArrayList();
				string sRegUserString = Path.Combine(RegistryConfigInfo.Instance.UsersRegistryBase, "ElbenorDriveInfo");
				// The old tree is deleted before rewriting so that letters of unplugged drives do
				// not stay behind for HadValidDevice to read.
				RegistryConfigInfo.Instance.DeleteSubKeyTree(Registry.Users, RegistryConfigInfo.Instance.UsersRegistryBase, "ElbenorDriveInfo");
                ArrayList lElbenorDrives = MDriveInfo.GetExternalDriveIDs(MDriveInfo.DeviceType.DRIVE_REMOVABLE);
				foreach (DriveID oElbenorDrive in lElbenorDrives)
				{
					// Drives without a vendor ID are ignored.
					if (!string.IsNullOrEmpty(oElbenorDrive.VID))
					{
						alElbenorDevices.Add(oElbenorDrive);
					}
				}
				if (alElbenorDevices.Count > 0)
				{
                    foreach (DriveID gdi in alElbenorDevices.ToArray(typeof(DriveID)))
					{
						string sPID = gdi.PID;
						string sVID = gdi.VID;
						string sSN = gdi.SerialNumber;
						DBG.INFO("DetectElbenorExternalDevice::DetectConnectedUSBKeys() - Drive connected, product ID = " + sPID + ", vendor ID = " + sVID + ", serial no = " + sSN);
                        long lTotalNumberOfBytes = 0;
                        long lNumberOfFreeBytes = 0;
						long lTotalNumberOfFreeBytes = 0;
                        MDriveInfo.GetDiskFreeSpaceEx(gdi.Drive, out lTotalNumberOfFreeBytes, out lTotalNumberOfBytes, out lNumberOfFreeBytes);
                        // The drive string, e.g. E:, gets a trailing backslash to read the volume
                        // label; its first character becomes the drive letter used both in the
                        // device and as the registry subkey.
                        MDriveInfo mDriveInfo = new MDriveInfo(string.Format(@"{0}\", gdi.Drive));
						ElbenorExternalDeviceProperties oElbenorDevice = new ElbenorExternalDeviceProperties("USBKey", gdi.Drive[0].ToString(), mDriveInfo.Label, lNumberOfFreeBytes, sPID, sVID, sSN);
						string sExternalDrvPath = Path.Combine(sRegUserString, gdi.Drive[0].ToString());
						RegistryConfigInfo.Instance.SetValue(Registry.Users, sExternalDrvPath, "ElbenorPID",	sPID);
						RegistryConfigInfo.Instance.SetValue(Registry.Users, sExternalDrvPath, "ElbenorVID",	sVID);
						RegistryConfigInfo.Instance.SetValue(Registry.Users, sExternalDrvPath, "ElbenorSN",	sSN);
						AddToDevicePaths(oElbenorDevice);
						// Set once at least one qualifying drive is added; this method never
						// clears it.
						mIsConnected = true;
                    }
				}
			}
		}
		/// <summary>
		/// Only USB keys are detected here; the hard drive and network storage passes do nothing.
		/// </summary>
		protected override void DetectConnectedHardDrives() { }
		protected override void DetectNasDevices() { }
	}
}

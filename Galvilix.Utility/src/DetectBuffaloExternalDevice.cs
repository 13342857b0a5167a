/*
 * Finds external fixed drives that report a vendor ID and records each drive's product ID, vendor
 * ID and serial number in the per-user registry under BTDriveInfo, with one subkey per drive
 * letter. HadValidDevice reads those subkeys back into mValidDevices, and GetAllValidDrives or
 * GetAllDevices then return them. The registry is the only link between detection and
 * HadValidDevice, so a drive appears there only after DetectConnectedHardDrives has written it.
 * ValidateDevices sends device keys to a configured URL and keeps only the NAS devices whose model
 * the XML response lists.
 */
using System;
using System.Collections;
using System.IO;
using System.Xml;
using Microsoft.Win32;
using System.Net;
using System.Collections.Specialized;
using System.Text;

namespace Galvilix.Utility
{
    public class DetectBuffaloExternalDevice : DetectExternalDevice
    {
        /// <summary>
        /// Holds confirmed devices. HadValidDevice adds the registry entries and ValidateDevices
        /// adds accepted NAS devices. Nothing here clears the list, so each call to HadValidDevice
        /// appends its entries again.
        /// </summary>
        private ArrayList mValidDevices = new ArrayList();

        public DetectBuffaloExternalDevice(Branding.NameType nType, bool bDisplayShield)
            : base(nType, bDisplayShield)
        {
        }

        /// <summary>
        /// Reads every drive-letter subkey under BTDriveInfo, looks up that drive's free space and
        /// adds one hard-drive entry per letter to mValidDevices.
        /// </summary>
        public override bool HadValidDevice()
        {
            bool bValid = false;

            // Path.Combine joins registry path segments with a backslash, which registry paths
            // also use.
            string registryKey = System.IO.Path.Combine(RegistryConfigInfo.Instance.UsersRegistryBase, @"BTDriveInfo");
            string [] drives = null;
            // The handle is only needed to list subkey names, so it is disposed before the
            // per-drive values are read through RegistryConfigInfo.
            using (RegistryKey rootKey = Registry.Users.OpenSubKey(registryKey))
            {
                if (rootKey != null)
                {
                    drives = rootKey.GetSubKeyNames();
                }
            }

            if (drives != null)
            {
                // The result depends only on the key existing, so an existing BTDriveInfo key with
                // no subkeys returns true with no devices added.
                bValid = true;

                foreach (string drive in drives)
                {
                    string driveDeviceKey = System.IO.Path.Combine(registryKey, drive);
                    string PID = RegistryConfigInfo.Instance.GetValue(Registry.Users, driveDeviceKey, "BTPID", "").ToString().Trim();
                    string VID = RegistryConfigInfo.Instance.GetValue(Registry.Users, driveDeviceKey, "BTVID", "").ToString().Trim();
                    string SN = RegistryConfigInfo.Instance.GetValue(Registry.Users, driveDeviceKey, "BTSN", "").ToString().Trim();

                    DBG.INFO("DetectBuffaloExternalDevice::HadValidDevice() - Buffalo drive connected, product ID = " + PID + ", vendor ID = " + VID + ", serial no = " + SN);

                    long totalBytes = 0;
                    long totalFreeBytes = 0;
                    long freeBytesAvailable = 0;
                    // The subkey name is the drive letter, so "E" becomes "E:". Only
                    // totalFreeBytes is used afterwards.
                    MDriveInfo.GetDiskFreeSpaceEx(string.Format("{0}:", drive), out freeBytesAvailable, out totalBytes, out totalFreeBytes);

                    // The registry does not store a volume label, so an empty one is passed here,
                    // unlike the entry built during detection.
                    BTExternalDeviceProperties btProps = new BTExternalDeviceProperties("ExternalHardDrive", drive, string.Empty, totalFreeBytes, PID, VID, SN);
                    mValidDevices.Add(btProps);
                }
            }
            return bValid;
        }

        public override ExternalDeviceProperties[] GetAllValidDrives()
        {
            // The typed ToArray requires every element to be an ExternalDeviceProperties.
            return (ExternalDeviceProperties[])mValidDevices.ToArray(typeof(ExternalDeviceProperties));
        }

        public override ExternalDeviceProperties[] GetAllDevices()
        {
            // The shallow clone keeps AddRange from growing mValidDevices. A validated NAS device
            // sits in both lists and therefore appears twice in the result.
            ArrayList devList = (ArrayList)mValidDevices.Clone();
            devList.AddRange(mDevicePaths);
            return (ExternalDeviceProperties[])devList.ToArray(typeof(ExternalDeviceProperties));
        }

        /// <summary>
        /// Returns true when at least one device remains in mDevicePaths after the server's model
        /// list has been applied.
        /// </summary>
        private bool ValidateDevices()
        {
            bool bValid = false;

            WebClient client = new WebClient();
            string regURL = ConfigManager.Instance.GetSettingStr(ConfigManager.ConfigFile.BackMeUpXML, "Validate", "URL", "http://register.vendor.example/validateProduct.php");
            string output = string.Empty;

            NameValueCollection parameters = new NameValueCollection();
            foreach (BTExternalDeviceProperties entry in mDevicePaths)
            {
                if (entry.DeviceType == "ExternalHardDrive")
                {
                    // Every device is added under the same "hkey[]" name. NameValueCollection
                    // keeps all the values, for example "PID|VID|SN" for each hard drive and the
                    // model name for each NAS device.
                    parameters.Add("hkey[]", string.Format("{0}|{1}|{2}", entry.PID, entry.VID, entry.SN));
                }
                if (entry.DeviceType == "NasDevice")
                {
                    parameters.Add("hkey[]", string.Format("{0}", entry.ModelName));
                }
            }
            parameters.Add("buildtype", "bt");

            try
            {
                // A malformed URL throws here and ends up in the catch block, which returns false.
                Uri regUri = new Uri(regURL);
                DBG.INFO("DetectBuffaloExternalDevice::ValidateDevices() - URL = " + regURL);
                client.QueryString = parameters;
                foreach (string key in parameters.Keys)
                {
                    DBG.INFO(string.Format("DetectBuffaloExternalDevice::ValidateDevices() - Register variables  - {0} = {1}", key, parameters[key]));
                }
                byte[] bOutput = client.DownloadData(regUri);
                output = System.Text.Encoding.UTF8.GetString(bOutput);
                DBG.INFO("DetectBuffaloExternalDevice::ValidateDevices() - Server response = " + output);

                // An empty response filters nothing and leaves the result false.
                if (!output.Equals(string.Empty))
                {
                    ArrayList validModels = new ArrayList();

                    XmlDocument doc = new XmlDocument();
                    // A null resolver stops the XML load from fetching any external DTD or entity.
                    doc.XmlResolver = null;
                    doc.LoadXml(output);
                    XmlNodeList nodeList = doc.GetElementsByTagName("ValidProduct");
                    foreach (XmlNode node in nodeList)
                    {
                        // If a product has several model_name children, the last one wins. If it
                        // has children but none named model_name, an empty string is added.
                        if (node.HasChildNodes)
                        {
                            XmlNodeList vpNodeList = node.ChildNodes;
                            string modelName = string.Empty;
                            foreach (XmlNode vpNode in vpNodeList)
                            {
                                if (vpNode.Name == "model_name")
                                {
                                    modelName = vpNode.InnerText;
                                }
                            }
                            validModels.Add(modelName);
                        }
                    }

                    // The loop runs over a copy because RemoveFromDevicePaths changes
                    // mDevicePaths, and changing an ArrayList while enumerating it throws.
                    ArrayList devPathsTmp = (ArrayList)mDevicePaths.Clone();
                    foreach (BTExternalDeviceProperties device in devPathsTmp)
                    {
                        if (device.DeviceType == "NasDevice")
                        {
                            // Contains compares strings exactly and is case-sensitive.
                            if (!validModels.Contains(device.ModelName))
                            {
                                DBG.INFO("DetectBuffaloExternalDevice::ValidateDevices() - Invalid drive - " + device.FriendlyName);
                                RemoveFromDevicePaths(device);
                            }
                            else
                            {
                                this.mValidDevices.Add(device);
                            }
                        }
                    }

                    // Hard drives are never removed here, so any connected hard drive alone makes
                    // the result true.
                    if (mDevicePaths.Count > 0)
                    {
                        bValid = true;
                    }
                }
            }
            catch (Exception e)
            {
                // Network and XML errors are logged and give false. NAS devices already removed or
                // added stay that way.
                DBG.ERROR("### DetectBuffaloExternalDevice::ValidateDevices() - " + e.ToString());
            }

            return bValid;
        }

        /// <summary>
        /// This class does not detect USB keys.
        /// </summary>
        protected override void DetectConnectedUSBKeys()
        {
        }

        /// <summary>
        /// Rewrites the BTDriveInfo registry entries and adds one device to mDevicePaths for each
        /// external fixed drive that has a vendor ID.
        /// </summary>
        protected override void DetectConnectedHardDrives()
        {           

            string drives = string.Empty;
            short driveCount = 0;

            foreach (MDriveInfo drive in MDriveInfo.GetExternalDrives())
            {
                // Unnamed drives are skipped. Only the count of named drives decides whether the
                // rest of the method runs.
                if (drive.Name == null || drive.Name.Trim() == string.Empty)
                {
                    continue;
                }

                char driveLetter = drive.Name[0];
                drives = drives + " " + driveLetter;

                ++driveCount;
            }

            if (driveCount > 0)
            {
                ArrayList usbconnectedHDs = new ArrayList();
                string registryKey = System.IO.Path.Combine(RegistryConfigInfo.Instance.UsersRegistryBase, @"BTDriveInfo");

                // The old subtree is deleted so that letters of drives since removed do not remain
                // for HadValidDevice. This happens only when a named external drive exists.
                RegistryConfigInfo.Instance.DeleteSubKeyTree(Registry.Users, RegistryConfigInfo.Instance.UsersRegistryBase, @"BTDriveInfo");

                ArrayList driveIDs = MDriveInfo.GetExternalDriveIDs(MDriveInfo.DeviceType.DRIVE_FIXED);
                foreach (DriveID driveID in driveIDs)
                {
                    // Drives without a vendor ID are left out of both the registry and the device
                    // list.
                    if (!string.IsNullOrEmpty(driveID.VID))
                    {
                        usbconnectedHDs.Add(driveID);
                    }
                }

                if (usbconnectedHDs.Count > 0)
                {
                    foreach (DriveID entry in usbconnectedHDs.ToArray(typeof(DriveID)))
                    {
                        string PID = entry.PID;
                        string VID = entry.VID;
                        string SN = entry.SerialNumber;

                        DBG.INFO("DetectBuffaloExternalDevice::DetectConnectedHardDrives() - Drive connected, product ID = " + PID + ", vendor ID = " + VID + ", serial no = " + SN);

                        long totalBytes = 0;
                        long totalFreeBytes = 0;
                        long freeBytesAvailable = 0;
                        MDriveInfo.GetDiskFreeSpaceEx(entry.Drive, out freeBytesAvailable, out totalBytes, out totalFreeBytes);

                        // The drive string, for example "E:", gets a trailing backslash to form
                        // the root "E:\" used to read the volume label.
                        MDriveInfo driveInfo = new MDriveInfo(string.Format("{0}\\", entry.Drive));
                        BTExternalDeviceProperties btHardDeviceProps = new BTExternalDeviceProperties("ExternalHardDrive", entry.Drive[0].ToString(), driveInfo.Label, totalFreeBytes, PID, VID, SN);
                        AddToDevicePaths(btHardDeviceProps);

                        // Only the first character is used, so the subkey name matches the letter
                        // that HadValidDevice turns back into "E:".
                        string driveDeviceKey = System.IO.Path.Combine(registryKey, entry.Drive[0].ToString());

                        RegistryConfigInfo.Instance.SetValue(Registry.Users, driveDeviceKey, "BTPID", PID);
                        RegistryConfigInfo.Instance.SetValue(Registry.Users, driveDeviceKey, "BTVID", VID);
                        RegistryConfigInfo.Instance.SetValue(Registry.Users, driveDeviceKey, "BTSN", SN);

                        // Marks a connection once any drive has been recorded. The flag is not
                        // reset here when nothing is found.
                        mIsConnected = true;
                    }
                }
            }
        }

        /// <summary>
        /// This class does not detect NAS devices.
        /// </summary>
        protected override void DetectNasDevices()
        {
        }
    }
}

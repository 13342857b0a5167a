/*
 * Finds backup destinations (removable USB keys, external hard drives and NAS shares found through
 * network discovery) and keeps them in one ordered list of ExternalDeviceProperties. IsConnected
 * clears the list and runs the three detectors in turn; each appends through AddToDevicePaths,
 * which keeps NAS devices first by name and drives by falling free space. DetectNewDevice and
 * RemoveDevice update the same list when drives come and go. GetDeviceAccessibleLocation turns a
 * device into a usable path and records the result in a table that IsAccessible reads back.
 */
using System;
using System.Collections;
using System.Net;
using System.Resources;
using System.Reflection;

using Mono.Nat;

using Microsoft.Win32;

namespace Galvilix.Utility
{
	//*****************************************************************************
	//
	// Class: DetectExternalDevice
	//
	//*****************************************************************************
    public class DetectExternalDevice : IDetectExternalDevice
    {
        #region Data

        /// <summary>
        /// True if we should display a shield
        /// </summary>
        protected bool mDisplayShield = false;

        /// <summary>
        /// Flag indicating we've attempted detection
        /// </summary>
        protected bool mAttemptedDetection;

        /// <summary>
        /// True if detected an external backup device
        /// </summary>
        protected bool mIsConnected;
		
		/// <summary>
		/// Shared by all detectors and the add/remove methods; only AddToDevicePaths inserts into
		/// it, and that method keeps its ordering.
		/// </summary>
		protected ArrayList mDevicePaths = new ArrayList();

        protected Branding.NameType mNameType = Branding.NameType.AutoBackup;

        /// <summary>
        /// Keyed by ExternalDeviceProperties instance; entries are only ever set to true, by
        /// GetDeviceAccessibleLocation.
        /// </summary>
        protected Hashtable mIsDeviceAccessible = new Hashtable();

        protected ResourceManager resourcesFormStrings = new ResourceManager("Galvilix.Utility.FormStrings", Assembly.GetExecutingAssembly());

		/// <summary>
		/// Delegate type for a lookup that maps a service name to a Hashtable of PID/VID data.
		/// </summary>
		public delegate Hashtable GetPidVidFromServiceDelegate(string serviceName);

        #endregion

        #region Constructor/Destructor

        public DetectExternalDevice()
        {
        }

        public DetectExternalDevice(Branding.NameType nType, bool bDisplayShield)
        {
            mNameType = nType;
            mDisplayShield = bDisplayShield;
        }

        #endregion

        #region Public Methods

        public virtual ExternalDeviceProperties[] GetAllValidDrives() { return GetDevicePaths(); }

        /// <summary>
        /// Check to see if an external device is plugged in to the system.
        /// </summary>
        /// <returns>true if present; false if not</returns>
        public virtual bool IsConnected()
        {
            // Detection always starts from an empty list and a false flag, so devices unplugged
            // since the last call disappear; any detector that adds a device sets mIsConnected.
            mAttemptedDetection = true;
            mIsConnected = false;
            mDevicePaths.Clear();

			DBG.INFO( "DetectExternalDevice::IsConnected() - Detecting USB keys" );
			DetectConnectedUSBKeys();
			int numKeys = mDevicePaths.Count;
			DBG.INFO( "DetectExternalDevice::IsConnected() - # USB keys found = " + numKeys );
			
			DBG.INFO( "DetectExternalDevice::IsConnected() - Detecting external hard drives" );
			DetectConnectedHardDrives();
			// The per-kind counts come from list growth, since every detector appends to
			// mDevicePaths: 2 keys then 5 entries in total means 3 hard drives.
			int numHDs = mDevicePaths.Count - numKeys;
			DBG.INFO( "DetectExternalDevice::IsConnected() - # hard drives found = " + numHDs );
			
			DBG.INFO( "DetectExternalDevice::IsConnected() - Detecting NAS devices" );
			DetectNasDevices();
			int numNases = mDevicePaths.Count - numKeys - numHDs;
			DBG.INFO( "DetectExternalDevice::IsConnected() -  NASes found = " + numNases );
		
            return mIsConnected;
        }

        public virtual bool IsAccessible(ExternalDeviceProperties device)
        {
            bool isAccessible = false;
            // A device never passed through GetDeviceAccessibleLocation, or one it could not
            // resolve, counts as inaccessible.
            if (mIsDeviceAccessible.ContainsKey(device))
                isAccessible = (bool)mIsDeviceAccessible[device];
            return isAccessible;
        }

        public virtual bool HasValidDevices() { return mIsConnected; }
        public virtual bool HadValidDevice() { return false; }
        public virtual ExternalDeviceProperties[] GetDevicePaths()
        { return (ExternalDeviceProperties[])mDevicePaths.ToArray( typeof( ExternalDeviceProperties ) ); }

        public virtual ExternalDeviceProperties[] GetAllDevices() { return GetDevicePaths(); }

        public virtual void DetectNewDevice( MDriveInfo deviceInfo )
        {
            // Removable drives are recorded as "USBKey" and every other drive type as
            // "ExternalHardDrive", with the location reduced to the drive letter, for example "E"
            // from "E:\".
            if ( deviceInfo.DriveType == MDriveInfo.DeviceType.DRIVE_REMOVABLE )
                AddToDevicePaths( new ExternalDeviceProperties( "USBKey", deviceInfo.Name[ 0 ].ToString(), deviceInfo.Label, ( long )deviceInfo.FreeSpace ) );
            else
                AddToDevicePaths( new ExternalDeviceProperties( "ExternalHardDrive", deviceInfo.Name[ 0 ].ToString(), deviceInfo.Label, ( long )deviceInfo.FreeSpace ) );
            mIsConnected = true;
        }

		public virtual void RemoveDevice( MDriveInfo deviceInfo )
		{
			ExternalDeviceProperties device = null;
			string deviceType = "ExternalHardDrive";
			if ( deviceInfo.DriveType == MDriveInfo.DeviceType.DRIVE_REMOVABLE )
			{
				deviceType = "USBKey";
			}
			
			// The device must match both kind and drive letter; if several entries match, the last
			// one wins, and an unknown drive leaves the list unchanged.
			foreach ( ExternalDeviceProperties edp in mDevicePaths )
			{
				if ( edp.DeviceType == deviceType )
				{
					if ( edp.Location == deviceInfo.Name[ 0 ].ToString() )
					{
						device = edp;
					}
				}
			}
			if ( device != null )
				RemoveFromDevicePaths(device);
		}

        /// <summary>
        /// Get the device with the freest space
        /// </summary>
        /// <returns>ExternalDeviceProperties object or null if no devices</returns>
        public virtual ExternalDeviceProperties GetDeviceWithFreestSpace()
        {
            if ( mDevicePaths.Count <= 0 )
                return null;

            // Starting at zero means drives reporting no free space are never chosen, so a list of
            // full drives returns null as well.
            long longestFreeSpace = 0;
            ExternalDeviceProperties edpRet = null;

            foreach ( ExternalDeviceProperties edp in mDevicePaths )
            {
                long temp = 0;
                long iFreeBytesAvailable = 0;
                long iTotalBytes = 0;

				// Drive-based devices store only a letter, so "E" becomes "E:" for the query,
				// while NAS devices already hold a full share path.
				if ( edp.DeviceType == "ExternalHardDrive" || edp.DeviceType == "USBKey" )
				{
					MDriveInfo.GetDiskFreeSpaceEx(String.Format("{0}:", edp.Location), out temp, out iTotalBytes, out iFreeBytesAvailable);
				}
				else
				{
					MDriveInfo.GetDiskFreeSpaceEx(edp.Location, out temp, out iTotalBytes, out iFreeBytesAvailable);
				}
				
                // Only the winning candidate has its FreeSpace refreshed; for drives with 10, 40
                // and 30 bytes free, the second is returned and only the first two are updated
                // along the way.
                if ( iFreeBytesAvailable > longestFreeSpace )
                {
                    edp.FreeSpace = iFreeBytesAvailable;
                    longestFreeSpace = iFreeBytesAvailable;
                    edpRet = edp;
                }
            }

            return edpRet;
        }

        #endregion

        #region Protected Methods

        protected virtual void DetectConnectedUSBKeys()
        {
            foreach ( MDriveInfo deviceInfo in MDriveInfo.GetExternalDrives( MDriveInfo.DeviceType.DRIVE_REMOVABLE ) )
            {
                // Drives without a name are skipped because the drive letter is taken from
                // Name[0].
                if ( deviceInfo.Name == null ||
                     deviceInfo.Name.Trim() == string.Empty )
                {
                    continue;
                }

                AddToDevicePaths( new ExternalDeviceProperties( "USBKey", deviceInfo.Name[ 0 ].ToString(), deviceInfo.Label, ( long )deviceInfo.FreeSpace ) );
                mIsConnected = true;
            }
        }

        protected virtual void DetectConnectedHardDrives()
        {
            // Uses the overload without a device type, so which drives count as external hard
            // drives is decided inside MDriveInfo.
            foreach ( MDriveInfo deviceInfo in MDriveInfo.GetExternalDrives() )
            {
				if ( deviceInfo.Name == null ||
                     deviceInfo.Name.Trim() == string.Empty )
                {
                    continue;
				}
                AddToDevicePaths( new ExternalDeviceProperties( "ExternalHardDrive", deviceInfo.Name[ 0 ].ToString(), deviceInfo.Label, ( long )deviceInfo.FreeSpace ) );
                mIsConnected = true;
            }
        }

		protected virtual void DetectNasDevices()
		{
			ArrayList detectedLocations = new ArrayList();
			// NAS discovery uses the Mono.Nat discovery utility, logging to the configured log
			// directory and asking only for the "NAS" device type.
			NatUtility natUtility = new NatUtility(ConfigManager.Instance.LogDir);
			string[] deviceTypes = { "NAS" };
			try
			{
				natUtility.StartDiscovery(true, deviceTypes);
				foreach (Mono.Nat.INetworkDevice device in natUtility.Devices)
				{
					// Several discovered endpoints can resolve to the same host; the resolved host
					// name keeps each NAS from being added twice.
					string deviceHostString = Dns.Resolve(device.GetDeviceIP()).HostName;
					if (detectedLocations.Contains(deviceHostString))
					{
						continue;
					}
					detectedLocations.Add(deviceHostString);
					string actualLocation = deviceHostString;

					ShareCollection shares = ShareCollection.GetShares(deviceHostString);
					if (shares.ErrorCode == 0)
					{
						string separator = System.IO.Path.DirectorySeparatorChar.ToString();
						bool foundAccessibleShare = false;
						foreach (Share share in shares)
						{
							string defaultPublicFolder = "Public";
							string defaultKIIKBFolder = String.Format(resourcesFormStrings.GetString("DefaultNasFolder.Text"), new object[] { });
							// The share name is the text after the "\\server\" prefix, for example
							// "Backup" from "\\nas1\Backup".
							string shareName = share.ToString().Substring(System.IO.Path.Combine(separator + separator, share.Server + separator).Length);
							if (ShareCollection.IsAccessible(System.IO.Path.Combine(separator + separator, share.Server), shareName))
							{
								// The first accessible share is taken, but a later accessible
								// share named "Public" or the localized default folder (compared
								// case-insensitively) replaces it.
								if (!foundAccessibleShare ||
									(String.Compare(shareName, defaultPublicFolder, true) == 0 ||
									String.Compare(shareName, defaultKIIKBFolder, true) == 0))
								{
									actualLocation = share.ToString();
									foundAccessibleShare = true;
								}
							}
						}
						if (foundAccessibleShare)
						{
							// Only hosts with at least one accessible share are added, and the
							// accessible flag is always true here because of the ErrorCode check
							// above.
							AddToDevicePaths(CreateNasDeviceProperties(actualLocation, device.GetModelName(), shares.ErrorCode == 0));
							mIsConnected = true;
						}
					}
				}
			}
			catch (Exception e)
			{
				// Failures are only logged, so NAS devices added before the failure stay in the
				// list and later devices are not examined.
				DBG.INFO("DetectExternalDevice::DetectNasDevices() - Error detecting NAS devices : " + e.ToString());
			}
		}

        /// <summary>
        /// The base class knows no valid vendor IDs and returns a fresh empty list each time.
        /// </summary>
        public virtual ArrayList GetValidVids() { return new ArrayList(); }

        public string GetDeviceAccessibleLocation(ExternalDeviceProperties device)
        {
            string accessibleLocation = string.Empty;
            // A hard drive's location is used directly and is marked accessible without checking.
            if (device.DeviceType == "ExternalHardDrive")
            {
                accessibleLocation = device.Location;
                mIsDeviceAccessible[device] = true;
            }
            else if (device.DeviceType == "NasDevice")
            {
                // A NAS whose location still equals its friendly name is a bare host name, so a
                // share has to be picked using the same rule as DetectNasDevices.
                if (device.Location.Equals(device.FriendlyName))
                {
                    ShareCollection shares = ShareCollection.GetShares(device.Location);
                    if (shares.ErrorCode == 0)
                    {
                        string separator = System.IO.Path.DirectorySeparatorChar.ToString();
                        bool foundAccessibleShare = false;
                        foreach (Share share in shares)
                        {
                            string defaultPublicFolder = "Public";
                            string defaultKIIKBFolder = String.Format(resourcesFormStrings.GetString("DefaultNasFolder.Text"), new object[] { });
                            string shareName = share.ToString().Substring(System.IO.Path.Combine(separator + separator, device.Location + separator).Length);
                            if (ShareCollection.IsAccessible(System.IO.Path.Combine(separator + separator, device.Location), shareName))
                            {
                                if (!foundAccessibleShare ||
                                    (String.Compare(shareName, defaultPublicFolder, true) == 0 ||
                                    String.Compare(shareName, defaultKIIKBFolder, true) == 0))
                                {
                                    accessibleLocation = share.ToString();
                                    foundAccessibleShare = true;
                                    mIsDeviceAccessible[device] = true;
                                }
                            }
                        }
                    }
                }
                else
                {
                    // Otherwise the location already names a share and is returned without being
                    // marked accessible.
                    accessibleLocation = device.Location;
                }
            }
            // USB keys and NAS devices without an accessible share fall back to the stored
            // location, so the result is never empty unless Location is.
            if (string.IsNullOrEmpty(accessibleLocation))
            {
                accessibleLocation = device.Location;
            }

            return accessibleLocation;
        }

        protected virtual ExternalDeviceProperties CreateNasDeviceProperties(string nasLocation, string modelName, bool accessible)
        {
            string separator = System.IO.Path.DirectorySeparatorChar.ToString();
            string friendlyName = nasLocation;
            // For a UNC location the friendly name is the server part, so "\\nas1\Backup" gives
            // "nas1"; a location with no separator after the server would make IndexOf return -1
            // and Substring throw.
            if (friendlyName.StartsWith(separator + separator))
            {
                string temp = friendlyName.Substring(2);
                friendlyName = temp.Substring(0, temp.IndexOf(separator));
            }
            return new ExternalDeviceProperties("NasDevice", nasLocation, friendlyName, modelName, accessible);
        }

        protected virtual void RemoveFromDevicePaths(ExternalDeviceProperties device)
        {
            mDevicePaths.Remove(device);
            DBG.INFO("DetectedExternalDevice::RemoveFromDevicePaths() - Removed " + device.FriendlyName);
        }

        protected virtual void AddToDevicePaths( ExternalDeviceProperties newDevice )
        {
            // The list keeps NAS devices first in ascending friendly-name order, then drives in
            // descending free space; entries of any other type are appended.
            if ( mDevicePaths.Count == 0 )
            {
                mDevicePaths.Add( newDevice );
            }
            else
            {
                bool compHardDrive = false;
                bool compNasDevice = false;
                bool deviceNotInserted = false;

                if (( newDevice.DeviceType == "ExternalHardDrive" ) ||
                    ( newDevice.DeviceType == "USBKey" ))
                {
                    compHardDrive = true;
                }
                else if ( newDevice.DeviceType == "NasDevice" )
                {
                    compNasDevice = true;
                }

                int i=0;
                // The loop walks a copy because inserting into an ArrayList while enumerating it
                // throws InvalidOperationException; i tracks the matching index in the real list.
                foreach(ExternalDeviceProperties storedDevice in (ArrayList)mDevicePaths.Clone())
                {
                    if (compNasDevice)
                    {
                        // A NAS goes before the first non-NAS entry or before the first NAS whose
                        // name sorts after its own.
                        if (storedDevice.DeviceType != "NasDevice")
                        {
                            mDevicePaths.Insert(i, newDevice);
                            deviceNotInserted=true;
                            break;
                        }
                        else if (newDevice.FriendlyName.CompareTo(storedDevice.FriendlyName) < 0)
                        {
                            mDevicePaths.Insert(i, newDevice);
                            deviceNotInserted=true;
                            break;
                        }
                    }
                    else if ( compHardDrive )
                    {
                        if ((storedDevice.DeviceType == "ExternalHardDrive") ||
                            (storedDevice.DeviceType == "USBKey"))
                        {
                            // A drive skips past NAS entries and goes before the first drive with
                            // less free space, so inserting 300 into drives of 500 and 200 puts it
                            // between them; equal free space goes after the existing drive.
                            if (storedDevice.FreeSpace < newDevice.FreeSpace)
                            {
                                mDevicePaths.Insert(i, newDevice);
                                deviceNotInserted=true;
                                break;
                            }
                        }
                    }
					i++;
                }
                // The flag is set once an insert has happened; otherwise the device belongs at the
                // end.
                if (!deviceNotInserted)
                {
                    mDevicePaths.Add(newDevice);
                }
            }
            DBG.INFO( "DetectExternalDevice::AddToDevicePaths() - Added " + newDevice.FriendlyName );
		}

        #endregion
    }
}

/*
 * Registers device hardware with a web service. Both paths build one hkey[] value per device:
 * PID|VID|SN for external hard drives, and the model name plus NasDevice for NAS devices; any
 * other type or device class adds nothing. UpdateRegisteredHardware also adds the product key,
 * build type and MAC address and sends everything as a GET query. It succeeds only when the first
 * Result element of the XML reply reads Success.
 */
using System;
using System.Text;
using System.Net;
using System.Xml;
using System.Collections.Specialized;

using Microsoft.Win32;

using Branding;

namespace Galvilix.Utility
{
	public class WDRegisterExternalDevice : RegisterExternalDevice
	{
		/// <summary>
		/// The base constructor runs before this body, so during base construction the inherited
		/// registry subtree value is still in place, not WDDriveInfo.
		/// </summary>
		public WDRegisterExternalDevice(string oem) : base( oem) 
		{
			mRegistrySubTree = "WDDriveInfo";
		}

		public WDRegisterExternalDevice( Branding.NameType  nType, bool bDisplayShield, string oem) : base( nType, bDisplayShield, oem) 
		{
			mRegistrySubTree = "WDDriveInfo";
		}

		// DALMEVIA only
		// obtains the registration keys (hard disk serial number + PID + VID) into a NameValueCollection
		public override NameValueCollection GetDeviceRegistrationKeys(ExternalDeviceProperties[] devices)
		{
			// An empty array, or one with no matching devices, gives an empty collection; a null
			// array throws when enumerated. Repeated Add calls keep every hkey[] value under the
			// one key.
			NameValueCollection registrationKeys = new NameValueCollection();
			foreach(ExternalDeviceProperties device in devices)
			{
				if(device is WDExternalDeviceProperties)
				{
					WDExternalDeviceProperties wdDevice = (WDExternalDeviceProperties)device;
					if(wdDevice.DeviceType == "ExternalHardDrive")
					{
						// A drive with PID P1, VID V1 and serial S1 gives P1|V1|S1.
						registrationKeys.Add("hkey[]", String.Format("{0}|{1}|{2}", wdDevice.PID, wdDevice.VID, wdDevice.SN));
					}
					else if(wdDevice.DeviceType == "NasDevice")
					{
						registrationKeys.Add("hkey[]", String.Format("{0}|{1}", wdDevice.ModelName, "NasDevice"));
					}
				}
			}
			return registrationKeys;
		}
	

		/// <summary>
		/// Updates the registration done previously through web.
		/// Updating it in case the user registered while using any other OEM app.
		/// </summary>
		/// <param name="productKey">The DALMEVIA's serial number</param>
		/// <param name="oem">The OEM string</param>
		/// <returns>true on success</returns>
		public override bool UpdateRegisteredHardware(string productKey, string oem)
		{
			bool bSucceeded = false;
			// Cleared on entry so that a reason from an earlier call never carries over into this
			// one.
			mFailReason = string.Empty;
			mFailCode = string.Empty;

			if (mProductIDs != mLastBadSerialIds) //assures same serial isn't used multiple times
			{
				mLastBadSerialIds = null;
				WebClient client = new WebClient();
				string serverPath = ConfigManager.Instance.GetSettingStr(ConfigManager.ConfigFile.BackMeUpXML, "Register", "UpdateRegistrationUrl", "http://register.vendor.example/updateRegistration.php");
				string strServerResponse = string.Empty;

				//Create the variables [name / value] collection
				NameValueCollection nameValCollection = new NameValueCollection();

				WDExternalDeviceProperties wdDevice;
				// Builds the same hkey[] values as GetDeviceRegistrationKeys, but from the
				// inherited mDevices list.
				foreach(ExternalDeviceProperties device in mDevices)
				{
					if(device is WDExternalDeviceProperties)
					{
						wdDevice = (WDExternalDeviceProperties)device;
						if(wdDevice.DeviceType == "ExternalHardDrive")
						{
							nameValCollection.Add("hkey[]", String.Format("{0}|{1}|{2}", wdDevice.PID, wdDevice.VID, wdDevice.SN));
						}
						else if(wdDevice.DeviceType == "NasDevice")
						{
							nameValCollection.Add("hkey[]", String.Format("{0}|{1}", wdDevice.ModelName, "NasDevice"));
						}
					}
				}
				nameValCollection.Add("serial_number", productKey);
				nameValCollection.Add("buildtype", oem);
				// The uid comes from WebParameterHelper.GetMacAddress, which yields an empty
				// string when no address can be read.
				nameValCollection.Add("uid", WebParameterHelper.GetMacAddress());

				try 
				{
					Uri address = new Uri(serverPath);
					DBG.INFO("WDRegisterExternalDevice::RegisterProduct() - URL = " + serverPath);

					//Add the variables collection.
					client.QueryString = nameValCollection; 

					foreach (string key in nameValCollection.Keys)
					{
						// The collection's indexer joins several values for one key with commas,
						// so all hkey[] entries appear on a single log line.
						DBG.INFO(String.Format("WDRegisterExternalDevice::RegisterProduct() - Register variables  - {0} = {1}",key,nameValCollection[key]));
					}

					// DownloadData issues a GET with the collection appended as the query string
					// and blocks until the whole body has arrived.
					byte[] responseArray = client.DownloadData(address);

					//Convert byte to string.
					strServerResponse = Encoding.UTF8.GetString(responseArray);

					DBG.INFO("WDRegisterExternalDevice::RegisterProduct() - Server response = " + strServerResponse);

					///
					/// Verifying it is a valid registertion key
					/// 
					XmlDocument xmlRequest = new XmlDocument();
					xmlRequest.XmlResolver = null;
					xmlRequest.LoadXml(strServerResponse);

					XmlNodeList docNodeList1 = xmlRequest.GetElementsByTagName("Result");
					// The comparison is exact and case-sensitive; a reply with no Result element
					// throws here and ends in the catch below.
					if(docNodeList1[0].InnerText.Equals("Success"))
					{
						bSucceeded = true;
					}
				}
				catch (Exception e) 
				{
					// Network, URI, decoding and XML errors all land here and leave the result
					// false.
					DBG.ERROR("### WDRegisterExternalDevice::RegisterProduct() - " + e.ToString());
				}
			}
			else
			{
				mFailReason = resourcesFormStrings.GetString("MessageBoxWDInvalidProductKeyCaption.Text");
			}
			return bSucceeded;
		}
	}
}

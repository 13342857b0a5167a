using System;
using System.Collections.Specialized;

namespace Galvilix.Utility
{
	/// <summary>
	/// Registers Buffalo drives: their hardware keys are PID|VID|SN of each external hard drive.
	/// </summary>
	public class BTRegisterExternalDevice : RegisterExternalDevice
	{
		public BTRegisterExternalDevice(Branding.NameType nType, bool bDisplayShield, string oem)
			: base(nType, bDisplayShield, oem)
		{
			mRegistrySubTree = "BTDriveInfo";
		}

		public override NameValueCollection GetDeviceRegistrationKeys(ExternalDeviceProperties[] devices)
		{
			NameValueCollection keys = new NameValueCollection();
			foreach (ExternalDeviceProperties device in devices)
			{
				BTExternalDeviceProperties bt = device as BTExternalDeviceProperties;
				if (bt != null && bt.DeviceType == "ExternalHardDrive")
					keys.Add("hkey[]", String.Format("{0}|{1}|{2}", bt.PID, bt.VID, bt.SN));
			}
			return keys;
		}
	}
}

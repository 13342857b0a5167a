using System;
using System.Collections;

namespace Galvilix.Utility
{
	/// <summary>
	/// Detects the Dalvetia drives: drives whose product and vendor ids are in the branding's
	/// ValidPIDs and ValidVIDs lists.
	/// </summary>
	public class DetectDalvetiaExternalDevice : DetectExternalDevice
	{
		public DetectDalvetiaExternalDevice(Branding.NameType nType, bool bDisplayShield)
			: base(nType, bDisplayShield)
		{
		}

		public static bool IsValidVIDPID(DalvetiaExternalDeviceProperties device, ArrayList validPids, ArrayList validVids)
		{
			return validPids.Contains(device.PID) && (validVids.Count == 0 || validVids.Contains(device.VID));
		}
	}
}

using System;
using System.Diagnostics;
using System.IO;

namespace Galvilix.Utility
{
	/// <summary>
	/// Picks the device detection of the build's OEM, as AutoRegisterManager picks its
	/// registration.
	/// </summary>
	public class DetectExternalDeviceManager
	{
		private DetectExternalDevice mDetectExternalDevice = null;

		public DetectExternalDevice DetectExternalDevice
		{
			get
			{
				return mDetectExternalDevice;
			}
		}

		public DetectExternalDevice CreateDetectExternalDevice(string oem, Branding.NameType nType, bool bDisplayShield)
		{
			switch (oem)
			{
				case "wd":
					mDetectExternalDevice = new DetectWDExternalDevice(nType, bDisplayShield, new DetectWDExternalDevice.StartWDDriveInfoDelegate(StartWDDriveInfo));
					break;
				case "ng":
					mDetectExternalDevice = new DetectZentaVelExternalDevice(nType, bDisplayShield);
					break;
				case "bt":
				case "zalroto":
					mDetectExternalDevice = new DetectBuffaloExternalDevice(nType, bDisplayShield);
					break;
				case "elbenor":
					mDetectExternalDevice = new DetectElbenorExternalDevice(nType, bDisplayShield);
					break;
				case "sgm":
					mDetectExternalDevice = new DetectDalvetiaExternalDevice(nType, bDisplayShield);
					break;
				default:
					mDetectExternalDevice = new DetectExternalDevice(nType, bDisplayShield);
					break;
			}
			return mDetectExternalDevice;
		}

		public bool IsConnected()
		{
			return mDetectExternalDevice.IsConnected();
		}

		/// <summary>
		/// WDDriveInfo.exe writes the ids of the drives it is given into the registry; without it
		/// no WD drive is found.
		/// </summary>
		private static void StartWDDriveInfo(int drives, string driveLetters, string wdDriveInfoPath, bool showDetectDrive)
		{
			if (!File.Exists(wdDriveInfoPath))
			{
				DBG.WARNING("DetectExternalDeviceManager::StartWDDriveInfo() - missing " + wdDriveInfoPath);
				return;
			}
			using (Process process = Process.Start(wdDriveInfoPath, driveLetters))
			{
				process.WaitForExit();
			}
		}
	}
}

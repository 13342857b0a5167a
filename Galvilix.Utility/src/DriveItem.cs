using System;

namespace Galvilix.Utility
{
	/// <summary>
	/// A drive as DriveItemManager lists it: the drive, its display name and whether it is one of
	/// the OEM's drives. Items compare by drive letter with each other and with drive names.
	/// </summary>
	public class DriveItem : IComparable
	{
		private MDriveInfo mDriveInfo;
		private string mDriveName;
		private string mDisplayName;
		private string mDriveLabel;
		private bool mIsOEMDrive;
		private bool mIsGenericOEMDrive;

		public DriveItem(MDriveInfo driveInfo, string driveName, string displayName, string driveLabel)
			: this(driveInfo, driveName, displayName, driveLabel, false)
		{
		}

		public DriveItem(MDriveInfo driveInfo, string driveName, string displayName, string driveLabel, bool isOEMDrive)
		{
			mDriveInfo = driveInfo;
			mDriveName = driveName;
			mDisplayName = displayName;
			mDriveLabel = driveLabel;
			mIsOEMDrive = isOEMDrive;
		}

		public MDriveInfo DriveInfo
		{
			get { return mDriveInfo; }
		}

		public string DriveName
		{
			get { return mDriveName; }
		}

		public string DriveLabel
		{
			get { return mDriveLabel; }
		}

		public ulong DriveFreeSpace
		{
			get { return mDriveInfo.TotalFreeSpace; }
		}

		public bool IsOEMDrive
		{
			get { return mIsOEMDrive; }
			set { mIsOEMDrive = value; }
		}

		public bool IsGenericOEMDrive
		{
			get { return mIsGenericOEMDrive; }
			set { mIsGenericOEMDrive = value; }
		}

		public int CompareTo(object other)
		{
			string name = other is DriveItem ? ((DriveItem)other).DriveName : (string)other;
			return mDriveName[0].CompareTo(name[0]);
		}

		public override string ToString()
		{
			return mDisplayName;
		}
	}
}

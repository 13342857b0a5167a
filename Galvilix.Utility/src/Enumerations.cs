using System;

namespace Galvilix.Utility
{
		public enum MDriveType
		{
				Default = 0,
				HardDisk = 1,
				USB = 2,
				iPod = 3,
				Network = 4,
				FTP = 5,
				BMQ = 7,
				VST = 8,

				// The names the sync providers give the same kinds.
				MD_UNKNOWNDRIVE = Default, Unknown = Default, DRIVE_UNKNOWN = Default,
				Fixed = HardDisk, FIXED = HardDisk, Local = HardDisk,
				Removable = USB, REMOVABLE = USB,
				NETWORK = Network, Remote = Network,
				// The internet disk of the FTP sync: the stores name it a remote drive, its panel an online one.
				MD_FTPDRIVE = FTP, RemoteNetDrive = FTP, ONLINE = FTP
		}

		public enum ShareType
		{
				PRIVATE = 0,
				PUBLIC = 1,
				SHARING_CIRCLE = 2
		}

		/// <summary>
		/// State of a member of a Sharing Circle.
		/// </summary>
		public enum Invitestates
		{
				INVITED = 0,
				ACTIVE = 1
		}

		/// <summary>
		/// Kind of a shared item in the download filters: the same numbers as the older filter's
		/// video (6) and photo (7) types.
		/// </summary>
		public enum FilterType
		{
				VIDEO = 6,
				JPG = 7
		}

		/// <summary>
		/// READ_WRITE (3) includes bit 1, so a bit test for 1 matches both members.
		/// </summary>
		public enum SharePermission
		{
				READ_ONLY = 1,
				READ_WRITE = 3
		}

		public enum ClassificationType
		{
				PUBLIC = 0,
				PRIVATE = 1,
				CONFIDENTIAL = 2
		}

		public enum SemaphoreState
		{
				Invalid = 0,
				Unowned = 1,
				Owned = 2
		}

		/// <summary>
		/// Each member is a distinct power of two, so they can be combined, e.g. Key | Value = 5.
		/// </summary>
		[Flags]
		public enum RegChangeNotifyFilter
		{
				Key = 1,
				Attribute = 2,
				Value = 4,
				Security = 8
		}

		public enum FileAppType
		{
				UNKNOWN = 0,
				MP3 = 1,
				WM = 2,
				OFFICE = 3,
				IMAGE = 4,
				Image = IMAGE,
				UNAVAILABLE = 5,
				GARTELIX_TAGGING = 6
		}

		/// <summary>
		/// Values line up with the Win32 CopyFileEx copy flags, so they must stay at these numbers;
		/// 0x4 is unused here. All combines the three, giving 0xB.
		/// </summary>
		[Flags]
		public enum CopyFileOptions
		{
				None = 0x0,
				Overwrite = None,
				FailIfDestinationExists = 0x1,
				Restartable = 0x2,
				AllowDecryptedDestination = 0x8,
				All = FailIfDestinationExists | Restartable | AllowDecryptedDestination
		}

		/// <summary>
		/// Values line up with the Win32 copy progress return codes (continue, cancel, stop,
		/// quiet), so they must not be renumbered.
		/// </summary>
		public enum CopyFileCallbackAction
		{
				Continue = 0,
				Cancel = 1,
				Stop = 2,
				Quiet = 3
		}

		/// <summary>
		/// What the configuration wizard sets up: the "destinationType" of its state.
		/// </summary>
		public enum DestinationType
		{
				Backup,
				PhotoShare,
				Sync,
				AutoShare
		}
}

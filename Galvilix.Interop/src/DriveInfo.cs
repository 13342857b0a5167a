using System;
using System.Text;
using System.Collections;
using System.Resources;
using System.IO;
using Galvilix.Interop;
using Galvilix.Utility;

namespace Galvilix.Interop
{
	/// <summary>
	/// DriveInfo wraps up low level processing to interface with the kernel to obtain
	/// information about a specific drive on the system.
	/// GetAllDrives enumerates the logical drives on the system and returns a list
	/// of DriveInfo objects.
	/// </summary>
	[ CLSCompliant( false ) ]
	public class DriveInfo : MarshalByRefObject
	{
		#region Member Variables
		
		/// <summary>
		/// The Resource Manager object
		/// </summary>
		private System.Resources.ResourceManager resourcesFormStrings = new ResourceManager( "Galvilix.Interop.FormStrings" , System.Reflection.Assembly.GetExecutingAssembly() );

		/// <remarks>
		/// This particular file has the read-only volume bit set in the file attribute
		/// returned by GetVolumeInformation.
		/// </remarks>
		public int	FILE_READ_ONLY_VOLUME				= 0x00080000;

		/// <summary>
		/// Free space avalable on drive
		/// </summary>
		private ulong	mFreeSpace							= 0;
		/// <summary>
		/// Size in bytes of the drive
		/// </summary>
		private ulong	mSize								= 0;

		/// <summary>
		/// Drive Type
		/// Value												Meaning 
		/// DRIVE_UNKNOWN = 0									The drive type cannot be determined 
		/// DRIVE_NO_ROOT_DIR = 1								The root path is invalid; for example, no volume is mounted at the path 
		/// DRIVE_REMOVABLE = 2									The disk can be removed from the drive 
		/// DRIVE_FIXED = 3                                     The disk cannot be removed from the drive 
		/// DRIVE_REMOTE = 4                                    The drive is a remote (network) drive 
		/// DRIVE_CDROM = 5                                     The drive is a CD-ROM drive 
		/// </summary>
		public enum DeviceType
		{
			/// <summary>
			/// These values match the GetDriveType return codes, because the result is cast
			/// straight to this enum. They also index sTypeNames.
			/// </summary>
			DRIVE_NO_ROOT = (int)1,
			DRIVE_REMOVABLE = (int)2,
			DRIVE_FIXED = (int)3,
			DRIVE_REMOTE = (int)4,
			DRIVE_CDROM = (int)5,
		};
		/// <summary>
		/// Drive Type
		/// </summary>
		private DeviceType mDriveType						= 0;

		/// <summary>
		/// Root path of drive
		/// </summary>
		private string mName								= "";
		/// <summary>
		/// Volume label of the drive
		/// </summary>
		private string mLabel								= "";
		/// <summary>
		/// When the drive is formatted a volume serial number is written onto the drive along with the name 
		/// assinged to the drive at format time and onto the disk file system.
		/// </summary>
		private string mVolumeSerialNumber					= "";
		/// <summary>
		/// File system of the drive
		/// </summary>
		private string mFSType								= "";

		/// <summary>
		/// True if the volume is marked readonly by the operating system.  
		/// This results from setting the FILE_READ_ONLY_VOLUME bit in the file system flags.
		/// </summary>
		private bool	mIsReadOnly							= false;
		#endregion
		#region Properties
		/// <summary>
		/// True if the volume is marked readonly by the operating system.  
		/// This results from setting the FILE_READ_ONLY_VOLUME bit in the file system flags.
		/// </summary>
		public bool ReadOnly
		{
			get
			{
				return mIsReadOnly;
			}
			set
			{
				mIsReadOnly = value;
			}
		}

		/// <summary>
		/// Obitains Root Path of Disk Selected
		/// </summary>
		public string Name
		{
			get
			{
				return mName;
			}
		}

		/// <summary>
		/// Obtains Label of disk selected
		/// </summary>
		public string Label
		{
			get
			{
				return mLabel;
			}
		}

		/// <summary>
		/// Obtains Volume Serial Number of disk selected
		/// </summary>
		public string VolumeSerialNumber
		{
			get
			{
				return mVolumeSerialNumber;
			}
		}

		/// <summary>
		/// Reports Total Size of drive in bytes
		/// </summary>
		public ulong Capacity
		{
			get
			{
				return mSize;
			}
		}

		/// <summary>
		/// Reports Free Available Space in drive in Bytes
		/// </summary>
		public ulong FreeSpace
		{
			get
			{
				return mFreeSpace;
			}
		}

		/// <summary>
		/// Reports Drive Type
		/// </summary>
		public DeviceType DriveType
		{
			get
			{
				return mDriveType;
			}
		}

		/// <summary>
		/// Reports File System Type
		/// </summary>
		public string FileSystemType
		{
			get
			{
				return mFSType;
			}
		}

		#endregion
		#region Constructor

		/// <summary>
		/// Initializes an instance of a driveInfo object.
		/// The drive information for the drive passed in is pulled and stored in the member field.
		/// </summary>
		/// <param name="rootDir">Root path of drive to pull drive information about.</param>
		public DriveInfo(string rootDir)
		{
			// sTypeNames is static, so every new instance rewrites these shared entries. Indexes 0
			// and 1 are never filled, and a null entry prints as empty text in ToString.
			sTypeNames[ (int)DeviceType.DRIVE_FIXED ] =  resourcesFormStrings.GetString( "LocalDisk.Text" );
			sTypeNames[ (int)DeviceType.DRIVE_REMOVABLE ] =  resourcesFormStrings.GetString( "RemovableDisk.Text" );
			sTypeNames[ (int)DeviceType.DRIVE_REMOTE ] =  resourcesFormStrings.GetString( "NetworkDisk.Text" );
			sTypeNames[ (int)DeviceType.DRIVE_CDROM ] =  resourcesFormStrings.GetString( "CDDVD.Text" );

			// ToString compares Label with this same resource text to decide whether to show the
			// type name instead.
			mName = resourcesFormStrings.GetString( "Unknown.Text" );
			mLabel = resourcesFormStrings.GetString( "Unknown.Text" );
			mVolumeSerialNumber = resourcesFormStrings.GetString( "Unknown.Text" );
			mFSType = resourcesFormStrings.GetString( "Unknown.Text" );

			// GetDriveType and GetVolumeInformation take a root path that ends in a backslash, so
			// "C:" becomes "C:\" here.
			string name = rootDir;
			if( !name.EndsWith( @"\" ) && !name.EndsWith( Path.DirectorySeparatorChar.ToString() ) )
				name += Path.DirectorySeparatorChar;
			DirectoryInfo dirInfo = new DirectoryInfo(name);

			StringBuilder volume = new StringBuilder(260);
			StringBuilder fsType = new StringBuilder(260);

			mName = name;

			int serialNumber;
			int maxComponentLength;
			int fileSystemFlags;
			int lastErr;
			
			// The type is read before the existence test, so a drive with no media still reports
			// its type.
			int driveType = Shell32.GetDriveType( name );
			mDriveType = (DeviceType)driveType;

			// A drive with no media, such as an empty CD drive, usually fails this test; then the
			// label, serial number and file system keep the "Unknown" text and size and free space
			// stay 0.
			if( dirInfo.Exists )
			{
				long freeBytesAvailable;
				long lpTotalBytes;
				long lpTotalFreeBytes;
				bool isSuccess;

				isSuccess = Shell32.GetVolumeInformation( 
					name,				// Input parameter.  Root Path of the file system 
					volume,				// Output Parameter. Buffer for the volume name 
					volume.Capacity,	// Input Parameter. Length of name buffer, in TChars
					out serialNumber,	// Output Parameter. Volume's Serial NumberA returned serial number is meaningful only on 
										//	FAT, HPFS, CDFS, and NTFS file systems. 
					out maxComponentLength,  // Output Parameter.Maximum file name length, in TChars.A returned maximum 
										//	length is meaningful only on FAT, HPFS, CDFS, and NTFS file systems. 
					out fileSystemFlags, // Output Parameter. file system flags. 
					fsType,				// output Parameter.  Pointer to a buffer that receives the file system name.  
										//	A returned file system name is meaningful only on FAT and HPFS file systems. 
					fsType.Capacity		// Input Parameter. Length, in TChars,of the file system name buffer. 
					);
				//return TRUE only if all parameters are queried successfully;
				//it is recommended to initialize each array buffer passed to the function to zero.

				if( !isSuccess)
					lastErr = System.Runtime.InteropServices.Marshal.GetLastWin32Error();

				isSuccess = Shell32.GetDiskFreeSpaceEx( 
					name,				// Directory on the disk of interest.  This parameter can be the name of a directory; 
										//	the function accepts pathnames of any length. 
					out freeBytesAvailable,	// This parameter can be NULL. 
					out lpTotalBytes,	//Total number of bytes available on the disk that are available to the user 
					out lpTotalFreeBytes	//Total number of free bytes on the disk that are available to the user 
					);

				if( !isSuccess )
					lastErr = System.Runtime.InteropServices.Marshal.GetLastWin32Error();

				mLabel = volume.ToString();
				mVolumeSerialNumber = serialNumber.ToString();
				mSize = (ulong)lpTotalBytes;
				// This is the total free space on the disk, not freeBytesAvailable, so it can be
				// more than the calling user's quota allows.
				mFreeSpace = (ulong)lpTotalFreeBytes;
				mFSType = fsType.ToString();
				// The volume counts as read-only only if this one flag bit is set; other flags are
				// ignored.
				mIsReadOnly = ( ( fileSystemFlags & FILE_READ_ONLY_VOLUME ) != 0 );
			}
		}
		#endregion
		#region Methods
		/// <summary>
		/// Enumerates over all the Logical drives on the system using the OS to tell us
		/// what the local drives actually are.  Network drives are left out.
		/// </summary>
		/// <returns>returns a list of driveInfo objects.</returns>
		public static IEnumerable GetAllDrives()
		{
			ArrayList driveList = new ArrayList();

			string[] drives = System.IO.Directory.GetLogicalDrives();
			foreach( string drive in drives )
			{
				// Exclude the A drive.
				if( string.Compare( drive, @"A:\", true ) != 0 )
				{
					// Every drive except A:\ is fully queried before the remote check. A network
					// drive therefore still goes through the volume and free-space calls even
					// though it is then dropped.
					DriveInfo driveInfo = new DriveInfo( drive );
					if( driveInfo.DriveType != DeviceType.DRIVE_REMOTE )
						driveList.Add( driveInfo );
				}
			}
			// This list is empty when the only drives are A:\ or network drives.
			return driveList;
		}

		/// <summary>
		/// Returns the string to display for this drive
		/// </summary>
		/// <returns>
		/// The string to display for this drive
		/// </returns>
		public override string ToString()
		{
			StringBuilder display = new StringBuilder();
			// For example, a drive "D:\" with an empty label falls back to the type name, such as
			// the "CDDVD.Text" string. When free space is 0 the third part is empty, which leaves
			// a trailing space.
			display.AppendFormat( "{0} {1} {2}", Name, 
				( string.Compare( Label, resourcesFormStrings.GetString( "Unknown.Text" ), true, System.Globalization.CultureInfo.InvariantCulture ) == 0 ||
				string.Compare( Label, "", true ) == 0 ) && (int)DriveType >= 0 && (int)DriveType < sTypeNames.Length ? sTypeNames[ (int)DriveType ] : Label,
				FreeSpace == 0 ? "" : "(" + ( Formatter.Instance.BytesToKBMBGB( FreeSpace ) ) + " " + resourcesFormStrings.GetString( "Free.Text" ) + ")"  );
			return display.ToString();
		}
		#endregion
		#region Fields
		/// <summary>
		/// Six slots cover drive type codes 0 through 5.
		/// </summary>
		protected static string[] sTypeNames = new string[6];
		#endregion
	}
}

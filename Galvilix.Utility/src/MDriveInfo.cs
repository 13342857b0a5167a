using System;
using System.IO;
using System.Collections;
using System.Text;
using System.Security.Permissions;
using System.Resources;
using System.Reflection;
using System.Globalization;
using System.Runtime.InteropServices;

namespace Galvilix.Utility
{
    /// <summary>
    /// Class gets windows drive information
    /// </summary>
    [CLSCompliant(false)]
    [PermissionSet(SecurityAction.InheritanceDemand, Name="FullTrust")]
    [PermissionSet(SecurityAction.LinkDemand, Name="FullTrust")]
    public class MDriveInfo : MarshalByRefObject
    {
        private ResourceManager resourcesFormStrings = 
            new ResourceManager(
                "Galvilix.Utility.FormStrings", 
                Assembly.GetExecutingAssembly()
            );

        private string mName;
        private string mLabel;
        private string mVolumeSerialNumber;
        private string mFSType;
        private ulong mFreeSpace;
        private ulong mSize;
        private DeviceType mDriveType;
        private bool mIsReadOnly;

        /// <summary>
        /// Indexes sTypeNames by the enum's numeric value; values of 6 or more, which GetDriveType
        /// can return, give Label instead.
        /// </summary>
        public string GetDriveTypeLabel( DeviceType type )
        {
            return (int)type >= 0 && (int)type < sTypeNames.Length ? sTypeNames[(int)type] : Label; 
        }

        [DllImport("kernel32")]
        public static extern bool GetDiskFreeSpaceEx(string path, out Int64 lpFreeAvail, out Int64 lpCapacity, out Int64 lpFree);
        [DllImport("kernel32")]
        private static extern int GetDriveType(string path);
        [DllImport("kernel32.dll",CharSet=CharSet.Auto, SetLastError=true)]
        private static extern bool GetVolumeInformation( string rootPathName, [Out]StringBuilder volNameBuffer, int volNameSize, out int volSerialNumber, out int maxComponentLength, out int fileSysFlags, [Out]StringBuilder fileSystemName, int fileSystemNameSize);
        /// <summary>
        /// Shared by all instances; every constructor overwrites the same six entries from
        /// resources.
        /// </summary>
        protected static string[] sTypeNames = new string[6];
        

        /// <summary>
        /// Volume flag bit tested against the file system flags returned by GetVolumeInformation to
        /// set ReadOnly.
        /// </summary>
        public int FILE_READ_ONLY_VOLUME = 0x00080000;

        /// <summary>
        /// For CA use only.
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
        /// Returns the Device Name
        /// </summary>
        public string Name
        {
            get 
            {
                return mName;
            }
        }
        /// <summary>
        /// Returns the Device Label
        /// </summary>
        public string Label
        {
            get 
            {
                return mLabel;
            }
        }
        /// <summary>
        /// Returns the Device Volume Serial Number
        /// </summary>
        public string VolumeSerialNumber
        {
            get
            {
                return mVolumeSerialNumber;
            }
        }
        /// <summary>
        /// Returns the Device Capacity in bytes
        /// </summary>
        public ulong Capacity
        {
            get 
            {
                return mSize;
            }
        }
        /// <summary>
        /// Returns the Device Free Space in bytes (As Reported by the OS)
        /// </summary>
        public ulong FreeSpace
        {
            get 
            {
                return mFreeSpace;
            }
        }
        /// <summary>
        /// Returns the Device Type
        /// </summary>
        public ulong TotalFreeSpace
        {
            get
            {
                return mFreeSpace;
            }
        }
        public DeviceType DriveType 
        {
            get 
            {
                return mDriveType;
            }
        }

        /// <summary>
        /// Returns the File System Type (FAT32 or NTFS)
        /// </summary>
        public string FileSystemType
        {
            get 
            {
                return mFSType;
            }
        }

        /// <summary>
        /// Enum meant to represent drive type.  It is numerically indexed by 
        ///  the following table values
        /// 
        ///                  Drive Type
        ///                  [Pre Pend with DRIVE_]	Description
        ///               [DRIVE_UNKNOWN]=            0,     The drive type cannot be determined.
        ///               [DRIVE_NO_ROOT]=            1,     The root path is invalid; for example, there is no volume mounted at the specified path.
        ///               [DRIVE_REMOVABLE]=          2,     The drive has removable media; for example, a floppy drive, thumb drive, or flash card reader.
        ///               [DRIVE_FIXED]=              3,     The drive has fixed media; for example, a hard disk drive or flash drive.
        ///               [DRIVE_REMOTE]=             4,     The drive is a remote (network) drive.
        ///               [DRIVE_CDROM]=              5,     The drive is a CD-ROM drive.
        ///               [DRIVE_RAMDISK]=            6      The drive is a RAM disk.
        /// 
        /// For further information see 
        /// http://msdn.microsoft.com/library/default.asp?url=/library/en-us/fileio/fs/getdrivetype.asp
        /// </summary>
        public enum DeviceType : int
        {
            DRIVE_UNKNOWN = 0,
            // The names DriveFolderBrowser gives the kinds GetDriveType reports (Network: with the stores' names).
            HardDiskDrive = DRIVE_FIXED, CDRom = DRIVE_CDROM, Removable = DRIVE_REMOVABLE,
            DRIVE_NO_ROOT = 1,
            DRIVE_REMOVABLE = 2,
            DRIVE_FIXED = 3,
            DRIVE_REMOTE = 4,
            DRIVE_CDROM = 5,
            // the names the stores, the engine and the configuration use
            Network = DRIVE_REMOTE, NetworkDrive = DRIVE_REMOTE, RemoteNetDrive = DRIVE_REMOTE,
            Unknown = DRIVE_UNKNOWN, USB = DRIVE_REMOVABLE, Fixed = DRIVE_FIXED, Hard = DRIVE_FIXED,
            GartelixCloud = 7, Other = 8, SDCard = 9,
            // The names the configuration pages use (020 SelectShareFiles, SelectFolderShareDlg).
            FIXED = DRIVE_FIXED, LocalDisk = DRIVE_FIXED, NETWORK = DRIVE_REMOTE,
            // the sync panels' names
            CD = DRIVE_CDROM, CDROM = DRIVE_CDROM,

        }
        /// <summary>
        /// Class Constructor.  Called with a device path, will call the internal methods
        /// to get explain DriveInfo for the device.
        /// </summary>
        /// <param name="rootDir"></param>
        public MDriveInfo( string rootDir )
        {
            // The Unknown resource stays as the label, serial and file system text when the root
            // directory does not exist.
            sTypeNames[0] = resourcesFormStrings.GetString("DriveTypeNotDetermined.Text");
            sTypeNames[1] = resourcesFormStrings.GetString("InvalidRootPath.Text");
            sTypeNames[2] = resourcesFormStrings.GetString("RemovableDisk.Text");
            sTypeNames[3] = resourcesFormStrings.GetString("LocalDisk.Text");
            sTypeNames[4] = resourcesFormStrings.GetString("NetworkDisk.Text");
            sTypeNames[5] = resourcesFormStrings.GetString("CDDVD.Text");

            mName = resourcesFormStrings.GetString("Unknown.Text");
            mLabel = resourcesFormStrings.GetString("Unknown.Text"); 
            mVolumeSerialNumber = resourcesFormStrings.GetString("Unknown.Text"); 
            mFSType = resourcesFormStrings.GetString("Unknown.Text"); 			

            string rootDirectory = rootDir;
            // The Win32 volume calls need a trailing backslash, for example "C:" becomes "C:\".
            if (!rootDirectory.EndsWith("\\") && !rootDirectory.EndsWith("/"))
            {
                rootDirectory += Path.DirectorySeparatorChar;
            }
            DirectoryInfo info = new DirectoryInfo(rootDirectory);
            StringBuilder volumeLabel = new StringBuilder(260);
            StringBuilder fileSystemName = new StringBuilder(260);

            mName = rootDirectory;
            int dwSerialNumber, dwfsFlags, dwMaxComponentLength;
            int num = GetDriveType( rootDirectory );	
            mDriveType = (DeviceType)num;
            // Size, free space and read-only state are only read for an existing root; otherwise
            // they stay 0 and false. The type, however, is always set.
            if (info.Exists)
            {
                // A failed call is ignored, and the label and file system text end up as whatever
                // the buffers hold.
                bool isReady = MDriveInfo.GetVolumeInformation( rootDirectory, volumeLabel, volumeLabel.Capacity,
                    out dwSerialNumber, out dwMaxComponentLength,  out dwfsFlags,  fileSystemName, fileSystemName.Capacity );
                if (!isReady)
                {
                    int status = Marshal.GetLastWin32Error();
                }
                Int64 TotalBytesToCaller;
                Int64 BytesAvailableToCaller;
                Int64 TotalBytesInVolume;
                // The out arguments are named differently from their positions: the first out
                // receives free bytes available to the caller, the second receives the caller's
                // total, and the third receives total free bytes. mSize therefore takes the
                // caller's total and mFreeSpace the total free bytes.
                isReady = MDriveInfo.GetDiskFreeSpaceEx(rootDirectory, out TotalBytesInVolume, out TotalBytesToCaller, out BytesAvailableToCaller);
                if (!isReady)
                {
                    int status = Marshal.GetLastWin32Error();
                }
                mLabel = volumeLabel.ToString();
                mVolumeSerialNumber = dwSerialNumber.ToString();
                mSize = (ulong)TotalBytesToCaller;
                mFreeSpace = (ulong)BytesAvailableToCaller;
                mFSType = fileSystemName.ToString();
                mIsReadOnly = (((dwfsFlags & FILE_READ_ONLY_VOLUME) == 0) ? false : true);
            }
        }

        /// <summary>
        /// Overrides the Object.ToString() method to return a string representing the device instance
        /// </summary>
        /// <returns>A short form of the device.  "({NAME} ({LABEL}) ({FREE_SPACE} Free))"</returns>
        public override string ToString()
        {
            StringBuilder builder = new StringBuilder();
            // When the label equals the Unknown resource or is empty, the drive type name is shown
            // in its place. The free-space part is left out when FreeSpace is 0; for example "D:\
            // Data (12 GB Free)".
            builder.AppendFormat("{0} {1} {2}", Name, (0 == String.Compare(Label, resourcesFormStrings.GetString("Unknown.Text"), true, System.Globalization.CultureInfo.InvariantCulture) || 0 == String.Compare(Label, "", true)) && (int)DriveType >= 0 && (int)DriveType < sTypeNames.Length ? sTypeNames[(int)DriveType] : Label, (FreeSpace != 0) ? "(" + Formatter.Instance.BytesToKBMBGB(FreeSpace) + " " + resourcesFormStrings.GetString("Free.Text") + ")" : "");
            return builder.ToString();
        }


        /// <summary>
        /// Searches for and returns all logical drives except A: and remote drives
        /// </summary>
        /// <returns>IEnumerable object with each object being an MDriveInfo object</returns>
        /// <summary>
        /// The drives on physical disk index; the disk of a drive is not known here, so every
        /// fixed drive is given.
        /// </summary>
        public static string[] GetLogicalDiskToPartition(string index)
        {
            ArrayList names = new ArrayList();
            foreach (MDriveInfo drive in GetAllDrives())
                if (drive.DriveType == DeviceType.Fixed)
                    names.Add(drive.Name);
            return (string[])names.ToArray(typeof(string));
        }

        public static IEnumerable GetAllDrives()
        {
            string[] sDrives;
            ArrayList drives = new ArrayList();

            sDrives = Directory.GetLogicalDrives();
            foreach (string drive in sDrives)
            {
                // The comparison ignores case, so "a:\" is skipped as well.
                if (0 != String.Compare(drive, "A:\\", true))
                {
                    MDriveInfo inf = new MDriveInfo(drive);
                    // Every drive except A: is written to the console, remote ones included,
                    // before the filter.
                    Console.WriteLine(inf.ToString());
                    if (inf.DriveType != DeviceType.DRIVE_REMOTE)
                        drives.Add(inf);
                }
            }

            return drives;
        }

        /// <summary>
        /// Drives of the given type that do not hold the system: the drives a plan can go to.
        /// </summary>
        public static IEnumerable GetExternalDrives(DeviceType type)
        {
            ArrayList drives = new ArrayList();
            foreach (MDriveInfo drive in GetAllNonSystemDrives())
            {
                if (drive.DriveType == type)
                    drives.Add(drive);
            }
            return drives;
        }

        public static IEnumerable GetExternalDrives()
        {
            return GetExternalDrives(DeviceType.DRIVE_FIXED);
        }

        public static IEnumerable GetUSBKeys()
        {
            return GetExternalDrives(DeviceType.DRIVE_REMOVABLE);
        }

        public static ArrayList GetAllNonSystemDrives()
        {
            ArrayList drives = new ArrayList();
            // The separator keeps the path legal where the system folder is empty (Mono: root "/").
            string systemRoot = Path.GetPathRoot(Environment.SystemDirectory + Path.DirectorySeparatorChar);
            foreach (MDriveInfo drive in GetAllDrives())
            {
                if (String.Compare(drive.Name, systemRoot, true) != 0 && drive.DriveType != DeviceType.DRIVE_CDROM)
                    drives.Add(drive);
            }
            return drives;
        }

        /// <summary>
        /// The drives of the type as DriveIDs. The USB vendor and product ids are not known here,
        /// so VID, PID and SerialNumber stay empty.
        /// </summary>
        public static ArrayList GetExternalDriveIDs(DeviceType type)
        {
            ArrayList ids = new ArrayList();
            foreach (MDriveInfo drive in GetExternalDrives(type))
            {
                DriveID id = new DriveID();
                id.Drive = drive.Name.TrimEnd('\\', '/');
                id.Name = drive.Label;
                ids.Add(id);
            }
            return ids;
        }

        /// <summary>
        /// The largest file the file system of the path's drive holds: 4 GB less a byte on FAT.
        /// </summary>
        public static ulong GetDriveMaxFileSize(string path, bool log)
        {
            MDriveInfo drive = new MDriveInfo(Path.GetPathRoot(Path.GetFullPath(path)));
            ulong max = drive.FileSystemType.ToUpper().StartsWith("FAT") || drive.FileSystemType.ToLower() == "vfat" ? 0xFFFFFFFFUL : ulong.MaxValue;
            if (log)
                DBG.WARNING("MDriveInfo::GetDriveMaxFileSize() - " + path + " is on " + drive.FileSystemType + ", largest file " + max);
            return max;
        }
    }
}

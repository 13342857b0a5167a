using System;
using System.Runtime.InteropServices;
using System.Text;

namespace Galvilix.Interop
{
	/// <summary>
	/// Shell and volume functions of Windows (shell32, shlwapi, kernel32).
	/// </summary>
	[CLSCompliant(false)]
	public class Shell32
	{
		/// <summary>
		/// Special folders, as SHGetFolderPath numbers them.
		/// </summary>
		public enum CSIDL
		{
			PROGRAM_FILES = 0x0026,
			PROGRAM_FILESX86 = 0x002a,
			PROGRAM_FILESx86 = PROGRAM_FILESX86,
		}

		private const int FO_DELETE = 3;
		private const short FOF_SILENT = 0x0004;
		private const short FOF_NOCONFIRMATION = 0x0010;
		private const short FOF_ALLOWUNDO = 0x0040;
		private const short FOF_NOERRORUI = 0x0400;

		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
		private struct SHFILEOPSTRUCT
		{
			public IntPtr hwnd;
			public int wFunc;
			public string pFrom;
			public string pTo;
			public short fFlags;
			public bool fAnyOperationsAborted;
			public IntPtr hNameMappings;
			public string lpszProgressTitle;
		}

		[DllImport("kernel32", CharSet = CharSet.Auto, SetLastError = true)]
		public static extern int GetDriveType(string rootPathName);

		[DllImport("kernel32", CharSet = CharSet.Auto, SetLastError = true)]
		public static extern bool GetVolumeInformation(string rootPathName, StringBuilder volumeNameBuffer, int volumeNameSize, out int volumeSerialNumber, out int maximumComponentLength, out int fileSystemFlags, StringBuilder fileSystemNameBuffer, int fileSystemNameSize);

		[DllImport("kernel32", CharSet = CharSet.Auto, SetLastError = true)]
		public static extern bool GetDiskFreeSpaceEx(string directoryName, out long freeBytesAvailable, out long totalNumberOfBytes, out long totalNumberOfFreeBytes);

		[DllImport("shell32", CharSet = CharSet.Unicode)]
		private static extern int SHFileOperation(ref SHFILEOPSTRUCT fileOp);

		[DllImport("shell32", CharSet = CharSet.Unicode)]
		private static extern int SHGetFolderPath(IntPtr hwndOwner, int folder, IntPtr token, int flags, StringBuilder path);

		[DllImport("shlwapi", CharSet = CharSet.Unicode)]
		public static extern bool PathIsNetworkPath(string path);

		[DllImport("kernel32", CharSet = CharSet.Unicode)]
		private static extern int GetLongPathName(string shortPath, StringBuilder longPath, int size);

		[DllImport("kernel32", CharSet = CharSet.Unicode)]
		public static extern int RegisterApplicationRestart(string commandLineArgs, int flags);

		[DllImport("kernel32")]
		private static extern bool SetProcessWorkingSetSize(IntPtr process, IntPtr minimumSize, IntPtr maximumSize);

		/// <summary>
		/// Moves a file or folder to the recycle bin (the trash).
		/// </summary>
		public static bool DeleteToRecycleBin(string path)
		{
			SHFILEOPSTRUCT op = new SHFILEOPSTRUCT();
			op.wFunc = FO_DELETE;
			op.pFrom = path + '\0' + '\0';
			op.fFlags = FOF_ALLOWUNDO | FOF_NOCONFIRMATION | FOF_NOERRORUI | FOF_SILENT;
			return SHFileOperation(ref op) == 0;
		}

		public static string GetSpecialPath(CSIDL folder)
		{
			StringBuilder path = new StringBuilder(260);
			SHGetFolderPath(IntPtr.Zero, (int)folder, IntPtr.Zero, 0, path);
			return path.ToString();
		}

		/// <summary>
		/// The path as the file system spells it (long names, the right case).
		/// </summary>
		public static string GetCorrectPath(string path)
		{
			StringBuilder longPath = new StringBuilder(1024);
			if (GetLongPathName(path, longPath, longPath.Capacity) == 0)
				throw new System.ComponentModel.Win32Exception(Marshal.GetLastWin32Error());
			return longPath.ToString();
		}

		/// <summary>
		/// Gives the memory the process does not use back to the system.
		/// </summary>
		public static void FlushMemory()
		{
			GC.Collect();
			GC.WaitForPendingFinalizers();
			SetProcessWorkingSetSize(System.Diagnostics.Process.GetCurrentProcess().Handle, new IntPtr(-1), new IntPtr(-1));
		}
	}
}

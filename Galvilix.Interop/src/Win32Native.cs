using System;
using System.IO;
using System.Runtime.InteropServices;

namespace Galvilix.Interop
{
	/// <summary>
	/// Windows error codes the file functions return.
	/// </summary>
	public class Win32Error
	{
		public const int ERROR_SUCCESS = 0;
		public const int ERROR_FILE_NOT_FOUND = 2;
		public const int ERROR_PATH_NOT_FOUND = 3;
		public const int ERROR_ACCESS_DENIED = 5;
		public const int ERROR_NO_MORE_FILES = 18;
		public const int ERROR_INVALID_PARAMETER = 87;
		public const int ERROR_ALREADY_EXISTS = 183;
	}

	/// <summary>
	/// The wide-character file functions of kernel32, which take paths of any length (\\?\).
	/// </summary>
	public class Win32Native
	{
		public static readonly IntPtr NULL = IntPtr.Zero;
		public static readonly IntPtr INVALID_HANDLE_VALUE = new IntPtr(-1);

		public const int ERROR_FILE_NOT_FOUND = Win32Error.ERROR_FILE_NOT_FOUND;
		public const int ERROR_ACCESS_DENIED = Win32Error.ERROR_ACCESS_DENIED;
		public const int ERROR_INVALID_PARAMETER = Win32Error.ERROR_INVALID_PARAMETER;

		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
		public class WIN32_FIND_DATA
		{
			public int dwFileAttributes;
			public long ftCreationTime;
			public long ftLastAccessTime;
			public long ftLastWriteTime;
			public int nFileSizeHigh;
			public int nFileSizeLow;
			public int dwReserved0;
			public int dwReserved1;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
			public string cFileName;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 14)]
			public string cAlternateFileName;
		}

		[DllImport("kernel32", CharSet = CharSet.Unicode, SetLastError = true)]
		public static extern IntPtr FindFirstFile(string fileName, [In, Out] WIN32_FIND_DATA data);

		[DllImport("kernel32", CharSet = CharSet.Unicode, SetLastError = true)]
		public static extern bool FindNextFile(IntPtr findFile, [In, Out] WIN32_FIND_DATA data);

		[DllImport("kernel32", SetLastError = true)]
		public static extern bool FindClose(IntPtr findFile);

		[DllImport("kernel32", CharSet = CharSet.Unicode, SetLastError = true)]
		public static extern int GetFileAttributes(string fileName);

		[DllImport("kernel32", CharSet = CharSet.Unicode, SetLastError = true)]
		public static extern bool SetFileAttributes(string fileName, int attributes);

		[DllImport("kernel32", CharSet = CharSet.Unicode, SetLastError = true)]
		public static extern bool MoveFile(string existingFileName, string newFileName);

		[DllImport("kernel32", CharSet = CharSet.Unicode, SetLastError = true)]
		public static extern bool CopyFile(string existingFileName, string newFileName, bool failIfExists);

		[DllImport("kernel32", CharSet = CharSet.Unicode, SetLastError = true)]
		public static extern bool DeleteFile(string fileName);

		[DllImport("kernel32", CharSet = CharSet.Unicode, SetLastError = true)]
		public static extern bool CreateDirectory(string pathName, int securityAttributes);

		[DllImport("kernel32", CharSet = CharSet.Unicode, SetLastError = true)]
		public static extern bool RemoveDirectory(string pathName);

		[DllImport("kernel32", CharSet = CharSet.Unicode, SetLastError = true)]
		public static extern IntPtr CreateFile(string fileName, int desiredAccess, int shareMode, IntPtr securityAttributes, int creationDisposition, int flagsAndAttributes, IntPtr templateFile);

		/// <summary>
		/// Throws the .NET exception that goes with a Windows error code of a path.
		/// </summary>
		public static void WinIOError(int errorCode, string path)
		{
			switch (errorCode)
			{
				case Win32Error.ERROR_FILE_NOT_FOUND:
					throw new FileNotFoundException("Could not find file '" + path + "'.", path);
				case Win32Error.ERROR_PATH_NOT_FOUND:
					throw new DirectoryNotFoundException("Could not find a part of the path '" + path + "'.");
				case Win32Error.ERROR_ACCESS_DENIED:
					throw new UnauthorizedAccessException("Access to the path '" + path + "' is denied.");
				case Win32Error.ERROR_ALREADY_EXISTS:
					throw new IOException("Cannot create '" + path + "' because a file or directory with the same name already exists.");
				case Win32Error.ERROR_INVALID_PARAMETER:
					throw new IOException("The parameter is incorrect: '" + path + "'.");
				default:
					throw new IOException("Windows error " + errorCode + " on '" + path + "'.", Marshal.GetHRForLastWin32Error());
			}
		}

		/// <summary>
		/// Windows XP and later, and the Unix systems the product runs on under Mono.
		/// </summary>
		public static bool IsSupportedOS()
		{
			return Galvilix.Utility.OSVersion.IsSupportedOS();
		}
	}
}

namespace Galvilix.Interop
{
	/// <summary>
	/// Win32 error codes the long-path file code tests for (GetLastError values).
	/// </summary>
	public class Win32Error
	{
		public const int ERROR_SUCCESS = 0;
		public const int ERROR_FILE_NOT_FOUND = 2;
		public const int ERROR_PATH_NOT_FOUND = 3;
		public const int ERROR_ACCESS_DENIED = 5;
		public const int ERROR_INVALID_PARAMETER = 87;
		public const int ERROR_NO_MORE_FILES = 18;
		public const int ERROR_ALREADY_EXISTS = 183;
	}

	/// <summary>
	/// Win32 file attribute bits (WIN32_FIND_DATA.dwFileAttributes).
	/// </summary>
	public class FileAttributes
	{
		public const int Directory = 0x10;
	}
}

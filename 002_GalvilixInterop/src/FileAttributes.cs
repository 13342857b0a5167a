namespace Galvilix.Interop
{
	/// <summary>
	/// Win32 file attribute bits (WIN32_FIND_DATA.dwFileAttributes).
	/// </summary>
	public class FileAttributes
	{
		public const int Directory = 0x10;
	}
}

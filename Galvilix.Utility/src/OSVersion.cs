using System;

namespace Galvilix.Utility
{
	/// <summary>
	/// Which Windows the product runs on. The names differ between the callers; the aliases name
	/// the same versions.
	/// </summary>
	public class OSVersion
	{
		public enum OSType
		{
			Unknown,
			Windows95,
			Windows98,
			WindowsMe,
			Windows2000,
			WindowsXP,
			WindowsVista,
			Windows7,
			WindowsVer8,
			WindowsVer81,
			WindowsVer10,

			None = Unknown,
			Win95 = Windows95, Windows_95 = Windows95,
			Win98 = Windows98, Windows_98 = Windows98,
			WinME = WindowsMe, Windows_ME = WindowsMe,
			Win2000 = Windows2000, Windows_2000 = Windows2000,
			WinXP = WindowsXP, Windows_XP = WindowsXP,
			Vista = WindowsVista, WinVista = WindowsVista, Windows_Vista = WindowsVista,
		}

		public static OSType GetOSVersion()
		{
			OperatingSystem os = Environment.OSVersion;
			Version v = os.Version;
			if (os.Platform == PlatformID.Win32Windows)
			{
				if (v.Minor == 0)
					return OSType.Windows95;
				return v.Minor < 90 ? OSType.Windows98 : OSType.WindowsMe;
			}
			if (os.Platform != PlatformID.Win32NT)
				return OSType.Unknown;
			if (v.Major == 5)
				return v.Minor == 0 ? OSType.Windows2000 : OSType.WindowsXP;
			if (v.Major == 6)
			{
				switch (v.Minor)
				{
					case 0: return OSType.WindowsVista;
					case 1: return OSType.Windows7;
					case 2: return OSType.WindowsVer8;
					default: return OSType.WindowsVer81;
				}
			}
			return v.Major >= 10 ? OSType.WindowsVer10 : OSType.Unknown;
		}

		/// <summary>
		/// Windows XP and later, and the Unix systems the product runs on under Mono.
		/// </summary>
		public static bool IsSupportedOS()
		{
			OSType os = GetOSVersion();
			return os >= OSType.WindowsXP || Environment.OSVersion.Platform == PlatformID.Unix;
		}
	}
}

using System;
using System.Globalization;
using Microsoft.Win32;

namespace Galvilix.Utility
{
	/// <summary>
	/// Sizes as people read them ("1.5 MB") and back, and the names of file types.
	/// </summary>
	public class Formatter
	{
		public static readonly Formatter Instance = new Formatter();

		private static readonly string[] Units = { "bytes", "KB", "MB", "GB", "TB" };

		private Formatter()
		{
		}

		/// <summary>
		/// 0 to 1023 as bytes, then KB, MB, GB and TB with up to two decimals.
		/// </summary>
		public string BytesToKBMBGB(ulong bytes)
		{
			double size = bytes;
			int unit = 0;
			while (size >= 1024 && unit < Units.Length - 1)
			{
				size /= 1024;
				unit++;
			}
			return unit == 0 ? String.Format("{0} {1}", bytes, Units[0]) : String.Format("{0:0.##} {1}", size, Units[unit]);
		}

		/// <summary>
		/// Reads back what BytesToKBMBGB writes; text it does not know is 0.
		/// </summary>
		public ulong KBMBGBToBytes(string text)
		{
			string[] parts = text.Trim().Split(' ');
			double size;
			if (parts.Length != 2 || !double.TryParse(parts[0], NumberStyles.Float, CultureInfo.CurrentCulture, out size))
				return 0;
			int unit = Array.IndexOf(Units, parts[1]);
			return unit < 0 ? 0 : (ulong)(size * Math.Pow(1024, unit));
		}

		/// <summary>
		/// The description the registry keeps for a program id (HKCR\&lt;progid&gt;), or null.
		/// </summary>
		public string ProgramIdToFriendlyName(string progid)
		{
			if (String.IsNullOrEmpty(progid))
				return null;
			using (RegistryKey key = Registry.ClassesRoot.OpenSubKey(progid))
			{
				return key == null ? null : key.GetValue("") as string;
			}
		}
	}
}

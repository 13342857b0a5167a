using System;
using System.Drawing;
using System.IO;

namespace Galvilix.Interop
{
	/// <summary>
	/// The icon the system shows for a file.
	/// </summary>
	public class ExtractIcon
	{
		public enum IconSize
		{
			Large,
			Small,
		}

		/// <summary>
		/// The file's own or associated icon; the system's default icon for a file that is not there.
		/// </summary>
		public static Icon GetFileIcon(string path, IconSize size, bool linkOverlay)
		{
			Icon icon = File.Exists(path) ? Icon.ExtractAssociatedIcon(path) : null;
			return icon != null ? icon : SystemIcons.WinLogo;
		}

		public static Icon GetIcon(string path, bool large)
		{
			return GetFileIcon(path, large ? IconSize.Large : IconSize.Small, false);
		}
	}
}

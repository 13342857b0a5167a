using System;

namespace Galvilix.Utility
{
	/// <summary>
	/// Which kind of file an extension names, for reading its tags.
	/// </summary>
	public class TaggingDBExtensionHelper
	{
		/// <summary>
		/// extension is lower case with its dot, e.g. ".jpg".
		/// </summary>
		public static FileAppType GetFileType(string extension)
		{
			switch (extension)
			{
				case ".jpg":
				case ".jpeg":
				case ".tif":
				case ".tiff":
				case ".png":
					return FileAppType.IMAGE;
				case ".mp3":
					return FileAppType.MP3;
				case ".wma":
				case ".wmv":
					return FileAppType.WM;
				case ".doc":
				case ".xls":
				case ".ppt":
					return FileAppType.OFFICE;
				default:
					return FileAppType.UNAVAILABLE;
			}
		}
	}
}

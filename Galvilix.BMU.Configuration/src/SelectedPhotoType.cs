/*
 * Holds a file type string, empty by default, and a flag for whether file type selection is
 * enabled.
 */
namespace Galvilix.BMU.Configuration
{
	/// <summary>
	/// Summary description for SelectedPhotoType.
	/// </summary>
	public class SelectedPhotoType
	{
		public string FileType
		{
			get { return mFileType; }
			set { mFileType = value; }
		}

		public bool FileTypeEnabled
		{
			get { return mFileTypeEnabled; }
			set { mFileTypeEnabled = value; }
		}

		private string		mFileType = string.Empty;
		private bool		mFileTypeEnabled;
	}
}

/*
 * Holds two long totals, a download count and a download size, both zero by default; nothing links
 * the two values.
 */
namespace Galvilix.BMU.Configuration
{
	/// <summary>
	/// Summary description for SelectedPhotoDownload.
	/// </summary>
	public class SelectedPhotoDownload
	{
		private long mSelectedDownloadCount;
		private long mSelectedDownloadSize;

		public long SelectedDownloadCount
		{
			get { return mSelectedDownloadCount; }
			set { mSelectedDownloadCount = value; }
		}

		public long SelectedDownloadSize
		{
			get { return mSelectedDownloadSize; }
			set { mSelectedDownloadSize = value; }
		}
	}
}

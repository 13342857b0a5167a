using System.Collections;

namespace Galvilix.BMU.Configuration
{
	/// <summary>
	/// One item of a share feed as the older download filter (DownloadFilterDlg) sees it: a photo
	/// (FileType 7) or a video (VideoType 6).
	/// </summary>
	public class Picture
	{
		private ArrayList	mTags = new ArrayList();
		private double		mRating;
		private string		mThumbUrl = string.Empty;
		private int			mFileType;
		private int			mVideoType;
		private long		mSize;
		private bool		mLessThan100MB;

		public ArrayList Tag
		{
			get { return mTags; }
		}

		public double Rating
		{
			get { return mRating; }
			set { mRating = value; }
		}

		public string Thumbnail
		{
			get { return mThumbUrl; }
			set { mThumbUrl = value; }
		}

		public int FileType
		{
			get { return mFileType; }
			set { mFileType = value; }
		}

		public int VideoType
		{
			get { return mVideoType; }
			set { mVideoType = value; }
		}

		public long Size
		{
			get { return mSize; }
			set { mSize = value; }
		}

		public bool LessThan100MB
		{
			get { return mLessThan100MB; }
			set { mLessThan100MB = value; }
		}

		public void AddTag(string t)
		{
			mTags.Add(t);
		}
	}
}

using System.Collections;

namespace Galvilix.BMU.Configuration
{
	/// <summary>
	/// The choices of the older download filter (DownloadFilterDlg), kept under the keys Tags,
	/// StarRating, FileSize, FileExtension and FilterLogic. Each pairs a value with its Enable flag.
	/// </summary>
	public class SelectedTags
	{
		private ArrayList	mSelectedTag = new ArrayList();
		private bool		mTagEnabled;

		public ArrayList SelectedTag
		{
			get { return mSelectedTag; }
		}

		public bool TagEnabled
		{
			get { return mTagEnabled; }
			set { mTagEnabled = value; }
		}

		public void AddTag(string t)
		{
			mSelectedTag.Add(t);
		}
	}

	public class SelectedRating
	{
		private double	mRating;
		private bool	mRatingEnable;

		public double Rating
		{
			get { return mRating; }
			set { mRating = value; }
		}

		public bool RatingEnable
		{
			get { return mRatingEnable; }
			set { mRatingEnable = value; }
		}
	}

	public class SelectedSize
	{
		private int		mSize;
		private bool	mSizeEnable;

		public int Size
		{
			get { return mSize; }
			set { mSize = value; }
		}

		public bool SizeEnable
		{
			get { return mSizeEnable; }
			set { mSizeEnable = value; }
		}
	}

	public class SelectedFileType
	{
		private string	mFileType = string.Empty;
		private bool	mFileTypeEnable;

		public string FileType
		{
			get { return mFileType; }
			set { mFileType = value; }
		}

		public bool FileTypeEnable
		{
			get { return mFileTypeEnable; }
			set { mFileTypeEnable = value; }
		}
	}

	public class SelectedLogic
	{
		private string	mLogicType = string.Empty;
		private bool	mLogicEnabled;

		public string LogicType
		{
			get { return mLogicType; }
			set { mLogicType = value; }
		}

		public bool LogicEnabled
		{
			get { return mLogicEnabled; }
			set { mLogicEnabled = value; }
		}
	}
}

/*
 * Holds the attributes of one photo: tags, rating, thumbnail string, numeric file type, size, age
 * and count. Tag returns the live list itself, so AddTag and any caller changing Tag edit the same
 * collection; duplicate tags are kept.
 */
using System.Collections;

namespace Galvilix.BMU.Configuration
{
	/// <summary>
	/// Summary description for Photo.
	/// </summary>
	public class Photo
	{
		private ArrayList	mTags = new ArrayList();
		private double		mRating;
		private string		mThumbUrl = string.Empty;
		private int			mFileType;
		private long		mSize;
		private int			mPhotoAge;
		private int			mPhotoCount;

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

		public long Size
		{
			get { return mSize; }
			set { mSize = value; }
		}

		public int PhotoAge
		{
			get { return mPhotoAge; }
			set { mPhotoAge = value; }
		}

		public int PhotoCount
		{
			get { return mPhotoCount; }
			set { mPhotoCount = value; }
		}

		public void AddTag(string t)
		{
			mTags.Add(t);
		}
	}
}

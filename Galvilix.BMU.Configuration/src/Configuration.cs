/*
 * Plain data holders describing video selection criteria and a video record, with no logic beyond
 * storing values and appending tags. Most criterion types pair one value with an enabled flag, so
 * a value can be set and kept while its criterion is switched off; SelectedVideoDownload instead
 * pairs a count with a size and has no flag. Video carries the matching fields (rating, type,
 * size, count, age, tags). Two EventArgs subclasses carry an untyped list.
 */
using System;
using System.Windows.Forms;
using System.Resources;
using System.Drawing;

using Microsoft.Win32;

using DevComponents.DotNetBar;

namespace Galvilix.BMU.Configuration
{
    /// <summary>
    /// The only payload is an untyped ArrayList created empty for each instance; as a public field
    /// it can be replaced, including with null.
    /// </summary>
    public class DayCountEventArgs : EventArgs
    {
        public System.Collections.ArrayList count = new System.Collections.ArrayList();
    }

    /// <summary>
    /// Same shape as DayCountEventArgs, so the two carry identical data and differ only in type.
    /// </summary>
    public class PhotoCountEventArgs : EventArgs
    {
        public System.Collections.ArrayList count = new System.Collections.ArrayList();
    }

    public class SelectedVideoRating
    {
        /// <summary>
        /// Both fields start as 0 and false, so a new instance describes a disabled criterion.
        /// </summary>
        private double mVideoRating = 0;
        private bool mVideoRatingEnabled = false;

        public bool VideoRatingEnabled
        {
            get { return mVideoRatingEnabled; }
            set { mVideoRatingEnabled = value; }
        }
        public double Rating
        {
            get { return mVideoRating; }
            set { mVideoRating = value; }
        }
    }

    public class SelectedVideoDownload
    {
        private long mSelectedDownloadCount = 0;
        private long mSelectedDownloadSize = 0;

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

    public class SelectedVideoType
    {
        /// <summary>
        /// Starts as an empty string rather than null, so reading FileType on a fresh instance
        /// never yields null unless a caller assigns it.
        /// </summary>
        private string mFileType = string.Empty;
        private bool mFileTypeEnabled = false;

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
    }

    public class SelectedVideoCount
    {
        /// <summary>
        /// No initializer here; as an int field it still starts at 0.
        /// </summary>
        private int mVideoCount;
        private bool mVideoCountEnabled = false;

        public bool VideoCountEnabled
        {
            get { return mVideoCountEnabled; }
            set { mVideoCountEnabled = value; }
        }
        public int VideoCount
        {
            get { return mVideoCount; }
            set { mVideoCount = value; }
        }
    }

    public class SelectedVideoAge
    {
        private int mVideoAge;
        private bool mVideoAgeEnabled = false;

        public bool VideoAgeEnabled
        {
            get { return mVideoAgeEnabled; }
            set { mVideoAgeEnabled = value; }
        }
        public int VideoAge
        {
            get { return mVideoAge; }
            set { mVideoAge = value; }
        }
    }

    public class SelectedVideoLogic
    {
        /// <summary>
        /// Like FileType, starts as an empty string; any string, including null, can be assigned.
        /// </summary>
        private string mLogicType = string.Empty;
        private bool mLogicEnabled = false;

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

    /// <summary>
    /// Both fields rely on the defaults 0 and false. Size is an int here while Video.Size is a
    /// long, so a criterion can't hold values above int.MaxValue.
    /// </summary>
    public class SelectedVideoSize
    {
        private int mSize;
        private bool mSizeEnabled;

        public int Size
        {
            get { return mSize; }
            set { mSize = value; }
        }
        public bool SizeEnabled
        {
            get { return mSizeEnabled; }
            set { mSizeEnabled = value; }
        }
    }

    public class SelectedVideoTags
    {
        /// <summary>
        /// Read-only property over the same list AddTag fills; callers get the live list and can
        /// change it directly.
        /// </summary>
        public System.Collections.ArrayList SelectedVideoTag
        {
            get { return mSelectedVideoTag; }
        }

        private System.Collections.ArrayList mSelectedVideoTag = new System.Collections.ArrayList();
        private bool mVideoTagsEnabled = false;

        public bool VideoTagsEnabled
        {
            get { return mVideoTagsEnabled; }
            set { mVideoTagsEnabled = value; }
        }

        /// <summary>
        /// Appends without checks, so duplicates and null are stored as given.
        /// </summary>
        public void AddTag(string t)
        {
            mSelectedVideoTag.Add(t);
        }
    }

    public class Video
    {
        /// <summary>
        /// Every numeric field starts at 0 and the thumbnail as an empty string, so a new Video has
        /// no tags and zero values.
        /// </summary>
        private double mRating = 0;

        private string mThumbUrl = string.Empty;

        private int mVideoCount = 0;

        private int mVideoType = 0;

        private long mSize = 0;

        private int mVideoAge = 0;

        /// <summary>
        /// Returns the list AddTag appends to, not a copy; the reference itself can't be replaced.
        /// </summary>
        public System.Collections.ArrayList Tag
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
        public int VideoCount
        {
            get { return mVideoCount; }
            set { mVideoCount = value; }
        }
        public int VideoAge
        {
            get { return mVideoAge; }
            set { mVideoAge = value; }
        }

        private System.Collections.ArrayList mTags = new System.Collections.ArrayList();

        /// <summary>
        /// No deduplication or null check; each call adds one entry in call order.
        /// </summary>
        public void AddTag(string t)
        {
            mTags.Add(t);
        }
    }
}

using System;

namespace Galvilix.Utility
{
    /// <summary>
    /// This class defines share feed object.
    /// </summary>
    public class ShareFeed : IExtendedPanelKey
    {
        private int mFeedId = -1;
        private string mShareOwner = string.Empty;
        private string mShareName = string.Empty;
        private string mFeedUser = string.Empty;
        /// <summary>
        /// -1 means no event code has been set.
        /// </summary>
        private int mEventCode = -1;
        private string mEventData = string.Empty;
        private string mTargetLink = string.Empty;
        private string mTarget = string.Empty;
        private string mNewsText = string.Empty;
        private string mThumbUrl = string.Empty;
        private long mTimeStamp;
        private int _mIsProcessed;
        private int mDegree;

        /// <summary>
        /// Returns the first double-quoted segment of the news text. For example, 'Bob said "nice"
        /// today' gives "nice". With only one quote, it returns the text after that quote.
        /// </summary>
        public string CommentText
        {
            get
            {
                string commentText = string.Empty;

                if(mNewsText.IndexOf('\"') != -1)
                    commentText = mNewsText.Split('\"')[1];
                else
                    commentText = mNewsText;

                return commentText;
            }
        }
        /// <summary>
        /// Get or set the feed id
        /// </summary>
        public int FeedId
        {
            get { return mFeedId; }
            set { mFeedId = value; }
        }

        /// <summary>
        /// Get or sets the share owner
        /// </summary>
        public string ShareOwner
        {
            get { return mShareOwner; }
            set { mShareOwner = value; }
        }

        /// <summary>
        /// Get or set shar name
        /// </summary>
        public string ShareName
        {
            get { return mShareName; }
            set { mShareName = value; }
        }

        /// <summary>
        /// Get or set feed user name.
        /// </summary>
        public string FeedUser
        {
            get { return mFeedUser; }
            set { mFeedUser = value; }
        }

        /// <summary>
        /// Get or set the Event code.
        /// </summary>
        public int EventCode
        {
            get { return mEventCode; }
            set { mEventCode = value; }
        }

        /// <summary>
        /// Get or set the event data.
        /// </summary>
        public string EventData
        {
            get { return mEventData; }
            set { mEventData = value; }
        }

        /// <summary>
        /// Get or set the file/folder name
        /// </summary>
        public string Target
        {
            get { return mTarget; }
            set { mTarget = value; }
        }

        /// <summary>
        /// Get or set the news text.
        /// </summary>
        public string NewsText
        {
            get { return mNewsText; }
            set { mNewsText = value; }
        }

        /// <summary>
        /// Get or set the link of the target on the server.
        /// </summary>
        public string TargetLink
        {
            get { return mTargetLink; }
            set { mTargetLink = value; }
        }

        /// <summary>
        /// Get or set the thumb snail url
        /// </summary>
        public string ThumbUrl
        {
            get { return mThumbUrl; }
            set { mThumbUrl = value; }
        }

        public long TimeStamp
        {
            get { return mTimeStamp; }
            set { mTimeStamp = value; }
        }

        /// <summary>
        /// Get or set IsProcessed flag.
        /// </summary>
        public int IsProcessed
        {
            get { return _mIsProcessed; }
            set { _mIsProcessed = value; }
        }

        /// <summary>
        /// Strips square brackets from the news text for display. For example, "[Bob] joined"
        /// becomes "Bob joined".
        /// </summary>
        public override string ToString()
        {
            string ret = string.Empty;
            if (mNewsText != null)
            {
                ret = mNewsText.Replace("[", "");
                ret = ret.Replace("]", "");
            }
            return ret;
        }


        /// <summary>
        /// Copies the shared fields over. FeedId, IsProcessed, TargetLink, Target, Degree and
        /// OwnerEmail are not carried, so the new object keeps its default FeedId of -1.
        /// </summary>
        public ShareUserNews GetShareUserNewsObject()
        {
            ShareUserNews newsObj = new ShareUserNews();

            newsObj.EventCode = this.EventCode;
            newsObj.EventData = this.EventData;
            newsObj.NewsText = this.NewsText;
            newsObj.PicURL = this.ThumbUrl;
            newsObj.ShareName = this.ShareName;
            newsObj.ShareOwner = this.ShareOwner;
            newsObj.TimeStamp = this.TimeStamp;
            newsObj.UserName = this.FeedUser;

            return newsObj;
        }
         

        public int Degree
        {
            get { return mDegree; }
            set { mDegree = value; }
        }
    }
}

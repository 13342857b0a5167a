namespace Galvilix.Utility
{
    /// <summary>
    /// This class defines share user news object
    /// </summary>
    public class ShareUserNews
    {
        /// <summary>
        /// -1 means not yet assigned an id.
        /// </summary>
        private int _mFeedId = -1;
        private string _mShareOwner = string.Empty;
        private string _mShareName = string.Empty;
        private string _mUserName = string.Empty;
        private int _mEventCode;
        private string _mEventData = string.Empty;
        private string _mNewsText = string.Empty;
        private long _mTimeStamp;
        private string _mPicURL = string.Empty;
        private string _mOwnerEmail = string.Empty;
        private int _mIsProcessed;

        /// <summary>
        /// Get or set Feed Id.
        /// </summary>
        public int FeedId
        {
            get { return _mFeedId; }
            set { _mFeedId = value; }
        }

        /// <summary>
        /// Get or set Share Owner.
        /// </summary>
        public string ShareOwner
        {
            get { return _mShareOwner; }
            set { _mShareOwner = value; }
        }

        /// <summary>
        /// Get or set Share Name.
        /// </summary>
        public string ShareName
        {
            get { return _mShareName; }
            set { _mShareName = value; }
        }

        /// <summary>
        /// Get or set User Name.
        /// </summary>
        public string UserName
        {
            get { return _mUserName; }
            set { _mUserName = value; }
        }

        /// <summary>
        /// Get or set Event Code.
        /// </summary>
        public int EventCode
        {
            get { return _mEventCode; }
            set { _mEventCode = value; }
        }

        /// <summary>
        /// Get or set Event Data.
        /// </summary>
        public string EventData
        {
            get { return _mEventData; }
            set { _mEventData = value; }
        }

        /// <summary>
        /// Get or set News Text.
        /// </summary>
        public string NewsText
        {
            get { return _mNewsText; }
            set { _mNewsText = value; }
        }

        /// <summary>
        /// Get or set Time Stamp.
        /// </summary>
        public long TimeStamp
        {
            get { return _mTimeStamp; }
            set { _mTimeStamp = value; }
        }

        /// <summary>
        /// Get or set Pic URL.
        /// </summary>
        public string PicURL
        {
            get { return _mPicURL; }
            set { _mPicURL = value; }
        }

        /// <summary>
        /// Get or set Owner Email.
        /// </summary>
        public string OwnerEmail
        {
            get { return _mOwnerEmail; }
            set { _mOwnerEmail = value; }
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
        /// Compares content fields only, leaving out FeedId, IsProcessed and OwnerEmail, so the
        /// same news stored under different ids compares equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            bool isEqual = false;
            if (obj is ShareUserNews)
            {
                ShareUserNews temp = (ShareUserNews)obj;
                if (ShareOwner == temp.ShareOwner && ShareName == temp.ShareName && UserName == temp.UserName
                    && EventCode == temp.EventCode && EventData == temp.EventData && NewsText == temp.NewsText
                    && TimeStamp == temp.TimeStamp && PicURL == temp.PicURL)
                {
                    isEqual = true;
                }
            }
            return isEqual;
        }

        /// <summary>
        /// Hashes only the content fields that Equals compares, so two items that compare equal
        /// hash alike, which matters for hash-based sets and dictionary keys.
        /// </summary>
        public override int GetHashCode()
        {
            // Guard against being null
            if (_mShareOwner == null)
                _mShareOwner = string.Empty;
            // Nulls are written back as empty strings, so this getter changes the object's state.
            if (_mShareName == null)
                _mShareName = string.Empty;
            if (_mUserName == null)
                _mUserName = string.Empty;
            if (_mEventData == null)
                _mEventData = string.Empty;
            if (_mNewsText == null)
                _mNewsText = string.Empty;
            if (_mPicURL == null)
                _mPicURL = string.Empty;
            if (_mOwnerEmail == null)
                _mOwnerEmail = string.Empty;

            return _mShareOwner.GetHashCode() ^ _mShareName.GetHashCode() ^ _mUserName.GetHashCode()
                ^ _mEventCode.GetHashCode() ^ _mEventData.GetHashCode() ^ _mNewsText.GetHashCode() ^ _mTimeStamp.GetHashCode() ^ _mPicURL.GetHashCode();
       }
    }
}

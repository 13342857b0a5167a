namespace Galvilix.Utility
{
    /// <summary>
    /// One account-level news item, such as a name, email or plan change.
    /// </summary>
    public class ShareAccountNews
    {
        /// <summary>
        /// -1 means not yet assigned an id.
        /// </summary>
        private int _mFeedId = -1;
        private string _mUserName = string.Empty;
        private int _mEventCode;
        private string _mEventData = string.Empty;
        private string _mNewsText = string.Empty;
        private long _mTimeStamp;
        private string _mFirstName = string.Empty;
        private string _mLastName = string.Empty;
        private string _mPlanName = string.Empty;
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
        /// Get or set First Name.
        /// </summary>
        public string FirstName
        {
            get { return _mFirstName; }
            set { _mFirstName = value; }
        }

        /// <summary>
        /// Get or set Last Name.
        /// </summary>
        public string LastName
        {
            get { return _mLastName; }
            set { _mLastName = value; }
        }

        /// <summary>
        /// Get or set Plan Name.
        /// </summary>
        public string PlanName
        {
            get { return _mPlanName; }
            set { _mPlanName = value; }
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
        /// Leaves out FeedId and IsProcessed, so the same event stored twice under different ids
        /// compares equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            bool isEqual = false;
            if (obj is ShareAccountNews)
            {
                ShareAccountNews temp = (ShareAccountNews)obj;
                if (UserName == temp.UserName && EventCode == temp.EventCode && EventData == temp.EventData
                    && NewsText == temp.NewsText && TimeStamp == temp.TimeStamp && FirstName == temp.FirstName
                    && LastName == temp.LastName && PlanName == temp.PlanName)
                {
                    isEqual = true;
                }
            }
            return isEqual;
        }

        /// <summary>
        /// Leaves out FeedId and IsProcessed, matching Equals.
        /// The null guards below also write empty strings back into the fields.
        /// </summary>
        public override int GetHashCode()
        {

            // Guard against being null
            if (_mUserName == null)
                _mUserName = string.Empty;
            if (_mEventData == null)
                _mEventData = string.Empty;
            if (_mNewsText == null)
                _mNewsText = string.Empty;
            if (_mFirstName == null)
                _mFirstName = string.Empty;
            if (_mLastName == null)
                _mLastName = string.Empty;
            if (_mPlanName == null)
                _mPlanName = string.Empty;

            return _mUserName.GetHashCode() ^ _mEventCode.GetHashCode() ^ _mEventData.GetHashCode()
                ^ _mNewsText.GetHashCode() ^ _mTimeStamp.GetHashCode() ^ _mFirstName.GetHashCode() ^ _mLastName.GetHashCode()
                ^ _mPlanName.GetHashCode();

        }
    }
}

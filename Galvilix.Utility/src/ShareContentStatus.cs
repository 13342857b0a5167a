namespace Galvilix.Utility
{
    /// <summary>
    /// Data holder filled by ShareContentStatusParser. Fields stay null when the feed lacks them.
    /// </summary>
    public class ShareContentStatus
    {
        private string _mShareOwner;
        private string _mShareName;
        private string _mRssFeed;
        /// <summary>
        /// Value parsed as is from the feed "timestamp" param, left 0 when absent or unparsable.
        /// </summary>
        private long _mTimeStamp;

        /// <summary>
        /// get and set Share Owner
        /// </summary>
        public string ShareOwner
        {
            get { return _mShareOwner; }
            set { _mShareOwner = value; }
        }

        /// <summary>
        /// get and set Share Name
        /// </summary>
        public string ShareName
        {
            get { return _mShareName; }
            set { _mShareName = value; }
        }

        /// <summary>
        /// get and set RSS Feed Text
        /// </summary>
        public string RssFeed
        {
            get { return _mRssFeed; }
            set { _mRssFeed = value; }
        }

        /// <summary>
        /// get and set Time Stamp
        /// </summary>
        public long TimeStamp
        {
            get { return _mTimeStamp; }
            set { _mTimeStamp = value; }
        }
    }
}

namespace Galvilix.Utility
{
    /// <summary>
    /// This class defines share news events
    /// </summary>
    public class EventCode
    {
        //Share News Events
        /// <summary>
        /// Defines share creation event.
        /// </summary>
        public const int MSG_SHARE_NEWS_CREATE = 301;
        /// <summary>
        /// Defines share deletion event.
        /// </summary>
        public const int MSG_SHARE_NEWS_DELETE = 302;
        /// <summary>
        /// Defines share modify members event.
        /// </summary>
        public const int MSG_SHARE_NEWS_MODIFY_MEMBERS = 311;
        /// <summary>
        /// Defines share modify details event.
        /// </summary>
        public const int MSG_SHARE_NEWS_MODIFY_DETAILS = 312;
        /// <summary>
        /// Defines share join event.
        /// </summary>
        public const int MSG_SHARE_NEWS_JOIN = 331;
        /// <summary>
        /// Defines share un-join event.
        /// </summary>
        public const int MSG_SHARE_NEWS_UNJOIN = 332;
        /// <summary>
        /// Defines share comment event.
        /// </summary>
        public const int MSG_SHARE_NEWS_COMMENT = 341;
        /// <summary>
        /// Defines share file tag event.
        /// </summary>
        public const int MSG_SHARE_NEWS_TAG = 342;
        /// <summary>
        /// Defines share file rate event.
        /// </summary>
        public const int MSG_SHARE_NEWS_RATE = 343;
        /// <summary>
        /// Defines share file upload event.
        /// </summary>
        public const int MSG_SHARE_NEWS_UPLOAD = 351;
        /// <summary>
        /// Defines Share Image Upload
        /// </summary>
        public const int MSG_SHARE_NEWS_UPLOAD_IMAGE = 352;
        /// <summary>
        /// Defines Share Video Upload
        /// </summary>
        public const int MSG_SHARE_NEWS_UPLOAD_VIDEO = 353;

        //User News Events
        /// <summary>
        /// Defines user news delete all shares event.
        /// </summary>
        public const int MSG_USER_NEWS_DELETE_ALL_SHARES = 401;
        /// <summary>
        /// Defines user news invited to shares event.
        /// </summary>
        public const int MSG_USER_NEWS_INVITED_TO_SHARE = 402;
        /// <summary>
        /// Defines user avatar changed event.
        /// </summary>
        public const int MSG_USER_NEWS_AVATAR_CHANGED = 403;

        //Account News
        /// <summary>
        /// Defines account name changed event.
        /// </summary>
        public const int MSG_ACCOUNT_NEWS_NAME_CHANGED = 501;

        /// <summary>
        /// Defines email added to account event.
        /// </summary>
        public const int MSG_ACCOUNT_NEWS_EMAIL_ADDED = 502;
        /// <summary>
        /// Defines email removed from account event.
        /// </summary>
        public const int MSG_ACCOUNT_NEWS_EMAIL_REMOVED = 503;
        /// <summary>
        /// Defines email disabled on account event.
        /// </summary>
        public const int MSG_ACCOUNT_NEWS_EMAIL_DISABLED = 504;
        /// <summary>
        /// Defines account plan changed event.
        /// </summary>
        public const int MSG_ACCOUNT_NEWS_PLAN_CHANGED = 505;
    }
}

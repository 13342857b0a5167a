namespace Galvilix.Utility
{
    /// <summary>
    /// Summary description for BackMeUpConfigInfo.
    /// </summary>
    public class BackMeUpConfigInfo
    {
        // xml file name
        public const string BackMeUpXML = @"config\BackMeUp.xml";

        /// <summary>
        /// XML section definitions
        /// </summary>
        public const string BackOffSection = "BackOff";
        /// <summary>
        /// Keys inside BackOffSection.
        /// </summary>
        public const string WaitIntervalSeconds = "WaitIntervalSeconds";
        public const string SystemIdleWaitMinutes = "SystemIdleWaitMinutes";

        public const string BehaviorSection = "Behavior";
        /// <summary>
        /// Keys after BehaviorSection are read from that section, up to the next section constant.
        /// </summary>
        public const string EnableNetSource = "EnableNetSource";

        //Enabled/Disabled Show User Apps In Quick Pick List
        public const string ShowUserAppsInQuickPickList = "ShowUserAppsInQuickPickList";

        //Enabled/Disabled sync backoff
        public const string EnableBackOff = "EnableBackOff";
        //Enabled/Disabled sync backoff on main window
        public const string BackOffOnMainUI = "BackOffOnMainUI";

        //Set to true forces a registration attempt when app runs, overrididng logic that checks for recent registration status
        public const string ForceRegister = "ForceRegister";


        //Various timing settings
        public const string ScanTagsTimerInMSecs = "ScanTagsTimerInMSecs";
        /// <summary>
        /// Timer keys ending in MSecs take milliseconds, and those ending in Mins take minutes.
        /// </summary>
        public const string TallyTimerInMSecs = "TallyTimerInMSecs";
        public const string ExpireTimerMSecs = "ExpireTimerMSecs";
        public const string ExpireReminderTimerMSecs = "ExpireReminderTimerMSecs";
        public const string DailySummaryTimerMSecs = "DailySummaryTimerMSecs";
        public const string MidSyncMarkVerifyTimerIntervalInMins = "MidSyncMarkVerifyTimerIntervalInMins";
        public const string MidFullSyncTimeIntervalInMins = "MidFullSyncTimeIntervalInMins"; //0 to disable


        //BackupController Section
        public const string BackupControllerSection = "BackupController";
        public const string SleepInterval = "SleepInterval"; //200 in millisecs


        //eSellerate Section Name
        public const string eSellerateSection = "eSellerate";

        /// <summary>
        /// Keys after eSellerateSection are read from that section, up to ProductInfoSection.
        /// </summary>
        public const string PubKey = "pubKey";

        //Used for Upgrade License file
        public const string SerialNumber = "SerialNumber";

        public const string PublisherID = "publisherId";
        public const string eSellerID = "eSellerId";
		
		//SKU is the product definition in the e-seller ecosystem
		public const string SKU = "eSellerSKU";

        public const string PreviewID = "previewId";
        public const string ErrorURL = "errorUrl";
        public const string OpeningTitle = "openingTitle";
        public const string OpeningText = "openingText";

        //Use TrackingID for HIPAA / non-network assessments for affiliate tracking
        public const string TrackingID = "trackingId";

        //Affiliate ID
        public const string AffiliateID = "affiliateId";

        //Promotion code: i.e. EP2006
		public const string CouponID = "couponId";

        //Used for Bill Me Later answer/rejection
        public const string ActivationID = "activationId";

        //Upgrade number - sku product which this eseller SKU upgraders
        public const string UpgradeNumber = "UpgradeNumber";

        //Product Info Section Name
        public const string ProductInfoSection = "ProductInfo";
        /// <summary>
        /// Keys inside ProductInfoSection.
        /// </summary>
        public const string ProductLevel = "ProductLevel";
        public const string ProductType = "ProductType";
        public const string OEM = "OEM";

        // Http Timeout Section Name
        public const string UpdateSection = "Update";
        /// <summary>
        /// Keys inside UpdateSection.
        /// </summary>
        public const string BuildType = "BuildType";     // "standard" or "peerweb"
        public const string Parameter = "Parameter";     // Parameter such as debug logging for the server request

        // Metrics Update Section: collects metrics and send to the report server
        public const string MetricUpdateSection = "MetricUpdate";

        // User unique Identifier For Metrics
        public const string UserSection = "User";
        public const string AnonymousId = "AnonymousId";

        //Worker Thread Web Commands
        public const string RegisterSection = "Register";
        public const string ValidateSection = "Validate";

        // Auto Share Settings section
        public const string AutoShareSettingsSection = "AutoShareSettings";
        /// <summary>
        /// Keys inside AutoShareSettingsSection.
        /// </summary>
        public const string ServerUrl = "ServerUrl";
        public const string RssFeedPollingInterval = "RssFeedPollingInterval";
        public const string WebClientTimeout = "WebClientTimeout";
        public const string HttpProtocol = "HttpProtocol";
        public const string ForumUrl = "ForumUrl";
        
		// Send Setting section
        public const string SendSettingsSection = "SendSettings";
        /// <summary>
        /// Keys inside SendSettingsSection. Their units are set by the readers of the file.
        /// </summary>
        public const string SliceSize = "SliceSize";
        public const string EnableSlicing = "EnableSlicing";
        public const string EnableCondensing = "EnableCondensing";
        public const string SlicingThreshold = "SlicingThreshold";
        public const string MaxSliceCount = "MaxSliceCount";
        public const string ReleaseNotesUrl = "ReleaseNotesUrl";
        public const string MaxFolderSize = "MaxFolderSize";
        public const string PollingInterval = "PollingInterval";

		public const string TutorialVideoSection = "TutorialVideo";
		/// <summary>
		/// Keys inside TutorialVideoSection.
		/// </summary>
		public const string TutorialSelectSendUrl = "SelectSendUrl";
		public const string TutorialDragDropUrl = "DragDropUrl";
		public const string TutorialCreateAliaseUrl = "CreateAliaseUrl";

		public const string LogPlanInformation = "LogPlanInformation";

        public const string URL = "URL";

       
       
       

    }
}

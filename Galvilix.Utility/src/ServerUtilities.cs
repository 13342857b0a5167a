/*
 * Fetches client settings from a configured server and keeps the two account-prompt values it
 * returns for later reads. One shared instance holds a single web client, and GetSettings
 * serializes requests on a private lock so the client is never used by two calls at once. After a
 * successful download the stored values are cleared and then filled only with non-empty values
 * from the parsed reply. A failed request leaves the previous values in place and returns false.
 */
using System;
using System.Collections.Specialized;
using System.Text;


namespace Galvilix.Utility
{
    //*****************************************************************************
    //*****************************************************************************
    public class ServerUtilities
    {
        /// <summary>
        /// Created when the type is first used; the private constructor allows no other instances.
        /// </summary>
        public static readonly ServerUtilities Instance = new ServerUtilities();

        #region Data

        private string mSettingsUrl = String.Empty;
        private string mShowAccountCreation = String.Empty;
        private string mShowAccountPromptForFreeTrialsOnly = String.Empty;
        private WebClientNoKeepAlive mWebClient = null;

        /// <summary>
        /// Guards both the shared web client and the two stored setting strings.
        /// </summary>
        private object mSyncRoot = new object();


        #endregion


        #region Properties

        public string ShowAccountCreation
        {
            get { return mShowAccountCreation; }
        }

        public string ShowAccountPromptForFreeTrialsOnly
        {
            get { return mShowAccountPromptForFreeTrialsOnly; }
        }

        #endregion

        #region Constructor

		private ServerUtilities()
        {
            // The endpoint is read once from the BackMeUpXML configuration file, with the literal
            // used when the setting is missing, so changing it needs a new process.
            mSettingsUrl = ConfigManager.Instance.GetSettingStr(ConfigManager.ConfigFile.BackMeUpXML, "ServerSettingsRetrievalInformation", "URL", "http://api.backupvendor.example/ClientSettings.php");
            mWebClient = new WebClientNoKeepAlive();
        }

        #endregion


        #region Public Methods

        public bool GetSettings(string buildType, string esellerId, string product)
        {
            bool bRetVal = false;

            string retVal = String.Empty;

            // WebClient does not support concurrent requests, so calls from different threads wait
            // here one after another.
            lock (mSyncRoot)
            {
                try
                {
                    string urlString = mSettingsUrl;

                    NameValueCollection aParams = new NameValueCollection();

                    aParams.Add("buildtype", buildType);
                    aParams.Add("esellerid", esellerId);
                    aParams.Add("product", product);
                    aParams.Add("productleveltype", RuleConfigInfo.GetProductTypeDesc());

                    // The parameters go out as a query string on the GET request made by
                    // DownloadData.
                    mWebClient.QueryString = aParams;

                    byte[] responseArray = mWebClient.DownloadData(urlString);

                    retVal = Encoding.UTF8.GetString(responseArray);

                    // Values are cleared only after a reply arrives, so an empty reply or a reply
                    // without these fields leaves both empty rather than stale.
                    mShowAccountCreation = String.Empty;
                    mShowAccountPromptForFreeTrialsOnly = String.Empty;

                    if (!String.IsNullOrEmpty(retVal))
                    {
                        ResponseParser parser = new ResponseParser(retVal);

                        if (parser != null)
                        {
                            if (!String.IsNullOrEmpty(parser.GetShowAccountCreation()))
                                mShowAccountCreation = parser.GetShowAccountCreation();

                            if (!String.IsNullOrEmpty(parser.GetShowAccountPromptForFreeTrialsOnly()))
                                mShowAccountPromptForFreeTrialsOnly = parser.GetShowAccountPromptForFreeTrialsOnly();
                        }
                    }

                    // True means a reply was received; it says nothing about whether the reply
                    // contained any settings.
                    bRetVal = true;
                }
                catch (Exception e)
                {
                    // Network or parsing errors are logged and reported as false, and the stored
                    // values keep whatever they held before.
                    DBG.WARNING("### ServerUtilities::GetSettings() - " + e.ToString());
                    bRetVal = false;
                }
            }
            return bRetVal;
        }

        #endregion
    }
}

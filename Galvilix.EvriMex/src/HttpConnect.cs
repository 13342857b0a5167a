/*
 * Builds every REST endpoint address from one server base URL and runs the client's HTTP traffic
 * over a single shared WebClientNoKeepAlive. Methods here register the client with the server, run
 * the OAuth request-token and access-token exchanges, and verify user logins, each returning the
 * decoded reply or a success flag. They record failures in LastException instead of throwing.
 * Asynchronous transfers report back through the wired event handlers, which update progress
 * delegates and set completion flags such as mDeleted and mDownloaded for other code to poll.
 * Every request method clears the shared client's headers and query string first, so one call's
 * settings never leak into the next.
 */
using System;
using System.Collections.Specialized;
using System.Text;
using System.Net;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Management;
using System.Web;
using Galvilix.Utility;
using Galvilix.Interop;
using System.ComponentModel;
using System.Threading;

namespace Galvilix.EvriMex
{
    public partial class HttpConnect : IDisposable
    {
        /// <summary>
        /// Guards Dispose so the unsubscribe-and-release work runs at most once.
        /// </summary>
        private bool IsDisposed = false;

        /// <summary>
        /// One web client is shared by every request and transfer, so headers, query strings and
        /// event handlers set for one call stay on it until the next call resets them.
        /// </summary>
        private WebClientNoKeepAlive mWebClient = null;
        /// <summary>
        /// Endpoint addresses, all filled in by the constructor from the server base URL.
        /// </summary>
        private string mUploadUrl = string.Empty;
        private string mCreateUrl = string.Empty;
        private string mServerUrl = string.Empty;
        private string mSendConfirmation = string.Empty;
        private string mDeleteFileUrl = string.Empty;
        private string mDeleteShareUrl = string.Empty;
        private string mClientUrl = string.Empty;
        private string mUserUrl = string.Empty;
        private string mGetContactUrl = string.Empty;
        private string mGetReservedWordsUrl = string.Empty;
        private string mListUrl = string.Empty;
        private string mSummarizeShareUrl = string.Empty;
        private string mGetSummaryUrl = string.Empty;
        private string mSubscriptionUrl = string.Empty;
        private string mRequestTokenUrl = string.Empty;
        private string mAuthorizeUrl = string.Empty;
        private string mAccesTokenUrl = string.Empty;
        private string mLoginUrl = string.Empty;
        private string mConfigUrl = string.Empty;
        private string mFaceBookLoginUrl = string.Empty;
        private string mFaceBookLoggedInUrl = string.Empty;
        private string mFaceBookAlbumsUrl = string.Empty;
        private string mFaceBookFriendsUrl = string.Empty;
        private string mFaceBookAlbumId = string.Empty;
        private string mFileMetaDataUrl = string.Empty;
        private string mMarketingInfoUrl = string.Empty;
        private string mServerStatusPollUrl = string.Empty;
        private string mNewsTopicsUrl = string.Empty;
        private string mAccountInfoUrl = string.Empty;
        private string mMembersUrl = string.Empty;
        private string mListMyShareUrl = string.Empty;
        private string mSpringboardUrl = string.Empty;
        private string mPrintUrl = string.Empty;
        private string mShareDefaultValuesUrl = string.Empty;
        private string mUserEmailUpdateUrl = string.Empty;
        private string mDeleteMyFilesUrl = string.Empty;
        private string mDeclineInvitationUrl = string.Empty;
        private string mDontJoinUrl = string.Empty;
        private string mFileDigestUrl = string.Empty;
        private string mShareDigestUrl = string.Empty;
        private string mCommentUrl = string.Empty;
        private string mTagsUrl = string.Empty;
        private string mRatingUrl = string.Empty;
        private string mInviteUsersUrl = string.Empty;
        private string mInvitationInfoUrl = string.Empty;
        private string mUserAvailableUrl = string.Empty;

        private string mEmail = string.Empty;
        /// <summary>
        /// Holds the result text, or the error text, of the last completed asynchronous
        /// upload-string operation, as written by DeleteFileCallback.
        /// </summary>
        private string mLastResponse = string.Empty;
        private string mAvatarUrl = string.Empty;
        /// <summary>
        /// Completion flags; the delete and download callbacks set theirs to true whether the
        /// operation succeeded or failed.
        /// </summary>
        private bool mUploadInProgress = false;
        private bool mDeleted = false;
        private bool mDownloaded = false;

        // e-send url
        private string mWapiServerUrl = string.Empty;
        /// <summary>
        /// The send endpoints below are built from the separate versioned base in mWapiServerUrl,
        /// with one exception noted in the constructor.
        /// </summary>
        private string mCreatePackageUrl = string.Empty;
        private string mDeletePackageUrl = string.Empty;
        private string mSendFileUrl = string.Empty;
        private string mSendDownloadFileUrl = string.Empty;
        private string mSendMetaDataUrl = string.Empty;
        private string mSendInBoxOverviewUrl = string.Empty;
        private string mSendOutBoxOverviewUrl = string.Empty;
        private string mSendOutboxDetailsUrl = string.Empty;
        private string mSendInboxDetailsUrl = string.Empty;
        private string mSendOutboxStatusUrl = string.Empty;
        private string mSendInboxStatusUrl = string.Empty;
        private string mSendUpdateInboxStatusUrl = string.Empty;

        /// <summary>
        /// Write-only; the delegate is called with a task-and-path string and a percentage while a
        /// download progresses.
        /// </summary>
        public ProgressDelegate SetProgressDelegate
        {
            set { mProgressDelegate = value; }
        }

        /// <summary>
        /// Methods here assign this only on failure, so it keeps the most recent error until
        /// another failure replaces it or Dispose clears it.
        /// </summary>
        public Exception LastException = null;
        /// <summary>
        /// Last percentage passed to the progress delegates; a new percentage is reported only when
        /// it is higher than this.
        /// </summary>
        private int mCurrentTransferFileProgress = 0;
        /// <summary>
        /// Reference point for the one-second delay before progress reports begin.
        /// </summary>
        private DateTime mCurrentTransferFileStartTime;
        private ProgressDelegate mProgressDelegate = null;
        /// <summary>
        /// Extended progress callback, which receives mDownloadProgressInfo with its percentage
        /// field updated.
        /// </summary>
        private ProgressDelegateEx mProgressDelegateEx = null;
        private DownloadProgressInfo mDownloadProgressInfo = null;

        /// <summary>
        /// The server URL must be non-null, because TrimEnd is called on it directly.
        /// </summary>
        public HttpConnect(string serverUrl)
        {
            serverUrl = serverUrl.TrimEnd('/');
            mServerUrl = serverUrl + "/1.0";
            mUploadUrl = mServerUrl + "/file";
            mDeleteFileUrl = mServerUrl + "/file";
            mClientUrl = mServerUrl + "/client";
            mLoginUrl = mServerUrl + "/user/login";
            mUserUrl = mServerUrl + "/user";
            mSendConfirmation = mServerUrl + "/user/email/send_confirmation";
            mCreateUrl = mServerUrl + "/shareplan";
            mDeleteShareUrl = mServerUrl + "/shareplan";
            mListUrl = mServerUrl + "/shareplan/list_shares";
            mFileDigestUrl = mServerUrl + "/file/digest";
            mShareDigestUrl = mServerUrl + "/shareplan/digest";
            mListMyShareUrl = mServerUrl + "/shareplan/list_my_shares";
            mSummarizeShareUrl = mServerUrl + "/shareplan/summarize_shares";
            mGetSummaryUrl = mServerUrl + "/shareplan/get_summary";
            mSpringboardUrl = mServerUrl + "/util/get_urls/";
            mSubscriptionUrl = mServerUrl + "/shareplan/subscription";
            mGetContactUrl = mServerUrl + "/util/get_contacts";
            mGetReservedWordsUrl = mServerUrl + "/util/get_reserved_words";
            mRequestTokenUrl = mServerUrl + "/oauth/request_token";
            mAuthorizeUrl = mServerUrl + "/oauth/authorize";
            mAccesTokenUrl = mServerUrl + "/oauth/access_token";
            mConfigUrl = mServerUrl + "/util/get_conf";
            mFaceBookLoginUrl = mServerUrl + "/facebook/login";
            mFaceBookLoggedInUrl = mServerUrl + "/facebook/loggedin";
            mFaceBookAlbumsUrl = mServerUrl + "/facebook/albums";
            mFaceBookFriendsUrl = mServerUrl + "/facebook/friends";
            mFileMetaDataUrl = mServerUrl + "/file/metadata";
            mMarketingInfoUrl = mServerUrl + "/client/marketing_info";
            mServerStatusPollUrl = mServerUrl + "/util/echo";
            mNewsTopicsUrl = mServerUrl + "/news/topics";
            mAccountInfoUrl = mServerUrl + "/account";
            mMembersUrl = mServerUrl + "/shareplan/members";
            mShareDefaultValuesUrl = mServerUrl + "/shareplan/default_values";
            mUserEmailUpdateUrl = mServerUrl + "/user/email";
            mDeleteMyFilesUrl = mServerUrl + "/file/my_files";
            mDeclineInvitationUrl = mServerUrl + "/shareplan/recipients";
            mDontJoinUrl = mServerUrl + "/shareplan/recipients";
            mCommentUrl = mServerUrl + "/file/comments";
            mPrintUrl = "http://share.example/php/getshareurl.php"; // NOTE that this refers to another web site
            mTagsUrl = mServerUrl + "/file/tags";
            mRatingUrl = mServerUrl + "/file/ratings";
            mInviteUsersUrl = mServerUrl + "/shareplan/creators";
            mInvitationInfoUrl = mServerUrl + "/shareplan/recipients";
            mUserAvailableUrl = mServerUrl + "/user/is_name_available";
            mAvatarUrl = mServerUrl + "/user/avatar";

            // e-send url creation
            mWapiServerUrl = serverUrl.Replace("api", "wapi") + "/1.1";
            mCreatePackageUrl = mWapiServerUrl + "/send/package/add";
            mDeletePackageUrl = mWapiServerUrl + "/send/package/delete";
            mSendFileUrl = mWapiServerUrl + "/send/file/upload";
            // Built on the "/1.0" base in mServerUrl rather than the "/1.1" send base used by its
            // neighbours.
            mSendDownloadFileUrl = mServerUrl + "/send/download";
            mSendMetaDataUrl = mWapiServerUrl + "/send/file/info";
            mSendInBoxOverviewUrl = mWapiServerUrl + "/send/inbox/overview";
            mSendOutBoxOverviewUrl = mWapiServerUrl + "/send/outbox/overview";
            mSendOutboxDetailsUrl = mWapiServerUrl + "/send/outbox/details";
            mSendInboxDetailsUrl = mWapiServerUrl + "/send/inbox/details";
            mSendOutboxStatusUrl = mWapiServerUrl + "/send/outbox/status";
            mSendInboxStatusUrl = mWapiServerUrl + "/send/inbox/status";
            mSendUpdateInboxStatusUrl = mWapiServerUrl + "/send/inbox/update";


            // The flags and the last response are reset here so that a new instance starts with no
            // transfer marked as done or in progress.
            mWebClient = new WebClientNoKeepAlive();

            mUploadInProgress = false;
            mDownloaded = false;
            mDeleted = false;

            mLastResponse = String.Empty;

            // These handlers fire only for the client's asynchronous operations. The synchronous
            // UploadValues and UploadString calls in this file raise none of them.
            mWebClient.UploadProgressChanged += new UploadProgressChangedEventHandler(UploadProgressCallback);
            mWebClient.UploadDataCompleted += new UploadDataCompletedEventHandler(UploadFileCallback);
            // Every asynchronous upload-string completion lands in DeleteFileCallback, whatever
            // the request was for.
            mWebClient.UploadStringCompleted += new UploadStringCompletedEventHandler(DeleteFileCallback);
            mWebClient.DownloadFileCompleted += new AsyncCompletedEventHandler(DownloadFileCallback);
            mWebClient.DownloadProgressChanged += new DownloadProgressChangedEventHandler(DownloadProgressCallback);

        }

        /// <summary>
        /// Standard dispose pattern; the finalizer call is suppressed because all the cleanup has
        /// already run here.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Managed cleanup runs only when disposing is true. After this call mWebClient is null, so
        /// any method that uses the web client throws if called afterwards.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!IsDisposed)
            {
                if (disposing)
                {
                    // code to dispose the managed resources of the class goes here
                    mWebClient.UploadProgressChanged -= new UploadProgressChangedEventHandler(UploadProgressCallback);
                    // Removing a new delegate instance works because delegates compare equal by
                    // target and method, so the handlers added in the constructor are detached.
                    mWebClient.UploadDataCompleted -= new UploadDataCompletedEventHandler(UploadFileCallback);
                    mWebClient.UploadStringCompleted -= new UploadStringCompletedEventHandler(DeleteFileCallback);
                    mWebClient.DownloadFileCompleted -= new AsyncCompletedEventHandler(DownloadFileCallback);
                    mWebClient.DownloadProgressChanged -= new DownloadProgressChangedEventHandler(DownloadProgressCallback);
                    // Clears the URLs, the credentials text, the last response, the progress
                    // delegate and LastException before the web client is released.
                    SetAllFieldsToNull();
                    // dispose all the managed resources
                    mWebClient.Dispose();
                    // Nulling the field makes any later use of this instance fail at once, instead
                    // of running against a disposed client.
                    mWebClient = null;
                }
                IsDisposed = true;
            }
        }

        /// <summary>
        /// Resets the state on dispose. The main endpoints and text fields become empty strings,
        /// while the send endpoints become null.
        /// </summary>
        private void SetAllFieldsToNull()
        {
            mUploadUrl = String.Empty;
            mCreateUrl = String.Empty;
            mServerUrl = String.Empty;
            mDeleteFileUrl = String.Empty;
            mDeleteShareUrl = String.Empty;
            mClientUrl = String.Empty;
            mUserUrl = String.Empty;
            mGetContactUrl = String.Empty;
            mGetReservedWordsUrl = String.Empty;
            mListUrl = String.Empty;
            mFileDigestUrl = String.Empty;
            mShareDigestUrl = String.Empty;
            mSummarizeShareUrl = String.Empty;
            mGetSummaryUrl = String.Empty;
            mSubscriptionUrl = String.Empty;
            mRequestTokenUrl = String.Empty;
            mAuthorizeUrl = String.Empty;
            mAccesTokenUrl = String.Empty;
            mLoginUrl = String.Empty;
            mConfigUrl = String.Empty;
            mFaceBookLoginUrl = String.Empty;
            mFaceBookLoggedInUrl = String.Empty;
            mFaceBookAlbumsUrl = String.Empty;
            mFaceBookFriendsUrl = String.Empty;
            mFaceBookAlbumId = String.Empty;
            mFileMetaDataUrl = String.Empty;
            mMarketingInfoUrl = String.Empty;
            mServerStatusPollUrl = String.Empty;
            mNewsTopicsUrl = String.Empty;
            mAccountInfoUrl = String.Empty;
            mMembersUrl = String.Empty;
            mListMyShareUrl = String.Empty;
            mShareDefaultValuesUrl = String.Empty;
            mUserEmailUpdateUrl = String.Empty;
            mDeleteMyFilesUrl = String.Empty;
            mDeclineInvitationUrl = String.Empty;
            mCommentUrl = String.Empty;
            mTagsUrl = String.Empty;
            mRatingUrl = String.Empty;
            mInviteUsersUrl = String.Empty;
            mInvitationInfoUrl = String.Empty;
            mEmail = String.Empty;
            mLastResponse = String.Empty;
            mAvatarUrl = String.Empty;
            mCreatePackageUrl = null;
            mDeletePackageUrl = null;
            mSendFileUrl = null;
            mSendDownloadFileUrl = null;
            mSendMetaDataUrl = null;
            mSendInBoxOverviewUrl = null;
            mSendOutBoxOverviewUrl = null;
            mSendOutboxDetailsUrl = null;
            mSendInboxDetailsUrl = null;
            mSendOutboxStatusUrl = null;
            mSendInboxStatusUrl = null;
            mSendUpdateInboxStatusUrl = null;
            mProgressDelegate = null;
            LastException = null;
        }

        public string Email
        {
            set { mEmail = value; }
            get { return mEmail; }
        }

        /// <summary>
        /// Backs the album id field used with the social login endpoints.
        /// </summary>
        public string AlbumId
        {
            set { mFaceBookAlbumId = value; }
            get { return mFaceBookAlbumId; }
        }

        /// <summary>
        /// Returns an IPv4 address of this host, or an empty string when host lookup fails or none
        /// is found.
        /// </summary>
        public string LocalIPAddress()
        {
            string strLocalIP = string.Empty;

            try
            {
                string hname = System.Net.Dns.GetHostName();
                System.Net.IPHostEntry host = System.Net.Dns.GetHostEntry(hname);
                foreach (System.Net.IPAddress IP in host.AddressList)
                {
                    // "InterNetwork" is the IPv4 address family. The loop does not break, so when
                    // several IPv4 addresses exist, the last one in AddressList wins.
                    if (IP.AddressFamily.ToString() == "InterNetwork")
                    {
                        strLocalIP = IP.ToString();
                        
                    }
                }
            }

            catch
            {
            }

            // Any DNS or socket exception is swallowed above, so callers only ever see a string,
            // which may be empty.
            return strLocalIP;


        }
        /// <summary>
        /// Passes the timeout straight to the custom web client, which applies it to requests.
        /// </summary>
        public void SetInitialTimeout(int milliSeconds)
        {
            mWebClient.SetInitialTimeout(milliSeconds);
        }

        /// <summary>
        /// Asks the web client to raise its timeout and returns the value it reports.
        /// </summary>
        public int IncreaseWebClientTimeout()
        {
            return mWebClient.IncreaseTimeout();        
        }
        
        /// <summary>
        /// Returns the MAC address text of the first network adapter with IP enabled, queried
        /// through WMI.
        /// </summary>
        private string GetUniqueId()
        {
            string mac_address = "00-00-00-00-00-00";

            try
            {
                ManagementClass mangnmt = new ManagementClass("Win32_NetworkAdapterConfiguration");
                ManagementObjectCollection mcol = mangnmt.GetInstances();
                foreach (ManagementObject strt in mcol)
                {
                    // The query stops at the first adapter with IP enabled; if none qualifies or
                    // the query throws, the initial default value is returned.
                    if ((Boolean)strt["IPEnabled"])
                    {
                        mac_address = strt["MacAddress"].ToString();
                        break;
                    }
                    strt.Dispose();
                }
            }
            catch (Exception ex)
            {
                DBG.ERROR("HttpConnect::GetUniqueId - Unable to retrieve mac address" + ex.ToString());
            }
            
            return mac_address;

        }

        /// <summary>
        /// Builds a machine id from the volume serial of a drive and the processor id. When drive
        /// is empty, it uses the first ready drive.
        /// </summary>
        private string GetUniqueID(string drive)
        {
            string volumeSerial = string.Empty;
            string cpuID = string.Empty;
            try
            {
                // An empty drive means "pick one": the root of the first drive reporting IsReady,
                // such as "C:\".
                if (drive == string.Empty)
                {
                    //Find first drive
                    foreach (System.IO.DriveInfo compDrive in System.IO.DriveInfo.GetDrives())
                    {
                        if (compDrive.IsReady == true)
                        {
                            drive = compDrive.RootDirectory.ToString();
                            break;
                        }
                    }
                }

                // Reduces a root such as "C:\" to "C", because GetVolumeSerial appends the colon
                // itself.
                if (drive.EndsWith(":\\"))
                {
                    //C:\ -> C
                    drive = drive.Substring(0, drive.Length - 2);
                }

                volumeSerial = this.GetVolumeSerial(drive);
                cpuID = this.GetCPUID();

            }
            catch
            { }

            string uniqueID = string.Empty;
            // Both parts must be present and the processor id must be at least 16 characters long,
            // since the substrings below reach index 13 and run to position 8. Otherwise the
            // result is empty.
            if (!string.IsNullOrEmpty(volumeSerial) &&
                !string.IsNullOrEmpty(cpuID) &&
                cpuID.Length >= 16 )
            {
                // For a processor id "ABCDEFGHIJKLMNOP" and serial "S", this yields "NOP" + "BCDE"
                // + "S" + "EFGH", giving "NOPBCDESEFGH".
                uniqueID = cpuID.Substring(13) + cpuID.Substring(1, 4) + 
                    volumeSerial + cpuID.Substring(4, 4);
            }

            return uniqueID;
            
        }

        /// <summary>
        /// Reads the volume serial of a drive letter given without its colon, through a WMI
        /// logical-disk query. It returns empty on any failure.
        /// </summary>
        private string GetVolumeSerial(string drive)
        {
            string volumeSerial = string.Empty;
            try
            {
                ManagementObject disk = new ManagementObject(
                    "win32_logicaldisk.deviceid=\"" + drive + ":\"");
                disk.Get();

                // The WMI object must be fetched with Get before its properties are read.
                volumeSerial = disk["VolumeSerialNumber"].ToString();
                disk.Dispose();

            }
            catch
            { }

            return volumeSerial;

        }

        /// <summary>
        /// Returns the processor id of the first processor WMI reports, or an empty string on
        /// failure.
        /// </summary>
        private string GetCPUID()
        {
            string CPUInfo = string.Empty;
            try
            {
                ManagementClass userBase = new ManagementClass("win32_processor");
                ManagementObjectCollection UserManagementRecord = userBase.GetInstances();   //all objects

                foreach (ManagementObject userRcd in UserManagementRecord)
                {
                    if (string.IsNullOrEmpty(CPUInfo))
                    {

                        CPUInfo = userRcd.Properties["processorID"].Value.ToString();
                        break;
                    }
                }
            }
            catch
            {}

            return CPUInfo;
        }

        /// <summary>
        /// Reads the seller id from the store configuration; a single space is returned when the
        /// setting is absent.
        /// </summary>
        private string GetESellerId()
        {
            return ConfigManager.Instance.GetSettingStr(ConfigManager.ConfigFile.StoreConfig,
                                                  "eSellerate", "eSellerId", " ");
        }

        /// <summary>
        /// Registers this machine with the server by POSTing its name, an id, the OS version, the
        /// path separator and the seller id. It returns the server's reply text.
        /// </summary>
        public string RegisterClient()
        {
            string strResponse = string.Empty;

            string productName = System.Environment.MachineName;
            string os = System.Environment.OSVersion.VersionString;
            string dirSepe = "\\";

            // The id falls back to the local IPv4 address, then to a random GUID, whenever the
            // previous source gives an empty string.
            string macAddr = GetUniqueId();
            
            if (string.IsNullOrEmpty(macAddr))
            {
                macAddr = LocalIPAddress();
            }
            if (string.IsNullOrEmpty(macAddr))
            {
                macAddr = Guid.NewGuid().ToString();
            }

            string responseString = string.Empty;

            // The web client is shared, so headers and query values left by an earlier request are
            // removed before this one is built.
            mWebClient.Headers.Clear();
            mWebClient.QueryString.Clear();

            // Unlike the token and login methods, which use a fixed product string, this user
            // agent takes its product name from the configuration.
            mWebClient.Headers.Add(HttpRequestHeader.UserAgent, string.Format("{0} /{1} /Platform=1",
                                   ConfigManager.Instance.ProductName, VersionInfo.GetBuildVersion()));
            mWebClient.Headers.Add(HttpRequestHeader.Accept, "*/*");
            mWebClient.Headers.Add(HttpRequestHeader.AcceptLanguage, "en-us");

            string eSellerId = GetESellerId();
            DBG.INFO(String.Format("RegisterClient: eSellerID is [{0}]", eSellerId));

            // Sent as form fields in the POST body, not in the URL.
            NameValueCollection nvc = new NameValueCollection();
            nvc.Add("name", productName);
            nvc.Add("mac_address", macAddr);
            nvc.Add("os_version", os);
            nvc.Add("dir_separator", dirSepe);
            nvc.Add("eseller_id", eSellerId);

            try
            {
                Uri serverUri = new Uri(mClientUrl);
                DBG.INFO(String.Format("RegisterClient - URL = {0}", serverUri.OriginalString));
                
                byte[] responseArray = mWebClient.UploadValues(serverUri, "POST", nvc);

                // The reply is decoded as UTF-8. On failure the result is empty and the exception
                // is kept in LastException.
                strResponse = System.Text.Encoding.UTF8.GetString(responseArray);
            }
            catch (Exception ex)
            {
                LastException = ex;

            }

            return strResponse;
        }

        /// <summary>
        /// Produces the normalized OAuth parameters and an HMAC-SHA1 signature for a request. It
        /// returns false, with both outputs empty, if signing throws.
        /// </summary>
        public bool GenerateOAuthSignature(string serverUrl, string method, string consumer_key,
                                     string consumer_secret, string oauth_token, string oauth_secret,
                                     out string parameters, out string signature)
        {
            bool bRet = false;

            // With no consumer credentials yet, the client registers first. The new key and secret
            // are stored in the configuration and also used for this signature. If registration
            // fails, signing goes ahead with the empty values.
            if (string.IsNullOrEmpty(consumer_key) || string.IsNullOrEmpty(consumer_secret))
            {
                string response = RegisterClient();
                ResponseParser resParser = new ResponseParser(response);
                if (resParser != null)
                {
                    if (resParser.isValidStatus())
                    {
                        ConfigManager.Instance.ConsumerKey = consumer_key = resParser.getConsumerKey();
                        ConfigManager.Instance.ConsumerSecret = consumer_secret = resParser.getConsumerSecret();
                        DBG.VERBOSE(String.Format("HttpConnect::GenerateOAuthSignature - Set Consumer Key To: {0} and Consumer Secret", resParser.getConsumerKey()));

                    }
                }
            }
            
            try
            {
                // A fresh nonce and timestamp are made for every signature, so each call yields a
                // different result even for the same URL.
                OAuthManager om = new OAuthManager();
                string nonce = om.GenerateNonce();
                string timeStamp = om.GenerateTimeStamp();
                string normalizedParams;
                string normalizedUrl;

                Uri baseRequest = new Uri(serverUrl);
                signature = om.GenerateSignature(baseRequest,
                                         consumer_key,
                                         consumer_secret,
                                         oauth_token, oauth_secret,
                                         method, timeStamp, nonce,
                                         OAuthManager.SignatureTypes.HMACSHA1,
                                         out normalizedUrl, out normalizedParams);
                // Callers append these normalized parameters to the URL's query string, followed
                // by the URL-encoded oauth_signature. The method passed here must match the one
                // used to send the request, because it is part of the signed base string.
                parameters = normalizedParams;
                bRet = true;
            }
            catch (Exception e)
            {
                // Logs the URL, method and consumer key for the failed request, then stores the
                // exception.
                DBG.ERROR(String.Format("GenerateOAuthSignature: serverUrl={0} method={1} consumer_key={2}", serverUrl, method, consumer_key));
                LastException = e;
                signature = string.Empty;
                parameters = string.Empty;
            }

            return bRet;
        }
        
        /// <summary>
        /// Obtains an OAuth request token and secret using only the consumer credentials. It
        /// returns false, with both outputs empty, on any failure.
        /// </summary>
        public bool GenerateRequestToken(out string request_token, out string request_token_secret)
        {
            string strRetVal = string.Empty;
            bool bRet = false;

            // Clears the shared client's headers and query values before this request is built.
            mWebClient.Headers.Clear();
            mWebClient.QueryString.Clear();

            mWebClient.Headers.Add(HttpRequestHeader.UserAgent, string.Format("Gartelix Share /{0} /Platform=1", VersionInfo.GetBuildVersion())); 
            
            mWebClient.Headers.Add(HttpRequestHeader.Accept, "*/*");
            mWebClient.Headers.Add(HttpRequestHeader.AcceptLanguage, "en-us");

            string parameters = string.Empty;
            string token = string.Empty;
            string token_secret = string.Empty;

            try
            {
                string sig = string.Empty;
                
                // The token and token secret are empty because none exists yet at this step.
                if (GenerateOAuthSignature(mRequestTokenUrl, "POST",
                                           ConfigManager.Instance.ConsumerKey,
                                           ConfigManager.Instance.ConsumerSecret,
                                           string.Empty, string.Empty,
                                           out parameters, out sig))
                {
                    // The signature is URL-encoded because the Base64 text can contain '+', '/'
                    // and '=', which would otherwise corrupt the query string.
                    Uri serverUri = new Uri(mRequestTokenUrl + "?" + parameters + "&oauth_signature=" + HttpUtility.UrlEncode(sig));
                    DBG.INFO(String.Format("GenerateRequestToken - Base String = {0}", serverUri.OriginalString));

                    // The POST body is empty; everything travels in the query string.
                    string responseString = mWebClient.UploadString(serverUri, "POST", string.Empty);
                    
                    // The reply is read by position, not by name. For
                    // "oauth_token=abc&oauth_token_secret=xyz" the token is "abc" and the secret
                    // is "xyz". A reply with fewer than two pairs throws an index error, which the
                    // catch turns into a false result.
                    string[] arrays = responseString.Split(new char[] { '&' });
                    string[] first = arrays[0].Split(new char[] {'='});
                    string[] second = arrays[1].Split(new char[] {'='});

                    token = first[1];
                    token_secret = second[1];
                    bRet = true;
                }

            }
            catch (Exception ex)
            {
                LastException = ex;
            }

            request_token = token;
            request_token_secret = token_secret;
            return bRet;
        }

        /// <summary>
        /// Exchanges an authorized request token for an access token. It stores the result in the
        /// configuration rather than returning it, and reports success as a bool.
        /// </summary>
        public bool GenerateAccessToken(string request_token, string request_secret)
        {
            string strRetVal = string.Empty;
            bool bRet = false;
            string parameters = string.Empty;

            mWebClient.Headers.Clear();
            mWebClient.QueryString.Clear();

            mWebClient.Headers.Add(HttpRequestHeader.UserAgent, string.Format("Gartelix Share /{0} /Platform=1", VersionInfo.GetBuildVersion())); 
            
            mWebClient.Headers.Add(HttpRequestHeader.Accept, "*/*");
            mWebClient.Headers.Add(HttpRequestHeader.AcceptLanguage, "en-us");

            string sig = string.Empty;
            try
            {
                // Signed with the request token and its secret, so this must follow a successful
                // GenerateRequestToken and authorization.
                if (this.GenerateOAuthSignature(mAccesTokenUrl, "POST", 
                                                ConfigManager.Instance.ConsumerKey, 
                                                ConfigManager.Instance.ConsumerSecret,
                                                request_token, request_secret,
                                                out parameters, out sig))
                {
                    // The request token is also sent as oauth_token in the query string, after the
                    // signature.
                    Uri serverUri = new Uri(mAccesTokenUrl + "?" + parameters + 
                        "&oauth_signature=" + HttpUtility.UrlEncode(sig) + "&oauth_token=" + request_token);
                    DBG.INFO(String.Format("GenerateAccessToken - Base String = {0}", serverUri.OriginalString));
                   
                    string responseString = mWebClient.UploadString(serverUri, "POST", string.Empty);
                    
                    // Same positional parse as the request-token reply: the first value becomes
                    // the access token, the second the access token secret.
                    string[] arrays = responseString.Split(new char[] { '&' });
                    string[] first = arrays[0].Split(new char[] {'='});
                    string[] second = arrays[1].Split(new char[] {'='});
                    
                    // VerifyLogin and later signed calls read these stored values.
                    ConfigManager.Instance.AccessToken = first[1];
                    ConfigManager.Instance.AccessTokenSecret = second[1];
                    
                    bRet = true;
                    
                }

            }
            catch (Exception ex)
            {
                LastException = ex;
            }

            return bRet;        
        }

        /// <summary>
        /// Logs a user in with a request signed by the stored consumer credentials and access
        /// token. It returns the UTF-8 reply, or empty on failure.
        /// </summary>
        public string VerifyLogin(string method, string username, string password)
        {
            string strRetVal = string.Empty;

            string parameters = string.Empty;
            mWebClient.Headers.Clear();
            mWebClient.QueryString.Clear();

            mWebClient.Headers.Add(HttpRequestHeader.UserAgent, string.Format("Gartelix Share /{0} /Platform=1", VersionInfo.GetBuildVersion())); 
            
            mWebClient.Headers.Add(HttpRequestHeader.Accept, "*/*");
            mWebClient.Headers.Add(HttpRequestHeader.AcceptLanguage, "en-us");

            string eSellerId = GetESellerId();
            string hash = string.Empty;
            DBG.INFO(String.Format("VerifyLogin: eSellerID is [{0}]", eSellerId));
            NameValueCollection nvc = new NameValueCollection();
            nvc.Add("user_name", username);
            // The password is hashed with Encryptor.HashFromString before sending, so the plain
            // text never goes into the form.
            hash = Encryptor.HashFromString(password);
            nvc.Add("password", hash);
            nvc.Add("eseller_id", eSellerId);

            try
            {
                string sig = string.Empty;
                string data = string.Empty;
                // The same method string is used for signing and for sending; if the two differed,
                // the server's signature check would not match.
                if (GenerateOAuthSignature(mLoginUrl, method,
                                           ConfigManager.Instance.ConsumerKey,
                                           ConfigManager.Instance.ConsumerSecret,
                                           ConfigManager.Instance.AccessToken,
                                           ConfigManager.Instance.AccessTokenSecret,
                                           out data, out sig))
                {
                    // The oauth_token query parameter is added only when an access token is
                    // stored; a first login without one sends just the signed parameters.
                    string tempToken = (String.IsNullOrEmpty(ConfigManager.Instance.AccessToken) ? "" : "&oauth_token=" + ConfigManager.Instance.AccessToken);
                    Uri serverUri = new Uri(mLoginUrl + "?" + data + "&oauth_signature=" +
                                                HttpUtility.UrlEncode(sig) + tempToken);
                    DBG.INFO(String.Format("VerifyLogin - Base String = {0}", serverUri.OriginalString));

                    // Credentials go in the form body, while the OAuth values stay in the URL.
                    byte[] responseArray = mWebClient.UploadValues(serverUri, method, nvc);

                    strRetVal = System.Text.Encoding.UTF8.GetString(responseArray);

                }
            }
            catch (Exception ex)
            {
                LastException = ex;
            }

            return strRetVal;
        }

        /// <summary>
        /// Posts the user's name, a password value and the request token to the authorize endpoint,
        /// without an OAuth signature. It returns the UTF-8 reply, or empty on failure.
        /// </summary>
        public string VerifyUsername(string method, string username, string password, string oauth_token, bool autologin)
        {
            string strRetVal = string.Empty;
            string parameters = string.Empty;
            string hash = string.Empty;

            mWebClient.Headers.Clear();
            mWebClient.QueryString.Clear();

            mWebClient.Headers.Add(HttpRequestHeader.UserAgent, string.Format("Gartelix Share /{0} /Platform=1", VersionInfo.GetBuildVersion())); 
            
            mWebClient.Headers.Add(HttpRequestHeader.Accept, "*/*");
            mWebClient.Headers.Add(HttpRequestHeader.AcceptLanguage, "en-us");

            NameValueCollection nvc = new NameValueCollection();
            nvc.Add("data[oauth][token]", oauth_token);
            nvc.Add("data[oauth][name]", username);
            // Auto-login passes the password value through unchanged, so in that case the caller
            // must supply the already-hashed value; otherwise it is hashed here.
            if (!autologin)
            {
                hash = Encryptor.HashFromString(password);
            }
            else
            {
                hash = password;
            }
            nvc.Add("data[oauth][password]", hash);
            // Asks the server to answer in JSON.
            nvc.Add("output", "json");
            

            try
            {
                Uri serverUri = new Uri(mAuthorizeUrl);
                DBG.INFO(String.Format("VerifyUsername - URL = {0}", serverUri.OriginalString));
                
                byte[] responseArray = mWebClient.UploadValues(serverUri, method, nvc);
                strRetVal = System.Text.Encoding.UTF8.GetString(responseArray);
            }
            catch (Exception ex)
            {
                LastException = ex;
            }

            return strRetVal;
        }

        /// <summary>
        /// Handles every asynchronous upload-string completion. It stores the reply or the error
        /// text in mLastResponse, then sets mDeleted.
        /// </summary>
        private void DeleteFileCallback(object sender, UploadStringCompletedEventArgs e)
        {
            try
            {
                // e.Result is read only on success, because reading it after an error or
                // cancellation throws.
                if (!e.Cancelled && e.Error == null)
                {
                    mLastResponse = e.Result;
                    DBG.INFO("HttpConnect::DeleteFileCallback - Delete Completed.");
                }
                else
                {
                    // On failure the full exception text becomes the last response, so anyone
                    // polling mLastResponse sees the error and not stale content.
                    mLastResponse = e.Error.ToString();
                    LastException = e.Error;
                    DBG.INFO(String.Format("HttpConnect::DeleteFileCallback - Error deleting or delete cancelled: {0}",
                                           mLastResponse));
                }
            }
            catch (Exception ex)
            {
                LastException = ex;
                DBG.ERROR(String.Format("HttpConnect::DeleteFileCallback - Error deleting or download cancelled: {0}", ex.ToString()));
            }
            // Set after both branches and the catch, so a poller waiting on mDeleted is released
            // whether the operation succeeded or failed.
            mDeleted = true;
        }

        /// <summary>
        /// Turns byte counts into a percentage and forwards rises in it to the progress delegates,
        /// after an initial one-second delay.
        /// </summary>
        private void DownloadProgressCallback(object sender, DownloadProgressChangedEventArgs e)
        {
            try
            {
                // Yields the rest of this thread's time slice to other ready threads before doing
                // the work.
                Thread.Sleep(0);

                // The asynchronous download must have been started with a DownloadInfo as its user
                // state; anything else fails the cast and lands in the catch.
                DownloadInfo info = (DownloadInfo)e.UserState;
                
                DBG.VERBOSE("DownloadProgressCallback: [file: " + info.Path + "]");

                DBG.VERBOSE("bytes received: " + e.BytesReceived + " bytes");
                // Example: 500 of 2000 bytes gives (500 / 2000) * 100 = 25.
                int progress = (int)(((float)e.BytesReceived / (float)e.TotalBytesToReceive) * 100.0);
                // Only increases are reported, so repeated events at the same percentage send
                // nothing.
                if (progress > mCurrentTransferFileProgress)
                {
                    TimeSpan elapseTime = DateTime.Now - mCurrentTransferFileStartTime;

                    // Skips the single case where the first reported value would be 100. The
                    // completed callback then supplies the 100 for the extended delegate.
                    if ((mCurrentTransferFileProgress != 0) || (progress != 100))
                    {
                        // Time is measured from the transfer start, not from the last report, so
                        // once a second has passed every rise in percentage is reported.
                        if (elapseTime > TimeSpan.FromSeconds(1))
                        {
                            if (mProgressDelegate != null)
                            {
                                // The progress key is the download task's enum name joined to the
                                // file path with a colon.
                                mProgressDelegate((AutoShareTask.evrimex_download).ToString() + ":" + info.Path, progress);
                            }
                            if (mProgressDelegateEx != null && mDownloadProgressInfo != null)
                            {
                                // The extended delegate gets the shared progress info object with
                                // its percentage updated in place.
                                mDownloadProgressInfo.CurrneProgress = progress;
                                mProgressDelegateEx(mDownloadProgressInfo);
                            }
                            // Updated only when a report was actually sent, so a rise held back by
                            // the one-second delay is reported later.
                            mCurrentTransferFileProgress = progress;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any error while reporting also marks the download as finished, so a waiting
                // poller does not hang.
                DBG.ERROR(String.Format("HttpConnect::DownloadProgressCallback - Error downloading or download cancelled: {0}", ex.ToString()));
                LastException = ex;
                mDownloaded = true;
            }
        }

        /// <summary>
        /// Runs when an asynchronous file download ends. It reports 100 percent on success, records
        /// the error on failure, and always sets mDownloaded.
        /// </summary>
        private void DownloadFileCallback(object sender, AsyncCompletedEventArgs e)
        {
            try
            {
                DownloadInfo info = (DownloadInfo)e.UserState;

                // Success requires both no cancellation and no error. Anything else takes the
                // failure branch.
                if (!e.Cancelled && e.Error == null)
                {
                    DBG.VERBOSE("HttpConnect::DownloadFileCallback - Download Completed.");
                    // The full 100 percent is sent only to the extended delegate; the plain
                    // delegate gets its values only from the progress callback.
                    if (mProgressDelegateEx != null && mDownloadProgressInfo != null)
                    {
                        mDownloadProgressInfo.CurrneProgress = 100;
                        mProgressDelegateEx(mDownloadProgressInfo);
                    }
                }
                else
                {
                    // When the stored server status text contains the disable status, all
                    // transfers are stopped rather than only this one being recorded as failed.
                    if (ConfigManager.Instance.App_Server_Status.Contains(ConfigManager.ServerStatus.disable.ToString()))
                    {
                        StopTransfers();
                    }
                    // If e.Error is null here, the logging call below throws, and the catch
                    // records that exception instead.
                    LastException = e.Error;
                    DBG.INFO(String.Format("HttpConnect::DownloadFileCallback - Error downloading or download cancelled: {0}", e.Error.ToString()));
                }
            }
            catch (Exception ex)
            {
                LastException = ex;
                DBG.ERROR(String.Format("HttpConnect::DownloadFileCallback - Error downloading or download cancelled: {0}", ex.ToString()));
            }

            // Set outside the try, so the flag is raised whatever happened above.
            mDownloaded = true;
        }

    }
}

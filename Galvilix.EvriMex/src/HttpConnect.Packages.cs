/*
 * Talks to the sharing server for the shared HttpConnect client. Two methods take a server
 * response that was already fetched, parse it with ResponseParser and copy the URLs and settings
 * it holds into the ConfigManager singleton. The other methods send signed HTTP requests and hand
 * back the raw response text. Each request method follows the same steps on the one mWebClient
 * instance: it clears headers and query values, sets a user agent, gets the OAuth query part and
 * signature from GenerateOAuthSignature, builds the full URI and then downloads or uploads. A
 * failure inside a request's try block goes into LastException, and the method returns an empty
 * string instead of throwing.
 */
using System;
using System.Net;
using System.Text;
using System.Xml.Serialization;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Web;
using System.IO;
using Galvilix.Utility;

namespace Galvilix.EvriMex
{
    public partial class HttpConnect : IDisposable
    {
        //Configuring Server URLs
        public bool ConfigureSpringboardURL(string serverResponse)
        {
            // Starts false, so an invalid status, a missing URL set or a caught exception all
            // report failure.
            bool isSuccess = false;
            // The parser is built outside the try block, so an exception thrown while constructing
            // it reaches the caller instead of being logged here.
            ResponseParser result = new ResponseParser(serverResponse);

            try
            {
                // A response is applied only when the parser accepts its status. Otherwise nothing
                // in ConfigManager changes and false is returned.
                if (result != null && result.isValidStatus())
                {
                    URLS urls = result.GetURLS();
                    // The domain name is stored before the URL set is checked. A response with a
                    // valid status but no URL set still updates Domain_URL, yet the method returns
                    // false.
                    string domain_name = result.GetDomainName();
                    ConfigManager.Instance.Domain_URL = domain_name;

                    DBG.INFO(string.Format("Springboard Configuration: Domain Name - {0}", domain_name));

                    if (urls != null)
                    {
                        // Each field of the parsed URL set is copied as-is into the ConfigManager
                        // page it is paired with here. Nothing checks null or empty values before
                        // they are assigned.
                        ConfigManager.Instance.AccountOverviewPage = urls.ac_o;
                        ConfigManager.Instance.AccountDownloadPage = urls.ac_d;
                        ConfigManager.Instance.AccountProfilePage = urls.ac_p;
                        ConfigManager.Instance.AccountSettingsPage = urls.ac_s;

                        ConfigManager.Instance.BackupOverviewPage = urls.bk_o;
                        ConfigManager.Instance.BackupUsersPage = urls.bk_u;

                        ConfigManager.Instance.SharePage = urls.sh;
                        ConfigManager.Instance.SendReceivePage = urls.sn_r;
                        ConfigManager.Instance.SendTrackPackage = urls.sn_s;

                        // Success means only that the status was valid and a URL set was present.
                        // None of the copied values is checked.
                        isSuccess = true;
                    }
                }
            }
            catch (Exception e)
            {
                // An exception partway through leaves the settings already assigned in place. Only
                // this log entry and the false result record it.
                DBG.ERROR("HttpConnect::ConfigureSpringboardURL() " + e.ToString());
                isSuccess = false;
            }

            return isSuccess;
        }

        /// <summary>
        /// Walks the name/value list from a server configuration response and stores each
        /// recognised setting in ConfigManager. Names are matched exactly and case-sensitively, and
        /// unknown names are logged and skipped. Entries are applied in list order, so when a name
        /// repeats, the later value overwrites the earlier one.
        /// </summary>
        public bool ConfigureServerConfiguration(string serverResponse)
        {
            bool isSuccess = false;
            // Unlike ConfigureSpringboardURL, this method has no try block. An exception from the
            // parser, the list or a conversion below goes straight to the caller.
            ResponseParser result = new ResponseParser(serverResponse);

            if (result != null)
            {
                if (result.isValidStatus())
                {
                    // A list with no entries skips the loop and still counts as success.
                    List<ServerConfig> serverConfigList = result.getServerConfigList();
                    for (int index = 0; index < serverConfigList.Count; index++)
                    {
                        ServerConfig config = (ServerConfig)serverConfigList[index];
                        // Every entry is logged with its value before matching, whether it is
                        // recognised or not.
                        DBG.INFO(string.Format("Server Configuration: Name {0}, Value {1}", config.name, config.value));
                        if (config.name == "cookie_name")
                        {
                            ConfigManager.Instance.Cookie_Name = config.value;
                        }
                        else if (config.name == "web_domain")
                        {
                            ConfigManager.Instance.API_Domain_Url = config.value;
                        }
                        else if (config.name == "api_base_url")
                        {
                            ConfigManager.Instance.API_Base_Url = config.value;
                        }
                        else if (config.name == "gallery_base_url")
                        {
                            ConfigManager.Instance.Gallery_Base_Url = config.value;
                        }
                        else if (config.name == "file_upload_url")
                        {
                            ConfigManager.Instance.File_Upload_Url = config.value;
                        }
                        else if (config.name == "private_circle_enabled")
                        {
                            // Only the exact value "1" turns private sharing on. Any other value,
                            // including "0", leaves PrivateShare as it was, so this loop never
                            // switches it off.
                            if (config.value != string.Empty && config.value != null && config.value == "1")
                            {
                                ConfigManager.Instance.PrivateShare = true;
                            }
                        }
                        else if (config.name == "xmpp_server")
                        {
                            ConfigManager.Instance.XMPP_Server = config.value;
                        }
                        else if (config.name == "xmpp_domain")
                        {
                            ConfigManager.Instance.XMPP_Domain = config.value;
                        }
                        else if (config.name == "max_return_count")
                        {
                            // Convert.ToInt32 returns 0 for a null value and throws
                            // FormatException for text that is not a whole number. This method has
                            // no catch, so that exception ends the loop and the entries after it
                            // are not applied.
                            ConfigManager.Instance.Max_Return_Count = System.Convert.ToInt32(config.value);
                        }
                        else if (config.name == "user_news_base_url")
                        {
                            // The news feed URLs and topics below are stored verbatim, without any
                            // format check.
                            ConfigManager.Instance.User_News_Base_Url = config.value;
                        }
                        else if (config.name == "user_news_base_topic")
                        {
                            ConfigManager.Instance.User_News_Base_Topic = config.value;
                        }
                        else if (config.name == "account_news_base_url")
                        {
                            ConfigManager.Instance.Account_News_Base_Url = config.value;
                        }
                        else if (config.name == "account_news_base_topic")
                        {
                            ConfigManager.Instance.Account_News_Base_Topic = config.value;
                        }
                        else if (config.name == "my_shares_news_base_url")
                        {
                            ConfigManager.Instance.User_ShareFeed_Rss_Url = config.value;
                        }
                        else if (config.name == "share_status_timer")
                        {
                            // The three timer entries follow one rule: the value is read as
                            // minutes, and only a positive result is converted and stored.
                            if (!string.IsNullOrEmpty(config.value))
                            {
                                int shareStatusPollingTimer = 0;
                                // TryParse leaves 0 when the text doesn't parse, and the positive
                                // check then rejects it. A bad, zero or negative value therefore
                                // keeps the existing polling time.
                                Int32.TryParse(config.value, out shareStatusPollingTimer);
                                if (shareStatusPollingTimer > 0)
                                {
                                    // For example, a value of 5 minutes becomes 5 * 1000 * 60 =
                                    // 300000 milliseconds.
                                    shareStatusPollingTimer = shareStatusPollingTimer * 1000 * 60; // Since it comes in minutes per spec
                                    ConfigManager.Instance.Rss_ShareStatus_PollingTime = shareStatusPollingTimer;
                                }
                            }
                        }
                        else if (config.name == "news_feed_timer")
                        {
                            if (!string.IsNullOrEmpty(config.value))
                            {
                                int newsFeedPollingTimer = 0;
                                // Same parse-and-reject rule as the share status timer above.
                                Int32.TryParse(config.value, out newsFeedPollingTimer);
                                if (newsFeedPollingTimer > 0)
                                {
                                    newsFeedPollingTimer = newsFeedPollingTimer * 1000 * 60; // Since it comes in minutes per spec
                                    ConfigManager.Instance.Rss_NewsFeed_PollingTime = newsFeedPollingTimer;
                                }
                            }
                        }
                        else if (config.name == "download_timer")
                        {
                            if (!string.IsNullOrEmpty(config.value))
                            {
                                int downloadPollingTimer = 0;

                                Int32.TryParse(config.value, out downloadPollingTimer);
                                if (downloadPollingTimer > 0)
                                {
                                    downloadPollingTimer = downloadPollingTimer * 1000 * 60; // Since it comes in minutes per spec
                                    // Same conversion as the other timers, so 2 minutes is stored
                                    // as 120000 milliseconds.
                                    ConfigManager.Instance.Rss_Download_PollingTime = downloadPollingTimer;
                                }
                            }
                        }
                    }
                    // Becomes true once the status is valid, even if every entry was unknown or
                    // the list was empty.
                    isSuccess = true;
                }
                else
                {
                    // An invalid status only logs an error and touches no setting.
                    DBG.ERROR("Unable to load LoadGartelixServerUtilities");
                    isSuccess = false;
                }
            }
            else
            {
                DBG.ERROR("Unable to load LoadGartelixServerUtilities");
                isSuccess = false;
            }

            return isSuccess;
        }

        //To Fetch Share Statuses
        public string SummarizeShares(string emailList, bool getOwnersShares)
        {
            // Every request method reuses this client. Headers and query values left from the
            // previous call are removed before this request is built.
            mWebClient.Headers.Clear();
            mWebClient.QueryString.Clear();
            string xmlResponse = string.Empty;

            // The share-summary requests send a fixed share label plus the build version as user
            // agent, accept any content type and ask for US English.
            mWebClient.Headers.Add(HttpRequestHeader.UserAgent, string.Format("Gartelix Share /{0} /Platform=1", VersionInfo.GetBuildVersion()));
            mWebClient.Headers.Add(HttpRequestHeader.Accept, "*/*");
            mWebClient.Headers.Add(HttpRequestHeader.AcceptLanguage, "en-us");

            string emailParameters = string.Empty;

            // getOwnersShares picks which side of the shares the address list filters: owners when
            // true, recipients when false. The list is appended exactly as passed, without URL
            // encoding.
            if (getOwnersShares)
            {
                emailParameters = "&owner_emails=" + emailList;
            }
            else
            {
                emailParameters = "&recipient_emails=" + emailList;
            }

            try
            {
                string oauth_signature;
                string baseString;
                // The signature is computed from the endpoint URL, the HTTP method and the four
                // OAuth credentials only. The email parameter added afterwards is not one of its
                // inputs. baseString comes back as the query text that carries the OAuth
                // parameters. When this returns false, no request is sent and the empty string is
                // returned.
                if (this.GenerateOAuthSignature(this.mSummarizeShareUrl,
                    "GET",
                    ConfigManager.Instance.ConsumerKey,
                    ConfigManager.Instance.ConsumerSecret,
                    ConfigManager.Instance.AccessToken,
                    ConfigManager.Instance.AccessTokenSecret,
                    out baseString,
                    out oauth_signature))
                {
                    // oauth_token is appended only when an access token is configured. With none,
                    // the request goes out without that parameter.
                    string accessToken = string.IsNullOrEmpty(ConfigManager.Instance.AccessToken) ? "" : "&oauth_token=" + ConfigManager.Instance.AccessToken;

                    // The query is assembled in this order: OAuth parameters from baseString, the
                    // URL-encoded signature, the token, then the email filter.
                    System.Uri fullUri = new Uri(mSummarizeShareUrl + "?" + baseString + "&oauth_signature=" + HttpUtility.UrlEncode(oauth_signature) + accessToken + emailParameters);

                    // GetLeftPart(UriPartial.Path) drops the query, so the token and signature
                    // never reach the log.
                    DBG.INFO(string.Format("SummarizeShares - Base String = {0}", fullUri.GetLeftPart(UriPartial.Path)));
                    // A network error or a non-success HTTP status throws here and is caught
                    // below, leaving the result empty. The bytes that do arrive are always decoded
                    // as UTF-8, whatever charset the server declares.
                    byte[] buf = mWebClient.DownloadData(fullUri);

                    // Convert in memory buffer to UTF-8 string
                    xmlResponse = Encoding.UTF8.GetString(buf);
                }
            }
            catch (System.Exception e)
            {
                // The exception is kept for the caller to inspect. The method returns an empty
                // string, the same value it returns when no signature is produced.
                LastException = e;
            }

            return xmlResponse;
        }

        //To Fetch Share Feeds
        public string SummarizeShareFeeds(string category)
        {
            mWebClient.Headers.Clear();
            mWebClient.QueryString.Clear();
            string xmlResponse = string.Empty;

            mWebClient.Headers.Add(HttpRequestHeader.UserAgent, string.Format("Gartelix Share /{0} /Platform=1", VersionInfo.GetBuildVersion()));
            mWebClient.Headers.Add(HttpRequestHeader.Accept, "*/*");
            mWebClient.Headers.Add(HttpRequestHeader.AcceptLanguage, "en-us");

            // A null or empty category adds no parameter. Concatenating a null into the URI below
            // contributes nothing.
            if (!string.IsNullOrEmpty(category))
            {
                category = "&category=" + category;
            }

            try
            {
                string oauth_signature;
                string baseString;
                // Signed against the news topics endpoint with GET. The category filter, like the
                // email filter above, is appended after signing.
                if (this.GenerateOAuthSignature(this.mNewsTopicsUrl,
                    "GET",
                    ConfigManager.Instance.ConsumerKey,
                    ConfigManager.Instance.ConsumerSecret,
                    ConfigManager.Instance.AccessToken,
                    ConfigManager.Instance.AccessTokenSecret,
                    out baseString,
                    out oauth_signature))
                {
                    string accessToken = string.IsNullOrEmpty(ConfigManager.Instance.AccessToken) ? "" : "&oauth_token=" + ConfigManager.Instance.AccessToken;

                    System.Uri fullUri = new Uri(mNewsTopicsUrl + "?" + baseString + "&oauth_signature=" + HttpUtility.UrlEncode(oauth_signature) + accessToken + category);

                    DBG.INFO(string.Format("SummarizeShareFeeds - Base String = {0}", fullUri.GetLeftPart(UriPartial.Path)));
                    byte[] buf = mWebClient.DownloadData(fullUri);

                    // Convert in memory buffer to UTF-8 string
                    xmlResponse = Encoding.UTF8.GetString(buf);
                }
            }
            catch (System.Exception e)
            {
                LastException = e;
            }

            // A reply that contains a DOCTYPE is treated as an HTML page rather than data. It is
            // replaced with a JSON object whose stat is failed, so the result carries a failure
            // message instead of the page.
            if (xmlResponse.Contains("<!DOCTYPE"))
            {
                xmlResponse = "{\"stat\":\"failed\", \"message\":\"invalid server response: <!DOCTYPE\"}";
            }

            return xmlResponse;
        }

        //To Create a Share
        public string CreatePackage(string description, int file_count, uint total_size, string recipients)
        {
            mWebClient.Headers.Clear();
            mWebClient.QueryString.Clear();
            string xmlResponse = string.Empty;
          
            // Unregistered clients get an empty string without any network call. LastException is
            // not updated in this case.
            if (!IsRegistered())
            {
                DBG.VERBOSE("Not registered.");
                return xmlResponse;
            }

            // Package requests put the configured product name in the user agent and send no
            // Accept headers, unlike the share-summary requests.
            mWebClient.Headers.Add(HttpRequestHeader.UserAgent, string.Format("{0} /{1} /Platform=1", ConfigManager.Instance.ProductName, VersionInfo.GetBuildVersion()));

            // These values travel in the POST body, not the query. For example, file_count 3 and
            // total_size 1048576 are sent as the strings "3" and "1048576".
            NameValueCollection parms = new NameValueCollection();
            parms.Add("description", description);
            parms.Add("file_count", file_count.ToString());
            parms.Add("total_size", total_size.ToString());
            parms.Add("recipients", recipients);

            try
            {
                string oauth_signature;
                string baseString;
                if (this.GenerateOAuthSignature(this.mCreatePackageUrl,
                    "POST",
                    ConfigManager.Instance.ConsumerKey,
                    ConfigManager.Instance.ConsumerSecret,
                    ConfigManager.Instance.AccessToken,
                    ConfigManager.Instance.AccessTokenSecret,
                    out baseString,
                    out oauth_signature))
                {
                    string accessToken = string.IsNullOrEmpty(ConfigManager.Instance.AccessToken) ? "" : "&oauth_token=" + ConfigManager.Instance.AccessToken;

                    // Only the OAuth parameters and the token go into the query string here. The
                    // package fields stay in the form body and are not among the signature inputs.
                    System.Uri fullUri = new Uri(mCreatePackageUrl + "?" + baseString + "&oauth_signature=" + HttpUtility.UrlEncode(oauth_signature) + accessToken);

                    DBG.INFO(string.Format("CreatePackage - Base String = {0}", fullUri.GetLeftPart(UriPartial.Path)));
                    // UploadValues sends the collection as a URL-encoded form body with the given
                    // method and returns the raw response bytes.
                    byte[] buf = mWebClient.UploadValues(fullUri, "POST", parms);

                    // Convert in memory buffer to UTF-8 string
                    xmlResponse = Encoding.UTF8.GetString(buf);
                }
            }
            catch (System.Exception e)
            {
                LastException = e;
            }

            return xmlResponse;
        }
        //To Delete a Share
        public string DeletePackage(string packageId)
        {
            string xmlResponse = string.Empty;

            mWebClient.Headers.Clear();
            mWebClient.QueryString.Clear();

            // No registration check runs before this request, unlike CreatePackage. The call
            // proceeds whenever a signature is produced.
            mWebClient.Headers.Add(HttpRequestHeader.UserAgent, string.Format("{0} /{1} /Platform=1", ConfigManager.Instance.ProductName, VersionInfo.GetBuildVersion()));

            NameValueCollection parms = new NameValueCollection();
            parms.Add("package_id", packageId);

            try
            {
                string oauth_signature;
                string baseString;
                if (this.GenerateOAuthSignature(this.mDeletePackageUrl,
                    "POST",
                    ConfigManager.Instance.ConsumerKey,
                    ConfigManager.Instance.ConsumerSecret,
                    ConfigManager.Instance.AccessToken,
                    ConfigManager.Instance.AccessTokenSecret,
                    out baseString,
                    out oauth_signature))
                {
                    string accessToken = string.IsNullOrEmpty(ConfigManager.Instance.AccessToken) ? "" : "&oauth_token=" + ConfigManager.Instance.AccessToken;

                    System.Uri fullUri = new Uri(mDeletePackageUrl + "?" + baseString + "&oauth_signature=" + HttpUtility.UrlEncode(oauth_signature) + accessToken);

                    DBG.INFO(string.Format("DeletePackage - Base String = {0}", fullUri.GetLeftPart(UriPartial.Path)));
                    // The form body carries the package id. The query carries only OAuth data and
                    // the token.
                    byte[] buf = mWebClient.UploadValues(fullUri, "POST", parms);

                    // Convert in memory buffer to UTF-8 string
                    xmlResponse = Encoding.UTF8.GetString(buf);
                }
            }
            catch (System.Exception e)
            {
                LastException = e;
            }

            return xmlResponse;
        }
        /// <summary>
        /// The inbox and outbox overviews differ only in the endpoint they pass to the shared
        /// helper below.
        /// </summary>
        public string InboxOverview(int start, int limit)
        {
            return getInOutBoxOverview(mSendInBoxOverviewUrl, start, limit);
        }
        public string OutboxOverview(int start, int limit)
        {
            return getInOutBoxOverview(mSendOutBoxOverviewUrl, start, limit);
        }
        /// <summary>
        /// Fetches one page of a send box overview from the given endpoint. It signs for whichever
        /// box URL it receives, so the same code serves both boxes.
        /// </summary>
        private string getInOutBoxOverview(string boxUri, int start, int limit)
        {
            mWebClient.Headers.Clear();
            mWebClient.QueryString.Clear();
            string xmlResponse = string.Empty;

            if (!IsRegistered())
            {
                DBG.VERBOSE("Not registered.");
                return xmlResponse;
            }
            mWebClient.Headers.Add(HttpRequestHeader.UserAgent, string.Format("{0} /{1} /Platform=1", ConfigManager.Instance.ProductName, VersionInfo.GetBuildVersion()));

            string limits = string.Empty;
            // Paging is optional. A start of 0 or more is sent, but a limit is sent only when it
            // is above 0. For example, start 0 with limit 0 gives "&pstart=0", and start -1 with
            // limit 20 gives "&plimit=20".
            if (start >= 0)         limits += string.Format("&pstart={0}", start);
            if (limit > 0)          limits += string.Format("&plimit={0}", limit);

            try
            {
                string oauth_signature;
                string baseString;
                if (this.GenerateOAuthSignature(boxUri,
                    "GET",
                    ConfigManager.Instance.ConsumerKey,
                    ConfigManager.Instance.ConsumerSecret,
                    ConfigManager.Instance.AccessToken,
                    ConfigManager.Instance.AccessTokenSecret,
                    out baseString,
                    out oauth_signature))
                {
                    string accessToken = string.IsNullOrEmpty(ConfigManager.Instance.AccessToken) ? "" : "&oauth_token=" + ConfigManager.Instance.AccessToken;

                    // The paging parameters follow the signature and token and are not passed to
                    // GenerateOAuthSignature.
                    System.Uri fullUri = new Uri(boxUri + "?" + baseString + "&oauth_signature=" + HttpUtility.UrlEncode(oauth_signature) + accessToken + limits);

                    DBG.INFO(string.Format("HttpConnect.getInOutBoxOverview - Base String = {0}", fullUri.GetLeftPart(UriPartial.Path)));
                    byte[] buf = mWebClient.DownloadData(fullUri);

                    // Convert in memory buffer to UTF-8 string
                    xmlResponse = Encoding.UTF8.GetString(buf);
                }
            }
            catch (System.Exception e)
            {
                LastException = e;
            }

            return xmlResponse;
        }
        /// <summary>
        /// Returns the details of the outbox package.
        /// </summary>
        /// <param name="packageId">Which share to show</param>
        /// <param name="pStart">0-based start of share list</param>
        /// <param name="pLimit">Maximum returned</param>
        /// <param name="fStart">0-based start of file list</param>
        /// <param name="fLimit">maximum retuned</param>
        /// <param name="rStart">0-based start of recipient list</param>
        /// <param name="rLimit">maximum returned</param>
        /// <returns></returns>
        public string OutboxDetails(string packageId, int pStart, int pLimit, int fStart, int fLimit, int rStart, int rLimit)
        {
            mWebClient.Headers.Clear();
            mWebClient.QueryString.Clear();
            string xmlResponse = string.Empty;

            if (!IsRegistered())
            {
                DBG.VERBOSE("Not registered.");
                return xmlResponse;
            }

            mWebClient.Headers.Add(HttpRequestHeader.UserAgent, string.Format("{0} /{1} /Platform=1", ConfigManager.Instance.ProductName, VersionInfo.GetBuildVersion()));

            string limits = string.Empty;
            // Each filter is appended only when supplied: a non-empty package id, or any start or
            // limit of 0 or more. Unlike the overview helper, a limit of 0 is sent here, and -1 is
            // the way to omit a value. For example, ("p1", 0, -1, 10, 25, -1, -1) yields
            // "&package_id=p1&pstart=0&fstart=10&flimit=25". The package id is inserted without
            // URL encoding.
            if (!string.IsNullOrEmpty(packageId)) limits += string.Format("&package_id={0}", packageId);
            if (pStart >= 0) limits += string.Format("&pstart={0}", pStart);
            if (pLimit >= 0) limits += string.Format("&plimit={0}", pLimit);
            if (fStart >= 0) limits += string.Format("&fstart={0}", fStart);
            if (fLimit >= 0) limits += string.Format("&flimit={0}", fLimit);
            if (rStart >= 0) limits += string.Format("&rstart={0}", rStart);
            if (rLimit >= 0) limits += string.Format("&rlimit={0}", rLimit);

            try
            {
                string oauth_signature;
                string baseString;
                if (this.GenerateOAuthSignature(mSendOutboxDetailsUrl,
                    "GET",
                    ConfigManager.Instance.ConsumerKey,
                    ConfigManager.Instance.ConsumerSecret,
                    ConfigManager.Instance.AccessToken,
                    ConfigManager.Instance.AccessTokenSecret,
                    out baseString,
                    out oauth_signature))
                {
                    string accessToken = string.IsNullOrEmpty(ConfigManager.Instance.AccessToken) ? "" : "&oauth_token=" + ConfigManager.Instance.AccessToken;

                    // The filters come after the OAuth part, the signature and the token, and are
                    // not among the signature inputs.
                    System.Uri fullUri = new Uri(mSendOutboxDetailsUrl + "?" + baseString + "&oauth_signature=" + HttpUtility.UrlEncode(oauth_signature) + accessToken + limits);

                    DBG.INFO(string.Format("OutboxDetails - Base String = {0}", fullUri.GetLeftPart(UriPartial.Path)));
                    byte[] buf = mWebClient.DownloadData(fullUri);

                    // Convert in memory buffer to UTF-8 string
                    xmlResponse = Encoding.UTF8.GetString(buf);
                }
            }
            catch (System.Exception e)
            {
                LastException = e;
            }

            return xmlResponse;
        }
        /// <summary>
        /// Same request shape as OutboxDetails, sent to the inbox details endpoint and without the
        /// recipient range.
        /// </summary>
        public string InboxDetails(string packageId, int pStart, int pLimit, int fStart, int fLimit)
        {
            mWebClient.Headers.Clear();
            mWebClient.QueryString.Clear();
            string xmlResponse = string.Empty;

            if (!IsRegistered())
            {
                DBG.VERBOSE("Not registered.");
                return xmlResponse;
            }

            mWebClient.Headers.Add(HttpRequestHeader.UserAgent, string.Format("{0} /{1} /Platform=1", ConfigManager.Instance.ProductName, VersionInfo.GetBuildVersion()));

            string limits = string.Empty;
            // Same omission rule as OutboxDetails: a negative number or an empty package id leaves
            // that parameter out. For example, ("p2", -1, 50, -1, -1) gives
            // "&package_id=p2&plimit=50".
            if (!string.IsNullOrEmpty(packageId)) limits += string.Format("&package_id={0}", packageId);
            if (pStart >= 0) limits += string.Format("&pstart={0}", pStart);
            if (pLimit >= 0) limits += string.Format("&plimit={0}", pLimit);
            if (fStart >= 0) limits += string.Format("&fstart={0}", fStart);
            if (fLimit >= 0) limits += string.Format("&flimit={0}", fLimit);

            try
            {
                string oauth_signature;
                string baseString;
                if (this.GenerateOAuthSignature(mSendInboxDetailsUrl,
                    "GET",
                    ConfigManager.Instance.ConsumerKey,
                    ConfigManager.Instance.ConsumerSecret,
                    ConfigManager.Instance.AccessToken,
                    ConfigManager.Instance.AccessTokenSecret,
                    out baseString,
                    out oauth_signature))
                {
                    string accessToken = string.IsNullOrEmpty(ConfigManager.Instance.AccessToken) ? "" : "&oauth_token=" + ConfigManager.Instance.AccessToken;

                    System.Uri fullUri = new Uri(mSendInboxDetailsUrl + "?" + baseString + "&oauth_signature=" + HttpUtility.UrlEncode(oauth_signature) + accessToken + limits);

                    DBG.INFO(string.Format("OutboxDetails - Base String = {0}", fullUri.GetLeftPart(UriPartial.Path)));
                    byte[] buf = mWebClient.DownloadData(fullUri);

                    // Convert in memory buffer to UTF-8 string
                    xmlResponse = Encoding.UTF8.GetString(buf);
                }
            }
            catch (System.Exception e)
            {
                LastException = e;
            }

            return xmlResponse;
        }
        /// <summary>
        /// Requests the status of an outbox package. It can be filtered by one recipient address
        /// and by a file range.
        /// </summary>
        public string OutboxStatus(string packageId, string recipient, int fStart, int fLimit)
        {
            mWebClient.Headers.Clear();
            mWebClient.QueryString.Clear();
            string xmlResponse = string.Empty;

            if (!IsRegistered())
            {
                DBG.VERBOSE("Not registered.");
                return xmlResponse;
            }

            mWebClient.Headers.Add(HttpRequestHeader.UserAgent, string.Format("{0} /{1} /Platform=1", ConfigManager.Instance.ProductName, VersionInfo.GetBuildVersion()));

            string limits = string.Empty;
            if (!string.IsNullOrEmpty(packageId))   limits += string.Format("&package_id={0}", packageId);
            // The recipient address is inserted as given, without URL encoding. A null or empty
            // address leaves the filter out.
            if (!string.IsNullOrEmpty(recipient))   limits += string.Format("&recipient_email={0}", recipient);
            if (fStart >= 0)                        limits += string.Format("&fstart={0}", fStart);
            if (fLimit >= 0)                        limits += string.Format("&flimit={0}", fLimit);

            try
            {
                string oauth_signature;
                string baseString;
                if (this.GenerateOAuthSignature(mSendOutboxStatusUrl,
                    "GET",
                    ConfigManager.Instance.ConsumerKey,
                    ConfigManager.Instance.ConsumerSecret,
                    ConfigManager.Instance.AccessToken,
                    ConfigManager.Instance.AccessTokenSecret,
                    out baseString,
                    out oauth_signature))
                {
                    string accessToken = string.IsNullOrEmpty(ConfigManager.Instance.AccessToken) ? "" : "&oauth_token=" + ConfigManager.Instance.AccessToken;

                    System.Uri fullUri = new Uri(mSendOutboxStatusUrl + "?" + baseString + "&oauth_signature=" + HttpUtility.UrlEncode(oauth_signature) + accessToken + limits);

                    DBG.INFO(string.Format("OutboxDetails - Base String = {0}", fullUri.GetLeftPart(UriPartial.Path)));
                    byte[] buf = mWebClient.DownloadData(fullUri);

                    // Convert in memory buffer to UTF-8 string
                    xmlResponse = Encoding.UTF8.GetString(buf);
                }
            }
            catch (System.Exception e)
            {
                LastException = e;
            }

            return xmlResponse;
        }
        /// <summary>
        /// Inbox version of the status request. It takes only a package id and a file range, and a
        /// negative number drops that parameter.
        /// </summary>
        public string InboxStatus(string packageId, int fStart, int fLimit)
        {
            mWebClient.Headers.Clear();
            mWebClient.QueryString.Clear();
            string xmlResponse = string.Empty;

            if (!IsRegistered())
            {
                DBG.VERBOSE("Not registered.");
                return xmlResponse;
            }

            mWebClient.Headers.Add(HttpRequestHeader.UserAgent, string.Format("{0} /{1} /Platform=1", ConfigManager.Instance.ProductName, VersionInfo.GetBuildVersion()));

            string limits = string.Empty;
            if (!string.IsNullOrEmpty(packageId))   limits += string.Format("&package_id={0}", packageId);
            if (fStart >= 0)                        limits += string.Format("&fstart={0}", fStart);
            // A limit of 0 is still sent here, as in the details requests.
            if (fLimit >= 0)                        limits += string.Format("&flimit={0}", fLimit);

            try
            {
                string oauth_signature;
                string baseString;
                if (this.GenerateOAuthSignature(mSendInboxStatusUrl,
                    "GET",
                    ConfigManager.Instance.ConsumerKey,
                    ConfigManager.Instance.ConsumerSecret,
                    ConfigManager.Instance.AccessToken,
                    ConfigManager.Instance.AccessTokenSecret,
                    out baseString,
                    out oauth_signature))
                {
                    string accessToken = string.IsNullOrEmpty(ConfigManager.Instance.AccessToken) ? "" : "&oauth_token=" + ConfigManager.Instance.AccessToken;

                    System.Uri fullUri = new Uri(mSendInboxStatusUrl + "?" + baseString + "&oauth_signature=" + HttpUtility.UrlEncode(oauth_signature) + accessToken + limits);

                    DBG.INFO(string.Format("OutboxDetails - Base String = {0}", fullUri.GetLeftPart(UriPartial.Path)));
                    byte[] buf = mWebClient.DownloadData(fullUri);

                    // Convert in memory buffer to UTF-8 string
                    xmlResponse = Encoding.UTF8.GetString(buf);
                }
            }
            catch (System.Exception e)
            {
                LastException = e;
            }

            return xmlResponse;
        }
        /// <summary>
        /// Posts a new status code for one file of an inbox package. Like DeletePackage, it skips
        /// the registration check.
        /// </summary>
        public string UpdateInboxStatus(string packageId, string fileId, int statusCode)
        {
            string xmlResponse = string.Empty;

            mWebClient.Headers.Clear();
            mWebClient.QueryString.Clear();

            mWebClient.Headers.Add(HttpRequestHeader.UserAgent, string.Format("{0} /{1} /Platform=1", ConfigManager.Instance.ProductName, VersionInfo.GetBuildVersion()));

            NameValueCollection parms = new NameValueCollection();
            parms.Add("package_id", packageId);
            parms.Add("file_id", fileId);
            // The status is sent as decimal text, so 2 becomes "2". No range is checked here.
            parms.Add("status", statusCode.ToString());

            try
            {
                string oauth_signature;
                string baseString;
                if (this.GenerateOAuthSignature(mSendUpdateInboxStatusUrl,
                    "POST",
                    ConfigManager.Instance.ConsumerKey,
                    ConfigManager.Instance.ConsumerSecret,
                    ConfigManager.Instance.AccessToken,
                    ConfigManager.Instance.AccessTokenSecret,
                    out baseString,
                    out oauth_signature))
                {
                    string accessToken = string.IsNullOrEmpty(ConfigManager.Instance.AccessToken) ? "" : "&oauth_token=" + ConfigManager.Instance.AccessToken;

                    System.Uri fullUri = new Uri(mSendUpdateInboxStatusUrl + "?" + baseString + "&oauth_signature=" + HttpUtility.UrlEncode(oauth_signature) + accessToken);

                    DBG.INFO(string.Format("SendUpdateInboxStatus - Base String = {0}", fullUri.GetLeftPart(UriPartial.Path)));
                    // The three fields go in the POST body. As with CreatePackage, they are not
                    // among the signature inputs.
                    byte[] buf = mWebClient.UploadValues(fullUri, "POST", parms);

                    // Convert in memory buffer to UTF-8 string
                    xmlResponse = Encoding.UTF8.GetString(buf);
                }
            }
            catch (System.Exception e)
            {
                LastException = e;
            }

            return xmlResponse;
        }

        /// <summary>
        /// Removes members from a named share with an HTTP DELETE. All parameters ride in the query
        /// string, because the request body is empty.
        /// </summary>
        public string RemoveMember(string sharename, string emailList, int notify)
        {
            mWebClient.Headers.Clear();
            mWebClient.QueryString.Clear();
            // Uses the fixed share label and the Accept headers of the share-summary requests
            // rather than the product-name user agent.
            mWebClient.Headers.Add(HttpRequestHeader.UserAgent, string.Format("Gartelix Share /{0} /Platform=1", VersionInfo.GetBuildVersion()));
            mWebClient.Headers.Add(HttpRequestHeader.Accept, "*/*");
            mWebClient.Headers.Add(HttpRequestHeader.AcceptLanguage, "en-us");
            string xmlResponse = string.Empty;
            string postData = string.Empty;
            postData = "&share_name=" + HttpUtility.UrlEncode(sharename) + "&members=" + emailList.TrimStart(',').TrimEnd(',') + "&notify_members=" + notify;

            try
            {
                string oauth_signature;
                string baseString;
                // The signature is computed for DELETE, the same method that UploadString sends
                // below.
                if (this.GenerateOAuthSignature(mMembersUrl,
                    "DELETE",
                    ConfigManager.Instance.ConsumerKey,
                    ConfigManager.Instance.ConsumerSecret,
                    ConfigManager.Instance.AccessToken,
                    ConfigManager.Instance.AccessTokenSecret,
                    out baseString,
                    out oauth_signature))
                {
                    string accessToken = string.IsNullOrEmpty(ConfigManager.Instance.AccessToken) ? "" : "&oauth_token=" + ConfigManager.Instance.AccessToken;

                    System.Uri fullUri = new Uri(mMembersUrl + "?" + baseString + "&oauth_signature=" + HttpUtility.UrlEncode(oauth_signature) + accessToken + postData);

                    DBG.INFO(string.Format("RemoveMember - Base String = {0}", fullUri.GetLeftPart(UriPartial.Path)));
                    // UploadString returns the response as a string directly.
                    xmlResponse = mWebClient.UploadString(fullUri, "DELETE", string.Empty);
                }
            }
            catch (System.Exception error1)
            {
                // As in the other request methods, a failure leaves the empty result and is
                // recorded only in LastException.
                LastException = error1;
            }

            return xmlResponse;
        }
    }
}

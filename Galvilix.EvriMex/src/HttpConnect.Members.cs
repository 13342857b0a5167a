/*
 * Builds and sends OAuth-signed HTTP requests to the share server for membership, invitation,
 * summary, digest, listing, subscription and RSS calls, and downloads files, all through the one
 * shared mWebClient. Every request method follows the same path: reset the client's headers and
 * query string, set fixed headers, build the call's own parameters, ask GenerateOAuthSignature for
 * the signed query, then send the request and decode the reply as UTF-8. If signing fails, no
 * request is sent and the method returns its empty default. Any exception is caught and stored in
 * LastException rather than thrown. MaskToken hides the access token in every logged URL.
 */
using System;
using System.IO;
using System.Net;
using System.Web;
using System.Threading;
using System.Collections.Specialized;
using System.Windows.Forms;
using Galvilix.Utility;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;

namespace Galvilix.EvriMex
{
    public partial class HttpConnect : IDisposable
    {
        #region Public methods

        /// <summary>
        /// Removes the listed emails from a share with a signed DELETE request. It returns the
        /// server's reply text, or an empty string when signing fails or the request throws.
        /// </summary>
        public string UnjoinMember(string shareOwner, string shareName, string emailList)
        {
            string response = string.Empty;
            // mWebClient is shared by all these methods, so its headers and query string are
            // cleared first; without this, headers from an earlier call would still be set and a
            // second Add of the same header would append to the old value.
            mWebClient.Headers.Clear();
            mWebClient.QueryString.Clear();
            mWebClient.Headers.Add(HttpRequestHeader.UserAgent, string.Format("Northwind Share /{0} /Platform=1", VersionInfo.GetBuildVersion()));
            mWebClient.Headers.Add(HttpRequestHeader.Accept, "*/*");
            mWebClient.Headers.Add(HttpRequestHeader.AcceptLanguage, "en-us");
            Uri uri;
            string nonce = string.Empty;
            string signatureBaseString = string.Empty;
            string parameters = string.Empty;

            // share_owner is sent only when an owner is given; share_name and emails are always
            // sent.
            if (!string.IsNullOrEmpty(shareOwner))
            {
                parameters = "&share_owner=" + HttpUtility.UrlEncode(shareOwner);
            }

            parameters = parameters + "&share_name=" + HttpUtility.UrlEncode(shareName) + "&emails=" + emailList.TrimStart(',').TrimEnd(',');

            try
            {
                nonce = string.Empty;
                signatureBaseString = string.Empty;
                // The signature is computed for the bare URL and verb, and the call parameters are
                // not passed in. When this returns false, no request is made and response stays
                // empty.
                if (GenerateOAuthSignature(mDontJoinUrl, "DELETE",
                    ConfigManager.Instance.ConsumerKey, ConfigManager.Instance.ConsumerSecret,
                    ConfigManager.Instance.AccessToken, ConfigManager.Instance.AccessTokenSecret,
                    out signatureBaseString, out nonce))
                {
                    // The oauth_token pair is added only when an access token exists, so requests
                    // made without a token carry no empty oauth_token field.
                    string tokenParam = string.IsNullOrEmpty(ConfigManager.Instance.AccessToken) ? "" : ("&oauth_token=" + ConfigManager.Instance.AccessToken);

                    // The query is the signed string, then oauth_signature taken from the second
                    // out value and URL-encoded, then the token, then the call parameters, each of
                    // which begins with '&'.
                    uri = new Uri(mDontJoinUrl + "?" + signatureBaseString + "&oauth_signature=" + HttpUtility.UrlEncode(nonce) + tokenParam + parameters);

                    // MaskToken hides the access token before the URL goes to the log.
                    DBG.INFO(string.Format("UnjoinMember - Base String = {0}", MaskToken(uri.OriginalString)));
                    // UploadString with the DELETE verb and an empty body sends the request with
                    // every value in the query string and returns the reply as text.
                    response = mWebClient.UploadString(uri, "DELETE", string.Empty);
                    // Only this method marks the server status GOOD here, and it does so only
                    // after the DELETE returns without throwing.
                    ConfigManager.Instance.SetAppServerStatus(ConfigManager.ServerStatus.GOOD);
                }
            }
            catch (Exception ex)
            {
                // The exception is stored, not rethrown. This code sets LastException only on
                // failure, so a value from an earlier failure is still there after a later call
                // succeeds.
                this.LastException = ex;
            }
            return response;
        }

        /// <summary>
        /// Fetches a share's member list with a signed GET and returns the reply as a UTF-8 string,
        /// or an empty string on failure.
        /// </summary>
        public string GetMembers(string sharename)
        {
            string responseString = string.Empty;
            mWebClient.Headers.Clear();
            mWebClient.QueryString.Clear();

            string membersResponse = string.Empty;

            mWebClient.Headers.Add(HttpRequestHeader.UserAgent, string.Format("Northwind Share /{0} /Platform=1", VersionInfo.GetBuildVersion()));
            mWebClient.Headers.Add(HttpRequestHeader.Accept, "*/*");
            mWebClient.Headers.Add(HttpRequestHeader.AcceptLanguage, "en-us");

            string parameters = string.Empty;

            // HttpUtility.UrlEncode turns spaces into '+', so a share named "My Docs" is sent as
            // "&share_name=My+Docs".
            parameters = parameters + "&share_name=" + HttpUtility.UrlEncode(sharename);

            try
            {
                string nonce = string.Empty;
                string signatureBaseString = string.Empty;
                if (GenerateOAuthSignature(mMembersUrl, "GET",
                    ConfigManager.Instance.ConsumerKey, ConfigManager.Instance.ConsumerSecret,
                    ConfigManager.Instance.AccessToken, ConfigManager.Instance.AccessTokenSecret,
                    out signatureBaseString, out nonce))
                {
                    string tokenParam = string.IsNullOrEmpty(ConfigManager.Instance.AccessToken) ? "" : ("&oauth_token=" + ConfigManager.Instance.AccessToken);

                    Uri uri = new Uri(mMembersUrl + "?" + signatureBaseString + "&oauth_signature=" + HttpUtility.UrlEncode(nonce) + tokenParam + parameters);

                    DBG.VERBOSE(string.Format("GetMembers - Base String = {0}", MaskToken(uri.OriginalString)));

                    // DownloadData returns the raw reply bytes and throws on an HTTP error status,
                    // which the catch below turns into an empty result.
                    byte[] bytes = mWebClient.DownloadData(uri);
                    // The reply is decoded as UTF-8, as are the replies below.
                    membersResponse = System.Text.Encoding.UTF8.GetString(bytes);
                }
            }
            catch (Exception ex)
            {
                // Any exception leaves membersResponse empty; callers can check LastException to
                // tell a failed call from an empty reply.
                this.LastException = ex;
            }
            return membersResponse;
        }

        /// <summary>
        /// Fetches invitation details for a share with a signed GET and returns the reply text, or
        /// an empty string on failure.
        /// </summary>
        public string GetShareInvitationInfo(string shareOwner, string shareName)
        {
            string responseString = string.Empty;
            mWebClient.Headers.Clear();
            mWebClient.QueryString.Clear();
            string responseJson = string.Empty;
            mWebClient.Headers.Add(HttpRequestHeader.UserAgent, string.Format("Northwind Share /{0} /Platform=1", VersionInfo.GetBuildVersion()));
            mWebClient.Headers.Add(HttpRequestHeader.Accept, "*/*");
            mWebClient.Headers.Add(HttpRequestHeader.AcceptLanguage, "en-us");
            string parameters = string.Empty;
            // Unlike UnjoinMember, share_owner is always sent here, even when the owner is empty.
            parameters = parameters + "&share_owner=" + HttpUtility.UrlEncode(shareOwner);
            parameters = parameters + "&share_name=" + HttpUtility.UrlEncode(shareName);
            try
            {
                string nonce = string.Empty;
                string signatureBaseString = string.Empty;
                if (GenerateOAuthSignature(mInvitationInfoUrl, "GET",
                    ConfigManager.Instance.ConsumerKey, ConfigManager.Instance.ConsumerSecret,
                    ConfigManager.Instance.AccessToken, ConfigManager.Instance.AccessTokenSecret,
                    out signatureBaseString, out nonce))
                {
                    string tokenParam = string.IsNullOrEmpty(ConfigManager.Instance.AccessToken) ? "" : ("&oauth_token=" + ConfigManager.Instance.AccessToken);

                    Uri uri = new Uri(mInvitationInfoUrl + "?" + signatureBaseString + "&oauth_signature=" + HttpUtility.UrlEncode(nonce) + tokenParam + parameters);

                    DBG.VERBOSE(string.Format("GetShareInvitationInfo - Base String = {0}", MaskToken(uri.OriginalString)));

                    byte[] bytes = mWebClient.DownloadData(uri);
                    responseJson = System.Text.Encoding.UTF8.GetString(bytes);
                }
            }
            catch (Exception ex)
            {
                this.LastException = ex;
            }
            return responseJson;
        }

        /// <summary>
        /// Fetches a summary for a user's share with a signed GET and returns the reply text, or an
        /// empty string on failure.
        /// </summary>
        public string GetShareSummary(string username, string sharename)
        {
            string responseString = string.Empty;
            mWebClient.Headers.Clear();
            mWebClient.QueryString.Clear();
            string responseJson = string.Empty;
            mWebClient.Headers.Add(System.Net.HttpRequestHeader.UserAgent, string.Format("Northwind Share /{0} /Platform=1", VersionInfo.GetBuildVersion()));
            mWebClient.Headers.Add(HttpRequestHeader.Accept, "*/*");
            mWebClient.Headers.Add(System.Net.HttpRequestHeader.AcceptLanguage, "en-us");
            string parameters = string.Empty;
            // This assignment replaces the empty string rather than appending to it, so user_name
            // is always the first parameter.
            parameters = "&user_name=" + username;
            parameters = parameters + "&share_name=" + HttpUtility.UrlEncode(sharename);
            try
            {
                string nonce = string.Empty;
                string signatureBaseString = string.Empty;
                if (GenerateOAuthSignature(mGetSummaryUrl, "GET",
                    ConfigManager.Instance.ConsumerKey, ConfigManager.Instance.ConsumerSecret,
                    ConfigManager.Instance.AccessToken, ConfigManager.Instance.AccessTokenSecret,
                    out signatureBaseString, out nonce))
                {
                    string tokenParam = string.IsNullOrEmpty(ConfigManager.Instance.AccessToken) ? "" : ("&oauth_token=" + ConfigManager.Instance.AccessToken);

                    Uri uri = new Uri(mGetSummaryUrl + "?" + signatureBaseString + "&oauth_signature=" + HttpUtility.UrlEncode(nonce) + tokenParam + parameters);

                    DBG.VERBOSE(string.Format("GetShareSummary - Base String = {0}", MaskToken(uri.OriginalString)));

                    byte[] bytes = mWebClient.DownloadData(uri);
                    responseJson = System.Text.Encoding.UTF8.GetString(bytes);
                }
            }
            catch (Exception ex)
            {
                this.LastException = ex;
            }
            return responseJson;
        }

        /// <summary>
        /// Get the Rss list of all the update notifications
        /// </summary>
        public string DownloadRssFeed(string rssFeedUrl)
        {
            // The feed URL comes from the caller instead of a field, and no parameters are added
            // beyond the OAuth ones.
            string responseString = string.Empty;

            try
            {
                string nonce = string.Empty;
                string signatureBaseString = string.Empty;

                // The header reset sits inside the try here, so a failure while setting headers is
                // caught like any other.
                mWebClient.Headers.Clear();
                mWebClient.QueryString.Clear();
                mWebClient.Headers.Add(HttpRequestHeader.UserAgent, string.Format("Northwind Share /{0} /Platform=1", VersionInfo.GetBuildVersion()));
                mWebClient.Headers.Add(HttpRequestHeader.Accept, "*/*");
                mWebClient.Headers.Add(HttpRequestHeader.AcceptLanguage, "en-us");

                if (GenerateOAuthSignature(rssFeedUrl,
                     Constants.HttpVerbs.GET.ToString(), ConfigManager.Instance.ConsumerKey, ConfigManager.Instance.ConsumerSecret,
                     ConfigManager.Instance.AccessToken, ConfigManager.Instance.AccessTokenSecret,
                     out  signatureBaseString, out  nonce))
                {
                    string tokenParam = string.IsNullOrEmpty(ConfigManager.Instance.AccessToken) ? "" : ("&oauth_token=" + ConfigManager.Instance.AccessToken);

                    // Any query string already in rssFeedUrl would be followed by a second '?'.
                    Uri uri = new Uri(rssFeedUrl + "?" + signatureBaseString + "&oauth_signature=" + HttpUtility.UrlEncode(nonce) + tokenParam);

                    DBG.VERBOSE(string.Format("DownloadRssFeed - Base String = {0}", MaskToken(uri.OriginalString)));

                    byte[] bytes = mWebClient.DownloadData(uri);
                    responseString = System.Text.Encoding.UTF8.GetString(bytes);
                }
            }
            catch (Exception ex)
            {
                // A malformed feed URL makes the Uri constructor throw UriFormatException, which
                // derives from FormatException. The method then returns the literal text
                // "FormatException" instead of an empty string, so callers can tell a bad URL from
                // other failures.
                if (ex is FormatException)
                {
                    responseString = "FormatException";
                }
                this.LastException = ex;
            }
            return responseString;
        }

        /// <summary>
        /// Adds or removes a subscription, depending on the verb in method. POST sends the values
        /// as a form body and DELETE sends them in the query string. Any other verb is signed, but
        /// no request is sent and the method returns an empty string.
        /// </summary>
        public string UpdateSubscription(string method, string userName, string emailList, string json)
        {
            string responseString = string.Empty;

            mWebClient.Headers.Clear();
            mWebClient.QueryString.Clear();
            mWebClient.Headers.Add(HttpRequestHeader.UserAgent, string.Format("Northwind Share /{0} /Platform=1", VersionInfo.GetBuildVersion()));
            mWebClient.Headers.Add(HttpRequestHeader.Accept, "*/*");
            mWebClient.Headers.Add(HttpRequestHeader.AcceptLanguage, "en-us");

            string publishResult = string.Empty;

            // These form values are only used by the POST branch.
            NameValueCollection parameters = new NameValueCollection();
            parameters.Add("user_name", userName);
            parameters.Add("emails", emailList);
            parameters.Add("subscription", json);

            try
            {
                string nonce = string.Empty;
                string signatureBaseString = string.Empty;
                if (GenerateOAuthSignature(mSubscriptionUrl, method,
                    ConfigManager.Instance.ConsumerKey, ConfigManager.Instance.ConsumerSecret,
                    ConfigManager.Instance.AccessToken, ConfigManager.Instance.AccessTokenSecret,
                    out signatureBaseString, out nonce))
                {
                    string tokenParam = string.IsNullOrEmpty(ConfigManager.Instance.AccessToken) ? "" : ("&oauth_token=" + ConfigManager.Instance.AccessToken);

                    string parameterString = string.Empty;
                    // For DELETE the values are joined into the query as they are, without URL
                    // encoding; for POST, parameterString stays empty so the values are not sent
                    // twice.
                    if (method == "DELETE")
                    {
                        parameterString = "&user_name=" + userName + "&emails=" + emailList + "&subscription=" + json;
                    }
                    Uri uri = new Uri(mSubscriptionUrl + "?" + signatureBaseString + "&oauth_signature=" + HttpUtility.UrlEncode(nonce) + tokenParam + parameterString);
                    DBG.INFO(string.Format("UpdateSubscription - Base String = {0}", MaskToken(uri.OriginalString)));

                    // The verb is compared exactly, so "post" in lower case matches neither branch
                    // and sends nothing.
                    if (method == "POST")
                    {
                        // UploadValues encodes the collection as a form body, which for POST goes
                        // out as application/x-www-form-urlencoded by default, and returns the
                        // reply bytes.
                        byte[] bytes = mWebClient.UploadValues(uri, method, parameters);
                        responseString = System.Text.Encoding.UTF8.GetString(bytes);
                    }
                    else if (method == "DELETE")
                    {
                        // The DELETE body is empty, and the reply is returned as text without the
                        // UTF-8 decode used for POST.
                        responseString = mWebClient.UploadString(uri, "DELETE", string.Empty);
                    }
                }
            }
            catch (Exception ex)
            {
                this.LastException = ex;
            }
            return responseString;
        }

        /// <summary>
        /// Fetches the digest of one file named by its path code, with a signed GET to
        /// mFileDigestUrl, and returns the reply text or an empty string on failure.
        /// </summary>
        public string GetFileDigest(string pathcode)
        {
            string responseString = string.Empty;
            mWebClient.Headers.Clear();
            mWebClient.QueryString.Clear();
            string responseJson = string.Empty;
            string parameters = "&pathcode=" + HttpUtility.UrlEncode(pathcode);
            mWebClient.Headers.Add(HttpRequestHeader.UserAgent, string.Format("Northwind Share /{0} /Platform=1", VersionInfo.GetBuildVersion()));
            mWebClient.Headers.Add(HttpRequestHeader.Accept, "*/*");
            mWebClient.Headers.Add(HttpRequestHeader.AcceptLanguage, "en-us");
            try
            {
                string nonce = string.Empty;
                string signatureBaseString = string.Empty;
                if (GenerateOAuthSignature(mFileDigestUrl, "GET",
                    ConfigManager.Instance.ConsumerKey, ConfigManager.Instance.ConsumerSecret,
                    ConfigManager.Instance.AccessToken, ConfigManager.Instance.AccessTokenSecret,
                    out signatureBaseString, out nonce))
                {
                    string tokenParam = string.IsNullOrEmpty(ConfigManager.Instance.AccessToken) ? "" : ("&oauth_token=" + ConfigManager.Instance.AccessToken);
                    Uri uri = new Uri(mFileDigestUrl + "?" + signatureBaseString + "&oauth_signature=" + HttpUtility.UrlEncode(nonce) + tokenParam + parameters);
                    DBG.INFO(string.Format("GetFileDigest - Base String = {0}", MaskToken(uri.OriginalString)));
                    byte[] bytes = mWebClient.DownloadData(uri);
                    responseJson = System.Text.Encoding.UTF8.GetString(bytes);
                }
            }
            catch (Exception ex)
            {
                this.LastException = ex;
            }
            return responseJson;
        }

        /// <summary>
        /// Same endpoint as the path-code overload, but the file is named by owner, share and file
        /// name, all URL-encoded.
        /// </summary>
        public string GetFileDigest(string ownerName, string shareName, string fileName)
        {
            string responseString = string.Empty;
            mWebClient.Headers.Clear();
            mWebClient.QueryString.Clear();
            string responseJson = string.Empty;
            string parameters = "&share_owner=" + HttpUtility.UrlEncode(ownerName);
            parameters = parameters + "&share_name=" + HttpUtility.UrlEncode(shareName);
            parameters = parameters + "&file_name=" + HttpUtility.UrlEncode(fileName);
            mWebClient.Headers.Add(HttpRequestHeader.UserAgent, string.Format("Northwind Share /{0} /Platform=1", VersionInfo.GetBuildVersion()));
            mWebClient.Headers.Add(HttpRequestHeader.Accept, "*/*");
            mWebClient.Headers.Add(HttpRequestHeader.AcceptLanguage, "en-us");
            try
            {
                string nonce = string.Empty;
                string signatureBaseString = string.Empty;
                if (GenerateOAuthSignature(mFileDigestUrl, "GET",
                    ConfigManager.Instance.ConsumerKey, ConfigManager.Instance.ConsumerSecret,
                    ConfigManager.Instance.AccessToken, ConfigManager.Instance.AccessTokenSecret,
                    out signatureBaseString, out nonce))
                {
                    string tokenParam = string.IsNullOrEmpty(ConfigManager.Instance.AccessToken) ? "" : ("&oauth_token=" + ConfigManager.Instance.AccessToken);
                    Uri uri = new Uri(mFileDigestUrl + "?" + signatureBaseString + "&oauth_signature=" + HttpUtility.UrlEncode(nonce) + tokenParam + parameters);
                    DBG.INFO(string.Format("GetFileDigest - Base String = {0}", MaskToken(uri.OriginalString)));
                    byte[] bytes = mWebClient.DownloadData(uri);
                    responseJson = System.Text.Encoding.UTF8.GetString(bytes);
                }
            }
            catch (Exception ex)
            {
                this.LastException = ex;
            }
            return responseJson;
        }

        /// <summary>
        /// Fetches one page of a share's digest with a signed GET. startIndex selects where the
        /// page starts.
        /// </summary>
        public string GetShareDigest(string ownerName, string shareName, int startIndex)
        {
            string responseString = string.Empty;
            mWebClient.Headers.Clear();
            mWebClient.QueryString.Clear();
            string responseJson = string.Empty;
            string parameters = "&share_owner=" + HttpUtility.UrlEncode(ownerName);
            parameters = parameters + "&share_name=" + HttpUtility.UrlEncode(shareName);
            // The integer is appended in its default text form, so 20 gives "&start_index=20".
            parameters = parameters + "&start_index=" + startIndex;
            mWebClient.Headers.Add(HttpRequestHeader.UserAgent, string.Format("Northwind Share /{0} /Platform=1", VersionInfo.GetBuildVersion()));
            mWebClient.Headers.Add(HttpRequestHeader.Accept, "*/*");
            mWebClient.Headers.Add(HttpRequestHeader.AcceptLanguage, "en-us");
            try
            {
                string nonce = string.Empty;
                string signatureBaseString = string.Empty;
                if (GenerateOAuthSignature(mShareDigestUrl, "GET",
                    ConfigManager.Instance.ConsumerKey, ConfigManager.Instance.ConsumerSecret,
                    ConfigManager.Instance.AccessToken, ConfigManager.Instance.AccessTokenSecret,
                    out signatureBaseString, out nonce))
                {
                    string tokenParam = string.IsNullOrEmpty(ConfigManager.Instance.AccessToken) ? "" : ("&oauth_token=" + ConfigManager.Instance.AccessToken);
                    Uri uri = new Uri(mShareDigestUrl + "?" + signatureBaseString + "&oauth_signature=" + HttpUtility.UrlEncode(nonce) + tokenParam + parameters);
                    DBG.INFO(string.Format("GetShareDigest - Base String = {0}", MaskToken(uri.OriginalString)));
                    byte[] bytes = mWebClient.DownloadData(uri);
                    responseJson = System.Text.Encoding.UTF8.GetString(bytes);
                }
            }
            catch (Exception ex)
            {
                this.LastException = ex;
            }
            return responseJson;
        }

        /// <summary>
        /// Fetches a user-name list from mInviteUsersUrl with a signed GET, with no call parameters
        /// beyond the OAuth ones. It returns the reply text, or an empty string on failure.
        /// </summary>
        public string ListUserNames()
        {
            string responseString = string.Empty;
            mWebClient.Headers.Clear();
            mWebClient.QueryString.Clear();

            string responseJson = string.Empty;

            mWebClient.Headers.Add(HttpRequestHeader.UserAgent, string.Format("Northwind Share /{0} /Platform=1", VersionInfo.GetBuildVersion()));
            mWebClient.Headers.Add(HttpRequestHeader.Accept, "*/*");
            mWebClient.Headers.Add(HttpRequestHeader.AcceptLanguage, "en-us");

            try
            {
                string nonce = string.Empty;
                string signatureBaseString = string.Empty;
                if (GenerateOAuthSignature(mInviteUsersUrl, "GET",
                    ConfigManager.Instance.ConsumerKey, ConfigManager.Instance.ConsumerSecret,
                    ConfigManager.Instance.AccessToken, ConfigManager.Instance.AccessTokenSecret,
                    out signatureBaseString, out nonce))
                {
                    string tokenParam = string.IsNullOrEmpty(ConfigManager.Instance.AccessToken) ? "" : ("&oauth_token=" + ConfigManager.Instance.AccessToken);

                    Uri uri = new Uri(mInviteUsersUrl + "?" + signatureBaseString + "&oauth_signature=" + HttpUtility.UrlEncode(nonce) + tokenParam);

                    DBG.INFO(string.Format("ListUserNames - Base String = {0}", MaskToken(uri.OriginalString)));

                    byte[] bytes = mWebClient.DownloadData(uri);
                    responseJson = System.Text.Encoding.UTF8.GetString(bytes);
                }
            }
            catch (Exception ex)
            {
                this.LastException = ex;
            }
            return responseJson;
        }

        /// <summary>
        /// Lists shares for the given emails, read either as owners or as recipients, and returns
        /// the reply text or an empty string on failure.
        /// </summary>
        public string ListShare(string emailList, bool getOwnersShares)
        {
            string responseString = string.Empty;
            mWebClient.Headers.Clear();
            mWebClient.QueryString.Clear();
            string responseJson = string.Empty;
            mWebClient.Headers.Add(HttpRequestHeader.UserAgent, string.Format("Northwind Share /{0} /Platform=1", VersionInfo.GetBuildVersion()));
            mWebClient.Headers.Add(HttpRequestHeader.Accept, "*/*");
            mWebClient.Headers.Add(HttpRequestHeader.AcceptLanguage, "en-us");
            string parameters = string.Empty;
            // The flag picks the query key, owner_emails when true and recipient_emails when
            // false; the email list is appended as it is.
            if (getOwnersShares)
            {
                parameters = "&owner_emails=" + emailList;
            }
            else
            {
                parameters = "&recipient_emails=" + emailList;
            }
            try
            {
                string nonce = string.Empty;
                string signatureBaseString = string.Empty;
                if (GenerateOAuthSignature(mListUrl, Constants.HttpVerbs.GET.ToString(),
                    ConfigManager.Instance.ConsumerKey, ConfigManager.Instance.ConsumerSecret,
                    ConfigManager.Instance.AccessToken, ConfigManager.Instance.AccessTokenSecret,
                    out signatureBaseString, out nonce))
                {
                    string tokenParam = string.IsNullOrEmpty(ConfigManager.Instance.AccessToken) ? "" : ("&oauth_token=" + ConfigManager.Instance.AccessToken);

                    Uri uri = new Uri(mListUrl + "?" + signatureBaseString + "&oauth_signature=" + HttpUtility.UrlEncode(nonce) + tokenParam + parameters);

                    DBG.INFO(string.Format("ListShare - Base String = {0}", MaskToken(uri.OriginalString)));

                    byte[] bytes = mWebClient.DownloadData(uri);
                    responseJson = System.Text.Encoding.UTF8.GetString(bytes);
                }
            }
            catch (Exception ex)
            {
                this.LastException = ex;
            }
            return responseJson;
        }

        /// <summary>
        /// Downloads source to destination and blocks until the transfer ends. It returns true only
        /// when the saved file is non-empty and its detected MIME type is empty or names image,
        /// video or audio. Signing failures, exceptions and files that fail these checks all return
        /// false.
        /// </summary>
        public bool DownloadFile(string source, string destination, string fileName, long fileSize, ProgressDelegate downloadDelegate)
        {
            bool result = false;

            // Only the first non-null delegate passed is stored; a later call cannot replace one
            // that is already set.
            if (mProgressDelegate == null && downloadDelegate != null)
                mProgressDelegate = downloadDelegate;

            HttpUtility.UrlDecode(fileName);
            // These values are reset before each download; without resetting mDownloaded, the wait
            // loop below would end at once because of an earlier transfer's value.
            mDownloaded = false;
            mCurrentTransferFileProgress = 0;
            mCurrentTransferFileStartTime = DateTime.Now;

            // -1 means the size was not checked; it becomes 0 only when the saved file is found to
            // be empty.
            int DownloadedFileSize = -1;

            try
            {
                string nonce = string.Empty;
                string signatureBaseString = string.Empty;
                // If signing fails, no download starts and the method returns false.
                if (GenerateOAuthSignature(source, Constants.HttpVerbs.GET.ToString(),
                        ConfigManager.Instance.ConsumerKey, ConfigManager.Instance.ConsumerSecret,
                        ConfigManager.Instance.AccessToken, ConfigManager.Instance.AccessTokenSecret,
                        out signatureBaseString, out nonce))
                {
                    HttpUtility.UrlDecode(source);

                    // The destination folder is created first so the async download has a place to
                    // write the file.
                    if (Directory.Exists(Path.GetDirectoryName(destination)) == false)
                        Directory.CreateDirectory(Path.GetDirectoryName(destination));

                    string tokenParam = !string.IsNullOrEmpty(ConfigManager.Instance.AccessToken) ? ("&oauth_token=" + ConfigManager.Instance.AccessToken) : "";

                    Uri uri = new Uri(source + "?" + signatureBaseString + "&oauth_signature=" + HttpUtility.UrlEncode(nonce) + tokenParam);

                    DBG.VERBOSE("Download URI : " + MaskToken(uri.OriginalString));

                    DownloadInfo downloadInfo = new DownloadInfo(fileName, fileSize);
                    // DownloadInfo with the file name and expected size is passed as the async
                    // user state, so events for this transfer carry it.
                    mWebClient.DownloadFileAsync(uri, destination, downloadInfo);

                    // The loop ends only when mDownloaded turns true. DoEvents pumps this thread's
                    // message queue so that queued events, such as the async client's, can run,
                    // and each pass sleeps one second.
                    while (mDownloaded == false)
                    {
                        System.Windows.Forms.Application.DoEvents();

                        // When the server status turns BROKEN mid-transfer, StopTransfers is
                        // called on every pass until mDownloaded becomes true.
                        if (ConfigManager.Instance.App_Server_Status.Contains(((ConfigManager.ServerStatus.BROKEN).ToString()))) //System becoming broken wile running
                            StopTransfers();

                        Thread.Sleep(1000);
                    }

                    // Success starts as true only when the destination folder exists; the checks
                    // below can only lower it.
                    if (System.IO.Directory.Exists(System.IO.Path.GetDirectoryName(destination)))
                    {
                        result = true;

                        try
                        {
                            // An empty saved file fails the download and is noted in
                            // DownloadedFileSize for the log below.
                            FileStream file = System.IO.File.OpenRead(destination);
                            if (file != null && file.Length == 0)
                            {
                                DownloadedFileSize = 0;
                                result = false;
                            }
                            file.Close();

                            // A MIME type that names none of image, video or audio fails the
                            // download. For example, "text/html" gives false, "image/jpeg" keeps
                            // true, and an empty or null result keeps true.
                            string mimeType = FileMimeTypeUtil.CheckType(destination);
                            if (!string.IsNullOrEmpty(mimeType) &&
                                !mimeType.ToLower().Contains("image") &&
                                !mimeType.ToLower().Contains("video") &&
                                !mimeType.ToLower().Contains("audio"))
                            {
                                result = false;
                            }
                        }
                        catch (Exception ex)
                        {
                            // A failure while opening or checking the file is logged and fails
                            // the download.
                            DBG.ERROR("HttpConnect::DownloadFile() -- Checking file mime type failed" + ex.ToString());
                            result = false;
                        }
                    }
                }

                // This repeats the empty-file failure so that it is logged, since the inner check
                // sets result but writes no log line.
                if (DownloadedFileSize == 0)
                {
                    result = false;
                    DBG.INFO("HttpConnect::DownloadFile() DownloadedFileSize " + DownloadedFileSize);
                }
            }
            catch (Exception ex)
            {
                // Errors from signing, creating the folder, building the URI or starting the
                // download end up here and give false.
                DBG.ERROR(ex.ToString());

                result = false;
                this.LastException = ex;
            }

            return result;
        }

        /// <summary>
        /// Works like the other DownloadFile overload, but reports progress through
        /// ProgressDelegateEx together with the share and owner details.
        /// </summary>
        public bool DownloadFile(string uniqueName, string shareName, string shareOwner, string fileOwner, string source, string destination, string fileName, long fileSize, ProgressDelegateEx downloadDelegate)
        {
            bool result = false;
            // The delegate and mDownloadProgressInfo are set together, and only when no delegate
            // is stored yet. Later calls keep the first call's progress info, including its unique
            // name and destination.
            if (mProgressDelegateEx == null && downloadDelegate != null)
            {
                mProgressDelegateEx = downloadDelegate;
                mDownloadProgressInfo = new DownloadProgressInfo(uniqueName, shareName, shareOwner, fileOwner, destination, Path.GetFileName(destination), 0);
            }
            HttpUtility.UrlDecode(fileName);
            mDownloaded = false;
            mCurrentTransferFileProgress = 0;
            mCurrentTransferFileStartTime = DateTime.Now;

            int DownloadedFileSize = -1;

            try
            {
                string nonce = string.Empty;
                string signatureBaseString = string.Empty;
                if (GenerateOAuthSignature(source, Constants.HttpVerbs.GET.ToString(),
                        ConfigManager.Instance.ConsumerKey, ConfigManager.Instance.ConsumerSecret,
                        ConfigManager.Instance.AccessToken, ConfigManager.Instance.AccessTokenSecret,
                        out  signatureBaseString, out  nonce))
                {
                    HttpUtility.UrlDecode(source);

                    if (Directory.Exists(Path.GetDirectoryName(destination)) == false)
                        Directory.CreateDirectory(Path.GetDirectoryName(destination));

                    string tokenParam = !string.IsNullOrEmpty(ConfigManager.Instance.AccessToken) ? ("&oauth_token=" + ConfigManager.Instance.AccessToken) : "";

                    Uri uri = new Uri(source + "?" + signatureBaseString + "&oauth_signature=" + HttpUtility.UrlEncode(nonce) + tokenParam);

                    DBG.VERBOSE("Download URI : " + MaskToken(uri.OriginalString));

                    DownloadInfo downloadInfo = new DownloadInfo(fileName, fileSize);
                    // The async download and the wait loop work as in the first overload; the
                    // result checks below are also the same.
                    mWebClient.DownloadFileAsync(uri, destination, downloadInfo);

                    while (mDownloaded == false)
                    {
                        System.Windows.Forms.Application.DoEvents();

                        if (ConfigManager.Instance.App_Server_Status.Contains(((ConfigManager.ServerStatus.BROKEN).ToString()))) //System becoming broken wile running
                            StopTransfers();

                        Thread.Sleep(1000);
                    }

                    // As in the first overload, result starts true only when the folder exists,
                    // then fails on an empty file, a MIME type outside image, video and audio, or
                    // any error while checking.
                    if (System.IO.Directory.Exists(System.IO.Path.GetDirectoryName(destination)))
                    {
                        result = true;

                        try
                        {
                            FileStream file = System.IO.File.OpenRead(destination);
                            if (file != null && file.Length == 0)
                            {
                                DownloadedFileSize = 0;
                                result = false;
                            }
                            file.Close();

                            string mimeType = FileMimeTypeUtil.CheckType(destination);
                            if (!string.IsNullOrEmpty(mimeType) &&
                                !mimeType.ToLower().Contains("image") &&
                                !mimeType.ToLower().Contains("video") &&
                                !mimeType.ToLower().Contains("audio"))
                            {
                                result = false;
                            }
                        }
                        catch (Exception ex)
                        {
                            DBG.ERROR("HttpConnect::DownloadFile() -- Checking file mime type failed" + ex.ToString());
                            result = false;
                        }
                    }
                }

                // This repeats the empty-file failure so that it gets an INFO log line.
                if (DownloadedFileSize == 0)
                {
                    result = false;
                    DBG.INFO("HttpConnect::DownloadFile() DownloadedFileSize " + DownloadedFileSize);
                }
            }
            catch (Exception ex)
            {
                // Any outer failure is logged and stored in LastException, and false is returned.
                DBG.ERROR(ex.ToString());

                result = false;
                this.LastException = ex;
            }

            return result;
        }

        #endregion

        /// <summary>
        /// Replaces every occurrence of the current access token in url with "***" before logging.
        /// For example, "...&amp;oauth_token=abc123&amp;share_name=x" becomes
        /// "...&amp;oauth_token=***&amp;share_name=x". A null or empty url, or a missing token,
        /// returns url unchanged, which also avoids calling Replace with an empty search string.
        /// </summary>
        private static string MaskToken(string url)
        {
            string token = ConfigManager.Instance.AccessToken;
            if (string.IsNullOrEmpty(url) || string.IsNullOrEmpty(token))
                return url;
            return url.Replace(token, "***");
        }
    }
}

/*
 * Performs the client's HTTP calls to the service: downloading sent files and invitation
 * thumbnails, deleting files, shares and subscription plans, creating and changing plans, reading
 * account info, and checking whether the service can be reached. The request methods share one
 * WebClient, mWebClient. Each one clears the client's headers, sets user agent, accept and
 * language, and gets a signed query prefix and signature from GenerateOAuthSignature for its
 * endpoint and HTTP method. It then appends those and its own parameters to build the request URI.
 * Errors are caught and returned as false, null or an empty string, mostly with the exception kept
 * in LastException. File downloads run asynchronously while the calling thread polls mDownloaded
 * and pumps Windows messages; the nested WebClient subclass turns off keep-alive and applies an
 * adjustable timeout to each HTTP request.
 */
using System;
using System.Net;
using System.IO;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Security.Cryptography;
using System.Text;
using System.Drawing;
using System.Drawing.Imaging;
using System.Web;
using System.Threading;
using Galvilix.Utility;
using System.Windows.Forms;
using System.Runtime.Remoting.Messaging;

namespace Galvilix.EvriMex
{
    /// <summary>
    /// This class is the implementation of the HttpConnect object
    /// </summary>      
    public partial class HttpConnect : IDisposable
    {
        /// <summary>
        /// WebClient subclass that rebuilds every HTTP request with keep-alive off and a timeout it
        /// controls, so callers can lengthen the timeout between attempts without replacing the
        /// client.
        /// </summary>
        private class WebClientNoKeepAlive : WebClient
        {
            /// <summary>
            /// Timeout in milliseconds for the next request built. It starts from the shared
            /// settings value when the client is constructed and is changed only through the two
            /// methods below.
            /// </summary>
            private int mWebClientTimeout = AutoShareSettingsManager.Instance.WebClientTimeout;

            /// <summary>
            /// Adds ten seconds to the timeout and returns the new value. If the setting was 30000,
            /// the first call returns 40000 and the second returns 50000; repeated calls keep
            /// growing it with no upper bound.
            /// </summary>
            public int IncreaseTimeout()
            {
                mWebClientTimeout = mWebClientTimeout + 10000;
                return mWebClientTimeout;
            }

            /// <summary>
            /// Replaces the timeout outright, for example to undo earlier IncreaseTimeout calls
            /// before a fresh transfer.
            /// </summary>
            public void SetInitialTimeout(int milliSeconds)
            {
                mWebClientTimeout = milliSeconds;
            }

            protected override WebRequest GetWebRequest(Uri address)
            {
                // The headers gathered on this first request are the ones WebClient copied from
                // its own Headers collection; they are the source for the copy below.
                WebRequest request = base.GetWebRequest(address);
                WebHeaderCollection header = request.Headers;

                if (request is HttpWebRequest)
                {
                    // A second request is taken from the base class and the gathered headers are
                    // moved onto it one by one. HttpWebRequest rejects restricted headers such as
                    // Accept, Content-Type, Expect, Referer, Transfer-Encoding and User-Agent
                    // through its header collection, so those go through their matching
                    // properties.
                    HttpWebRequest httpWebRequest = (HttpWebRequest)base.GetWebRequest(address);
                    // Field names are compared in upper case, so "accept", "Accept" and "ACCEPT"
                    // all reach the same branch.
                    foreach (string field in header)
                    {
                        if (field.ToUpper().Equals("ACCEPT"))
                        {
                            httpWebRequest.Accept = header[field];
                        }
                        else if (field.ToUpper().Equals("CONTENT-TYPE"))
                        {
                            httpWebRequest.ContentType = header[field];
                        }
                        else if (field.ToUpper().Equals("EXPECT"))
                        {
                            httpWebRequest.Expect = header[field];
                        }
                        else if (field.ToUpper().Equals("IF-MODIFIED-SINCE"))
                        {
                            // The If-Modified-Since value must parse with Convert.ToDateTime; a
                            // value it cannot read throws FormatException out of GetWebRequest and
                            // the request is never sent.
                            httpWebRequest.IfModifiedSince = Convert.ToDateTime(header[field]);
                        }
                        else if (field.ToUpper().Equals("REFERER"))
                        {
                            httpWebRequest.Referer = header[field];
                        }
                        else if (field.ToUpper().Equals("TRANSFER-ENCODING"))
                        {
                            httpWebRequest.TransferEncoding = header[field];
                        }
                        else if (field.ToUpper().Equals("USER-AGENT"))
                        {
                            httpWebRequest.UserAgent = header[field];
                        }
                        else if (!field.ToUpper().Equals("DATE") && !field.ToUpper().Equals("HOST") &&
                            !field.ToUpper().Equals("RANGE") && !field.ToUpper().Equals("CONNECTION") &&
                            !field.ToUpper().Equals("CONTENT-LENGTH"))
                        {
                            // Only reached for headers outside the restricted ones handled above
                            // and outside Date, Host, Range, Connection and Content-Length. Those
                            // five get no assignment at all, so they are dropped from the rebuilt
                            // request.
                            httpWebRequest.Headers[field] = header[field];
                        }
                    }
                    // Keep-alive can only be switched off through this property because Connection
                    // is a restricted header. Each request then closes its connection once the
                    // response is read.
                    httpWebRequest.KeepAlive = false;
                    // The timeout is read when the request is built, so a change made through
                    // IncreaseTimeout or SetInitialTimeout applies to the next request, not one
                    // already under way.
                    httpWebRequest.Timeout = mWebClientTimeout;
                    request = httpWebRequest;
                }
                // Requests for other schemes come back as the base class built them, with neither
                // the timeout nor the keep-alive setting.
                return request;
            }
        }

        /// <summary>
        /// This function downloads a specified url to the local file system
        /// </summary>
        /// <returns>Returns true on success.</returns>
        public bool DownloadSendFile(string source, string destination, string fileName, long fileSize, ProgressDelegate downloadDelegate)
        {
            // Downloads source to the destination path and blocks until the asynchronous transfer
            // ends. It returns true only when the request could be signed, the destination folder
            // exists afterwards and the saved file is not empty.
            bool returnVal = false;
            // A progress delegate given on an earlier call is kept, so the one passed here is used
            // only when none is stored yet.
            if (mProgressDelegate == null && downloadDelegate != null)
            {
                mProgressDelegate = downloadDelegate;
            }
            string decodedfile = HttpUtility.UrlDecode(fileName);
           
                // Headers persist on the shared client between calls, so they are cleared before
                // this request's own are added. The query string is left as it is here.
                mWebClient.Headers.Clear();
                mWebClient.Headers.Add(HttpRequestHeader.UserAgent, string.Format("Gartelix Send /{0} /Platform=1", VersionInfo.GetBuildVersion()));
                mWebClient.Headers.Add(HttpRequestHeader.Accept, "*/*");
                mWebClient.Headers.Add(HttpRequestHeader.AcceptLanguage, "en-us");

                // Resetting mDownloaded is required before starting: the wait loop below only ends
                // once it turns true again for this transfer.
                mDownloaded = false;
                mCurrentTransferFileProgress = 0;
                mCurrentTransferFileStartTime = DateTime.Now;

                // Stays -1 unless the saved file is found to be empty. It then becomes 0, which
                // the later check also turns into a false result.
                int DownloadedFileSize = -1;
            try
            {
                string authorization = string.Empty;
                string urlPrefix = string.Empty;

                // The signature is computed for mSendDownloadFileUrl as a GET, not for the source
                // address that is actually requested. If signing fails, nothing is downloaded and
                // the method returns false.
                if (GenerateOAuthSignature(mSendDownloadFileUrl, "GET", ConfigManager.Instance.ConsumerKey,
                    ConfigManager.Instance.ConsumerSecret, ConfigManager.Instance.AccessToken,
                    ConfigManager.Instance.AccessTokenSecret, out urlPrefix, out authorization))
                {
                    string requestSource = HttpUtility.UrlDecode(source);
                    // DownloadFileAsync does not create missing folders, so the destination's
                    // directory is made first.
                    if (!Directory.Exists(Path.GetDirectoryName(destination)))
                    {
                        Directory.CreateDirectory(Path.GetDirectoryName(destination));
                    }

                    // The access token is added as oauth_token only when one is set; an empty
                    // token adds nothing.
                    string extra = !string.IsNullOrEmpty(ConfigManager.Instance.AccessToken) ? "&oauth_token=" + ConfigManager.Instance.AccessToken : "";
                    // The OAuth parameters are joined to source with "&", which presumes source
                    // already carries a query string. The signature is URL-encoded so its "+", "/"
                    // and "=" survive in the query.
                    Uri resourceString = new Uri(source + "&" + urlPrefix + "&oauth_signature=" + HttpUtility.UrlEncode(authorization) + extra);
                    DBG.VERBOSE("Download URI : " + resourceString.OriginalString);
                    // The file name and expected size ride along as the async user token, so
                    // progress and completion events can tell which file they report on.
                    DownloadInfo downloadInfo = new DownloadInfo(fileName, fileSize);
                    // The call returns at once; the file is written in the background while the
                    // loop below waits.
                    mWebClient.DownloadFileAsync(resourceString, destination, downloadInfo);

                    // Wait loop: it exits only when mDownloaded becomes true, so a completion that
                    // never sets it leaves this method waiting indefinitely.
                    while (!mDownloaded)
                    {
                        // DoEvents lets window messages, and with them async events posted back to
                        // this thread, run while the loop waits; without it a call made on the UI
                        // thread could never see the completion.
                        System.Windows.Forms.Application.DoEvents();
                        //check if we should stop transfers
                        if (ConfigManager.Instance.App_Server_Status.Contains(ConfigManager.ServerStatus.StopAllTransfers.ToString()))
                        {
                            // A server-wide stop request cancels the transfer. The loop still
                            // waits for mDownloaded, now through the cancellation's completion.
                            StopTransfers();
                        }
                        // Checks run about once a second, so a stop request or the completion can
                        // take up to a second to be noticed.
                        Thread.Sleep(1000);
                    }
                    // Only the folder's existence is checked here; the file itself is checked by
                    // opening it below.
                    if (Directory.Exists(Path.GetDirectoryName(destination)))
                    {
                        returnVal = true;
                        try
                        {
                            FileStream fs = File.OpenRead(destination);
                            // A zero-length file counts as a failed download even though the
                            // transfer itself finished.
                            if (fs != null && fs.Length == 0)
                            {
                                DownloadedFileSize = 0;
                                returnVal = false;
                            }
                            fs.Close();
                        }
                        catch (Exception ex)
                        {
                            // A file that cannot be opened (none was left) fails the download.
                            DBG.ERROR("HttpConnect::DownloadFile() -- Checking file mime type failed" + ex.ToString());
                            returnVal = false;
                        }

                    }
                }

                // Repeats the empty-file outcome after the checks above, logging the size that
                // caused the failure.
                if (DownloadedFileSize == 0)
                {
                    returnVal = false;
                    DBG.INFO("HttpConnect::DownloadFile() DownloadedFileSize " + DownloadedFileSize);
                }

            }
            catch (Exception ex)
            {
                DBG.ERROR(ex.ToString());
                returnVal = false;
                // Any failure while building the URI, creating the folder or checking the file
                // lands here and is kept for the caller in LastException.
                LastException = ex;
            }

            return returnVal;
        }

        /// <summary>
        /// Fetches an image over a signed GET and returns it as a Bitmap. It returns null when
        /// signing fails or on any error; a returned Bitmap belongs to the caller, who must dispose
        /// it.
        /// </summary>
        public System.Drawing.Bitmap DownloadThumbFileForInvitation(string url)
        {
            System.Drawing.Bitmap requestedFile = null;
            Stream fileData = null;

            // The query string is cleared along with the headers so values left on the shared
            // client by an earlier call are not sent again.
            mWebClient.Headers.Clear();
            mWebClient.QueryString.Clear();
            mWebClient.Headers.Add(HttpRequestHeader.UserAgent, string.Format("Gartelix Share /{0} /Platform=1", VersionInfo.GetBuildVersion()));
            mWebClient.Headers.Add(HttpRequestHeader.Accept, "*/*");
            mWebClient.Headers.Add(HttpRequestHeader.AcceptLanguage, "en-us");
            try
            {
                string authorization = string.Empty;
                string urlPrefix = string.Empty;
                if (GenerateOAuthSignature(url, "GET", ConfigManager.Instance.ConsumerKey,
                    ConfigManager.Instance.ConsumerSecret, ConfigManager.Instance.AccessToken,
                    ConfigManager.Instance.AccessTokenSecret, out urlPrefix, out authorization))
                {
                    string extra = !string.IsNullOrEmpty(ConfigManager.Instance.AccessToken) ? "&oauth_token=" + ConfigManager.Instance.AccessToken : "";
                    // Unlike the file download, the OAuth parameters start a new query with "?",
                    // so url must not already contain one.
                    Uri resourceString = new Uri(url + "?" + urlPrefix + "&oauth_signature=" + HttpUtility.UrlEncode(authorization) + extra);
                    // OpenRead is synchronous, so this call blocks until the response stream is
                    // available.
                    fileData = mWebClient.OpenRead(resourceString);

                    // GDI+ needs a Bitmap's source stream open for the Bitmap's lifetime, so the
                    // Bitmap is built over an in-memory copy and only the download is closed.
                    MemoryStream imageData = new MemoryStream();
                    fileData.CopyTo(imageData);
                    fileData.Close();
                    // A response that is not a readable image makes the Bitmap constructor throw,
                    // which the catch below turns into a null result.
                    requestedFile = new System.Drawing.Bitmap(imageData);
                }
            }
            catch (Exception e)
            {
                DBG.VERBOSE(e.ToString());

                // Closes the download stream if the failure came after it was opened, for example
                // while copying or decoding.
                if (fileData != null)
                {
                    fileData.Close();
                }
                requestedFile = null;
            }
            return requestedFile;
        }

        /// <summary>
        /// Carries a file's name and expected size as the user token of an asynchronous download.
        /// Path holds the fileName given to DownloadSendFile, not the destination on disk.
        /// </summary>
        public class DownloadInfo
        {
            private string mPath;
            public string Path
            {
                get { return mPath; }
            }

            private long mFileSize;
            public long FileSize
            {
                get { return mFileSize; }
            }
            public DownloadInfo(string path, long fileSize)
            {
                mPath = path;
                mFileSize = fileSize;
            }
        }

        /// <summary>
        /// This function cancels the aync transfers
        /// </summary>
        public void StopTransfers()
        {
            // Asks the shared client to cancel its pending asynchronous operation; the download
            // then ends through its completion event marked as cancelled rather than by a return
            // here.
            mWebClient.CancelAsync();
        }

        /// <summary>
        ///  This function deletes a file from a share
        /// </summary>        
        public string DeleteFile(string shareOwner, string shareName, string fileName, string pathcode)
        {
            // Sends a signed DELETE for one file and returns the server's reply, or an empty
            // string on failure. The transfer start time and progress are reset as for a new
            // transfer.
            mCurrentTransferFileStartTime = DateTime.Now;
            mCurrentTransferFileProgress = 0;
            mDeleted = false;
            string responseString = string.Empty;

            mWebClient.Headers.Clear();
            mWebClient.QueryString.Clear();
            mWebClient.Headers.Add(HttpRequestHeader.UserAgent, string.Format("Gartelix Share /{0} /Platform=1", VersionInfo.GetBuildVersion()));
            mWebClient.Headers.Add(HttpRequestHeader.Accept, "*/*");
            mWebClient.Headers.Add(HttpRequestHeader.AcceptLanguage, "en-us");
            // This flag lives on the process-wide ServicePointManager, so turning off Expect:
            // 100-continue here also applies to every later request in the process.
            System.Net.ServicePointManager.Expect100Continue = false;
            try
            {
                string authorization = string.Empty;
                string urlPrefix = string.Empty;
                if (GenerateOAuthSignature(mDeleteFileUrl, "DELETE", ConfigManager.Instance.ConsumerKey,
                    ConfigManager.Instance.ConsumerSecret, ConfigManager.Instance.AccessToken,
                    ConfigManager.Instance.AccessTokenSecret, out urlPrefix, out authorization))
                {
                    // The query values below are URL-encoded, so names containing "&", "=" or "#"
                    // stay part of the value.
                    string extra = string.IsNullOrEmpty(ConfigManager.Instance.AccessToken) ? "" : "&oauth_token=" + ConfigManager.Instance.AccessToken;
                    string extra2 = string.Empty;
                    // A path code, when given, identifies the file by itself. Otherwise the share
                    // and file names are sent, with the owner only when one is given. For example
                    // pathcode "abc" adds only "&pathcode=abc", while owner "x", share "s" and
                    // file "f.txt" add "&share_owner=x&share_name=s&file_name=f.txt".
                    if (String.IsNullOrEmpty(pathcode))
                    {
                        if (!String.IsNullOrEmpty(shareOwner))
                        {
                            extra2 = "&share_owner=" + HttpUtility.UrlEncode(shareOwner) + "&share_name=" + HttpUtility.UrlEncode(shareName) + "&file_name=" + HttpUtility.UrlEncode(fileName);
                        }
                        else
                        {
                            extra2 = "&share_name=" + HttpUtility.UrlEncode(shareName) + "&file_name=" + HttpUtility.UrlEncode(fileName);
                        }
                    }
                    else
                    {
                        extra2 = "&pathcode=" + HttpUtility.UrlEncode(pathcode);
                    }
                    // The signature covers mDeleteFileUrl with DELETE; the share, file and path
                    // code values are appended after it.
                    Uri resourceString = new Uri(mDeleteFileUrl + "?" + urlPrefix + "&oauth_signature=" + HttpUtility.UrlEncode(authorization) + extra + extra2);
                    DBG.INFO(string.Format("DeleteFile - Base String = {0}", resourceString.OriginalString));
                    // UploadString with the DELETE verb sends an empty body and returns the
                    // response text; a non-success status throws a WebException instead.
                    responseString = mWebClient.UploadString(resourceString, "DELETE", string.Empty);
                }
            }
            catch (Exception ex)
            {
                // On failure the exception is kept and mDeleted is set to true; the returned
                // string stays empty.
                LastException = ex;
                mDeleted = true;
            }

            return responseString;
        }

        /// <summary>
        /// Sends a signed DELETE to mDeleteMyFilesUrl for the files of one share and returns the
        /// server's reply, or an empty string on failure.
        /// </summary>
        public string DeleteShareFiles(string shareOwner, string shareName)
        {
            mCurrentTransferFileStartTime = DateTime.Now;
            mCurrentTransferFileProgress = 0;
            mDeleted = false;
            string responseString = string.Empty;

            mWebClient.Headers.Clear();
            mWebClient.QueryString.Clear();
            mWebClient.Headers.Add(HttpRequestHeader.UserAgent, string.Format("Gartelix Share /{0} /Platform=1", VersionInfo.GetBuildVersion()));
            mWebClient.Headers.Add(HttpRequestHeader.Accept, "*/*");
            mWebClient.Headers.Add(HttpRequestHeader.AcceptLanguage, "en-us");
            System.Net.ServicePointManager.Expect100Continue = false;
            try
            {
                string authorization = string.Empty;
                string urlPrefix = string.Empty;
                if (GenerateOAuthSignature(mDeleteMyFilesUrl, "DELETE", ConfigManager.Instance.ConsumerKey,
                    ConfigManager.Instance.ConsumerSecret, ConfigManager.Instance.AccessToken,
                    ConfigManager.Instance.AccessTokenSecret, out urlPrefix, out authorization))
                {
                    string extra = string.IsNullOrEmpty(ConfigManager.Instance.AccessToken) ? "" : "&oauth_token=" + ConfigManager.Instance.AccessToken;
                    string extra2 = string.Empty;
                    // The owner goes in only when given; the share name is always sent,
                    // URL-encoded.
                    if (!String.IsNullOrEmpty(shareOwner))
                    {
                        extra2 = extra2 + "&share_owner=" + HttpUtility.UrlEncode(shareOwner);
                    }
                    extra2 = extra2 + "&share_name=" + HttpUtility.UrlEncode(shareName);
                    Uri resourceString = new Uri(mDeleteMyFilesUrl + "?" + urlPrefix + "&oauth_signature=" + HttpUtility.UrlEncode(authorization) + extra + extra2);
                    DBG.INFO(string.Format("DeleteShareFiles - Base String = {0}", resourceString.OriginalString));
                    responseString = mWebClient.UploadString(resourceString, "DELETE", string.Empty);
                }
            }
            catch (Exception ex)
            {
                // A failed request leaves the result empty and keeps the exception in
                // LastException.
                LastException = ex;
            }

            return responseString;
        }

        /// <summary>
        /// Sends a signed DELETE that declines a share invitation for the listed addresses and
        /// returns the reply, or an empty string on failure.
        /// </summary>
        public string DeclineInvitation(string shareOwner, string shareName, string emailAddresses)
        {
            string responseString = string.Empty;
            mWebClient.Headers.Clear();
            mWebClient.QueryString.Clear();
            mWebClient.Headers.Add(HttpRequestHeader.UserAgent, string.Format("Gartelix Share /{0} /Platform=1", VersionInfo.GetBuildVersion()));
            mWebClient.Headers.Add(HttpRequestHeader.Accept, "*/*");
            mWebClient.Headers.Add(HttpRequestHeader.AcceptLanguage, "en-us");
            System.Net.ServicePointManager.Expect100Continue = false;
            try
            {
                string authorization = string.Empty;
                string urlPrefix = string.Empty;
                if (GenerateOAuthSignature(mDeclineInvitationUrl, "DELETE", ConfigManager.Instance.ConsumerKey,
                    ConfigManager.Instance.ConsumerSecret, ConfigManager.Instance.AccessToken,
                    ConfigManager.Instance.AccessTokenSecret, out urlPrefix, out authorization))
                {
                    string extra = string.IsNullOrEmpty(ConfigManager.Instance.AccessToken) ? "" : "&oauth_token=" + ConfigManager.Instance.AccessToken;
                    string extra2 = string.Empty;
                    // Owner and share name are always added here, even when empty, and are
                    // URL-encoded.
                    extra2 = extra2 + "&share_owner=" + HttpUtility.UrlEncode(shareOwner);
                    extra2 = extra2 + "&share_name=" + HttpUtility.UrlEncode(shareName);
                    // The address list is appended exactly as passed, so it must already be in the
                    // form the query expects.
                    extra2 = extra2 + "&emails=" + emailAddresses;
                    Uri resourceString = new Uri(mDeclineInvitationUrl + "?" + urlPrefix + "&oauth_signature=" + HttpUtility.UrlEncode(authorization) + extra + extra2);
                    DBG.INFO(string.Format("DeclineInvitation - Base String = {0}", resourceString.OriginalString));
                    responseString = mWebClient.UploadString(resourceString, "DELETE", string.Empty);
                }
            }
            catch (Exception ex)
            {
                LastException = ex;
            }

            return responseString;
        }
       

        /// <summary>
        /// Sends a signed DELETE for a whole share, named only by shareName, and returns the reply
        /// or an empty string.
        /// </summary>
        public string DeleteShare(string shareName)
        {
            mCurrentTransferFileStartTime = DateTime.Now;
            // mLastResponse is cleared before the request starts.
            mLastResponse = string.Empty;
            string responseString = string.Empty;

            mWebClient.Headers.Clear();
            mWebClient.QueryString.Clear();
            mWebClient.Headers.Add(HttpRequestHeader.UserAgent, string.Format("Gartelix Share /{0} /Platform=1", VersionInfo.GetBuildVersion()));
            mWebClient.Headers.Add(HttpRequestHeader.Accept, "*/*");
            mWebClient.Headers.Add(HttpRequestHeader.AcceptLanguage, "en-us");
            System.Net.ServicePointManager.Expect100Continue = false;
            try
            {
                string authorization = string.Empty;
                string urlPrefix = string.Empty;
                if (GenerateOAuthSignature(mDeleteShareUrl, "DELETE", ConfigManager.Instance.ConsumerKey,
                    ConfigManager.Instance.ConsumerSecret, ConfigManager.Instance.AccessToken,
                    ConfigManager.Instance.AccessTokenSecret, out urlPrefix, out authorization))
                {
                    string extra = string.IsNullOrEmpty(ConfigManager.Instance.AccessToken) ? "" : "&oauth_token=" + ConfigManager.Instance.AccessToken;
                    string extra2 = "&share_name=" + HttpUtility.UrlEncode(shareName);
                    Uri resourceString = new Uri(mDeleteShareUrl + "?" + urlPrefix + "&oauth_signature=" + HttpUtility.UrlEncode(authorization) + extra + extra2);
                    DBG.INFO(string.Format("DeleteShare - Base String = {0}", resourceString.OriginalString));
                    responseString = mWebClient.UploadString(resourceString, "DELETE", string.Empty);
                }
            }
            catch (Exception ex)
            {
                LastException = ex;
            }

            return responseString;
        }

        /// <summary>
        /// Creates a subscription plan by posting the user name and license key as form fields to
        /// the signed mAccountInfoUrl, returning the reply or an empty string.
        /// </summary>
        public string CreateSubscriptionPlan(string userName, string license)
        {
            mWebClient.Headers.Clear();
            mWebClient.QueryString.Clear();
            string responseString = string.Empty;
            mWebClient.Headers.Add(HttpRequestHeader.UserAgent, string.Format("Gartelix Share /{0} /Platform=1", VersionInfo.GetBuildVersion()));
            mWebClient.Headers.Add(HttpRequestHeader.Accept, "*/*");
            mWebClient.Headers.Add(HttpRequestHeader.AcceptLanguage, "en-us");

            // The values go in the form-encoded body through UploadValues, which encodes them,
            // rather than in the query string.
            NameValueCollection keyValuePairs = new NameValueCollection();
            keyValuePairs.Add("user_name", userName);
            keyValuePairs.Add("license_key", license);

            try
            {
                string authorization = string.Empty;
                string urlPrefix = string.Empty;
                if (GenerateOAuthSignature(mAccountInfoUrl, "POST", ConfigManager.Instance.ConsumerKey,
                    ConfigManager.Instance.ConsumerSecret, ConfigManager.Instance.AccessToken,
                    ConfigManager.Instance.AccessTokenSecret, out urlPrefix, out authorization))
                {
                    // Unlike the GET and DELETE calls, no oauth_token parameter is appended; only
                    // the signed prefix and signature make up the query.
                    Uri resourceString = new Uri(mAccountInfoUrl + "?" + urlPrefix + "&oauth_signature=" + HttpUtility.UrlEncode(authorization));

                    DBG.INFO(string.Format("CreateSubscriptionPlan - Base String = {0}", resourceString.OriginalString));
                    byte[] responseToPostBytes = mWebClient.UploadValues(resourceString, "POST", keyValuePairs);
                    // The response bytes are read as ASCII, so any non-ASCII characters in the
                    // reply come out as "?".
                    responseString = Encoding.ASCII.GetString(responseToPostBytes);
                }
            }
            catch (Exception ex)
            {
                LastException = ex;
            }

            return responseString;
        }

        /// <summary>
        /// Changes a user's license by posting the user name and the old and new keys as form
        /// fields, returning the reply or an empty string.
        /// </summary>
        public string ModifySubscriptionPlan(string userName, string oldLicense, string newLicense)
        {
            mWebClient.Headers.Clear();
            mWebClient.QueryString.Clear();
            string responseString = string.Empty;
            mWebClient.Headers.Add(HttpRequestHeader.UserAgent, string.Format("Gartelix Share /{0} /Platform=1", VersionInfo.GetBuildVersion()));
            mWebClient.Headers.Add(HttpRequestHeader.Accept, "*/*");
            mWebClient.Headers.Add(HttpRequestHeader.AcceptLanguage, "en-us");

            // The three fields are sent in the request body in the order added.
            NameValueCollection keyValuePairs = new NameValueCollection();

            keyValuePairs.Add("user_name", userName);
            keyValuePairs.Add("old_license_key", oldLicense);
            keyValuePairs.Add("new_license_key", newLicense);

            try
            {
                string authorization = string.Empty;
                string urlPrefix = string.Empty;
                if (GenerateOAuthSignature(mAccountInfoUrl, "PUT", ConfigManager.Instance.ConsumerKey,
                    ConfigManager.Instance.ConsumerSecret, ConfigManager.Instance.AccessToken,
                    ConfigManager.Instance.AccessTokenSecret, out urlPrefix, out authorization))
                {
                    Uri resourceString = new Uri(mAccountInfoUrl + "?" + urlPrefix + "&oauth_signature=" + HttpUtility.UrlEncode(authorization));

                    DBG.INFO(string.Format("ModifySubscriptionPlan - Base String = {0}", resourceString.OriginalString));
                    byte[] responseToPostBytes = mWebClient.UploadValues(resourceString, "POST", keyValuePairs);
                    responseString = Encoding.ASCII.GetString(responseToPostBytes);
                }
            }
            catch (Exception ex)
            {
                LastException = ex;
            }

            return responseString;
        }

        /// <summary>
        /// Sends a signed DELETE for a user's subscription plan to mAccountInfoUrl and returns the
        /// reply or an empty string.
        /// </summary>
        public string DeleteSubscriptionPlan(string userName, string license)
        {
            mCurrentTransferFileStartTime = DateTime.Now;
            mCurrentTransferFileProgress = 0;
            mDeleted = false;
            string responseString = string.Empty;

            mWebClient.Headers.Clear();
            mWebClient.QueryString.Clear();
            mWebClient.Headers.Add(HttpRequestHeader.UserAgent, string.Format("Gartelix Share /{0} /Platform=1", VersionInfo.GetBuildVersion()));
            mWebClient.Headers.Add(HttpRequestHeader.Accept, "*/*");
            mWebClient.Headers.Add(HttpRequestHeader.AcceptLanguage, "en-us");
            System.Net.ServicePointManager.Expect100Continue = false;
            try
            {
                string authorization = string.Empty;
                string urlPrefix = string.Empty;
                if (GenerateOAuthSignature(mAccountInfoUrl, "DELETE", ConfigManager.Instance.ConsumerKey,
                    ConfigManager.Instance.ConsumerSecret, ConfigManager.Instance.AccessToken,
                    ConfigManager.Instance.AccessTokenSecret, out urlPrefix, out authorization))
                {
                    string extra = string.IsNullOrEmpty(ConfigManager.Instance.AccessToken) ? "" : "&oauth_token=" + ConfigManager.Instance.AccessToken;
                    // User name and license are put into the query as given, with no encoding
                    // applied.
                    string extra2 = "&user_name=" + userName + "&license_key=" + license;
                    Uri resourceString = new Uri(mAccountInfoUrl + "?" + urlPrefix + "&oauth_signature=" + HttpUtility.UrlEncode(authorization) + extra + extra2);
                    DBG.INFO(string.Format("DeleteSubscriptionPlan - Base String = {0}", resourceString.OriginalString));
                    responseString = mWebClient.UploadString(resourceString, "DELETE", string.Empty);
                }
            }
            catch (Exception ex)
            {
                // As in DeleteFile, a failure sets mDeleted to true and keeps the exception.
                mDeleted = true;
                LastException = ex;
            }

            return responseString;
        }

        /// <summary>
        /// Reads account info for one user through a signed GET and returns the response text, or
        /// an empty string on failure.
        /// </summary>
        public string GetAccountInfo(string userName)
        {
            mWebClient.Headers.Clear();
            mWebClient.QueryString.Clear();
            string responseString = string.Empty;
            mWebClient.Headers.Add(HttpRequestHeader.UserAgent, string.Format("Gartelix Share /{0} /Platform=1", VersionInfo.GetBuildVersion()));
            mWebClient.Headers.Add(HttpRequestHeader.Accept, "*/*");
            mWebClient.Headers.Add(HttpRequestHeader.AcceptLanguage, "en-us");

            string id = string.Empty;
            // The user name is added after the OAuth parameters as given, with no encoding
            // applied.
            id = "&user_name=" + userName;
            try
            {
                string authorization = string.Empty;
                string urlPrefix = string.Empty;
                if (GenerateOAuthSignature(mAccountInfoUrl, "GET", ConfigManager.Instance.ConsumerKey,
                    ConfigManager.Instance.ConsumerSecret, ConfigManager.Instance.AccessToken,
                    ConfigManager.Instance.AccessTokenSecret, out urlPrefix, out authorization))
                {
                    string extra = string.IsNullOrEmpty(ConfigManager.Instance.AccessToken) ? "" : "&oauth_token=" + ConfigManager.Instance.AccessToken;
                    Uri resourceString = new Uri(mAccountInfoUrl + "?" + urlPrefix + "&oauth_signature=" + HttpUtility.UrlEncode(authorization) + extra + id);
                    DBG.VERBOSE(string.Format("GetAccountInfo - URL = {0}", resourceString.OriginalString));
                    // DownloadData blocks until the whole body is read; the body is then decoded
                    // as UTF-8.
                    byte[] responseBytes = mWebClient.DownloadData(resourceString);
                    responseString = Encoding.UTF8.GetString(responseBytes);
                }
            }
            catch (Exception ex)
            {
                LastException = ex;
            }

            return responseString;
        }

        /// <summary>
        /// Reports whether all four OAuth values are set, logging which ones are missing when any
        /// is not.
        /// </summary>
        private bool IsRegistered()
        {
            bool isReg = true;
            // Only the empty string counts as missing; a null value is not equal to string.Empty
            // and so passes this check.
            if (ConfigManager.Instance.ConsumerKey == string.Empty ||
                ConfigManager.Instance.ConsumerSecret == string.Empty ||
                ConfigManager.Instance.AccessToken == string.Empty ||
                ConfigManager.Instance.AccessTokenSecret == string.Empty)
            {

                // Each empty field name is added in turn. With only AccessToken and
                // AccessTokenSecret empty, the logged text ends in "AccessToken AccessTokenSecret
                // ".
                string failMsg = "Authentication is required. The following fields are empty: ";
                if (ConfigManager.Instance.ConsumerKey == string.Empty)
                {
                    failMsg += "ConsumerKey ";
                }
                if (ConfigManager.Instance.ConsumerSecret == string.Empty)
                {
                    failMsg += "ConsumerSecret ";
                }
                if (ConfigManager.Instance.AccessToken == string.Empty)
                {
                    failMsg += "AccessToken ";
                }
                if (ConfigManager.Instance.AccessTokenSecret == string.Empty)
                {
                    failMsg += "AccessTokenSecret ";
                }
                DBG.ERROR(failMsg);

                isReg = false;
            }
            return isReg;
        }

        public static string UrlEncoding(string url)
        {
            string urlEncode = null;

            try
            {
                if (url != null || url != String.Empty)
                {
                    // The scheme is moved into the result first. Its presence later decides
                    // whether the first segment, the host, is left unencoded.
                    if (url.StartsWith("http://"))
                    {
                        urlEncode = url.Substring(0, 7);
                        url = url.Remove(0, 7);
                    }
                    if (url.StartsWith("https://"))
                    {
                        urlEncode = url.Substring(0, 8);
                        url = url.Remove(0, 8);
                    }
                    // Without a scheme, the first segment is encoded like all the others: "a b/c"
                    // becomes "a+b/c".
                    string[] tokens = url.Split('/');
                    int index = 0;
                    foreach (string token in tokens)
                    {
                        // An empty segment, such as the one produced by "a//b", stays empty, so
                        // doubled slashes are kept. The host after the scheme is kept as it is, so a
                        // port (127.0.0.1:8750) keeps its colon.
                        urlEncode += (index == 0 && urlEncode != null) ? token : HttpUtility.UrlEncode(token);
                        index++;
                        // A "/" goes between segments but not after the last one. A trailing "/"
                        // in the input yields an empty last segment, so it is still kept.
                        if (index < tokens.Length)
                        {
                            urlEncode += "/";
                        }
                    }
                }

            }
            catch (Exception e)
            {
                DBG.ERROR("UrlEncoding: " + e.ToString());
                // On an exception the partly processed url is returned. A null url throws at
                // StartsWith and so comes back as null.
                urlEncode = url;
                DBG.ERROR("Set urlEncode to " + urlEncode);
            }
            return urlEncode;
        }

        /// <summary>
        /// Returns the reply of the status check as text, or an empty string when no server
        /// answered.
        /// </summary>
        public string IsOnline()
        {
            // One request at a time on the shared WebClient: the engine and the monitor ask a plan's
            // store at once, and WebClient refuses a second request while one is running.
            lock (mWebClient)
            {
                return DoIsOnline();
            }
        }

        /// <summary>
        /// Polls the status server and falls back to a fixed address when that gives no answer. The
        /// result is either the status server's reply, a fixed OK status, or empty.
        /// </summary>
        private string DoIsOnline()
        {
            mWebClient.Headers.Clear();
            mWebClient.QueryString.Clear();
            string responseString = string.Empty;
            string gartelixUrl = "http://www.example.com";
            mWebClient.Headers.Add(HttpRequestHeader.UserAgent, string.Format("Gartelix Share /{0} /Platform=1", VersionInfo.GetBuildVersion()));
            mWebClient.Headers.Add(HttpRequestHeader.Accept, "*/*");
            mWebClient.Headers.Add(HttpRequestHeader.AcceptLanguage, "en-us");

            try
            {
               if(!mServerStatusPollUrl.Contains("http://") && !mServerStatusPollUrl.Contains("https://"))
               { 
                   mServerStatusPollUrl = gartelixUrl; 
               }
               
               System.Uri serverStatus = new Uri(mServerStatusPollUrl);
               DBG.VERBOSE(string.Format("IsOnline - Base URI = {0}", serverStatus.OriginalString));
               // A non-success status or a network error throws, leaving responseString empty so
               // the fallback below is tried.
               byte[] responseBytes = mWebClient.DownloadData(serverStatus);
               responseString = Encoding.UTF8.GetString(responseBytes);
            }
            catch (Exception ex)
            {
                DBG.VERBOSE(ex.ToString());
                LastException = ex;
            }

            // An empty body counts the same as a failed request and triggers the fallback.
            if (string.IsNullOrEmpty(responseString))
            {
                try
                {
                    // mServerStatusPollUrl is kept, so the next call polls the status server again.
                    System.Uri serverStatus = new Uri(gartelixUrl);
                    DBG.VERBOSE(string.Format("IsOnline - Base URI = {0}", serverStatus.OriginalString));
                    byte[] responseBytes = mWebClient.DownloadData(serverStatus);
                    responseString = Encoding.UTF8.GetString(responseBytes);
                    if (!string.IsNullOrEmpty(responseString))
                    {
                        // Any non-empty reply from the fallback address is replaced by a fixed OK
                        // status in the same JSON shape, so callers parse a single format
                        // whichever server answered.
                        responseString = "{\"stat\":\"ok\"}";
                    }
                }
                catch (Exception ex)
                {
                    DBG.VERBOSE(ex.ToString());
                    LastException = ex;
                }
            }

            // Empty only when both the status server and the fallback gave nothing; LastException
            // then holds the most recent error.
            return responseString;
        }
        
    }
}

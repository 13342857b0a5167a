using System;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Text;
using System.Web;
using Galvilix.Utility;
using Galvilix.EvriMex.DataAccess;

namespace Galvilix.EvriMex
{
    /// <summary>
    /// The online backup part of HttpConnect: backup plans, the files of a plan with their
    /// metadata, the plan's manifest and the account's storage. The service answers with the
    /// JSON that ResponseParser reads and hands out signed store (S3) addresses for the bytes,
    /// which are sent and fetched here directly.
    /// Unlike the share calls, these let network errors through: the callers test the message
    /// with IsGeneralError and IsRemoteServerNotAvailable and retry or give up.
    /// </summary>
    public partial class HttpConnect : IDisposable
    {
        public const int DEFAULT_RETRIES = 3;
        public const int MAX_RETRIES = 3;

        /// <summary>
        /// HttpUtility's encoders would otherwise start System.Web's HttpRuntime, which under Mono
        /// puts the web configuration in place of the program's: in an application domain of its
        /// own (the service under mono-service) the appSettings are gone from then on.
        /// </summary>
        static HttpConnect()
        {
            System.Web.Util.HttpEncoder.Current = System.Web.Util.HttpEncoder.Default;
        }

        /// <summary>
        /// Talks to the service named by the AutoShare settings.
        /// </summary>
        public HttpConnect() : this(AutoShareSettingsManager.Instance.ServerUrl)
        {
        }

        #region error classification
        /// <summary>
        /// A failure worth another try: the request timed out or the connection broke off.
        /// </summary>
        public static bool IsGeneralError(string message)
        {
            if (string.IsNullOrEmpty(message))
                return false;
            string m = message.ToLower();
            return m.Contains("timed out") || m.Contains("timeout") || m.Contains("the request was aborted") ||
                   m.Contains("connection was closed") || m.Contains("receivefailure") || m.Contains("sendfailure");
        }

        /// <summary>
        /// The service cannot be reached at all: nobody answers at its address, the name does not
        /// resolve, or it says it is unavailable.
        /// </summary>
        public static bool IsRemoteServerNotAvailable(string message)
        {
            if (string.IsNullOrEmpty(message))
                return false;
            string m = message.ToLower();
            return m.Contains("unable to connect") || m.Contains("connectfailure") || m.Contains("connection refused") ||
                   m.Contains("could not be resolved") || m.Contains("nameresolutionfailure") || m.Contains("(503)");
        }
        #endregion

        #region request helpers
        // Each request holds the shared WebClient (see IsOnline).
        private void PrepareRequest()
        {
            mWebClient.Headers.Clear();
            mWebClient.QueryString.Clear();
            mWebClient.Headers.Add(HttpRequestHeader.UserAgent, string.Format("{0} /{1} /Platform=1", ConfigManager.Instance.ProductName, VersionInfo.GetBuildVersion()));
            mWebClient.Headers.Add(HttpRequestHeader.Accept, "*/*");
            mWebClient.Headers.Add(HttpRequestHeader.AcceptLanguage, "en-us");
            System.Net.ServicePointManager.Expect100Continue = false;
        }

        /// <summary>
        /// The address signed for method with the consumer and access tokens, then the query
        /// arguments (which are not part of the signature, as in the other calls).
        /// </summary>
        private Uri SignedUri(string url, string method, NameValueCollection args)
        {
            string parameters, signature;
            if (!GenerateOAuthSignature(url, method, ConfigManager.Instance.ConsumerKey, ConfigManager.Instance.ConsumerSecret,
                    ConfigManager.Instance.AccessToken, ConfigManager.Instance.AccessTokenSecret, out parameters, out signature))
            {
                throw LastException;
            }
            StringBuilder sb = new StringBuilder(url + "?" + parameters + "&oauth_signature=" + HttpUtility.UrlEncode(signature));
            if (!string.IsNullOrEmpty(ConfigManager.Instance.AccessToken))
                sb.Append("&oauth_token=" + ConfigManager.Instance.AccessToken);
            if (args != null)
            {
                foreach (string key in args)
                    sb.AppendFormat("&{0}={1}", key, HttpUtility.UrlEncode(args[key] ?? string.Empty));
            }
            return new Uri(sb.ToString());
        }

        private string SignedGet(string url, NameValueCollection args)
        {
            lock (mWebClient)
            {
                PrepareRequest();
                Uri uri = SignedUri(url, "GET", args);
                DBG.VERBOSE(string.Format("HttpConnect - GET {0}", uri.GetLeftPart(UriPartial.Path)));
                return Encoding.UTF8.GetString(mWebClient.DownloadData(uri));
            }
        }

        private string SignedPost(string url, NameValueCollection form)
        {
            lock (mWebClient)
            {
                PrepareRequest();
                Uri uri = SignedUri(url, "POST", null);
                DBG.VERBOSE(string.Format("HttpConnect - POST {0}", uri.GetLeftPart(UriPartial.Path)));
                return Encoding.UTF8.GetString(mWebClient.UploadValues(uri, "POST", form));
            }
        }

        private string SignedDelete(string url, NameValueCollection args)
        {
            lock (mWebClient)
            {
                PrepareRequest();
                Uri uri = SignedUri(url, "DELETE", args);
                DBG.VERBOSE(string.Format("HttpConnect - DELETE {0}", uri.GetLeftPart(UriPartial.Path)));
                return mWebClient.UploadString(uri, "DELETE", string.Empty);
            }
        }

        private static NameValueCollection Args(params string[] pairs)
        {
            NameValueCollection nvc = new NameValueCollection();
            for (int i = 0; i + 1 < pairs.Length; i += 2)
                nvc.Add(pairs[i], pairs[i + 1] ?? string.Empty);
            return nvc;
        }

        private static string Flag(bool value)
        {
            return value ? "1" : "0";
        }

        private static string Seconds(DateTime time)
        {
            if (time == DateTime.MinValue)
                return "0";
            return ((long)(time.ToUniversalTime() - new DateTime(1970, 1, 1)).TotalSeconds).ToString();
        }
        #endregion

        #region account
        /// <summary>
        /// The 4-argument form used by the sign-in code: the password is hashed before it goes.
        /// </summary>
        public string VerifyUsername(string method, string username, string password, string oauth_token)
        {
            return VerifyUsername(method, username, password, oauth_token, false);
        }

        /// <summary>
        /// Storage of the signed-in user's account (max_storage, available_storage).
        /// </summary>
        public string GetAccountInformation()
        {
            return SignedGet(mAccountInfoUrl, Args("user_name", ConfigManager.Instance.UserName));
        }

        public string SetEmailPreferences(bool keepUpdated)
        {
            return SignedPost(mServerUrl + "/user/email/preferences", Args("keep_updated", Flag(keepUpdated)));
        }

        /// <summary>
        /// Gives a slow service more time; used before a retry.
        /// </summary>
        public int IncreaseWebClientsTimeout()
        {
            return mWebClient.IncreaseTimeout();
        }

        /// <summary>
        /// The service's own addresses; ConfigureServerUrls stores them in ConfigManager.
        /// </summary>
        public string GetServerUrls()
        {
            return GetServerConfiguration();
        }

        public bool ConfigureServerUrls(string serverResponse)
        {
            return ConfigureServerConfiguration(serverResponse);
        }
        #endregion

        #region backup plans
        /// <summary>
        /// The user's backup plans (backups[].backup_name); inactive ones only when asked.
        /// </summary>
        public string GetBackupPlans(bool includeInactive)
        {
            return SignedGet(mServerUrl + "/backupplan/list", Args("include_inactive", Flag(includeInactive)));
        }

        public string CreateBackupPlan(string email, string planName, string planId, bool secure, string rules, string jim, string readme, string destinationType)
        {
            return SignedPost(mServerUrl + "/backupplan/create", Args("email", email, "backup_name", planName, "plan_id", planId,
                "secure", Flag(secure), "plan_rules", rules, "plan_jim", jim, "plan_readme", readme, "destination_type", destinationType));
        }

        /// <summary>
        /// Changes a plan; a null or empty rules, jim or readme leaves the one stored as it is.
        /// </summary>
        public string ModifyBackupPlan(string email, string planName, string planId, bool secure, string rules, string jim, string readme)
        {
            return ModifyBackupPlan(email, planName, planId, secure, rules, jim, readme, null);
        }

        public string ModifyBackupPlan(string email, string planName, string planId, bool secure, string rules, string jim, string readme, string destinationType)
        {
            return SignedPost(mServerUrl + "/backupplan/modify", Args("email", email, "backup_name", planName, "plan_id", planId,
                "secure", Flag(secure), "plan_rules", rules, "plan_jim", jim, "plan_readme", readme, "destination_type", destinationType));
        }

        /// <summary>
        /// Turns an inactive plan back on, for a plan taken up again on this computer.
        /// </summary>
        public string ReactivateBackupPlan(string planName)
        {
            return SignedPost(mServerUrl + "/backupplan/reactivate", Args("backup_name", planName));
        }

        /// <summary>
        /// Removes the plan and what the online store holds for it; localBackup tells the service
        /// that the plan kept its files elsewhere.
        /// </summary>
        public string RemoveBackupPlan(string planName, bool localBackup)
        {
            return SignedDelete(mServerUrl + "/backupplan", Args("backup_name", planName, "local_backup", Flag(localBackup)));
        }

        /// <summary>
        /// Readme, rules, identifier and file count of a plan.
        /// </summary>
        public string GetBackupPlanSummary(string planName)
        {
            return SignedGet(mServerUrl + "/backupplan/summary", Args("backup_name", planName));
        }

        /// <summary>
        /// As the summary, with the address the plan's manifest is fetched from.
        /// </summary>
        public string GetBackupPlanDetails(string planName)
        {
            return SignedGet(mServerUrl + "/backupplan/details", Args("backup_name", planName));
        }

        public string UpdateBackupPlanStatus(string planName, string destinationType, string status, long totalCount, ulong backupUsedSpace, DateTime lastBackupTime)
        {
            return SignedPost(mServerUrl + "/backupplan/status", Args("backup_name", planName, "destination_type", destinationType,
                "status", status, "total_count", totalCount.ToString(), "backup_used_space", backupUsedSpace.ToString(),
                "last_backup_time", Seconds(lastBackupTime)));
        }

        /// <summary>
        /// The usage report of a plan; the service answers code 311 for a plan it does not know.
        /// </summary>
        public string UpdateBackupPlanInformation(string planName, string status, string destinationType, ulong totalSpace, ulong totalUsedSpace,
            long totalCount, ulong backupUsedSpace, long photoCount, long videoCount, long musicCount, long officeCount, long financialCount,
            long bookmarkCount, long emailCount, long otherCount, DateTime lastBackupTime, DateTime scheduledBackupTime)
        {
            return SignedPost(mServerUrl + "/backupplan/information", Args("backup_name", planName, "status", status,
                "destination_type", destinationType, "total_space", totalSpace.ToString(), "total_used_space", totalUsedSpace.ToString(),
                "total_count", totalCount.ToString(), "backup_used_space", backupUsedSpace.ToString(),
                "photo_count", photoCount.ToString(), "video_count", videoCount.ToString(), "music_count", musicCount.ToString(),
                "office_count", officeCount.ToString(), "financial_count", financialCount.ToString(),
                "bookmark_count", bookmarkCount.ToString(), "email_count", emailCount.ToString(), "other_count", otherCount.ToString(),
                "last_backup_time", Seconds(lastBackupTime), "scheduled_backup_time", Seconds(scheduledBackupTime)));
        }

        /// <summary>
        /// Registers a new manifest of the plan and returns where to put it (s3_sqlite_url).
        /// </summary>
        public string UpdateManifestFile(string planName, string length, string manifestPath, string checksum)
        {
            return SignedPost(mServerUrl + "/backupplan/manifest", Args("backup_name", planName, "length", length,
                "file_name", Path.GetFileName(manifestPath), "checksum", checksum));
        }
        #endregion

        #region files of a plan
        /// <summary>
        /// One page of the plan's files matching search ("*" as a wildcard, empty for all) after
        /// the startIndex the previous page ended on; the answer's start_index is where this page
        /// ended.
        /// </summary>
        public string GetFiles(string planName, string search, string startIndex, string lastFile)
        {
            return SignedGet(mServerUrl + "/backupfile/list", Args("backup_name", planName, "search", search,
                "start_index", startIndex, "last_file", lastFile));
        }

        /// <summary>
        /// Registers an instance and its metadata and returns where to put both (s3_file_url,
        /// s3_meta_url, x_amz_acl). Code 2003 means the account is full.
        /// </summary>
        public string CreateFileMetaData(StoreFileInstance sfi, string planName, string fileNameChecksum, int metadataLength, string metadataChecksum)
        {
            return SignedPost(mServerUrl + "/backupfile/create", Args("backup_name", planName, "file_full_path", sfi.Name,
                "store_location", sfi.StoreLocation, "file_name_checksum", fileNameChecksum, "file_size", sfi.Length.ToString(),
                "metadata_length", metadataLength.ToString(), "metadata_checksum", metadataChecksum, "encrypted", Flag(sfi.Encrypted)));
        }

        /// <summary>
        /// Replaces the metadata of an instance and returns where to put it (s3_meta_url).
        /// </summary>
        public string UpdateFileMetaData(StoreFileInstance sfi, string planName, int metadataLength, string metadataChecksum)
        {
            return SignedPost(mServerUrl + "/backupfile/update", Args("backup_name", planName, "file_full_path", sfi.Name,
                "store_location", sfi.StoreLocation, "metadata_length", metadataLength.ToString(), "metadata_checksum", metadataChecksum,
                "deleted", Flag(sfi.Deleted)));
        }

        /// <summary>
        /// Where an instance and its metadata can be fetched from (s3_file_url, s3_meta_url).
        /// </summary>
        public string GetFileMetadata(string planName, string filePath)
        {
            return SignedGet(mServerUrl + "/backupfile/metadata", Args("backup_name", planName, "file_full_path", filePath));
        }

        public string NotifySuccessfulUpload(string planName, string filePath, bool successful)
        {
            return SignedPost(mServerUrl + "/backupfile/notify", Args("backup_name", planName, "file_full_path", filePath,
                "successful", Flag(successful)));
        }

        public string RenameFile(string planName, string filePath, string newFilePath)
        {
            return SignedPost(mServerUrl + "/backupfile/rename", Args("backup_name", planName, "file_full_path", filePath,
                "new_file_full_path", newFilePath));
        }

        /// <summary>
        /// Deletes an instance from the plan; with deleteMetadata its metadata goes too, else the
        /// metadata stays to be rewritten as deleted.
        /// </summary>
        public string DeleteFile(string planName, string filePath, bool deleteMetadata)
        {
            return SignedDelete(mServerUrl + "/backupfile", Args("backup_name", planName, "file_full_path", filePath,
                "delete_metadata", Flag(deleteMetadata)));
        }
        #endregion

        #region store transfers
        public string UploadFile(string url, string xAmzAcl, byte[] data, string fileName, string checksum, string contentType, bool notifyProgress)
        {
            using (MemoryStream ms = new MemoryStream(data))
            {
                return UploadFile(url, xAmzAcl, ms, fileName, checksum, contentType, notifyProgress);
            }
        }

        /// <summary>
        /// Sends the file the instance names.
        /// </summary>
        public string UploadFile(string url, string xAmzAcl, FileInstance fileInstance, string fileName, string checksum, bool notifyProgress)
        {
            using (FileStream fs = LongPathFile.OpenRead(fileInstance.Name))
            {
                return UploadFile(url, xAmzAcl, fs, fileName, checksum, GetContentType(fileName), notifyProgress);
            }
        }

        /// <summary>
        /// PUTs the whole stream to a signed store address and returns the answer's status line
        /// ("HTTP/1.1 200 OK"), also when the store refuses. The checksum travels as object
        /// metadata.
        /// </summary>
        public string UploadFile(string url, string xAmzAcl, Stream data, string fileName, string checksum, string contentType, bool notifyProgress)
        {
            // The whole stream is sent, also when a checksum was read from it before.
            data.Seek(0, SeekOrigin.Begin);
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = "PUT";
            request.KeepAlive = false;
            request.ContentType = contentType;
            request.ContentLength = data.Length;
            request.Headers.Add("x-amz-acl", xAmzAcl);
            request.Headers.Add("x-amz-meta-checksum", checksum);
            request.AllowWriteStreamBuffering = false;

            long total = request.ContentLength;
            long sent = 0;
            byte[] buffer = new byte[65536];
            using (Stream output = request.GetRequestStream())
            {
                int count;
                while ((count = data.Read(buffer, 0, buffer.Length)) > 0)
                {
                    output.Write(buffer, 0, count);
                    sent += count;
                    if (notifyProgress && mProgressDelegate != null && total > 0)
                        mProgressDelegate(AutoShareTask.Upload + ":" + fileName, (int)(sent * 100 / total));
                }
            }

            HttpWebResponse response = null;
            try
            {
                response = (HttpWebResponse)request.GetResponse();
            }
            catch (WebException ex)
            {
                response = ex.Response as HttpWebResponse;
                if (response == null)
                    throw;
            }
            using (response)
            {
                return string.Format("HTTP/{0} {1} {2}", response.ProtocolVersion, (int)response.StatusCode, response.StatusDescription);
            }
        }

        /// <summary>
        /// Fetches a signed store address into destination.
        /// </summary>
        public bool DownloadFile(string source, string destination, string fileName, long fileSize)
        {
            string dir = Path.GetDirectoryName(destination);
            if (!string.IsNullOrEmpty(dir) && !Directory.Exists(dir))
                Directory.CreateDirectory(dir);

            PrepareRequest();
            DBG.VERBOSE("HttpConnect::DownloadFile() - " + fileName);
            mWebClient.DownloadFile(new Uri(source), destination);
            return true;
        }
        #endregion
    }
}

/*
 * Sends this client's HTTP requests: it reads two remote lists, uploads files and avatars, sends
 * file slices and stores file metadata, all through the shared mWebClient and signed with OAuth
 * values from ConfigManager. Each method first clears and refills the client's headers and query
 * string, then builds its request data, then calls GenerateOAuthSignature and appends its output,
 * the URL-encoded signature and any access token to the endpoint's query string. The three upload
 * methods build a multipart/form-data body by hand, start UploadDataAsync and then block, pumping
 * window messages once a second, until mUploadInProgress turns true, after which they return
 * mLastResponse. The list and metadata methods call synchronously and return the decoded reply.
 * Failures inside the request block are kept in LastException rather than thrown, and the method
 * returns whatever result string it holds at that point.
 */
using System;
using System.Net;
using System.Web;
using System.Text;
using System.IO;
using System.Windows.Forms;
using System.Threading;

using Galvilix.EvriMex.DataAccess;
using Galvilix.Utility;
using System.Collections.Specialized;
using System.Net.NetworkInformation;
using System.Collections;


namespace Galvilix.EvriMex
{
    public partial class HttpConnect : IDisposable
    {
        /// <summary>
        /// Fetches the document at mFaceBookFriendsUrl with a signed GET and returns the body as
        /// text. It returns an empty string when signing fails or the request throws; in the second
        /// case LastException holds the error.
        /// </summary>
        public string GetFaceBookFriendsList()
        {
            // mWebClient is shared by every method here, so headers and query values left by an
            // earlier call, such as a multipart Content-Type, are removed before this request is
            // set up.
            mWebClient.Headers.Clear();
            mWebClient.QueryString.Clear();
            string fb_response_xml = string.Empty;

            mWebClient.Headers.Add(HttpRequestHeader.UserAgent,
                string.Format("Gartelix Share /{0} /Platform=1",
                VersionInfo.GetBuildVersion()));
            mWebClient.Headers.Add(HttpRequestHeader.Accept, "*/*");
            mWebClient.Headers.Add(HttpRequestHeader.AcceptLanguage, "en-us");
            
            try
            {
                Uri Url;
                string authzHeader, signature;

                signature = string.Empty;
                // When signing returns false, no request is made and the empty string set above is
                // returned. The URL and verb passed here are the same ones used to build and send
                // the request below, so the signature covers what is actually sent.
                if (GenerateOAuthSignature(mFaceBookFriendsUrl, "GET",
                    ConfigManager.Instance.ConsumerKey, ConfigManager.Instance.ConsumerSecret,
                    ConfigManager.Instance.AccessToken, ConfigManager.Instance.AccessTokenSecret,
                    out authzHeader, out signature))
                {
                    // The token parameter is added only when an access token is configured; with
                    // none, the query holds only the authorization fields and the signature.
                    string oauth_token = string.IsNullOrEmpty(ConfigManager.Instance.AccessToken) ?
                        "" : "&oauth_token=" + ConfigManager.Instance.AccessToken;
                    // Example: with authzHeader "a=1&b=2" the request goes to the base URL
                    // followed by "?a=1&b=2&oauth_signature=" and the encoded signature.
                    // URL-encoding turns characters such as '+', '/' or '=' into percent escapes
                    // so they are not read as query syntax.
                    Url = new Uri(mFaceBookFriendsUrl + "?" + authzHeader +
                            "&oauth_signature=" + HttpUtility.UrlEncode(signature) + oauth_token);

                    // Only scheme, host and path are logged; GetLeftPart(UriPartial.Path) drops
                    // the query, so the signature and token are not written to the log.
                    DBG.INFO(string.Format("Login Facebook Base String = {0}", Url.GetLeftPart(UriPartial.Path)));

                    // DownloadString sends the GET request and returns the response
                    // as text.
                    fb_response_xml = mWebClient.DownloadString(Url);
                }
            }
            catch (Exception ex)
            {
                // Any failure, from building the Uri to the HTTP call, is stored rather than
                // thrown. Callers can tell a failure from an empty reply only by checking
                // LastException.
                LastException = ex;
            }
            return fb_response_xml;

        }
        /// <summary>
        /// Same signed GET flow as GetFaceBookFriendsList, but against mFaceBookAlbumsUrl. It reads
        /// raw bytes so that the decoding does not depend on the client's Encoding setting.
        /// </summary>
        public string GetFaceBookAlbum()
        {
            mWebClient.Headers.Clear();
            mWebClient.QueryString.Clear();
            string fb_response_xml = string.Empty;
            
            mWebClient.Headers.Add(HttpRequestHeader.UserAgent,
                string.Format("Gartelix Share /{0} /Platform=1",
                VersionInfo.GetBuildVersion()));
            mWebClient.Headers.Add(HttpRequestHeader.Accept, "*/*");
            mWebClient.Headers.Add(HttpRequestHeader.AcceptLanguage, "en-us");
            
            try
            {
                Uri Url;
                string authzHeader, signature;

                signature = string.Empty;
                if (GenerateOAuthSignature(mFaceBookAlbumsUrl, "GET",
                    ConfigManager.Instance.ConsumerKey, ConfigManager.Instance.ConsumerSecret,
                    ConfigManager.Instance.AccessToken, ConfigManager.Instance.AccessTokenSecret,
                    out authzHeader, out signature))
                {
                    string oauth_token = string.IsNullOrEmpty(ConfigManager.Instance.AccessToken) ?
                        "" : "&oauth_token=" + ConfigManager.Instance.AccessToken;
                    Url = new Uri(mFaceBookAlbumsUrl + "?" + authzHeader +
                            "&oauth_signature=" + HttpUtility.UrlEncode(signature) + oauth_token);

                    DBG.INFO(string.Format("GetFaceBookAlbum - Base String = {0}", Url.GetLeftPart(UriPartial.Path)));

                    byte[] response = mWebClient.DownloadData(Url);
                    // The response is decoded as UTF-8.
                    fb_response_xml = Encoding.UTF8.GetString(response);
                }
            }
            catch (Exception ex)
            {
                // On failure the empty string set above is returned and the error is kept in
                // LastException.
                LastException = ex;
            }
            return fb_response_xml;
            
        }
        /// <summary>
        /// Uploads one file to mUploadUrl as a multipart form. The form carries the share name,
        /// file name, optional album fields, a timestamp, the size, tags and rating, the MIME type,
        /// an optional owner and the file bytes read from filename. fileInstance supplies the name,
        /// size and dates sent as fields, while filename is the path actually read. Returns
        /// mLastResponse after the asynchronous upload's wait ends, or an empty string when the
        /// client is not registered.
        /// </summary>
        public string UploadFile(string shareName, string shareOwner, FileInstance fileInstance,
            string filename, string facebook_album_id, ProgressDelegate uploadDelegate)
        {
            DBG.INFO(string.Format("Http UploadFile : ShareOwner - [{0}]", shareOwner));
            string meta_data = string.Empty ;
            // Start time and progress are reset so that progress for this transfer is counted from
            // zero.
            mCurrentTransferFileStartTime = DateTime.Now;
            mCurrentTransferFileProgress = 0;

            mLastResponse = string.Empty;
            // Unique separator string denoting a split between values
            // posted in the body of the request
            
            string strBoundary = "AaB03x";
            // Cleared before anything is sent; the wait loop further down runs until this flag
            // becomes true.
            mUploadInProgress = false;

            // A delegate is stored only when none is set yet. The first non-null delegate passed
            // to any upload method therefore stays in use, and later ones are ignored.
            if (mProgressDelegate == null && uploadDelegate != null)
            {
                mProgressDelegate = uploadDelegate;
            }


            // Returns before touching mWebClient, so an unregistered client sends nothing and gets
            // the empty mLastResponse set above.
            if (!IsRegistered())
            {
                DBG.VERBOSE("Not registered.");
                return mLastResponse;
            }

            
            // Configure HTTP header for multi-part POST data request
            mWebClient.Headers.Clear();
            mWebClient.QueryString.Clear();
            // The boundary in this header must equal strBoundary as used for every part below, or
            // the server cannot split the body.
            mWebClient.Headers.Add(HttpRequestHeader.ContentType,
                "multipart/form-data; boundary=" + strBoundary);
            mWebClient.Headers.Add(HttpRequestHeader.UserAgent,
                string.Format("Gartelix Share /{0} /Platform=1",
                VersionInfo.GetBuildVersion()));
            mWebClient.Headers.Add(HttpRequestHeader.Accept, "*/*");
            mWebClient.Headers.Add(HttpRequestHeader.AcceptLanguage, "en-us");

            // Turn off processing of 100-Continue responses since they are no longer backward compatabible
            System.Net.ServicePointManager.Expect100Continue = false;

            // Create a string of request header data to include in the request
            StringBuilder sb = new StringBuilder();

            // Each text part follows one pattern: a "--AaB03x" line, a Content-Disposition line
            // naming the field, a blank line, then the value and CRLF. For a share named Trip this
            // writes "--AaB03x", the share_name disposition line, an empty line, then "Trip".
            sb.AppendFormat("--{0}\r\n", strBoundary);
            sb.AppendFormat("Content-Disposition: form-data; name=\"{0}\"\r\n", "share_name");
            sb.AppendFormat("\r\n{0}\r\n", shareName);

            sb.AppendFormat("--{0}\r\n", strBoundary);
            sb.AppendFormat("Content-Disposition: form-data; name=\"{0}\"\r\n", "file_name");
            sb.AppendFormat("\r\n{0}\r\n", fileInstance.Name);
            // The album flag "1" and the album id are sent only when an id is given; with a null
            // or empty id neither field appears.
            if (string.IsNullOrEmpty(facebook_album_id) == false)
            {
                sb.AppendFormat("--{0}\r\n", strBoundary);
                sb.AppendFormat("Content-Disposition: form-data; name=\"{0}\"\r\n", "facebook_album");
                sb.AppendFormat("\r\n{0}\r\n", "1");
                sb.AppendFormat("--{0}\r\n", strBoundary);
                sb.AppendFormat("Content-Disposition: form-data; name=\"{0}\"\r\n", "facebook_album_id");
                sb.AppendFormat("\r\n{0}\r\n", facebook_album_id);
            }
            // add timestamps
            DateTime d1970 = new DateTime(1970,1,1);
            // UtcNow keeps the timestamp independent of the machine's time zone, since the
            // subtraction below works on raw ticks.
            DateTime currentTimeStamp = DateTime.UtcNow;

            // Seconds since 1970-01-01 taken from UTC time, e.g. a UTC time one day after that
            // date gives 86400.
            TimeSpan diffSpan = new TimeSpan(currentTimeStamp.Ticks - d1970.Ticks);
            sb.AppendFormat("--{0}\r\n", strBoundary);
            sb.AppendFormat("Content-Disposition: form-data; name=\"{0}\"\r\n", "timestamp");
            // Casting TotalSeconds to long drops the fraction, so 86400.7 seconds is sent as
            // 86400.
            sb.AppendFormat("\r\n{0}\r\n", (long)(diffSpan.TotalSeconds));

            // add file size as a backup check
            sb.AppendFormat("--{0}\r\n", strBoundary);
            sb.AppendFormat("Content-Disposition: form-data; name=\"{0}\"\r\n", "file_size");
            sb.AppendFormat("\r\n{0}\r\n", fileInstance.Length);

            // add create/modify dates
            diffSpan = new TimeSpan(fileInstance.LastWriteTimeUtc.Ticks - d1970.Ticks);
            sb.AppendFormat("--{0}\r\n", strBoundary);
            sb.AppendFormat("Content-Disposition: form-data; name=\"{0}\"\r\n", "modify_date");
            sb.AppendFormat("\r\n{0}\r\n", string.Format("{0}", (long)(diffSpan.TotalSeconds)) );


            Hashtable dict = null;
            string ext = Path.GetExtension(fileInstance.Name);
            // Only image files have their embedded tags read. Lowercasing the extension makes
            // ".JPG" and ".jpg" map to the same type. Other files start with an empty table, so
            // every lookup below falls back to the tag database.
            if (TaggingDBExtensionHelper.GetFileType(ext.ToLower()) == FileAppType.Image)
            {
                try
                {
                    dict = TaggingHelper.GetImageFileTags(fileInstance.Name);
                }
                catch
                {
                    // A failure while reading embedded tags is swallowed; the empty table sends
                    // every lookup to TaggingDB instead.
                    dict = new Hashtable();
                }
            }
            else
            {
                dict = new Hashtable();
            }

            string tags = string.Empty;
            // A Hashtable returns null for a missing key, so this tests for an embedded Keywords
            // value. Embedded keywords are parsed and comma-joined; otherwise the database tags
            // for the file name are joined. Example: database tags "sea" and "sun" give "sea,sun".
            if (dict["Keywords"] != null)
            {
                tags = string.Join(",", TaggingHelper.ParseTags((string)dict["Keywords"]));
            }
            else
            {
                tags = string.Join(",", TaggingDB.Instance.GetTagsForFile(fileInstance.Name, "Keywords"));
            }
            if ((tags != string.Empty) || (tags != null))
            {
                // meta_data takes the form "tags=x,y"; the rating is appended after a semicolon
                // below, giving for example "tags=sea,sun;rating=4".
                meta_data = string.Format("tags={0}", tags);
            }

            string rating = string.Empty;
            if (dict["Rating"] != null)
            {
                // An embedded Rating is used as stored. Rating entries from the database are
                // comma-joined the same way as tags.
                rating = (string)dict["Rating"];
            }
            else
            {
                rating = string.Join(",", TaggingDB.Instance.GetTagsForFile(fileInstance.Name, "Rating"));
            }
            if ((rating != string.Empty) || (rating != null))
            {
                if (meta_data.Length > 0) meta_data += ";";
                meta_data += string.Format("rating={0}", rating);
            }

            DBG.INFO(string.Format("metadata = [{0}]", meta_data));

            // The metadata part is left out when it holds only bare keys, for example
            // "tags=;rating=" when neither source has tags or a rating.
            if ((meta_data.Length > 0) && !meta_data.Equals("tags=") && !meta_data.Equals("rating=") && !meta_data.Equals("tags=;rating=") && !meta_data.Equals("tags=rating="))
            {
                sb.AppendFormat("--{0}\r\n", strBoundary);
                sb.AppendFormat("Content-Disposition: form-data; name=\"{0}\"\r\n", "metadata");
                sb.AppendFormat("\r\n{0}\r\n", meta_data);
            }


            sb.AppendFormat("--{0}\r\n", strBoundary);
            sb.AppendFormat("Content-Disposition: form-data; name=\"{0}\"\r\n", "mime_type");
            // The type from GetContentType is sent twice: once as this field and again as the file
            // part's Content-Type.
            sb.AppendFormat("\r\n{0}\r\n",
                                 GetContentType(fileInstance.Name));

            // share_owner is sent only when given; a null or empty owner omits the field.
            if (!string.IsNullOrEmpty(shareOwner))
            {
                sb.AppendFormat("--{0}\r\n", strBoundary);
                sb.AppendFormat("Content-Disposition: form-data; name=\"{0}\"\r\n", "share_owner");
                sb.AppendFormat("\r\n{0}\r\n", shareOwner);
            }

            sb.AppendFormat("--{0}\r\n", strBoundary);
            // The file part comes last among the parts. Its filename attribute carries
            // fileInstance.Name, not the local path that is read below.
            sb.AppendFormat("Content-Disposition: form-data; name=\"{0}\"; filename=\"{1}\"\r\n", "file", fileInstance.Name);
            sb.AppendFormat("Content-Type: {0}",
                                 GetContentType(fileInstance.Name));

            // The Content-Type line above ends without CRLF. The first CRLF here ends that line,
            // and the second is the blank line that separates the part headers from the file
            // bytes.
            sb.Append("\r\n");
            sb.Append("\r\n");


            // Convert header string to a byte array. This will be pre-pended to 
            // the file data in the HTTP POST
            string strPostHeader = sb.ToString();
            // UTF-8 encoding means non-ASCII share names, file names or tags reach the server as
            // UTF-8 bytes.
            byte[] postHeaderBytes = Encoding.UTF8.GetBytes(strPostHeader);


            // trailer boundary

            byte[] boundaryBytes = Encoding.UTF8.GetBytes("\r\n--" + strBoundary + "\r\n");

            // The file is opened outside the try blocks, so a missing or locked file throws to the
            // caller instead of landing in LastException.
            FileStream fileStream = new System.IO.FileStream(filename,
            System.IO.FileMode.Open, System.IO.FileAccess.Read);
            try
            {
                // The whole file is read into one buffer sized from its length and cast to int, so
                // the request body is built entirely in memory.
                byte[] fileData = new byte[(int)fileStream.Length];
                // The loop ends when Read returns 0. After each non-zero read, the current body
                // and the buffer are passed to combinearrays, and the result becomes the new body.
                // DoEvents lets queued window messages run while reading.
                while (fileStream.Read(fileData, 0, fileData.Length) != 0)
                {
                    Application.DoEvents();
                    postHeaderBytes = combinearrays(postHeaderBytes, fileData);
                }
            }
            finally
            {
              if (fileStream != null)
              {
                fileStream.Close();
                fileStream.Dispose();                
              }
            }

            // The trailing boundary is added after the file bytes, so it follows the file data in
            // the body.
            postHeaderBytes = combinearrays(postHeaderBytes, boundaryBytes);
            try
            {
                Uri Url;
                string authzHeader, signature;

                signature = string.Empty;
                if (GenerateOAuthSignature(mUploadUrl, "POST",
                    ConfigManager.Instance.ConsumerKey, ConfigManager.Instance.ConsumerSecret,
                    ConfigManager.Instance.AccessToken, ConfigManager.Instance.AccessTokenSecret,
                    out authzHeader, out signature))
                {
                    string oauth_token = string.IsNullOrEmpty(ConfigManager.Instance.AccessToken) ?
                        "" : "&oauth_token=" + ConfigManager.Instance.AccessToken;
                    Url = new Uri(mUploadUrl + "?" + authzHeader +
                            "&oauth_signature=" + HttpUtility.UrlEncode(signature) + oauth_token);

                    DBG.INFO(string.Format("Upload Base String = {0}", Url.GetLeftPart(UriPartial.Path)));

                    // Progress is reported as 1 before the upload starts. The label is the
                    // AutoShareTask.Upload value, a colon and the file name.
                    if (mProgressDelegate != null)
                    {
                        mProgressDelegate(Galvilix.Utility.AutoShareTask.Upload + ":" + fileInstance.Name, 1);
                    }
                    mCurrentTransferFileProgress = 1;
                    // UploadDataAsync returns at once; the file name is passed as the user token
                    // of the asynchronous operation.
                    mWebClient.UploadDataAsync( Url, "POST", postHeaderBytes, fileInstance.Name);

                    // Blocks this method until mUploadInProgress turns true, checking once a
                    // second. DoEvents lets queued window messages run while the thread waits. On
                    // each pass where the app server status contains "Close", StopTransfers is
                    // called.
                    while (!mUploadInProgress)
                    {
                        Application.DoEvents();
                        if (ConfigManager.Instance.App_Server_Status.Contains(
                            ConfigManager.ServerStatus.Close.ToString()))
                        {
                            StopTransfers();
                        }
                        System.Threading.Thread.Sleep(1000);

                    }
                }
            }
            catch ( Exception ex )
            {
                DBG.ERROR(ex.ToString());
                // Setting the flag on failure leaves it as a finished upload would. The error is
                // logged and kept in LastException, and mLastResponse is returned as it stands.
                mUploadInProgress = true;
                LastException = ex;
            }
            return mLastResponse;
        }

        /// <summary>
        /// Uploads the file at filename to mAvatarUrl as a multipart form holding only the file
        /// part. It uses the same registration check, signing, asynchronous send and wait as
        /// UploadFile, and returns mLastResponse.
        /// </summary>
        public string UploadAvatarFile(string filename, ProgressDelegate uploadDelegate)
        {
            mCurrentTransferFileStartTime = DateTime.Now;
            mCurrentTransferFileProgress = 0;

            mLastResponse = string.Empty;
            // Unique separator string denoting a split between values
            // posted in the body of the request

            string strBoundary = "AaB03x";
            mUploadInProgress = false;

            if (mProgressDelegate == null && uploadDelegate != null)
            {
                mProgressDelegate = uploadDelegate;
            }


            if (!IsRegistered())
            {
                DBG.VERBOSE("Not registered.");
                return mLastResponse;
            }


            // Configure HTTP header for multi-part POST data request
            mWebClient.Headers.Clear();
            mWebClient.QueryString.Clear();
            mWebClient.Headers.Add(HttpRequestHeader.ContentType,
                "multipart/form-data; boundary=" + strBoundary);
            mWebClient.Headers.Add(HttpRequestHeader.UserAgent,
                string.Format("Gartelix Share /{0} /Platform=1",
                VersionInfo.GetBuildVersion()));
            mWebClient.Headers.Add(HttpRequestHeader.Accept, "*/*");
            mWebClient.Headers.Add(HttpRequestHeader.AcceptLanguage, "en-us");

            // Turn off processing of 100-Continue responses since they are no longer backward compatabible
            System.Net.ServicePointManager.Expect100Continue = false;

            // Create a string of request header data to include in the request
            StringBuilder sb = new StringBuilder();

            sb.AppendFormat("--{0}\r\n", strBoundary);
            // Unlike UploadFile, no text fields precede the file. filename serves as both the path
            // that is read and the filename attribute, and it goes into the part header exactly as
            // passed.
            sb.AppendFormat("Content-Disposition: form-data; name=\"{0}\"; filename=\"{1}\"\r\n", "file", filename);
            sb.AppendFormat("Content-Type: {0}",
                                 GetContentType(filename));

            sb.Append("\r\n");
            sb.Append("\r\n");


            // Convert header string to a byte array. This will be pre-pended to 
            // the file data in the HTTP POST
            string strPostHeader = sb.ToString();
            byte[] postHeaderBytes = Encoding.UTF8.GetBytes(strPostHeader);


            // trailer boundary

            byte[] boundaryBytes = Encoding.UTF8.GetBytes("\r\n--" + strBoundary + "\r\n");

            // The using block closes the stream even when reading throws. A failure to open still
            // throws to the caller, because it happens before the try below.
            using (System.IO.FileStream fileStream = new System.IO.FileStream(filename,
            System.IO.FileMode.Open, System.IO.FileAccess.Read))
            {
                byte[] fileData = new byte[(int)fileStream.Length];
                while (fileStream.Read(fileData, 0, fileData.Length) != 0)
                {
                    Application.DoEvents();
                    postHeaderBytes = combinearrays(postHeaderBytes, fileData);
                }

                fileStream.Close();
            }

            postHeaderBytes = combinearrays(postHeaderBytes, boundaryBytes);
            try
            {
                Uri Url;
                string authzHeader, signature;

                signature = string.Empty;
                if (GenerateOAuthSignature(mAvatarUrl, "POST",
                    ConfigManager.Instance.ConsumerKey, ConfigManager.Instance.ConsumerSecret,
                    ConfigManager.Instance.AccessToken, ConfigManager.Instance.AccessTokenSecret,
                    out authzHeader, out signature))
                {
                    string oauth_token = string.IsNullOrEmpty(ConfigManager.Instance.AccessToken) ?
                        "" : "&oauth_token=" + ConfigManager.Instance.AccessToken;
                    Url = new Uri(mAvatarUrl + "?" + authzHeader +
                            "&oauth_signature=" + HttpUtility.UrlEncode(signature) + oauth_token);

                    DBG.INFO(string.Format("Upload Base String = {0}", Url.GetLeftPart(UriPartial.Path)));

                    if (mProgressDelegate != null)
                    {
                        // Progress is labelled with the task prefix and the path as passed in
                        // filename.
                        mProgressDelegate(Galvilix.Utility.AutoShareTask.Upload + ":" + filename, 1);
                    }
                    mCurrentTransferFileProgress = 1;
                    // The path is passed as the user token of the asynchronous upload.
                    mWebClient.UploadDataAsync(Url, "POST", postHeaderBytes, filename);

                    // Same wait as in UploadFile: the loop runs once a second until
                    // mUploadInProgress turns true, and calls StopTransfers while the server
                    // status contains "Close".
                    while (!mUploadInProgress)
                    {
                        Application.DoEvents();
                        if (ConfigManager.Instance.App_Server_Status.Contains(
                            ConfigManager.ServerStatus.Close.ToString()))
                        {
                            StopTransfers();
                        }
                        System.Threading.Thread.Sleep(1000);

                    }
                }
            }
            catch (Exception ex)
            {
                DBG.ERROR(ex.ToString());
                // On failure the flag is set so the method does not wait, and the error is kept in
                // LastException.
                mUploadInProgress = true;
                LastException = ex;
            }
            return mLastResponse;
        }

        /// <summary>
        /// Sends one slice of a file to mSendFileUrl. packageId and filePos place the file within a
        /// package, sliceCount and slicePos place the slice within the file, and the bytes are read
        /// from filename. The slice_size and slice_checksum fields are fileInstance's Length and
        /// Checksum.
        /// </summary>
        public string UploadSendFile(FileInstance fileInstance, string filename,
            string packageId, int filePos, string mimeType, string metadata,
            int sliceCount, int slicePos, ProgressDelegate uploadDelegate)
        {
            mCurrentTransferFileStartTime = DateTime.Now;
            mCurrentTransferFileProgress = 0;

            mLastResponse = string.Empty;
            // Unique separator string denoting a split between values
            // posted in the body of the request

            string strBoundary = "AaB03x";
            mUploadInProgress = false;

            if (mProgressDelegate == null && uploadDelegate != null)
            {
                mProgressDelegate = uploadDelegate;
            }


            if (!IsRegistered())
            {
                DBG.VERBOSE("Not registered.");
                return mLastResponse;
            }


            // Configure HTTP header for multi-part POST data request
            mWebClient.Headers.Clear();
            mWebClient.QueryString.Clear();
            mWebClient.Headers.Add(HttpRequestHeader.ContentType,
                "multipart/form-data; boundary=" + strBoundary);
            // This user agent takes the product name from ConfigManager instead of the fixed name
            // used by the other methods.
            mWebClient.Headers.Add(HttpRequestHeader.UserAgent,
                string.Format("{0} /{1} /Platform=1",
                ConfigManager.Instance.ProductName,
                VersionInfo.GetBuildVersion()));
            mWebClient.Headers.Add(HttpRequestHeader.Accept, "*/*");
            mWebClient.Headers.Add(HttpRequestHeader.AcceptLanguage, "en-us");

            // Turn off processing of 100-Continue responses since they are no longer backward compatabible
            System.Net.ServicePointManager.Expect100Continue = false;

            // Create a string of request header data to include in the request
            StringBuilder sb = new StringBuilder();

            sb.AppendFormat("--{0}\r\n", strBoundary);
            sb.AppendFormat("Content-Disposition: form-data; name=\"{0}\"\r\n", "package_id");
            sb.AppendFormat("\r\n{0}\r\n", packageId);

            sb.AppendFormat("--{0}\r\n", strBoundary);
            sb.AppendFormat("Content-Disposition: form-data; name=\"{0}\"\r\n", "file_pos");
            sb.AppendFormat("\r\n{0}\r\n", filePos);

            sb.AppendFormat("--{0}\r\n", strBoundary);
            sb.AppendFormat("Content-Disposition: form-data; name=\"{0}\"\r\n", "file_name");
            sb.AppendFormat("\r\n{0}\r\n", fileInstance.Name);
            sb.AppendFormat("--{0}\r\n", strBoundary);
            sb.AppendFormat("Content-Disposition: form-data; name=\"{0}\"\r\n", "mime_type");
            sb.AppendFormat("\r\n{0}\r\n", GetContentType(fileInstance.Name));

            // The metadata field is always sent here, even when empty, whereas UploadFile omits it
            // when it holds no values.
            sb.AppendFormat("--{0}\r\n", strBoundary);
            sb.AppendFormat("Content-Disposition: form-data; name=\"{0}\"\r\n", "metadata");
            sb.AppendFormat("\r\n{0}\r\n", metadata);

            sb.AppendFormat("--{0}\r\n", strBoundary);
            sb.AppendFormat("Content-Disposition: form-data; name=\"{0}\"\r\n", "slice_size");
            sb.AppendFormat("\r\n{0}\r\n", fileInstance.Length);

            // add slice checksum as a backup check
            sb.AppendFormat("--{0}\r\n", strBoundary);
            sb.AppendFormat("Content-Disposition: form-data; name=\"{0}\"\r\n", "slice_checksum");
            sb.AppendFormat("\r\n{0}\r\n", fileInstance.Checksum);

            // Both slice numbers are written exactly as given; this method does not check one
            // against the other.
            sb.AppendFormat("--{0}\r\n", strBoundary);
            sb.AppendFormat("Content-Disposition: form-data; name=\"{0}\"\r\n", "slice_count");
            sb.AppendFormat("\r\n{0}\r\n", sliceCount);

            sb.AppendFormat("--{0}\r\n", strBoundary);
            sb.AppendFormat("Content-Disposition: form-data; name=\"{0}\"\r\n", "slice_pos");
            sb.AppendFormat("\r\n{0}\r\n", slicePos);
           
            sb.AppendFormat("--{0}\r\n", strBoundary);
            sb.AppendFormat("Content-Disposition: form-data; name=\"{0}\"; filename=\"{1}\"\r\n", "file", fileInstance.Name);
            sb.AppendFormat("Content-Type: {0}",
                                 GetContentType(fileInstance.Name));

            sb.Append("\r\n");
            sb.Append("\r\n");


            // Convert header string to a byte array. This will be pre-pended to 
            // the file data in the HTTP POST
            string strPostHeader = sb.ToString();
            byte[] postHeaderBytes = Encoding.UTF8.GetBytes(strPostHeader);


            // trailer boundary

            byte[] boundaryBytes = Encoding.UTF8.GetBytes("\r\n--" + strBoundary + "\r\n");

            using (System.IO.FileStream fileStream = new System.IO.FileStream(filename,
            System.IO.FileMode.Open, System.IO.FileAccess.Read))
            {
                // As in the other uploads, the whole slice file is read into one buffer sized from
                // its length and then appended to the body.
                byte[] fileData = new byte[(int)fileStream.Length];
                while (fileStream.Read(fileData, 0, fileData.Length) != 0)
                {
                    Application.DoEvents();
                    postHeaderBytes = combinearrays(postHeaderBytes, fileData);
                }

                fileStream.Close();
            }

            postHeaderBytes = combinearrays(postHeaderBytes, boundaryBytes);
            try
            {
                Uri Url;
                string authzHeader, signature;

                signature = string.Empty;
                if (GenerateOAuthSignature(mSendFileUrl, "POST",
                    ConfigManager.Instance.ConsumerKey, ConfigManager.Instance.ConsumerSecret,
                    ConfigManager.Instance.AccessToken, ConfigManager.Instance.AccessTokenSecret,
                    out authzHeader, out signature))
                {
                    string oauth_token = string.IsNullOrEmpty(ConfigManager.Instance.AccessToken) ?
                        "" : "&oauth_token=" + ConfigManager.Instance.AccessToken;
                    Url = new Uri(mSendFileUrl + "?" + authzHeader +
                            "&oauth_signature=" + HttpUtility.UrlEncode(signature) + oauth_token);

                    DBG.INFO(string.Format("Upload Base String = {0}", Url.GetLeftPart(UriPartial.Path)));

                    if (mProgressDelegate != null)
                    {
                        // Progress is labelled with the file name alone, without the task prefix
                        // used by the other uploads.
                        mProgressDelegate(fileInstance.Name, 1);
                    }
                    mCurrentTransferFileProgress = 1;
                    mWebClient.UploadDataAsync(Url, "POST", postHeaderBytes, fileInstance.Name);

                    // The method waits here until mUploadInProgress turns true, exactly as
                    // UploadFile does.
                    while (!mUploadInProgress)
                    {
                        Application.DoEvents();
                        if (ConfigManager.Instance.App_Server_Status.Contains(
                            ConfigManager.ServerStatus.Close.ToString()))
                        {
                            StopTransfers();
                        }
                        System.Threading.Thread.Sleep(1000);

                    }
                }
            }
            catch (Exception ex)
            {
                DBG.ERROR(ex.ToString());
                // On failure the flag is set and the error is logged and kept in LastException;
                // mLastResponse is returned as it stands.
                mUploadInProgress = true;
                LastException = ex;
            }
            return mLastResponse;
        }
        /// <summary>
        /// Sends file metadata as form values; bNew selects POST to add a record and PUT to update
        /// one. Returns the UTF-8 response, or an empty string on failure.
        /// </summary>
        public string AddOrUpdateFileMetaData(FileInstance fileInstance,string unique_file_id, string shareName,string shareOwner, bool bNew)
        {
            DBG.INFO(string.Format("WebDav UploadFile : ShareOwner - [{0}]", shareOwner));

            // Configure HTTP header
            mWebClient.Headers.Clear();
            mWebClient.QueryString.Clear();

            string fb_response_xml = string.Empty;
            mWebClient.Headers.Add(HttpRequestHeader.UserAgent,
                string.Format("Gartelix Share /{0} /Platform=1",
                VersionInfo.GetBuildVersion()));
            mWebClient.Headers.Add(HttpRequestHeader.Accept, "*/*");
            mWebClient.Headers.Add(HttpRequestHeader.AcceptLanguage, "en-us");

            // The same verb is passed to signing and to UploadValues, so the signature matches the
            // request that is sent.
            string reqType = bNew ? "POST" : "PUT";

            // Fields go into a NameValueCollection, which UploadValues sends as a URL-encoded form
            // rather than as multipart.
            NameValueCollection nvc = new NameValueCollection();

            Hashtable dict = null;
            string ext = Path.GetExtension(fileInstance.Name);
            // Tag sources follow the same rule as in UploadFile: embedded tags for images, and the
            // tag database when a key is missing or reading fails.
            if (TaggingDBExtensionHelper.GetFileType(ext.ToLower()) == FileAppType.Image)
            {
                try
                {
                    dict = TaggingHelper.GetImageFileTags(fileInstance.Name);
                }
                catch
                {
                    dict = new Hashtable();
                }
            }
            else
            {
                dict = new Hashtable();
            }

            string tags = string.Empty;
            if (dict["Keywords"] != null)
            {
                tags = string.Join(",", TaggingHelper.ParseTags((string)dict["Keywords"]));
            }
            else
            {
                tags = string.Join(",", TaggingDB.Instance.GetTagsForFile(fileInstance.Name, "Keywords"));
            }

            string metadata = string.Empty;
            // Unlike UploadFile, tags enter metadata only when non-empty. An empty tag list leaves
            // metadata empty, so the rating becomes the first entry.
            if (!string.IsNullOrEmpty(tags))
            {
                if (!string.IsNullOrEmpty(metadata)) metadata += ";";
                metadata = string.Format("tags={0}", tags);
            }
         
            string rating = string.Empty;
            if (dict["Rating"] != null)
            {
                rating = (string)dict["Rating"];
            }
            else
            {
                rating = string.Join(",", TaggingDB.Instance.GetTagsForFile(fileInstance.Name, "Rating"));
            }
            if (!string.IsNullOrEmpty(rating))
            {
                if (metadata.Length > 0) metadata += ";";
                // Example: tags "sea" and rating "4" give "tags=sea;rating=4"; with no tags the
                // result is "rating=4".
                metadata += string.Format("rating={0}", rating);
            }
            DBG.INFO(string.Format("metadata = [{0}]", metadata));

            // Comments are not part of metadata; they go into their own comment field below,
            // comma-joined when they come from the database.
            string comment = string.Empty;
            if (dict["Comments"] != null)
            {
                comment = (string)dict["Comments"];
            }
            else
            {
                comment = string.Join(",", TaggingDB.Instance.GetTagsForFile(fileInstance.Name, "Comments"));
            }

            string title = string.Empty;
            if (dict["Title"] != null)
            {
                title = (string)dict["Title"];
            }
            else
            {
                title = string.Join(",", TaggingDB.Instance.GetTagsForFile(fileInstance.Name, "Title"));
            }
            // Title is appended last, for example "tags=sea;rating=4;title=Beach".
            if (!string.IsNullOrEmpty(title))
            {
                if (metadata.Length > 0) metadata += ";";
                metadata += string.Format("title={0}", title);
            }
            // add create/modify dates
            DateTime d1970 = new DateTime(1970,1,1);
            // Seconds since 1970 from the file's UTC write time, with the fraction dropped as in
            // UploadFile.
            TimeSpan diffSpan = new TimeSpan(fileInstance.LastWriteTimeUtc.Ticks - d1970.Ticks);
            nvc.Add("modify_date", string.Format("{0}",
            (long)(diffSpan.TotalSeconds)));

            nvc.Add("share_name", shareName);
            nvc.Add("file_name",fileInstance.Name);
            nvc.Add("file_size", fileInstance.Length.ToString());
            nvc.Add("mime_type",GetContentType(fileInstance.Name));


            // The metadata field is sent only when it holds more than bare keys.
            if (metadata.Length > 0 && !metadata.Equals("tags=") &&
                !metadata.Equals("rating=") &&
                !metadata.Equals("title=") &&
                !metadata.Equals("tags=;rating=") &&
                !metadata.Equals("tags=rating="))
            {
                nvc.Add("metadata", metadata);
            }
            // comment and share_owner are omitted when empty, while file_id is always added.
            if (!string.IsNullOrEmpty(comment))
            {
                nvc.Add("comment", comment);
            }

            nvc.Add("file_id", unique_file_id);
            if (!string.IsNullOrEmpty(shareOwner))
            {
                nvc.Add("share_owner", shareOwner);
            }

            try
            {
                Uri Url;
                string authzHeader, signature;

                
                signature = string.Empty;
                if (GenerateOAuthSignature(mFileMetaDataUrl , reqType,
                    ConfigManager.Instance.ConsumerKey, ConfigManager.Instance.ConsumerSecret,
                    ConfigManager.Instance.AccessToken, ConfigManager.Instance.AccessTokenSecret,
                    out authzHeader, out signature))
                {
                    string oauth_token = string.IsNullOrEmpty(ConfigManager.Instance.AccessToken) ?
                        "" : "&oauth_token=" + ConfigManager.Instance.AccessToken;
                    Url = new Uri(mFileMetaDataUrl + "?" + authzHeader + 
                            "&oauth_signature=" + HttpUtility.UrlEncode(signature) + oauth_token);

                    DBG.VERBOSE(string.Format("AddOrUpdateFileMetaData - Base String = {0}", Url.GetLeftPart(UriPartial.Path)));
           
                    // UploadValues is synchronous, so unlike the file uploads no wait loop is
                    // needed; the reply bytes are decoded as UTF-8.
                    byte[] response =  mWebClient.UploadValues(Url, reqType, nvc);
                    fb_response_xml   = Encoding.UTF8.GetString(response);
                   
                }
          }
          catch (Exception ex)
          {
              // On any failure the empty string set above is returned and the error stays in
              // LastException.
              LastException = ex;
          }
          return fb_response_xml;
        }

    }
}

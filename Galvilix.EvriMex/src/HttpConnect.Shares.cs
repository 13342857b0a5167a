/*
 * Sends share-related requests to a cloud service through one shared WebClient, mWebClient, and
 * handles the events of an asynchronous data upload. Each command method clears the client's
 * headers and query string. Before sending, it adds the same User-Agent, Accept and
 * Accept-Language headers. All but SendConfirmation then build a signed URL from
 * GenerateOAuthSignature and the ConfigManager credentials. Each method makes one blocking GET,
 * POST or PUT and returns the reply as a string. Failures are not rethrown: the exception goes to
 * LastException and the method returns an empty string. The two callbacks write mLastResponse,
 * LastException, mUploadInProgress and mCurrentTransferFileProgress, and report percentages
 * through mProgressDelegate.
 */
using System;
using System.Collections.Specialized;
using System.Net;
using System.Threading;

using Galvilix.Utility;
using System.Text;
using System.Web;
using System.Collections.Generic;


namespace Galvilix.EvriMex
{

        #region HttpConnect class

        public partial class HttpConnect : IDisposable
        {
            #region callbacks





            /// <summary>
            /// Completion handler for a WebClient data upload. On success it decodes the reply
            /// bytes as UTF-8 into mLastResponse. Otherwise it stores the error text there and the
            /// error itself in LastException. The flag at the end is set after the try/catch, on
            /// both paths.
            /// </summary>
            void UploadFileCallback(System.Object sender, UploadDataCompletedEventArgs e)
            {
                try
                {
                    // Cancelled and Error are tested before e.Result is read, because WebClient's
                    // Result property throws when the transfer was cancelled or failed. Only a
                    // finished, error-free upload reaches the decode.
                    if (!e.Cancelled && e.Error == null)
                    {
                        // The upload reply is decoded as UTF-8 bytes. The command methods below
                        // decode their replies the same way.
                        mLastResponse = System.Text.Encoding.UTF8.GetString(e.Result);
                        DBG.INFO("HttpConnect::UploadFileCallback - Upload Completed.");
                    }
                    else
                    {
                        // Exception.ToString gives the type, message and stack trace. So after a
                        // failed upload, mLastResponse holds this error text in place of a server
                        // reply.
                        mLastResponse = e.Error.ToString();
                        // The error is kept in LastException as well, so a caller can tell a
                        // failed upload from a reply that merely looks like an error.
                        LastException = e.Error;
                        DBG.ERROR(String.Format("HttpConnect::UploadFileCallback - Error uploading or upload cancelled: {0}", mLastResponse));
                    }
                }
                catch (Exception ex)
                {
                    // This catch does not assign mLastResponse. If decoding or logging throws,
                    // mLastResponse keeps whatever it held before, and only LastException records
                    // the problem.
                    LastException = ex;
                    DBG.ERROR(String.Format("HttpConnect::UploadFileCallback - Error downloading or download cancelled: {0}", ex.ToString()));
                }
                // This runs after the try/catch, once mLastResponse or LastException has been
                // written. It is reached on the success path and on the failure path alike.
                mUploadInProgress = true;
            }


            /// <summary>
            /// Progress handler for the same upload. It forwards a percentage to mProgressDelegate
            /// only when the upload has moved forward and at least a second has passed since the
            /// file's start time.
            /// </summary>
            void UploadProgressCallback(System.Object sender, UploadProgressChangedEventArgs e)
            {
                // Yield processing.
                System.Threading.Thread.Sleep(0);

                // UserState is cast to string here and again when the progress key is built. The
                // upload therefore has to be started with a string user token, or these casts
                // throw InvalidCastException.
                DBG.VERBOSE("UploadProgressCallback: [file: " + (string)e.UserState + "]");
                // BytesSent is the running total for the current upload, not the size of this
                // chunk.
                DBG.VERBOSE("bytes xfer: " + e.BytesSent + " bytes");

                // Exceptions inside this block, including any thrown by the progress delegate, are
                // caught below. They do not escape into WebClient's event dispatch.
                try
                {
                    int progressPct = e.ProgressPercentage;
                    // mCurrentTransferFileProgress holds the last percentage that was reported,
                    // not the last one received. Equal or lower values are dropped, so reported
                    // progress only rises.
                    if (progressPct > mCurrentTransferFileProgress)
                    {
                        // Elapsed time is measured from mCurrentTransferFileStartTime, the start
                        // of the file, not from the previous report. Once the first second has
                        // passed, every rise in the percentage passes the time test.
                        TimeSpan elapsed = DateTime.Now - mCurrentTransferFileStartTime;
                        // This skips the single case where nothing has been reported yet and the
                        // first value is already 100. An upload that jumps from 0 straight to 100
                        // produces no progress report at all; any earlier report, or any value
                        // below 100, passes.
                        if ((mCurrentTransferFileProgress != 0) || (progressPct != 100))
                        {
                            // Example: the start time is t=0. A value of 40 at t=0.5s is dropped
                            // and the stored progress stays 0. A value of 60 at t=1.2s is reported
                            // and stored. A value of 100 at t=2s is then reported too, because the
                            // stored value is no longer 0.
                            if (elapsed > TimeSpan.FromSeconds(1))
                            {
                                // A null delegate only skips the call. The percentage below is
                                // still stored, so the same filters keep applying when no one is
                                // listening.
                                if (mProgressDelegate != null)
                                {
                                    // The key passed to the delegate is AutoShareTask.FILE, a
                                    // colon and the UserState string.
                                    mProgressDelegate.Invoke(AutoShareTask.FILE + ":" + (string)e.UserState, progressPct);
                                }
                                // The percentage is stored only when it passed both the increase
                                // test and the time test. Values held back by the one-second rule
                                // are not remembered.
                                mCurrentTransferFileProgress = progressPct;
                            }

                        }
                    }
                }
                catch (Exception ex)
                {
                    // A failure while handling progress is recorded in LastException. It also sets
                    // mUploadInProgress, just as the completion callback does.
                    LastException = ex;
                    DBG.ERROR(String.Format("HttpConnect::UploadProgressCallback - Error uploading or upload cancelled: {0}", ex.ToString()));
                    mUploadInProgress = true;
                }
            }

            //---------------------------------------------------------------------------------
            #endregion callbacks

            //---------------------------------------------------------------------------------

            #region Cloud Commands




            public string GetShareDefaultValues() 
            {
                string cLine = String.Empty;
                // Clearing first keeps headers or query values left on the shared mWebClient by an
                // earlier command out of this request. Without it, the Add calls below could find
                // an existing User-Agent entry.
                mWebClient.Headers.Clear();
                mWebClient.QueryString.Clear();
                
                string retString = String.Empty;


                // Every command sends these same three headers. The User-Agent carries
                // VersionInfo.GetBuildVersion().
                mWebClient.Headers.Add(HttpRequestHeader.UserAgent, String.Format("Gartelix Share /{0} /Platform=1", VersionInfo.GetBuildVersion()));
                mWebClient.Headers.Add(HttpRequestHeader.Accept, "*/*");
                mWebClient.Headers.Add(HttpRequestHeader.AcceptLanguage, "en-us");

                try
                {
                    string baseString = string.Empty;
                    string oAuthSignature = string.Empty;

                    // If GenerateOAuthSignature returns false, no request is made. The method
                    // returns the empty string and leaves LastException unchanged, so that outcome
                    // looks the same to the caller as an empty reply.
                    if (GenerateOAuthSignature(mShareDefaultValuesUrl, "GET", ConfigManager.Instance.ConsumerKey,
                        ConfigManager.Instance.ConsumerSecret, ConfigManager.Instance.AccessToken, ConfigManager.Instance.AccessTokenSecret,
                        out oAuthSignature, out baseString))
                    {
                        // The oauth_token parameter is sent only when ConfigManager holds a
                        // non-empty access token. Otherwise it is left out entirely, not sent
                        // empty.
                        string token = (string.IsNullOrEmpty(ConfigManager.Instance.AccessToken) == true) ? "" : "&oauth_token=" + ConfigManager.Instance.AccessToken;
                        // The URL is built as the endpoint, then "?", then the first out value as
                        // given, then "&oauth_signature=" with the second out value URL-encoded,
                        // then the optional token. The endpoint URL and verb passed to
                        // GenerateOAuthSignature are the ones used for the request.
                        Uri requestAddress = new Uri(mShareDefaultValuesUrl + "?" + oAuthSignature + "&oauth_signature=" + HttpUtility.UrlEncode(baseString) + token);

                        // GetLeftPart(UriPartial.Path) keeps only the scheme, host and path. The
                        // signature and token in the query string are not written to the log.
                        DBG.VERBOSE(string.Format("GetShareDefaultValues - Base String = {0}", requestAddress.GetLeftPart(UriPartial.Path)));
                        // DownloadData blocks until the whole reply arrives. A non-success HTTP
                        // status raises a WebException, which the catch below turns into an empty
                        // return.
                        byte[] responseArray = mWebClient.DownloadData(requestAddress);
                        // The response is decoded as UTF-8, as the upload callback does.
                        retString = Encoding.UTF8.GetString(responseArray);
                    }
                }
                catch (System.Exception ex)
                {
                    // The exception is not rethrown. The caller gets the empty string and has to
                    // look at LastException to learn what failed.
                    this.LastException = ex;
                }

                return retString;
            }


            /// <summary>
            /// List all the shares that the cloud knows about
            /// </summary>
            /// <param name="created"></param>
            /// <param name="joined"></param>
            /// <param name="invited"></param>
            /// <param name="verbose"></param>
            /// <returns></returns>
            public string ListMyShares(bool created, bool joined, bool invited, int verbose)
            {
                string cLine = String.Empty;
                // This is a signed GET to mListMyShareUrl. Its filter parameters are appended
                // after the signature and token, and the reply is returned as text.
                mWebClient.Headers.Clear();
                mWebClient.QueryString.Clear();

                string retString = String.Empty;



                mWebClient.Headers.Add(HttpRequestHeader.UserAgent, String.Format("Gartelix Share /{0} /Platform=1", VersionInfo.GetBuildVersion()));
                mWebClient.Headers.Add(HttpRequestHeader.Accept, "*/*");
                mWebClient.Headers.Add(HttpRequestHeader.AcceptLanguage, "en-us");



                string createdStr = String.Empty;

                // created is always sent, as "true" or "false", because bool.ToString gives
                // "True"/"False" and ToLower folds the case.
                createdStr = "&created=" + created.ToString().ToLower();

                string joinedStr = String.Empty;
                // joined and invited are sent only when true. A false value leaves the parameter
                // out instead of sending "false".
                if (joined)
                {
                    joinedStr = "&joined=true";
                }


                string invitedStr = String.Empty;
                if (invited)
                {
                    invitedStr = "&invited=true";
                }

                // verbose is always sent as its decimal text, so 0 and negative values go to the
                // server too.
                string verboseStr = "&verbose=" + verbose.ToString();


                try
                {
                    string baseString = string.Empty;
                    string oAuthSignature = string.Empty;

                    if (GenerateOAuthSignature(mListMyShareUrl, "GET", ConfigManager.Instance.ConsumerKey,
                        ConfigManager.Instance.ConsumerSecret, ConfigManager.Instance.AccessToken, ConfigManager.Instance.AccessTokenSecret,
                        out oAuthSignature, out baseString))
                    {
                        // Example: created=false, joined=true, invited=false, verbose=2 gives
                        // "&created=false&joined=true&verbose=2". The string starts with "&"
                        // because it is appended after the token or signature.
                        string query = createdStr + joinedStr + invitedStr + verboseStr;

                        string token = (string.IsNullOrEmpty(ConfigManager.Instance.AccessToken) == true) ? "" : "&oauth_token=" + ConfigManager.Instance.AccessToken;
                        // The filter parameters come last in the URL, after the signature and
                        // optional token.
                        Uri requestAddress = new Uri(mListMyShareUrl + "?" + oAuthSignature + "&oauth_signature="
                            + HttpUtility.UrlEncode(baseString) + token + query);

                        DBG.VERBOSE(string.Format("ListMyShares - Base String = {0}", requestAddress.GetLeftPart(UriPartial.Path)));
                        byte[] responseArray = mWebClient.DownloadData(requestAddress);
                        retString = Encoding.UTF8.GetString(responseArray);
                    }
                }
                catch (System.Exception ex)
                {
                    this.LastException = ex;
                }

                return retString;
            }

            /// <summary>
            /// Fetches one share by name with a signed GET. It signs against mCreateUrl, the same
            /// endpoint CreateShare writes to, and differs from it by verb and by sending
            /// share_name in the query string.
            /// </summary>
            public string GetShareDetails(string shareName)
            {
                string cLine = String.Empty;
                mWebClient.Headers.Clear();
                mWebClient.QueryString.Clear();

                string retString = String.Empty;

                mWebClient.Headers.Add(HttpRequestHeader.UserAgent, String.Format("Gartelix Share /{0} /Platform=1", VersionInfo.GetBuildVersion()));
                mWebClient.Headers.Add(HttpRequestHeader.Accept, "*/*");
                mWebClient.Headers.Add(HttpRequestHeader.AcceptLanguage, "en-us");

                // shareName is URL-encoded before it is appended, so '&', '#' or a space stay
                // part of the value.
                string shareNameStr = "&share_name=" + HttpUtility.UrlEncode(shareName);

                try
                {
                    string baseString = string.Empty;
                    string oAuthSignature = string.Empty;

                    // The GET verb and mCreateUrl given here must match the request made below,
                    // since both feed the same signed URL.
                    if (GenerateOAuthSignature(mCreateUrl, "GET", ConfigManager.Instance.ConsumerKey,
                        ConfigManager.Instance.ConsumerSecret, ConfigManager.Instance.AccessToken, ConfigManager.Instance.AccessTokenSecret,
                        out oAuthSignature, out baseString))
                    {
                        string token = (string.IsNullOrEmpty(ConfigManager.Instance.AccessToken) == true) ? "" : "&oauth_token=" + ConfigManager.Instance.AccessToken;
                        Uri requestAddress = new Uri(mCreateUrl + "?" + oAuthSignature + "&oauth_signature=" + HttpUtility.UrlEncode(baseString) + token + shareNameStr);

                        DBG.VERBOSE(string.Format("GetShareDetails - Base String = {0}", requestAddress.GetLeftPart(UriPartial.Path)));
                        byte[] responseArray = mWebClient.DownloadData(requestAddress);
                        retString = Encoding.UTF8.GetString(responseArray);
                    }
                }
                catch (System.Exception ex)
                {
                    this.LastException = ex;
                }

                return retString;
            }


            

            /// <summary>
            /// Creates a share with a POST, or updates one with a PUT when bNew is false, sending
            /// its settings as form fields. Optional values are left out when null or empty, so the
            /// server only sees the fields that were given.
            /// </summary>
            public string CreateShare(string ownerEmail, string shareName, string shareDescription, string emailList, string subject, string messages, string share_perm, string is_public, int sendMeACopy, string plan_guid, string plan_rules, string plan_def, bool bNew, bool is_FaceBook)
            {
                string cLine = String.Empty;
                // The client is cleared before the registration check. An unregistered call
                // therefore leaves mWebClient with no headers and no query values.
                mWebClient.Headers.Clear();
                mWebClient.QueryString.Clear();

                string retString = String.Empty;


                // Without registration, the method returns the empty string at once. No request is
                // made and LastException is not touched.
                if (!IsRegistered())
                {
                    DBG.VERBOSE("Not registered.");
                    return retString;
                }

                mWebClient.Headers.Add(HttpRequestHeader.UserAgent, String.Format("Gartelix Share /{0} /Platform=1", VersionInfo.GetBuildVersion()));
                mWebClient.Headers.Add(HttpRequestHeader.Accept, "*/*");
                mWebClient.Headers.Add(HttpRequestHeader.AcceptLanguage, "en-us");

                NameValueCollection mNVCollection = new NameValueCollection();

                // share_name is the only text field added without a check, so a null or empty name
                // still goes into the form.
                mNVCollection.Add("share_name", shareName);

                // The literal "default" is treated like an empty value: neither share_subject nor
                // share_message is sent in that case. Example: subject "default" with message "Hi"
                // sends only share_message=Hi.
                if(!string.IsNullOrEmpty(subject) && !subject.Equals("default"))
                    mNVCollection.Add("share_subject", subject);

                if(!string.IsNullOrEmpty(messages) && !messages.Equals("default"))
                    mNVCollection.Add("share_message", messages);
                
                

                if (!string.IsNullOrEmpty(shareDescription) && shareDescription.Length > 0)
                    mNVCollection.Add("description", shareDescription);

                // owner_email is added only when sendMeACopy is exactly 1. Any other number,
                // including 2 or -1, leaves it out.
                if (sendMeACopy == 1)
                    mNVCollection.Add("owner_email", ownerEmail);

                // For a Facebook share, three fixed fields with the value "1" are added, whatever
                // the other arguments are.
                if (is_FaceBook)
                {
                    mNVCollection.Add("facebook_album", "1");
                    mNVCollection.Add("share_location", "1");
                    mNVCollection.Add("share_description", "1");
                }

                // The remaining optional fields follow the same rule: sent as given when
                // non-empty, omitted otherwise. No value is checked or reformatted here.
                if (!String.IsNullOrEmpty(share_perm))
                {
                    mNVCollection.Add("share_perm", share_perm);
                }

                if (!string.IsNullOrEmpty(is_public))
                {
                    mNVCollection.Add("is_public", is_public);
                }

                if (!string.IsNullOrEmpty(emailList))
                {
                    mNVCollection.Add("recipients", emailList);
                }

                if (!String.IsNullOrEmpty(plan_guid))
                {
                    mNVCollection.Add("plan_guid", plan_guid);
                }

                if (!String.IsNullOrEmpty(plan_rules))
                {
                    mNVCollection.Add("plan_rules", plan_rules);
                }

                if (!String.IsNullOrEmpty(plan_def))
                {
                    mNVCollection.Add("plan_def", plan_def);
                }

                try
                {
                    string baseString = string.Empty;
                    string oAuthSignature = string.Empty;

                    // The verb is chosen from bNew both here and in UploadValues below. The signed
                    // verb and the verb actually sent must stay the same; changing one without the
                    // other sends a request signed for a different method.
                    if (GenerateOAuthSignature(mCreateUrl, bNew == true ? "POST" : "PUT", ConfigManager.Instance.ConsumerKey,
                        ConfigManager.Instance.ConsumerSecret, ConfigManager.Instance.AccessToken, ConfigManager.Instance.AccessTokenSecret,
                        out oAuthSignature, out baseString))
                    {
                        string token = (string.IsNullOrEmpty(ConfigManager.Instance.AccessToken) == true) ? "" : "&oauth_token=" + ConfigManager.Instance.AccessToken;
                        Uri requestAddress = new Uri(mCreateUrl + "?" + oAuthSignature + "&oauth_signature="
                            + HttpUtility.UrlEncode(baseString) + token);
                        DBG.INFO(string.Format("CreateShare - Base String = {0}", requestAddress.GetLeftPart(UriPartial.Path)));
                        // UploadValues sends the collection as an
                        // application/x-www-form-urlencoded body and URL-encodes each name and
                        // value. The signature and token stay in the query string.
                        byte[] responseArray = mWebClient.UploadValues(requestAddress, bNew == true ? "POST" : "PUT", mNVCollection);
                        retString = Encoding.UTF8.GetString(responseArray);
                    }
                }
                catch (System.Exception ex)
                {
                    this.LastException = ex;
                }
               
                return retString;
            }

            /// <param name="shareOwner"></param>
            /// <param name="shareName"></param>
            /// <param name="fileName"></param>
            /// <param name="pathCode"></param>
            /// <param name="comment"></param>
            /// <returns>json results</returns>
            public string AddFileComment(string shareOwner, string shareName, string fileName, string pathCode, string comment)
            {
                // Posts a comment on a file in a share to mCommentUrl as form fields. Each field
                // is added only when its argument is non-empty, so the server decides which
                // combination of owner, share, file and path code is enough.
                string cLine = String.Empty;

                string retString = String.Empty;


                mWebClient.Headers.Clear();
                mWebClient.QueryString.Clear();

                mWebClient.Headers.Add(HttpRequestHeader.UserAgent, String.Format("Gartelix Share /{0} /Platform=1", VersionInfo.GetBuildVersion()));
                mWebClient.Headers.Add(HttpRequestHeader.Accept, "*/*");
                mWebClient.Headers.Add(HttpRequestHeader.AcceptLanguage, "en-us");

                NameValueCollection mNVCollection = new NameValueCollection();

                if (!string.IsNullOrEmpty(shareOwner))
                    mNVCollection.Add("share_owner", shareOwner);

                if (!string.IsNullOrEmpty(shareName))
                    mNVCollection.Add("share_name", shareName);

                if (!string.IsNullOrEmpty(fileName))
                    mNVCollection.Add("file_name", fileName);

                if (!string.IsNullOrEmpty(pathCode))
                    mNVCollection.Add("pathcode", pathCode);

                if (!string.IsNullOrEmpty(comment))
                    mNVCollection.Add("comment", comment);

                try
                {
                    string baseString = string.Empty;
                    string oAuthSignature = string.Empty;

                    // This is the same endpoint that GetFileComments reads with GET. Here it is
                    // signed for POST.
                    if (GenerateOAuthSignature(mCommentUrl, "POST", ConfigManager.Instance.ConsumerKey,
                        ConfigManager.Instance.ConsumerSecret, ConfigManager.Instance.AccessToken, ConfigManager.Instance.AccessTokenSecret,
                        out oAuthSignature, out baseString))
                    {
                        string token = (string.IsNullOrEmpty(ConfigManager.Instance.AccessToken) == true) ? "" : "&oauth_token=" + ConfigManager.Instance.AccessToken;
                        Uri requestAddress = new Uri(mCommentUrl + "?" + oAuthSignature + "&oauth_signature="
                            + HttpUtility.UrlEncode(baseString) + token);
                        DBG.INFO(string.Format("AddFileComment - Base String = {0}", requestAddress.GetLeftPart(UriPartial.Path)));
                        // The form body carries only the non-empty fields. With every argument
                        // empty, an empty form is still posted.
                        byte[] responseArray = mWebClient.UploadValues(requestAddress, "POST", mNVCollection);
                        retString = Encoding.UTF8.GetString(responseArray);
                    }
                }
                catch (System.Exception ex)
                {
                    this.LastException = ex;
                }
           
                return retString;
            }

            /// <param name="email"></param>
            /// <returns>EMAIL_ALREADY_REGISTERED, EMAIL_IN_USE_HOWEVER_NOT_REGISTERED, OK</returns>
            public string SendConfirmation(string email)
            {
                // Posts an email address to mSendConfirmation. Unlike the other commands, it is
                // not signed and sends no oauth_token.
                string cLine = String.Empty;

                string retString = String.Empty;


                mWebClient.Headers.Clear();
                mWebClient.QueryString.Clear();

                
                mWebClient.Headers.Add(HttpRequestHeader.UserAgent, String.Format("Gartelix Share /{0} /Platform=1", VersionInfo.GetBuildVersion()));
                mWebClient.Headers.Add(HttpRequestHeader.Accept, "*/*");
                mWebClient.Headers.Add(HttpRequestHeader.AcceptLanguage, "en-us");

                NameValueCollection mNVCollection = new NameValueCollection();

                // An empty or null email leaves the form empty, but the POST is still made.
                if (!string.IsNullOrEmpty(email))
                    mNVCollection.Add("email", email);

               

                try
                {
                    // The URL is used exactly as stored, with no query string. A malformed value
                    // makes the Uri constructor throw, and the catch below turns that into an
                    // empty return.
                    Uri requestAddress = new Uri(mSendConfirmation);

                    byte[] responseArray = mWebClient.UploadValues(requestAddress, "POST", mNVCollection);
                    retString = Encoding.UTF8.GetString(responseArray);
                }
                catch (System.Exception ex)
                {
                    this.LastException = ex;
                }
           
                return retString;
            }

            /// <param name="shareOwner"></param>
            /// <param name="shareName"></param>
            /// <param name="fileName"></param>
            /// <param name="pathCode"></param>
            /// <param name="tags"></param>
            /// <returns>json results</returns>
            public string AddFileTags(string shareOwner, string shareName, string fileName, string pathCode, string tags)
            {
                // Posts tags for a file in a share to mTagsUrl, following the same pattern as
                // AddFileComment: form fields are added only when non-empty. The tags string is
                // sent unchanged as one field.
                string cLine = String.Empty;

                string retString = String.Empty;


                mWebClient.Headers.Clear();
                mWebClient.QueryString.Clear();

                mWebClient.Headers.Add(HttpRequestHeader.UserAgent, String.Format("Gartelix Share /{0} /Platform=1", VersionInfo.GetBuildVersion()));
                mWebClient.Headers.Add(HttpRequestHeader.Accept, "*/*");
                mWebClient.Headers.Add(HttpRequestHeader.AcceptLanguage, "en-us");

                NameValueCollection mNVCollection = new NameValueCollection();

                if (!string.IsNullOrEmpty(shareOwner))
                    mNVCollection.Add("share_owner", shareOwner);

                if (!string.IsNullOrEmpty(shareName))
                    mNVCollection.Add("share_name", shareName);

                if (!string.IsNullOrEmpty(fileName))
                    mNVCollection.Add("file_name", fileName);

                if (!string.IsNullOrEmpty(pathCode))
                    mNVCollection.Add("pathcode", pathCode);

                if (!string.IsNullOrEmpty(tags))
                    mNVCollection.Add("tags", tags);

                try
                {
                    string baseString = string.Empty;
                    string oAuthSignature = string.Empty;

                    // Signed for POST against mTagsUrl, the same URL the request below goes to.
                    if (GenerateOAuthSignature(mTagsUrl, "POST", ConfigManager.Instance.ConsumerKey,
                        ConfigManager.Instance.ConsumerSecret, ConfigManager.Instance.AccessToken, ConfigManager.Instance.AccessTokenSecret,
                        out oAuthSignature, out baseString))
                    {
                        string token = (string.IsNullOrEmpty(ConfigManager.Instance.AccessToken) == true) ? "" : "&oauth_token=" + ConfigManager.Instance.AccessToken;
                        Uri requestAddress = new Uri(mTagsUrl + "?" + oAuthSignature + "&oauth_signature="
                            + HttpUtility.UrlEncode(baseString) + token);
                        DBG.INFO(string.Format("AddFileComment - Base String = {0}", requestAddress.GetLeftPart(UriPartial.Path)));
                        byte[] responseArray = mWebClient.UploadValues(requestAddress, "POST", mNVCollection);
                        retString = Encoding.UTF8.GetString(responseArray);
                    }
                }
                catch (System.Exception ex)
                {
                    this.LastException = ex;
                }
           
                return retString;
            }


            /// <param name="shareOwner"></param>
            /// <param name="shareName"></param>
            /// <param name="fileName"></param>
            /// <param name="pathCode"></param>
            /// <param name="rating"></param>
            /// <returns>json results</returns>
            public string AddFileRating(string shareOwner, string shareName, string fileName, string pathCode, int rating)
            {
                // Posts a rating for a file to mRatingUrl. The text fields are optional as in
                // AddFileComment, while the rating is always sent.
                string cLine = String.Empty;

                string retString = String.Empty;


                mWebClient.Headers.Clear();
                mWebClient.QueryString.Clear();

                mWebClient.Headers.Add(HttpRequestHeader.UserAgent, String.Format("Gartelix Share /{0} /Platform=1", VersionInfo.GetBuildVersion()));
                mWebClient.Headers.Add(HttpRequestHeader.Accept, "*/*");
                mWebClient.Headers.Add(HttpRequestHeader.AcceptLanguage, "en-us");

                NameValueCollection mNVCollection = new NameValueCollection();

                if (!string.IsNullOrEmpty(shareOwner))
                    mNVCollection.Add("share_owner", shareOwner);

                if (!string.IsNullOrEmpty(shareName))
                    mNVCollection.Add("share_name", shareName);

                if (!string.IsNullOrEmpty(fileName))
                    mNVCollection.Add("file_name", fileName);

                if (!string.IsNullOrEmpty(pathCode))
                    mNVCollection.Add("pathcode", pathCode);

                
                    // The rating is always included, because an int has no empty value. Example: a
                    // rating of 4 sends point=4, and 0 or -1 are sent as they are, with no range
                    // check here.
                    mNVCollection.Add("point", rating.ToString());



                try
                {
                    string baseString = string.Empty;
                    string oAuthSignature = string.Empty;

                    // mRatingUrl is shared with both GetFileRatings overloads. Only the verb, POST
                    // here and GET there, separates writing a rating from reading ratings.
                    if (GenerateOAuthSignature(mRatingUrl, "POST", ConfigManager.Instance.ConsumerKey,
                        ConfigManager.Instance.ConsumerSecret, ConfigManager.Instance.AccessToken, ConfigManager.Instance.AccessTokenSecret,
                        out oAuthSignature, out baseString))
                    {
                        string token = (string.IsNullOrEmpty(ConfigManager.Instance.AccessToken) == true) ? "" : "&oauth_token=" + ConfigManager.Instance.AccessToken;
                        Uri requestAddress = new Uri(mRatingUrl + "?" + oAuthSignature + "&oauth_signature="
                            + HttpUtility.UrlEncode(baseString) + token);
                        DBG.INFO(string.Format("AddFileRating - Base String = {0}", requestAddress.GetLeftPart(UriPartial.Path)));
                        byte[] responseArray = mWebClient.UploadValues(requestAddress, "POST", mNVCollection);
                        retString = Encoding.UTF8.GetString(responseArray);
                    }
                }
                catch (System.Exception ex)
                {
                    this.LastException = ex;
                }
           
                return retString;
            }

            /// <param name="pathcode"></param>
            /// <returns>json results</returns>
            public string GetFileRatings(string pathcode)
            {
                // Reads the ratings for one path code with a signed GET to mRatingUrl. The path
                // code goes after the signature and token in the query string.
                string cLine = String.Empty;
                mWebClient.Headers.Clear();
                mWebClient.QueryString.Clear();

                string retString = String.Empty;

                // pathcode is URL-encoded before it is appended. A null pathcode gives "&pathcode="
                // with no value.
                string pathcodeStr = "&pathcode=" + HttpUtility.UrlEncode(pathcode);


                mWebClient.Headers.Add(HttpRequestHeader.UserAgent, String.Format("Gartelix Share /{0} /Platform=1", VersionInfo.GetBuildVersion()));
                mWebClient.Headers.Add(HttpRequestHeader.Accept, "*/*");
                mWebClient.Headers.Add(HttpRequestHeader.AcceptLanguage, "en-us");
                

                try
                {
                    string baseString = string.Empty;
                    string oAuthSignature = string.Empty;

                    // Signed for GET, matching DownloadData below, which issues a GET.
                    if (GenerateOAuthSignature(mRatingUrl, "GET", ConfigManager.Instance.ConsumerKey,
                        ConfigManager.Instance.ConsumerSecret, ConfigManager.Instance.AccessToken, ConfigManager.Instance.AccessTokenSecret,
                        out oAuthSignature, out baseString))
                    {
                        string token = (string.IsNullOrEmpty(ConfigManager.Instance.AccessToken) == true) ? "" : "&oauth_token=" + ConfigManager.Instance.AccessToken;
                        Uri requestAddress = new Uri(mRatingUrl + "?" + oAuthSignature + "&oauth_signature="
                            + HttpUtility.UrlEncode(baseString) + token + pathcodeStr);
                        DBG.INFO(string.Format("GetFileDigest - Base String = {0}", requestAddress.GetLeftPart(UriPartial.Path)));
                        byte[] responseArray = mWebClient.DownloadData(requestAddress);
                        retString = Encoding.UTF8.GetString(responseArray);
                    }
                }
                catch (System.Exception ex)
                {
                    this.LastException = ex;
                }
           
                return retString;
            }

            /// <param name="shareOwner"></param>
            /// <param name="shareName"></param>
            /// <param name="fileName"></param>
            /// <returns>json results</returns>
            public string GetFileRatings(string shareOwner, string shareName, string fileName)
            {
                // Reads ratings by owner, share and file name instead of by path code. It uses a
                // signed GET to the same mRatingUrl as the other overload.
                string cLine = String.Empty;

                string retString = String.Empty;


                mWebClient.Headers.Clear();
                mWebClient.QueryString.Clear();

                mWebClient.Headers.Add(HttpRequestHeader.UserAgent, String.Format("Gartelix Share /{0} /Platform=1", VersionInfo.GetBuildVersion()));
                mWebClient.Headers.Add(HttpRequestHeader.Accept, "*/*");
                mWebClient.Headers.Add(HttpRequestHeader.AcceptLanguage, "en-us");

                // All three values are always appended, even when null or empty, so the server
                // receives empty parameters for them. They are URL-encoded.
                string ownerStr = "&share_owner=" + HttpUtility.UrlEncode(shareOwner);
                string shareNameStr = "&share_name=" + HttpUtility.UrlEncode(shareName);
                string fileNameStr = "&file_name=" + HttpUtility.UrlEncode(fileName);

                try
                {
                    string baseString = string.Empty;
                    string oAuthSignature = string.Empty;

                    if (GenerateOAuthSignature(mRatingUrl, "GET", ConfigManager.Instance.ConsumerKey,
                        ConfigManager.Instance.ConsumerSecret, ConfigManager.Instance.AccessToken, ConfigManager.Instance.AccessTokenSecret,
                        out oAuthSignature, out baseString))
                    {
                        string token = (string.IsNullOrEmpty(ConfigManager.Instance.AccessToken) == true) ? "" : "&oauth_token=" + ConfigManager.Instance.AccessToken;
                        // Parameter order in the URL: signature, optional token, then share_owner,
                        // share_name and file_name.
                        Uri requestAddress = new Uri(mRatingUrl + "?" + oAuthSignature + "&oauth_signature="
                            + HttpUtility.UrlEncode(baseString) + token + ownerStr + shareNameStr + fileNameStr);
                        DBG.INFO(string.Format("GetFileRatings - Base String = {0}", requestAddress.GetLeftPart(UriPartial.Path)));
                        byte[] responseArray = mWebClient.DownloadData(requestAddress);
                        retString = Encoding.UTF8.GetString(responseArray);
                    }
                }
                catch (System.Exception ex)
                {
                    this.LastException = ex;
                }
           
                return retString;
            }

            /// <param name="shareOwner"></param>
            /// <param name="shareName"></param>
            /// <param name="fileName"></param>
            /// <param name="pathCode"></param>
            /// <returns>json results</returns>
            public string GetFileComments(string shareOwner, string shareName, string fileName, string pathCode)
            {
                // Reads the comments on a file with a signed GET to mCommentUrl, the endpoint
                // AddFileComment posts to. All four identifying values are passed in the query
                // string.
                string cLine = String.Empty;

                string retString = String.Empty;


                mWebClient.Headers.Clear();
                mWebClient.QueryString.Clear();

                mWebClient.Headers.Add(HttpRequestHeader.UserAgent, String.Format("Gartelix Share /{0} /Platform=1", VersionInfo.GetBuildVersion()));
                mWebClient.Headers.Add(HttpRequestHeader.Accept, "*/*");
                mWebClient.Headers.Add(HttpRequestHeader.AcceptLanguage, "en-us");

                // Unlike AddFileComment, every parameter is sent even when it is empty, and each
                // is URL-encoded.
                string ownerStr = "&share_owner=" + HttpUtility.UrlEncode(shareOwner);
                string shareNameStr = "&share_name=" + HttpUtility.UrlEncode(shareName);
                string fileNameStr = "&file_name=" + HttpUtility.UrlEncode(fileName);
                string pathCodeStr = "&pathcode=" + HttpUtility.UrlEncode(pathCode);



                try
                {
                    string baseString = string.Empty;
                    string oAuthSignature = string.Empty;

                    // Signed for GET on mCommentUrl, which AddFileComment signs for POST.
                    if (GenerateOAuthSignature(mCommentUrl, "GET", ConfigManager.Instance.ConsumerKey,
                        ConfigManager.Instance.ConsumerSecret, ConfigManager.Instance.AccessToken, ConfigManager.Instance.AccessTokenSecret,
                        out oAuthSignature, out baseString))
                    {
                        string token = (string.IsNullOrEmpty(ConfigManager.Instance.AccessToken) == true) ? "" : "&oauth_token=" + ConfigManager.Instance.AccessToken;
                        // The four parameters are appended in a fixed order after the token:
                        // share_owner, share_name, file_name, pathcode.
                        Uri requestAddress = new Uri(mCommentUrl + "?" + oAuthSignature + "&oauth_signature="
                            + HttpUtility.UrlEncode(baseString) + token + ownerStr + shareNameStr + fileNameStr + pathCodeStr);
                        DBG.INFO(string.Format("GetFileComments - Base String = {0}", requestAddress.GetLeftPart(UriPartial.Path)));
                        byte[] responseArray = mWebClient.DownloadData(requestAddress);
                        retString = Encoding.UTF8.GetString(responseArray);
                    }
                }
                catch (System.Exception ex)
                {
                    this.LastException = ex;
                }
           
                return retString;
            }


            /// <summary>
            /// Makes a signed POST with an empty body to mFaceBookLoginUrl and returns the reply
            /// text.
            /// </summary>
            public string AuthorizeFaceBook()
            {
                string cLine = String.Empty;
                mWebClient.Headers.Clear();
                mWebClient.QueryString.Clear();

                string retString = String.Empty;


                mWebClient.Headers.Add(HttpRequestHeader.UserAgent, String.Format("Gartelix Share /{0} /Platform=1", VersionInfo.GetBuildVersion()));
                mWebClient.Headers.Add(HttpRequestHeader.Accept, "*/*");
                mWebClient.Headers.Add(HttpRequestHeader.AcceptLanguage, "en-us");

                try
                {
                    string baseString = string.Empty;
                    string oAuthSignature = string.Empty;

                    // The POST verb given here matches the UploadString call below.
                    if (GenerateOAuthSignature(mFaceBookLoginUrl, "POST", ConfigManager.Instance.ConsumerKey,
                        ConfigManager.Instance.ConsumerSecret, ConfigManager.Instance.AccessToken, ConfigManager.Instance.AccessTokenSecret,
                        out oAuthSignature, out baseString))
                    {
                        string token = (string.IsNullOrEmpty(ConfigManager.Instance.AccessToken) == true) ? "" : "&oauth_token=" + ConfigManager.Instance.AccessToken;
                        Uri requestAddress = new Uri(mFaceBookLoginUrl + "?" + oAuthSignature + "&oauth_signature=" + HttpUtility.UrlEncode(baseString) + token);

                        DBG.INFO(string.Format("AuthorizeFaceBook - Base String = {0}", requestAddress.GetLeftPart(UriPartial.Path)));
                        // UploadString posts an empty body, so the only data sent is in the signed
                        // query string. The reply comes back already decoded by WebClient, not
                        // through Encoding.UTF8.
                        retString = mWebClient.UploadString(requestAddress, "POST", string.Empty);
                    }
                }
                catch (System.Exception ex)
                {
                    this.LastException = ex;
                }

                return retString;
            }

            /// <summary>
            /// Same request shape as AuthorizeFaceBook, a signed POST with an empty body, but sent
            /// to mFaceBookLoggedInUrl instead.
            /// </summary>
            public string ConnectToFaceBook()
            {
                string cLine = String.Empty;
                mWebClient.Headers.Clear();
                mWebClient.QueryString.Clear();

                string retString = String.Empty;


                mWebClient.Headers.Add(HttpRequestHeader.UserAgent, String.Format("Gartelix Share /{0} /Platform=1", VersionInfo.GetBuildVersion()));
                mWebClient.Headers.Add(HttpRequestHeader.Accept, "*/*");
                mWebClient.Headers.Add(HttpRequestHeader.AcceptLanguage, "en-us");

                try
                {
                    string baseString = string.Empty;
                    string oAuthSignature = string.Empty;

                    // The signature is built for mFaceBookLoggedInUrl with POST, the same URL and
                    // verb used for the request below.
                    if (GenerateOAuthSignature(mFaceBookLoggedInUrl, "POST", ConfigManager.Instance.ConsumerKey,
                        ConfigManager.Instance.ConsumerSecret, ConfigManager.Instance.AccessToken, ConfigManager.Instance.AccessTokenSecret,
                        out oAuthSignature, out baseString))
                    {
                        string token = (string.IsNullOrEmpty(ConfigManager.Instance.AccessToken) == true) ? "" : "&oauth_token=" + ConfigManager.Instance.AccessToken;
                        Uri requestAddress = new Uri(mFaceBookLoggedInUrl + "?" + oAuthSignature + "&oauth_signature=" + HttpUtility.UrlEncode(baseString) + token);

                        DBG.INFO(string.Format("ConnectToFaceBook - Base String = {0}", requestAddress.GetLeftPart(UriPartial.Path)));
                        // As in AuthorizeFaceBook, UploadString returns the reply already decoded
                        // by WebClient, and any failure lands in LastException with an empty
                        // return.
                        retString = mWebClient.UploadString(requestAddress, "POST", string.Empty);
                    }
                }
                catch (System.Exception ex)
                {
                    this.LastException = ex;
                }

                return retString;
            }

            #endregion Cloud Commands


        }


        #endregion HttpConnect class
    }

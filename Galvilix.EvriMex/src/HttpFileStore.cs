/*
 * Uploads files to a remote share service and registers them there. It can also download, delete
 * and read the account's free space. An upload goes either straight over HTTP through a
 * short-lived WebClientManager, or over WebDAV through the WebDavClient2 made in the constructor,
 * followed by an HTTP call that records the file's metadata. The PutInstance overloads first
 * refuse to run while the app server status is Disconnected, then build a hashed unique name and
 * pick a path from the HttpProtocol setting and WebDAV availability, falling back to HTTP when
 * WebDAV fails. Calls share instance state: mLastResponse holds each server reply, mShareOwner and
 * mMsg are set by callers before an upload, and mLocalWebClientManagerReference points at the
 * latest HTTP transfer so StopTransfers can reach it. Progress from both clients flows through
 * DoNotifyProgress to OnProcessingProgress subscribers, and many interface members return fixed
 * values.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;

using Galvilix.Utility;
using Galvilix.EvriMex.DataAccess;
using Galvilix.EvriMex.Providers;
using Galvilix.EvriMex.MessageQueue;

namespace Galvilix.EvriMex
{
    /// <summary>
    /// Store that pushes files to a share over HTTP or WebDAV, keeping the last server reply and
    /// the current transfer for inspection and cancellation.
    /// </summary>
    public class HttpFileStore : IFileStore2, IDisposable
    {
        #region variables

        /// <summary>
        /// Raised with a ProcessingProgressEventArgs for each progress report; a subscriber whose
        /// remote call fails with RemotingException is removed in DoNotifyProgress.
        /// </summary>
        public event RemoteEventArrivedHandler OnProcessingProgress;
        /// <summary>
        /// Created and initialized in both constructors, with its progress delegate wired to
        /// DoNotifyProgress; StopTransfers aborts its upload handle.
        /// </summary>
        private WebDavClient2 mWebDavClient = null;
        /// <summary>
        /// Either a bare share id or a URL ending in one; every use passes it through
        /// GetShareIDFromURL first.
        /// </summary>
        private String mShareId = null;
        private string mEmail = null;
        private string mServerUrl = null;
        /// <summary>
        /// Set to the manager of the most recent HTTP download or upload, after disposing the
        /// previous one; the reference stays set when that transfer's using block ends, and
        /// StopTransfers calls DoStopTransferes on it.
        /// </summary>
        public WebClientManager mLocalWebClientManagerReference = null;
        /// <summary>
        /// When set, progress events carry this message and are typed Download or Backup; when null
        /// they use the two-argument event form. DownloadFile and the five-argument community
        /// upload overwrite it.
        /// </summary>
        private Message mMsg = null;

        /// <summary>
        /// Raw text of the latest server reply, written by every upload, delete and account-info
        /// call; DeleteFile parses its reply through this property.
        /// </summary>
        public string LastResponse
        {
            get
            {
                return mLastResponse;
            }
            set
            {
                mLastResponse = value;
            }
        }
        private string mLastResponse = null;
        /// <summary>
        /// Owner of the share being uploaded to, set by UploadFileToCommunityShare and read by the
        /// HTTP upload and the WebDAV metadata call that follow.
        /// </summary>
        private string mShareOwner = string.Empty;
        private int mTimerCount = 1;

        #endregion

        #region constructors

        /// <summary>
        /// Stores the server, email and share id, then prepares the WebDAV client so that its
        /// progress reaches the same subscribers as HTTP progress.
        /// </summary>
        public HttpFileStore(string serverUrl, string email, string shareId)
        {
            mServerUrl = serverUrl;
            mEmail = email;
            mShareId = shareId;

            mWebDavClient = new WebDavClient2();
            mWebDavClient.InitializeWebDav();
            mWebDavClient.SetProgressDelegate = DoNotifyProgress;
        }

        /// <summary>
        /// Builds the same state as the three-argument constructor.
        /// </summary>
        public HttpFileStore(string serverUrl, string email, string shareId, string albumId)
        {
            mServerUrl = serverUrl;
            mEmail = email;
            mShareId = shareId;

            mWebDavClient = new WebDavClient2();
            mWebDavClient.InitializeWebDav();
            mWebDavClient.SetProgressDelegate = DoNotifyProgress;
        }

        /// <summary>
        /// Runs Dispose(false) when the object is collected without an explicit Dispose.
        /// </summary>
        ~HttpFileStore()
        {
            Dispose(false);
        }
        #endregion

        #region IDisposable Members
        public void Dispose(bool isDisposed)
        {
        }


        public void Dispose()
        {
        }

        #endregion

        #region IFileStore2 declared function support

        #region File specific operations

        public void PutFile(String sourceFile, bool bHidden)
        {

        }

        /// <summary>
        /// Downloads sourceFile to destinationFile through a new WebClientManager, disposing any
        /// earlier manager first and recording the new one so StopTransfers can cancel it. msg is
        /// kept in mMsg so the progress events raised during the download carry it; passing null
        /// switches them to the plain form. Returns the manager's own result, and the manager is
        /// disposed when the using block ends.
        /// </summary>
        public bool DownloadFile(String sourceFile, String destinationFile, string fileName, Int64 fileSize, Message msg)
        {
            bool retVal = true;
            using (WebClientManager tmpWebClientManager = new WebClientManager())
            {
                if (mLocalWebClientManagerReference != null)
                {
                    mLocalWebClientManagerReference.Dispose();
                    mLocalWebClientManagerReference = null;
                }
                mLocalWebClientManagerReference = tmpWebClientManager;
                mMsg = msg;
                retVal = tmpWebClientManager.DoDownloadFile(sourceFile, destinationFile, fileName, fileSize, new ProgressDelegate(DoNotifyProgress), 3);
            }

            return retVal;
        }

        public void PutLastBackupTimeFile()
        {

        }

        public string GetShareIDFromURL(string shareURL)
        {
            string strShareURL = string.Empty;

            if (!string.IsNullOrEmpty(shareURL))
            {
                if (shareURL.Contains("http:") == true || shareURL.Contains("https:") == true)
                {
                    int lastShare = shareURL.LastIndexOf("/");
                    strShareURL = shareURL.Substring(lastShare + 1);
                }
                else
                {
                    // already just the id
                    strShareURL = shareURL;
                }
            }

            DBG.INFO(String.Format("HttpFileStore - GetShareIDFromURL - [{0}], [{1}]", shareURL, strShareURL));

            return strShareURL;
        }

        /// <summary>
        /// mShareOwner must be set before PutInstance because both upload paths read it. Reports 0
        /// percent for the file before the transfer, and lets any exception from PutInstance reach
        /// the caller. mMsg is left as an earlier call set it.
        /// </summary>
        public void UploadFileToCommunityShare(FileInstance instance, string sourceFile, bool encrypt, string shareOwner)
        {
            
            mShareOwner = shareOwner;

            DoNotifyProgress(instance.Name, 0);
            PutInstance(instance, sourceFile, encrypt);
        }

        /// <summary>
        /// Same as the four-argument overload, but also stores msg so the upload's progress events
        /// carry it.
        /// </summary>
        public void UploadFileToCommunityShare(FileInstance instance, string sourceFile, bool encrypt, string shareOwner, Message msg)
        {
            mShareOwner = shareOwner;
            mMsg = msg;
            DoNotifyProgress(instance.Name, 0);
            PutInstance(instance, sourceFile, encrypt);
        }

        /// <summary>
        /// Reports 0 percent, then returns the content id from PutInstance; a failed upload throws
        /// instead of returning null.
        /// </summary>
        public string UploadSendFile(string packageId, int packagePos, string source, FileInstance instance, string mimeType, string metadata, int sliceCount, int slicePos)
        {
            DoNotifyProgress(instance.Name, 0);
            return PutInstance(packageId, packagePos, source, instance, mimeType, metadata, sliceCount, slicePos);
        }

        /// <summary>
        /// Uploads one slice of a send package and returns the content id the server assigns. It
        /// throws ConfigurationException while the stored server status contains "Disconnected", so
        /// no network call is made in that state. It throws Exception when the chosen path and any
        /// fallback both produce no id.
        /// </summary>
        public string PutInstance(string packageId, int filePos, string source, FileInstance instance, string mimeType, string metadata, int sliceCount, int slicePos)
        {
            if (ConfigManager.Instance.App_Server_Status.Contains(ConfigManager.ServerStatus.Disconnected.ToString()))
            {
                DBG.ERROR("HttpFileStore::PutInstance: upload failed");
                throw new ConfigurationException("Disconnected-Unable to upload file: " + source);
            }

            string uploadedContentId = null;

            // The unique name mixes user name, the current long time string and the file name, so
            // the same file sent twice by the same user gets a new name unless both sends share
            // the same time string.
            string strDateAndTime = DateTime.Now.ToLongTimeString();
            string uniqueString = ConfigManager.Instance.UserName + strDateAndTime + instance.Name;
            string unique_name = Encryptor.HashFromString(uniqueString).ToLower();
            // The setting is compared case-insensitively with "true": "True" forces the HTTP path
            // with no WebDAV attempt; any other value tries WebDAV first when the client reports
            // it is available.
            if (AutoShareSettingsManager.Instance.HttpProtocol.ToLower() == "true")
            {
                uploadedContentId = DoHttpSendFileUpload(instance, source, packageId, filePos, mimeType, metadata, sliceCount, slicePos);
                if (uploadedContentId == null)
                {
                    throw new Exception("HTTP-Unable to upload file: " + source);
                }

            }
            else if (mWebDavClient.IsAvailable())
            {
                // A null id from WebDAV covers both a failed WebDAV status and a rejected metadata
                // call; either way the file is sent again over HTTP before giving up.
                uploadedContentId = DoWebDAVSendFileUpload(source, instance.Name, unique_name, instance, packageId, filePos, mimeType, metadata, sliceCount, slicePos);
                if (uploadedContentId == null)
                {
                    uploadedContentId = DoHttpSendFileUpload(instance, source, packageId, filePos, mimeType, metadata, sliceCount, slicePos);
                    if (uploadedContentId == null)
                    {
                        throw new Exception("WebDav-Unable to upload file: " + source);
                    }
                }
            }
            else
            {
                uploadedContentId = DoHttpSendFileUpload(instance, source, packageId, filePos, mimeType, metadata, sliceCount, slicePos);
                if (uploadedContentId == null)
                {
                    throw new Exception("HTTP-Unable to upload file: " + source);
                }

            }

            return uploadedContentId;
        }

        /// <summary>
        /// Uploads a file to the share named by mShareId and throws Exception when the server
        /// status is Disconnected or when every tried path fails. Routing matches the send-file
        /// overload: HTTP only when the setting is "true", else WebDAV with HTTP fallback, else
        /// HTTP.
        /// </summary>
        public void PutInstance(FileInstance instance, string sourceFile, bool encrypt)
        {
            if (ConfigManager.Instance.App_Server_Status.Contains(ConfigManager.ServerStatus.Disconnected.ToString()))
            {
                DBG.ERROR("HttpFileStore::PutInstance: upload failed");
                throw new Exception("unable to upload file: " + sourceFile);
            }

            string shareId = GetShareIDFromURL(mShareId);
            // No timestamp here, so the same user uploading the same file name to the same share
            // always derives the same unique name.
            string uniqueString = ConfigManager.Instance.UserName + shareId + instance.Name;
            string unique_name = Encryptor.HashFromString(uniqueString).ToLower();

            if (AutoShareSettingsManager.Instance.HttpProtocol.ToLower() == "true")
            {
                if (!DoHttpFileUpload(shareId, mShareOwner, instance, sourceFile))
                {
                    throw new Exception("unable to upload file: " + sourceFile);
                }

            }
            else if (mWebDavClient.IsAvailable())
            {
                if (!DoWebDAVFileUpload(shareId, sourceFile, instance.Name, unique_name, instance))
                {
                    if (!DoHttpFileUpload(shareId, mShareOwner, instance, sourceFile))
                    {
                        throw new Exception("unable to upload file: " + sourceFile);
                    }
                }
            }
            else
            {
                if (!DoHttpFileUpload(shareId, mShareOwner, instance, sourceFile))
                {
                    throw new Exception("unable to upload file: " + sourceFile);
                }
            }

        }

        /// <summary>
        /// Uploads through a new WebClientManager and returns true only when the server reply has a
        /// valid status. It first checks connectivity with a separate manager; when offline it
        /// returns false without touching mLastResponse or the server status. The mShareOwner
        /// parameter hides the field of the same name, and callers pass the field.
        /// </summary>
        private bool DoHttpFileUpload(string shareName, string mShareOwner, FileInstance instance, string sourceFile)
        {
            bool retVal = true;


            bool isOnline = true;

            using (WebClientManager tempWebClientManager = new WebClientManager())
            {
                isOnline = tempWebClientManager.DoIsOnline();
            }

            if (isOnline == true)
            {
                // Cleared before the call so an upload that throws does not leave an older reply
                // to be parsed.
                mLastResponse = string.Empty;
                using (WebClientManager tmpWebClientManager = new WebClientManager())
                {
                    if (mLocalWebClientManagerReference != null)
                    {
                        mLocalWebClientManagerReference.Dispose();
                        mLocalWebClientManagerReference = null;
                    }
                    mLocalWebClientManagerReference = tmpWebClientManager;
                    mLastResponse = tmpWebClientManager.DoUploadFile(shareName, mShareOwner, instance, sourceFile, string.Empty, new ProgressDelegate(DoNotifyProgress));
                }
                // Reply text decides the shared server status: a name-resolution failure or an
                // aborted request marks it Disconnected, which makes later PutInstance calls throw
                // before any transfer; any other reply, even a failed one, marks it Connected.
                if (mLastResponse.Contains("The remote name could not be resolved") == true)
                {
                    // could not get by the load balancer
                    ConfigManager.Instance.SetAppServerStatus(ConfigManager.ServerStatus.Disconnected);

                }
                else if (mLastResponse.Contains("The request was aborted") == true)
                {
                    // could not get by the load balancer
                    ConfigManager.Instance.SetAppServerStatus(ConfigManager.ServerStatus.Disconnected);

                }
                else
                {
                    ConfigManager.Instance.SetAppServerStatus(ConfigManager.ServerStatus.Connected);
                }



                // The result follows isValidStatus alone: a valid reply logs success and keeps
                // true, an invalid one logs the reply and returns false.
                ResponseParser tmpRespParser = new ResponseParser(mLastResponse);

                #region Process response

                if (tmpRespParser != null)
                {
                    if (tmpRespParser.isValidStatus())
                    {
                        DBG.INFO("File uploaded successfully via Http");
                    }
                    else if (!tmpRespParser.isValidStatus())
                    {
                        DBG.ERROR("HttpFileStore::PutInstance: upload failed " + mLastResponse);

                        retVal = false;
                    }
                    else if (mLastResponse.StartsWith("System.Net.WebException"))
                    {
                        DBG.ERROR("HttpFileStore::PutInstance: upload failed " + mLastResponse);

                        retVal = false;
                    }
                    else
                    {
                        string returnCode = tmpRespParser.getCode();
                        if (returnCode == "501")
                        {
                            DBG.ERROR("HttpFileStore::PutInstance: upload failed " + mLastResponse);
                            retVal = false;
                        }
                        else
                        {
                            if (mLastResponse == string.Empty)
                            {
                                DBG.ERROR("HttpFileStore::PutInstance: upload failed - Response Message is empty");
                            }
                            else
                            {
                                DBG.ERROR("HttpFileStore::PutInstance: upload failed " + mLastResponse);
                            }
                            retVal = false;
                        }
                    }
                }

                #endregion
            }
            else
            {
                retVal = false;
            }


            return retVal;
        }

        /// <summary>
        /// HTTP counterpart for send-package slices; returns the server's id for the upload, or
        /// null when offline or when the reply status is not valid. Connectivity, server status
        /// updates and reply handling match DoHttpFileUpload.
        /// </summary>
        private string DoHttpSendFileUpload(FileInstance instance, string sourceFile, string packageId, int packagePos, string mimeType, string metadata, int sliceCount, int slicePos)
        {
            bool retVal = true;
            string uploadedContentId = null;
            ResponseParser tmpRespParser = null;

            bool isOnline = true;

            using (WebClientManager tempWebClientManager = new WebClientManager())
            {
                isOnline = tempWebClientManager.DoIsOnline();
            }

            DBG.INFO(String.Format("DoHttpSendFileUpload: Online: {0} File: {1}",
                isOnline.ToString(),
                Path.GetFileName(sourceFile)));

            if (isOnline == true)
            {
                mLastResponse = string.Empty;
                using (WebClientManager tmpWebClientManager = new WebClientManager())
                {
                    if (mLocalWebClientManagerReference != null)
                    {
                        mLocalWebClientManagerReference.Dispose();
                        mLocalWebClientManagerReference = null;
                    }
                    mLocalWebClientManagerReference = tmpWebClientManager;
                    // The manager is recorded before the upload starts so StopTransfers can cancel
                    // this slice while it is in flight.
                    mLastResponse = tmpWebClientManager.DoUploadSendFile(instance, sourceFile, packageId, packagePos, mimeType, metadata, sliceCount, slicePos, new ProgressDelegate(DoNotifyProgress));
                }
                if (mLastResponse.Contains("The remote name could not be resolved") == true)
                {
                    // could not get by the load balancer
                    ConfigManager.Instance.SetAppServerStatus(ConfigManager.ServerStatus.Disconnected);

                }
                else if (mLastResponse.Contains("The request was aborted") == true)
                {
                    // could not get by the load balancer
                    ConfigManager.Instance.SetAppServerStatus(ConfigManager.ServerStatus.Disconnected);

                }
                else
                {
                    ConfigManager.Instance.SetAppServerStatus(ConfigManager.ServerStatus.Connected);
                }


                tmpRespParser = new ResponseParser(mLastResponse);

                #region Process response

                if (tmpRespParser != null)
                {
                    if (tmpRespParser.isValidStatus())
                    {
                        DBG.INFO("File uploaded successfully via Http");
                    }
                    else if (!tmpRespParser.isValidStatus())
                    {
                        DBG.ERROR("HttpFileStore::PutInstance: upload failed " + mLastResponse);

                        retVal = false;
                    }
                    else if (mLastResponse.StartsWith("System.Net.WebException"))
                    {
                        DBG.ERROR("HttpFileStore::PutInstance: upload failed " + mLastResponse);

                        retVal = false;
                    }
                    else
                    {
                        string returnCode = tmpRespParser.getCode();
                        if (returnCode == "501")
                        {
                            DBG.ERROR("HttpFileStore::PutInstance: upload failed " + mLastResponse);
                            retVal = false;
                        }
                        else
                        {
                            if (mLastResponse == string.Empty)
                            {
                                DBG.ERROR("HttpFileStore::PutInstance: upload failed - Response Message is empty");
                            }
                            else
                            {
                                DBG.ERROR("HttpFileStore::PutInstance: upload failed " + mLastResponse);
                            }
                            retVal = false;
                        }
                    }
                }

                #endregion
            }
            else
            {
                retVal = false;
            }

            // The parser is only built after an online upload, so the id is read only from a reply
            // this call received.
            if (retVal == true && tmpRespParser != null)
            {
                // get the unique id to return to the caller for later use
                uploadedContentId = tmpRespParser.getId();
            }


            return uploadedContentId;
        }

        /// <summary>
        /// Sends the file over WebDAV under unique_name, then registers its metadata with the share
        /// through a separate HTTP call. OK, Created and NoContent lead to the metadata call; any
        /// other WebDAV status returns false at once. Unlike the HTTP path, it neither checks
        /// connectivity nor updates the server status, and the metadata manager is not recorded for
        /// StopTransfers.
        /// </summary>
        private bool DoWebDAVFileUpload(string shareName, string sourceFile, string originalFile, string unique_name, FileInstance instance)
        {
            bool retVal = true;

            WebDavStatusCode status = mWebDavClient.UploadFile(sourceFile, originalFile, unique_name);
            DBG.INFO("WebDavStatusCode = " + status.ToString());
            switch (status)
            {
                case WebDavStatusCode.OK:
                case WebDavStatusCode.Created:
                case WebDavStatusCode.NoContent:
                    {
                        mLastResponse = string.Empty;
                        using (WebClientManager tmpWebClientManager = new WebClientManager())
                        {
                            // The true argument and the final 3 are passed through to the manager
                            // unchanged.
                            mLastResponse = tmpWebClientManager.DoAddOrUpdateFileMetaData(instance, unique_name, shareName, mShareOwner, true, 3);
                        }
                        ResponseParser tmpRespParser = new ResponseParser(mLastResponse);

                        #region Process response 
                        // A valid metadata reply leaves the result true; an invalid one logs, with
                        // a separate message for an empty reply, and returns false so the caller
                        // can retry over HTTP.
                        if (tmpRespParser != null)
                        {
                            string returnCode = string.Empty;
                            if (tmpRespParser.isValidStatus() == false)
                            {
                                returnCode = tmpRespParser.getCode();
                                if (returnCode == "501")
                                {
                                    DBG.ERROR("HttpFileStore::PutInstance: upload failed " + mLastResponse);
                                    retVal = false;
                                }
                                else
                                {
                                    if (mLastResponse == string.Empty)
                                    {
                                        DBG.ERROR("HttpFileStore::PutInstance: upload failed - Response Message is empty");
                                    }
                                    else
                                    {
                                        DBG.ERROR("HttpFileStore::PutInstance: upload failed " + mLastResponse);
                                    }
                                    retVal = false;
                                }
                            }
                            else if (returnCode == "2003")
                            {
                                retVal = true;
                            }
                        }
                        else if (tmpRespParser == null)
                        {
                            DBG.ERROR("HttpFileStore::PutInstance: upload failed " + mLastResponse);
                            retVal = false;
                        }
                        else if (mLastResponse.StartsWith("System.Net.WebException"))
                        {
                            DBG.ERROR("HttpFileStore::PutInstance: upload failed " + mLastResponse);
                            retVal = false;
                        }
                        #endregion
                        break;
                    }
                default:
                    {
                        DBG.ERROR("HttpFileStore::PutInstance: upload failed");
                        retVal = false;
                        break;
                    }
            }



            return retVal;
        }

        /// <summary>
        /// Send-package version of DoWebDAVFileUpload: uploads over WebDAV, registers the slice's
        /// metadata, and returns the id from that metadata reply. Returns null for a failed WebDAV
        /// status or an invalid metadata reply, which the caller treats as the signal to retry over
        /// HTTP.
        /// </summary>
        private string DoWebDAVSendFileUpload(string sourceFile, string originalFile, string unique_name, FileInstance instance, string packageId, int filePos, string mimeType, string metadata, int sliceCount, int slicePos)
        {
            bool retVal = true;
            string uploadedContentId = null;
            ResponseParser tmpRespParser = null;

            WebDavStatusCode status = mWebDavClient.UploadFile(sourceFile, originalFile, unique_name);
            DBG.INFO("WebDavStatusCode = " + status.ToString());
            switch (status)
            {
                case WebDavStatusCode.OK:
                case WebDavStatusCode.Created:
                case WebDavStatusCode.NoContent:
                    {
                        mLastResponse = string.Empty;
                        using (WebClientManager tmpWebClientManager = new WebClientManager())
                        {
                            mLastResponse = tmpWebClientManager.DoAddOrUpdateSendFileMetaData(instance, unique_name, packageId, filePos, mimeType, metadata, sliceCount, slicePos, true, 3);
                        }
                        tmpRespParser = new ResponseParser(mLastResponse);

                        #region Process response 
                        if (tmpRespParser != null)
                        {
                            string returnCode = string.Empty;
                            if (tmpRespParser.isValidStatus() == false)
                            {
                                returnCode = tmpRespParser.getCode();
                                if (returnCode == "501")
                                {
                                    DBG.ERROR("HttpFileStore::PutInstance: upload failed " + mLastResponse);
                                    retVal = false;
                                }
                                else
                                {
                                    if (mLastResponse == string.Empty)
                                    {
                                        DBG.ERROR("HttpFileStore::PutInstance: upload failed - Response Message is empty");
                                    }
                                    else
                                    {
                                        DBG.ERROR("HttpFileStore::PutInstance: upload failed " + mLastResponse);
                                    }
                                    retVal = false;
                                }
                            }
                            else if (returnCode == "2003")
                            {
                                retVal = true;
                            }
                        }
                        else if (tmpRespParser == null)
                        {
                            DBG.ERROR("HttpFileStore::PutInstance: upload failed " + mLastResponse);
                            retVal = false;
                        }
                        else if (mLastResponse.StartsWith("System.Net.WebException"))
                        {
                            DBG.ERROR("HttpFileStore::PutInstance: upload failed " + mLastResponse);
                            retVal = false;
                        }
                        #endregion
                        break;
                    }
                default:
                    {
                        DBG.ERROR("HttpFileStore::PutInstance: upload failed");
                        retVal = false;
                        break;
                    }
            }


            // The id comes from the metadata reply, not from the WebDAV status, so a successful
            // WebDAV transfer alone yields no id.
            if (retVal == true && tmpRespParser != null)
            {
                // get the unique id to return to the caller for later use
                DBG.INFO("File uploaded successfully via WebDav");
                uploadedContentId = tmpRespParser.getId();
            }

            return uploadedContentId;
        }

        public void PutInstance(FileInstance instance, Stream sourceStream, bool encrypt)
        {
        }
        #endregion

        #region Misc File Utilities
        
        public void UpdateMetaDataFile(StoreFileInstance instance)
        {

        }

        /// <summary>
        /// Reports success without storing anything.
        /// </summary>
        public bool StoreMetaData(string name, Stream data)
        {
            return true;
        }

        public Stream GetMetaData(string name)
        {
            return null;
        }

        #endregion

        #region File Nav Utilities
        public StoreFileInstance GetInstanceInfo(string path, string checksum)
        {
            return null;
        }

        /// <summary>
        /// The share store keeps no instances of its own: uploads are registered with the share.
        /// </summary>
        public StoreFileInstance GetLatestInstanceInfo(FileInstance fi)
        {
            return null;
        }

        public StoreFileInstance GetInstanceInfo(FileInstance fi)
        {
            return null;
        }

        public bool IsFileBackedUp(FileInstance instance, string sourceFile)
        {
            return false;
        }

        /// <summary>
        /// Forwards to the file-path PutInstance after casting, so the share-upload rules and
        /// exceptions apply; previousBackupExists and fileExistsAtDest do not affect the upload.
        /// Returns the same object it was given.
        /// </summary>
        public StoreFileInstance PutInstance(StoreFileInstance instance, string sourceFile, bool encrypted, bool previousBackupExists, bool fileExistsAtDest)
        {
            PutInstance((FileInstance)instance, sourceFile, encrypted);
            return instance;
        }

        /// <summary>
        /// The interface member returns nothing, so the boolean from the public StoreMetaData is
        /// dropped.
        /// </summary>
        void IFileStore2.StoreMetaData(string name, Stream data)
        {
            StoreMetaData(name, data);
        }

        /// <summary>
        /// Fetches a shared file back from the address filePath names.
        /// </summary>
        public ResultCode Restore(string filePath, FileInstance fInstance, string restoreFilePath, System.Collections.ArrayList encryptionKeys)
        {
            // Passing a null message clears mMsg, so progress during the restore uses the plain
            // event form. The target name is the last path segment of the instance name, and the
            // download's bool maps to Success or GeneralError; encryptionKeys is not read.
            return DownloadFile(filePath, restoreFilePath, Path.GetFileName(fInstance.Name), fInstance.Length, null) ? ResultCode.Success : ResultCode.GeneralError;
        }

        public Galvilix.EvriMex.Utility.SpaceInfo GetSpaceInfo()
        {
            // Available space comes from a network request in GetAvailableSpace; used space is
            // always 0.
            return new Galvilix.EvriMex.Utility.SpaceInfo(Galvilix.EvriMex.Utility.ProviderDestinationStatus.Available, false, GetAvailableSpace(), GetUsedSpace(), 0);
        }

        /// <summary>
        /// Returns an empty array, while EnumDirectories, EnumFiles and EnumInstances below return
        /// null.
        /// </summary>
        public string[] EnumAllFiles(string path)
        {
            return new string[0];
        }

        public void CheckDCMFolder(string instanceID)
        {
        }

        public StoreFileInstance GetLatestInstanceInfo(string path)
        {
            return null;
        }

        public void GetInstance(FileInstance instance, string destFile)
        {
        }

          
        public void GetInstance(FileInstance instance, Stream outputStream)
        {
        
        }

        public void CreateDirectory(string dirPath)
        {

        }

        public string[] EnumDirectories(string dirPath)
        {
            return null;
        }

        public string[] EnumFiles(string dirPath)
        {
            return null;
        }

        public StoreFileInstance[] EnumInstances(string filePath)
        {
            return null;
        }
        #endregion

        #region File Ops

        public void DeleteInstance(FileInstance instance)
        {

        }

        public FileInstance DeleteOldestInstance(string filePath, int minInstances)
        {
            return null;
        }

        /// <summary>
        /// Asks the server to delete filePath from the share named by mShareId, then throws
        /// Exception when the reply status is not valid. A valid reply returns normally; the reply
        /// text stays in mLastResponse.
        /// </summary>
        public void DeleteFile(string filePath)
        {

            string shareId = GetShareIDFromURL(mShareId);
            mLastResponse = string.Empty;
            using (WebClientManager tmpWebClientManager = new WebClientManager())
            {
                mLastResponse = tmpWebClientManager.DoDeleteFile(string.Empty, shareId, filePath, string.Empty, 3);
            }
            ResponseParser tmpRespParser = new ResponseParser(LastResponse);

            #region Process response 
            if (tmpRespParser != null)
            {
                if (tmpRespParser.isValidStatus() == false)
                {
                    DBG.ERROR("HttpFileStore::DeleteFile: deletion failed " + mLastResponse);
                    throw new Exception("unable to delete file: " + filePath);
                }
            }
            #endregion
        }

        public void DeleteDirectory(string dirPath)
        {

        }

        public void MoveFile(string sourceFile, string DestFile)
        {

        }

        public void MoveDirectory(string sourceDir, string destDir)
        {

        }

        public void RemoveBackupDestination(string destPath)
        {

        }

        public UInt64 GetUsedSpace()
        {
            return (UInt64)0;
        }

        public UInt64 GetAvailableSpace()
        {
            // Asks the server for the current user's account info and returns the available
            // storage it reports. The 1 TB default is kept when the reply is invalid or the value
            // is "Unlimit". Any other value goes through Convert.ToUInt64, so "5000" yields 5000,
            // while non-numeric text throws FormatException and a negative number throws
            // OverflowException. The reply also overwrites mLastResponse.
            UInt64 GigsBackup = 1099511627776;
            UInt64 retVal = GigsBackup; // default to 1TB
            string temp = String.Empty;
            using (WebClientManager tempWebClientManager = new WebClientManager())
            {
                mLastResponse = tempWebClientManager.DoGetAccountInfo(ConfigManager.Instance.UserName, 3);
            }
            ResponseParser resp = new ResponseParser(mLastResponse);
            if (resp != null)
            {
                if (resp.isValidStatus())
                {
                    string tmp = resp.getAvaliableStorage();
                    if (tmp != "Unlimit")
                    {
                        retVal = Convert.ToUInt64(tmp);
                    }
                }
            }
            return retVal;
        }
        
        public void InitJob(string userToken)
        {
        }

        public void InitJob(string userToken, string password)
        {
        }

        public void InitJob(string userToken, string password, string oldEncryptionKey)
        {

        }

        /// <summary>
        /// Returns true without contacting the server; the password overload behaves the same.
        /// </summary>
        public Boolean Connect(string userToken)
        {
            return true;
        }

        public Boolean Connect(string userToken, string password)
        {
            return true;
        }
        
        public string GetOwnerToken()
        {
            return String.Empty;
        }
        
        public void SetPassword(string password)
        {

        }
        
        public bool IsEncrypted()
        {
            return false;
        }
        
        public bool IsV1Job()
        {
            return false;
        }

        public bool IsV1JobEncrypted(string jobName)
        {
            return false;
        }
        
        /// <summary>
        /// Ignores the password and returns the same empty key as the parameterless overload.
        /// </summary>
        public string GetEncryptionKey(string password)
        {
            return GetEncryptionKey();
        }

        public String GetEncryptionKey()
        {
            return String.Empty;
        }

        public bool IsPasswordValid(string password)
        {
            return false;
        }

        /// <summary>
        /// Reports the store reachable without any network call; use the connectivity check inside
        /// the upload methods for a real test.
        /// </summary>
        public bool Ping()
        {
            return true;
        }

        public bool ValidStoreDestination(string instanceID)
        {
            return true;
        }

        public bool StoreIdentifierFile(string jobId)
        {
            return true;
        }

        public string GetDefaultOLFile()
        {
            return String.Empty;
        }

        public void PutOneClickRestore()
        {
        }

        public bool GetManifestFromStore(string jobId)
        {
            return false;
        }

        public void PutManifest(string manifestPath)
        {
        }
        #endregion
        #endregion

        #region progress handling
        public DateTime GetLastBackupTime()
        {
            return DateTime.MinValue;
        }
        /// <summary>
        /// Delivers one progress report to each subscriber separately, so a failing handler does
        /// not stop the others. With mMsg set, a file name that starts with
        /// AutoShareTask.DOWNLOAD's name is reported as a Download, any other name as a Backup;
        /// without mMsg the plain event form is used. Removing a subscriber inside the loop is
        /// allowed because GetInvocationList returns a separate array.
        /// </summary>
        public void DoNotifyProgress(String file, int progress)
        {
            if (OnProcessingProgress != null)
            {
                foreach (Delegate d in OnProcessingProgress.GetInvocationList())
                {
                    RemoteEventArrivedHandler devtRec = null;
                    #region Try
                    try
                    {
                        devtRec = (RemoteEventArrivedHandler)d;
                        ProcessingProgressEventArgs e;
                        if (mMsg != null)
                        {
                            if (file.StartsWith(AutoShareTask.DOWNLOAD.ToString()))
                            {
                                e = new ProcessingProgressEventArgs(ProcessingProgressEventArgs.ActionTypes.Download, file, ResultCode.Success, progress, mMsg);
                            }
                            else
                            {
                                e = new ProcessingProgressEventArgs(ProcessingProgressEventArgs.ActionTypes.Backup, file, ResultCode.Success, progress, mMsg);
                            }
                        }
                        else
                        {
                            e = new ProcessingProgressEventArgs(file, progress);
                        }
                        devtRec(e);
                        
                    }
                    #endregion
                    #region Catches
                    catch (System.Runtime.Remoting.RemotingException re)
                    {
                        DBG.ERROR(re.ToString());
                        // A RemotingException means the remote listener can no longer be reached,
                        // so it is unsubscribed and gets no further reports; other exceptions are
                        // only logged and the subscriber stays.
                        OnProcessingProgress -= (RemoteEventArrivedHandler)d;
                    }
                    catch (Exception exp)
                    {
                        DBG.ERROR(exp.ToString());
                    }
                    #endregion
                }
            }
        }
        #endregion

        #region Stop transfers
        
        /// <summary>
        /// Cancels the HTTP transfer recorded in mLocalWebClientManagerReference, if any, and
        /// aborts a WebDAV upload in progress. The in-progress flag is cleared only when an upload
        /// handle exists to abort. WebDAV metadata calls and the connectivity checks are not
        /// reached, because their managers are never recorded.
        /// </summary>
        public void StopTransfers()
        {
            if (mLocalWebClientManagerReference != null)
            {
                mLocalWebClientManagerReference.DoStopTransferes();
            }

            if (mWebDavClient.IsUploadInProgress)
            {
                if (mWebDavClient.FileUploadHandle != null)
                {
                    mWebDavClient.FileUploadHandle.Abort();
                    mWebDavClient.IsUploadInProgress = false;
                }
            }
        }
        #endregion
    }
}

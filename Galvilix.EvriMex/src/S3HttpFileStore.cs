/*
 * Keeps backup plans on a remote HTTP service and handles file upload, enumeration, rename,
 * delete, restore with decryption and account space queries, all through the single HttpConnect
 * held in mConn. Most public entry points check disposal, take the mSyncRoot lock and call
 * EnsureConnected, which connects on first use with the hashed product key. They then hand off to
 * a Do… worker that carries a retry count. The workers share one error pattern: a "general error"
 * marks the server Busy, widens the web client timeout through ProcessRequestDelay and tries again
 * with one fewer retry; "remote server not available" marks it Unavailable; a parsed response
 * marks it Available. An upload runs in a fixed order: ask the server for storage URLs, PUT the
 * XML ".dcm" metadata, PUT the content, then report success or failure back. The plan's encryption
 * state lives in mEncryptionKey, which InitJob, SetPassword, Connect, IsPasswordValid and
 * GetEncryptionKey(string) overwrite.
 */
#region Using directives

using System;
using System.IO;
using System.Xml;
using System.Xml.XPath;
using System.Text;
using System.Security;
using System.Security.AccessControl;
using System.Security.Cryptography;
using System.Resources;
using System.Threading;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Net;


using Galvilix.Utility;

using Galvilix.EvriMex;
using Galvilix.EvriMex.DataAccess;
using Galvilix.EvriMex.Providers;
using Galvilix.EvriMex.Utility;
using Galvilix.EvriMex.CyviZo;

#endregion


namespace Galvilix.EvriMex
{
public partial class S3HttpFileStore : IFileStore2, IDisposable
    {

        private const int MAX_RETRY_DELAY = 3000;
        /// <summary>
        /// Mirrors the connection class's retry limit so callers can read it from the store. The
        /// Do… workers here count down from HttpConnect.DEFAULT_RETRIES instead.
        /// </summary>
        public const int MAX_RETRIES = HttpConnect.MAX_RETRIES;
        
        /// <summary>
        /// The instance ID selects the job's local settings. DoInitialize, DoSetPassword and
        /// DoStoreMetaData pass mInstanceID to the settings and XML builders, so set it before
        /// calling them.
        /// </summary>
        public string GetInstanceID() { return mInstanceID; }
        public void SetInstanceID(string instanceID) { mInstanceID = instanceID; }
        /// <summary>
        /// mManifestPath is only stored and returned by these accessors. PutManifest and
        /// GetManifestFromStore take their paths as arguments.
        /// </summary>
        public string GetManifestPath() { return mManifestPath; }
        public void SetManifestPath(string manifestPath) { mManifestPath = manifestPath; }
        /// <summary>
        /// Looks up the localized texts that Restore puts into RestoreException messages, such as
        /// "CannotWriteToDest.Text" and "RestoreFailed.Text". The lookup uses the UI culture that
        /// Restore sets first.
        /// </summary>
        private ResourceManager resourcesFormStrings = new ResourceManager("Galvilix.EvriMex.FormStrings", System.Reflection.Assembly.GetExecutingAssembly()); 
        /// <summary>
        /// Serializes use of mConn across public calls. C# lock is re-entrant on the same thread,
        /// so nested calls can lock it again without deadlock. For example, DeleteOldestInstance
        /// holds the lock while calling EnumInstances and DeleteInstance, which lock it as well.
        /// </summary>
        private object mSyncRoot = new object();
        /// <summary>
        /// Empty until InitJob assigns it. It is written into the readme as "OwnerToken" and into
        /// the plan info XML as "usertoken", and GetOwnerToken returns it.
        /// </summary>
        private string mOwnerToken = string.Empty;
        private Version mStoreVersion = new Version(1, 0, 0, 0);
        /// <summary>
        /// Set by the four-argument constructor. The revision values written into the identifier
        /// and plan info XML come from instance settings instead.
        /// </summary>
        private int mRevisions = 1;
        /// <summary>
        /// Holds the product key, or a fixed fallback literal when no product key is configured.
        /// Both constructors set it.
        /// </summary>
        protected string mEncryptionPassword = string.Empty;
        /// <summary>
        /// Hash of the product key, or empty when there is no product key. EnsureConnected hands it
        /// to Connect.
        /// </summary>
        protected string mUserToken = string.Empty;

        /// <summary>
        /// Plan key bytes; null means IsEncrypted reports false. InitJob and DoSetPassword leave it
        /// holding the key encrypted under the password, which is the form DoInitialize and
        /// DoSetPassword hex-encode into the readme. Connect, IsPasswordValid and
        /// GetEncryptionKey(string) replace it with the decrypted key.
        /// </summary>
        protected byte[] mEncryptionKey;
        protected Galvilix.EvriMex.DataAccess.IManifest mManifest;
        /// <summary>
        /// Passed with a checksum to FileChecksum.ToPathString when GetStorePathForChecksum builds
        /// the content path for encrypted instances.
        /// </summary>
        private int mDirSplitCount = 5;
        /// <summary>
        /// Remote backup plan name sent with nearly every server request. SetPlanName or the
        /// four-argument constructor assigns it.
        /// </summary>
        private string mPlanName = string.Empty;
        /// <summary>
        /// Matches names containing "@" followed by a timestamp in the form YYYY-MM-DDThh;mm;ss.
        /// This is the shape CleartextFilePathFromFileInstance gives demoted copies, for example
        /// "report@YYYY-MM-DDThh;mm;ss.doc". DoEnumAllFiles uses it to drop those copies from its
        /// listing.
        /// </summary>
        private Regex mInstanceName = new Regex(@"^.*@(\d\d\d\d-\d\d-\d\dT\d\d;\d\d;\d\d).*$", RegexOptions.IgnoreCase | RegexOptions.Compiled);
        protected string mInstanceID = string.Empty;
        protected string mManifestPath = string.Empty;


        /// <summary>
        /// This constructor leaves the plan name and instance ID empty and mSecure false. Set the
        /// plan name with SetPlanName before making plan calls.
        /// </summary>
        public S3HttpFileStore()
        {
            
            
            // The progress delegate is attached right after the connection is created, so
            // transfers report through DoNotifyProgress from the first request.
            mConn = new HttpConnect();
            mConn.SetProgressDelegate = new ProgressDelegate(this.DoNotifyProgress);

            // The product key doubles as the encryption password. An empty key switches to the
            // fixed fallback literal below.
            mEncryptionPassword = ConfigManager.Instance.ProductKey;
            if (mEncryptionPassword.Length == 0) {
                DBG.VERBOSE("S3HttpFileStore::S3HttpFileStore() - No Product Key.  Using generic encryption key");
                // Without a product key the user token stays empty, so EnsureConnected later calls
                // Connect with an empty token.
                mEncryptionPassword = "DUMMYAA000-0000-1111-2222-3333-4444";
                mUserToken = string.Empty;
            } else {
                // The hashed product key becomes mUserToken, which EnsureConnected passes to
                // Connect.
                mUserToken = Encryptor.HashFromString(mEncryptionPassword);
            }

        }

        /// <summary>
        /// Same key and token setup as the default constructor. It also records the plan name,
        /// instance ID, secure flag and revision count that later server calls use.
        /// </summary>
        public S3HttpFileStore(string planName, string instanceId, bool secure, int revisions)
        {

            mConn = new HttpConnect();
            
            // mSecure is forwarded unchanged to CreateBackupPlan and ModifyBackupPlan.
            mSecure = secure;
            mRevisions = revisions;
            mInstanceID = instanceId;
            mPlanName = planName;

            mConn.SetProgressDelegate = new ProgressDelegate(this.DoNotifyProgress);

            mEncryptionPassword = ConfigManager.Instance.ProductKey;
            if (mEncryptionPassword.Length == 0) {
                DBG.VERBOSE("S3HttpFileStore::S3HttpFileStore() - No Product Key.  Using generic encryption key");
                mEncryptionPassword = "DUMMYAA000-0000-1111-2222-3333-4444";
                mUserToken = string.Empty;
            } else {
                mUserToken = Encryptor.HashFromString(mEncryptionPassword);
            }

        }

        /// <summary>
        /// The finalizer runs Dispose(false), which sets IsDisposed and does nothing else.
        /// </summary>
        ~S3HttpFileStore()
        {
            Dispose(false);
        }

        /// <summary>
        /// Changes the plan name used by later requests. No server call is made.
        /// </summary>
        public void SetPlanName(string planName)
        {
            mPlanName = planName;
        }

        /// <summary>
        /// Returns true when no existing plan on the account has exactly this name.
        /// </summary>
        public bool IsValidJobName(string planName)
        {
            return DoIsValidJobName(planName, HttpConnect.DEFAULT_RETRIES);
        }

        /// <summary>
        /// Lists the account's plans and clears nameAvailable on the first exact, case-sensitive
        /// match. For example, an existing "Docs" leaves "docs" available. If the connection cannot
        /// be made, the method reports the name as available.
        /// </summary>
        public bool DoIsValidJobName(string planName, int retries)
        {
            bool nameAvailable = true;

            // When EnsureConnected fails, the whole check is skipped and true is returned.
            bool connected = EnsureConnected();
            if (connected)
            {
                // GetOwnerToken throws ObjectDisposedException on a disposed store, so this call
                // also works as the disposal check. The token itself is not used further.
                string ownerToken = GetOwnerToken();

                string backupPlanList = string.Empty;

                try
                {
                    backupPlanList = mConn.GetBackupPlans(false);
                }
                catch (Exception ex)
                {
                    // A general error with retries left marks the server Busy, widens the timeout
                    // and returns the result of a fresh attempt with one retry fewer. Starting
                    // from DEFAULT_RETRIES, that allows up to DEFAULT_RETRIES + 1 requests in
                    // total.
                    if (HttpConnect.IsGeneralError(ex.Message))
                    {
                        if (retries > 0)
                        {
                            ConfigManager.Instance.SetAppServerStatus(ConfigManager.ServerStatus.Busy);
                            DBG.VERBOSE(String.Format("S3HttpFileStore::DoIsValidJobName - Timed out - Attempting to reconnect server ({0}/{1}).", retries, HttpConnect.DEFAULT_RETRIES));
                            ProcessRequestDelay();

                            return DoIsValidJobName(planName, retries - 1);
                        }

                    }
                    else if (HttpConnect.IsRemoteServerNotAvailable(ex.Message))
                    {
                        ConfigManager.Instance.SetAppServerStatus(ConfigManager.ServerStatus.Unavailable);
                    }
                }

                // A newly constructed parser is never null, so the status is set to Available
                // whenever this point is reached. The name check only runs when the parsed status
                // is valid.
                ResponseParser result = new ResponseParser(backupPlanList);
                if (result != null)
                {
                    ConfigManager.Instance.SetAppServerStatus(ConfigManager.ServerStatus.Available);
                    if (result.isValidStatus())
                    {
                        List<BackupSummary> backups = result.GetBackups();

                        foreach (BackupSummary backup in backups)
                        {
                            // String.Equals compares ordinally, so case and every character must
                            // match for the name to count as taken.
                            if (backup.backup_name.Equals(planName))
                            {
                                nameAvailable = false;
                                break;
                            }
                        }
                    }
                }
            }

            return nameAvailable;
        }

        /// <summary>
        /// Property for path to hold everything in the store for this object
        /// Currently cannot be set by the user.
        /// </summary>
        private string StoreBase
        {
            // The base is an empty string, so ConvertClientPathToStorePath produces "|" followed
            // by the client name.
            get
            {
                string nBase = string.Empty;

                return nBase;
            }
        }

        /// <summary>
        /// Gets the owner token for this file store
        /// </summary>
        /// <returns></returns>
        public string GetOwnerToken()
        {
            // Throws ObjectDisposedException once Dispose has set IsDisposed. Otherwise it returns
            // whatever InitJob stored, which may be empty.
            if (IsDisposed)
            {
                throw new System.ObjectDisposedException("S3HttpFileStore disposed");
            }

            return mOwnerToken;
        }

        /// <summary>
        /// This overload has an empty body. The two-argument SetPassword does the work.
        /// </summary>
        public void SetPassword(string password)
        {
        }

        /// <summary>
        /// Assigns the specified password to the plan
        /// </summary>
        /// <param name="password"></param>
        public void SetPassword(string password, string instanceID)
        {
            // Re-wraps the plan key under the new password and uploads the new readme, allowing
            // the default number of retries.
            DoSetPassword(password, instanceID, HttpConnect.DEFAULT_RETRIES);
        }

        /// <summary>
        /// Derives a key from the password and makes sure a plan key exists. It then encrypts the
        /// plan key with the derived key, keeps the encrypted bytes in mEncryptionKey and sends
        /// them hex-encoded in the readme through ModifyBackupPlan. The readme and the saved
        /// EncryptedKey setting are tied to mInstanceID; the instanceID argument is only carried
        /// into retries.
        /// </summary>
        private void DoSetPassword(string password, string instanceID, int retries)
        {
            // Get the encryption key that uses this password
            byte[] encryptionKey, salt;
            // The password-derived key wraps the plan key; the salt returned alongside it is not
            // used further here.
            Encryptor.GetEncryptionKeyAndSalt(password, out encryptionKey, out salt);

            // if we don't have an encryption key generate one for this job
            if (mEncryptionKey == null)
            {
                // With a product key, its ASCII bytes become the plan key, so every job on the
                // same product key shares that key.
                if (ConfigManager.Instance.ProductKey != null && ConfigManager.Instance.ProductKey != string.Empty)
                {
                    mEncryptionKey = System.Text.Encoding.ASCII.GetBytes(ConfigManager.Instance.ProductKey);
                }
                else
                {
                    byte[] keySalt;
                    // Without a product key, the plan key is derived from the password plus the
                    // current UTC file time. Two calls made at different moments therefore produce
                    // different keys.
                    Encryptor.GetEncryptionKeyAndSalt(password + DateTime.UtcNow.ToFileTime(), out mEncryptionKey, out keySalt);
                }
            }


            // encrypt the encryption key with the newly generated key 
            byte[] encKeyCryptoKey = Encryptor.EncryptBytes(mEncryptionKey, encryptionKey);

            // Keeps the unencrypted plan key so a retry can put it back first. Otherwise the retry
            // would encrypt the already-encrypted value a second time.
            byte[] planKey = mEncryptionKey;
            // From here on mEncryptionKey holds the password-encrypted key, not the key used for
            // file content.
            mEncryptionKey = encKeyCryptoKey;
            // write out the encrypted encryption key into the plan's readme

            string instanceMetadata = HexToByteArray.HexEncoding.ToString(mEncryptionKey);

            // GetReadMeString also saves the hex string as the instance's EncryptedKey setting
            // when mInstanceID is not empty.
            string readmeString = GetReadMeString(instanceMetadata, mInstanceID);


            try
            {
                // Only the readme argument is supplied; the rules and identifier arguments are
                // passed as null.
                string response = mConn.ModifyBackupPlan(ConfigManager.Instance.ClientEmail, mPlanName, mInstanceID, mSecure, null, null, readmeString);
            }
            catch(Exception ex)
            {
                if (HttpConnect.IsGeneralError(ex.Message))
                {
                    if (retries > 0)
                    {
                        ConfigManager.Instance.SetAppServerStatus(ConfigManager.ServerStatus.Busy);
                        DBG.INFO(String.Format("S3HttpFileStore::DoSetPassword - Timed out - Attempting to reconnect server ({0}/{1}).", retries, HttpConnect.DEFAULT_RETRIES));
                        ProcessRequestDelay();

                        // Restores the plain plan key before the recursive attempt re-encrypts it
                        // under the same password.
                        mEncryptionKey = planKey;
                        DoSetPassword(password, instanceID, retries - 1);
                    }
                }
                else if (HttpConnect.IsRemoteServerNotAvailable(ex.Message))
                {
                    // On an unavailable server nothing is thrown, and mEncryptionKey keeps the
                    // encrypted form set above.
                    ConfigManager.Instance.SetAppServerStatus(ConfigManager.ServerStatus.Unavailable);
                }
            }

        }

        /// <summary>
        /// Tries to delete the specified file from the object's storage space.
        /// NOTE: This deletes actual base "file", not a file instance.
        /// </summary>
        /// <param name="filePath">Path of the file to delete in the store</param>
        public void DeleteFile(string filePath, long fileID)
        {
            // Deletes the base file by its store path, allowing the default number of retries.
            DoDeleteFile(filePath, HttpConnect.DEFAULT_RETRIES);

        }

        /// <summary>
        /// Under the store lock, asks the server to delete filePath from the current plan. Failures
        /// are classified and retried like the other workers but are not rethrown.
        /// </summary>
        private void DoDeleteFile(string filePath, int retries)
        {
            if (IsDisposed)
            {
                throw new System.ObjectDisposedException("S3HttpFileStore disposed");
            }

            string response;

            // The recursive retry below runs while this lock is still held, which works because C#
            // locks are re-entrant.
            lock (mSyncRoot)
            {
                EnsureConnected();

                try
                {
                    response = mConn.DeleteFile(mPlanName, filePath, true);
                    response.Equals(string.Empty);
                }
                catch (Exception ex)
                {
                    // Only general errors are retried. Any other exception is dropped apart from
                    // the Unavailable status update.
                    if (HttpConnect.IsGeneralError(ex.Message))
                    {
                        if (retries > 0)
                        {
                            ConfigManager.Instance.SetAppServerStatus(ConfigManager.ServerStatus.Busy);
                            DBG.INFO(String.Format("S3HttpFileStore::DoDeleteFile - Timed out - Attempting to reconnect server ({0}/{1}).", retries, HttpConnect.DEFAULT_RETRIES));
                            ProcessRequestDelay();
                         
                            DoDeleteFile(filePath, retries - 1);
                        }

                    }
                    else if (HttpConnect.IsRemoteServerNotAvailable(ex.Message))
                    {
                        ConfigManager.Instance.SetAppServerStatus(ConfigManager.ServerStatus.Unavailable);
                    }
                }
            }
        }

        /// <summary>
        /// PutFile and PutLastBackupTimeFile have empty bodies in this store.
        /// </summary>
        public void PutFile(string sFile, bool bHidden)
        {
        }

        public void PutLastBackupTimeFile()
        {
        }

        /// <summary>
        /// No last backup time is tracked here, so DateTime.MinValue comes back every time.
        /// </summary>
        public DateTime GetLastBackupTime()
        {
            return DateTime.MinValue;
        }


        /// <summary>
        /// Notifies observers (the server) about the current processing progress
        /// Examines the list of remote observers for failed deliveries
        /// and removes them if necessary.
        /// </summary>
        public void DoNotifyProgress(string file, long size, int progress)
        {
            // Each subscriber is invoked separately from the invocation list, so one failing
            // handler does not stop the others from hearing about progress.
            if (OnProcessingProgress != null)
            {

                // extract individual delegates from the multicast delegate object so that
                // the failed ones can be identified
                foreach (RemoteEventArrivedHandler remote in OnProcessingProgress.GetInvocationList())
                {
                    RemoteEventArrivedHandler handler = null;

                    try
                    {
                        handler = remote;
                        // A new ProcessingProgressEventArgs is built for every handler call.
                        handler(new ProcessingProgressEventArgs(file, size, progress));
                    }
                    catch (System.Runtime.Remoting.RemotingException e)
                    {
                        // remote client disconnected, can no longer receive notifications

                        DBG.ERROR(e.ToString());
                        // A handler that throws RemotingException is unsubscribed. Removing it
                        // inside the loop is fine because GetInvocationList returned a separate
                        // array.
                        OnProcessingProgress -= remote;
                    }
                    catch (System.Exception e)
                    {
                        // Any other exception is logged and the handler stays subscribed, so it is
                        // called again on the next progress report.
                        DBG.ERROR(e.ToString());
                    }
                }
            }
        }

        /// <summary>
        /// Progress of a transfer as HttpConnect reports it ("task:file", percent).
        /// </summary>
        public void DoNotifyProgress(string file, int progress)
        {
            // This overload receives no size, so 0 is passed for it.
            DoNotifyProgress(file, 0, progress);
        }

        private void DoMoveFile(string sourceStorePath, string destStorePath)
        {
            // Turns both store paths back into client paths by dropping everything up to the first
            // "|", then renames on the server. The Rename result is discarded.
            Rename(ConvertStorePathToClientPath(sourceStorePath), ConvertStorePathToClientPath(destStorePath), HttpConnect.DEFAULT_RETRIES);
        }

        public void RemoveBackupDestination(string destPath)
        {
            // destPath is handed to RemoveBackupPlan as the plan to remove. Every exception is
            // swallowed, so a failed removal returns silently.
            try
            {
                mConn.RemoveBackupPlan(destPath, true);
            }
            catch (System.Exception)
            {
            }
        }

        /// <summary>
        /// CheckDCM, IsFileBackedUp, CheckDCMFolder, GetRevisions and SaveOldScheduleInfo either
        /// return true or do nothing in this store.
        /// </summary>
        public bool CheckDCM(Galvilix.EvriMex.DataAccess.FileInstance fi)
        {
            return true;
        }

        public bool IsFileBackedUp(Galvilix.EvriMex.DataAccess.FileInstance instance, string sourceFile)
        {
            return true;
        }

        public void CheckDCMFolder(string instanceID)
        {
        }

        public void GetRevisions(string instanceID)
        {
        }

        public void SaveOldScheduleInfo(string instanceID)
        {
        }

        public Galvilix.EvriMex.DataAccess.StoreFileInstance PutOutlookInstance(Galvilix.EvriMex.DataAccess.StoreFileInstance instance, string sourceFile,
                                                                      bool encrypt, bool previousBackupExists, bool fileExistsAtDest)
        {

            // Under the lock, uploads the file through a shadow-copy stream. The content is stored
            // in cleartext under the instance name whatever the encrypt flag says.
            lock (mSyncRoot)
            {
                bool connected = EnsureConnected();

                // When no connection can be made, the unchanged input instance is returned and
                // nothing is uploaded.
                if (!connected)
                    return instance;

                // The shadow-copy variant lets a file that another process has open still be read
                // for upload.
                instance = StoreCleartextOutlookInstance(sourceFile, instance, previousBackupExists);
            }
            return instance;
        }

        /// <summary>
        /// Puts the file into the store in the specified directory.
        /// </summary>
        /// <param name="instance">Everything you want, except the results of enumeration</param>
        /// <param name="sourceStream">A stream which contains the instance</param>
        /// <param name="encrypt">If true, encrypt the file, if false, don't</param>
        /// <returns>A StoreFileInstance which shows where exactly the file went</returns>
        public StoreFileInstance PutInstance(Galvilix.EvriMex.DataAccess.StoreFileInstance instance, Stream sourceStream, bool encrypt)
        {
            // Stream overload: connects, then stores with previousBackupExists false, so no
            // earlier metadata is looked up and nothing is demoted.
            if (IsDisposed)
            {
                throw new System.ObjectDisposedException("S3HttpFileStore disposed");
            }

            StoreFileInstance fileResults;

            lock (mSyncRoot)
            {
                EnsureConnected();

                // Calls the four-argument overload, which takes the lock again on the same thread.
                fileResults = PutInstance(instance, sourceStream, encrypt, false);
            }

            return fileResults;
        }

        /// <summary>
        /// Puts the file into the store in the specified directory.
        /// </summary>
        /// <param name="instance">Everything you want, except the results of enumeration</param>
        /// <param name="sourceFile">A full path to the instance</param>
        /// <param name="encrypt">If true, encrypt the file, if false, don't</param>
        /// <returns>A StoreFileInstance which shows where exactly the file went</returns>
        public StoreFileInstance PutInstance(Galvilix.EvriMex.DataAccess.StoreFileInstance instance, string sourceFile, bool encrypt)
        {
            // File-path overload: opens the file for reading and stores it without looking up
            // earlier metadata.
            if (IsDisposed)
            {
                throw new System.ObjectDisposedException("S3HttpFileStore disposed");
            }

            StoreFileInstance fileResults;
            Stream sourceStream;
            lock (mSyncRoot)
            {
                // File.OpenRead throws if the file is missing or locked, before any server call is
                // made.
                sourceStream = File.OpenRead(sourceFile);
                try
                {
                    fileResults = PutInstance(instance, sourceStream, encrypt, false);

                }
                finally
                {
                    // The source stream is disposed even when the upload throws, so the file
                    // handle is released.
                    if (sourceStream != null)
                        sourceStream.Dispose();
                }
            }

            return fileResults;
        }

        public StoreFileInstance PutInstance(Galvilix.EvriMex.DataAccess.StoreFileInstance instance, string sourceFile, bool encrypt, bool previousBackupExists, bool fileExistsAtDest)
        {
            // Opens the file and passes previousBackupExists through, so an unchanged earlier
            // instance can be returned as is, or a changed one demoted.
            if (IsDisposed)
            {
                throw new System.ObjectDisposedException("S3HttpFileStore disposed");
            }

            StoreFileInstance fileResults;
            Stream sourceStream;
            lock (mSyncRoot)
            {
                sourceStream = File.OpenRead(sourceFile);
                try
                {
                    // The file stream is closed in the finally block below whether the store
                    // succeeds or throws.
                    fileResults = PutInstance(instance, sourceStream, encrypt, previousBackupExists);

                }
                finally
                {
                    if (sourceStream != null)
                        sourceStream.Dispose();
                }
            }

            return fileResults;
        }


        /// <summary>
        /// Puts the file into the store in the specified directory.
        /// </summary>
        /// <param name="instance">Everything you want, except the results of enumeration</param>
        /// <param name="sourceStream">A stream which contains the instance</param>
        /// <param name="encrypt">If true, encrypt the file, if false, don't</param>
        /// <returns>A StoreFileInstance which shows where exactly the file went</returns>
        public StoreFileInstance PutInstance(StoreFileInstance instance, Stream sourceStream, bool encrypt, bool previousBackupExists)
        {
            // The encrypt flag only decides where the content is stored and whether the metadata
            // is marked Encrypted. The stream is uploaded as given.
            if (IsDisposed)
            {
                throw new System.ObjectDisposedException("S3HttpFileStore disposed");
            }

            StoreFileInstance fileResults;
            lock (mSyncRoot)
            {

                // encrypt the file if we weren't given an unencrypted stream
                if (encrypt)
                {
                    // Content goes under a path derived from the checksum, and the metadata is
                    // marked Encrypted. The stream must already hold encrypted bytes, because
                    // DoRestoreAFile decrypts every Encrypted instance after download.
                    fileResults = StoreEncryptedInstance(sourceStream, instance, previousBackupExists);
                }
                else
                {
                    // Cleartext content is stored under the instance name itself, next to its
                    // ".dcm" metadata.
                    fileResults = StoreCleartextInstance(sourceStream, instance, previousBackupExists);
                }
            }

            return fileResults;
        }

        /// <summary>
        /// Stores the plan settings (passwords etc) in the ReadMe file
        /// </summary>
        public void PutPlanSettings() { }

        private string GetPlanInfo(string instanceID)
        {
            // Collects the plan's configuration and instance settings as flat XML elements with no
            // root element.
            string xPathToDocument = string.Empty;

            using (MemoryStream tmpStream = new MemoryStream())
            {
                using (XmlTextWriter writer = new XmlTextWriter(tmpStream, System.Text.Encoding.UTF8))
                {

                    try
                    {

                        // Each setting falls back to a default when it is absent: empty IDs and
                        // key, product type "autobackup", NAS and schedule flags "False", pause
                        // index "0", revisions "2" and revisions enabled "True".
                        string eSellerId = ConfigManager.Instance.GetSettingStr(ConfigManager.ConfigFile.LocalConfig, 
                                                                                "eSellerate", 
                                                                                "eSellerId", 
                                                                                string.Empty);

                        string productType = ConfigManager.Instance.GetSettingStr(ConfigManager.ConfigFile.LocalConfig, 
                                                                                "ProductInfo", 
                                                                                "ProductType", 
                                                                                "autobackup");

                        string encryptedKey = InstanceManager.Instance.GetSettingStr(instanceID, 
                                                                                "Instance",                                                                                 
                                                                                "EncryptedKey", 
                                                                                string.Empty);

                        string backupFromNAS = InstanceManager.Instance.GetSettingStr(instanceID,
                                                                                "Instance", 
                                                                                "BackupFromNAS", 
                                                                                System.Boolean.FalseString);


                        string scheduledBackup = InstanceManager.Instance.GetSettingStr(instanceID,
                                                                                "Instance", 
                                                                                "ScheduledBackup", 
                                                                                System.Boolean.FalseString);

                        string pauseIndex = InstanceManager.Instance.GetSettingStr(instanceID,
                                                                                "Instance", 
                                                                                "PauseIndex", 
                                                                                "0");

                        string pauseUntilTime = InstanceManager.Instance.GetSettingStr(instanceID,
                                                                                "Instance", 
                                                                                "PauseUntilTime", 
                                                                                string.Empty);

                                               
                        string revisions = InstanceManager.Instance.GetSettingStr(instanceID,
                                                                                  "ProviderSettings", 
                                                                                  "revisions", 
                                                                                  "2");

                        string revisionsEnabled = InstanceManager.Instance.GetSettingStr(instanceID,
                                                                                        "ProviderSettings",
                                                                                        "revisions_enabled",
                                                                                        System.Boolean.TrueString);

                        



                        // Element names differ from the readme's; the owner token is written here
                        // as "usertoken", whereas GetReadMeString writes "OwnerToken".
                        writer.WriteElementString("Version", mStoreVersion.ToString());
                        writer.WriteElementString("BuildVersion", VersionInfo.GetBuildVersion());
                        writer.WriteElementString("BuildType", VersionInfo.GetBuildType());
                        writer.WriteElementString("eSellerId", eSellerId);
                        writer.WriteElementString("ProductType", productType);
                        writer.WriteElementString("Language", Branding.Instance.Language);
                        writer.WriteElementString("InstanceID", instanceID);
                        writer.WriteElementString("usertoken", mOwnerToken);
                        writer.WriteElementString("EncryptedKey", encryptedKey);
                        writer.WriteElementString("revisions", revisions);
                        writer.WriteElementString("revisions_enabled", revisionsEnabled);
                        writer.WriteElementString("BackupFromNAS", backupFromNAS);
                        writer.WriteElementString("ScheduledBackup", scheduledBackup);
                        writer.WriteElementString("PauseIndex", pauseIndex);
                        writer.WriteElementString("PauseUntilTime", pauseUntilTime);


                        //Read all of the characters
                        using (StreamReader sRead = new StreamReader(tmpStream, System.Text.Encoding.UTF8))
                        {

                            xPathToDocument = sRead.ReadToEnd();
                            sRead.Close();
                        }

                    }
                    finally
                    {
                        writer.Close();
                    }
                }
                tmpStream.Close();
            }

            return xPathToDocument;
        }


        private string GetRules(string instanceID)
        {
            // Serializes the global processing rules that belong to this instance into an XML
            // string. DoInitialize sends that string as the plan's rules.
            string xPathToDocument = string.Empty;

            using (MemoryStream tmpStream = new MemoryStream())
            {
                using (XmlTextWriter writer = new XmlTextWriter(tmpStream, System.Text.Encoding.UTF8))
                {
                    try
                    {
                        // filter the processing rules by instance id
                        ProcessingRules filteredRules = ProcessingRulesHelper.FilterByProviderID(
                                                    ProcessingRulesManager.Instance.Rules,
                                                    instanceID, true);

                        //write the rules to an xml node
                        filteredRules.WriteXml(writer, System.Data.XmlWriteMode.IgnoreSchema);
                        // XmlTextWriter buffers its output, so it must be flushed before the
                        // memory stream is read.
                        writer.Flush();

                        // The writer leaves the position at the end, so the stream is rewound to
                        // read back everything that was written.
                        tmpStream.Seek(0, System.IO.SeekOrigin.Begin);

                        //Read all of the characters
                        using (StreamReader sRead = new StreamReader(tmpStream, System.Text.Encoding.UTF8))
                        {

                            xPathToDocument = sRead.ReadToEnd();
                            sRead.Close();
                        }

                    }
                    finally
                    {
                        writer.Close();
                    }
                }
                tmpStream.Close();
            }

            return xPathToDocument;
        }

        private string CreateIdentifierFileString (string jobId)
        {
            // Builds the plan's identifier XML from the job's settings file. DoInitialize and
            // DoStoreMetaData send it to the server.
            string xPathToDocument = string.Empty;
            

            string instanceSettingsPath = ConfigManager.Instance.PathToInstanceSettings(jobId);
            // Reads the settings file straight from its path rather than through InstanceManager,
            // using the same keys and defaults that GetPlanInfo uses.
            XMLSettings.Settings instanceSettings = new XMLSettings.Settings(string.Empty, instanceSettingsPath);
           
            string backupFromNAS = instanceSettings.GetSettingStr("Instance",
                                                                    "BackupFromNAS",
                                                                    System.Boolean.FalseString);


            string scheduledBackup = instanceSettings.GetSettingStr("Instance",
                                                                    "ScheduledBackup",
                                                                    System.Boolean.FalseString);

            string pauseIndex = instanceSettings.GetSettingStr("Instance",
                                                                    "PauseIndex",
                                                                    "0");

            string pauseUntilTime = instanceSettings.GetSettingStr("Instance",
                                                                    "PauseUntilTime",
                                                                    string.Empty);


            string revisions = instanceSettings.GetSettingStr("ProviderSettings",
                                                              "revisions",
                                                              "2");

            string revisionsEnabled = instanceSettings.GetSettingStr("ProviderSettings",
                                                                    "revisions_enabled",
                                                                    System.Boolean.TrueString);



            using (MemoryStream tmpStream = new MemoryStream())
            {
                // Create the identifier file
                XmlTextWriter writer = new XmlTextWriter(tmpStream, System.Text.Encoding.UTF8);

                try
                {
                    writer.Formatting = System.Xml.Formatting.Indented;

                    // Passing true writes standalone="yes" in the XML declaration.
                    writer.WriteStartDocument(true);
                    writer.WriteComment("This file is automatically generated.");

                    // All fields sit under one root element, so the result is a complete XML
                    // document.
                    writer.WriteStartElement("EvriMexFileStore");
                    writer.WriteElementString("Message", "MODIFYING OR DELETING ANYTHING IN HERE WILL CAUSE IRREPARABLE DAMAGE TO YOUR BACKUPS.  DON'T DO IT!");
                    writer.WriteElementString("Version", mStoreVersion.ToString());
                    writer.WriteElementString("JobId", jobId);
                    writer.WriteElementString("BackupFromNAS", backupFromNAS);
                    writer.WriteElementString("ScheduledBackup", scheduledBackup);
                    writer.WriteElementString("PauseIndex", pauseIndex);
                    writer.WriteElementString("PauseUntilTime", pauseUntilTime);
                    writer.WriteElementString("revisions", revisions);
                    writer.WriteElementString("revisions_enabled", revisionsEnabled);
                    writer.WriteEndElement();

                    writer.WriteEndDocument();
                    // Flushing pushes the buffered XML into the memory stream before it is rewound
                    // and read.
                    writer.Flush();


                    // The stream is rewound to the start so ReadToEnd returns the whole document.
                    tmpStream.Seek(0, System.IO.SeekOrigin.Begin);

                    //Read all of the characters
                    using (StreamReader sRead = new StreamReader(tmpStream, System.Text.Encoding.UTF8))
                    {
                        xPathToDocument = sRead.ReadToEnd();
                        sRead.Close();
                    }

                }
                finally
                {
                    writer.Close();
                }
                tmpStream.Close();
            }

            return xPathToDocument;
        }

        private string GetReadMeString(string encryptedEncryptionKey, string instanceID)
        {
            // Builds the plan readme. DoGetEncryptedKey, IsV2JobEncrypted and
            // GetOwnerToken(string) later read its EncryptionKey and OwnerToken elements back from
            // the server.
            string xPathToDocument = string.Empty;

            using (MemoryStream tmpStream = new MemoryStream())
            {
                // Create the ReadMe file
                XmlTextWriter writer = new XmlTextWriter(tmpStream, System.Text.Encoding.UTF8);
                try
                {
                    writer.Formatting = System.Xml.Formatting.Indented;

                    writer.WriteStartDocument(true);
                    writer.WriteComment("This file is automatically generated.");

                    writer.WriteStartElement("EvriMexFileStore");
                    writer.WriteElementString("Message", "This directory is being used as an AutoBackup File Store.  MODIFYING OR DELETING ANYTHING IN HERE WILL CAUSE IRREPARABLE DAMAGE TO YOUR BACKUPS.  DON'T DO IT!");
                    writer.WriteElementString("Version", mStoreVersion.ToString());
                    writer.WriteElementString("BuildVersion", VersionInfo.GetBuildVersion());
                    writer.WriteElementString("BuildType", VersionInfo.GetBuildType());
                    writer.WriteElementString("eSellerID", ConfigManager.Instance.GetSettingStr (ConfigManager.ConfigFile.LocalConfig, 
                                                                                                "eSellerate", 
                                                                                                "eSellerId", 
                                                                                                string.Empty));
                    writer.WriteElementString("ProductType", ConfigManager.Instance.GetSettingStr(ConfigManager.ConfigFile.LocalConfig, 
                                                                                                "ProductInfo", 
                                                                                                "ProductType", 
                                                                                                "autobackup"));
                    writer.WriteElementString("Lang", Branding.Instance.Language);
                    
                    writer.WriteElementString("OwnerToken", mOwnerToken);
                    // A null key becomes an empty element. IsV2JobEncrypted treats an empty
                    // element as an unencrypted plan.
                    writer.WriteElementString("EncryptionKey", (encryptedEncryptionKey == null ? string.Empty : encryptedEncryptionKey));
                    writer.WriteEndElement();

                    writer.WriteEndDocument();
                    writer.Flush();


                    tmpStream.Seek(0, System.IO.SeekOrigin.Begin);

                    //Read all of the characters
                    using (StreamReader sRead = new StreamReader(tmpStream, System.Text.Encoding.UTF8))
                    {
                        xPathToDocument = sRead.ReadToEnd();
                        sRead.Close();
                    }

                }
                finally
                {
                    writer.Close();
                }
                tmpStream.Close();
            }

            // Saving the key under the instance lets GetPlanInfo report it as EncryptedKey. The
            // save is skipped when the instance ID is the empty string.
            if (instanceID != string.Empty)
            {
                InstanceManager.Instance.SaveSettingStr(instanceID, "Instance", "EncryptedKey", encryptedEncryptionKey);
            }

            return xPathToDocument;
        }

        private string GetBackupPlanSummary(string planName, int retries)
        {
            // Returns the server's raw summary text for the plan, or an empty string when every
            // attempt fails.
            string s = string.Empty;

            try
            {
                // The summary response carries the plan's readme, rules and file count, which the
                // parsers here read.
                s = mConn.GetBackupPlanSummary(planName);
            }
            catch (System.Exception ex)
            {
                if (HttpConnect.IsGeneralError(ex.Message))
                {
                    if (retries > 0)
                    {
                        ConfigManager.Instance.SetAppServerStatus(ConfigManager.ServerStatus.Busy);
                        DBG.INFO(string.Format("S3HttpFileStore::GetReadMe - Timed out - Attempting to reconnect server ({0}/{1}).", retries, HttpConnect.DEFAULT_RETRIES));
                        ProcessRequestDelay();

                        // The result of the retry is assigned to s, so a later successful attempt
                        // is returned to the caller.
                        s = GetBackupPlanSummary(planName, retries - 1);
                    }

                }
                else if (HttpConnect.IsRemoteServerNotAvailable(ex.Message))
                {
                    ConfigManager.Instance.SetAppServerStatus(ConfigManager.ServerStatus.Unavailable);
                }
            }

            return s;
        }


        /// <summary>
        /// Gets the ReadMe document of the current backup plan from the server
        /// </summary>
        /// <param name="retries"></param>
        /// <returns></returns>
        private XmlDocument GetReadMe(int retries)
        {
            // Fetches the current plan's readme and parses it as XML. An empty XmlDocument, not
            // null, comes back when the summary is invalid or the readme is empty.
            DBG.VERBOSE("S3HttpFileStore::GetReadMe() - Start Function");
            
            string rawInfo = string.Empty;
            
            XmlDocument document = new XmlDocument();
                        
            // Uses the retrying summary fetch, so transient errors are absorbed before parsing.
            string backupPlanResponse = GetBackupPlanSummary(mPlanName, retries);

            ResponseParser result = new ResponseParser(backupPlanResponse);
            if (result != null)
            {
                DBG.VERBOSE("S3HttpFileStore::GetReadMe() - BackupPlanResponse is not null");
                ConfigManager.Instance.SetAppServerStatus(ConfigManager.ServerStatus.Available);
                if (result.isValidStatus())
                {
                    rawInfo = result.getPlanReadme();
                }
            }

            // Loading is skipped for an empty readme, which leaves the document with no nodes.
            // SelectSingleNode then finds nothing.
            if (!String.IsNullOrEmpty(rawInfo))
            {
                DBG.VERBOSE("S3HttpFileStore - GetReadMe() - ReadmeString is not null");
                
                document = new XmlDocument();


                // A malformed readme makes Load throw XmlException out of this method to its
                // caller.
                document.Load(new StringReader(rawInfo));
                
            }

            return document;
        }

        private XmlDocument GetProcessingRules(int retries)
        {
            // Fetches the plan's rules and parses them as XML, classifying failures like the other
            // workers. An empty XmlDocument is returned when nothing valid arrives.
            XmlDocument document = new XmlDocument();



            try
            {
                // The summary request sits inside this try, so its failures go to the retry
                // handling below.
                string backupPlanResponse = mConn.GetBackupPlanSummary(mPlanName);

                ResponseParser result = new ResponseParser(backupPlanResponse);
                if (result != null)
                {
                    ConfigManager.Instance.SetAppServerStatus(ConfigManager.ServerStatus.Available);
                    if (result.isValidStatus())
                    {
                        string rawInfo = result.getPlanRules();

                        document = new XmlDocument();

                        // Load errors such as an empty or malformed rules string are caught below
                        // and classified by their message.
                        document.Load(new StringReader(rawInfo));
                    }
                }
            }
            catch (System.Exception ex)
            {
                if (HttpConnect.IsGeneralError(ex.Message))
                {
                    if (retries > 0)
                    {
                        ConfigManager.Instance.SetAppServerStatus(ConfigManager.ServerStatus.Busy);
                        DBG.INFO(String.Format("S3HttpFileStore::GetProcessingRules - Timed out - Attempting to reconnect server ({0}/{1}).", retries, HttpConnect.DEFAULT_RETRIES));
                        ProcessRequestDelay();


                        document = GetProcessingRules(retries - 1);
                    }

                }
                else if (HttpConnect.IsRemoteServerNotAvailable(ex.Message))
                {
                    ConfigManager.Instance.SetAppServerStatus(ConfigManager.ServerStatus.Unavailable);
                }
            }

            

            return document;

        }

        public bool GetManifestFromStore(string jobId)
        {
            // Downloads the plan's manifest database into the job's local folder, allowing the
            // default number of retries.
            return DoGetManifestFromStore(jobId, HttpConnect.DEFAULT_RETRIES);
        }

        private bool DoGetManifestFromStore(string jobId, int retries)
        {
            // Stays false when not connected, when the details response is invalid, or when the
            // download fails.
            bool result = false;

            string localPath = ConfigManager.Instance.PathToInstance(jobId);
            // The file always lands as manifest.db3 in the folder ConfigManager gives for jobId.
            // The remote plan itself is the one named by mPlanName.
            string manifestLocalPath = System.IO.Path.Combine(localPath, "manifest.db3");

            try
            {
                lock (mSyncRoot)
                {
                    bool connected = EnsureConnected();
                    if (!connected)
                    {
                        DBG.WARNING("*** S3HttpFileStore::GetManifestFromStore() - Could not get manifest for " + jobId + " - Not connected ");
                        return false;
                    }

                    // The plan details response supplies the download URL for the manifest
                    // database.
                    string backupPlanResponse = mConn.GetBackupPlanDetails(mPlanName);
                    ResponseParser parser = new ResponseParser(backupPlanResponse);
                    if (parser != null)
                    {
                        ConfigManager.Instance.SetAppServerStatus(ConfigManager.ServerStatus.Available);
                        if (parser.isValidStatus())
                        {
                            // The same local path is passed as both download target and name, with
                            // 0 for the length argument.
                            result = mConn.DownloadFile(parser.getS3SqliteUrl(),
                                                                manifestLocalPath,
                                                                manifestLocalPath,
                                                                0);                          
                        }
                    }

                    DBG.INFO("S3HttpFileStore::GetManifestFromStore() - Manifest copied to " + manifestLocalPath);
                }
            }
            catch (System.Exception ex)
            {
                // Every exception is logged with its stack before being classified for a retry.
                DBG.ERROR("### S3HttpFileStore::GetManifestFromStore() - " + ex.ToString());

                if (HttpConnect.IsGeneralError(ex.Message))
                {
                    if (retries > 0)
                    {
                        ConfigManager.Instance.SetAppServerStatus(ConfigManager.ServerStatus.Busy);
                        DBG.INFO(String.Format("S3HttpFileStore::GetProcessingRules - Timed out - Attempting to reconnect server ({0}/{1}).", retries, HttpConnect.DEFAULT_RETRIES));
                        ProcessRequestDelay();


                        // The lock sits inside the try, so it is already released when the delay
                        // and the retry happen here.
                        result = DoGetManifestFromStore(jobId, retries - 1);
                    }

                }
                else if (HttpConnect.IsRemoteServerNotAvailable(ex.Message))
                {
                    ConfigManager.Instance.SetAppServerStatus(ConfigManager.ServerStatus.Unavailable);
                }
            }
            
            return result;
        }



        public bool StoreIdentifierFile(string jobId)
        {
            // Returns true without uploading anything. DoInitialize and DoStoreMetaData send the
            // identifier XML to the server instead.
            return true;
        }

        public void MoveFile(string sourceFile, string destFile)
        {
            // lock down the entire store... this is a lot of work to do
            // so no other object is allowed in here.
            lock (mSyncRoot)
            {

                // make sure we are connected before moving on
                bool connected = EnsureConnected();
                if (!connected)
                    return;

                // Both client paths are turned into "|name" store paths, and DoMoveFile turns them
                // back. For example, "C:\a.txt" becomes "|C:\a.txt" and then "C:\a.txt" again.
                FileInstance fi = new FileInstance(sourceFile);
                string src = ConvertClientPathToStorePath(fi);
                fi = new FileInstance(destFile);
                string dest = ConvertClientPathToStorePath(fi);

                // Runs inside the lock, so no other store call can change the plan while the
                // rename is in flight.
                DoMoveFile(src, dest);
            }
        }

        public SpaceInfo GetSpaceInfo()
        {
            // Returns the account's available and total storage as a SpaceInfo, or null when the
            // response is not valid.
            return DoGetSpaceInfo(HttpConnect.DEFAULT_RETRIES);
        }

        public SpaceInfo DoGetSpaceInfo(int retries)
        {
            // Stays null unless a valid account response is parsed.
            SpaceInfo spaceInfo = null;

            string result = string.Empty;

            try
            {
                result = mConn.GetAccountInformation();
            }
            catch (System.Exception ex)
            {
                if (HttpConnect.IsGeneralError(ex.Message))
                {
                    if (retries > 0)
                    {
                        ConfigManager.Instance.SetAppServerStatus(ConfigManager.ServerStatus.Busy);
                        DBG.INFO(String.Format("S3HttpFileStore::DoSetPassword - Timed out - Attempting to reconnect server ({0}/{1}).", retries, HttpConnect.DEFAULT_RETRIES));
                        ProcessRequestDelay();

                        spaceInfo = DoGetSpaceInfo(retries - 1);
                    }
                }
                else if (HttpConnect.IsRemoteServerNotAvailable(ex.Message))
                {
                    ConfigManager.Instance.SetAppServerStatus(ConfigManager.ServerStatus.Unavailable);
                }
            }

            // The parse runs even after a failed request, in which case the empty text is parsed.
            ResponseParser parser = new ResponseParser(result);
            if (parser != null)
            {
                ConfigManager.Instance.SetAppServerStatus(ConfigManager.ServerStatus.Available);
                if (parser.isValidStatus())
                {


                    ulong totalAvailable = 0;
                    ulong totalSpace = 0;
                    string available = parser.getAvaliableStorage();
                    string total = parser.getMaxStorage();
                    // The literal "Unlimit" maps to ulong.MaxValue. Any other value goes through
                    // Convert.ToUInt64, which throws on non-numeric or negative text.
                    if (available.Equals("Unlimit"))
                    {
                        totalAvailable = ulong.MaxValue;
                    }
                    else
                    {
                        // For example, "1048576" becomes 1048576.
                        totalAvailable = Convert.ToUInt64(available);
                    }

                    if (total.Equals("Unlimit"))
                    {
                        totalSpace = ulong.MaxValue;
                    }
                    else
                    {
                        totalSpace = Convert.ToUInt64(total);
                    }

                    // Arguments, in order: Available status, true, the available amount, the total
                    // amount and 0.
                    spaceInfo = new SpaceInfo(ProviderDestinationStatus.Available, true, totalAvailable, totalSpace, 0);
                }
            }

            return spaceInfo;
        }
        public ulong GetAvailableSpace()
        {
            // Returns only the available storage from the account information, or 0 when it cannot
            // be read.
            return DoGetAvailableSpace(HttpConnect.DEFAULT_RETRIES);
        }

        public ulong DoGetAvailableSpace(int retries)
        {
            // Stays 0 unless a valid response is parsed.
            ulong totalAvailable = 0;

            string result = string.Empty;

            try
            {
                result = mConn.GetAccountInformation();
            }
            catch (System.Exception ex)
            {
                if (HttpConnect.IsGeneralError(ex.Message))
                {
                    if (retries > 0)
                    {
                        ConfigManager.Instance.SetAppServerStatus(ConfigManager.ServerStatus.Busy);
                        DBG.INFO(String.Format("S3HttpFileStore::DoSetPassword - Timed out - Attempting to reconnect server ({0}/{1}).", retries, HttpConnect.DEFAULT_RETRIES));
                        ProcessRequestDelay();


                        totalAvailable = DoGetAvailableSpace(retries - 1);
                    }
                }
                else if (HttpConnect.IsRemoteServerNotAvailable(ex.Message))
                {
                    ConfigManager.Instance.SetAppServerStatus(ConfigManager.ServerStatus.Unavailable);
                }
            }

            ResponseParser parser = new ResponseParser(result);
            if (parser != null)
            {
                ConfigManager.Instance.SetAppServerStatus(ConfigManager.ServerStatus.Available);
                if (parser.isValidStatus())
                {
                    // "Unlimit" becomes ulong.MaxValue; any other value is parsed as an unsigned
                    // number.
                    string available = parser.getAvaliableStorage();

                    if (available.Equals("Unlimit"))
                    {
                        totalAvailable = ulong.MaxValue;
                    }
                    else
                    {
                        totalAvailable = Convert.ToUInt64(available);
                    }
                }
            }

            return totalAvailable;
        }
       

         public bool Ping()
        {
            // Reports false when no connection object exists.
            bool isOnline = false;
            
            if (mConn != null)
            {
                // Online means the IsOnline response parses with a valid status. Exceptions from
                // the request reach the caller.
                isOnline = new ResponseParser(mConn.IsOnline()).isValidStatus();
            }

            // Only a negative result updates the shared server status; a successful ping leaves it
            // as it was.
            if (!isOnline)
            {
                ConfigManager.Instance.SetAppServerStatus(ConfigManager.ServerStatus.Unavailable);
            }

            return isOnline;
        }

        /// <summary>
        /// Progress subscribers. DoNotifyProgress raises it and removes handlers whose remote side
        /// has disconnected.
        /// </summary>
        public event RemoteEventArrivedHandler OnProcessingProgress;

        /// <summary>
        /// Removes the physical instance of a file from the store
        /// </summary>
        /// <param name="instance"></param>
        public void DeleteInstance(FileInstance instance)
        {
            // Resolves the caller's FileInstance to its stored counterpart and then deletes it. If
            // it was the newest copy, the previous one is promoted back.
            if (IsDisposed)
            {
                throw new System.ObjectDisposedException("S3HttpFileStore disposed");
            }

            lock (mSyncRoot)
            {
                EnsureConnected();

                StoreFileInstance sfi = null;

                // A StoreFileInstance already knows its store location, so no lookup is needed.
                if (instance is Galvilix.EvriMex.DataAccess.StoreFileInstance)
                {
                    sfi = instance as StoreFileInstance;
                }
                else
                {
                    // A plain FileInstance is matched by checksum, length and times, or by
                    // instance ID when it has no checksum.
                    sfi = GetInstanceInfo(instance);
                }

                // ArgumentException is thrown when no stored instance matches.
                if (sfi == null)
                    throw new System.ArgumentException("no instance found");

                // promote is true, so deleting the current copy brings the previous version back
                // in its place.
                DoDeleteInstance(sfi, true, HttpConnect.DEFAULT_RETRIES);
            }
        }

        public string[] EnumDirectories(string dirPath)
        {
            if (IsDisposed)
            {
                throw new System.ObjectDisposedException("S3HttpFileStore disposed");
            }

            lock (mSyncRoot)
            {
                EnsureConnected();

                // add the store path to the file path
                if (dirPath.Length > 0 && !dirPath.EndsWith(@"\"))
                {
                    // The trailing separator is added so the path reads as a directory. For
                    // example, "docs" becomes "docs\", and the store path is "|docs\".
                    dirPath += @"\";
                }

                // The path is wrapped in a FileInstance only to reuse
                // ConvertClientPathToStorePath.
                FileInstance fi = new FileInstance(dirPath);
                string storePath = ConvertClientPathToStorePath(fi);
                // DoEnumDirectories returns an empty array, so this method returns no entries.
                return DoEnumDirectories(storePath);
            }

        }

        /// <summary>
        /// Enumerates every file it can find in the backup path in the store
        /// </summary>
        /// <returns></returns>
        public string[] EnumAllFiles(string path)
        {
            // Lists every file path in the plan, leaving out the timestamped demoted copies.
            return DoEnumAllFiles(path, HttpConnect.DEFAULT_RETRIES);
        }

        private int DoGetTotalFilesForPlan(int retries)
        {
            // Stays 0 if no response can be read, which makes DoEnumAllFiles stop after a single
            // page.
            int totalFileCount = 0;

            string backupPlanSummary = string.Empty;



            // Keeps the starting retry count so that a successful call restores the full budget.
            int tries = retries;
            bool tryAgain = false;

            do
            {
                try
                {

                    // The summary response reports the plan's total file count.
                    backupPlanSummary = mConn.GetBackupPlanSummary(mPlanName);

                    // The retry budget is reset to its full value after a success.
                    retries = tries;
                    tryAgain = false;
                }
                catch (System.Exception ex)
                {
                    if (HttpConnect.IsGeneralError(ex.Message))
                    {
                        if (retries > 0)
                        {
                            ConfigManager.Instance.SetAppServerStatus(ConfigManager.ServerStatus.Busy);
                            DBG.INFO(String.Format("S3HttpFileStore::DoSetPassword - Timed out - Attempting to reconnect server ({0}/{1}).", retries, HttpConnect.DEFAULT_RETRIES));
                            ProcessRequestDelay();


                            // Counts this attempt and loops again. The empty response from the
                            // failed attempt is still parsed below before the loop repeats.
                            retries--;
                            tryAgain = true;
                        }
                        else
                        {
                            tryAgain = false;
                            break;
                        }
                    }
                    else if (HttpConnect.IsRemoteServerNotAvailable(ex.Message))
                    {
                        ConfigManager.Instance.SetAppServerStatus(ConfigManager.ServerStatus.Unavailable);
                        // The loop is left before parsing, so the count stays at its previous
                        // value.
                        break;
                    }
                }

                // Convert.ToInt32 throws on a count that is not numeric.
                ResponseParser serverResponse = new ResponseParser(backupPlanSummary);
                if (serverResponse != null)
                {
                    totalFileCount = Convert.ToInt32(serverResponse.getTotalCount());
                }
            }
            while (tryAgain);


            DBG.INFO(String.Format("S3HttpFileStore::DoGetTotalFilesForPlan - Total Files: {0}.", totalFileCount));


            return totalFileCount;
        }


        private string[] DoEnumAllFiles(string path, int retries)
        {
            // Accumulates paths across pages.
            ArrayList files = new ArrayList();

            // startIdx carries the paging marker from one GetFiles response into the next request.
            string startIdx = string.Empty;
            string lastFile = string.Empty;
            string searchPath = string.Empty;

            int tries = retries;
            // The total from the plan summary decides when paging stops.
            int totalCount = DoGetTotalFilesForPlan(retries);
            int moreCount = 0;
            bool tryAgain = false;
            // Pages until the server-reported file counts add up to the total, or a page fails
            // with no retry pending. For example, a total of 250 served as pages of 100, 100 and
            // 50 stops after the third page. With a total of 0, one page is still fetched.
            do {
                string s = string.Empty;

                try
                {

                    // An empty search path asks for the whole plan.
                    s = mConn.GetFiles(mPlanName, searchPath, startIdx, lastFile);

                    retries = tries;
                    tryAgain = false;
                }
                catch (System.Exception ex)
                {
                    if (HttpConnect.IsGeneralError(ex.Message))
                    {
                        if (retries > 0)
                        {
                            ConfigManager.Instance.SetAppServerStatus(ConfigManager.ServerStatus.Busy);
                            DBG.INFO(String.Format("S3HttpFileStore::DoSetPassword - Timed out - Attempting to reconnect server ({0}/{1}).", retries, HttpConnect.DEFAULT_RETRIES));
                            ProcessRequestDelay();


                            retries--;
                            tryAgain = true;
                        }
                        else
                        {
                            tryAgain = false;
                            break;
                        }
                    }
                    else if (HttpConnect.IsRemoteServerNotAvailable(ex.Message))
                    {
                        ConfigManager.Instance.SetAppServerStatus(ConfigManager.ServerStatus.Unavailable);
                        break;
                    }
                }

                // A failed request leaves s empty, so the parse below sees no files for that
                // round.
                ResponseParser serverResponse = new ResponseParser(s);
                if (serverResponse != null)
                {
                    ConfigManager.Instance.SetAppServerStatus(ConfigManager.ServerStatus.Available);
                    if (serverResponse.isValidStatus())
                    {
                        List<FileList> fileList = serverResponse.GetFileList();

                        foreach (FileList file in fileList)
                        {
                            // Skips demoted copies whose names carry the "@timestamp" suffix.
                            if (!mInstanceName.IsMatch(file.file_full_path))
                            {
                                files.Add(file.file_full_path);
                            }
                        }

                        
                        // The server-reported count includes skipped demoted copies, so it tracks
                        // progress against the plan total rather than against the number of
                        // returned paths.
                        moreCount += Convert.ToInt32(serverResponse.GetFileCount());
                        // The next request continues from the index this page returned.
                        startIdx = serverResponse.GetStartIndex();
                    }
                    else if (!tryAgain)
                    {
                        // An invalid page with no retry pending ends paging with whatever has been
                        // collected so far.
                        break;
                    }
                }

                DBG.INFO(String.Format("S3HttpFileStore::DoEnumAllFiles - Retrieved Files: {0} Total Files: {1}.", moreCount, totalCount));
            } while (moreCount < totalCount || tryAgain);


            // Copies the collected paths into a typed string array.
            return (string[])files.ToArray(typeof(string));
        }

        /// <summary>
        /// Updates the storage of instance metadata 
        /// </summary>
        /// <param name="sfi"></param>
        public void UpdateMetaDataFile(StoreFileInstance sfi)
        {
            // Rewrites metadata for instances flagged as Deleted, allowing the default number of
            // retries.
            DoUpdateMetaDataFile(sfi, HttpConnect.DEFAULT_RETRIES);
        }

        private void DoUpdateMetaDataFile(StoreFileInstance sfi, int retries)
        {
            // Holds the raw delete response, which is parsed right after the request.
            string response = string.Empty;

            // Only deleted instances are processed. For any other instance the method returns
            // without a server call.
            if (sfi.Deleted)
            {
                try
                {
                    // false is passed here, whereas DoDeleteFile passes true.
                    response = mConn.DeleteFile(mPlanName, sfi.StoreLocation, false);
                    ResponseParser deleteOperation = new ResponseParser(response);
                    if (deleteOperation != null)
                    {
                        ConfigManager.Instance.SetAppServerStatus(ConfigManager.ServerStatus.Available);
                        if (deleteOperation.isValidStatus())
                        {
                            string instanceMetadata = string.Empty;
                            using (MemoryStream tmpStream = new MemoryStream())
                            {
                                // Create the file instance metadata
                                XmlTextWriter writer = new XmlTextWriter(tmpStream, System.Text.Encoding.UTF8);

                                try
                                {
                                    writer.Formatting = System.Xml.Formatting.Indented;

                                    writer.WriteStartDocument(true);
                                    writer.WriteComment("This file is automatically generated.");

                                    writer.WriteStartElement("FileInstance");
                                    sfi.ToXml(writer);
                                    writer.WriteEndElement();

                                    writer.WriteEndDocument();
                                    writer.Flush();

                                    tmpStream.Seek(0, System.IO.SeekOrigin.Begin);

                                    //Read all of the characters
                                    using (StreamReader sRead = new StreamReader(tmpStream, System.Text.Encoding.UTF8))
                                    {
                                        instanceMetadata = sRead.ReadToEnd();
                                        sRead.Close();
                                    }

                                }
                                finally
                                {
                                    writer.Close();
                                }
                                tmpStream.Close();
                            }

                            // The metadata is uploaded as UTF-8 bytes, and the server needs their
                            // length and MD5 up front.
                            byte[] mdBytes = System.Text.Encoding.UTF8.GetBytes(instanceMetadata);

                            int mdFileLength = mdBytes.Length;
                            // The Base64 MD5 of the metadata bytes goes both to UpdateFileMetaData
                            // and to the upload.
                            string mdChecksum = Encryptor.MD5ChecksumBase64(mdBytes);

                            // The server replies with the upload URL and ACL for the new metadata.
                            string instanceUploadData = mConn.UpdateFileMetaData(sfi, mPlanName, mdFileLength, mdChecksum);
                            ResponseParser result = new ResponseParser(instanceUploadData);

                            if (result != null)
                            {
                                ConfigManager.Instance.SetAppServerStatus(ConfigManager.ServerStatus.Available);
                                if (result.isValidStatus())
                                {
                                    
                                    // The metadata file is the instance name plus ".dcm"; for
                                    // example "docs\a.txt" gives "docs\a.txt.dcm".
                                    string mdFileName = sfi.Name + ".dcm";

                                    string metadataResponse = mConn.UploadFile(result.getS3MetaUrl(),
                                                                                 result.getXAmzAcl(),
                                                                                 mdBytes,
                                                                                 mdFileName, mdChecksum,
                                                                                 "text/xml", false);

                                    // Success is recognized when the trimmed raw response begins
                                    // with "HTTP/1.1 200 OK". Any other status, for example a 403,
                                    // counts as a failed upload.
                                    if (!metadataResponse.Trim().StartsWith("HTTP/1.1 200 OK"))
                                    {
                                        DBG.ERROR("S3HttpFileStore::DoUpdateMetaDataFile - Error uploading file " + sfi.Name + " : " + metadataResponse.Trim());
                                        // The server is told the upload did not succeed before the
                                        // FileStoreException is raised.
                                        NotifyServerOfSuccessfulUpload(mPlanName, sfi.Name, false, HttpConnect.DEFAULT_RETRIES);
                                        throw new FileStoreException();
                                    }

                                    // A successful PUT still fails the update if the server cannot
                                    // record it.
                                    if (!NotifyServerOfSuccessfulUpload(mPlanName, sfi.Name, true, HttpConnect.DEFAULT_RETRIES))
                                    {

                                        DBG.ERROR("S3HttpFileStore::DoUpdateMetaDataFile - Unable to notify server of successful metadata update " + sfi.Name);
                                        throw new FileStoreException();
                                    }

                                }
                            }
                            else
                            {
                                throw new GalvilixException("failed to find store instance for " + sfi.ToString());
                            }
                        }
                    }
                    else
                    {
                        throw new GalvilixException("failed to find store instance for " + sfi.ToString());
                    }
                }
                catch (System.Exception ex)
                {
                    // Exceptions raised in this block, including the ones thrown above, are
                    // handled here and not rethrown. The caller therefore returns normally
                    // whatever the outcome.
                    if (HttpConnect.IsGeneralError(ex.Message))
                    {
                        if (retries > 0)
                        {
                            ConfigManager.Instance.SetAppServerStatus(ConfigManager.ServerStatus.Busy);
                            DBG.INFO(String.Format("S3HttpFileStore::DoUpdateMetaDataFile - Timed out - Attempting to reconnect server ({0}/{1}).", retries, HttpConnect.DEFAULT_RETRIES));
                            ProcessRequestDelay();

                            DoUpdateMetaDataFile(sfi, retries - 1);

                        }

                    }
                    else if (HttpConnect.IsRemoteServerNotAvailable(ex.Message))
                    {
                        ConfigManager.Instance.SetAppServerStatus(ConfigManager.ServerStatus.Unavailable);
                    }
                }
            }


        }

        /// <summary>
        /// Stores the specified data in the specified location
        /// </summary>
        /// <param name="name"></param>
        /// <param name="data"></param>
        public void StoreMetaData(string name, Stream data)
        {
            // Sends the stream's text to the server as the plan's rules, together with a fresh
            // identifier XML.
            if (IsDisposed)
            {
                throw new System.ObjectDisposedException("S3HttpFileStore disposed");
            }

            lock (mSyncRoot)
            {
                EnsureConnected();

                // The name argument is carried along, but the plan addressed is mPlanName.
                DoStoreMetaData(name, data, HttpConnect.DEFAULT_RETRIES);

            }
        }

        public bool ValidStoreDestination(string instanceID)
        {
            // Accepts any destination without checking it.
            return true;
        }

        /// <summary>
        /// Attempts to delete a directory
        /// </summary>
        public void DeleteDirectory(string dirPath)
        {
            // Deletes every file under the directory on the server. A non-recursive delete is not
            // supported.
            if (IsDisposed)
            {
                throw new System.ObjectDisposedException("S3HttpFileStore disposed");
            }

            string storePath;
            lock (mSyncRoot)
            {
                EnsureConnected();

                // The directory path is passed on unchanged, without the "|" prefix the other path
                // methods add.
                storePath = dirPath;
                DoDeleteDirectory(storePath, true, HttpConnect.DEFAULT_RETRIES);
            }
        }

        /// <summary>
        /// Enumerates the instances of the specified file or directory that are in the store.
        /// </summary>
        public StoreFileInstance[] EnumInstances(string filePath)
        {
            // Returns the stored instances of a file: its timestamped demoted copies first, then
            // the current copy if it has metadata.
            if (IsDisposed)
            {
                throw new System.ObjectDisposedException("S3HttpFileStore disposed");
            }

            StoreFileInstance[] returnValue;
            lock (mSyncRoot)
            {
                EnsureConnected();

                // the online store keeps a file under its client path
                FileInstance fi = new FileInstance(filePath);
                string storePath = fi.Name;

                // Throws ServiceNotRespondingException when the file listing still fails after its
                // retries.
                returnValue = DoEnumInstances(storePath, HttpConnect.DEFAULT_RETRIES);
            }

            return returnValue;

        }

        /// <summary>
        /// Enumerates all the compatible files in the requested directory
        /// </summary>
        /// <param name="dirPath"></param>
        /// <returns></returns>
        public string[] EnumFiles(string dirPath)
        {
            // Converts the directory to a store path and lists it.
            if (IsDisposed)
            {
                throw new System.ObjectDisposedException("S3HttpFileStore disposed");
            }

            string[] returnValue;
            lock (mSyncRoot)
            {
                EnsureConnected();

                // add the store path to the file path
                FileInstance fi = new FileInstance(dirPath);
                // The path gets the "|" prefix form that ConvertClientPathToStorePath produces.
                string storePath = ConvertClientPathToStorePath(fi);

                // DoEnumFiles returns an empty array, so no files are reported here.
                returnValue = DoEnumFiles(storePath);
            }

            return returnValue;
        }



        /// <summary>
        /// Connects to the remote location.  
        /// </summary>
        /// <param name="userToken">Token of the user owning the store</param>
        /// <returns>True if successful, false if not</returns>
        public bool Connect(string userToken)
        {
            // Connects with an empty password, which is also what EnsureConnected does through
            // this overload.
            return Connect(userToken, string.Empty);
        }

        public bool Connect(string userToken, string password)
        {
            // Connected means the server answered the ping. A wrong or missing password does not
            // fail the connection.
            DBG.VERBOSE("In S3HttpFileStore.Connect");

            // When the ping fails, mConnected is set false and nothing else is attempted.
            if (Ping())
            {
                try
                {
                    // Reads the hex-encoded wrapped key from the plan's readme on the server.
                    string encryptedKey = DoGetEncryptedKey();

                    if (encryptedKey != null && encryptedKey.Length > 0)
                    {
                        try
                        {
                            // The password unwraps the plan key. A null result is turned into
                            // PasswordException and then swallowed by the empty catch below.
                            byte[] encKey = Encryptor.DecryptKey(encryptedKey, password);
                            if (encKey == null)
                            {
                                throw new PasswordException("Invalid password");
                            }
                            // Reached only on a successful unwrap. On any failure mEncryptionKey
                            // keeps its earlier value.
                            mEncryptionKey = encKey;
                        }
                        catch (Exception)
                        {
                        }
                    }

                    // Set true even when decryption failed, so EnsureConnected does not try again.
                    // An exception from DoGetEncryptedKey leaves the earlier value in place.
                    mConnected = true;
                }
                finally
                {
                    DBG.VERBOSE("Out S3HttpFileStore.Connect");
                }
            }
            else
            {
                // A failed ping leaves the store disconnected, so the next EnsureConnected tries
                // again.
                mConnected = false;
            }

            return mConnected;
        }

        /// <summary>
        /// Gets the encrypted encryption key from the readme string
        /// </summary>
        /// <returns></returns>
        protected virtual string DoGetEncryptedKey()
        {
            // Returns the readme's EncryptionKey text, or an empty string when the readme has
            // none. Subclasses can override where the key comes from.
            string result = string.Empty;

            // Fetches the readme over the network and keeps it in mReadMeDocument. GetReadMe
            // returns an empty document rather than null.
            mReadMeDocument = GetReadMe(HttpConnect.DEFAULT_RETRIES);
            if (mReadMeDocument == null)
                return result;

            try
            {

                // "descendant::EncryptionKey" finds the first such element anywhere under the
                // document node.
                XmlElement node = (XmlElement)mReadMeDocument.SelectSingleNode("descendant::EncryptionKey");
                if (node != null)
                {
                    // InnerXml holds the hex string that DoInitialize or DoSetPassword wrote.
                    result = node.InnerXml;
                }
                
                return result;
            }
            catch (XmlException)
            {
                DBG.INFO("S3HttpFileStore::DoGetEncryptedKey() - No OwnerToken found in Store ReadMe");
                return string.Empty;
            }

        }

        /// <summary>
        /// Deletes the oldest instance of the specified file
        /// </summary>
        /// <param name="filePath">Client path to file for which to delete previous instance</param>
        /// <param name="minInstances">Will delete if instance count > minInstances</param>
        /// <returns>The deleted instance.</returns>
        public FileInstance DeleteOldestInstance(string filePath, int minInstances)
        {
            // Deletes one stored copy when more than minInstances exist and returns the copy it
            // deleted, or null.
            if (IsDisposed)
            {
                throw new System.ObjectDisposedException("S3HttpFileStore disposed");
            }

            StoreFileInstance deletedInstance = null;
            lock (mSyncRoot)
            {
                EnsureConnected();

                // EnumInstances lists the demoted copies in server order and appends the current
                // copy last.
                StoreFileInstance[] instances = EnumInstances(filePath);
                // For example, with minInstances 2 and three copies, one is deleted. With exactly
                // two copies, nothing happens.
                if (instances.Length > minInstances)
                {
                    // The first entry is the first demoted copy the server listed. The current
                    // copy is chosen only when it is the sole entry.
                    deletedInstance = instances[0];
                    DeleteInstance(deletedInstance);
                }
            }

            return deletedInstance;
        }

        /// <summary>
        /// Gets the identifier file of the plan out of the store if there is one
        /// </summary>
        /// <returns>MemoryStream containing the identifier file.  You are responsible for disposing.</returns>
        public Stream GetIdentifierFile(string name)
        {
            // Returns the identifier data of the named plan as a stream the caller must dispose,
            // or null.
            return DoGetIdentifierFile(name, HttpConnect.DEFAULT_RETRIES);
        }

        private Stream DoGetIdentifierFile(string name, int retries)
        {
            // Stays null when the response is invalid or every attempt fails.
            Stream resultStream = null;
            try
            {   
                byte[] bytes;

                lock (mSyncRoot)
                {
                    // The plan is chosen by the name argument, not by mPlanName.
                    string backupPlanDetails = mConn.GetBackupPlanSummary(name);

                    ResponseParser parser = new ResponseParser(backupPlanDetails);
                    if (parser != null)
                    {
                        ConfigManager.Instance.SetAppServerStatus(ConfigManager.ServerStatus.Available);
                        if (parser.isValidStatus())
                        {
                            // The parser's GetPlanJim text is wrapped as UTF-8 bytes in a
                            // MemoryStream.
                            bytes = System.Text.Encoding.GetEncoding("UTF-8").GetBytes(parser.GetPlanJim());
                            resultStream = new MemoryStream(bytes);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                DBG.ERROR(ex.ToString());
                // Any stream made in this attempt is closed so a failed attempt returns null
                // unless the retry succeeds.
                if (resultStream != null)
                {
                    resultStream.Close();
                    resultStream = null;
                }

                if (HttpConnect.IsGeneralError(ex.Message))
                {
                    if (retries > 0)
                    {
                        ConfigManager.Instance.SetAppServerStatus(ConfigManager.ServerStatus.Busy);
                        DBG.INFO(String.Format("S3HttpFileStore::DoGetIdentifierFile - Timed out - Attempting to reconnect server ({0}/{1}).", retries, HttpConnect.DEFAULT_RETRIES));
                        ProcessRequestDelay();


                        // The lock sits inside the try, so it is already released before the delay
                        // and retry.
                        resultStream = DoGetIdentifierFile(name, retries - 1);
                    }

                }
                else if (HttpConnect.IsRemoteServerNotAvailable(ex.Message))
                {
                    ConfigManager.Instance.SetAppServerStatus(ConfigManager.ServerStatus.Unavailable);
                }
            }

            return resultStream;
        }

        /// <summary>
        /// Initializes the job -- sets up the encryption key properly
        /// </summary>
        /// <param name="password">Password to use if this is an encrypted store</param>
        /// <param name="userToken">Token which is associated with the user owning the store</param>
        /// <param name="createDCM">True if you want to create a store using EvriMex manifest (deprecated feature)</param>
        public void InitJob(string userToken, string password, string existingEncryptionKey, bool createDCM)
        {
            // The owner token is stored before the lock and kept even when no password is given.
            mOwnerToken = userToken;

            lock (mSyncRoot)
            {
                byte[] key, cryptoKey;
                byte[] enckeyCryptoKey;
                byte[] salt;
                Version storeVersion;

                key = null;
                cryptoKey = null;
                enckeyCryptoKey = null;

                // A null or empty password leaves mEncryptionKey untouched, so the job stays
                // unencrypted unless a key already exists.
                if (password != null && password.Length > 0)
                {
                    // get the store version
                    storeVersion = GetStoreVersion();
                    // GetStoreVersion yields new Version(), whose Major is 0, so this branch runs
                    // and a fresh plan key is generated from the password and the current time.
                    if (storeVersion >= mStoreVersion || storeVersion.Major == 0)
                    {
                        // version 2.0.0 on encryption
                        Galvilix.Utility.Encryptor.GetEncryptionKeyAndSalt(password + DateTime.UtcNow.ToFileTime(), out key, out salt);
                        DBG.INFO("S3HttpFileStore::InitJob() - v2 backup plan, generated encryption key");
                    }
                    else
                    {
                        // For older plans, the supplied existing key text becomes the plan key, as
                        // ASCII bytes.
                        key = System.Text.Encoding.ASCII.GetBytes(existingEncryptionKey);
                        DBG.INFO("S3HttpFileStore::InitJob() - Reactivating a v1 backup plan, used provided encryption key");
                    }

                    // A second derivation from the password alone gives the key that wraps the
                    // plan key; its salt is not kept.
                    Encryptor.GetEncryptionKeyAndSalt(password, out cryptoKey, out salt);
                    enckeyCryptoKey = Encryptor.EncryptBytes(key, cryptoKey);
                    // The wrapped key is kept here so DoInitialize can hex-encode it into the
                    // readme.
                    mEncryptionKey = enckeyCryptoKey;
                }
            }
        }

        public void CreateDirectory(string dirPath)
        {
            // Converts the path to store form and hands it to EnsurePathExists. That method has an
            // empty body, so no server request is made.
            if (IsDisposed)
            {
                throw new System.ObjectDisposedException("S3HttpFileStore disposed");
            }

            lock (mSyncRoot)
            {
                EnsureConnected();

                FileInstance fi = new FileInstance(dirPath);
                string path = ConvertClientPathToStorePath(fi);
                // Runs under the lock after connecting, with the "|" prefixed path.
                EnsurePathExists(path);
            }
        }


        /// <summary>
        /// Gets the amount of room being used on the device
        /// </summary>
        /// <returns></returns>
        public ulong GetUsedSpace()
        {
            // Returns the used storage from the account information, or 0 when the plan is
            // unlimited or the response cannot be read.
            return DoGetUsedSpace(HttpConnect.DEFAULT_RETRIES);
        }

        public ulong DoGetUsedSpace(int retries)
        {
            // Despite its name, this variable holds the used amount in this method.
            ulong totalAvailable = 0;

            string result = string.Empty;

            try
            {
                result = mConn.GetAccountInformation();
            }
            catch (System.Exception ex)
            {
                if (HttpConnect.IsGeneralError(ex.Message))
                {
                    if (retries > 0)
                    {
                        ConfigManager.Instance.SetAppServerStatus(ConfigManager.ServerStatus.Busy);
                        DBG.INFO(String.Format("S3HttpFileStore::DoSetPassword - Timed out - Attempting to reconnect server ({0}/{1}).", retries, HttpConnect.DEFAULT_RETRIES));
                        ProcessRequestDelay();


                        totalAvailable = DoGetUsedSpace(retries - 1);
                    }
                }
                else if (HttpConnect.IsRemoteServerNotAvailable(ex.Message))
                {
                    ConfigManager.Instance.SetAppServerStatus(ConfigManager.ServerStatus.Unavailable);
                }
            }

            ResponseParser parser = new ResponseParser(result);
            if (parser != null)
            {
                ConfigManager.Instance.SetAppServerStatus(ConfigManager.ServerStatus.Available);
                if (parser.isValidStatus())
                {
                    
                    string available = parser.getAvaliableStorage();
                    string totalUsed = parser.getMaxStorage();
                    // An unlimited account reports 0 used.
                    if (available.Equals("Unlimit"))
                    {
                        totalAvailable = 0;
                    }
                    else
                    {
                        // The maximum is scaled by 1024 × 1024 before the available amount is
                        // subtracted. For example, a maximum of "2" and an available amount of
                        // "1048576" give 2097152 − 1048576 = 1048576.
                        UInt64 totalStorage = Convert.ToUInt64(totalUsed) * 1024 * 1024;
                        UInt64 availableStorage = Convert.ToUInt64(available);
                        totalAvailable = totalStorage - availableStorage;

                    }
                }
            }

            return totalAvailable;
        
        }

        /// <summary>
        /// Restore a file instance from the store
        /// </summary>
        /// <param name="fInstance">The file instance to restore</param>
        /// <param name="restoreFilePath">The file path to the file where the files should be restored</param>
        /// <param name="encryptionKeys">The encryption keys to try for this file</param>
        /// <returns>The Result Code.  Success if everything worked, otherwise some other return code.</returns>
        public ResultCode Restore(string filePath, FileInstance fInstance, string restoreFilePath, ArrayList encryptionKeys)
        {
            // Restores one stored instance to restoreFilePath without losing the existing file if
            // the restore fails. The existing file is backed up to a temp copy, the download goes
            // to a second temp file, and that file is moved into place. The finally block undoes
            // everything unless Result reached Success.
            DBG.VERBOSE("S3HttpFileStore::Restore() - Start Function");

            // The thread's UI culture is switched to the branded language so the resource strings
            // used in error messages come out localized.
            System.Threading.Thread.CurrentThread.CurrentUICulture = new CultureInfo(Branding.Instance.Language, false);

            ResultCode Result = ResultCode.GeneralError;
            string message = "";
            string tempOriginalfile = String.Empty;
            string tempRestoreFile = String.Empty;
            System.IO.FileAttributes originalFileAttributes = FileAttributes.Normal;


            try
            {
                DBG.VERBOSE("S3HttpFileStore::Restore() - Check if enough space to restore");
                // Free space is checked on the root of the target path before any download starts.
                MDriveInfo driveInfo = new MDriveInfo(Path.GetPathRoot(restoreFilePath));
                if (driveInfo != null)
                {
                    long driveSpace = (long)driveInfo.FreeSpace;
                    // For example, a 5 GB instance against 2 GB free throws OutOfSpaceException
                    // right away.
                    if (fInstance.Length > driveSpace)
                    {
                        DBG.ERROR(String.Format("### S3HttpFileStore::Restore() - file length ({0}) > drive space ({1})", fInstance.Length, driveSpace));
                        throw new OutOfSpaceException();
                    }
                }

                // An existing target is copied aside first so it can be put back if the restore
                // fails.
                if (File.Exists(restoreFilePath))
                {
                    DBG.VERBOSE("S3HttpFileStore::Restore() - File Exists");

                    try
                    {
                        // copy existing restore file to temporary location. we should do this even if 
                        // restore fails, in order to restore the original file. Then we'll need to copy the temporary
                        // back to destination if restore fails, and then delete the temporary
                        tempOriginalfile = FileUtilities.GetTempFile();
                        File.Copy(restoreFilePath, tempOriginalfile, true);
                    }
                    catch (Exception exp)
                    {
                        // A failed backup copy is reported as a RestoreException with the
                        // localized text and the underlying message.
                        message = resourcesFormStrings.GetString("CannotWriteToDest.Text");
                        throw new RestoreException(message + " - " + exp.Message);
                    }

                    // get the original file attributes.  We'll need to restore them in case of "failed restore" situation.
                    originalFileAttributes = File.GetAttributes(tempOriginalfile);
                    // The copy is set to Normal so later moves and deletes of it are not blocked
                    // by read-only or hidden flags.
                    File.SetAttributes(tempOriginalfile, FileAttributes.Normal);
                }


                // The download goes to a temp file so a partial or failed restore never overwrites
                // the target directly.
                tempRestoreFile = FileUtilities.GetTempFile();

                // RestoreAFile also applies the stored timestamps and attributes to the temp file.
                bool success = RestoreAFile(fInstance, tempRestoreFile, encryptionKeys);

                if (success == true)
                {
                    DBG.VERBOSE("S3HttpFileStore::Restore() - Restore file success");

                    // restore original file attributes before moving it to destination path
                    FileAttributes backedUpfileAttributes = File.GetAttributes(tempRestoreFile);

                    // Attributes are cleared so the move is not blocked by a read-only flag. The
                    // values captured just above are put back after the move.
                    File.SetAttributes(tempRestoreFile, FileAttributes.Normal);

                    Galvilix.Utility.IOPermissions.MoveFile(tempRestoreFile, restoreFilePath);
                    if (File.Exists(restoreFilePath))
                    {
                        // Reapplies the attributes that RestoreAFile set from the stored metadata.
                        File.SetAttributes(restoreFilePath, backedUpfileAttributes);

                        //cleanup unused original file
                        if (File.Exists(tempOriginalfile))
                        {
                            File.Delete(tempOriginalfile);
                        }

                        // Success is recorded only after the target is confirmed to exist. The
                        // finally block relies on this to decide whether to undo.
                        Result = ResultCode.Success;
                    }
                    else
                    {
                        message = resourcesFormStrings.GetString("RestoreFailed.Text");
                        throw new RestoreException(message + ": " + filePath);
                    }
                }
                else
                {
                    DBG.VERBOSE("S3HttpFileStore::Restore() - Restore file fail");
                    message = resourcesFormStrings.GetString("RestoreFailed.Text");
                    throw new RestoreException(message + ": " + filePath);
                }
            }
            catch (ProviderException e)
            {
                message = e.Message;
                // Both handlers rethrow the exception unchanged; cleanup still happens in the
                // finally block.
                throw;
            }
            catch (System.Exception ex)
            {
                message = ex.Message;
                throw;
            }
            finally
            {
                // Any exceptions aren't going to be handled by the manager anyway, so
                // the cleanup is done here

                try
                {

                    // Any result other than Success triggers the undo: the partial target is
                    // deleted and the original copy is moved back with its original attributes.
                    if (Result != ResultCode.Success)
                    {
                        DBG.VERBOSE("S3HttpFileStore::Restore() - Failed Restore");
                        // Something went wrong, so "undo" if possible.  Delete
                        // restored file and replace with original.
                        if (File.Exists(restoreFilePath))
                        {
                            DBG.VERBOSE("S3HttpFileStore::Restore() - Delete the failed restore file");
                            File.SetAttributes(restoreFilePath, FileAttributes.Normal);
                            File.Delete(restoreFilePath);
                        }

                        // The original is put back only if the backup copy was made, that is, only
                        // when a file existed before the restore.
                        if (File.Exists(tempOriginalfile))
                        {
                            DBG.VERBOSE("S3HttpFileStore::Restore() - Move temp file to original location");
                            Galvilix.Utility.IOPermissions.MoveFile(tempOriginalfile, restoreFilePath);
                            File.SetAttributes(restoreFilePath, originalFileAttributes);
                        }
                    }

                    // After a success the temp file has already been moved, so this only cleans up
                    // after a failure.
                    if (File.Exists(tempRestoreFile))
                    {
                        DBG.VERBOSE("S3HttpFileStore::Restore() - Delete the temp restore file");
                        File.SetAttributes(tempRestoreFile, FileAttributes.Normal);
                        File.Delete(tempRestoreFile);
                    }
                }
                catch (System.Exception ex)
                {
                    // Cleanup errors are logged and not thrown, so the exception from the try
                    // block is the one the caller sees.
                    DBG.ERROR("S3HttpFileStore::Restore() - finally try-catch block - " + ex.ToString());
                }
                DBG.VERBOSE("S3HttpFileStore::Restore() - Restore file completed");
            }

            return Result;
        }

        /// <summary>
        /// Restores the file instance from the store
        /// </summary>
        /// <param name="inst">Instance to retrieve</param>
        /// <param name="restoreFilePath">Where to put the restored file</param>
        /// <param name="encryptionKeys">Array of encryption keys to try us on it</param>
        /// <returns></returns>
        private bool RestoreAFile(FileInstance inst, string restoreFilePath, ArrayList encryptionKeys)
        {
            // Downloads one instance to a local path, allowing the default number of retries.
            return DoRestoreAFile(inst, restoreFilePath, encryptionKeys, HttpConnect.DEFAULT_RETRIES);
        }

        private bool DoRestoreAFile(FileInstance inst, string restoreFilePath, ArrayList encryptionKeys, int retries)
        {
            // Stays false unless the download, plus decryption for encrypted instances, succeeds.
            bool result = false;

            // The stored instance is looked up first. Not finding it throws GalvilixException
            // before any download.
            StoreFileInstance sourceInstance = GetInstanceInfo(inst);
            if (sourceInstance == null)
                throw new GalvilixException("failed to find store instance for " + inst.ToString());

            // Encrypted instances are downloaded to a temp file and decrypted into
            // restoreFilePath. Cleartext instances are downloaded straight to it.
            if (sourceInstance.Encrypted)
            {
                bool decryptedSuccess = false;
                
                // Each call gets its own temp file, which the finally block below releases,
                // including before a retry.
                string tempFileDownloadPath = FileUtilities.GetTempFile();

                try
                {
                    try
                    {
                        string metadataFileName = sourceInstance.MetaDataLocation;
                        // The metadata location minus ".dcm" names the file entry. For example,
                        // "docs\a.txt.dcm" becomes "docs\a.txt". Replace removes every ".dcm" in
                        // the string, not just the last one.
                        if (metadataFileName.EndsWith(".dcm"))
                        {
                            metadataFileName = metadataFileName.Replace(".dcm", string.Empty);
                        }

                        // The metadata response supplies the download URL for the stored content.
                        string metadataResponse = mConn.GetFileMetadata(mPlanName, metadataFileName);
                        ResponseParser metadataResult = new ResponseParser(metadataResponse);
                        if (metadataResult != null && metadataResult.isValidStatus())
                        {
                            ConfigManager.Instance.SetAppServerStatus(ConfigManager.ServerStatus.Available);

                            // The download goes to the temp file with the store location and
                            // length passed along.
                            result = mConn.DownloadFile(metadataResult.getS3FileUrl(), tempFileDownloadPath, sourceInstance.StoreLocation, sourceInstance.Length);
                        }
                        else
                        {
                            if (metadataResult != null)
                            {
                                ConfigManager.Instance.SetAppServerStatus(ConfigManager.ServerStatus.Available);
                            }

                            throw new GalvilixException("failed to find store instance for " + inst.ToString());
                        }

                        string encryptionKey = string.Empty;
                        // Keys are tried in list order and the first one that decrypts stops the
                        // loop. An empty list leads straight to the CryptographicException below.
                        foreach (string eKey in encryptionKeys)
                        {
                            // A null or empty entry stands for the store's own key, read as ASCII
                            // text from mEncryptionKey.
                            if (eKey == null || eKey == string.Empty)
                            {
                                encryptionKey = GetEncryptionKey();
                            }
                            else
                            {
                                encryptionKey = eKey;
                            }

                            // An empty key aborts with ConfigurationException, which the outer
                            // catch turns into a false result.
                            if (encryptionKey.Length == 0)
                                throw new ConfigurationException("No encryption key!");

                            // We can't know if the decryption worked, so we just ignore incorrect decryptions...
                            try
                            {
                                FileUtilities.Decrypt(tempFileDownloadPath, restoreFilePath, encryptionKey);
                                decryptedSuccess = true;
                                break;
                            }
                            catch (CryptographicException)
                            {
                                // try the old encryption key format
                                try
                                {
                                    // After a key fails, the product key text is tried, or the
                                    // fixed fallback literal from the constructors when there is
                                    // no product key. Content encrypted under that key still
                                    // restores.
                                    string productKey = ConfigManager.Instance.ProductKey;
                                    if (productKey.Length == 0)
                                    {
                                        DBG.VERBOSE("S3HttpFileStore::RestoreAFile() - No Product Key.  Using generic encryption key");
                                        productKey = "DUMMYAA000-0000-1111-2222-3333-4444";
                                    }

                                    FileUtilities.Decrypt(tempFileDownloadPath, restoreFilePath, productKey);
                                    decryptedSuccess = true;
                                    break;
                                }
                                catch (CryptographicException)
                                {
                                    
                                }
                            }
                        }

                        // Raised when no key worked. It is caught just below and turns into a
                        // false result.
                        if (!decryptedSuccess)
                            throw new CryptographicException();
                    }
                    catch (System.Exception ex)
                    {
                        // Any failure resets the result. Only general errors lead to another
                        // attempt.
                        result = false;
                        if (HttpConnect.IsGeneralError(ex.Message))
                        {
                            if (retries > 0)
                            {
                                ConfigManager.Instance.SetAppServerStatus(ConfigManager.ServerStatus.Busy);
                                DBG.INFO(String.Format("S3HttpFileStore::DoSetPassword - Timed out - Attempting to reconnect server ({0}/{1}).", retries, HttpConnect.DEFAULT_RETRIES));
                                ProcessRequestDelay();

                                result = DoRestoreAFile(inst, restoreFilePath, encryptionKeys, retries - 1);
                            }
                        }
                        else if (HttpConnect.IsRemoteServerNotAvailable(ex.Message))
                        {
                            ConfigManager.Instance.SetAppServerStatus(ConfigManager.ServerStatus.Unavailable);
                        }
                    }
                }
                finally
                {
                    // The temp download is released whether decryption succeeded, failed or was
                    // retried.
                    FileUtilities.ReleaseTempFile(tempFileDownloadPath);
                }

            }
            else
            {
                try
                {


                    // Cleartext instances are looked up by their store location, not by their
                    // metadata location.
                    string metadataResponse = mConn.GetFileMetadata(mPlanName, sourceInstance.StoreLocation);
                    ResponseParser metadataResult = new ResponseParser(metadataResponse);
                    if (metadataResult != null && metadataResult.isValidStatus())
                    {
                        ConfigManager.Instance.SetAppServerStatus(ConfigManager.ServerStatus.Available);

                        // The content is downloaded straight to the target path with its store
                        // location and length.
                        result = mConn.DownloadFile(metadataResult.getS3FileUrl(), restoreFilePath, sourceInstance.StoreLocation, sourceInstance.Length );
                    }
                    else
                    {
                        if (metadataResult != null)
                        {
                            ConfigManager.Instance.SetAppServerStatus(ConfigManager.ServerStatus.Available);
                        }

                        throw new GalvilixException("failed to find store instance for " + inst.ToString());
                    }

                }
                catch (System.Exception ex)
                {
                    if (HttpConnect.IsGeneralError(ex.Message))
                    {
                        if (retries > 0)
                        {
                            ConfigManager.Instance.SetAppServerStatus(ConfigManager.ServerStatus.Busy);
                            DBG.INFO(String.Format("S3HttpFileStore::DoSetPassword - Timed out - Attempting to reconnect server ({0}/{1}).", retries, HttpConnect.DEFAULT_RETRIES));
                            ProcessRequestDelay();

                            result = DoRestoreAFile(inst, restoreFilePath, encryptionKeys, retries - 1);
                        }
                    }
                    else if (HttpConnect.IsRemoteServerNotAvailable(ex.Message))
                    {
                        ConfigManager.Instance.SetAppServerStatus(ConfigManager.ServerStatus.Unavailable);
                    }
                }
            }
            
            try
            {
                // File.SetCreationTime and SetLastWriteTime take local times, so the stored UTC
                // values are converted first. A failure, such as a missing file after a failed
                // download, is only logged.
                File.SetCreationTime(restoreFilePath, sourceInstance.CreationTimeUtc.ToLocalTime());
                File.SetLastWriteTime(restoreFilePath, sourceInstance.LastWriteTimeUtc.ToLocalTime());

            }
            catch (Exception ex)
            {
                DBG.VERBOSE("RewritableFilesStore2::RestoreAFile() - Error setting restored file's created/last modified time: " + ex.ToString());
            }

            try
            {
                // Attributes from the metadata, such as ReadOnly, are applied best effort;
                // failures are logged.
                File.SetAttributes(restoreFilePath, sourceInstance.Attributes);
            }
            catch (Exception ex)
            {
                DBG.VERBOSE("S3HttpFileStore::RestoreAFile() - Error setting restored file's attributes: " + ex.ToString());
            }

            return result;
        }

        /// <summary>
        /// Gets an instance to restore
        /// </summary>
        /// <param name="instance"></param>
        /// <param name="outputStream"></param>
        public void GetInstance(FileInstance instance, Stream outputStream)
        {
            // Checks disposal, takes the lock and connects before delegating. DoGetInstance has an
            // empty body, so nothing is written to the stream.
            if (IsDisposed)
            {
                throw new System.ObjectDisposedException("S3HttpFileStore disposed");
            }

            lock (mSyncRoot)
            {
                EnsureConnected();

                // The output stream is left untouched by this call.
                DoGetInstance(instance, outputStream);
            }
        }

        /// <summary>
        /// Gets an instance to restore
        /// </summary>
        /// <param name="instance"></param>
        /// <param name="destFile"></param>
        public void GetInstance(FileInstance instance, string destFile)
        {
            // Creates or truncates destFile and grants FullControl on it before delegating. The
            // file is left empty because nothing is written to the stream.
            if (IsDisposed)
            {
                throw new System.ObjectDisposedException("S3HttpFileStore disposed");
            }

            lock (mSyncRoot)
            {
                // The using block closes the file even if delegation throws.
                using (Stream outputStream = File.Create(destFile))
                {
                    // Permissions are set before the write delegation runs.
                    IOPermissions.SetFilePermissions(destFile, FileSystemRights.FullControl);
                    GetInstance(instance, outputStream);
                }
            }
        }

        /// <summary>
        /// Gets the metadata that was stored for the specified plan
        /// </summary>
        /// <param name="name">Name of the plan</param>
        /// <returns>The data that was written there</returns> 
        public Stream GetMetaData(string name)
        {
            // Returns the named plan's rules text as a UTF-8 stream, the counterpart of
            // StoreMetaData. The caller disposes the stream.
            return DoGetMetaData(name, HttpConnect.DEFAULT_RETRIES);
        }

        private Stream DoGetMetaData(string name, int retries)
        {
            // Stays null when the response is invalid or every attempt fails.
            Stream resultStream = null;
            try
            {
                string backupPlanResponse;
                byte[] bytes;
                lock (mSyncRoot)
                {
                    backupPlanResponse = mConn.GetBackupPlanSummary(name);

                    ResponseParser parser = new ResponseParser(backupPlanResponse);
                    if (parser != null)
                    {
                        ConfigManager.Instance.SetAppServerStatus(ConfigManager.ServerStatus.Available);
                        if (parser.isValidStatus())
                        {
                            // The rules text from the summary becomes the stream's content.
                            bytes = System.Text.Encoding.GetEncoding("UTF-8").GetBytes(parser.getPlanRules());
                            resultStream = new MemoryStream(bytes);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                DBG.ERROR("S3HttpFileStore::DoGetMetaData - " + ex.ToString());
                if (resultStream != null)
                {
                    resultStream.Close();
                    resultStream = null;
                }

                if (HttpConnect.IsGeneralError(ex.Message))
                {
                    if (retries > 0)
                    {
                        ConfigManager.Instance.SetAppServerStatus(ConfigManager.ServerStatus.Busy);
                        DBG.INFO(String.Format("S3HttpFileStore::DoSetPassword - Timed out - Attempting to reconnect server ({0}/{1}).", retries, HttpConnect.DEFAULT_RETRIES));
                        ProcessRequestDelay();


                        resultStream = DoGetMetaData(name, retries - 1);
                    }

                }
                else if (HttpConnect.IsRemoteServerNotAvailable(ex.Message))
                {
                    ConfigManager.Instance.SetAppServerStatus(ConfigManager.ServerStatus.Unavailable);
                }
            }

            return resultStream;
        }

        /// <summary>
        /// Gets the name of the file opened by office, or null if none is open
        /// </summary>
        /// <returns>Filename of last open office file</returns>
        public string GetDefaultOLFile()
        {
            // Returns null; this store does not track such a file.
            return null;
        }

        /// <summary>
        /// Moves a directory around in the store
        /// </summary>
        /// <param name="sourceDir"></param>
        /// <param name="destDir"></param>
        public void MoveDirectory(string sourceDir, string destDir)
        {
            // Moves every file under sourceDir to destDir on the server and rewrites each file's
            // metadata for its new location.
            if (IsDisposed)
            {
                throw new System.ObjectDisposedException("S3HttpFileStore disposed");
            }

            string src, dest;

            src = sourceDir;

            dest = destDir;

            lock (mSyncRoot)
            {
                EnsureConnected();

                // The directory paths are passed on unchanged, without the "|" prefix.
                DoMoveDirectory(src, dest, HttpConnect.DEFAULT_RETRIES);
            }
        }


        /// <summary>
        /// Gets the StoreFileInstance for a given instance of a file
        /// </summary>
        /// <param name="pathToInstanceFile">Store path to the indexed StoreFileInstance</param>
        /// <returns></returns>
        public StoreFileInstance GetFileInstance(string pathToInstanceFile)
        {
            // Returns null in this store.
            return null;
        }

        public StoreFileInstance GetInstanceInfo(FileInstance fi)
        { 
            // Returns null when no connection can be made; otherwise looks up the match under the
            // lock.
            lock (mSyncRoot)
            {

                bool connected = EnsureConnected();

                // Not being connected is reported as "no instance" rather than as an exception.
                if(!connected)
                    return null;

                return DoGetInstanceInfo(fi);
            }
        }

        public StoreFileInstance DoGetInstanceInfo(FileInstance fi)
        {
            // Stays null if nothing matches; the first match wins.
            StoreFileInstance sfiResult = null;

            StoreFileInstance[] sfiArray = DoEnumInstances(fi.Name, HttpConnect.DEFAULT_RETRIES);

            foreach (StoreFileInstance sfi in sfiArray)
            {
                if (sfi == null)
                {
                    DBG.WARNING("*** S3HttpFileStore::DoGetInstanceInfo() - Ignoring invalid metadata for " + fi.Name);
                    continue;
                }

                // if the checksum is empty... just look for the matching instance ID 
                if (string.IsNullOrEmpty(fi.Checksum))
                {
                    // An instance without a checksum is matched by instance ID alone.
                    if (sfi.InstanceID == fi.InstanceID)
                    {
                        sfiResult = sfi;
                        break;
                    }

                    continue;
                }

                // Otherwise checksum and length must both match. string.Compare is case-sensitive
                // here.
                if (string.Compare(sfi.Checksum, fi.Checksum) == 0 &&
                    sfi.Length == fi.Length)
                {
                    // Times are compared as "u" strings, which have whole-second precision. For
                    // example, two write times 300 ms apart within the same second still match.
                    if (sfi.CreationTimeUtc.ToString("u") == fi.CreationTimeUtc.ToString("u"))
                    {
                        if (sfi.LastWriteTimeUtc.ToString("u") == fi.LastWriteTimeUtc.ToString("u"))
                        {
                            sfiResult = sfi;
                            break;
                        }
                    }
                }
            }

            return sfiResult;
        }

        public bool IsV1Job()
        {
            // Returns false in this store.
            return false;
        }

        public StoreFileInstance GetLatestInstanceInfo(FileInstance fi)
        {
            // Starts at DateTime.MinValue, so an instance is picked only if its write time is
            // later than that.
            StoreFileInstance sfiResult = null;
            DateTime latestLastWriteTimeUtc = DateTime.MinValue;

            if (IsDisposed)
            {
                throw new System.ObjectDisposedException("S3HttpFileStore disposed");
            }

            lock (mSyncRoot)
            {
                EnsureConnected();

                StoreFileInstance[] sfiArray = DoEnumInstances(fi.Name, HttpConnect.DEFAULT_RETRIES);

                foreach (StoreFileInstance sfi in sfiArray)
                {
                    // A strict comparison means ties keep the first instance listed. An empty
                    // listing returns null.
                    if (sfi.LastWriteTimeUtc > latestLastWriteTimeUtc)
                    {
                        latestLastWriteTimeUtc = sfi.LastWriteTimeUtc;
                        sfiResult = sfi;
                    }
                }
            }
            return sfiResult;
        }

        public bool IsPasswordValid(string password)
        {
            // Stays null for unencrypted plans, which clears mEncryptionKey below.
            byte[] key = null;
            // Are we encrypting our job?
            string encryptedKey = DoGetEncryptedKey();
            // A plan whose readme has no wrapped key accepts any password.
            if (encryptedKey != null && encryptedKey.Length > 0)
            {
                // Restore just to test if the password is incorrect.
                try
                {
                    // A null key or a CryptographicException returns false and leaves
                    // mEncryptionKey unchanged. Other exceptions reach the caller.
                    key = Encryptor.DecryptKey(encryptedKey, password);
                    if (key == null)
                        return false;
                }
                catch (CryptographicException)
                {
                    return false;
                }
            }
            // Stores the unwrapped key, or null for an unencrypted plan, so IsEncrypted reflects
            // this plan afterwards.
            mEncryptionKey = key;
            return true;
        }

        public bool IsEncrypted()
        {
            // Encryption is judged by whether mEncryptionKey holds any bytes, wrapped or not.
            if (mEncryptionKey == null)
            {
                return false;
            }

            return true;
        }

        public bool IsV1JobEncrypted(string jobName)
        {
            return false;
        }

        public string GetEncryptionKey()
        {
            // Returns an empty string when no key is set. DoRestoreAFile treats that as a
            // configuration error.
            if (mEncryptionKey == null)
            {
                return string.Empty;
            }

            // Bytes are turned into text with ASCII, which maps any byte above 0x7F to '?'.
            return Encoding.ASCII.GetString(mEncryptionKey);
        }

        public string GetEncryptionKey(string password)
        {
            //Check if this job is already encrypted
            string encryptedKey = DoGetEncryptedKey();
            // Nothing is decrypted for a plan without a wrapped key, so the current mEncryptionKey
            // is returned.
            if (encryptedKey != null && encryptedKey != string.Empty)
            {
                try
                {
                    // Every exception is swallowed and the previous key kept. A null result from
                    // DecryptKey clears the key, which then comes back as an empty string.
                    mEncryptionKey = Encryptor.DecryptKey(encryptedKey, password);
                }
                catch
                {
                }
            }

            // An empty string signals that no key is available.
            if (mEncryptionKey == null)
            {
                return string.Empty;
            }

            return Encoding.ASCII.GetString(mEncryptionKey);
        }

        /// <summary>
        /// Dispose of this object.  If you override and add functionality, be sure to call
        /// base version.
        /// </summary>
        public void Dispose()
        {
            // Marks the store disposed so public members throw ObjectDisposedException.
            Dispose(true);
            // Stops the finalizer from running again for an object that is already disposed.
            System.GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Do the actual disposal.  If you override and add functionality, be sure to call
        /// base version.  This version may or may not be called from the finalizer.
        /// </summary>
        /// <param name="disposing">True when called from Dispose, false when called from the finalizer.</param>
        protected virtual void Dispose(bool disposing)
        {
            // The guarded block is empty, so disposal only sets the flag; mConn is left as it is.
            if (!IsDisposed)
            {

            }

            // Public members check this flag and throw once it is set.
            IsDisposed = true;
        }

        /// <summary>
        /// Properly format the store.  Don't clobber existing stuff (Manifest)
        /// </summary>
        public void Initialize(bool createBackupPlanOnline)
        {
            // Creates the plan on the server, or reactivates an existing one, allowing the default
            // number of retries.
            DoInitialize(createBackupPlanOnline, HttpConnect.DEFAULT_RETRIES);
        }

        private void DoInitialize(bool createBackupPlanOnline, int retries)
        {
            // Holds the raw server reply that is parsed after the create request.
            string backupPlanResponse = string.Empty;

            if (createBackupPlanOnline)
            {
                try
                {
                    string encryptedEncryptionKey = string.Empty;
                    // The readme carries mEncryptionKey hex-encoded; an empty key means an
                    // unencrypted plan.
                    if (mEncryptionKey != null && mEncryptionKey.Length > 0)
                    {
                        encryptedEncryptionKey = HexToByteArray.HexEncoding.ToString(mEncryptionKey);
                    }
                    // Sends the client email, plan name, instance ID, secure flag, rules XML,
                    // identifier XML, readme XML and a fixed provider type name. Building the
                    // readme also saves the key into the instance settings.
                    backupPlanResponse = mConn.CreateBackupPlan(ConfigManager.Instance.ClientEmail, mPlanName, mInstanceID, mSecure, GetRules(mInstanceID), CreateIdentifierFileString(mInstanceID),
                        GetReadMeString(encryptedEncryptionKey, mInstanceID), "Gartelix.Server.Providers.BackupOnline");


                }
                catch (System.Exception ex)
                {
                    if (HttpConnect.IsGeneralError(ex.Message))
                    {
                        if (retries > 0)
                        {
                            ConfigManager.Instance.SetAppServerStatus(ConfigManager.ServerStatus.Busy);
                            DBG.INFO(String.Format("S3HttpFileStore::Initialize - Timed out - Attempting to reconnect server ({0}/{1}).", retries, HttpConnect.DEFAULT_RETRIES));
                            ProcessRequestDelay();


                            DoInitialize(createBackupPlanOnline, retries - 1);
                        }
                        else
                        {
                            // With retries exhausted, the general error becomes
                            // ServiceNotRespondingException.
                            throw new ServiceNotRespondingException(string.Empty, ex);
                        }
                    }
                    else if (HttpConnect.IsRemoteServerNotAvailable(ex.Message))
                    {
                        ConfigManager.Instance.SetAppServerStatus(ConfigManager.ServerStatus.Unavailable);
                        // An unavailable server aborts initialization with
                        // ServiceNotRespondingException.
                        throw new ServiceNotRespondingException(string.Empty, ex);
                    }
                }

                ResponseParser result = new ResponseParser(backupPlanResponse);
                if (result != null)
                {
                    ConfigManager.Instance.SetAppServerStatus(ConfigManager.ServerStatus.Available);
                    // Only an invalid status is turned into an exception; a valid reply returns
                    // normally.
                    if (!result.isValidStatus())
                    {
                        // Code "312" maps to DuplicateBackupNameException. Any other failing code
                        // ends in ServiceNotRespondingException.
                        if (result.getCode().Equals("312"))
                        {
                            throw new DuplicateBackupNameException();
                        }
                        else if (result.getCode().Equals("312"))
                        {
                            throw new IllegalBackupNameException();
                        }

                        // The fallback for any failing response code.
                        throw new ServiceNotRespondingException();
                    }
                }
            }
            else
            {
                try
                {
                    string encryptedEncryptionKey = string.Empty;
                    if (mEncryptionKey != null && mEncryptionKey.Length > 0)
                    {
                        encryptedEncryptionKey = HexToByteArray.HexEncoding.ToString(mEncryptionKey);
                    }
                    // The reactivation reply is not inspected, so only exceptions signal failure
                    // here.
                    backupPlanResponse = mConn.ReactivateBackupPlan(mPlanName);

                }
                catch (System.Exception ex)
                {
                    if (HttpConnect.IsGeneralError(ex.Message))
                    {
                        if (retries > 0)
                        {
                            ConfigManager.Instance.SetAppServerStatus(ConfigManager.ServerStatus.Busy);
                            DBG.INFO(String.Format("S3HttpFileStore::Initialize - Timed out - Attempting to reconnect server ({0}/{1}).", retries, HttpConnect.DEFAULT_RETRIES));
                            ProcessRequestDelay();


                            DoInitialize(createBackupPlanOnline, retries - 1);
                        }
                        else
                        {
                            throw new ServiceNotRespondingException(string.Empty, ex);
                        }
                    }
                    else if (HttpConnect.IsRemoteServerNotAvailable(ex.Message))
                    {
                        ConfigManager.Instance.SetAppServerStatus(ConfigManager.ServerStatus.Unavailable);
                        throw new ServiceNotRespondingException(string.Empty, ex);
                    }
                }
            }
        }
        /// <summary>
        /// Files we cannot back up are the 'deleted' info sets.
        /// </summary>
        /// <param name="fi"></param>
        /// <returns></returns>
        public bool CheckValidFile(FileInstance fi)
        {
        	// Accepts every file.
        	return true;
        }

        /// <summary>
        /// Cleanup DCMs
        /// </summary>
        /// <param name="fName"></param>
        /// <returns></returns>
        public bool CheckDCM(string fName)
        {
            return true;

        }

        #region Local Methods
        /// <summary>
        /// Ensures that the file store is connected to the server
        /// </summary>
        /// <returns>True if connected, false if it cannot connect.</returns>
        private bool EnsureConnected()
        {
            // Connects on first use with the hashed product key and an empty password. After that,
            // the cached flag answers.
            if (!mConnected)
                return Connect(mUserToken);

            return mConnected;
        }

        private Version GetStoreVersion()
        {
            // Returns new Version(), version 0.0, whose Major is 0.
            try
            {
                return new Version();
            }
            catch (System.Net.WebException ex)
            {
                throw new ServiceNotRespondingException(string.Empty, ex);
            }
        }

        private void DoStoreMetaData(string name, Stream data, int retries)
        {
            // The stream's text is kept so a retry can resend it after the original stream has
            // been read and closed.
            string tmpString = string.Empty;
            try
            {
                // Disposing the reader also closes the caller's stream.
                using (StreamReader r = new StreamReader(data, System.Text.Encoding.UTF8))
                {
                    tmpString = r.ReadToEnd();
                    r.Close();
                }

                // Sends the text as the plan's rules, together with a fresh identifier XML. The
                // readme argument is null.
                mConn.ModifyBackupPlan(ConfigManager.Instance.ClientEmail, mPlanName, mInstanceID, mSecure, tmpString, CreateIdentifierFileString(mInstanceID), null);
            }
            catch (System.Exception ex)
            {
                if (HttpConnect.IsGeneralError(ex.Message))
                {
                    if (retries > 0)
                    {
                        ConfigManager.Instance.SetAppServerStatus(ConfigManager.ServerStatus.Busy);
                        DBG.INFO(String.Format("S3HttpFileStore::DoStoreMetaData - Timed out - Attempting to reconnect server ({0}/{1}).", retries, HttpConnect.DEFAULT_RETRIES));
                        ProcessRequestDelay();


                        // The original stream is already consumed, so the retry gets a new
                        // MemoryStream built from the same text.
                        DoStoreMetaData(name, new MemoryStream(System.Text.Encoding.UTF8.GetBytes(tmpString)), retries - 1);
                    }
                    else
                    {
                        // With retries exhausted, a general error becomes
                        // ServiceNotRespondingException.
                        throw new ServiceNotRespondingException(string.Empty, ex);
                    }
                }
                else if (HttpConnect.IsRemoteServerNotAvailable(ex.Message))
                {
                    ConfigManager.Instance.SetAppServerStatus(ConfigManager.ServerStatus.Unavailable);
                    throw new ServiceNotRespondingException(string.Empty, ex);
                }
            }
        }

        /// <summary>
        /// For example, with mStoreVersion 1.0, a store at 1.5 or 0.9 is compatible and one at 2.0
        /// is not.
        /// </summary>
        private bool IsStoreVersionCompatible(Version storeVersion)
        {
            // Two stores of differing major version are incompatible.
            // This will happen if the factory for a file store class is attempting 
            // to instantiate a store that is just not compatible.

            // This check enables development and testing versions to be backwards compatible
            return (storeVersion.Major == 0 || mStoreVersion.Major == storeVersion.Major);
        }

        private StoreFileInstance StoreCleartextOutlookInstance(string sourceFile, FileInstance instance, bool previousBackupExists)
        {
            // Stores content read from a shadow copy of sourceFile, in cleartext under the
            // instance name.
            try
            {
                string storeLocation = instance.Name;
                string metaDataLocation = storeLocation + ".dcm";

                Stream shadowFileStream = null;

                try
                {
                    // The shadow-copy manager's GetShadowFileStream supplies a readable stream
                    // even for a file held open elsewhere.
                    shadowFileStream = CyviZoManager.Instance.GetShadowFileStream(sourceFile);
                }
                catch(Exception ex)
                {
                    DBG.ERROR("### S3HttpFileStore::StoreCleartextOutlookInstance() - Could not make shadow copy of " + sourceFile + " " + ex.ToString());
                    // A failed shadow copy is logged and the exception is thrown again.
                    throw ex; 
                }

                DBG.VERBOSE("S3HttpFileStore::StoreCleartextOutlookInstance() - storing file " + storeLocation + ", dcm file = " + metaDataLocation);
                // The content path is the instance name and the metadata path is the name plus
                // ".dcm". The content is not marked Encrypted.
                StoreFileInstance finalInstance = StoreFileInstance(shadowFileStream, instance, previousBackupExists, false, storeLocation, metaDataLocation);
                return finalInstance;
            }
            catch
            {
                throw;
            }
        }

        private StoreFileInstance StoreCleartextInstance(Stream sourceStream, FileInstance instance, bool previousBackupExists)
        {
            try
            {
                // Cleartext content lives at the instance name itself.
                string storeLocation = instance.Name;
                string metaDataLocation = storeLocation + ".dcm";

                DBG.VERBOSE("S3HttpFileStore::StoreCleartextInstance() - storing file " + storeLocation + ", dcm file = " + metaDataLocation);
                // The metadata sits next to the content, for example "docs\a.txt" and
                // "docs\a.txt.dcm".
                StoreFileInstance finalInstance = StoreFileInstance(sourceStream, instance, previousBackupExists, false, storeLocation, metaDataLocation);
                return finalInstance;
            }
            catch
            {
                throw;
            }
        }

        private StoreFileInstance StoreEncryptedInstance(Stream sourceStream, FileInstance instance, bool previousBackupExists)
        {
            try
            {
                // The content path combines the instance's directory with a path made from its
                // checksum.
                string storeLocation = GetStorePathForChecksum(Path.GetDirectoryName(instance.Name), instance.Checksum);
                // Metadata stays at the instance name plus ".dcm", so lookups by name still find
                // it.
                string metaDataLocation = instance.Name + ".dcm";

                DBG.VERBOSE("S3HttpFileStore::StoreEncryptedInstance() - storing file " + storeLocation + ", dcm file = " + metaDataLocation);
                StoreFileInstance finalInstance = StoreFileInstance(sourceStream, instance, previousBackupExists, true, storeLocation, metaDataLocation);


                return finalInstance;
            }
            catch
            {
                throw;
            }
        }

        private StoreFileInstance StoreFileInstance(Stream sourceStream, FileInstance instance, bool previousBackupExists, bool encrypted, string storeFileName, string metadataFileName)
        {
            // Uploads one instance unless an identical copy is already stored. If the stored copy
            // differs, it is demoted to a timestamped name first. Then metadata and content are
            // uploaded and the server is notified.
            try
            {
                StoreFileInstance sfi = null;                

                // Earlier metadata is fetched only when the caller says a previous backup exists.
                if (previousBackupExists)
                {
                    sfi = GetFileInstanceMetadata(instance.Name, HttpConnect.DEFAULT_RETRIES);
                }

                StoreFileInstance sfiResult = null;

                // An identical stored copy needs the same length, checksum and write time to the
                // second. For example, a copy whose write time differs by one minute is uploaded
                // again and the old one demoted.
                if (sfi != null && sfi.Length == instance.Length &&
                    sfi.Checksum == instance.Checksum)
                {
                    // Returning the stored instance skips any upload.
                    if (sfi.LastWriteTimeUtc.ToString("u") == instance.LastWriteTimeUtc.ToString("u"))
                    {
                        return sfi;
                    }
                }

                // The new record starts as a copy of the caller's instance, then gets the storage
                // details set below.
                sfiResult = new StoreFileInstance(instance);
                // Restore uses this flag to decide whether to decrypt after download.
                sfiResult.Encrypted = encrypted;
                sfiResult.StoreLocation = storeFileName;
                sfiResult.MetaDataLocation = metadataFileName;

                string instanceMetadata = string.Empty;
                using (MemoryStream tmpStream = new MemoryStream())
                {
                    // Create the file instance metadata
                    using (XmlTextWriter writer = new XmlTextWriter(tmpStream, System.Text.Encoding.UTF8))
                    {
                        writer.Formatting = System.Xml.Formatting.Indented;

                        writer.WriteStartDocument(true);
                        writer.WriteComment("This file is automatically generated.");

                        writer.WriteStartElement("FileInstance");
                        sfiResult.ToXml(writer);
                        writer.WriteEndElement();

                        writer.WriteEndDocument();
                        writer.Flush();
                        tmpStream.Seek(0, System.IO.SeekOrigin.Begin);

                        //Read all of the characters
                        using (StreamReader sRead = new StreamReader(tmpStream, System.Text.Encoding.UTF8))
                        {
                            instanceMetadata = sRead.ReadToEnd();
                            sRead.Close();
                        }
                    }
                    tmpStream.Close();
                }

                // The current stored copy is moved aside to its timestamped name before the new
                // copy takes its place.
                if (sfi != null)
                {
                    DemoteInstance(sfi, HttpConnect.DEFAULT_RETRIES);
                    
                }

                // Uploads metadata first, then content. Any rejected step throws, so reaching the
                // next line means the content upload returned a response.
                string response = UploadMetadataAndFile(instanceMetadata, instance, sfiResult, sourceStream, HttpConnect.DEFAULT_RETRIES);
                // The content upload must also answer "HTTP/1.1 200 OK"; otherwise the server is
                // told of the failure.
                if (!response.Trim().StartsWith("HTTP/1.1 200 OK"))
                {
                    DBG.ERROR("S3HttpFileStore::StoreCleartextInstance() - Error uploading file " + instance.Name + " : " + response.Trim());
                    NotifyServerOfSuccessfulUpload(mPlanName, instance.Name, false, HttpConnect.DEFAULT_RETRIES);
                    throw new FileStoreException();
                }
                // The upload is only complete once the server has recorded it.
                if (!NotifyServerOfSuccessfulUpload(mPlanName, instance.Name, true, HttpConnect.DEFAULT_RETRIES))
                {

                    DBG.ERROR("### S3HttpFileStore::StoreCleartextInstance() - Unable to notify server of successful upload " + instance.Name);
                    throw new FileStoreException();
                }

                StoreFileInstance resultSfi = sfiResult;

                return resultSfi;
            }
            catch (System.Exception ex)
            {
                DBG.ERROR("### S3HttpFileStore:: StoreCleartextInstance() - " + ex.ToString());
                DBG.ERROR("\tStore file Name: " + storeFileName);
                DBG.ERROR("\tMetadata file Name: " + metadataFileName);

                // A WebException is wrapped as ServiceNotRespondingException; other exceptions are
                // thrown unchanged after logging.
                if (ex is System.Net.WebException)
                    throw new ServiceNotRespondingException(string.Empty, ex);

                throw;
            }
        }

        

        /// <summary>
        /// Reports an upload outcome to the server and returns true when it accepts the report.
        /// </summary>
        private bool NotifyServerOfSuccessfulUpload(string planName,string fileName, bool successful, int retries)
        {
            bool result = false;

            try
            {
                // The plan sent is mPlanName. The planName argument is only carried into retries.
                string response = mConn.NotifySuccessfulUpload(mPlanName, fileName, successful);

                ResponseParser parser = new ResponseParser(response);
                // An invalid status returns false and logs the server's message.
                if (parser != null && parser.isValidStatus())
                {
                    result = true;
                }
                else
                {
                    DBG.VERBOSE("S3HttpFileStore::NotifyServerOfSuccessfulUpload() - " + parser.getMessage());
                }
            }
            catch (System.Exception ex)
            {
                DBG.ERROR("### S3HttpFileStore::NotifyServerOfSuccessfulUpload() - " + fileName + " :  retries = " + retries + ", " + ex.ToString());
                // Any exception is retried, with no delay and no status update, until the count
                // reaches 0.
                if (retries > 0)
                {
                    result = NotifyServerOfSuccessfulUpload(planName, fileName, successful, retries - 1);
                }
            }

            return result;
        }

        /// <summary>
        /// Upload sequence for a content source given as a StoreFileInstance. It requests storage
        /// URLs from the server, PUTs the metadata, then PUTs the content, and returns the content
        /// upload's raw response.
        /// </summary>
        private string UploadMetadataAndFile(string instanceMetadata, FileInstance instance, StoreFileInstance sfi, int retries)
        {
            string response = string.Empty;

            UTF8Encoding encoding = new UTF8Encoding();
            byte[] mdBytes = encoding.GetBytes(instanceMetadata);

            // The Base64 MD5 of the metadata bytes is sent both when creating the record and with
            // the upload.
            string mdChecksum = Encryptor.MD5ChecksumBase64(mdBytes);

            string seedPassword = ConfigManager.Instance.UserName + mPlanName + instance.Name;

            // In this overload the checksum is computed over the instance name string, not over
            // the content.
            string fileNameChecksum = Encryptor.MD5ChecksumBase64(instance.Name);
            
            string instanceUploadData = string.Empty;
            int tries = retries;
            bool tryAgain = false;

            // Each request has its own retry loop. On success, retries is reset so the next step
            // gets the full count.
            do
            {
                try
                {
                    instanceUploadData = mConn.CreateFileMetaData(sfi, mPlanName, fileNameChecksum, mdBytes.Length, mdChecksum);

                    tryAgain = false;
                    // The budget is restored after a success.
                    retries = tries;
                }
                catch (System.Exception ex)
                {
                    if (HttpConnect.IsGeneralError(ex.Message))
                    {
                        if (retries > 0)
                        {
                            ConfigManager.Instance.SetAppServerStatus(ConfigManager.ServerStatus.Busy);
                            DBG.INFO(String.Format("S3HttpFileStore::UploadMetadataAndFile - Timed out - Attempting to reconnect server ({0}/{1}).", retries, HttpConnect.DEFAULT_RETRIES));
                            ProcessRequestDelay();


                            retries--;
                            tryAgain = true;
                        }
                        else
                        {
                            tryAgain = false;
                        }
                    }
                    else if (HttpConnect.IsRemoteServerNotAvailable(ex.Message))
                    {
                        ConfigManager.Instance.SetAppServerStatus(ConfigManager.ServerStatus.Unavailable);
                        tryAgain = false;
                    }
                }
            }
            while (tryAgain);

            // Anything but a valid status, including an empty text after failed requests, goes to
            // the error mapping below.
            ResponseParser result = new ResponseParser(instanceUploadData);
            if (result != null && result.isValidStatus())
            {
                ConfigManager.Instance.SetAppServerStatus(ConfigManager.ServerStatus.Available);

                // The metadata is uploaded under the instance name plus ".dcm".
                string mdFileName = instance.Name + ".dcm";

                string metadataResponse = string.Empty;

                tryAgain = false;
                // The metadata upload gets a fresh retry budget.
                retries = tries;

                do
                {
                    try
                    {
                        metadataResponse = mConn.UploadFile(result.getS3MetaUrl(),
                                                        result.getXAmzAcl(),
                                                        mdBytes,
                                                        mdFileName, mdChecksum,
                                                        "text/xml", false);

                        tryAgain = false;
                        retries = tries;
                    }
                    catch (Exception ex)
                    {
                        if (HttpConnect.IsGeneralError(ex.Message))
                        {
                            if (retries > 0)
                            {
                                ConfigManager.Instance.SetAppServerStatus(ConfigManager.ServerStatus.Busy);
                                DBG.INFO(String.Format("S3HttpFileStore::UploadMetadataAndFile - Timed out - Attempting to reconnect server ({0}/{1}).", retries, HttpConnect.DEFAULT_RETRIES));
                                ProcessRequestDelay();

                                retries--;
                                tryAgain = true;
                            }
                            else
                            {
                                tryAgain = false;
                            }
                        }
                        else if (HttpConnect.IsRemoteServerNotAvailable(ex.Message))
                        {
                            ConfigManager.Instance.SetAppServerStatus(ConfigManager.ServerStatus.Unavailable);
                            tryAgain = false;
                        }
                    }
                }
                while (tryAgain);

                // An empty response after exhausted retries also fails this check.
                if (!metadataResponse.Trim().StartsWith("HTTP/1.1 200 OK"))
                {
                    DBG.ERROR("S3HttpFileStore::UpdateMetadataAndFile - Error uploading file " + instance.Name + " : " + response.Trim());
                    throw new FileStoreException();
                }

                // The content upload's response is returned for the caller to check.
                response = mConn.UploadFile(result.getS3FileUrl(),
                                             result.getXAmzAcl(),
                                             sfi,
                                             instance.Name,
                                             fileNameChecksum,
                                             true);
            }
            else
            {
                // Some sort of response from the Server was invalid
                if (result != null)
                {
                    ConfigManager.Instance.SetAppServerStatus(ConfigManager.ServerStatus.Available);
                    // Failing codes map as follows: "202" gives LoginException, "301" and "401"
                    // give FileStoreException, and "2003" gives OutOfSpaceException.
                    if (result.getCode().Equals("202"))
                    {
                        throw new LoginException();
                    }
                    else if (result.getCode().Equals("301"))
                    {
                        throw new FileStoreException();
                    }
                    else if (result.getCode().Equals("401"))
                    {
                        throw new FileStoreException();
                    }
                    else if (result.getCode().Equals("2003"))
                    {
                        // An account out of storage surfaces as OutOfSpaceException.
                        throw new OutOfSpaceException();
                    }
                }
                DBG.ERROR("S3HttpFileStore::StoreCleartextInstance - Error uploading file metadata " + instance.Name + " : " + response.Trim());
                // Unmapped codes, and responses that did not parse, end in FileStoreException.
                throw new FileStoreException();
            }

            return response;
        }

        /// <summary>
        /// Stream variant of the same sequence. StoreFileInstance uses it to upload the content
        /// stream.
        /// </summary>
        private string UploadMetadataAndFile(string instanceMetadata, FileInstance instance, StoreFileInstance sfi, Stream fileStream, int retries)
        {
            string response = string.Empty;

            UTF8Encoding encoding = new UTF8Encoding();
            byte[] mdBytes = encoding.GetBytes(instanceMetadata);

            string mdChecksum = Encryptor.MD5ChecksumBase64(mdBytes);

            // Despite its name, this variable holds the MD5 of the content stream.
            string fileNameChecksum = Encryptor.MD5ChecksumBase64(fileStream);

            string instanceUploadData = string.Empty;

            bool tryAgain = false;
            int tries = retries;

            do {
            try
            {
                instanceUploadData = mConn.CreateFileMetaData(sfi, mPlanName, fileNameChecksum, mdBytes.Length, mdChecksum);

                tryAgain = false;
                retries = tries;
            }
            catch (System.Exception ex)
            {
                if (HttpConnect.IsGeneralError(ex.Message))
                {
                    if (retries > 0)
                    {
                        ConfigManager.Instance.SetAppServerStatus(ConfigManager.ServerStatus.Busy);
                        DBG.INFO(String.Format("S3HttpFileStore::UploadMetadataAndFile - Timed out - Attempting to reconnect server ({0}/{1}).", retries, HttpConnect.DEFAULT_RETRIES));
                        ProcessRequestDelay();


                        retries--;
                        tryAgain = true;
                    }
                    else
                    {
                        tryAgain = false;
                    }
                }
                else if (HttpConnect.IsRemoteServerNotAvailable(ex.Message))
                {
                    ConfigManager.Instance.SetAppServerStatus(ConfigManager.ServerStatus.Unavailable);
                    tryAgain = false;
                }
            }
            } while (tryAgain);

            // A valid status is required before any upload begins.
            ResponseParser result = new ResponseParser(instanceUploadData);
            if (result != null && result.isValidStatus())
            {
                ConfigManager.Instance.SetAppServerStatus(ConfigManager.ServerStatus.Available);

                string mdFileName = instance.Name + ".dcm";

                string metadataResponse = string.Empty;
                tryAgain = false;
                retries = tries;

                do {
                try
                {
                    metadataResponse = mConn.UploadFile(result.getS3MetaUrl(),
                                                    result.getXAmzAcl(),
                                                    mdBytes,
                                                    mdFileName, mdChecksum,
                                                    "text/xml", false);

                    tryAgain = false;
                    retries = tries;
                }
                catch (System.Exception ex)
                {
                    if (HttpConnect.IsGeneralError(ex.Message))
                    {
                        if (retries > 0)
                        {
                            ConfigManager.Instance.SetAppServerStatus(ConfigManager.ServerStatus.Busy);
                            DBG.INFO(String.Format("S3HttpFileStore::UploadMetadataAndFile - Timed out - Attempting to reconnect server ({0}/{1}).", retries, HttpConnect.DEFAULT_RETRIES));
                            ProcessRequestDelay();


                            retries--;
                            tryAgain = true;
                        }
                        else
                        {
                            tryAgain = false;
                        }
                    }
                    else if (HttpConnect.IsRemoteServerNotAvailable(ex.Message))
                    {
                        ConfigManager.Instance.SetAppServerStatus(ConfigManager.ServerStatus.Unavailable);
                        tryAgain = false;

                        
                    }
                }
                } while (tryAgain);

                // The metadata must answer 200 before the content is sent.
                if (!metadataResponse.Trim().StartsWith("HTTP/1.1 200 OK"))
                {
                    DBG.ERROR("S3HttpFileStore::UpdateMetadataAndFile - Error uploading file " + instance.Name + " : " + response.Trim());
                    throw new FileStoreException();
                }

                // The content type is derived from the instance name by
                // HttpConnect.GetContentType.
                response = mConn.UploadFile(result.getS3FileUrl(),
                                             result.getXAmzAcl(),
                                             fileStream,
                                             instance.Name,
                                             fileNameChecksum,
                                             HttpConnect.GetContentType(instance.Name),
                                             true);
            }
            else
            {
                // Some sort of response from the Server was invalid
                if (result != null)
                {
                    ConfigManager.Instance.SetAppServerStatus(ConfigManager.ServerStatus.Available);
                    // Same code mapping as the other overload.
                    if (result.getCode().Equals("202"))
                    {
                        throw new LoginException();
                    }
                    else if (result.getCode().Equals("301"))
                    {
                        throw new FileStoreException();
                    }
                    else if (result.getCode().Equals("401"))
                    {
                        throw new FileStoreException();
                    }
                    else if (result.getCode().Equals("2003"))
                    {
                        throw new OutOfSpaceException();
                    }
                }
                DBG.ERROR("S3HttpFileStore::StoreCleartextInstance - Error uploading file metadata " + instance.Name + " : " + response.Trim());
                throw new FileStoreException();
            }

            return response;
        }



        /// <summary>
        /// Loads the stored metadata for a file path into a StoreFileInstance. Returns null when
        /// the server has none or the download fails.
        /// </summary>
        private StoreFileInstance GetFileInstanceMetadata(string instanceFilePath, int retries)
        {
            StoreFileInstance sfi = null;

            string metadataResponse = string.Empty;

            try
            {
                // The metadata response supplies the URL of the ".dcm" file.
                metadataResponse = mConn.GetFileMetadata(mPlanName, instanceFilePath);
            }
            catch (System.Exception ex)
            {
                if (HttpConnect.IsGeneralError(ex.Message))
                {
                    if (retries > 0)
                    {
                        ConfigManager.Instance.SetAppServerStatus(ConfigManager.ServerStatus.Busy);
                        DBG.INFO(String.Format("S3HttpFileStore::GetFileInstanceMetadata() - Timed out - Attempting to reconnect server ({0}/{1}).", retries, HttpConnect.DEFAULT_RETRIES));
                        ProcessRequestDelay();


                        sfi = GetFileInstanceMetadata(instanceFilePath, retries - 1);
                    }

                }
                else if (HttpConnect.IsRemoteServerNotAvailable(ex.Message))
                {
                    ConfigManager.Instance.SetAppServerStatus(ConfigManager.ServerStatus.Unavailable);
                }
            }

            // An empty response after failed requests parses as invalid, and null is returned.
            ResponseParser result = new ResponseParser(metadataResponse);
            if (result != null)
            {

                ConfigManager.Instance.SetAppServerStatus(ConfigManager.ServerStatus.Available);
                if (result.isValidStatus())
                {
                    // The ".dcm" file is downloaded to a temp file and read back into memory.
                    string localPath = Path.GetTempFileName();

                    // For example, "docs\a.txt" has its metadata at "docs\a.txt.dcm".
                    string instanceMetadata = instanceFilePath + ".dcm";
                    bool successfulDownload = false;

                    try
                    {
                        // A length of 0 is passed for this download.
                        successfulDownload = mConn.DownloadFile(result.getS3MetaUrl(), localPath, instanceMetadata, 0);
                    }
                    catch (System.Exception ex)
                    {
                        // Unlike the other handlers, any download exception is retried while
                        // retries remain. The unavailable check runs only once retries are used
                        // up.
                        if (retries > 0)
                        {
                            ConfigManager.Instance.SetAppServerStatus(ConfigManager.ServerStatus.Busy);
                            DBG.INFO(String.Format("S3HttpFileStore::GetFileInstanceMetadata() - Timed out - Attempting to reconnect server ({0}/{1}).", retries, HttpConnect.DEFAULT_RETRIES));
                            ProcessRequestDelay();


                            sfi = GetFileInstanceMetadata(instanceFilePath, retries - 1);
                        }
                        else if (HttpConnect.IsRemoteServerNotAvailable(ex.Message))
                        {
                            ConfigManager.Instance.SetAppServerStatus(ConfigManager.ServerStatus.Unavailable);
                        }
                    }

                    // Parsing happens only after a successful download.
                    if (successfulDownload)
                    {
                        using (MemoryStream fStream = new MemoryStream())
                        {
                            DBG.VERBOSE("S3HttpFileStore::GetFileInstanceMetadata() - DCM file exists, trying to read " + instanceFilePath);

                            ReadStreamForFile(localPath, fStream);

                            // ReadStreamForFile leaves the position at the end, so it is rewound
                            // before parsing.
                            fStream.Seek(0, System.IO.SeekOrigin.Begin);


                            // The instance is built from the downloaded XML, and its metadata
                            // location is set explicitly.
                            sfi = new StoreFileInstance(fStream);
                            sfi.MetaDataLocation = instanceMetadata;

                        }
                    }

                    // The temp file is released even when the download failed.
                    if (!String.IsNullOrEmpty(localPath))
                    {
                        FileUtilities.ReleaseTempFile(localPath);
                    }
                }
            }

            return sfi;
        }

        /// <summary>
        /// Copies a local file into outputStream, leaving outputStream positioned at its end.
        /// </summary>
        private void ReadStreamForFile(string sourceFile, Stream outputStream)
        {
            // Copies in 2048-byte chunks until Read returns 0.
            byte[] buffer = new byte[2048];
            int count = 0;

            using (FileStream downloadedStream = LongPathFile.OpenRead(sourceFile))
            {

                while (true)
                {
                    // Read may return fewer bytes than asked, so only bytesRead bytes are written.
                    int bytesRead = downloadedStream.Read(buffer, 0, buffer.Length);
                    if (bytesRead == 0)
                        break;

                    count += bytesRead;

                    outputStream.Write(buffer, 0, bytesRead);
                }

                downloadedStream.Close();
            }
        }

        /// <summary>
        /// Generates a store path based on the checksum
        /// </summary>
        /// <returns></returns>
        private string GetStorePathForChecksum(string directory, string checksum)
        {
            // Builds the checksum-derived part of the path with mDirSplitCount.
            string hash = FileChecksum.ToPathString(checksum,mDirSplitCount);
            // Backslashes become forward slashes in the checksum part only.
            hash = hash.Replace('\\', '/');
            // Path.Combine joins with a backslash, so the result can mix separators, for example
            // "docs\x/y". An empty directory returns the checksum part alone.
            hash = AppendPath(directory, hash);
            return hash;
        }

        /// <summary>
        /// Takes in a client path and converts it to a store path
        /// </summary>
        /// <param name="fi"></param>
        /// <returns></returns>
        public string ConvertClientPathToStorePath(FileInstance fi)
        {
            // With an empty StoreBase, "C:\docs\a.txt" becomes "|C:\docs\a.txt".
            return string.Format("{0}|{1}", StoreBase, fi.Name);
        }

        /// <summary>
        /// Takes in a store path and converts it to a client path
        /// </summary>
        /// <param name="storePath"></param>
        /// <returns></returns>
        public string ConvertStorePathToClientPath(string storePath)
        {
            // Keeps everything after the first "|". A path with no "|" gives IndexOf −1, so the
            // whole string comes back.
            return storePath.Substring(storePath.IndexOf('|') + 1);
        }

        /// <summary>
        /// Appends a file name to the end of a path.
        /// </summary>
        /// <param name="path1"></param>
        /// <param name="path2"></param>
        /// <returns></returns>
        private string AppendPath(string path1, string path2)
        {
            // Combines using the platform separator, and returns path2 alone if it is rooted.
            return Path.Combine(path1, path2);
        }

        /// <summary>
        /// DoPing, the parameterless DoGetAvailableSpace and DoGetUsedSpace, EnsurePathExists,
        /// FileExists and DirectoryExists return fixed values or do nothing. Ping and the
        /// retry-count overloads are the ones that ask the server.
        /// </summary>
        private bool DoPing()
        {
            try
            {

                return true;

            }
            catch (System.Net.WebException)
            {
                return false;
            }
        }

        private ulong DoGetAvailableSpace()
        {
            // The store could be on the network causing the status to be anything.


            return ulong.MaxValue;

        }

        private ulong DoGetUsedSpace()
        {

            // The store could be on the network causing the status to be anything or maybe even no space left.


            return 0;
        }

        private void EnsurePathExists(string directory)
        {
            // create all directories necessary to make explicit directory path valid
        }

        /// <summary>
        /// Collects metadata for every file under sourceDir, page by page, then handles each file
        /// in turn. It renames the file on the server, rewrites its metadata for the new location
        /// and reports each metadata upload to the server.
        /// </summary>
        private void DoMoveDirectory(string sourceDir, string destDir, int retries)
        {
            // Searches with a wildcard; for example, "src" becomes "src\*".
            string srcName = System.IO.Path.Combine(sourceDir, "*");

            string startIdx = string.Empty;
            string lastFile = string.Empty;

            ArrayList metadata = new ArrayList();
            int tries = retries;
            bool tryAgain = false;
            bool tryNext = false;

            do
            {
                string s = string.Empty;

                do
                {
                    try
                    {
                        // The paging marker goes in as lastFile, and startIdx stays empty.
                        s = mConn.GetFiles(mPlanName, srcName, lastFile, startIdx);

                        tryAgain = false;
                        retries = tries;
                    }
                    catch (System.Exception ex)
                    {
                        if (HttpConnect.IsGeneralError(ex.Message))
                        {
                            if (retries > 0)
                            {
                                ConfigManager.Instance.SetAppServerStatus(ConfigManager.ServerStatus.Busy);
                                DBG.INFO(String.Format("S3HttpFileStore::DoMoveDirectory - Timed out - Attempting to reconnect server ({0}/{1}).", retries, HttpConnect.DEFAULT_RETRIES));
                                ProcessRequestDelay();


                                retries--;
                                tryAgain = true;
                            }
                            else
                            {
                                tryAgain = false;
                                // With retries exhausted, the listing failure becomes
                                // FileStoreException.
                                throw new FileStoreException();
                            }
                        }
                        else if (HttpConnect.IsRemoteServerNotAvailable(ex.Message))
                        {
                            ConfigManager.Instance.SetAppServerStatus(ConfigManager.ServerStatus.Unavailable);
                            tryAgain = false;
                            throw new FileStoreException();
                        }
                    }
                }
                while (tryAgain);

                ResponseParser serverResponse = new ResponseParser(s);
                if (serverResponse != null)
                {
                    ConfigManager.Instance.SetAppServerStatus(ConfigManager.ServerStatus.Available);
                    if (serverResponse.isValidStatus())
                    {
                        List<FileList> fileList = serverResponse.GetFileList();

                        foreach (FileList file in fileList)
                        {
                            // Files without readable metadata are skipped and are not moved.
                            StoreFileInstance sfi = GetFileInstanceMetadata(file.file_full_path, HttpConnect.DEFAULT_RETRIES);
                            if (sfi == null)
                            {
                                DBG.WARNING("*** S3HttpFileStore::DoMoveDirectory() - Ignoring invalid metadata for " + file.file_full_path);
                                continue;
                            }
                            metadata.Add(sfi);
                        }

                        // Paging goes on while the server returns a new start index. For example,
                        // "" then "100" continues, but "100" then "100" stops.
                        if (lastFile != serverResponse.GetStartIndex())
                        {
                            lastFile = serverResponse.GetStartIndex();
                            tryNext = true;
                        }
                        else
                        {
                            // A repeated or invalid index ends the listing.
                            lastFile = string.Empty;
                            tryNext = false;
                        }
                    }
                    else
                    {
                        lastFile = string.Empty;
                        tryNext = false;
                    }
                }
            }
            while ((lastFile != string.Empty) && tryNext != false);

            // Renaming starts only after the full listing is collected.
            foreach (StoreFileInstance sfi in metadata)
            {

                string dstName = System.IO.Path.Combine(destDir, System.IO.Path.GetFileName(sfi.Name));
                // The file keeps its name under the new directory. If the rename fails, the file's
                // metadata is left as it was.
                if (Rename(sfi.Name, dstName, HttpConnect.DEFAULT_RETRIES))
                {
                    // The content location is moved alongside the file, keeping its own file name.
                    sfi.StoreLocation = System.IO.Path.Combine(destDir, System.IO.Path.GetFileName(sfi.StoreLocation));

                    sfi.Name = dstName;
                    // The metadata path follows the new name; for example, "dst\a.txt" gives
                    // "dst\a.txt.dcm".
                    string instanceMetadata = System.IO.Path.Combine(destDir, System.IO.Path.GetFileName(sfi.Name) + ".dcm");


                    string instanceData = string.Empty;
                    using (MemoryStream tmpStream = new MemoryStream())
                    {
                        // Create the file instance metadata
                        using (XmlTextWriter writer = new System.Xml.XmlTextWriter(tmpStream, System.Text.Encoding.UTF8))
                        {
                            writer.Formatting = System.Xml.Formatting.Indented;

                            writer.WriteStartDocument(true);
                            writer.WriteComment("This file is automatically generated.");

                            writer.WriteStartElement("FileInstance");
                            sfi.ToXml(writer);
                            writer.WriteEndElement();

                            writer.WriteEndDocument();
                            writer.Flush();
                            tmpStream.Seek(0, System.IO.SeekOrigin.Begin);

                            //Read all of the characters
                            using (StreamReader sRead = new StreamReader(tmpStream, System.Text.Encoding.UTF8))
                            {
                                instanceData = sRead.ReadToEnd();
                                sRead.Close();
                            }
                        }
                        tmpStream.Close();
                    }

                    byte[] mdBytes = System.Text.Encoding.UTF8.GetBytes(instanceData);

                    int mdLength = mdBytes.Length;
                    // The checksum is computed over the UTF-8 bytes that are uploaded.
                    string mdChecksum = Encryptor.MD5ChecksumBase64(mdBytes);

                    // STEP #1 - Get new URLs for Metadata and File
                    string response = string.Empty;
                    tryAgain = false;
                    retries = tries;

                    do
                    {

                        try
                        {
                            // Registers the changed record and obtains its upload URL.
                            response = mConn.UpdateFileMetaData(sfi, mPlanName, mdLength, mdChecksum);


                            tryAgain = false;
                            retries = tries;
                        }
                        catch (System.Exception ex)
                        {
                            if (HttpConnect.IsGeneralError(ex.Message))
                            {
                                if (retries > 0)
                                {
                                    ConfigManager.Instance.SetAppServerStatus(ConfigManager.ServerStatus.Busy);
                                    DBG.INFO(String.Format("S3HttpFileStore::DoMoveDirectory - Timed out - Attempting to reconnect server ({0}/{1}).", retries, HttpConnect.DEFAULT_RETRIES));
                                    ProcessRequestDelay();


                                    retries--;
                                    tryAgain = true;

                                }
                                else
                                {
                                    tryAgain = false;
                                    throw new FileStoreException();
                                }
                            }
                            else if (HttpConnect.IsRemoteServerNotAvailable(ex.Message))
                            {
                                ConfigManager.Instance.SetAppServerStatus(ConfigManager.ServerStatus.Unavailable);
                                tryAgain = false;
                                throw new FileStoreException();
                            }

                        }
                    }
                    while (tryAgain);


                    ResponseParser result = new ResponseParser(response);
                    if (result != null)
                    {
                        ConfigManager.Instance.SetAppServerStatus(ConfigManager.ServerStatus.Available);
                        if (result.isValidStatus())
                        {


                            string instanceUploadData = string.Empty;
                            tryAgain = false;
                            retries = tries;

                            do
                            {
                                try
                                {
                                    // The metadata goes to the new ".dcm" path under destDir.
                                    instanceUploadData = mConn.UploadFile(result.getS3MetaUrl(), result.getXAmzAcl(), mdBytes, instanceMetadata, mdChecksum, "text/xml", false);
                                    tryAgain = false;
                                    retries = tries;
                                }
                                catch (System.Exception ex)
                                {
                                    if (HttpConnect.IsGeneralError(ex.Message))
                                    {
                                        if (retries > 0)
                                        {
                                            ConfigManager.Instance.SetAppServerStatus(ConfigManager.ServerStatus.Busy);
                                            DBG.INFO(String.Format("S3HttpFileStore::DoMoveDirectory - Timed out - Attempting to reconnect server ({0}/{1}).", retries, HttpConnect.DEFAULT_RETRIES));
                                            ProcessRequestDelay();


                                            retries--;
                                            tryAgain = true;
                                        }
                                        else
                                        {
                                            tryAgain = false;
                                            throw new FileStoreException();
                                        }
                                    }
                                    else if (HttpConnect.IsRemoteServerNotAvailable(ex.Message))
                                    {
                                        ConfigManager.Instance.SetAppServerStatus(ConfigManager.ServerStatus.Unavailable);
                                        tryAgain = false;
                                        throw new FileStoreException();
                                    }
                                }
                            }
                            while (tryAgain);


                            // A non-200 upload is reported to the server as failed and aborts the
                            // move with FileStoreException.
                            if (!instanceUploadData.Trim().StartsWith("HTTP/1.1 200 OK"))
                            {
                                DBG.ERROR("S3HttpFileStore::DoMoveDirectory - Error uploading file " + sfi.Name + " : " + instanceUploadData.Trim());
                                NotifyServerOfSuccessfulUpload(mPlanName, sfi.Name, false, HttpConnect.DEFAULT_RETRIES);
                                throw new FileStoreException();
                            }
                            if (!NotifyServerOfSuccessfulUpload(mPlanName, sfi.Name, true, HttpConnect.DEFAULT_RETRIES))
                            {

                                DBG.ERROR("S3HttpFileStore::DoMoveDirectory - Unable to notify server of successful upload " + sfi.Name);
                                throw new FileStoreException();
                            }
                        }
                    }
                }



            }
        }

        /// <summary>
        /// These existence checks return false without querying the server.
        /// </summary>
        private bool FileExists(string pathToFile)
        {
            // See whether or not the file is on the server
            try
            {
                return false;

            }
            catch (System.Net.WebException ex)
            {
                throw new ServiceNotRespondingException(string.Empty, ex);
            }
        }

        private bool DirectoryExists(string pathToDir)
        {

            bool result = false;

            try
            {
                // See whether or not the directory exists

                return result;

            }
            catch (System.Net.WebException ex)
            {
                throw new ServiceNotRespondingException(string.Empty, ex);
            }
        }

        private string GetDirectoryName(string filePath)
        {
            return Path.GetDirectoryName(filePath);
        }

        private string GetFileName(string filePath)
        {
            return Path.GetFileName(filePath);
        }

        /// <summary>
        /// Deletes an instance contained in the store.  Considered private, because if it is not used
        /// properly it may cause irreparable damage to the store.
        /// </summary>
        /// <param name="instance">The instance to delete</param>
        private void DoDeleteInstance(StoreFileInstance instance, bool promote, int retries)
        {
           
            // Deletes the stored content. If that content was the latest copy and promote is set,
            // a matching earlier copy is brought back. Failures are classified and retried, not
            // rethrown.
            try
            {
                // Delete the instance
                mConn.DeleteFile(mPlanName, instance.StoreLocation, true);

                StoreFileInstance lastInstance;
                // Looks up the newest remaining copy by write time. This takes the store lock
                // again on the same thread.
                lastInstance = GetLatestInstanceInfo(instance);
                // The store locations are compared case-insensitively.
                if (promote && String.Compare(lastInstance.StoreLocation, instance.StoreLocation, true) == 0)
                {
                    // Matches by checksum, length and times, or by instance ID when there is no
                    // checksum.
                    StoreFileInstance demotedInstance = GetInstanceInfo(instance);
                    if (demotedInstance != null)
                    {

                        PromotePreviousInstance(demotedInstance, HttpConnect.DEFAULT_RETRIES);
                    }
                }
            }
            catch (System.Exception ex)
            {
                // A general error repeats the whole delete, allowing one retry fewer.
                if (HttpConnect.IsGeneralError(ex.Message))
                {
                    if (retries > 0)
                    {
                        ConfigManager.Instance.SetAppServerStatus(ConfigManager.ServerStatus.Busy);
                        DBG.INFO(String.Format("S3HttpFileStore::DoDeleteInstance - Timed out - Attempting to reconnect server ({0}/{1}).", retries, HttpConnect.DEFAULT_RETRIES));
                        ProcessRequestDelay();


                        DoDeleteInstance(instance, promote, retries - 1);
                    }

                }
                else if (HttpConnect.IsRemoteServerNotAvailable(ex.Message))
                {
                    ConfigManager.Instance.SetAppServerStatus(ConfigManager.ServerStatus.Unavailable);
                }
            }
        }

        /// <summary>
        /// Repromotes a demoted store file instance... if it can
        /// </summary>
        /// <param name="sfi"></param>
        /// <returns></returns>
        private void PromotePreviousInstance(StoreFileInstance sfi, int retries)
        {
            // Moves a demoted copy back to its plain name. The metadata is rewritten to point at
            // the name, uploaded as "name.dcm", reported to the server, and then the content is
            // renamed from its timestamped path.
            string demotedInstanceName = sfi.Name;
            string demotedInstanceMDName = sfi.Name + ".dcm";
            // The timestamped content path is kept for the rename at the end.
            string promotedInstanceName = sfi.StoreLocation;

            // The metadata must already point at the plain name before it is serialized and
            // uploaded.
            sfi.StoreLocation = demotedInstanceName;

            try
            {
                string instanceMetadata = string.Empty;
                using (MemoryStream tmpStream = new MemoryStream())
                {
                    // Create the file instance metadata
                    using (XmlTextWriter writer = new XmlTextWriter(tmpStream, System.Text.Encoding.UTF8))
                    {
                        writer.Formatting = System.Xml.Formatting.Indented;

                        writer.WriteStartDocument(true);
                        writer.WriteComment("This file is automatically generated.");

                        writer.WriteStartElement("FileInstance");
                        sfi.ToXml(writer);
                        writer.WriteEndElement();

                        writer.WriteEndDocument();
                        writer.Flush();
                        tmpStream.Seek(0, System.IO.SeekOrigin.Begin);

                        //Read all of the characters
                        using (StreamReader sRead = new StreamReader(tmpStream, System.Text.Encoding.UTF8))
                        {
                            instanceMetadata = sRead.ReadToEnd();
                            sRead.Close();
                        }
                    }
                    tmpStream.Close();
                }

                byte[] mdBytes = System.Text.Encoding.UTF8.GetBytes(instanceMetadata);

                int mdLength = mdBytes.Length;
                string mdChecksum = Encryptor.MD5ChecksumBase64(mdBytes);
                string response = string.Empty;
                bool tryAgain = false;
                int tries = retries;

                do
                {
                    try
                    {
                        // Registers the changed record and obtains its metadata upload URL.
                        response = mConn.UpdateFileMetaData(sfi, mPlanName, mdLength, mdChecksum);

                        tryAgain = false;
                        retries = tries;
                    }
                    catch (System.Exception ex)
                    {
                        if (HttpConnect.IsGeneralError(ex.Message))
                        {
                            if (retries > 0)
                            {
                                ConfigManager.Instance.SetAppServerStatus(ConfigManager.ServerStatus.Busy);
                                DBG.INFO(String.Format("S3HttpFileStore::PromotePreviousInstance - Timed out - Attempting to reconnect server ({0}/{1}).", retries, HttpConnect.DEFAULT_RETRIES));
                                ProcessRequestDelay();

                                retries--;
                                tryAgain = true;
                            }
                            else
                            {
                                tryAgain = false;
                                throw new FileStoreException();
                            }
                        }
                        else if (HttpConnect.IsRemoteServerNotAvailable(ex.Message))
                        {
                            ConfigManager.Instance.SetAppServerStatus(ConfigManager.ServerStatus.Unavailable);
                            tryAgain = false;
                            throw new FileStoreException();
                        }
                    }
                }
                while (tryAgain);


                ResponseParser result = new ResponseParser(response);
                if (result != null)
                {
                    ConfigManager.Instance.SetAppServerStatus(ConfigManager.ServerStatus.Available);
                    if (result.isValidStatus())
                    {

                        string instanceUploadData = string.Empty;
                        tryAgain = false;
                        retries = tries;

                        do
                        {
                            try
                            {
                                // The metadata goes to the plain name plus ".dcm".
                                instanceUploadData = mConn.UploadFile(result.getS3MetaUrl(), result.getXAmzAcl(), mdBytes, demotedInstanceMDName, mdChecksum, "text/xml", false);

                                tryAgain = false;
                                retries = tries;
                            }
                            catch (System.Exception ex)
                            {
                                if (HttpConnect.IsGeneralError(ex.Message))
                                {
                                    if (retries > 0)
                                    {
                                        ConfigManager.Instance.SetAppServerStatus(ConfigManager.ServerStatus.Busy);
                                        DBG.INFO(String.Format("S3HttpFileStore::PromotePreviousInstance - Timed out - Attempting to reconnect server ({0}/{1}).", retries, HttpConnect.DEFAULT_RETRIES));
                                        ProcessRequestDelay();


                                        retries--;
                                        tryAgain = true;
                                    }
                                    else
                                    {
                                        tryAgain = false;
                                        throw new FileStoreException();
                                    }
                                }
                                else if (HttpConnect.IsRemoteServerNotAvailable(ex.Message))
                                {
                                    ConfigManager.Instance.SetAppServerStatus(ConfigManager.ServerStatus.Unavailable);
                                    tryAgain = false;
                                    throw new FileStoreException();
                                }
                            }
                        }
                        while (tryAgain);

                        // A non-200 upload is reported to the server as failed and aborts the
                        // promotion.
                        if (!instanceUploadData.Trim().StartsWith("HTTP/1.1 200 OK"))
                        {
                            DBG.ERROR("S3HttpFileStore::PromotePreviousInstance - Error uploading file " + sfi.Name + " : " + instanceUploadData.Trim());
                            NotifyServerOfSuccessfulUpload(mPlanName, sfi.Name,  false, HttpConnect.DEFAULT_RETRIES);
                            throw new FileStoreException();
                        }
                        if (!NotifyServerOfSuccessfulUpload(mPlanName, sfi.Name, true, HttpConnect.DEFAULT_RETRIES))
                        {

                            DBG.ERROR("S3HttpFileStore::PromotePreviousInstance - Unable to notify server of successful upload " + sfi.Name);
                            throw new FileStoreException();
                        }

                        // After trying this, we just do the best we can.  If we can't rename, oh well
                        Rename(promotedInstanceName, sfi.Name, HttpConnect.DEFAULT_RETRIES);
                    }
                }
            }
            catch (System.Exception ex)
            {
                // Every failure is logged and swallowed, so the caller cannot tell whether
                // promotion happened.
                DBG.ERROR("### S3HttpFileStore::DemoteCurrentInstance() - " + ex.ToString());
            }
        }


        /// <summary>
        /// Returns an empty array; no server listing is made here.
        /// </summary>
        private string[] DoEnumFiles(string storePath)
        {
            ArrayList files = new ArrayList();
            
            try
            {


                return (string[])files.ToArray(typeof(string));
            }
            catch (System.Net.WebException ex)
            {
                throw new ServiceNotRespondingException(string.Empty, ex);
            }
        }

        /// <summary>
        /// Deletes every file found under storePath, one DeleteFile call per file.
        /// </summary>
        private void DoDeleteDirectory(string storePath, bool recursive, int retries)
        {
            // Only recursive deletion is supported; false throws NotSupportedException.
            if (!recursive)
            {
                throw new System.NotSupportedException();
            }
            
            try
            {
                ArrayList fileList = new ArrayList();

                string startIdx = string.Empty;
                string lastFile = string.Empty;

                // For example, "docs" becomes "docs\*".
                string searchString = System.IO.Path.Combine(storePath, "*");
                bool tryAgain = false;
                bool tryNext = false;

                int tries = retries;

                do
                {
                    string s = string.Empty;

                    do
                    {
                        try
                        {
                            // The paging marker goes in as lastFile, with an empty startIdx.
                            s = mConn.GetFiles(mPlanName, searchString, lastFile, startIdx);
                        
                            tryAgain = false;
                            retries = tries;
                        }
                        catch (System.Exception ex)
                        {
                            if (HttpConnect.IsGeneralError(ex.Message))
                            {
                                if (retries > 0)
                                {
                                    ConfigManager.Instance.SetAppServerStatus(ConfigManager.ServerStatus.Busy);
                                    DBG.INFO(String.Format("S3HttpFileStore::PromotePreviousInstance - Timed out - Attempting to reconnect server ({0}/{1}).", retries, HttpConnect.DEFAULT_RETRIES));
                                    ProcessRequestDelay();


                                    retries--;
                                    tryAgain = true;
                                }
                                else
                                {
                                    tryAgain = false;
                                    // With retries exhausted, the listing failure becomes
                                    // ServiceNotRespondingException.
                                    throw new ServiceNotRespondingException();
                                }
                            }
                            else if (HttpConnect.IsRemoteServerNotAvailable(ex.Message))
                            {
                                ConfigManager.Instance.SetAppServerStatus(ConfigManager.ServerStatus.Unavailable);
                                tryAgain = false;
                                throw new ServiceNotRespondingException();
                            }
                        }
                    }
                    while (tryAgain);

                    ResponseParser serverResponse = new ResponseParser(s);
                    if (serverResponse != null)
                    {
                        ConfigManager.Instance.SetAppServerStatus(ConfigManager.ServerStatus.Available);
                        if (serverResponse.isValidStatus())
                        {
                            List<FileList> innerFileList = serverResponse.GetFileList();

                            foreach (FileList file in innerFileList)
                            {
                                // Files without metadata are skipped and so are not deleted.
                                StoreFileInstance sfi = GetFileInstanceMetadata(file.file_full_path, HttpConnect.DEFAULT_RETRIES);
                                if (sfi == null)
                                {
                                    DBG.WARNING("*** S3HttpFileStore::DoGetInstanceInfo() - Ignoring invalid metadata for " + file.file_full_path);
                                    continue;
                                }
                                fileList.Add(sfi);
                            }

                            // Paging stops when the server repeats the start index or the status
                            // is invalid.
                            if (lastFile != serverResponse.GetStartIndex())
                            {
                                lastFile = serverResponse.GetStartIndex();
                                tryNext = true;
                            }
                            else
                            {
                                lastFile = string.Empty;
                                tryNext = false;
                            }
                        }
                        else
                        {
                            lastFile = string.Empty;
                            tryNext = false;
                        }
                    }
                }
                while ((lastFile != string.Empty) && tryNext != false);
                

                // Deletion starts only after the whole listing has been collected.
                foreach (StoreFileInstance sfi in fileList)
                {
                    

                    // Each delete gets its own retry budget and takes the store lock again on the
                    // same thread.
                    DeleteFile(sfi.StoreLocation, sfi.FileID);
                }

            }
            catch (System.Net.WebException ex)
            {
                // A WebException is wrapped as ServiceNotRespondingException.
                throw new ServiceNotRespondingException(string.Empty, ex);
            }
        }

        /// <summary>
        /// Enumerates the directories contained within the specified data object
        /// </summary>
        /// <param name="storePath">Specifies the IndexedStore path</param>
        /// <returns></returns>
        private string[] DoEnumDirectories(string storePath)
        {
            // Returns an empty array; no server listing is made here.
            ArrayList folders = new ArrayList();
            
            try
            {
                    
                    return (string[])folders.ToArray(typeof(string));
            }
            catch (System.Net.WebException ex)
            {
                throw new ServiceNotRespondingException(string.Empty, ex);
            }
        }

        /// <summary>
        /// Gets the instance information for the specified file path
        /// </summary>
        /// <param name="storePath">Indexed store path to the instance file</param>
        /// <returns>StoreFileInstance class containing details about the file instance</returns>
        private StoreFileInstance DoGetInstanceInfo(string storePath)
        {
            // Reads the metadata stored for a single path.
            try
            {
                StoreFileInstance sfi = null;
                // Returns null when the server has no metadata for the path.
                sfi = GetFileInstanceMetadata(storePath, HttpConnect.DEFAULT_RETRIES);

               return sfi;
            }
            catch (System.Net.WebException ex)
            {
                throw new ServiceNotRespondingException(string.Empty, ex);
            }
        }

        /// <summary>
        /// Gets an instance from the store
        /// </summary>
        /// <param name="instance">Instance in the store to retrieve</param>
        /// <param name="outputStream">stream where the restored data should be written</param>
        /// <returns></returns>
        public void DoGetInstance(FileInstance instance, Stream outputStream)
        {
        }

        /// <summary>
        /// Enumerates the instances contained within the specified file
        /// </summary>
        /// <param name="storePath">Specifies the IndexedStore path to the file</param>
        /// <returns>StoreFileInstance[] array containing instances of the desired file.
        /// Array may have 0 length.</returns>
        private StoreFileInstance[] DoEnumInstances(string storePath, int retries)
        {
            // Collects the timestamped copies of one file, then appends the current copy's
            // metadata last. An empty array means none were found.
            ArrayList sfiList = new ArrayList();

            try
            {

                string startIdx = string.Empty;
                string lastFile = string.Empty;
                StringBuilder state = new StringBuilder();
                // Builds a wildcard for demoted copies; for example, "docs\report.doc" becomes
                // "docs\report@*.doc".
                state.AppendFormat("{0}@*{1}", System.IO.Path.GetFileNameWithoutExtension(storePath),
                                               Path.GetExtension(storePath));

                // A name with no directory gives "", so the pattern is used alone. A root path
                // gives null, and Path.Combine then throws.
                string searchString = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(storePath), state.ToString());
                bool tryAgain = false;
                bool tryNext = false;

                int tries = retries;

                do
                {
                    string s = string.Empty;

                    do
                    {
                        try
                        {

                            s = mConn.GetFiles(mPlanName, searchString, lastFile, startIdx);


                            tryAgain = false;
                            retries = tries;
                        }
                        catch (System.Exception ex)
                        {
                            if (HttpConnect.IsGeneralError(ex.Message))
                            {
                                if (retries > 0)
                                {
                                    ConfigManager.Instance.SetAppServerStatus(ConfigManager.ServerStatus.Busy);
                                    DBG.INFO(String.Format("S3HttpFileStore::PromotePreviousInstance - Timed out - Attempting to reconnect server ({0}/{1}).", retries, HttpConnect.DEFAULT_RETRIES));
                                    ProcessRequestDelay();


                                    retries--;
                                    tryAgain = true;
                                }
                                else
                                {
                                    tryAgain = false;
                                    // With retries exhausted, the listing failure becomes
                                    // ServiceNotRespondingException.
                                    throw new ServiceNotRespondingException();
                                }
                            }
                            else if (HttpConnect.IsRemoteServerNotAvailable(ex.Message))
                            {
                                ConfigManager.Instance.SetAppServerStatus(ConfigManager.ServerStatus.Unavailable);
                                tryAgain = false;
                                throw new ServiceNotRespondingException();
                            }
                        }
                    }
                    while (tryAgain);

                    ResponseParser serverResponse = new ResponseParser(s);
                    if (serverResponse != null)
                    {
                        ConfigManager.Instance.SetAppServerStatus(ConfigManager.ServerStatus.Available);
                        if (serverResponse.isValidStatus())
                        {
                            List<FileList> fileList = serverResponse.GetFileList();

                            foreach (FileList file in fileList)
                            {
                                // Each listed copy costs one metadata request and one download.
                                StoreFileInstance sfi = GetFileInstanceMetadata(file.file_full_path, HttpConnect.DEFAULT_RETRIES);
                                if (sfi == null)
                                {
                                    DBG.WARNING("*** S3HttpFileStore::DoGetInstanceInfo() - Ignoring invalid metadata for " + file.file_full_path);
                                    continue;
                                }
                                sfiList.Add(sfi);
                            }

                            // Paging goes on while the server hands back a new start index.
                            if (lastFile != serverResponse.GetStartIndex())
                            {
                                lastFile = serverResponse.GetStartIndex();
                                tryNext = true;
                            }
                            else
                            {
                                lastFile = string.Empty;
                                tryNext = false;
                            }
                        }
                        else
                        {
                            lastFile = string.Empty;
                            tryNext = false;
                        }
                    }
                }
                while ((lastFile != string.Empty) && tryNext != false);

                // The current copy, stored under the plain name, is added after the demoted ones.
                StoreFileInstance essfi = GetFileInstanceMetadata(storePath, HttpConnect.DEFAULT_RETRIES);
                if (essfi != null)
                {
                    sfiList.Add(essfi);

                }
                
                // The result is an array in listing order, with the current copy last.
                StoreFileInstance[] storeFileInstances = (StoreFileInstance[])sfiList.ToArray(typeof(StoreFileInstance));
                
                return storeFileInstances;
            }
            catch (System.Net.WebException ex)
            {
                throw new ServiceNotRespondingException(string.Empty, ex);
            }
        }

        /// <summary>
        /// Puts the file metadata info in the store in the specified directory.
        /// </summary>
        /// <param name="metadataUploadString"></param>
        /// <param name="instance"></param>
        /// <param name="xAmzAcl"></param>
        private void PutMetaDataFile(string metadataUploadString, StoreFileInstance instance, string xAmzAcl, int retries)
        {
            // Serializes an instance and PUTs it as name plus ".dcm" to a URL and ACL the caller
            // already holds. The upload response is not checked.
            string instanceMetadata = string.Empty;
            using (MemoryStream tmpStream = new MemoryStream())
            {
                // Create the file instance metadata
                using (XmlTextWriter writer = new XmlTextWriter(tmpStream, System.Text.Encoding.UTF8))
                {
                    writer.Formatting = System.Xml.Formatting.Indented;

                    writer.WriteStartDocument(true);
                    writer.WriteComment("This file is automatically generated.");

                    writer.WriteStartElement("FileInstance");
                    instance.ToXml(writer);
                    writer.WriteEndElement();

                    writer.WriteEndDocument();
                    writer.Flush();
                    tmpStream.Seek(0, System.IO.SeekOrigin.Begin);

                    //Read all of the characters
                    using (StreamReader sRead = new StreamReader(tmpStream, System.Text.Encoding.UTF8))
                    {
                        instanceMetadata = sRead.ReadToEnd();
                        sRead.Close();
                    }
                }
                tmpStream.Close();
            }

            // The metadata file name is the instance name plus ".dcm".
            string metadataFileName = instance.Name + ".dcm";

            UTF8Encoding encoding = new UTF8Encoding();
            byte[] mdBytes = encoding.GetBytes(instanceMetadata);

            string mdChecksum = Encryptor.MD5ChecksumBase64(mdBytes);
            // Upload the file.  The filename in the server is the actual file name + .dcm.

                try
                {
                    // A general error retries through recursion with the same URL.
                    mConn.UploadFile(metadataUploadString, xAmzAcl, mdBytes, metadataFileName, mdChecksum, "text/xml", false);
                }
                catch (System.Exception ex)
                {
                    if (HttpConnect.IsGeneralError(ex.Message))
                    {
                        if (retries > 0)
                        {
                            ConfigManager.Instance.SetAppServerStatus(ConfigManager.ServerStatus.Busy);
                            DBG.INFO(String.Format("S3HttpFileStore::DoSetPassword - Timed out - Attempting to reconnect server ({0}/{1}).", retries, HttpConnect.DEFAULT_RETRIES));
                            ProcessRequestDelay();


                            PutMetaDataFile(metadataUploadString, instance, xAmzAcl, retries - 1);

                        }

                    }
                    else if (HttpConnect.IsRemoteServerNotAvailable(ex.Message))
                    {
                        ConfigManager.Instance.SetAppServerStatus(ConfigManager.ServerStatus.Unavailable);
                    }
                }

        }

        /// <summary>
        /// Demotes a file from being the source version to a previous version
        /// </summary>
        /// <param name="instanceToDemote"></param>
        /// <returns>False if demotion failed, True if demotion succeeded</returns>
        private bool DemoteInstance(StoreFileInstance instanceToDemote, int retries)
        {
            // Moves the current stored copy aside to its timestamped name and flags it Deleted.
            // True means the final rename succeeded.
            bool result = false;
            int backupRetries = retries;
            bool tryAgain = false;

            string instanceName = instanceToDemote.Name + ".dcm";
            if (instanceName != null)
            {
                try
                {
                    // modify the metadata in the instance, so it knows where the metadata
                    // is for the new file path
                    string path = "";
                    // The new path is the name with "@" and the write time added; two versions
                    // within the same second get the same path.
                    path = CleartextFilePathFromFileInstance(instanceToDemote);

                    string mdPath = path + ".dcm";
                    // The caller's object is changed in place and now describes the demoted copy.
                    instanceToDemote.StoreLocation = path;
                    instanceToDemote.MetaDataLocation = mdPath;
                    // Demoted copies are flagged Deleted in their metadata.
                    instanceToDemote.Deleted = true;

                    // write new metadata
                    string metadataUploadString = string.Empty;

                    using (MemoryStream tmpStream = new System.IO.MemoryStream())
                    {
                        // Create the file instance meta data file
                        using (XmlTextWriter writer = new XmlTextWriter(tmpStream, System.Text.Encoding.UTF8))
                        {
                            writer.Formatting = System.Xml.Formatting.Indented;

                            writer.WriteStartDocument(true);
                            writer.WriteComment("This file is automatically generated.");

                            writer.WriteStartElement("FileInstance");
                            instanceToDemote.ToXml(writer);
                            writer.WriteEndElement();

                            writer.WriteEndDocument();
                            writer.Flush();
                            tmpStream.Seek(0, System.IO.SeekOrigin.Begin);

                            // Read all of the characters
                            using (StreamReader sRead = new StreamReader(tmpStream, System.Text.Encoding.UTF8))
                            {
                                metadataUploadString = sRead.ReadToEnd();
                                sRead.Close();
                            }
                        }
                        tmpStream.Close();
                    }

                    byte[] mdBytes = System.Text.Encoding.UTF8.GetBytes(metadataUploadString);

                    int mdLength = mdBytes.Length;
                    string mdChecksum = Encryptor.MD5ChecksumBase64(mdBytes);

                    string response = string.Empty;

                    // If retries run out, the loop exits with an empty response, which then parses
                    // as invalid and leaves the result false.
                    do
                    {
                        try
                        {
                            response = mConn.UpdateFileMetaData(instanceToDemote, mPlanName, mdLength, mdChecksum);
                            tryAgain = false;
                            retries = backupRetries;
                        }
                        catch (System.Exception ex)
                        {
                            if (HttpConnect.IsGeneralError(ex.Message))
                            {
                                if (retries > 0)
                                {
                                    ConfigManager.Instance.SetAppServerStatus(ConfigManager.ServerStatus.Busy);
                                    DBG.INFO(String.Format("S3HttpFileStore::DoSetPassword - Timed out - Attempting to reconnect server ({0}/{1}).", retries, HttpConnect.DEFAULT_RETRIES));
                                    ProcessRequestDelay();


                                    retries--;
                                    tryAgain = true;
                                }
                                else
                                {
                                    // The retry budget is used up; break leaves the response
                                    // empty.
                                    tryAgain = false;
                                    break;
                                }
                            }
                            else if (HttpConnect.IsRemoteServerNotAvailable(ex.Message))
                            {
                                ConfigManager.Instance.SetAppServerStatus(ConfigManager.ServerStatus.Unavailable);
                                break;
                            }
                        }
                    }
                    while (tryAgain);


                    // Only a valid update reply leads on to the metadata upload.
                    ResponseParser updateResult = new ResponseParser(response);
                    if (updateResult != null)
                    {
                        ConfigManager.Instance.SetAppServerStatus(ConfigManager.ServerStatus.Available);
                        if (updateResult.isValidStatus())
                        {
                            tryAgain = false;
                            retries = backupRetries;
                            string instanceUploadData = string.Empty;

                            do
                            {
                                try
                                {
                                    // The metadata goes to the demoted path plus ".dcm".
                                    instanceUploadData = mConn.UploadFile(updateResult.getS3MetaUrl(), updateResult.getXAmzAcl(), mdBytes, mdPath, mdChecksum, "text/xml", false);
                                    tryAgain = false;
                                    retries = backupRetries;
                                }
                                catch (System.Exception ex)
                                {
                                    if (HttpConnect.IsGeneralError(ex.Message))
                                    {
                                        if (retries > 0)
                                        {
                                            ConfigManager.Instance.SetAppServerStatus(ConfigManager.ServerStatus.Busy);
                                            DBG.INFO(String.Format("S3HttpFileStore::DoSetPassword - Timed out - Attempting to reconnect server ({0}/{1}).", retries, HttpConnect.DEFAULT_RETRIES));
                                            ProcessRequestDelay();


                                            retries--;
                                            tryAgain = true;
                                        }
                                        else
                                        {
                                            tryAgain = false;
                                            result = false;
                                            break;
                                        }
                                    }
                                    else if (HttpConnect.IsRemoteServerNotAvailable(ex.Message))
                                    {
                                        ConfigManager.Instance.SetAppServerStatus(ConfigManager.ServerStatus.Unavailable);
                                        result = false;
                                        break;
                                    }
                                }
                            }
                            while (tryAgain);

                            // A non-200 metadata upload is reported to the server and returns
                            // false without renaming the content.
                            if (!instanceUploadData.Trim().StartsWith("HTTP/1.1 200 OK"))
                            {
                                DBG.ERROR("S3HttpFileStore::DemoteInstance - Error uploading file " + instanceToDemote.Name + " : " + instanceUploadData.Trim());
                                NotifyServerOfSuccessfulUpload(mPlanName, instanceToDemote.Name, false, HttpConnect.DEFAULT_RETRIES);
                                result = false;
                            }
                            else
                            {
                                // A failed notification is only logged; the rename still goes
                                // ahead.
                                if (!NotifyServerOfSuccessfulUpload(mPlanName, instanceToDemote.Name, true, HttpConnect.DEFAULT_RETRIES))
                                {
                                    DBG.ERROR("S3HttpFileStore::DemoteInstance - Unable to notify server of successful upload " + instanceToDemote.Name);
                                }

                                // The result comes from moving the content from its plain name to
                                // the timestamped path.
                                result = Rename(instanceToDemote.Name, path, HttpConnect.DEFAULT_RETRIES);
                            }
                        }
                    }
                }
                catch (System.Exception ex)
                {
                    // Any exception is logged and reported as a failed demotion.
                    DBG.ERROR("### S3HttpFileStore::DemoteCurrentInstance() - " + ex.ToString());
                    return false;
                }
            }
            else
            {
                result = false;
            }

            return result;
        }

        /// <summary>
        /// Renames a file or directory on the store
        /// </summary>
        /// <param name="currentFilePath"></param>
        /// <param name="newFilePath"></param>
        /// <returns></returns>
        private bool Rename(string currentFilePath, string newFilePath, int retries)
        {
            // Renames a store entry. True means the server reply for this call, or for a retried
            // call, had a valid status.
            bool result = false;

            string renameStatus = string.Empty;
            try
            {
                // The rename is sent for the current plan.
                renameStatus = mConn.RenameFile(mPlanName, currentFilePath, newFilePath);
            }
            catch (System.Exception ex)
            {
                if (HttpConnect.IsGeneralError(ex.Message))
                {
                    if (retries > 0)
                    {
                        ConfigManager.Instance.SetAppServerStatus(ConfigManager.ServerStatus.Busy);
                        DBG.INFO(String.Format("S3HttpFileStore::Rename - Timed out - Attempting to reconnect server ({0}/{1}).", retries, HttpConnect.DEFAULT_RETRIES));
                        ProcessRequestDelay();


                        // A successful retry sets result to true, and parsing this call's empty
                        // reply below cannot clear it.
                        result = Rename(currentFilePath, newFilePath, retries - 1);

                    }

                }
                else if (HttpConnect.IsRemoteServerNotAvailable(ex.Message))
                {
                    ConfigManager.Instance.SetAppServerStatus(ConfigManager.ServerStatus.Unavailable);
                }

            }

            // Only a valid status sets true; an invalid reply leaves the value as it was.
            ResponseParser result2 = new ResponseParser(renameStatus);
            if (result2 != null)
            {
                ConfigManager.Instance.SetAppServerStatus(ConfigManager.ServerStatus.Available);
                if (result2.isValidStatus())
                {
                    result = true;
                }
            }

            return result;
        }

        /// <summary>
        /// Generates a NON-UNIQUE cleartext file path for a file
        /// </summary>
        /// <param name="instance"></param>
        /// <returns></returns>
        private string CleartextFilePathFromFileInstance(FileInstance instance)
        {
            // Builds the timestamped name given to demoted copies.
            StringBuilder sb = new StringBuilder();
            string iName = instance.Name;
            string dirName = GetDirectoryName(iName);
            string fName = Path.GetFileName(instance.Name);
            string stateName = Path.GetFileNameWithoutExtension(fName);
            // For example, "docs\report.doc" with its write time becomes
            // "report@YYYY-MM-DDThh:mm:ss.doc". The "s" format has whole-second precision.
            sb.AppendFormat("{0}@{1}{2}", stateName, instance.LastWriteTimeUtc.ToString("s"),
                                          Path.GetExtension(fName));

            // Colons are replaced with ";" because Windows file names cannot contain them. Only
            // the name part is changed, since the directory is added afterwards.
            sb.Replace(':', ';');
            // The result has the shape that mInstanceName recognizes and that DoEnumInstances
            // searches for.
            string path = AppendPath(dirName, sb.ToString());

            return path;
        }

        /// <summary>
        /// Returns a new array holding arr1 followed by arr2.
        /// </summary>
        private byte[] combinearrays(byte[] arr1, byte[] arr2)
        {
            byte[] newarr = new byte[arr1.Length + arr2.Length];
            arr1.CopyTo(newarr, 0);
            arr2.CopyTo(newarr, arr1.Length);
            return newarr;
        }

        /// <summary>
        /// Lists the account's plans with their encryption flag and owner token.
        /// </summary>
        public JobInfo[] EnumStoreJobs()
        {
            return DoEnumStoreJobs(HttpConnect.DEFAULT_RETRIES);
        }

        /// <summary>
        /// One summary request is made per plan. Plans whose summary cannot be read are left out.
        /// </summary>
        private JobInfo[] DoEnumStoreJobs(int retries)
        {
            ArrayList jobList = new ArrayList();

            string UserToken = ConfigManager.Instance.ProductKey;

            if (UserToken.Length > 0)
            {
                UserToken = Encryptor.HashFromString(UserToken);
            }

            // Connect to the file store.

            bool connected = EnsureConnected();
            // An empty array is returned when no connection can be made.
            if (!connected)
                return new JobInfo[0];

            // get the owner token for this destination.
            string ownerToken = GetOwnerToken();


            string backupPlanList = string.Empty;

            try
            {
                // Fetches every plan on the account.
                backupPlanList = mConn.GetBackupPlans(false);
            }
            catch (System.Exception ex)
            {
                if (HttpConnect.IsGeneralError(ex.Message))
                {
                    if (retries > 0)
                    {
                        ConfigManager.Instance.SetAppServerStatus(ConfigManager.ServerStatus.Busy);
                        DBG.INFO(String.Format("S3HttpFileStore::DoSetPassword - Timed out - Attempting to reconnect server ({0}/{1}).", retries, HttpConnect.DEFAULT_RETRIES));
                        ProcessRequestDelay();


                        // A retry returns its own result directly.
                        return DoEnumStoreJobs(retries - 1);
                    }

                }
                else if (HttpConnect.IsRemoteServerNotAvailable(ex.Message))
                {
                    ConfigManager.Instance.SetAppServerStatus(ConfigManager.ServerStatus.Unavailable);
                }

            }

            ResponseParser result = new ResponseParser(backupPlanList);
            if (result != null)
            {
                ConfigManager.Instance.SetAppServerStatus(ConfigManager.ServerStatus.Available);
                if (result.isValidStatus())
                {
                    List<BackupSummary> backups = result.GetBackups();

                    // Each entry needs a second request to read its readme.
                    foreach (BackupSummary backup in backups)
                    {
                        bool encryption = false;
                        string token = string.Empty;
                        // Retries are handled inside GetBackupPlanSummary.
                        string backupPlanSummary = GetBackupPlanSummary(backup.backup_name, HttpConnect.DEFAULT_RETRIES);

                        ResponseParser backupPlanSummaryResponse = new ResponseParser(backupPlanSummary);
                        if (backupPlanSummaryResponse != null && backupPlanSummaryResponse.isValidStatus())
                        {
                            ConfigManager.Instance.SetAppServerStatus(ConfigManager.ServerStatus.Available);

                            string readmeString = backupPlanSummaryResponse.getPlanReadme();
                            // Encryption is judged by the readme's EncryptionKey element.
                            encryption = IsV2JobEncrypted(readmeString);
                            token = GetOwnerToken(readmeString);

                            // The version recorded for each plan comes from GetStoreVersion.
                            JobInfo job = new JobInfo(encryption, backup.backup_name, token, GetStoreVersion());
                            jobList.Add(job);
                        }
                    }
                }
            }

            return (JobInfo[])jobList.ToArray(typeof(JobInfo));
        }

        /// <summary>
        /// True when the readme's EncryptionKey element has any content.
        /// </summary>
        private bool IsV2JobEncrypted(string readmeString)
        {
            bool result = false;

            if (!String.IsNullOrEmpty(readmeString))
            {
                XmlDocument document = new XmlDocument();

                document = new XmlDocument();

                // Load sits outside the try, so a malformed readme throws XmlException to the
                // caller.
                document.Load(new StringReader(readmeString));

                try
                {
                    string encKey = string.Empty;

                    // Finds the first EncryptionKey element anywhere in the document.
                    XmlElement node = (XmlElement)document.SelectSingleNode("descendant::EncryptionKey");
                    if (node != null)
                    {
                        encKey = node.InnerXml;
                    }

                    // An empty element, which GetReadMeString writes for a null key, counts as
                    // unencrypted.
                    result = encKey.Length > 0;
                }
                catch (XmlException)
                {
                    DBG.INFO("S3HttpFileStore::IsV2JobEncrypted() - No EncryptionKey found in user directory ReadMe");
                }
            }
            return result;
        }

        /// <summary>
        /// Reads the OwnerToken element from a readme string, or returns an empty string.
        /// </summary>
        private string GetOwnerToken(string readmeString)
        {
            string token = string.Empty;

            if (!String.IsNullOrEmpty(readmeString))
            {
                XmlDocument document = new XmlDocument();

                document = new XmlDocument();

                document.Load(new StringReader(readmeString));

                try
                {

                    // Finds the first OwnerToken element anywhere in the document.
                    XmlElement node = (XmlElement)document.SelectSingleNode("descendant::OwnerToken");
                    if (node != null)
                    {
                        token = node.InnerXml;
                    }

                }
                catch (XmlException)
                {
                    DBG.INFO("S3HttpFileStore::DoGetOwnerToken() - No OwnerToken found in Store ReadMe");
                }
            }

            return token;
        }


        /// <summary>
        /// Uploads the local manifest database file to the plan.
        /// </summary>
        public void PutManifest(string manifestPath)
        {
            DoPutManifest(manifestPath, HttpConnect.DEFAULT_RETRIES);
        }

        /// <summary>
        /// Reads the whole manifest file, registers its size and MD5 with the server, then PUTs the
        /// bytes. Failures are logged, not thrown.
        /// </summary>
        private void DoPutManifest(string manifestPath, int retries)
        {
            bool tryAgain = false;
            int tries = retries;
            byte[] bytes = new byte[0];


            // The file is opened read-only, and opening throws if it is missing.
            using (FileStream fstream = new FileStream(manifestPath, FileMode.Open, FileAccess.Read))
            {
                // The buffer is the file's full length, so a file read in one call is copied
                // whole.
                byte[] temp = new byte[(int)fstream.Length];
                while (fstream.Read(temp, 0, temp.Length) != 0)
                {
                    bytes = combinearrays(bytes, temp);
                }
                fstream.Close();
            }

            // The Base64 MD5 of the bytes goes both to registration and to the upload.
            string checksum = Encryptor.MD5ChecksumBase64(bytes);

            string instanceUploadData = string.Empty;

            do
            {
                try
                {
                    // The size is sent as decimal text; for example, a 4096-byte file is sent as
                    // "4096".
                    instanceUploadData = mConn.UpdateManifestFile(mPlanName, bytes.Length.ToString(), manifestPath, checksum);

                    tryAgain = false;
                    retries = tries;
                }

                catch (System.Exception ex)
                {
                    if (HttpConnect.IsGeneralError(ex.Message))
                    {
                        if (retries > 0)
                        {
                            ConfigManager.Instance.SetAppServerStatus(ConfigManager.ServerStatus.Busy);
                            DBG.INFO(String.Format("S3HttpFileStore::DoSetPassword - Timed out - Attempting to reconnect server ({0}/{1}).", retries, HttpConnect.DEFAULT_RETRIES));
                            ProcessRequestDelay();


                            retries--;
                            tryAgain = true;
                        }
                        else
                        {
                            tryAgain = false;
                            break;
                        }
                    }

                    else if (HttpConnect.IsRemoteServerNotAvailable(ex.Message))
                    {
                        ConfigManager.Instance.SetAppServerStatus(ConfigManager.ServerStatus.Unavailable);
                        break;
                    }
                }
            }
            while (tryAgain);

            // The upload runs only after a valid registration reply.
            ResponseParser result = new ResponseParser(instanceUploadData);
            if (result != null)
            {
                ConfigManager.Instance.SetAppServerStatus(ConfigManager.ServerStatus.Available);
                if (result.isValidStatus())
                {
                    string response = string.Empty;
                    tryAgain = false;
                    retries = tries;

                    do
                    {
                        try
                        {
                            // The upload URL comes from the registration reply, and the content
                            // type from the file name.
                            response = mConn.UploadFile(result.getS3SqliteUrl(), result.getXAmzAcl(), bytes, manifestPath, checksum, HttpConnect.GetContentType(manifestPath), false);
                            tryAgain = false;
                            retries = tries;
                        }
                        catch (System.Exception ex)
                        {
                            if (HttpConnect.IsGeneralError(ex.Message))
                            {
                                if (retries > 0)
                                {
                                    ConfigManager.Instance.SetAppServerStatus(ConfigManager.ServerStatus.Busy);
                                    DBG.INFO(String.Format("S3HttpFileStore::DoSetPassword - Timed out - Attempting to reconnect server ({0}/{1}).", retries, HttpConnect.DEFAULT_RETRIES));
                                    ProcessRequestDelay();


                                    retries--;
                                    tryAgain = true;
                                }
                                else
                                {
                                    tryAgain = false;
                                    break;
                                }
                            }
                            else if (HttpConnect.IsRemoteServerNotAvailable(ex.Message))
                            {
                                ConfigManager.Instance.SetAppServerStatus(ConfigManager.ServerStatus.Unavailable);
                                break;
                            }
                        }
                    }
                    while (tryAgain);

                    // A non-200 upload is only logged; the caller is not told.
                    if (!response.Trim().StartsWith("HTTP/1.1 200 OK"))
                    {
                        DBG.ERROR("S3HttpFileStore::DoPutManifest - Error uploading file " + manifestPath + " : " + response.Trim());
                    }

                }
            }
        }

        /// <summary>
        /// Gives the server more time before the next attempt
        /// </summary>
        private void ProcessRequestDelay()
        {
            // No sleep happens here. The next attempt simply runs with the larger timeout mConn
            // now uses.
            mConn.IncreaseWebClientsTimeout();
        }

        /// <summary>
        /// Fetches the server URL configuration, allowing the default number of retries.
        /// </summary>
        public bool LoadGartelixUrls()
        {
            return LoadGartelixUrls(HttpConnect.DEFAULT_RETRIES);
        }

        /// <summary>
        /// Fetches the server URLs and applies them to mConn. Any exception is retried at once, and
        /// false means every attempt failed.
        /// </summary>
        public bool LoadGartelixUrls(int retries)
        {
            bool result = false;

            try
            {
                // The raw URL list from the server is passed straight to ConfigureServerUrls.
                string serverUrls = mConn.GetServerUrls();
                result = mConn.ConfigureServerUrls(serverUrls);
            }
            catch (System.Exception ex)
            {
                DBG.VERBOSE("BMUMonitorShell::LoadGartelixUrls() - Failed getting server info - " + ex.ToString());
                // There is no delay or status update between these attempts.
                if (retries > 0)
                {
                    result = LoadGartelixUrls(retries - 1);
                }
            }

            return result;
        }
        #endregion

        #region Member Variables
        /// <summary>
        /// Set by Dispose(bool). Public members check it and throw ObjectDisposedException.
        /// </summary>
        private bool IsDisposed;

    	/// <summary>
    	/// Connection to remote server.
    	/// </summary>
    	private HttpConnect mConn;

    	/// <summary>
    	/// Set by Connect and read by EnsureConnected to skip reconnecting.
    	/// </summary>
    	private bool mConnected;
        /// <summary>
        /// Forwarded to the server when creating or modifying the plan.
        /// </summary>
        private bool mSecure;
        /// <summary>
        /// Holds the last readme document fetched by DoGetEncryptedKey.
        /// </summary>
        private XmlDocument mReadMeDocument;

        #endregion
    }
}

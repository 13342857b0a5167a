using System;
using System.IO;
using System.Text;
using System.Xml;
using System.Text.RegularExpressions;
using System.Threading;
using System.Collections;
using System.Collections.Specialized;
using System.Reflection;
using System.Resources;
using System.Globalization;
using System.Security.Cryptography;
using System.Runtime.Remoting;
using Galvilix.Utility;
using Galvilix.EvriMex.DataAccess;
using Galvilix.EvriMex.Providers;
using XMLSettings;
using Galvilix.EvriMex.Utility;

namespace Galvilix.EvriMex
{
    /// <summary>
    /// A non-indexed file store.  Works like Hold &amp; Revise used to.
    ///
    /// </summary>
    [System.CLSCompliant(false)]
    public abstract class RewritableFileStore2 : MarshalByRefObject, IFileStore2, IDisposable
    {
        /// <summary>
        /// Opened on demand from mManifestPath by EnumFilesFromManifest and
        /// EnumAllFilesFromManifest. Both set it back to null before returning, so it is non-null
        /// only during one of those walks.
        /// </summary>
        protected IManifest mManifest;
        /// <summary>
        /// Empty unless the constructor or SetInstanceID supplies an ID. While it is empty,
        /// PutPlanSettings and its two stream writers return at once, and PutReadMe skips copying
        /// the wrapped key into local settings.
        /// </summary>
        protected string mInstanceID = string.Empty;
        /// <summary>
        /// Path of the local manifest.db3 inside the instance folder. The constructor fills it only
        /// when given an instance ID, and the manifest helpers open whatever path it holds at the
        /// time of each call.
        /// </summary>
        protected string mManifestPath = string.Empty;
        /// <summary>
        /// Version this code writes into ReadMe.xml, the .jim file and settings.bpi.
        /// IsStoreVersionCompatible accepts a store only when its major number equals this one's or
        /// is 0, and InitJob compares a store's full version against it to choose how the data key
        /// is made.
        /// </summary>
        protected Version mStoreVersion = new Version(2, 5, 0, 0);
        /// <summary>
        /// Token written as OwnerToken in ReadMe.xml and as usertoken in settings.bpi. InitJob and
        /// Connect set it from the caller, and Connect then replaces it with the token read back
        /// from the cached ReadMe.
        /// </summary>
        protected string mOwnerToken = string.Empty;
        /// <summary>
        /// Localized message lookup. Restore and StoreEncryptedInstance set the thread's UI culture
        /// from Branding before reading from it, so their messages follow the configured language.
        /// </summary>
        private ResourceManager resourcesFormStrings = new ResourceManager("Galvilix.EvriMex.FormStrings", Assembly.GetExecutingAssembly());
        private ArrayList mArrayList = new ArrayList();

        /// <summary>
        /// Passed to FileChecksum.ToPathString when a checksum is turned into a relative path under
        /// _store.
        /// </summary>
        protected int mDirSplitCount = 5;
        /// <summary>
        /// Monitor taken by most store operations. Methods that call each other while holding it
        /// re-enter it on the same thread, which a C# lock allows. For example,
        /// DeleteOldestInstance calls EnumInstances and DeleteInstance, which lock it again.
        /// </summary>
        protected object mSyncRoot = new object();

        // serializable members to make remoting work with Win98/95/NT
        protected string mBaseDir = string.Empty;
        /// <summary>
        /// Job folder: the base folder plus the user folder name, or the base folder itself when no
        /// user folder is given. ReadMe.xml, the .jim, .mda and .lbt files, settings.bpi and the
        /// stored manifest.db3 are kept directly in it.
        /// </summary>
        protected string mUserDir = string.Empty;
        /// <summary>
        /// _temp folder inside the job folder. On non-FTP stores, data flagged as encrypted is
        /// first uploaded here under a unique name and then renamed into _store.
        /// EnsureBaseStructure empties this folder whenever it finds it.
        /// </summary>
        protected string mTempDir = string.Empty;
        /// <summary>
        /// _dcm folder inside the job folder. When bDcmFolderExists is set, metadata paths are
        /// built by replacing the job-folder prefix with this folder, so it mirrors the job
        /// folder's layout. EnsureBaseStructure reassigns it with the same formula.
        /// </summary>
        protected string mDcmDir = string.Empty;
        /// <summary>
        /// _store folder directly under the base folder rather than the job folder. Data of
        /// instances flagged as encrypted is kept here, at paths built from each file's checksum.
        /// </summary>
        protected string mStoreDir = string.Empty;

        /// <summary>
        /// Unwrapped data key bytes, or null when none is loaded. Connect,
        /// GetEncryptionKey(password), IsPasswordValid and DoSetPassword set it; IsEncrypted only
        /// tests it for null.
        /// </summary>
        protected byte[] mEncryptionKey;
        /// <summary>
        /// Single cached ReadMe document. GetReadMe returns true without reading whenever it is
        /// set, whichever folder it came from, so code that needs a particular folder's ReadMe
        /// clears it first.
        /// </summary>
        protected XmlDocument mReadMeDocument;

        /// <summary>
        /// The four transfer fields describe the upload in progress. UploadFile and
        /// UploadOutlookFile set them before the transfer and clear the name and length in a
        /// finally block.
        /// </summary>
        protected string mCurrentTransferFileName = string.Empty;
        protected int mCurrentTransferFileProgress = 0;
        protected long mCurrentTransferFileLength = 0;
        protected DateTime mCurrentTransferFileStartTime;

        // used for regex parsing to create path, should be static but can't cause this class has to serializable
        protected Regex mUserDirRegex;
        protected Regex mStoreDirRegex;
        protected Regex mBaseDirRegex;

        /// <summary>
        /// Cache of store folders known to exist, keyed by path (StringDictionary keys ignore
        /// case). The store methods skip EnsurePathExists for cached folders, and a folder is added
        /// only after the whole store step has succeeded.
        /// </summary>
        protected StringDictionary mExistingDirectoryDictionary = new StringDictionary();

        /// <summary>
        /// Whether metadata is redirected into the _dcm folder. The constructor reads it from the
        /// DCMFolder instance setting, CheckDCMFolder rewrites it, and EnsureBaseStructure sets it
        /// to true when the folder exists or is created.
        /// </summary>
        protected bool bDcmFolderExists = false;

        /// <summary>
        /// The base class writes this only in Ping. EnsureConnected calls DoConnect while it is
        /// false and reports it afterwards, so whether a connect counts as successful depends on
        /// the subclass setting it.
        /// </summary>
        protected bool mConnected = false;

        protected RewritableFileStore2(string baseDir, string userDir, string instanceID) {
            mBaseDir = baseDir;
            // A null or empty userDir makes the job folder the base folder itself, so _temp and
            // _dcm then sit directly under the base folder too.
            if (null == userDir || userDir == string.Empty) {
                mUserDir = mBaseDir;
            } else {
                mUserDir = AppendPath(mBaseDir, userDir);
            }
            mTempDir = AppendPath(mUserDir, "_temp");
            mStoreDir = AppendPath(mBaseDir, "_store");
            mDcmDir = AppendPath(mUserDir, "_dcm");

            // The flag comes from the DCMFolder instance setting; Convert.ToBoolean reads the
            // True/False strings that CheckDCMFolder and EnsureBaseStructure save.
            if (instanceID != string.Empty) {
                bDcmFolderExists = Convert.ToBoolean(InstanceManager.Instance.GetSettingStr(instanceID,
                    "Instance",
                    "DCMFolder",
                    bool.FalseString));
            }

            StringBuilder userRegexBuilder = new StringBuilder();
            userRegexBuilder.AppendFormat(@"^{0}\\(?<relativePath>.*)$", Regex.Escape(mUserDir));
            mUserDirRegex = new Regex(userRegexBuilder.ToString(), RegexOptions.IgnoreCase | RegexOptions.Compiled);

            userRegexBuilder = new StringBuilder();
            userRegexBuilder.AppendFormat(@"^{0}\\(?<relativePath>.*)$", Regex.Escape(mStoreDir));
            mStoreDirRegex = new Regex(userRegexBuilder.ToString(), RegexOptions.IgnoreCase | RegexOptions.Compiled);

            userRegexBuilder = new StringBuilder();
            userRegexBuilder.AppendFormat(@"^{0}\\(?<relativePath>.*)$", Regex.Escape(mBaseDir));
            mBaseDirRegex = new Regex(userRegexBuilder.ToString(), RegexOptions.IgnoreCase | RegexOptions.Compiled);

            // The manifest path is set here only when an ID is given; otherwise it stays empty
            // until SetManifestPath is called.
            if (instanceID != string.Empty) {
                mInstanceID = instanceID;
                mManifestPath = Path.Combine(ConfigManager.Instance.PathToInstance(mInstanceID), "manifest.db3");
            }
        }

        /// <summary>
        /// Finalizer path: it calls Dispose(false), which only marks the object as disposed.
        /// </summary>
        ~RewritableFileStore2() {
            Dispose(false);
        }

        #region IDisposable implementation

        private bool IsDisposed = false;

        /// <summary>
        /// Marks the object disposed and suppresses finalization, so the garbage collector does not
        /// run Dispose(false) again later.
        /// </summary>
        public void Dispose() {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }
        /// <summary>
        /// Marks the object as disposed.
        /// </summary>
        /// <param name="disposing">Whether the object is being disposed as a result of a call to the Dispose() method.</param>
        protected virtual void Dispose(bool disposing) {
            // The flag is set whether or not it was already true, so a second call leaves the
            // state unchanged.
            if (!this.IsDisposed) {
            }
            IsDisposed = true;
        }
        #endregion


        /// <summary>
        /// Prevents the object from being cleaned up when we are remoted.
        /// </summary>
        /// <returns>null</returns>
        public override object InitializeLifetimeService() {
            // Returning null from this remoting hook gives the object an infinite lease, so a
            // remoted store is not disconnected when a lease would otherwise expire.
            return null;
        }

        #region event handling
        /// <summary>
        /// Internal event handler for notification of processing progress
        /// </summary>
        private RemoteEventArrivedHandler r = null;

        /// <summary>
        /// Event for notification of processing progress
        /// </summary>
        public event RemoteEventArrivedHandler OnProcessingProgress {
            add {
                // Subscription changes lock on this object, which is the same monitor
                // EnsureConnected uses, not mSyncRoot.
                lock (this) {
                    r += value;
                }
            }
            remove {
                lock (this) {
                    r -= value;
                }
            }
        }

        /// <summary>
        /// Notifies all listeners of processing progress, dropping listeners that are no longer reachable.
        /// </summary>
        /// <param name="file"></param>
        /// <param name="size"></param>
        /// <param name="progress"></param>
        protected void DoNotifyProgress(string file, long size, int progress) {
            // Each listener is invoked separately from the invocation list, so one failing
            // listener does not stop the rest from being notified.
            if (null != r) {
                foreach (Delegate d in r.GetInvocationList()) {
                    RemoteEventArrivedHandler handler = null;
                    try {
                        handler = (RemoteEventArrivedHandler)d;
                        handler(new ProcessingProgressEventArgs(file, size, progress));
                    } catch (RemotingException e) {
                        // A RemotingException marks an unreachable remote listener, which is then
                        // removed from the event. Any other exception is only logged, and that
                        // listener stays subscribed.
                        DBG.ERROR("### RewritableFileStore2::DoNotifyProgress() - " + e.ToString());
                        r -= (RemoteEventArrivedHandler)d;
                    } catch (Exception e) {
                        DBG.ERROR("### RewritableFileStore2::DoNotifyProgress() - " + e.ToString());
                    }
                }
            }
        }
        #endregion event handling
        #region store writer commands

        #region getters and setters

        /// <summary>
        /// Returns this FileStore's InstanceID.
        /// </summary>
        /// <returns></returns>
        public string GetInstanceID() {
            return mInstanceID;
        }

        /// <summary>
        /// Sets this FileStore's InstanceID.
        /// </summary>
        /// <param name="instanceID"></param>
        public void SetInstanceID(string instanceID) {
            mInstanceID = instanceID;
        }
        /// <summary>
        /// Returns this FileStores's manifest path.
        /// </summary>
        /// <returns></returns>
        public string GetManifestPath() {
            return mManifestPath;
        }

        /// <summary>
        /// Affects only later manifest opens: EnumFilesFromManifest and EnumAllFilesFromManifest
        /// reopen the manifest from this path on every call.
        /// </summary>
        public void SetManifestPath(string manifestPath) {
            mManifestPath = manifestPath;
        }

        #endregion

        /// <summary>
        /// Backs up a file (no encryption) to the store
        /// </summary>
        /// <param name="sourceFile"></param>
        /// <param name="bHidden"></param>
        public virtual void PutFile(string sourceFile, bool bHidden) {
            // Copies a local file into the job folder under its bare file name. On a disconnected
            // store the call returns silently.
            lock (mSyncRoot) {
                bool ok = this.EnsureConnected();
                if (!ok) {
                    return;
                }
                // This check runs only after connecting, so on a disconnected store even a null
                // path returns without an exception.
                if (null == sourceFile || sourceFile == string.Empty) {
                    throw new ArgumentNullException("Source file does not exist");
                }
                // Only the file name is kept: C:\data\x\manifest.db3 becomes <job
                // folder>\manifest.db3. Files with the same name from different source folders
                // therefore target one destination path.
                string destFile = AppendPath(mUserDir, Path.GetFileName(sourceFile));
                using (Stream s = File.OpenRead(sourceFile)) {
                    DoPutFile(s, destFile);
                    s.Close();
                }

                // HideFile does nothing in this class, so the hidden flag takes effect only where
                // a subclass overrides it.
                if (bHidden) {
                    this.HideFile(destFile);
                }
            }
        }

        /// <summary>
        /// Backs up a timestamp file to the store
        /// </summary>
        public void PutLastBackupTimeFile() {
            // Keeps lastbackuptime.lbt in the job folder as a marker whose file time, not its
            // contents, records the last backup.
            lock (this.mSyncRoot) {
                bool ok = this.EnsureConnected();
                if (!ok) {
                    Galvilix.Utility.DBG.WARNING("*** RewritableFileStore2::PutLastBackupTimeFile() - Could not write last backup time - Not connected to " + mUserDir);
                    return;
                }
                string destFile = AppendPath(mUserDir, "lastbackuptime.lbt");
                // An existing marker is only re-stamped with the current local time through
                // SetFileDateTime.
                if (this.FileExists(destFile)) {
                    this.SetFileDateTime(destFile, DateTime.Now);
                } else {
                    // A missing marker is created from an empty stream, so it has zero length and
                    // the store's own write time serves as the first timestamp.
                    using (MemoryStream ms = new MemoryStream()) {
                        using (Stream s = ms) {
                            this.DoPutFile(s, destFile);
                            s.Close();
                            this.HideFile(destFile);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Backs up a manifest to the store
        /// </summary>
        /// <param name="manifestPath"></param>
        public void PutManifest(string manifestPath) {
            // Same as PutFile with hiding on. A manifest named manifest.db3 lands in the job
            // folder, which is where GetManifestFromStore looks for it.
            this.PutFile(manifestPath, true);
        }

        public StoreFileInstance PutInstance(StoreFileInstance instance, string sourceFile, bool encrypted) {
            // Passes no previous backup and no existing destination, so the unchanged-file
            // shortcut in the store methods is never taken.
            return this.PutInstance(instance, sourceFile, encrypted, false, false);
        }

        public StoreFileInstance PutInstance(StoreFileInstance instance,
                                             string sourceFile,
                                             bool encrypted,
                                             bool previousBackupExists,
                                             bool fileExistsAtDest) {
            StoreFileInstance fi = instance;
            lock (mSyncRoot) {
                bool ok = this.EnsureConnected();

                // On a disconnected store the caller's instance comes back as passed in, and
                // nothing is written.
                if (!ok) {
                    return fi;
                } else {
                    // Encrypted instances go to a checksum path under _store, and cleartext ones
                    // to the path ConvertClientPathToStorePath gives. Both write a metadata file
                    // and, when a previous backup is found, demote it first.
                    if (encrypted) {
                        fi = this.StoreEncryptedInstance(sourceFile, instance, previousBackupExists, fileExistsAtDest);
                    } else {
                        fi = this.StoreCleartextInstance(sourceFile, instance, previousBackupExists, fileExistsAtDest);
                    }
                }

                return fi;
            }
        }

        public StoreFileInstance PutOutlookInstance(StoreFileInstance instance,
                                                    string sourceFile,
                                                    bool encrypted,
                                                    bool previousBackupExists,
                                                    bool fileExistsAtDest) {
            StoreFileInstance fi = instance;
            lock (mSyncRoot) {
                bool ok = this.EnsureConnected();

                if (!ok) {
                    return fi;
                } else {
                    // The encrypted and fileExistsAtDest flags are not passed on. This path always
                    // stores cleartext through DoPutOutlookFile, and it skips an unchanged file
                    // whether or not the file exists at the destination.
                    fi = this.StoreCleartextOutlookInstance(sourceFile, instance, previousBackupExists);
                }

                return fi;
            }
        }

        /// <summary>
        /// consumer writes md file to store
        /// </summary>
        /// <param name="name"></param>
        /// <param name="data"></param>
        public void StoreMetaData(string name, Stream data) {
            // Errors are logged and swallowed, so a caller cannot tell a failed write from a
            // successful one.
            try {
                lock (mSyncRoot) {
                    bool ok = this.EnsureConnected();
                    if (!ok) {
                        Galvilix.Utility.DBG.WARNING("*** RewritableFileStore2::StoreMetaData() - Could not store backup rules - Not connected to " + mUserDir);
                        return;
                    }
                    // Example: the name rules is written as <job folder>\rules.mda and then
                    // hidden.
                    string dest = AppendPath(mUserDir, name + ".mda");
                    this.DoPutFile(data, dest);
                    this.HideFile(dest);
                }
            } catch (Exception e) {
                Galvilix.Utility.DBG.ERROR("### RewritableFileStore2::StoreMetaData() - " + e.ToString());
            }
        }

        /// <summary>
        /// Retrieves the md file from the store
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public Stream GetMetaData(string name) {
            // Returns the .mda file as a MemoryStream positioned at 0, which the caller owns.
            // Returns null when disconnected, when the file is missing, or on any error; a partly
            // filled stream is closed first.
            Stream s = null;
            try {
                lock (mSyncRoot) {
                    bool ok = this.EnsureConnected();
                    if (!ok) {
                        Galvilix.Utility.DBG.WARNING("*** RewritableFileStore2::GetMetaData() - Could not get backup rules - Not connected to " + mUserDir);
                        return null;
                    }
                    string dest = AppendPath(mUserDir, name + ".mda");

                    if (this.FileExists(dest)) {
                        s = new MemoryStream();
                        this.DoGetFile(dest, s);
                        s.Seek(0, SeekOrigin.Begin);
                    } else {
                        Galvilix.Utility.DBG.WARNING("*** RewritableFileStore2::GetMetaData() - " + dest + " not found.  No rules.");
                    }
                }
            } catch (Exception e) {
                Galvilix.Utility.DBG.ERROR("### RewritableFileStore2::GetMetaData() - " + e.ToString());
                if (null != s) {
                    s.Close();
                    s = null;
                }
            }
            return s;
        }
        /// <summary>
        /// Writes a jim file to the store w/ the given jobId
        /// </summary>
        /// <param name="jobId"></param>
        public bool StoreIdentifierFile(string jobId) {
            // Returns false when disconnected or on any exception, and true after the .jim file is
            // written and hidden.
            try {
                lock (mSyncRoot) {
                    bool ok = this.EnsureConnected();
                    if (!ok) {
                        Galvilix.Utility.DBG.WARNING("*** RewritableFileStore2::StoreIdentifilerFile() - Could not store JIM file for " + jobId + " - Not connected to " + mUserDir);
                        return false;
                    }

                    // clean up
                    CleanIdentifierFiles();

                    // CleanIdentifierFiles runs first, so the new jobId.jim is written after
                    // whatever that subclass clean-up removes. GetJIM later finds the file by its
                    // .jim extension.
                    string dest = AppendPath(mUserDir, jobId + ".jim");
                    Galvilix.Utility.DBG.INFO("RewritableFileStore2::StoreIdentifierFile() - Writing identifier file: " + dest.ToString());
                    PutIdentifierFile(dest, jobId);
                    this.HideFile(dest);
                    return true;
                }
            } catch (Exception e) {
                DBG.ERROR("### RewritableFileStore2::StoreIdentifierFile() - " + e.ToString());
                return false;
            }
        }

        /// <summary>
        /// Retrieves the last backup time from the job folder in the store
        /// </summary>
        /// <returns></returns>
        public DateTime GetLastBackupTime() {
            // Takes no lock and does not connect. The result is the file time of
            // lastbackuptime.lbt, and any exception gives DateTime.MinValue.
            try {
                string pathToLBTFile = AppendPath(this.mUserDir, "lastbackuptime.lbt");
                return this.GetFileDateTime(pathToLBTFile);
            } catch (Exception e) {
                Galvilix.Utility.DBG.ERROR("### RewritableFileStore2::GetLastBackupTime() - Error getting last backup time from destination - " + e.ToString());
                return DateTime.MinValue;
            }
        }

        /// <summary>
        /// copys manifest.db3 from source location to instance dir
        /// </summary>
        /// <param name="jobId"></param>
        public bool GetManifestFromStore(string jobId) {
            // Copies the job's manifest.db3 from the store into the local instance folder, but
            // only when the stored copy is at least as new as lastbackuptime.lbt. Every skipped
            // case and any exception return false.
            Stream s = null;
            string pathInStore = AppendPath(this.mUserDir, "manifest.db3");
            string path = ConfigManager.Instance.PathToInstance(jobId);
            string pathToInstanceManifest = Path.Combine(path, @"manifest.db3");

            try {
                lock (mSyncRoot) {
                    bool ok = this.EnsureConnected();
                    if (!ok) {
                        Galvilix.Utility.DBG.WARNING("*** RewritableFileStore2::GetManifestFromStore() - Could not get manifest for " + jobId + " - Not connected to " + mUserDir);
                        return false;
                    }
                    if (this.FileExists(pathInStore) == false) {
                        Galvilix.Utility.DBG.WARNING("*** RewritableFileStore2::GetManifestFromStore() - " + pathInStore + " does not exist");
                        return false;
                    }
                    string lbtpath = AppendPath(this.mUserDir, "lastbackuptime.lbt");
                    if (this.FileExists(lbtpath) == false) {
                        Galvilix.Utility.DBG.WARNING("*** RewritableFileStore2::GetManifestFromStore() - Not copying manifest back from store - Last backup timestamp not found");
                        return false;
                    }
                    // Example: a manifest stamped 10:05 and a marker at 10:00 give CompareTo >= 0,
                    // so the copy goes ahead. A manifest at 09:55 counts as older, and nothing is
                    // copied.
                    DateTime mdt = this.GetFileDateTime(pathInStore);
                    DateTime lbt = this.GetFileDateTime(lbtpath);
                    if (mdt.CompareTo(lbt) < 0) {
                        Galvilix.Utility.DBG.WARNING("*** RewritableFileStore2::GetManifestFromStore() - Stored manifest is older than last backup timestamp");
                        return false;
                    }
                    // An existing local manifest is kept as manifest.db3.bkp. File.OpenWrite does
                    // not truncate, so when the move succeeds the download starts on a new, empty
                    // file.
                    if (File.Exists(pathToInstanceManifest)) {
                        Galvilix.Utility.DBG.INFO("RewritableFileStore2::GetManifestFromStore() - Moving existing manifest.db3 from folder " + jobId + " to manifest.db3.bkp");
                        IOPermissions.MoveFile(pathToInstanceManifest, Path.Combine(path, "manifest.db3.bkp"));
                    }
                    using (Stream stream = File.OpenWrite(pathToInstanceManifest)) {
                        s = stream;
                        this.DoGetFile(pathInStore, s);
                        s.Close();
                    }
                    Galvilix.Utility.DBG.INFO("RewritableFileStore2::GetManifestFromStore() - Manifest copied from " + pathInStore + " to " + pathToInstanceManifest);
                }
            } catch (Exception e) {
                DBG.ERROR("### RewritableFileStore2::GetManifestFromStore() - " + e.ToString());
                if (null != s) {
                    s.Close();
                    s = null;
                }
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns the jim file for the given job from the store
        /// </summary>
        /// <returns></returns>
        public Stream GetIdentifierFile(string jobId) {
            // Same contract as GetMetaData for jobId.jim: a rewound MemoryStream owned by the
            // caller, or null when disconnected, missing or failing. A missing file is not logged.
            Stream s = null;
            try {
                lock (mSyncRoot) {
                    bool ok = this.EnsureConnected();
                    if (!ok) {
                        Galvilix.Utility.DBG.WARNING("*** RewritableFileStore2::GetIdentifierFile() - Could not get JIM file for " + jobId + " - Not connected to " + mUserDir);
                        return null;
                    }

                    string dest = AppendPath(mUserDir, jobId + ".jim");

                    if (this.FileExists(dest)) {
                        s = new MemoryStream();
                        this.DoGetFile(dest, s);
                        s.Seek(0, SeekOrigin.Begin);
                    }
                }
            } catch (Exception e) {
                Galvilix.Utility.DBG.ERROR("### RewritableFileStore2::GetIdentifierFile() - " + e.ToString());
                if (null != s) {
                    s.Close();
                    s = null;
                }
            }
            return s;
        }

        /// <summary>
        /// Checks for dcm folder.  Enables/disables dcm folder in settings if found/not
        /// found.
        /// </summary>
        public void CheckDCMFolder(string instanceID) {
            // Re-derives the _dcm flag from the store and saves it as the DCMFolder instance
            // setting, which the constructor reads back later.
            bDcmFolderExists = false;
            if (DirectoryExists(mDcmDir)) {
                bDcmFolderExists = true;
            }
            string pathToInstance = ConfigManager.Instance.PathToInstanceSettings(instanceID);
            XMLSettings.Settings xs = new XMLSettings.Settings(string.Empty, pathToInstance);
            xs.SaveSettingStr("Instance",
                "DCMFolder",
                bDcmFolderExists.ToString());
        }

        /// <summary>
        /// Retrieve the Maximum # of Revisions and the Archive Configuration
        /// of the job with the instanceID specified.
        /// </summary>
        /// <param name="instanceID"></param>
        public void GetRevisions(string instanceID) {
            // Copies the revision count and the revisions switch from the store's .jim file into
            // ProviderSettings in the local instance settings. The defaults 2 and True are saved
            // when there is no .jim file or it cannot be read.
            string num_rev = "2";
            string revisions_on = Boolean.TrueString;

            string jim = GetJIM();
            if (jim != string.Empty) {
                string jobID = Path.GetFileNameWithoutExtension(jim);
                string pathToJIMInStore = AppendPath(mUserDir, jobID + ".jim");
                XmlDocument xmldoc = new XmlDocument();
                using (MemoryStream mem = new MemoryStream()) {
                    try {
                        DoGetFile(pathToJIMInStore, mem);
                        mem.Seek(0, SeekOrigin.Begin);
                        xmldoc.Load(mem);
                        // Elements are found anywhere in the document with descendant::, and their
                        // inner XML is taken as the value. A missing element keeps the default.
                        XmlElement cur = (XmlElement)xmldoc.SelectSingleNode("descendant::revisions");
                        if (null != cur)
                            num_rev = cur.InnerXml;

                        cur = (XmlElement)xmldoc.SelectSingleNode("descendant::revisions_enabled");
                        if (null != cur)
                            revisions_on = cur.InnerXml;
                    } catch (Exception e) {
                        // A read or parse failure is logged only, and the defaults set above are
                        // saved below.
                        DBG.ERROR("### RewritableFileStore2::GetRevisions() - Error accessing file " +
                            pathToJIMInStore + ", Error = " + e.ToString());
                    }
                }
            }

            // The instance folder is created first so the settings file can be written under it.
            string instanceDir = ConfigManager.Instance.PathToInstance(instanceID);
            if (!Directory.Exists(instanceDir))
                IOPermissions.CreateDirectory(instanceDir);

            string pathToInstance = ConfigManager.Instance.PathToInstanceSettings(instanceID);
            XMLSettings.Settings xs = new XMLSettings.Settings(string.Empty, pathToInstance);
            xs.SaveSettingStr("ProviderSettings",
                "revisions",
                num_rev);

            xs.SaveSettingStr("ProviderSettings",
                "revisions_enabled",
                revisions_on);
        }

        /// <summary>
        /// Saves some settings from the old schedule into the new
        /// instance settings file.
        /// </summary>
        /// <param name="instanceID"></param>
        public void SaveOldScheduleInfo(string instanceID) {
            // Restores the four schedule values that PutIdentifierFile writes into the .jim file,
            // copying them into the Instance section of local settings. The defaults False, False,
            // 0 and empty are used when the file or an element is missing.
            string backupFromNASVal = Boolean.FalseString;
            string scheduledBackupVal = Boolean.FalseString;
            string pauseIndexVal = "0";
            string pauseUntilTimeVal = String.Empty;

            string jim = GetJIM();
            if (jim != string.Empty) {
                string jobID = Path.GetFileNameWithoutExtension(jim);
                string pathToJIMInStore = AppendPath(mUserDir, jobID + ".jim");
                XmlDocument xmldoc = new XmlDocument();
                using (MemoryStream mem = new MemoryStream()) {
                    try {
                        DoGetFile(pathToJIMInStore, mem);
                        mem.Seek(0, SeekOrigin.Begin);
                        xmldoc.Load(mem);
                        XmlElement cur = (XmlElement)xmldoc.SelectSingleNode("descendant::BackupFromNAS");
                        if (null != cur)
                            backupFromNASVal = cur.InnerXml;

                        cur = (XmlElement)xmldoc.SelectSingleNode("descendant::ScheduledBackup");
                        if (null != cur)
                            scheduledBackupVal = cur.InnerXml;

                        cur = (XmlElement)xmldoc.SelectSingleNode("descendant::PauseIndex");
                        if (null != cur)
                            pauseIndexVal = cur.InnerXml;

                        cur = (XmlElement)xmldoc.SelectSingleNode("descendant::PauseUntilTime");
                        if (null != cur)
                            pauseUntilTimeVal = cur.InnerXml;
                    } catch (Exception e) {
                        DBG.ERROR("### RewritableFileStore2::SaveOldScheduleInfo() - Error accessing file " +
                            pathToJIMInStore + ", Error = " + e.ToString());
                    }
                }
            }

            string instanceDir = ConfigManager.Instance.PathToInstance(instanceID);
            if (!Directory.Exists(instanceDir))
                IOPermissions.CreateDirectory(instanceDir);

            string pathToInstance = ConfigManager.Instance.PathToInstanceSettings(instanceID);
            XMLSettings.Settings xs = new XMLSettings.Settings(string.Empty, pathToInstance);
            xs.SaveSettingStr("Instance",
                "BackupFromNAS",
                backupFromNASVal);

            xs.SaveSettingStr("Instance",
                "ScheduledBackup",
                scheduledBackupVal);

            xs.SaveSettingStr("Instance",
                "PauseIndex",
                pauseIndexVal);

            xs.SaveSettingStr("Instance",
                "PauseUntilTime",
                pauseUntilTimeVal);
        }

        /// <summary>
        /// Retrieves up to jim file in _user dir, only one should be in the _user dir
        /// w/any type of consumer.  If there are more they are most likely left over from a
        /// client job id change 
        /// </summary>
        /// <returns></returns>
        public virtual string GetJIM() {
            // Lists *.jim in the job folder through LongPathDirectory. No match gives an empty
            // string; several matches are logged, and then the first listed path is returned, as
            // with a single match.
            string[] files = LongPathDirectory.GetFiles(mUserDir, "*.jim");

            if (files.Length > 1) {
                DBG.ERROR("### RewritableFileStore2::GetJIM() - Found multiple jim files at " + mUserDir);
                foreach (string f in files) {
                    DBG.ERROR("\t" + f);
                }
            } else if (files.Length == 0) {
                return string.Empty;
            }
            return files[0];
        }

        #region restore commands

        /// <summary>
        /// Restores a given fi to the provided restore location, decrypts if necessary
        /// </summary>
        /// <param name="filePath"></param>
        /// <param name="fInstance"></param>
        /// <param name="restoreFilePath"></param>
        /// <param name="encryptionKeys"></param>
        /// <returns></returns>
        public ResultCode Restore(string filePath, FileInstance fInstance, string restoreFilePath, ArrayList encryptionKeys) {
            // Restores into a temp file first and moves it over restoreFilePath only on success.
            // An existing destination is copied aside beforehand and moved back if anything fails.
            // A normal return always carries Success, and every failure is rethrown.
            Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo(Branding.Instance.Language);

            ResultCode rc = ResultCode.GeneralError;
            string resultMsg = "";
            string destinationTempFile = string.Empty;
            string tempFile = string.Empty;
            FileAttributes destAtts = FileAttributes.Normal;
            bool isMoved = false;

            try {
                MDriveInfo driveInfo = new MDriveInfo(Path.GetDirectoryName(restoreFilePath));
                if (null != driveInfo) {
                    // Example: a 5,000-byte instance with 4,000 bytes free on the target drive
                    // throws OutOfSpaceException before anything is written.
                    long storeRemainingBytes = (long)driveInfo.FreeSpace;
                    if (fInstance.Length > storeRemainingBytes) {
                        DBG.ERROR(string.Format("### RewritableFileStore2::Restore() - file length ({0}) > drive space ({1})",
                            fInstance.Length, storeRemainingBytes));
                        throw new OutOfSpaceException();
                    }
                }
                // The backup copy is taken with File.Copy, so the destination file itself stays in
                // place until the move below replaces it.
                if (File.Exists(restoreFilePath)) {
                    try {
                        destinationTempFile = Path.GetTempFileName();
                        File.Copy(restoreFilePath, destinationTempFile, true);
                    } catch (Exception ex) {
                        resultMsg = (string)this.resourcesFormStrings.GetString("CannotWriteToDest.Text");
                        throw new RestoreException(resultMsg + " - " + ex.Message);
                    }
                    // The original attributes are saved for the rollback, and the copy is set to
                    // Normal so that a read-only or hidden copy can still be moved back or
                    // deleted.
                    destAtts = File.GetAttributes(destinationTempFile);
                    File.SetAttributes(destinationTempFile, FileAttributes.Normal);
                }
                // The restore target is a fresh local temp file, not the real destination.
                tempFile = Path.GetTempFileName();
                bool ret = RestoreAFile(fInstance, tempFile, encryptionKeys);
                if (ret) {
                    // TT 3123 - set temp file to normal attributes so move above destinationTempFile will succeed,
                    //           then try to reset on destinationTempFile below
                    FileAttributes inProgressFileAttributes = File.GetAttributes(tempFile);
                    File.SetAttributes(tempFile, FileAttributes.Normal);
                    // Success needs both a true result from MoveFile and the file being present
                    // afterwards. The backup copy is deleted only in that case.
                    isMoved = IOPermissions.MoveFile(tempFile, restoreFilePath);

                    if (isMoved && File.Exists(restoreFilePath)) {
                        File.SetAttributes(restoreFilePath, inProgressFileAttributes);
                        if (File.Exists(destinationTempFile)) {
                            File.Delete(destinationTempFile);
                        }
                        rc = ResultCode.Success;
                    } else {
                        resultMsg = (string)this.resourcesFormStrings.GetString("CannotWriteToDest.Text");
                        throw new RestoreException(resultMsg + " - " + restoreFilePath);
                    }
                } else {
                    resultMsg = (string)this.resourcesFormStrings.GetString("CannotWriteToDest.Text");
                    throw new RestoreException(resultMsg + " - " + restoreFilePath);
                }
            } catch (ProviderException pEx) {
                // Both handlers keep the message and rethrow the same exception, so the finally
                // block's rollback runs and the caller still sees the first error.
                resultMsg = pEx.Message;
                throw;
            } catch (Exception e) {
                resultMsg = e.Message;
                throw;
            }
            finally {
                try {
                    // Rollback runs only when rc is not Success. A destination that was already
                    // replaced is deleted, and the saved copy is moved back with its original
                    // attributes.
                    if (rc != ResultCode.Success) {
                        if (isMoved && File.Exists(restoreFilePath)) {
                            File.SetAttributes(restoreFilePath, FileAttributes.Normal);
                            File.Delete(restoreFilePath);
                        }
                        if (File.Exists(destinationTempFile)) {
                            IOPermissions.MoveFile(destinationTempFile, restoreFilePath);
                            File.SetAttributes(restoreFilePath, destAtts);
                        }
                    }
                    // The temp file is removed in every case. Clean-up errors are logged, not
                    // thrown, so they cannot replace an exception already on its way out.
                    if (File.Exists(tempFile)) {
                        File.SetAttributes(tempFile, FileAttributes.Normal);
                        File.Delete(tempFile);
                    }
                } catch (Exception exDel) {
                    DBG.ERROR("### RewritableFileStore::Restore() - finally try-catch block - " + exDel.ToString());
                }
            }
            return rc;
        }

        /// <summary>
        /// Restores a given fi to the given restore location, decrypts if necessary
        /// </summary>
        /// <param name="inst"></param>
        /// <param name="restoreFilePath"></param>
        /// <param name="encryptionKeys"></param>
        private bool RestoreAFile(FileInstance inst, string restoreFilePath, ArrayList encryptionKeys) {
            // Writes one stored instance to restoreFilePath, decrypting it when its metadata says
            // encrypted, then applies the client's times and attributes. It either returns true or
            // throws.
            StoreFileInstance info = this.GetInstanceInfo(inst);

            // An instance with no matching metadata throws GalvilixException rather than returning
            // false.
            if (null == info) {
                string resultMsg = (string)this.resourcesFormStrings.GetString("CannotFindBackupInfoForFile.Text");
                DBG.ERROR("### RewritableFileStore2::Restore() - " + resultMsg + inst.ToString());
                throw new GalvilixException(resultMsg + inst.Name + ", ID = " + inst.InstanceID);
            }

            bool success = false;
            if (info.Encrypted) {
                success = false;
                // Encrypted data is first downloaded as it is into a temp file, then decrypted
                // from there into restoreFilePath.
                string tmpFile = FileUtilities.GetTempFile();
                Stream tmpStream = null;
                try {
                    using (tmpStream = File.OpenWrite(tmpFile)) {
                        this.GetInstance(info, tmpStream);
                        tmpStream.Close();
                    }
                    string encryptionKey = string.Empty;
                    // Keys are tried in list order, and the loop stops at the first one that
                    // decrypts. An empty list leaves success false, which ends in a
                    // CryptographicException.
                    foreach (string skey in encryptionKeys) {
                        // A null or empty entry stands for the key loaded from the store. If no
                        // key is loaded either, ConfigurationException is thrown.
                        if (skey == null || skey == string.Empty) {
                            encryptionKey = this.GetEncryptionKey();
                        } else {
                            encryptionKey = skey;
                        }
                        if (encryptionKey.Length == 0) {
                            throw new ConfigurationException("No encryption key!");
                        }
                        try {
                            FileUtilities.Decrypt(tmpFile, restoreFilePath, encryptionKey);
                            success = true;
                            break;
                        } catch (CryptographicException) {
                            // We will try by decrypting it with the old Product key.
                            // or if not, with the dummy one
                            try {
                                // After a caller key fails, the product key is tried, or a fixed
                                // fallback key when no product key is configured. If that also
                                // fails, the loop moves on to the next caller key.
                                string key = ConfigManager.Instance.ProductKey;
                                if (key.Length == 0) {
                                    DBG.VERBOSE("RewritableFileStore2::RestoreAFile() - No Product Key.  Using generic encryption key");
                                    key = "DUMMYAA000-0000-1111-2222-3333-4444";
                                }
                                FileUtilities.Decrypt(tmpFile, restoreFilePath, key);
                                success = true;
                                break;
                            } catch (CryptographicException) {
                            }
                        }
                    }
                    if (!success) {
                        throw new CryptographicException();
                    }

                } finally {
                    // The downloaded ciphertext temp file is released even when decryption throws.
                    FileUtilities.ReleaseTempFile(tmpFile);
                }
            } else {
                // Cleartext data is streamed straight into restoreFilePath.
                using (Stream destFile = File.OpenWrite(restoreFilePath)) {
                    this.GetInstance(info, destFile);
                    destFile.Close();
                }
            }

            try {
                // Times are kept in UTC on the instance and converted to local time for the file
                // API. Failures to set times or attributes are logged only, so the restore still
                // counts as done.
                File.SetCreationTime(restoreFilePath, inst.CreationTimeUtc.ToLocalTime());
                File.SetLastWriteTime(restoreFilePath, inst.LastWriteTimeUtc.ToLocalTime());
            } catch (Exception e) {
                DBG.VERBOSE("RewritableFilesStore2::RestoreAFile() - Error setting restored file's created/last modified time: " + e.ToString());
            }

            try {
                File.SetAttributes(restoreFilePath, inst.Attributes);
            } catch (Exception e) {
                DBG.VERBOSE("RewritableFileStore2::RestoreAFile() - Error setting restored file's attributes: " + e.ToString());
            }

            return true;
        }

        #endregion

        #region client file info
        /// <summary>
        /// Takes a fi and looks for corresponding dcm file to get extra info.  Calls DoGetInstanceInfo() to find
        /// the metadata.
        /// </summary>
        /// <param name="fi"></param>
        /// <returns></returns>
        public StoreFileInstance GetInstanceInfo(FileInstance fi) {
            // Turns a client-side instance into its store metadata by searching the metadata files
            // near its store path. DoGetInstanceInfo decides which one matches.
            lock (this.mSyncRoot) {
                string storePath = this.ConvertClientPathToStorePath(fi);
                if (this.bDcmFolderExists) {
                    if (storePath.StartsWith(mDcmDir) == false) {
                        storePath = storePath.Replace(mUserDir, mDcmDir);
                    }
                }
                return this.DoGetInstanceInfo(storePath, fi);
            }
        }

        /// <summary>
        /// Retrieves the latest instance info for a given fi via its metadata file
        /// </summary>
        /// <param name="fi"></param>
        /// <returns></returns>
        public StoreFileInstance GetLatestInstanceInfo(FileInstance fi) {
            // Reads the latest-instance metadata directly by name instead of searching. fi.Name is
            // used as the path; FTP stores switch backslashes to slashes and use no dot prefix.
            lock (this.mSyncRoot) {
                string clientPath = fi.Name;
                if (this is FTPFileStore2) {
                    clientPath = clientPath.Replace(@"\", "/");
                }
                string dirPath = GetDirectoryName(clientPath);
                string fileName = GetFileName(clientPath);
                // Example on a non-FTP store: C:\docs\a.txt gives C:\docs\.a.txt.dcm, the dotted
                // name the store methods give the latest metadata.
                if (!(this is FTPFileStore2)) fileName = "." + fileName;
                string fileInPath = AppendPath(dirPath, fileName + ".dcm");
                if (this.bDcmFolderExists) {
                    if (clientPath.StartsWith(mDcmDir) == false) {
                        fileInPath = fileInPath.Replace(mUserDir, mDcmDir);
                    }
                }
                return this.GetFileInstance(fileInPath);
            }
        }
        #endregion client file info

        #region directory commands

        /// <summary>
        /// Creates a directory for the given dir path in the store
        /// </summary>
        /// <param name="dirPath"></param>
        public void CreateDirectory(string dirPath) {
            // Creates the store folder for a client folder. A store path over 235 characters is
            // skipped without an error, so the caller cannot tell the folder was not created.
            lock (this.mSyncRoot) {
                bool ok = this.EnsureConnected();
                if (!ok) {
                    return;
                }

                FileInstance tmpsfi = new FileInstance(dirPath);
                string storePath = this.ConvertClientPathToStorePath(tmpsfi);
                if (storePath.Length > 235) {
                    return;
                }
                this.EnsurePathExists(storePath);
            }
        }

        /// <summary>
        /// Retrieves a list of the directories from a given dir path in the store
        /// </summary>
        /// <param name="dirPath"></param>
        public string[] EnumDirectories(string dirPath) {
            // Lists the subfolders of the store folder for a client folder, redirected into _dcm
            // when that folder exists. An empty dirPath lists the job root, whose names are turned
            // back into client roots.
            lock (this.mSyncRoot) {
                bool ok = this.EnsureConnected();
                if (!ok) {
                    return new string[0];
                }
                FileInstance tmpsfi = new FileInstance(dirPath);
                string storePath = this.ConvertClientPathToStorePath(tmpsfi);

                if (this.bDcmFolderExists) {
                    // The length check keeps paths shorter than the job folder, such as the base
                    // folder, from being redirected.
                    if ((storePath.Length >= mUserDir.Length) &&
                        (storePath.StartsWith(mDcmDir) == false)) {
                        storePath = storePath.Replace(mUserDir, mDcmDir);
                    }
                }

                string[] tmp = DoEnumDirectories(storePath);

                if (dirPath.Length == 0) {
                    for (int i = 0; i < tmp.Length; i++) {
                        StringBuilder dirName = new StringBuilder(tmp[i]);
                        // Drive folders are two characters ending in '_', so C_ becomes C:\. Any
                        // other root name except _dcm is taken as a network name, so server
                        // becomes \\server\.
                        if (dirName.ToString().Length == 2 && dirName.ToString().EndsWith("_")) {
                            dirName.Replace("_", ":");
                            dirName.Append(@"\");
                            tmp[i] = dirName.ToString();
                        } else {
                            if (dirName.ToString() != "_dcm") {
                                dirName.Insert(0, @"\\");
                                dirName.Append(@"\");
                                tmp[i] = dirName.ToString();
                            }
                        }
                    }
                }
                return tmp;
            }
        }

        /// <summary>
        /// Recursively search the dir for a job and get all of the paths to files(and files lower than dir)
        /// </summary>
        /// <param name="dirPath">directory or file to search</param>
        /// <returns>an array of paths to files lower than dir</returns>
        public string[] EnumAllFiles(string dirPath) {
            // Recursively collects client-style paths for every file listed under a folder.
            // dirPath is first made relative to the job folder. A dirPath that is a prefix of the
            // job folder, meaning the job root or a folder above it, stands for the whole job.
            if ((this is FTPFileStore2) || (mUserDir.StartsWith(@"\\") == true)) {
                if (mUserDir.StartsWith(dirPath)) {
                    dirPath = string.Empty;
                } else if (dirPath.StartsWith(mUserDir)) {
                    dirPath = dirPath.Remove(0, mUserDir.Length);
                    if (dirPath.StartsWith(@"\") == true) {
                        dirPath = dirPath.Remove(0, 1);
                    }
                }
            } else {
                // Outside FTP and UNC job folders, the job root becomes mUserDir itself, which
                // EnumFiles and EnumDirectories then convert like any other path. In the branch
                // above, it becomes an empty relative path.
                if (mUserDir.StartsWith(dirPath) == true) {
                    dirPath = mUserDir;
                } else if (dirPath.StartsWith(mUserDir) == true) {
                    dirPath = dirPath.Remove(0, mUserDir.Length);
                    if (dirPath.StartsWith(@"\") == true) {
                        dirPath = dirPath.Remove(0, 1);
                    }
                }
            }

            string dirName = dirPath.Replace(":", "_");
            string parentDir = AppendPath(this.mUserDir, dirName);

            // The _dcm swap applies only to paths at least as long as the job folder, so a
            // relative path left by the steps above is passed on unchanged.
            if (true == this.bDcmFolderExists) {
                if ((dirPath.Length >= this.mUserDir.Length) &&
                    (false == dirPath.StartsWith(this.mDcmDir))) {
                    dirPath = dirPath.Replace(this.mUserDir, this.mDcmDir);
                }
            }
            ArrayList results = new ArrayList();
            string[] files = new string[0];
            // A failure listing files is logged and treated as an empty folder. Subfolder listing
            // errors are not caught here, so they end the walk.
            try {
                files = EnumFiles(dirPath);
            } catch (Exception exEnum) {
                DBG.ERROR("RewritableFileStore2::EnumAllFiles - Error occured for " + dirPath + " " + exEnum.ToString());
            }

            foreach (string file in files) {
                string pathToFile = file;
                // A leading dot is removed from each name, so a dotted metadata name like
                // .a.txt.dcm appears as a.txt.dcm under the parent folder.
                if (pathToFile.StartsWith(".")) {
                    pathToFile = pathToFile.Remove(0, 1);
                }
                pathToFile = AppendPath(parentDir, pathToFile);
                results.Add(pathToFile);
            }

            // Each subfolder is joined to the unmodified dirPath and walked with a fresh call.
            // That call takes the lock again for its own listings, and this method holds no lock
            // between them.
            string[] dirs = EnumDirectories(dirPath);

            foreach (string dir in dirs) {
                results.AddRange(EnumAllFiles(AppendPath(dirPath, dir)));
            }
            // Each call collects its own files and those returned by the recursive calls, and that
            // list is returned.
            return (string[])results.ToArray(typeof(string));
        }

        /// <summary>
        /// Retrieves a list of the files from a given directory path
        /// </summary>
        /// <param name="dirPath"></param>
        public string[] EnumFiles(string dirPath) {
            // Lists file names in the store folder for a client folder, redirected into _dcm when
            // that folder exists. Returns an empty array when disconnected.
            lock (this.mSyncRoot) {
                bool ok = this.EnsureConnected();
                if (!ok) {
                    return new string[0];
                }

                FileInstance tmpsfi = new FileInstance(dirPath);
                string storePath = this.ConvertClientPathToStorePath(tmpsfi);

                if (this.bDcmFolderExists) {
                    if (storePath.StartsWith(mDcmDir) == false) {
                        storePath = storePath.Replace(mUserDir, mDcmDir);
                    }
                }
                string[] files = DoEnumFiles(storePath);
                return files;
            }
        }
        /// <summary>
        /// Returns an array of FileInstances that pertain to the given file name.
        /// </summary>
        /// <param name="filePath"></param>
        /// <returns></returns>
        public StoreFileInstance[] EnumInstances(string filePath) {
            // Returns every parseable metadata file that DoEnumInstanceMetaFiles lists for a
            // client file, as instances. No _dcm redirection happens here.
            lock (this.mSyncRoot) {
                bool ok = this.EnsureConnected();
                if (!ok) {
                    return new StoreFileInstance[0];
                }
                FileInstance tmpsfi = new FileInstance(filePath);
                string storePath = this.ConvertClientPathToStorePath(tmpsfi);
                StoreFileInstance[] instances = this.DoEnumInstances(storePath);
                return instances;
            }
        }
        #endregion directory commands

        #region delete methods

        /// <summary>
        /// Deletes a version of a file that is stored in the store (client file info).
        /// </summary>
        /// <param name="instance"></param>
        public void DeleteInstance(FileInstance instance) {
            // A StoreFileInstance is used as given; any other instance is first resolved through
            // GetInstanceInfo. The deletion then asks for the previous instance to be promoted.
            lock (mSyncRoot) {
                bool ok = this.EnsureConnected();
                if (!ok) {
                    return;
                }
                StoreFileInstance sinstance = null;
                if (instance is StoreFileInstance) {
                    sinstance = instance as StoreFileInstance;
                } else {
                    sinstance = GetInstanceInfo(instance);
                }
                if (null == sinstance) {
                    throw new ArgumentException("no instance found");
                }
                this.DoDeleteInstance(sinstance, true);
            }
        }

        /// <summary>
        /// Deletes the last instance in EnumInstances' order once more than minInstances exist.
        /// Example: with minInstances 2, three instances lose the third, which is returned; with
        /// two instances nothing is removed and null is returned.
        /// </summary>
        public FileInstance DeleteOldestInstance(string filePath, int minInstances) {
            StoreFileInstance instance = null;
            lock (mSyncRoot) {
                StoreFileInstance[] fiArray = this.EnumInstances(filePath);
                if (fiArray.Length > minInstances) {
                    instance = fiArray[fiArray.Length - 1];
                    this.DeleteInstance(instance);
                }
            }
            return instance;
        }

        /// <summary>
        /// Deletes a file from the store.
        /// </summary>
        /// <param name="filePath"></param>
        public void DeleteFile(string filePath, long fileID) {
            lock (this.mSyncRoot) {
                bool ok = this.EnsureConnected();
                if (!ok) {
                    return;
                }

                FileInstance tmpsfi = new FileInstance(filePath);
                // FileID is copied onto the probe instance before ConvertClientPathToStorePath
                // sees it. Delete errors are logged, not thrown.
                tmpsfi.FileID = fileID;
                string storePath = this.ConvertClientPathToStorePath(tmpsfi);
                try {
                    this.DoDeleteFile(storePath);
                } catch (Exception e) {
                    DBG.ERROR("### RewritableFileStore2::DeleteFile() - Error deleting file: " + storePath);
                    DBG.ERROR("### RewritableFileStore2::DeleteFile() - " + e.ToString());
                }
            }
        }

        /// <summary>
        /// Deletes all instances of the files from the given dir path
        /// </summary>
        /// <param name="dirPath"></param>
        public void DeleteDirectory(string dirPath) {
            // Deletes every file the local manifest lists under the client folder, then removes
            // the folder's store path through DoDeleteDirectory.
            lock (this.mSyncRoot) {
                bool ok = this.EnsureConnected();
                if (!ok) {
                    return;
                }
                this.DoDeleteDirectory(dirPath);
            }
        }
        #endregion delete methods
        #endregion

        #region private helper methods

        #region private file store ops

        /// <summary>
        /// Returns the metadata file path for a given store file path.
        /// </summary>
        /// <param name="filePath"></param>
        /// <returns></returns>
        protected string GetMetaPathForFile(string filePath) {
            string metaFilePath = filePath;
            if (false == filePath.EndsWith(".dcm")) {
                metaFilePath = filePath + ".dcm";
            }
            if (!(this is FTPFileStore2)) {
                string fileName = GetFileName(metaFilePath);
                string directoryName = GetDirectoryName(metaFilePath);
                metaFilePath = AppendPath(directoryName, "." + fileName);
            }
            return metaFilePath;
        }

        /// <summary>
        /// When a folder moves from oldStore to newStore, this moves the stored versions of files
        /// whose old or new store path ends in .ptl, using the local manifest to find them. Each
        /// version's data and metadata are moved and the metadata rewritten. Only versions where
        /// both moves happened are returned; for encrypted data, an unchanged path counts as moved.
        /// </summary>
        protected StoreFileInstance[] MovePTLFiles(string oldStore, string newStore) {
            ArrayList arrayList = new ArrayList();
            string oldDir = this.ConvertStorePathToClientPath(oldStore);
            string newDir = this.ConvertStorePathToClientPath(newStore);

            // The manifest is walked with client paths, so both store folders are converted first.
            FileInstance[] flist = this.EnumAllFilesFromManifest(oldDir);

            foreach (FileInstance fi in flist) {
                string fiStorePath = this.ConvertClientPathToStorePath(fi);
                StoreFileInstance sfiFile = new StoreFileInstance(fi);
                sfiFile.Name = fi.Name.Replace(oldDir, newDir);
                string sfiStorePath = this.ConvertClientPathToStorePath(sfiFile);

                // Files with no .ptl suffix on either their old or new store path are skipped
                // entirely.
                if (fiStorePath.EndsWith(".ptl") || sfiStorePath.EndsWith(".ptl")) {
                    int posPTL = ".ptl".Length;

                    string oldPathPart = GetDirectoryName(fiStorePath);
                    string oldFilePart = GetFileName(fiStorePath);
                    // .ptl and then the real extension are removed to get a base name:
                    // report.doc.ptl gives report, so searchOldPath becomes <old folder>\report.
                    // The new path is reduced the same way.
                    if (oldFilePart.EndsWith(".ptl")) {
                        oldFilePart = oldFilePart.Substring(0, oldFilePart.Length - posPTL);
                    }
                    oldFilePart = Path.GetFileNameWithoutExtension(oldFilePart);
                    string searchOldPath = AppendPath(oldPathPart, oldFilePart);

                    string newPathPart = GetDirectoryName(sfiStorePath);

                    string newFilePart = GetFileName(sfiStorePath);
                    if (newFilePart.EndsWith(".ptl")) {
                        newFilePart = newFilePart.Substring(0, newFilePart.Length - posPTL);
                    }
                    newFilePart = Path.GetFileNameWithoutExtension(newFilePart);
                    string searchNewPath1 = AppendPath(newPathPart, newFilePart);


                    // The old file's versions are enumerated from its store path before anything
                    // moves.
                    StoreFileInstance[] sfiVersions = this.EnumInstances(fiStorePath);

                    foreach (StoreFileInstance sfi in sfiVersions) {
                        bool bFileMoved = false;
                        bool bMetaMoved = false;

                        string sfiVersionStorePath = this.RelativeToAbsolutePath(sfi.StoreLocation);
                        // The old base name is swapped for the new one anywhere in the version's
                        // path, so timestamped names such as report@<time>.doc follow the rename.
                        string sfiVersionNewPath = sfiVersionStorePath.Replace(searchOldPath, searchNewPath1);
                        // Cleartext paths get the .ptl suffix added or removed to match the new
                        // name. For encrypted data, an unchanged path counts as already moved.
                        if (sfi.Encrypted == false) {
                            if (sfiStorePath.EndsWith(".ptl")) {
                                if (false == sfiVersionNewPath.EndsWith(".ptl")) {
                                    sfiVersionNewPath += ".ptl";
                                }
                            } else if (sfiVersionNewPath.EndsWith(".ptl") == true) {
                                sfiVersionNewPath = sfiVersionNewPath.Substring(0, sfiVersionNewPath.Length - posPTL);
                            }
                        } else {
                            if (sfiVersionStorePath == sfiVersionNewPath) {
                                bFileMoved = true;
                            }
                        }

                        StoreFileInstance newSFIVersion = new StoreFileInstance(sfi);
                        newSFIVersion.Name = sfiFile.Name;
                        newSFIVersion.FileID = fi.FileID;
                        newSFIVersion.Encrypted = sfi.Encrypted;
                        newSFIVersion.StoreLocation = this.AbsoluteToRelativePath(sfiVersionNewPath);

                        // The target folder is created first. A failed move is logged and leaves
                        // bFileMoved false, so that version is not returned.
                        if (sfiVersionStorePath != sfiVersionNewPath) {
                            try {
                                // make sure new dir exists, file exists already isn't a problem
                                this.EnsurePathExists(GetDirectoryName(sfiVersionNewPath));
                                this.DoMoveFile(sfiVersionStorePath, sfiVersionNewPath);
                                bFileMoved = true;
                            } catch (Exception exFile) {
                                Galvilix.Utility.DBG.VERBOSE("### RewritableFileStore2::MovePTLFiles() - Error moving file - old file = " +
                                    sfiVersionStorePath + ", new file = " + sfiVersionNewPath + " - " + exFile.ToString());
                            }
                        }

                        string oldMetaPath = sfi.MetaDataLocation;
                        string newMetaPath = string.Empty;

                        // Encrypted metadata is renamed by swapping the dotted base names and
                        // adjusting the .ptl.dcm suffix. Cleartext metadata is rebuilt from the
                        // new data path with GetMetaPathForFile.
                        if (sfi.Encrypted == true) {
                            string searchOldMetaPath = AppendPath(oldPathPart, "." + oldFilePart);
                            string searchNewMetaPath = AppendPath(newPathPart, "." + newFilePart);
                            newMetaPath = oldMetaPath.Replace(searchOldMetaPath, searchNewMetaPath);
                            if (sfiStorePath.EndsWith(".ptl")) {
                                if (false == newMetaPath.EndsWith(".ptl.dcm"))
                                    newMetaPath = newMetaPath.Insert(newMetaPath.Length - ".dcm".Length, ".ptl");
                            } else {
                                if (newMetaPath.EndsWith(".ptl.dcm") == true)
                                    newMetaPath = newMetaPath.Replace(".ptl.dcm", ".dcm");
                            }
                        } else {
                            newMetaPath = GetMetaPathForFile(sfiVersionNewPath);
                        }
                        if (oldMetaPath != newMetaPath) {
                            try {
                                // After the move, the metadata is rewritten with the new locations
                                // through UpdateMetaDataFile, which removes the file and writes it
                                // again.
                                this.DoMoveFile(oldMetaPath, newMetaPath);
                                newSFIVersion.MetaDataLocation = newMetaPath;
                                this.UpdateMetaDataFile(newSFIVersion);
                                bMetaMoved = true;
                            } catch (Exception exMetaFile) {
                                Galvilix.Utility.DBG.VERBOSE("### RewritableFileStore2::MovePTLFiles() - Error moving dcm file - old file = " +
                                    oldMetaPath + ", new file = " + newMetaPath + " - " + exMetaFile.ToString());
                            }
                        }

                        if (bFileMoved & bMetaMoved) {
                            arrayList.Add(newSFIVersion);
                        }
                    }
                }
            }
            return (StoreFileInstance[])arrayList.ToArray(typeof(StoreFileInstance));
        }

        #region move methods
        /// <summary>
        /// Converts both client paths to store paths and hands them to DoMoveFile. Returns silently
        /// when disconnected.
        /// </summary>
        public void MoveFile(string sourceFile, string destFile) {
            lock (this.mSyncRoot) {
                bool ok = this.EnsureConnected();
                if (!ok) {
                    return;
                }

                FileInstance tmpsfi = new FileInstance(sourceFile);
                string sourceStorePath = this.ConvertClientPathToStorePath(tmpsfi);
                tmpsfi = new FileInstance(destFile);
                string destStorePath = this.ConvertClientPathToStorePath(tmpsfi);
                this.DoMoveFile(sourceStorePath, destStorePath);
            }
        }

        /// <summary>
        /// Folder counterpart of MoveFile: both client folders are converted to store paths and
        /// handed to DoMoveDirectory.
        /// </summary>
        public void MoveDirectory(string sourceDir, string destDir) {
            lock (this.mSyncRoot) {
                bool ok = this.EnsureConnected();
                if (!ok) {
                    return;
                }
                FileInstance tmpsfi = new FileInstance(sourceDir);
                string sourceStorePath = this.ConvertClientPathToStorePath(tmpsfi);
                tmpsfi = new FileInstance(destDir);
                string destStorePath = this.ConvertClientPathToStorePath(tmpsfi);
                this.DoMoveDirectory(sourceStorePath, destStorePath);
            }
        }

        #endregion move methods

        /// <summary>
        /// The space queries pass straight to the subclass without locking or connecting first.
        /// </summary>
        public ulong GetUsedSpace() {
            return DoGetUsedSpace();
        }

        public ulong GetAvailableSpace() {
            return DoGetAvailableSpace();
        }

        public SpaceInfo GetSpaceInfo() {
            return DoGetSpaceInfo();
        }

        /// <summary>
        /// Initializes the destination store structure with the given owner token and encryption key
        /// </summary>
        /// <param name="hashProductKey"></param>
        /// <param name="createDCM"></param>
        public void InitJob(string hashProductKey, string password, string productKey) {
            // Same as the full overload, without creating a _dcm folder.
            InitJob(hashProductKey, password, productKey, false);
        }

        /// <summary>
        /// Connects, builds the folder layout and ReadMe files, and disconnects again. With a
        /// password, a data key is chosen and wrapped with a key derived from that password, and
        /// the hex of the wrapped key goes into ReadMe.xml. Without one, EnsureBaseStructure gets
        /// null and the ReadMe's key element stays empty.
        /// </summary>
        public void InitJob(string hashProductKey, string password, string productKey, bool createDCM) {
            mOwnerToken = hashProductKey;
            lock (mSyncRoot) {
                DoConnect();
                byte[] encPass = null;
                byte[] encEncPass = null;
                byte[] passSalt = null;
                if (password != null && password.Length > 0) {
                    // A new store (version 0.x, from an empty destination) or one at 2.5 or above
                    // gets a fresh key derived from the password mixed with the current UTC file
                    // time. Nonzero versions below 2.5 use the product key's ASCII bytes as the
                    // data key instead.
                    Version storeVersion = GetStoreVersion();

                    // version 2+ backup job
                    if (storeVersion >= mStoreVersion || storeVersion.Major == 0) {

                        Galvilix.Utility.Encryptor.GetEncryptionKeyAndSalt(
                            String.Format("{0}{1}", password, DateTime.UtcNow.ToFileTime()),
                            out encPass, out passSalt);

                        DBG.INFO("RewritableFileStore2::InitJob() - v2 backup plan, generated encryption key");

                    } else {

                        // v1 backup job
                        encPass = Encoding.ASCII.GetBytes(productKey);

                        DBG.INFO("RewritableFileStore2::InitJob() - Reactivating a v1 backup plan, used provided encryption key");

                    }

                    byte[] passKey;
                    Galvilix.Utility.Encryptor.GetEncryptionKeyAndSalt(
                        password,
                        out passKey,
                        out passSalt);

                    // The data key is encrypted with the password-derived key. Connect and
                    // IsPasswordValid later reverse this with Encryptor.DecryptKey.
                    encEncPass = Encryptor.EncryptBytes(encPass, passKey);
                }

                EnsureBaseStructure(encEncPass == null ? null : HexToByteArray.HexEncoding.ToString(encEncPass), createDCM);
                // The store is left disconnected; later operations reconnect through
                // EnsureConnected.
                DoDisconnect();
            }
        }


        /// <summary>
        /// Connects to store.
        /// Wrapper for overloaded method.
        /// </summary>
        /// <param name="userToken"></param>
        public bool Connect(string userToken) {
            // Connects with an empty password; the other overload describes how a wrapped key in
            // the ReadMe is then handled.
            return Connect(userToken, String.Empty);
        }

        /// <summary>
        /// Verifies that the store is compatible with this update
        /// </summary>
        /// <param name="userToken"></param>
        public bool Connect(string userToken, string password) {
            // The steps run in order: connect, check the version, take the owner token from the
            // ReadMe cached by the version check, then unwrap the data key from the job folder's
            // ReadMe. A version mismatch or a wrong password disconnects before throwing.
            lock (mSyncRoot) {
                mOwnerToken = userToken;
                bool bConnected = this.EnsureConnected();
                if (!bConnected) {
                    return false;
                }

                Version v = this.GetStoreVersion();
                if (false == this.IsStoreVersionCompatible(v)) {
                    DoDisconnect();
                    throw new VersionMismatchException("The selected store cannot be used because it was created by a different version.",
                        mStoreVersion, v);
                }

                // DoGetOwnerToken reads the cached ReadMe. GetStoreVersion has just loaded it from
                // the base folder, unless a document was already cached.
                mOwnerToken = GetOwnerToken();

                string keyHex = this.DoGetEncryptedKey();
                // A store with no wrapped key connects with any password and keeps whatever key
                // was loaded before.
                if (null != keyHex && keyHex.Length > 0) {
                    try {
                        byte[] key = Encryptor.DecryptKey(keyHex, password);
                        if (null == key) {
                            DoDisconnect();
                            throw new PasswordException("Invalid password");
                        }
                        mEncryptionKey = key;
                    } catch (CryptographicException) {
                        DoDisconnect();
                        throw new PasswordException("Invalid password");
                    }
                }
                return mConnected;
            }
        }

        /// <summary>
        /// Retrieves the current owner token used to heal a backup destination. 
        /// </summary>
        /// <returns></returns>
        public string GetOwnerToken() {
            // Reads OwnerToken from the cached ReadMe without loading anything; the result is
            // empty when nothing is cached.
            return DoGetOwnerToken();
        }

        /// <summary>
        /// Retrieves the current owner token used to heal a backup destination. 
        /// </summary>
        /// <returns></returns>
        public string GetOwnerToken(string userDir) {
            // Reads OwnerToken from the ReadMe of one job folder under the base folder, bypassing
            // the cache. A missing or unreadable file gives an empty string.
            string readmePath = AppendPath(AppendPath(mBaseDir, userDir), "ReadMe.xml");
            if (false == this.FileExists(readmePath)) {
                return string.Empty;
            }
            XmlDocument doc = new XmlDocument();
            using (MemoryStream stream = new MemoryStream()) {
                try {
                    this.DoGetFile(AppendPath(AppendPath(mBaseDir, userDir), "ReadMe.xml"), stream);
                    stream.Seek(0, SeekOrigin.Begin);
                    doc.Load(stream);
                } catch (Exception) {
                    DBG.ERROR("### RewritableFileStore2::GetOwnerToken() - Failed to load readme");
                    return string.Empty;
                }
            }

            string ownerToken = string.Empty;

            try {
                ownerToken = string.Empty;
                XmlElement tokenNode = (XmlElement)doc.SelectSingleNode("descendant::OwnerToken");
                if (null != tokenNode)
                    ownerToken = tokenNode.InnerXml;
                return ownerToken;
            } catch (XmlException) {
                DBG.INFO("RewritableFileStore2::GetOwnerToken() - No OwnerToken found in Job ReadMe");
            }

            return string.Empty;
        }

        /// <summary>
        /// Checks if the job is v1 by looking for a readme in the user directory
        /// </summary>
        /// <returns></returns>
        public bool IsV1Job() {
            // A job folder without ReadMe.xml is treated as version 1, so a job whose ReadMe is
            // missing for any other reason also counts as v1.
            string readmePath = AppendPath(mUserDir, "ReadMe.xml");
            return (false == this.FileExists(readmePath));
        }

        /// <summary>
        /// Checks if the job is v1 by looking for a readme in the user directory
        /// </summary>
        /// <returns></returns>
        public bool IsV1Job(string userDir) {
            string readmePath = AppendPath(AppendPath(mBaseDir, userDir), "ReadMe.xml");
            return (false == this.FileExists(readmePath));
        }

        /// <summary>
        /// Decides by the Encrypted flag of the first stored instance found depth-first in the
        /// job's subfolders. Returns false when disconnected or when no instance exists, and runs
        /// without the lock.
        /// </summary>
        public bool IsV1JobEncrypted(string jobName) {
            bool bConnected = this.EnsureConnected();
            if (!bConnected) {
                return false;
            }

            FileInstance info = new FileInstance(jobName);
            string storePath = this.ConvertClientPathToStorePath(info);

            string[] dirs = this.DoEnumDirectories(storePath);
            foreach (string dir in dirs) {
                // first file instance will do it 
                StoreFileInstance firstFile = FindFirstFileInstance(AppendPath(storePath, dir));
                if (firstFile != null)
                    return firstFile.Encrypted;
            }

            return false;
        }

        /// <summary>
        /// Check the job version of a file provider job
        /// </summary>
        /// <param name="userDir"></param>
        /// <returns></returns>
        public bool IsV2Job(string userDir) {
            // Connects first, then inverts IsV1Job. A disconnected store reports false here, while
            // IsV1Job itself never connects.
            bool bConnected = this.EnsureConnected();
            if (!bConnected) {
                return false;
            }

            return (false == this.IsV1Job(userDir));
        }

        /// <summary>
        /// Check if a version 2.0 job is encrypted
        /// </summary>
        /// <param name="userDir"></param>
        /// <returns></returns>
        public bool IsV2JobEncrypted(string userDir) {
            // A v2 job counts as encrypted when its ReadMe holds a non-empty EncryptionKey
            // element. A missing or unreadable ReadMe gives false.
            string readmePath = AppendPath(AppendPath(mBaseDir, userDir), "ReadMe.xml");
            if (false == this.FileExists(readmePath)) {
                return false;
            }

            XmlDocument doc = new XmlDocument();
            using (MemoryStream stream = new MemoryStream()) {
                try {
                    this.DoGetFile(AppendPath(AppendPath(mBaseDir, userDir), "ReadMe.xml"), stream);
                    stream.Seek(0, SeekOrigin.Begin);
                    doc.Load(stream);
                } catch (Exception) {
                    DBG.ERROR("### RewritableFileStore2::IsV2JobEncrypted() - Failed to load readme");
                    return false;
                }
            }

            try {
                string encryptionKey = string.Empty;
                XmlElement tokenNode = (XmlElement)doc.SelectSingleNode("descendant::EncryptionKey");
                if (null != tokenNode)
                    encryptionKey = tokenNode.InnerXml;
                return (encryptionKey.Length > 0);
            } catch (XmlException) {
                DBG.INFO("RewritableFileStore2::IsV2JobEncrypted() - No EncryptionKey found in user directory ReadMe");
            }
            return false;
        }

        /// <summary>
        /// Returns true only if there is an encryption key at the storage location.
        /// </summary>
        /// <returns></returns>
        public bool IsEncrypted() {
            // True whenever any key bytes are loaded, wherever they came from.
            return (false == (null == mEncryptionKey));
        }

        /// <summary>
        /// Fetches the encryption key from the readme file
        /// </summary>
        /// <returns></returns>
        public string GetEncryptionKey(string password) {
            // Unwraps the job ReadMe's key with the password; a failed unwrap is ignored and the
            // previously loaded key, if any, is returned. The key bytes are returned as ASCII
            // text, and an empty string means no key.
            string keyHex = DoGetEncryptedKey();
            if (keyHex != null && keyHex != string.Empty) {
                try {
                    mEncryptionKey = Encryptor.DecryptKey(keyHex, password);
                } catch {
                }
            }
            if (mEncryptionKey == null) {
                return string.Empty;
            }
            return Encoding.ASCII.GetString(mEncryptionKey);
        }

        /// <summary>
        /// Gets the stored encryption key.
        /// </summary>
        /// <returns></returns>
        public string GetEncryptionKey() {
            // Never touches the store; it only reports the key already in memory.
            if (mEncryptionKey == null) {
                return string.Empty;
            }
            return Encoding.ASCII.GetString(mEncryptionKey);
        }

        /// <summary>
        /// Finds the first file instance under the specified path, this is used for retreiving the encryption key
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        private StoreFileInstance FindFirstFileInstance(string path) {
            // Only the first file listed in each folder is checked. When it has no instances,
            // subfolders are searched depth-first and the first hit wins; the result is null when
            // the tree holds none.
            string[] files = DoEnumFiles(path);
            if (files.Length > 0) {
                StoreFileInstance[] instances = this.DoEnumInstances(AppendPath(path, files[0]));
                if (instances.Length > 0)
                    return instances[0];
            }

            // could not find a file instance under the specified directory, recurse depth first and
            // return the first file instance found
            foreach (string dir in DoEnumDirectories(path)) {
                StoreFileInstance info = FindFirstFileInstance(AppendPath(path, dir));
                if (info != null)
                    return info;
            }

            return null;
        }

        /// <summary>
        /// Checks if a password is valid.
        /// </summary>
        /// <param name="password"></param>
        /// <returns></returns>
        public bool IsPasswordValid(string password) {
            // True for a password that unwraps the job ReadMe's key, and for any password when the
            // ReadMe holds no key. The unwrapped key, or null in the no-key case, replaces
            // mEncryptionKey.
            byte[] keyBytes = null;
            string keyHex = DoGetEncryptedKey();
            if (keyHex != null && keyHex.Length > 0) {
                try {
                    keyBytes = Encryptor.DecryptKey(keyHex, password);
                    if (keyBytes == null) {
                        return false;
                    }
                } catch (CryptographicException) {
                    return false;
                }
            }
            mEncryptionKey = keyBytes;
            return true;
        }

        /// <summary>
        /// Wraps the data key with a key derived from the new password and rewrites the job
        /// folder's ReadMe; DoSetPassword does the work.
        /// </summary>
        public void SetPassword(string password, string instanceID) {
            DoSetPassword(password, instanceID);
        }

        public void Disconnect() {
            lock (mSyncRoot) {
                DoDisconnect();
            }
        }

        /// <summary>
        /// Refreshes mConnected from DoPing. If DoPing throws, false is returned and mConnected
        /// keeps its previous value.
        /// </summary>
        public bool Ping() {
            try {
                mConnected = DoPing();
                return (mConnected);
            } catch {
            }
            return false;
        }

        /// <summary>
        /// The base class accepts any destination; subclasses can override the check.
        /// </summary>
        public virtual bool ValidStoreDestination(string instanceID) {
            return true;
        }

        /// <summary>
        /// Returns the default location to store OL File to
        /// </summary>
        /// <returns></returns>
        public virtual string GetDefaultOLFile() {
            return String.Empty;
        }

        /// <summary>
        /// Searches the store base directory and enumerates jobs.
        /// </summary>
        /// <returns></returns>
        public JobInfo[] EnumStoreJobs() {
            // Serializes DoEnumStoreJobs, which connects, reads the store version and disconnects
            // before returning.
            JobInfo[] jobs;
            lock (mSyncRoot) {
                jobs = DoEnumStoreJobs();
            }
            return jobs;
        }

        /// <summary>
        /// Runs the subclass validation under the store lock.
        /// </summary>
        public void Validate() {
            lock (mSyncRoot) {
                DoValidate();
            }
        }
        #endregion
        #endregion

        #region subclass implemented abstract routines
        /// <summary>
        /// Transport hooks each subclass supplies. The code above builds paths and XML in memory
        /// and reaches the store only through these members.
        /// </summary>
        protected abstract void DoConnect();
        protected abstract void DoDisconnect();
        protected abstract bool DoPing();
        protected abstract ulong DoGetAvailableSpace();
        protected abstract SpaceInfo DoGetSpaceInfo();
        protected abstract ulong DoGetUsedSpace();

        protected abstract void EnsurePathExists(string directory);
        protected abstract string AppendPath(string path1, string path2);

        protected abstract void DoMoveFile(string sourceFile, string destFile);
        protected abstract void DoMoveDirectory(string sourceDir, string destDir);
        protected abstract bool FileExists(string pathToFile);
        protected abstract bool DirectoryExists(string pathToDir);
        protected abstract bool DirectoryFullPathExists(string pathToDir);
        protected abstract void CleanDirectory(string pathToDir);

        protected abstract string GetDirectoryName(string filePath);
        protected abstract string GetFileName(string filePath);
        protected abstract DateTime GetFileDateTime(string filePath);
        protected abstract void SetFileDateTime(string filePath, DateTime dt);

        protected abstract void DoCopyFile(string sourceFile, string destFile, string displayFile);

        protected abstract void DoRename(string sourcePath, string destPath);

        protected abstract void DoRemoveFile(string filePath);

        /// <summary>
        /// Writes a whole stream to a store path. Every generated file goes through it: metadata,
        /// ReadMe, .jim, .bpi, .mda and the timestamp marker.
        /// </summary>
        protected abstract long DoPutFile(Stream s, string destPath);
        protected abstract long DoPutOutlookFile(string filePath, string destPath);

        protected abstract void DoGetFile(string filePath, Stream outputStream);
        protected abstract string[] DoEnumFiles(string storePath);
        protected abstract void DoCreateDirectory(string dirPath);
        protected abstract void DoRemoveDirectory(string dirPath);
        protected abstract void DoRemoveDirectory(string dirPath, bool recursive);
        protected abstract string[] DoEnumDirectories(string storePath);

        /// <summary>
        /// These two map between client paths and store paths. Most operations start from a client
        /// path or FileInstance and convert it here before any _dcm redirection.
        /// </summary>
        public abstract string ConvertClientPathToStorePath(FileInstance fi);
        public abstract string ConvertStorePathToClientPath(string storePath);

        /// <summary>
        /// Lists the metadata files that belong to one store path; DoGetInstanceInfo and
        /// DoEnumInstances parse each one.
        /// </summary>
        protected abstract string[] DoEnumInstanceMetaFiles(string previousInstanceDirPath);
        protected abstract void DoValidate();

        /// <summary>
        /// Removes old identifier files before StoreIdentifierFile writes a new one.
        /// </summary>
        protected abstract void CleanIdentifierFiles();
        #endregion

        #region utility helper functions

        private string GetUniqueName(string prefix, string postfix) {

            // Six-digit suffixes from 100000 to 999998 are tried, e.g.
            // "<_temp>\evrimex417302.tmp". After 200 names that are already taken as a file or
            // directory, it gives up with ApplicationException.
            Random rGen = new Random();
            for (int i = 0; i < 200; ++i) {
                StringBuilder s_ = new StringBuilder();
                s_.AppendFormat("{0}{1}{2}", prefix, rGen.Next(899999) + 100000, postfix);
                string uniqueName = s_.ToString();
                if (!this.FileExists(uniqueName) && !this.DirectoryExists(uniqueName)) {
                    return uniqueName;
                }
            }
            throw new System.ApplicationException("Failed to generate unique name!");
        }

        /// <summary>
        /// Builds the data path for encrypted content: FileChecksum.ToPathString turns the checksum
        /// into a relative path using mDirSplitCount, and that path is joined to _store.
        /// </summary>
        private string GetStorePathForChecksum(string checksum) {
            string storeName = FileChecksum.ToPathString(checksum, mDirSplitCount);

            // DirectoryInfo does not play well with paths with forward slashes in remoting
            // apparently need to convert to backward slashes
            storeName = storeName.Replace('\\', '/');
            storeName = this.AppendPath(mStoreDir, storeName);
            return storeName;
        }

        protected string AbsoluteToRelativePath(string absolutePath) {
            string relativePath = absolutePath;
            Match userMatch = mUserDirRegex.Match(absolutePath);
            if (userMatch.Success) {
                relativePath = @"<UserDir>\" + Convert.ToString(userMatch.Groups["relativePath"].Value);
                return relativePath;
            }
            Match storeMatch = mStoreDirRegex.Match(absolutePath);
            if (storeMatch.Success) {
                relativePath = @"<StoreDir>\" + Convert.ToString(storeMatch.Groups["relativePath"].Value);
                return relativePath;
            }
            Match baseMatch = mBaseDirRegex.Match(absolutePath);
            if (baseMatch.Success) {
                relativePath = @"<BaseDir>\" + Convert.ToString(baseMatch.Groups["relativePath"].Value);
                return relativePath;
            }
            return relativePath;
        }
        /// <summary>
        /// Inverse of AbsoluteToRelativePath: a leading token is replaced by the folder it stands
        /// for, so &lt;StoreDir&gt;\ab\cd resolves to D:\B\_store\ab\cd. A path without a token is
        /// returned as it is.
        /// </summary>
        protected string RelativeToAbsolutePath(string relativePath) {
            string absolutePath = relativePath;
            if (relativePath.StartsWith(@"<UserDir>\")) {
                absolutePath = this.AppendPath(mUserDir, relativePath.Replace(@"<UserDir>\", string.Empty));
            } else if (relativePath.StartsWith(@"<StoreDir>\")) {
                absolutePath = this.AppendPath(mStoreDir, relativePath.Replace(@"<StoreDir>\", string.Empty));
            } else if (relativePath.StartsWith(@"<BaseDir>\")) {
                absolutePath = this.AppendPath(mBaseDir, relativePath.Replace(@"<BaseDir>\", string.Empty));
            }
            return absolutePath;
        }


        /// <summary>
        /// Rewrites the metadata file of the given instance in the store.
        /// </summary>
        /// <param name="sfi">instance to store</param>
        public void UpdateMetaDataFile(StoreFileInstance sfi) {
            // Deletes the metadata file and writes it again from sfi, so between the two calls the
            // instance has no metadata on the store.
            string metaDataPath = sfi.MetaDataLocation;
            this.DoRemoveFile(metaDataPath);
            this.PutMetaDataFile(metaDataPath, sfi);
        }
        /// <summary>
        /// Serializes the instance as an indented UTF-8 XML document with root FileInstance,
        /// uploads it to metaDataPath and hides it. GetFileInstance, CheckValidFile and CheckDCM
        /// parse this format back with the StoreFileInstance stream constructor.
        /// </summary>
        private void PutMetaDataFile(string metaDataPath, StoreFileInstance instance) {

            using (MemoryStream ms = new MemoryStream()) {

                XmlTextWriter w = new XmlTextWriter(ms, Encoding.UTF8);
                try {
                    w.Formatting = System.Xml.Formatting.Indented;
                    w.WriteStartDocument(true);
                    w.WriteComment("This file is automatically generated.");
                    w.WriteStartElement("FileInstance");
                    // base class is incharge for serializing file instance
                    instance.ToXml(w);
                    w.WriteEndElement();
                    w.WriteEndDocument();
                    w.Flush();

                    // The stream is rewound after flushing so that DoPutFile reads the document
                    // from its first byte.
                    ms.Seek(0, SeekOrigin.Begin);

                    this.DoPutFile(ms, metaDataPath);

                    this.HideFile(metaDataPath);
                } finally {
                    w.Close();
                }

                ms.Close();
            }

        }

        /// <summary>
        /// Writes the same document as PutMetaDataFile to the given path, but does not hide the
        /// file afterwards.
        /// </summary>
        private void PutMetaDataFileToTempDir(string metaDataPath, StoreFileInstance instance) {

            using (MemoryStream ms = new MemoryStream()) {
                XmlTextWriter w = new XmlTextWriter(ms, Encoding.UTF8);
                try {
                    w.Formatting = System.Xml.Formatting.Indented;
                    w.WriteStartDocument(true);
                    w.WriteComment("This file is automatically generated.");
                    w.WriteStartElement("FileInstance");
                    // base class is incharge for serializing file instance
                    instance.ToXml(w);
                    w.WriteEndElement();
                    w.WriteEndDocument();
                    w.Flush();

                    ms.Seek(0, SeekOrigin.Begin);

                    this.DoPutFile(ms, metaDataPath);
                } finally {
                    w.Close();
                }

                ms.Close();
            }

        }

        /// <summary>
        /// Generates a file instance for a given destination path to a metadata file
        /// </summary>
        /// <param name="pathToInstanceFile"></param>
        /// <returns></returns>
        public StoreFileInstance GetFileInstance(string pathToInstanceFile) {
            // Loads a metadata file and rebuilds the instance's client Name and, for cleartext
            // data, its StoreLocation from where the metadata sits. Returns null when neither the
            // given name nor its dotted form exists; other errors are logged and swallowed.
            StoreFileInstance f = null;
            try {
                // TT 2402
                bool isValidFile = false;
                Galvilix.Utility.DBG.VERBOSE("RewritableFileStore2::GetFileInstance() - DCM file = " + pathToInstanceFile);
                if (this.FileExists(pathToInstanceFile) == false) {
                    string fileName = this.GetFileName(pathToInstanceFile);
                    Galvilix.Utility.DBG.VERBOSE("RewritableFileStore2::GetFileInstance() - DCM file does not exist = " + pathToInstanceFile);
                    if (!fileName.StartsWith(".")) {
                        pathToInstanceFile = this.GetDirectoryName(pathToInstanceFile);
                        pathToInstanceFile = this.AppendPath(pathToInstanceFile, "." + fileName);
                        Galvilix.Utility.DBG.VERBOSE("RewritableFileStore2::GetFileInstance() - Added . to filename, new pathToInstanceFile = " + pathToInstanceFile);
                    }
                } else {
                    isValidFile = true;
                }
                if (false == isValidFile & true == this.FileExists(pathToInstanceFile)) {
                    isValidFile = true;
                }
                if (false == isValidFile) {
                    Galvilix.Utility.DBG.VERBOSE("RewritableFileStore2::GetFileInstance() - DCM file not found - " + pathToInstanceFile);
                    return null;
                }

                MemoryStream mem = new MemoryStream();
                try {
                    Galvilix.Utility.DBG.VERBOSE("RewritableFileStore2::GetFileInstance() - DCM file exists, trying to read " + pathToInstanceFile);
                    DoGetFile(pathToInstanceFile, mem);
                    mem.Seek(0, SeekOrigin.Begin);
                    f = new StoreFileInstance(mem);
                    f.MetaDataLocation = pathToInstanceFile;

                    // .ptl.dcm metadata is returned as stored, without any Name or StoreLocation
                    // rewriting.
                    if (f.MetaDataLocation.EndsWith(".ptl.dcm")) {
                        return f;
                    }
                    // The client Name is the stored file name placed in the metadata's folder,
                    // moved from _dcm back to the job folder, and converted by
                    // ConvertStorePathToClientPath.
                    string dirPath = GetDirectoryName(pathToInstanceFile);
                    dirPath = AppendPath(dirPath, Path.GetFileName(f.Name));
                    if (true == dirPath.StartsWith(this.mDcmDir)) {
                        dirPath = dirPath.Replace(this.mDcmDir, (string)this.mUserDir);
                    }
                    Galvilix.Utility.DBG.VERBOSE("RewritableFileStore2::GetFileInstance() - Correct name, newName = " + dirPath);

                    f.Name = ConvertStorePathToClientPath(dirPath);
                    Galvilix.Utility.DBG.VERBOSE("RewritableFileStore2::GetFileInstance() - After calling ConvertStorePathToClientPath() - f.Name = " + f.Name);

                    if (false == f.Encrypted) {
                        Galvilix.Utility.DBG.VERBOSE("RewritableFileStore2::GetFileInstance() - file is not encrypted = " + f.Name);
                        string targetPath = Path.GetDirectoryName(pathToInstanceFile);
                        // TT 2347
                        if (true == targetPath.StartsWith(this.mDcmDir)) {
                            targetPath = targetPath.Replace(this.mDcmDir, mUserDir);
                        }
                        string fileName = Path.GetFileName(pathToInstanceFile);
                        if ((true == fileName.StartsWith(".")) || (true == fileName.StartsWith(".."))) {
                            pathToInstanceFile = AppendPath(targetPath, fileName.Substring(1));
                            f.StoreLocation = AppendPath(targetPath, fileName.Substring(1, fileName.Length - ".dcm".Length - 1));
                        }
                        // If that file is absent and the name does not start with two dots, only
                        // .dcm is dropped, so .a.txt.dcm then points at .a.txt. The final location
                        // is stored in token form.
                        if (false == this.FileExists(f.StoreLocation) &&
                            false == fileName.StartsWith("..")) {
                            f.StoreLocation = AppendPath(targetPath, fileName.Substring(0, fileName.Length - 4));
                        }
                        Galvilix.Utility.DBG.VERBOSE("RewritableFileStore2::GetFileInstance() - f.StoreLocation = " + f.StoreLocation);
                        f.StoreLocation = this.AbsoluteToRelativePath(f.StoreLocation);
                        Galvilix.Utility.DBG.VERBOSE("RewritableFileStore2::GetFileInstance() - After calling AbsoluteToRelativePath() - f.StoreLocation = " + f.StoreLocation);
                    } else {
                        Galvilix.Utility.DBG.VERBOSE("RewritableFileStore2::GetFileInstance() - file is encrypted = " + f.Name);
                    }
                } finally {
                    if (null != mem) {
                        mem.Dispose();
                    }
                }
            } catch (Exception e) {
                DBG.ERROR("### RewritableFileStore2::GetFileInstance() - Failed to load DCM file: " + pathToInstanceFile + ".  " + e.ToString());
            }
            return f;
        }

        /// <summary>
        /// Returns the directory that contains components (dcm, ptl, ...) of
        /// the current instance.
        /// </summary>
        /// <param name="filePath"></param>
        /// <returns></returns>
        private string GetPreviousInstanceDirPath(string filePath) {

            // Instances and their timestamped copies share one folder, so this is just the folder
            // part of the store path.
            string dirPath = GetDirectoryName(filePath);

            return dirPath;
        }

        /// <summary>
        /// Deletes all traces of instance from store.  Takes instance info rather than
        /// a file instance so we know the AdapterInfo for the file.
        /// </summary>
        /// <param name="instance"> client file Info</param>
        private void DoDeleteInstance(StoreFileInstance instance, bool promote) {
            // Removes one instance's data and metadata, then, if asked, lets the previous instance
            // take over the latest name.
            string storePath = ConvertClientPathToStorePath(instance);

            // The expected name of the latest metadata for this file: the store path plus .dcm,
            // moved under _dcm when that folder exists.
            string metaDataPath = storePath + ".dcm";
            if (this.bDcmFolderExists == true) {
                if (storePath.StartsWith(mDcmDir) == false) {
                    metaDataPath = storePath.Replace(this.mUserDir, this.mDcmDir) + ".dcm";
                }
            }

            // remove storage
            if (instance.Encrypted) {
                RemoveEncryptedInstance(instance);
            } else {
                RemoveCleartextInstance(instance);
            }

            StoreFileInstance promoteInstance = null;
            // Promotion happens only when asked for and when the deleted instance's
            // MetaDataLocation equals that name, ignoring case. The instance GetInstanceInfo then
            // finds for the same file is promoted. DoDeleteFile passes false because it removes
            // every instance.
            if (promote &&
                string.Compare(metaDataPath, instance.MetaDataLocation, true) == 0) {
                promoteInstance = GetInstanceInfo(instance);
                if (null != promoteInstance)
                {
                    PromotePreviousInstance(promoteInstance);
                }
            }
        }

        /// <summary>
        /// Enumerates all files in the manifest for the specified path
        /// </summary>
        /// <param name="dirPath"></param>
        /// <returns></returns>
        protected FileInstance[] EnumFilesFromManifest(string dirPath) {
            // Reads from the local manifest, not the store: for each file item in the folder, all
            // of its instances are collected. The manifest is opened from mManifestPath if needed
            // and dropped again at the end.
            ArrayList instances = new ArrayList();

            if (null == mManifest) {
                mManifest = SqlManifestFactory.Instance.GetManifest(mManifestPath, "sqlite", false);
            }

            // get all files in current directory
            FSItem[] files = this.mManifest.EnumFileItemsForDirectory(dirPath);
            foreach (FSItem file in files) {
                string path = AppendPath(dirPath, file.Name);
                FileInstance[] versions = mManifest.EnumInstancesForFile(path, true);
                instances.AddRange(versions);
            }

            // Clearing the field means the next call reopens the manifest, which also picks up a
            // changed mManifestPath.
            this.mManifest = null;

            return (FileInstance[])instances.ToArray(typeof(FileInstance));
        }

        /// <summary>
        /// Recursively enumerates all files in the manifest for the specified path
        /// </summary>
        /// <param name="dirPath"></param>
        /// <returns></returns>
        protected FileInstance[] EnumAllFilesFromManifest(string dirPath) {
            // Depth-first over the manifest: instances of the folder's own files come first, then
            // each subfolder's in turn.
            ArrayList instances = new ArrayList();

            // get all files in current directory
            FileInstance[] versions = EnumFilesFromManifest(dirPath);
            instances.AddRange(versions);

            // EnumFilesFromManifest has just cleared mManifest, so it is reopened here to list the
            // subfolders.
            if (null == mManifest) {
                mManifest = SqlManifestFactory.Instance.GetManifest(mManifestPath, "sqlite", false);
            }

            // get all subfiles in subdirectories
            string[] dirs = mManifest.EnumDirectoriesForDirectory(dirPath);
            foreach (string dir in dirs) {
                versions = EnumAllFilesFromManifest(AppendPath(dirPath, dir));
                instances.AddRange(versions);
            }

            this.mManifest = null;

            return (FileInstance[])instances.ToArray(typeof(FileInstance));
        }

        /// <summary>
        /// Recursively deletes all files in the manifest under specified path
        /// </summary>
        /// <param name="dirPath"></param>
        private void DoDeleteAllFiles(string dirPath) {
            // get all files in current directory
            FileInstance[] versions = EnumAllFilesFromManifest(dirPath);
            // Each instance goes through DeleteFile, which takes the lock and connects, and logs
            // rather than throws on failure.
            foreach (FileInstance version in versions) {
                DeleteFile(AppendPath(dirPath, version.Name), version.FileID);
            }
        }

        /// <summary>
        /// Deletes all files in the store under specified path and removes the directory
        /// </summary>
        /// <param name="dirPath"></param>
        private void DoDeleteDirectory(string dirPath) {
            // Files are removed through the manifest first; then the folder's store path is
            // removed with DoRemoveDirectory.
            DoDeleteAllFiles(dirPath);
            FileInstance fi = new FileInstance(dirPath);
            string storePath = ConvertClientPathToStorePath(fi);
            DoRemoveDirectory(storePath);
        }

        /// <summary>
        /// Removes every instance found at a store path without promotion, since none will remain
        /// to promote.
        /// </summary>
        protected virtual void DoDeleteFile(string path) {
            StoreFileInstance[] instances = DoEnumInstances(path);
            foreach (StoreFileInstance instance in instances) {
                DoDeleteInstance(instance, false);
            }
        }

        /// <summary>
        /// The three marker hooks do nothing here. Subclasses that can hide or mark folders
        /// override them, and EnsureBaseStructure catches their failures.
        /// </summary>
        protected virtual void HideFile(string filePath) {
            return;
        }

        protected virtual void HideDirectory(string dirPath) {
            return;
        }

        protected virtual void MarkSystemDir(string dirPath) {
            return;
        }

        /// <summary>
        /// Turns the current latest instance into a timestamped previous one so that a new latest
        /// can be written. metaPath is the timestamped metadata name from
        /// MetaDataPathFromFileInstance.
        /// </summary>
        private bool DemoteCurrentInstance(StoreFileInstance sfi) {
            string metaDataPath = sfi.MetaDataLocation;

            string metaPath = this.MetaDataPathFromFileInstance(sfi);

            if (sfi.Encrypted) {
                // meta instance was saved as file.old.dcm originally, so save as
                // file.dcm
                try {
                    // The timestamped metadata is written before the latest metadata is removed,
                    // so the instance always has metadata on the store. The checksum-addressed
                    // data stays where it is.
                    sfi.MetaDataLocation = metaPath;
                    PutMetaDataFile(metaPath, sfi);
                    DoRemoveFile(metaDataPath);
                } catch (Exception e) {
                    DBG.ERROR("### RewritableFileStore2::DemoteCurrentInstance() - " + e.ToString());
                    // On failure the latest metadata is still removed before false is returned.
                    try {
                        DoRemoveFile(metaDataPath);
                        return false;
                    } catch { }
                }
            } else {
                // file was saved as foo@4353.txt originally, so save as foo.txt
                string currentStoreLocation = string.Empty;
                try {
                    currentStoreLocation = this.RelativeToAbsolutePath(sfi.StoreLocation);
                    // Cleartext data gets a timestamped name: a.txt becomes a@<UTC write time in
                    // sortable form, with ':' as ';'>.txt, mapped out of _dcm into the job folder.
                    string oldStore = this.CleartextFilePathFromFileInstance(sfi);
                    if (oldStore.StartsWith(this.mDcmDir)) {
                        oldStore = this.AppendPath(this.mUserDir, oldStore.Substring(this.mDcmDir.Length + 1));
                    }
                    sfi.StoreLocation = this.AbsoluteToRelativePath(oldStore);
                    sfi.MetaDataLocation = metaPath;
                    // The order is: write the new metadata, rename the data, then drop the latest
                    // metadata.
                    PutMetaDataFile(metaPath, sfi);
                    DoRename(currentStoreLocation, oldStore);
                    DoRemoveFile(metaDataPath);
                    return true;
                } catch (Exception e) {
                    DBG.ERROR("### RewritableFileStore2::DemoteCurrentIntance() - " + e.ToString());
                    // If any step fails, both the latest metadata and the current data file are
                    // removed.
                    try {
                        DoRemoveFile(metaDataPath);
                        if (currentStoreLocation.Length > 0) {
                            DoRemoveFile(currentStoreLocation);
                        }
                        return false;
                    } catch { }
                }
            }
            return false;
        }

        /// <summary>
        /// Reverse of demotion: the given timestamped instance takes over the latest names. Throws
        /// FileStoreException if latest metadata already exists, so an existing latest instance is
        /// never overwritten.
        /// </summary>
        private void PromotePreviousInstance(StoreFileInstance sfi) {
            string currentPath = ConvertClientPathToStorePath(sfi);
            // The latest metadata name is the dotted file name plus .dcm in the same folder, for
            // example .a.txt.dcm. The folder is taken before a _dcm prefix is mapped back, so that
            // metadata stays under _dcm while the data goes to the job folder.
            string oldMetaPathPostfix = "." + this.GetFileName(currentPath) + ".dcm";
            string dirName = this.GetDirectoryName(currentPath);
            if (currentPath.StartsWith(this.mDcmDir)) {
                currentPath = this.AppendPath(this.mUserDir, currentPath.Substring(this.mDcmDir.Length + 1));
            }
            string oldMetaPath = this.AppendPath(dirName, oldMetaPathPostfix);
            if (this.FileExists(oldMetaPath)) {
                throw new FileStoreException("Tried to promote old instance when latest instance already exists");
            }
            string currentMetaPath = sfi.MetaDataLocation;
            if (sfi.Encrypted) {
                // Encrypted: only the metadata file is renamed, and its contents still hold the
                // timestamped MetaDataLocation.
                this.DoRename(currentMetaPath, oldMetaPath);
            } else {
                // Cleartext: the data file is renamed back to its plain name, new metadata is
                // written under the latest name, and the timestamped metadata is removed.
                string oldStore = this.RelativeToAbsolutePath(sfi.StoreLocation);

                // file was saved as foo@43535.txt before, now file is saved as foo.txt so we need to
                // copy the file and metafile for promotion
                this.DoRename(oldStore, currentPath);
                sfi.MetaDataLocation = oldMetaPath;
                sfi.StoreLocation = this.AbsoluteToRelativePath(currentPath);
                this.PutMetaDataFile(oldMetaPath, sfi);
                this.DoRemoveFile(currentMetaPath);
            }
        }
        #endregion utility helper functions

        #region base file store routines
        /// <summary>
        /// Throws IOException when disconnected. Without a checksum on fi, the first metadata with
        /// the same InstanceID wins. With one, the checksum, length, creation time and write time
        /// must all match, the times compared to the second through the "u" format. Unreadable
        /// metadata is skipped, and null means no match.
        /// </summary>
        private StoreFileInstance DoGetInstanceInfo(string storePath, FileInstance fi) {
            bool bConnected = this.EnsureConnected();
            if (!bConnected) {
                throw new IOException((string)this.resourcesFormStrings.GetString("FileStoreNotAvail.Text"));
            }
            StoreFileInstance instance = null;
            string[] dcmFilePaths = DoEnumInstanceMetaFiles(storePath);

            if (0 == dcmFilePaths.Length) {
                DBG.INFO("RewritableFileStore2::DoGetInstanceInfo() - no instances found for " + storePath.ToString());
            }
            foreach (string metaFile in dcmFilePaths) {
                StoreFileInstance sfi = this.GetFileInstance(metaFile);

                if (null == sfi) {
                    DBG.WARNING("*** RewritableFileStore2::DoGetInstanceInfo() - Ignoring invalid metadata in " + metaFile.ToString());
                    continue;
                }


                if (string.IsNullOrEmpty(fi.Checksum)) {
                    if (sfi.InstanceID != fi.InstanceID)
                        continue;

                    instance = sfi;
                    instance.MetaDataLocation = metaFile;
                    break;
                } else {
                    if (string.Compare(sfi.Checksum, fi.Checksum) == 0 &&
                        sfi.Length == fi.Length) {
                        DateTime tmpcdt = sfi.CreationTimeUtc; // bug fix 386
                        if (tmpcdt.ToString("u") == fi.CreationTimeUtc.ToString("u")) {
                            DateTime tmpmdt = sfi.LastWriteTimeUtc; // bug fix 386
                            if (tmpmdt.ToString("u") == fi.LastWriteTimeUtc.ToString("u")) {
                                instance = sfi;
                                instance.MetaDataLocation = metaFile;
                                break;
                            }
                        }
                    }
                }
            }
            return instance;
        }

        /// <summary>
        /// Downloads an instance's data to a stream without locking or connecting; GetInstance
        /// wraps it. StoreLocation is resolved from token form first, so the same call works for
        /// cleartext and checksum-addressed data.
        /// </summary>
        public void DoGetInstance(FileInstance instance, Stream outputStream) {
            StoreFileInstance localInstance = null;
            if (instance is StoreFileInstance) {
                localInstance = instance as StoreFileInstance;
            } else {
                localInstance = GetInstanceInfo(instance);
            }
            if (null == localInstance) {
                throw new ArgumentException("no instance found");
            }
            // DO the trick to handle two disjoin meta paths as well as cleartext paths
            DoGetFile(RelativeToAbsolutePath(localInstance.StoreLocation), outputStream);
        }


        /// <summary>
        /// Every readable metadata file for the store path becomes one instance, in listing order.
        /// Unreadable ones are logged and skipped.
        /// </summary>
        private StoreFileInstance[] DoEnumInstances(string storePath) {

            ArrayList m_arrayList = new ArrayList();
            string[] dcmFilePaths = DoEnumInstanceMetaFiles(storePath);

            if (0 == dcmFilePaths.Length) {
                DBG.INFO("RewritableFileStore2::DoEnumInstances() - no instances found for " + storePath.ToString());
            }
            foreach (string metaFile in dcmFilePaths) {
                StoreFileInstance sfi = this.GetFileInstance(metaFile);

                if (null == sfi) {
                    DBG.WARNING("*** RewritableFileStore2::DoEnumInstances() - Ignoring invalid metadata in " + metaFile.ToString());
                    continue;
                }
                m_arrayList.Add(sfi);
            }

            return (StoreFileInstance[])m_arrayList.ToArray(typeof(StoreFileInstance));
        }

        /// <summary>
        /// Timestamped data name for a cleartext instance: a.txt becomes a@&lt;write time&gt;.txt.
        /// A store path ending in .ptl keeps that suffix after the stamp, as in a@&lt;write
        /// time&gt;.txt.ptl.
        /// </summary>
        private string CleartextFilePathFromFileInstance(FileInstance instance) {
            // generate base path for metadatafile
            StringBuilder sb = new StringBuilder();
            string storePath = ConvertClientPathToStorePath(instance);
            string dirPath = GetPreviousInstanceDirPath(storePath);
            string suffix = String.Empty;
            bool ptlflag = false;
            if (storePath.EndsWith(".ptl")) {
                suffix = Path.GetFileNameWithoutExtension(storePath);
                ptlflag = true;
            } else {
                suffix = Path.GetFileName(instance.Name);
            }

            string filename = Path.GetFileNameWithoutExtension(suffix);
            string extension = Path.GetExtension(suffix);

            // if ptl strip out ptl extension first
            sb.AppendFormat("{0}@{1}{2}", filename, instance.LastWriteTimeUtc.ToString("s"), extension);
            if (ptlflag) {
                sb.Append(".ptl");
            }
            // The "s" format contains ':', which Windows file names cannot hold, so every colon
            // becomes ';'.
            sb.Replace(':', ';');
            string filepath = AppendPath(dirPath, sb.ToString());
            return filepath;
        }

        /// <summary>
        /// Timestamped metadata name: built like CleartextFilePathFromFileInstance plus .dcm (or
        /// .ptl.dcm), with a leading dot on non-FTP stores and the _dcm redirection applied, for
        /// example .a@&lt;write time&gt;.txt.dcm.
        /// </summary>
        protected string MetaDataPathFromFileInstance(FileInstance instance) {
            // generate base path for metadatafile
            StringBuilder sb = new StringBuilder();
            string storePath = ConvertClientPathToStorePath(instance);
            string dirPath = GetPreviousInstanceDirPath(storePath);
            string suffix = String.Empty;
            bool ptlflag = false;
            if (storePath.EndsWith(".ptl")) {
                suffix = Path.GetFileNameWithoutExtension(storePath);
                ptlflag = true;
            } else {
                suffix = GetFileName(instance.Name);
            }

            string filename = Path.GetFileNameWithoutExtension(suffix);
            string extension = Path.GetExtension(suffix);

            // if ptl strip out ptl extension first
            sb.AppendFormat("{0}@{1}{2}", filename, instance.LastWriteTimeUtc.ToString("s"), extension);
            if (ptlflag) {
                sb.Append(".ptl.dcm");
            } else {
                sb.Append(".dcm");
            }
            if (!(this is FTPFileStore2))
                sb.Insert(0, ".");
            sb.Replace(':', ';');
            string metaPath = AppendPath(dirPath, sb.ToString());
            if (this.bDcmFolderExists) {
                if (metaPath.StartsWith(mDcmDir) == false) {
                    metaPath = metaPath.Replace(mUserDir, mDcmDir);
                }
            }

            return metaPath;
        }

        // TT 2402
        public bool CheckValidFile(FileInstance fi) {
            // this is an FTP destination, we cannot check reliably
            if (this is FTPFileStore2) {
                return true;
            }
            // Returns false when the latest metadata is missing. If it exists but cannot be
            // parsed, the metadata and data are deleted where possible and the previous instance
            // is promoted. That promotion runs outside any try, so its exceptions reach the
            // caller.
            string pathToInstanceFile = ConvertClientPathToStorePath(fi) + ".dcm";
            if ((this.bDcmFolderExists) && (!pathToInstanceFile.StartsWith(mDcmDir))) {
                pathToInstanceFile = pathToInstanceFile.Replace(mUserDir, mDcmDir);
            }
            string fileName = GetFileName(pathToInstanceFile);
            string targetPath = GetDirectoryName(pathToInstanceFile);
            string metaDataPath = AppendPath(targetPath, "." + fileName);
            if (!FileExists(metaDataPath))
                return false;

            StoreFileInstance f;
            try {
                using (MemoryStream mem = new MemoryStream()) {
                    Galvilix.Utility.DBG.VERBOSE("RewritableFileStore2::CheckValidFile() - DCM file exists, trying to read " + metaDataPath);
                    DoGetFile(metaDataPath, mem);
                    mem.Seek(0, SeekOrigin.Begin);
                    f = new StoreFileInstance(mem);
                    f.MetaDataLocation = metaDataPath;
                }
            } catch {
                DBG.ERROR("### RewritableFileStore2::CheckValidFile() - DCM file exists but is not valid - " + metaDataPath);
                try {
                    DoRemoveFile(metaDataPath);
                    DBG.INFO("RewritableFileStore2::CheckValidFile() - Deleted bad DCM file - " + metaDataPath);
                } catch {
                    // ignore it
                }
                try {
                    DeleteBadFiles(fi);
                    DBG.INFO("RewritableFileStore2::CheckValidFile() - Deleted bad backup file - " + fi.Name);
                } catch {
                    // ignore it
                }

                StoreFileInstance lastBackupInstance;
                lastBackupInstance = GetInstanceInfo(fi);
                if (null != lastBackupInstance)
                {
                    PromotePreviousInstance(lastBackupInstance);
                }
                DBG.INFO("RewritableFileStore2::CheckValidFile() - Promoted last instance to latest for file " + metaDataPath);
                return false;
            }

            return true;
        }

        /// <summary>
        /// TT 1942
        /// Deletes file that has a bad checksum so next backup will attempt to backup the file.
        /// </summary>
        private void DeleteBadFiles(FileInstance fi) {
            // Removes the data both at the client-derived store path and at the checksum path,
            // ignoring each failure, since cleartext and encrypted data are kept at different
            // paths.
            try {
                string pathToInstanceFile = this.ConvertClientPathToStorePath(fi);
                this.DoRemoveFile(pathToInstanceFile);
            } catch {
                // ignore it
            }
            try {
                string checksumFile = this.GetStorePathForChecksum(fi.Checksum);
                this.DoRemoveFile(checksumFile);
            } catch {
                // ignore it
            }
        }

        /// <summary>
        /// The upload gets a unique "evrimex" name under _temp, and that name is returned.
        /// </summary>
        private string UploadStream(Stream stream) {
            string tmpFile = GetUniqueName(AppendPath(mTempDir, "evrimex"), ".tmp");
            DoPutFile(stream, tmpFile);
            return tmpFile;
        }

        /// <summary>
        /// Uploads straight to destFile and returns it; UploadFile passes this back as its result.
        /// </summary>
        private string UploadStream(Stream stream, string destFile) {
            DoPutFile(stream, destFile);
            return destFile;
        }
        #endregion base file store routines

        #region subclass file store ops

        /// <summary>
        /// Stores the given source file under its checksum path in the store
        /// </summary>
        /// <param name="sourceFile"></param>
        /// <param name="instance"></param>
        /// <param name="previousBackupExists"></param>
        /// <param name="fileExistsAtDest"></param>
        protected virtual StoreFileInstance StoreEncryptedInstance(
                string sourceFile,
                FileInstance instance,
                bool previousBackupExists,
                bool fileExistsAtDest) {
            // Stores data flagged as encrypted at the checksum path under _store, so identical
            // content maps to one store file, and writes dotted metadata at the file's own store
            // path. The data is uploaded under a temporary name and renamed onto the checksum path
            // only after the copy completes.
            Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo(Branding.Instance.Language);

            string saveLocation = string.Empty;
            string storeFileName = string.Empty;
            string storeMetaDataPath = string.Empty;
            StoreFileInstance instanceInfo = null;

            try {

                string storeDirName = string.Empty;
                string oldDCMDirName = string.Empty;
                StoreFileInstance oldMetaDataFile = null;

                // get save path
                storeFileName = GetStorePathForChecksum(instance.Checksum);

                // A checksum that yields no relative path would leave the data at _store itself,
                // which is refused here.
                if (storeFileName == mStoreDir) {
                    throw new Exception((string)resourcesFormStrings.GetString("ErrorCreatingStoreLocation.Text"));
                }

                // get metadata save path and see if we've already save this fi binding
                string storeInstancePath = ConvertClientPathToStorePath(instance);
                // Metadata follows the client file's store path (under _dcm when present), not the
                // checksum path.
                if (this.bDcmFolderExists && storeInstancePath.StartsWith(mDcmDir) == false) {
                    storeMetaDataPath = storeInstancePath.Replace(mUserDir, mDcmDir) + ".dcm";
                } else {
                    storeMetaDataPath = storeInstancePath + ".dcm";
                }

                if (previousBackupExists) {

                    oldMetaDataFile = this.GetFileInstance(storeMetaDataPath);

                    // Unchanged file: when the length, checksum and write time (to the second) all
                    // match, the existing metadata is returned and nothing is written.
                    if (null != oldMetaDataFile &&
                        oldMetaDataFile.Length == instance.Length &&
                        oldMetaDataFile.Checksum == instance.Checksum &&
                        oldMetaDataFile.LastWriteTimeUtc.ToString("u") == instance.LastWriteTimeUtc.ToString("u")) {

                        return oldMetaDataFile;
                    }
                }

                // Folders missing from the cache are created here, but they enter the cache only
                // at the end, after the instance is stored.
                bool destFolderCreated = false;
                storeDirName = GetDirectoryName(storeFileName);
                if (!mExistingDirectoryDictionary.ContainsKey(storeDirName)) {
                    EnsurePathExists(storeDirName);
                    destFolderCreated = true;
                }

                bool metaDestFolderCreated = false;
                { // the metadata folder, whether or not the store keeps a DCM folder
                    // The metadata folder is always ensured here because the data and its metadata
                    // are in different trees.
                    oldDCMDirName = GetDirectoryName(storeMetaDataPath);
                    if (!mExistingDirectoryDictionary.ContainsKey(oldDCMDirName)) {
                        EnsurePathExists(oldDCMDirName);
                        metaDestFolderCreated = true;
                    }
                }

                // if file is in store, demote it
                if (null != oldMetaDataFile) {
                    // The old latest metadata is renamed to its timestamped form; for encrypted
                    // data this leaves the stored bytes in place.
                    DemoteCurrentInstance(oldMetaDataFile);
                }

                // save file --needs to for ftp to clear buffer first
                if (this is FTPFileStore2) {
                    // FTP uploads go to a .tmp file beside the checksum path. Other stores use a
                    // unique name in _temp, whose folder is ensured first.
                    saveLocation = storeFileName + ".tmp"; // bug fix: TT 1689
                } else {
                    saveLocation = GetUniqueName(AppendPath(mTempDir, "evrimex"), ".tmp");
                    EnsurePathExists(GetDirectoryName(saveLocation));
                }
                string tmpDisplayName = instance.Name;

                if (this is FTPFileStore2) {
                    DoCopyFileByStream(sourceFile, saveLocation, tmpDisplayName);
                } else {
                    DoCopyFile(sourceFile, saveLocation, tmpDisplayName);
                }

                // Renames the temp file onto the checksum path; on failure, the catch below
                // removes the temp file.
                DoRename(saveLocation, storeFileName);
                DBG.VERBOSE("RewritableFileStore2::StoreEncryptedInstance() - New storeFileName = " + storeFileName);
                string resultFileName = Path.GetFileName(storeMetaDataPath);
                // Non-FTP metadata gets a dot before its name, so <folder>\a.txt.dcm becomes
                // <folder>\.a.txt.dcm.
                if (false == (this is FTPFileStore2)) {
                    storeMetaDataPath = GetDirectoryName(storeMetaDataPath);
                    storeMetaDataPath = this.AppendPath(storeMetaDataPath, "." + resultFileName);
                }
                instanceInfo = new StoreFileInstance(instance);
                instanceInfo.Encrypted = true;
                instanceInfo.StoreLocation = AbsoluteToRelativePath(storeFileName);
                instanceInfo.MetaDataLocation = storeMetaDataPath;
                PutMetaDataFile(storeMetaDataPath, instanceInfo);
                DBG.VERBOSE("RewritableFileStore2::StoreEncryptedInstance() - New metadata = " + storeMetaDataPath);
                // DoAddRef does nothing here. It pairs with DoSubtractRef in
                // RemoveEncryptedInstance for subclasses that count the users of shared checksum
                // files.
                DoAddRef(storeFileName);

                if (destFolderCreated) {
                    mExistingDirectoryDictionary.Add(storeDirName, bool.TrueString);
                    DBG.VERBOSE("RewritableFileStore2::StoreEncryptedInstance() - Created destination folder: " + storeDirName);
                }
                if (metaDestFolderCreated) {
                    mExistingDirectoryDictionary.Add(oldDCMDirName, bool.TrueString);
                    DBG.VERBOSE("RewritableFileStore2::StoreEncryptedInstance() - Created destination metafolder: " + oldDCMDirName);
                }

            } catch (Exception e) {
                // delete temp files
                try {
                    if (this.FileExists(saveLocation)) {
                        DoRemoveFile(saveLocation);
                    }
                } catch (Exception ed) {
                    DBG.ERROR("### RewritableFileStore2::StoreEncryptedInstance() - Couldn't delete temporary files" + ed.ToString());
                    DBG.ERROR("\tTemp file Name: " + saveLocation);
                    // If removing the temp file fails, that exception is rethrown from here in
                    // place of the first one. Otherwise the first exception is logged and
                    // rethrown.
                    throw;
                }

                DBG.ERROR("### RewritableFileStore2:: StoreEncryptedInstance() - " + e.ToString());
                DBG.ERROR("\tStore file Name: " + storeFileName);
                DBG.ERROR("\tMetadata file Name: " + storeMetaDataPath);
                throw;
            }
            return instanceInfo;
        }

        /// <summary>
        /// Shared checksum data is released through DoSubtractRef, with removal allowed on the last
        /// reference; the metadata is removed directly.
        /// </summary>
        private void RemoveEncryptedInstance(StoreFileInstance instance) {
            DoSubtractRef(RelativeToAbsolutePath(instance.StoreLocation), true);
            DoRemoveFile(instance.MetaDataLocation);
        }

        /// <summary>
        /// Add reference
        /// </summary>
        /// <param name="storeFile"></param>
        protected virtual void DoAddRef(string storeFile) {
        }

        /// <summary>
        /// Subtract reference, destroy if no more references
        /// </summary>
        /// <param name="storeFile"></param>
        protected virtual void DoSubtractRef(string storeFile, bool removeIfLastRef) {
        }

        /// <summary>
        /// Cleartext store through DoPutOutlookFile, which takes the source path instead of a
        /// stream. The skip, folder, demotion and metadata steps match StoreCleartextInstance,
        /// except that an unchanged file is skipped whether or not it exists at the destination.
        /// </summary>
        private StoreFileInstance StoreCleartextOutlookInstance(string sourceFile, FileInstance instance, bool previousBackupExists) {
            string storeFileName = string.Empty;
            string metaDataPath = string.Empty;

            try {
                #region Build File Path
                storeFileName = this.ConvertClientPathToStorePath(instance);

                if (this.bDcmFolderExists && storeFileName.StartsWith(mDcmDir) == false) {
                    metaDataPath = storeFileName.Replace(mUserDir, mDcmDir) + ".dcm";
                } else {
                    metaDataPath = storeFileName + ".dcm";
                }
                #endregion Build File Path
                Galvilix.Utility.DBG.VERBOSE("RewritableFileStore2::StoreCleartextOutlookInstance() - Start to back file up ");
                string storeDirName = string.Empty;
                string oldDCMDirName = string.Empty;
                StoreFileInstance oldMetaDataFile = null;

                if (previousBackupExists) {
                    oldMetaDataFile = this.GetFileInstance(metaDataPath);

                    if (null != oldMetaDataFile &&
                        // TT 2086 - Do not store file if length, checksum and lastwrite time are the same
                        oldMetaDataFile.Length == instance.Length &&
                        oldMetaDataFile.Checksum == instance.Checksum &&
                        oldMetaDataFile.LastWriteTimeUtc.ToString("u") == instance.LastWriteTimeUtc.ToString("u")) {
                        return oldMetaDataFile;
                    }
                }
                bool destFolderCreated = false;
                storeDirName = GetDirectoryName(storeFileName);
                if (!mExistingDirectoryDictionary.ContainsKey(storeDirName)) {
                    EnsurePathExists(storeDirName);
                    destFolderCreated = true;
                }


                bool metaDestFolderCreated = false;
                // Without _dcm, the metadata shares the data's folder, which was just ensured, so
                // only a separate _dcm folder needs its own check.
                if (this.bDcmFolderExists) {
                    oldDCMDirName = GetDirectoryName(metaDataPath);
                    if (!mExistingDirectoryDictionary.ContainsKey(oldDCMDirName)) {
                        EnsurePathExists(oldDCMDirName);
                        metaDestFolderCreated = true;
                    }
                }

                // if file is in store, move it to OLD.  promoting new file will delete it
                if (null != oldMetaDataFile) {
                    DemoteCurrentInstance(oldMetaDataFile);
                }

                #region Back File up When the new version is detected.
                // The data is written straight to its final path, with the transfer fields set for
                // the duration of the upload.
                UploadOutlookFile(sourceFile, storeFileName, instance.Name);
                #endregion Back File up When the new version is detected.

                string metaFileName = GetFileName(metaDataPath);  // get file name from metdadata

                if (false == (this is FTPFileStore2)) {
                    metaDataPath = GetDirectoryName(metaDataPath);
                    metaDataPath = this.AppendPath(metaDataPath, "." + metaFileName);
                }

                StoreFileInstance metaDataFile = new StoreFileInstance(instance);
                metaDataFile.Encrypted = false;
                metaDataFile.StoreLocation = AbsoluteToRelativePath(storeFileName);
                metaDataFile.MetaDataLocation = metaDataPath;

                this.PutMetaDataFile(metaDataPath, metaDataFile);
                DBG.VERBOSE("RewritableFileStore2::StoreCleartextOutlookInstance() - New metadata = " + metaDataPath);

                if (destFolderCreated) {
                    mExistingDirectoryDictionary.Add(storeDirName, bool.TrueString);
                    DBG.VERBOSE("RewritableFileStore2::StoreCleartextOutlookInstance() - Created destination folder: " + storeDirName);
                }
                if (metaDestFolderCreated) {
                    mExistingDirectoryDictionary.Add(oldDCMDirName, bool.TrueString);
                    DBG.VERBOSE("RewritableFileStore2::StoreCleartextOutlookInstance() - Created destination metafolder: " + oldDCMDirName);
                }

                return metaDataFile;
            } catch (Exception e) {
                DBG.ERROR("### RewritableFileStore2::StoreCleartextOutlookInstance() - " + e.ToString());
                DBG.ERROR("\tStore file Name: " + storeFileName);
                DBG.ERROR("\tMetadata file Name: " + metaDataPath);
                throw;
            }
        }

        /// <summary>
        /// The upload length is recorded as 0 because only a path is passed to the subclass. The
        /// name and length are cleared afterwards, even on failure.
        /// </summary>
        private string UploadOutlookFile(string sourcePath, string destFile, string name) {
            this.mCurrentTransferFileName = name;
            this.mCurrentTransferFileProgress = 0;
            this.mCurrentTransferFileLength = 0;
            this.mCurrentTransferFileStartTime = DateTime.Now;

            try {
                DoPutOutlookFile(sourcePath, destFile);

                return destFile;
            } catch (Exception e) {
                DBG.ERROR("### RewritableFileStore2::UploadOutlookFile() - Error occurred uploading file: " + e.ToString());
                throw;
            }
            finally {
                this.mCurrentTransferFileName = string.Empty;
                this.mCurrentTransferFileLength = 0;
            }
        }

        /// <summary>
        /// Stores the given source file at its client path in the store
        /// </summary>
        /// <param name="sourceFile"></param>
        /// <param name="instance"></param>
        /// <param name="previousBackupExists"></param>
        /// <param name="fileExistsAtDest"></param>
        private StoreFileInstance StoreCleartextInstance(
                string sourceFile,
                FileInstance instance,
                bool previousBackupExists,
                bool fileExistsAtDest) {
            // Cleartext data is written to the path ConvertClientPathToStorePath gives, with
            // dotted metadata beside it or under _dcm.
            string storeFileName = string.Empty;
            string metaDataPath = string.Empty;

            try {
                #region Build File Path
                storeFileName = this.ConvertClientPathToStorePath(instance);

                if (this.bDcmFolderExists && storeFileName.StartsWith(mDcmDir) == false) {
                    metaDataPath = storeFileName.Replace(mUserDir, mDcmDir) + ".dcm";
                } else {
                    metaDataPath = storeFileName + ".dcm";
                }
                #endregion Build File Path
                Galvilix.Utility.DBG.VERBOSE("RewritableFileStore2::StoreCleartextInstance() - Start to back file up ");
                string storeDirName = string.Empty;
                string oldDCMDirName = string.Empty;
                StoreFileInstance oldMetaDataFile = null;

                if (previousBackupExists) {
                    oldMetaDataFile = this.GetFileInstance(metaDataPath);

                    if (null != oldMetaDataFile &&
                        // TT 2086 - Do not store file if length, checksum and lastwrite time are the same
                        oldMetaDataFile.Length == instance.Length &&
                        oldMetaDataFile.Checksum == instance.Checksum &&
                        oldMetaDataFile.LastWriteTimeUtc.ToString("u") == instance.LastWriteTimeUtc.ToString("u")) {
                        // An unchanged file is skipped only when the caller says it still exists
                        // at the destination. Otherwise it is demoted and uploaded again.
                        if (fileExistsAtDest) {
                            return oldMetaDataFile;
                        }
                    }
                }
                bool destFolderCreated = false;
                storeDirName = GetDirectoryName(storeFileName);
                if (!mExistingDirectoryDictionary.ContainsKey(storeDirName)) {
                    EnsurePathExists(storeDirName);
                    destFolderCreated = true;
                }


                bool metaDestFolderCreated = false;
                if (this.bDcmFolderExists) {
                    oldDCMDirName = GetDirectoryName(metaDataPath);
                    if (!mExistingDirectoryDictionary.ContainsKey(oldDCMDirName)) {
                        EnsurePathExists(oldDCMDirName);
                        metaDestFolderCreated = true;
                    }
                }

                // if file is in store, move it to OLD.  promoting new file will delete it
                if (null != oldMetaDataFile) {
                    DemoteCurrentInstance(oldMetaDataFile);
                }

                #region Back File up When the new version is detected.
                string resultFileName = instance.Name;

                // FTP stores upload through a stream. Other stores use DoCopyFile, which also
                // receives the display name.
                if (this is FTPFileStore2) {
                    DoCopyFileByStream(sourceFile, storeFileName, resultFileName);
                } else {
                    DoCopyFile(sourceFile, storeFileName, resultFileName);
                }
                #endregion Back File up When the new version is detected.

                string metaFileName = GetFileName(metaDataPath);  // get file name from metdadata

                if (false == (this is FTPFileStore2)) {
                    metaDataPath = GetDirectoryName(metaDataPath);
                    metaDataPath = this.AppendPath(metaDataPath, "." + metaFileName);
                }

                StoreFileInstance metaDataFile = new StoreFileInstance(instance);
                metaDataFile.Encrypted = false;
                metaDataFile.StoreLocation = AbsoluteToRelativePath(storeFileName);
                metaDataFile.MetaDataLocation = metaDataPath;


                this.PutMetaDataFile(metaDataPath, metaDataFile);
                Galvilix.Utility.DBG.VERBOSE("RewritableFileStore2::StoreCleartextInstance() - New metadata = " + metaDataPath);

                if (destFolderCreated) {
                    mExistingDirectoryDictionary.Add(storeDirName, bool.TrueString);
                    Galvilix.Utility.DBG.VERBOSE("RewritableFileStore2::StoreCleartextInstance() - Created destination folder: " + storeDirName);
                }
                if (metaDestFolderCreated) {
                    mExistingDirectoryDictionary.Add(oldDCMDirName, bool.TrueString);
                    Galvilix.Utility.DBG.VERBOSE("RewritableFileStore2::StoreCleartextInstance() - Created destination metafolder: " + oldDCMDirName);
                }



                return metaDataFile;
            } catch (Exception e) {
                Galvilix.Utility.DBG.ERROR("### RewritableFileStore2::StoreCleartextInstance() - " + e.ToString());
                Galvilix.Utility.DBG.ERROR("\tStore file Name: " + storeFileName);
                Galvilix.Utility.DBG.ERROR("\tMetadata file Name: " + metaDataPath);
                throw;
            }
        }

        /// <summary>
        /// Uploads a file by using a stream.
        /// </summary>
        /// <param name="sourceFile"></param>
        /// <param name="destFile"></param>
        /// <param name="displayName"></param>
        /// <returns></returns>
        private string DoCopyFileByStream(string sourceFile, string destFile, string displayName) {
            // An empty display name falls back to the source path for the transfer name.
            string resultMsg = string.Empty;
            string fileName = displayName == string.Empty ? sourceFile : displayName;
            using (Stream sourceStream = File.OpenRead(sourceFile)) {
                Galvilix.Utility.DBG.VERBOSE("RewritableFileStore2::DoCopyFileByStream() - Start to copy - source = " + sourceFile + ", dest = " + destFile);
                resultMsg = UploadFile(sourceStream, destFile, fileName);
                sourceStream.Close();
                Galvilix.Utility.DBG.VERBOSE("RewritableFileStore2::DoCopyFileByStream() - File copied - source = " + sourceFile + ", dest = " + destFile);
            }
            return resultMsg;
        }

        /// <summary>
        /// uploads given stream
        /// </summary>
        /// <param name="sourceStream"></param>
        /// <param name="destFile"></param>
        /// <returns></returns>
        private string UploadFile(Stream sourceStream, string destFile, string name) {
            // Sets the transfer fields from the stream before uploading, so the source stream's
            // Length must be readable. The name and length are cleared when done.
            this.mCurrentTransferFileName = name;
            this.mCurrentTransferFileProgress = 0;
            this.mCurrentTransferFileLength = sourceStream.Length;
            this.mCurrentTransferFileStartTime = DateTime.Now;

            string resultMsg = string.Empty;

            try {
                resultMsg = UploadStream(sourceStream, destFile);

                return resultMsg;
            } catch (Exception e) {
                DBG.ERROR("### RewritableFileStore2::UploadFile() - Error occurred uploading file: " + e.ToString());
                throw;
            }
            finally {
                this.mCurrentTransferFileName = string.Empty;
                this.mCurrentTransferFileLength = 0;
            }
        }

        /// <summary>
        /// Returns true when the latest metadata parses. Any exception while reading or parsing it
        /// removes the file where possible and returns false. FTP stores are not checked.
        /// </summary>
        public bool CheckDCM(FileInstance fi) {
            if (this is FTPFileStore2)
                return true;

            string destDCMPath = ConvertClientPathToStorePath(fi) + ".dcm";

            if (this.bDcmFolderExists && !destDCMPath.StartsWith(mDcmDir)) {
                destDCMPath = destDCMPath.Replace(mUserDir, mDcmDir);
            }

            string fileName = GetFileName(destDCMPath);
            string targetPath = GetDirectoryName(destDCMPath);
            string metaDataPath = AppendPath(targetPath, "." + fileName);

            try {
                using (MemoryStream mem = new MemoryStream()) {
                    DBG.VERBOSE("RewritableFileStore2::CheckDCM() - Load DCM file " + metaDataPath);
                    DoGetFile(metaDataPath, mem);
                    mem.Seek(0, SeekOrigin.Begin);
                    StoreFileInstance f = new StoreFileInstance(mem);
                    f.MetaDataLocation = metaDataPath;
                }

                return true;
            } catch (Exception e) {
                try {
                    DoRemoveFile(metaDataPath);
                    DBG.VERBOSE("RewritableFileStore2::CheckDCM() - Corrupted DCM file, deleted " + metaDataPath + " - " + e.ToString());
                } catch {
                }
                return false;
            }

        }

        // TT 2911
        public bool IsFileBackedUp(FileInstance inst, String sourceFile) {
            // Only checks that the data exists: at the checksum path on a store with a loaded key
            // and an instance with a checksum, otherwise at the client-derived store path.
            bool isBackedUp;

            string pathToInstanceFile = string.Empty;

            if (this.IsEncrypted() && !String.IsNullOrEmpty(inst.Checksum)) {
                // calulate the checksum file instead
                pathToInstanceFile = this.GetStorePathForChecksum(inst.Checksum);
            } else {
                pathToInstanceFile = this.ConvertClientPathToStorePath(inst);
            }
            isBackedUp = FileExists(pathToInstanceFile);
            return isBackedUp;
        }

        /// <summary>
        /// Removes the cleartext data at its resolved StoreLocation, then the metadata.
        /// </summary>
        private void RemoveCleartextInstance(StoreFileInstance instance) {
            DoRemoveFile(RelativeToAbsolutePath(instance.StoreLocation));
            DoRemoveFile(instance.MetaDataLocation);
        }
        #endregion subclass file store ops

        #region files on store utility methods

        /// <summary>
        /// Removes destination folder and all files under that destination folder
        /// </summary>
        /// <param name="destPath">folder path</param>
        public void RemoveBackupDestination(string destPath) {
            // Removes destPath recursively as given, without converting it from a client path.
            lock (mSyncRoot) {
                bool bConnected = this.EnsureConnected();
                if (!bConnected) {
                    DBG.WARNING("*** RewritableFileStore2::RemoveBackupDestination() - Could not remove backup folder - Not connected to " + destPath);
                    return;
                }
                DoRemoveDirectory(destPath, true);
            }
        }

        #endregion files on store utility methods

        #region utility

        /// <summary>
        /// Writes the .jim file: store version, job ID, build and product details, language, and
        /// the revision and schedule settings read from the instance's settings file. GetRevisions
        /// and SaveOldScheduleInfo read these same element names back into local settings, with the
        /// same defaults.
        /// </summary>
        protected void PutIdentifierFile(string path, string jobId) {
            // grab settings values
            String pathToInstance = ConfigManager.Instance.PathToInstanceSettings(jobId);
            XMLSettings.Settings settingsFile = new XMLSettings.Settings(string.Empty, pathToInstance);

            string backupFromNASVal = settingsFile.GetSettingStr("Instance",
                "BackupFromNAS",
                bool.FalseString);

            string scheduledBackupVal = settingsFile.GetSettingStr("Instance",
                "ScheduledBackup",
                bool.FalseString);

            string pauseIndexVal = settingsFile.GetSettingStr("Instance",
                "PauseIndex",
                "0");

            string pauseUntilTimeVal = settingsFile.GetSettingStr("Instance",
                "PauseUntilTime",
                string.Empty);

            string numRevVal = settingsFile.GetSettingStr("ProviderSettings",
                "revisions",
                "2");

            string revisionsOn = settingsFile.GetSettingStr("ProviderSettings",
                "revisions_enabled",
                Boolean.TrueString);

            // generate jim as memory xml
            using (MemoryStream ms = new MemoryStream()) {

                XmlTextWriter w = new XmlTextWriter(ms, Encoding.UTF8);
                try {
                    w.Formatting = System.Xml.Formatting.Indented;
                    w.WriteStartDocument(true);
                    w.WriteComment("This file is automatically generated.");
                    w.WriteStartElement("EvriMexFileStore");
                    w.WriteElementString("Message", "MODIFYING OR DELETING ANYTHING IN HERE WILL CAUSE IRREPARABLE DAMAGE TO YOUR BACKUPS.  DON'T DO IT!");
                    w.WriteElementString("Version", mStoreVersion.ToString());
                    w.WriteElementString("JobId", jobId);
                    w.WriteElementString("BuildVersion", VersionInfo.GetBuildVersion());
                    w.WriteElementString("BuildType", VersionInfo.GetBuildType());
                    w.WriteElementString("eSellerID", ConfigManager.Instance.GetSettingStr(ConfigManager.ConfigFile.Global, "eSellerate", "eSellerId", string.Empty));
                    w.WriteElementString("ProductType", ConfigManager.Instance.GetSettingStr(ConfigManager.ConfigFile.Global, "ProductInfo", "ProductType", "autobackup"));
                    w.WriteElementString("Lang", Branding.Instance.Language);
                    w.WriteElementString("revisions", numRevVal);
                    w.WriteElementString("revisions_enabled", revisionsOn);
                    w.WriteElementString("BackupFromNAS", backupFromNASVal);
                    w.WriteElementString("ScheduledBackup", scheduledBackupVal);
                    w.WriteElementString("PauseIndex", pauseIndexVal);
                    w.WriteElementString("PauseUntilTime", pauseUntilTimeVal);
                    w.WriteEndElement();

                    w.WriteEndDocument();
                    w.Flush();

                    ms.Seek(0, SeekOrigin.Begin);

                    // The stream was rewound above, so the whole document is uploaded. The file is
                    // not hidden here; StoreIdentifierFile does that.
                    DoPutFile(ms, path);

                } finally {
                    w.Close();
                }

                ms.Close();
            }
        }

        /// <summary>
        /// Writes settings.bpi to the job folder, holding a PlanInfo block and the plan's backup
        /// rules, and hides it afterwards. Nothing is written without an instance ID.
        /// </summary>
        public void PutPlanSettings() {
            if (mInstanceID == string.Empty) {
                return;
            }

            // generate settings.bpi as memory xml
            using (MemoryStream ms = new MemoryStream()) {

                XmlTextWriter w = new XmlTextWriter(ms, Encoding.UTF8);
                try {
                    w.Formatting = System.Xml.Formatting.Indented;
                    w.WriteStartDocument(true);
                    w.WriteComment("This file is automatically generated.");
                    w.WriteComment("This file contains backup plan info and rules.");
                    w.WriteComment("MODIFYING OR DELETING ANYTHING IN HERE WILL CAUSE IRREPARABLE DAMAGE TO YOUR BACKUP.  DON'T DO IT!");
                    w.WriteStartElement("BackupPlanSettings");

                    PutPlanInfoToStream(w);
                    PutRulesToStream(w);

                    w.WriteEndElement();

                    w.WriteEndDocument();
                    w.Flush();

                    ms.Seek(0, SeekOrigin.Begin);

                    string path = AppendPath(mUserDir, "settings.bpi");

                    DoPutFile(ms, path);

                    HideFile(path);

                } finally {
                    w.Close();
                }

                ms.Close();

                // The plan's User Name setting, falling back to the ID, is used only for the log
                // line.
                string instanceName = InstanceManager.Instance.GetSettingStr(mInstanceID,
                    "Instance",
                    "User Name",
                    mInstanceID);

                DBG.INFO("RewritableFileStore2::PutPlanSettings() - Saved plan info and rules to settings.bpi for " +
                    instanceName);
            }
        }

        /// <summary>
        /// Reads the plan's current settings through InstanceManager. EncryptedKey is the
        /// hex-wrapped key that PutReadMe copied into local settings, so the plan file carries the
        /// same wrapped key as the ReadMe.
        /// </summary>
        private void PutPlanInfoToStream(XmlTextWriter w) {
            if (mInstanceID == string.Empty) {
                return;
            }
            // get local settings to put on store side
            string eSellerID = ConfigManager.Instance.GetSettingStr(ConfigManager.ConfigFile.Global, "eSellerate", "eSellerId", string.Empty);

            string productType = ConfigManager.Instance.GetSettingStr(ConfigManager.ConfigFile.Global, "ProductInfo", "ProductType", "autobackup");


            // grab settings values
            string encryptedKey = InstanceManager.Instance.GetSettingStr(mInstanceID,
                "Instance",
                "EncryptedKey",
                string.Empty);

            string backupFromNASVal = InstanceManager.Instance.GetSettingStr(mInstanceID,
                "Instance",
                "BackupFromNAS",
                bool.FalseString);

            string scheduledBackupVal = InstanceManager.Instance.GetSettingStr(mInstanceID,
                "Instance",
                "ScheduledBackup",
                bool.FalseString);

            string pauseIndexVal = InstanceManager.Instance.GetSettingStr(mInstanceID,
                "Instance",
                "PauseIndex",
                "0");

            string pauseUntilTimeVal = InstanceManager.Instance.GetSettingStr(mInstanceID,
                "Instance",
                "PauseUntilTime",
                string.Empty);

            string numRevVal = InstanceManager.Instance.GetSettingStr(mInstanceID,
                "ProviderSettings",
                "revisions",
                "2");

            string revisionsOn = InstanceManager.Instance.GetSettingStr(mInstanceID,
                "ProviderSettings",
                "revisions_enabled",
                Boolean.TrueString);




            w.WriteStartElement("PlanInfo");
            w.WriteElementString("Version", mStoreVersion.ToString());
            w.WriteElementString("BuildVersion", VersionInfo.GetBuildVersion());
            w.WriteElementString("BuildType", VersionInfo.GetBuildType());
            w.WriteElementString("eSellerId", eSellerID);
            w.WriteElementString("ProductType", productType);
            w.WriteElementString("Language", Branding.Instance.Language);
            w.WriteElementString("InstanceID", mInstanceID);
            w.WriteElementString("usertoken", mOwnerToken);
            w.WriteElementString("EncryptedKey", encryptedKey);
            w.WriteElementString("revisions", numRevVal);
            w.WriteElementString("revisions_enabled", revisionsOn);
            w.WriteElementString("BackupFromNAS", backupFromNASVal);
            w.WriteElementString("ScheduledBackup", scheduledBackupVal);
            w.WriteElementString("PauseIndex", pauseIndexVal);
            w.WriteElementString("PauseUntilTime", pauseUntilTimeVal);
            w.WriteEndElement();
        }

        /// <summary>
        /// Rules are filtered to those whose provider ID is this instance, then written under
        /// BackupRules without a schema.
        /// </summary>
        private void PutRulesToStream(XmlTextWriter w) {
            if (mInstanceID == string.Empty) {
                return;
            }

            // get rules from database
            ProcessingRules matchingRules = ProcessingRulesHelper.FilterByProviderID(ProcessingRulesManager.Instance.Rules,
                mInstanceID, true);

            w.WriteStartElement("BackupRules");

            // dump rules to memory xml
            matchingRules.WriteXml(w, System.Data.XmlWriteMode.IgnoreSchema);

            w.WriteEndElement();
        }

        /// <summary>
        /// reads in readme.xml
        /// </summary>
        private bool GetReadMe(string path) {

            // Loads ReadMe.xml from path into the cache. With a document already cached it returns
            // true at once, even for another folder. A missing file gives false with the cache
            // still null, and a failed load clears the cache and gives false.
            try {
                if (null != mReadMeDocument)
                    return true;

                string readmePath = AppendPath(path, "ReadMe.xml");
                if (this.FileExists(readmePath) == false) {
                    return false;
                }

                mReadMeDocument = new XmlDocument();
                MemoryStream stream = new MemoryStream();

                try {
                    DoGetFile(AppendPath(path, "ReadMe.xml"), stream);
                    stream.Seek(0, SeekOrigin.Begin);
                    mReadMeDocument.Load(stream);
                } catch (Exception e) {
                    DBG.ERROR("### RewritableFileStore2::GetReadMe() - Failed to load ReadMe file - " + e.ToString());
                    mReadMeDocument = null;
                    return false;
                } finally {
                    if (null != stream) {
                        stream.Dispose();
                    }
                }
            } catch (Exception ce) {
                DBG.ERROR("### RewritableFileStore2::GetReadMe() - Error retrieving ReadMe file - " + ce.ToString());
                mReadMeDocument = null;
                return false;
            }
            return true;
        }

        /// <summary>
        /// Writes given encrypted encryption key to file path given on store side
        /// </summary>
        /// <param name="path"></param>
        /// <param name="encryptedEncryptionKey"></param>
        private void PutReadMe(string path, string encryptedEncryptionKey) {
            // Writes a ReadMe with the version, build details, language, owner token and the
            // wrapped key (empty when null). It then reloads the written bytes as the cached
            // document, so the cache matches the store. The Code element holding the product key
            // is written only when a wrapped key exists.
            using (MemoryStream ms = new MemoryStream()) {
                XmlTextWriter w = new XmlTextWriter(ms, Encoding.UTF8);
                try {
                    w.Formatting = System.Xml.Formatting.Indented;
                    w.WriteStartDocument(true);
                    w.WriteComment("This file is automatically generated.");
                    w.WriteStartElement("EvriMexFileStore");
                    w.WriteElementString("Message", "This directory is being used as an AutoBackup File Store.  MODIFYING OR DELETING ANYTHING IN HERE WILL CAUSE IRREPARABLE DAMAGE TO YOUR BACKUPS.  DON'T DO IT!");
                    w.WriteElementString("Version", mStoreVersion.ToString());
                    w.WriteElementString("BuildVersion", VersionInfo.GetBuildVersion());
                    w.WriteElementString("BuildType", VersionInfo.GetBuildType());
                    w.WriteElementString("eSellerID", ConfigManager.Instance.GetSettingStr(ConfigManager.ConfigFile.Global, "eSellerate", "eSellerId", string.Empty));
                    w.WriteElementString("ProductType", ConfigManager.Instance.GetSettingStr(ConfigManager.ConfigFile.Global, "ProductInfo", "ProductType", "autobackup"));
                    w.WriteElementString("Lang", Branding.Instance.Language);
                    w.WriteElementString("OwnerToken", mOwnerToken);
                    w.WriteElementString("EncryptionKey", encryptedEncryptionKey == null ? string.Empty : encryptedEncryptionKey);
                    // wrote this tag to solve the problem that ReadMe.XML does not contain RegCode before TT 1144.
                    // For backward compatibility if the Code tag is not found we fall back to the current behavior where
                    // RegCode is taken from the registry and database.
                    if (!String.IsNullOrEmpty(encryptedEncryptionKey)) {
                        w.WriteElementString("Code", ConfigManager.Instance.ProductKey);
                    }
                    w.WriteEndElement();

                    w.WriteEndDocument();
                    w.Flush();

                    ms.Seek(0, SeekOrigin.Begin);

                    DoPutFile(ms, path);

                    // Rewound again so the same bytes can be parsed into the cache.
                    ms.Seek(0, SeekOrigin.Begin);

                    mReadMeDocument = new XmlDocument();
                    mReadMeDocument.Load(ms);
                } finally {
                    w.Close();
                }
                ms.Close();
            }

            // also put store settings in local settings.
            // TT 1144
            // A store opened without a plan's id has no plan settings to put them in.
            if (mInstanceID == string.Empty) {
                return;
            }
            // The wrapped key is also saved as the EncryptedKey instance setting, which
            // PutPlanInfoToStream copies into settings.bpi.
            string pathToInstance = ConfigManager.Instance.PathToInstanceSettings(mInstanceID);
            XMLSettings.Settings ls = new XMLSettings.Settings(string.Empty, pathToInstance);
            ls.SaveSettingStr("Instance",
                "EncryptedKey",
                encryptedEncryptionKey);
        }

        /// <summary>
        /// Reads OwnerToken from the cached document only. The result is empty when nothing is
        /// cached or the element is missing.
        /// </summary>
        protected virtual string DoGetOwnerToken() {

            string ownerToken = string.Empty;

            if (null == mReadMeDocument) {
                return ownerToken;
            }
            try {
                XmlElement tokenNode = (XmlElement)mReadMeDocument.SelectSingleNode("descendant::OwnerToken");
                if (null != tokenNode)
                    ownerToken = tokenNode.InnerXml;

                return ownerToken;
            } catch (XmlException) {
                DBG.INFO("RewritableFileStore2::DoGetOwnerToken() - No OwnerToken found in Store ReadMe");
            }

            return string.Empty;
        }

        protected virtual string DoGetEncryptedKey() {
            string encryptionKey = string.Empty;
            // The cache is cleared so that the job folder's ReadMe is read even if the base
            // folder's was cached. After a successful load, the cache holds the job ReadMe.
            mReadMeDocument = null;
            this.GetReadMe(mUserDir);
            if (null == mReadMeDocument) {
                return encryptionKey;
            }
            try {
                XmlElement tokenNode = (XmlElement)mReadMeDocument.SelectSingleNode("descendant::EncryptionKey");
                if (null != tokenNode)
                    encryptionKey = tokenNode.InnerXml;

                return encryptionKey;
            } catch (XmlException) {
                DBG.INFO("RewritableFileStore2::DoGetEncryptedKey() - No OwnerToken found in Store ReadMe");
            }

            return string.Empty;
        }

        protected virtual void DoSetPassword(string password, string instanceID) {
            // Derives the wrapping key from the new password, settles the data key in the order
            // the comment below gives, and writes the job ReadMe with the newly wrapped key.
            byte[] encPass, passSalt;
            Galvilix.Utility.Encryptor.GetEncryptionKeyAndSalt(
                password,
                out encPass,
                out passSalt);

            // Key priority: the key already loaded from the store, then the product key's ASCII
            // bytes, then a newly generated key. RestoreAFile tries the product key and a fixed
            // fallback when decryption fails.
            if (null == mEncryptionKey) {
                if (Galvilix.Utility.ConfigManager.Instance.ProductKey != null && Galvilix.Utility.ConfigManager.Instance.ProductKey != string.Empty) {
                    mEncryptionKey = Encoding.ASCII.GetBytes(Galvilix.Utility.ConfigManager.Instance.ProductKey);
                } else {
                    byte[] keySalt;
                    Galvilix.Utility.Encryptor.GetEncryptionKeyAndSalt(
                        String.Format("{0}{1}", password, DateTime.UtcNow.ToFileTime()),
                        out mEncryptionKey, out keySalt);
                }
            }
            byte[] encryptedKey = Galvilix.Utility.Encryptor.EncryptBytes(mEncryptionKey, encPass);

            // need to get readme and add EncryptionKey element
            string path = this.AppendPath(mUserDir, "ReadMe.xml");
            // PutReadMe rewrites the whole job ReadMe with the current owner token, and also
            // updates the EncryptedKey setting when an instance ID is set.
            PutReadMe(path, HexToByteArray.HexEncoding.ToString(encryptedKey));
        }

        /// <summary>
        /// Reads Version from the cached ReadMe, loading the base folder's only when nothing is
        /// cached. An empty destination, a missing element or an unparsable value gives 0.0, which
        /// the compatibility check treats as a new store.
        /// </summary>
        protected virtual Version GetStoreVersion() {
            Galvilix.Utility.DBG.VERBOSE("RewritableFileStore2::GetStoreVersion - Start Function");
            // default version - our destination is empty
            Version v = new Version();
            Galvilix.Utility.DBG.VERBOSE("RewritableFileStore2::GetStoreVersion - GetReadMe");
            GetReadMe(mBaseDir);
            if (null != mReadMeDocument) {
                try {
                    XmlElement versionNode = (XmlElement)mReadMeDocument.SelectSingleNode("descendant::Version");
                    if (null != versionNode)
                        v = new Version(versionNode.InnerXml);
                    Galvilix.Utility.DBG.VERBOSE("RewritableFileStore2::GetStoreVersion - version: " + v);
                } catch (Exception e) {
                    Galvilix.Utility.DBG.ERROR("RewritableFileStore2::GetStoreVersion - Error:" + e.ToString());
                }
            }
            return v;
        }

        /// <summary>
        /// Example with this code's 2.5: a store at 2.1 or 0.0 passes, while 1.x or 3.x fails.
        /// </summary>
        private bool IsStoreVersionCompatible(Version storeVersion) {
            return (storeVersion.Major == 0 || // v0 for new destinations
                mStoreVersion.Major == storeVersion.Major);
        }

        /// <summary>
        /// Searches the store base directory and enumerates jobs.
        /// </summary>
        /// <returns></returns>
        private JobInfo[] DoEnumStoreJobs() {
            // Lists job folders under the base folder, each with its encryption flag and owner
            // token. A disconnected store gives an empty list and an incompatible version throws.
            // A 0.x store gives an empty list but is still disconnected.
            Galvilix.Utility.DBG.VERBOSE("RewritableFileStore2::DoEnumStoreJobs - Start Function");
            ArrayList ret = new ArrayList();

            // get our tenant token
            string tokenString = Galvilix.Utility.ConfigManager.Instance.ProductKey;

            string token = string.Empty;
            if (tokenString.Length > 0) {
                Galvilix.Utility.DBG.VERBOSE("RewritableFileStore2::DoEnumStoreJobs - user token");
                token = Encryptor.HashFromString(tokenString);
            }

            bool bConnected = EnsureConnected();
            if (!bConnected) {
                Galvilix.Utility.DBG.VERBOSE("RewritableFileStore2::DoEnumStoreJobs - not connected");
                return new JobInfo[0];
            }

            Galvilix.Utility.DBG.VERBOSE("RewritableFileStore2::DoEnumStoreJobs - GetStoreVersion");
            Version v = GetStoreVersion();
            Galvilix.Utility.DBG.VERBOSE("RewritableFileStore2::DoEnumStoreJobs - Version: " + v);
            if (false == IsStoreVersionCompatible(v)) {
                Galvilix.Utility.DBG.VERBOSE("RewritableFileStore2::DoEnumStoreJobs - Store version is not supported");
                throw new VersionMismatchException("The selected store cannot be used because it was created by a different version.",
                    this.mStoreVersion, v);
            }

            Galvilix.Utility.DBG.VERBOSE("RewritableFileStore2::DoEnumStoreJobs - Verify Token");
            // Only stores with a nonzero major version are scanned.
            if (v.Major > 0) {
                Galvilix.Utility.DBG.VERBOSE("RewritableFileStore2::DoEnumStoreJobs - v.Major>0");
                // The store-level token is used for v1 jobs, which have no ReadMe of their own.
                string ownerToken = GetOwnerToken();
                // build ret based on directory names - don't search directories
                // starting with "_" those are system reserved
                foreach (string job in DoEnumDirectories(mBaseDir)) {
                    DirectoryInfo di = new DirectoryInfo(AppendPath(mBaseDir, job));
                    // Hidden directories are skipped; the others go on to be examined as jobs. A
                    // store not on this computer has no such folder here, and its folders all go on.
                    if (di.Exists && (di.Attributes & FileAttributes.Hidden) == FileAttributes.Hidden) {
                        Galvilix.Utility.DBG.VERBOSE("RewritableFileStore2::DoEnumStoreJobs - Skip hidden folders");
                    } else {
                        // Note bug fix: TT 1397 - if config folder contains OCRBranding.xml this is regular config folder
                        if (job == "config") {
                            Galvilix.Utility.DBG.VERBOSE("RewritableFileStore2::DoEnumStoreJobs - Skip config folders");
                            string pathInstance = AppendPath(mBaseDir, job);
                            // A config folder holding OCRBranding.xml is skipped; one without it
                            // is still examined as a job.
                            if (true == this.FileExists(AppendPath(pathInstance, "OCRBranding.xml")))
                                continue;
                        }
                        string langResourcesPath = AppendPath(mBaseDir, job);
                        // Folders holding OCR.resources.dll, and names starting with '_' such as
                        // _store, are not listed as jobs.
                        if (this.FileExists(AppendPath(langResourcesPath, "OCR.resources.dll"))) {
                            Galvilix.Utility.DBG.VERBOSE("RewritableFileStore2::DoEnumStoreJobs - Skip language resources folder");
                        } else if (!job.StartsWith("_")) {
                            Galvilix.Utility.DBG.VERBOSE("RewritableFileStore2::DoEnumStoreJobs - Start working dir");
                            bool ismd = false;
                            string ownerToken2 = string.Empty;
                            // v2 jobs report their own encryption flag and owner token from their
                            // ReadMe, while v1 jobs are listed as not encrypted.
                            if (this.IsV2Job(job)) {
                                Galvilix.Utility.DBG.VERBOSE("RewritableFileStore2::DoEnumStoreJobs - IsV2Job");
                                ismd = IsV2JobEncrypted(job);
                                ownerToken2 = GetOwnerToken(job);
                            } else {
                                Galvilix.Utility.DBG.VERBOSE("RewritableFileStore2::DoEnumStoreJobs - Not IsV2Job");
                                ownerToken2 = ownerToken;
                            }
                            Galvilix.Utility.DBG.VERBOSE("RewritableFileStore2::DoEnumStoreJobs - Prepare to add JobInfo");
                            JobInfo toadd = new JobInfo(ismd, job, ownerToken2, v);
                            ret.Add(toadd);
                        }
                    }
                }
            }
            Galvilix.Utility.DBG.VERBOSE("RewritableFileStore2::DoEnumStoreJobs - DoDisconnect");
            // The enumeration ends disconnected, even though it connected through EnsureConnected.
            DoDisconnect();

            return (JobInfo[])ret.ToArray(typeof(JobInfo));
        }

        /// <summary>
        /// Connects only while mConnected is false, under lock(this) rather than mSyncRoot, and
        /// returns whatever mConnected holds afterwards.
        /// </summary>
        protected virtual bool EnsureConnected() {
            Galvilix.Utility.DBG.VERBOSE("RewritableFileStore2::EnsureConnected - Start Function");
            lock (this) {
                if (false == mConnected) {
                    DoConnect();
                }
            }
            Galvilix.Utility.DBG.VERBOSE("RewritableFileStore2::EnsureConnected - mConnected: " + mConnected);
            return mConnected;
        }

        /// <summary>
        /// Ensures the base directory structure exists and is initialized with the right metadata
        /// </summary>
        protected virtual void EnsureBaseStructure(string encryptedEncryptionKey, bool createDCM) {
            // Creates the base, job, _temp and _store folders as needed, empties an existing
            // _temp, and marks and hides folders with only a warning on failure. It writes ReadMe
            // files where none can be read. InitJob runs it between DoConnect and DoDisconnect.
            if (false == DirectoryExists(mBaseDir)) {
                DBG.VERBOSE("RewritableFileStore2::EnsureBaseStructure() - Creating base dir: " + mBaseDir);
                DoCreateDirectory(mBaseDir);
            }

            try {
                MarkSystemDir(mBaseDir);
            } catch (Exception) {
                DBG.WARNING("*** RewritableFileStore2::EnsureBaseStructure() - Unable to mark folder as system: " + mBaseDir);
            }


            if (false == DirectoryExists(mUserDir)) {
                DBG.VERBOSE("RewritableFileStore2::EnsureBaseStructure() - Creating store dir: " + mUserDir);
                DoCreateDirectory(mUserDir);
            }

            // cleanup any lingering files in temp dir and create as necessary
            if (DirectoryExists(mTempDir)) {
                // Leftover uploads in _temp are removed, and a clean-up failure is only logged.
                try {
                    this.CleanDirectory(mTempDir);
                } catch {
                    DBG.ERROR("### RewritableFileStore2::EnsureBaseStructure() - Failed to clean up temp dir");
                }
            } else {
                DBG.VERBOSE("RewritableFileStore2::EnsureBaseStructure() - Creating new temp dir: " + mTempDir);
                DoCreateDirectory(mTempDir);
            }

            try {
                MarkSystemDir(mTempDir);
            } catch (Exception) {
                DBG.WARNING("*** RewritableFileStore2::EnsureBaseStructure() - Unable to mark folder as system: " + mTempDir);
            }

            try {
                HideDirectory(mTempDir);
            } catch (Exception) {
                DBG.WARNING("*** RewritableFileStore2::EnsureBaseStructure() - Unable to mark folder as hidden: " + mTempDir);
            }

            // TT 1142
            if (false == DirectoryExists(mStoreDir)) {
                DBG.VERBOSE("RewritableFileStore2::EnsureBaseStructure() - Creating store dir: " + mStoreDir);
                DoCreateDirectory(mStoreDir);
            }

            try {
                MarkSystemDir(mStoreDir);
            } catch (Exception) {
                DBG.WARNING("*** RewritableFileStore2::EnsureBaseStructure() - Unable to mark folder as system: " + mStoreDir);
            }

            try {
                HideDirectory(mStoreDir);
            } catch (Exception) {
                DBG.WARNING("*** RewritableFileStore2::EnsureBaseStructure() - Unable to mark folder as hidden: " + mStoreDir);
            }

            // Same formula as the constructor. bDcmFolderExists is set when the folder is found
            // but never cleared here.
            mDcmDir = AppendPath(mUserDir, "_dcm");

            if (DirectoryExists(mDcmDir)) {
                bDcmFolderExists = true;
            }

            if (createDCM) {
                // The presence of the dcm folder is the marker indicating that we have
                // v1.x data
                DBG.VERBOSE("RewritableFileStore2::EnsureBaseStructure() - Creating dcm dir: " + mDcmDir);
                // Creating _dcm also saves DCMFolder=True in the instance settings, so later
                // constructions read the flag back.
                this.DoCreateDirectory(mDcmDir);
                string pathToInstance = ConfigManager.Instance.PathToInstanceSettings(mInstanceID);
                XMLSettings.Settings ls = new XMLSettings.Settings(string.Empty, pathToInstance);
                ls.SaveSettingStr("Instance",
                    "DCMFolder",
                    bool.TrueString);
                bDcmFolderExists = true;

                try {
                    MarkSystemDir(mDcmDir);
                } catch (Exception) {
                    DBG.WARNING("*** RewritableFileStore2::EnsureBaseStructure() - Unable to mark folder as system: " + mDcmDir);
                }

                try {
                    HideDirectory(mDcmDir);
                } catch (Exception) {
                    DBG.WARNING("*** RewritableFileStore2::EnsureBaseStructure() - Unable to mark folder as hidden: " + mDcmDir);
                }
            }

            // The cache is cleared before each check, so the job ReadMe and then the base ReadMe
            // are each read from their own folder. An existing ReadMe is left untouched, so a
            // repeated InitJob keeps the wrapped key already on the store.
            mReadMeDocument = null;

            if (GetReadMe(mUserDir) == false) {
                string userPath = AppendPath(mUserDir, "ReadMe.xml");
                PutReadMe(userPath, encryptedEncryptionKey);
            }

            mReadMeDocument = null;

            if (GetReadMe(mBaseDir) == false) {
                string basePath = AppendPath(mBaseDir, "ReadMe.xml");
                PutReadMe(basePath, encryptedEncryptionKey);
                // The base folder also gets a second copy of the same XML under a .txt name.
                string rootPath = AppendPath(mBaseDir, "DO NOT MODIFY!!.txt");
                PutReadMe(rootPath, encryptedEncryptionKey);
            }
        }
        #endregion utility

        /// <summary>
        /// Finds an instance in the store and downloads it to the destination file.
        /// </summary>
        /// <param name="instance">the instance to retrieve</param>
        /// <param name="destFile">target file (fully qualified path)</param>
        public void GetInstance(FileInstance instance, string destFile) {
            // Creates or truncates destFile locally and downloads the instance into it; the nested
            // GetInstance re-enters the same lock.
            lock (this.mSyncRoot) {
                using (FileStream outputStream = File.Create(destFile)) {
                    GetInstance(instance, outputStream);
                }
            }
        }

        /// <summary>
        /// Goes to store and pulls down an instance of a file 
        /// </summary>
        /// <param name="instance"></param>
        /// <param name="outputStream"></param>
        public void GetInstance(FileInstance instance, Stream outputStream) {
            // Does nothing when disconnected; otherwise DoGetInstance resolves the instance and
            // streams its data.
            lock (this.mSyncRoot) {
                bool bConnected = this.EnsureConnected();
                if (!bConnected) {
                    return;
                }

                DoGetInstance(instance, outputStream);
            }
        }

    }
}

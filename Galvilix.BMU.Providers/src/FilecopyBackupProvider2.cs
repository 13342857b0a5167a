/*
 * Backs up and restores files through an FSFileStore2 store rooted at a configured destination
 * directory and tagged with a user/machine string. Config fills the destination, user/machine and
 * proxy flag from the settings, and CreateFileStore then uses them to build the store either
 * in-process or through a factory reached over a remoting named pipe. The static helpers each open
 * a short-lived store for one task (validating or committing a configuration, listing existing
 * jobs, checking versions or passwords) and turn unexpected failures into ConfigurationException.
 * The per-file and per-directory operations first make sure the store is connected, then copy data
 * in or out, passing it through a temp file when encryption is involved.
 */
using System;
using System.Collections;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;

using XMLSettings;
using Microsoft.Samples.DPAPI;
using System.Runtime.Remoting;
using Galvilix.Utility;
using Galvilix.EvriMex;
using Galvilix.EvriMex.Providers;
using Galvilix.EvriMex.DataAccess;
using Galvilix.EvriMex.Utility;
using System.Windows.Forms;
using System.Net.Sockets;

namespace Galvilix.BMU.Providers
{
	public class FileCopyBackupProvider2 : BackupProviderBase
	{
		public FileCopyBackupProvider2()
		{
		}

		public const string ConfigUserName = "user";

        /// <summary>
        /// Destination root taken from the "dest" setting; CreateFileStore passes it to the factory
        /// as the store's base directory.
        /// </summary>
        protected string mBaseDir;
        /// <summary>
        /// User/machine string from "usermachine", defaulting to a fixed placeholder; it is the
        /// second argument that selects the store under mBaseDir.
        /// </summary>
        protected string mUserDir;
        /// <summary>
        /// CanRestore throws ObjectDisposedException while this is true.
        /// </summary>
        private bool IsDisposed = false;
        /// <summary>
        /// From "proxy_filecopy"; when true, CreateFileStore gets its factory from the remoting
        /// pipe endpoint instead of creating one locally.
        /// </summary>
        private bool mUseUserProxyFileStore = false;

        /// <summary>
        /// The reads below are in a finally block, so they run even when base.Config throws; a
        /// missing "dest" then throws ConfigurationException, which replaces any exception coming
        /// from base.Config.
        /// </summary>
        public override void Config(Hashtable settings)
        {
            try
            {
                base.Config(settings);
            }
            finally
            {
                if (mConfig.ContainsKey("dest"))
                {
                    mBaseDir = (string)mConfig["dest"];
                }
                else
                    throw new ConfigurationException("missing Dest Dir config element");

                if (mConfig.ContainsKey("proxy_filecopy"))
                    mUseUserProxyFileStore = Convert.ToBoolean(mConfig["proxy_filecopy"]);

                if (mConfig.ContainsKey("usermachine"))
                {
                    mUserDir = (string)mConfig["usermachine"];
                }
                else
                    mUserDir = "unknown user.unknown machine";

                DBG.INFO("Backing up to: " + mUserDir);
            }
        }


        /// <summary>
        /// When the base check passes, its result is returned unchanged. Otherwise, a store whose
        /// job identifier is empty has never held a backup, so it is claimed for this instance by
        /// writing mInstanceID and then accepted. A store that already carries some other
        /// identifier stays rejected.
        /// </summary>
        protected override bool ValidStoreDestination()
        {
            bool bRetVal = base.ValidStoreDestination();
            if (!bRetVal)
            {
                FSFileStore2 vstore = mStore as FSFileStore2;

                string jim = vstore.GetJIM();

                // backup to this store never occured if job identifier missing
                if (jim == String.Empty)
                {
                    mStore.StoreIdentifierFile(mInstanceID);
                    bRetVal = true;
                }
            }
            return (bRetVal);
        }
    
        /// <summary>
        /// Checks a destination before it is saved: the destination directory is prepared, a store
        /// is opened and validated, and its free and used space are reported. A missing "dest" is
        /// an error, but a missing "usermachine" is only logged and replaced by the placeholder.
        /// </summary>
        public static SpaceInfo ValidateConfiguration(Settings config)
        {
            string destPath=null;
            string usermachine=null;
            destPath = config.GetSettingStr("ProviderSettings", "dest", null);
            if (destPath == null)
                throw new ConfigurationException("missing Dest Dir config element");

            usermachine = config.GetSettingStr("ProviderSettings", "usermachine", null);
            if (usermachine == null)
            {
                DBG.ERROR("ConfigUserMachine not found in config");
                usermachine = "unknown user.unknown machine";
            }

            //if potential problems, create directory for us
            try
            {
                FileUtilities.Check_BMU_Directory( destPath );

                //this will raise various exceptions during problems
                using (FSFileStore2 store = new FSFileStore2(destPath, usermachine))
                {
                    store.Validate();

                    SpaceInfo retVal = new SpaceInfo(
                            ProviderDestinationStatus.Valid,
                            true,
                            store.GetAvailableSpace(),
                            store.GetUsedSpace(),
                            0);
                    store.Dispose();
                    return retVal;
                }
            }
            catch (ConfigurationException)
            {
                // Rethrown as is so the general handler below does not wrap a configuration error
                // a second time.
                throw;
            }
            catch (Exception e)
            {
                throw new ConfigurationException("Failed to connect to destination", e);
            }
        }

        /// <summary>
        /// Binds a destination to a job. The product key is hashed into the "secure" value and the
        /// job is initialized. After a successful Connect, the instance identifier is written, the
        /// one-click restore executable is copied if requested, and the store is pinged and
        /// disconnected.
        /// </summary>
        public static void CommitConfiguration(Hashtable config, bool bCopyOneClick)
        {
            string destPath;
            string usermachine;
            string instanceID;
            destPath = (string)config["dest"];
            if (destPath == null)
                throw new ConfigurationException("missing Dest Dir config element");

            usermachine = (string)config["usermachine"];
            if (usermachine == null)
            {
                DBG.ERROR("ConfigUserMachine not found in config");
                usermachine = "unknown user.unknown machine";
            }
            instanceID = (string)config["InstanceID"];
            if (instanceID == null)
            {
                DBG.ERROR("ConfigUserMachine not found in config");
                instanceID = "<invalid job id>";
            }

            //this will raise various exceptions during problems
            try
            {
                using (FSFileStore2 store = new FSFileStore2(destPath, usermachine))
                {
                    string encryptionkey =
                        ConfigManager.Instance.ProductKey;

                    string secure = String.Empty;
                    // With an empty product key, secure stays String.Empty.
                    if (encryptionkey.Length > 0)
                        secure = Encryptor.HashFromString(encryptionkey);

                    string password = config["encryption_password"] as string;
                    // The password is held in DPAPI-protected form; only a non-empty value is
                    // unprotected, so null or empty passes through as is.
                    if (password != null && password != String.Empty)
                        password = DataProtection.UnprotectData(password);

                    // The raw product key, not its hash, is used as the encryption key; an empty
                    // product key falls back to the base class's dummy password.
                    string actual_encryption_key = (encryptionkey.Length == 0)
                            ? BackupProviderBase.sDummyEncryptionPassword
                            : encryptionkey;
                    store.InitJob(secure, password, actual_encryption_key);

                    // invalid user name/password should throw an exception
                    if (store.Connect(secure, password))
                    {
                        store.StoreIdentifierFile(instanceID);
                        if (bCopyOneClick)
                            store.PutOneClickRestoreExe();
                        store.Ping();
                        store.Disconnect();
                    }
                    else
                        throw new ConfigurationException("Failed to connect to store");
                }
            }
            catch (PasswordException e)
            {
                // A rejected password is reported as needing user intervention with
                // InvalidParameters rather than as a configuration failure.
                throw new UserInterventionRequiredException(Galvilix.EvriMex.Providers.ResultCode.InvalidParameters,
                    "Password invalid", e);
            }
            catch (Exception e)
            {
                throw new ConfigurationException("Failed to connect to destination", e);
            }
        }

        public override System.IO.Stream GetImageStream()
        {
            Assembly _assembly = Assembly.GetExecutingAssembly();
            // GetManifestResourceStream returns null if no resource with this name is embedded.
            return _assembly.GetManifestResourceStream("Galvilix.BMU.Providers.netfolder.bmp");
        }

        public override System.IO.Stream GetGrayImageStream()
        {
            Assembly _assembly = Assembly.GetExecutingAssembly();
            return _assembly.GetManifestResourceStream("Galvilix.BMU.Providers.netfolder_gray.png");
        }

        /// <summary>
        /// File-copy stores always support restore; the only failure is use after disposal.
        /// </summary>
        public override bool CanRestore()
        {
            if (IsDisposed)
                throw new ObjectDisposedException("Object Disposed");

            return true;
        }

        /// <summary>
        /// determine if a store contains encrypted version 1 job files
        /// </summary>
        /// <param name="storeRoot">root directory of the store</param>
        /// <param name="user">name of user</param>
        /// <returns>true if the store contains encrypted version 1 job files</returns>
        public static bool IsV1Job(string storeRoot, string user)
        {
            // this will raise various exceptions
            try
            {
                // The store exists for this single query and is disposed by the using block even
                // when the method returns from inside it.
                using (FSFileStore2 store = new FSFileStore2(storeRoot, user))
                {
                    return (store.IsV1Job());
                }
            }
            catch (VersionMismatchException) { throw; }
            catch (OwnershipException) { throw; }
            catch (Exception e2)
            {
                // VersionMismatchException and OwnershipException are rethrown unchanged above so
                // callers can tell them apart; every other failure becomes ConfigurationException.
                throw new ConfigurationException("Failed to connect to destination", e2);
            }
        }

        /// <param name="storeRoot">root directory of the store</param>
        /// <param name="user">name of user</param>
        /// <param name="password">password to validate</param>
        /// <returns>true if password is valid</returns>
        public static bool IsPasswordValid(string storeRoot, string user, string password)
        {
            // this will raise various exceptions
            try
            {
                using (FSFileStore2 store = new FSFileStore2(storeRoot, user))
                {
                    return (store.IsPasswordValid(password));
                }
            }
            catch (VersionMismatchException) { throw; }
            catch (OwnershipException) { throw; }
            catch (Exception e)
            {
                throw new ConfigurationException("Failed to connect to destination", e);
            }
        }

        /// <summary>
        /// call this AFTER IsV1Job returns true to determine if it's encrypted
        /// </summary>
        public static bool IsV1JobEncrypted(string storeRoot, string jobName)
        {
            // this will raise various exceptions
            try
            {
                // Opened with an empty user, because the lookup is driven by jobName rather than
                // by a user's store.
                using (FSFileStore2 store = new FSFileStore2(storeRoot, String.Empty))
                {
                    return (store.IsV1JobEncrypted(jobName));
                }
            }
            catch (VersionMismatchException) { throw; }
            catch (OwnershipException) { throw; }
            catch (Exception e2)
            {
                throw new ConfigurationException("Failed to connect to destination", e2);
            }
        }

        /// <summary>
        /// Lists every job held under storeRoot; the store is opened with an empty user, and the
        /// same exception handling applies as in the other helpers.
        /// </summary>
        public static JobInfo[] GetExistingJobList(string storeRoot)
        {
            try
            {
                using (FSFileStore2 store = new FSFileStore2(storeRoot, String.Empty))
                {
                    JobInfo[] ji = store.EnumStoreJobs();
                    return ji;
                }
            }
            catch (VersionMismatchException) { throw; }
            catch (OwnershipException) { throw; }
            catch (Exception e2)
            {
                throw new ConfigurationException("Failed to connect to destination", e2);
            }
        }

        /// <summary>
        /// Names of the backup plans already kept in the store at storeRoot.
        /// </summary>
        public static string[] GetExistingStoreInstanceNames(string storeRoot)
        {
            JobInfo[] jobs = GetExistingJobList(storeRoot);
            // One name per JobInfo, in the order the store lists them; a store with no jobs yields
            // an empty array. Exceptions from GetExistingJobList propagate unchanged.
            string[] names = new string[jobs.Length];
            for (int i = 0; i < jobs.Length; i++)
                names[i] = jobs[i].Name;
            return names;
        }

        /// <summary>
        /// Returns null when the store holds no "EvriMex.ProcessingRules" metadata and also on any
        /// failure; failures are only logged, never thrown.
        /// </summary>
        public static ProcessingRules GetExistingProcessingRules(string storeRoot, string user)
        {
            ProcessingRules rules = null;
            try
            {
                using (FSFileStore2 store = new FSFileStore2(storeRoot, user))
                {
                    Stream s = store.GetMetaData(
                        "EvriMex.ProcessingRules");
                    if (s != null)
                    {
                        rules = new ProcessingRules();
                        rules.ReadXml(s);

                        // The provider IDs in the loaded rules are rewritten through the helper
                        // before they are handed back.
                        ProcessingRulesHelper.ReplaceProviderID(
                            rules, String.Empty, Guid.Empty.ToString());

                        s.Close();
                    }
                }
            }
            catch (Exception e)
            {
                DBG.ERROR(e.ToString());
            }
            return (rules);
        }

		/// <summary>
		/// Reports space on the volume that holds the destination rather than inside the store. For
		/// example, "D:\Backups\Job" gives root "D:\"; with a capacity of 500 GB and 200 GB free,
		/// it reports 200 free and 300 used.
		/// </summary>
		public static SpaceInfo GetSpaceInformation(Settings config)
        {
			string bupath = (string)config.GetSettingStr("ProviderSettings", "dest", "");
			
			string drive = (bupath == null || bupath.Length == 0) ? String.Empty : System.IO.Path.GetPathRoot(bupath);
			// An empty "dest" leaves drive empty, and Directory.Exists("") is false, so a missing
			// destination and an absent volume both report InvalidSpace with zero sizes.
			if(!System.IO.Directory.Exists(drive)) return new SpaceInfo(ProviderDestinationStatus.InvalidSpace, false, 0, 0, 0);

			Galvilix.Interop.DriveInfo info = new Galvilix.Interop.DriveInfo(drive);
			return new SpaceInfo(ProviderDestinationStatus.Valid, true, info.FreeSpace, info.Capacity-info.FreeSpace, 0);
		}


        /// <summary>
        /// The directory is created in the store before the base class handles the path, so files
        /// backed up into it have a place to go.
        /// </summary>
        public override ResultCode BackupDirectory(string path)
        {
            if (!EnsureStoreConnected())
                throw new NotReadyException("Store not available");

            mStore.CreateDirectory(path);
            ResultCode ret = base.BackupDirectory(path);
            return (ret);
        }

        /// <summary>
        /// In secure mode the file is encrypted into a temp file with the store's key, and that
        /// temp file is uploaded. Otherwise the source path is uploaded directly. The first
        /// PutInstance flag is true only on the encrypted path.
        /// </summary>
        protected override bool BackupAFile(string fileToBackup, FileInstance inst)
        {
            if (!EnsureStoreConnected())
                throw new NotReadyException("Store not available");

            if (mSecure)
            {
				string temp = FileUtilities.GetTempFile();
				try
				{
					string key = mStore.GetEncryptionKey();
					// An empty key aborts before anything is encrypted or written to the store.
					if(key.Length==0)
						throw new ConfigurationException("No encryption key!");

                    FileUtilities.Encrypt(fileToBackup, temp, key);
                    // previousBackupExists: the store keeps the version it holds, if any, as an older one.
					mStore.PutInstance(new StoreFileInstance(inst), temp, true, true, false);
				}
				finally
				{
                    // The temp copy is released whether encryption and upload succeed or throw.
                    FileUtilities.ReleaseTempFile(temp);
                }
            }
            else
                mStore.PutInstance(new StoreFileInstance(inst),
                    fileToBackup, false, true, false);
            return (true);
        }

        /// <summary>
        /// Looks up the stored instance, which must exist. Encrypted data is first written to a
        /// temp file and decrypted into restoreFilePath; plain data is streamed straight into it.
        /// Timestamps and attributes are then applied on a best-effort basis.
        /// </summary>
        protected override bool RestoreAFile(FileInstance inst, string restoreFilePath, ArrayList encryptionKeys)
        {
            if (!EnsureStoreConnected())
                throw new NotReadyException("Store not available");

            // get store instance:
            StoreFileInstance sinst =
                mStore.GetInstanceInfo(inst);
            if (sinst == null)
                throw new GalvilixException(
                    "failed to find store instance for " + inst.ToString());

            if (sinst.Encrypted)
            {
                bool bDecrypted = false;
                //decrypt to temp and make file
                string temp = FileUtilities.GetTempFile();
                try
                {
                    using (Stream ostr = File.OpenWrite(temp))
                    {
                        //get the instance and write it to the temp file
                        mStore.GetInstance(inst, ostr);
                        ostr.Close();
                    }

                    string key = String.Empty;

                    // Keys are tried in list order, and a null or empty entry stands for the
                    // store's own key. For example, with ["", "old"] the store key is tried first,
                    // and "old" is tried only if that raises CryptographicException. The first key
                    // that decrypts wins.
                    foreach (string encryptionKey in encryptionKeys)
                    {
                        if (encryptionKey == null || encryptionKey == String.Empty)
                            key = mStore.GetEncryptionKey();
                        else key = encryptionKey;

                        if (key.Length == 0)
                            throw new ConfigurationException("No encryption key!");
                        
                        try
                        {
                            FileUtilities.Decrypt(temp, restoreFilePath, key);
                            bDecrypted = true;
                            break;  // break loop when decrpyted
                        }
                        catch (CryptographicException) { }
                    }
                    // Reached when every key failed, or when the list was empty, so the last
                    // CryptographicException is not lost silently.
                    if (!bDecrypted)
                        throw new CryptographicException();
                }
                finally
                {
                    // Deleted whether decryption succeeded or not.
                    FileUtilities.ReleaseTempFile(temp);
                }
            }
            else
            {
                //just copy to restore point:
                using (Stream ostr = File.Create(restoreFilePath))
                {
                    try
                    {
                        //get the instance and write it to the restore stream
                        mStore.GetInstance(inst, ostr);
                        ostr.Close();
                    }
                    finally
                    {
                        if (ostr != null)
                            ostr.Dispose();
                    }
                }
            }

            try
            {
                // touch the newly restore file to match file system info object

                File.SetCreationTime(restoreFilePath, inst.CreationTimeUtc.ToLocalTime());
                File.SetLastWriteTime(restoreFilePath, inst.LastWriteTimeUtc.ToLocalTime());
            }
            catch (Exception e1)
            {
                // A failure here is only logged; the restore still counts as successful.
                DBG.VERBOSE("Error setting restored file's created/last modified time: " + e1.ToString());
            }

            try
            {
                // set the file's attributes to that of the original file
                File.SetAttributes(restoreFilePath, inst.Attributes);
            }
            catch (Exception e2)
            {
                DBG.VERBOSE("Error setting restored file's attributes: " + e2.ToString());
            }
                
            return (true);
        }

        /// <summary>
        /// Activator.GetObject only builds a remoting proxy and does not contact the pipe server,
        /// so an absent proxy shows up at GetFileStore. Socket or pipe errors there are logged and
        /// leave the result null; any other exception propagates.
        /// </summary>
        protected override IFileStore2 CreateFileStore()
        {
            FSFileStore2Factory proxyFactory = null;
            FSFileStore2 fileStoreProxy = null;

            if (mUseUserProxyFileStore)
                proxyFactory = (FSFileStore2Factory)Activator.GetObject(
                    typeof(FSFileStore2Factory),
                    "pipe://EvriMex_FS2Proxy/EvriMex_FSFileStore2Factory");
            else
                proxyFactory = new FSFileStore2Factory();

            if (proxyFactory != null)
            {
                try
                {
                    fileStoreProxy = proxyFactory.GetFileStore(mBaseDir, mUserDir);
                }
                catch (SocketException) { DBG.VERBOSE("User Proxy not available to access " + mBaseDir); }
                catch (Microsoft.Samples.Runtime.Remoting.Channels.Pipe.PipeIOException) { DBG.VERBOSE("User Proxy not available to access " + mBaseDir); }
            }

            return fileStoreProxy;
        }

        /// <summary>
        /// Connected means a store object exists and answers Ping; a store that fails to ping
        /// counts as disconnected.
        /// </summary>
        protected override bool IsConnected()
        {
            return (mStore != null && mStore.Ping());
        }

        /// <summary>
        /// Delegates to the base Connect; every per-file and per-directory operation here throws
        /// NotReadyException when this returns false.
        /// </summary>
        protected bool EnsureStoreConnected()
        {
            return Connect();
        }
    }
}

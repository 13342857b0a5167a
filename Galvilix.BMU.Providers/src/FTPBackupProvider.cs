/*
 * Backs files up to an FTP store and restores them from it, with FTPFileStore2 doing all
 * transfers. Config reads the host, port, directories, user name and password from the settings
 * table and decodes the password; CreateFileStore then builds the store from those fields, so
 * Config has to run first. The static helpers each open their own short-lived store from values
 * they are given, to commit or check a configuration or to query existing jobs. Most of them pass
 * login and not-responding failures through unchanged and wrap other errors in
 * ConfigurationException. BackupAFile uploads each file, encrypting it to a temp file first when
 * mSecure is set, and RestoreAFile downloads an instance, tries the given keys in turn to decrypt
 * it, then restores its times and attributes.
 */
using System;
using System.Collections;
using System.IO;
using System.Security.Cryptography;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.Samples.DPAPI;
using Galvilix.Utility;
using Galvilix.EvriMex;
using Galvilix.EvriMex.DataAccess;
using Galvilix.EvriMex.Providers;
using Galvilix.EvriMex.Utility;


namespace Galvilix.BMU.Providers
{
	/// <summary>
	/// Implement backup to a remote Galvilix storage accessible via FTP
	/// </summary>
	public class FTPBackupProvider : BackupProviderBase
	{
		/// <summary>
		/// set up constants 
		/// </summary>
		public const string ConfigHost      = "host";
		/// <summary>
		/// These are the key names read from the Hashtable by Config and CommitConfiguration, and
		/// under the "ProviderSettings" section by ValidateConfiguration.
		/// </summary>
		public const string ConfigPort      = "port";
		public const string ConfigDir       = "dir";
		public const string ConfigUserMachine = "usermachine";
		public const string ConfigUserName  = "user";
		public const string ConfigPassword  = "password";
		/// <summary>
		/// Filled by Config and handed unchanged to FTPFileStore2 in CreateFileStore; the initial
		/// values here are overwritten whenever Config runs.
		/// </summary>
		protected string mServer;
		protected int mPort = 21;
		protected string mBaseDir = string.Empty;
		protected string mUserDir = "user";
		protected string mUserName;
		protected string mPassword;
		/// <summary>
		/// Checked by CanRestore and BackupDirectory, which throw ObjectDisposedException when it
		/// is true.
		/// </summary>
		private bool IsDisposed = false;

		/// <summary>
		/// constructor
		/// </summary>
		public FTPBackupProvider()
		{
		}
	
		/// <summary>
		/// Configure this object
		/// </summary>
        /// <param name="settings">Hashtable of name=value pairs</param>
        public override void Config (Hashtable settings)
        {
            // The field parsing sits in finally, so it runs even when base.Config throws; if a
            // check below then throws, that exception replaces the one from the base.
            try
            {
                base.Config(settings);
            }
            finally
            {
                // Host, user name and password are required and throw GalvilixException when
                // missing; port, dir and user machine fall back to defaults.
                if (mConfig.ContainsKey(ConfigHost))
                    mServer = (string)mConfig[ConfigHost];
                else
                    throw new GalvilixException("missing server in config file");

                // Convert.ToInt32 accepts either a numeric string or a number, and a non-numeric
                // string throws FormatException.
                if (mConfig.ContainsKey(ConfigPort))
                    mPort = Convert.ToInt32(mConfig[ConfigPort]);
                else
                    mPort = 21;

                if (mConfig.ContainsKey(ConfigDir))
                    mBaseDir = (string)mConfig[ConfigDir];
                else
                    mBaseDir = "gartelix";

                // A missing user machine is logged but not fatal; the store is then built with the
                // placeholder text as its user directory.
                if (mConfig.ContainsKey(ConfigUserMachine))
                    mUserDir = (string)mConfig[ConfigUserMachine];
                else
                {
                    DBG.ERROR("ConfigUserMachine not found in config");
                    mUserDir = "unknown user.unknown machine";
                }

                if (mConfig.ContainsKey(ConfigUserName))
                    mUserName = (string)mConfig[ConfigUserName];
                else
                    throw new GalvilixException("no user name specified in config");

                if (mConfig.ContainsKey(ConfigPassword))
                {
                    // A key that is present but holds null throws ConfigurationException, whereas
                    // a missing key throws GalvilixException.
                    string storedPassword = (string)mConfig[ConfigPassword];
                    if (storedPassword == null)
                        throw new ConfigurationException("no password specified in config");
                    try
                        {
                            // When UnprotectData returns null, a stored value longer than 20
                            // characters becomes an empty password and a shorter one is used as
                            // written, so "secret" (6 characters) is the password itself. If
                            // decoding throws, the error is logged as a warning and the password
                            // is left empty.
                            mPassword = DataProtection.UnprotectData(storedPassword);
                            if (mPassword == null)
                            {
                                if (storedPassword.Length > 20)
                                    mPassword = string.Empty;
                                else
                                    mPassword = storedPassword;
                            }
                        }
                    catch (Exception ex)
                        {
                            DBG.WARNING(ex.ToString());
                            mPassword = string.Empty;
                        }


                }
                else
                    throw new GalvilixException("no password specified in config");

                // Only the base directory is logged, not the host or the user.
                DBG.INFO("Backing up to: " + mBaseDir);
			
            }
        }

        /// <summary>
        /// Uses the fields set by Config; if Config has not run, mServer and the credentials are
        /// still null here.
        /// </summary>
        protected override IFileStore2 CreateFileStore()
        {
            FTPFileStore2 store = new FTPFileStore2(mServer, mPort, mUserName, mPassword, mBaseDir, mUserDir);
            return store;
        }

		/// <summary>
		/// Checks the settings, connects once with them and writes the identifier file, so a
		/// configuration is only committed after the destination has accepted a login.
		/// </summary>
		public static void CommitConfiguration(Hashtable config, bool bCopyOneClick)
		{
			string host = (string)config[ConfigHost];
			if (host == null)
				throw new ConfigurationException("missing hostname config element");

			// A missing port defaults to 21, as in Config.
			int port    = (config[ConfigPort] == null) ? 21 : Convert.ToInt32(config[ConfigPort]);

			string dir  = (string)config[ConfigDir];
			if (dir == null)
				throw new ConfigurationException("missing Dest Directory config element");

			string user_machine = (string)config[ConfigUserMachine];
			if (user_machine == null)
				user_machine = "unknown user.unknown machine";

			string user = (string)config[ConfigUserName];
			if (user == null)
				throw new ConfigurationException("missing User Name config element");

			string pass = (string)config[ConfigPassword];
			if (pass == null)
				throw new ConfigurationException("missing Password config element");

			// InstanceID is the value written into the identifier file; when it is missing, the
			// placeholder text is written instead.
			string instance_guid = (string)config["InstanceID"];
			if (instance_guid == null)
			{
				DBG.ERROR("ConfigUserMachine not found in config");
				instance_guid = "unknown user.unknown machine";
			}

			// Same password decoding as Config, except that an exception leaves real_pass at its
			// empty starting value.
			string real_pass = string.Empty;
			try
			{
				real_pass = DataProtection.UnprotectData(pass);
				if (real_pass == null)
				{
					if (pass.Length > 20)
						real_pass = string.Empty;
					else
						real_pass = pass;
				}
			}
			catch (Exception ex)
			{
				DBG.WARNING(ex.ToString());
			}

			try
			{
				// The product key is hashed into the cookie passed to InitJob and Connect; an
				// empty key gives an empty cookie and makes sDummyEncryptionPassword the
				// encryption key.
				string product_key = ConfigManager.Instance.ProductKey; 
				string product_cookie = string.Empty;
				if (product_key.Length > 0)
					product_cookie = Encryptor.HashFromString(product_key);

				using (FTPFileStore2 store = new FTPFileStore2(host, port, user, real_pass, dir, user_machine))
				{
					// Only a non-empty encryption password is decoded; null or empty is passed on
					// as it is.
					string encryption_password = config["encryption_password"] as String;
					if (encryption_password != null && encryption_password != String.Empty)
						encryption_password = DataProtection.UnprotectData(encryption_password);

                    string encryptionKey = ((product_key.Length == 0) ? 
                        BackupProviderBase.sDummyEncryptionPassword : product_key);
					// InitJob is called with the cookie and keys before Connect.
					store.InitJob(product_cookie, encryption_password, encryptionKey);

					// Pinging and disconnecting happen only after the identifier file is written;
					// a false result from Connect throws instead.
					if (store.Connect(product_cookie, encryption_password))
					{
						// write identifier file
						store.StoreIdentifierFile(instance_guid);
						store.Ping();
						store.Disconnect();
					}
					else
						throw new ConfigurationException("Failed to connect to store");
				}
			}
			catch (PasswordException pe)
			{
				// A bad password is raised to the caller as needing user action with
				// ErrorPasswordInvalid; login and not-responding errors pass through unchanged,
				// and anything else is wrapped.
				throw new UserInterventionRequiredException(ResultCode.ErrorPasswordInvalid, "Password invalid", pe);
			}
			catch (LoginException)
			{
				throw;
			}
			catch (ServiceNotRespondingException)
			{
				throw;
			}
			catch (Exception ex)
			{
				throw new ConfigurationException("Failed to connect to destination", ex);
			}
		}

		/// <summary>
		/// checks that a store configuration is valid and reports its space
		/// </summary>
		/// <param name="config">settings holding the provider configuration</param>
		/// <returns>information about space and validity of the destination</returns>
        public static SpaceInfo ValidateConfiguration(XMLSettings.Settings config)
        {
            // Reads the same keys as CommitConfiguration, but from the "ProviderSettings" section;
            // GetSettingInt supplies 21 when the port is absent.
            string host = config.GetSettingStr("ProviderSettings", FTPBackupProvider.ConfigHost, null);
            if (host == null)
                throw new ConfigurationException("missing hostname config element");

            int port = config.GetSettingInt("ProviderSettings", FTPBackupProvider.ConfigPort, 21); 

            string dir = config.GetSettingStr("ProviderSettings", FTPBackupProvider.ConfigDir, null); 
            if (dir == null)
                throw new ConfigurationException("missing Dest Directory config element");

            string user_machine = config.GetSettingStr("ProviderSettings", FTPBackupProvider.ConfigUserMachine, null);
            if (user_machine == null)
                user_machine = "unknown user.unknown machine";

            string user = config.GetSettingStr("ProviderSettings", FTPBackupProvider.ConfigUserName, null);
            if (user == null)
                throw new ConfigurationException("missing User Name config element");

            string pass = config.GetSettingStr("ProviderSettings", FTPBackupProvider.ConfigPassword, null);
            if (pass == null)
                throw new ConfigurationException("missing Password config element");

            // Same decoding rule as above: a null result keeps values of up to 20 characters as
            // plain text, and an exception leaves the password empty.
            string real_pass = string.Empty;
            try
            {
                real_pass = DataProtection.UnprotectData(pass);
                if (real_pass == null)
                {
                    if (pass.Length > 20)
                        real_pass = string.Empty;
                    else
                        real_pass = pass;
                }
            }
            catch (Exception ex)
            {
                DBG.WARNING(ex.ToString());
            }

            try
            {

                string product_key = ConfigManager.Instance.ProductKey;
                string product_cookie = "";
                if (product_key.Length > 0)
                    product_cookie = Encryptor.HashFromString(product_key);

                using (FTPFileStore2 store = new FTPFileStore2(host, port,
                    user, real_pass, dir, user_machine))
                {
                    string encryptionPassword = config.GetSettingStr(
                        "ProviderSettings", "encryption_password", null); 

                    // Store decrypted password in encryptionPassword
                    
                    if (encryptionPassword != null && encryptionPassword != "")
                        encryptionPassword = DataProtection.UnprotectData(encryptionPassword);

                    // Connect's return value is not checked here; failures reach the caller only
                    // as exceptions.
                    store.Connect(product_cookie, encryptionPassword);

                    SpaceInfo info = null;
                    // Space figures are read before Validate, so if Validate throws, the built
                    // SpaceInfo is dropped and the caller gets the exception; on success the
                    // status is Valid with the flag true and the last figure 0.
                    info = new SpaceInfo(ProviderDestinationStatus.Valid,
                        true, store.GetAvailableSpace(), store.GetUsedSpace(), 0);

                    store.Validate();
                    store.Disconnect();
                    store.Dispose();
                    return info;
                }
            }
            catch (LoginException)
            {
                throw;
            }
            catch (ServiceNotRespondingException)
            {
                throw;
            }
            catch (ConfigurationException)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw new ConfigurationException("Failed to connect to destination", ex);
            }
        }

        /// <summary>
        /// Takes plain values, with no decoding of the password, and only connects with an empty
        /// cookie and disconnects, so a successful return means the login worked.
        /// </summary>
        public static void ValidateConfiguration(string host, int port, string userName, string password, string baseDir, string userDir)
        {
            try
            {
                using (FTPFileStore2 store = new FTPFileStore2(host, port,
                    userName, password, baseDir, userDir))
                {
                    store.Connect(string.Empty);
                    store.Disconnect();
                }
            }
            catch (LoginException)
            {
                throw;
            }
            catch (ServiceNotRespondingException)
            {
                throw;
            }
            catch (ConfigurationException)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw new ConfigurationException("Failed to connect to destination", ex);
            }
        }

		/// <summary>
		/// Gets the icon for this provider as a raw stream
		/// </summary>
		/// <returns></returns>
		public override Stream GetImageStream()
		{
			// The icon is an embedded resource; GetManifestResourceStream returns null if no
			// resource has that name, and the caller owns the returned stream.
			Assembly assm = Assembly.GetExecutingAssembly();
			return assm.GetManifestResourceStream("Galvilix.BMU.Providers.ftp.bmp");	
		}

		/// <summary>
		/// Gets the grayed icon for this provider as a raw stream
		/// </summary>
		/// <returns></returns>
		public override Stream GetGrayImageStream()
		{
			Assembly assm = Assembly.GetExecutingAssembly();
			return assm.GetManifestResourceStream("Galvilix.BMU.Providers.ftp_gray.png");	
		}

        /// <summary>
        /// returns true if restore require no intervention beyond selecting files to restore
        /// </summary>
        /// <returns></returns>
        public override bool CanRestore()
        {
            // FTP restores need no extra steps, so this is true unless the provider has been
            // disposed.
            if (IsDisposed)
                throw new ObjectDisposedException("Object Disposed");

            return true;
        }

		/// <summary>
		/// Gets information about the space and validity of the provider's destination
		/// </summary>
		/// <param name="unused">unused</param>
		/// <returns>information about space and validity of the destination</returns>
		public static SpaceInfo GetSpaceInformation(object unused)
		{
			// Makes no connection; it always reports a valid destination with all figures 0 and
			// the flag false.
			return new SpaceInfo(ProviderDestinationStatus.Valid, false, 0, 0, 0);
		}

		/// <summary>
		/// Backup the stuff in the directory specified by path
		/// </summary>
		/// <param name="path"></param>
		/// <returns>success/fail/bytes written + error string</returns>
		public override ResultCode BackupDirectory(string path)
		{
			if (IsDisposed)
				throw new ObjectDisposedException("Object Disposed");

			// The directory is created on the store before the base class backs up its contents.
			mStore.CreateDirectory(path);

			ResultCode ret = base.BackupDirectory(path);
			return ret;
		}

		
		/// <summary>
		/// See if a job has encryption enabled.
		/// </summary>
		/// <param name="server">hostname</param>
		/// <param name="port">port number</param>
		/// <param name="user">user name</param>
		/// <param name="password">user password</param>
		/// <param name="storeRoot">root directory of the store</param>
		/// <param name="jobName">the job to check</param>
		public static bool IsV1JobEncrypted(string server, int port,
			string user, string password, string storeRoot, string jobName)
		{
			// The store is built with an empty user directory because the job is named in the call
			// instead.
			try
			{
				using (FTPFileStore2 store = new FTPFileStore2(server, port,
					user, password, storeRoot, string.Empty))
				{
					return store.IsV1JobEncrypted(jobName);
				}
			}
			catch (VersionMismatchException)
			{
				throw;
			}
			catch (OwnershipException)
			{
				throw;
			}
			catch (ServiceNotRespondingException)
			{
				throw;
			}
			catch (LoginException)
			{
				throw;
			}
			catch (Exception ex)
			{
				throw new ConfigurationException("Failed to connect to destination", ex);
			}
		}

        public static JobInfo[] GetExistingJobList(string server, int port,
            string user, string password, string storeRoot)
        {
            try
            {
                // Lists the jobs under storeRoot; version, ownership, not-responding and login
                // errors pass through, and other errors become ConfigurationException.
                using (FTPFileStore2 store = new FTPFileStore2(server, port,
                    user, password, storeRoot, string.Empty))
                {
                    JobInfo[] list = store.EnumStoreJobs();
                    return list;
                }
            }
            catch (VersionMismatchException)
            {
                throw;
            }
            catch (OwnershipException)
            {
                throw;
            }
            catch (ServiceNotRespondingException)
            {
                throw;
            }
            catch (LoginException)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw new ConfigurationException("Failed to connect to destination", ex);
            }
        }

		public static ProcessingRules GetExistingProcessingRules(string server,
			int port, string user, string password, string storeRoot, string job)
		{
			// Returns null both when the job has no "EvriMex.ProcessingRules" metadata and when
			// any step fails, because all exceptions are only logged here.
			ProcessingRules store_rules = null;
			try
			{
				using (FTPFileStore2 store = new FTPFileStore2(server, port,
					user, password, storeRoot, job))
				{
					Stream ms = store.GetMetaData("EvriMex.ProcessingRules");
					if (ms != null)
					{
						store_rules = new ProcessingRules();
						store_rules.ReadXml(ms);
						// The rules read from the store are passed to ReplaceProviderID with an
						// empty string and the text of Guid.Empty before being returned.
						ProcessingRulesHelper.ReplaceProviderID(
							store_rules, string.Empty, Guid.Empty.ToString());

						ms.Close();
					}
				}


			}
			catch (Exception ex)
			{
				DBG.ERROR(ex.ToString());
			}

			return store_rules;

		}

		/// <summary>
		/// Unlike the helpers above, any failure is logged and rethrown unchanged rather than
		/// wrapped.
		/// </summary>
		public static bool IsV1Job(string server, int port, string user,
			string password, string storeRoot, string job)
		{
			try
			{
				using (FTPFileStore2 store = new FTPFileStore2(server, port,
					user, password, storeRoot, job))
				{
					return store.IsV1Job();
				}

			}
			catch (Exception ex)
			{
				DBG.ERROR(ex.ToString());
				throw;
			}

		}
        
        /// <summary>
        /// Checks jobPassword against the job named in the call; errors are logged and rethrown
        /// unchanged.
        /// </summary>
        public static bool IsPasswordValid(string server, int port, string user,
            string password, string storeRoot, string job, string jobPassword)
        {
            try
            {
                using (FTPFileStore2 store = new FTPFileStore2(server, port,
                    user, password, storeRoot, job))
                {
                    return store.IsPasswordValid(jobPassword);
                }
            }
            catch (Exception ex)
            {
                DBG.ERROR(ex.ToString());
                throw;
            }
        }

		protected override bool BackupAFile(string fileToBackup, FileInstance inst)
		{
			// When mSecure is set, the file is encrypted with mEncryptionPassword into a temp file
			// and that file is uploaded; the temp file is released in finally, even when the
			// upload throws.
			if (mSecure)
			{
				// encrypt to a temp file on local disk
				string tempFile = FileUtilities.GetTempFile();
				try
				{
					FileUtilities.Encrypt(fileToBackup, tempFile, mEncryptionPassword);
					// previousBackupExists: the store keeps the version it holds, if any, as an older one.
					mStore.PutInstance(new StoreFileInstance(inst), tempFile, true, true, false);
				}
				finally
				{
					FileUtilities.ReleaseTempFile(tempFile);
				}
			}
			else
			{
				// The first flag passed to PutInstance is true in the encrypted branch and false
				// here; the file is uploaded straight from its own path.
				mStore.PutInstance(new StoreFileInstance(inst), fileToBackup, false, true, false);
			}

			// Always true; failures reach the caller as exceptions.
			return true;
		}

		protected override bool RestoreAFile(FileInstance inst, string restoreFilePath,
            ArrayList encryptionKeys)
		{
			// The store's record for the instance says whether its data was encrypted; no record
			// throws GalvilixException.
			StoreFileInstance instInfo = mStore.GetInstanceInfo(inst);
			if (instInfo == null)
			{
				throw new GalvilixException("failed to find store instance for " +
										   inst.ToString());
			}

			if (instInfo.Encrypted)
			{
                bool decrypted = false;

				// Encrypted data is first downloaded to a temp file, and only a successful decrypt
				// writes to restoreFilePath.
				string tempFile = FileUtilities.GetTempFile();
                try
                {
                    using (Stream str = File.OpenWrite(tempFile))
                    {
                        mStore.GetInstance(instInfo, str);
                        str.Close();
                    }

                    // a null or empty key means the key is taken from the store;
                    // the keys are tried in turn until one of them works
                    string encrypted_product_key = string.Empty;
                    // For keys {null, "k2"}, the first pass uses the key from the store, and if
                    // that decrypt throws CryptographicException, "k2" is tried next. An empty key
                    // from the store throws ConfigurationException at once, even if later keys
                    // remain.
                    foreach (string encryptionKey in encryptionKeys)
                    {
                        if (encryptionKey == null || encryptionKey == string.Empty)
                            encrypted_product_key = mStore.GetEncryptionKey();
                        else
                            encrypted_product_key = encryptionKey;

                        if (encrypted_product_key.Length == 0)
                            throw new ConfigurationException("No encryption key!");

                        try
                        {
                            FileUtilities.Decrypt(tempFile, restoreFilePath, encrypted_product_key);
                            decrypted = true;
                            break;
                        }
                        catch (CryptographicException)
                        {
                            // try the next key
                        }
                    }

                    // Reached when the list was empty or every key failed to decrypt.
                    if (!decrypted)
                        throw new CryptographicException();
                }
                finally
                {
					FileUtilities.ReleaseTempFile(tempFile);
                }
			}
			else
			{
				// OpenWrite does not truncate, so the stream is emptied before the restored data
				// is written.
				using (Stream str = File.OpenWrite(restoreFilePath))
				{
					// OpenWrite does not truncate, so SetLength(0) is needed; without it, an
					// older, longer file would keep its trailing bytes.
					str.SetLength(0);
					mStore.GetInstance(instInfo, str);
					str.Close();
				}
            }

            // set the file times/attributes even if there's an exception
            // just so we report it and the BMU doesn't choke
            try
            {
                // Stored times are UTC and are converted to local time for SetCreationTime and
                // SetLastWriteTime; failures are only logged, so the restore still counts as done.
                File.SetCreationTime(restoreFilePath, inst.CreationTimeUtc.ToLocalTime());
                File.SetLastWriteTime(restoreFilePath, inst.LastWriteTimeUtc.ToLocalTime());
            }
            catch (Exception e)
            {
                DBG.VERBOSE("Error setting restored file's created/last modified time: " + e.ToString());
            }

            try
            {
                // Attributes are set in their own try, so a failure here does not undo the times
                // set above.
                File.SetAttributes(restoreFilePath, inst.Attributes);
            }
            catch (Exception e)
            {
                DBG.VERBOSE("Error setting restored file's attributes: " + e.ToString());
            }

			// Always true; every failure before this point is raised as an exception.
			return true;
		}
	}
}

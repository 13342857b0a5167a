using System;
using System.Collections;
using System.IO;
using System.Security.Permissions;

using Galvilix.EvriMex.DataAccess;
using Galvilix.EvriMex.MessageQueue;
using Galvilix.EvriMex.Utility;
using Galvilix.Utility;
using Microsoft.Samples.DPAPI;
using XMLSettings;

namespace Galvilix.EvriMex.Providers
{
	/// <summary>
	/// Base of the backup providers: the plan's store (CreateFileStore, connected with the
	/// product key and the plan's password) and its manifest (&lt;InstanceDir&gt;\&lt;id&gt;\manifest.db3).
	/// A file is backed up when its content differs from the latest version in the store; each
	/// backup adds a version, and with "revisions" set the oldest beyond that many go.
	/// </summary>
	[PermissionSet(SecurityAction.LinkDemand, Name = "FullTrust")]
	[PermissionSet(SecurityAction.InheritanceDemand, Name = "FullTrust")]
	[CLSCompliant(false)]
	public abstract class BackupProviderBase : ProviderBase, IBackupProvider
	{
		/// <summary>
		/// The encryption key of a store when there is no product key.
		/// </summary>
		public static string sDummyEncryptionPassword = "DUMMYAA000-0000-1111-2222-3333-4444";

		protected IFileStore2 mStore = null;
		protected bool mSecure = false;
		protected int mRevisions = 0;
		/// <summary>
		/// Whether a file is copied to a temporary file before it goes to the store.
		/// </summary>
		protected bool bMakeATempFile = true;

		/// <summary>
		/// The key the plan's files are encrypted with, as the connected store gives it.
		/// </summary>
		protected string mEncryptionPassword { get { return mStore.GetEncryptionKey(); } }

		private IManifest mManifest = null;
		private bool mRebuildingManifest = false;
		private bool mCopyingManifest = false;
		private bool IsDisposed = false;

		protected abstract IFileStore2 CreateFileStore();

		#region configuration and connection

		public override void Config(Hashtable settings)
		{
			base.Config(settings);
			if (mConfig.ContainsKey("secure"))
				mSecure = Convert.ToBoolean(mConfig["secure"]);
			if (mConfig.ContainsKey("revisions"))
				mRevisions = Convert.ToInt32(mConfig["revisions"]);
		}

		/// <summary>
		/// The settings of every plan in the instances folder.
		/// </summary>
		public static ArrayList EnumExistingBackupSettings()
		{
			ArrayList list = new ArrayList();
			if (Directory.Exists(ConfigManager.Instance.InstanceDir))
			{
				foreach (string file in Directory.GetFiles(ConfigManager.Instance.InstanceDir, "*.xml", SearchOption.AllDirectories))
				{
					list.Add(new Settings(string.Empty, file));
				}
			}
			return list;
		}

		public override bool Connect()
		{
			lock (this)
			{
				return IsConnected() || DoConnect(string.Empty);
			}
		}

		public override bool ReadyToProcess(bool connectIfNecessary)
		{
			return connectIfNecessary ? Connect() : IsConnected();
		}

		protected virtual bool IsConnected()
		{
			return mStore != null && mStore.Ping();
		}

		/// <summary>
		/// Creates the store if need be and opens it with the hash of the product key and the
		/// plan's password (DPAPI-protected in the settings).
		/// </summary>
		protected virtual bool DoConnect(string userToken)
		{
			if (mStore == null)
			{
				mStore = CreateFileStore();
				if (mStore == null)
				{
					return false;
				}
			}

			string token = userToken;
			if (token == null || token.Length == 0)
			{
				string productKey = ConfigManager.Instance.ProductKey;
				token = (productKey != null && productKey.Length > 0) ? Encryptor.HashFromString(productKey) : string.Empty;
			}
			string password = mConfig != null ? mConfig["encryption_password"] as string : null;
			if (password != null && password.Length > 0)
			{
				password = DataProtection.UnprotectData(password);
			}

			if (!mStore.Connect(token, password) || !ValidStoreDestination())
			{
				return false;
			}
			// A plan that goes on with a job the store holds starts from the manifest the job
			// keeps in the store (PushManifestToDestination), before it backs anything up.
			if (Manifest.GetFileCount() == 0)
			{
				mRebuildingManifest = mCopyingManifest = true;
				try
				{
					// The manifest runs its commands under its own lock, so none runs on the file
					// while it is closed and replaced; the next one opens the file taken back.
					lock (mManifest)
					{
						mManifest.CloseDbConnection();
						mStore.GetManifestFromStore(mInstanceID);
					}
				}
				finally
				{
					mRebuildingManifest = mCopyingManifest = false;
				}
			}
			return true;
		}

		/// <summary>
		/// Whether the store may take this plan's files.
		/// </summary>
		protected virtual bool ValidStoreDestination()
		{
			return true;
		}

		/// <summary>
		/// Made once, under the lock Connect holds: a second manifest, made by a caller on another
		/// thread while DoConnect takes the stored one back, would keep the file moved aside.
		/// </summary>
		protected IManifest Manifest
		{
			get
			{
				if (mManifest == null)
				{
					lock (this)
					{
						if (mManifest == null)
						{
							string path = Path.Combine(ConfigManager.Instance.PathToInstance(mInstanceID), "manifest.db3");
							mManifest = SqlManifestFactory.Instance.GetManifest(path, SqlManifestFactory.SQLITE_STORE_TYPE, !File.Exists(path));
						}
					}
				}
				return mManifest;
			}
		}

		#endregion

		#region backup

		public virtual ResultCode Backup(Message msg)
		{
			return Backup(msg.Path);
		}

		public virtual ResultCode Backup(string path)
		{
			if (Directory.Exists(path))
			{
				return BackupDirectory(path);
			}
			if (!File.Exists(path))
			{
				return ResultCode.FileNotFoundError;
			}
			if (!IsFileTypeSupported(Path.GetExtension(path).TrimStart('.')))
			{
				return ResultCode.NothingToDo;
			}
			// A provider with no store of its own (CreateFileStore gives null: NOOP, the photo site)
			// only has to be ready.
			if (!ReadyToProcess(true) || (!Connect() && mStore != null))
			{
				throw new NotReadyException("Store not available");
			}

			FileInfo info = new FileInfo(path);
			StoreFileInstance inst = new StoreFileInstance(path, FileChecksum.Calculate(path), info.Attributes,
				info.CreationTimeUtc, info.LastWriteTimeUtc, info.Length, 0);
			// A version with this content is already in the store, under this path: an encrypted store
			// finds the content by its checksum, and a path whose folder it does not hold has no version.
			try
			{
				if (mStore != null && mStore.IsFileBackedUp(inst, path) && mStore.GetInstanceInfo(inst) != null)
				{
					return ResultCode.NothingToDo;
				}
			}
			catch (FileStoreException)
			{
			}

			DoNotify(new BackupStartedEventArgs(path, "Backup Started"));
			ResultCode result = ResultCode.GeneralError;
			// Unless the provider says otherwise it is handed a temporary copy, which it may change.
			string source = path;
			if (bMakeATempFile)
			{
				source = FileUtilities.GetTempFile();
				File.Copy(path, source, true);
			}
			try
			{
				if (BackupAFile(source, ref inst, false, path, false))
				{
					Manifest.AddFileInstance(Path.GetDirectoryName(path), new FileInstance(info.Name, inst.Checksum,
						inst.Attributes, inst.CreationTimeUtc, inst.LastWriteTimeUtc, inst.Length, inst.InstanceID));
					if (mRevisions > 0 && mStore != null)
					{
						mStore.DeleteOldestInstance(path, mRevisions);
					}
					result = ResultCode.Success;
				}
			}
			finally
			{
				if (source != path)
				{
					FileUtilities.ReleaseTempFile(source);
				}
				DoNotify(new BackupCompletedEventArgs(path, result, "Backup Completed"));
			}
			return result;
		}

		public virtual ResultCode BackupDirectory(string path)
		{
			return ResultCode.Success;
		}

		/// <summary>
		/// Sends one file to the store; this form hands on to the older one the providers
		/// override.
		/// </summary>
		protected virtual bool BackupAFile(string fileToBackup, ref StoreFileInstance inst, bool useShadowCopyService, string displayFile, bool fileExistsAtDest)
		{
			return BackupAFile(fileToBackup, inst);
		}

		protected virtual bool BackupAFile(string fileToBackup, FileInstance inst)
		{
			mStore.PutInstance(new StoreFileInstance(inst), fileToBackup, mSecure, mStore.IsFileBackedUp(inst, fileToBackup), false);
			return true;
		}

		/// <summary>
		/// The versions of a deleted file stay in the store.
		/// </summary>
		public virtual ResultCode MarkDeleted(string path, bool deleted)
		{
			return ResultCode.NothingToDo;
		}

		public virtual ResultCode Rename(string oldName, string newName)
		{
			return Backup(newName);
		}

		public virtual bool IsFileTypeSupported(string fileType)
		{
			return true;
		}

		public virtual ArrayList CheckFilesAtDest()
		{
			return new ArrayList();
		}

		#endregion

		#region restore

		public virtual bool CanRestore()
		{
			return true;
		}

		/// <summary>
		/// Writes the version fInstance of filePath to restoreFilePath; the keys are tried in
		/// turn on an encrypted version (an empty one stands for the store's own key).
		/// </summary>
		public virtual ResultCode Restore(string filePath, FileInstance fInstance, string restoreFilePath, ArrayList encryptionKeys)
		{
			if (!Connect())
			{
				throw new NotReadyException("Store not available");
			}
			DoNotify(new RestoreStartedEventArgs(filePath));
			ResultCode result = RestoreAFile(fInstance, restoreFilePath, encryptionKeys) ? ResultCode.Success : ResultCode.GeneralError;
			DoNotify(new RestoreCompletedEventArgs(filePath, result));
			return result;
		}

		protected virtual bool RestoreAFile(FileInstance inst, string restoreFilePath, ArrayList encryptionKeys)
		{
			return mStore.Restore(inst.Name, inst, restoreFilePath, encryptionKeys) == ResultCode.Success;
		}

		protected virtual bool RestoreAFile(FileInstance inst, string restoreFilePath)
		{
			return RestoreAFile(inst, restoreFilePath, new ArrayList(new string[] { string.Empty }));
		}

		#endregion

		#region manifest and store figures

		public string[] EnumerateFolders(string path)
		{
			return Manifest.EnumDirectoriesForDirectory(path);
		}

		public string[] EnumerateFiles(string path)
		{
			return Manifest.EnumFilesForDirectory(path);
		}

		/// <summary>
		/// The versions of a backed-up file, each named by its full path.
		/// </summary>
		public FileInstance[] EnumerateInstances(string path, bool includePurgeable)
		{
			return Manifest.EnumInstancesForFile(path, includePurgeable);
		}

		/// <summary>
		/// Whether the plan holds the file at this full path (the restore wizard's tag search asks
		/// it of each tagged file); the manifest's InstanceExists matches names in any folder.
		/// </summary>
		public bool FileExists(string filename)
		{
			try
			{
				return Manifest.EnumInstancesForFile(filename, false).Length > 0;
			}
			catch (ArgumentException)
			{
				return false;
			}
		}

		public int GetBackedUpCount()
		{
			return (int)Manifest.GetFileCount();
		}

		public int GetBackedUpCount(string path)
		{
			return Manifest.EnumFilesForDirectory(path).Length;
		}

		public ulong GetFreeSpace()
		{
			return IsConnected() ? mStore.GetAvailableSpace() : 0;
		}

		public ulong GetUsedSpace()
		{
			return IsConnected() ? mStore.GetUsedSpace() : 0;
		}

		public virtual SpaceInfo GetSpaceInformation()
		{
			return IsConnected() ? mStore.GetSpaceInfo() : new SpaceInfo(ProviderDestinationStatus.Unavailable, false, 0, 0, 0);
		}

		public bool IsRebuildingManifest()
		{
			return mRebuildingManifest;
		}

		public bool IsCopyingManifest()
		{
			return mCopyingManifest;
		}

		/// <summary>
		/// Keeps the plan's manifest with its backup once a pass is done: the store's last-backup
		/// time first, then the manifest, which GetManifestFromStore takes back only when it is
		/// not older than that time.
		/// </summary>
		public void PushManifestToDestination()
		{
			if (mStore == null || !Connect())
			{
				return;
			}
			mCopyingManifest = true;
			try
			{
				mStore.PutLastBackupTimeFile();
				mStore.PutManifest(Path.Combine(mProviderConfigDir, "manifest.db3"));
			}
			finally
			{
				mCopyingManifest = false;
			}
		}

		public bool IsRemovingDestination()
		{
			return false;
		}

		#endregion

		#region store metadata

		public override bool StoreIdentifierFile(string jobId)
		{
			return Connect() && mStore.StoreIdentifierFile(jobId);
		}

		public override void StoreMetaData(string name, Stream rules)
		{
			if (Connect())
			{
				mStore.StoreMetaData(name, rules);
			}
		}

		public override Stream GetMetaData(string name)
		{
			return Connect() ? mStore.GetMetaData(name) : null;
		}

		#endregion

		protected override void Dispose(bool disposing)
		{
			if (!IsDisposed)
			{
				if (disposing)
				{
					if (mManifest != null)
					{
						mManifest.CloseDbConnection();
					}
					if (mStore is IDisposable)
					{
						((IDisposable)mStore).Dispose();
					}
				}
				IsDisposed = true;
			}
			base.Dispose(disposing);
		}
	}
}

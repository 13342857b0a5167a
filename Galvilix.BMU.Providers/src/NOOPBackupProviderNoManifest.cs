/*
 * A backup provider that implements IBackupProvider directly, with every member a fixed answer and
 * no manifest or destination behind it. Actions such as Backup, Restore, Rename and MarkDeleted
 * report Success without doing anything. Counts and sizes are zero. Enumerations, lookups,
 * configuration and info return null. Since it derives from MarshalByRefObject, callers in another
 * application domain reach an instance through a proxy. No member reads or changes state, so calls
 * may come in any order.
 */
using System;
using Galvilix.EvriMex;
using Galvilix.EvriMex.MessageQueue;
using Galvilix.EvriMex.DataAccess;
using Galvilix.EvriMex.Utility;
using System.Collections;
using System.IO;
using Galvilix.EvriMex.Providers;


namespace Galvilix.BMU.Providers
{
	/// <summary>
	/// Summary description for NOOPBackupProviderNoManifest.
	/// </summary>
	public class NOOPBackupProviderNoManifest : MarshalByRefObject, IBackupProvider
	{
		public NOOPBackupProviderNoManifest()
		{
		}

		public bool IsEncrypted()
		{
			return false;
		}

		public bool DirectoryDeleted(string path)
		{
            return false;
		}

		public bool FileExists(string filename)
		{
            return false;
		}

		public bool IsFileAtDest(string clientFile)
		{
			// Answers true for any path, even though FileExists below always answers false, so
			// callers asking "already at destination?" skip the file.
			return true;
		}

		public bool CheckFileBackedUpFlag()
		{
			// Always true; SetCheckFileBackedUpFlag ignores its argument, so this value never
			// changes.
			return true;
		}

		public bool Connect()
		{
			return true;
		}

		public void UpdateFreeSpace()
		{
		}

		public int GetBackedUpCount()
		{
			return 0;
		}

		public int GetBackedUpCount(string path)
		{
			return 0;
		}

		public int GetTotalBackedUpCount()
		{
			return 0;
		}

		public int GetBackedUpVersionCount()
		{
			return 0;
		}

		public ulong GetBackedUpVersionSpace()
		{
			return 0;
		}

		public ulong GetTotalMarkDeletedSpace()
		{
			return 0;
		}

		public int GetTotalMarkDeletedCount()
		{
			return 0;
		}

		public int GetTotalTipNotDeletedCount()
		{
			return 0;
		}

		public ulong GetTotalTipNotDeletedSpace()
		{
			return 0;
		}

		public int GetRecentFilesFolderCount()
		{
			return 0;
		}

		/// <summary>
		/// Identifies whether this provider needs an intial verify.
		/// </summary>
		public bool NeedsInitialVerify()
		{
			// Asks for an initial verify even though there is nothing at the destination to verify
			// against.
			return true;
		}

		public bool IsRebuildingManifest()
		{
			return false;
		}

		public bool IsCopyingManifest()
		{
			return false;
		}

		public bool IsRemovingDestination()
		{
			return false;
		}

		#region IProvider Members

		/// <summary>
		/// Explicit interface implementation, so it is reachable only through an IBackupProvider
		/// reference, and it returns null instead of a SpaceInfo.
		/// </summary>
		SpaceInfo Galvilix.EvriMex.Providers.IBackupProvider.GetSpaceInformation()
		{
			return null;
		}

		public string[] EnumerateFolders(string path)
		{
			// Returns null, not an empty array; callers must check for null before iterating. The
			// same holds for EnumerateInstances, EnumerateFiles and EnumerateFileExtension.
			return null;
		}

		public Galvilix.EvriMex.Providers.ResultCode Backup(Galvilix.EvriMex.MessageQueue.Message path)
		{
			return ResultCode.Success;
		}

		public Galvilix.EvriMex.Providers.ResultCode Backup(string path)
		{
			return ResultCode.Success;
		}

		public FileInstance[] EnumerateInstances(string path)
		{
			return null;
		}

		public FileInstance[] EnumerateInstances(string path, bool includePurgeable)
		{
			return null;
		}

		public FileInstance GetLatestInstance(string path)
		{
			return null;
		}

		public bool CanRestore()
		{
			return false;
		}

		public ulong GetProcessingRulesUsedSpace(ProcessingRules ruleSet)
		{
			return 0;
		}

		public DateTime GetMostRecentInstanceTime(string path)
		{
			// Returns the current local time, so two calls for the same path give different
			// values.
			return DateTime.Now;
		}

		public bool IsFileTypeSupported(string fileType)
		{
			return false;
		}

		public ResultCode Rename(string oldName, string newName)
		{
			return ResultCode.Success;
		}

		public Galvilix.EvriMex.Providers.ResultCode Restore(string filePath, FileInstance fInstance, string restoreFilePath, ArrayList encryptionKeys)
		{
			// Reports Success without writing anything to restoreFilePath.
			return ResultCode.Success;
		}

		public Galvilix.EvriMex.Providers.ResultCode MarkDeleted(string path, bool deleted)
		{
			return ResultCode.Success;
		}

		public Galvilix.EvriMex.Providers.ResultCode MarkPurgeable(FileInstance instance)
		{
			return ResultCode.Success;
		}

		public ulong GetUsedSpace()
		{
			return 0;
		}

		public ulong GetTipUsedSpace()
		{
			return 0;
		}

		public ulong GetFreeSpace()
		{
			return 0;
		}

		public string[] EnumerateFiles(string path)
		{
			return null;
		}

		public string[] EnumerateFileExtension(string extension)
		{
			return null;
		}

		public void Cleanup()
		{
		}

		public bool IsFileInManifest(string file)
		{
			return false;
		}

		public void Flush()
		{
		}

		public void PushManifestToDestination()
		{
		}

		public void StoreProviderRules()
		{
		}

		public void RemoveBackupFromDestination(string destPath)
		{
		}

		public void CloseManifestDbConnection()
		{
		}

		public void DeleteAllInstances(string file)
		{

		}

		public void PutTimeStampFile()
		{

		}

		#endregion

		#region IProvider Members

		public void Start()
		{

		}

		/// <summary>
		/// Declared to satisfy the interface, but nothing in this class raises it, so subscribers
		/// are never called.
		/// </summary>
		public event ProviderEventHandler Notify;

		public void Init(ProviderInfo info)
		{

		}

		public void Config(System.Collections.Hashtable settings)
		{

		}

		public void SetCheckFileBackedUpFlag(bool checkFileBackedUp)
		{

		}

		public System.Collections.Hashtable GetConfig()
		{
			return null;
		}

		public bool NeedsMaintenance()
		{
			return false;
		}

		public void DoMaintenance()
		{

		}

		public ProviderInfo GetInfo()
		{
			return null;
		}

		public void Stop(int waitTime)
		{

		}

        public System.Collections.ArrayList CheckFilesAtDest()
        {
            // A new empty list on each call, so callers may modify it freely.
            return new System.Collections.ArrayList();
        }

		public bool ReadyToProcess(bool connectIfNecessary)
		{
			return true;
		}

		public StatusCode ReadyToSyncProcess(bool connectIfNecessary)
		{
            // Unlike ReadyToProcess above, which answers true, this sync check always reports that
            // the destination does not exist.
            return StatusCode.DestNotExists;
		}

        public bool DeleteTempDirectories()
        {
            return true;
        }

		public Stream GetImageStream()
		{
			// No icon is embedded here; both image methods return null.
			return null;
		}

		public Stream GetGrayImageStream()
		{
			return null;
		}

		public bool StoreIdentifierFile(string jobId)
		{
			// Reports that the identifier file was not stored, while the other store methods
			// return nothing.
			return false;
		}

		public void StoreMetaData(string name, Stream rules)
		{

		}

		public Stream GetMetaData(string name)
		{
			return null;
		}


		public void ChangePassword(string oldPassword, string newPassword)
		{
		}

		public bool RestoreFileToManifest(Message msg)
		{
			return true;
		}
		#endregion

		#region IDisposable Members

		/// <summary>
		/// Holds no resources, so disposing it does nothing and repeated calls are harmless.
		/// </summary>
		public void Dispose()
		{

		}

		#endregion
	}
}

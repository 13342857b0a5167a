using System;
using System.Collections;

using Galvilix.EvriMex.DataAccess;
using Galvilix.EvriMex.MessageQueue;
using Galvilix.EvriMex.Utility;

namespace Galvilix.EvriMex.Providers
{
	/// <summary>
	/// A provider that backs files up to a store and restores them from it, with the versions the
	/// store keeps.
	/// </summary>
	[CLSCompliant(false)]
	public interface IBackupProvider : IProvider
	{
		ResultCode			Backup(Message msg);
		ResultCode			MarkDeleted(string path, bool deleted);
		ResultCode			Rename(string oldName, string newName);
		ResultCode			Restore(string filePath, FileInstance fInstance, string restoreFilePath, ArrayList encryptionKeys);

		string[]			EnumerateFolders(string path);
		string[]			EnumerateFiles(string path);
		FileInstance[]		EnumerateInstances(string path, bool includePurgeable);
		bool				FileExists(string filename);

		int					GetBackedUpCount();
		int					GetBackedUpCount(string path);
		ulong				GetFreeSpace();
		ulong				GetUsedSpace();
		SpaceInfo			GetSpaceInformation();

		bool				IsRebuildingManifest();
		bool				IsCopyingManifest();
		bool				IsRemovingDestination();
		void				PushManifestToDestination();
	}
}

using System;
using System.Collections;
using System.IO;

using Galvilix.EvriMex.DataAccess;
using Galvilix.EvriMex.Providers;
using Galvilix.EvriMex.Utility;
using Galvilix.Utility;

namespace Galvilix.EvriMex
{
	/// <summary>
	/// A backup destination: a folder (FSFileStore2, NetworkFileStore2, the disk image and iPod
	/// stores, all RewritableFileStore2), an FTP site (FTPFileStore2), the online store
	/// (S3HttpFileStore) or the share upload store (HttpFileStore). It keeps every instance
	/// (version) of a file with its metadata, and the plan's manifest. Every member here is
	/// called through this type by the engine, the providers or the configuration screens.
	/// </summary>
	[CLSCompliant(false)]
	public interface IFileStore2
	{
		event RemoteEventArrivedHandler OnProcessingProgress;

		bool				Connect(string userToken);
		bool				Connect(string userToken, string password);
		bool				Ping();
		string				GetOwnerToken();
		bool				IsPasswordValid(string password);
		bool				IsEncrypted();
		bool				IsV1Job();
		bool				IsV1JobEncrypted(string jobName);
		string				GetEncryptionKey();
		string				GetEncryptionKey(string password);
		bool				ValidStoreDestination(string instanceID);
		void				CheckDCMFolder(string instanceID);
		DateTime			GetLastBackupTime();
		void				PutLastBackupTimeFile();
		string				GetDefaultOLFile();
		void				RemoveBackupDestination(string destPath);

		bool				StoreIdentifierFile(string jobId);
		bool				GetManifestFromStore(string jobId);
		void				PutManifest(string manifestPath);
		void				StoreMetaData(string name, Stream data);
		Stream				GetMetaData(string name);

		void				CreateDirectory(string dirPath);
		void				DeleteDirectory(string dirPath);
		void				MoveDirectory(string sourceDir, string destDir);
		string[]			EnumDirectories(string dirPath);
		string[]			EnumFiles(string dirPath);
		string[]			EnumAllFiles(string dirPath);
		StoreFileInstance[]	EnumInstances(string filePath);

		StoreFileInstance	PutInstance(StoreFileInstance instance, string sourceFile, bool encrypted, bool previousBackupExists, bool fileExistsAtDest);
		bool				IsFileBackedUp(FileInstance instance, string sourceFile);
		StoreFileInstance	GetInstanceInfo(FileInstance fi);
		StoreFileInstance	GetLatestInstanceInfo(FileInstance fi);
		void				GetInstance(FileInstance instance, Stream outputStream);
		void				GetInstance(FileInstance instance, string destFile);
		void				DeleteInstance(FileInstance instance);
		FileInstance		DeleteOldestInstance(string filePath, int minInstances);
		ResultCode			Restore(string filePath, FileInstance fInstance, string restoreFilePath, ArrayList encryptionKeys);

		ulong				GetUsedSpace();
		ulong				GetAvailableSpace();
		SpaceInfo			GetSpaceInfo();
	}
}

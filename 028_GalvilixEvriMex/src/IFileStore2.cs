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
	/// stores, all RewritableFileStore2) or the online store (S3HttpFileStore). It keeps every
	/// instance (version) of a file with its metadata, and the plan's manifest.
	/// </summary>
	[CLSCompliant(false)]
	public interface IFileStore2
	{
		event RemoteEventArrivedHandler OnProcessingProgress;

		bool				Connect(string userToken);
		bool				Connect(string userToken, string password);
		bool				Ping();
		string				GetOwnerToken();
		string				GetEncryptionKey();
		bool				IsEncrypted();
		void				CheckDCMFolder(string instanceID);

		bool				StoreIdentifierFile(string jobId);
		void				StoreMetaData(string name, Stream data);
		Stream				GetMetaData(string name);

		void				CreateDirectory(string dirPath);
		string[]			EnumDirectories(string dirPath);
		string[]			EnumFiles(string dirPath);
		string[]			EnumAllFiles(string dirPath);
		StoreFileInstance[]	EnumInstances(string filePath);

		StoreFileInstance	PutInstance(StoreFileInstance instance, string sourceFile, bool encrypted, bool previousBackupExists, bool fileExistsAtDest);
		bool				IsFileBackedUp(FileInstance instance, string sourceFile);
		StoreFileInstance	GetInstanceInfo(FileInstance fi);
		StoreFileInstance	GetLatestInstanceInfo(FileInstance fi);
		void				GetInstance(FileInstance instance, string destFile);
		FileInstance		DeleteOldestInstance(string filePath, int minInstances);
		ResultCode			Restore(string filePath, FileInstance fInstance, string restoreFilePath, ArrayList encryptionKeys);

		ulong				GetUsedSpace();
		ulong				GetAvailableSpace();
		SpaceInfo			GetSpaceInfo();
	}
}

using System;
using System.IO;
using Galvilix.Utility;
using Galvilix.EvriMex.DataAccess;

namespace Galvilix.EvriMex
{
    /// <summary>
    /// A backup destination as the providers and the configuration screens see it: a folder, an
    /// FTP site, the online (S3) store or the share upload store. Every member here is called
    /// through this type by the product; each store class implements it its own way.
    /// </summary>
    public interface IFileStore2
    {
        event RemoteEventArrivedHandler OnProcessingProgress;

        bool Connect(string userToken);
        bool Connect(string userToken, string password);
        bool Ping();
        string GetOwnerToken();
        bool IsPasswordValid(string password);
        bool IsEncrypted();
        bool IsV1Job();
        bool IsV1JobEncrypted(string jobName);
        string GetEncryptionKey();
        string GetEncryptionKey(string password);
        bool ValidStoreDestination(string instanceID);
        bool StoreIdentifierFile(string jobId);
        bool GetManifestFromStore(string jobId);
        void CheckDCMFolder(string instanceID);
        ulong GetAvailableSpace();
        ulong GetUsedSpace();
        DateTime GetLastBackupTime();
        void PutLastBackupTimeFile();
        string GetDefaultOLFile();
        void RemoveBackupDestination(string destPath);

        void CreateDirectory(string dirPath);
        void DeleteDirectory(string dirPath);
        void MoveDirectory(string sourceDir, string destDir);
        string[] EnumDirectories(string dirPath);
        string[] EnumFiles(string dirPath);
        string[] EnumAllFiles(string path);

        StoreFileInstance[] EnumInstances(string filePath);
        StoreFileInstance GetLatestInstanceInfo(FileInstance fi);
        void GetInstance(FileInstance instance, Stream outputStream);
        void GetInstance(FileInstance instance, string destFile);
        void DeleteInstance(FileInstance instance);
        FileInstance DeleteOldestInstance(string filePath, int minInstances);
        Stream GetMetaData(string name);
    }
}

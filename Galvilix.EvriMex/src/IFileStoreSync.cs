using System;
using System.Collections;
using System.IO;
using Galvilix.Utility;
using Galvilix.EvriMex.Utility;

namespace Galvilix.EvriMex
{
    /// <summary>
    /// A two-sided store that a sync provider keeps in step: a local left folder and a right
    /// folder that is local, on the network or on an FTP site. Every member here is called through
    /// this type by the sync providers.
    /// </summary>
    public interface IFileStoreSync : IDisposable
    {
        event RemoteEventArrivedHandler OnProcessingProgress;

        bool Connect();
        void Disconnect();
        void DisconnectMID();
        bool IsConnected();
        bool Ping();

        string GetLeftBaseDir();
        string GetRightBaseDir();
        void SetLeftBaseDir(string dirPath);
        void SetRightBaseDir(string dirPath);
        bool IsIncluded(string path);

        XMLSettings.Settings GetJimFileInfo(string jobId, string driveLetter);
        void UpdateJimFileInfo(string instanceID, string drive, SyncSide side);
        bool ValidStoreDestination(string instanceID, string rootDir, SyncSide side, string rootDirUNC);

        string VerifyLeftSyncMarkFile(string instanceId);
        string VerifyRightSyncMarkFile(string instanceId);
        string CreateLeftSyncMarkFile(string instanceId, string syncStartTime, string syncEndTime, bool isSyncing);
        string CreateRightSyncMarkFile(string instanceId, string syncStartTime, string syncEndTime, bool isSyncing);
        CompareResult CompareSyncMarkFiles(string instanceId, string leftSyncMarkFilePath, string rightSyncMarkFilePath, long fullSyncTimeInterval);

        bool CopyFile(string sourceFile, string destFile, bool overwrite, bool notify, MDriveType sourceDriveType, MDriveType destDriveType);
        bool MoveFile(string sourceFile, string destFile, MDriveType sourceDriveType, MDriveType destDriveType);
        bool DeleteFile(string file, bool moveToRecBin, MDriveType driveType);
        bool ExistsFile(string pathToFile, MDriveType driveType);
        CompareResult CompareFile(string leftFile, string rightFile, MDriveType driveType);
        FileInfo GetFileInfo(string file);
        FileAttributes GetAttributes(string file);
        void SetAttributes(string file, FileAttributes fileAttributes);
        ArrayList GetFtpItemListInfo(string directoryPath);
        long GetFTPFileLength(string filePath);
        DateTime GetFTPFileDateTime(string filePath);

        void CreateDirectory(string dirPath, MDriveType driveType);
        void DeleteDirectory(string dirPath, bool recursive, MDriveType driveType);
        void DeleteEmptyDirectory(string path);
        void MoveDirectory(string sourceDir, string destDir, MDriveType sourceDriveType, MDriveType destDriveType);
        bool ExistsDirectory(string pathToDir, MDriveType driveType);
        bool IsEmptyDirectory(string pathToDir, MDriveType driveType);
        string[] GetDirectories(string path, MDriveType driveType);
        string[] GetFiles(string path, MDriveType driveType);
        DirectoryInfo GetDirectoryInfo(string path);

        string Combine(string path1, string path2);
        string GetDirectoryName(string filePath);
        string GetFileName(string filePath);
        string GetFileNameWithoutExtension(string path);
        string GetExtension(string path);
    }
}

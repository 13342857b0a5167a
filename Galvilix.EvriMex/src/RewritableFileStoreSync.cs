using System;
using System.Collections;
using System.IO;
using Galvilix.Utility;
using Galvilix.EvriMex.Utility;

namespace Galvilix.EvriMex
{
    /// <summary>
    /// Base of the two-sided sync stores (FSFileStoreSync, FTPFileStoreSync). It keeps the two
    /// base folders, the connection state and the progress listeners; the public calls of
    /// IFileStoreSync hand on to the Do* routines each store implements for its own medium.
    /// </summary>
    [CLSCompliant(false)]
    public abstract class RewritableFileStoreSync : MarshalByRefObject, IFileStoreSync
    {
        protected string mLeftBaseDir = string.Empty;
        protected string mRightBaseDir = string.Empty;
        protected string mJobId = string.Empty;
        protected bool mConnected = false;
        protected object mSyncRoot = new object();

        protected string mCurrentTransferFileName = string.Empty;
        protected int mCurrentTransferFileProgress = 0;
        protected long mCurrentTransferFileLength = 0;
        protected DateTime mCurrentTransferFileStartTime;

        private RemoteEventArrivedHandler r = null;

        protected RewritableFileStoreSync(string leftBaseDir, string rightBaseDir)
        {
            mLeftBaseDir = leftBaseDir;
            mRightBaseDir = rightBaseDir;
        }

        protected RewritableFileStoreSync(string leftBaseDir, string rightBaseDir, string jobId)
            : this(leftBaseDir, rightBaseDir)
        {
            mJobId = jobId;
        }

        /// <summary>
        /// The store lives as long as the process that serves it remotely.
        /// </summary>
        public override object InitializeLifetimeService()
        {
            return null;
        }

        #region progress
        public event RemoteEventArrivedHandler OnProcessingProgress
        {
            add { lock (this) { r += value; } }
            remove { lock (this) { r -= value; } }
        }

        /// <summary>
        /// Tells every listener how far the current transfer is; a listener whose remote end is
        /// gone is dropped.
        /// </summary>
        protected void DoNotifyProgress(string file, int progress)
        {
            if (r == null)
                return;
            foreach (RemoteEventArrivedHandler handler in r.GetInvocationList())
            {
                try
                {
                    handler(new ProcessingProgressEventArgs(file, progress));
                }
                catch (System.Runtime.Remoting.RemotingException e)
                {
                    DBG.ERROR(e.ToString());
                    OnProcessingProgress -= handler;
                }
                catch (Exception e)
                {
                    DBG.ERROR(e.ToString());
                }
            }
        }
        #endregion

        #region connection
        public bool Connect()
        {
            lock (mSyncRoot)
            {
                if (!mConnected)
                    DoConnect();
                return mConnected;
            }
        }

        public void Disconnect()
        {
            lock (mSyncRoot)
            {
                DoDisconnect();
                mConnected = false;
            }
        }

        public virtual void DisconnectMID()
        {
            Disconnect();
        }

        public bool IsConnected()
        {
            return mConnected;
        }

        public bool Ping()
        {
            return DoPing();
        }

        public ulong GetAvailableSpace(string dirPath)
        {
            return DoGetAvailableSpace(dirPath);
        }

        public ulong GetUsedSpace(string dirPath)
        {
            return DoGetUsedSpace(dirPath);
        }
        #endregion

        #region base folders
        public string GetLeftBaseDir() { return mLeftBaseDir; }
        public string GetRightBaseDir() { return mRightBaseDir; }
        public void SetLeftBaseDir(string dirPath) { mLeftBaseDir = dirPath; }
        public void SetRightBaseDir(string dirPath) { mRightBaseDir = dirPath; }

        /// <summary>
        /// True when the path lies under one of the two base folders (case does not matter).
        /// </summary>
        public bool IsIncluded(string path)
        {
            string p = path.ToLower();
            return (mLeftBaseDir.Length > 0 && p.StartsWith(mLeftBaseDir.ToLower())) ||
                   (mRightBaseDir.Length > 0 && p.StartsWith(mRightBaseDir.ToLower()));
        }
        #endregion

        #region job identification
        public abstract XMLSettings.Settings GetJimFileInfo(string jobId, string driveLetter);
        public abstract void UpdateJimFileInfo(string instanceID, string drive, SyncSide side);
        public abstract bool ValidStoreDestination(string instanceID, string rootDir, SyncSide side);
        public abstract bool ValidStoreDestination(string instanceID, string rootDir, SyncSide side, string rootDirUNC);

        // Sync marks and FTP listings exist only where the right side is an FTP site.
        public virtual string VerifyLeftSyncMarkFile(string instanceId) { throw new NotSupportedException(); }
        public virtual string VerifyRightSyncMarkFile(string instanceId) { throw new NotSupportedException(); }
        public virtual string CreateLeftSyncMarkFile(string instanceId, string syncStartTime, string syncEndTime, bool isSyncing) { throw new NotSupportedException(); }
        public virtual string CreateRightSyncMarkFile(string instanceId, string syncStartTime, string syncEndTime, bool isSyncing) { throw new NotSupportedException(); }
        public virtual CompareResult CompareSyncMarkFiles(string instanceId, string leftSyncMarkFilePath, string rightSyncMarkFilePath, long fullSyncTimeInterval) { throw new NotSupportedException(); }
        public virtual ArrayList GetFtpItemListInfo(string directoryPath) { throw new NotSupportedException(); }
        public virtual long GetFTPFileLength(string filePath) { throw new NotSupportedException(); }
        public virtual DateTime GetFTPFileDateTime(string filePath) { throw new NotSupportedException(); }
        #endregion

        #region files
        /// <summary>
        /// Copies sourceFile to destFile; an existing destination is kept unless overwrite is set,
        /// and then false is returned.
        /// </summary>
        public bool CopyFile(string sourceFile, string destFile, bool overwrite, bool notify, MDriveType sourceDriveType, MDriveType destDriveType)
        {
            if (!overwrite && DoExistsFile(destFile, destDriveType))
                return false;
            mCurrentTransferFileName = notify ? sourceFile : string.Empty;
            DoCopyFile(sourceFile, destFile, sourceDriveType, destDriveType);
            return true;
        }

        public bool MoveFile(string sourceFile, string destFile, MDriveType sourceDriveType, MDriveType destDriveType)
        {
            return DoMoveFile(sourceFile, destFile, sourceDriveType, destDriveType);
        }

        public bool DeleteFile(string file, MDriveType driveType)
        {
            return DoDeleteFile(file, driveType);
        }

        public bool DeleteFile(string file, bool moveToRecBin, MDriveType driveType)
        {
            return DoDeleteFile(file, moveToRecBin, driveType);
        }

        public bool ExistsFile(string pathToFile, MDriveType driveType)
        {
            return DoExistsFile(pathToFile, driveType);
        }

        /// <summary>
        /// Compares a left file with a right one by presence, size and last write time; the right
        /// one is read through the FTP listing when it lies on an FTP site.
        /// </summary>
        public CompareResult CompareFile(string leftFile, string rightFile, MDriveType driveType)
        {
            bool ftp = driveType == MDriveType.MD_FTPDRIVE || driveType == MDriveType.RemoteNetDrive;
            bool leftExists = DoExistsFile(leftFile, MDriveType.Fixed);
            bool rightExists = DoExistsFile(rightFile, driveType);
            if (!leftExists)
                return rightExists ? CompareResult.LeftIsMissing : CompareResult.Conflict;
            if (!rightExists)
                return CompareResult.RightIsMissing;

            FileInfo left = DoGetFileInfo(leftFile);
            long rightLength = ftp ? GetFTPFileLength(rightFile) : DoGetFileInfo(rightFile).Length;
            DateTime rightTime = ftp ? GetFTPFileDateTime(rightFile).ToLocalTime() : DoGetFileInfo(rightFile).LastWriteTime;
            // FTP listings carry whole seconds only.
            TimeSpan diff = left.LastWriteTime - rightTime;
            if (left.Length == rightLength && Math.Abs(diff.TotalSeconds) < 2)
                return CompareResult.Identical;
            return diff.TotalSeconds > 0 ? CompareResult.LeftIsNewer : CompareResult.RightIsNewer;
        }

        public FileInfo GetFileInfo(string file) { return DoGetFileInfo(file); }
        public FileAttributes GetAttributes(string file) { return DoGetAttributes(file); }
        public void SetAttributes(string file, FileAttributes fileAttributes) { DoSetAttributes(file, fileAttributes); }
        public FileStream CreateFile(string file, int bufferSize) { return DoCreateFile(file, bufferSize); }
        public long PutFile(Stream s, string destPath) { return DoPutFile(s, destPath); }
        public void GetFile(string filePath, Stream outputStream) { DoGetFile(filePath, outputStream); }
        public void RenameFile(string sourcePath, string destPath) { DoRenameFile(sourcePath, destPath); }
        public void HideFile(string filePath) { DoHideFile(filePath); }
        #endregion

        #region directories
        public void CreateDirectory(string dirPath, MDriveType driveType) { DoCreateDirectory(dirPath, driveType); }
        public void DeleteDirectory(string dirPath, bool recursive, MDriveType driveType) { DoDeleteDirectory(dirPath, recursive, driveType); }
        public void DeleteEmptyDirectory(string path) { DoDeleteEmptyDirectory(path); }
        public void MoveDirectory(string sourceDir, string destDir, MDriveType sourceDriveType, MDriveType destDriveType) { DoMoveDirectory(sourceDir, destDir, sourceDriveType, destDriveType); }
        public bool ExistsDirectory(string pathToDir, MDriveType driveType) { return DoExistsDirectory(pathToDir, driveType); }
        public bool IsEmptyDirectory(string pathToDir, MDriveType driveType) { return DoIsEmptyDirectory(pathToDir, driveType); }
        public string[] GetDirectories(string path, MDriveType driveType) { return DoGetDirectories(path, driveType); }
        public DirectoryInfo[] GetDirectories(DirectoryInfo dir) { return DoGetDirectories(dir); }
        public string[] GetFiles(string path, MDriveType driveType) { return DoGetFiles(path, driveType); }
        public FileInfo[] GetFiles(DirectoryInfo dir) { return DoGetFiles(dir); }
        public DirectoryInfo GetDirectoryInfo(string path) { return DoGetDirectoryInfo(path); }
        public string GetDirectoryRoot(string path) { return DoGetDirectoryRoot(path); }
        public string[] GetLogicalDrives() { return DoGetLogicalDrives(); }
        public void EnsurePathExists(string directory) { DoEnsurePathExists(directory); }
        public void HideDirectory(string dirPath) { DoHideDirectory(dirPath); }
        public void MarkSystemDir(string dirPath) { DoMarkSystemDir(dirPath); }
        #endregion

        #region paths
        public string Combine(string path1, string path2) { return DoCombine(path1, path2); }
        public string AppendPath(string path1, string path2) { return DoAppendPath(path1, path2); }
        public string GetDirectoryName(string filePath) { return DoGetDirectoryName(filePath); }
        public string GetFileName(string filePath) { return DoGetFileName(filePath); }
        public string GetFileNameWithoutExtension(string path) { return DoGetFileNameWithoutExtension(path); }
        public string GetExtension(string path) { return DoGetExtension(path); }
        #endregion

        #region subclass implemented routines
        protected abstract void DoConnect();
        protected abstract bool DoConnect(string dirPath);
        protected abstract void DoDisconnect();
        protected abstract bool DoPing();
        protected abstract ulong DoGetAvailableSpace(string dirPath);
        protected abstract ulong DoGetUsedSpace(string dirPath);

        protected abstract void DoCopyFile(string sourceFile, string destFile, MDriveType sourceDriveType, MDriveType destDriveType);
        protected abstract FileStream DoCreateFile(string file, int bufferSize);
        protected abstract bool DoDeleteFile(string file, MDriveType driveType);
        protected abstract bool DoDeleteFile(string file, bool moveToRecBin, MDriveType driveType);
        protected abstract bool DoMoveFile(string sourceFile, string destFile, MDriveType sourceDriveType, MDriveType destDriveType);
        protected abstract FileInfo DoGetFileInfo(string file);
        protected abstract void DoSetAttributes(string file, FileAttributes fileAttributes);
        protected abstract FileAttributes DoGetAttributes(string file);
        protected abstract bool DoExistsFile(string pathToFile, MDriveType driveType);
        protected abstract void DoHideFile(string filePath);
        protected abstract long DoPutFile(Stream s, string destPath);
        protected abstract void DoGetFile(string filePath, Stream outputStream);
        protected abstract void DoRenameFile(string sourcePath, string destPath);

        protected abstract void DoCreateDirectory(string dirPath, MDriveType driveType);
        protected abstract void DoDeleteDirectory(string dirPath, bool recursive, MDriveType driveType);
        protected abstract bool DoExistsDirectory(string pathToDir, MDriveType driveType);
        protected abstract bool DoIsEmptyDirectory(string pathToDir, MDriveType driveType);
        protected abstract void DoDeleteEmptyDirectory(string path);
        protected abstract string[] DoGetDirectories(string path, MDriveType driveType);
        protected abstract DirectoryInfo[] DoGetDirectories(DirectoryInfo dir);
        protected abstract string DoGetDirectoryRoot(string path);
        protected abstract string[] DoGetFiles(string path, MDriveType driveType);
        protected abstract FileInfo[] DoGetFiles(DirectoryInfo dir);
        protected abstract string[] DoGetLogicalDrives();
        protected abstract void DoMoveDirectory(string sourceDir, string destDir, MDriveType sourceDriveType, MDriveType destDriveType);
        protected abstract DirectoryInfo DoGetDirectoryInfo(string path);
        protected abstract void DoEnsurePathExists(string directory);
        protected abstract void DoHideDirectory(string dirPath);
        protected abstract void DoMarkSystemDir(string dirPath);

        protected abstract string DoCombine(string path1, string path2);
        protected abstract string DoAppendPath(string path1, string path2);
        protected abstract string DoGetDirectoryName(string filePath);
        protected abstract string DoGetExtension(string path);
        protected abstract string DoGetFileName(string filePath);
        protected abstract string DoGetFileNameWithoutExtension(string path);
        #endregion

        #region IDisposable
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing && mConnected)
                DoDisconnect();
            mConnected = false;
        }
        #endregion
    }
}

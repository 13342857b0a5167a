namespace Galvilix.EvriMex
{
    /// <summary>
    /// Event argument to indicate the progress of a file download operation.
    /// </summary>
    public class SendDownloadProgressEventArgs : ProcessingProgressEventArgs
    {
        /// <summary>
        /// Unlike the send arguments, this class carries a file server ID but no slice count or
        /// uploaded-file count. A handler can see which slice is current but not how many slices
        /// there are in total.
        /// </summary>
        string mPackageServerId;
        string mFileServerId;
        int mSlicePos;
        ulong mFileSize;
        int mPackagePos;
        long mAverageTransferRate;
        ulong mPackageTotalBytesProcessed;

        /// <summary>
        /// The number of bytes that have been transferred so far in processing this
        /// package.  This is the aggregate over all files in this package.  This
        /// differs from BytesProcessed in that BytesProcessed (actually named
        /// CurrentFileBytesProcessed) is the total number of bytes that have been
        /// transferred so far in the CURRENT file.
        /// </summary>
        public ulong PackageTotalBytesProcessed
        {
            // This is not set by the constructor and stays 0 until the raiser assigns it. It is
            // meant to be compared with the base per-file byte count, not with FileSize.
            get { return mPackageTotalBytesProcessed; }
            set { mPackageTotalBytesProcessed = value; }
        }
        /// <summary>
        /// The average of the number of bytes that were transferred in the last 
        /// DefaultSpeedTestInterval seconds.  This is a speed test of broad access
        /// speed throughout the system.
        /// </summary>
        public long AverageTransferRate
        {
            // This defaults to 0 until assigned. A handler showing a rate or an estimated time
            // should treat 0 as "unknown" rather than divide by it.
            get { return mAverageTransferRate; }
            set { mAverageTransferRate = value; }
        }
        /// <summary>
        /// An identifier of the package of files being processed.
        /// </summary>
        public string PackageServerID
        {
            get { return this.mPackageServerId; }
        }
        /// <summary>
        /// The (opaque) server ID identifying the current file being processed.
        /// </summary>
        public string FileServerID
        {
            get { return this.mFileServerId; }
        }
        /// <summary>
        /// The current slice number within the file, used for progress reporting.
        /// </summary>
        public int SlicePos
        {
            get { return this.mSlicePos; }
        }
        /// <summary>
        /// The position within the current restore point that the client
        /// is processing.
        /// </summary>
        public int PackagePos
        {
            get { return this.mPackagePos; }
        }
        /// <summary>
        /// The size of the file.
        /// </summary>
        public ulong FileSize
        {
            // The constructor's size parameter is exposed under this name, whereas the send
            // arguments call the same value Size.
            get { return this.mFileSize; }
        }

        /// <summary>
        /// Constructs the download event arguments.
        /// </summary>
        /// <param name="packageServerId">The server's ID (GUID) for the package</param>
        /// <param name="fileServerId">The server's ID for the specified file</param>
        /// <param name="packagePos">The restore point position of the file being processed</param>
        /// <param name="slicePos">The position of the slice being processed, out of total</param>
        /// <param name="file">The path of the local source file on the server</param>
        /// <param name="size">The size of the file</param>
        /// <param name="progress">The current progress within this file transfer operation</param>
        /// <param name="bytesProcessed">The total number of bytes transferred for this file</param>
        public SendDownloadProgressEventArgs(string packageServerId, string fileServerId, int packagePos, int slicePos, string file, ulong size, 
            int progress, ulong bytesProcessed)
            : base(file, progress, bytesProcessed)
        {
            // The path, progress and byte count go to the base class. The parameter order here
            // differs from the send arguments, with the file path after the positions.
            this.mPackageServerId = packageServerId;
            this.mFileServerId = fileServerId;
            this.mPackagePos = packagePos;
            this.mSlicePos = slicePos;
            this.mFileSize = size;
        }
    }
}

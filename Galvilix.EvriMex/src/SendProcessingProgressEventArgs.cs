namespace Galvilix.EvriMex
{
    /// <summary>
    /// Event argument to indicate the progress of a file sending operation.
    /// </summary>
    public class SendProcessingProgressEventArgs : ProcessingProgressEventArgs
    {
        /// <summary>
        /// Only the constructor sets the identity and slice fields, so they stay fixed for the life
        /// of one event argument.
        /// </summary>
        string mPackageServerId;
        int mPackagePos;
        string mSource;
        ulong mSize;
        int mSliceCount;
        int mSlicePos;
        long mAverageTransferRate;
        ulong mPackageTotalBytesProcessed;
        /// <summary>
        /// The three running totals below are not constructor parameters. They read zero until the
        /// raiser assigns them after construction.
        /// </summary>
        int mUploadedFilesCount;
        /// <summary>
        /// The number of files that has been uploaded so far.
        /// </summary>
        public int UploadedFilesCount
        {
            // Stays 0 unless the raiser sets it, so a handler cannot tell "none uploaded yet" from
            // "not reported".
            get { return mUploadedFilesCount; }
            set { mUploadedFilesCount = value; }
        }
        /// <summary>
        /// The number of bytes that have been transferred so far in processing this
        /// package.  This is the aggregate over all files in this package.  This
        /// differs from BytesProcessed in that BytesProcessed (actually named
        /// CurrentFileBytesProcessed) is the total number of bytes that have been
        /// transferred so far in the CURRENT file.
        /// </summary>
        public ulong PackageTotalBytesProcessed
        {
            // This is unsigned and is never checked against Size or the base byte count. Any
            // consistency between the totals rests with the raiser.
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
            // This is signed, unlike the byte counts, and defaults to 0 when no rate has been
            // assigned.
            get { return mAverageTransferRate; }
            set { mAverageTransferRate = value; }
        }

        /// <summary>
        /// An identifier for the send package being processed.
        /// </summary>
        public string PackageServerID
        {
            get { return mPackageServerId; }
        }

        /// <summary>
        /// The position within this package's order that the client uses
        /// </summary>
        public int PackagePos
        {
            get { return mPackagePos; }
        }
        /// <summary>
        /// The size of the file.
        /// </summary>
        public ulong Size
        {
            get { return this.mSize; }
        }
        /// <summary>
        /// The number of parts that the current file is broken into.
        /// This indicates the total number of slices expected in the progress
        /// events being raised by the client.
        /// </summary>
        public int SliceCount
        {
            // Nothing here checks SlicePos against SliceCount. A handler that computes a fraction
            // such as SlicePos / SliceCount must guard against SliceCount being 0.
            get { return mSliceCount; }
        }
        /// <summary>
        /// The position of the current slice within the total set.
        /// </summary>
        public int SlicePos
        {
            get { return mSlicePos; }
        }
        /// <summary>
        /// Constructs the send event arguments.
        /// </summary>
        /// <param name="packageServerId">The unique server ID number (GUID) 
        /// for the computed data sent to the server.</param>
        /// <param name="packagePos">The position of this package in the stream</param>
        /// <param name="file">The source path</param>
        /// <param name="size">The size of the file</param>
        /// <param name="sliceCount">The total number of slices that make up the file</param>
        /// <param name="slicePos">The current slice number within the file</param>
        /// <param name="progress">The progress of this slice</param>
        /// <param name="bytesProcessed">The number of bytes processed so far for the current slice</param>
        public SendProcessingProgressEventArgs(string packageServerId, int packagePos, string file, ulong size, int sliceCount, int slicePos, 
            int progress, ulong bytesProcessed) : base(file, progress, bytesProcessed)
        {
            // The file path, progress and byte count go to the base class. Only the send-specific
            // values are stored here.
            this.mPackageServerId = packageServerId;
            this.mPackagePos = packagePos;
            this.mSource = file;
            this.mSize = size;
            this.mSliceCount = sliceCount;
            this.mSlicePos = slicePos;
        }
    }
}

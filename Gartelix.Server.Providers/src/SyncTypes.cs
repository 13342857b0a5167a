using System;
using System.IO;
using System.Collections;
using System.Security.Cryptography;

namespace Gartelix.Server.Providers
{
    /// <summary>
    /// Summary description for DeleteMsg.
    /// </summary>
    [System.Serializable]
    public class DeleteMsg
    {
        // time stamp when first deleted
        public DateTime date;

        // amount of time past previous delete message
        // where this delete is somewhat more relevant
        protected TimeSpan mDeleteMsgInterval = new TimeSpan(0, 0, 5);

        // flags when
        //    actually time to process
        public bool bOkToProcess;
        //    the first created message is seen
        public bool bCreatedMsg;
        //    the renamed message is seen
        public bool bRenamedMSg;
        //    the first of the two changed messages are seen
        public bool bFirstChangedMsg;
        //    the second of the two changed messages are seen
        public bool bSecondChangedMsg;

        // the delete message
        public Galvilix.EvriMex.MessageQueue.Message msg;

        public DeleteMsg()
        {
            // Marks the start of the timing window that IsMsgTooOld measures against. Every flag
            // starts false, so nothing is ready to process until the caller sets it.
            date = DateTime.Now;
            bOkToProcess = false;
            bCreatedMsg = false;
            bRenamedMSg = false;
            bFirstChangedMsg = false;
            bSecondChangedMsg = false;
            msg = null;
        }

        /// <summary>
        /// Same initial state as the default constructor, but it keeps the delete message it wraps.
        /// </summary>
        public DeleteMsg(Galvilix.EvriMex.MessageQueue.Message m)
        {
            date = DateTime.Now;
            bOkToProcess = false;
            bCreatedMsg = false;
            bRenamedMSg = false;
            bFirstChangedMsg = false;
            bSecondChangedMsg = false;
            msg = m;
        }

        /// <summary>
        /// Reports whether this delete message has outlived mDeleteMsgInterval since it was
        /// created. For example, created at 10:00:00 and checked at 10:00:06 gives an age of 6s,
        /// which is over 5s, so it returns true.
        /// </summary>
        public bool IsMsgTooOld()
        {
            DateTime now = DateTime.Now;
            TimeSpan msgAge = now.Subtract(date);
            // Strictly greater than the five-second window, so a message exactly five seconds old
            // is not yet too old. Uses local DateTime.Now, so a clock change between creation and
            // this check shifts the measured age.
            return (msgAge > mDeleteMsgInterval);
        }
    } //class DeleteMsg

    /// <summary>
    /// Summary description for SyncItem.
    /// </summary>
    [System.Serializable]
    public class SyncItem : IComparable
    {
        private string fullPath;
        private string relPath;
        private DateTime lastWriteTime;
        private Int64 length;
        private string hash;

        #region properties

        //
        // public properties
        //

        /// <summary>
        /// get the full path of the file 
        /// </summary>
        public string FullPath
        {
            get { return fullPath; }
        }

        /// <summary>
        /// get the relative path of the file 
        /// (realative to the sync point)
        /// </summary>
        public string RelPath
        {
            get { return relPath; }
        }

        public DateTime LastWriteTime
        {
            get { return lastWriteTime; }
        }

        public Int64 Length
        {
            get { return length; }
        }

        public string Hash
        {
            get { return hash; }
        }

        #endregion properties

        //
        // Constructor
        //
        public SyncItem(System.IO.FileInfo file, SyncPointFileSystem sp)
        {
            fullPath = file.FullName;
            // The relative path is taken from the sync point at construction and is not recomputed
            // if the sync point root changes later.
            relPath = sp.ExtractRelPath(fullPath);
            // This snapshots the file's local write time and size when the item is built. Later
            // changes on disk are not reflected here.
            lastWriteTime = file.LastWriteTime;
            length = file.Length;
            // The hash starts empty and nothing in this class fills it in.
            hash = "";
        }

        #region IComparable interface
        public int CompareTo(Object obj)
        {
            // Always returns 0, so every pair of items compares equal. Sorting a list of SyncItem
            // therefore imposes no order.
            return 0;
        }
        #endregion IComparable interface

    } //class SyncItem

    /// <summary>
    /// Marked not CLS compliant, so languages that require CLS compliance may not be able to
    /// consume it.
    /// </summary>
    [System.CLSCompliant(false)]
    public interface ISQLiteSnapshot
    {
        // Add an item to the snapshot
        int Add(SyncSnapshotEntry obj);
        // Remove an item to the snapshot
        int Remove(string relPath);
        // update an item in the snapshot
        int RenameDir(string oldRelPathDir, string newRelPathDir);
        // update an item in the snapshot
        int Update(SyncSnapshotEntry obj);
        // find an item by relPath
        SyncSnapshotEntry FindByRelPath(string relPath);
        // find an item by fullPath
        SyncSnapshotEntry FindByFullPath(string fullPath);
        // return all the items whose parent directory
        // equals relPathDir
        ArrayList GetEntries(string relPathDir);
        // Peek ahead at the next item available.
        SyncSnapshotEntry Peek();
        // return the number of entries
        Int64 GetCount();
        // return all the entries from the database
        ArrayList GetAll();
        // purge all entries in database
        void Purge();
        // get rid of unwanted files
        void Cleanup();
    }

    public interface ISyncAction
    {
        void Perform();
    }

    public interface ISyncPoint
    {
        //
        // methods
        //
        // properties
        //
        string Root
        {
            get;
        }

        void NewDirectory(string relPath);
        bool Move(string sourceRelPath, string destRelPath);
        bool Delete(string relPath);

        /// <summary>
        /// Returns a bool where DirCopyTo returns nothing, so only single-file copies report
        /// success or failure.
        /// </summary>
        bool CopyTo(string relPath, ISyncPoint destSP);
        void DirCopyTo(string relPath, ISyncPoint destSP,
            Galvilix.EvriMex.Utility.CompareResult compareResult);
    }

}

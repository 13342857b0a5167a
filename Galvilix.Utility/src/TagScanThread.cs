/*
 * Scans folder trees for keyword tags on a single low-priority background thread, stores each
 * keyword in TaggingDB, and raises OnScannedForTagEvent once for every file visited. Callers queue
 * root folders with AddFolderToScan and then call Start. DoWork pops roots from a stack, so the
 * most recently added root is scanned first, and stops when the stack is empty or Stop was called.
 * RemoveFolder does not unqueue a root; it adds it to an exclusion list, which
 * ScanDirectoryForTags checks before and between entries to skip that root or cut it short.
 * mSyncRoot guards the stack, the exclusion list and the current folder.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Collections;
using System.IO;
using System.Security.Permissions;

namespace Galvilix.Utility
{
    public class TagScanThread 
    {
        private Thread mThread;
        private bool mIsRunning = false;
        /// <summary>
        /// Set by Stop and read between entries, so a scan ends after the entry in progress rather
        /// than at once.
        /// </summary>
        private bool mStopThread = false;

        private Stack<string> mFoldersToScan = new Stack<string>();
        /// <summary>
        /// Roots excluded by RemoveFolder, stored upper-cased with a trailing separator, so
        /// C:\Photos and c:\photos\ match.
        /// </summary>
        private ArrayList mDontProcessFoldersList = new ArrayList();

        private string mCurrentFolder = string.Empty;
        private string mCurrentFolderBeingScanned = string.Empty;

        protected object mSyncRoot = new object();

        public event ScannedForTagAction OnScannedForTagEvent;

        public bool IsRunning
        {
            // Compares for equality with ThreadState.Running, so the thread reads as not running
            // in any other state, such as WaitSleepJoin while it waits for mSyncRoot.
            get { return (mThread != null && mThread.ThreadState == ThreadState.Running); }
        }

        public void Stop()
        {
            this.mStopThread = true;
        }

        public void Start()
        {
            if (!mIsRunning)
            {
                // Cleared first so an earlier Stop does not end the new run; DoWork clears it
                // again when it starts.
                mStopThread = false;

                // A new thread is made only when none exists or the last one has ended, so a
                // second worker is not started while one is alive.
                if (this.mThread == null || !this.mThread.IsAlive)
                {
                    this.mThread = new Thread(new ThreadStart(this.DoWork));
                    this.mThread.Priority = ThreadPriority.Lowest;
                    this.mThread.Start();
                }
            }
        }

        public void AddFolderToScan(string folder)
        {
            lock (mSyncRoot)
            {
                // A root that is already queued or being scanned now is not pushed again.
                if (!this.mFoldersToScan.Contains(folder) && this.mCurrentFolder != folder)
                {
                    this.mFoldersToScan.Push(folder);
                }

                // Normalizes the root to the exclusion-list form, so C:\Photos is looked up as
                // C:\PHOTOS\; re-adding a removed root makes it scannable again.
                string trimmedFolder = folder.EndsWith("\\") ? folder : (folder + System.IO.Path.DirectorySeparatorChar);
                if (this.mDontProcessFoldersList.Contains(trimmedFolder.ToUpper()))
                {
                    this.mDontProcessFoldersList.Remove(trimmedFolder.ToUpper());
                }
            }
        }

        public void RemoveFolder(string folder)
        {
            lock (mSyncRoot)
            {
                // If the root is still on the stack, DoWork pops it later and ScanDirectoryForTags
                // returns at once; if it is being scanned, the walk breaks at the next entry.
                string trimmedFolder = folder.EndsWith("\\") ? folder : (folder + System.IO.Path.DirectorySeparatorChar);
                if (!mDontProcessFoldersList.Contains(trimmedFolder.ToUpper()))
                {
                    this.mDontProcessFoldersList.Add(trimmedFolder.ToUpper());
                }
            }
        }

        private void ScanDirectoryForTags(string folder, string initFolder)
        {
            // initFolder is the root this walk started from and is passed down unchanged, so every
            // level checks the exclusion list against the root, not against the subfolder.
            string trimmedInitFolder = initFolder.EndsWith("\\") ? initFolder : (initFolder + System.IO.Path.DirectorySeparatorChar);

            lock (mSyncRoot)
            {
                if (this.mDontProcessFoldersList.Contains(trimmedInitFolder.ToUpper()))
                {
                    return;
                }

                if (this.mStopThread)
                {
                    return;
                }
            }

            // On the root call an exception here reaches the catch in DoWork; on deeper calls the
            // parent's per-entry handler catches it, so only that subfolder is skipped.
            string[] items = System.IO.Directory.GetFileSystemEntries(folder);
            DBG.VERBOSE("TagScanThread::ScanDirectoryForTags() - Number of items = " + items.Length + " for path = " + folder);

            foreach (string subFolder in items)
            {
                lock (mSyncRoot)
                {
                    if (this.mDontProcessFoldersList.Contains(trimmedInitFolder.ToUpper()))
                    {
                        break;
                    }

                    if (this.mStopThread)
                    {
                        break;
                    }
                }

                try
                {
                    // Entries come back as full paths, so each one is tested as a directory or a
                    // file before use.
                    if (System.IO.Directory.Exists(subFolder))
                    {
                        string trimmedFolder = subFolder.EndsWith("\\") ? subFolder : (subFolder + System.IO.Path.DirectorySeparatorChar);
                        ScanDirectoryForTags(trimmedFolder, initFolder);
                    }
                    else if (System.IO.File.Exists(subFolder))
                    {
                        // Each keyword is stored as a pair made of the keyword and the fixed
                        // category Keywords, linked to the file's path.
                        string[] kwList = TaggingHelper.GetKeywordTags(subFolder);
                        if (kwList.Length > 0)
                        {
							foreach (string keyword in kwList)
							{
								TaggingDB.Instance.InsertTags(new string[] { keyword, "Keywords" }, subFolder);
							}
                        }

                        // Raised on the scan thread for every file reached, including files with
                        // no keywords.
                        if (this.OnScannedForTagEvent != null)
                        {
                            ScannedForTagActionEventArgs e = new ScannedForTagActionEventArgs(subFolder, initFolder, kwList);
                            this.OnScannedForTagEvent(this, e);
                        }
                    }
                }
                catch (PathTooLongException)
                {
                    // A single failing entry is logged and skipped, and the loop goes on with the
                    // next entry.
                    DBG.ERROR("TagScanThread::ScanDirectoryForTags() - Path too long.  Skipping: " + subFolder);
                }
                catch (Exception e)
                {
                    DBG.ERROR("TagScanThread::ScanDirectoryForTags() - Error Scanning Folder: " + subFolder + ":" + e.ToString());
                }
            }
        }


        protected void DoWork()
        {
            this.mIsRunning = true;
            this.mStopThread = false;

            // Runs at least once and repeats while roots remain, so roots added during a scan are
            // picked up here.
            do
            {
                if (this.mStopThread)
                {
                    break;
                }

                // Each root runs in its own try, so an error in one root is logged and the loop
                // moves on to the next.
                try
                {
                    lock (mSyncRoot)
                    {
                        // Pop takes the newest root; mCurrentFolder lets AddFolderToScan reject a
                        // duplicate of the root being scanned.
                        this.mCurrentFolder = this.mFoldersToScan.Pop();
                    }

                    ScanDirectoryForTags(this.mCurrentFolder, this.mCurrentFolder);
                }
                catch (ThreadAbortException e)
                {
                    // The runtime raises ThreadAbortException again after this handler, so an
                    // abort is logged and still ends the thread.
                    DBG.ERROR("TagScanThread::DoWork - Aborted: " + e.ToString());
                }
                catch (System.Exception e)
                {
                    DBG.ERROR("TagScanThread::DoWork - Exception: " + e.ToString());
                }
            }
            while (this.FoldersToScanCount() > 0);

            this.mIsRunning = false;
        }

        /// <summary>
        /// Reads the stack size under the lock, because AddFolderToScan may push from another
        /// thread.
        /// </summary>
        private int FoldersToScanCount()
        {
            lock (mSyncRoot)
            {
                return this.mFoldersToScan.Count;
            }
        }
    }

    /// <summary>
    /// Carries the path of the file just scanned, the root it was found under, and the keywords
    /// read from it.
    /// </summary>
    [Serializable]
    [PermissionSet(SecurityAction.LinkDemand, Name = "FullTrust")]
    [PermissionSet(SecurityAction.InheritanceDemand, Name = "FullTrust")]
    public class ScannedForTagActionEventArgs : EventArgs
    {
        private string mInitFolder;
        private string mPath;
        private string[] mTagList;

        public ScannedForTagActionEventArgs(string path, string initFolder, string[] tagList)
        {
            this.mPath = path;
            this.mTagList = tagList;
            this.mInitFolder = initFolder;
        }

        public string Path
        {
            get { return this.mPath; }
        }

        public string InitFolder
        {
            get { return this.mInitFolder; }
        }

        public string[] TagList
        {
            get { return this.mTagList; }
        }
    }
}

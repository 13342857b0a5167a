/*
 * Wraps a FileSystemWatcher that is set up from the constructor arguments. It merges the watcher's
 * Changed, Created, Deleted and Renamed events into one filtered Notify event. It passes the
 * watcher's errors, and any failure while enabling it, on through Error together with the watched
 * path. Callers build the object, subscribe, then call Start and Stop. After Dispose, the
 * properties, Start, Stop and both handlers throw ObjectDisposedException.
 */
using System;
using System.IO;
using System.Timers;

using Galvilix.Utility;

namespace Galvilix.EvriMex.Utility
{
    public class FSWatcher : IDisposable
    {
        #region Utility Members
        /// <summary>
        /// Set by Dispose(bool) whether the call came from Dispose or the finalizer; the public
        /// members and both handlers check it.
        /// </summary>
        private bool IsDisposed = false;
        #endregion Utility Members

        #region Public Members
        private FileSystemWatcher mWatcher;
        public FileSystemWatcher Watcher
        {
            get { return mWatcher; }
        }

        #region FSWatcher Events
        public event FSWatcherEventHandler Notify;
        public event FSWatcherErrorHandler Error;
        #endregion FSWatcher Events

        public string Path
        {
            get
            {
                if (IsDisposed == true)
                    throw new ObjectDisposedException("Object Disposed");
                return mWatcher.Path;
            }
        }

        public string Files
        {
            get 
            {
                if (IsDisposed == true)
                    throw new ObjectDisposedException("Object Disposed");
                return mWatcher.Filter;
            }
        }
        #endregion Public Members

        #region Constructors & Destructors

        public FSWatcher(string path, string files, bool includeSubdirs, NotifyFilters notifyOn, int bufferSize)
        {
            DBG.INFO("FSWatcher() - Directory is " + path);

            // Only an exactly empty files value picks the path-only constructor; any other value,
            // null included, is passed on as the filter.
            if (files == String.Empty)
                mWatcher = new FileSystemWatcher(path);
            else
            {
                DBG.INFO("FSWatcher() - File is " + files);
                mWatcher = new FileSystemWatcher(path, files);
            }

            // Watcher settings are applied here while events are still off, since
            // EnableRaisingEvents is only set true in Start.
            mWatcher.InternalBufferSize = bufferSize;         
            mWatcher.IncludeSubdirectories = includeSubdirs;
            mWatcher.NotifyFilter = notifyOn;
            // Every kind of change goes to DefaultEventHandler; Error takes its own route through
            // mWatcher_Error.
            mWatcher.Changed += new FileSystemEventHandler(mWatcher_Changed);
            mWatcher.Created += new FileSystemEventHandler(mWatcher_Created);
            mWatcher.Deleted += new FileSystemEventHandler(mWatcher_Deleted);
            mWatcher.Error += new ErrorEventHandler(mWatcher_Error);
            mWatcher.Renamed += new RenamedEventHandler(mWatcher_Renamed);
        }

        ~FSWatcher()
        {
            Dispose(false);
        }
        #endregion Constructors & Destructors

        #region Public Methods
        public virtual void Start()
        {
            if (this.IsDisposed == true)
                throw new ObjectDisposedException("Object Disposed");
            DBG.INFO("Starting to watch " + System.IO.Path.Combine(mWatcher.Path, mWatcher.Filter));
            // A folder tree that cannot be watched (under Mono, "/" stops at the first folder it may
            // not read) is reported as this watcher's error; the other watchers and the scans go on.
            try
            {
                // An exception here does not leave Start; it goes through mWatcher_Error, so Error
                // subscribers see it as if the watcher had raised it.
                mWatcher.EnableRaisingEvents = true;
            }
            catch (Exception e)
            {
                mWatcher_Error(mWatcher, new ErrorEventArgs(e));
            }
        }

        public virtual void Stop()
        {
            if (this.IsDisposed == true)
                throw new ObjectDisposedException("Object Disposed");
            DBG.INFO("Stopped watching " + System.IO.Path.Combine(mWatcher.Path, mWatcher.Filter));
            mWatcher.EnableRaisingEvents = false;
        }
        #endregion Public Methods

        #region Events
        #region Internal/Native Event Handlers
        /// <summary>
        /// Renamed events also come through here as FileSystemEventArgs, so a subscriber that needs
        /// the old name must cast back to RenamedEventArgs.
        /// </summary>
        protected virtual void DefaultEventHandler(object sender, FileSystemEventArgs e)
        {
            if (this.IsDisposed == true)
                throw new ObjectDisposedException("Object Disposed");

            // check for file attributes only if it is not a delete event
            // there is no way to check attributes for deletedd files or directories
            try
            {
                if (e.ChangeType != WatcherChangeTypes.Deleted)
                {
                    FileInfo Info = new FileInfo(e.FullPath);
                    // For example, a file with Hidden and Archive set gives a nonzero mask and is
                    // dropped, while a file with only Archive gives zero and reaches Notify.
                    if ((Info.Attributes & (FileAttributes.Hidden | FileAttributes.System | FileAttributes.Temporary)) != 0)
                    {
                        return;
                    }
                }
            }
            catch (Exception)
            {
                // If the attributes cannot be read, for instance because the item has already
                // gone, the event is dropped without notice.
                return;
            }


            if (Notify != null)
            {
                Notify(this, e);
            }
        }

        protected virtual void ErrorEventHandler(object sender, FSWatcherErrorArgs e)
        {
            if (this.IsDisposed == true)
                throw new ObjectDisposedException("Object Disposed");

            if (Error != null)
            {
                Error(this, e);
            }
        }
        #endregion Internal/Native Event Handlers

        #region Wiring
        void mWatcher_Renamed(object sender, RenamedEventArgs e)
        {
            DefaultEventHandler(sender, e);
        }

        void mWatcher_Changed(object sender, FileSystemEventArgs e)
        {
            DefaultEventHandler(sender, e);
        }

        void mWatcher_Created(object sender, FileSystemEventArgs e)
        {
            DefaultEventHandler(sender, e);
        }

        void mWatcher_Deleted(object sender, FileSystemEventArgs e)
        {
            DefaultEventHandler(sender, e);
        }

        void mWatcher_Error(object sender, ErrorEventArgs e)
        {
            DBG.ERROR("FSWatcher received FileSystemWatcher Error event: " + e.GetException().Message + " " + e.ToString() + " " + mWatcher.Path);
            // The error args wrap the original ErrorEventArgs together with the watched path and
            // the subdirectory flag, so a subscriber can tell which watcher failed.
            this.ErrorEventHandler(sender, new FSWatcherErrorArgs(e, new PathSpec(mWatcher.Path, mWatcher.IncludeSubdirectories, null)));
        }
        #endregion wiring
        #endregion Events

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this); // supress finalization since object already disposed
        } // Dispose

        /// <summary>
        /// When disposing is false, the finalizer is running; the call only sets the flag and
        /// leaves the inner watcher to its own finalization.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!this.IsDisposed)
            {
                if (disposing == true) // false disposes only in GC
                {
                    // The inner watcher is touched only on an explicit Dispose, because during
                    // finalization it may already have been finalized.
                    mWatcher.Dispose();
                }
            }
            // The flag is set outside the check, so a repeat call skips disposing the inner
            // watcher and leaves the flag set.
            this.IsDisposed = true;
        } // Dispose
    } // Class FSWatcher
} // Namespace

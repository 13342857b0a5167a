using System;
using System.IO;
using System.Collections;
using System.Security.Permissions;
using System.Threading;

using Galvilix.Utility;
using Galvilix.EvriMex.Utility;

namespace Galvilix.EvriMex
{
    /// <summary>
    /// FSWatcherChangeManager implements the ChangeManager abstract class by creating and
    /// starting a set of FileSystemWatchers to monitor the files that ported applications access.
    /// </summary>
    [PermissionSet(SecurityAction.LinkDemand, Name="FullTrust")]
    [PermissionSet(SecurityAction.InheritanceDemand, Name="FullTrust")]
    [CLSCompliant(false)]
    public class FSWatcherChangeManager : ChangeManager
    {
        /// <summary>
        /// Wraps a FileSystemWatcher event in a ChangeMessage. For renames, the old full path goes
        /// into AdditionalInfo.
        /// </summary>
        private class FSWatcherChangeMessage : ChangeMessage
        {
            /// <summary>
            /// Constructs ChangeMessage structure from FileSystemWatcher event arguments.
            /// </summary>
            /// <param name="args">
            /// Event arguments received from FileSystemWatcher.
            /// </param>
            public FSWatcherChangeMessage(FileSystemEventArgs args)
            {
                // The cast assumes ChangeType uses the same numeric values as WatcherChangeTypes.
                ChangeType = (ChangeType)args.ChangeType;
                Path = args.FullPath;

                if(ChangeType == ChangeType.Renamed)
                {
                    RenamedEventArgs renamedArgs = (RenamedEventArgs)args;
                    AdditionalInfo = renamedArgs.OldFullPath;
                }
            }
        }

        private class FSWatcherChangeManagerEventArgs : ChangeManagerEventArgs
        {
            public FSWatcherChangeManagerEventArgs(FileSystemEventArgs args)
            {
                ChangeMessage = new FSWatcherChangeMessage(args);
            }
        }


        // Is this object disposed
        private bool IsDisposed;

        protected FSWatcherCollection mWatchers;
        /// <summary>
        /// Filled by watcher threads and emptied by the timer callback. Every access locks
        /// SyncRoot.
        /// </summary>
        protected Queue mChangeQueue = new Queue();

        private bool mRunning = false;

        private System.Threading.Timer mTimer;

        /// <summary>
        /// Constructs a FSWatcherChangeManager. Initializes the FSWatcherCollection and its
        /// event handlers.
        /// </summary>
        public FSWatcherChangeManager()
		{
            // Blocks non-NT platforms before any watcher or timer is created.
            if (Environment.OSVersion.Platform < PlatformID.Win32NT)
            {
                DBG.ERROR("### FSWatcherChangeManager::FSWatcherChangeManager() - File watching feature is not supported on this OS: " + Environment.OSVersion.ToString());

                throw new ApplicationException("Tried to create FSWatcherChangeManager on unsupported platform: " + Environment.OSVersion.ToString()); 
            }

            mWatchers = new FSWatcherCollection();
            mWatchers.Notify += new FSWatcherEventHandler(mWatchers_Notify);
            mWatchers.Error += new FSWatcherErrorHandler(mWatchers_Error);

            // The timer is created stopped. Start arms it for a single run, and each callback
            // re-arms it, so callbacks never overlap.
            mTimer = new System.Threading.Timer(new TimerCallback(NotifyDelegatesCallback), this, Timeout.Infinite, Timeout.Infinite);
		}

		/// <summary>
		/// Start file watching
		/// </summary>
		public override void Start()
		{
			if (IsDisposed)
			{
				DBG.ERROR("### FSWatcherChangeManager::Start() - Already disposed");
				throw new ObjectDisposedException("Object Disposed");
			}

			DBG.INFO("FSWatcherChangeManager::Start() - Starting file watcher");

			mWatchers.StartWatchers();
		    mRunning = true;
		    mTimer.Change(mNotifyDelay, Timeout.Infinite);
		}

        /// <summary>
        /// Stop file watching.
        /// </summary>
		public override void Stop()
		{
			if (IsDisposed)
			{
				DBG.ERROR("### FSWatcherChangeManager::Stop() - Already disposed");
				throw new ObjectDisposedException("Object Disposed");
			}

			DBG.INFO("FSWatcherChangeManager::Stop() - Stopping file watcher");

			mWatchers.StopWatchers();
		    mRunning = false;
		    mTimer.Change(Timeout.Infinite, Timeout.Infinite);
		}

        /// <summary>
        /// Adds the given set of pathnames to the monitored set of paths. If the ChangeManager
        /// is already running, this function should start file watching on the given paths immediately.
        /// </summary>
        /// <param name="paths">Set of new paths to monitor for changes.</param>
		public override void WatchThese(PathSpec[] paths)
		{
			if (IsDisposed)
			{
				DBG.ERROR("### FSWatcherChangeManager::WatchThese() - Already disposed");
				throw new ObjectDisposedException("Object Disposed");
			}

			base.WatchThese(paths);
            // mRunning tells the collection whether to start the new watchers at once.
            mWatchers.WatchThese(paths, mRunning);
		}

        /// <summary>
        /// Enables/disables watching of a set of paths.
        /// </summary>
        /// <param name="pathList">PathSpec array to enable or disable watching on.</param>
        /// <param name="bEnable">TRUE if the watching should be enabled on the set of paths passed in. Otherwise false.</param>
		public override void EnableWatcher(PathSpec[] pathList, bool bEnable)
		{
		    if (bEnable)
		    {
		        mWatchers.StartWatchers(pathList);
		    }
		    else
		    {
		        mWatchers.StopWatchers(pathList);
		    }
        }

        #region catching and forwarding events
        /// <summary>
        /// Catches file watch events and queues newly recorded changes.
        /// </summary>
        /// <param name="sender">
        /// Sender of the event.
        /// </param>
        /// <param name="args">
        /// Event arguments.
        /// </param>
        private void mWatchers_Notify(object sender, FileSystemEventArgs args)
        {
            try
            {
                lock (mChangeQueue.SyncRoot)
                {
                    // Events are only queued here so the watcher threads return quickly. They are
                    // delivered later in batches from the timer.
                    mChangeQueue.Enqueue(args);
                }
            }
            catch (Exception e)
            {
                DBG.ERROR("### FSWatcherChangeManager::mWatchers_Notify() - Unable to process file " + args.FullPath);
                DBG.ERROR("### FSWatcherChangeManager::mWatchers_Notify() - " + e.ToString());
            }
        }


		private void mWatchers_Error(object sender, FSWatcherErrorArgs args)
		{
			DBG.ERROR("### FSWatcherChangeManager::mWatchers_Error() - " + args.Error.GetException().ToString());

			if(args.Error.GetException() is InternalBufferOverflowException )
			{
				FSWatcher objFSWatcher = (FSWatcher)sender; // the watcher from which the exception was received

				// Doubles the buffer on overflow until it reaches 0x40000 bytes, for example 8192
				// to 16384. The events already lost are not recovered.
				if(objFSWatcher.Watcher.InternalBufferSize < 0x040000)
				{
					DBG.ERROR("### FSWatcherChangeManager::mWatchers_Error() - Buffer overflow... doubling buffer size.");

					objFSWatcher.Watcher.InternalBufferSize = objFSWatcher.Watcher.InternalBufferSize * 2;

					DBG.INFO("FSWatcherChangeManager::mWatchers_Error() - New buffer size: " + Convert.ToString(objFSWatcher.Watcher.InternalBufferSize));

				}
				else
				{
					DBG.ERROR("### FSWatcherChangeManager::mWatchers_Error() - Buffer overflow... cannot increase buffer (size already at max).");
				}
			}

            NotifyError(args);
		}

        private void NotifyError(FSWatcherErrorArgs args)
        {
        }

        /// <summary>
        /// Notifies delegates waiting for file changes
        /// </summary>
        /// <param name="obj">callback state</param>
        private void NotifyDelegatesCallback(object obj)
        {
            try
            {
                Queue queue;
  
                lock (mChangeQueue.SyncRoot)
                {
                    if (mChangeQueue.Count == 0)
					{
						return;
					}

                    // The queue is copied and cleared under the lock, so new events can be queued
                    // while this batch is delivered.
                    queue = new Queue(mChangeQueue);
                    mChangeQueue.Clear();
                }

                while (queue.Count > 0)
                {
                    FileSystemEventArgs fsEvent = (FileSystemEventArgs)queue.Dequeue();

                    // Blacklisted paths are dropped here, at delivery time, not when they are
                    // queued.
                    if (!Blacklist.Instance.IsBlacklisted(fsEvent.FullPath))
                    {
                        DBG.VERBOSE("FSWatcherChangeManager::NotifyDelegatesCallback() - Change event: " + fsEvent.FullPath);

                        OnEvent(new FSWatcherChangeManagerEventArgs(fsEvent));
                    }
                    else
                    {
                        DBG.VERBOSE("FSWatcherChangeManager::NotifyDelegatesCallback() - Ignore blacklisted item: " + fsEvent.FullPath);
                    }
                }
            }
            finally
            {
                // Re-arms the one-shot timer even after an exception or an empty batch, but only
                // while running and not disposed.
                if (mRunning && !IsDisposed)
                {
                    try
                    {
                        mTimer.Change(NotifyDelay, Timeout.Infinite);
                    }
                    catch (ObjectDisposedException)
                    {
                    }
                }
            }
        }
        #endregion
        
        #region Dispose
        /// <summary>
        /// Closes the file watcher and disposes the resources accessed by the FSWatcherCollection.
		/// File watchers clean up their handles/handlers when Dispose is called.
        /// </summary>
		protected override void Dispose(bool disposing)
		{
            DBG.VERBOSE("FSWatcherChangeManager::Dispose()");

			// Runs the cleanup at most once. base.Dispose still runs if the watcher cleanup
			// throws, and its own exception is logged rather than rethrown.
			if (!this.IsDisposed)
			{
				try
				{
					if (disposing)
					{
                        mWatchers.Dispose();

                        mTimer.Dispose();
                    }

					IsDisposed = true;
				}
				finally
				{
                    try
                    {
                        base.Dispose(disposing);
                    }
                    catch(Exception e)
                    {
                        DBG.ERROR("### FSWatcherChangeManager::Dispose() - " + e.ToString());
                    }
				}
			}
		}
        #endregion
    }
}

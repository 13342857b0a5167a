/*
 * Watches the library folder named by iTunesManager, including subfolders, for file or folder name
 * changes and writes. On the first change it stops watching and calls the supplied callback, so
 * one start gives at most one call. A failure to start is only logged.
 */
using System;
using System.IO;
using Galvilix.EvriMex.Utility;
using Galvilix.Utility;

namespace Galvilix.BMU.Tools
{
	public class iTunesWatcher
	{
        public delegate void DisplayiTunesMessageDialog();
        DisplayiTunesMessageDialog mDisplayiTunesMessage;
        FSWatcher mFSWatcher;

		public iTunesWatcher(DisplayiTunesMessageDialog displayiTunesMessage)
		{
            mDisplayiTunesMessage = displayiTunesMessage;
		}

        public void StartITunesWatcher()
        {
            try
            {
                mFSWatcher = new FSWatcher(iTunesManager.iTunesLibraryPath,"",true,
                    ((NotifyFilters.FileName | NotifyFilters.DirectoryName)| NotifyFilters.LastWrite),65536);
                mFSWatcher.Notify += new FSWatcherEventHandler(watcher_Notify);
                mFSWatcher.Start();
            }
            catch (Exception ex)
            {
                DBG.INFO("iTunesWatcher::StartITunesWatcher - Couldn't start watcher " + ex.ToString());
            }
        }

        private void watcher_Notify(object sender, FileSystemEventArgs e)
        {
            // Stopping before the callback turns a burst of changes into a single call;
            // StartITunesWatcher must run again to rearm.
            mFSWatcher.Stop();
            mDisplayiTunesMessage();
        }
	}
}

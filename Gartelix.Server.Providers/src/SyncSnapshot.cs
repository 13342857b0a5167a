using System.IO;

namespace Gartelix.Server.Providers
{
	/// <summary>
	/// This facade routes calls to one SQLite manifest file. VST drives are handled by the FS
	/// variant when looking for missing files.
	/// </summary>
	public class SyncSnapshot
	{
        private SQLiteSnapshot mSnapshotManifest = null;
        private SQLiteSnapshotFS mSnapshotManifestFS = null;
		private string mInstanceID;
		private string mdbFileName;
		private string mSnapshotDirectory;
		private string mSnapshotFullPath;


		public SyncSnapshot(string snapshotFullPath)
		{
			mSnapshotFullPath = snapshotFullPath;
			// Both objects open the same database file, so the first one may create it before the
			// second one opens it.
			mSnapshotManifest = new SQLiteSnapshot(snapshotFullPath);
			mSnapshotManifestFS = new SQLiteSnapshotFS(snapshotFullPath);
            
		}

		public bool IsExist()
		{
			return File.Exists(mSnapshotFullPath);
		}
		/// <summary>
		/// Returns the current count of the number of items in the manifest
		/// </summary>
		/// <returns>Number of files in the manifest</returns>
		public long GetCount()
		{
			// Returns the cached count, which may be stale after Cleanup or after writes made
			// outside this instance.
			return mSnapshotManifest.Count;
		}

		/// <summary>
		/// Refreshes the current count of the number of items in the manifest
		/// </summary>
		public void UpdateFileCount()
		{
            if (mSnapshotManifest != null)
		    {
		        mSnapshotManifest.UpdateFileCount();
		    }
		}
		/// <summary>
		/// Gets or sets the total size of all of the files in the manifest.
		/// </summary>
		public long TotalFileSize
		{
			get
			{
				return mSnapshotManifest.TotalFileSize;
			}
			set
			{
				mSnapshotManifest.TotalFileSize = value;
			}
		}

		/// <summary>
		/// Refreshes the count now; the total is only recomputed on the next read of TotalFileSize.
		/// </summary>
		public void ResetCounter()
		{
			mSnapshotManifest.UpdateFileCount();
			mSnapshotManifest.TotalFileSize = -1;
		}

		/// <summary>
		/// Add a new file to the manifest
		/// </summary>
		/// <param name="snapshot">SyncSnapshotEntry of the file</param>
		public bool Add(SyncSnapshotEntry snapshot)
		{
			// Returns true also when an existing entry was updated, because the update affects 1
			// row.
			return (mSnapshotManifest.Add(snapshot) == 1);
		}

		/// <summary>
		/// Remove a file from the manifest
		/// </summary>
		/// <param name="snapshot">SyncSnapshotEntry of the file</param>
		public bool Remove(SyncSnapshotEntry snapshot)
		{
            return(mSnapshotManifest.Remove(snapshot.RelPath) == 1);
		}

		/// <summary>
		/// Remove a file from the manifest
		/// </summary>
		/// <param name="relPath">Relative Path to file</param>
		public bool Remove(string relPath)
		{
			return(mSnapshotManifest.Remove(relPath) == 1);
		}

		/// <summary>
		/// Clears out the manifest of all files
		/// </summary>
		public void Clear()
		{
			mSnapshotManifest.Purge();
		}

		/// <summary>
		/// Find a file in the manifest.
		/// </summary>
		/// <param name="relPath">Relative path of file</param>
		/// <returns>SyncSnapshotEntry from the manifest, null if no file was found</returns>
		public SyncSnapshotEntry FindByRelPath(string relPath)
		{
			return mSnapshotManifest.FindByRelPath(relPath);
		}

		/// <summary>
		/// Find a file in the manifest.
		/// </summary>
		/// <param name="fullPath">Full path of file</param>
		/// <returns>SyncSnapshotEntry from the manifest, null if no file was found</returns>
		public SyncSnapshotEntry FindByFullPath(string fullPath)
		{
			return mSnapshotManifest.FindByFullPath(fullPath);
		}


		/// <summary>
		/// Retrieves a list of files that are in the snapshot but don't physically exist
		/// </summary>
		/// <param name="rootPath">Root path</param>
		/// <returns>Collection of relative paths of missing files</returns>
		public SyncItemList GetMissingFiles(string rootPath, Galvilix.EvriMex.IFileStoreSync fileStore, Galvilix.Utility.MDriveType driveType)
		{
			if (driveType == Galvilix.Utility.MDriveType.VST)
			{
				return mSnapshotManifestFS.GetMissingFiles(rootPath, fileStore, driveType);

			}
			else
			{
				return mSnapshotManifest.GetMissingFiles(rootPath);
			}
		}

        /// <summary>
        /// Change the name of the directory in all table rows
        /// </summary>
        /// <param name="oldRelPath">Current relative path of the directory</param>
        /// <param name="newRelPath">New relative path of the directory</param>
        public void RenameDir(string oldRelPath, string newRelPath)
        {
            mSnapshotManifest.RenameDir(oldRelPath, newRelPath);
        }
    }
}

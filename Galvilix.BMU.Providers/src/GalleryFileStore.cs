/*
 * Implements the file-store interface for a Gallery album, where uploading is the only real
 * operation. Connect(string) checks the connection, logs in and creates the album, and keeps the
 * GalleryProtocol in mProt. PutInstance then uses mProt to add each file, so Connect(string) must
 * succeed before any upload. Every other member is a no-op or returns null, an empty array or a
 * constant, so callers see a store with no listing, versions, metadata, encryption or restore. The
 * class derives from MarshalByRefObject so that callers in another application domain get a proxy
 * to it.
 */
using System;
using System.Collections;
using System.IO;

using Galvilix.EvriMex; 
using Galvilix.EvriMex.Utility;
using Galvilix.EvriMex.DataAccess;
using Galvilix.EvriMex.Providers;
using Galvilix.Interop;
using Galvilix.Utility;


using GalleryClient;

namespace Galvilix.BMU.Providers
{
	public class GalleryFileStore : MarshalByRefObject, IFileStore2, IDisposable
	{
		private string mGalleryURL = null;
		private string mUserName;
		private string mPassword;
		/// <summary>
		/// This stays null until Connect(string) runs and is replaced on every call to it.
		/// </summary>
		private GalleryProtocol mProt = null;
		private string mAlbumName = "MyPictures";
		private string mSafeAlbumName = "MyPictures";

		#region Constructor and basic class management functions

		/// <summary>
		/// Only stores the values; nothing touches the network until Connect. The safe name is the
		/// album name passed to doAddItem.
		/// </summary>
		public GalleryFileStore( string url, string userName, string password, string albumName, string safeAlbumName )
		{
			//
			// Save data needed later
			//
			mGalleryURL = url;
			mUserName = userName;
			mPassword = password;
			mAlbumName = albumName;
			mSafeAlbumName = safeAlbumName;
		}

		public string GetOwnerToken()
		{
			// No owner token is used by this store.
			return null;
		}

		#endregion

		#region IFileStore Implementation

		
		
		/// <summary>
		/// Deleting files is not supported by this provider; does nothing.
		/// </summary>
		/// <param name="filePath">The item name to delete.</param>
		public void DeleteFile( string filePath )
		{
		}

        /// <summary>
        /// The upload happens under a temporary name that carries the file's extension. For
        /// example, with instance.Name "C:\Pics\cat.JPG" and sourceFile "C:\Temp\tmp5.tmp", ext is
        /// "JPG", the file becomes "C:\Temp\tmp5.tmp.JPG" and is sent as "cat.JPG". The encrypt
        /// flag is ignored.
        /// </summary>
        public void 
        PutInstance(FileInstance instance, string sourceFile, 
                                bool encrypt)
        {
            // The gallery assumes the extension of a file is the content type. So for now add an extension to the file.
            FileInfo srcFileInfo = new FileInfo(sourceFile);
            // If the name has no dot, LastIndexOf returns -1, so Substring(0) makes ext the whole
            // name.
            int dotIdx = instance.Name.LastIndexOf(".");
            string ext = instance.Name.Substring(dotIdx+1);
            string originalFile = srcFileInfo.FullName;
            string renamedFile = originalFile + "." + ext; 
            // If a file with the renamed path already exists, MoveTo throws before the upload. The
            // source file then keeps its original name and nothing needs undoing.
            srcFileInfo.MoveTo(renamedFile);

            try
            {
                mProt.doAddItem(mSafeAlbumName, System.IO.Path.GetFileName(instance.Name), new FileInfo(renamedFile), new Hashtable()) ;
            }
            finally
            {
                // The finally block moves the file back even when doAddItem throws, so the caller
                // finds its temp file under the original path. The result of doAddItem is not
                // checked.
                File.Move(renamedFile, originalFile);
            }
        }

		/// <summary>
		/// Moving files is not supported by this provider; does nothing.
		/// </summary>
		/// <param name="sourceFile">
		/// The current full path and name of the item to move.
		/// </param>
		/// <param name="DestFile">
		/// The destination full path and file name to which to move the item.
		/// </param>
		public void
		MoveFile(string sourceFile, string DestFile)
		{
		}

		
		/// <summary>
		/// Returns the amount of freespace available; the gallery is treated as unlimited.
		/// </summary>
		public ulong
		GetAvailableSpace()
		{
			// The album is treated as unlimited; GetSpaceInfo reports this value.
			return ulong.MaxValue;
		}

		public bool Ping()
		{
			// This reflects only the local connection state and never contacts the Gallery server.
			if( NetWatcher.IsInternetConnected() )
				return true;
			else
				return false;
		}


		//
		// IFileStore handler for target -> Backup progress feedback
		//
		public event Utility.RemoteEventArrivedHandler OnProcessingProgress;

		/// <summary>
		///  Deleting instances is not supported by this provider; does nothing.
		/// </summary>
		/// <param name="instance">The instance to delete.</param>
		public void
		DeleteInstance(FileInstance instance)
		{
		}

		/// <summary>
		/// These return empty arrays rather than null, so callers can loop over the result without
		/// a null check.
		/// </summary>
		public string[] EnumDirectories(string dirPath)
		{
			string[] allFiles = new string[ 0 ];
			return allFiles;
		}

		public bool StoreMetaData( string name, Stream data )
		{
			// false tells the caller nothing was stored.
			return false;
		}

		public void
		DeleteDirectory(string dirPath)
		{
		}

		public StoreFileInstance[] EnumInstances(string filePath)
		{
			StoreFileInstance[] instArr = new StoreFileInstance[ 0 ];
			return instArr;
		}

		public string[] EnumFiles(string dirPath)
		{
			string[] allFiles = new string[ 0 ];
			return allFiles;
		}

		/// <summary>
		/// The order matters: connectivity, then login, then album creation, and a login failure
		/// returns false before any album is made. The UserInterventionRequiredException for a
		/// failed album is caught by the catch below, so callers only ever see false. userToken is
		/// ignored.
		/// </summary>
		public bool Connect(string userToken)
		{
			try
			{
				//
				// Make sure we can connect
				//
				if ( !Galvilix.Interop.NetWatcher.IsInternetConnected() )
					return false;

				//
				// First login
				//
				mProt = new GalleryProtocol( mGalleryURL );

				if ( !mProt.doLogin( mUserName, mPassword ) )
					return false;

				// Create destination Album
                if (!mProt.doCreateAlbum("", mSafeAlbumName, mAlbumName, ""))
                    throw new UserInterventionRequiredException("Failed to create album: " +
                        mSafeAlbumName);

				return true;
			}
			catch (Exception e)
			{
				// Every failure, including a null URL or login trouble, is logged and turned into
				// false.
				DBG.ERROR( "Connect failed: " + e.ToString() );
				return false;
			}
		} // Connect

		public bool Connect()
		{
			// Without credentials there is no way to connect, so this overload always fails.
			return false;
		}

		/// <summary>
		/// Deleting instances is not supported by this provider.
		/// </summary>
		/// <param name="filePath">The name of the items whose oldest instance is being deleted. </param>
		/// <param name="minInstances">The minimum number of instances that should remain for the file. </param>
		/// <returns>Always null.</returns>
		public FileInstance DeleteOldestInstance(string filePath, int minInstances)
		{
			// Versions are never kept, so there is never an oldest instance to remove.
			return null;
		}

		public void
		CreateDirectory(string dirPath)
		{
		}


		/// <summary>
		/// Returns the amount of space in use by this service, in bytes.
		/// This method always returns 0.
		/// </summary>
		public ulong
		GetUsedSpace()
		{
			// Usage is not tracked, so this is always zero.
			return 0;
		}

		/// <summary>
		/// Retrieving items is not supported by this provider; does nothing.
		/// </summary>
		/// <param name="instance">The instance to get.</param>
		/// <param name="outputStream">The stream to write the item to.</param>
		public void
		GetInstance(FileInstance instance, Stream outputStream)
		{
		}

        /// <summary>
        /// The explicit interface form writes nothing and leaves destFile untouched.
        /// </summary>
        void 
        IFileStore2.GetInstance(FileInstance instance, string destFile)
        {
        }


        /// <summary>
        /// Meta data is not supported by this provider; always returns null.
        /// </summary>
        public Stream GetMetaData( string name )
        {
            return null;
        }

		public void
		MoveDirectory(string sourceDir, string destDir)
		{
		}

        public StoreFileInstance GetInstanceInfo(string path, string checksum)
        {
            return null;
        }

        /// <summary>
        /// Instance information is not supported by this provider.
        /// </summary>
        /// <param name="path">Path whose information is desired</param>
        /// <returns>Always null.</returns>
        public StoreFileInstance GetLatestInstanceInfo(string path)
        {
            return null;
        }


        #region IFileStore2 forms of the newer stores

        /// <summary>
        /// Logs in to the gallery; the job password does not apply to a web album.
        /// </summary>
        public bool Connect(string userToken, string password)
        {
            // The job password does not apply; login uses the user name and password given to the
            // constructor.
            return Connect(userToken);
        }

        public StoreFileInstance PutInstance(StoreFileInstance instance, string sourceFile, bool encrypted, bool previousBackupExists, bool fileExistsAtDest)
        {
            // previousBackupExists and fileExistsAtDest are unused. The same instance is returned
            // unchanged, since the album gives back no store-specific details.
            PutInstance((FileInstance)instance, sourceFile, encrypted);
            return instance;
        }

        void IFileStore2.StoreMetaData(string name, Stream data)
        {
            // The interface form has no result, so the false from StoreMetaData is dropped.
            StoreMetaData(name, data);
        }

        /// <summary>
        /// The album keeps no versions, no job files and no encryption: nothing to check or read back.
        /// </summary>
        public StoreFileInstance GetInstanceInfo(FileInstance fi) { return null; }
        /// <summary>
        /// These return fixed answers. Files are never reported as backed up, and Restore always
        /// yields GeneralError.
        /// </summary>
        public StoreFileInstance GetLatestInstanceInfo(FileInstance fi) { return null; }
        public bool IsFileBackedUp(FileInstance instance, string sourceFile) { return false; }
        public ResultCode Restore(string filePath, FileInstance fInstance, string restoreFilePath, ArrayList encryptionKeys) { return ResultCode.GeneralError; }
        public bool IsPasswordValid(string password) { return true; }
        public bool IsEncrypted() { return false; }
        public bool IsV1Job() { return false; }
        public bool IsV1JobEncrypted(string jobName) { return false; }
        public string GetEncryptionKey() { return string.Empty; }
        public string GetEncryptionKey(string password) { return string.Empty; }
        public bool ValidStoreDestination(string instanceID) { return true; }
        public void CheckDCMFolder(string instanceID) { }
        /// <summary>
        /// DateTime.MinValue is returned as the last backup time, since no backup time file is
        /// kept.
        /// </summary>
        public DateTime GetLastBackupTime() { return DateTime.MinValue; }
        public void PutLastBackupTimeFile() { }
        public string GetDefaultOLFile() { return string.Empty; }
        public void RemoveBackupDestination(string destPath) { }
        public bool StoreIdentifierFile(string jobId) { return false; }
        public bool GetManifestFromStore(string jobId) { return false; }
        public void PutManifest(string manifestPath) { }
        public string[] EnumAllFiles(string dirPath) { return new string[0]; }
        /// <summary>
        /// This combines the constants above: ulong.MaxValue available and zero used.
        /// </summary>
        public SpaceInfo GetSpaceInfo() { return new SpaceInfo(ProviderDestinationStatus.Valid, false, GetAvailableSpace(), GetUsedSpace(), 0); }

        #endregion

        #endregion // IFileStore Implementation

        #region IDisposable Members

        /// <summary>
        /// Dispose does nothing, and mProt is not released here.
        /// </summary>
        public void Dispose()
        {
        }

        #endregion
    }
}

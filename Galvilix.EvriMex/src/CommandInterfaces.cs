using System;
using System.IO;

using Galvilix.Utility;
using Galvilix.EvriMex.DataAccess;
using Galvilix.Interop;

namespace Galvilix.EvriMex
{
    #region IFileStore interface

    /// <summary>
    /// The definition of a filestore.  Used to interface with both the
    /// file archive and the client's local disc.
    /// </summary>
    [CLSCompliant(false)]
	public interface IFileStore : IDisposable
	{
        event RemoteEventArrivedHandler OnProcessingProgress;

		/// <summary>
		/// Stored content is keyed by checksum, while the path-based members below work on ordinary
		/// file and directory paths.
		/// </summary>
		bool Exists( string checksum );
		long GetFileSize( string checksum );
		void Delete( string checksum );

		// return false if checksum conflict
		bool StoreFile( string checksum, string path );
		bool StoreFile( FileInstance instance, string path );
		/// <summary>
		/// The source FileInfo comes alongside the stream, so an implementation can take file
		/// details from it as well as the data.
		/// </summary>
		bool StoreStream( string checksum, Stream stream, FileInfo sourceInfo );
		void RetrieveFile( string checksum, string path );
		Stream RetrieveStream( string checksum );

		ulong GetFreeSpace();
		ulong GetUsedSpace();

		// the following work for both physical directory as well as store-defined directories
		DirectoryInfo GetDirectory( string directoryName );
		FileInfo GetFile( string fileName );

		Galvilix.Interop.DriveInfo GetDriveInfo( string rootPath );
		bool DirectoryExists( string path );
		bool FileExists( string path );
		Stream GetFileStream( string path );
		string GetDirectoryForFile( string filePath );

		// create missing directory-levels as well
		void CreateDirectory( string path );

		void RenameFile( string oldPath, string newPath );
		void CopyFile( string from, string to );
		void DeleteFile( string path );
		void DeleteDirectory( string path );
	}

	#endregion // IFileStore interface

	#region IFileStoreFactory interface

    /// <summary>
    /// The factory used to create objects that conform to the IFileStore interface.
    /// </summary>
    [CLSCompliant(false)]
	public interface IFileStoreFactory
	{
		/// <summary>
		/// The uniqueID overload lets callers name the store, while both overloads pass a root and
		/// a path breakup count.
		/// </summary>
		IFileStore GetFileStore( string rootPath, int pathBreakupCount );
		IFileStore GetFileStore( string rootPath, string uniqueID, int pathBreakupCount );
	}

	#endregion // IFileStoreFactory interface
}

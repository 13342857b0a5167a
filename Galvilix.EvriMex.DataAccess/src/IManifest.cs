using System;
using System.Collections;

namespace Galvilix.EvriMex.DataAccess
{
	/// <summary>
	/// A plan's record of the files it has backed up: a tree of directories and files, each file
	/// with its versions (instances). Paths are full paths; "C:\Data\a.txt" lies under the
	/// directories "C:" and "Data".
	/// </summary>
	public interface IManifest
	{
		/// <summary>
		/// Records a version of the file fileInstance.Name in the directory dirPath, creating the
		/// directories and the file entry when missing and clearing a deleted mark.
		/// </summary>
		void AddFileInstance(string dirPath, FileInstance fileInstance);

		/// <summary>
		/// Marks the file deleted; its versions stay listed. An unknown path changes nothing.
		/// </summary>
		void RemoveFile(string filePath);

		/// <summary>
		/// Throws ArgumentException for a directory the manifest doesn't hold; null or "" is the
		/// top.
		/// </summary>
		string[] EnumDirectoriesForDirectory(string dirPath);
		string[] EnumFilesForDirectory(string dirPath);
		FSItem[] EnumFileItemsForDirectory(string dirPath);

		/// <summary>
		/// The file's versions, newest first, each named by the file name alone. Throws
		/// ArgumentException for a file the manifest doesn't hold.
		/// </summary>
		FileInstance[] EnumInstancesForFile(string filePath, bool includePurgeable);

		/// <summary>
		/// True when a file of this name (in any directory, letter case ignored) is held and not
		/// deleted; with a date, only when one of its versions was last written at that time.
		/// </summary>
		bool InstanceExists(string fileName);
		bool InstanceExists(string fileName, DateTime lastWriteTime);

		/// <summary>
		/// The newest last-write time (a UTC file time) of a held file of this name, or -1.
		/// </summary>
		long GetFileModifiedDate(string fileName);

		/// <summary>
		/// The update time stored for the file by UpdateFileMetadata, or 0.
		/// </summary>
		long GetLastMetadataUpdate(string filePath);
		void UpdateFileMetadata(string filePath, long metadataUpdateTime, string uploader);

		/// <summary>
		/// The number of held files that are not deleted.
		/// </summary>
		long GetFileCount();

		/// <summary>
		/// The number of held files that are not deleted, by lower-case extension (".jpg").
		/// </summary>
		Hashtable GetTotalFileTypesCount();

		void CloseDbConnection();
	}
}

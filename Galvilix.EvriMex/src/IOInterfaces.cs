using System;
using System.IO;

namespace Galvilix.EvriMex
{
	/// <summary>
	/// File operations the user-side process performs for the service (IOFile), reached over
	/// the "Utilties_Proxy" channel.
	/// </summary>
	public interface IFile : IDisposable
	{
		void CopyFile(string sourceFile, string destFile);
		bool CopyFile(string sourceFile, string destFile, bool overwrite, bool temp);
		FileStream CreateFile(string file, int bufferSize);
		bool DeleteFile(string file);
		bool DeleteFile(string file, bool moveToRecBin);
		bool ExistsFile(string file);
		bool MoveFile(string sourceFile, string destFile);
		FileInfo GetFileInfo(string file);
		void SetAttributes(string file, FileAttributes fileAttributes);
		FileAttributes GetAttributes(string file);
		void RenameFile(string sourcePath, string destPath);
	}

	/// <summary>
	/// Folder operations the user-side process performs for the service (IODirectory).
	/// </summary>
	public interface IDirectory : IDisposable
	{
		void CreateDirectory(string dirPath);
		void DeleteDirectory(string dirPath, bool recursive);
		bool ExistsDirectory(string pathToDir);
		string[] GetDirectories(string path);
		DirectoryInfo[] GetDirectories(DirectoryInfo dir);
		string GetDirectoryRoot(string path);
		FileInfo[] GetFiles(DirectoryInfo dir);
		string[] GetFiles(string path);
		string[] GetLogicalDrives();
		void MoveDirectory(string sourceDir, string destDir);
		DirectoryInfo GetDirectoryInfo(string path);
	}

	/// <summary>
	/// Path operations the user-side process performs for the service (IOPath).
	/// </summary>
	public interface IPath : IDisposable
	{
		string Combine(string path1, string path2);
		string GetDirectoryName(string filePath);
		string GetExtension(string path);
		string GetFileName(string filePath);
		string GetFileNameWithoutExtension(string path);
	}

	/// <summary>
	/// The objects IOProxyRegistrar serves at EvriMex_IOFileFactory, EvriMex_IODirectoryFactory
	/// and EvriMex_IOPathFactory; each hands out a new worker per call.
	/// </summary>
	public class IOFileFactory : MarshalByRefObject
	{
		public IFile GetFile() { return new IOFile(); }
		public override object InitializeLifetimeService() { return null; }
	}

	public class IODirectoryFactory : MarshalByRefObject
	{
		public IDirectory GetDirectory() { return new IODirectory(); }
		public override object InitializeLifetimeService() { return null; }
	}

	public class IOPathFactory : MarshalByRefObject
	{
		public IPath GetPath() { return new IOPath(); }
		public override object InitializeLifetimeService() { return null; }
	}
}

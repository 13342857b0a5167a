using System;
using System.Collections;
using System.IO;
using System.Windows.Forms;

using Galvilix.Utility;
using Galvilix.EvriMex.DataAccess;

namespace Galvilix.EvriMex
{
	
	/// <summary>
	/// A Implementation of IFileStore that saves files in the filesystem.  Files are identified
	/// by the SHA1 checksum of their contents
	/// </summary>
    [CLSCompliant(false)]
	public class FSFileStore : MarshalByRefObject, IFileStore, IDisposable
	{
		#region Private Member Variables
		/// <summary>
		/// Set by Dispose, including from the finalizer; every public member checks it first.
		/// </summary>
		private bool IsDisposed=false;

		/// <summary>
		/// Location of file store root
		/// </summary>
		protected string mRootPath = "";

		/// <summary>
		/// Location of file store properties
		/// </summary>
		protected string mPropsFile = "";

		/// <summary>
		/// Properties object for store
		/// </summary>
		protected Utility.GenericProperties mProps = null;

		/// <summary>
		/// Location of file according to hash
		/// </summary>
		protected string mFilesRoot = "";

		/// <summary>
		/// Location of incomming staging area
		/// </summary>
		protected string mTempArea = "";

		/// <summary>
		/// Identifier of this file store
		/// </summary>
		protected string mID = null;

		/// <summary>
		/// Number of path components a checksum is broken into
		/// </summary>
		protected int mPathBreakupCount = -1;
		#endregion
		
		/// <summary>
		/// A stored "version" that differs from this value makes Initialize rebuild the whole
		/// layout.
		/// </summary>
		public const string kCurrentFSStoreVersion = "3";

        #region Remote Events
        /// <summary>
        /// Listeners that throw a RemotingException are removed from this event the first time they
        /// fail.
        /// </summary>
        [CLSCompliant(false)]
        public event RemoteEventArrivedHandler OnProcessingProgress;
        #endregion

        /// <summary>
		/// Constructs a new FSFileStore, rooted as indicated, using indicated identifier,
		/// and the indicates path logical path breakup amount.
		/// </summary>
		/// <param name="rootPath"></param>
		private FSFileStore(string rootPath, string id, int pathBreakupCount)
			: base()
		{			
			// The files area and the staging area both sit under the root, so the final File.Move
			// stays on one volume.
			mRootPath = rootPath;
			mFilesRoot = Path.Combine(mRootPath,"files");
			mTempArea = Path.Combine(mRootPath,"temp");
			mPropsFile = Path.Combine(mRootPath,"FSFileStore.properties.xml");
            mID = id;
			mPathBreakupCount = pathBreakupCount;
			
			// Runs inside the constructor, so a failed upgrade leaves no registered instance.
			Initialize();
		}

        /// <summary>
        /// Destructor
        /// </summary>
        ~FSFileStore()
        {
            // Only marks the object disposed. The registry entry is cleared only by an explicit
            // Dispose, and while that entry exists the object stays reachable.
            Dispose(false);
        }

		/// <summary>
		/// Performs the initialization of the FSFileStore, opening or creating the properties & file areas for the file store
		/// as necessary
		/// </summary>
		protected void Initialize()
		{
			if (IsDisposed) throw new ObjectDisposedException("Object Disposed");

			// Create root if unexisting
			if (!Directory.Exists(mRootPath) && !File.Exists(mRootPath))
				Directory.CreateDirectory(mRootPath);

			// Create temporary area if unexisting
			if (!Directory.Exists(mTempArea) && !File.Exists(mTempArea))
				Directory.CreateDirectory(mTempArea);
			
			// Check if the filestore has been created
			if (File.Exists(mPropsFile) && Directory.Exists(mFilesRoot))
			{
				// Load properties
				mProps = new Utility.GenericProperties(mPropsFile);
				mProps.Load();
				
				// Check if the filestore has needs to be upgraded (pathBreakup changed)
				if (!mProps.GetProperty("version").Equals(kCurrentFSStoreVersion) || 
					!mProps.GetProperty("pathBreakup").Equals(mPathBreakupCount.ToString()))
				{
					// The new version and breakup are saved only after Upgrade returns, so an
					// upgrade that throws is retried on the next start.
					Upgrade(mFilesRoot);
					mProps.SetProperty("version",kCurrentFSStoreVersion);
					mProps.SetProperty("pathBreakup",mPathBreakupCount.ToString());
					mProps.Save();
				}
			}
			else
			{
				// Create files root because it doesn't exist
				Directory.CreateDirectory(mFilesRoot);

				mProps = new Utility.GenericProperties(mPropsFile);
				mProps.SetProperty("version",kCurrentFSStoreVersion);
				mProps.SetProperty("pathBreakup",mPathBreakupCount.ToString());
				mProps.Save();
				
			}
		}

		/// <summary>
		/// Upgrades the file store to the current fsfilestore version
		/// </summary>
		/// <param name="rootPath"></param>
		private void Upgrade(string rootPath)
		{
			DBG.INFO("Upgrading File Store: " + rootPath);
			
			// Create backup directory
			string backupDir = Path.Combine(rootPath,".old");
			Directory.CreateDirectory(backupDir);

			// Move all subdir to backup dir (except .old)
			DirectoryInfo rootDir = new DirectoryInfo(rootPath);
			// Only subdirectories are moved into ".old". Files lying directly in the files root
			// stay where they are.
			foreach (DirectoryInfo di in rootDir.GetDirectories())
			{
				if (!di.Name.Equals(".old"))
					di.MoveTo(Path.Combine(backupDir,di.Name));
			}			
			
			// Move each file from backupDir to actual place
			DirectoryInfo backupDirInfo = new DirectoryInfo(backupDir);			
			// Removes the ".old" tree once every file in it has been moved.
			UpgradeDir(backupDirInfo);
		}

		/// <summary>
		/// Updgrades a single directory
		/// </summary>
		/// <param name="dir"></param>
		private void UpgradeDir(DirectoryInfo dir)
		{
			// Children are handled first, so each subfolder is already deleted before its parent
			// is emptied.
			foreach (DirectoryInfo di in dir.GetDirectories())
			{
				UpgradeDir(di);
			}

			foreach (FileInfo oldFile in dir.GetFiles())
			{
				DBG.VERBOSE("Processing: " + oldFile.FullName);
				// The new location comes from the file's contents, not its old path, so any
				// earlier layout can be read.
				string chksum = FileChecksum.Calculate(oldFile.FullName);
				DBG.VERBOSE("Checksum was: " + chksum);
				string newPath = GetPathForFile(chksum);
				FileInfo newFile = new FileInfo(newPath);
				Directory.CreateDirectory(newFile.Directory.FullName);
				
				// Move file
				oldFile.MoveTo(newPath);
				
				DBG.VERBOSE("Moved To: " + newPath);
			}
			
			dir.Delete(true);
		}

		/// <summary>
		/// Writes all from a input stream to a file output stream.  Handles errors gracefully by truncating the destination
		/// file if there is an error in writing
		/// </summary>
		/// <param name="dstFile"></param>
		/// <param name="inputStream"></param>
		protected void WriteStreamToFile(FileInfo dstFile, Stream inputStream, FileInfo sourceInfo)
		{
			if (IsDisposed) throw new ObjectDisposedException("Object Disposed");
				
			const int BUFSIZE=64*1024;
			byte[] buf = new byte[BUFSIZE];
			long totalRead=0;
			int lastProgress = 0;
            long streamLength = inputStream.Length;

			FileStream outStream=null; // initialize written file stream
			DateTime startTime = DateTime.Now;
			try
			{
				outStream = dstFile.OpenWrite();
				// OpenWrite does not truncate, so clearing the length keeps old trailing bytes out
				// of the copy.
				outStream.SetLength(0);
				int read=0;
				do
				{
					read = inputStream.Read(buf,0,buf.Length);
					// An empty stream returns 0 on the first Read, so the loop ends before the
					// division by streamLength.
					if (read==0)
					{
						break;
					}
					totalRead += read;
					
					try
					{
						outStream.Write(buf,0,read);
						// Integer percent. For a 10,485,760-byte stream, one 65,536-byte chunk
						// gives 6,553,600 / 10,485,760 = 0, so progress first rises at about 1%.
						int progress = (int)((totalRead*100)/streamLength);
						if (progress > lastProgress)
						{
							// Check if we should notify that progress has been made
							TimeSpan runTime = DateTime.Now - startTime;
							// A copy that jumps straight from 0% to 100% is not reported. Nothing
							// is sent in the first second after the start. lastProgress changes
							// only when a report is sent, so a suppressed step is retried on the
							// next chunk.
							if ((lastProgress != 0 || progress != 100)
								&& runTime > TimeSpan.FromSeconds(1))
							{
								DoNotifyProgress(sourceInfo.FullName,progress);
								lastProgress = progress;
							}
						}
					}
					catch (System.IO.IOException)
					{
						// Leaves an empty file rather than a partial copy when a write fails.
						outStream.SetLength(0);
						throw;
					}
				} while(read > 0);
			}
			catch (Exception e)
			{
				DBG.ERROR("WriteStreamToFile() Exception: " + e.ToString());
				throw;
			}
			finally
			{
				// Cleanup output stream
				if (outStream != null) outStream.Close();
			}
		}

		/// <summary>
		/// Copies a predetermined file onto an output stream
		/// </summary>
		/// <param name="dstFile"></param>
		/// <param name="outputStream"></param>
		protected void ReadStreamForFile(FileInfo srcFile, Stream outputStream)
		{			
			if (IsDisposed) throw new ObjectDisposedException("Object Disposed");
				
			const int BUFSIZE=2*1024;
			byte[] buf = new byte[BUFSIZE];
			long totalRead=0;

			// initialize written file stream
			FileStream inStream = srcFile.OpenRead();

				int read=0;
				do
				{
					read = inStream.Read(buf,0,buf.Length);
					if (read==0)
					{
						break;
					}
					totalRead += read;
					
					outputStream.Write(buf,0,read);
				} while(read > 0);

				// Cleanup input stream
				if (inStream != null) inStream.Close();
		}

		/// <summary>
		/// Notifies any clients about copy progress
		/// </summary>
		/// <param name="file"></param>
		/// <param name="progress"></param>
		private void DoNotifyProgress(string file, int progress)
		{				
			// Cycle through all currently attached listeners
			if(OnProcessingProgress != null)
			{								
                // Each listener is called on its own, so one failing client does not stop the
                // rest. The invocation list is a snapshot, which lets the loop unsubscribe while
                // iterating.
                foreach(RemoteEventArrivedHandler d in OnProcessingProgress.GetInvocationList())
				{
					RemoteEventArrivedHandler dClient = null;
					try
					{
                        dClient = (RemoteEventArrivedHandler)d;
						dClient(new ProcessingProgressEventArgs(file,progress));
					}
					catch(System.Runtime.Remoting.RemotingException exc)
					{
                        DBG.ERROR(exc.ToString());
						OnProcessingProgress -= d;
					}
                    catch (Exception exc)
                    {
                        DBG.ERROR(exc.ToString());
                    }
				}
			}
		}
		#region IFileStore Methods

		/// <summary>
		/// Returns true if the file store contains a file with the given hash.  False
		/// if the file does not exist.
		/// </summary>
		/// <param name="chksum"></param>
		/// <returns></returns>
		public bool Exists(string checksum)
		{
			if (IsDisposed) throw new ObjectDisposedException("Object Disposed");

			string filePath = GetPathForFile(checksum);
			return File.Exists(filePath);

		}

		/// <summary>
		/// Returns the size, in bytes of the contents for the given file checksum, or zero
		/// if the file does not exist.  
		/// </summary>
		/// <param name="checksum"></param>
		/// <returns></returns>
		public long GetFileSize(string checksum)
		{
			if (IsDisposed) throw new ObjectDisposedException("Object Disposed");
                
			string filePath = GetPathForFile(checksum);
			if (File.Exists(filePath))
			{
				FileInfo info = new FileInfo(filePath);
				return info.Length;
			}
			else
				return 0;
		}

		/// <summary>
		/// Deletes the stored contents for the given checksum.
		/// </summary>
		/// <param name="checksum"></param>
		public void Delete(string checksum)
		{
			if (IsDisposed) throw new ObjectDisposedException("Object Disposed");
            
			string filePath = GetPathForFile(checksum);
			if (!File.Exists(filePath))
				return;

			FileInfo info = new FileInfo(filePath);
			info.Delete();
			
			// Only delete the the end directory, for performance
			if (info.Directory.GetFiles().Length == 0)
			 	info.Directory.Delete();
		}

		/// <summary>
		/// Stores a file in the file store.  If file with same checksum already exists, then
		/// file is not re-stored. Returns true on success
		/// </summary>
		/// <param name="i"></param>
		/// <param name="path"></param>
		/// <returns></returns>
		public bool StoreFile(string checksum, string path)
		{
			if (IsDisposed) throw new ObjectDisposedException("Object Disposed");

			// Stream file into the filestore
			using (FileStream inStream = File.OpenRead(path))
			{
				bool val = StoreStream(checksum, inStream, new FileInfo(path) );
				// Cleanup
				inStream.Close();
			
				return val;
			}
		}

		public bool StoreFile(FileInstance instance, string path)
		{
			if (IsDisposed) throw new ObjectDisposedException("Object Disposed");

			// Stream file into the filestore
			using (FileStream inStream = File.OpenRead(path))
			{
				bool val = StoreStream(instance.Checksum, inStream, new FileInfo(instance.Name) );
				// Cleanup
				inStream.Close();
			
				return val;
			}
		}

		/// <summary>
		/// Stores the contents of a stream into the file store, returns true for success
		/// </summary>
		/// <param name="i"></param>
		/// <param name="stream"></param>
		/// <returns></returns>
		public bool StoreStream(string checksum, Stream stream, FileInfo sourceFile)
		{
			if (IsDisposed) throw new ObjectDisposedException("Object Disposed");
            
			// First, check if there is enough space to store the file
			ulong usedSpace = GetFreeSpace();
			// GetFreeSpace returns 0 when the drive query fails, so every store is refused in that
			// case.
			if (usedSpace < (ulong)sourceFile.Length)
				throw new FileStoreException("Destination out of space.  Could not store file.");
			
			// Remember filepath and temp path for error recovery
			string filePath = null;
			string tempPath = null;

			try
			{
				// Content is identified by checksum, so a duplicate is reported as stored without
				// reading the stream.
				if (Exists(checksum))
				{
					return true;
				}
				
				// Stream into a temp directory rather than the file store,
				// so big files don't lock up tape backups

				// Create temporary file
				string tempCandidate = Path.Combine(mTempArea,FileChecksum.ChecksumToFileName(checksum));
				// Rejects checksums whose file name resolves outside the staging area, such as
				// ones with ".." segments.
				if (!IsPathUnderFolder(tempCandidate, mTempArea))
					throw new ArgumentException("Invalid checksum: " + checksum, "checksum");
				tempPath = tempCandidate;

				// Ensure temporary file doesn't exist
				if (File.Exists(tempPath))
					File.Delete(tempPath);

				// Stream into a temporary file
				FileInfo tempFile = new FileInfo(tempPath); 
				WriteStreamToFile(tempFile,stream,sourceFile);
				
				// Ensure PATH to final file exists
				string finalPath = GetPathForFile(checksum);
				EnsurePathToFile(finalPath);
					
				// Move to final file location
				File.Move(tempPath,finalPath);
				filePath = finalPath;
				
			}
			catch (Exception e)
			{
				DBG.ERROR("StoreStream() Exception: " + e.ToString());
				// Remove anything we may have written
				if (filePath != null)
				{
					try
					{
						File.Delete(filePath);
					}
					catch (Exception) {}
				}
                
				if (tempPath != null)
				{
					try
					{
						File.Delete(tempPath);
					}
					catch (Exception) {}
				}

				// Rethrows the original exception after cleanup so callers see the real cause.
				throw;	
			}

			return true;
		}

		/// <summary>
		/// Retrieve a file from the file store
		/// </summary>
		/// <param name="i"></param>
		/// <param name="path"></param>
		public void RetrieveFile(string checksum, string path)
		{	
			if (IsDisposed) throw new ObjectDisposedException("Object Disposed");

			// Make sure path exists
			FileInfo dstFile = new FileInfo(path);
			Directory.CreateDirectory(dstFile.Directory.FullName);
            
			if (!Exists(checksum))
			{
				DBG.ERROR("File: " + checksum + " does not exist.");
				throw new FileNotFoundException("RetrieveFile(): No file for checksum " + checksum);
			}
			string filePath = GetPathForFile(checksum);

			FileStream outStream = File.Create(path);
			try
			{
				ReadStreamForFile(new FileInfo(filePath),outStream);
			}
			finally
			{
				outStream.Close();
			}
		}

		/// <summary>
		/// Returns a stream containing the file contents for the given checksum
		/// </summary>
		/// <param name="i"></param>
		/// <returns></returns>
		public Stream RetrieveStream(string checksum)
		{
			if (IsDisposed) throw new ObjectDisposedException("Object Disposed");
            
			if (!Exists(checksum))
			{
				DBG.ERROR("File: " + checksum + " does not exist.");
				throw new FileNotFoundException("RetrieveStream(): No file for checksum " + checksum);
			}

			string filePath = GetPathForFile(checksum);
			// The caller owns the returned stream and must close it.
			return File.OpenRead(filePath);
		}

		/// <summary>
		/// Returns the amount of free space available for files upon the disk
		/// containing the file store
		/// </summary>
		/// <returns></returns>
		public ulong GetFreeSpace()
		{
			if (IsDisposed) throw new ObjectDisposedException("Object Disposed");

			// Reported as 0 if the drive cannot be queried.
			ulong bytesFree = ulong.MaxValue;
			 
			try
			{
                Galvilix.Interop.DriveInfo driveInfo = new Galvilix.Interop.DriveInfo(Path.GetPathRoot(mRootPath));
				bytesFree = driveInfo.FreeSpace;
			}
			catch (Exception e)
			{
				DBG.ERROR("GetFreeSpace() Exception: " + e.ToString());
				bytesFree = 0;
			}
			return bytesFree;

		}

		/// <summary>
		/// Gets the used bytes on the disk containing the file store
		/// </summary>
		/// <returns></returns>
		public ulong GetUsedSpace()
		{
			if (IsDisposed) throw new ObjectDisposedException("Object Disposed");

			ulong bytesUsed = ulong.MaxValue;
			 
			try
			{
                Galvilix.Interop.DriveInfo driveInfo = new Galvilix.Interop.DriveInfo(Path.GetPathRoot(mRootPath));
							 
				bytesUsed = driveInfo.Capacity - driveInfo.FreeSpace;
			}
			catch (Exception e)
			{
				DBG.ERROR("GetUsedSpace() Exception: " + e.ToString());
				// Reports the disk as full when it cannot be queried.
				bytesUsed = ulong.MaxValue;
			}
			return bytesUsed;
		}

		/// <summary>
		/// Returns the path within the FileStore for a given file checksum.
		/// </summary>
		/// <param name="chksum"></param>
		/// <returns></returns>
		public string GetPathForFile(string checksum)
		{
			if (IsDisposed) throw new ObjectDisposedException("Object Disposed");

			string path = FileChecksum.ToPathString(checksum,mPathBreakupCount);
			string filePath = Path.Combine(mFilesRoot,path);
			// Rejects checksums whose mapped path leaves the files root.
			if (!IsPathUnderFolder(filePath, mFilesRoot))
				throw new ArgumentException("Invalid checksum: " + checksum, "checksum");
			
			return filePath;
		}

		/// <summary>
		/// Returns true if the given path lies strictly inside the given folder
		/// </summary>
		/// <param name="path"></param>
		/// <param name="folder"></param>
		/// <returns></returns>
		private static bool IsPathUnderFolder(string path, string folder)
		{
			string fullPath = Path.GetFullPath(path);
			// The appended separator keeps a sibling such as "files2" from matching "files". The
			// folder itself does not match, so only paths strictly inside pass.
			string fullFolder = Path.GetFullPath(folder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
			// Case is ignored, as Windows paths are case-insensitive.
			return fullPath.StartsWith(fullFolder, StringComparison.OrdinalIgnoreCase);
		}
		
		/// <summary>
		/// Ensures a directory path to a file path exists
		/// </summary>
		/// <remarks>
		/// NOTE: Do NOT use FileInfo.Directory.Create() to make the directory,
		/// because this is a stripped down version of .NET that doesn't support
		/// that.
		/// </remarks>
		/// <param name="filePath"></param>
		protected void EnsurePathToFile(string filePath)
		{
			if (IsDisposed) throw new ObjectDisposedException("Object Disposed");

			FileInfo info = new FileInfo(filePath);
			Directory.CreateDirectory(info.Directory.FullName);
		}
		
		/// <summary>
		/// Returns a list of checksums for all files in the files directory of the file store
		/// </summary>
		/// <returns></returns>
		public ArrayList GetChecksums()
		{
			if (IsDisposed) throw new ObjectDisposedException("Object Disposed");

			ArrayList list = new ArrayList();
			GetChecksumsForDir(new DirectoryInfo(mFilesRoot),list);
			
			return list;
		}

		/// <summary>
		/// Adds all of the checksums in the file system to a list
		/// </summary>
		/// <param name="dir"></param>
		/// <param name="list"></param>
		private void GetChecksumsForDir(DirectoryInfo dir, ArrayList list)
		{
			// Depth-first, with subfolder contents listed before the files of the current folder.
			// The staging area lies outside the files root and is never listed.
			foreach (DirectoryInfo di in dir.GetDirectories())
			{
				GetChecksumsForDir(di,list);
			}

			foreach (FileInfo unknownFile in dir.GetFiles())
			{
				string chksum = FileChecksum.FromPathString(unknownFile.FullName,mFilesRoot);
				list.Add(chksum);
			}			
		}		

		/// <summary>
		/// Verifies that a files contents matches its checksum, and returns true if
		/// true the file exists, is readable, and its contents match its checksum
		/// </summary>
		/// <param name="checksum"></param>
		/// <returns></returns>
		public bool VerifyFileChecksum(string checksum)
		{
			if (IsDisposed) throw new ObjectDisposedException("Object Disposed");

			string path = GetPathForFile(checksum);
			string calcSum = FileChecksum.Calculate(path);
			// Exact, case-sensitive comparison, so the checksum must use the same letter case that
			// Calculate produces.
			return calcSum.Equals(checksum);
		}
		#endregion

		#region IFileSystem Methods
		public FileInfo RetrieveFileInfo(string checksum)
		{
			if (IsDisposed) throw new ObjectDisposedException("Object Disposed");
            
			if (!Exists(checksum))
			{
				DBG.ERROR("File: " + checksum + " does not exist.");
				throw new FileNotFoundException("RetreiveFileInfo(): No file for checksum " + checksum);
			}
			string filePath = GetPathForFile(checksum);
			FileInfo info = new FileInfo(filePath);
			return info;
		}

		public DirectoryInfo GetDirectory(string directoryName)
		{
			if (IsDisposed) throw new ObjectDisposedException("Object Disposed");

			return new DirectoryInfo(directoryName);
		}

		public FileInfo GetFile(string fileName)
		{
			if (IsDisposed) throw new ObjectDisposedException("Object Disposed");

			return new FileInfo(fileName);
		}

        public Galvilix.Interop.DriveInfo GetDriveInfo(string rootPath)
		{
			if (IsDisposed) throw new ObjectDisposedException("Object Disposed");

            return new Galvilix.Interop.DriveInfo(rootPath);
		}

		public bool DirectoryExists(string path)
		{
			if (IsDisposed) throw new ObjectDisposedException("Object Disposed");
            return Directory.Exists(path);
		}

		public bool FileExists(string path)
		{
			if (IsDisposed) throw new ObjectDisposedException("Object Disposed");

			return File.Exists(path);
		}

		public Stream GetFileStream(string path)
		{
			if (IsDisposed) throw new ObjectDisposedException("Object Disposed");

			return File.OpenRead(path);
		}

		public string GetDirectoryForFile(string filePath)
		{
			if (IsDisposed) throw new ObjectDisposedException("Object Disposed");

			return Path.GetDirectoryName(filePath);

		}

		public void CreateDirectory(string path)
		{
			if (IsDisposed) throw new ObjectDisposedException("Object Disposed");

			Directory.CreateDirectory(path);
		}

		public void RenameFile(string oldPath, string newPath)
		{
			if (IsDisposed) throw new ObjectDisposedException("Object Disposed");

			File.Move(oldPath,newPath);
		}

		public void CopyFile(string from, string to)
		{
			if (IsDisposed) throw new ObjectDisposedException("Object Disposed");

			FileUtilities.CopyFileByStream(from,to,true);
		}

		public void DeleteFile(string path)
		{
			if (IsDisposed) throw new ObjectDisposedException("Object Disposed");

			File.Delete(path);
		}
		public void DeleteDirectory(string path)
		{
			if (IsDisposed) throw new ObjectDisposedException("Object Disposed");
			
			Directory.Delete(path,true);
		}

		#endregion

		#region IDisposable Members
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing)
		{
			if(!IsDisposed)
			{
				if(disposing)
				{
					ReleaseFSFileStore(mRootPath, mID);
				}
			}
			// Set even when already disposed or called from the finalizer, so a second Dispose
			// does nothing.
			IsDisposed=true;
		}
		#endregion

		#region Misc Overrides
		public override object InitializeLifetimeService()
		{
			if (IsDisposed) throw new ObjectDisposedException("Object Disposed");

			// A null lease keeps the remoted object alive for the life of the process instead of
			// expiring.
			return null;
		}
		#region FileStore Factory
		protected static Hashtable mFSFileStores = null;
		public static IFileStore GetFSFileStore(string rootPath, int pathBreakupCount)
		{
			return GetFSFileStore(rootPath,"singleton",pathBreakupCount);
		}

		public static IFileStore GetFSFileStore(string rootPath, string uniqueID, int pathBreakupCount)
		{
			// Instances are keyed by id and root. Once an instance exists, a later
			// pathBreakupCount for the same key is ignored. A missing key reads as null.
			FSFileStore fstore = (FSFileStore)mFSFileStores[uniqueID+":"+rootPath];
			if (fstore == null)
			{
				fstore = new FSFileStore(rootPath, uniqueID, pathBreakupCount);
				mFSFileStores[uniqueID+":"+rootPath] = fstore;
			}
			return fstore;
		}

		private static void ReleaseFSFileStore(string rootPath, string uniqueID)
		{
			// Set to null rather than removed; the next GetFSFileStore for this key sees null and
			// builds a new instance.
			mFSFileStores[uniqueID+":"+rootPath] = null;
		}

		static FSFileStore()
		{
			mFSFileStores = null;
			mFSFileStores = new Hashtable();
		}
		#endregion
		#endregion
	}
}

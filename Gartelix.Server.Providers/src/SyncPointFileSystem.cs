/*
 * Keeps two directory trees in step, where either side may be a local or an FTP drive. It walks
 * the trees and hands each difference to the sync-action delegate as a CompareResult plus a
 * relative path. Each operation picks a drive type per path by testing whether the path contains
 * the rule's LeftDir: it takes LeftDriveType if so and RightDriveType otherwise. All storage
 * access goes through the owner's FileStore. Sync does a full compare (common files first, then
 * folders missing on either side). FastSync compares both sides against a saved snapshot and
 * resolves conflicts by the rule's policy, while SyncSingleItem reacts to one change message.
 * CopyTo, Move, Delete and the nested RecursiveCopy carry out single actions and report through
 * the start, progress and completion delegates.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using System.Configuration;

using Galvilix.EvriMex;
using Galvilix.Utility;
using Galvilix.EvriMex.Utility;
using Galvilix.EvriMex.MessageQueue;
using Galvilix.EvriMex.Providers;

namespace Gartelix.Server.Providers
{
	/// <summary>
	/// One side of a sync pair, addressed by its root path; the owning SyncPair supplies both the
	/// rule and the file store, so several sync points share the same store object.
	/// </summary>
	public class SyncPointFileSystem : DefaultSyncPointImpl, ISyncPoint
	{
		/// <summary>
		/// Absolute root of this side; every relative path handed in is combined with it, and
		/// GetRelPath/ExtractRelPath strip it back off.
		/// </summary>
		private string root;
		/// <summary>
		/// Copy of the root used only by IsIncluded's prefix test; UpdateRootDir keeps it equal to
		/// root.
		/// </summary>
		private string rootDirInfo;
		/// <summary>
		/// Owning pair; SyncRule, FileStore and the instance id used for the SnapshotDbIsOK setting
		/// are all read through it.
		/// </summary>
		private SyncPair owner;

		/// <summary>
		/// Read live from the owner on every access, so a rule swapped on the pair is seen at once.
		/// </summary>
		public SyncRule SyncRule
		{
			get { return (owner.SyncRule);}
		}

		
		/// <summary>
		/// The four delegates are stored in fields not declared in this class; they must be set
		/// before any copy, delete or sync method runs, as those call them without null checks.
		/// </summary>
		public SyncPointFileSystem(string root, SyncPair.StartDelegate startDelegate, SyncPair.ProgressDelegate progressDelegate, SyncPair.CompletionDelegate completionDelegate, SyncActionDelegate syncActionDelegate, SyncPair syncPair)
		{
			this.root = root;
			this.rootDirInfo = root;
			this.startDelegate = startDelegate;
			this.progressDelegate = progressDelegate;
			this.completionDelegate = completionDelegate;
			this.syncActionDelegate = syncActionDelegate;
			this.owner = syncPair;
		}

		/// <summary>
		/// Setting this replaces the store on the owning pair, so the other sync point of the pair
		/// sees the change too; Sync sets it to null after a connection failure.
		/// </summary>
		public IFileStoreSync FileStore
		{
			get {return owner.FileStore;}
			set {owner.FileStore = value;}
		}

		
		public string Root
		{
			get {return (root);}
		}

		/// <summary>
		/// Creates root + relPath with an unknown drive type; any exception is logged and
		/// swallowed, so callers get no signal of failure.
		/// </summary>
		public void NewDirectory(string relPath)
		{	
			string fullPath = FileStore.Combine(root, relPath);
			try
			{
				FileStore.CreateDirectory(fullPath, MDriveType.MD_UNKNOWNDRIVE);
			}
			catch (Exception e)
			{
				DBG.ERROR(string.Format("### createdir exception {0} : {1}", e.Message.ToString(), fullPath));
			}
		}

		/// <summary>
		/// Builds a fresh snapshot entry for comparison with a stored one; InspectFiles calls it
		/// with this side's root and a relative file name.
		/// </summary>
		public SyncSnapshotEntry NewSyncSnapshotEntry(string rootPath, string relPath)
		{
			string fullPath = FileStore.Combine(rootPath, relPath);
			
			long fileSize = 0;

			MDriveType driveType = MDriveType.MD_UNKNOWNDRIVE;
			// Substring test, so a path on the right side that happens to contain the LeftDir text
			// would be treated as left.
			if(fullPath.Contains(SyncRule.LeftDir))
			{
				driveType = SyncRule.LeftDriveType;
			}
			else
			{
				driveType = SyncRule.RightDriveType;
			}

			// FTP files have no FileInfo, so time and length come from dedicated FTP queries; the
			// FTP time is converted to local time to match the LastWriteTime used for local files.
			if(driveType == MDriveType.MD_FTPDRIVE)
			{
				DateTime fileTime = FileStore.GetFTPFileDateTime(fullPath);
				fileSize = FileStore.GetFTPFileLength(fullPath);

				return (new SyncSnapshotEntry(fullPath, relPath, fileTime.ToLocalTime(), fileSize, ""));
			}

			FileInfo fileInfo = FileStore.GetFileInfo(fullPath);

			// A file that does not exist keeps size 0 but still gets an entry carrying FileInfo's
			// LastWriteTime.
			if(FileStore.ExistsFile(fileInfo.FullName, driveType))
			{
				fileSize = fileInfo.Length;
			} 

				return (new SyncSnapshotEntry(fullPath, relPath, fileInfo.LastWriteTime, fileSize, ""));
		}

		/// <summary>
		/// Renames within this sync point: both relative paths are resolved under this root, and
		/// each gets its own drive type so a move can span drive kinds.
		/// </summary>
		public bool Move(string sourceRelPath, string destRelPath)
		{
			bool result = false;
			string sourcePath = FileStore.Combine(root, sourceRelPath);
			string destPath = FileStore.Combine(root, destRelPath);

			MDriveType srcDriveType = MDriveType.MD_UNKNOWNDRIVE;
			MDriveType destDriveType = MDriveType.MD_UNKNOWNDRIVE;

			if(sourcePath.Contains(SyncRule.LeftDir))
			{
				srcDriveType = SyncRule.LeftDriveType;
			}
			else
			{
				srcDriveType = SyncRule.RightDriveType;
			}

			if(destPath.Contains(SyncRule.LeftDir))
			{
				destDriveType = SyncRule.LeftDriveType;
			}
			else
			{
				destDriveType = SyncRule.RightDriveType;
			}

			try
			{
				// FTP sources cannot report attributes, so file versus directory is decided from
				// the name by IsDirectory.
				if(srcDriveType == MDriveType.MD_FTPDRIVE)
				{
					// Name rule: a last path segment with a dot counts as a file, so an FTP
					// directory named "v1.2" is treated as a file here.
					bool isDirectory = IsDirectory(sourcePath);

					if(isDirectory)
					{
						if(FileStore.ExistsDirectory(sourcePath, srcDriveType))
						{
							try
							{
								FileStore.MoveDirectory(sourcePath, destPath, srcDriveType, destDriveType);
								result = true;
							}
							catch (Exception ex)
							{
								// Inner catch handles only the directory move; a failure elsewhere
								// reaches the outer catch, which logs the same message.
								DBG.ERROR(String.Format("### move exception {0} source:{1} dest:{2}", ex.Message.ToString(), sourcePath, destPath));						
								result = false;
							}
						}
						else
						{
							DBG.VERBOSE(String.Format("Directory doesn't exist for moving: {0}", sourcePath));
						}
					}
					else
					{
						if(FileStore.ExistsFile(sourcePath, srcDriveType))
						{
							// Destination is recomputed with the same Combine call, so it equals
							// destPath.
							result = FileStore.MoveFile(sourcePath, FileStore.Combine(root, destRelPath), srcDriveType, destDriveType);
						}
						else
						{
							DBG.VERBOSE(String.Format("File doesn't exist for moving: {0}", sourcePath));
						}
					}
				}
				else
				{
					// For local paths the FileInfo attributes decide the branch; the directory
					// branch is taken only when the attributes equal Directory alone, with no
					// other flag set.
					FileInfo fi = FileStore.GetFileInfo(sourcePath);

					if (fi.Attributes == FileAttributes.Directory)
					{
						if(FileStore.ExistsDirectory(sourcePath, srcDriveType))
						{
							DirectoryInfo dirInfo = FileStore.GetDirectoryInfo(sourcePath);
							// Read-only sources are skipped with a verbose log and no exception.
							if((dirInfo.Attributes & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
							{
								DBG.VERBOSE(String.Format("### {0} is readonly", sourcePath));
							}
							else
							{
								FileStore.MoveDirectory(sourcePath, destPath, srcDriveType, destDriveType);
							}
						}
					}
					else
					{
						if(FileStore.ExistsFile(sourcePath, srcDriveType))
						{
							if((fi.Attributes & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
							{
								DBG.VERBOSE(String.Format("### {0} is readonly", sourcePath));
							}
							else
							{
								result = FileStore.MoveFile(sourcePath, FileStore.Combine(root, destRelPath), srcDriveType, destDriveType);
							}
						}
						else
						{
							DBG.VERBOSE(String.Format("File doesn't exist for moving: {0}", sourcePath));
						}
					}
				}
			}
			catch (Exception ex)
			{
				DBG.ERROR(String.Format("### move exception {0} source:{1} dest:{2}", ex.Message.ToString(), sourcePath, destPath));
				result = false;
			}
			return (result);
		}

		/// <summary>
		/// Reads a boolean from the application config; a missing key yields defaultValue, and a
		/// value that Convert.ToBoolean cannot parse throws FormatException to the caller.
		/// </summary>
		private bool GetAppSettings(string key, bool defaultValue)
		{
			if(ConfigurationSettings.AppSettings[key] == null)
			{
				return defaultValue;
			}

			return Convert.ToBoolean(ConfigurationSettings.AppSettings[key]);
		}

		/// <summary>
		/// Deletes root + relPath. Start and completion delegates fire only around actual file
		/// deletions. A local path that is not found is reported as FAILURE_SYNCRULEVIOLATION, yet
		/// the method returns true, so the caller treats it as handled.
		/// </summary>
		public bool Delete(string relPath)
		{
			bool result = false;

			DBG.VERBOSE(String.Format("DELETING {0}", FileStore.Combine(root, relPath)));
			string deletePath = FileStore.Combine(root, relPath);

			MDriveType driveType = MDriveType.MD_UNKNOWNDRIVE;
			if(deletePath.Contains(SyncRule.LeftDir))
			{
				driveType = SyncRule.LeftDriveType;
			}
			else
			{
				driveType = SyncRule.RightDriveType;
			}

			try
			{
				// On FTP, file or directory is decided from the name alone, and directories are
				// removed recursively.
				if(driveType == MDriveType.MD_FTPDRIVE)
				{
					bool isDirectory = IsDirectory(deletePath);

					if (isDirectory)
					{
						if(owner.FileStore.ExistsDirectory(deletePath, driveType))
						{
							owner.FileStore.DeleteDirectory(deletePath, true, driveType);
						}
					}
					else
					{
						if(owner.FileStore.ExistsFile(deletePath, driveType))
						{
							startDelegate(sourceFilePath : deletePath);
							
							// Read on each delete, so a change to DeleteToRecycleBin in the config
							// applies to the next delete without a restart.
							bool moveToRecycleBin = GetAppSettings("DeleteToRecycleBin", false);
							result = FileStore.DeleteFile(deletePath, moveToRecycleBin, driveType);
							completionDelegate(destFilePath : deletePath, result : ResultCode.SUCCESS);
						}
					}
				}
				else
				{
					// The attribute value -1 is the "not found" marker tested just below.
					FileInfo fi = FileStore.GetFileInfo(deletePath);

					if (fi.Attributes != (FileAttributes)(-1)) // then this file can be deleted, else file doesn't exist
					{
						// Bitwise test here, unlike Move, so a directory that also carries other
						// attribute flags is still recognised.
						if ((fi.Attributes & FileAttributes.Directory) == FileAttributes.Directory)
						{	// is a directory
							if (owner.FileStore.ExistsDirectory(deletePath, driveType))
							{
								if((owner.FileStore.GetAttributes(deletePath) & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
								{
									DBG.ERROR(String.Format("### {0} is readonly", deletePath));
								}
								else
								{
									owner.FileStore.DeleteDirectory(deletePath, true, driveType);
								}
							}
						}
						else if (owner.FileStore.ExistsFile(deletePath, driveType))
						{
							// Attributes are re-read from the store rather than from fi, and
							// read-only files are logged as errors and left in place.
							if((owner.FileStore.GetAttributes(deletePath) & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
							{
								DBG.ERROR(String.Format("### {0} is readonly", deletePath));
							}
							else
							{
								startDelegate(sourceFilePath : deletePath);
							
								bool moveToRecycleBin = GetAppSettings("DeleteToRecycleBin", false);
								result = FileStore.DeleteFile(deletePath, moveToRecycleBin, driveType);
							
								completionDelegate(destFilePath : deletePath, result : ResultCode.SUCCESS);
							}
						}
						else
						{
							DBG.VERBOSE(String.Format("File doesn't exist for deletion: {0}", deletePath));
							// The completion delegate still fires for a missing file so listeners
							// see every requested delete close.
							completionDelegate(destFilePath : deletePath, result : ResultCode.FAILURE_SYNCRULEVIOLATION);
							result = true;
						}
					}
					else
					{
						DBG.VERBOSE(String.Format("File doesn't exist for deletion: {0}", deletePath));
						completionDelegate(destFilePath : deletePath, result : ResultCode.FAILURE_SYNCRULEVIOLATION);
						result = true;
					}
				}
			}
			catch (Exception ex)
			{
				DBG.ERROR(String.Format("### delete exception {0} : {1}", ex.Message.ToString(), deletePath));
			}


			return (result);
		}

		/// <summary>
		/// Copies one file from this root to the same relative path under the destination sync
		/// point. It returns false when the source is missing or the copy fails, and rethrows
		/// offline and generic store errors after logging them.
		/// </summary>
		public bool CopyTo(string relPath, ISyncPoint destinationSP)
		{
		
			bool result = true;
			string sourcePath = FileStore.Combine(root, relPath);
			string destPath = FileStore.Combine(destinationSP.Root, relPath);

			MDriveType srcDriveType = MDriveType.MD_UNKNOWNDRIVE;
			MDriveType destDriveType = MDriveType.MD_UNKNOWNDRIVE;

			try
			{
				if(sourcePath.Contains(SyncRule.LeftDir))
				{
					srcDriveType = SyncRule.LeftDriveType;
				}
				else
				{
					srcDriveType = SyncRule.RightDriveType;
				}

				if(destPath.Contains(SyncRule.LeftDir))
				{
					destDriveType = SyncRule.LeftDriveType;
				}
				else
				{
					destDriveType = SyncRule.RightDriveType;
				}

				// A missing source returns false without calling any delegate.
				if (!FileStore.ExistsFile(sourcePath, srcDriveType))
				{
					DBG.VERBOSE(String.Format("File doesn't exist {0}", sourcePath));
					result = false;
				}
				else
				{
					DBG.VERBOSE(String.Format("COPYING {0} to {1}", sourcePath, destPath));

					// The start notification carries the destination path, matching the
					// destination path passed to the completion delegate.
					startDelegate(sourceFilePath : destPath);

					string destinationDir = FileStore.GetDirectoryName(destPath);
					if( !FileStore.ExistsDirectory(destinationDir, destDriveType))
					{
						try
						{
							FileStore.CreateDirectory(destinationDir, destDriveType);

							// Attribute copying applies only when neither side is FTP; the new
							// folder takes the source file's attributes, and any failure here is
							// logged without stopping the copy.
							if( (srcDriveType != MDriveType.MD_FTPDRIVE) && (destDriveType != MDriveType.MD_FTPDRIVE))
							{
								FileAttributes attr = FileStore.GetAttributes(sourcePath);
								FileStore.SetAttributes(destinationDir, attr);
							}
						}
						catch (Exception ex)
						{
							DBG.ERROR(String.Format("### SetAttributes {0} source:{1}", ex.Message.ToString(), sourcePath));
						}
					}
				
					// The copy result is returned, but the completion delegate reports SUCCESS
					// whatever it holds.
					result = FileStore.CopyFile(sourcePath, destPath, true, true, srcDriveType, destDriveType);
					completionDelegate(destFilePath : destPath, result : ResultCode.SUCCESS);
				}
			}
			catch (StoreCorruptedException ex)
			{
				// Catch clauses are tried in order: specific store errors map to a failure code
				// for the completion delegate, while StoreOffline and FileStoreException skip the
				// delegate and propagate.
				DBG.ERROR(String.Format("### copyto exception {0} source:{1} dest:{2} ", ex.Message.ToString(), sourcePath, destPath));
				result = false;

				completionDelegate(destFilePath : destPath, result : ResultCode.FAILURE_CORRUPTEDSTORE);
			}
			catch (OutOfSpaceException ex)
			{
				DBG.ERROR(String.Format("### copyto OutOfSpaceException {0} source:{1} dest:{2} ", ex.Message.ToString(), sourcePath, destPath));
				result = false;

				completionDelegate(destFilePath : destPath, result : ResultCode.FAILURE_OUTOFSPACE);
			}
			catch (StoreOfflineException ex)
			{
				DBG.ERROR(String.Format("### copyto StoreOfflineException {0} source:{1} dest:{2} ", ex.Message.ToString(), sourcePath, destPath));
				result = false;

				// Rethrown so Sync's caller sees the store go offline instead of a per-file
				// failure.
				throw;
			}
			catch (FileLockedException ex)
			{
				DBG.ERROR(String.Format("### copyto FileLockedException {0} source:{1} dest:{2} ", ex.Message.ToString(), sourcePath, destPath));
				result = false;

				completionDelegate(destFilePath : destPath, result : ResultCode.FAILURE_CORRUPTEDSTORE);
			}
			catch (FileStoreException ex)
			{
				DBG.ERROR(String.Format("### copyto FileStoreException {0} source:{1} dest:{2} ", ex.Message.ToString(), sourcePath, destPath));
				result = false;

				throw;

			}
			catch (System.IO.IOException ex)
			{
				DBG.ERROR(String.Format("### copyto IOException {0} source:{1} dest:{2} ", ex.Message.ToString(), sourcePath, destPath));
				result = false;

				completionDelegate(destFilePath : destPath, result : ResultCode.FAILURE_CORRUPTEDSTORE);
			}
			catch (Exception ex)
			{
				DBG.ERROR(String.Format("### copyto exception {0} source:{1} dest:{2} ", ex.Message.ToString(), sourcePath, destPath));
				result = false;

				completionDelegate(destFilePath : destPath, result : ResultCode.FAILURE_UNEXPECTEDERROR);
			}

			return result;
		}

		/// <summary>
		/// Buffered, restartable copy of a local file, with progress reported through CopyCallback
		/// after each chunk.
		/// </summary>
		private void DoCopyTo(string file1, string file2)
		{
			// do buffer copy
			FileRoutines.CopyFile(new FileInfo(file1), new FileInfo(file2), 
				CopyFileOptions.Restartable,
				new CopyFileCallback(CopyCallback));
		}

		/// <summary>
		/// Turns byte counts into a percentage for the progress delegate and always asks the copy
		/// to continue.
		/// </summary>
		private CopyFileCallbackAction CopyCallback(
			FileInfo source,
			FileInfo destination,
			object state,
			long totalFileSize,
			long totalBytesTransferred)
		{
			int pct = 100;

			// Example: 250 of 1000 bytes gives 250*100/1000 = 25. At 0 bytes or at the full size
			// the value stays 100; the multiply is done in long, so large files do not overflow
			// before the divide.
			if(totalBytesTransferred > 0 && totalBytesTransferred < totalFileSize)
				pct = (int)((totalBytesTransferred * 100) / totalFileSize);

			progressDelegate(destination.FullName, pct);

			return CopyFileCallbackAction.Continue;
		}

		/// <summary>
		/// Folder copy: resolves both folders from relPath and lets RecursiveCopy emit one sync
		/// action per included file.
		/// </summary>
		public void DirCopyTo(string relPath, ISyncPoint destinationSP, Galvilix.EvriMex.Utility.CompareResult compareResult)
		{
			
			string sourcePath = FileStore.Combine(root, relPath);
			string destPath = FileStore.Combine(destinationSP.Root, relPath);

			RecursiveCopy rCopy = new RecursiveCopy(sourcePath, destPath, syncActionDelegate, compareResult, this);
			rCopy.Copy();
		}

		/// <summary>
		/// True when the parent folder of root + relPath exists, i.e. whether a file at relPath has
		/// a folder to land in; errors log and return false.
		/// </summary>
		public bool ContainerFolderExists(string relPath)
		{
			bool result = false;
			string destinationDir = string.Empty;
			
			string destPath = FileStore.Combine(root, relPath);

			MDriveType destDriveType = MDriveType.MD_UNKNOWNDRIVE;

			if(destPath.Contains(SyncRule.LeftDir))
			{
				destDriveType = SyncRule.LeftDriveType;
			}
			else
			{
				destDriveType = SyncRule.RightDriveType;
			}

			try
			{
				// System.IO's GetDirectoryName is used here, not the store's, so FTP-style paths
				// are parsed with local path rules.
				destinationDir = Path.GetDirectoryName(destPath);
				
				if(owner.FileStore.ExistsDirectory(destinationDir, destDriveType))
				{
					result = true;
				}
				else
				{
					result = false;
				}
			}
			catch(Exception e)
			{
				DBG.ERROR(string.Format("###SyncPoint::ContainerFolderExists - {0} : {1}", e.Message.ToString(), destPath));
				result = false;
			}

			return (result);
		}

		/// <summary>
		/// Deletes the now-empty parent folder of relPath and then walks upward, one level per
		/// call, until a non-empty folder or a sync root is reached. Any exception ends the walk
		/// with a log entry.
		/// </summary>
		public void RemoveEmptyFolder(string relPath)
		{
			string destinationDir = string.Empty;
			string destPath = FileStore.Combine(root, relPath);

			MDriveType destDriveType = MDriveType.MD_UNKNOWNDRIVE;

			if(destPath.Contains(SyncRule.LeftDir))
			{
				destDriveType = SyncRule.LeftDriveType;
			}
			else
			{
				destDriveType = SyncRule.RightDriveType;
			}

			try
			{
				destinationDir = Path.GetDirectoryName(destPath);
				
				// Only the parent folder is tested; relPath itself is expected to be gone already.
				if(owner.FileStore.IsEmptyDirectory(destinationDir, destDriveType))
				{
					// just in case check to make sure we're not at the syncrule root
					string left = Path.GetDirectoryName(Path.Combine(SyncRule.LeftDir, "X").ToUpper());
					// Combining with a dummy "X" and taking the parent again drops any trailing
					// separator: "C:\Sync\A\" becomes "C:\Sync\A\X" and then "C:\SYNC\A" after
					// upper-casing, so roots with or without a trailing slash compare the same.
					string right = Path.GetDirectoryName(Path.Combine(SyncRule.RightDir, "X").ToUpper());

					// The stop test compares upper-cased paths against each sync root itself,
					// taken from GetDirectoryName. For example, LeftDir "C:\SYNC\A" stops at
					// "C:\SYNC\A".
					if((destinationDir.ToUpper() != left) && (destinationDir.ToUpper() != right))
					{
						owner.FileStore.DeleteEmptyDirectory(destinationDir);
						// The full folder path is passed as the next relPath so the following call
						// tests its parent.
						RemoveEmptyFolder(destinationDir);
					}
				}
			}
			catch (Exception e)
			{
				DBG.ERROR(string.Format("###SyncPoint::RemoveEmptyFolder - {0} : {1}", e.Message.ToString(), destinationDir));
			}
			
		}

		/// <summary>
		/// Incremental sync against a saved snapshot. Deleted, new and updated files are gathered
		/// on both sides, each change is mapped to an action based on what the other side did, and
		/// paths changed on both sides are put in a conflict list resolved by the rule's
		/// DefaultActionOnConflict. Store errors are logged and rethrown.
		/// </summary>
		public void FastSync(SyncPointFileSystem sp, SyncSnapshot snapshot)
		{
			//
			//	Detect new, updated, deleted files since last snapshot 
			//

			try
			{
				DBG.VERBOSE("Folder 1: " + this.Root);
				DBG.VERBOSE("Folder 2: " + sp.Root);
			
				// this container will contain all detected new files	
				SyncItemList newL = new SyncItemList();
				SyncItemList newR = new SyncItemList();

				// this container will contain all detected updated files
				SyncItemList updL = new SyncItemList();
				SyncItemList updR = new SyncItemList();

				// this container will contain all conflicts
				SyncItemList conflicts = new SyncItemList();

				// set the appropriate drive type for each syncpoint
				MDriveType leftSpDriveType = MDriveType.MD_UNKNOWNDRIVE;
				MDriveType rightSpDriveType = MDriveType.MD_UNKNOWNDRIVE;
				// "Left" here means this sync point and "right" the sp argument; each one's drive
				// type comes from whether its root contains the rule's LeftDir.
				if(this.Root.Contains(SyncRule.LeftDir))
				{
					leftSpDriveType = SyncRule.LeftDriveType;
				}
				else
				{
					leftSpDriveType = SyncRule.RightDriveType;
				}

				if(sp.Root.Contains(SyncRule.LeftDir))
				{
					rightSpDriveType = SyncRule.LeftDriveType;
				}
				else
				{
					rightSpDriveType = SyncRule.RightDriveType;
				}

				// search for deleted files
				SyncItemList delL = snapshot.GetMissingFiles(this.Root, this.FileStore, leftSpDriveType);
				// The same store object serves both sides; only the drive type differs.
				SyncItemList delR = snapshot.GetMissingFiles(sp.Root, this.FileStore, rightSpDriveType);
				
				// find the difference on each side
				GatherDiffs("", snapshot, newL, updL);
				// Empty relPath starts each walk at its own root.
				sp.GatherDiffs("", snapshot, newR, updR);

				DBG.VERBOSE("::NEW in LEFT FOLDER::");						
				foreach(String relPath in newL)
				{						
					DBG.VERBOSE(relPath);
				}

				DBG.VERBOSE("::UPDATED in LEFT FOLDER::");						
				foreach(String relPath in updL)
				{						
					DBG.VERBOSE(relPath);
				}

				DBG.VERBOSE("::NEW in RIGHT FOLDER::");						
				foreach(String relPath in newR)
				{						
					DBG.VERBOSE(relPath);
				}

				DBG.VERBOSE("::UPDATED in RIGHT FOLDER::");						
				foreach(String relPath in updR)
				{						
					DBG.VERBOSE(relPath);
				}

				DBG.VERBOSE("::DELETED in LEFT FOLDER::");						
				foreach(String relPath in delL)
				{						
					DBG.VERBOSE(relPath);
				}

				DBG.VERBOSE("::DELETED in RIGHT FOLDER::");						
				foreach(String relPath in delR)
				{						
					DBG.VERBOSE(relPath);
				}

				//
				//	Determine the actions to be taken based on the kind of change and its location
				//	then queue notifications
				//

				// handling new files				
				foreach(String relPath in newL)
				{
					// A file new on the left is checked against the right side's copy.
					string absPath = FileStore.Combine(sp.Root, relPath);
					// Not on the right: it is queued as new-left only if the right root itself
					// still exists.
					if(!FileStore.ExistsFile(absPath, rightSpDriveType))
					{
						// to prevent auto-delete when dest folder was manually deleted avoid JUST creating a LEFT_NEW command!
						if(FileStore.ExistsDirectory(sp.Root, rightSpDriveType))	
						{
							syncActionDelegate(CompareResult.ADD_JUSTNEWLEFT, relPath);
						}
						else 
						{
							DBG.ERROR("Path Doesn't exist: " + sp.Root);
							// break leaves only this newL loop; the remaining lists below are
							// still processed.
							break; // we didn't successfully compare, so bail, main folder probably doesn't exist
						}
					}
					else 
					{
						string absPathR = FileStore.Combine(this.Root, relPath);
						// Both sides have the file: the left path goes first so the result's
						// direction reads left versus right.
						CompareResult compareResult = FileStore.CompareFile(absPathR, absPath, rightSpDriveType);
						// UNKNOWN is passed straight to the delegate; any other result means both
						// sides hold a version, which is recorded as a conflict.
						if(compareResult == CompareResult.UNKNOWN)
							syncActionDelegate(compareResult, relPath); 
						else 
						{
							DBG.INFO(String.Format("CONFLICT NEW <-> NEW: {0}", relPath));
							conflicts.AddUnique(relPath);		// there's new file on both side			
						}

					}
				}

				foreach(String relPath in updL)
				{
					// An update on the left that is new on the right is only logged; no action is
					// queued and the path is not added to conflicts.
					if( newR.Contains(relPath) )
					{
						// CONFLICTS, decide later
						DBG.INFO(String.Format("CONFLICT UPD <-> NEW: {0}", relPath));
					}
					else if(updR.Contains(relPath))
					{
						// UPDATE <--> UPDATE
						DBG.INFO(String.Format("CONFLICT UPD <-> UPD: {0}", relPath));
						conflicts.AddUnique(relPath);
					}
					else if(delR.Contains(relPath))
					{
						// DELETE <--> UPDATE
						// to prevent auto-delete when dest folder was manually deleted avoid JUST creating deleted action for dest
						syncActionDelegate(CompareResult.ADD_JUSTNEWLEFT, relPath);
					}
					else
					{
						// Updated only on the left, so the left copy wins.
						syncActionDelegate(CompareResult.MASTERISNEWER, relPath);
					}
				}

				// handling deleted files
				foreach(String relPath in delL)
				{
					// A deletion on the left against a new right file is only logged, leaving both
					// sides as they are.
					if( newR.Contains(relPath) ) 
					{
						// DELETE <--> NEW
						DBG.INFO(String.Format("CONFLICT DEL <-> NEW: {0}", relPath));
					}
					else if(updR.Contains(relPath))
					{
						// DELETE <--> UPDATE
						// to prevent auto-delete when dest folder was manually deleted avoid JUST creating deleted action for dest
						syncActionDelegate(CompareResult.ADD_JUSTNEWSLAVE, relPath);
					}
					else if(delR.Contains(relPath))
					{
						// DELETE <--> DELETE
						syncActionDelegate(CompareResult.DELETE_JUSTDELETEDLEFT, relPath);
					}
					else 
					{
						// A file deleted on both sides and one deleted only on the left both get
						// the same left-deleted action.
						syncActionDelegate(CompareResult.DELETE_JUSTDELETEDLEFT, relPath);
					}
				}

				// handling new files
				foreach(String relPath in newR)
				{
					// Mirror of the newL loop for files new on the right; the left copy is looked
					// up under this root.
					string absPath = FileStore.Combine(this.Root, relPath);
					if(!FileStore.ExistsFile(absPath, leftSpDriveType))
					{
						// to prevent auto-delete when dest folder was manually deleted avoid JUST creating a LEFT_NEW command!
						if(FileStore.ExistsDirectory(this.Root, leftSpDriveType))	
						{
							syncActionDelegate(CompareResult.ADD_JUSTNEWSLAVE, relPath);
						}
						else 
						{
							DBG.ERROR("Path Doesn't exist: " + this.Root);
							break; // we didn't successfully compare, so bail, main folder probably doesn't exist
						}
					}
					else
					{	// previous test will ensure its not REALLY new
						string absPathR = FileStore.Combine(sp.Root, relPath);
						CompareResult compareResult = FileStore.CompareFile(absPath, absPathR, leftSpDriveType);
						// Here the left path is also the first argument, so the result is read the
						// same way as in the newL loop.
						if(compareResult == CompareResult.UNKNOWN)
							syncActionDelegate(compareResult, relPath); 
						else 
						{
							DBG.INFO(String.Format("CONFLICT NEW <-> NEW: {0}", relPath));
							conflicts.AddUnique(relPath);		// there's new file on both side			
						}
					}

				}

				foreach(String relPath in updR)
				{
					// Mirror of the updL loop with the roles of left and right swapped.
					if( newL.Contains(relPath) )
					{
						// CONFLICTS, decide later
						DBG.INFO(String.Format("CONFLICT NEW <-> UPD: {0}", relPath));
					}
					else if(updL.Contains(relPath))
					{
						// UPDATE <--> UPDATE
						DBG.INFO(String.Format("CONFLICT UPD <-> UPD: {0}", relPath));
						conflicts.AddUnique(relPath);
					}
					else if(delL.Contains(relPath))
					{
						// DELETE <--> UPDATE
						// to prevent auto-delete when dest folder was manually deleted avoid JUST creating deleted action for dest
						syncActionDelegate(CompareResult.ADD_JUSTNEWSLAVE, relPath);
					}
					else
					{
						syncActionDelegate(CompareResult.SLAVEISNEWER, relPath);
					}
				}

				// Mirror of the delL loop for deletions on the right.
				foreach(String relPath in delR)
				{
					if( newL.Contains(relPath) ) 
					{
						// DELETE <--> NEW
						DBG.INFO(String.Format("CONFLICT NEW <-> DEL: {0}", relPath));
					}
					else if(updL.Contains(relPath))
					{
						// UPDATE <--> DELETE
						// to prevent auto-delete when dest folder was manually deleted avoid JUST creating deleted action for dest
						syncActionDelegate(CompareResult.ADD_JUSTNEWLEFT, relPath);
					}
					else if(delL.Contains(relPath))
					{
						// DELETE <--> DELETE
						syncActionDelegate(CompareResult.DELETE_JUSTDELETEDSLAVE, relPath);
					}
					else 
					{
						syncActionDelegate(CompareResult.DELETE_JUSTDELETEDSLAVE, relPath);
					}
				}
			
				//
				//	Decide what to do with conflicts
				//

				DBG.VERBOSE("::CONFLICTS::");

				// Each path appears once because both conflict additions use AddUnique.
				foreach(String relPath in conflicts)
				{
					DBG.VERBOSE(relPath);
					switch(owner.SyncRule.DefaultActionOnConflict)
					{
						case SyncRule.ActionOnConflict.UseLatestCopy:
						{
							// Latest-copy policy forwards the raw comparison and lets the delegate
							// pick the direction from it.
							CompareResult result = FileStore.CompareFile(FileStore.Combine(this.Root, relPath), FileStore.Combine(sp.Root, relPath), rightSpDriveType);
							syncActionDelegate(result, relPath);	// left should be first, it will determine direction
							break;
						}
						case SyncRule.ActionOnConflict.UseLeftCopy:
						{
							syncActionDelegate(CompareResult.SYNC_UPDATEFROMLEFT, relPath);
							break;
						}
						case SyncRule.ActionOnConflict.UseRightCopy:
						{
							syncActionDelegate(CompareResult.SYNC_UPDATEFROMRIGHT, relPath);
							break;
						}
						case SyncRule.ActionOnConflict.Duplicate:
						{
							string leftPath = FileStore.Combine(this.Root, relPath);
							string rightPath = FileStore.Combine(sp.Root, relPath);
							// Duplicate policy keeps both versions: the older side's file is
							// copied to a numbered name, the copy is pushed to the other side, and
							// the newer file then overwrites the original path.
							CompareResult result = FileStore.CompareFile(leftPath, rightPath, rightSpDriveType);
							
							string dupPath;
							// Left is newer: the right file is saved as "name (n).ext" on the
							// right, that duplicate is synced leftward, and the left file replaces
							// the original on the right.
							if(result == CompareResult.MASTERISNEWER)
							{
								// newer file, favor left
								dupPath = RenameConflictFile(sp, relPath);
								syncActionDelegate(CompareResult.SYNC_UPDATEFROMRIGHT, dupPath);
								syncActionDelegate(CompareResult.MASTERISNEWER, relPath);
							}
							else if(result == CompareResult.SLAVEISNEWER)
							{
								// newer file, favor right								
								dupPath = RenameConflictFile(this, relPath);
								syncActionDelegate(CompareResult.SYNC_UPDATEFROMLEFT, dupPath);
								syncActionDelegate(CompareResult.SLAVEISNEWER, relPath);
							}
							// Any other comparison result queues nothing for the path.
							break;
						}
						default :
						{
							DBG.ERROR(String.Format("### Unhandled actionOnConflict: {0}", owner.SyncRule.DefaultActionOnConflict));
							break;
						}
					}
				}
			}
			catch(Galvilix.EvriMex.FileStoreException fse)
			{
				DBG.ERROR("### SyncPointFileSystem::FastSync() fse msg - " + fse.ToString());
				throw;
			}
			catch(Exception e)
			{
				DBG.ERROR("### SyncPointFileSystem::FastSync() e msg - " + e.ToString());
				throw;
			}
		}
		
		/// <summary>
		/// Copies sp's file at relPath to the first free "name (n).ext" in the same folder and
		/// returns that new path relative to sp. Example: with "a.txt" and "a (1).txt" present, the
		/// copy is made as "a (2).txt".
		/// </summary>
		public string RenameConflictFile(SyncPointFileSystem sp, string relPath)
		{
			string path = FileStore.Combine(sp.Root, relPath);
			MDriveType srcDriveType = MDriveType.MD_UNKNOWNDRIVE;
			MDriveType destDriveType = MDriveType.MD_UNKNOWNDRIVE;

			string dir = FileStore.GetDirectoryName(path);
			string name = FileStore.GetFileNameWithoutExtension(path);
			string ext = FileStore.GetExtension(path);
			// Counter starts at 1 and grows until ExistsFile reports the candidate free, so an
			// existing numbered copy is never overwritten.
			int counter = 1;
			string destPath;
			string newRelPath;
			do	{
				// Builds the candidate as a full path; newRelPath holds the same full path for the
				// existence test.
				destPath = string.Format("{0} ({1}){2}", FileStore.Combine(dir, name), counter++, ext);
				newRelPath = destPath;

				if(path.Contains(SyncRule.LeftDir))
				{
					srcDriveType = SyncRule.LeftDriveType;
				}
				else
				{
					srcDriveType = SyncRule.RightDriveType;
				}

				if(destPath.Contains(SyncRule.LeftDir))
				{
					destDriveType = SyncRule.LeftDriveType;
				}
				else
				{
					destDriveType = SyncRule.RightDriveType;
				}
					
			} while(FileStore.ExistsFile(newRelPath, destDriveType));

			// Start and completion delegates bracket the copy with the duplicate's path; SUCCESS
			// is reported regardless of the copy outcome.
			startDelegate(sourceFilePath : destPath);
			// The original stays in place; this copies rather than renames.
			FileStore.CopyFile(path, destPath, true, false, srcDriveType, destDriveType);
			completionDelegate(destFilePath : destPath, result : ResultCode.SUCCESS);
			
			// Relative path of the duplicate, as FastSync passes it to the sync-action delegate.
			return sp.GetRelPath(destPath);
		}

		/// <summary>
		/// Depth-first walk from relPath down, adding relative paths of files missing from the
		/// snapshot to listNew and of changed files to listUpdated; folders the store does not
		/// include are skipped with all their children.
		/// </summary>
		public void GatherDiffs(string relPath, SyncSnapshot snapshot, SyncItemList listNew, SyncItemList listUpdated)
		{
			string currentDir = this.FileStore.Combine(this.Root, relPath);

			MDriveType driveType = MDriveType.MD_UNKNOWNDRIVE;
			if(currentDir.Contains(SyncRule.LeftDir))
			{
				driveType = SyncRule.LeftDriveType;
			}
			else
			{
				driveType = SyncRule.RightDriveType;
			}

			// Uses the store's include filter, not this class's IsIncluded prefix test.
			if (this.FileStore.IsIncluded(currentDir))
			{
				// InspectFiles returns true in every case shown, so the walk always continues into
				// subfolders.
				if (!InspectFiles(currentDir, snapshot, listNew, listUpdated))
					return;

				// Subfolder names are reduced to their last segment and re-combined onto relPath
				// so the recursion stays relative.
				string[] subdirEntries = this.FileStore.GetDirectories(currentDir, driveType);

				foreach (string subdir in subdirEntries)
				{
					string dirName = this.FileStore.GetFileName(subdir);
					GatherDiffs(this.FileStore.Combine(relPath,dirName), snapshot, listNew, listUpdated);
				}
			}
		}

		/// <summary>
		/// Classifies each included file in currentDir against the snapshot: absent means new,
		/// while a differing or older snapshot entry means updated.
		/// </summary>
		private bool InspectFiles(string currentDir, SyncSnapshot snapshot, SyncItemList listNew, SyncItemList listUpdated)
		{
			MDriveType driveType = MDriveType.MD_UNKNOWNDRIVE;
			if(currentDir.Contains(SyncRule.LeftDir))
			{
				driveType = SyncRule.LeftDriveType;
			}
			else
			{
				driveType = SyncRule.RightDriveType;
			}

			// Local listings return full paths; FTP listings return bare names, which the loop
			// below rebuilds.
			string[] fileEntries = this.FileStore.GetFiles(currentDir, driveType);

			string start = string.Empty;
			
			foreach(string fileName in fileEntries)
			{
				if(driveType == MDriveType.MD_FTPDRIVE)
				{
					// Example: "ftp\a\" + "\" + "b.txt" gives "ftp\a\\b.txt", and the Replace
					// collapses it to "ftp\a\b.txt".
					start = currentDir+"\\"+fileName;
					start = start.Replace("\\\\","\\");
				}
				else
				{
					start = fileName;	// fileName is full path
				}

				if (this.FileStore.IsIncluded(start))
				{
					string relFileName = GetRelPath(start);

					// Lookup is by the path relative to this root, the same key the snapshot was
					// stored under.
					SyncSnapshotEntry sse = snapshot.FindByRelPath(relFileName);
						if (sse == null)
						{	// the file is missing it's new
							DBG.VERBOSE(String.Format("NOT in SNAPSHOT: {0}", start));
							listNew.Add(relFileName);
						}
						else
						{
							// A fresh entry is built from disk (or FTP) and compared against the
							// stored one.
							SyncSnapshotEntry.Difference diff = sse.GetDifference(NewSyncSnapshotEntry(this.Root, relFileName));
							switch(diff)
							{
								case SyncSnapshotEntry.Difference.Identical:
									continue;
								case SyncSnapshotEntry.Difference.Older:
								case SyncSnapshotEntry.Difference.Different :
									DBG.VERBOSE(String.Format("UPDATED: {0}", start));
									listUpdated.Add(relFileName);
									continue;
								// Any other difference is logged and the file is neither new nor
								// updated.
								default :
									DBG.ERROR(String.Format("### Err: snapshot is newer? {0}", start));
									break;
							}
						}
				}
			}

			return (true);

		}

		/// <summary>
		/// Full two-way sync of this side against sp, without a snapshot. A null store ends the run
		/// after a log entry. Socket and remoting failures drop the store before rethrowing, so
		/// later calls stop at the null check until a new store is assigned.
		/// </summary>
		public void Sync(ISyncPoint sp)
		{
			try
			{
				// Returning here skips Connect and every walk.
				if(this.FileStore == null)
				{
					DBG.ERROR("### FileStore is null");
					return;
				}
				else if (this.SyncRule.FileStore == null)
					this.SyncRule.FileStore = this.FileStore;

				// Common files are exchanged before the missing-folder walks, as the comment below
				// explains. Each walk checks the connection per entry and throws NotReadyException
				// when it drops.
				this.FileStore.Connect();

				string[] roots = new string[2];
				roots[0] = this.Root;
				roots[1] = sp.Root;

				DBG.VERBOSE(String.Format("Folder 1: {0}", roots[0]));
				DBG.VERBOSE(String.Format("Folder 2: {0}", roots[1]));


				// Exchange all existing files _first_ to avoid situations where
				// the masterStore was emptied but still needs to sync to be ok
				SyncExistingChildren("", roots);
				// Once we know all the common files we can do the MissingChildren correctly :)
				SyncMissingChildren("", roots[0], roots[1], SyncSide.LeftToRight);
				SyncMissingChildren("", roots[1], roots[0], SyncSide.RightToLeft);

				DBG.VERBOSE("Sync Done");
			}
			catch (System.Net.Sockets.SocketException e)
			{
				DBG.WARNING(e.ToString());
				// Clears the owner's store too, because the FileStore setter writes through to the
				// pair.
				this.FileStore = null;
				throw;
			}
			catch (System.Runtime.Remoting.RemotingException e)
			{
				DBG.WARNING(e.ToString());
				this.FileStore = null;
				throw;
			}
			catch (Galvilix.EvriMex.Providers.NotReadyException e)
			{
				DBG.ERROR("### SyncPoint::Sync - Sync failed - " + e.Message);
				throw;
			}
			catch (Exception e)
			{
				DBG.ERROR("### SyncPoint::Sync: Sync failed - " + e.ToString());
				throw;
			}
		}

		/// <summary>
		/// Recursive walk of the folders present on the first root. Files are compared with the
		/// same relative path under the second root, and the walk descends into every subfolder of
		/// the first root. A folder missing on either side stops the descent below it.
		/// </summary>
		private void SyncExistingChildren(string relPath, string[] roots)
		{
			// Connect is called on every recursion level.
			FileStore.Connect();

			string[] currentDirPair = new string[2];
			
			currentDirPair[0] = FileStore.Combine(roots[0], relPath);
			currentDirPair[1] = FileStore.Combine(roots[1], relPath);

			// First: Compare files with common folder
			if(!SyncExistingFiles(currentDirPair, relPath))
				return;

			MDriveType driveType = MDriveType.MD_UNKNOWNDRIVE;
			if(currentDirPair[0].Contains(SyncRule.LeftDir))
			{
				driveType = SyncRule.LeftDriveType;
			}
			else
			{
				driveType = SyncRule.RightDriveType;
			}


			// This is a common subdir, manage it
			string[] subdirEntries = FileStore.GetDirectories(currentDirPair[0], driveType);

			// The first root's subfolders are walked even if absent on the second side;
			// SyncExistingFiles then returns false for them and the recursion stops there.
			foreach(string subdir in subdirEntries)
			{
				//Throttling
				BackedOff.Instance.BackOffNeeded();
				// Before each subfolder the throttle may pause and the connection is checked; a
				// lost connection marks the snapshot database as not OK in settings so the next
				// run cannot rely on it, then aborts the whole sync.
				if(!FileStore.IsConnected())
				{
					Galvilix.Utility.InstanceManager.Instance.SaveSettingStr(owner.InstanceID.ToString(), "ProviderSettings", "SnapshotDbIsOK", false.ToString());
					DBG.ERROR("### SyncPoint::SyncExistingChildren - Connection to the drive failed: " + subdir);
					throw new Galvilix.EvriMex.Providers.NotReadyException("Connection to the drive not available");
				}

				string dirName = FileStore.GetFileName(subdir);
				SyncExistingChildren(FileStore.Combine(relPath,dirName), roots);
			}
		}

		/// <summary>
		/// Compares one folder pair. Left files are compared or sent as new-left, and right files
		/// absent on the left are sent as new-right. Returns false only when either folder is
		/// missing.
		/// </summary>
		private bool SyncExistingFiles(string[] currentDirPair, string relPath)
		{
			// The first folder is tested with the left drive type and the second with the right,
			// so roots[0] must be the left side.
			bool d1Exists = this.FileStore.ExistsDirectory(currentDirPair[0], this.SyncRule.LeftDriveType);
			if( !d1Exists) 
			{
				return (false);
			}

			bool d2Exists = this.FileStore.ExistsDirectory(currentDirPair[1], this.SyncRule.RightDriveType);
			if( !d2Exists) 
			{
				return (false);
			}

			// Only the name part of each listed file is reused, so local full paths and FTP bare
			// names both work.
			string[] d1Files = this.FileStore.GetFiles(currentDirPair[0], this.SyncRule.LeftDriveType);

			foreach(string file1Name in d1Files)
			{
				string relFile1Name = FileStore.GetFileName(file1Name);
				string file2Name = FileStore.Combine(currentDirPair[1], relFile1Name);

				//Throttling
				BackedOff.Instance.BackOffNeeded();
				if(!FileStore.IsConnected())
				{
					Galvilix.Utility.InstanceManager.Instance.SaveSettingStr(owner.InstanceID.ToString(), "ProviderSettings", "SnapshotDbIsOK", false.ToString());
					DBG.ERROR("### SyncPoint::SyncExistingFiles - Connection to the left drive failed: " + file1Name);
					throw new Galvilix.EvriMex.Providers.NotReadyException("Connection to the left drive not available");
				}

				if( this.FileStore.IsIncluded(file1Name))
				{
					// Present on both sides: the comparison result decides the action. Present
					// only on the left: it is new on the left.
					if(FileStore.ExistsFile(file2Name, this.SyncRule.RightDriveType))
					{
						CompareResult cr = FileStore.CompareFile(file1Name, file2Name, this.SyncRule.RightDriveType);
						syncActionDelegate(cr, FileStore.Combine(relPath, relFile1Name));
					}
					else
					{
						// Relative path passed on is the folder path plus the file name.
						syncActionDelegate(CompareResult.ADD_JUSTNEWLEFT, FileStore.Combine(relPath, relFile1Name));
					}
				}
			}

			// Second pass over the right folder; files found on both sides were already handled
			// above, so only right-only files produce an action.
			d1Files = FileStore.GetFiles(currentDirPair[1], this.SyncRule.RightDriveType);

			foreach(string file1Name in d1Files)
			{
				string relFile1Name = FileStore.GetFileName(file1Name);
				string file2Name = FileStore.Combine(currentDirPair[0], relFile1Name);

				//Throttling
				BackedOff.Instance.BackOffNeeded();
				if(!FileStore.IsConnected())
				{
					Galvilix.Utility.InstanceManager.Instance.SaveSettingStr(owner.InstanceID.ToString(), "ProviderSettings", "SnapshotDbIsOK", false.ToString());
					DBG.ERROR("### SyncPoint::SyncExistingFiles - Connection to the right drive failed: " + file1Name);
					throw new Galvilix.EvriMex.Providers.NotReadyException("Connection to the right drive not available");
				}

				// An FTP listing gives bare names, so the test is on the name under the right folder.
				if( this.FileStore.IsIncluded(FileStore.Combine(currentDirPair[1], relFile1Name)))
				{
					// Only a missing left copy queues an action here, so common files are not
					// reported twice.
					if( ! this.FileStore.ExistsFile(file2Name, this.SyncRule.LeftDriveType) )
					{
						syncActionDelegate(CompareResult.ADD_JUSTNEWSLAVE, FileStore.Combine(relPath, relFile1Name));
					}
				}
			}

			return (true);
		}

		/// <summary>
		/// Case-insensitive prefix test against the root: "C:\Sync\a.txt" and "c:\sync\A.TXT" both
		/// match root "C:\SYNC". The test is plain text, so "C:\SyncOld\x" also matches.
		/// </summary>
		public bool IsIncluded(string fullPath)
		{
			bool isInIncluded = false;

			string i = fullPath.ToLower();
			string r = this.rootDirInfo.ToLower();

			if (i.StartsWith(r))
			{
				isInIncluded = true;
			}

			return (isInIncluded);
		}

		/// <summary>
		/// Strips the root plus one separator. Root "C:\Sync" (length 7) gives pos 8, so
		/// "C:\Sync\a\b.txt" yields "a\b.txt"; root "C:\Sync\" already ends with the separator and
		/// gives the same result.
		/// </summary>
		private string GetRelPath(string fullPath)
		{
			// A fullPath shorter than pos makes Substring throw ArgumentOutOfRangeException.
			int pos = this.Root.Length;
			if(!this.Root.EndsWith("\\"))
				pos++;

			return(fullPath.Substring(pos));
		}

		/// <summary>
		/// Turns one change message into sync actions. isLeft tells whether msg.Path is on the
		/// left, so results read left versus right; create and modify compare both copies, rename
		/// adds a delete of the old name, and delete queues a delete on the other side.
		/// </summary>
		public void SyncSingleItem(Message msg, ISyncPoint spOther, bool isLeft)
		{
			MDriveType driveType = MDriveType.MD_UNKNOWNDRIVE; ;
			MDriveType otherDriveType = MDriveType.MD_UNKNOWNDRIVE;

			if(msg.Path.Contains(SyncRule.LeftDir))
			{
				driveType = SyncRule.LeftDriveType;
			}
			else
			{
				driveType = SyncRule.RightDriveType;
			}

			if(spOther.Root.Contains(SyncRule.LeftDir))
			{
				otherDriveType = SyncRule.LeftDriveType;
			}
			else
			{
				otherDriveType = SyncRule.RightDriveType;
			}

			// Read before the include filter so the attribute checks below can use it; for a
			// missing path the attributes are -1.
			FileInfo fi = FileStore.GetFileInfo(msg.Path);

			if( ! FileStore.IsIncluded(msg.Path) )
				return;	// ignore it if we're not supposed to sync this kind of file
			
			string relPath = GetRelPath(msg.Path);
			DBG.VERBOSE(String.Format("SyncSingleItem {0} :: {1}", msg.Path, msg.Type.ToString()));
			
			CompareResult compareResult;

			switch(msg.Type)
			{
				case Message.MessageTypes.CREATE :
				case Message.MessageTypes.MODIFY :
				{
					// FTP paths have no local attributes, so the existence and directory checks
					// apply only to local drives.
					if(driveType != MDriveType.MD_FTPDRIVE)
					{
						if( fi.Attributes == (FileAttributes)(-1))
						{
							DBG.VERBOSE(String.Format("Undefine attributes {0} for {1}", (int)fi.Attributes, msg.Path));
							return;	// path doesn't exist
						}
							
						// Exact match, so a folder carrying extra attribute flags falls through
						// and is compared like a file.
						if((fi.Attributes) == FileAttributes.Directory)
						{
							return; // directories don't need to be synced
						}
					}

					// Argument order puts the left path first in both branches, and the drive type
					// passed is that of the right-hand path.
					if(isLeft)
						compareResult = FileStore.CompareFile(msg.Path, FileStore.Combine(spOther.Root, relPath), otherDriveType);
					else
						compareResult = FileStore.CompareFile(FileStore.Combine(spOther.Root, relPath), msg.Path, driveType);

					this.syncActionDelegate(compareResult, relPath);	// if we're here compareResult should be down to JUSTNEW/UPDATED_LEFT or RIGHT
				}
					break;

				case Message.MessageTypes.RENAME :
				{
					// Directory versus file is decided from the new name's text, so an
					// extensionless file counts as a directory.
					bool isDirectory = IsDirectory(msg.Path);

					if (isDirectory)
					{
						// AdditionalInfo holds the other path of the rename and must lie under
						// this root for GetRelPath.
						string msgRelPath = GetRelPath(msg.AdditionalInfo);
						bool dirExists = FileStore.ExistsDirectory(FileStore.Combine(spOther.Root, msgRelPath), otherDriveType);
						if (dirExists)
						{
							if (isLeft)
								syncActionDelegate(CompareResult.SYNC_RENAMELEFT, relPath, msgRelPath);
							else
								syncActionDelegate(CompareResult.SYNC_RENAMERIGHT, relPath, msgRelPath);
						}
						else
						{
							if(isLeft)
								syncActionDelegate(CompareResult.JUSTUPDATED_LEFT, relPath);
							else
								syncActionDelegate(CompareResult.JUSTUPDATED_RIGHT, relPath);
						}

						return;
					}
					
					// sync it from new to old if new is left
					if(isLeft)
						compareResult = FileStore.CompareFile(msg.Path, FileStore.Combine(spOther.Root, relPath), otherDriveType);
					else
						compareResult = FileStore.CompareFile(FileStore.Combine(spOther.Root, relPath), msg.Path, driveType);

					// New name synced first; the old name is then deleted on the other side.
					this.syncActionDelegate(compareResult, relPath);

					// old file is the other
					string otherRelPath = GetRelPath(msg.AdditionalInfo);

					// Deletions always target the side opposite the message's origin.
					if(isLeft)
						compareResult = CompareResult.JUSTDELETED_RIGHT;
					else
						compareResult = CompareResult.JUSTDELETED_LEFT;

					this.syncActionDelegate(compareResult, otherRelPath);
				}
					break;

				// No existence check: a delete message always queues a delete on the other side.
				case Message.MessageTypes.DELETE :
				{
					// delete it from the other side
					if(isLeft)
						compareResult = CompareResult.JUSTDELETED_RIGHT;
					else
						compareResult = CompareResult.JUSTDELETED_LEFT;

					this.syncActionDelegate(compareResult, relPath);
				}
					break;

				default :
				{
					DBG.ERROR(String.Format("### Unexpected message type: {0}", msg.Type.ToString()));
					return;
				}

			}
				
		}


		/// <summary>
		/// Walks subfolders of sourceRoot and reports each folder whose counterpart under
		/// targetRoot is missing, recursing only into folders present on both sides. Called once
		/// per direction, with syncSide choosing which new-side action is sent.
		/// </summary>
		private void SyncMissingChildren(string relPath, string sourceRoot, string targetRoot, SyncSide syncSide)
		{
			try
			{
				string currentSourceDir = FileStore.Combine(sourceRoot, relPath);

				MDriveType driveType = MDriveType.MD_UNKNOWNDRIVE;
				if(currentSourceDir.Contains(SyncRule.LeftDir))
				{
					driveType = SyncRule.LeftDriveType;
				}
				else
				{
					driveType = SyncRule.RightDriveType;
				}
				
				// Source already gone means nothing below it needs creating.
				if( FileStore.ExistsDirectory(currentSourceDir, driveType) == false)
				{
					return;	// If this doesn't exist it must have already been deleted
				}

				// Subfolders are listed with the source drive type before driveType is reused for
				// each target below.
				string[] subdirEntries = FileStore.GetDirectories(currentSourceDir, driveType);

				foreach(string subdir in subdirEntries)
				{
					//Throttling
					BackedOff.Instance.BackOffNeeded();
					if(!FileStore.IsConnected())
					{
						Galvilix.Utility.InstanceManager.Instance.SaveSettingStr(owner.InstanceID.ToString(), "ProviderSettings", "SnapshotDbIsOK", false.ToString());
						DBG.ERROR("### SyncPoint::SyncMissingChildren - Connection to the drive failed: " + subdir);
						throw new Galvilix.EvriMex.Providers.NotReadyException("Connection to the drive not available");
					}

					string subdirName = FileStore.GetFileName(subdir);

					// Target counterpart is targetRoot + relPath + the subfolder's own name.
					string targetDir = FileStore.Combine(FileStore.Combine(targetRoot, relPath), subdirName);

					driveType = MDriveType.MD_UNKNOWNDRIVE;
					if(targetDir.Contains(SyncRule.LeftDir))
					{
						driveType = SyncRule.LeftDriveType;
					}
					else
					{
						driveType = SyncRule.RightDriveType;
					}

					// Filtered by the target path, so excluded folders are neither reported nor
					// descended into.
					if( FileStore.IsIncluded(targetDir))
					{
						// Dir to be created in target. Notify structure change.
						if( FileStore.ExistsDirectory(targetDir, driveType) == false)
						{
							// The action carries relPath as walked so far; which side it came from
							// is given by the CompareResult.
							if(syncSide == SyncSide.LeftToRight)
							{	// means, the directory is unique within the left side causing it to be copied to the right
								this.syncActionDelegate( CompareResult.JUSTNEWLEFT, relPath );
							}
							else
							{	// means, the directory is unique within the right side causing it to be copied to the left
								this.syncActionDelegate( CompareResult.JUSTNEWSLAVE, relPath );
							}
						}
						else
						{	// dir already exists on both sides, drill down.
							// Existing on both sides, so recurse with the extended relative path.
							SyncMissingChildren( FileStore.Combine(relPath, subdirName), sourceRoot, targetRoot, syncSide);
						}
					}
				}
			}
			catch (Exception e)
			{
				DBG.ERROR("### SyncPoint::SyncMissingChildren: " + e.ToString());
				throw;
			}	
		}

		/// <summary>
		/// Unlike GetRelPath this keeps the leading separator: root "C:\Sync" and "C:\Sync\a.txt"
		/// give "\a.txt". The match is case-sensitive and must start at position 0, otherwise
		/// ArgumentException is thrown.
		/// </summary>
		public string ExtractRelPath(string fullPath)
		{
			if( fullPath.IndexOf(root) == 0 )
				return ( fullPath.Substring(root.Length) );
			else
				throw new System.ArgumentException("{0} is not in this SyncPoint", fullPath);
		}

		/// <summary>
		/// Name-based test: normalises separators to "/", takes the text after the last one, and
		/// reports a file when that segment contains a dot.
		/// </summary>
		private bool IsFile(string path)
		{
			string file = string.Empty;

			// Mixed or doubled separators are folded so the last-segment search works for local
			// and FTP paths.
			path = path.Replace("\\", "/");
			path = path.Replace("//", "/");

			int pos = path.LastIndexOf("/");

			// A path ending in a separator, or with no separator at all, leaves file empty and is
			// therefore not a file.
			if (pos != -1 && (pos + 1) != path.Length)
				file = path.Substring(pos + 1);

			// The pattern matches any segment containing a dot: "docs/report.txt" is a file, while
			// "docs/build" and "docs/" are not.
			Regex regEx = new Regex("(.*\\..*)");
			Match match = regEx.Match(file);

			return (match.Success);
		}

		/// <summary>
		/// Exact negation of IsFile, so a dotless file name is treated as a directory.
		/// </summary>
		private bool IsDirectory(string path)
		{
			return IsFile(path) == false;
		}


		/// <summary>
		/// Both root fields change together; all later relative-path work and IsIncluded use the
		/// new root.
		/// </summary>
		public void UpdateRootDir(string newRoot)
		{
			// need to update the root (directory notifcation path) 
			// if we're syncing from a local dir/file and the directory/file has moved
			root = newRoot;

			// and need to also update the rootDirectoryInfo, 
			// so it stays up to date, so the file set checks
			// aren't 'false'
			rootDirInfo = newRoot;
		}

		/// <summary>
		/// Walks a source folder and queues one sync action per included file, with paths relative
		/// to the source sync point. It creates the destination folders itself but leaves the file
		/// copies to whoever handles the actions.
		/// </summary>
		public class RecursiveCopy
		{
			string sourceFolder;
			string destinationFolder;
			SyncActionDelegate syncActionDelegate;
			CompareResult compareResult;
			SyncPointFileSystem sourceSP;
			SyncRule syncRule;
			/// <summary>
			/// Set by Cancel and checked before each file and subfolder; a walk already running
			/// stops at its next check.
			/// </summary>
			bool cancelRequested = false;

			public string SourceFolder
			{
				get { return sourceFolder; }
			}

			public string DestinationFolder
			{
				get { return destinationFolder; }
			}

			/// <summary>
			/// Delegates to the source sync point's store; the setter also points the rule at the
			/// new store so both stay the same.
			/// </summary>
			public IFileStoreSync FileStore
			{
				get { return sourceSP.FileStore; }
				// The setter writes through to the source sync point, which in turn writes to the
				// owning pair.
				set { sourceSP.FileStore = value; syncRule.FileStore = sourceSP.FileStore; }
			}

			/// <summary>
			/// compareResult is the one action sent for every file found; the rule is captured once
			/// from sourceSP when the object is built.
			/// </summary>
			public RecursiveCopy(string sourceFolder, string destinationFolder, SyncActionDelegate syncActionDelegate, 
				CompareResult compareResult, SyncPointFileSystem sourceSP)
			{
				// need to sync folder from source -> dest, sp is used to create update messages to notify agent
				this.sourceFolder = sourceFolder;
				this.destinationFolder = destinationFolder;
				this.syncActionDelegate = syncActionDelegate;
				this.compareResult = compareResult;
				this.sourceSP = sourceSP;
				this.syncRule = sourceSP.SyncRule;
			}

			public void Cancel()
			{
				cancelRequested = true;
			}

			/// <summary>
			/// Entry point: does nothing unless the source folder passes the include filter,
			/// creates the destination root if needed, then starts the recursive walk.
			/// </summary>
			public void Copy()
			{
				string sourcePath = sourceFolder;
				string destPath = destinationFolder;

				MDriveType driveType = MDriveType.MD_UNKNOWNDRIVE;

				// The include test is on the source, while the drive type is chosen from the
				// destination path.
				if(FileStore.IsIncluded(sourcePath))
				{
					Console.WriteLine("CREATEDIR " + destinationFolder);
					if(destPath.Contains(syncRule.LeftDir))
					{
						driveType = syncRule.LeftDriveType;
					}
					else
					{
						driveType = syncRule.RightDriveType;
					}

					if(!FileStore.ExistsDirectory(destinationFolder, driveType)) 
						FileStore.CreateDirectory(destinationFolder, driveType);
					
					Copy(sourceFolder, destPath);
				}
			}

			/// <summary>
			/// Lists subfolders and files once up front. Each included file triggers throttling, a
			/// connection check, creation of the destination folder and one sync action. Included
			/// subfolders get their destination folder created before the recursion into them.
			/// </summary>
			private void Copy(string sourceDir, string destDir)
			{
				MDriveType driveType = MDriveType.MD_UNKNOWNDRIVE;
				MDriveType destDriveType = MDriveType.MD_UNKNOWNDRIVE;

				if(sourceDir.Contains(syncRule.LeftDir))
				{
					driveType = syncRule.LeftDriveType;
				}
				else
				{
					driveType = syncRule.RightDriveType;
				}

				if(destDir.Contains(syncRule.LeftDir))
				{
					destDriveType = syncRule.LeftDriveType;
				}
				else
				{
					destDriveType = syncRule.RightDriveType;
				}

				// Iterates over subfolders
				string[] subFolders = FileStore.GetDirectories(sourceDir, driveType);
				// Both listings are taken before any work, so entries added during the walk are
				// not seen.
				string[] subFiles = FileStore.GetFiles(sourceDir, driveType);

				// Copy all the files of this folder
				foreach(string listedFile in subFiles)
				{
					// A full file name; an FTP listing gives the bare name, taken under sourceDir.
					string subFile = FileStore.Combine(sourceDir, FileStore.GetFileName(listedFile));

					// Cancel here returns outright, skipping this folder's subfolders as well.
					if(cancelRequested)
						return;
					
					if(FileStore.IsIncluded(subFile))
					{
						try
						{
							//Throttling
							BackedOff.Instance.BackOffNeeded();
							// A lost connection marks the snapshot database as not OK in the
							// owner's settings before aborting the walk.
							if(!FileStore.IsConnected())
							{
								Galvilix.Utility.InstanceManager.Instance.SaveSettingStr(sourceSP.owner.InstanceID.ToString(), "ProviderSettings", "SnapshotDbIsOK", false.ToString());
								DBG.ERROR("### RecursiveCopy::Copy - Connection to the drive failed: " + subFile);
								throw new Galvilix.EvriMex.Providers.NotReadyException("Connection to the drive not available");
							}

							string subFileName = FileStore.GetFileName(subFile);
							string destFileName = FileStore.Combine(destDir, subFileName);

							Console.WriteLine("COPYING {0} to {1}", subFile, destFileName);
							string destinationDir = FileStore.GetDirectoryName(destFileName);
							if( !FileStore.ExistsDirectory(destinationDir, destDriveType))
							{
								FileStore.CreateDirectory(destinationDir, destDriveType);
							}

							// Relative to the source sync point's root, matching the paths the
							// other sync methods pass to the delegate.
							string relPath = sourceSP.GetRelPath(subFile);
							syncActionDelegate(compareResult, relPath);
						}
						catch (Exception e)
						{
							DBG.ERROR(String.Format("### copy exception {0}", e.Message.ToString()));
							throw;
						}
					}
				}

				// Now find all the subdirectories under this directory.
				foreach(string subfolder in subFolders)
				{
					// Cancel here stops the remaining subfolders of this level; parent levels
					// check the flag again.
					if(cancelRequested)
						break;

					if(FileStore.IsIncluded(subfolder))
					{
						//Throttling
						BackedOff.Instance.BackOffNeeded();
						if(!FileStore.IsConnected())
						{
							Galvilix.Utility.InstanceManager.Instance.SaveSettingStr(sourceSP.owner.InstanceID.ToString(), "ProviderSettings", "SnapshotDbIsOK", false.ToString());
							DBG.ERROR("### RecursiveCopy::Copy() - Connection to the drive failed - " + subfolder);
							throw new Galvilix.EvriMex.Providers.NotReadyException("Connection to the drive not available");
						}

						DBG.VERBOSE("CREATEDIR \\" + subfolder);
						string subFolderName = FileStore.GetFileName(subfolder);
						string destDir2 = FileStore.Combine(destDir, subFolderName);
						// Destination subfolder is created before recursing so empty source
						// folders are mirrored too.
						if( !FileStore.ExistsDirectory(destDir2, destDriveType))
						{
							FileStore.CreateDirectory(destDir2, destDriveType);
						}

						// call the copy process on this subfolder
						Copy(subfolder, destDir2);
					}
				}
			}
		}
	}
}

/*
 * Implements a backup store on an ordinary file system by overriding the RewritableFileStore2
 * primitives with LongPathFile and LongPathDirectory calls rooted at mBaseDir and mUserDir. Client
 * paths are mapped under mUserDir by ConvertClientPathToStorePath, with drive colons turned into
 * underscores and paths over 235 characters shortened to a '<fileId><ext>.ptl' name. Stored files
 * are listed through their '.dcm' meta files, and versioned instances carry an '@' timestamp in
 * their names. Shared files are reference-counted by renaming a '.refcount.N' file while a '.lock'
 * file is held. Most IOExceptions are logged and rethrown as the store exception chosen by
 * MapIOExceptionToStoreException.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Management;
using System.Reflection;
using System.Resources;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

using Galvilix.Utility;
using Galvilix.EvriMex.DataAccess;
using Galvilix.EvriMex.Utility;
using Galvilix.EvriMex.CyviZo;

namespace Galvilix.EvriMex
{
	/// <summary>
	/// Defines the functionality for a Cilient Store implemented as standard
	/// filesystem access.
	/// </summary>
	/// <remarks>
	/// Uses System.IO for all read/writes.  Allows support for seeing existing 
	/// archive systems.
	/// </remarks>
	[CLSCompliant(false)]
	public class FSFileStore2 : RewritableFileStore2
	{
		/// <summary>
		/// Set by Dispose and checked by ValidStoreDestination, which then reports the destination
		/// as invalid.
		/// </summary>
		private bool IsDisposed = false;
		/// <summary>
		/// Supplies the localized texts for the user-facing exception messages built in this class,
		/// such as the size, space, lock and validation errors.
		/// </summary>
		private ResourceManager resourcesFormStrings = new ResourceManager("Galvilix.EvriMex.FormStrings", Assembly.GetExecutingAssembly());
		/// <summary>
		/// Culture built from the branding language with user overrides off; it is assigned to the
		/// current thread's UI culture so resource lookups use that language.
		/// </summary>
		private System.Globalization.CultureInfo ci = new System.Globalization.CultureInfo(Branding.Instance.Language, false);

		/// <summary>
		/// Matches names that contain '@' followed by a timestamp of the form dddd-dd-ddTdd;dd;dd,
		/// with semicolons in the time part. DoEnumFiles uses it to skip these instance meta files
		/// and list only the current ones.
		/// </summary>
		private Regex mInstanceName = new Regex(@"^.*@(\d\d\d\d-\d\d-\d\dT\d\d;\d\d;\d\d).*$",
			RegexOptions.IgnoreCase | RegexOptions.Compiled);

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="baseDir">physical directory where files are stored</param>
		/// <param name="userDir">user root directory</param>
		/// <param name="instanceID">instance id of the IFileStore instance</param>
		public FSFileStore2(string baseDir, string userDir, string instanceID)
			: base(Path.Combine(baseDir, "Gartelix"), userDir, instanceID)
		{
			// The base class receives baseDir with "Gartelix" appended, so every file this store
			// writes sits under that subfolder. Setting the UI culture here affects only the
			// thread that builds the store.
			Thread.CurrentThread.CurrentUICulture = ci;
		}

		public FSFileStore2(string baseDir, string userDir) : this(baseDir, userDir, string.Empty)
		{
		}

		/// <summary>
		/// Puts the restore launcher beside the backups, so that they can be restored on a computer
		/// without the product.
		/// </summary>
		public void PutOneClickRestoreExe()
		{
			// Copies the launcher from the configuration folder into mBaseDir, overwriting any
			// earlier copy. If the launcher is missing, nothing is copied and no error is raised.
			string launcher = ConfigManager.Instance.PathToConfig("GartelixRestoreLauncher.exe");
			if (File.Exists(launcher))
				File.Copy(launcher, Path.Combine(mBaseDir, Path.GetFileName(launcher)), true);
		}

		/// <summary>
		/// The store counts as connected exactly when mBaseDir exists; any exception from the check
		/// leaves it disconnected rather than propagating.
		/// </summary>
		protected override void DoConnect()
		{
			try
			{
				mConnected = LongPathDirectory.Exists(mBaseDir);
				DBG.VERBOSE("FSFileStore2::DoConnect - LongPathDirectory.Exists");

			}
			catch
			{
				mConnected = false;
				DBG.VERBOSE("FSFileStore2::DoConnect - mConnected is false");
			}
		}

		/// <summary>
		/// Only clears the flag; there is no handle or session to release.
		/// </summary>
		protected override void DoDisconnect()
		{
			mConnected = false;
		}

		/// <summary>
		/// Checks mUserDir rather than mBaseDir, so a ping fails when this user's folder is gone
		/// even if the base folder remains. Only IOExceptions are turned into false; other
		/// exceptions reach the caller.
		/// </summary>
		protected override bool DoPing()
		{
			try
			{
				bool result = LongPathDirectory.Exists(mUserDir);
				return result;
			}
			catch (IOException ex)
			{
				DBG.ERROR("### FSFileStore2::DoPing() - " + ex.ToString());
			}
			return false;
		}

		/// <summary>
		/// Reconnects first so mConnected is current. The result is 0 both when the base folder is
		/// missing and when its root is a network drive, so callers cannot tell those cases apart.
		/// </summary>
		protected override ulong DoGetAvailableSpace()
		{
			try
			{
				DoConnect();
				if (mConnected)
				{
					MDriveInfo driveInfo = new MDriveInfo(Path.GetPathRoot(mBaseDir));
					if (driveInfo.DriveType == MDriveInfo.DeviceType.Network)
					{
						// Do NOT connect to a network drive.  This might very well be mapped
						//	as different credentials on the client machine, and would pop up a 
						//	dialog - which would surely need to be closed by the user.  
						this.DoDisconnect();
						return 0;
					}
					return driveInfo.FreeSpace;
				}
				return 0;
			}
			catch (IOException ex)
			{
				DBG.ERROR("### FSFileStore2::DoGetAvailableSpace() - " + ex.ToString());
				throw MapIOExceptionToStoreException(ex);
			}
		}

		/// <summary>
		/// Returns null when the base folder is missing or on a network drive. Otherwise used space
		/// is capacity minus free space; for example, a 500 GB drive with 120 GB free reports 380
		/// GB used.
		/// </summary>
		protected override SpaceInfo DoGetSpaceInfo()
		{
			SpaceInfo result = null;
			try
			{
				DoConnect();
				if (mConnected)
				{
					MDriveInfo driveInfo = new MDriveInfo(Path.GetPathRoot(mBaseDir));
					if (driveInfo.DriveType == MDriveInfo.DeviceType.Network)
					{
						// Do NOT connect to a network drive.  This might very well be mapped
						//	as different credentials on the client machine, and would pop up a 
						//	dialog - which would surely need to be closed by the user.  
						this.DoDisconnect();
						return null;
					}

					result = new SpaceInfo(ProviderDestinationStatus.Available, 
						true, driveInfo.FreeSpace, driveInfo.Capacity - driveInfo.FreeSpace, 0);
				}
			}
			catch (IOException ex)
			{
				DBG.ERROR("### FSFileStore2::DoGetAvailableSpace() - " + ex.ToString());
				throw MapIOExceptionToStoreException(ex);
			}

			return result;
		}

		/// <summary>
		/// Unlike the two methods above, this neither calls DoConnect nor skips network drives; it
		/// queries the drive root of mBaseDir directly.
		/// </summary>
		protected override ulong DoGetUsedSpace()
		{
			ulong used = ulong.MaxValue;
			try
			{
				MDriveInfo driveInfo = new MDriveInfo(Path.GetPathRoot(mBaseDir));
				used = driveInfo.Capacity - driveInfo.FreeSpace;
				return used;
			}
			catch (IOException ex)
			{
				DBG.ERROR("### FSFileStore2::DoGetUsedSpace() - " + ex.ToString());
				throw MapIOExceptionToStoreException(ex);
			}
		}

		/// <summary>
		/// DoCreateDirectory maps its own IOExceptions, so this catch mainly covers failures of the
		/// existence check.
		/// </summary>
		protected override void EnsurePathExists(string directory)
		{
			try
			{
				if (!LongPathDirectory.Exists(directory))
				{
					DoCreateDirectory(directory);
				}
			}
			catch (IOException ex)
			{
				DBG.ERROR("### FSFileStore2::EnsurePathExists() - path = " + directory + " - " + ex.ToString());
				throw MapIOExceptionToStoreException(ex);
			}
		}

		protected override string AppendPath(string path1, string path2)
		{
			return Path.Combine(path1, path2);
		}

		/// <summary>
		/// Paths that differ only in letter case are treated as the same file and left in place, so
		/// no move is attempted onto the file itself.
		/// </summary>
		protected override void DoMoveFile(string sourceFile, string destFile)
		{
			// Our naturalized id path does not handle all scenarios where followed by the move fx,
			// for example same file with different characters e.g. A < a < Á < á, : vs _
			// of and difference in directory paths, e.g. c:\ vs C:\ which may happen when folders
			// are copied across machines
			if (sourceFile.ToLower() != destFile.ToLower())
			{
				LongPathFile.Move(sourceFile, destFile);
			}
		}

		/// <summary>
		/// Does nothing when the source is absent. Whatever already occupies newPath, whether a
		/// directory (deleted recursively) or a file, is removed first so the move cannot collide.
		/// Any failure is reported as StoreCorruptedException.
		/// </summary>
		private void DoRenameDirectory(string oldPath, string newPath)
		{
			if (!LongPathDirectory.Exists(oldPath))
			{
				return;
			}

			try
			{
				if (LongPathDirectory.Exists(newPath))
				{
					DBG.INFO("FSFileStore2::DoRenameDirectory() - Removing previous store directory at: " + newPath);
					LongPathDirectory.Delete(newPath, true);
				}
				else if (LongPathFile.Exists(newPath))
				{
					DBG.INFO("FSFileStore2::DoRenameDirectory() - Removing previous store file at: " + newPath);
					LongPathFile.Delete(newPath);
				}

				LongPathDirectory.Move(oldPath, newPath);
			}
			catch (Exception ex)
			{
				DBG.ERROR("### FSFileStore2::DoRenameDirectory() - source = " + oldPath + ", dest = " + newPath + " - " + ex.ToString());
				throw new StoreCorruptedException(string.Empty, ex);
			}
		}

		/// <summary>
		/// Handles three cases. Names equal apart from case go through a temporary "_ren_" sibling,
		/// which lets the case change take effect. With no PTL files the folder is simply renamed.
		/// Otherwise the folder is merged into an existing target while the PTL files are kept.
		/// </summary>
		protected override void DoMoveDirectory(string oldStore, string newStore)
		{
			if (string.Compare(oldStore, newStore, true) == 0)
			{
				try
				{
					if (LongPathDirectory.Exists(oldStore))
					{
						string parentPath = LongPathDirectory.GetParent(oldStore);
						string tempDir = Path.Combine(parentPath, "_ren_");
						// Two moves are needed because a direct move to a name that differs only
						// in case refers to the same folder.
						LongPathDirectory.Move(oldStore, tempDir);
						LongPathDirectory.Move(tempDir, newStore);
					}
					MovePTLFiles(oldStore, newStore);
				}
				catch (Exception ex)
				{
					DBG.ERROR("### FSFileStore2::DoMoveDirectory() - source = " + oldStore + ", dest = " + newStore + " - " + ex.ToString());
					throw new StoreCorruptedException(string.Empty, ex);
				}
				return;
			}

			// MovePTLFiles runs before the folder moves. The merge below relies on the returned
			// StoreLocation values pointing inside newStore.
			StoreFileInstance[] PTLFiles = MovePTLFiles(oldStore, newStore);
			if (PTLFiles.Length == 0)
			{
				DoRenameDirectory(oldStore, newStore);
				return;
			}

			if (!LongPathDirectory.Exists(oldStore))
			{
				return;
			}

			if (!LongPathDirectory.Exists(newStore))
			{
				// With no existing target, an old folder left empty by the PTL move is deleted
				// instead of being moved.
				string[] remainigFiles = EnumAllFiles(oldStore);
				if (remainigFiles.Length == 0)
				{
					LongPathDirectory.Delete(oldStore, true);
				}
				else
				{
					LongPathDirectory.Move(oldStore, newStore);
				}
				return;
			}

			// The existing target is set aside as "_ren_" next to oldStore. The old folder then
			// takes its name, and PTL files found in the set-aside copy are moved back into place
			// before the temporary folder is deleted.
			string parentPath2 = LongPathDirectory.GetParent(oldStore);
			string newTempDir = Path.Combine(parentPath2, "_ren_");

			// Move existing to temp
			LongPathDirectory.Move(newStore, newTempDir);

			// Move new existing
			LongPathDirectory.Move(oldStore, newStore);

			foreach (StoreFileInstance sfi in PTLFiles)
			{
				string oldFile = string.Empty;
				string newFile = string.Empty;
				try
				{
					bool BackUpNeeded = false;
					oldFile = RelativeToAbsolutePath(sfi.StoreLocation);
					// The part of oldFile after newStore and its separator is rebased onto the
					// temp folder. For example, with newStore C:\U\B and oldFile
					// C:\U\B\x\1.doc.ptl, the result is C:\U\_ren_\x\1.doc.ptl.
					newFile = Path.Combine(newTempDir, oldFile.Substring(newStore.Length + 1));

					if (LongPathFile.Exists(newFile))
					{
						LongPathFile.Move(newFile, oldFile);
						BackUpNeeded = true;
					}

					// A file's meta file is moved only when the file itself was moved, so each
					// file and its meta stay paired.
					if (BackUpNeeded)
					{
						string fromDCM = GetMetaPathForFile(newFile);
						string toDCM = GetMetaPathForFile(oldFile);

						LongPathFile.Move(fromDCM, toDCM);
					}

				}
				catch (Exception)
				{
					DBG.VERBOSE("### FSFileStore2::DoMoveDirectory() - Error moving store file or its dcm " + newFile + " to " + oldFile);
				}
			}

			LongPathDirectory.Delete(newTempDir, true);

		}

		protected override bool FileExists(string pathToFile)
		{
			try
			{
				return LongPathFile.Exists(pathToFile);
			}
			catch (IOException ex)
			{
				DBG.ERROR("### FSFileStore2::FileExists() - file = " + pathToFile + " - " + ex.ToString());
				throw MapIOExceptionToStoreException(ex);
			}
		}

		protected override bool DirectoryExists(string pathToDir)
		{
			try
			{
				return LongPathDirectory.Exists(pathToDir);
			}
			catch (IOException ex)
			{
				DBG.ERROR("### FSFileStore2::DirectoryExists() - path = " + pathToDir + " - " + ex.ToString());
				throw MapIOExceptionToStoreException(ex);
			}
		}

		/// <summary>
		/// Same check as DirectoryExists; kept as a separate override for callers that pass full
		/// paths.
		/// </summary>
		protected override bool DirectoryFullPathExists(string pathToDir)
		{
			try
			{
				return LongPathDirectory.Exists(pathToDir);
			}
			catch (IOException ex)
			{
				DBG.ERROR("### FSFileStore2::DirectoryExists() - path = " + pathToDir + " - " + ex.ToString());
				throw MapIOExceptionToStoreException(ex);
			}
		}

		/// <summary>
		/// Empties the directory but keeps the directory itself. Each file and subfolder is deleted
		/// on its own, and individual failures are ignored, so the method can return with some
		/// entries left behind.
		/// </summary>
		protected override void CleanDirectory(string pathToDir)
		{
			try
			{
				if (LongPathDirectory.Exists(pathToDir))
				{
					string[] files = LongPathDirectory.GetFiles(pathToDir);
					foreach (string s in files)
					{
						try
						{
							LongPathFile.Delete(s);
						}
						catch { }
					}
					string[] dirs = LongPathDirectory.GetDirectories(pathToDir);
					foreach (string s in dirs)
					{
						try
						{
							LongPathDirectory.Delete(s, true);
						}
						catch { }
					}
				}
			}
			catch (IOException ex)
			{
				DBG.ERROR("### FSFileStore2::CleanDirectory() - path = " + pathToDir + " - " + ex.ToString());
				throw MapIOExceptionToStoreException(ex);
			}
		}

		/// <summary>
		/// Deletes every '*.jim' identifier file in mUserDir; these are the files
		/// ValidStoreDestination looks for. Errors on single files and listing errors are logged or
		/// ignored, never thrown.
		/// </summary>
		protected override void CleanIdentifierFiles()
		{
			try
			{
				string[] id_files = LongPathDirectory.GetFiles(mUserDir, "*.jim");
				foreach (string s in id_files)
					try
					{
						LongPathFile.Delete(s);
						DBG.INFO("FSFileStore2::CleanIdentifierFiles() - Deleted " + s);
					}
					catch { }
			}
			catch (IOException ex)
			{
				DBG.ERROR("### FSFileStore2::CleanIdentifierFiles() - " + ex.ToString());
			}
		}

		protected override void DoCopyFile(string sourceFile, string destFile, string displayFile)
		{
			try
			{
				// The limit depends on the destination drive. The second call with true just
				// before throwing runs only when the file is too big.
				ulong driveMaxFileSize = MDriveInfo.GetDriveMaxFileSize(destFile, false);
				FileInfo sourceInfo = new FileInfo(sourceFile);
				// A source larger than the destination drive allows is rejected with a localized
				// message that includes the size, before any copying starts.
				if (LongPathFile.Exists(sourceFile) && (ulong)sourceInfo.Length > driveMaxFileSize)
				{
					MDriveInfo.GetDriveMaxFileSize(destFile, true);
					string size = Formatter.Instance.BytesToKBMBGB((ulong)sourceInfo.Length);
					string sMsg = String.Format(this.resourcesFormStrings.GetString("SizeExceedsDriveFormat.Text"), size);
					throw new FileSizeExceedsDriveFormatException(sMsg);
				}

				if (LongPathFile.Exists(sourceFile))
				{
					DBG.VERBOSE("FSFileStore2::DoCopyFile() - Start copying file " + sourceFile);
					// The destination's parent folder is created on demand. A missing source is
					// only logged, so the caller sees no error.
					if (!Directory.Exists(Path.GetDirectoryName(destFile)))
					{
						DBG.VERBOSE("FSFileStore2::DoCopyFile() - Creating directory: " + Path.GetDirectoryName(destFile));
						LongPathDirectory.CreateDirectory(Path.GetDirectoryName(destFile));
					}
					// CopyCallback runs during the copy to report progress and to slow down while
					// the product is backed off.
					FileRoutines.CopyFile(sourceInfo, new FileInfo(destFile), new FileInfo(displayFile), CopyFileOptions.None,
						new CopyFileCallback(this.CopyCallback));
					DBG.VERBOSE("FSFileStore2::DoCopyFile() - File copied - source " + sourceFile + ", dest = " + destFile);

					DBG.VERBOSE("FSFileStore2::DoCopyFile() - File copied - source " + sourceFile + ", dest = " + destFile);
				}
				else
				{
					DBG.VERBOSE("FSFileStore2::DoCopyFile() - file doesn't exist -  " + sourceFile);
				}
			}
			catch (IOException ex)
			{
				DBG.ERROR("### FSFileStore2::DoCopyFile() - source = " + sourceFile + ", dest = " + destFile + " - " + ex.ToString());
				throw MapIOExceptionToStoreException(ex);
			}
			catch (Exception ex)
			{
				DBG.ERROR("### FSFileStore2::DoCopyFile() - source = " + sourceFile + ", dest = " + destFile + " - " + ex.ToString());
				throw;
			}
		}

		/// <summary>
		/// Works for both a file and a directory source. Whatever is at destPath is removed first,
		/// and a source that does not exist is silently ignored.
		/// </summary>
		protected override void DoRename(string sourcePath, string destPath)
		{
			try
			{
				if (LongPathFile.Exists(sourcePath))
				{
					if (LongPathFile.Exists(destPath))
					{
						DBG.VERBOSE("FSFileStore2::DoRename() - Removing previous store file at: " + destPath);
						LongPathFile.Delete(destPath);
					}
					else if (LongPathDirectory.Exists(destPath))
					{
						DBG.VERBOSE("FSFileStore2::DoRename() - Removing previous store directory at: " + destPath);
						LongPathDirectory.Delete(destPath, true);
					}

					LongPathFile.Move(sourcePath, destPath);
					DBG.VERBOSE("FSFileStore2::DoRename() - Moved " + sourcePath + " to " + destPath);
				}
				else if (LongPathDirectory.Exists(sourcePath))
				{
					if (LongPathFile.Exists(destPath))
					{
						DBG.VERBOSE("FSFileStore2::DoRename() - Removing previous store file at: " + destPath);
						LongPathFile.Delete(destPath);
					}
					else if (LongPathDirectory.Exists(destPath))
					{
						DBG.VERBOSE("FSFileStore2::DoRename() - Removing previous store directory at: " + destPath);
						LongPathDirectory.Delete(destPath, true);
					}

					LongPathDirectory.Move(sourcePath, destPath);
					DBG.VERBOSE("FSFileStore2::DoRename() - Moved " + sourcePath + " to " + destPath);
				}
			}
			catch (IOException ex)
			{
				DBG.ERROR("### FSFileStore2::DoRename() - source = " + sourcePath + ", dest = " + destPath + " - " + ex.ToString());
				throw MapIOExceptionToStoreException(ex);
			}
		}

		/// <summary>
		/// Deleting a file that is not there is not an error.
		/// </summary>
		protected override void DoRemoveFile(string filePath)
		{
			try
			{
				if (LongPathFile.Exists(filePath))
					LongPathFile.Delete(filePath);
			}
			catch (IOException ex)
			{
				DBG.ERROR("### FSFileStore2::DoRemoveFile() - file = " + filePath + " - " + ex.ToString());
				throw MapIOExceptionToStoreException(ex);
			}
		}

		protected override long DoPutFile(Stream s, string destPath)
		{
			try
			{
				return WriteStreamToFile(s, destPath);
			}
			catch (IOException ex)
			{
				// Failures writing the "lastbackuptime.lbt" marker are not fatal; they are
				// swallowed and reported as 0 bytes written.
				if (!destPath.EndsWith("lastbackuptime.lbt"))
				{
					DBG.ERROR("### FSFileStore2::DoPutFile() - dest = " + destPath + " - " + ex.ToString());
					throw MapIOExceptionToStoreException(ex);
				}
				return 0;
			}
		}

		/// <summary>
		/// The copy goes through CyviZoManager, with progress reported through DoNotifyProgress.
		/// For the "lastbackuptime.lbt" marker, shadow-copy and IO failures are swallowed and 0 is
		/// returned.
		/// </summary>
		protected override long DoPutOutlookFile(string filePath, string destPath)
		{
			long bytesTransferred = 0;
			try
			{
				bytesTransferred = CyviZoManager.Instance.StartCopy(filePath, destPath,
					new CyviZoManager.ProgressDelegate(this.DoNotifyProgress));
			}
			catch (VolumeShadowCopyInUseException volume_ex)
			{
				if (!destPath.EndsWith("lastbackuptime.lbt"))
				{
					DBG.ERROR("### FSFileStore2::DoPutOutlookFile() - dest = " + destPath + " - " + volume_ex.ToString());
					throw volume_ex;
				}
			}
			catch (IOException ex)
			{
				if (!destPath.EndsWith("lastbackuptime.lbt"))
				{
					DBG.ERROR("### FSFileStore2::DoPutOutlookFile() - dest = " + destPath + " - " + ex.ToString());
					throw MapIOExceptionToStoreException(ex);
				}
			}
			catch (Exception ex)
			{
				DBG.ERROR("### FSFileStore2::DoPutOutlookFile() - file = " + filePath + " - " + ex.ToString());
				throw ex;
			}
			return bytesTransferred;
		}

		/// <summary>
		/// Streams the stored file into the caller's stream; the caller keeps ownership of that
		/// stream and it is not closed here.
		/// </summary>
		protected override void DoGetFile(string filePath, Stream outputStream)
		{

			try
			{
				ReadStreamForFile(filePath, outputStream);

			}
			catch (IOException ex)
			{
				DBG.ERROR("### FSFileStore2::DoGetFile() - File = " + filePath + " - " + ex.ToString());
				throw MapIOExceptionToStoreException(ex);
			}

		}

		/// <summary>
		/// Returns the names of current files, not meta files. For paths over 235 characters, names
		/// come from the manifest and are given a ".ptl.dcm" suffix so the same stripping applies.
		/// Instance meta files matching mInstanceName are skipped.
		/// </summary>
		protected override string[] DoEnumFiles(string storePath)
		{
			var tmp = new ArrayList(100);
			try
			{
				bool HasLongPath = false;
				string[] fileArray = new string[] { };

				// For short paths, a folder holding "a.txt.dcm" yields "a.txt". A missing folder
				// yields an empty array.
				if (storePath.Length > 235)
				{
					string clientPath = ConvertStorePathToClientPath(storePath);
					ArrayList allFiles = new ArrayList();

					FileInstance[] longPathFiles = EnumFilesFromManifest(clientPath);
					foreach (FileInstance fi in longPathFiles)
					{
						allFiles.Add(fi.Name + ".ptl.dcm");
					}
					fileArray = (string[])allFiles.ToArray(typeof(string));
					HasLongPath = true;
				}
				else
					if (LongPathDirectory.Exists(storePath))
						fileArray = LongPathDirectory.GetFiles(storePath, "*.dcm");

				foreach (string s in fileArray)
				{
					if (!this.mInstanceName.IsMatch(s))
					{
						string tempPath = Path.GetFileNameWithoutExtension(s);
						// Manifest names carry two extra extensions, ".ptl" and ".dcm", so one
						// more is removed. For example, "a.txt.ptl.dcm" becomes "a.txt.ptl" and
						// then "a.txt".
						if (HasLongPath)
						{
							tempPath = Path.GetFileNameWithoutExtension(tempPath);
						}
						tmp.Add(tempPath);
					}
				}

				return (string[])tmp.ToArray(typeof(string));
			}
			catch (IOException ex)
			{
				DBG.ERROR("### FSFileStore2::DoEnumFiles() - path = " + storePath + " - " + ex.ToString());
				throw MapIOExceptionToStoreException(ex);
			}
		}


		protected override void DoAddRef(string storeFile)
		{
			lock (mSyncRoot)
			{
				var bLocked = false;
				var lockFile = storeFile + ".lock";
				try
				{
					var retries = 0;
					// Tries up to 10 times, 500 ms apart, or about five seconds in all. If the
					// lock is never obtained, the method returns without changing the count.
					do
					{
						// if lock file is being worked on, then wait
						// otherwise create it
						try
						{
							using(LongPathFile.CreateText(lockFile))
							{
								// Deliberately Left Empty
							}
							bLocked = true;
							break;
						}
						catch(IOException)
						{
							DBG.VERBOSE("FSFileStore2::DoAddRef() - Lock file exists.  Waiting on: " + storeFile);
							Thread.Sleep(500);
						}
					}
					while (++retries < 10);

					if (!bLocked)
					{
						DBG.ERROR("### FSFileStore2::DoAddRef() - Failed to get lock on " + lockFile);
						return;
					}

					// Increment the RefCount
					var patternRef = Path.GetFileName(storeFile) + ".refcount.*";
					var refs = LongPathDirectory.GetFiles(Path.GetDirectoryName(storeFile), patternRef);
					// Only the first matching refcount file is used. For example,
					// "a.doc.refcount.3" is renamed to "a.doc.refcount.4"; with no refcount file,
					// "a.doc.refcount.1" is created.
					if (refs.Length > 0)
					{
						// add one ref to this file
						var oldFileName = LongPath.GetFileName(refs[0]);
						var appStr = oldFileName.Substring(oldFileName.LastIndexOf('.') + 1);
						var currRef = Convert.ToInt32(appStr);
						LongPathFile.Move(refs[0], storeFile + ".refcount." + ++currRef);
					}
					else // create ref
					{
						using(LongPathFile.CreateText(storeFile + ".refcount." + 1))
						{
							// Deliberately left empty
						}
					}
				}
				finally
				{
					if (bLocked)
					{
						try
						{
							LongPathFile.Delete(lockFile);
						}
						catch(IOException)
						{
							DBG.ERROR("### FSFileStore2::DoAddRef() - Failed to release lock on " + lockFile);
						}
					}
				}
			}
		}

		/// <summary>
		/// Uses the same lock-file protocol as DoAddRef. For example, refcount.3 becomes
		/// refcount.2. At refcount.1 with removeIfLastRef set, both the refcount file and the store
		/// file are deleted; without it, the file is renamed to refcount.0.
		/// </summary>
		protected override void DoSubtractRef(string storeFile, Boolean removeIfLastRef)
		{
			lock(mSyncRoot)
			{
				var bLocked = false;
				var lockFile = storeFile + ".lock";
				try
				{
					var retries = 0;
					do
					{
						// if lock file is being worked on, then wait
						// otherwise create it
						try
						{
							using(LongPathFile.CreateText(lockFile))
							{
								// Deliberately Left Empty
							}
							bLocked = true;
							break;
						}
						catch(IOException)
						{
							DBG.VERBOSE("FSFileStore2::DoSubtractRef() - Lock file exists.  Waiting on: " + storeFile);
							Thread.Sleep(500);
						}
					}
					while (++retries < 10);

					if (!bLocked)
					{
						DBG.ERROR("### FSFileStore2::DoSubtractRef() - Failed to get lock on " + lockFile);
						return;
					}

					var patternRef = Path.GetFileName(storeFile) + ".refcount.*";
					var refs = LongPathDirectory.GetFiles(Path.GetDirectoryName(storeFile), patternRef);
					var currRef = 0;
					if (refs.Length > 0)
					{
						var oldFileName = LongPath.GetFileName(refs[0]);
						var appStr = oldFileName.Substring(oldFileName.LastIndexOf('.') + 1);
						currRef = Convert.ToInt32(appStr);
						--currRef;
						if (currRef == 0 && removeIfLastRef != false)
						{
							LongPathFile.Delete(refs[0]);
						}
						else
						{
							LongPathFile.Move(refs[0], storeFile + ".refcount." + currRef);
						}
					}
					else
					{
						DBG.ERROR("### FSFileStore2::DoSubtractRef() - Tried to decrement 0 refcount");
					}

					if (currRef == 0)
					{
						if (removeIfLastRef)
						{
							// remove file
							try
							{
								LongPathFile.Delete(storeFile);
							}
							catch(IOException ex)
							{
								DBG.ERROR("### FSFileStore2::DoSubtractRef() - " + ex.ToString());
							}
						}
					}
				}
				finally
				{
					if (bLocked)
					{
						try
						{
							LongPathFile.Delete(lockFile);
						}
						catch (IOException)
						{
							DBG.ERROR("### FSFileStore2::DoSubtractRef() - Failed to release lock on " + lockFile);
						}
					}

				}
			}
		}

		protected override void DoCreateDirectory(string dirPath)
		{
			try
			{
				LongPathDirectory.CreateDirectory(dirPath);
			}
			catch (IOException ex)
			{
				DBG.ERROR("### FSFileStore2::DoCreateDirectory() - path = " + dirPath + " - " + ex.ToString());
				throw MapIOExceptionToStoreException(ex);
			}
		}

		/// <summary>
		/// The single-argument form always deletes recursively.
		/// </summary>
		protected override void DoRemoveDirectory(string dirPath)
		{
			DoRemoveDirectory(dirPath, true);
		}

		protected override void DoRemoveDirectory(string dirPath, bool recursive)
		{
			try
			{
				if (LongPathDirectory.Exists(dirPath))
					LongPathDirectory.Delete(dirPath, recursive);
			}
			catch (DirectoryNotFoundException)
			{ }
			catch (IOException ex)
			{
				DBG.ERROR("### FSFileStore2::DoRemoveDirectory() - path = " + dirPath + " - " + ex.ToString());
				throw MapIOExceptionToStoreException(ex);
			}
		}

		/// <summary>
		/// Lists subfolder names and always hides "_temp". "_dcm" is hidden only for unencrypted
		/// stores; for encrypted stores it is listed like any other folder. Names are compared
		/// without regard to case.
		/// </summary>
		protected override string[] DoEnumDirectories(string storePath)
		{
			var tmp = new ArrayList(100);
			try
			{
				if (LongPathDirectory.Exists(storePath))
				{
					foreach (string s in LongPathDirectory.GetDirectories(storePath))
					{
						string path = LongPath.GetFileName(s);
						if (IsEncrypted())
						{
							if (String.Compare(path, "_temp", true) != 0)
							{
								tmp.Add(path);
							}
						}
						else
						{
							if (String.Compare(path, "_temp", true) != 0 && String.Compare(path, "_dcm", true) != 0)
							{
								tmp.Add(path);
							}
						}
					}
				}

				return (string[])tmp.ToArray(typeof(string));
			}
			catch (IOException ex)
			{
				DBG.ERROR("### FSFileStore2::DoEnumDirectory() - path = " + storePath + " - " + ex.ToString());
				throw MapIOExceptionToStoreException(ex);
			}
		}

		/// <summary>
		/// Shortens a path over 235 characters by replacing the file name with
		/// "&lt;fileId&gt;&lt;ext&gt;.ptl" and dropping parent folders one at a time. Paths that
		/// are short enough, or that have no file id, come back unchanged.
		/// </summary>
		private string GetLongPathValue(string longPath, Int64 fileId)
		{
			if (longPath.Length <= 235)
			{
				return longPath;
			}
			//Is the clientpath contains the fileid ?
			if (fileId == 0)
			{
				return longPath;
			}
			string fileName = Path.GetFileName(longPath);
			string ptlFile = fileId + Path.GetExtension(longPath) + ".ptl";
			string parentDir = longPath.Substring(0, longPath.Length - fileName.Length - 1);
			string newPath = parentDir + Path.DirectorySeparatorChar + ptlFile;
			// For example, with fileId 42, ...\deep\dirs\report.docx becomes
			// ...\deep\dirs\42.docx.ptl. If that is still too long, "dirs", then "deep" and so on
			// are removed. Trimming stops at mUserDir, so the result can still be over 235.
			while (newPath.Length > 235)
			{
				int parentLastIndex = parentDir.LastIndexOf(Path.DirectorySeparatorChar);
				if (parentLastIndex == -1 || parentLastIndex <= mUserDir.Length)
				{
					//Return the ptl path in user folder only without the directory structure
					return newPath;
				}

				parentDir = parentDir.Substring(0, parentLastIndex);
				newPath = parentDir + Path.DirectorySeparatorChar + ptlFile;
			}
			return newPath;
		}
		/// <summary>
		/// Converts an File instance to an full store path.
		/// </summary>
		/// <param name="fi">File instance to convert</param>
		/// <returns>Return an store path</returns>
		public override string ConvertClientPathToStorePath(FileInstance fi)
		{
			// For example, with mUserDir D:\Store\User, C:\Docs\a.txt maps to
			// D:\Store\User\C_\Docs\a.txt, and a UNC path \\srv\share\f maps to
			// D:\Store\User\srv\share\f. Every colon is replaced, not just the drive colon.
			string clientPath = fi.Name;
			Int64 fileId = fi.FileID;

			StringBuilder storePath = new StringBuilder(clientPath);
			int ix = storePath.ToString().IndexOf(":");

			if (ix > -1)
			{
				// Handle local path
				if (storePath.ToString().StartsWith(this.mUserDir))
				{
					storePath.Remove(0, this.mUserDir.Length);
				}
				else if (this.mUserDir.StartsWith(storePath.ToString()))
				{
					// store path is a sub-set of the userDir.  We can only remove the first part of the
					//	userDir from the storePath.
					string partialDir = Path.GetDirectoryName(storePath.ToString());
					if (partialDir != null)
					{
						storePath.Remove(0, partialDir.Length);
					}
					else // if null, then we can't find the basedir from the user path - this is bad, do a Replace
					{
						storePath.Replace(":", "_"); // can't quite do the DirectorySeparatorChar
					}

				}
				else
				{
					storePath.Replace(":", "_");	// can't quite do the DirectorySeparatorChar
				}
			}

			// Remove   //
			if (storePath.ToString().StartsWith("\\\\")) storePath.Remove(0, 2);

			// Remove first '\' if any
			if (storePath.ToString().StartsWith(Path.DirectorySeparatorChar.ToString()))
				storePath.Remove(0, 1);

			// Add   \ if needed
			if (this.mUserDir.EndsWith(Path.DirectorySeparatorChar.ToString()))
				storePath.Insert(0, this.mUserDir);
			else
				storePath.Insert(0, this.mUserDir + Path.DirectorySeparatorChar);

			// Remove '\' if is  last
			if (storePath.ToString().EndsWith(Path.DirectorySeparatorChar.ToString()))
				storePath.Length -= 1;

			// The store path is built before this length check, so a shortened path keeps the same
			// root and leading folders.
			string newPath = storePath.ToString();
			//Compare the full path to the max windows api path length
			if (newPath.Length > 235)
			{
				newPath = this.GetLongPathValue(newPath, fileId);
			}
			return newPath;
		}
		/// <summary>
		/// Converts the store path instance to an clientpath.
		/// </summary>
		/// <param name="storePath">Store path to convert</param>
		/// <returns>Return an clientpath instance</returns>
		public override string ConvertStorePathToClientPath(string storePath)
		{
			// Reverses ConvertClientPathToStorePath. storePath must begin with mUserDir followed
			// by a separator and at least two more characters; otherwise the prefix check or
			// Substring throws.
			string clientPath = storePath;
			if (!clientPath.StartsWith(this.mUserDir))
			{
				throw new ArgumentException("Invalid path passed to ConvertStorePathToClientPath: " + clientPath);
			}

			// remove mUserDir & first '\'
			clientPath = clientPath.Substring(this.mUserDir.Length + 1);

			StringBuilder tmpPath = new StringBuilder(clientPath);

			// An underscore at index 1 marks a drive letter. Only that underscore is turned back
			// into a colon, so D:\Store\User\C_\Docs\a.txt gives C:\Docs\a.txt. Anything else is
			// taken as a UNC path and gets "\\" in front.
			if (clientPath.Substring(1).StartsWith("_"))
			{
				tmpPath.Replace("_", ":", 1, 1);
			}
			else if (!clientPath.StartsWith(@"\\"))
			{
				tmpPath.Insert(0, @"\\");
			}


			return tmpPath.ToString();
		}

		/// <summary>
		/// Lists the meta files for one stored file: its timestamped instance metas, their hidden
		/// dot-prefixed copies, and the current meta. After the final Reverse, the current meta
		/// comes first.
		/// </summary>
		protected override string[] DoEnumInstanceMetaFiles(string filePath)
		{
			var tmp = new ArrayList(100);
			try
			{
				string fileName = Path.GetFileNameWithoutExtension(filePath);
				string extension = Path.GetExtension(filePath);
				// For a long-path file like "42.docx.ptl", the name becomes "42" and the extension
				// ".docx.ptl", giving the pattern "42@*.docx.ptl.dcm". A plain "a.txt" gives
				// "a@*.txt.dcm".
				if (filePath.EndsWith(".ptl"))
				{
					fileName = Path.GetFileNameWithoutExtension(fileName);
					extension = Path.GetExtension(filePath.Substring(0, filePath.Length - 4)) + ".ptl";
				}

				StringBuilder pattern = new StringBuilder();
				pattern.AppendFormat("{0}@*{1}{2}", fileName, extension, ".dcm");

				string dirName = GetDirectoryName(filePath);
				string[] files = LongPathDirectory.GetFiles(dirName, pattern.ToString());
				foreach (string s in files)
				{
					string fullPath = AppendPath(dirName, s);
					tmp.Add(fullPath);
				}

				pattern = new StringBuilder();
				//Add the hiddenfile prefix infront of the name
				pattern.AppendFormat(".{0}@*{1}{2}", fileName, extension, ".dcm");

				files = LongPathDirectory.GetFiles(dirName, pattern.ToString());
				foreach (string s in files)
				{
					string fullPath = AppendPath(dirName, s);
					// A path found by both patterns is added only once.
					if (!tmp.Contains(fullPath))
						tmp.Add(fullPath);
				}

				StringBuilder sb = new StringBuilder();
				sb.AppendFormat("{0}{1}", filePath, ".dcm");
				string fdcm = sb.ToString();

				// 7.0.1.1 if external backup is on and dcm folder is created, check 
				// dcm folder, instead of mUserDir folder
				if (bDcmFolderExists && !fdcm.StartsWith(this.mDcmDir))
				{
					fdcm = fdcm.Replace(mUserDir, mDcmDir);
				}
				// If the plain meta file is absent, the hidden variant with a dot before the file
				// name is tried instead.
				if (!LongPathFile.Exists(fdcm) && !fdcm.StartsWith("."))
				{
					string hiddenfdcm = Path.GetFileName(fdcm);
					fdcm = Path.GetDirectoryName(fdcm);
					fdcm = Path.Combine(fdcm, "." + hiddenfdcm);
				}

				if (LongPathFile.Exists(fdcm))
				{
					string fullPath = AppendPath(LongPath.GetDirectoryName(fdcm), LongPath.GetFileName(fdcm));
					tmp.Add(fullPath);
				}

				tmp.Reverse();
				return (string[])tmp.ToArray(typeof(string));
			}
			catch (IOException ex)
			{
				DBG.ERROR("### FSFileStore2::DoEnumInstanceMetaFiles() - path = " + filePath + " - " + ex.ToString());
				throw MapIOExceptionToStoreException(ex);
			}
		}

		protected override string GetDirectoryName(string filePath)
		{
			try
			{
				string softPath = LongPath.GetDirectoryName(filePath);
				return softPath;
			}
			catch (IOException ex)
			{
				DBG.ERROR("### FSFileStore2::GetDirectoryName() - path = " + filePath + " - " + ex.ToString());
				throw MapIOExceptionToStoreException(ex);
			}
		}

		/// <summary>
		/// Uses FileInfo rather than the long-path helpers, so it shares the ordinary path-length
		/// limits.
		/// </summary>
		protected override DateTime GetFileDateTime(string filePath)
		{
			FileInfo info = new FileInfo(filePath);
			return info.LastWriteTime;
		}

		protected override void SetFileDateTime(string filePath, System.DateTime dt)
		{
			FileInfo info = new FileInfo(filePath);
			info.LastWriteTime = dt;
		}


		protected override string GetFileName(string filePath)
		{
			try
			{
				return LongPath.GetFileName(filePath);
			}
			catch (IOException ex)
			{
				DBG.ERROR("### FSFileStore2::GetFileName() - path = " + filePath + " - " + ex.ToString());
				throw MapIOExceptionToStoreException(ex);
			}
		}

		/// <summary>
		/// The Hidden flag is added to the existing attributes rather than replacing them. Failures
		/// are only logged, so hiding never stops an operation.
		/// </summary>
		protected override void HideFile(string filePath)
		{
			try
			{
				LongPathFile.SetAttributes(filePath, LongPathFile.GetAttributes(filePath) | FileAttributes.Hidden);
			}
			catch { DBG.VERBOSE("### FSFileStore2::HideFile() - Error setting Hidden attribute to file " + filePath); }
		}

		protected override void HideDirectory(string dirPath)
		{
			try
			{
				FileAttributes fa = LongPathDirectory.GetAttributes(dirPath);
				LongPathDirectory.SetAttributes(dirPath, fa | FileAttributes.Hidden);
			}
			catch { DBG.VERBOSE("### FSFileStore2::HideDirectory() - Error setting Hidden attribute to directory " + dirPath); }
		}

		/// <summary>
		/// Adds the System flag while keeping the other attributes. Errors are logged, not thrown.
		/// </summary>
		protected override void MarkSystemDir(string dirPath)
		{
			try
			{
				FileAttributes fa = LongPathDirectory.GetAttributes(dirPath);
				LongPathDirectory.SetAttributes(dirPath, fa | FileAttributes.System);
			}
			catch { DBG.VERBOSE("### FSFileStore2::MarkSystemDir() - Error setting System attribute to directory " + dirPath); }
		}

		/// <summary>
		/// Proves the destination is writable by creating and removing a folder with a random name
		/// inside mUserDir. If mUserDir did not exist beforehand, mUserDir itself is removed so
		/// validation leaves no trace.
		/// </summary>
		protected override void DoValidate()
		{
			Thread.CurrentThread.CurrentUICulture = ci;
			try
			{
				EnsureConnected();
				string path = LongPath.Combine(this.mUserDir, new Random().Next().ToString());
				var bCreated = false;

				if (Directory.Exists(mUserDir)) bCreated = true;
				DoCreateDirectory(path);
				if (bCreated) DoRemoveDirectory(path);
				else DoRemoveDirectory(mUserDir);
			}
			catch (UnauthorizedAccessException ex)
			{
				throw new Galvilix.Utility.ConfigurationException(ex.Message, ex);
			}
			catch (OutOfSpaceException ex)
			{
				DBG.ERROR("### FSFileStore2::DoValidate() - Out of space at destination - " + ex.Message);
				throw new Galvilix.Utility.ConfigurationException(resourcesFormStrings.GetString("FileStoreFull.Text"), ex);
			}
			catch (IOException ex)
			{
				throw new Galvilix.Utility.ConfigurationException(resourcesFormStrings.GetString("CannotWriteToDest.Text"), ex);
			}
			catch (Exception ex)
			{
				throw new Galvilix.Utility.ConfigurationException(resourcesFormStrings.GetString("UnknownError.Text"), ex);
			}
		}

		/// <summary>
		/// Pauses 500 ms per callback while the product is backed off, which slows the copy. It
		/// then reports a percentage and always lets the copy continue.
		/// </summary>
		private CopyFileCallbackAction CopyCallback(FileInfo source, FileInfo destination, Object state, Int64 totalFileSize, Int64 totalBytesTransferred)
		{

			if (BackedOff.Instance.IsBackedOff())
			{
				Thread.Sleep(500);
			}

			// For example, 50 of 200 bytes gives 25. Zero bytes transferred, or a finished copy,
			// reports 100.
			int num = 100;
			if ((totalBytesTransferred > 0) && (totalBytesTransferred < totalFileSize))
			{
				num = (int)((totalBytesTransferred * 100L) / totalFileSize);
			}

			DoNotifyProgress(source.FullName, source.Length, num);

			return CopyFileCallbackAction.Continue;
		}

		/// <summary>
		/// Works from the base class's current-transfer fields and does nothing when no file name
		/// or length is set. For example, 2 MB of 8 MB is 25 percent.
		/// </summary>
		private void DoTransferProgress(object sender, Int64 bytesTransferred)
		{
			if ((mCurrentTransferFileName.Length == 0) || (mCurrentTransferFileLength == 0))
			{
				return;
			}

			int num = (int)((bytesTransferred * 100L) / mCurrentTransferFileLength);

			// Report at most once per second
			if (num > mCurrentTransferFileProgress)
			{
				TimeSpan time = System.DateTime.Now - mCurrentTransferFileStartTime;
				// Skips the case where the first report would already be 100, so a file written in
				// one step produces no report here.
				if ((mCurrentTransferFileProgress != 0) || (num != 100))
				{
					if (time > TimeSpan.FromSeconds(1))
					{
						DoNotifyProgress(mCurrentTransferFileName, mCurrentTransferFileLength, num);
						mCurrentTransferFileProgress = num;
					}
				}
			}
		}

		// Copies the stream to-destination
		private long WriteStreamToFile(Stream inputStream, string destFile)
		{
			// Uses a 128 KB buffer for both reads and the file stream. Any existing destination
			// file is deleted first, and the return value is the total number of bytes written.
			byte[] buffer = new byte[131072];
			long num = 0L;
			System.IO.FileStream outputStream = null;
			DateTime time = System.DateTime.Now;

			// If the file exists, delete it
			if (LongPathFile.Exists(destFile))
			{
				DBG.VERBOSE("FSFileStore2::WriteStreamToFile()- File exists, delete file " + destFile);
				LongPathFile.Delete(destFile);
			}

			// Increased the size of the buffer not to slow down the copy process
			using (outputStream = LongPathFile.Create(destFile, 131072))
			{
				DBG.VERBOSE("FSFileStore2::WriteStreamToFile()- Start streaming file " + destFile);
				outputStream.SetLength(0);
				int count;
				while (true)
				{

					count = inputStream.Read(buffer, 0, buffer.Length);
					if (count == 0)
					{
						break;
					}

					num += count;

					// If the data volume is full, truncate and close the file before rethrowing
					try
					{
						outputStream.Write(buffer, 0, count);
						DoTransferProgress(this, num);
					}
					catch (IOException ex)
					{
						DBG.VERBOSE("FSFileStore2::WriteStreamToFile()- Error streaming file " + destFile + " - " + ex.ToString());
						// Truncating before closing keeps a half-written file from holding disk
						// space after a failed write, for example on a full volume.
						outputStream.SetLength(0);
						outputStream.Close();
						throw;
					}
				}
				outputStream.Flush();
				outputStream.Close();
			}
			DBG.VERBOSE("FSFileStore2::WriteStreamToFile()- Done streaming file " + destFile);
			return num;
		}

		// Copies the file to the origin
		protected void ReadStreamForFile(string sourceFile, Stream outputStream)
		{
			// Copies in 2 KB blocks until Read returns 0. Only the input file is opened and closed
			// here.
			byte[] buffer = new byte[2048];
			int num = 0;
			using (System.IO.FileStream inputStream = LongPathFile.OpenRead(sourceFile))
			{
				while (true)
				{
					int count = inputStream.Read(buffer, 0, buffer.Length);
					if (count == 0)
					{
						break;
					}
					num += count;
					outputStream.Write(buffer, 0, count);
				}
				inputStream.Close();
			}
		}

		/// <summary>
		/// Builds and returns the exception rather than throwing it; callers write "throw
		/// MapIOExceptionToStoreException(ex)".
		/// </summary>
		private FileStoreException MapIOExceptionToStoreException(IOException ioException)
		{
			int hr = Marshal.GetHRForException(ioException);
			FileStoreException ex = null;

			StringBuilder sb = new StringBuilder();

			// PathTooLongException is thrown in some cases
			if (ioException is PathTooLongException)
			{
				ex = new FileStoreException(resourcesFormStrings.GetString("PathTooLongMsg.Text"), ioException);
			}
			else
			{
				// Only the low 20 bits of the HRESULT are compared with the codes below. Any code
				// not listed becomes a plain FileStoreException that keeps the IO message.
				switch ((hr & 0xfffff))
				{
					case 460144: // STANDARD_ERROR_BAD_FILESYSTEM
					case 460145: // STANDARD_ERROR_BAD_FILESYSTEM_POSSIBLE_DATA_LOSS
						sb.AppendFormat(resourcesFormStrings.GetString("FileStoreCorrupt.Text"));
						ex = new StoreCorruptedException(sb.ToString(), ioException);
						break;

					case 458864: // STANDARD_ERROR_NO_SPACE
						DBG.ERROR("### FSFileStore2::MapIOExceptionToStoreException() - Out of space at destination - " + ioException.Message);
						ex = new OutOfSpaceException(resourcesFormStrings.GetString("FileStoreFull.Text"), ioException);
						break;

					case 458784: // STANDARD_ERROR_SHARING_VIOLATION
					case 458785:// STANDARD_ERROR_TOPLEVELLOCK
						ex = new FileLockedException(resourcesFormStrings.GetString("FileLocked.Text"), ioException);
						break;

					case 459988: // STANDARD_ERROR_DEVICENOTAVAILABLE
						ex = new StoreOfflineException(resourcesFormStrings.GetString("FileStoreNotAvail.Text"), ioException);
						break;

					default:
						ex = new FileStoreException(ioException.Message, ioException);
						break;
				}
			}

			return ex;
		}

		/// <summary>
		/// Checks validity of audit/user information in destination.
		/// </summary>
		/// <param name="instanceID">The unique id of the client machine</param>
		/// <returns>True if destination is valid</returns>
		public override bool ValidStoreDestination(string instanceID)
		{
			// Every exception, including the disposed check thrown inside this try, is logged and
			// yields false. A disposed store is therefore reported as an invalid destination
			// rather than raising an error.
			bool validDest = false;
			try
			{

				if (this.IsDisposed)
				{
					throw new ObjectDisposedException("Object Disposed");
				}
				// The destination is valid only if "<instanceID>.jim" exists in mUserDir;
				// CleanIdentifierFiles deletes these files.
				string strInstancePath = AppendPath(mUserDir, instanceID + @".jim");

				validDest = FileExists(strInstancePath);

				if (validDest)
				{
					DBG.VERBOSE("FSFileStore2::ValidStoreDestination() - " + strInstancePath + " exists");
				}
				else
				{
					DBG.ERROR("### FSFileStore2::ValidStoreDestination() - " + strInstancePath + " does not exist");
				}
			}
			catch (Exception ex)
			{
				DBG.ERROR("### FSFileStore2::ValidStoreDestination() - instanceID = " + instanceID + " - " + ex.ToString());
			}
			return validDest;
		}

		public override string GetDefaultOLFile()
		{
			return OLUtility.GetOutlookInfo(OLUtility.OLProfile.BACKUP_FILE);
		}

		/// <summary>
		/// Dispose of contained resources.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			// BUG FIX 4504 - This is a class that will be used remotely 
			// via .NET remoting, so we need to guard against multiple dispose calls
			if (!this.IsDisposed)
				this.IsDisposed = true;	// We don't have any "Items"/members to dispose of at this point

			// Errors from the base class are logged and not rethrown, so Dispose does not throw
			// from here.
			try
			{
				base.Dispose(disposing);
			}
			catch (Exception ex)
			{
				DBG.ERROR("### FSFileStore2::Dispose() - " + ex.ToString());
			}
		}

	} //class
} //namespace

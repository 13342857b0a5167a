/*
 * Implements a sync file store over the local file system, with a left and a right base directory
 * (local folders, drives or shares) served through overrides of the base store's Do* hooks. Most
 * file and directory work goes through the LongPath helpers, and most methods turn an IOException
 * into a typed store exception via MapIOExceptionToStoreException, whose messages come from the
 * FormStrings resources in the UI culture the constructors set. Connection state lives in
 * mConnected: DoConnect sets it only when both base directories exist, and DoGetAvailableSpace
 * reconnects before measuring. Per-job .jim marker files under a drive's _Gartelix\AutoSync folder
 * record the left and right folders, and the Jim and ValidStoreDestination methods read or rewrite
 * them. FTPConfigurations is a separate holder for FTP connection values.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Management;
using System.Timers;
using Galvilix.EvriMex.DataAccess;
using Galvilix.Utility;
using XMLSettings;
using CyviZo;

namespace Galvilix.EvriMex
{
    /// <summary>
    /// This type of store can point to local drives, local directories or even network shares.
    /// </summary>
    [CLSCompliant(false)]
    public class FSFileStoreSync : RewritableFileStoreSync
    {

        /// <summary>
        /// Resource lookup over the FormStrings table of this assembly;
        /// MapIOExceptionToStoreException takes its user-facing error texts from here, resolved
        /// against the thread's current UI culture.
        /// </summary>
        private System.Resources.ResourceManager resourcesFormStrings =
                            new System.Resources.ResourceManager ("Galvilix.EvriMex.FormStrings", System.Reflection.Assembly.GetExecutingAssembly() );
        /// <summary>
        /// Culture built from the branding language with useUserOverride false, so the user's
        /// customized regional settings are not applied on top of it.
        /// </summary>
        private System.Globalization.CultureInfo ci = new System.Globalization.CultureInfo( Galvilix.Utility.Branding.Instance.Language, false );
				/// <summary>
				/// Matches any text containing '@' followed by a timestamp shaped like
				/// dddd-dd-ddTdd;dd;dd (semicolons instead of colons) and captures that timestamp
				/// as group 1.
				/// </summary>
				private System.Text.RegularExpressions.Regex mInstanceName = new System.Text.RegularExpressions.Regex(@"^.*@(\d\d\d\d-\d\d-\d\dT\d\d;\d\d;\d\d).*$", System.Text.RegularExpressions.RegexOptions.Compiled | System.Text.RegularExpressions.RegexOptions.IgnoreCase);

        public FSFileStoreSync(string leftBaseDir, string rightBaseDir) : 
					base (leftBaseDir, rightBaseDir)
        {
					// Sets the UI culture of the constructing thread only, so resource strings
					// fetched later on this thread come out in the branding language.
					System.Threading.Thread.CurrentThread.CurrentUICulture = ci;
        }

        public FSFileStoreSync(string leftBaseDir, string rightBaseDir, string jobId) :
          base(leftBaseDir, rightBaseDir, jobId)
        {
          // Same culture setup as the two-argument constructor; the job id is only passed on to
          // the base.
          System.Threading.Thread.CurrentThread.CurrentUICulture = ci;
        }




        #region RawStore implementation

        /// <summary>
        /// Both base directories must exist for the store to count as connected; the &amp;&amp;
        /// short-circuits, so the right side is not probed when the left one is missing.
        /// </summary>
        protected override void DoConnect()
        {
            try
            {
              // Any exception during the probe leaves the store disconnected instead of
              // propagating.
              mConnected = DoConnect(mLeftBaseDir) && DoConnect(mRightBaseDir);
            }
            catch (Exception)
            {
              mConnected = false;
            }
        }

        /// <summary>
        /// Reports whether one directory is reachable; every failure, including an exception from
        /// the existence check, yields false.
        /// </summary>
        protected override bool DoConnect(string dirPath)
        {
          bool retVal = false;
          try
          {
              retVal = LongPathDirectory.Exists(dirPath);
          }
          catch (Exception)
          {
            retVal = false;
          }
          return retVal;
        }

        protected override void DoDisconnect()
        {
            mConnected = false;
        }

        /// <summary>
        /// Checks the two base directories with System.IO.Directory; an I/O or any other error is
        /// logged with both paths and reported as not reachable.
        /// </summary>
        protected override bool DoPing()
        {
            try
            {
                bool retVal = Directory.Exists(mLeftBaseDir);
                bool retVal2 = Directory.Exists(this.mRightBaseDir);
                return retVal && retVal2;
            }

            catch (System.IO.IOException ioError)
            {
                DBG.ERROR("### FSFileStoreSync::DoPing() - Left folder: " + this.mLeftBaseDir + " Right folder: " + this.mRightBaseDir + " Error: " + ioError.ToString());
                return false;
            }
            catch (Exception sysError)
            {
                DBG.ERROR("### FSFileStoreSync::DoPing() - Left folder: " + this.mLeftBaseDir + " Right folder: " + this.mRightBaseDir + " Error: " + sysError.ToString());
                return false;
            }
        }

        /// <summary>
        /// Reconnects first so mConnected reflects the current state of both base directories; a
        /// disconnected store reports 0 free bytes.
        /// </summary>
        protected override ulong DoGetAvailableSpace(string dirPath)
        {
            try
            {
                DoConnect();
                if (mConnected)
                {
                  // The drive is identified by the path root, for example "E:\" for
                  // "E:\Sync\Docs", so free space is that of the whole volume.
                  MDriveInfo di = new MDriveInfo(Path.GetPathRoot(dirPath));
                  // Network drives are not measured: the store disconnects itself and reports 0
                  // free bytes.
                  if (di.DriveType == MDriveInfo.DeviceType.NetworkDrive)
                  {
                    DoDisconnect();
                    return (UInt64) 0;
                  }
                  return di.FreeSpace;
                }
                return (UInt64) 0;
            }
            catch (System.IO.IOException ioError)
            {
                DBG.ERROR(ioError.ToString());
                // Only IOException is mapped to a store exception; other exception types pass
                // through unchanged.
                throw MapIOExceptionToStoreException(ioError);
            }
        }

				/// <summary>
				/// Used space is the volume's capacity minus its free space, for example 500 GB
				/// capacity and 120 GB free give 380 GB used; it covers the whole drive, not just
				/// dirPath.
				/// </summary>
				protected override ulong DoGetUsedSpace(string dirPath) 
				{
          UInt64 UsedBytes = UInt64.MaxValue;
            try
            {
                MDriveInfo di = new MDriveInfo(Path.GetPathRoot(dirPath));

                UsedBytes = (di.Capacity - di.FreeSpace);
                return UsedBytes;
            }
            catch (System.IO.IOException ioError)
            {
                DBG.ERROR(ioError.ToString());
                throw MapIOExceptionToStoreException(ioError);
            }
        }

        /// <summary>
        /// Rewrites the left or right folder stored in a job's marker file so that it points at the
        /// given drive, keeping the rest of the path.
        /// </summary>
        public override void UpdateJimFileInfo(string instanceID, 
					string drive, Utility.SyncSide side) 
				{
	        // A bare letter such as "F" becomes "F:\"; a value already ending in ':' is kept as
	        // is.
	        if (!drive.EndsWith(":"))
					{
	          drive = drive + @":\";
					}
            // Job marker files sit in <drive root>\_Gartelix\AutoSync\<id>.jim, one per job.
            string sAutoSyncDir = Path.Combine(Path.Combine(drive, "_Gartelix"), "AutoSync");
            // Example: drive "F:\" and instance "job1" give "F:\_Gartelix\AutoSync\job1.jim"; when
            // that file is absent nothing is changed.
            string sJimFile = String.Format(@"{0}\{1}.jim", sAutoSyncDir, instanceID);
						string destination = String.Empty;
            if (File.Exists(sJimFile))
            {
              XMLSettings.Settings xsInstMap = new Settings("", sJimFile);
							if (side == Galvilix.EvriMex.Utility.SyncSide.LeftSide)
							{
                destination = xsInstMap.GetSettingStr("LeftSection", "LeftFolder", String.Empty);
								if (destination != null)
								{
								  // Replaces the first drive.Length characters of the stored
								  // folder with the new drive: "E:\Data\Photos" with drive "F:\"
								  // becomes "F:\Data\Photos". A stored value shorter than
								  // drive.Length makes Substring throw
								  // ArgumentOutOfRangeException.
								  destination = Path.Combine(drive, 
										destination.Substring(drive.Length));
                  // Writes the rewritten folder back under the same section and key it was read
                  // from.
                  xsInstMap.SaveSettingStr("LeftSection", "LeftFolder", destination);
								}
							}
							else
							{
                destination = xsInstMap.GetSettingStr("RightSection", "RightFolder", String.Empty);
								if (destination != null)
								{
								  destination = Path.Combine(drive, 
										destination.Substring(drive.Length));
                  // Right-side counterpart of the rewrite above, using RightSection/RightFolder.
                  xsInstMap.SaveSettingStr("RightSection", "RightFolder", destination);
								}
							}
						}
				}

				/// <summary>
				/// Opens a job's marker file as a Settings object for the caller; returns null when
				/// the file does not exist at the expected location.
				/// </summary>
				public override Settings GetJimFileInfo(string jobId, string driveLetter) 
				{
	        if (!driveLetter.EndsWith(":"))
					{
	          // Same drive normalisation as UpdateJimFileInfo: "G" becomes "G:\".
	          driveLetter = driveLetter + @":\";
					}
            string sAutoSyncDir = Path.Combine(Path.Combine(driveLetter, "_Gartelix"), "AutoSync");
            string sJimFile = String.Format(@"{0}\{1}.jim", sAutoSyncDir, jobId);
						string destination = String.Empty;
            Settings xsJimFile = null;

            if (File.Exists(sJimFile))
            {
              xsJimFile = new Settings("", sJimFile);
            }

						return xsJimFile;
				}

				/// <summary>
				/// Accepts rootDir as a store destination only if the marker file on rootDir's own
				/// drive names this same folder for the given side; a missing marker or any
				/// exception yields false.
				/// </summary>
				public override bool ValidStoreDestination(string instanceID, string rootDir, Utility.SyncSide side) 
				{
					bool bRet = false;
					try
					{
		        // The marker is looked up on the root of the folder being checked:
		        // "E:\Sync\Photos" gives "E:\", so the file is
		        // E:\_Gartelix\AutoSync\<instanceID>.jim.
		        string sDriveRoot = Directory.GetDirectoryRoot(rootDir);
				    string sAutoSyncDir = Path.Combine(Path.Combine(sDriveRoot, "_Gartelix"), "AutoSync");
            string sJimFile = String.Format(@"{0}\{1}.jim", sAutoSyncDir, instanceID);
						string destination = String.Empty;
				    if (File.Exists(sJimFile))
				    {
				      XMLSettings.Settings xsInstMap = new Settings("", sJimFile);
						  if (side == Galvilix.EvriMex.Utility.SyncSide.LeftSide)
						  {
                destination = xsInstMap.GetSettingStr("LeftSection", "LeftFolder", String.Empty);
						  }
						  else
						  {
                destination = xsInstMap.GetSettingStr("RightSection", "RightFolder", String.Empty);
						  }
						  // The marker stores the folder with a trailing backslash (CommitConfiguration);
						  // the trailing separator aside, the text must match.
						  if (String.Compare(rootDir.TrimEnd('\\', '/'), destination.TrimEnd('\\', '/'), true) == 0)
						  {
							  bRet = true;
						  }
						  else
						  {
							  DBG.VERBOSE(String.Format("Mismatch destination on {0} folder: {1} != {2}", side, rootDir, destination));
							  bRet = false;
						  }
						}
						else
						{
							DBG.ERROR(String.Format("JIM file is missing: {0}", sJimFile));
						}
					}
					catch (Exception error)
					{
						DBG.ERROR(String.Format("Error: ValidStoreDestination: {0}", error.ToString()));
						bRet = false;
					}
					return bRet;
				}
        /// <summary>
        /// Same check as the three-argument overload, with a second way to pass: when the stored
        /// folder does not match, a non-empty rootDirUNC equal to rootDir (case-insensitive) also
        /// yields true.
        /// </summary>
        public override bool ValidStoreDestination(string instanceID, string rootDir, Utility.SyncSide side, string rootDirUNC)
        {
					bool bRet = false;
					try
					{
		        string sDriveRoot = Directory.GetDirectoryRoot(rootDir);
				    string sAutoSyncDir = Path.Combine(Path.Combine(sDriveRoot, "_Gartelix"), "AutoSync");
            string sJimFile = String.Format(@"{0}\{1}.jim", sAutoSyncDir, instanceID);
						string destination = String.Empty;
				    if (File.Exists(sJimFile))
				    {
				      XMLSettings.Settings xsInstMap = new Settings("", sJimFile);
						  if (side == Galvilix.EvriMex.Utility.SyncSide.LeftSide)
						  {
                destination = xsInstMap.GetSettingStr("LeftSection", "LeftFolder", String.Empty);
						  }
						  else
						  {
                destination = xsInstMap.GetSettingStr("RightSection", "RightFolder", String.Empty);
						  }
						  // First test: stored folder and rootDir compared case-insensitively with
						  // trailing separators ignored.
						  if (String.Compare(rootDir.TrimEnd('\\', '/'), destination.TrimEnd('\\', '/'), true) == 0)
						  {
							  bRet = true;
						  }
						  else if (rootDirUNC != null && rootDirUNC.Length > 0)
						  {
						    // Unlike the first test, this comparison keeps trailing separators.
						    if (String.Compare(rootDir, rootDirUNC, true) == 0)
						    {
							    bRet = true;
						    }
						    else
						    {
							    DBG.VERBOSE(String.Format("Mismatch destination on {0} folder: {1} != {2}", side, rootDir, destination));
							    bRet = false;
						    }
						  }
						  else
						  {
							  DBG.VERBOSE(String.Format("Mismatch destination on {0} folder: {1} != {2}", side, rootDir, destination));
							  bRet = false;
						  }
						}
						else
						{
							DBG.ERROR(String.Format("JIM file is missing: {0}", sJimFile));
						}
					}
					catch (Exception error)
					{
						DBG.ERROR(String.Format("Error: ValidStoreDestination: {0}", error.ToString()));
						bRet = false;
					}
					return bRet;
        }
				#endregion


        #region RewritableFileStore implementation

        /// <summary>
        /// Copies with overwrite through FileRoutines, reporting progress via CopyCallback; a
        /// missing source file is only logged and the method returns without error.
        /// </summary>
        protected override void DoCopyFile(string sourceFile, string destFile, 
					MDriveType sourceDriveType, MDriveType destDriveType)
        {
          try
          {
            if (LongPathFile.Exists(sourceFile))
            {
										DBG.VERBOSE("DoCopyFile: file " + sourceFile);
										// CopyCallback is invoked by the copy routine as bytes
										// move, which lets it throttle and publish progress for
										// this file.
										FileRoutines.CopyFile(new FileInfo(sourceFile), new FileInfo(destFile), CopyFileOptions.Overwrite,
											new CopyFileCallback(CopyCallback));
            }
            else
            {
                DBG.VERBOSE("DoCopyFile: file doesn't exist -  " + sourceFile);
            }
          }
          catch (System.IO.IOException ioError)
          {
            DBG.ERROR("Unable to copy file to " + destFile);
            // I/O failures become typed store exceptions; other failures are logged with the
            // source path and rethrown as they are.
            throw MapIOExceptionToStoreException(ioError);
          }
          catch (Exception err)
          {

            DBG.ERROR(String.Format("DoCopyFile Error on {0} file - {1} ", sourceFile, err.ToString()));
            throw;
          }
        }

        /// <summary>
        /// Creates or truncates the file through LongPathFile with the caller's buffer size; errors
        /// are not mapped here.
        /// </summary>
        protected override System.IO.FileStream DoCreateFile(string file, int bufferSize)
        {
            return LongPathFile.Create(file, bufferSize);
        }

        /// <summary>
        /// Deleting a file that does not exist is a no-op and returns true; an I/O failure is
        /// thrown as a store exception rather than reported through the return value.
        /// </summary>
        protected override bool DoDeleteFile(string file, MDriveType driveType)
        {
            bool retVal = true;
            try
            {
                if (LongPathFile.Exists(file))
                {
                    LongPathFile.Delete(file);
                }
            }
            catch (System.IO.IOException ioError)
            {
                DBG.ERROR(ioError.ToString());
                retVal = false;
                throw MapIOExceptionToStoreException(ioError);
            }
            return retVal;
        }

			/// <summary>
			/// Same as the other DoDeleteFile, but passes moveToRecBin to LongPathFile.Delete to
			/// choose between a recycle-bin move and a permanent delete.
			/// </summary>
			protected override bool DoDeleteFile(string file, bool moveToRecBin, MDriveType driveType)
			{
				bool retVal = true;
				try
				{
					DBG.VERBOSE("FileStoreSync.DoDeleteFile: " + file);
					if (LongPathFile.Exists(file))
					{
						LongPathFile.Delete(file, moveToRecBin);
					}
				}
				catch (System.IO.IOException ioError)
				{
					DBG.ERROR(ioError.ToString());
					retVal = false;
					throw MapIOExceptionToStoreException(ioError);
				}
				return retVal;
			}                

        /// <summary>
        /// Moves a file if it exists; unlike most methods here every exception is caught, logged
        /// and turned into a false return, so callers must check the result.
        /// </summary>
        protected override bool DoMoveFile(string sourceFile, string destFile,
          MDriveType sourceDriveType, MDriveType destDriveType)
        {
            bool retVal = true;
            try
            {
                if (LongPathFile.Exists(sourceFile))
                {
                    LongPathFile.Move(sourceFile, destFile);
                }
            }
            catch (Exception err)
            {
                DBG.ERROR(String.Format("DoMoveFile - Source: {0} destFile: {1} - Error: {2}", sourceFile, destFile, err.ToString()));
                retVal = false;
            }
            return retVal;
        }

        /// <summary>
        /// Copy progress hook: while the process is in the backed-off state each call sleeps 500
        /// ms, slowing the copy, and then the percentage is published for the source file.
        /// </summary>
        private CopyFileCallbackAction CopyCallback(FileInfo source, 
          FileInfo destination, object state, long totalFileSize, 
          long totalBytesTransferred)
        {
					if (BackedOff.Instance.IsBackedOff() == true)
					{
						System.Threading.Thread.Sleep(500);
					}
					// Percentage is integer division: 2,500 of 10,000 bytes gives 25. When
					// totalBytesTransferred is 0 or has reached totalFileSize, the default 100 is
					// reported.
					int progress = 100;
					if (totalBytesTransferred > 0 &&
						totalBytesTransferred < totalFileSize)
					{
						progress = 
							(int) (((totalBytesTransferred * 100) / totalFileSize));
					}
					DoNotifyProgress(source.FullName, progress);
					// Always continues; this callback never cancels or stops a copy.
					return CopyFileCallbackAction.Continue;
        }

        /// <summary>
        /// Progress reporter for WriteStreamToFile; it works from the current-transfer fields and
        /// returns at once when no file name or a zero length is set, since the length is the
        /// divisor.
        /// </summary>
        private void DoTransferProgress(object sender, long bytesTransferred)
        {
          if (this.mCurrentTransferFileName.Length == 0
              || this.mCurrentTransferFileLength == 0)
            return;

          // Example: 250,000 of 1,000,000 bytes gives 25; only values above the last reported
          // percentage go further.
          int progress = (int)((bytesTransferred * 100) / this.mCurrentTransferFileLength);
          if (progress > this.mCurrentTransferFileProgress)
          {
            TimeSpan timeElapsed = DateTime.Now - this.mCurrentTransferFileStartTime;
            // Avoid going over 100 until we're really done:
            // Also avoid the case where CurrentTransferFileProgress == 0, and new progress == 100, because that
            // means the file was transferred in less than a second.
            if (progress == 100 && this.mCurrentTransferFileProgress == 0)
              return;

            // A new percentage is published, and remembered, only once more than one second has
            // passed since the transfer started, so fast transfers produce few or no
            // notifications.
            if (timeElapsed > TimeSpan.FromSeconds(1))
            {
              DoNotifyProgress(this.mCurrentTransferFileName, progress);
              this.mCurrentTransferFileProgress = progress;
            }
          }
        }

        /// <summary>
        /// Copies a stream into destFile in 64 KiB chunks and returns the number of bytes written;
        /// any existing file is deleted first so the result holds only the new data.
        /// </summary>
        private long WriteStreamToFile(System.IO.Stream inputStream, string destFile)
        {
          int iBufSize = 65536;
          int readCount;
          long copyCount = 0;
          FileStream oFS = null;
          byte[] aryBuf = new Byte[iBufSize];
          DateTime startTime = System.DateTime.Now;

          if (LongPathFile.Exists(destFile))
          {
            DoDeleteFile(destFile, MDriveType.Unknown);
          }

          using (oFS = LongPathFile.Create(destFile, iBufSize))
          {
            // Setting the current file name enables DoTransferProgress, which does nothing while
            // the name is empty.
            mCurrentTransferFileName = destFile;
            oFS.SetLength(0);

            // Reads until the input stream returns 0, so the stream must end; a non-seekable
            // stream works since only Read is used.
            while ( (readCount = inputStream.Read(aryBuf, 0, aryBuf.Length)) > 0 )
            {
              copyCount += readCount;
              try
              {
                oFS.Write(aryBuf, 0, readCount);
                DoTransferProgress(this, copyCount);
              }
              catch (IOException)
              {
                // On a write failure the partly written file is cut to zero length before the
                // exception goes on, so no truncated content stays behind under the target name.
                oFS.SetLength(0);
                throw;
              }

            }
          }

          return copyCount;
        }

        /// <summary>
        /// Streams a file's contents into outputStream in 2 KiB chunks; the input file is closed on
        /// exit, while outputStream stays open and is owned by the caller.
        /// </summary>
        protected void ReadStreamForFile(string sourceFile, System.IO.Stream outputStream)
        {
          int iBufSize = 2048;
          byte[] aryBuf = new Byte[iBufSize];
          int read = 0;
          int readCount;

          using (System.IO.FileStream inputStream = LongPathFile.OpenRead(sourceFile))
          {
            while ((readCount = inputStream.Read(aryBuf, 0, aryBuf.Length)) != 0)
            {
              read += readCount;
              outputStream.Write(aryBuf, 0, readCount);
            }
            inputStream.Close();
          }
        }

        /// <summary>
        /// Turns an IOException into the store's exception hierarchy so callers can react to
        /// specific conditions such as full or locked storage; unknown codes become a generic
        /// FileStoreException carrying the original message.
        /// </summary>
        private FileStoreException MapIOExceptionToStoreException(System.IO.IOException ioException)
        {
            int error = Marshal.GetHRForException(ioException);

            FileStoreException fileStoreException = null;
            System.Text.StringBuilder sb = new System.Text.StringBuilder();

            // PathTooLongException derives from IOException, so it is singled out first and its
            // HRESULT is never consulted.
            if (ioException is System.IO.PathTooLongException)
            {
              System.IO.PathTooLongException pte = (System.IO.PathTooLongException) ioException;
                fileStoreException = new FileStoreException(this.resourcesFormStrings.GetString("PathTooLongMsg.Text"),
                                  ioException);
                return fileStoreException;
            }

            // Keeps the low 20 bits of the HRESULT: 0x80070070 & 0x000FFFFF is 0x70070, which
            // lands in the first case.
            switch (error & 0x000FFFFF)
            {
                case 0x70070:
									fileStoreException = new OutOfSpaceException(this.resourcesFormStrings.GetString("FileStoreFull.Text"),
										ioException);
                    break;
                case 0x70020:
                case 0x70021:
									fileStoreException = new FileLockedException(this.resourcesFormStrings.GetString("FileLocked.Text"),
										ioException);
                    break;
                case 0x703D4:
                    fileStoreException = new StoreOfflineException(this.resourcesFormStrings.GetString("FileStoreNotAvail.Text"),
                        ioException);
                    break;
                case 0x70470:
                case 0x70471:
                    sb.AppendFormat(this.resourcesFormStrings.GetString("SyncCorrupted.Text"));
                    fileStoreException = new StoreCorruptedException(sb.ToString(),
                        ioException);
                    break;
                default:
                    fileStoreException = new FileStoreException(ioException.Message, ioException);
                    break;
            }
            return fileStoreException;
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Checks that leftRoot is exactly the left folder recorded in the job's marker on that
        /// drive, case-insensitively; unlike ValidStoreDestination it does not trim trailing
        /// separators or catch exceptions, and a missing marker returns false without logging.
        /// </summary>
        private bool ValidLeftDestination(string instanceID, string leftRoot)
        {
            bool bRet = false;

						string sDriveRoot = Directory.GetDirectoryRoot(leftRoot);
						string sAutoSyncDir = Path.Combine(Path.Combine(sDriveRoot, "_Gartelix"), "AutoSync");
            string sJimFile = String.Format(@"{0}\{1}.jim", sAutoSyncDir, instanceID);
						string tempDestination = String.Empty;
            if (File.Exists(sJimFile))
            {
              XMLSettings.Settings xsInstMap = new Settings("", sJimFile);
							tempDestination = xsInstMap.GetSettingStr("LeftSection", "LeftFolder", String.Empty);
							if (String.Compare(leftRoot, tempDestination, true) == 0)
							{
								bRet = true;
							}
							else
							{
								DBG.ERROR(String.Format("FSFileStoreSync::ValidLeftDestination() - Mismatched destination left folder: {0} {1}", leftRoot, tempDestination));
								bRet = false;
							}
						}
						return bRet;
        }

        /// <summary>
        /// Right-side counterpart of ValidLeftDestination, reading RightSection/RightFolder from
        /// the marker file.
        /// </summary>
        private bool ValidRightDestination(string instanceID, string rightRoot)
        {
            bool bRet = false;

						string sDriveRoot = Directory.GetDirectoryRoot(rightRoot);
						string sAutoSyncDir = Path.Combine(Path.Combine(sDriveRoot, "_Gartelix"), "AutoSync");
            string sJimFile = String.Format(@"{0}\{1}.jim", sAutoSyncDir, instanceID);
						string tempDestination = String.Empty;
            if (File.Exists(sJimFile))
            {
              XMLSettings.Settings xsInstMap = new Settings("", sJimFile);
							tempDestination = xsInstMap.GetSettingStr("RightSection", "RightFolder", String.Empty);
							if (String.Compare(rightRoot, tempDestination, true) == 0)
							{
								bRet = true;
							}
							else
							{
								DBG.ERROR(String.Format("FSFileStoreSync::ValidRightDestination() - Mismatched destination right folder: {0} {1}", rightRoot, tempDestination));
								bRet = false;
							}
						}
						
						return bRet;
        }

        #endregion


        #region FileSystemStore implementation

        protected override FileInfo DoGetFileInfo(string file)
        {
            return new FileInfo(file);
        }

        protected override void DoSetAttributes(string file, FileAttributes fileAttributes)
        {
            File.SetAttributes(file, fileAttributes);
        }

        protected override FileAttributes DoGetAttributes(string file)
        {
            return File.GetAttributes(file);
        }

        /// <summary>
        /// Creates the directory and any missing parents through LongPathDirectory; I/O failures
        /// are logged and mapped.
        /// </summary>
        protected override void DoCreateDirectory(string dirPath, MDriveType driveType)
        {
            try
            {

                DBG.VERBOSE("Create directory: " + dirPath);
                LongPathDirectory.CreateDirectory(dirPath);
            }
            catch (System.IO.IOException ioError)
            {
                DBG.ERROR("Unable to create directory: " + dirPath);
                throw MapIOExceptionToStoreException(ioError);
            }
        }

        /// <summary>
        /// Deletes only if the directory exists; recursive decides whether contents go too.
        /// </summary>
        protected override void DoDeleteDirectory(string dirPath, bool recursive, MDriveType driveType)
        {
            try
            {
                if (LongPathDirectory.Exists(dirPath))
                {
                    LongPathDirectory.Delete(dirPath, recursive);
                }
            }
            catch (System.IO.DirectoryNotFoundException)
            {
            }
            catch (System.IO.IOException ioError)
            {
                throw MapIOExceptionToStoreException(ioError);
            }
        }

        protected override bool DoExistsDirectory(string pathToDir, MDriveType driveType)
        {
            try
            {
                return LongPathDirectory.Exists(pathToDir);
            }
            catch (System.IO.IOException ioError)
            {
                DBG.ERROR(ioError.ToString());
                throw MapIOExceptionToStoreException(ioError);
            }
        }

        /// <summary>
        /// Empty means no subdirectories and no files; two separate listings are taken, so a path
        /// that is missing or not a directory ends in an exception rather than false.
        /// </summary>
        protected override bool DoIsEmptyDirectory(string path, MDriveType driveType)
        {
            try
            {
                if (LongPathDirectory.GetDirectories(path).Length == 0 && LongPathDirectory.GetFiles(path).Length == 0)
                {
                    return true;
                }
                return false;
            }
            catch (System.IO.IOException ioError)
            {
                DBG.ERROR(ioError.ToString());
                throw MapIOExceptionToStoreException(ioError);
            }
        }
			/// <summary>
			/// Non-recursive delete: a directory that still has content raises IOException, which
			/// is logged and swallowed, so the caller sees no failure.
			/// </summary>
			protected override void DoDeleteEmptyDirectory(string path)
			{
				try
				{
					System.IO.Directory.Delete(path);
				}
				catch (System.IO.IOException error)
				{
					DBG.ERROR("###FSFileStoreSync::DoDeleteEmptyDirectory() Path - " + path + 
						" Error: " + error.Message);
				}
			}



        protected override string[] DoGetDirectories(string path, MDriveType driveType)
        {
            return LongPathDirectory.GetDirectories(path);
        }

        protected override DirectoryInfo[] DoGetDirectories(DirectoryInfo dir)
        {
            return dir.GetDirectories();
        }

        protected override string DoGetDirectoryRoot(string path)
        {
            return Directory.GetDirectoryRoot(path);
        }

				/// <summary>
				/// Any listing failure is rewrapped in a plain Exception whose message names the
				/// path, so these errors do not become store exceptions.
				/// </summary>
				protected override string[] DoGetFiles(string path, MDriveType driveType)
				{
          try
          {
					  return LongPathDirectory.GetFiles(path);
          }
          catch (Exception ex)
          {
            throw new Exception("Path: " + path, ex);
          }
				}

				protected override FileInfo[] DoGetFiles(DirectoryInfo dir)
				{
					return dir.GetFiles();
				}

				protected override string[] DoGetLogicalDrives() 
				{ 
					return Directory.GetLogicalDrives();
				}

				/// <summary>
				/// Moves a directory if it exists; a source that does not exist is silently
				/// ignored. Any failure ends as StoreCorruptedException.
				/// </summary>
				protected override void DoMoveDirectory(string sourceDir, 
					string destDir, MDriveType sourceDriveType, 
					MDriveType destDriveType)
				{
					if (LongPathDirectory.Exists(sourceDir))
					{
            // Source and destination differ only in letter case, such as "E:\Sync\photos" to
            // "E:\Sync\Photos"; a direct move would target the same path, so the rename goes
            // through a temporary "_ren_" entry in the parent.
            if (string.Compare(sourceDir, destDir, true) == 0)
            {
              //
              // Must rename the source to have it updated by the OS
              // since windows is case insensitive.
              //
              try
              {
                string sourceParent = LongPathDirectory.GetParent(sourceDir);
                string tempDestination = Path.Combine(sourceParent, "_ren_");
                LongPathDirectory.Move(sourceDir, tempDestination);
                LongPathDirectory.Move(tempDestination, destDir);
              }
              catch (Exception e)
              {
										DBG.ERROR("DoMoveDirectory failed: " + sourceDir);
										DBG.ERROR(e.ToString());
										throw new StoreCorruptedException("In DoMoveDirectory", e);
              }
            }
            else
            {
                try
                {
                    // Whatever already occupies destDir, a directory (deleted with all contents)
                    // or a file, is removed so the move can take its place.
                    if (LongPathDirectory.Exists(destDir))
                    {
                        DBG.INFO("Removing previous store directory at: " + destDir);
                        LongPathDirectory.Delete(destDir, true);
                    }
                    else if (LongPathFile.Exists(destDir))
                    {
                        DBG.INFO("Removing previous store file at: " + destDir);
                        DoDeleteFile(destDir, destDriveType);
                    }
                    LongPathDirectory.Move(sourceDir, destDir);
                }
                catch (Exception e)
                {
                    DBG.ERROR("DoMoveDirectory failed: " + sourceDir);
                    DBG.ERROR(e.ToString());
                    throw new StoreCorruptedException("In DoMoveDirectory", e);
                }
            }
					}
				}

				protected override DirectoryInfo DoGetDirectoryInfo(string path) 
				{
					return new DirectoryInfo(path);
				}

				protected override string DoCombine(string path1, string path2) 
				{ 
					return System.IO.Path.Combine(path1, path2);
				}

                protected override string DoGetDirectoryName(string filePath)
                {
                    try
                    {
                        return LongPath.GetDirectoryName(filePath);
                    }
                    catch (System.IO.IOException ioError)
                    {
                        throw MapIOExceptionToStoreException(ioError);
                    }
				}

				protected override string DoGetExtension(string path) 
				{ 
					return Path.GetExtension(path);
				}

                protected override string DoGetFileName(string filePath)
                {
                    try
                    {
                        return LongPath.GetFileName(filePath);
                    }
                    catch (System.IO.IOException ioError)
                    {
                        throw MapIOExceptionToStoreException(ioError);
                    }
				}

				protected override string DoGetFileNameWithoutExtension(string path) 
				{ 
					return System.IO.Path.GetFileNameWithoutExtension(path);
				}

				/// <summary>
				/// Creates the directory only when missing; the drive type passed on is always
				/// Fixed, whatever drive the path is on.
				/// </summary>
				protected override void DoEnsurePathExists(string directory) 
				{ 
					try
					{
						if (!LongPathDirectory.Exists(directory))
						{
							DoCreateDirectory(directory, MDriveType.Fixed);
						}
					}
					catch (System.IO.IOException ioError)
					{
						DBG.ERROR(ioError.ToString());
						throw MapIOExceptionToStoreException(ioError);
					}
				}

				protected override string DoAppendPath(string path1, string path2) 
				{
					return System.IO.Path.Combine(path1, path2);
				}

				protected override bool DoExistsFile(string pathToFile, MDriveType driveType) 
				{ 
					try
					{
						return LongPathFile.Exists(pathToFile);
					}
					catch (System.IO.IOException ioError)
					{
						DBG.ERROR(ioError.ToString());
						throw MapIOExceptionToStoreException(ioError);
					}
				}

				/// <summary>
				/// ORs Hidden into the current attributes so the others are kept; an I/O failure is
				/// only logged and the file stays visible.
				/// </summary>
				protected override void DoHideFile(string filePath) 
				{
					try
					{
						LongPathFile.SetAttributes(filePath, FileAttributes.Hidden | LongPathFile.GetAttributes(filePath));
					}
					catch (System.IO.IOException)
					{
            DBG.VERBOSE("### FSFileStoreSync::HideFile() - Error setting Hidden attribute to file " + filePath);
					}
				}

				/// <summary>
				/// Same attribute merge for a directory; this catch takes every exception type, and
				/// failures are only logged.
				/// </summary>
				protected override void DoHideDirectory(string dirPath) 
				{
					try
					{
						FileAttributes attr = LongPathDirectory.GetAttributes(dirPath);
						LongPathDirectory.SetAttributes(dirPath, attr | FileAttributes.Hidden);
					}
					catch
					{
            DBG.VERBOSE("### FSFileStore2::HideDirectory() - Error setting Hidden attribute to directory " + dirPath);
					}
				}

				/// <summary>
				/// Adds the System attribute while keeping the existing ones; unlike the hide
				/// methods, an I/O failure here is mapped and thrown.
				/// </summary>
				protected override void DoMarkSystemDir(string dirPath) 
				{
	        try
				  {
					  FileAttributes attr = LongPathDirectory.GetAttributes(dirPath);
					  LongPathDirectory.SetAttributes(dirPath, attr | FileAttributes.System);
				  }
				  catch (System.IO.IOException ioError)
				  {
					  throw MapIOExceptionToStoreException(ioError);
				  }
        }
        /// <summary>
        /// Writes the stream to destPath via WriteStreamToFile, returning the byte count; I/O
        /// failures are logged with the path and mapped.
        /// </summary>
        protected override long DoPutFile(System.IO.Stream s, string destPath)
        {
            try
            {
								return WriteStreamToFile(s, destPath);
            }
            catch (System.IO.IOException ioError)
            {
                DBG.ERROR("DoPutFile: unexpected response: " + ioError.ToString());
                DBG.ERROR("path was: " + destPath);
                throw MapIOExceptionToStoreException(ioError);
            }
        }

        /// <summary>
        /// Streams the file into outputStream; I/O failures are mapped to store exceptions.
        /// </summary>
        protected override void DoGetFile(string filePath, System.IO.Stream outputStream)
        {
            try
            {
                ReadStreamForFile(filePath, outputStream);
            }
            catch (System.IO.IOException ioError)
            {
                throw MapIOExceptionToStoreException(ioError);
            }
        }

        /// <summary>
        /// Renames a file or a directory: whichever of the two the source is, anything already at
        /// destPath, file or directory, is removed first. A missing source does nothing.
        /// </summary>
        protected override void DoRenameFile(string sourcePath, string destPath)
        {
            try
            {
                if (LongPathFile.Exists(sourcePath))
                {
                    if (LongPathFile.Exists(destPath))
                    {
                        DBG.VERBOSE("Removing previous store file at: " + destPath);
                        DoDeleteFile(destPath, MDriveType.Unknown);
                    }
                    else if (LongPathDirectory.Exists(destPath))
                    {
                        DBG.VERBOSE("Removing previous store directory at: " + destPath);
                        LongPathDirectory.Delete(destPath, true);
                    }
                    LongPathFile.Move(sourcePath, destPath);
                }
                else if (LongPathDirectory.Exists(sourcePath))
                {
                    if (LongPathFile.Exists(destPath))
                    {
                        DBG.VERBOSE("Removing previous store file at: " + destPath);
                        DoDeleteFile(destPath, MDriveType.Unknown);
                    }
                    else if (LongPathDirectory.Exists(destPath))
                    {
                        DBG.VERBOSE("Removing previous store directory at: " + destPath);
                        LongPathDirectory.Delete(destPath, true);
                    }
                    LongPathDirectory.Move(sourcePath, destPath);
                }
            }
            catch (System.IO.IOException ioError)
            {
                DBG.ERROR(ioError.ToString());
                throw MapIOExceptionToStoreException(ioError);
            }
            catch (Exception err)
            {
                // Non-I/O failures are logged with both paths and rethrown unchanged.
                DBG.ERROR("###FSFileStoreSync::DoRenameFile() -- source: " + sourcePath + " dest: " + destPath +
                    " Error: " + err.Message);
                throw;
            }
        }


        #endregion
    }


		/// <summary>
		/// Plain holder of FTP connection values with no validation; by default the port is 21,
		/// FTPS and secure data transfer are off, and all strings, password included, start empty.
		/// </summary>
		public class FTPConfigurations
		{
			private string mServer = String.Empty;
			private string mUserName = String.Empty;
			private string mPassword = String.Empty;
			private string mBaseDir = String.Empty;
			private string mUserDir = String.Empty;
			private int mPort = 21;
			private bool mUseFTPS = false;
			private bool mSecureDataTransfer = false;
			private string mLeftBaseDir = String.Empty;
			private string mRightBaseDir = String.Empty;

			public string Host 
			{
				get { return mServer; }
				set { mServer = value; }
			}

			public string UserName 
			{ 
				get { return mUserName; }
				set { mUserName = value; }
			}

			public string Password
			{ 
				get { return mPassword; }
				set { mPassword = value; }
			}

			public string BaseDir
			{ 
				get { return mBaseDir; }
				set { mBaseDir = value; }
			}
			public string UserDir
			{ 
				get { return mUserDir; }
				set { mUserDir = value; }
			}

			public int Port
			{ 
				get { return mPort; }
				set { mPort = value; }
			}

			public bool UseFTPS
			{ 
				get { return mUseFTPS; }
				set { mUseFTPS = value; }
			}

			public bool SecureDataTransfer
			{ 
				get { return mSecureDataTransfer; }
				set { mSecureDataTransfer = value; }
			}

			public string LeftBaseDir
			{ 
				get { return mLeftBaseDir; }
				set { mLeftBaseDir = value; }
			}

			public string RightBaseDir
			{ 
				get { return mRightBaseDir; }
				set { mRightBaseDir = value; }
			}
		}
				
	
}

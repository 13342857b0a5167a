using System;
using System.IO;
using System.Text;
using System.Xml;
using System.Runtime.CompilerServices;
using System.Collections;
using System.Globalization;
using System.Resources;
using System.Reflection;
using XMLSettings;
using Galvilix.EvriMex.Utility;

namespace Galvilix.EvriMex
{
	/// <summary>
	/// Specialized FileStoreSync to store files on FTP server.	
	/// 
	/// </summary>
	public class FTPFileStoreSync : RewritableFileStoreSync
	{
		bool IsDisposed = false;

		/// <summary>
		/// User name to access ftp files
		/// </summary>
		string mUser = "";

		/// <summary>
		/// Password to access ftp files
		/// </summary>
		string mPassword = "";

		/// <summary>
		/// FTP server name
		/// </summary>
		string mServer = null;

		/// <summary>
		/// FTP server's port value
		/// </summary>
		int mPort = 21;

		FTPConfigurations ftpConfig = null;

		/// <summary>
		/// Instance of FTP communication
		/// </summary>
		Rebex.Net.Ftp mFtp = null;

		/// <summary>
		/// Token of the owner of the store
		/// </summary>
		string mOwnerToken = string.Empty;

		/// <summary>
		/// Base directory on the FTP server after login
		/// </summary>
		string mFtpBaseDir = "/";

		/// <summary>
		/// Used space (in bytes) on the store
		/// </summary>
		ulong mUsedSpace = 0;
		
		/// <summary>
		/// Maximum space (in bytes) available for the store
		/// </summary>
		ulong mMaxSpace = ulong.MaxValue;

		/// <summary>
		/// Available space (in bytes) for the store
		/// </summary>
		ulong mAvailableSpace = ulong.MaxValue;

		/// <summary>
		/// Patterns for reading QUOTA output
		/// </summary>
		System.Text.RegularExpressions.Regex mMaxSpaceRegex = new System.Text.RegularExpressions.Regex(	@"^226-Maximum disk quota limited to (?<max>\d*) Kbytes.*$",
			System.Text.RegularExpressions.RegexOptions.IgnoreCase | System.Text.RegularExpressions.RegexOptions.Compiled);
		System.Text.RegularExpressions.Regex mAvailableSpaceRegex = new System.Text.RegularExpressions.Regex(	@"^.*Used disk quota (?<used>\d*) Kbytes, available (?<available>\d*) Kbytes.*$",
			System.Text.RegularExpressions.RegexOptions.IgnoreCase | System.Text.RegularExpressions.RegexOptions.Compiled);
		/// <summary>
		/// Cached, parsed version of the ReadMe file
		/// </summary>
		protected XmlDocument mXmlDocument = null;

		/// <summary>
		/// flag to control caseSensitivity.
		/// </summary>
		bool mCaseSensitive = true;
		/// <summary>
		/// This flag is stored for callers; no method shown here reads it.
		/// </summary>
		public bool CaseSensitive 
		{ 
			get { return mCaseSensitive; }
			set { mCaseSensitive = value; } 
		}

		/// <summary>
		/// Resource manager to hold FormStringsResource file contents
		/// </summary>
		ResourceManager resourcesFormStrings = new ResourceManager("Galvilix.EvriMex.FormStrings",Assembly.GetExecutingAssembly());
		CultureInfo ci = new CultureInfo(Galvilix.Utility.Branding.Instance.Language, false);
		
		/// <summary>
		/// Creates a new FTPFileStoreSync object.
		/// </summary>
		/// <param name="ftpConfig"></param>
		public FTPFileStoreSync(FTPConfigurations ftpConfig) : base(ftpConfig.LeftBaseDir, ftpConfig.RightBaseDir)
		{
			// The UI culture is set so that resource strings load in the branded language for
			// messages raised on this thread.
			System.Threading.Thread.CurrentThread.CurrentUICulture = ci;
			this.ftpConfig = ftpConfig;
			mLeftBaseDir = ftpConfig.LeftBaseDir;
			mRightBaseDir = ftpConfig.RightBaseDir;
			mServer = ftpConfig.Host;
			mPort = ftpConfig.Port;
			mUser = ftpConfig.UserName;
			mPassword = ftpConfig.Password;
		}


		#region Left FileSync API
		/// <summary>
		/// Initialize the FileStoreSync to the Left folder (without name).
		/// </summary>
		protected override void DoConnect()
		{
			try
			{
				// The FTP login is attempted only when the local left folder exists. Any exception
				// leaves the store disconnected instead of propagating.
				mConnected = (DoConnect(mLeftBaseDir) && ConnectFTPDir());
			}
			catch (Exception)
			{
				mConnected = false;
			}
		}

		/// <summary>
		/// Initialize the FileStoreSync to the path pointed by provided argument..
		/// INVariant: mConnected is false;
		/// </summary>
		/// <param name="dirPath">source path to make the filestore point to</param>
		protected override bool DoConnect(string dirPath)
		{
			bool result = false;
			try
			{
				result = LongPathDirectory.Exists(dirPath);
			}
			catch (Exception)
			{
				result = false;
			}
			return result;
		}

		/// <summary>
		/// Closes the file store and  pings the server
		/// </summary>
		protected override void DoDisconnect()
		{
			try
			{
				DoDisconnectFTPDir();
			}
			catch (Exception e)
			{
				Galvilix.Utility.DBG.ERROR("FTPFileStoreSync::DoDisconnect() - " + e.ToString());
			}
		}

		/// <summary>
		/// Determines whether this FTP directory is connected.
		/// </summary>
		/// <returns></returns>
		private bool IsConnectedToFTPDir()
		{
			bool result = true;
			if (mFtp == null)	return false;

			try
			{
				mFtp.CheckConnectionState();
			}
			catch (Exception)
			{
				result = false;
			}
			return result;
		}


		/// <summary>
		/// Pings the file store (left and right sides)
		/// </summary>
		/// <returns></returns>
		protected override bool DoPing()
		{
			bool leftConnected = false;
			bool rightConnected = false;
			bool currentStatus = true;
			try
			{
				/// Try to verify and verify that left folder is connected
				leftConnected = Directory.Exists(mLeftBaseDir);

				/// Try to ping the server
				try
				{
					// A missing client is created by connecting first. A connect failure throws an
					// FtpException, which is caught below as a failed ping.
					if (mFtp == null)
					{
						EnsureConnectedToFTPDir();
					}

					try
					{
						mFtp.CheckConnectionState();
					}
					catch (Exception e)
					{
						if (e.Message.Contains("Not connected to the server"))
						{
							Galvilix.Utility.DBG.ERROR("FTPFileStoreSync::DoPing() - CheckConnectionState: Not connected to the server");
						}
						currentStatus = false;
					}	
					rightConnected = currentStatus;

				}
				catch (Rebex.Net.FtpException e)
				{
					rightConnected = false;
					if (e.Status != Rebex.Net.FtpExceptionStatus.TimedOut)
					{
						Galvilix.Utility.DBG.ERROR("FTPFileStoreSync::DoPing() - Unexpected exception thrown from Ftp.KeepAlive" + e.ToString());
					}
				}
				catch (InvalidOperationException)
				{
					// not connected
					rightConnected = false;
					// InvalidOperationException means the client is in an unusable state, so it is
					// torn down and a later connect builds a new one.
					DoDisconnectFTPDir();
				}

				return (leftConnected && rightConnected);
			}
			catch (IOException ie)
			{
				Galvilix.Utility.DBG.ERROR("FTPFileStoreSync::DoPing() - IOException: " + ie.ToString());
				return false;
			}
			catch (Exception x)
			{
				Galvilix.Utility.DBG.ERROR("FTPFileStoreSync::DoPing() - Exception: " + x.Message);
				return false;
			}
		}		

		/// <summary>
		/// Retrieves the size, in bytes, of the free space available to the user on the given file store
		/// </summary>
		/// <param name="dirPath">Path to the file on the store for which we need the space</param>
		/// <returns> Size of free space on partition of the given file</returns>
		protected override ulong DoGetAvailableSpace(string dirPath)
		{
			try
			{
				DoConnect();
				if (mConnected)
				{
					Galvilix.Utility.MDriveInfo driveInfo = new Galvilix.Utility.MDriveInfo(Path.GetPathRoot(dirPath));
					// Remote drives report no free space from here, and the store is disconnected
					// before returning 0.
					if (driveInfo.DriveType == Galvilix.Utility.MDriveInfo.DeviceType.RemoteNetDrive)
					{
						DoDisconnect();
						return 0;
					}
					return driveInfo.FreeSpace;
				}
				return 0;
			}
			catch (IOException ioe)
			{
				Galvilix.Utility.DBG.ERROR(ioe.ToString());
				throw MapIOExceptionToStoreException(ioe);
			}
		}

		/// <summary>
		/// Retrieves the size, in bytes, of the used space on the given file store
		/// </summary>
		/// <param name="dirPath">Path to the file on the store for which we need the space</param>
		/// <returns> Size of used space on partition of the given file</returns>
		protected override ulong DoGetUsedSpace(string dirPath)
		{
			ulong usedBytes = ulong.MaxValue;

			try
			{
				Galvilix.Utility.MDriveInfo driveInfo = new Galvilix.Utility.MDriveInfo(Path.GetPathRoot(dirPath));
				usedBytes = driveInfo.Capacity - driveInfo.FreeSpace;
				return usedBytes;
			}
			catch (IOException ioe)
			{
				Galvilix.Utility.DBG.ERROR(ioe.ToString());
				throw MapIOExceptionToStoreException(ioe);
			}
		}

		/// <summary>
		/// Update the JIM file
		/// </summary>
		/// <param name="instanceID"></param>
		/// <param name="drive"></param>
		/// <param name="side"></param>
		public override void UpdateJimFileInfo(string instanceID, string drive, Utility.SyncSide side)
		{
			// A bare drive letter such as "E" becomes "E:\". A value already ending in ":" is left
			// unchanged.
			if (!drive.EndsWith(":")) drive += ":\\";

			//Get system drive and see if NAS folder is available
			string autoSyncDir = System.IO.Path.Combine(System.IO.Path.Combine(drive, "_Gartelix"), "AutoSync");
			string jimFileName = string.Format("{0}\\{1}.jim", autoSyncDir, instanceID);

			string leftFolder = string.Empty;
			if (File.Exists(jimFileName))
			{
				XMLSettings.Settings settings = new XMLSettings.Settings("", jimFileName);

				if (side == SyncSide.Left)
				{
					// Update left side
					leftFolder = settings.GetSettingStr("LeftSection", "LeftFolder", string.Empty);
					if (leftFolder != null)
					{
						// The stored folder keeps its path after the first drive.Length characters
						// and is rebased onto the new drive, for example "D:\Sync" with drive
						// "E:\" becomes "E:\Sync".
						leftFolder = Path.Combine(drive, leftFolder.Substring(drive.Length));
						settings.SaveSettingStr("LeftSection", "LeftFolder", leftFolder);
					}
				}
				else
				{
					// Update right side
					leftFolder = settings.GetSettingStr("RightSection", "RightFolder", string.Empty);
					if (leftFolder != null)
					{
						leftFolder = Path.Combine(drive, leftFolder.Substring(drive.Length));
						settings.SaveSettingStr("RightSection", "RightFolder", leftFolder);
					}
				}
			}			
		}

		/// <summary>
		/// Gets the JIM file info
		/// </summary>
		/// <param name="jobId"></param>
		/// <param name="driveLetter"></param>
		/// <returns></returns>
		public override XMLSettings.Settings GetJimFileInfo(string jobId, string driveLetter)
		{
			if (!driveLetter.EndsWith(":")) driveLetter += ":\\";

			//Get system drive and see if NAS folder is available
			string autoSyncDir = System.IO.Path.Combine(System.IO.Path.Combine(driveLetter, "_Gartelix"), "AutoSync");
			string jimFileName = string.Format("{0}\\{1}.jim", autoSyncDir, jobId);

			string leftFolder = string.Empty;
			XMLSettings.Settings settings = null;
			if (File.Exists(jimFileName))
			{
				settings = new XMLSettings.Settings("", jimFileName);
			}

			return settings;
		}

		/// <summary>
		/// Validates that the left folder stored in the jim file is the one expected
		/// </summary>
		/// <param name="instanceID"></param>
		/// <param name="rootDir"></param>
		/// <returns></returns>
		public override bool ValidStoreDestination(string instanceID, string rootDir, SyncSide side)
		{
			bool result = false;
			try
			{
				if (side == SyncSide.Left)
				{
					result = ValidLeftDestination(instanceID, rootDir);
				}
				else
				{
					result = IsConnectedToFTPDir();
				}

			}
			catch (Exception xc)
			{
				Galvilix.Utility.DBG.ERROR(string.Format("Error: ValidStoreDestination: {0}", xc.ToString()));
				result = false;
			}

			return result;
		}

		/// <summary>
		/// Validates that the left folder stored in the jim file is the one expected
		/// </summary>
		/// <param name="instanceID"></param>
		/// <param name="rootDir"></param>
		/// <returns></returns>
		public override bool ValidStoreDestination(string instanceID, string rootDir, SyncSide side, string rootDirUNC)
		{
			bool result = false;
			try
			{
				if (side == SyncSide.Left)
				{
					result = ValidLeftDestination(instanceID, rootDir, rootDirUNC);
				}
				else
				{
					result = IsConnectedToFTPDir();
				}

			}
			catch (Exception xc)
			{
				Galvilix.Utility.DBG.ERROR(string.Format("Error: ValidStoreDestination: {0}", xc.ToString()));
				result = false;
			}

			return result;
		}
		#endregion


		#region Files API

		/// <summary>
		/// Copies an existing file to a new file. 
		/// </summary>
		/// <param name="sourceFile">Full path to the file to copy</param>
		/// <param name="destFile">Full path to the destination file location</param>
		protected override void DoCopyFile(string sourceFile, string destFile, Galvilix.Utility.MDriveType sourceDriveType, Galvilix.Utility.MDriveType destDriveType)
		{
			try
			{
				if (destDriveType == Galvilix.Utility.MDriveType.RemoteNetDrive)
				{
					DoPutFileAtFTPLoc(sourceFile, destFile);
				}
				else if (sourceDriveType == Galvilix.Utility.MDriveType.RemoteNetDrive)
				{
					DoGetFileFromFTPLoc(sourceFile, destFile);
				}
				else if (LongPathFile.Exists(sourceFile))
				{
					Galvilix.Utility.DBG.VERBOSE("DoCopyFile: file " + sourceFile);
					// limit exceptions to FileIOException and FileSecurityException
					Galvilix.Utility.FileRoutines.CopyFile(
						new FileInfo(sourceFile),
						new FileInfo(destFile),
						Galvilix.Utility.CopyFileOptions.Overwrite,
						new Galvilix.Utility.CopyFileCallback(CopyCallback));
				}
				else
				{
					Galvilix.Utility.DBG.VERBOSE("DoCopyFile: file doesn't exist -  " + sourceFile);
				}
			}
			catch (IOException ie)
			{
				Galvilix.Utility.DBG.ERROR("Unable to copy file to " + destFile);
				throw (MapIOExceptionToStoreException(ie));
			}
			catch (Exception ge)
			{
				Galvilix.Utility.DBG.ERROR(
					string.Format("DoCopyFile Error on {0} file - {1} ", sourceFile, ge.ToString()));
				throw;
			}
		}

		/// <summary>
		/// Creates a new file. 
		/// </summary>
		/// <param name="file">Full path to the new file</param>
		/// <param name="bufferSize">Number representing the number of bytes buffered for reads and writes to the file</param>
		/// <returns></returns>
		protected override FileStream DoCreateFile( string file, int bufferSize )
		{
			return LongPathFile.Create(file, bufferSize);
		}

		/// <summary>
		/// Deletes the specified file. 
		/// </summary>
		/// <param name="file">file to delete</param>
		protected override bool DoDeleteFile(string file, Galvilix.Utility.MDriveType driveType)
		{
			bool result = true;
			if (driveType == Galvilix.Utility.MDriveType.RemoteNetDrive)
			{
				DeleteFile(file, false, driveType);
			}
			else
			{
				try
				{
					if (LongPathFile.Exists(file))
					{
						LongPathFile.Delete(file);
					}
				}
				catch (IOException ioe)
				{
					Galvilix.Utility.DBG.ERROR(ioe.ToString());
					result = false;
					throw MapIOExceptionToStoreException(ioe);
				}
			}
			return result;
		}

		/// <summary>
		/// Deletes the specified file. 
		/// </summary>
		/// <param name="file">file to delete</param>
		protected override bool DoDeleteFile(string file, bool moveToRecBin, Galvilix.Utility.MDriveType driveType)
		{
			bool result = true;
			Galvilix.Utility.DBG.VERBOSE("FileStoreSync.DoDeleteFile(): " + file);

			if (driveType == Galvilix.Utility.MDriveType.RemoteNetDrive)
			{
				if (ExistsFile(file, driveType))
				{
					if (moveToRecBin)
					{
						string recBinDirPath = AppendFTPPath("_Gartelix", "RecycleBin");
						string destPath = AppendFTPPath(recBinDirPath, file);

						// The recycle bin path mirrors the file's own path under
						// "_Gartelix/RecycleBin".
						result = DoMoveFile(file, destPath, driveType, driveType);

						recBinDirPath = string.Empty;
						destPath = string.Empty;
					}
					else
					{
						DoDeleteFTPFile(file);
					}
				}
			}
			else
			{
				try
				{
					if (LongPathFile.Exists(file))
					{
						LongPathFile.Delete(file, moveToRecBin);
					}
				}
				catch (IOException ioe)
				{
					Galvilix.Utility.DBG.ERROR(ioe.ToString());
					result = false;
					throw MapIOExceptionToStoreException(ioe);
				}
			}
			return result;
		}

		/// <summary>
		/// Moves the specified file.
		/// </summary>
		/// <param name="sourceFile">Full path to the source file to move</param>
		/// <param name="destFile">Full path to the destination file location</param>
		protected override bool DoMoveFile(string sourceFile, string destFile, Galvilix.Utility.MDriveType sourceDriveType, Galvilix.Utility.MDriveType destDriveType)
		{
			bool result = true;
			try
			{
				if (sourceDriveType == Galvilix.Utility.MDriveType.RemoteNetDrive)
				{	
					if (destDriveType == Galvilix.Utility.MDriveType.RemoteNetDrive)
					{
						// Source is FTP Drive
						string destDir = GetDirectoryName(destFile);
						if (!ExistsDirectory(destDir, destDriveType))
						{
							DoCreateFTPDirectory(destDir.Replace("\\","/"));
						}
						
						// FTP offers no server-side copy, so the file is downloaded into memory
						// and uploaded to the new path before the source is deleted. The whole
						// file must fit in memory.
						using(MemoryStream fileStream = new MemoryStream())
						{			
							DoGetStreamFromFTPLoc(sourceFile, fileStream);
							// The stream is rewound after the download so that the upload starts
							// at byte 0.
							fileStream.Seek(0, SeekOrigin.Begin);					
							
							DoPutStreamAtFTPLoc(fileStream, destFile);
							fileStream.Close();
						}
						// The source is deleted only after the upload returns, so a failed upload
						// leaves the original in place. Any failure here is logged and reported as
						// false.
						DoDeleteFTPFile(sourceFile);						
					}
					else
					{
						DoGetFileFromFTPLoc(sourceFile, destFile);
						DoDeleteFTPFile(sourceFile);
					}
				}
				else
				{
					if (LongPathFile.Exists(sourceFile))
					{
						LongPathFile.Move(sourceFile, destFile);
					}
				}
			}
			catch (Exception err)
			{
				Galvilix.Utility.DBG.ERROR(string.Format("DoMoveFile - Source: {0} destFile: {1} - Error: {2}", sourceFile, destFile, err.ToString()));
				result = false;
			}
			return result;
		}

		/// <summary>
		/// Gets file information on the specified file. 
		/// </summary>
		/// <param name="file">File to obtain information on</param>
		/// <returns>FileInfo</returns>
		protected override FileInfo DoGetFileInfo(string file)
		{
			return new FileInfo(file);
		}

		/// <summary>
		/// Gets file attributes on the specified file. 
		/// </summary>
		/// <param name="file">File to obtain information on</param>
		/// <returns>FileAttributes</returns>
		protected override FileAttributes DoGetAttributes(string file)
		{
			return File.GetAttributes(file);
		}

		/// <summary>
		/// Sets file attributes on the specified file. 
		/// </summary>
		/// <param name="file">File to set attribute on</param>
		/// <param name="fileAttributes">file attributes</param>
		protected override void DoSetAttributes(string file, FileAttributes fileAttributes)
		{
			File.SetAttributes(file, fileAttributes);
		}

		#endregion


		#region Directory API

		/// <summary>
		/// Creates a directory at the path specified. 
		/// </summary>
		/// <param name="dirPath">Path to directory</param>
		protected override void DoCreateDirectory(string dirPath, Galvilix.Utility.MDriveType driveType)
		{
			try
			{
				Galvilix.Utility.DBG.VERBOSE("Create directory: " + dirPath);
				if (driveType == Galvilix.Utility.MDriveType.RemoteNetDrive)
				{
					dirPath = dirPath.Replace("\\", "/");
					DoCreateFTPDirectory(dirPath);
				}
				else
				{
					LongPathDirectory.CreateDirectory(dirPath);
				}
			}
			catch (IOException ioe)
			{
				Galvilix.Utility.DBG.ERROR("Unable to create directory: " + dirPath);
				throw MapIOExceptionToStoreException(ioe);
			}
		}

		/// <summary>
		/// Deletes the specified directory at dirPath.
		/// </summary>
		/// <param name="dirPath">Full path to directory</param>
		/// <param name="recursive">true to recursively remove directory and sub directories</param>
		protected override void DoDeleteDirectory(string dirPath, bool recursive, Galvilix.Utility.MDriveType driveType)
		{
			try
			{
				if (driveType == Galvilix.Utility.MDriveType.RemoteNetDrive)
				{
					DoRemoveFTPDirectory(dirPath, recursive);
				}
				else
				{
					if (LongPathDirectory.Exists(dirPath))
					{
						LongPathDirectory.Delete(dirPath, recursive);
					}
				}
			}
			catch (DirectoryNotFoundException)
			{
			}
			catch (IOException e)
			{
				throw MapIOExceptionToStoreException(e);
			}
		}

		/// <summary>
		/// Indicates if the specified direcotry exists. 
		/// </summary>
		/// <param name="pathToDir">Path to directory</param>
		/// <returns>bool</returns>
		protected override bool DoExistsDirectory(string pathToDir, Galvilix.Utility.MDriveType driveType)
		{
			bool retval;
			if (driveType == Galvilix.Utility.MDriveType.RemoteNetDrive)
			{
				try
				{
					// Existence is tested by changing into the directory, which leaves the
					// server's working directory there on success.
					mFtp.ChangeDirectory(mFtpBaseDir + pathToDir);
					retval = true;
				}
				catch (Rebex.Net.FtpException e)
				{
					// Only a 550 reply means "does not exist". A pending-command state is rethrown
					// because the connection can no longer be trusted; any other error is reported
					// as not existing.
					if ((e.Response == null) || (e.Response.Code != (int)FTPResponseCode.NoSuchFileOrDirectory))
					{
						if ((e.Message == "Cannot send command to the server because the response for previous one was not received") ||
							(e.Message == "Another operation is pending"))
						{
							Galvilix.Utility.DBG.ERROR("FTPFileStoreSync::DoExistsDirectory() - Unexpected respose from ftp server: " + e.ToString());
							Galvilix.Utility.DBG.ERROR("FTPFileStoreSync::DoExistsDirectory() - Path was: " + pathToDir);
							throw MapFtpExceptionToStoreException(e);
						}
					}
					retval = false;
				}
			}
			else
			{
				try
				{
					retval = LongPathDirectory.Exists(pathToDir);
				}
				catch (IOException e)
				{
					Galvilix.Utility.DBG.ERROR(e.ToString());
					throw MapIOExceptionToStoreException(e);
				}
			}
			return retval;
		}

		/// <summary>
		/// Indicates if the specified direcotry is empty. 
		/// </summary>
		/// <param name="pathToDir">Path to directory</param>
		/// <returns>bool</returns>
		protected override bool DoIsEmptyDirectory(string pathToDir, Galvilix.Utility.MDriveType driveType)
		{
			return false;
		}

		/// <summary>
		/// Deletes the specified empty directory. 
		/// </summary>
		/// <param name="path">Path to directory</param>
		protected override void DoDeleteEmptyDirectory(string path)
		{	
		}

		/// <summary>
		/// Gets information on the specified directory. 
		/// </summary>
		/// <param name="path">Path to directory</param>
		/// <returns>String to array of directory names</returns>
		protected override string[] DoGetDirectories(string path, Galvilix.Utility.MDriveType driveType)
		{
			if (driveType == Galvilix.Utility.MDriveType.RemoteNetDrive)
			{
				return DoEnumDirectories(path);
			}
			return LongPathDirectory.GetDirectories(path);
		}

		/// <summary>
		/// Gets information on the specified directory. 
		/// </summary>
		/// <param name="dir">DirectoryInfo for a directory</param>
		/// <returns>DirectoryInfo array</returns>
		protected override DirectoryInfo[] DoGetDirectories(DirectoryInfo dir)
		{
			return dir.GetDirectories();
		}

		/// <summary>
		/// Returns drive portion of provided path.
		/// Ex. c:\temp - this method returns C:\
		///     temp    - this method returns C:\
		/// </summary>
		/// <param name="path">full path to get drive of</param>
		/// <returns></returns>
		protected override string DoGetDirectoryRoot(string path)
		{
			return Directory.GetDirectoryRoot(path);
		}

		/// <summary>
		/// Gets information on the file. 
		/// </summary>
		/// <param name="path">Path to directory</param>
		/// <returns>String to array of file names</returns>
		protected override string[] DoGetFiles(string path, Galvilix.Utility.MDriveType driveType)
		{
			if (driveType == Galvilix.Utility.MDriveType.RemoteNetDrive)
			{
				return DoEnumFTPFiles(path);
			}
			return LongPathDirectory.GetFiles(path);
		}

		/// <summary>
		/// Gets information on the files. 
		/// </summary>
		/// <param name="dir">DirectoryInfo for a directory</param>
		/// <returns>FileInfo array</returns>
		protected override FileInfo[] DoGetFiles(DirectoryInfo dir)
		{
			return dir.GetFiles();
		}

		/// <summary>
		/// Returns the logical drives on the filestore. 
		/// </summary>
		/// <returns></returns>
		protected override string[] DoGetLogicalDrives()
		{
			return Directory.GetLogicalDrives();
		}

		/// <summary>
		/// Moves a directory to the new location. 
		/// </summary>
		/// <param name="sourceDir">Path to directory to move</param>
		/// <param name="destDir">New path to directory</param>
		protected override void DoMoveDirectory(string sourceDir, string destDir, Galvilix.Utility.MDriveType sourceDriveType, Galvilix.Utility.MDriveType destDriveType)
		{
			if (sourceDriveType == Galvilix.Utility.MDriveType.RemoteNetDrive)
			{
				try
				{
					// An existing destination, whether a directory or a file, is removed first
					// because an FTP rename will not overwrite.
					if (ExistsDirectory(destDir, destDriveType))
					{
						Galvilix.Utility.DBG.INFO("Removing previous store directory at: " + destDir);
						DeleteDirectory(destDir, true, destDriveType);
					}
					else if (ExistsFile(destDir, destDriveType))
					{
						Galvilix.Utility.DBG.INFO("Removing previous store file at: " + destDir);
						DeleteFile(destDir, destDriveType);
					}

					//source is ftp
					if (destDriveType == Galvilix.Utility.MDriveType.RemoteNetDrive)
					{
						DoRenameFTPItem(sourceDir, destDir);
					}
				}
				catch (Exception xmv)
				{
					Galvilix.Utility.DBG.ERROR("DoMoveDirectory failed: " + sourceDir);
					Galvilix.Utility.DBG.ERROR(xmv.ToString());
					// Any failure during a move is reported as store corruption, since the
					// destination may already have been deleted.
					throw(new StoreCorruptedException("In DoMoveDirectory", xmv));
				}
			}
			else
			{
				if (LongPathDirectory.Exists(sourceDir))
				{
					// A case-only rename is done through a temporary "_ren_" name, because moving
					// a directory onto itself differing only in case is not accepted on
					// case-insensitive file systems.
					if (String.Compare(sourceDir,destDir, true) == 0)
					{
						// change case
						try
						{
							string parentName = LongPathDirectory.GetParent(sourceDir);
							string tempName = Path.Combine(parentName, "_ren_");

							LongPathDirectory.Move(sourceDir, tempName);
							LongPathDirectory.Move(tempName, destDir);
						}
						catch (Exception e)
						{
							Galvilix.Utility.DBG.ERROR("DoMoveDirectory failed: " + sourceDir);
							Galvilix.Utility.DBG.ERROR(e.ToString());
							throw(new StoreCorruptedException("In DoMoveDirectory", e));
						}
					}
					else
					{
						try
						{
							//delete the destination directory or file if it exists
							if (LongPathDirectory.Exists(destDir))
							{
								Galvilix.Utility.DBG.INFO("Removing previous store directory at: " + destDir);
								LongPathDirectory.Delete(destDir, true);
							}
							else if (LongPathFile.Exists(destDir))
							{
								Galvilix.Utility.DBG.INFO("Removing previous store file at: " + destDir);
								DoDeleteFile(destDir, destDriveType);
							}

							LongPathDirectory.Move(sourceDir, destDir);
						}
						catch (Exception e)
						{
							Galvilix.Utility.DBG.ERROR("DoMoveDirectory failed: " + sourceDir);
							Galvilix.Utility.DBG.ERROR(e.ToString());
							throw(new StoreCorruptedException("In DoMoveDirectory", e));
						}
					}
				}
			}
		}

		/// <summary>
		/// Gets directory information for the directory. 
		/// </summary>
		/// <param name="path">Path to directory</param>
		/// <returns>DirectoryInfo for the path</returns>
		protected override DirectoryInfo DoGetDirectoryInfo(string path)
		{
			return new DirectoryInfo(path);
		}

		/// <summary>
		/// Combines two strings into a file path. 
		/// </summary>
		/// <param name="path1">First string to be combined</param>
		/// <param name="path2">Second string to be combined</param>
		/// <returns>Combined path as a string</returns>
		protected override string DoCombine(string path1, string path2)
		{
			return Path.Combine(path1, path2);
		}

		/// <summary>
		/// Returns the directory information for the specified path string. 
		/// </summary>
		/// <param name="filePath">Path as a string from which the directory information is retrieved</param>
		/// <returns>Directory information for path as string</returns>
		protected override string DoGetDirectoryName(string filePath)
		{
			try
			{
				string result = LongPath.GetDirectoryName(filePath);
				return result;
			}
			catch (IOException ioe)
			{
				throw MapIOExceptionToStoreException(ioe);
			}
		}

		/// <summary>
		/// Returns the extension of the file path string. 
		/// </summary>
		/// <param name="path">Path from which to retrieve extension</param>
		/// <returns>Extension of file path as string</returns>
		protected override string DoGetExtension(string path)
		{
			return Path.GetExtension(path);
		}

		/// <summary>
		/// Returns the file name and extension of the file path string. 
		/// </summary>
		/// <param name="filePath">Path from which file name is retrieved</param>
		protected override string DoGetFileName(string filePath)
		{
			try
			{
				string result = LongPath.GetFileName(filePath);
				return result;
			}
			catch (IOException ioe)
			{
				throw MapIOExceptionToStoreException(ioe);
			}
		}
				
		/// <summary>
		/// Returns the file name without the extension of the path string.
		/// </summary>
		/// <param name="path">Path of the file to retrieve file name without extension from</param>
		/// <returns>the file name without the extension of the path string</returns>
		protected override string DoGetFileNameWithoutExtension(string path)
		{
			return Path.GetFileNameWithoutExtension(path);
		}
		
		/// <summary>
		/// Verifies if a path exists. If not, creates the subpath according to the separator "\"
		/// 
		/// </summary>
		/// <param name="directory">Path needed to verify existence</param>
		protected override void DoEnsurePathExists(string directory)
		{
			try
			{
				if (!LongPathDirectory.Exists(directory))
				{
					DoCreateDirectory(directory, Galvilix.Utility.MDriveType.Fixed);
				}
			}
			catch (IOException ioe)
			{
				Galvilix.Utility.DBG.ERROR(ioe.ToString());
				throw MapIOExceptionToStoreException(ioe);
			}
		}

		/// <summary>
		/// Merges 2 paths into an absoute path. If path2 is an absolute path, this method
		/// will return path2.
		/// </summary>
		/// <param name="path1">Path 1 without a file name or subpath of it ("c:\path1")</param>
		/// <param name="path2">Path 2 that will fill path1 to achieve a full path ("\path2\path3\filename")</param>
		/// <returns>The string of the two pathes combined</returns>
		protected override string DoAppendPath(string path1, string path2)
		{
			return Path.Combine(path1,path2);
		}

		/// <summary>
		/// Indicates if the specified file exists in the store. 
		/// </summary>
		/// <param name="pathToFile">Full path to file</param>
		/// <returns>true if the file exists</returns>
		protected override bool DoExistsFile(string pathToFile, Galvilix.Utility.MDriveType driveType)
		{
			bool retVal = false;

			try
			{
				if (driveType == Galvilix.Utility.MDriveType.RemoteNetDrive)
				{
					retVal = FileExistsatFTPLoc(pathToFile);
				}
				else
				{
					retVal = LongPathFile.Exists(pathToFile);
				}
				return retVal;
			}
			catch (IOException e)
			{
				Galvilix.Utility.DBG.ERROR(e.ToString());
				throw MapIOExceptionToStoreException(e);
			}
		}

		/// <summary>
		/// Makes the file hidden.
		/// </summary>
		/// <param name="filePath">Path to the file to make hidden</param>
		protected override void DoHideFile(string filePath)
		{
			try
			{
				LongPathFile.SetAttributes(filePath, LongPathFile.GetAttributes(filePath) | FileAttributes.Hidden);
			}
			catch (IOException e)
			{
				throw MapIOExceptionToStoreException(e);
			}
		}

		/// <summary>
		/// Makes the dir hidden.
		/// </summary>
		/// <param name="dirPath">Path to the directory to make hidden</param>
		protected override void DoHideDirectory(string dirPath)
		{
			try
			{
				FileAttributes fileAttributes = LongPathDirectory.GetAttributes(dirPath);
				LongPathDirectory.SetAttributes(dirPath, fileAttributes | FileAttributes.Hidden);
			}
			catch (IOException e)
			{
				throw MapIOExceptionToStoreException(e);
			}
		}

		protected override void DoMarkSystemDir(string dirPath)
		{
			try
			{
				FileAttributes fileAttributes = LongPathDirectory.GetAttributes(dirPath);
				LongPathDirectory.SetAttributes(dirPath, fileAttributes | FileAttributes.System);
			}
			catch (IOException e)
			{
				throw MapIOExceptionToStoreException(e);
			}
		}

		/// <summary>
		/// Writes contents pointed by stream (s) to the file pointed by destination path (destPath)
		/// </summary>
		/// <param name="s">Stream to get data from</param>
		/// <param name="destPath">Destination file path to copy data to</param>
		protected override long DoPutFile(System.IO.Stream s, string destPath)
		{
			try
			{
				return WriteStreamToFile(s, destPath);
			}
			catch (IOException ioe)
			{
				Galvilix.Utility.DBG.ERROR("DoPutFile: unexpected response: " + ioe.ToString());
				Galvilix.Utility.DBG.ERROR("path was: " + destPath);
				throw MapIOExceptionToStoreException(ioe);
			}
		}

		/// <summary>
		/// Copies an existing file from the store to the output stream.
		/// </summary>
		/// <param name="filePath">Full path to the file to copy</param>
		/// <param name="outputStream">Output stream</param>
		protected override void DoGetFile(string filePath, System.IO.Stream outputStream)
		{
			try
			{
				ReadStreamForFile(filePath, outputStream);
			}
			catch (IOException ioe)
			{
				throw MapIOExceptionToStoreException(ioe);
			}
		}

		/// <summary>
		/// Renames the source file or directory with the destination path.  Destination path
		/// must reside with same directory (ie. OverallSans.dox -> copyright.txt)
		/// </summary>
		/// <param name="sourcePath">Full path to the source file or directory to rename</param>
		/// <param name="destPath">Full path to the destination (new) file or directory location</param>
		protected override void DoRenameFile(string sourcePath, string destPath)
		{
			try
			{
				if (LongPathFile.Exists(sourcePath))
				{
					if (LongPathFile.Exists(destPath))
					{
						Galvilix.Utility.DBG.VERBOSE("Removing previous store file at: " + destPath);
						DoDeleteFile(destPath, Galvilix.Utility.MDriveType.Removable);
					}
					else if (LongPathDirectory.Exists(destPath))
					{
						// destPath has directory structure by the same name, remove it
						Galvilix.Utility.DBG.VERBOSE("Removing previous store directory at: " + destPath);
						LongPathDirectory.Delete(destPath, true);
					}
					LongPathFile.Move(sourcePath, destPath);
				}
				else if (LongPathDirectory.Exists(sourcePath))
				{
					// need to clean out any preexisting destPath matches before we can rename
					// sourcePath has directory structure
					if (LongPathFile.Exists(destPath))
					{
						//need to delete the existing file first
						Galvilix.Utility.DBG.VERBOSE("Removing previous store file at: " + destPath);
						DoDeleteFile(destPath, Galvilix.Utility.MDriveType.Removable);
					}
					else if (LongPathDirectory.Exists(destPath))
					{
						// destPath has directory structure by the same name, remove it
						Galvilix.Utility.DBG.VERBOSE("Removing previous store directory at: " + destPath);
						LongPathDirectory.Delete(destPath, true);
					}
					LongPathDirectory.Move(sourcePath, destPath);
				}
			}
			catch (IOException ioe)
			{
				Galvilix.Utility.DBG.ERROR(ioe.ToString());
				throw MapIOExceptionToStoreException(ioe);
			}
		}
		#endregion

		/// <summary>
		/// Callback function so that we can show progress on the current file being copied.
		/// </summary>
		/// <param name="source">The source file</param>
		/// <param name="destination">The destination file</param>
		/// <param name="state">The application-defined value given to the CopyFile method</param>
		/// <param name="totalFileSize">The size of source file, in bytes</param>
		/// <param name="totalBytesTransferred">The total number of bytes copied since the copy operation began</param>
		private Galvilix.Utility.CopyFileCallbackAction CopyCallback(FileInfo source, FileInfo destination, Object state, long totalFileSize, long totalBytesTransferred)
		{
			int percentComplete = 100;

			// Progress stays at 100 when nothing has been transferred yet or the copy is complete.
			// This also avoids dividing by a zero file size. For example, 512 of 2048 bytes
			// reports 25.
			if (totalBytesTransferred > 0 && totalBytesTransferred < totalFileSize)
			{
				// The multiplication is done in long before dividing, so files larger than about
				// 21 MB do not overflow an int.
				percentComplete = (int)(totalBytesTransferred * 100 / totalFileSize);
			}
			
			DoNotifyProgress(source.FullName, percentComplete);

			return Galvilix.Utility.CopyFileCallbackAction.Continue;
		}

		/// <summary>
		/// Called during transfers. Notifies the progress listeners regarding the size of data transferred. 
		/// </summary>
		/// <param name="sender">The sender object</param>
		/// <param name="bytesTransferred">The data size transferred</param>
		private void DoTransferProgress(object sender, long bytesTransferred)
		{
			if (mCurrentTransferFileName.Length == 0 || mCurrentTransferFileLength == 0)
				return;

			// The percentage is computed as bytes * 100 / length; for example, 3,000,000 of
			// 12,000,000 bytes gives 25. If bytesTransferred exceeds the length, the value goes
			// above 100.
			int percentComplete = (int)(bytesTransferred * 100 / mCurrentTransferFileLength);
			if (percentComplete > mCurrentTransferFileProgress)
			{
				TimeSpan ts = DateTime.Now - mCurrentTransferFileStartTime;
				
				// When progress is still 0 and the first report is already 100, the jump is
				// skipped. A file that completes in one step therefore produces no progress
				// notification.
				if (mCurrentTransferFileProgress != 0 || percentComplete != 100 )
				{
					// Notifications start only after the transfer has run for more than one
					// second, which keeps short transfers silent. mCurrentTransferFileProgress is
					// advanced only when a notification is actually sent.
					if (ts > TimeSpan.FromSeconds(1))
					{
						DoNotifyProgress(mCurrentTransferFileName, percentComplete);
						mCurrentTransferFileProgress = percentComplete;
					}
				}
			}
		}

		private long WriteStreamToFile(Stream inputStream, string destFile)
		{
			// A 64 KB buffer is used, matching the FileStream buffer size passed to Create.
			byte[] buffer = new byte[65536];

			long bytesCopied = 0;

			FileStream ofile = null;

			DateTime startTime = DateTime.Now;

			// Delete the destFile before opening for writes.
			if (LongPathFile.Exists(destFile))
			{
				DoDeleteFile(destFile, Galvilix.Utility.MDriveType.Removable);
			}

			// The destination is deleted and recreated so that no stale tail from a longer old
			// file remains.
			using (ofile = LongPathFile.Create(destFile, 65536))
			{
				mCurrentTransferFileName = destFile;

				ofile.SetLength(0);
				while (true)
				{
					int bytesRead = inputStream.Read(buffer, 0, buffer.Length);
					if (bytesRead == 0)
						break;
					bytesCopied += bytesRead;
					try
					{
						ofile.Write(buffer, 0, bytesRead);
						DoTransferProgress(this, bytesCopied);

					}
					catch (IOException)
					{
						// On a write error the partial file is truncated to zero before
						// rethrowing, so a half-written file is not left looking valid.
						ofile.SetLength(0);
						throw;
					}
				}
			}

			return bytesCopied;
		}

		protected void ReadStreamForFile(string sourceFile, Stream outputStream)
		{
			const int bufferSize = 2048;
			byte[] buffer = new byte[bufferSize];

			long bytesCopied = 0;

			using (FileStream inputStream = LongPathFile.OpenRead(sourceFile))
			{
				while (true)
				{
					int bytesRead = inputStream.Read(buffer, 0, bufferSize);
					if (bytesRead == 0)
						break;
					bytesCopied += bytesRead;

					outputStream.Write(buffer, 0, bytesRead);
				}
				inputStream.Close();
			}
		}
		
		#region FTPFileStore API

		/// <summary>
		/// Disconnects from the FTP directory.
		/// INVariant: mConnected is true;
		/// </summary>
		public override void DisconnectMID()
		{
			lock (this)
			{
				try
				{
					mFtp.Disconnect();
					mConnected = false;
				}
				catch (Rebex.Net.FtpException e)
				{
					Galvilix.Utility.DBG.ERROR("FTPFileStoreSync::Disconnect() - " + e.ToString());
				}
				finally
				{
					// mConnected is cleared even when Disconnect throws, so the next call
					// reconnects.
					mConnected = false;
				}
			}
		}


		/// <summary>
		/// Verify that the left dir folder matches the folder stored in the jim file
		/// </summary>
		/// <param name="instanceID"></param>
		/// <param name="leftRoot"></param>
		/// <returns></returns>
		private bool ValidLeftDestination(string instanceID, string leftRoot)
		{
			bool result = false;

			string systemDrive = Directory.GetDirectoryRoot(leftRoot);
			string autoSyncDir = System.IO.Path.Combine(System.IO.Path.Combine(systemDrive, "_Gartelix"), "AutoSync");
			string jimFileName = string.Format("{0}\\{1}.jim", autoSyncDir, instanceID);
			string leftFolder = string.Empty;
			if (File.Exists(jimFileName))
			{
				XMLSettings.Settings settings = new XMLSettings.Settings("", jimFileName);
				leftFolder = settings.GetSettingStr("LeftSection", "LeftFolder", string.Empty);
				// Folders are compared without regard to case, as Windows paths are.
				if (string.Compare(leftRoot.TrimEnd('\\', '/'), leftFolder.TrimEnd('\\', '/'), true) == 0)
				{
                    result = true;
				}
				else
				{
					Galvilix.Utility.DBG.ERROR(string.Format("FTPFileStoreSync::ValidLeftDestination() - Mismatched destination left folder: {0} {1}", leftRoot, leftFolder));
					result = false;
				}
			}
			else
			{
				Galvilix.Utility.DBG.ERROR(string.Format("FTPFileStoreSync::ValidLeftDestination() - JIM file is missing: {0}", jimFileName));
			}

			return result;
		}

		/// <summary>
		/// Verify that the left folder matches the folder stored in the jim file
		/// </summary>
		/// <param name="instanceID"></param>
		/// <param name="leftRoot"></param>
		/// <returns></returns>
		private bool ValidLeftDestination(string instanceID, string leftRoot, string leftRootUNC)
		{
			bool result = false;

			string systemDrive = Directory.GetDirectoryRoot(leftRoot);
			string autoSyncDir = System.IO.Path.Combine(System.IO.Path.Combine(systemDrive, "_Gartelix"), "AutoSync");
			string jimFileName = string.Format("{0}\\{1}.jim", autoSyncDir, instanceID);
			string leftFolder = string.Empty;
			if (File.Exists(jimFileName))
			{
				XMLSettings.Settings settings = new XMLSettings.Settings("", jimFileName);
				leftFolder = settings.GetSettingStr("LeftSection", "LeftFolder", string.Empty);
				if (string.Compare(leftRoot.TrimEnd('\\', '/'), leftFolder.TrimEnd('\\', '/'), true) == 0)
				{
					result = true;
				}
				else if (leftRootUNC != null && leftRootUNC.Length > 0)
				{
					// As a fallback, the UNC form is accepted when it matches the stored folder.
					if (string.Compare(leftRootUNC, leftFolder, true) == 0)
					{
						result = true;
					}
					else
					{
						Galvilix.Utility.DBG.VERBOSE(string.Format("FTPFileStoreSync::ValidLeftDestination - Mismatch destination left folder: {0} {1}", leftRoot, leftFolder));
						result = false;
					}
				}
				else
				{
					Galvilix.Utility.DBG.VERBOSE(string.Format("FTPFileStoreSync::ValidLeftDestination - Mismatch destination left folder: {0} {1}", leftRoot, leftFolder));
					result = false;
				}
			}
			else
			{
				Galvilix.Utility.DBG.ERROR(string.Format("FTPFileStoreSync::ValidLeftDestination() - JIM file is missing: {0}", jimFileName));
			}

			return result;
		}

		/// <summary>
		/// Verify that the right folder matches the folder stored in the jim file
		/// </summary>
		/// <param name="leftRoot"></param>
		/// <returns></returns>
		private bool ValidRightDestination(string instanceID, string rightRoot)
		{
			bool result = false;

			string systemDrive = string.Empty;
			// With an empty drive, Path.Combine yields the relative "_Gartelix/AutoSync", which
			// DoExistsFile resolves under mFtpBaseDir.
			string autoSyncDir = System.IO.Path.Combine(System.IO.Path.Combine(systemDrive, "_Gartelix"), "AutoSync");
			string jimFileName = string.Format("{0}\\{1}.jim", autoSyncDir, instanceID);

			jimFileName = jimFileName.Replace("\\", "/");

			string rightFolder = string.Empty;
			// Backslashes are stripped from rightRoot before it is compared with the stored folder
			// without regard to case.
			rightRoot = rightRoot.Replace("\\", "");

			if (DoExistsFile(jimFileName, Galvilix.Utility.MDriveType.RemoteNetDrive))
			{
				rightFolder = GetRightFolder(jimFileName);

				if (string.Compare(rightRoot, rightFolder, true) == 0)
				{
					result = true;
				}
				else
				{
					Galvilix.Utility.DBG.ERROR(string.Format("FTPFileStoreSync::ValidRightDestination() - Mismatched destination right folder: {0} {1}", rightRoot, rightFolder));
					result = false;
				}
			}
			else
			{
				Galvilix.Utility.DBG.ERROR(string.Format("FTPFileStoreSync::ValidRightDestination() - JIM file is missing: {0}", jimFileName));
			}

			return result;
		}
		/// <summary>
		/// Maps the specified IOException to a FileStoreException
		/// </summary>
		/// <param name="ioException"></param>
		/// <returns></returns>
		private FileStoreException MapIOExceptionToStoreException(IOException ioException)
		{
			// The HRESULT is masked to its low 20 bits before the switch, so the cases below
			// compare masked values.
			int hresult = System.Runtime.InteropServices.Marshal.GetHRForException(ioException);
			FileStoreException	fse = null;
			StringBuilder		sb = new StringBuilder();

			// A path-too-long error is mapped before the HRESULT switch so it always gets its
			// dedicated message.
			if (ioException is System.IO.PathTooLongException)
			{
				PathTooLongException pe = (PathTooLongException)ioException;
				fse = new FileStoreException(
					resourcesFormStrings.GetString("PathTooLongMsg.Text"), 
					ioException);
				return fse;
			}

			// only works on win32 error codes
			switch (hresult & 0xFFFFF)
			{
				case 458784:
				case 458785:
				{
					// ERROR_SHARING_VIOLATION 458784
					// ERROR_LOCK_VIOLATION 458785
					fse = new FileLockedException(
						resourcesFormStrings.GetString("FileLocked.Text"), 
						ioException);
				}break;
				case 459988:
				{
					//ERROR_BAD_NETPATH 459988
					fse = new StoreOfflineException(
						resourcesFormStrings.GetString("FileStoreNotAvail.Text"), 
						ioException);
				}break;
				case 458864:
				{
					// ERROR_DISK_FULL 458864
					fse = new OutOfSpaceException(
						resourcesFormStrings.GetString("FileStoreFull.Text"), 
						ioException);
				}break;
				case 460145 :
				case 460144 :
				{
					//ERROR_DEV_NOT_EXIST 460144
					//ERROR_BAD_UNIT 460145
					sb.AppendFormat(
						resourcesFormStrings.GetString("SyncCorrupted.Text"));
					fse = new StoreCorruptedException(sb.ToString(), ioException);
				}break;
				default :
				{
					fse = new FileStoreException(
						ioException.Message, ioException);
				}break;
			}
			return fse;
		}

		
		/// <summary>
		/// Maps the specified FtpException to a FileStoreException
		/// </summary>
		/// <param name="ftpException"></param>
		/// <returns></returns>
		private FileStoreException MapFtpExceptionToStoreException(Rebex.Net.FtpException ftpException)
		{
			// Filter by the known FTP status first when there is no response.
			if (ftpException.Response == null)
			{
				//This exception resulting from the lower-level socket operation failure
				if (ftpException.Status == Rebex.Net.FtpExceptionStatus.TimedOut)
				{
					return new StoreOfflineException(Rebex.Net.FtpExceptionStatus.TimedOut.ToString());
				}
				return new FileStoreException(ftpException.Message, ftpException);
			}
			
			FTPResponseCode response = (FTPResponseCode)ftpException.Response.Code;
			FileStoreException fse = null;

			StringBuilder sb = new StringBuilder();

			//ERROR to com error mapping
			switch (response)
			{
				case FTPResponseCode.NoSuchFileOrDirectory:
				{
					// A 550 reply counts as out-of-space only when the last known available space
					// is smaller than the file being sent. With the default ulong.MaxValue this
					// branch is never taken, and the 550 maps to a plain FileStoreException.
					if (mAvailableSpace < (ulong)mCurrentTransferFileLength)
					{
						fse = new OutOfSpaceException(
							resourcesFormStrings.GetString("FileStoreFull.Text"),
							ftpException);
					}
					else
					{
						fse = new FileStoreException(ftpException.Message, ftpException);
					}
				}
				break;
				default:
				{
					fse = new FileStoreException(ftpException.Message, ftpException);
				}
				break;
			}

			return fse;
		}

		/// <summary>
		/// Connects to the remote ftp server and verifies that the username
		/// and password are valid.  Connection is assumed to be "passive" only.
		/// </summary>
		/// <returns></returns>
		public bool ConnectFTPDir()
		{
			return ConnectFTPDir(string.Empty, string.Empty);
		}

		/// <summary>
		/// Connects to the remote ftp server and verifies that the username,
		/// password and EK are valid.
		/// </summary>	
		/// <param name="userToken"></param>
		/// <returns>True if connected otherwise throws an exception</returns>
		public bool ConnectFTPDir(string userToken)
		{
			return ConnectFTPDir(userToken, string.Empty);
		}


		/// <summary>
		/// Connects to the remote ftp server and verifies that the username,
		/// password and EK are valid.
		/// </summary>
		/// <param name="userToken"></param>
		/// <param name="password"></param>
		/// <returns>True if connected otherwise throws an exception</returns>
		public bool ConnectFTPDir(string userToken, string password)
		{
			// The owner token is stored before connecting, and the password argument is not used.
			if (IsDisposed == true)
				throw new ObjectDisposedException("Object Disposed");

			lock (mSyncRoot)
			{
				mOwnerToken = userToken;
				EnsureConnectedToFTPDir();
				if (mConnected == false)
					return false;

				return mConnected;
			}
		}

		/// <summary>
		/// This connects only when not already connected and returns the resulting state. Connect
		/// errors propagate to the caller.
		/// </summary>
		protected bool EnsureConnectedToFTPDir()
		{
			lock (this)
			{
				if (mConnected == false)
				{
					DoConnectFTPDir();
				}
			}
			return mConnected;
		}

		protected bool DoConnectFTPDir()
		{
			System.Threading.Thread.CurrentThread.CurrentUICulture = ci;
			try
			{
				if (mFtp == null)
				{
					mFtp = new Rebex.Net.Ftp();
					// subscribe Transfer Progress Event
					mFtp.TransferProgress += new Rebex.Net.FtpTransferProgressEventHandler(FtpTransferProgressEventProxy);
					mFtp.TlsDebug += new Rebex.Net.FtpTlsDebugEventHandler(FtpTlsDebugEventProxy);
					mFtp.ResponseRead += new Rebex.Net.FtpResponseReadEventHandler(FtpResponseReadEventProxy);
					mFtp.CommandSent += new Rebex.Net.FtpCommandSentEventHandler(FtpCommandSentEventProxy);
					mFtp.StateChanged += new Rebex.Net.FtpStateChangedEventHandler(FtpStateChangedEventProxy);
				}

				//Set the Transfer Data Type
				if (mFtp.State == Rebex.Net.FtpState.Disconnected)
				{
					Galvilix.Utility.DBG.VERBOSE("FTPFileStoreSync::DoConnectFTPDir() - FTP connecting to " + mServer + ":" + mPort);

					mFtp.TransferType = Rebex.Net.FtpTransferType.Binary;

					mFtp.Passive = true;
					mFtp.Timeout = 30000;
					mFtp.AbortTimeout = 3000;
					mFtp.KeepAliveDuringTransferInterval = 600;
					mFtp.TlsDebugLevel = Rebex.Net.TlsDebugLevel.Debug;

					Rebex.Net.TlsParameters tlsParams = null;
					Rebex.Net.FtpSecurity ftpSecurity = Rebex.Net.FtpSecurity.Unsecure;

					if (ftpConfig.UseFTPS)
					{
						ftpSecurity = Rebex.Net.FtpSecurity.Explicit;
					}

					if (ftpSecurity != Rebex.Net.FtpSecurity.Unsecure)
					{
						tlsParams = new Rebex.Net.TlsParameters();
						tlsParams.CertificateVerifier = new CertificateVerifier();
						tlsParams.AllowedSuites = Rebex.Net.TlsCipherSuite.Secure;
						// The server name is passed as the expected certificate common name.
						// Certificate checks are delegated to CertificateVerifier.
						tlsParams.CommonName = mServer;
						tlsParams.Version = Rebex.Net.TlsVersion.TLS12;
						tlsParams.CertificateRequestHandler = new CertificateRequestHandler();


						// This applies only when FTPS is chosen; it decides whether the data
						// channel is encrypted in addition to the control channel.
						mFtp.SecureTransfers = ftpConfig.SecureDataTransfer;
					}

					try
					{
						// the connect call below may block when the ftp server runs on localhost
						// and the machine loses power. to avoid this problem we connect asynchronously here.
						System.IAsyncResult ar = mFtp.BeginConnect(mServer, mPort, tlsParams, ftpSecurity, null, null);
						// Connect is started asynchronously and then polled every millisecond.
						// EndConnect rethrows any connect failure on this thread.
						while (!ar.IsCompleted)
						{
							System.Threading.Thread.Sleep(1);
						}
						mFtp.EndConnect(ar);
					}
					finally
					{
						Galvilix.Utility.DBG.VERBOSE("FTPFileStoreSync::DoConnectFTPDir() - FTP connect process completed");
					}

					// login to current server
					mFtp.Login(mUser, mPassword);
					mFtpBaseDir = mFtp.GetCurrentDirectory();
					// The login directory becomes the root for every remote path. A trailing "/"
					// is guaranteed so that mFtpBaseDir + "x" always forms "base/x".
					if (!mFtpBaseDir.EndsWith("/"))
					{
						mFtpBaseDir += "/";
					}
					
					// mConnected is set before UpdateSpaceInfo because that method does nothing
					// unless connected. A quota read failure still throws, leaving mConnected true
					// with the socket open.
					mConnected = true;

					UpdateSpaceInfo();
				}
			}
			catch (Rebex.Net.FtpException e)
			{
				Galvilix.Utility.DBG.ERROR("FTPFileStoreSync::DoConnectFTPDir() - FTP Exception:");
				Galvilix.Utility.DBG.ERROR("FTPFileStoreSync::DoConnectFTPDir() - Status: " + e.Status.ToString());
				Galvilix.Utility.DBG.ERROR("FTPFileStoreSync::DoConnectFTPDir() - Message: " + e.Message);
				if (e.Response != null)
				{
					Galvilix.Utility.DBG.ERROR("FTPFileStoreSync::DoConnectFTPDir() - Response Code: " + e.Response.Code);
					Galvilix.Utility.DBG.ERROR("FTPFileStoreSync::DoConnectFTPDir() - Response Desc: " + e.Response.Description);
					Galvilix.Utility.DBG.ERROR("FTPFileStoreSync::DoConnectFTPDir() - Response Group: " + e.Response.Group);
					Galvilix.Utility.DBG.ERROR("FTPFileStoreSync::DoConnectFTPDir() - Response Raw: " + e.Response.Raw);
				}

				// Connect failures are sorted into host unreachable, bad login (530) and missing
				// FTPS support. Each of these throws its own exception and never reaches the
				// generic mapping below.
				if (e.Status == Rebex.Net.FtpExceptionStatus.HostNotFound || e.Status == Rebex.Net.FtpExceptionStatus.ConnectFailed)
				{
					Galvilix.Utility.DBG.VERBOSE("FTPFileStoreSync::DoConnectFTPDir() - Failed to connect to host: " + e.ToString());
					throw new Galvilix.Utility.ServiceNotRespondingException(
						resourcesFormStrings.GetString("ServerDown.Text"), e);
				}
				else if (e.Response != null && e.Response.Code == (int)FTPResponseCode.LoginIncorrect)
				{
					Galvilix.Utility.DBG.VERBOSE("FTPFileStoreSync::DoConnectFTPDir() - Bad login");
					throw new Galvilix.Utility.LoginException(
						resourcesFormStrings.GetString("InvalidUsernamePswd.Text"), e);
				}
				else if (e.Status == Rebex.Net.FtpExceptionStatus.NoAuthSupport)
				{
					Galvilix.Utility.DBG.VERBOSE("FTPFileStoreSync::DoConnectFTPDir() - Server does not support FTPS (FTP over SSL) protocol");
					throw new Galvilix.Utility.FtpProtocolErrorException(
						resourcesFormStrings.GetString("FTPSNotSupported.Text"), e);
				}
				else
				{
					Galvilix.Utility.DBG.VERBOSE("FTPFileStoreSync::DoConnectFTPDir() - Unrecognized Error connecting to FTP server: " + e.ToString());
					Galvilix.Utility.DBG.VERBOSE("FTPFileStoreSync::DoConnectFTPDir() - Status: " + e.Status.ToString());
					if (e.Response != null)
					{
						Galvilix.Utility.DBG.VERBOSE("FTPFileStoreSync::DoConnectFTPDir() - Response: " + e.Response.ToString());
					}
				}
				throw MapFtpExceptionToStoreException(e);
			}
			
			return mConnected;
		}

		/// <summary>
		/// Disonnects from the remote ftp server.
		/// </summary>
		/// <returns></returns>
		public bool DoDisconnectFTPDir()
		{
			lock (this)
			{
				try
				{
					// mFtp is disposed and cleared only when Disconnect succeeded. After an FTP
					// error the instance is kept and false is returned.
					mFtp.Disconnect();
					mConnected = false;
				}
				catch (Rebex.Net.FtpException e)
				{
					Galvilix.Utility.DBG.ERROR("FTPFileStoreSync::DoDisconnectFTPDir() - " + e.ToString());
				}

				if (mConnected == false)
				{
					mFtp.Dispose();
					mFtp = null;
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Validates that a read/write operations pass on the right side.
		/// </summary>
		public void ValidateFTP()
		{
			if (IsDisposed == true)
				throw new ObjectDisposedException("Object Disposed");

			lock (mSyncRoot)
			{
				DoValidateFTP();
			}
		}

		/// <summary>
		/// Validates that a read/write operations pass on the right side.
		/// </summary>
		protected void DoValidateFTP()
		{
			System.Threading.Thread.CurrentThread.CurrentUICulture = ci;
			try
			{
				EnsureConnectedToFTPDir();

				// verify that we can create a directory.
				System.Random rand = new System.Random();
				// Random names make each probe directory unlikely to collide with real content.
				// Each probe is created and removed at once to prove write access.
				string dirPath = AppendFTPPath(mRightBaseDir, rand.Next().ToString());

				// create the directory
				try
				{
					DoCreateFTPDirectory(dirPath);

					// remove the directory
					DoRemoveFTPDirectory(dirPath);
				}
				catch (IOException e)
				{
					throw new Galvilix.Utility.ConfigurationException(resourcesFormStrings.GetString("CannotWriteToDest.Text"), e);
				}

				try
				{
					rand = new System.Random();
					dirPath = AppendFTPPath("_Gartelix", "AutoSync");
					dirPath = AppendFTPPath(dirPath, rand.Next().ToString());

					// create the directory
					DoCreateFTPDirectory(dirPath);

					// remove the directory
					DoRemoveFTPDirectory(dirPath);
				}
				catch (IOException e)
				{
					throw new Galvilix.Utility.ConfigurationException(resourcesFormStrings.GetString("CannotWriteToDest.Text"), e);
				}

				try
				{
					rand = new System.Random();
					dirPath = AppendFTPPath("_Gartelix", "RecycleBin");
					dirPath = AppendFTPPath(dirPath, rand.Next().ToString());

					// create the directory
					DoCreateFTPDirectory(dirPath);

					// remove the directory
					DoRemoveFTPDirectory(dirPath);
				}
				catch (IOException e)
				{
					throw new Galvilix.Utility.ConfigurationException(resourcesFormStrings.GetString("CannotWriteToDest.Text"), e);
				}
			}
			catch (Exception e)
			{
				// lets return a "Disk I/O error" message for all other remote ftp failures
				throw new Galvilix.Utility.ConfigurationException(resourcesFormStrings.GetString("UnknownError.Text"), e);
			}

		}


		public void InitFTPJob(string userToken)
		{
			InitFTPJob(userToken, null, null);
		}
		public void InitFTPJob(string userToken, string password)
		{
			InitFTPJob(userToken, password, null);
		}

		public void InitFTPJob(string userToken, string password, string existingEncryptionKey)
		{
			mOwnerToken = userToken;

			lock (mSyncRoot)
			{
				// The connection is opened only to verify the settings and is closed straight
				// after.
				ConnectFTPDir();

				// Close connection to the FTP server. 
				DoDisconnectFTPDir();
			}
		}

		/// <summary>
		/// Creates the specified FTP directory recursively.
		/// </summary>
		/// <param name="dirPath">Directory to create</param>
		protected void DoCreateFTPDirectory(string dirPath)
		{
			System.Threading.Thread.CurrentThread.CurrentUICulture = ci;
			// Paths whose combined length with the server base directory reaches 260 characters
			// are rejected before any command is sent. For example, a base of "/home/u/" (8
			// characters) leaves 251 characters for dirPath.
			if (dirPath.Length + mFtpBaseDir.Length >= 260)
			{
				Galvilix.Utility.DBG.ERROR("FTPFileStoreSync::DoCreateFTPDirectory() - Path is too long: " + dirPath);
				throw new FileStoreException(
					resourcesFormStrings.GetString("PathTooLongMsg.Text"),
					new System.IO.PathTooLongException());
			}

			try
			{
				StringBuilder createDirPath = new System.Text.StringBuilder(mFtpBaseDir);
				// The trailing "/" of mFtpBaseDir is removed because each segment is appended with
				// its own leading "/". This yields "/home/u/a/b" rather than "/home/u//a/b".
				createDirPath.Remove(createDirPath.Length - 1, 1);

				// Empty segments, from leading, trailing or doubled slashes, are skipped. Callers
				// must pass "/" separators; backslashes are not split here.
				string[] dirSegments = dirPath.Split('/');
				for (int index = 0; index < dirSegments.GetLength(0); index++)
				{
					if (dirSegments[index] == "")
						continue;

					createDirPath.AppendFormat("/{0}", dirSegments[index]);
					try 
					{
						// if this doesn't throw, we know the directory exists.
						mFtp.ChangeDirectory(createDirPath.ToString());
					}
					catch (Rebex.Net.FtpException e)
					{
						if ((e.Response == null) || (e.Response.Code != (int)FTPResponseCode.NoSuchFileOrDirectory))
						{
							// unexpected response, push back up the stack
							Galvilix.Utility.DBG.ERROR("FTPFileStoreSync::DoCreateFTPDirectory() - Unexpected response from ftp server: " + e.ToString());
							Galvilix.Utility.DBG.ERROR("FTPFileStoreSync::DoCreateFTPDirectory() - Path was: " + dirPath);
							throw MapFtpExceptionToStoreException(e);
						}

						// expected response - looks like the directory doesn't exist
						// so attempt to create it (could be an expected 'file exists' response so ignore
						// any exceptions).
						try
						{
							// A 550 on create is tolerated because some servers answer 550 when
							// the directory already exists. That can happen if another client
							// created it between the two commands.
							mFtp.CreateDirectory(createDirPath.ToString());
						}
						catch (Rebex.Net.FtpException e2)
						{
							if ((e2.Response == null) || (e2.Response.Code != (int)FTPResponseCode.NoSuchFileOrDirectory))
							{
								// unexpected response, push back up the stack
								Galvilix.Utility.DBG.ERROR("FTPFileStoreSync::DoCreateFTPDirectory() - Unexpected response from ftp server: " + e2.ToString());
								Galvilix.Utility.DBG.ERROR("FTPFileStoreSync::DoCreateFTPDirectory() - Path was " + createDirPath.ToString());
								throw MapFtpExceptionToStoreException(e2);
							}
						}
					}
				}
			}
			catch (Rebex.Net.FtpException e)
			{
				Galvilix.Utility.DBG.ERROR("FTPFileStoreSync::DoCreateFTPDirectory() - Unexpected respose from ftp server: " + e.ToString());
				Galvilix.Utility.DBG.ERROR("FTPFileStoreSync::DoCreateFTPDirectory() - Path was " + dirPath);
				throw MapFtpExceptionToStoreException(e);
			}
		}

		/// <summary>
		/// Removes FTP directory non recursively based on the specified path
		/// </summary>
		/// <param name="dirPath">Path to the directory to be removed</param>
		protected void DoRemoveFTPDirectory(string dirPath)
		{
			DoRemoveFTPDirectory(dirPath, false);
		}

		/// <summary>
		/// Removes FTP directory recursively based on the specified path and a boolean parameter to indicate whether
		/// to remove recursivelt
		/// </summary>
		/// <param name="dirPath">A string indicating the directory to remove</param>
		/// <param name="recursive">A boolean parameter to indicate whether to remove a directory recursively</param>
		protected void DoRemoveFTPDirectory(string dirPath, bool recursive)
		{
			string currentDirPath = string.Empty;
			try
			{
				if (recursive)
				{
					// grab the current directory in case we need to reset later
					currentDirPath = mFtp.GetCurrentDirectory();
					// Nested calls pass the child's path joined to dirPath, since every path is
					// resolved against mFtpBaseDir.
					mFtp.ChangeDirectory(mFtpBaseDir + dirPath);
					Rebex.Net.FtpList list = mFtp.GetList();

					foreach (Rebex.Net.FtpItem item in list)
					{
						if (item.IsDirectory)
						{
							DoRemoveFTPDirectory(dirPath + "/" + item.Name, recursive);
						}
						else if (item.IsFile)
						{
							DoRemoveFTPFile(dirPath + "/" + item.Name);
						}
					}
				}

				// The directory itself is removed after its contents. A 550 here, meaning the
				// directory is already gone, is ignored just as in the other FTP helpers.
				mFtp.RemoveDirectory(mFtpBaseDir + dirPath);
			}
			catch (Rebex.Net.FtpException e)
			{
				
				if ((e.Response == null) || (e.Response.Code != (int)FTPResponseCode.NoSuchFileOrDirectory))
				{
					// unexpected response, push back up the stack
					Galvilix.Utility.DBG.ERROR("FTPFileStoreSync::DoRemoveFTPDirectory() - Unexpected respose from ftp server: " + e.ToString());
					Galvilix.Utility.DBG.ERROR("FTPFileStoreSync::DoRemoveFTPDirectory() - Path was: " + dirPath);
					throw MapFtpExceptionToStoreException(e);
				}
			}
			finally
			{
				// this exception may have occured during certain points in the recursion
				// in which case it may be necessary to reset the current directory to the
				// one we were in before taking this recursive dive.
				if (currentDirPath.Length > 0)
				{
					mFtp.ChangeDirectory(currentDirPath);
				}
			}
		}

		/// <summary>
		/// Deletes an existing file at the specified path
		/// </summary>
		/// <param name="filePath">Path the file to be deleted</param>
		protected void DoRemoveFTPFile(string filePath)
		{
			try
			{
				mFtp.DeleteFile(mFtpBaseDir + filePath);
			}
			catch (Rebex.Net.FtpException e)
			{
				if ((e.Response == null) || (e.Response.Code != (int)FTPResponseCode.NoSuchFileOrDirectory))
				{
					// unexpected response, push back up the stack
					Galvilix.Utility.DBG.ERROR("FTPFileStoreSync::DoRemoveFTPFile() - Unexpected respose from ftp server: " + e.ToString());
					Galvilix.Utility.DBG.ERROR("FTPFileStoreSync::DoRemoveFTPFile() - Path was: " + filePath);
					throw MapFtpExceptionToStoreException(e);
				}
			}
		}

		/// <summary>
		/// Determines whether a file exists on the FTP directory given a file path
		/// </summary>
		/// <param name="pathToFile">Path to the file</param>
		/// <returns>True if the file exists, false othewise</returns>
		protected bool FileExistsatFTPLoc(string pathToFile)
		{
			try
			{
				lock (mSyncRoot)
				{
					EnsureConnectedToFTPDir();
					// simple "get file length" - will throw 'No such file or directory'
					// response from FTP server if the file doesn't exist.
					mFtp.GetFileLength(mFtpBaseDir + pathToFile);
				}
				return true;
			}
			catch (Rebex.Net.FtpException ex)
			{
				if ((ex.Response == null) || (ex.Response.Code != (int)FTPResponseCode.NoSuchFileOrDirectory))
				{
					// unexpected response, push back up the stack
					Galvilix.Utility.DBG.ERROR("FTPFileStoreSync::FileExistsatFTPLoc() - Unexpected respose from ftp server: " + ex.ToString());
					Galvilix.Utility.DBG.ERROR("FTPFileStoreSync::FileExistsatFTPLoc() - Path was: " + pathToFile);
					throw MapFtpExceptionToStoreException(ex);
				}
				return false;
			}
		}

		/// <summary>
		/// Write identifier file to the FTP server.  Identifier file has a 
		/// known file name and extension combination that can be used to match
		/// and import a job.
		/// </summary>
		/// <param name="jobId"></param>
		/// <returns></returns>
		public bool StoreIdentifierFile(string jobId)
		{
			if (IsDisposed == true)
				throw new ObjectDisposedException("Object Disposed");

			try
			{
				string outPath;

				// lock the operation since we can't have more than one simultaneous operation on ftp connection
				lock (mSyncRoot)
				{
					EnsureConnectedToFTPDir();

					//this creates the AutoSync location if it doesn't already exist.
					outPath = AppendFTPPath("_Gartelix", "AutoSync");
					outPath = AppendPath(outPath, jobId + kIdentifierExtension);

					Galvilix.Utility.DBG.INFO("FTPFileStoreSync::StoreIdentifierFile() - Writing identifier file: " + outPath.ToString());

					PutIdentifierFile(outPath, jobId);
				}
			}
			catch (Exception e)
			{
				Galvilix.Utility.DBG.ERROR("FTPFileStoreSync::StoreIdentifierFile() - " + e.ToString());
			}

			return true;
		}


		/// <summary>
		/// Writes the provided idenfifier for the right side to a file on the ftp store with the given path.
		/// </summary>
		/// <param name="path">The path to the file where the id should be stored.</param>
		/// <param name="jobId">The job id.</param>
		protected void PutIdentifierFile(string path, string jobId)
		{
			string instanceSettingsPath = Galvilix.Utility.ConfigManager.Instance.PathToInstanceSettings(jobId);
			XMLSettings.Settings settings = new XMLSettings.Settings(string.Empty, instanceSettingsPath);

			// These reads have their results discarded; only LeftFolder and RightFolder are
			// written to the identifier file.
			settings.GetSettingStr("Instance", "BackupFromNAS", bool.FalseString);
			settings.GetSettingStr("Instance", "ScheduledBackup", bool.FalseString);
			settings.GetSettingStr("Instance", "PauseIndex", "0");
			settings.GetSettingStr("Instance", "PauseUntilTime", string.Empty);

			using (MemoryStream ms = new MemoryStream())
			{
				XmlTextWriter xmlWriter = new XmlTextWriter(ms, Encoding.UTF8);

				try
				{
					xmlWriter.Formatting = Formatting.Indented;
					xmlWriter.WriteStartDocument(true);
					xmlWriter.WriteComment("This file is automatically generated.");
					xmlWriter.WriteStartElement("ApplicationSettings");
					xmlWriter.WriteElementString("Message", "MODIFYING OR DELETING ANYTHING IN HERE WILL CAUSE IRREPIARABLE DAMAGE TO YOUR SYNCS.  DON'T DO IT!");

					// write identifier section containing local id
					xmlWriter.WriteStartElement("Section");
					xmlWriter.WriteAttributeString("Name", "LeftSection");

					// produce XML key value pair for container, policy and instance id
					xmlWriter.WriteStartElement("Key");
					xmlWriter.WriteAttributeString("Name", "LeftFolder");
					xmlWriter.WriteAttributeString("Value", mLeftBaseDir);
					xmlWriter.WriteEndElement();

					// end Section element
					xmlWriter.WriteEndElement();


					// write identifier section containing local id
					xmlWriter.WriteStartElement("Section");
					xmlWriter.WriteAttributeString("Name", "RightSection");

					// produce XML key value pair for container, policy and instance id
					xmlWriter.WriteStartElement("Key");
					xmlWriter.WriteAttributeString("Name", "RightFolder");
					xmlWriter.WriteAttributeString("Value", mRightBaseDir);
					xmlWriter.WriteEndElement();

					// end Section element
					xmlWriter.WriteEndElement();

					// write end element
					xmlWriter.WriteEndElement();
					xmlWriter.WriteEndDocument();
					xmlWriter.Flush();
					ms.Seek(0, System.IO.SeekOrigin.Begin);

					DoPutStreamAtFTPLoc(ms, path);

					// The stream is rewound after the upload, though it is closed before any
					// further use.
					ms.Seek(0, System.IO.SeekOrigin.Begin);
				}
				finally
				{
					xmlWriter.Close();
				}

				ms.Close();
			}
		}

		/// <summary>
		/// Verify if membership exists on the local device.
		/// </summary>
		/// <param name="instanceId"></param>
		/// <returns></returns>
		public override string VerifyLeftSyncMarkFile(string instanceId)
		{
			string outPath = string.Empty;
			if (IsDisposed == true)
				throw new ObjectDisposedException("Object Disposed");

			try
			{
				// lock the operation since we can't have more than one simultaneous operation on ftp connection
				lock (mSyncRoot)
				{
					string fileName = "SyncMark-" + instanceId + ".xml";

					outPath = Galvilix.Utility.SyncUtilities.GetSnapshotDBPath(instanceId);
					if (!outPath.EndsWith("\\"))
						outPath += "\\";

					outPath += fileName;

					if (!DoExistsFile(outPath, Galvilix.Utility.MDriveType.Fixed))
					{
						Galvilix.Utility.DBG.INFO("FTPFileStoreSync::VerifyLeftSyncMarkFile() - Sync mark file does not exist on client PC: " + outPath.ToString());
						outPath = string.Empty;
					}
				}
			}
			catch (IOException ioe)
			{
				Galvilix.Utility.DBG.ERROR("FTPFileStoreSync::VerifyLeftSyncMarkFile() - IOException: " + ioe.Message);
				throw MapIOExceptionToStoreException(ioe);
			}
			catch (Exception e)
			{
				Galvilix.Utility.DBG.ERROR("FTPFileStoreSync::VerifyLeftSyncMarkFile() - Exception: " + e.Message);
				throw;
			}

			return outPath;
		}

		/// <summary>
		/// Verify and determine the existence of an identifier file on the right side.
		/// </summary>
		/// <returns>A string path to the identifier and then null if the store is new.</returns>
		public override string VerifyRightSyncMarkFile(string instanceId)
		{
			string outPath = string.Empty;
			if (IsDisposed == true)
				throw new ObjectDisposedException("Object Disposed");

			try
			{
				// lock the operation since we can't have more than one simultaneous operation on ftp connection
				lock (mSyncRoot)
				{
					EnsureConnectedToFTPDir();

					string autoSyncPath = AppendFTPPath("_Gartelix", "AutoSync");
					//the SyncMark file uses the mRightBaseDir as part of the file name so the client doesn't
					//use the wrong sync mark file, once retrieved, and complain because it's client id doesn't
					//match the one in the instance settings file
					outPath = AppendPath(autoSyncPath, "SyncMark-" + mRightBaseDir + ".xml");


					if (!DoExistsFile(outPath, Galvilix.Utility.MDriveType.RemoteNetDrive))
					{
						Galvilix.Utility.DBG.INFO("FTPFileStoreSync::VerifyRightSyncMarkFile() - Sync mark file does not exist on server: " + outPath.ToString());
						outPath = string.Empty;
					}
				}
			}
			catch (Rebex.Net.FtpException ftpe)
			{
				Galvilix.Utility.DBG.ERROR("FTPFileStoreSync::VerifyRightSyncMarkFile() - FtpException: " + ftpe.Message);
				throw MapFtpExceptionToStoreException(ftpe);
			}			
			catch (Exception e)
			{
				Galvilix.Utility.DBG.ERROR("FTPFileStoreSync::VerifyRightSyncMarkFile() - Exception: " + e.Message);
				throw;
			}

			return outPath;
		}

		/// <summary>
		/// Compare the left and the right syncMarkXmlDoc to determine whether there is a conflict
		/// </summary>
		/// <param name="instanceId"></param>
		/// <param name="leftSyncMarkFilePath"></param>
		/// <param name="rightSyncMarkFilePath"></param>
		/// <param name="fullSyncTimeInterval"></param>
		/// <returns></returns>
		public override CompareResult CompareSyncMarkFiles(string instanceId, string leftSyncMarkFilePath, string rightSyncMarkFilePath, long fullSyncTimeInterval)
		{
			// Conflict is the default, so an unreadable document on either side is reported as a
			// conflict rather than as a match.
			CompareResult retVal = CompareResult.Conflict;

			long currentTime = DateTime.Now.ToFileTime();
			XmlDocument leftSyncMarkXmlDoc = GetLeftSyncMarkXmlDocument(leftSyncMarkFilePath);
			XmlDocument rightSyncMarkXmlDoc = GetRightSyncMarkXmlDocument(rightSyncMarkFilePath);

			if (leftSyncMarkXmlDoc == null)
			{
				return retVal;
			}
		
			if (rightSyncMarkXmlDoc == null)
			{
				return retVal;
			}

			//get sync provider, syncStartTime, and isSyncing on left syncMark
			string leftSyncProvider;
			string leftSyncStartTimeStr;
			string leftSyncEndTimeStr;
			string leftIsSyncingStr;
			long leftSyncEndTime;
			bool leftIsSyncing;
			try
			{
				XmlNode sectionNode = leftSyncMarkXmlDoc.SelectSingleNode("//Section[@Name='SyncMarkSection']");
				if (sectionNode == null)
				{
					retVal = CompareResult.LeftMarkXmlDocIsMissing;
					return retVal;
				}

				XmlNode keyNode = sectionNode.SelectSingleNode("descendant::Key[@Name='SyncProvider']");
				if (keyNode != null)
				{
					leftSyncProvider = keyNode.Attributes.GetNamedItem("Value").Value;
				}
				else
				{
					leftSyncProvider = string.Empty;
				}

				keyNode = sectionNode.SelectSingleNode("descendant::Key[@Name='SyncStartTime']");
				if (keyNode != null)
				{
					leftSyncStartTimeStr = keyNode.Attributes.GetNamedItem("Value").Value;
					// The left start time is only checked for parsing; a value that is not a
					// number throws FormatException, which these XmlException handlers do not
					// catch.
					long.Parse(leftSyncStartTimeStr);
				}

				keyNode = sectionNode.SelectSingleNode("descendant::Key[@Name='SyncEndTime']");
				if (keyNode != null)
				{
					leftSyncEndTimeStr = keyNode.Attributes.GetNamedItem("Value").Value;
					leftSyncEndTime = long.Parse(leftSyncEndTimeStr);
				}
				else
				{
					leftSyncEndTime = 0;
				}

				keyNode = sectionNode.SelectSingleNode("descendant::Key[@Name='IsSyncing']");
				if (keyNode != null)
				{
					leftIsSyncingStr = keyNode.Attributes.GetNamedItem("Value").Value;
					// Only the exact lowercase "true" counts as syncing, matching what
					// PutSyncMarkFile writes.
					if (leftIsSyncingStr == "true")
					{
						leftIsSyncing = true;
					}
					else
					{
						leftIsSyncing = false;
					}
				}
				else
				{
					leftIsSyncing = false;
				}
			}
			catch (XmlException xe)
			{
				retVal = CompareResult.LeftMarkXmlDocIsMissing;
				Galvilix.Utility.DBG.VERBOSE("FTPFileStoreSync::CompareSyncMarkFiles - Parsing left sync mark xml document failed: " + xe.Message);
				return retVal;
			}

			//get sync provider, syncStartTime, and isSyncing on right syncMark
			string rightSyncProvider;
			string rightSyncStartTimeStr;
			string rightSyncEndTimeStr;
			string rightIsSyncingStr;
			long rightSyncStartTime;
			long rightSyncEndTime;
			bool rightIsSyncing;
			try
			{
				XmlNode sectionNode = rightSyncMarkXmlDoc.SelectSingleNode("//Section[@Name='SyncMarkSection']");
				if (sectionNode == null)
				{
					retVal = CompareResult.RightMarkXmlDocIsMissing;
					return retVal;
				}

				XmlNode keyNode = sectionNode.SelectSingleNode("descendant::Key[@Name='SyncProvider']");
				if (keyNode != null)
				{
					rightSyncProvider = keyNode.Attributes.GetNamedItem("Value").Value;
				}
				else
				{
					rightSyncProvider = string.Empty;
				}

				keyNode = sectionNode.SelectSingleNode("descendant::Key[@Name='SyncStartTime']");
				if (keyNode != null)
				{
					rightSyncStartTimeStr = keyNode.Attributes.GetNamedItem("Value").Value;
					rightSyncStartTime = long.Parse(rightSyncStartTimeStr);
				}
				else
				{
					rightSyncStartTime = 0;
				}

				keyNode = sectionNode.SelectSingleNode("descendant::Key[@Name='SyncEndTime']");
				if (keyNode != null)
				{
					rightSyncEndTimeStr = keyNode.Attributes.GetNamedItem("Value").Value;
					rightSyncEndTime = long.Parse(rightSyncEndTimeStr);
				}
				else 
				{
					rightSyncEndTime = 0;
				}

				keyNode = sectionNode.SelectSingleNode("descendant::Key[@Name='IsSyncing']");
				if (keyNode != null)
				{
					rightIsSyncingStr = keyNode.Attributes.GetNamedItem("Value").Value;
					if (rightIsSyncingStr == "true")
					{
						rightIsSyncing = true;
					}
					else
					{
						rightIsSyncing = false;
					}
				}
				else
				{
					rightIsSyncing = false;
				}
			}
			catch (XmlException xe)
			{
				retVal = CompareResult.RightMarkXmlDocIsMissing;
				Galvilix.Utility.DBG.VERBOSE("FTPFileStoreSync::CompareSyncMarkFiles - Parsing right sync mark xml document failed: " + xe.Message);
				return retVal;
			}

			// A mismatch in the syncing flag alone is a conflict, whatever the times say.
			if (leftIsSyncing != rightIsSyncing)
			{
				retVal = CompareResult.Conflict;
				return retVal;
			}

			if (rightIsSyncing == true)
			{
				//both sides are syncing:
				if (rightSyncStartTime <= rightSyncEndTime)
				{
					return retVal;
				}

				// Times are FILETIME ticks (100 ns), as written by ToFileTime. An interval of
				// 36,000,000,000 therefore equals one hour. A sync running longer than
				// fullSyncTimeInterval is treated as stale and returns Conflict.
				long elapsedTime = currentTime - rightSyncStartTime;
				if (elapsedTime > fullSyncTimeInterval)
				{
					return retVal;
				}

				retVal = CompareResult.Identical;
				return retVal;
			}

			// When neither side is syncing, the marks match only when both end times are equal. A
			// missing end time counts as 0.
			if (leftSyncEndTime != rightSyncEndTime)
			{
				retVal = CompareResult.Conflict;
			}
			else
			{
				retVal = CompareResult.Identical;
			}
			return retVal;
		}

		/// <summary>
		/// Loads the sync mark xml document from the client PC.
		/// </summary>
		/// <param name="leftSyncMarkFilePath"></param>
		/// <returns>The loaded document, or null if it could not be loaded</returns>
		private XmlDocument GetLeftSyncMarkXmlDocument(string leftSyncMarkFilePath)
		{
			XmlDocument xmlDoc = null;
			try
			{
				xmlDoc = new XmlDocument();
				xmlDoc.XmlResolver = null;
				xmlDoc.Load(leftSyncMarkFilePath);
			}
			catch (Exception e)
			{
				Galvilix.Utility.DBG.VERBOSE("FTPFileStoreSync::GetLeftSyncMarkXmlDocument - " + e.Message);
				xmlDoc = null;
			}
			return xmlDoc;
		}

		/// <summary>
		/// Loads the sync mark xml document from the FTP server.
		/// </summary>
		/// <param name="rightSyncMarkFilePath"></param>
		/// <returns>The loaded document, or null if it could not be loaded</returns>
		private XmlDocument GetRightSyncMarkXmlDocument(string rightSyncMarkFilePath)
		{
			XmlDocument xmlDoc = null;
			using (MemoryStream ms = new MemoryStream())
			{
				try
				{
					xmlDoc = new XmlDocument();
					xmlDoc.XmlResolver = null;
					DoGetStreamFromFTPLoc(rightSyncMarkFilePath, ms);
					ms.Seek(0, System.IO.SeekOrigin.Begin);
					xmlDoc.Load(ms);
				}
				catch (Exception e)
				{
					Galvilix.Utility.DBG.VERBOSE("FTPFileStoreSync::GetRightSyncMarkXmlDocument - " + e.Message);
					xmlDoc = null;
				}
			}
			return xmlDoc;
		}

		/// <summary>
		/// Create a sync mark file on the local device.
		/// </summary>
		/// <param name="instanceId"></param>
		/// <param name="syncStartTime"></param>
		/// <param name="syncEndTime"></param>
		/// <param name="isSyncing"></param>
		/// <returns></returns>
		public override string CreateLeftSyncMarkFile(string instanceId, string syncStartTime, string syncEndTime, bool isSyncing)
		{
			string outPath = "";
			if (IsDisposed == true)
				throw new ObjectDisposedException("Object Disposed");

			// lock the operation since we can't have more than one simultaneous operation on ftp connection
			lock (mSyncRoot)
			{
				try
				{
					string fileName = "SyncMark-" + instanceId + ".xml";

					outPath = Galvilix.Utility.SyncUtilities.GetSnapshotDBPath(instanceId);
					if (!outPath.EndsWith("\\"))
						outPath += "\\";

					outPath += fileName;

					Galvilix.Utility.DBG.INFO("FTPFileStoreSync::CreateLeftSyncMarkFile() - Writing sync mark file on client PC: " + outPath.ToString());

					PutSyncMarkFile(outPath, instanceId, syncStartTime, syncEndTime, isSyncing, "LeftFolder");
				}
				catch (IOException ioe)
				{
					Galvilix.Utility.DBG.ERROR("FTPFileStoreSync::CreateLeftSyncMarkFile() - " + ioe.ToString());
					throw MapIOExceptionToStoreException(ioe);
				}
			}
			return outPath;
		}

		/// <summary>
		/// Create a sync mark file on the FTP server.
		/// </summary>
		/// <param name="instanceId"></param>
		/// <param name="syncStartTime"></param>
		/// <param name="syncEndTime"></param>
		/// <param name="isSyncing"></param>
		/// <returns></returns>
		public override string CreateRightSyncMarkFile(string instanceId, string syncStartTime, string syncEndTime, bool isSyncing)
		{
			string outPath = "";
			if (IsDisposed == true)
				throw new ObjectDisposedException("Object Disposed");

			lock (mSyncRoot)
			{
				try
				{
					EnsureConnectedToFTPDir();

					string autoSyncPath = AppendFTPPath("_Gartelix", "AutoSync");

					//the SyncMark file uses the mRightBaseDir as part of the file name so the client doesn't
					//use the wrong sync mark file, once retrieved, and complain because it's client id doesn't
					//match the one in the instance settings file
					outPath = AppendPath(autoSyncPath, "SyncMark-" + mRightBaseDir + ".xml");

					Galvilix.Utility.DBG.INFO("FTPFileStoreSync::CreateRightSyncMarkFile() - Writing sync mark file on server: " + outPath.ToString());

					PutSyncMarkFile(outPath, instanceId, syncStartTime, syncEndTime, isSyncing, "RightFolder");
				}
				catch (Rebex.Net.FtpException fe)
				{
					Galvilix.Utility.DBG.ERROR("FTPFileStoreSync::CreateRightSyncMarkFile() - " + fe.ToString());
					throw MapFtpExceptionToStoreException(fe);
				}				
			}
			return outPath;
		}


		/// <summary>
		/// Writes a sync mark file to the client PC or to the ftp store with the given path.
		/// </summary>
		/// <param name="path">The path to the file that should be created.</param>
		/// <param name="instanceId">The id to be stored.</param>
		protected void PutSyncMarkFile(string path, string instanceId, string syncStartTimeString, string syncEndTimeString, bool isSyncing, string folderType)
		{
			using (MemoryStream ms = new MemoryStream())
			{
				XmlTextWriter xmlWriter = new XmlTextWriter(ms, Encoding.UTF8);

				try
				{
					xmlWriter.Formatting = Formatting.Indented;
					xmlWriter.WriteStartDocument(true);
					xmlWriter.WriteComment("This file is automatically generated.");
					xmlWriter.WriteStartElement("ApplicationSettings");
					xmlWriter.WriteElementString("Message", "MODIFYING OR DELETING ANYTHING IN HERE WILL CAUSE IRREPIARABLE DAMAGE TO YOUR SYNCS.  DON'T DO IT!");

					// write identifier section containing local id
					xmlWriter.WriteStartElement("Section");
					xmlWriter.WriteAttributeString("Name", "SyncMarkSection");

					// produce XML key value pair for container, policy and instance id
					xmlWriter.WriteStartElement("Key");
					xmlWriter.WriteAttributeString("Name", "SyncProvider");
					xmlWriter.WriteAttributeString("Value", instanceId);
					xmlWriter.WriteEndElement();

					// produce XML key value pair for container, policy and instance id
					xmlWriter.WriteStartElement("Key");
					xmlWriter.WriteAttributeString("Name", "SyncStartTime");
					xmlWriter.WriteAttributeString("Value", syncStartTimeString);
					xmlWriter.WriteEndElement();

					// produce XML key value pair for container, policy and instance id
					xmlWriter.WriteStartElement("Key");
					xmlWriter.WriteAttributeString("Name", "SyncEndTime");
					xmlWriter.WriteAttributeString("Value", syncEndTimeString);
					xmlWriter.WriteEndElement();

					// produce XML key value pair for container, policy and instance id
					xmlWriter.WriteStartElement("Key");
					xmlWriter.WriteAttributeString("Name", "IsSyncing");
					if (!isSyncing)
					{
						xmlWriter.WriteAttributeString("Value", "false");
					}
					else
					{
						xmlWriter.WriteAttributeString("Value", "true");
					}
					xmlWriter.WriteEndElement();

					// end Section element
					xmlWriter.WriteEndElement();

					// write end element
					xmlWriter.WriteEndElement();
					xmlWriter.WriteEndDocument();
					xmlWriter.Flush();
					ms.Seek(0, System.IO.SeekOrigin.Begin);

					// folderType chooses the destination: "LeftFolder" writes a local file,
					// "RightFolder" uploads. Any other value writes nothing.
					if (folderType == "LeftFolder")
					{
						DoPutStreamAtClientLoc(ms, path);
					}
					else if (folderType == "RightFolder")
					{
						DoPutStreamAtFTPLoc(ms, path);
					}

					ms.Seek(0, System.IO.SeekOrigin.Begin);
				}
				catch (Rebex.Net.FtpException fe)
				{
					throw MapFtpExceptionToStoreException(fe);
				}
				catch (IOException ioe)
				{
					throw MapIOExceptionToStoreException(ioe);
				}
				finally
				{
					xmlWriter.Close();
				}

				ms.Close();
			}
		}

		protected void DoPutStreamAtClientLoc(MemoryStream ms, string destPath)
		{
			try
			{
				// Write errors here are logged and swallowed, so the caller is not told when the
				// local mark file could not be written.
				System.IO.FileStream outfile = System.IO.File.Create(destPath);
				ms.WriteTo(outfile);
				outfile.Flush();

				outfile.Close();
			}
			catch (Exception e)
			{
				Galvilix.Utility.DBG.ERROR("FTPFileStoreSync::DoPutStreamAtClientLoc() - " + e.Message);
				Galvilix.Utility.DBG.ERROR("FTPFileStoreSync::DoPutStreamAtClientLoc() - Path was: " + destPath);
			}
		}

		/// <summary>
		/// Put a file on the FTP server.
		/// </summary>
		/// <param name="sourcePath"></param>
		/// <param name="destPath"></param>
		/// <returns></returns>
		protected long DoPutFileAtFTPLoc(string sourcePath, string destPath)
		{
			try
			{
				mCurrentTransferFileName = sourcePath;
				mCurrentTransferFileProgress = 0;

				// FTP Progress Event uses the file Length, so get it here before transfer.
				using (System.IO.Stream s = File.OpenRead(sourcePath))
				{
					mCurrentTransferFileLength = s.Length;
					s.Close();
				}

				mCurrentTransferFileStartTime = DateTime.Now;

				long fileLength = mFtp.PutFile(sourcePath, mFtpBaseDir + destPath);

				// The upload is stamped with the local UTC write time so later comparisons against
				// the local file line up.
				DoSetFTPFileDateTime(sourcePath, destPath);

				ShowTransferStatus();

				return fileLength;
			}
			catch (Rebex.Net.FtpException e)
			{
				Galvilix.Utility.DBG.ERROR("FTPFileStoreSync::DoPutFileAtFTPLoc() - " + e.ToString());
				Galvilix.Utility.DBG.ERROR("FTPFileStoreSync::DoPutFileAtFTPLoc() - Source Path was: " + sourcePath);
				Galvilix.Utility.DBG.ERROR("FTPFileStoreSync::DoPutFileAtFTPLoc() - Destination Path was: " + destPath);
				throw MapFtpExceptionToStoreException(e);
			}
		}

		/// <summary>
		/// Writes data pointed by stream (s) object to the given ftp server path
		/// </summary>
		/// <param name="s">Source stream where data is being obtained</param>
		/// <param name="destPath">FTP server destination file path</param>
		/// <returns>Returns the actual number of bytes transferred.</returns>
		protected long DoPutStreamAtFTPLoc(System.IO.Stream s, string destPath)
		{
			try
			{
				mCurrentTransferFileName = destPath;
				mCurrentTransferFileProgress = 0;
				// The length is taken from the stream, so the stream must be seekable. Callers
				// pass a MemoryStream rewound to position 0.
				mCurrentTransferFileLength = s.Length;
				mCurrentTransferFileStartTime = DateTime.Now;

				long fileLength = mFtp.PutFile(s, mFtpBaseDir + destPath);

				ShowTransferStatus();

				return fileLength;
			}
			catch (Rebex.Net.FtpException e)
			{
				Galvilix.Utility.DBG.ERROR("FTPFileStoreSync::DoPutStreamAtFTPLoc() - " + e.ToString());
				Galvilix.Utility.DBG.ERROR("FTPFileStoreSync::DoPutStreamAtFTPLoc() - Path was: " + destPath);
				throw MapFtpExceptionToStoreException(e);
			}
		}
		/// <summary>
		/// Gets an existing file from the ftp server and stores it to a local
		/// file system specified by local path.
		/// </summary>
		/// <param name="remotePath"></param>
		/// <param name="localPath"></param>
		protected void DoGetFileFromFTPLoc(string remotePath, string localPath)
		{
			try
			{
				mFtp.GetFile(mFtpBaseDir + remotePath, localPath);
			}
			catch (Rebex.Net.FtpException e)
			{
				Galvilix.Utility.DBG.ERROR("FTPFileStoreSync::DoGetFileFromFTPLoc() - " + e.ToString());
				Galvilix.Utility.DBG.ERROR("FTPFileStoreSync::DoGetFileFromFTPLoc() - Path was: " + remotePath);
				throw MapFtpExceptionToStoreException(e);
			}
		}

		/// <summary>
		/// Copies an existing file from ftp server to the output stream.
		/// </summary>
		/// <param name="filePath">Full path to the file to copy</param>
		/// <param name="outputStream">Output stream</param>
		protected void DoGetStreamFromFTPLoc(string filePath, Stream outputStream)
		{
			try
			{
				mFtp.GetFile(mFtpBaseDir + filePath, outputStream);
			}
			catch (Rebex.Net.FtpException e)
			{
				Galvilix.Utility.DBG.ERROR("FTPFileStoreSync::DoGetStreamFromFTPLoc() - " + e.ToString());
				Galvilix.Utility.DBG.ERROR("FTPFileStoreSync::DoGetStreamFromFTPLoc() - Path was: " + filePath);
				throw MapFtpExceptionToStoreException(e);
			}
		}

		/// <summary>
		/// Set the local file's modification date/time as the ftp file's last-modified
		/// date/time.
		/// </summary>
		/// <param name="sourcePath">
		/// Path to local file whose modified date/time is used
		/// </param>
		/// <param name="destPath">
		/// Path to file on ftp server whose date/time will be updated to matched the
		/// local file
		/// </param>
		protected void DoSetFTPFileDateTime(string sourcePath, string destPath)
		{
			try
			{
				mFtp.SetFileDateTime(mFtpBaseDir + destPath, File.GetLastWriteTimeUtc(sourcePath));
			}
			catch (Rebex.Net.FtpException e)
			{
				Galvilix.Utility.DBG.ERROR("FTPFileStoreSync::DoSetFTPFileDateTime() - " + e.ToString());
				Galvilix.Utility.DBG.ERROR("FTPFileStoreSync::DoSetFTPFileDateTime() - Source Path was: " + sourcePath);
				Galvilix.Utility.DBG.ERROR("FTPFileStoreSync::DoSetFTPFileDateTime() - Destination Path was: " + destPath);
				throw MapFtpExceptionToStoreException(e);
			}
		}

		/// <summary>
		/// Enumerates directories in the specified path on the FTP drive
		/// </summary>
		/// <param name="storePath">string representing the current path from which to start the enumeration</param>
		/// <returns>array of strings representings the directories in the startPath</returns>
		protected string[] DoEnumDirectories(string storePath)
		{
			ArrayList			dirs = new ArrayList();
			string				currentDir = string.Empty;

			try
			{
				// grab the current directory in case we need to reset later
				currentDir = mFtp.GetCurrentDirectory();

				mFtp.ChangeDirectory(mFtpBaseDir + storePath);
				Rebex.Net.FtpList list = mFtp.GetList();

				foreach (Rebex.Net.FtpItem item in list)
				{
					if (item.IsDirectory)
					{
						dirs.Add(item.Name);
					}
				}

				return (string[]) dirs.ToArray(typeof(string));
			}
			catch (Rebex.Net.FtpException e)
			{
				if ((e.Response == null) || (e.Response.Code != (int)FTPResponseCode.NoSuchFileOrDirectory))
				{
					// unexpected response, push back up the stack
					Galvilix.Utility.DBG.ERROR("FTPFileStore2::DoEnumDirectories() - Unexpected respose from ftp server: " + e.ToString());
					Galvilix.Utility.DBG.ERROR("FTPFileStore2::DoEnumDirectories() - Path was: " + storePath);
					throw MapFtpExceptionToStoreException(e);
				}

				// expected response - looks like the directory didn't exist
				// just return empty string array
				return (new ArrayList() .ToArray(typeof(string))) as string[];
			}
			finally
			{
				// reset the current directory to the one we were in before the enumeration.
				if (currentDir.Length > 0)
				{
					mFtp.ChangeDirectory(currentDir);
				}
			}
		}

		/// <summary>
		/// Enumerates files in the specified path on the FTP drive
		/// </summary>
		/// <param name="storePath">string representing the current path from which to start the enumeration</param>
		/// <returns>array of strings representings the files in the startPath</returns>
		protected string[] DoEnumFTPFiles(string storePath)
		{
			ArrayList	files = new ArrayList();
			string		currentDir = string.Empty;

			try
			{
				// grab the current directory in case we need to reset later
				currentDir = mFtp.GetCurrentDirectory();

				mFtp.ChangeDirectory(mFtpBaseDir + storePath);
				Rebex.Net.FtpList list = mFtp.GetList();

				foreach (Rebex.Net.FtpItem item in list)
				{
					if (item.IsFile)
					{
						files.Add(item.Name);
					}
				}

				if (currentDir.Length > 0)
				{
					mFtp.ChangeDirectory(currentDir);
				}

				return (string[]) files.ToArray(typeof(string));
			}
			catch (Rebex.Net.FtpException ex)
			{
				Galvilix.Utility.DBG.ERROR("FTPFileStoreSync::DoEnumFTPFiles() - FtpException: " + ex.ToString());
				Galvilix.Utility.DBG.ERROR("FTPFileStoreSync::DoEnumFTPFiles() - Path was: " + storePath);
				throw  MapFtpExceptionToStoreException(ex);
			}
			catch (Exception ox)
			{
				Galvilix.Utility.DBG.ERROR("FTPFileStoreSync::DoEnumFTPFiles() - Excetpion: " + ox.ToString());
				Galvilix.Utility.DBG.ERROR("FTPFileStoreSync::DoEnumFTPFiles() - Path was: " + storePath);
				throw;
			}
		}

		public override ArrayList GetFtpItemListInfo(string directoryPath)
		{
			FtpItemInfo ftpItemInfo;
			ArrayList ftpItemInfoList = new ArrayList();
			string currentDir = string.Empty;

			try
			{
				// grab the current directory in case we need to reset later
				currentDir = mFtp.GetCurrentDirectory();

				mFtp.ChangeDirectory(mFtpBaseDir + directoryPath);
				Rebex.Net.FtpList list = mFtp.GetList();

				foreach (Rebex.Net.FtpItem item in list)
				{
					ftpItemInfo = new FtpItemInfo();
					// Item paths are joined with "//" and the directory path exactly as given.
					ftpItemInfo.ItemPath = directoryPath + "//" + item.Name;
					ftpItemInfo.ModifiedTime = item.Modified;
					ftpItemInfo.IsFile = item.IsFile;
					ftpItemInfo.IsDirectory = item.IsDirectory;
					ftpItemInfoList.Add(ftpItemInfo);
				}
				return ftpItemInfoList;
			}
			catch (Rebex.Net.FtpException e)
			{
				Galvilix.Utility.DBG.ERROR("FTPFileStore2::DoEnumFiles() - " + e.ToString());
				Galvilix.Utility.DBG.ERROR("FTPFileStore2::DoEnumFiles() - Path was: " + directoryPath);
				throw MapFtpExceptionToStoreException(e);
			}
			finally
			{
				if (currentDir.Length > 0)
				{
					mFtp.ChangeDirectory(currentDir);
				}
			}

		}

		/// <summary>
		/// Gets the FTP file length
		/// </summary>
		/// <param name="filePath"></param>
		public override long GetFTPFileLength(string filePath)
		{
			try
			{
				return mFtp.GetFileLength(mFtpBaseDir + filePath);
			}
			catch (Rebex.Net.FtpException e)
			{
				// A missing file reports length 0, which cannot be told apart from an empty file.
				long fileLength = 0;

				if ((e.Response == null) || (e.Response.Code != (int)FTPResponseCode.NoSuchFileOrDirectory))
				{
					// unexpected response, push back up the stack
					Galvilix.Utility.DBG.ERROR("FTPFileStoreSync::GetFTPFileLength() - Unexpected respose from ftp server: " + e.ToString());
					Galvilix.Utility.DBG.ERROR("FTPFileStoreSync::GetFTPFileLength() - Path was: " + filePath);
					throw MapFtpExceptionToStoreException(e);
				}

				return fileLength;
			}
		}

		/// <summary>
		/// Gets the ftp file date and time
		/// </summary>
		/// <param name="filePath"></param>
		public override DateTime GetFTPFileDateTime(string filePath)
		{
			try
			{
				// Unlike the other remote calls, this path is not prefixed with mFtpBaseDir, so
				// callers must pass it complete.
				return mFtp.GetFileDateTime(filePath);
			}
			catch (Rebex.Net.FtpException e)
			{
				// A missing file reports 1601-01-01, the FILETIME epoch, as its date.
				DateTime date = new DateTime(1601, 1, 1);

				if ((e.Response == null) || (e.Response.Code != (int)FTPResponseCode.NoSuchFileOrDirectory))
				{
					// unexpected response, push back up the stack
					Galvilix.Utility.DBG.ERROR("FTPFileStoreSync::GetFTPFileDateTime() - Unexpected respose from ftp server: " + e.ToString());
					Galvilix.Utility.DBG.ERROR("FTPFileStoreSync::GetFTPFileDateTime() - Path was: " + filePath);
					throw MapFtpExceptionToStoreException(e);
				}

				return date;
			}
		}

		/// <summary>
		/// Retrieves the specified path as Xml text (UTF8) and initializes
		/// mXmlDocument as the XmlDocument corresponding to the retrieved document.
		/// </summary>
		/// <param name="path"></param>
		/// <returns></returns>
		protected bool GetFTPXmlFile(string path)
		{
			// mXmlDocument is replaced before loading. If the load fails, an empty document
			// remains and true is still returned, so GetRightFolder finds no section and returns
			// an empty string.
			mXmlDocument = new XmlDocument();
			mXmlDocument.XmlResolver = null;

			using (MemoryStream ms = new MemoryStream())
			{
				try
				{
					// Get the file and initialize the XmlDocument
					DoGetStreamFromFTPLoc(path, ms);
					ms.Seek(0, System.IO.SeekOrigin.Begin);
					mXmlDocument.Load(ms);
				}
				catch (Exception)
				{
					Galvilix.Utility.DBG.ERROR("RewritableFileStore2::GetReadMe() - Failed to load readme");
				}
			}
			return true;
		}

		/// <summary>
		/// Deletes a file on the FTP server
		/// </summary>
		/// <param name="file">A string representing the path to the file to delete</param>
		protected void DoDeleteFTPFile(string file)
		{
			try
			{
				mFtp.DeleteFile(mFtpBaseDir + file);
			}
			catch (Rebex.Net.FtpException e)
			{
				if ((e.Response == null) || (e.Response.Code != (int)FTPResponseCode.NoSuchFileOrDirectory))
				{
					// unexpected response, push back up the stack
					Galvilix.Utility.DBG.ERROR("FTPFileStoreSync::DoDeleteFTPFile() - Unexpected respose from ftp server: " + e.ToString());
					Galvilix.Utility.DBG.ERROR("FTPFileStoreSync::DoDeleteFTPFile() - Path was: " + file);
					throw MapFtpExceptionToStoreException(e);
				}
			}
		}

		/// <summary>
		/// Renames ftp item
		/// </summary>
		/// <param name="sourcePath"></param>
		/// <param name="destPath"></param>
		protected void DoRenameFTPItem(string sourcePath, string destPath)
		{
			try
			{
				mFtp.Rename(mFtpBaseDir + sourcePath, mFtpBaseDir + destPath);
			}
			catch (Rebex.Net.FtpException e)
			{
				Galvilix.Utility.DBG.ERROR("FTPFileStoreSync::DoRenameFTPItem() - " + e.ToString());
				Galvilix.Utility.DBG.ERROR("FTPFileStoreSync::DoRenameFTPItem() - Source path: " + sourcePath + ", Dest path: " + destPath);
				throw MapFtpExceptionToStoreException(e);
			}
		}

		#endregion

		#region Rebex Event Proxies
		/// <summary>
		/// Called during transfers. Notifies the progress listeners regarding the size of data transferred. 
		/// </summary>
		/// <param name="sender">The sender object</param>
		/// <param name="e">The FTP transfer progress event object</param>
		private void FtpTransferProgressEventProxy(object sender, Rebex.Net.FtpTransferProgressEventArgs e)
		{
			System.Threading.Thread.Sleep(0);
			Galvilix.Utility.DBG.VERBOSE("FtpTransferProgressEventProxy: [" + "state: " + e.State + "]");
			// The byte count is logged only once a length is known and the transfer has started,
			// so the Starting event never divides or logs meaningless numbers.
			if (e.State != Rebex.Net.FtpTransferState.Starting && mCurrentTransferFileLength > 0)
			{
				Galvilix.Utility.DBG.VERBOSE("bytes xfer: " + e.BytesTransfered + " bytes");
			}

			if (mCurrentTransferFileName.Length == 0 || mCurrentTransferFileLength == 0)
				return;

			// This uses the same throttling rules as DoTransferProgress, but it is driven by Rebex
			// byte counts against the length recorded before PutFile.
			int percentComplete = (int)(e.BytesTransfered * 100 / mCurrentTransferFileLength);
			if (percentComplete > mCurrentTransferFileProgress)
			{
				TimeSpan ts = DateTime.Now - mCurrentTransferFileStartTime;

				if (mCurrentTransferFileProgress != 0 || percentComplete != 100)
				{
					if (ts > TimeSpan.FromSeconds(1))
					{
						DoNotifyProgress(mCurrentTransferFileName, percentComplete);
						mCurrentTransferFileProgress = percentComplete;
					}
				}
			}
		}

		/// <summary>
		/// Called when connection is secured.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="args"></param>
		private void FtpTlsDebugEventProxy(object sender, Rebex.Net.FtpTlsDebugEventArgs args)
		{
			StringBuilder sb = new StringBuilder(256);

			switch (args.Group)
			{
				case Rebex.Net.TlsDebugEventGroup.Alert:
				{
					sb.Append("FTP Alert ");
				}
				break;

				case Rebex.Net.TlsDebugEventGroup.Debug:
				{
					sb.Append("FTP Info ");
				}
				break;

				case Rebex.Net.TlsDebugEventGroup.State:
				{
					sb.Append("FTP State ");
				}
				break;
			}

			sb.AppendFormat("{0}:{1}", args.Group, args.Type);

			switch (args.Source)
			{
				case Rebex.Net.TlsDebugEventSource.Sent:
				{
					sb.Append(" was sent.");
				}
				break;

				case Rebex.Net.TlsDebugEventSource.Received:
				{
					sb.Append(" was received.");
				}
				break;
			}

			Galvilix.Utility.DBG.VERBOSE(sb.ToString());

			// The numeric event type is compared as given. On a match, the negotiated protocol and
			// cipher of the control connection are logged.
			if (args.Type == (Rebex.Net.TlsDebugEventType)200706 &&
				args.Connection == Rebex.Net.FtpConnection.Control)
			{
				Rebex.Net.Ftp ftp = (Rebex.Net.Ftp) sender;
				Galvilix.Utility.DBG.VERBOSE("FTPFileStoreSync::FtpTlsDebugEventProxy() - " +
					string.Format("FTP {0} connection was secured using {1}.", args.Connection, ftp.TlsSocket.Cipher.Protocol));
				Galvilix.Utility.DBG.VERBOSE("FTPFileStoreSync::FtpTlsDebugEventProxy() - " +
					string.Format("FTP {0} connection is using cipher {1}.", args.Connection, ftp.TlsSocket.Cipher));
			}			
		}

		/// <summary>
		/// Called when a response is read.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void FtpResponseReadEventProxy(object sender, Rebex.Net.FtpResponseReadEventArgs e)
		{
			Galvilix.Utility.DBG.VERBOSE("FTPFileStoreSync::FtpTlsDebugEventProxy() - " + "FTP " + e.Response);
		}

		/// <summary>
		/// Called when a command is sent.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void FtpCommandSentEventProxy(object sender, Rebex.Net.FtpCommandSentEventArgs e)
		{
			string s = e.Command.ToString();
			// hide password
			if (s != null && s.Length > ("PASS").Length && s.IndexOf("PASS") == 0)
			{
				s = "FTP PASS ***";
			}
			
			Galvilix.Utility.DBG.VERBOSE(s);
		}

		/// <summary>
		/// Called when the State property is changed.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void FtpStateChangedEventProxy(object sender, Rebex.Net.FtpStateChangedEventArgs e)
		{
			switch (e.NewState)
			{
				case Rebex.Net.FtpState.Disconnected:
				case Rebex.Net.FtpState.Timeout:
					Galvilix.Utility.DBG.VERBOSE("FTPFileStoreSync::FtpStateChangedEventProxy() - FTP Disconnected");
					return;

				case Rebex.Net.FtpState.Ready:
					Galvilix.Utility.DBG.VERBOSE("FTPFileStoreSync::FtpStateChangedEventProxy() - FTP Ready");
					return;
			}
		}

		#endregion

		/// <summary>
		/// Combines 2 paths into a single path, being carreful of the path separation among the two strings.
		/// </summary>
		/// <param name="path1"></param>
		/// <param name="path2"></param>
		/// <returns></returns>
		protected string AppendFTPPath(string path1, string path2)
		{
			StringBuilder sb = new StringBuilder();

			sb.AppendFormat("{0}{1}{2}",
				path1,
				(path1.EndsWith("/") ? string.Empty : "/"),
				path2);
			return sb.ToString();
		}
	
		/// <summary>
		/// Read space information for this storage..
		/// </summary>
		private void UpdateSpaceInfo()
		{
			// Space figures come only from the server's reply text during a listing. If no reply
			// line matches a quota pattern, mMaxSpace and mAvailableSpace stay at ulong.MaxValue,
			// which callers read as "unknown".
			if (mConnected)
			{
				Rebex.Net.FtpResponseReadEventHandler responseReadHandler = new Rebex.Net.FtpResponseReadEventHandler(this.mFtp_ResponseRead);
				try
				{
					mFtp.ResponseRead += responseReadHandler;
					mFtp.GetList();
				}
				catch (Rebex.Net.FtpException ex)
				{
					Galvilix.Utility.DBG.ERROR("### FTPFileStoreSync::UpdateSpaceInfo() - FtpException: " + ex.ToString());
					throw MapFtpExceptionToStoreException(ex);
				}
				catch (Exception ex)
				{
					Galvilix.Utility.DBG.ERROR("### FTPFileStoreSync::UpdateSpaceInfo() - Exception: " + ex.ToString());
					throw;
				}
				finally
				{
					// The handler is removed in finally so that later listings do not keep
					// re-parsing replies, and so that repeated calls do not stack up duplicate
					// subscriptions.
					mFtp.ResponseRead -= responseReadHandler;
				}
			}
		}

		/// <summary>
		/// This handler is attached only for the duration of UpdateSpaceInfo. It scans every reply
		/// line against both quota patterns, so one listing response can update the maximum, used
		/// and available figures together.
		/// </summary>
		private void mFtp_ResponseRead(object sender, Rebex.Net.FtpResponseReadEventArgs e)
		{
			try
			{
				System.Text.RegularExpressions.Match match = mMaxSpaceRegex.Match(e.Response);
				if (match.Success == true)
				{
					// The QUOTA reply reports kilobytes, so each value is multiplied by 1024 to
					// store bytes; for example, "limited to 2048 Kbytes" becomes 2,097,152 bytes.
					ulong max = System.Convert.ToUInt64(match.Groups["max"].Value);
					max = max * 1024;

					mMaxSpace = max;

				}

				match = mAvailableSpaceRegex.Match(e.Response);
				if (match.Success == true)
				{
					ulong used = System.Convert.ToUInt64(match.Groups["used"].Value);
					used = used * 1024;

					mUsedSpace = used;

					ulong available = System.Convert.ToUInt64(match.Groups["available"].Value);
					available = available * 1024;

					mAvailableSpace = available;
				}
			}
			catch (Exception ex)
			{
				// Parse failures are swallowed so that a malformed quota line never aborts the
				// listing that triggered it. The previous space values are then kept unchanged.
				Galvilix.Utility.DBG.ERROR(ex.ToString());
				// don't let this throw
			}
		}

		
		/// <summary>
		/// Returns available space on the FTP Server.
		/// </summary>
		/// <returns>Size of free space on partition of the given file in bytes.  ulong.MaxValue is returned when space cannot be determined.</returns>
		public ulong GetAvailableSpaceonFTP()
		{
			UpdateSpaceInfo();

			return mAvailableSpace;
		}

		/// <summary>
		/// Returns used space on the FTP Server.
		/// </summary>
		/// <returns>Size of used space on the FTP server in bytes.</returns>
		public ulong GetUsedSpaceonFTP()
		{
			return mUsedSpace;
		}

		/// <summary>
		/// Displays transfer status messages.
		/// </summary>
		private void ShowTransferStatus()
		{
			// Zero-length transfers skip the status, which also avoids a zero rate.
			if (mCurrentTransferFileLength == 0)
				return;

			// For example, 2,048,000 bytes in 4 seconds is reported as "in 4 secs at 500 KB/s".
			// The rate uses whole seconds only.
			string msg = mCurrentTransferFileLength + " byte" +
				((mCurrentTransferFileLength > 1) ? "s" : "") + " transferred";

			TimeSpan ts = DateTime.Now - mCurrentTransferFileStartTime;
			if (ts.TotalSeconds > 1)
			{
				msg += " in" +
					(ts.Days > 0 ? " " + ts.Days + " day" + ((ts.Days > 1) ? "s" : "") : "") +
					(ts.Hours > 0 ? " " + ts.Hours + " hour" + ((ts.Hours > 1) ? "s" : "") : "") +
					(ts.Minutes > 0 ? " " + ts.Minutes + " min" + ((ts.Minutes > 1) ? "s" : "") : "") +
					(ts.Seconds > 0 ? " " + ts.Seconds + " sec" + ((ts.Seconds > 1) ? "s" : "") : "");
				msg += " at " + (mCurrentTransferFileLength / (long)ts.TotalSeconds / 1024) + " KB/s";
			}
			else
			{
				msg += " in " + ts.TotalSeconds + " sec";
			}

			Galvilix.Utility.DBG.VERBOSE(msg);
		}

		/// <summary>
		/// Gets the current right folder based on the specified path in the Xml Document
		/// </summary>
		/// <param name="path">Path to point to the the right folder</param>
		/// <returns>Right folder specified</returns>
		protected string GetRightFolder(string path)
		{
			string result = string.Empty;
			GetFTPXmlFile(path);

			if (mXmlDocument == null)
			{
				return result;
			}

			try
			{
				XmlNode sectionNode = mXmlDocument.SelectSingleNode("//Section[@Name='RightSection']");
				if (sectionNode == null)
				{
					result = string.Empty;
				}
				else
				{
					XmlNode keyNode = sectionNode.SelectSingleNode("descendant::Key[@Name='RightFolder']");
					if (keyNode == null)
					{
						result = string.Empty;
					}
					else
					{
						result = keyNode.Attributes.GetNamedItem("Value").Value;
					}
				}
				return result;
			}
			catch (XmlException xe)
			{
				// Only XML errors are wrapped; a Key without a Value attribute throws
				// NullReferenceException instead.
				throw new System.Configuration.ConfigurationException("Failed to read Right Folder information", xe);
			}
		}
		
		#region IDisposable
		/// <summary>
		/// Releases the FTP connection.
		/// </summary>
		/// <param name="disposing"></param>
		protected override void Dispose(bool disposing)
		{
			if (IsDisposed == false)
			{
				if (disposing)
				{
					// Only the FTP client is released here. The base class is disposed on every
					// call, even when this instance was already disposed.
					if (mFtp != null)
					{
						mFtp.Dispose();
					}
				}
				IsDisposed = true;
			}
			try
			{
				base.Dispose(disposing);
			}
			catch (Exception e)
			{
				Galvilix.Utility.DBG.ERROR(e.ToString());
			}
		}
		#endregion
		
		private enum FTPResponseCode : int
		{
			LoginIncorrect = 530,
			NoSuchFileOrDirectory = 550
		}

		/// <summary>
		/// Identifier files use the same ".jim" extension as the local job files read in
		/// ValidLeftDestination.
		/// </summary>
		protected static string kIdentifierExtension = ".jim";
	}
}

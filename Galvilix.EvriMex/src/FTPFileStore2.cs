using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Resources;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

using Galvilix.Utility;
using Galvilix.EvriMex.DataAccess;
using Galvilix.EvriMex.Utility;

namespace Galvilix.EvriMex
{
	/// <summary>
	/// A backup store on an FTP (or FTPS) site, laid out as FSFileStore2 lays out a folder:
	/// &lt;base&gt;/Gartelix/&lt;user&gt;/... with '/' separators. Store paths are relative to the
	/// folder the FTP login lands in.
	/// </summary>
	[CLSCompliant(false)]
	public class FTPFileStore2 : RewritableFileStore2
	{
		private const int LoginIncorrect = 530;
		private const int NoSuchFileOrDirectory = 550;

		private bool IsDisposed = false;
		private FTPConfigurations mFtpConfig;
		private Rebex.Net.Ftp mFtp = null;
		private string mFtpBaseDir = "/";
		private ulong mMaxSpace = ulong.MaxValue;
		private ulong mAvailableSpace = ulong.MaxValue;
		private ulong mUsedSpace = 0;

		private ResourceManager resourcesFormStrings = new ResourceManager("Galvilix.EvriMex.FormStrings", Assembly.GetExecutingAssembly());
		private CultureInfo ci = new CultureInfo(Branding.Instance.Language, false);
		private Regex mInstanceName = new Regex(@"^.*@(\d\d\d\d-\d\d-\d\dT\d\d;\d\d;\d\d).*$", RegexOptions.IgnoreCase | RegexOptions.Compiled);
		// Pure-FTPd reports the account's quota in the listing replies.
		private Regex mMaxSpaceRegex = new Regex(@"^226-Maximum disk quota limited to (?<max>\d*) Kbytes.*$", RegexOptions.IgnoreCase | RegexOptions.Compiled);
		private Regex mAvailableSpaceRegex = new Regex(@"^.*Used disk quota (?<used>\d*) Kbytes, available (?<available>\d*) Kbytes.*$", RegexOptions.IgnoreCase | RegexOptions.Compiled);

		public FTPFileStore2(string server, int port, string userName, string password, string baseDir, string userDir)
			: this(NewConfig(server, port, userName, password, baseDir, userDir), string.Empty)
		{
		}

		public FTPFileStore2(FTPConfigurations ftpConfig, string instanceID)
			: base(JoinPath(ftpConfig.BaseDir, "Gartelix"), ftpConfig.UserDir, instanceID)
		{
			Thread.CurrentThread.CurrentUICulture = ci;
			mFtpConfig = ftpConfig;
		}

		private static FTPConfigurations NewConfig(string server, int port, string userName, string password, string baseDir, string userDir)
		{
			FTPConfigurations config = new FTPConfigurations();
			config.Host = server;
			config.Port = port;
			config.UserName = userName;
			config.Password = password;
			config.BaseDir = baseDir;
			config.UserDir = userDir;
			return config;
		}

		private static string JoinPath(string path1, string path2)
		{
			path1 = (path1 ?? string.Empty).Replace('\\', '/').TrimEnd('/');
			path2 = (path2 ?? string.Empty).Replace('\\', '/').TrimStart('/');
			if (path1.Length == 0)
				return path2;
			return path1 + "/" + path2;
		}

		/// <summary>
		/// The server path of a store path.
		/// </summary>
		private string Remote(string path)
		{
			return mFtpBaseDir + path.Replace('\\', '/').TrimStart('/');
		}

		private static bool IsMissing(Rebex.Net.FtpException e)
		{
			return e.Response != null && e.Response.Code == NoSuchFileOrDirectory;
		}

		#region connection
		protected override void DoConnect()
		{
			Thread.CurrentThread.CurrentUICulture = ci;
			if (mConnected && mFtp != null)
				return;
			try
			{
				mFtp = new Rebex.Net.Ftp();
				mFtp.TransferProgress += new Rebex.Net.FtpTransferProgressEventHandler(FtpTransferProgressEventProxy);
				mFtp.TransferType = Rebex.Net.FtpTransferType.Binary;
				mFtp.Passive = true;
				mFtp.Timeout = 30000;

				Rebex.Net.TlsParameters tlsParams = null;
				Rebex.Net.FtpSecurity ftpSecurity = Rebex.Net.FtpSecurity.Unsecure;
				if (mFtpConfig.UseFTPS)
				{
					ftpSecurity = Rebex.Net.FtpSecurity.Explicit;
					tlsParams = new Rebex.Net.TlsParameters();
					tlsParams.CertificateVerifier = new CertificateVerifier();
					tlsParams.CertificateRequestHandler = new CertificateRequestHandler();
					tlsParams.CommonName = mFtpConfig.Host;
					tlsParams.AllowedSuites = Rebex.Net.TlsCipherSuite.Secure;
					tlsParams.Version = Rebex.Net.TlsVersion.TLS12;
					mFtp.SecureTransfers = mFtpConfig.SecureDataTransfer;
				}

				DBG.VERBOSE("FTPFileStore2::DoConnect() - FTP connecting to " + mFtpConfig.Host + ":" + mFtpConfig.Port);
				IAsyncResult ar = mFtp.BeginConnect(mFtpConfig.Host, mFtpConfig.Port, tlsParams, ftpSecurity, null, null);
				ar.AsyncWaitHandle.WaitOne();
				mFtp.EndConnect(ar);
				mFtp.Login(mFtpConfig.UserName, mFtpConfig.Password);

				mFtpBaseDir = mFtp.GetCurrentDirectory();
				if (!mFtpBaseDir.EndsWith("/"))
					mFtpBaseDir += "/";
				mConnected = true;
				UpdateSpaceInfo();
			}
			catch (Rebex.Net.FtpException e)
			{
				DBG.ERROR("FTPFileStore2::DoConnect() - " + e.ToString());
				CloseFtp();
				if (e.Status == Rebex.Net.FtpExceptionStatus.HostNotFound || e.Status == Rebex.Net.FtpExceptionStatus.ConnectFailed)
					throw new ServiceNotRespondingException(resourcesFormStrings.GetString("ServerDown.Text"), e);
				if (e.Response != null && e.Response.Code == LoginIncorrect)
					throw new LoginException(resourcesFormStrings.GetString("InvalidUsernamePswd.Text"), e);
				if (e.Status == Rebex.Net.FtpExceptionStatus.NoAuthSupport)
					throw new FtpProtocolErrorException(resourcesFormStrings.GetString("FTPSNotSupported.Text"), e);
				throw MapFtpExceptionToStoreException(e);
			}
		}

		protected override void DoDisconnect()
		{
			try
			{
				if (mFtp != null)
					mFtp.Disconnect();
			}
			catch (Rebex.Net.FtpException e)
			{
				DBG.ERROR("FTPFileStore2::DoDisconnect() - " + e.ToString());
			}
			CloseFtp();
		}

		private void CloseFtp()
		{
			if (mFtp != null)
				mFtp.Dispose();
			mFtp = null;
			mConnected = false;
		}

		protected override bool DoPing()
		{
			try
			{
				if (mFtp == null)
					DoConnect();
				mFtp.CheckConnectionState();
				return DirectoryExists(mUserDir);
			}
			catch (Exception e)
			{
				DBG.ERROR("FTPFileStore2::DoPing() - " + e.Message);
				CloseFtp();
				return false;
			}
		}

		/// <summary>
		/// Reads the quota the server announces in its listing replies; without one the space
		/// stays unknown (ulong.MaxValue free).
		/// </summary>
		private void UpdateSpaceInfo()
		{
			Rebex.Net.FtpResponseReadEventHandler handler = new Rebex.Net.FtpResponseReadEventHandler(mFtp_ResponseRead);
			mFtp.ResponseRead += handler;
			try
			{
				mFtp.GetList();
			}
			finally
			{
				mFtp.ResponseRead -= handler;
			}
		}

		private void mFtp_ResponseRead(object sender, Rebex.Net.FtpResponseReadEventArgs e)
		{
			Match match = mMaxSpaceRegex.Match(e.Response);
			if (match.Success)
				mMaxSpace = Convert.ToUInt64(match.Groups["max"].Value) * 1024;
			match = mAvailableSpaceRegex.Match(e.Response);
			if (match.Success)
			{
				mUsedSpace = Convert.ToUInt64(match.Groups["used"].Value) * 1024;
				mAvailableSpace = Convert.ToUInt64(match.Groups["available"].Value) * 1024;
			}
		}

		protected override ulong DoGetAvailableSpace()
		{
			DoConnect();
			return mAvailableSpace;
		}

		protected override ulong DoGetUsedSpace()
		{
			DoConnect();
			return mUsedSpace;
		}

		protected override SpaceInfo DoGetSpaceInfo()
		{
			DoConnect();
			return new SpaceInfo(ProviderDestinationStatus.Available, mMaxSpace != ulong.MaxValue, mAvailableSpace, mUsedSpace, 0);
		}
		#endregion

		#region paths
		protected override string AppendPath(string path1, string path2)
		{
			return JoinPath(path1, path2);
		}

		protected override string GetDirectoryName(string filePath)
		{
			filePath = filePath.Replace('\\', '/');
			int ix = filePath.LastIndexOf('/');
			return ix < 0 ? string.Empty : filePath.Substring(0, ix);
		}

		protected override string GetFileName(string filePath)
		{
			filePath = filePath.Replace('\\', '/');
			return filePath.Substring(filePath.LastIndexOf('/') + 1);
		}

		/// <summary>
		/// "C:\docs\a.txt" is kept as &lt;user&gt;/C_/docs/a.txt, "/home/ann/a.txt" as
		/// &lt;user&gt;/home/ann/a.txt.
		/// </summary>
		public override string ConvertClientPathToStorePath(FileInstance fi)
		{
			string clientPath = fi.Name.Replace(':', '_').Replace('\\', '/');
			string userDir = mUserDir.Replace('\\', '/');
			if (clientPath.StartsWith(userDir + "/"))
				return clientPath.TrimEnd('/');
			return JoinPath(userDir, clientPath.TrimStart('/')).TrimEnd('/');
		}

		public override string ConvertStorePathToClientPath(string storePath)
		{
			string userDir = mUserDir.Replace('\\', '/');
			storePath = storePath.Replace('\\', '/');
			if (!storePath.StartsWith(userDir + "/"))
				throw new ArgumentException("Invalid path passed to ConvertStorePathToClientPath: " + storePath);
			string clientPath = storePath.Substring(userDir.Length + 1);
			if (clientPath.Length > 1 && clientPath[1] == '_')
				return clientPath.Substring(0, 1) + ":" + clientPath.Substring(2).Replace('/', '\\');
			return "/" + clientPath;
		}
		#endregion

		#region files
		protected override bool FileExists(string pathToFile)
		{
			try
			{
				mFtp.GetFileLength(Remote(pathToFile));
				return true;
			}
			catch (Rebex.Net.FtpException e)
			{
				if (IsMissing(e))
					return false;
				throw MapFtpExceptionToStoreException(e);
			}
		}

		protected override DateTime GetFileDateTime(string filePath)
		{
			return mFtp.GetFileDateTime(Remote(filePath)).ToLocalTime();
		}

		protected override void SetFileDateTime(string filePath, DateTime dt)
		{
			mFtp.SetFileDateTime(Remote(filePath), dt.ToUniversalTime());
		}

		protected override void DoCopyFile(string sourceFile, string destFile, string displayFile)
		{
			using (FileStream source = LongPathFile.OpenRead(sourceFile))
			{
				mCurrentTransferFileName = displayFile;
				mCurrentTransferFileLength = source.Length;
				DoPutFile(source, destFile);
			}
		}

		protected override long DoPutFile(Stream s, string destPath)
		{
			try
			{
				EnsurePathExists(GetDirectoryName(destPath));
				return mFtp.PutFile(s, Remote(destPath));
			}
			catch (Rebex.Net.FtpException e)
			{
				DBG.ERROR("FTPFileStore2::DoPutFile() - dest = " + destPath + " - " + e.ToString());
				throw MapFtpExceptionToStoreException(e);
			}
		}

		protected override long DoPutOutlookFile(string filePath, string destPath)
		{
			using (FileStream source = LongPathFile.OpenRead(filePath))
			{
				return DoPutFile(source, destPath);
			}
		}

		protected override void DoGetFile(string filePath, Stream outputStream)
		{
			try
			{
				mFtp.GetFile(Remote(filePath), outputStream);
			}
			catch (Rebex.Net.FtpException e)
			{
				DBG.ERROR("FTPFileStore2::DoGetFile() - file = " + filePath + " - " + e.ToString());
				throw MapFtpExceptionToStoreException(e);
			}
		}

		protected override void DoRename(string sourcePath, string destPath)
		{
			try
			{
				if (FileExists(destPath))
					mFtp.DeleteFile(Remote(destPath));
				else if (DirectoryExists(destPath))
					DoRemoveDirectory(destPath, true);
				mFtp.Rename(Remote(sourcePath), Remote(destPath));
			}
			catch (Rebex.Net.FtpException e)
			{
				DBG.ERROR("FTPFileStore2::DoRename() - source = " + sourcePath + ", dest = " + destPath + " - " + e.ToString());
				throw MapFtpExceptionToStoreException(e);
			}
		}

		protected override void DoMoveFile(string sourceFile, string destFile)
		{
			EnsurePathExists(GetDirectoryName(destFile));
			DoRename(sourceFile, destFile);
		}

		protected override void DoRemoveFile(string filePath)
		{
			try
			{
				mFtp.DeleteFile(Remote(filePath));
			}
			catch (Rebex.Net.FtpException e)
			{
				if (!IsMissing(e))
					throw MapFtpExceptionToStoreException(e);
			}
		}

		/// <summary>
		/// The metadata files of a folder, without ".dcm"; instance copies (name@time) are left
		/// out.
		/// </summary>
		protected override string[] DoEnumFiles(string storePath)
		{
			ArrayList files = new ArrayList();
			foreach (Rebex.Net.FtpItem item in List(storePath))
			{
				if (item.IsFile && item.Name.EndsWith(".dcm") && !mInstanceName.IsMatch(item.Name))
					files.Add(item.Name.Substring(0, item.Name.Length - 4));
			}
			return (string[])files.ToArray(typeof(string));
		}

		/// <summary>
		/// The metadata of every kept instance of a file (name@time.ext.dcm) and of the file
		/// itself, newest first.
		/// </summary>
		protected override string[] DoEnumInstanceMetaFiles(string filePath)
		{
			ArrayList files = new ArrayList();
			string dirName = GetDirectoryName(filePath);
			string fileName = GetFileName(filePath);
			string pattern = "^" + Regex.Escape(Path.GetFileNameWithoutExtension(fileName)) + "@.*" + Regex.Escape(Path.GetExtension(fileName)) + @"\.dcm$";
			foreach (Rebex.Net.FtpItem item in List(dirName))
			{
				if (item.IsFile && Regex.IsMatch(item.Name, pattern, RegexOptions.IgnoreCase))
					files.Add(AppendPath(dirName, item.Name));
			}
			files.Sort();
			if (FileExists(filePath + ".dcm"))
				files.Add(filePath + ".dcm");
			files.Reverse();
			return (string[])files.ToArray(typeof(string));
		}

		protected override void CleanIdentifierFiles()
		{
			foreach (Rebex.Net.FtpItem item in List(mUserDir))
			{
				if (item.IsFile && item.Name.EndsWith(".jim"))
					DoRemoveFile(AppendPath(mUserDir, item.Name));
			}
		}
		#endregion

		#region directories
		/// <summary>
		/// The items of a store folder; a missing folder has none.
		/// </summary>
		private Rebex.Net.FtpList List(string dirPath)
		{
			try
			{
				mFtp.ChangeDirectory(Remote(dirPath));
				return mFtp.GetList();
			}
			catch (Rebex.Net.FtpException e)
			{
				if (IsMissing(e))
					return new Rebex.Net.FtpList();
				throw MapFtpExceptionToStoreException(e);
			}
			finally
			{
				mFtp.ChangeDirectory(mFtpBaseDir);
			}
		}

		protected override bool DirectoryExists(string pathToDir)
		{
			try
			{
				mFtp.ChangeDirectory(Remote(pathToDir));
				mFtp.ChangeDirectory(mFtpBaseDir);
				return true;
			}
			catch (Rebex.Net.FtpException e)
			{
				if (IsMissing(e))
					return false;
				throw MapFtpExceptionToStoreException(e);
			}
		}

		protected override bool DirectoryFullPathExists(string pathToDir)
		{
			return DirectoryExists(pathToDir);
		}

		protected override void EnsurePathExists(string directory)
		{
			if (directory.Length > 0 && !DirectoryExists(directory))
				DoCreateDirectory(directory);
		}

		/// <summary>
		/// Creates each missing folder along the path.
		/// </summary>
		protected override void DoCreateDirectory(string dirPath)
		{
			string path = string.Empty;
			foreach (string segment in dirPath.Replace('\\', '/').Split('/'))
			{
				if (segment.Length == 0)
					continue;
				path = JoinPath(path, segment);
				if (DirectoryExists(path))
					continue;
				try
				{
					mFtp.CreateDirectory(Remote(path));
				}
				catch (Rebex.Net.FtpException e)
				{
					DBG.ERROR("FTPFileStore2::DoCreateDirectory() - path = " + path + " - " + e.ToString());
					throw MapFtpExceptionToStoreException(e);
				}
			}
		}

		protected override void DoRemoveDirectory(string dirPath)
		{
			DoRemoveDirectory(dirPath, true);
		}

		protected override void DoRemoveDirectory(string dirPath, bool recursive)
		{
			try
			{
				if (recursive)
				{
					foreach (Rebex.Net.FtpItem item in List(dirPath))
					{
						if (item.IsDirectory)
							DoRemoveDirectory(AppendPath(dirPath, item.Name), true);
						else
							DoRemoveFile(AppendPath(dirPath, item.Name));
					}
				}
				mFtp.RemoveDirectory(Remote(dirPath));
			}
			catch (Rebex.Net.FtpException e)
			{
				if (!IsMissing(e))
					throw MapFtpExceptionToStoreException(e);
			}
		}

		protected override void CleanDirectory(string pathToDir)
		{
			foreach (Rebex.Net.FtpItem item in List(pathToDir))
			{
				try
				{
					if (item.IsDirectory)
						DoRemoveDirectory(AppendPath(pathToDir, item.Name), true);
					else
						DoRemoveFile(AppendPath(pathToDir, item.Name));
				}
				catch (FileStoreException e)
				{
					DBG.ERROR("FTPFileStore2::CleanDirectory() - " + e.Message);
				}
			}
		}

		protected override void DoMoveDirectory(string sourceDir, string destDir)
		{
			if (string.Compare(sourceDir, destDir, true) == 0 || !DirectoryExists(sourceDir))
				return;
			try
			{
				EnsurePathExists(GetDirectoryName(destDir));
				DoRename(sourceDir, destDir);
			}
			catch (Exception ex)
			{
				DBG.ERROR("FTPFileStore2::DoMoveDirectory() - source = " + sourceDir + ", dest = " + destDir + " - " + ex.ToString());
				throw new StoreCorruptedException(string.Empty, ex);
			}
		}

		/// <summary>
		/// The sub-folders of a store folder, without the store's own _temp (and _dcm when the
		/// store is not encrypted).
		/// </summary>
		protected override string[] DoEnumDirectories(string storePath)
		{
			ArrayList dirs = new ArrayList();
			foreach (Rebex.Net.FtpItem item in List(storePath))
			{
				if (!item.IsDirectory || string.Compare(item.Name, "_temp", true) == 0)
					continue;
				if (!IsEncrypted() && string.Compare(item.Name, "_dcm", true) == 0)
					continue;
				dirs.Add(item.Name);
			}
			return (string[])dirs.ToArray(typeof(string));
		}

		/// <summary>
		/// Proves the user folder on the site can be written by making and removing a folder in
		/// it.
		/// </summary>
		protected override void DoValidate()
		{
			Thread.CurrentThread.CurrentUICulture = ci;
			try
			{
				EnsureConnected();
				bool existed = DirectoryExists(mUserDir);
				string path = AppendPath(mUserDir, new Random().Next().ToString());
				DoCreateDirectory(path);
				DoRemoveDirectory(existed ? path : mUserDir, true);
			}
			catch (OutOfSpaceException ex)
			{
				throw new ConfigurationException(resourcesFormStrings.GetString("FileStoreFull.Text"), ex);
			}
			catch (FileStoreException ex)
			{
				throw new ConfigurationException(resourcesFormStrings.GetString("CannotWriteToDest.Text"), ex);
			}
		}

		/// <summary>
		/// The site holds this plan while its identifier file (&lt;id&gt;.jim) is in the user
		/// folder.
		/// </summary>
		public override bool ValidStoreDestination(string instanceID)
		{
			try
			{
				EnsureConnected();
				return FileExists(AppendPath(mUserDir, instanceID + ".jim"));
			}
			catch (Exception ex)
			{
				DBG.ERROR("FTPFileStore2::ValidStoreDestination() - instanceID = " + instanceID + " - " + ex.ToString());
				return false;
			}
		}
		#endregion

		private void FtpTransferProgressEventProxy(object sender, Rebex.Net.FtpTransferProgressEventArgs e)
		{
			if (e.State != Rebex.Net.FtpTransferState.Transferring || mCurrentTransferFileLength <= 0)
				return;
			int percent = (int)Math.Min(100, e.BytesTransfered * 100 / mCurrentTransferFileLength);
			if (percent > mCurrentTransferFileProgress)
			{
				mCurrentTransferFileProgress = percent;
				DoNotifyProgress(mCurrentTransferFileName, mCurrentTransferFileLength, percent);
			}
		}

		/// <summary>
		/// A 550 while sending counts as a full site when the quota says the file does not fit.
		/// </summary>
		private FileStoreException MapFtpExceptionToStoreException(Rebex.Net.FtpException ftpException)
		{
			if (ftpException.Response == null)
			{
				if (ftpException.Status == Rebex.Net.FtpExceptionStatus.TimedOut)
					return new StoreOfflineException(Rebex.Net.FtpExceptionStatus.TimedOut.ToString());
				return new FileStoreException(ftpException.Message, ftpException);
			}
			if (ftpException.Response.Code == NoSuchFileOrDirectory && mAvailableSpace < (ulong)mCurrentTransferFileLength)
				return new OutOfSpaceException(resourcesFormStrings.GetString("FileStoreFull.Text"), ftpException);
			if (ftpException.Response.Code == 552)
				return new OutOfSpaceException(resourcesFormStrings.GetString("FileStoreFull.Text"), ftpException);
			return new FileStoreException(ftpException.Message, ftpException);
		}

		protected override void Dispose(bool disposing)
		{
			if (!IsDisposed)
			{
				IsDisposed = true;
				if (disposing)
					DoDisconnect();
			}
			try
			{
				base.Dispose(disposing);
			}
			catch (Exception ex)
			{
				DBG.ERROR("FTPFileStore2::Dispose() - " + ex.ToString());
			}
		}
	}
}

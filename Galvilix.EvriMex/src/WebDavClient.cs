using System;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Windows.Forms;
using System.ServiceProcess;
using System.Web;
using System.IO;
using Galvilix.Utility;

namespace Galvilix.EvriMex
{
	#region WebDavClient

	/// <summary>
	/// Uploads one file at a time to the configured WebDAV address, resuming from the remote length
	/// when a shorter copy already exists there.
	/// </summary>
	public class WebDavClient
	{
		#region Constants

		public delegate void ProgressDelegate(string fileName, int progress);

		#endregion

		#region Data Members

		private bool mUploadInProgress = false;

		private ulong mFileSize;
		private ulong mRemoteOffset;
		private int mCurrentProgress;
		private string mCurrentFileName = string.Empty;
		private string mWebDavServerUrl = string.Empty;

		private DavServerConnection mWebDavConnection;

		private ProgressDelegate mProgressDelegate;
		public ProgressDelegate SetProgressDelegate {
			set { mProgressDelegate = value; }
		}

		#endregion

		#region Properties

		public string WebDavServerURL {
			set { mWebDavServerUrl = value; }
			get { return mWebDavServerUrl; }
		}

		public bool IsUploadInProgress {
			get { return mUploadInProgress; }
			set { mUploadInProgress = value; }
		}

		#endregion Properties

		#region Constructor

		public WebDavClient()
		{
			InitializeWebDav();
		}

		public void InitializeWebDav()
		{
			WebDavServerURL = ConfigManager.Instance.File_Upload_Url;
			Uri destUrl = new Uri(WebDavServerURL);

			mWebDavConnection = new DavServerConnection(destUrl);
			mWebDavConnection.TransferProgress = new TransferProgressHandler(mWebDavConnection_TransferProgress);
		}
		#endregion Constructor

		#region Progress Monitor

		/// <summary>
		/// Adds the bytes already on the server before this PUT, so a resumed upload reports
		/// overall progress. Example: offset 600, 200 sent, size 1000 gives 80.
		/// </summary>
		void mWebDavConnection_TransferProgress(ulong bytesTransferred)
		{
			ulong progress = ((ulong)bytesTransferred + mRemoteOffset);
			DBG.VERBOSE("mWebDavConnection_TransferProgress " + progress.ToString());
			// Reports only 1 to 99; the 0 and 100 ends are left to the caller, and the delegate
			// must be set before any transfer starts.
			if (progress < mFileSize) {
				mCurrentProgress = (int)(((float)progress / (float)mFileSize) * 100);
				if (mCurrentProgress != 0 && mCurrentProgress < 100) {
					mProgressDelegate((AutoShareTask.DataPersonal).ToString() + ":" + mCurrentFileName, mCurrentProgress);
				}
			}
		}

		/// <summary>
		/// Integer division drops the fraction before formatting, so 1,610,612,736 bytes prints as
		/// "1 GB". Used only in log lines.
		/// </summary>
		private string GetFileSize(ulong byteCount)
		{
			string size = "0 Byte";
			if (byteCount >= 1073741824) {
				size = string.Format("{0:##.##}", byteCount/1073741824) + " GB";
			}
			else if (byteCount >= 1048576) {
				size = string.Format("{0:##.##}", byteCount/1048576) + " MB";
			}
			else if (byteCount >= 1024) {
				size = string.Format("{0:##.##}", byteCount/1024) + " KB";
			}
			else if (byteCount > 0 && byteCount < 1024) {
				size = byteCount.ToString() + " Bytes";
			}
			return size;
		}

		#endregion Progress Monitor

		#region Methods

		/// <summary>
		/// Credentials are rebuilt from the stored token on every call, so a token change takes
		/// effect without recreating the connection.
		/// </summary>
		public bool IsAvailable()
		{
			var accessToken = ConfigManager.Instance.AccessToken;
			var accessSecret = ConfigManager.Instance.AccessTokenSecret;

			mWebDavConnection.Username = Encryptor.HashFromString(accessToken).ToLower();
			mWebDavConnection.Password = Encryptor.HashFromString(accessToken + accessSecret).ToLower();

			return mWebDavConnection.IsAvailable();
		}

		private bool ValidateCertificate(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
		{
			return sslPolicyErrors == SslPolicyErrors.None;
		}

		/// <summary>
		/// Returns Created on every path that reaches the end without an exception, and
		/// InternalServerError when an exception is caught.
		/// </summary>
		public WebDavStatusCode UploadFile(string local_filePath, string original_fileName, string unique_fileName)
		{
			mUploadInProgress = true;
			// This sets the process-wide callback, so it applies to every HTTPS request in the
			// process, not just this client.
			ServicePointManager.ServerCertificateValidationCallback = new RemoteCertificateValidationCallback(ValidateCertificate);

			WebDavStatusCode status = WebDavStatusCode.OK;

			try {
				mCurrentFileName = original_fileName;
				var accessToken = ConfigManager.Instance.AccessToken;
				var accessSecret = ConfigManager.Instance.AccessTokenSecret;

				mWebDavConnection.Username = Encryptor.HashFromString(accessToken).ToLower();
				mWebDavConnection.Password = Encryptor.HashFromString(accessToken + accessSecret).ToLower();

				// read the file
				FileStream sourceFileInfo = File.OpenRead(local_filePath);

				// The whole file is read into memory; Convert.ToInt32 throws for files of 2 GB or
				// more, which ends in InternalServerError.
				byte[] destFileContent = new byte[sourceFileInfo.Length];
				sourceFileInfo.Read(destFileContent, 0, Convert.ToInt32(sourceFileInfo.Length));
				sourceFileInfo.Close();

				mFileSize = (ulong)destFileContent.Length;

				string destFileName = Path.GetFileName(original_fileName);
				mCurrentFileName = destFileName;

				string contentDisposition = string.Empty;
				string etag = string.Empty;
				var progressBeginNotifier = new ProgressContainer((ulong)destFileContent.Length);
				var progressEndNotifier = new ProgressContainer();

				if (mWebDavConnection.Exists(unique_fileName)) {
					object propertyValue = 0;
					mWebDavConnection.Propfind(unique_fileName, "DAV:getcontentlength", out status, out etag, out propertyValue);
					// A remote length larger than the local file matches none of the branches
					// below, so status keeps whatever Propfind returned.
					var remoteSize = Convert.ToInt32(propertyValue);
					DBG.INFO(string.Format("Source File Size {0}, Dest File Size {1}, Diff Size {2}", GetFileSize((ulong)destFileContent.Length), GetFileSize((ulong)remoteSize), GetFileSize((ulong)(destFileContent.Length - remoteSize))));
					if (remoteSize > 0 && remoteSize < destFileContent.Length) {
						// Must be set before PutResource so the progress handler adds the resumed
						// part.
						mRemoteOffset = (ulong)remoteSize;
						DBG.INFO("Partial File Already Exists!");
						DBG.INFO("Uploading remainint content!");

						// Only the missing tail is sent. Example: local 1000 bytes, remote 600, so
						// bytes 600-999 go with the range header below.
						byte[] newFileContent = new byte[destFileContent.Length - remoteSize];
						Buffer.BlockCopy(destFileContent, remoteSize, newFileContent, 0, (destFileContent.Length - remoteSize));

						mCurrentProgress = (int)((float)remoteSize / (float)mFileSize * 100);
						mProgressDelegate((AutoShareTask.DataPersonal).ToString() + ":" + mCurrentFileName, mCurrentProgress);

						var headerContent = new string[] {
								string.Format("Content-Range: bytes {0}-{1}/{2}", remoteSize, (mFileSize-1), mFileSize)
							};

						var retVal = mWebDavConnection.PutResource(unique_fileName, "application/octet-stream", newFileContent, headerContent, out status, out etag, out contentDisposition, progressBeginNotifier, progressEndNotifier);
						DBG.INFO("UploadFile : " + retVal.ToString());
						status = WebDavStatusCode.Created;
					}
					else if (remoteSize == 0) {
						DBG.INFO("Uploading file!");
						var retVal = mWebDavConnection.PutResource(unique_fileName, "application/octet-stream", destFileContent, null, out status, out etag, out contentDisposition, progressBeginNotifier, progressEndNotifier);
						DBG.INFO("UploadFile : " + retVal.ToString());
						status = WebDavStatusCode.Created;
					}
					else if (remoteSize == destFileContent.Length) {
						DBG.INFO("File Already Uploaded!");
						status = WebDavStatusCode.Created;
					}
				}
				else {
					DBG.INFO("Uploading file!");
					var retVal = mWebDavConnection.PutResource(unique_fileName, "application/octet-stream", destFileContent, null, out status, out etag, out contentDisposition, progressBeginNotifier, progressEndNotifier);
					DBG.INFO("UploadFile : " + retVal.ToString());
					status = WebDavStatusCode.Created;
				}
			}
			catch (System.Exception ex) {
				DBG.VERBOSE(ex.ToString());
				status = WebDavStatusCode.InternalServerError;
			}
			// Set here rather than in a finally block; both the normal path and the catch reach
			// this line.
			mUploadInProgress = false;

			return status;
		}

		#endregion Methods
	}

	#endregion

}

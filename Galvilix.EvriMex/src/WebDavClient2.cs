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
using Independentsoft.Webdav;

namespace Galvilix.EvriMex
{
	/// <summary>
	/// Uploads through Independentsoft WebDAV, pumping the UI message loop while the library
	/// reports progress through events.
	/// </summary>
	public class WebDavClient2 
	{
		#region Constants

		public delegate void ProgressDelegate(string fileName, int progress);

		#endregion

		#region Data Members

		private bool mUploadInProgress = false; 
		private bool mIsUploadTerminated = false;

		private ulong mFileSize;
		private ulong mRemoteOffset;
		private int mCurrentProgress;
		private string mCurrentFileName = string.Empty;
		private string mWebDavServerUrl = string.Empty;

		private ProgressDelegate mProgressDelegate;
		public ProgressDelegate SetProgressDelegate {
			set { mProgressDelegate = value; }
		}

		private FileUpload mFileUploadHandle;
		public FileUpload FileUploadHandle {
			get { return mFileUploadHandle;}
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

		public WebDavClient2() 
		{
			InitializeWebDav();
		}

		public void InitializeWebDav()
		{
			WebDavServerURL = ConfigManager.Instance.File_Upload_Url;
		}
		#endregion Constructor

		#region Methods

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

		private bool ValidateCertificate(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
		{
			return sslPolicyErrors == SslPolicyErrors.None;
		}

		/// <summary>
		/// Checks the server root with the hashed token credentials; any exception counts as
		/// unavailable.
		/// </summary>
		public bool IsAvailable()
		{
			Boolean rv = true;

			try {
				var accessToken = ConfigManager.Instance.AccessToken;
				var accessSecret = ConfigManager.Instance.AccessTokenSecret;
				
				var username = Encryptor.HashFromString(accessToken).ToLower();
				var password = Encryptor.HashFromString(accessToken + accessSecret).ToLower();

				var credentials = new NetworkCredential(username, password);
				var session = new WebdavSession(credentials);

				ServicePointManager.ServerCertificateValidationCallback = new RemoteCertificateValidationCallback(ValidateCertificate);
				
				using (WebDavResource webDavResource = new WebDavResource(session)) {
					if (webDavResource != null) {
						rv = webDavResource.Exists(mWebDavServerUrl + "/");
					}
					else {
						DBG.INFO("Upload Progress Terminated : WebDav Server Connection Failed");
						rv = false;
					}
				}
			}
			catch (Exception ex) {
				DBG.INFO(ex.ToString());
				rv = false;
			}
			return rv;
		}

		/// <summary>
		/// Blocks the caller until the upload event handler clears mUploadInProgress. Returns
		/// Created, or InternalServerError if the handler saw an exception or an exception is
		/// caught here.
		/// </summary>
		public WebDavStatusCode UploadFile(string local_filePath, string original_fileName, string unique_fileName)
		{
			mUploadInProgress = true;
			mIsUploadTerminated = false;

			var accessToken = ConfigManager.Instance.AccessToken;
			var accessSecret = ConfigManager.Instance.AccessTokenSecret;

			var username = Encryptor.HashFromString(accessToken).ToLower();
			var password = Encryptor.HashFromString(accessToken + accessSecret).ToLower();

			var credentials = new NetworkCredential(username, password);
			var session = new WebdavSession(credentials);

			// Process-wide callback, shared with every other HTTPS request in the process.
			ServicePointManager.ServerCertificateValidationCallback = new RemoteCertificateValidationCallback(ValidateCertificate);

			WebDavStatusCode status = default(WebDavStatusCode);

			//Get a connection
			using (WebDavResource webDavResource = new WebDavResource(session)) {
				if (webDavResource != null) {
					webDavResource.UploadProgress += new UploadProgressEventHandler(webDavResource_UploadProgress);
					string resourceDestinationFileUrl = WebDavServerURL + "/" + unique_fileName;
					try {

						mCurrentFileName = original_fileName;
						// read the file
						Stream sourceFileInfo = File.OpenRead(local_filePath);
						// The stream is opened only to read its length; the library reads the file
						// itself from the path.
						mFileSize = (ulong)sourceFileInfo.Length;
						sourceFileInfo.Close();

						string destFileName = Path.GetFileName(original_fileName);
						mCurrentFileName = destFileName;

						ContentRange range;

						if (webDavResource.Exists(resourceDestinationFileUrl)) {
							Property remoteFileSize = webDavResource.GetProperty(resourceDestinationFileUrl, DavProperty.GetContentLength);
							// Convert.ToInt32 and the casts of mFileSize to int limit the size
							// comparison to files under 2 GB.
							int remainSize = Convert.ToInt32(remoteFileSize.Value);
							DBG.INFO(string.Format("Source File Size {0}, Dest File Size {1}, Diff Size {2}", GetFileSize(mFileSize), GetFileSize((ulong)remainSize), GetFileSize((ulong)((int)mFileSize - remainSize))));
							if (remainSize > 0 && remainSize < (int)mFileSize) {
								// Set before the upload starts so progress events add the part
								// already on the server.
								mRemoteOffset = (ulong)remainSize;
								DBG.INFO("Partial File Already Exists!");
								DBG.INFO("Uploading remaining content!");
								range = new ContentRange(remainSize, (int)mFileSize, (int)mFileSize);

								mCurrentProgress = (int)((float)remainSize / (float)mFileSize * 100);
								mProgressDelegate((AutoShareTask.DataPersonal).ToString() + ":" + mCurrentFileName, mCurrentProgress);

								// do Event Driven
								mUploadInProgress = true;
								mFileUploadHandle = webDavResource.UploadFile(resourceDestinationFileUrl, local_filePath, range);
								// Waits for the event handler to clear the flag. DoEvents keeps
								// the UI responsive, and the handler may run re-entrantly during
								// this loop.
								while (mUploadInProgress) {
									Application.DoEvents();
									System.Threading.Thread.Sleep(100);
								}

								if (mIsUploadTerminated) {
									status = WebDavStatusCode.InternalServerError;
								}
								else {
									status = WebDavStatusCode.Created;
								}
							}
							else if (remainSize == 0) {
								DBG.INFO("Uploading file!");

								// do Event Driven
								mUploadInProgress = true;
								mFileUploadHandle = webDavResource.UploadFile(resourceDestinationFileUrl, local_filePath);
								while (mUploadInProgress) {
									Application.DoEvents();
									System.Threading.Thread.Sleep(100);
								}

								if (mIsUploadTerminated) {
									status = WebDavStatusCode.InternalServerError;
								}
								else {
									status = WebDavStatusCode.Created;
								}
							}
							else if (remainSize == (int)mFileSize) {
								DBG.INFO("File Already Uploaded!");

								if (mIsUploadTerminated) {
									status = WebDavStatusCode.InternalServerError;
								}
								else {
									status = WebDavStatusCode.Created;
								}
							}
						}
						else {
							DBG.INFO("Uploading file!");

							// do Event Driven
							mUploadInProgress = true;
							mFileUploadHandle = webDavResource.UploadFile(resourceDestinationFileUrl, local_filePath);
							while (mUploadInProgress) {
								Application.DoEvents();
								System.Threading.Thread.Sleep(100);
							}

							if (mIsUploadTerminated) {
								status = WebDavStatusCode.InternalServerError;
							}
							else {
								status = WebDavStatusCode.Created;
							}
						}
						return status;
					}
					catch (System.Threading.ThreadAbortException ex) {
						mUploadInProgress = false;
						DBG.INFO("Upload Progress Terminated : " + ex.Message);
						status = WebDavStatusCode.InternalServerError;
						return status;
					}
					catch (Exception ex) {
						mUploadInProgress = false;
						DBG.INFO("Upload Progress Terminated : " + ex.Message);
						status = WebDavStatusCode.InternalServerError;
						return status;
					}
				}
				else {
					mUploadInProgress = false;
					DBG.INFO("Upload Progress Terminated : WebDav Server Connection Failed");
					status = WebDavStatusCode.InternalServerError;
					return status;
				}
			}
		}

		/// <summary>
		/// Any reported exception aborts the transfer and releases the wait loop in UploadFile.
		/// Without clearing mUploadInProgress, that loop would never exit.
		/// </summary>
		void webDavResource_UploadProgress(object sender, Independentsoft.Webdav.ProgressEventArgs e)
		{
			if (e.Exception != null) {
				mIsUploadTerminated = true;
				#region Closing
				if (mFileUploadHandle != null) {
					mFileUploadHandle.Abort();
				}
				mUploadInProgress = false;
				// Out-of-memory errors are not logged, which avoids allocating the exception text.
				if (e.Exception is OutOfMemoryException) {
					return;
				}
				DBG.INFO("Upload Progress Terminated : " + e.Exception.ToString());
				#endregion
				return;
			}
			ulong progress = ((ulong)e.Progress + mRemoteOffset);
			if (progress < mFileSize) { 
				mCurrentProgress = (int)(((float)progress / (float)mFileSize) * 100);
				if (mCurrentProgress != 0 && mCurrentProgress < 100) {
					mProgressDelegate((AutoShareTask.DataPersonal).ToString() + ":" + mCurrentFileName, mCurrentProgress);
				}
			}

			// Completion is the only success path that ends the wait loop.
			if (e.IsComplete) {
				mUploadInProgress = false;
				DBG.INFO("UploadFile : Success");
			}
		}


		#endregion Methods
	}
}

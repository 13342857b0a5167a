/*
 * Copies, checksums or encrypts files through a shadow-copy stream that a background Windows
 * service opens and returns over .NET Remoting IPC, and passes disk-image and drive-detection
 * calls on to that service. The singleton constructor checks the service and connects once. Later
 * calls reconnect when mRemote is null. StartCopy and StartEncryptCopy set mInUse and
 * mFileOpenByShadowService, then DoCopy reads the stream in chunks through CopyStream, and each
 * chunk raises mCopying; remoteEventRepeater_JobEvent turns those events into a percentage for
 * mProgressDelegate. Every GetShadowFileHandle is paired with a ReleaseShadowFileHandle on the
 * name in mFileOpenByShadowService, and Dispose releases any file still held and unregisters the
 * channel.
 */
using System;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;
using System.Security.Principal;
using System.Security.Cryptography;
using System.ServiceProcess;
using System.Diagnostics;
using System.Resources;
using System.Globalization;
using Galvilix.Utility;
using CyviZo;
using CyviZo.Business;

namespace Galvilix.EvriMex.CyviZo
{
	/// <summary>
	/// Background service manager
	/// </summary>
	public class CyviZoManager : IDisposable
	{
		/// <summary>
		/// Building the instance connects to the service if it is already running;
		/// mShowStartBackground is false during that step, so no start dialog appears when Instance
		/// is first used.
		/// </summary>
		public static readonly CyviZoManager Instance = new CyviZoManager();

		/// <summary>
		/// Progress record sent to mCopying handlers; BytesRead and BytesTotal both -2 mean
		/// cancelled, and both -1 is treated by the repeater as a failure to open the file.
		/// </summary>
		public struct StatusInfo
		{
			public StatusType Type;
			public long BytesRead;
			public long BytesTotal;
			public string Description;
		}

		public enum StatusType
		{
			CopyStatus = 0,
			SyncStatus = 1
		}

		/// <summary>
		/// 1024 * 200 = 204,800 bytes per read and write in CopyStream.
		/// </summary>
		private int mChunkSize = 1024 * 200; //200k buffer (large files - possibly faster)

		/// <summary>
		/// Null until DoInitializeRemote succeeds; most public methods test it to decide whether to
		/// reconnect or return a default value.
		/// </summary>
		private IRemoteServer			mRemote;
		private IpcChannel				mChannel;

		private readonly string ServiceName = "GartelixBackgroundService";

		// Background object info
		private bool					IsDisposed;

		/// <summary>
		/// Plain flag allowing one copy at a time; a second StartCopy, StartEncryptCopy or
		/// GetCheckSum while it is set throws VolumeShadowCopyInUseException.
		/// </summary>
		private bool				    mInUse;
		/// <summary>
		/// Set by CancelCopy, checked once per chunk in CopyStream and reset at the start of DoCopy
		/// and DoEncryptCopy, so a cancel made before a copy starts is lost.
		/// </summary>
		private bool				    mCancelCopy;
		/// <summary>
		/// Becomes true only if the constructor's connection attempt did not throw, and
		/// IsServiceRunning clears it after its first prompt, so the user is asked to start the
		/// service at most once per process.
		/// </summary>
		private bool 					mShowStartBackground;
		private Branding.NameType 		mNameType;

		private string 					mRestartServiceText = string.Empty;
		/// <summary>
		/// Name of the file the service currently holds open; it is the key for
		/// ReleaseShadowFileHandle and the file name given to the progress delegate.
		/// </summary>
		private string 					mFileOpenByShadowService = string.Empty;

		// Resource utility
		private ResourceManager			resourcesFormStrings = new ResourceManager("Galvilix.EvriMex.FormStrings", System.Reflection.Assembly.GetExecutingAssembly());
		/// <summary>
		/// Culture from the branding language, put on the calling thread by
		/// RestartBackgroundService before it shows its dialog.
		/// </summary>
		private CultureInfo 			ci = new CultureInfo(Branding.Instance.Language, false);

		/*
		 * Copy operation delegates
		 */
		public delegate long FTPUploadDelegate(Stream fileStream, string ftpPath);
		/// <summary>
		/// Gets the file name, the total size in bytes and a whole-number percentage.
		/// </summary>
		public delegate void ProgressDelegate(string file, long size, int progress);

		/// <summary>
		/// All exceptions are swallowed, so a failed connection leaves mRemote null and later calls
		/// try again.
		/// </summary>
		public CyviZoManager() 
		{
			try 
			{
				string productName = Branding.Instance.GetName(Branding.NameType.ProductName);
				mRestartServiceText = string.Format(resourcesFormStrings.GetString("RestartBackgroundService.Text"), productName);
				mShowStartBackground = false;
				InitializeRemote();
				mShowStartBackground = true;
			} 
			catch 
			{
			}
		}

		/// <summary>
		/// Dispose ignores its flag, so the finalizer also tries to release the open file and
		/// unregister the channel.
		/// </summary>
		~CyviZoManager()
		{
			Dispose(false);
		}

		/// <summary>
		/// Asks the service controller for the current state; when the service is stopped and a
		/// prompt is still allowed, it may start the service and then polls for up to about three
		/// seconds.
		/// </summary>
		public bool IsServiceRunning(bool showDetectDrive)
		{
			bool isRunning = false;
			ServiceController sc = new ServiceController(ServiceName);

			// get latest service status
			sc.Refresh();

			if (sc.Status == ServiceControllerStatus.Running) 
				isRunning = true;

			if (!isRunning && mShowStartBackground)
			{
				DialogResult result = DialogResult.None;

				OSVersion.OSType osversion = OSVersion.GetOSVersion();
				// Only Windows 7 asks the user; on every other OS the result is OK and the service
				// is started without a prompt.
				if (osversion == OSVersion.OSType.Windows7)
				{
					// false shows the start-service dialog; true shows DetectDrive, except in "wd"
					// builds, where result stays None and the service is not started.
					if (showDetectDrive == false)
					{
						UI.StartBackgroundServiceDlg dlg = new UI.StartBackgroundServiceDlg();
						dlg.UpdateLocation();

						result = dlg.ShowDialog();
					}
					else
					{
						// Do not show this dialog in WD builds
						if (VersionInfo.GetBuildType() != "wd")
						{
							DBG.INFO("CyviZoManager::IsServiceRunning() - Background service not running, WDAB build, not displaying DetectDrive window");
							DetectDrive detectDriveDlg = new DetectDrive(mNameType);
							result = detectDriveDlg.ShowDialog();
						}
					}
				}
				else
				{
					result = DialogResult.OK;
				}

				if (result == DialogResult.Yes || result == DialogResult.OK)
				{
					StartService();
				}

				// Cleared whatever the user answered, so the prompt is not repeated.
				mShowStartBackground = false;

				// get latest service status
				sc.Refresh();
				// One check per second, stopping after the third; a service still StartPending
				// after that is reported as not running.
				int timeout = 0;
				while (sc.Status == ServiceControllerStatus.StartPending)
				{
					Thread.Sleep(1000);
					sc.Refresh();
					timeout += 1;
					if (timeout == 3)
					{
						break;
					}
				}
				if (sc.Status == ServiceControllerStatus.Running)
				{
					isRunning = true;
				}
			}

			DBG.INFO("CyviZoManager::IsServiceRunning() - Gartelix background service running = " + isRunning.ToString());
			return isRunning;
		}

		/// <summary>
		/// Uses the start-service dialog rather than DetectDrive; when the service is not running
		/// nothing connects and mRemote keeps its value.
		/// </summary>
		private void InitializeRemote()
		{
			if (IsServiceRunning(false))
			{
				DoInitializeRemote();
			}
		}

		private void InitializeRemote(bool showDetectDrive)
		{
			if (IsServiceRunning(showDetectDrive))
			{
				DoInitializeRemote();
			}
		}

		/// <summary>
		/// Gets the proxy and hooks the repeater to mCopying, so local copy progress reaches
		/// mProgressDelegate; each successful call adds one more subscription.
		/// </summary>
		private void DoInitializeRemote()
		{
			try 
			{
				mRemote = GetRemote();
				// attach event repeater
				mCopying += new CopyStatusHandler(remoteEventRepeater_JobEvent);
			}
			catch (Exception ex) 
			{
				if ( ex is System.Runtime.Remoting.RemotingException )
					DBG.ERROR("### CyviZoManager::InitializeRemote() - Failed to connect to remote service(Remoting exception): " + ex.Message);
				else
					DBG.ERROR("### CyviZoManager::InitializeRemote() - Failed to connect to remote service: " + ex.Message);

				throw ex;
			}
		}

		/*
		 * Retrieve remote singleton from remote server
		 */
		private IRemoteServer GetRemote()
		{
			// Registers an IPC channel for this process and returns a proxy to the service's
			// well-known object; Activator.GetObject does not contact the server, so a missing
			// service shows up only on the first remote call.
			IRemoteServer remote;
			try 
			{
				// No delegates or object references are passed to the remote object,
				// so the channel only needs to accept the low filter level types
				BinaryServerFormatterSinkProvider binaryProvider = new BinaryServerFormatterSinkProvider();
				binaryProvider.TypeFilterLevel = System.Runtime.Serialization.Formatters.TypeFilterLevel.Low;

				//Hashtabe is used for specifying new name/properties for the Remote Channel port
				System.Collections.IDictionary dict = new System.Collections.Hashtable();

				//Generate a New Name for the port
				String portName = Guid.NewGuid().ToString();

				//new port name
				dict["name"] = portName;
				// A new GUID for each call gives every process its own pipe, so several users'
				// processes do not collide.
				dict["portName"] = portName;

				//S-1-1-0 is the sid for world users, but the easiest way to get at the readable name is to just
				//translate it into an account rather than hard coding it
				SecurityIdentifier worldName = new SecurityIdentifier(WellKnownSidType.WorldSid, null);
				// Translating the world SID gives the account name in the OS language instead of a
				// fixed English name.
				String authorizedGroup = worldName.Translate(typeof(NTAccount)).ToString();

				// Provide a description of the accepted users
				dict["authorizedGroup"] = authorizedGroup;

				// false = Don't create an exclusive named pipe, this allows multiple users access to service
				// so other users are able to get a shadow copy file stream
				dict["exclusiveAddressUse"] = false;

				DBG.INFO("CyviZoManager::GetRemote() - Remoting channel/port name = " + dict["name"].ToString() + ", Account name = " + authorizedGroup);

				// A null client sink provider keeps the default client formatter; only the server
				// side gets the Low filter level.
				mChannel = new IpcChannel(dict, null, binaryProvider);
				ChannelServices.RegisterChannel(mChannel, false);
				// This URI names the service's channel, not the GUID port registered just above.
				remote = (IRemoteServer)Activator.GetObject(typeof(IRemoteServer), "ipc://GartelixRChannel/RemotableUri");
			}
			catch ( Exception ex ) 
			{
				throw ex;
			}

			return remote;
		}

		/*
		 * Unregister channel
		 */
		private void CleanupRemote()
		{
			try 
			{
				// Any exception is swallowed, including one caused by a null mChannel, so error
				// paths and Dispose call this unconditionally; mRemote is left as it is.
				mChannel.StopListening(null);
				ChannelServices.UnregisterChannel(mChannel);
			}
			catch 
			{
			}
		}

		/*
		 * OE Copy file suite methods
		 */
		private delegate void CopyOperationHandler();
		public delegate void CopyStatusHandler(StatusInfo info);

		/// <summary>
		/// The checksum DoCopy computes is dropped here. Failures are wrapped again in
		/// CyviZoException, so an error from DoCopy arrives wrapped twice.
		/// </summary>
		public void StartCopy(string sourceFile, string destPath)
		{
			bool gotChecksum = false;
			string checksum = String.Empty;

			if (!mInUse)
			{
				try
				{
					// The finally block undoes both members even when DoCopy throws, so the next
					// copy is not blocked.
					mInUse = true;

					// set member to check release status outside of reading stream
					mFileOpenByShadowService = sourceFile;

					DBG.INFO("CyviZoManager::StartCopy - Beginning copy of " + sourceFile + " to " + destPath);
					DoCopy(sourceFile, destPath, ref gotChecksum, ref checksum);
					DBG.INFO("CyviZoManager::StartCopy - Finished copy of " + sourceFile + " to " + destPath);
				}
				catch (Exception ex)
				{
					DBG.ERROR("CyviZoManager::StartCopy - General error: " + ex.Message);
					throw new CyviZoException(ex.Message, ex);
				}
				finally
				{
					mInUse = false;
					mFileOpenByShadowService = String.Empty;
				}
			}
			else
				throw new VolumeShadowCopyInUseException(sourceFile);
		}

		/// <summary>
		/// Returns the number of bytes copied. The delegate is used for this call only and is
		/// cleared in finally, replacing any delegate set through UpdateProgressDelegate.
		/// </summary>
		public long StartCopy(string sourceFile, string destPath, CyviZoManager.ProgressDelegate updateProgressDelegate)
		{
			long bytesRead = 0;
			bool gotChecksum = false;
			string checksum = String.Empty;

			if (!mInUse)
			{
				try 
				{
					mInUse = true;

					// set member to check release status outside of reading stream
					mFileOpenByShadowService = sourceFile;
					mProgressDelegate = updateProgressDelegate;

					DBG.INFO("CyviZoManager::StartCopy - Beginning copy of " + sourceFile + " to " + destPath);
					bytesRead = DoCopy(sourceFile, destPath, ref gotChecksum, ref checksum);
					DBG.INFO("CyviZoManager::StartCopy - Finished copy of " + sourceFile + " to " + destPath);
				}
				catch (Exception ex) 
				{
					DBG.ERROR("CyviZoManager::StartCopy - General error: " + ex.Message);
					throw new CyviZoException(ex.Message, ex);
				}
				finally
				{
					mInUse = false;
					mFileOpenByShadowService = String.Empty;
					mProgressDelegate = null;
				}
			}
			else
				throw new VolumeShadowCopyInUseException(sourceFile);

			return bytesRead;
		}

		/*
		 * Safely make sure service is running and get remote handle
		 */
		private long DoCopy(string sourceFile, string destinationPath, ref bool gotChecksum, ref string checksum)
		{
			// Opens the shadow stream, passes it through a hashing stream into the destination and
			// fills the ref checksum; every path releases the service's file, and any failure
			// unregisters the channel.
			long bytesRead = 0;

			mCancelCopy = false;

			// If the service is still not running, mRemote stays null.
			if (mRemote == null)
				InitializeRemote();
				
			FileStream inputStream = null;
			try 
			{
				long fileSize;
				try 
				{
					mFileOpenByShadowService = sourceFile;

					// The service opens the file and returns its stream; Length supplies
					// BytesTotal for the progress events.
					inputStream = mRemote.GetShadowFileHandle(sourceFile);
					fileSize = inputStream.Length;
				}
				catch (Exception ex) 
				{
					// Releases even on failure, because the service may already hold the file when
					// the error occurs.
					mRemote.ReleaseShadowFileHandle(mFileOpenByShadowService);
					throw new CyviZoException(ex.Message, ex);
				}

				FileStream outputStream = null;
				try 
				{
					// FileMode.Create overwrites an existing destination; FileShare.None locks it
					// against other access until it is closed.
					outputStream = new FileStream(destinationPath, FileMode.Create, FileAccess.Write, FileShare.None);
				}
				catch (Exception openEx) 
				{
					if (outputStream != null)
						outputStream.Close();

					throw openEx;
				}

				try 
				{
					HashAlgorithm hashAlg;

					// The hash is built from the bytes as they pass through, so it covers exactly
					// what was copied, which after a cancel is only the part written.
					using (Stream chksumInputStream = FileChecksum.GetCryptoStreamFromStream(inputStream, out hashAlg))
					{
						bytesRead = CopyStream(chksumInputStream, fileSize, outputStream);

						// The hashing stream is closed before hashAlg.Hash is read, which ends the
						// hash calculation.
						chksumInputStream.Close();

						inputStream.Close();
						outputStream.Close();

						// create String of the Hash Value 
						checksum = FileChecksum.GetHashString(hashAlg.Hash);
						gotChecksum = true;
					}

					// Released only after both streams are closed.
					mRemote.ReleaseShadowFileHandle(mFileOpenByShadowService);

					// Remove file if copy aborted
					if (mCancelCopy)
					{
						try 
						{
							File.Delete(destinationPath);
						}
						catch {}
					}
				}
				catch (Exception ex1) 
				{
					// Error path repeats the success cleanup and then rethrows to the outer
					// handler.
					if (inputStream != null)
						inputStream.Close();

					if (outputStream != null)
						outputStream.Close();

					mRemote.ReleaseShadowFileHandle(mFileOpenByShadowService);

					// Remove file if copy aborted
					if (mCancelCopy)
					{
						try 
						{
							File.Delete(destinationPath);
						}
						catch {}
					}

					throw ex1;
				}
			}
			catch (Exception ex) 
			{
				// Any failure, including failure to create the destination, unregisters the
				// channel before it is wrapped.
				DBG.ERROR("CyviZoManager::DoCopy - Remote invocation failed: " + ex.Message + " " + ex.StackTrace);
				CleanupRemote();
				throw new CyviZoException(ex.Message, ex);
			}

			return bytesRead;
		}

		/*
		 * Update progress
		 */
		private long CopyStream(Stream inputStream, long totalSize, FileStream outputStream)
		{
			// Reads until Read returns 0, and that last empty read still raises a progress event.
			// Example with full reads of a 500,000-byte file: 204,800, then 409,600, then 500,000,
			// then 500,000 again.
			byte[] buffer = new byte[mChunkSize];
			int numBytesRead = -1;
			long byteCount = 0;

			while (numBytesRead != 0)
			{
				numBytesRead = inputStream.Read(buffer, 0, mChunkSize);
				outputStream.Write(buffer, 0, numBytesRead);
				// A flush on every chunk puts data on disk before the progress is reported.
				outputStream.Flush();

				byteCount += numBytesRead;

				//If there's anything listening to copying event fire it off
				if (mCopying != null)
				{
					// Type is left at its default, CopyStatus, which is the only type the repeater
					// handles.
					StatusInfo info = new StatusInfo();
					info.BytesRead = byteCount;
					info.BytesTotal = totalSize;
					info.Description = "Copy in progress...";
					mCopying(info);
				}

				// If the cancel flag is set then report back that it was canceled by user...
				// The cleanup after the cancel will be done at the end of the DoCopy method
				if (mCancelCopy)
				{
					if ( mCopying != null )
					{
						StatusInfo info = new StatusInfo();
						// The -2/-2 pair tells handlers the copy was cancelled; DoCopy deletes the
						// partial file afterwards.
						info.BytesRead = -2;
						info.BytesTotal = -2;
						info.Description = "Copy canceled by user.";
						mCopying(info);
					}

					break; // while
				}

				// While BackedOff reports true, each chunk is followed by a 100 ms pause to slow
				// the copy down.
				if ( BackedOff.Instance.IsBackedOff() )
					Thread.Sleep(100);
			}

			return byteCount;
		}

		/// <summary>
		/// Only sets the flag; the copy stops after the chunk in progress.
		/// </summary>
		public void CancelCopy()
		{
			if (!mCancelCopy)
				mCancelCopy = true;
		}

		/// <summary>
		/// Make a copy of the input filepath and return the copy filepath
		/// </summary>
		/// <param name="filepath"></param>
		/// <returns></returns>
		public string MakeACopy(string filepath, ref bool gotChecksum, ref string checksum)
		{
			// Copies next to the original with OLUtility.PST_BACKUP_EXT added, so "x.pst" becomes
			// "x.pst." plus that extension. Returns null without throwing when space is short, and
			// does not set mInUse.
			string copypath = null;
			try
			{
				if (OLUtility.EnoughSpace(filepath))
				{
					string dir = Path.GetDirectoryName(filepath);
					string file = Path.GetFileName(filepath);
					copypath = Path.Combine(dir, file + "." + OLUtility.PST_BACKUP_EXT);

					// Need a little clean up up front
					if (File.Exists(copypath))
					{
						File.Delete(copypath);
						DBG.INFO("CyviZoManager::MakeACopy() - Deleted old mbkp file: " + copypath);
					}

					DBG.INFO("CyviZoManager::MakeACopy() - Copy to mbkp file: " + filepath);
					DoCopy(filepath, copypath, ref gotChecksum, ref checksum);   
					DBG.INFO("CyviZoManager::MakeACopy() - Copied mbkp file: " + copypath);
				}
				else
				{
					DBG.ERROR("### CyviZoManager::MakeACopy() - Not enough free space available to make backup copy of " + filepath);
				}
			}
			catch (IOException e)
			{
				DBG.ERROR(String.Format("### CyviZoManager::MakeACopy() - Unable to copy '{0}': {1}", filepath, e.Message));
				// copypath may still be null if the failure came before it was set.
				FileUtilities.ReleaseTempFile(copypath);
				throw;
			}
			catch (Exception e)
			{
				DBG.ERROR("### CyviZoManager::MakeACopy() - Error making mbkp file = " + filepath + " - " + e.ToString());
				FileUtilities.ReleaseTempFile(copypath);
				throw;
			}

			return copypath;
		}

		/// <summary>
		/// Same guard and cleanup as StartCopy; there are no progress events, but mProgressDelegate
		/// is still cleared in finally.
		/// </summary>
		public void StartEncryptCopy(string sourceFile, string destFile, string encryptionKey)
		{
			if (!mInUse)
			{
				try
				{
					mInUse = true;

					// set member to check release status outside of reading stream
					mFileOpenByShadowService = sourceFile;

					DBG.INFO("CyviZoManager::StartCopy - Beginning copy of " + sourceFile + " to " + destFile);
					DoEncryptCopy(sourceFile, destFile, encryptionKey);
					DBG.INFO("CyviZoManager::StartCopy - Finished copy of " + sourceFile + " to " + destFile);
				}
				catch (Exception ex)
				{
					DBG.ERROR("CyviZoManager::StartCopy - General error: " + ex.Message);
					throw new CyviZoException(ex.Message, ex);
				}
				finally
				{
					mInUse = false;
					mFileOpenByShadowService = String.Empty;
					mProgressDelegate = null;
				}
			}
			else
				throw new VolumeShadowCopyInUseException(sourceFile);
		}

		private void DoEncryptCopy(string sourceFile, string destFile, string encryptionKey)
		{
			// Nothing here checks mCancelCopy during encryption; a CancelCopy made meanwhile only
			// causes the finished file to be deleted in finally.
			mCancelCopy = false;

			if (mRemote == null)
				InitializeRemote();

			FileStream inputStream = null;
			try 
			{
				inputStream = mRemote.GetShadowFileHandle(sourceFile);

				// FileUtilities.Encrypt reads the shadow stream and writes the encrypted result to
				// destFile with the given key.
				FileUtilities.Encrypt(inputStream, destFile, encryptionKey);            
			}
			catch (Exception ex) 
			{
				DBG.ERROR("CyviZoManager::GetCheckSum - Remote invocation failed: " + ex.Message + " " + ex.StackTrace);
				CleanupRemote();
				throw new CyviZoException(ex.Message, ex);
			}
			finally
			{
				if (inputStream != null)
					inputStream.Close();
				mRemote.ReleaseShadowFileHandle(mFileOpenByShadowService);

				// Remove file if copy aborted
				if (mCancelCopy)
				{
					try 
					{
						File.Delete(destFile);
					}
					catch {}
				}
			}
		}

		/// <summary>
		/// Returns an empty string if the service cannot be reached, null if the service returns no
		/// stream, and otherwise the hash string. It checks mInUse but does not set it, so it does
		/// not block other calls.
		/// </summary>
		public string GetCheckSum(string sourceFile)
		{
			string checksum = String.Empty;

			if (!mInUse)
			{
				// set member to check release status outside of do method
				mFileOpenByShadowService = sourceFile;

				if (mRemote == null)
				{
					try
					{
						InitializeRemote();
					}
					catch 
					{
						mFileOpenByShadowService = String.Empty;
						return checksum;
					}
				}


				FileStream sourceStream = null;
				try 
				{
					sourceStream = mRemote.GetShadowFileHandle(sourceFile);
					if (sourceStream != null)
					{
						checksum = FileChecksum.Calculate(sourceStream);
					}
					else
					{
						checksum = null;
					}
				}
				catch (Exception ex) 
				{
					DBG.ERROR("CyviZoManager::GetCheckSum - Remote invocation failed: " + ex.Message + " " + ex.StackTrace);
					CleanupRemote();
					throw new CyviZoException(ex.Message, ex);
				}
				finally
				{
					if (sourceStream != null)
					{
						sourceStream.Close();
						sourceStream.Dispose();
						sourceStream = null;
					}

					// Always released and cleared, so mFileOpenByShadowService is empty again
					// afterwards.
					mRemote.ReleaseShadowFileHandle(mFileOpenByShadowService);
					mFileOpenByShadowService = String.Empty;
				}
			}
			else
				throw new VolumeShadowCopyInUseException(sourceFile);

			return checksum;
		}

		public Stream GetShadowFileStream(string fileName)
		{
			// Set before the call so the release in the catch and in ReleaseShadowFile targets
			// this file.
			mFileOpenByShadowService = fileName;

			if (mRemote == null)
				InitializeRemote();

			FileStream stream = null;
			try
			{
				stream = mRemote.GetShadowFileHandle(fileName);
			}
			catch (Exception ex)
			{
				mRemote.ReleaseShadowFileHandle(mFileOpenByShadowService);
				mFileOpenByShadowService = String.Empty;
				throw new CyviZoException(ex.Message, ex);
			}

			// The caller owns the stream and must close it and then call ReleaseShadowFile; until
			// then Dispose will release the file.
			return stream;
		}

		public void ReleaseShadowFile()
		{
			mRemote.ReleaseShadowFileHandle(mFileOpenByShadowService);
			mFileOpenByShadowService = String.Empty;
		}

		/*
		 * Image backup methods
		 */
		public bool StartDiskImage(string command, string args, int partitions)
		{
			// Reconnects if needed and forwards; the result comes straight from the service.
			if (mRemote == null)
				InitializeRemote();

			return mRemote.StartDiskImage(command, args, partitions);
		}

		// Wait for a given amount of time
		// Return true if the background process shut down happily
		// Otherwise return false and caller better kill it
		public bool WaitForExit(int milliseconds)
		{
			// Successful if background object doesn't exist - don't return false and force a kill!
			if (mRemote == null)
				return true;

			// Otherwise the service reports whether its process finished within the time given.
			return mRemote.WaitForExit(milliseconds);
		}

		public int GetDiskImageStatus()
		{
			if (mRemote != null)
				return mRemote.GetDiskImageStatus();

			// -1 means there is no connection.
			return -1;
		}

		public bool IsDiskImageBusy()
		{
			if (mRemote != null)
				return mRemote.IsDiskImageBusy();

			return false;
		}

		public void CancelDiskImage()
		{
			if (mRemote != null)
				mRemote.CancelDiskImage();
		}

		/*
		 * Event repeater to handle possible long running job events
		 */
		private void remoteEventRepeater_JobEvent(StatusInfo info)
		{
			// Turns byte counts into a percentage. Example: 102,400 of 409,600 bytes gives 25. A
			// cancel (-2/-2) is logged and then passed on as 100, and an empty file (total 0)
			// gives 0/1, which is 0%.
			if (info.Type == StatusType.CopyStatus)
			{
				long progress  = info.BytesRead;
				long totalSize = info.BytesTotal;

				if ( progress == -1 && totalSize == -1 )
				{
					DBG.ERROR("CyviZoManager::remoteEventRepeater_JobEvent - There was a problem opening the file on the shadow volume. Please make sure the file has the proper security permissions for your user account.");
					return;
				}

				if ( progress == -2 && totalSize == -2 )
				{
					DBG.INFO("CyviZoManager::remoteEventRepeater_JobEvent - Operation canceled by user.");
				}

				// it must be greater than zero to compute a percentage,
				// so do this after both -1 checks
				if ( totalSize == 0 )
					totalSize += 1;

				// Passes the adjusted total, so an empty file is reported as 1 byte.
				if (mProgressDelegate != null)
					mProgressDelegate(mFileOpenByShadowService, totalSize, (int)(((float)progress/totalSize) * 100) );
			}
		}

		/*
		 * Start the background service
		 */
		private void StartService()
		{
			// Runs MBSstarter.exe from the install folder with no arguments and waits for it to
			// exit; unlike StopService and RestartService, its exceptions reach the caller.
			ProcessStartInfo psi = new ProcessStartInfo();
			string installDir = ConfigManager.Instance.InstallDir;
			psi.FileName = Path.Combine(installDir, "MBSstarter.exe");
			Process p = Process.Start(psi);
			p.WaitForExit();
			p.Close();
		}

		private void StopService()
		{
			try
			{
				ProcessStartInfo psi = new ProcessStartInfo();
				string installDir = ConfigManager.Instance.InstallDir;
				psi.Arguments = "stop";
				psi.FileName = Path.Combine(installDir, "MBSstarter.exe");
				Process p = Process.Start(psi);
				p.WaitForExit();
				p.Close();
			}
			catch (Exception e)
			{
				DBG.ERROR("### CyviZoManager::StopService() - " + e.ToString());
			}
		}

		private void RestartService()
		{
			try
			{
				ProcessStartInfo psi = new ProcessStartInfo();
				string installDir = ConfigManager.Instance.InstallDir;
				psi.Arguments = "restart";
				psi.FileName = Path.Combine(installDir, "MBSstarter.exe");
				Process p = Process.Start(psi);
				p.WaitForExit();
				p.Close();
			}
			catch (Exception exc)
			{
				DBG.ERROR("### CyviZoManager::RestartService() - Error restarting service - " + ServiceName + " - " + exc.ToString());
			}
		}

		/// <summary>
		/// Sets the calling thread's UI culture so the dialog uses the branding language; outside
		/// Windows 7 it restarts without asking.
		/// </summary>
		public void RestartBackgroundService()
		{
			// Need the typed language!
			Thread.CurrentThread.CurrentUICulture = ci;

			DialogResult result = DialogResult.None;

			OSVersion.OSType osversion = OSVersion.GetOSVersion();
			if (osversion == OSVersion.OSType.Windows7)
			{
				UI.StartBackgroundServiceDlg dlg = new UI.StartBackgroundServiceDlg();
				dlg.Message = mRestartServiceText;
				dlg.UpdateLocation();

				result = dlg.ShowDialog();
			}
			else
			{
				result = DialogResult.OK;
			}

			if (result == DialogResult.Yes || result == DialogResult.OK)
			{
				DBG.INFO("CyviZoManager::RestartBackgroundService() - Restarting Gartelix Background Service");
				RestartService();
			}
		}

		/*
		 * Drive detection through the background service
		 */
		public void StartWDDriveInfo(int argsLen, string args, string appPath, bool showDetectDrive)
		{
			// When the service is not running, mRemote stays null and nothing is launched or
			// prompted; only an exception leads to the manual prompt.
			try 
			{
				if (mRemote == null)
					InitializeRemote(showDetectDrive);

				if (mRemote != null)
				{
					DBG.INFO("CyviZoManager::StartDetectDrive() - Launching " + appPath);
					mRemote.StartWDDriveInfo(argsLen, args, appPath);
				}
			}
			catch (Exception e)
			{
				DBG.ERROR("### CyviZoManager::StartWDDriveInfo() - Error launching " + appPath + " - " + e.ToString());
				DBG.INFO("CyviZoManager::StartWDDriveInfo() - Prompt user to manually start drive detection");
				PromptToDetectWDDrive(argsLen, args, appPath);
			}
		}

		public void PromptToDetectWDDrive(int argsLen, string args, string appPath)
		{
			// OK starts drive detection inside this process instead of through the service.
			DetectDrive driveDlg = new DetectDrive(mNameType);
			DialogResult result = driveDlg.ShowDialog();
			if (result == DialogResult.OK)
			{
				// call directly here, not through the background service
				StartWDDriveInfoUtil.StartWDDriveInfo(argsLen, args, appPath);
			}                
		}

		/// <summary>
		/// Branding setter
		/// </summary>
		public Branding.NameType NameType
		{
			set { mNameType = value; }
		}

		/// <summary>
		/// Synchronized add and remove lock on the instance, so subscribers can be added from other
		/// threads while a copy runs.
		/// </summary>
		public event CopyStatusHandler Copying
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add { mCopying += value; }
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove { mCopying -= value; }
		}

		public ProgressDelegate UpdateProgressDelegate
		{
			// Replaced or cleared by StartCopy and StartEncryptCopy, so this value can be lost
			// during those calls.
			set { mProgressDelegate = value; }
		}

		// Local event handler so Dispose can remove it
		private CopyStatusHandler mCopying;
		private ProgressDelegate mProgressDelegate = null;

		/// <summary>
		/// Dispose method
		/// </summary>
		public void Dispose()
		{
			Dispose(true);
		}

		/// <summary>
		/// Runs its work once: it cancels any copy, unhooks the repeater, releases a file still
		/// held and always unregisters the channel; errors are swallowed.
		/// </summary>
		protected virtual void Dispose(bool disposing) 
		{
			if (!IsDisposed)
			{
				try 
				{
					CancelCopy();
					mCopying -= remoteEventRepeater_JobEvent;

					if (!mFileOpenByShadowService.Equals(String.Empty))
						mRemote.ReleaseShadowFileHandle(mFileOpenByShadowService);
				}
				catch (Exception) {}
				finally
				{
					CleanupRemote();
				}
			}

			IsDisposed = true;
		}
    }
}

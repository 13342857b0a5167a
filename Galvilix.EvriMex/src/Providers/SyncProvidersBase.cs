using System;
using System.IO;
using System.Collections;
using System.Collections.Specialized;
using System.Management;
using System.Threading;
using System.Configuration;
using System.Security.Principal;
using System.Runtime.Remoting;

using Galvilix.Utility;
using XMLSettings;
using Galvilix.EvriMex.Utility;
using Galvilix.EvriMex.MessageQueue;

namespace Galvilix.EvriMex.Providers
{
    [System.Security.Permissions.PermissionSetAttribute(System.Security.Permissions.SecurityAction.LinkDemand, Name = "FullTrust")]
    [System.Security.Permissions.PermissionSetAttribute(System.Security.Permissions.SecurityAction.InheritanceDemand, Name = "FullTrust")]
    [System.CLSCompliant(false)]
	public abstract class SyncProvidersBase : ProviderBase, ISyncProvider
	{
		#region Member Variables

		protected IFileStoreSync mStore = null;
		private bool IsDisposed;
		private System.Resources.ResourceManager resourcesFormStrings = new System.Resources.ResourceManager("Galvilix.EvriMex.FormStrings", System.Reflection.Assembly.GetExecutingAssembly());

		#endregion

		#region Constructors and IDisposable interface

		public SyncProvidersBase()
		{}
		/// <summary>
		/// Called lazily by DoConnect; returning null makes the connect attempt fail without
		/// throwing.
		/// </summary>
		protected abstract IFileStoreSync CreateFileStore();
		#endregion

		#region ISyncProvider Implementation

		public virtual ResultCode HandleChangeEvent( Message msg)
		{
			System.Console.WriteLine("SyncProvidersBase:HandleChangeEvent");
			return ResultCode.NothingToDo;
		}

		public virtual void Sync(bool bVerify)
		{
			System.Console.WriteLine("SyncProvidersBase:Sync");
		}

		public virtual bool IsFileJustSynced(Message msg)
		{
			return false;
		}

		public virtual int GetBackedUpCount()
		{
			return 0;
		}

		public virtual ulong GetUsedSpace()
		{
			return 0;
		}

		public virtual ulong GetFreeSpace()
		{
			return 0;
		}

		/// <summary>
		/// Idle when the provider can sync now; a provider that knows more about its two sides
		/// tells which one is missing.
		/// </summary>
		public virtual StatusCode ReadyToSyncProcess(bool connectIfNecessary)
		{
			return ReadyToProcess(connectIfNecessary) ? StatusCode.Idle : StatusCode.Waiting;
		}

		/// <summary>
		/// Removes the working folders a sync leaves behind; the base has none.
		/// </summary>
		public virtual bool DeleteTempDirectories()
		{
			return true;
		}

		/// <summary>
		/// Whether the folder of an FTP sync exists on the server; the base syncs no FTP folder.
		/// </summary>
		public virtual bool CheckFTPDirExists()
		{
			return false;
		}

		/// <summary>
		/// This method is to be used ONLY to add a
		/// file which has been selected by the user
		/// to the backup manifest.  It is not a general
		/// purpose User-Add method.
		/// </summary>
		/// <param name="filePath"></param>
		/// <returns></returns>
		public bool AddSelectedFileToManifest(string filePath)
		{
			return true;
		}

		/// <summary>
		/// This method is to be used ONLY to add
		/// files which have been until now selected
		/// by the user from this machine.  It is not a
		/// general purpose Restore method.
		/// </summary>
		/// <returns></returns>
		public ArrayList AddSelectedFilesFromManifest()
		{
			return new ArrayList();
		}

		/// <summary>
		/// This method may be used by providers who need to write different jim
		/// files to the local and enlisted provider environments.
		/// </summary>
		/// <param name="jobId"></param>
		/// <param name="side"></param>
		/// <param name="driveLetter"></param>
		public virtual void SetJimFile(System.Guid jobId, SyncSide side, char driveLetter)
		{
		}

		/// <summary>
		/// Gets the information associated with a particular backup on a given drive letter.
		/// </summary>
		/// <returns>NameValueCollection of info from jim file</returns>
		public virtual Settings GetJimFileInfo(string jobId, char driveLetter)
		{
			return mStore.GetJimFileInfo( jobId, driveLetter.ToString());
		}

		#endregion ISyncProvider Implementation

		protected virtual void mStore_EventArrivedLocally(System.EventArgs msg)
		{
			// Set the current UI culture to the culture defined in the
			// config file.
			System.Threading.Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo(ConfigurationManager.AppSettings["CurrentUICulture"]);
			// The event argument must be a ProcessingProgressEventArgs, or this cast throws.
			ProcessingProgressEventArgs args = (ProcessingProgressEventArgs) msg;
			Galvilix.EvriMex.BackupProcessingEventArgs backupProcessing = new Galvilix.EvriMex.BackupProcessingEventArgs(args.File, args.Progress, resourcesFormStrings.GetString("Success.Text"));
			DoNotify(backupProcessing);
		}

		protected virtual bool IsConnected()
		{
			bool bConnected = false;

			// if we are null, exit with false
			// otherwise, make an arbitrary call to the store
			// to determine if we are connected or not
			try
			{
				bConnected = (mStore != null) ? mStore.Ping() : false;
			}
			catch (RemotingException)
			{
				// A remoting failure drops the store so that the next DoConnect creates a new one;
				// other failures keep it.
				bConnected = false;
				mStore = null;
			}
			catch (Exception)
			{
				bConnected = false;
			}

			return bConnected;
		}

		public override bool Connect()
		{
			return Connect(string.Empty);
		}
	
		public bool Connect(string userToken)
		{
			bool bConnected;
			// The lock on this is re-entrant, so the nested lock in DoConnect does not deadlock on
			// the same thread.
			lock(this)
			{
				// IsDisposed is never set in this class, so the check only matters if it is set
				// somewhere else.
				if (IsDisposed) { throw new ObjectDisposedException("Object Disposed"); }

				bConnected = IsConnected();
				if (!bConnected)
				{
					bConnected = DoConnect(userToken);
				}
			}
			return bConnected;
		}

		protected virtual bool DoConnect(string userToken)
		{
			lock(this)
			{
				if (mStore == null)
				{
					mStore = CreateFileStore();
					if (mStore != null)
					{
						// The store raises its progress event through the wrapper, which forwards
						// it to mStore_EventArrivedLocally in this process.
						RemoteEventWrapper wrapper = new RemoteEventWrapper();
						wrapper.EventArrivedLocally += new RemoteEventArrivedHandler(mStore_EventArrivedLocally);
						mStore.OnProcessingProgress += new RemoteEventArrivedHandler(wrapper.LocallyHandleEventArrived);
					}
					else
					{
						return false;
					}
				}
				// The store is reused on later attempts; only its Connect call is retried.
				return mStore.Connect();
			}
		}
	}
}

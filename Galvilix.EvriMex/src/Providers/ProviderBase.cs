using System;
using System.IO;
using System.Collections;
using Galvilix.Utility;
using Galvilix.EvriMex.MessageQueue;
using System.Runtime.CompilerServices;
using System.Security.Permissions;


namespace Galvilix.EvriMex.Providers
{
    /// <summary>
    /// Callers and subclasses must have full trust, checked when the code is linked to or a class
    /// is derived from it.
    /// </summary>
    [PermissionSet(SecurityAction.LinkDemand, Name = "FullTrust")]
    [PermissionSet(SecurityAction.InheritanceDemand, Name = "FullTrust")]
	public abstract class ProviderBase : MarshalByRefObject, IProvider, IDisposable
    {
        #region Provider Attributes

        // This flag is used to control if this object has been disposed
        private bool IsDisposed = false;

		// Used to store information about the provider 
		// like its version, name, description, etc
        protected ProviderInfo mProviderInfo;

		// Used to store the "latest" config. for this provider
        protected Hashtable mConfig = null;
		
		// The configuration files/manifest/metadata for the provider instance
		// should be saved to this directory. Note that this directory will be
		// promptly created in the "Config". The Provider implementors should
		// not worry about creating it.
		protected string mProviderConfigDir = null;

        // This member will be used to set the value of the AppID which
        // will be used to provide a seperate namespace for application
        // related data.
        protected string mInstanceID = null;

        // This member holds the user_machine information.
        protected string mJobName = null;

        #endregion // Provider Attributes

        // Public virtual constructor/destructor.
        #region Constructor / Destructors
        //we need to initialize instance id to empty GUID to prevent corruption of manifest from older version 
        public ProviderBase()
        {
            // Until Config runs, mInstanceID is the all-zero GUID string rather than null.
            System.Guid guid=System.Guid.Empty;
            mInstanceID =guid.ToString(); 
        }
        // This is need to ensure that the Dispose() is called on the object
        // even if the client doesn't remember to 
        ~ProviderBase() { Dispose(false); }
        #endregion // Constructor / Destructors

        #region IProvider Members

        /// <summary>
        /// These two methods are not virtual and not checked for disposal; they always report
        /// success and an empty list.
        /// </summary>
        public bool AddSelectedFileToManifest(string filePath)
        {
            return true;
        }
        public ArrayList GetSelectedFilesFromManifest()
        {
            return new ArrayList();
        }

        #endregion

        #region Event handling stuff... common across all providers

        private string GetProviderName()
        {
            return this.GetType().FullName;
        }
        
        // Utility function to trigger the "Notify" event.
        #region DoNotify method
        protected void DoNotify(ProviderEventArgs args)
        {
            if (IsDisposed)
                throw new ObjectDisposedException("Object Disposed");

            // Notify is null when nothing is subscribed, so it is raised only after this check.
            if (null != Notify)
                Notify(this, args);
        }
        #endregion // DoNotify method

        /// <summary>
        /// We need to override this so that it returns null.
        /// What this will accomplish is that the object returns
        /// a ILease reference that has infinite lease time. If we
        /// don't do this the whole thing will fall apart 12 "minutes"
        /// after the object is created!! This is the lease time put on
        /// the object by the Remoting Infrastructure :)
        /// </summary>
        /// <returns></returns>
        #region InitializeLifetimeService method
        public override object InitializeLifetimeService()
        {
            if (IsDisposed)
                throw new ObjectDisposedException("Object Disposed");

            // Returning null gives this remoted object an unlimited lease, so it is not collected
            // while clients still hold references to it.
            return null;
        }
        #endregion // InitializeLifetimeService method

        public event ProviderEventHandler Notify;

        #endregion

        #region IProvider implementation

        // Please refer to the definition of these methods in
        // the IProvider interface.
        public virtual void Init(ProviderInfo info)
        {
            if (IsDisposed)
                throw new ObjectDisposedException("Object Disposed");

            DBG.VERBOSE("In ProviderBase::Init");

            mProviderInfo = info;
        }

        public virtual void Config(Hashtable settings)
        {
            if (IsDisposed)
                throw new ObjectDisposedException("Object Disposed");

            DBG.VERBOSE("In ProviderBase::Config");
            // The table is stored by reference, so changes the caller makes later are visible
            // through GetConfig.
            mConfig = settings;

            // Setup our AppID property and the dir to store
            // configuration files for the provider instance
            // (created if not exists).
            mInstanceID = (string)mConfig["InstanceID"];

            // "usermachine" is optional; without it mJobName keeps its previous value.
            if (mConfig.ContainsKey("usermachine"))
                mJobName = (string)mConfig["usermachine"];

            // An instance ID of "ABC" gives the folder "<AppDataPath>\instances\abc".
            mProviderConfigDir = ConfigManager.Instance.PathToInstance(mInstanceID);
            // CreateDirectory does nothing if the folder already exists, so calling Config again
            // is allowed.
            Directory.CreateDirectory(mProviderConfigDir);
            DirectoryInfo dinfo = new DirectoryInfo(mProviderConfigDir);
            // The folder is marked with the System attribute, which is added to any attributes it
            // already has.
            dinfo.Attributes |= FileAttributes.System;
        }

        // Please refer to the definition of these methods in
        // the IProvider interface.
        public virtual bool Connect()
        {
            return true;
        }

        // Please refer to the definition of these methods in
        // the IProvider interface.
        public virtual bool ReadyToProcess(bool connectIfNecessary)
        {
            if (IsDisposed)
                throw new ObjectDisposedException("Object Disposed");

            return false;
        }

        // Please refer to the definition of these methods in
        // the IProvider interface.
        public virtual void Start()
        {
            if (IsDisposed)
                throw new ObjectDisposedException("Object Disposed");

            DBG.VERBOSE("In ProviderBase::Start");
        }

        // Please refer to the definition of these methods in
        // the IProvider interface.
        public virtual void Stop(int waitTime)
        {
            if (IsDisposed)
                throw new ObjectDisposedException("Object Disposed");

            DBG.VERBOSE("In ProviderBase::Stop");
        }

		// Please refer to the definition of these methods in
        // the IProvider interface.
        public virtual ProviderInfo GetInfo()
        {
            if (IsDisposed)
                throw new ObjectDisposedException("Object Disposed");

            DBG.VERBOSE("In ProviderBase::GetInfo");

			return mProviderInfo;
        }

		// Please refer to the definition of these methods in
        // the IProvider interface.
		public virtual Hashtable GetConfig()
        {
            if (IsDisposed)
                throw new ObjectDisposedException("Object Disposed");

            DBG.VERBOSE("In ProviderBase::GetConfig");

			return mConfig;
		}

        public virtual Stream GetImageStream()
        {
            if (IsDisposed)
                throw new ObjectDisposedException("Object Disposed");

            DBG.VERBOSE("In ProviderBase::GetImageStream");
            return null;
        }

        public virtual Stream GetGrayImageStream()
        {
            if (IsDisposed)
                throw new ObjectDisposedException("Object Disposed");

            DBG.VERBOSE("In ProviderBase::GetGrayImageStream");
            return null;
        }

        public virtual bool NeedsMaintenance()
        {
            if (IsDisposed)
                throw new ObjectDisposedException("Object Disposed");

            return false;
        }

        public virtual void DoMaintenance()
        {
            if (IsDisposed)
                throw new ObjectDisposedException("Object Disposed");

        }

        public virtual ArrayList GetRSSPollMessages(string rss_url)
        {
            if (IsDisposed)
                throw new ObjectDisposedException("Object Disposed");

            return null;
        }

        public virtual bool GetCreatePlanOnServer()
        {
            if (IsDisposed)
                throw new ObjectDisposedException("Object Disposed");

            return false;
        }
        public virtual void SetCreatePlanOnServer(bool create)
        {
            if (IsDisposed)
                throw new ObjectDisposedException("Object Disposed");

        }
    

        public virtual bool CreatePlanOnServer()
        {
            if (IsDisposed)
                throw new ObjectDisposedException("Object Disposed");

            return false;
        }

        public virtual bool StoreIdentifierFile(string jobId)
        {
            if (IsDisposed)
                throw new ObjectDisposedException("Object Disposed");

            return false;
        }

       /// <summary>
        /// Functions used to store and retrive provider snapshot info
        /// metadata to/from this provider.
        /// </summary>
        #region Provider metadata methods
        //the default implementation is used for backward compatibility
        public virtual void StoreMetaData(string name, Stream rules)
        {
        }

        public virtual Stream GetMetaData(string name)
        {
            return null;
        }
        #endregion

        public virtual void Flush()
        {
            if (IsDisposed)
                throw new ObjectDisposedException("Object Disposed");
        }

        public virtual void ChangePassword(string oldPassword, string newPassword)
        {

        }

        public virtual int GetTotalFiles()
        {
            return 0;
        }
        public virtual int GetProcessedFiles()
        {
            return 0;
        }

        public virtual int GetTotalUploadFiles()
        {
            return 0;
        }

        public virtual int GetTotalDownloadFiles()
        {
            return 0;
        }
        public virtual int GetProcessedUploadFiles()
        {
            return 0;
        }
        public virtual int GetProcessedDownloadFiles()
    {
        return 0;
        }
        public virtual void AddToTotalFiles(Message message)
        {

        }
        public virtual void AddToTotalFiles(Array info, bool checkInfo)
        {
        }
        public virtual void ClearProcessedFileInfo()
        {
        }

        public virtual bool HasNewFiles()
        {
            return false;
        }

        public virtual ulong GetAvailableSpace()
        {
            return 0;
        }
        public virtual bool IsDownloadFile(string path)
        {
            return false;
        }
        public virtual bool RestoreFileToManifest(IProvider provider, Message msg)
        {
            return true;
        }

        public bool RestoreFileToManifest(Message msg)
        {
            return RestoreFileToManifest(this, msg);
        }

        public string GetOwnerName()
        {
            // This throws NullReferenceException if Config has not run yet, and returns null when
            // the key is missing.
            return (string)mConfig["ShareOwner"];
        }

        public string GetShareName()
        {
            return (string)mConfig["ShareName"];
        }
      

        #endregion // IProvider implementation


        #region Dispose stuff
        // Helper function to release managed resources. This will be called
        // by both the Dispose() as well as the destructor.
        //
        public void Dispose()
        {
            Dispose(true);           
            // Because everything is already released, the finalizer has nothing left to do and is
            // suppressed.
            System.GC.SuppressFinalize(this);
        }

        // Default implementation for releasing managed resources.
        // This function should be overridden by more derived classes
        // if they need some extra clean up.
        // 
        protected virtual void Dispose(bool disposing)
        {
            // A second Dispose is ignored. Overrides should call this base method so the disposal
            // flag gets set.
            if (IsDisposed)
                return;
            IsDisposed = true;
        }
		#endregion // Dispose stuff
    }
}

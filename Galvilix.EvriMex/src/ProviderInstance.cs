using System;
using System.Collections;
using System.IO;
using System.Security.Permissions;

using Galvilix.EvriMex.MessageQueue;
using Galvilix.EvriMex.Providers;
using Galvilix.EvriMex.Utility;
using Galvilix.Utility;
using XMLSettings;

namespace Galvilix.EvriMex
{
	/// <summary>
	/// One loaded plan in the engine: its provider (loaded through RegisteredProvider), its
	/// queues, the worker (Sink) that feeds the queued changes to the provider, its error table
	/// and the HUD the UI reaches it through.
	/// Changes come in through AddToPreInputQueue; the sink moves them on to the input queue and
	/// then, once handled, to the output queue or, if they failed, to the retry queue.
	/// </summary>
	[CLSCompliant(false)]
	[PermissionSet(SecurityAction.LinkDemand, Name = "FullTrust")]
	[PermissionSet(SecurityAction.InheritanceDemand, Name = "FullTrust")]
	public class ProviderInstance : IDisposable
	{
		private Guid mID;
		private string mName;
		private string mPathToSettings;
		private RegisteredProvider mProviderInfo;
		private IProvider mProvider;
		private IMessageQueue mPreInputQueue;
		private IMessageQueue mInputQueue;
		private IMessageQueue mOutputQueue;
		private IMessageQueue mRetryQueue;
		private BackupMessageSink mSink;
		private ProviderInstanceHUD mHUD;
		private SQLiteFileError mErrorDB;

		private bool mInitialized = false;
		private bool mNeedsVerification = false;
		private bool mFullVerify = false;
		private bool mNeedsPauseTimer = false;
		private bool IsDisposed = false;

		/// <summary>
		/// Loads the provider registered under providerName for this product and builds the plan
		/// from its settings file (&lt;InstanceDir&gt;\&lt;id&gt;\&lt;id&gt;.xml).
		/// </summary>
		public static ProviderInstance CreateProviderInstance(string providerName, Settings settings)
		{
			RegisteredProvider providerInfo = RegisteredProvider.GetRegisteredProvider(providerName, ConfigManager.Instance.ProductType);
			if (providerInfo == null)
			{
				throw new ConfigurationException("Provider " + providerName + " is not registered for " + ConfigManager.Instance.ProductType);
			}
			return new ProviderInstance(providerInfo, settings);
		}

		protected ProviderInstance(RegisteredProvider providerInfo, Settings settings)
		{
			mProviderInfo = providerInfo;
			mID = new Guid(settings.GetSettingStr("Instance", "ID", Guid.Empty.ToString()));
			mName = settings.GetSettingStr("Instance", "User Name", "<unknown>");
			mPathToSettings = settings.XMLFileName;

			mProvider = RegisteredProvider.LoadProvider(providerInfo);
			mProvider.Init(new ProviderInfo(new Guid(providerInfo.Id), providerInfo.Name, providerInfo.Id));

			// The queues live beside the plan's settings file, so pending work survives a restart.
			string instanceDir = Path.GetDirectoryName(mPathToSettings);
			mPreInputQueue = new SQLiteMessageQueue(Path.Combine(instanceDir, "preinputq.db3"));
			mInputQueue = new SQLiteMessageQueue(Path.Combine(instanceDir, "inputq.db3"));
			mOutputQueue = new SQLiteMessageQueue(Path.Combine(instanceDir, "outputq.db3"));
			mRetryQueue = new SQLiteMessageQueue(Path.Combine(instanceDir, "retryq.db3"));

			// The plan's file errors beside its settings too, where the monitor's error log reads them.
			mErrorDB = new SQLiteFileError(Path.Combine(instanceDir, mID + "-errors.db3"));

			if (mProvider is ISyncProvider)
			{
				mSink = new SyncMessageSink(this, mInputQueue, mOutputQueue, mRetryQueue, mPreInputQueue);
			}
			else
			{
				mSink = new BackupMessageSink(this, mInputQueue, mOutputQueue, mRetryQueue, mPreInputQueue);
			}

			Config(settings);

			mHUD = new ProviderInstanceHUD(this);
		}

		~ProviderInstance()
		{
			Dispose(false);
		}

		#region properties

		public Guid ID { get { return mID; } }
		public string Name { get { return mName; } }
		public string PathToSettings { get { return mPathToSettings; } }

		/// <summary>
		/// The registered provider name, as the plan's Instance/Name gives it.
		/// </summary>
		public string ProviderType { get { return mProviderInfo.Name; } }
		public RegisteredProvider ProviderInfo { get { return mProviderInfo; } }
		public IProvider Provider { get { return mProvider; } }
		public ProviderInstanceHUD HUD { get { return mHUD; } }
		public BackupMessageSink Sink { get { return mSink; } }

		public IMessageQueue PreInputQueue { get { return mPreInputQueue; } }
		public IMessageQueue InputQueue { get { return mInputQueue; } }
		public IMessageQueue OutputQueue { get { return mOutputQueue; } }
		public IMessageQueue RetryQueue { get { return mRetryQueue; } }

		/// <summary>
		/// False when the provider refused its configuration; such a plan is loaded but not started.
		/// </summary>
		public bool Initialized { get { return mInitialized; } }

		public bool NeedsVerification
		{
			get { return mNeedsVerification; }
			set { mNeedsVerification = value; }
		}

		public bool FullVerify
		{
			get { return mFullVerify; }
			set { mFullVerify = value; }
		}

		public bool NeedsPauseTimer
		{
			get { return mNeedsPauseTimer; }
			set { mNeedsPauseTimer = value; }
		}

		/// <summary>
		/// A backup plan is initializing while its provider builds its manifest or copies it to
		/// the destination.
		/// </summary>
		public bool IsInitializing
		{
			get { return IsRebuildingManifest() || (mProvider is IBackupProvider && ((IBackupProvider)mProvider).IsCopyingManifest()); }
		}

		#endregion

		#region work

		/// <summary>
		/// Queues a change for the sink. The key folds repeated changes of one item together.
		/// </summary>
		public void AddToPreInputQueue(Message msg, string key)
		{
			mPreInputQueue.Enqueue(msg, key);
		}

		/// <summary>
		/// Drops everything still waiting or waiting to be retried.
		/// </summary>
		public void ClearAllWork()
		{
			Empty(mPreInputQueue);
			Empty(mInputQueue);
			Empty(mRetryQueue);
		}

		private static void Empty(IMessageQueue queue)
		{
			while (queue.GetCount() > 0)
			{
				queue.Dequeue();
			}
		}

		/// <summary>
		/// Hands the plan's settings (its ProviderSettings section and its ID) to the provider.
		/// </summary>
		public void Config(Settings settings)
		{
			Hashtable config = new Hashtable();
			string[,] providerSettings = settings.GetSettingAll("ProviderSettings");
			if (providerSettings != null)
			{
				for (int i = 0; i < providerSettings.GetLength(0); i++)
				{
					config[providerSettings[i, 0]] = providerSettings[i, 1];
				}
			}
			if (!config.ContainsKey("InstanceID"))
			{
				config["InstanceID"] = mID.ToString();
			}

			try
			{
				mProvider.Config(config);
				mInitialized = true;
			}
			catch (Exception e)
			{
				DBG.ERROR("ProviderInstance::Config() - " + mName + " - " + e.ToString());
				mInitialized = false;
			}
		}

		public void PauseProvider(bool bPause)
		{
			mHUD.SetPaused(bPause);
			mNeedsPauseTimer = bPause;
		}

		public void DoMaintenance()
		{
			if (mProvider.NeedsMaintenance())
			{
				mProvider.DoMaintenance();
			}
		}

		public void StoreMetaData(string name, byte[] data)
		{
			using (MemoryStream ms = new MemoryStream(data))
			{
				mProvider.StoreMetaData(name, ms);
			}
		}

		#endregion

		#region file errors

		public void ErrorDBAdd(string path, int errorID, Exception e)
		{
			AutoBackupErrorItem item = new AutoBackupErrorItem();
			item.FileName = path;
			item.ErrorID = errorID;
			item.OriginalExceptionMessage = e.Message;
			mErrorDB.Add(item);
		}

		public void ErrorDBRemove(string path)
		{
			mErrorDB.Remove(path);
		}

		public void ClearErrorDB()
		{
			mErrorDB.Purge();
		}

		public int GetFileErrorCount()
		{
			return mErrorDB.GetErrorCount();
		}

		public int GetFileWarningCount()
		{
			return mErrorDB.GetWarningCount();
		}

		#endregion

		#region figures from the provider

		public int GetBackedUpCount()
		{
			if (mProvider is IBackupProvider)
			{
				return ((IBackupProvider)mProvider).GetBackedUpCount();
			}
			if (mProvider is ISyncProvider)
			{
				return ((ISyncProvider)mProvider).GetBackedUpCount();
			}
			return 0;
		}

		public int GetBackedUpCount(string path)
		{
			if (mProvider is IBackupProvider)
			{
				return ((IBackupProvider)mProvider).GetBackedUpCount(path);
			}
			return 0;
		}

		public ulong GetFreeSpace()
		{
			if (mProvider is IBackupProvider)
			{
				return ((IBackupProvider)mProvider).GetFreeSpace();
			}
			return 0;
		}

		public ulong GetUsedSpace()
		{
			if (mProvider is IBackupProvider)
			{
				return ((IBackupProvider)mProvider).GetUsedSpace();
			}
			if (mProvider is ISyncProvider)
			{
				return ((ISyncProvider)mProvider).GetUsedSpace();
			}
			return 0;
		}

		/// <summary>
		/// The bytes still to be sent: the size of everything in the input queue.
		/// </summary>
		public ulong CalculatePendingRequiredSpace()
		{
			return mInputQueue.GetBytes();
		}

		public bool IsRebuildingManifest()
		{
			return (mProvider is IBackupProvider) && ((IBackupProvider)mProvider).IsRebuildingManifest();
		}

		public Stream GetImageStream()
		{
			return mProvider.GetImageStream();
		}

		public Stream GetGrayImageStream()
		{
			return mProvider.GetGrayImageStream();
		}

		#endregion

		#region Dispose

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing)
		{
			if (!IsDisposed)
			{
				if (disposing)
				{
					try
					{
						mSink.Dispose();
						mProvider.Dispose();
					}
					catch (Exception e)
					{
						DBG.ERROR("ProviderInstance::Dispose() - " + e.ToString());
					}
				}
				IsDisposed = true;
			}
		}

		#endregion
	}
}

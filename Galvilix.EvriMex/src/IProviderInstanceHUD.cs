using System;
using System.Collections;
using System.IO;

using Galvilix.EvriMex.MessageQueue;
using Galvilix.EvriMex.Providers;
using Galvilix.EvriMex.Utility;

namespace Galvilix.EvriMex
{
	/// <summary>
	/// The remoted face of one loaded plan (ProviderInstanceHUD), as the engine hands it out to
	/// the UI proxies.
	/// </summary>
	[CLSCompliant(false)]
	public interface IProviderInstanceHUD
	{
		bool				NeedsVerification();
		void				SetNeedsVerification(bool bNeeded, bool bFullVerify);

		bool				IsScheduled();
		void				SetScheduled(bool bScheduled);
		bool				NeedsPauseTimer();
		void				ResetNeedsPauseTimer();

		bool				IsPaused();
		void				SetPaused(bool bPaused);

		void				Start();
		void				Stop(int waitTime);

		string				GetName();
		Guid				GetProviderInstanceID();
		string				GetProviderType();
		Stream				GetImageStream();
		Stream				GetGrayImageStream();
		IProvider			GetProvider();
		IMessageQueue		GetPreInputQueue();
		IMessageQueue		GetInputQueue();
		IMessageQueue		GetOutputQueue();
		IMessageQueue		GetErrorQueue();
		StatusCode			GetStatus();
		string				PathToSettings();

		int					GetPendingCount();
		ulong				GetPendingBytes();
		int					GetProcessedCount();
		int					GetBackedUpCount();
		int					GetBackedUpCount(string path);

		bool				IsInitializing();
		bool				IsRebuildingManifest();
		bool				IsCopyingManifest();

		int					GetFileErrorCount();
		int					GetFileWarningCount();

		ulong				GetFreeSpace();
		ulong				GetUsedSpace();
		ulong				GetPendingRequiredSpace();

		int					GetErrorCount();
		int					GetWorkingCount();

		IEnumerator			EnumPending();
		IEnumerator			EnumProcessed();
		IEnumerator			EnumErrors();
		IEnumerator			EnumWorking();

		IUserInterventionTask[]	GetUserInterventionTasks();
		int						GetUserInterventionTaskCount();
		void					AddUserInterventionTask(IUserInterventionTask task);
		void					RemoveUserInterventionTask(IUserInterventionTask task);

		event ProviderInstanceEventArrivedHandler OnStatusChanged;
		event ProviderInstanceEventArrivedHandler OnError;
		event ProviderInstanceEventArrivedHandler OnProcessingBegin;
		event ProviderInstanceEventArrivedHandler OnProcessingFinish;
		event ProviderInstanceEventArrivedHandler OnProcessingProgress;
		event ProviderInstanceEventArrivedHandler OnNotifyUser;
		event ProviderInstanceEventArrivedHandler OnNotifyDestinationStatus;
		event ProviderInstanceEventArrivedHandler OnProgress;
		event RestoreLocalFileEventHandler OnRestoreLocalFile;
	}
}

/*
 * Declares the view of one provider instance: its flags for verification, scheduling and pausing,
 * its IUploadProvider and four message queues, counts and byte figures, enumerators over pending,
 * processed, error and working items, and a list of user intervention tasks. Its eight events all
 * share ProviderInstanceEventArrivedHandler, which passes only an EventArgs.
 */
using System;
using System.Collections;
using System.IO;
using System.Windows.Forms;

using Galvilix.EvriMex.MessageQueue;
using Galvilix.EvriMex.Utility;
using Galvilix.Utility;

namespace Galvilix.EvriMex.Providers 
{
	/// <summary>
	/// Subscribers get only the EventArgs base type, so richer data has to arrive as a subclass of
	/// it.
	/// </summary>
	public delegate void ProviderInstanceEventArrivedHandler(EventArgs msg);

	/// <summary>
	/// Several members, such as GetPendingBytes and GetFreeSpace, return ulong, which is not
	/// CLS-compliant, so the attribute marks the whole interface as not compliant.
	/// </summary>
	[CLSCompliant(false)]
	public interface IUploadProviderInstanceHUD 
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
		IUploadProvider		GetProvider();
		IMessageQueue		GetPreInputQueue();
		IMessageQueue		GetInputQueue();
		IMessageQueue		GetOutputQueue();
		IMessageQueue		GetErrorQueue();
		StatusCode			GetStatus();
		ShareSummary		GetShareStatus();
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
	
		/// <summary>
		/// Non-generic enumerators yield object, so callers cast each item.
		/// </summary>
		IEnumerator			EnumPending();
		IEnumerator			EnumProcessed();
		IEnumerator			EnumErrors();
		IEnumerator			EnumWorking();

		// User Intervention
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

		void				UpdateProfileImage(ShareUserNews userNews);
	}
}

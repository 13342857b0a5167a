using System;
using System.Collections;

using Galvilix.EvriMex.MessageQueue;
using Galvilix.EvriMex.Providers;
using Galvilix.EvriMex.Utility;

namespace Galvilix.EvriMex
{
	/// <summary>
	/// One plan as the UI sees it (ProxyMessageSinkController over remoting, or
	/// DummyMessageSinkController).
	/// </summary>
	[CLSCompliant(false)]
	public interface IMessageSinkController
	{
		event EngineControllerStatusChangedHandler OnStatusChanged;
		event MessageSinkControllerNotifyDestinationStatusHandler OnNotifyDestinationStatus;
		event ProcessingEventHandler OnProcessingBegin;
		event ProcessingProgressEventHandler OnProcessingProgress;
		event ProcessingEventHandler OnProcessingFinish;

		Guid		GetMessageSinkId();
		string		GetName();
		StatusCode	GetStatus();
		string		GetCurrentProgress();
		string		GetProviderType();
		IProvider	GetProvider();
		string		PathToSettings();

		void		Pause(int waitTime, bool bPauseNow);
		void		Resume();
		bool		IsPaused();
		bool		IsScheduled();
		int			GetPauseIndex();
		void		SetPauseIndex(int pauseIndex);
		string		GetPauseUntilTime();
		void		SetNeedsVerification(bool bVerify, bool bFullVerify);

		int			GetBackedUpCount();
		int			GetFileErrorCount();
		int			GetFileWarningCount();
		ulong		GetFreeSpace();
		ulong		GetUsedSpace();
		ulong		GetTotalSpace();
		QueueStats	GetPendingQueueStats();
		IList		GetLog();
	}
}

using System;
using System.Collections;
using System.Security.Permissions;

using Galvilix.EvriMex.MessageQueue;
using Galvilix.EvriMex.Providers;
using Galvilix.EvriMex.Utility;

namespace Galvilix.EvriMex
{
	/// <summary>
	/// A plan with nothing behind it, for DummyEngineController: idle, empty and never paused
	/// until told so.
	/// </summary>
	[PermissionSet(SecurityAction.LinkDemand, Name = "FullTrust"),
	PermissionSet(SecurityAction.InheritanceDemand, Name = "FullTrust"),
	CLSCompliant(false)]
	public class DummyMessageSinkController : MarshalByRefObject, IMessageSinkController, IDisposable
	{
		private Guid mId;
		private bool mIsPaused = false;
		private int mPauseIndex = 0;
		private StatusCode mStatus = StatusCode.Idle;
		private ArrayList mLog = new ArrayList();

		public DummyMessageSinkController() : this(Guid.NewGuid())
		{
		}

		public DummyMessageSinkController(Guid messageSinkId)
		{
			mId = messageSinkId;
		}

		public event EngineControllerStatusChangedHandler OnStatusChanged;
		public event MessageSinkControllerNotifyDestinationStatusHandler OnNotifyDestinationStatus;
		public event ProcessingEventHandler OnProcessingBegin;
		public event ProcessingProgressEventHandler OnProcessingProgress;
		public event ProcessingEventHandler OnProcessingFinish;

		public Guid GetMessageSinkId() { return mId; }
		public string GetName() { return "Dummy " + mId.ToString(); }
		public StatusCode GetStatus() { return mStatus; }
		public string GetCurrentProgress() { return string.Empty; }
		public string GetProviderType() { return "Backup"; }
		public IProvider GetProvider() { return null; }
		public string PathToSettings() { return string.Empty; }

		public void Pause(int waitTime, bool bPauseNow)
		{
			mIsPaused = true;
			ChangeStatus(StatusCode.Suspended);
		}

		public void Resume()
		{
			mIsPaused = false;
			ChangeStatus(StatusCode.Idle);
		}

		public bool IsPaused() { return mIsPaused; }
		public bool IsScheduled() { return false; }
		public int GetPauseIndex() { return mPauseIndex; }
		public void SetPauseIndex(int pauseIndex) { mPauseIndex = pauseIndex; }
		public string GetPauseUntilTime() { return string.Empty; }
		public void SetNeedsVerification(bool bVerify, bool bFullVerify) { }

		public int GetBackedUpCount() { return 0; }
		public int GetFileErrorCount() { return 0; }
		public int GetFileWarningCount() { return 0; }
		public ulong GetFreeSpace() { return 0; }
		public ulong GetUsedSpace() { return 0; }
		public ulong GetTotalSpace() { return 0; }
		public QueueStats GetPendingQueueStats() { return new QueueStats(); }
		public IList GetLog() { return mLog; }

		private void ChangeStatus(StatusCode status)
		{
			mStatus = status;
			if (OnStatusChanged != null)
			{
				OnStatusChanged(this, new EngineControllerStatusChangedEventArgs(mStatus));
			}
		}

		public override object InitializeLifetimeService()
		{
			return null;
		}

		public void Dispose()
		{
		}
	}
}

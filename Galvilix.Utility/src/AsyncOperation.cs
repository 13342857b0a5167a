using System;
using System.ComponentModel;
using System.Threading;
using System.Windows.Forms;

namespace Galvilix.Utility
{
	/// <summary>
	/// Work that runs on its own thread and can be cancelled. Subclasses do the work in DoWork,
	/// look at CancelRequested now and then and call AcknowledgeCancel when they stop for it.
	/// Completed, Cancelled and Failed are raised on the thread of the target given to the
	/// constructor (or on the worker thread without one).
	/// </summary>
	public abstract class AsyncOperation
	{
		private ISynchronizeInvoke mTarget;
		private bool mCancelRequested;
		private bool mCancelAcknowledged;
		private bool mIsDone;
		private bool mIsRunning;
		private Exception mException;
		private readonly object mLock = new object();

		public event EventHandler Completed;
		public event EventHandler Cancelled;
		public event ThreadExceptionEventHandler Failed;

		public AsyncOperation(ISynchronizeInvoke target)
		{
			mTarget = target;
		}

		protected ISynchronizeInvoke Target
		{
			get { return mTarget; }
		}

		public void Start()
		{
			lock (mLock)
			{
				mIsDone = false;
				mIsRunning = true;
				mCancelRequested = false;
				mCancelAcknowledged = false;
				mException = null;
			}
			Thread thread = new Thread(new ThreadStart(InternalStart));
			thread.IsBackground = true;
			thread.Start();
		}

		public void Cancel()
		{
			lock (mLock)
			{
				mCancelRequested = true;
			}
		}

		/// <summary>
		/// Waits for the work to end; true if it completed, false if it was cancelled or failed.
		/// </summary>
		public bool WaitUntilDone()
		{
			lock (mLock)
			{
				while (!mIsDone)
					Monitor.Wait(mLock);
				return !mCancelAcknowledged && mException == null;
			}
		}

		public bool IsDone
		{
			get { lock (mLock) { return mIsDone; } }
		}

		/// <summary>
		/// True from Start until the work has ended.
		/// </summary>
		public bool IsRunning
		{
			get { lock (mLock) { return mIsRunning; } }
		}

		public Exception Exception
		{
			get { return mException; }
		}

		protected bool CancelRequested
		{
			get { lock (mLock) { return mCancelRequested; } }
		}

		protected void AcknowledgeCancel()
		{
			lock (mLock)
			{
				mCancelAcknowledged = true;
			}
		}

		protected abstract void DoWork();

		private void InternalStart()
		{
			try
			{
				DoWork();
			}
			catch (Exception e)
			{
				mException = e;
			}
			lock (mLock)
			{
				mIsDone = true;
				mIsRunning = false;
				Monitor.PulseAll(mLock);
			}
			if (mException != null)
				FireAsync(Failed, this, new ThreadExceptionEventArgs(mException));
			else if (mCancelAcknowledged)
				FireAsync(Cancelled, this, EventArgs.Empty);
			else
				FireAsync(Completed, this, EventArgs.Empty);
		}

		/// <summary>
		/// Calls the delegate on the target's thread, without waiting for it. A window closed
		/// meanwhile (Mono takes a closed dialog's handle) is not called.
		/// </summary>
		protected void FireAsync(Delegate dlg, params object[] args)
		{
			if (dlg == null || (mTarget is Control && !((Control)mTarget).IsHandleCreated))
				return;
			if (mTarget != null)
				mTarget.BeginInvoke(dlg, args);
			else
				dlg.DynamicInvoke(args);
		}
	}
}

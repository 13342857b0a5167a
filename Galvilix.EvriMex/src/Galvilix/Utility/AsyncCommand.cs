using System;
using System.Runtime.CompilerServices;
using System.Threading;

namespace Galvilix.Utility
{
	/// <summary>
	/// A piece of work that runs on its own thread. A subclass does the work in DoCommand, looks
	/// at mCancelled between steps, sets mDone when it has finished and tells its listeners
	/// through ReportProgress.
	/// </summary>
	public abstract class AsyncCommand
	{
		protected bool mDone = false;
		protected bool mCancelled = false;

		private ThreadPriority mPriority = ThreadPriority.BelowNormal;
		private Thread mThread = null;
		private ProgressEventHandler mNotify;

		public event ProgressEventHandler Notify
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add { mNotify += value; }
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove { mNotify -= value; }
		}

		public bool Done
		{
			get { return mDone; }
		}

		public bool Cancelled
		{
			get { return mCancelled; }
		}

		public ThreadPriority Priority
		{
			get { return mPriority; }
			set { mPriority = value; }
		}

		/// <summary>
		/// Starts DoCommand on a new background thread and returns at once.
		/// </summary>
		public void Run()
		{
			mThread = new Thread(new ThreadStart(DoRun));
			mThread.IsBackground = true;
			mThread.Priority = mPriority;
			mThread.Name = GetType().Name;
			mThread.Start();
		}

		/// <summary>
		/// Asks the command to stop; DoCommand sees it at its next check of mCancelled.
		/// </summary>
		public void Cancel()
		{
			mCancelled = true;
		}

		/// <summary>
		/// Where a long command lets itself be held between items (BackupLogic). Nothing pauses a
		/// command, so it goes straight on.
		/// </summary>
		public void WaitOnPause()
		{
		}

		public void ReportProgress(string message, int progress, int type)
		{
			ReportProgress(new ProgressEventArgs(message, progress, type));
		}

		public void ReportProgress(ProgressEventArgs args)
		{
			ProgressEventHandler handler = mNotify;
			if (handler != null)
			{
				handler(this, args);
			}
		}

		protected abstract void DoCommand();

		private void DoRun()
		{
			try
			{
				DoCommand();
			}
			catch (Exception e)
			{
				DBG.ERROR("AsyncCommand::Run() - " + GetType().Name + " - " + e.ToString());
				mDone = true;
			}
		}
	}
}

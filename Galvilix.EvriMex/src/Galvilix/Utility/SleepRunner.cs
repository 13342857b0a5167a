/*
 * Runs a client delegate on a thread-pool timer thread after a delay, once or repeatedly. Run arms
 * the timer. Each firing records its own thread as the current runner, aborts and joins any
 * earlier run still in progress, then calls the delegate with the context given at construction.
 * After Dispose, Run throws ObjectDisposedException.
 */
using System;
using System.Threading;

using Galvilix.Utility;

namespace Galvilix.Utility
{
	/// <summary>
	/// Description of the SleepRunner Class
	/// 
	/// Extremely basic class used to run the provided delegate
	/// on a thread.  Calling run invokes the delegate, which can
	/// then perform whatever it needs to, such as polling, or 
	/// copying files.
	/// </summary>
	public class SleepRunner : IDisposable
	{
		protected Timer mTimer;
		protected Object mClientContext;
		private bool IsDisposed = false;

		protected Thread mCurrentRunner = null;

		public delegate void SleepRunnerCallback(object obj);
		public SleepRunner(SleepRunnerCallback ClientCallback, Object context)
		{
			mClientContext = context;
			// The timer starts disarmed, with an Infinite due time and period, and carries the
			// client delegate as its state, so nothing runs until Run is called.
			mTimer = new Timer(new TimerCallback(Callback), ClientCallback, Timeout.Infinite, Timeout.Infinite);
		}

		~SleepRunner()
		{
			Dispose(false);
		}

		public void Run(int delay)
		{
			if (IsDisposed)
				throw new ObjectDisposedException("Object Disposed");

			// An Infinite period makes the timer fire once, delay ms after this call.
			Run(delay, Timeout.Infinite);
		}

		public void Run (int delay, int period)
		{
			if (IsDisposed)
				throw new ObjectDisposedException("Object Disposed");

			DBG.VERBOSE("Starting in " + delay + " ms...");
			mTimer.Change(delay, period);
		}

		private void Callback(object obj)
		{
			SleepRunnerCallback callback = (SleepRunnerCallback) obj;
			DBG.VERBOSE("In SleepRunner::Callback");
			try
			{
				Thread previousRunner;
				// Swapping under the lock means only one firing receives a given earlier runner,
				// so each earlier thread is aborted by at most one newer firing.
				lock(this)
				{
					previousRunner = mCurrentRunner;
					mCurrentRunner = Thread.CurrentThread;
				}
				if (previousRunner != null) 
				{
					previousRunner.Abort();
					DBG.INFO("Waiting for join...");
					previousRunner.Join();
					DBG.INFO("Joined.");
				}
				callback(mClientContext);
			}
			catch (ThreadAbortException)
			{
				DBG.INFO("Thread " + Thread.CurrentThread.Name + " Aborted");
			}
			finally
			{
				lock(this)
				{
					// A newer firing may already have replaced this thread, so the slot is cleared
					// only if it still holds this one.
					if (mCurrentRunner == Thread.CurrentThread)
						mCurrentRunner = null;
				}
			}
		}
		#region IDisposable Members

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
		protected virtual void Dispose(bool disposing)
		{
			if(!IsDisposed)
			{
				if(disposing)
				{
					// Cleanup here...
					mTimer.Dispose();
				}
			}

			IsDisposed = true;
		}
		#endregion
	}
}

using System;
using System.Collections;
using System.IO;

namespace RestoreLauncher
{
	/// <summary>
	/// A named semaphore shared by the processes of this user: count places, each a lock on one
	/// byte of the file &lt;temp&gt;\&lt;name&gt;.sem. A place taken is given back by close or
	/// when the process ends.
	/// </summary>
	public class Semaphore
	{
		private FileStream mFile;
		private int mCount;
		private int mTaken = -1;
		// Keeps the files of taken places open while the program runs.
		private static readonly ArrayList sTaken = new ArrayList();

		public Semaphore(string name, int count)
		{
			mCount = count;
			mFile = new FileStream(Path.Combine(Path.GetTempPath(), name + ".sem"), FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.ReadWrite);
		}

		/// <summary>
		/// Takes a free place, waiting up to timeout milliseconds for one; throws IOException when
		/// none comes free.
		/// </summary>
		public void take(int timeout)
		{
			DateTime end = DateTime.Now.AddMilliseconds(timeout);
			while (true)
			{
				for (int place = 0; place < mCount; place++)
				{
					try
					{
						mFile.Lock(place, 1);
						mTaken = place;
						sTaken.Add(this);
						return;
					}
					catch (IOException)
					{
					}
				}
				if (DateTime.Now >= end)
					throw new IOException("No free place in the semaphore " + mFile.Name);
				System.Threading.Thread.Sleep(100);
			}
		}

		public void close()
		{
			if (mTaken >= 0)
				mFile.Unlock(mTaken, 1);
			mFile.Close();
			sTaken.Remove(this);
		}
	}
}

using System;
using System.IO;
using System.Text;
using System.Threading;
using System.Windows.Forms;

namespace Galvilix.Utility
{
	/// <summary>
	/// Follows a growing text file, like tail -f: MoreData gets each piece of text added to it,
	/// starting with what it already holds. A handler on a window runs on the window's thread and
	/// stops the following when the window is gone.
	/// </summary>
	public class Tail
	{
		public delegate void MoreDataHandler(object tailObject, string newData);

		public event MoreDataHandler MoreData;

		private string mPath;
		private Thread mThread;
		private volatile bool mStop;
		private int mPollMilliseconds = 500;

		public Tail(string path)
		{
			mPath = path;
		}

		public void Start()
		{
			mStop = false;
			mThread = new Thread(new ThreadStart(Run));
			mThread.IsBackground = true;
			mThread.Start();
		}

		public void Stop()
		{
			mStop = true;
		}

		private void Run()
		{
			long position = 0;
			while (!mStop)
			{
				try
				{
					using (FileStream stream = new FileStream(mPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
					{
						// A file that got shorter was started again.
						if (stream.Length < position)
							position = 0;
						if (stream.Length > position)
						{
							stream.Seek(position, SeekOrigin.Begin);
							string text = new StreamReader(stream, Encoding.UTF8).ReadToEnd();
							position = stream.Length;
							Raise(text);
						}
					}
				}
				catch (IOException e)
				{
					DBG.VERBOSE("Tail::Run() - " + e.Message);
				}
				Thread.Sleep(mPollMilliseconds);
			}
		}

		private void Raise(string text)
		{
			MoreDataHandler handler = MoreData;
			if (handler == null || text.Length == 0)
				return;
			foreach (MoreDataHandler one in handler.GetInvocationList())
			{
				Control window = one.Target as Control;
				if (window == null)
				{
					one(this, text);
				}
				else if (window.IsDisposed || !window.IsHandleCreated)
				{
					// The window that showed the log is gone: nobody follows the file any more.
					mStop = true;
				}
				else
				{
					window.BeginInvoke(one, new object[] { this, text });
				}
			}
		}
	}
}

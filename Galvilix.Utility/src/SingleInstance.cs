using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;

namespace Galvilix.Utility
{
	/// <summary>
	/// One running copy of a program for each name: the first copy holds a lock on the file
	/// &lt;temp&gt;\&lt;name&gt;.lock until it is disposed or ends.
	/// </summary>
	public class SingleInstance : IDisposable
	{
		private FileStream mLockFile;
		private bool mIsSingleInstance;

		public SingleInstance(string name)
		{
			mLockFile = new FileStream(Path.Combine(Path.GetTempPath(), name + ".lock"), FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.ReadWrite);
			try
			{
				mLockFile.Lock(0, 1);
				mIsSingleInstance = true;
			}
			catch (IOException)
			{
				mIsSingleInstance = false;
			}
		}

		public bool IsSingleInstance
		{
			get { return mIsSingleInstance; }
		}

		/// <summary>
		/// Brings the main window of the other copy to the front. Mono gives no process a main
		/// window handle, so there the other copy stays as it is.
		/// </summary>
		public void RaiseOtherProcess()
		{
			Process current = Process.GetCurrentProcess();
			foreach (Process other in Process.GetProcessesByName(current.ProcessName))
			{
				if (other.Id != current.Id && other.MainWindowHandle != IntPtr.Zero)
					SetForegroundWindow(other.MainWindowHandle);
			}
		}

		public void Dispose()
		{
			if (mLockFile != null)
			{
				mLockFile.Close();
				mLockFile = null;
			}
		}

		[DllImport("user32")]
		private static extern bool SetForegroundWindow(IntPtr hWnd);
	}
}

using System;
using System.Windows.Forms;

namespace Obveto.Util
{
	/// <summary>
	/// Lets a native window handle own a Windows Forms dialog.
	/// </summary>
	public class WindowWrapper : IWin32Window
	{
		private IntPtr hwnd;

		public WindowWrapper(IntPtr handle)
		{
			hwnd = handle;
		}

		public IntPtr Handle
		{
			get { return hwnd; }
		}
	}
}

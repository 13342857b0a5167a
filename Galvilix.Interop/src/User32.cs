using System;
using System.Runtime.InteropServices;

namespace Galvilix.Interop
{
	/// <summary>
	/// Window functions of Windows (user32).
	/// </summary>
	public class User32
	{
		[DllImport("user32", CharSet = CharSet.Auto)]
		public static extern int FindWindow(string className, string windowName);

		[DllImport("user32", CharSet = CharSet.Auto)]
		public static extern uint RegisterWindowMessage(string message);

		[DllImport("user32", CharSet = CharSet.Auto)]
		public static extern int SendMessage(int hWnd, uint msg, int wParam, int lParam);
	}
}

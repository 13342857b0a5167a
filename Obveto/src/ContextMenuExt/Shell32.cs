using System;
using System.Runtime.InteropServices;
using System.Text;

namespace Obveto.ContextMenuExt
{
	public class Shell32
	{
		// With iFile = 0xFFFFFFFF the count of dropped files is returned instead of a path.
		[DllImport("shell32.dll")]
		public static extern uint DragQueryFile(IntPtr hDrop, uint iFile, StringBuilder lpszFile, int cch);

		[DllImport("shell32.dll")]
		public static extern bool SHGetPathFromIDList(IntPtr pidl, StringBuilder pszPath);
	}
}

using System;
using System.Runtime.InteropServices;

namespace Obveto.ContextMenuExt
{
	[StructLayout(LayoutKind.Sequential)]
	public struct MENUINFO
	{
		public uint cbSize;
		public uint fMask;
		public uint dwStyle;
		public uint cyMax;
		public IntPtr hbrBack;
		public uint dwContextHelpID;
		public IntPtr dwMenuData;
	}
}

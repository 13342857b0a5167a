/*
 * Declares Win32 interop for menus and windows: a MENUITEMINFO laid out field for field in native
 * order, and static imports that create popup menus, set menu info, insert items by position or
 * identifier, and find top-level windows by class or title.
 */
using System;
using System.Runtime.InteropServices;

namespace Obveto.ContextMenuExt
{
	[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
	public struct MENUITEMINFO
	{
		public uint cbSize;
		public uint fMask;
		public uint fType;
		public uint fState;
		public uint wID;
		public IntPtr hSubMenu;
		public IntPtr hbmpChecked;
		public IntPtr hbmpUnchecked;
		public IntPtr dwItemData;
		public string dwTypeData;
		public uint cch;
		public IntPtr hbmpItem;

		/// <summary>
		/// Marshalled native size of the struct; Win32 requires cbSize to hold this value before
		/// the struct is passed to InsertMenuItem.
		/// </summary>
		internal static uint sizeOf
		{
			get { return (uint)Marshal.SizeOf(typeof(MENUITEMINFO)); }
		}
	}

	public class User32
	{
		[DllImport("User32.Dll")]
		public static extern IntPtr CreatePopupMenu();

		[DllImport("User32.dll")]
		public static extern bool SetMenuInfo([System.Runtime.InteropServices.In] IntPtr hmenu, [System.Runtime.InteropServices.In] ref MENUINFO lpcmi);

		// Insert items into existing menus with this function 
		[DllImport("user32.dll", CharSet = CharSet.Auto)]
		public static extern bool InsertMenuItem(IntPtr hMenu, uint uItem, uint fByPosition, [System.Runtime.InteropServices.In] ref MENUITEMINFO lpmii);

		[DllImport("User32.dll")]
		public static extern int InsertMenu(IntPtr hmenu, int position, uint flags, uint uIDNewItem, IntPtr lpNewItem);

		[DllImport("user32.dll")]
		public static extern IntPtr FindWindow(string lpClassName, string lpWindowName);
	}

}

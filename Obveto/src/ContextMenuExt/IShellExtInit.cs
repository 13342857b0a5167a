using System;
using System.Runtime.InteropServices;

namespace Obveto.ContextMenuExt
{
	/// <summary>
	/// The shell's IShellExtInit (standard IID): Explorer hands the extension the folder and the
	/// selected items before it asks for the menu.
	/// </summary>
	[Guid("000214E8-0000-0000-C000-000000000046"),
	InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	[ComImport]
	public interface IShellExtInit
	{
		[PreserveSig]
		uint Initialize(IntPtr pidlFolder, IntPtr pdtobj, uint hKeyProgID);
	}
}

using System;
using System.Runtime.InteropServices;

namespace Obveto.ContextMenuExt
{
	/// <summary>
	/// This GUID is the standard IID of the shell's IContextMenu, so it must not change.
	/// </summary>
	[Guid("000214E4-0000-0000-C000-000000000046"),
	InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	[ComImport]
	public interface IContextMenu
	{
		/*
		STDMETHOD(QueryContextMenu) (HMENU hmenu, 
			UINT indexMenu,
			UINT idCmdFirst,
			UINT idCmdLast,
			UINT uFlags) PURE;
			STDMETHOD(InvokeCommand) (LPCMINVOKECOMMANDINFO pici) PURE;
			STDMETHOD(GetCommandString) (UINT_PTR idCmd,
			UINT uFlags,
			UINT FAR* reserved,
			LPSTR pszName,
			UINT cchMax) PURE;
*/

		[PreserveSig]
		int QueryContextMenu(
			IntPtr hMenu,
			uint iMenu,
			int idCmdFirst,
			int idCmdLast,
			uint uFlags);

		/// <summary>
		/// Declared void with PreserveSig, so any HRESULT the native side expects is not returned
		/// from this method.
		/// </summary>
		[PreserveSig]
		void InvokeCommand(IntPtr pici);

		/// <summary>
		/// commandString is filled by the callee and cchMax gives its capacity in characters.
		/// </summary>
		[PreserveSig]
		void GetCommandString(int idCmd, uint uFlags, int pwReserved, System.Text.StringBuilder commandString, int cchMax);

	}
}

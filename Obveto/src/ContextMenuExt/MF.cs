/*
 * Bit flags for the Win32 menu functions. Values are combined with | to say how an item is
 * inserted or changed, drawn, enabled and checked.
 */
using System;

namespace Obveto.ContextMenuExt
{
	[Flags]
		public enum MF:uint
	{
		/// <summary>
		/// Zero-valued members name the default of their group, so OR-ing them adds nothing and
		/// HasFlag on them is always true.
		/// </summary>
		INSERT			= 0x00000000U,
		CHANGE			= 0x00000080U,
		APPEND			= 0x00000100U,
		DELETE			= 0x00000200U,
		REMOVE			= 0x00001000U,

		BYCOMMAND		= 0x00000000U,
		BYPOSITION		= 0x00000400U,

		SEPARATOR		= 0x00000800U,

		ENABLED			= 0x00000000U,
		GRAYED			= 0x00000001U,
		DISABLED		= 0x00000002U,

		UNCHECKED		= 0x00000000U,
		CHECKED			= 0x00000008U,
		USECHECKBITMAPS	= 0x00000200U,

		STRING			= 0x00000000U,
		BITMAP			= 0x00000004U,
		OWNERDRAW		= 0x00000100U,

		POPUP			= 0x00000010U,
		MENUBARBREAK	= 0x00000020U,
		MENUBREAK		= 0x00000040U,

		UNHILITE		= 0x00000000U,
		HILITE			= 0x00000080U,

		DEFAULT			= 0x00001000U,
		SYSMENU			= 0x00002000U,
		HELP			= 0x00004000U,
		RIGHTJUSTIFY	= 0x00004000U,

		MOUSESELECT		= 0x00008000U

	}
}

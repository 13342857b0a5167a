using System.Runtime.InteropServices;

namespace Obveto.ContextMenuExt
{
	/*
	typedef struct _CMINVOKECOMMANDINFO {
    DWORD cbSize;        // sizeof(CMINVOKECOMMANDINFO)
    DWORD fMask;         // any combination of CMIC_MASK_*
    HWND hwnd;           // might be NULL (indicating no owner window)
    LPCSTR lpVerb;       // either a string or MAKEINTRESOURCE(idOffset)
    LPCSTR lpParameters; // might be NULL (indicating no parameter)
    LPCSTR lpDirectory;  // might be NULL (indicating no specific directory)
    int nShow;           // one of SW_ values for ShowWindow() API
    DWORD dwHotKey;
    HANDLE hIcon;
} CMINVOKECOMMANDINFO, *LPCMINVOKECOMMANDINFO;
	 */
	[StructLayout( LayoutKind.Sequential, CharSet = CharSet.Auto )]
	public struct CMINVOKECOMMANDINFO
	{
		public uint cbSize;
		public uint fMask;
		public System.IntPtr hwnd;
		/// <summary>
		/// lpVerb is declared as a uint here, so only the integer form (a command offset) can be
		/// read, not a string pointer.
		/// </summary>
		public uint verb;
		/// <summary>
		/// The ANSI fields are marshalled as LPStr regardless of the CharSet on the struct,
		/// matching the LPCSTR members of the native layout.
		/// </summary>
		[MarshalAs(UnmanagedType.LPStr)]
		public string lpParameters;
		[MarshalAs(UnmanagedType.LPStr)]
		public string lpDirectory;
		public int nShow;
		public uint dwHotKey;
		public System.IntPtr hIcon;
	} // struct CMINVOKECOMMANDINFO

	/*	typedef struct _CMINVOKECOMMANDINFOEX {
    DWORD cbSize;        // sizeof(CMINVOKECOMMANDINFO)
    DWORD fMask;         // any combination of CMIC_MASK_*
    HWND hwnd;           // might be NULL (indicating no owner window)
    LPCSTR lpVerb;       // either a string or MAKEINTRESOURCE(idOffset)
    LPCSTR lpParameters; // might be NULL (indicating no parameter)
    LPCSTR lpDirectory;  // might be NULL (indicating no specific directory)
    int nShow;           // one of SW_ values for ShowWindow() API
    DWORD dwHotKey;
    HANDLE hIcon;
    LPCSTR lpTitle;        // For CreateProcess-StartupInfo.lpTitle
    LPCWSTR lpVerbW;       // Unicode verb (for those who can use it)
    LPCWSTR lpParametersW; // Unicode parameters (for those who can use it)
    LPCWSTR lpDirectoryW;  // Unicode directory (for those who can use it)
    LPCWSTR lpTitleW;        // Unicode title (for those who can use it)
    POINT ptInvoke;  
} CMINVOKECOMMANDINFOEX, *LPCMINVOKECOMMANDINFOEX; */
	[ StructLayout( LayoutKind.Sequential, CharSet = CharSet.Auto) ]
	public struct CMINVOKECOMMANDINFOEX
	{
		/// <summary>
		/// cbSize must be set to the marshalled size of this struct so the shell can tell it apart
		/// from the shorter CMINVOKECOMMANDINFO.
		/// </summary>
		public uint cbSize;
		public uint fMask;
		public System.IntPtr hwnd;
		/// <summary>
		/// verb is an int here but a uint in CMINVOKECOMMANDINFO; both hold the command offset in
		/// place of the lpVerb pointer.
		/// </summary>
		public int verb;
		[MarshalAs(UnmanagedType.LPStr)]
		public string lpParameters;
		[MarshalAs(UnmanagedType.LPStr)]
		public string lpDirectory;
		public int nShow;
		public uint dwHotKey;
		public System.IntPtr hIcon;
		/// <summary>
		/// Field order must match the native struct exactly, since LayoutKind.Sequential maps each
		/// field by position.
		/// </summary>
		[MarshalAs( UnmanagedType.LPStr )]
		public string lpTitle;
		[MarshalAs( UnmanagedType.LPWStr )]
		public string lpVerbW;
		[MarshalAs( UnmanagedType.LPWStr )]
		public string lpParametersW;
		[MarshalAs( UnmanagedType.LPWStr )]
		public string lpDirectoryW;
		[MarshalAs( UnmanagedType.LPWStr )]
		public string lpTitleW;
		/// <summary>
		/// These two ints stand for the POINT ptInvoke member, x then y.
		/// </summary>
		public int pointX;
		public int pointYy;
	}
}

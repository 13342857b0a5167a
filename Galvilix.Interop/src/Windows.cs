using System;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;

namespace Galvilix.Interop
{
    #region Win32 LASTINPUTINFO Structure
    [CLSCompliant(false)]
    public struct Win32LastInputInfo
    {
        public uint cbSize;
        /// <summary>
        /// Tick count in milliseconds at the last input; compare it with Environment.TickCount by
        /// subtraction so the wrap still gives the right elapsed time.
        /// </summary>
        public Int32 dwTime;

        /// <summary>
        /// The cbSize field must be set to this value before the structure is passed to
        /// GetLastInputInfo.
        /// </summary>
        public static readonly int SizeOf = Marshal.SizeOf(typeof(Win32LastInputInfo));

    }//struct Win32LastInputInfo
    #endregion Win32 LASTINPUTINFO Structure

    #region Windows Device Event Args/Handler

    [CLSCompliant(false)]
    public delegate void DeviceEventHandler(object o, DeviceEventArgs a);

    #endregion Windows Device Event Args/Handler

    #region Windows Autoplay COM API Interfaces
    /// <description>
    /// Declares the IQueryCancelAutoPlay interface to enable notification and 
    /// cancellation of Windows AutoPlay actions.
    /// </description>
    // Declare a COM interface for AutoPlay.
    // This interface is identified by the GUID "DDEFE873-6997-4e68-BE26-39B633ADBE12"

    [CLSCompliant(false)]
    [ComVisible(true)]
    [Guid("DDEFE873-6997-4e68-BE26-39B633ADBE12")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IQueryCancelAutoPlay
    {
        /// <summary>
        /// Returns the HRESULT as is rather than throwing: 0 allows AutoPlay, 1 (S_FALSE) cancels
        /// it.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig)]
        int AllowAutoPlay(
          [In, MarshalAs(UnmanagedType.LPWStr)] string pszPath,
          [In] uint dwContentType,
          [In, MarshalAs(UnmanagedType.LPWStr)] string pszLabel,
          [In] uint dwSerialNumber);
    }
    #endregion

    internal delegate int Win32HookProcHandler(
        int nCode, IntPtr wParam, IntPtr lParam);
}

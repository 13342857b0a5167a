using System.Runtime.InteropServices;


namespace CyviZo
{
    public interface IRemoteServer
    {
        void ReleaseShadowFileHandle(string filePath);
        System.IO.FileStream GetShadowFileHandle(string filePath);
        void StartWDDriveInfo(int argsLen, string args, string wdDriveInfoPath);
    }    
}

namespace CyviZo.Utils
{
    [StructLayout(LayoutKind.Sequential)]
    public struct Win32LastInputInfo
    {
        public uint cbSize;
        public int dwTime;

        public static readonly int SizeOf = Marshal.SizeOf(typeof(Win32LastInputInfo));
    }

   /// <summary>
	/// Output of attempting to detect a login to a network resource, as done by Windows networking
	/// </summary>
	public enum LoginStatus {
		LoginOk		 	  = 0,
		LoginFailed		  = 1
    }
}

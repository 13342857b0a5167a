using System.Runtime.InteropServices;


namespace CyviZo
{
    public interface IRemoteServer
    {
        void ReleaseShadowFileHandle(string filePath);
        System.IO.FileStream GetShadowFileHandle(string filePath);
        void StartWDDriveInfo(int argsLen, string args, string wdDriveInfoPath);
        bool StartDiskImage(string command, string args, int partitions);
        bool WaitForExit(int milliseconds);
        int GetDiskImageStatus();
        bool IsDiskImageBusy();
        void CancelDiskImage();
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

    public enum SCOPE
    {
        ANY = 0
    }

    public enum DISPLAY_TYPE
    {
        ANY = 0
    }

    /// <summary>
    /// The network resource WNetAddConnection2 connects to
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct NETRESOURCE
    {
        public SCOPE dwScope;
        public int dwType;
        public DISPLAY_TYPE dwDisplayType;
        public int dwUsage;
        public string lpLocalName;
        public string lpRemoteName;
        public string lpComment;
        public string lpProvider;
    }
}

using System.Runtime.InteropServices;

namespace CyviZo.Utils
{
	/// <summary>
	/// Check if the login credentials are valid
	/// </summary>
	internal class LoggingOn
	{
        [DllImport("mpr.dll", EntryPoint="WNetAddConnection2W", SetLastError=false, CharSet=CharSet.Unicode)]
        static extern int WNetAddConnection2(ref NETRESOURCE lpNetResource, string lpPassword, string lpUsername, int dwFlags);

        private const int RESOURCETYPE_ANY = 0;
        private const int CONNECT_UPDATE_PROFILE = 0x00000001;

		public static LoginStatus PleaseLogin(string username, string password, string resource)
		{
            NETRESOURCE myNetResource = new NETRESOURCE();
            myNetResource.dwScope		= SCOPE.ANY;
            myNetResource.dwType		= RESOURCETYPE_ANY;
            myNetResource.dwDisplayType = DISPLAY_TYPE.ANY;
            myNetResource.dwUsage		= 0;
            myNetResource.lpLocalName	= null;
            myNetResource.lpRemoteName  = resource + "\0";
            myNetResource.lpComment		= null;
            myNetResource.lpProvider	= null;
            
            int bInfo = WNetAddConnection2(ref myNetResource,  password, username, CONNECT_UPDATE_PROFILE);
            
            if(bInfo == 0)
				return LoginStatus.LoginOk;
			return LoginStatus.LoginFailed;

        }
	}
}

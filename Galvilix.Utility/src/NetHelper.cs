/*
 * Wraps Windows networking and shell path calls. They tell whether a path is on the network, turn
 * a mapped drive letter into the UNC share behind it, and open a connection to that share.
 * ConvertMappedDriveToUNCPath and ForceConnection share one route: the path must be a network path
 * and, unless it is already UNC, carry a drive letter in range. GetUNCFromMappedDrive then
 * resolves that letter's two-character prefix through WNetGetConnection. Failures are logged
 * through DBG and come back as null or false rather than as exceptions.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using System.ComponentModel;
using System.Security.Permissions;

namespace Galvilix.Utility
{
	[PermissionSet(SecurityAction.InheritanceDemand, Name="FullTrust")]
	[PermissionSet(SecurityAction.LinkDemand, Name="FullTrust")]
	public class NetHelper
	{
		/// <summary>
		/// Field order and types follow the native network-resource record that is passed by
		/// reference to WNetAddConnection2, so the fields must not be reordered. ForceConnection
		/// fills only RemoteName and leaves the rest zero or null.
		/// </summary>
		struct NETRESOURCE
		{
			public int dwScope;
			public int dwType;
			public int dwDisplayType;
			public int dwUsage;
			public string LocalName;
			public string RemoteName;
			public string Comment;
			public string Provider;
		}

		private const int RESOURCETYPE_ANY = 0;
		private const int CONNECT_INTERACTIVE = 0x00000008;
		private const int CONNECT_PROMPT = 0x00000010;
		[DllImport("mpr.dll")]
		public static extern int WNetGetConnection(string strLocalName,StringBuilder strbldRemoteName, ref int intRemoteNameLength);

		[DllImport("mpr.dll")]
		static extern int WNetAddConnection2(
			ref NETRESOURCE lpNetResource,
			string lpPassword, string lpUserName, int dwFlags);

		[DllImport("mpr.dll")]
		static extern int  WNetAddConnection3(IntPtr hWndOwner, ref NETRESOURCE lpNetResource,
			string lpPassword, string lpUserName, int dwFlags);

		[DllImport("shlwapi.dll", CharSet=CharSet.Unicode, SetLastError = true)]
    static extern int NetFileEnum(string servername, string basepath, string username, int level, ref IntPtr bufptr, int prefmaxlen, out int entriesread, out int totalentries, IntPtr resume_handle);

		[DllImport("shlwapi.dll")]
		static extern bool PathIsNetworkPath(string Path);

		[DllImport("shlwapi.dll")]
		static extern bool PathIsUNC(string Path);

		[DllImport("shlwapi.dll")]
		static extern bool PathIsUNCServer(string Path);

		[DllImport("shlwapi.dll")]
		static extern bool PathIsUNCServerShare(string Path);

		[DllImport("shlwapi.dll")]
		static extern bool PathStripPath(string Path);

		[DllImport("shlwapi.dll")]
		static extern bool PathStripToRoot(string Path);

		[DllImport("shlwapi.dll")]
		static extern int PathGetDriveNumber(string Path);


		private NetHelper()
		{}

		public static bool IsNetworkPath(string path)
		{
			return PathIsNetworkPath(path);
		}

		public static bool IsUNC (string path)
		{
			return PathIsUNC(path);
		}
	
		public static int GetDriveNumber(string path)
		{
			return PathGetDriveNumber(path);
		}

		/// <summary>
		/// Expects a drive in "X:" form. The buffer holds 100 characters and size is passed by
		/// reference, so the native call can report a larger needed length. Any nonzero code is
		/// logged with its system message and gives null.
		/// </summary>
		public static string GetUNCFromMappedDrive(string mappedDrive)
		{
			StringBuilder connectionName = new StringBuilder();

			int size = 100;
			connectionName.Capacity = size;
			int errCode = WNetGetConnection(mappedDrive, connectionName, ref size);
			if (errCode == 0)
			{
				return connectionName.ToString();
			}

			DBG.ERROR(string.Format("ERROR - ErrorCode: {0} Msg: {1}", errCode, GetErrorString(errCode)));
			return null;
		}

		public static string ConvertMappedDriveToUNCPath(string mappedPath)
		{
			string convertedPath = null;
			try
			{
				if (PathIsNetworkPath(mappedPath))
				{
					if (!PathIsUNC(mappedPath))
					{			
						// PathGetDriveNumber yields 0 to 25 for A to Z and -1 when there is no
						// drive letter. The test admits only 1 to 25, so "Z:\docs" gives 25 and
						// passes, while "A:\" gives 0 and falls to the else branch.
						int driveId = PathGetDriveNumber(mappedPath);
						if ((driveId > 0) && (driveId < 26))
						{
							string mDrive = mappedPath.Substring(0,2);
							string unc = GetUNCFromMappedDrive(mDrive);
							if (unc != null)
							{
								DBG.VERBOSE(string.Format("Convert to UNC path - {0} to {1}", mDrive, unc));
								// Swaps the drive prefix for the share, so "Z:\docs" with share
								// "\\srv\data" becomes "\\srv\data\docs". If no share is found the
								// result stays null.
								convertedPath = mappedPath.Replace(mDrive, unc);
							}
						}
						else
						{
							DBG.VERBOSE("Not a mapped drive: " + mappedPath);
        				}	
					}
					else
					{
						DBG.VERBOSE("Expecting mapped drive, not UNC path: " + mappedPath);
					}
				}
				else
				{
					DBG.VERBOSE("Not network path: " + mappedPath);
				}
				
			}
			catch (Exception e)
			{
				DBG.ERROR("ConvertMappedPathToUNCPath: " + e.ToString());
				convertedPath = null;
			}
			return convertedPath;
		}

		public static string GetErrorString(int errorCode)
		{
			string error;
			Win32Exception err = new Win32Exception(errorCode);
			error=err.Message;
			return error;
		}

		/// <summary>
		/// Returns true only when WNetAddConnection2 reports success. Every other outcome gives
		/// false, including an exception, which is swallowed.
		/// </summary>
		public static bool ForceConnection(string path)
		{
			bool result = false;
			string connectPath = null;

			try
			{
				if (PathIsNetworkPath(path))
				{
					if (PathIsUNC(path))
					{		
						connectPath = path;
					}
					else 
					{
						DBG.VERBOSE("Mapped drive: " + path);
						int driveId = PathGetDriveNumber(path);
						if ((driveId > 0) && (driveId < 26))
						{
							string mDrive = path.Substring(0,2);
							string unc = GetUNCFromMappedDrive(mDrive);
							if (unc != null)
							{
								DBG.VERBOSE(string.Format("Convert to UNC path - {0} to {1}", mDrive, unc));
								connectPath = path.Replace(mDrive, unc);

								// Padding the share with a backslash lets a path that names only
								// the drive root be recognised. "Z:\" becomes "\\srv\data\", which
								// equals the padded share and triggers the warning, but the
								// connection is still attempted.
								if (!unc.EndsWith("\\"))
								{
									unc += "\\";
								}
								if (string.Compare(connectPath, unc, true) == 0)
								{
									DBG.VERBOSE(string.Format("WARNING: Missing directory path: {0}\\<directory>", path));
								}
							}
							else
							{
								DBG.VERBOSE(string.Format("Unable Convert to UNC path - {0}", mDrive));
							}
						}
					}

					if (connectPath != null)
					{
						NETRESOURCE myNetResource;
						myNetResource.dwScope = 0;
						myNetResource.dwType = RESOURCETYPE_ANY;
						myNetResource.dwDisplayType = 0;
						myNetResource.dwUsage = 0;
						myNetResource.LocalName = null;
						myNetResource.RemoteName = connectPath;
						myNetResource.Comment = null;
						myNetResource.Provider = null;

						// No local name, password or user name is passed, so the share is
						// connected without a drive letter, under the caller's current
						// credentials.
						int errCode = WNetAddConnection2(ref myNetResource, null, null, 0);
						if (errCode == 0)
						{
							DBG.INFO("Success making a connection to: " + connectPath);
							result = true;
						}
						else
						{
							DBG.VERBOSE(string.Format("Failed to make a connection to {0} - ErrorCode: {1} Msg: {2}", connectPath, errCode, GetErrorString(errCode)));
						}
					}
				}
			}
			catch (Exception)
			{
			}
			return result;
		}
	}
}

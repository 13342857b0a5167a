using System;
using System.Collections;
using System.IO;
using System.Runtime.InteropServices;

namespace Galvilix.Utility
{
	/// <summary>
	/// A shared folder of a computer on the network.
	/// </summary>
	public class Share
	{
		private string mServer;
		private string mNetName;

		public Share(string server, string netName)
		{
			mServer = server;
			mNetName = netName;
		}

		public string Server
		{
			get { return mServer; }
		}

		public string NetName
		{
			get { return mNetName; }
		}

		/// <summary>
		/// The share's UNC path, \\server\name.
		/// </summary>
		public override string ToString()
		{
			string separator = Path.DirectorySeparatorChar.ToString();
			return separator + separator + mServer + separator + mNetName;
		}
	}

	/// <summary>
	/// The disk shares of a computer, as NetShareEnum lists them. ErrorCode is its result:
	/// 0, or a Windows error such as 5 (access denied) or 53 (network path not found).
	/// </summary>
	public class ShareCollection : ReadOnlyCollectionBase
	{
		private const int STYPE_DISKTREE = 0;
		private const int MAX_PREFERRED_LENGTH = -1;

		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
		private struct SHARE_INFO_1
		{
			public string shi1_netname;
			public int shi1_type;
			public string shi1_remark;
		}

		[DllImport("netapi32", CharSet = CharSet.Unicode)]
		private static extern int NetShareEnum(string serverName, int level, out IntPtr bufPtr, int prefMaxLen, out int entriesRead, out int totalEntries, ref int resumeHandle);

		[DllImport("netapi32")]
		private static extern int NetApiBufferFree(IntPtr buffer);

		private int mErrorCode;

		public int ErrorCode
		{
			get { return mErrorCode; }
		}

		public static ShareCollection GetShares(string server)
		{
			ShareCollection shares = new ShareCollection();
			IntPtr buffer;
			int read, total, resume = 0;
			shares.mErrorCode = NetShareEnum(server, 1, out buffer, MAX_PREFERRED_LENGTH, out read, out total, ref resume);
			if (shares.mErrorCode == 0)
			{
				int size = Marshal.SizeOf(typeof(SHARE_INFO_1));
				for (int i = 0; i < read; i++)
				{
					SHARE_INFO_1 info = (SHARE_INFO_1)Marshal.PtrToStructure(new IntPtr(buffer.ToInt64() + i * size), typeof(SHARE_INFO_1));
					if ((info.shi1_type & 0xFF) == STYPE_DISKTREE)
						shares.InnerList.Add(new Share(server, info.shi1_netname));
				}
				NetApiBufferFree(buffer);
			}
			return shares;
		}

		/// <summary>
		/// True if the share's folder can be read. server is \\name.
		/// </summary>
		public static bool IsAccessible(string server, string share)
		{
			try
			{
				return Directory.Exists(Path.Combine(server, share));
			}
			catch
			{
				return false;
			}
		}

		public Share this[int index]
		{
			get { return (Share)InnerList[index]; }
		}

		public override string ToString()
		{
			return "ShareCollection: " + Count + " shares, error " + mErrorCode;
		}
	}
}

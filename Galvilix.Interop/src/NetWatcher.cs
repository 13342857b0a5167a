using System;
using System.Net.NetworkInformation;

namespace Galvilix.Interop
{
	/// <summary>
	/// Whether the computer is on a network it can reach the Internet through.
	/// </summary>
	public class NetWatcher
	{
		public static bool IsInternetConnected()
		{
			return NetworkInterface.GetIsNetworkAvailable();
		}
	}
}

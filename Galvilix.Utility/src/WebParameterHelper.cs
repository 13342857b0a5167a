/*
 * Static helpers producing values for web requests: the machine's MAC address and a short label
 * for the Windows version. Both catch their failures and always return a string, at worst an empty
 * MAC or Unknown.
 */
using System;
using System.Management;
using System.Net.NetworkInformation;

namespace Galvilix.Utility
{
	public class WebParameterHelper
	{
		public WebParameterHelper()
		{
		}


		public static string GetMacAddress()
		{
			string macAddressStr = string.Empty;

			try 
			{
				// WMI is tried first; when several adapters are IP-enabled, the last one listed
				// wins.
				ManagementClass mc = new ManagementClass("Win32_NetworkAdapterConfiguration");
				ManagementObjectCollection moc = mc.GetInstances();
				foreach (ManagementObject mo in moc)
				{
					if ((bool)mo["IPEnabled"])
					{
						macAddressStr = mo["MacAddress"].ToString();
					}
					mo.Dispose();
				}
			}
			catch (Exception e)
			{
				DBG.ERROR("WebParameterHelper::GetMacAddress - Error getting mac address, trying alternative" + e.ToString() );
				//Try another method 
				try
				{
					// Fallback used only after the WMI path throws. Each adapter's bytes are
					// written as two-digit uppercase hex with colons between bytes, so bytes 0x0A
					// and 0x1B give 0A:1B.
					NetworkInterface[] adaptors = NetworkInterface.GetAllNetworkInterfaces();
					foreach (NetworkInterface adaptor in adaptors)
					{
						PhysicalAddress ad = adaptor.GetPhysicalAddress();
						byte[] macBytes = ad.GetAddressBytes();
						for(int i=0; i<macBytes.Length; ++i)
						{
							macAddressStr = string.Concat(macAddressStr, macBytes[i].ToString("X2"));
							if (i != macBytes.Length-1)
							{
								macAddressStr = string.Concat(macAddressStr,":");
							}
						}
					}
					DBG.INFO("WebParameterHelper::GetMacAddress - Got mac address: " + macAddressStr );
				}
				catch(Exception ex)
				{
					DBG.ERROR("WebParameterHelper::GetMacAddress - Error getting mac address " + ex.ToString() );
				}
			}
			return macAddressStr;
		}
		public static string GetOS()
		{

			string strOS = string.Empty;
			OSVersion.OSType ost = OSVersion.OSType.Unknown;

			// An exception from GetOSVersion leaves the type as Unknown.
			try
			{
				ost = OSVersion.GetOSVersion();
			}
			catch
			{
			}

			// Any type not listed, including Unknown, maps to the label Unknown.
			switch (ost)
			{
				case OSVersion.OSType.WindowsXP:
					strOS = "WinXP";
					break;
				case OSVersion.OSType.WindowsVista:
					strOS = "WinVista";
					break;
				case OSVersion.OSType.WindowsMe:
					strOS = "WinME";
					break;
				case OSVersion.OSType.Windows98:
					strOS = "Win98";
					break;
				case OSVersion.OSType.Windows95:
					strOS = "Win95";
					break;
				case OSVersion.OSType.Windows2000:
					strOS = "Win2000";
					break;
				case OSVersion.OSType.Unknown:
				default:
					strOS = "Unknown";
					break;
			}

			return strOS;
		}
	}
}

/*
 * Collects network resources by walking the Windows network browse tree through the WNet functions
 * in Mpr.dll, and keeps those of one display type as NetworkDriveInfo objects. The constructor
 * runs the whole walk at once, so Count and enumeration only read the list it filled.
 * EnumerateServers opens an enumeration on a container and reads one entry at a time into a shared
 * NETRESOURCE. It recurses into every entry flagged as a container before moving on to the next
 * entry.
 */
using System;
using System.Collections;
using System.Runtime.InteropServices;

namespace Galvilix.Utility
{
	/// <summary>
	/// Managed copy of the fields of one enumerated resource, detached from the native buffer it
	/// was read from.
	/// </summary>
	public class NetworkDriveInfo 
	{
		public ResourceScope m_dwScope;
		public ResourceType  m_dwType;
		public ResourceDisplayType m_dwDisplayType;
		public ResourceUsage m_dwUsage;
		public string m_lpLocalName;
		public string m_lpRemoteName;
		public string m_lpComment;
		public string m_lpProvider;

		public NetworkDriveInfo(ResourceScope dwScope, 
			ResourceType dwType, ResourceDisplayType dwDisplayType, 
			string lpLocalName, string lpRemoteName, string lpComment, string lpProvider)
		{
			this.m_dwScope = dwScope;
			this.m_dwType = dwType;
			this.m_dwDisplayType = dwDisplayType;
			this.m_lpLocalName = lpLocalName;
			this.m_lpRemoteName = lpRemoteName;
			this.m_lpComment = lpComment;
			this.m_lpProvider = lpProvider;
		}

		public override string ToString()
		{
			// Joins scope, local name, remote name and provider with spaces; a null name becomes
			// empty text.
			return string.Format("{0} {1} {2} {3}", this.m_dwScope.ToString(), this.m_lpLocalName, this.m_lpRemoteName, this.m_lpProvider);
		}
	}

	public class ServerEnum : IEnumerable
	{
		/// <summary>
		/// The A entry points take ANSI strings, matching the default string marshalling of
		/// NETRESOURCE.
		/// </summary>
		[DllImport("Mpr.dll", EntryPoint="WNetOpenEnumA")] 
		private static extern ErrorCodes WNetOpenEnum( 
			ResourceScope dwScope, 
			ResourceType dwType, 
			ResourceUsage dwUsage, 
			NETRESOURCE p, 
			out IntPtr lphEnum 
			); 

		[DllImport("Mpr.dll", EntryPoint="WNetCloseEnum")] 
		private static extern ErrorCodes WNetCloseEnum( 
			IntPtr hEnum 
			); 

		[DllImport("Mpr.dll", EntryPoint="WNetEnumResourceA")] 
		private static extern ErrorCodes WNetEnumResource( 
			IntPtr hEnum, 
			ref uint lpcCount, 
			IntPtr buffer, 
			ref uint lpBufferSize 
			); 

        /// <summary>
        /// Sequential layout, so Marshal.PtrToStructure copies the native entry field by field in
        /// this order.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)] 
		private class NETRESOURCE 
		{ 
			public ResourceScope dwScope; 
			public ResourceType dwType; 
			public ResourceDisplayType dwDisplayType; 
			public ResourceUsage dwUsage; 
			public string lpLocalName; 
			public string lpRemoteName; 
			public string lpComment; 
			public string lpProvider; 
		} 

		private enum ErrorCodes 
		{ 
			NO_ERROR = 0, 
			ERROR_NO_MORE_ITEMS = 259
		} 

		private void EnumerateServers(NETRESOURCE pRsrc, ResourceScope scope, ResourceType type, ResourceUsage usage, ResourceDisplayType displayType) 
		{ 
			// Each level of recursion owns its own 16 KB buffer, freed at the end of that call;
			// the size is passed by reference and the API may change it.
			uint BUFFER_SIZE =   0x4000;
			IntPtr buffer = Marshal.AllocHGlobal((int)BUFFER_SIZE);
			IntPtr hEnum = IntPtr.Zero;
			ErrorCodes result;
			// One entry is requested per call, so each successful WNetEnumResource leaves a single
			// NETRESOURCE at the start of the buffer.
			uint cEntries = 1;
			result = WNetOpenEnum(scope, type, usage, pRsrc, out hEnum);
			if (result == ErrorCodes.NO_ERROR)
			{
				// Ends on ERROR_NO_MORE_ITEMS, or through the break on any other error; in both
				// cases the handle is closed afterwards.
				do 
				{
					result = WNetEnumResource(hEnum, ref cEntries, buffer, ref BUFFER_SIZE);
					if (result == ErrorCodes.NO_ERROR)
					{
						// Overwrites pRsrc with the entry just read. The same object then serves
						// as the container passed into the recursive call, and the next loop pass
						// overwrites it again.
						Marshal.PtrToStructure(buffer, pRsrc);

						// Only the requested display type is kept, but containers are descended
						// whatever their display type.
						if (pRsrc.dwDisplayType == displayType)
						{
							aData.Add(new NetworkDriveInfo(pRsrc.dwScope, pRsrc.dwType, pRsrc.dwDisplayType, pRsrc.lpLocalName, pRsrc.lpRemoteName, pRsrc.lpComment, pRsrc.lpProvider));
						}

						if ((pRsrc.dwUsage & ResourceUsage.RESOURCEUSAGE_CONTAINER) == ResourceUsage.RESOURCEUSAGE_CONTAINER)
							EnumerateServers(pRsrc, scope, type, usage, displayType);
					} 
					else if (result != ErrorCodes.ERROR_NO_MORE_ITEMS)
						break; 
				} 
				while (result != ErrorCodes.ERROR_NO_MORE_ITEMS); 
				WNetCloseEnum(hEnum); 
			} 
			Marshal.FreeHGlobal(buffer); 
		} 

		public int Count
		{
			get
			{
				return this.aData.Count;
			}
		}

		private ArrayList aData = new ArrayList();

		/// <summary>
		/// Starts the walk from a new, unfilled NETRESOURCE.
		/// </summary>
		public ServerEnum(ResourceScope scope, ResourceType type, ResourceUsage usage, ResourceDisplayType displayType)
		{
			NETRESOURCE NetRes = new NETRESOURCE(); 
			EnumerateServers(NetRes, scope, type, usage, displayType);
		}

		#region IEnumerable Members

		public IEnumerator GetEnumerator() 
		{ 
			return aData.GetEnumerator(); 
		}
		
		#endregion
	} 
} 

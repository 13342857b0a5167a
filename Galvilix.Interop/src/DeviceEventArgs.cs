using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Galvilix.Interop
{
	/// <summary>
	/// The device events of WM_DEVICECHANGE (wParam).
	/// </summary>
	public enum DeviceEventArgsEvent
	{
		DBT_DEVICEARRIVAL = 0x8000,
		DBT_DEVICEQUERYREMOVE = 0x8001,
		DBT_DEVICEREMOVECOMPLETE = 0x8004,
	}

	/// <summary>
	/// The same events under the names the engine uses.
	/// </summary>
	public static class WM_DEVICE_EVENT
	{
		public const DeviceEventArgsEvent DEVICE_ARRIVAL = DeviceEventArgsEvent.DBT_DEVICEARRIVAL;
		public const DeviceEventArgsEvent DEVICE_REMOVE_COMPLETE = DeviceEventArgsEvent.DBT_DEVICEREMOVECOMPLETE;
	}

	/// <summary>
	/// A volume that came or went, by drive letter.
	/// </summary>
	[Serializable]
	public class DeviceEventArgs : EventArgs
	{
		/// <summary>
		/// The events under the names the configuration panels use.
		/// </summary>
		public static class EventType
		{
			public const DeviceEventArgsEvent DeviceArrived = DeviceEventArgsEvent.DBT_DEVICEARRIVAL;
			public const DeviceEventArgsEvent DeviceRemoved = DeviceEventArgsEvent.DBT_DEVICEREMOVECOMPLETE;
		}

		private DeviceEventArgsEvent mEvent;
		private char mDriveLetter;

		public DeviceEventArgs(DeviceEventArgsEvent deviceEvent, char driveLetter)
		{
			mEvent = deviceEvent;
			mDriveLetter = driveLetter;
		}

		public DeviceEventArgsEvent Event
		{
			get { return mEvent; }
		}

		public char DriveLetter
		{
			get { return mDriveLetter; }
		}
	}

	/// <summary>
	/// Listens on a window for WM_DEVICECHANGE and raises Notify for each volume that arrives or
	/// is removed.
	/// </summary>
	[CLSCompliant(false)]
	public class DeviceEventWatcher : NativeWindow
	{
		private const int WM_DEVICECHANGE = 0x0219;
		private const int DBT_DEVTYP_VOLUME = 0x00000002;

		[StructLayout(LayoutKind.Sequential)]
		private struct DEV_BROADCAST_VOLUME
		{
			public int dbcv_size;
			public int dbcv_devicetype;
			public int dbcv_reserved;
			public int dbcv_unitmask;
			public short dbcv_flags;
		}

		public event DeviceEventHandler Notify;

		protected override void WndProc(ref Message m)
		{
			if (m.Msg == WM_DEVICECHANGE && m.LParam != IntPtr.Zero && Notify != null)
			{
				int deviceEvent = m.WParam.ToInt32();
				if (deviceEvent == (int)DeviceEventArgsEvent.DBT_DEVICEARRIVAL || deviceEvent == (int)DeviceEventArgsEvent.DBT_DEVICEREMOVECOMPLETE)
				{
					DEV_BROADCAST_VOLUME volume = (DEV_BROADCAST_VOLUME)Marshal.PtrToStructure(m.LParam, typeof(DEV_BROADCAST_VOLUME));
					if (volume.dbcv_devicetype == DBT_DEVTYP_VOLUME)
					{
						for (int i = 0; i < 26; i++)
						{
							if ((volume.dbcv_unitmask & (1 << i)) != 0)
								Notify(this, new DeviceEventArgs((DeviceEventArgsEvent)deviceEvent, (char)('A' + i)));
						}
					}
				}
			}
			base.WndProc(ref m);
		}
	}
}

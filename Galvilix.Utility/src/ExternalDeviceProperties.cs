/*
 * Holds descriptive data about attached drives and external storage devices, and turns a device
 * record into a display string. DriveID is a plain bag of string properties whose backing fields
 * start as null. ExternalDeviceProperties has two constructors: one takes free space, the other
 * takes a model name and an accessibility flag, and whatever a constructor doesn't set keeps its
 * field default. Its ToString chooses a display text from DeviceType. Five subclasses reuse those
 * two constructors unchanged, add an SN string and a vendor-type string, and have a third
 * constructor that also fills PID, VID and SN.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;
using System.Resources;
using System.Reflection;

namespace Galvilix.Utility
{
	/// <summary>
	/// Summary description for DriveID.
	/// </summary>
	public class DriveID
	{
		/// <summary>
		/// These are plain string constants; InterfaceType is an unchecked string, so it can hold
		/// any value, not only one of these four.
		/// </summary>
		public const string USB		= "USB";
		public const string FireWire	= "1394";
		public const string SCSI		= "SCSI";
		public const string IDE		= "IDE";

		/// <summary>
		/// Each DriveID property reads and writes its backing field directly, with no validation or
		/// conversion.
		/// </summary>
		public string Product
		{
			get {return product;}
			set {product = value;}
		}
		public string InterfaceType
		{
			get {return interfaceType;}
			set {interfaceType = value;}
		}
		public string MediaType
		{
			get {return mediaType;}
			set {mediaType = value;}
		}
		public string Name
		{
			get {return name;}
			set {name = value;}
		}
		public string Model
		{
			get {return model;}
			set {model = value;}
		}
		public string SerialNumber
		{
			get {return serialNumber;}
			set {serialNumber = value;}
		}
		public string Manufacturer
		{
			get {return manufacturer;}
			set {manufacturer = value;}
		}
		public string InstanceID
		{
			get {return instanceID;}
			set {instanceID = value;}
		}
		public string HubDevicePath
		{
			get {return hubDevicePath;}
			set {hubDevicePath = value;}
		}
		public string DriverKey
		{
			get {return driverKey;}
			set {driverKey = value;}
		}
		public string PortNumber
		{
			get {return portNumber;}
			set {portNumber = value;}
		}
		public string VID
		{
			get {return vid;}
			set {vid = value;}
		}
		public string PID
		{
			get {return pid;}
			set {pid = value;}
		}
		public string Drive
		{
			get {return drive;}
			set {drive = value;}
		}

		/// <summary>
		/// These fields have no initializer, so every DriveID property returns null until it is
		/// set, unlike the empty-string defaults in ExternalDeviceProperties.
		/// </summary>
		string product;
		string interfaceType;
		string mediaType;
		string name;
		string model;
		string serialNumber;
		string manufacturer;
		string instanceID;
		string hubDevicePath;
		string driverKey;
		string portNumber;
		string vid;
		string pid;
		string drive;
	}

	/// External Storage Devices
	public class ExternalDeviceProperties
	{
		/// <summary>
		/// These are the DeviceType values that ToString recognises. The comparison there uses
		/// string ==, so a match must be exact and case-sensitive.
		/// </summary>
		public const string ExternalHardDrive	= "ExternalHardDrive";
		public const string NasDevice			= "NasDevice";
		public const string USBKey				= "USBKey";
		public long FreeSpace;

		/// <summary>
		/// These defaults are what a field keeps when the chosen constructor doesn't set it: an
		/// empty string, Accessible true, and FreeSpace 0.
		/// </summary>
		public string DeviceType		= string.Empty;
		public string Location			= string.Empty;
		public string ModelName			= string.Empty;
		public bool	Accessible			= true;
		public string FriendlyName		= string.Empty;
		public string PID				= string.Empty;
		public string VID				= string.Empty;

		/// <summary>
		/// A ResourceManager is created for every instance; only ToString uses it, to fetch the
		/// format string for drives.
		/// </summary>
		System.Resources.ResourceManager resourcesFormStrings = new ResourceManager("Galvilix.Utility.FormStrings", Assembly.GetExecutingAssembly());

		#region Constructors

		/// <summary>
		/// This constructor is for devices whose free space is known. ModelName stays empty and
		/// Accessible stays true.
		/// </summary>
		public ExternalDeviceProperties(string deviceType, string location, string friendlyName, long freeSpace)
		{
			this.DeviceType		= deviceType;
			this.Location		= location;
			this.FreeSpace		= freeSpace;
			this.FriendlyName	= friendlyName;
		}

		/// <summary>
		/// This constructor is for devices described by model and accessibility. FreeSpace stays 0.
		/// </summary>
		public ExternalDeviceProperties(string deviceType, string location, string friendlyName, string modelName, bool accessible)
		{
			this.DeviceType		= deviceType;
			this.Location		= location;
			this.ModelName		= modelName;
			this.Accessible		= accessible;
			this.FriendlyName	= friendlyName;
		}

		#endregion

		/// <summary>
		/// For a hard drive or USB key, the text is the resource format filled with {0} Location,
		/// {1} FriendlyName and {2} the formatted FreeSpace. For a NAS it is just FriendlyName, and
		/// any other DeviceType gives an empty string. If GetString returns null, string.Format
		/// throws ArgumentNullException.
		/// </summary>
		public override string ToString()
		{
			string dispText = string.Empty;

			if(DeviceType == ExternalHardDrive
				|| DeviceType == USBKey)
			{
				dispText = string.Format(resourcesFormStrings.GetString("DriveFreeSpace.Text"),
					Location,
					FriendlyName,
					Formatter.Instance.BytesToKBMBGB((UInt64)FreeSpace));
			}
			else if(DeviceType == NasDevice)
			{
				dispText = FriendlyName;
			}
			
			return dispText;
		}

	}

	/// <summary>
	/// Summary description for Device.
	/// </summary>
	public class WDExternalDeviceProperties : ExternalDeviceProperties
	{
		/// <summary>
		/// These are candidate values for WDDeviceType; nothing here assigns them automatically.
		/// </summary>
		public const string MyBook	= "MyBook";
		public const string Passport	= "Passport";
		/// <summary>
		/// No constructor of this class sets WDDeviceType, so it stays empty unless a caller sets
		/// it after construction.
		/// </summary>
		public string SN = string.Empty;
		public string WDDeviceType = string.Empty;
 
		#region Constructors

		public WDExternalDeviceProperties(
			string deviceType,
			string location,
			string friendlyName,
			long freeSpace)
			: base(deviceType, location, friendlyName, freeSpace)
		{}

		public WDExternalDeviceProperties(
			string deviceType,
			string location,
			string friendlyName,
			string modelName,
			bool accessible)
			: base(deviceType, location, friendlyName, modelName, accessible)
		{}

		/// <summary>
		/// The base constructor runs first and sets the location, name and free space. This body
		/// then sets the inherited PID and VID fields and SN, while ModelName stays empty.
		/// </summary>
		public WDExternalDeviceProperties(
			string deviceType,
			string location,
			string friendlyName,
			long freeSpace,
			string pid, string vid, string sn)
			: base(deviceType, location, friendlyName, freeSpace)
		{
			this.PID		= pid;
			this.VID		= vid;
			this.SN			= sn;
		}

		#endregion
	}

	/// <summary>
	/// Summary description for Device.
	/// </summary>
	public class ZentaVelExternalDeviceProperties : ExternalDeviceProperties
	{
		/// <summary>
		/// Value meant for ZentaVelDeviceType, which no constructor here sets.
		/// </summary>
		public const string ReadyNAS	= "ReadyNAS";
		/// <summary>
		/// SN stays empty unless the seven-argument constructor or a caller sets it.
		/// </summary>
		public string SN				= string.Empty;
		public string ZentaVelDeviceType = string.Empty;

		#region Constructors

		public ZentaVelExternalDeviceProperties(
			string deviceType,
			string location,
			string friendlyName,
			long freeSpace)
			: base(deviceType, location, friendlyName, freeSpace)
		{}

		public ZentaVelExternalDeviceProperties(
			string deviceType,
			string location,
			string friendlyName,
			string modelName,
			bool accessible)
			: base(deviceType, location, friendlyName, modelName, accessible)
		{}

		/// <summary>
		/// This works like the other seven-argument constructors: the base sets the free-space
		/// fields, then PID, VID and SN are assigned here.
		/// </summary>
		public ZentaVelExternalDeviceProperties(
			string deviceType,
			string location,
			string friendlyName,
			long freeSpace,
			string pid, string vid, string sn)
			: base(deviceType, location, friendlyName, freeSpace)
		{
			this.PID		= pid;
			this.VID		= vid;
			this.SN			= sn;
		}

		#endregion
	}

	/// <summary>
	/// Summary description for Device.
	/// </summary>
	public class BTExternalDeviceProperties : ExternalDeviceProperties
	{
		/// <summary>
		/// These are candidate values for the vendor-type string declared below, which no
		/// constructor sets.
		/// </summary>
		public const string Terastation		= "TeraStation";
		public const string Linkstation		= "LinkStation";
		public string		SN					= string.Empty;
		public string		BuffaloDeviceType   = string.Empty;

		#region Constructors

		public BTExternalDeviceProperties(
			string deviceType,
			string location,
			string friendlyName,
			long freeSpace)
			: base(deviceType, location, friendlyName, freeSpace)
		{}

		public BTExternalDeviceProperties(
			string deviceType,
			string location,
			string friendlyName,
			string modelName,
			bool accessible)
			: base(deviceType, location, friendlyName, modelName, accessible)
		{}

		/// <summary>
		/// After the base constructor sets the shared fields, this fills PID, VID and SN; the
		/// vendor-type string stays empty.
		/// </summary>
		public BTExternalDeviceProperties(
			string deviceType,
			string location,
			string friendlyName,
			long freeSpace,
			string pid, string vid, string sn)
			: base(deviceType, location, friendlyName, freeSpace)
		{
			this.PID		= pid;
			this.VID		= vid;
			this.SN			= sn;
		}

		#endregion
	}

	/// <summary>
	/// Summary description for Device.
	/// </summary>
	public class ElbenorExternalDeviceProperties : ExternalDeviceProperties
	{
		/// <summary>
		/// Unlike the other subclasses, this one declares no type constants, only SN and its type
		/// string, both starting empty.
		/// </summary>
		public string SN				= string.Empty;
		public string ElbenorDeviceType	= string.Empty;

		#region Constructors

		public ElbenorExternalDeviceProperties(
			string deviceType,
			string location,
			string friendlyName,
			long freeSpace)
			: base(deviceType, location, friendlyName, freeSpace)
		{}

		public ElbenorExternalDeviceProperties(
			string deviceType,
			string location,
			string friendlyName,
			string modelName,
			bool accessible)
			: base(deviceType, location, friendlyName, modelName, accessible)
		{}

		/// <summary>
		/// PID and VID are the base-class fields; only SN belongs to this subclass.
		/// </summary>
		public ElbenorExternalDeviceProperties(
			string deviceType,
			string location,
			string friendlyName,
			long freeSpace,
			string pid, string vid, string sn)
			: base(deviceType, location, friendlyName, freeSpace)
		{
			this.PID		= pid;
			this.VID		= vid;
			this.SN			= sn;
		}

		#endregion
	}

	/// <summary>
	/// Summary description for Device.
	/// </summary>
	public class DalvetiaExternalDeviceProperties : ExternalDeviceProperties
	{
		/// <summary>
		/// As with the other subclasses, the type string is never set by a constructor here.
		/// </summary>
		public string SN				= string.Empty;
		public string DalvetiaDeviceType = string.Empty;

		#region Constructors

		public DalvetiaExternalDeviceProperties(
			string deviceType,
			string location,
			string friendlyName,
			long freeSpace)
			: base(deviceType, location, friendlyName, freeSpace)
		{}

		public DalvetiaExternalDeviceProperties(
			string deviceType,
			string location,
			string friendlyName,
			string modelName,
			bool accessible)
			: base(deviceType, location, friendlyName, modelName, accessible)
		{}

		/// <summary>
		/// The base constructor leaves ModelName empty and Accessible true; this body then adds
		/// PID, VID and SN.
		/// </summary>
		public DalvetiaExternalDeviceProperties(
			string deviceType,
			string location,
			string friendlyName,
			long freeSpace,
			string pid, string vid, string sn)
			: base(deviceType, location, friendlyName, freeSpace)
		{
			this.PID		= pid;
			this.VID		= vid;
			this.SN			= sn;
		}

		#endregion
	}
}

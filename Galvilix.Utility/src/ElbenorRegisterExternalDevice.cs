using System;
using System.Collections.Specialized;
using System.Resources;
using System.Security.AccessControl;

namespace Galvilix.Utility
{
	//---------------------------------------------------------------
	//
	//	ElbenorRegisterExternalDevice
	//
	//!	Class for registering external device
	//
	//---------------------------------------------------------------
	public class ElbenorRegisterExternalDevice : RegisterExternalDevice
	{
		public ElbenorRegisterExternalDevice( string oem )
			: base( oem )
		{
			mRegistrySubTree = "ElbenorDriveInfo";
		}
		public ElbenorRegisterExternalDevice( Branding.NameType nType, bool bDisplayShield, string oem )
			: base( nType, bDisplayShield, oem )
		{
			mRegistrySubTree = "ElbenorDriveInfo";
		}
		/// <summary>
		/// Only Elbenor properties whose DeviceType is "USBKey" add an entry. Each entry sits
		/// under the repeated key "hkey[]" as PID|VID|SN, so several drives give several values for
		/// one name.
		/// </summary>
		public override NameValueCollection GetDeviceRegistrationKeys( ExternalDeviceProperties[] devices )
		{
			NameValueCollection	parms = new NameValueCollection();
			
			
			// Iterate through all ExternalDeviceProperties types.
			// This is so we can grab the registration number from ElbenorExternalDeviceProperties
			foreach( ExternalDeviceProperties p in devices )
			{
				if ( p is ElbenorExternalDeviceProperties )
				{
					ElbenorExternalDeviceProperties lp = (ElbenorExternalDeviceProperties)p;
					
					if ( lp.DeviceType == "USBKey" )
					{
						parms.Add( "hkey[]", String.Format( "{0}|{1}|{2}", lp.PID, lp.VID, lp.SN ) );
					}
				}
			}
			return parms;
		}
	}
}

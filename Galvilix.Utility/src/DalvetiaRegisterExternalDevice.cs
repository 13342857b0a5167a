/*
 * Registers this device family's external hard drives with a registration server and turns the
 * server's XML reply into a product key or a failure reason and code. GetDeviceRegistrationKeys
 * turns detected devices into "hkey[]" query values, and RegisterProduct merges them with user
 * choices, machine and configuration values into one request. Failure code "2" stores the current
 * product IDs, so a later call with the same IDs answers locally without contacting the server. If
 * the server cannot be reached, a device whose VID and PID pass the branding lists gets the
 * default product key.
 */
using System;
using System.Collections;
using System.Collections.Specialized;

namespace Galvilix.Utility
{
	//*****************************************************************************
	//
	// Class: DalvetiaRegisterExternalDevice
	//
	//*****************************************************************************
	public class DalvetiaRegisterExternalDevice : RegisterExternalDevice
	{
		//Must match the default product key...
		private const string DEFAULT_PRODUCT_KEY = "XXXXXXXXXX-XXXX-XXXX-XXXX-XXXX-XXXX";

		public DalvetiaRegisterExternalDevice( string oem ) : base( oem )
		{
			// Both constructors point the inherited registry subtree name at this device family's
			// key; RegisterProduct deletes that subtree under HKEY_USERS whenever the server
			// rejects a registration.
			mRegistrySubTree = "DalvetiaDriveInfo";
		}
		
		//*****************************************************************************
		//*****************************************************************************
		public DalvetiaRegisterExternalDevice( Branding.NameType nType, bool bDisplayShield, string oem ) : base( nType, bDisplayShield, oem )
		{
			mRegistrySubTree = "DalvetiaDriveInfo";
		}

		//*****************************************************************************
		//*****************************************************************************
		public override NameValueCollection GetDeviceRegistrationKeys(ExternalDeviceProperties[] devices)
		{
			// Only DalvetiaExternalDeviceProperties entries whose DeviceType is
			// "ExternalHardDrive" produce keys, so USB keys, NAS devices and other property types
			// are skipped, and an input with none of these yields an empty collection.
			NameValueCollection keys    = new NameValueCollection();

			foreach (ExternalDeviceProperties edp in devices)
			{
				if (edp is DalvetiaExternalDeviceProperties)
				{
					DalvetiaExternalDeviceProperties sedp = (DalvetiaExternalDeviceProperties)edp;
					if ((sedp.DeviceType == "ExternalHardDrive"))
					{
						// Every qualifying drive adds another value under the same "hkey[]" name,
						// for example PID 1234, VID 0A0B and serial S1 give "1234|0A0B|S1".
						keys.Add("hkey[]", string.Format("{0}|{1}|{2}", sedp.PID, sedp.VID, sedp.SN));
					}
				}
			}

			return keys;
		}


		//*****************************************************************************
		//*****************************************************************************
		public override bool RegisterProduct( string emailAddress, bool personalUse, bool businessUse, bool updateInformation, string oem )
		{
			bool retval 	= false;
			// Fail reason and code are cleared on every call, so callers only ever see the outcome
			// of the most recent attempt.
			mFailReason 	= String.Empty;
			mFailCode		= String.Empty;

			// When the current product IDs are the ones a previous attempt stored after failure
			// code "2", no request is sent and the else branch reports the invalid product key
			// message instead.
			if ( mProductIDs != mLastBadSerialIds )
			{
				// Register the product.
				mLastBadSerialIds = null;
				System.Net.WebClient webClient = new System.Net.WebClient();

				// The endpoint comes from the BackMeUpXML configuration file, and the literal is
				// only the fallback used when no "Register/URL" setting exists.
				string url 			= ConfigManager.Instance.GetSettingStr( ConfigManager.ConfigFile.BackMeUpXML, "Register", "URL", "http://register.backupvendor.example/register3.php" );
				string serverMessage= string.Empty;
				int personalUseVal 	= 0;
				int businessUseVal 	= 0;
				int updateInfoVal 	= 0;

				// The server expects each checkbox as the text "1" or "0" rather than a boolean.
				if ( personalUse ) personalUseVal = 1;
				if ( businessUse ) businessUseVal = 1;
				if ( updateInformation ) updateInfoVal = 1;

				NameValueCollection nvc = new NameValueCollection();

				nvc.Add( "date_time", DateTime.UtcNow.ToString( "MM/dd/yyyy HH:mm:ss" ) );
				NameValueCollection deviceKeys = GetDeviceRegistrationKeys( mDevices );
				// NameValueCollection joins repeated values with commas when read by key, so two
				// drives under "hkey[]" arrive here as one value such as
				// "1234|0A0B|S1,5678|0C0D|S2" and are sent as a single parameter.
				foreach( string k in deviceKeys.Keys )
				{
					nvc.Add( k, deviceKeys[ k ] );
				}

				nvc.Add( "email", emailAddress );
				nvc.Add( "p", personalUseVal.ToString() );
				nvc.Add( "b", businessUseVal.ToString() );
				nvc.Add( "u", updateInfoVal.ToString() );
				nvc.Add( "buildtype", oem );
				nvc.Add( "uid", WebParameterHelper.GetMacAddress() );
				nvc.Add( "lang", Branding.Instance.Language );
				nvc.Add( "eid", ConfigManager.Instance.GetSettingStr( ConfigManager.ConfigFile.BackMeUpXML, "eSellerate", "eSellerId", " " ) );
				nvc.Add( "vers", VersionInfo.GetBuildVersion() );
				nvc.Add( "prod", ConfigManager.Instance.GetSettingStr( ConfigManager.ConfigFile.BackMeUpXML, "ProductInfo", "ProductType", "autobackup" ) );
				nvc.Add( "os", WebParameterHelper.GetOS() );
				nvc.Add( "prod_level", GetProductLevel() );
				
				try
				{
                    Uri uri = new Uri( url );
					DBG.INFO( "RegisterExternalDevice::RegisterProduct() - URL = " + url );
					bool attemptValidation = false;

					// WebClient appends QueryString to the URI, so the whole registration travels
					// as GET parameters of the download below.
					webClient.QueryString = nvc;

					foreach ( string key in nvc.Keys )
					{
						DBG.INFO( string.Format( "RegisterExternalDevice::RegisterProduct() - Register variables  - {0} = {1}", key, nvc[key] ) );
					}

					try
					{
						// A WebException from this call or from reading the response is caught by
						// the inner handler and switches to offline validation; any other
						// exception reaches the outer handler.
						byte[] responseArray = webClient.DownloadData(uri);

						serverMessage = System.Text.Encoding.UTF8.GetString(responseArray);
						DBG.INFO( "RegisterExternalDevice::RegisterProduct() - Server response = " + serverMessage );

                        System.Xml.XmlDocument xmlDoc = new System.Xml.XmlDocument();
                        // A reply that is not well-formed XML throws XmlException here, which the
                        // outer catch only logs, leaving the result false.
                        xmlDoc.LoadXml(serverMessage);

                        System.Xml.XmlNodeList nodeList = xmlDoc.GetElementsByTagName("Result");

                        // XmlNodeList returns null for a missing index, so a reply without a
                        // Result element throws NullReferenceException and ends in the outer
                        // catch.
                        if (nodeList[0].InnerText.Equals("Success"))
                        {
                            System.Xml.XmlNodeList node = xmlDoc.GetElementsByTagName("ProductKey");
                            mProductKey = node[0].InnerText;
                            retval = true;
                            DBG.INFO("RegisterExternalDevice::RegisterProduct() - Registered.");
                        }
                        else
                        {
                            System.Xml.XmlNodeList nodeList2 = xmlDoc.GetElementsByTagName("Reason");
                            mFailReason = nodeList2[0].InnerText;
                            DBG.WARNING("*** RegisterExternalDevice::RegisterProduct() - Registration failed.  Fail reason = " + mFailReason);

                            System.Xml.XmlNodeList fnode = xmlDoc.GetElementsByTagName("FailCode");
                            // FailCode is optional in the reply and becomes an empty string when
                            // absent, while Reason is required by the line above.
                            mFailCode = fnode.Count > 0 ? fnode[0].InnerText : String.Empty;
                            DBG.WARNING("*** RegisterExternalDevice::RegisterProduct() - Registration failed.  Faile code = " + mFailCode);

                            // Code "2" means the same device was registered before; remembering
                            // the product IDs blocks further attempts until different IDs are set.
                            if (mFailCode.Equals("2"))
                            {
                                mLastBadSerialIds = mProductIDs;
                                DBG.WARNING("*** RegisterExternalDevice::RegisterProduct() - Registration failed.  User didn't plug in a new device.");
                            }

                            retval = false;
                            RegistryConfigInfo.Instance.DeleteSubKeyTree(Microsoft.Win32.Registry.Users, RegistryConfigInfo.Instance.UsersRegistryBase, mRegistrySubTree);
                        }
					}
					catch (System.Net.WebException)
					{
						// Only network failures trigger the fallback; a reply the server did send
						// and that reports failure never does.
						attemptValidation = true;
					}

					if (attemptValidation)
					{
						ArrayList validPids = Branding.Instance.GetValues(Branding.Custom.ValidPIDs);
						ArrayList validVids = Branding.Instance.GetValues(Branding.Custom.ValidVIDs);

						// With no valid PIDs configured in branding, the fallback is skipped and
						// the result stays false.
						if (validPids.Count > 0)
						{
							foreach (ExternalDeviceProperties prop in mDevices)
							{
								if (prop is DalvetiaExternalDeviceProperties)
								{
									DalvetiaExternalDeviceProperties sprop = prop as DalvetiaExternalDeviceProperties;
									if (DetectDalvetiaExternalDevice.IsValidVIDPID(sprop, validPids, validVids))
									{
										// Any single device passing the VID/PID check is enough;
										// later matching devices just assign the same default key
										// again.
										mProductKey = DEFAULT_PRODUCT_KEY;
										retval = true;
										DBG.INFO("RegisterExternalDevice::RegisterProduct() - Registered.");
									}
								}
							}
						}
					}
				}
				catch ( Exception e )
				{
					// Exceptions here are logged and swallowed, so the caller only sees false,
					// with an empty fail reason unless the server already supplied one.
					DBG.ERROR( "### RegisterExternalDevice::RegisterProduct() - " + e.ToString() );
				}
			}
			else
			{
				// The user-facing reason comes from the FormStrings resources, so it follows the
				// UI language.
				mFailReason = resourcesFormStrings.GetString("MessageBoxWDInvalidProductKeyCaption.Text");
            }
			return retval;
		}
	}
}

/*
 * Registers a product for an OEM code. The code picks a RegisterExternalDevice subclass, and
 * static helpers tell callers whether that OEM needs detected devices, cookies or logging.
 * RegisterProduct makes a fresh manager, hands the detected devices to the chosen registrar, and
 * then takes one of three paths: an email dialog or silent registration, a silent registration
 * gated on product level, or a product-key lookup in cookies. On success it stores a UTC
 * registration timestamp and the product key in shared configuration.
 */
using System;
using System.Windows.Forms;
using System.Collections;

namespace Galvilix.Utility
{
	public class AutoRegisterManager
	{
		/// <summary>
		/// Null until CreateRegisterExternalDevice runs, and then the object from its most recent
		/// call.
		/// </summary>
		private RegisterExternalDevice mRegisterExternalDevice = null;

		public RegisterExternalDevice RegisterExternalDevice
		{
			get
			{
				return mRegisterExternalDevice;
			}
		}

		/// <summary>
		/// Codes are matched case-sensitively. "bt" and "zalroto" share one implementation, and
		/// any other code, including null, gets the base class. The result also replaces the
		/// RegisterExternalDevice property value.
		/// </summary>
		public RegisterExternalDevice CreateRegisterExternalDevice(string type, Branding.NameType nType, bool bDisplayShield)
		{
			switch(type)
			{
				case "wd" :
					mRegisterExternalDevice = new WDRegisterExternalDevice(nType, bDisplayShield, type);
					break;
				case "ng":
					mRegisterExternalDevice = new ZentaVelRegisterExternalDevice(nType, bDisplayShield, type);
					break;
				case "bt":
				case "zalroto":
					mRegisterExternalDevice = new BTRegisterExternalDevice(nType, bDisplayShield, type);
					break;
				case "elbenor":
					mRegisterExternalDevice = new ElbenorRegisterExternalDevice(nType, bDisplayShield, type);
					break;
				case "sgm":
					mRegisterExternalDevice = new DalvetiaRegisterExternalDevice(nType, bDisplayShield, type);
					break;
				case "gartelix":
					// This registrar takes only the code and ignores nType and bDisplayShield.
					mRegisterExternalDevice = new GartelixOnlineAutoRegister(type);
					break;
				default :
					mRegisterExternalDevice = new RegisterExternalDevice(nType, bDisplayShield);
					break;
			}
			return mRegisterExternalDevice;
		}

		/// <summary>
		/// Returns false only for "gartelix" and "wd". Every other value, including null, gives
		/// true.
		/// </summary>
		public static bool NeedExternalDevice(string oem)
		{
			bool haveExternalDevice = true;
			if(oem == "gartelix")
			{
				haveExternalDevice = false;
			}
			// WD with external drive detected - simply do not want to show the External Device Found dialog.
			//         The external device existing or not does not matter for REgisterProduct and log a
			//         RegisterOEMAction activity.
			else if (oem == "wd")
			{
				haveExternalDevice = false;
			}
			return haveExternalDevice;
		}

		public static bool NeedCookies(string oem)
		{
			bool needCookies = false;
			if(oem == "gartelix")
			{
				needCookies = true;
			}
			return needCookies;
		}

		/// <summary>
		/// True as soon as any cookie has a non-empty ProductKey. A null or empty list gives false,
		/// and every element must be a CookieInfo for the cast in the loop.
		/// </summary>
		public static bool HasCookies(ArrayList cookies)
		{
			bool haveCookies = false;
			if(cookies != null)
			{
				foreach(CookieInfo cookie in cookies)
				{
					if(cookie.ProductKey != string.Empty)
					{
						haveCookies = true;
						break;
					}
				}
			}
			return haveCookies;
		}

		/// <summary>
		/// Only the code "gartelix" gives false.
		/// </summary>
		public static bool LogExternalDevice(string oem)
		{
			bool doLog = true;
			if(oem == "gartelix")
			{
				doLog = false;
			}
			return doLog;
		}

		public static bool RegisterProduct(string oem, Branding.NameType nType, bool bDisplayShield, 
			ExternalDeviceProperties[] externalDevices, ArrayList cookies, string productLevel)
		{
			// Delegates with askForEmail set to true, so the interactive email dialog is used
			// where the OEM path allows it.
			return RegisterProduct(oem, nType, bDisplayShield,
				externalDevices, cookies, productLevel, true);
		}

		public static bool IsWin8OrGreater(string key)
		{
			bool bWin8OrGreater = false;
			// The check ignores case because both prefixes are upper case and the key is
			// upper-cased first, so "memupg8..." also gives true. A null key throws.
			if(key.ToUpper().StartsWith("MEMWIN8") || key.ToUpper().StartsWith("MEMUPG8"))
			{
				bWin8OrGreater = true;
			}
			return bWin8OrGreater;
		}

		public static bool RegisterProduct(string oem, Branding.NameType nType, bool bDisplayShield, 
			ExternalDeviceProperties[] externalDevices, ArrayList cookies, string productLevel, bool askForEmail)
		{
			bool registerSuccess = false;
			AutoRegisterManager autoRegMgr = new AutoRegisterManager();
			autoRegMgr.CreateRegisterExternalDevice(oem, nType, bDisplayShield);
			RegisterExternalDevice autoRegister = autoRegMgr.RegisterExternalDevice;
			// Devices are set before any registration call, because the registrar is built without
			// them.
			autoRegister.SetDevices(externalDevices);

			if(oem == "wd" || oem == "ng" || oem == "bt" || oem == "zalroto" || oem == "elbenor")
			{
				// A level of "0" qualifies for all five codes. The two GUID levels qualify only
				// for "ng".
				if(productLevel == "0" ||
					((productLevel == "830646B3-284E-416b-879A-A56CB8DD5470" || 
					productLevel == "A55497FF-7EAF-47FB-A161-21436488E5D5") && oem == "ng"))
				{
					if(askForEmail)
					{
						AutoRegisterEmailForm email = new AutoRegisterEmailForm(autoRegister, oem);
						// Success is recorded only if the dialog returns OK. Cancelling leaves
						// registerSuccess false and stores nothing.
						DialogResult result = email.ShowDialog();
						if(result == DialogResult.OK)
						{
							// Stored as DateTime ticks (UTC) cast to long.
							RegistryConfigInfo.Instance.SetValue("RegistrationDate", (long) DateTime.UtcNow.Ticks);
							ConfigManager.Instance.ProductKey = autoRegister.GetProductKey();
							registerSuccess = true;
						}
					}
					else
					{
						// The silent path registers the stored client email without any prompt.
						if(autoRegister.RegisterProduct(ConfigManager.Instance.ClientEmail,
							false, false,true, oem))
						{
							RegistryConfigInfo.Instance.SetValue("RegistrationDate", (long) DateTime.UtcNow.Ticks);
							ConfigManager.Instance.ProductKey = autoRegister.GetProductKey();
							registerSuccess = true;
						}
					}
				}
			}
			else if(oem == "sgm")
			{
				// Because of the &&, RegisterProduct is called only when the level qualifies.
				if((productLevel == "0" ||
					productLevel == "A55497FF-7EAF-47FB-A161-21436488E5D5" ||
					productLevel == "830646B3-284E-416b-879A-A56CB8DD5470" ) &&
					autoRegister.RegisterProduct(ConfigManager.Instance.ClientEmail,
					false, false,true, oem))
				{
					RegistryConfigInfo.Instance.SetValue("RegistrationDate", (long) DateTime.UtcNow.Ticks);
					ConfigManager.Instance.ProductKey = autoRegister.GetProductKey();
					registerSuccess = true;
				}
			}
			else if(oem == "gartelix")
			{
				// Nothing is sent to a server before success here. The key comes from a cookie
				// whose email list contains the client's email.
				string productKey = string.Empty;					
				string clientEmail = ConfigManager.Instance.ClientEmail;
				// If multiple emails. Get the first email.
				if(clientEmail.IndexOf(',') >= 0)
				{
					clientEmail = clientEmail.Substring(0, clientEmail.IndexOf(','));
				}
				foreach(CookieInfo cookie in cookies)
				{
					// The match ignores case and is a substring test. Since the loop does not
					// break, the last matching cookie's key wins.
					if(cookie.EmailList.ToUpper().Contains(clientEmail.ToUpper()))
					{
						productKey = cookie.ProductKey;
					}
				}
				if(productKey != string.Empty)
				{
					ConfigManager.Instance.ProductKey = productKey;
					registerSuccess = true;
					// Success is already set, so an exception from the online registration is
					// swallowed and does not change the result.
					try
					{
						if(autoRegister is GartelixOnlineAutoRegister)
						{
							((GartelixOnlineAutoRegister)autoRegister).RegisterProduct(clientEmail, productKey);
						}
					}
					catch(Exception)
					{ }
				}
			}
			return registerSuccess;
		}

		public static bool UpdateProductRegistration(string oem, Branding.NameType nType, bool bDisplayShield, 
			ExternalDeviceProperties[] externalDevices)
		{
			bool updateSuccess = false;
			AutoRegisterManager autoRegMgr = new AutoRegisterManager();
			autoRegMgr.CreateRegisterExternalDevice(oem, nType, bDisplayShield);
			RegisterExternalDevice autoRegister = autoRegMgr.RegisterExternalDevice;
			autoRegister.SetDevices(externalDevices);

			if(oem == "wd" || oem == "sgm")
			{
				// Only these two codes send the hardware update, using the product key already
				// stored. Every other code reports success without any call.
				updateSuccess = autoRegister.UpdateRegisteredHardware(ConfigManager.Instance.ProductKey, oem);
			}
			else
			{
				updateSuccess = true;
			}
			return updateSuccess;
		}
	}
}

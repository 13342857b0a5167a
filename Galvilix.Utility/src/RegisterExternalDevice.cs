using System;
using System.Collections.Specialized;
using System.Reflection;
using System.Resources;
using System.Text;
using System.Xml;

namespace Galvilix.Utility
{
	/// <summary>
	/// Registers the product with the registration server (Register/URL in BackMeUp.xml), sending
	/// the user's email and the hardware keys of the OEM's devices. The server answers
	/// &lt;Result&gt;Success&lt;/Result&gt;&lt;ProductKey&gt;..&lt;/ProductKey&gt; or &lt;Result&gt; with a &lt;Reason&gt; and a
	/// &lt;FailCode&gt;. Subclasses name the hardware keys of their OEM's devices.
	/// </summary>
	public class RegisterExternalDevice : IRegisterExternalDevice
	{
		protected string mRegistrySubTree = string.Empty;
		protected string mFailReason = string.Empty;
		protected string mFailCode = string.Empty;
		protected string mLastBadSerialIds = null;
		protected string mProductIDs = string.Empty;
		protected ExternalDeviceProperties[] mDevices = new ExternalDeviceProperties[0];
		protected string mProductKey = string.Empty;
		protected string mOem = string.Empty;
		protected Branding.NameType mNameType = Branding.NameType.AutoBackup;
		protected bool mDisplayShield = false;
		protected ResourceManager resourcesFormStrings = new ResourceManager("Galvilix.Utility.FormStrings", Assembly.GetExecutingAssembly());

		public RegisterExternalDevice(string oem)
		{
			mOem = oem;
		}

		public RegisterExternalDevice(Branding.NameType nType, bool bDisplayShield)
		{
			mNameType = nType;
			mDisplayShield = bDisplayShield;
		}

		public RegisterExternalDevice(Branding.NameType nType, bool bDisplayShield, string oem)
			: this(nType, bDisplayShield)
		{
			mOem = oem;
		}

		/// <summary>
		/// "0" for the standard product, else the GUID of the level (ProductInfo/ProductLevel).
		/// </summary>
		public string GetProductLevel()
		{
			return ConfigManager.Instance.ProductLevel;
		}

		/// <summary>
		/// The devices to register; their hardware keys identify this registration, so the same
		/// refused devices are not sent twice.
		/// </summary>
		public void SetDevices(ExternalDeviceProperties[] devices)
		{
			mDevices = devices == null ? new ExternalDeviceProperties[0] : devices;
			StringBuilder ids = new StringBuilder();
			NameValueCollection keys = GetDeviceRegistrationKeys(mDevices);
			foreach (string key in keys.AllKeys)
				ids.Append(keys[key]).Append(';');
			mProductIDs = ids.ToString();
		}

		public string GetProductKey()
		{
			return mProductKey;
		}

		public string GetRegisterError()
		{
			return mFailReason;
		}

		public virtual NameValueCollection GetDeviceRegistrationKeys(ExternalDeviceProperties[] devices)
		{
			return new NameValueCollection();
		}

		public bool RegisterProduct(string emailAddress)
		{
			return RegisterProduct(emailAddress, false, false, true, mOem);
		}

		public virtual bool RegisterProduct(string emailAddress, bool personalUse, bool businessUse, bool updateInformation, string oem)
		{
			mFailReason = String.Empty;
			mFailCode = String.Empty;
			if (mProductIDs == mLastBadSerialIds)
			{
				mFailReason = resourcesFormStrings.GetString("MessageBoxWDInvalidProductKeyCaption.Text");
				return false;
			}
			mLastBadSerialIds = null;

			NameValueCollection nvc = new NameValueCollection();
			nvc.Add("date_time", DateTime.UtcNow.ToString("MM/dd/yyyy HH:mm:ss"));
			nvc.Add(GetDeviceRegistrationKeys(mDevices));
			nvc.Add("email", emailAddress);
			nvc.Add("p", personalUse ? "1" : "0");
			nvc.Add("b", businessUse ? "1" : "0");
			nvc.Add("u", updateInformation ? "1" : "0");
			nvc.Add("buildtype", oem);
			nvc.Add("uid", WebParameterHelper.GetMacAddress());
			nvc.Add("lang", Branding.Instance.Language);
			nvc.Add("vers", VersionInfo.GetBuildVersion());
			nvc.Add("prod_level", GetProductLevel());
			return Send(nvc, "URL");
		}

		/// <summary>
		/// Registers an online product key bought for the email.
		/// </summary>
		public virtual bool RegisterProduct(string emailAddress, string productKey)
		{
			mFailReason = String.Empty;
			mFailCode = String.Empty;
			NameValueCollection nvc = new NameValueCollection();
			nvc.Add("email", emailAddress);
			nvc.Add("serial_number", productKey);
			nvc.Add("buildtype", mOem);
			nvc.Add("uid", WebParameterHelper.GetMacAddress());
			nvc.Add("vers", VersionInfo.GetBuildVersion());
			return Send(nvc, "URL");
		}

		/// <summary>
		/// Updates a registration made before (Register/UpdateRegistrationUrl) with this OEM's devices.
		/// </summary>
		public virtual bool UpdateRegisteredHardware(string productKey, string oem)
		{
			mFailReason = String.Empty;
			mFailCode = String.Empty;
			NameValueCollection nvc = new NameValueCollection();
			nvc.Add(GetDeviceRegistrationKeys(mDevices));
			nvc.Add("serial_number", productKey);
			nvc.Add("buildtype", oem);
			nvc.Add("uid", WebParameterHelper.GetMacAddress());
			return Send(nvc, "UpdateRegistrationUrl");
		}

		private bool Send(NameValueCollection nvc, string urlKey)
		{
			string url = ConfigManager.Instance.GetSettingStr(ConfigManager.ConfigFile.BackMeUpXML, "Register", urlKey, null);
			try
			{
				DBG.INFO("RegisterExternalDevice::RegisterProduct() - URL = " + url);
				System.Net.WebClient webClient = new System.Net.WebClient();
				webClient.QueryString = nvc;
				string serverMessage = Encoding.UTF8.GetString(webClient.DownloadData(new Uri(url)));
				DBG.INFO("RegisterExternalDevice::RegisterProduct() - Server response = " + serverMessage);

				XmlDocument xmlDoc = new XmlDocument();
				xmlDoc.LoadXml(serverMessage);
				if (xmlDoc.GetElementsByTagName("Result")[0].InnerText.Equals("Success"))
				{
					mProductKey = xmlDoc.GetElementsByTagName("ProductKey")[0].InnerText;
					return true;
				}
				XmlNodeList reason = xmlDoc.GetElementsByTagName("Reason");
				mFailReason = reason.Count > 0 ? reason[0].InnerText : String.Empty;
				XmlNodeList failCode = xmlDoc.GetElementsByTagName("FailCode");
				mFailCode = failCode.Count > 0 ? failCode[0].InnerText : String.Empty;
				DBG.WARNING("*** RegisterExternalDevice::RegisterProduct() - Registration failed: " + mFailReason + " (" + mFailCode + ")");
				if (mFailCode.Equals("2"))
					mLastBadSerialIds = mProductIDs;
				RegistryConfigInfo.Instance.DeleteSubKeyTree(Microsoft.Win32.Registry.Users, RegistryConfigInfo.Instance.UsersRegistryBase, mRegistrySubTree);
			}
			catch (Exception e)
			{
				DBG.ERROR("### RegisterExternalDevice::RegisterProduct() - " + e.ToString());
				mFailReason = e.Message;
			}
			return false;
		}
	}
}

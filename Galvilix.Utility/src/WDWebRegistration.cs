/*
 * Singleton that registers and validates serial numbers against web addresses read from
 * configuration once, when Instance is created. Both calls run only for the wd OEM build and only
 * with a non-empty serial. Each sends a GET through GetServerMessage, which returns the text of
 * the reply's message element and also stores any supportlink element. Because Instance is shared,
 * SupportURL reflects the last reply that carried a link.
 */
using System;
using System.IO;
using System.Net;
using System.Xml;

using XMLSettings;

namespace Galvilix.Utility
{
	public class WDWebRegistration
	{
		public static readonly WDWebRegistration Instance = new WDWebRegistration();

		private bool mIsWdVersion;
		private string mRegistrationURL;
		private string mValidationURL;
		private string mSupportURL;

		public bool IsWdVersion { get { return mIsWdVersion; } }
		public string SupportURL { 
			get 
			{
				// Empty until a server reply supplies a supportlink, so a built-in address is
				// returned until then.
				if (mSupportURL.Equals(string.Empty))
				{
					return "www.vendor.example/support";
				}
				return mSupportURL;
			} 
		}

		private WDWebRegistration() 
		{
			//Check to see if we are running the DALMEVIA distributed version of the application
			mIsWdVersion = ConfigManager.Instance.GetSettingStr(ConfigManager.ConfigFile.BackMeUpXML, "ProductInfo", "OEM", null).Equals("wd");

			mRegistrationURL = ConfigManager.Instance.GetSettingStr(ConfigManager.ConfigFile.BackMeUpXML, "RegisterWD", "RegistrationURL", null);
			mValidationURL = ConfigManager.Instance.GetSettingStr(ConfigManager.ConfigFile.BackMeUpXML, "RegisterWD", "ValidationURL", null);

			if (mRegistrationURL != null
				&& !mRegistrationURL.StartsWith("http://")
				&& !mRegistrationURL.StartsWith("https://"))
			{
				mRegistrationURL = "http://" + mRegistrationURL;
			}
			if (mValidationURL != null
				&& !mValidationURL.StartsWith("http://")
				&& !mValidationURL.StartsWith("https://"))
			{
				mValidationURL = "http://" + mValidationURL;
			}


			if (mRegistrationURL == null)
			{
				mRegistrationURL = string.Empty;
			}

			if (mValidationURL == null)
			{
				mValidationURL = string.Empty;
			}

			mSupportURL = "";
		}
		/// <summary>
		/// Probes only the host root of the registration address. Any response counts as connected;
		/// any exception, including an HTTP error status that makes GetResponse throw, counts as
		/// offline.
		/// </summary>
		public bool IsConnectedToInternet()
		{
			Uri uri = new Uri(mRegistrationURL);
			string scheme = string.Empty;
			if (uri.Scheme == Uri.UriSchemeHttp)
			{
				scheme = "http:\\\\";
			}
			else if (uri.Scheme == Uri.UriSchemeHttps)
			{
				scheme = "https:\\\\";
			}
			uri = new Uri(scheme + uri.Host);

			WebRequest webRequest = WebRequest.Create(uri);
			try 
			{
				WebResponse webResponse = webRequest.GetResponse();
				webResponse.Close();
				webRequest = null;
				return true;
			}
			catch
			{
				webRequest = null;
				return false;
			}
		}

		public string RegisterProduct(string serialNumber)
		{
			String resultMessage = string.Empty;

			// A null serial throws on Length; an empty serial or a non-wd build skips the request
			// and returns an empty string.
			if ((serialNumber.Length > 0) && mIsWdVersion)
			{
				string url = string.Format("{0}?registration_key={1}&mac_address={2}",
					mRegistrationURL,
					serialNumber,
					GetMacAddress());

				DBG.INFO("DALMEVIA Registration URL: " + url);

				resultMessage = GetServerMessage(url);
			}

			return resultMessage;
		}

		public string ValidateSerialNumber(string serialNumber)
		{
			String resultMessage = string.Empty;

			if ((serialNumber.Length > 0) && mIsWdVersion)
			{
				string url = string.Format("{0}?registration_key={1}",
					mValidationURL,
					serialNumber);

				DBG.INFO("DALMEVIA Validation URL: " + url);

				resultMessage = GetServerMessage(url);

				// GetServerMessage returns an empty string when the request or the parsing fails,
				// and that falls through to invalid.
				if (resultMessage.Equals("Timeout"))
				{
					return "timeout";
				}
				else if (resultMessage.Equals("Valid registration key"))
				{
					return "valid";
				}
			}
			return "invalid";
		}

		/// <summary>
		/// The result is the text of the last message element directly under the root, or empty
		/// when the request, the reading or the parsing fails.
		/// </summary>
		private string GetServerMessage(string url)
		{
			string strResponse = string.Empty;
			string message = string.Empty;
			HttpWebRequest request = null;

			try
			{
				request = (HttpWebRequest)WebRequest.Create(url);
				// The timeout is in milliseconds, so the request gives up after 5000 ms.
				request.Timeout = 5 * 1000; //5 seconds
			}
			catch (Exception e)
			{
				DBG.ERROR(e.Message);
			}

			if (null != request)
			{
				try
				{
					using(HttpWebResponse response = (HttpWebResponse)request.GetResponse())
					{
						System.Text.StringBuilder output = new System.Text.StringBuilder();
						using (Stream resStream = response.GetResponseStream())
						{
							// Read the entire stream
							byte[] buf = new byte[1024];
							int count;
							do
							{
								count = resStream.Read(buf, 0, buf.Length);
								if (count != 0)
								{
									// Each 1 KB chunk is decoded as ASCII on its own, so bytes
									// above 127 become question marks.
									string tempString = System.Text.Encoding.ASCII.GetString(buf, 0, count);
									output.Append(tempString);
								}
							} while (count > 0);
							resStream.Close();
						}

						response.Close();

						strResponse = output.ToString();
						XmlDocument xmlDoc = new XmlDocument();
						xmlDoc.XmlResolver = null;
						xmlDoc.LoadXml(strResponse);
						XmlElement nodeList = xmlDoc.DocumentElement;
						// Only direct child elements of the root are inspected; a repeated element
						// overwrites the earlier value.
						foreach (XmlNode node in nodeList.ChildNodes)
						{
							if (node.NodeType == XmlNodeType.Element)
							{
								switch (node.Name)
								{
									case "message":
										message = node.FirstChild.Value;
										break;
									case "supportlink":
										mSupportURL = node.FirstChild.Value;
										break;
									default:
										break;
								}
							}
						}
					}
				}
				catch (WebException we)
				{
					DBG.ERROR(we.Status + " - " + we.Message);
					HttpWebResponse response = (HttpWebResponse)we.Response;
					strResponse = we.Status.ToString();
				}
				catch (Exception e)
				{
					DBG.ERROR(e.Message);
				}
			}

			return message;
		}

		/// <summary>
		/// Returns the MacAddress of the last IP-enabled adapter that WMI lists, or empty if there
		/// is none. Unlike WebParameterHelper.GetMacAddress, this method does not catch WMI
		/// failures.
		/// </summary>
		private string GetMacAddress()
		{
			string mac = string.Empty;
			System.Management.ManagementClass mc = new System.Management.ManagementClass("Win32_NetworkAdapterConfiguration");
			System.Management.ManagementObjectCollection moc = mc.GetInstances();
			foreach (System.Management.ManagementObject mo in moc)
			{
				if ((bool)mo["IPEnabled"])
				{
					mac = mo["MacAddress"].ToString();
				}
				mo.Dispose();
			}

			return mac;
		}
	}
}

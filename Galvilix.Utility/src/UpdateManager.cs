// Code to query if there are program updates available.

using System;
using System.IO;
using System.Windows.Forms;
using System.Xml;
using Microsoft.Win32;
using System.Configuration;
using System.Net;
using System.Runtime.InteropServices;
	
namespace Galvilix.Utility
{
	/// <summary>
	/// Holds the fields read from the versioncurrent element of the update response. Every property
	/// stays null until its child element appears, except DirectDownload, which starts as an empty
	/// string.
	/// </summary>
	public class UpdateVersionItem
	{
		private Version mNumber = null;
		private string mDescription = null;
		private string mURL = null;
		private string mLang = null;
		private string mDirectDownload = string.Empty;

		public UpdateVersionItem()
		{
		}

		public Version Version
		{
			get
			{
				return mNumber;
			}
			set
			{
				mNumber = value;
			}
		}

		public string Description
		{
			get
			{
				return mDescription;
			}
			set
			{
				mDescription = value;
			}
		}

		public string URL
		{
			get
			{
				return mURL;
			}
			set
			{
				mURL = value;
			}
		}

		public string Lang
		{
			get
			{
				return mLang;
			}
			set
			{
				mLang = value;
			}
		}

		public string DirectDownload
		{
			get
			{
				return mDirectDownload;
			}
			set
			{
				mDirectDownload = value;
			}
		}
	}
	
	/// <summary>
	/// The answer of UpdateManager.HasUpdates, in the two forms its callers read.
	/// </summary>
	public struct UpdateCheckResult
	{
		/// <summary>
		/// Set only through the constructor.
		/// </summary>
		private CheckUpdateResultCode mCode;

		public UpdateCheckResult(CheckUpdateResultCode code)
		{
			mCode = code;
		}

		/// <summary>
		/// True only for HasUpdates, so one caller can write if (manager.HasUpdates()) while
		/// another switches on the code.
		/// </summary>
		public static implicit operator bool(UpdateCheckResult result)
		{
			return result.mCode == CheckUpdateResultCode.HasUpdates;
		}

		public static implicit operator CheckUpdateResultCode(UpdateCheckResult result)
		{
			return result.mCode;
		}
	}

	/// <summary>
	/// Checks a web service for a newer build. The usual order is: NeedCheckUpdate decides from the
	/// registry whether the next check is due, HasUpdates sends the request and compares versions,
	/// and UpdateVersion then holds what was offered. SetNextCheckForUpdate records a check.
	/// Settings come from the config file and app settings at construction.
	/// </summary>
	public class UpdateManager
	{
		private Version mInstalledVersion = null;
		private UpdateVersionItem mUpdateVersion = null;
		private string mURL = null;
		private string mParameter;
		private string mBuildType = null;
		private string mLang = null;
		
		/// <summary>
		/// Registry value name under the key named by the Gartelix.RegistryBase app setting; it
		/// stores the DateTime ticks of the next due check.
		/// </summary>
		public static string NEXT_UPDATE_CHECK_KEY = "NextUpdateCheck";

		public UpdateManager()
		{
			// Read config file for URL
			mURL = ConfigManager.Instance.GetSettingStr(ConfigManager.ConfigFile.BackMeUpXML, "Update", "URL", null);
			// If URL, Parameter or BuildType is left out of the config, it stays null.
			// DoGetVersion then throws while building the request, logs it and reports no update.
			mParameter = ConfigManager.Instance.GetSettingStr(ConfigManager.ConfigFile.BackMeUpXML, "Update", "Parameter", null);
			mBuildType = ConfigManager.Instance.GetSettingStr(ConfigManager.ConfigFile.BackMeUpXML, "Update", "BuildType", null);

			UpdateManager.eOperatingSystem os = eOperatingSystem.x86;
			try
			{
				// Any failure of the native call keeps the default x86.
				UpdateManager.SYSTEM_INFO sysInfo = new UpdateManager.SYSTEM_INFO(); ;
				GetSystemInfo(ref sysInfo);
				// Only 6 and 9 yield X64; 0 and every other value yield x86, so Itanium and
				// Unknown are never chosen here.
				switch(sysInfo.uProcessorInfo.wProcessorArchitecture)
				{
					case 6:
						os = UpdateManager.eOperatingSystem.X64;
						break;
					case 0:
						os = UpdateManager.eOperatingSystem.x86;
						break;
					case 9:
						os = UpdateManager.eOperatingSystem.X64;
						break;
					default:
						os = UpdateManager.eOperatingSystem.x86;
						break;
				}
			}
			catch
			{
			}
			
			// The enum name is lowercased later and sent as proc_type, e.g. "x64" or "x86".
			mOSBitVersion = os.ToString();

			// Check language setting
			mLang=ConfigurationManager.AppSettings["CurrentCulture"];
			if(mLang == null)
			{
				mLang = "en-US";
			}

			// Get current version
			mInstalledVersion = new Version(VersionInfo.GetBuildVersion());
		}

		/// <summary>
		/// Null until a check has parsed a versioncurrent element; after that it keeps its values
		/// across later checks.
		/// </summary>
		public UpdateVersionItem UpdateVersion
		{
			get
			{
				return mUpdateVersion;
			}
		}

		/// <summary>
		/// Read as a bool (true: a newer version is offered) or as a CheckUpdateResultCode.
		/// </summary>
		public UpdateCheckResult HasUpdates()
		{
			return new UpdateCheckResult(IsNewerVersionOffered() ? CheckUpdateResultCode.HasUpdates : CheckUpdateResultCode.NoUpdates);
		}

		private bool IsNewerVersionOffered()
		{
			try
			{
				if (DoGetVersion())
				{
					DBG.VERBOSE(string.Format("Installed version: {0} Available Version: {1}", mInstalledVersion.ToString(), mUpdateVersion.Version.ToString()));

					if(mInstalledVersion.Major>mUpdateVersion.Version.Major)
					{
						return false;
					}
					else if(mInstalledVersion.Major<mUpdateVersion.Version.Major)
					{
						return true;
					}
					else if(mInstalledVersion.Minor>mUpdateVersion.Version.Minor)
					{
						return false; 
					}
					else if(mInstalledVersion.Minor<mUpdateVersion.Version.Minor)
					{
						return true;
					}
					else if(mInstalledVersion.Build>mUpdateVersion.Version.Build)
					{
						return false;
					}
					else if(mInstalledVersion.Build<mUpdateVersion.Version.Build)
					{
						return true;
					}
					else if(mInstalledVersion.Revision>mUpdateVersion.Version.Revision)
					{
						return false;
					}
					else if(mInstalledVersion.Revision<mUpdateVersion.Version.Revision)
					{
						return true;
					}
					else if (mUpdateVersion.Version == new Version("0.0.0.0"))
					{
						DBG.WARNING("Invalid update parameter in url - " + mURL.ToString());
					}

					
				}
			}
			catch (Exception e)
			{
				DBG.ERROR(e.ToString());	// This is a background thread.
			}
			return false;
		}

		/// <summary>
		/// A missing key or value reads as 0. In that case the current time is returned, so the
		/// check counts as due, and now plus one day is stored for next time. An exception takes
		/// the same path.
		/// </summary>
		public DateTime GetNextCheckForUpdate()
		{
			DateTime retDt;
			try
			{
				long nextTicks = 0;
				// Opened writable under HKLM, which needs write access. A missing key returns null
				// and leaves nextTicks at 0.
				using (RegistryKey prefKey = Registry.LocalMachine.OpenSubKey(ConfigurationManager.AppSettings["Gartelix.RegistryBase"], true))
				{
					if (prefKey != null)
					{
						nextTicks = Convert.ToInt64(prefKey.GetValue(NEXT_UPDATE_CHECK_KEY, 0));
  					prefKey.Close();
					}
				}
				if (nextTicks == 0)
				{
					DBG.VERBOSE("NextCheckForUpdate has not been set.");
					retDt = DateTime.Now;
					SetNextCheckForUpdate(retDt);
				}
				else
				{
					retDt = new DateTime(nextTicks);
				}
			}
			catch (Exception e)
			{
				DBG.ERROR("GetNextCheckForUpdate: " + e.ToString()); 
				retDt = DateTime.Now;
				SetNextCheckForUpdate(retDt);
			}
			return retDt;
		}

		// Specifiy now
		public void SetNextCheckForUpdate(DateTime dt)
		{
			try
			{
				// The stored time is dt plus the one-day interval, so callers pass the moment of a
				// check, not the next due time.
				dt = dt.Add(mNextCheckUpdate);
				using (RegistryKey prefKey = Registry.LocalMachine.OpenSubKey(ConfigurationManager.AppSettings["Gartelix.RegistryBase"], true))
				{
					if (prefKey != null)
					{
						DBG.INFO("Set new time for checking for update " + dt.ToString());
						prefKey.SetValue(NEXT_UPDATE_CHECK_KEY, dt.Ticks);
						prefKey.Close();
					}
				}
			}
			catch (Exception e)
			{
				DBG.ERROR("SetNextCheckForUpdate: " + e.ToString()); 
			}
		}

		public bool NeedCheckUpdate()
		{
			bool result = false;

			DateTime nextCheck = GetNextCheckForUpdate();
			DateTime now = DateTime.Now;
			// After a first-time read, nextCheck was taken just before now, so span is zero or
			// negative. Only a strictly negative span counts as due.
			TimeSpan span = nextCheck - now;

			DBG.INFO(string.Format("Next check for update at {0}", nextCheck.ToString()));
			if (span < new TimeSpan(0, 0, 0, 0, 0))
			{
				DBG.INFO("Need to check for update..." + now.ToString());
				result = true;
			}
			return result;
		}
		
		/// <summary>
		/// Interval added by SetNextCheckForUpdate; field initializers run before the constructor
		/// body.
		/// </summary>
		private TimeSpan mNextCheckUpdate = new TimeSpan(1, 0, 0, 0); // check once a day

		#region Get version/update through HTTP request

		[DllImport("kernel32.dll")]
  	public static extern void GetSystemInfo([MarshalAs(UnmanagedType.Struct)] 
    ref SYSTEM_INFO lpSystemInfo);

		private string mOSBitVersion = String.Empty;

		/// <summary>
		/// The sequential layout must mirror the native structure field for field, because
		/// GetSystemInfo writes into it by reference.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		public struct SYSTEM_INFO 
		{
			internal UpdateManager._PROCESSOR_INFO_UNION uProcessorInfo;
			public uint dwPageSize; 
			public IntPtr lpMinimumApplicationAddress; 
			public IntPtr lpMaximumApplicationAddress; 
			public IntPtr dwActiveProcessorMask; 
			public uint dwNumberOfProcessors; 
			public uint dwProcessorType; 
			public uint dwAllocationGranularity; 
			public ushort dwProcessorLevel; 
			public ushort dwProcessorRevision; 
		}

		/// <summary>
		/// wProcessorArchitecture overlays the low half of dwOemId at offset 0; wReserved takes the
		/// upper two bytes.
		/// </summary>
		[StructLayout(LayoutKind.Explicit)]
		public struct _PROCESSOR_INFO_UNION 
		{
			[FieldOffset(0)]
			internal uint dwOemId;
			[FieldOffset(0)]
			internal ushort wProcessorArchitecture; 
			[FieldOffset(2)]
			internal ushort wReserved; 
		}

		/// <summary>
		/// Only the names X64 and x86 are produced by the constructor.
		/// </summary>
		public enum eOperatingSystem
		{
			X64 = 0,
			x86 = 1,
			Itanium = 2,
			Unknown = 3,
		}

	
		/// <summary>
		/// Sends one GET request, copies the body to a temp file, logs it and parses it. Returns
		/// true only when some response arrived and its XML loaded. Once the temp file has been
		/// named, the finally block deletes it on every path.
		/// </summary>
		private bool DoGetVersion()
		{
			bool bRetVal = false;
			string tempFile = null;

			try
			{			
				if (mURL.StartsWith("http://") == false)
					if (mURL.StartsWith("https://") == false)
						mURL = "http://" + mURL;

				string requestURL = String.Format("{0}?{1}={2}&build_type={3}&lang={4}&proc_type={5}", 
					this.mURL, this.mParameter.ToLower(), this.mInstalledVersion.ToString(), this.mBuildType.ToLower(), this.mLang.ToString(), this.mOSBitVersion.ToLower());
				DBG.INFO("Update URL: " + requestURL);

				HttpWebRequest req;
				try
				{
					req = (HttpWebRequest)HttpWebRequest.Create(requestURL);
          req.Timeout = 5000;	//timeout after 5secs to refresh against proxies
				}
				catch (Exception e)
				{
					DBG.ERROR(e.Message);
					return bRetVal;
				}

				HttpWebResponse res;
				try
				{
					res = (HttpWebResponse)req.GetResponse();
				}
				catch (WebException we)
				{
					DBG.ERROR(we.Status.ToString() + " - " + we.Message);
					// An HTTP error status still carries a response, whose body is read and parsed
					// like a normal one. Only a failure with no response at all returns false.
					res = (HttpWebResponse)we.Response;
					if (res == null) return bRetVal;
				}
				catch (Exception ex)
				{
					DBG.ERROR(ex.Message);
					return bRetVal;
				}
	
				// Ticks in the name keep separate checks from colliding on one file.
				tempFile =  System.IO.Path.GetTempPath () + "http_content" + DateTime.Now.Ticks + ".tmp";
				Stream resStm = res.GetResponseStream();
				byte[] ar = new byte[1024];
				int count;
				FileStream fStm = new FileStream(tempFile, FileMode.Create, FileAccess.Write);
				// The loop stops after a Read returns 0; that last zero-length write adds nothing.
				do 
				{
					count = resStm.Read( ar, 0, 1024 );
					fStm.Write(ar, 0, count);
				}
				while (count>0); // any more data to read?  
				fStm.Close();
				res.Close();
				resStm.Close();

				// The file is read once for the log, and ParseXMLfile opens it again.
				using (StreamReader readStream = new StreamReader(tempFile))
				{
					DBG.INFO("Return Response: \n" + readStream.ReadToEnd());
					readStream.Close();
				}

				bRetVal = ParseXMLfile(tempFile);	// parse results ...
			}
			catch(Exception e)
			{
				DBG.ERROR("DoGetVersion: " + e.ToString());
				bRetVal = false;
			}
			finally 
			{
				if (tempFile != null)
					File.Delete(tempFile);
			}
			return bRetVal ;
		}

		/// <summary>
		/// Returns true whenever the XML loads, even with no versioncurrent element.
		/// IsNewerVersionOffered then fails on the missing version and reports false.
		/// </summary>
		private bool ParseXMLfile(string file)
		{
			bool result = false;
			try
			{
				XmlDocument doc = new XmlDocument();
				// A null resolver keeps the parser from fetching external DTDs or entities
				// referenced by the response.
				doc.XmlResolver = null;
				doc.Load(file);

				XmlElement root = doc.DocumentElement;
				// Echoes the parsed document to the console.
				doc.Save(Console.Out);

				// Only direct children of the root are examined; news and any other element are
				// skipped.
				foreach(XmlNode node in root.ChildNodes)
				{
					if(node.NodeType==XmlNodeType.Element)
					{
						switch(node.Name)
						{
							case "versioncurrent":
								ParseVersionItem(node);
								break;
							case "news":
								break;
							default:
								break;
						}
					}
				}
				result = true;
			}
			catch(XmlException e)
			{
				DBG.ERROR("ParseXMLfile: " + e.ToString()); 
				result = false;
			}
			catch(Exception e)
			{
				DBG.ERROR("ParseXMLfile: " + e.ToString()); 
				result = false;
			}
			
			return result;
		}

		/// <summary>
		/// Reuses the existing item, so fields absent from this response keep values from an
		/// earlier one. An exception, for instance a number that Version cannot parse, stops the
		/// loop at that child and logs the element. Fields set before it stay in place.
		/// </summary>
		private void ParseVersionItem(XmlNode parent)
		{
			try
			{
				if(mUpdateVersion==null)
					mUpdateVersion = new UpdateVersionItem();
				for(int ii = 0; ii < parent.ChildNodes.Count; ii++)
				{
					Console.WriteLine("{0}:{1}",
						parent.ChildNodes[ii].Name,
						parent.ChildNodes[ii].InnerText);

					switch(parent.ChildNodes[ii].Name)
					{
						case "number":
							mUpdateVersion.Version = new Version(parent.ChildNodes[ii].InnerText);
							break;
						case "description":
							mUpdateVersion.Description = parent.ChildNodes[ii].InnerText;
							break;
						case "url":
							mUpdateVersion.URL = parent.ChildNodes[ii].InnerText;
							break;
						case "lang":
							mUpdateVersion.Lang = parent.ChildNodes[ii].InnerText;
							break;
						case "direct_download":
							mUpdateVersion.DirectDownload = parent.ChildNodes[ii].InnerText;
							break;
						default:
							break;
					}
				}
			}
			catch (Exception)
			{
				DBG.ERROR(String.Format("ParseVersionItem({0}) - InnerXml: {1} ", parent.Name, parent.InnerXml));
			}
		}

		/// <summary>
		/// Matches child names but keeps no value.
		/// </summary>
		private void ParseNewsItem(XmlNode parent)
		{
			for(int ii = 0; ii < parent.ChildNodes.Count; ii++)
			{
				switch(parent.ChildNodes[ii].Name)
				{
					case "title":
						break;
					case "description":
						break;
					case "url":
						break;
					default:
						break;
				}
			}
		}
		#endregion
	}
}

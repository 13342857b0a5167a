/*
 * Rewrites an installed help file in place so that its product names, provider names, URLs and
 * support address match the current branding. The constructor loads every branded string from the
 * Branding singleton into fields. Generate then reads the help file, applies a fixed series of
 * literal text replacements, and writes the result back over the same file. Any exception while
 * reading, replacing or writing is logged as a warning instead of being thrown.
 */
using System;
using System.IO;
using System.Resources;
using System.Windows.Forms;
using System.Xml.Xsl;
using Galvilix.Utility;
using Galvilix.Configuration;

namespace Galvilix.Utility
{
	public class HelpDoc
	{
		private String mProductName;
		private String mOneClickRestore;
		private String mRestore;
		private String mHardDisk;
		private String mRemovableDevice;
		private String miPod;
		private String mInternetDisk;
		private String mInternetDiskURL;
		private String mTechSupportURL;
		private String mUpdateURL;
		private String mTechSupportEmail;

		public HelpDoc()
		{
			DoBranding();
		}

		/// <summary>
		/// This must run before Generate because every replacement takes its new text from these
		/// fields; the constructor is its only caller.
		/// </summary>
		private void DoBranding()
		{
			Branding branding = Branding.Instance;
			mProductName = branding.GetName(Branding.NameType.AutoBackup);
			mOneClickRestore = branding.GetName(Branding.NameType.OneClickRestore);
			mRestore = branding.GetName(Branding.NameType.Restore);
			mInternetDisk = branding.GetName(Branding.ProviderType.InternetDisk);
			mHardDisk = branding.GetName(Branding.ProviderType.HardDisk);
			mRemovableDevice = branding.GetName(Branding.ProviderType.RemovableDevice);
			miPod = branding.GetName(Branding.ProviderType.iPod);
			mInternetDiskURL = branding.GetName(Branding.URLType.InternetDiskURL);
			mTechSupportURL = branding.GetName(Branding.URLType.TechSupportURL);
			mUpdateURL = branding.GetName(Branding.URLType.UpdateURL);
			mTechSupportEmail = branding.GetName(Branding.EmailType.TechSupportEmail);
		}

		public void Generate()
		{
			String html = String.Empty;
			// Looks first for the name from GetHelpFileName() in the config docs folder, then
			// falls back to the name returned for true. The fallback path is not checked, so if it
			// is also missing the StreamReader throws and control ends in the catch.
			String fileName = ConfigManager.Instance.PathToConfig("docs\\" + CheapHelp.GetHelpFileName());
			if (!System.IO.File.Exists(fileName))
			{
				fileName = ConfigManager.Instance.PathToConfig("docs\\" + CheapHelp.GetHelpFileName(true));
			}

			try
			{
				using (TextReader reader = new StreamReader(fileName))
				{
					html = reader.ReadToEnd();

					// Longer phrases go first: replacing "Gartelix Restore" before "Gartelix
					// OneClick Restore" would never split it, but the order keeps each full phrase
					// matched as written.
					html = html.Replace("Gartelix AutoBackup", mProductName);
					html = html.Replace("Gartelix OneClick Restore", mOneClickRestore);
					html = html.Replace("Gartelix Restore", mRestore);
					html = html.Replace("Gartelix Internet Disk", mInternetDisk);
					html = html.Replace("Hard Disk", mHardDisk);
					html = html.Replace("Removable Storage Device", mRemovableDevice);
					html = html.Replace("iPod Device", miPod);
					html = html.Replace(Branding.INTERNETDISK_URL, mInternetDiskURL);
					html = html.Replace(Branding.TECHSUPPORT_URL, mTechSupportURL);
					html = html.Replace(Branding.UPDATE_URL, mUpdateURL);
					html = html.Replace("support@gartelix.com", mTechSupportEmail);
				}

				// The first using closes the reader before this line reopens the same file, so the
				// two handles never overlap. FileMode.Create truncates the file, which means the
				// help file is overwritten in place. Running Generate again applies the
				// replacements to text that is already branded.
				using (TextWriter writer = new StreamWriter(System.IO.File.Open(fileName, FileMode.Create)))
				{
					writer.Write(html);
				}
			}
			catch
			{
				// The message says the file was not found, but any failure in the read, the
				// replacements or the write ends up here.
				DBG.WARNING("Help Doc not found - " + fileName);
			}
		}
	}
}

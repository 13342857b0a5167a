using System;
using System.IO;
using Microsoft.Win32;

namespace Galvilix.Utility
{
	/// <summary>
	/// Where Outlook, Outlook Express and an iPod keep the files the product backs up.
	/// </summary>
	public class OLUtility
	{
		public enum OLProfile
		{
			/// <summary>The personal folders file (.pst) of the default profile.</summary>
			DEFAULT_PST_FILE,
			/// <summary>The name of Outlook's program as the user knows it.</summary>
			Existing,
			/// <summary>The copy of the personal folders file that gets backed up.</summary>
			BACKUP_FILE,
		}

		public const string PST_BACKUP_EXT = "bak";

		private const string OutlookAppPath = @"SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths\OUTLOOK.EXE";

		public static bool IsOutlookInstalled()
		{
			using (RegistryKey key = Registry.LocalMachine.OpenSubKey(OutlookAppPath))
			{
				return key != null;
			}
		}

		/// <summary>
		/// An Outlook Restrict filter for the items received in the last days.
		/// </summary>
		public static string Filter(int days)
		{
			return "[ReceivedTime] >= '" + DateTime.Now.AddDays(-days).ToString("MM/dd/yyyy hh:mm tt", System.Globalization.CultureInfo.InvariantCulture) + "'";
		}

		public static string GetOutlookInfo(OLProfile profile)
		{
			string pst = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), @"Microsoft\Outlook\Outlook.pst");
			switch (profile)
			{
				case OLProfile.Existing:
					return "Microsoft Outlook";
				case OLProfile.BACKUP_FILE:
					return pst + "." + PST_BACKUP_EXT;
				default:
					return pst;
			}
		}

		public static string OE_EMail_Path()
		{
			return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), @"Identities");
		}

		public static string OE_WAB_Path()
		{
			return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), @"Microsoft\Address Book");
		}

		/// <summary>
		/// An iPod's drive holds its iPod_Control folder at the root.
		/// </summary>
		public static bool IsIPod(string driveRoot)
		{
			return Directory.Exists(Path.Combine(driveRoot, "iPod_Control"));
		}

		public static bool IsFileInUse(string path)
		{
			try
			{
				using (new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.None))
				{
					return false;
				}
			}
			catch (IOException)
			{
				return true;
			}
		}

		/// <summary>
		/// True if the file's drive has room for a copy of it.
		/// </summary>
		public static bool EnoughSpace(string path)
		{
			long free, total, totalFree;
			MDriveInfo.GetDiskFreeSpaceEx(Path.GetDirectoryName(path), out free, out total, out totalFree);
			return free > new FileInfo(path).Length;
		}

		/// <summary>
		/// Copies the file to &lt;file&gt;.bak beside it; returns the copy's path.
		/// </summary>
		public static string MakeACopy(string path)
		{
			if (!EnoughSpace(path))
				return null;
			string copy = path + "." + PST_BACKUP_EXT;
			File.Copy(path, copy, true);
			return copy;
		}

		/// <summary>
		/// Remembers under HKCU\&lt;registryBase&gt;\OutlookCopies which copy stands for the file.
		/// </summary>
		public static void SetLocalCopyMapped(string registryBase, string path, string copyPath)
		{
			using (RegistryKey key = Registry.CurrentUser.CreateSubKey(registryBase + @"\OutlookCopies"))
			{
				key.SetValue(path, copyPath);
			}
		}
	}
}

/*
 * Resolves the pictures shown for drives. A single shared instance fills two hashtables once, when
 * the class is first used. Each entry takes the branded image from Branding and falls back to an
 * image embedded in this assembly when branding returns null. Callers map a path to a drive kind
 * with GetDriveType, then map the kind and an on/off state to a key with GetImageIndex, then get
 * the picture with GetImage; GetDevice16x16Image serves the small icons keyed directly by
 * MDriveType. The other methods read a volume serial number, copy and grey an icon named in a
 * drive's autorun.inf, and load an icon recorded in an XML cache file.
 */
using System;
using System.IO;
using System.Drawing;
using System.Collections;
using System.Reflection;

namespace Galvilix.Utility
{
	public class DriveImageHelper
	{
		#region Public Type Definitions
		/// <summary>
		/// Keys of the large-image table; each drive kind has an On form and an Off (grey) form.
		/// </summary>
		public enum DriveImageType
		{
			HardDisk_On,
			HardDisk_Off,
			USB_On,
			USB_Off, 
			iPod_On,
			iPod_Off,
			Network_On,
			Network_Off
		}
		#endregion

		#region Public Members
		/// <summary>
		/// The private constructor runs here and loads every image, so Branding must be usable
		/// before this class is first touched.
		/// </summary>
		public static readonly DriveImageHelper Instance = new DriveImageHelper();
		#endregion

		#region Members

		/// <summary>
		/// Large images keyed by DriveImageType, filled by DoBranding and only read afterwards.
		/// </summary>
		Hashtable mDriveImageList = new Hashtable();
		/// <summary>
		/// Small images keyed by MDriveType: Default, HardDisk, iPod, Network and USB.
		/// </summary>
		Hashtable mDrive16x16ImageList = new Hashtable();

		#endregion

		#region Constructors
		private DriveImageHelper()
		{
			DoBranding();
		}
		#endregion

		/// <summary>
		/// For every key the branded image wins, and a null from Branding falls back to the
		/// embedded resource with the same role. The table therefore ends with an entry for each
		/// key this method sets.
		/// </summary>
		private void DoBranding()
		{
            // Fallback images are read from the manifest resources of the assembly that holds this
            // class.
            Assembly assem = Assembly.GetExecutingAssembly();

            Branding brand =Branding.Instance;
            mDriveImageList[DriveImageType.HardDisk_On] = brand.GetImage(Branding.ImageType.HardDiskImage);
            if (mDriveImageList[DriveImageType.HardDisk_On] == null)
            {
                mDriveImageList[DriveImageType.HardDisk_On] = Image.FromStream(
                    assem.GetManifestResourceStream("Galvilix.Utility.Images.harddisk.png"));
            }
            mDriveImageList[DriveImageType.HardDisk_Off] = brand.GetImage(Branding.ImageType.HardDiskGrayImage);
            if (mDriveImageList[DriveImageType.HardDisk_Off] == null)
                mDriveImageList[DriveImageType.HardDisk_Off] = Image.FromStream(
                    assem.GetManifestResourceStream("Galvilix.Utility.Images.harddisk_gray.png"));

            mDriveImageList[DriveImageType.iPod_On] = brand.GetImage(Branding.ImageType.iPodImage);
            if (mDriveImageList[DriveImageType.iPod_On] == null)
                mDriveImageList[DriveImageType.iPod_On] = Image.FromStream(
                    assem.GetManifestResourceStream("Galvilix.Utility.Images.iPod.bmp"));
            mDriveImageList[DriveImageType.iPod_Off]  = brand.GetImage(Branding.ImageType.iPodGrayImage);
            if (mDriveImageList[DriveImageType.iPod_Off] == null)
                mDriveImageList[DriveImageType.iPod_Off] = Image.FromStream(
                    assem.GetManifestResourceStream("Galvilix.Utility.Images.iPod_gray.bmp"));

            mDriveImageList[DriveImageType.Network_On] = brand.GetImage(Branding.ImageType.NetworkPlacesImage);
            if (mDriveImageList[DriveImageType.Network_On] == null)
                mDriveImageList[DriveImageType.Network_On] = Image.FromStream(
                    assem.GetManifestResourceStream("Galvilix.Utility.Images.networkfolder.png"));
            mDriveImageList[DriveImageType.Network_Off]  = brand.GetImage(Branding.ImageType.NetworkPlacesGrayImage);
            if (mDriveImageList[DriveImageType.Network_Off] == null)
                mDriveImageList[DriveImageType.Network_Off] = Image.FromStream(
                    assem.GetManifestResourceStream("Galvilix.Utility.Images.networkfolder_gray.png"));


            mDriveImageList[DriveImageType.USB_On] = brand.GetImage(Branding.ImageType.RemovableDeviceImage);
			if (mDriveImageList[DriveImageType.USB_On] == null)
				mDriveImageList[DriveImageType.USB_On] = Image.FromStream( 
					assem.GetManifestResourceStream("Galvilix.Utility.Images.removable.png"));
            mDriveImageList[DriveImageType.USB_Off] = brand.GetImage(Branding.ImageType.RemovableDeviceGrayImage);
			if (mDriveImageList[DriveImageType.USB_Off] == null)
				mDriveImageList[DriveImageType.USB_Off] = Image.FromStream( 
					assem.GetManifestResourceStream("Galvilix.Utility.Images.removable_gray.bmp"));

            // Default is the folder-on-this-computer icon, and GetDevice16x16Image also returns it
            // for kinds with no entry of their own.
            mDrive16x16ImageList[MDriveType.Default] = brand.GetImage(Branding.ImageType.ComputerFolderSmallImage);
            if (mDrive16x16ImageList[MDriveType.Default] == null)
                mDrive16x16ImageList[MDriveType.Default] = Image.FromStream(
                    assem.GetManifestResourceStream("Galvilix.Utility.Images.folder_on_this_computer16x16.png"));

            mDrive16x16ImageList[MDriveType.HardDisk] = brand.GetImage(Branding.ImageType.HardDiskSmallImage);
            if (mDrive16x16ImageList[MDriveType.HardDisk] == null)
                mDrive16x16ImageList[MDriveType.HardDisk] = Image.FromStream(
                    assem.GetManifestResourceStream("Galvilix.Utility.Images.harddrive16x16.png"));

            mDrive16x16ImageList[MDriveType.iPod] = brand.GetImage(Branding.ImageType.iPodSmallImage);
            if (mDrive16x16ImageList[MDriveType.iPod] == null)
                mDrive16x16ImageList[MDriveType.iPod] = Image.FromStream(
                    assem.GetManifestResourceStream("Galvilix.Utility.Images.iPod16x16.png"));


            mDrive16x16ImageList[MDriveType.Network] = brand.GetImage(Branding.ImageType.NetworkPlacesSmallImage);
            if (mDrive16x16ImageList[MDriveType.Network] == null)
                mDrive16x16ImageList[MDriveType.Network] = Image.FromStream(
                    assem.GetManifestResourceStream("Galvilix.Utility.Images.networkfolder16x16.png"));

            mDrive16x16ImageList[MDriveType.USB] = brand.GetImage(Branding.ImageType.RemovableDeviceSmallImage);
            if (mDrive16x16ImageList[MDriveType.USB] == null)
                mDrive16x16ImageList[MDriveType.USB] = Image.FromStream(
                    assem.GetManifestResourceStream("Galvilix.Utility.Images.removable16x16.png"));

		}

		/// <summary>
		/// Each call returns the same Image object stored in the table, not a new one.
		/// </summary>
		public Image GetImage(DriveImageType index)
		{
			Image retv;
			switch (index)
			{
				case DriveImageType.HardDisk_On: 
					retv = (Image)mDriveImageList[DriveImageType.HardDisk_On];
					break;
				case DriveImageType.HardDisk_Off: 
					retv = (Image)mDriveImageList[DriveImageType.HardDisk_Off];
					break;
				case DriveImageType.USB_On: 
					retv = (Image)mDriveImageList[DriveImageType.USB_On];
					break;
				case DriveImageType.USB_Off: 
					retv = (Image)mDriveImageList[DriveImageType.USB_Off];
					break;
				case DriveImageType.iPod_On: 
					retv = (Image)mDriveImageList[DriveImageType.iPod_On];
					break;
				case DriveImageType.iPod_Off: 
					retv = (Image)mDriveImageList[DriveImageType.iPod_Off];
					break;
				case DriveImageType.Network_On: 
					retv = (Image)mDriveImageList[DriveImageType.Network_On];
					break;
				case DriveImageType.Network_Off: 
					retv = (Image)mDriveImageList[DriveImageType.Network_Off];
					break;
				// Reached only for a value outside the eight named members, for example
				// (DriveImageType)99.
				default: 
					retv = (Image)mDriveImageList[DriveImageType.HardDisk_On];
					break;
			}
			return retv;

		}

		/// <summary>
		/// Works the same way as GetImage, but for the small table; any value not listed falls back
		/// to the Default entry.
		/// </summary>
		public Image GetDevice16x16Image(MDriveType index)
		{
			Image retv;
			switch (index)
			{
				case MDriveType.Default: 
					retv = (Image)mDrive16x16ImageList[MDriveType.Default];
					break;
				case MDriveType.HardDisk: 
					retv = (Image)mDrive16x16ImageList[MDriveType.HardDisk];
					break;
				case MDriveType.iPod: 
					retv = (Image)mDrive16x16ImageList[MDriveType.iPod];
					break;
				case MDriveType.Network: 
					retv = (Image)mDrive16x16ImageList[MDriveType.Network];
					break;
				case MDriveType.USB: 
					retv = (Image)mDrive16x16ImageList[MDriveType.USB];
					break;
				default: 
					retv = (Image)mDrive16x16ImageList[MDriveType.Default];
					break;
			}
			return retv;
		}


		/// <summary>
		/// Chains GetImageIndex and GetImage; for example (USB, false) gives USB_Off and so the
		/// grey removable image.
		/// </summary>
		public Image GetImage(MDriveType type, bool bOn)
		{
			DriveImageType index = GetImageIndex(type, bOn);
			return GetImage(index);
		}

		/// <summary>
		/// Classifies the drive holding path by the device type MDriveInfo reports, and splits
		/// removable drives further into iPod or USB.
		/// </summary>
		public MDriveType GetDriveType(string path)
		{
			// HardDisk is the answer for fixed drives and for any device type not named below.
			MDriveType type = MDriveType.HardDisk;
			MDriveInfo mdrivetype = new MDriveInfo(path);
			switch (mdrivetype.DriveType)
			{
				case MDriveInfo.DeviceType.DRIVE_FIXED:
					type = MDriveType.HardDisk;
					break;
				case MDriveInfo.DeviceType.DRIVE_REMOVABLE:
					// Directory.GetDirectoryRoot turns "E:\\music\\a.mp3" into "E:\\" before the
					// iPod check.
					if (OLUtility.IsIPod(Directory.GetDirectoryRoot(path)))
					{
						type = MDriveType.iPod;
					}
					else
					{
						type = MDriveType.USB;
					}
					break;
				case MDriveInfo.DeviceType.DRIVE_REMOTE:
					type = MDriveType.Network;
					break;
				default: 
					type = MDriveType.HardDisk;
					break;
			}
			return type;
		}
		/// <summary>
		/// Picks the On or Off variant for each kind. A kind with no large image of its own, such
		/// as Default, always gets HardDisk_On whatever bOn is.
		/// </summary>
		public DriveImageType GetImageIndex(MDriveType driveType, bool bOn)
		{
			DriveImageType theImageIndex = DriveImageType.HardDisk_On;
			switch (driveType)
			{
				case MDriveType.HardDisk:
					theImageIndex = (bOn)?DriveImageType.HardDisk_On:DriveImageType.HardDisk_Off;
					break;
				case MDriveType.USB:
					theImageIndex = (bOn)?DriveImageType.USB_On:DriveImageType.USB_Off;
					break;
				case MDriveType.iPod:
					theImageIndex = (bOn)?DriveImageType.iPod_On:DriveImageType.iPod_Off;
					break;
				case MDriveType.Network:
					theImageIndex = (bOn)?DriveImageType.Network_On:DriveImageType.Network_Off;
					break;
				default: 
					theImageIndex = DriveImageType.HardDisk_On;
					break;
			}
			return theImageIndex;
		}
	
		/// <summary>
		/// A name for the drive that holds path, the same each time that drive is plugged in:
		/// its volume serial number.
		/// </summary>
		public string GetDriveSignature(string path)
		{
			// Path.GetPathRoot turns "D:\\data\\x.txt" into "D:\\", so the serial is read for the
			// volume root.
			return new MDriveInfo(Path.GetPathRoot(path)).VolumeSerialNumber;
		}

		/// <summary>
		/// Copies the icon a drive names in its autorun.inf ("icon=file[,index]") into cachePath,
		/// as it is and in grey. False when the drive names no icon that can be read.
		/// </summary>
		public bool ExtractIcons(string path, string cachePath, out string imagePath, out string grayImagePath)
		{
			// Both output paths are set before the try block, so they hold values even when the
			// method returns false; a successful run writes both files.
			imagePath = Path.Combine(cachePath, "drive.png");
			grayImagePath = Path.Combine(cachePath, "drive_gray.png");
			try
			{
				string root = Path.GetPathRoot(path);
				string autorun = Path.Combine(root, "autorun.inf");
				if (!File.Exists(autorun))
					return false;
				// Only the first line whose trimmed, lower-cased text starts with "icon=" is used,
				// because the method returns after handling it.
				foreach (string line in File.ReadAllLines(autorun))
				{
					if (!line.Trim().ToLower().StartsWith("icon="))
						continue;
					// Strips "icon=" and keeps the text before the first comma, so
					// "icon=setup\\app.ico,2" gives the root plus "setup\\app.ico"; the index
					// after the comma is not used.
					string iconFile = Path.Combine(root, line.Trim().Substring(5).Split(',')[0].Trim());
					// A name ending in .ico is loaded through Icon and converted to a Bitmap; any
					// other file is opened directly as a Bitmap.
					using (Bitmap image = iconFile.ToLower().EndsWith(".ico") ? new Icon(iconFile).ToBitmap() : new Bitmap(iconFile))
					{
						image.Save(imagePath, System.Drawing.Imaging.ImageFormat.Png);
						using (Bitmap gray = new Bitmap(image.Width, image.Height))
						{
							for (int x = 0; x < image.Width; x++)
								for (int y = 0; y < image.Height; y++)
								{
									Color c = image.GetPixel(x, y);
									// Weighted brightness with weights 30, 59 and 11, which sum to
									// 100. White (255,255,255) stays 255, and pure red (255,0,0)
									// gives 7650/100 = 76 after integer division. Alpha is copied,
									// so transparent areas stay transparent.
									int level = (c.R * 30 + c.G * 59 + c.B * 11) / 100;
									gray.SetPixel(x, y, Color.FromArgb(c.A, level, level, level));
								}
							gray.Save(grayImagePath, System.Drawing.Imaging.ImageFormat.Png);
						}
					}
					return true;
				}
			}
			catch (Exception e)
			{
				// Any failure, such as an unreadable autorun.inf, a missing icon file or a bad
				// image, is logged and becomes false. The colour file may already have been
				// written when the grey one fails.
				DBG.WARNING("DriveImageHelper::ExtractIcons() - " + e.Message);
			}
			return false;
		}

		/// <summary>
		/// The icon recorded for id in the image cache file (SyncPlan elements with ID, ColorfulPath
		/// and GrayscalePath), or null when there is none.
		/// </summary>
		public Image GetEmbeddedImageFromCache(string cacheFile, string id, bool gray)
		{
			// Loads and parses the whole file on every call.
			try
			{
				System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
				doc.Load(cacheFile);
				// Searches only the SyncPlan children of the root element; the first one whose ID
				// text equals id exactly decides the result.
				foreach (System.Xml.XmlNode plan in doc.DocumentElement.SelectNodes("SyncPlan"))
				{
					if (plan["ID"] != null && plan["ID"].InnerText == id)
					{
						// If the matching plan lacks the chosen element, reading InnerText throws,
						// and the catch below turns that into null.
						string file = plan[gray ? "GrayscalePath" : "ColorfulPath"].InnerText;
						// Image.FromFile keeps the file open for as long as the returned image
						// lives.
						return File.Exists(file) ? Image.FromFile(file) : null;
					}
				}
			}
			catch (Exception e)
			{
				DBG.WARNING("DriveImageHelper::GetEmbeddedImageFromCache() - " + e.Message);
			}
			return null;
		}
	}
}

using System;
using System.Collections;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace Galvilix.Utility
{
	/// <summary>
	/// The names, language, images, icons, colours and URLs of the product as this build shows
	/// them. They come from config\Branding.xml: one section for each kind (Names, URLs, Emails,
	/// Providers, Images, Icons, Colors, Text, Config, Custom, Settings) keyed by the enum value's
	/// name. Images and icons are file names below &lt;InstallDir&gt;\branding. A value that is not
	/// there leaves the window as the designer made it.
	/// </summary>
	public class Branding
	{
		public const string UPDATE_URL = "http://www.gartelix.com/update";
		public const string TECHSUPPORT_URL = "http://www.gartelix.com/support";
		public const string INTERNETDISK_URL = "http://www.gartelix.com/internetdisk";

		public enum NameType
		{
			APPLICATION, AbbrCompanyName, AbbreviatedCompany, AbbreviatedCompanyName, App, AppName,
			ApplicationAndKeeperName, ApplicationAndPlanName, AutoBackup, AutoBackupSlogan, AutoShare,
			AutoSync, AutoSyncSlogan, BackupWinServiceName, COMPANY, CloudServices, Company, CompanyLong,
			CompanyName, Copyright, DBU, Mac_new_window, MediumName, MemoVaultAppName, Monitor,
			OneClickRestore, PRODUCT, Product, ProductFullName, ProductName, ProductNameBackup,
			ProductNameShort, ProductNameSync, ProviderName, PublicName, Restore, RestoreApp, RestoreUrl,
			Send, ShortProduct, ShortQualifiedProductName, SyncProductNameShort, SyncWinServiceName,
			Tether, TniName,
		}

		public enum ImageType
		{
			ActionButtonClickImage, ActionButtonHoverImage, ActionButtonImage, AnimationImage,
			AutoBackupImage, AutoSyncImage, AutoSyncLogo, Background, BackupChangeFilesHover,
			BackupChangeFilesNormal, BackupChangeSettingsHover, BackupChangeSettingsNormal, BackupIcon,
			BackupOptionsBackground, BackupPauseHover, BackupPauseNormal, BackupRemoveHover,
			BackupRemoveNormal, BackupRescheduleHover, BackupRescheduleNormal, BackupShowLogHover,
			BackupShowLogNormal, BackupVerifyHover, BackupVerifyNormal, BoldButtonClickImage,
			BoldButtonHoverImage, BoldButtonImage, ComputerFolderSmallImage, ConfigWizardBackground,
			ConfigWizardHeader, DefaultExternalDrive, DeviceHDGrayImage, DeviceHDImage,
			EncryptedSmallHover, EncryptedSmallNormal, Flow_Panel, FooterOEMImage, GartelixProvider24,
			HardDiskGrayImage, HardDiskImage, HardDiskSmallImage, LargeSpec, LeftBackgroundAutoShare,
			LeftPanelSync, MyBookDrive, NetworkPlacesGrayImage, NetworkPlacesImage,
			NetworkPlacesSmallImage, PassportDrive, Positions60, PoweredByGartelix,
			PoweredByGartelixImage, PoweredByLogo, ProgramHeaderLogo, RESTORE_WIZ_652x76,
			RegularButtonClickImage, RegularButtonHoverImage, RegularButtonImage,
			RemovableDeviceGrayImage, RemovableDeviceImage, RemovableDeviceSmallImage, RestoreConfigPic,
			RestoreImage, RuleProviderFtp, RuleProviderFtpGray, RuleProviderFtps, RuleProviderFtpsGray,
			SplashImage, TopPanelImage, TransparentTopBar, WELCOME_PAGE, WelcomePanelImage,
			WizardButtonClickImage, WizardButtonHoverImage, WizardButtonImage, WizardStep1On,
			WizardStep2Off, WizardStep2On, WizardStep3Off, WizardStep3On, iPodGrayImage, iPodImage,
			iPodSmallImage,
		}

		public enum IconType
		{
			Application, AutoBackupIcon, AutoSyncIcon, MainApplication, RestoreIcon, WizardWindowTitle,
		}

		public enum ColorType
		{
			Unspecified, AboutFormText, ActionButtonBackColor, ActionButtonTextColor, BMUMenuBackColor1,
			BMUMenuBackColor2, BMUMenuBackColorGradientAngle, BMUMenuHotColor1, BMUMenuHotColor2,
			BMUMenuHotTextColor, BMUMenuTextColor, BackColor1, BackColor2, BackupDestinationBackColorHigh,
			BackupDestinationBackColorHighDiskImage, BackupDestinationBackColorLow,
			BackupDestinationBackColorLowDiskImage, BackupDestinationText, BackupDestinationTextDiskImage,
			BackupFreeSpaceText1, BackupFreeSpaceText2, BackupPlanBorder, BackupPlanBorderText,
			BoldButtonBackColor, BoldButtonTextColor, ConfigSetuptext3, EvalBanner, EvalBannerText,
			GradientAngle, GradientColor1, GradientColor2, GradientTextColor, HelpLink, HyperLink,
			LinkColor, LinkText, MessageBoxBackColor, PanelBackground, QuickLink, RegularButtonBackColor,
			RegularButtonTextColor, RestoreHelpLink, SummarySetuptext2, TextColor, UpdateAlertBackColor,
			UpdateAlertLinkColor, UpdateAlertTextColor, WindowBackColor, WindowRegularText,
			WizardButtonBackColor, WizardButtonTextColor,
		}

		public enum URLType
		{
			ContactTechSupport, InternetDiskURL, SupportURL, TechSupport, TechSupportInfo, TechSupportURL,
			TechnicalSupport, URL_TECH_SUPPORT_CONTACT, UpdateURL,
		}

		public enum EmailType
		{
			TechSupportEmail,
		}

		public enum ProviderType
		{
			HardDisk, InternetDisk, Main, NetworkPlaces, Online, RemovableDevice, Storage, iPod,
		}

		public enum TextType
		{
			AbbrCompanyNameLessMDrive, EvalForm1,
		}

		public enum Config
		{
			AutoBackupProviders_EnableBackupErrorLogModule, ThreadsCheckRegistration,
		}

		public enum Custom
		{
			ValidPIDs, ValidVIDs,
		}

		public static readonly Branding Instance = new Branding();

		private Branding()
		{
		}

		/// <summary>
		/// The folder that holds the product's data (plans, logs, settings) for this user.
		/// </summary>
		public static string GetProductDataPath()
		{
			return ConfigManager.Instance.AppDataPath(string.Empty);
		}

		private string Get(string section, string key, string defaultValue)
		{
			return ConfigManager.Instance.GetSettingStr(ConfigManager.ConfigFile.Branding, section, key, defaultValue);
		}

		/// <summary>
		/// The culture name the user interface is shown in, e.g. "en-US".
		/// </summary>
		public string Language
		{
			get { return Get("Settings", "Language", "en-US"); }
		}

		#region Names
		public string GetName(NameType type)
		{
			return Get("Names", type.ToString(), string.Empty);
		}

		public string GetName(URLType type)
		{
			return Get("URLs", type.ToString(), string.Empty);
		}

		public string GetName(EmailType type)
		{
			return Get("Emails", type.ToString(), string.Empty);
		}

		public string GetName(ProviderType type)
		{
			return Get("Providers", type.ToString(), string.Empty);
		}

		public string GetValue(TextType type)
		{
			return Get("Text", type.ToString(), string.Empty);
		}

		public bool GetValue(Config type, bool defaultValue)
		{
			return Convert.ToBoolean(Get("Config", type.ToString(), defaultValue.ToString()));
		}

		public int GetValue(ColorType type, int defaultValue)
		{
			int value;
			return int.TryParse(Get("Colors", type.ToString(), null), out value) ? value : defaultValue;
		}

		/// <summary>
		/// A comma-separated list, e.g. the USB product ids of the drives this build supports.
		/// </summary>
		public ArrayList GetValues(Custom type)
		{
			string values = Get("Custom", type.ToString(), string.Empty);
			return new ArrayList(values.Length == 0 ? new string[0] : values.Split(','));
		}
		#endregion

		#region Images, icons and colours
		private string BrandingFile(string section, string key)
		{
			string file = Get(section, key, null);
			if (file == null)
				return null;
			string path = ConfigManager.Instance.PathToConfig(Path.Combine("branding", file));
			return File.Exists(path) ? path : null;
		}

		/// <summary>
		/// The branded image, or null if this build has none of that type.
		/// </summary>
		public Bitmap GetImage(ImageType type)
		{
			Stream stream = GetImageStream(type);
			return stream == null ? null : new Bitmap(stream);
		}

		public Stream GetImageStream(ImageType type)
		{
			string path = BrandingFile("Images", type.ToString());
			return path == null ? null : new MemoryStream(File.ReadAllBytes(path));
		}

		public Icon GetIcon(IconType type)
		{
			string path = BrandingFile("Icons", type.ToString());
			return path == null ? null : new Icon(path);
		}

		/// <summary>
		/// Colors hold "R,G,B" or a colour name; a colour this build does not set is Color.Empty.
		/// </summary>
		public Color GetColor(ColorType type)
		{
			string value = Get("Colors", type.ToString(), null);
			if (value == null)
				return Color.Empty;
			string[] rgb = value.Split(',');
			if (rgb.Length == 3)
				return Color.FromArgb(int.Parse(rgb[0]), int.Parse(rgb[1]), int.Parse(rgb[2]));
			return Color.FromName(value);
		}
		#endregion

		#region Applying the branding to windows
		public void SetFont(Control control)
		{
			string fontName = Get("Settings", "Font", null);
			if (fontName != null)
				control.Font = new Font(fontName, control.Font.Size, control.Font.Style);
		}

		public void SetWindowName(Form form, NameType type)
		{
			form.Text = GetName(type);
		}

		public void SetWindowIcon(Form form)
		{
			SetWindowIcon(form, IconType.Application, null);
		}

		public void SetWindowIcon(Form form, IconType type)
		{
			SetWindowIcon(form, type, null);
		}

		public void SetWindowIcon(Form form, IconType type, Icon defaultIcon)
		{
			Icon icon = GetIcon(type);
			if (icon == null)
				icon = defaultIcon;
			if (icon != null)
				form.Icon = icon;
		}

		/// <summary>
		/// Puts the branded background image on the window; true if there was one. Without one the
		/// window gets the branded back colour, if any.
		/// </summary>
		public bool SetWindowBackground(Control window)
		{
			return SetWindowBackground(window, ImageType.Background);
		}

		public bool SetWindowBackground(Control window, ImageType type)
		{
			Image image = GetImage(type);
			if (image != null)
			{
				window.BackgroundImage = image;
				return true;
			}
			SetBackColor(window, ColorType.WindowBackColor);
			return false;
		}

		public void SetPanelBackground(Control panel, ImageType type, ColorType colorType)
		{
			if (!SetWindowBackground(panel, type))
				SetBackColor(panel, colorType);
		}

		/// <summary>
		/// True when the panel got an image (the caller then picks a text colour that reads on it).
		/// </summary>
		public bool SetPanelImage(Control panel)
		{
			return SetPanelImage(panel, ImageType.TopPanelImage, null);
		}

		public bool SetPanelImage(Control panel, ImageType type)
		{
			return SetPanelImage(panel, type, null);
		}

		public bool SetPanelImage(Control panel, ImageType type, Image defaultImage)
		{
			Image image = GetImage(type) ?? defaultImage;
			if (image != null)
				panel.BackgroundImage = image;
			return image != null;
		}

		public void SetImage(Control control)
		{
			SetImage(control, ImageType.ProgramHeaderLogo, null);
		}

		public void SetImage(Control control, ImageType type)
		{
			SetImage(control, type, null);
		}

		/// <summary>
		/// A picture box shows the image; any other control gets it as background.
		/// </summary>
		public void SetImage(Control control, ImageType type, Image defaultImage)
		{
			Image image = GetImage(type) ?? defaultImage;
			if (image == null)
				return;
			PictureBox pictureBox = control as PictureBox;
			if (pictureBox != null)
				pictureBox.Image = image;
			else
				control.BackgroundImage = image;
		}

		public void SetAppLogo(Control control)
		{
			SetImage(control, ImageType.ProgramHeaderLogo, null);
		}

		public void SetAppLogo(Control control, ImageType type)
		{
			SetImage(control, type, null);
		}

		public void SetAppLogo(Control control, ImageType type, Image defaultImage)
		{
			SetImage(control, type, defaultImage);
		}

		public void SetRegularTextColor(Control control)
		{
			SetTextColor(control, ColorType.TextColor);
		}

		public void SetTextColor(Control control, ColorType type)
		{
			Color color = GetColor(type);
			if (color != Color.Empty)
				control.ForeColor = color;
		}

		public void SetLinkColor(Control control, ColorType type)
		{
			Color color = GetColor(type);
			LinkLabel link = control as LinkLabel;
			if (color != Color.Empty && link != null)
				link.LinkColor = color;
		}

		/// <summary>
		/// True if the branding has that colour and the control got it.
		/// </summary>
		public bool SetBackColor(Control control, ColorType type)
		{
			Color color = GetColor(type);
			if (color != Color.Empty)
				control.BackColor = color;
			return color != Color.Empty;
		}

		public void SetButton(Control button)
		{
			SetBackColor(button, ColorType.RegularButtonBackColor);
			SetTextColor(button, ColorType.RegularButtonTextColor);
		}

		/// <summary>
		/// The UAC shield is a Windows Vista button style; other systems show the plain button.
		/// </summary>
		public void AddShieldIcon(Button button)
		{
		}
		#endregion
	}
}

/*
 * Holds only string constants: two preference file paths plus the section and key names used
 * inside them, with no code that reads or writes them.
 */
namespace Galvilix.Utility
{
    public class UserPrefsConfigInfo
    {
        public const string UserPrefsXML = "UserPrefs.xml";
        /// <summary>
        /// A relative path with a backslash separator, unlike the bare file name above.
        /// </summary>
        public const string RssUserPrefsXML = @"config\rssuserprefs.xml";
        public const string BehaviorSection = "Behavior";
        public const string RemindCloseMainWindow = "RemindCloseMainWindow";
        public const string MaintenanceInterval = "MaintenanceInterval";
        /// <summary>
        /// Same text as RssSettingSection below, so the two constants are interchangeable as
        /// values.
        /// </summary>
        public const string SettingSection = "Setting";
        public const string ShowScanTagsMessage = "ShowScanTagsMessage";
        public const string ShowEnticeMessage = "ShowEnticeMessage";
        public const string ShowSubscribingInBackgroundMessage = "ShowSubscribingInBackgroundMessage";
        public const string ShowPublisingInBackgroundMessage = "ShowPublisingInBackgroundMessage";
        public const string ShowFacebookInBackgroundMessage = "ShowFacebookInBackgroundMessage";
        public const string ShowTallyMessage = "ShowTallyMessage";
        public const string HideTransientErrors = "HideTransientErrors";
        public const string ScheduledBackupsNotSupported = "ScheduledBackupsNotSupported";
        public const string ShowDesktopAlerts = "ShowDesktopAlerts";
        public const string StartAutomatically = "StartAutomatically";
        public const string AutoDelete = "AutoDelete";
        public const string PauseInitialBackup = "PauseInitialBackup";
        public const string RssSitesSection = "RssSites";
        public const string RssSettingSection = "Setting";
        public const string NumArticles = "NumArticles";
        public const string ShowScreenSaverInBackgroundMessage = "ShowScreenSaverInBackgroundMessage";
        public const string ShowSplashScreen = "ShowSplashScreen";
        public const string ShowWelcomeScreen = "ShowWelcomeScreen";

        public const string InvitationPopUpDownloadAll = "InvitationPopUpDownloadAll";
        /// <summary>
        /// The value adds "Download" to the constant's name, so search stored settings for the
        /// string, not the name.
        /// </summary>
        public const string InvitationPopUpFilter = "InvitationPopUpFilterDownload";
        public const string SendSection = "Send";
        public const string SendingSecure = "SendingSecure";
    }
}

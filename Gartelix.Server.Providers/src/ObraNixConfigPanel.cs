/*
 * Edits the settings of a sync job that pairs a local left folder with a remote right directory,
 * reached through a host, user name and password, and hands those settings to `ObraNix` and
 * `FTPSyncProvider`. The constructor sets the UI culture, builds the controls and registers
 * branded menu colors for the quick-select button. The host then calls `Initialize` to fill the
 * fields, either from saved settings or from a drive letter. `ValidateSettings` checks the boxes,
 * rebuilds the processing rules and copies the domain-qualified user name and the two secure flags
 * into fields, and `SerializeSettings` writes those fields, not the boxes, into a fresh settings
 * file, so validation has to run before serialization for them to be current.
 * `CommitConfiguration` and `ValidateConfiguration` pass settings to `ObraNix` and turn its
 * exceptions into message boxes, while the quick-select items and the folder browser set the left
 * folder and its description label.
 */
using System.Resources;
using System.Globalization;
using Gartelix.Server.Providers;
using System.Collections;
using System;
using System.Data;
using System.Windows.Forms;
using System.Drawing;
using System.IO;
using System.Text;
using XMLSettings;
using Galvilix.Utility;
using Galvilix.EvriMex;
using Galvilix.EvriMex.Utility;
using Galvilix.EvriMex.Providers;
using Galvilix.EvriMex.DataAccess;
using Microsoft.Samples.DPAPI;

namespace Gartelix.Server.Providers {
    public partial class ObraNixConfigPanel : ProviderConfigPanelForms, Galvilix.EvriMex.Providers.IProviderConfigPanel {
        /// <summary>
        /// String table for every message and caption shown by this panel; `ValidateSettings`
        /// replaces it with a new manager for the same table before it shows anything.
        /// </summary>
        ResourceManager resources = new ResourceManager("Gartelix.Server.Providers.FormStrings", System.Reflection.Assembly.GetExecutingAssembly());
        /// <summary>
        /// Culture named by the `CurrentCulture` app setting, with user overrides of that culture
        /// ignored (the `false` argument). A missing setting yields null, which the `CultureInfo`
        /// constructor rejects, so the panel cannot be created without it.
        /// </summary>
        private CultureInfo ci = new CultureInfo(System.Configuration.ConfigurationManager.AppSettings["CurrentCulture"], false);

        /// <summary>
        /// Not changed anywhere in this class; `SerializeSettings` saves it as "port", and it is
        /// passed to the `FTPSyncProvider` checks.
        /// </summary>
        private int mPort = 21;
        /// <summary>
        /// Null for a new job. When it is set, `DisplaySettings` reads from it and
        /// `SerializeSettings` copies its file as the starting point for the settings it returns.
        /// </summary>
        private XMLSettings.Settings mInitialSettings = null;
        /// <summary>
        /// Read from and saved back to the "usermachine" key, handed to the rules as
        /// `provider_instance_name`, and replaceable through `SetJobName`.
        /// </summary>
        private string mJobName = string.Empty;
        /// <summary>
        /// Used as the default for the "dir" setting and inserted into the ownership and
        /// service-not-responding messages.
        /// </summary>
        private string mProductName;
        private string mUserName;
        /// <summary>
        /// This is only a start value. DisplaySettings replaces it with the saved domain, or with
        /// the GalvilixText.Text resource when none is saved.
        /// </summary>
        private string mDomain = "corp.example";

        /// <summary>
        /// Inserted into the service-not-responding message text.
        /// </summary>
        private string mInternetDisk;
        /// <summary>
        /// Target of the link in the service-not-responding dialog.
        /// </summary>
        private string mInternetDiskURL;
        /// <summary>
        /// Starts false, so settings serialized before any validation store "False" for `useFTPS`.
        /// </summary>
        private bool mSecureLogin = false;
        /// <summary>
        /// Starts false, so settings serialized before any validation store "False" for
        /// `secureDataTransfer`.
        /// </summary>
        private bool mSecureDataTransfer = false;
        //branding
        private int mGradientAngle = 50;
        /// <summary>
        /// Each branding color starts as `Color.Empty`; `DoBranding` swaps any color the branding
        /// leaves empty for a fixed fallback.
        /// </summary>
        private Color mBackColor1 = Color.Empty;
        private Color mBackColor2 = Color.Empty;
        private Color mMenuTextColor = Color.Empty;
        private Color mHotColor1 = Color.Empty;
        private Color mHotColor2 = Color.Empty;
        private Color mMenuHotTextColor = Color.Empty;


        //Drive Type
        private Galvilix.Utility.MDriveType mLeftDriveType = Galvilix.Utility.MDriveType.FIXED;
        /// <summary>
        /// The right side is always ONLINE, here and in `ValidateSettings`. The left side's FIXED
        /// is only a start value, which `ValidateSettings` replaces with the type
        /// `DriveImageHelper` reports for the chosen folder.
        /// </summary>
        private Galvilix.Utility.MDriveType mRightDriveType = Galvilix.Utility.MDriveType.ONLINE;

        //Visual Cues for Special Folder Selections
        Galvilix.EvriMex.Utility.FolderSelectType mLeftFolderSelectType = FolderSelectType.Unknown;

        //Test Paths
        private string mLeftDirectory = string.Empty;

        //QuickSelect - NOT USED
        private string mLeftSelectType = "00000000-0000-0000-0000-000000000000";

        /// <summary>
        /// The culture is set before `InitializeComponent` so that the `ApplyResources` calls there
        /// load text for `ci`. Branding runs after the controls exist, because it sets the panel's
        /// font.
        /// </summary>
        public ObraNixConfigPanel() {
            System.Threading.Thread.CurrentThread.CurrentUICulture = ci;
            InitializeComponent();
            DoBranding();
        }
        
        /// <summary>
        /// Applies the branding font to the panel, loads the menu gradient angle (defaulting to 50)
        /// and six colors, then builds the color table from them.
        /// </summary>
        private void DoBranding() {
            Galvilix.Utility.Branding oBranding = Branding.Instance;
            oBranding.SetFont(this);

            mGradientAngle = oBranding.GetValue(Branding.ColorType.BMUMenuBackColorGradientAngle, 50);
            mBackColor1 = oBranding.GetColor(Branding.ColorType.BMUMenuBackColor1);
            // Fallback when branding defines no color. For example, an unset `BMUMenuBackColor1`
            // becomes grey 192,192,192; the other colors fall back to white, black or light blue
            // in the same way.
            if (mBackColor1 == Color.Empty) {
                mBackColor1 = Color.FromArgb(192, 192, 192);
            }
            mBackColor2 = oBranding.GetColor(Branding.ColorType.BMUMenuBackColor2);
            if (mBackColor2 == Color.Empty) {
                mBackColor2 = Color.White;
            }
            mMenuTextColor = oBranding.GetColor(Branding.ColorType.BMUMenuTextColor);
            if (mMenuTextColor == Color.Empty) {
                mMenuTextColor = Color.Black;
            }
            mHotColor1 = oBranding.GetColor(Branding.ColorType.BMUMenuHotColor1);
            if (mHotColor1 == Color.Empty) {
                mHotColor1 = Color.FromArgb(176, 196, 222);
            }
            mHotColor2 = oBranding.GetColor(Branding.ColorType.BMUMenuHotColor2);
            if (mHotColor2 == Color.Empty) {
                mHotColor2 = Color.White;
            }
            mMenuHotTextColor = oBranding.GetColor(Branding.ColorType.BMUMenuHotTextColor);
            if (mMenuHotTextColor == Color.Empty) {
                mMenuHotTextColor = Color.Black;
            }

            // Must come after every color field is filled, since the color table copies the field
            // values at this point.
            SetCustomColors();
        }

        /// <summary>
        /// Builds the button color table named "CustomMenuColors", which is the `CustomColorName`
        /// the quick-select button and its five items use. Default state is drawn with the back
        /// colors; MouseOver, Pressed and Expanded are drawn with the hot colors.
        /// </summary>
        private void SetCustomColors() {
            DevComponents.DotNetBar.Rendering.Office2007ButtonItemColorTable colorTable = new DevComponents.DotNetBar.Rendering.Office2007ButtonItemColorTable();
            colorTable.Name = "CustomMenuColors";
            colorTable.Default = new DevComponents.DotNetBar.Rendering.Office2007ButtonItemStateColorTable();
            colorTable.Default.OuterBorder.GradientAngle = mGradientAngle;
            colorTable.Default.OuterBorder.Start = mBackColor1;
            colorTable.Default.OuterBorder.End = mBackColor1;
            colorTable.Default.TopBackground.GradientAngle = mGradientAngle;
            // At exactly 90 degrees the top half's gradient runs reversed. With the fallbacks,
            // angle 90 gives a top half from white to grey over a bottom half from grey to white;
            // any other angle, such as the default 50, runs grey to white in both halves.
            if (mGradientAngle == 90) {
                colorTable.Default.TopBackground.Start = mBackColor2;
                colorTable.Default.TopBackground.End = mBackColor1;
            }
            else {
                colorTable.Default.TopBackground.Start = mBackColor1;
                colorTable.Default.TopBackground.End = mBackColor2;
            }
            colorTable.Default.BottomBackground.GradientAngle = mGradientAngle;
            colorTable.Default.BottomBackground.Start = mBackColor1;
            colorTable.Default.BottomBackground.End = mBackColor2;
            colorTable.Default.Text = mMenuTextColor;
            colorTable.MouseOver = new DevComponents.DotNetBar.Rendering.Office2007ButtonItemStateColorTable();
            colorTable.MouseOver.OuterBorder.GradientAngle = mGradientAngle;
            colorTable.MouseOver.OuterBorder.Start = mHotColor1;
            colorTable.MouseOver.OuterBorder.End = mHotColor1;
            colorTable.MouseOver.TopBackground.GradientAngle = mGradientAngle;
            if (mGradientAngle == 90) {
                colorTable.MouseOver.TopBackground.Start = mHotColor2;
                colorTable.MouseOver.TopBackground.End = mHotColor1;
            }
            else {
                colorTable.MouseOver.TopBackground.Start = mHotColor1;
                colorTable.MouseOver.TopBackground.End = mHotColor2;
            }
            colorTable.MouseOver.BottomBackground.GradientAngle = mGradientAngle;
            colorTable.MouseOver.BottomBackground.Start = mHotColor1;
            colorTable.MouseOver.BottomBackground.End = mHotColor2;
            colorTable.MouseOver.Text = mMenuHotTextColor;
            colorTable.Pressed = new DevComponents.DotNetBar.Rendering.Office2007ButtonItemStateColorTable();
            colorTable.Pressed.OuterBorder.GradientAngle = mGradientAngle;
            colorTable.Pressed.OuterBorder.Start = mHotColor1;
            colorTable.Pressed.OuterBorder.End = mHotColor1;
            colorTable.Pressed.TopBackground.GradientAngle = mGradientAngle;
            if (mGradientAngle == 90) {
                colorTable.Pressed.TopBackground.Start = mHotColor2;
                colorTable.Pressed.TopBackground.End = mHotColor1;
            }
            else {
                colorTable.Pressed.TopBackground.Start = mHotColor1;
                colorTable.Pressed.TopBackground.End = mHotColor2;
            }
            colorTable.Pressed.BottomBackground.GradientAngle = mGradientAngle;
            colorTable.Pressed.BottomBackground.Start = mHotColor1;
            colorTable.Pressed.BottomBackground.End = mHotColor2;
            colorTable.Pressed.Text = mMenuHotTextColor;
            colorTable.Expanded = new DevComponents.DotNetBar.Rendering.Office2007ButtonItemStateColorTable();
            colorTable.Expanded.OuterBorder.GradientAngle = mGradientAngle;
            colorTable.Expanded.OuterBorder.Start = mHotColor1;
            colorTable.Expanded.OuterBorder.End = mHotColor1;
            colorTable.Expanded.TopBackground.GradientAngle = mGradientAngle;
            if (mGradientAngle == 90) {
                colorTable.Expanded.TopBackground.Start = mHotColor2;
                colorTable.Expanded.TopBackground.End = mHotColor1;
            }
            else {
                colorTable.Expanded.TopBackground.Start = mHotColor1;
                colorTable.Expanded.TopBackground.End = mHotColor2;
            }
            colorTable.Expanded.BottomBackground.GradientAngle = mGradientAngle;
            colorTable.Expanded.BottomBackground.Start = mHotColor1;
            colorTable.Expanded.BottomBackground.End = mHotColor2;
            // Expanded uses the normal menu text color, whereas MouseOver and Pressed use the hot
            // text color.
            colorTable.Expanded.Text = mMenuTextColor;
            // The table is registered only when the global renderer is an `Office2007Renderer`;
            // under any other renderer it is built and then dropped.
            if (DevComponents.DotNetBar.Rendering.GlobalManager.Renderer is DevComponents.DotNetBar.Rendering.Office2007Renderer) {
                DevComponents.DotNetBar.Rendering.Office2007Renderer renderer = DevComponents.DotNetBar.Rendering.GlobalManager.Renderer as DevComponents.DotNetBar.Rendering.Office2007Renderer;
                // Checked by name so that creating the panel again does not add a duplicate. The
                // first table registered under this name stays in place for the rest of the
                // process.
                if (!renderer.ColorTable.ButtonItemColors.Contains(colorTable.Name)) {
                    renderer.ColorTable.ButtonItemColors.Add(colorTable);
                }
            }
        }

        

        /// <summary>
        /// Throws if the panel is disposed. With saved settings it shows them with the user name
        /// locked. Without them it puts `driveLetter` into the left folder box and moves focus to
        /// the user name box.
        /// </summary>
        public override void Initialize(Galvilix.EvriMex.Providers.RuleTask task, XMLSettings.Settings settings, string driveLetter) {
            if (IsDisposed) {
                throw new ObjectDisposedException("Object Disposed");
            }

            mInitialSettings = settings;
            if (mInitialSettings != null) {
                DisplaySettings(false);
            }
            else {
                if (driveLetter != null || driveLetter != string.Empty) {
                    // The folder box is filled first; `SetLeftFolderText` then writes the drive
                    // description only when the path names an existing directory.
                    mLeftFolderTextBox.Text = driveLetter;
                    SetLeftFolderText(driveLetter);
                }
                this.mUserNameTextBox.Focus();
                this.mUserNameTextBox.SelectAll();
            }

            
        }

        /// <summary>
        /// Fills the boxes from the `ProviderSettings` section of `mInitialSettings`, which must
        /// not be null. `bEditable` controls whether the user name can be edited and which box gets
        /// focus; `Initialize` passes false, so an existing job keeps its user and focus lands on
        /// the password box.
        /// </summary>
        private void DisplaySettings(bool bEditable) {
            this.mJobName = this.mInitialSettings.GetSettingStr("ProviderSettings", "usermachine", string.Empty);

            this.mServerTextBox.Text = this.mInitialSettings.GetSettingStr("ProviderSettings", "host", string.Empty);
            // The server box is hidden, but its text is kept, so `SerializeSettings` writes the
            // same host back. For non-Sync tasks `ValidateSettings` still requires that text to be
            // non-empty.
            this.mServerTextBox.Visible = false;

            // Falls back to `mProductName` when no "dir" is saved.
            this.mDirectoryTextBox.Text = this.mInitialSettings.GetSettingStr("ProviderSettings", "dir", this.mProductName);
            // The domain is held only in this field, never shown in a box, and `ValidateSettings`
            // puts it back in front of the user name.
            this.mDomain = this.mInitialSettings.GetSettingStr("ProviderSettings", "domain", resources.GetString("GalvilixText.Text"));

            // remove domain prefix from user name
            string strUserName = this.mInitialSettings.GetSettingStr("ProviderSettings", "user", string.Empty);
            int nLoc = strUserName.IndexOf('\\'); // strip off domain prefix
            if (nLoc != -1) {
                strUserName = strUserName.Substring(nLoc + 1);
            }
            this.mUserNameTextBox.Text = strUserName;

            this.mUserNameTextBox.Enabled = bEditable;

            string strEncryptedPassword = this.mInitialSettings.GetSettingStr("ProviderSettings", "password", string.Empty);
            string strDecryptedPassword = string.Empty;
            try {
                // An empty stored value skips decryption, so the password box ends up empty.
                if (strEncryptedPassword.Length > 0) {
                    strDecryptedPassword = DataProtection.UnprotectData(strEncryptedPassword);
                }
                // A null result from `UnprotectData` means the stored value could not be
                // decrypted. Values of 20 characters or fewer are then shown as they are (a stored
                // "abc123" appears as "abc123"), and longer ones are replaced by an empty
                // password.
                if (strDecryptedPassword == null) {
                    // the password might not be encrypted
                    // arbitrarily decide that passwords over 20 characters cannot be clear text
                    if (strEncryptedPassword.Length > 20) {
                        strDecryptedPassword = string.Empty;
                    }
                    else {
                        strDecryptedPassword = strEncryptedPassword;
                    }
                }
            }
            catch (Exception e) {
                // When decryption throws, the error is only logged and the password box is left
                // empty.
                DBG.ERROR("### ObraNixConfigPanel::DisplaySettings() - Error getting password - " + e.ToString());
            }
            this.mPasswordTextBox.Text = strDecryptedPassword;
            this.mPasswordTextBox.Enabled = true;

            if (bEditable) {
                this.mUserNameTextBox.Focus();
                this.mUserNameTextBox.SelectAll();
            }
            else {
                this.mPasswordTextBox.Focus();
                this.mPasswordTextBox.SelectAll();
            }
        }

        /// <summary>
        /// Returns a new `Settings` object backed by a temp file that the caller owns. It starts as
        /// a copy of the initial settings, or with no file at all for a new job, and is then
        /// overwritten with the panel's current values. Throws if the panel is disposed.
        /// </summary>
        public XMLSettings.Settings SerializeSettings() {
            if (IsDisposed) {
                throw new ObjectDisposedException("Object Disposed");
            }

            // `GetTempFileName` creates a zero-byte file. For a new job that file is deleted, so
            // the `Settings` object is opened on a path with no file instead of an empty one.
            string strTempFile = Path.GetTempFileName();
            if (mInitialSettings != null) {
                // Create a copy of it and return it
                File.Copy(mInitialSettings.XMLFileName, strTempFile, true);
            }
            else {
                File.Delete(strTempFile);
            }

            XMLSettings.Settings settings = new XMLSettings.Settings(string.Empty, strTempFile);

            settings.SaveSettingStr("Instance", "usertoken", null);//we need to clear this variable, sometimes it gets set somehow
            
            // save the drive type
            settings.SaveSettingInt("Instance", "LeftDriveType", (int)this.mLeftDriveType);
            settings.SaveSettingInt("Instance", "RightDriveType", (int)this.mRightDriveType);

            // Always written as "True", whatever the inputs.
            settings.SaveSettingStr("ProviderSettings", "proxy_filecopy", bool.TrueString);
            
            string unc;
            // For a network left folder given as a mapped drive, the UNC form is saved as
            // `UNCLeftDirectory`, but only when the conversion actually yields a UNC path. A
            // folder that is already UNC, or one that cannot be converted, saves nothing extra.
            // `mLeftDirectory` is set by `ValidateSettings`, so before validation it is empty.
            if (this.mLeftDriveType == Galvilix.Utility.MDriveType.NETWORK) {

                DBG.INFO("FileCopySyncProviderConfigPanel::SerializeSettings() - Left Folder is a remote volume.");

                // The drive is a network drive, retrieve the UNC path
                if (NetHelper.IsUNC(this.mLeftDirectory) == false) {
                    unc = NetHelper.ConvertMappedDriveToUNCPath(this.mLeftDirectory);
                    if (unc != null && NetHelper.IsUNC(unc) == true) {
                        settings.SaveSettingStr("ProviderSettings", "UNCLeftDirectory", unc);
                    }
                }
            }
            else {
                DBG.INFO("FileCopySyncProviderConfigPanel::SerializeSettings() - Left Folder is a local volume.");
            }


            // Common settings for both providers
            StringBuilder userMachineValue = new StringBuilder();
            userMachineValue.AppendFormat("{0}.{1}", System.Environment.UserName, System.Environment.MachineName);

            // `LeftBaseDir`, `RightBaseDir` and "host" come straight from the boxes, whereas
            // "user" and "domain" come from fields filled during display or validation.
            settings.SaveSettingStr("ProviderSettings", "host", mServerTextBox.Text);
            settings.SaveSettingInt("ProviderSettings", "port", this.mPort);
            settings.SaveSettingStr("ProviderSettings", "LeftBaseDir", this.mLeftFolderTextBox.Text);
            settings.SaveSettingStr("ProviderSettings", "RightBaseDir", this.mDirectoryTextBox.Text);
            settings.SaveSettingStr("ProviderSettings", "usermachine", this.mJobName);
            settings.SaveSettingStr("ProviderSettings", "user", this.mUserName);
            settings.SaveSettingStr("ProviderSettings", "domain", this.mDomain);
            
            // Save password encrypted
            string strEncryptedPassword = DataProtection.ProtectData(this.mPasswordTextBox.Text, "Galvilix.BMU.Providers.FTPBackupProvider", 5);
            // The password is encrypted afresh from the box text on every call, even when
            // unchanged. `DisplaySettings` reverses this with `UnprotectData`.
            settings.SaveSettingStr("ProviderSettings", "password", strEncryptedPassword);

            // Stored as the strings "True" or "False".
            if (mSecureLogin) {
                settings.SaveSettingStr("ProviderSettings", "useFTPS", bool.TrueString);
            }
            else {
                settings.SaveSettingStr("ProviderSettings", "useFTPS", bool.FalseString);
            }

            if (mSecureDataTransfer) {
                settings.SaveSettingStr("ProviderSettings", "secureDataTransfer", bool.TrueString);
            }
            else {
                settings.SaveSettingStr("ProviderSettings", "secureDataTransfer", bool.FalseString);
            }

            return settings;
        }

        /// <summary>
        /// Flattens the `ProviderSettings` section into a hashtable, with column 0 as the key and
        /// column 1 as the value, so a later duplicate key overwrites an earlier one. It then adds
        /// `LeftFolder` and `RightFolder` from the boxes and lets `ObraNix` commit. Login, FTPS and
        /// service failures show a message and return false, as do unexpected errors, which are
        /// also logged; a `ConfigurationException` propagates to the caller. The cursor is reset on
        /// every path.
        /// </summary>
        public override bool CommitConfiguration(XMLSettings.Settings settings, Galvilix.EvriMex.Providers.RuleTask task) {
            if (IsDisposed) {
                throw new ObjectDisposedException("Object Disposed");
            }

            bool bRetVal = true;
            try {
                Cursor.Current = Cursors.WaitCursor;
                Hashtable ruleConfig = new Hashtable();
                string[,] aSettings = settings.GetSettingAll("ProviderSettings");
                if (aSettings != null) {
                    for (int i = 0; i < aSettings.GetLength(0); ++i) {
                        ruleConfig[aSettings[i, 0]] = aSettings[i, 1];
                    }
                }
                ruleConfig["LeftFolder"] = this.mLeftFolderTextBox.Text.ToString();
                // Unlike `ValidateSettings`, this passes the bare directory text, without the
                // "ftp:\" prefix.
                ruleConfig["RightFolder"] = this.mDirectoryTextBox.Text.ToString();
                ObraNix.CommitConfiguration(ruleConfig, task);
            }
            catch (Galvilix.Utility.LoginException loginError) {
                MessageBox.Show(this, string.Format(resources.GetString("LoginException.Text", ci), loginError.Message), resources.GetString("LoginExceptionWindowTitle.Text", ci), MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
            catch (Galvilix.Utility.FtpProtocolErrorException) {
                MessageBox.Show(this, resources.GetString("FTPSNotSupportedMsg.Text"), resources.GetString("FTPSNotSupportedCaption.Text", ci), MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
            catch (Galvilix.Utility.ServiceNotRespondingException) {
                string strHere = resources.GetString("Here.Text"); // Localize
                MessageBoxWithLinkLabel dlg = new MessageBoxWithLinkLabel(resources.GetString("ServiceNotRespondingExceptionWindowTitle.Text"), string.Format(resources.GetString("ServiceNotRespondingException.Text"), mProductName, strHere, mInternetDisk), strHere, mInternetDiskURL, null);
                dlg.ShowDialog();
                return false;
            }
            catch (Galvilix.Utility.ConfigurationException configException) {
                // Shows the ownership message only when an `OwnershipException` is the inner
                // cause, then rethrows in every case, so the caller decides how to handle
                // configuration errors.
                if (configException.InnerException is Galvilix.EvriMex.OwnershipException) {
                    MessageBox.Show(this, string.Format(resources.GetString("OwnershipException.Text", ci), mProductName), resources.GetString("OwnershipExceptionWindowTitle.Text", ci), MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                bRetVal = false;
                throw;
            }
            catch (Exception ex) {
                DBG.ERROR(ex.ToString());
                bRetVal = false;
                MessageBox.Show(this, string.Format(resources.GetString("UnknownException.Text", ci), ex.Message), resources.GetString("UnknownExceptionWindowTitle.Text", ci), MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
            finally {
                Cursor.Current = Cursors.Default;
            }
            return bRetVal;
        }

        /// <summary>
        /// Checks the inputs in order and stops at the first failure, showing a warning or error
        /// and returning false. Order: left folder present, existing and not a CD/DVD; then, except
        /// for Sync tasks, server, user name, password and directory. On success it rebuilds the
        /// rules in `ruleConfig` and copies the check boxes into the secure flags.
        /// </summary>
        public bool ValidateSettings(string instanceID, string instanceName, Hashtable ruleConfig) {
            if (IsDisposed) {
                throw new ObjectDisposedException("Object Disposed");
            }

            // The culture and string table are reset before any message is shown, so this method's
            // messages use `ci`.
            System.Threading.Thread.CurrentThread.CurrentUICulture = ci;

            resources = new ResourceManager("Gartelix.Server.Providers.FormStrings", System.Reflection.Assembly.GetExecutingAssembly());
            if (mLeftFolderTextBox.Text.Length < 1) {
                MessageBox.Show(this, resources.GetString("NoFolderMsg.Text"), resources.GetString("NoFolderCaption.Text"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return false;
            }
            else {
                //Check for a cd-rom or dvd
                if (Directory.Exists(mLeftFolderTextBox.Text)) {
                    MDriveInfo drive = new MDriveInfo(mLeftFolderTextBox.Text);
                    if (drive.DriveType == MDriveInfo.DeviceType.CDROM) {
                        MessageBox.Show(this, resources.GetString("CDDVDMsg.Text"), resources.GetString("CDDVDCaption.Text"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        return false;
                    }
                }
                else {
                    //bad folder
                    MessageBox.Show(this, resources.GetString("InvalidFolderMsg.Text"), resources.GetString("InvalidFolderCaption.Text"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return false;
                }

                //Set the left
                mLeftDirectory = mLeftFolderTextBox.Text;
            }

            // `ruleConfig` must hold a `RuleTask` under "task"; a missing entry unboxes null and
            // throws.
            RuleTask task = (RuleTask)((Hashtable)ruleConfig)["task"];

            // For Sync tasks only the folder checks apply. The method builds the user name and
            // returns before the server, password and directory checks, the rule rebuild and the
            // secure-flag update.
            if (task == RuleTask.Sync) {
                StringBuilder s = new StringBuilder();
                s.AppendFormat("{0}\\{1}", mDomain, mUserNameTextBox.Text);
                mUserName = s.ToString();                
                return true;
            }

            if (mServerTextBox.Text.Length < 1) {
                MessageBox.Show(this, resources.GetString("ServerText.Text"), resources.GetString("InvalidServerWindowTitle.Text"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                mServerTextBox.SelectAll();
                mServerTextBox.Focus();
                return false;
            }

            if (mUserNameTextBox.Text.Length < 1) {
                MessageBox.Show(this, resources.GetString("UserNameTextBox.Text"), resources.GetString("InvalidUserNameWindowTitle.Text"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                mUserNameTextBox.SelectAll();
                mUserNameTextBox.Focus();
                return false;
            }

            StringBuilder s1 = new StringBuilder();
            s1.AppendFormat("{0}\\{1}", mDomain, mUserNameTextBox.Text);
            mUserName = s1.ToString();

            if (mPasswordTextBox.Text.Length < 1) {
                MessageBox.Show(this, resources.GetString("PasswordTextBox.Text"), resources.GetString("InvalidPasswordWindowTitle.Text"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                mPasswordTextBox.SelectAll();
                mPasswordTextBox.Focus();
                return false;
            }

            if (mDirectoryTextBox.Text.Length < 1) {
                MessageBox.Show(this, resources.GetString("DirectoryName.Text"), resources.GetString("InvalidDirectoryWindowTitle.Text"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                mDirectoryTextBox.SelectAll();
                mDirectoryTextBox.Focus();
                return false;
            }
            // This string only fills the error message; the actual check is
            // `FileUtilities.IsPathValid`.
            string sInvalidChars = "' < > | / \\";
                
            if (!FileUtilities.IsPathValid(mDirectoryTextBox.Text)) {
                MessageBox.Show(this, string.Format(resources.GetString("InvalidCharactersInPath.Text"), sInvalidChars), resources.GetString("InvalidDirectoryWindowTitle.Text"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                mDirectoryTextBox.SelectAll();
                mDirectoryTextBox.Focus();
                return false;
            }

            Cursor.Current = Cursors.WaitCursor;

            try {
                StringBuilder key = new StringBuilder();
                // The rules table is found under the provider name plus "_rules"; for example, a
                // provider named "ftp" uses the key "ftp_rules".
                key.AppendFormat("{0}_rules", (string)ruleConfig["provider_name"]);
                ProcessingRules rules = (ProcessingRules)ruleConfig[key.ToString()];
                if (rules != null) {
                    // Clearing the rules and accepting the change before adding means repeated
                    // validation starts from an empty set, so the four rules are not added twice.
                    rules.Clear();
                    rules.AcceptChanges();
                    ProcessingRulesHelper.AddRuleWithFilters(rules, new Guid("469CBA5B-2410-4582-8E72-CBAC8269483E"), true, false, "sync", "Left Folder", "Include", new Guid(instanceID), new PathSpec(this.mLeftFolderTextBox.Text, true, "Left Folder"));
                    ProcessingRulesHelper.AddRuleWithFilters(rules, new Guid("8149A463-37C3-40A0-9A97-4C0803913CAC"), true, false, "sync", "Right Folder", "Include", new Guid(instanceID), new PathSpec(this.mDirectoryTextBox.Text, true, "Right Folder"));                            
                    ruleConfig["LeftFolder"] = this.mLeftFolderTextBox.Text.ToString();
                    // The right folder is tagged with a single-backslash "ftp:\" prefix, so
                    // "backup" becomes "ftp:\backup".
                    ruleConfig["RightFolder"] = @"ftp:\" +  this.mDirectoryTextBox.Text.ToString();
                    // The left drive type is worked out here and stored three ways: in the field
                    // (for `SerializeSettings`), in `ruleConfig`, and as a rule whose path is the
                    // enum name, such as "FIXED".
                    this.mLeftDriveType = DriveImageHelper.Instance.GetDriveType(this.mLeftFolderTextBox.Text.ToString());
                    this.mRightDriveType = Galvilix.Utility.MDriveType.ONLINE;
                    ruleConfig["LeftDriveType"] = this.mLeftDriveType;
                    ruleConfig["RightDriveType"] = this.mRightDriveType;
                    ProcessingRulesHelper.AddRuleWithFilters(rules, new Guid(Galvilix.Utility.RuleConfigInfo.SYNC_LEFT_DRIVE_RULE_ID), true, false, "sync", "Left Drive Type", "Include", new Guid(instanceID), new PathSpec(Enum.GetName(typeof(Galvilix.Utility.MDriveType), this.mLeftDriveType), true, "Left Drive Type"));
                    ProcessingRulesHelper.AddRuleWithFilters(rules, new Guid(Galvilix.Utility.RuleConfigInfo.SYNC_RIGHT_DRIVE_RULE_ID), true, false, "sync", "Right Drive Type", "Include", new Guid(instanceID), new PathSpec(Enum.GetName(typeof(Galvilix.Utility.MDriveType), this.mRightDriveType), true, "Right Drive Type"));

                }
                else {
                    // Missing rules are only logged, and validation continues; `configured_rules`
                    // then receives null.
                    DBG.ERROR("Invalid rules");
                }

                ruleConfig["configured_rules"] = (ProcessingRules)ruleConfig[key.ToString()];
                
            }
            catch (Exception ex) {
                DBG.ERROR(ex.ToString());
                throw;
            }

            try {

                // The flags are set here, from the check boxes.
                // SerializeSettings reads the flags, not the boxes.
                mSecureLogin = false;
                mSecureDataTransfer = false;
                if (mSecureLoginCheckBox.Checked == true) {
                    mSecureLogin = true;
                }
                if (mSecureDataCheckBox.Checked) {
                    mSecureDataTransfer = true;
                }

                // The job name is passed on as the instance name.
                ruleConfig["provider_instance_name"] = mJobName;

                return true;

            }
            catch (Exception ex) {
                MessageBox.Show(this, string.Format(resources.GetString("Exception.Text"), ex.Message), resources.GetString("ExceptionWindowTitle.Text"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
            finally {
                Cursor.Current = Cursors.Default;
            }
        }

        /// <summary>
        /// Throws if the panel is disposed. Otherwise it returns what `ObraNix` reports, and it
        /// never throws on a failed check: any exception shows a message and returns a `SpaceInfo`
        /// marked `DestinationUnavailable`, with false and zero values.
        /// </summary>
        public Galvilix.EvriMex.Utility.SpaceInfo ValidateConfiguration(XMLSettings.Settings config) {
            if (IsDisposed) {
                throw new ObjectDisposedException("Object Disposed");
            }

            Galvilix.EvriMex.Utility.SpaceInfo info;

            try {
                Cursor.Current = Cursors.WaitCursor;
                info = ObraNix.ValidateConfiguration(config);
                return info;
            }
            catch (Galvilix.Utility.LoginException loginException) {
                MessageBox.Show(this, string.Format(resources.GetString("LoginException.Text", ci), loginException.Message), resources.GetString("LoginExceptionWindowTitle.Text", ci), MessageBoxButtons.OK, MessageBoxIcon.Error);
                return new Galvilix.EvriMex.Utility.SpaceInfo(Galvilix.EvriMex.Utility.ProviderDestinationStatus.DestinationUnavailable, false, 0, 0, 0);
            }
            catch (Galvilix.Utility.FtpProtocolErrorException) {
                MessageBox.Show(this, resources.GetString("FTPSNotSupportedMsg.Text"), resources.GetString("FTPSNotSupportedCaption.Text", ci), MessageBoxButtons.OK, MessageBoxIcon.Error);
                return new Galvilix.EvriMex.Utility.SpaceInfo(Galvilix.EvriMex.Utility.ProviderDestinationStatus.DestinationUnavailable, false, 0, 0, 0);
            }
            catch (Galvilix.Utility.ServiceNotRespondingException) {
                string strHere = resources.GetString("Here.Text"); // Localize
                MessageBoxWithLinkLabel dlg = new MessageBoxWithLinkLabel(resources.GetString("ServiceNotRespondingExceptionWindowTitle.Text"), string.Format(resources.GetString("ServiceNotRespondingException.Text"), mProductName, strHere, mInternetDisk), strHere, mInternetDiskURL, null);
                dlg.ShowDialog();
                return new Galvilix.EvriMex.Utility.SpaceInfo(Galvilix.EvriMex.Utility.ProviderDestinationStatus.DestinationUnavailable, false, 0, 0, 0);
            }
            catch (Exception ex) {
                DBG.ERROR(ex.ToString());
                MessageBox.Show(this, string.Format(resources.GetString("UnknownException.Text", ci), ex.Message), resources.GetString("UnknownExceptionWindowTitle.Text", ci), MessageBoxButtons.OK, MessageBoxIcon.Error);
                return new Galvilix.EvriMex.Utility.SpaceInfo(Galvilix.EvriMex.Utility.ProviderDestinationStatus.DestinationUnavailable, false, 0, 0, 0);
            }
            finally {
                Cursor.Current = Cursors.Default;
            }
        }

        /// <summary>
        /// Unlike `ValidateConfiguration`, this catches nothing, so any exception from `ObraNix`
        /// reaches the caller.
        /// </summary>
        public Galvilix.EvriMex.Utility.SpaceInfo GetSpaceInformation(XMLSettings.Settings config) {
            if (IsDisposed) {
                throw new ObjectDisposedException("Object Disposed");
            }
           
            return ObraNix.GetSpaceInformation(config);
        }

        public string GetJobName() {
            return mJobName;
        }

        public void SetJobName(string name) {
            mJobName = name;
        }

        public bool IsV1Job() {
            // Uses `mUserName`, which `ValidateSettings` fills, together with the current box
            // values, so the result reflects the last validation.
            return FTPSyncProvider.IsV1Job(mServerTextBox.Text, mPort, mUserName, mPasswordTextBox.Text, mDirectoryTextBox.Text, mJobName);
        }

        public bool IsPasswordValid(string jobPassword) {
            return FTPSyncProvider.IsPasswordValid(mServerTextBox.Text, mPort, mUserName, mPasswordTextBox.Text, mDirectoryTextBox.Text, mJobName, jobPassword);
        }
        
        public void HideOptionsPanel() {
            //nothing to do except keep compiler happy
        }

        /// <summary>
        /// Opens the folder browser at the desktop, preselecting the current folder. On OK the path
        /// goes into the box. A CD-ROM path gets a red not-supported label but stays in the box,
        /// where `ValidateSettings` later refuses it. Any other path gets a normal label and is
        /// marked Unknown. Cancel changes nothing.
        /// </summary>
        private void ShowLeftBrowse() {
            mFolderBrowserDialog.RootFolder = Environment.SpecialFolder.Desktop;
            if (mLeftFolderTextBox.Text != null) {
                mFolderBrowserDialog.SelectedPath = mLeftFolderTextBox.Text;
            }

            DialogResult result = mFolderBrowserDialog.ShowDialog();

            if (result == DialogResult.OK) {
                mLeftFolderTextBox.Text = mFolderBrowserDialog.SelectedPath;

                MDriveInfo localDrive = new MDriveInfo(mFolderBrowserDialog.SelectedPath);
                if (localDrive.DriveType == MDriveInfo.DeviceType.CDROM) {
                    this.mLeftDescriptionLabel.ForeColor = System.Drawing.Color.Red;
                    mLeftDescriptionLabel.Text = string.Format(resources.GetString("NotSupported.Text"), GetDriveInfo(mFolderBrowserDialog.SelectedPath));
                }
                else {
                    this.mLeftDescriptionLabel.ForeColor = System.Drawing.SystemColors.ControlText;
                    this.mLeftDescriptionLabel.Text = GetDriveInfo(mFolderBrowserDialog.SelectedPath);
                    mLeftFolderSelectType = FolderSelectType.Unknown;
                    // This overwrites the label just set with the two-part drive-and-path
                    // description.
                    SetLeftFolderText(mFolderBrowserDialog.SelectedPath);
                }
            }
        }

        /// <summary>
        /// Returns the drive type label followed by the free space in parentheses, for example
        /// "&lt;label&gt; (&lt;size&gt; &lt;Free&gt;)". When `FreeSpace` is 0 only the label and a
        /// trailing space remain.
        /// </summary>
        private string GetDriveInfo(string path) {
            MDriveInfo info = new MDriveInfo(path);
            StringBuilder txt = new StringBuilder();
            txt.AppendFormat("{0} {1}", info.GetDriveTypeLabel(info.DriveType), info.FreeSpace != 0 ? "(" + Formatter.Instance.BytesToKBMBGB(info.FreeSpace) + " " + resources.GetString("Free.Text") + ")" : "");
            return txt.ToString();
        }

        /// <summary>
        /// Writes the drive description, a blank line and then the path. A null, empty or
        /// non-existent path leaves the label as it was.
        /// </summary>
        private void SetLeftFolderText(string path) {
            if (path != null && path != string.Empty) {
                if (Directory.Exists(path)) {
                    DirectoryInfo info = new DirectoryInfo(path);
                    mLeftDescriptionLabel.Text = string.Format("{0}\r\n\r\n{1}", GetDriveInfo(path), path);
                }
            }
        }

        /// <summary>
        /// Selects the Documents folder and records the Unknown type and the all-zero id, the same
        /// values a browsed folder gets; each of the other special-folder items records its own
        /// type and id.
        /// </summary>
        private void mMyDocumentButtonItem_Click(object sender, EventArgs e) {
            string strPersonalMyDocuments = SpecialPaths.GetSpecialPath("[Personal]");
            mLeftFolderTextBox.Text = strPersonalMyDocuments;
            SetLeftFolderText(strPersonalMyDocuments);
            mLeftFolderSelectType = FolderSelectType.Unknown;
            this.mLeftSelectType = "00000000-0000-0000-0000-000000000000";
        }

        /// <summary>
        /// Selects the Pictures special folder and records its type and id.
        /// </summary>
        private void mMyPicturesButtonItem_Click(object sender, EventArgs e) {
            string strPersonalMyPictures = SpecialPaths.GetSpecialPath("[MyPictures]");
            mLeftFolderTextBox.Text = strPersonalMyPictures;
            SetLeftFolderText(strPersonalMyPictures);
            mLeftFolderSelectType = FolderSelectType.MyPictures;
            this.mLeftSelectType = "5DE283E7-7E31-4c19-800A-0EDF9CEE3664";
        }

        /// <summary>
        /// Selects the Music special folder and records its type and id.
        /// </summary>
        private void mMyMusicButtonItem_Click(object sender, EventArgs e) {
            string strPersonalMyMusic = Galvilix.Utility.SpecialPaths.GetSpecialPath("[MyMusic]");
            mLeftFolderTextBox.Text = strPersonalMyMusic;
            SetLeftFolderText(strPersonalMyMusic);
            mLeftFolderSelectType = FolderSelectType.MyMusic;
            this.mLeftSelectType = "891FD160-92B3-4c13-BCDB-6688053906FF";
        }

        /// <summary>
        /// Selects the Video special folder and records its type and id.
        /// </summary>
        private void mMyVideoButtonItem_Click(object sender, EventArgs e) {
            string strPersonalMyVideo = Galvilix.Utility.SpecialPaths.GetSpecialPath("[MyVideo]");
            mLeftFolderTextBox.Text = strPersonalMyVideo;
            SetLeftFolderText(strPersonalMyVideo);
            mLeftFolderSelectType = FolderSelectType.MyVideo;
            this.mLeftSelectType = "631E23D7-B381-44d5-8201-4204FE508CF3";
        }

        /// <summary>
        /// Delegates to the folder browser, which handles the CD-ROM check and the label update.
        /// </summary>
        private void mMyBrowseButtonItem_Click(object sender, EventArgs e) {
            ShowLeftBrowse();
        }
    }
}

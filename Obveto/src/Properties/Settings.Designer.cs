#pragma warning disable 1591

namespace Obveto.Properties {
    
    
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "8.0.0.0")]
    internal sealed class Settings : global::System.Configuration.ApplicationSettingsBase, ISettings {
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
        
        public static ISettings Current {
            get {
                global::System.Configuration.SettingsBase s = null;
                string cultureName = System.Globalization.CultureInfo.CurrentCulture.Name.Replace("-", "_");
                System.Type t = typeof(Settings);
                System.Type typeLocal = System.Type.GetType(t.Namespace + "." + cultureName + "." + t.Name);
                if (typeLocal != null)
                    s = (global::System.Configuration.SettingsBase)System.Activator.CreateInstance(typeLocal);
                else
                    s = (global::System.Configuration.SettingsBase)System.Activator.CreateInstance(t);
                return (ISettings)global::System.Configuration.SettingsBase.Synchronized(s);
            }
        }

        public static Settings Default {
            get {
                return defaultInstance;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("OK")]
        public string BtnOK {
            get {
                return ((string)(this["BtnOK"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Copyright (c) 2009 Gartelix Inc.")]
        public string LblCopyright {
            get {
                return ((string)(this["LblCopyright"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Version: 4.0.0.114")]
        public string LblVersion {
            get {
                return ((string)(this["LblVersion"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("This feature is only available when Gartelix Backup is currently running on your co" +
            "mputer. Please launch Gartelix Backup and try again.")]
        public string LblBackupInfo {
            get {
                return ((string)(this["LblBackupInfo"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("This feature is only available when AutoSync is currently running on your comput" +
            "er. Please launch AutoSync and try again.")]
        public string LblSyncInfo {
            get {
                return ((string)(this["LblSyncInfo"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("To find out more about AutoSync, please visit: ")]
        public string LblMoreAboutSync {
            get {
                return ((string)(this["LblMoreAboutSync"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Add Tag")]
        public string CptAddTag {
            get {
                return ((string)(this["CptAddTag"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Cancel")]
        public string BtnCancel {
            get {
                return ((string)(this["BtnCancel"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Or choose an existing tag:")]
        public string LblChooseTag {
            get {
                return ((string)(this["LblChooseTag"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Enter a new tag:")]
        public string LblEnterTag {
            get {
                return ((string)(this["LblEnterTag"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Filter:")]
        public string LblFilter {
            get {
                return ((string)(this["LblFilter"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("last_update")]
        public string LblLastUpdate {
            get {
                return ((string)(this["LblLastUpdate"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Tags")]
        public string LblTags {
            get {
                return ((string)(this["LblTags"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("About")]
        public string AboutItem {
            get {
                return ((string)(this["AboutItem"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Failed to perform some administrative operations required by this install procedu" +
            "re. Please make sure that your user account is member of \"Administrators\" group" +
            ". Exception Message :")]
        public string AdminRequiredDialogText {
            get {
                return ((string)(this["AdminRequiredDialogText"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Gartelix - Application is not Available")]
        public string ApplicationIsNotAvailable {
            get {
                return ((string)(this["ApplicationIsNotAvailable"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("AutoBackup is not installed.")]
        public string AutoBackupIsNotInstalled {
            get {
                return ((string)(this["AutoBackupIsNotInstalled"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("AutoBackup is not running.")]
        public string AutoBackupIsNotRunning {
            get {
                return ((string)(this["AutoBackupIsNotRunning"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("AutoSync is not installed.")]
        public string AutoSyncIsNotInstalled {
            get {
                return ((string)(this["AutoSyncIsNotInstalled"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("AutoSync is not running.")]
        public string AutoSyncIsNotRunning {
            get {
                return ((string)(this["AutoSyncIsNotRunning"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Current tags: ")]
        public string CurrentTags {
            get {
                return ((string)(this["CurrentTags"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Copyright (c) 2009 Gartelix Inc.")]
        public string ExtensionCopyright {
            get {
                return ((string)(this["ExtensionCopyright"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Restore from ")]
        public string FileRestoreFromItem {
            get {
                return ((string)(this["FileRestoreFromItem"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("More...")]
        public string FileTagsCreateNewItem {
            get {
                return ((string)(this["FileTagsCreateNewItem"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Tags")]
        public string FileTagsItem {
            get {
                return ((string)(this["FileTagsItem"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("More...")]
        public string FileTagsMoreItem {
            get {
                return ((string)(this["FileTagsMoreItem"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Add to ")]
        public string FolderAddToItem {
            get {
                return ((string)(this["FolderAddToItem"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Add to a New Sync Plan...")]
        public string FolderAddToNewSyncItem {
            get {
                return ((string)(this["FolderAddToNewSyncItem"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Already in ")]
        public string FolderAlreadyInItem {
            get {
                return ((string)(this["FolderAlreadyInItem"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Backup")]
        public string FolderBackupItem {
            get {
                return ((string)(this["FolderBackupItem"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("No plan exists")]
        public string FolderNoPlanItem {
            get {
                return ((string)(this["FolderNoPlanItem"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Back In Time...")]
        public string FolderRestoreItem {
            get {
                return ((string)(this["FolderRestoreItem"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Share")]
        public string FolderShareItem {
            get {
                return ((string)(this["FolderShareItem"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Synced in ")]
        public string FolderSyncedInItem {
            get {
                return ((string)(this["FolderSyncedInItem"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Sync")]
        public string FolderSyncItem {
            get {
                return ((string)(this["FolderSyncItem"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Help")]
        public string HelpItem {
            get {
                return ((string)(this["HelpItem"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute(" most recent):")]
        public string PostMenuItemTextMostRecent {
            get {
                return ((string)(this["PostMenuItemTextMostRecent"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Tag with (")]
        public string PreMenuItemTextTagWith {
            get {
                return ((string)(this["PreMenuItemTextTagWith"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("In order to complete this install operation, a restart of Win Explorer is needed" +
            ". Please click \"Yes\" if you want to restart it now, or \"No\" if you plan to man" +
            "ually restart it later (or Computer reboot).")]
        public string RestartExplorerDialogText {
            get {
                return ((string)(this["RestartExplorerDialogText"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Please type a name for your new tag in the Text Box.")]
        public string TagRequestBlankError {
            get {
                return ((string)(this["TagRequestBlankError"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("This tag already exists. Please type a different name.")]
        public string TagRequestDuplicateError {
            get {
                return ((string)(this["TagRequestDuplicateError"]));
            }
        }
        
        string ISettings.SettingsKey {
            get {
                return this.SettingsKey;
            }
            set {
                this.SettingsKey = value;
            }
        }
        
        event global::System.Configuration.SettingChangingEventHandler ISettings.SettingChanging {
            add {
                this.SettingChanging += value;
            }
            remove {
                this.SettingChanging -= value;
            }
        }
        
        event global::System.Configuration.SettingsLoadedEventHandler ISettings.SettingsLoaded {
            add {
                this.SettingsLoaded += value;
            }
            remove {
                this.SettingsLoaded -= value;
            }
        }
        
        event global::System.Configuration.SettingsSavingEventHandler ISettings.SettingsSaving {
            add {
                this.SettingsSaving += value;
            }
            remove {
                this.SettingsSaving -= value;
            }
        }
        
        object ISettings.GetPreviousVersion(string propertyName) {
            return this.GetPreviousVersion(propertyName);
        }
        
        void ISettings.Reload() {
            this.Reload();
        }
        
        void ISettings.Reset() {
            this.Reset();
        }
    }
}

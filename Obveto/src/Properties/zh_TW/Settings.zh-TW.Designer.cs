#pragma warning disable 1591

namespace Obveto.Properties.zh_TW {
    
    
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "8.0.0.0")]
    internal sealed class Settings : global::System.Configuration.ApplicationSettingsBase, ISettings {
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
        
        public static Settings Default {
            get {
                return defaultInstance;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("確定")]
        public string BtnOK {
            get {
                return ((string)(this["BtnOK"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("版權所有 (C) 2009 Gartelix Inc.")]
        public string LblCopyright {
            get {
                return ((string)(this["LblCopyright"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("版本： 4.0.0.114")]
        public string LblVersion {
            get {
                return ((string)(this["LblVersion"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Gartelix Backup在您的電腦上運行時才可使用本功能。請啟動Memeo Backup，然後再試一次。")]
        public string LblBackupInfo {
            get {
                return ((string)(this["LblBackupInfo"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("AutoSync在您的電腦上運行時才可使用本功能。請啟動AutoSync，然後再試一次。")]
        public string LblSyncInfo {
            get {
                return ((string)(this["LblSyncInfo"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("欲獲得更多AutoSync相關訊息，請造訪： ")]
        public string LblMoreAboutSync {
            get {
                return ((string)(this["LblMoreAboutSync"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("增加標記")]
        public string CptAddTag {
            get {
                return ((string)(this["CptAddTag"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("取消")]
        public string BtnCancel {
            get {
                return ((string)(this["BtnCancel"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("或選擇一個現有的標記：")]
        public string LblChooseTag {
            get {
                return ((string)(this["LblChooseTag"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("輸入一個新的標記：")]
        public string LblEnterTag {
            get {
                return ((string)(this["LblEnterTag"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("濾器：")]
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
        [global::System.Configuration.DefaultSettingValueAttribute("標記")]
        public string LblTags {
            get {
                return ((string)(this["LblTags"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("關於")]
        public string AboutItem {
            get {
                return ((string)(this["AboutItem"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("無法獲得相關管理員權限以完成本安裝程序。請確定您的使用者帳號包含在“管理員”群組中。例" +
            "外訊息：")]
        public string AdminRequiredDialogText {
            get {
                return ((string)(this["AdminRequiredDialogText"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Gartelix - 運用程式無法使用")]
        public string ApplicationIsNotAvailable {
            get {
                return ((string)(this["ApplicationIsNotAvailable"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("尚未安裝Memeo Backup。")]
        public string AutoBackupIsNotInstalled {
            get {
                return ((string)(this["AutoBackupIsNotInstalled"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Gartelix Backup目前沒有運行。")]
        public string AutoBackupIsNotRunning {
            get {
                return ((string)(this["AutoBackupIsNotRunning"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("尚未安裝AutoSync。")]
        public string AutoSyncIsNotInstalled {
            get {
                return ((string)(this["AutoSyncIsNotInstalled"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("AutoSync目前沒有運行。")]
        public string AutoSyncIsNotRunning {
            get {
                return ((string)(this["AutoSyncIsNotRunning"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("目前標記： ")]
        public string CurrentTags {
            get {
                return ((string)(this["CurrentTags"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("版權所有 (C) 2009 Gartelix Inc.")]
        public string ExtensionCopyright {
            get {
                return ((string)(this["ExtensionCopyright"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("修復 ")]
        public string FileRestoreFromItem {
            get {
                return ((string)(this["FileRestoreFromItem"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("更多…")]
        public string FileTagsCreateNewItem {
            get {
                return ((string)(this["FileTagsCreateNewItem"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("標記")]
        public string FileTagsItem {
            get {
                return ((string)(this["FileTagsItem"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("更多…")]
        public string FileTagsMoreItem {
            get {
                return ((string)(this["FileTagsMoreItem"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("增至 ")]
        public string FolderAddToItem {
            get {
                return ((string)(this["FolderAddToItem"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("加到一個新的同步計劃…")]
        public string FolderAddToNewSyncItem {
            get {
                return ((string)(this["FolderAddToNewSyncItem"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("已包含 ")]
        public string FolderAlreadyInItem {
            get {
                return ((string)(this["FolderAlreadyInItem"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("備份")]
        public string FolderBackupItem {
            get {
                return ((string)(this["FolderBackupItem"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("無計劃存在")]
        public string FolderNoPlanItem {
            get {
                return ((string)(this["FolderNoPlanItem"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("回復時間…")]
        public string FolderRestoreItem {
            get {
                return ((string)(this["FolderRestoreItem"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("分享")]
        public string FolderShareItem {
            get {
                return ((string)(this["FolderShareItem"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("進行同步 ")]
        public string FolderSyncedInItem {
            get {
                return ((string)(this["FolderSyncedInItem"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("同步")]
        public string FolderSyncItem {
            get {
                return ((string)(this["FolderSyncItem"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("說明")]
        public string HelpItem {
            get {
                return ((string)(this["HelpItem"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute(" 最新的)：")]
        public string PostMenuItemTextMostRecent {
            get {
                return ((string)(this["PostMenuItemTextMostRecent"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("標記(")]
        public string PreMenuItemTextTagWith {
            get {
                return ((string)(this["PreMenuItemTextTagWith"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("必須重新啟動Win Explorer才可完成本安裝程序。按“是”立刻重新啟動，如欲稍後手動重新啟" +
            "動(或電腦重新開機)則請按“否”。")]
        public string RestartExplorerDialogText {
            get {
                return ((string)(this["RestartExplorerDialogText"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("請在以下文字框中輸入您新標記的名稱。")]
        public string TagRequestBlankError {
            get {
                return ((string)(this["TagRequestBlankError"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("本標記已存在。請輸入一個不同的名稱。")]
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

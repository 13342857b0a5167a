#pragma warning disable 1591

namespace Obveto.Properties.zh_CN {
    
    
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
        [global::System.Configuration.DefaultSettingValueAttribute("确定")]
        public string BtnOK {
            get {
                return ((string)(this["BtnOK"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("版本所有 (C) 2009 Gartelix Inc.")]
        public string LblCopyright {
            get {
                return ((string)(this["LblCopyright"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("版本: 4.0.0.114")]
        public string LblVersion {
            get {
                return ((string)(this["LblVersion"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("此功能只有在 Gartelix Backup 运行过程中可用。请启动 Gartelix Backup，然后重试。")]
        public string LblBackupInfo {
            get {
                return ((string)(this["LblBackupInfo"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("此功能只有在 AutoSync 运行过程中可用。请情启动 AutoSync，然后重试。")]
        public string LblSyncInfo {
            get {
                return ((string)(this["LblSyncInfo"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("要获得更多关于 AutoSync 的信息，请访问： ")]
        public string LblMoreAboutSync {
            get {
                return ((string)(this["LblMoreAboutSync"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("添加标记")]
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
        [global::System.Configuration.DefaultSettingValueAttribute("或选择一个已存在的标记：")]
        public string LblChooseTag {
            get {
                return ((string)(this["LblChooseTag"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("输入新的标记：")]
        public string LblEnterTag {
            get {
                return ((string)(this["LblEnterTag"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("筛选：")]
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
        [global::System.Configuration.DefaultSettingValueAttribute("标记")]
        public string LblTags {
            get {
                return ((string)(this["LblTags"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("关于")]
        public string AboutItem {
            get {
                return ((string)(this["AboutItem"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("无法执行此安装程序要求的某些管理指令。请确认您的用户账户是“管理员”成员。意外信息：" +
            "")]
        public string AdminRequiredDialogText {
            get {
                return ((string)(this["AdminRequiredDialogText"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Gartelix - 应用程序不存在")]
        public string ApplicationIsNotAvailable {
            get {
                return ((string)(this["ApplicationIsNotAvailable"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Gartelix Backup 尚未安装。")]
        public string AutoBackupIsNotInstalled {
            get {
                return ((string)(this["AutoBackupIsNotInstalled"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Gartelix Backup 尚未运行。")]
        public string AutoBackupIsNotRunning {
            get {
                return ((string)(this["AutoBackupIsNotRunning"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("AutoSync 尚未安装。")]
        public string AutoSyncIsNotInstalled {
            get {
                return ((string)(this["AutoSyncIsNotInstalled"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("AutoSync 尚未运行。")]
        public string AutoSyncIsNotRunning {
            get {
                return ((string)(this["AutoSyncIsNotRunning"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("当前标记： ")]
        public string CurrentTags {
            get {
                return ((string)(this["CurrentTags"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("版本所有 (C) 2009 Gartelix Inc.")]
        public string ExtensionCopyright {
            get {
                return ((string)(this["ExtensionCopyright"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("恢复 ")]
        public string FileRestoreFromItem {
            get {
                return ((string)(this["FileRestoreFromItem"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("更多...")]
        public string FileTagsCreateNewItem {
            get {
                return ((string)(this["FileTagsCreateNewItem"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("标记")]
        public string FileTagsItem {
            get {
                return ((string)(this["FileTagsItem"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("更多...")]
        public string FileTagsMoreItem {
            get {
                return ((string)(this["FileTagsMoreItem"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("添加 ")]
        public string FolderAddToItem {
            get {
                return ((string)(this["FolderAddToItem"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("添加新的同步计划...")]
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
        [global::System.Configuration.DefaultSettingValueAttribute("备份")]
        public string FolderBackupItem {
            get {
                return ((string)(this["FolderBackupItem"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("没有已存在的计划")]
        public string FolderNoPlanItem {
            get {
                return ((string)(this["FolderNoPlanItem"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("及时备份...")]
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
        [global::System.Configuration.DefaultSettingValueAttribute("同步于 ")]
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
        [global::System.Configuration.DefaultSettingValueAttribute("帮助")]
        public string HelpItem {
            get {
                return ((string)(this["HelpItem"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute(" 最近）：")]
        public string PostMenuItemTextMostRecent {
            get {
                return ((string)(this["PostMenuItemTextMostRecent"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("标记于（")]
        public string PreMenuItemTextTagWith {
            get {
                return ((string)(this["PreMenuItemTextTagWith"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("需要重新启动 Windows Explorer，才能完成安装。如果希望马上重新启动，请点击“是”；如果希望稍后重新启动，请点击“否”。")]
        public string RestartExplorerDialogText {
            get {
                return ((string)(this["RestartExplorerDialogText"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("请在文本框中输入名称和新的标记。")]
        public string TagRequestBlankError {
            get {
                return ((string)(this["TagRequestBlankError"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("此标记已被使用。请输入另外的名称。")]
        public string TagRequestDuplicateError {
            get {
                return ((string)(this["TagRequestDuplicateError"]));
            }
        }
        
        string ISettings.SettingsKey {
            get => this.SettingsKey;
            set => this.SettingsKey = value;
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
        
        object ISettings.GetPreviousVersion(string e) => this.GetPreviousVersion(e);
        
        void ISettings.Reload() => this.Reload();
        
        void ISettings.Reset() => this.Reset();
    }
}

#pragma warning restore 1591

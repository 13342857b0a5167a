/*
 * Describes a settings object as an interface. The first group of members has the same signatures
 * as System.Configuration.ApplicationSettingsBase, so a class derived from it already supplies
 * them: context, property collections, indexer, change events, Reload, Reset, Save and Upgrade.
 * The remaining members are read-only strings for button captions, labels, menu items, dialog
 * texts and error messages. Callers can depend on this interface instead of a concrete settings
 * class.
 */
namespace Obveto.Properties {
    
    
    internal interface ISettings {
        System.Configuration.SettingsContext Context {
            get;
        }
        
        System.Configuration.SettingsPropertyCollection Properties {
            get;
        }
        
        System.Configuration.SettingsPropertyValueCollection PropertyValues {
            get;
        }
        
        /// <summary>
        /// SettingsKey is the only named property here with a setter; the indexer is the only other
        /// writable member.
        /// </summary>
        string SettingsKey {
            get;
            set;
        }
        
        /// <summary>
        /// Gets or sets a setting by property name as an untyped object, so the caller has to cast
        /// the result to the setting's type.
        /// </summary>
        object this[string propertyName] {
            get;
            set;
        }
        
        /// <summary>
        /// Handlers for SettingChanging and SettingsSaving receive cancelable event arguments, so a
        /// subscriber can stop a change or a save.
        /// </summary>
        event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        
        event System.Configuration.SettingChangingEventHandler SettingChanging;
        
        event System.Configuration.SettingsLoadedEventHandler SettingsLoaded;
        
        event System.Configuration.SettingsSavingEventHandler SettingsSaving;
        
        object GetPreviousVersion(string propertyName);
        
        /// <summary>
        /// Reload, Reset, Save and Upgrade take no arguments and return nothing, so failures can
        /// only surface through exceptions or the events above.
        /// </summary>
        void Reload();
        
        void Reset();
        
        void Save();
        
        void Upgrade();
        
        /// <summary>
        /// Only getters from here on: the text properties can't be changed through this interface,
        /// even if the implementing class allows it.
        /// </summary>
        string BtnOK {
            get;
        }
        
        string BtnCancel {
            get;
        }
        
        string LblCopyright {
            get;
        }
        
        string LblVersion {
            get;
        }
        
        string LblBackupInfo {
            get;
        }
        
        string LblSyncInfo {
            get;
        }
        
        string LblMoreAboutSync {
            get;
        }
        
        string CptAddTag {
            get;
        }
        
        string LblChooseTag {
            get;
        }
        
        string LblEnterTag {
            get;
        }
        
        string LblFilter {
            get;
        }
        
        string LblLastUpdate {
            get;
        }
        
        string LblTags {
            get;
        }
        
        string AboutItem {
            get;
        }
        
        string AdminRequiredDialogText {
            get;
        }
        
        string ApplicationIsNotAvailable {
            get;
        }
        
        string AutoBackupIsNotInstalled {
            get;
        }
        
        string AutoBackupIsNotRunning {
            get;
        }
        
        string AutoSyncIsNotInstalled {
            get;
        }
        
        string AutoSyncIsNotRunning {
            get;
        }
        
        string CurrentTags {
            get;
        }
        
        string ExtensionCopyright {
            get;
        }
        
        string FileRestoreFromItem {
            get;
        }
        
        string FileTagsCreateNewItem {
            get;
        }
        
        string FileTagsItem {
            get;
        }
        
        string FileTagsMoreItem {
            get;
        }
        
        string FolderAddToItem {
            get;
        }
        
        string FolderAddToNewSyncItem {
            get;
        }
        
        string FolderAlreadyInItem {
            get;
        }
        
        string FolderBackupItem {
            get;
        }
        
        string FolderNoPlanItem {
            get;
        }
        
        string FolderRestoreItem {
            get;
        }
        
        string FolderShareItem {
            get;
        }
        
        string FolderSyncedInItem {
            get;
        }
        
        string FolderSyncItem {
            get;
        }
        
        string HelpItem {
            get;
        }
        
        string PostMenuItemTextMostRecent {
            get;
        }
        
        string PreMenuItemTextTagWith {
            get;
        }
        
        string RestartExplorerDialogText {
            get;
        }
        
        string TagRequestBlankError {
            get;
        }
        
        string TagRequestDuplicateError {
            get;
        }
    }
}

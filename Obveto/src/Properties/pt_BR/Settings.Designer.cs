#pragma warning disable 1591

namespace Obveto.Properties.pt_BR {
    
    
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
        [global::System.Configuration.DefaultSettingValueAttribute("Versão: 4.0.0.114")]
        public string LblVersion {
            get {
                return ((string)(this["LblVersion"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Este recurso só fica disponível durante a execução do Gartelix Backup no com" +
            "putador. lnicie o Gartelix Backup e tente novamente.")]
        public string LblBackupInfo {
            get {
                return ((string)(this["LblBackupInfo"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Este recurso só fica disponível durante a execução do AutoSync no computado" +
            "r. Inicie o AutoSync e tente novamente.")]
        public string LblSyncInfo {
            get {
                return ((string)(this["LblSyncInfo"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Para saber mais sobre o AutoSync, visite: ")]
        public string LblMoreAboutSync {
            get {
                return ((string)(this["LblMoreAboutSync"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Adicionar etiqueta")]
        public string CptAddTag {
            get {
                return ((string)(this["CptAddTag"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Cancelar")]
        public string BtnCancel {
            get {
                return ((string)(this["BtnCancel"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Ou escolha uma etiqueta existente:")]
        public string LblChooseTag {
            get {
                return ((string)(this["LblChooseTag"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Insira uma nova etiqueta:")]
        public string LblEnterTag {
            get {
                return ((string)(this["LblEnterTag"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Filtrar:")]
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
        [global::System.Configuration.DefaultSettingValueAttribute("Etiquetas")]
        public string LblTags {
            get {
                return ((string)(this["LblTags"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Sobre")]
        public string AboutItem {
            get {
                return ((string)(this["AboutItem"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Falha ao executar algumas operações administrativas exigidas por este procedi" +
            "mento de instalação. Certifique-se de que sua conta de usuário é membro do grupo" +
            " \"Administradores\". Mensagem de exceção:")]
        public string AdminRequiredDialogText {
            get {
                return ((string)(this["AdminRequiredDialogText"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Gartelix — o aplicativo não está disponível")]
        public string ApplicationIsNotAvailable {
            get {
                return ((string)(this["ApplicationIsNotAvailable"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("O Gartelix Backup não está instalado.")]
        public string AutoBackupIsNotInstalled {
            get {
                return ((string)(this["AutoBackupIsNotInstalled"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("O Gartelix Backup não está sendo executado.")]
        public string AutoBackupIsNotRunning {
            get {
                return ((string)(this["AutoBackupIsNotRunning"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("O AutoSync não está instalado.")]
        public string AutoSyncIsNotInstalled {
            get {
                return ((string)(this["AutoSyncIsNotInstalled"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("O AutoSync não está sendo executado.")]
        public string AutoSyncIsNotRunning {
            get {
                return ((string)(this["AutoSyncIsNotRunning"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Etiquetas atuais: ")]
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
        [global::System.Configuration.DefaultSettingValueAttribute("Restaurar de ")]
        public string FileRestoreFromItem {
            get {
                return ((string)(this["FileRestoreFromItem"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Mais...")]
        public string FileTagsCreateNewItem {
            get {
                return ((string)(this["FileTagsCreateNewItem"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Etiquetas")]
        public string FileTagsItem {
            get {
                return ((string)(this["FileTagsItem"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Mais...")]
        public string FileTagsMoreItem {
            get {
                return ((string)(this["FileTagsMoreItem"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Adicionar a ")]
        public string FolderAddToItem {
            get {
                return ((string)(this["FolderAddToItem"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Adicionar a um Novo plano de sincronização...")]
        public string FolderAddToNewSyncItem {
            get {
                return ((string)(this["FolderAddToNewSyncItem"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Já entrou ")]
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
        [global::System.Configuration.DefaultSettingValueAttribute("Não há planos")]
        public string FolderNoPlanItem {
            get {
                return ((string)(this["FolderNoPlanItem"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Voltar...")]
        public string FolderRestoreItem {
            get {
                return ((string)(this["FolderRestoreItem"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Compartilhar")]
        public string FolderShareItem {
            get {
                return ((string)(this["FolderShareItem"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Sincronizado em ")]
        public string FolderSyncedInItem {
            get {
                return ((string)(this["FolderSyncedInItem"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Sincronizar")]
        public string FolderSyncItem {
            get {
                return ((string)(this["FolderSyncItem"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Ajuda")]
        public string HelpItem {
            get {
                return ((string)(this["HelpItem"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute(" mais recente):")]
        public string PostMenuItemTextMostRecent {
            get {
                return ((string)(this["PostMenuItemTextMostRecent"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Marcar com (")]
        public string PreMenuItemTextTagWith {
            get {
                return ((string)(this["PreMenuItemTextTagWith"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Para concluir este procedimento de instalação, é necessário reiniciar o Win Expl" +
            "orer. Clique em \"Sim\", caso deseje reiniciar agora ou \"Não\", caso reinicie mais " +
            "tarde manualmente (ou Reinicialização do computador). ")]
        public string RestartExplorerDialogText {
            get {
                return ((string)(this["RestartExplorerDialogText"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Digite um nome para sua nova etiqueta na Caixa de Texto.")]
        public string TagRequestBlankError {
            get {
                return ((string)(this["TagRequestBlankError"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Essa etiqueta já existe. Digite outro nome. ")]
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

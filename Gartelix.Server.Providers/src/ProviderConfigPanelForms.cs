using System.Collections;
using System.Windows.Forms;

using Galvilix.EvriMex.Providers;
using XMLSettings;

namespace Gartelix.Server.Providers
{
	/// <summary>
	/// The forms of the IProviderConfigPanel calls that the engine's panel container and the
	/// configuration wizard make, handed on to the forms these panels implement.
	/// </summary>
	public abstract class ProviderConfigPanelForms : UserControl
	{
		public abstract void Initialize(RuleTask task, Settings settings, string driveLetter);
		public abstract bool CommitConfiguration(Settings settings, RuleTask task);

		public void Initialize(Settings settings, bool creating, string driveLetter) { Initialize(creating ? RuleTask.NEWPROVIDER : RuleTask.CHANGESETTINGS, settings, driveLetter); }
		// The folder the user picked in Explorer for a new sync plan (ConfigWizard.RunSyncConfigWizardWithPath) is the left folder.
		public void Initialize(Settings settings, bool creating, Hashtable ruleConfig) { Initialize(ruleConfig["task"] is RuleTask ? (RuleTask)ruleConfig["task"] : RuleTask.CHANGESETTINGS, settings, ruleConfig["UserSelectedPath"] as string ?? string.Empty); }
		public bool CommitConfiguration(Settings settings, RuleTask task, bool bCopyOneClick) { return CommitConfiguration(settings, task); }
		public bool CommitConfiguration(Hashtable config) { return CommitConfiguration((Settings)config["provider_instance_settings"], (RuleTask)config["task"]); }
		public string GetTask() { return string.Empty; }
	}
}

using System;
using System.Collections;

using Galvilix.EvriMex.Utility;
using XMLSettings;

namespace Galvilix.EvriMex.Providers
{
	/// <summary>
	/// The settings panel of a provider, as ProviderConfigPanelContainer and the configuration
	/// wizard drive it. It carries every form of the calls its callers make.
	/// </summary>
	[CLSCompliant(false)]
	public interface IProviderConfigPanel
	{
		void		Initialize(Settings settings, bool creating, string driveLetter);
		void		Initialize(Settings settings, bool creating, Hashtable ruleConfig);

		string		GetJobName();
		void		SetJobName(string name);
		string		GetTask();
		void		HideOptionsPanel();

		bool		ValidateSettings(string instanceID, string instanceName, Hashtable ruleConfig);
		bool		IsV1Job();
		bool		IsPasswordValid(string jobPassword);
		SpaceInfo	GetSpaceInformation(Settings config);
		SpaceInfo	ValidateConfiguration(Settings config);
		Settings	SerializeSettings();

		bool		CommitConfiguration(Settings settings, RuleTask task, bool bCopyOneClick);
		bool		CommitConfiguration(Hashtable config);
	}
}

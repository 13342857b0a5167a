using System.Windows.Forms;

using Galvilix.EvriMex.MessageQueue;
using Galvilix.EvriMex.Utility;

namespace Galvilix.EvriMex.Providers 
{
	public enum RuleTask
	{
		/// <summary>
		/// FIRSTRUN is fixed at 0. The rest count up in declaration order.
		/// </summary>
		FIRSTRUN = 0,
		NEWPROVIDER,
		REATTACH,
		REATTACH_AND_RESTORE,
		CHANGEWHAT,
		CHANGESETTINGS,
		// the FTP panel's tasks: share an existing plan, or reattach one to restore from it
		Share,
		Restore,
		// the tasks of the configuration wizard (020); RunQuickPick3, the quick pick page opened on
		// an existing plan, is CHANGEWHAT under its newer name
		None, ConfigureProvider, CheckProcessState, Backup, BareMetalRecovery, RestoreInactive, RestoreAndReactivate,
		EmailPhotos, EmailPhotosToPhotoShare, GetRestoreFiles, ListAndConfigure, ModifyMembership, SelectRulesAppend,
		SelectRulesSelectOnly, modify,
		RunQuickPick3 = CHANGEWHAT
	}
}

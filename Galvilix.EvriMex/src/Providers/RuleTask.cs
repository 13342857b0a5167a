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
		// the tasks of the configuration wizard (020); three are older tasks under their newer
		// names: a new backup plan set up on a drive (ConfigureProvider, Backup: NEWPROVIDER) and the
		// quick pick page opened on an existing plan (RunQuickPick3: CHANGEWHAT)
		None, CheckProcessState, BareMetalRecovery, RestoreInactive, RestoreAndReactivate,
		EmailPhotos, EmailPhotosToPhotoShare, GetRestoreFiles, ListAndConfigure, ModifyMembership, SelectRulesAppend,
		SelectRulesSelectOnly, modify,
		ConfigureProvider = NEWPROVIDER,
		Backup = NEWPROVIDER,
		RunQuickPick3 = CHANGEWHAT,
		// the online panel's names: reattach a stored plan (it asks for one), reattach to restore,
		// change the settings; and the tasks of another wizard, which nothing here sets
		kCreate = REATTACH, kSwitch = REATTACH, kRestore = REATTACH_AND_RESTORE, kExpert = CHANGESETTINGS,
		kApplyName = 100, kUnassign = 101,
		// the internet-disk panel's: change only the local folder
		Sync = CHANGEWHAT
	}
}

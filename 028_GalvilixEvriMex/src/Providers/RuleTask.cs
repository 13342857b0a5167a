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
		// the online panel's names: reattach a stored plan (it asks for one), reattach to restore,
		// change the settings; and the tasks of another wizard, which nothing here sets
		kCreate = REATTACH, kSwitch = REATTACH, kRestore = REATTACH_AND_RESTORE, kExpert = CHANGESETTINGS,
		kApplyName = 100, kUnassign = 101,
		// the internet-disk panel's: change only the local folder
		Sync = CHANGEWHAT
	}
}

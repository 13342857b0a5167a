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
		// the online panel's names of the same tasks
		kCreate = FIRSTRUN, kSwitch = NEWPROVIDER, kApplyName = REATTACH, kRestore = REATTACH_AND_RESTORE,
		kUnassign = CHANGEWHAT, kExpert = CHANGESETTINGS,
		// the internet-disk panel's: change only the local folder
		Sync = CHANGEWHAT
	}
}

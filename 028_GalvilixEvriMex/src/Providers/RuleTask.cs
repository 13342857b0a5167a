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
		Restore
	}
}

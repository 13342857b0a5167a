using System;

namespace Galvilix.EvriMex.UI
{
	/// <summary>
	/// Which processing rules to show: all, the default ones or those the user added.
	/// </summary>
	public enum ProcessingRulesUserAdded
	{
		AllRules,
		DefaultRules,
		UserAddedRules,
		Yes = UserAddedRules
	}

	/// <summary>
	/// Rule type to be displayed CheckedListBox.
	/// </summary>
	public enum ProcessingRulesAction
	{
		Include,
		Exclude,
		// the one-click backup rule: everything on the drive that changed
		Delta
	}

	/// <summary>
	/// Which processing rules to show by selection state.
	/// </summary>
	public enum ProcessingRulesSelection
	{
		All,
		Selected,
		Unselected,
		SelectedOnly = Selected,
		Configured = Selected
	}

	/// <summary>
	/// Disk is 0, so HasFlag(Disk) is always true. IPC (3) equals Printer | Device, so compare the
	/// low bits for equality.
	/// </summary>
	[Flags] public enum ShareType
	{
		Disk              = 0x00000000,
		Printer           = 0x00000001,
		Device            = 0x00000002,
		IPC               = 0x00000003,
		Special           = unchecked((int)0x80000000)
	}
}

using System.Windows.Forms;

namespace Galvilix.Utility
{
	/// <summary>
	/// A list view whose owner shows a tooltip for the item under the mouse (RemapRulePathsDlg);
	/// double buffered so the tooltip does not make it flicker.
	/// </summary>
	public class ListViewItemHover : ListView
	{
		public ListViewItemHover()
		{
			DoubleBuffered = true;
		}
	}
}

using System.Windows.Forms;

namespace Galvilix.Utility
{
	/// <summary>
	/// A ListView that paints through a back buffer, so it does not flicker while its items change
	/// (the restore wizard's tag list checks and unchecks items as the user searches).
	/// </summary>
	public class ListViewNF : ListView
	{
		public ListViewNF()
		{
			SetStyle(ControlStyles.OptimizedDoubleBuffer | ControlStyles.AllPaintingInWmPaint, true);
		}
	}
}

/*
 * Parent controls keep their child controls in a sorted list keyed by IExtendedPanelKey; each
 * child links back to its parent, and both share selection and hover calls.
 */
using System.Windows.Forms;

using Galvilix.UI;

namespace Galvilix.Utility
{
		public interface IParentUserControl : ICustomUserControl
		{
				CustomSortedList<IExtendedPanelKey, IChildUserControl> Items { get; }
		}

		public interface IChildUserControl : ICustomUserControl 
		{
				IParentUserControl ParentUserControl { get; set; }
		}

		public interface ICustomUserControl
		{
				void SetSelection();
				void RemoveSelection();
				void SetHover();
				void RemoveHover();
		}

		public interface IExtendedPanelKey
		{
				int Degree { get; set; }
		}
}

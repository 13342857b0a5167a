using System;
using System.Windows.Forms;
using Galvilix.Utility;
using Galvilix.EvriMex.DataAccess;

namespace Galvilix.EvriMex.UI
{
	/// <summary>
	/// One pick of a QuickPickListView: a processing rule, with the number and size of the files
	/// it covers in the second and third columns.
	/// </summary>
	public class QuickPickListViewItem : ListViewItem
	{
		private ProcessingRules.ProcessingRuleRow mRow;
		private FSTally2Info mTotals = new FSTally2Info();
		private bool mTallying;
		private bool mTagUpdating;

		internal FSTally2Command Command;
		internal FSTally2Collection TallyCollection;

		public QuickPickListViewItem(ProcessingRules.ProcessingRuleRow row)
			: base(new string[] { row.Description, string.Empty, string.Empty })
		{
			mRow = row;
			Checked = row.Enabled;
			// Image 0 is the rule icon, 1 the folder icon for a pick of a plain folder.
			string path = row.GetPathRows().Length > 0 ? row.GetPathRows()[0].Path_text : "*";
			ImageIndex = (path == "*" || path.StartsWith("[")) ? 0 : 1;
		}

		public ProcessingRules.ProcessingRuleRow Row
		{
			get { return mRow; }
		}

		/// <summary>
		/// Whether the pick's rule is on (QuickPick2 turns it off when the user declines a pick).
		/// </summary>
		public bool Enabled
		{
			get { return mRow.Enabled; }
			set { mRow.Enabled = value; }
		}

		/// <summary>
		/// True while the files of this pick are being counted.
		/// </summary>
		public bool Tallying
		{
			get { return mTallying; }
			set { mTallying = value; }
		}

		/// <summary>
		/// True while the tagged files of this pick are being counted.
		/// </summary>
		public bool TagUpdating
		{
			get { return mTagUpdating; }
			set { mTagUpdating = value; }
		}

		public FSTally2Info Totals
		{
			get { return mTotals; }
		}

		public void UpdateTotals(FSTally2Info totals)
		{
			mTotals = totals;
			SubItems[1].Text = totals.TotalFiles.ToString();
			SubItems[2].Text = Formatter.Instance.BytesToKBMBGB((ulong)totals.TotalBytes);
		}
	}
}

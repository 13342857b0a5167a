/*
 * Raises UpdateSelectedSize whenever the "Less than 100 MB" box is ticked or cleared, passing the
 * value 100 only while it is ticked.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace Galvilix.BMU.Configuration
{
	public partial class DownloadFilterBySize : System.Windows.Forms.UserControl
	{
		public event UpdateSelectedSizeHandler UpdateSelectedSize;
		public DownloadFilterBySize()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
		}

		private void mLessThan100_CheckedChanged(object sender, System.EventArgs e)
		{
			SizeListEventArgs e2 = new SizeListEventArgs();
			if (mLessThan100.Checked)
			{
				// The list carries 100, matching the checkbox's 100 MB text; a cleared box adds
				// nothing.
				e2.size.Add(100);
			}
			// Listeners see every change, including unticking.
			if(UpdateSelectedSize !=null)
			{
				UpdateSelectedSize(this, e2);           
			}

		}
	}
}

using System;
using System.Drawing;
using System.Windows.Forms;
namespace Microsoft.Windows.Forms.Navigation
{
	public class LinkLabel : System.Windows.Forms.LinkLabel

	{
		//set and use to revert to the correct color if
		//the client is setting the LinkColor at run time.
		private Color saveLinkColor = Color.Empty; 

		protected override void OnMouseEnter(EventArgs e)
		{
			base.OnMouseEnter (e);

			// Colors only change at run time so the designer never persists the hover color.
			if (!this.DesignMode)
			{
				// Saved on every enter so a LinkColor set at run time is what gets restored on
				// leave.
				saveLinkColor = this.LinkColor;
				this.LinkColor = this.ActiveLinkColor;
			}
		}

		protected override void OnMouseUp(MouseEventArgs e)
		{
			switch(e.Button)
			{
				// The extra back/forward buttons are swallowed here, so they never raise the base
				// mouse-up handling.
				case MouseButtons.XButton1:
				case MouseButtons.XButton2:
					break;

				default:
					base.OnMouseUp (e);
					break;
			}
		}

		

		protected override void OnMouseLeave(EventArgs e)
		{
			base.OnMouseLeave (e);
			if (!this.DesignMode)
			{
				this.LinkColor = saveLinkColor;
			}
		}
	}
}

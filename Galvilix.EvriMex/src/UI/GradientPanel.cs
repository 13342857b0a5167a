using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace Galvilix.EvriMex.UI
{
	/// <summary>
	/// Panel whose background blends from Color1 to Color2, top to bottom or left to right. A
	/// background image, when set, is drawn instead.
	/// </summary>
	public class GradientPanel : System.Windows.Forms.Panel
	{
		public enum GRADIENTDIR
		{
			VERTICAL,
			HORIZONTAL
		}

		private Color mColor1 = Color.White;
		private Color mColor2 = Color.White;
		private GRADIENTDIR mGradientDir = GRADIENTDIR.VERTICAL;

		public GradientPanel()
		{
			this.SetStyle(ControlStyles.ResizeRedraw | ControlStyles.OptimizedDoubleBuffer, true);
		}

		public Color Color1
		{
			get { return mColor1; }
			set { mColor1 = value; Invalidate(); }
		}

		public Color Color2
		{
			get { return mColor2; }
			set { mColor2 = value; Invalidate(); }
		}

		public GRADIENTDIR GradientDir
		{
			get { return mGradientDir; }
			set { mGradientDir = value; Invalidate(); }
		}

		protected override void OnPaintBackground(PaintEventArgs e)
		{
			if (this.BackgroundImage != null || this.ClientRectangle.Width == 0 || this.ClientRectangle.Height == 0)
			{
				base.OnPaintBackground(e);
				return;
			}
			LinearGradientMode mode = (mGradientDir == GRADIENTDIR.VERTICAL) ? LinearGradientMode.Vertical : LinearGradientMode.Horizontal;
			using (LinearGradientBrush brush = new LinearGradientBrush(this.ClientRectangle, mColor1, mColor2, mode))
			{
				e.Graphics.FillRectangle(brush, this.ClientRectangle);
			}
		}
	}
}

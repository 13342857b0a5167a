using System;
using System.Drawing;
using System.Windows.Forms;

namespace Galvilix.BMU.Configuration
{
	/// <summary>
	/// One provider on SelectProviderType2: its icon above its name. The page keeps the
	/// RegisteredProvider in Tag and marks the chosen button with IsSelected.
	/// </summary>
	public class ProviderSelectionButton : UserControl
	{
		private PictureBox mProviderImage;
		private Label mProviderLabel;
		private bool mIsSelected = false;

		public ProviderSelectionButton()
		{
			mProviderImage = new PictureBox();
			mProviderLabel = new Label();
			SuspendLayout();
			mProviderImage.Location = new Point(24, 4);
			mProviderImage.Size = new Size(48, 48);
			mProviderImage.SizeMode = PictureBoxSizeMode.Zoom;
			mProviderImage.Cursor = Cursors.Hand;
			mProviderLabel.Location = new Point(2, 54);
			mProviderLabel.Size = new Size(92, 30);
			mProviderLabel.TextAlign = ContentAlignment.TopCenter;
			mProviderLabel.Cursor = Cursors.Hand;
			Controls.Add(mProviderImage);
			Controls.Add(mProviderLabel);
			Size = new Size(96, 86);
			Cursor = Cursors.Hand;
			BackColor = Color.Gainsboro;
			ResumeLayout(false);
		}

		public PictureBox ProviderImage
		{
			get { return mProviderImage; }
		}

		public Label ProviderLabel
		{
			get { return mProviderLabel; }
		}

		public bool IsSelected
		{
			get { return mIsSelected; }
			set
			{
				mIsSelected = value;
				BackColor = value ? Color.White : Color.Gainsboro;
				Invalidate();
			}
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
			if (mIsSelected)
			{
				ControlPaint.DrawBorder(e.Graphics, ClientRectangle, SystemColors.Highlight, ButtonBorderStyle.Solid);
			}
		}
	}
}

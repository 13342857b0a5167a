using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace Galvilix.BMU.Configuration
{
	/// <summary>
	/// A row of StarCount stars. Clicking a star makes it the SelectedStar (1 based, 0 for none)
	/// and raises Click; the stars up to the one under the mouse show in HoverColor.
	/// </summary>
	public class StarRatingControl : Control
	{
		private int mStarCount = 5;
		private int mSelectedStar = 0;
		private int mHoverStar = 0;
		private int mStarSpacing = 8;
		private int mLeftMargin = 2;
		private int mRightMargin = 2;
		private int mTopMargin = 2;
		private int mBottomMargin = 2;
		private int mOutlineThickness = 1;
		private Color mOutlineColor = Color.DarkGray;
		private Color mHoverColor = Color.Yellow;
		private Color mSelectedColor = Color.Yellow;

		public StarRatingControl()
		{
			SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw | ControlStyles.UserPaint, true);
		}

		public int StarCount { get { return mStarCount; } set { mStarCount = value; Invalidate(); } }
		public int StarSpacing { get { return mStarSpacing; } set { mStarSpacing = value; Invalidate(); } }
		public int LeftMargin { get { return mLeftMargin; } set { mLeftMargin = value; Invalidate(); } }
		public int RightMargin { get { return mRightMargin; } set { mRightMargin = value; Invalidate(); } }
		public int TopMargin { get { return mTopMargin; } set { mTopMargin = value; Invalidate(); } }
		public int BottomMargin { get { return mBottomMargin; } set { mBottomMargin = value; Invalidate(); } }
		public int OutlineThickness { get { return mOutlineThickness; } set { mOutlineThickness = value; Invalidate(); } }
		public Color OutlineColor { get { return mOutlineColor; } set { mOutlineColor = value; Invalidate(); } }
		public Color HoverColor { get { return mHoverColor; } set { mHoverColor = value; Invalidate(); } }
		public Color SelectedColor { get { return mSelectedColor; } set { mSelectedColor = value; Invalidate(); } }

		public int SelectedStar
		{
			get { return mSelectedStar; }
			set { mSelectedStar = Math.Max(0, Math.Min(value, mStarCount)); Invalidate(); }
		}

		private int StarSize
		{
			get
			{
				int height = Height - mTopMargin - mBottomMargin;
				int width = (Width - mLeftMargin - mRightMargin - (mStarCount - 1) * mStarSpacing) / Math.Max(1, mStarCount);
				return Math.Max(1, Math.Min(height, width));
			}
		}

		/// <summary>
		/// The star (1 based) under x, or 0 left of the first star.
		/// </summary>
		private int StarAt(int x)
		{
			int star = (x - mLeftMargin) / (StarSize + mStarSpacing) + 1;
			return x < mLeftMargin ? 0 : Math.Min(star, mStarCount);
		}

		protected override void OnMouseMove(MouseEventArgs e)
		{
			base.OnMouseMove(e);
			if (Enabled && StarAt(e.X) != mHoverStar)
			{
				mHoverStar = StarAt(e.X);
				Invalidate();
			}
		}

		protected override void OnMouseLeave(EventArgs e)
		{
			base.OnMouseLeave(e);
			mHoverStar = 0;
			Invalidate();
		}

		protected override void OnMouseDown(MouseEventArgs e)
		{
			if (Enabled)
			{
				mSelectedStar = StarAt(e.X);
				Invalidate();
			}
			base.OnMouseDown(e);
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
			e.Graphics.SmoothingMode = SmoothingMode.AntiAlias;
			int size = StarSize;
			using (Pen outline = new Pen(mOutlineColor, mOutlineThickness))
			{
				for (int i = 0; i < mStarCount; i++)
				{
					PointF[] points = StarPoints(mLeftMargin + i * (size + mStarSpacing), mTopMargin, size);
					Color fill = (mHoverStar > i) ? mHoverColor : (mSelectedStar > i) ? mSelectedColor : BackColor;
					if (!Enabled && fill != BackColor)
					{
						fill = SystemColors.ControlDark;
					}
					using (Brush brush = new SolidBrush(fill))
					{
						e.Graphics.FillPolygon(brush, points);
					}
					e.Graphics.DrawPolygon(outline, points);
				}
			}
		}

		private static PointF[] StarPoints(int left, int top, int size)
		{
			PointF[] points = new PointF[10];
			float radius = size / 2f;
			for (int i = 0; i < 10; i++)
			{
				double angle = Math.PI * i / 5 - Math.PI / 2;
				float r = (i % 2 == 0) ? radius : radius * 0.45f;
				points[i] = new PointF(left + radius + (float)(r * Math.Cos(angle)), top + radius + (float)(r * Math.Sin(angle)));
			}
			return points;
		}
	}
}

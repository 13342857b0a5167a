// Stand-in for the VistaStyleProgressBar control library, written from its caller (030 UsageCtrl.cs): a bar
// filled from MinValue to Value with a gradient from StartColor to EndColor over BackgroundColor.
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace VistaStyleProgressBar
{
    public class ProgressBar : Control
    {
        private ulong mMinValue;
        private ulong mMaxValue = 100;
        private ulong mValue;
        private Color mStartColor = Color.Green;
        private Color mEndColor = Color.Green;
        private Color mBackgroundColor = Color.LightGray;

        public ProgressBar()
        {
            SetStyle(ControlStyles.SupportsTransparentBackColor | ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint |
                     ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw, true);
        }

        public ulong MinValue { get { return mMinValue; } set { mMinValue = value; Invalidate(); } }
        public ulong MaxValue { get { return mMaxValue; } set { mMaxValue = value; Invalidate(); } }
        public ulong Value { get { return mValue; } set { mValue = value; Invalidate(); } }
        public Color StartColor { get { return mStartColor; } set { mStartColor = value; Invalidate(); } }
        public Color EndColor { get { return mEndColor; } set { mEndColor = value; Invalidate(); } }
        public Color BackgroundColor { get { return mBackgroundColor; } set { mBackgroundColor = value; Invalidate(); } }

        protected override void OnPaint(PaintEventArgs e)
        {
            Rectangle bounds = new Rectangle(0, 0, Width - 1, Height - 1);
            if (bounds.Width <= 0 || bounds.Height <= 0)
                return;
            using (Brush back = new SolidBrush(mBackgroundColor))
                e.Graphics.FillRectangle(back, bounds);

            double range = mMaxValue > mMinValue ? mMaxValue - mMinValue : 1;
            double done = mValue <= mMinValue ? 0 : Math.Min(1.0, (mValue - mMinValue) / range);
            int width = (int)(bounds.Width * done);
            if (width > 0)
            {
                Rectangle bar = new Rectangle(bounds.X, bounds.Y, width, bounds.Height);
                using (LinearGradientBrush fill = new LinearGradientBrush(bounds, mStartColor, mEndColor, LinearGradientMode.Horizontal))
                    e.Graphics.FillRectangle(fill, bar);
            }
            using (Pen border = new Pen(SystemColors.ControlDark))
                e.Graphics.DrawRectangle(border, bounds);
            base.OnPaint(e);
        }
    }
}

// Stand-in for DevComponents.DotNetBar (a commercial control library no registry serves), written
// from the way this project's forms use it: a Panel that paints its Style, and a panel that
// folds up to its title bar.
using System;
using System.Drawing;
using System.Windows.Forms;

namespace DevComponents.DotNetBar
{
    /// <summary>A Panel painted from its Style: gradient, background image, border and text.</summary>
    public class PanelEx : Panel
    {
        private ItemStyle mStyle = new ItemStyle();
        private ColorScheme mColorScheme = new ColorScheme(eDotNetBarStyle.Office2007);
        private Color mCanvasColor = SystemColors.Control;

        public PanelEx()
        {
            SetStyle(ControlStyles.SupportsTransparentBackColor | ControlStyles.AllPaintingInWmPaint
                | ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw | ControlStyles.UserPaint, true);
            mStyle.Border = eBorderType.SingleLine;
            BackColor = Color.Transparent;
        }

        public ItemStyle Style
        {
            get { return mStyle; }
        }

        public ColorScheme ColorScheme
        {
            get { return mColorScheme; }
        }

        public eDotNetBarStyle ColorSchemeStyle
        {
            get { return mColorScheme.Style; }
            set { mColorScheme.Style = value; Invalidate(); }
        }

        /// <summary>The colour behind the style's rounded corners; Transparent shows the parent.</summary>
        public Color CanvasColor
        {
            get { return mCanvasColor; }
            set { mCanvasColor = value; Invalidate(); }
        }

        public override string Text
        {
            get { return base.Text; }
            set { base.Text = value; Invalidate(); }
        }

        protected override void OnPaintBackground(PaintEventArgs e)
        {
            base.OnPaintBackground(e);
            if (!mCanvasColor.IsEmpty && mCanvasColor.A > 0 && mCanvasColor != BackColor)
            {
                using (Brush b = new SolidBrush(mCanvasColor))
                {
                    e.Graphics.FillRectangle(b, ClientRectangle);
                }
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            mStyle.Paint(e.Graphics, ClientRectangle, Text, Font, mColorScheme);
            base.OnPaint(e);
        }
    }

    public class ExpandedChangeEventArgs : EventArgs
    {
        private bool mNewExpandedValue;

        public ExpandedChangeEventArgs(bool newExpandedValue)
        {
            mNewExpandedValue = newExpandedValue;
        }

        public bool NewExpandedValue
        {
            get { return mNewExpandedValue; }
        }
    }

    public delegate void ExpandChangeEventHandler(object sender, ExpandedChangeEventArgs e);

    /// <summary>
    /// A PanelEx with a title bar: clicking the title folds the panel to the title's height or
    /// unfolds it to ExpandedBounds, raising ExpandedChanging first.
    /// </summary>
    public class ExpandablePanel : PanelEx
    {
        private const int TitleHeight = 26;
        private ItemStyle mTitleStyle = new ItemStyle();
        private ItemStyle mStyleMouseDown = new ItemStyle();
        private ItemStyle mStyleMouseOver = new ItemStyle();
        private bool mExpanded = true;
        private Rectangle mExpandedBounds = Rectangle.Empty;
        private string mTitleText = String.Empty;

        public event ExpandChangeEventHandler ExpandedChanging;

        public ExpandablePanel()
        {
            mTitleStyle.Border = eBorderType.SingleLine;
            DockPadding.Top = TitleHeight;
        }

        public ItemStyle TitleStyle { get { return mTitleStyle; } }
        public ItemStyle StyleMouseDown { get { return mStyleMouseDown; } }
        public ItemStyle StyleMouseOver { get { return mStyleMouseOver; } }

        public string TitleText
        {
            get { return mTitleText; }
            set { mTitleText = value ?? String.Empty; Invalidate(); }
        }

        public Rectangle ExpandedBounds
        {
            get { return mExpandedBounds; }
            set { mExpandedBounds = value; }
        }

        public bool Expanded
        {
            get { return mExpanded; }
            set
            {
                if (value == mExpanded)
                {
                    return;
                }
                if (value)
                {
                    if (!mExpandedBounds.IsEmpty)
                    {
                        Bounds = mExpandedBounds;
                    }
                }
                else
                {
                    if (Height > TitleHeight)
                    {
                        mExpandedBounds = Bounds;
                    }
                    Height = TitleHeight;
                }
                mExpanded = value;
                Invalidate();
            }
        }

        protected override void OnMouseClick(MouseEventArgs e)
        {
            base.OnMouseClick(e);
            if (e.Button == MouseButtons.Left && e.Y < TitleHeight)
            {
                if (ExpandedChanging != null)
                {
                    ExpandedChanging(this, new ExpandedChangeEventArgs(!mExpanded));
                }
                Expanded = !mExpanded;
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            Rectangle title = new Rectangle(0, 0, Width, Math.Min(TitleHeight, Height));
            mTitleStyle.Paint(e.Graphics, title, mTitleText, Font, ColorScheme);
            // The fold/unfold mark on the right of the title.
            int x = Width - 16, y = TitleHeight / 2;
            Point[] mark = mExpanded
                ? new Point[] { new Point(x, y + 2), new Point(x + 8, y + 2), new Point(x + 4, y - 2) }
                : new Point[] { new Point(x, y - 2), new Point(x + 8, y - 2), new Point(x + 4, y + 2) };
            Color fore = mTitleStyle.ForeColor.GetColor(ColorScheme);
            using (Brush b = new SolidBrush(fore.IsEmpty ? SystemColors.ControlText : fore))
            {
                e.Graphics.FillPolygon(b, mark);
            }
        }
    }
}

// Stand-in for DevComponents.DotNetBar (a commercial control library no registry serves), written
// from the way this project's forms use it: a tab strip whose tabs each show one TabControlPanel.
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace DevComponents.DotNetBar
{
    /// <summary>A tab of a TabControl; AttachedControl is the panel it shows.</summary>
    public class TabItem : BaseItem
    {
        internal TabControl Owner;

        public TabItem(IContainer container)
        {
            if (container != null)
            {
                container.Add(this);
            }
        }

        public Control AttachedControl { get; set; }

        public override string Text
        {
            get { return base.Text; }
            set
            {
                base.Text = value;
                if (Owner != null)
                {
                    Owner.Invalidate();
                }
            }
        }
    }

    /// <summary>The page of a tab: a PanelEx tied to its TabItem.</summary>
    public class TabControlPanel : PanelEx
    {
        private TabItem mTabItem;

        public TabControlPanel()
        {
            Style.Border = eBorderType.SingleLine;
            Style.BackColor1.Color = SystemColors.ControlLightLight;
            Style.BackColor2.Color = SystemColors.Control;
        }

        public TabItem TabItem
        {
            get { return mTabItem; }
            set
            {
                mTabItem = value;
                if (value != null)
                {
                    value.AttachedControl = this;
                }
            }
        }
    }

    public class TabsCollection : CollectionBase
    {
        private TabControl mOwner;

        internal TabsCollection(TabControl owner)
        {
            mOwner = owner;
        }

        public TabItem this[int index]
        {
            get { return (TabItem)List[index]; }
        }

        public int Add(TabItem tab)
        {
            return List.Add(tab);
        }

        protected override void OnInsertComplete(int index, object value)
        {
            ((TabItem)value).Owner = mOwner;
        }
    }

    /// <summary>
    /// Tabs drawn along the top (or left) edge; clicking one shows its panel and hides the others.
    /// The panels fill the rest of the control.
    /// </summary>
    public class TabControl : ScrollableControl, ISupportInitialize
    {
        private const int StripHeight = 25;
        private const int StripWidth = 110;
        private TabsCollection mTabs;
        private ColorScheme mColorScheme = new ColorScheme(eDotNetBarStyle.Office2007);
        private int mSelectedTabIndex = -1;
        private eTabStripAlignment mTabAlignment = eTabStripAlignment.Top;
        private Font mSelectedTabFont;

        public TabControl()
        {
            mTabs = new TabsCollection(this);
            SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer
                | ControlStyles.ResizeRedraw | ControlStyles.UserPaint | ControlStyles.SupportsTransparentBackColor, true);
        }

        public TabsCollection Tabs { get { return mTabs; } }
        public ColorScheme ColorScheme { get { return mColorScheme; } }
        public eTabStripStyle Style { get; set; }
        public eTabLayoutType TabLayoutType { get; set; }
        public bool CanReorderTabs { get; set; }

        public Font SelectedTabFont
        {
            get { return mSelectedTabFont ?? Font; }
            set { mSelectedTabFont = value; Invalidate(); }
        }

        public eTabStripAlignment TabAlignment
        {
            get { return mTabAlignment; }
            set { mTabAlignment = value; PerformLayout(); Invalidate(); }
        }

        public TabItem SelectedTab
        {
            get { return mSelectedTabIndex >= 0 && mSelectedTabIndex < mTabs.Count ? mTabs[mSelectedTabIndex] : null; }
        }

        /// <summary>Shows the panel of that tab and hides the other tabs' panels.</summary>
        public int SelectedTabIndex
        {
            get { return mSelectedTabIndex; }
            set
            {
                mSelectedTabIndex = value;
                for (int i = 0; i < mTabs.Count; i++)
                {
                    Control page = mTabs[i].AttachedControl;
                    if (page != null)
                    {
                        page.Visible = i == value;
                        if (i == value)
                        {
                            page.BringToFront();
                        }
                    }
                }
                Invalidate();
            }
        }

        public void BeginInit()
        {
        }

        public void EndInit()
        {
            SelectedTabIndex = mSelectedTabIndex < 0 && mTabs.Count > 0 ? 0 : mSelectedTabIndex;
        }

        public override Rectangle DisplayRectangle
        {
            get
            {
                Rectangle r = ClientRectangle;
                if (mTabAlignment == eTabStripAlignment.Left)
                {
                    return new Rectangle(r.X + StripWidth, r.Y, Math.Max(0, r.Width - StripWidth), r.Height);
                }
                return new Rectangle(r.X, r.Y + StripHeight, r.Width, Math.Max(0, r.Height - StripHeight));
            }
        }

        private Rectangle TabBounds(int index)
        {
            if (mTabAlignment == eTabStripAlignment.Left)
            {
                return new Rectangle(0, index * StripHeight, StripWidth, StripHeight);
            }
            int x = 0;
            for (int i = 0; i < index; i++)
            {
                x += TabWidth(i);
            }
            return new Rectangle(x, 0, TabWidth(index), StripHeight);
        }

        private int TabWidth(int index)
        {
            if (!mTabs[index].Visible)
            {
                return 0;
            }
            return TextRenderer.MeasureText(mTabs[index].Text, SelectedTabFont).Width + 20;
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            for (int i = 0; i < mTabs.Count; i++)
            {
                if (mTabs[i].Visible && TabBounds(i).Contains(e.Location))
                {
                    SelectedTabIndex = i;
                    mTabs[i].RaiseClick();
                    return;
                }
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            Rectangle strip = mTabAlignment == eTabStripAlignment.Left
                ? new Rectangle(0, 0, StripWidth, Height) : new Rectangle(0, 0, Width, StripHeight);
            using (Brush b = new SolidBrush(mColorScheme.TabBackground))
            {
                g.FillRectangle(b, strip);
            }
            for (int i = 0; i < mTabs.Count; i++)
            {
                Rectangle r = TabBounds(i);
                if (!mTabs[i].Visible || r.Width <= 0)
                {
                    continue;
                }
                bool selected = i == mSelectedTabIndex;
                Color c1 = selected ? mColorScheme.TabPanelBackground : mColorScheme.TabItemBackground;
                Color c2 = selected ? mColorScheme.TabPanelBackground2 : mColorScheme.TabItemBackground2;
                using (Brush b = new LinearGradientBrush(r, c1, c2, 90f))
                {
                    g.FillRectangle(b, r);
                }
                g.DrawRectangle(SystemPens.ControlDark, r.X, r.Y, r.Width - 1, r.Height - 1);
                TextRenderer.DrawText(g, mTabs[i].Text, selected ? SelectedTabFont : Font, r, ForeColor,
                    TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis);
            }
            base.OnPaint(e);
        }
    }
}

// Stand-in for DevComponents.DotNetBar (a commercial control library no registry serves), written
// from the way this project's forms use it: an explorer bar whose groups hold hosted controls,
// each group a title over its controls, stacked top to bottom.
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace DevComponents.DotNetBar
{
    public enum eExplorerBarStockStyle { Custom, Blue, Silver }

    /// <summary>The background of an explorer bar: an item style with a border width.</summary>
    public class ElementStyle : ItemStyle
    {
        public int BorderWidth { get; set; }
    }

    /// <summary>An item that shows a Windows Forms control inside its group.</summary>
    public class ControlContainerItem : BaseItem
    {
        public ControlContainerItem(string name, string text)
        {
            Name = name;
            Text = text;
        }

        public Control Control { get; set; }

        public bool Expanded { get; set; }
    }

    /// <summary>A titled group of an explorer bar.</summary>
    public class ExplorerBarGroupItem : BaseItem
    {
        private SubItemsCollection mSubItems = new SubItemsCollection(null);

        public ExplorerBarGroupItem(string name, string text)
        {
            Name = name;
            Text = text;
        }

        public SubItemsCollection SubItems
        {
            get { return mSubItems; }
        }
    }

    /// <summary>The groups of an explorer bar; adding one shows it.</summary>
    public class ExplorerBarGroupsCollection : CollectionBase
    {
        private ExplorerBar mOwner;

        internal ExplorerBarGroupsCollection(ExplorerBar owner)
        {
            mOwner = owner;
        }

        public int Add(ExplorerBarGroupItem group)
        {
            return List.Add(group);
        }

        protected override void OnInsertComplete(int index, object value)
        {
            mOwner.ShowGroups();
        }
    }

    /// <summary>
    /// Stacks its groups: each group's title, then the controls of its ControlContainerItems at the
    /// bar's width.
    /// </summary>
    public class ExplorerBar : Control, ISupportInitialize
    {
        private const int TitleHeight = 20;
        private ElementStyle mBackgroundStyle = new ElementStyle();
        private ExplorerBarGroupsCollection mGroups;
        private ArrayList mTitleTops = new ArrayList();

        public ExplorerBar()
        {
            mGroups = new ExplorerBarGroupsCollection(this);
            SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw | ControlStyles.UserPaint, true);
        }

        public ElementStyle BackgroundStyle
        {
            get { return mBackgroundStyle; }
        }

        public ExplorerBarGroupsCollection Groups
        {
            get { return mGroups; }
        }

        public ImageList GroupImages { get; set; }

        public ImageList Images { get; set; }

        public eExplorerBarStockStyle StockStyle { get; set; }

        public void BeginInit()
        {
        }

        public void EndInit()
        {
        }

        internal void ShowGroups()
        {
            foreach (ExplorerBarGroupItem group in mGroups)
            {
                foreach (BaseItem item in group.SubItems)
                {
                    ControlContainerItem container = item as ControlContainerItem;
                    if (container != null && container.Control != null && !Controls.Contains(container.Control))
                    {
                        Controls.Add(container.Control);
                    }
                }
            }
            PerformLayout();
            Invalidate();
        }

        protected override void OnLayout(LayoutEventArgs e)
        {
            base.OnLayout(e);
            int y = 0;
            mTitleTops.Clear();
            foreach (ExplorerBarGroupItem group in mGroups)
            {
                mTitleTops.Add(y);
                y += TitleHeight;
                foreach (BaseItem item in group.SubItems)
                {
                    ControlContainerItem container = item as ControlContainerItem;
                    if (container != null && container.Control != null)
                    {
                        container.Control.SetBounds(4, y + 2, Math.Max(0, ClientSize.Width - 8), container.Control.Height);
                        y += container.Control.Height + 6;
                    }
                }
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            mBackgroundStyle.Paint(e.Graphics, ClientRectangle, null, Font, new ColorScheme(eDotNetBarStyle.Office2007));
            using (Font bold = new Font(Font, FontStyle.Bold))
            {
                for (int i = 0; i < mGroups.Count && i < mTitleTops.Count; i++)
                {
                    Rectangle title = new Rectangle(4, (int)mTitleTops[i], ClientSize.Width - 8, TitleHeight);
                    TextRenderer.DrawText(e.Graphics, ((ExplorerBarGroupItem)((IList)mGroups)[i]).Text, bold, title, ForeColor, TextFormatFlags.VerticalCenter | TextFormatFlags.Left);
                }
            }
            base.OnPaint(e);
        }
    }
}

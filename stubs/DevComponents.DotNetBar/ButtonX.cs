// Stand-in for DevComponents.DotNetBar (a commercial control library no registry serves), written
// from the way this project's forms use it: a Button that can carry a drop-down of ButtonItems and
// paint itself from a custom Office 2007 colour table.
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using DevComponents.DotNetBar.Rendering;

namespace DevComponents.DotNetBar
{
    /// <summary>An item of a button's drop-down or of a tab strip.</summary>
    public class BaseItem : Component
    {
        private string mName = String.Empty;
        private string mText = String.Empty;
        private bool mVisible = true;

        public event EventHandler Click;

        public string Name
        {
            get { return mName; }
            set { mName = value ?? String.Empty; }
        }

        public virtual string Text
        {
            get { return mText; }
            set { mText = value ?? String.Empty; }
        }

        public bool Visible
        {
            get { return mVisible; }
            set { mVisible = value; }
        }

        /// <summary>The button whose drop-down holds this item.</summary>
        public Control Parent { get; internal set; }

        /// <summary>Raises Click, as choosing the item does.</summary>
        public void RaiseClick()
        {
            if (Click != null)
            {
                Click(this, EventArgs.Empty);
            }
        }
    }

    /// <summary>A drop-down menu entry: text, icon and Click.</summary>
    public class ButtonItem : BaseItem
    {
        public Icon Icon { get; set; }
        public Image Image { get; set; }
        public string CustomColorName { get; set; }
        public int ImagePaddingHorizontal { get; set; }
    }

    public class SubItemsCollection : CollectionBase
    {
        private Control mOwner;

        internal SubItemsCollection(Control owner)
        {
            mOwner = owner;
        }

        public BaseItem this[int index]
        {
            get { return (BaseItem)List[index]; }
        }

        /// <summary>The item with that Name, or null.</summary>
        public BaseItem this[string name]
        {
            get
            {
                foreach (BaseItem item in List)
                {
                    if (item.Name == name)
                    {
                        return item;
                    }
                }
                return null;
            }
        }

        public int Add(BaseItem item)
        {
            return List.Add(item);
        }

        public void AddRange(BaseItem[] items)
        {
            foreach (BaseItem item in items)
            {
                List.Add(item);
            }
        }

        protected override void OnInsertComplete(int index, object value)
        {
            ((BaseItem)value).Parent = mOwner;
        }
    }

    /// <summary>
    /// A Button. With SubItems it shows a drop-down arrow on its right: a click there (or anywhere
    /// with AutoExpandOnClick) opens a menu of the visible items, and choosing one raises its Click.
    /// With a CustomColorName that the global Office 2007 renderer knows, it paints from that table.
    /// </summary>
    public class ButtonX : Button
    {
        private SubItemsCollection mSubItems;
        private ColorScheme mColorScheme = new ColorScheme(eDotNetBarStyle.Office2007);
        private Image mHoverImage;
        private Image mNormalImage;
        private bool mHover;
        private bool mPressed;
        private bool mDownOnArrow;

        public ButtonX()
        {
            mSubItems = new SubItemsCollection(this);
            SubItemsExpandWidth = 14;
        }

        public SubItemsCollection SubItems
        {
            get { return mSubItems; }
        }

        public ColorScheme ColorScheme
        {
            get { return mColorScheme; }
        }

        public eDotNetBarStyle Style
        {
            get { return mColorScheme.Style; }
            set { mColorScheme.Style = value; }
        }

        public bool AutoExpandOnClick { get; set; }
        public int SubItemsExpandWidth { get; set; }
        public string CustomColorName { get; set; }

        /// <summary>Shown in place of Image while the mouse is over the button.</summary>
        public Image HoverImage
        {
            get { return mHoverImage; }
            set { mHoverImage = value; }
        }

        private bool HasMenu
        {
            get
            {
                foreach (BaseItem item in mSubItems)
                {
                    if (item.Visible)
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        private Office2007ButtonItemColorTable CustomColors
        {
            get
            {
                Office2007Renderer r = GlobalManager.Renderer as Office2007Renderer;
                if (r == null || String.IsNullOrEmpty(CustomColorName))
                {
                    return null;
                }
                return r.ColorTable.ButtonItemColors[CustomColorName];
            }
        }

        protected override void OnMouseEnter(EventArgs e)
        {
            mHover = true;
            if (mHoverImage != null)
            {
                mNormalImage = Image;
                Image = mHoverImage;
            }
            base.OnMouseEnter(e);
            Invalidate();
        }

        protected override void OnMouseLeave(EventArgs e)
        {
            mHover = false;
            if (mHoverImage != null && Image == mHoverImage)
            {
                Image = mNormalImage;
            }
            base.OnMouseLeave(e);
            Invalidate();
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            mPressed = true;
            mDownOnArrow = e.X >= Width - SubItemsExpandWidth;
            base.OnMouseDown(e);
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            mPressed = false;
            base.OnMouseUp(e);
        }

        /// <summary>
        /// A click on the arrow, or any click with AutoExpandOnClick, opens the menu instead of
        /// raising Click.
        /// </summary>
        protected override void OnClick(EventArgs e)
        {
            bool onArrow = mDownOnArrow;
            mDownOnArrow = false;
            if (HasMenu && (AutoExpandOnClick || onArrow))
            {
                ShowSubItems();
                return;
            }
            base.OnClick(e);
        }

        /// <summary>Opens the menu of visible sub-items under the button.</summary>
        public void ShowSubItems()
        {
            ContextMenuStrip menu = new ContextMenuStrip();
            Office2007ButtonItemColorTable colors = CustomColors;
            foreach (BaseItem item in mSubItems)
            {
                if (!item.Visible)
                {
                    continue;
                }
                BaseItem chosen = item;
                ToolStripMenuItem entry = new ToolStripMenuItem(item.Text);
                ButtonItem button = item as ButtonItem;
                if (button != null)
                {
                    entry.Image = button.Image ?? (button.Icon != null ? button.Icon.ToBitmap() : null);
                }
                if (colors != null && colors.Default != null)
                {
                    entry.BackColor = colors.Default.TopBackground.Start;
                    entry.ForeColor = colors.Default.Text;
                }
                entry.Click += delegate { chosen.RaiseClick(); };
                menu.Items.Add(entry);
            }
            menu.Closed += delegate { BeginInvoke(new MethodInvoker(menu.Dispose)); };
            menu.Show(this, new Point(0, Height));
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            Office2007ButtonItemColorTable colors = CustomColors;
            Office2007ButtonItemStateColorTable state = null;
            if (colors != null)
            {
                state = mPressed ? colors.Pressed : (mHover ? colors.MouseOver : colors.Default);
                if (state == null)
                {
                    state = colors.Default;
                }
            }
            if (state == null)
            {
                base.OnPaint(e);
            }
            else
            {
                PaintFromTable(e.Graphics, state);
            }
            if (HasMenu)
            {
                int x = Width - SubItemsExpandWidth + (SubItemsExpandWidth - 7) / 2, y = Height / 2 - 1;
                Color c = state != null && !state.Text.IsEmpty ? state.Text : ForeColor;
                using (Brush b = new SolidBrush(Enabled ? c : SystemColors.GrayText))
                {
                    e.Graphics.FillPolygon(b, new Point[] { new Point(x, y), new Point(x + 7, y), new Point(x + 3, y + 4) });
                }
            }
        }

        private void PaintFromTable(Graphics g, Office2007ButtonItemStateColorTable state)
        {
            Rectangle r = ClientRectangle;
            g.Clear(Parent != null ? Parent.BackColor : BackColor);
            Rectangle top = new Rectangle(r.X, r.Y, r.Width, r.Height / 2);
            Rectangle bottom = new Rectangle(r.X, top.Bottom, r.Width, r.Height - top.Height);
            state.TopBackground.Fill(g, top);
            state.BottomBackground.Fill(g, bottom);
            Color border = state.OuterBorder.Start;
            if (!border.IsEmpty)
            {
                using (Pen pen = new Pen(border))
                {
                    g.DrawRectangle(pen, r.X, r.Y, r.Width - 1, r.Height - 1);
                }
            }
            Rectangle content = r;
            if (HasMenu)
            {
                content.Width -= SubItemsExpandWidth;
            }
            if (Image != null)
            {
                g.DrawImage(Image, content.X + 4, content.Y + (content.Height - Image.Height) / 2, Image.Width, Image.Height);
                content.X += Image.Width + 6;
                content.Width -= Image.Width + 6;
            }
            Color text = state.Text.IsEmpty ? ForeColor : state.Text;
            TextRenderer.DrawText(g, Text, Font, content, Enabled ? text : SystemColors.GrayText,
                TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter | TextFormatFlags.WordBreak);
        }
    }
}

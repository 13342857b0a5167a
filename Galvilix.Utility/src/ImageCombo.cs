/*
 * An owner-drawn ListBox that paints each entry as an optional image from an ImageList followed by
 * text. Entries of type ImageComboItem get their own color and bold or underline styling. When the
 * mouse moves onto an entry whose text is wider than the control, that text becomes the control's
 * tooltip. OnDrawItem runs once per item; it also turns on the horizontal scrollbar and sizes it
 * from the last item. OnMouseMove measures text through a window device context that is obtained
 * and released around each measurement.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Runtime.InteropServices;

using Galvilix.Utility;

namespace Galvilix.Utility
{
    /// <summary>
    /// Used For Owner Draw
    /// </summary>
    public class ImageCombo : ListBox
    {
        private ToolTip mToolTip = new ToolTip();
        /// <summary>
        /// Index of the item last measured for the tooltip; starting at -1 makes the first hovered
        /// item always measured.
        /// </summary>
        private int mLastIndex = -1;

        private ImageList imgs = new ImageList();

        /// <summary>
        /// Sequential layout lets the marshaller pass cx and cy as the width and height pair that
        /// GetTextExtentPoint32 fills in.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct BOXSIZE
        {
            public int cx;
            public int cy;
        }

        [DllImport("gdi32.dll")]
        public static extern int GetTextExtentPoint32(IntPtr hdc, string str,
            int len, ref BOXSIZE size);

        [DllImport("user32.dll")]
        public static extern IntPtr GetDC(IntPtr hWnd);

        [DllImport("user32.dll")]
        public static extern int ReleaseDC(IntPtr hWnd, IntPtr hdc);
        
        private void InitializeComponent()
        {
            Items.AddRange(new object[] { "1" });
        }

        public ImageCombo()
        {
            // OwnerDrawFixed makes the framework call OnDrawItem for each item, all at one fixed
            // height.
            DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
            mToolTip.InitialDelay = 500;
            mToolTip.ReshowDelay = 500;
            mToolTip.AutoPopDelay = 3000;
            mToolTip.Active = true;
        }

        public ImageList ImageList
        {
            get { return imgs; }
            set { imgs = value; }
        }

        protected override void OnDrawItem(DrawItemEventArgs e)
        {
            try
            {
                e.DrawBackground();
                e.DrawFocusRectangle();
                // A negative index means there is no item to paint, so the control's Text is drawn
                // instead.
                if (e.Index < 0)
                {
                    e.Graphics.DrawString(Text, e.Font, new SolidBrush(e.ForeColor), e.Bounds.Left, e.Bounds.Top);
                }
                else
                {
                    if (Items.Count > 0)
                    {
                        if (Items[e.Index].GetType() == typeof(ImageComboItem))
                        {
                            ImageComboItem ici = (ImageComboItem)Items[e.Index];
                            // A Transparent item color means the control's foreground is used; any
                            // other color overrides it.
                            Color col = (ici.ForeColor != Color.FromKnownColor(KnownColor.Transparent)) ? (ici.ForeColor) : (e.ForeColor);
                            Font fnt;
                            // Mark wins over Underline: an item with both set is drawn bold only.
                            if (ici.Mark)
                            {
                                fnt = new Font(e.Font, FontStyle.Bold);
                            }
                            else if (ici.Underline)
                            {
                                fnt = new Font(e.Font, FontStyle.Underline);
                            }
                            else
                            {
                                fnt = e.Font;
                            }
                            // With ImageIndex -1 the text starts at the left edge. With any other
                            // index, the text is shifted right by the image width. If the
                            // ImageList is empty, nothing is drawn for the item.
                            if (ici.ImageIndex == -1)
                            {
                                e.Graphics.DrawString(ici.Text, fnt, new SolidBrush(col), e.Bounds.Left, e.Bounds.Top);
                            }
                            else if (!ImageList.Images.Empty) 
                            {
                                // Errors from drawing the image are swallowed so the text is still
                                // drawn.
                                try
                                {
                                   ImageList.Draw(e.Graphics, e.Bounds.Left, e.Bounds.Top, ici.ImageIndex);
                                }
                                catch
                                {
                                }
                                e.Graphics.DrawString(ici.Text, fnt, new SolidBrush(col), e.Bounds.Left + imgs.ImageSize.Width, e.Bounds.Top);
                            }
                        }
                        else
                        {
                            // Other objects are drawn with ToString, in the default font and
                            // color, still offset by the image width.
                            e.Graphics.DrawString(Items[e.Index].ToString(), e.Font, new SolidBrush(e.ForeColor), e.Bounds.Left + imgs.ImageSize.Width, e.Bounds.Top);
                        }
                    }
                    DisplayHScroll();
                }
                base.OnDrawItem(e);
            }
            catch (Exception ex)
            {
                // Exceptions are passed to DBG.ERROR with the method name and not rethrown.
                DBG.ERROR("ImageCombo.OnDrawItem() - " + ex.ToString());
            }
        }

        void DisplayHScroll()
        {
            IntegralHeight = true;
            HorizontalScrollbar = true;

            using (Graphics g = this.CreateGraphics())
            {
                // Only the last item is measured: if it measures 180.6 pixels, the extent becomes
                // 180, even when an earlier item is wider.
                int hzSize = (int)g.MeasureString(Items[Items.Count - 1].ToString(), Font).Width;
                HorizontalExtent = hzSize;
            }
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            int index = IndexFromPoint(e.X, e.Y);
            // Returns early when the pointer is not over an item or is on the same item as before,
            // so the DC calls run only when the hovered item changes.
            if (index != -1 && mLastIndex != index)
            {
                string text = Items[index].ToString();

                IntPtr dc = GetDC(this.Handle);
                BOXSIZE sz = new BOXSIZE();
                sz.cx = 0;
                sz.cy = 0;
                // Measures in the font selected into the window DC, not through the control's Font
                // property.
                GetTextExtentPoint32(dc, text, text.Length, ref sz);
                ReleaseDC(this.Handle, dc);

                // The tooltip is set only for text wider than the control; otherwise the tooltip
                // text set earlier stays.
                if (this.Width < sz.cx)
                {
                    mToolTip.SetToolTip(this, text);
                }

                mLastIndex = index;
            }
        }
    }
}

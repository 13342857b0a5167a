// Stand-in for DevComponents.DotNetBar (a commercial control library no registry serves), written
// from the way this project's forms use it: the style and colour-scheme values their designer code
// sets, and the painting of a panel from them.
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using DevComponents.DotNetBar.Rendering;

namespace DevComponents.DotNetBar
{
    /// <summary>A colour given directly or as a part of the colour scheme, with an alpha.</summary>
    public class ColorEx
    {
        private Color mColor = Color.Empty;
        private byte mAlpha = 255;
        private eColorSchemePart mPart = eColorSchemePart.None;

        public Color Color
        {
            get { return mColor; }
            set { mColor = value; }
        }

        public byte Alpha
        {
            get { return mAlpha; }
            set { mAlpha = value; }
        }

        public eColorSchemePart ColorSchemePart
        {
            get { return mPart; }
            set { mPart = value; }
        }

        /// <summary>The colour to paint with; Empty when neither a colour nor a scheme part is set.</summary>
        public Color GetColor(ColorScheme scheme)
        {
            Color c = !mColor.IsEmpty ? mColor : scheme.GetColor(mPart);
            if (c.IsEmpty || mAlpha == 255 || c.A == 0)
            {
                return c;
            }
            return Color.FromArgb(mAlpha * c.A / 255, c);
        }
    }

    /// <summary>How a panel, title or tab panel is painted.</summary>
    public class ItemStyle
    {
        private ColorEx mBackColor1 = new ColorEx();
        private ColorEx mBackColor2 = new ColorEx();
        private ColorEx mBorderColor = new ColorEx();
        private ColorEx mForeColor = new ColorEx();
        private int mGradientAngle = 90;
        private StringAlignment mAlignment = StringAlignment.Near;
        private eCornerType mCornerType = eCornerType.Square;
        private eBorderType mBorder = eBorderType.None;
        private eBorderSide mBorderSide = eBorderSide.All;
        private Image mBackgroundImage;
        private eBackgroundImagePosition mImagePosition = eBackgroundImagePosition.Stretch;

        public ColorEx BackColor1 { get { return mBackColor1; } }
        public ColorEx BackColor2 { get { return mBackColor2; } }
        public ColorEx BorderColor { get { return mBorderColor; } }
        public ColorEx ForeColor { get { return mForeColor; } }

        public int GradientAngle
        {
            get { return mGradientAngle; }
            set { mGradientAngle = value; }
        }

        public StringAlignment Alignment
        {
            get { return mAlignment; }
            set { mAlignment = value; }
        }

        public eCornerType CornerType
        {
            get { return mCornerType; }
            set { mCornerType = value; }
        }

        public eBorderType Border
        {
            get { return mBorder; }
            set { mBorder = value; }
        }

        public eBorderSide BorderSide
        {
            get { return mBorderSide; }
            set { mBorderSide = value; }
        }

        public Image BackgroundImage
        {
            get { return mBackgroundImage; }
            set { mBackgroundImage = value; }
        }

        public eBackgroundImagePosition BackgroundImagePosition
        {
            get { return mImagePosition; }
            set { mImagePosition = value; }
        }

        /// <summary>Paints the background gradient, image, border and text into r.</summary>
        public void Paint(Graphics g, Rectangle r, string text, Font font, ColorScheme scheme)
        {
            if (r.Width <= 0 || r.Height <= 0)
            {
                return;
            }
            g.SmoothingMode = SmoothingMode.AntiAlias;
            using (GraphicsPath path = Outline(new Rectangle(r.X, r.Y, r.Width - 1, r.Height - 1)))
            {
                Color c1 = mBackColor1.GetColor(scheme);
                Color c2 = mBackColor2.GetColor(scheme);
                if (c2.IsEmpty)
                {
                    c2 = c1;
                }
                if (!c1.IsEmpty && (c1.A > 0 || c2.A > 0))
                {
                    using (Brush b = new LinearGradientBrush(r, c1, c2, mGradientAngle))
                    {
                        g.FillPath(b, path);
                    }
                }
                if (mBackgroundImage != null)
                {
                    PaintImage(g, r);
                }
                Color border = mBorderColor.GetColor(scheme);
                if (mBorder != eBorderType.None && !border.IsEmpty && border.A > 0)
                {
                    PaintBorder(g, path, r, border);
                }
            }
            g.SmoothingMode = SmoothingMode.Default;
            if (!String.IsNullOrEmpty(text))
            {
                Color fore = mForeColor.GetColor(scheme);
                using (StringFormat sf = new StringFormat())
                using (Brush b = new SolidBrush(fore.IsEmpty ? SystemColors.ControlText : fore))
                {
                    sf.Alignment = mAlignment;
                    sf.LineAlignment = StringAlignment.Center;
                    Rectangle tr = Rectangle.Inflate(r, -3, -2);
                    g.DrawString(text, font, b, tr, sf);
                }
            }
        }

        private GraphicsPath Outline(Rectangle r)
        {
            GraphicsPath path = new GraphicsPath();
            int d = Math.Min(6, Math.Min(r.Width, r.Height) / 2);
            if (mCornerType == eCornerType.Square || d < 2)
            {
                path.AddRectangle(r);
            }
            else if (mCornerType == eCornerType.Rounded)
            {
                path.AddArc(r.X, r.Y, d, d, 180, 90);
                path.AddArc(r.Right - d, r.Y, d, d, 270, 90);
                path.AddArc(r.Right - d, r.Bottom - d, d, d, 0, 90);
                path.AddArc(r.X, r.Bottom - d, d, d, 90, 90);
                path.CloseFigure();
            }
            else
            {
                int h = d / 2;
                path.AddPolygon(new Point[] {
                    new Point(r.X + h, r.Y), new Point(r.Right - h, r.Y), new Point(r.Right, r.Y + h),
                    new Point(r.Right, r.Bottom - h), new Point(r.Right - h, r.Bottom), new Point(r.X + h, r.Bottom),
                    new Point(r.X, r.Bottom - h), new Point(r.X, r.Y + h) });
            }
            return path;
        }

        private void PaintImage(Graphics g, Rectangle r)
        {
            Size s = mBackgroundImage.Size;
            switch (mImagePosition)
            {
                case eBackgroundImagePosition.Center:
                    g.DrawImage(mBackgroundImage, r.X + (r.Width - s.Width) / 2, r.Y + (r.Height - s.Height) / 2, s.Width, s.Height);
                    break;
                case eBackgroundImagePosition.Right:
                    g.DrawImage(mBackgroundImage, r.Right - s.Width, r.Y + (r.Height - s.Height) / 2, s.Width, s.Height);
                    break;
                default:
                    g.DrawImage(mBackgroundImage, r);
                    break;
            }
        }

        private void PaintBorder(Graphics g, GraphicsPath path, Rectangle r, Color color)
        {
            using (Pen pen = new Pen(color))
            {
                if (mBorderSide != eBorderSide.All || mCornerType == eCornerType.Square)
                {
                    int right = r.Right - 1, bottom = r.Bottom - 1;
                    if ((mBorderSide & eBorderSide.Left) != 0) g.DrawLine(pen, r.X, r.Y, r.X, bottom);
                    if ((mBorderSide & eBorderSide.Top) != 0) g.DrawLine(pen, r.X, r.Y, right, r.Y);
                    if ((mBorderSide & eBorderSide.Right) != 0) g.DrawLine(pen, right, r.Y, right, bottom);
                    if ((mBorderSide & eBorderSide.Bottom) != 0) g.DrawLine(pen, r.X, bottom, right, bottom);
                }
                else
                {
                    g.DrawPath(pen, path);
                }
                if (mBorder == eBorderType.Double)
                {
                    g.DrawRectangle(pen, r.X + 2, r.Y + 2, r.Width - 5, r.Height - 5);
                }
            }
        }
    }

    /// <summary>
    /// Colours of the scheme a control paints with: the parts its styles name, and the tab and
    /// dock-site colours the designer code sets.
    /// </summary>
    public class ColorScheme
    {
        private eDotNetBarStyle mStyle;

        public ColorScheme(eDotNetBarStyle style)
        {
            mStyle = style;
            TabBackground = SystemColors.Control;
            TabItemBackground = SystemColors.ControlLightLight;
            TabItemBackground2 = SystemColors.Control;
            TabPanelBackground = SystemColors.ControlLightLight;
            TabPanelBackground2 = SystemColors.Control;
            DockSiteBackColorGradientAngle = 90;
        }

        public eDotNetBarStyle Style
        {
            get { return mStyle; }
            set { mStyle = value; }
        }

        public Color TabBackground { get; set; }
        public Color TabItemBackground { get; set; }
        public Color TabItemBackground2 { get; set; }
        public Color TabPanelBackground { get; set; }
        public Color TabPanelBackground2 { get; set; }
        public int DockSiteBackColorGradientAngle { get; set; }

        /// <summary>
        /// Office XP parts follow the system colours; Office 2007 parts follow the global renderer's
        /// colour table (blue, or grey for the black scheme).
        /// </summary>
        public Color GetColor(eColorSchemePart part)
        {
            if (mStyle == eDotNetBarStyle.OfficeXP)
            {
                switch (part)
                {
                    case eColorSchemePart.PanelBackground:
                    case eColorSchemePart.BarBackground: return SystemColors.Control;
                    case eColorSchemePart.PanelBackground2:
                    case eColorSchemePart.BarBackground2: return SystemColors.ControlLight;
                    case eColorSchemePart.PanelBorder:
                    case eColorSchemePart.BarDockedBorder: return SystemColors.ControlDark;
                    case eColorSchemePart.ItemBorder: return SystemColors.Highlight;
                    case eColorSchemePart.PanelText:
                    case eColorSchemePart.ItemText: return SystemColors.ControlText;
                }
                return Color.Empty;
            }
            Office2007Renderer r = GlobalManager.Renderer as Office2007Renderer;
            bool black = r != null && r.ColorTable.Scheme == eOffice2007ColorScheme.Black;
            switch (part)
            {
                case eColorSchemePart.PanelBackground:
                case eColorSchemePart.BarBackground: return black ? Color.FromArgb(240, 240, 240) : Color.FromArgb(227, 239, 255);
                case eColorSchemePart.PanelBackground2:
                case eColorSchemePart.BarBackground2: return black ? Color.FromArgb(205, 208, 213) : Color.FromArgb(175, 210, 255);
                case eColorSchemePart.PanelBorder:
                case eColorSchemePart.BarDockedBorder:
                case eColorSchemePart.ItemBorder: return black ? Color.FromArgb(76, 83, 92) : Color.FromArgb(101, 147, 207);
                case eColorSchemePart.PanelText: return black ? Color.Black : Color.FromArgb(21, 66, 139);
                case eColorSchemePart.ItemText: return Color.Black;
            }
            return Color.Empty;
        }
    }
}

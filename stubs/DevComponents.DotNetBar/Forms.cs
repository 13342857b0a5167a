// Stand-in for DevComponents.DotNetBar (a commercial control library no registry serves), written
// from the way this project's forms use it: the form base classes, the balloon window, the colour
// scheme switch, and the bar manager with its dock sites.
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using DevComponents.DotNetBar.Rendering;

namespace DevComponents.DotNetBar
{
    /// <summary>A Form (the Office 2007 caption is left to the window manager).</summary>
    public class Office2007Form : Form
    {
        /// <summary>Glass caption; there is none here, so it is only held.</summary>
        public bool EnableGlass { get; set; }
    }

    /// <summary>
    /// A borderless notice window: a gradient from BackColor to BackColor2, a caption line with a
    /// close mark, and its Text below. The Alert style opens in the screen's bottom-right corner.
    /// </summary>
    public class Balloon : Form
    {
        private const int CloseSize = 14;
        private Color mBackColor2 = Color.Empty;
        private Color mBorderColor = SystemColors.WindowFrame;
        private Color mCaptionColor = SystemColors.ControlText;
        private Font mCaptionFont;
        private string mCaptionText = String.Empty;

        public Balloon()
        {
            FormBorderStyle = FormBorderStyle.None;
            ShowInTaskbar = false;
            TopMost = true;
            StartPosition = FormStartPosition.Manual;
            SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw, true);
        }

        public eBallonStyle Style { get; set; }

        public Color BackColor2
        {
            get { return mBackColor2; }
            set { mBackColor2 = value; Invalidate(); }
        }

        public Color BorderColor
        {
            get { return mBorderColor; }
            set { mBorderColor = value; Invalidate(); }
        }

        public Color CaptionColor
        {
            get { return mCaptionColor; }
            set { mCaptionColor = value; Invalidate(); }
        }

        public Font CaptionFont
        {
            get { return mCaptionFont ?? Font; }
            set { mCaptionFont = value; Invalidate(); }
        }

        public string CaptionText
        {
            get { return mCaptionText; }
            set { mCaptionText = value ?? String.Empty; Invalidate(); }
        }

        private int CaptionHeight
        {
            get { return CaptionFont.Height + 8; }
        }

        private Rectangle CloseBounds
        {
            get { return new Rectangle(Width - CloseSize - 6, (CaptionHeight - CloseSize) / 2, CloseSize, CloseSize); }
        }

        protected override void OnLoad(EventArgs e)
        {
            if (Style == eBallonStyle.Alert)
            {
                Rectangle area = Screen.PrimaryScreen.WorkingArea;
                Location = new Point(area.Right - Width, area.Bottom - Height);
            }
            base.OnLoad(e);
        }

        protected override void OnMouseClick(MouseEventArgs e)
        {
            base.OnMouseClick(e);
            if (CloseBounds.Contains(e.Location))
            {
                Close();
            }
        }

        protected override void OnPaintBackground(PaintEventArgs e)
        {
            Rectangle r = ClientRectangle;
            if (r.Width <= 0 || r.Height <= 0)
            {
                return;
            }
            Color c2 = mBackColor2.IsEmpty ? BackColor : mBackColor2;
            using (Brush b = new LinearGradientBrush(r, BackColor, c2, 90f))
            {
                e.Graphics.FillRectangle(b, r);
            }
            if (!mBorderColor.IsEmpty && mBorderColor.A > 0)
            {
                using (Pen pen = new Pen(mBorderColor))
                {
                    e.Graphics.DrawRectangle(pen, 0, 0, r.Width - 1, r.Height - 1);
                }
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            Rectangle caption = new Rectangle(6, 0, Width - CloseSize - 18, CaptionHeight);
            TextRenderer.DrawText(g, mCaptionText, CaptionFont, caption, mCaptionColor,
                TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis);
            Rectangle x = CloseBounds;
            using (Pen pen = new Pen(mCaptionColor, 2))
            {
                g.DrawLine(pen, x.X + 3, x.Y + 3, x.Right - 3, x.Bottom - 3);
                g.DrawLine(pen, x.Right - 3, x.Y + 3, x.X + 3, x.Bottom - 3);
            }
            Rectangle body = new Rectangle(6, CaptionHeight + 4, Width - 12, Height - CaptionHeight - 10);
            TextRenderer.DrawText(g, Text, Font, body, ForeColor, TextFormatFlags.WordBreak);
            base.OnPaint(e);
        }
    }

    public static class RibbonPredefinedColorSchemes
    {
        /// <summary>Switches the global Office 2007 renderer to that scheme; the custom button tables stay.</summary>
        public static void ChangeOffice2007ColorTable(eOffice2007ColorScheme scheme)
        {
            Office2007Renderer r = GlobalManager.Renderer as Office2007Renderer;
            if (r != null)
            {
                r.ColorTable.Scheme = scheme;
            }
            foreach (Form f in Application.OpenForms)
            {
                f.Invalidate(true);
            }
        }
    }

    /// <summary>An edge of a form where bars dock.</summary>
    public class DockSite : Control
    {
        public byte BackgroundImageAlpha { get; set; }
    }

    /// <summary>Holds the form and dock sites its bars belong to.</summary>
    public class DotNetBarManager : Component
    {
        public DotNetBarManager(IContainer container)
        {
            if (container != null)
            {
                container.Add(this);
            }
        }

        public DockSite TopDockSite { get; set; }
        public DockSite BottomDockSite { get; set; }
        public DockSite LeftDockSite { get; set; }
        public DockSite RightDockSite { get; set; }
        public Form ParentForm { get; set; }
        public string DefinitionName { get; set; }
    }
}

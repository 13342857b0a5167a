// Stand-in for DevComponents.DotNetBar (a commercial control library no registry serves), written
// from the way this project's forms use it: the global renderer, its Office 2007 colour table, and
// the named button colour tables that ButtonX paints from.
using System;
using System.Collections;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace DevComponents.DotNetBar.Rendering
{
    public class BaseRenderer
    {
    }

    public class Office2007Renderer : BaseRenderer
    {
        private Office2007ColorTable mColorTable = new Office2007ColorTable();

        public Office2007ColorTable ColorTable
        {
            get { return mColorTable; }
            set { mColorTable = value; }
        }
    }

    /// <summary>The renderer every control paints with; Office 2007 unless replaced.</summary>
    public static class GlobalManager
    {
        private static BaseRenderer sRenderer = new Office2007Renderer();

        public static BaseRenderer Renderer
        {
            get { return sRenderer; }
            set { sRenderer = value; }
        }
    }

    public class Office2007ColorTable
    {
        private Office2007ButtonItemColorTableCollection mButtonItemColors = new Office2007ButtonItemColorTableCollection();

        /// <summary>The predefined scheme the scheme parts are painted in.</summary>
        public eOffice2007ColorScheme Scheme { get; set; }

        public Office2007ButtonItemColorTableCollection ButtonItemColors
        {
            get { return mButtonItemColors; }
        }
    }

    /// <summary>Button colour tables, found by Name (a button's CustomColorName).</summary>
    public class Office2007ButtonItemColorTableCollection : CollectionBase
    {
        public Office2007ButtonItemColorTable this[string name]
        {
            get
            {
                foreach (Office2007ButtonItemColorTable t in List)
                {
                    if (t.Name == name)
                    {
                        return t;
                    }
                }
                return null;
            }
        }

        public bool Contains(string name)
        {
            return this[name] != null;
        }

        public int Add(Office2007ButtonItemColorTable table)
        {
            return List.Add(table);
        }
    }

    /// <summary>A named set of button colours, one per state.</summary>
    public class Office2007ButtonItemColorTable
    {
        public string Name { get; set; }
        public Office2007ButtonItemStateColorTable Default { get; set; }
        public Office2007ButtonItemStateColorTable MouseOver { get; set; }
        public Office2007ButtonItemStateColorTable Pressed { get; set; }
        public Office2007ButtonItemStateColorTable Expanded { get; set; }
    }

    public class Office2007ButtonItemStateColorTable
    {
        private LinearGradientColorTable mOuterBorder = new LinearGradientColorTable();
        private LinearGradientColorTable mTopBackground = new LinearGradientColorTable();
        private LinearGradientColorTable mBottomBackground = new LinearGradientColorTable();

        public LinearGradientColorTable OuterBorder { get { return mOuterBorder; } }
        public LinearGradientColorTable TopBackground { get { return mTopBackground; } }
        public LinearGradientColorTable BottomBackground { get { return mBottomBackground; } }
        public Color Text { get; set; }
    }

    /// <summary>A gradient from Start to End at GradientAngle.</summary>
    public class LinearGradientColorTable
    {
        public LinearGradientColorTable()
        {
            Start = Color.Empty;
            End = Color.Empty;
            GradientAngle = 90;
        }

        public Color Start { get; set; }
        public Color End { get; set; }
        public int GradientAngle { get; set; }

        public void Fill(Graphics g, Rectangle r)
        {
            if (Start.IsEmpty || r.Width <= 0 || r.Height <= 0)
            {
                return;
            }
            using (Brush b = new LinearGradientBrush(r, Start, End.IsEmpty ? Start : End, GradientAngle))
            {
                g.FillRectangle(b, r);
            }
        }
    }
}

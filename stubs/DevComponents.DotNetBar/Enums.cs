// Stand-in for DevComponents.DotNetBar (a commercial control library no registry serves), written
// from the way this project's forms use it: the enum values their designer code sets.
using System;

namespace DevComponents.DotNetBar
{
    public enum eDotNetBarStyle { Office2000, OfficeXP, Office2007 }

    public enum eOffice2007ColorScheme { Blue, Black }

    public enum eColorSchemePart
    {
        None, PanelBackground, PanelBackground2, PanelBorder, PanelText,
        ItemText, ItemBorder, BarBackground, BarBackground2, BarDockedBorder
    }

    public enum eCornerType { Square, Rounded, Diagonal }

    public enum eBorderType { None, SingleLine, Double }

    [Flags]
    public enum eBorderSide { None = 0, Left = 1, Right = 2, Top = 4, Bottom = 8, All = 15 }

    public enum eBackgroundImagePosition { Stretch, Center, Right }

    public enum eTabStripStyle { Dock, Office2007Dock }

    public enum eTabStripAlignment { Top, Left }

    public enum eTabLayoutType { FitContainer, FixedWithNavigationBox }

    public enum eBallonStyle { Balloon, Alert }
}

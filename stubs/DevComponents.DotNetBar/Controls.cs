// Stand-in for DevComponents.DotNetBar (a commercial control library no registry serves), written
// from the way this project's forms use it: the text box their own TextBoxEx derives from.
using System.Windows.Forms;

namespace DevComponents.DotNetBar.Controls
{
    public class TextBoxX : TextBox
    {
    }
}

namespace DevComponents.DotNetBar.Validator
{
    // The project's files name this namespace in a using line and use nothing from it.
    internal static class NamespaceMarker
    {
    }
}

namespace DevComponents.Editors
{
    // The project's files name this namespace in a using line and use nothing from it.
    internal static class NamespaceMarker
    {
    }
}

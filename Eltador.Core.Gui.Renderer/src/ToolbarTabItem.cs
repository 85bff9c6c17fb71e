using System.Windows.Controls;

namespace Eltador.Core.Gui.Renderer
{
    /// <summary>
    /// A tab of a <see cref="ToolbarTabControl"/>.
    /// </summary>
    public class ToolbarTabItem : TabItem
    {
    }
}

using System.Windows;
using System.Windows.Controls;

namespace Eltador.Core.Gui.Renderer
{
    /// <summary>
    /// Tab control of a renderer toolbar; its tabs are <see cref="ToolbarTabItem"/> containers.
    /// </summary>
    public class ToolbarTabControl : TabControl
    {
        protected override DependencyObject GetContainerForItemOverride()
        {
            return new ToolbarTabItem();
        }

        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            return item is ToolbarTabItem;
        }
    }
}

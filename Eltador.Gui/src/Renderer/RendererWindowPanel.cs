using System.Windows;

namespace Eltador.Gui.Renderer
{
    /// <summary>
    /// A tool window beside the renderer window that shows one panel (its content), sized to it.
    /// </summary>
    public class RendererWindowPanel : InteropWindow
    {
        public RendererWindowPanel()
        {
            WindowStyle = WindowStyle.ToolWindow;
            SizeToContent = SizeToContent.WidthAndHeight;
            ShowInTaskbar = false;
        }
    }
}

using Eltador.Gui.WindowManagement;

namespace Eltador.Gui.Renderer
{
    /// <summary>
    /// Shows the renderer window's panels in their own tool windows, on the renderer host's UI thread.
    /// </summary>
    public class RendererWindowPanelFactory : WindowFactoryBase<RendererWindowPanel>
    {
        /// <summary>
        /// Shows a new panel window with <paramref name="content"/> (a control, or a view model its template shows).
        /// </summary>
        public RendererWindowPanel Show(string title, object content)
        {
            var panel = Create(window =>
            {
                window.Title = title;
                window.Content = content;
            });
            panel.Dispatcher.Invoke(panel.Show);
            return panel;
        }
    }
}

using System.Threading.Tasks;
using System.Windows;
using Eltador.RendererApi;

namespace Eltador.Gui.Renderer
{
    /// <summary>
    /// Opens the renderer host window and starts the renderer for it.
    /// </summary>
    public interface IRendererWindowHostManager
    {
        /// <summary>
        /// The open host window; null before the first start and after it closed.
        /// </summary>
        Window ActiveWindow { get; }

        /// <summary>
        /// Shows the host window and starts the renderer with <paramref name="startupParameters"/>;
        /// false when the renderer did not start, in which case the window is closed again.
        /// </summary>
        Task<bool> ShowAsync(StartupParameters startupParameters);
    }
}

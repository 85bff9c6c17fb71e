using System.Threading.Tasks;
using System.Windows;
using Eltador.RendererApi;

namespace Eltador.Gui.Renderer
{
    /// <summary>
    /// Shows the renderer host window on its own UI thread (through <see cref="RendererWindowHostFactory"/>)
    /// and starts the renderer on a pool thread, so neither the caller's thread nor the host window's
    /// waits on the other.
    /// </summary>
    public class RendererWindowHostManager : IRendererWindowHostManager
    {
        private readonly RendererWindowHostFactory _factory;
        private readonly RendererWindowHostWindowRecord _windowRecord;
        private readonly IEltadorInstance _instance;

        public RendererWindowHostManager(RendererWindowHostFactory factory, RendererWindowHostWindowRecord windowRecord, IEltadorInstance instance)
        {
            _factory = factory;
            _windowRecord = windowRecord;
            _instance = instance;
        }

        public Window ActiveWindow => _windowRecord.Window;

        public async Task<bool> ShowAsync(StartupParameters startupParameters)
        {
            _factory.Show();
            bool started = await Task.Run(() => _instance.Start(startupParameters));
            if (!started)
            {
                _factory.Close();
            }

            return started;
        }
    }
}

using System;
using System.Threading.Tasks;

using Eltador.Cad;
using Eltador.Cad.Documents;
using Eltador.Cad.RenderingSync;

namespace Eltador.Sollavex.Plugin
{
    // Stored Renderings are not supported in Sollavex. This class contains no-op default implementations.
    public class SollavexStoredRenderings : ICadStoredRenderings
    {
        /// <summary>
        /// Declared to satisfy the interface; never raised here.
        /// </summary>
        public event EventHandler<TakeScreenshotRequestEventArgs>? TakeScreenshotRequested;

        /// <summary>
        /// Does nothing and completes at once; the screenshot is not stored.
        /// </summary>
        public Task StoreScreenshotAsync(ICadDocument targetDocument, string viewName, string sourceFilename) => Task.CompletedTask;
    }
}

/*
 * Combines a fixed host name with the renderer and product versions, read from two injected
 * readers, into one display string.
 */
namespace Eltador.Standalone.ErrorHandler
{
    class HostVersionReader : IHostVersionReader
    {
        private readonly IProductVersionReader _productVersionReader;
        private readonly IRendererVersionReader _rendererVersionReader;

        public HostVersionReader(IProductVersionReader productVersionReader, IRendererVersionReader rendererVersionReader)
        {
            _productVersionReader = productVersionReader;
            _rendererVersionReader = rendererVersionReader;
        }

        #region Implementation of IHostVersionReader

        public string HostName => "Standalone";

        public string ReadHostVersion()
        {
            // For example, renderer 2.1 and product 5.0 give "Standalone 2.1 (5.0)"; the renderer
            // reader is called first.
            return $"{HostName} {_rendererVersionReader.ReadVersion()} ({_productVersionReader.ReadVersion()})";
        }

        #endregion
    }
}

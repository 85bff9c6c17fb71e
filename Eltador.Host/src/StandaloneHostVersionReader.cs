namespace Eltador.Host
{
    /// <summary>
    /// The host is the renderer itself, so its version is the renderer's and the product's.
    /// </summary>
    public class StandaloneHostVersionReader : IHostVersionReader
    {
        private readonly IProductVersionReader _productVersionReader;
        private readonly IRendererVersionReader _rendererVersionReader;

        public StandaloneHostVersionReader(IProductVersionReader productVersionReader, IRendererVersionReader rendererVersionReader)
        {
            _productVersionReader = productVersionReader;
            _rendererVersionReader = rendererVersionReader;
        }

        public string HostName => "Standalone";

        /// <summary>
        /// "Standalone &lt;renderer&gt; (&lt;product&gt;)"; both readers are asked on every call.
        /// </summary>
        public string ReadHostVersion()
        {
            return $"{HostName} {_rendererVersionReader.ReadVersion()} ({_productVersionReader.ReadVersion()})";
        }
    }
}

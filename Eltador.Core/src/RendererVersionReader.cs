using Eltador.RendererApi;

namespace Eltador
{
    /// <summary>
    /// Reads the version of the renderer library through the renderer instance.
    /// </summary>
    public class RendererVersionReader : IRendererVersionReader
    {
        private readonly IEltadorInstance _eltadorInstance;

        public RendererVersionReader(IEltadorInstance eltadorInstance)
        {
            _eltadorInstance = eltadorInstance;
        }

        public string ReadVersion()
        {
            using var scope = _eltadorInstance.BeginApiScope();
            return scope.TryGetUtilitiesApi(out var utilitiesApi) ? utilitiesApi.GetVersionWithBuild() : null;
        }
    }
}

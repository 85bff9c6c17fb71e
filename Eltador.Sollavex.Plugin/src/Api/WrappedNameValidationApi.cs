using Eltador.Sollavex.Plugin.Api.Marshaling;

namespace Eltador.Sollavex.Plugin.Api
{
    /// <summary>
    /// Asks the host whether a name can be used, on the CAD dispatcher.
    /// </summary>
    public class WrappedNameValidationApi : IWrappedNameValidationApi
    {
        private readonly IHostApi _hostApi;
        private readonly ICadDispatcher _cadDispatcher;

        public WrappedNameValidationApi(IHostApi hostApi, ICadDispatcher cadDispatcher)
        {
            _hostApi = hostApi;
            _cadDispatcher = cadDispatcher;
        }

        public NameValidationResult ValidateName(string name)
        {
            return _cadDispatcher.Invoke(() => _hostApi.ValidateName(name));
        }
    }
}

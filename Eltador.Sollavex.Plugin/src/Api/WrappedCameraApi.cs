namespace Eltador.Sollavex.Plugin.Api
{
    /// <summary>
    /// Camera calls of the host, run through the CAD dispatcher.
    /// </summary>
    public class WrappedCameraApi : IWrappedCameraApi
    {
        private readonly IHostApi _hostApi;
        private readonly ICadDispatcher _cadDispatcher;

        public WrappedCameraApi(IHostApi hostApi, ICadDispatcher cadDispatcher)
        {
            _hostApi = hostApi;
            _cadDispatcher = cadDispatcher;
        }

        public void SetupInitialCamera()
        {
            _cadDispatcher.Invoke(_hostApi.SetupInitialCamera);
        }
    }
}

/*
 * Each Update call asks the plugin API to run SetupInitialCamera. It does not call the method
 * directly but passes it as a delegate to the dispatcher cast to ITaskRunner.
 */
namespace MaterialConversion
{
    public class CameraInitializer : IUpdatable
    {
        private readonly IPluginApi _applicationService;
        private readonly CommandRouter _dispatcher;
        
        public CameraInitializer(IPluginApi applicationService, CommandRouter dispatcher)
        {
            _applicationService = applicationService;
            _dispatcher = dispatcher;
        }

        public void Update()
        {
            ((ITaskRunner)_dispatcher).ExecuteOnMainThreadBlocked(_applicationService.SetupInitialCamera);
        }
    }
}

using System;
using System.Diagnostics;
using System.Threading.Tasks;
using Eltador.Sollavex.Plugin.Api;
using Eltador.Sollavex.Plugin.Dispatching;
using Eltador.Cad;

namespace Eltador.Sollavex.Plugin
{
    public class SollavexEnvironment : ICadEnvironment
    {
        private readonly ICadDispatcher _cadDispatcher;

        public string HostBrandName => "Sollavex";
        public string HostVersion { get; }

        public SollavexEnvironment(ICadDispatcher cadDispatcher)
        {
            _cadDispatcher = cadDispatcher;

            var process = Process.GetCurrentProcess();
            // MainModule can be null, which leaves only the host name followed by a space.
            HostVersion = $"{HostBrandName} {process.MainModule?.FileVersionInfo.ProductVersion}";
        }

        public event EventHandler BlockedApiAccessDetected;
        public event EventHandler ApiAccessAvailable;

        public IntPtr GetHostWindowHandle()
        {
            var process = Process.GetCurrentProcess();
            // Refresh is needed because Process caches MainWindowHandle after the first read, so a
            // window created later would not show up.
            process.Refresh();
            return process.MainWindowHandle;
        }

        public Task ExecuteNopInApiContextAsync()
        {
            // Waits until any document's API context runs an empty action, which shows the API is
            // reachable.
            return _cadDispatcher.InvokeOnAnyDocumentAsync(() => { });
        }
    }
}

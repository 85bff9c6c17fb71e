/*
 * Reports the Sollavex host's identity and versions to the shared CAD layer and holds values that
 * other code sets later. The host version comes from the current process's main module, and the
 * formatted version strings come from an IHostVersionReader through the nested class. API
 * reachability is checked by running an empty action through the dispatcher. Foreground and
 * activation requests do nothing here.
 */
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
        /// <summary>
        /// Used only by ExecuteNopInApiContextAsync to reach a document's API context.
        /// </summary>
        private readonly ICadDispatcher _cadDispatcher;

        public HostCad HostCad => HostCad.Sollavex;
        public string HostBrandName => "Sollavex";
        public string HostVersion { get; }
        public ICadVersionInformation CadVersionInformation { get; }
        /// <summary>
        /// Both properties stay null until their setters run, and then hold the last value passed
        /// in.
        /// </summary>
        public string EltadorVersion { get; private set; }
        public string HostAppUserModelId { get; private set; }

        public SollavexEnvironment(ICadDispatcher cadDispatcher, IHostVersionReader hostVersionReader)
        {
            _cadDispatcher = cadDispatcher;
            // The wrapper reads the version reader on every call, so its strings follow the
            // reader's current values rather than values taken at construction.
            CadVersionInformation = new SollavexVersionInformation(hostVersionReader);

            var process = Process.GetCurrentProcess();
            // MainModule can be null, which leaves only the host name followed by a space.
            HostVersion = $"{HostBrandName} {process.MainModule?.FileVersionInfo.ProductVersion}";
        }

        public event EventHandler<AsyncEventArgs> BlockedApiAccessDetected;
        public event EventHandler<AsyncEventArgs> ApiAccessAvailable;
        public event EventHandler<AsyncEventArgs> HostApplicationActivated;
        public event EventHandler<AsyncEventArgs> HostApplicationDeactivated;

        public Task SetEltadorVersionAsync(string version)
        {
            EltadorVersion = version;
            return Task.CompletedTask;
        }

        public Task<string> GetHostAppUserModelIdAsync() => Task.FromResult(HostAppUserModelId);

        public Task SetHostAppUserModelIdAsync(string appId)
        {
            HostAppUserModelId = appId;
            return Task.CompletedTask;
        }

        /// <summary>
        /// Answers false for any process ID without calling the operating system.
        /// </summary>
        public Task<bool> AllowSetForegroundWindowAsync(int processId) => Task.FromResult(false);

        /// <summary>
        /// Completes at once; the host window is not brought forward.
        /// </summary>
        public Task ActivateHostApplicationAsync() => Task.CompletedTask;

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

        private sealed class SollavexVersionInformation : ICadVersionInformation
        {
            private readonly IHostVersionReader _versions;

            public SollavexVersionInformation(IHostVersionReader versions) => _versions = versions;

            /// <summary>
            /// Joins the year and the service pack with a dot, so service pack 3 yields the year
            /// followed by ".3".
            /// </summary>
            public string ToSemanticString() => $"{_versions.SollavexYear}.{_versions.SollavexServicePack}";

            public string ToInformationalString() =>
                $"Sollavex {_versions.SollavexYear} SP{_versions.SollavexServicePack} (CAD {_versions.SollavexCadVersion}, SDK {_versions.SollavexSdkVersion})";
        }
    }
}

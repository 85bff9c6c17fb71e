using System;
using System.Threading.Tasks;
using Eltador.Cad;

namespace Eltador.Host
{
    /// <summary>
    /// No CAD around this host: no host kind (read only where a CAD view is made, which this host refuses), no host
    /// window, the product's version as the host's, and nothing is ever blocked by a CAD's API context.
    /// </summary>
    public class StandaloneCadEnvironment : ICadEnvironment, ICadVersionInformation
    {
        private readonly IProductVersionReader _productVersionReader;

        public StandaloneCadEnvironment(IProductVersionReader productVersionReader)
        {
            _productVersionReader = productVersionReader;
        }

        public HostCad HostCad => throw new NotSupportedException();
        public string HostBrandName => "Standalone";
        public ICadVersionInformation CadVersionInformation => this;
        public string ToSemanticString() => _productVersionReader.ReadVersion();
        public string ToInformationalString() => _productVersionReader.ReadVersion();
        public Task SetEltadorVersionAsync(string version) => Task.CompletedTask;
        public Task<string> GetHostAppUserModelIdAsync() => Task.FromResult<string>(null);
        public Task SetHostAppUserModelIdAsync(string appId) => Task.CompletedTask;
        public nint GetHostWindowHandle() => 0;
        public Task<bool> AllowSetForegroundWindowAsync(int processId) => Task.FromResult(true);
        public Task ActivateHostApplicationAsync() => Task.CompletedTask;
        public Task ExecuteNopInApiContextAsync() => Task.CompletedTask;

        public event EventHandler<AsyncEventArgs> HostApplicationActivated
        {
            add { }
            remove { }
        }

        public event EventHandler<AsyncEventArgs> HostApplicationDeactivated
        {
            add { }
            remove { }
        }

        public event EventHandler<AsyncEventArgs> BlockedApiAccessDetected
        {
            add { }
            remove { }
        }

        public event EventHandler<AsyncEventArgs> ApiAccessAvailable
        {
            add { }
            remove { }
        }
    }
}

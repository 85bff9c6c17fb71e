/*
 * Reports the host application's name and version by reading them from the CAD environment on each
 * access, without caching.
 */
using Eltador.Cad;

namespace Eltador.Proxy.Plugin
{
    public class HostVersionReader : IHostVersionReader
    {
        private readonly ICadEnvironment _environment;

        public HostVersionReader(ICadEnvironment environment)
        {
            _environment = environment;
        }

        public string HostName => _environment.HostName;

        public string ReadHostVersion()
        {
            return _environment.HostVersion;
        }
    }
}

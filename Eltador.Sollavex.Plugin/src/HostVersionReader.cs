/*
 * Reads the host's year, CAD version and SDK version from IHostApi once, at construction, and
 * takes the service pack from the running process's file build number; none of the values change
 * afterwards.
 */
using Eltador.Sollavex.Plugin.Api;
using System.Diagnostics;

namespace Eltador.Sollavex.Plugin
{
    public class HostVersionReader : IHostVersionReader
    {
        public int SollavexYear { get; }

        public int SollavexCadVersion { get; }

        public int SollavexSdkVersion { get; }

        public int SollavexServicePack { get; }

        public HostVersionReader(IHostApi hostApi)
        {
            SollavexYear = hostApi.GetCadYear();
            SollavexCadVersion = hostApi.GetCadVersion();
            SollavexSdkVersion = hostApi.GetSdkVersion();
            SollavexServicePack = ReadServicePack();
        }

        private int ReadServicePack()
        {
            return Process.GetCurrentProcess().MainModule.FileVersionInfo.FileBuildPart;
        }
    }
}

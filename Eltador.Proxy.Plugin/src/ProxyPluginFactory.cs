using Eltador.Proxy.Plugin;

namespace Eltador.Cad
{
    /// <summary>
    /// Creates the proxy plug-in for a host; the name given is the folder its logs are written to.
    /// </summary>
    public static class ProxyPluginFactory
    {
        public static IProxyPlugin Create(string logFolderName)
        {
            return new EltadorProxyPlugin(logFolderName);
        }
    }
}

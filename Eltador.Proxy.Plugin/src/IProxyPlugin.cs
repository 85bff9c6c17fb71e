using System.Threading.Tasks;

namespace Eltador.Cad
{
    /// <summary>
    /// The renderer-side core a host plug-in creates through <see cref="ProxyPluginFactory"/>: it gives
    /// the host its logger factory and is started with the host's <see cref="ICad"/>.
    /// </summary>
    public interface IProxyPlugin
    {
        ILoggerFactory LoggerFactory { get; }

        Task StartupAsync(ICad cad);

        Task ShutdownAsync();
    }
}

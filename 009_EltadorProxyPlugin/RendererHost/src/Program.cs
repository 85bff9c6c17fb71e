using Eltador.Cad;
using Eltador.Cad.Remote;

namespace Eltador.RendererHost
{
    /// <summary>
    /// The renderer process: connects back to the host plug-in's RemoteCadServer on the loopback
    /// port it was given and starts the proxy plug-in on the host's ICad. The process ends when the
    /// host closes the connection.
    /// </summary>
    public static class Program
    {
        public static async Task<int> Main(string[] args)
        {
            var applicationArgs = ApplicationArgs.Parse(args);
            if (applicationArgs.WaitDebugger)
            {
                while (!System.Diagnostics.Debugger.IsAttached)
                {
                    await Task.Delay(100);
                }
            }

            IProxyPlugin plugin = ProxyPluginFactory.Create("RendererHost");
            plugin.LoggerFactory.CreateLogger<RemoteCadClient>().LogInformation(
                "Renderer host started: " + applicationArgs);

            var client = new RemoteCadClient(plugin.LoggerFactory, plugin.StartupAsync, _ => plugin.ShutdownAsync());
            await client.ConnectAndRunMessageLoopAsync(applicationArgs.Port);
            return 0;
        }
    }
}

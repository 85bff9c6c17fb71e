using System.Windows.Threading;
using Eltador.Cad;
using Eltador.Cad.Remote;

namespace Eltador.RendererHost
{
    /// <summary>
    /// The renderer process: connects back to the host plug-in's RemoteCadServer on the loopback
    /// port it was given and starts the proxy plug-in on the host's ICad. The main thread is the UI
    /// thread that the proxy plug-in is bootstrapped on; the process ends when the host shuts it
    /// down or closes the connection.
    /// </summary>
    public static class Program
    {
        [STAThread]
        public static int Main(string[] args)
        {
            var applicationArgs = ApplicationArgs.Parse(args);
            while (applicationArgs.WaitDebugger && !System.Diagnostics.Debugger.IsAttached)
            {
                Thread.Sleep(100);
            }

            IProxyPlugin plugin = ProxyPluginFactory.Create("RendererHost");
            plugin.LoggerFactory.CreateLogger<RemoteCadClient>().LogInformation(
                "Renderer host started: " + applicationArgs);

            var dispatcher = Dispatcher.CurrentDispatcher;
            var client = new RemoteCadClient(plugin.LoggerFactory,
                cad => dispatcher.InvokeAsync(() => plugin.StartupAsync(cad)).Task.Unwrap(),
                async _ =>
                {
                    await dispatcher.InvokeAsync(() => plugin.ShutdownAsync()).Task.Unwrap();
                    dispatcher.BeginInvokeShutdown(DispatcherPriority.Normal);
                });
            client.ConnectAndRunMessageLoopAsync(applicationArgs.Port)
                .ContinueWith(_ => dispatcher.InvokeShutdown(), TaskScheduler.Default);
            Dispatcher.Run();
            return 0;
        }
    }
}

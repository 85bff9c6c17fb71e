/*
 * Boots the plugin inside the host process. It creates the proxy and logging, registers types in a
 * Unity container, loads the host API from the entry file and wraps it in a dispatcher-backed
 * instance, starts the proxy, then hands the host a set of native callbacks. Those callbacks
 * answer tool queries and tool execution by resolving SollavexToolManager from the container on
 * each call, and forward host log lines to a dedicated logger. The host's shutdown event stops the
 * proxy and disposes the container.
 */
using Eltador.Bootstrapping;
using Eltador.Cad;
using Eltador.Cad.Assets;
using Eltador.Cad.Documents;
using Eltador.Cad.RenderingSync;
using Eltador.DynamicMarshal;
using Eltador.Localization;
using Eltador.Logging;
using Eltador.Sollavex.Plugin.Api;
using Eltador.Sollavex.Plugin.Bootstrapping;
using Eltador.Sollavex.Plugin.Dispatching;
using Eltador.Sollavex.Plugin.Models;
using Eltador.Sollavex.Plugin.Toolbar;
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using Unity;
using Unity.Lifetime;
using HostApiLog = Eltador.Sollavex.Plugin.Api.HostApiLog;

namespace Eltador.Sollavex.Plugin
{
    public sealed class EltadorSollavexPlugin
    {
        /// <summary>
        /// Serves as the proxy loader id, the plugin logger's category, the process registration
        /// key and the prefix of the host plugin name.
        /// </summary>
        internal const string EltadorPluginLoaderId = "EltadorSollavexPlugin";

        private IProxyPlugin _proxy;
        /// <summary>
        /// Holds every plugin service; OnSollavexShutdown disposes it.
        /// </summary>
        private UnityContainer Container { get; } = new UnityContainer();
        private ILogger _apiLogger;
        private ILogger _pluginLogger;

        public EltadorSollavexPlugin(string pluginEntryFile)
        {
            // This block runs before any plugin logger exists, so failures go to a
            // BootErrorsLogger and are rethrown, failing construction.
            try
            {
                // Must run before ConfigureLogging, which reads _proxy.LoggerFactory.
                ConfigureProxyPlugin();
                ConfigureLogging();
            }
            catch (Exception ex)
            {
                using (var logger = new BootErrorsLogger("Sollavex"))
                {
                    logger.LogException(ex, "Error starting Sollavex plugin");
                    throw;
                }
            }

            try
            {
                _pluginLogger.LogInformation("Sollavex plugin starting...");
                var bootstrapper = new Bootstrapper();
                bootstrapper.RegisterTypes(Container);

                RegisterHostApi(pluginEntryFile);

                //Called after RegisterHostApi because it depends on active HostApi being registered in Container
                bootstrapper.Link(Container);

                _pluginLogger.LogInformation("Sollavex plugin started...");

                // Runs after linking because StartProxy resolves ICad from the linked container,
                // and it blocks until the proxy's startup completes.
                StartProxy();

                InitializeHostApi();
                // The GCHandle keeps this instance reachable for the garbage collector, so the
                // callbacks registered on its methods keep a live target.
                GCHandle.Alloc(this);
            }
            catch (Exception ex)
            {
                _pluginLogger.LogException(ex, "Error starting Sollavex plugin");
                throw;
            }
        }

        private void ConfigureProxyPlugin()
        {
            _proxy = ProxyPluginFactory.Create(EltadorPluginLoaderId);
        }

        private void ConfigureLogging()
        {
            // Registers the logger extension and the proxy's logger factory so that types built by
            // the container can receive loggers.
            Container.AddNewExtension<LoggerUnityExtension>();
            Container.RegisterInstance(_proxy.LoggerFactory);
            _pluginLogger = _proxy.LoggerFactory.CreateLogger(EltadorPluginLoaderId);
            ProcessPluginRegistration.RegisterPlugin(EltadorPluginLoaderId, _pluginLogger);
            _apiLogger = _proxy.LoggerFactory.CreateLogger("IHostApi");
        }


        private void StartProxy()
        {
            var cad = Container.Resolve<ICad>();
            _proxy.StartupAsync(cad).GetAwaiter().GetResult();
        }

        private void RegisterHostApi(string hostApiDllPath)
        {
            //Load the HostApi and register it with the container
            int VwVersionToYear(int version) => version + 1995;
            // Example: a file major part of 30 gives 30 + 1995 = 2025, so hostPluginName becomes
            // EltadorSollavexPluginHost2025.
            int sollavexVersion = VwVersionToYear(Process.GetCurrentProcess().MainModule.FileVersionInfo.FileMajorPart);
            string hostPluginName = $"{EltadorPluginLoaderId}Host{sollavexVersion}";
            ILogger hostApiLogger = _proxy.LoggerFactory.CreateLogger<DynamicMarshalBuilder>();
            var dynamicMarshalBuilder = new DynamicMarshalBuilder(hostPluginName, hostApiLogger);
            // The path is the entry file given to the constructor.
            IHostApi api = dynamicMarshalBuilder.Load<IHostApi>(hostApiDllPath);

            // The raw API is wrapped so its calls go through ICadDispatcher;
            // ContainerControlledLifetimeManager makes the container build one wrapper on first
            // resolve and reuse it afterwards.
            Container.RegisterFactory<IHostApi>(c => new DispatchedHostApi(api, c.Resolve<ICadDispatcher>()), new ContainerControlledLifetimeManager());

            // Resolving the reader right after registration fills in the version values logged
            // below.
            var versions = Container.Resolve<IHostVersionReader>();

            hostApiLogger.LogInformation($"Sollavex Year: {versions.SollavexYear}");
            hostApiLogger.LogInformation($"Sollavex Cad Version: {versions.SollavexCadVersion}");
            hostApiLogger.LogInformation($"Sollavex SDK Version: {versions.SollavexSdkVersion}");
        }

        private void InitializeHostApi()
        {
            // Resolves the same dispatched wrapper that RegisterHostApi registered.
            var hostApi = Container.Resolve<IHostApi>();
            var cadDispatcher = Container.Resolve<ICadDispatcher>();

            //Pass Things back and forth, set up callbacks and whatnot
            var appEvents = Container.Resolve<IWrappedApplicationEvents>();
            appEvents.ApplicationShutdown += OnSollavexShutdown;

            // Each delegate is given a GCHandle before it goes to the host, so the garbage
            // collector keeps it alive while the native side may still call it.
            Api.Delegates.GetToolIds getToolIds = GetToolIds;
            GCHandle.Alloc(getToolIds);
            hostApi.RegisterGetToolIds(getToolIds);

            Api.Delegates.GetTool getTool = GetTool;
            GCHandle.Alloc(getTool);
            hostApi.RegisterGetTool(getTool);

            Api.Delegates.GetToolModes getToolModes = GetToolModes;
            GCHandle.Alloc(getToolModes);
            hostApi.RegisterGetToolModes(getToolModes);

            Api.Delegates.OnToolModeExecute onToolModeExecute = OnToolModeExecute;
            GCHandle.Alloc(onToolModeExecute);
            hostApi.RegisterOnToolModeExecute(onToolModeExecute);

            Api.Delegates.OnToolExecute onToolExecute = OnToolExecute;
            GCHandle.Alloc(onToolExecute);
            hostApi.RegisterOnToolExecute(onToolExecute);

            HostApiLog.LogMethod logMethod = OnLog;
            GCHandle.Alloc(logMethod);
            hostApi.RegisterLogMethod(logMethod);

            // Host log lines come back through OnLog.
            hostApi.SetLogLevel(LogLevel.Information);

            var logger = Container.Resolve<ILoggerFactory>().CreateLogger(EltadorPluginLoaderId);

            //Set default Tool Manager
            Container.Resolve<SollavexToolManager>().TriggerRefresh += (toolId) => cadDispatcher.InvokeOnAnyDocument(() => hostApi.ExecuteToolRefresh(toolId));

            //Initialize this here for waiting on updates...
            var localizationUpdater = Container.Resolve<WrappedLocalization>();
        }

        private void OnSollavexShutdown(object sender, EventArgs eventArgs)
        {
            // Blocks until the proxy has shut down and only then disposes the container, so the
            // proxy stops before the container's services are disposed.
            _proxy.ShutdownAsync().GetAwaiter().GetResult();
            Container.Dispose();
        }

        private void OnLog(LogLevel level, string[] messages, nuint messagecount)
        {
            // A null message array is ignored; otherwise each message is logged separately at the
            // level the host supplied.
            if (messages != null)
            {
                foreach (var message in messages)
                {
                    _apiLogger.Log(level, message);
                }
            }
        }

        private void OnToolExecute(Guid toolId)
        {
            Container.Resolve<SollavexToolManager>().ExecuteTool(toolId);
        }

        private void OnToolModeExecute(Guid toolId, UIntPtr groupId, nuint newModeIndex, nuint oldModeIndex)
        {
            // Only toolId and groupId are passed on to the tool manager.
            Container.Resolve<SollavexToolManager>().ExecuteMode(toolId, (int)groupId.ToUInt32());
        }

        private void GetToolModes(Guid toolId, IntPtr envPtr, Api.Delegates.GetToolModesCallback callback)
        {
            // The data goes back through the host's callback with its element count and the host's
            // envPtr unchanged; the callback runs before this method returns.
            var data = Container.Resolve<SollavexToolManager>().GetToolModes(toolId);
            var size = new UIntPtr((uint)data.Length);
            callback(envPtr, data, size);
        }

        private void GetTool(Guid toolId, IntPtr envPtr, Api.Delegates.GetToolCallback callback)
        {
            // Unlike the other queries, no size is passed, only envPtr and the data.
            var data = Container.Resolve<SollavexToolManager>().GetTool(toolId);
            callback(envPtr, data);
        }

        private void GetToolIds(IntPtr envPtr, Api.Delegates.GetToolIdsCallback callback)
        {
            // Same pattern as GetToolModes: the array length, as a UIntPtr, tells the host how
            // many ids it receives.
            var data = Container.Resolve<SollavexToolManager>().GetToolIds();
            var size = new UIntPtr((uint)data.Length);
            callback(envPtr, data, size);
        }
    }
}

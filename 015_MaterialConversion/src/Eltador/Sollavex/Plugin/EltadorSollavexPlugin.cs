/*
 * Boots the plugin inside the Sollavex host. It starts a plugin host, builds a Unity container
 * with logging, loads a versioned native SDK loader and wraps it as a singleton IPluginApi. It
 * then registers managed callbacks through which the native side asks for tool ids, tool commands
 * and modes and sends log messages, and the commands and modes are answered from the
 * ToolbarCommandRegistry. The constructor runs these steps in one fixed sequence and finally
 * blocks while the StartupService runs. When the document lifecycle raises Loaded, the host is
 * stopped, the ShutdownService runs and the container is disposed.
 */
using System;
using System.Diagnostics;
using System.IO;
using MaterialConversion;
using Unity;
using Unity.Extension;
using Unity.Lifetime;


namespace Eltador.Sollavex.Plugin
{
    public sealed partial class EltadorSollavexPlugin
    {
        /// <summary>
        /// Owns every registration in the plugin and is disposed in OnStateChanged as the last step
        /// of teardown.
        /// </summary>
        private readonly UnityContainer _container = new UnityContainer();
        
        /// <summary>
        /// Created first in the constructor; its LoggerFactory feeds every log and the container,
        /// it runs the startup service, and it is stopped on teardown.
        /// </summary>
        private PluginHost _mainThreadAction;
        private Logger _log;
        private Logger _userInterfaceLog;
        private LogLevel _logLevel;

        /// <summary>
        /// The order matters. Logging must exist before anything else logs. The SDK API is
        /// registered before InitSollavex resolves it. Services are resolved before the startup
        /// service runs.
        /// </summary>
        public EltadorSollavexPlugin()
        {
            InitMainThreadAction();
            InitIoC();
            this._log.Info(nameof(EltadorSollavexPlugin));
            var automaticRegistration = new ContainerRegistrar();
            automaticRegistration.RegisterTypes(this.Container);
            InitRendererApi();
            InitSollavex();
            automaticRegistration.ResolveServices(this.Container);
            this._log.Info("End of " + nameof(EltadorSollavexPlugin));
            InitRendererApiIoC();
            // Allocating a GCHandle keeps this instance reachable, so the plugin and the delegates
            // it owns are not collected while the host still uses them.
            var handlePtr = System.Runtime.InteropServices.GCHandle.Alloc(this);
        }

        private UnityContainer Container
        {
            get
            {
                return _container;
            }
        }

        private void InitMainThreadAction()
        {
            this._mainThreadAction = PluginHostFactory.StartInSollavexPlugin(typeof(EltadorSollavexPlugin).FullName);
        }

        private void InitIoC()
        {
            // The logging extension is added before any type is registered, and the factory
            // instance is registered so the container hands out this same LoggerFactory.
            this._container.AddNewExtension<LoggingExtension>();
            this._container.RegisterInstance(this._mainThreadAction.LoggerFactory);
            this._log = this._mainThreadAction.LoggerFactory.CreateLog(typeof(EltadorSollavexPlugin).FullName);
            this._userInterfaceLog = this._mainThreadAction.LoggerFactory.CreateLog("UserInterface");
            // Info is kept in _logLevel because InitSollavex passes the same level to the native
            // side, so both logs filter alike.
            this._logLevel = LogLevel.Info;
            this._userInterfaceLog.SetLogLevel(this._logLevel);
        }

        private void InitRendererApiIoC()
        {
            try
            {
                var initializer = this._container.Resolve<StartupService>();
                // Blocks the constructor until StartAsync finishes; any exception, including one
                // from resolving StartupService, is logged as a warning and not rethrown, so
                // construction still completes.
                this._mainThreadAction.StartAsync(initializer).GetAwaiter().GetResult();
            }
            catch (Exception ex)
            {
                this._log.Warn(ex, "Renderer Initializer failed", LogLevel.Debug);
            }
        }

        private void InitRendererApi()
        {
            var versionInfo = new BinaryLocator();
            // The host process's file major version goes through GetVersionYear and is inserted
            // into the loader file template; for example, major part 25 gives 2020.
            int apiMajorVersion = GetVersionYear(Process.GetCurrentProcess().MainModule.FileVersionInfo.FileMajorPart);
            string loaderDllName = string.Format(PluginConstants.ApiLoaderFileTemplate, apiMajorVersion);
            string loaderDllPath = versionInfo.PathToBinaries;
            var logger = LoggerResolver.CreateLog<SdkLoader>(this._mainThreadAction.LoggerFactory);
            // The full path is the binaries folder plus the formatted name and ".dll", while
            // SdkLoader receives the name without the extension.
            string loaderDllFullPath = System.IO.Path.Combine(loaderDllPath, loaderDllName + ".dll");
            var sdkLoader = new SdkLoader(loaderDllName, logger);
            IPluginApi api = sdkLoader.CreateImportedApi<IPluginApi>(loaderDllFullPath, null);
            // Singleton wrapper. Every IPluginApi resolve returns the same GuardedSollavexApi
            // around the one loaded api.
            this._container.RegisterFactory<IPluginApi>(container => new GuardedSollavexApi(api, container.Resolve<CommandRouter>()), new ContainerControlledLifetimeManager());
            // Reads the SDK version straight from the loaded api, not through the guarded wrapper.
            logger.Info(string.Format("SollavexSdkDllVersion: {0}", api.GetSdkVersion()));
        }

        /// <summary>This method wraps all <see cref="EltadorSollavexPlugin"/> calls needed to register the Sollavex API.</summary>
        private void InitSollavex()
        {
            // This first resolve builds the GuardedSollavexApi singleton, which also resolves
            // CommandRouter from the container.
            var script = this._container.Resolve<IPluginApi>();
            var commandRouter = this._container.Resolve<CommandRouter>();
            // Subscribing here ties teardown to the document lifecycle's Loaded event.
            this._container.Resolve<IDocumentLifecycle>().Loaded += this.OnStateChanged;

            // Each delegate below gets a GCHandle before it is registered, so it stays reachable
            // while native code may call through its function pointer; a collected delegate would
            // leave the native side calling into freed memory.
            var addedMessage = new PaletteAddedMessageDelegate(GetPaletteAddedMessage);
            var gchPaletteAddedMessage = System.Runtime.InteropServices.GCHandle.Alloc(addedMessage);
            script.RegisterGetPaletteAddedMessage(addedMessage);

            var getIds = new EnvironmentCallback(this.GetToolIds);
            var gch1 = System.Runtime.InteropServices.GCHandle.Alloc(getIds);
            script.RegisterGetToolIds(getIds);

            var getSetting = new GetToolDelegate(this.GetTool);
            var gch2 = System.Runtime.InteropServices.GCHandle.Alloc(getSetting);
            script.RegisterGetTool(getSetting);

            var getModes = new ToolModeCallback(this.GetToolModes);
            var gchToolModeSetting = System.Runtime.InteropServices.GCHandle.Alloc(getModes);
            script.RegisterGetToolModes(getModes);

            var setMode = new ModeChangedCallback(this.SetToolMode);
            var gchSetToolMode = System.Runtime.InteropServices.GCHandle.Alloc(setMode);
            script.RegisterOnToolModeExecute(setMode);

            var setToolValueDm = new ToolActivatedCallback(this.SetToolValueDouble);
            var gcSetToolValueDm = System.Runtime.InteropServices.GCHandle.Alloc(setToolValueDm);
            script.RegisterOnToolExecute(setToolValueDm);

            var log = new LoggingDelegates.LogMessageDelegate(this.Log);
            var gchLog = System.Runtime.InteropServices.GCHandle.Alloc(log);
            script.RegisterLogMethod(log);
            // Sent after the log callback is registered, with the same level as the user-interface
            // log.
            script.SetLogLevel(this._logLevel);

            var pluginLogger = this._container.Resolve<LoggerFactory>().CreateLog(typeof(EltadorSollavexPlugin).FullName);
            // The scope bundles the api, the router and a logger; subscribing its OnModeRequested
            // to the registry event keeps the scope reachable through that event.
            var services = new ServiceScope { ToolService = script, CommandService = commandRouter, PluginLogger = pluginLogger };
            this._container.Resolve<ToolbarCommandRegistry>().ModeRequested += services.OnModeRequested;
        }

        private void OnStateChanged(object sender, EventArgs e)
        {
            // The host is stopped and awaited synchronously first, then the shutdown service runs,
            // and the container is disposed last because ShutdownService is resolved from it.
            this._mainThreadAction.StopAsync().GetAwaiter().GetResult();
            this._container.Resolve<ShutdownService>().Shutdown();
            this.Container.Dispose();
        }

        private static string GetPaletteAddedMessage(string paletteName)
        {
            return string.Format(Eltador.Localization.Sollavex.Integration_AddedToPalette_Body, paletteName);
        }

        /// <summary>
        /// Forwards each message of the native batch to the user-interface log at the given level;
        /// a null array logs nothing, and the loop follows the array's own length.
        /// </summary>
        private void Log(LogLevel level, string[] messages, UIntPtr count)
        {
            if (messages != null)
            {
                foreach (string message in messages)
                {
                    this._userInterfaceLog.AddLog(level, message);
                }
            }
        }

        private void SetToolValueDouble(Guid toolId)
        {
            // Each callback resolves the registry from the container on every call instead of
            // caching it.
            var toolState = this._container.Resolve<ToolbarCommandRegistry>();
            toolState.ExecuteCommand(toolId);
        }

        private void SetToolMode(Guid toolId, UIntPtr mode, UIntPtr reserved1, UIntPtr reserved2)
        {
            var toolState = this._container.Resolve<ToolbarCommandRegistry>();
            // The native mode value arrives as a UIntPtr and is narrowed to int for ExecuteMode;
            // the two reserved arguments are not read.
            toolState.ExecuteMode(toolId, (int)mode.ToUInt32());
        }

        private void GetToolModes(Guid toolId, IntPtr context, ToolModesCallback callback)
        {
            var toolState = this._container.Resolve<ToolbarCommandRegistry>();
            ToolbarCommandMode[] toolModes = toolState.GetModes(toolId);
            // Results go back through the native callback with the caller's context pointer and
            // the element count; an empty result passes a length of zero.
            UIntPtr length = new UIntPtr((uint)toolModes.Length);
            callback(context, toolModes, length);
        }

        private void GetTool(Guid toolId, IntPtr context, ToolCallback callback)
        {
            var toolState = this._container.Resolve<ToolbarCommandRegistry>();
            ToolbarCommand setting = toolState.GetCommand(toolId);
            callback(context, setting);
        }

        private void GetToolIds(IntPtr context, GetToolIdsDelegate callback)
        {
            var toolState = this._container.Resolve<ToolbarCommandRegistry>();
            Guid[] runningTools = toolState.GetCommandIds();
            UIntPtr length = new UIntPtr((uint)runningTools.Length);
            callback(context, runningTools, length);
        }

        /// <summary>
        /// Adds 1995 to the major version; for example, 25 returns 2020 and 0 returns 1995.
        /// </summary>
        internal static int GetVersionYear(int pluginMajorVersion)
        {
            return pluginMajorVersion + 1995;
        }

        private sealed partial class ServiceScope
        {
            public CommandRouter CommandService;
            public IPluginApi ToolService;
            public Logger PluginLogger;
        }

        /// <summary>
        /// Pairs a tool id with a ServiceScope so RefreshTool can ask that scope's IPluginApi to
        /// refresh this one tool.
        /// </summary>
        private sealed class ToolRefreshScope
        {
            public Guid ToolId;
            public ServiceScope Services;

            internal void RefreshTool()
            {
                Services.ToolService.ExecuteToolRefresh(ToolId);
            }
        }
    }
}

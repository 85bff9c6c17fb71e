/*
 * Boots the plugin when Archicad calls the unmanaged entry point. It sets up logging first. Then
 * it loads the host API, registers services, builds the container, starts the remote CAD consumer,
 * sets the language and builds the toolbar and menu. Archicad later calls Shutdown and Menu
 * through delegates registered with the host API, and both resolve services from this container.
 * Failures during logging setup go to a separate boot-error file, later ones go to the normal log,
 * and both are rethrown.
 */
using Microsoft.Extensions.DependencyInjection;
using Eltador.Archicad.ArchicadApi;
using System;
using System.Runtime.InteropServices;
using Eltador.Archicad.Plugin.DependencyInjection;
using Eltador.Archicad.Plugin.UserInterface;
using Eltador.Bootstrapping;
using Eltador.Cad;
using Eltador.Cad.Remote;
using Eltador.Logging;
using Eltador.Settings;
using Eltador.Threading;
using Eltador.Interop;
using Eltador.Localization;
using Microsoft.Extensions.DependencyInjection.Extensions;

namespace Eltador.Archicad.Plugin
{
  public class EltadorArchicadPlugin
  {
    #region members

    private readonly ServiceProvider _container;
    private ILoggerFactory _loggerFactory;
    private ILogger _logger;
    private ILogger _apiLogger;

    #endregion members

    #region methods

    /// <summary>
    /// Native entry point. It returns 0 on success and 1 on any exception, since exceptions must
    /// not escape into the unmanaged caller.
    /// </summary>
    [UnmanagedCallersOnly]
    public static unsafe int InitializePlugin(Eltador.Interop.PluginEntryArgs* args)
    {
      try
      {
        var arguments = (*args).ToManaged();
        Console.WriteLine(Constants.Archicad.BrandName + " .net plugin running");
        Console.WriteLine("corelib location: " + typeof(string).Assembly.Location);
        // The instance is not stored here; its constructor keeps it alive with a GCHandle.
        new EltadorArchicadPlugin(arguments.ModulePath);
        return 0;
      }
      catch
      {
        return 1;
      }
    }

    public EltadorArchicadPlugin(string pluginEntryFile)
    {
      ServiceCollection services = new ServiceCollection();

      try
      {
        ConfigureLogging(services);
        EltadorPluginBase.LogSystemInformation(_logger);
        EltadorPluginBase.BindToGlobalEvents(_logger, null);
      }
      catch (Exception ex)
      {
        try
        {
          using (BootErrorsLogger fileLogger = new BootErrorsLogger(Constants.Archicad.BootErrorLogSuffix))
            fileLogger.LogException(ex, $"Error starting {Constants.Archicad.BrandName} plugin", LogLevel.Fatal);
        }
        catch (Exception loggerException)
        {
          Console.WriteLine(ex);
          Console.WriteLine(loggerException);
        }

        // Rethrown so InitializePlugin returns failure; without a logger nothing further is
        // attempted.
        throw;
      }

      try
      {
        _logger.LogInformation($"{Constants.Archicad.BrandName} plugin starting...");

        // Must run before type registration and the container build, because it adds the IHostApi
        // singleton to the collection.
        InitializeHostApi(_loggerFactory, pluginEntryFile, services);

        Bootstrapper bootstrapper = new Bootstrapper();
        bootstrapper.RegisterTypes(services);

        _container = services.BuildServiceProvider();

        _logger.LogInformation($"{Constants.Archicad.BrandName} plugin started.");

        EltadorPluginBase.LogVersionInformation(_container.Resolve<ICadEnvironment>(), _logger);

        StartCadConsumer();

        LanguageManager.SetLanguage(_container.Resolve<ILanguageSettingProvider>().GetPluginLanguage());
        InitializeUi();

        // The handle is never freed, so this instance stays reachable for the life of the process
        // and the native callbacks that use _container keep working.
        GCHandle.Alloc(this);
      }
      catch (Exception ex)
      {
        _logger.LogException(ex, $"Error starting {Constants.Archicad.BrandName} plugin", LogLevel.Fatal);
        throw;
      }
    }

    private void ConfigureLogging(IServiceCollection services)
    {
      _loggerFactory = Log4NetLoggerFactory.CreateDefault(Constants.Archicad.LogsDirectoryNameAndFilePrefix);
      services.AddSingleton(_loggerFactory);
      _logger = _loggerFactory.CreateLogger<EltadorArchicadPlugin>();
      ProcessPluginRegistration.RegisterPlugin("EltadorArchicadPlugin", _logger);
      services.AddSingleton(_logger);
    }

    private void StartCadConsumer()
    {
      ICad cad = _container.Resolve<ICad>();
      // Waits synchronously for startup, which yields a further task. If that task later faults or
      // is cancelled, the toolbar is disabled.
      _container.Resolve<RemoteCadConsumer>().StartupAsync(cad).GetAwaiter().GetResult().ContinueWith(task =>
      {
        _container.Resolve<ArchicadUiDefinition>().DisableToolbarAfterCrash();
      }, System.Threading.Tasks.TaskContinuationOptions.NotOnRanToCompletion);
    }

    private void InitializeHostApi(ILoggerFactory loggerFactory, string hostApiDll, IServiceCollection services)
    {
      HostApi.Initialize(hostApiDll);

      IHostApi hostApi = new HostApi();
      services.AddSingleton(hostApi);

      // Each delegate passed to native code gets a GCHandle, so the collector cannot reclaim it
      // while Archicad may still call it.
      HostApi.ShutdownMethod shutdown = Shutdown;
      GCHandle.Alloc(shutdown);

      HostApi.MenuMethod menu = Menu;
      GCHandle.Alloc(menu);

      var environment = hostApi.InitializeHostEnvironment(shutdown, menu);
      _logger.LogDebug($"Environment: 0x{environment:X16}");

      _apiLogger = loggerFactory.CreateLogger<IHostApi>();
      HostApiLog.LogMethod logger = OnUnmanagedLogEntry;
      GCHandle.Alloc(logger);
      hostApi.RegisterLogger(logger);
    }

    private void OnUnmanagedLogEntry(LogLevel level, string message)
    {
      _apiLogger.Log(level, message);
    }

    // function itself is registered in HostApi.InitializeHostEnvironment
    private void Shutdown()
    {
      _logger.LogDebug("Shutdown ...");

      var hostApi = _container.Resolve<IHostApi>();
      hostApi.ACWAPI_RegisterSightObserver_Safe(null);
      hostApi.ACWAPI_UnpinSight();

      var consumer = _container.Resolve<ICadConsumer>();
      // A failed consumer shutdown is logged but not rethrown, so the event queue is still
      // completed and the container still disposed.
      try
      {
        consumer.ShutdownAsync(ConsumerShutdownReason.ApplicationExited).GetAwaiter().GetResult();
      }
      catch (Exception ex)
      {
        _logger.LogException(ex, "Shutdown of remote CAD consumer failed", LogLevel.Error);
      }

      _container.Resolve<ISynchronizedEventQueue>().CompleteAdding();
      _container.Dispose();
    }

    private void InitializeUi()
    {
      _container.Resolve<ArchicadUiDefinition>().CreateToolbarAndMenu();
    }

    // function itself is registered in HostApi.InitializeHostEnvironment
    private void Menu(short menuId, int menuItemIndex)
    {
      // Exceptions are caught and logged because this runs as a native callback from Archicad's
      // menu.
      try
      {
        _container.Resolve<ArchicadUiDefinition>().Execute(menuId, menuItemIndex);
      }
      catch (Exception ex)
      {
        _logger.LogException(ex);
      }
    }
    #endregion methods
  }
}

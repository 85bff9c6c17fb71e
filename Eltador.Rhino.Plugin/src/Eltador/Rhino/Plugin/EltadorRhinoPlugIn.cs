/*
 * Builds the plug-in's object graph once, in the constructor. One logger and one dispatcher serve
 * all parts. One set of parsers is shared by export sessions, views and transactions, and one
 * RhinoDocuments instance is seen by rendering sync, materials and the ICad. OnLoad starts the
 * remote consumer in the background, and CreateCommands hands each command the same sub-API
 * instance the renderer side uses. OnShutdown stops the consumer before disposing the dispatcher.
 */
namespace Eltador.Rhino.Plugin
{
  using System;
  using System.IO;
  using System.Threading.Tasks;

  using Eltador.Cad;
  using Eltador.Cad.Remote;
  using Eltador.Execution;
  using Eltador.FileSystem;
  using Eltador.Logging;
  using Eltador.Rhino.Plugin.Assets;
  using Eltador.Rhino.Plugin.Commands;
  using Eltador.Rhino.Plugin.Documents;
  using Eltador.Rhino.Plugin.Materials;
  using Eltador.Rhino.Plugin.Rendering;
  using Eltador.Rhino.Plugin.Settings;
  using Eltador.Rhino.Plugin.Views;

  using global::Rhino;
  using global::Rhino.PlugIns;

  /// <summary>
  /// The plug-in Rhino loads: creates the host's sub-APIs, hands them as one ICad to the remote CAD
  /// consumer (which starts the renderer process and serves it on loopback) and registers the commands.
  /// </summary>
  public class EltadorRhinoPlugIn : PlugIn
  {
    private readonly ILoggerFactory _loggerFactory;
    private readonly ILogger _logger;
    private readonly RhinoCadDispatcher _dispatcher;
    private readonly IFileSystemProvider _fileSystemProvider;
    private readonly CurrentRenderingStateProvider _renderingStateProvider = new();
    private readonly RhinoRenderingSync _renderingSync;
    private readonly RhinoMaterials _materials;
    private readonly RhinoAssets _assets;
    private readonly RhinoLicense _license = new();
    private readonly RhinoSettings _settings = new();
    private readonly RhinoUploadManagement _uploadManagement = new();
    private readonly RhinoFeedbackDialog _feedbackDialog = new();
    private readonly RemoteCadConsumer _consumer;

    public EltadorRhinoPlugIn()
    {
      // This log4net layout writes each message followed by a newline, with no other fields.
      _loggerFactory = new Log4NetLoggerFactory("Eltador.Rhino", new ConsoleLoggingOptions("%message%newline"), null);
      _logger = _loggerFactory.CreateLogger<EltadorRhinoPlugIn>();
      // Created right after the logger, which it and most later objects take.
      _dispatcher = new RhinoCadDispatcher(_logger);
      _fileSystemProvider = new NativeFileSystemProvider(_logger);

      var version = new RhinoVersion();
      var lightParser = new RhinoLightParser(_logger);
      // The geometry parser needs the light parser, so the light parser is made first.
      var geometryParser = new RhinoGeometryParser(lightParser);
      var materialParser = new RhinoMaterialParser();
      var cameraParser = new RhinoCameraParser();
      var sunParser = new RhinoSunParser();
      var clippingPlaneParser = new RhinoClippingPlaneParser();
      // The alpha check of textures is the core's (025) AlphaMaskExtractor; the material parser does not ask for it.
      var fileFinderSessionFactory = new RhinoFileFinderSessionFactory(_fileSystemProvider, null, _logger);
      // The transaction executor uses the same parser instances as the export sessions and views
      // below.
      var transactionExecutor = new RhinoTransactionExecutor(geometryParser, materialParser, lightParser, version, fileFinderSessionFactory);
      // A single instance is shared by rendering sync, materials and Cad.Documents, so all three
      // see the same wrappers.
      var documents = new RhinoDocuments();

      _renderingSync = new RhinoRenderingSync(
        _dispatcher,
        documents,
        _renderingStateProvider,
        document => new TableEventExportSession(
          document, geometryParser, materialParser, fileFinderSessionFactory, cameraParser, sunParser,
          clippingPlaneParser, lightParser, version, _dispatcher, transactionExecutor, _logger),
        _logger);
      _materials = new RhinoMaterials(_dispatcher, materialParser, documents);
      // Both placement strategies run through the same dispatcher.
      _assets = new RhinoAssets(new SurfacePlacementStrategy(_dispatcher), new BaseplanePlacementStrategy(_dispatcher), _logger);

      var viewFactory = new RhinoViewFactory(_dispatcher, geometryParser, materialParser, fileFinderSessionFactory, cameraParser, sunParser);
      // The sub-APIs that commands also use are the fields above, so a command and the renderer
      // side act on the same object.
      Cad = new RhinoCad
      {
        Configuration = new RhinoConfiguration(),
        License = _license,
        Environment = new RhinoEnvironment(_dispatcher, version),
        Assets = _assets,
        Sound = new RhinoSound(),
        UploadManagement = _uploadManagement,
        Settings = _settings,
        FeedbackDialog = _feedbackDialog,
        AboutDialog = new RhinoAboutDialog(),
        RenderingSync = _renderingSync,
        Documents = documents,
        EmbeddedData = new RhinoEmbeddedData(),
        Views = new RhinoViews(viewFactory, _dispatcher),
        StoredRenderings = new RhinoStoredRenderings(),
        Materials = _materials,
        SiteLocations = new RhinoSiteLocations(_dispatcher),
        CustomObjects = new RhinoCustomObjects(),
      };

      // The consumer reaches the shared dispatcher through RhinoConnectionRestartDispatcher.
      _consumer = new RemoteCadConsumer(
        _logger,
        new ProcessProvider(),
        new EltadorProcessStartInfoProvider(_logger, _fileSystemProvider),
        new RemoteCadServer(_loggerFactory),
        new RhinoConnectionRestartDispatcher(_dispatcher));
    }

    /// <summary>
    /// The host API handed to the renderer side.
    /// </summary>
    public ICad Cad { get; }

    /// <summary>
    /// The connection to the renderer process: completes when the renderer side has started, with the task that
    /// completes when the connection ends; faults when it could not start.
    /// </summary>
    public Task<Task> Connection { get; private set; }

    /// <summary>
    /// AtStartup makes Rhino load the plug-in, and so start the connection, when Rhino starts.
    /// </summary>
    public override PlugInLoadTime LoadTime => PlugInLoadTime.AtStartup;

    protected override LoadReturnCode OnLoad(ref string errorMessage)
    {
      // Not awaited: OnLoad returns at once, and a failed start shows only as a faulted
      // Connection.
      Connection = StartConnectionAsync();
      return LoadReturnCode.Success;
    }

    protected override void CreateCommands()
    {
      // The rendering state provider is shared by the first three commands and by _renderingSync.
      RegisterCommand(new EltadorStartCommand(_renderingSync, _renderingStateProvider));
      RegisterCommand(new EltadorEnableOrDisableLiveUpdatesCommand(_renderingStateProvider));
      RegisterCommand(new EltadorEnableOrDisableCameraSyncCommand(_renderingStateProvider));
      RegisterCommand(new EltadorOpenMaterialEditorCommand(_materials));
      RegisterCommand(new EltadorOpenMaterialLibraryCommand(_materials));
      RegisterCommand(new EltadorOpenAssetLibraryBrowserCommand(_assets));
      RegisterCommand(new EltadorOpenUploadsManagerCommand(_uploadManagement));
      RegisterCommand(new EltadorOpenGeneralSettingsCommand(_settings));
      RegisterCommand(new EltadorFeedbackCommand(_feedbackDialog));
      RegisterCommand(new EltadorUserAreaCommand(_license));
      RegisterCommand(new EltadorDeletePreviewPicturesCommand(_fileSystemProvider));
    }

    protected override void OnShutdown()
    {
      // Blocks until the consumer has shut down. GetResult rethrows a failure as the exception
      // itself, not as an AggregateException.
      _consumer.ShutdownAsync(ConsumerShutdownReason.CadClosed).GetAwaiter().GetResult();
      // Disposed only after the consumer is down, since the consumer holds the dispatcher through
      // RhinoConnectionRestartDispatcher.
      _dispatcher.Dispose();
    }

    /// <summary>
    /// A renderer that cannot be started is logged; Rhino and the commands keep running.
    /// </summary>
    private async Task<Task> StartConnectionAsync()
    {
      try
      {
        // The awaited result is the inner task, which completes when the connection ends.
        return await _consumer.StartupAsync(Cad);
      }
      catch (Exception e)
      {
        _logger.LogException(e, "The renderer connection could not be started.");
        // throw; keeps the original stack trace and faults Connection with the same exception.
        throw;
      }
    }
  }
}

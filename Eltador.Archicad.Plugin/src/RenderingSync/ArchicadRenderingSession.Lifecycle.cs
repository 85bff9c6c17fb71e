using Eltador.Archicad.ArchicadApi;
using Eltador.Archicad.Plugin.Documents;
using Eltador.Archicad.Plugin.Materials;
using Eltador.Archicad.Plugin.Materials.Textures;
using Eltador.Threading;

namespace Eltador.Archicad.Plugin.RenderingSync;

/// <summary>
/// Start of a session and the model-changed path: the first full export, the host observers, and
/// the updates that model changes queue.
/// </summary>
public partial class ArchicadRenderingSession
{
    /// <summary>
    /// Runs on the dispatcher thread: marks the session running, exports the document in full and
    /// only then registers the model and sight observers, so edits are reported against an
    /// exported world.
    /// </summary>
    public void Initialize(ArchicadDocument document)
    {
        _renderingStateProvider.CurrentState = _renderingStateProvider.CurrentState with
        {
            IsRunning = true,
            AreLiveUpdatesRequested = true,
            AreLiveUpdatesPossible = true,
            AreLiveUpdatesEnforced = false,
            LiveViewport = _liveViewport.LiveViewport,
            Session = this
        };
        _liveViewport.SetAreLiveUpdatesRequested(_renderingStateProvider.CurrentState.AreLiveUpdatesRequested);
        _renderingStateProvider.CurrentStateChanged += OnCurrentRenderingStateChanged;
        _projectObserver.ProjectEventTriggered += OnProjectEvent;
        _viewObserver.ViewEvent += OnViewEvent;
        _elementObserver.ElementChanged += OnElementChanged;

        using var exportProgress = _liveViewport.StartExport();
        try
        {
            var progressReporter = new ProgressReporter(exportProgress);
            ViewMaterialCache viewMaterialCache = new(TextureParsingSettings.ForRenderer, _materialCollector,
                progressReporter, CancellationToken);
            ExecuteFullExport(document, viewMaterialCache, progressReporter, CancellationToken);
        }
        finally
        {
            _liveViewport.FinishExport();
        }

        _hostApi.ACWAPI_RegisterModelObserver(_onModelChangedMethod);
        _hostApi.ACWAPI_AttachModelObserver();
        _hostApi.ACWAPI_RegisterSightObserver_Safe(OnCameraChanged);
    }

    /// <summary>
    /// Ignores the host's own notifications for the rest of the current API call (navigating to a
    /// view to read or export it); the observers are enabled again once the API is idle.
    /// </summary>
    public void DisableObserversUntilEndOfApiScope()
    {
        _observersAreDisabled = true;
        _dispatcher.InvokeOnCadApiIdle(EnableObservers, DispatchSource.Internal);
    }

    private void EnableObservers()
    {
        _observersAreDisabled = false;
    }

    /// <summary>
    /// Queues the reason for the next viewport export; with live updates enabled the export is
    /// started at once, otherwise the update stays pending.
    /// </summary>
    private void OnModelChanged(ModelChangedReason reason)
    {
        if (_observersAreDisabled)
        {
            return;
        }

        _updateReasons.Add(reason);
        _isUpdatePending = true;
        if (_renderingStateProvider.CurrentState.AreLiveUpdatesEnabled)
        {
            _ = ExportViewportAsync();
        }
    }
}

/*
 * Drives one live rendering session between a CAD document and a live viewport.
 * ExecuteFullExportOnDocumentAsync creates a render queue and exports the whole document. It then
 * initializes the viewport on the CAD dispatcher and subscribes to the queue's world, sun, camera
 * and closed events, whose diff updates are forwarded to the viewport. Changes to the shared
 * rendering state arrive through OnRenderStateChanged, which mirrors flags onto the viewport and,
 * when a pause ends, replays the world and sun that changed meanwhile from the snapshot in
 * _exportedDataBeforePause. View exports and material and asset operations need an active queue
 * and throw InvalidOperationException without one, while CloseAsync detaches everything and resets
 * the shared state.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using Eltador.Cad;
using Eltador.Cad.ExportedWorld;
using Eltador.Cad.FlatWorld;
using Eltador.Cad.Materials;
using Eltador.Cad.RenderingSync;
using Eltador.Cad.Views;
using Eltador.Core;
using Eltador.Sollavex.Plugin.Api;
using Eltador.Sollavex.Plugin.Dispatching;
using Eltador.Sollavex.Plugin.RenderQueue;
using Eltador.Sollavex.Plugin.RenderQueue.Models;

using VCS = Eltador.Cad.RenderingSync.ViewportContext;
using RQData = Eltador.Sollavex.Plugin.RenderQueue.Models.ExportedData;
using VwRQ = Eltador.Sollavex.Plugin.RenderQueue.IRenderQueue;
using LiveViewport = Eltador.Proxy.Plugin.LiveViewport;

namespace Eltador.Sollavex.Plugin
{
    // Runtime class - instanced by spawners from SollavexRenderingSync
    public class SollavexRenderingSession : ISollavexRenderingSession
    {
        private readonly ICurrentRenderingStateProvider _currentRenderingStateProvider;
        private readonly IRenderQueueFactory _rqFactory;
        private readonly ICadDispatcher _cadDispatcher;
        private readonly LiveViewport _liveViewport;
        private readonly CancellationToken _cancellationToken;
        private readonly IHostApi _hostApi;
        private readonly ILogger _logger;
        // The context of the world last handed to the viewport; asset operations map the renderer's instance ids back through it.
        private FlatWorldContext _flatWorldContext;

        /// <summary>
        /// Null before the first full export, after CloseAsync, and after a closed event from this
        /// queue. It is assigned only once the viewport has been initialized, so a failed export
        /// leaves it null.
        /// </summary>
        private IRenderQueue? _activeRenderQueue;
        /// <summary>
        /// Starting with all nulls means a resume with no recorded pause, for example when the
        /// session started while already paused, compares null with the current world and sun;
        /// these never match by reference, so both are pushed in full.
        /// </summary>
        private RQData _exportedDataBeforePause = new RQData(null, null, null); // Used as last data when diffupdate is deactivated

        public SollavexRenderingSession(
            ICurrentRenderingStateProvider currentRenderingStateProvider,
            IRenderQueueFactory rqFactory,
            ICadDispatcher cadDispatcher,
            ILiveViewport liveViewport,
            CancellationToken cancellationToken,
            IHostApi hostApi,
            ILogger logger)
        {
            _currentRenderingStateProvider = currentRenderingStateProvider;
            _rqFactory = rqFactory;
            _cadDispatcher = cadDispatcher;
            // In process the proxy plug-in hands in its own LiveViewport, whose synchronous calls are used here.
            _liveViewport = (LiveViewport)liveViewport;
            _cancellationToken = cancellationToken;
            _hostApi = hostApi;
            _logger = logger;

            // Subscribed for the whole lifetime of the session; only CloseAsync removes the
            // handler.
            _currentRenderingStateProvider.CurrentStateChanged += OnRenderStateChanged;
        }

        public async Task CloseAsync()
        {
            // The teardown runs as one delegate on the CAD dispatcher, like the other state writes
            // in this class.
            await _cadDispatcher.InvokeOnAnyDocumentAsync(() =>
            {
                // Unhooking first keeps this session from reacting to the state reset below.
                _currentRenderingStateProvider.CurrentStateChanged -= OnRenderStateChanged;
                if (_activeRenderQueue != null)
                {
                    // Events are detached before TryClose so nothing more from the old queue
                    // reaches this session; a failed close is only logged, and the field is
                    // cleared either way.
                    UnregisterEvents(_activeRenderQueue);

                    if (!_activeRenderQueue.TryClose())
                    {
                        _logger.LogInformation($"RenderQueue {_activeRenderQueue.Id} could not be closed on shutdown, retrying later...");
                    }

                    _activeRenderQueue = null;
                }

                // Clears the running, capture and session fields and allows live updates again;
                // AreLiveUpdatesRequested, AreLiveUpdatesEnforced and camera sync keep their
                // values.
                _currentRenderingStateProvider.CurrentState = _currentRenderingStateProvider.CurrentState with
                {
                    IsRunning = false,
                    IsCapturing = false,
                    AreLiveUpdatesPossible = true,
                    AreLiveUpdatesPausedBySollavexButRecoverable = false,
                    RenderedDocument = null,
                    Session = null,
                    ActiveRenderQueue = null,
                };
            });
        }

        public async Task ExecuteFullExportOnDocumentAsync(ISollavexDocument document)
        {
            // Once the queue exists, FinishExport in the finally block ends this export progress
            // whether the export succeeds or throws.
            var exportProgress = _liveViewport.StartExport();

            // Any previous queue is detached and closed before the new one is created, so only the
            // newest queue is wired to the viewport.
            if (_activeRenderQueue != null)
            {
                UnregisterEvents(_activeRenderQueue);

                if (!_activeRenderQueue.TryClose())
                {
                    _logger.LogInformation($"RenderQueue {_activeRenderQueue.Id} could not be closed on export, retrying later...");
                }

                _activeRenderQueue = null;
            }

            // Without this reset, a snapshot from an earlier queue would be compared against the
            // new queue's data on the next resume.
            _exportedDataBeforePause = new RQData(null, null, null);

            var renderQueue = _rqFactory.CreateRenderQueue(document);
            try
            {
                // The full export is awaited outside the dispatcher call; only the viewport setup
                // below goes through it.
                var (camera, sunPosition, exportedWorld) = await renderQueue.InitializeAndFullExportDocumentAsync(exportProgress);

                // InvokeAsync yields the async lambda's own task, so the outer await returns that
                // task and the second await waits until the viewport is initialized and the state
                // is published.
                await await _cadDispatcher.InvokeAsync(document, async () =>
                {
                    // Cancellation is checked after the long export and before the viewport is
                    // touched; throwing here reaches the catch, which closes the new queue.
                    _cancellationToken.ThrowIfCancellationRequested();

                    var initialViewportContext = VCS.CreateFromDocument(document);
                    var initialContent = new ViewContent
                    {
                        World = new FlatWorldHandle(exportedWorld, _flatWorldContext = new FlatWorldContext()),
                        Camera = camera,
                        SunPosition = sunPosition,
                    };

                    await _liveViewport.InitializeContextAsync(initialViewportContext, initialContent);

                    // Events are attached only after the viewport holds the initial content, and
                    // the queue becomes active in the same step, so diff updates go only to an
                    // initialized viewport.
                    RegisterEvents(renderQueue);
                    _activeRenderQueue = renderQueue;

                    _currentRenderingStateProvider.CurrentState = _currentRenderingStateProvider.CurrentState with
                    {
                        IsRunning = true,
                        AreLiveUpdatesRequested = true,
                        AreLiveUpdatesPossible = true,
                        AreLiveUpdatesPausedBySollavexButRecoverable = false,
                        RenderedDocument = document,
                        Session = this,
                        ActiveRenderQueue = renderQueue,
                    };

                    // These viewport flags are set directly because InvokeLiveViewportStateChanges
                    // only forwards values that change, and the state may already have held these
                    // values before the session started.
                    _liveViewport.SetAreLiveUpdatesRequested(true);
                    _liveViewport.SetAreLiveUpdatesBlockedByCad(false);
                    _liveViewport.SetCameraSyncState(_currentRenderingStateProvider.CurrentState.IsCameraSyncEnabled);
                });
            }
            catch (Exception)
            {
                // The result of TryClose is ignored here, and the original exception is rethrown
                // to the caller.
                renderQueue.TryClose();
                throw;
            }
            finally
            {
                _liveViewport.FinishExport();
            }
        }

        public async Task<ExportedWorld> ExportViewAndRestoreViewStateAsync(ISollavexView view)
        {
            // Only the world is returned; the queue's camera and sun are discarded, and the
            // viewport is not updated.
            VerifyActiveRenderQueue();

            var (_, _, exportedWorld) = await _activeRenderQueue!.ExportViewAndRestoreViewStateAsync(view);
            return exportedWorld;
        }

        private void UnregisterEvents(VwRQ renderQueue)
        {
            // Must detach the same four handlers that RegisterEvents attaches.
            renderQueue.RenderQueueClosed -= OnRenderQueueClosed;
            renderQueue.ExportedWorldDiffUpdate -= OnExportedWorldDiffUpdate;
            renderQueue.SunPositionDiffUpdate -= OnSunPositionDiffUpdate;
            renderQueue.CameraDiffUpdate -= OnCameraDiffUpdate;
        }

        private void RegisterEvents(VwRQ renderQueue)
        {
            renderQueue.ExportedWorldDiffUpdate += OnExportedWorldDiffUpdate;
            renderQueue.SunPositionDiffUpdate += OnSunPositionDiffUpdate;
            renderQueue.CameraDiffUpdate += OnCameraDiffUpdate;
            renderQueue.RenderQueueClosed += OnRenderQueueClosed;
        }

        private void OnRenderQueueClosed(object? sender, EventArgs e)
        {
            // The sender is cast to the queue interface, so this handler expects to be raised only
            // by a render queue.
            var renderQueue = (VwRQ)sender!;
            UnregisterEvents(renderQueue);

            // The reference check keeps a closed event from any queue other than the active one
            // from clearing the active queue and the shared state.
            if (ReferenceEquals(renderQueue, _activeRenderQueue))
            {
                _activeRenderQueue = null;
                _currentRenderingStateProvider.CurrentState = _currentRenderingStateProvider.CurrentState with
                {
                    ActiveRenderQueue = null,
                };
            }
        }

        private void OnExportedWorldDiffUpdate(object? sender, ExportedWorldDiffUpdateEventArgs args)
        {
            InvokeSetWorld(args.OldExportedWorld, args.NewExportedWorld);
        }

        private void OnSunPositionDiffUpdate(object? sender, SunPositionDiffUpdateEventArgs args)
        {
            InvokeSetSunPosition(args.OldSunPosition, args.NewSunPosition);
        }

        private void OnCameraDiffUpdate(object? sender, CameraDiffUpdateEventArgs args)
        {
            // Camera diffs never force an update; the force flag is used only when camera sync is
            // switched on.
            InvokeSetCamera(args.OldCamera, args.NewCamera, forceUpdateOnCameraSync: false);
        }
        
        /// <summary>
        /// Diff updates that arrive while the host reports any pause reason are dropped rather than
        /// queued, and InvokeRenderQueueDiffUpdateChanges later replays the difference from the
        /// snapshot. Changes are detected by reference, so a new instance with equal content is
        /// still pushed, while the same instance is skipped.
        /// </summary>
        private void InvokeSetWorld(ExportedWorld? oldWorld, ExportedWorld newWorld)
        {
            if (_hostApi.ShouldPauseLiveSync() != Api.Marshaling.LiveSyncPauseReason.None)
            {
                return;
            }

            if (!ReferenceEquals(oldWorld, newWorld))
            {
                _liveViewport.SetWorld(newWorld);
            }
        }

        /// <summary>
        /// Uses the same pause gate and reference comparison as InvokeSetWorld, applied to the sun
        /// position.
        /// </summary>
        private void InvokeSetSunPosition(SunPosition? oldSunPosition, SunPosition newSunPosition)
        {
            if (_hostApi.ShouldPauseLiveSync() != Api.Marshaling.LiveSyncPauseReason.None)
            {
                return;
            }

            if (!ReferenceEquals(oldSunPosition, newSunPosition))
            {
                _liveViewport.SetSunPosition(newSunPosition);
            }
        }

        /// <summary>
        /// Invoke the set camera if the viewport align with the camera is enabled
        /// </summary>
        private void InvokeSetCamera(Cad.Views.Camera? oldCamera, Cad.Views.Camera newCamera, bool forceUpdateOnCameraSync)
        {
            // Camera updates are gated only by camera sync, not by the host pause reason that
            // gates world and sun.
            if (!_currentRenderingStateProvider.CurrentState.IsCameraSyncEnabled)
            {
                return;
            }

            // The force flag covers the case where old and new are the same instance, as when
            // camera sync is switched on and the current camera must still be sent.
            if (!ReferenceEquals(oldCamera, newCamera) || forceUpdateOnCameraSync)
            {
                _liveViewport.SetCamera(newCamera);
            }
        }

        private void OnRenderStateChanged(object? sender, RenderingStateChangedEventArgs args)
        {
            // Viewport flags are updated before the replay, so on a resume the viewport is
            // unblocked first and then receives the changed world and sun.
            InvokeLiveViewportStateChanges(args.OldState, args.NewState);
            InvokeRenderQueueDiffUpdateChanges(args.OldState, args.NewState);
        }

        private void InvokeLiveViewportStateChanges(RenderingState oldState, RenderingState newState)
        {
            // Each flag is forwarded only when it differs between the old and new state.
            if (oldState.IsCameraSyncEnabled != newState.IsCameraSyncEnabled)
            {
                _liveViewport.SetCameraSyncState(newState.IsCameraSyncEnabled);
            }

            if (oldState.AreLiveUpdatesRequested != newState.AreLiveUpdatesRequested)
            {
                _liveViewport.SetAreLiveUpdatesRequested(newState.AreLiveUpdatesRequested);
            }

            if (oldState.AreLiveUpdatesPausedBySollavex != newState.AreLiveUpdatesPausedBySollavex || oldState.AreLiveUpdatesPausedBySollavexButRecoverable != newState.AreLiveUpdatesPausedBySollavexButRecoverable)
            {
                // The viewport has a single blocked flag, so it is blocked while either pause flag
                // is set. For example, PausedBySollavex going from false to true while the
                // recoverable flag stays false sends true.
                var areLiveUpdatesPaused = newState.AreLiveUpdatesPausedBySollavex || newState.AreLiveUpdatesPausedBySollavexButRecoverable;
                _liveViewport.SetAreLiveUpdatesBlockedByCad(areLiveUpdatesPaused);
            }
        }

        private void InvokeRenderQueueDiffUpdateChanges(RenderingState oldState, RenderingState newState)
        {
            // With no active queue, or while the document is processing or refuses a refresh,
            // nothing is recorded or replayed for this state change.
            if (_activeRenderQueue == null)
            {
                return;
            }

            var (isModelProcessing, isRefreshAllowed) = _activeRenderQueue.Document.GetRefreshedState();
            if (isModelProcessing || !isRefreshAllowed)
            {
                return;
            }

            // A change counts as resuming when either pause flag clears and as pausing when either
            // flag sets. If one flag clears while the other sets, both are true: the snapshot
            // below takes the current data, the replay compares it with itself, and nothing is
            // sent.
            var nowRunning = (oldState.AreLiveUpdatesPausedBySollavex && !newState.AreLiveUpdatesPausedBySollavex) || (oldState.AreLiveUpdatesPausedBySollavexButRecoverable && !newState.AreLiveUpdatesPausedBySollavexButRecoverable);
            var nowNotRunning = (!oldState.AreLiveUpdatesPausedBySollavex && newState.AreLiveUpdatesPausedBySollavex) || (!oldState.AreLiveUpdatesPausedBySollavexButRecoverable && newState.AreLiveUpdatesPausedBySollavexButRecoverable);
            var enableCamera = !oldState.IsCameraSyncEnabled && newState.IsCameraSyncEnabled;

            // Read once, so the camera, the snapshot and the replay all use the same data.
            var exportedData = _activeRenderQueue.ExportedData;

            if (enableCamera)
            {
                // Old and new are the same camera here, so the force flag is what makes the
                // viewport receive it.
                InvokeSetCamera(exportedData.Camera, exportedData.Camera, forceUpdateOnCameraSync: true);
            }

            // if the state changes from running to not running, save the last exportedData in order to not diffupdate the renderthread while it is paused
            if (nowNotRunning)
            {
                // The replay compares this snapshot's world and sun by reference against the
                // queue's data at resume.
                _exportedDataBeforePause = exportedData;
            }

            if (nowRunning)
            {
                // if the renderer does not update with diffupdate, but gets paused, then when the renderer starts again, it should update the things, that have changed
                InvokeSetWorld(_exportedDataBeforePause.ExportedWorld, exportedData.ExportedWorld);
                InvokeSetSunPosition(_exportedDataBeforePause.SunPosition, exportedData.SunPosition);
            }
        }

        /// <summary>
        /// Stopping live sync is the same as closing the session.
        /// </summary>
        public Task StopLiveSyncAsync() => CloseAsync();

        /// <summary>
        /// The render queue sends its changes as they come (and resends them on resume), so no update waits for this call.
        /// </summary>
        public Task ExportViewportAsync() => Task.CompletedTask;

        /// <summary>
        /// The cast throws InvalidCastException for documents that are not Sollavex documents.
        /// </summary>
        public Task ExportDocumentAsync(Cad.Documents.ICadDocument document) => ExecuteFullExportOnDocumentAsync((ISollavexDocument)document);

        public async Task ExportViewAsync(ICadView view)
        {
            // Throws InvalidCastException for views from another host; only Sollavex views are
            // expected here.
            var vwView = (ISollavexView)view;

            // FinishExport in the finally block runs even when there is no active queue, because
            // the check sits inside the try.
            var exportProgress = _liveViewport.StartExport();
            try
            {
                VerifyActiveRenderQueue();

                // Reports 0 with the view name as the start of the view export.
                await exportProgress.ReportProgressAsync(new ProgressInfo(0, string.Format(Localization.Commands.Start_Progress_View_Name, vwView.Name)));

                // The queue selects the view and exports it; the viewport is then reinitialized
                // with this content on the queue's document.
                var (camera, sunPosition, exportedWorld) = await _activeRenderQueue!.SelectAndExportViewAsync(vwView);

                // Unlike a full export, events and the shared state stay as they are; only the
                // viewport content and _flatWorldContext are replaced.
                await await _cadDispatcher.InvokeAsync(_activeRenderQueue.Document, async () =>
                {
                    var viewportContext = VCS.CreateFromDocument(_activeRenderQueue.Document);
                    var initialContent = new ViewContent
                    {
                        World = new FlatWorldHandle(exportedWorld, _flatWorldContext = new FlatWorldContext()),
                        Camera = camera,
                        SunPosition = sunPosition,
                    };
                    await _liveViewport.InitializeContextAsync(viewportContext, initialContent);
                });
            }
            finally
            {
                _liveViewport.FinishExport();
            }
        }

        public Task SetReportedViewAsync(ICadView view)
        {
            // Reported views are not used, so the call completes at once.
            return Task.CompletedTask;
        }

        public async Task SetCaptureStateAsync(CaptureState captureState)
        {
            await _cadDispatcher.InvokeOnAnyDocumentAsync(() =>
            {
                // Only IsCapturing changes; the rest of the state is kept.
                _currentRenderingStateProvider.CurrentState = _currentRenderingStateProvider.CurrentState with
                {
                    IsCapturing = captureState.IsCapturing,
                };
            });
        }

        public Task SetLiveCameraEnabledAsync(bool isLiveCameraEnabled)
        {
            // Throws NotSupportedException for every argument.
            throw new NotSupportedException();
        }

        public async Task SetLiveUpdatesRestrictionAsync(LiveUpdatesRestriction liveUpdatesRestriction)
        {
            await _cadDispatcher.InvokeOnAnyDocumentAsync(() =>
            {
                // Each restriction maps to the pair (possible, enforced): Disabled gives (false,
                // false), Enforced gives (false, true) and None gives (true, false). Any other
                // value leaves the state unchanged.
                switch (liveUpdatesRestriction)
                {
                    default:
                        break;

                    case LiveUpdatesRestriction.Disabled:
                        _currentRenderingStateProvider.CurrentState = _currentRenderingStateProvider.CurrentState with
                        {
                            AreLiveUpdatesPossible = false,
                            AreLiveUpdatesEnforced = false,
                        };
                        break;

                    case LiveUpdatesRestriction.Enforced:
                        _currentRenderingStateProvider.CurrentState = _currentRenderingStateProvider.CurrentState with
                        {
                            AreLiveUpdatesPossible = false,
                            AreLiveUpdatesEnforced = true,
                        };
                        break;

                    case LiveUpdatesRestriction.None:
                        _currentRenderingStateProvider.CurrentState = _currentRenderingStateProvider.CurrentState with
                        {
                            AreLiveUpdatesPossible = true,
                            AreLiveUpdatesEnforced = false,
                        };
                        break;
                }
            });
        }

        public Task OverwriteMaterialAsync(ICadMaterial material, Cad.Materials.Material data)
        {
            // Runs synchronously and calls the viewport directly, without the dispatcher or the
            // host pause check that diff updates use.
            VerifyActiveRenderQueue();
            var (_, _, exportedWorld) = _activeRenderQueue!.ReplaceMaterial(material, data);
            _liveViewport.SetWorld(exportedWorld);
            return Task.CompletedTask;
        }

        public async Task<Cad.Assets.AssetOperationResult[]> ExecuteAssetOperationsAsync(IProgress<int> progress, params Cad.Assets.ICadAssetOperation[] operations)
        {
            VerifyActiveRenderQueue();

            // The context is set before the queue runs the operations, so their instance ids
            // resolve against the world currently in the viewport.
            Assets.AssetOperationTreePaths.Context = _flatWorldContext;
            var (operationResults, exportedData) = await _activeRenderQueue!.ExecuteAssetOperationsAndExportAsync(progress, operations);

            // Only the world is sent to the viewport, and the camera and sun in the exported data
            // are ignored. _flatWorldContext is kept because no new handle is created.
            await _cadDispatcher.InvokeAsync(_activeRenderQueue.Document, () =>
            {
                var (_, _, exportedWorld) = exportedData;
                _liveViewport.SetWorld(exportedWorld);
            });

            return operationResults;
        }
        /// <summary>
        /// Completes at once with an empty array, so callers see no BIM elements.
        /// </summary>
        public Task<Eltador.Cad.Bim.IBimElement[]> GetAllBimElementsAsync()
        {
            // Sadly not implemented for Sollavex. 
            return Task.FromResult(Array.Empty<Eltador.Cad.Bim.IBimElement>());
        }

        /// <summary>
        /// Called first by each operation that needs a queue; throws InvalidOperationException when
        /// none is active.
        /// </summary>
        private void VerifyActiveRenderQueue()
        {
            if (_activeRenderQueue == null)
            {
                throw new InvalidOperationException("There is no active renderqueue.");
            }
        }
    }
}

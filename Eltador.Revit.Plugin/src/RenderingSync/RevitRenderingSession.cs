/*
 * Revit implementation of the CAD rendering session. Requests that only change state rewrite the
 * shared RenderingState held by CurrentRenderingStateProvider, while work that touches the model
 * runs through ICadDispatcher. View export and material overwrite use InvokeAndFlushAsync with the
 * live viewport's event queue, and asset operations and BIM reads use InvokeAsync. Several calls
 * need a rendered view already in the state. StopLiveSyncAsync cancels the session token and
 * resets the state, so the setters that check IsRunning then do nothing.
 */
using Eltador.Cad.Assets;
using Eltador.Cad.Bim;
using Eltador.Cad.Documents;
using Eltador.Cad.ExportedWorld;
using Eltador.Cad.Materials;
using Eltador.Cad.RenderingSync;
using Eltador.Cad.Views;
using Eltador.Revit.Plugin.Assets;
using Eltador.Revit.Plugin.Bim;
using Eltador.Revit.Plugin.Documents;
using Eltador.Revit.Plugin.Materials;
using Eltador.Revit.Plugin.Materials.MaterialEditor;
using Eltador.Revit.Plugin.Views;
using Eltador.Threading;
using Eltador.WorldExport;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Eltador.Revit.Plugin.RenderingSync
{
    public class RevitRenderingSession : ICadRenderingSession
    {
        private readonly IDocumentObserver _documentObserver;
        private readonly ICadDispatcher _dispatcher;

        private readonly CurrentRenderingStateProvider _currentRenderingStateProvider;

        private readonly IModifiableMaterialsCollection _modifiableMaterialsCollection;
        private readonly ISynchronizedLiveViewport _liveViewport;
        private readonly RevitMaterials _materials;
        private readonly IMaterialSourceSelector _materialSourceSelector;
        private readonly RevitAssetOperationExecutor _assetOperationExecutor;
        private readonly IModifiableWorldTree _world;
        private readonly BimElementReader _bimElementReader;
        /// <summary>
        /// Created with the session; its token is exposed through CancellationToken and cancelled
        /// only in StopLiveSyncAsync.
        /// </summary>
        private readonly CancellationTokenSource _cancellationTokenSource;

        public RevitRenderingSession(IDocumentObserver documentObserver, ICadDispatcher dispatcher,
            CurrentRenderingStateProvider currentRenderingStateProvider,
            IModifiableMaterialsCollection modifiableMaterialsCollection,
            IModifiableWorldTree world,
            ISynchronizedLiveViewport liveViewport,
            RevitMaterials materials,
            IMaterialSourceSelector materialSourceSelector,
            RevitAssetOperationExecutor assetOperationExecutor,
            BimElementReader bimElementReader)
        {
            _documentObserver = documentObserver;
            _dispatcher = dispatcher;
            _currentRenderingStateProvider = currentRenderingStateProvider;
            _modifiableMaterialsCollection = modifiableMaterialsCollection;
            _world = world;
            _liveViewport = liveViewport;
            _materials = materials;
            _materialSourceSelector = materialSourceSelector;
            _assetOperationExecutor = assetOperationExecutor;
            _bimElementReader = bimElementReader;
            _cancellationTokenSource = new CancellationTokenSource();
        }

        public CancellationToken CancellationToken => _cancellationTokenSource.Token;

        public Task StopLiveSyncAsync()
        {
            // Cancel comes before Dispose so that anything watching the token is signalled first.
            _cancellationTokenSource.Cancel();
            _cancellationTokenSource.Dispose();
            // Replaces the whole record instead of copying it with `with`. IsRunning, both views,
            // the capture state and the live-update flags return to their defaults, and only the
            // two camera flags carry over.
            _currentRenderingStateProvider.CurrentState = new RenderingState
            {
                IsCameraSyncEnabled = _currentRenderingStateProvider.CurrentState.IsCameraSyncEnabled,
                IsLiveCameraEnabled = _currentRenderingStateProvider.CurrentState.IsLiveCameraEnabled
            };
            return Task.CompletedTask;
        }

        public Task ExportViewportAsync()
        {
            throw new NotSupportedException();
        }

        public Task ExportDocumentAsync(ICadDocument document)
        {
            throw new NotSupportedException();
        }

        public async Task ExportViewAsync(ICadView view)
        {
            // Runs on the dispatcher and flushes the live viewport's event queue; an ICadView that
            // is not a RevitView throws InvalidCastException in the cast.
            await _dispatcher.InvokeAndFlushAsync(_liveViewport.EventQueue, () =>
            {
                var revitView = (RevitView)view;
                revitView.VerifyAccess();

                _documentObserver.SwitchToView(revitView);
            }, DispatchSource.External);
        }

        public Task SetReportedViewAsync(ICadView view)
        {
            var state = _currentRenderingStateProvider.CurrentState;
            // When no session is running the request is dropped, yet the returned task still
            // completes normally; the next two setters use the same gate.
            if (state.IsRunning)
            {
                // `with` copies the record, so every other field, including RenderedView, is kept.
                _currentRenderingStateProvider.CurrentState = state
                    with
                {
                    ReportedView = view
                };
            }
            return Task.FromResult(0);
        }

        public Task SetCaptureStateAsync(CaptureState captureState)
        {
            var state = _currentRenderingStateProvider.CurrentState;
            if (state.IsRunning)
            {
                _currentRenderingStateProvider.CurrentState = state
                    with
                {
                    CaptureState = captureState,
                };
            }
            return Task.FromResult(0);
        }

        public Task SetLiveCameraEnabledAsync(bool isLiveCameraEnabled)
        {
            var state = _currentRenderingStateProvider.CurrentState;
            if (state.IsRunning)
            {
                _currentRenderingStateProvider.CurrentState = state
                    with
                {
                    IsLiveCameraEnabled = isLiveCameraEnabled
                };
            }
            return Task.FromResult(0);
        }

        public Task SetLiveUpdatesRestrictionAsync(LiveUpdatesRestriction liveUpdatesRestriction)
        {
            // Maps the restriction onto Possible and Enforced and leaves Requested untouched.
            // Disabled gives false/false, so updates are off whatever was requested; Enforced
            // turns them on regardless; None passes the request through. This runs even when no
            // session is running, and an unlisted value leaves the state unchanged.
            switch (liveUpdatesRestriction)
            {
                case LiveUpdatesRestriction.Disabled:
                    _currentRenderingStateProvider.CurrentState
                        = _currentRenderingStateProvider.CurrentState
                        with
                        {
                            AreLiveUpdatesPossible = false,
                            AreLiveUpdatesEnforced = false
                        };
                    break;
                case LiveUpdatesRestriction.Enforced:
                    _currentRenderingStateProvider.CurrentState
                        = _currentRenderingStateProvider.CurrentState
                        with
                        {
                            AreLiveUpdatesPossible = false,
                            AreLiveUpdatesEnforced = true
                        };
                    break;
                case LiveUpdatesRestriction.None:
                    _currentRenderingStateProvider.CurrentState
                        = _currentRenderingStateProvider.CurrentState
                        with
                        {
                            AreLiveUpdatesPossible = true,
                            AreLiveUpdatesEnforced = false
                        };
                    break;
            }

            return Task.FromResult(0);
        }

        public async Task OverwriteMaterialAsync(ICadMaterial material, Material data)
        {
            await _dispatcher.InvokeAndFlushAsync(_liveViewport.EventQueue, () =>
            {
                var revitMaterial = (RevitMaterial)material;
                revitMaterial.VerifyAccess();

                // Throws DocumentNotRenderedException when the material's document is not the
                // document of the current RenderedView.
                VerifyIfDocumentIsRendered((RevitDocument)revitMaterial.Document);

                var allMaterials = _materials.GetAllMaterials(material.Document);

                // Every material sharing this appearance asset gets the new data. For example,
                // three materials with the same AppearanceAssetId produce three AddOrUpdate calls,
                // each keyed by that material's own element id.
                var appearanceAssetId = revitMaterial.Material.AppearanceAssetId;
                foreach (var m in allMaterials
                    .Select(m => m.Material)
                    .Where(m => m.AppearanceAssetId == appearanceAssetId))
                {
                    WorldGraphMaterial newMaterial = _materialSourceSelector.GetMaterialForWorld(m, data);
                    _modifiableMaterialsCollection.AddOrUpdate(new ExportId(m.Id), newMaterial);
                }
                // A single export after all updates pushes the changed materials into the world.
                _documentObserver.ExportCurrentWorld();
            }, DispatchSource.External);
        }
        private void VerifyIfDocumentIsRendered(RevitDocument revitDocument)
        {
            // With no RenderedView the null-conditional gives null, which differs from any
            // document, so the exception is thrown.
            if (_currentRenderingStateProvider.CurrentState.RenderedView?.Document != revitDocument)
            {
                throw new DocumentNotRenderedException(revitDocument);
            }
        }

        public async Task<AssetOperationResult[]> ExecuteAssetOperationsAsync(
            IProgress<int> progress, params ICadAssetOperation[] operations)
        {
            // Written by the local handler on the dispatcher and read after the await.
            Task transactionFinishedTask = null;
            var result = await _dispatcher.InvokeAsync(() =>
            {
                // Needs a rendered RevitView in the current state.
                var renderedView = (RevitView)_currentRenderingStateProvider.CurrentState.RenderedView;
                renderedView.VerifyAccess();

                // Subscribed only while the executor runs, so only transactions queued by these
                // operations are captured; finally removes the handler even if Execute throws.
                _documentObserver.TransactionQueued += ProcessQueuedTransaction;

                try
                {
                    return _assetOperationExecutor.Execute(progress, renderedView.View3D, operations,
                        _documentObserver.WorldContext);
                }
                finally
                {
                    _documentObserver.TransactionQueued -= ProcessQueuedTransaction;
                }

                void ProcessQueuedTransaction(object sender, TransactionQueuedEventArgs e)
                {
                    // Only the first queued transaction is kept; later ones are ignored.
                    if (transactionFinishedTask == null)
                    {
                        transactionFinishedTask = e.TransactionTask;
                    }
                }
            }, DispatchSource.External);
            // Waits for the captured transaction outside the dispatcher call, so results return
            // only after it finishes; if nothing was queued, the result returns at once.
            if (transactionFinishedTask != null)
            {
                await transactionFinishedTask;
            }
            return result;
        }

        public async Task<IBimElement[]> GetAllBimElementsAsync()
        {
            return await _dispatcher.InvokeAsync(() =>
            {
                // Needs RenderedView to be set; elements are read from the current world root
                // together with the rendered document.
                var renderedDoc = (RevitDocument)_currentRenderingStateProvider.CurrentState.RenderedView.Document;
                return _bimElementReader.GetBimElements(_world.RootInstance, renderedDoc, _documentObserver.WorldContext);
            }, DispatchSource.External);
        }
    }
}

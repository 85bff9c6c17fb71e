/*
 * Carries out a running rendering session's requests against Revit. State setters replace the
 * shared rendering state record with a changed copy. View export, material overwrite, asset
 * operations and BIM reads run their Revit work inside the Cad dispatcher. The session is tied to
 * one synchronized live viewport, whose event queue is passed to InvokeAndFlushAsync by the calls
 * that change what the viewport shows. Material changes are written into the modifiable materials
 * collection and then pushed to the viewport as a new world, built from the current world tree
 * root and a materials snapshot.
 */
using Eltador.Cad;
using Eltador.Cad.Bim;
using Eltador.Cad.Documents;
using Eltador.Cad.ExportedWorld;
using Eltador.Cad.RenderingSync;
using Eltador.Cad.Views;
using Eltador.Revit.Plugin.EltadorAssets;
using Eltador.Revit.Plugin.Export;
using Eltador.Revit.Plugin.MaterialEditor;
using Eltador.Revit.Plugin.UpdateLogic;
using Eltador.Threading;
using Eltador.WorldExport;
using Autodesk.Revit.DB;
using Material = Eltador.Cad.Materials.Material;

namespace Eltador.Revit.Plugin
{
    public class RevitRenderingSession : ICadRenderingSession
    {
        private readonly DocumentObserver _documentObserver;
        private readonly ICadDispatcher _dispatcher;
        private readonly CurrentRenderingStateProvider _currentRenderingStateProvider;
        private readonly IModifiableMaterialsCollection _modifiableMaterialsCollection;
        private readonly ISynchronizedLiveViewport _liveViewport;
        private readonly RevitMaterials _materials;
        private readonly IMaterialSourceSelector _materialSourceSelector;
        private readonly RevitAssetOperationExecutor _assetOperationExecutor;
        private readonly IModifiableWorldTree _world;
        private readonly BimElementReader _bimElementReader;

        public RevitRenderingSession(
            DocumentObserver documentObserver,
            ICadDispatcher dispatcher,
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
            // Runs inside the dispatcher with the viewport's event queue. The cast throws for a
            // view that is not a RevitView, and VerifyAccess runs before the observer is switched
            // to the view's 3D view.
            await _dispatcher.InvokeAndFlushAsync(_liveViewport.EventQueue, () =>
            {
                var revitView = (RevitView)view;
                revitView.VerifyAccess();
                _documentObserver.SwitchToView(revitView.View3D);
            });
        }

        public Task SetReportedViewAsync(ICadView view)
        {
            var rendering = _currentRenderingStateProvider.CurrentState;

            // While no rendering is running, the request is dropped and the state stays as it is.
            // The returned task is already complete either way.
            if (rendering.IsRunning)
            {
                _currentRenderingStateProvider.CurrentState = rendering with { ReportedView = view };
            }

            return Task.CompletedTask;
        }

        public Task SetCaptureStateAsync(bool isCapturing)
        {
            var rendering = _currentRenderingStateProvider.CurrentState;

            // Same rule as for the reported view: the flag is stored only while rendering runs.
            if (rendering.IsRunning)
            {
                _currentRenderingStateProvider.CurrentState = rendering with { IsCapturing = isCapturing };
            }

            return Task.CompletedTask;
        }

        public Task SetLiveCameraEnabledAsync(bool isLiveCameraEnabled)
        {
            var rendering = _currentRenderingStateProvider.CurrentState;

            if (rendering.IsRunning)
            {
                _currentRenderingStateProvider.CurrentState = rendering with { IsLiveCameraEnabled = isLiveCameraEnabled };
            }

            return Task.CompletedTask;
        }

        public Task SetLiveUpdatesRestrictionAsync(LiveUpdatesRestriction liveUpdatesRestriction)
        {
            // Applied whether or not rendering runs, and each case sets both flags. Forbidden
            // gives possible false and enforced false, Enforced gives possible false and enforced
            // true, and None gives possible true and enforced false. Any other value leaves the
            // state alone.
            switch (liveUpdatesRestriction)
            {
                case LiveUpdatesRestriction.Forbidden:
                    _currentRenderingStateProvider.CurrentState = _currentRenderingStateProvider.CurrentState with { AreLiveUpdatesPossible = false, AreLiveUpdatesEnforced = false };
                    break;
                case LiveUpdatesRestriction.Enforced:
                    _currentRenderingStateProvider.CurrentState = _currentRenderingStateProvider.CurrentState with { AreLiveUpdatesPossible = false, AreLiveUpdatesEnforced = true };
                    break;
                case LiveUpdatesRestriction.None:
                    _currentRenderingStateProvider.CurrentState = _currentRenderingStateProvider.CurrentState with { AreLiveUpdatesPossible = true, AreLiveUpdatesEnforced = false };
                    break;
            }

            return Task.CompletedTask;
        }

        public async Task OverwriteMaterialAsync(Cad.Materials.ICadMaterial material, Material data)
        {
            await _dispatcher.InvokeAndFlushAsync(_liveViewport.EventQueue, () =>
            {
                var revitMaterial = (RevitMaterial)material;
                revitMaterial.VerifyAccess();
                // Fails with DocumentNotRenderedException unless the material belongs to the
                // document of the rendered view.
                VerifyIfDocumentIsRendered((RevitDocument)revitMaterial.Document);
                
                // Every material in the document that shares this material's appearance asset id
                // gets the new data. For example, if materials A and B both reference asset 7,
                // overwriting A also updates B in the viewport.
                var allMaterials = _materials.GetAllMaterials(material.Document);
                var appearanceAssetId = revitMaterial.Material.AppearanceAssetId;

                foreach (var m in allMaterials
                             .Select(m => m.Material)
                             .Where(m => m.AppearanceAssetId == appearanceAssetId))
                {
                    // Entries are keyed by an ExportId built from the Revit element id value, so
                    // each material has one entry in the collection.
                    _modifiableMaterialsCollection.AddOrUpdate(new ExportId(m.Id.Value), _materialSourceSelector.GetMaterialForWorld(m, data));
                }

                // The viewport receives a fresh world made from the current root instance and a
                // materials snapshot taken after the updates.
                var world = new ExportedWorld { Geometry = _world.RootInstance, Materials = _modifiableMaterialsCollection.CreateSnapshot() };
                _liveViewport.SetWorld(world);
            });
        }

        private void VerifyIfDocumentIsRendered(RevitDocument revitDocument)
        {
            // Compared by reference. With no rendered view the document is null, so every call
            // throws.
            var renderedDocument = _currentRenderingStateProvider.CurrentState.RenderedView?.Document;

            if (renderedDocument != revitDocument)
            {
                throw new DocumentNotRenderedException(revitDocument);
            }
        }

        public async Task<Cad.Assets.AssetOperationResult[]> ExecuteAssetOperationsAsync(IProgress<int> progress, params Cad.Assets.ICadAssetOperation[] operations)
        {
            // Set inside the dispatcher callback and awaited after InvokeAsync returns, so the
            // result is handed back only once the first transaction queued by the operations has
            // finished.
            Task transactionFinishedTask = null;
            var result = await _dispatcher.InvokeAsync(() =>
            {
                var renderedView = (RevitView)_currentRenderingStateProvider.CurrentState.RenderedView!;

                renderedView.VerifyAccess();

                // Only the first queued transaction task is kept; later ones queued during the
                // same Execute call are ignored.
                void OnTransactionQueued(object sender, TransactionQueuedEventArgs e)
                {
                    // avoid conflicts between transactions
                    if (transactionFinishedTask == null)
                    {
                        transactionFinishedTask = e.TransactionTask;
                    }
                }

                // The handler is attached only for the duration of Execute and removed in finally,
                // so transactions queued later by other code are not captured.
                _documentObserver.TransactionQueued += OnTransactionQueued;
                try
                {
                    return _assetOperationExecutor.Execute(progress, renderedView.View3D, operations);
                }
                finally
                {
                    _documentObserver.TransactionQueued -= OnTransactionQueued;
                }
            });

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
                // Reads elements below the world root for the rendered view's document, so a
                // rendering with a rendered view is expected here.
                return _bimElementReader.GetBimElements(
                    _world.RootInstance,
                    (RevitDocument)_currentRenderingStateProvider.CurrentState.RenderedView!.Document);
            });
        }
    }
}

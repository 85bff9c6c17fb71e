/*
 * Carries out requests against a running live sync: switching views, overriding materials, running
 * asset operations and reading BIM elements. Work that touches the Revit model goes through the
 * API dispatcher with DispatchSource.External. The small setters instead replace the shared
 * RenderingState held by CurrentRenderingStateProvider with a modified copy.
 * RevitRenderingSessionFactory resolves one instance per session and overrides the ILiveViewport
 * dependency with that session's viewport.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Visual;
using Eltador.Cad.Assets;
using Eltador.Cad.Bim;
using Eltador.Cad.ExportedWorld;
using Eltador.Cad.Materials;
using Eltador.Cad.RenderingSync;
using Eltador.Cad.Views;
using Eltador.Revit.Plugin.EltadorAssets;
using Eltador.Revit.Plugin.Export;
using Eltador.Revit.Plugin.MaterialEditor;
using Eltador.Revit.Plugin.Properties;
using Eltador.Revit.Plugin.Revit;
using Eltador.Revit.Plugin.UpdateLogic;
using Eltador.WorldExport;

namespace Eltador.Revit.Plugin
{
    /// <summary>
    /// Represents the Revit rendering session.
    /// </summary>
    public class RevitRenderingSession : ICadRenderingSession
    {
        private readonly DocumentObserver _documentObserver;
        private readonly IRevitApiDispatcher _apiDispatcher;
        private readonly CurrentRenderingStateProvider _currentRenderingStateProvider;
        private readonly IModifiableMaterialsCollection _modifiableMaterialsCollection;
        private readonly ILiveViewport _liveViewport;
        private readonly RevitMaterials _materials;
        private readonly IMaterialSourceSelector _materialSourceSelector;
        private readonly RevitAssetOperationExecutor _assetOperationExecutor;
        private readonly IModifiableWorldTree _world;
        private readonly BimElementReader _bimElementReader;

        /// <summary>
        /// Initializes a new instance of the <see cref="RevitRenderingSession" /> class.
        /// </summary>
        /// <param name="documentObserver">The <see cref="DocumentObserver" />.</param>
        /// <param name="apiDispatcher">The <see cref="IRevitApiDispatcher" />.</param>
        /// <param name="currentRenderingStateProvider">The <see cref="CurrentRenderingStateProvider" />.</param>
        /// <param name="modifiableMaterialsCollection">The <see cref="IModifiableMaterialsCollection" />.</param>
        /// <param name="world">The <see cref="IModifiableWorldTree"/>.</param>
        /// <param name="liveViewport">The <see cref="ILiveViewport" />.</param>
        /// <param name="materials">The <see cref="RevitMaterials"/>.</param>
        /// <param name="materialSourceSelector">The <see cref="IMaterialSourceSelector"/>.</param>
        /// <param name="assetOperationExecutor">The <see cref="RevitAssetOperationExecutor" />.</param>
        /// <param name="bimElementReader">The <see cref="BimElementReader"/>.</param>
        public RevitRenderingSession(
            DocumentObserver documentObserver,
            IRevitApiDispatcher apiDispatcher,
            CurrentRenderingStateProvider currentRenderingStateProvider,
            IModifiableMaterialsCollection modifiableMaterialsCollection,
            IModifiableWorldTree world,
            ILiveViewport liveViewport,
            RevitMaterials materials,
            IMaterialSourceSelector materialSourceSelector,
            RevitAssetOperationExecutor assetOperationExecutor,
            BimElementReader bimElementReader)
        {
            _documentObserver = documentObserver;
            _apiDispatcher = apiDispatcher;
            _currentRenderingStateProvider = currentRenderingStateProvider;
            _modifiableMaterialsCollection = modifiableMaterialsCollection;
            _world = world;
            _liveViewport = liveViewport;
            _materials = materials;
            _materialSourceSelector = materialSourceSelector;
            _assetOperationExecutor = assetOperationExecutor;
            _bimElementReader = bimElementReader;
        }

        /// <inheritdoc />
        public async Task SelectViewAsync(ICadView view)
        {
            await _apiDispatcher.InvokeAsync(
                () =>
                {
                    // The cast throws InvalidCastException for a view that is not a RevitView. The
                    // observer is switched to the wrapper's 3D view, not to the wrapper itself.
                    var revitView = (RevitView)view;

                    revitView.VerifyAccess();

                    _documentObserver.SwitchToView(revitView.View3D);
                },
                DispatchSource.External);
        }

        /// <inheritdoc />
        public Task SetReportedViewAsync(ICadView view)
        {
            // The view is recorded only while a rendering is running; otherwise the request is
            // ignored. The with expression builds a copy of the record, and the provider is
            // assigned that new value.
            var renderingState = _currentRenderingStateProvider.CurrentState;

            if (renderingState.IsRunning)
            {
                _currentRenderingStateProvider.CurrentState = renderingState with { ReportedView = view };
            }

            return Task.CompletedTask;
        }

        /// <inheritdoc />
        public Task SetCaptureStateAsync(bool isCapturing)
        {
            // Follows the same pattern as SetReportedViewAsync: only a running rendering records
            // the capture flag.
            var renderingState = _currentRenderingStateProvider.CurrentState;

            if (renderingState.IsRunning)
            {
                _currentRenderingStateProvider.CurrentState = renderingState with { IsCapturing = isCapturing };
            }

            return Task.CompletedTask;
        }

        /// <inheritdoc />
        public Task SetLiveCameraEnabledAsync(bool isLiveCameraEnabled)
        {
            // Also applies only while a rendering is running, and leaves every other field of the
            // state as it was.
            var renderingState = _currentRenderingStateProvider.CurrentState;

            if (renderingState.IsRunning)
            {
                _currentRenderingStateProvider.CurrentState = renderingState with { IsLiveCameraEnabled = isLiveCameraEnabled };
            }

            return Task.CompletedTask;
        }

        /// <inheritdoc />
        public Task SetLiveUpdatesRestrictionAsync(LiveUpdatesRestriction liveUpdatesRestriction)
        {
            // Maps the restriction to two flags: ForceDisabled sets possible=false and
            // enforced=false, ForceEnabled sets possible=false and enforced=true, and
            // NoRestriction sets possible=true and enforced=false. Any other value leaves the
            // state unchanged. Unlike the setters above, this applies whether or not a rendering
            // is running.
            switch (liveUpdatesRestriction)
            {
                case LiveUpdatesRestriction.ForceDisabled:
                    _currentRenderingStateProvider.CurrentState = _currentRenderingStateProvider.CurrentState with { AreLiveUpdatesPossible = false, AreLiveUpdatesEnforced = false };
                    break;

                case LiveUpdatesRestriction.ForceEnabled:
                    _currentRenderingStateProvider.CurrentState = _currentRenderingStateProvider.CurrentState with { AreLiveUpdatesPossible = false, AreLiveUpdatesEnforced = true };
                    break;

                case LiveUpdatesRestriction.NoRestriction:
                    _currentRenderingStateProvider.CurrentState = _currentRenderingStateProvider.CurrentState with { AreLiveUpdatesPossible = true, AreLiveUpdatesEnforced = false };
                    break;
            }

            return Task.CompletedTask;
        }

        /// <inheritdoc />
        public async Task OverwriteMaterialAsync(ICadMaterial material, Eltador.Cad.Materials.Material data)
        {
            await _apiDispatcher.InvokeAsync(
                () =>
                {
                    var revitMaterial = (RevitMaterial)material;
                    revitMaterial.VerifyAccess();

                    // Every material that shares the edited material's appearance asset gets the
                    // new data. For example, if two materials reference the same asset id, both of
                    // their export ids are updated, and the source selector may choose a different
                    // world material for each.
                    var allMaterials = _materials.GetAllMaterials(material.Document);
                    var correspondingMaterials = allMaterials.Select(m => m.Material)
                        .Where(m => m.AppearanceAssetId == revitMaterial.Material.AppearanceAssetId);
                    foreach (var correspondingMaterial in correspondingMaterials)
                    {
                        var worldMaterial = _materialSourceSelector.GetMaterialForWorld(correspondingMaterial, data);
                        _modifiableMaterialsCollection.AddOrUpdate(new ExportId(correspondingMaterial.Id), worldMaterial);
                    }
                },
                DispatchSource.External);

            // The world is built after the dispatcher call has finished, so the snapshot includes
            // every update made above. The whole world, geometry plus materials, is then pushed to
            // the viewport again.
            var updatedWorld = new ExportedWorld
            {
                Geometry = _world.RootInstance,
                Materials = _modifiableMaterialsCollection.CreateSnapshot()
            };
            _liveViewport.SetWorld(updatedWorld);
        }

        public async Task<AssetOperationResult[]> ExecuteAssetOperationsAsync(IProgress<int> progress, params ICadAssetOperation[] operations)
        {
            // Assigned from inside the dispatcher callback by the local handler and read after the
            // callback returns. Only the first queued transaction task is kept.
            Task transactionFinishedTask = null;

            var result = await _apiDispatcher.InvokeAsync(
                () =>
                {
                    var revitView = (RevitView)_currentRenderingStateProvider.CurrentState.RenderedView;

                    revitView.VerifyAccess();

                    void OnTransactionQueued(object sender, TransactionQueuedEventArgs e)
                    {
                        if (transactionFinishedTask == null)
                        {
                            transactionFinishedTask = e.TransactionTask;
                        }
                    }

                    // The handler is attached only while Execute runs and is removed in finally,
                    // so an exception from Execute does not leave it attached.
                    _documentObserver.TransactionQueued += OnTransactionQueued;

                    try
                    {
                        return _assetOperationExecutor.Execute(progress, revitView.View3D, operations);
                    }
                    finally
                    {
                        _documentObserver.TransactionQueued -= OnTransactionQueued;
                    }
                }, DispatchSource.External);

            // Awaiting the queued transaction means the results are returned only after that
            // transaction's task completes. If no transaction was queued, the results are returned
            // at once.
            if (transactionFinishedTask != null)
            {
                await transactionFinishedTask;
            }

            return result;
        }

        /// <inheritdoc />
        public async Task<IBimElement[]> GetAllBimElementsAsync()
        {
            // Reads elements from the current world tree for the rendered view's document. This
            // needs a RenderedView in the current state, and its document must be a RevitDocument
            // or the cast throws.
            return await _apiDispatcher.InvokeAsync(
                () => _bimElementReader.GetBimElements(_world.RootInstance, (RevitDocument)_currentRenderingStateProvider.CurrentState.RenderedView.Document),
                DispatchSource.External);
        }
    }
}

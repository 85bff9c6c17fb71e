/*
 * Connects one CAD document to a registered native render queue and runs the exports that feed it.
 * The full export runs first: it builds the caches, parsers and observer chain, registers the
 * delegate container under this instance's Id, and marks the queue Open. View, view-with-restore
 * and asset exports each follow the same steps. On the dispatcher they check for Open, swap a
 * shared export context from Idle to a pending kind, trigger the host action and start the
 * watchdog. Off the dispatcher they await the context and then swap it back to Idle. Closing
 * unregisters the Id and then tears down the subscriptions and caches.
 */
using Eltador.Cad;
using Eltador.Cad.Assets;
using Eltador.Cad.Documents;
using Eltador.Cad.ExportedWorld;
using Eltador.Cad.Materials;
using Eltador.Cad.Views;
using Eltador.Sollavex.Plugin.Api;
using Eltador.Sollavex.Plugin.Api.Delegates;
using Eltador.Sollavex.Plugin.Api.Marshaling;
using Eltador.Sollavex.Plugin.ArtificialLight;
using Eltador.Sollavex.Plugin.Assets;
using Eltador.Sollavex.Plugin.Camera;
using Eltador.Sollavex.Plugin.Dispatching;
using Eltador.Sollavex.Plugin.Geometry;
using Eltador.Sollavex.Plugin.RenderQueue.Export;
using Eltador.Sollavex.Plugin.RenderQueue.Models;
using Eltador.Sollavex.Plugin.RenderQueue.Transaction;
using Eltador.Sollavex.Plugin.Timers;
using VgsDelegateContainer = Eltador.Sollavex.Plugin.Api.Marshaling.Delegates.VgsDelegateContainer;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace Eltador.Sollavex.Plugin.RenderQueue
{
    public partial class RenderQueue : IRenderQueue, IRenderQueueOpenCloseObserver
    {
        /// <summary>
        /// Collaborators are set once in the constructor and never replaced.
        /// </summary>
        private readonly IWrappedVgsRegisterApi _vgsRegisterApi;
        private readonly ICadDispatcher _cadDispatcher;
        private readonly IWrappedViewApi _viewApi;
        private readonly IWrappedCameraApi _cameraApi;
        private readonly IWrappedMaterialApi _materialApi;
        private readonly IAssetOperationExecutor _assetOperationExecutor;
        private readonly IWrappedLayerApi _layerApi;
        private readonly Func<ISingleTickTimer> _timerFactory;
        private readonly ISollavexDocuments _documents;
        private readonly ILogger _logger;
        /// <summary>
        /// Read once from the version reader; Initialize uses both numbers to pick the material
        /// cache and uses the year to pick the layer cache.
        /// </summary>
        private readonly int _vwYear;
        private readonly int _vwServicePack;

        /// <summary>
        /// Moves from NotInitialized to Initialized (Initialize), then Open (full export), then
        /// CloseRequested (TryClose) and finally Closed (OnRenderQueueClosed); every export method
        /// and ReplaceMaterial require Open.
        /// </summary>
        private RenderQueueState _state = RenderQueueState.NotInitialized;
        /// <summary>
        /// This field and the three fields that follow it stay null until Initialize has built
        /// every object and assigns them together.
        /// </summary>
        private RenderQueueTransactionObserver _transactionObserver;
        private VgsVersion _vgsVersion;

        private INativeMaterialCache _nativeMaterialCache;
        private ILayerCache _layerCache;
        private VgsDelegateContainer _delegates;
        /// <summary>
        /// TryUpdateExportContext and DropExportContext change _exportContextState and
        /// _exportContext only while holding this lock, so at most one pending export owns the
        /// context.
        /// </summary>
        private readonly object _exportLock = new object();
        private RenderQueueExportState _exportContextState;
        /// <summary>
        /// Returning to Idle does not clear this, so the last finished context stays here; that is
        /// how a repeated request for the same view is recognized.
        /// </summary>
        private IExportContext _exportContext;

        /// <summary>
        /// Key used for Register, IsRegistered, Unregister and UnregisterForClosedQueue with the
        /// register API.
        /// </summary>
        public Guid Id { get; } = Guid.NewGuid();
        /// <summary>
        /// Assigned only after Register succeeds during the full export.
        /// </summary>
        public int ViewPaneId { get; private set; }

        /// <summary>
        /// Reads through the transaction observer, so it is only usable once Initialize has
        /// assigned it.
        /// </summary>
        public ExportedData ExportedData => _transactionObserver.ExportedData;

        public ISollavexDocument Document { get; }

        public event EventHandler RenderQueueClosed;
        public event EventHandler<CameraDiffUpdateEventArgs> CameraDiffUpdate;
        public event EventHandler<ExportedWorldDiffUpdateEventArgs> ExportedWorldDiffUpdate;
        public event EventHandler<SunPositionDiffUpdateEventArgs> SunPositionDiffUpdate;

        /// <summary>
        /// Only stores dependencies and reads the version numbers; nothing native is set up until
        /// InitializeAndFullExportDocumentAsync runs.
        /// </summary>
        public RenderQueue(ISollavexDocument document,
            IWrappedVgsRegisterApi vgsRegisterApi,
            ICadDispatcher cadDispatcher,
            IWrappedViewApi viewApi,
            IWrappedCameraApi cameraApi,
            IWrappedMaterialApi materialApi,
            IAssetOperationExecutor assetOperationExecutor,
            IWrappedLayerApi layerApi,
            IHostVersionReader versionReader,
            Func<ISingleTickTimer> timerFactory,
            ISollavexDocuments documents,
            ILogger logger)
        {
            Document = document;
            _vgsRegisterApi = vgsRegisterApi;
            _cadDispatcher = cadDispatcher;
            _viewApi = viewApi;
            _cameraApi = cameraApi;
            _materialApi = materialApi;
            _assetOperationExecutor = assetOperationExecutor;
            _layerApi = layerApi;
            _timerFactory = timerFactory;
            _documents = documents;
            _vwYear = versionReader.SollavexYear;
            _vwServicePack = versionReader.SollavexServicePack;
            _logger = logger;
        }

        /// <summary>
        /// Throws on a second call. If construction throws partway, no field is assigned and _state
        /// stays NotInitialized, because the results are stored only at the end.
        /// </summary>
        private void Initialize()
        {
            if (_state != RenderQueueState.NotInitialized)
            {
                throw new InvalidOperationException("RenderQueue already initialized");
            }

            var vgsRegisterApi = _vgsRegisterApi;
            var materialApi = _materialApi;
            var layerApi = _layerApi;
            var document = Document;
            var logger = _logger;
            var vwYear = _vwYear;

            // The returned version later chooses the asset tree modifications in the factory
            // below, and it is passed to Register.
            var vgsVersion = vgsRegisterApi.UpgradeVgsVersion();

            var materials = new SollavexModifiableMaterialsCollection(logger);

            // Worked cases: 2022 SP2 gives NativeMaterialCache, 2022 SP3 gives Legacy, 2023 SP3
            // gives Legacy, 2023 SP4 gives Native, and any other year such as 2021 gives Native.
            INativeMaterialCache nativeMaterialCache = vwYear switch
            {
                // There have been a few bugs in native SollaVex material colors
                // So use our own calculation in VW2020, in VW2022 from SP3 and in VW2023 up to SP3
                2020 => new LegacyNativeMaterialCache(document, materialApi),
                2022 when _vwServicePack >= 3 => new LegacyNativeMaterialCache(document, materialApi),
                2023 when _vwServicePack <= 3 => new LegacyNativeMaterialCache(document, materialApi),
                _ => new NativeMaterialCache(document, materialApi),
            };
            _logger.LogInformation("Using MaterialCache: " + nativeMaterialCache.GetType().Name);
            // Only year 2020 gets LegacyLayerCache; every other year gets InvalidLayerCache.
            var layerCache = vwYear == 2020
                ? (ILayerCache)new LegacyLayerCache(Document, layerApi)
                : new InvalidLayerCache();

            // One geometry parser is shared by the light parser and the world tree modifications.
            // The light cache uses the same materials collection that the transaction observer
            // receives, so both work on one set of materials.
            var geometryParser = new SollavexGeometryParser();
            var cameraParser = new SollavexCameraParser();
            var lightParser = new SollavexLightParser(logger, geometryParser);
            var lightCache = new SollavexLightCache(materials, lightParser);
            // The factory runs per world tree: ProxyRewrite creates AssetWorldTreeModifications,
            // and any other version creates the legacy variant.
            var worldTreeModifier = new SollavexModifiableWorldTree(
                new WorldTreeModifications(geometryParser, lightCache, lightParser),
                worldTree =>
                {
                    return vgsVersion == VgsVersion.ProxyRewrite
                        ? new AssetWorldTreeModifications(worldTree)
                        : new LegacyAssetWorldTreeModifications(worldTree);
                });

            // The native observer wraps the transaction observer and also gets this instance as
            // open/close observer plus both caches. The delegate container wraps the native
            // observer and is what Register hands over.
            var transactionObserver = new RenderQueueTransactionObserver(CreateExportContext, worldTreeModifier, materials, cameraParser, logger);
            var nativeObserver = new NativeRenderQueueObserver(transactionObserver, this, vwYear, nativeMaterialCache, layerCache, logger);
            
            var delegates = new VgsDelegateContainer(nativeObserver);

            // Save initialized values on success
            _transactionObserver = transactionObserver;
            _nativeMaterialCache = nativeMaterialCache;
            _delegates = delegates;
            _layerCache = layerCache;
            _vgsVersion = vgsVersion;

            // OnRenderQueueClosed removes these same three handlers.
            _nativeMaterialCache.MaterialsChanged += OnMaterialChacheChanged;
            _documents.ActiveDocumentChanging += OnActiveDocumentChangingCleanup;
            _layerCache.LayersVisibilityChanged += OnLayersVisibilityChanged;

            _state = RenderQueueState.Initialized;
        }

        private void OnActiveDocumentChangingCleanup(object sender, ActiveDocumentChangedEventArgs args)
        {
            // Retry close in case it was triggered programmatically while this document was inactive
            if (ReferenceEquals(args.ActiveDocument, Document) && _state == RenderQueueState.CloseRequested)
            {
                _logger.LogInformation($"Retrying close for RenderQueue {Id}.");
                TryClose();
            }
        }

        private void OnLayersVisibilityChanged(object sender, LayersVisibilityChangedEventArgs args)
        {
            // Forwards layer visibility changes from the layer cache to the transaction observer.
            _transactionObserver.ChangeLayerVisibility(args.LayersVisibilityChanged);
        }

        private void OnMaterialChacheChanged(object sender, MaterialsChangedEventArgs args)
        {
            // Forwards material cache changes so the transaction observer can rename and replace
            // the affected materials.
            _transactionObserver.RenameAndReplaceMaterials(args);
        }

        /// <summary>
        /// Explicit implementation, so it is reached only through IRenderQueueOpenCloseObserver;
        /// this instance is passed to NativeRenderQueueObserver as such.
        /// </summary>
        void IRenderQueueOpenCloseObserver.OnRenderQueueOpened()
        {
            _cameraApi.SetupInitialCamera();
        }

        /// <summary>
        /// Handlers are removed before each cache is disposed. RenderQueueClosed is raised last, so
        /// subscribers already see Closed. The full export also calls this directly when Register
        /// fails.
        /// </summary>
        void IRenderQueueOpenCloseObserver.OnRenderQueueClosed()
        {
            _nativeMaterialCache.MaterialsChanged -= OnMaterialChacheChanged;
            _nativeMaterialCache.Dispose();
            _layerCache.LayersVisibilityChanged -= OnLayersVisibilityChanged;
            _layerCache.Dispose();
            _documents.ActiveDocumentChanging -= OnActiveDocumentChangingCleanup;

            _vgsRegisterApi.UnregisterForClosedQueue(Id);
            _state = RenderQueueState.Closed;
            RenderQueueClosed?.Invoke(this, System.EventArgs.Empty);
        }

        /// <summary>
        /// Tries to remove this RenderQueue from the Eltador plugin.
        /// On failure the close is retried when this document becomes active again.
        /// </summary>
        public bool TryClose()
        {
            // NotInitialized and Closed return true without any native call. Otherwise
            // CloseRequested is set before trying, so a failed attempt is retried when the
            // document becomes active again.
            switch (_state)
            {
                case RenderQueueState.NotInitialized:
                case RenderQueueState.Closed:
                    return true;

                default:
                    _state = RenderQueueState.CloseRequested;
                    break;
            }

            // Returns false when the Id is not registered or Unregister fails; _state then stays
            // CloseRequested until OnRenderQueueClosed sets Closed.
            return _vgsRegisterApi.IsRegistered(Id) && _vgsRegisterApi.Unregister(Id);
        }

        /// <summary>
        /// The document's refreshed state overrides the stored one: a closed document reports
        /// Closed, and a document that is not alive reports DocumentInaccessible. _state itself is
        /// never changed here.
        /// </summary>
        public RenderQueueState GetState()
        {
            var (isClosed, isAlive) = Document.GetRefreshedState();
            if (isClosed)
            {
                return RenderQueueState.Closed;
            }

            if (!isAlive)
            {
                return RenderQueueState.DocumentInaccessible;
            }

            return _state;
        }

        /// <summary>
        /// FailureSameView separates "this view was the last export" from an export that is already
        /// running.
        /// </summary>
        private enum ExportContextUpdateResult
        {
            Success,
            Failure,
            FailureSameView,
        }

        /// <summary>
        /// Idle means no export is in flight; each pending value names the export kind that owns
        /// the context.
        /// </summary>
        private enum RenderQueueExportState
        {
            Idle,
            PendingFullExport,
            PendingDiffExport,
            PendingViewExport,
            PendingAssetExport,
        }

        /// <summary>
        /// Compare-and-swap under the lock. Example: the state is Idle and the last context is a
        /// ViewExportContext for view A. Asking for A returns FailureSameView and changes nothing.
        /// Asking for B stores the new context and PendingViewExport. A state other than the
        /// expected one returns Failure together with the current context.
        /// </summary>
        private ExportContextUpdateResult TryUpdateExportContext(RenderQueueExportState expectedExportContextState, RenderQueueExportState newExportContextState, ICadView view, Func<IExportContext> contextFactory, out IExportContext context)
        {
            lock (_exportLock)
            {
                if (_exportContextState == expectedExportContextState)
                {
                    if (view != null && _exportContext is ViewExportContext oldViewExportContext && ReferenceEquals(oldViewExportContext.View, view))
                    {
                        context = _exportContext;
                        return ExportContextUpdateResult.FailureSameView;
                    }

                    // A null factory keeps the current context, which is how finishing an export
                    // returns to Idle while keeping the context for the same-view check.
                    context = contextFactory?.Invoke() ?? _exportContext;
                    _exportContext = context;
                    _exportContextState = newExportContextState;
                    return ExportContextUpdateResult.Success;
                }
                else
                {
                    context = _exportContext;
                    return ExportContextUpdateResult.Failure;
                }
            }
        }

        /// <summary>
        /// Without a view, FailureSameView cannot occur, so the result reduces to a bool.
        /// </summary>
        private bool TryUpdateExportContext(RenderQueueExportState expectedExportContextState, RenderQueueExportState newExportContextState, Func<IExportContext> contextFactory, out IExportContext context)
        {
            return TryUpdateExportContext(expectedExportContextState, newExportContextState, null, contextFactory, out context) == ExportContextUpdateResult.Success;
        }

        private void DropExportContext()
        {
            // The view was not activated, so its context is dropped rather than kept as the
            // last export; asking for the same view again then activates it again.
            lock (_exportLock)
            {
                // Clears both fields whatever the current state is, unlike TryUpdateExportContext,
                // which checks the expected state.
                _exportContext = null;
                _exportContextState = RenderQueueExportState.Idle;
            }
        }

        /// <summary>
        /// Must be the first call on a queue; it initializes, registers and then waits for the full
        /// export to finish.
        /// </summary>
        public async Task<ExportedData> InitializeAndFullExportDocumentAsync(IExportProgress progress)
        {
            IExportContext exportContext = null;
            await _cadDispatcher.InvokeAsync(Document, () =>
            {
                Initialize();

                // Initialize throws on any second call, so this runs at most once, while
                // _exportContextState still holds its default Idle; the result is therefore not
                // checked.
                TryUpdateExportContext(RenderQueueExportState.Idle, RenderQueueExportState.PendingFullExport, () =>
                {
                    return new FullExportContext(_timerFactory(), progress, _logger);
                }, out exportContext);

                _state = RenderQueueState.Open;
                // _state is already Open here. If registration fails, teardown sets Closed and the
                // caller gets an exception.
                if (!_vgsRegisterApi.Register(Id, out int viewPaneId, _delegates, _vgsVersion))
                {
                    ((IRenderQueueOpenCloseObserver)this).OnRenderQueueClosed();
                    throw new InvalidOperationException("Could not register RenderQueue.");
                }

                // The idle timeout is enabled only after registration succeeded.
                exportContext.EnableIdleTimeout();
                ViewPaneId = viewPaneId;
                return;
            });

            // Awaited off the dispatcher; the context then returns to Idle and the exported data
            // is returned as received.
            var (_, ed) = await exportContext.WaitAsync();

            TryUpdateExportContext(RenderQueueExportState.PendingFullExport, RenderQueueExportState.Idle, null, out _);

            return ed;
        }

        /// <summary>
        /// First activates the view and waits for its export. Then it restores the previous view
        /// state under a second context and waits again. It returns the first export's data, or the
        /// observer's current data when that is null.
        /// </summary>
        public async Task<ExportedData> ExportViewAndRestoreViewStateAsync(ISollavexView view)
        {
            if (!ReferenceEquals(view.Document, Document))
            {
                throw new InvalidOperationException($"View export requested from document {view.Document} while the RenderQueue document is {Document}.");
            }

            // Stays Zero when the shortcut is taken or when GetCurrentViewState returns Zero; in
            // both cases no restore phase runs.
            IntPtr previousViewState = IntPtr.Zero;
            IExportContext exportContext = null;
            var exportedData = await _cadDispatcher.InvokeAsync<ExportedData>(Document, () =>
            {
                if (_state != RenderQueueState.Open)
                {
                    throw new InvalidOperationException($"RenderQueue is not in a usable state: {_state}.");
                }

                // A busy context throws. A same-view match returns the current ExportedData
                // without activating anything.
                switch (TryUpdateExportContext(RenderQueueExportState.Idle, RenderQueueExportState.PendingViewExport, view, () =>
                {
                    return new ViewExportContext(_timerFactory(), view, _logger);
                }, out exportContext))
                {
                    case ExportContextUpdateResult.Failure:
                        throw new InvalidOperationException($"Export is already running {_exportContextState}.");

                    case ExportContextUpdateResult.FailureSameView:
                        return ExportedData;
                }

                try
                {
                    // The current state is captured before ActivateView so the second phase can
                    // put it back. If either call throws, the context is dropped so a retry is
                    // neither reported as busy nor taken as the same view.
                    previousViewState = _viewApi.GetCurrentViewState();
                    _viewApi.ActivateView(view.ViewEntry.Id);
                }
                catch
                {
                    DropExportContext();
                    throw;
                }
                finally
                {
                    // The finally block runs on both paths, so StartWatchDog is called whether
                    // ActivateView succeeded or threw.
                    exportContext.StartWatchDog();
                }

                // Null tells the code below to wait; only the same-view branch returns data.
                return null;
            });

            if (exportedData is not null)
            {
                _logger.LogDebug($"View \"{view.Name}\" was the last export. Skip exporting the same view again to avoid the watch dog.");
                return exportedData;
            }

            var (_, ed) = await exportContext.WaitAsync();

            var updateSuccess = TryUpdateExportContext(RenderQueueExportState.PendingViewExport, RenderQueueExportState.Idle, null, out _);

            // With nothing to restore, the first export's result is final.
            if (previousViewState == IntPtr.Zero)
            {
                return ed ?? _transactionObserver.ExportedData;
            }

            await _cadDispatcher.InvokeAsync(Document, () =>
            {
                if (_state != RenderQueueState.Open)
                {
                    throw new InvalidOperationException($"RenderQueue is not in a usable state: {_state}.");
                }

                // This context has a null view, so after restoring, a request for the same view no
                // longer matches and activates it again.
                updateSuccess = TryUpdateExportContext(RenderQueueExportState.Idle, RenderQueueExportState.PendingViewExport, () =>
                {
                    return new ViewExportContext(_timerFactory(), null, _logger);
                }, out exportContext);
                if (!updateSuccess)
                {
                    throw new InvalidOperationException($"Export is already running {_exportContextState}.");
                }

                try
                {
                    _viewApi.RestoreViewState(previousViewState);
                }
                catch
                {
                    // A failed restore returns the state to Idle, keeping the null-view context,
                    // and rethrows.
                    TryUpdateExportContext(RenderQueueExportState.PendingViewExport, RenderQueueExportState.Idle, null, out _);
                    throw;
                }
                finally
                {
                    exportContext.StartWatchDog();
                }
            });

            // The restore export's data is discarded; the caller gets the data from the activated
            // view.
            await exportContext.WaitAsync();

            updateSuccess = TryUpdateExportContext(RenderQueueExportState.PendingViewExport, RenderQueueExportState.Idle, null, out _);

            return ed ?? _transactionObserver.ExportedData;
        }

        /// <summary>
        /// Same first phase as ExportViewAndRestoreViewStateAsync but without capturing or
        /// restoring the previous view state, so the view stays active.
        /// </summary>
        public async Task<ExportedData> SelectAndExportViewAsync(ISollavexView view)
        {
            if (!ReferenceEquals(view.Document, Document))
            {
                throw new InvalidOperationException($"View export requested from document {view.Document} while the RenderQueue document is {Document}.");
            }

            IExportContext exportContext = null;
            var exportedData = await _cadDispatcher.InvokeAsync<ExportedData>(Document, () =>
            {
                if (_state != RenderQueueState.Open)
                {
                    throw new InvalidOperationException($"RenderQueue is not in a usable state: {_state}.");
                }

                switch (TryUpdateExportContext(RenderQueueExportState.Idle, RenderQueueExportState.PendingViewExport, view, () =>
                {
                    return new ViewExportContext(_timerFactory(), view, _logger);
                }, out exportContext))
                {
                    case ExportContextUpdateResult.Failure:
                        throw new InvalidOperationException($"Export is already running {_exportContextState}.");

                    case ExportContextUpdateResult.FailureSameView:
                        return ExportedData;
                }

                try
                {
                    // On failure the context is dropped, so the same view can be requested again.
                    _viewApi.ActivateView(view.ViewEntry.Id);
                }
                catch
                {
                    DropExportContext();
                    throw;
                }
                finally
                {
                    exportContext.StartWatchDog();
                }

                return null;
            });

            if (exportedData is not null)
            {
                _logger.LogDebug($"View \"{view.Name}\" was the last export. Skip exporting the same view again to avoid the watch dog.");
                return exportedData;
            }

            var (_, ed) = await exportContext.WaitAsync();

            TryUpdateExportContext(RenderQueueExportState.PendingViewExport, RenderQueueExportState.Idle, null, out _);

            return ed ?? _transactionObserver.ExportedData;
        }

        /// <summary>
        /// Installs an AssetExportContext before running the operations, even an empty array. A
        /// busy context throws before any operation runs. The operation results come from the
        /// dispatcher call and the exported data from the wait.
        /// </summary>
        public async Task<(AssetOperationResult[], ExportedData)> ExecuteAssetOperationsAndExportAsync(IProgress<int> progress, params ICadAssetOperation[] operations)
        {
            IExportContext exportContext = null;
            var operationResults = await _cadDispatcher.InvokeAsync<AssetOperationResult[]>(Document, () =>
            {
                if (_state != RenderQueueState.Open)
                {
                    throw new InvalidOperationException($"RenderQueue is not in a usable state: {_state}.");
                }

                if (!TryUpdateExportContext(RenderQueueExportState.Idle, RenderQueueExportState.PendingAssetExport, () =>
                {
                    return new AssetExportContext(_timerFactory(), _logger);
                }, out exportContext))
                {
                    throw new InvalidOperationException($"Export is already running {_exportContextState}.");
                }

                try
                {
                    return _assetOperationExecutor.ExecuteAssetOperations(progress, operations);
                }
                catch
                {
                    // If the executor throws, the state returns to Idle and the exception
                    // propagates; the watchdog is still started by the finally block.
                    TryUpdateExportContext(RenderQueueExportState.PendingAssetExport, RenderQueueExportState.Idle, null, out _);
                    throw;
                }
                finally
                {
                    exportContext.StartWatchDog();
                }
            });

            var (_, ed) = await exportContext.WaitAsync();

            TryUpdateExportContext(RenderQueueExportState.PendingAssetExport, RenderQueueExportState.Idle, null, out _);

            return (operationResults, ed ?? _transactionObserver.ExportedData);
        }

        /// <summary>
        /// Synchronous and bypasses both the dispatcher and the export context. It checks the
        /// document and the Open state and then replaces the material by name through the
        /// transaction observer.
        /// </summary>
        public ExportedData ReplaceMaterial(ICadMaterial material, Cad.Materials.Material materialData)
        {
            if (!ReferenceEquals(material.Document, Document))
            {
                throw new InvalidOperationException($"Material replace requested from document {material.Document} while the RenderQueue document is {Document}.");
            }

            if (_state != RenderQueueState.Open)
            {
                throw new InvalidOperationException($"RenderQueue is not in a usable state: {_state}.");
            }

            return _transactionObserver.ReplaceMaterial(material.Name, materialData);
        }

        /// <summary>
        /// Does nothing unless Open. Exceptions thrown by subscribers are logged and not rethrown.
        /// </summary>
        private void InvokeCameraDiffUpdate(Eltador.Cad.Views.Camera oldCamera, Eltador.Cad.Views.Camera newCamera)
        {
            if (_state != RenderQueueState.Open)
            {
                return;
            }

            try
            {
                CameraDiffUpdate?.Invoke(this, new CameraDiffUpdateEventArgs(oldCamera, newCamera));
            }
            catch (Exception e)
            {
                _logger.LogException(e);
            }
        }

        /// <summary>
        /// Does nothing unless Open. Each ExportedData is deconstructed into three parts, and the
        /// first part is ignored.
        /// </summary>
        private void InvokeWorldDiffUpdate(ExportedData oldState, ExportedData newState)
        {
            if (_state != RenderQueueState.Open)
            {
                return;
            }

            try
            {
                var (_, newSunPosition, newWorld) = newState;
                var (_, oldSunPosition, oldWorld) = oldState;

                // The world event fires before the sun event. Because both share one try block, a
                // handler throwing here skips the sun event.
                ExportedWorldDiffUpdate?.Invoke(this, new ExportedWorldDiffUpdateEventArgs(oldWorld, newWorld));
                SunPositionDiffUpdate?.Invoke(this, new SunPositionDiffUpdateEventArgs(oldSunPosition, newSunPosition));
            }
            catch (Exception e)
            {
                _logger.LogException(e);
            }
        }
    }
}

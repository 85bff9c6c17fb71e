/*
 * Keeps a BIM panel's element list and detail view in step with geometry selection and hover
 * events from the renderer. Each selection change is posted to the UI dispatcher, then passes
 * through a one-slot semaphore in SelectAsync before HandleSelectionStatusChangeAsync maps the
 * renderer instance to a BIM element through the cached data provider. Selections update the
 * list's selected item or load a detail view model, hovers update the list's hover item, and
 * deselections clear both. Whenever BimDetail is replaced, its exit event is rewired, and Dispose
 * detaches the selection handler and disposes the geometry list.
 */
using Eltador.Bim;
using Eltador.Cad.Bim;
using Eltador.Renderer;
using Eltador.RendererApi;
using Eltador.Localization;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using Unity;

namespace Eltador.Gui.Bim
{
    public partial class BimPanelViewModel : ObservableObject, IDisposable
    {
        private BimElementDetailViewModel _bimDetail;

        [Dependency]
        public EltadorUiDispatcher EltadorUiDispatcher { get; set; }

        private readonly ICachedBimDataProvider _bimDataProvider;
        private readonly IEltadorInstance _instance;
        private readonly SelectionState _selectionState;
        private readonly InteractionProvider _interactionProvider;
        private readonly ILogger _logger;

        /// <summary>
        /// Lets only one selection change run at a time, so the awaited lookups of back-to-back
        /// events cannot interleave their writes to the list and BimDetail.
        /// </summary>
        private readonly SemaphoreSlim _semaphore = new SemaphoreSlim(1, 1);

        public BimPanelViewModel(ICachedBimDataProvider bimDataProvider, BimGeometryListViewModel bimGeometryListViewModel, IEltadorInstance instance, SelectionState selectionState, InteractionProvider interactionProvider,  ILogger logger)
        {
            _bimDataProvider = bimDataProvider;
            _instance = instance;
            _selectionState = selectionState;
            _interactionProvider = interactionProvider;
            _logger = logger;

            BimGeometryList = bimGeometryListViewModel;
            // Weak subscriptions, so the list's event does not keep this view model reachable.
            WeakEventManager<BimGeometryListViewModel, BimElementActivatedEventArgs>.AddHandler(BimGeometryList, "ElementActivated", BimGeometryListViewModel_OnElementActivated);
            WeakEventManager<BimGeometryListViewModel, BimElementActivatedEventArgs>.AddHandler(BimGeometryList, "ElementHovered", BimGeometryListViewModel_OnElementHovered);
            // Strong subscription; it is removed only in Dispose(true).
            _selectionState.GeometrySelectionChanged += SelectionState_OnGeometrySelectionChanged;
        }

        public BimGeometryListViewModel BimGeometryList { get; }

        public BimElementDetailViewModel BimDetail
        {
            get => _bimDetail;
            private set
            {
                // Detach from the outgoing detail first so an old detail's exit request cannot
                // clear a newer one.
                if (_bimDetail != null)
                {
                    _bimDetail.ExitElementDetailRequested -= BimDetailRequested_OnExitElementDetailRequested;
                }

                SetProperty(ref _bimDetail, value);

                if (_bimDetail != null)
                {
                    _bimDetail.ExitElementDetailRequested += BimDetailRequested_OnExitElementDetailRequested;
                }
            }
        }

        /// <summary>
        /// Going through the setter also unsubscribes this handler from the detail being dropped.
        /// </summary>
        private void BimDetailRequested_OnExitElementDetailRequested(object sender, EventArgs e)
        {
            BimDetail = null;
        }

        public async Task SelectAsync(EntitySelectionEventArgs e)
        {
            await _semaphore.WaitAsync();

            try
            {
                await HandleSelectionStatusChangeAsync(e.StatusChange, e.SelectedInstance);
            }
            finally
            {
                _semaphore.Release();
            }
        }

        private void SelectionState_OnGeometrySelectionChanged(object sender, EntitySelectionEventArgs e)
        {
            // Runs on the UI dispatcher because the handling mutates bound list and detail state;
            // SelectAsync is started without being awaited, so the semaphore, not the dispatcher,
            // orders overlapping events.
            EltadorUiDispatcher.InvokeAsync(() => { SelectAsync(e); });
        }

        private async Task HandleSelectionStatusChangeAsync(SelectionStatusChange statusChange, RendererInstanceId? selectedInstanceId)
        {
            switch (statusChange)
            {
                case SelectionStatusChange.SELECTED:
                {
                    try
                    {
                        // A selection without an instance counts as a deselection; the recursive
                        // call runs under the semaphore already held and does not take it again.
                        if (!selectedInstanceId.HasValue)
                        {
                            await HandleSelectionStatusChangeAsync(SelectionStatusChange.DESELECTED, default);
                            break;
                        }

                        var bimElement = await _bimDataProvider.GetByRenderInstanceIdAsync(selectedInstanceId.Value);

                        // A missing element and the Empty sentinel both become
                        // BimElement.Empty.Id, treated next as selected but without BIM data.
                        var bimElementId = bimElement?.Id ?? BimElement.Empty.Id;

                        if (bimElementId == BimElement.Empty.Id)
                        {
                            BimGeometryList.SelectedBimElement = null;

                            // Shows a detail with the Empty element's name and no BimInfo entries.
                            await SetBimDetailByIdAsync(BimElement.Empty.Id);
                        }
                        else
                        {
                            var bimItem = BimGeometryList.SelectedBimElement;

                            // Reselecting the item already selected would not change
                            // SelectedBimElement, so activation is raised explicitly instead.
                            if (bimItem?.Id == bimElementId)
                            {
                                BimGeometryList.RaiseElementActivated();
                            }
                            else
                            {
                                // Null when no terminal item carries this id, which leaves the
                                // list without a selection.
                                var selectedBimItem = GetBimItemByElementId(bimElementId);
                                BimGeometryList.SelectedBimElement = selectedBimItem;
                            }
                        }

                        // With a search query active and nothing selected in the list, renderer
                        // selection effects are cleared on a thread-pool thread, not awaited.
                        if (BimGeometryList.SelectedBimElement is null && !string.IsNullOrEmpty(BimGeometryList.SearchQuery))
                        {
                            Task.Run(ClearBimElementSelection);
                        }
                    }
                    catch (Exception ex)
                    {
                        // Only the SELECTED branch shows an error dialog; failures in the other
                        // branches propagate out of SelectAsync after its finally releases the
                        // semaphore.
                        HandleSelectionError(ex);
                    }

                    break;
                }
                case SelectionStatusChange.HOVERED:
                {
                    // Without an instance id the Empty id is used, which clears the hover unless a
                    // list item carries that id.
                    var bimElement = selectedInstanceId.HasValue
                        ? await _bimDataProvider.GetByRenderInstanceIdAsync(selectedInstanceId.Value)
                        : null;
                    var bimElementId = bimElement?.Id ?? BimElement.Empty.Id;

                    BimGeometryList.HoveredBimElement = GetBimItemByElementId(bimElementId);

                    // Mirrors the selection case: hover effects are cleared in the background when
                    // a search is active and no item is hovered.
                    if (BimGeometryList.HoveredBimElement is null && !string.IsNullOrEmpty(BimGeometryList.SearchQuery))
                    {
                        Task.Run(ClearBimElementHighlight);
                    }

                    break;
                }
                case SelectionStatusChange.DESELECTED:
                {
                    // The default id makes SetBimDetailByIdAsync clear BimDetail without any
                    // provider call.
                    await SetBimDetailByIdAsync(default(BimElementId));
                    BimGeometryList.SelectedBimElement = null;
                    break;
                }
                default:
                    // Reaches SelectAsync uncaught, since this switch catches nothing outside the
                    // SELECTED branch.
                    throw new NotImplementedException();
            }
        }

        private HierarchicalBimItemViewModel GetBimItemByElementId(BimElementId id)
        {
            // Linear scan of leaf items only; returns the first match or null.
            return BimGeometryList.GetAllTerminalBimItems().FirstOrDefault(item => item.Id == id);
        }

        private async Task<IEnumerable<RendererInstanceId>> GetRendererInstanceIdsAsync(
            IEnumerable<BimElementItemData> bimElementItemData)
        {
            // One awaited provider call per element, in input order; duplicate instances across
            // elements are kept.
            var rendererInstanceIds = new List<RendererInstanceId>();

            foreach (var bimElementData in bimElementItemData)
            {
                var ids = await _bimDataProvider.GetInstancesByElementIdAsync(bimElementData.Id);
                rendererInstanceIds.AddRange(ids);
            }

            return rendererInstanceIds;
        }

        private void HandleSelectionError(Exception ex)
        {
            // Uses a generic message with the panel title when the exception offers no
            // user-friendly text.
            _interactionProvider.RequestAcknowledgment(Eltador.Localization.Bim.ModusTitle,
                ex.GetUserFriendlyMessage() ??
                string.Format(Miscellaneous.Generic_OperationError_Body, Eltador.Localization.Bim.ModusTitle),
                DialogSeverity.Error);
        }

        private async Task HighlightBimElementInRendererAsync(IEnumerable<BimElementItemData> bimElementsData)
        {
            var idsToHighlight = await GetRendererInstanceIdsAsync(bimElementsData);

            using (var scope = _instance.BeginApiScope())
            {
                // Without a selection API nothing is highlighted and no error is raised.
                if (!scope.TryGetSelectionApi(out var selectionApi))
                {
                    return;
                }

                foreach (var rendererId in idsToHighlight)
                {
                    selectionApi.ActivateHoverEffect(rendererId.ModelId, rendererId.InstanceId);
                }
            }
        }

        /// <summary>
        /// Called via Task.Run, so it runs off the UI thread; it does nothing when the selection
        /// API is unavailable.
        /// </summary>
        private void ClearBimElementHighlight()
        {
            using (var scope = _instance.BeginApiScope())
            {
                if (!scope.TryGetSelectionApi(out var selectionApi))
                {
                    return;
                }

                selectionApi.DeactivateAllHoverEffects();
            }
        }

        private void ClearBimElementSelection()
        {
            using (var scope = _instance.BeginApiScope())
            {
                if (!scope.TryGetSelectionApi(out var selectionApi))
                {
                    return;
                }

                selectionApi.DeactivateAllSelectionEffects();
            }
        }

        /// <summary>
        /// Three cases: the default id clears the detail, the Empty id shows an empty detail
        /// without lookup, and any other id takes its name from the active view's elements, falling
        /// back to the Empty name when absent.
        /// </summary>
        private async Task SetBimDetailByIdAsync(BimElementId id)
        {
            if (id == default(BimElementId))
            {
                BimDetail = null;
                return;
            }

            if (id == BimElement.Empty.Id)
            {
                await SetupBimDetailAsync(id, BimElement.Empty.Name);
                return;
            }

            var elementBimInfos = await _bimDataProvider.GetBimElementsOfActiveViewAsync();

            var bimElement = elementBimInfos.FirstOrDefault(be => be.Id == id) ?? BimElement.Empty;

            await SetupBimDetailAsync(id, bimElement.Name);
        }

        private async Task SetupBimDetailAsync(BimElementId id, string elementName)
        {
            // The Empty id skips the provider and yields no entries.
            var bimInfos = id == BimElement.Empty.Id
                ? Array.Empty<BimInfo>()
                : await _bimDataProvider.GetByIdAsync(id);

            // The setter detaches the previous detail's exit handler before wiring this one.
            BimDetail = new BimElementDetailViewModel(bimInfos, elementName);
        }

        ~BimPanelViewModel()
        {
            // Does nothing in effect, because all cleanup sits behind disposing == true.
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);

            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                _selectionState.GeometrySelectionChanged -= SelectionState_OnGeometrySelectionChanged;
                // Disposes the injected list too, so this view model is treated as its owner.
                BimGeometryList.Dispose();
            }
        }
    }
}

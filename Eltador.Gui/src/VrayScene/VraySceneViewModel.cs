/*
 * Builds the list of view items for every valid open document and rebuilds it whenever documents
 * or views are opened, closed, renamed, added or removed, or access changes. A rebuild clears
 * Views, collects views sorted by document name and then by view name, and publishes them only if
 * no newer rebuild has started. Item models are cached per view, so state such as IsSelected
 * survives rebuilds. Changes to a single view only notify its cached item.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using Eltador.Cad.Documents;
using Eltador.Cad.Views;
using Eltador.Comparers;
using Eltador.EltadorSettings.Localization;
using Eltador.Gui.Screenshot;
using Eltador.ViewManagement;

namespace Eltador.Gui.VrayScene
{
    public class VraySceneViewModel : ObservableObject, IDisposable
    {
        private readonly IEltadorViewDataManager _eltadorViewDataManager;
        private readonly ILanguagesProvider _languagesProvider;
        private readonly ICadDocuments _documents;
        private readonly ICadViews _cadViews;
        private bool _isDisposed;
        /// <summary>
        /// Incremented at the start of each refresh and compared after the awaits to detect a newer
        /// refresh.
        /// </summary>
        private int _refreshVersion;

        private readonly Dictionary<ICadView, ViewItemRenderingViewModel> _viewCache = new Dictionary<ICadView, ViewItemRenderingViewModel>();
        private IReadOnlyCollection<ViewItemRenderingViewModel> _views;

        public IReadOnlyCollection<ViewItemRenderingViewModel> Views
        {
            get => _views;
            private set => SetProperty(ref _views, value);
        }

        /// <summary>
        /// The latest refresh; each refresh event replaces it. The dialog and factory pump the
        /// dispatcher until it completes.
        /// </summary>
        public Task ViewUpdateTask { get; private set; }

        public VraySceneViewModel(IEltadorViewDataManager eltadorViewDataManager,
                                  ILanguagesProvider languagesProvider,
                                  ICadDocuments documents,
                                  ICadViews cadViews)
        {
            _eltadorViewDataManager = eltadorViewDataManager;
            _languagesProvider = languagesProvider;
            _documents = documents;
            _cadViews = cadViews;

            // Weak subscriptions, so the document and view sources do not keep this view model
            // alive; Dispose does not remove them.
            WeakEventManager<ICadDocuments, DocumentAccessChangedEventArgs>.AddHandler(_documents, nameof(ICadDocuments.DocumentAccessChanged), OnRefreshViewListEvent);
            WeakEventManager<ICadDocuments, DocumentOpenedEventArgs>.AddHandler(_documents, nameof(ICadDocuments.DocumentOpened), OnRefreshViewListEvent);
            WeakEventManager<ICadDocuments, DocumentRenamedEventArgs>.AddHandler(_documents, nameof(ICadDocuments.DocumentRenamed), OnRefreshViewListEvent);
            WeakEventManager<ICadDocuments, DocumentClosedEventArgs>.AddHandler(_documents, nameof(ICadDocuments.DocumentClosed), OnRefreshViewListEvent);

            WeakEventManager<ICadViews, ViewAddedEventArgs>.AddHandler(_cadViews, nameof(ICadViews.ViewAdded), OnRefreshViewListEvent);
            WeakEventManager<ICadViews, ViewChangedEventArgs>.AddHandler(cadViews, nameof(ICadViews.ViewChanged), CadViews_OnViewChanged);
            WeakEventManager<ICadViews, ViewRemovedEventArgs>.AddHandler(_cadViews, nameof(ICadViews.ViewRemoved), OnRefreshViewListEvent);

            ViewUpdateTask = RefreshViewListAsync();
        }

        private void OnRefreshViewListEvent(object sender, AsyncEventArgs e)
        {
            ViewUpdateTask = RefreshViewListAsync();
            e.AddAwaitedTask(ViewUpdateTask);
        }

        private void CadViews_OnViewChanged(object sender, ViewChangedEventArgs e)
        {
            if (_isDisposed)
            {
                return;
            }

            // Views not yet in the cache are ignored until the next refresh creates their items.
            if (_viewCache.TryGetValue(e.View, out var viewModel))
            {
                viewModel.OnChanged();
            }
        }

        private async Task RefreshViewListAsync()
        {
            if (_isDisposed)
            {
                return;
            }

            // The dialog treats null as "refreshing" and does not close on it.
            Views = null;
            var version = ++_refreshVersion;

            var result = new List<ViewItemRenderingViewModel>();
            var comparer = new AlphaNumericalComparer(_languagesProvider.ActiveLanguage);

            foreach (var document in _documents.GetAllDocuments().Where(d => d.IsValid()).OrderBy(d => d.Name, comparer))
            {
                // Each await can interleave with other refreshes started by events during the
                // wait.
                foreach (var view in (await _cadViews.GetAllViewsAsync(document)).OrderBy(s => s.Name, comparer))
                {
                    // Favorite, settings-link and sun-position flags are read only when the item
                    // is first created, not on later refreshes.
                    if (!_viewCache.TryGetValue(view, out var viewModel))
                    {
                        viewModel = new ViewItemRenderingViewModel
                        (
                            view,
                            _eltadorViewDataManager.IsFavoriteView(view),
                            _eltadorViewDataManager.IsLinkedToSettings(view),
                            _eltadorViewDataManager.HasExplicitSunPosition(view)
                        );
                        _viewCache[view] = viewModel;
                    }

                    result.Add(viewModel);
                }
            }

            // For example, refresh A takes version 1, and an event during its await starts refresh
            // B with version 2. When A resumes, 1 != 2, so it returns and leaves Views to B.
            if (version != _refreshVersion)
            {
                return;
            }

            Views = result;
        }

        public void Dispose()
        {
            // Checked at refresh start and in CadViews_OnViewChanged; a refresh already past that
            // check still runs to completion.
            _isDisposed = true;
        }
    }
}

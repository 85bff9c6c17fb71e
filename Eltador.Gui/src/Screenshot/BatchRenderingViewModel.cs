/*
 * Builds the list of CAD views offered for batch rendering and exposes one general setting for
 * exporting view geometry. Valid documents are sorted by name with the active language's
 * alphanumeric comparer, and each document's views are sorted the same way, so the list comes out
 * grouped by document. The constructor subscribes weakly to document and view events and starts
 * the first rebuild. Document changes and view additions or removals rebuild the whole list, while
 * a view change only notifies its cached item. Item view models are cached per view, and a version
 * counter lets only the newest rebuild publish its result.
 */
using Eltador.Cad.Documents;
using Eltador.Cad.Views;
using Eltador.Comparers;
using Eltador.EltadorSettings;
using Eltador.EltadorSettings.Localization;
using static Eltador.EltadorSettings.Setting;
using Eltador.Screenshot;
using Eltador.ViewManagement;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;

namespace Eltador.Gui.Screenshot
{
    public class BatchRenderingViewModel : ObservableObject, IDisposable
    {
        private readonly IEltadorViewDataManager _eltadorViewDataManager;
        private readonly ILanguagesProvider _languagesProvider;
        private readonly ISettingsDataProvider _settingsDataProvider;
        private readonly ViewExportHelper _viewExportHelper;
        private readonly ICadDocuments _documents;
        private readonly ICadViews _cadViews;
        private bool _isDisposed;
        /// <summary>
        /// Incremented at the start of every rebuild; a rebuild whose captured number no longer
        /// matches after its awaits throws its list away.
        /// </summary>
        private int _refreshVersion;
        private IReadOnlyCollection<ViewItemRenderingViewModel> _views;
        /// <summary>
        /// Read from the helper on each access; no change notification is raised for it here.
        /// </summary>
        public bool IsViewGeometryExportConfigurable => _viewExportHelper.IsViewGeometryExportConfigurable;

        public IReadOnlyCollection<ViewItemRenderingViewModel> Views
        {
            get => _views;
            // SetProperty raises the change notice; the value is null while a rebuild is running.
            private set => SetProperty(ref _views, value);
        }

        public bool ExportViewGeometryWithinSameProject
        {
            // Read from the current settings on every get, so it always reflects the stored value
            // rather than a local copy.
            get => _settingsDataProvider.CurrentSettingsData.GetValue<ExportViewGeometryWithinSameProject, bool>();
            // The setter raises no notice itself; the UI learns of the change through
            // OnSettingChanged once the settings object reports it.
            set => UpdateGeometrySettings<ExportViewGeometryWithinSameProject, bool>(value);
        }

        /// <summary>
        /// Replaced by every rebuild, so awaiting it waits only for the most recently started
        /// refresh.
        /// </summary>
        public Task ViewUpdateTask { get; private set; }

        public BatchRenderingType BatchRenderingType { get; internal set; }

        /// <summary>
        /// Keeps item view models across rebuilds, so an item's selection state survives a refresh.
        /// </summary>
        private readonly Dictionary<ICadView, ViewItemRenderingViewModel> _viewCache = new Dictionary<ICadView, ViewItemRenderingViewModel>();
        private readonly object _settingsSync = new object();

        public BatchRenderingViewModel(IEltadorViewDataManager eltadorViewDataManager, ILanguagesProvider languagesProvider, ISettingsDataProvider settingsDataProvider, ViewExportHelper viewExportHelper, ICadDocuments documents, ICadViews cadViews)
        {
            _eltadorViewDataManager = eltadorViewDataManager;
            _languagesProvider = languagesProvider;
            _settingsDataProvider = settingsDataProvider;
            _viewExportHelper = viewExportHelper;
            _documents = documents;
            _cadViews = cadViews;

            // Weak subscriptions keep the providers from holding this view model alive; Dispose
            // only sets a flag and does not unsubscribe.
            WeakEventManager<ObservableSettingsData, SettingChangedEventArgs>.AddHandler(_settingsDataProvider.CurrentSettingsData, nameof(ObservableSettingsData.SettingChanged), OnSettingChanged);
            WeakEventManager<ICadDocuments, DocumentAccessChangedEventArgs>.AddHandler(_documents, nameof(ICadDocuments.DocumentAccessChanged), OnRefreshViewListEvent);
            WeakEventManager<ICadDocuments, DocumentOpenedEventArgs>.AddHandler(_documents, nameof(ICadDocuments.DocumentOpened), OnRefreshViewListEvent);
            WeakEventManager<ICadDocuments, DocumentRenamedEventArgs>.AddHandler(_documents, nameof(ICadDocuments.DocumentRenamed), OnRefreshViewListEvent);
            WeakEventManager<ICadDocuments, DocumentClosedEventArgs>.AddHandler(_documents, nameof(ICadDocuments.DocumentClosed), OnRefreshViewListEvent);
            WeakEventManager<ICadViews, ViewAddedEventArgs>.AddHandler(_cadViews, nameof(ICadViews.ViewAdded), OnRefreshViewListEvent);
            // A view change does not rebuild the list; CadViews_OnViewChanged only refreshes the
            // matching item's name.
            WeakEventManager<ICadViews, ViewChangedEventArgs>.AddHandler(cadViews, nameof(ICadViews.ViewChanged), CadViews_OnViewChanged);
            WeakEventManager<ICadViews, ViewRemovedEventArgs>.AddHandler(_cadViews, nameof(ICadViews.ViewRemoved), OnRefreshViewListEvent);

            // Started without awaiting; callers that need the populated list await ViewUpdateTask.
            ViewUpdateTask = RefreshViewListAsync();
        }

        private void OnRefreshViewListEvent(object sender, AsyncEventArgs e)
        {
            ViewUpdateTask = RefreshViewListAsync();
            // Hands the rebuild to the event args so whoever raised the event can wait for the
            // list to be refreshed.
            e.AddAwaitedTask(ViewUpdateTask);
        }

        private void CadViews_OnViewChanged(object sender, ViewChangedEventArgs e)
        {
            if (_isDisposed)
                return;

            // Views not yet in the cache have no item on screen, so their changes are ignored.
            if (_viewCache.TryGetValue(e.View, out var item))
                item.OnChanged();
        }

        private async Task RefreshViewListAsync()
        {
            if (_isDisposed)
                return;

            // Example: rebuild A takes version 1 and awaits a document's views; an event starts
            // rebuild B with version 2; when A resumes and finishes, 1 differs from 2, so only B
            // sets Views.
            var version = ++_refreshVersion;

            // The list is cleared at once, so the UI shows no views until this rebuild, or a newer
            // one, publishes.
            Views = null;
            var updatedViews = new List<ViewItemRenderingViewModel>();
            var languageComparer = new AlphaNumericalComparer(_languagesProvider.ActiveLanguage);
            var allDocuments = _documents.GetAllDocuments();

            foreach (var document in allDocuments.Where(d => d.IsValid()).OrderBy(d => d.Name, languageComparer))
            {
                // Documents are read one after another, and other events can start a newer rebuild
                // during each await.
                var docViews = await _cadViews.GetAllViewsAsync(document);

                foreach (var cadView in docViews.OrderBy(s => s.Name, languageComparer))
                {
                    // A reused item keeps the favorite, preset-link and sun flags it was created
                    // with; they are not recomputed on later rebuilds.
                    if (!_viewCache.TryGetValue(cadView, out var item))
                    {
                        item = new ViewItemRenderingViewModel(
                            cadView,
                            _eltadorViewDataManager.IsFavoriteView(cadView),
                            _eltadorViewDataManager.IsLinkedToSettings(cadView),
                            _eltadorViewDataManager.HasExplicitSunPosition(cadView));
                        _viewCache[cadView] = item;
                    }

                    updatedViews.Add(item);
                }
            }

            // A newer rebuild started meanwhile owns the list.
            if (version != _refreshVersion)
                return;

            Views = updatedViews;
        }

        private void OnSettingChanged(object sender, SettingChangedEventArgs e)
        {
            // Only this setting is forwarded to the UI; other setting changes are ignored.
            if (e.SettingType == typeof(ExportViewGeometryWithinSameProject))
                RaisePropertyChanged(nameof(ExportViewGeometryWithinSameProject));
        }

        private void UpdateGeometrySettings<TSetting, TValue>(TValue value) where TSetting : ISingleValueObject<TValue>
        {
            // An unchanged value returns early, so settings are neither written nor saved.
            if (value.Equals(_settingsDataProvider.CurrentSettingsData.GetValue<TSetting, TValue>()))
                return;

            // The lock keeps each write-and-save pair together when several threads set values.
            lock (_settingsSync)
            {
                _settingsDataProvider.CurrentSettingsData.SetValue<TSetting, TValue>(value);
                _settingsDataProvider.SaveGeneralSettings();
            }
        }

        public void Dispose()
        {
            // Only the flag is set; a rebuild that already passed its check still runs on and can
            // publish its list.
            _isDisposed = true;
        }
    }
}

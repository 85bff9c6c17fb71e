/*
 * Shows a grouped, searchable list of CAD views and exports whichever view the user selects. The
 * aggregator supplies the grouped hierarchy. Each time it raises PropertyChanged, the list is
 * replaced and the previous selection is looked up again by project name and view name. Setting
 * QueryText passes the query to the aggregator, and setting SelectedItem to an item starts an
 * asynchronous export. One setting is exposed as a bindable property that is saved on every
 * change. A single lock covers selection changes and setting writes.
 */
namespace Eltador.Gui.ViewManagement.Cad
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using System.Windows;
    using Eltador.Cad.Views;
    using Eltador.EltadorSettings;
    using static Eltador.EltadorSettings.Setting;
    using Eltador.Gui.Grouping;
    using Eltador.Localization;
    using Eltador.ViewManagement;

    public class ViewListViewModel : ObservableObject, IDisposable
    {
        private readonly IViewListProvider _viewListProvider;

        private readonly IViewExportManager _viewExportManager;

        private readonly IViewListViewModelsAggregator _viewsViewModelAggregator;

        private readonly ILogger _logger;

        private readonly ISettingsDataProvider _settingsDataProvider;

        private bool _hasPendingActivities;

        private string _queryText;

        private IReadOnlyCollection<GroupViewGroupItem> _viewsInDocument;

        private GroupViewItem _selectedItem;

        public string ViewTooltip => string.Format(Eltador.Localization.ViewManagement.CadViews_Tooltip_Body, _viewListProvider.HostAppSpecificNameForView);

        private readonly object _lock = new object();

        public ViewListViewModel(
          IViewListProvider viewListProvider,
          IViewListViewModelsAggregator viewsViewModelAggregator,
          IViewExportManager viewExportManager,
          ISettingsDataProvider settingsDataProvider,
          ILogger logger)
        {
            _viewListProvider = viewListProvider;
            _viewExportManager = viewExportManager;
            _viewsViewModelAggregator = viewsViewModelAggregator;
            _settingsDataProvider = settingsDataProvider;
            _logger = logger;
            _viewsViewModelAggregator.PropertyChanged += ViewsViewModelAggregator_OnPropertyChanged;
            // The settings object holds this handler only weakly, so it does not keep the view
            // model alive, and Dispose does not unsubscribe it.
            WeakEventManager<ObservableSettingsData, SettingChangedEventArgs>.AddHandler(_settingsDataProvider.CurrentSettingsData, "SettingChanged", OnSettingChanged);
            // Fills ViewsInDocuments once at construction; SelectedItem is still null here, so
            // UpdateViews returns straight after the assignment.
            UpdateViews();
        }

        private void ViewsViewModelAggregator_OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            UpdateViews();
        }

        private void UpdateViews()
        {
            ViewsInDocuments = _viewsViewModelAggregator.AggregateHierarchy;
            if (SelectedItem == null) { return; }

            //update selection if the same view is also present in new selection
            ViewListItemViewModel selectedViewModel = (ViewListItemViewModel)SelectedItem.Value;
            SelectViewItem(selectedViewModel);
        }

        public bool HasPendingActivities
        {
            get => _hasPendingActivities;
            set => SetProperty(ref _hasPendingActivities, value);
        }

        public string QueryText
        {
            get => _queryText;
            set
            {
                // SetProperty returns true only for a changed value, so assigning the same query
                // text does not run the search again.
                if (SetProperty(ref _queryText, value))
                {
                    _viewsViewModelAggregator.ApplySearchQuery(QueryText);
                }
            }
        }

        public IReadOnlyCollection<GroupViewGroupItem> ViewsInDocuments
        {
            get => _viewsInDocument;
            set => SetProperty(ref _viewsInDocument, value);
        }

        public GroupViewItem SelectedItem
        {
            get => _selectedItem;
            set
            {
                // This lock is shared with SelectViewItem and UpdateGeometrySettings; C# locks are
                // reentrant, so SelectViewItem can assign SelectedItem while already holding it.
                lock (_lock)
                {
                    if (!SetProperty(ref _selectedItem, value)) return;
                    // Clearing the selection exports nothing. Because UpdateViews reselects
                    // through this setter, any reselected item that SetProperty counts as a change
                    // is exported again.
                    if (_selectedItem != null)
                    {
                        var viewModel = (ViewListItemViewModel)SelectedItem.Value;
                        SelectView(viewModel.View);
                    }
                }
            }
        }

        public bool ExportViewGeometryWithinSameProject
        {
            // Read from the current settings data on every get; nothing is cached in this class.
            get { return _settingsDataProvider.CurrentSettingsData.GetValue<ExportViewGeometryWithinSameProject, bool>(); }
            set { UpdateGeometrySettings<ExportViewGeometryWithinSameProject, bool>(value); }
        }

        private void OnSettingChanged(object sender, SettingChangedEventArgs e)
        {
            // Only this setting type raises a notification; changes to other settings are ignored
            // here.
            if (e.SettingType == typeof(ExportViewGeometryWithinSameProject))
            {
                RaisePropertyChanged(nameof(ExportViewGeometryWithinSameProject));
            }
        }

        private void UpdateGeometrySettings<TSetting, TValue>(TValue value) where TSetting : ISingleValueObject<TValue>
        {
            // An unchanged value returns before taking the lock, so no write and no save happen.
            if (value.Equals(_settingsDataProvider.CurrentSettingsData.GetValue<TSetting, TValue>()))
            {
                return;
            }

            lock (_lock)
            {
                _settingsDataProvider.CurrentSettingsData.SetValue<TSetting, TValue>(value);
                _settingsDataProvider.SaveGeneralSettings();
            }
        }

        /// <summary>
        /// async void runs fire-and-forget, so the SelectedItem setter does not wait for the
        /// export. Catching here stops export failures from escaping an async void method, and logs
        /// them instead.
        /// </summary>
        private async void SelectView(ICadView view)
        {
            try
            {
                await _viewExportManager.ExportViewAsync(view);
            }
            catch (Exception ex)
            {
                _logger.LogException(ex, "The view could not be exported.");
            }
        }


        private void SelectViewItem(ViewListItemViewModel selectedViewModel)
        {
            lock (_lock)
            {
                if (SelectedItem != null)
                {
                    // The old item's highlight is cleared first, so it stays cleared even when no
                    // match is found below.
                    SelectedItem.IsSelected = false;
                }
                // Groups are matched by the string of their Value against the project name.
                // SingleOrDefault throws InvalidOperationException if two groups have the same
                // string. For example, with groups "A" and "B" and project "B", group B is chosen.
                var aggregatedCadViews = ViewsInDocuments.SingleOrDefault(x => x.Value.ToString() == selectedViewModel.ProjectName);
                if (aggregatedCadViews == null)
                {
                    SelectedItem = null;
                    return;
                }

                foreach (var projectView in aggregatedCadViews.Items)
                {
                    // Within the group, matching is by Name only, and the first item with that
                    // name wins.
                    if (((ViewListItemViewModel)projectView.Value).Name != selectedViewModel.Name) continue;

                    // This goes through the SelectedItem setter, which starts an export for the
                    // new item.
                    SelectedItem = projectView;
                    SelectedItem.IsSelected = true;
                    return;
                }

                SelectedItem = null;
            }

        }

        #region IDisposable implementation

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        ~ViewListViewModel()
        {
            Dispose(false);
        }

        /// <summary>
        /// Managed cleanup happens only on the disposing path. This view model disposes the
        /// aggregator it was given, so the aggregator must not be used after this runs.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                _viewsViewModelAggregator.PropertyChanged -= ViewsViewModelAggregator_OnPropertyChanged;
                _viewsViewModelAggregator.Dispose();
            }
        }

        #endregion IDisposable implementation
    }
}

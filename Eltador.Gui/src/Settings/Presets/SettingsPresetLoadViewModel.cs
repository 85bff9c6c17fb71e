/*
 * Lets the user pick a settings preset from the aggregator's list, including the default, and load
 * it, with a way to put the earlier local settings back. The constructor subscribes to the
 * aggregator's preset list and fills SettingsInDocuments at once. It also snapshots the current
 * local settings before any preset can be applied. Choosing a non-null item runs
 * LoadSelectedPreset, and RestorePreviousSettings reapplies the snapshot only when _presetLoaded
 * is set.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Timers;
using Eltador.EltadorSettings;
using Eltador.Gui.Grouping;
using Eltador.Utils.Concurrency;

namespace Eltador.Gui.Settings.Presets
{
    public partial class SettingsPresetLoadViewModel : ViewModelBase
    {
        private readonly SettingsPresetAggregator _settingsPresetAggregator;
        private readonly ISettingsDataProvider _settingsDataProvider;
        private readonly IInstance _instance;
        private readonly ILogger _logger;
        /// <summary>
        /// Local-origin settings captured once in the constructor, before any selection can load a
        /// preset.
        /// </summary>
        private readonly SettingsData _previousSettings;
        private readonly Timer _presetLoadTimer;
        private GroupViewItem _selectedItem;
        private bool _loadingPreset;
        private bool _presetLoaded;

        public SettingsPresetLoadViewModel(SettingsPresetAggregator settingsPresetAggregator,
            ISettingsDataProvider settingsDataProvider,
            IInstance instance, ILogger logger)
        {
            _settingsPresetAggregator = settingsPresetAggregator;
            _settingsDataProvider = settingsDataProvider;
            _instance = instance;
            _logger = logger;

            // The weak event manager keeps the aggregator from holding this view model alive
            // through the subscription.
            PropertyChangedEventManager.AddHandler(_settingsPresetAggregator,
                OnSettingsPresetsChanged, nameof(SettingsPresetAggregator.SettingsPresetsWithDefault));
            // Called directly with null arguments so the list is filled before the first change
            // notification.
            OnSettingsPresetsChanged(null, null);

            _previousSettings = settingsDataProvider.CurrentSettingsData.Get(SettingsOrigin.Local).SettingsData;

            _presetLoadTimer = new Timer(500);
            // Clears the loading flag each time the 500 ms interval elapses.
            _presetLoadTimer.Elapsed += (a, b) => { LoadingPreset = false; };
        }

        public IReadOnlyCollection<GroupViewItem> SettingsInDocuments { get; private set; }

        public bool LoadingPreset
        {
            get { return _loadingPreset; }
            set { SetField(ref _loadingPreset, value); }
        }

        public GroupViewItem SelectedItem
        {
            get { return _selectedItem; }
            set
            {
                // The load runs only when the selection really changes to a non-null item, so
                // clearing the selection or setting the same item loads nothing.
                if(SetField(ref _selectedItem, value))
                    if(SelectedItem != null)
                        LoadSelectedPreset();
            }
        }

        public void RestorePreviousSettings()
        {
            // Without a loaded preset there is nothing to undo, so the snapshot is not applied.
            if(!_presetLoaded)
                return;
            var errors = _settingsDataProvider.ApplySettingsData(_previousSettings,
                SettingsOrigin.Local);
        }



        private void OnSettingsPresetsChanged(object sender, PropertyChangedEventArgs e)
        {
            SettingsInDocuments =
                new System.Collections.ObjectModel.ObservableCollection<GroupViewItem>(
                    _settingsPresetAggregator.SettingsPresetsWithDefault);
            // SettingsInDocuments is an auto-property, so the change has to be announced by hand.
            OnPropertyChanged(nameof (SettingsInDocuments));
        }
    }
}

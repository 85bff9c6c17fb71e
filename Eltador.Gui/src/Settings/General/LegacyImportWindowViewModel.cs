/*
 * Backs the legacy-import dialog. It lists legacy settings entries once at construction and tracks
 * the selected one. On import it converts that entry's legacy data into current settings and loads
 * them as a user change. Closing goes through the WindowClose action that the window assigns.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Input;
using Eltador.EltadorSettings;
using Eltador.EltadorSettings.Legacy;

namespace Eltador.Gui.Settings.General
{
    public class LegacyImportWindowViewModel : ViewModelBase
    {
        private readonly ILegacySettingsManager _legacySettingsManager;
        private readonly ILegacySettingsImporter _legacySettingsImporter;
        private readonly ISettingsDataProvider _settingsDataProvider;

        private LegacySettingsEntryViewModel _selectedLegacySetting;

        /// <summary>
        /// This is assigned by the window, and the null-conditional invoke in ImportSelected lets
        /// an import finish even when it is unset.
        /// </summary>
        public Action WindowClose;

        public LegacyImportWindowViewModel(
            ILegacySettingsManager legacySettingsManager, 
            ILegacySettingsImporter legacySettingsImporter, 
            ISettingsDataProvider settingsDataProvider)
        {
            _legacySettingsManager = legacySettingsManager;
            _legacySettingsImporter = legacySettingsImporter;
            _settingsDataProvider = settingsDataProvider;
            // The entries are a snapshot taken at construction and are not refreshed in this
            // class.
            LegacySettingItems = new ObservableCollection<LegacySettingsEntryViewModel>(_legacySettingsManager.GetSettings());

            // The parameter is ignored, and importing is only possible while an entry is selected.
            ImportCommand = new RelayCommand(_ => ImportSelected(), _ => SelectedLegacySetting != null);
        }

        public ObservableCollection<LegacySettingsEntryViewModel> LegacySettingItems { get; }

        public LegacySettingsEntryViewModel SelectedLegacySetting
        {
            get => _selectedLegacySetting;
            set
            {
                SetField(ref _selectedLegacySetting, value);
                // Announces a change to ImportCommand, because whether it can run depends on the
                // selection.
                RaisePropertyChanged(nameof(ImportCommand));
            }
        }

        public ICommand ImportCommand { get; }

        private void ImportSelected()
        {
            var legacySettingsData = _legacySettingsManager.GetLegacySettings(SelectedLegacySetting);
            var modernSettingsData = _legacySettingsImporter.Import(legacySettingsData);
            // Every type key in the imported data is passed as the set of changed types.
            _settingsDataProvider.LoadSettings(SettingsChangeType.User, modernSettingsData, new HashSet<Type>(modernSettingsData.AllData.Keys));
            WindowClose?.Invoke();
        }
    }
}

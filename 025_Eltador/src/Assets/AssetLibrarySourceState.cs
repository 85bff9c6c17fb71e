using System;
using System.Linq;
using Eltador.AssetsModernApi;
using Eltador.EltadorSettings;
using static Eltador.EltadorSettings.Setting;

namespace Eltador.Assets
{
    /// <summary>
    /// Follows the asset library settings: a change of the offline assets settings changes the
    /// <see cref="AssetSourceType.REMOTE"/> source, a change of the local assets directory the
    /// <see cref="AssetSourceType.LOCAL"/> source.
    /// </summary>
    public class AssetLibrarySourceState : ObservableObject, IAssetLibrarySourceState
    {
        private readonly SettingsDataProvider _settingsDataProvider;
        private readonly ILocalAssetSourceFactory _localAssetSourceFactory;

        public AssetLibrarySourceState(SettingsDataProvider settingsDataProvider, ILocalAssetSourceFactory localAssetSourceFactory)
        {
            _settingsDataProvider = settingsDataProvider;
            _localAssetSourceFactory = localAssetSourceFactory;
            _settingsDataProvider.SettingsDataChanged += OnSettingsDataChanged;
        }

        /// <summary>
        /// No setting locks the source configuration.
        /// </summary>
        public bool CanChangeAssetLibrarySourceConfiguration => true;

        /// <summary>
        /// Offline assets are on and their directory holds legacy definition files.
        /// </summary>
        public bool UseLegacyOfflineAssets =>
            _settingsDataProvider.CurrentSettingsData.GetValue<UseOfflineAssets, bool>()
            && _localAssetSourceFactory.IsLegacyAssetDirectory(
                _settingsDataProvider.CurrentSettingsData.GetValue<OfflineAssetsDirectory, string>());

        public event EventHandler<AssetSourceEventArgs> LibrarySourceConfigurationChanged;

        private void OnSettingsDataChanged(object sender, SettingsChangedEventArgs e)
        {
            if (e.ChangedSettings.Contains(typeof(UseOfflineAssets)) || e.ChangedSettings.Contains(typeof(OfflineAssetsDirectory)))
            {
                RaisePropertyChanged(nameof(UseLegacyOfflineAssets));
                LibrarySourceConfigurationChanged?.Invoke(this, new AssetSourceEventArgs(AssetSourceType.REMOTE));
            }

            if (e.ChangedSettings.Contains(typeof(LocalAssetsDirectory)))
            {
                LibrarySourceConfigurationChanged?.Invoke(this, new AssetSourceEventArgs(AssetSourceType.LOCAL));
            }
        }
    }
}

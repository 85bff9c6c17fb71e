using System;
using System.Linq;
using Eltador.Assets.Placement;
using Eltador.AssetsModernApi;
using Eltador.EltadorSettings;
using Eltador.RendererAssetLibrary;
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
        private bool _hasPendingAssetChanges;
        private bool _isPlacingAsset;

        public AssetLibrarySourceState(SettingsDataProvider settingsDataProvider, ILocalAssetSourceFactory localAssetSourceFactory)
        {
            _settingsDataProvider = settingsDataProvider;
            _localAssetSourceFactory = localAssetSourceFactory;
            _settingsDataProvider.SettingsDataChanged += OnSettingsDataChanged;
        }

        /// <summary>
        /// Not while an asset is being placed or placed assets wait to be applied: they refer to the current sources.
        /// </summary>
        public bool CanChangeAssetLibrarySourceConfiguration => !_hasPendingAssetChanges && !_isPlacingAsset;

        /// <summary>
        /// Follows the pending changes of the renderer's asset interaction.
        /// </summary>
        public class LinkToRendererAssetInteractionController
        {
            public LinkToRendererAssetInteractionController(AssetLibrarySourceState assetLibrarySourceState,
                IRendererAssetInteractionController rendererAssetInteractionController)
            {
                rendererAssetInteractionController.PropertyChanged += (_, e) =>
                {
                    if (e.PropertyName == nameof(IRendererAssetInteractionController.HasPendingChanges))
                    {
                        assetLibrarySourceState._hasPendingAssetChanges = rendererAssetInteractionController.HasPendingChanges;
                        assetLibrarySourceState.RaisePropertyChanged(nameof(CanChangeAssetLibrarySourceConfiguration));
                    }
                };
            }
        }

        /// <summary>
        /// Follows the asset placements from their start to their end.
        /// </summary>
        public class LinkToAssetPlacementController
        {
            public LinkToAssetPlacementController(AssetLibrarySourceState assetLibrarySourceState, IAssetPlacementController assetPlacementController)
            {
                assetPlacementController.AssetPlacementStarted += (_, _) => assetLibrarySourceState.SetIsPlacingAsset(true);
                assetPlacementController.AssetPlacementEnded += (_, _) => assetLibrarySourceState.SetIsPlacingAsset(false);
            }
        }

        private void SetIsPlacingAsset(bool isPlacingAsset)
        {
            _isPlacingAsset = isPlacingAsset;
            RaisePropertyChanged(nameof(CanChangeAssetLibrarySourceConfiguration));
        }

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

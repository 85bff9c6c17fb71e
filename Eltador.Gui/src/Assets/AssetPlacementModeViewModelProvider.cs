using System.Collections.Generic;
using System.Linq;
using Eltador.Assets.Placement;

namespace Eltador.Gui.Assets
{
    /// <summary>
    /// Offers the placement modes of the host for choice. A host with fewer than two modes offers no choice, so no view
    /// models are given then and the asset is placed with the host's default mode.
    /// </summary>
    public class AssetPlacementModeViewModelProvider : IAssetPlacementModeViewModelProvider
    {
        private readonly IAssetPlacementModeProvider _assetPlacementModeProvider;

        public AssetPlacementModeViewModelProvider(IAssetPlacementModeProvider assetPlacementModeProvider)
        {
            _assetPlacementModeProvider = assetPlacementModeProvider;
        }

        public bool TryGetPlacementModeViewModels(out IList<AssetPlacementModeViewModel> viewModels)
        {
            var modes = _assetPlacementModeProvider.PlacementModes;
            if (modes == null || modes.Count < 2)
            {
                viewModels = null;
                return false;
            }

            viewModels = modes.Select(mode => new AssetPlacementModeViewModel
                {
                    Value = mode,
                    Text = mode.PlacementName,
                    IsDefault = mode == _assetPlacementModeProvider.DefaultPlacementMode
                })
                .ToList();
            return true;
        }
    }
}

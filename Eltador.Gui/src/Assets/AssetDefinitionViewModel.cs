using System;
using System.Collections.Generic;
using Eltador.Assets;

namespace Eltador.Gui.Assets
{
    /// <summary>
    /// An asset definition of a file-based source with the placement modes it can be placed with.
    /// </summary>
    public class AssetDefinitionViewModel : ObservableObject
    {
        private readonly IFavoritesManager _favoritesManager;

        public AssetDefinitionViewModel(Guid id, int revision, AssetSourceType assetSource,
            IAssetPlacementModeViewModelProvider assetPlacementModeProvider, IFavoritesManager favoritesManager)
        {
            Id = id;
            Revision = revision;
            AssetSource = assetSource;
            _favoritesManager = favoritesManager;
            // Null when the host offers no choice of placement modes.
            PlacementModes = assetPlacementModeProvider.TryGetPlacementModeViewModels(out var modes) ? modes : null;
        }

        public Guid Id { get; }

        public int Revision { get; }

        public AssetSourceType AssetSource { get; }

        public IList<AssetPlacementModeViewModel> PlacementModes { get; }

        public bool IsFavorite => _favoritesManager.IsFavorite(Id);
    }
}

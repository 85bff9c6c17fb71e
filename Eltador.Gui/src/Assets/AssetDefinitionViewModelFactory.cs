/*
 * Creates AssetDefinitionViewModel objects that share the two services injected into the factory,
 * so callers pass only each asset's id, revision and source; AssetDefinitionState holds two
 * init-only flags.
 */
using System;
using Eltador.Assets;

namespace Eltador.Gui.Assets {
	public readonly struct AssetDefinitionState {
		public Boolean IsNew { get; init; }
		public Boolean CanBeFavorite { get; init; }
	}

	public class AssetDefinitionViewModelFactory {
		private readonly IAssetPlacementModeViewModelProvider _assetPlacementModeProvider;
		private readonly IFavoritesManager _favoritesManager;

		public AssetDefinitionViewModelFactory ( IAssetPlacementModeViewModelProvider assetPlacementModeProvider, IFavoritesManager favoritesManager ) {
			_assetPlacementModeProvider = assetPlacementModeProvider;
			_favoritesManager = favoritesManager;
		}

		/// <summary>
		/// Returns a fresh view model on each call; nothing is cached.
		/// </summary>
		public AssetDefinitionViewModel BuildViewModel ( Guid id, Int32 revision, AssetSourceType assetSource ) {
			return new AssetDefinitionViewModel ( id,
				revision,
				assetSource,
				_assetPlacementModeProvider,
				_favoritesManager );
		}
	}
}

using System;
using System.Threading.Tasks;
using Eltador.Cad.Assets;
using Eltador.Localization;
using Eltador.Sketchup.SketchupApi.Sketchup;

namespace Eltador.Sketchup.Plugin
{
    /// <summary>
    /// Places an asset from the asset library in the active model: the asset's component definition is
    /// found (or created, as one undo step) and handed to SketchUp's own interactive component placement.
    /// </summary>
    public class AssetPlacementStrategy : IAssetPlacementStrategy
    {
        private readonly ICadDispatcher _cadDispatcher;
        private readonly ISketchup _sketchup;
        private readonly IEltadorAssetManager _assetManager;

        public AssetPlacementStrategy(ICadDispatcher cadDispatcher, ISketchup sketchup, IEltadorAssetManager assetManager)
        {
            _cadDispatcher = cadDispatcher;
            _sketchup = sketchup;
            _assetManager = assetManager;
        }

        public string DisplayName => string.Empty;

        public string PlacementMode => null;

        public event EventHandler<AssetPlacedEventArgs> AssetPlaced;

        /// <summary>
        /// An asset already placed once reuses its definition, so all its instances share one definition.
        /// </summary>
        public async Task<AssetPlacementResult> PlaceAssetAsync(PlaceableAsset asset, string parametricOptionsData)
        {
            await _cadDispatcher.InvokeAsync(() =>
            {
                var model = _sketchup.ActiveModel;
                if (!_assetManager.TryGetAssetComponentDefinition(model, asset, out var definition))
                {
                    definition = model.RunOperation(SketchUp.Assets_Placement_CreateDefinition_HelpText,
                        () => _assetManager.CreateAssetComponentDefinition(model, asset));
                }
                model.PlaceComponent(definition, false);
            });

            AssetPlaced?.Invoke(this, new AssetPlacedEventArgs { AssetId = asset.Id, AssetSource = asset.AssetSource, Strategy = this });
            return AssetPlacementResult.CreateSucceeded(true);
        }
    }
}

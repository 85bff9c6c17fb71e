/*
 * Builds asset view models from two kinds of source. One is an AssetResponse from the modern
 * query: its variants are sorted, its texts are resolved through the query executor, and one
 * static-data object is shared by all variants. The other is an AssetDefinition from a file-based
 * source, which gives one variant. A third builder makes a placeholder for a variant that cannot
 * be resolved. Every variant gets the favourites manager, and newness is looked up once per asset.
 */
using System;
using System.Linq;
using Eltador.AssetDeployment.Dtos.Assets;
using Eltador.AssetDeployment.Dtos.Legacy;
using Eltador.Assets;
using Eltador.AssetsModernApi;
using Eltador.Content;
using AssetSourceType = Eltador.Cad.Assets.AssetSourceType;

namespace Eltador.Gui.Assets
{
    /// <summary>
    /// Builds asset view models from the answers of the modern asset query and from asset definitions of the file-based
    /// sources; names are taken in the query language.
    /// </summary>
    public class AssetViewModelFactory
    {
        private readonly IFavoritesManager _favoritesManager;
        private readonly INewContentItemManager _newContentItemManager;
        private readonly IAssetQueryExecutor _assetQueryExecutor;

        public AssetViewModelFactory(IFavoritesManager favoritesManager, INewContentItemManager newContentItemManager, IAssetQueryExecutor assetQueryExecutor)
        {
            _favoritesManager = favoritesManager;
            _newContentItemManager = newContentItemManager;
            _assetQueryExecutor = assetQueryExecutor;
        }

        public AssetViewModel Generate(AssetSourceType source, AssetResponse asset)
        {
            // All variants of the asset share this one object, which holds the asset's thumbnail
            // and outline.
            var staticData = new AssetStaticData(asset.Thumbnail, asset.Outline);
            var description = _assetQueryExecutor.GetDisplayString(asset.Description);
            // Newness is looked up once by asset id and copied to every variant, so all variants
            // of an asset are new together or not at all.
            var isNew = _newContentItemManager.IsNew(ContentType.Asset, asset.Guid);

            // A null variant list gives an asset with no variants. Otherwise the variants are
            // sorted by Order, ascending.
            return new AssetViewModel
            {
                AssetId = asset.Guid,
                Revision = asset.Revision,
                Source = source,
                Name = _assetQueryExecutor.GetDisplayString(asset.Name),
                Description = description,
                State = asset.State,
                Variants = (asset.Variants ?? Array.Empty<AssetDeployment.Dtos.Variants.VariantResponse>())
                    .OrderBy(v => v.Order)
                    .Select(v => new VariantViewModel(_favoritesManager, staticData)
                    {
                        AssetId = asset.Guid,
                        VariantId = v.Guid,
                        Source = source,
                        // A variant without a name of its own is shown under the asset's name.
                        Name = _assetQueryExecutor.GetDisplayString(v.Name ?? asset.Name),
                        Description = description,
                        IsNew = isNew
                    })
                    .ToArray()
            };
        }

        /// <summary>
        /// A file-based asset has one variant, which carries the asset's id.
        /// </summary>
        public AssetViewModel Generate(AssetSourceType source, AssetDefinition definition)
        {
            var isNew = _newContentItemManager.IsNew(ContentType.Asset, definition.Id);

            // A file-based asset is always Production, and its Revision keeps the type's default.
            return new AssetViewModel
            {
                AssetId = definition.Id,
                Source = source,
                Name = definition.Name,
                Description = definition.Description,
                State = AssetState.Production,
                Variants = new[]
                {
                    new VariantViewModel(_favoritesManager, new AssetStaticData(definition.PreviewImage, definition.Outline))
                    {
                        // The variant id equals the asset id, so a lookup by variant id finds this
                        // asset.
                        AssetId = definition.Id,
                        VariantId = definition.Id,
                        Source = source,
                        Name = definition.Name,
                        Description = definition.Description,
                        IsNew = isNew
                    }
                }
            };
        }

        /// <summary>
        /// Stands for a placed variant that the library no longer returns: one nameless variant without data.
        /// </summary>
        public AssetViewModel GenerateUnknown(Guid variantId, AssetSourceType source)
        {
            // Only Source and the variant's id and source are set. AssetId, the name and the texts
            // keep their defaults, and the static data has neither an image nor an outline.
            return new AssetViewModel
            {
                Source = source,
                Variants = new[]
                {
                    new VariantViewModel(_favoritesManager, new AssetStaticData((byte[])null, null))
                    {
                        VariantId = variantId,
                        Source = source
                    }
                }
            };
        }
    }
}

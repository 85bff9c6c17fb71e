/*
 * Bundles one asset distribution result with pairs of placement definitions and their placeholder
 * models.
 */
using Eltador.RendererApi;
using System.Collections.Generic;

namespace Eltador.RendererAssetLibrary
{
    public record MultiAssetPlacementData(AssetDistributionResult DistributionResult, IEnumerable<(AssetPlacementDefinition Placement, PlaceholderModel Model)> AssetPlacementData);
}

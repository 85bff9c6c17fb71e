/*
 * Picks the appearance asset to export for a material. It prefers the asset that the export
 * context's MaterialNode reports, falls back to the material's own AppearanceAssetElement, and
 * logs a warning when both exist but look different.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.Utility;
using Eltador.Core;

namespace Eltador.Revit.Plugin.Materials
{
    public class AssetFinder
    {
        private readonly ILogger _logger;

        public AssetFinder(ILogger logger)
        {
            _logger = logger;
        }

        public Asset FindAsset(Material material, MaterialNode node)
        {
            // If the id does not resolve to an AppearanceAssetElement, the cast yields null and
            // only the node's asset can be used.
            var materialAsset = (material.Document.GetElement(material.AppearanceAssetId) as AppearanceAssetElement)?.GetRenderingAsset();

            var assetFromNode = node?.GetAppearance();
            if (assetFromNode != null && materialAsset != null && AssetsAreCompletelyDifferent(assetFromNode, materialAsset))
            {
                _logger.LogWarning($"Material {material.Id} ({material.Name}) has different asset in ExportContext");
            }

            // The node's asset wins whenever present. The material's asset is used only when the
            // node is null or has none.
            return assetFromNode ?? materialAsset;
        }

        /// <summary>
        /// A rough check: assets count as different when their property count, name or
        /// "VersionGUID" string differs. If both lack that string, the two nulls compare equal.
        /// </summary>
        private static bool AssetsAreCompletelyDifferent(Asset a, Asset b)
        {
            if (a.Size != b.Size || a.Name != b.Name)
            {
                return true;
            }

            if ((RevitMultiVersion.FindByName(a, "VersionGUID") as AssetPropertyString)?.Value !=
                (RevitMultiVersion.FindByName(b, "VersionGUID") as AssetPropertyString)?.Value)
            {
                return true;
            }

            return false;
        }
    }
}

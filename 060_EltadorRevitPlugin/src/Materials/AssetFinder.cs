/*
 * Picks the appearance asset for a material, preferring the one from the export material node over
 * the rendering asset of the material's appearance asset element. When both exist but differ in
 * property count, name or VersionGUID string, it logs a warning and still returns the export
 * asset.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Visual;

namespace Eltador.Revit.Plugin.Materials
{
	public class AssetFinder
	{
		private readonly ILogger _logger;

		public AssetFinder(ILogger logger)
		{
			_logger = logger;
		}

		public Asset FindAsset(Autodesk.Revit.DB.Material material, MaterialNode node)
		{
			Asset registryAsset = (material.Document.GetElement(material.AppearanceAssetId) as AppearanceAssetElement)?.GetRenderingAsset();
			Asset exportAsset = node?.GetAppearance();
			if (exportAsset is not null && registryAsset is not null && AssetsAreCompletelyDifferent(exportAsset, registryAsset))
				_logger.LogWarning($"Material {material.Id} ({material.Name}) has different asset in ExportContext");

			// Returns null only when the node gives no appearance and the material has no
			// appearance asset element.
			return exportAsset ?? registryAsset;
		}

		private static bool AssetsAreCompletelyDifferent(Asset a, Asset b)
		{
			if (a.Size != b.Size || a.Name != b.Name)
				return true;

			// A missing or non-string VersionGUID reads as null, so two assets that both lack it
			// compare as equal here.
			var versionGuidA = (a.FindByName("VersionGUID") as AssetPropertyString)?.Value;
			var versionGuidB = (b.FindByName("VersionGUID") as AssetPropertyString)?.Value;
			if (versionGuidA != versionGuidB)
				return true;

			return false;
		}
	}
}

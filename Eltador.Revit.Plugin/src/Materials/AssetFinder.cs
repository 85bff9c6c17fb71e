/*
 * Chooses the appearance asset for a material, preferring the one from the export node over the
 * one on the material's appearance asset element. When both exist and the cheap checks in
 * AssetsAreCompletelyDifferent find a mismatch, a warning is logged, but the node's asset is still
 * returned.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Visual;

namespace Eltador.Revit.Plugin.Materials;

public class AssetFinder
{
	private readonly ILogger _logger;

	public AssetFinder(ILogger logger)
	{
		_logger = logger;
	}

	public Asset? FindAsset(Material material, MaterialNode? node)
	{
		// The "as" cast yields null when the element is not an AppearanceAssetElement.
		AppearanceAssetElement? assetElement = ((Element)material).Document.GetElement(material.AppearanceAssetId) as AppearanceAssetElement;
		Asset? asset2 = assetElement?.GetRenderingAsset();
		Asset? assetApi = node?.GetAppearance();
		if (assetApi != null && asset2 != null && AssetsAreCompletelyDifferent(assetApi, asset2))
		{
			LoggerExtensionMethods.LogWarning(_logger, $"Material {((Element)material).Id} ({((Element)material).Name}) has different asset in ExportContext");
		}
		return assetApi ?? asset2;
	}

	/// <summary>
	/// Returns on the first mismatch, checking property count, then name, then the VersionGUID
	/// string. Two assets that both lack VersionGUID pass that check, because null equals null.
	/// </summary>
	private static bool AssetsAreCompletelyDifferent(Asset a, Asset b)
	{
		if (a.Size != b.Size)
		{
			return true;
		}
		if (((AssetProperty)a).Name != ((AssetProperty)b).Name)
		{
			return true;
		}
		AssetPropertyString versionA = ((AssetProperties)a).FindByName("VersionGUID") as AssetPropertyString;
		AssetPropertyString versionB = ((AssetProperties)b).FindByName("VersionGUID") as AssetPropertyString;
		if (versionA?.Value != versionB?.Value)
		{
			return true;
		}
		return false;
	}
}

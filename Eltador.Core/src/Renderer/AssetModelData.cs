/*
 * Model data for a placed asset, always tagged as entourage, carrying its key and its
 * per-collector customizations.
 */
using System.Collections.Generic;
using Eltador.Assets.Customization;
using Eltador.FileFormats.AssetFormat;
using Eltador.RendererApi;

namespace Eltador.Renderer;

public class AssetModelData : ExtendedModelData
{
	public AssetModelKey AssetModelKey { get; }

	/// <summary>
	/// Keyed by index collector position; Id is the submesh's original material index.
	/// </summary>
	public Dictionary<int, (int Id, IMaterialCustomizationData Data)> MaterialCustomizations { get; } =
		new Dictionary<int, (int, IMaterialCustomizationData)>();

	public Dictionary<int, AssetCustomizationLinker.LinkMaterialCustomization> LinkCustomizations { get; } =
		new Dictionary<int, AssetCustomizationLinker.LinkMaterialCustomization>();

	public AssetModelData(AssetModelKey assetModelKey)
	{
		FamilyClass = FamilyClass.ENTOURAGE;
		AssetModelKey = assetModelKey;
	}
}

/*
 * Turns an asset placed in Archicad into an exported model instance. Its definition refers to the
 * asset by id and source type, and its placement comes from converting the Archicad transform to a
 * world matrix.
 */
using System;
using Eltador.Cad.Assets;
using Eltador.Cad.ExportedWorld;

namespace Eltador.Archicad.Plugin.Geometry;

public class AssetElement
{
    public string AssetId { get; init; }
    public AssetSourceType SourceType { get; init; }

    public ArchicadTransform Transform { get; init; }
    public string ParametricOptionsData { get; init; }

    private ExportedAsset CreateAsset()
    {
        // AssetId must be a GUID string, because the Guid constructor throws on anything else.
        ExportedAsset asset = new() { Id = new Guid(AssetId), Source = SourceType };
        return asset;
    }

    /// <summary>
    /// The definition id wraps the element guid in an anonymous object, so it is built differently
    /// from the instance id, which uses the bare guid.
    /// </summary>
    private ExportedModelDefinition CreateDefinition(Guid id)
    {
        ExportedModelDefinition definition = new()
        {
            Id = new ExportId(new { id }),
            Content = CreateAsset()
        };
        return definition;
    }

    public ExportedModelInstance CreateModelInstance(Guid id)
    {
        ExportedModelInstance instance = new()
        {
            Id = new ExportId(id),
            Definition = CreateDefinition(id),
            IsLayerVisible = true,
            IsVisible = true,
            Transformation = ArchicadTransformations.ArchicadToWorldGraph(Transform),
            AssetParametricOptionsData = ParametricOptionsData
        };

        return instance;
    }
}

/*
 * Concrete light records, one per AssetLightType. Each constructor stamps Type, so a value built
 * in code or by the converter's ToObject carries the right discriminator. Each record adds the
 * required size, angle or profile field for its shape.
 */
namespace Eltador.FileFormats.AssetFormat;

[Serializable]
public record PointAssetLightDefinition : AssetLightDefinition
{
    public PointAssetLightDefinition()
    {
        Type = AssetLightType.Point;
    }

    public required float Radius { get; init; }
}

[Serializable]
public record SpotAssetLightDefinition : AssetLightDefinition
{
    public SpotAssetLightDefinition()
    {
        Type = AssetLightType.Spot;
    }

    /// <summary>
    /// These records enforce no unit or range on the angle.
    /// </summary>
    public required float BeamAngle { get; init; }
}

[Serializable]
public record LinearAssetLightDefinition : AssetLightDefinition
{
    public LinearAssetLightDefinition()
    {
        Type = AssetLightType.Linear;
    }

    public required float Length { get; init; }
}

[Serializable]
public record RectangularAssetLightDefinition : AssetLightDefinition
{
    public RectangularAssetLightDefinition()
    {
        Type = AssetLightType.Rectangular;
    }

    public required float Length { get; init; }
    public required float Width  { get; init; }
}

[Serializable]
public record DiskAssetLightDefinition : AssetLightDefinition
{
    public DiskAssetLightDefinition()
    {
        Type = AssetLightType.Disk;
    }

    public required float Radius { get; init; }
}

[Serializable]
public record IesAssetLightDefinition : AssetLightDefinition
{
    public IesAssetLightDefinition()
    {
        Type = AssetLightType.Ies;
    }

    /// <summary>
    /// Stored as a plain int; these records check no range.
    /// </summary>
    public required int IesLightProfileIndex { get; init; }
}

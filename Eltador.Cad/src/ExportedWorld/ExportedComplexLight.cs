/*
 * Describes an exported light with a required distribution and shape, plus optional beam angle,
 * two shape parameters, and IES file name or bytes.
 */
namespace Eltador.Cad.ExportedWorld;

public sealed record ExportedComplexLight : ExportedLight
{
    public required LightDistribution LightDistribution { get; init; }
    public required LightShape LightShape { get; init; }
    public float BeamAngle { get; init; }
    public float ShapeParam1 { get; init; }
    public float ShapeParam2 { get; init; }
    public string? IesFile { get; init; }
    public byte[]? IesFileContent { get; init; }
}

namespace Eltador.Cad.ExportedWorld;

/// <summary>
/// A sound source: its file, volume and the distances of full and zero volume.
/// </summary>
public sealed record ExportedSound : ExportedModelContent
{
    public string SoundFile { get; init; }
    public double Volume { get; init; }
    public double DistanceAtFullVolume { get; init; }
    public double DistanceAtZeroVolume { get; init; }
}

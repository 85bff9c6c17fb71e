namespace Eltador.Cad.CustomObjects;

/// <summary>
/// A sound source; distances are in meters.
/// </summary>
public sealed record Sound : CustomObject
{
    public string SoundFilepath { get; init; }
    public double Volume { get; init; }
    public double DistanceAtFullVolume { get; init; }
    public double DistanceAtZeroVolume { get; init; }
}

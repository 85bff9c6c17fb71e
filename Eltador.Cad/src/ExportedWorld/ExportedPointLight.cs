namespace Eltador.Cad.ExportedWorld;

/// <summary>
/// A light shining in all directions from a sphere of the given radius.
/// </summary>
public sealed record ExportedPointLight : ExportedLight
{
    public double LightSourceRadius { get; init; }
}

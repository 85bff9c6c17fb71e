namespace Eltador.Cad.ExportedWorld;

/// <summary>
/// Record equality includes the radius and all inherited ExportedLight members.
/// </summary>
public sealed record ExportedDiskLight : ExportedLight
{
    /// <summary>
    /// The radius of the circular light source.
    /// </summary>
    public required double LightSourceRadius { get; init; }
}

/*
 * Holds a decal's four corner UV coordinates as GlmSharp vec2 values, all required at
 * initialization.
 */
using GlmSharp;

namespace Eltador.Cad.ExportedWorld;

public sealed class DecalPosition
{
    public required vec2 TopLeftUv { get; init; }
    public required vec2 TopRightUv { get; init; }
    public required vec2 BottomLeftUv { get; init; }
    public required vec2 BottomRightUv { get; init; }
}

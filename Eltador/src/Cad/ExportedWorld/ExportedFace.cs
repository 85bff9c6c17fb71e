/*
 * Holds one exported mesh face: its points, optional normals, triangle indices, front and back UVs
 * and materials, layer and visibility flags, and decals. Equality and hashing are by reference, so
 * two faces with identical data stay distinct in sets, dictionaries and the set comparison used by
 * geometry equality.
 */
using System.Runtime.CompilerServices;
using GlmSharp;

namespace Eltador.Cad.ExportedWorld;

public sealed record ExportedFace
{
    public ExportId Id { get; init; }

    public required vec3[] Points { get; init; }

    public vec3[] Normals { get; init; }

    public required int[] TriangleIndices { get; init; }

    public vec2[] UvsFront { get; init; }

    public vec2[] UvsBack { get; init; }

    public ExportId MaterialFront { get; init; }

    public ExportId MaterialBack { get; init; }

    public ExportId Layer { get; init; }

    public bool IsLayerVisible { get; init; }

    public bool IsVisible { get; init; }

    public ExportedDecal[] Decals { get; init; } = [];

    public bool Equals(ExportedFace? other) => ReferenceEquals(this, other);

    public override int GetHashCode() => RuntimeHelpers.GetHashCode(this);
}

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Eltador.Cad.ExportedWorld;
using Eltador.Sollavex.Plugin.Api.Marshaling;
using Eltador.Sollavex.Plugin.Models;
using GlmSharp;

namespace Eltador.Sollavex.Plugin.RenderQueue.Models;

public record SollavexMaterialModified(
    VgsId Id,
    dvec4 Color,
    BitmapTexture? Diffuse,
    BitmapTexture? Mask,
    BitmapTexture? Bump,
    double BumpAmplitude,
    BitmapTexture? Reflection,
    double ReflectionAmplitude,
    double ReflectionRoughness);

public record SollavexLightModified(VgsId Id, SollavexLightBase LightBase);


/// <summary>
/// Identifies a subpart of an object.
/// </summary>
/// <param name="parentId">The <see cref="VgsId"/> that describes the parent object.</param>
/// <param name="subpartIndex">The index identifying the subpart.</param>
public readonly struct SubpartId(VgsId parentId, int subpartIndex) : IEquatable<SubpartId>
{
    /// <summary>
    /// The <see cref="VgsId"/> of the parent object.
    /// </summary>
    public readonly VgsId ParentId = parentId;

    /// <summary>
    /// The index of the subpart.
    /// </summary>
    public readonly int SubpartIndex = subpartIndex;

    /// <inheritdoc />
    public bool Equals(SubpartId other) => this.ParentId.Equals(other.ParentId) && this.SubpartIndex == other.SubpartIndex;

    /// <inheritdoc />
    public override bool Equals(object? obj)
    {
        if (obj is SubpartId subpartId)
            return this.Equals(subpartId);

        // Null and boxed values of any other type are never equal to a subpart id.
        return false;
    }

    /// <inheritdoc />
    public override int GetHashCode()
    {
        // Wraps on overflow instead of throwing when the build enables checked arithmetic.
        unchecked
        {
            // Multiplying the parent hash by 397 spreads it before the XOR, so that nearby subpart
            // indices under one parent seldom collide. Both fields take part, so equal ids always
            // hash alike.
            return (this.ParentId.GetHashCode() * 397) ^ this.SubpartIndex;
        }
    }

    /// <inheritdoc />
    public override string ToString() => $"{this.ParentId},{this.SubpartIndex}";
}

/// <summary>
/// The tessellation data of a cad object.
/// </summary>
/// <param name="Id">The id.</param>
/// <param name="Subparts">The data for the subparts.</param>
public record Tessellation(VgsId Id, TessellationSubpart[] Subparts);

/// <summary>
/// The data for a subpart of a <see cref="Tessellation" />.
/// </summary>
/// <param name="Triangles">The vertex indices of the triangles.</param>
/// <param name="Points">The positions of the points.</param>
/// <param name="Normals">The normals of the vertices.</param>
/// <param name="Uvs">The uv coordinates of the vertices.</param>
public record TessellationSubpart(ivec3[] Triangles, dvec3[] Points, dvec3[] Normals, dvec2[] Uvs);
/// <summary>
/// Represents a <see cref="Tessellation" /> that has been exported to a world.
/// </summary>
/// <param name="Definition">The definition of the exported subpart.</param>
/// <param name="GeometryTranslation">The geometry translation of the subpart.</param>
/// <param name="Original">The original tessellation, before export.</param>
public record ExportedTessellation(ExportedModelDefinition Definition, dvec3 GeometryTranslation, TessellationSubpart Original);

/// <summary>
/// A readonly dictionary mapping <see cref="VgsId"/>s to their <see cref="ExportedTessellation"/>s.
/// </summary>
public class ExportedTessellations : ReadOnlyDictionary<VgsId, ExportedTessellation[]>
{
    /// <summary>
    /// The entries are copied, so later changes to the caller's dictionary don't show here. The
    /// arrays themselves are shared, and the copy uses the default key comparer rather than the
    /// source's.
    /// </summary>
    public ExportedTessellations(IDictionary<VgsId, ExportedTessellation[]> dictionary)
        : base(new Dictionary<VgsId, ExportedTessellation[]>(dictionary))
    {
    }
}

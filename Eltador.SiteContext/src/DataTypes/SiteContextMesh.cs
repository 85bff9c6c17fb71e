using GlmSharp;
using Newtonsoft.Json;

namespace Eltador.SiteContext.DataTypes;

/// <summary>
/// A mesh represents 3D surfaces with points and triangles indices for Eltador support.
/// </summary>
[Serializable]
public sealed record SiteContextMesh
{
    /// Points of a mesh.
    public dvec3[] Points { get; init; } = null!;

    /// Vertex indices for assigned triangles.
    public int[] TriangleIndices { get; init; } = null!;

    /// <summary>
    /// Material reference.
    /// </summary>
    [JsonConverter(typeof(SiteContextMaterialConverter))]
    public SiteContextMaterial Material { get; init; } = null!;

    /// <summary>
    /// Part index of the 3d model.
    /// </summary>
    [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
    public int ModelPart { get; init; }
}

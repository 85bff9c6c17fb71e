using System;
using System.Collections.Immutable;
using GlmSharp;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Eltador.FileFormats.AssetFormat;

/// <summary>
/// Meshes and Lights default to empty arrays rather than null. Transformation defaults to the
/// identity as the 16 values of GlmSharp's mat4. Id feeds Asset.GetSuggestedVariantBufferName, so
/// changing it changes the suggested buffer name.
/// </summary>
[Serializable]
public record AssetVariant
{
    /// <summary>
    /// The name of the variant.
    /// </summary>
    public required string Name { get; init; }
    
    /// <summary>
    /// The ID of the variant. This should be persistent.
    /// </summary>
    public required Guid Id { get; init; }
    
    /// <summary>
    /// The meshes in the variant. Can be empty.
    /// </summary>
    public AssetMesh[] Meshes { get; init; } = [];
    
    /// <summary>
    /// The placeholder mesh for the variant.
    /// It is an image plane that is coloured depending on which
    /// type of object it is.
    /// </summary>
    public required AssetPlaceholderMesh PlaceholderMesh { get; init; }
    
    /// <summary>
    /// Lights that are exclusive to this variant.
    /// </summary>
    public AssetLightGroup[] Lights { get; init; } = [];

    /// <summary>
    /// The transformation of the entire variant.
    /// </summary>
    public float[] Transformation { get; init; } = mat4.Identity.Values1D;
}

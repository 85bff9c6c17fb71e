using System;
using System.Collections.Immutable;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Eltador.FileFormats.AssetFormat;

/// <summary>
/// Represents a complete asset that can consist of multiple variants.
/// </summary>
[Serializable]
public record Asset
{
    /// <summary>
    /// The version of the format that is contained within file.
    /// </summary>
    public int FormatVersion { get; } = 1;

    /// <summary>
    /// The buffers in use.  
    /// </summary>
    public string[] Buffers { get; init; } = [];

    /// <summary>
    /// The buffer views within these buffers.  
    /// </summary>
    public AssetBufferView[] BufferViews { get; init; }= [];

    /// <summary>
    /// Paths to material definitions used throughout the asset.
    /// </summary>
    public string[] Materials { get; init; } = [];

    /// <summary>
    /// Paths to light profile definitions used throughout the asset.
    /// </summary>
    public string[] IesLightProfiles { get; init; } = [];

    /// <summary>
    /// The light definitions used throughout this asset.
    /// </summary>
    [JsonProperty(ItemConverterType = typeof(AssetLightDefinitionConverter))]
    public AssetLightDefinition[] Lights { get; init; } = [];

    /// <summary>
    /// The variants available in this asset.
    /// </summary>
    public AssetVariant[] Variants { get; init; } = [];

    /// <summary>
    /// Suggests the name of the binary buffer for a given variant. This is just a suggestion
    /// and the name can be altered if desired.  
    /// </summary>
    /// <param name="variantId">
    /// The ID of the variant.
    /// </param>
    /// <returns>
    /// The suggested name.
    /// </returns>
    public static string GetSuggestedVariantBufferName(Guid variantId)
    {
        // Guid's default format gives 32 lowercase hex digits in hyphenated groups, so the name is
        // always "Variant_" plus 36 characters plus ".bin" and has no path separators. The same ID
        // always gives the same name, so keeping a variant's ID stable keeps its suggested buffer
        // name stable.
        return $"Variant_{variantId}.bin";
    }
}

using System;
using System.Collections.Immutable;
using Newtonsoft.Json;

namespace Eltador.FileFormats.AssetFormat;

/// <summary>
/// A group of lights that form a single set.
/// <example>
/// For example: A light (stand) with multiple light bulbs.
/// </example>
/// <remarks>
/// This is the predecessor to <c>EAssetLampInfo</c> and the like.
/// <c>EAssetLampInfo</c> at that point described groups of lamps.  
/// </remarks>
/// </summary>
[Serializable]
public record AssetLightGroup
{
    /// <summary>
    /// The name of this group of lights.
    /// </summary>
    public required string Name { get; init; }
    
    /// <summary>
    /// The individual lights in this group.
    /// </summary>
    public required AssetLightInstance[] LightInstances { get; init; }

    /// <summary>
    /// The way end-users can change this group of lights.
    /// </summary>
    [JsonConverter(typeof(AssetLightCustomizationConverter))]
    public required AssetLightCustomization Customization { get; init; }
}

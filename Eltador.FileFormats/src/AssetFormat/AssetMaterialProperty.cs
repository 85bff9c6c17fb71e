using System;

namespace Eltador.FileFormats.AssetFormat;

/// <summary>
/// The type of an asset material property.
/// </summary>
[Serializable]
public enum AssetMaterialProperty
{
    /// <summary>
    /// Color of the albedo.
    /// </summary>
    AlbedoColor,
    /// <summary>
    /// Albedo texture.
    /// </summary>
    AlbedoTexture,
    /// <summary>
    /// A color that tints the albedo.
    /// </summary>
    TintColor
}

using System;

namespace Eltador.FileFormats.AssetFormat;

/// <summary>
/// The type of the exchangeable asset during customization.
/// </summary>
[Serializable]
public enum AssetMaterialCustomizationType : byte
{
    /// <summary>
    /// Full customization of the material.
    /// </summary>
    Full,
    /// <summary>
    /// Partial customization of the material using textures masks.
    /// </summary>
    Partial,
    /// <summary>
    /// A collection of fixed material appearance.
    /// </summary>
    Selection
}

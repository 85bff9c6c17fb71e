using System;

namespace Eltador.FileFormats.AssetFormat;

/// <summary>
/// The type of the exchangeable asset during customization.
/// </summary>
[Serializable]
public enum AssetLightCustomizationType
{
    /// <summary>
    /// Full customization of the light.
    /// </summary>
    Full,
    /// <summary>
    /// Toggle the light on and off.
    /// </summary>
    Toggle,
}

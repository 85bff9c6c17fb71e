using System;

namespace Eltador.Sketchup.Plugin.Export;

/// <summary>
/// Persisted by numeric value, so SKETCHUP must stay zero as the default source.
/// </summary>
[Serializable]
public enum SerializedTextureSource
{
    /// <summary>
    /// Texture data is provided by Sketchup.
    /// </summary>
    SKETCHUP = 0,

    /// <summary>
    /// Texture is located somewhere on the disk.
    /// </summary>
    TEXTURE_PATH_ABSOLUTE,
}

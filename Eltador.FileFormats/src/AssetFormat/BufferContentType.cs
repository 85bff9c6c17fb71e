using System;
namespace Eltador.FileFormats.AssetFormat;

/// <summary>
/// Describes the contents of a buffer file.
/// </summary>
[Serializable]
public enum BufferContentType
{
    /// <summary>
    /// Buffer with 4-byte integer values.
    /// </summary>
    Int,

    /// <summary>
    /// Buffer with 2-byte integer values.
    /// </summary>
    Short,

    /// <summary>
    /// Buffer with float values.
    /// </summary>
    Float,

    /// <summary>
    /// Buffer with 2D float vectors.
    /// </summary>
    Vec2_Float,

    /// <summary>
    /// Buffer with 3D float vectors.
    /// </summary>
    Vec3_Float,

    /// <summary>
    /// Buffer with 4D float vectors.
    /// </summary>
    Vec4_Float,
}

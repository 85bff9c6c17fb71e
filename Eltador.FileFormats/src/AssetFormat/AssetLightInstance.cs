using System;

namespace Eltador.FileFormats.AssetFormat;

/// <summary>
/// Represents one instance of a light inside of a <see cref="AssetLightGroup"/>.
/// </summary>
[Serializable]
public record AssetLightInstance
{
    /// <summary>
    /// The index of the light definition.
    /// </summary>
    public required int LightDefinitionIndex { get; init; }

    /// <summary>
    /// The transformation of this light instance in local coordinates.
    /// </summary>
    public required float[] Transformation { get; init; }
}

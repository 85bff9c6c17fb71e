namespace Eltador.FileFormats.AssetFormat;

/// <summary>
/// Represents the type of light source
/// </summary>
[System.Serializable]
public enum AssetLightType
{
    /// <summary>
    /// Point light source
    /// </summary>
    Point,

    /// <summary>
    /// Spot light source
    /// </summary>
    Spot,

    /// <summary>
    /// Linear light source
    /// </summary>
    Linear,

    /// <summary>
    /// Rectangular light source
    /// </summary>
    Rectangular,

    /// <summary>
    /// Disk light source
    /// </summary>
    Disk,

    /// <summary>
    /// IES profile light source
    /// </summary>
    Ies
}

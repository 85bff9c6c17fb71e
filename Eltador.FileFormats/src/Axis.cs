namespace Eltador.FileFormats;

/// <summary>
/// Defines an axis.
/// </summary>
public enum Axis
{
    /// <summary>
    /// X axis.
    /// </summary>
    X,

    /// <summary>
    /// Y axis.
    /// </summary>
    Y,

    /// <summary>
    /// Z axis.
    /// </summary>
    Z
}

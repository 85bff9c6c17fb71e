namespace Eltador.Cad.Materials;

/// <summary>
/// Supported pixel formats.
/// </summary>
public enum PixelFormat
{
    /// <summary>
    /// Gray8 is pinned to zero, so a default-initialized value reads as Gray8.
    /// </summary>
    Gray8 = 0,
    RGB24,
    RGBA32,

    // BGR formats allow for faster conversion to some native representations, e.g. QImage uses these for RGB formats
    BGR24, 
    BGRA32, 
}

namespace Eltador.Cad.ExportedWorld;

/// <summary>
/// How planting-like elements that may be billboards cast shadows. NoBillboard is the default value
/// 0, meaning ordinary geometry.
/// </summary>
public enum BillboardConfiguration
{
    /// <summary>
    /// If it's not a billboard element, but just like a normal planting element.
    /// </summary>
    NoBillboard,

    /// <summary>
    /// If the billboard elements shadow should always face to the camera.
    /// </summary>
    BillboardShadowsFaceCamera,

    /// <summary>
    /// If the billboard element shadows should always face toward the sun.
    /// </summary>
    BillboardShadowsFaceSun,
}
